/*
 * Animates one projectile from a start point to a target, followed by a short impact. Launch
 * builds the host object and a particle system. When an orb transform is handed over, Launch also
 * reparents the orb under the host, gives its renderers private material copies and adds a fading
 * trail. Update moves the host along a slight upward arc for the travel time and calls Land once
 * on arrival. It then grows and fades a dark shock sphere for half a second and destroys the host
 * 1.4 seconds after arrival. OnDestroy frees the shock material and the orb's copied materials.
 */
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;

namespace JujutsuWand
{
    internal class ObitoOrbShotFx : MonoBehaviour
    {
        /// <summary>
        /// Material copies made for the adopted orb. This component owns them and destroys them in
        /// OnDestroy.
        /// </summary>
        private readonly List<Material> own = new List<Material>();

        private Transform orb;
        private Vector3 from;
        private Vector3 to;
        private float travel;
        private float t;
        private bool landed;
        private EventReference sound;
        private ParticleSystem bits;
        private TrailRenderer trail;
        private Transform shock;
        private Material shockMat;

        /// <summary>A Ten-Tails orb flies from 'from' to 'to' and blows up on arrival. If
        /// 'orb' is given (taken from the caster's ring) it FLIES with a trail; otherwise
        /// only the blast plays. Local animation only.</summary>
        public static void Launch(Transform orb, Vector3 from, Vector3 to, float travel,
            EventReference sound)
        {
            var go = new GameObject("MOD_ObitoOrbShot");
            var f = go.AddComponent<ObitoOrbShotFx>();
            f.from = from;
            f.to = to;
            // Floored at 0.05 so the t / travel division in Update is always defined.
            f.travel = Mathf.Max(0.05f, travel);
            f.sound = sound;
            f.transform.position = from;
            f.bits = Fx.NewParticles(f.transform, "bits", 120, 0.1f);

            if (orb != null)
            {
                // Reparenting and then zeroing the local position snaps the orb onto the host,
                // which starts at 'from'. From then on the orb moves with the host.
                orb.SetParent(f.transform, true);
                orb.localPosition = Vector3.zero;
                f.orb = orb;
                // Give the flying orb its own runtime materials so it keeps its look
                // after the cast's shared materials are destroyed.
                foreach (var r in orb.GetComponentsInChildren<Renderer>(true))
                {
                    if (r == null || r.sharedMaterial == null) continue;
                    // HideAndDontSave keeps these copies out of the hierarchy and out of automatic
                    // scene cleanup, which is why OnDestroy destroys them explicitly.
                    var m = new Material(r.sharedMaterial) { hideFlags = HideFlags.HideAndDontSave };
                    r.sharedMaterial = m;
                    f.own.Add(m);
                }
                // Without the shared line material no trail is made, but the orb still flies.
                if (Fx.LineMaterial != null)
                {
                    var trailGO = new GameObject("trail");
                    trailGO.transform.SetParent(f.transform, false);
                    f.trail = trailGO.AddComponent<TrailRenderer>();
                    f.trail.sharedMaterial = Fx.LineMaterial;
                    f.trail.time = 0.22f;
                    f.trail.widthMultiplier = 0.16f;
                    // Width tapers from full at the newest point to zero at the oldest.
                    f.trail.widthCurve = AnimationCurve.Linear(0f, 1f, 1f, 0f);
                    f.trail.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                    f.trail.receiveShadows = false;
                    var grad = new Gradient();
                    grad.SetKeys(
                        new[]
                        {
                            new GradientColorKey(Fx.ObitoSwirlCore, 0f),
                            new GradientColorKey(Fx.ObitoSwirlEdge, 1f)
                        },
                        new[]
                        {
                            new GradientAlphaKey(0.85f, 0f),
                            new GradientAlphaKey(0f, 1f)
                        });
                    // Along the trail, colour runs from core to edge and alpha from 0.85 to 0.
                    f.trail.colorGradient = grad;
                }
            }
        }

        private void Update()
        {
            t += Time.deltaTime;
            if (!landed)
            {
                float k = Mathf.Clamp01(t / travel);
                // Arc height is 6% of the flight distance times sin(πk): zero at both ends and
                // highest midway. Example: a 10-unit shot peaks 0.6 units above the straight line
                // at k = 0.5.
                var arc = Vector3.Distance(from, to) * 0.06f * Mathf.Sin(k * Mathf.PI);
                transform.position = Vector3.Lerp(from, to, k) + Vector3.up * arc;
                if (orb != null) orb.Rotate(Vector3.up, 720f * Time.deltaTime, Space.World);
                // Land sets landed, so it runs only in the frame where k first reaches 1. That
                // frame still returns before the impact animation.
                if (k >= 1f) Land();
                return;
            }
            // a is impact progress over the 0.5 seconds after arrival.
            float a = Mathf.Clamp01((t - travel) / 0.5f);
            if (shock != null)
            {
                // Ease-out growth: 1 − (1 − a)² rises fast and then slows. At a = 0.5 the scale is
                // Lerp(0.3, 3.2, 0.75) ≈ 2.48.
                shock.localScale = Vector3.one * Mathf.Lerp(0.3f, 3.2f, 1f - (1f - a) * (1f - a));
                // Alpha falls linearly from 0.65 to 0 while the shock grows.
                Fx.SetColor(shockMat, new Color(0.03f, 0.01f, 0.05f, 0.65f * (1f - a)));
            }
            // Keeps the host, and the particle system under it, alive for 1.4 s after arrival,
            // well past the 0.5 s shock.
            if (t > travel + 1.4f) Destroy(gameObject);
        }

        private void Land()
        {
            landed = true;
            transform.position = to;
            if (orb != null)
            {
                Destroy(orb.gameObject); // the orb IS the impact now
                orb = null;
            }
            shockMat = Fx.Tinted(new Color(0.03f, 0.01f, 0.05f, 0.65f));
            shock = Fx.Part(transform, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.3f,
                Vector3.zero, shockMat).transform;
            // 46 bits burst outward in random directions from just off the impact point. About 70%
            // use the core colour and the rest use the edge colour.
            for (int i = 0; i < 46; i++)
            {
                var d = Random.onUnitSphere;
                Fx.Emit(bits, to + d * 0.2f, d * Random.Range(2f, 6f), Random.Range(0.08f, 0.24f),
                    Random.Range(0.35f, 0.7f), Random.value < 0.7f ? Fx.ObitoSwirlCore : Fx.ObitoSwirlEdge);
            }
            ObitoFlashFx.Spawn(to, Fx.ObitoSwirlEdge, 0.45f);
            Fx.Shake(to, 12f, 0.3f);
            Fx.PlaySound(sound, to);
        }

        private void OnDestroy()
        {
            if (shockMat != null) Destroy(shockMat);
            foreach (var m in own) if (m != null) Destroy(m);
        }
    }
}
