/*
 * Server-side component, one per caster, that strikes nearby targets on a timer on behalf of a
 * spell. Begin replaces any runner for the same caster, splits the duration into equal intervals
 * and registers the new runner in a static map. Each Update that reaches the next tick time runs
 * Tick. Tick gathers victims in a sphere, skips those behind walls, strikes each with a sideways
 * push and configured damage, and reports one point back through SvHit. The runner destroys itself
 * when the server stops, the caster dies or is gone, the ticks run out or the deadline passes.
 * OnDestroy then removes it from the map.
 */
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Seven Swords Dance, server side: one runner per caster that strikes everything around the caster
    /// a fixed number of times spread over the duration, and reports the first landed hit of each tick
    /// back to the spell for its effect.
    /// </summary>
    internal class KillerBSwordsRunner : MonoBehaviour
    {
        private static readonly Dictionary<Pawn, KillerBSwordsRunner> Active = new Dictionary<Pawn, KillerBSwordsRunner>();

        private KillerBSevenSwordsSpell spell;
        private Pawn caster;
        private NetworkIdentity casterId;
        private float radius;
        private float until;
        private float interval;
        private float nextTick;
        private int ticksLeft;
        private int hitCount;

        public static void Begin(KillerBSevenSwordsSpell spell, Pawn caster, NetworkIdentity casterId,
            float duration, float radius, int hits)
        {
            KillerBRounds.Hook();
            KillerBSwordsRunner old;
            // The old runner's OnDestroy runs later and only removes the map entry while it still
            // points to itself, so it cannot remove the new runner.
            if (Active.TryGetValue(caster, out old) && old != null)
                Destroy(old.gameObject);
            KillerBSwordsRunner r = new GameObject("MOD_KillerBSwordsRunner").AddComponent<KillerBSwordsRunner>();
            r.spell = spell;
            r.caster = caster;
            r.casterId = casterId;
            r.radius = radius;
            // E.g. a 3 s duration with 7 hits gives one tick about every 0.43 s.
            r.interval = duration / hits;
            r.ticksLeft = hits;
            // The first tick comes after half an interval, at most 0.15 s: an interval of 0.43
            // gives 0.15, and 0.2 gives 0.1.
            r.nextTick = Time.time + Mathf.Min(0.15f, r.interval * 0.5f);
            // The extra 0.5 s gives the last tick room before the deadline check in Update ends
            // the runner.
            r.until = Time.time + duration + 0.5f;
            Active[caster] = r;
        }

        public static void EndAll()
        {
            // The loop works on a copy because each runner's OnDestroy removes its own entry. The
            // map is then cleared at once, so no stale runner remains in it.
            foreach (KillerBSwordsRunner r in new List<KillerBSwordsRunner>(Active.Values))
            {
                if (r != null) Destroy(r.gameObject);
            }
            Active.Clear();
        }

        private void Update()
        {
            if (!NetworkServer.active || caster == null || caster.IsDead || Time.time >= until || ticksLeft <= 0)
            {
                Destroy(gameObject);
                return;
            }
            if (Time.time < nextTick) return;
            // nextTick advances from its previous value rather than from now, so a late frame does
            // not shift later ticks. ticksLeft is counted before the strike, so a failing tick
            // still uses one up.
            nextTick += interval;
            ticksLeft--;
            try
            {
                Tick();
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Seven Swords Dance failed: " + e);
                // An error ends the whole dance, not just the current tick.
                Destroy(gameObject);
            }
        }

        private void Tick()
        {
            Vector3 feet = caster.transform.position;
            float s = Mathf.Clamp(caster.transform.lossyScale.y, 0.3f, 3f);
            // The strike sphere is centred 0.9 times the scale above the feet.
            Vector3 center = feet + Vector3.up * 0.9f * s;
            Vector3 fxPoint = Vector3.zero;
            bool fx = false;
            foreach (Combat.Victim v in Combat.GatherSphere(casterId, center, radius, Combat.BreakValuables))
            {
                // Victims without a Root skip the wall test.
                if (v.Root != null && Combat.BlockedByWall(center, v.Point, caster.transform, v.Root)) continue;
                Vector3 dir = DomainHelpers.Flat(v.Point - feet);
                // A victim standing on the caster is pushed along the caster's facing.
                if (dir.sqrMagnitude < 0.01f) dir = DomainHelpers.Flat(caster.transform.forward);
                dir.Normalize();
                Vector3 side = Vector3.Cross(Vector3.up, dir);
                // The push mixes outward 0.8, sideways 0.6 and upward 0.15, then normalizes the
                // result.
                Vector3 push = (dir * 0.8f + side * 0.6f + Vector3.up * 0.15f).normalized;
                if (v.Npc != null) v.Npc.CollisionHitThisFrame = false;
                // Damage and force from config are floored at zero, and a true result from Strike
                // counts as a landed hit.
                if (Combat.Strike(v, casterId, push,
                    Mathf.Max(0, Cfg.KillerBSwordsEnemyDamage.Value),
                    Mathf.Max(0, Cfg.KillerBSwordsPlayerDamage.Value),
                    Mathf.Max(0, Cfg.KillerBSwordsPropDamage.Value),
                    Mathf.Max(0f, Cfg.KillerBSwordsForce.Value)))
                {
                    hitCount++;
                    // The effect point is the first landed hit whose Body is null, so each tick
                    // sends at most one SvHit.
                    if (!fx && v.Body == null)
                    {
                        fx = true;
                        fxPoint = v.Point;
                    }
                }
            }
            if (fx && spell != null) spell.SvHit(fxPoint);
        }

        private void OnDestroy()
        {
            KillerBSwordsRunner r;
            if (caster != null && Active.TryGetValue(caster, out r) && r == this)
                Active.Remove(caster);
            // The count covers landed hits across all ticks of this runner.
            Plugin.Log.LogInfo($"Seven Swords Dance over ({hitCount} hit(s) landed).");
        }
    }
}
