/*
 * Server-side, this gets a route from the caster to the exit and moves the caster there along with
 * living players close to the caster. The last point of the route is dropped onto the floor and
 * used as the destination. A gate opens in front of the caster at once. After 0.7 seconds a second
 * gate opens at the exit and each gathered pawn is sent there: the caster with no delay, everyone
 * else with 1.5. If no route is found the cast is refunded, and exceptions are logged instead of
 * thrown.
 */
using BepInEx.Logging;
using FMODUnity;
using Mirror;
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
public class FinralExitSpell : FinralSpellBase
{
    public override void OnSpellActivate()
    {
        base.OnSpellActivate();
        // Only the server does the work; other peers stop after the base activation.
        if (!NetworkServer.active || casterPawn == null) return;
        try
        {
            ExitRoute.Kind kind = ExitRoute.Find(casterPawn.transform, out Vector3[] path);
            if (kind == ExitRoute.Kind.None || path == null || path.Length == 0)
            { Refund("Exit Gate", "no way to the exit found"); return; }
            Vector3 exit = path[path.Length - 1];
            // snap the exit onto the floor below it
            if (Decoys.OnFloor(exit, 4f, out Vector3 floor)) exit = floor;

            Vector3 from = casterPawn.transform.position;
            float radius = Mathf.Clamp(Cfg.FinralExitBringRadius.Value, 0f, 30f);
            List<Pawn> going = new List<Pawn> { casterPawn };
            // If the radius clamps to 0, the caster travels alone.
            if (radius > 0f)
                foreach (Pawn p in ShadowHelpers.Players())
                {
                    if (p == null || p == casterPawn || p.IsDead) continue;
                    // Squared distances are compared, so with radius 5 a player 4 metres away
                    // qualifies (16 <= 25).
                    if ((p.transform.position - from).sqrMagnitude <= radius * radius) going.Add(p);
                }

            float yaw = FinralGates.Yaw(casterPawn.transform.forward);
            FinralGates.Open(this, FinralGates.NewId(),
                from + DomainHelpers.Flat(casterPawn.transform.forward).normalized * 1.2f, 1.6f, 0, yaw + 180f);
            // the door at the exit shows a beat later, then the travellers arrive together
            FinralExitSpell spell = this;
            CharmyLater.Run(0.7f, () =>
            {
                if (spell != null) FinralGates.Open(spell, FinralGates.NewId(), exit, 1.6f, 0, yaw + 180f);
                for (int i = 0; i < going.Count; i++)
                    FinralGates.Send(going[i], exit, i == 0 ? 0f : 1.5f);
            });
            Plugin.Log.LogInfo("Exit Gate (" + kind + "): " + going.Count + " player(s) to the exit.");
        }
        catch (System.Exception e) { Plugin.Log.LogError("Exit Gate failed: " + e); }
    }
}
}
