/*
 * Draws a burning bow at the caster's hand that pulls back over `draw` seconds, then flies a flame
 * arrow to `point` over `travel` seconds, bursts into fire there and removes itself. Init builds
 * every renderer, particle system and light once, then poses the bow at rest. Update uses the
 * running time `t` to pick the phase: Place while drawing, a straight interpolated flight, then a
 * light fade after Explode. Each Place call stores the arrow's position in `flyFrom`, so the
 * flight starts where the drawn arrow last stood.
 */
using Random = UnityEngine.Random;

using System;
using HarmonyLib;
using Mirror;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.VFX;
using YAPYAP;

namespace JujutsuWand
{
internal class SukunaFugaFx : MonoBehaviour
{
    private Spell spell;
    private Pawn caster;
    private Vector3 point;
    /// <summary>
    /// Used as the hand position only when there is no caster; in that case it equals `point`.
    /// </summary>
    private Vector3 sentFrom;
    private float draw;
    private float travel;
    private float radius;
    /// <summary>
    /// Seconds since spawn. Drawing runs from 0 to `draw`, flight until `draw + travel`, and the
    /// object is destroyed 2.2 s after that.
    /// </summary>
    private float t;
    private bool flying;
    private bool exploded;
    /// <summary>
    /// Written by every Place call and read as the start of the flight lerp.
    /// </summary>
    private Vector3 flyFrom;

    private Transform bow;
    private LineRenderer bowArc;      // one taut curved limb
    private LineRenderer bowGlow;      // the same limb, thick and soft
    private LineRenderer bowString;    // limb ends to the hand
    private Transform arrow;           // a flame on a staff
    private Material arrowMat;
    private Material arrowCore;
    private ParticleSystem fire;
    private Light glow;
    /// <summary>
    /// Static, so a failing explosion effect is logged once for all instances, not once per arrow.
    /// </summary>
    private static bool vfxWarned;

    public void Init(Spell spell, Pawn caster, Vector3 point, float draw, float travel, float radius)
    {
        this.spell = spell;
        this.caster = caster;
        this.point = point;
        // The 0.05 s floor keeps `t / draw` and `(t - draw) / travel` from dividing by zero.
        this.draw = Mathf.Max(0.05f, draw);
        this.travel = Mathf.Max(0.05f, travel);
        this.radius = radius;
        // With no caster, `sentFrom` equals `point`, so Hold gets a zero aim and falls back to
        // Vector3.forward.
        sentFrom = caster != null ? caster.transform.position + Vector3.up * 1.4f : point;

        fire = Fx.NewParticles(transform, "fire", 900, gravity: -0.12f);
        bow = new GameObject("bow").transform;
        bow.SetParent(transform, false);
        bowArc = Fx.NewLine(transform, "arc");
        bowArc.positionCount = 24;
        bowGlow = Fx.NewLine(transform, "arcGlow");
        bowGlow.sharedMaterial = Fx.SoftLine;
        bowGlow.positionCount = 24;
        bowString = Fx.NewLine(transform, "string");
        bowString.positionCount = 3;

        // The arrow bit: a staff with a flame head.
        arrow = new GameObject("arrow").transform;
        arrow.SetParent(transform, false);
        // Own copies of the line material, so tinting them leaves the shared Fx.LineMaterial as it
        // is. OnDestroy frees them.
        arrowMat = new Material(Fx.LineMaterial) { hideFlags = HideFlags.HideAndDontSave };
        Fx.SetColor(arrowMat, new Color(Fx.FireGlow.r, Fx.FireGlow.g, Fx.FireGlow.b, 0.9f));
        arrowCore = new Material(Fx.LineMaterial) { hideFlags = HideFlags.HideAndDontSave };
        Fx.SetColor(arrowCore, Fx.FireCore);
        // A thick translucent staff with a thinner opaque core inside it. The cone head sits at
        // local +z, so LookRotation along the aim points the flame forward.
        Fx.Part(arrow, PrimitiveType.Cylinder, new Vector3(0, 0, -0.2f), new Vector3(0.09f, 0.75f, 0.09f), new Vector3(90, 0, 0), arrowMat);
        Fx.Part(arrow, PrimitiveType.Cylinder, new Vector3(0, 0, -0.2f), new Vector3(0.045f, 0.78f, 0.045f), new Vector3(90, 0, 0), arrowCore);
        JiraiyaMeshes.ConePart(arrow, new Vector3(0, 0, 0.7f), Quaternion.Euler(90, 0, 0), new Vector3(0.28f, 0.4f, 0.28f), arrowMat);

        glow = Fx.AddLight(gameObject, new Color(1f, 0.5f, 0.15f), 8f);

        // Stays hidden until Place sees `bend` above 0.3, which is k above 0.135.
        arrow.gameObject.SetActive(false);
        Place(0f);
    }

    // The hand and a grip point a little beyond it, toward the target. The
    // hand is read every frame, so the bow follows the caster while drawing.
    private void Hold(out Vector3 grip, out Vector3 fwd)
    {
        Vector3 from = sentFrom;
        if (caster != null)
        {
            Vector3 hand = Bones.Hand(caster, true);
            // A zero vector from Bones.Hand counts as no hand, and the chest height above the
            // caster is used instead.
            from = hand != Vector3.zero ? hand : caster.transform.position + Vector3.up * 1.4f;
            Vector3 aimed;
            // The wand tip is used only when it lies within 2 m of the hand (squared distance
            // under 4). The grip then sits halfway between the two.
            if (PokeAim.WandTip(spell, out aimed) && (aimed - from).sqrMagnitude < 4f)
            {
                from = Vector3.Lerp(from, aimed, 0.5f);
            }
        }
        fwd = point - from;
        // The aim is nearly zero when the target is within 0.1 m of the hand.
        if (fwd.sqrMagnitude < 0.01f) fwd = caster != null ? caster.transform.forward : Vector3.forward;
        fwd.Normalize();
        grip = from + fwd * 0.45f;
    }

    // Pull-back k: 0 at rest, 1 at full draw (reached at `draw`).
    private void Place(float k)
    {
        Vector3 grip, fwd;
        Hold(out grip, out fwd);
        // If the aim is almost vertical this cross product vanishes, so Vector3.right is used
        // instead. `what` is then perpendicular to both the aim and `side`, and is the axis the
        // limb spans.
        Vector3 side = Vector3.Cross(Vector3.up, fwd);
        if (side.sqrMagnitude < 0.01f) side = Vector3.right;
        side.Normalize();
        Vector3 what = Vector3.Cross(fwd, side).normalized;

        // `bend` is full at k = 0.45; `grab` starts at k = 0.35 and is full at 0.9. At k = 0.5:
        // bend = 1, grab ≈ 0.27, and the string hand sits about 0.20 m behind the grip.
        float bend = Mathf.Clamp01(k / 0.45f);
        float grab = Mathf.Clamp01((k - 0.35f) / 0.55f);
        float reach = 0.85f * bend;

        // The taut limb: stretched across the aim with a small bulge forward.
        for (int i = 0; i < bowArc.positionCount; i++)
        {
            // u runs from -1 to 1 across the points, so the forward bulge 0.28·(1−u²) peaks at the
            // middle and is zero at both tips. The sine adds a 1 cm shimmer sideways.
            float u = Mathf.Lerp(-1f, 1f, (float)i / (bowArc.positionCount - 1));
            Vector3 p = grip + what * u * reach + fwd * (0.28f * (1f - u * u)) * bend
                        + side * Mathf.Sin(t * 30f + i) * 0.01f;
            bowArc.SetPosition(i, p);
            bowGlow.SetPosition(i, p);
        }
        // The string runs tip, pulled-back hand, other tip, giving three points.
        Vector3 tip = grip + what * reach, knock = grip - what * reach, hand = grip - fwd * (0.05f + 0.55f * grab);
        bowString.SetPosition(0, tip); bowString.SetPosition(1, hand); bowString.SetPosition(2, knock);

        Fx.SetLine(bowArc, Fx.FireCore, bend, 0.06f);
        Fx.SetLine(bowGlow, Fx.FireGlow, 0.8f * bend, 0.3f);
        Fx.SetLine(bowString, Fx.FireCore, bend * 0.9f, 0.02f);

        if (bend > 0.3f)
        {
            // The flame comes in only once the bow is partly drawn.
            arrow.gameObject.SetActive(true);
            arrow.position = hand + fwd * 0.55f;
            arrow.rotation = Quaternion.LookRotation(fwd, what);
            arrow.localScale = Vector3.one * (0.6f + 0.6f * grab);
        }

        // A few sparks along the limb while drawing.
        if (Random.value < 0.7f)
        {
            Vector3 at = grip + what * Random.Range(-reach, reach) + Random.insideUnitSphere * 0.08f;
            Fx.Emit(fire, at, Vector3.up * Random.Range(0.3f, 0.9f) + Random.insideUnitSphere * 0.2f,
                    Random.Range(0.08f, 0.2f), Random.Range(0.2f, 0.4f),
                    Color.Lerp(Fx.FireCore, Fx.FireGlow, Random.value));
        }
        glow.transform.position = grip;
        glow.intensity = 2f + 3f * bend;
        // Flight starts exactly where the arrow was last drawn, so it does not jump at release.
        flyFrom = arrow.position;
    }

    private void Update()
    {
        float dt = Time.deltaTime;
        t += dt;

        // After impact only the light fades, at 25 per second: from 14 it is dark in about 0.56 s.
        if (exploded)
        {
            if (glow != null) glow.intensity = Mathf.Max(0f, glow.intensity - dt * 25f);
            if (t > draw + travel + 2.2f) Destroy(gameObject);
            return;
        }

        if (t < draw)
        {
            Place(t / draw);
            return;
        }

        // Runs only on the first flight frame: the bow is hidden and the arrow's heading is fixed.
        if (!flying)
        {
            flying = true;
            bowArc.enabled = bowGlow.enabled = bowString.enabled = false;
            arrow.gameObject.SetActive(true);
            arrow.localScale = Vector3.one * 1.5f;
            // Aimed once along the whole flight; a zero-length direction would
            // make LookRotation log an error.
            Vector3 diff = point - flyFrom;
            arrow.rotation = Quaternion.LookRotation(diff.sqrMagnitude > 0.01f ? diff : Vector3.forward);
        }
        float f = Mathf.Clamp01((t - draw) / travel);
        Vector3 last = arrow.position;
        arrow.position = Vector3.Lerp(flyFrom, point, f);
        glow.transform.position = arrow.position;
        glow.intensity = 7f + Random.Range(-1f, 1f);
        // About 320 trail sparks per second, 1 to 16 per frame. At 60 fps, dt·320 ≈ 5.3 rounds up
        // to 6.
        int trail = Mathf.Clamp(Mathf.CeilToInt(dt * 320f), 1, 16);
        for (int i = 0; i < trail; i++)
        {
            Vector3 at = Vector3.Lerp(last, arrow.position, Random.value) + Random.insideUnitSphere * 0.2f;
            Fx.Emit(fire, at, Random.insideUnitSphere * 0.8f + Vector3.up * 0.4f,
                    Random.Range(0.3f, 0.7f), Random.Range(0.25f, 0.55f),
                    Color.Lerp(Fx.FireCore, Random.value < 0.35f ? Fx.FireDeep : Fx.FireGlow, Random.value));
        }
        if (f >= 1f) Explode();
    }

    private void Explode()
    {
        exploded = true;
        if (arrow != null) arrow.gameObject.SetActive(false);
        // Only the game's own effect is guarded, so if it throws, the sound, sparks and shake
        // still play.
        try
        {
            if (GameParts.ExplosionVfx != null && VfxManager.Instance != null)
            {
                VfxManager.Instance.SpawnVfx(GameParts.ExplosionVfx, point, Quaternion.identity, null, 4f);
                for (int i = 0; i < 3; i++)
                {
                    // Three extra bursts scattered within 0.55 of the radius, 0.3 m up.
                    Vector2 off = Random.insideUnitCircle * radius * 0.55f;
                    VfxManager.Instance.SpawnVfx(GameParts.ExplosionVfx, point + new Vector3(off.x, 0.3f, off.y), Quaternion.identity, null, 4f);
                }
            }
        }
        catch (Exception e)
        {
            if (!vfxWarned) { Plugin.Log.LogWarning("Fuga: the game's explosion effect failed: " + e.Message); }
            vfxWarned = true;
        }
        Fx.PlaySound(GameParts.ExplosionSfx, point);
        for (int i = 0; i < 260; i++)
        {
            Vector3 dir = Random.onUnitSphere;
            // `y` is forced positive, 0.05 to 0.75, so the sparks fan out as an upward dome rather
            // than into the ground.
            dir.y = Mathf.Abs(dir.y) * 0.7f + 0.05f;
            Fx.Emit(fire, point + dir * 0.4f, dir * radius * Random.Range(1.1f, 2.1f),
                    Random.Range(0.5f, 1.3f), Random.Range(0.4f, 0.9f),
                    Color.Lerp(Fx.FireCore, Random.value < 0.4f ? Fx.FireDeep : Fx.FireGlow, Random.value));
        }
        if (glow != null)
        {
            glow.transform.position = point + Vector3.up;
            // The light reaches at least 10 m, or three radii for larger blasts.
            glow.range = Mathf.Max(10f, radius * 3f);
            glow.intensity = 14f;
        }
        // The shake reaches at least 12 m, or four radii.
        Fx.Shake(point, Mathf.Max(12f, radius * 4f), 0.6f);
    }

    private void OnDestroy()
    {
        // Materials created at runtime are referenced by nothing else, so they
        // are freed here.
        if (arrowMat != null) Destroy(arrowMat);
        if (arrowCore != null) Destroy(arrowCore);
    }
}
}
