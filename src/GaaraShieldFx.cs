/*
 * Shows a sand shield around a pawn. Begin keeps at most one live effect per pawn in a static map;
 * a repeat call pushes the running one's end time later. Build makes one grain particle system and
 * three line renderers, then throws an opening ring of grains. Each LateUpdate redraws the three
 * braids around the pawn's current position, scaled by its clamped scale, and scatters a few
 * swirling grains. When the shield ends, the braids fade out and the object destroys itself.
 */
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

// Sand Shield: braids of sand spinning around the pawn, scaled by the pawn's own scale and
// following its position every frame.
class GaaraShieldFx : MonoBehaviour
{
    const int StreamPoints = 18;

    static readonly Dictionary<Pawn, GaaraShieldFx> Active = new Dictionary<Pawn, GaaraShieldFx>();
    readonly List<LineRenderer> streams = new List<LineRenderer>();
    readonly Vector3[] pts = new Vector3[StreamPoints];

    Pawn pawn;
    float until, radius, t, fadeAt = -1f;
    ParticleSystem grains;

    // One shield per pawn: a second cast stretches the running shield instead of stacking a
    // second one.
    public static void Begin(Pawn pawn, float duration, float radius)
    {
        // A shield that has already begun fading is not extended; a new one is built and takes
        // over the map entry.
        if (Active.TryGetValue(pawn, out var cur) && cur != null && cur.fadeAt < 0f)
        {
            cur.until = Mathf.Max(cur.until, Time.time + duration);
            return;
        }
        var fx = new GameObject("MOD_SandShieldFx").AddComponent<GaaraShieldFx>();
        fx.pawn = pawn;
        fx.until = Time.time + duration;
        fx.radius = radius;
        fx.Build();
        Active[pawn] = fx;
    }

    void Build()
    {
        grains = Fx.NewParticles(transform, "grains", 600, 0.25f);
        for (int k = 0; k < 3; k++)
        {
            var l = Fx.NewLine(transform, "stream");
            l.sharedMaterial = Fx.SoftLine;
            l.positionCount = StreamPoints;
            l.widthCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 1f),
                new Keyframe(1f, 0f));
            streams.Add(l);
        }
        var root = pawn.transform.position;
        for (int i = 0; i < 60; i++)
        {
            float a = Random.value * Mathf.PI * 2f;
            var dir = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * Random.Range(0.5f, 1.3f);
            Fx.Emit(grains, root + dir + Vector3.up * 0.05f,
                Vector3.up * Random.Range(2f, 4.5f) + new Vector3(-dir.z, 0f, dir.x) * 2.5f,
                Random.Range(0.03f, 0.08f), Random.Range(0.5f, 1f), GaaraLook.Dust());
        }
    }

    void LateUpdate()
    {
        float dt = Time.deltaTime;
        t += dt;
        // fadeAt is set only once, on the first frame the pawn is gone, is dead, or has run past
        // its end time.
        if (fadeAt < 0f && (pawn == null || pawn.IsDead || Time.time >= until)) fadeAt = t;

        // Streams grow out over the first beat and dissolve over the last; the grains throw
        // stop as soon as the dissolve starts.
        float vis = fadeAt < 0f ? Mathf.Clamp01(t / 0.4f) : 1f - Mathf.Clamp01((t - fadeAt) / 0.6f);
        // The braids are gone 0.6 s into the fade, but the object lives until 1.6 s after the fade
        // began. Until then the lines are only disabled.
        if (fadeAt >= 0f && vis <= 0f)
        {
            if (t - fadeAt > 1.6f) Destroy(gameObject);
            foreach (var l in streams) if (l != null) l.enabled = false;
            return;
        }
        if (pawn == null) return;
        // The shield follows the pawn's own scale.
        float s = Mathf.Clamp(pawn.transform.lossyScale.y, 0.2f, 3f);

        var c = pawn.transform.position;
        for (int k = 0; k < streams.Count; k++)
        {
            // Three braids, each spinning at its own speed, radius and height.
            float phase = t * (2.2f + k * 0.35f) + k * 2.1f;
            float r = (0.75f + 0.12f * k) * s;
            for (int i = 0; i < StreamPoints; i++)
            {
                // f runs from 0 to 1 along the braid. Each point trails the head by up to 2.2
                // radians, so a braid covers about 126 degrees of the circle.
                float f = i / (StreamPoints - 1f);
                float ang = phase - f * 2.2f;
                // The sine term swings by ±0.175, and each braid sits 0.25 higher than the last.
                // Braid 0 spans -0.055..0.295 before the 0.05 floor; braid 2 spans 0.445..0.795,
                // all times s.
                float h = (0.12f + 0.35f * Mathf.Sin(t * 1.3f + k + f * 2f) * 0.5f + 0.25f * k) * s;
                pts[i] = c + new Vector3(Mathf.Cos(ang) * r, Mathf.Max(0.05f, h), Mathf.Sin(ang) * r);
            }
            streams[k].SetPositions(pts);
            Fx.SetLine(streams[k], k == 1 ? Fx.GaaraSandLight : Fx.GaaraSandMid, 0.85f * vis, 0.16f * s);
        }

        if (grains != null && fadeAt < 0f)
        {
            // Two or three grains per frame, each given a tangential velocity so they circle the
            // pawn.
            for (int n = Random.value < 0.5f ? 2 : 3, i = 0; i < n; i++)
            {
                float a = Random.value * Mathf.PI * 2f;
                float r = Random.Range(0.55f, 1.15f) * s;
                var d = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * r;
                var tg = new Vector3(-Mathf.Sin(a), 0f, Mathf.Cos(a));
                Fx.Emit(grains, c + d + Vector3.up * Random.Range(0.03f, 0.7f) * s,
                    tg * Random.Range(1.5f, 3f) * s + Vector3.up * Random.Range(0f, 0.6f),
                    Random.Range(0.02f, 0.05f) * s, Random.Range(0.35f, 0.7f), GaaraLook.Dust());
            }
        }
    }

    void OnDestroy()
    {
        // The entry is removed only if it still points at this instance, so a replacement shield
        // stays registered.
        if (pawn != null && Active.TryGetValue(pawn, out var f) && f == this) Active.Remove(pawn);
    }
}
