/*
 * The cast schedules a clamped number of slashes through TanjiroLater, one every interval seconds
 * starting at once. Each slash strikes everything within the radius of a point one unit above the
 * caster's current position, then broadcasts a slash effect. Show rebuilds that point from the
 * caster when it can be found and spawns the slash visual with the radius, a random angle and the
 * slash index.
 */
using System;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

public class InosukeCrazyCuttingSpell : NoelleSpell
{
    protected override string Label => "Crazy Cutting";

    protected override void Cast()
    {
        int slashes = Mathf.Clamp(Cfg.InosukeCrazyCuttingSlashes.Value, 1, 20);
        float interval = Mathf.Clamp(Cfg.InosukeCrazyCuttingInterval.Value, 0.05f, 2f);
        float radius = Mathf.Clamp(Cfg.InosukeCrazyCuttingRadius.Value, 0.5f, 10f);
        // Captured into locals so the delayed callbacks hold these references.
        Pawn pawn = casterPawn;
        Mirror.NetworkIdentity id = NetworkcasterIdentity;
        for (int slash = 0; slash < slashes; slash++)
        {
            // Copied per iteration so each closure keeps its own slash number. For example, 5
            // slashes at 0.2 s run at 0, 0.2, 0.4, 0.6 and 0.8 s with indices 0 to 4.
            int index = slash;
            TanjiroLater.Run(slash * interval, () =>
            {
                if (pawn == null || pawn.IsDead || this == null)
                {
                    return;
                }
                Vector3 spot = pawn.transform.position + Vector3.up * 1f;
                foreach (Combat.Victim victim in Combat.GatherSphere(id, spot, radius, Combat.BreakValuables))
                {
                    Vector3 away = victim.Point - spot;
                    away.y = 0f;
                    // A victim straight above or below the centre has almost no flat direction, so
                    // Vector3.forward is used instead.
                    Combat.Strike(victim, id, away.sqrMagnitude > 0.01f ? away.normalized : Vector3.forward,
                        Mathf.Max(0, Cfg.InosukeCrazyCuttingEnemyDamage.Value),
                        Mathf.Max(0, Cfg.InosukeCrazyCuttingPlayerDamage.Value),
                        Mathf.Max(0, Cfg.InosukeCrazyCuttingPropDamage.Value), 6f);
                }
                Send(Fx.InosukeCrazyCode, spot,
                    new Quaternion(pawn.netId, index, radius, UnityEngine.Random.value * 360f));
            });
        }
    }

    protected override bool Show(int code, Vector3 position, Quaternion data)
    {
        if (code != Fx.InosukeCrazyCode)
        {
            return false;
        }
        Pawn caster = CasterNamed(data.x);
        Vector3 spot = caster != null ? caster.transform.position + Vector3.up * 1f : position;
        new GameObject("MOD_InosukeCrazy").AddComponent<InosukeSlashFx>()
            .Init(spot, data.z, data.w, Mathf.RoundToInt(data.y));
        Fx.PlaySound(Impact, position);
        return true;
    }
}
