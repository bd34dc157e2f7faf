/*
 * Two timed poison effects built from primitives, each overriding Tick on the MayuriAnim base:
 * Init builds the parts and hands a duration to Begin, and Tick reshapes them every frame from the
 * base's t and life. MayuriDrugFx grows a haze dome and a ground ring over the first half second,
 * then fades them and hides its drifting pills near the end. MayuriBeastFx raises a creature built
 * facing +Z and breathes gas in a yaw cone only between its rise and its sink. It lengthens its
 * duration by the same 1.2 s its sink ramp spans.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace JujutsuWand
{
    // A pool of poison around the caster's floor: a hazy dome, a ring on
    // the ground and pills drifting inside it, all fading out at the end.
    internal class MayuriDrugFx : MayuriAnim
    {
        private Vector3 floor;
        private float radius;
        private Transform dome;
        private Material haze;
        private LineRenderer ring;
        private readonly List<Transform> pills = new List<Transform>();

        public void Init(Vector3 floor, float radius, float seconds)
        {
            this.floor = floor;
            this.radius = radius;
            transform.position = floor;

            haze = Mat(new Color(0.60f, 1f, 0.45f, 0.12f));
            dome = Fx.Part(transform, PrimitiveType.Sphere,
                Vector3.zero, Vector3.one * 0.1f, Vector3.zero, haze).transform;
            ring = Line("ring", 60, null);

            var pillW = Mat(new Color(0.95f, 0.95f, 0.92f, 0.9f));
            var pillG = Mat(new Color(0.40f, 0.85f, 0.30f, 0.9f));
            for (int i = 0; i < 10; i++)
            {
                var par = new GameObject("pill").transform;
                par.SetParent(transform, false);
                // Pills scatter over a square of half-width 0.6·radius, between 0.6 and 2.2 up;
                // for radius 3, x and z fall within ±1.8.
                par.localPosition = new Vector3(
                    UnityEngine.Random.Range(-radius, radius) * 0.6f,
                    UnityEngine.Random.Range(0.6f, 2.2f),
                    UnityEngine.Random.Range(-radius, radius) * 0.6f);
                par.localRotation = UnityEngine.Random.rotation;
                Fx.Part(par, PrimitiveType.Capsule,
                    new Vector3(0, 0.06f, 0), new Vector3(0.08f, 0.06f, 0.08f),
                    Vector3.zero, pillW);
                Fx.Part(par, PrimitiveType.Capsule,
                    new Vector3(0, -0.06f, 0), new Vector3(0.08f, 0.06f, 0.08f),
                    Vector3.zero, pillG);
                pills.Add(par);
            }
            Begin(seconds);
        }

        protected override bool Tick(float k, float dt)
        {
            // rise is full at t = 0.5; fade starts falling once less than 0.8 of life remains, so
            // with life 5 it is 0.5 at t = 4.6.
            float rise = Mathf.Clamp01(t * 2f);
            float fade = Mathf.Clamp01((life - t) / 0.8f);
            // The sphere primitive is 1 unit across, so the dome spans 2·radius·rise, matching the
            // ring's diameter, and stands 0.9·radius·rise tall.
            dome.localScale = new Vector3(radius * 2f, radius * 0.9f, radius * 2f) * rise;
            Fx.SetColor(haze, new Color(0.60f, 1f, 0.45f, 0.12f * fade));
            MayuriAnim.Ring(ring, floor + Vector3.up * 0.05f, Vector3.right, Vector3.forward,
                radius * rise);
            Fx.SetLine(ring, Fx.MayuriToxic, 0.6f * fade, 0.1f);
            foreach (var par in pills)
            {
                par.Rotate(new Vector3(8f, 12f, 5f) * dt, Space.Self);
                // A per-frame step of up to 0.05 units per second along a sine, so pills drift up
                // and down; the instance ID offsets each pill's phase so they do not move in step.
                par.localPosition += Vector3.up
                    * Mathf.Sin(t * 0.8f + par.GetInstanceID()) * 0.05f * dt;
                // Pills switch off when fade is 0.05 or less, which is the last 0.04 s, rather
                // than fading out.
                par.gameObject.SetActive(fade > 0.05f);
            }
            return true;
        }
    }

    // The poison beast: rises out of the ground, breathes gas in a cone
    // in front of it while fully up, then sinks back down.
    internal class MayuriBeastFx : MayuriAnim
    {
        private Transform beast;
        private Transform jaw;
        private ParticleSystem gas;
        /// <summary>
        /// Breath origin in the root's local space, not the beast's; the two agree only while the
        /// beast's offset is zero, which is the only time the breath runs.
        /// </summary>
        private Vector3 mouthLocal;
        private float range;
        private float angle; // half-angle, degrees
        private Vector3 at;

        public void Init(Vector3 at, float yaw, float seconds, float range, float angle)
        {
            this.at = at;
            this.range = range;
            this.angle = angle;
            transform.position = at;
            transform.rotation = Quaternion.Euler(0f, yaw, 0f);

            var bone = Mat(new Color(0.85f, 0.65f, 0.20f, 1f));
            var skin = Mat(new Color(0.45f, 0.18f, 0.55f, 1f));
            var dark = Mat(new Color(0.20f, 0.05f, 0.10f, 1f));
            var eye = Mat(new Color(0.75f, 1f, 0.30f, 1f));

            beast = new GameObject("beast").transform;
            beast.SetParent(transform, false);
            // Body, head and bumps (all local, built facing +Z).
            Fx.Part(beast, PrimitiveType.Sphere,
                new Vector3(0f, 1.3f, -0.6f), new Vector3(2.6f, 2.1f, 3.0f), Vector3.zero, bone);
            Fx.Part(beast, PrimitiveType.Sphere,
                new Vector3(0f, 1.5f, 0.9f), new Vector3(1.9f, 1.4f, 1.5f), Vector3.zero, bone);
            Fx.Part(beast, PrimitiveType.Sphere,
                new Vector3(0.8f, 2.0f, -0.9f), new Vector3(0.7f, 0.5f, 0.8f), Vector3.zero, skin);
            Fx.Part(beast, PrimitiveType.Sphere,
                new Vector3(-0.7f, 1.6f, -1.4f), new Vector3(0.6f, 0.5f, 0.7f), Vector3.zero, skin);
            Fx.Part(beast, PrimitiveType.Sphere,
                new Vector3(0.1f, 2.3f, 0.1f), new Vector3(0.5f, 0.4f, 0.5f), Vector3.zero, skin);
            // Eyes.
            Fx.Part(beast, PrimitiveType.Sphere,
                new Vector3(0.45f, 2.0f, 1.45f), Vector3.one * 0.22f, Vector3.zero, eye);
            Fx.Part(beast, PrimitiveType.Sphere,
                new Vector3(-0.45f, 2.0f, 1.45f), Vector3.one * 0.22f, Vector3.zero, eye);
            // Jaw: the mouth.
            jaw = new GameObject("jaw").transform;
            jaw.SetParent(beast, false);
            jaw.localPosition = new Vector3(0f, 1.15f, 1.2f);
            Fx.Part(jaw, PrimitiveType.Sphere,
                new Vector3(0f, 0f, 0.2f), new Vector3(1.4f, 0.35f, 0.9f), Vector3.zero, dark);
            // Legs.
            for (int i = 0; i < 4; i++)
            {
                // i from 0 to 3 gives (+1, 0.7), (−1, 0.7), (+1, −1.3) and (−1, −1.3) in x and z.
                bool left = (i % 2) == 0;
                bool fore = i < 2;
                Fx.Part(beast, PrimitiveType.Cylinder,
                    new Vector3(left ? 1.0f : -1.0f, 0.35f, fore ? 0.7f : -1.3f),
                    new Vector3(0.55f, 0.4f, 0.55f),
                    Vector3.zero, bone);
            }

            mouthLocal = new Vector3(0f, 1.3f, 1.8f);
            gas = Particles("gas", 900, -0.03f);
            // The added 1.2 s equals the sink ramp in Tick, which starts 1.2 s before life ends.
            Begin(seconds + 1.2f);
        }

        protected override bool Tick(float k, float dt)
        {
            float up = Mathf.Clamp01(t / 0.8f);
            float leave = Mathf.Clamp01((t - (life - 1.2f)) / 1.2f);
            float rise = Mathf.SmoothStep(0f, 1f, up);
            // SmoothStep eases the climb from 3 below to 0, then leave sinks it to 3.2 below; at t
            // = 0.4, up and rise are both 0.5 and the beast sits at −1.5.
            beast.localPosition = Vector3.up * (Mathf.Lerp(-3f, 0f, rise) - leave * 3.2f);
            // Idle heave.
            float heave = Mathf.Sin(t * 2.2f);
            // Up to 3% of height is traded for width and back along the sine; the jaw opens from
            // 10° to 28° with |heave|, so twice per cycle.
            beast.localScale = new Vector3(1f + heave * 0.03f, 1f - heave * 0.03f, 1f);
            jaw.localRotation = Quaternion.Euler(10f + Mathf.Abs(heave) * 18f, 0f, 0f);

            // The breath: only while fully up and not leaving.
            if (up >= 1f && leave <= 0f)
            {
                Vector3 mouth = transform.TransformPoint(mouthLocal);
                // About 140 puffs a second at any frame rate; at dt = 1/60, n is ceil(2.33) = 3.
                int n = Mathf.CeilToInt(dt * 140f);
                for (int i = 0; i < n; i++)
                {
                    // Forward is turned by a random yaw within ±angle, then y is replaced by a
                    // tilt between −0.15 and 0.12 and the result normalised.
                    Vector3 dir = Quaternion.AngleAxis(
                        UnityEngine.Random.Range(-angle, angle), Vector3.up)
                        * transform.forward;
                    dir.y = UnityEngine.Random.Range(-0.15f, 0.12f);
                    // Velocity length is range / 1.6 times 0.6 to 1, so 3 to 5 for range 8; six in
                    // ten puffs are green, the rest purple.
                    Fx.Emit(gas, mouth + UnityEngine.Random.insideUnitSphere * 0.3f,
                        dir.normalized * (range / 1.6f) * UnityEngine.Random.Range(0.6f, 1f),
                        UnityEngine.Random.Range(0.6f, 1.4f), 1.7f,
                        UnityEngine.Random.value < 0.6f
                            ? new Color(0.5f, 0.85f, 0.25f, 0.3f)
                            : new Color(0.55f, 0.25f, 0.7f, 0.3f));
                }
            }
            return true;
        }
    }
}
