/*
 * While a spin lasts, six curved water blades sweep round a pawn under a fast-turning rim ring,
 * and droplets fly off along the direction of travel. The effect ramps up over 0.15 s, fades over
 * 0.25 s once the spin time is over, and destroys itself a second after the spin ends. It also
 * ends at once if the pawn is gone or a round starts or ends.
 */
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Blastoise spin: a fan of six water blades whirls round the caster under a bright rim ring,
    // with droplets flung off tangentially while the spin lasts.
    internal class BlastoiseSpinFx : MonoBehaviour
    {
        private Transform pawn;
        private float seconds;
        private float t;
        private LineRenderer rim;
        private readonly List<LineRenderer> blades = new List<LineRenderer>();
        private ParticleSystem spray;
        private float nextSpray;

        public void Init(Transform pawn, float seconds)
        {
            this.pawn = pawn;
            this.seconds = seconds;
            rim = Fx.NewLine(transform, "rim");
            rim.loop = true;
            rim.positionCount = 36;
            rim.sharedMaterial = Fx.SoftLine;
            for (int i = 0; i < 6; i++)
            {
                LineRenderer r = Fx.NewLine(transform, "blade" + i);
                r.positionCount = 6;
                r.sharedMaterial = Fx.SoftLine;
                blades.Add(r);
            }
            spray = Fx.NewParticles(transform, "spray", 400, 0.9f);
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        private void Kill() { if (this != null) Destroy(gameObject); }

        private void Update()
        {
            t += Time.deltaTime;
            // Total life is seconds + 1, which covers the 0.25 s fade with time to spare.
            if (pawn == null || t > seconds + 1f) { Destroy(gameObject); return; }

            bool spinning = t < seconds;
            // With seconds = 2, t = 2.1 gives 1 - 0.1 / 0.25 = 0.6.
            float strength = spinning ? Mathf.Clamp01(t / 0.15f) : 1f - Mathf.Clamp01((t - seconds) / 0.25f);
            Vector3 center = pawn.position + Vector3.up * 0.7f;
            float reach = 1.1f;

            // The rim races round at tail-speed, so the ring reads as motion, not decoration.
            float spin = t * 28f;
            Fx.SnorlaxCircle(rim, center, reach, 0.04f, spin);
            Fx.SetLine(rim, Fx.BlastoiseRim, strength * 0.8f, 0.09f);

            for (int i = 0; i < blades.Count; i++)
            {
                // The six blades are spaced 60° apart.
                float ang = spin + i * Mathf.PI * 2f / blades.Count;
                for (int s = 0; s < 6; s++)
                {
                    // Each blade point lags 0.12 rad behind the one before it, and its distance
                    // grows from 0.35 to 1.0 of reach (0.35 + 5 × 0.13), so the blades curl back
                    // against the spin.
                    float a = ang - s * 0.12f;
                    blades[i].SetPosition(s, center + new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * reach * (0.35f + s * 0.13f));
                }
                Fx.SetLine(blades[i], Fx.BlastoiseWater, strength * 0.7f, 0.08f);
            }

            // Droplets spawn only during the spin itself, at most one per frame and no more often
            // than every 10 ms.
            if (spinning && Time.time >= nextSpray)
            {
                nextSpray = Time.time + 0.01f;
                float a = UnityEngine.Random.Range(0f, Mathf.PI * 2f);
                Vector3 out_ = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a));
                // (-z, 0, x) is out_ turned a quarter turn in the same sense as the rising blade
                // angle, so droplets fly off in the direction of spin.
                Vector3 tangent = new Vector3(-out_.z, 0f, out_.x);
                Fx.Emit(spray, center + out_ * reach, tangent * 5f + out_ * 2f + Vector3.up * UnityEngine.Random.Range(0.5f, 2f),
                    UnityEngine.Random.Range(0.05f, 0.11f), UnityEngine.Random.Range(0.3f, 0.6f),
                    UnityEngine.Random.value < 0.5f ? Fx.BlastoiseWater : Fx.BlastoiseFoam);
            }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
        }
    }
}
