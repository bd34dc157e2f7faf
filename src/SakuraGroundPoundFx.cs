/*
 * A ground-pound effect in which a pink fist drops onto a floor point and then leaves a temporary
 * crater, cracks, raised slabs, debris, shock rings and particles, all of which fade away. Init
 * stores the parameters, builds the fist and places it at the top of its drop. Update then runs a
 * single timeline: for the first Slam seconds it moves the fist down, then it calls Impact once to
 * spawn every ground piece, and after that it animates those pieces from the time since impact.
 * The fields written by Impact are read only after the hit flag is set. After a hold and fade the
 * object destroys itself, and OnDestroy frees the materials it created.
 */
using UnityEngine;
using System.Collections.Generic;

namespace JujutsuWand
{
    internal class SakuraGroundPoundFx : MonoBehaviour
    {
        /// <summary>
        /// Slam is the length of the drop, Hold is how long the aftermath stays at full strength
        /// after impact, and Fade is how long it takes to fade out. Slam and Fade are also reused
        /// below as plain multipliers.
        /// </summary>
        private const float Slam = 0.12f; private const float Hold = 4.5f; private const float Fade = 1.2f;
        private Vector3 floor; private float radius, yaw, s;
        private FMODUnity.EventReference impact;
        private bool hasCaster; private Vector3 casterAt;
        private float t; private bool hit;
        private Transform fist; private Light fistLight;
        private Transform flat, crater; private LineRenderer rim, wave, dustWave;
        private Light flash; private ParticleSystem dust, sparks;
        private readonly List<Crack> cracks = new List<Crack>();
        private readonly List<Slab> slabs = new List<Slab>();
        private readonly List<Chunk> chunks = new List<Chunk>();
        /// <summary>
        /// Only materials made through Clear or Lit go in here, so OnDestroy frees them; shared
        /// materials such as Fx.SoftLine are not included.
        /// </summary>
        private readonly List<Material> mats = new List<Material>();
        private Material fistMat, fistCore, craterMat;
        private class Crack { public LineRenderer Line, Glow; public Vector3[] Points; public float Width; }
        private class Slab { public Transform T; public Vector3 Rest; public float Depth; }
        private class Chunk { public Transform T; public Vector3 V, Spin; public float Floor; public bool Landed; }
        /// <summary>
        /// A reusable buffer for the crack vertices drawn each frame. With ten points per crack,
        /// the initial sixteen slots are never outgrown.
        /// </summary>
        private Vector3[] scratch = new Vector3[16];

        /// <summary>
        /// This must run before the first Update, which reads s, floor and the other stored values.
        /// Radius is held to 1–30 and size to 0.2–3, and every dimension below is scaled by s. The
        /// caster position is copied once here, so later caster movement is ignored.
        /// </summary>
        public void Init(Vector3 floor, float radius, float yaw, float size, FMODUnity.EventReference impact, Transform caster)
        {
            this.floor = floor; this.radius = Mathf.Clamp(radius, 1f, 30f); this.yaw = yaw;
            s = Mathf.Clamp(size, 0.2f, 3f); this.impact = impact;
            hasCaster = caster != null; if (hasCaster) casterAt = caster.position;
            transform.position = floor;
            flat = new GameObject("flat").transform; flat.SetParent(transform, false);
            // Turns the holder so its local Z faces world up; lines under it that use TransformZ
            // alignment then lie flat on the ground.
            flat.rotation = Quaternion.LookRotation(Vector3.up, Vector3.forward);
            BuildFist();
            // Places the fist at full height before the first frame renders.
            PlaceFist(0f);
        }

        /// <summary>
        /// Registers each new material so it is destroyed with the effect.
        /// </summary>
        private Material Clear(Color c) { var m = Fx.Tinted(c); mats.Add(m); return m; }
        private Material Lit(Color c, float glow) { var m = Fx.Solid(c, glow, false); mats.Add(m); return m; }

        // A stylised fist of pink blocks.
        private void BuildFist()
        {
            fistMat = Clear(new Color(1f, 0.42f, 0.68f, 0.5f));
            fistCore = Clear(new Color(1f, 0.85f, 0.93f, 0.7f));
            fist = new GameObject("fist").transform; fist.SetParent(transform, false);
            Fx.Part(fist, PrimitiveType.Cube, Vector3.zero, new Vector3(0.62f, 0.5f, 0.5f), Vector3.zero, fistMat);
            for (int i = 0; i < 4; i++)
            {
                float v = -0.22f + i * 0.147f;
                Fx.Part(fist, PrimitiveType.Sphere, new Vector3(v, -0.26f, 0.06f), new Vector3(0.17f, 0.18f, 0.22f), Vector3.zero, fistMat);
                Fx.Part(fist, PrimitiveType.Cube, new Vector3(v, -0.12f, 0.26f), new Vector3(0.13f, 0.22f, 0.1f), Vector3.zero, fistMat);
            }
            Fx.Part(fist, PrimitiveType.Cube, new Vector3(-0.06f, 0f, 0.3f), new Vector3(0.36f, 0.1f, 0.1f), new Vector3(0f, 0f, -14f), fistMat);
            Fx.Part(fist, PrimitiveType.Capsule, new Vector3(0f, 0.55f, -0.02f), new Vector3(0.42f, 0.32f, 0.4f), Vector3.zero, fistMat);
            Fx.Part(fist, PrimitiveType.Capsule, new Vector3(0f, 1.15f, -0.04f), new Vector3(0.36f, 0.42f, 0.34f), Vector3.zero, fistMat);
            Fx.Part(fist, PrimitiveType.Cube, new Vector3(0f, -0.06f, 0.03f), new Vector3(0.44f, 0.34f, 0.34f), Vector3.zero, fistCore);
            var gl = new GameObject("glow"); gl.transform.SetParent(fist, false);
            fistLight = Fx.AddLight(gl, Fx.SakuraPink, 6f * s); fistLight.intensity = 3f;
        }

        // Drops the fist from above toward the ground, speeding up as it falls.
        private void PlaceFist(float k)
        {
            if (fist == null) return;
            // Squaring k makes the drop speed up: at k = 0.5, e = 0.25 and the height is 2.6 −
            // 0.25 × 2.24 = 2.04 × s.
            float e = k * k;
            float height = Mathf.Lerp(2.6f, 0.36f, e) * s;
            fist.position = floor + Vector3.up * height;
            fist.rotation = Quaternion.Euler(0f, yaw, 0f);
            // The fist also grows from 0.75 to 1 of its base scale as it falls.
            fist.localScale = Vector3.one * 1.35f * s * Mathf.Lerp(0.75f, 1f, k);
        }

        /// <summary>
        /// Runs exactly once, when the drop time ends, and spawns every ground element that Update
        /// animates afterwards.
        /// </summary>
        private void Impact()
        {
            hit = true;
            Fx.PlaySound(impact, floor);
            Fx.PlayQuiet(GameParts.ExplosionSfx, floor, 0.55f);
            // The shake reach is never below 10; for example a radius of 5 gives max(10, 15) = 15.
            Fx.Shake(floor, Mathf.Max(10f, radius * 3f), 0.7f);

            var fl = new GameObject("flash"); fl.transform.SetParent(transform, false);
            fl.transform.position = floor + Vector3.up * 0.8f;
            flash = Fx.AddLight(fl, new Color(1f, 0.6f, 0.78f), radius * 1.6f); flash.intensity = 7f;

            craterMat = Clear(new Color(0.12f, 0.08f, 0.06f, 0.85f));
            // Crater radius example: radius 10 gives 0.9 + 1.2 = 2.1 × s, while radius 20 gives
            // 3.3, which is clamped to 2.6 × s.
            float cr = Mathf.Clamp(0.9f + radius * 0.12f, 1f, 2.6f) * s;
            crater = Fx.Part(transform, PrimitiveType.Capsule, Vector3.up * 0.025f,
                new Vector3(cr * 2f, 0.01f, cr * 2f), Vector3.zero, craterMat).transform;
            crater.position = floor + Vector3.up * 0.025f;

            // Jagged rim — low points, it's a crater in soft ground.
            rim = Fx.NewLine(flat, "rim");
            rim.alignment = LineAlignment.TransformZ; rim.loop = true;
            rim.positionCount = 40;
            for (int i = 0; i < 40; i++)
            {
                // Forty evenly spaced angles, each given a random radius, form the irregular
                // closed rim loop.
                float a = (float)i / 40 * Mathf.PI * 2f;
                float r = cr * Random.Range(0.92f, 1.1f);
                rim.SetPosition(i, floor + new Vector3(Mathf.Cos(a) * r, 0.04f, Mathf.Sin(a) * r));
            }
            Fx.SetLine(rim, new Color(0.18f, 0.13f, 0.09f, 1f), 0.95f, 0.22f * s);

            // Cracks fanning out, each with a glow line over it.
            int nCrack = 12;
            for (int i = 0; i < nCrack; i++)
            {
                float a = (i + Random.Range(-0.35f, 0.35f)) / nCrack * Mathf.PI * 2f;
                Vector3 dir = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a));
                Vector3 side = new Vector3(-dir.z, 0f, dir.x);
                float reach = radius * Random.Range(0.55f, 0.95f);
                // The crack length is capped by the distance Combat.FreeDistance reports along
                // dir, so a crack stops where that check ends it.
                reach = Mathf.Min(reach, Combat.FreeDistance(floor + Vector3.up * 0.3f, dir, reach, 0.05f, null));
                // Cracks shorter than 0.8 are skipped, so there can be fewer than twelve.
                if (reach < 0.8f) continue;
                var pts = new Vector3[10];
                for (int j = 0; j < pts.Length; j++)
                {
                    float u = (float)j / (pts.Length - 1);
                    // The first point is never offset, so every crack starts exactly on its ray at
                    // 0.6 of the crater radius.
                    float wob = j == 0 ? 0 : Random.Range(-0.3f, 0.3f) * s;
                    pts[j] = floor + dir * (cr * 0.6f + reach * u) + side * wob + Vector3.up * 0.035f;
                }
                var crackLine = Fx.NewLine(flat, "crack");
                crackLine.alignment = LineAlignment.TransformZ; crackLine.numCapVertices = 0;
                crackLine.widthCurve = AnimationCurve.Linear(0f, 1f, 1f, Slam);
                // This starts at two points; Update resizes it each frame as the crack grows
                // outward.
                crackLine.positionCount = 2;
                var glow = Fx.NewLine(flat, "crackGlow");
                glow.sharedMaterial = Fx.SoftLine; glow.alignment = LineAlignment.TransformZ;
                glow.widthCurve = AnimationCurve.Linear(0f, 1f, 1f, 0.2f);
                glow.positionCount = 2;
                cracks.Add(new Crack { Line = crackLine, Glow = glow, Points = pts,
                    Width = Random.Range(Slam, 0.2f) * s });
            }

            // Tilted slabs standing up out of the ground.
            var lit = Lit(Fx.SakuraRock, 0.05f);
            // Slab count example: radius 1 gives 7, radius 5 gives 11, and radius 10 rounds to 16,
            // which is clamped to 14.
            int nSlab = Mathf.Clamp(Mathf.RoundToInt(6f + radius), 7, 14);
            for (int i = 0; i < nSlab; i++)
            {
                float a = (i + Random.Range(-0.3f, 0.3f)) / nSlab * Mathf.PI * 2f;
                Vector3 dir = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a));
                // The upper bound is never below cr × 1.2, so the range cannot collapse beneath
                // the crater edge on small radii.
                float r = Random.Range(cr * 1.05f, Mathf.Max(cr * Fade, Mathf.Min(radius * 0.55f, 4.2f * s)));
                Vector3 p = floor + dir * r;
                // A slab is skipped when Combat.BlockedByWall reports a wall between the centre
                // and its spot.
                if (Combat.BlockedByWall(floor + Vector3.up * 0.4f, p + Vector3.up * 0.4f, null, null)) continue;
                p = Combat.GroundBelow(p + Vector3.up * 0.8f, null, 2f);
                Vector3 sz = new Vector3(Random.Range(0.6f, 1.3f), Random.Range(0.14f, 0.24f), Random.Range(0.55f, 1.05f)) * s;
                var slab = Fx.Part(transform, PrimitiveType.Cube, Vector3.zero, sz, Vector3.zero, lit);
                slab.transform.rotation = Quaternion.LookRotation(dir) * Quaternion.Euler(-Random.Range(18f, 40f), Random.Range(-15f, 15f), Random.Range(-12f, 12f));
                Vector3 rest = p + Vector3.up * sz.y * 0.15f;
                // Each slab starts Depth below its rest height. At age 0, Update's formula puts it
                // at exactly this same position.
                slab.transform.position = rest - Vector3.up * 0.6f * s;
                slabs.Add(new Slab { T = slab.transform, Rest = rest, Depth = 0.6f * s });
            }

            // Debris thrown up from the crater, moved by hand.
            for (int i = 0; i < 16; i++)
            {
                Vector2 p2 = Random.insideUnitCircle * cr;
                float cs = Random.Range(0.06f, 0.2f) * s;
                var b = Fx.Part(transform, PrimitiveType.Cube, Vector3.zero,
                    Vector3.one * cs, Random.insideUnitSphere * 180f, lit);
                b.transform.position = floor + new Vector3(p2.x, 0.15f, p2.y);
                // The outward push is taken from the chunk's position in the crater, and turned
                // away if it points toward the caster.
                Vector3 h = AwayFromCaster(new Vector3(p2.x, 0f, p2.y).normalized);
                chunks.Add(new Chunk { T = b.transform,
                    V = Vector3.up * Random.Range(4f, 8f) * Mathf.Sqrt(s) + h * Random.Range(1f, 3.5f),
                    Spin = Random.insideUnitSphere * 540f, Floor = floor.y + cs * 0.5f });
            }

            wave = Fx.NewLine(flat, "wave");
            wave.sharedMaterial = Fx.SoftLine; wave.alignment = LineAlignment.TransformZ;
            wave.loop = true; wave.positionCount = 64;
            dustWave = Fx.NewLine(transform, "dustWave");
            dustWave.sharedMaterial = Fx.SoftLine; dustWave.loop = true; dustWave.positionCount = 64;

            dust = Fx.NewParticles(transform, "dust", 400, -0.02f);
            var dsol = dust.sizeOverLifetime; dsol.enabled = true;
            dsol.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0f, 0.6f, 1f, 1.6f));
            for (int i = 0; i < 80; i++)
            {
                float a = Random.value * Mathf.PI * 2f;
                Vector3 dir = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a));
                Vector3 o = floor + dir * cr * 0.5f + Vector3.up * 0.25f;
                float ang = Random.Range(0.7f, 1.3f) * radius;
                float lf = Random.Range(0.7f, 1.3f);
                // A puff is dropped when its rough path, at 0.6 of speed × lifetime, would pass
                // near the caster.
                if (NearCaster(o, o + dir * ang * lf * 0.6f)) continue;
                Fx.Emit(dust, o, dir * ang + Vector3.up * Random.Range(0.2f, 1f),
                    Random.Range(0.6f, 1.4f) * s, lf, new Color(Fx.DustColor.r, Fx.DustColor.g, Fx.DustColor.b, 0.5f));
            }
            for (int i = 0; i < 40; i++)
            {
                Vector2 p2 = Random.insideUnitCircle * radius * 0.8f;
                Vector3 at = floor + new Vector3(p2.x, 0.2f, p2.y);
                if (NearCaster(at, at)) continue;
                Fx.Emit(dust, at, Vector3.up * Random.Range(0.5f, 1.6f) + Random.insideUnitSphere * 0.3f,
                    Random.Range(0.6f, 1.3f) * s, Random.Range(0.9f, 1.5f), new Color(Fx.DustColor.r, Fx.DustColor.g, Fx.DustColor.b, 0.4f));
            }

            sparks = Fx.NewParticles(transform, "sparks", 160, 0.8f);
            for (int i = 0; i < 55; i++)
            {
                // Making y positive and adding 0.2 always tilts the sparks upward.
                Vector3 d2 = Random.onUnitSphere; d2.y = Mathf.Abs(d2.y) + 0.2f;
                Vector3 horiz = AwayFromCaster(new Vector3(d2.x, 0f, d2.z).normalized)
                    * new Vector2(d2.x, d2.z).magnitude;
                d2 = new Vector3(horiz.x, d2.y, horiz.z);
                Fx.Emit(sparks, floor + Vector3.up * 0.2f, d2.normalized * Random.Range(3f, 9f) * Mathf.Sqrt(s),
                    Random.Range(0.05f, 0.14f) * s, Random.Range(0.3f, 0.8f),
                    Random.value < 0.5f ? Fx.SakuraPink : Fx.SakuraPinkCore);
            }
        }

        // Whether the segment from a to b passes near the caster on the ground plane.
        private bool NearCaster(Vector3 a, Vector3 b)
        {
            // Works in the XZ plane: it finds the point on the segment closest to the caster, and
            // a zero-length segment uses its start point.
            if (!hasCaster) return false;
            Vector2 c = new Vector2(casterAt.x, casterAt.z);
            Vector2 from = new Vector2(a.x, a.z), seg = new Vector2(b.x, b.z) - from;
            float k = seg.sqrMagnitude > 0.000001f ? Mathf.Clamp01(Vector2.Dot(c - from, seg) / seg.sqrMagnitude) : 0f;
            // The clearance radius is Fade × s, which is 1.2 at size 1.
            return (from + seg * k - c).magnitude < Fade * s;
        }

        /// <summary>
        /// Directions within 60° of the caster side (a dot product above 0.5) are mirrored across
        /// the line perpendicular to that side. For example, a direction pointing straight at the
        /// caster gives along = 1 and becomes its exact opposite.
        /// </summary>
        private Vector3 AwayFromCaster(Vector3 dir)
        {
            if (!hasCaster || dir.sqrMagnitude < 0.000001f) return dir;
            Vector3 toC = casterAt - floor; toC.y = 0f;
            // If the caster stands on the impact point there is no side to avoid, so the direction
            // is left as it is.
            if (toC.sqrMagnitude < 0.0001f) return dir;
            toC.Normalize();
            float along = Vector3.Dot(dir, toC);
            if (along <= 0.5f) return dir;
            return (dir - toC * (2f * along)).normalized;
        }

        private void Update()
        {
            float dt = Time.deltaTime; t += dt;

            if (!hit)
            {
                PlaceFist(Mathf.Clamp01(t / Slam));
                // Impact fires on the frame t reaches Slam. From then on age counts from that
                // moment, not from the moment the frame started.
                if (t >= Slam) Impact();
                return;
            }

            float age = t - Slam;
            // The effect lingers 0.2 s past the end of the fade before destroying itself, so the
            // last frames are fully transparent.
            if (age > Hold + Fade + 0.2f) { Destroy(gameObject); return; }
            // This stays at 1 until Hold, then falls linearly to 0 at Hold + Fade, or 5.7 s after
            // impact.
            float aComp = 1f - Mathf.Clamp01((age - Hold) / Fade);

            if (fist != null)
            {
                float g = Mathf.Clamp01(age / 0.4f);
                fist.localScale = Vector3.one * 1.35f * s * Mathf.Lerp(1f, 1.3f, g);
                Fx.SetColor(fistMat, new Color(1f, 0.42f, 0.68f, 0.5f * (1f - g)));
                Fx.SetColor(fistCore, new Color(1f, 0.85f, 0.93f, 0.7f * (1f - g)));
                if (fistLight != null) fistLight.intensity = 3f * (1f - g);
                // After 0.4 s the fist has grown to 1.3×, faded to zero and is destroyed; the null
                // check above then skips this block.
                if (g >= 1f) { Destroy(fist.gameObject); fist = null; }
            }
            if (flash != null) flash.intensity = 7f * (1f - Mathf.Clamp01(age / 0.4f));

            // Cracks draw outward while their glow fades.
            float draw = Mathf.Clamp01(age / 0.3f);
            float glowE = 1f - Mathf.Clamp01(age / 0.9f);
            foreach (var k in cracks)
            {
                int n = k.Points.Length;
                float along = draw * (n - 1);
                int full = Mathf.Clamp(Mathf.FloorToInt(along), 0, n - 1);
                // Draw example: at draw = 0.5, along = 4.5, full = 4 and vis = 6, so the last
                // vertex sits halfway between points 4 and 5. At draw = 1, all ten points show and
                // no interpolation is done. At draw = 0, both vertices are point 0.
                int vis = Mathf.Clamp(full + 2, 2, n);
                if (scratch.Length < vis) scratch = new Vector3[vis];
                for (int j = 0; j < vis; j++) scratch[j] = k.Points[Mathf.Min(j, n - 1)];
                if (full + 1 < n) scratch[vis - 1] = Vector3.Lerp(k.Points[full], k.Points[full + 1], along - full);
                k.Line.positionCount = vis; k.Glow.positionCount = vis;
                for (int j = 0; j < vis; j++)
                {
                    // The glow is lifted slightly above the crack so that the two lines do not
                    // overlap in depth.
                    k.Line.SetPosition(j, scratch[j]); k.Glow.SetPosition(j, scratch[j] + Vector3.up * 0.005f);
                }
                Fx.SetLine(k.Line, Fx.CrackColor, 0.95f * aComp, k.Width);
                Fx.SetLine(k.Glow, Fx.SakuraPink, 0.9f * glowE, k.Width * 2.2f);
            }
            if (rim != null) Fx.SetLine(rim, new Color(0.18f, 0.13f, 0.09f, 1f), 0.95f * aComp, 0.22f * s);
            if (craterMat != null) Fx.SetColor(craterMat, new Color(0.12f, 0.08f, 0.06f, 0.85f * aComp));

            // Slabs lever up out of the stone and hold before sinking back.
            float slabUp = Mathf.Clamp01(age / 0.15f); slabUp = 1f - (1f - slabUp) * (1f - slabUp);
            float slabDown = Mathf.Clamp01((age - Hold) / Fade);
            foreach (var slab in slabs)
                if (slab.T != null) slab.T.position = slab.Rest - Vector3.up * slab.Depth * ((1f - slabUp) + slabDown);

            foreach (var c in chunks)
            {
                if (c.T == null) continue;
                if (!c.Landed)
                {
                    // Simple hand-integrated gravity of 15 units/s². A chunk is marked landed only
                    // while it is falling, so chunks that start below Floor can still rise.
                    c.V.y -= 15f * dt;
                    Vector3 pp = c.T.position + c.V * dt;
                    if (pp.y <= c.Floor && c.V.y < 0f) { pp.y = c.Floor; c.Landed = true; }
                    c.T.position = pp;
                    c.T.Rotate(c.Spin * dt, Space.World);
                }
                // After Hold every chunk shrinks each frame by a factor of 1 − dt/Fade, landed or
                // not, with the factor never below 0.01.
                if (age > Hold) c.T.localScale *= Mathf.Max(0.01f, 1f - dt / Fade);
            }

            // The shock ring eases out to the full radius in 0.35 s while its alpha and width fall
            // linearly; the dust ring below does the same over 0.6 s, reaching 0.9 of the radius.
            float cK = Mathf.Clamp01(age / 0.35f); float cD = 1f - (1f - cK) * (1f - cK);
            if (wave != null)
            {
                Fx.Circle(wave, floor + Vector3.up * 0.06f, Vector3.right, Vector3.forward,
                    Mathf.Lerp(0.4f, radius, cD));
                Fx.SetLine(wave, Fx.SakuraPinkCore, 1f - cK, Mathf.Lerp(0.5f, 0.06f, cK) * s);
            }
            float dK = Mathf.Clamp01(age / 0.6f); float dD = 1f - (1f - dK) * (1f - dK);
            if (dustWave != null)
            {
                Fx.Circle(dustWave, floor + Vector3.up * 0.3f * s, Vector3.right, Vector3.forward,
                    Mathf.Lerp(0.3f, radius * 0.9f, dD));
                Fx.SetLine(dustWave, new Color(Fx.DustColor.r, Fx.DustColor.g, Fx.DustColor.b, 0.7f),
                    1f - dK, Mathf.Lerp(0.8f, 0.2f, dK) * s);
            }
        }

        private void OnDestroy()
        {
            // Frees the materials made through Clear and Lit; their renderers are children of this
            // object and are destroyed with it.
            foreach (var m in mats) if (m != null) Destroy(m);
        }
    }
}
