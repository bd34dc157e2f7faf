/*
 * Runs deferred and per-frame effects on their own GameObjects. HeroLater calls one action once
 * its delay passes; on a round start or end it either runs the action early (cleanup) or discards
 * it. HeroTimed calls Tick every frame until its pawn dies or disappears, its time runs out, a
 * round changes, or a Start with the same key replaces it. It then calls End at most once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // A delayed effect that is dropped when the round changes, or run then if it cleans up.
    internal class HeroLater : MonoBehaviour
    {
        private float at;
        private Action act;
        private bool done;
        private bool cleanup;

        public void Init(float seconds, Action act, bool cleanup)
        {
            at = Time.time + Mathf.Max(0f, seconds);
            this.act = act;
            this.cleanup = cleanup;
            RoundEvents.Started += RoundChange;
            RoundEvents.Ended += RoundChange;
        }

        private void RoundChange()
        {
            // Cleanup actions run now instead of waiting. For the others, done is set before
            // destroying so that a late Update cannot fire a dropped action.
            if (cleanup) { Fire(); return; }
            done = true;
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            if (Time.time >= at) Fire();
        }

        private void Fire()
        {
            // done makes the action run at most once, even if both a round event and Update reach
            // Fire.
            if (done) return;
            done = true;
            try { if (act != null) act(); }
            catch (Exception e) { Plugin.Log.LogWarning("A delayed effect failed: " + e.Message); }
            if (this != null) Destroy(gameObject);
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= RoundChange;
            RoundEvents.Ended -= RoundChange;
        }
    }

    // A timed effect ticked every frame. Only one of a key is alive at a time.
    internal class HeroTimed : MonoBehaviour
    {
        private static readonly Dictionary<string, HeroTimed> Running = new Dictionary<string, HeroTimed>();

        public Pawn Pawn;
        public float Until;
        public System.Action<HeroTimed> Tick;
        public System.Action<HeroTimed> End;
        public float Age;
        private string key;
        private bool ended;

        public static HeroTimed Start(string key, Pawn pawn, float seconds, System.Action<HeroTimed> tick, System.Action<HeroTimed> end)
        {
            // Stopping the old effect first runs its End before the new one registers under the
            // same key.
            Stop(key);
            HeroTimed t = new GameObject("MOD_W16Timed_" + key).AddComponent<HeroTimed>();
            t.key = key;
            t.Pawn = pawn;
            t.Until = Time.time + seconds;
            t.Tick = tick;
            t.End = end;
            Running[key] = t;
            RoundEvents.Started += t.Finish;
            RoundEvents.Ended += t.Finish;
            return t;
        }

        public static HeroTimed Get(string key)
        {
            HeroTimed t;
            return Running.TryGetValue(key, out t) && t != null ? t : null;
        }

        public static void Stop(string key)
        {
            HeroTimed old = Get(key);
            if (old != null) old.Finish();
        }

        public void Finish()
        {
            if (ended) return;
            ended = true;
            try { if (End != null) End(this); }
            catch (Exception e) { Plugin.Log.LogWarning("Ending a timed effect failed: " + e.Message); }
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            Age += Time.deltaTime;
            // Until is public, so a tick may push the end further out.
            if (Pawn == null || Pawn.IsDead || Time.time >= Until)
            {
                Finish();
                return;
            }
            try { if (Tick != null) Tick(this); }
            catch (Exception e) { Plugin.Log.LogWarning("A timed effect failed: " + e.Message); Finish(); }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Finish;
            RoundEvents.Ended -= Finish;
            HeroTimed me;
            // The entry is removed only if it still points here, because a replaced effect is
            // destroyed after its successor has taken the key.
            if (Running.TryGetValue(key, out me) && me == this) Running.Remove(key);
            // Destruction that bypassed Finish still runs End once, ignoring errors.
            if (!ended)
            {
                ended = true;
                try { if (End != null) End(this); }
                catch (Exception) { }
            }
        }
    }
}
