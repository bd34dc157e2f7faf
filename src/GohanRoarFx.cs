/*
 * Init creates two looping 48-point rings and ten two-point spikes at headings 36° apart with up
 * to 10° of jitter. It also throws 60 dust sparks outward from the center once. Each Tick widens
 * the counter-rotating rings around the fixed center. The spikes sit around the caster's current
 * position, or the center if there is no caster, slowly turning as their tips rise. Everything
 * fades with k.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JujutsuWand {
    // A gold ring bursts out and 10 spikes shoot up around Gohan.
    internal class GohanRoarFx : FriezaKitFx {
        private YAPYAP.Pawn caster;
        private Vector3 center;
        private float radius;
        private LineRenderer ring;
        private LineRenderer ring2;
        private readonly List<LineRenderer> spikes = new List<LineRenderer>();
        private readonly List<float> angles = new List<float>();

        public void Init(YAPYAP.Pawn caster, Vector3 center, float radius) {
            this.caster = caster; this.center = center; this.radius = radius;
            transform.position = center;
            Begin(1.1f);
            ring = Line("ring", 48, Fx.GohanGold, 0.2f);
            ring.loop = true;
            ring2 = Line("ring2", 48, Color.white, 0.1f);
            ring2.loop = true;
            for (int i = 0; i < 10; i++) {
                spikes.Add(Line("spike" + i, 2, Fx.GohanGold, 0.1f));
                angles.Add(i * 36f + UnityEngine.Random.Range(-10f, 10f));
            }
            var sp = Sparks(80, 0.6f);
            for (int i = 0; i < 60; i++) {
                var d = Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f) * Vector3.forward;
                Fx.Emit(sp, center + Vector3.up * 0.1f, d * UnityEngine.Random.Range(4f, 9f) + Vector3.up * UnityEngine.Random.Range(0.5f, 2f),
                    UnityEngine.Random.Range(0.1f, 0.25f), UnityEngine.Random.Range(0.4f, 0.8f), new Color(0.75f, 0.68f, 0.55f, 0.7f));
            }
        }

        protected override void Tick(float k) {
            var c = caster != null ? caster.transform.position : center;
            // The square root makes the rings expand fast and then slow down; at k=0.25 the radius
            // is halfway from 0.5 to radius.
            var rr = Mathf.Lerp(0.5f, radius, Mathf.Sqrt(k));
            FriezaKitFx.Circle(ring, center + Vector3.up * 0.1f, rr, Vector3.right, Vector3.forward, 0.03f, t * 3f);
            FriezaKitFx.Circle(ring2, center + Vector3.up * 0.15f, rr * 0.85f, Vector3.right, Vector3.forward, 0.05f, -t * 4f);
            Fx.SetLine(ring, Fx.GohanGold, 1f - k, 0.35f * (1f - k) + 0.03f);
            Fx.SetLine(ring2, Color.white, 1f - k, 0.15f * (1f - k) + 0.02f);
            // rise eases from 0 to 1 over the first half of k and then holds at 1, so spike tips
            // top out 2.6 above their base.
            var rise = Mathf.Sin(Mathf.Clamp01(k * 2f) * Mathf.PI * 0.5f);
            for (int i = 0; i < spikes.Count; i++) {
                var dir = Quaternion.Euler(0f, angles[i] + t * 30f, 0f) * Vector3.forward;
                var b = c + dir * 0.45f + Vector3.up * 0.2f;
                spikes[i].SetPosition(0, b);
                spikes[i].SetPosition(1, b + Vector3.up * (1.2f + 1.4f * rise) + dir * 0.2f);
                Fx.SetLine(spikes[i], Fx.GohanGold, 1f - k, 0.12f);
            }
        }
    }
}
