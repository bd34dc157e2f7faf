using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;

namespace JujutsuWand;

// serious punch: a line forward with shockwaves rippling along it
internal class SaitamaSeriousFx : JinwooKitFx
{
    private Vector3 from, dir, a, b;
    private float length, width;
    private readonly List<LineRenderer> rings = new List<LineRenderer>(), streaks = new List<LineRenderer>();
    private readonly List<Vector3> offsets = new List<Vector3>();

    public void Init(Vector3 from, Vector3 dir, float length, float width)
    {
        this.from = from;
        // A zero or near-zero direction (length under 0.01) falls back to forward.
        this.dir = dir.sqrMagnitude > 1e-4f ? dir.normalized : Vector3.forward;
        this.length = length;
        this.width = width;
        life = 1.2f;
        a = Vector3.Cross(this.dir, Vector3.up).normalized;
        b = Vector3.up;

        // shockwaves stepping out ahead of the fist, thickening as they go
        for (int i = 0; i < 6; i++)
            rings.Add(Line("ring" + i, 48, true));
        // air lifted along the path
        for (int i = 0; i < 16; i++)
        {
            streaks.Add(Line("streak" + i, 2, false));
            var o = Random.insideUnitCircle * width;
            // Vertical spread is cut to 0.6 of the width: width 2 gives up to 1.2 above or below.
            offsets.Add(a * o.x + b * o.y * 0.6f);
        }
        var dust = Fx.NewParticles(transform, "debris", 200, 0.8f);
        for (int i = 0; i < 160 && dust != null; i++)
        {
            var at = from + this.dir * Random.Range(0f, length) + a * Random.Range(-width, width)
                + Vector3.up * Random.Range(-0.8f, 1f);
            Fx.Emit(dust, at, this.dir * Random.Range(8f, 25f) + Random.insideUnitSphere * 4f,
                Random.Range(0.06f, 0.2f), Random.Range(0.5f, 1.1f),
                Random.value < 0.5f ? SaitamaFx.Wind : new Color(0.7f, 0.66f, 0.6f, 1f));
        }
        Fx.GamePoof(from + this.dir * 2f, 1.5f);
        Hook();
    }

    protected override void Tick(float k)
    {
        // All motion completes at t 0.5, well inside the 1.2 life.
        float reach = Mathf.Clamp01(t / 0.5f);
        for (int i = 0; i < rings.Count; i++)
        {
            // Each ring lags 0.08. Ring 5 starts at reach 0.4 and so only gets 60% of the way
            // along.
            float d = Mathf.Clamp01(reach - i * 0.08f);
            var c = from + dir * length * d;
            // Ring radius grows from 0.6 width at the start to 1.5 width at the far end.
            Ring(rings[i], c, a, b, width * (0.6f + d * 0.9f), 0f);
            // Rings that have not started yet stay invisible.
            Fx.SetLine(rings[i], i % 2 == 0 ? SaitamaFx.Shock : SaitamaFx.Wind,
                d > 0 ? 0.9f * (1f - k) : 0f, 0.14f * (1f - k) + 0.02f);
        }
        for (int i = 0; i < streaks.Count; i++)
        {
            // The last streak lags 0.3 and stops at 80% of the length.
            float p = Mathf.Clamp01(reach * 1.1f - i * 0.02f);
            // The tail trails at 30% of the head's distance.
            streaks[i].SetPosition(0, from + offsets[i] + dir * length * p * 0.3f);
            streaks[i].SetPosition(1, from + offsets[i] + dir * length * p);
            Fx.SetLine(streaks[i], SaitamaFx.Wind, 0.6f * (1f - k), 0.05f);
        }
    }
}

// Ground Pounder: a giant knuckle slams the earth before the caster - a crater, cracks racing out,
// broken ground, and a dust bloom rolling out
internal class SakuraGroundPoundFx : MonoBehaviour
{
    private const float Slam = 0.12f;
    private const float Hold = 4.5f;
    private const float Fade = 1.2f;

    private Vector3 floor;
    private float radius, yaw, s;
    private EventReference impact;
    private bool hasCaster;
    private Vector3 casterAt;

    public void Init(Vector3 floor, float radius, float yaw, float size, EventReference impact,
        Transform caster)
    {
        this.floor = floor;
        this.radius = Mathf.Clamp(radius, 1f, 30f);
        this.yaw = yaw;
        s = Mathf.Clamp(size, 0.2f, 3f);
        this.impact = impact;
        // The caster position is read once; later movement of the caster is not followed.
        hasCaster = caster != null; if (hasCaster) casterAt = caster.position;
        transform.position = floor;
        flat = new GameObject("flat").transform;
        flat.SetParent(transform, false);
        // lots of the effect lies flat - get it back into a horizontal plane
        flat.rotation = Quaternion.LookRotation(Vector3.up, Vector3.forward);
        BuildFist();
        // Puts the fist at the top of its drop before the first Update.
        PlaceFist(0f);
    }

    // ---- the fist ---------------------------------------------------------------------------

    private Transform fist;
    private Light fistLight;

    /// <summary>
    /// Registered in mats so OnDestroy frees it.
    /// </summary>
    private Material Clear(Color c)
    {
        var m = Fx.Tinted(c);
        mats.Add(m);
        return m;
    }

    private Material Lit(Color c, float glow)
    {
        var m = Fx.Solid(c, glow);
        mats.Add(m);
        return m;
    }

    private void BuildFist()
    {
        fistMat = Clear(new Color(1f, 0.42f, 0.68f, 0.5f));
        fistCore = Clear(new Color(1f, 0.85f, 0.93f, 0.7f));
        fist = new GameObject("fist").transform;
        fist.SetParent(transform, false);

        // palm, then four knuckles, each with a finger block
        Fx.Part(fist, PrimitiveType.Cube, Vector3.zero, new Vector3(0.62f, 0.5f, 0.5f), Vector3.zero, fistMat);
        for (int i = 0; i < 4; i++)
        {
            float x = -0.22f + i * 0.147f;
            Fx.Part(fist, PrimitiveType.Sphere, new Vector3(x, -0.26f, 0.06f), new Vector3(0.17f, 0.18f, 0.22f), Vector3.zero, fistMat);
            Fx.Part(fist, PrimitiveType.Cube, new Vector3(x, -0.12f, 0.26f), new Vector3(0.13f, 0.22f, 0.1f), Vector3.zero, fistMat);
        }
        Fx.Part(fist, PrimitiveType.Cube, new Vector3(-0.06f, 0f, 0.3f), new Vector3(0.36f, 0.1f, 0.1f), new Vector3(0f, 0f, -14f), fistMat);
        // wrist and forearm angling back
        Fx.Part(fist, PrimitiveType.Capsule, new Vector3(0f, 0.55f, -0.02f), new Vector3(0.42f, 0.32f, 0.4f), Vector3.zero, fistMat);
        Fx.Part(fist, PrimitiveType.Capsule, new Vector3(0f, 1.15f, -0.04f), new Vector3(0.36f, 0.42f, 0.34f), Vector3.zero, fistMat);
        // the bright core inside the palm
        Fx.Part(fist, PrimitiveType.Cube, new Vector3(0f, -0.06f, 0.03f), new Vector3(0.44f, 0.34f, 0.34f), Vector3.zero, fistCore);

        var glow = new GameObject("glow");
        glow.transform.SetParent(fist, false);
        fistLight = Fx.AddLight(glow, Fx.SakuraPink, 6f * s);
        fistLight.intensity = 3f;
    }

    private void PlaceFist(float k)
    {
        if (fist == null) return;
        // starts slow, then rams the last stretch
        float e = k * k;
        float height = Mathf.Lerp(2.6f, 0.36f, e) * s;
        fist.position = floor + Vector3.up * height;
        fist.rotation = Quaternion.Euler(0f, yaw, 0f); // only the turn matters, not the pitch
        fist.localScale = Vector3.one * 1.35f * s * Mathf.Lerp(0.75f, 1f, k);
    }

    // ---- impact -----------------------------------------------------------------------------

    private Transform flat, crater;
    private LineRenderer rim, wave, dustWave;
    private Light flash;
    private ParticleSystem dust, sparks;
    private Material fistMat, fistCore, craterMat;

    private void Impact()
    {
        // Set first so Impact runs exactly once.
        hit = true;
        Fx.PlaySound(impact, floor);
        Fx.PlayQuiet(GameParts.ExplosionSfx, floor, 0.55f);
        Fx.Shake(floor, Mathf.Max(10f, radius * 3f), 0.7f);

        var flashGo = new GameObject("flash");
        flashGo.transform.SetParent(transform, false);
        flashGo.transform.position = floor + Vector3.up * 0.8f;
        flash = Fx.AddLight(flashGo, new Color(1f, 0.6f, 0.78f), radius * 1.6f);
        flash.intensity = 7f;

        craterMat = Clear(new Color(0.12f, 0.08f, 0.06f, 0.85f));
        // Example: radius 10 gives 0.9 + 1.2 = 2.1. From about radius 14 on, the 2.6 cap holds.
        float inner = Mathf.Clamp(0.9f + radius * 0.12f, 1f, 2.6f) * s;
        crater = Fx.Part(transform, PrimitiveType.Capsule, Vector3.up * 0.025f,
            new Vector3(inner * 2f, 0.01f, inner * 2f), Vector3.zero, craterMat).transform;
        crater.position = floor + Vector3.up * 0.025f;
        rim = Fx.NewLine(flat, "rim");
        rim.alignment = LineAlignment.TransformZ;
        rim.loop = true;
        rim.positionCount = 40;
        for (int i = 0; i < 40; i++)
        {
            float ang = (float)i / 40 * Mathf.PI * 2f;
            float r = inner * Random.Range(0.92f, 1.1f); // ragged, not a neat machined ring
            rim.SetPosition(i, floor + new Vector3(Mathf.Cos(ang) * r, 0.04f, Mathf.Sin(ang) * r));
        }
        Fx.SetLine(rim, new Color(0.18f, 0.13f, 0.09f, 1f), 0.95f, 0.22f * s);

        // cracks racing outward, each a polyline that jags as it goes; capped so a huge charge cannot
        // turn into a solid floor of them
        int n = 12;
        for (int i = 0; i < n; i++)
        {
            // Each of the 12 slots is 30 degrees; the jitter moves a crack up to about 10.5
            // degrees within its slot.
            float ang = (i + Random.Range(-0.35f, 0.35f)) / n * Mathf.PI * 2f;
            var along = new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang));
            var across = new Vector3(-along.z, 0f, along.x);
            float reach = radius * Random.Range(0.55f, 0.95f);
            reach = Mathf.Min(reach, Combat.FreeDistance(floor + Vector3.up * 0.3f, along, reach, 0.05f));
            if (reach < 0.8f) continue; // a wall right there - keep the crack out of it
            var pts = new Vector3[10];
            for (int p = 0; p < pts.Length; p++)
            {
                float u = (float)p / (pts.Length - 1);
                // The root point has no jag, so every crack leaves the crater from a straight
                // start at 0.6 inner.
                float jig = p == 0 ? 0f : Random.Range(-0.3f, 0.3f) * s; // jags around the line
                pts[p] = floor + along * (inner * 0.6f + reach * u) + across * jig + Vector3.up * 0.035f;
            }
            var line = Fx.NewLine(flat, "crack");
            line.alignment = LineAlignment.TransformZ;
            line.numCapVertices = 0;
            line.widthCurve = AnimationCurve.Linear(0f, 1f, 1f, 0.12f); // thick at the root, thin at the tip
            // Placeholder count; Update sets the real count every frame.
            line.positionCount = 2;
            var glow = Fx.NewLine(flat, "crackGlow");
            glow.sharedMaterial = Fx.SoftLine;
            glow.alignment = LineAlignment.TransformZ;
            // the line of light that rides along the dark crack as it races out
            glow.widthCurve = AnimationCurve.Linear(0f, 1f, 1f, 0.2f);
            glow.positionCount = 2;
            cracks.Add(new Crack { Line = line, Glow = glow, Points = pts, Width = Random.Range(0.12f, 0.2f) * s });
        }

        // slabs of pavement heaved out of the crater, lifting and settling
        var rockMat = Lit(Fx.SakuraRock, 0.05f);
        // Example: radius 4 gives 10 slabs and radius 1 gives 7. Slabs skipped at walls lower the
        // count.
        int slabs_ = Mathf.Clamp(Mathf.RoundToInt(6f + radius), 7, 14);
        for (int i = 0; i < slabs_; i++)
        {
            float ang = (i + Random.Range(-0.3f, 0.3f)) / slabs_ * Mathf.PI * 2f;
            var dir = new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang));
            // The upper bound is at least inner * Fade (1.2 inner), which always exceeds the lower
            // 1.05 inner, so the range never inverts. For radius 10 and s 1: inner 2.1, range
            // 2.205 to 4.2.
            float reach = Random.Range(inner * 1.05f, Mathf.Max(inner * Fade, Mathf.Min(radius * 0.55f, 4.2f * s)));
            var at = floor + dir * reach;
            if (Combat.BlockedByWall(floor + Vector3.up * 0.4f, at + Vector3.up * 0.4f)) continue; // would land in the wall
            at = Combat.GroundBelow(at + Vector3.up * 0.8f, null, 2f); // follow the slope rather than float at the rim's height
            var size = new Vector3(Random.Range(0.6f, 1.3f), Random.Range(0.14f, 0.24f), Random.Range(0.55f, 1.05f)) * s;
            var slab = Fx.Part(transform, PrimitiveType.Cube, Vector3.zero, size, Vector3.zero, rockMat).transform;
            // The outward end is tipped up 18 to 40 degrees.
            slab.rotation = Quaternion.LookRotation(dir) * Quaternion.Euler(-Random.Range(18f, 40f),
                Random.Range(-15f, 15f), Random.Range(-12f, 12f));
            slab.position = at + Vector3.up * size.y * 0.15f; // buried to the same depth wherever it went
            slab.position -= Vector3.up * (0.6f * s);
            // Rest and Depth must match the start pose set just above. Update rebuilds the
            // position from them, and at impact it yields Rest - Depth.
            slabs.Add(new Slab { T = slab, Rest = at + Vector3.up * size.y * 0.15f, Depth = 0.6f * s });
        }

        // loose chunks thrown outward and up, falling with a little spin
        for (int i = 0; i < 16; i++)
        {
            var p = Random.insideUnitCircle * inner;
            float sz = Random.Range(0.06f, 0.2f) * s;
            var ch = Fx.Part(transform, PrimitiveType.Cube, Vector3.zero, Vector3.one * sz,
                Random.insideUnitSphere * 180f, rockMat);
            ch.transform.position = floor + new Vector3(p.x, 0.15f, p.y);
            // A chunk spawned at the exact centre gets a zero fling and AwayFromCaster returns it
            // as is, so it goes straight up.
            var fling = new Vector3(p.x, 0f, p.y).normalized;
            // nothing is thrown straight at the caster
            fling = AwayFromCaster(fling);
            chunks.Add(new Chunk
            {
                T = ch.transform,
                V = Vector3.up * Random.Range(4f, 8f) * Mathf.Sqrt(s) + fling * Random.Range(1f, 3.5f),
                Spin = Random.insideUnitSphere * 540f,
                Floor = floor.y + sz * 0.5f
            });
        }

        // shockwave racing out across the ground, trailing a lower wave of dust
        wave = Fx.NewLine(flat, "wave");
        wave.sharedMaterial = Fx.SoftLine;
        wave.alignment = LineAlignment.TransformZ;
        wave.loop = true;
        wave.positionCount = 64;
        dustWave = Fx.NewLine(transform, "dustWave");
        dustWave.sharedMaterial = Fx.SoftLine;
        dustWave.loop = true;
        dustWave.positionCount = 64;

        // dust: a heavy bank near the ground, and a looser bloom rolling out over it
        dust = Fx.NewParticles(transform, "dust", 400, -0.02f);
        var growth = dust.sizeOverLifetime;
        growth.enabled = true;
        growth.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0f, 0.6f, 1f, 1.6f));
        for (int i = 0; i < 80; i++)
        {
            var ang = Random.value * Mathf.PI * 2f;
            var dir = new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang));
            var at = floor + dir * inner * 0.5f + Vector3.up * 0.25f;
            float reach = Random.Range(0.7f, 1.3f) * radius;
            float spread = Random.Range(0.7f, 1.3f);
            // The check covers the first 60% of each puff's travel, not just its start.
            if (NearCaster(at, at + dir * reach * spread * 0.6f)) continue; // do not bury the caster in it
            Fx.Emit(dust, at, dir * reach + Vector3.up * Random.Range(0.2f, 1f),
                Random.Range(0.6f, 1.4f) * s, spread, new Color(Fx.DustColor.r, Fx.DustColor.g, Fx.DustColor.b, 0.5f));
        }
        for (int i = 0; i < 40; i++)
        {
            var d = Random.insideUnitCircle * radius * 0.8f;
            var at = floor + new Vector3(d.x, 0.2f, d.y);
            if (NearCaster(at, at)) continue;
            Fx.Emit(dust, at, Vector3.up * Random.Range(0.5f, 1.6f) + Random.insideUnitSphere * 0.3f,
                Random.Range(0.6f, 1.3f) * s, Random.Range(0.9f, 1.5f),
                new Color(Fx.DustColor.r, Fx.DustColor.g, Fx.DustColor.b, 0.4f));
        }

        // pale sparks struck off the broken stone
        sparks = Fx.NewParticles(transform, "sparks", 160, 0.8f);
        for (int i = 0; i < 55; i++)
        {
            var d = Random.onUnitSphere;
            // Folding y and adding 0.2 keeps every spark with some upward component.
            d.y = Mathf.Abs(d.y) + 0.2f; // they go up and out, not down into the ground
            // the flat part of the throw steers clear of the caster
            var flatD = AwayFromCaster(new Vector3(d.x, 0f, d.z).normalized) * new Vector2(d.x, d.z).magnitude;
            d = new Vector3(flatD.x, d.y, flatD.z);
            Fx.Emit(sparks, floor + Vector3.up * 0.2f, d.normalized * Random.Range(3f, 9f) * Mathf.Sqrt(s),
                Random.Range(0.05f, 0.14f) * s, Random.Range(0.3f, 0.8f),
                Random.value < 0.5f ? Fx.SakuraPink : Fx.SakuraPinkCore);
        }
    }

    private bool NearCaster(Vector3 a, Vector3 b)
    {
        if (!hasCaster) return false;
        var cc = new Vector2(casterAt.x, casterAt.z);
        var pa = new Vector2(a.x, a.z);
        var ba = new Vector2(b.x, b.z) - pa;
        // Projects the caster onto segment a-b in XZ only, clamped to the ends, so height is
        // ignored. A zero-length segment tests point a alone.
        float h = ba.sqrMagnitude > 1e-6f ? Mathf.Clamp01(Vector2.Dot(cc - pa, ba) / ba.sqrMagnitude) : 0f;
        // The keep-out distance is Fade * s, so it is 1.2 at size 1. Fade doubles here as a length
        // scale.
        return (pa + ba * h - cc).magnitude < Fade * s;
    }

    private Vector3 AwayFromCaster(Vector3 dir)
    {
        if (!hasCaster || dir.sqrMagnitude < 1e-6f) return dir;
        // away points from the impact toward the caster. toward above 0.5 means dir lies within 60
        // degrees of the caster.
        var away = casterAt - floor; away.y = 0f;
        // With the caster standing on the impact point there is no side to steer from, so
        // directions pass through unchanged.
        if (away.sqrMagnitude < 1e-4f) return dir;
        away.Normalize();
        // how much of this is aimed AT the caster - used to correct some of it in the other direction
        float toward = Vector3.Dot(dir, away);
        if (toward <= 0.5f) return dir; // already going the right way
        // Mirrors dir across the plane square to the caster direction. A throw straight at the
        // caster (toward 1) comes back as straight away from it.
        return (dir - away * (2f * toward)).normalized; // bounce it back off the caster
    }

    // ---- update -----------------------------------------------------------------------------

    private readonly List<Crack> cracks = new List<Crack>();
    private readonly List<Slab> slabs = new List<Slab>();
    private readonly List<Chunk> chunks = new List<Chunk>();
    private readonly List<Material> mats = new List<Material>();
    /// <summary>
    /// Grown on demand if a crack ever has more points than it holds.
    /// </summary>
    private Vector3[] scratch = new Vector3[16]; // reused each frame so a whole crater does not allocate
    private float t;
    private bool hit;

    private void Update()
    {
        float dt = Time.deltaTime;
        t += dt;

        if (!hit)
        {
            PlaceFist(Mathf.Clamp01(t / Slam));
            // After Impact the frame returns, so the timed impact animation starts on the next
            // frame.
            if (t >= Slam) Impact();
            return;
        }

        float a = t - Slam;                        // seconds since the impact
        // Destroyed 5.9 s after impact. The extra 0.2 lets every fade reach zero first.
        if (a > Hold + Fade + 0.2f)
        {
            Destroy(gameObject);
            return;
        }
        // Stays 1 for the whole hold, then drops linearly to 0 over Fade.
        float fade = 1f - Mathf.Clamp01((a - Hold) / Fade);

        // the fist stays in the crater, flattening on the way in
        if (fist != null)
        {
            float squash = Mathf.Clamp01(a / 0.4f);
            fist.localScale = Vector3.one * 1.35f * s * Mathf.Lerp(1f, 1.3f, squash);
            Fx.SetColor(fistMat, new Color(1f, 0.42f, 0.68f, 0.5f * (1f - squash)));
            Fx.SetColor(fistCore, new Color(1f, 0.85f, 0.93f, 0.7f * (1f - squash)));
            if (fistLight != null) fistLight.intensity = 3f * (1f - squash);
            // Nulled so PlaceFist and later frames skip it. The glow light goes with it as a
            // child.
            if (squash >= 1f) { Destroy(fist.gameObject); fist = null; }
        }

        if (flash != null) flash.intensity = 7f * (1f - Mathf.Clamp01(a / 0.4f));

        // cracks race outward in the first moments, then sit there going dull
        float reach01 = Mathf.Clamp01(a / 0.3f);
        float light01 = 1f - Mathf.Clamp01(a / 0.9f);
        foreach (var cr in cracks)
        {
            int full = cr.Points.Length;
            // Worked example with 10 points: reach01 0.5 gives along 4.5, whole 4 and count 6.
            // Points 0 to 4 are copied, and the sixth is halfway from point 4 to point 5. At
            // reach01 1, count clamps to 10 and no point is interpolated.
            float along = reach01 * (full - 1);
            int whole = Mathf.Clamp(Mathf.FloorToInt(along), 0, full - 1);
            int count = Mathf.Clamp(whole + 2, 2, full);
            if (scratch.Length < count) scratch = new Vector3[count];
            for (int i = 0; i < count; i++) scratch[i] = cr.Points[Mathf.Min(i, full - 1)];
            // At reach01 0 this lerps point 0 to itself, so the crack starts as a zero-length line
            // rather than being skipped.
            if (whole + 1 < full) scratch[count - 1] = Vector3.Lerp(cr.Points[whole], cr.Points[whole + 1], along - whole);
            cr.Line.positionCount = count;
            cr.Glow.positionCount = count;
            for (int i = 0; i < count; i++)
            {
                cr.Line.SetPosition(i, scratch[i]);
                // Lifted slightly so the glow draws over the dark line instead of fighting it.
                cr.Glow.SetPosition(i, scratch[i] + Vector3.up * 0.005f);
            }
            Fx.SetLine(cr.Line, Fx.CrackColor, 0.95f * fade, cr.Width);
            // the glow along the crack, only until it goes dull
            Fx.SetLine(cr.Glow, Fx.SakuraPink, 0.9f * light01, cr.Width * 2.2f);
        }
        if (rim != null) Fx.SetLine(rim, new Color(0.18f, 0.13f, 0.09f, 1f), 0.95f * fade, 0.22f * s);
        if (craterMat != null) Fx.SetColor(craterMat, new Color(0.12f, 0.08f, 0.06f, 0.85f * fade));

        // slabs heave up out of the ground, and sink back as the effect fades
        float dug = Mathf.Clamp01(a / 0.15f);
        // Ease-out: half of the 0.15 s has already lifted the slab three quarters of the way.
        dug = 1f - (1f - dug) * (1f - dug);
        float sink = Mathf.Clamp01((a - Hold) / Fade);
        foreach (var sl in slabs)
        {
            // The offset is full Depth at impact, zero through the hold once dug reaches 1, and
            // back to full Depth when sink reaches 1.
            if (sl.T != null) sl.T.position = sl.Rest - Vector3.up * sl.Depth * ((1f - dug) + sink);
        }
        // chunks arc and fall, tumbling, then go too small to matter
        foreach (var ch in chunks)
        {
            if (ch.T == null) continue;
            if (!ch.Landed)
            {
                ch.V += Vector3.down * 15f * dt;
                var np = ch.T.position + ch.V * dt;
                // Landing needs a downward speed, because Floor can sit above the 0.15 start
                // height for large chunks. Chunks are always launched upward first.
                if (np.y <= ch.Floor && ch.V.y < 0f)
                {
                    np.y = ch.Floor;
                    ch.Landed = true;
                }
                ch.T.position = np;
                ch.T.Rotate(ch.Spin * dt, Space.World);
            }
            // only once the hold is over
            if (a > Hold) ch.T.localScale *= Mathf.Max(0.01f, 1f - dt / Fade);
        }

        // the wave out, eased so it leaves fast and runs itself out
        float wa = Mathf.Clamp01(a / 0.35f);
        // Ease-out over 0.35 s, growing from 0.4 to the full radius.
        float wp = 1f - (1f - wa) * (1f - wa);
        if (wave != null)
        {
            Fx.Circle(wave, floor + Vector3.up * 0.06f, Vector3.right, Vector3.forward,
                Mathf.Lerp(0.4f, radius, wp));
            Fx.SetLine(wave, Fx.SakuraPinkCore, 1f - wa, Mathf.Lerp(0.5f, 0.06f, wa) * s);
        }
        float da = Mathf.Clamp01(a / 0.6f);
        float dp = 1f - (1f - da) * (1f - da);
        if (dustWave != null)
        {
            Fx.Circle(dustWave, floor + Vector3.up * 0.3f * s, Vector3.right, Vector3.forward,
                Mathf.Lerp(0.3f, radius * 0.9f, dp));
            Fx.SetLine(dustWave, new Color(Fx.DustColor.r, Fx.DustColor.g, Fx.DustColor.b, 0.7f),
                1f - da, Mathf.Lerp(0.8f, 0.2f, da) * s);
        }
    }

    private void OnDestroy()
    {
        // materials are not assets, so the ones this effect made are its to clean up
        foreach (var m in mats)
            if (m != null) Destroy(m);
    }

    private class Crack { public LineRenderer Line, Glow; public Vector3[] Points; public float Width; }
    private class Slab { public Transform T; public Vector3 Rest; public float Depth; }
    private class Chunk { public Transform T; public Vector3 V, Spin; public float Floor; public bool Landed; }
}
