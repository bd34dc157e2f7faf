using System.Collections.Generic;
using UnityEngine;
using FMODUnity;

namespace JujutsuWand;

// The flood ring: a wave front rolls out from the cast centre along radial spokes, each spoke stopping at its first
// obstacle, over a flood disc that rises behind the front and drains away once the sweep is over.
[AddComponentMenu("")]
internal class TobiramaShockwaveFx : MonoBehaviour
{
    private const int N = 56;          // radial slices
    private const int M = 8;           // samples per spoke

    // The cross section of the front: offset from the front along the spoke against height as a share of the peak.
    private static readonly Vector2[] Profile =
    {
        new(-2.6f, 0.00f), new(-2.0f, 0.12f), new(-1.4f, 0.32f), new(-0.9f, 0.58f), new(-0.45f, 0.85f),
        new(-0.1f, 1.00f), new( 0.2f, 0.92f), new( 0.4f, 0.66f), new( 0.5f, 0.34f), new( 0.52f, 0.00f),
    };
    private const float Collapse = 0.6f;   // seconds for the wave to fall once the sweep is done
    private const float Drain = 2.4f;      // seconds for the flood to drain
    private const int CrestIndex = 5;      // the profile sample the crest line is drawn through

    private Vector3 center;
    private float radius;
    private float seconds;
    private float peak;        // wave height at full size, metres
    private float t;

    private readonly Vector3[] dirs = new Vector3[N];
    private readonly float[] reach = new float[N];        // free run per spoke
    private readonly float[,] floorY = new float[N, M + 1];
    private readonly float[] crashAt = new float[N];      // -1 until that spoke's front has hit something
    private readonly Vector3[] crestPts = new Vector3[N];

    private Mesh waveMesh;
    private Mesh floodMesh;
    private Vector3[] waveVerts;
    private Color[] waveColors;
    private Vector3[] floodVerts;
    private Color[] floodColors;
    private Material waveMat;
    private Material floodMat;
    private LineRenderer crest;
    private readonly LineRenderer[] ripples = new LineRenderer[3];
    private readonly Vector3[] ripplePts = new Vector3[N];
    private ParticleSystem spray;
    private ParticleSystem mist;
    private Light glow;

    public void Init(Vector3 center, float radius, float seconds, Transform caster, EventReference impact)
    {
        this.center = center;
        this.radius = radius;
        this.seconds = seconds;
        // Wave height scales with the radius but stays between 0.9 and 2.2 m. A radius of 10 gives
        // 1.3 m, a radius of 5 is raised to 0.9 m, and a radius of 20 is held at 2.2 m.
        peak = Mathf.Clamp(radius * 0.13f, 0.9f, 2.2f);
        // Every vertex and line point below is written in world coordinates under this transform,
        // so the transform has to stay at the origin.
        transform.position = Vector3.zero;

        for (int i = 0; i < N; i++)
        {
            float a = i / (float)N * Mathf.PI * 2f;
            dirs[i] = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a));
            // The run is probed half a metre up and is never shorter than 0.6 m (Collapse), so a
            // spoke cast against a wall still shows a short wave.
            reach[i] = Mathf.Max(Collapse, Combat.FreeDistance(center + Vector3.up * 0.5f, dirs[i], radius, 0.3f, caster));
            crashAt[i] = -1f;

            // Ground height along the spoke; where nothing is found below, the cast height is used.
            for (int j = 0; j <= M; j++)
            {
                // Probes start 1.2 m above each of M + 1 evenly spaced points, from the centre out
                // to the spoke's reach.
                var at = center + dirs[i] * (reach[i] * j / (float)M) + Vector3.up * 1.2f;
                var hit = Combat.FloorBelow(at, caster, 3.5f);
                // A result at the probe's own height counts as no floor found.
                float y = Mathf.Abs(hit.y - at.y) < 0.0001f ? center.y : hit.y;
                // Ground is held within 1.5 m of the cast height, so a deep drop or a high ledge
                // cannot stretch the sheet.
                floorY[i, j] = Mathf.Clamp(y, center.y - 1.5f, center.y + 1.5f);
            }
        }

        waveMat = Fx.Tinted(new Color(0.8f, 0.93f, 1f, 1f));
        floodMat = Fx.Tinted(new Color(0.8f, 0.93f, 1f, 1f));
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
        var mistGrow = mist.sizeOverLifetime;
        mistGrow.enabled = true;
        mistGrow.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0f, 0.5f, 1f, 1.8f));

        var lightObj = new GameObject("glow");
        lightObj.transform.SetParent(transform, false);
        lightObj.transform.position = center + Vector3.up * 1.2f;
        glow = Fx.AddLight(lightObj, new Color(0.45f, 0.8f, 1f), radius * 0.8f);

        Fx.DagonSplash(spray, center + Vector3.up * 0.2f, 2.2f, Vector3.up * 2.5f);
        for (int i = 0; i < 10; i++)
            Fx.Emit(mist, center + Random.insideUnitSphere * 0.8f,
                Random.insideUnitSphere * 1.2f + Vector3.up * 0.5f, Random.Range(0.6f, 1.2f), Random.Range(0.8f, 1.4f),
                new Color(0.85f, 0.95f, 1f, 0.35f));

        Fx.PlaySound(impact, center);
        Fx.Shake(center, radius + 4f, 0.45f);
        Step(0f);
    }

    private GameObject MeshObject(string name, Mesh mesh, Material mat)
    {
        var go = new GameObject(name);
        go.transform.SetParent(transform, false);
        go.AddComponent<MeshFilter>().sharedMesh = mesh;
        var r = go.AddComponent<MeshRenderer>();
        r.sharedMaterial = mat;
        r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        r.receiveShadows = false;
        return go;
    }

    // The wave is one row of profile samples per spoke, each stitched to the next spoke's row.
    private void BuildWave()
    {
        int rows = Profile.Length;
        waveVerts = new Vector3[N * rows];
        waveColors = new Color[N * rows];

        var tris = new List<int>();
        for (int i = 0; i < N; i++)
        {
            // The last spoke stitches back to spoke 0, which closes the ring.
            int next = (i + 1) % N;
            for (int j = 0; j < rows - 1; j++)
            {
                // Vertex index is spoke * rows + sample. With 10 profile samples, spoke 3 sample 2
                // is vertex 32.
                int a = i * rows + j, b = i * rows + j + 1, c = next * rows + j, d = next * rows + j + 1;
                tris.Add(a); tris.Add(c); tris.Add(b);
                tris.Add(b); tris.Add(c); tris.Add(d);
            }
        }

        waveMesh = new Mesh { name = "MOD_TobiramaWave" };
        // Vertices and colours are rewritten every frame in Step.
        waveMesh.MarkDynamic();
        waveMesh.vertices = waveVerts;
        waveMesh.colors = waveColors;
        waveMesh.triangles = tris.ToArray();
        MeshObject("wave", waveMesh, waveMat);
    }

    // The flood disc is its own mesh with its own material: a centre vertex, an inner ring at half the front and an
    // outer ring at the front.
    private void BuildFlood()
    {
        // Vertex 0 is the centre, 1..N are the inner ring and N+1..2N the outer ring, which makes
        // 113 vertices for N = 56.
        floodVerts = new Vector3[1 + N + N];
        floodColors = new Color[floodVerts.Length];

        var tris = new List<int>();
        for (int i = 0; i < N; i++)
        {
            int next = (i + 1) % N;
            int a = 1 + i, b = 1 + next, c = 1 + N + i, d = 1 + N + next;
            // One fan triangle goes from the centre to the inner ring, then two triangles join the
            // inner ring to the outer one.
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

    // Ground height at r metres along spoke i, interpolated between the samples taken in Init.
    private float Floor(int i, float r)
    {
        // u runs from 0 to M along the spoke and stays at the last sample beyond the reach. The
        // 0.01 floor on the divisor keeps a zero reach from dividing by zero.
        float u = Mathf.Clamp01(r / Mathf.Max(0.01f, reach[i])) * M;
        // Capping j at M - 1 keeps j + 1 in range. At r = reach, u = 8 gives j = 7 with a blend
        // weight of 1, which lands exactly on sample 8.
        int j = Mathf.Min(M - 1, Mathf.FloorToInt(u));
        return Mathf.Lerp(floorY[i, j], floorY[i, j + 1], u - j);
    }

    private void Update()
    {
        t += Time.deltaTime;
        // Lifetime is the sweep, plus the 0.6 s collapse, plus the 2.4 s drain.
        if (t >= seconds + Collapse + Drain)
        {
            Destroy(gameObject);
            return;
        }
        Step(Time.deltaTime);
    }

    private void Step(float dt)
    {
        float front = TobiramaWater.WaveFront(t, radius, seconds);
        float rise = Mathf.Clamp01(t / 0.15f);                      // the wave grows in over the first 0.15 s
        float sweep = Mathf.Clamp01(t / seconds);                   // how far through the sweep
        float end = Mathf.Clamp01((t - seconds) / Collapse);        // the wave falls once the sweep is done
        // Height starts at the peak, shrinks to 0.6 of it by the end of the sweep, then falls to
        // zero over the collapse. A 1.3 m peak halfway through the sweep gives 1.3 × 0.8 = 1.04 m.
        float scale = peak * rise * Mathf.Lerp(1f, Collapse, sweep) * (1f - end);

        // How wide the profile is drawn: wider the further out the front has got.
        float speed = Mathf.Lerp(Collapse, 1.3f, Mathf.Clamp01(front / Mathf.Max(1f, radius)))
                    * (0.4f + Collapse * rise);

        // Deep blue at the foot of the wave, foam at the crest.
        Color deep = new(0.12f, 0.45f, 0.85f, 1f);

        for (int i = 0; i < N; i++)
        {
            // A spoke's front never passes its reach.
            float outer = Mathf.Min(front, reach[i]);
            float h = scale;

            if (front >= reach[i])
            {
                if (crashAt[i] < 0f)
                {
                    // This is recorded only once, so the height loss below is timed from the first
                    // contact.
                    crashAt[i] = t;
                    if (dt > 0f) Crash(i, h);                       // dt is zero on Init's preview step: no flash before frame one
                }
                h *= 1f - Mathf.Clamp01((t - crashAt[i]) / 0.35f);  // the obstacle takes the wave down
            }

            for (int j = 0; j < Profile.Length; j++)
            {
                var s = Profile[j];
                // Samples stay between the centre and 5 cm past the obstacle. The back of the
                // profile never crosses the centre, and the front never runs through the wall.
                float r = Mathf.Clamp(outer + s.x * speed, 0f, reach[i] + 0.05f);
                var p = center + dirs[i] * r;
                // The 3 cm lift keeps the zero-height ends of the profile just above the ground.
                p.y = Floor(i, r) + s.y * h + 0.03f;
                waveVerts[i * Profile.Length + j] = p;

                // Squaring the height share keeps foam near the top: a sample at 0.58 of the peak
                // is only 0.34 foam.
                var c = Color.Lerp(deep, Fx.DagonFoam, s.y * s.y);
                // Alpha runs from 0.2 at the foot to 0.8 at the crest. It fades once local height
                // drops below 0.12 m, where h / 0.15 + 0.2 reaches 1, so crashed spokes turn
                // clear.
                c.a = (0.2f + Collapse * s.y) * (1f - end) * Mathf.Clamp01(h / 0.15f + 0.2f);
                waveColors[i * Profile.Length + j] = c;
            }
            // Sample 5 is the profile's 1.00 peak, and the crest line sits 2 cm above it.
            crestPts[i] = waveVerts[i * Profile.Length + CrestIndex] + Vector3.up * 0.02f;
        }

        waveMesh.vertices = waveVerts;
        waveMesh.colors = waveColors;
        waveMesh.RecalculateBounds();               // the sheet follows the ground, so its box changes every frame

        crest.SetPositions(crestPts);
        Fx.SetLine(crest, Fx.DagonFoam, 0.8f * (1f - end) * rise, 0.25f);

        // The flood disc rises in over 0.3 s and drains once the sweep is over.
        float settle = Mathf.Clamp01(t / 0.3f);
        // Draining starts 0.3 s after the sweep and is done 2.7 s after it, ahead of destruction
        // at 3.0 s.
        float fall = Mathf.Clamp01((t - seconds - 0.3f) / Drain);
        float floodY_ = 0.22f * settle * (1f - fall);
        // Alpha falls with the square of the drain, so the water stays visible while its level
        // drops.
        float floodA = 0.55f * settle * (1f - fall * fall);

        float mean = 0f;
        for (int i = 0; i < N; i++) mean += floorY[i, 0];
        mean /= N;

        floodVerts[0] = new Vector3(center.x, mean + floodY_, center.z);
        floodColors[0] = new Color(0.3f, 0.62f, 0.95f, floodA * 0.8f);

        for (int i = 0; i < N; i++)
        {
            // The disc's rim stays 0.5 m behind the front, under the back of the wave. While the
            // front is under 0.5 m out, the rim collapses onto the centre.
            float outer = Mathf.Max(0f, Mathf.Min(front, reach[i]) - 0.5f);

            var m = center + dirs[i] * outer * 0.5f;
            m.y = Floor(i, outer * 0.5f) + floodY_;
            var o = center + dirs[i] * outer;
            o.y = Floor(i, outer) + floodY_;

            floodVerts[1 + i]     = m;
            floodVerts[1 + N + i] = o;
            floodColors[1 + i]     = new Color(0.2f, 0.52f, 0.9f, floodA);
            floodColors[1 + N + i] = new Color(0.35f, 0.68f, 1f, floodA * 0.9f);
        }

        floodMesh.vertices = floodVerts;
        floodMesh.colors = floodColors;
        floodMesh.RecalculateBounds();

        // Three rings running outward over the flood.
        for (int k = 0; k < ripples.Length; k++)
        {
            var line = ripples[k];
            if (line == null) continue;

            // Each ring runs out from the centre every 1 / 0.6 ≈ 1.67 s, the three a third of a
            // cycle apart, fading as they go.
            float phase = (t * Collapse + k / (float)ripples.Length) % 1f;
            for (int i = 0; i < N; i++)
            {
                float r = Mathf.Max(0f, Mathf.Min(front, reach[i]) - 0.5f) * phase;
                var p = center + dirs[i] * r;
                p.y = Floor(i, r) + floodY_ + 0.02f;
                ripplePts[i] = p;
            }
            line.SetPositions(ripplePts);
            Fx.SetLine(line, new Color(0.75f, 0.92f, 1f, 1f), floodA * (1f - phase) * 0.9f, 0.07f);
        }

        // Spray thrown off the crest, except from spokes that crashed a while ago, and a little mist.
        if (dt > 0f && end < 1f && spray != null)
        {
            // Up to 12 droplet draws happen per frame while the wave stands, falling to none as it
            // collapses.
            int crashes = Mathf.RoundToInt(12f * (1f - end));
            for (int k = 0; k < crashes; k++)
            {
                int i = Random.Range(0, N);
                // Spokes that crashed more than 0.35 s ago have no height left to throw spray
                // from.
                if (crashAt[i] >= 0f && t - crashAt[i] > 0.35f) continue;

                var c = Random.value < 0.55f ? Fx.DagonWater : Fx.DagonFoam;
                c.a = 0.9f;
                Fx.Emit(spray, crestPts[i],
                    dirs[i] * Random.Range(1f, 3f) + Vector3.up * Random.Range(1.5f, 4f) + Random.insideUnitSphere * 0.5f,
                    Random.Range(0.05f, 0.12f), Random.Range(0.4f, 0.8f), c);
            }

            if (mist != null && Random.value < 0.5f)
            {
                int i = Random.Range(0, N);
                Fx.Emit(mist, crestPts[i], dirs[i] + Vector3.up * 0.3f,
                    Random.Range(0.5f, 1f), Random.Range(0.6f, 1f), new Color(0.85f, 0.95f, 1f, 0.3f));
            }
        }

        // Glow starts at 3, fades over the sweep and the collapse, and leaves up to 0.33 from the
        // flood while it drains.
        if (glow != null) glow.intensity = 3f * (1f - sweep) * (1f - end) + 0.6f * floodA;
    }

    // A spoke's front hits an obstacle: a burst of spray thrown up and back off it.
    private void Crash(int i, float h)
    {
        if (spray == null) return;
        var at = center + dirs[i] * reach[i];
        // The burst starts at half the wave's height at the obstacle and is thrown up and back
        // toward the centre.
        at.y = Floor(i, reach[i]) + h * 0.5f;
        for (int k = 0; k < 10; k++)
        {
            var c = Random.value < 0.5f ? Fx.DagonWater : Fx.DagonFoam;
            c.a = 0.9f;
            Fx.Emit(spray, at + Random.insideUnitSphere * 0.3f,
                Vector3.up * Random.Range(3f, 7f) - dirs[i] * Random.Range(0.5f, 2f) + Random.insideUnitSphere * Collapse,
                Random.Range(0.05f, 0.13f), Random.Range(0.5f, 0.9f), c);
        }
    }

    private void OnDestroy()
    {
        // The two meshes built here are destroyed with the object, along with the two tinted
        // materials.
        if (waveMesh != null)    Destroy(waveMesh);
        if (floodMesh != null)   Destroy(floodMesh);
        if (waveMat != null)     Destroy(waveMat);
        if (floodMat != null)    Destroy(floodMat);
    }
}
