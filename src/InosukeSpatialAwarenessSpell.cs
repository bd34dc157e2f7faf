/*
 * The cast only broadcasts the caster's netId with the clamped duration and radius. Show does the
 * rest: it draws a ripple at the caster on every machine that finds the caster, and starts an
 * InosukeSenseRunner for that duration and radius on the caster's own machine only.
 */
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

public class InosukeSpatialAwarenessSpell : NoelleSpell
{
    protected override string Label => "Spatial Awareness";

    protected override void Cast()
    {
        Pawn pawn = casterPawn;
        Send(Fx.InosukeAwarenessCode, pawn.transform.position,
            new Quaternion(pawn.netId,
                Mathf.Clamp(Cfg.InosukeSpatialAwarenessSeconds.Value, 1f, 120f),
                Mathf.Clamp(Cfg.InosukeSpatialAwarenessRadius.Value, 3f, 150f), 0f));
    }

    protected override bool Show(int code, Vector3 position, Quaternion data)
    {
        if (code != Fx.InosukeAwarenessCode)
        {
            return false;
        }
        Pawn caster = CasterNamed(data.x);
        if (caster != null)
        {
            new GameObject("MOD_InosukeRipple").AddComponent<InosukeRippleFx>()
                .Init(caster.transform.position, data.z);
            if (caster.isLocalPlayer)
            {
                new GameObject("MOD_InosukeAwareness").AddComponent<InosukeSenseRunner>()
                    .Init(caster, data.y, data.z, true);
            }
        }
        // The cast sound plays even when the caster can't be found.
        Fx.PlaySound(CastSound, position);
        return true;
    }
}
