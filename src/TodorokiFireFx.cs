using System.Collections.Generic;
using UnityEngine;

namespace JujutsuWand;

// A flame jet from the hand to the target: a glow line that runs out over 0.15 s and flame sprayed along it for the
// first 0.4 s.
[AddComponentMenu("")]
internal class TodorokiJetFx : LawKitAnim
{
    private Vector3 from, to;
    private float width;
    private Color c, core;
    private ParticleSystem ps;
    private LineRenderer glow;

    public void Init(Vector3 from, Vector3 to, float width, Color c, Color core)
    {
        Begin(0.7f);
        this.from = from; this.to = to; this.width = width; this.c = c; this.core = core;
        transform.position = from;
        ps = Fx.NewParticles(transform, "flame", 300, -0.1f);
        glow = Line("glow", Fx.SoftLine, 2, false);
    }

    protected override void Tick(float k)
    {
        var delta = to - from;
        float dist = delta.magnitude;
        // A zero-length jet falls back to forward instead of dividing by zero.
        var flat = dist > 0.001f ? delta / dist : Vector3.forward;
        // The jet runs out to the target over the first 0.15 s.
        float reachK = Mathf.Clamp01(t / 0.15f);

        glow.SetPosition(0, from);
        glow.SetPosition(1, from + delta * reachK);
        Fx.SetLine(glow, core, (1f - k) * 0.8f, width * 0.6f);

        if (t < 0.4f)
        {
            for (int i = 0; i < 14; i++)
            {
                // Flame only spawns along the part of the jet that has run out so far.
                float along = Random.value * reachK;
                // Scatter widens toward the target, from 0.3 × 0.4 × width at the hand to 1.3 ×
                // 0.4 × width at full reach.
                var at = from + delta * along + Random.insideUnitSphere * width * 0.4f * (0.3f + along);
                // Size grows along the jet from half to one and a half times the base. Colour
                // blends from core at the hand to c at the far end, with up to 0.3 of random
                // drift.
                Fx.Emit(ps, at, flat * Random.Range(4f, 10f) + Random.insideUnitSphere,
                    Random.Range(0.15f, 0.4f) * (0.5f + along) * width, Random.Range(0.2f, 0.4f),
                    Color.Lerp(core, c, along + Random.value * 0.3f));
            }
        }
    }
}

// A cold wave fanning out from the caster across an arc of plus and minus half degrees: a white front line, a blue
// line behind it, and spray thrown off the front while it spreads.
[AddComponentMenu("")]
internal class TodorokiWaveFx : LawKitAnim
{
    private Vector3 flat;
    private float radius, half;
    private float spread;
    private LineRenderer front, back;
    private ParticleSystem ps;

    public void Init(Vector3 center, Vector3 flat, float radius, float half, float spread)
    {
        // Spread is at least 0.1 s, so t / spread below never divides by zero.
        this.spread = Mathf.Max(0.1f, spread);
        Begin(this.spread + 0.5f);               // the spread plus a half-second fade
        transform.position = center;
        // A zero direction falls back to forward.
        this.flat = flat.sqrMagnitude > 0.0001f ? flat.normalized : Vector3.forward;
        this.radius = radius;
        // Half-angle is in degrees, from 5 to 180, and 180 sweeps a full circle.
        this.half = Mathf.Clamp(half, 5f, 180f);
        back = Line("back", Fx.SoftLine, 24, false);
        front = Line("front", Fx.SoftLine, 24, false);
        ps = Fx.NewParticles(transform, "flame", 400, -0.15f);
    }

    protected override void Tick(float k)
    {
        float p = Mathf.Clamp01(t / spread);
        // The front starts 0.6 m out from the centre.
        float r = Mathf.Lerp(0.6f, radius, p);
        // fade goes from 1 to 0 over the last half second of life.
        float fade = Mathf.Clamp01((life - t) / 0.5f);

        int n = front.positionCount;
        for (int i = 0; i < n; i++)
        {
            // Points spread evenly from -half to +half, and the i / (n - 1) step needs at least
            // two points.
            var dir = Quaternion.AngleAxis(Mathf.Lerp(-half, half, i / (float)(n - 1)), Vector3.up) * flat;
            front.SetPosition(i, transform.position + dir * r + Vector3.up * 0.2f);
            // The blue line trails at 85% of the radius and half a metre below the white one.
            back.SetPosition(i, transform.position + dir * r * 0.85f - Vector3.up * 0.3f);

            // Spray only comes while the wave is spreading, from about half the points each frame.
            if (p < 1f && UnityEngine.Random.value < 0.5f)
            {
                Fx.Emit(ps, transform.position + dir * r + Random.insideUnitSphere * 0.4f,
                    dir * 3f + Vector3.up * UnityEngine.Random.Range(0.5f, 2f),
                    UnityEngine.Random.Range(0.25f, 0.6f), UnityEngine.Random.Range(0.25f, 0.5f),
                    Color.Lerp(Color.white, new Color(0.7f, 0.85f, 1f, 1f), UnityEngine.Random.value));
            }
        }
        Fx.SetLine(front, Color.white, fade, 0.6f);
        Fx.SetLine(back, new Color(0.65f, 0.8f, 1f, 1f), fade * 0.8f, 1.1f);
    }
}

// A band of ice spikes from a to b, growing in near to far, holding, then sinking away.
[AddComponentMenu("")]
internal class TodorokiSpikesFx : LawKitAnim
{
    private readonly List<Transform> spikes = new();
    private readonly List<float> appear = new();
    private readonly List<Vector3> full = new();
    private Material mat;
    private float hold;

    public void Init(Vector3 a, Vector3 b, float width, float seconds)
    {
        // Spikes stand for at least 0.5 s, then take 0.6 s to sink.
        hold = Mathf.Max(0.5f, seconds);
        Begin(hold + 0.6f);
        transform.position = a;
        // Translucent rather than opaque, so what stands behind the spikes still shows.
        mat = Mat(new Color(0.75f, 0.92f, 1f, 0.7f));

        var span = b - a;
        // The span is flattened so the rows lie across a horizontal line even when a and b differ
        // in height.
        span.y = 0f;
        float len = span.magnitude;
        var along = len > 0.001f ? span / len : Vector3.forward;
        var across = Vector3.Cross(Vector3.up, along);

        // There is one segment per 0.8 m, from 2 to 50, so an 8 m band gives 10. There is one row
        // per 1.2 m of width, from 1 to 6.
        int segs = Mathf.Clamp(Mathf.RoundToInt(len / 0.8f), 2, 50);
        int rows = Mathf.Clamp(Mathf.RoundToInt(width / 1.2f), 1, 6);
        for (int s = 0; s < segs; s++)
        {
            // Spikes sit at segment centres.
            float tt = (s + 0.5f) / segs;
            for (int r = 0; r < rows; r++)
            {
                // Rows run edge to edge across the width, and a single row sits on the centre
                // line.
                float off = rows == 1 ? 0f : (r / (float)(rows - 1) - 0.5f) * width;
                // Positions are relative to a, where this object stands.
                var pos = Vector3.Lerp(a, b, tt) + across * (off + UnityEngine.Random.Range(-0.2f, 0.2f)) - transform.position;
                // Heights peak mid-band: the sine factor is 0.6 at the ends and 1.0 in the middle.
                float h = UnityEngine.Random.Range(0.8f, 2.2f) * (0.6f + 0.4f * Mathf.Sin(tt * Mathf.PI));
                // Spikes are made at zero scale, so nothing shows until Tick grows them.
                var spike = Part(PrimitiveType.Cube, pos,
                    Vector3.zero,
                    new Vector3(UnityEngine.Random.Range(-25f, 25f), UnityEngine.Random.Range(0f, 360f), UnityEngine.Random.Range(-25f, 25f)), mat);
                spikes.Add(spike.transform);
                // The far end starts about 0.35 s after the near end.
                appear.Add(tt * 0.35f);   // near to far
                full.Add(new Vector3(UnityEngine.Random.Range(0.25f, 0.5f), h, UnityEngine.Random.Range(0.25f, 0.5f)));
            }
        }
    }

    protected override void Tick(float u)
    {
        float wallK = t > hold ? Mathf.Clamp01((t - hold) / 0.6f) : 0f;  // the sinking end
        for (int i = 0; i < spikes.Count; i++)
        {
            // Each spike takes 0.12 s from its start to full size.
            float grow = Mathf.Clamp01((t - appear[i]) / 0.12f);
            spikes[i].localScale = full[i] * grow * (1f - wallK);
        }
    }
}

// A single ice block that grows in, holds, then breaks into sparks.
[AddComponentMenu("")]
internal class TodorokiIceBlockFx : LawKitAnim
{
    private Transform block;
    private Material mat;
    private float hold;
    private bool broke;

    public void Init(Vector3 at, float seconds)
    {
        // The block stands for at least 0.3 s, with 0.2 s more after it breaks.
        hold = Mathf.Max(0.3f, seconds);
        Begin(hold + 0.2f);
        transform.position = at;
        mat = Mat(new Color(0.7f, 0.9f, 1f, 0.4f));
        block = Part(PrimitiveType.Cube, Vector3.up * 1f, new Vector3(1.4f, 2.1f, 1.4f),
            new Vector3(0, UnityEngine.Random.Range(0f, 90f), 0), mat).transform;
    }

    protected override void Tick(float u)
    {
        float grow = Mathf.Clamp01(t / 0.15f);                   // the whole block is up in 0.15 s
        block.localScale = new Vector3(1.4f, 2.1f, 1.4f) * grow;
        // broke keeps the break and its sparks to a single time.
        if (t >= hold && !broke)
        {
            broke = true;
            block.gameObject.SetActive(false);
            LawKitFx.Sparks(transform.position + Vector3.up, Fx.TodorokiIce, 26, 4f, 0.12f, 0.6f, 1f);
        }
    }
}
