/*
 * Time Stop: on the server, finds enemies within a clamped radius of the caster and skips missing,
 * killed and protected ones. It places a named hold on each of the rest for a clamped duration,
 * counting only the holds NpcHold.Add accepts. Radius and duration then go to every client through
 * RpcPlayEffect in the quaternion's x and y, and each client plays the visual and sound at the
 * cast point. Other effect types go to the base handler.
 */
using System;
using UnityEngine;
using Mirror;
using BepInEx.Logging;
using YAPYAP;

namespace JujutsuWand
{
    // W_JULIUS_STOP: Time Stop. Monsters in radius stop where they are.
    public class JuliusStopSpell : CharmySpellBase
    {
        private const SpellEffectType StopEffect = (SpellEffectType)Fx.JuliusStopCode;

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();

            if (!NetworkServer.active || (UnityEngine.Object)base.casterPawn == (UnityEngine.Object)null) return;

            try
            {
                float radius = Mathf.Clamp(Cfg.JuliusStopRadius.Value, 2f, 200f);
                // A configured 0.2 seconds becomes 0.5, and 90 becomes 60.
                float seconds = Mathf.Clamp(Cfg.JuliusStopSeconds.Value, 0.5f, 60f);

                int n = 0;
                foreach (NpcBehaviour npc in Combat.FindEnemies(base.casterPawn.transform.position, radius))
                {
                    if ((UnityEngine.Object)npc == (UnityEngine.Object)null || npc.IsKilled || Combat.IsProtectedNpc(npc)) continue;
                    // n counts only accepted holds and is used only in the log line.
                    if (NpcHold.Add(npc, "JuliusTimeStop", seconds)) n++;
                }

                // The effect broadcasts even when no monster was stopped.
                RpcPlayEffect(StopEffect, base.casterPawn.transform.position, new Quaternion(radius, seconds, 0f, 0f));
                Plugin.Log.LogInfo($"Time Stop: {n} monster(s) stopped for {seconds:0}s.");
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Time Stop failed: " + e);
            }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == StopEffect)
            {
                Fx.JuliusTimeStop(position, rotation.x, rotation.y);
                Sound(position, false);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
