/*
 * Six Unity visual effects for one set of abilities, each built on SanjiKitFx. In each one, Init
 * clamps and stores its arguments, passes a span to Hook and creates its line renderers and
 * particle systems through Line and Particles. Tick then redraws every shape from the elapsed time
 * t, and some also use k. Tick reads fields that only Init sets, so Init must run first. The
 * palette comes from AkazaColors.
 */
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

/// A frost shot flying from the hand to its target. Where it lands there are ice flecks, a
/// burst of rings and the impact sound.
internal class AkazaAirFx : SanjiKitFx
{
    Vector3 from, to;
    float travel, radius;
    FMODUnity.EventReference impact;
    LineRenderer ring, ring2, trail, burst, burst2;
    ParticleSystem bits;
    bool hit;
    public void Init(Vector3 from, Vector3 to, float travel, float radius, FMODUnity.EventReference impact)
    {
        // travel is at least 0.05, so t / travel never divides by zero. radius is left unclamped.
        this.from = from; this.to = to; this.travel = Mathf.Max(0.05f, travel); this.radius = radius; this.impact = impact;
        transform.position = from;
        // The span outlasts flight plus the 0.5 s burst; with travel 0.4 Hook gets 0.95.
        Hook(this.travel + 0.55f);
        ring = Line("ring", 28, true);
        ring2 = Line("ring2", 28, true);
        trail = Line("trail", 2, false);
        burst = Line("burst", 36, true);
        burst2 = Line("burst2", 36, true);
        bits = Particles("bits", 80);
    }
    protected override bool Tick(float k, float dt)
    {
        var look = to - from;
        // When from and to nearly coincide (squared distance at most 0.0001), it falls back to
        // world forward instead of normalizing a near-zero vector.
        var fwd = look.sqrMagnitude > 0.0001f ? look.normalized : Vector3.forward;
        SanjiKit.Axes(fwd, out var right, out var up);
        // p is flight progress: t 0.2 with travel 0.4 gives p 0.5, so the head is halfway and the
        // ring radius is 0.3.
        float p = Mathf.Clamp01(t / travel);
        var pos = Vector3.Lerp(from, to, p);
        if (p < 1f)
        {
            float rr = Mathf.Lerp(0.15f, 0.45f, p);
            SanjiKit.Circle(ring, pos, rr, right, up, t * 12f, 0f, 0);
            // The second ring trails 0.6 units behind the head at 70% size and spins the opposite
            // way.
            SanjiKit.Circle(ring2, pos - fwd * 0.6f, rr * 0.7f, right, up, -t * 12f, 0f, 0);
            // The trail runs from the midpoint of the flown path to the head, so it is always half
            // the distance flown.
            SanjiKit.Straight(trail, Vector3.Lerp(from, pos, 0.5f), pos);
            Fx.SetLine(ring, AkazaColors.Pale, 0.9f, 0.06f);
            Fx.SetLine(ring2, AkazaColors.Ice, 0.6f, 0.05f);
            Fx.SetLine(trail, AkazaColors.Ice, 0.25f, 0.25f);
            // The burst rings stay at zero during flight and only appear after arrival.
            Fx.SetLine(burst, AkazaColors.Ice, 0f, 0f);
            Fx.SetLine(burst2, AkazaColors.Ice, 0f, 0f);
            return true;
        }
        // The hit flag makes the sound and the 30 flecks fire once, on the first tick at or past
        // arrival.
        if (!hit)
        {
            hit = true;
            Fx.PlaySound(impact, to);
            for (int i = 0; i < 30; i++)
                Fx.Emit(bits, to, Random.onUnitSphere * Random.Range(2f, 6f), Random.Range(0.06f, 0.14f), 0.4f,
                    i % 2 == 0 ? AkazaColors.Pale : AkazaColors.Ice);
        }
        // b goes from 0 to 1 over the 0.5 s after arrival; with radius 2 and b 0.5, the outer ring
        // is Lerp(0.2, 2.8, 0.5) = 1.5 at opacity 0.5.
        float b = Mathf.Clamp01((t - travel) / 0.5f);
        Fx.SetLine(ring, AkazaColors.Pale, 0f, 0f);
        Fx.SetLine(ring2, AkazaColors.Ice, 0f, 0f);
        Fx.SetLine(trail, AkazaColors.Ice, 0f, 0f);
        SanjiKit.Circle(burst, to, Mathf.Lerp(0.2f, radius * 1.4f, b), right, up, 0f, 0f);
        SanjiKit.Circle(burst2, to, Mathf.Lerp(0.1f, radius, b), right, up, 0.5f, 0f);
        Fx.SetLine(burst, AkazaColors.Pale, 1f - b, 0.08f);
        Fx.SetLine(burst2, AkazaColors.Rose, (1f - b) * 0.7f, 0.06f);
        return true;
    }
}

/// A flurry of blows in waves — pale and rose streaks bursting out around the victim, with an
/// ice ring spreading from each wave.
internal class AkazaFlurryFx : SanjiKitFx
{
    Pawn pawn;
    Vector3 at;
    int waves;
    float every, radius;
    readonly List<LineRenderer> streaks = new List<LineRenderer>();
    readonly List<Vector3> dirs = new List<Vector3>();
    readonly List<float> born = new List<float>();
    LineRenderer ring;
    float ringBorn = -10f;
    int shown;
    public void Init(Pawn pawn, Vector3 at, int waves, float every, float radius)
    {
        // waves is at least 1, every at least 0.05 and radius at least 1.
        this.pawn = pawn; this.at = at; this.waves = Mathf.Max(1, waves); this.every = Mathf.Max(0.05f, every);
        this.radius = Mathf.Max(1f, radius);
        // The span is the first-wave delay plus all waves plus 0.5 s of fade; 3 waves every 0.2
        // give 1.15.
        Hook(0.05f + this.every * this.waves + 0.5f);
        // 24 pooled streak slots; a birth time of -10 makes them start past their 0.22 s life, so
        // they are hidden.
        for (int i = 0; i < 24; i++) { streaks.Add(Line("fist" + i, 2, false)); dirs.Add(Vector3.forward); born.Add(-10f); }
        ring = Line("ring", 40, true);
    }
    protected override bool Tick(float k, float dt)
    {
        // The center follows the pawn while it exists, otherwise the fixed point, raised 1 unit.
        var c = (pawn != null ? pawn.transform.position : at) + Vector3.up * 1f;
        // A loop rather than an if, so a long frame can start several waves at once; wave n starts
        // at 0.05 + n * every.
        while (shown < waves && t >= 0.05f + shown * every)
        {
            for (int i = 0; i < 8; i++)
            {
                // Each wave takes 8 slots and wraps modulo 24, so wave 3 reuses wave 0's slots.
                int slot = (shown * 8 + i) % streaks.Count;
                // Squashing y before normalizing keeps the streaks nearer the horizontal.
                var d = Random.onUnitSphere; d.y *= 0.4f;
                dirs[slot] = d.normalized; born[slot] = t;
            }
            ringBorn = t;
            shown++;
        }
        for (int i = 0; i < streaks.Count; i++)
        {
            float age = t - born[i];
            // A streak fades out over 0.22 s; at age 0.11 its opacity is 0.5.
            float a = age < 0.22f ? 1f - age / 0.22f : 0f;
            // Lerp clamps, so old streaks rest at radius * 0.7 with zero opacity.
            float rr = Mathf.Lerp(0.3f, radius * 0.7f, age / 0.22f);
            var outer = c + dirs[i] * rr;
            SanjiKit.Straight(streaks[i], outer, outer + dirs[i] * 1.2f);
            Fx.SetLine(streaks[i], i % 3 == 0 ? AkazaColors.Rose : AkazaColors.Pale, a, 0.12f);
        }
        // ringBorn starts at -10, so the ring is invisible before the first wave. Each wave
        // restarts it.
        float rt = t - ringBorn;
        SanjiKit.Circle(ring, c - Vector3.up * 0.6f, Mathf.Lerp(0.4f, radius, Mathf.Clamp01(rt / 0.25f)), Vector3.right, Vector3.forward, 0f, 0f);
        Fx.SetLine(ring, AkazaColors.Ice, rt < 0.3f ? 1f - rt / 0.3f : 0f, 0.09f);
        return true;
    }
}

/// Sweep Kick — a pale crescent slicing out from the user, dust at its edge.
internal class AkazaKickFx : SanjiKitFx
{
    Vector3 origin, fwd;
    float reach, arc;
    LineRenderer trail, inner;
    ParticleSystem dust;
    public void Init(Vector3 origin, Vector3 dir, float reach, float arc)
    {
        this.origin = origin - Vector3.up * 0.25f; fwd = SanjiKit.Flat(dir);
        // arc is taken in degrees, clamped to 20–360, then turned into radians; reach is at least
        // 1.
        this.reach = Mathf.Max(1f, reach); this.arc = Mathf.Clamp(arc, 20f, 360f) * Mathf.Deg2Rad;
        Hook(0.6f);
        trail = Line("trail", 30, false);
        inner = Line("inner", 30, false);
        dust = Particles("dust", 120, 0.4f);
    }
    protected override bool Tick(float k, float dt)
    {
        // The sweep takes 0.2 s and then fades over 0.4 s, which fits the 0.6 s passed to Hook.
        float p = Mathf.Clamp01(t / 0.2f);
        var right = Vector3.Cross(Vector3.up, fwd).normalized;
        // Angle π/2 points along fwd, as in the tip formula below, so the arc is centred on fwd;
        // arc 90° sweeps from 45° to 135°.
        float a0 = Mathf.PI / 2f - arc * 0.5f, a1 = a0 + arc * p;
        SanjiKit.Arc(trail, origin, reach * 0.9f, right, fwd, a0, a1);
        SanjiKit.Arc(inner, origin, reach * 0.6f, right, fwd, a0, a1);
        float a = p < 1f ? 1f : 1f - Mathf.Clamp01((t - 0.2f) / 0.4f);
        Fx.SetLine(trail, AkazaColors.Ice, a, 0.14f);
        Fx.SetLine(inner, AkazaColors.Pale, a * 0.7f, 0.06f);
        if (p < 1f)
        {
            // Dust comes from the leading edge, at 0.85 reach, between the inner arc (0.6) and the
            // outer arc (0.9).
            var tip = origin + (right * Mathf.Cos(a1) + fwd * Mathf.Sin(a1)) * reach * 0.85f;
            for (int i = 0; i < 2; i++)
                Fx.Emit(dust, tip, Random.insideUnitSphere * 1.2f + Vector3.up * 1.2f,
                    Random.Range(0.15f, 0.35f), 0.7f, Fx.DustColor * new Color(1, 1, 1, 0.6f));
        }
        return true;
    }
}

/// Frozen Compass — a spinning ice sigil on the feet and needles pointing to the nearest enemies
/// within range, pale until the danger is close.
internal class AkazaCompassFx : SanjiKitFx
{
    Pawn pawn;
    float seconds, range;
    readonly List<LineRenderer> flake = new List<LineRenderer>();
    readonly List<LineRenderer> needles = new List<LineRenderer>();
    readonly List<NpcBehaviour> targets = new List<NpcBehaviour>();
    LineRenderer rim;
    float nextScan;
    public void Init(Pawn pawn, float seconds, float range)
    {
        // seconds is at least 0.5 and range at least 5; Hook adds 0.6 to cover the 0.5 s fade.
        this.pawn = pawn; this.seconds = Mathf.Max(0.5f, seconds); this.range = Mathf.Max(5f, range);
        Hook(this.seconds + 0.6f);
        for (int i = 0; i < 6; i++) flake.Add(Line("spoke" + i, 6, false));
        for (int i = 0; i < 10; i++) needles.Add(Line("needle" + i, 2, false));
        rim = Line("rim", 36, true);
    }
    protected override bool Tick(float k, float dt)
    {
        // Unlike the other ticks, this one returns false once the pawn is missing or dead.
        if (pawn == null || pawn.IsDead) return false;
        var c = pawn.transform.position + Vector3.up * 0.06f;
        // vis fades in over the first third of a second, holds, then fades out over 0.5 s after
        // seconds.
        float vis = t < seconds ? Mathf.Clamp01(t * 3f) : 1f - Mathf.Clamp01((t - seconds) / 0.5f);
        float spin = t * 0.4f;
        for (int i = 0; i < 6; i++)
        {
            // Six spokes, 60° apart, turning at 0.4 rad/s.
            float a = spin + i * Mathf.PI / 3f;
            var dir = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a));
            var side = Vector3.Cross(Vector3.up, dir);
            var L = flake[i];
            float len = 1.1f;
            // Each spoke is one polyline: out to 0.62, back to a barb on each side, then on to the
            // tip at full length.
            L.SetPosition(0, c);
            L.SetPosition(1, c + dir * len * 0.62f);
            L.SetPosition(2, c + dir * len * 0.45f + side * len * 0.2f);
            L.SetPosition(3, c + dir * len * 0.62f);
            L.SetPosition(4, c + dir * len * 0.45f - side * len * 0.2f);
            L.SetPosition(5, c + dir * len * 0.62f + dir * len * 0.38f);
            Fx.SetLine(L, AkazaColors.Pale, vis * 0.85f, 0.035f);
        }
        SanjiKit.Circle(rim, c, 1.1f * 1.08f, Vector3.right, Vector3.forward, 0f, 0f);
        Fx.SetLine(rim, AkazaColors.Ice, vis * 0.6f, 0.03f);
        // Targets are re-ranked every half second, not every frame.
        if (Time.time >= nextScan)
        {
            // The scan clock uses Time.time, not t.
            nextScan = Time.time + 0.5f;
            targets.Clear();
            // Null or killed results are dropped and the rest sorted nearest first, so the 10
            // needles go to the closest targets.
            foreach (var e in Combat.FindEnemies(c, range))
                if (e != null && !e.IsKilled) targets.Add(e);
            targets.Sort((x, y) =>
            {
                var dx = x.CenterPosition - c; var dy = y.CenterPosition - c;
                return dx.sqrMagnitude.CompareTo(dy.sqrMagnitude);
            });
        }
        for (int i = 0; i < needles.Count; i++)
        {
            var li = needles[i];
            // Surplus needles are hidden. Death is re-checked every frame because the list is only
            // refreshed every half second.
            var e = i < targets.Count ? targets[i] : null;
            if (e == null || e.IsKilled) { Fx.SetLine(li, AkazaColors.Ice, 0f, 0f); continue; }
            // y is zeroed so needles lie flat, and d is horizontal distance.
            var to = e.CenterPosition - c; to.y = 0f;
            float d = to.magnitude;
            var dir = to.sqrMagnitude > 0.001f ? to / d : Vector3.forward;
            // near is 0 at the range edge and 1 on top; with range 20 and d 5, near is 0.75, the
            // needle reaches 2.7, the colour is 75% rose and the width 0.08.
            float near = 1f - Mathf.Clamp01(d / range);
            li.SetPosition(0, c + dir * 1.1f * 0.3f);
            li.SetPosition(1, c + dir * (1.5f + near * 1.6f));
            Fx.SetLine(li, Color.Lerp(AkazaColors.Ice, AkazaColors.Rose, near), vis, 0.05f + near * 0.04f);
        }
        return true;
    }
}

/// An aura of ice and rose rings rising around the user, with ice sparks drifting upward.
internal class AkazaAuraFx : SanjiKitFx
{
    Pawn pawn;
    float seconds;
    ParticleSystem sparks;
    readonly List<LineRenderer> rings = new List<LineRenderer>();

    public void Init(Pawn pawn, float seconds)
    {
        // seconds is at least 0.2; Hook adds 0.8 for the fade.
        this.pawn = pawn; this.seconds = Mathf.Max(0.2f, seconds);
        Hook(this.seconds + 0.8f);
        sparks = Particles("sparks", 300, -0.4f);
        for (int i = 0; i < 3; i++) rings.Add(Line("ring" + i, 32, true));
    }
    protected override bool Tick(float k, float dt)
    {
        if (pawn == null) return false;
        var c = pawn.transform.position;
        float vis = t < seconds ? 1f : 1f - Mathf.Clamp01((t - seconds) / 0.8f);
        for (int i = 0; i < rings.Count; i++)
        {
            // The three rings are staggered a third of a cycle apart, one cycle every 0.625 s.
            // Each rises 2.2 units, shrinks from 0.7 to 0.4 and fades.
            float phase = Mathf.Repeat(t * 1.6f + i / (float)rings.Count, 1f);
            SanjiKit.Circle(rings[i], c + Vector3.up * (phase * 2.2f), 0.7f - phase * 0.3f,
                Vector3.right, Vector3.forward, t * 6f, 0.1f, 6);
            Fx.SetLine(rings[i], i == 1 ? AkazaColors.Rose : AkazaColors.Ice, vis * (1f - phase), 0.05f);
        }
        // Only during the active seconds: 4 sparks per tick, about 30% rose.
        if (t < seconds)
            for (int i = 0; i < 4; i++)
                Fx.Emit(sparks,
                    c + new Vector3(Random.Range(-0.5f, 0.5f), Random.Range(0f, 1.8f), Random.Range(-0.5f, 0.5f)),
                    Vector3.up * Random.Range(1f, 3f), Random.Range(0.05f, 0.12f), 0.5f,
                    Random.value < 0.3f ? AkazaColors.Rose : AkazaColors.Ice);
        return true;
    }
}

/// Rings and ice spikes where a hit lands — lying flat for large hits, facing the camera for
/// small ones.
internal class AkazaImpactFx : SanjiKitFx
{
    Vector3 at;
    float size;
    LineRenderer ring, ring2;
    readonly List<LineRenderer> spikes = new List<LineRenderer>();
    readonly List<Vector3> dirs = new List<Vector3>();
    public void Init(Vector3 at, Vector3 dir, float size, float life)
    {
        // size is at least 0.3 and life at least 0.1. The spike count below reads the unclamped
        // argument.
        this.at = at; this.size = Mathf.Max(0.3f, size);
        Hook(Mathf.Max(0.1f, life));
        ring = Line("ring", 32, true); ring2 = Line("ring2", 32, true);
        // Sizes above 2 get 12 spikes, others 5.
        int n = size > 2f ? 12 : 5;
        for (int i = 0; i < n; i++) { spikes.Add(Line("spike" + i, 2, false)); dirs.Add(Random.onUnitSphere); }
    }
    protected override bool Tick(float k, float dt)
    {
        var cam = Camera.main;
        var facing = cam != null ? (at - cam.transform.position).normalized : Vector3.forward;
        // Large hits build their axes from world up; small ones from the camera's view direction,
        // or world forward without a main camera.
        SanjiKit.Axes(size > 2f ? Vector3.up : facing, out var right, out var up);
        // Eased growth: k 0.5 gives sin(π/4) ≈ 0.71.
        float grow = Mathf.Sin(k * Mathf.PI * 0.5f);
        SanjiKit.Circle(ring, at, Mathf.Lerp(0.1f, size, grow), right, up, 0f, 0f);
        SanjiKit.Circle(ring2, at, Mathf.Lerp(0.05f, size * 0.6f, grow), right, up, 0.3f, 0f);
        Fx.SetLine(ring, AkazaColors.Pale, 1f - k, 0.07f + size * 0.01f);
        Fx.SetLine(ring2, AkazaColors.Rose, (1f - k) * 0.8f, 0.05f);
        for (int i = 0; i < spikes.Count; i++)
        {
            // Spikes start 0.2 * size * grow out and reach from 0.4 to 1.2 times size.
            var d = dirs[i] * size * (0.2f * grow);
            SanjiKit.Straight(spikes[i], at + d, at + dirs[i] * size * (0.4f + grow * 0.8f));
            Fx.SetLine(spikes[i], AkazaColors.Ice, 1f - k, 0.06f);
        }
        return true;
    }
}
