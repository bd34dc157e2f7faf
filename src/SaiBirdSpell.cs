/*
 * On the server, the cast sends two effects: a scroll at the point SaiTiming.ScrollCenter returns,
 * then an ink-bird mount on the caster. Each effect travels through RpcPlayEffect with its numbers
 * packed into the four fields of a Quaternion. The overridden handler unpacks them on every
 * client, sending the scroll to Fx.SaiScroll and the bird to MountFx.Begin for the caster's Pawn.
 * Any other effect type falls through to the base handler.
 */
using System;
using BepInEx.Configuration;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Ink Bird. The scroll show, then the caster rides an ink bird for the configured time,
    // with its speed, climb and an optional third-person view.
    public class SaiBirdSpell : Spell
    {
        public override bool IsInstantCast
        {
            get { return true; }
        }

        /// <summary>
        /// spellData is filled from SpellDataStore before base.Awake runs, so the base setup
        /// already sees it; a value assigned beforehand is kept.
        /// </summary>
        protected override void Awake()
        {
            if (spellData == null)
            {
                spellData = SpellDataStore.Get(this);
            }
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // Only the server with a known caster goes on; clients and casterless calls stop after
            // the base activation.
            if (!NetworkServer.active || casterPawn == null)
            {
                return;
            }

            try
            {
                // The ride lasts 3 to 600 seconds, so a configured 1 becomes 3.
                float duration = Mathf.Clamp(Cfg.SaiBirdDuration.Value, 3f, 600f);
                casterPawn.NotifyTeleported();
                float heading;
                Vector3 center = SaiTiming.ScrollCenter(casterPawn, out heading);
                // Scroll payload: x is the heading, y rounds to 3 in the handler, z is 0.75 and w
                // rounds to 0.
                RpcPlayEffect(Fx.SpellEffectType.SaiScroll, center, new Quaternion(heading, 3f, 0.75f, 0f));
                // Bird payload: duration, speed clamped to 1–40, climb clamped to 0.5–30, and the
                // third-person flag as 1 or 0, which the handler reads as true above 0.5.
                RpcPlayEffect(Fx.SpellEffectType.SaiInkBird, casterPawn.transform.position,
                    new Quaternion(duration, Mathf.Clamp(Cfg.SaiBirdSpeed.Value, 1f, 40f), Mathf.Clamp(Cfg.SaiBirdClimb.Value, 0.5f, 30f), Cfg.SaiBirdThirdPerson.Value ? 1f : 0f));
                Plugin.Log.LogInfo("Ink Bird for " + duration.ToString("0") + "s.");
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("Ink Bird failed: " + ex);
            }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == Fx.SpellEffectType.SaiScroll)
            {
                Fx.SaiScroll(position, rotation.x, Mathf.RoundToInt(rotation.y), rotation.z, Mathf.RoundToInt(rotation.w));
                return;
            }
            if (effectType == Fx.SpellEffectType.SaiInkBird)
            {
                // Each client finds the rider from the networked caster identity; with none, no
                // mount starts but the effect still counts as handled.
                Pawn riderWho = NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null;
                if (riderWho != null)
                {
                    MountFx.Begin<SaiInkBirdMount>(riderWho, rotation.x, rotation.y, rotation.z, rotation.w > 0.5f);
                }
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
