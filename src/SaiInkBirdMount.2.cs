/*
 * Assembles an ink bird from primitive parts and drives it through the MountFx hooks. Build
 * creates a body with a neck, a fanned tail and two jointed wings, plus a drip particle system.
 * OnForm grows the model and unfurls the wings, OnMount sets them to full width, Animate flaps
 * them from Velocity and Pitch, OnEnd splashes once, and OnVanish squashes and sinks the model.
 * Those hooks reach the parts through fields set in Build and check each for null, so any part
 * that was never built is skipped.
 */
using UnityEngine;

namespace JujutsuWand
{
    class SaiInkBirdMount : MountFx
    {
        Transform body, wingL, wingR, elbowL, elbowR, tail, neck;
        ParticleSystem drips;
        /// <summary>
        /// Flap phase in radians. It keeps growing and is only read through Mathf.Sin, so it never
        /// needs wrapping.
        /// </summary>
        float flap;
        /// <summary>
        /// Makes OnEnd splash at most once, even if it is called again.
        /// </summary>
        bool burst;
        protected override float FormTime { get { return 0.9f; } }
        protected override float VanishTime { get { return 0.9f; } }
        protected override Vector3 Seat { get { return new Vector3(0f, 0.02f, -0.1f); } }
        protected override float MaxBank { get { return 32f; } }

        protected override void Build(Transform root)
        {
            Material ink = SaiInk.Body();
            Material white = SaiInk.White();
            Materials.Add(ink);
            Materials.Add(white);
            body = new GameObject("body").transform;
            body.SetParent(root, false);
            Fx.Part(body, PrimitiveType.Sphere, new Vector3(0f, -0.33f, 0.05f),
                new Vector3(0.95f, 0.62f, 2.3f), Vector3.zero, ink);
            Fx.Part(body, PrimitiveType.Sphere, new Vector3(0f, -0.42f, 0.55f),
                new Vector3(0.8f, 0.55f, 0.9f), Vector3.zero, ink);
            neck = new GameObject("neck").transform;
            neck.SetParent(body, false);
            neck.localPosition = new Vector3(0f, -0.25f, 1.05f);
            Fx.Part(neck, PrimitiveType.Sphere, new Vector3(0f, 0.1f, 0.3f), new Vector3(0.45f, 0.45f, 0.6f), Vector3.zero, ink);
            Fx.Part(neck, PrimitiveType.Sphere, new Vector3(0f, 0.18f, 0.62f), new Vector3(0.42f, 0.4f, 0.46f), Vector3.zero, ink);
            Fx.Part(neck, PrimitiveType.Cube, new Vector3(0f, 0.12f, 0.95f),
                new Vector3(0.12f, 0.1f, 0.38f), new Vector3(12f, 0f, 0f), ink);
            Fx.Part(neck, PrimitiveType.Sphere, new Vector3(0.15f, 0.26f, 0.72f), Vector3.one * 0.075f, Vector3.zero, white);
            Fx.Part(neck, PrimitiveType.Sphere, new Vector3(-0.15f, 0.26f, 0.72f), Vector3.one * 0.075f, Vector3.zero, white);
            // Three crest plates, each 0.12 further back and 0.03 shorter, giving heights of 0.18,
            // 0.15 and 0.12.
            for (int i = 0; i < 3; i++)
                Fx.Part(neck, PrimitiveType.Cube, new Vector3(0f, 0.4f, 0.55f - i * 0.12f),
                    new Vector3(0.03f, 0.18f - i * 0.03f, 0.1f), new Vector3(-30f, 0f, 0f), ink);
            tail = new GameObject("tail").transform;
            tail.SetParent(body, false);
            tail.localPosition = new Vector3(0f, -0.3f, -1.1f);
            // Five feathers at -24, -12, 0, 12 and 24 degrees. Each position is rotated by the
            // same angle, so every feather extends 0.5 back along its own direction from the tail
            // origin.
            for (int i = -2; i <= 2; i++)
            {
                Fx.Part(tail, PrimitiveType.Cube, Vector3.zero,
                    new Vector3(0.26f, 0.03f, 1f), new Vector3(0f, i * 12f, 0f), ink)
                    .transform.localPosition = Quaternion.Euler(0f, i * 12f, 0f) * new Vector3(0f, 0f, -0.5f);
            }
            wingL = Wing(body, -1f, ink, out elbowL);
            wingR = Wing(body, 1f, ink, out elbowR);
            drips = Fx.NewParticles(transform, "drips", 400, 0.9f);
        }

        /// <summary>
        /// Builds a shoulder holding the inner panel and an elbow holding the outer panel and six
        /// feathers. It returns the shoulder and passes the elbow out. A side of -1 mirrors every x
        /// offset and y rotation.
        /// </summary>
        static Transform Wing(Transform parent, float side, Material ink, out Transform elbow)
        {
            Transform shoulder = new GameObject(side < 0f ? "wingL" : "wingR").transform;
            shoulder.SetParent(parent, false);
            shoulder.localPosition = new Vector3(0.38f * side, -0.18f, 0.25f);
            Fx.Part(shoulder, PrimitiveType.Cube, new Vector3(0.75f * side, 0f, -0.1f),
                new Vector3(1.5f, 0.07f, 1f), Vector3.zero, ink);
            elbow = new GameObject("elbow").transform;
            elbow.SetParent(shoulder, false);
            elbow.localPosition = new Vector3(1.45f * side, 0f, -0.05f);
            Fx.Part(elbow, PrimitiveType.Cube, new Vector3(0.55f * side, 0f, -0.12f),
                new Vector3(1.1f, 0.06f, 0.8f), Vector3.zero, ink);
            for (int i = 0; i < 6; i++)
            {
                // For i = 0 to 5 this gives -15, -5, 5, 15, 25 and 35 degrees, so the feathers fan
                // progressively outward as they step 0.12 back.
                float deg = (i - 1.5f) * 10f;
                Fx.Part(elbow, PrimitiveType.Cube, Vector3.zero,
                    new Vector3(0.85f, 0.03f, 0.17f), new Vector3(0f, -deg * side, 0f), ink)
                    .transform.localPosition =
                    new Vector3(1.1f * side, 0f, -0.08f - i * 0.12f)
                    + Quaternion.Euler(0f, -deg * side, 0f) * new Vector3(0.38f * side, 0f, 0f);
            }
            return shoulder;
        }

        protected override void OnForm(float k)
        {
            // Smoothstep easing: k = 0.25 gives 0.156 and k = 0.5 gives 0.5.
            float f = k * k * (3f - 2f * k);
            // The 0.02 floor keeps the scale from reaching zero at k = 0.
            if (Model != null) Model.localScale = Vector3.one * Scale * Mathf.Max(0.02f, f);
            // Wings stay folded for the first 45% of forming: k = 0.45 gives 0, k = 0.725 gives
            // 0.5 and k = 1 gives 1. Only the x scale of each shoulder changes, and its elbow
            // child inherits that stretch.
            float unfurl = Mathf.Clamp01((k - 0.45f) / 0.55f);
            if (wingL != null) wingL.localScale = new Vector3(Mathf.Max(0.02f, unfurl), 1f, 1f);
            if (wingR != null) wingR.localScale = new Vector3(Mathf.Max(0.02f, unfurl), 1f, 1f);
            if (drips != null && Model != null && Random.value < 0.9f)
                for (int i = 0; i < 4; i++)
                {
                    Vector3 origin = Model.position + Vector3.down * 0.3f * Scale;
                    // Each drop starts 1 to 2.5 Scale from the origin with velocity 2.2 times its
                    // offset back toward it. Every drop therefore arrives after about 1/2.2 ≈ 0.45
                    // s, whatever its distance.
                    Vector3 at = origin + Random.onUnitSphere * Random.Range(1f, 2.5f) * Scale;
                    Fx.Emit(drips, at, (origin - at) * 2.2f, Random.Range(0.06f, 0.14f) * Scale, 0.45f, Fx.SaiInkColor);
                }
        }

        protected override void OnMount()
        {
            // Sets full width directly, whatever unfurl value the last OnForm call reached.
            if (wingL != null) wingL.localScale = Vector3.one;
            if (wingR != null) wingR.localScale = Vector3.one;
            if (drips != null && Model != null)
                for (int i = 0; i < 30; i++)
                    Fx.Emit(drips, Model.position + Random.insideUnitSphere * 1.2f * Scale,
                        Random.insideUnitSphere * 2f, Random.Range(0.05f, 0.12f) * Scale, Random.Range(0.4f, 0.8f), Fx.SaiInkColor);
        }

        protected override void Animate(float dt)
        {
            // Climbing takes precedence over gliding. For example, Velocity (0, 1.5, 0) is a climb
            // at 2.6 flaps per second with a 42 degree swing.
            bool climb = Velocity.y > 1f, glide = Velocity.magnitude > 2f;
            float speed = climb ? 2.6f : (glide ? 1.8f : 1.2f);
            float span = climb ? 42f : (glide ? 30f : 18f);
            flap += dt * speed * Mathf.PI * 2f;
            // The elbow lags the shoulder by 0.9 rad, so the outer wing trails each stroke.
            float s = Mathf.Sin(flap), t = Mathf.Sin(flap - 0.9f);
            // The left wing gets the negated angle so both wings sweep up and down together.
            if (wingL != null) wingL.localRotation = Quaternion.Euler(0f, 0f, -s * span);
            if (wingR != null) wingR.localRotation = Quaternion.Euler(0f, 0f, s * span);
            if (elbowL != null) elbowL.localRotation = Quaternion.Euler(0f, 0f, -t * span * 0.6f);
            if (elbowR != null) elbowR.localRotation = Quaternion.Euler(0f, 0f, t * span * 0.6f);
            if (tail != null) tail.localRotation = Quaternion.Euler(-Pitch * 0.5f, 0f, 0f);
            if (neck != null) neck.localRotation = Quaternion.Euler(Mathf.Sin(flap) * 4f - Pitch * 0.3f, 0f, 0f);
            // The body bobs up to 0.06 opposite the wing sine, rising as the wings push down.
            if (body != null) body.localPosition = Vector3.up * -s * 0.06f;
            // At small dt this averages about 14 drips per second. Once dt exceeds 1/14 a drip is
            // emitted every frame, but never more than one per frame.
            if (drips != null && Model != null && Random.value < dt * 14f)
            {
                float side = Random.value < 0.5f ? -1f : 1f;
                // A local point spanning 0.5 to 3.2 out along either wing, below the body.
                Vector3 at = Model.TransformPoint(new Vector3(side * Random.Range(0.5f, 3.2f),
                    -0.25f, Random.Range(-0.6f, 0.4f)));
                Fx.Emit(drips, at, Velocity * 0.3f + Vector3.down * 0.5f,
                    Random.Range(0.05f, 0.11f) * Scale, Random.Range(0.8f, 1.4f), Fx.SaiInkColor);
            }
        }

        protected override void OnEnd()
        {
            // Returns before setting burst when Model is null, so a later call can still splash.
            if (burst || Model == null) return;
            burst = true;
            Fx.SaiInkSplash(Model.position + Vector3.down * 0.3f * Scale, 1.6f * Scale, default(FMODUnity.EventReference));
        }

        protected override void OnVanish(float k, float dt)
        {
            if (Model == null) return;
            // Flattens more than it narrows. At k = 0.5 the x and z scale are 0.75 Scale and y is
            // 0.5 Scale. At k = 1 they are 0.5 Scale and 0.02 Scale.
            Model.localScale = new Vector3(Scale * (1f - k * 0.5f),
                Scale * Mathf.Max(0.02f, 1f - k), Scale * (1f - k * 0.5f));
            // Sinks 1.5 units per second, independent of Scale.
            Model.position += Vector3.down * dt * 1.5f;
            if (drips != null && Random.value < 0.8f)
                Fx.Emit(drips, Model.position + Random.insideUnitSphere * 1.5f * Scale,
                    Vector3.down * 2f, Random.Range(0.06f, 0.14f) * Scale, 0.6f, Fx.SaiInkColor);
        }
    }
}
