/*
 * Draws three horizontal rings that keep climbing a pawn's body, dimmed in first person. It
 * destroys itself when the pawn is null or dead, its time ends, or a round starts or ends.
 */
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

// three bands rising around the pawn until the time runs out
internal class GrimmjowSheenFx : MonoBehaviour
{
    private Pawn pawn;
    private float until;
    private float t;
    private readonly LineRenderer[] bands = new LineRenderer[3];

    public void Init(Pawn pawn, float seconds)
    {
        this.pawn = pawn;
        until = Time.time + seconds;
        for (var i = 0; i < 3; i++) bands[i] = OrihimeKit.Line(transform, "band" + i, 20, true);
        RoundEvents.Started += Kill;
        RoundEvents.Ended += Kill;
    }

    private void Kill() { if (this != null) Destroy(gameObject); }

    private void Update()
    {
        t += Time.deltaTime;
        if (pawn == null || pawn.IsDead || Time.time >= until) { Destroy(gameObject); return; }
        var first = pawn.isLocalPlayer && Bones.InFirstPerson(pawn);
        for (var i = 0; i < 3; i++)
        {
            // The rings are a third of a cycle apart, and each climbs from 0.1 to 1.8 in about
            // 1.67 of t before wrapping. The radius peaks at 0.42 at height 1.1, narrowing to 0.30
            // at the bottom and 0.336 at the top.
            var f = Mathf.Repeat(t * 0.6f + i / 3f, 1f);
            var h = Mathf.Lerp(0.1f, 1.8f, f);
            OrihimeKit.Ring(bands[i], pawn.transform.position + Vector3.up * h, Vector3.right, Vector3.forward,
                        0.42f - Mathf.Abs(h - 1.1f) * 0.12f);
            // Visibility peaks mid-climb and is 0 at both ends, so the wrap is unseen. It maxes at
            // 0.15 in first person and 0.6 otherwise.
            var vis = Mathf.Sin(f * Mathf.PI) * (first ? 0.15f : 0.6f);
            Fx.SetLine(bands[i], Fx.GrimmjowSteel, vis, 0.035f);
        }
    }

    private void OnDestroy()
    {
        RoundEvents.Started -= Kill;
        RoundEvents.Ended -= Kill;
    }
}
