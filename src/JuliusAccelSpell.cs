/*
 * Time Acceleration: on the server, a cast reads three config values, clamps them and broadcasts
 * them with the caster's position through RpcPlayEffect, packing radius, duration and speed into
 * the quaternion. Each client that handles the RPC checks whether its own living local pawn stands
 * inside the radius and, if so, applies the speed boost to itself. Every client then plays the
 * visual and sound at the cast point, and other effect types go to the base handler.
 */
using System;
using UnityEngine;
using Mirror;
using BepInEx.Logging;
using YAPYAP;

namespace JujutsuWand
{
    // W_JULIUS_ACCEL: Time Acceleration. Everyone in radius moves faster for a little.
    public class JuliusAccelSpell : CharmySpellBase
    {
        private const SpellEffectType AccelEffect = (SpellEffectType)Fx.JuliusAccelCode;

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();

            // Only the server runs the cast, and it needs a caster pawn to centre the effect on.
            if (!NetworkServer.active || (UnityEngine.Object)base.casterPawn == (UnityEngine.Object)null) return;

            try
            {
                // With a configured radius of 100, the radius becomes 60. With a speed of 0.5, the
                // speed becomes 1, so the boost never slows anyone.
                float radius = Mathf.Clamp(Cfg.JuliusAccelRadius.Value, 1f, 60f);
                float seconds = Mathf.Clamp(Cfg.JuliusAccelSeconds.Value, 1f, 120f);
                float speed = Mathf.Clamp(Cfg.JuliusAccelSpeed.Value, 1f, 3f);

                // This quaternion is not a rotation. It carries radius, seconds and speed in x, y
                // and z, with w unused, matching the reads in the RPC handler below.
                RpcPlayEffect(AccelEffect, base.casterPawn.transform.position,
                    new Quaternion(radius, seconds, speed, 0f));

                Plugin.Log.LogInfo($"Time Acceleration: x{speed:0.##} for {seconds:0}s.");
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Time Acceleration failed: " + e);
            }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == AccelEffect)
            {
                float radius = rotation.x;
                float seconds = rotation.y;
                Pawn me = Pawn.LocalInstance;
                if ((UnityEngine.Object)me != (UnityEngine.Object)null && !me.IsDead)
                {
                    // Squared lengths avoid a square root. With radius 10, a pawn 9 units away
                    // gives 81 <= 100 and is boosted.
                    if ((me.transform.position - position).sqrMagnitude <= radius * radius)
                    {
                        SpeedBoost.Apply(me, "JuliusAccel", rotation.z, seconds);
                    }
                }
                // The visual and sound play on every client, whether or not its pawn was in range.
                Fx.JuliusAccel(position, radius, seconds);
                Sound(position, false);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
