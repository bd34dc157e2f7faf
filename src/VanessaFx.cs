/*
 * Holds a three-colour palette and three line effects derived from NoelleFxBase. Each Init stores
 * its inputs, sets the inherited life, builds line renderers with NoelleKit.Line and calls Hook
 * last. Each Tick, using the inherited t, redraws every line each frame. Threads fans out lines
 * clipped by Combat.FreeDistance, grows them in 0.1 s, then sags and fades them. Bind wraps
 * shrinking loops around an NPC's current bounds and ends itself when the NPC is gone. Pull draws
 * a sagging thread to a moving head with a spiral at the destination.
 */
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

/// <summary>Vanessa palette: pink threads, white glints, crimson fate.</summary>
internal static class VanessaColors
{
    public static readonly Color Thread = new Color(1f, 0.55f, 0.75f, 1f);
    public static readonly Color Glint = new Color(1f, 0.92f, 0.96f, 1f);
    public static readonly Color Fate = new Color(0.95f, 0.08f, 0.18f, 1f);
}

/// <summary>
/// Destiny Threads: slender lines of fate fan out on a shared trajectory and stop where the
/// world stops them — a visible forecast of the pierce.
/// </summary>
internal class VanessaThreadsFx : NoelleFxBase
{
    private Vector3 start;
    private readonly List<Vector3> dirs = new();
    private readonly List<float> reach = new();
    private readonly List<LineRenderer> threads = new();
    private ParticleSystem glints;

    public void Init(Vector3 start, Vector3 dir, int count, float spread, float range, Transform casterRoot)
    {
        this.start = start;
        life = 0.6f;
        dir = dir.sqrMagnitude > 0.0001f ? dir.normalized : Vector3.forward;
        // across is world up with its component along dir removed; rotating dir about it fans the
        // threads sideways. A vertical dir makes it zero, so world up is used instead.
        Vector3 across = Vector3.Cross(dir, Vector3.Cross(Vector3.up, dir)).normalized;
        if (across.sqrMagnitude < 0.01f) across = Vector3.up;
        for (int i = 0; i < count; i++)
        {
            // Angles run evenly from −spread/2 to +spread/2; e.g. count 3 with spread 20 gives
            // −10, 0 and 10 degrees, and count 1 aims straight.
            float turn = count == 1 ? 0f : Mathf.Lerp(-spread * 0.5f, spread * 0.5f, i / (float)(count - 1));
            Vector3 d = Quaternion.AngleAxis(turn, across) * dir;
            dirs.Add(d);
            // The query range is at least 1 and the stored reach is at least 0.5, so no thread
            // collapses to nothing.
            reach.Add(Mathf.Max(0.5f, Combat.FreeDistance(start, d, Mathf.Max(1f, range), 0.05f, casterRoot)));
            threads.Add(NoelleKit.Line(transform, "thread" + i, 12, false, true));
        }
        glints = Fx.NewParticles(transform, "glints", 80, 0f);
        Hook();
    }

    protected override void Tick(float k)
    {
        // grow finishes at 0.1 s; settle runs from 0.2 s to 0.6 s.
        float grow = Mathf.Clamp01(t / 0.1f);
        float settle = Mathf.Clamp01((t - 0.2f) / 0.4f);
        for (int i = 0; i < threads.Count; i++)
        {
            var line = threads[i];
            Vector3 d = dirs[i];
            for (int s = line.positionCount, j = 0; j < s; j++)
            {
                float f = j / (float)(s - 1);
                // Each thread sags in a sine curve up to 0.5 below its midpoint as settle rises,
                // while its ends stay put.
                Vector3 p = start + d * (reach[i] * f * grow) + Vector3.down * (Mathf.Sin(f * Mathf.PI) * settle * 0.5f);
                line.SetPosition(j, p);
            }
            // Threads switch from Glint to Thread colour once settling starts, and the third
            // argument falls to 0 at 0.6 s.
            Fx.SetLine(line, settle > 0f ? VanessaColors.Thread : VanessaColors.Glint, 0.9f * (1f - settle), 0.025f);
            // Glints appear only in the first 0.25 s, on roughly half the threads each frame.
            if (glints != null && t < 0.25f && UnityEngine.Random.value < 0.5f)
                Fx.Emit(glints, start + d * reach[i] * UnityEngine.Random.value * grow, UnityEngine.Random.insideUnitSphere * 0.3f,
                    UnityEngine.Random.Range(0.04f, 0.08f), 0.3f, VanessaColors.Glint);
        }
    }
}

/// <summary>
/// Thread Bind: a cocoon of six tilted loops around the criminal, tightening over the first
/// half second, with three threads reaching back to the caster. Dies with them.
/// </summary>
internal class VanessaBindFx : NoelleFxBase
{
    private NpcBehaviour npc;
    private Vector3 from;
    private float size;
    private readonly List<LineRenderer> loops = new();
    private readonly List<Vector3> axes = new();
    private readonly List<LineRenderer> lines = new();

    public void Init(NpcBehaviour npc, Vector3 from, float seconds)
    {
        this.npc = npc;
        this.from = from;
        // Lifetime is held between 0.3 and 60 s whatever duration is passed.
        life = Mathf.Clamp(seconds, 0.3f, 60f);
        Bounds bounds = Transmute.BoundsOf(npc.gameObject);
        // Size is 60% of the larger horizontal extent, clamped to 0.4–3; e.g. 2 m wide gives 1.2.
        size = Mathf.Clamp(Mathf.Max(bounds.size.x, bounds.size.z) * 0.6f, 0.4f, 3f);
        for (int i = 0; i < 6; i++)
        {
            loops.Add(NoelleKit.Line(transform, "loop" + i, 28, true, true));
            // Each loop axis tilts up to 35° off vertical with any yaw, so the six loops cross at
            // random.
            axes.Add(Quaternion.Euler(UnityEngine.Random.Range(-35f, 35f), UnityEngine.Random.Range(0f, 360f), UnityEngine.Random.Range(-35f, 35f)) * Vector3.up);
        }
        for (int i = 0; i < 3; i++) lines.Add(NoelleKit.Line(transform, "line" + i, 2, false, true));
        Hook();
    }

    protected override void Tick(float k)
    {
        // Calls Kill as soon as the NPC is destroyed or marked killed.
        if (npc == null || npc.IsKilled) { Kill(); return; }
        float fade = Mathf.Clamp01((life - t) / 0.4f);
        float tighten = Mathf.Clamp01(t / 0.5f);
        // Bounds are re-read each frame, so the cocoon follows the NPC as it moves.
        Bounds air = Transmute.BoundsOf(npc.gameObject);
        Vector3 center = air.center;
        for (int i = 0; i < loops.Count; i++)
        {
            // The six loops spread over the middle 80% of the height, from −0.4 to +0.4 of it.
            float offset = ((float)i / (loops.Count - 1) - 0.5f) * air.size.y * 0.8f;
            NoelleKit.Axes(axes[i], out Vector3 axis, out Vector3 across);
            // The radius shrinks from 1.8 × size to size over the first 0.5 s.
            float radius = size * Mathf.Lerp(1.8f, 1f, tighten);
            NoelleKit.Circle(loops[i], center + Vector3.up * offset, radius, axis, across, t * 0.5f + i, 0f, 0);
            Fx.SetLine(loops[i], VanessaColors.Thread, 0.85f * tighten * fade, 0.03f);
        }
        // Three glinting threads flicker from the caster into the cocoon and fade out.
        float pole = Mathf.Clamp01(1f - (t - 0.4f) / 0.3f);
        for (int i = 0; i < lines.Count; i++)
        {
            lines[i].SetPosition(0, from);
            // A new random endpoint each frame makes the threads flicker inside the cocoon.
            lines[i].SetPosition(1, center + UnityEngine.Random.insideUnitSphere * size * 0.4f);
            Fx.SetLine(lines[i], VanessaColors.Glint, 0.8f * pole, 0.02f);
        }
    }
}

/// <summary>The world twitches through a thread anchored at Vanessa and pulls to the mark.</summary>
internal class VanessaPullFx : NoelleFxBase
{
    private Vector3 from, was, to;
    private LineRenderer thread;
    private LineRenderer swirl;

    public void Init(Vector3 from, Vector3 was, Vector3 to)
    {
        this.from = from;
        // Both points are lifted one unit, matching the poof placed at the same height.
        this.was = was + Vector3.up;
        this.to = to + Vector3.up;
        life = 0.8f;
        thread = NoelleKit.Line(transform, "thread", 16, false, true);
        swirl = NoelleKit.Line(transform, "swirl", 30, false, true);
        Fx.GamePoof(was + Vector3.up, 0.5f);
        Hook();
    }

    protected override void Tick(float k)
    {
        // The head travels from the old spot to the new one in 0.35 s.
        float pull = Mathf.Clamp01(t / 0.35f);
        Vector3 head = Vector3.Lerp(was, to, pull);
        for (int s = thread.positionCount, i = 0; i < s; i++)
        {
            float f = i / (float)(s - 1);
            // The thread sags up to 0.3 at its middle, scaled by pull, so it starts straight.
            thread.SetPosition(i, Vector3.Lerp(from, head, f) + Vector3.down * Mathf.Sin(f * Mathf.PI) * 0.3f * pull);
        }
        // The thread fades out between 0.35 s and 0.65 s.
        Fx.SetLine(thread, VanessaColors.Thread, 0.9f * (1f - Mathf.Clamp01((t - 0.35f) / 0.3f)), 0.03f);
        for (int s = swirl.positionCount, i = 0; i < s; i++)
        {
            float f = i / (float)(s - 1);
            // Two full turns over 1.6 of height at radius 0.55, spinning 12 radians per second.
            float ang = f * Mathf.PI * 4f + t * 12f;
            swirl.SetPosition(i, to + Vector3.up * (f - 0.5f) * 1.6f + new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang)) * 0.55f);
        }
        // The swirl fades in between 0.3 s and 0.4 s, once the head has nearly arrived.
        Fx.SetLine(swirl, VanessaColors.Glint, 0.7f * Mathf.Clamp01((t - 0.3f) / 0.1f) * (1f - k), 0.025f);
    }
}
