/*
 * Fires a single server-side killing shot along the caster's aim and then plays a beam on every
 * client. On activation the server casts for a target, kills the first hero (only with friendly
 * fire on), unprotected monster or breakable valuable it finds, and records whether anything died.
 * It then sends one effect RPC that packs the wand tip into a Quaternion's x, y and z and the kill
 * flag into w, and the RPC handler unpacks that same layout to draw the beam and play the impact
 * sound.
 */
using System;
using BepInEx.Logging;
using FMODUnity;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Unforgivable Curse III: Avada Kedavra ======================================
    //
    // One shot, straight down this wand's crosshair, as far on as it reaches. The
    // first thing it finds dies: a hero (friendly fire has to be on), a monster
    // or a breakable valuable - or nothing, and the miss is logged.
    public class NamelessAvadaSpell : Spell
    {
        private const int AvadaEffect = Fx.NamelessAvadaCode;

        public override bool IsInstantCast => true;

        protected override void Awake()
        {
            // spellData is filled in only when nothing was assigned, and before base.Awake is
            // called.
            if (spellData == null)
            {
                spellData = SpellDataStore.Get(this);
            }
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // Only the server picks the target and applies the kill; clients learn the outcome
            // from the RPC.
            if (!NetworkServer.active || casterPawn == null)
            {
                return;
            }
            try
            {
                Vector3 from = casterPawn.LookOrigin;
                Vector3 dir = casterPawn.AimDirection;
                // An aim vector with squared length below 0.0001 cannot be normalized usefully, so
                // the body's forward direction is used instead.
                if (dir.sqrMagnitude < 0.0001f)
                {
                    dir = casterPawn.transform.forward;
                }
                dir.Normalize();
                // For example, a configured 300 becomes 150 and a configured 2 becomes 5.
                float range = Mathf.Clamp(Cfg.NamelessAvadaRange.Value, 5f, 150f);

                bool killed = false;
                Combat.TargetHit hit = Combat.CastForTarget(NetworkcasterIdentity, netIdentity, from, dir, range, 0.8f);
                // The branches exclude each other. A hero hit while friendly fire is off counts as
                // a miss and is not passed on to the monster or prop checks.
                if (hit.Player != null)
                {
                    if (Cfg.FriendlyFire.Value)
                    {
                        Combat.KillPlayer(hit.Player, NetworkcasterIdentity, dir);
                        killed = true;
                    }
                }
                else if (hit.Npc != null && !Combat.IsProtectedNpc(hit.Npc))
                {
                    hit.Npc.SvKill(false, NetworkcasterIdentity);
                    killed = true;
                }
                else if (hit.Obstacle != null)
                {
                    // Only what Combat counts as a breakable valuable.
                    NetworkPhysicsPropDestroy prop = hit.Obstacle.GetComponentInParent<NetworkPhysicsPropDestroy>();
                    if (Combat.IsBreakable(prop, Combat.BreakValuables))
                    {
                        Combat.DamageProp(prop, 100000, dir * 4f, NetworkcasterIdentity);
                        killed = true;
                    }
                }

                NetworkPuppetWandProp prop2 = GetComponent<NetworkPuppetWandProp>();
                Vector3 tip = prop2 != null && prop2.VFXTip != null ? prop2.VFXTip.position : from;
                // The Quaternion is only a carrier here. It holds the tip position, or the look
                // origin when the wand prop or its VFX tip is missing, with w set to 1 for a kill
                // and 0 for a miss.
                RpcPlayEffect((SpellEffectType)AvadaEffect, hit.Point, new Quaternion(tip.x, tip.y, tip.z, killed ? 1f : 0f));
                Plugin.Log.LogInfo(killed ? "Avada Kedavra hit its target." : "Avada Kedavra missed.");
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Avada Kedavra failed: " + e);
            }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == AvadaEffect)
            {
                Vector3 tip = new Vector3(rotation.x, rotation.y, rotation.z);
                // A w above 0.5 tells the 1 sent for a kill apart from the 0 sent for a miss.
                Fx.AvadaBeam(tip, position, rotation.w > 0.5f);
                Fx.PlaySound(spellData != null ? spellData.impactEvent : default, position);
                return;
            }
            // Every other effect code goes to the base handler.
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
