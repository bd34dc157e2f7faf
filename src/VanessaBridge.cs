/*
 * Builds a woven bridge of lines plus a box collider. Init records the geometry, takes a collider
 * layer from the ground under the start point, and creates a disabled box covering the full span.
 * It then creates the warp, weft and rail lines and calls Hook. Tick, using the inherited t and
 * life, grows every line out to reach over 0.6 s and enables the collider once fully grown. It
 * disables the collider 0.3 s before life ends and fades the lines over the last second.
 */
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

/// <summary>
/// Thread Bridge visual: a woven span that grows from its start along the aimed direction.
/// A thin box collider on the ground's layer makes the deck walkable once the weave is built.
/// </summary>
internal class VanessaBridge : NoelleFxBase
{
    private Vector3 start, dir;
    private float reach, width;
    private BoxCollider deck;
    private readonly List<LineRenderer> warp = new();
    private readonly List<LineRenderer> weft = new();
    private LineRenderer railL, railR;

    public void Init(Vector3 start, Vector3 dir, float reach, float width, float seconds, Transform casterRoot)
    {
        this.start = start;
        // A near-zero direction falls back to world forward so normalizing never yields NaN.
        this.dir = dir.sqrMagnitude > 0.0001f ? dir.normalized : Vector3.forward;
        this.reach = reach;
        this.width = width;
        life = seconds;

        // Walkable deck: a thin BoxCollider on the ground's layer, live once the weave is built.
        int layer = 0;
        // Casts 3 m down from 0.6 above start on every layer, ignoring triggers; hits on the
        // caster's own hierarchy or on colliders with a rigidbody are rejected, leaving layer 0.
        if (Physics.Raycast(start + Vector3.up * 0.6f, Vector3.down, out RaycastHit ground, 3f, ~0, QueryTriggerInteraction.Ignore)
            && (casterRoot == null || !ground.collider.transform.IsChildOf(casterRoot))
            && ground.collider.attachedRigidbody == null)
            layer = ground.collider.gameObject.layer;
        var go = new GameObject("deck");
        go.layer = layer;
        go.transform.SetParent(transform, false);
        // The collider sits halfway along the span, so its length reach covers start to tip.
        go.transform.position = start + this.dir * (reach * 0.5f);
        // The up vector is world up with its component along dir removed, so the deck tilts with
        // dir.
        go.transform.rotation = Quaternion.LookRotation(this.dir, Vector3.Cross(this.dir, Vector3.Cross(Vector3.up, this.dir)).normalized);
        deck = go.AddComponent<BoxCollider>();
        // Width across, 0.16 thick, reach long; the −0.08 centre puts the top face at the object's
        // origin.
        deck.size = new Vector3(width, 0.16f, reach);
        deck.center = new Vector3(0f, -0.08f, 0f);
        deck.enabled = false;

        for (int i = 0; i < 5; i++) warp.Add(NoelleKit.Line(transform, "warp" + i, 2, false, true));
        // About 2.5 weft threads per unit of reach, clamped to 4–100; e.g. reach 10 gives 25 and
        // reach 1 gives 4.
        int threads = Mathf.Clamp(Mathf.RoundToInt(reach * 2.5f), 4, 100);
        for (int i = 0; i < threads; i++) weft.Add(NoelleKit.Line(transform, "weft" + i, 2, false, true));
        railL = NoelleKit.Line(transform, "railL", 2, false, true);
        railR = NoelleKit.Line(transform, "railR", 2, false, true);
        Hook();
    }

    protected override void Tick(float k)
    {
        float advance = Mathf.Clamp01(t / 0.6f);
        float fade = Mathf.Clamp01((life - t) / 1f);
        // If life is under 0.9 s, the collider is enabled and then disabled in the same Tick.
        if (!deck.enabled && advance >= 1f) deck.enabled = true;
        if (deck.enabled && life - t < 0.3f) deck.enabled = false;

        float tip = reach * advance;
        // across is world up crossed with NoelleKit.Flat(dir).
        Vector3 across = Vector3.Cross(Vector3.up, NoelleKit.Flat(dir));
        for (int i = 0; i < warp.Count; i++)
        {
            // The five warp lines sit at −0.5, −0.25, 0, 0.25 and 0.5 of the width.
            float along = (i / (float)(warp.Count - 1) - 0.5f) * width;
            warp[i].SetPosition(0, start + across * along);
            warp[i].SetPosition(1, start + across * along + dir * tip);
            Fx.SetLine(warp[i], VanessaColors.Thread, 0.75f * fade, 0.03f);
        }
        for (int i = 0; i < weft.Count; i++)
        {
            // Each weft sits at the middle of its equal share of the span and stays at 0 in the
            // third argument until the tip passes it.
            float along = (i + 0.5f) / weft.Count;
            float at = reach * along;
            bool built = at <= tip;
            // The offset alternates ±0.12 along dir, so neighbouring wefts slant opposite ways and
            // look woven.
            float over = (i % 2 == 0 ? 1f : -1f) * 0.12f;
            weft[i].SetPosition(0, start + dir * (at - over) - across * width * 0.5f);
            weft[i].SetPosition(1, start + dir * (at + over) + across * width * 0.5f);
            Fx.SetLine(weft[i], i % 3 == 0 ? VanessaColors.Glint : VanessaColors.Thread, built ? 0.6f * fade : 0f, 0.025f);
        }
        // Rails run 0.7 above both edges and grow with the tip.
        railL.SetPosition(0, start - across * width * 0.5f + Vector3.up * 0.7f);
        railL.SetPosition(1, start - across * width * 0.5f + dir * tip + Vector3.up * 0.7f);
        railR.SetPosition(0, start + across * width * 0.5f + Vector3.up * 0.7f);
        railR.SetPosition(1, start + across * width * 0.5f + dir * tip + Vector3.up * 0.7f);
        Fx.SetLine(railL, VanessaColors.Thread, 0.5f * fade, 0.02f);
        Fx.SetLine(railR, VanessaColors.Thread, 0.5f * fade, 0.02f);
    }
}
