/*
 * Gives the Demon Slayer wand code two scene-side helpers. The first is a base for effects that
 * pass a 0-to-1 progress value to Tick each frame and destroy themselves when their lifetime runs
 * out. The second is a server-side guard that scales down or blocks hits on one pawn until a
 * deadline. Both end early on round start or end once subscribed, and both unsubscribe in
 * OnDestroy. Guards are kept one per name and pawn in a static table, so a repeated Add renews the
 * existing guard instead of registering a second filter.
 */
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>Shared lifetime for the Demon Slayer wands' scene effects.</summary>
    internal abstract class DemonSlayerFx : MonoBehaviour
    {
        protected float life = 1.0f;
        protected float t;
        protected readonly List<Material> mats = new List<Material>();

        /// <summary>
        /// Receives progress clamped to 0..1; with life 2 and t 0.5, k is 0.25.
        /// </summary>
        protected abstract void Tick(float k);
        /// <summary>
        /// Subclasses must call this themselves to be cleaned up with the round; OnDestroy
        /// unsubscribes either way.
        /// </summary>
        protected void Hook() { RoundEvents.Started += Kill; RoundEvents.Ended += Kill; }
        protected void Kill() { if (this != null) Destroy(gameObject); }

        protected virtual void Update()
        {
            t += Time.deltaTime;
            // A life of zero or less skips the division and gives k = 1, so Tick sees the final
            // state once before destruction.
            float k = life > 0 ? Mathf.Clamp01(t / life) : 1f;
            Tick(k);
            if (t >= life) Destroy(gameObject);
        }

        protected virtual void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
            // Materials a subclass adds to mats are owned by this effect and destroyed with it.
            foreach (var m in mats) if (m != null) Destroy(m);
        }
    }

    /// <summary>Negates or weakens a pawn's incoming hits for a while.</summary>
    internal class DemonSlayerGuard : MonoBehaviour
    {
        private static readonly Dictionary<string, DemonSlayerGuard> Active = new Dictionary<string, DemonSlayerGuard>();

        private Pawn pawn;
        private string key;
        private float until;
        private float factor;
        private System.Func<PlayerHits.Hit, bool> when;

        public static void Add(Pawn pawn, string name, float seconds, float factor, System.Func<PlayerHits.Hit, bool> when = null)
        {
            if (!Mirror.NetworkServer.active || pawn == null) return;
            string key = "W12Guard_" + name + "_" + pawn.netId;
            DemonSlayerGuard g;
            if (Active.TryGetValue(key, out g) && g != null)
            {
                // A renewal only pushes the deadline later and keeps the stronger reduction, the
                // lower factor.
                g.until = Mathf.Max(g.until, Time.time + seconds);
                g.factor = Mathf.Min(g.factor, factor);
                return;
            }
            g = new GameObject("MOD_W12Guard").AddComponent<DemonSlayerGuard>();
            g.pawn = pawn;
            g.key = key;
            g.until = Time.time + seconds;
            g.factor = Mathf.Clamp01(factor);
            g.when = when;
            Active[key] = g;
            PlayerHits.AddFilter(key, factor <= 0 ? 0 : 100, g.Filter);
            RoundEvents.Started += g.Stop;
            RoundEvents.Ended += g.Stop;
        }

        public static void Remove(Pawn pawn, string name)
        {
            if (pawn == null) return;
            DemonSlayerGuard g;
            if (Active.TryGetValue("W12Guard_" + name + "_" + pawn.netId, out g) && g != null) g.Stop();
        }

        private void Filter(PlayerHits.Hit hit)
        {
            // Hits on other pawns, and hits that come after the deadline but before Update
            // destroys the guard, pass unchanged.
            if (hit == null || hit.Pawn != pawn || Time.time >= until) return;
            if (when != null && !when(hit)) return;
            if (factor <= 0f) hit.Blocked = true;
            else
            {
                // For example, factor 0.4 on 25 damage gives 10, and impact force is scaled by the
                // same factor.
                hit.Damage = Mathf.RoundToInt(hit.Damage * factor);
                hit.ImpactForce *= factor;
            }
        }

        private void Stop() { if (this != null) Destroy(gameObject); }
        private void Update() { if (pawn == null || pawn.IsDead || Time.time >= until) Destroy(gameObject); }
        private void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
            PlayerHits.RemoveFilter(key);
            DemonSlayerGuard g;
            // The g == this check stops a guard from removing a newer guard that has since taken
            // the same key.
            if (key != null && Active.TryGetValue(key, out g) && g == this) Active.Remove(key);
        }
    }
}
