/*
 * Spawns one trail object per pawn through Begin, which registers it in a static map so that a
 * second dash on the same pawn only extends the end time instead of stacking trails. Each frame,
 * Update estimates the pawn's velocity from its position change and smooths it. It then emits
 * streaks, dust and, outside first person, afterimages behind the horizontal motion. The object
 * destroys itself when the pawn is gone, dead or past its end time, and OnDestroy drops the map
 * entry only if it still points at this instance.
 */
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

/// <summary>
/// Dash trail: wind streaks and dust puffs behind the pawn while the dash lasts.
/// In third person afterimages are left behind as well.
/// </summary>
internal class YutaDashFx : MonoBehaviour
{
    /// <summary>
    /// Keyed by pawn. A destroyed component compares equal to null through Unity's overload, which
    /// is why Begin checks live != null before reusing an entry.
    /// </summary>
    private static readonly Dictionary<Pawn, YutaDashFx> Active = new Dictionary<Pawn, YutaDashFx>();

    private Pawn pawn;
    private float until;
    private Vector3 last;
    /// <summary>
    /// Smoothed velocity. It starts at zero, so the trail builds up over the first frames instead
    /// of appearing at full strength.
    /// </summary>
    private Vector3 vel;
    /// <summary>
    /// Zero by default, so the first afterimage fires on the first third-person frame that is fast
    /// enough.
    /// </summary>
    private float nextImage;
    private ParticleSystem streaks;
    private ParticleSystem dust;

    public static void Begin(Pawn pawn, float duration)
    {
        if (Active.TryGetValue(pawn, out YutaDashFx live) && live != null)
        {
            // Max keeps the later end time, so a short dash started partway through a longer one
            // does not cut it short.
            live.until = Mathf.Max(live.until, Time.time + duration);
            return;
        }

        var go = new GameObject("MOD_YutaDash");
        var fx = go.AddComponent<YutaDashFx>();
        fx.pawn = pawn;
        fx.until = Time.time + duration;
        fx.last = pawn.transform.position;
        fx.streaks = Fx.NewParticles(fx.transform, "streaks", 300, 0f);
        ParticleSystemRenderer psr = fx.streaks.GetComponent<ParticleSystemRenderer>();
        if (psr != null)
        {
            psr.renderMode = ParticleSystemRenderMode.Stretch;
            psr.velocityScale = 0.12f;
            psr.lengthScale = 1f;
            psr.sharedMaterial = Fx.SoftLine;
        }
        fx.dust = Fx.NewParticles(fx.transform, "dust", 120, -0.05f);
        Active[pawn] = fx;
        Fx.Sparkle(pawn.transform.position + Vector3.up, Fx.YutaDashTrail, 0.8f);
    }

    private void Update()
    {
        float dt = Time.deltaTime;
        if (pawn == null || pawn.IsDead || Time.time >= until)
        {
            Destroy(gameObject);
            return;
        }

        Vector3 pos = pawn.transform.position;
        // The 0.0001 floor keeps a zero-length frame from dividing by zero.
        Vector3 v = (pos - last) / Mathf.Max(dt, 0.0001f);
        last = pos;
        // Server corrections teleport the pawn; don't treat a correction as a dash.
        if (v.sqrMagnitude > 900f)
        {
            v = Vector3.zero;
        }
        // Frame-rate-independent exponential smoothing: at 60 fps the blend factor is 1 -
        // e^(-8/60), about 0.125 per frame.
        vel = Vector3.Lerp(vel, v, 1f - Mathf.Exp(-dt * 8f));

        Vector3 horizontal = vel;
        horizontal.y = 0f;
        float speed = horizontal.magnitude;
        // Below 3.5 units per second of horizontal speed nothing is emitted, but the object stays
        // alive until its end time.
        if (speed < 3.5f)
        {
            return;
        }
        Vector3 back = -(horizontal / speed);
        // Ground-plane perpendicular to the direction of travel, used to spread particles
        // sideways.
        Vector3 side = Vector3.Cross(Vector3.up, -back);
        float scale = Mathf.Clamp(pawn.transform.localScale.y, 0.2f, 3f);
        bool fp = Bones.InFirstPerson(pawn);

        // Streak bursts at a steady rate while moving.
        int puffs = Random.value < dt * 40f ? 2 : 0;
        for (int i = 0; i < puffs; i++)
        {
            // In first person, streaks sit lower and only 0.6–0.9 units to either side, leaving
            // the centre empty. In third person they fill a band ±0.45 wide.
            float height = fp ? Random.Range(0.1f, 1.0f) : Random.Range(0.2f, 1.8f);
            float offset = fp ? (Random.value < 0.5f ? -1f : 1f) * Random.Range(0.6f, 0.9f)
                : Random.Range(-0.45f, 0.45f);
            Vector3 at = pos + Vector3.up * height * scale + side * offset * scale + back * 0.3f;
            Fx.Emit(streaks, at, back * Random.Range(5f, 9f),
                Random.Range(0.03f, 0.06f) * scale, Random.Range(0.18f, 0.3f),
                new Color(0.9f, 0.88f, 1f, 0.55f));
        }

        if (Random.value < dt * 12f)
        {
            Fx.Emit(dust, pos + side * Random.Range(-0.3f, 0.3f) + Vector3.up * 0.05f,
                back * Random.Range(0.5f, 1.5f) + Vector3.up * Random.Range(0.2f, 0.6f),
                Random.Range(0.15f, 0.35f) * scale, Random.Range(0.4f, 0.7f),
                new Color(0.75f, 0.74f, 0.8f, 0.4f));
        }

        // Third person only, with at most one afterimage every 0.3 s.
        if (!fp && Time.time >= nextImage)
        {
            nextImage = Time.time + 0.3f;
            Fx.Afterimage(pawn.transform, pos, Fx.YutaDashTrail, 0.28f, 0.32f, back * 0.1f);
        }
    }

    private void OnDestroy()
    {
        // Removes the entry only when it is this instance, so teardown never unregisters a
        // different trail object mapped to the same pawn.
        if (pawn != null && Active.TryGetValue(pawn, out YutaDashFx self) && self == this)
        {
            Active.Remove(pawn);
        }
    }
}
