/*
 * Builds a seated statue out of primitive parts under a child "statue" transform, then animates it
 * every frame until it destroys itself. Init must be called once after the component is added. It
 * records the gold or wood variant, clamps height and duration, builds the body, two rings of arms
 * and two halo loops, adds a light and particles, plays the sound and shake, and poses once.
 * Update advances t and calls Pose, which branches to the gold rise-and-fade or the wood
 * grow-and-fade animation. The statics current and currentWood let PulseAnArm flare a random arm
 * of the latest instance of each variant.
 */
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;

namespace JujutsuWand
{
    // Kannon — a thousand golden arms rising out of the earth, etched in light
    internal class GuanyinFx : MonoBehaviour
    {
        /// <summary>
        /// Overwritten by every Init with wood false, so only the newest gold instance answers
        /// PulseAnArm.
        /// </summary>
        private static GuanyinFx current;
        /// <summary>
        /// The wood counterpart of current, set by Init with wood true.
        /// </summary>
        private static GuanyinFx currentWood;

        private Transform statue;
        private float height;
        private float duration;
        /// <summary>
        /// Seconds of animation so far; Init calls Pose while it is still 0, so the first frame
        /// shows the starting pose.
        /// </summary>
        private float t;
        private Light glow;
        private ParticleSystem motes;
        private bool wood;
        /// <summary>
        /// Kept because PoseWood emits root debris in world space at the floor, not relative to the
        /// root transform.
        /// </summary>
        private Vector3 floorAt;

        /// <summary>
        /// Filled by BuildArms with the 14 inner arms first, then the 14 outer ones; Pulse picks an
        /// index from this list.
        /// </summary>
        private readonly List<Arm> arms = new List<Arm>();
        private readonly List<LineRenderer> halos = new List<LineRenderer>();

        // the two statues share every vertex
        private Material BodyMat => wood ? HashiramaWood.Statue : Fx.GoldSolid;
        /// <summary>
        /// Each material and colour getter reads wood, so Init must set wood before anything is
        /// built.
        /// </summary>
        private Material DarkMat => wood ? YamatoWood.Bark : Fx.GoldDarkSolid;
        private Material BrightMat => wood ? HashiramaWood.Pale : Fx.GoldBrightSolid;
        private Color Accent => wood ? HashiramaWood.Glow : Fx.Gold;
        /// <summary>
        /// Length in seconds of the wood growth phase; grow in PoseWood reaches 1 at t = 1.6.
        /// </summary>
        public const float WoodRiseTime = 1.6f;
        /// <summary>
        /// The statue height that the part coordinates were laid out at; Init scales by height /
        /// 10.8, so a height of 5.4 gives a scale of 0.5.
        /// </summary>
        private const float DesignHeight = 10.8f;
        private const int InnerArms = 14;
        private const int OuterArms = 14;

        /// <summary>
        /// T is scaled in Pose. Open is 0 near the middle of a ring and 1 at its ends. Pulse is set
        /// to 1 and decays by 5 per second, so a flare lasts about 0.2 s.
        /// </summary>
        private class Arm
        {
            public Transform T;
            public float Open;
            public float Pulse;
        }

        // one of her hands flares
        public static void PulseAnArm() { Pulse(current); }
        /// <summary>
        /// Chooses which variant's newest instance flares.
        /// </summary>
        public static void PulseAnArm(bool wood) { Pulse(wood ? currentWood : current); }
        private static void Pulse(GuanyinFx fx)
        {
            // Does nothing when no instance of that variant exists or its arms are not built yet.
            if (fx == null || fx.arms.Count == 0)
            {
                return;
            }

            // The integer Random.Range excludes its upper bound, so the index always falls inside
            // the list.
            fx.arms[Random.Range(0, fx.arms.Count)].Pulse = 1f;
        }

        /// <summary>
        /// Must run before the first Update, because Pose reads statue and the arm and halo lists
        /// that are built here.
        /// </summary>
        public void Init(Vector3 floor, float yaw, float height, float duration, EventReference sound, bool wood = false)
        {
            this.wood = wood;
            floorAt = floor;
            if (wood)
            {
                currentWood = this;
            }
            else
            {
                current = this;
            }

            // Height is clamped to 3 to 12, so 20 becomes 12; duration is clamped to 1 to 60
            // seconds.
            this.height = Mathf.Clamp(height, 3f, 12f);
            this.duration = Mathf.Clamp(duration, 1f, 60f);
            // The root sits on the floor and turns only about the vertical axis.
            transform.SetPositionAndRotation(floor, Quaternion.Euler(0f, yaw, 0f));

            statue = new GameObject("statue").transform;
            statue.SetParent(transform, false);

            // All parts use design units, so this one scale sizes the whole statue.
            float s = this.height / DesignHeight;
            statue.localScale = Vector3.one * s;

            BuildBody(statue);
            BuildArms(statue);
            BuildHalos(statue);

            GameObject g = new GameObject("glow");
            g.transform.SetParent(transform, false);
            // The light sits at half height, 1.5 units in front of the statue.
            g.transform.localPosition = new Vector3(0f, this.height * 0.5f, 1.5f);
            // The light's range is 2.2 times the height, for example 22 for a height of 10.
            glow = Fx.AddLight(g, Accent, this.height * 2.2f);
            // The last argument is 0.3 for wood and -0.15 for gold.
            motes = Fx.NewParticles(transform, "motes", 500, wood ? 0.3f : -0.15f);

            Fx.PlaySound(sound, floor + Vector3.up * this.height * 0.5f);
            Fx.Shake(floor, 25f, 0.35f);
            // Posing right away keeps the freshly built statue from showing at full size for a
            // frame before Update first places it.
            Pose();
        }

        private void BuildBody(Transform root)
        {
            Material gold = BodyMat;
            Material dark = DarkMat;
            Material bright = BrightMat;

            // lotus pedestal
            Fx.Part(root, PrimitiveType.Cylinder, new Vector3(0f, 0.2f, 0f), new Vector3(4.6f, 0.2f, 4.6f), Vector3.zero, dark);
            // There are 12 petals, 30° apart. Each petal hangs from its own pivot turned about Y,
            // so one offset of 2.05 along +Z spaces them all around the pedestal.
            for (int k = 0; k < 12; k++)
            {
                float a = k * 30f;
                Transform petal = new GameObject("petal").transform;
                petal.SetParent(root, false);
                petal.localRotation = Quaternion.Euler(0f, a, 0f);
                Fx.Part(petal, PrimitiveType.Sphere, new Vector3(0f, 0.5f, 2.05f), new Vector3(0.95f, 0.45f, 1.5f), new Vector3(-30f, 0f, 0f), gold);
            }

            // torso, sitting cross-legged, with the thousand arms rising behind
            Fx.Part(root, PrimitiveType.Sphere, new Vector3(0f, 1.2f, 0.25f), new Vector3(3.7f, 1.3f, 2.5f), Vector3.zero, gold);
            Fx.Part(root, PrimitiveType.Capsule, new Vector3(0f, 2.9f, 0f), new Vector3(1.9f, 1.55f, 1.3f), Vector3.zero, gold);
            Fx.Part(root, PrimitiveType.Sphere, new Vector3(0f, 4f, 0f), new Vector3(2.6f, 1.2f, 1.45f), Vector3.zero, gold);
            Fx.Part(root, PrimitiveType.Cylinder, new Vector3(0f, 4.6f, 0f), new Vector3(0.62f, 0.3f, 0.62f), Vector3.zero, gold);
            Fx.Part(root, PrimitiveType.Sphere, new Vector3(0f, 5.4f, 0.05f), new Vector3(1.25f, 1.45f, 1.3f), Vector3.zero, gold);
            Fx.Part(root, PrimitiveType.Sphere, new Vector3(0f, 6.2f, 0f), new Vector3(0.68f, 0.62f, 0.68f), Vector3.zero, gold);

            // the eleven-faced headdress: a white brow, two small cheeks, the Amida crown
            Fx.Part(root, PrimitiveType.Sphere, new Vector3(0f, 6.58f, 0f), Vector3.one * 0.26f, Vector3.zero, bright);
            Fx.Part(root, PrimitiveType.Sphere, new Vector3( 0.66f, 5.3f, 0f), new Vector3(0.22f, 0.72f, 0.3f), Vector3.zero, gold);
            Fx.Part(root, PrimitiveType.Sphere, new Vector3(-0.66f, 5.3f, 0f), new Vector3(0.22f, 0.72f, 0.3f), Vector3.zero, gold);
            Fx.Part(root, PrimitiveType.Cube, new Vector3( 0.25f, 5.46f, 0.6f), new Vector3(0.3f, 0.045f, 0.06f), new Vector3(0f, 0f, -8f), dark);
            Fx.Part(root, PrimitiveType.Cube, new Vector3(-0.25f, 5.46f, 0.6f), new Vector3(0.3f, 0.045f, 0.06f), new Vector3(0f, 0f, 8f), dark);
            Fx.Part(root, PrimitiveType.Sphere, new Vector3(0f, 5.64f, 0.63f), Vector3.one * 0.1f, Vector3.zero, bright);
            Fx.Part(root, PrimitiveType.Sphere, new Vector3(0f, 5.28f, 0.66f), new Vector3(0.14f, 0.26f, 0.14f), Vector3.zero, gold);
            Fx.Part(root, PrimitiveType.Cube, new Vector3(0f, 5.04f, 0.6f), new Vector3(0.26f, 0.035f, 0.05f), Vector3.zero, dark);

            // two arms wrapped around her shoulders, palms together at her chest
            for (int n = -1; n <= 1; n += 2)
            {
                // n is -1 and then 1, which mirrors each joint across the centre line.
                Vector3 shoulder = new Vector3(n * 1.15f, 4.05f, 0.05f);
                Vector3 elbow = new Vector3(n * 1.05f, 3f, 0.45f);
                Vector3 hand = new Vector3(n * 0.1f, 3.25f, 0.95f);
                Fx.Bone(root, shoulder, elbow, 0.5f, gold);
                Fx.Bone(root, elbow, hand, 0.42f, gold);
                // The two palm blocks sit at x ±0.07, so they meet at the chest.
                Fx.Part(root, PrimitiveType.Cube, new Vector3(n * 0.07f, 3.7f, 1f), new Vector3(0.13f, 1f, 0.5f), new Vector3(-12f, 0f, 0f), gold);
            }
        }

        private void BuildArms(Transform root)
        {
            Material gold = BodyMat;

            // the magic circle — 28 arms from her shoulders and back, a lotus palm in each hand
            for (int ring = 0; ring < 2; ring++)
            {
                // Two rings of 14 give 28 arms. The outer ring is longer and reaches further back.
                int count = ring == 0 ? InnerArms : OuterArms;
                float len = ring == 0 ? 1.2f : 2f;
                float reach1 = ring == 0 ? 3f : 4.2f;
                float reach2 = ring == 0 ? 4.5f : 5.8f;
                float depth = ring == 0 ? -0.7f : -1f;
                for (int k = 0; k < count; k++)
                {
                    // pos spreads the arms over 0 to 1; with 14 arms each step is 1/13. The count
                    // == 1 guard avoids dividing by zero.
                    float pos = count == 1 ? 0.5f : k / (float)(count - 1);
                    // Arms fan from -105° to 105°. The outer ring is shifted by 105/14 = 7.5°,
                    // about half the inner spacing of 16.15°, so its arms fall between the inner
                    // ones.
                    float ang = Mathf.Lerp(-105f, 105f, pos) + (ring == 1 ? 105f / count : 0f);
                    Transform arm = new GameObject("arm").transform;
                    arm.SetParent(root, false);
                    // Every arm pivots at shoulder height, 3.9, and sits behind the body by depth.
                    arm.localPosition = new Vector3(0f, 3.9f, depth);
                    // Turning by -ang about Z points the arm's local up toward +X for positive
                    // angles; 0 points straight up.
                    arm.localRotation = Quaternion.Euler(0f, 0f, -ang);
                    // The bones start len above the pivot, so when Pose scales this transform the
                    // whole arm shrinks toward the shoulder.
                    Vector3 dir = Vector3.up * len;
                    Vector3 e = Vector3.up * reach1 + Vector3.forward * 0.25f;
                    Vector3 h = Vector3.up * reach2 + Vector3.forward * 0.55f;
                    Fx.Bone(arm, dir, e, 0.32f, gold);
                    Fx.Bone(arm, e, h, 0.27f, gold);
                    Transform hand = new GameObject("hand").transform;
                    hand.SetParent(arm, false);
                    hand.localPosition = h;
                    BuildHand(hand, 1f, gold);
                    // Open is |pos - 0.5| * 2. The end arm k = 0 gets 1, and the near-centre arm k
                    // = 6 gets about 0.077.
                    arms.Add(new Arm { T = arm, Open = Mathf.Abs(pos - 0.5f) * 2f });
                }
            }
        }

        /// <summary>
        /// Public and static because GuanyinPalmFx also uses it. Every offset and size is
        /// multiplied by size, and the origin is the base of the palm.
        /// </summary>
        public static void BuildHand(Transform hand, float size, Material mat)
        {
            // a small palm
            Fx.Part(hand, PrimitiveType.Cube, new Vector3(0f, 0.28f, 0f) * size, new Vector3(0.56f, 0.6f, 0.13f) * size, Vector3.zero, mat);
            for (int e = 0; e < 4; e++)
            {
                // The four fingers sit at x = -0.21, -0.07, 0.07 and 0.21 times size.
                float along = (-0.21f + e * 0.14f) * size;
                // The two middle fingers are longer, 0.42 against 0.34.
                float len = (e == 1 || e == 2 ? 0.42f : 0.34f) * size;
                // The palm's top edge is at 0.28 + 0.3 = 0.58, so centring each finger at 0.58
                // plus half its length puts its base exactly on the palm.
                Fx.Part(hand, PrimitiveType.Cube, new Vector3(along, 0.58f * size + len * 0.5f, 0f), new Vector3(0.11f * size, len, 0.11f * size), Vector3.zero, mat);
            }
            // the thumb shoulders out to its side
            Fx.Part(hand, PrimitiveType.Cube, new Vector3(0.36f, 0.22f, 0.02f) * size, new Vector3(0.11f, 0.3f, 0.11f) * size, new Vector3(0f, 0f, -40f), mat);
        }

        private void BuildHalos(Transform root)
        {
            // the phoenix-crown ring and the heart light
            Vector3[] rings = { new Vector3(0f, 5.5f, -0.5f), new Vector3(0f, 3.8f, -0.8f) };
            // Radii and widths pair with rings by index: the crown ring is 1.35 and the heart ring
            // is 3.5.
            float[] rad = { 1.35f, 3.5f };
            float[] wid = { 0.16f, 0.12f };
            for (int j = 0; j < rings.Length; j++)
            {
                Vector3 p = rings[j];
                float r = rad[j];
                float w = wid[j];
                LineRenderer lr = Fx.NewLine(root, "halo");
                lr.sharedMaterial = Fx.SoftLine;
                lr.useWorldSpace = false;
                lr.loop = true;
                // 48 looped points trace each circle.
                lr.positionCount = 48;
                // TransformZ keeps each ring flat in the statue's plane instead of turning toward
                // the camera.
                lr.alignment = LineAlignment.TransformZ;
                Fx.Circle(lr, p, Vector3.right, Vector3.up, r);
                // widthMultiplier also stores the width, because Pose passes h.widthMultiplier
                // back into SetLine every frame.
                lr.widthMultiplier = w;
                halos.Add(lr);
            }
        }

        private void Update()
        {
            t += Time.deltaTime;
            // The extra 1.3 s covers the fade after duration, which takes 1.1 s for gold and 1.2 s
            // for wood. A duration of 10 removes the object after t = 11.3.
            if (t > duration + 1.3f)
            {
                Destroy(gameObject);
                return;
            }
            Pose();
        }

        private void Pose()
        {
            if (wood)
            {
                PoseWood();
                return;
            }

            // ---- RISE ----
            float rise = Fx.Smooth(t / 1.1f);
            float fade = Fx.Smooth((t - duration) / 1.1f);
            // on goes from 0 to 1 and back to 0, and drives the sinking, the halos, the light and
            // the motes.
            float on = rise * (1f - fade);
            // At on = 0 the statue sits 0.85 of its height below the floor; for a height of 10
            // that is 8.5 units.
            statue.localPosition = new Vector3(0f, -height * 0.85f * (1f - on), 0f);

            // the circle opens from the centre outwards
            foreach (Arm a in arms)
            {
                // Arms open from the centre out. Open ≈ 0 starts at about 0.45 s and Open = 1 at
                // 1.05 s, each over a 0.5 s window.
                float grow = Fx.Smooth((t - 0.45f - a.Open * 0.6f) / 0.5f) * (1f - fade);
                a.Pulse = Mathf.Max(0f, a.Pulse - Time.deltaTime * 5f);
                // The floor of 0.001 keeps the scale from reaching exactly zero. A full pulse
                // enlarges the arm by 18%.
                a.T.localScale = Vector3.one * Mathf.Max(0.001f, grow * (1f + 0.18f * a.Pulse));
            }

            // A flicker between 0.7 and 1.0 of on, at 3 radians per second.
            float alive = on * (0.85f + 0.15f * Mathf.Sin(t * 3f));
            foreach (LineRenderer h in halos)
            {
                Fx.SetLine(h, Fx.Gold, 0.85f * alive, h.widthMultiplier);
            }
            if (glow != null)
            {
                glow.intensity = 6f * alive;
            }

            // While the statue is at least slightly visible, three motes spawn each frame.
            if (motes != null && on > 0.05f)
            {
                for (int k = 0; k < 3; k++)
                {
                    // Motes spawn in a disc of radius 0.55 × height, squashed to 60% in depth,
                    // within the lowest 30% of the height. They are in root space, so they follow
                    // the yaw.
                    Vector2 c = Random.insideUnitCircle * height * 0.55f;
                    Vector3 lp = new Vector3(c.x, Random.Range(0f, height * 0.3f), c.y * 0.6f);
                    Vector3 world = transform.TransformPoint(lp);
                    // About 70% of the motes are gold and the rest white.
                    Fx.Emit(motes, world, Vector3.up * Random.Range(0.6f, 1.6f) + Random.insideUnitSphere * 0.3f,
                        Random.Range(0.06f, 0.16f), Random.Range(1f, 2f), Random.value < 0.7f ? Fx.Gold : Color.white);
                }
            }
        }

        // tree pose: a living wooden statue that grows out of the ground in a
        // quick burst and keeps watching over her ground afterwards. everything
        // starts at the floor and only rotation touches it, so the rig can never
        // end up upside down.
        private void PoseWood()
        {
            // grow runs linearly from 0 to 1 over WoodRiseTime and is reused below to tell growth
            // from rest.
            float grow = Mathf.Clamp01(t / WoodRiseTime);
            // appear overshoots to about 1.07 near grow ≈ 0.61 (t ≈ 0.98 s), then settles at 1.
            float appear = BackOut(grow);
            float fade = Fx.Smooth((t - duration) / 1.2f);
            // fully overshot by t=1 then back off only a touch: the thing is ALIVE now
            float k = Mathf.Clamp01(appear) * (1f - fade);

            float full = height / DesignHeight;
            // LerpUnclamped lets the overshoot push the scale to about 1.06 before it settles. The
            // fade shrinks it to 20%.
            float scale = Mathf.LerpUnclamped(0.15f, 1f, appear) * (1f - 0.8f * fade);
            // The floor of 0.02 keeps the statue from collapsing to zero scale.
            statue.localScale = Vector3.one * full * Mathf.Max(0.02f, scale);
            // risen from below the floor, then cast off
            statue.localPosition = new Vector3(0f, -height * 0.3f * (1f - Mathf.Clamp01(appear)) - height * 0.6f * fade, 0f);
            // a fraction of a degree of sway. the whole point is that this statue
            // watches over the glade, and statues do not dance.
            statue.localRotation = Quaternion.Euler(
                Mathf.Sin(t * 0.9f) * 0.8f * k,
                0f,
                Mathf.Sin(t * 1.3f) * 1.1f * k);

            // The arms open in the opposite order to the gold pose.
            foreach (Arm a in arms)
            {
                // Because of (1 - Open), the end arms (Open = 1) start at 0.6 s and the
                // near-centre arms at about 1.35 s, each over 0.45 s.
                float open = Fx.Smooth((t - 0.6f - (1f - a.Open) * 0.75f) / 0.45f) * (1f - fade);
                a.Pulse = Mathf.Max(0f, a.Pulse - Time.deltaTime * 5f);
                a.T.localScale = Vector3.one * Mathf.Max(0.001f, open * (1f + 0.22f * a.Pulse));
            }

            // A gentler flicker, between 0.6 and 1.0 of k.
            float alive = k * (0.8f + 0.2f * Mathf.Sin(t * 2.2f));
            foreach (LineRenderer h in halos)
            {
                // The halos use the wood glow colour at half the alpha of the gold pose.
                Fx.SetLine(h, HashiramaWood.Glow, 0.5f * alive, h.widthMultiplier);
            }
            if (glow != null)
            {
                // The light peaks at 3.5, compared with 6 for gold.
                glow.intensity = 3.5f * alive;
            }

            if (motes == null)
            {
                return;
            }
            // During growth (t < 1.6) or once fade rises above zero, four debris particles spawn
            // each frame. At rest, one leaf spawns on about 60% of frames.
            if (grow < 1 || fade > 0)
            {
                // the roots tearing out of the ground as she rises
                for (int i = 0; i < 4; i++)
                {
                    // Height is clamped to at least 3, so height × 0.4 is at least 1.2 and the
                    // distance range of 0.6 to 1.2 or more never inverts.
                    Vector2 c = Random.insideUnitCircle.normalized * Random.Range(0.6f, height * 0.4f);
                    Vector3 world = floorAt + new Vector3(c.x, 0.1f, c.y);
                    // The velocity points away from the centre along the spawn direction, plus an
                    // upward kick of 1.5 to 4.
                    Vector3 outward = new Vector3(c.x, 0f, c.y).normalized * Random.Range(0.5f, 2f);
                    Fx.Emit(motes, world, outward + Vector3.up * Random.Range(1.5f, 4f),
                        Random.Range(0.1f, 0.28f), Random.Range(0.5f, 1f),
                        Random.value < 0.6f ? Fx.YamatoDirt : Fx.YamatoChip);
                }
            }
            else if (k > 0.05f && Random.value < 0.6f)
            {
                // leaves drifting down out of her canopy
                Vector2 c = Random.insideUnitCircle * height * 0.5f;
                // Leaves fall from between 40% and 90% of the height, half a unit behind the root,
                // in root space.
                Vector3 world = transform.TransformPoint(new Vector3(c.x, Random.Range(height * 0.4f, height * 0.9f), c.y * 0.5f - 0.5f));
                Fx.Emit(motes, world, Vector3.down * Random.Range(0.3f, 0.8f) + Random.insideUnitSphere * 0.4f,
                    Random.Range(0.08f, 0.16f), Random.Range(1.5f, 2.5f),
                    Random.value < 0.75f ? Fx.YamatoLeafGreen : Fx.YamatoChip);
            }
        }

        // overshoots past 1 then settles, so the coming-to-life reads as growth
        // and not just a slide.
        private static float BackOut(float k)
        {
            // Clamping keeps o between -1 and 0.
            k = Mathf.Clamp01(k);
            float o = k - 1f;
            // The result is 0 at k = 0 (1 - 2.4 + 1.4) and 1 at k = 1, peaking near 1.07 at k ≈
            // 0.61.
            return 1f + 2.4f * o * o * o + 1.4f * o * o;
        }

        private void OnDestroy()
        {
            // Each static is cleared only if it still points here, so an older instance dying does
            // not wipe a newer one.
            if (current == this)
            {
                current = null;
            }
            if (currentWood == this)
            {
                currentWood = null;
            }
        }
    }
}
