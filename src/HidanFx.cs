/*
 * Builds short-lived visual effects from a generated texture, primitive shapes, line renderers,
 * particles and lights. HidanLook makes one shared procedural crack texture on first use and a
 * material over it, offers a helper for lines that lie flat on the floor, and finds aim points on
 * an NPC, a pawn or a bare networked object by id. HidanScytheFx, once Init runs, assembles a
 * scythe from primitives, then each frame moves and spins it along HidanScythePath, draws a
 * sagging cable from the caster's hand to its handle end, and keeps a short trail behind its tip,
 * before destroying itself and the materials it made. HidanScytheFx needs Init before its first
 * Update, since Update reads the scythe, cable and trail that Init builds. HidanSparkFx emits one
 * burst of sparks with a fading light and removes itself after a fixed time.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using YAPYAP;

namespace JujutsuWand
{
    // shared look: a cracked obsidian skin, floor lines and target points
    internal static class HidanLook
    {
        /// <summary>
        /// cached texture, built on the first read of Cracks and shared afterwards; HideAndDontSave
        /// keeps it out of scene saves and unloads
        /// </summary>
        private static Texture2D cracks;

        // a stone slab netted with deep red hairline cracks - the obsidian blade's skin
        public static Texture2D Cracks
        {
            get
            {
                // every caller gets this same texture, so destroying it from one material would
                // blank all the others
                if (cracks != null)
                    return cracks;
                const int s = 64;
                Texture2D t = new Texture2D(s, s, TextureFormat.RGBA32, false) { name = "MOD_HidanCracks", hideFlags = HideFlags.HideAndDontSave };
                t.wrapMode = TextureWrapMode.Repeat;
                t.filterMode = FilterMode.Point;
                // a fixed seed makes the pattern come out identical whenever it is built
                System.Random r = new System.Random(6161);
                Color[] px = new Color[s * s];
                for (int i = 0; i < px.Length; i++)
                {
                    // background noise: each texel is a near-black grey from 0.06 to 0.11, tinted
                    // faintly red by the 1.05/0.95 channel weights
                    float n = 0.06f + (float)r.NextDouble() * 0.05f;
                    px[i] = new Color(n * 1.05f, n * 0.95f, n * 0.95f, 1f);
                }
                int k;
                int d;
                // 11 random walks, each from a random texel and heading, taking 14 to 35 unit
                // steps (r.Next(22) gives 0 to 21) and turning up to 0.55 radians either way per
                // step
                for (int line = 0; line < 11; line++)
                {
                    float x = r.Next(s);
                    float y = r.Next(s);
                    float heading = (float)(r.NextDouble() * System.Math.PI * 2);
                    int min;
                    min = 14 + r.Next(22);
                    for (d = 0; d < min; d++)
                    {
                        heading += (float)(r.NextDouble() - 0.5) * 1.1f;
                        x += Mathf.Cos(heading);
                        y += Mathf.Sin(heading);
                        // wraps into 0..63 even for negative coordinates, so cracks cross the
                        // edges and the texture tiles seamlessly: x = -1.3 floors to -2, -2 % 64
                        // is -2, plus 64 and % 64 gives 62
                        k = ((int)Mathf.Floor(x) % s + s) % s;
                        int j = ((int)Mathf.Floor(y) % s + s) % s;
                        px[j * s + k] = new Color(0.95f, 0.16f, 0.07f, 1f);
                        int k2 = (k + 1) % s;
                        if (px[j * s + k2].r < 0.3f)
                            px[j * s + k2] = new Color(0.36f, 0.05f, 0.04f, 1f);
                    }
                }
                t.SetPixels(px);
                // uploads to the GPU without generating mipmaps and without marking the texture
                // non-readable
                t.Apply(false, false);
                cracks = t;
                return cracks;
            }
        }

        public static Material RitualSkin()
        {
            // white base so the texture keeps its own colours, tiled twice each way, with a faint
            // dark-red emission
            Material m = Fx.Solid(Color.white, 0f, false);
            Fx.SetMainTexture(m, Cracks, new Vector2(2f, 2f));
            Fx.SetEmission(m, new Color(0.09f, 0.01f, 0.01f, 1f));
            return m;
        }

        // a thin line laid flat on the floor
        public static LineRenderer FloorLine(Transform parent, string name, int points, bool loop)
        {
            LineRenderer line = Fx.NewLine(parent, name);
            // with TransformZ the ribbon faces along the transform's Z axis, which the 90 degree X
            // rotation turns vertical, so the line lies flat
            line.alignment = LineAlignment.TransformZ;
            line.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
            line.positionCount = points;
            line.loop = loop;
            line.numCapVertices = 0;
            line.numCornerVertices = 1;
            return line;
        }

        /// <summary>
        /// forwards straight to HidanUtil
        /// </summary>
        public static Pawn PawnById(uint id)
        {
            return HidanUtil.PawnById(id);
        }

        // world position of the point to aim at: above the head if there is one, otherwise chest height
        public static bool TargetPoint(uint id, out Vector3 top, out Vector3 middle)
        {
            // both outputs are zeroed first, so every false return leaves them at zero
            top = middle = Vector3.zero;
            Mirror.NetworkIdentity identity = HidanUtil.IdentityById(id);
            if (identity == null || !identity.gameObject.activeInHierarchy)
                return false;
            NpcBehaviour npc = identity.GetComponent<NpcBehaviour>();
            if (npc != null)
            {
                if (npc.IsKilled)
                    return false;
                middle = npc.CenterPosition;
                // for an NPC the top sits above the centre by the centre's height over the feet
                // (at least 0.3) plus 0.45: a centre 1.0 above the feet gives a top 1.45 above the
                // centre
                top = middle + Vector3.up * (Mathf.Max(0.3f, middle.y - npc.transform.position.y) + 0.45f);
                return true;
            }
            Pawn pawn = identity.GetComponent<Pawn>();
            if (pawn != null)
            {
                if (pawn.IsDead)
                    return false;
                Vector3 head = Bones.Position(pawn, HumanBodyBones.Head);
                middle = Bones.Position(pawn, HumanBodyBones.Chest);
                // for a pawn the 0.55 lift is scaled by the vertical scale clamped to 0.3..3, so a
                // pawn scaled 5 gets 1.65 above its head
                top = head + Vector3.up * 0.55f * Mathf.Clamp(pawn.transform.lossyScale.y, 0.3f, 3f);
                return true;
            }
            // any other object: middle one metre above its origin, top two metres
            middle = identity.transform.position + Vector3.up;
            top = middle + Vector3.up;
            return true;
        }
    }

    // a spinning scythe flung along its path on a cable from the caster's hand, its tip leaving a trail
    internal class HidanScytheFx : MonoBehaviour
    {
        private Pawn caster;
        private Vector3 start;
        private float yaw;
        private float radius;
        private float seconds;
        private float sweep;
        private float size;
        /// <summary>
        /// seconds elapsed since Init, driving path progress, spin and fades
        /// </summary>
        private float t;

        private Transform scythe;
        private Transform handleEnd;
        private Transform tip;
        private LineRenderer cable;
        private LineRenderer trail;
        /// <summary>
        /// rolling window of recent tip positions, oldest first, at most 14
        /// </summary>
        private readonly List<Vector3> trailPoints = new List<Vector3>();
        /// <summary>
        /// every material made by Mat, destroyed in OnDestroy
        /// </summary>
        private readonly List<Material> materials = new List<Material>();

        public void Init(Pawn caster, Vector3 start, float yaw, float radius, float seconds, float sweep)
        {
            this.caster = caster;
            this.start = start;
            this.yaw = yaw;
            this.radius = radius;
            // floored at 0.2 so t / seconds stays well defined
            this.seconds = Mathf.Max(0.2f, seconds);
            // only the direction is kept; zero counts as positive
            this.sweep = sweep >= 0f ? 1f : -1f;
            // scale factor from the caster's world height scale, clamped to 0.4..2.5, or 1 with no
            // caster
            size = caster != null ? Mathf.Clamp(caster.transform.lossyScale.y, 0.4f, 2.5f) : 1f;

            // Build must run before Place, which moves the scythe it creates
            Build();

            cable = Fx.NewLine(transform, "cable");
            cable.positionCount = 14;
            cable.numCapVertices = 0;
            Fx.SetLine(cable, new Color(0.1f, 0.09f, 0.09f, 1f), 1f, 0.03f * size);

            trail = Fx.NewLine(transform, "trail");
            trail.positionCount = 0;
            // width and alpha both rise from zero at the oldest point to full at the newest, so
            // the trail tapers off behind the tip
            trail.widthCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            Gradient g = new Gradient();
            g.SetKeys(new[] { new GradientColorKey(new Color(0.8f, 0.82f, 0.86f), 0f), new GradientColorKey(Color.white, 1f) },
                      new[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(0.45f, 1f) });
            trail.colorGradient = g;
            trail.widthMultiplier = 0.12f * size;

            // puts the scythe at the path start at once rather than leaving it at the object
            // origin until the first Update
            Place();
        }

        private Material Mat(Color c, float glow, float smooth)
        {
            Material m = Fx.Solid(c, glow, false);
            Fx.SetSmoothness(m, smooth, -1f);
            materials.Add(m);
            return m;
        }

        private void Build()
        {
            scythe = new GameObject("scythe").transform;
            scythe.SetParent(transform, false);
            Transform base_ = new GameObject("model").transform;
            // handle runs along -y, grip at the origin, the blade hooking over the top
            const float handleTop = 0.8f; // shaft top
            const float handleBase = -0.84f;
            base_.SetParent(scythe, false);
            base_.localPosition = new Vector3(-0.3f, -0.45f, 0f); // pommel just past the holder's hand
            base_.localScale = Vector3.one;

            Material steel = Mat(new Color(0.4f, 0.42f, 0.46f, 1f), 0.04f, 0.65f);
            Material edge = Mat(new Color(0.84f, 0.86f, 0.9f, 1f), 0.08f, 0.8f);
            Material dark = Mat(new Color(0.17f, 0.17f, 0.19f, 1f), 0f, 0.4f);
            Material wood = Mat(new Color(0.34f, 0.26f, 0.19f, 1f), 0f, 0.15f);
            Material wrap = Mat(new Color(0.15f, 0.1f, 0.08f, 1f), 0f, 0.1f);

            // shaft
            Fx.Bone(base_, new Vector3(0f, -0.82f, 0f), new Vector3(0f, handleTop, 0f), 0.055f, wood);
            // leather wrap, binding the hand
            for (int i = 0; i < 4; i++)
                Fx.Part(base_, PrimitiveType.Cylinder, new Vector3(0f, -0.62f + i * 0.09f, 0f), new Vector3(0.068f, 0.025f, 0.068f), Vector3.zero, wrap);
            // collar where shaft meets blade
            Fx.Part(base_, PrimitiveType.Cylinder, new Vector3(0f, 0.77f, 0f), new Vector3(0.085f, 0.05f, 0.085f), Vector3.zero, dark);
            // pommel bump at the end
            Fx.Part(base_, PrimitiveType.Sphere, new Vector3(0f, handleBase, 0f), new Vector3(0.08f, 0.08f, 0.08f), Vector3.zero, dark);
            // a flat disc just beyond the pommel
            Fx.Part(base_, PrimitiveType.Cylinder, new Vector3(0f, handleBase - 0.08f, 0f), new Vector3(0.1f, 0.012f, 0.1f), new Vector3(90f, 0f, 0f), dark);

            // the cable's end on the scythe
            handleEnd = new GameObject("cableEnd").transform;
            handleEnd.SetParent(base_, false);
            // the cable anchor sits just past the pommel, below the handle base at -0.84
            handleEnd.localPosition = new Vector3(0f, -0.95f, 0f);

            // the blade: a long leaf that rises above the shaft's end and tapers to a tip
            const int leaf = 8;
            // the blade is 8 cubes, each spanning two neighbouring BladePoint samples: centred on
            // their midpoint, rotated about z to the chord angle, 8% longer than the chord so
            // joints overlap, and narrowing from 0.2 to 0.035
            Vector3 prev = BladePoint(0f);
            for (int i = 1; i <= leaf; i++)
            {
                float k = (float)i / leaf;
                Vector3 p = BladePoint(k);
                Vector3 d = p - prev;
                float width = Mathf.Lerp(0.2f, 0.035f, k);
                float angle = Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg;
                Vector3 mid = (p + prev) * 0.5f;
                Fx.Part(base_, PrimitiveType.Cube, mid, new Vector3(d.magnitude * 1.08f, width, 0.022f), new Vector3(0f, 0f, angle), steel);
                // a keen line along its lower edge
                Vector3 outer = Quaternion.Euler(0f, 0f, angle) * new Vector3(0f, -width * 0.5f + 0.012f, 0f);
                // the edge strip is pushed along the segment's own down direction to its lower rim
                Fx.Part(base_, PrimitiveType.Cube, mid + outer, new Vector3(d.magnitude * 1.08f, 0.026f, 0.026f), new Vector3(0f, 0f, angle), edge);
                prev = p;
            }

            tip = new GameObject("tip").transform;
            tip.SetParent(base_, false);
            // a marker at the blade end whose world position feeds the trail
            tip.localPosition = BladePoint(1f);

            // a short claw curving off the other side of the shaft's top
            Vector3[] claw = { new Vector3(0f, 0.83f, 0f), new Vector3(-0.15f, 0.88f, 0f), new Vector3(-0.25f, 0.8f, 0f), new Vector3(-0.27f, 0.67f, 0f) };
            // three segments along the claw points, narrowing from 0.055 to 0.025
            for (int i = 1; i < claw.Length; i++)
            {
                Vector3 d = claw[i] - claw[i - 1];
                float angle = Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg;
                float width = Mathf.Lerp(0.07f, 0.025f, (float)i / (claw.Length - 1));
                Fx.Part(base_, PrimitiveType.Cube, (claw[i] + claw[i - 1]) * 0.5f, new Vector3(d.magnitude * 1.1f, width, 0.024f), new Vector3(0f, 0f, angle), steel);
            }
            // Update overrides this scale every frame with its grow and fade factors
            scythe.localScale = Vector3.one * size;
        }

        // centre-line of the blade, from its foot (k = 0) to the tip (k = 1) - a small rise, then a drop towards the tip
        private static Vector3 BladePoint(float k)
        {
            // x runs from 0.04 to 1.04; y starts at 0.84 and ends near 0.485 (0.84 + 0.08 *
            // sin(0.7 pi), about 0.065, minus 0.42)
            float x = 0.04f + k * 1f;
            float y = 0.84f + 0.08f * Mathf.Sin(k * Mathf.PI * 0.7f) - 0.42f * k * k * k;
            return new Vector3(x, y, 0f);
        }

        private void Place()
        {
            // path progress from 0 to 1, held at 1 once the time is up
            float f = Mathf.Clamp01(t / seconds);
            // adds a hop that peaks at 0.18 halfway along the path
            Vector3 foot = HidanScythePath.At(start, yaw, radius, sweep, f) + Vector3.up * (0.18f * Mathf.Sin(f * Mathf.PI));
            // 1100 degrees per second in the sweep's direction: half a second gives 550 degrees
            float spin = t * 1100f * sweep;
            scythe.position = foot;
            // first lays the model flat with 90 degrees about X, then spins it about world up
            scythe.rotation = Quaternion.Euler(0f, spin, 0f) * Quaternion.Euler(90f, 0f, 0f);
        }

        private void Update()
        {
            t += Time.deltaTime;
            // lingers 0.35 s past the path time so the fade can finish
            if (t > seconds + 0.35f)
            {
                Destroy(gameObject);
                return;
            }
            Place();
            float f = Mathf.Clamp01(t / seconds);
            // fade holds at 1 until seconds, then falls to 0 over 0.2 s; grow reaches 1 in 0.08 s;
            // the scale takes the smaller, kept above zero by the 0.01 floor: 0.1 s past the end
            // gives half size
            float fade = 1f - Mathf.Clamp01((t - seconds) / 0.2f);
            float grow = Mathf.Clamp01(t / 0.08f);
            scythe.localScale = Vector3.one * (size * Mathf.Min(grow, Mathf.Max(0.01f, fade)));

            // the cable falls back to the start point when there is no caster
            Vector3 from = caster != null ? Bones.Hand(caster, false) : start;
            Vector3 to = handleEnd != null ? handleEnd.position : scythe.position;
            float slack = Vector3.Distance(from, to);
            for (int i = 0; i < cable.positionCount; i++)
            {
                float k = (float)i / (cable.positionCount - 1);
                // sags in a sine arch by 7% of the span, easing to 40% of that by the path's end:
                // a 4 m span sags 0.28 m at the middle at the start
                Vector3 p = Vector3.Lerp(from, to, k) - Vector3.up * (Mathf.Sin(k * Mathf.PI) * slack * 0.07f * (1f - 0.6f * f));
                cable.SetPosition(i, p);
            }
            // restyled each frame with fade where Init passed 1
            Fx.SetLine(cable, new Color(0.1f, 0.09f, 0.09f, 1f), fade, 0.03f * size);

            // tip points are recorded until fade drops to 0.5, 0.1 s after the end; after that one
            // old point is dropped per frame, so the trail shrinks away
            if (tip != null && fade > 0.5f)
            {
                trailPoints.Add(tip.position);
                if (trailPoints.Count > 14)
                    trailPoints.RemoveAt(0);
            }
            else if (trailPoints.Count > 0)
                trailPoints.RemoveAt(0);
            trail.positionCount = trailPoints.Count;
            for (int i = 0; i < trailPoints.Count; i++)
                trail.SetPosition(i, trailPoints[i]);
        }

        /// <summary>
        /// frees only the materials from Mat; the shared crack texture is left alone
        /// </summary>
        private void OnDestroy()
        {
            foreach (Material m in materials)
                if (m != null)
                    Destroy(m);
        }
    }

    // a quick burst: sparks scatter and a brief flash of light at a spot
    internal class HidanSparkFx : MonoBehaviour
    {
        private ParticleSystem ps;
        private Light glow;
        private float t;

        public void Init(Vector3 at, float size, Color color)
        {
            transform.position = at;
            ps = Fx.NewParticles(transform, "sparks", 80, 0.7f);
            // 14 sparks per unit of size, rounded and kept within 6..60: size 2 gives 28
            int count = Mathf.Clamp(Mathf.RoundToInt(14f * size), 6, 60);
            for (int i = 0; i < count; i++)
            {
                Vector3 dir = Random.onUnitSphere;
                // bends every direction upward, with y from 0.2 to 1.0
                dir.y = Mathf.Abs(dir.y) * 0.8f + 0.2f;
                // each spark's colour falls somewhere between the given colour and a copy darkened
                // to 40%
                Color col = Color.Lerp(color, new Color(color.r * 0.4f, color.g * 0.4f, color.b * 0.4f, 1f), Random.value);
                // speed and particle size scale with the square root of size
                Fx.Emit(ps, at + Random.insideUnitSphere * 0.08f, dir * Random.Range(1.6f, 4.2f) * Mathf.Sqrt(size), Random.Range(0.04f, 0.09f) * Mathf.Sqrt(size), Random.Range(0.3f, 0.65f), col);
            }
            GameObject lightGo = new GameObject("flash");
            lightGo.transform.SetParent(transform, false);
            // Update overwrites the intensity from its first frame
            glow = Fx.AddLight(lightGo, color, 2.5f + size);
        }

        private void Update()
        {
            t += Time.deltaTime;
            if (glow != null)
                glow.intensity = Mathf.Max(0f, 2.2f * (1f - t / 0.25f));
            if (t > 1.2f)
                Destroy(gameObject);
        }
    }
}
