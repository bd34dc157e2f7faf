/*
 * Builds procedural jutsu effects out of primitive meshes, particles, lines and lights: a shared
 * palette with lazily cached materials plus a smoke-puff helper, a flying shuriken, and a fire
 * dragon that snakes from a caster's mouth to a target. HiruzenShurikenFx is created through
 * Spawn, which fills its fields and builds its parts before the first Update. Its Update then
 * moves it along an arc until Land runs once, after which timers destroy it. HiruzenFireDragonFx
 * needs Init called straight after AddComponent, because its Update uses the head, jaw and body
 * segments that only Build creates. Each frame it places every part by fraction along PathPoint,
 * and it bursts through Explode when the head reaches the end.
 */
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;

namespace JujutsuWand
{
    //////////////////////////////////////////////////////////////////////
    // small palette + effect helpers shared by the Hiruzen sealing effects
    //////////////////////////////////////////////////////////////////////
    internal static class HiruzenLook
    {
        /// <summary>
        /// Palette colours, all opaque; the cached materials below are built from these, while
        /// Streak is applied directly to the shuriken's trail line.
        /// </summary>
        public static readonly Color Steel = new Color(0.47f, 0.49f, 0.54f, 1f);
        public static readonly Color SteelDark = new Color(0.12f, 0.13f, 0.15f, 1f);
        public static readonly Color Wood = new Color(0.16f, 0.09f, 0.05f, 1f);
        public static readonly Color Iron = new Color(0.58f, 0.56f, 0.5f, 1f);
        public static readonly Color Fur = new Color(0.42f, 0.27f, 0.15f, 1f);
        public static readonly Color FurDark = new Color(0.28f, 0.17f, 0.1f, 1f);
        public static readonly Color Skin = new Color(0.86f, 0.67f, 0.52f, 1f);
        public static readonly Color Eye = new Color(0.05f, 0.04f, 0.03f, 1f);
        public static readonly Color Streak = new Color(0.86f, 0.88f, 0.95f, 1f);

        /// <summary>
        /// Backing fields stay null until the matching property is first read. A material destroyed
        /// elsewhere compares equal to null through Unity's overloaded operator, so the next read
        /// builds a fresh one.
        /// </summary>
        private static Material steel, steelDark, wood, iron, fur, furDark, skin, eye;

        // materials are built once on first use and cached
        public static Material SteelMat => steel != null ? steel : (steel = Shiny(Fx.Solid(Steel, 0.05f), 0.75f));
        /// <summary>
        /// SteelDark is the only material here not passed through Shiny, so it keeps whatever
        /// smoothness Fx.Solid gives it.
        /// </summary>
        public static Material SteelDarkMat => steelDark != null ? steelDark : (steelDark = Fx.Solid(SteelDark));
        public static Material WoodMat => wood != null ? wood : (wood = Shiny(Fx.Solid(Wood, 0f), 0.25f));
        public static Material IronMat => iron != null ? iron : (iron = Shiny(Fx.Solid(Iron, 0.03f), 0.6f));
        public static Material FurMat => fur != null ? fur : (fur = Shiny(Fx.Solid(Fur, 0.02f), 0.05f));
        public static Material FurDarkMat => furDark != null ? furDark : (furDark = Shiny(Fx.Solid(FurDark, 0.02f), 0.05f));
        public static Material SkinMat => skin != null ? skin : (skin = Shiny(Fx.Solid(Skin, 0.03f), 0.2f));
        public static Material EyeMat => eye != null ? eye : (eye = Shiny(Fx.Solid(Eye), 0.85f));

        /// <summary>
        /// Changes the given material in place and returns that same instance, which lets it wrap
        /// Fx.Solid inside the caching expressions above.
        /// </summary>
        private static Material Shiny(Material m, float smoothness)
        {
            Fx.SetSmoothness(m, smoothness);
            return m;
        }

        /// <summary>
        /// Creates a temporary object at the point, emits count smoke particles whose spread, speed
        /// and fourth emit argument all scale with size, and destroys the object after 1.5 s. With
        /// a count of 0 the empty object is still created and removed.
        /// </summary>
        public static void Puff(Vector3 at, float size, int count)
        {
            GameObject go = new GameObject("MOD_HiruzenPuff");
            go.transform.position = at;
            ParticleSystem ps = Fx.NewParticles(go.transform, "smoke", 60, -0.06f);
            ParticleSystem.SizeOverLifetimeModule size_ = ps.sizeOverLifetime;
            // Particle modules are structs that write through to their system, so enabling the
            // local copy takes effect.
            size_.enabled = true;
            // a smoke puff grows as it thins out
            size_.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0f, 0.6f, 1f, 1.5f));
            for (int i = 0; i < count; i++)
            {
                // With size 1, particles start within 0.15 units of the centre and fly outward at
                // 0.5 to 1.8 units per second, each tinted somewhere between the smoke colour and
                // halfway to white.
                Fx.Emit(ps, at + Random.insideUnitSphere * 0.15f * size,
                    Random.onUnitSphere * Random.Range(0.5f, 1.8f) * size,
                    Random.Range(0.25f, 0.5f) * size, Random.Range(0.35f, 0.7f),
                    Color.Lerp(Fx.SmokeColor, Color.white, Random.value * 0.5f));
            }
            Object.Destroy(go, 1.5f);
        }
    }

    // --- tier.2: a shuriken that flies to its target and either sticks, sparks or vanishes in a puff ---
    // four blades on a small plate, spun fast around its own axis while it flies.
    internal class HiruzenShurikenFx : MonoBehaviour
    {
        /// <summary>
        /// from and to bound the flight, dir is its unit direction, time is the flight duration,
        /// and thrown and sticks choose what happens on landing.
        /// </summary>
        private Vector3 from, to, dir;
        private float time, size;
        private bool thrown, sticks;
        private EventReference impact;

        /// <summary>
        /// t counts flight time, and landedAt records Time.time at landing so the timers after
        /// landing can run.
        /// </summary>
        private float t;
        private bool landed;
        private float landedAt;
        private float spinSpeed;
        private Transform spin;
        private LineRenderer trail;
        private ParticleSystem sparks;

        /// <summary>
        /// The only way this effect is created. Time is clamped to at least 0.03 s so t / time in
        /// Update never divides by zero; a time of 0 lands after about two frames.
        /// </summary>
        public static void Spawn(Vector3 from, Vector3 to, float time, float size, bool thrown, bool sticks, EventReference impact)
        {
            GameObject go = new GameObject(thrown ? "MOD_HiruzenShurikenThrow" : "MOD_HiruzenShuriken");
            HiruzenShurikenFx fx = go.AddComponent<HiruzenShurikenFx>();
            fx.from = from; fx.to = to; fx.time = Mathf.Max(0.03f, time); fx.size = size;
            fx.thrown = thrown; fx.sticks = sticks; fx.impact = impact;
            fx.Build();
        }

        private void Build()
        {
            Vector3 v = to - from;
            // A zero-length path falls back to world forward so LookRotation always gets a usable
            // direction.
            dir = v.sqrMagnitude > 0.0001f ? v.normalized : Vector3.forward;
            transform.position = from;
            // Faces along the flight with a random roll of up to 25 degrees either way.
            transform.rotation = Quaternion.LookRotation(dir) * Quaternion.Euler(0f, 0f, Random.Range(-25f, 25f));

            // one spin direction it keeps all the way
            spinSpeed = Random.Range(1500f, 2100f) * (Random.value < 0.5f ? -1f : 1f);

            // Every visible blade and disc hangs under this child, so spinning, shrinking or
            // hiding it leaves the trail and sparks on the root untouched.
            spin = new GameObject("spin").transform;
            spin.SetParent(transform, false);
            Material m = HiruzenLook.SteelMat;

            // a flat plate between four blades: two discs and four bars laid flat
            Fx.Part(spin, PrimitiveType.Cylinder, Vector3.zero, new Vector3(0.10f, 0.012f, 0.10f) * size, Vector3.zero, m);

            // the blades: flat, 90 apart
            for (int i = 0; i < 4; i++)
            {
                // Each arm is turned i * 90 degrees about local Y, and its point sits 0.10 * size
                // out along the arm. Stretching the point 2.6 times along Z draws the
                // 45-degree-turned cube out into a long pointed blade.
                Transform arm = new GameObject("arm").transform;
                arm.SetParent(spin, false);
                arm.localRotation = Quaternion.Euler(0f, i * 90f, 0f);
                Transform point = new GameObject("point").transform;
                point.SetParent(arm, false);
                point.localPosition = new Vector3(0f, 0f, 0.10f * size);
                point.localScale = new Vector3(1f, 1f, 2.6f);
                Fx.Part(point, PrimitiveType.Cube, Vector3.zero, new Vector3(0.07f, 0.012f, 0.07f) * size,
                    new Vector3(0f, 45f, 0f), m);
            }

            // The darker hub is narrower but slightly thicker than the plate (0.016 against
            // 0.012), so it shows on both faces.
            Fx.Part(spin, PrimitiveType.Cylinder, Vector3.zero, new Vector3(0.04f, 0.016f, 0.04f) * size, Vector3.zero, HiruzenLook.SteelDarkMat);

            // the light streak behind it
            trail = Fx.NewLine(transform, "trail");
            // Full width at the shuriken and zero at the far end. The line starts with zero
            // opacity and width until the first Update sizes it.
            trail.widthCurve = AnimationCurve.Linear(0f, 1f, 1f, 0f);
            Fx.SetLine(trail, HiruzenLook.Streak, 0f, 0f);
            // Only a landing that is not thrown emits into this system.
            sparks = Fx.NewParticles(transform, "sparks", 30, 0.9f);
        }

        /// <summary>
        /// In flight, k = t / time clamped to 0..1. The position follows a straight lerp plus a
        /// sine bump that peaks at k = 0.5, with height min(0.3, dist * 0.03). For example, a
        /// 5-unit throw rises 0.15 and a 20-unit throw is capped at 0.3.
        /// </summary>
        private void Update()
        {
            if (!landed)
            {
                t += Time.deltaTime;
                float k = Mathf.Clamp01(t / time);
                float dist = Vector3.Distance(from, to);
                Vector3 p = Vector3.Lerp(from, to, k) + Vector3.up * Mathf.Sin(k * Mathf.PI) * Mathf.Min(0.3f, dist * 0.03f);
                transform.position = p;
                // The angle grows with t, so the blades turn 1500 to 2100 degrees per second in
                // the direction chosen in Build.
                if (spin != null) spin.localRotation = Quaternion.Euler(0f, t * spinSpeed, 0f);
                if (trail != null)
                {
                    trail.SetPosition(0, p);
                    // The streak reaches back along dir by the distance covered so far, capped at
                    // 0.9 units.
                    trail.SetPosition(1, p - dir * Mathf.Min(0.9f, dist * k));
                    Fx.SetLine(trail, HiruzenLook.Streak, 0.45f, 0.05f * size);
                }
                // Land runs on the frame k reaches 1. The return skips the landed branch until the
                // next frame.
                if (k >= 1f) Land();
                return;
            }

            // A sticking shuriken holds for 1.2 s, shrinks to nothing by 1.5 s and is destroyed at
            // 1.6 s. Any other landing, including a thrown one whose spin is hidden, is destroyed
            // after 1.2 s.
            float since = Time.time - landedAt;
            if (sticks && spin != null && spin.gameObject.activeSelf)
            {
                if (since > 1.2f) spin.localScale = Vector3.one * Mathf.Clamp01(1f - (since - 1.2f) / 0.3f);
                if (since > 1.6f) Destroy(gameObject);
            }
            else if (since > 1.2f) Destroy(gameObject);
        }

        private void Land()
        {
            // Setting landed stops the flight branch in Update, so Land runs only once.
            landed = true;
            landedAt = Time.time;
            // Hides the streak by dropping it to zero opacity and width.
            Fx.SetLine(trail, HiruzenLook.Streak, 0f, 0f);
            // A thrown shuriken vanishes in a smoke puff at the target and makes no sparks or
            // sound.
            if (thrown)
            {
                if (spin != null) spin.gameObject.SetActive(false);
                HiruzenLook.Puff(to, 1f, 16);
                return;
            }

            // a few sparks off the metal
            for (int i = 0; i < 6; i++)
            {
                // Six sparks fly from the hit point, with velocity biased against dir so they
                // bounce back off the target.
                Fx.Emit(sparks, to, (Random.onUnitSphere - dir * 0.8f).normalized * Random.Range(1.5f, 4f),
                    Random.Range(0.03f, 0.06f), Random.Range(0.15f, 0.35f),
                    Color.Lerp(new Color(1f, 0.85f, 0.55f), Color.white, Random.value));
            }
            // The impact sound plays on about 35% of metal landings.
            if (Random.value < 0.35f) Fx.PlayQuiet(impact, to, 0.35f);

            if (sticks)
            {
                // Pulled 0.03 back along dir so it rests just before the hit point. The spin is
                // frozen at a random angle because Update no longer rotates it after landing.
                transform.position = to - dir * 0.03f;
                if (spin != null) spin.localRotation = Quaternion.Euler(0f, Random.Range(0f, 90f), 0f);
            }
            else if (spin != null) spin.gameObject.SetActive(false);
        }
    }

    // --- tier.1: the fire dragon ---
    // a blocky head followed by a chain of body segments along a wavy path from the
    // caster's mouth to the target, shedding flames as it goes and bursting at the end.
    internal class HiruzenFireDragonFx : MonoBehaviour
    {
        /// <summary>
        /// caster may be null; Init then uses the passed mouth point and a scale of 1.
        /// </summary>
        private YAPYAP.Pawn caster;
        private Vector3 mouth, end;
        private float travel, len, phase, scale;
        private FMODUnity.EventReference impact;

        private float t;
        private bool exploded;
        private bool firstPerson;
        private Transform head, jaw;
        private readonly List<Transform> body = new List<Transform>();
        private readonly List<float> radii = new List<float>();
        private readonly List<Material> mats = new List<Material>();
        private ParticleSystem flames, embers;
        private Light glow;
        private float emitAcc;

        /// <summary>
        /// Spacing is the path distance between consecutive body segments, so the 18 segments span
        /// 7.56 units behind the head. Build also reuses Spacing as a head dimension.
        /// </summary>
        private const int Segments = 18;
        private const float Spacing = 0.42f;

        /// <summary>
        /// The bone mouth position replaces the passed one only when it lies within 3 units
        /// (squared distance under 9). travel is held to at least 0.1 and len to at least 0.5, so
        /// the divisions by both in Update and PathPoint stay finite.
        /// </summary>
        public void Init(YAPYAP.Pawn caster, Vector3 mouth, Vector3 end, float travel, FMODUnity.EventReference impact)
        {
            this.caster = caster;
            Vector3 tongue = caster != null ? Bones.Mouth(caster) : mouth;
            this.mouth = caster != null && (tongue - mouth).sqrMagnitude < 9f ? tongue : mouth;
            this.end = end;
            this.travel = Mathf.Max(0.1f, travel);
            this.impact = impact;
            len = Mathf.Max(0.5f, Vector3.Distance(this.mouth, end));
            phase = Random.Range(0f, Mathf.PI * 2f);
            scale = caster != null ? Mathf.Clamp(caster.transform.lossyScale.y, 0.5f, 2f) : 1f;
            firstPerson = caster != null && Bones.InFirstPerson(caster);
            Build();
        }

        /// <summary>
        /// Every material made here is recorded so OnDestroy can free it. The shared HiruzenLook
        /// materials are never used or freed by the dragon.
        /// </summary>
        private Material Mat(Color c, float glowAmount) { Material m = Fx.Solid(c, glowAmount); mats.Add(m); return m; }

        private void Build()
        {
            // Every offset and size in the build is multiplied by s, the caster's height scale
            // clamped to 0.5–2.
            float s = scale;
            // all colours come from the same fire gradient, so the dragon reads as one fire
            Material ember = Mat(Fx.FireGlow, 3.0f);
            Material deep = Mat(Fx.FireDeep, 2.2f);
            Material blue = Mat(Fx.FireCore, 4.5f);   // the hottest colour, for teeth, eyes and horns

            // ---- head: a blocky skull with a snout, brow and an opening jaw
            head = new GameObject("head").transform;
            head.SetParent(transform, false);
            Fx.Part(head, PrimitiveType.Cube, Vector3.zero, new Vector3(0.55f, 0.45f, 0.75f) * s, Vector3.zero, ember);
            Fx.Part(head, PrimitiveType.Cube, new Vector3(0f, -0.02f, Spacing) * s, new Vector3(0.36f, 0.24f, 0.55f) * s, Vector3.zero, ember);
            Fx.Part(head, PrimitiveType.Cube, new Vector3(0f, 0.16f, 0.12f) * s, new Vector3(Spacing, 0.14f, 0.36f) * s, new Vector3(-8f, 0f, 0f), deep);
            jaw = new GameObject("jaw").transform;
            jaw.SetParent(head, false);
            jaw.localPosition = new Vector3(0f, -0.12f, 0.12f) * s;
            Fx.Part(jaw, PrimitiveType.Cube, new Vector3(0f, -0.04f, 0.28f) * s, new Vector3(0.3f, 0.12f, 0.5f) * s, Vector3.zero, deep);
            // side takes only -1 and 1, mirroring teeth, eyes, horns and whiskers across the head.
            for (int side = -1; side <= 1; side += 2)
            {
                // teeth in the upper and lower jaw
                for (int i = 0; i < 3; i++)
                {
                    // Three teeth per side run along the snout at z = 0.36, 0.46 and 0.56 times s,
                    // with a matching row on the jaw.
                    JiraiyaMeshes.ConePart(head, new Vector3(side * 0.1f, -0.14f, 0.36f + 0.1f * i) * s, Quaternion.Euler(new Vector3(0f, 45f, 0f)), new Vector3(0.035f, 0.08f, 0.035f) * s, blue);
                    JiraiyaMeshes.ConePart(jaw, new Vector3(side * 0.09f, 0.03f, 0.30f + 0.1f * i) * s, Quaternion.Euler(new Vector3(0f, 45f, 0f)), new Vector3(0.03f, 0.07f, 0.03f) * s, blue);
                }
                Fx.Part(head, PrimitiveType.Cube, new Vector3(side * 0.18f, 0.11f, 0.22f) * s, new Vector3(0.1f, 0.07f, 0.09f) * s, Vector3.zero, blue);
                // horns swept back over the head, and whiskers off the snout
                Fx.Bone(head, new Vector3(side * 0.14f, 0.2f, 0f) * s, new Vector3(side * 0.32f, 0.46f, -0.6f) * s, 0.07f * s, blue);
                Fx.Bone(head, new Vector3(side * 0.20f, 0.10f, -0.1f) * s, new Vector3(side * Spacing, 0.2f, -0.45f) * s, 0.05f * s, blue);
                Fx.Bone(head, new Vector3(side * 0.14f, -0.06f, 0.55f) * s, new Vector3(side * 0.55f, -0.25f, 0.25f) * s, 0.025f * s, blue);
                Fx.Bone(head, new Vector3(side * 0.55f, -0.25f, 0.25f) * s, new Vector3(side * 0.8f, -0.2f, -0.15f) * s, 0.02f * s, blue);
            }

            // crest fins down the back of the head
            for (int i = 0; i < 3; i++)
            {
                JiraiyaMeshes.ConePart(head, new Vector3(0f, 0.24f - 0.03f * i, -0.12f - 0.16f * i) * s, Quaternion.Euler(new Vector3(-35f, 0f, 0f)), new Vector3(0.05f, 0.2f, 0.14f) * s, deep);
            }

            // ---- body: tapering segments, every other one carries a fin of flame
            for (int i = 1; i <= Segments; i++)
            {
                float taper = i / (float)Segments;
                float r = Mathf.Lerp(0.33f, 0.08f, taper) * s;
                Transform seg = new GameObject("seg").transform;
                seg.SetParent(transform, false);
                Fx.Part(seg, PrimitiveType.Cube, Vector3.zero, Vector3.one * r * 2f, Vector3.zero, i % 2 == 0 ? ember : deep);
                if (i % 2 == 1 && i < Segments - 1)
                {
                    JiraiyaMeshes.ConePart(seg, new Vector3(0f, r * 0.9f, 0f), Quaternion.Euler(new Vector3(-30f, 0f, 0f)), new Vector3(0.04f, r * 1.1f, r * 0.9f), blue);
                }
                // Segments start hidden and are shown only once their place on the path lies
                // between the ends.
                seg.gameObject.SetActive(false);
                body.Add(seg);
                radii.Add(r);
            }

            flames = Fx.NewParticles(transform, "flames", 1600, -0.35f);
            ParticleSystem.SizeOverLifetimeModule flameSize = flames.sizeOverLifetime;
            flameSize.enabled = true; // fire thins out as it rises
            flameSize.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0f, 1f, 1f, 0.3f));
            embers = Fx.NewParticles(transform, "embers", 300, 0.5f);
            GameObject li = new GameObject("glow");
            li.transform.SetParent(transform, false);
            // The light follows the head; Update sets its intensity each frame.
            glow = Fx.AddLight(li, new Color(1f, 0.5f, 0.15f), 9f * s);
            // The head stays hidden until the first Update places it.
            head.gameObject.SetActive(false);
        }

        // path: mouth -> end with a wide S, swinging sideways and up/down at different rates,
        // fading to a straight line at both ends
        private Vector3 PathPoint(float k)
        {
            Vector3 d = end - mouth;
            Vector3 axis = d / len;
            Vector3 side = Vector3.Cross(Vector3.up, axis);
            if (side.sqrMagnitude < 0.001f) side = Vector3.right;
            side.Normalize();
            Vector3 up = Vector3.Cross(axis, side).normalized;
            float kk = Mathf.Clamp01(k);
            float env = Mathf.Sin(kk * Mathf.PI);
            float amp = Mathf.Min(0.9f, len * 0.08f) * scale;
            return mouth + d * kk
                + side * (Mathf.Sin(kk * len * 0.9f + phase) * amp * env)
                + up * (Mathf.Sin(kk * len * 0.55f + phase * 0.7f) * amp * 0.5f * env);
        }

        private Vector3 Tangent(float k)
        {
            // Central difference over ±0.01 of path. Past the end both samples clamp to the same
            // point, so the straight mouth-to-end direction is used instead.
            Vector3 a = PathPoint(k - 0.01f), b = PathPoint(k + 0.01f) - a;
            if (b.sqrMagnitude < 1e-6f) b = end - mouth;
            return b.normalized;
        }

        /// <summary>
        /// Used only in first person. It hides any part within 1.1 + radius of the main camera, so
        /// the dragon does not fill the caster's own view.
        /// </summary>
        private bool NearCamera(Vector3 p, float radius)
        {
            if (!firstPerson) return false;
            Camera cam = Camera.main;
            return cam != null && (cam.transform.position - p).sqrMagnitude < (1.1f + radius) * (1.1f + radius);
        }

        private void Update()
        {
            float dt = Time.deltaTime;
            t += dt;
            // head_k goes past 1 after the explosion, which lets the body keep sliding into the
            // target. k_back is the body length as a path fraction; for len 10 it is 0.756.
            float head_k = t / travel;
            float k_back = (Spacing * Segments) / len; // how far the tail is behind the head, as path fraction

            bool still_alive = false;
            if (!exploded)
            {
                Vector3 p = PathPoint(head_k);
                Vector3 dir = Tangent(head_k);
                head.position = p;
                head.rotation = Quaternion.LookRotation(dir, Vector3.up);
                head.gameObject.SetActive(!NearCamera(p, 0.4f * scale));
                // The jaw swings between 10 and 34 degrees open.
                jaw.localRotation = Quaternion.Euler(22f + 12f * Mathf.Sin(t * 11f), 0f, 0f);
                if (glow != null)
                {
                    glow.transform.position = p;
                    glow.intensity = 4.5f + Random.value * 1.5f;
                }
                // Explode sets exploded, so this branch and the explosion run only once.
                if (head_k >= 1f) Explode();
            }
            else if (glow != null) glow.intensity = Mathf.Max(0f, glow.intensity - dt * 12f);

            // body follows the path at a fixed offset, hidden before the start and past the end
            still_alive = false;
            // The accumulator gains 70 per second; whole units are spent this frame and the
            // fraction carries over. For example, at dt 0.016 it gives 1 emit and carries 0.12.
            emitAcc += dt * 70f;
            int emits = Mathf.FloorToInt(emitAcc); emitAcc -= emits;

            for (int i = 0; i < body.Count; i++)
            {
                // Segment i trails the head by (i + 1) * Spacing of path length. It is visible
                // only strictly inside the path, so before it has left the mouth or after it has
                // passed the end it is hidden.
                float k = head_k - (i + 1) * Spacing / len;
                Transform bt = body[i];
                bool shown = k > 0f && k < 1f;
                if (shown)
                {
                    Vector3 p = PathPoint(k);
                    // A segment near the camera is hidden but still moved, so it reappears in
                    // place.
                    shown = !NearCamera(p, radii[i]);
                    bt.position = p;
                    Vector3 dir = Tangent(k);
                    bt.rotation = Quaternion.LookRotation(dir, Vector3.up);
                    // Each segment pulses between 0.80 and 1.04 scale, offset by its index so the
                    // pulse ripples down the body.
                    bt.localScale = Vector3.one * (0.92f + 0.12f * Mathf.Sin(t * 14f + i));
                    // Only every third segment emits (indices 0, 3, 6, 9, 12 and 15), and only
                    // while visible.
                    if (shown && i % 3 == 0 && emits > 0)
                    {
                        Vector3 back = -dir;
                        float r = radii[i];
                        for (int e = 0; e < emits; e++)
                        {
                            float pick = Random.value;
                            Fx.Emit(flames, p + Random.insideUnitSphere * r, back * Random.Range(0.5f, 2f) + Random.insideUnitSphere * 0.8f + Vector3.up * 0.5f,
                                r * Random.Range(1.4f, 2.4f), Random.Range(0.25f, 0.5f),
                                pick < 0.30f ? Fx.FireCore : pick < 0.75f ? Fx.FireGlow : Fx.FireDeep);
                        }
                    }
                }
                if (bt.gameObject.activeSelf != shown) bt.gameObject.SetActive(shown);
                // Segments that have not yet entered the path also count as alive, so the dragon
                // survives until the last segment passes the end.
                if (k < 1f) still_alive = true;
            }

            // head exhaust
            if (!exploded && head.gameObject.activeSelf && emits > 0)
            {
                // Head exhaust streams backward and upward; near the camera the hidden head emits
                // nothing.
                Vector3 back = -head.forward;
                for (int e = 0; e < emits; e++)
                {
                    float pick = Random.value;
                    Fx.Emit(flames, head.position + Random.insideUnitSphere * 0.35f * scale,
                        back * Random.Range(0.5f, 2.0f) + Vector3.up * 0.8f + Random.insideUnitSphere,
                        Random.Range(0.35f, 0.7f) * scale, Random.Range(0.25f, 0.45f),
                        pick < 0.40f ? Fx.FireCore : Fx.FireGlow);
                }
                // breath out of the mouth
                if (Random.value < dt * 30f)
                {
                    Fx.Emit(flames, head.position + head.forward * 0.6f * scale, head.forward * Random.Range(2f, 4f) + Random.insideUnitSphere * 0.5f,
                        Random.Range(0.2f, 0.35f) * scale, Random.Range(0.15f, 0.3f), Fx.FireCore);
                }
                if (Random.value < dt * 25f) Fx.Emit(embers, head.position, Random.insideUnitSphere * 2f + Vector3.up, Random.Range(0.04f, 0.08f), Random.Range(0.4f, 0.8f), Fx.FireCore);
            }

            // The last segment reaches the end when head_k = 1 + k_back, that is at t = travel *
            // (1 + k_back). The dragon is removed 1.2 s after that once the explosion has
            // happened.
            if (exploded && !still_alive && t > travel * (1f + k_back) + 1.2f) Destroy(gameObject);
            // Unconditional removal 6 s after the tail's expected arrival.
            if (t > travel * (1f + k_back) + 6f) Destroy(gameObject); // safety net
        }

        /// <summary>
        /// Hides the head and throws 70 flame particles outward. Each vertical speed is made
        /// positive plus 0.8, so the burst always rises. The light jumps to 9, and Update then
        /// fades it by 12 per second, out in 0.75 s.
        /// </summary>
        private void Explode()
        {
            exploded = true;
            if (head != null) head.gameObject.SetActive(false);
            JogoBurstFx.Spawn(end, 2.2f * scale);
            // the dragon bursts into fire at the target
            for (int i = 0; i < 70; i++)
            {
                Vector3 v = Random.onUnitSphere * Random.Range(2f, 7f) * scale;
                v.y = Mathf.Abs(v.y) + 0.8f;
                float pick = Random.value;
                Fx.Emit(flames, end + Random.insideUnitSphere * 0.4f * scale, v, Random.Range(0.5f, 1.1f) * scale, Random.Range(0.35f, 0.7f),
                    pick < 0.35f ? Fx.FireCore : pick < 0.80f ? Fx.FireGlow : Fx.FireDeep);
            }
            for (int i = 0; i < 30; i++) Fx.Emit(embers, end, Random.onUnitSphere * Random.Range(3f, 8f) + Vector3.up * 2f, Random.Range(0.05f, 0.1f), Random.Range(0.6f, 1.2f), Fx.FireCore);
            if (glow != null) { glow.transform.position = end; glow.intensity = 9f; }
            Fx.PlaySound(impact, end);
            Fx.Shake(end, 14f, 0.35f);
        }

        /// <summary>
        /// Frees only the materials Build made through Mat.
        /// </summary>
        private void OnDestroy() { foreach (Material m in mats) if (m != null) Destroy(m); }
    }
}
