using UnityEngine;

namespace JujutsuWand
{
    // An ink bird mount: flaps its wings, harder when climbing or moving,
    // and trails ink drips as it flies
    internal class SaiInkBirdMount : MountFx
    {
        private Transform body, wingL, wingR, elbowL, elbowR, tail, neck;
        private ParticleSystem drips;
        private float flap;
        private bool burst;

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
            // torso: a long body with a rounder chest ahead of it
            Fx.Part(body, PrimitiveType.Sphere, new Vector3(0f, -0.33f, 0.05f), new Vector3(0.95f, 0.62f, 2.3f), Vector3.zero, ink);
            Fx.Part(body, PrimitiveType.Sphere, new Vector3(0f, -0.42f, 0.55f), new Vector3(0.80f, 0.55f, 0.9f), Vector3.zero, ink);

            // neck + head + face on a pivot so it can nod
            neck = new GameObject("neck").transform;
            neck.SetParent(body, false);
            neck.localPosition = new Vector3(0f, -0.25f, 1.05f);
            Fx.Part(neck, PrimitiveType.Sphere, new Vector3(0f, 0.1f, 0.3f), new Vector3(0.45f, 0.45f, 0.6f), Vector3.zero, ink);
            Fx.Part(neck, PrimitiveType.Sphere, new Vector3(0f, 0.18f, 0.62f), new Vector3(0.42f, 0.4f, 0.46f), Vector3.zero, ink);
            // beak + eyes (white) + a row of crest streaks
            Fx.Part(neck, PrimitiveType.Cube, new Vector3(0f, 0.12f, 0.95f), new Vector3(0.12f, 0.1f, 0.38f), new Vector3(12f, 0f, 0f), ink);
            Fx.Part(neck, PrimitiveType.Sphere, new Vector3(0.15f, 0.26f, 0.72f), Vector3.one * 0.075f, Vector3.zero, white);
            Fx.Part(neck, PrimitiveType.Sphere, new Vector3(-0.15f, 0.26f, 0.72f), Vector3.one * 0.075f, Vector3.zero, white);
            for (int i = 0; i < 3; i++)
                Fx.Part(neck, PrimitiveType.Cube, new Vector3(0f, 0.4f, 0.55f - i * 0.12f), new Vector3(0.03f, 0.18f - i * 0.03f, 0.1f), new Vector3(-30f, 0f, 0f), ink);

            // tail, five ribbons in a fan
            tail = new GameObject("tail").transform;
            tail.SetParent(body, false);
            tail.localPosition = new Vector3(0f, -0.3f, -1.1f);
            for (int i = -2; i <= 2; i++)
            {
                Transform rib = Fx.Part(tail, PrimitiveType.Cube, Vector3.zero, new Vector3(0.26f, 0.03f, 1.0f), new Vector3(0f, i * 12f, 0f), ink).transform;
                // Each ribbon is turned i × 12° and its centre pushed 0.5 back along that same
                // turned axis, so all five hinge at the tail pivot. For example, i = 2 gives 24°,
                // with the ribbon running from the pivot outward.
                rib.localPosition = Quaternion.Euler(0f, i * 12f, 0f) * new Vector3(0f, 0f, -0.5f);
            }

            // wings on pivots at the shoulders
            wingL = Wing(body, -1f, ink, out elbowL);
            wingR = Wing(body, 1f, ink, out elbowR);

            drips = Fx.NewParticles(transform, "drips", 400, 0.9f);
        }

        private static Transform Wing(Transform parent, float side, Material ink, out Transform elbow)
        {
            Transform wing = new GameObject(side < 0f ? "wingL" : "wingR").transform;
            wing.SetParent(parent, false);
            wing.localPosition = new Vector3(0.38f * side, -0.18f, 0.25f);
            // upper arm
            Fx.Part(wing, PrimitiveType.Cube, new Vector3(0.75f * side, 0f, -0.1f), new Vector3(1.5f, 0.07f, 1f), Vector3.zero, ink);

            // fore stage pivots at the outer end of the upper arm
            elbow = new GameObject("elbow").transform;
            elbow.SetParent(wing, false);
            elbow.localPosition = new Vector3(1.45f * side, 0f, -0.05f);
            Fx.Part(elbow, PrimitiveType.Cube, new Vector3(0.55f * side, 0f, -0.12f), new Vector3(1.1f, 0.06f, 0.8f), Vector3.zero, ink);
            // fanned wing blades off the fore arm
            for (int i = 0; i < 6; i++)
            {
                // For i = 0..5 this gives -15, -5, 5, 15, 25 and 35 degrees. The -a × side below
                // mirrors the fan for the left wing.
                float a = (i - 1.5f) * 10f;
                Transform blade = Fx.Part(elbow, PrimitiveType.Cube, Vector3.zero, new Vector3(0.85f, 0.03f, 0.17f), new Vector3(0f, -a * side, 0f), ink).transform;
                // Blade roots step 0.12 back from the fore arm's outer end. Each blade is then
                // shifted 0.38 along its own turned axis, so it splays from its root instead of
                // spinning about its centre.
                blade.localPosition = new Vector3(1.1f * side, 0f, -0.08f - i * 0.12f) + Quaternion.Euler(0f, -a * side, 0f) * new Vector3(0.38f * side, 0f, 0f);
            }
            return wing;
        }

        protected override void OnForm(float k)
        {
            // smoothstep grow-in
            float u = k * k * (3f - 2f * k);
            if (Model != null)
                Model.localScale = Vector3.one * Scale * Mathf.Max(0.02f, u);
            // the arms only arrive after the body does
            float arms = Mathf.Clamp01((k - 0.45f) / 0.55f);
            if (wingL != null)
                wingL.localScale = new Vector3(Mathf.Max(0.02f, arms), 1f, 1f);
            if (wingR != null)
                wingR.localScale = new Vector3(Mathf.Max(0.02f, arms), 1f, 1f);

            // ink drawn in toward the body as it takes shape
            if (drips != null && Model != null && Random.value < 0.9f)
                for (int i = 0; i < 4; i++)
                {
                    Vector3 o = Model.position + Vector3.down * 0.3f * Scale;
                    Vector3 p = o + Random.onUnitSphere * Random.Range(1f, 2.5f) * Scale;
                    Fx.Emit(drips, p, (o - p) * 2.2f, Random.Range(0.06f, 0.14f) * Scale, 0.45f, Fx.SaiInkColor);
                }
        }

        // wings at full size and a splash of ink once mounted
        protected override void OnMount()
        {
            // Snaps the wings to full size whatever the last form step left them at.
            if (wingL != null) wingL.localScale = Vector3.one;
            if (wingR != null) wingR.localScale = Vector3.one;
            if (drips != null && Model != null)
                for (int i = 0; i < 30; i++)
                    Fx.Emit(drips, Model.position + Random.insideUnitSphere * 1.2f * Scale, Random.insideUnitSphere * 2f, Random.Range(0.05f, 0.12f) * Scale, Random.Range(0.4f, 0.8f), Fx.SaiInkColor);
        }

        protected override void Animate(float dt)
        {
            // flap rate and amplitude: fastest and widest while rising,
            // less while moving, a slow idle beat otherwise
            bool rising = Velocity.y > 1f, gliding = Velocity.magnitude > 2f;
            // Rising is tested first, so a fast climb counts as rising, not gliding.
            float hz = rising ? 2.6f : gliding ? 1.8f : 1.2f;
            float amp = rising ? 42f : gliding ? 30f : 18f;
            // The phase accumulates, so a change of hz when switching between rising, gliding and
            // idle alters speed without a jump in the wing pose.
            flap += dt * hz * Mathf.PI * 2f;
            float wing = Mathf.Sin(flap);
            // The fore arm lags the upper wing by 0.9 rad, about a seventh of a cycle, so it
            // trails through each stroke.
            float fore = Mathf.Sin(flap - 0.9f);

            // The opposite signs mirror the wings so both rise and fall together.
            if (wingL != null) wingL.localRotation = Quaternion.Euler(0f, 0f, -wing * amp);
            if (wingR != null) wingR.localRotation = Quaternion.Euler(0f, 0f, wing * amp);
            if (elbowL != null) elbowL.localRotation = Quaternion.Euler(0f, 0f, -fore * amp * 0.6f);
            if (elbowR != null) elbowR.localRotation = Quaternion.Euler(0f, 0f, fore * amp * 0.6f);
            // tail streams against the flight, head bobs into it
            if (tail != null) tail.localRotation = Quaternion.Euler(-Pitch * 0.5f, 0f, 0f);
            if (neck != null) neck.localRotation = Quaternion.Euler(Mathf.Sin(flap) * 4f - Pitch * 0.3f, 0f, 0f);
            // and the body bobs with the downstroke
            if (body != null) body.localPosition = Vector3.up * (-wing * 0.06f);

            // the drip trail: drops fall from random points along either
            // wing and drift back with the flight
            if (drips != null && Model != null && Random.value < dt * 14f)
            {
                float side = Random.value < 0.5f ? -1f : 1f;
                Vector3 local = new Vector3(side * Random.Range(0.5f, 3.2f), -0.25f, Random.Range(-0.6f, 0.4f));
                Vector3 p = Model.TransformPoint(local);
                Fx.Emit(drips, p, Velocity * 0.3f + Vector3.down * 0.5f, Random.Range(0.05f, 0.11f) * Scale, Random.Range(0.8f, 1.4f), Fx.SaiInkColor);
            }
        }

        protected override void OnEnd()
        {
            // The burst flag makes the puddle splash only once, even if OnEnd runs again.
            if (burst || Model == null) return;
            burst = true;
            // landing ink puddle
            Fx.SaiInkSplash(Model.position + Vector3.down * 0.3f * Scale, 1.6f * Scale, default(FMODUnity.EventReference));
        }

        protected override void OnVanish(float k, float dt)
        {
            // flattening and sinking away
            if (Model == null) return;
            // Height shrinks to the 0.02 floor while width and depth only halve. For example, k =
            // 0.5 gives 0.75, 0.5 and 0.75 times Scale.
            Model.localScale = new Vector3(Scale * (1f - k * 0.5f), Scale * Mathf.Max(0.02f, 1f - k), Scale * (1f - k * 0.5f));
            Model.position += Vector3.down * dt * 1.5f;
            if (drips != null && Random.value < 0.8f)
                Fx.Emit(drips, Model.position + Random.insideUnitSphere * 1.5f * Scale, Vector3.down * 2f, Random.Range(0.06f, 0.14f) * Scale, 0.6f, Fx.SaiInkColor);
        }
    }
}
