/*
 * Runs a timed effect, active only while this game instance is the network server, that makes a
 * set of caught monsters strike one another. Init stores the list and the timers and subscribes
 * Stop to round start and round end. Each Update prunes dead monsters and, on each tick, has every
 * caught monster hit its nearest caught neighbour. OnDestroy unsubscribes Stop and releases the
 * hold on each monster still listed, using the key given to Init.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    internal class ShinjiSakashimaRunner : MonoBehaviour
    {
        private ShinjiSakashimaSpell spell;
        private NetworkIdentity caster;
        private List<NpcBehaviour> caught;
        private float until;
        private float next;
        /// <summary>
        /// Key handed to NpcHold.Release for every monster still listed when the runner is
        /// destroyed.
        /// </summary>
        private string holdKey;

        public void Init(ShinjiSakashimaSpell spell, NetworkIdentity caster, List<NpcBehaviour> caught, float seconds, string holdKey)
        {
            this.holdKey = holdKey;
            this.spell = spell;
            this.caster = caster;
            this.caught = caught;
            until = Time.time + seconds;
            // The first blow lands 0.8 seconds after Init, and the config sets the gaps after
            // that.
            next = Time.time + 0.8f;

            RoundEvents.Started += Stop;
            RoundEvents.Ended += Stop;
        }

        private void Stop()
        {
            // Returns early if the Unity object is already destroyed while the handler is still
            // subscribed.
            if (this == null) return;
            Destroy(gameObject);
        }

        private void Update()
        {
            // Ends the effect off the server or once the duration is over; destroying the object
            // runs OnDestroy, which frees the holds.
            if (NetworkServer.active == false || Time.time >= until) { Destroy(gameObject); return; }
            // Dead or destroyed monsters are dropped first, so an empty list ends the effect
            // early.
            caught.RemoveAll(n => n == null || n.IsKilled);
            if (caught.Count == 0) { Destroy(gameObject); return; }
            if (Time.time < next)
                return;

            // The gap is clamped to 0.3–10 seconds, so a configured 0.1 still waits 0.3 seconds.
            next = Time.time + Mathf.Clamp(Cfg.ShinjiSakashimaEvery.Value, 0.3f, 10f);
            int damage = Mathf.Max(0, Cfg.ShinjiSakashimaDamage.Value);
            NpcBehaviour[] bodies = caught.ToArray();
            foreach (NpcBehaviour body in bodies)
            {
                if (body == null || body.IsKilled)
                    continue;

                NpcBehaviour blow = null;
                // 36 is 6 squared, so only neighbours closer than 6 units count. With B at 4 units
                // (16) and C at 5 units (25), B is chosen.
                float bestSq = 36f;
                foreach (NpcBehaviour other in caught)
                {
                    if (other == null || other == body || other.IsKilled)
                        continue;
                    float sq = (other.CenterPosition - body.CenterPosition).sqrMagnitude;
                    if (sq >= bestSq)
                        continue;

                    bestSq = sq;
                    blow = other;
                }

                // With no neighbour in range the monster strikes itself and is pushed straight up;
                // otherwise the push points from striker to target.
                NpcBehaviour target = blow != null ? blow : body;
                Vector3 direction = target == body
                    ? Vector3.up
                    : (target.CenterPosition - body.CenterPosition).normalized;

                target.CollisionHitThisFrame = false;
                target.OnHit(damage, direction, false, caster);
                target.CollisionHitThisFrame = true;
                // Each blow is reported to the spell with the striker's and target's positions for
                // its visuals.
                if (spell != null)
                    spell.SvBlow(body.CenterPosition, target.CenterPosition);
            }
        }

        private void OnDestroy()
        {
            // Unsubscribes first, so round events no longer reach this destroyed runner.
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
            // A runner destroyed before Init has no list and nothing to release.
            if (caught == null)
                return;

            foreach (NpcBehaviour body in caught)
                if (body != null)
                    NpcHold.Release(body, holdKey);
        }
    }
}
