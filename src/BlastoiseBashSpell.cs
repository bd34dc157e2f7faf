/*
 * On the server, Skull Bash picks a flat charge direction and derives the dash time from distance
 * and speed. It shields the caster and starts a BlastoiseRamRunner that deals the hits. It then
 * sends one RPC carrying direction, speed and a packed windup/duration. On clients, that RPC makes
 * the owning player's machine drive its own dash through BlastoiseDashMove, and every client plays
 * the effect.
 */
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // SKULL BASH. PackBash(windup, duration).
    public class BlastoiseBashSpell : Spell
    {
        private const int BashFx = Fx.BlastoiseBashCode;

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
                PokeAim.Get(casterPawn, out Vector3 _, out Vector3 aim);
                Vector3 dir = DomainHelpers.Flat(aim);
                // If the aim is nearly vertical, the caster's facing is used; if that is also
                // flat-degenerate, Vector3.forward is used.
                if (dir.sqrMagnitude < 1e-2f) dir = DomainHelpers.Flat(casterPawn.transform.forward);
                dir = dir.sqrMagnitude > 1e-4f ? dir.normalized : Vector3.forward;

                float windup = Mathf.Clamp(Cfg.BlastoiseBashWindup.Value, 0f, 5f);
                float speed  = Mathf.Clamp(Cfg.BlastoiseBashSpeed.Value, 2f, 40f);
                // The charge time is distance divided by speed, e.g. 10 m at 20 m/s gives 0.5 s.
                float duration = Mathf.Clamp(Cfg.BlastoiseBashDistance.Value, 0.5f, 40f) / speed;

                // Shield first (covers the windup too); ram starts after the wind-up.
                PlayerShield.Add(casterPawn, "BlastoiseBash", windup + duration + 0.3f);

                var hits = new BlastoiseRamRunner.Hits
                {
                    Radius = Mathf.Clamp(Cfg.BlastoiseBashWidth.Value * 0.5f, 0.3f, 4f),
                    Npc    = Mathf.Max(0, Cfg.BlastoiseBashEnemyDamage.Value),
                    Player = Mathf.Max(0, Cfg.BlastoiseBashPlayerDamage.Value),
                    Prop   = Mathf.Max(0, Cfg.BlastoiseBashPropDamage.Value),
                    Force  = Mathf.Clamp(Cfg.BlastoiseBashForce.Value, 0f, 80f),
                    Fling  = false,
                    Label  = "Skull Bash",
                };
                BlastoiseRamRunner.Begin(casterPawn, NetworkcasterIdentity, dir, windup, duration, hits);
                casterPawn.NotifyTeleported();

                RpcPlayEffect((SpellEffectType)BashFx, casterPawn.transform.position,
                    new Quaternion(dir.x, dir.z, speed, BlastoiseUnpack.PackBash(windup, duration)));
            }
            catch (System.Exception e) { Plugin.Log.LogError("Skull Bash failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == BashFx)
            {
                var pawn = NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null;
                if (pawn == null) return;
                var dir = new Vector3(rotation.x, 0f, rotation.y);
                BlastoiseUnpack.Bash(rotation.w, out float windup, out float duration);
                // Only the caster's own client moves the pawn; other clients just play the effect.
                if (pawn.isLocalPlayer) BlastoiseDashMove.Begin(pawn, dir, rotation.z, windup, duration);
                EventReference evt = spellData != null ? spellData.impactEvent : default;
                Fx.BlastoiseBash(pawn.transform, dir, windup, duration, evt);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    internal static class BlastoiseUnpack
    {
        /// <summary>
        /// This reverses PackBash: the tens and above give duration in tenths, and the remainder is
        /// the windup. For example, 50.4 gives d = 5, windup 0.4 and duration 0.5.
        /// </summary>
        public static void Bash(float packed, out float windup, out float duration)
        { float d = Mathf.Floor(packed / 10f); windup = packed - d * 10f; duration = d / 10f; }
        public static float PackBash(float windup, float duration)
        { return Mathf.Floor(Mathf.Clamp(duration, 0f, 99f) * 10f + 0.5f) * 10f + Mathf.Clamp(windup, 0f, 9.9f); }
    }
}
