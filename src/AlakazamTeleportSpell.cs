/*
 * Moves the caster next to a teammate on the server and shows a blink between the old and new
 * spots. The destination is the teammate under the crosshair, or else the nearest one. A refund is
 * issued when there is no usable spot beside them or the teleport is refused. The effect call
 * carries both the starting position and the destination.
 */
using System;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// TELEPORT — the caster lands beside the teammate under the crosshair,
    /// else beside the nearest teammate.
    /// </summary>
    public class AlakazamTeleportSpell : Spell
    {
        private const SpellEffectType AlakazamTeleportChannel = (SpellEffectType)Fx.AlakazamTeleportCode;

        public override bool IsInstantCast { get { return true; } }

        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                // The aimed search (arguments 12 and 500) is tried first; NearestMate is the
                // fallback.
                Pawn dest = CharizardKit.TeammateInAim(casterPawn, 12f, 500f, false)
                    ?? CharizardKit.NearestMate(casterPawn);
                Vector3 spot;
                if (dest == null || !CharizardKit.SpotBeside(dest, out spot))
                {
                    CharizardKit.Refund(this, "Teleport", "no teammate to go to");
                    return;
                }
                Vector3 from = casterPawn.transform.position;
                // The pawn is notified before it is moved; the starting position is captured first
                // for the effect.
                casterPawn.NotifyTeleported();
                if (!CharizardKit.Teleport(casterPawn, spot))
                {
                    CharizardKit.Refund(this, "Teleport", "the game didn't allow it yet");
                    return;
                }
                // The destination's x, y and z ride in the Quaternion, with the start as the
                // position.
                RpcPlayEffect(AlakazamTeleportChannel, from,
                    new Quaternion(spot.x, spot.y, spot.z, 0f));
                Plugin.Log.LogInfo("Teleport: " + casterPawn.PlayerName + " went to "
                    + dest.PlayerName + ".");
            }
            catch (Exception e) { Plugin.Log.LogError("Teleport failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            // The client rebuilds the destination vector and plays the blink from the start
            // position.
            if (effectType == AlakazamTeleportChannel)
                Fx.AlakazamBlink(position, new Vector3(rotation.x, rotation.y, rotation.z),
                    spellData != null ? spellData.startEvent : default(FMODUnity.EventReference));
            else base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
