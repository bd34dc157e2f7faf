/*
 * Three paper effects each move their parts every frame from their own elapsed time.
 * KonanShurikenFx launches a batch of stars along curved paths with staggered start times. Once
 * travel time has passed it fires timed cuts at the target, and it destroys itself at a
 * precomputed end time. KonanWingsFx builds layered wing sheets on a MountFx base, grows them in
 * order while forming, flaps them from the rider's velocity and sheds scraps through a fractional
 * budget; a static list lets round start or end fold every live pair. KonanCloudFx keeps one cloud
 * per pawn in a static dictionary: leaves burst from limb points into an orbit, trail the pawn,
 * then gather back and shrink before the object destroys itself.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using FMODUnity;
using Mirror;
using TMPro;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Perfect Slicing: the burst of marks sweeps across the target one after another instead of
    // landing all at once.
    internal class KonanShurikenFx : MonoBehaviour
    {
        /// <summary>
        /// One flying star: its transform, the three points of its quadratic Bézier path, its spin
        /// axis and rate, and when it launched and landed.
        /// </summary>
        private class Star
        {
            public Transform T;
            /// <summary>
            /// Ctrl is the Bézier control point that bends the path sideways; Axis is the normal
            /// the flat star spins about.
            /// </summary>
            public Vector3 From, Ctrl, To, Axis;
            /// <summary>
            /// Start is the launch delay in seconds after Init; Spin is in degrees per second and
            /// its sign sets the spin direction.
            /// </summary>
            public float Start, Spin;
            public bool Landed;
            public float LandedAt;
        }

        private readonly List<Star> stars = new List<Star>();
        private readonly List<Material> mats = new List<Material>();
        private ParticleSystem scraps;
        /// <summary>
        /// to is the target point shared by every cut; dir is the unit flight direction, also used
        /// to push scraps backward.
        /// </summary>
        private Vector3 to, dir;
        private float travel;
        private float gap;
        private float end;
        /// <summary>
        /// Seconds since the component started updating; every stage of the effect is timed from
        /// this.
        /// </summary>
        private float t;
        private int cuts;
        /// <summary>
        /// How many cuts have already fired; cut n fires once t reaches travel + n * gap.
        /// </summary>
        private int cutsShown;
        private EventReference impact;

        /// <summary>
        /// Must run before the first Update, since Update divides by travel and reads the stars and
        /// timings set here.
        /// </summary>
        public void Init(Vector3 from, Vector3 to, float travel, int cuts, float gap, EventReference impact)
        {
            this.to = to;
            // Flooring travel at 0.05 s keeps the division in Update finite and makes every star
            // take at least that long.
            this.travel = Mathf.Max(0.05f, travel);
            this.cuts = Mathf.Max(1, cuts);
            this.gap = gap;
            this.impact = impact;
            // If from and to almost coincide there is no usable direction, so the flight falls
            // back to world forward.
            dir = (to - from).sqrMagnitude > 1e-4f ? (to - from).normalized : Vector3.forward;
            Vector3 right = Vector3.Cross(Vector3.up, dir);
            // When dir is nearly vertical, the cross product with up collapses to zero, so a fixed
            // right vector is used instead.
            if (right.sqrMagnitude < 1e-3f) right = Vector3.right;
            right.Normalize();
            // right, side and dir form an orthonormal frame used to scatter start points, end
            // points and control points.
            Vector3 side = Vector3.Cross(dir, right).normalized;

            Material paper = Fx.Solid(KonanPaper.Sheet, 0.3f, false);
            Material edge = Fx.Solid(KonanPaper.Edge, 0.55f, false);
            mats.Add(paper);
            mats.Add(edge);
            // The materials are kept in mats so OnDestroy can destroy them with the effect.
            scraps = KonanPaper.Scraps(transform, "scraps", 160, 0.15f, 0.6f);

            // The star count comes from config, clamped to 1..30.
            int count = Mathf.Clamp(Cfg.KonanShurikenStars.Value, 1, 30);
            // span is the launch window. Example: cuts 3, gap 0.1 gives span 0.26, and five stars
            // start at 0, 0.065, 0.13, 0.195 and 0.26 s.
            float span = (this.cuts - 1) * gap + 0.06f;
            float spread = Vector3.Distance(from, to);
            // Sideways bend scales with distance and is capped: a 10 m throw allows control
            // offsets up to 0.8 m, and throws of 15 m or more allow 1.2 m.
            float side2 = Mathf.Min(1.2f, spread * 0.08f);

            for (int i = 0; i < count; i++)
            {
                Star s = new Star
                {
                    T = BuildStar(paper, edge),
                    Start = count == 1 ? 0f : i * span / (count - 1),
                    From = from + right * UnityEngine.Random.Range(-0.08f, 0.08f) + side * UnityEngine.Random.Range(-0.06f, 0.06f),
                    To = to + right * UnityEngine.Random.Range(-0.35f, 0.35f) + side * UnityEngine.Random.Range(-0.3f, 0.3f) - dir * 0.04f,
                    Axis = (Quaternion.AngleAxis(UnityEngine.Random.Range(-40f, 40f), dir) * side).normalized,
                    Spin = UnityEngine.Random.Range(1400f, 2200f) * (UnityEngine.Random.value < 0.5f ? -1f : 1f),
                };
                // The control point sits at the path's midpoint, pushed sideways by up to side2 so
                // each star arcs differently.
                s.Ctrl = (s.From + s.To) * 0.5f + right * UnityEngine.Random.Range(-side2, side2) + side * UnityEngine.Random.Range(-side2 * 0.4f, side2);
                s.T.position = s.From;
                // Stars stay hidden until their start time; Update activates them.
                s.T.gameObject.SetActive(false);
                stars.Add(s);
            }

            // Lifetime covers the last launch plus travel, plus 0.9 s for the landing shrink and
            // the cut effects. Example: travel 0.4, span 0.26 gives 1.56 s.
            end = this.travel + span + 0.9f;
        }

        private Transform BuildStar(Material paper, Material edge)
        {
            // The star is built flat in its local XZ plane, so local up is its face normal; Update
            // aligns that normal with the spin axis.
            GameObject o = new GameObject("star");
            Transform star = o.transform;
            star.SetParent(transform, false);
            for (int z = 0; z < 2; z++)
            {
                // Two arms at yaw 45 and 135 degrees form the cross of the star.
                float yaw = z * 90f + 45f;
                // the long edges of the star
                Fx.Part(star, PrimitiveType.Cube, Vector3.zero, new Vector3(0.05f, 0.012f, 0.3f), new Vector3(0f, yaw, 0f), paper);
                // The edge bar is slightly wider and longer and sits just below the paper bar, so
                // it shows as a rim around it.
                Fx.Part(star, PrimitiveType.Cube, new Vector3(0f, -0.004f, 0f), new Vector3(0.068f, 0.008f, 0.32f), new Vector3(0f, yaw, 0f), edge);
            }
            // A small square cap covers the point where the two arms cross.
            Fx.Part(star, PrimitiveType.Cube, new Vector3(0f, 0.004f, 0f), new Vector3(0.07f, 0.014f, 0.07f), Vector3.zero, paper);
            return star;
        }

        private void Update()
        {
            t += Time.deltaTime;
            for (int i = 0; i < stars.Count; i++)
            {
                Star s = stars[i];
                // Skips stars whose transform has already been destroyed.
                if (s.T == null) continue;
                // u is the fraction of this star's flight completed; negative means its start time
                // has not come yet, so it stays hidden.
                float u = (t - s.Start) / travel;
                if (u < 0f) continue;

                if (!s.Landed)
                {
                    if (!s.T.gameObject.activeSelf) s.T.gameObject.SetActive(true);
                    if (u >= 1f)
                    {
                        // On landing the star snaps exactly to To and records the time, so the
                        // shrink in the else branch is timed from here.
                        s.Landed = true;
                        s.LandedAt = t;
                        s.T.position = s.To;
                        continue;
                    }
                    float inv = 1f - u;
                    // Quadratic Bézier: (1-u)^2 From + 2(1-u)u Ctrl + u^2 To, passing through From
                    // at u 0 and To at u 1.
                    Vector3 p = inv * inv * s.From + 2f * inv * u * s.Ctrl + u * u * s.To;
                    s.T.position = p;
                    // FromToRotation tilts the star's face normal onto Axis, then AngleAxis spins
                    // it about that axis by Spin * t degrees.
                    s.T.rotation = Quaternion.AngleAxis(s.Spin * t, s.Axis) * Quaternion.FromToRotation(Vector3.up, s.Axis);
                    // About one frame in five leaves a scrap drifting backward along the flight.
                    if (UnityEngine.Random.value < 0.2f)
                        KonanPaper.Emit(scraps, p, -dir * 0.6f + UnityEngine.Random.insideUnitSphere * 0.3f,
                            0.05f, 0.4f, KonanPaper.Sheet);
                }
                else
                {
                    float a = t - s.LandedAt;
                    // k stays 1 for 0.3 s after landing, then falls linearly to 0 at 0.6 s; at
                    // 0.45 s, for example, k is 0.5.
                    float k = Mathf.Clamp01(1f - (a - 0.3f) / 0.3f);
                    // The floor of 0.001 keeps the scale from reaching zero.
                    s.T.localScale = Vector3.one * Mathf.Max(0.001f, k);
                    // Hiding at 0.65 s comes just after the scale has bottomed out.
                    if (a > 0.65f && s.T.gameObject.activeSelf) s.T.gameObject.SetActive(false);
                }
            }

            // A while loop lets one long frame fire every cut that is due; if gap is zero or less,
            // all cuts fire in the same frame.
            while (cutsShown < cuts && t >= travel + cutsShown * gap)
            {
                Camera cam = Camera.main;
                // Slashes face away from the main camera when there is one, otherwise along the
                // flight direction.
                Vector3 facing = cam != null ? to - cam.transform.position : dir;
                Fx.Slash(to, facing, KonanPaper.Sheet, KonanPaper.Edge, UnityEngine.Random.Range(0.55f, 0.8f), 1, 2);
                for (int z = 0; z < 9; z++)
                    KonanPaper.Emit(scraps, to + UnityEngine.Random.insideUnitSphere * 0.25f,
                        UnityEngine.Random.insideUnitSphere * 2.5f + Vector3.up,
                        UnityEngine.Random.Range(0.06f, 0.12f), UnityEngine.Random.Range(0.6f, 1.1f),
                        UnityEngine.Random.value < 0.8f ? KonanPaper.Sheet : KonanPaper.Edge);
                // Sound plays only on the first and last cut; with a single cut both tests hit the
                // same cut, so it plays once.
                if (cutsShown == 0 || cutsShown == cuts - 1) Fx.PlaySound(impact, to);
                cutsShown++;
            }

            if (t >= end) Destroy(gameObject);
        }

        private void OnDestroy()
        {
            // Destroys the materials created in Init along with the effect.
            foreach (Material m in mats)
                if (m != null) Destroy(m);
        }
    }

    // Paper Wings (Ultimate): a pair of wings out of the back that shed paper behind the flier.
    internal class KonanWingsFx : MountFx
    {
        /// <summary>
        /// Also used as the forming duration, the scrap system's last argument, an extra flap
        /// frequency and the spread of shed scraps.
        /// </summary>
        public const float GrowTime = 0.8f;

        /// <summary>
        /// Every wing effect that has run Build and not yet been destroyed, so EndAll can reach
        /// them all.
        /// </summary>
        private static readonly List<KonanWingsFx> Live = new List<KonanWingsFx>();

        private readonly Transform[] pivots = new Transform[2];
        private readonly List<Sheet> sheets = new List<Sheet>();
        private Transform rig;
        private ParticleSystem scraps;
        private float flap;
        /// <summary>
        /// Fractional count of scraps still owed; Shed emits one per whole unit and keeps the
        /// remainder.
        /// </summary>
        private float shedBudget;
        /// <summary>
        /// Starts at -1 so the first SetSpread call never matches it and always applies.
        /// </summary>
        private float spread = -1f;
        /// <summary>
        /// Rig position from the last Attach, held while vanishing after the rider is gone.
        /// </summary>
        private Vector3 lastAnchor;
        /// <summary>
        /// Static, so the round handlers are subscribed once for the process however many wings are
        /// built.
        /// </summary>
        private static bool hooked;

        private class Sheet
        {
            public Transform T;
            public float Order;
        }

        protected override float FormTime { get { return GrowTime; } }
        protected override float VanishTime { get { return 0.9f; } }
        protected override float MaxBank { get { return 14f; } }
        protected override float MaxPitch { get { return 8f; } }

        // Ends the wings on this pawn, if it has them.
        public static void Fold(Pawn pawn)
        {
            // For is looked up from the MountFx base; only a KonanWingsFx result is ended.
            if (pawn == null) return;
            if (For(pawn) is KonanWingsFx fx) fx.End();
        }

        private static void Hook()
        {
            if (hooked) return;
            hooked = true;
            RoundEvents.Started += EndAll;
            RoundEvents.Ended += EndAll;
        }

        private static void EndAll()
        {
            // Iterates a snapshot so removals from Live while ending do not disturb the loop.
            KonanWingsFx[] all = Live.ToArray();
            for (int i = 0; i < all.Length; i++)
                if (all[i] != null) all[i].End();
        }

        protected override void Build(Transform root)
        {
            // Hook runs on every Build but subscribes only the first time.
            Hook();
            Live.Add(this);

            Material paper = Mat(KonanPaper.Sheet, 0.14f);
            Material shade = Mat(KonanPaper.Shade, 0.1f);
            Material edge = Mat(KonanPaper.Edge, 0.35f);

            rig = new GameObject("wings").transform;
            rig.SetParent(root, false);
            // The scrap system is parented to this component's transform, not to rig, so it stays
            // active when rig is hidden in first person.
            scraps = KonanPaper.Scraps(transform, "scraps", 200, 0.12f, GrowTime);

            // Seven feathers of three layers on each side give 42 sheets in all.
            const int feathers = 7;
            for (int side = 0; side < 2; side++)
            {
                float s = side == 0 ? -1f : 1f;
                Transform wing = new GameObject(side == 0 ? "left" : "right").transform;
                wing.SetParent(rig, false);
                // Each side pivot sits 0.09 out from the centre; Flap rotates these two
                // transforms.
                wing.localPosition = new Vector3(s * 0.09f, 0f, 0f);
                pivots[side] = wing;

                for (int f = 0; f < feathers; f++)
                {
                    // along runs 0..1 from the feather nearest the spine to the wing tip.
                    float along = f / (float)(feathers - 1);
                    Vector3 anchor = new Vector3(
                        s * Mathf.Lerp(0.04f, 1.55f, along),
                        0.08f + Mathf.Sin(along * Mathf.PI * 0.85f) * 0.42f - along * 0.05f,
                        -0.03f - along * 0.1f);

                    // rectangular paper sheets layered in the feather, lengths varying
                    const int layers = 3;
                    for (int l = 0; l < layers; l++)
                    {
                        // Longer layers and outer feathers get longer sheets: the innermost bottom
                        // sheet is 0.22 long, the outermost top one 0.22 + 0.34 + 0.49 = 1.05.
                        float len = 0.22f + l * 0.17f + along * (0.25f + l * 0.12f);
                        float wide = 0.17f + l * 0.02f - along * 0.03f;
                        // Outer feathers droop more, from -6 to -38 degrees, mirrored by s, plus a
                        // fixed per-sheet jitter of up to 5 degrees from the sine term.
                        float ease = s * (Mathf.Lerp(-6f, -38f, along) + Mathf.Sin(f * 12.9898f + l * 78.233f) * 5f);

                        GameObject sheetObj = new GameObject("sheet");
                        Transform sheet = sheetObj.transform;
                        sheet.SetParent(wing, false);
                        // each layer steps outward, down and back from the feather's anchor
                        sheet.localPosition = anchor + new Vector3(s * l * 0.03f, -l * 0.1f, -0.025f * l);
                        sheet.localRotation = Quaternion.Euler(0f, 0f, ease);
                        // The top layer always uses paper; the lower layers alternate between
                        // paper and shade by the parity of f + l.
                        Material m = l == layers - 1 || (f + l) % 2 == 0 ? paper : shade;
                        // hangs down from the root
                        Fx.Part(sheet, PrimitiveType.Cube, new Vector3(0f, -len * 0.5f, 0f), new Vector3(wide, len, 0.012f), Vector3.zero, m);
                        // a thin strip at the tip of the top sheet
                        if (l == layers - 1)
                            Fx.Part(sheet, PrimitiveType.Cube, new Vector3(0f, -len - 0.012f, 0f), new Vector3(wide * 0.92f, 0.035f, 0.016f), Vector3.zero, edge);
                        // Order sets when a sheet appears while forming: inner, lower sheets
                        // first. It ranges from 0 to 0.6 + 0.26 = 0.86.
                        sheets.Add(new Sheet { T = sheet, Order = along * 0.6f + l * 0.13f });
                    }
                }
            }
            // All sheets start collapsed until OnForm spreads them.
            SetSpread(0f);
        }

        private void SetSpread(float k)
        {
            // Calls that change the spread by less than 0.001 are skipped, so full-spread frames
            // do not rescale all 42 sheets.
            if (Mathf.Abs(k - spread) < 0.001f) return;
            spread = k;
            foreach (Sheet sh in sheets)
            {
                if (sh.T == null) continue;
                // The argument reaches 1 at k = Order * 0.7 + 0.3. The first sheet (Order 0) gets
                // there at k 0.3, the last (Order 0.86) at about 0.9.
                float local = KonanPaper.Smooth((k - sh.Order * 0.7f) / 0.3f);
                // The floor keeps collapsed sheets at a tiny nonzero scale.
                sh.T.localScale = Vector3.one * Mathf.Max(0.001f, local);
            }
        }

        private void Attach()
        {
            if (Rider == null || rig == null) return;
            float sc = Scale;
            // Prefers the upper chest bone, then the spine, then an estimated position.
            Transform back = Bones.Get(Rider, HumanBodyBones.UpperChest);
            if (back == null) back = Bones.Get(Rider, HumanBodyBones.Spine);
            Vector3 anchor = back != null ? back.position : Bones.Guess(Rider, HumanBodyBones.UpperChest);
            Vector3 fwd = KonanPaper.BodyForward(Rider);
            float speed = new Vector2(Velocity.x, Velocity.z).magnitude;

            // The rig sits 0.14 behind and 0.06 above the back anchor, both scaled by Scale.
            rig.position = anchor - fwd * 0.14f * sc + Vector3.up * 0.06f * sc;
            rig.rotation = Quaternion.LookRotation(fwd, Vector3.up)
                         * Quaternion.Euler(Mathf.Clamp(speed * 1.2f, 0f, 14f), 0f, 0f);
            lastAnchor = rig.position;

            bool fpp = Bones.InFirstPerson(Rider);
            // Hides the wings in first person and toggles only when the state differs.
            if (rig.gameObject.activeSelf == fpp) rig.gameObject.SetActive(!fpp);
        }

        private void Flap(float dt, float open)
        {
            float speed = new Vector2(Velocity.x, Velocity.z).magnitude;
            // k blends from slow to fast flight: 0 at horizontal speed 4 or less, 1 at 11 or more.
            float k = Mathf.Clamp01((speed - 4f) / 7f);
            // Flapping slows from 2.1 to 1.1 Hz as speed rises, and climbing adds up to 0.8 Hz
            // once vertical speed reaches 4.
            float hz = Mathf.Lerp(2.1f, 1.1f, k) + Mathf.Clamp01(Velocity.y / 4f) * GrowTime;
            float amp = Mathf.Lerp(30f, 10f, k);
            // The phase is accumulated, so frequency changes never make the wings jump.
            flap += dt * hz * Mathf.PI * 2f;
            float wave = Mathf.Sin(flap) * amp;
            float sweep = Mathf.Lerp(10f, 32f, k);

            for (int side = 0; side < 2; side++)
            {
                if (pivots[side] == null) continue;
                float s = side == 0 ? -1f : 1f;
                // open 0 folds the wings down at -60 degrees; open 1 gives a flap of 8 degrees
                // plus the wave.
                float pitch = Mathf.Lerp(-60f, 8f + wave, open);
                // Yaw blends from 70 degrees (swept back) to sweep, and s mirrors both angles for
                // the left wing.
                pivots[side].localRotation = Quaternion.Euler(0f, s * Mathf.Lerp(70f, sweep, open), s * pitch);
            }
        }

        private void Shed(float rate, float dt)
        {
            // No shedding, and no budget build-up, while the rig is hidden or inactive.
            if (rig == null || !rig.gameObject.activeInHierarchy) return;
            shedBudget += rate * dt;
            int caught = 0;
            // At most 8 scraps per call. A larger budget carries over to later calls, and a null
            // sheet still uses up its unit.
            while (shedBudget >= 1f && caught++ < 8)
            {
                shedBudget -= 1f;
                if (sheets.Count == 0) break;
                Sheet sh = sheets[UnityEngine.Random.Range(0, sheets.Count)];
                if (sh.T == null) continue;
                // Scraps start at a random sheet, drift against the flier's velocity and fall
                // slightly.
                KonanPaper.Emit(scraps, sh.T.position,
                    -Velocity * 0.15f + UnityEngine.Random.insideUnitSphere * GrowTime + Vector3.down * 0.3f,
                    UnityEngine.Random.Range(0.07f, 0.13f), UnityEngine.Random.Range(1.2f, 2.2f),
                    UnityEngine.Random.value < 0.85f ? KonanPaper.Sheet : KonanPaper.Edge);
            }
        }

        protected override void OnForm(float k)
        {
            float dt = Time.deltaTime;
            // Forming: the spread follows k directly, while the wing opening uses its smoothed
            // value.
            Attach();
            SetSpread(k);
            Flap(dt, KonanPaper.Smooth(k));
            Shed(26f, dt);
        }

        protected override void Animate(float dt)
        {
            Attach();
            SetSpread(1f);
            Flap(dt, 1f);
            float speed = Velocity.magnitude;
            // Shedding in flight rises from 1.5 to 7 per second as total speed goes from 0 to 10.
            Shed(Mathf.Lerp(1.5f, 7f, Mathf.Clamp01(speed / 10f)), dt);
        }

        /// <summary>
        /// Adds 40 units at once, but the per-call cap emits only 8 now; the rest is owed to later
        /// Shed calls.
        /// </summary>
        protected override void OnEnd() { Shed(40f, 1f); }

        protected override void OnVanish(float k, float dt)
        {
            // Once the rider is gone the wings stay where they were last attached.
            if (Rider != null) Attach();
            else if (rig != null) rig.position = lastAnchor;
            // Vanishing runs the spread in reverse, so the sheets that appeared last collapse
            // first.
            SetSpread(1f - k);
            Flap(dt, 1f - KonanPaper.Smooth(k));
            Shed(30f, dt);
        }

        protected override void OnDestroy()
        {
            // Leaves Live before the base teardown, so EndAll no longer reaches it.
            Live.Remove(this);
            base.OnDestroy();
        }
    }

    // Paper Clouds: the form breaks up into dozens of leaves that drift around the robber.
    internal class KonanCloudFx : MonoBehaviour
    {
        /// <summary>
        /// One orbiting leaf: Scale is its unscaled size, Start the limb point it bursts from, and
        /// the floats shape its orbit, bob and spin.
        /// </summary>
        private class Leaf
        {
            public Transform T;
            public Vector3 Scale;
            public Vector3 Start;
            /// <summary>
            /// Radius and Height are offsets from the centre before pawn scale; Speed is in radians
            /// per second, Phase in radians, Tilt in degrees, and Wobble is a bob and rotation
            /// rate.
            /// </summary>
            public float Radius, Height, Speed, Phase, Tilt, Wobble;
        }

        private const float BurstTime = 0.45f;
        private const float ReformTime = 0.55f;
        private const int LeafCount = 48;

        /// <summary>
        /// At most one cloud per pawn; Begin and Reform find a pawn's cloud here.
        /// </summary>
        private static readonly Dictionary<Pawn, KonanCloudFx> Active = new Dictionary<Pawn, KonanCloudFx>();

        private readonly List<Leaf> leaves = new List<Leaf>();
        private readonly List<Material> mats = new List<Material>();
        private Pawn pawn;
        private ParticleSystem scraps;
        /// <summary>
        /// Time t at which reforming began; -1 means the cloud is still drifting.
        /// </summary>
        private float reformAt = -1f;
        /// <summary>
        /// Drift time limit in seconds; Update starts reforming on its own 5 s after it.
        /// </summary>
        private float max;
        private float t;
        private float budget;
        private float nextName;
        /// <summary>
        /// Set only when this cloud hid the name itself, so OnDestroy restores only what it
        /// changed.
        /// </summary>
        private bool nameHidden;
        private Vector3 lastCenter;
        private Vector3 vel;

        // The bound channel is about to end: break up into the clouds.
        public static void Begin(Pawn pawn, float maxSeconds)
        {
            // Nothing is created without a pawn or while Fx.LineMaterial is missing.
            if (pawn == null || Fx.LineMaterial == null) return;
            if (Active.TryGetValue(pawn, out KonanCloudFx have) && have != null)
            {
                if (have.reformAt < 0f)
                {
                    // A drifting cloud is extended instead of replaced. Example: t 2, max 3, a new
                    // 4 s call raises max to 6.
                    have.max = Mathf.Max(have.max, have.t + maxSeconds);
                    return;
                }
                // A cloud already reforming is destroyed and replaced; its deferred OnDestroy will
                // find the new cloud in Active and leave that entry alone.
                Destroy(have.gameObject);
            }
            KonanCloudFx fx = new GameObject("MOD_KonanCloud").AddComponent<KonanCloudFx>();
            fx.Init(pawn, maxSeconds);
            Active[pawn] = fx;
        }

        // The hit, the death, or the round: bring the robber back together.
        public static void Reform(Pawn pawn, Vector3 at)
        {
            // StartReform only starts the reform once, so repeated calls are harmless.
            if (pawn != null && Active.TryGetValue(pawn, out KonanCloudFx fx) && fx != null)
            {
                fx.StartReform();
                return;
            }
            // Nothing to gather back up - still give the hit a shape.
            KonanPaper.Flurry(at + Vector3.up, 30, 2.5f);
        }

        private float Scale
        {
            // The pawn's world height scale, clamped to 0.2..3, sizes leaves, orbits and scatter.
            get { return pawn != null ? Mathf.Clamp(pawn.transform.lossyScale.y, 0.2f, 3f) : 1f; }
        }

        private Vector3 Center
        {
            // Reads pawn directly, so it must only be used while pawn is set.
            get { return pawn.transform.position + Vector3.up * 1f * Scale; }
        }

        // The point a leaf settles on when the cloud reforms - a spot on a limb
        private Vector3 BodyPoint(int i)
        {
            // The leaf index picks a limb group, then steps through that group's bones;
            // Bones.Limbs and each group must be non-empty.
            HumanBodyBones[][] groups = Bones.Limbs;
            HumanBodyBones[] g = groups[i % groups.Length];
            // Example with 4 groups: leaf 5 takes group 1 and bone index 1, leaf 9 takes group 1
            // and bone index 2, both wrapped to the group's length.
            HumanBodyBones bone = g[(i / groups.Length) % g.Length];
            // The small offset comes from fixed sines of the index, so a leaf returns to the same
            // spot it burst from.
            return Bones.Position(pawn, bone)
                 + new Vector3(Mathf.Sin(i * 1.7f), Mathf.Cos(i * 2.3f), Mathf.Sin(i * 3.1f)) * 0.06f * Scale;
        }

        private void Init(Pawn pawn, float maxSeconds)
        {
            this.pawn = pawn;
            // max is floored at 0.5 s.
            max = Mathf.Max(0.5f, maxSeconds);

            Material paper = Fx.Solid(KonanPaper.Sheet, 0.18f, false);
            Material shade = Fx.Solid(KonanPaper.Shade, 0.12f, false);
            Material edge = Fx.Solid(KonanPaper.Edge, 0.4f, false);
            mats.Add(paper);
            mats.Add(shade);
            mats.Add(edge);
            scraps = KonanPaper.Scraps(transform, "scraps", 300, 0.05f, 1f);

            float sc = Scale;
            Vector3 center = Center;
            lastCenter = center;

            for (int i = 0; i < LeafCount; i++)
            {
                // Every seventh leaf uses the edge color; the rest alternate between paper and
                // shade.
                Material m = i % 7 == 0 ? edge : (i % 2 == 0 ? paper : shade);
                Vector3 leafScale = new Vector3(UnityEngine.Random.Range(0.12f, 0.2f), UnityEngine.Random.Range(0.16f, 0.26f), 0.01f);
                Leaf lf = new Leaf
                {
                    T = Fx.Part(transform, PrimitiveType.Cube, Vector3.zero, leafScale * sc, Vector3.zero, m).transform,
                    Scale = leafScale,
                    Radius = UnityEngine.Random.Range(0.25f, 0.95f),
                    Height = UnityEngine.Random.Range(-0.85f, 0.95f),
                    Speed = UnityEngine.Random.Range(2.2f, 4.6f) * (UnityEngine.Random.value < 0.85f ? 1f : -1f),
                    Phase = UnityEngine.Random.Range(0f, Mathf.PI * 2f),
                    Tilt = UnityEngine.Random.Range(-35f, 35f),
                    Wobble = UnityEngine.Random.Range(2f, 5f),
                    Start = BodyPoint(i)
                };
                // Leaves start on the body and fly outward during the burst.
                lf.T.position = lf.Start;
                leaves.Add(lf);
            }

            // A burst of 60 scraps and a shake mark the break-up.
            for (int i = 0; i < 60; i++)
                KonanPaper.Emit(scraps, center + UnityEngine.Random.insideUnitSphere * 0.5f * sc, UnityEngine.Random.insideUnitSphere * 3f,
                    UnityEngine.Random.Range(0.06f, 0.12f), UnityEngine.Random.Range(0.8f, 1.6f), KonanPaper.Sheet);
            Fx.Shake(center, 6f, 0.15f);
        }

        private void StartReform()
        {
            // Only the first call counts, so the reform clock is never restarted.
            if (reformAt >= 0f) return;
            reformAt = t;
        }

        private static float Ease(float k)
        {
            k = Mathf.Clamp01(k);
            // Quadratic ease-out: fast start, gentle finish; 0.5 maps to 0.75.
            return 1f - (1f - k) * (1f - k);
        }

        private void Update()
        {
            // Unity's null check also catches a destroyed pawn; the cloud goes with it.
            if (pawn == null)
            {
                Destroy(gameObject);
                return;
            }
            float dt = Time.deltaTime;
            t += dt;

            float sc = Scale;
            Vector3 center = Center;
            // Raw centre velocity from frame movement; dt is floored to avoid dividing by zero.
            Vector3 raw = (center - lastCenter) / Mathf.Max(dt, 1e-4f);
            lastCenter = center;
            // Above 30 m/s (squared 900) the move is treated as a jump, not motion.
            if (raw.sqrMagnitude > 900f) raw = Vector3.zero; // teleport, let go of it this frame
            // Exponential smoothing: at 60 fps about 8% of the gap is closed per frame,
            // independent of frame rate.
            vel = Vector3.Lerp(vel, raw, 1f - Mathf.Exp(-dt * 5f));

            bool reforming = reformAt >= 0f;
            float reformK = reforming ? Mathf.Clamp01((t - reformAt) / ReformTime) : 0f;
            float burstK = Mathf.Clamp01(t / BurstTime);

            // the leaves are left behind as the robber keeps moving
            Vector3 trail = -vel * 0.07f;

            for (int i = 0; i < leaves.Count; i++)
            {
                Leaf lf = leaves[i];
                if (lf.T == null) continue;

                float a = lf.Phase + t * lf.Speed;
                float r = lf.Radius * sc;
                // Each leaf circles the centre in the horizontal plane, bobs up and down by 0.12 *
                // scale, and is offset by the trail.
                Vector3 drift = center
                    + new Vector3(Mathf.Cos(a) * r, lf.Height * sc + Mathf.Sin(t * lf.Wobble + lf.Phase) * 0.12f * sc, Mathf.Sin(a) * r)
                    + trail * (0.4f + 0.6f * (i % 5) / 4f);

                Vector3 pos = drift;
                // During the first 0.45 s leaves ease from their limb points out to their orbit.
                if (burstK < 1f) pos = Vector3.Lerp(lf.Start, drift, Ease(burstK));
                // While reforming, leaves ease from wherever they are back to the same limb points
                // over 0.55 s.
                if (reforming) pos = Vector3.Lerp(pos, BodyPoint(i), Ease(reformK));

                lf.T.position = pos;
                lf.T.rotation = Quaternion.Euler(lf.Tilt + Mathf.Sin(t * lf.Wobble) * 40f,
                    a * Mathf.Rad2Deg + 90f, Mathf.Cos(t * lf.Wobble * 0.7f) * 50f);

                // The Smooth argument is 0 at reformK 0.55 and 1 at reformK 1, so the shrink is
                // timed against the end of the gather.
                float vis = reforming ? 1f - KonanPaper.Smooth((reformK - ReformTime) / BurstTime) : 1f;
                lf.T.localScale = lf.Scale * sc * Mathf.Max(0.001f, vis);
            }

            // scraps peeling off behind it
            if (!reforming)
            {
                // Scraps per second: 10 at rest plus 3 per unit of smoothed speed, with that extra
                // capped at 40; at most 12 per frame.
                budget += dt * (10f + Mathf.Min(40f, vel.magnitude * 3f));
                int caught = 0;
                while (budget >= 1f && caught++ < 12)
                {
                    budget -= 1f;
                    KonanPaper.Emit(scraps, center + UnityEngine.Random.insideUnitSphere * 0.7f * sc,
                        trail * 4f + UnityEngine.Random.insideUnitSphere * 1.2f,
                        UnityEngine.Random.Range(0.05f, 0.1f), UnityEngine.Random.Range(0.6f, 1.3f),
                        UnityEngine.Random.value < 0.85f ? KonanPaper.Sheet : KonanPaper.Edge);
                }
            }

            if (Time.time >= nextName)
            {
                // Rechecked every half second, since other code may turn the name back on.
                nextName = Time.time + 0.5f;
                HideName();
            }

            // Reforming starts by itself on death or 5 s past the drift limit.
            if (!reforming && (pawn.IsDead || t > max + 5f)) StartReform();
            // Once reformK reaches 1 the cloud is done and removes itself.
            if (reforming && reformK >= 1f) Destroy(gameObject);
        }

        private void HideName()
        {
            // The local player's name is left alone.
            if (pawn == null || pawn.isLocalPlayer) return;
            try
            {
                TMP_Text nameText = pawn.View != null ? pawn.View.PlayerNameText : null;
                // Flags nameHidden only when it actually hid an active name.
                if (nameText != null && nameText.gameObject.activeSelf) { nameText.gameObject.SetActive(false); nameHidden = true; }
            }
            catch (Exception) { }
        }

        private void OnDestroy()
        {
            // Removes the entry only if it still maps to this cloud, so a replacement created by
            // Begin keeps its slot.
            if (pawn != null && Active.TryGetValue(pawn, out KonanCloudFx f) && f == this) Active.Remove(pawn);
            try
            {
                // Shows the name again only if this cloud hid it.
                if (nameHidden && pawn != null && pawn.View != null && pawn.View.PlayerNameText != null)
                    pawn.View.PlayerNameText.gameObject.SetActive(true);
            }
            catch (Exception) { }
            // Destroys the three materials made in Init.
            foreach (Material m in mats)
                if (m != null) Destroy(m);
        }
    }
}
