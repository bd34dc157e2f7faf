using System;
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Fate Reading's thread of destiny. A crimson fate-thread runs from Vanessa to each living
    // player, drooping like a cord between them and swaying gently. Begin/Snap/EndAll are static
    // so every casting path shares the one thread set on the caster.
    internal class VanessaFateFx : NoelleFxBase
    {
        private static VanessaFateFx current;
        private readonly Dictionary<Pawn, LineRenderer> threads = new Dictionary<Pawn, LineRenderer>();
        private Pawn caster;
        private float nextScan;

        // Threads run from Vanessa to each player, rescanned every second so a late joiner gets one too.
        public static void Begin(Pawn caster, float seconds)
        {
            // A second Begin while a reading is running only lengthens that reading, so there is
            // never more than one thread set. Max keeps a shorter recast from cutting the current
            // one short.
            if (current != null)
            {
                current.life = Mathf.Max(current.life, current.t + seconds);
                return;
            }
            current = new GameObject("MOD_VanessaFate").AddComponent<VanessaFateFx>();
            current.caster = caster;
            // The first reading lasts from 1 to 600 seconds, so Begin(caster, 0) still runs for 1
            // second.
            current.life = Mathf.Clamp(seconds, 1f, 600f);
            current.Hook();
        }

        // Cuts one player's thread for good.
        public static void Snap(Pawn pawn)
        {
            if (current == null || pawn == null) return;
            LineRenderer lr;
            if (current.threads.TryGetValue(pawn, out lr) && lr != null)
                UnityEngine.Object.Destroy(lr.gameObject);
            // The entry stays with a null value instead of being removed. The rescan checks
            // ContainsKey, so it never makes this player a new thread, and Tick skips null
            // entries.
            current.threads[pawn] = null;
        }

        // Winds the reading down.
        public static void EndAll()
        {
            // Min means EndAll can only shorten the reading. The 0.4 s matches the fade-out window
            // in Tick.
            if (current != null) current.life = Mathf.Min(current.life, current.t + 0.4f);
        }

        protected override void Tick(float k)
        {
            if (caster == null) { Kill(); return; }
            if (Time.time >= nextScan)
            {
                nextScan = Time.time + 1f;
                foreach (Pawn p in ShadowHelpers.Players())
                    if (p != null && p != caster && !threads.ContainsKey(p))
                        threads[p] = NoelleKit.Line(transform, "fate", 20, false, true);
            }
            // Fades in over the first 0.5 s and out over the last 0.4 s. For example, at t = 0.25
            // the fade is 0.5.
            float fade = Mathf.Clamp01(t / 0.5f) * Mathf.Clamp01((life - t) / 0.4f);
            Vector3 a = caster.transform.position + Vector3.up * 1.1f;
            foreach (KeyValuePair<Pawn, LineRenderer> e in threads)
            {
                LineRenderer lr = e.Value;
                if (lr == null) continue;
                // A dead or missing player keeps their renderer but it is drawn invisible. If the
                // same Pawn lives again, its thread shows again.
                if (e.Key == null || e.Key.IsDead) { Fx.SetLine(lr, VanessaColors.Fate, 0f, 0f); continue; }
                Vector3 b = e.Key.transform.position + Vector3.up * 1.1f;
                int n = lr.positionCount;
                for (int i = 0; i < n; i++)
                {
                    // f runs from 0 at the caster to 1 at the player. This needs at least two
                    // points, or n - 1 is zero.
                    float f = i / (float)(n - 1);
                    // sin(f·π) is 0 at both ends and 1 at the middle, so the cord sags 0.4 ± 0.1
                    // at its midpoint while the ends stay fixed.
                    lr.SetPosition(i, Vector3.Lerp(a, b, f)
                        + Vector3.down * Mathf.Sin(f * Mathf.PI) * (0.4f + Mathf.Sin(t * 2f + f * 3f) * 0.1f));
                }
                Fx.SetLine(lr, VanessaColors.Fate, 0.75f * fade, 0.03f);
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Clear the static only when it still points to this instance.
            if (current == this) current = null;
        }
    }
}
