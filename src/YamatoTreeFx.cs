/*
 * Grows a tree of bark and leaf tufts from the ground after a delay, lets it stand, then sinks it
 * back down. Init builds the whole tree hidden under a child transform at the feet. On the first
 * Update after the delay, the tree appears with a sound, a shake and flying dirt. The trunk then
 * rises with an overshoot and the leaves pop in. After Stay seconds the tree sinks over SinkTime,
 * shedding leaf motes, and the object destroys itself at delay + 4.4 s.
 */
using UnityEngine;

namespace JujutsuWand
{
    // A tree of living wood bursts from the ground, canopy spreading above, holds a moment,
    // then sinks away.
    internal class YamatoTreeFx : MonoBehaviour
    {
        private const float Stay = 3.6f;
        private const float SinkTime = 0.8f;

        private Vector3 feet;
        private float size;
        private float delay;
        private float t;
        private bool burst;
        private FMODUnity.EventReference sound;
        private Transform tree;
        private readonly System.Collections.Generic.List<Transform> leaves = new System.Collections.Generic.List<Transform>();
        private readonly System.Collections.Generic.List<Vector3> leafScale = new System.Collections.Generic.List<Vector3>();
        private readonly System.Collections.Generic.List<Renderer> parts = new System.Collections.Generic.List<Renderer>();
        private bool partsHidden;
        private ParticleSystem bits;

        public void Init(Vector3 feet, float size, float delay, FMODUnity.EventReference sound)
        {
            this.feet = feet;
            // The size scales every part of the tree.
            this.size = Mathf.Clamp(size, 0.6f, 6f);
            this.delay = Mathf.Clamp(delay, 0f, 3f);
            this.sound = sound;
            transform.position = feet;
            tree = new GameObject("tree").transform;
            tree.SetParent(transform, false);
            Build();
            parts.AddRange(tree.GetComponentsInChildren<Renderer>(true));
            // The tree is hidden until the delay has passed.
            tree.gameObject.SetActive(false);
            bits = Fx.NewParticles(transform, "bits", 200, 0.35f);
        }

        private void Build()
        {
            float s = size;
            // A size of 2 gives 0.2.
            float trunkThick = Mathf.Clamp(0.1f * s, 0.12f, 0.36f);
            // A random sideways lean, growing toward the tip through the mid, top and tip points.
            Vector2 lean = Random.insideUnitCircle * 0.22f * s;
            Vector3 baseAt = Vector3.zero;
            Vector3 mid = new Vector3(lean.x * 0.3f, 0.45f * s, lean.y * 0.3f);
            Vector3 top = new Vector3(lean.x * 0.7f, 0.78f * s, lean.y * 0.7f);
            Vector3 tip = new Vector3(lean.x, s, lean.y);
            Fx.Bone(tree, baseAt, mid, trunkThick, YamatoWood.Bark);
            Fx.Part(tree, PrimitiveType.Sphere, mid, Vector3.one * trunkThick * 0.95f, Vector3.zero, YamatoWood.Bark);
            Fx.Bone(tree, mid, top, trunkThick * 0.8f, YamatoWood.Bark);
            Fx.Part(tree, PrimitiveType.Sphere, top, Vector3.one * trunkThick * 0.75f, Vector3.zero, YamatoWood.Bark);
            Fx.Bone(tree, top, tip, trunkThick * 0.6f, YamatoWood.Bark);
            // A few low roots spreading out at the base
            for (int i = 0; i < 4; i++)
            {
                float a = (i / 4f + Random.Range(-0.08f, 0.08f)) * Mathf.PI * 2f;
                Vector3 dir = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a));
                Fx.Bone(tree, Vector3.up * 0.12f * s, dir * 0.38f * s - Vector3.up * 0.06f, trunkThick * 0.55f, YamatoWood.Bark);
            }
            // Branching canopy — leaf tufts on branches growing out along the upper trunk.
            int count = Random.Range(3, 5);
            for (int i = 0; i < count; i++)
            {
                float a = (i / (float)count + Random.Range(-0.1f, 0.1f)) * Mathf.PI * 2f;
                float along = Random.Range(0.5f, 0.9f);
                // Maps a height fraction onto the trunk piece that holds it, since mid sits at
                // 0.45 and top at 0.78 of the size. For example, along=0.6 is about 45% of the way
                // from mid to top.
                Vector3 grow = along < 0.78f ? Vector3.Lerp(mid, top, (along - 0.45f) / 0.33f) : Vector3.Lerp(top, tip, (along - 0.78f) / 0.22f);
                Vector3 outward = new Vector3(Mathf.Cos(a), Random.Range(0.7f, 1.1f), Mathf.Sin(a)).normalized;
                Vector3 cone = grow + outward * 0.34f * s;
                Fx.Bone(tree, grow, cone, trunkThick * 0.32f, YamatoWood.Bark);
                Leaf(cone, 0.26f * s);
                Leaf(cone + Random.insideUnitSphere * 0.08f * s + Vector3.up * 0.05f * s, 0.2f * s);
            }
            // At the very top of the tree, a cluster of leaf tufts together.
            Leaf(tip, 0.36f * s);
            Leaf(tip + new Vector3(0.10f, -0.05f, 0.08f) * s, 0.28f * s);
            Leaf(tip + new Vector3(-0.09f, 0.03f, -0.07f) * s, 0.26f * s);
        }
        private void Leaf(Vector3 at, float d)
        {
            // A leaf tuft, slightly squashed and scaled at random; it pops in later
            GameObject leaf = Fx.Part(tree, PrimitiveType.Sphere, at, Vector3.one * d, Random.insideUnitSphere * 40f, YamatoWood.Leaves);
            // The final, slightly squashed size is stored in leafScale at the same index as the
            // leaf, and Update scales toward it from zero.
            Vector3 grown = new Vector3(d * Random.Range(0.9f, 1.15f), d * Random.Range(0.75f, 0.95f), d * Random.Range(0.9f, 1.15f));
            leaf.transform.localScale = Vector3.zero;
            leaves.Add(leaf.transform);
            leafScale.Add(grown);
        }
        private static float Back(float k) // back-out overshoot, 0..1
        {
            // Returns 0 at k=0 and 1 at k=1, and passes above 1 in between. At k=0.7, for example,
            // it gives about 1.08.
            k = Mathf.Clamp01(k);
            float c1 = 1.7f;
            float c3 = c1 + 1f;
            float x = k - 1f;
            return 1f + c3 * x * x * x + c1 * x * x;
        }
        private void Update()
        {
            float dt = Time.deltaTime;
            t += dt;
            // Nothing moves or shows before the delay has passed.
            if (t < delay) return;
            float life = t - delay;
            if (!burst)
            {
                burst = true;
                tree.gameObject.SetActive(true);
                // Trees that burst at once play louder than delayed ones.
                Fx.PlayQuiet(sound, feet, delay < 0.2f ? 0.7f : 0.35f);
                Fx.Shake(feet, 7f, 0.08f);
                for (int i = 0; i < 26; i++)
                {
                    Fx.Emit(bits, feet + Random.insideUnitSphere * 0.3f * size + Vector3.up * 0.1f,
                        Random.insideUnitSphere * 1.8f + Vector3.up * Random.Range(1.5f, 4f), Random.Range(0.08f, 0.22f), Random.Range(0.5f, 1f),
                        Random.value < 0.65f ? Fx.YamatoDirt : Fx.YamatoChip);
                }
            }
            if (life >= Stay + SinkTime)
            {
                Object.Destroy(gameObject);
                return;
            }
            // The tree rises over 0.16 s with an overshoot. At life 0 it sits one size below the
            // ground; rise then lifts it and sink lowers it again, down to 1.05 size below at the
            // end.
            float rise = Back(life / 0.16f);
            float sink = Mathf.Clamp01((life - Stay) / SinkTime);
            tree.position = feet - Vector3.up * size * (1f - rise + sink * 1.05f);
            tree.rotation = Quaternion.Euler(Mathf.Sin(life * 1.7f) * 2.2f, 0f, Mathf.Cos(life * 1.3f) * 2.2f);
            // Leaves pop in over 0.25 s, starting 0.08 s after the trunk, and shrink to 40% while
            // sinking.
            float leafPop = Back((life - 0.08f) / 0.25f);
            for (int i = 0; i < leaves.Count; i++)
            {
                if (leaves[i] != null) leaves[i].localScale = leafScale[i] * Mathf.Max(0f, leafPop) * (1f - sink * 0.6f);
            }
            YamatoView.Cull(parts, feet + Vector3.up * size * 0.5f, size, ref partsHidden);
            // While sinking, a frame has a chance of dt*20 to shed a mote, which is about 20 motes
            // per second at typical frame rates.
            if (sink > 0f && Random.value < dt * 20f && leaves.Count > 0)
            {
                // Motes slipping off the canopy as it pulls down
                Transform src = leaves[Random.Range(0, leaves.Count)];
                if (src != null) Fx.Emit(bits, src.position + Random.insideUnitSphere * 0.15f * size, Random.insideUnitSphere * 0.4f + Vector3.down * 0.4f, Random.Range(0.06f, 0.12f), Random.Range(SinkTime, 1.4f), Fx.YamatoLeafGreen);
            }
        }
    }
}
