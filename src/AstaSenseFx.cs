/*
 * Shows arrows on the ground pointing from a pawn toward enemies in range. Every 0.5 of t it
 * rescans and sorts the enemies nearest first. Each Tick maps the sorted list onto twelve fixed
 * arrows, hiding slots with no enemy, a killed one, or one within 0.5. Nearer enemies get longer,
 * redder arrows, and everything fades in and out. The effect ends if the pawn is gone or dead.
 */
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>close range: little arrows on the ground around the wielder, pointing toward the nearest live enemies in range.</summary>
    internal class AstaSenseFx : MayuriAnim
    {
        private Pawn pawn;
        private float range;
        /// <summary>
        /// Only the twelve nearest enemies from each scan can get an arrow.
        /// </summary>
        private const int Max = 12;
        private readonly LineRenderer[] arrows = new LineRenderer[Max];
        private readonly List<NpcBehaviour> found = new List<NpcBehaviour>();
        private float nextScan;

        public void Init(Pawn pawn, float seconds, float range)
        {
            this.pawn = pawn;
            this.range = range;

            for (int i = 0; i < Max; i++) arrows[i] = Line("arrow" + i, 5, null);

            Begin(seconds);
        }

        protected override bool Tick(float k, float dt)
        {
            if (pawn == null || pawn.IsDead) return false;

            Vector3 me = pawn.transform.position;

            // the scan isn't free and the list barely changes inside a second
            if (t >= nextScan)
            {
                // nextScan starts at 0, so the first Tick scans.
                nextScan = t + 0.5f;
                found.Clear();
                found.AddRange(Combat.FindEnemies(me, range));
                // Comparing squared distances gives the same order without square roots.
                found.Sort((a, b) => (a.CenterPosition - me).sqrMagnitude.CompareTo((b.CenterPosition - me).sqrMagnitude));
            }

            // Fades in over the first third of t and out over the last 0.6 of life.
            float fade = Mathf.Clamp01((life - t) / 0.6f) * Mathf.Clamp01(t * 3f);

            for (int i = 0; i < Max; i++)
            {
                LineRenderer l = arrows[i];

                // An enemy can die between scans, hence the IsKilled check. A hidden slot does not
                // shift later enemies up.
                NpcBehaviour e = i < found.Count ? found[i] : null;
                if (e == null || e.IsKilled)
                {
                    l.enabled = false;
                    continue;
                }

                Vector3 off = MayuriKit.Flat(e.CenterPosition - me);
                float d = off.magnitude;
                // Below 0.5 horizontal distance the arrow is hidden, which also avoids dividing by
                // a near-zero d.
                if (d < 0.5f)
                {
                    l.enabled = false;
                    continue;
                }

                l.enabled = true;
                Vector3 dir = off / d;
                Vector3 across = Vector3.Cross(Vector3.up, dir);

                // the closer it is, the longer and redder the arrow
                float near = 1f - Mathf.Clamp01(d / range);
                // At d = range / 4, near = 0.75 and len = 0.35 + 0.75 × 0.75 ≈ 0.91.
                float len = Mathf.Lerp(0.35f, 1.1f, near);
                // The shaft runs from 1.1 out to 1.1 + len. The two barbs at points 2 and 4 angle
                // back toward the wielder, so the head points at the enemy.
                Vector3 tip = me + Vector3.up * 0.15f + dir * 1.1f;
                Vector3 back = tip + dir * len;

                l.SetPosition(0, tip);
                l.SetPosition(1, back);
                l.SetPosition(2, back - dir * 0.25f + across * 0.18f);
                l.SetPosition(3, back);
                l.SetPosition(4, back - dir * 0.25f - across * 0.18f);

                Fx.SetLine(l, Color.Lerp(new Color(1f, 0.85f, 0.3f, 1f), new Color(1f, 0.15f, 0.1f, 1f), near), fade, 0.06f);
            }

            return true;
        }
    }
}
