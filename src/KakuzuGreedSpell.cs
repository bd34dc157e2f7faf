/*
 * Extends the duplicate spell: after the base cast runs, the server checks whether a charge was
 * spent, casts from the caster's aim for a target point and broadcasts a custom effect there. On
 * clients the effect override catches that effect code to draw the threads and passes every other
 * code to the base handler.
 */
using System;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>Threads that Steal: the duplicate spell, with Greed's threads shown where the cast lands.</summary>
    public class KakuzuGreedSpell : TransDuplicateSpell
    {
        /// <summary>
        /// The custom code is cast into the existing enum so it can travel through the base class's
        /// effect RPC.
        /// </summary>
        private const SpellEffectType GreedThreadsEffect = (SpellEffectType)Fx.KakuzuGreedCode;

        public override void OnSpellActivate()
        {
            // Charges are read before the base cast. Example: 3 before and 2 after means a charge
            // was spent and threads are shown; 3 after means nothing was spent and they are
            // skipped, unless charges are infinite.
            int before = currentCharges;
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;

            try
            {
                if (!HasInfiniteCharges && currentCharges >= before) return;

                PokeAim.Get(casterPawn, out Vector3 origin, out Vector3 direction);
                // The range is never below 3, whatever the config says.
                float range = Mathf.Max(3f, Cfg.DuplicateRange.Value);
                Combat.TargetHit hit = Combat.CastForTarget(NetworkcasterIdentity, netIdentity, origin, direction, range, 0.6f);
                RpcPlayEffect(GreedThreadsEffect, hit.Point, Quaternion.identity);
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("Greed threads: " + e.Message);
            }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            // Only this spell's code is drawn here; other effects fall through to the base
            // handler.
            if (effectType == GreedThreadsEffect)
            {
                Fx.KakuzuGreedThreads(NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null, position);
                return;
            }

            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
