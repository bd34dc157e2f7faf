/*
 * Keeps at most one claw-and-tail aura per pawn netId in a static dictionary. Begin either extends
 * a live effect's end time or builds and registers a new one, and End destroys the effect for a
 * netId. Each frame Update draws three curved claws from each hand, drags a tail through recent
 * positions behind the pawn and sometimes emits motes. The effect ends when the pawn is null or
 * dead, the time runs out, or a round starts or ends. OnDestroy removes the dictionary entry only
 * if it still points to this instance.
 */
using System.Collections.Generic;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

internal class GrimmjowPanteraFx : MonoBehaviour
{
    private Pawn pawn;
    /// <summary>
    /// Kept apart from pawn so OnDestroy can find the dictionary entry even after the pawn is gone.
    /// </summary>
    private uint id;
    private float until;
    private float t;
    private readonly LineRenderer[] claws = new LineRenderer[6];  // 3 fingers x 2 hands
    private LineRenderer tail;
    private readonly List<Vector3> tailPoints = new();
    private ParticleSystem motes;
    private static readonly Dictionary<uint, GrimmjowPanteraFx> Active = new();

    public static void Begin(Pawn pawn, float seconds)
    {
        // fx != null skips entries whose object was destroyed. Max means a shorter request never
        // cuts time: with 3 seconds left, Begin with 1 keeps 3.
        if (Active.TryGetValue(pawn.netId, out var fx) && fx != null)
        { fx.until = Mathf.Max(fx.until, Time.time + seconds); return; }
        fx = new GameObject("MOD_GrimmjowPantera").AddComponent<GrimmjowPanteraFx>();
        fx.pawn = pawn;
        fx.id = pawn.netId;
        fx.until = Time.time + seconds;
        for (var i = 0; i < 6; i++) fx.claws[i] = OrihimeKit.Line(fx.transform, "claw" + i, 4, false);
        fx.tail = OrihimeKit.Line(fx.transform, "tail", 2, false);
        fx.motes = Fx.NewParticles(fx.transform, "motes", 200, -0.05f);
        // Overwrites any stale entry left under the same netId.
        Active[fx.id] = fx;
        RoundEvents.Started += fx.Kill;
        RoundEvents.Ended += fx.Kill;
    }

    public static void End(uint id)
    {
        if (Active.TryGetValue(id, out var fx) && fx != null) Destroy(fx.gameObject);
    }

    private void Kill() { if (this != null) Destroy(gameObject); }

    private void Update()
    {
        t += Time.deltaTime;
        if (pawn == null || pawn.IsDead || Time.time >= until) { Destroy(gameObject); return; }
        // First-person handling applies only to the local player's own pawn.
        var first = pawn.isLocalPlayer && Bones.InFirstPerson(pawn);
        var fwd = pawn.transform.forward;
        for (var h = 0; h < 2; h++)
        {
            var hand = Bones.Hand(pawn, h == 0);
            // first person the third-person hand bone is soaked in the camera; pin the claws near the body
            if (first) hand = pawn.transform.position + Vector3.up * 1.15f + pawn.transform.right * (h == 0 ? -0.3f : 0.3f) + fwd * 0.45f;
            var right = pawn.transform.right * (h == 0 ? -1f : 1f);
            for (var f = 0; f < 3; f++)
            {
                var line = claws[h * 3 + f];
                // Fingers sit -0.06, 0 and +0.06 along the hand's outward axis. The spread doubles
                // at the tip, each reaches 0.45 forward and droops 0.12 along a square curve.
                var finger = right * (f - 1) * 0.06f;
                for (var p = 0; p < 4; p++)
                {
                    var u = p / 3f;
                    line.SetPosition(p, hand + finger + fwd * u * 0.45f + Vector3.down * u * u * 0.12f + finger * u);
                }
                // Claws are dimmer in first person.
                Fx.SetLine(line, Fx.GrimmjowBlue, first ? 0.5f : 0.9f, 0.025f);
            }
        }
        var root = pawn.transform.position + Vector3.up * 0.9f - fwd * 0.3f;
        // The newest point goes first and anything past 14 is dropped, so the tail follows the
        // last 14 frames of the root with a 0.08 bob. Points are still collected in first person.
        tailPoints.Insert(0, root + Vector3.up * Mathf.Sin(t * 5f) * 0.08f);
        if (tailPoints.Count > 14) tailPoints.RemoveAt(tailPoints.Count - 1);
        // no tail in first person
        if (tailPoints.Count >= 2 && !first)
        {
            tail.enabled = true;
            tail.positionCount = tailPoints.Count;
            tail.SetPositions(tailPoints.ToArray());
            Fx.SetLine(tail, Fx.GrimmjowBlue, 0.6f, 0.07f);
        }
        else tail.enabled = false;
        // There is a 30% chance per frame to emit one rising mote somewhere on the body.
        if (Random.value < 0.3f) Fx.Emit(motes, pawn.transform.position + Vector3.up * Random.Range(0.3f, 1.8f) + Random.insideUnitSphere * 0.3f, Vector3.up * 0.3f, Random.Range(0.04f, 0.08f), 0.6f, Fx.GrimmjowBlue);
    }

    private void OnDestroy()
    {
        RoundEvents.Started -= Kill;
        RoundEvents.Ended -= Kill;
        // The identity check keeps a newer effect registered under the same id from being removed.
        if (Active.TryGetValue(id, out var fx) && fx == this) Active.Remove(id);
    }
}
