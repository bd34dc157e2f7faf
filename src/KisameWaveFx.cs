/*
 * Plays a wave across a fan of rays, set up once in Init and advanced each frame by Step. Init
 * casts N = 30 rays across the given angle from center to find how far each may travel, samples M
 * + 1 floor heights along each, and builds two dynamic meshes that Step rewrites in place.
 * Everything is timed from t: the spit jet runs for the first SpitLength seconds, the wave appears
 * 0.3 s in, holds for seconds, sinks over Collapse, and the flood sheet drains over Drain before
 * Update destroys the object. The front distance comes from KisameWater.WaveFront; each ray clamps
 * it to its own reach, crashes once when the front passes, and uses Floor so vertices follow the
 * ground.
 */
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

/*
    The wave technique's visual part.

    A fan of rays is sampled against the ground. Each ray carries a transverse
    profile (crest, wall, tail) that travels out to where the ray is blocked,
    crashes there, and leaves a flood sheet behind that drains away.
*/
internal class KisameWaveFx : MonoBehaviour
{
    /// <summary>
    /// Number of rays in the fan.
    /// </summary>
    const int N = 30;
    /// <summary>
    /// Segments per ray; each ray has M + 1 floor samples.
    /// </summary>
    const int M = 8;
    /// <summary>
    /// Seconds the wave takes to sink after the hold; the same 0.6 also serves as the minimum ray
    /// reach, a first-person mouth offset, and an alpha, size and chance factor.
    /// </summary>
    const float Collapse = 0.6f;
    /// <summary>
    /// Seconds the flood sheet takes to fade out once the wave has gone.
    /// </summary>
    const float Drain = 2.2f;
    /// <summary>
    /// Profile point with height 1, the top of the wave, which the crest line follows.
    /// </summary>
    const int CrestIndex = 5;
    /// <summary>
    /// Seconds the jet from the mouth is shown.
    /// </summary>
    const float SpitLength = 0.42f;

    // A ray's wave profile: x along the ray (scaled by the crest length), y as a
    // fraction of the wave's height.
    static readonly Vector2[] Profile = new Vector2[]
    {
        new Vector2(-2.8f, 0), new Vector2(-2.2f, 0.12f), new Vector2(-1.5f, 0.32f),
        new Vector2(-1f, 0.58f), new Vector2(-0.5f, 0.85f), new Vector2(-0.1f, 1),
        new Vector2(0.25f, 0.92f), new Vector2(0.45f, 0.66f), new Vector2(0.55f, 0.34f),
        new Vector2(0.58f, 0)
    };

    Pawn caster;
    Vector3 center, fwd, mouth;
    float range, seconds, peak;
    float t;

    /// <summary>
    /// Per-ray direction, free distance (at least Collapse), floor heights at j/M of that distance,
    /// and the time the ray crashed, with -1 meaning not yet.
    /// </summary>
    readonly Vector3[] dirs = new Vector3[N];
    readonly float[] reach = new float[N];
    readonly float[,] floorY = new float[N, M + 1];
    readonly float[] crashAt = new float[N];

    Mesh waveMesh, floodMesh;
    Vector3[] waveVerts, floodVerts;
    Color[] waveColors, floodColors;
    Material waveMat, floodMat;
    LineRenderer crest, spit;
    readonly Vector3[] crestPts = new Vector3[N];
    readonly Vector3[] spitPts = new Vector3[10];
    ParticleSystem spray, mist;
    Light glow;
    FMODUnity.EventReference impact;
    /// <summary>
    /// Set once the wave clock first reaches zero, so the opening splash and shake happen once.
    /// </summary>
    bool rolled;

    public void Init(Pawn caster, Vector3 center, float range, float seconds,
                     float yaw, float angle, FMODUnity.EventReference impact)
    {
        this.caster = caster;
        this.center = center;
        this.range = range;
        this.seconds = seconds;
        this.impact = impact;

        fwd = Quaternion.Euler(0f, yaw, 0f) * Vector3.forward;
        // Example: range 10 gives 1.5; range 5 gives 0.75, raised to 1.2; range 20 gives 3, cut to
        // 2.8.
        peak = Mathf.Clamp(range * 0.15f, 1.2f, 2.8f);
        // Mesh vertices are world positions, so the root stays at the origin.
        transform.position = Vector3.zero;

        Transform self = caster != null ? caster.transform : null;
        // Without a caster the jet starts 1.5 above the centre.
        mouth = caster != null ? Bones.Mouth(caster) : (center + Vector3.up * 1.5f);

        float half = angle * 0.5f;
        for (int i = 0; i < N; i++)
        {
            // Example: with angle 90, ray 0 points at yaw - 45, ray 29 at yaw + 45, and ray 15
            // about 1.55 degrees right of yaw.
            float a = yaw + Mathf.Lerp(-half, half, i / (float)(N - 1));
            dirs[i] = Quaternion.Euler(0f, a, 0f) * Vector3.forward;
            // Every ray reaches at least Collapse, even when blocked right away.
            reach[i] = Mathf.Max(Collapse, Combat.FreeDistance(
                center + Vector3.up * 0.5f, dirs[i], range, 0.3f, self));
            crashAt[i] = -1f;
            for (int j = 0; j <= M; j++)
            {
                // Each sample starts 1.2 above the centre's height so ground slightly higher than
                // the caster can still be found.
                Vector3 pt = center + dirs[i] * (reach[i] * j / M) + Vector3.up * 1.2f;
                Vector3 h = Combat.FloorBelow(pt, self, 3.5f);
                // A result at the start height is treated as no ground and falls back to the
                // centre's height.
                float gy = Mathf.Abs(h.y - pt.y) < 0.0001f ? center.y : h.y;
                // Heights stay within 1.5 of the centre so a deep drop or tall ledge cannot
                // stretch the wave.
                floorY[i, j] = Mathf.Clamp(gy, center.y - 1.5f, center.y + 1.5f);
            }
        }

        // Two separate materials, each destroyed in OnDestroy.
        waveMat = Fx.Tinted(new Color(0.8f, 0.93f, 1f, 1f));
        floodMat = Fx.Tinted(new Color(0.8f, 0.93f, 1f, 1f));
        BuildWave();
        BuildFlood();

        crest = Fx.NewLine(transform, "crest");
        crest.GetComponent<Renderer>().sharedMaterial = Fx.SoftLine;
        crest.loop = false;
        crest.positionCount = N;
        spit = Fx.NewLine(transform, "spit");
        spit.GetComponent<Renderer>().sharedMaterial = Fx.SoftLine;
        spit.positionCount = spitPts.Length;
        // The jet widens from 0.35 at the mouth to full width where it lands.
        spit.widthCurve = AnimationCurve.Linear(0f, 0.35f, 1f, 1f);

        spray = Fx.DagonDroplets(transform, 1400);
        mist = Fx.NewParticles(transform, "mist", 240, -0.02f);
        ParticleSystem.SizeOverLifetimeModule sz = mist.sizeOverLifetime;
        sz.enabled = true;
        // Mist puffs grow from half to 1.8 times their start size over their life.
        sz.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0f, 0.5f, 1f, 1.8f));

        GameObject go = new GameObject("glow");
        go.transform.SetParent(transform, false);
        go.transform.position = center + Vector3.up * 1.2f + fwd * 1.5f;
        glow = Fx.AddLight(go, new Color(0.45f, 0.8f, 1f), range * 0.8f);

        Fx.PlaySound(impact, mouth);
        // The first Step runs with dt = 0, which places everything but emits no spray and fires no
        // crash.
        Step(0f);
    }

    GameObject MeshObject(string name, Mesh mesh, Material mat)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(transform, false);
        go.AddComponent<MeshFilter>().sharedMesh = mesh;
        MeshRenderer mr = go.AddComponent<MeshRenderer>();
        mr.sharedMaterial = mat;
        mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        mr.receiveShadows = false;
        return go;
    }

    void BuildWave()
    {
        // Each ray owns K = 10 consecutive vertices from i × K; neighbouring rays are joined by
        // two triangles per profile segment, 29 × 9 × 2 = 522 triangles. Vertices stay zero until
        // Step fills them.
        int K = Profile.Length;
        waveVerts = new Vector3[N * K];
        waveColors = new Color[N * K];
        List<int> tris = new List<int>();
        for (int i = 0; i < N - 1; i++)
        {
            int i1 = i + 1;
            for (int j = 0; j < K - 1; j++)
            {
                int a = i * K + j, b = i * K + j + 1, c = i1 * K + j, d = i1 * K + j + 1;
                tris.Add(a); tris.Add(c); tris.Add(b);
                tris.Add(b); tris.Add(c); tris.Add(d);
            }
        }
        waveMesh = new Mesh { name = "MOD_KisameWave" };
        // Marked dynamic because vertices and colours are rewritten every frame.
        waveMesh.MarkDynamic();
        waveMesh.vertices = waveVerts;
        waveMesh.colors = waveColors;
        waveMesh.triangles = tris.ToArray();
        MeshObject("wave", waveMesh, waveMat);
    }

    void BuildFlood()
    {
        // Vertex 0 is the centre, 1..N the inner ring and N+1..2N the outer ring, 61 in all; each
        // pair of rays gets one fan triangle and one quad, 87 triangles.
        floodVerts = new Vector3[1 + 2 * N];
        floodColors = new Color[floodVerts.Length];
        List<int> tris = new List<int>();
        for (int i = 0; i < N - 1; i++)
        {
            int i1 = i + 1;
            int aIn = 1 + i, bIn = 1 + i1, aOut = 1 + N + i, bOut = 1 + N + i1;
            tris.Add(0); tris.Add(bIn); tris.Add(aIn);
            tris.Add(aIn); tris.Add(bIn); tris.Add(aOut);
            tris.Add(aOut); tris.Add(bIn); tris.Add(bOut);
        }
        floodMesh = new Mesh { name = "MOD_KisameFlood" };
        floodMesh.MarkDynamic();
        floodMesh.vertices = floodVerts;
        floodMesh.colors = floodColors;
        floodMesh.triangles = tris.ToArray();
        MeshObject("flood", floodMesh, floodMat);
    }

    float Floor(int i, float r)
    {
        // Maps distance r to a fractional sample index; example: reach 8 and r = 3 give u = 3 and
        // floorY[i, 3]; r at or past reach gives j = 7 with fraction 1, which is floorY[i, 8].
        float u = Mathf.Clamp01(r / Mathf.Max(0.01f, reach[i])) * M;
        int j = Mathf.Min(M - 1, Mathf.FloorToInt(u));
        return Mathf.Lerp(floorY[i, j], floorY[i, j + 1], u - j);
    }

    void Update()
    {
        t += Time.deltaTime;
        // The flood finishes draining at t = seconds + 2.8, so the object is removed 0.3 s after
        // the sheet has fully faded.
        if (t >= 0.3f + seconds + Collapse + Drain)
        {
            Destroy(gameObject);
            return;
        }
        Step(Time.deltaTime);
    }

    void Spit(float dt)
    {
        // Track the mouth each frame: the caster might be walking while casting.
        if (caster != null)
        {
            mouth = Bones.Mouth(caster);
            // In first person the jet starts 0.6 further forward.
            if (Bones.InFirstPerson(caster)) mouth += fwd * Collapse;
        }
        float u = t / SpitLength;
        // Full strength for the first 70% of SpitLength, about 0.29 s, then a linear fade to zero
        // at 0.42 s.
        float fade = u < 0.7f ? 1f : Mathf.Clamp01((1f - u) / 0.3f);
        if (u >= 1f)
        {
            Fx.SetLine(spit, Fx.DagonWater, 0f, 0f);
            return;
        }

        // The jet arcs from the mouth down to the floor just ahead.
        Vector3 target = center + fwd * 1.6f;
        // The landing height comes from ray 15's samples, the ray next to the fan's centre line.
        target.y = Floor(15, 1.6f) + 0.05f;
        // Nested lerps form a quadratic curve through a control point 0.9 ahead of the mouth,
        // jittered by up to 3 cm per point.
        Vector3 ctrl = mouth + fwd * 0.9f;
        for (int k = 0; k < spitPts.Length; k++)
        {
            float s = k / (spitPts.Length - 1f);
            Vector3 a = Vector3.Lerp(mouth, ctrl, s);
            Vector3 b = Vector3.Lerp(ctrl, target, s);
            spitPts[k] = Vector3.Lerp(a, b, s) + Random.insideUnitSphere * 0.03f;
        }
        spit.SetPositions(spitPts);
        Fx.SetLine(spit, Fx.DagonWater, 0.85f * fade, 0.55f * fade);

        if (dt > 0f && spray != null)
        {
            // Up to 10 droplets a frame at the landing spot, fewer as the jet fades.
            int n = Mathf.RoundToInt(10f * fade);
            for (int i = 0; i < n; i++)
            {
                Color c = Random.value < 0.5f ? Fx.DagonWater : Fx.DagonFoam;
                c.a = 0.9f;
                Fx.Emit(spray, target + Random.insideUnitSphere * 0.3f,
                    fwd * Random.Range(1f, 4f) + Vector3.up * Random.Range(1f, 3f)
                        + Random.insideUnitSphere,
                    Random.Range(0.05f, 0.12f), Random.Range(0.4f, 0.8f), c);
            }
        }
    }

    void Step(float dt)
    {
        Spit(dt);
        float L = KisameWater.WaveFront(t, range, seconds);
        // The wave clock starts 0.3 s after the cast, overlapping the jet.
        float tw = t - 0.3f;
        float appear = Mathf.Clamp01(tw / 0.2f);
        float hold = Mathf.Clamp01(tw / seconds);
        // appear fills over 0.2 s, hold over the hold time, and dead over the collapse after it.
        float dead = Mathf.Clamp01((tw - seconds) / Collapse);
        // Rolling height: grows in, sinks through the hold, gone once it collapses.
        float h = peak * appear * Mathf.Lerp(1f, 0.55f, hold) * (1f - dead);
        // The profile is stretched longer as the front travels further.
        float crestLen = Mathf.Lerp(Collapse, 1.35f,
            Mathf.Clamp01(L / Mathf.Max(1f, range))) * (0.4f + Collapse * appear);
        Color inside = new Color(0.12f, 0.45f, 0.85f, 1f);
        int K = Profile.Length;

        if (!rolled && tw >= 0f)
        {
            rolled = true;
            if (spray != null)
                Fx.DagonSplash(spray, center + fwd * 1.6f + Vector3.up * 0.2f, 2f, fwd * 2f + Vector3.up * 2f);
            Fx.Shake(center, range + 4f, 0.45f);
        }

        // --- per-ray wave shell ---
        for (int i = 0; i < N; i++)
        {
            float limit = Mathf.Min(L, reach[i]);
            float grow = h;
            if (L >= reach[i] && tw > 0f)
            {
                // Each ray records its crash once; the crash spray is skipped on the dt = 0 call
                // from Init.
                if (crashAt[i] < 0f)
                {
                    crashAt[i] = t;
                    if (dt > 0f) Crash(i, grow);
                }
                // A crashed ray's height flattens to zero over 0.35 s.
                grow *= 1f - Mathf.Clamp01((t - crashAt[i]) / 0.35f);
            }
            // The outer rays of the fan are lower.
            float edge = Mathf.Min(i, N - 1 - i) / 3f;
            // Example: ray 0 gets 0.55 of the height, ray 1 0.7, and rays three or more from
            // either end full height.
            grow *= Mathf.Lerp(0.55f, 1f, Mathf.Clamp01(edge));

            for (int j = 0; j < K; j++)
            {
                Vector2 p = Profile[j];
                // Profile points ahead of a blocked front are held at reach + 0.05, so the wave
                // piles up against the obstacle.
                float r = Mathf.Clamp(limit + p.x * crestLen, 0f, reach[i] + 0.05f);
                Vector3 pos = center + dirs[i] * r;
                pos.y = Floor(i, r) + p.y * grow + 0.03f;
                waveVerts[i * K + j] = pos;
                // Colour runs from deep blue at the base to foam at the top, weighted by the
                // square of the height fraction.
                Color c = Color.Lerp(inside, Fx.DagonFoam, p.y * p.y);
                // Hidden until the wave clock starts, fading with collapse, and dimming to a fifth
                // as a ray's height nears zero.
                c.a = (0.2f + Collapse * p.y) * (1f - dead)
                      * Mathf.Clamp01(grow / 0.15f + 0.2f) * (tw > 0f ? 1f : 0f);
                waveColors[i * K + j] = c;
            }
            crestPts[i] = waveVerts[i * K + CrestIndex] + Vector3.up * 0.02f;
        }
        waveMesh.vertices = waveVerts;
        waveMesh.colors = waveColors;
        // Bounds must be recomputed because the vertices move, or the mesh could be culled while
        // on screen.
        waveMesh.RecalculateBounds();
        crest.SetPositions(crestPts);
        Fx.SetLine(crest, Fx.DagonFoam, 0.8f * (1f - dead) * appear, 0.28f);

        // --- drained flood sheet ---
        float k = Mathf.Clamp01(tw / 0.3f);
        float dr = Mathf.Clamp01((tw - seconds - 0.3f) / Drain);
        float fLoft = 0.25f * k * (1f - dr);
        // The sheet builds over 0.3 s; loft falls linearly with the drain but opacity with its
        // square, so at half drained the loft is half and the opacity three quarters.
        float fInner = 0.55f * k * (1f - dr * dr);
        float fOuter = 0f;
        // The centre vertex sits at the average of each ray's first floor sample, taken at the
        // centre itself.
        for (int i = 0; i < N; i++) fOuter += floorY[i, 0];
        fOuter /= N;
        floodVerts[0] = new Vector3(center.x, fOuter + fLoft, center.z);
        floodColors[0] = new Color(0.30f, 0.62f, 0.95f, fInner * 0.8f);
        for (int i = 0; i < N; i++)
        {
            // The outer ring trails the front by 0.5 and the inner ring lies halfway out.
            float u = Mathf.Max(0f, Mathf.Min(L, reach[i]) - 0.5f);
            Vector3 p0 = center + dirs[i] * u * 0.5f;
            p0.y = Floor(i, u * 0.5f) + fLoft;
            Vector3 p1 = center + dirs[i] * u;
            p1.y = Floor(i, u) + fLoft;
            floodVerts[1 + i] = p0;
            floodVerts[1 + N + i] = p1;
            floodColors[1 + i] = new Color(0.20f, 0.52f, 0.90f, fInner);
            floodColors[1 + N + i] = new Color(0.35f, 0.68f, 1f, fInner * 0.9f);
        }
        floodMesh.vertices = floodVerts;
        floodMesh.colors = floodColors;
        floodMesh.RecalculateBounds();

        if (dt > 0f && tw > 0f && dead < 1f && spray != null)
        {
            // Foam off the crest, except on rays whose crash has already settled.
            int spots = Mathf.RoundToInt(14f * (1f - dead));
            for (int s = 0; s < spots; s++)
            {
                int i = Random.Range(0, N);
                if (crashAt[i] >= 0f && t - crashAt[i] > 0.35f) continue;
                Color c = Random.value < 0.55f ? Fx.DagonWater : Fx.DagonFoam;
                c.a = 0.9f;
                Fx.Emit(spray, crestPts[i], dirs[i] * Random.Range(1f, 3f)
                    + Vector3.up * Random.Range(1.5f, 4f) + Random.insideUnitSphere * 0.5f,
                    Random.Range(0.05f, 0.12f), Random.Range(0.4f, 0.8f), c);
            }
            // Roughly six frames in ten emit one mist puff.
            if (mist != null && Random.value < Collapse)
            {
                int i = Random.Range(0, N);
                Fx.Emit(mist, crestPts[i], dirs[i] + Vector3.up * 0.3f, Random.Range(0.5f, 1f),
                        Random.Range(Collapse, 1f), new Color(0.85f, 0.95f, 1f, 0.3f));
            }
        }
        if (glow != null)
        {
            // The light follows 70% of the front, never less than 1.5 ahead.
            glow.transform.position = center + fwd * Mathf.Max(1.5f, L * 0.7f) + Vector3.up * 1.2f;
            // Before the wave it glows at 1.5; after, it fades through the hold and collapse, plus
            // a little from the flood sheet.
            glow.intensity = (tw > 0f ? 3f * (1f - hold) * (1f - dead) : 1.5f) + Collapse * fInner;
        }
    }

    void Crash(int i, float h)
    {
        if (spray == null) return;
        // Spray comes from the ray's blocked end at half the current height, thrown upward and
        // back toward the centre.
        Vector3 pos = center + dirs[i] * reach[i];
        pos.y = Floor(i, reach[i]) + h * 0.5f;
        for (int s = 0; s < 8; s++)
        {
            Color c = Random.value < 0.5f ? Fx.DagonWater : Fx.DagonFoam;
            c.a = 0.9f;
            Fx.Emit(spray, pos + Random.insideUnitSphere * 0.3f,
                Vector3.up * Random.Range(3f, 7f) - dirs[i] * Random.Range(0.5f, 2f)
                    + Random.insideUnitSphere * Collapse,
                Random.Range(0.05f, 0.13f), Random.Range(0.5f, 0.9f), c);
        }
    }

    void OnDestroy()
    {
        // Frees the meshes and materials this instance created.
        if (waveMesh != null) Destroy(waveMesh);
        if (floodMesh != null) Destroy(floodMesh);
        if (waveMat != null) Destroy(waveMat);
        if (floodMat != null) Destroy(floodMat);
    }
}
