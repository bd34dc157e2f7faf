/*
 * Provides a delayed single-target spell and a helper that finds the living monster under a
 * caster's crosshair. OnSpellActivate works only while the server is active. It refunds when no
 * monster is aimed at, schedules the hit half a second later and sends an effect code. Play shows
 * the arms effect and sound for that code.
 */
using System;
using BepInEx.Configuration;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

internal static class RobinAim
{
    /// <summary>The living monster the crosshair rests on, or null.</summary>
    public static NpcBehaviour Monster(OnePieceSpell spell, Pawn caster, NetworkIdentity casterId, float range)
    {
        PokeAim.Get(caster, out var from, out var direction);
        NpcBehaviour npc = Combat.CastForMonster(casterId, spell.netIdentity, from, direction,
            range, 0.6f).Npc;
        // Dead monsters count as no target, so callers only need to test for null.
        return (npc != null && !npc.IsKilled) ? npc : null;
    }
}

/// <summary>Clutch — hits the aimed monster half a second after the cast.</summary>
public class RobinClutchSpell : OnePieceSpell
{
    public override void OnSpellActivate()
    {
        base.OnSpellActivate();
        if (!NetworkServer.active || casterPawn == null) return;

        try
        {
            float range = Mathf.Clamp(Cfg.RobinClutchRange.Value, 2f, 80f);
            NpcBehaviour npc = RobinAim.Monster(this, casterPawn, NetworkcasterIdentity, range);

            if (npc == null)
            {
                Refund("Clutch", "no monster under the crosshair");
                return;
            }

            NetworkIdentity caster = NetworkcasterIdentity;
            int dmg = Mathf.Max(0, Cfg.RobinClutchEnemyDamage.Value);
            // The same 0.5 s delay is sent in y so the arms effect gets the hit's timing.
            OnePieceLater.Run(0.5f, () =>
            {
                // Checked again because the monster may die or vanish within the half second.
                if (npc == null || npc.IsKilled) return;
                OnePieceKit.Hit(npc, dmg, Vector3.up, 4f, caster, true);
            });

            Send(Fx.RobinClutchCode, npc.CenterPosition,
                new Quaternion(npc.netId, 0.5f, 0f, 0f));
        }
        catch (Exception e)
        {
            Plugin.Log.LogError("Clutch failed: " + e);
        }
    }

    protected override bool Play(int code, Vector3 position, Quaternion data)
    {
        if (code != Fx.RobinClutchCode) return false;
        Fx.RobinArms(OnePieceKit.NpcById(data.x), position, data.y, false);
        Sound(position, true);
        return true;
    }
}
