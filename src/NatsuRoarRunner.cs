/*
 * Server-side beam for the roar. Every 0.2 s it reads the caster's current aim and shortens the
 * beam at the first obstruction. It then gathers everyone in a capsule along the beam and burns
 * and strikes them with damage scaled for the caster. It lasts until its duration ends, the caster
 * dies or is gone, the server stops, or a round starts or ends.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>Server: while the roar lasts, sweeps a burning beam along the caster's aim every fifth of a second.</summary>
    internal class NatsuRoarRunner : MonoBehaviour
    {
        private Pawn pawn;
        private NetworkIdentity caster;
        private float until;
        private float next;

        public void Init(Pawn pawn, NetworkIdentity caster, float seconds)
        {
            this.pawn = pawn;
            this.caster = caster;
            // next is still 0, so the first sweep happens on the first Update.
            until = Time.time + seconds;
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        private void Kill() { if (this != null) Destroy(gameObject); }

        private void Update()
        {
            if (!NetworkServer.active || pawn == null || pawn.IsDead || Time.time > until)
            {
                Destroy(gameObject);
                return;
            }
            if (Time.time < next) return;
            next = Time.time + 0.2f;
            PokeAim.Get(pawn, out Vector3 from, out Vector3 dir);
            float range = Mathf.Clamp(Cfg.NatsuRoarRange.Value, 2f, 40f);
            // The beam reaches 0.4 m past the first obstruction but never beyond the configured
            // range: range 20 with a wall at 7 m gives a reach of 7.4.
            float reach = Mathf.Min(range, Combat.FreeDistance(from, dir, range, 0.3f, pawn.transform) + 0.4f);
            float width = Mathf.Clamp(Cfg.NatsuRoarWidth.Value, 0.3f, 4f);
            // The capsule starts 0.6 m ahead of the aim origin.
            List<Combat.Victim> victims = Combat.GatherCapsule(caster, from + dir * 0.6f, from + dir * reach, width, Combat.BreakValuables);
            int enemyDamage = NatsuShared.Scale(Mathf.Max(0, Cfg.NatsuRoarEnemyDamage.Value), pawn);
            int playerDamage = NatsuShared.Scale(Mathf.Max(0, Cfg.NatsuRoarPlayerDamage.Value), pawn);
            int propDamage = NatsuShared.Scale(Mathf.Max(0, Cfg.NatsuRoarPropDamage.Value), pawn);
            foreach (Combat.Victim v in victims)
            {
                if (v.Npc != null)
                {
                    // Each monster's collision-hit flag is cleared before the burn and the strike
                    // are applied to it.
                    v.Npc.CollisionHitThisFrame = false;
                    EdwardKitDot.Apply(v.Npc, "NatsuBurn", 4, 0.5f, 2f, caster);
                }
                Combat.Strike(v, caster, dir, enemyDamage, playerDamage, propDamage, 1.5f);
            }
        }

        private void OnDestroy() { RoundEvents.Started -= Kill; RoundEvents.Ended -= Kill; }
    }
}
