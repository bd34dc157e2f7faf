/*
 * Dragon Force sets a timed damage multiplier and a damage-taken factor on the caster and starts a
 * server aura runner. It also broadcasts the duration and speed so that the caster's own client
 * applies the speed boost and every client plays the effect. The runner burns nearby enemies every
 * half second until one of these happens: the duration ends, the caster dies or is gone, the
 * server stops, or a round starts or ends. When destroyed, it unsubscribes from the round events.
 */
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>Dragon Force: a timed power boost (damage, a burning aura and a little speed) that also
    /// changes the damage the caster takes and fades on its own.</summary>
    public class NatsuForceSpell : EdwardKitSpell
    {
        private const int ForceCode = Fx.NatsuForceCode;

        protected override string Label => "Dragon Force";

        protected override void Cast()
        {
            float seconds = Mathf.Clamp(Cfg.NatsuForceSeconds.Value, 1f, 120f);
            EdwardKitPower.Set(casterPawn, "Natsu", seconds, Mathf.Clamp(Cfg.NatsuForceMultiplier.Value, 1f, 5f));
            EdwardKitGuard.Add(casterPawn, "NatsuForce", seconds, Mathf.Clamp01(Cfg.NatsuForceDamageTaken.Value));
            new GameObject("MOD_NatsuForce").AddComponent<NatsuForceRunner>().Init(casterPawn, NetworkcasterIdentity, seconds);
            Send(ForceCode, casterPawn.transform.position,
                new Quaternion(casterPawn.netId, seconds, Mathf.Clamp(Cfg.NatsuForceSpeed.Value, 1f, 2.5f), 0f));
            Plugin.Log.LogInfo($"Dragon Force for {seconds:0}s.");
        }

        protected override bool Show(int code, Vector3 pos, Quaternion q)
        {
            if (code != ForceCode) return false;
            Fx.PlaySound(CastSound, pos);
            Pawn caster = CasterNamed(q.x);
            // An unknown caster id still counts as handled, but nothing more is shown.
            if (caster == null) return true;
            if (caster.isLocalPlayer && q.z > 1.001f)
                SpeedBoost.Apply(caster, "NatsuForce", q.z, q.y);
            new GameObject("MOD_NatsuForceFx").AddComponent<NatsuForceFx>().Init(caster, q.y);
            return true;
        }
    }

    /// <summary>The caster's aura while Dragon Force lasts: a gentle burn around them.</summary>
    internal class NatsuForceRunner : MonoBehaviour
    {
        private Pawn pawn;
        private NetworkIdentity caster;
        private float until;
        private float next;

        public void Init(Pawn pawn, NetworkIdentity caster, float seconds)
        {
            this.pawn = pawn;
            this.caster = caster;
            // next is still 0 here, so the first aura tick lands on the first Update.
            until = Time.time + seconds;
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        /// <summary>
        /// The this != null check uses Unity's destroyed-object comparison, so a round event
        /// arriving after destruction does nothing.
        /// </summary>
        private void Kill() { if (this != null) Destroy(gameObject); }

        private void Update()
        {
            if (!NetworkServer.active || pawn == null || pawn.IsDead || Time.time > until)
            {
                Destroy(gameObject);
                return;
            }
            if (Time.time < next) return;
            next = Time.time + 0.5f;
            int dmg = Mathf.Max(0, Cfg.NatsuForceAuraDamage.Value);
            // With aura damage at 0 the runner still lasts its full duration but hurts nothing.
            if (dmg <= 0) return;
            foreach (NpcBehaviour n in Combat.FindEnemies(pawn.transform.position, Mathf.Clamp(Cfg.NatsuForceAuraRadius.Value, 0.5f, 8f)))
                EdwardKit.HitNpc(n, dmg, Vector3.up, 0f, caster);
        }

        /// <summary>
        /// Unsubscribing here keeps the static round events from holding a destroyed runner.
        /// </summary>
        private void OnDestroy() { RoundEvents.Started -= Kill; RoundEvents.Ended -= Kill; }
    }
}
