/*
 * The cast schedules two stabs 0.18 seconds apart. Each stab strikes everything along a 0.6-wide
 * line starting at chest height, with its reach shortened by Combat.FreeDistance. It then sends
 * the start, the end point and the stab index. Show draws the fang from start to end and plays the
 * impact sound at the end.
 */
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

public class InosukePiercingFangSpell : NoelleSpell
{
    protected override string Label => "Piercing Fang";

    protected override void Cast()
    {
        Pawn pawn = casterPawn;
        Mirror.NetworkIdentity id = NetworkcasterIdentity;
        for (int stab = 0; stab < 2; stab++)
        {
            int index = stab;
            TanjiroLater.Run(stab * 0.18f, () =>
            {
                if (pawn == null || pawn.IsDead || this == null)
                {
                    return;
                }
                // Aim is read per stab, so the second stab follows wherever the caster is looking
                // 0.18 seconds later.
                PokeAim.Get(pawn, out Vector3 from, out Vector3 aim);
                Vector3 start = pawn.transform.position + Vector3.up * 1.2f;
                float reach = Combat.FreeDistance(start, aim, Mathf.Clamp(Cfg.InosukePiercingFangReach.Value, 1f, 20f), 0.2f, pawn.transform);
                Vector3 end = start + aim * reach;
                TanjiroShared.StrikeAll(TanjiroShared.Line(id, start, end, 0.6f), id, aim,
                    Mathf.Max(0, Cfg.InosukePiercingFangEnemyDamage.Value),
                    Mathf.Max(0, Cfg.InosukePiercingFangPlayerDamage.Value),
                    Mathf.Max(0, Cfg.InosukePiercingFangPropDamage.Value), 8f, null);
                // The stab index rides in w and is rounded back in Show.
                Send(Fx.InosukeFangCode, start, new Quaternion(end.x, end.y, end.z, index));
            });
        }
    }

    protected override bool Show(int code, Vector3 position, Quaternion data)
    {
        if (code != Fx.InosukeFangCode)
        {
            return false;
        }
        new GameObject("MOD_InosukeFang").AddComponent<InosukeFangFx>()
            .Init(position, new Vector3(data.x, data.y, data.z), Mathf.RoundToInt(data.w));
        Fx.PlaySound(Impact, new Vector3(data.x, data.y, data.z));
        return true;
    }
}
