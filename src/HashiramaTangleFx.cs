using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Deep Forest: the forest pins someone where they're standing. Vines climb around them while
    // they're held frozen, until the roots let go.
    internal class HashiramaTangleFx : MonoBehaviour
    {
        const int Vines = 4;
        const int Links = 6;

        NpcBehaviour npc;
        float seconds, delay, t;
        Vector3 offset;
        float r, h, phase;
        int freezeKey;
        bool started;
        bool partsHidden;
        ParticleSystem bits;

        public void Init(uint npcId, float seconds, float delay)
        {
            npc = YamatoHelpers.NpcById(npcId);

            // Already gone: nothing to hold.
            if (npc == null) { Destroy(gameObject); return; }
            // Clamps bound how long the freeze can last and how long the effect waits before
            // holding.
            this.seconds = Mathf.Clamp(seconds, 0.2f, 60f); this.delay = Mathf.Clamp(delay, 0f, 3f);

            // Track the body by an OFFSET, not by parenting to an animating gameobject.
            Vector3 feet = YamatoHelpers.Feet(npc);
            // Stored as an offset from the root so the vines follow the creature's root without
            // inheriting its animation.
            offset = feet - npc.transform.position;
            Vector3 size = YamatoHelpers.Size(npc.gameObject);
            r = Mathf.Clamp(Mathf.Max(size.x, size.z) * 0.5f + 0.12f, 0.35f, 3.2f);
            h = Mathf.Clamp(size.y * 0.8f, 0.6f, 5f);
            // Derived from the id, so every client spirals the vines from the same starting angle
            // for the same creature.
            phase = (npcId % 360) * Mathf.Deg2Rad;

            // VINES: four stems of a few links each, and a leafy tip at the growing end.
            for (int v = 0; v < 4; v++) for (int k = 0; k < Links; k++)
                links[v * Links + k] = Fx.Part(transform, PrimitiveType.Cylinder, Vector3.zero, Vector3.zero,
                                               Vector3.zero, YamatoWood.Bark).transform;
            for (int v = 0; v < 4; v++)
                tips[v] = Fx.Part(transform, PrimitiveType.Sphere, Vector3.zero, Vector3.zero, Vector3.zero, HashiramaWood.Canopy).transform;
            parts.AddRange(GetComponentsInChildren<Renderer>(true));
            bits = Fx.NewParticles(transform, "bits", 120, 0.3f);
        }

        // A point on vine `v` at height progress u in [0,1], relative to the captured feet. Spirals
        // around the body, narrowing slightly toward the top, the four vines offset from each other.
        Vector3 Point(int v, float u, Vector3 feet)
        {
            // Each vine is a quarter turn from the next and winds 1.2 turns from bottom to top.
            float a = phase + v * Mathf.PI * 0.5f + u * Mathf.PI * 2.4f;
            float rr = r * (1.05f - 0.2f * u);
            // Starts 0.25 below the feet so the vines appear to come out of the ground.
            return feet + new Vector3(Mathf.Cos(a) * rr, -0.25f + u * (h + 0.25f), Mathf.Sin(a) * rr);
        }

        void Update()
        {
            t += Time.deltaTime;
            // On death or removal the effect ends at once; splinters show only if the vines had
            // actually started.
            if (npc == null || npc.IsKilled) { if (npc != null && started) Fx.YamatoSplinters(npc.transform.position + offset + Vector3.up * h * 0.5f, Vector3.up, 10, 1f); Destroy(gameObject); return; }
            if (t < delay) return;

            Vector3 feet = npc.transform.position + offset;
            if (!started)
            {
                started = true;
                // The hold starts before the first link is drawn.
                freezeKey = YamatoFreeze.Add(npc, seconds);
                if (bits != null)
                    for (int i = 0; i < 18; i++)
                        Fx.Emit(bits, feet + UnityEngine.Random.insideUnitSphere * r + Vector3.up * 0.1f,
                                UnityEngine.Random.insideUnitSphere * 1.4f + Vector3.up * UnityEngine.Random.Range(1.5f, 3.5f),
                                UnityEngine.Random.Range(0.08f, 0.2f), UnityEngine.Random.Range(0.5f, 0.9f),
                                UnityEngine.Random.value < 0.6f ? Fx.YamatoDirt : Fx.YamatoChip);
            }

            float age = t - delay;
            // Grows over 0.45 s, then withdraws over 0.5 s once the hold time is reached; grow is
            // the drawn fraction of each vine.
            float grow = Fx.Smooth(age / 0.45f) * (1f - Fx.Smooth((age - seconds) / 0.5f));
            for (int v = 0; v < 4; v++)
            {
                // A half-drawn vine shows only the links it has reached.
                for (int k = 0; k < Links; k++)
                {
                    Transform link = links[v * Links + k];
                    // The link's end is capped by grow, so the top link is drawn partly while the
                    // vine is still climbing.
                    float from = k / (float)Links, to = Mathf.Min((k + 1) / (float)Links, grow);
                    if (to <= from) { link.localScale = Vector3.zero; continue; }
                    float gap = Mathf.Lerp(0.16f, 0.07f, from) * Mathf.Clamp(r, 0.6f, 1.6f);
                    Fx.PlaceBone(link, Point(v, from, feet), Point(v, to, feet), gap);
                }
                tips[v].position = Point(v, Mathf.Max(0.01f, grow), feet);
                tips[v].localScale = Vector3.one * 0.32f * Mathf.Clamp(r, 0.6f, 1.6f) * Mathf.Clamp01(grow * 1.5f);
            }

            YamatoView.Cull(parts, feet + Vector3.up * h * 0.5f, r + h + 0.5f, ref partsHidden);

            // A beat past its own time the vines have withdrawn and the effect ends.
            if (age >= seconds + 0.5f) Destroy(gameObject);
        }

        void OnDestroy()
        {
            // Removes only this effect's key so overlapping freezes on the same creature are kept.
            if (npc != null && freezeKey != 0) YamatoFreeze.Remove(npc, freezeKey);
            freezeKey = 0;
        }

        readonly Transform[] links = new Transform[Vines * Links];
        readonly Transform[] tips = new Transform[Vines];
        readonly List<Renderer> parts = new List<Renderer>();
    }
}
