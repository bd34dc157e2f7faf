using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using UnityEngine.AI;
using YAPYAP;

namespace JujutsuWand
{
    // Deep Forest: a tree rises out of the ground, stands for a while, then sinks away.
    internal class HashiramaTreeFx : MonoBehaviour
    {
        // How long the tree takes to rise out of the ground, and to sink back into it at the end.
        const float RiseTime = 0.40f, SinkTime = 1.2f;

        /// <summary>
        /// Subscribed once per process on the first Init, never unsubscribed, so the round handlers
        /// stay attached for every later tree.
        /// </summary>
        static bool listening;
        /// <summary>
        /// Every live tree registers here in Init and leaves in OnDestroy, so a round change can
        /// sink them all.
        /// </summary>
        static readonly List<HashiramaTreeFx> All = new List<HashiramaTreeFx>();

        Vector3 feet;
        float radius, height, delay, duration;
        bool solid;
        FMODUnity.EventReference sound;
        float t, phase;
        bool burst, risen;
        Transform tree;
        GameObject trunk;
        bool partsHidden;
        ParticleSystem bits;
        System.Random rng;

        public void Init(Vector3 feet, float radius, float height, float delay, float duration, bool solid, FMODUnity.EventReference sound)
        {
            if (!listening) { listening = true; RoundEvents.Started += SinkAll; RoundEvents.Ended += SinkAll; }
            All.Add(this);

            this.feet = feet;
            // Size limits keep the generated crown and the collider within sane bounds whatever
            // the caller passes.
            this.radius = Mathf.Clamp(radius, 0.25f, 1.5f);
            this.height = Mathf.Clamp(height, 2f, 14f);
            this.delay = Mathf.Clamp(delay, 0f, 3f);
            this.duration = Mathf.Clamp(duration, 1f, 300f);
            this.solid = solid;
            this.sound = sound;
            transform.position = feet;
            rng = new System.Random(Seed(feet));         // same spot, same crown, every time
            phase = R(0f, 6.28f);

            // The whole tree hangs under one pivot. Everything rises and sways off that.
            tree = new GameObject("tree").transform;
            tree.SetParent(transform, false);
            try { Build(); }
            catch (Exception e) { Plugin.Log.LogWarning("Deep Forest tree: " + e.Message); }
            // Collected before the pivot is deactivated, with includeInactive true, so the cull
            // sees every renderer even while hidden.
            parts.AddRange(tree.GetComponentsInChildren<Renderer>(true));
            tree.gameObject.SetActive(false);            // hidden until it's time to appear

            // The little splinters of bark and leaf that fly up as the ground splits.
            try { bits = Fx.NewParticles(transform, "bits", 160, 0.35f); }
            catch (Exception) { bits = null; }
        }

        // ------------------------------------------------------------------ lifetime
        // Every standing tree sinks when a round starts or ends.
        static void SinkAll()
        {
            // Iterates a copy because Sink can Destroy a tree that never burst, and its OnDestroy
            // removes it from All mid-loop.
            foreach (HashiramaTreeFx t in new List<HashiramaTreeFx>(All))
                if (t != null) t.Sink();
        }

        /// <summary>
        /// Position is quantized before hashing, so spots within a few centimetres give the same
        /// seed; e.g. x = 1.00 and x = 1.03 both round 13.7x to 14.
        /// </summary>
        static int Seed(Vector3 p) { return Mathf.RoundToInt(p.x * 13.7f) * 73856093 ^ Mathf.RoundToInt(p.z * 11.3f) * 19349663 ^ Mathf.RoundToInt(p.y * 7.1f) * 83492791; }
        float R(float a, float b) { return a + (float)rng.NextDouble() * (b - a); }

        // ------------------------------------------------------------------ the tree

        // Buttress roots climb to a trunk that divides twice, branches that end in leaf clusters,
        // and a broad crown of leaf clusters on top.
        void Build()
        {
            float H = height, r = radius;
            Material bark = YamatoWood.Bark;
            // The lean shifts the fork, knot and top sideways; with H = 10 each axis moves at most
            // 0.5 at the top.
            Vector2 lean = new Vector2(R(-1f, 1f), R(-1f, 1f)) * 0.05f * H;  // a little crook, not a cone
            Vector3 root = Vector3.down * 0.3f, forkAt = new Vector3(lean.x * 0.3f, 0.45f * H, lean.y * 0.3f);

            Fx.Bone(tree, root, forkAt, r * 2.0f, bark);                                       // the trunk, L0
            Fx.Part(tree, PrimitiveType.Sphere, forkAt, Vector3.one * r * 1.9f, Vector3.zero, bark);  // knot at the fork
            Vector3 knot = new Vector3(lean.x * 0.7f, 0.68f * H, lean.y * 0.7f);
            Fx.Bone(tree, forkAt, knot, r * 1.6f, bark);                                       // second division, L1
            Fx.Part(tree, PrimitiveType.Sphere, knot, Vector3.one * r * 1.5f, Vector3.zero, bark);
            Vector3 top = new Vector3(lean.x, 0.8f * H, lean.y);
            Fx.Bone(tree, knot, top, r * 1.15f, bark);                                         // crown stub, L2
            Fx.Part(tree, PrimitiveType.Sphere, Vector3.up * r * 0.3f,
                    new Vector3(r * 2.5f, r * 0.9f, r * 2.5f), Vector3.zero, bark);            // spread collar over the roots

            // Buttress roots: five fat barrels running from the trunk's base out along the ground.
            int nr = 5;
            for (int i = 0; i < nr; i++)
            {
                float ring = ((float)i / nr + R(-0.06f, 0.06f)) * Mathf.PI * 2f;
                Vector3 dir = new Vector3(Mathf.Cos(ring), 0f, Mathf.Sin(ring));
                Fx.Bone(tree, Vector3.up * r * 0.9f + dir * r * 0.5f,
                        dir * r * 2.4f + Vector3.down * 0.15f, r * 0.55f, bark);
            }
            // Branches: up and out from the upper trunk, each ending in two leaf clusters.
            int nb = 4 + rng.Next(0, 3);
            for (int i = 0; i < nb; i++)
            {
                float ring = ((float)i / nb + R(-0.08f, 0.08f)) * Mathf.PI * 2f;
                float c = R(0f, 1f);
                Vector3 from = Vector3.Lerp(forkAt, top, 0.25f + 0.75f * c);
                Vector3 outDir = new Vector3(Mathf.Cos(ring), R(0.35f, 0.8f), Mathf.Sin(ring)).normalized;
                // The branch end is capped half a unit below the full height so its leaves stay
                // under the canopy limit.
                Vector3 to = from + outDir * R(0.22f, 0.32f) * H; to.y = Mathf.Min(to.y, H - 0.5f);
                Fx.Bone(tree, from, to, r * 0.45f, bark);
                Leaf(to, 0.24f * H);
                Leaf(to + new Vector3(R(-1f, 1f), R(0f, 0.5f), R(-1f, 1f)) * 0.07f * H, 0.18f * H);
            }
            // The crown: a broad cloud of leaf clusters on top.
            Leaf(top + Vector3.up * 0.04f * H, 0.30f * H);
            Leaf(top + new Vector3(0.10f, -0.03f, 0.08f) * H, 0.24f * H);
            Leaf(top + new Vector3(-0.09f, 0.02f, -0.07f) * H, 0.22f * H);
        }

        // A leaf cluster. Its scale is zero until it "grows" in.
        void Leaf(Vector3 at, float d)
        {
            float canopy = height - 0.1f;
            float h = d * 0.75f;                         // a leaf cluster is a dome a bit flatter than wide
            // Squashes a dome that would poke above height - 0.1; e.g. at.y = 9.5 with canopy 9.9
            // gives h = 0.8, never below 0.3.
            if (at.y + h * 0.5f > canopy) h = Mathf.Max(0.3f, (canopy - at.y) * 2f);   // keep the dome under the lid
            GameObject go = Fx.Part(tree, PrimitiveType.Sphere, at, Vector3.one,
                                    new Vector3(R(-20f, 20f), R(0f, 360f), R(-20f, 20f)), HashiramaWood.Canopy);
            // The target scale is stored here and the live scale set to zero, so Update can grow
            // each cluster from nothing; both lists stay index-aligned.
            leafScale.Add(new Vector3(d * R(0.9f, 1.15f), h, d * R(0.9f, 1.15f)));
            go.transform.localScale = Vector3.zero;
            leaves.Add(go.transform);
        }

        // The ground-breaking overshoot curve: 0 -> 1 with a small kick past 1.
        static float Back(float k)
        {
            // At k = 0 this is 1 - 2.5 + 1.5 = 0, at k = 1 it is 1; in between it peaks slightly
            // above 1, giving the overshoot.
            k = Mathf.Clamp01(k); float s = k - 1f;
            return 1f + 2.5f * s * s * s + 1.5f * s * s;
        }

        void Update()
        {
            float dt = Time.deltaTime; t += dt;
            // Nothing happens during the delay; the pivot stays inactive and t still advances.
            if (t < delay) return;
            float age = t - delay;

            // ---- the ground splits and the tree heaves itself clear -----------------------
            if (!burst)
            {
                burst = true;
                tree.gameObject.SetActive(true);
                Fx.PlayQuiet(sound, feet, 0.55f);
                Fx.Shake(feet, 9f, 0.12f);
                if (bits != null)
                    for (int i = 0; i < 30; i++)
                        Fx.Emit(bits, feet + UnityEngine.Random.insideUnitSphere * radius * 1.6f + Vector3.up * 0.1f,
                                UnityEngine.Random.insideUnitSphere * 2f + Vector3.up * UnityEngine.Random.Range(2f, 5f),
                                UnityEngine.Random.Range(0.1f, 0.3f), UnityEngine.Random.Range(0.6f, 1.1f),
                                UnityEngine.Random.value < 0.6f ? Fx.YamatoDirt : Fx.YamatoChip);
            }
            // Sinking is triggered once by age; sinkAt >= 0 afterwards blocks a second call.
            if (sinkAt < 0f && age >= duration) Sink();

            float rise = Back(age / RiseTime);
            float sink = sinkAt >= 0f ? Mathf.Clamp01((t - sinkAt) / SinkTime) : 0f;
            // At rise 0 the tree sits a full height underground; sink squared times 1.05 drives it
            // slightly past that so the top clears the ground.
            tree.localPosition = Vector3.down * height * (1f - rise + sink * sink * 1.05f);
            tree.localRotation = Quaternion.Euler(Mathf.Sin(age * 0.7f + phase) * 0.8f, 0f, Mathf.Cos(age * 0.55f + phase) * 0.8f);

            // Leaves bud in a touch after the tree is up.
            float grow = Back((age - 0.12f) / 0.35f);
            for (int i = 0; i < leaves.Count; i++)
                if (leaves[i] != null) leaves[i].localScale = leafScale[i] * Mathf.Max(0f, grow) * (1f - sink * 0.7f);

            // Once fully risen (and not already sinking), the trunk becomes solid.
            if (!risen && age >= RiseTime && sinkAt < 0f) { risen = true; MakeSolid(); }

            YamatoView.Cull(parts, feet + Vector3.up * height * 0.5f, Mathf.Max(height, radius * 4f), ref partsHidden);

            // Falling leaves, a little trail of nature after it.
            if (sink > 0f && bits != null && leaves.Count > 0 && UnityEngine.Random.value < dt * 25f)
            {
                Transform lf = leaves[UnityEngine.Random.Range(0, leaves.Count)];
                if (lf != null)
                    Fx.Emit(bits, lf.position + UnityEngine.Random.insideUnitSphere * RiseTime,
                            UnityEngine.Random.insideUnitSphere * 0.5f + Vector3.down * RiseTime,
                            UnityEngine.Random.Range(0.08f, 0.16f), UnityEngine.Random.Range(0.8f, 1.4f), Fx.YamatoLeafGreen);
            }
            // Destroyed only after the full sink time, so the sink animation and falling leaves
            // finish first.
            if (sinkAt >= 0f && t - sinkAt >= SinkTime) Destroy(gameObject);
        }

        // A capsule collider so players can't walk straight through the trunk, plus a carving
        // navmesh obstacle on the server.
        void MakeSolid()
        {
            // Non-solid trees still set risen, so this runs at most once either way.
            if (!solid) return;
            try
            {
                trunk = new GameObject("MOD_HashiramaTrunk");
                trunk.transform.SetParent(transform, false);
                trunk.layer = 0;
                float barrel = Mathf.Clamp(height * 0.8f, 2.2f, 8f);
                // direction 1 is the Y axis; the capsule is the barrel plus two hemispherical
                // ends, centred half a barrel up.
                CapsuleCollider c = trunk.AddComponent<CapsuleCollider>(); c.direction = 1; c.radius = radius * 0.95f; c.height = barrel + radius * 2f; c.center = new Vector3(0f, barrel * 0.5f, 0f);
                // Only the server carves the navmesh.
                if (NetworkServer.active)
                {
                    var obs = trunk.AddComponent<NavMeshObstacle>();
                    obs.shape = NavMeshObstacleShape.Capsule; obs.radius = radius + 0.15f; obs.height = barrel;
                    // carveOnlyStationary avoids re-carving every frame; the obstacle is a bit
                    // wider than the collider so agents keep clear of the bark.
                    obs.center = new Vector3(0f, barrel * 0.5f, 0f); obs.carveOnlyStationary = true; obs.carving = true;
                }
            }
            catch (System.Exception e) { Plugin.Log.LogWarning("Deep Forest: a trunk couldn't be made solid: " + e.Message); }
        }

        // Give the ground back. Idempotent; a tree that never appeared is simply removed.
        public void Sink()
        {
            // Guards repeat calls from round events and the duration timeout.
            if (sinkAt >= 0f) return;
            sinkAt = t;
            // Collider and navmesh obstacle go at once rather than with the pivot, so the ground
            // is walkable while the tree sinks.
            if (trunk != null) { Destroy(trunk); trunk = null; }   // hand the ground back the moment it starts to go
            // Nothing was ever shown, so there is no sink animation to play.
            if (!burst) { Destroy(gameObject); return; }           // never got up; drop the hidden pivot
            Fx.Shake(feet, 6f, 0.06f);
        }

        float sinkAt = -1f;
        readonly List<Transform> leaves = new List<Transform>();
        readonly List<Vector3> leafScale = new List<Vector3>();
        readonly List<Renderer> parts = new List<Renderer>();
        void OnDestroy() { All.Remove(this); }
    }
}
