using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Runs YOUR crow on the server: the timeout, and ending it always shows the
    /// player again - whatever way it ends.
    /// </summary>
    internal class ItachiCrowRunner : MonoBehaviour
    {
        // at most one per pawn; the dictionary is the registry everything looks to
        private static readonly Dictionary<Pawn, ItachiCrowRunner> Active = new Dictionary<Pawn, ItachiCrowRunner>();
        /// <summary>
        /// The round events are subscribed once per process, so repeated Begin calls don't add
        /// duplicate handlers.
        /// </summary>
        private static bool hooked;

        private ItachiCrowSpell spell;
        private Pawn pawn;
        private float start;
        private float until;
        private bool hidden;
        private bool ended;

        public static bool IsCrow(Pawn pawn)
        {
            ItachiCrowRunner r;
            // A runner that has ended but isn't destroyed yet doesn't count as a crow.
            return pawn != null && Active.TryGetValue(pawn, out r) && r != null && !r.ended;
        }

        // seconds into the clone - the re-cast debounce ignores early strays
        public static float Age(Pawn pawn)
        {
            ItachiCrowRunner r;
            // Returns 0 when there is no runner, which is below MinCrowSeconds.
            return pawn != null && Active.TryGetValue(pawn, out r) && r != null ? Time.time - r.start : 0f;
        }

        public static void Begin(ItachiCrowSpell spell, Pawn pawn, float duration, float speed, float climb, float size)
        {
            if (!hooked)
            {
                hooked = true;
                // everyone's bodies come back with the round
                RoundEvents.Started += EndAll;
                RoundEvents.Ended += EndAll;
            }
            ItachiCrowRunner old;
            // The old runner is stopped without telling clients, because the new begin effect
            // follows.
            if (Active.TryGetValue(pawn, out old) && old != null) old.Stop("replaced", false);

            ItachiCrowRunner r = new GameObject("MOD_ItachiCrow").AddComponent<ItachiCrowRunner>();
            r.spell = spell;
            r.pawn = pawn;
            r.start = Time.time;
            // a short grace on top of the duration
            r.until = Time.time + 0.35f + duration;
            // Registered before hiding, so if hiding fails, IsCrow still reports the crow and it
            // can still be ended.
            Active[pawn] = r;

            // hide the player - PlayerHide stack, id "ItachiCrow"
            try { PlayerHide.Hide(pawn, "ItachiCrow"); r.hidden = true; }
            catch (System.Exception e) { Plugin.Log.LogWarning("Crow Clone: couldn't hide the player: " + e.Message); }

            spell.SvCrow(pawn, duration, speed, climb, size);
        }

        // end someone's clone from anywhere
        public static void End(Pawn pawn, string why)
        {
            ItachiCrowRunner r;
            if (pawn != null && Active.TryGetValue(pawn, out r) && r != null) r.Stop(why, true);
        }

        // round change: the crows all end
        private static void EndAll()
        {
            if (!NetworkServer.active) return;
            // Iterates over a copy because Stop leads to OnDestroy, which removes entries from
            // Active.
            foreach (ItachiCrowRunner r in new List<ItachiCrowRunner>(Active.Values))
                if (r != null) r.Stop("round change", true);
        }

        private void Update()
        {
            if (ended) return;
            // If the server stops, the runner ends without Show; PlayerHide.Show is only called on
            // the server.
            if (!NetworkServer.active) { ended = true; Destroy(gameObject); return; }
            if (pawn == null || pawn.IsDead)
            {
                Stop("you fell", true);
                return;
            }
            if (Time.time >= until) { Stop("time's up", true); return; }
            // something else took over this player's mount: the crow ends
            if (Time.time - start > 1.35f
                && !(MountFx.For(pawn) is ItachiCrowFx))
                Stop("another ride took over", true);
        }

        // idempotent; OnDestroy is the safety net if this never runs
        private void Stop(string why, bool tellEveryone)
        {
            if (ended) return;
            ended = true;
            // Shown before Destroy so the player always comes back, even when the stop is quiet.
            Show();
            if (tellEveryone) Tell();
            Plugin.Log.LogInfo($"Crow Clone over ({why}) after {Time.time - start:0}s.");
            Destroy(gameObject);
        }

        // tell every client the crow came back
        private void Tell()
        {
            try { if (spell != null && pawn != null && NetworkServer.active) spell.SvCrowEnd(pawn); }
            catch (System.Exception) { }
        }

        // bring the player back - PlayerHide's stack unwinds no matter who called it
        private void Show()
        {
            // Show is only undone when Hide succeeded, so a failed Hide never pops someone else's
            // hide entry.
            if (!hidden) return;
            hidden = false;
            try { if (pawn != null && NetworkServer.active) PlayerHide.Show(pawn, "ItachiCrow"); }
            catch (System.Exception) { }
        }

        private void OnDestroy()
        {
            // Covers destruction by other means, such as a scene unload, without going through
            // Stop.
            if (!ended) { ended = true; Show(); Tell(); }
            ItachiCrowRunner r;
            // Removed only if the entry is still this runner, so a replacing runner's entry
            // survives the old one's destroy.
            if (pawn != null && Active.TryGetValue(pawn, out r) && r == this) Active.Remove(pawn);
        }
    }
}
