using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

// Sand grave: a column of sand rises up around the target and closes over its head. Every visible
// piece is a child of the root, which is kept at the bottom-centre of the target's bounds each
// frame, so the grave rides along under a moving target. `localView` means the target is seen in
// first person: the column is kept low so it never reaches the camera. `Squeeze`/`Extend` drive
// the squeeze and the extension of a running grave.
class GaaraCoffinFx : MonoBehaviour
{
    /// <summary>
    /// Seconds for the cascade to climb from the floor to full height; the band width factor in
    /// Layout reuses this value as its lower bound.
    /// </summary>
    const float RiseTime = 0.55f;

    /// <summary>
    /// One live grave per id: Init ends any earlier grave under the same id, and OnDestroy removes
    /// the entry only if it still points at this instance.
    /// </summary>
    static readonly Dictionary<int, GaaraCoffinFx> Active = new Dictionary<int, GaaraCoffinFx>();
    readonly List<Transform> bands = new List<Transform>();
    readonly List<Vector3> bandBase = new List<Vector3>();
    readonly List<float> bandHeight = new List<float>();
    readonly List<Material> mats = new List<Material>();

    int id;
    bool localView;
    /// <summary>
    /// squeezeAt starts at -10 so exp(-(t+10)*7) is effectively zero and no squeeze shows before
    /// the first Squeeze call. endAt below zero means the grave is still running.
    /// </summary>
    float seconds, squeezeAt = -10f, endAt = -1f, t;
    Transform target, shell, main;
    Vector3 centerOffset, lastCenter;
    float bottomOffset, radius, height;
    ParticleSystem grains, dust;

    // The cascade visibly squeezes; the final squeeze lands as a heavier spurt and ends the grave.
    public static void Squeeze(int id, bool final)
    {
        // Unknown or already destroyed ids are ignored, so a late squeeze message does nothing.
        if (!Active.TryGetValue(id, out var fx) || fx == null) return;
        // Restarts the squeeze decay from the current time; a repeat squeeze resets the narrowing
        // instead of adding to it.
        fx.squeezeAt = fx.t;
        fx.Spurt(final ? 70 : 18, speed: final ? 4f : 2f);
        if (final) fx.End();
    }

    public static bool Extend(int id, float seconds)
    {
        // Once the collapse has begun, an extension is refused and reports false.
        if (!Active.TryGetValue(id, out var fx) || fx == null || fx.endAt >= 0f) return false;
        // Extends to t + seconds measured from now, and never shortens: with 3 s left of a 5 s
        // grave at t=2, Extend(id, 1) keeps seconds at 5.
        fx.seconds = Mathf.Max(fx.seconds, fx.t + seconds);
        return true;
    }

    // A Pawn target is sized from its scale, any other net object from its mesh bounds, and no
    // target at all falls back to a humanoid column above the given point.
    public void Init(int id, uint targetId, Vector3 at, float seconds, int kind)
    {
        this.id = id;
        this.seconds = seconds;
        // Ends the earlier grave under this id before taking over the slot, so it collapses
        // instead of lingering unreferenced.
        if (Active.TryGetValue(id, out var prior) && prior != null) prior.End();
        Active[id] = this;
        var tgo = GaaraLook.Find(targetId);
        target = tgo != null ? tgo.transform : null;
        var pawn = tgo != null ? tgo.GetComponent<Pawn>() : null;
        Bounds b;
        if (pawn != null)
        {
            // Scale is clamped to 0.2–4 so a degenerate or huge pawn still gets a usable column;
            // at scale 1 the box is 0.7 × 1.85 × 0.7 centred 0.9 up.
            float s = Mathf.Clamp(pawn.transform.lossyScale.y, 0.2f, 4f);
            b = new Bounds(pawn.transform.position + Vector3.up * 0.9f * s, new Vector3(0.7f, 1.85f, 0.7f) * s);
        }
        else if (tgo != null)
        {
            b = Transmute.BoundsOf(tgo);
        }
        else
        {
            // no target: fall back to a typical humanoid column above the given point
            b = new Bounds(at + Vector3.up * 0.8f, new Vector3(1f, 1.6f, 1f));
        }
        Vector3 basePos = target != null ? target.position : at;
        // Offsets are stored relative to the target's position so Layout can re-derive the column
        // each frame as the target moves.
        centerOffset = b.center - basePos;
        bottomOffset = b.min.y - basePos.y;
        // Radius is the larger horizontal half-extent plus 0.15 clearance, clamped to 0.3–4; for
        // the pawn box that is 0.35+0.15 = 0.5.
        radius = Mathf.Clamp(Mathf.Max(b.extents.x, b.extents.z) + 0.15f, 0.3f, 4f);
        // For the scale-1 pawn box: 1.85 + 0.2 = 2.05 high, within the 0.4–8 clamp.
        height = Mathf.Clamp(b.size.y + 0.2f, 0.4f, 8f);
        // First person: cap the column below the camera so it never buries the view.
        localView = pawn != null && Bones.InFirstPerson(pawn);
        // At scale 1 the first-person column stops at 1.05, below eye height.
        if (localView) height = Mathf.Min(height, 1.05f * Mathf.Clamp(pawn.transform.lossyScale.y, 0.2f, 4f));
        transform.position = basePos;

        shell = new GameObject("shell").transform;
        shell.SetParent(transform, false);
        var darkM = Mat(GaaraLook.Sand(Fx.GaaraSandMid, start: 0.05f, alpha: 2.5f, soft: false));
        var midM = Mat(GaaraLook.Sand(Fx.GaaraSandLight, start: 0.06f, alpha: 3f, soft: false));
        var loM = Mat(GaaraLook.Sand(Fx.GaaraSandDark, start: 0.03f, alpha: 3f, soft: false));
        main = Fx.Part(shell, PrimitiveType.Sphere, Vector3.zero, Vector3.one, Vector3.zero, darkM).transform;
        // Stepped floor rings: discrete heights read as a cascading pour, and the per-ring spin
        // keeps the dune turning as it fills.
        int n = Mathf.Clamp(Mathf.RoundToInt(height / 0.28f), 4, 14);
        // Band count is height/0.28 clamped to 4–14; a 2.05 column gives 7 bands, each at the
        // middle of its slice, (i+0.5)/n.
        for (int i = 0; i < n; i++)
        {
            float h = (i + 0.5f) / n;
            var band = Fx.Part(shell, PrimitiveType.Sphere, Vector3.zero, Vector3.one,
                new Vector3(Random.Range(-14f, 14f), Random.Range(0f, 360f), Random.Range(-14f, 14f)),
                i % 2 == 0 ? midM : loM).transform;
            bands.Add(band);
            // The random starting tilt is kept so Layout can add the spin on top each frame
            // without drift.
            bandBase.Add(band.localEulerAngles);
            bandHeight.Add(h);
        }

        grains = Fx.NewParticles(transform, "grains", 700, 0.7f);
        dust = Fx.NewParticles(transform, "dust", 200, -0.02f);
        var dmod = dust.sizeOverLifetime;
        dmod.enabled = true;
        dmod.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0f, 0.6f, 1f, 1.5f));
        lastCenter = basePos;
        // Lays out at zero height at once so the sphere and bands do not show at unit size for a
        // frame before the first LateUpdate.
        Layout(0f, 0f);
        for (int i = 0; i < 24; i++)
        {
            var c = Random.insideUnitCircle.normalized * radius * Random.Range(1.1f, 1.8f);
            Fx.Emit(dust, Bottom() + new Vector3(c.x, 0.1f, c.y), new Vector3(-c.x, 0.6f, -c.y) * 0.8f,
                Random.Range(0.3f, 0.7f), Random.Range(0.6f, 1.1f), GaaraLook.Dust(0.5f));
        }
    }

    Material Mat(Material m) { mats.Add(m); return m; }

    Vector3 Base()
    {
        // With the target gone, the last known position is held so the collapse plays where the
        // target was.
        if (target != null) lastCenter = target.position;
        return lastCenter;
    }

    Vector3 Bottom()
    {
        var p = Base();
        p.y += bottomOffset;
        return p;
    }

    // Pillar geometry at cascade fraction k (0 = bottom just above the floor, 1 = over the head),
    // plus the squeeze: a transient narrowing of the girth.
    void Layout(float k, float squeeze)
    {
        // A 0.02 floor keeps the main sphere from a zero Y scale at k = 0.
        float top = Mathf.Max(0.02f, height * k);
        // A full squeeze (1) narrows the girth by 13%.
        float girth = radius * (1f - 0.13f * squeeze);
        var bottom = Bottom();
        var mid = Base() + centerOffset;
        transform.position = new Vector3(mid.x, bottom.y, mid.z);
        main.localPosition = new Vector3(0f, top * 0.5f, 0f);
        main.localScale = new Vector3(girth * 2f * 1.04f, top, girth * 2f * 1.04f);
        for (int i = 0; i < bands.Count; i++)
        {
            float h = bandHeight[i] * height;
            var band = bands[i];
            // Bands above the current fill height are scaled to zero, so the column reads as
            // pouring upward.
            if (h > top) { band.localScale = Vector3.zero; continue; }
            float near = Mathf.Clamp01(h / Mathf.Max(0.05f, height));
            // The dune swells in the middle of the column and narrows toward its bottom and top.
            float swell = Mathf.Sin(Mathf.Lerp(0.25f, 0.92f, near) * Mathf.PI);
            float xz = girth * 2f * Mathf.Lerp(RiseTime, 1.1f, swell);
            band.localPosition = new Vector3(0f, h, 0f);
            band.localScale = new Vector3(xz, Mathf.Clamp(height * 0.1f, 0.06f, 0.35f), xz);
            var b = bandBase[i];
            // Even and odd bands spin in opposite directions at 40°/s.
            band.localEulerAngles = new Vector3(b.x, b.y + t * 40f * (i % 2 == 0 ? 1f : -1f), b.z);
        }
    }

    void Spurt(int count, float speed)
    {
        if (grains == null) return;
        // Thrown from the head going UP in third person; from the cascade's side going DOWN in
        // first person, so flung sand never streaks across the camera.
        var at = localView ? Bottom() + Vector3.up * height * 0.4f : Base() + centerOffset;
        for (int i = 0; i < count; i++)
        {
            var dir = Random.onUnitSphere;
            dir.y = localView ? -Mathf.Abs(dir.y) * 0.3f : Mathf.Abs(dir.y) * 0.6f;
            var vel = dir * Random.Range(0.5f, 1f) * speed + (localView ? Vector3.zero : Vector3.up);
            Fx.Emit(grains, at + dir.normalized * radius, vel, Random.Range(0.03f, 0.08f),
                Random.Range(0.5f, 1.1f), GaaraLook.Dust());
        }
    }

    void End()
    {
        // The collapse runs once; later squeezes or timeouts do not restart it.
        if (endAt >= 0f) return;
        endAt = t;
        var c = Base() + centerOffset;
        if (dust != null)
        {
            for (int i = 0; i < 40; i++)
            {
                if (localView)
                {
                    // Spreads outward along the sides instead of bursting up past the camera.
                    var on = Random.insideUnitCircle.normalized * radius * Random.Range(1.2f, 2f);
                    var p = Bottom() + new Vector3(on.x, Random.Range(0.05f, height * 0.6f), on.y);
                    Fx.Emit(dust, p, new Vector3(on.x, 0f, on.y).normalized * Random.Range(1f, 2.2f),
                        Random.Range(0.25f, 0.5f), Random.Range(0.6f, 1.1f), GaaraLook.Dust(0.5f));
                    continue;
                }
                var d = Random.onUnitSphere;
                d.y = Mathf.Abs(d.y) * 0.5f;
                Fx.Emit(dust, c + d * radius * Random.Range(0.4f, 1f), d * Random.Range(1f, 2.5f),
                    Random.Range(0.4f, 0.9f), Random.Range(0.8f, 1.5f), GaaraLook.Dust(RiseTime));
            }
        }
        Fx.Shake(c, 8f, 0.12f);
    }

    void LateUpdate()
    {
        float dt = Time.deltaTime;
        t += dt;
        // A missing target ends the grave after a 0.2 s grace period.
        if (target == null && t > 0.2f && endAt < 0f) End();
        // Without a final squeeze, the grave collapses by itself 1.5 s after its duration.
        if (endAt < 0f && t > seconds + 1.5f) End();

        if (endAt >= 0f)
        {
            // Dry husk: flattens, shrinks, and its sand drains away.
            float k = Mathf.Clamp01((t - endAt) / 0.9f);
            if (shell != null)
            {
                shell.localScale = new Vector3(1f + 0.25f * k, Mathf.Max(0.01f, 1f - k), 1f + 0.25f * k);
                shell.localPosition = Vector3.down * 0.15f * k;
                // The shell is destroyed once fully flat; the null check above stops later frames
                // from touching it.
                if (k >= 1f) { Destroy(shell.gameObject); shell = null; }
            }
            if (grains != null && k < 1f && Random.value < 0.9f)
            {
                var c = Random.insideUnitCircle * radius;
                Fx.Emit(grains, Bottom() + new Vector3(c.x, height * (1f - k) * Random.value, c.y),
                    Random.insideUnitSphere * 0.4f, Random.Range(0.03f, 0.07f), Random.Range(0.4f, 0.8f),
                    GaaraLook.Dust());
            }
            if (t - endAt > 2.6f) Destroy(gameObject);
            return;
        }

        float raw = Mathf.Clamp01(t / RiseTime);
        // Ease-out: at raw 0.5 the fill is already 0.75, so the pour starts fast and settles.
        float k2 = 1f - (1f - raw) * (1f - raw);
        // Decays from 1 at the squeeze with rate 7; about 0.5 after 0.1 s.
        float squeeze = Mathf.Exp(-(t - squeezeAt) * 7f);
        Layout(k2, squeeze);
        if (grains == null) return;
        var bottom = Bottom();
        if (raw < 1f)
        {
            // Brim pour: streams spill out of the growing dune's edge and swirl around the column.
            for (int i = 0; i < 12; i++)
            {
                float ang = Random.value * Mathf.PI * 2f;
                float yh = Random.value * height * k2;
                var dir = new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang)) * radius * Random.Range(1.05f, 1.45f);
                var tg = new Vector3(-Mathf.Sin(ang), 0f, Mathf.Cos(ang));
                Fx.Emit(grains, bottom + dir + Vector3.up * yh,
                    tg * Random.Range(2f, 4f) + Vector3.up * Random.Range(1f, 3f) - dir * 1.2f,
                    Random.Range(0.03f, 0.08f), Random.Range(0.3f, 0.6f), GaaraLook.Dust());
            }
        }
        else if (Random.value < dt * 20f)
        {
            // Settled grave: occasional grains along the sides keep it breathing.
            float ang = Random.value * Mathf.PI * 2f;
            var dir = new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang)) * radius;
            Fx.Emit(grains, bottom + dir + Vector3.up * Random.Range(0.2f, 1f) * height,
                dir * 0.2f, Random.Range(0.02f, 0.05f), Random.Range(0.5f, 0.9f), GaaraLook.Dust());
        }
    }

    /// <summary>
    /// The material copies made in Init are destroyed here because destroying the objects does not
    /// destroy them.
    /// </summary>
    void OnDestroy()
    {
        if (Active.TryGetValue(id, out var f) && f == this) Active.Remove(id);
        foreach (var m in mats) if (m != null) Destroy(m);
    }
}
