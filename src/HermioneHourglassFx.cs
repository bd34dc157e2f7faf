/*
 * Animates a short gold spiral, a floor ring with turning ticks, and falling sand around one fixed
 * point, then removes itself. Init must run first: it stores the point and the leaving flag and
 * creates the lines and particle system. Update rewrites all of these every frame from one timer.
 * A sine fade rises and falls over 1.2 s, and the GameObject is destroyed when that time ends. The
 * leaving flag only changes the height at which sand grains start.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JujutsuWand
{
    // The Hermione conjuration: a rising gold spiral, an hourglass-glyph ring on the floor and drifting sand.
    internal class HermioneHourglassFx : MonoBehaviour
    {
        private Vector3 at;
        private bool leaving;
        /// <summary>
        /// Seconds since the effect began; drives the fade, the lifetime and the spin angle.
        /// </summary>
        private float t;
        private LineRenderer spiral;
        private LineRenderer face;
        /// <summary>
        /// Init fills exactly 12 tick lines, matching the 12 indices Update walks.
        /// </summary>
        private readonly List<LineRenderer> ticks = new List<LineRenderer>();
        private ParticleSystem sand;

        public void Init(Vector3 at, bool leaving)
        {
            this.at = at;
            this.leaving = leaving;
            spiral = Fx.NewLine(transform, "spiral");
            spiral.sharedMaterial = Fx.SoftLine;
            spiral.positionCount = 60;
            face = Fx.NewLine(transform, "face");
            face.sharedMaterial = Fx.SoftLine;
            face.loop = true;
            face.positionCount = 40;
            for (int i = 0; i < 12; i++) ticks.Add(Fx.NewLine(transform, "tick"));
            sand = Fx.NewParticles(transform, "sand", 120, 0.6f);
        }

        private void Update()
        {
            t += Time.deltaTime;
            // Normalises the 1.2 s lifetime to 0..1.
            float life = Mathf.Clamp01(t / 1.2f);
            // Returning right after Destroy keeps the rest of this frame from touching the lines.
            if (life >= 1f) { Object.Destroy(gameObject); return; }
            // Fade peaks at 1 mid-life (0.6 s) and is 0 at both ends; life 0.25 gives about 0.71.
            float fade = Mathf.Sin(life * Mathf.PI);

            // a spiral coiling up through the gold column
            float spin = -t * 6f;
            for (int i = 0; i < 60; i++)
            {
                // f runs 0..1 over the 60 points, giving three full turns (6π) and a height of 0
                // to 2.
                float f = i / 59f;
                float phi = f * Mathf.PI * 6f + spin;
                // Radius is 0.78 at both ends and narrows to 0.08 at f = 0.5, so the coil pinches
                // at height 1.
                float r = Mathf.Abs(f - 0.5f) * 1.4f + 0.08f;
                spiral.SetPosition(i, at + new Vector3(Mathf.Cos(phi) * r, f * 2f, Mathf.Sin(phi) * r));
            }
            Fx.SetLine(spiral, Fx.HermioneGold, 0.8f * fade, 0.05f);

            // the hourglass glyph on the floor: a face outline...
            float R = 1.1f;
            for (int i = 0; i < 40; i++)
            {
                // Divides by 40, not 39, because the loop flag already closes the ring back to
                // point 0.
                float a = i / 40f * Mathf.PI * 2f;
                face.SetPosition(i, at + new Vector3(Mathf.Cos(a) * R, 0.05f, Mathf.Sin(a) * R));
            }
            Fx.SetLine(face, Fx.HermioneGold, 0.6f * fade, 0.04f);
            // ...with rune ticks that spin slowly
            for (int i = 0; i < 12; i++)
            {
                // Ticks turn at a quarter of the spiral's rate: spin is -6 rad/s, so ticks move at
                // -1.5 rad/s.
                float a = i / 12f * Mathf.PI * 2f + spin * 0.25f;
                Vector3 d = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a));
                // Each tick runs radially from radius 0.95 to the ring at 1.1, lifted 0.05 like
                // the ring.
                ticks[i].SetPosition(0, at + d * (R - 0.15f) + Vector3.up * 0.05f);
                ticks[i].SetPosition(1, at + d * R + Vector3.up * 0.05f);
                Fx.SetLine(ticks[i], Fx.HermioneGold, 0.8f * fade, 0.05f);
            }

            // sand drifting down through the column, starting higher up on departure
            if (Random.value < 0.7f)
            {
                // Starts 1.2–2 above the point when leaving and 0.8–1.6 otherwise, plus up to 0.15
                // of jitter. At most one grain per frame, on about 70% of frames, so the rate
                // follows the frame rate.
                Vector3 sp = at + Vector3.up * (leaving ? Random.Range(1.2f, 2f) : Random.Range(0.8f, 1.6f))
                           + Random.insideUnitSphere * 0.15f;
                Fx.Emit(sand, sp, Vector3.down * 0.3f, 0.04f, 0.8f, Fx.HermioneGold);
            }
        }
    }
}
