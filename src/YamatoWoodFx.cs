/*
 * Three visual components run on Unity's MonoBehaviour lifecycle, each tied to a networked object
 * by its uint id. YamatoWoodCloneFx finds a spawned Pawn through NetworkClient.spawned. It swaps
 * the pawn's material for YamatoWood.Coat, hides its name text and follow light, keeps a leafy
 * sprig above its head and raises its model out of the ground, then undoes the material and
 * position when destroyed. YamatoSplinterFx is a short, self-destroying burst of falling bark
 * pieces and particles. YamatoSuppressFx waits for an NPC with the id, builds an animated wooden
 * cage around it and holds it with YamatoFreeze, then crumbles into splinter bursts when the NPC
 * dies or a round starts or ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Emit;
using BepInEx;
using BepInEx.Configuration;
using FMODUnity;
using HarmonyLib;
using Mirror;
using UnityEngine;
using UnityEngine.UI;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// A very high execution order makes this component's Update and LateUpdate run after those of
    /// scripts with a lower order, so the model offset set in LateUpdate comes after them in the
    /// same frame.
    /// </summary>
    [UnityEngine.DefaultExecutionOrder(10000)]
    internal class YamatoWoodCloneFx : MonoBehaviour
    {
        /// <summary>
        /// Network id of the pawn, looked up in NetworkClient.spawned; it is also the key in
        /// Active.
        /// </summary>
        private uint id;
        /// <summary>
        /// Seconds, clamped to 1..600; the component lives at most two seconds longer than this.
        /// </summary>
        private float duration;
        /// <summary>
        /// Seconds the model takes to rise out of the floor; it is at least 0.05, so t / rise never
        /// divides by zero.
        /// </summary>
        private float rise;
        private float t;
        private Pawn pawn;
        /// <summary>
        /// Animator transform that the rise moves; it stays null when missing or when it equals the
        /// pawn root, so the root itself is never moved.
        /// </summary>
        private Transform model;
        /// <summary>
        /// Local position of model before any offset, restored in OnDestroy.
        /// </summary>
        private Vector3 modelStart;
        private bool applied;
        /// <summary>
        /// True once the pawn was found; from then on a missing pawn ends the effect at once
        /// instead of after the three-second grace.
        /// </summary>
        private bool sawPawn;
        /// <summary>
        /// Set once the coat override was applied, so OnDestroy reverts only what this component
        /// set.
        /// </summary>
        private bool coated;
        /// <summary>
        /// Time.time at which Dress next runs; starting at 0 lets the first frame with a pawn dress
        /// it at once.
        /// </summary>
        private float nextDress;
        private Transform sprig;
        private ParticleSystem chips;

        /// <summary>
        /// One live effect per pawn id; Init replaces an entry, and only the owning instance
        /// removes it.
        /// </summary>
        private static readonly Dictionary<uint, YamatoWoodCloneFx> Active = new Dictionary<uint, YamatoWoodCloneFx>();

        /// <summary>
        /// Destroys the effect registered for id, if any; its OnDestroy then clears the entry and
        /// undoes the coat and the model offset.
        /// </summary>
        public static void Forget(uint id)
        {
            YamatoWoodCloneFx f;
            if (Active.TryGetValue(id, out f) && f != null)
                UnityEngine.Object.Destroy(f.gameObject);
        }

        /// <summary>
        /// Sets the id and timings and registers this instance; an older effect for the same id is
        /// destroyed first, so only one dresses the pawn.
        /// </summary>
        public void Init(uint id, float duration, float rise)
        {
            this.id = id;
            // Example: a duration of 0.2 becomes 1, and 900 becomes 600.
            this.duration = Mathf.Clamp(duration, 1f, 600f);
            this.rise = Mathf.Max(0.05f, rise);
            YamatoWoodCloneFx old;
            if (Active.TryGetValue(id, out old) && old != null && old != this)
                UnityEngine.Object.Destroy(old.gameObject);
            Active[id] = this;
            // Particles are made only when Fx.LineMaterial exists; otherwise chips stays null and
            // Update skips emission.
            if (Fx.LineMaterial != null)
                chips = Fx.NewParticles(transform, "chips", 120, 0.4f);
        }

        private void Update()
        {
            t += Time.deltaTime;
            // Hard end two seconds after the duration, whether or not the pawn still exists.
            if (t > duration + 2f)
            {
                UnityEngine.Object.Destroy(gameObject);
                return;
            }
            NetworkIdentity nid;
            // The lookup repeats each frame until the pawn has spawned locally.
            if (pawn == null && NetworkClient.spawned.TryGetValue(id, out nid) && nid != null)
                pawn = nid.GetComponent<Pawn>();
            if (pawn == null)
            {
                // An unspawned pawn gets three seconds to appear; once it has been seen, its
                // despawn ends the effect.
                if (sawPawn || t > 3f) UnityEngine.Object.Destroy(gameObject);
                return;
            }
            sawPawn = true;
            if (!applied) Apply();
            // Dress repeats every half second, reapplying the coat and hiding the name and light
            // again if other code restored them.
            if (Time.time >= nextDress)
            {
                nextDress = Time.time + 0.5f;
                Dress();
            }
            // Pawn height scale, clamped to 0.2..3, sizes the sprig and the chip emission.
            float scale = Mathf.Clamp(pawn.transform.lossyScale.y, 0.2f, 3f);
            if (sprig != null)
            {
                // The sprig sits 0.16 times scale above the head bone, follows the pawn's yaw and
                // sways up to 6 degrees about z.
                sprig.position = Bones.Position(pawn, HumanBodyBones.Head) + Vector3.up * 0.16f * scale;
                sprig.rotation = Quaternion.Euler(0f, pawn.transform.eulerAngles.y, Mathf.Sin(t * 2f) * 6f);
                sprig.localScale = Vector3.one * scale;
            }
            // A per-frame chance of deltaTime * 1.5 gives about 1.5 chips a second on average at
            // any frame rate.
            if (chips != null && UnityEngine.Random.value < Time.deltaTime * 1.5f)
            {
                Fx.Emit(
                    chips,
                    pawn.transform.position + Vector3.up * UnityEngine.Random.Range(0.3f, 1.6f) * scale + UnityEngine.Random.insideUnitSphere * 0.25f * scale,
                    UnityEngine.Random.insideUnitSphere * 0.3f,
                    UnityEngine.Random.Range(0.04f, 0.08f) * scale,
                    UnityEngine.Random.Range(0.6f, 1f),
                    UnityEngine.Random.value < 0.5f ? Fx.YamatoChip : Fx.YamatoLeafGreen);
            }
        }

        private void LateUpdate()
        {
            // Writing stops once t passes rise + 0.5, when the drop is already zero; a parentless
            // model is skipped because the offset is converted into parent space.
            if (pawn == null || model == null || model.parent == null || t > rise + 0.5f)
                return;
            // Ease-out: p = 0.5 gives eased 0.75, so drop = 1.9 * 1 * 0.25 = 0.475 at scale 1; at
            // p = 1 the drop is 0.
            float p = Mathf.Clamp01(t / rise);
            float eased = 1f - (1f - p) * (1f - p);
            float scale = Mathf.Max(0.2f, pawn.transform.lossyScale.y);
            float drop = 1.9f * scale * (1f - eased);
            // The downward world offset is turned into the parent's local space, so a rotated or
            // scaled parent still moves the model straight down.
            model.localPosition = modelStart + model.parent.InverseTransformVector(Vector3.down * drop);
        }

        private void Apply()
        {
            // Set first, so a throw below does not make Apply run again next frame.
            applied = true;
            try
            {
                // Any exception while reading the view leaves model null; the rise is then
                // skipped, but dressing still runs.
                Transform a = (pawn.View != null) ? pawn.View.AnimatorTransform : null;
                if (a != null && a != pawn.transform)
                {
                    model = a;
                    modelStart = a.localPosition;
                }
            }
            catch (Exception) { model = null; }
            if (Fx.LineMaterial != null)
            {
                // The sprig is parented to this effect object, not the pawn, and Update places it
                // in world space each frame.
                sprig = new GameObject("sprig").transform;
                sprig.SetParent(transform, false);
                Fx.Bone(sprig, Vector3.zero, new Vector3(0.02f, 0.14f, 0f), 0.02f, YamatoWood.Bark);
                Fx.Part(sprig, PrimitiveType.Sphere, new Vector3(0.06f, 0.15f, 0f), new Vector3(0.1f, 0.04f, 0.06f), new Vector3(0f, 0f, -25f), YamatoWood.Leaves);
                Fx.Part(sprig, PrimitiveType.Sphere, new Vector3(-0.04f, 0.13f, 0.02f), new Vector3(0.09f, 0.035f, 0.05f), new Vector3(0f, 30f, 25f), YamatoWood.Leaves);
                Fx.Part(sprig, PrimitiveType.Sphere, new Vector3(0.01f, 0.18f, -0.03f), new Vector3(0.07f, 0.03f, 0.05f), new Vector3(15f, 60f, 0f), YamatoWood.Leaves);
            }
            // Dressing here too makes the coat appear on the same frame the pawn is first found.
            Dress();
        }

        private void Dress()
        {
            try
            {
                if (pawn.PawnMaterial != null && !WearingCoat())
                {
                    // Exceptions here and in the next block are swallowed separately, so a failing
                    // material does not stop the name and light from being hidden.
                    pawn.PawnMaterial.SetOverrideMaterial(YamatoWood.Coat);
                    coated = true;
                }
            }
            catch (Exception) { }
            try
            {
                TMPro.TMP_Text nm = (pawn.View != null) ? pawn.View.PlayerNameText : null;
                if (nm != null && nm.gameObject.activeSelf)
                    nm.gameObject.SetActive(false);
                PawnAIFollower ai = pawn.GetComponent<PawnAIFollower>();
                if (ai != null && ai.followLight != null && ai.followLight.gameObject.activeSelf)
                    ai.followLight.gameObject.SetActive(false);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Returns false until the coat was set once. After that only the first setup with a
        /// renderer is checked; a null setup array, no renderer or an exception all count as still
        /// wearing the coat.
        /// </summary>
        private bool WearingCoat()
        {
            if (!coated)
                return false;
            try
            {
                PawnMaterial.RendererMaterialSetup[] setups = pawn.PawnMaterial.rendererSetups;
                if (setups == null)
                    return true;
                foreach (PawnMaterial.RendererMaterialSetup setup in setups)
                {
                    Renderer r = (setup != null) ? setup.targetRenderer : null;
                    if (r != null)
                        return r.sharedMaterial == YamatoWood.Coat;
                }
            }
            catch (Exception) { }
            return true;
        }

        private void OnDestroy()
        {
            YamatoWoodCloneFx f;
            // The entry is removed only if it still points at this instance, since Init may
            // already have replaced it with a newer effect.
            if (Active.TryGetValue(id, out f) && f == this)
                Active.Remove(id);
            try
            {
                // Both undo steps share one try, so a throw while restoring the position skips the
                // coat revert.
                if (model != null)
                    model.localPosition = modelStart;
                if (coated && pawn != null && pawn.PawnMaterial != null)
                    pawn.PawnMaterial.RevertOverrideMaterial(YamatoWood.Coat);
            }
            catch (Exception) { }
        }
    }

    /// <summary>
    /// Bark cubes fly out, fall, stop on the floor and shrink; the object destroys itself after
    /// Life seconds.
    /// </summary>
    internal class YamatoSplinterFx : MonoBehaviour
    {
        /// <summary>
        /// Total lifetime in seconds; shrinking starts at 1.1.
        /// </summary>
        private const float Life = 1.6f;

        private class Piece
        {
            public Transform T;
            public Vector3 V;
            public Vector3 Spin;
            /// <summary>
            /// Set when the piece reaches the floor; landed pieces stop moving and spinning but
            /// still shrink.
            /// </summary>
            public bool Landed;
        }

        private readonly List<Piece> pieces = new List<Piece>();
        /// <summary>
        /// Height at which pieces land, found once in Init; a falling piece is held at floorY +
        /// 0.03.
        /// </summary>
        private float floorY;
        private float t;

        public void Init(Vector3 at, Vector3 dir, int count, float size)
        {
            transform.position = at;
            floorY = Combat.GroundBelow(at + Vector3.up * 0.3f, null, 5f).y;
            // A near-zero dir falls back to straight up; dir only biases the spray and the
            // particle drift.
            Vector3 d = (dir.sqrMagnitude > 0.0001f) ? dir.normalized : Vector3.up;
            // Example: size 5 becomes 3 and count 60 becomes 40, capping the cubes and particles
            // per burst.
            size = Mathf.Clamp(size, 0.2f, 3f);
            count = Mathf.Clamp(count, 1, 40);
            for (int i = 0; i < count; i++)
            {
                float len = UnityEngine.Random.Range(0.12f, 0.38f) * size;
                GameObject g = Fx.Part(transform, PrimitiveType.Cube, Vector3.zero, new Vector3(0.04f * size, 0.04f * size, len), UnityEngine.Random.insideUnitSphere * 180f, YamatoWood.Bark);
                g.transform.position = at + UnityEngine.Random.insideUnitSphere * 0.25f * size;
                // Launch speed scales with the square root of size, so a size 3 burst flies about
                // 1.73 times as fast as size 1.
                pieces.Add(new Piece
                {
                    T = g.transform,
                    V = (UnityEngine.Random.insideUnitSphere * 2.6f + d * UnityEngine.Random.Range(1.5f, 3.5f) + Vector3.up * UnityEngine.Random.Range(0.5f, 2f)) * Mathf.Sqrt(size),
                    Spin = UnityEngine.Random.insideUnitSphere * 720f
                });
            }
            ParticleSystem ps = Fx.NewParticles(transform, "bits", 80, 0.3f);
            for (int j = 0; j < count; j++)
            {
                Fx.Emit(
                    ps,
                    at + UnityEngine.Random.insideUnitSphere * 0.2f * size,
                    UnityEngine.Random.insideUnitSphere * 2f + d,
                    UnityEngine.Random.Range(0.05f, 0.12f) * size,
                    UnityEngine.Random.Range(0.5f, 1f),
                    UnityEngine.Random.value < 0.6f ? Fx.YamatoChip : Fx.YamatoLeafGreen);
            }
        }

        private void Update()
        {
            float dt = Time.deltaTime;
            t += dt;
            if (t >= Life)
            {
                UnityEngine.Object.Destroy(gameObject);
                return;
            }
            // After 1.1 s each piece shrinks every frame by 1 - dt / 0.5; at 60 fps that is about
            // 0.967 per frame, and the factor never drops below 0.01.
            float fade = (t > 1.1f) ? Mathf.Max(0.01f, 1f - dt / 0.5f) : 1f;
            foreach (Piece p in pieces)
            {
                if (p.T == null)
                    continue;
                if (!p.Landed)
                {
                    // Gravity of 14 units per second squared, applied by hand each frame.
                    p.V += Vector3.down * 14f * dt;
                    Vector3 np = p.T.position + p.V * dt;
                    // Only a piece moving down can land, so one spawned below the floor line can
                    // still rise through it first.
                    if (np.y <= floorY + 0.03f && p.V.y < 0f)
                    {
                        np.y = floorY + 0.03f;
                        p.Landed = true;
                    }
                    p.T.position = np;
                    p.T.Rotate(p.Spin * dt, Space.World);
                }
                if (fade < 1f)
                    p.T.localScale *= fade;
            }
        }
    }

    /// <summary>
    /// Created through Begin and built once the NPC is found alive. Its pieces are animated in one
    /// by one, and the cage crumbles when the NPC dies or when a round starts or ends.
    /// </summary>
    internal class YamatoSuppressFx : MonoBehaviour
    {
        /// <summary>
        /// One cylinder: A and B are its ends in root space, At is its start delay after building,
        /// and Rise makes it slide up from below instead of growing from its middle.
        /// </summary>
        private class Piece
        {
            public Transform T;
            public Vector3 A;
            public Vector3 B;
            public float Thick;
            public float At;
            public bool Rise;
        }

        /// <summary>
        /// At most one cage per NPC id; Begin ignores a second request while the first exists.
        /// </summary>
        private static readonly Dictionary<uint, YamatoSuppressFx> Active = new Dictionary<uint, YamatoSuppressFx>();
        /// <summary>
        /// Makes sure the first Begin subscribes the round event handlers only once.
        /// </summary>
        private static bool listening;

        private uint id;
        private EventReference sound;
        private NpcBehaviour npc;
        private Transform root;
        /// <summary>
        /// Offset from the NPC's transform to its feet at build time, reused so the cage keeps its
        /// base at the feet.
        /// </summary>
        private Vector3 anchor;
        /// <summary>
        /// -1 means not built yet; afterwards it holds the value of t at build time.
        /// </summary>
        private float builtAt = -1f;
        private readonly List<Piece> pieces = new List<Piece>();
        private readonly List<Renderer> parts = new List<Renderer>();
        private float t;
        /// <summary>
        /// Key returned by YamatoFreeze.Add; 0 is treated as no freeze held.
        /// </summary>
        private int freezeKey;
        private bool crumbling;
        private float height;
        private float reach;
        /// <summary>
        /// Set once every piece has reached full size, after which LateUpdate only follows and
        /// culls.
        /// </summary>
        private bool settled;
        private bool partsHidden;
        private ParticleSystem bits;

        /// <summary>
        /// For an id whose cage is alive nothing happens; an entry whose object was destroyed is
        /// replaced.
        /// </summary>
        public static void Begin(uint id, EventReference sound)
        {
            if (!listening)
            {
                listening = true;
                RoundEvents.Started += ClearAll;
                RoundEvents.Ended += ClearAll;
            }
            YamatoSuppressFx f;
            if (Active.TryGetValue(id, out f) && f != null)
                return;
            f = new GameObject("MOD_YamatoSuppress").AddComponent<YamatoSuppressFx>();
            f.id = id;
            f.sound = sound;
            Active[id] = f;
        }

        /// <summary>
        /// Each live cage crumbles and the registry is emptied at once, so the OnDestroy calls that
        /// follow find no entry to remove.
        /// </summary>
        public static void ClearAll()
        {
            foreach (YamatoSuppressFx fx in new List<YamatoSuppressFx>(Active.Values))
            {
                if (fx != null)
                    fx.Crumble();
            }
            Active.Clear();
        }

        private void Update()
        {
            float dt = Time.deltaTime;
            t += dt;
            // While crumbling only time advances; the delayed Destroy ends the object.
            if (crumbling)
                return;
            if (builtAt < 0f)
            {
                if (npc == null)
                    npc = YamatoHelpers.NpcById(id);
                // A missing or dead NPC is retried each frame for three seconds; after that the
                // object gives up without building.
                if (npc != null && !npc.IsKilled)
                {
                    Build();
                    return;
                }
                if (t > 3f)
                    UnityEngine.Object.Destroy(gameObject);
                return;
            }
            // Also covers a destroyed NPC object, which compares equal to null in Unity.
            if (npc == null || npc.IsKilled)
            {
                Crumble();
                return;
            }
        }

        private void LateUpdate()
        {
            if (crumbling || builtAt < 0f || npc == null || root == null)
                return;
            root.position = npc.transform.position + anchor;
            // Culling is centred at the cage's mid height with reach as distance, keeping its
            // hidden state in partsHidden.
            YamatoView.Cull(parts, root.position + Vector3.up * height * 0.5f, reach, ref partsHidden);
            float age = t - builtAt;
            if (settled)
                return;
            // settled is set before the loop, so this last frame still writes every piece at full
            // progress. The last piece starts at 1.55 and finishes at 1.69, inside 2.2.
            if (age > 2.2f)
                settled = true;
            foreach (Piece p in pieces)
            {
                if (p.T == null)
                    continue;
                // Posts take 0.3 s and rails 0.14 s; a piece before its start time stays at zero
                // scale.
                float pr = Mathf.Clamp01((age - p.At) / (p.Rise ? 0.3f : 0.14f));
                if (pr <= 0f)
                {
                    p.T.localScale = Vector3.zero;
                    continue;
                }
                Vector3 a = root.TransformPoint(p.A);
                Vector3 b = root.TransformPoint(p.B);
                if (p.Rise)
                {
                    float ep = 1f - (1f - pr) * (1f - pr);
                    // Example with height 2.25: at pr 0 the post is 2.65 below its place; at pr
                    // 0.5, ep is 0.75 and it is 0.6625 below.
                    float drop = (1f - ep) * (height + 0.4f);
                    Fx.PlaceBone(p.T, a - Vector3.up * drop, b - Vector3.up * drop, p.Thick);
                }
                else
                {
                    Vector3 mid = (a + b) * 0.5f;
                    float ep = 1f - (1f - pr) * (1f - pr);
                    // Rails grow outward from their midpoint and thicken from half to full
                    // thickness with the same ease-out.
                    Fx.PlaceBone(p.T, Vector3.Lerp(mid, a, ep), Vector3.Lerp(mid, b, ep), p.Thick * Mathf.Lerp(0.5f, 1f, ep));
                }
            }
        }

        /// <summary>
        /// Runs once, when the NPC is first found alive: it sets the geometry, spawns every piece
        /// at zero size, throws dirt, plays the sound and freezes the NPC.
        /// </summary>
        private void Build()
        {
            builtAt = t;
            Vector3 feet = YamatoHelpers.Feet(npc);
            anchor = feet - npc.transform.position;
            Vector3 sz = YamatoHelpers.Size(npc.gameObject);
            // Example: a bounds size of (1, 1.8, 0.8) gives radius 0.75, height 2.25, reach 3.15,
            // plank 0.31 and rail 0.1975.
            float radius = Mathf.Clamp(Mathf.Max(sz.x, sz.z) * 0.5f + 0.25f, 0.55f, 3.5f);
            height = Mathf.Clamp(sz.y + 0.45f, 1f, 7.5f);
            reach = radius * 1.2f + height;

            GameObject rg = new GameObject("wood");
            rg.transform.SetParent(transform, false);
            rg.transform.position = feet;
            root = rg.transform;

            float plank = Mathf.Clamp(0.25f + radius * 0.08f, 0.3f, 0.55f);
            float rail = Mathf.Clamp(0.16f + radius * 0.05f, 0.18f, 0.35f);
            // A random yaw shared by the posts, spirals and roof beams.
            float start = UnityEngine.Random.Range(0f, 90f);

            // Four posts, 90 degrees apart and 45 degrees off start, lean inward from 1.05 radius
            // below ground to 0.78 radius just above the top.
            for (int i = 0; i < 4; i++)
            {
                float ang = (start + 45f + i * 90f) * Mathf.Deg2Rad;
                Vector3 n = new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang));
                Add(n * radius * 1.05f - Vector3.up * 0.25f, n * radius * 0.78f + Vector3.up * (height + 0.15f), plank, 0f, true);
            }

            float r = radius * 0.88f;
            // Three rings of eight rails sit at 22, 50 and 78 percent of height, each ring turned
            // a further 22.5 degrees. Rails within a ring start 0.04 s apart, and rings start 0.18
            // s apart.
            float[] hs = new[] { 0.22f, 0.5f, 0.78f };
            for (int ring = 0; ring < hs.Length; ring++)
            {
                float y = hs[ring] * height;
                float roll = ring * 22.5f * Mathf.Deg2Rad;
                for (int k = 0; k < 8; k++)
                {
                    float a = roll + k / 8f * Mathf.PI * 2f;
                    float c = roll + (k + 1) / 8f * Mathf.PI * 2f;
                    Vector3 pa = new Vector3(Mathf.Cos(a) * r, y, Mathf.Sin(a) * r);
                    Vector3 pb = new Vector3(Mathf.Cos(c) * r, y, Mathf.Sin(c) * r);
                    Add(pa, pb, rail, 0.35f + ring * 0.18f + k * 0.04f, false);
                }
            }
            // Two spirals, the second starting half a turn away; each has ten segments that climb
            // from the feet to full height while going 1.2 turns round.
            for (int lean = 0; lean < 2; lean++)
            {
                float yaw = lean * Mathf.PI + start * Mathf.Deg2Rad;
                for (int k = 0; k < 10; k++)
                {
                    float w0 = k / 10f;
                    float w1 = (k + 1) / 10f;
                    float a = yaw + w0 * Mathf.PI * 2.4f;
                    float c = yaw + w1 * Mathf.PI * 2.4f;
                    float rr = radius * 0.95f;
                    Vector3 pa = new Vector3(Mathf.Cos(a) * rr, w0 * height, Mathf.Sin(a) * rr);
                    Vector3 pb = new Vector3(Mathf.Cos(c) * rr, w1 * height, Mathf.Sin(c) * rr);
                    Add(pa, pb, rail * 0.85f, 0.9f + k * 0.05f, false);
                }
            }
            // Two crossing roof beams; the second is turned 90 degrees and lifted by 0.6 rail.
            float roofY = height + 0.1f;
            float diag = start * Mathf.Deg2Rad + Mathf.PI * 0.25f;
            Add(new Vector3(Mathf.Cos(diag) * radius, roofY, Mathf.Sin(diag) * radius), new Vector3(-Mathf.Cos(diag) * radius, roofY, -Mathf.Sin(diag) * radius), rail, 1.45f, false);
            Add(new Vector3(-Mathf.Sin(diag) * radius, roofY + rail * 0.6f, Mathf.Cos(diag) * radius), new Vector3(Mathf.Sin(diag) * radius, roofY + rail * 0.6f, -Mathf.Cos(diag) * radius), rail, 1.55f, false);

            bits = Fx.NewParticles(transform, "bits", 300, 0.3f);
            for (int i = 0; i < 40; i++)
            {
                Vector2 c = UnityEngine.Random.insideUnitCircle * radius * 1.2f;
                Fx.Emit(
                    bits,
                    feet + new Vector3(c.x, 0.1f, c.y),
                    UnityEngine.Random.insideUnitSphere * 1.5f + Vector3.up * UnityEngine.Random.Range(1.5f, 4f),
                    UnityEngine.Random.Range(0.1f, 0.28f),
                    UnityEngine.Random.Range(0.5f, 1.1f),
                    UnityEngine.Random.value < 0.6f ? Fx.YamatoDirt : Fx.YamatoChip);
            }
            Fx.PlayQuiet(sound, feet, 0.85f);
            Fx.Shake(feet, 12f, 0.3f);
            // Stored so that Crumble or OnDestroy can release exactly this freeze.
            freezeKey = YamatoFreeze.Add(npc, 0f);
        }

        /// <summary>
        /// Pieces start at zero scale and are placed only by LateUpdate; the renderer list feeds
        /// culling.
        /// </summary>
        private void Add(Vector3 a, Vector3 b, float thick, float at, bool rise)
        {
            GameObject g = Fx.Part(root, PrimitiveType.Cylinder, Vector3.zero, Vector3.zero, Vector3.zero, YamatoWood.Bark);
            pieces.Add(new Piece { T = g.transform, A = a, B = b, Thick = thick, At = at, Rise = rise });
            parts.Add(g.GetComponent<Renderer>());
        }

        /// <summary>
        /// Later calls return at once. The first call releases the freeze, throws two splinter
        /// bursts from the cage's middle and upper part, removes the cage and destroys this object
        /// a tenth of a second later.
        /// </summary>
        private void Crumble()
        {
            if (crumbling)
                return;
            crumbling = true;
            if (npc != null && freezeKey != 0)
                YamatoFreeze.Remove(npc, freezeKey);
            // Zeroed so that OnDestroy does not release the freeze a second time.
            freezeKey = 0;
            if (root != null)
            {
                Vector3 mid = root.position + Vector3.up * height * 0.5f;
                Fx.YamatoSplinters(mid, Vector3.up, 26, 1.6f);
                Fx.YamatoSplinters(mid + Vector3.up * height * 0.3f, Vector3.up, 14, 1.2f);
                Fx.PlayQuiet(sound, mid, 0.6f);
                UnityEngine.Object.Destroy(root.gameObject);
                root = null;
            }
            UnityEngine.Object.Destroy(gameObject, 0.1f);
        }

        /// <summary>
        /// Releases a freeze only when Crumble has not already done so.
        /// </summary>
        private void OnDestroy()
        {
            YamatoSuppressFx f;
            if (Active.TryGetValue(id, out f) && f == this)
                Active.Remove(id);
            if (npc != null && freezeKey != 0)
                YamatoFreeze.Remove(npc, freezeKey);
        }
    }
}
