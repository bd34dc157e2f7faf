/*
 * Builds three fire effects, each set up once in Init and then driven every frame by the elapsed
 * time t until it tears itself down: a flame that hovers and then arcs into an NPC, a flat hedge
 * of rising flames, and a sun that grows above a pawn. At the end each effect stops its particle
 * emitter, disables itself so the end branch runs only once, and schedules its own destruction
 * after a short delay so particles already emitted can fade.
 */
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Ace (w12): firefly flames, the searing wall and the charging sun.

    // Small orange flames dancing around for a moment, then converging into the selected target.
    internal class AceFireflyFx : OnePieceAnim
    {
        private NpcBehaviour npc;
        private Vector3 from;
        private Vector3 last;
        private Vector3 hover;
        private float delay;
        private Transform body;
        private ParticleSystem trail;

        /// <summary>
        /// Must run before the first Update, which reads from, hover and delay. The index changes
        /// only the hover spot, so several flames from one cast fan out instead of stacking.
        /// </summary>
        public void Init(NpcBehaviour npc, Vector3 from, float delay, int index)
        {
            Hook();
            this.npc = npc;
            this.from = from;
            this.delay = Mathf.Max(0.2f, delay);
            // Each index turns 2.4 radians further and cycles through three heights 0.25 apart.
            // Index 0 hovers at from + (1.1, 0.88, 0), and index 1 at about from + (-0.81, 1.16,
            // 0.74).
            float angle = index * 2.4f;
            hover = from + new Vector3(Mathf.Cos(angle), 0.8f + (index % 3) * 0.25f, Mathf.Sin(angle)) * 1.1f;
            last = npc != null ? npc.CenterPosition : from + Vector3.forward * 5f;
            body = Fx.Part(transform, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.12f, Vector3.zero,
                OnePieceFx.Solid(Fx.AceCore)).transform;
            OnePieceFx.AddLight(body.gameObject, Fx.AceFlame, 2.5f, 1.5f);
            trail = Fx.NewParticles(transform, "trail", 120, -0.2f);
            body.position = from;
        }

        private void Update()
        {
            t += Time.deltaTime;
            if (npc != null)
            {
                // Refreshed every frame so the flame homes on a moving target. Once npc is null,
                // the last known position is kept.
                last = npc.CenterPosition;
            }

            Vector3 p;
            if (t < 0.55f)
            {
                p = Vector3.Lerp(from, hover, Mathf.SmoothStep(0f, 1f, t / 0.55f)) + Random.insideUnitSphere * 0.05f;
            }
            else
            {
                // f runs from 0 to 1 over the time left after hovering. The 0.05 floor prevents a
                // zero or negative divisor when delay is 0.55 or less. With delay 1.55, f is
                // simply t - 0.55.
                float f = Mathf.Clamp01((t - 0.55f) / Mathf.Max(0.05f, delay - 0.55f));
                Vector3 mid = (hover + last) * 0.5f + Vector3.up * 1.2f;
                // A quadratic Bezier from hover to the target, with a control point 1.2 above
                // their midpoint, so the flame curves up and over instead of flying straight.
                p = Vector3.Lerp(Vector3.Lerp(hover, mid, f), Vector3.Lerp(mid, last, f), f);
            }

            if (body != null)
            {
                body.position = p;
            }

            Fx.Emit(trail, p, Random.insideUnitSphere * 0.3f, Random.Range(0.05f, 0.12f), 0.35f,
                Color.Lerp(Fx.AceCore, Fx.AceFlame, Random.value));
            if (t >= delay)
            {
                OnePieceFx.Burst(last, 0.8f, Fx.AceCore, Fx.AceFlame, 16);
                if (body != null)
                {
                    Destroy(body.gameObject);
                }

                if (trail != null)
                {
                    trail.Stop(true, ParticleSystemStopBehavior.StopEmitting);
                }

                // Disabling the component stops Update, so the burst fires once. The 0.6 s delay
                // lets trail particles already emitted finish.
                enabled = false;
                Destroy(gameObject, 0.6f);
            }
        }
    }

    // Tandem's searing barrier: a hedge of flames perpendicular to the allies' forward, persisting briefly.
    internal class AceWallFx : OnePieceAnim
    {
        private Vector3 center;
        private Vector3 side;
        private float width;
        private float seconds;
        private ParticleSystem fire;
        private float acc;

        public void Init(Vector3 center, Vector3 flat, float width, float seconds)
        {
            Hook();
            this.center = center;
            // A near-zero direction would make the cross product zero and collapse the wall to a
            // point, so world forward is used instead.
            if (flat.sqrMagnitude < 0.0001f)
            {
                flat = Vector3.forward;
            }

            // A horizontal vector at right angles to flat. Flames are spread along it, spanning
            // plus or minus half the width around center.
            side = Vector3.Cross(Vector3.up, flat.normalized);
            this.width = width;
            this.seconds = seconds;
            transform.position = center;
            fire = Fx.NewParticles(transform, "fire", 900, -0.8f);

            Light created = OnePieceFx.AddLight(gameObject, Fx.AceFlame, width * 1.5f, 3f);
            if (created != null)
            {
                transform.position = center + Vector3.up * 1.2f;
            }

            Fx.Shake(center, 10f, 0.2f);
        }

        private void Update()
        {
            t += Time.deltaTime;
            if (t >= seconds)
            {
                if (fire != null)
                {
                    fire.Stop(true, ParticleSystemStopBehavior.StopEmitting);
                }

                Destroy(gameObject, 1.2f);
                enabled = false;
                return;
            }

            // Ramps the upward launch speed from 0 to full over the first 0.3 s.
            float grow = Mathf.Clamp01(t / 0.3f);
            // A fractional particle budget of 140 per second times width/6, clamped to 0.4..3. At
            // width 6 and 60 fps about 2.33 is added per frame, so two particles go out and 0.33
            // carries over. Width 1 drops the rate to 56 per second.
            acc += Time.deltaTime * 140f * Mathf.Clamp(width / 6f, 0.4f, 3f);
            while (acc >= 1f)
            {
                acc -= 1f;
                Vector3 p = center + side * Random.Range(-0.5f, 0.5f) * width + Vector3.up * Random.Range(0f, 0.4f);
                // The product of two randoms leans toward 0. With the 0.2 offset the blend spans
                // 0.2 to 1.2, which Color.Lerp clamps, so more flames sit near AceCore.
                Color c = Color.Lerp(Fx.AceCore, Fx.AceDeep, Random.value * Random.value + 0.2f);
                Fx.Emit(fire, p, Vector3.up * Random.Range(2.5f, 4.5f) * grow + Random.insideUnitSphere * 0.4f,
                    Random.Range(0.25f, 0.6f), Random.Range(0.4f, 0.7f), c);
            }
        }
    }

    // Supernova: a hanging fire sun over the caster that gathers flames for the charge time.
    internal class AceSun : OnePieceAnim
    {
        public const float Height = 2.8f;

        private Pawn pawn;
        private float charge;
        private Transform sun;
        private ParticleSystem corona;
        private Light light;

        public void Init(Pawn pawn, float charge)
        {
            Hook();
            this.pawn = pawn;
            // The 0.1 floor keeps t / charge in LateUpdate from dividing by zero.
            this.charge = Mathf.Max(0.1f, charge);
            sun = new GameObject("sun").transform;
            sun.SetParent(transform, false);
            Fx.Part(sun, PrimitiveType.Sphere, Vector3.zero, Vector3.one, Vector3.zero, OnePieceFx.Solid(Fx.AceCore));
            Fx.Part(sun, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 1.35f, Vector3.zero,
                OwnedMaterials.Own(this, Fx.Tinted(new Color(1f, 0.45f, 0.08f, 0.45f))));
            sun.localScale = Vector3.one * 0.1f;
            corona = Fx.NewParticles(transform, "corona", 500, -0.3f);
            light = OnePieceFx.AddLight(sun.gameObject, Fx.AceFlame, 8f, 1f);
        }

        /// <summary>
        /// LateUpdate runs after every Update of the frame, so the sun is placed from the pawn's
        /// position for this frame. A null pawn ends the charge early.
        /// </summary>
        private void LateUpdate()
        {
            t += Time.deltaTime;
            if (pawn == null || t >= charge)
            {
                if (corona != null)
                {
                    corona.Stop(true, ParticleSystemStopBehavior.StopEmitting);
                }

                if (sun != null)
                {
                    Destroy(sun.gameObject);
                }

                enabled = false;
                Destroy(gameObject, 0.8f);
                return;
            }

            float k = Mathf.Clamp01(t / charge);
            Vector3 pos = pawn.transform.position + Vector3.up * Height;
            transform.position = pos;
            float size = Mathf.Lerp(0.1f, 2.2f, k);
            sun.position = pos;
            sun.localScale = Vector3.one * size * (1f + Mathf.Sin(t * 25f) * 0.04f);
            if (light != null)
            {
                light.intensity = 1f + k * 3f;
                light.range = 6f + k * 10f;
            }

            // The particle count per frame rises from 4 at the start to 14 at full charge. At k =
            // 0.5 it is 9.
            int n = Mathf.RoundToInt(4f + 10f * k);
            for (int i = 0; i < n; i++)
            {
                Vector3 dir = Random.onUnitSphere;
                // Particles start at 0.6 times size from the center. That lies between the surface
                // of the solid core (0.5 times size for a unit sphere) and the 1.35 halo (0.675).
                Fx.Emit(corona, pos + dir * size * 0.6f, dir * Random.Range(0.5f, 1.8f) + Vector3.up * 0.4f,
                    Random.Range(0.15f, 0.4f) * (0.5f + k), Random.Range(0.25f, 0.5f),
                    Color.Lerp(Fx.AceFlame, Fx.AceDeep, Random.value));
            }
        }
    }
}
