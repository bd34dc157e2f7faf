/*
 * Two gate spells that work only on the server. The mark spell keeps at most one timed mark per
 * pawn in a static dictionary. A first cast stores a floor spot and opens a gate there for the
 * mark's lifetime. A cast while the mark is still live consumes it, closes that gate, opens a
 * departure and an arrival gate, and sends the caster back. The team spell collects living
 * teammates and hands them to a runner. The runner opens one gate beside the caster and one beside
 * each mate. Each frame it sends any mate standing in their gate to the caster, until time runs
 * out or the round changes.
 */
using BepInEx.Logging;
using FMODUnity;
using Mirror;
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
public partial class FinralMarkSpell : FinralSpellBase
{
    /// <summary>
    /// One stored mark: its position, the id of the gate opened there, and the Time.time at which
    /// it expires.
    /// </summary>
    private class Mark
    {
        public Vector3 At;
        public int Id;
        public float Until;
    }

    /// <summary>
    /// The dictionary is static, so marks outlive spell instances. Each is keyed by the pawn that
    /// set it.
    /// </summary>
    private static readonly Dictionary<Pawn, Mark> Marks = new Dictionary<Pawn, Mark>();
    private static bool hooked;

    /// <summary>
    /// Expiry is lazy. A stale entry is removed only when it is looked up here, or when a round
    /// event clears the dictionary.
    /// </summary>
    private static Mark MarkOf(Pawn p)
    {
        if (p == null || !Marks.TryGetValue(p, out var m) || m == null) return null;
        if (Time.time >= m.Until) { Marks.Remove(p); return null; }
        return m;
    }

    // Hooked once: a round starting or ending drops every mark, as it tears the gates down.
    private static void Hook()
    {
        // Hook runs on every server cast, so this flag stops the clear handlers from being
        // subscribed more than once.
        if (hooked) return;
        hooked = true;
        RoundEvents.Started += Marks.Clear;
        RoundEvents.Ended += Marks.Clear;
    }

    /// <summary>
    /// Save runs on activation, Keep runs only on a return trip, and Restore runs on deactivation.
    /// </summary>
    private readonly FreeRecast free = new FreeRecast();

    public override void OnSpellDeactivate()
    {
        base.OnSpellDeactivate();
        free.Restore(this);
    }

    // first cast sets the mark; a second cast while a mark is up is always allowed
    // and jumps back to the mark
    public override bool CanCast()
    {
        // On the server, a caster with a live mark skips base.CanCast. Only the casting, cooldown
        // and initialization checks apply.
        if (NetworkServer.active && NetworkcasterIdentity != null
            && MarkOf(NetworkcasterIdentity.GetComponent<Pawn>()) != null)
            return !isCasting && !IsOnCooldown && isInitialized;
        return base.CanCast();
    }

    public override void OnSpellActivate()
    {
        // Save runs before the base activation and before the server check.
        free.Save(this);
        base.OnSpellActivate();
        if (!NetworkServer.active || casterPawn == null) return;
        try
        {
            Hook();
            Mark mark = MarkOf(casterPawn);
            if (mark != null)
            {
                // the return trip keeps the charge
                free.Keep(this);
                // Removing the mark here means the return trip uses it up, so the next cast sets a
                // new mark.
                Marks.Remove(casterPawn);
                Vector3 from = casterPawn.transform.position;
                float yaw = FinralGates.Yaw(casterPawn.transform.forward);
                // The departure gate sits 0.6 ahead of the caster, turned 180 degrees. The mark's
                // long-lived gate is then replaced by a short 1.2 gate at the same spot.
                FinralGates.Open(this, FinralGates.NewId(), from + casterPawn.transform.forward * 0.6f, 1.2f, 0, yaw + 180f);
                FinralGates.Close(this, mark.Id, mark.At);
                FinralGates.Open(this, FinralGates.NewId(), mark.At, 1.2f, 0, yaw + 180f);
                FinralGates.Send(casterPawn, mark.At, 0f);
                Plugin.Log.LogInfo("Mark Gate: back to the mark.");
                return;
            }

            Vector3 here = Combat.GroundBelow(casterPawn.transform.position + Vector3.up * 0.5f, casterPawn.transform, 3f);
            // snap onto a floor if standing on one
            if (Decoys.OnFloor(here, 1.5f, out Vector3 floor)) here = floor;
            // With a config value of 60, the mark expires at now + 60. The gate opened below uses
            // the same id and duration, so the gate and the mark end together.
            float seconds = Mathf.Clamp(Cfg.FinralMarkSeconds.Value, 5f, 3600f);
            int id = FinralGates.NewId();
            // This overwrites any expired entry the pawn still has.
            Marks[casterPawn] = new Mark { At = here, Id = id, Until = Time.time + seconds };
            FinralGates.Open(this, id, here, seconds, 0, FinralGates.Yaw(casterPawn.transform.forward));
            Plugin.Log.LogInfo("Mark Gate: spot marked.");
        }
        catch (System.Exception e) { Plugin.Log.LogError("Mark Gate failed: " + e); }
    }
}

public class FinralTeamSpell : FinralSpellBase
{
    public override void OnSpellActivate()
    {
        base.OnSpellActivate();
        if (!NetworkServer.active || casterPawn == null) return;
        try
        {
            float seconds = Mathf.Clamp(Cfg.FinralTeamSeconds.Value, 2f, 120f);
            List<Pawn> mates = new List<Pawn>();
            foreach (Pawn p in ShadowHelpers.Players())
                if (p != null && p != casterPawn && !p.IsDead) mates.Add(p);
            // With no other living player the cast is refunded and no runner is created.
            if (mates.Count == 0) { Refund("Team Gate", "no teammates to bring"); return; }

            new GameObject("MOD_FinralTeamGate").AddComponent<FinralTeamRunner>().Init(this, casterPawn, mates, seconds);
        }
        catch (System.Exception e) { Plugin.Log.LogError("Team Gate failed: " + e); }
    }
}

// people who step into a gate beside them get sent to the caster
internal class FinralTeamRunner : MonoBehaviour
{
    /// <summary>
    /// One gate per mate. Closed marks it as used, so it admits only one player and is not closed a
    /// second time on destroy.
    /// </summary>
    private class Gate
    {
        public int Id;
        public Vector3 At;
        public bool Closed;
    }

    private FinralTeamSpell spell;
    private Pawn caster;
    private readonly List<Gate> gates = new List<Gate>();
    private Gate home;
    private float until;
    private float radius;
    /// <summary>
    /// Records when each player was last sent, giving a 3 second wait before that player can be
    /// sent again.
    /// </summary>
    private readonly Dictionary<Pawn, float> sentAt = new Dictionary<Pawn, float>();

    public void Init(FinralTeamSpell spell, Pawn caster, List<Pawn> mates, float seconds)
    {
        this.spell = spell;
        this.caster = caster;
        until = Time.time + seconds;
        radius = Mathf.Clamp(Cfg.FinralTeamStepRadius.Value, 0.3f, 4f);
        // Home is the caster's gate, where arrivals land. Each gate's yaw points from the gate
        // toward its pawn.
        home = new Gate { Id = FinralGates.NewId(), At = Beside(caster, 1.4f) };
        FinralGates.Open(spell, home.Id, home.At, seconds, 0, FinralGates.Yaw(caster.transform.position - home.At));
        foreach (Pawn mate in mates)
        {
            Gate g = new Gate { Id = FinralGates.NewId(), At = Beside(mate, 1.6f) };
            gates.Add(g);
            FinralGates.Open(spell, g.Id, g.At, seconds, 0, FinralGates.Yaw(mate.transform.position - g.At));
        }
        // These are unsubscribed in OnDestroy, so a round change tears the runner down.
        RoundEvents.Started += Stop;
        RoundEvents.Ended += Stop;
        Plugin.Log.LogInfo("Team Gate: " + gates.Count + " gate(s) open for " + seconds.ToString("0") + "s.");
    }

    // a walkable spot beside the pawn: first try facing, then the sides, then the other way
    private static Vector3 Beside(Pawn p, float dist)
    {
        Vector3 f = DomainHelpers.Flat(p.transform.forward);
        // If the pawn faces straight up or down, the flattened facing is near zero, so world
        // forward is used instead.
        if (f.sqrMagnitude < 0.01f) f = Vector3.forward;
        f.Normalize();
        Vector3 center = p.transform.position;
        // Facing +Z at dist 1.4, the candidates are tried in this order: (0,0,1.4), then +X, then
        // -X, then (0,0,-1.4).
        Vector3[] dirs = { f, Vector3.Cross(Vector3.up, f), -Vector3.Cross(Vector3.up, f), -f };
        foreach (Vector3 d in dirs)
        {
            Vector3 c = center + d * dist;
            // A candidate is skipped if a wall lies between the points one metre up, or if there
            // is no floor within 1.
            if (Combat.BlockedByWall(center + Vector3.up, c + Vector3.up, p.transform, null)) continue;
            if (Decoys.OnFloor(c, 1f, out Vector3 floor)) return floor;
        }
        // When all four candidates fail, the gate is placed 0.8 ahead with no floor check.
        return center + f * 0.8f;
    }

    private void Stop()
    {
        // Unity's null check covers the case where a round event fires after the runner is already
        // destroyed.
        if (this != null) Destroy(gameObject);
    }

    private void Update()
    {
        // Once the runner is destroyed, OnDestroy closes any gates still open.
        if (!NetworkServer.active || Time.time >= until || spell == null) { Destroy(gameObject); return; }
        foreach (Pawn p in ShadowHelpers.Players())
        {
            if (p == null || p == caster || p.IsDead) continue;
            if (sentAt.TryGetValue(p, out float last) && Time.time - last < 3f) continue;
            Vector3 pp = p.transform.position;
            foreach (Gate g in gates)
            {
                if (g.Closed) continue;
                // Distance is measured horizontally, plus a vertical limit of 2. With radius 1, a
                // player 0.8 away and 1.5 higher is accepted.
                if (MayuriKit.Flat(pp - g.At).sqrMagnitude > radius * radius) continue;
                if (Mathf.Abs(pp.y - g.At.y) > 2f) continue;
                // The break means one player uses at most one gate per frame.
                sentAt[p] = Time.time;
                g.Closed = true;
                FinralGates.Close(spell, g.Id, g.At);
                // The player lands 0.8 past the home gate, on the side away from the caster. If
                // there is no caster, the player lands on the gate itself.
                FinralGates.Send(p, home.At + (caster != null ? (home.At - caster.transform.position).normalized * 0.8f : Vector3.zero), 0.8f);
                Plugin.Log.LogInfo("Team Gate: " + p.PlayerName + " came through.");
                break;
            }
        }
    }

    private void OnDestroy()
    {
        RoundEvents.Started -= Stop;
        RoundEvents.Ended -= Stop;
        // Used gates were already closed in Update, so only the open ones are closed here.
        if (spell == null || !NetworkServer.active) return;
        FinralGates.Close(spell, home.Id, home.At);
        foreach (Gate g in gates) if (!g.Closed) FinralGates.Close(spell, g.Id, g.At);
    }
}
}
