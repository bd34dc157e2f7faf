/*
 * On the server, places a Trick Room zone on the floor under the caster, sized by the configured
 * radius and the measured headroom, and lasting the configured seconds, with enemies slowed by the
 * configured factor. The center, radius and seconds then go to clients for the sand visual.
 */
using BepInEx.Logging;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Garchomp's Sandstorm: raises a sand storm around the caster - enemies inside move at a
    // fraction of their speed. Built on the Trick Room zone.
    public class GarchompSandSpell : Spell
    {
        const SpellEffectType SandEffect = (SpellEffectType)Fx.GarchompSandCode;

        public override bool IsInstantCast => true;

        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                Transform me = casterPawn.transform;
                float radius = Mathf.Clamp(Cfg.GarchompSandRadius.Value, 1f, 30f);
                float seconds = Mathf.Clamp(Cfg.GarchompSandSeconds.Value, 1f, 120f);
                // The floor search starts 0.3 above the feet and reaches 3 down.
                Vector3 center = Combat.FloorBelow(me.position + Vector3.up * 0.3f, me, 3f);
                // Headroom plus 0.3, kept to 2.5–8: a headroom of 1.5 gives 1.8, raised to 2.5.
                float height = Mathf.Clamp(Combat.HeadroomAbove(center + Vector3.up * 0.3f, me, 8f) + 0.3f, 2.5f, 8f);
                // The enemy factor 0.05–1 scales speed inside the zone.
                TrickRoom.Add(TrickRoom.NewId(), center, radius, height, seconds,
                    Mathf.Clamp(Cfg.GarchompSandEnemySpeed.Value, 0.05f, 1f), 1f);
                // Called after adding the zone.
                TrickRoomServer.Ensure();
                // x carries the radius and y the seconds for Fx.GarchompSand.
                RpcPlayEffect(SandEffect, center, new Quaternion(radius, seconds, 0f, 0f));
                Plugin.Log.LogInfo(string.Format("Sandstorm for {0:0}s.", seconds));
            }
            catch (System.Exception e) { Plugin.Log.LogError("Sandstorm failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == SandEffect)
                Fx.GarchompSand(position, rotation.x, rotation.y);
            else base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
