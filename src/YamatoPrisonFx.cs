/*
 * Wraps a target NPC in a cage of four bent wooden trunks: it grows the cage, holds the NPC still
 * and keeps the cage on it, then shatters it when the time runs out or the target dies. Init
 * freezes the NPC, builds every trunk and rail, and registers the instance in a static table keyed
 * by NPC id. Update then advances the clock and poses the trunks and rails, and it calls Break
 * when the cage should end. Extend and End work on that table from outside, and only one cage per
 * id stays registered. Break and OnDestroy each return the freeze key and drop the table entry,
 * and each one guards against repeating that work.
 */
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // 囚縛結界 — the captive is locked inside a cage of living wood.
    internal class YamatoPrisonFx : MonoBehaviour
    {
        /// <summary>
        /// Final pitch angles in degrees for the first and second joints. The growth solve in Init
        /// and the bend animation in Update both read them.
        /// </summary>
        private float bend1 = 20f;
        private float bend2 = 45f;
        /// <summary>
        /// Phase lengths in seconds. The rise runs from 0 to 0.25, the bend from 0.25 to 0.55, and
        /// the rails grow from 0.4 to 0.65.
        /// </summary>
        private const float Rise = 0.25f;
        private const float Bend = 0.3f;
        private const float BeamGrow = 0.25f;

        /// <summary>
        /// Key into Active; Break and OnDestroy use it to remove only this instance's entry.
        /// </summary>
        private uint npcId;
        private NpcBehaviour npc;
        private Transform cage;
        /// <summary>
        /// Offset from the NPC to the cage center, captured at Init so the cage keeps its place as
        /// the NPC moves.
        /// </summary>
        private Vector3 anchor;
        /// <summary>
        /// Release deadline on the t clock; Extend can push it later but never earlier.
        /// </summary>
        private float hold;
        private float radius;
        private float height;
        private float t;
        /// <summary>
        /// Stays 0 when no NPC was found, and Break sets it back to 0 so OnDestroy does not remove
        /// the freeze a second time.
        /// </summary>
        private int freezeKey;
        private bool closed;
        private bool broken;
        private bool partsHidden;
        private FMODUnity.EventReference sound;
        private float thick;
        private ParticleSystem dust;
        private class Pillar
        {
            public Transform Root;
            public Transform Joint1;
            public Transform Joint2;
            /// <summary>
            /// Base is also the trunk's outward direction, which Break uses to aim the splinters.
            /// </summary>
            public Vector3 Base;   // foot position relative to the cage
            public float Depth;    // how far below the ground the root starts
        }
        private class Beam
        {
            public Transform T;
            /// <summary>
            /// Rail ends in cage-local space, turned into world points each frame so the rails
            /// follow the cage.
            /// </summary>
            public Vector3 A;
            public Vector3 B;
            public float Thick;
        }
        private readonly System.Collections.Generic.List<Pillar> pillars = new System.Collections.Generic.List<Pillar>();
        private readonly System.Collections.Generic.List<Beam> beams = new System.Collections.Generic.List<Beam>();
        /// <summary>
        /// At most one registered cage per NPC id, shared across all instances.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<uint, YamatoPrisonFx> Active = new System.Collections.Generic.Dictionary<uint, YamatoPrisonFx>();
        /// <summary>
        /// Filled once at the end of Init, after all trunks and rails exist, so culling covers
        /// every piece.
        /// </summary>
        private readonly System.Collections.Generic.List<Renderer> parts = new System.Collections.Generic.List<Renderer>();

        /// 再詠唱縛り on a prisoned target — push the seal's deadline out.
        /// False when no cage is there to extend.
        public static bool Extend(uint npcId, float hold)
        {
            // Broken or destroyed cages refuse, so a caller can tell it must cast a new cage
            // instead.
            if (!Active.TryGetValue(npcId, out var fx) || fx == null || fx.broken)
                return false;
            // The new deadline is the current time plus hold, kept only if it is later. For
            // example, at t=3 with hold=5, Extend(id, 4) gives max(5, 7) = 7.
            fx.hold = Mathf.Max(fx.hold, fx.t + hold);
            return true;
        }

        // The seal was broken from outside — the cage on this target goes with it.
        public static void End(uint npcId)
        {
            if (Active.TryGetValue(npcId, out var fx) && fx != null)
                fx.Break();
        }

        public void Init(Vector3 center, uint npcId, float hold, float radius, float height, FMODUnity.EventReference sound)
        {
            this.npcId = npcId;
            // Clamping to a 0.5 s minimum keeps a near-zero hold from breaking the cage before it
            // rises.
            this.hold = Mathf.Max(0.5f, hold);
            this.radius = Mathf.Clamp(radius, 0.8f, 5f);
            this.height = Mathf.Clamp(height, 1.5f, 8f);
            this.sound = sound;
            // A second cage on the same NPC breaks the old one first, so its freeze is returned
            // before this one registers.
            if (Active.TryGetValue(npcId, out var old) && old != null && old != this)
                old.Break();
            Active[npcId] = this;
            npc = YamatoHelpers.NpcById(npcId);
            if (npc != null)
                freezeKey = YamatoFreeze.Add(npc, 0f);
            // Trunk thickness scales with radius; a radius of 2 gives 0.18 + 0.12 = 0.30, inside
            // the 0.22 to 0.45 range.
            thick = Mathf.Clamp(0.18f + this.radius * 0.06f, 0.22f, 0.45f);
            cage = new GameObject("cage").transform;
            cage.SetParent(transform, false);
            cage.position = center;
            anchor = npc != null ? center - npc.transform.position : Vector3.zero;
            dust = Fx.NewParticles(transform, "dust", 300, 0.2f);
            // The middle segment's length grows with cage height.
            float bend = Bend * this.height;
            // Solve the segment lengths so each bent trunk reaches 0.85 of the radius inward.
            float barrel = Mathf.Max(Bend, (0.85f * this.radius
                - bend * Mathf.Sin(bend1 * Mathf.Deg2Rad)) / Mathf.Sin((bend1 + bend2) * Mathf.Deg2Rad));
            // The leg takes the height the two bent segments leave over, with a floor of 0.35 of
            // the height. In the same example, 3 - 0.9 cos 20° - 1.54 cos 65° comes to about 1.5.
            float leg = Mathf.Max(0.35f * this.height,
                this.height - bend * Mathf.Cos(bend1 * Mathf.Deg2Rad) - barrel * Mathf.Cos((bend1 + bend2) * Mathf.Deg2Rad));
            float phase = Random.Range(0f, 90f);
            for (int i = 0; i < 4; i++)
            {
                // Four trunks 90 degrees apart, with the whole ring turned by a random phase each
                // cast.
                float a = (phase + 45f + i * 90f) * Mathf.Deg2Rad;
                Vector3 dir = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a));
                Vector3 foot = center + dir * this.radius;
                // Probes the ground from 1 unit above the foot, within a 2.5 reach.
                foot = Combat.GroundBelow(foot + Vector3.up * 1f, null, 2.5f);
                // Keep the foot level with the center on steep ground
                if (Mathf.Abs(foot.y - center.y) > 1.2f) foot.y = center.y;
                Vector3 local = foot - center;
                Transform root = new GameObject("pillar").transform;
                root.SetParent(cage, false);
                // The root starts a full Depth below its foot; Update lifts it by Depth times the
                // growth factor.
                Vector3 rootRest = local - Vector3.up * (this.height + Bend); // buried, below the ground
                root.localPosition = rootRest;
                // Facing -dir makes the joints' positive X pitch tip each trunk toward the center.
                root.rotation = Quaternion.LookRotation(-dir);
                // Three-segment column grown straight out of the ground — a leg, then two bends
                Fx.Bone(root, Vector3.zero, Vector3.up * leg, thick, YamatoWood.Bark);
                Fx.Part(root, PrimitiveType.Sphere, new Vector3(0f, leg * 0.4f, -thick * 0.35f), Vector3.one * thick * 0.55f, Vector3.zero, YamatoWood.Bark);
                Transform j1 = new GameObject("joint1").transform;
                j1.SetParent(root, false);
                j1.localPosition = Vector3.up * leg;
                Fx.Part(j1, PrimitiveType.Sphere, Vector3.zero, Vector3.one * thick, Vector3.zero, YamatoWood.Bark);
                Fx.Bone(j1, Vector3.zero, Vector3.up * bend, thick * 0.9f, YamatoWood.Bark);
                Transform j2 = new GameObject("joint2").transform;
                j2.SetParent(j1, false);
                j2.localPosition = Vector3.up * bend;
                Fx.Part(j2, PrimitiveType.Sphere, Vector3.zero, Vector3.one * thick * 0.9f, Vector3.zero, YamatoWood.Bark);
                Fx.Bone(j2, Vector3.zero, Vector3.up * barrel, thick * 0.78f, YamatoWood.Bark);
                Fx.Part(j2, PrimitiveType.Sphere, Vector3.up * barrel, Vector3.one * thick * 0.7f, Vector3.zero, YamatoWood.Bark);
                // A small leafy side branch on the first joint
                Fx.Bone(j1, new Vector3(0f, bend * 0.5f, 0f), new Vector3(thick * 1.6f, bend * 0.75f, -thick * 0.4f), thick * 0.18f, YamatoWood.Bark);
                Fx.Part(j1, PrimitiveType.Sphere, new Vector3(thick * 1.7f, bend * 0.78f, -thick * 0.4f), Vector3.one * thick * 0.9f, Vector3.zero, YamatoWood.Leaves);
                // Depth is stored per trunk so Update can raise each root from its own burial
                // depth.
                pillars.Add(new Pillar { Root = root, Joint1 = j1, Joint2 = j2, Base = local, Depth = this.height + Bend });
            }
            // Two rings of rails joining neighbouring trunks
            foreach (float level in new float[] { 0.35f, 0.85f })
            {
                for (int i = 0; i < pillars.Count; i++)
                {
                    Pillar a = pillars[i];
                    // The modulo wraps the last trunk back to the first, closing the ring with
                    // four rails per level.
                    Pillar b = pillars[(i + 1) % pillars.Count];
                    // Rails start at zero scale, and Update sizes and places them once beamGrow is
                    // above zero.
                    GameObject rail = Fx.Part(cage, PrimitiveType.Cylinder, Vector3.zero, Vector3.zero, Vector3.zero, YamatoWood.Bark);
                    beams.Add(new Beam
                    {
                        T = rail.transform,
                        A = a.Base + Vector3.up * leg * level,
                        B = b.Base + Vector3.up * leg * level,
                        Thick = thick * 0.6f
                    });
                }
            }
            parts.AddRange(cage.GetComponentsInChildren<Renderer>(true));
            // Dirt and chips thrown up where each trunk breaks the ground
            foreach (Pillar pillar in pillars)
            {
                for (int k = 0; k < 14; k++)
                {
                    Fx.Emit(dust, center + pillar.Base + Random.insideUnitSphere * 0.25f + Vector3.up * 0.1f,
                        Random.insideUnitSphere * 1.6f + Vector3.up * Random.Range(2f, 4.5f),
                        Random.Range(0.1f, 0.3f), Random.Range(0.5f, 1f),
                        Random.value < 0.6f ? Fx.YamatoDirt : Fx.YamatoChip);
                }
            }
            Fx.PlayQuiet(sound, center, 0.8f);
        }
        private void Update()
        {
            float dt = Time.deltaTime;
            // The clock keeps running after Break, so Extend compares against a current t.
            t += dt;
            if (broken) return;
            // Release on time, or when the target is gone → break free
            if (t >= hold || (t > 0.6f && (npc == null || npc.IsKilled)))
            {
                Break();
                return;
            }
            // Follows the NPC so the cage stays around a moving or pushed target.
            if (npc != null) cage.position = npc.transform.position + anchor;
            // Growth: a fast rise, then the trunks bend inward
            float grow = Mathf.Clamp01(t / Rise);
            // Ease-out quadratic. At t=0.125 the raw value is 0.5, which becomes 1 - 0.25 = 0.75.
            grow = 1f - (1f - grow) * (1f - grow);
            float bendk = Mathf.Clamp01((t - Rise) / Bend);
            bendk = bendk * bendk * (3f - 2f * bendk); // smoothstep
            // In the last second and a half before release the wood trembles.
            float punch = Mathf.Clamp01((t - (hold - 1.5f)) / 1.5f);
            foreach (Pillar pillar in pillars)
            {
                Vector3 jitter = punch > 0f ? Random.insideUnitSphere * 0.035f * punch : Vector3.zero;
                // Each root rises by its own buried depth
                pillar.Root.localPosition = pillar.Base - Vector3.up * pillar.Depth * (1f - grow) + jitter;
                pillar.Joint1.localRotation = Quaternion.Euler(bend1 * bendk, 0f, 0f);
                pillar.Joint2.localRotation = Quaternion.Euler(bend2 * bendk, 0f, 0f);
            }
            // The rails bridging the gaps grow out from their middle
            float beamGrow = Mathf.Clamp01((t - Rise - 0.15f) / BeamGrow);
            foreach (Beam beam in beams)
            {
                // Zero scale keeps the rails hidden before they start to grow.
                if (beamGrow <= 0f) { beam.T.localScale = Vector3.zero; continue; }
                Vector3 a = cage.TransformPoint(beam.A);
                Vector3 b = cage.TransformPoint(beam.B);
                Vector3 mid = (a + b) * 0.5f;
                // Both ends lerp out from the midpoint, so each rail grows outward to its two
                // trunks.
                Fx.PlaceBone(beam.T, Vector3.Lerp(mid, a, beamGrow), Vector3.Lerp(mid, b, beamGrow), beam.Thick);
            }
            // Fires once, when the bend phase ends at t=0.55.
            if (!closed && t >= Rise + Bend)
            {
                closed = true;
                Fx.PlayQuiet(sound, cage.position + Vector3.up * height, 0.7f);
                Fx.Shake(cage.position, 10f, 0.15f);
                ChipBurst(cage.position + Vector3.up * height, 6);
            }
            // Bounds sphere centered at half height, with a radius large enough for both the width
            // and the height.
            YamatoView.Cull(parts, cage.position + Vector3.up * height * 0.5f, Mathf.Max(radius, height) + 0.5f, ref partsHidden);
        }
        private void ChipBurst(Vector3 at, int count)
        {
            // Guards against a call before Init has created the particle system.
            if (dust == null) return;
            for (int i = 0; i < count * 3; i++)
            {
                Fx.Emit(dust, at + Random.insideUnitSphere * 0.3f, Random.insideUnitSphere * 2.5f,
                    Random.Range(0.06f, 0.16f), Random.Range(0.4f, 0.8f), Fx.YamatoChip);
            }
        }
        // The cage bursts into splintered shards, and the object lingers a moment so they can fly.
        private void Break()
        {
            // Break can be reached from Update, End, or a replacing cast, so later calls do
            // nothing.
            if (broken) return;
            broken = true;
            // Removes the entry only if it is still this one, so a newer cage for the same NPC
            // stays registered.
            if (Active.TryGetValue(npcId, out var fx) && fx == this) Active.Remove(npcId);
            // Give the frozen target back.
            if (npc != null) YamatoFreeze.Remove(npc, freezeKey);
            freezeKey = 0;
            if (cage != null)
            {
                foreach (Pillar p in pillars)
                {
                    // Splinters spawn at each trunk's mid height, thrown outward along its
                    // flattened base direction.
                    Vector3 at = cage.TransformPoint(p.Base) + Vector3.up * height * 0.5f;
                    Vector3 out0 = DomainHelpers.Flat(p.Base);
                    Fx.YamatoSplinters(at, out0 + Vector3.up * 0.5f, 14, 1.3f);
                }
                Fx.PlayQuiet(sound, cage.position, 0.7f);
                Fx.Shake(cage.position, 8f, 0.12f);
                UnityEngine.Object.Destroy(cage.gameObject);
                // Clearing cage blocks a second burst and tells later code the geometry is gone.
                cage = null;
            }
            Object.Destroy(gameObject, 1.2f); // let the shards fly
        }

        private void OnDestroy()
        {
            // Covers a destroy without Break: it removes this entry and returns any freeze key
            // still held.
            if (Active.TryGetValue(npcId, out var fx) && fx == this) Active.Remove(npcId);
            if (npc != null && freezeKey != 0) YamatoFreeze.Remove(npc, freezeKey);
        }
    }
}
