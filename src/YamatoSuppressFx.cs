/*
 * Cages an NPC, found by its id, in animated timber. Begin registers one instance per id in a
 * static map and, the first time only, hooks round start and end to ClearAll. Update waits up to 3
 * seconds for a living NPC, then Build lays out fifty cylinder pieces with staggered start times
 * and freezes the NPC. LateUpdate keeps the cage at the NPC's feet and grows each piece into place
 * until it settles. When the NPC dies or disappears, or a round starts or ends, Crumble releases
 * the freeze, throws splinters and removes the object.
 */
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;
using URandom = UnityEngine.Random;

namespace JujutsuWand
{
    /// <summary>A cage of timber that grows up around an NPC and holds it still. It crumbles into splinters when the NPC dies or when a round starts or ends.</summary>
    internal class YamatoSuppressFx : MonoBehaviour
    {
        /// <summary>
        /// A and B are the ends in root space. At is the cage age in seconds when the piece starts
        /// growing. Rise marks pieces that slide up from below; the others extend out from their
        /// midpoint.
        /// </summary>
        private class Piece { public Transform T; public Vector3 A; public Vector3 B; public float Thick; public float At; public bool Rise; }
        private static readonly Dictionary<uint, YamatoSuppressFx> Active = new Dictionary<uint, YamatoSuppressFx>();
        /// <summary>
        /// Static, so the round events are subscribed once for all cages.
        /// </summary>
        private static bool listening;

        private uint id;
        private EventReference sound;
        private float builtAt = -1f;
        private NpcBehaviour npc;
        private Transform root;
        private Vector3 anchor;
        private readonly List<Piece> pieces = new List<Piece>();
        private readonly List<Renderer> parts = new List<Renderer>();
        private float t;
        private int freezeKey;
        private bool crumbling;
        private float height;
        private float reach;
        private bool settled;
        private bool partsHidden;
        private ParticleSystem bits;

        public static void Begin(uint id, EventReference sound)
        {
            if (!listening) { listening = true; RoundEvents.Started += ClearAll; RoundEvents.Ended += ClearAll; }
            YamatoSuppressFx cur;
            // A second Begin for a caged id is ignored, even while the first is still waiting for
            // its NPC.
            if (Active.TryGetValue(id, out cur) && cur != null) return; // already caged
            GameObject go = new GameObject("MOD_YamatoSuppress");
            cur = go.AddComponent<YamatoSuppressFx>();
            cur.id = id;
            cur.sound = sound;
            Active[id] = cur;
        }

        public static void ClearAll()
        {
            // Works on a snapshot and then empties the map. The later OnDestroy calls find their
            // ids gone and leave the map alone.
            foreach (YamatoSuppressFx a in new List<YamatoSuppressFx>(Active.Values))
                if (a != null) a.Crumble();
            Active.Clear();
        }

        private void Update()
        {
            float dt = Time.deltaTime;
            t += dt;
            if (crumbling) return;

            if (builtAt < 0f)
            {
                // The NPC is looked up by id every frame until found.
                if (npc == null) npc = YamatoHelpers.NpcById(id);
                if (npc != null && !npc.IsKilled) Build();
                else if (t > 3f) Destroy(gameObject);
                return;
            }
            // Once built, a missing or killed NPC crumbles the cage.
            if (npc == null || npc.IsKilled) { Crumble(); return; }
        }

        // The cage follows the NPC and grows into shape over its first seconds.
        private void LateUpdate()
        {
            if (crumbling || builtAt < 0f || npc == null || root == null) return;
            // anchor is the feet offset captured in Build, so the cage base stays at the NPC's
            // feet as it moves.
            root.position = npc.transform.position + anchor;
            // Parts that are off screen are hidden.
            YamatoView.Cull(parts, root.position + Vector3.up * height * 0.5f, reach, ref partsHidden);

            // age counts from the frame the cage was built, not from when the object was created.
            float age = t - builtAt;
            if (settled) return;
            // The latest piece, the second roof beam, starts at 1.55 s and finishes at 1.69 s, so
            // every piece is complete before the loop stops after 2.2 s.
            if (age > 2.2f) settled = true;

            foreach (Piece p in pieces)
            {
                if (p.T == null) continue;
                // Posts take 0.3 s to grow and the other pieces 0.14 s; before its start time a
                // piece is scaled to zero.
                float local = Mathf.Clamp01((age - p.At) / (p.Rise ? 0.3f : 0.14f));
                if (local <= 0f) { p.T.localScale = Vector3.zero; continue; }
                Vector3 a = root.TransformPoint(p.A);
                Vector3 b = root.TransformPoint(p.B);
                if (p.Rise)
                {
                    float eased = 1f - (1f - local) * (1f - local);
                    // At local 0 a post sits height + 0.4 below its place (2.65 m for height 2.25)
                    // and rises with ease-out.
                    float lift = (1f - eased) * (height + 0.4f);
                    Fx.PlaceBone(p.T, a - Vector3.up * lift, b - Vector3.up * lift, p.Thick);
                }
                else
                {
                    Vector3 mid = (a + b) * 0.5f;
                    float eased = 1f - (1f - local) * (1f - local);
                    // Other pieces open out from their midpoint while their thickness goes from
                    // half to full.
                    Fx.PlaceBone(p.T, Vector3.Lerp(mid, a, eased), Vector3.Lerp(mid, b, eased), p.Thick * Mathf.Lerp(0.5f, 1f, eased));
                }
            }
        }

        private void Build()
        {
            builtAt = t;
            Vector3 feet = YamatoHelpers.Feet(npc);
            // The offset from the NPC's transform to its feet is kept so LateUpdate can follow a
            // moving NPC.
            anchor = feet - npc.transform.position;
            Vector3 size = YamatoHelpers.Size(npc.gameObject);
            // Example: size 1 × 1.8 × 0.8 gives radius 0.5 + 0.25 = 0.75, height 2.25 and reach
            // 0.9 + 2.25 = 3.15.
            float radius = Mathf.Clamp(Mathf.Max(size.x, size.z) * 0.5f + 0.25f, 0.55f, 3.5f);
            height = Mathf.Clamp(size.y + 0.45f, 1f, 7.5f);
            reach = radius * 1.2f + height;

            root = new GameObject("wood").transform;
            root.SetParent(transform, false);
            root.position = feet;
            float thick = Mathf.Clamp(0.25f + radius * 0.08f, 0.3f, 0.55f);
            float thin = Mathf.Clamp(0.16f + radius * 0.05f, 0.18f, 0.35f);
            // A random yaw of 0–90 degrees turns the posts, spirals and roof so cages differ.
            float seg = URandom.Range(0f, 90f);

            // four corner posts, buried a little so the lashed bands oversail them and none stops short
            for (int i = 0; i < 4; i++)
            {
                float a = (seg + 45f + i * 90f) * Mathf.Deg2Rad;
                Vector3 n = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a));
                // Each post starts 1.05 × radius out and 0.25 m under the feet and ends 0.78 ×
                // radius out above the top, so it leans inward.
                Add(n * radius * 1.05f - Vector3.up * 0.25f, n * radius * 0.78f + Vector3.up * (height + 0.15f), thick, 0f, true);
            }
            // horizontal bands around the whole of it
            float ring = radius * 0.88f;
            float[] fractions = { 0.22f, 0.5f, 0.78f };
            for (int f = 0; f < fractions.Length; f++)
            {
                float y = fractions[f] * height;
                // Each band level is turned 22.5 degrees further, so segment joints don't line up
                // vertically.
                float phase = f * 22.5f * Mathf.Deg2Rad;
                for (int s = 0; s < 8; s++)
                {
                    float aa = phase + s / 8f * Mathf.PI * 2f;
                    float ab = phase + (s + 1) / 8f * Mathf.PI * 2f;
                    Vector3 pa = new Vector3(Mathf.Cos(aa) * ring, y, Mathf.Sin(aa) * ring);
                    Vector3 pb = new Vector3(Mathf.Cos(ab) * ring, y, Mathf.Sin(ab) * ring);
                    // Band start times run from 0.35 s (bottom, first segment) to 0.35 + 0.36 +
                    // 0.28 = 0.99 s (top, last segment).
                    Add(pa, pb, thin, 0.35f + f * 0.18f + s * 0.04f, false);
                }
            }
            // two loops spiralling up the sides from opposite points
            for (int loop = 0; loop < 2; loop++)
            {
                float start = loop * Mathf.PI + seg * Mathf.Deg2Rad;
                for (int s = 0; s < 10; s++)
                {
                    float u0 = s / 10f;
                    float u1 = (s + 1) / 10f;
                    // Ten segments of 0.24π radians give 1.2 turns from the ground to the top
                    // height.
                    float a0 = start + u0 * Mathf.PI * 2.4f;
                    float a1 = start + u1 * Mathf.PI * 2.4f;
                    float r = radius * 0.95f;
                    Vector3 pa = new Vector3(Mathf.Cos(a0) * r, u0 * height, Mathf.Sin(a0) * r);
                    Vector3 pb = new Vector3(Mathf.Cos(a1) * r, u1 * height, Mathf.Sin(a1) * r);
                    Add(pa, pb, thin * 0.85f, 0.9f + s * 0.05f, false);
                }
            }
            // the crown roof, laid after the loops over them
            float roofY = height + 0.1f;
            float ra = seg * Mathf.Deg2Rad + Mathf.PI * 0.25f;
            // Two beams cross over the top at right angles; the second is raised by 0.6 × thin so
            // it lies on the first.
            Add(new Vector3(Mathf.Cos(ra) * radius, roofY, Mathf.Sin(ra) * radius),
                new Vector3(-Mathf.Cos(ra) * radius, roofY, -Mathf.Sin(ra) * radius), thin, 1.45f, false);
            Add(new Vector3(-Mathf.Sin(ra) * radius, roofY + thin * 0.6f, Mathf.Cos(ra) * radius),
                new Vector3(Mathf.Sin(ra) * radius, roofY + thin * 0.6f, -Mathf.Cos(ra) * radius), thin, 1.55f, false);

            bits = Fx.NewParticles(transform, "bits", 300, 0.3f);
            for (int i = 0; i < 40; i++)
            {
                Vector2 rim = URandom.insideUnitCircle * radius * 1.2f;
                Fx.Emit(bits, feet + new Vector3(rim.x, 0.1f, rim.y), URandom.insideUnitSphere * 1.5f + Vector3.up * URandom.Range(1.5f, 4f),
                    URandom.Range(0.1f, 0.28f), URandom.Range(0.5f, 1.1f),
                    URandom.value < 0.6f ? Fx.YamatoDirt : Fx.YamatoChip);
            }
            Fx.PlayQuiet(sound, feet, 0.85f);
            Fx.Shake(feet, 12f, 0.3f);
            // The key returned here is what Remove needs; 0 is treated as no freeze held.
            freezeKey = YamatoFreeze.Add(npc, 0f);
        }

        private void Add(Vector3 a, Vector3 b, float thick, float at, bool rise)
        {
            GameObject go = Fx.Part(root, PrimitiveType.Cylinder, Vector3.zero, Vector3.zero, Vector3.zero, YamatoWood.Bark);
            pieces.Add(new Piece { T = go.transform, A = a, B = b, Thick = thick, At = at, Rise = rise });
            parts.Add(go.GetComponent<Renderer>());
        }

        private void Crumble()
        {
            if (crumbling) return;
            crumbling = true;
            if (npc != null && freezeKey != 0) YamatoFreeze.Remove(npc, freezeKey);
            // Zeroed after release so OnDestroy does not remove the same freeze again.
            freezeKey = 0;
            if (root != null)
            {
                Vector3 at = root.position + Vector3.up * height * 0.5f;
                Fx.YamatoSplinters(at, Vector3.up, 26, 1.6f);
                Fx.YamatoSplinters(at + Vector3.up * height * 0.3f, Vector3.up, 14, 1.2f);
                Fx.PlayQuiet(sound, at, 0.6f);
                Destroy(root.gameObject);
                root = null;
            }
            // The timber goes at once, and the component goes 0.1 s later; crumbling already stops
            // Update and LateUpdate.
            Destroy(gameObject, 0.1f);
        }

        private void OnDestroy()
        {
            YamatoSuppressFx cur;
            if (Active.TryGetValue(id, out cur) && cur == this) Active.Remove(id);
            // Also releases the freeze when the object is destroyed without crumbling.
            if (npc != null && freezeKey != 0) YamatoFreeze.Remove(npc, freezeKey);
        }
    }
}
