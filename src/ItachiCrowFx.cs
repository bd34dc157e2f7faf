/*
 * Builds a small black raven from primitive parts as a MountFx subclass and animates it
 * procedurally. Build creates the body, head, tail, two shoulder-hinged wings with separately
 * hinged wingtips, and a feather particle system. Animate then rotates those pivots every frame
 * from Velocity, and switches to a near-still wing pose in a dive. Feathers burst once when
 * forming starts and again when the mount ends. On destruction the rider is dropped from
 * ItachiCrow when no other mount is registered for them.
 */
using UnityEngine;
using YAPYAP;

namespace JujutsuWand {
    // ITACHI_CROW: MountFx as a small black raven.
    internal class ItachiCrowFx : MountFx {
        public const float Forming = 0.35f;

        private Transform wingL, wingR, tipL, tipR, tail, head;
        private ParticleSystem feathers;
        /// <summary>
        /// Wing-beat phase in radians, advanced by dt times the flap rate and fed to Mathf.Sin; it
        /// is never reset.
        /// </summary>
        private float flap;
        /// <summary>
        /// Set on the first OnForm call so the forming feather burst fires only once per instance.
        /// </summary>
        private bool burst;

        protected override float FormTime => Forming;
        protected override float VanishTime => 0.4f;
        protected override Vector3 Seat => new Vector3(0f, 0.95f, 0f);
        protected override float MaxBank => 40f;
        protected override float MaxPitch => 25f;

        protected override void Build(Transform root) {
            var crow = Mat(new Color(0.07f, 0.07f, 0.10f, 1f), 0.15f);      // matte jet black
            var crowEdge = Mat(new Color(0.12f, 0.14f, 0.24f, 1f), 0.20f);  // iridescent dark blue edges
            var beak = Mat(new Color(0.20f, 0.20f, 0.22f, 1f), 0.08f);
            var eye = Mat(new Color(0.02f, 0.02f, 0.02f, 1f), 0f);
            var eyeGlint = Mat(new Color(0.9f, 0.9f, 0.95f, 1f), 0.6f);

            Fx.Part(root, PrimitiveType.Sphere, Vector3.zero, new Vector3(0.55f, 0.5f, 1.05f), Vector3.zero, crow);
            Fx.Part(root, PrimitiveType.Sphere, new Vector3(0f, 0.07f, 0.18f), new Vector3(0.48f, 0.44f, 0.62f), Vector3.zero, crowEdge);
            head = new GameObject("head").transform;
            head.SetParent(root, false);
            head.localPosition = new Vector3(0f, 0.2f, 0.6f);
            Fx.Part(head, PrimitiveType.Sphere, Vector3.zero, new Vector3(0.38f, 0.36f, 0.42f), Vector3.zero, crow);
            Fx.Part(head, PrimitiveType.Cube, new Vector3(0f, -0.01f, 0.3f), new Vector3(0.10f, 0.08f, 0.30f), new Vector3(8f, 0f, 0f), beak);
            Fx.Part(head, PrimitiveType.Cube, new Vector3(0f, -0.06f, 0.26f), new Vector3(0.08f, 0.04f, 0.22f), new Vector3(15f, 0f, 0f), beak);
            for (int e = -1; e <= 1; e += 2) {
                Fx.Part(head, PrimitiveType.Sphere, new Vector3(e * 0.13f, 0.05f, 0.12f), Vector3.one * 0.075f, Vector3.zero, eye);
                Fx.Part(head, PrimitiveType.Sphere, new Vector3(e * 0.15f, 0.075f, 0.15f), Vector3.one * 0.025f, Vector3.zero, eyeGlint);
            }

            // wedge tail
            tail = new GameObject("tail").transform;
            tail.SetParent(root, false);
            tail.localPosition = new Vector3(0f, 0.02f, -0.45f);
            // Five feathers, t from -2 to 2, spread 0.06 apart and fanned by 9 degrees each, so
            // the outer pair sit at ±18 degrees.
            for (int t = -2; t <= 2; t++) {
                Fx.Part(tail, PrimitiveType.Cube, new Vector3(t * 0.06f, 0f, -0.28f), new Vector3(0.12f, 0.02f, 0.6f), new Vector3(0f, t * 9f, 0f), crow);
            }

            for (int side = -1; side <= 1; side += 2) {
                var pivot = new GameObject(side < 0 ? "wingL" : "wingR").transform;
                pivot.SetParent(root, false);
                pivot.localPosition = new Vector3(side * 0.22f, 0.12f, 0.08f);
                Fx.Part(pivot, PrimitiveType.Cube, new Vector3(side * 0.38f, 0f, -0.06f), new Vector3(0.75f, 0.05f, 0.50f), Vector3.zero, crow);
                // feathered wingtip pivots separately
                var tip = new GameObject("tip").transform;
                tip.SetParent(pivot, false);
                // The panel above is centred at 0.38 with width 0.75, so its outer edge is at
                // about 0.755; the tip pivot sits there and hinges the wingtip at that edge.
                tip.localPosition = new Vector3(side * 0.75f, 0f, -0.02f);
                Fx.Part(tip, PrimitiveType.Cube, new Vector3(side * 0.33f, 0f, -0.10f), new Vector3(0.66f, 0.035f, 0.36f), new Vector3(0f, side * -8f, 0f), crowEdge);
                // Four primary feathers step outward by 0.07 and back by 0.02, and their yaw opens
                // from -15 to +9 degrees, times side.
                for (int t = 0; t < 4; t++) {
                    Fx.Part(tip, PrimitiveType.Cube, new Vector3(side * (0.50f + t * 0.07f), 0f, -0.30f - t * 0.02f), new Vector3(0.08f, 0.02f, 0.42f), new Vector3(0f, side * (-15f + t * 8f), 0f), crow);
                }
                if (side < 0) { wingL = pivot; tipL = tip; } else { wingR = pivot; tipR = tip; }
            }

            // small claws
            for (int side = -1; side <= 1; side += 2) {
                Fx.Part(root, PrimitiveType.Cylinder, new Vector3(side * 0.08f, -0.26f, -0.12f), new Vector3(0.035f, 0.11f, 0.035f), new Vector3(20f, 0f, 0f), beak);
            }

            feathers = Fx.NewParticles(transform, "feathers", 160, 0.15f);
        }

        private void Burst() {
            if (feathers == null || Model == null) {
                return;
            }
            // Spread radius grows with Scale, and feather size uses max(0.5, 2·Scale), so Scale
            // 0.2 gives a factor of 0.5 and Scale 1 gives 2.
            float s = Scale;
            for (int i = 0; i < 24; i++) {
                Fx.Emit(feathers, Model.position + Random.insideUnitSphere * 0.4f * s,
                    Random.insideUnitSphere * 2.5f + Vector3.up * 0.8f, Random.Range(0.06f, 0.14f) * Mathf.Max(0.5f, s * 2f),
                    Random.Range(0.7f, 1.4f), Random.value < 0.7f ? new Color(0.05f, 0.05f, 0.08f, 1f) : new Color(0.15f, 0.17f, 0.30f, 1f));
            }
        }

        protected override void OnForm(float k) {
            base.OnForm(k);
            if (!burst) {
                burst = true;
                Burst();
            }
        }

        // Faster physically-motivated flap: climbs flap harder, gliding holds wings out.
        protected override void Animate(float dt) {
            float speed = Velocity.magnitude;
            bool diving = Velocity.y < -1.5f && speed > 3f;
            // The conditional binds loosest, so outside a dive the rate is 10 when hovering (speed
            // under 1) or 8 otherwise, plus climb speed clamped to 0..6. For example, speed 5
            // climbing at 4 gives 12 rad/s, while a dive gives 2.
            float rate = diving ? 2f : (speed < 1f ? 10f : 8f) + Mathf.Clamp(Velocity.y, 0f, 6f);
            flap += dt * rate;
            // Outside a dive the wings sweep from -32 to +44 degrees; in a dive they move only
            // from -10 to +2, holding close to level. The tips trail the main stroke by 0.6 rad
            // and stay flat in a dive.
            float up = diving ? 6f * Mathf.Sin(flap) - 4f : 38f * Mathf.Sin(flap) + 6f;
            float feet = diving ? 0f : 18f * Mathf.Sin(flap - 0.6f);
            if (wingL != null) wingL.localRotation = Quaternion.Euler(0f, 0f, -up);
            if (wingR != null) wingR.localRotation = Quaternion.Euler(0f, 0f, up);
            if (tipL != null) tipL.localRotation = Quaternion.Euler(0f, 0f, -feet);
            if (tipR != null) tipR.localRotation = Quaternion.Euler(0f, 0f, feet);
            // The tail pitches against vertical speed at 3 degrees per unit, clamped to ±15, so
            // climbing at 3 gives -9.
            if (tail != null) tail.localRotation = Quaternion.Euler(Mathf.Clamp(-Velocity.y * 3f, -15f, 15f), 0f, 0f);
            if (head != null) head.localRotation = Quaternion.Euler(Mathf.Sin(flap * 0.5f) * 4f, 0f, 0f);

            // A chance of dt·1.5 per frame gives about 1.5 stray feathers per second, drifting
            // opposite to flight.
            if (!diving && feathers != null && Model != null && Random.value < dt * 1.5f) {
                Fx.Emit(feathers, Model.position, Random.insideUnitSphere * 0.6f - Velocity * 0.1f,
                    0.08f * Mathf.Max(0.5f, Scale * 2f), 1.4f, new Color(0.05f, 0.05f, 0.08f, 1f));
            }
        }

        protected override void OnEnd() {
            Burst(); // scatter feathers on despawn
        }

        protected override void OnDestroy() {
            var rider = Rider;
            base.OnDestroy();
            // Keep the router pointed at a living owner after force/disable despawn.
            var next = rider != null ? MountFx.For(rider) : null;
            // Forget runs only when no mount is registered for the rider or the lookup still
            // returns this one, so nothing is forgotten while a different mount is registered.
            if (rider != null && (next == null || next == this)) {
                ItachiCrow.Forget(rider);
            }
        }
    }
}
