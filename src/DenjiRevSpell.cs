/*
 * A radial burst that damages every living monster inside the clamped radius that no wall hides,
 * and knocks unprotected ones away. After a short delay it holds them in place. It then sends one
 * effect, which clients show around the caster at that radius.
 */
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

/// <summary>Revving burst: every monster nearby and in line of sight takes
/// damage and is knocked away, then briefly held in place.</summary>
public class DenjiRevSpell : EdwardKitSpell
{
    private const int RevEffect = Fx.DenjiRevCode;

    protected override string Label => "Rev";

    protected override void Cast()
    {
        Vector3 from = casterPawn.transform.position;
        float radius = Mathf.Clamp(Cfg.DenjiRevRadius.Value, 1f, 25f);
        float stun = Mathf.Clamp(Cfg.DenjiRevStunSeconds.Value, 0f, 10f);
        int n = 0;
        foreach (NpcBehaviour npc in Combat.FindEnemies(from, radius))
        {
            if (npc == null || npc.IsKilled) continue;
            // Line of sight is tested from a point one unit above the caster's feet to the
            // monster's center.
            if (Combat.BlockedByWall(from + Vector3.up,
                    npc.CenterPosition, casterPawn.transform, npc.transform)) continue;
            Vector3 dir = EdwardKit.Flat(npc.transform.position - from);
            // protected monsters take the hit but are not knocked back
            EdwardKit.HitNpc(npc, Mathf.Max(0, Cfg.DenjiRevDamage.Value),
                (dir + Vector3.up * 0.4f).normalized,
                Combat.IsProtectedNpc(npc) ? 0f : Mathf.Clamp(Cfg.DenjiRevForce.Value, 0f, 60f),
                NetworkcasterIdentity);
            if (stun > 0f && !Combat.IsProtectedNpc(npc))
            {
                // Each hold starts 0.45 s after the hit and is skipped if the monster is gone or
                // killed by then. It is keyed by the monster's netId, so several monsters each get
                // their own entry.
                NpcBehaviour held = npc;
                EdwardKitLater.Run(0.45f, () =>
                {
                    if (held != null && !held.IsKilled)
                        NpcHold.Add(held, "DenjiRev" + held.netId, stun);
                });
            }
            n++;
        }
        Send(RevEffect, from,
            new Quaternion(casterPawn.netId, radius, 0f, 0f));
        Plugin.Log.LogInfo($"Rev: {n} monster(s) scattered.");
    }

    protected override bool Show(int code, Vector3 pos, Quaternion q)
    {
        if (code != RevEffect) return false;
        Fx.PlaySound(CastSound, pos);
        Pawn caster = CasterNamed(q.x);
        new GameObject("MOD_DenjiRev").AddComponent<DenjiRevFx>()
            .Init(caster != null ? caster.transform : null, pos, q.y, Impact);
        return true;
    }
}
