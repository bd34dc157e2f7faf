/*
 * A one-shot, server-side blast that goes off after a wind-up delay and knocks everything around
 * the caster outward. Begin creates a new GameObject that holds the caster, its network identity,
 * the radius and the absolute fire time. It also subscribes Stop to round start and end, so a
 * pending runner is removed between rounds. Update waits for the fire time, then strikes every
 * gathered victim not blocked by a wall, adds drain to the caster and asks the spell to show the
 * burst. The object destroys itself after that single attempt, and OnDestroy unsubscribes.
 */
using System;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Psycho Boost: waits out the wind-up, then blasts everything around the caster away.
    internal class MewtwoBoostRunner : MonoBehaviour
    {
        MewtwoBoostSpell spell;
        Pawn caster;
        Mirror.NetworkIdentity casterId;
        float at;
        float radius;

        public static void Begin(MewtwoBoostSpell spell, Pawn caster, Mirror.NetworkIdentity casterId, float windup, float radius)
        {
            MewtwoBoostRunner runner = new GameObject("MOD_MewtwoBoost").AddComponent<MewtwoBoostRunner>();
            runner.spell = spell;
            runner.caster = caster;
            runner.casterId = casterId;
            // The fire time is absolute. For example, a windup of 0.8 cast at Time.time 10 fires
            // on the first Update at or after 10.8.
            runner.at = Time.time + windup;
            runner.radius = radius;
            RoundEvents.Started += runner.Stop;
            RoundEvents.Ended += runner.Stop;
        }
        void Stop()
        { if (this != null) UnityEngine.Object.Destroy(gameObject); }
        // SERVER ONLY side.
        void Update()
        {
            // If the caster is gone or dead during the wind-up, the blast is cancelled and no
            // drain is applied.
            if (!NetworkServer.active || caster == null || caster.IsDead)
            { UnityEngine.Object.Destroy(gameObject); return; }
            if (Time.time < at) return;
            try
            {
                // The blast center is 1.1 units above the caster's feet, and it is used for the
                // gather, the wall checks, the push direction and the visual.
                Vector3 center = caster.transform.position + Vector3.up * 1.1f;
                float force = Mathf.Clamp(Cfg.MewtwoBoostForce.Value, 0f, 80f);
                int hit = 0;
                foreach (Combat.Victim v in Combat.GatherSphere(casterId, center, radius, Combat.BreakValuables))
                {
                    if (Combat.BlockedByWall(center, v.Point, caster.transform, v.Root))
                        continue;
                    Vector3 push = v.Point - center;
                    // A negative vertical part is zeroed, so victims below the center are pushed
                    // sideways, not into the floor.
                    push.y = Mathf.Max(0f, push.y);
                    // A victim at the center would give a near-zero vector that cannot be
                    // normalized usefully, so the caster's facing is used instead.
                    if (push.sqrMagnitude < 0.01f)
                        push = caster.transform.forward;
                    if (v.Npc != null)
                        v.Npc.CollisionHitThisFrame = false;
                    // The direction is outward plus 0.4 up, renormalized. An outward (1,0,0)
                    // becomes about (0.93,0.37,0). Only strikes that Strike reports as landed are
                    // counted.
                    if (Combat.Strike(v, casterId, (push.normalized + Vector3.up * 0.4f).normalized,
                        Mathf.Max(0, Cfg.MewtwoBoostEnemyDamage.Value), Mathf.Max(0, Cfg.MewtwoBoostPlayerDamage.Value),
                        Mathf.Max(0, Cfg.MewtwoBoostPropDamage.Value), force))
                        hit++;
                }
                // Drain is added once per blast, clamped to 0–600 seconds, whether or not anything
                // was hit.
                MewtwoDrain.Add(caster, Mathf.Clamp(Cfg.MewtwoBoostDrainSeconds.Value, 0f, 600f));
                // The spell component may be gone by now. Then the burst visual is skipped, but
                // the damage has already been dealt.
                if (spell != null)
                    spell.SvBurst(center, radius);
                Plugin.Log.LogInfo("Psycho Boost: " + hit + " hit(s).");
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Psycho Boost blast failed: " + e);
            }
            // This is outside the try, so a blast that throws still ends the runner instead of
            // retrying every frame.
            UnityEngine.Object.Destroy(gameObject);
        }
        void OnDestroy()
        {
            // Unsubscribing keeps the static round events from holding onto a destroyed runner.
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
        }
    }
}
