/*
 * Builds a blue car mount out of primitive parts and animates it as a MountFx subclass. The
 * overridden properties give the base class its form and vanish times, seat offset and bank and
 * pitch limits. Build creates the body, glass, lights, four wheel pivots, a spotlight and an
 * exhaust particle system, and keeps the wheels, lamp and exhaust in fields. Animate reads those
 * fields on each step: it spins the wheels with speed, flickers the lamp and emits exhaust. OnEnd
 * leaves a poof where the model stands.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JujutsuWand
{
    class RonBrokenCarMount : MountFx
    {
        /// <summary>
        /// The 0.6 value is used four ways: as the form time, as the x offset of the brake lights,
        /// as the per-call exhaust chance and as the shortest exhaust lifetime.
        /// </summary>
        public const float Forming = 0.6f;

        protected override float FormTime { get { return Forming; } }
        protected override float VanishTime { get { return 0.8f; } }
        protected override Vector3 Seat { get { return new Vector3(0, -0.02f, 0); } }
        protected override float MaxBank { get { return 22f; } }
        protected override float MaxPitch { get { return 14f; } }

        /// <summary>
        /// These are the wheel pivots that Build fills and Animate rotates.
        /// </summary>
        readonly List<Transform> wheels = new List<Transform>();
        Light lamp;
        ParticleSystem exhaust;
        /// <summary>
        /// Running time that drives the lamp flicker.
        /// </summary>
        float phase;

        protected override void Build(Transform root)
        {
            Material body = Mat(new Color(0.32f, 0.5f, 0.78f), 0.08f);
            Material dark = Mat(new Color(0.2f, 0.33f, 0.55f), 0.05f);
            Material glass = Clear(new Color(0.55f, 0.72f, 0.85f, 0.45f));
            Material chrome = Mat(new Color(0.82f, 0.84f, 0.86f), 0.25f);
            Material tire = Mat(new Color(0.06f, 0.06f, 0.06f), 0f);
            Material lightMat = Mat(new Color(1f, 0.97f, 0.8f), 4f);
            Material brakeMat = Mat(new Color(1f, 0.2f, 0.15f), 2f);

            // +z is the front, where the headlights and lamp sit; the hood slab is tilted -4
            // degrees and the windscreen -12 degrees.
            Fx.Part(root, PrimitiveType.Cube, new Vector3(0, -0.7f, 0), new Vector3(1.6f, 0.5f, 3.6f), Vector3.zero, body);
            Fx.Part(root, PrimitiveType.Cube, new Vector3(0, -0.48f, 1.25f), new Vector3(1.5f, 0.12f, 1.1f), new Vector3(-4, 0, 0), dark);
            Fx.Part(root, PrimitiveType.Cube, new Vector3(0, -0.48f, -1.3f), new Vector3(1.5f, 0.1f, 0.9f), Vector3.zero, dark);
            Fx.Part(root, PrimitiveType.Cube, new Vector3(0, -0.25f, -0.15f), new Vector3(1.4f, 0.42f, 1.7f), Vector3.zero, body);
            Fx.Part(root, PrimitiveType.Cube, new Vector3(0, -0.04f, -0.15f), new Vector3(1.35f, 0.04f, 1.55f), Vector3.zero, dark);
            Fx.Part(root, PrimitiveType.Cube, new Vector3(0, -0.25f, 0.71f), new Vector3(1.25f, 0.32f, 0.03f), new Vector3(-12, 0, 0), glass);
            Fx.Part(root, PrimitiveType.Cube, new Vector3(0, -0.25f, -1.01f), new Vector3(1.25f, 0.3f, 0.03f), Vector3.zero, glass);
            // s takes the values -1 and 1, giving side windows at x = -0.71 and x = 0.71.
            for (int s = -1; s <= 1; s += 2)
                Fx.Part(root, PrimitiveType.Cube, new Vector3(s * 0.71f, -0.25f, -0.15f), new Vector3(0.03f, 0.3f, 1.5f), Vector3.zero, glass);
            Fx.Part(root, PrimitiveType.Cube, new Vector3(0, -0.85f, 1.84f), new Vector3(1.7f, 0.12f, 0.1f), Vector3.zero, chrome);
            Fx.Part(root, PrimitiveType.Cube, new Vector3(0, -0.85f, -1.84f), new Vector3(1.7f, 0.12f, 0.1f), Vector3.zero, chrome);
            // One pass per side: a headlight at x = ±0.55 on the front and a brake light at x =
            // ±0.6 on the rear.
            for (int s = -1; s <= 1; s += 2)
            {
                Fx.Part(root, PrimitiveType.Sphere, new Vector3(s * 0.55f, -0.62f, 1.8f), new Vector3(0.25f, 0.25f, 0.1f), Vector3.zero, lightMat);
                Fx.Part(root, PrimitiveType.Cube, new Vector3(s * Forming, -0.62f, -1.81f), new Vector3(0.22f, 0.12f, 0.04f), Vector3.zero, brakeMat);
            }
            // Four empty pivots sit at (±0.78, -0.92, ±1.15). The tire cylinder is turned 90
            // degrees on Z so its axis lies along local X, which means rotating the pivot about X
            // rolls the tire and the hub together.
            for (int lx = -1; lx <= 1; lx += 2)
                for (int lz = -1; lz <= 1; lz += 2)
                {
                    Transform w = new GameObject("wheel").transform;
                    w.SetParent(root, false);
                    w.localPosition = new Vector3(lx * 0.78f, -0.92f, lz * 1.15f);
                    Fx.Part(w, PrimitiveType.Cylinder, Vector3.zero, new Vector3(0.48f, 0.1f, 0.48f), new Vector3(0, 0, 90), tire);
                    Fx.Part(w, PrimitiveType.Cube, Vector3.zero, new Vector3(0.22f, 0.04f, 0.04f), Vector3.zero, chrome);
                    wheels.Add(w);
                }

            GameObject lightObj = new GameObject("lamp");
            lightObj.transform.SetParent(root, false);
            lightObj.transform.localPosition = new Vector3(0, -0.62f, 1.9f);
            lamp = lightObj.AddComponent<Light>();
            lamp.type = LightType.Spot;
            lamp.range = 14f;
            lamp.spotAngle = 55f;
            lamp.intensity = 3f;
            lamp.color = new Color(1f, 0.95f, 0.8f);

            // The exhaust is parented to this component's transform, not to root.
            exhaust = Fx.NewParticles(transform, "exhaust", 150, -0.05f);
        }

        protected override void Animate(float dt)
        {
            phase += dt;
            // Spin is in degrees per second: at speed 5 it is 300 + 600 = 900, which is then
            // scaled by dt.
            float spin = 300f + Velocity.magnitude * 120f;
            foreach (Transform w in wheels)
                w.Rotate(spin * dt, 0, 0, Space.Self);
            if (lamp != null)
                lamp.intensity = 3f + Mathf.Sin(phase * 23f) * 0.2f;
            // The 0.6 chance is tested once per call, so the emission rate follows the call rate.
            if (exhaust != null && Model != null && Random.value < Forming)
            {
                // The tailpipe offset is rear right at (0.5, -0.85, -1.95). It is rotated by the
                // model and multiplied by Scale.
                Vector3 tip = Model.position + Model.rotation * new Vector3(0.5f, -0.85f, -1.95f) * Scale;
                // Smoke drifts back at 20% of the mount's velocity plus jitter, with size 0.1–0.25
                // and lifetime 0.6–1.
                Fx.Emit(exhaust, tip, -Velocity * 0.2f + Random.insideUnitSphere * 0.2f, Random.Range(0.1f, 0.25f), Random.Range(Forming, 1f), new Color(0.75f, 0.75f, 0.78f, 0.5f));
            }
        }

        protected override void OnEnd()
        {
            // The poof is placed half a unit below the model position.
            if (Model != null)
                Fx.GamePoof(Model.position + Vector3.down * 0.5f, 1f);
        }
    }
}
