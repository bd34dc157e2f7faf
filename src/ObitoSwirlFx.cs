using System.Collections.Generic;
using UnityEngine;

namespace JujutsuWand
{
    // a three-armed spiral that spins about its centre, either fixed in place
    // for a set life or following a moving point until its owner lets go.
    internal class ObitoSwirlFx : MonoBehaviour
    {
        // how the swirl changes size over its life
        public enum Mode
        {
            // a plain swirl at whatever size it was handed, no size animation at all
            Steady,
            // grows in quickly, then fades out toward the end
            Open,
            // shrinks from full size down to nothing
            Close,
        }

        public static ObitoSwirlFx At(Vector3 at, float radius, float life, Mode mode, float spin)
        {
            // Returns null when the line material is not ready, so callers must check.
            if (Fx.LineMaterial == null)
            {
                return null;
            }

            ObitoSwirlFx f = new GameObject("MOD_ObitoSwirl").AddComponent<ObitoSwirlFx>();
            f.fixedCenter = at;
            f.radius = radius;
            // Life is floored at 0.05 so a zero or negative life cannot become the endless mode
            // used by Following.
            f.life = Mathf.Max(0.05f, life);
            f.mode = mode;
            f.spin = spin;
            f.Build();
            return f;
        }

        // Follows a moving centre for as long as it lives, and keeps itself
        // facing the given direction.
        public static ObitoSwirlFx Following(System.Func<Vector3> center, System.Func<Vector3> facing, float radius, float spin)
        {
            if (Fx.LineMaterial == null)
            {
                return null;
            }

            ObitoSwirlFx f = new GameObject("MOD_ObitoSwirl").AddComponent<ObitoSwirlFx>();
            f.center = center;
            f.facing = facing;
            f.radius = radius;
            // A life of 0 disables the self-destroy in LateUpdate and sets k to 0 in Place.
            f.life = 0f; // runs until whoever owns it lets go
            f.mode = Mode.Steady;
            f.spin = spin;
            f.Build();
            return f;
        }

        private const int Arms = 3;          // one per tomoe
        private const int Points = 24;       // segments per arm

        private System.Func<Vector3> center;
        private System.Func<Vector3> facing;
        private Vector3 fixedCenter;
        private float radius;
        private float life;
        private Mode mode;
        private float spin;
        private float t;

        // hide without tearing down: the owner keeps this alive but nothing is drawn
        public bool Hidden;

        // a multiplier on every line's alpha; 1 is the swirl as normally drawn
        public float Alpha = 1f;

        private readonly List<LineRenderer> cores = new List<LineRenderer>();
        private readonly List<LineRenderer> glows = new List<LineRenderer>();

        private void Build()
        {
            // wide where each arm starts at the centre, thinning toward its tip
            AnimationCurve width = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 0.25f));
            for (int i = 0; i < Arms; i++)
            {
                LineRenderer glow = Fx.NewLine(transform, "glow");
                glow.positionCount = Points;
                glow.widthCurve = width;
                glows.Add(glow);

                LineRenderer core = Fx.NewLine(transform, "arm");
                core.positionCount = Points;
                core.widthCurve = width;
                cores.Add(core);
            }
            Place();
        }

        private void LateUpdate()
        {
            t += Time.deltaTime;
            // Place calls the owner's delegates; any exception there destroys the swirl.
            try
            {
                Place();
            }
            catch (System.Exception)
            {
                // the owning transform was destroyed out from under us
                Destroy(gameObject);
                return;
            }

            // Only At-created swirls end themselves; Following swirls must be destroyed by their
            // owner.
            if (life > 0f && t >= life)
            {
                Destroy(gameObject);
            }
        }

        private void Place()
        {
            // k is the fraction of life used; an endless swirl stays at 0.
            float k = life > 0f ? Mathf.Clamp01(t / life) : 0f;

            float r = radius;
            float alpha = Alpha;
            if (mode == Mode.Open)
            {
                // grows fast: full size by about 60% of its life
                float grow = Mathf.Min(1f, k * 1.6f);
                // The sine eases the growth out; at k=0.3 grow is 0.48 and the radius about 0.68
                // of full.
                r *= Mathf.Sin(grow * Mathf.PI * 0.5f);
                // fades out over the last 45%
                alpha *= 1f - Mathf.Clamp01((k - 0.55f) / 0.45f);
            }
            else if (mode == Mode.Close)
            {
                // 1 -> 0
                r *= 1f - k * k;
                // eases off after the first quarter
                alpha *= Mathf.Clamp01(1.25f - k);
            }
            if (Hidden)
            {
                alpha = 0f;
            }

            // without a facing the swirl turns toward the camera
            Vector3 c = this.center != null ? this.center() : fixedCenter;
            Vector3 toward;
            if (this.facing != null)
            {
                toward = this.facing();
            }
            else
            {
                Camera cam = Camera.main;
                toward = cam != null ? cam.transform.position - c : Vector3.forward;
            }
            // A zero direction falls back to forward so Normalize does not get a zero vector.
            if (toward.sqrMagnitude < 1e-6f)
            {
                toward = Vector3.forward;
            }
            toward.Normalize();

            Vector3 right = Vector3.Cross(toward, Vector3.up);
            // When looking straight up or down, crossing with up degenerates, so X is used
            // instead.
            if (right.sqrMagnitude < 1e-4f)
            {
                right = Vector3.Cross(toward, Vector3.right);
            }
            right.Normalize();
            Vector3 up = Vector3.Cross(toward, right);

            float ang = t * spin;
            for (int arm = 0; arm < Arms; arm++)
            {
                LineRenderer core = cores[arm];
                LineRenderer glow = glows[arm];
                for (int i = 0; i < Points; i++)
                {
                    float u = i / (float)(Points - 1);
                    // Each arm starts 6% out from the centre and winds 2.4π (432°), offset by 120°
                    // per arm.
                    float rr = r * (0.06f + 0.94f * u);
                    float th = -ang + arm * Mathf.PI * 2f / Arms + u * Mathf.PI * 2.4f;
                    Vector3 p = c + (right * Mathf.Cos(th) + up * Mathf.Sin(th)) * rr;
                    // The core is nudged 0.003 toward the viewer so it draws over its glow without
                    // z-fighting.
                    core.SetPosition(i, p + toward * 0.003f);
                    glow.SetPosition(i, p);
                }

                // The width follows the animated radius, with a floor so a shrunk swirl still
                // draws.
                core.widthMultiplier = Mathf.Max(0.002f, r * 0.2f);
                glow.widthMultiplier = Mathf.Max(0.003f, r * 0.36f);
                Gradient(core, Fx.ObitoSwirlCore, Fx.ObitoSwirlEdge, alpha * 0.95f, alpha * 0.7f);
                Gradient(glow, Fx.ObitoSwirlEdge, Fx.ObitoSwirlEdge, alpha * 0.12f, alpha * 0.3f);
            }
        }

        private static void Gradient(LineRenderer lr, Color inner, Color outer, float innerAlpha, float outerAlpha)
        {
            // A new Gradient is assigned each frame because colorGradient takes the gradient as a
            // whole; alphas are clamped so an Alpha above 1 cannot overflow.
            Gradient g = new Gradient();
            g.SetKeys(
                new[] { new GradientColorKey(inner, 0f), new GradientColorKey(outer, 1f) },
                new[] { new GradientAlphaKey(Mathf.Clamp01(innerAlpha), 0f), new GradientAlphaKey(Mathf.Clamp01(outerAlpha), 1f) });
            lr.colorGradient = g;
        }
    }
}
