/*
 * Builds short-lived effects on the LawKitAnim base. Each Init places the object, sets its length
 * through Begin and creates lines, parts or particles. Tick then reshapes and recolours them from
 * the elapsed t or from the value k it is handed. Tick relies on what Init created, so Init must
 * run first.
 */
using HarmonyLib;
using Mirror;
using UnityEngine;

namespace JujutsuWand;

internal class BrookSweepFx : LawKitAnim
{
    private static readonly Color Ice = new Color(0.6f, 0.9f, 1f);
    private LineRenderer arc, glow;
    private ParticleSystem frost;
    private Vector3 flat;
    private float reach, half;

    public void Init(Vector3 center, Vector3 flat, float reach, float half)
    {
        Begin(0.45f);
        transform.position = center;
        // A near-zero direction falls back to world forward. half is clamped to 5..90 degrees, so
        // the fan spans 10 to 180 degrees.
        this.flat = flat.sqrMagnitude > 0.0001f ? flat.normalized : Vector3.forward;
        this.reach = Mathf.Max(1f, reach);
        this.half = Mathf.Clamp(half, 5f, 90f);
        // glow and arc get the same point count because Tick writes both at every index of the
        // arc.
        glow  = Line("glow", Fx.SoftLine, 16);
        arc   = Line("arc", Fx.LineMaterial, 16);
        frost = Fx.NewParticles(transform, "frost", 80, 0.2f);
    }

    protected override void Tick(float k)
    {
        // The far end of the arc sweeps from -half to +half as g rises. g reaches 1 once k passes
        // about 0.45 (1 / 2.2); after that the arc stays whole while its alpha, 1 - k, keeps
        // falling.
        float g = Mathf.Clamp01(k * 2.2f);
        float a0 = -half, a1 = Mathf.Lerp(-half, half, g);
        int n = arc.positionCount;
        for (int i = 0; i < n; i++)
        {
            float a = Mathf.Lerp(a0, a1, (float)i / (n - 1));
            Vector3 d = Quaternion.AngleAxis(a, Vector3.up) * flat;
            // Points sit at 85% of reach and slope from 0.3 above the centre at the first point to
            // 0.3 below at the last.
            Vector3 p = transform.position + d * reach * 0.85f + Vector3.up * Mathf.Lerp(0.3f, -0.3f, (float)i / (n - 1));
            arc.SetPosition(i, p);
            glow.SetPosition(i, p);
            // Frost is emitted only at the moving tip, and only while the arc is still growing.
            if (i == n - 1 && frost != null && g < 1f)
                for (int j = 0; j < 3; j++)
                    Fx.Emit(frost, p, Random.onUnitSphere * 1.5f, 0.08f, 0.6f, Color.Lerp(Ice, Color.white, Random.value));
        }
        Fx.SetLine(arc, Color.white, 1f - k, 0.05f);
        Fx.SetLine(glow, Ice, (1f - k) * 0.8f, 0.4f);
    }
}

/// <summary>
/// Raises nine tilted ice cubes in a ring of radius 0.55 around a point, holds them, then hides
/// them all at once with a burst of sparks.
/// </summary>
internal class BrookFrostFx : LawKitAnim
{
    private static readonly Color Ice = new Color(0.65f, 0.9f, 1f, 0.55f);
    private readonly System.Collections.Generic.List<Transform> shards = new System.Collections.Generic.List<Transform>();
    private Material mat;
    private float hold;
    private bool broke;

    public void Init(Vector3 at, float seconds)
    {
        hold = Mathf.Max(0.3f, seconds);
        // hold is at least 0.3 seconds, and Begin is given 0.3 seconds beyond it, leaving time
        // after the break.
        Begin(hold + 0.3f);
        transform.position = at;
        mat = Mat(Ice);
        for (int i = 0; i < 9; i++)
        {
            float a = i / 9f * Mathf.PI * 2f;
            Vector3 p = new Vector3(Mathf.Cos(a) * 0.55f, Random.Range(0.2f, 1.6f), Mathf.Sin(a) * 0.55f);
            shards.Add(Part(PrimitiveType.Cube, p, new Vector3(0.15f, Random.Range(0.4f, 0.8f), 0.15f),
                new Vector3(Random.Range(-25f, 25f), Random.Range(0f, 360f), Random.Range(-25f, 25f)), mat).transform);
        }
    }

    protected override void Tick(float k)
    {
        float a = Mathf.Clamp01(t / 0.2f);
        // broke makes the shatter happen once, on the first tick at or after hold; before that the
        // ice fades in over 0.2 seconds.
        if (t >= hold && !broke)
        {
            broke = true;
            LawKitFx.Sparks(transform.position + Vector3.up, Ice, 24, 4f, 0.1f, 0.6f, 1f);
            foreach (Transform s in shards)
                if (s != null) s.gameObject.SetActive(false);
        }
        Fx.SetColor(mat, new Color(Ice.r, Ice.g, Ice.b, Ice.a * Mathf.Clamp01(a)));
    }
}

/// <summary>
/// Flies a pale orb from start to end with a trailing tail, then fades both out.
/// </summary>
internal class BrookSoulFx : LawKitAnim
{
    private static readonly Color Pale = new Color(0.85f, 0.95f, 1f);
    private Transform orb;
    private Material orbMat;
    private LineRenderer tail;
    private readonly Vector3[] trail = new Vector3[12];
    private Vector3 a, b;
    private float travel;

    public void Init(Vector3 start, Vector3 end, float seconds)
    {
        travel = Mathf.Max(0.3f, seconds);
        Begin(travel + 0.6f);
        a = start; b = end;
        transform.position = a;
        orbMat = Mat(new Color(Pale.r, Pale.g, Pale.b, 0.55f));
        orb = Part(PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.45f, Vector3.zero, orbMat).transform;
        tail = Line("tail", Fx.SoftLine, trail.Length);
        // Every trail point starts at the start position, so the tail begins collapsed on the orb.
        for (int i = 0; i < trail.Length; i++) trail[i] = a;
    }

    protected override void Tick(float k)
    {
        float f = Mathf.Clamp01(t / travel);
        Vector3 p = Vector3.Lerp(a, b, f) + new Vector3(0f, Mathf.Sin(t * 5f) * 0.15f, 0f);
        orb.position = p;
        orb.localScale = Vector3.one * (0.4f + Mathf.Sin(t * 8f) * 0.05f);
        // Runs from the tail end toward the head, so each point eases 35% toward its neighbour's
        // previous-frame value before that neighbour is overwritten.
        for (int i = trail.Length - 1; i > 0; i--) trail[i] = Vector3.Lerp(trail[i], trail[i - 1], 0.35f);
        trail[0] = p;
        for (int i = 0; i < trail.Length; i++)
            tail.SetPosition(i, trail[i] + Vector3.right * Mathf.Sin(t * 6f + i) * 0.04f * i);
        // al stays 1 until t passes travel, then falls to 0 over 0.6 seconds, the extra time given
        // to Begin.
        float al = t > travel ? 1f - Mathf.Clamp01((t - travel) / 0.6f) : 1f;
        Fx.SetColor(orbMat, new Color(Pale.r, Pale.g, Pale.b, 0.55f * al));
        Fx.SetLine(tail, Pale, 0.5f * al, 0.25f);
        // Set after Fx.SetLine, so it is the last value written to the tail's end width each tick.
        tail.endWidth = 0f;
    }
}

// Notes circling upward around a head.
internal class BrookNotesFx : LawKitAnim
{
    private static readonly Color[] Colors =
    {
        new Color(1f, 0.85f, 0.4f), new Color(0.6f, 0.85f, 1f), new Color(0.9f, 0.6f, 1f)
    };
    private readonly System.Collections.Generic.List<Transform> notes = new System.Collections.Generic.List<Transform>();
    private readonly System.Collections.Generic.List<float> phase = new System.Collections.Generic.List<float>();
    private readonly System.Collections.Generic.List<Material> noteMats = new System.Collections.Generic.List<Material>();
    private Transform follow;
    private Vector3 at;
    private float scale;

    public void Init(Transform follow, Vector3 at, float seconds, float scale)
    {
        Begin(Mathf.Max(0.5f, seconds));
        this.follow = follow; this.at = at; this.scale = scale;
        transform.position = follow != null ? follow.position : at;
        // Six notes at scale 1 and three at scale 0.5 after rounding. Phases are spread evenly so
        // the notes start apart.
        int count = Mathf.RoundToInt(6 * scale);
        for (int i = 0; i < count; i++)
        {
            Material m = Mat(Colors[i % Colors.Length]);
            noteMats.Add(m);
            var root = new GameObject("note").transform;
            root.SetParent(transform, false);
            Part(PrimitiveType.Sphere, new Vector3(0f, 0f, 0f), new Vector3(0.16f, 0.12f, 0.06f), new Vector3(0f, 0f, 20f), m, root);
            Part(PrimitiveType.Cube, new Vector3(0.07f, 0.17f, 0f), new Vector3(0.025f, 0.34f, 0.025f), Vector3.zero, m, root);
            Part(PrimitiveType.Cube, new Vector3(0.12f, 0.3f, 0f), new Vector3(0.1f, 0.025f, 0.025f), new Vector3(0f, 0f, -30f), m, root);
            root.localScale = Vector3.one * (1f + scale * 0.3f);
            notes.Add(root);
            phase.Add((float)i / count);
        }
    }

    protected override void Tick(float k)
    {
        if (follow != null) transform.position = follow.position;
        Camera cam = Camera.main;
        // Fades in over the first 0.3 seconds of t and out over the last 0.6 before life.
        float alpha = Mathf.Clamp01((life - t) / 0.6f) * Mathf.Clamp01(t / 0.3f);
        for (int i = 0; i < notes.Count; i++)
        {
            // u repeats every 4 seconds, lifting a note from 0.6 to 2.4. The sin(u * pi) alpha is
            // 0 at both ends, which hides the jump back to the bottom.
            float u = (phase[i] + t * 0.25f) % 1f;
            float ang = (phase[i] + t * 0.3f) * Mathf.PI * 2f;
            float r = 0.9f * scale;
            notes[i].localPosition = new Vector3(Mathf.Cos(ang) * r, 0.6f + u * 1.8f, Mathf.Sin(ang) * r);
            if (cam != null) notes[i].rotation = Quaternion.LookRotation(notes[i].position - cam.transform.position);
            Color c = Colors[i % Colors.Length];
            Fx.SetColor(noteMats[i], new Color(c.r, c.g, c.b, alpha * Mathf.Sin(u * Mathf.PI)));
        }
    }
}

/// <summary>
/// Floats three Z strokes above an NPC and follows it, removing itself if the NPC is killed.
/// </summary>
internal class BrookSleepFx : LawKitAnim
{
    private static readonly Color Dream = new Color(0.8f, 0.75f, 1f);
    private readonly System.Collections.Generic.List<LineRenderer> zs = new System.Collections.Generic.List<LineRenderer>();
    private YAPYAP.NpcBehaviour npc;

    public void Init(uint npcId, Vector3 at, float seconds)
    {
        Begin(Mathf.Max(0.5f, seconds));
        npc = LawKit.Npc(npcId);
        transform.position = at;
        for (int i = 0; i < 3; i++) zs.Add(Line("z" + i, Fx.LineMaterial, 4));
    }

    protected override void Tick(float k)
    {
        // With no NPC found, the effect stays at the given point.
        if (npc != null && !npc.IsKilled) transform.position = npc.transform.position;
        else if (npc != null && npc.IsKilled) { Destroy(gameObject); return; }
        Camera cam = Camera.main;
        Vector3 rt = cam != null ? cam.transform.right : Vector3.right;
        for (int i = 0; i < zs.Count; i++)
        {
            // Each Z rises from 1.8 to 3.0 above the base and grows from 0.12 to 0.30, repeating
            // about every 2.2 seconds. The three Zs are a third of a cycle apart.
            float u = (t * 0.45f + i / 3f) % 1f;
            float size = 0.12f + u * 0.18f;
            Vector3 c = transform.position + Vector3.up * (1.8f + u * 1.2f) + rt * (0.3f + Mathf.Sin(u * 6f) * 0.15f);
            var l = zs[i];
            // Top-left, top-right, bottom-left, bottom-right along the camera's right axis traces
            // a Z facing the viewer.
            l.SetPosition(0, c + (-rt + Vector3.up) * size);
            l.SetPosition(1, c + ( rt + Vector3.up) * size);
            l.SetPosition(2, c + (-rt - Vector3.up) * size);
            l.SetPosition(3, c + ( rt - Vector3.up) * size);
            Fx.SetLine(l, Dream, Mathf.Sin(u * Mathf.PI) * Mathf.Clamp01((life - t) / 0.5f), 0.035f);
        }
    }
}
