/*
 * Runs the server-side, timed Mask Beasts attack for one pawn. Begin either extends the pawn's
 * running runner or creates a new one, and each runner is registered in a static per-pawn table.
 * Update ends the runner when the server stops, the pawn dies or time runs out; otherwise it
 * triggers fire and wind blasts on separate timers. Each blast picks a target near its own slot,
 * applies damage after a delay that grows with distance, and passes the same numbers to the spell
 * for visuals. OnDestroy unregisters the runner, tells the spell it has ended and logs the
 * counters.
 */
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>Mask Beasts fire by themselves: every fire interval they find a foe (or a breakable) within range and schedule a fire blast there, and every wind interval a wind blast. Server work owned by one player, gone when the time runs out or they die.</summary>
    internal class KakuzuBeastsRunner : MonoBehaviour
    {
        /// <summary>
        /// Holds at most one runner per pawn, so a second cast on the same pawn extends the running
        /// one instead of stacking.
        /// </summary>
        private static readonly Dictionary<Pawn, KakuzuBeastsRunner> Active = new Dictionary<Pawn, KakuzuBeastsRunner>();

        private KakuzuBeastsSpell spell;

        private Pawn pawn;
        private NetworkIdentity caster;
        /// <summary>
        /// Absolute Time.time at which the runner ends, not a remaining duration.
        /// </summary>
        private float until;
        /// <summary>
        /// Absolute times of the next fire and wind blasts; Update moves each one forward after its
        /// blast.
        /// </summary>
        private float nextFire;
        private float nextWind;
        /// <summary>
        /// Counts used only in the log line written on destroy; hits is also added to from the
        /// delayed callbacks.
        /// </summary>
        private int fires;
        private int winds;
        private int hits;

        /// <summary>
        /// Set in OnDestroy so that Begin never extends a runner that is being torn down.
        /// </summary>
        private bool ended;

        /// <summary>Begin (or extend) the pawn's beasts. Returns the seconds until they end.</summary>
        public static float Begin(KakuzuBeastsSpell spell, Pawn pawn, NetworkIdentity caster, float duration)
        {
            KakuzuRound.Ensure();
            // When extending, only the end time and spell are replaced; the original caster and
            // blast timers are kept. Example: until 10 at time 7 with duration 5 gives max(10, 12)
            // = 12 and returns 5, while duration 2 keeps 10 and returns 3.
            if (Active.TryGetValue(pawn, out KakuzuBeastsRunner existing) && existing != null && !existing.ended)
            {
                existing.until = Mathf.Max(existing.until, Time.time + duration);
                existing.spell = spell;
                return existing.until - Time.time;
            }
            var runner = new GameObject("MOD_KakuzuBeasts").AddComponent<KakuzuBeastsRunner>();
            runner.spell = spell;
            runner.pawn = pawn;
            runner.caster = caster;
            runner.until = Time.time + duration;
            // After the 0.75 s lead-in, the first fire blast comes at 0.9 s and the first wind
            // blast at 1.85 s.
            runner.nextFire = Time.time + 0.75f + 0.15f;
            runner.nextWind = Time.time + 0.75f + 1.1f;
            // Indexer assignment replaces any ended entry still stored for this pawn.
            Active[pawn] = runner;
            return duration;
        }

        /// <summary>End every running beast process early. Called on a leave / world change: the blasts are server work and must not outlive the world they strike.</summary>
        public static void EndAll()
        {
            foreach (KakuzuBeastsRunner runner in new List<KakuzuBeastsRunner>(Active.Values))
            {
                if (runner != null) UnityEngine.Object.Destroy(runner.gameObject);
            }
            Active.Clear();
        }

        private void Update()
        {
            // Each frame these end conditions are checked before any blast, so nothing fires after
            // the pawn dies or the time runs out.
            if (!NetworkServer.active || pawn == null || pawn.IsDead || Time.time >= until)
            {
                Destroy(gameObject);
                return;
            }

            try
            {
                // The range is read every frame, so config changes apply to running beasts.
                // Example: 100 becomes 40, and 1 becomes 2.
                float range = Mathf.Clamp(Cfg.KakuzuBeastsRange.Value, 2f, 40f);
                if (Time.time >= nextFire)
                {
                    // The next time is measured from now rather than from the missed time, so a
                    // long frame delays later blasts and never causes a burst of catch-up blasts.
                    nextFire = Time.time + Mathf.Clamp(Cfg.KakuzuBeastsFireInterval.Value, 0.3f, 30f);
                    Fire(range);
                }
                if (Time.time >= nextWind)
                {
                    nextWind = Time.time + Mathf.Clamp(Cfg.KakuzuBeastsWindInterval.Value, 0.3f, 30f);
                    Wind(range);
                }
            }
            catch (Exception e)
            {
                // Any exception during a blast ends the whole runner rather than retrying every
                // frame.
                Plugin.Log.LogError("Mask Beasts failed: " + e);
                Destroy(gameObject);
            }
        }

        /// <summary>Nearest non-player-controlled foe in line of sight, else the nearest breakable in line of sight, else none.</summary>
        private bool PickTarget(Vector3 from, float range, out Vector3 point)
        {
            // When the method returns false, point keeps the start position and callers ignore it.
            point = from;

            Transform shooter = pawn.transform;
            NpcBehaviour npc = null;
            float best = float.MaxValue;
            foreach (NpcBehaviour candidate in Combat.FindEnemies(from, range))
            {
                if (Combat.IsPlayerControlled(candidate)) continue;
                float sq = (candidate.CenterPosition - from).sqrMagnitude;
                // Distance is compared before the wall check, so the wall test runs only on
                // candidates closer than the current best.
                if (sq >= best) continue;
                if (Combat.BlockedByWall(from, candidate.CenterPosition, shooter, candidate.transform)) continue;
                best = sq;
                npc = candidate;
            }
            if (npc != null)
            {
                point = npc.CenterPosition;
                return true;
            }

            // Breakables are considered only when no monster passed every check.
            NetworkPhysicsPropDestroy breakable = Combat.NearestBreakable(from, range, false);
            if (breakable == null) return false;
            // Aims at the centre of the breakable's bounds rather than at its pivot.
            Vector3 centre = Transmute.BoundsOf(breakable.gameObject).center;
            if (Combat.BlockedByWall(from, centre, shooter, breakable.transform)) return false;
            point = centre;
            return true;
        }

        private void Fire(float range)
        {
            Vector3 slot = KakuzuBeastSlots.Slot(pawn, 0);
            // With no target, nothing is scheduled and the fire count is left unchanged.
            if (!PickTarget(slot, range, out Vector3 point)) return;

            // Travel time proportional to the distance the mask has to cover, clamped so near blasts are not instant and far ones do not lag.
            float travel = Mathf.Clamp(Vector3.Distance(slot, point) / 16f, 0.15f, 1.2f);
            // Example travel times: 8 m gives 0.5 s, 1 m gives 0.0625 s raised to 0.15 s, and 40 m
            // gives 2.5 s capped at 1.2 s.
            float radius = Mathf.Clamp(Cfg.KakuzuBeastsFireRadius.Value, 0.3f, 8f);
            int npcDamage = Mathf.Max(0, Cfg.KakuzuBeastsFireEnemyDamage.Value);
            int propDamage = Mathf.Max(0, Cfg.KakuzuBeastsFirePropDamage.Value);
            // The caster is copied into a local, so the delayed callback uses the identity
            // captured when the blast was scheduled.
            NetworkIdentity who = caster;
            KakuzuLater.Run(travel, delegate
            {
                hits += Combat.BlastArea(who, point, radius, npcDamage, 0, propDamage, 8f, 0.35f);
            });
            fires++;
            // The visual gets the same point, travel time and radius, so it lines up with the
            // delayed damage.
            if (spell != null) spell.SvFire(pawn, point, travel, radius);
        }

        private void Wind(float range)
        {
            Vector3 slot = KakuzuBeastSlots.Slot(pawn, 1);
            if (!PickTarget(slot, range, out Vector3 point)) return;

            // Wind travels far faster than fire spreads.
            float travel = Mathf.Clamp(Vector3.Distance(slot, point) / 28f, 0.08f, 0.6f);
            // Example: 14 m gives 0.5 s, and 20 m gives about 0.71 s capped at 0.6 s.
            int npcDamage = Mathf.Max(0, Cfg.KakuzuBeastsWindEnemyDamage.Value);
            int propDamage = Mathf.Max(0, Cfg.KakuzuBeastsWindPropDamage.Value);
            float force = Mathf.Clamp(Cfg.KakuzuBeastsWindForce.Value, 0f, 200f);

            // The push direction is flattened to horizontal; if the target is almost straight
            // above or below, the pawn's facing is used instead.
            Vector3 dir = DomainHelpers.Flat(point - slot);
            if (dir.sqrMagnitude < 0.0001f) dir = DomainHelpers.Flat(pawn.transform.forward);
            // Tilts the push upward: flat (1,0,0) plus 0.35 up normalises to about (0.944, 0.330,
            // 0).
            dir = (dir.normalized + Vector3.up * 0.35f).normalized;

            NetworkIdentity who = caster;
            KakuzuLater.Run(travel, delegate
            {
                // Uses a fixed 1.8 m sphere around the point and skips player victims, so wind
                // never hits players.
                foreach (Combat.Victim v in Combat.GatherSphere(who, point, 1.8f, Combat.BreakValuables))
                {
                    if (v.Player != null) continue;
                    if (Combat.Strike(v, who, dir, npcDamage, 0, propDamage, force)) hits++;
                }
            });
            winds++;
            if (spell != null) spell.SvWind(pawn, point, travel);
        }

        private void OnDestroy()
        {
            ended = true;
            // The reference check keeps a newer runner registered for the same pawn from being
            // removed by this older one.
            if (pawn != null && Active.TryGetValue(pawn, out KakuzuBeastsRunner runner) && ReferenceEquals(runner, this)) Active.Remove(pawn);
            try
            {
                // Exceptions here are swallowed so the summary log below is still written.
                if (NetworkServer.active && spell != null && pawn != null) spell.SvEnd(pawn);
            }
            catch (Exception) { }
            Plugin.Log.LogInfo($"Mask Beasts gone: {fires} fire blast(s), {winds} wind blast(s), {hits} hit(s).");
        }
    }
}
