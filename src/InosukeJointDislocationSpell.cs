/*
 * The server starts InosukeLooseRunner on the caster for the clamped duration. It broadcasts the
 * caster's netId, the duration and a speed multiplier clamped to 1–4. Show resolves the caster,
 * applies the speed boost only on the caster's own machine, and spawns the loose effect on every
 * machine that finds the caster.
 */
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

public class InosukeJointDislocationSpell : NoelleSpell
{
    protected override string Label => "Joint Dislocation";

    protected override void Cast()
    {
        float seconds = Mathf.Clamp(Cfg.InosukeJointDislocationSeconds.Value, 1f, 120f);
        InosukeLooseRunner.Begin(casterPawn, seconds);
        Send(Fx.InosukeJointCode, casterPawn.transform.position,
            new Quaternion(casterPawn.netId, seconds,
                Mathf.Clamp(Cfg.InosukeJointDislocationSpeedMultiplier.Value, 1f, 4f), 0f));
        Plugin.Log.LogInfo($"Joint Dislocation for {seconds:0}s.");
    }

    protected override bool Show(int code, Vector3 position, Quaternion data)
    {
        if (code != Fx.InosukeJointCode)
        {
            return false;
        }
        Pawn caster = CasterNamed(data.x);
        if (caster == null)
        {
            // Returns true so the code counts as handled even when there is no caster to show it
            // on.
            return true;
        }
        if (caster.isLocalPlayer)
        {
            SpeedBoost.Apply(caster, "InosukeJoint", data.z, data.y);
        }
        new GameObject("MOD_InosukeJoint").AddComponent<InosukeLooseFx>()
            .Init(caster, data.y);
        Fx.PlaySound(CastSound, position);
        return true;
    }
}
