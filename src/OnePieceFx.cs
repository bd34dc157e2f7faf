namespace JujutsuWand;

using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

// The look of the kit's own effects, sharing the stock FX materials and the game's look where it is
// available.
internal static class OnePieceFx
{
    /// <summary>True when there are materials to draw with.</summary>
    public static bool On
    {
        // Every effect here does nothing when this is false.
        get { return Fx.LineMaterial != null; }
    }

    // ---- materials -------------------------------------------------------------------------------------

    private static readonly Dictionary<int, Material> Solids = new();

    private static int Key(Color c, float glow)
    {
        // Five bits per colour channel and four for glow at bit 20; opaque white with no glow is
        // 1048575, and full glow adds 15 << 20.
        return Mathf.RoundToInt(c.r * 31) | (Mathf.RoundToInt(c.g * 31) << 5) | (Mathf.RoundToInt(c.b * 31) << 10)
            | (Mathf.RoundToInt(c.a * 31) << 15) | (Mathf.RoundToInt(Mathf.Clamp01(glow) * 15) << 20);
    }

    /// <summary>A flat panel material (dark ground, a rune tag's panel, a mesh's body), shared per look.</summary>
    public static Material Solid(Color c, float glow = 0f)
    {
        int key = Key(c, glow);
        // A cached material that has been destroyed is rebuilt.
        if (Solids.TryGetValue(key, out Material cached) && cached != null)
        {
            return cached;
        }
        Material m;
        try
        {
            // The game's look is used when active; any failure there falls back to a tinted stock
            // material.
            m = GameLook.Active ? GameLook.Solid(c, glow) : null;
        }
        catch (System.Exception) { m = null; }
        if (m == null)
        {
            m = Fx.Tinted(c);
        }
        Solids[key] = m;
        return m;
    }

    /// <summary>A shadowless point light on a spell's own effect.</summary>
    public static Light AddLight(GameObject go, Color c, float range, float intensity)
    {
        try
        {
            // Returns null when the light cannot be added, so callers must check.
            Light l = go.AddComponent<Light>();
            l.type = LightType.Point;
            l.color = c;
            l.range = range;
            l.intensity = intensity;
            l.shadows = LightShadows.None;
            return l;
        }
        catch (System.Exception) { return null; }
    }

    // ---- reusable little effects -------------------------------------------------------------------------

    /// <summary>A burst of sparks with a spreading ring and a brief light.</summary>
    public static void Burst(Vector3 at, float radius, Color core, Color glow, int count)
    {
        if (!On)
        {
            return;
        }
        GameObject go = new GameObject("MOD_W14Burst");
        go.AddComponent<OnePieceBurstFx>().Init(at, radius, core, glow, count);
    }

    /// <summary>A glowing ring on the ground that grows out and fades (a spell's telegraph of where it
    /// will land).</summary>
    public static void Ring(Vector3 at, float radius, float time, Color color, float width)
    {
        if (!On)
        {
            return;
        }
        GameObject go = new GameObject("MOD_W14Ring");
        go.AddComponent<OnePieceRingFx>().Init(at, radius, time, color, width);
    }

    /// <summary>Set a line's points to a circle around <paramref name="center"/> with a little wobble.</summary>
    public static void Circle(LineRenderer lr, Vector3 center, float radius, Vector3 a, Vector3 b, float wobble, float phase)
    {
        int n = lr.positionCount;
        for (int i = 0; i < n; i++)
        {
            // Points are spaced evenly; with loop on, the last joins the first.
            float ang = (float)i / n * Mathf.PI * 2f;
            // Five bumps around the ring, each changing the radius by up to ±wobble; phase turns
            // them.
            float r = radius * (1f + wobble * Mathf.Sin(ang * 5f + phase));
            // a and b span the circle's plane; right and forward give a flat ring on the ground.
            lr.SetPosition(i, center + (a * Mathf.Cos(ang) + b * Mathf.Sin(ang)) * r);
        }
    }

    /// <summary>A screen shake the way the game's own impacts do it.</summary>
    public static void Shake(Vector3 at, float reach, float strength)
    {
        Fx.Shake(at, reach, strength);
    }
}

// ---- base for the effects: ends them with the round ----------------------------------------------------

internal abstract class OnePieceAnim : MonoBehaviour
{
    protected float t;

    protected void Hook()
    {
        // Effects end when a round starts or ends; each subclass calls this from Init.
        RoundEvents.Started += Kill;
        RoundEvents.Ended += Kill;
    }

    protected void Kill()
    {
        if (this != null)
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Overrides must call the base so the round hooks are removed.
    /// </summary>
    protected virtual void OnDestroy()
    {
        RoundEvents.Started -= Kill;
        RoundEvents.Ended -= Kill;
    }
}

// ---- a burst of sparks with a spreading ring -----------------------------------------------------------

internal class OnePieceBurstFx : OnePieceAnim
{
    public void Init(Vector3 at, float radius, Color core, Color glow, int count)
    {
        Hook();
        transform.position = at;
        this.radius = Mathf.Max(0.3f, radius);
        this.glow = glow;
        // Particle capacity is twice the spark count, kept within 20–400.
        ParticleSystem sparks = Fx.NewParticles(transform, "burst", Mathf.Clamp(count * 2, 20, 400), 0.2f);
        for (int i = 0; i < count; i++)
        {
            Vector3 dir = Random.onUnitSphere;
            // Spark speed grows with radius but size only with its square root.
            Fx.Emit(sparks, at + dir * 0.2f, dir * Random.Range(1.5f, 4.5f) * this.radius * 0.6f,
                Random.Range(0.15f, 0.45f) * Mathf.Sqrt(this.radius), Random.Range(0.35f, 0.8f), Color.Lerp(core, glow, Random.value));
        }
        ring = Fx.NewLine(transform, "ring");
        ring.sharedMaterial = Fx.SoftLine;
        ring.loop = true;
        ring.positionCount = 36;
        light = OnePieceFx.AddLight(gameObject, glow, this.radius * 3f, 2.5f);
        // The whole burst lives 1.4 s; the ring finishes at 0.45 s and the light at 0.6 s.
        Destroy(gameObject, 1.4f);
    }

    void Update()
    {
        t += Time.deltaTime;
        // grow goes from 0 to 1 over 0.45 s; after that the ring stays at full radius, fully
        // faded, 0.02 wide.
        float grow = Mathf.Clamp01(t / 0.45f);
        if (ring != null)
        {
            OnePieceFx.Circle(ring, transform.position, radius * grow, Vector3.right, Vector3.forward, 0.04f, t * 9f);
            Fx.SetLine(ring, glow, 1f - grow, 0.15f * (1f - grow) + 0.02f);
        }
        if (light != null)
        {
            light.intensity = Mathf.Max(0f, 2.5f * (1f - t / 0.6f));
        }
    }

    private LineRenderer ring;
    private Light light;
    private Color glow;
    private float radius;
}

// ---- a ground ring that grows out and fades ----------------------------------------------------------

internal class OnePieceRingFx : OnePieceAnim
{
    public void Init(Vector3 at, float radius, float time, Color color, float width)
    {
        Hook();
        // Lifted 8 cm so the line sits just above the ground surface.
        transform.position = at + Vector3.up * 0.08f;
        this.radius = radius;
        // At least 0.1 s, which keeps the division in Update safe.
        this.time = Mathf.Max(0.1f, time);
        this.color = color;
        this.width = width;
        ring = Fx.NewLine(transform, "ring");
        ring.sharedMaterial = Fx.SoftLine;
        ring.loop = true;
        ring.positionCount = 48;
    }

    void Update()
    {
        t += Time.deltaTime;
        float u = Mathf.Clamp01(t / time);
        if (u >= 1f)
        {
            Destroy(gameObject);
            return;
        }
        // The square root eases out: halfway through, the ring has covered about 71% of the way
        // from 0.2 to radius.
        OnePieceFx.Circle(ring, transform.position, Mathf.Lerp(0.2f, radius, Mathf.Sqrt(u)), Vector3.right, Vector3.forward, 0.02f, t * 4f);
        // Alpha falls as 1 − u², so it is still 0.75 halfway through.
        Fx.SetLine(ring, color, 1f - u * u, width);
    }

    private LineRenderer ring;
    private Color color;
    private float radius;
    private float time;
    private float width;
}

// ---- a cloud that hangs in the air for a while and rains a little ------------------------------------------

internal class OnePieceCloudFx : OnePieceAnim
{
    /// <summary>A cloud <paramref name="height"/> above <paramref name="follow"/> (or above a fixed point
    /// when there is nothing to follow), <paramref name="radius"/> across, lasting <paramref name="seconds"/>.</summary>
    public static OnePieceCloudFx Make(Vector3 at, Transform follow, float height, float radius, float seconds,
        Color top, Color under, float rainRadius)
    {
        if (!OnePieceFx.On)
        {
            return null;
        }
        OnePieceCloudFx cloud = new GameObject("MOD_W14Cloud").AddComponent<OnePieceCloudFx>();
        cloud.Init(at, follow, height, radius, seconds, top, under, rainRadius);
        return cloud;
    }

    private void Init(Vector3 at, Transform follow, float height, float radius, float seconds, Color top, Color under, float rainRadius)
    {
        Hook();
        this.follow = follow;
        fixedAt = at;
        this.height = height;
        this.radius = Mathf.Max(0.3f, radius);
        this.top = top;
        this.under = under;
        this.rainRadius = rainRadius;
        // Lifetime is kept within 0.2–120 s.
        until = Time.time + Mathf.Clamp(seconds, 0.2f, 120f);
        // Starting at its centre keeps the first Update's easing from sweeping in from elsewhere.
        transform.position = Center();
        puffs = Fx.NewParticles(transform, "puffs", 260, -0.02f);
        if (rainRadius > 0f)
        {
            rain = Fx.NewParticles(transform, "rain", 500, 1.6f);
        }
        // Forty puffs up front so the cloud appears already full.
        for (int i = 0; i < 40; i++)
        {
            Puff(1.2f);
        }
    }

    public void Extend(float seconds)
    {
        // Extend only lengthens the cloud; it never shortens it.
        until = Mathf.Max(until, Time.time + seconds);
    }

    public Vector3 Center()
    {
        // A cloud over a person drifts with them, a cloud over a point stays put.
        return (follow != null ? follow.position : fixedAt) + Vector3.up * height;
    }

    /// <summary>One puff somewhere in the cloud's body, shaded from the underside colour to the top.</summary>
    private void Puff(float life)
    {
        Vector3 pos = transform.position;
        Vector3 at = new Vector3(Random.Range(-1f, 1f), Random.Range(-0.25f, 0.35f), Random.Range(-1f, 1f));
        at.x *= radius; at.z *= radius; at.y *= radius * 0.6f;
        // Puff heights map to a blend of 0.25–0.85, so no puff is purely the underside or purely
        // the top colour.
        Color c = Color.Lerp(under, top, Mathf.Clamp01(0.5f + at.y / Mathf.Max(0.1f, radius * 0.6f)));
        Fx.Emit(puffs, pos + at, Random.insideUnitSphere * 0.15f, Random.Range(0.5f, 1.1f) * Mathf.Sqrt(radius),
            life * Random.Range(0.8f, 1.3f), c);
    }

    void Update()
    {
        t += Time.deltaTime;
        // A zero fixedAt counts as no point: with no follow target, the cloud removes itself.
        if (follow == null && fixedAt == Vector3.zero)
        {
            Destroy(gameObject);
            return;
        }
        // Eases toward its centre at rate 6 per second instead of snapping.
        transform.position = Vector3.Lerp(transform.position, Center(), Time.deltaTime * 6f);
        if (Time.time >= until)
        {
            if (puffs != null)
            {
                puffs.Stop(true, ParticleSystemStopBehavior.StopEmitting);
            }
            if (rain != null)
            {
                rain.Stop(true, ParticleSystemStopBehavior.StopEmitting);
            }
            // Emission stops and live particles get 1.5 s to fade; disabling makes this ending run
            // only once.
            Destroy(gameObject, 1.5f);
            enabled = false;
            return;
        }
        // About 26 puffs per second per metre of radius, clamped to 0.6–3 m (15.6–78 per second);
        // the fraction carries over between frames.
        acc += Time.deltaTime * 26f * Mathf.Clamp(radius, 0.6f, 3f);
        while (acc >= 1f)
        {
            acc -= 1f;
            Puff(1.1f);
        }
        // Rain falls inside its own patch under the cloud.
        if (rain != null)
        {
            // 70 drops per second per metre of rainRadius, clamped to 1–6 m, giving 70–420.
            rainAcc += Time.deltaTime * 70f * Mathf.Clamp(rainRadius, 1f, 6f);
            while (rainAcc >= 1f)
            {
                rainAcc -= 1f;
                Vector2 at = Random.insideUnitCircle * rainRadius;
                // Drops start a quarter radius below the cloud's centre.
                Vector3 from = transform.position + new Vector3(at.x, -radius * 0.25f, at.y);
                // Drop life is height / 8 s (at least 0.2), so at 7–10 m/s a drop under an 8 m
                // cloud falls 7–10 m.
                Fx.Emit(rain, from, Vector3.down * Random.Range(7f, 10f), Random.Range(0.03f, 0.05f),
                    Mathf.Max(0.2f, height / 8f), new Color(0.6f, 0.75f, 1f, 0.7f));
            }
        }
    }

    private Transform follow;
    private float height;
    private float radius;
    private float until;
    private Color top;
    private Color under;
    private float rainRadius;
    private ParticleSystem puffs;
    private ParticleSystem rain;
    private float acc;
    private float rainAcc;
    private Vector3 fixedAt;
}
