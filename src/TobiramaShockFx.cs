/*
 * Draws a water shockwave as a ring of 56 columns around a centre point. Init works out how far
 * each column can travel before it meets an obstacle and samples the floor height along it. It
 * then builds two dynamic meshes, a crest line, three ripple lines, two particle systems and a
 * light. Every frame after that, Update advances the elapsed time and Step rewrites the vertices,
 * colours, lines, particles and light from that time alone, until the object destroys itself at
 * seconds + Collapse + Drain. FadeLight ramps a light's intensity linearly down to zero and then
 * removes itself. SparkleFx emits its motes once in Init, then animates a widening ground ring and
 * a fading light until Life runs out.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JujutsuWand
{
    /// <summary>
    /// A ring of water that surges outward from a point up to a given radius. Each column of
    /// the wall stops where it meets an obstacle and bursts into spray there. Behind the front
    /// the ground is left under shallow, rippling water that drains away after the wave settles.
    /// </summary>
    internal class TobiramaShockwaveFx : MonoBehaviour
    {
        /// <summary>
        /// N is the number of columns around the ring, about 6.4 degrees apart. M is the number of
        /// segments along each column, so each column has M+1 floor samples.
        /// </summary>
        private const int N = 56, M = 8;
        /// <summary>
        /// Index 5 is the Profile point with height 1, the top of the wave; crestPts and the spray
        /// emitters sit there.
        /// </summary>
        private const int CrestIndex = 5;
        /// <summary>
        /// Cross-section of the wave. x is an offset from the column's leading distance, in units
        /// of wid, running from 2.6 behind to 0.52 ahead. y is the fraction of the column's
        /// amplitude at that point, and is 0 at both ends.
        /// </summary>
        private static readonly Vector2[] Profile =
        {
            new Vector2(-2.6f, 0f), new Vector2(-2.0f, 0.12f), new Vector2(-1.4f, 0.32f),
            new Vector2(-0.9f, 0.58f), new Vector2(-0.45f, 0.85f), new Vector2(-0.10f, 1f),
            new Vector2(0.2f, 0.92f), new Vector2(0.4f, 0.66f), new Vector2(0.5f, 0.34f),
            new Vector2(0.52f, 0f)
        };

        // How long the wave takes to settle, and how long the flood takes to drain.
        private const float Collapse = 0.6f;
        /// <summary>
        /// Collapse is also reused in Step as a plain 0.6 factor for amplitude, width, ripple speed
        /// and mist life, so changing it changes more than the settle time.
        /// </summary>
        private const float Drain = 2.4f;

        // Set up by Init.
        private Vector3 center;
        private float radius;
        private float seconds;
        /// <summary>
        /// Example: radius 10 gives peak 1.3. Radius 5 gives 0.65, which the clamp lifts to 0.9,
        /// and radius 20 gives 2.6, which the clamp cuts to 2.2.
        /// </summary>
        private float peak;

        // Per column of the wall.
        private readonly Vector3[] dirs = new Vector3[N];
        /// <summary>
        /// Distance each column travels before it stops. Init never sets it below Collapse, so
        /// Floor never divides by a near-zero reach.
        /// </summary>
        private readonly float[] reach = new float[N];
        // Floor height at M+1 distances out along the column.
        private readonly float[,] floorY = new float[N, M + 1];
        /// <summary>
        /// Time at which the front reached this column, or -1 while it has not. Step uses it to
        /// fire Crash once, to fade the column over 0.35 s, and to stop spray from old crashed
        /// columns.
        /// </summary>
        private readonly float[] crashAt = new float[N];

        /// <summary>
        /// Seconds since Init; every animation value in Step is derived from it.
        /// </summary>
        private float t;

        // The wave itself, a spray curtain plus the lit water behind it.
        private Mesh waveMesh, floodMesh;
        /// <summary>
        /// These arrays are refilled in place each Step and then handed back to the meshes.
        /// </summary>
        private Vector3[] waveVerts;
        private Color[] waveColors;
        private Vector3[] floodVerts;
        private Color[] floodColors;
        private Material waveMat, floodMat;

        private LineRenderer crest;
        private readonly Vector3[] crestPts = new Vector3[N];
        private readonly LineRenderer[] ripples = new LineRenderer[3];
        /// <summary>
        /// One buffer is refilled for each ripple line in turn, just before that line's
        /// SetPositions call.
        /// </summary>
        private readonly Vector3[] ripplePts = new Vector3[N];

        private ParticleSystem spray, mist;
        private Light glow;

        /// <summary>
        /// Step uses the meshes, lines and arrays created here, so Init has to run before the first
        /// Update.
        /// </summary>
        public void Init(Vector3 center, float radius, float seconds, Transform caster, FMODUnity.EventReference impact)
        {
            this.center = center;
            this.radius = radius;
            this.seconds = seconds;
            peak = Mathf.Clamp(radius * 0.13f, 0.9f, 2.2f);

            // The object sits at the world origin, so the world positions written into the vertex
            // and line arrays line up with the children, whose local origin is that same point.
            transform.position = Vector3.zero;

            for (int c = 0; c < N; c++)
            {
                float a = c / (float)N * Mathf.PI * 2f;
                dirs[c] = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a));
                // The cast starts half a unit above the centre. Max keeps reach at or above 0.6
                // even when an obstacle is right at the start.
                reach[c] = Mathf.Max(Collapse, Combat.FreeDistance(center + Vector3.up * 0.5f,
                    dirs[c], radius, 0.3f, caster));
                crashAt[c] = -1f;
                for (int m = 0; m <= M; m++)
                {
                    // Sample m lies at reach*m/M along the column, lifted 1.2 units, so sample
                    // spacing scales with each column's own reach. Sample 0 is the centre for
                    // every column.
                    Vector3 ask = center + dirs[c] * (reach[c] * m / (float)M) + Vector3.up * 1.2f;
                    Vector3 hit = Combat.FloorBelow(ask, caster, 3.5f);
                    // A hit at the same height as the query point is treated as no floor found and
                    // falls back to the centre height.
                    float y = Mathf.Abs(hit.y - ask.y) < 0.0001f ? center.y : hit.y;
                    // Keeps every floor sample within 1.5 units of the centre height.
                    y = Mathf.Clamp(y, center.y - 1.5f, center.y + 1.5f);
                    floorY[c, m] = y;
                }
            }

            // Two separate materials are made, one per mesh; OnDestroy destroys both.
            waveMat = Fx.Tinted(new Color(0.80f, 0.93f, 1.00f, 1f));
            floodMat = Fx.Tinted(new Color(0.80f, 0.93f, 1.00f, 1f));

            BuildWave();
            BuildFlood();
            crest = Fx.NewLine(transform, "crest");
            crest.sharedMaterial = Fx.SoftLine;
            crest.loop = true;
            crest.positionCount = N;
            for (int i = 0; i < ripples.Length; i++)
            {
                ripples[i] = Fx.NewLine(transform, "ripple");
                ripples[i].sharedMaterial = Fx.SoftLine;
                ripples[i].loop = true;
                ripples[i].positionCount = N;
            }

            spray = Fx.DagonDroplets(transform, 1200);
            mist = Fx.NewParticles(transform, "mist", 220, -0.02f);
            // Each mist puff grows from 0.5 to 1.8 times its start size over its life.
            var msol = mist.sizeOverLifetime;
            msol.enabled = true;
            msol.size = new ParticleSystem.MinMaxCurve(1f,
                AnimationCurve.Linear(0f, 0.5f, 1f, 1.8f));
            var g = new GameObject("glow");
            g.transform.SetParent(transform, false);
            g.transform.position = center + Vector3.up * 1.2f;
            glow = Fx.AddLight(g, new Color(0.45f, 0.80f, 1f), radius * 0.8f);

            // Opening splash plus ten mist puffs at the centre, emitted once.
            Fx.DagonSplash(spray, center + Vector3.up * 0.2f, 2.2f, Vector3.up * 2.5f);
            for (int i = 0; i < 10; i++)
                Fx.Emit(mist,
                    center + Random.insideUnitSphere * 0.8f,
                    Random.insideUnitSphere * 1.2f + Vector3.up * 0.5f,
                    Random.Range(Collapse, 1.2f), Random.Range(0.8f, 1.4f),
                    new Color(0.85f, 0.95f, 1f, 0.35f));

            Fx.PlaySound(impact, center);
            Fx.Shake(center, radius + 4f, 0.45f);
            // Lays out the first frame at once. Because dt is 0, a column already passed here gets
            // crashAt without its Crash burst, and no spray is emitted.
            Step(0f);
        }

        /// <summary>
        /// Adds a child object that renders the given mesh with the given material, with shadow
        /// casting and receiving both off.
        /// </summary>
        private GameObject MeshObject(string name, Mesh mesh, Material mat)
        {
            var go = new GameObject(name);
            go.transform.SetParent(transform, false);
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            var mr = go.AddComponent<MeshRenderer>();
            mr.sharedMaterial = mat;
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            mr.receiveShadows = false;
            return go;
        }

        // ------------------------------------------------------------------- geometry

        private void BuildWave()
        {
            // Ten vertices per column, 560 in all, laid out column by column.
            int P = Profile.Length;
            waveVerts = new Vector3[N * P];
            waveColors = new Color[N * P];
            var tris = new List<int>();
            for (int i = 0; i < N; i++)
            {
                // j wraps to 0 after the last column, which closes the ring.
                int j = (i + 1) % N;
                for (int k = 0; k < P - 1; k++)
                {
                    // a and b are consecutive profile points on column i, and c and d are the same
                    // points on the next column. Each quad becomes two triangles, giving 56 × 9 ×
                    // 2 = 1008 triangles.
                    int a = i * P + k, b = i * P + k + 1, c = j * P + k, d = j * P + k + 1;
                    tris.Add(a); tris.Add(c); tris.Add(b);
                    tris.Add(b); tris.Add(c); tris.Add(d);
                }
            }
            waveMesh = new Mesh { name = "MOD_TobiramaWave" };
            // Vertex positions stay all zero until Step fills them; the triangle indices never
            // change after this.
            waveMesh.MarkDynamic();
            waveMesh.vertices = waveVerts;
            waveMesh.colors = waveColors;
            waveMesh.triangles = tris.ToArray();
            MeshObject("wave", waveMesh, waveMat);
        }

        private void BuildFlood()
        {
            // A centre point, N inner points, N outer points the wave tears outward.
            floodVerts = new Vector3[1 + N + N];
            floodColors = new Color[floodVerts.Length];
            var tris = new List<int>();
            for (int i = 0; i < N; i++)
            {
                int j = (i + 1) % N;
                int a = 1 + i, b = 1 + j, c = 1 + N + i, d = 1 + N + j;
                // Per column, one fan triangle from the centre to the inner ring, plus two
                // triangles bridging inner to outer.
                tris.Add(0); tris.Add(b); tris.Add(a);
                tris.Add(a); tris.Add(b); tris.Add(c);
                tris.Add(c); tris.Add(b); tris.Add(d);
            }
            floodMesh = new Mesh { name = "MOD_TobiramaFlood" };
            floodMesh.MarkDynamic();
            floodMesh.vertices = floodVerts;
            floodMesh.colors = floodColors;
            floodMesh.triangles = tris.ToArray();
            MeshObject("flood", floodMesh, floodMat);
        }

        // Floor at a distance along a direction, interpolated off the sampled profile.
        private float Floor(int i, float r)
        {
            // r is mapped onto the samples as a fraction of reach times M, clamped to [0, M].
            // Capping m at M-1 keeps m+1 inside the array. Example: reach 8 and r 3.5 give x =
            // 3.5, so the result lies halfway between samples 3 and 4. At r = reach, x = 8 and m =
            // 7, so the result is exactly sample 8.
            float x = Mathf.Clamp01(r / Mathf.Max(0.01f, reach[i])) * M;
            int m = Mathf.Min(M - 1, Mathf.FloorToInt(x));
            return Mathf.Lerp(floorY[i, m], floorY[i, m + 1], x - m);
        }

        // ------------------------------------------------------------------- time

        private void Update()
        {
            t += Time.deltaTime;
            // Destroying the whole GameObject takes the child meshes, lines, particles and light
            // with it, and OnDestroy frees the meshes and materials.
            if (t >= seconds + Collapse + Drain) { Destroy(gameObject); return; }
            Step(Time.deltaTime);
        }

        private void Step(float dt)
        {
            // The wave steps through distance toward its full reach and breaks up.
            float front = TobiramaWater.WaveFront(t, radius, seconds);
            // rise goes from 0 to 1 over the first 0.15 s. simmer spans the whole travel time, and
            // settle spans the Collapse window after it.
            float rise = Mathf.Clamp01(t / 0.15f);
            float simmer = Mathf.Clamp01(t / seconds);
            float settle = Mathf.Clamp01((t - seconds) / Collapse);
            // Example with peak 1.3: at t = seconds, amp = 1.3 × 1 × 0.6 × 1 = 0.78; 0.3 s later,
            // settle is 0.5 and amp drops to 0.39.
            float amp = peak * rise * Mathf.Lerp(1f, Collapse, simmer) * (1f - settle);
            // Width grows from 0.6 to 1.3 as the front approaches radius, then is scaled by 0.4 at
            // t = 0 up to 1.0 once rise is full. Max(1, radius) keeps the divisor at least 1.
            float wid = Mathf.Lerp(Collapse, 1.3f, Mathf.Clamp01(front / Mathf.Max(1f, radius)))
                * (0.4f + Collapse * rise);
            Color salt = new Color(0.12f, 0.45f, 0.85f, 1f);

            for (int i = 0; i < N; i++)
            {
                // Each column's leading edge stops at its own reach while the shared front keeps
                // going.
                float leading = Mathf.Min(front, reach[i]);
                float rowAmp = amp;
                if (front >= reach[i])
                {
                    if (crashAt[i] < 0f)
                    {
                        crashAt[i] = t;
                        if (dt > 0f) Crash(i, rowAmp);
                    }
                    // After the crash the column's amplitude falls linearly to zero over 0.35 s.
                    rowAmp *= 1f - Mathf.Clamp01((t - crashAt[i]) / 0.35f);
                }

                for (int k = 0; k < Profile.Length; k++)
                {
                    Vector2 p = Profile[k];
                    // Profile points are clamped to [0, reach + 0.05], so points ahead of an
                    // obstacle bunch up against it and points behind the centre bunch at the
                    // centre.
                    float d = Mathf.Clamp(leading + p.x * wid, 0f, reach[i] + 0.05f);
                    Vector3 v = center + dirs[i] * d;
                    v.y = Floor(i, d) + p.y * rowAmp + 0.03f;
                    waveVerts[i * Profile.Length + k] = v;
                    // p.y squared keeps the lower body blue and turns only the upper part
                    // foam-coloured.
                    Color cc = Color.Lerp(salt, Fx.DagonFoam, p.y * p.y);
                    // Alpha runs from 0.2 at the base to 0.8 at the crest. The last factor is 1
                    // while rowAmp is at least 0.12 and drops to 0.2 as a crashed column flattens
                    // out.
                    cc.a = (0.20f + 0.60f * p.y) * (1f - settle) * Mathf.Clamp01(rowAmp / 0.15f + 0.2f);
                    waveColors[i * Profile.Length + k] = cc;
                }
                // The crest line follows the profile's top point, raised 0.02 units.
                crestPts[i] = waveVerts[i * Profile.Length + CrestIndex] + Vector3.up * 0.02f;
            }
            waveMesh.vertices = waveVerts;
            waveMesh.colors = waveColors;
            waveMesh.RecalculateBounds();
            crest.SetPositions(crestPts);
            Fx.SetLine(crest, Fx.DagonFoam, 0.8f * (1f - settle) * rise, 0.25f);

            // The lit plain behind the front: rings first, then the floor is under still
            // water and stays there before it drains back off.
            float heat = Mathf.Clamp01(t / 0.3f);
            float drain = Mathf.Clamp01((t - seconds - 0.3f) / Drain);
            // heat fades the flood in over 0.3 s. drain starts at seconds + 0.3 and reaches 1 at
            // seconds + 2.7, which is 0.3 s before the object is destroyed. Squaring drain in vis
            // keeps the water visible longer: at drain 0.5, lift is halved while vis keeps 75%.
            float lift = 0.22f * heat * (1f - drain);
            float vis = 0.55f * heat * (1f - drain * drain);
            float h = 0f;
            // Every column's first sample was taken at the centre, so this averages the centre
            // floor height.
            for (int i = 0; i < N; i++) h += floorY[i, 0];
            h /= N;
            floodVerts[0] = new Vector3(center.x, h + lift, center.z);
            floodColors[0] = new Color(0.30f, 0.62f, 0.95f, vis * 0.8f);
            for (int i = 0; i < N; i++)
            {
                // The flood trails half a unit behind each column's leading edge, not below 0. The
                // inner ring sits halfway out.
                float inner = Mathf.Max(0f, Mathf.Min(front, reach[i]) - 0.5f);
                Vector3 a0 = center + dirs[i] * (inner * 0.5f); a0.y = Floor(i, inner * 0.5f) + lift;
                Vector3 b0 = center + dirs[i] * inner; b0.y = Floor(i, inner) + lift;
                floodVerts[1 + i] = a0;
                floodVerts[1 + N + i] = b0;
                floodColors[1 + i] = new Color(0.20f, 0.52f, 0.90f, vis);
                floodColors[1 + N + i] = new Color(0.35f, 0.68f, 1.00f, vis * 0.9f);
            }
            floodMesh.vertices = floodVerts;
            floodMesh.colors = floodColors;
            floodMesh.RecalculateBounds();

            for (int r = 0; r < ripples.Length; r++)
            {
                var line = ripples[r];
                if (line == null) continue;
                // age cycles from 0 to 1 every 1/0.6 ≈ 1.67 s, with the three lines a third of a
                // cycle apart. At t = 1 they sit at 0.6, 0.93 and 0.27.
                float age = (t * Collapse + r / (float)ripples.Length) % 1f;
                for (int i = 0; i < N; i++)
                {
                    // Each ripple sits at fraction age of the flood's outer distance and fades as
                    // it expands.
                    float d = Mathf.Max(0f, Mathf.Min(front, reach[i]) - 0.5f) * age;
                    Vector3 v = center + dirs[i] * d;
                    v.y = Floor(i, d) + lift + 0.02f;
                    ripplePts[i] = v;
                }
                line.SetPositions(ripplePts);
                Fx.SetLine(line, new Color(0.75f, 0.92f, 1f, 1f), vis * (1f - age) * 0.9f, 0.07f);
            }

            // Spray only on real frames and only until settle completes.
            if (dt > 0f && settle < 1f && spray != null)
            {
                // Spray up over the moving curtain.
                int burst = Mathf.RoundToInt(12f * (1f - settle));
                for (int k = 0; k < burst; k++)
                {
                    int i = Random.Range(0, N);
                    if (crashAt[i] >= 0f && t - crashAt[i] > 0.35f) continue;
                    var col = Random.value < 0.55f ? Fx.DagonWater : Fx.DagonFoam;
                    col.a = 0.9f;
                    Fx.Emit(spray, crestPts[i],
                        dirs[i] * Random.Range(1f, 3f)
                        + Vector3.up * Random.Range(1.5f, 4f)
                        + Random.insideUnitSphere * 0.5f,
                        Random.Range(0.05f, 0.12f), Random.Range(0.4f, 0.8f), col);
                }
                // A single mist puff on roughly half of the frames.
                if (mist != null && Random.value < 0.5f)
                {
                    int i = Random.Range(0, N);
                    Fx.Emit(mist, crestPts[i], dirs[i] + Vector3.up * 0.3f,
                        Random.Range(0.5f, 1f), Random.Range(Collapse, 1f),
                        new Color(0.85f, 0.95f, 1f, 0.3f));
                }
            }

            if (glow != null)
                glow.intensity = 3f * (1f - simmer) * (1f - settle) + Collapse * vis;
        }

        // One column stops: the water there bursts up, shrinks and folds into the rest.
        private void Crash(int i, float h)
        {
            if (spray == null) return;
            Vector3 at = center + dirs[i] * reach[i];
            at.y = Floor(i, reach[i]) + h * 0.5f;
            for (int k = 0; k < 10; k++)
            {
                var col = Random.value < 0.5f ? Fx.DagonWater : Fx.DagonFoam;
                col.a = 0.9f;
                Fx.Emit(spray, at + Random.insideUnitSphere * 0.3f,
                    Vector3.up * Random.Range(3f, 7f)
                    - dirs[i] * Random.Range(0.5f, 2f)
                    + Random.insideUnitSphere * 0.6f,
                    Random.Range(0.05f, 0.13f), Random.Range(0.5f, 0.9f), col);
            }
        }

        private void OnDestroy()
        {
            if (waveMesh != null) Destroy(waveMesh);
            if (floodMesh != null) Destroy(floodMesh);
            if (waveMat != null) Destroy(waveMat);
            if (floodMat != null) Destroy(floodMat);
        }
    }

    /// <summary>Fades a light out and removes itself.</summary>
    internal class FadeLight : MonoBehaviour
    {
        private Light light;
        private float life, start, t;

        /// <summary>
        /// life is kept at 0.02 s or more so the division in Update stays bounded. A null light
        /// gives start 0.
        /// </summary>
        public void Init(Light light, float life)
        {
            this.light = light;
            this.life = Mathf.Max(0.02f, life);
            start = light != null ? light.intensity : 0f;
        }

        private void Update()
        {
            t += Time.deltaTime;
            // Linear fade: with life 1 and t 0.25, the intensity is 75% of start.
            if (light != null) light.intensity = start * (1f - Mathf.Clamp01(t / life));
            // Only this component is removed; the light stays on its object at zero intensity.
            if (t >= life) Destroy(this);
        }
    }

    /// <summary>
    /// A burst of motes spiralling up around a point, with a widening ring on the ground and
    /// a light that fades out.
    /// </summary>
    internal class SparkleFx : MonoBehaviour
    {
        /// <summary>
        /// Life is both the duration in seconds and the factor for the ring's final radius.
        /// </summary>
        private const float Life = 1.4f;
        private LineRenderer ring;
        private Color color;
        private float size, t;
        private Light glow;

        public void Init(Vector3 at, Color color, float size)
        {
            this.color = color;
            this.size = size;
            transform.position = at;

            var motes = Fx.NewParticles(transform, "motes", 160, -0.15f);
            // Size 1 gives 55 motes and size 2 gives 80.
            int count = Mathf.RoundToInt(30f + 25f * size);
            for (int i = 0; i < count; i++)
            {
                float a = Random.value * Mathf.PI * 2f;
                Vector3 radial = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a))
                    * Random.Range(0.2f, 0.6f) * size;
                // The velocity is perpendicular to the radial offset in the horizontal plane and
                // is combined with an upward speed, so the motes swirl round the point while
                // rising.
                Vector3 tangent = new Vector3(-radial.z, 0f, radial.x).normalized;
                Fx.Emit(motes, at + radial + Vector3.up * Random.Range(0f, 1.6f) * size,
                    tangent * Random.Range(0.4f, 1.2f)
                    + Vector3.up * Random.Range(0.5f, 1.6f),
                    Random.Range(0.04f, 0.11f) * Mathf.Sqrt(size), Random.Range(0.6f, 1.2f),
                    Random.value < 0.7f ? color : Color.white);
            }

            ring = Fx.NewLine(transform, "ring");
            ring.sharedMaterial = Fx.SoftLine;
            ring.loop = true;
            // Forty points, which Fx.Circle places each frame.
            ring.positionCount = 40;

            var g = new GameObject("glow");
            g.transform.SetParent(transform, false);
            g.transform.localPosition = Vector3.up * 0.8f * size;
            glow = Fx.AddLight(g, color, 3f + 2f * size);
        }

        private void Update()
        {
            t += Time.deltaTime;
            if (t >= Life) { Destroy(gameObject); return; }

            // The ring widens over the first half second while it fades out.
            float rise = Mathf.Clamp01(t / 0.5f);
            Fx.Circle(ring, transform.position + Vector3.up * 0.06f,
                Vector3.right, Vector3.forward, Mathf.Lerp(0.2f, Life, rise) * size);
            Fx.SetLine(ring, color, 1f - rise, 0.18f * (1f - rise) + 0.02f);
            // The intensity is overwritten from the first Update, falling from 2.5 to 0 over 0.8
            // s.
            if (glow != null) glow.intensity = 2.5f * (1f - Mathf.Clamp01(t / 0.8f));
        }
    }
}
