/*
 * Draws a pulsing red cord between a guard pawn and a mate pawn for a clamped duration, with a
 * wider glow line along the same points. A static map links each mate to its current cord, so
 * Flash can brighten it by mate alone; Init registers the instance and OnDestroy unregisters it.
 * Each Tick rebuilds the points between the two pawns' chest heights and fades both lines near the
 * end.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    internal class KirishimaLinkFx : HeroAnim
    {
        private static readonly Dictionary<Pawn, KirishimaLinkFx> ByMate = new Dictionary<Pawn, KirishimaLinkFx>();

        private Pawn guard;
        private Pawn mate;
        private LineRenderer cord;
        private LineRenderer glow;
        private float flash;

        // flare the cord hard
        public static void Flash(Pawn mate)
        {
            KirishimaLinkFx fx;
            if (mate != null && ByMate.TryGetValue(mate, out fx) && fx != null)
            {
                // Tick decays this by 3 per second, so a full flash is gone in about a third of a
                // second.
                fx.flash = 1f;
            }
        }

        public void Init(Pawn guard, Pawn mate, float seconds)
        {
            this.guard = guard;
            this.mate = mate;
            KirishimaLinkFx old;
            // Destroy is deferred to the end of the frame, so the old cord's OnDestroy runs after
            // the new entry is written, finds it is no longer the registered one and leaves it in
            // place.
            if (ByMate.TryGetValue(mate, out old) && old != null)
            {
                Destroy(old.gameObject);
            }
            ByMate[mate] = this;
            glow = Line("glow", 20, true);
            cord = Line("cord", 20, false);
            HeroDraw.Ring(mate.transform.position + Vector3.up * 1.1f, Vector3.up, 0.2f, 1f, Fx.KirishimaRed, 0.06f, 0.5f);
            Begin(Mathf.Clamp(seconds, 0.5f, 120f));
        }

        protected override void Tick(float k)
        {
            if (guard == null || mate == null || guard.IsDead || mate.IsDead)
            {
                Destroy(gameObject);
                return;
            }
            flash = Mathf.Max(0f, flash - Time.deltaTime * 3f);
            Vector3 from = guard.transform.position + Vector3.up * 1.15f;
            Vector3 to = mate.transform.position + Vector3.up * 1.15f;
            Vector3 across = Vector3.Cross((to - from).normalized, Vector3.up);
            int n = cord.positionCount;
            for (int i = 0; i < n; i++)
            {
                // u runs from 0 to 1, and the sin(u·π) factor makes the wobble zero at both ends
                // and its full 0.06 at the middle, so the cord stays pinned to both chests.
                float u = i / (float)(n - 1);
                // the cord hangs a little and throbs along its length
                Vector3 p = Vector3.Lerp(from, to, u)
                    + (across * Mathf.Sin(u * 12f + t * 4f) * 0.06f
                    + Vector3.up * Mathf.Cos(u * 12f + t * 4f) * 0.06f) * Mathf.Sin(u * Mathf.PI);
                cord.SetPosition(i, p);
                glow.SetPosition(i, p);
            }
            // fade stays 1 until 0.4 before life, then falls linearly; with 0.2 left it is 0.5.
            float fade = Mathf.Clamp01((life - t) / 0.4f);
            Fx.SetLine(cord, Color.Lerp(Fx.KirishimaRed, Color.white, flash * 0.6f), 0.85f * fade, 0.025f + flash * 0.04f);
            Fx.SetLine(glow, Fx.KirishimaRed, (0.30f + flash * 0.6f) * fade, 0.18f + flash * 0.3f);
        }

        protected override void OnDestroy()
        {
            KirishimaLinkFx cur;
            if (mate != null && ByMate.TryGetValue(mate, out cur) && cur == this) ByMate.Remove(mate);
            base.OnDestroy();
        }
    }
}
