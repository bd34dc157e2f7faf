/*
 * Grants the caster timed buffs. The server applies a guard through HeroKit and a boost through
 * OrochimaruCurseBoost, then broadcasts the pawn's netId and the duration. Every client finds the
 * pawn, plays the sound and starts the ChosoStackFx visual. Only the pawn's own machine applies
 * speed and stamina boosts, for the duration it received.
 */
using System;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Flowing Red Scale: Stack: for a minute the caster is faster, tireless, tougher and hits harder, and shines blood red.
    public class ChosoStackSpell : CharmySpellBase
    {
        /// <summary>
        /// Seconds sets the length of every part. Speed goes to SpeedBoost, Taken to HeroKit.Guard
        /// and Power to OrochimaruCurseBoost.
        /// </summary>
        private const float Seconds = 60f, Speed = 1.5f, Taken = 0.5f, Power = 1.5f;

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                // The guard and the boost are keyed and timed on the server; the client-side
                // boosts follow in the RPC.
                HeroKit.Guard(casterPawn, "ChosoStack", Taken, Seconds);
                OrochimaruCurseBoost.Add(casterPawn, Seconds, Power);
                // netId travels as a float in x and Seconds in y, so clients use the same
                // duration.
                RpcPlayEffect((SpellEffectType)Fx.ChosoStackCode, casterPawn.transform.position, new Quaternion(casterPawn.netId, Seconds, 0f, 0f));
            }
            catch (Exception ex) { Plugin.Log.LogError("Flowing Red Scale failed: " + ex); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == Fx.ChosoStackCode)
            {
                // Rounding and then casting to uint recovers the netId sent in x.
                NetworkIdentity id = CharmyShared.Identity((uint)Mathf.RoundToInt(rotation.x));
                Pawn pawn = id != null ? id.GetComponent<Pawn>() : null;
                // If this client cannot resolve the pawn, it shows nothing and applies no boosts.
                if (pawn == null) return;
                Sound(position);
                ChosoStackFx.Begin(pawn, rotation.y);
                // Only the wearer's own machine moves its body, so the boosts are applied there.
                if (pawn.isLocalPlayer)
                {
                    // rotation.y is the broadcast duration, 60 s here. Both boosts share
                    // ChosoStackFx.Key.
                    SpeedBoost.Apply(pawn, ChosoStackFx.Key, Speed, rotation.y);
                    StaminaBoost.Apply(pawn, rotation.y, ChosoStackFx.Key);
                }
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
