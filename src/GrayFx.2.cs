/*
 * Two timed effects built on JinwooKitFx, each set up in Init, which sets life and calls Hook, and
 * then driven by a Tick override. GrayBridgeFx places a box collider along a direction from a
 * start point. It grows a matching slab, two rails, edge lines and rows of spikes out to full
 * reach, and the collider is solid only while the bridge is fully grown and not about to expire.
 * GrayDevilFx follows a pawn, winding three helical bands up around it, pulsing a ring at its feet
 * and emitting flakes at a fixed interval. It destroys itself once the pawn is null or dead.
 */
using System.Collections.Generic;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

internal class GrayBridgeFx : JinwooKitFx
{
    /// <summary>
    /// start is the bridge foot in world space. Init normalizes dir and falls back to world forward
    /// when its length is below about 0.01.
    /// </summary>
    private Vector3 start, dir;
    /// <summary>
    /// reach is clamped to at least 0.5, while width is used as given for both the collider and the
    /// visuals.
    /// </summary>
    private float reach, width;
    private BoxCollider deck;
    private Transform slab;
    private Material slabMat, railMat;
    private LineRenderer edgeL, edgeR;
    private Transform railL, railR;
    /// <summary>
    /// When false, Init stops right after building the deck and Tick only toggles the collider.
    /// </summary>
    private bool visuals;
    /// <summary>
    /// Spikes are created hidden and revealed in Tick as the grown length passes each one's z.
    /// </summary>
    private readonly List<Transform> spikes = new();

    public void Init(Vector3 start, Vector3 dir, float reach, float width, float seconds, Transform casterRoot)
    {
        this.start = start;
        this.dir = dir.sqrMagnitude > 1e-4f ? dir.normalized : Vector3.forward;
        this.reach = Mathf.Max(0.5f, reach);
        this.width = width;
        life = Mathf.Max(1f, seconds);

        // the deck is a world collider - same layer as whatever it springs from, with the caster's own rig
        // excluded. default layer if the raycast finds nothing.
        var layer = 0;
        // The ray starts 0.6 above start and runs 3 down, so it finds surfaces from 0.6 above to
        // 2.4 below the foot. A hit on the caster's own hierarchy, or on any collider with an
        // attached rigidbody, leaves the layer at 0.
        if (Physics.Raycast(start + Vector3.up * 0.6f, Vector3.down, out var hit, 3f, ~0, QueryTriggerInteraction.Ignore) &&
            (casterRoot == null || !hit.collider.transform.IsChildOf(casterRoot)) &&
            hit.collider.attachedRigidbody == null)
            layer = hit.collider.gameObject.layer;

        // flat is horizontal and perpendicular to dir, and the up vector built from it keeps the
        // deck level across its width. For dir = forward, flat is right and up comes out as world
        // up.
        var flat = Vector3.Cross(Vector3.up, JinwooKit.Flat(this.dir).normalized);
        var rot = Quaternion.LookRotation(this.dir, Vector3.Cross(this.dir, flat).normalized);

        var deckGo = new GameObject("deck") { layer = layer };
        deckGo.transform.SetParent(transform, false);
        // Centering at half reach makes the box span from start to start + dir * reach along its
        // local z.
        deckGo.transform.position = start + this.dir * (this.reach * 0.5f);
        deckGo.transform.rotation = rot;
        deck = deckGo.AddComponent<BoxCollider>();
        deck.size = new Vector3(width, 0.18f, this.reach);
        // A thickness of 0.18 with center -0.09 puts the top face exactly on the line from start.
        deck.center = new Vector3(0f, -0.09f, 0f);
        deck.enabled = false;
        Hook();

        visuals = Fx.LineMaterial != null;
        if (!visuals) return;
        slabMat = Mat(new Color(GrayFx.Ice.r, GrayFx.Ice.g, GrayFx.Ice.b, 0.55f));
        railMat = Mat(new Color(GrayFx.Frost.r, GrayFx.Frost.g, GrayFx.Frost.b, 0.7f));

        // one slab and two rails grow out progressively: scale on +z = extend, and z=0 is the feet by construction.
        slab = new GameObject("slab").transform;
        slab.SetParent(transform, false);
        slab.position = start; slab.rotation = rot;
        // The cube is one unit long with its center at z 0.5, so its back face sits at the slab
        // origin. Tick then only has to set the z scale to the grown length and the center to half
        // of it.
        Part(slab, PrimitiveType.Cube, new Vector3(0f, -0.09f, 0.5f), new Vector3(width, 0.16f, 1f), Vector3.zero, slabMat);

        railL = new GameObject("railL").transform;
        railL.SetParent(slab, false);
        // The rails are children of the slab, so they share its rotation and sit at ±width/2, 0.55
        // high.
        Part(railL, PrimitiveType.Cube, new Vector3(-width * 0.5f, 0.55f, 0.5f), new Vector3(0.07f, 0.07f, 1f), Vector3.zero, railMat);
        railR = new GameObject("railR").transform;
        railR.SetParent(slab, false);
        Part(railR, PrimitiveType.Cube, new Vector3(width * 0.5f, 0.55f, 0.5f), new Vector3(0.07f, 0.07f, 1f), Vector3.zero, railMat);

        // spikes spaced ~1.4u in z along the deck.
        var n = Mathf.Clamp(Mathf.RoundToInt(this.reach / 1.4f), 2, 30);
        for (var i = 0; i <= n; i++)
        {
            var z = this.reach * i / n;
            foreach (var side in new[] { -0.5f, 0.5f })
            {
                var spike = Part(slab, PrimitiveType.Cube, new Vector3(side * width, 0.28f, z),
                                 new Vector3(0.09f, 0.6f, 0.09f), new Vector3(0f, 45f, Random.Range(-12f, 12f)), railMat);
                spike.gameObject.SetActive(false);
                spikes.Add(spike);
            }
        }

        edgeL = Line("edgeL", 2, false);
        edgeR = Line("edgeR", 2, false);
    }

    protected override void Tick(float k)
    {
        // wave reaches 1 when t is 0.5, and alpha drops from 1 to 0 over the last 1 of life.
        var wave = Mathf.Clamp01(t / 0.5f);
        var alpha = Mathf.Clamp01((life - t) / 1f);

        // the deck turns solid once fully grown and drops out just before the end.
        if (!deck.enabled && wave >= 1f && life - t > 0.3f) deck.enabled = true;
        if (deck.enabled && life - t < 0.3f) deck.enabled = false;
        if (!visuals) return;

        var len = reach * wave;
        // The 0.01 floor keeps the scale non-zero on the first frames.
        slab.GetChild(0).localScale = new Vector3(width, 0.16f, Mathf.Max(0.01f, len));
        slab.GetChild(0).localPosition = new Vector3(0f, -0.09f, len * 0.5f);
        foreach (var rail in new[] { railL, railR })
        {
            var bar = rail.GetChild(0);
            bar.localScale = new Vector3(0.07f, 0.07f, Mathf.Max(0.01f, len));
            // Only length and z-center change, so each rail keeps the x offset it was built with.
            bar.localPosition = new Vector3(bar.localPosition.x, 0.55f, len * 0.5f);
        }
        foreach (var spike in spikes)
            if (!spike.gameObject.activeSelf && spike.localPosition.z <= len) spike.gameObject.SetActive(true);

        Fx.SetColor(slabMat, new Color(GrayFx.Ice.r, GrayFx.Ice.g, GrayFx.Ice.b, 0.55f * alpha));
        Fx.SetColor(railMat, new Color(GrayFx.Frost.r, GrayFx.Frost.g, GrayFx.Frost.b, 0.7f * alpha));
        // The edge lines run along both sides of the slab at the height of start, out to the
        // current grown length.
        var side = Vector3.Cross(Vector3.up, JinwooKit.Flat(dir).normalized);
        edgeL.SetPosition(0, start - side * width * 0.5f);
        edgeL.SetPosition(1, start - side * width * 0.5f + dir * len);
        edgeR.SetPosition(0, start + side * width * 0.5f);
        edgeR.SetPosition(1, start + side * width * 0.5f + dir * len);
        Fx.SetLine(edgeL, GrayFx.Frost, 0.7f * alpha, 0.04f);
        Fx.SetLine(edgeR, GrayFx.Frost, 0.7f * alpha, 0.04f);
    }
}

// dark bands wind up around the pawn, flakes drift off it, and a ring pulses at the feet while it lives.
internal class GrayDevilFx : JinwooKitFx
{
    private Pawn pawn;
    private readonly List<LineRenderer> marks = new();
    private LineRenderer feet;
    private ParticleSystem flakes;
    /// <summary>
    /// Compared against Time.time, so flakes come at most every 0.06 seconds, or about 16 a second,
    /// whatever the frame rate.
    /// </summary>
    private float nextFlake;

    public void Init(Pawn pawn, float seconds)
    {
        this.pawn = pawn;
        life = seconds;
        for (var i = 0; i < 3; i++) marks.Add(Line("mark" + i, 24, false));
        feet = Line("feet", 40, true);
        flakes = Fx.NewParticles(transform, "flakes", 120, -0.1f);
        // A one-off burst one unit above the pawn when the effect starts.
        JinwooKitBurstFx.Play(pawn.transform.position + Vector3.up, 1.6f, GrayFx.DarkGlow, GrayFx.DarkIce, 30, false);
        Hook();
    }

    protected override void Tick(float k)
    {
        // The effect ends early when the pawn is gone or dead, regardless of life.
        if (pawn == null || pawn.IsDead) { Destroy(gameObject); return; }
        var at = pawn.transform.position;
        transform.position = at;

        // Fades in over the first 0.6 and out over the last 1. The two factors multiply, so a very
        // short life never reaches full strength.
        var fade = Mathf.Clamp01((life - t) / 1f) * Mathf.Clamp01(t / 0.6f);
        var rise = Mathf.Clamp01(t / 1.2f);
        for (var bi = 0; bi < marks.Count; bi++)
        {
            var band = marks[bi];
            for (var i = 0; i < band.positionCount; i++)
            {
                var u = (float)i / (band.positionCount - 1);
                // Each band winds 1.5 turns, the three are offset by 2.1 radians, and all spin at
                // 1.5 radians per unit of t on a 0.42 radius. At full rise the top point sits 1.95
                // up.
                var ang = u * Mathf.PI * 3f + bi * 2.1f + t * 1.5f;
                var height = u * 1.9f * rise;
                band.SetPosition(i, at + new Vector3(Mathf.Cos(ang) * 0.42f, height + 0.05f, Mathf.Sin(ang) * 0.42f));
            }
            // The first band is drawn in DarkGlow and the other two in DarkIce.
            Fx.SetLine(band, bi == 0 ? GrayFx.DarkGlow : GrayFx.DarkIce, 0.8f * fade, 0.05f);
        }
        // The foot ring breathes between radius 0.72 and 0.88.
        JinwooKitFx.Ring(feet, at + Vector3.up * 0.05f, Vector3.right, Vector3.forward, 0.8f + Mathf.Sin(t * 3f) * 0.08f, t);
        Fx.SetLine(feet, GrayFx.DarkGlow, 0.6f * fade, 0.05f);

        if (flakes != null && Time.time >= nextFlake)
        {
            nextFlake = Time.time + 0.06f;
            var p = Random.insideUnitSphere * 0.6f;
            // The sphere offset is kept only horizontally, and height is re-rolled between 0.2 and
            // 1.9 so flakes spread over the body.
            p.y = Random.Range(0.2f, 1.9f);
            Fx.Emit(flakes, at + p, Random.insideUnitSphere * 0.4f, Random.Range(0.04f, 0.09f), 0.8f,
                    Random.value < 0.6f ? GrayFx.DarkIce : GrayFx.DarkGlow);
        }
    }
}
