/*
 * Spawns a pool of water at a point that grows in, follows a moving target, and fades out before
 * destroying itself. Open creates the GameObject and calls Init, which clamps radius and life and
 * builds a flat disc, a wobbling rim line, a ripple line and a bubble emitter. Each Update grows
 * the pool over 0.22 s, eases it toward the MoveTo target, and redraws all parts. After Close is
 * called or life runs out, everything fades and shrinks over 0.35 s and the object is destroyed.
 * While the pool moves it also sheds bubbles on its trailing side.
 */
using System;
using UnityEngine;

namespace JujutsuWand
{
    // An expanding, rippling disc of water.
    internal class DagonPool : MonoBehaviour
    {
        /// <summary>
        /// t counts seconds since the pool opened; closeAt stays -1 until closing begins, then
        /// holds the t at which the fade started.
        /// </summary>
        private float radius, life, t = 0f, closeAt = -1f;
        private Transform disc;
        private Material discMat;
        private LineRenderer rim, ripple;
        private ParticleSystem bubbles;
        private Vector3 target;

        public static DagonPool Open(Vector3 at, float radius, float life)
        {
            DagonPool p = new GameObject("MOD_DagonPool").AddComponent<DagonPool>();
            p.Init(at, radius, life);
            return p;
        }

        private void Init(Vector3 at, float radius, float life)
        {
            // Floors keep a tiny or zero radius or life from producing an invisible or instantly
            // closed pool.
            this.radius = Mathf.Max(0.2f, radius);
            this.life = Mathf.Max(0.3f, life);
            transform.position = at;
            target = at;

            // The disc starts fully transparent, so nothing shows before the first Update sets its
            // alpha.
            discMat = Fx.Tinted(new Color(Fx.DagonDeep.r, Fx.DagonDeep.g, Fx.DagonDeep.b, 0f));
            disc = Fx.Part(transform, PrimitiveType.Cylinder,
                new Vector3(0f, 0.03f, 0f), new Vector3(0.01f, 0.004f, 0.01f), Vector3.zero, discMat).transform;

            rim = Fx.NewLine(transform, "rim"); rim.sharedMaterial = Fx.SoftLine;
            rim.loop = true; rim.positionCount = 32;

            ripple = Fx.NewLine(transform, "ripple"); ripple.sharedMaterial = Fx.SoftLine;
            ripple.loop = true; ripple.positionCount = 32;

            bubbles = Fx.NewParticles(transform, "bubbles", 160, -0.2f);
        }

        public void MoveTo(Vector3 p) { target = p; }
        /// <summary>
        /// Only the first call is recorded, so calling Close again does not restart the fade.
        /// </summary>
        public void Close() { if (closeAt < 0f) closeAt = t; }

        private void Update()
        {
            float dt = Time.deltaTime;
            t += dt;
            // Running out of life starts the same 0.35 s fade as Close.
            if (closeAt < 0f && t >= life) closeAt = t;

            float grow = Mathf.Clamp01(t / 0.22f);
            // For example, with closeAt 1.0 and t 1.175, fadeOut is 1 - 0.5 = 0.5.
            float fadeOut = closeAt < 0f ? 1f : 1f - Mathf.Clamp01((t - closeAt) / 0.35f);
            if (closeAt >= 0f && fadeOut <= 0f) { Destroy(gameObject); return; }

            Vector3 prev = transform.position;
            // 1 - exp(-dt*18) gives the same smoothing at any frame rate; at 60 fps it closes
            // about 26% of the remaining gap each frame.
            transform.position = Vector3.Lerp(transform.position, target, 1f - Mathf.Exp(-dt * 18f));
            Vector3 drift = transform.position - prev;

            float alpha = grow * fadeOut;
            // The radius starts at 25% and reaches full size as grow reaches 1, then shrinks with
            // fadeOut; radius 2 at grow 0.5 gives 2 * 0.625 = 1.25.
            float r = radius * (0.25f + 0.75f * grow) * fadeOut;

            if (disc != null) disc.localScale = new Vector3(r * 2f, 0.004f, r * 2f);
            Fx.SetColor(discMat, new Color(Fx.DagonDeep.r, Fx.DagonDeep.g, Fx.DagonDeep.b, 0.88f * alpha));

            Vector3 center = transform.position + Vector3.up * 0.06f;
            for (int i = 0; i < 32; i++)
            {
                float a = (i / 32f) * Mathf.PI * 2f;
                // Five bumps of ±6% run around the rim and rotate over time.
                float wob = 1f + 0.06f * Mathf.Sin(a * 5f + t * 6f);
                rim.SetPosition(i, center + new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * r * wob);
            }
            // Width follows the full radius, not r, with a floor of 0.5, so small pools still get
            // a 0.06 wide rim.
            Fx.SetLine(rim, Fx.DagonFoam, 0.9f * alpha, 0.12f * Mathf.Max(0.5f, radius));

            // rp repeats from 0 to 1 every 0.625 s; the ripple grows from 30% to 100% of r and
            // fades as it grows.
            float rp = (t * 1.6f) % 1f;
            Fx.Circle(ripple, center + Vector3.up * 0.01f, Vector3.right, Vector3.forward, r * (0.3f + 0.7f * rp));
            Fx.SetLine(ripple, new Color(0.7f, 0.9f, 1f, 1f), 0.6f * alpha * (1f - rp), 0.05f * Mathf.Max(0.5f, radius));

            // At full alpha this spawns about 30 bubbles a second, while dt*30 stays below 1.
            if (UnityEngine.Random.value < dt * 30f * alpha)
            {
                Vector2 o = UnityEngine.Random.insideUnitCircle * r * 0.8f;
                Fx.Emit(bubbles, center + new Vector3(o.x, 0f, o.y), Vector3.up * UnityEngine.Random.Range(0.3f, 0.9f),
                    UnityEngine.Random.Range(0.04f, 0.1f), UnityEngine.Random.Range(0.3f, 0.6f),
                    new Color(0.85f, 0.95f, 1f, 0.8f));
            }
            // The drift has to exceed 0.01 units in a frame before the wake bubbles start.
            if (drift.sqrMagnitude > 0.0001f && UnityEngine.Random.value < 0.8f)
            {
                Vector2 o = UnityEngine.Random.insideUnitCircle * r;
                // The spawn point is pushed back by r against the drift, so the wake trails behind
                // the moving pool.
                Vector3 sweep = new Vector3(o.x, 0f, o.y) - drift.normalized * r;
                Fx.Emit(bubbles, center + sweep, -drift.normalized * 0.5f + Vector3.up * 0.4f,
                    UnityEngine.Random.Range(0.1f, 0.25f), UnityEngine.Random.Range(0.4f, 0.8f),
                    new Color(0.95f, 0.98f, 1f, 0.6f));
            }
        }

        private void OnDestroy()
        {
            // Destroys the disc material along with the pool.
            if (discMat != null) Destroy(discMat);
        }
    }
}
