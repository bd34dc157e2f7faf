/*
 * Fires a straight cut from the caster's eye along the aim, up to the first obstruction within the
 * configured range, and strikes everything in a capsule along that lane. Damage and hit counting
 * run on the server. Clients receive the end point as the RPC position and the start point packed
 * into x, y and z, then draw the line and play the impact sound at the end.
 */
using Mirror;
using UnityEngine;

namespace JujutsuWand
{
    /// <summary>
    /// Byakurai: a thin line cut to the first wall that strikes everything
    /// in the lane.
    /// </summary>
    public class ByakuyaByakuraiSpell : YAPYAP.Spell
    {
        private const int ByakuraiFx = Fx.ByakuyaByakuraiCode;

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
                NetworkIdentity self = NetworkcasterIdentity;
                Vector3 eye, aim;
                PokeAim.Get(casterPawn, out eye, out aim);
                float range0 = Mathf.Clamp(Cfg.ByakuyaByakuraiRange.Value, 3f, 100f);
                // The lane stops at the first obstruction found by a 0.1-radius probe from the
                // eye, so d is at most the clamped range.
                float d = Combat.FreeDistance(eye, aim, range0, 0.1f,
                    casterPawn.transform);
                Vector3 end = eye + aim * d;
                float width = Mathf.Clamp(Cfg.ByakuyaByakuraiWidth.Value, 0.1f, 2f);
                int n = 0;
                // The capsule begins 0.5 units in front of the eye and runs to the cut's end,
                // using the clamped width.
                foreach (Combat.Victim victim in Combat.GatherCapsule(self, eye + aim * 0.5f, end,
                    width, Combat.BreakValuables))
                {
                    if (victim.Npc != null) victim.Npc.CollisionHitThisFrame = false;
                    // n counts only the victims for which Strike reports a hit.
                    if (Combat.Strike(victim, self, aim,
                        Cfg.ByakuyaByakuraiEnemyDamage.Value,
                        Cfg.ByakuyaByakuraiPlayerDamage.Value,
                        Cfg.ByakuyaByakuraiPropDamage.Value,
                        5f))
                        n++;
                }
                Vector3 start, tip;
                // The drawn line starts at the wand tip when one is found, otherwise at the eye.
                // The strike lane itself still starts from the eye.
                start = PokeAim.WandTip(this, out tip) ? tip : eye;
                RpcPlayEffect((YAPYAP.SpellEffectType)ByakuraiFx, end, new Quaternion(start.x, start.y, start.z, 0f));
                Plugin.Log.LogInfo($"Byakurai pierced {n} thing(s).");
            }
            catch (System.Exception e) { Plugin.Log.LogError("Byakurai failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            YAPYAP.SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == ByakuraiFx)
            {
                Fx.ByakuyaByakurai(PokeAim.StartPoint(this,
                    new Vector3(rotation.x, rotation.y, rotation.z)), position);
                Fx.PlaySound(spellData == null
                    ? default(FMODUnity.EventReference) : spellData.impactEvent, position);
            }
            else base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
