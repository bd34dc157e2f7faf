using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

/// <summary>Chain grapple: fling the chain and pull yourself along the
/// straight line to whatever it hooked (monster or prop), stopping a step
/// short.</summary>
public class DenjiGrappleSpell : EdwardKitSpell
{
    private const int GrappleEffect = Fx.DenjiGrappleCode;

    protected override string Label => "Chain Grapple";

    protected override void Cast()
    {
        Aim(out Vector3 eye, out Vector3 dir);
        Transform me = casterPawn.transform;
        float range = Mathf.Clamp(Cfg.DenjiGrappleRange.Value, 3f, 60f);
        Combat.TargetHit hit = Combat.CastForTarget(NetworkcasterIdentity, netIdentity,
            eye, dir, range, 0.4f);

        Vector3 end = hit.Point;
        float stopShort = 0.8f;
        if (hit.Npc != null && !hit.Npc.IsKilled)
        {
            // pull to the monster's center, not the surface the chain touched
            end = hit.Npc.CenterPosition;
            // A monster's center sits deeper than a surface point, so the pull stops twice as far
            // back.
            stopShort = 1.6f;
        }
        else if (hit.Player != null) { Refund("the chain hit a player"); return; }
        else if (hit.Obstacle == null) { Refund("nothing within reach to hook"); return; }

        Vector3 from = me.position;
        // Pull toward the hooked point, stopping a step short of it
        Vector3 to = end - dir * stopShort;
        to.y -= 0.9f; // land at the feet, not the chest
        float dist = Vector3.Distance(from, to);
        // A pull shorter than 1.5 m is refunded rather than spent.
        if (dist < 1.5f) { Refund("already there"); return; }
        // Checked along the line from the eye to the hooked point.
        if (Combat.LockedDoorBetween(eye, end)) { Refund("a locked door is in the way"); return; }
        if (hit.Npc != null && !hit.Npc.IsKilled)
            EdwardKit.HitNpc(hit.Npc, Mathf.Max(0, Cfg.DenjiGrappleDamage.Value), -dir, 2f, NetworkcasterIdentity);

        float speedMul = Mathf.Clamp(Cfg.DenjiGrappleSpeed.Value, 3f, 45f);
        // Every client plays the chain and the pull. `to` packs as x,z, with
        // a rounded y folded into w together with the pull's duration.
        Send(GrappleEffect, end, new Quaternion(
            casterPawn.netId, to.x, to.z, (dist / speedMul) + Mathf.Round(to.y) * 1000f));
        Plugin.Log.LogInfo($"Chain Grapple: {dist:0.0} m.");
    }

    protected override bool Show(int code, Vector3 pos, Quaternion q)
    {
        if (code != GrappleEffect) return false;
        // Here speedMul holds the pull duration in seconds. It is clamped to 0.05–4 s before use.
        float to_ = Mathf.Round(q.w / 1000f);
        float speedMul = q.w - to_ * 1000f;
        if (speedMul < 0f) { to_ -= 1f; speedMul += 1000f; }
        Vector3 to = new Vector3(q.y, to_, q.z);
        Pawn caster = CasterNamed(q.x);
        Fx.PlaySound(CastSound, pos);
        if (caster != null)
        {
            // Only the owning client drives the pull itself (KibaDrillMove).
            if (caster.isLocalPlayer)
                KibaDrillMove.BeginLine(caster, to,
                    Mathf.Clamp(speedMul, 0.05f, 4f), 0.1f);
            new GameObject("MOD_DenjiChain").AddComponent<DenjiChainFx>()
                .Init(caster.transform, pos, Mathf.Clamp(speedMul, 0.05f, 4f), Impact);
        }
        return true;
    }
}
