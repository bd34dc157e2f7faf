/*
 * Rapid Spin has no windup and uses fling mode with a configurable sweep radius. On the server it
 * starts a BlastoiseRamRunner, then sends one RPC with the flat direction, speed and duration in
 * seconds. On clients, the caster's own machine moves the pawn only when the speed is above 0.05,
 * and every client plays the spin effect.
 */
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // RAPID SPIN — timed spin that flings whatever it touches.
    public class BlastoiseSpinSpell : Spell
    {
        private const int SpinFx = Fx.BlastoiseSpinCode;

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
                // If the aim is nearly vertical, the caster's facing is used; if that is
                // degenerate too, Vector3.forward is used.
                if (dir.sqrMagnitude < 1e-2f) dir = DomainHelpers.Flat(casterPawn.transform.forward);
                dir = dir.sqrMagnitude > 1e-4f ? dir.normalized : Vector3.forward;

                float seconds = Mathf.Clamp(Cfg.BlastoiseSpinSeconds.Value, 0.2f, 6f);
                // A speed of 0 is allowed and gives a spin that does not travel.
                float speed   = Mathf.Clamp(Cfg.BlastoiseSpinSpeed.Value, 0f, 30f);

                var hits = new BlastoiseRamRunner.Hits
                {
                    Radius = Mathf.Clamp(Cfg.BlastoiseSpinRadius.Value, 0.5f, 5f),
                    Npc = Mathf.Max(0, Cfg.BlastoiseSpinEnemyDamage.Value),
                    Player = Mathf.Max(0, Cfg.BlastoiseSpinPlayerDamage.Value),
                    Prop = Mathf.Max(0, Cfg.BlastoiseSpinPropDamage.Value),
                    Force = Mathf.Clamp(Cfg.BlastoiseSpinForce.Value, 0f, 80f),
                    Fling = true,   // spinning victim is flung radially
                    Label = "Rapid Spin",
                };
                // A windup of 0 makes the runner start sweeping immediately for the full number of
                // seconds.
                BlastoiseRamRunner.Begin(casterPawn, NetworkcasterIdentity, dir, 0f, seconds, hits);
                casterPawn.NotifyTeleported();

                RpcPlayEffect((SpellEffectType)SpinFx, casterPawn.transform.position,
                    new Quaternion(dir.x, dir.z, speed, seconds));
            }
            catch (System.Exception e) { Plugin.Log.LogError("Rapid Spin failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == SpinFx)
            {
                var pawn = NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null;
                if (pawn == null) return;
                // The caster's own client drives movement only for a speed above 0.05, so a
                // speed-0 spin stays in place.
                if (pawn.isLocalPlayer && rotation.z > 0.05f)
                    BlastoiseDashMove.Begin(pawn, new Vector3(rotation.x, 0f, rotation.y), rotation.z, 0f, rotation.w);
                Fx.BlastoiseSpin(pawn.transform, rotation.w, spellData != null ? spellData.impactEvent : default);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
