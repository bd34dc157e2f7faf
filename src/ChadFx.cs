/*
 * Spawns short-lived combat visuals. ChadCracksFx draws ground cracks, a dust burst, an expanding
 * ring and, for skull hits, a crater and a skull face drawn in lines. ChadArmFx builds plated
 * armour and glowing seams that follow a pawn's right forearm. ChadTossTrailFx traces a line
 * behind a moving pawn. Each component counts its own elapsed time in Update and destroys its
 * GameObject when done. The first two also hook Kill to RoundEvents.Started and Ended, and unhook
 * it in OnDestroy, so no effect outlives a round boundary.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

// Chad combat extras: ground cracks around impacts, the crimson arm-guard,
// and the trail behind a tossed pawn.

internal class ChadCracksFx : MonoBehaviour
{
    /// <summary>
    /// cracks and paths run in parallel: paths[i] holds the seven target points that cracks[i]
    /// grows toward, so both lists must be added to together.
    /// </summary>
    private readonly List<LineRenderer> cracks = new();
    private readonly List<Vector3[]> paths = new();
    /// <summary>
    /// Lines of the skull face; this list stays empty unless the impact is a skull hit.
    /// </summary>
    private readonly List<LineRenderer> mark = new();
    private Vector3 at;
    private float radius;
    private bool skull;
    private float life;
    private float t;
    private LineRenderer wave;
    private ParticleSystem dust;
    private Material crater;
    private Transform craterDisc;

    /// <summary>
    /// Must run once right after the component is added, because Update reads at, radius, life and
    /// the crack lists it fills. at is raised 0.04 so the lines sit just above the ground.
    /// </summary>
    public void Init(Vector3 at, float radius, bool skull, Vector3 fwd)
    {
        this.at = at + Vector3.up * 0.04f; this.radius = radius; this.skull = skull;
        // Skull impacts linger 6 s and plain ones 1.6 s. Update fades everything over the final
        // second, so a plain crack starts fading at t = 0.6.
        life = skull ? 6f : 1.6f;
        int wave = skull ? 12 : 9;
        for (int i = 0; i < wave; i++)
        {
            var line = OrihimeKit.Line(transform, "crack" + i, 7, false);
            cracks.Add(line);
            // Cracks are spread evenly around the circle, each jittered by up to 0.3 of its slot.
            // With 9 cracks, crack 2 sits between 1.7/9 and 2.3/9 of a full turn.
            float a = (i + UnityEngine.Random.Range(-0.3f, 0.3f)) / wave * Mathf.PI * 2f;
            var path = new Vector3[7];
            Vector3 dir = new Vector3(Mathf.Cos(a), 0, Mathf.Sin(a)), side = Vector3.Cross(Vector3.up, dir);
            // Point p lies p/6 of the radius outward, pushed sideways by up to 0.0375 radius;
            // point 0 stays exactly at the centre. For radius 2 the tip is 2 units out and at most
            // 0.075 off the straight line.
            for (int p = 0; p < 7; p++)
                path[p] = this.at + dir * radius * (p / 6f) + side *
                    (p == 0 ? 0 : UnityEngine.Random.Range(-0.25f, 0.25f) * radius * 0.15f);
            paths.Add(path);
        }
        this.wave = OrihimeKit.Line(transform, "wave", 48, true);
        dust = Fx.NewParticles(transform, "dust", 260, 0.2f);
        // 70 dust motes start on a ring at 0.3 radius and fly outward at 1.2 to 2.2 radii per
        // second with an upward kick of 0.5 to 2.
        for (int i = 0; i < 70; i++)
        {
            float a = UnityEngine.Random.Range(0f, Mathf.PI * 2f);
            Vector3 dir = new Vector3(Mathf.Cos(a), 0, Mathf.Sin(a));
            Fx.Emit(dust, this.at + dir * radius * 0.3f,
                dir * radius * UnityEngine.Random.Range(1.2f, 2.2f) + Vector3.up * UnityEngine.Random.Range(0.5f, 2f),
                UnityEngine.Random.Range(0.3f, 0.7f), UnityEngine.Random.Range(0.6f, 1.2f),
                new Color(0.55f, 0.5f, 0.45f, 0.5f));
        }
        if (skull) BuildSkull(fwd);
        // Kill ends the effect when a round starts or ends; OnDestroy removes both handlers.
        RoundEvents.Started += Kill; RoundEvents.Ended += Kill;
    }

    /// <summary>
    /// Lays a dark disc 1.3 radius wide under the impact, then draws a skull face flat on the
    /// ground, oriented along fwd, at a scale of 0.45 radius.
    /// </summary>
    private void BuildSkull(Vector3 fwd)
    {
        crater = Fx.Tinted(new Color(0.08f, 0.05f, 0.05f, 0.75f));
        craterDisc = Fx.Part(transform, PrimitiveType.Cylinder, at,
            new Vector3(radius * 1.3f, 0.01f, radius * 1.3f), Vector3.zero, crater).transform;
        Vector3 side = Vector3.Cross(Vector3.up, fwd).normalized;
        float r = radius * 0.45f;
        Vector3 c = at + Vector3.up * 0.03f;
        mark.Add(Loop(c + fwd * r * 0.15f, side, fwd, r * 0.9f, r, 28));
        mark.Add(Loop(c + fwd * r * 0.3f - side * r * 0.38f, side, fwd, r * 0.22f, r * 0.22f, 14));
        mark.Add(Loop(c + fwd * r * 0.3f + side * r * 0.38f, side, fwd, r * 0.22f, r * 0.22f, 14));
        var nose = OrihimeKit.Line(transform, "nose", 3, true);
        nose.SetPosition(0, c); nose.SetPosition(1, c - fwd * r * 0.2f - side * r * 0.1f);
        nose.SetPosition(2, c - fwd * r * 0.2f + side * r * 0.1f);
        mark.Add(nose);
        var teeth = OrihimeKit.Line(transform, "teeth", 9, false);
        // The teeth zigzag: nine points step across the mouth from -0.4r to +0.4r, alternating
        // between 0.5r and 0.62r behind the centre according to i % 2.
        for (int i = 0; i < 9; i++)
            teeth.SetPosition(i, c - fwd * r * (0.5f + i % 2 * 0.12f) + side * r * (-0.4f + i * 0.1f));
        mark.Add(teeth);
    }

    /// <summary>
    /// Builds a closed ellipse of n evenly spaced points in the plane spanned by right and fwd,
    /// with half-widths rx along right and rz along fwd.
    /// </summary>
    private LineRenderer Loop(Vector3 center, Vector3 right, Vector3 fwd, float rx, float rz, int n)
    {
        var line = OrihimeKit.Line(transform, "loop", n, true);
        for (int i = 0; i < n; i++)
        {
            float a = i / (float)n * Mathf.PI * 2f;
            line.SetPosition(i, center + right * Mathf.Cos(a) * rx + fwd * Mathf.Sin(a) * rz);
        }
        return line;
    }

    /// <summary>
    /// Unity's null check on this skips Destroy when a round event fires for a component that is
    /// already destroyed.
    /// </summary>
    private void Kill() { if (this != null) Destroy(gameObject); }

    private void Update()
    {
        t += Time.deltaTime;
        if (t >= life) { Destroy(gameObject); return; }
        // grow brings each crack from the centre to full length over the first 0.25 s; fade falls
        // from 1 to 0 over the last second of life.
        float grow = Mathf.Clamp01(t / 0.25f), fade = Mathf.Clamp01((life - t) / 1f);
        for (int i = 0; i < cracks.Count; i++)
        {
            var line = cracks[i]; var path = paths[i];
            for (int p = 0; p < path.Length; p++)
                line.SetPosition(p, Vector3.Lerp(at, path[p], grow));
            Fx.SetLine(line, skull ? Fx.ChadCrimson : new Color(0.25f, 0.2f, 0.18f), 0.9f * fade, 0.07f);
        }
        // The ring reaches the full radius at 0.5 s; its alpha falls as it grows, so it is
        // invisible once fully expanded.
        float w = Mathf.Clamp01(t / 0.5f);
        OrihimeKit.Ring(wave, at + Vector3.up * 0.3f, Vector3.right, Vector3.forward, radius * w);
        Fx.SetLine(wave, skull ? Fx.ChadCrimson : new Color(0.9f, 0.85f, 0.75f), 1f - w, 0.15f);
        foreach (var line in mark)
            Fx.SetLine(line, Fx.ChadCrimson, Mathf.Clamp01((t - 0.2f) * 3f) * fade, 0.09f);
        if (crater != null) Fx.SetColor(crater, new Color(0.08f, 0.05f, 0.05f, 0.75f * fade));
    }

    private void OnDestroy()
    {
        RoundEvents.Started -= Kill; RoundEvents.Ended -= Kill;
        // crater is set only for skull impacts, hence the null check before destroying it.
        if (crater != null) Destroy(crater);
    }
}

internal class ChadArmFx : MonoBehaviour
{
    /// <summary>
    /// Maps each pawn's netId to its live arm effect so a pawn never carries two at once. Entries
    /// are removed in OnDestroy.
    /// </summary>
    private static readonly Dictionary<uint, ChadArmFx> Active = new();

    private Pawn pawn;
    private uint id;
    private float until;
    private float t;

    public static void Begin(Pawn pawn, float seconds)
    {
        // A live effect for this pawn is extended rather than duplicated, and only ever
        // lengthened. For example, with until = 10, now = 8 and seconds = 1 the candidate is 9.3,
        // so until stays 10.
        if (Active.TryGetValue(pawn.netId, out var existing) && existing != null)
        {
            existing.until = Mathf.Max(existing.until, Time.time + seconds + 0.3f);
            return;
        }
        var obj = new GameObject("MOD_ChadArm").AddComponent<ChadArmFx>();
        // The extra 0.3 s matches the fade window in Update, so the full requested time plays at
        // full opacity before fading.
        obj.pawn = pawn; obj.id = pawn.netId; obj.until = Time.time + seconds + 0.3f;
        obj.armor = Fx.Tinted(Fx.ChadArmor);
        obj.plates = new GameObject("plates").transform;
        obj.plates.SetParent(obj.transform, false);
        // Three forearm plates stack along local z at 0.1, 0.23 and 0.36, each slightly narrower
        // and rolled a further 8 degrees. Later parts add a larger plate at 0.5 and a slanted fin.
        for (int i = 0; i < 3; i++)
            Fx.Part(obj.plates, PrimitiveType.Cube, new Vector3(0, 0, 0.1f + i * 0.13f),
                new Vector3(0.17f - i * 0.01f, 0.15f, 0.12f), new Vector3(0, 0, 8f * i), obj.armor);
        Fx.Part(obj.plates, PrimitiveType.Cube, new Vector3(0, 0, 0.5f),
            new Vector3(0.36f, 0.32f, 0.08f), Vector3.zero, obj.armor);
        Fx.Part(obj.plates, PrimitiveType.Cube, new Vector3(0.12f, 0.08f, 0.3f),
            new Vector3(0.06f, 0.3f, 0.24f), new Vector3(0, 0, -20), obj.armor);
        for (int i = 0; i < 3; i++)
        {
            var seam = OrihimeKit.Line(obj.plates, "seam" + i, 2, false);
            // Seam points are local to plates, so the seams move, turn and scale with the armour.
            seam.useWorldSpace = false;
            seam.SetPosition(0, new Vector3(-0.1f + i * 0.1f, 0.09f, 0.05f));
            seam.SetPosition(1, new Vector3(-0.1f + i * 0.1f, 0.12f, 0.52f));
            obj.seams.Add(seam);
        }
        Active[obj.id] = obj;
        RoundEvents.Started += obj.Kill; RoundEvents.Ended += obj.Kill;
    }

    public static void End(uint id)
    {
        // Shortens the remaining time to at most 0.3 s, which is exactly the fade-out. It never
        // extends the effect.
        if (Active.TryGetValue(id, out var e) && e != null) e.until = Mathf.Min(e.until, Time.time + 0.3f);
    }

    private readonly List<LineRenderer> seams = new();
    private Transform plates;
    private Material armor;
    private void Kill() { if (this != null) Destroy(gameObject); }

    private void Update()
    {
        t += Time.deltaTime;
        // A missing or dead pawn, or a passed deadline, removes the effect at once with no fade.
        if (pawn == null || pawn.IsDead || Time.time >= until) { Destroy(gameObject); return; }
        bool firstPerson = pawn.isLocalPlayer && Bones.InFirstPerson(pawn);
        Vector3 hand = Bones.Hand(pawn, false);
        Vector3 elbow = Bones.Position(pawn, HumanBodyBones.RightLowerArm);
        Vector3 fwd = hand - elbow;
        // The local player in first person, or a forearm shorter than 0.1 (squared length below
        // 0.01), uses a fixed anchor near the right shoulder that points along the pawn's facing.
        if (firstPerson || fwd.sqrMagnitude < 0.01f)
        {
            Vector3 look = pawn.transform.forward;
            elbow = pawn.transform.position + Vector3.up * 1.15f + pawn.transform.right * 0.32f + look * 0.25f;
            fwd = look * 0.45f;
        }
        plates.position = elbow;
        plates.rotation = Quaternion.LookRotation(fwd.normalized, Vector3.up);
        // Armour length follows the forearm length relative to 0.5, clamped to 0.7–1.4, and pops
        // in over 0.2 s. A 0.3 forearm gives 0.6, clamped to 0.7; the 0.45 fallback gives 0.9.
        plates.localScale = Vector3.one * Mathf.Clamp(fwd.magnitude / 0.5f, 0.7f, 1.4f) * Mathf.Clamp01(t / 0.2f);
        float fade = Mathf.Clamp01((until - Time.time) / 0.3f);
        // The armour is drawn at 60% opacity in first person, then scaled by the final 0.3 s fade.
        Fx.SetColor(armor, new Color(Fx.ChadArmor.r, Fx.ChadArmor.g, Fx.ChadArmor.b, (firstPerson ? 0.6f : 1f) * fade));
        // The seam glow pulses between 0.3 and 0.9 at 6 radians per second.
        float pulse = 0.6f + Mathf.Sin(t * 6f) * 0.3f;
        foreach (var seam in seams)
            Fx.SetLine(seam, Fx.ChadCrimson, pulse * fade, 0.025f);
    }

    private void OnDestroy()
    {
        RoundEvents.Started -= Kill; RoundEvents.Ended -= Kill;
        // The entry is removed only if it still points to this instance, so a newer effect
        // registered under the same id stays in place.
        if (Active.TryGetValue(id, out var e) && e == this) Active.Remove(id);
        if (armor != null) Destroy(armor);
    }
}

internal class ChadTossTrailFx : MonoBehaviour
{
    private readonly List<Vector3> points = new();
    private Pawn target;
    private float life;
    private float t;
    private LineRenderer trail;

    public void Init(Pawn target, float time)
    {
        // time is how long the trail records points; the extra 0.6 s lets the trail fade after
        // recording stops.
        this.target = target; life = time + 0.6f;
        trail = OrihimeKit.Line(transform, "trail", 2, false);
    }

    private void Update()
    {
        t += Time.deltaTime;
        if (target == null || t >= life) { Destroy(gameObject); return; }
        // One point per frame, one unit above the target's position, is added only during the
        // recording phase.
        if (t < life - 0.6f)
            points.Add(target.transform.position + Vector3.up);
        // Only the latest 30 samples are kept, and nothing is drawn until there are two points to
        // form a segment.
        if (points.Count > 30) points.RemoveAt(0);
        if (points.Count < 2) return;
        trail.positionCount = points.Count;
        trail.SetPositions(points.ToArray());
        // Alpha stays at 0.5 until the last 0.6 s, then falls linearly to zero.
        Fx.SetLine(trail, Color.white, 0.5f * Mathf.Clamp01((life - t) / 0.6f), 0.12f);
    }
}
