/*
 * On the server, sends one effect that carries the clamped duration, speed and climb plus the
 * caster's netId in the x, y, z and w of the rotation quaternion. Each client then shows the
 * levitate visual and sound. Only the client whose local player is the caster starts the flight
 * itself.
 */
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Levitate for whoever cast it, yours or a wild mob's.
    /// </summary>
    public class MobLevitateSpell : Spell
    {
        private const int LevitateCode = Fx.MobLevitateCode;

        public override bool IsInstantCast => true;

        protected override void Awake()
        {
            if (spellData == null)
            {
                spellData = SpellDataStore.Get(this);
            }

            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null)
            {
                return;
            }

            try
            {
                // The duration is clamped to 2 to 300 s, the speed to 1 to 40 and the climb to 0.5
                // to 30.
                float seconds = Mathf.Clamp(Cfg.MobLevitateSeconds.Value, 2f, 300f);
                casterPawn.NotifyTeleported();
                RpcPlayEffect((SpellEffectType)LevitateCode, casterPawn.transform.position, new Quaternion(
                    seconds,
                    Mathf.Clamp(Cfg.MobLevitateSpeed.Value, 1f, 40f),
                    Mathf.Clamp(Cfg.MobLevitateClimb.Value, 0.5f, 30f),
                    (float)casterPawn.netId));
                Plugin.Log.LogInfo(string.Format("Levitate for {0:0}s.", seconds));
            }
            catch (System.Exception e)
            {
                Plugin.Log.LogError("Levitate failed: " + e);
            }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == LevitateCode)
            {
                // Here the netId is in w, unlike the other mob spells, which put it in x.
                Pawn pawn = JinwooKit.CasterOf(this, rotation.w);
                if (pawn == null)
                {
                    return;
                }

                // Other clients skip the flight and get only the visual below.
                if (pawn.isLocalPlayer)
                {
                    CrackFlight.Begin(pawn, rotation.x, rotation.y, rotation.z);
                }

                // Everyone, so a mob in the middle of the map is visible.
                MobFx.Levitate(pawn, rotation.x);
                Fx.PlaySound(spellData != null ? spellData.startEvent : default(FMODUnity.EventReference), position);
            }
            else
            {
                base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
            }
        }
    }
}
