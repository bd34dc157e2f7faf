/*
 * Paper-talisman effects. KonanSeaFx scatters flat paper tags over a ground disc; they appear from
 * the center outward, flutter into place, shed scraps and fade out. KonanTagFx is a single fused
 * tag that rises, sparks and explodes. The two are linked through the static Live list: when a
 * KonanTagFx blows it calls KonanSeaFx.Blast, which knocks nearby visible tags off every live sea
 * so they land again later. Each component destroys the materials it created in OnDestroy.
 */
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using TMPro;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

internal class KonanSeaFx : MonoBehaviour
{
    /// <summary>
    /// Holds every initialized sea so Blast can reach them without references; instances join in
    /// Init and leave in OnDestroy.
    /// </summary>
    static readonly List<KonanSeaFx> Live = new();
    /// <summary>
    /// Per-tag state. T is the tag's transform, Base its rest position on the floor and Rot its
    /// resting rotation. Appear is the sea time at which it starts showing, and Phase is a random
    /// flutter offset.
    /// </summary>
    class Tag { public Transform T; public Vector3 Base; public Quaternion Rot; public float Appear, Phase; }
    readonly List<Tag> tags = new();
    readonly List<Material> mats = new();
    ParticleSystem scraps, embers;
    Vector3 center;
    float radius, duration, t, budget;

    public void Init(Vector3 center, float radius, float duration)
    {
        this.center = center;
        this.radius = radius;
        this.duration = duration;
        transform.position = center;
        Live.Add(this);

        var paper = Fx.Solid(KonanPaper.Sheet, 0.1f);
        var shade = Fx.Solid(KonanPaper.Shade, 0.08f);
        var ink = Fx.Solid(KonanPaper.Ink, 0.12f);
        mats.Add(paper); mats.Add(shade); mats.Add(ink);

        scraps = KonanPaper.Scraps(transform, "scraps", 400, 0.12f, 0.9f);
        embers = Fx.NewParticles(transform, "embers", 300, -0.05f);

        // The tag count scales with area: round(r² × 0.9), limited to 50–200, so radius 10 gives
        // 90 tags. Attempts are capped at twice the count, so uneven ground can leave fewer tags.
        int count = (int)Mathf.Clamp(Mathf.RoundToInt(radius * radius * 0.9f), 50, 200);
        int guard = 0;

        while (tags.Count < count && guard++ < count * 2)
        {
            var off = Random.insideUnitCircle * radius;
            var probe = new Vector3(center.x + off.x, center.y + 1.8f, center.z + off.y);
            // Probes down from 1.8 m above the center's height. A point is skipped if its floor
            // lies more than 1.6 m above or below the center.
            var ground = Combat.FloorBelow(probe, null, 4f);
            if (Mathf.Abs(ground.y - center.y) > 1.6f) continue;

            var tr = new GameObject("tag").transform;
            tr.SetParent(transform, false);
            var rot = Quaternion.Euler(Random.Range(-3f, 3f), Random.Range(0f, 360f), Random.Range(-3f, 3f));
            tr.position = ground + Vector3.up * 0.015f;
            tr.rotation = rot;

            Fx.Part(tr, PrimitiveType.Cube, default, new Vector3(0.13f, 0.008f, 0.34f), default, Random.value < 0.75f ? paper : shade);
            if (Random.value < 0.7f)
            {
                Fx.Part(tr, PrimitiveType.Cube, new Vector3(0f, 0.005f, 0.01f), new Vector3(0.025f, 0.004f, 0.22f), default, ink);
                if (Random.value < 0.5f)
                    Fx.Part(tr, PrimitiveType.Cube, new Vector3(0f, 0.006f, Random.Range(-0.06f, 0.08f)), new Vector3(0.08f, 0.004f, 0.02f), default, ink);
            }
            tr.localScale = Vector3.one * 0.001f;

            float d = new Vector2(ground.x - center.x, ground.z - center.z).magnitude;
            // Appear grows with distance from the center: about 0.1 s in the middle and about 0.85
            // s at the edge, plus up to 0.12 s of jitter. The tags therefore spread outward as a
            // wave.
            tags.Add(new Tag { T = tr, Base = tr.position, Rot = rot,
                Appear = 0.1f + d / radius * 0.75f + Random.Range(0f, 0.12f), Phase = Random.Range(0f, 6.28f) });
        }
    }

    /// <summary>
    /// Affects tags that have already appeared and lie within 0.6 × blastRadius of the point,
    /// measured in 3D (blastRadius 2.4 gives 1.44 m). Each one throws a scrap outward and upward
    /// and shrinks back to hidden. Its Appear is moved 1–1.6 s ahead, so Update lands it again with
    /// the normal animation.
    /// </summary>
    public static void Blast(Vector3 at, float blastRadius)
    {
        float r2 = blastRadius * blastRadius * 0.36f;
        foreach (var fx in Live)
        {
            if (fx == null) continue;
            foreach (var tag in fx.tags)
            {
                if (tag.T == null || fx.t < tag.Appear) continue;
                if ((tag.Base - at).sqrMagnitude > r2) continue;
                var dir = tag.Base - at; dir.y = 0;
                // A tag directly under the blast has no horizontal direction, so a random one is
                // used instead.
                KonanPaper.Emit(fx.scraps, tag.Base + Vector3.up * 0.1f,
                    (dir.sqrMagnitude > 0.0001f ? dir.normalized : Random.onUnitSphere) * 4f + Vector3.up * 3f, 0.11f, 1.3f, KonanPaper.Sheet);
                tag.Appear = fx.t + Random.Range(1f, 1.6f);
                tag.T.localScale = Vector3.one * 0.001f;
            }
        }
    }

    void Update()
    {
        t += Time.deltaTime;
        // A global fade over the last 0.8 s of duration; it scales tag size and the scrap rate,
        // and it gates the embers.
        float fade = Mathf.Clamp01((duration - t) / 0.8f);

        foreach (var tag in tags)
        {
            if (tag.T == null) continue;
            // Each tag takes 0.25 s to land. It drops from 0.25 m above Base with ease-out e, and
            // its flutter amplitude shrinks from 4° to 1.6° as it settles.
            float k = Mathf.Clamp01((t - tag.Appear) / 0.25f);
            if (k <= 0f) continue;
            float e = 1f - (1f - k) * (1f - k);
            float flutter = Mathf.Sin(t * 5f + tag.Phase) * 4f * (0.4f + 0.6f * (1f - e));

            tag.T.position = tag.Base + Vector3.up * (0.25f * (1f - e));
            tag.T.rotation = tag.Rot * Quaternion.Euler(flutter, 0f, Mathf.Cos(t * 4f + tag.Phase) * 3f);
            tag.T.localScale = Vector3.one * Mathf.Max(0.001f, e * fade);

            // Embers appear only during the fade, at about a 3 % chance per tag per frame.
            if (fade < 1f && fade > 0f && Random.value < 0.03f)
                Fx.Emit(embers, tag.Base + Vector3.up * 0.05f, Vector3.up * Random.Range(0.4f, 1.2f),
                    0.06f, 0.8f, Color.Lerp(Fx.FireCore, Fx.FireGlow, Random.value));
        }

        // Ambient scraps run at 14 per second at full fade, with fractions carried in budget. At
        // most 6 are emitted in one frame, and any excess waits in budget for later frames.
        budget += Time.deltaTime * 14f * fade;
        for (int i = 0; i < 6 && budget >= 1f; i++)
        {
            budget -= 1f;
            var off = Random.insideUnitCircle * radius;
            KonanPaper.Emit(scraps, center + new Vector3(off.x, 0.1f, off.y),
                new Vector3(Random.Range(-0.6f, 0.6f), Random.Range(0.5f, 1.4f), Random.Range(-0.6f, 0.6f)),
                Random.Range(0.06f, 0.11f), Random.Range(1.2f, 2.2f), Random.value < 0.85f ? KonanPaper.Sheet : KonanPaper.Edge);
        }

        if (t >= duration + 0.3f) Destroy(gameObject);
    }

    void OnDestroy()
    {
        Live.Remove(this);
        foreach (var m in mats) if (m != null) Destroy(m);
    }
}

internal class KonanTagFx : MonoBehaviour
{
    Vector3 at;
    float fuse, radius, t, spin;
    bool blown;
    EventReference sound;
    Transform strip;
    Light glow;
    ParticleSystem sparks, smoke, scraps;
    readonly List<Material> mats = new();

    /// <summary>
    /// fuse is the number of seconds until Blow. radius sets the light range (at least 3) and the
    /// blast size, and sound plays at the explosion. Builds a paper strip with an ink stripe at a
    /// random yaw.
    /// </summary>
    public void Init(Vector3 at, float fuse, float radius, EventReference sound)
    {
        this.at = at;
        this.fuse = fuse;
        this.radius = radius;
        this.sound = sound;
        transform.position = at;

        var paper = Fx.Solid(KonanPaper.Sheet, 0.25f);
        var ink = Fx.Solid(KonanPaper.Ink, 0.4f);
        mats.Add(paper); mats.Add(ink);

        strip = new GameObject("strip").transform;
        strip.SetParent(transform, false);
        strip.position = at + Vector3.up * 0.03f;
        spin = Random.Range(0f, 360f);
        strip.rotation = Quaternion.Euler(0f, spin, 0f);
        Fx.Part(strip, PrimitiveType.Cube, default, new Vector3(0.14f, 0.008f, 0.36f), default, paper);
        Fx.Part(strip, PrimitiveType.Cube, new Vector3(0f, 0.005f, 0.01f), new Vector3(0.026f, 0.004f, 0.24f), default, ink);

        sparks = Fx.NewParticles(transform, "sparks", 160, 0.4f);
        smoke = Fx.NewParticles(transform, "smoke", 80, -0.05f);
        scraps = KonanPaper.Scraps(transform, "scraps", 60, 0.15f, 1f);

        var lightGo = new GameObject("glow");
        lightGo.transform.SetParent(transform, false);
        lightGo.transform.position = at + Vector3.up * 0.3f;
        glow = Fx.AddLight(lightGo, new Color(1f, 0.55f, 0.18f), Mathf.Max(3f, radius * 2f));
    }

    void Update()
    {
        t += Time.deltaTime;

        // During the fuse, k = t / fuse runs from 0 to 1. Over that time the strip lifts 0.35 m,
        // tips up to about 20° with growing shake and spins 90° per second. It also sparks on
        // about 85 % of frames while the light flickers brighter.
        if (!blown)
        {
            float k = Mathf.Clamp01(t / fuse);

            if (strip != null)
            {
                strip.position = at + Vector3.up * (0.03f + 0.35f * KonanPaper.Smooth(k));
                strip.rotation = Quaternion.Euler(
                    Mathf.Sin(t * 30f) * 8f * k + 20f * k, spin + t * 90f, Mathf.Cos(t * 26f) * 6f * k);
            }
            if (Random.value < 0.85f)
                Fx.Emit(sparks, (strip != null ? strip.position : at) + Random.insideUnitSphere * 0.08f,
                    Random.insideUnitSphere * 1.6f + Vector3.up * 1.2f, Random.Range(0.03f, 0.07f), Random.Range(0.25f, 0.5f),
                    Color.Lerp(Fx.FireCore, Fx.FireGlow, Random.value));
            if (glow != null) glow.intensity = (0.8f + Mathf.Sin(t * 40f) * 0.3f) * k * 2f;
            if (t >= fuse) Blow();
            return;
        }

        // After the blast the light drops from 5 to 0 over 0.4 s, and the object is removed 2.5 s
        // after the blast.
        float after = t - fuse;
        if (glow != null) glow.intensity = Mathf.Max(0f, 5f * (1f - after / 0.4f));
        if (after > 2.5f) Destroy(gameObject);
    }

    /// <summary>
    /// blown is set first so Update switches to the after-blast branch. The explosion center is the
    /// lifted strip, or 0.35 m above at if the strip is gone.
    /// </summary>
    void Blow()
    {
        blown = true;
        Vector3 c = strip != null ? strip.position : at + Vector3.up * 0.35f;
        if (strip != null) strip.gameObject.SetActive(false);

        // Any exception from the game explosion VFX is swallowed, so the sparks, sound, shake and
        // Blast below still run.
        try
        {
            if (GameParts.ExplosionVfx != null && VfxManager.Instance != null)
                VfxManager.Instance.SpawnVfx(GameParts.ExplosionVfx, c, Quaternion.identity, null, 4f);
        }
        catch (System.Exception) { }

        // Particle speeds and smoke size scale with radius / 2.4, so radius 2.4 gives the base
        // values and 4.8 doubles them.
        float grow = radius;
        for (int i = 0; i < 26; i++)
        {
            var d = Random.onUnitSphere;
            // Downward directions are flipped upward so the sparks fan out in a hemisphere.
            d.y = Mathf.Abs(d.y);
            Fx.Emit(sparks, c + d * 0.1f, d * Random.Range(2f, 6f) * (grow / 2.4f), Random.Range(0.1f, 0.25f), Random.Range(0.25f, 0.55f),
                Color.Lerp(Fx.FireCore, Fx.FireGlow, Random.value));
        }
        for (int i = 0; i < 12; i++)
        {
            var d = Random.onUnitSphere;
            d.y = Mathf.Abs(d.y) * 0.7f;
            Fx.Emit(smoke, c + d * 0.2f, d * Random.Range(0.8f, 2f) * (grow / 2.4f),
                Random.Range(0.5f, 0.9f) * (grow / 2.4f), Random.Range(0.9f, 1.6f), new Color(0.35f, 0.33f, 0.31f, 0.6f));
        }
        for (int i = 0; i < 10; i++)
            KonanPaper.Emit(scraps, c, Random.insideUnitSphere * 4.5f + Vector3.up * 2.5f, Random.Range(0.07f, 0.13f), Random.Range(1f, 1.8f),
                Random.value < 0.8f ? KonanPaper.Sheet : KonanPaper.Ink);

        Fx.PlayQuiet(sound, c, 0.45f);
        Fx.Shake(c, 9f, 0.12f);
        // Blast measures from the ground point at, not from the lifted center c.
        KonanSeaFx.Blast(at, radius);
    }

    void OnDestroy()
    {
        foreach (var m in mats) if (m != null) Destroy(m);
    }
}
