/*
 * Animates a projectile that waits out a delay, flies along a curve from a mouth point to a
 * networked target, then bursts. Init resolves the target from the client's spawned objects and
 * records a first end point. On the first frame past the delay, Appear builds the sphere, trail
 * and light and fixes the curve's control point. Update moves them each frame and re-reads the
 * target so the path bends toward a moving body. After arrival the light fades and the object is
 * destroyed 1.5 s after the flight ends.
 */
using UnityEngine;
using Mirror;
using FMODUnity;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// The pain sigil waits out its delay, then arcs from the mouth to the target's body over the
    /// travel time, following the target as it moves — and once it arrives, it bursts and burns
    /// out where it is.
    /// </summary>
    class PainSoulFx : MonoBehaviour
    {
        uint targetId;
        float delay, travel, t;
        Pawn target;
        Vector3 mouth, lastEnd, control;
        bool started, arrived;
        Transform core;
        Material coreMat;
        ParticleSystem trail;
        Light light_;

        public void Init(Vector3 mouth, uint targetId, float delay, float travel)
        {
            this.mouth = mouth;
            this.targetId = targetId;
            this.delay = Mathf.Max(0f, delay);
            // The 0.3 s floor keeps the progress division in Update away from zero or negative
            // travel.
            this.travel = Mathf.Max(0.3f, travel);
            // If the id is not spawned on this client, target stays null and the flight ends 2
            // units above the mouth.
            if (NetworkClient.spawned.TryGetValue(targetId, out var ni) && ni != null)
                target = ni.GetComponent<Pawn>();
            lastEnd = target != null ? ShadowHelpers.BodyOf(target) + Vector3.up * 0.5f : mouth + Vector3.up * 2f;
        }

        void Appear()
        {
            started = true;
            // Only Appear creates this material, and OnDestroy destroys it with the object.
            coreMat = Fx.Tinted(new Color(Fx.PainSoul.r, Fx.PainSoul.g, Fx.PainSoul.b, 0.95f));
            core = Fx.Part(transform, PrimitiveType.Sphere, mouth, Vector3.one * 0.22f, Vector3.zero, coreMat).transform;
            trail = Fx.NewParticles(transform, "trail", 400, -0.05f);
            var lg = new GameObject("glow");
            lg.transform.SetParent(transform, false);
            lg.transform.position = mouth;
            light_ = Fx.AddLight(lg, Fx.PainSoul, 4f);
            // Starts dimmer than the 4 given to AddLight; arrival raises it to 4 before the fade.
            light_.intensity = 2.2f;

            // Arc: up and over — rises in the middle of the flight.
            var mid = (mouth + lastEnd) * 0.5f;
            var dist = Vector3.Distance(mouth, lastEnd);
            // Set once, this control point lifts the curve: a 10-unit flight rises 3.5 units
            // mid-way plus up to 1.5 units at random. Rise is at least 1.2 and at most 5, and
            // later target moves shift only the end point.
            control = mid + Vector3.up * Mathf.Clamp(dist * 0.35f, 1.2f, 5f)
                          + Random.insideUnitSphere * Mathf.Min(2f, dist * 0.15f);
        }

        void Update()
        {
            t += Time.deltaTime;
            if (t < delay)
                return;
            if (!started)
                Appear();
            if (target != null)
                lastEnd = ShadowHelpers.BodyOf(target) + Vector3.up * 0.5f;

            // Flight progress: with delay 0.5 and travel 1, t = 1 gives 0.5.
            float f = Mathf.Clamp01((t - delay) / travel);
            if (!arrived)
            {
                float e = f * f * (3f - 2f * f);            // ease in–out
                // Quadratic Bézier: lerp along both legs, then between those two points.
                var a = Vector3.Lerp(mouth, control, e);
                var b = Vector3.Lerp(control, lastEnd, e);
                var pos = Vector3.Lerp(a, b, e);
                core.position = pos;
                if (light_ != null)
                    light_.transform.position = pos;
                float pulse = 1f + 0.25f * Mathf.Sin(t * 18f);
                // The core grows in as f*6 + 0.2 reaches 1 at f ≈ 0.133, and pulses by up to 25%.
                core.localScale = Vector3.one * 0.22f * pulse * Mathf.Clamp01(f * 6f + 0.2f);
                for (int i = 0; i < 3; i++)
                    Fx.Emit(trail, pos + Random.insideUnitSphere * 0.06f, Random.insideUnitSphere * 0.3f,
                            Random.Range(0.08f, 0.2f), Random.Range(0.35f, 0.7f),
                            new Color(Fx.PainSoul.r, Fx.PainSoul.g, Fx.PainSoul.b, 0.7f));
                if (f >= 1f)
                {
                    arrived = true;
                    core.gameObject.SetActive(false);
                    // Arrived: it bursts and burns out where it is.
                    for (int i = 0; i < 40; i++)
                        Fx.Emit(trail, lastEnd, Random.onUnitSphere * Random.Range(0.8f, 2.5f),
                                Random.Range(0.06f, 0.16f), Random.Range(0.5f, 1f), Fx.PainSoul);
                    if (light_ != null)
                    {
                        light_.transform.position = lastEnd;
                        light_.intensity = 4f;
                        // The light object is a child of this one, so it goes when this object is
                        // destroyed.
                        light_.gameObject.AddComponent<FadeLight>().Init(light_, 0.6f);
                    }
                }
            }
            else if (t > delay + travel + 1.5f)
                Destroy(gameObject);
        }

        void OnDestroy()
        {
            // coreMat is still null if the object is destroyed before the delay elapses.
            if (coreMat != null)
                Destroy(coreMat);
        }
    }
}
