using System.Collections.Generic;
using UnityEngine;

namespace JujutsuWand
{
    /// <summary>giant many-armed statue that rises out of the ground behind the caster. Two variants: gold, and living wood
    /// (grows in place with a springy overshoot and stands up with a slight sway while dirt and chips burst around it)</summary>
    internal class GuanyinFx : MonoBehaviour
    {
        // separate slots for the gold and the wood statue
        private static GuanyinFx current;
        /// <summary>
        /// Separate slots let a gold and a wood statue pulse independently. A newer statue of the
        /// same kind takes over the slot, and OnDestroy clears a slot only while it still points at
        /// the destroyed instance.
        /// </summary>
        private static GuanyinFx currentWood;
        // pulse a random arm of the current statue
        public static void PulseAnArm() { Pulse(current); }
        public static void PulseAnArm(bool wood) { Pulse(wood ? currentWood : current); }
        /// <summary>
        /// Does nothing when no statue of that kind is alive or it has no arms. Pose decays a pulse
        /// from 1 at 5 per second, so each lasts about 0.2 s.
        /// </summary>
        private static void Pulse(GuanyinFx fx) { if (fx != null && fx.arms.Count > 0) fx.arms[Random.Range(0, fx.arms.Count)].Pulse = 1; }
        public const float WoodRiseTime = 1.6f;

        /// <summary>
        /// Pulse runs from 1 down to 0 and swells the arm's scale while above 0.
        /// </summary>
        private class Arm { public Transform T; public float Open; public float Pulse; }  // Open 0 center -> 1 edge
        private bool wood;
        private readonly List<Arm> arms = new List<Arm>();
        private readonly List<LineRenderer> halos = new List<LineRenderer>();
        private Transform statue;
        private float height, duration, t;
        private Light glow;
        private ParticleSystem motes;
        private Vector3 floorAt;

        private Material BodyMat => wood ? HashiramaWood.Statue : Fx.GoldSolid;
        private Material DarkMat => wood ? YamatoWood.Bark : Fx.GoldDarkSolid;
        private Material BrightMat => wood ? HashiramaWood.Pale : Fx.GoldBrightSolid;
        private Color Accent => wood ? HashiramaWood.Glow : Fx.Gold;

        // floor = point on the ground, yaw = facing; the statue is modelled DesignHeight units tall and scaled to height
        public void Init(Vector3 floor, float yaw, float height, float duration, FMODUnity.EventReference sound, bool wood = false)
        {
            this.wood = wood;
            floorAt = floor;
            // The last Init of each kind wins the static slot used by PulseAnArm.
            if (wood) currentWood = this; else current = this;
            // Everything after this uses the clamped height, including light placement, mote
            // spread and the wood growth offsets.
            this.height = Mathf.Clamp(height, 3f, 12f);
            this.duration = Mathf.Clamp(duration, 1f, 60f);

            transform.SetPositionAndRotation(floor, Quaternion.Euler(0, yaw, 0));

            statue = new GameObject("statue").transform;
            statue.SetParent(transform, false);
            // The model is built at DesignHeight, so height 12 gives a scale of about 1.11 and
            // height 3 about 0.28.
            float scale = this.height / DesignHeight;
            statue.localScale = Vector3.one * scale;

            BuildBody(statue);
            BuildArms(statue);
            BuildHalos(statue);

            // soft light behind it
            var lightT = new GameObject("glow");
            lightT.transform.SetParent(transform, false);
            lightT.transform.localPosition = new Vector3(0, this.height * 0.5f, 1.5f);
            glow = Fx.AddLight(lightT, Accent, this.height * 2.2f);

            // motes: rising gold mist, or falling dirt, chips and leaves for the wood one
            motes = Fx.NewParticles(transform, "motes", 500, wood ? 0.3f : -0.15f);

            Fx.PlaySound(sound, floor + Vector3.up * this.height * 0.5f);
            Fx.Shake(floor, 25f, 0.35f);
            // Posing now means the first rendered frame already shows the t = 0 state rather than
            // the full-size model standing at the floor.
            Pose();
        }

        private const float DesignHeight = 10.8f;
        /// <summary>
        /// Both fans use these counts, and the outer fan's angular offset is derived from
        /// OuterArms.
        /// </summary>
        private const int InnerArms = 14, OuterArms = 14;

        private void BuildBody(Transform root)
        {
            var body = BodyMat;
            var dark = DarkMat;
            var bright = BrightMat;

            // lotus seat: a flat base with twelve petals around it, the robe sits on top
            Fx.Part(root, PrimitiveType.Cylinder, new Vector3(0, 0.2f, 0), new Vector3(4.6f, 0.2f, 4.6f), Vector3.zero, dark);
            // Twelve petals at 30° steps close the full circle.
            for (int i = 0; i < 12; i++)
            {
                var petal = new GameObject("petal").transform;
                petal.SetParent(root, false);
                petal.localRotation = Quaternion.Euler(0, i * 30f, 0);
                Fx.Part(petal, PrimitiveType.Sphere, new Vector3(0, 0.5f, 2.05f), new Vector3(0.95f, 0.45f, 1.5f), new Vector3(-30, 0, 0), body);
            }
            Fx.Part(root, PrimitiveType.Sphere, new Vector3(0, 1.2f, 0.25f), new Vector3(3.7f, 1.3f, 2.5f), Vector3.zero, body);   // cloak
            Fx.Part(root, PrimitiveType.Capsule, new Vector3(0, 2.9f, 0), new Vector3(1.9f, 1.55f, 1.3f), Vector3.zero, body);      // waist
            Fx.Part(root, PrimitiveType.Sphere, new Vector3(0, 4.0f, 0), new Vector3(2.6f, 1.2f, 1.45f), Vector3.zero, body);     // bodice
            Fx.Part(root, PrimitiveType.Cylinder, new Vector3(0, 4.6f, 0), new Vector3(0.62f, 0.3f, 0.62f), Vector3.zero, body);      // collar band
            Fx.Part(root, PrimitiveType.Sphere, new Vector3(0, 5.4f, 0.05f), new Vector3(1.25f, 1.45f, 1.3f), Vector3.zero, body); // head
            Fx.Part(root, PrimitiveType.Sphere, new Vector3(0, 6.2f, 0), new Vector3(0.68f, 0.62f, 0.68f), Vector3.zero, body);    // topknot
            Fx.Part(root, PrimitiveType.Sphere, new Vector3(0, 6.58f, 0), Vector3.one * 0.26f, Vector3.zero, bright);              // bright jewel on the topknot
            Fx.Part(root, PrimitiveType.Sphere, new Vector3(0.66f, 5.3f, 0f), new Vector3(0.22f, 0.72f, 0.3f), Vector3.zero, body); // ears
            Fx.Part(root, PrimitiveType.Sphere, new Vector3(-0.66f, 5.3f, 0f), new Vector3(0.22f, 0.72f, 0.3f), Vector3.zero, body);
            // brows, urna, nose
            Fx.Part(root, PrimitiveType.Cube, new Vector3(0.25f, 5.46f, 0.6f), new Vector3(0.3f, 0.045f, 0.06f), new Vector3(0, 0, -8), dark);
            Fx.Part(root, PrimitiveType.Cube, new Vector3(-0.25f, 5.46f, 0.6f), new Vector3(0.3f, 0.045f, 0.06f), new Vector3(0, 0, 8), dark);
            Fx.Part(root, PrimitiveType.Sphere, new Vector3(0, 5.64f, 0.63f), Vector3.one * 0.1f, Vector3.zero, bright);
            Fx.Part(root, PrimitiveType.Sphere, new Vector3(0, 5.28f, 0.66f), new Vector3(0.14f, 0.26f, 0.14f), Vector3.zero, body);
            Fx.Part(root, PrimitiveType.Cube, new Vector3(0, 5.04f, 0.6f), new Vector3(0.26f, 0.035f, 0.05f), Vector3.zero, dark);  // shut mouth

            // the two front arms: shoulder, elbow, forearm up to palms joined in front of the chest
            for (int side = -1; side <= 1; side += 2)
            {
                var shoulderP = new Vector3(side * 1.15f, 4.05f, 0.05f);
                var outer = new Vector3(side * 1.05f, 3.0f, 0.45f);
                var wristP = new Vector3(side * 0.1f, 3.25f, 0.95f);   // raised again: the open palm is kept up, blessing height
                Fx.Bone(root, shoulderP, outer, 0.5f, body);
                Fx.Bone(root, outer, wristP, 0.42f, body);
                Fx.Part(root, PrimitiveType.Cube, new Vector3(side * 0.07f, 3.7f, 1f), new Vector3(0.13f, 1f, 0.5f), new Vector3(-12, 0, 0), body);
            }
        }

        // two fans of arms behind the body; visibility (scale) and pulses are driven from Pose
        private void BuildArms(Transform root)
        {
            var body = BodyMat;
            const float shoulderY = 3.9f, wristZ = -0.7f;
            for (int pass = 0; pass < 2; pass++)
            {
                int count = pass == 0 ? InnerArms : OuterArms;
                // The outer pass reaches further at every joint, so its hands sit behind and
                // beyond the inner fan.
                float outRad = pass == 0 ? 1.2f : 2f, midRad = pass == 0 ? 3.0f : 4.2f, handAt = pass == 0 ? 4.5f : 5.8f;
                float zoff = wristZ - (pass == 0 ? 0f : 0.3f);
                // Shifts the outer fan by 105/14 = 7.5° so its arms are staggered against the
                // inner fan (inner step is 210/13 ≈ 16.2°) instead of hiding behind it.
                float arcOff = pass == 1 ? 105f / count : 0f;
                for (int i = 0; i < count; i++)
                {
                    // A single arm would divide by zero, so it is centred at f = 0.5.
                    float f = count == 1 ? 0.5f : i / (float)(count - 1);
                    float deg = Mathf.Lerp(-105f, 105f, f) + arcOff;
                    var arm = new GameObject("arm").transform;
                    arm.SetParent(root, false);
                    arm.localPosition = new Vector3(0, shoulderY, zoff);
                    arm.localRotation = Quaternion.Euler(0, 0, -deg);
                    var s = Vector3.up * outRad;      // elbow
                    var wr = Vector3.up * midRad + Vector3.forward * 0.25f;   // wrist, slightly forward
                    var t = Vector3.up * handAt + Vector3.forward * 0.55f;    // hand, further forward
                    Fx.Bone(arm, s, wr, 0.32f, body);
                    Fx.Bone(arm, wr, t, 0.27f, body);
                    var hand = new GameObject("hand").transform;
                    hand.SetParent(arm, false);
                    hand.localPosition = t;
                    BuildHand(hand, 1f, body);
                    // Open is 1 for the two end arms and smallest in the middle. With 14 arms the
                    // central pair get 1/13 ≈ 0.077, never exactly 0.
                    arms.Add(new Arm { T = arm, Open = Mathf.Abs(f - 0.5f) * 2f });
                }
            }
        }

        // blocky hand in local space (palm, four fingers, thumb), reused by the falling palm; size scales it, mat picks the material
        public static void BuildHand(Transform hand, float size, Material mat)
        {
            // The palm spans y -0.02 to 0.58 × size, and the fingers start at its top edge.
            Fx.Part(hand, PrimitiveType.Cube, new Vector3(0, 0.28f, 0) * size, new Vector3(0.56f, 0.6f, 0.13f) * size, Vector3.zero, mat);
            for (int f = 0; f < 4; f++)
            {
                float x = (-0.21f + f * 0.14f) * size;
                float len = (f == 1 || f == 2 ? 0.42f : 0.34f) * size;   // middle two longest
                Fx.Part(hand, PrimitiveType.Cube, new Vector3(x, 0.58f * size + len * 0.5f, 0), new Vector3(0.11f * size, len, 0.11f * size), Vector3.zero, mat);
            }
            // There is only one thumb, on the +x side. Its tilt stays fixed while its size scales.
            Fx.Part(hand, PrimitiveType.Cube, new Vector3(0.36f, 0.22f, 0.02f) * size, new Vector3(0.11f, 0.3f, 0.11f) * size, new Vector3(0, 0, -40), mat);
        }

        private void BuildHalos(Transform root)
        {
            // small halo behind the head, large one behind the arms
            var centers = new[] { new Vector3(0, 5.5f, -0.5f), new Vector3(0, 3.8f, -0.8f) };
            var radii = new[] { 1.35f, 3.5f };
            var widths = new[] { 0.16f, 0.12f };
            for (int r = 0; r < centers.Length; r++)
            {
                var center = centers[r]; var radius = radii[r]; var width = widths[r];
                var line = Fx.NewLine(root, "halo");
                line.sharedMaterial = Fx.SoftLine;
                line.useWorldSpace = false;
                line.loop = true;
                // Forty-eight points per ring make the loop look round at statue scale.
                line.positionCount = 48;
                line.alignment = LineAlignment.TransformZ;   // flat in the statue's plane
                Fx.Circle(line, center, Vector3.right, Vector3.up, radius);
                // Pose reads widthMultiplier back as the width for SetLine each frame, so this is
                // the only place halo width is set.
                line.widthMultiplier = width;
                halos.Add(line);
            }
        }

        private void Update()
        {
            t += Time.deltaTime;
            // The extra 1.3 s leaves room for the fade that starts at duration (1.1 s gold, 1.2 s
            // wood) before the object is removed.
            if (t > duration + 1.3f) { Destroy(gameObject); return; }
            Pose();
        }

        private void Pose()
        {
            if (wood)
            {
                PoseWood();
                return;
            }
            // The gold statue rises over 1.1 s and fades over 1.1 s once t passes duration.
            float rise = Fx.Smooth(t / 1.1f);
            float fade = Fx.Smooth((t - duration) / 1.1f);
            float vis = rise * (1f - fade);
            // The statue starts 0.85 × height below the floor.
            statue.localPosition = new Vector3(0, -height * 0.85f * (1f - vis), 0);   // "it rises out of the ground": whole figure from below the floor

            foreach (var a in arms)
            {
                // center pair raises first, then hands out to either side: hands rise in order
                float openK = Fx.Smooth((t - 0.45f - a.Open * 0.6f) / 0.5f) * (1f - fade);
                a.Pulse = Mathf.Max(0, a.Pulse - Time.deltaTime * 5f);   // pulses decay quickly
                // Scale is kept above zero so the transform stays invertible. A pulse adds up to
                // 18 %.
                a.T.localScale = Vector3.one * Mathf.Max(0.001f, openK * (1f + 0.18f * a.Pulse));
            }
            // The shimmer keeps alpha between 0.7 and 1.0 of vis.
            float alpha = vis * (0.85f + 0.15f * Mathf.Sin(t * 3f));
            foreach (var h in halos)
            {
                Fx.SetLine(h, Fx.Gold, 0.85f * alpha, h.widthMultiplier);
            }
            if (glow != null) glow.intensity = 6f * alpha;

            // Mist is emitted only while the statue is more than 5 % visible.
            if (motes != null && vis > 0.05f)
            {
                for (int i = 0; i < 3; i++)
                {
                    var off = Random.insideUnitCircle * height * 0.55f;
                    // Mist comes from an ellipse 0.55 × height wide and 0.6 as deep, in the lower
                    // 30 % of the height. TransformPoint makes it follow the yaw.
                    var pos = transform.TransformPoint(new Vector3(off.x, Random.Range(0f, height * 0.3f), off.y * 0.6f));
                    Fx.Emit(motes, pos, (Vector3.up * Random.Range(0.6f, WoodRiseTime) + Random.insideUnitSphere * 0.3f), Random.Range(0.06f, 0.16f), Random.Range(1.0f, 2.0f), Random.value < 0.7f ? Fx.Gold : Color.white);
                }
            }
        }

        // living wood: grows in place with a springy overshoot and a slight sway; dirt and chips burst from the floor
        // while it rises or fades, leaves fall from it while it stands
        private void PoseWood()
        {
            float rise = Mathf.Clamp01(t / WoodRiseTime);
            // BackOut maps 0 to 0 and 1 to 1, peaking at about 1.07 near rise 0.61 (t ≈ 1 s). This
            // gives the springy overshoot.
            float grow = BackOut(rise);
            float fade = Fx.Smooth((t - duration) / 1.2f);
            // grow is clamped so the overshoot can't push vis, and with it alpha and glow, above
            // 1.
            float vis = Mathf.Clamp01(grow) * (1f - fade);
            float full = height / DesignHeight;
            // scale follows the overshooting growth and shrinks while fading
            float scale = Mathf.LerpUnclamped(0.15f, 1f, grow) * (1f - 0.8f * fade);
            // This overwrites the scale set in Init every frame, and 0.02 is the floor.
            statue.localScale = Vector3.one * full * Mathf.Max(0.02f, scale);
            // The statue starts 0.3 × height down, reaches the floor as growth completes, and
            // sinks another 0.6 × height while fading.
            statue.localPosition = new Vector3(0, -height * 0.3f * (1f - Mathf.Clamp01(grow)) - height * 0.6f * fade, 0);
            // The sway is at most 0.8° pitch and 1.1° roll and dies out with vis.
            statue.localRotation = Quaternion.Euler(Mathf.Sin(t * 0.9f) * 0.8f * vis, 0, Mathf.Sin(t * 1.3f) * 1.1f * vis);

            foreach (var a in arms)
            {
                // Unlike gold, wood arms open from the edges inward. End arms start at 0.6 s, the
                // central pair at about 1.3 s.
                float openK = Fx.Smooth((t - 0.6f - (1f - a.Open) * 0.75f) / 0.45f) * (1f - fade);
                a.Pulse = Mathf.Max(0, a.Pulse - Time.deltaTime * 5f);
                a.T.localScale = Vector3.one * Mathf.Max(0.001f, openK * (1f + 0.22f * a.Pulse));
            }
            float alpha = vis * (0.80f + 0.20f * Mathf.Sin(t * 2.2f));
            foreach (var h in halos) Fx.SetLine(h, HashiramaWood.Glow, 0.5f * alpha, h.widthMultiplier);
            if (glow != null) glow.intensity = 3.5f * alpha;
            if (motes == null) return;
            // Dirt bursts only during the 1.6 s growth and after fading has begun. In between,
            // leaves fall.
            if (rise < 1f || fade > 0f)
            {
                for (int i = 0; i < 4; i++)
                {
                    // Normalizing then scaling keeps debris at least 0.6 from the centre, out to
                    // 0.4 × height.
                    var off = Random.insideUnitCircle.normalized * Random.Range(0.6f, height * 0.4f);
                    // floorAt is a world point, so the debris ring does not follow the sway.
                    var pos = floorAt + new Vector3(off.x, 0.1f, off.y);
                    Fx.Emit(motes, pos, new Vector3(off.x, 0, off.y).normalized * Random.Range(0.5f, 2f) + Vector3.up * Random.Range(1.5f, 4f),
                        Random.Range(0.1f, 0.28f), Random.Range(0.5f, 1.0f), Random.value < 0.6f ? Fx.YamatoDirt : Fx.YamatoChip);
                }
            }
            else if (vis > 0.05f && Random.value < 0.6f)
            {
                var off = Random.insideUnitCircle * height * 0.5f;
                // Leaves come from 40–90 % of the height, shifted 0.5 back.
                var pos = transform.TransformPoint(new Vector3(off.x, Random.Range(height * 0.4f, height * 0.9f), off.y * 0.5f - 0.5f));
                Fx.Emit(motes, pos, Vector3.down * Random.Range(0.3f, 0.8f) + Random.insideUnitSphere * 0.4f, Random.Range(0.08f, 0.16f), Random.Range(1.5f, 2.5f),
                    Random.value < 0.75f ? Fx.YamatoLeafGreen : Fx.YamatoChip);
            }
        }

        private static float BackOut(float k)
        {
            k = Mathf.Clamp01(k);
            float a = k - 1f;
            return 1f + 2.4f * a * a * a + 1.4f * a * a;
        }

        /// <summary>
        /// Only clears a slot this instance still holds, so a newer statue keeps its slot.
        /// </summary>
        private void OnDestroy() { if (current == this) current = null; if (currentWood == this) currentWood = null; }
    }
}
