// =================================================================
// OnePieceClingFx.cs — sparkling trail that follows a target for a while.
// =================================================================
using UnityEngine;

namespace JujutsuWand
{
    /// <summary>
    /// A glowing magic afterglow that sticks to a target for a while — particles are sprinkled
    /// around its body and drift upward so it reads as a trail. Self-destroys
    /// when the target is gone or the time runs out.
    /// </summary>
    class OnePieceClingFx : OnePieceAnim
    {
        Transform target;
        float until, acc;
        Color a, b;
        float rate, rise, size;
        ParticleSystem ps;

        public static void On(Transform target, float seconds, Color a, Color b, float rate, float rise, float size)
        {
            // Nothing is spawned while effects are off or when there is no target.
            if (!OnePieceFx.On || target == null) return;
            var go = new GameObject("MOD_W14Cling");
            go.AddComponent<OnePieceClingFx>().Init(target, seconds, a, b, rate, rise, size);
        }

        void Init(Transform target, float seconds, Color a, Color b, float rate, float rise, float size)
        {
            Hook();
            this.target = target;
            this.a = a; this.b = b;
            this.rate = rate; this.rise = rise; this.size = size;
            // Lifetime is clamped to 0.1–60 s, whatever the caller passes.
            this.until = Time.time + Mathf.Clamp(seconds, 0.1f, 60f);
            ps = Fx.NewParticles(transform, "cling", 220, -0.3f);
        }

        void Update()
        {
            // Emission stops but live particles finish. The object goes 1.2 s later, and disabling
            // stops any further Update from re-entering this branch.
            if (target == null || Time.time >= until)
            {
                if (ps != null) ps.Stop(true, ParticleSystemStopBehavior.StopEmitting);
                Object.Destroy(gameObject, 1.2f);
                enabled = false;
                return;
            }
            // Carries fractional particles across frames. At rate 30 and 60 fps this adds 0.5 per
            // frame, so one particle is emitted every other frame.
            acc += Time.deltaTime * rate;
            // Sprinkles around a point 0.9 above the target's pivot rather than at its feet.
            var center = target.position + Vector3.up * 0.9f;
            while (acc >= 1f)
            {
                acc -= 1f;
                // Spot somewhere around the target, then keep flowing upward.
                var p = center + new Vector3(
                    UnityEngine.Random.Range(-0.45f, 0.45f),
                    UnityEngine.Random.Range(-0.8f, 0.6f),
                    UnityEngine.Random.Range(-0.45f, 0.45f));
                // Upward speed is 0.5–1.4 times rise, plus a little jitter so the particles don't
                // move in lockstep.
                Fx.Emit(ps, p,
                    Vector3.up * UnityEngine.Random.Range(0.5f, 1.4f) * rise + UnityEngine.Random.insideUnitSphere * 0.25f,
                    UnityEngine.Random.Range(0.6f, 1.2f) * size, UnityEngine.Random.Range(0.3f, 0.65f),
                    Color.Lerp(a, b, UnityEngine.Random.value));
            }
        }
    }
}
