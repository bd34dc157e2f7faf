/*
 * Produces flower-themed spell visuals. HanamiPetals fires petal bursts from one shared particle
 * system. HanamiBudsFx throws a spinning seed from the caster's hand to an NPC found by its
 * network id, then grows buds over that NPC that follow its position and rotation. A bud effect
 * ends when its timer expires or when the NPC is killed or missing after the seed lands. Running
 * bud effects are tracked in a static list, and the first Begin hooks round start and end once so
 * that every running effect is destroyed then.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using Object = UnityEngine.Object;
using YAPYAP;

namespace JujutsuWand
{
    // One shared petal particle system for every burst.
    internal static class HanamiPetals
    {
        /// <summary>
        /// Created lazily on a DontDestroyOnLoad object, and rebuilt if it is ever destroyed.
        /// </summary>
        private static ParticleSystem ps;

        public static ParticleSystem System
        {
            get
            {
                // Until a line material exists this returns null, which Burst checks for.
                if (ps == null && Fx.LineMaterial != null)
                {
                    GameObject h = new GameObject("MOD_HanamiPetals");
                    Object.DontDestroyOnLoad(h);
                    ps = Fx.NewParticles(h.transform, "petals", 900, 0.05f);
                }
                return ps;
            }
        }

        public static void Burst(Pawn caster, Vector3 at)
        {
            ParticleSystem s = System;
            if (s == null)
            {
                return;
            }
            // Without a caster, the burst starts one unit above the given point.
            Vector3 from = caster != null ? Bones.Hand(caster, false) : at + Vector3.up;
            for (int i = 0; i < 50; i++)
            {
                Vector3 v = Random.insideUnitSphere * 4f;
                // The vertical speed is forced to 0.5–2.5, so every petal starts upward while
                // spreading up to 4 sideways.
                v.y = Mathf.Abs(v.y) * 0.5f + 0.5f;
                Fx.Emit(s, from + Random.insideUnitSphere * 0.2f, v, Random.Range(0.04f, 0.1f), Random.Range(0.8f, 1.6f), Fx.HanamiBlooms[Random.Range(0, Fx.HanamiBlooms.Length)]);
            }
        }
    }

    internal class HanamiBudsFx : MonoBehaviour
    {
        /// <summary>
        /// Local is the offset from the target in the NPC's rotation frame. Turn points the bud
        /// outward. At is how many seconds after landing its growth begins.
        /// </summary>
        private class Bud
        {
            public Transform T;
            public Vector3 Local;
            public Quaternion Turn;
            public float Size;
            public float At;
        }

        /// <summary>
        /// Ensures EndAll is subscribed only once, however many effects are started.
        /// </summary>
        private static bool hooked;
        private static readonly List<HanamiBudsFx> Running = new List<HanamiBudsFx>();

        private readonly List<Bud> buds = new List<Bud>();
        private NpcBehaviour npc;
        private Vector3 from;
        private Vector3 lastTarget;
        private float delay;
        private float until;
        private float t;
        private Transform seed;
        private LineRenderer trail;
        private ParticleSystem motes;
        private bool landed;
        private float extent = 0.5f;

        public static void Begin(Pawn caster, uint npcId, Vector3 at, float delay, float seconds)
        {
            if (!hooked)
            {
                hooked = true;
                RoundEvents.Started += EndAll;
                RoundEvents.Ended += EndAll;
            }
            NpcBehaviour target = null;
            NetworkIdentity ni;
            // If the id is not spawned on this client, the target stays null and the effect
            // destroys itself on the frame after the seed lands.
            if (NetworkClient.spawned.TryGetValue(npcId, out ni) && ni != null)
            {
                target = ni.GetComponent<NpcBehaviour>();
            }
            HanamiBudsFx f = new GameObject("MOD_HanamiBuds").AddComponent<HanamiBudsFx>();
            Running.Add(f);
            f.Init(caster, target, at, delay, seconds);
        }

        private static void EndAll()
        {
            // The loop walks a copy of the list and then clears it, so the OnDestroy removals that
            // come later find nothing to remove.
            foreach (HanamiBudsFx f in Running.ToArray())
            {
                if (f != null)
                {
                    Destroy(f.gameObject);
                }
            }
            Running.Clear();
        }

        private void Init(Pawn caster, NpcBehaviour npc, Vector3 at, float delay, float seconds)
        {
            this.npc = npc;
            from = caster != null ? Bones.Hand(caster, false) : at;
            lastTarget = at;
            // A minimum delay of 0.05 keeps the flight fraction t / delay finite.
            this.delay = Mathf.Max(0.05f, delay);
            // The end time is counted on the local clock t: flight, then the clamped duration,
            // then a 0.4 s fade. A delay of 0.5 with 3 seconds gives 3.9.
            until = this.delay + Mathf.Clamp(seconds, 0.5f, 120f) + 0.4f;

            Material bark = DagonPalette.Get(Fx.HanamiBarkDark, 0.05f);
            seed = Fx.Part(transform, PrimitiveType.Sphere, Vector3.zero, new Vector3(0.12f, 0.1f, 0.16f), Vector3.zero, bark).transform;
            seed.position = from;
            trail = Fx.NewLine(transform, "trail");
            trail.sharedMaterial = Fx.SoftLine;
            trail.positionCount = 2;

            // Buds get sized to the thing they sit on rather than to a fixed height.
            if (npc != null)
            {
                Bounds vis = Transmute.BoundsOf(npc.gameObject);
                // Buds sit at 0.7 times the largest half-extent, clamped to 0.25–2. Extents of
                // (0.4, 0.9, 0.3) give 0.63.
                extent = Mathf.Clamp(Mathf.Max(vis.extents.x, Mathf.Max(vis.extents.y, vis.extents.z)) * 0.7f, 0.25f, 2f);
            }

            motes = Fx.NewParticles(transform, "motes", 160, -0.15f);

            // Creates four to six buds, since the integer maximum is exclusive.
            int n = Random.Range(4, 7);
            Material leaf = DagonPalette.Get(Fx.HanamiLeaf, 0.05f);
            for (int i = 0; i < n; i++)
            {
                Transform bud = new GameObject("bud").transform;
                bud.SetParent(transform, false);
                Material petal = DagonPalette.Get(Color.Lerp(Fx.HanamiPetal, Fx.HanamiBlooms[Random.Range(0, Fx.HanamiBlooms.Length)], 0.4f), 0.3f);
                Fx.Part(bud, PrimitiveType.Cylinder, new Vector3(0f, 0.25f, 0f), new Vector3(0.05f, 0.25f, 0.05f), Vector3.zero, leaf);
                Fx.Part(bud, PrimitiveType.Sphere, new Vector3(0f, 0.56f, 0f), new Vector3(0.18f, 0.24f, 0.18f), Vector3.zero, petal);
                Fx.Part(bud, PrimitiveType.Sphere, new Vector3(0.06f, 0.3f, 0f), new Vector3(0.12f, 0.03f, 0.07f), new Vector3(0f, 0f, 30f), leaf);
                bud.localScale = Vector3.zero;
                Vector3 local = Random.onUnitSphere;
                // Raising y to between 0.2 and 1 before normalising places the buds on the upper
                // side.
                local.y = Mathf.Abs(local.y) * 0.8f + 0.2f;
                buds.Add(new Bud
                {
                    T = bud,
                    Local = local.normalized * extent * Random.Range(0.6f, 1f),
                    Turn = Quaternion.FromToRotation(Vector3.up, local.normalized),
                    Size = Random.Range(0.5f, 0.9f) * Mathf.Clamp(extent * 1.3f, 0.5f, 2f),
                    At = i * 0.25f
                });
            }
        }

        private Vector3 Target()
        {
            // The last known centre is kept, so the seed still reaches its spot if the NPC dies
            // during the flight.
            if (npc != null && !npc.IsKilled)
            {
                lastTarget = npc.CenterPosition;
            }
            return lastTarget;
        }

        private void Update()
        {
            t += Time.deltaTime;
            if (t >= until || (landed && (npc == null || npc.IsKilled)))
            {
                Destroy(gameObject);
                return;
            }
            Vector3 to = Target();

            if (!landed)
            {
                float p = Mathf.Clamp01(t / delay);
                // The seed arcs up to 0.4 units above the straight path, peaking halfway.
                Vector3 pos = Vector3.Lerp(from, to, p) + Vector3.up * Mathf.Sin(p * Mathf.PI) * 0.4f;
                trail.SetPosition(0, Vector3.Lerp(pos, from, 0.15f));
                trail.SetPosition(1, pos);
                Fx.SetLine(trail, Fx.HanamiLeaf, 0.6f, 0.05f);
                seed.position = pos;
                seed.rotation = Quaternion.Euler(t * 900f, t * 400f, 0f);
                // Landing happens once t reaches the delay. The trail and seed are hidden, and a
                // puff of 12 motes marks the spot.
                if (p >= 1f)
                {
                    landed = true;
                    trail.enabled = false;
                    seed.gameObject.SetActive(false);
                    for (int i = 0; i < 12; i++)
                    {
                        Fx.Emit(motes, to, Random.insideUnitSphere * 2f, 0.06f, 0.5f, Fx.HanamiLeaf);
                    }
                }
                return;
            }

            float since = t - delay;
            // Every bud shrinks to nothing over the final 0.4 s.
            float fade = Mathf.Clamp01((until - t) / 0.4f);
            Quaternion spin = npc != null ? npc.transform.rotation : Quaternion.identity;
            foreach (Bud b in buds)
            {
                if (b.T == null)
                {
                    continue;
                }
                float grow = Mathf.Clamp01((since - b.At) / 0.5f);
                // Ease-out growth: a linear 0.5 becomes 0.75, and each bud finishes growing 0.5 s
                // after its start time.
                grow = 1f - (1f - grow) * (1f - grow);
                float bob = 1f + 0.06f * Mathf.Sin(t * 5f + b.Size * 10f);
                b.T.localScale = Vector3.one * b.Size * grow * fade * bob;
                // The offsets are rotated by the NPC's rotation, so each bud stays on the same
                // side of the body as it turns.
                b.T.position = to + spin * b.Local;
                b.T.rotation = spin * b.Turn;
            }
            if (Random.value < 0.25f)
            {
                Color mote = Random.value < 0.5f ? new Color(0.35f, 0.06f, 0.12f, 0.9f) : new Color(0.55f, 0.75f, 0.35f, 0.8f);
                Fx.Emit(motes, to + Random.insideUnitSphere * extent, Vector3.up * Random.Range(0.3f, 0.8f), Random.Range(0.03f, 0.07f), Random.Range(0.6f, 1.1f), mote);
            }
        }

        private void OnDestroy()
        {
            // Drops this instance from the static list so EndAll doesn't hold on to it.
            Running.Remove(this);
        }
    }
}
