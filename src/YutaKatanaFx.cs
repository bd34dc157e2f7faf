/*
 * Builds a slash effect once in Init. It precomputes a 24-point arc from the caster past the
 * target, creates three tapered line renderers over it and bursts wisps. It also adds a flash
 * light and, when a caster is given, two afterimages and a katana model in the caster's hand.
 * LateUpdate advances the clock t and calls Step, which reveals the arc over the first 0.08 s,
 * fades the lines between 0.1 and 0.6 s and dims the light by 0.35 s. Meanwhile PlaceBlade keeps
 * the katana on the hand and shrinks it from 0.75 s. The object destroys itself at Life, and
 * OnDestroy frees the materials it created.
 */
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

/// <summary>
/// Katana slash: a cursed-energy arc drawn from the caster past the target, with wisps and a flash.
/// A katana is held in the caster's hand and fades out at the end of the slash.
/// </summary>
internal class YutaKatanaFx : MonoBehaviour
{
    private const float Life = 1.1f;
    private const int Points = 24;
    /// <summary>
    /// World-space arc points, fixed after Init. shown is the per-frame copy handed to the line
    /// renderers.
    /// </summary>
    private readonly Vector3[] arc = new Vector3[Points];
    private readonly Vector3[] shown = new Vector3[Points];
    private Pawn pawn;
    /// <summary>
    /// Materials created by this effect and destroyed in OnDestroy. The shared line materials are
    /// not added here.
    /// </summary>
    private readonly List<Material> mats = new List<Material>();
    private Vector3 from;
    private Vector3 to;
    private Vector3 dir;
    private float t;
    private Transform blade;
    private LineRenderer glow;
    private LineRenderer core;
    private LineRenderer shadow;
    private ParticleSystem wisps;
    private Light flash;

    public void Init(Pawn pawn, Vector3 from, Vector3 to, bool hit)
    {
        this.pawn = pawn;
        this.from = from;
        this.to = to;
        dir = DomainHelpers.Flat(to - from);
        float scale = pawn != null ? Mathf.Clamp(pawn.transform.localScale.y, 0.2f, 3f) : 1f;
        Vector3 side = Vector3.Cross(Vector3.up, dir);
        // The random sign picks which side the arc bows toward, so consecutive slashes can curve
        // either way.
        float flip = Random.value < 0.5f ? -1f : 1f;

        // Arc drawn past the target: the slash ends a step ahead of it.
        Vector3 bend = to + dir * 0.9f;
        for (int i = 0; i < Points; i++)
        {
            // u runs from 0 to 1 along the arc. rise is 0 at both ends and 1 at u = 0.5.
            float u = i / (float)(Points - 1);
            float rise = Mathf.Sin(u * Mathf.PI);
            // Height starts at 1.05 times scale, peaks near 1.28 at the middle and ends at 0.8.
            // The sideways bow peaks at 0.6 times scale.
            arc[i] = Vector3.Lerp(from, bend, u)
                + Vector3.up * (1.05f + 0.35f * rise - 0.25f * u) * scale
                + side * (0.6f * rise * flip) * scale;
        }

        glow = Line("glow", Fx.SoftLine);
        core = Line("core", Fx.LineMaterial);
        shadow = Line("shadow", Fx.SoftLine);
        // Width ramps from 0.1 at the start to full at 30%, eases to 0.8 and narrows to zero at
        // the tip.
        var taper = new AnimationCurve(
            new Keyframe(0f, 0.1f), new Keyframe(0.3f, 1f),
            new Keyframe(0.85f, 0.8f), new Keyframe(1f, 0f));
        glow.widthCurve = taper;
        core.widthCurve = taper;
        shadow.widthCurve = taper;

        wisps = Fx.NewParticles(transform, "wisps", 260, -0.05f);
        // One burst of 70 wisps at random arc points, living up to Life. No more wisps are emitted
        // later.
        for (int i = 0; i < 70; i++)
        {
            Vector3 p = arc[Random.Range(0, Points)] + Random.insideUnitSphere * 0.25f;
            Fx.Emit(wisps, p, Vector3.up * Random.Range(0.2f, 0.8f) + Random.insideUnitSphere * 0.3f,
                Random.Range(0.12f, 0.32f) * scale, Random.Range(0.5f, Life),
                Random.value < 0.55f ? new Color(0.35f, 0.06f, 0.55f, 0.6f) : new Color(0.03f, 0.0f, 0.05f, 0.65f));
        }

        var lightGo = new GameObject("flash");
        lightGo.transform.SetParent(transform, false);
        lightGo.transform.position = Vector3.Lerp(from, to, 0.5f) + Vector3.up * 1.2f;
        flash = Fx.AddLight(lightGo, Fx.YutaCursed, 7f);
        flash.intensity = 3.5f;

        if (pawn != null)
        {
            Fx.Afterimage(pawn.transform, from, Fx.YutaCursed, 0.5f, 0.6f, dir * 0.3f);
            Fx.Afterimage(pawn.transform, Vector3.Lerp(from, to, 0.5f), Fx.YutaCursed, 0.25f, 0.35f, dir * 0.2f);
            blade = BuildBlade(scale);
            // Places the blade on the hand before the first LateUpdate runs.
            PlaceBlade(0f);
        }

        Fx.Shake(to, 8f, hit ? 0.25f : 0.12f);
        // Step at t = 0 gives count 2, so shown holds arc[0] followed by copies of arc[1], and the
        // first frame draws only a short stub.
        Step();
    }

    private LineRenderer Line(string name, Material m)
    {
        LineRenderer lr = Fx.NewLine(transform, name);
        lr.sharedMaterial = m;
        lr.positionCount = Points;
        lr.numCapVertices = 0;
        lr.numCornerVertices = 2;
        return lr;
    }

    private Material Mat(Color c, float glowAmount)
    {
        Material m = Fx.Solid(c, glowAmount, false);
        mats.Add(m);
        return m;
    }

    /// <summary>The katana: grip, guard, and a slightly curved blade in four segments sheathed in cursed energy.</summary>
    private Transform BuildBlade(float scale)
    {
        Material steel = Mat(new Color(0.8f, 0.82f, 0.9f, 1f), 0.25f);
        // Semi-transparent sheath with alpha 0.4. It is added to mats by hand because it comes
        // from Tinted rather than Mat.
        Material cursed = Fx.Tinted(new Color(Fx.YutaCursed.r, Fx.YutaCursed.g, Fx.YutaCursed.b, 0.4f));
        mats.Add(cursed);
        Material guard = Mat(new Color(0.3f, 0.24f, 0.12f, 1f), 0.05f);
        Material grip = Mat(new Color(0.08f, 0.06f, 0.1f, 1f), 0f);
        var root = new GameObject("katana").transform;
        root.SetParent(transform, false);

        // Point along +Z so LookRotation aims the whole blade.
        Fx.Part(root, PrimitiveType.Cylinder, new Vector3(0f, 0f, -0.06f), new Vector3(0.035f, 0.1f, 0.035f),
            new Vector3(90f, 0f, 0f), grip);
        Fx.Part(root, PrimitiveType.Cylinder, new Vector3(0f, 0f, 0.05f), new Vector3(0.1f, 0.008f, 0.1f),
            new Vector3(90f, 0f, 0f), guard);
        for (int i = 0; i < 4; i++)
        {
            // Segments step 0.21 along Z and are 0.22 long, so they overlap slightly. Each is
            // raised 0.01 more and tilted 1.5 degrees further than the last, which produces the
            // curve.
            float z = 0.06f + i * 0.21f;
            float rise = i * 0.006f;
            Fx.Part(root, PrimitiveType.Cube, new Vector3(0f, rise + 0.004f * i, z + 0.105f),
                new Vector3(0.012f, 0.032f, 0.22f), new Vector3(-1.5f * i, 0f, 0f), steel);
            // A wider, taller shell around each steel segment carries the cursed-energy tint.
            Fx.Part(root, PrimitiveType.Cube, new Vector3(0f, rise + 0.004f * i, z + 0.105f),
                new Vector3(0.05f, 0.075f, 0.24f), new Vector3(-1.5f * i, 0f, 0f),
                cursed);
        }
        root.localScale = Vector3.one * scale;
        return root;
    }

    private void PlaceBlade(float fade)
    {
        if (blade == null || pawn == null)
        {
            return;
        }

        Vector3 grip = Bones.Hand(pawn, false);
        // In first person the blade follows Bones.Facing. Otherwise it follows the pawn's forward,
        // falling back to the slash direction when forward is near zero. Adding 0.35 down to 0.9
        // forward tilts the blade slightly toward the ground.
        Vector3 reach = (DomainHelpers.Flat(Bones.InFirstPerson(pawn) ? Bones.Facing(pawn)
            : pawn.transform.forward.sqrMagnitude > 0.01f ? pawn.transform.forward : dir) * 0.9f
            + Vector3.down * 0.35f).normalized;
        blade.position = grip;
        blade.rotation = Quaternion.LookRotation(reach, Vector3.up);
        float scale = Mathf.Clamp(pawn.transform.localScale.y, 0.2f, 3f);
        // A fade of 0 gives full size, and a fade of 1 shrinks the blade to 1% rather than zero.
        blade.localScale = Vector3.one * scale * Mathf.Max(0.01f, 1f - fade);
    }

    private void Step()
    {
        // The arc is revealed over 0.08 s. At t = 0.04, grow is 0.5 and count is 12, and every
        // later point collapses onto arc[11], so the line ends there.
        float grow = Mathf.Clamp01(t / 0.08f);
        int count = Mathf.Max(2, Mathf.CeilToInt(Points * grow));
        for (int i = 0; i < Points; i++)
        {
            shown[i] = arc[Mathf.Min(i, count - 1)];
        }
        glow.SetPositions(shown);
        core.SetPositions(shown);
        shadow.SetPositions(shown);
        // fade stays at 1 until t = 0.1 and reaches 0 at 0.6. The glow and shadow widths keep a
        // 0.02 floor.
        float fade = 1f - Mathf.Clamp01((t - 0.1f) / 0.5f);
        Fx.SetLine(glow, Fx.YutaCursed, 0.85f * fade, 0.55f * fade + 0.02f);
        Fx.SetLine(shadow, Fx.YutaCursedDark, 0.7f * fade, 0.95f * fade + 0.02f);
        Fx.SetLine(core, Fx.YutaCursedCore, fade, 0.05f * fade);
        if (flash != null)
        {
            // Light intensity falls linearly from 3.5 to zero at 0.35 s.
            flash.intensity = 3.5f * Mathf.Clamp01(1f - t / 0.35f);
        }
    }

    private void LateUpdate()
    {
        t += Time.deltaTime;
        // A vanished caster ends the effect early after 0.6 s, but only when a blade exists, which
        // requires that Init received a non-null pawn.
        if (t >= Life || (pawn == null && blade != null && t > 0.6f))
        {
            Destroy(gameObject);
            return;
        }
        Step();
        if (blade != null)
        {
            if (pawn == null)
            {
                // Before the early exit at 0.6 s, the blade is only hidden so it does not stay
                // frozen in place.
                blade.gameObject.SetActive(false);
                return;
            }
            // The blade starts shrinking at 0.75 s and is fully faded at 1.05 s, just before Life
            // at 1.1.
            PlaceBlade(Mathf.Clamp01((t - 0.75f) / 0.3f));
        }
    }

    private void OnDestroy()
    {
        foreach (Material m in mats)
        {
            if (m != null)
            {
                Destroy(m);
            }
        }
    }
}
