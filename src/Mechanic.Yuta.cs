/*
 * Runs Rika as a timed server-side guard for one Come Rika spell, striking enemies near its caster
 * and, when no enemy is found, breakable props. Begin creates or refreshes a guard on its own
 * GameObject, and the static Active map keeps at most one guard per spell. Update scans at a
 * configured interval: a close target is struck at once, and a far one gets a visit effect and a
 * pending strike that lands after TravelTime. Finish ends the guard when it times out, when its
 * caster dies or disappears, when the server stops, or at round start or end. It tells the spell
 * to dismiss, logs the strike count and destroys the object.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    internal class YutaRikaGuard : MonoBehaviour
    {
        /// <summary>
        /// Horizontal distance within which Rika strikes on the spot instead of travelling first.
        /// </summary>
        private const float NearReach = 4.5f;
        /// <summary>
        /// Seconds between sending Rika to a far target and the pending strike landing.
        /// </summary>
        private const float TravelTime = 0.45f;
        private static readonly Dictionary<YutaComeRikaSpell, YutaRikaGuard> Active = new Dictionary<YutaComeRikaSpell, YutaRikaGuard>();
        /// <summary>
        /// Makes sure the round-event handlers are subscribed only once for the whole process.
        /// </summary>
        private static bool hooked;

        private YutaComeRikaSpell spell;
        private Pawn caster;
        private NetworkIdentity casterId;
        private float endsAt;
        private float next;
        /// <summary>
        /// A value of -1 means no pending strike; Update treats any positive time as a strike in
        /// flight.
        /// </summary>
        private float strikeAt = -1f;
        /// <summary>
        /// Until this time Rika counts as away on a visit, so near targets are not struck
        /// instantly.
        /// </summary>
        private float awayUntil = -1f;
        private int strikes;
        private NpcBehaviour pendingNpc;
        private NetworkPhysicsPropDestroy pendingProp;
        private bool finished;

        /// <summary>
        /// A recast by the same caster only pushes the end time out. A guard from a different
        /// caster is finished first and then replaced. The first scan waits 1.2 seconds.
        /// </summary>
        public static void Begin(YutaComeRikaSpell spell, Pawn caster, NetworkIdentity casterId, float duration)
        {
            Hook();
            YutaRikaGuard existing;
            if (Active.TryGetValue(spell, out existing) && existing != null)
            {
                if (existing.caster == caster) { existing.endsAt = Time.time + duration; return; }
                existing.Finish();
            }
            YutaRikaGuard guard = new GameObject("MOD_YutaRikaGuard").AddComponent<YutaRikaGuard>();
            guard.spell = spell;
            guard.caster = caster;
            guard.casterId = casterId;
            guard.endsAt = Time.time + duration;
            guard.next = Time.time + 1.2f;
            Active[spell] = guard;
        }

        private static void Hook()
        {
            if (hooked) return;
            hooked = true;
            RoundEvents.Started += DismissAll;
            RoundEvents.Ended += DismissAll;
        }

        private static void DismissAll()
        {
            // Iterates a copy because Finish removes entries from Active while the loop runs.
            foreach (YutaRikaGuard g in new List<YutaRikaGuard>(Active.Values)) if (g != null) g.Finish();
        }

        private void Finish()
        {
            // Guards against running twice, for example from a round event and from Update in the
            // same frame.
            if (finished) return;
            finished = true;
            if (spell != null && NetworkServer.active) { try { spell.SvDismiss(); } catch (System.Exception) { } }
            Plugin.Log.LogInfo("Rika (Yuta Wand) left after " + strikes + " strike(s).");
            YutaRikaGuard cur;
            // Removes the map entry only if it still points at this guard, so a replacement guard
            // stays registered.
            if (spell != null && Active.TryGetValue(spell, out cur) && cur == this) Active.Remove(spell);
            Destroy(gameObject);
        }

        private void Update()
        {
            if (finished) return;
            if (!NetworkServer.active || spell == null || caster == null || caster.IsDead || Time.time > endsAt) { Finish(); return; }
            try
            {
                // Resolves a strike sent by GoTo. It re-checks that the enemy is still alive or
                // the prop still breakable, because either may have changed during the trip.
                if (strikeAt > 0f && Time.time >= strikeAt)
                {
                    strikeAt = -1f;
                    if (pendingNpc != null && !pendingNpc.IsKilled) { spell.SvStrike(pendingNpc, caster, casterId); strikes++; }
                    else if (pendingProp != null && Combat.IsBreakable(pendingProp, false)) { spell.SvStrikeObject(pendingProp, casterId); strikes++; }
                    pendingNpc = null;
                    pendingProp = null;
                }
                // No new scan while a strike is in flight or before the interval has passed.
                if (strikeAt > 0f || Time.time < next) return;
                float interval = Mathf.Max(0.3f, Cfg.YutaRikaStrikeInterval.Value);
                next = Time.time + interval;
                float reach = Mathf.Clamp(Cfg.YutaRikaReach.Value, 2f, 60f);
                Vector3 me = caster.transform.position;
                Vector3 eye = me + Vector3.up * 1.2f;
                NpcBehaviour target = Combat.NearestEnemy(eye, reach, true, caster.transform);
                if (target != null)
                {
                    Vector3 targetAt = target.CenterPosition;
                    // Example with an interval of 1: GoTo sets awayUntil 1.9 s ahead. The scan at
                    // 1 s still sees Rika as away and sends her again, even to a near enemy.
                    if (FlatDistance(targetAt, me) <= NearReach && Time.time >= awayUntil) { spell.SvStrike(target, caster, casterId); strikes++; }
                    else
                    {
                        GoTo(targetAt, interval);
                        pendingNpc = target;
                        pendingProp = null;
                    }
                    return;
                }
                // nothing moving is close — a wall or a box can catch a swing too
                if (!Cfg.YutaRikaSmashesObjects.Value || Cfg.YutaRikaPropDamage.Value <= 0) return;
                // Props are searched in 70% of the reach, with 2 m at least; a reach of 10 gives 7
                // m.
                NetworkPhysicsPropDestroy prop = VisibleBreakable(eye, Mathf.Max(reach * 0.7f, 2f));
                if (prop == null) return;
                Vector3 propAt = Transmute.BoundsOf(prop.gameObject).center;
                if (FlatDistance(propAt, me) <= NearReach && Time.time >= awayUntil) { spell.SvStrikeObject(prop, casterId); strikes++; }
                else
                {
                    GoTo(propAt, interval);
                    pendingProp = prop;
                    pendingNpc = null;
                }
            }
            catch (System.Exception ex) { Plugin.Log.LogError("Rika's strike (Yuta Wand) failed: " + ex); }
        }

        private void GoTo(Vector3 at, float interval)
        {
            // The visit lasts 0.9 s longer than the scan interval, so it overlaps the next scan.
            float hold = interval + 0.9f;
            spell.SvVisit(at, hold);
            awayUntil = Time.time + hold;
            strikeAt = Time.time + TravelTime;
        }

        private NetworkPhysicsPropDestroy VisibleBreakable(Vector3 eye, float radius)
        {
            NetworkPhysicsPropDestroy best = null;
            float bestD = float.MaxValue;
            foreach (Combat.Victim v in Combat.GatherSphere(casterId, eye, radius, false))
            {
                if (v.Prop == null || !Combat.IsBreakable(v.Prop, false)) continue;
                Vector3 at = Transmute.BoundsOf(v.Prop.gameObject).center;
                // Skips props more than 3 m above or below eye height.
                if (Mathf.Abs(at.y - eye.y) > 3f) continue;
                float d = (at - eye).sqrMagnitude;
                // The wall test runs only for props closer than the current best, because the
                // distance check short-circuits first.
                if (d >= bestD || Combat.BlockedByWall(eye, at, caster.transform, v.Prop.transform)) continue;
                bestD = d;
                best = v.Prop;
            }
            return best;
        }

        /// <summary>
        /// Ignores height, so an enemy on a ledge straight above still counts as near.
        /// </summary>
        private static float FlatDistance(Vector3 a, Vector3 b) { a.y = 0f; b.y = 0f; return Vector3.Distance(a, b); }

        /// <summary>
        /// Covers destruction by other means than Finish, with the same ownership check on the map
        /// entry.
        /// </summary>
        private void OnDestroy() { YutaRikaGuard cur; if (spell != null && Active.TryGetValue(spell, out cur) && cur == this) Active.Remove(spell); }
    }
}
