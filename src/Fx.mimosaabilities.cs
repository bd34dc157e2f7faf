/*
 * Two effects: a one-shot vine lash that lasts 0.44 s between two points, and a planted flower
 * driven by static calls keyed by an int id. Bud creates the plant or reuses the live one, Snap
 * opens it into a jawed head at a point and resets its lifetime, Bite reopens the jaws briefly,
 * and Wither shrinks it away. A static dictionary holds at most one live plant per id so repeated
 * calls drive the same instance; the entry is removed in OnDestroy. A plant also destroys itself 3
 * s after its duration ends, or on any round start or end.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JujutsuWand
{
    // Mimosa Tag: a vine straight from her palm — it reaches, lashes, retracts. Curved green, spiked.
    internal class MimosaWhipFx : MonoBehaviour
    {
        /// <summary>
        /// Number of points along the vine; At is sampled at k = i / (N - 1).
        /// </summary>
        const int N = 28;
        Vector3 from, to;
        float t;
        LineRenderer whip;
        readonly List<LineRenderer> thorns = new List<LineRenderer>();
        ParticleSystem leaves;

        public void Init(Vector3 from, Vector3 to)
        {
            this.from = from; this.to = to;
            whip = Fx.NewLine(transform, "whip");
            whip.positionCount = N;
            for (int i = 0; i < 9; i++) thorns.Add(Fx.NewLine(transform, "thorn"));
            leaves = Fx.NewParticles(transform, "leaves", 60, 0.6f);
        }

        /// <summary>
        /// k runs 0 to 1 along the vine and reach is the current extension. The point lies at k *
        /// reach of the full distance, plus a sideways wave of three half-periods travelling at 25
        /// rad/s, damped by sin(k pi) so both ends stay on the line, plus an upward arch of 0.3
        /// that vanishes at full reach. At k = 0.5 and reach 0.5 that is 25% of the way out and
        /// 0.15 up.
        /// </summary>
        Vector3 At(float k, float reach, Vector3 side, Vector3 up)
        {
            float along = k * reach;
            float whip = Mathf.Sin(k * Mathf.PI * 3f - t * 25f) * 0.25f * Mathf.Sin(k * Mathf.PI);
            return from + (to - from).normalized * along * Vector3.Distance(from, to)
                + side * whip + up * Mathf.Sin(k * Mathf.PI) * 0.3f * (1f - reach);
        }

        void Update()
        {
            t += Time.deltaTime;
            if (t > 0.44f) { Destroy(gameObject); return; }
            // life eases from 0 to 1 over 0.14 s by a quarter sine, then falls linearly to 0 at t
            // = 0.44, the destroy time.
            float life = t < 0.14f ? Mathf.Sin(t / 0.14f * Mathf.PI * 0.5f) : 1f - (t - 0.14f) / 0.3f;
            Vector3 dir = (to - from).normalized;
            // When from to to points straight up or down, this cross product is zero, and the wave
            // and arch both vanish.
            Vector3 side = Vector3.Cross(Vector3.up, dir).normalized;
            Vector3 up = Vector3.Cross(dir, side);
            for (int i = 0; i < N; i++) whip.SetPosition(i, At(i / (float)(N - 1), life, side, up));
            whip.widthCurve = AnimationCurve.Linear(0f, 0.07f, 1f, 0.025f);
            whip.startColor = whip.endColor = Fx.MimosaLeaf;
            for (int i = 0; i < thorns.Count; i++)
            {
                // Thorns sit at evenly spaced interior fractions 0.1 to 0.9, alternating sides and
                // tilted upward, each 0.12 long.
                float k = (i + 1f) / (thorns.Count + 1);
                Vector3 p = At(k, life, side, up);
                Vector3 bend = (i % 2 == 0 ? side : -side) * 0.7f + up * 0.5f;
                thorns[i].SetPosition(0, p);
                thorns[i].SetPosition(1, p + bend.normalized * 0.12f);
                Fx.SetLine(thorns[i], Fx.MimosaLeafDark, 1f, 0.025f);
            }
            // Leaves burst only between 0.112 s and 0.19 s, around the 0.14 s peak, four per
            // frame, at Lerp(from, to, life), which equals At(1, life), the vine's tip.
            if (t < 0.19f && t > 0.112f)
            {
                for (int i = 0; i < 4; i++)
                    Fx.Emit(leaves, Vector3.Lerp(from, to, life), Random.insideUnitSphere * 2f,
                        Random.Range(0.04f, 0.08f), 0.7f, Random.value < 0.5f ? Fx.MimosaLeaf : Fx.MimosaPetal);
            }
        }
    }

    // Mimosa Headbang: a planted carnivorous flower growing at her feet, with a mouth (the trap).
    internal class MimosaPlantFx : MonoBehaviour
    {
        /// <summary>
        /// Registry of the live plant for each caller-chosen id.
        /// </summary>
        static readonly Dictionary<int, MimosaPlantFx> Active = new Dictionary<int, MimosaPlantFx>();
        int id;
        /// <summary>
        /// Time.time after which Update destroys the plant, set to the duration plus 3 s.
        /// </summary>
        float until;
        float t;
        Transform root, bud, stem, jawTop, jawBottom, head;
        bool snapped;
        float snapT;
        /// <summary>
        /// Starts at -10 so sinceBite is large and no jaw reopen happens before the first Bite.
        /// </summary>
        float biteAt = -10f;
        bool withering;
        float witherT;
        Vector3 preyAt;
        ParticleSystem bits;
        readonly List<Material> owned = new List<Material>();

        /// <summary>
        /// Creates nothing and returns null when Fx.LineMaterial is null. The p != null test uses
        /// Unity's destroyed-object check, so a stale entry is replaced by a new plant.
        /// </summary>
        static MimosaPlantFx Make(int id, Vector3 at, float seconds)
        {
            if (Fx.LineMaterial == null) return null;
            MimosaPlantFx p;
            // A reused plant keeps its own position and until; only Snap overwrites them
            // afterwards.
            if (Active.TryGetValue(id, out p) && p != null) return p;
            MimosaPlantFx fx = new GameObject("MOD_MimosaPlant").AddComponent<MimosaPlantFx>();
            fx.id = id;
            fx.transform.position = at;
            fx.until = Time.time + seconds + 3f;
            fx.Build();
            Active[id] = fx;
            return fx;
        }

        /// <summary>
        /// Calling Bud for an id that already has a live plant changes nothing.
        /// </summary>
        public static void Bud(int id, Vector3 at, float seconds)
        {
            Make(id, at, seconds);
        }

        /// <summary>
        /// Works with or without an earlier Bud: it creates the plant if needed, then moves it to
        /// at and sets its end to hold plus 3 s.
        /// </summary>
        public static void Snap(int id, Vector3 at, float hold)
        {
            MimosaPlantFx p = Make(id, at, hold);
            if (p == null) return;
            p.until = Time.time + hold + 3f;
            p.snapped = true;
            p.snapT = 0f;
            p.preyAt = at;
            p.transform.position = at;
            // The bud opens out into the mouth.
            if (p.bud != null) p.bud.gameObject.SetActive(false);
            if (p.head != null) p.head.gameObject.SetActive(true);
            // A one-time burst of 20 dirt bits at the snap point.
            for (int j = 0; j < 20; j++)
                Fx.Emit(p.bits, at + Random.insideUnitSphere * 0.5f,
                    Random.insideUnitSphere * 3f + Vector3.up * 2f, Random.Range(0.05f, 0.12f),
                    0.8f, Fx.DirtColor);
        }

        /// <summary>
        /// Only records the time; Update reads it in the snapped branch, so a bite before Snap
        /// shows nothing.
        /// </summary>
        public static void Bite(int id)
        {
            MimosaPlantFx p;
            if (Active.TryGetValue(id, out p) && p != null) p.biteAt = Time.time;
        }

        /// <summary>
        /// Ignored once withering has begun, so repeated calls don't restart the shrink.
        /// </summary>
        public static void Wither(int id)
        {
            MimosaPlantFx p;
            if (Active.TryGetValue(id, out p) && p != null && !p.withering)
            {
                p.withering = true;
                p.witherT = 0f;
            }
        }

        /// <summary>
        /// Each material made here is tracked in owned and destroyed in OnDestroy.
        /// </summary>
        Material M(Color c, float glow)
        {
            Material m = Fx.Solid(c, glow, false);
            owned.Add(m);
            return m;
        }

        void Build()
        {
            Material leaf = M(Fx.MimosaLeaf, 0.05f);
            Material leafD = M(Fx.MimosaLeafDark, 0.02f);
            Material petal = M(Fx.MimosaPetal, 0.25f);
            Material mouth = M(new Color(0.75f, 0.12f, 0.25f, 1f), 0.4f);
            Material tooth = M(new Color(0.95f, 0.93f, 0.8f, 1f), 0.1f);

            // Every growth, snap and wither animation scales root rather than the plant object
            // itself.
            root = new GameObject("root").transform;
            root.SetParent(transform, false);

            // Rosette of flat leaves
            for (int i = 0; i < 6; i++)
                Fx.Part(root, PrimitiveType.Sphere,
                    Quaternion.Euler(0f, i * 60f, 0f) * new Vector3(0f, 0.03f, 0.35f),
                    new Vector3(0.28f, 0.04f, 0.6f), new Vector3(0f, i * 60f, 0f),
                    i % 2 == 0 ? leaf : leafD);

            // Stem
            stem = new GameObject("stem").transform;
            stem.SetParent(root, false);
            Fx.Part(stem, PrimitiveType.Cylinder, new Vector3(0f, 0.5f, 0f),
                new Vector3(0.18f, 0.5f, 0.18f), Vector3.zero, leaf);
            // The stem starts at 40% height; the snap animation stretches it to full.
            stem.localScale = new Vector3(1f, 0.4f, 1f);

            // Bud — the closed head, shown while she charges
            bud = new GameObject("bud").transform;
            bud.SetParent(root, false);
            bud.localPosition = new Vector3(0f, 0.45f, 0f);
            Fx.Part(bud, PrimitiveType.Sphere, Vector3.zero, new Vector3(0.35f, 0.5f, 0.35f), Vector3.zero, petal);
            for (int i = 0; i < 4; i++)
                Fx.Part(bud, PrimitiveType.Sphere, Quaternion.Euler(0f, i * 90f, 0f) * new Vector3(0f, -0.08f, 0.12f),
                    new Vector3(0.18f, 0.4f, 0.08f), new Vector3(-15f, i * 90f, 0f), leafD);

            // Head — a wide jaw rig with teeth (her own mouth). Hidden until she snaps.
            head = new GameObject("head").transform;
            head.SetParent(root, false);
            head.localPosition = new Vector3(0f, 1.1f, 0f);
            jawBottom = new GameObject("jawB").transform;
            jawBottom.SetParent(head, false);
            jawTop = new GameObject("jawT").transform;
            jawTop.SetParent(head, false);
            // Both jaws come from the same loop; side flips the y offsets so the top jaw's parts
            // sit above the hinge and the bottom jaw's below.
            foreach (Transform jaw in new Transform[] { jawTop, jawBottom })
            {
                float side = (jaw == jawTop) ? 1f : -1f;
                Fx.Part(jaw, PrimitiveType.Sphere, new Vector3(0f, side * 0.12f, 0.35f),
                    new Vector3(1.1f, 0.3f, 1f), Vector3.zero, leaf);
                // Red mouth lip on the inner face
                Fx.Part(jaw, PrimitiveType.Sphere, new Vector3(0f, side * 0.06f, 0.35f),
                    new Vector3(0.95f, 0.18f, 0.85f), Vector3.zero, mouth);
                // Teeth along the inner edge, pointing inward.
                for (int i = 0; i < 9; i++)
                {
                    // Nine teeth spread over plus or minus 0.45 pi (81 degrees) on an arc centered
                    // 0.35 forward, each turned to face along its angle; i = 0 gives -0.45 pi.
                    float a = (i / 8f - 0.5f) * Mathf.PI * 0.9f;
                    Fx.Part(jaw, PrimitiveType.Cube, new Vector3(Mathf.Sin(a) * 0.48f, -side * 0.02f, 0.35f + Mathf.Cos(a) * 0.45f),
                        new Vector3(0.05f, 0.16f, 0.05f), new Vector3(0f, a * Mathf.Rad2Deg, 0f), tooth);
                }
                // Tongue inside the mouth
                for (int i = 0; i < 5; i++)
                    Fx.Part(jaw, PrimitiveType.Sphere, new Vector3((i - 2) * 0.22f, side * 0.24f, 0.25f),
                        new Vector3(0.12f, 0.06f, 0.2f), Vector3.zero, petal);
            }
            head.gameObject.SetActive(false);
            bits = Fx.NewParticles(transform, "bits", 120, 1.2f);
            // The root starts almost at zero so the bud grows out of the ground; Update scales it
            // to full over 0.4 s (t * 2.5).
            root.localScale = Vector3.one * 0.01f;
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        void Kill()
        {
            if (this != null) Destroy(gameObject);
        }

        void Update()
        {
            t += Time.deltaTime;
            // The lifetime check runs before the wither branch, so a wither still in progress ends
            // when until passes.
            if (Time.time > until) { Destroy(gameObject); return; }
            if (withering)
            {
                witherT += Time.deltaTime;
                float wk = Mathf.Clamp01(witherT / 0.9f);
                // Over 0.9 s the root flattens to 10% height while its overall scale falls as 1 -
                // wk squared, floored at 0.01; at wk = 0.5 that is a 0.55 height factor times 0.75
                // overall.
                root.localScale = new Vector3(1f, 1f - wk * 0.9f, 1f) * Mathf.Max(0.01f, 1f - wk * wk);
                if (head != null) head.localRotation = Quaternion.Euler(wk * 60f, 0f, 0f);
                if (wk >= 1f) { Destroy(gameObject); return; }
                // While withering, no other animation runs.
                return;
            }

            if (!snapped)
            {
                // t counts from creation, so a bud that has existed 0.4 s or longer is already at
                // full size.
                root.localScale = Vector3.one * Mathf.Min(1f, t * 2.5f);
                bud.localScale = Vector3.one * (1f + Mathf.Sin(t * 2f) * 0.05f);
                bud.localRotation = Quaternion.Euler(Mathf.Sin(t * 1.3f) * 6f, 0f, Mathf.Cos(t * 1.1f) * 6f);
            }
            else
            {
                snapT += Time.deltaTime;
                float up = Mathf.Clamp01(snapT / 0.2f);
                // On a snap the root jumps from 0.3 to 1.25 over 0.2 s, whatever size the bud had
                // reached.
                root.localScale = Vector3.one * Mathf.Lerp(0.3f, 1.25f, up);
                stem.localScale = new Vector3(1f, Mathf.Lerp(0.4f, 1f, up), 1f);
                // Jaws: a fast open, then they close; each bite reopens them briefly.
                float open = snapT < 0.18f ? 50f * up : Mathf.Lerp(50f, 6f, Mathf.Clamp01((snapT - 0.18f) / 0.08f));
                float sinceBite = Time.time - biteAt;
                // A bite adds a sine bump peaking at 30 degrees 0.125 s after it; Max means it can
                // only widen the jaws.
                if (sinceBite < 0.25f) open = Mathf.Max(open, Mathf.Sin(sinceBite / 0.25f * Mathf.PI) * 30f);
                jawTop.localRotation = Quaternion.Euler(-open, 0f, 0f);
                // The bottom jaw turns the opposite way at 40% of the angle.
                jawBottom.localRotation = Quaternion.Euler(open * 0.4f, 0f, 0f);
                head.localRotation = Quaternion.Euler(Mathf.Sin(t * 5f) * 3f, Mathf.Sin(t * 3f) * 8f, 0f);
                // Bits are emitted on each frame within 0.05 s of a bite.
                if (sinceBite < 0.05f)
                    for (int i = 0; i < 3; i++)
                        Fx.Emit(bits, head.position + Random.insideUnitSphere * 0.3f,
                            Random.insideUnitSphere * 2f, 0.06f, 0.5f, Fx.MimosaPetal);
            }
        }

        void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
            MimosaPlantFx p;
            // The entry is removed only if it still points to this instance, so a newer plant
            // registered under the same id stays listed.
            if (Active.TryGetValue(id, out p) && p == this) Active.Remove(id);
            foreach (Material m in owned) if (m != null) Destroy(m);
        }
    }
}
