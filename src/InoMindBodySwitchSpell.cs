/*
 * Mind Body Switch runs its checks on the server in OnSpellActivate. It refuses a caster who is
 * already switched, then casts along the caster's aim for a monster. It refuses a monster that is
 * killed, lacks a network identity, is player controlled or protected, or has no
 * IPlayerControllableNpc state machine, and otherwise asks InoSwitchRunner to start. On success
 * the rpc carries the monster's net id and the duration to every client, and SvEnd later sends the
 * end code with the same id. The handler turns these into Fx.InoSwitchBegin and Fx.InoSwitchEnd.
 */
using System;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Mind Body Switch: the caster takes over the monster under the crosshair for a while
    /// (InoSwitchRunner holds the body and the monster and calls SvEnd when it lets go).
    /// </summary>
    public class InoMindBodySwitchSpell : InoSpellBase
    {
        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || this.casterPawn == null) return;
            try
            {
                if (InoSwitchRunner.IsSwitched(this.casterPawn))
                {
                    this.GiveBack("Mind Body Switch", "already switched");
                    return;
                }
                Vector3 origin;
                Vector3 direction;
                PokeAim.Get(this.casterPawn, out origin, out direction);
                float range = Mathf.Clamp(Cfg.InoSwitchRange.Value, 3f, 100f);
                NpcBehaviour npc = Combat.CastForMonster(this.NetworkcasterIdentity, this.netIdentity, origin, direction, range, 0.6f).Npc;
                if (npc == null || npc.IsKilled || npc.netIdentity == null)
                {
                    this.GiveBack("Mind Body Switch", "no monster under the crosshair");
                    return;
                }
                // The pattern match binds control, the controllable interface that Begin needs, so
                // a monster whose state machine lacks it is refused here.
                if (Combat.IsPlayerControlled(npc) || Combat.IsProtectedNpc(npc) || !(npc.stateMachine is IPlayerControllableNpc control))
                {
                    this.GiveBack("Mind Body Switch", npc.name + " can't be taken over");
                    return;
                }
                float seconds = Mathf.Clamp(Cfg.InoSwitchSeconds.Value, 1f, 120f);
                if (!InoSwitchRunner.Begin(this, this.casterPawn, npc, control, seconds))
                {
                    this.GiveBack("Mind Body Switch", "taking over " + npc.name + " failed");
                    return;
                }
                // The net id travels as a float in rotation.x and is rounded back to uint in the
                // handler. Ids up to 16,777,216 come back exact.
                this.RpcPlayEffect((SpellEffectType)Fx.InoSwitchStartCode, npc.CenterPosition, new Quaternion((float)npc.netId, seconds, 0f, 0f));
                Plugin.Log.LogInfo(string.Format("Mind Body Switch: {0} controls {1} for {2:0.#}s.", this.casterPawn.PlayerName, npc.name, seconds));
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Mind Body Switch failed: " + e);
            }
        }

        public void SvEnd(uint npcId, Vector3 at)
        {
            this.RpcPlayEffect((SpellEffectType)Fx.InoSwitchEndCode, at, new Quaternion((float)npcId, 0f, 0f, 0f));
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            int kind = (int)effectType;
            if (kind == Fx.InoSwitchStartCode)
            {
                // The position is the monster's centre, as sent by the server.
                Fx.InoSwitchBegin(this, this.CasterOnThisMachine, (uint)Mathf.RoundToInt(rotation.x), rotation.y, position);
                return;
            }
            if (kind == Fx.InoSwitchEndCode)
            {
                Fx.InoSwitchEnd(this, position);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
