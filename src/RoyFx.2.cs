/*
 * Three timed spell visuals built on EdwardKitFx: a pulsing shell that tracks a victim, a flare
 * that flies from the caster to a point held relative to them, and a ground ring that marks a spot
 * and then erupts into a flame column. Each Init calls Hook, sets life and builds its pieces, and
 * each Tick override poses them from the elapsed time t. Victims are looked up by network id on
 * every tick, so a missing or killed target leaves the last known position in place.
 */
using FMODUnity;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand {
/// <summary>Smothering shell around the victim: a faint pulsing bubble with motes drawn inward.</summary>
internal class RoySmotherFx : EdwardKitFx {
    /// <summary>
    /// size scales every part of the shell; it stays 1 unless the victim is found during Init.
    /// </summary>
    uint id; Vector3 at; float size = 1f;
    ParticleSystem motes; Transform shell; Material shellMat;

    public void Init(uint id, Vector3 at, float seconds) {
        Hook(); this.id = id; this.at = at; life = Mathf.Max(0.5f, seconds);
        var npc = EdwardKit.ById<NpcBehaviour>(id);
        // Victim bounds set the shell size, clamped to 0.6–2.5: an extents length of 3 gives 2.5,
        // so the sphere below is 5.5 across.
        if (npc != null) size = Mathf.Clamp(Transmute.BoundsOf(npc.gameObject).extents.magnitude, 0.6f, 2.5f);

        motes = Fx.NewParticles(transform, "motes", 200);
        shellMat = Tinted(RoyFx.Air);
        // Unity's sphere primitive has diameter 1, so this scale gives a shell of radius 1.1 ×
        // size.
        var go = Shape(transform, PrimitiveType.Sphere, Vector3.zero, Vector3.one * size * 2.2f, Vector3.zero, shellMat);
        shell = go != null ? go.transform : null;
    }

    protected override void Tick(float k) {
        var npc = EdwardKit.ById<NpcBehaviour>(id);
        if (npc != null && !npc.IsKilled) at = npc.CenterPosition;
        // Fades in over the first 0.3 s and out as k runs from 0.85 to 1; at k = 0.925 the out
        // factor is 0.5.
        float fade = Mathf.Clamp01(t / 0.3f) * (1f - Mathf.Clamp01((k - 0.85f) / 0.15f));

        if (shell != null) {
            shell.position = at;
            // A breathing squash between 0.92 and 1 of the base scale.
            float squash = 1f - 0.08f * Mathf.Abs(Mathf.Sin(t * 2.6f));
            shell.localScale = Vector3.one * size * 2.2f * squash;
            Fade(shellMat, RoyFx.Air, 0.12f * fade);
        }
        if (motes != null && fade > 0.05f) {
            for (int i = 0; i < 3; i++) {
                var dir = Random.onUnitSphere;
                // Motes start 1.6–2.6 × size from the centre, outside the shell, and fly back
                // toward it.
                var o = at + dir * size * Random.Range(1.6f, 2.6f);
                Fx.Emit(motes, o, -dir * size * Random.Range(2.5f, 4f), Random.Range(0.03f, 0.07f), 0.45f,
                    Random.value < 0.6f ? RoyFx.Air : new Color(0.8f, 0.8f, 0.8f, 1f));
            }
            // True on the frame t passes a multiple of 1.2 s, so a puff rises about every 1.2 s,
            // plus once on the first frame.
            if (Mathf.Repeat(t, 1.2f) < Time.deltaTime)
                EdwardKitPuff.At(at + Vector3.up * size * 0.4f, 8, 0.8f, 0.12f, 0.6f, Color.white, RoyFx.Air, 0f, Vector3.zero);
        }
    }
}

/// <summary>The flare that travels from the caster to the cast point and holds there.</summary>
internal class RoyFlareFx : EdwardKitFx {
    Transform caster; Vector3 offset, start;
    Transform ball; Material ballMat; Light light; ParticleSystem sparks;
    float range;
    LineRenderer trail;

    public void Init(Transform caster, Vector3 at, float seconds, float range) {
        // life is at least 1 s, matching the one-second fade at its end.
        Hook(); this.caster = caster; this.range = range; life = Mathf.Max(1f, seconds);
        // The target is kept as an offset from the caster, so the held flare moves with them;
        // without a caster the offset is zero and start equals at, so nothing travels.
        offset = caster != null ? at - caster.position : Vector3.zero;
        start = caster != null ? caster.position + Vector3.up * 1.3f : at;

        ballMat = Tinted(RoyFx.Core);
        var go = Shape(transform, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.28f, Vector3.zero, ballMat);
        ball = go != null ? go.transform : null;
        light = RoyFx.Glow(transform, start, RoyFx.Flame, range, 0f);
        sparks = Fx.NewParticles(transform, "sparks", 220, 0.6f);
        trail = Line("trail", 2, false);
        // Placing the root at the cast point gives Spot its fallback when there is no caster.
        transform.position = at;
    }

    Vector3 Spot() => caster != null ? caster.position + offset : transform.position;

    protected override void Tick(float k) {
        var spot = Spot();
        // Travel takes 0.45 s, eased by SmoothStep.
        float form = Mathf.Clamp01(t / 0.45f);
        var c = Vector3.Lerp(start, spot, Mathf.SmoothStep(0f, 1f, form));
        // Stays 1 until the last second of life, then falls to 0; it scales ball alpha and light
        // and stops the sparks.
        float hold = 1f - Mathf.Clamp01((t - (life - 1f)) / 1f);
        // Perlin flicker between about 0.85 and 1.15.
        float flick = 0.85f + Mathf.PerlinNoise(t * 6f, 0.3f) * 0.3f;

        if (ball != null) {
            ball.position = c;
            // A small 0.14 ball in flight, then a flickering 0.3 once it arrives.
            ball.localScale = Vector3.one * (form < 1f ? 0.14f : 0.3f * flick);
            Fade(ballMat, Color.Lerp(RoyFx.Core, Color.white, 0.3f), hold);
        }
        if (light != null) {
            light.transform.position = c;
            light.intensity = (form < 1f ? 1f : 3.2f) * flick * hold;
            light.range = range;
        }
        if (trail != null) {
            // The trail runs from 60% of the way along the path to the ball; after arrival it
            // fades out over 0.2 s.
            trail.SetPosition(0, Vector3.Lerp(start, c, 0.6f));
            trail.SetPosition(1, c);
            Fx.SetLine(trail, RoyFx.Flame, form < 1f ? 0.9f : Mathf.Clamp01(1f - (t - 0.45f) / 0.2f) * 0.9f, 0.06f);
        }
        if (sparks != null && hold > 0.05f) {
            Fx.Emit(sparks, c + Random.insideUnitSphere * 0.12f, Random.insideUnitSphere * 0.8f,
                Random.Range(0.03f, 0.07f), Random.Range(0.6f, 1.1f), Random.value < 0.5f ? RoyFx.Core : RoyFx.Flame);
            // About three frames in ten also release a grey smoke mote rising slowly.
            if (Random.value < 0.3f)
                Fx.Emit(sparks, c, Vector3.up * 0.3f, 0.25f, 0.8f, new Color(0.35f, 0.32f, 0.3f, 0.6f));
        }
    }
}

/// <summary>Delayed pillar on a marked spot: ring telegraph, then flame column + impact.</summary>
internal class RoyPillarFx : EdwardKitFx {
    /// <summary>
    /// floor is the ground point under the marked victim, refreshed only until the pillar fires.
    /// </summary>
    uint id; Vector3 floor; float delay, radius;
    LineRenderer ring; ParticleSystem fire; Light light;
    Transform column; Material columnMat;
    bool fired; EventReference impact;

    public void Init(uint id, Vector3 floor, float delay, float radius, EventReference impact) {
        // Negative delays become 0 and radii below 0.5 become 0.5; life covers the telegraph plus
        // 1.5 s of eruption.
        Hook(); this.id = id; this.floor = floor; this.delay = Mathf.Max(0f, delay);
        this.radius = Mathf.Max(0.5f, radius); this.impact = impact;
        life = this.delay + 1.5f;
        ring = Line("ring", 32, true);
        fire = Fx.NewParticles(transform, "fire", 400, -0.15f);
    }

    protected override void Tick(float k) {
        if (t < delay) {
            var npc = EdwardKit.ById<NpcBehaviour>(id);
            if (npc != null && !npc.IsKilled)
                floor = Combat.GroundBelow(npc.transform.position + Vector3.up * 0.3f, npc.transform);
        }
        // Ring growth from 0 to 1 over the delay; the 0.05 floor keeps a zero delay from dividing
        // by zero, so the ring is full at once.
        float g = Mathf.Clamp01(t / Mathf.Max(0.05f, delay));
        if (ring != null) {
            int n = ring.positionCount;
            for (int i = 0; i < n; i++) {
                // Points are evenly spaced and the whole ring turns at 2 rad/s.
                float a = (float)i / n * Mathf.PI * 2f + t * 2f;
                ring.SetPosition(i, floor + Vector3.up * 0.06f
                    + new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * radius * g);
            }
            // The ring holds at 0.9 alpha, then fades over 0.4 s after firing.
            Fx.SetLine(ring, RoyFx.Flame, t < delay ? 0.9f : Mathf.Clamp01(1f - (t - delay) / 0.4f), 0.06f);
        }
        // fired makes the light, column, sound and shake happen once, on the first frame at or
        // past the delay.
        if (!fired && t >= delay) {
            fired = true;
            light = RoyFx.Glow(transform, floor + Vector3.up * 1.5f, RoyFx.Flame, 9f, 5f);
            columnMat = Tinted(RoyFx.Core);
            var go = Shape(transform, PrimitiveType.Cylinder, Vector3.zero, Vector3.one, Vector3.zero, columnMat);
            column = go != null ? go.transform : null;
            Fx.PlaySound(impact, floor);
            EdwardKit.Shake(floor, 8f, 0.2f);
        }
        if (fired) {
            float up = Mathf.Clamp01((t - delay) / 1.1f);
            // The column shoots to 4.5 high in 0.15 s, while up spends 1.1 s fading it and the
            // light.
            float h = 4.5f * Mathf.Clamp01((t - delay) / 0.15f);
            if (column != null) {
                // Unity's cylinder is 2 units tall, so a y scale of h/2 gives height h, and
                // raising it by h/2 stands its base on floor.
                column.position = floor + Vector3.up * (h * 0.5f);
                column.localScale = new Vector3(radius * 1.1f, h * 0.5f, radius * 1.1f);
                Fade(columnMat, Color.Lerp(RoyFx.Core, RoyFx.Flame, up), 0.5f * (1f - up));
            }
            if (light != null) light.intensity = 5f * (1f - up);
            // Flames stop once up reaches 0.8, about 0.88 s after firing; each frame before that
            // emits 10 inside 80% of the radius.
            if (up < 0.8f)
                for (int i = 0; i < 10; i++) {
                    float a = Random.value * Mathf.PI * 2f;
                    var o = floor + new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * radius * Random.Range(0f, 0.8f);
                    Fx.Emit(fire, o, Vector3.up * Random.Range(6f, 10f) + Random.insideUnitSphere, Random.Range(0.3f, 0.6f),
                        Random.Range(0.35f, 0.6f), RoyFx.FireColor());
                }
        }
    }
}
}
