/*
 * On the server, a cast along the caster's aim picks one target within the clamped range. An NPC
 * is held through NpcHold under the key "InoDishes"; another player is held in place only when
 * FriendlyFire is on. A successful hold broadcasts effect 9610 with the target's netId, the
 * duration, an NPC/player flag and the target's yaw packed into the rotation's x, y, z and w.
 * Every failure path hands the charge back through GiveBack with a reason. Clients unpack those
 * values and pass them to Fx.InoDishes.
 */
using System;
using FMODUnity;
using Mirror;
using UnityEngine;
using UnityEngine.UI;
using YAPYAP;

namespace JujutsuWand;

public class InoCleanDishesSpell : InoSpellBase
{
    public override void OnSpellActivate()
    {
        base.OnSpellActivate();
        if (!NetworkServer.active || casterPawn == null)
        {
            return;
        }
        try
        {
            PokeAim.Get(casterPawn, out Vector3 from, out Vector3 aim);
            float range = Mathf.Clamp(Cfg.InoDishesRange.Value, 3f, 100f);
            float seconds = Mathf.Clamp(Cfg.InoDishesSeconds.Value, 1f, 60f);
            Combat.TargetHit target = Combat.CastForTarget(NetworkcasterIdentity, netIdentity, from, aim, range, 0.6f);
            if (target.Npc != null)
            {
                NpcBehaviour npc = target.Npc;
                // The checks short-circuit, so the hold is only attempted once the NPC passes the
                // first three. A false result from NpcHold.Add also rejects the NPC.
                if (npc.netIdentity == null || npc.IsKilled || Combat.IsProtectedNpc(npc) || !NpcHold.Add(npc, "InoDishes", seconds))
                {
                    GiveBack("Clean Dishes", npc.name + " can't be made to do the dishes");
                    return;
                }
                float yaw = npc.transform.eulerAngles.y;
                RpcPlayEffect((SpellEffectType)9610, npc.transform.position,
                    new Quaternion(npc.netId, seconds, 0f, yaw));
                Plugin.Log.LogInfo($"Clean Dishes: {npc.name} is doing the dishes for {seconds:0}s.");
                return;
            }
            if (target.Player != null)
            {
                Pawn body = RealPlayer(target.Player);
                // An unresolved player and the caster themself are both refused before
                // FriendlyFire is checked.
                if (body == null || body == casterPawn)
                {
                    GiveBack("Clean Dishes", "nobody to wash up");
                    return;
                }
                if (!Cfg.FriendlyFire.Value)
                {
                    GiveBack("Clean Dishes", "players can only be made to wash up with FriendlyFire on");
                    return;
                }
                GameParts.HoldInPlace(body, seconds);
                float yaw = body.transform.eulerAngles.y;
                RpcPlayEffect((SpellEffectType)9610, body.transform.position,
                    new Quaternion(body.netId, seconds, 1f, yaw));
                Plugin.Log.LogInfo($"Clean Dishes: {body.PlayerName} is doing the dishes for {seconds:0}s.");
                return;
            }
            GiveBack("Clean Dishes", "nobody under the crosshair");
        }
        catch (Exception ex)
        {
            Plugin.Log.LogError($"Clean Dishes failed: {ex}");
        }
    }

    protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
        SpellEffectType effectType, Vector3 position, Quaternion rotation)
    {
        if ((int)effectType == 9610)
        {
            // The netId travels as a float in x and is rounded back to uint. A z above 0.5 marks a
            // player target.
            Fx.InoDishes((uint)Mathf.RoundToInt(rotation.x), position, rotation.w, rotation.y,
                rotation.z > 0.5f, Sound(0));
            return;
        }
        base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
    }
}
