/*
 * The cast strikes everything in a 1.3-wide line at one unit above the ground, running from the
 * caster to a clamped dash end plus 1.2 units. It stuns NPCs that are not player-controlled
 * through NpcHold. It then sends the end point and the caster's netId packed into a quaternion.
 * Show unpacks them, passes the caster, end and Seconds to TanjiroShared.Carry, and spawns the
 * charge effect.
 */
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

public class InosukeBoarChargeSpell : NoelleSpell
{
    private const float Seconds = 0.4f;

    protected override string Label => "Boar Charge";

    protected override void Cast()
    {
        PokeAim.Get(casterPawn, out Vector3 _, out Vector3 aim);
        Vector3 forward = NoelleKit.Flat(aim);
        Vector3 start = casterPawn.transform.position;
        Vector3 end = TanjiroShared.DashEnd(casterPawn, forward, Mathf.Clamp(Cfg.InosukeBoarChargeDistance.Value, 1f, 30f));
        float stun = Mathf.Clamp(Cfg.InosukeBoarChargeStunSeconds.Value, 0f, 10f);
        float lift = Mathf.Clamp(Cfg.InosukeBoarChargeForce.Value, 0f, 80f);
        int hit = 0;
        foreach (Combat.Victim victim in TanjiroShared.Line(NetworkcasterIdentity,
            start + Vector3.up, end + forward * 1.2f + Vector3.up, 1.3f))
        {
            // Seconds (0.4) also sets the upward tilt of the knockback: forward plus 0.4 up,
            // normalized, so victims are pushed slightly upward as well as ahead.
            Vector3 away = forward + Vector3.up * Seconds;
            if (Combat.Strike(victim, NetworkcasterIdentity, away.normalized,
                Mathf.Max(0, Cfg.InosukeBoarChargeEnemyDamage.Value), 0,
                Mathf.Max(0, Cfg.InosukeBoarChargePropDamage.Value), lift))
            {
                hit++;
            }
            // The stun is skipped when the configured value is 0 and for player-controlled NPCs,
            // whether or not the strike landed.
            if (victim.Npc != null && stun > 0f && !Combat.IsPlayerControlled(victim.Npc))
            {
                NpcHold.Add(victim.Npc, "InosukeBoar", stun);
            }
        }
        Send(Fx.InosukeBoarCode, start, new Quaternion(end.x, end.y, end.z, casterPawn.netId));
        Plugin.Log.LogInfo($"Boar Charge hit {hit} thing(s).");
    }

    protected override bool Show(int code, Vector3 position, Quaternion data)
    {
        if (code != Fx.InosukeBoarCode)
        {
            return false;
        }
        Vector3 end = new Vector3(data.x, data.y, data.z);
        // The netId arrives as a float in w; the effect still runs when no caster is found, with a
        // null transform.
        Pawn caster = CasterNamed(data.w);
        TanjiroShared.Carry(caster, end, Seconds);
        new GameObject("MOD_InosukeBoar").AddComponent<InosukeBoarFx>()
            .Init(caster != null ? caster.transform : null, position, end, Seconds);
        Fx.PlaySound(Impact, end);
        return true;
    }
}
