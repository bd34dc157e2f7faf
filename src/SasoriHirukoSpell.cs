/*
 * Puts the caster inside a puppet for a set time; casting again while inside climbs out. On the
 * server, activation either ends the existing runner or starts a new one with a clamped duration.
 * The runner reports entering, exiting and stabbing through the Sv methods, which broadcast effect
 * codes with their data packed into a quaternion. OnEffect decodes those codes on every client: it
 * plays the visuals, and for the local player it applies the slow and the third-person camera hold
 * or releases them. Save is called before activation, Keep on the climb-out path, and Restore on
 * deactivate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using FMODUnity;
using HarmonyLib;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.VFX;
using YAPYAP;
using System.Reflection.Emit;

namespace JujutsuWand
{
    public class SasoriHirukoSpell : SasoriSpellBase
    {
        public const string CameraKey = "SasoriHiruko";
        private readonly FreeRecast free = new FreeRecast();
        public override void OnSpellDeactivate()
        {
            base.OnSpellDeactivate();
            free.Restore(this);
        }
        public override bool CanCast()
        {
            // While the caster is already inside, the server skips base.CanCast. It requires only
            // that no cast is in progress, the spell is off cooldown and it is initialized, so the
            // climb-out recast stays available.
            if (NetworkServer.active && NetworkcasterIdentity != null && SasoriHirukoRunner.For(NetworkcasterIdentity.GetComponent<Pawn>()) != null)
            {
                return !isCasting && !base.IsOnCooldown && isInitialized;
            }
            return base.CanCast();
        }
        public override void OnSpellActivate()
        {
            free.Save(this);
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null)
            {
                return;
            }
            try
            {
                SasoriHirukoRunner inside = SasoriHirukoRunner.For(casterPawn);
                if (inside != null)
                {
                    // A second cast while inside ends the puppet instead of starting another one.
                    inside.End("climbed out");
                    free.Keep(this);
                    return;
                }
                // The configured duration is clamped to 2–600 s.
                float duration = Mathf.Clamp(Cfg.SasoriHirukoDuration.Value, 2f, 600f);
                SasoriHirukoRunner.Begin(this, casterPawn, NetworkcasterIdentity, duration);
                Plugin.Log.LogInfo("Hiruko: inside the puppet for " + duration.ToString("0") + "s.");
            }
            catch (Exception ex)
            {
                // A failure while starting or ending is logged and not rethrown.
                Plugin.Log.LogError("Hiruko failed: " + ex);
            }
        }
        public void SvEnter(Pawn pawn, float duration)
        {
            // Payload: x is the pawn's net id, y the duration, z the speed clamped to 0.1–1, and w
            // is 1 when third-person view is on.
            RpcPlayEffect((SpellEffectType)Fx.SasoriHirukoCode, pawn.transform.position, new Quaternion(pawn.netId, duration, Mathf.Clamp(Cfg.SasoriHirukoSpeed.Value, 0.1f, 1f), Cfg.SasoriHirukoThirdPerson.Value ? 1f : 0f));
        }
        public void SvExit(uint pawnId, Vector3 at)
        {
            RpcPlayEffect((SpellEffectType)Fx.SasoriHirukoEndCode, at, new Quaternion(pawnId, 0f, 0f, 0f));
        }
        public void SvStab(uint pawnId, Vector3 target)
        {
            RpcPlayEffect((SpellEffectType)Fx.SasoriHirukoStabCode, target, new Quaternion(pawnId, 0f, 0f, 0f));
        }
        protected override bool OnEffect(int code, Vector3 position, Quaternion rotation)
        {
            if (code == Fx.SasoriHirukoCode)
            {
                // The net id is rounded before lookup. If the pawn cannot be found, the code is
                // still treated as handled.
                Pawn pawn = SakuraHeal.PawnById((uint)Mathf.RoundToInt(rotation.x));
                if (pawn == null)
                {
                    return true;
                }
                // The visuals last at least 1 s. The local player's slow outlasts them by 1 s and
                // the camera hold by 0.5 s.
                float seconds = Mathf.Max(1f, rotation.y);
                Fx.SasoriHiruko(pawn, seconds);
                if (pawn.isLocalPlayer)
                {
                    SasoriSlow.Apply(pawn, rotation.z, seconds + 1f);
                    if (rotation.w > 0.5f)
                    {
                        ThirdPersonHold.Hold(pawn, CameraKey, seconds + 0.5f);
                    }
                }
                return true;
            }
            if (code == Fx.SasoriHirukoEndCode)
            {
                int exitId = Mathf.RoundToInt(rotation.x);
                Fx.SasoriHirukoEnd((uint)exitId, position);
                Pawn exiting = SakuraHeal.PawnById((uint)exitId);
                // Only the exiting pawn's own client removes its slow and releases the camera key.
                if (exiting != null && exiting.isLocalPlayer)
                {
                    SasoriSlow.Remove(exiting);
                    ThirdPersonHold.Release(exiting, CameraKey);
                }
                return true;
            }
            if (code == Fx.SasoriHirukoStabCode)
            {
                int puppetId = Mathf.RoundToInt(rotation.x);
                Vector3 at = position;
                // Without spell data the stab uses a default sound reference.
                EventReference stabSound = spellData != null ? spellData.impactEvent : default(EventReference);
                Fx.SasoriHirukoStab((uint)puppetId, at, stabSound);
                return true;
            }
            // Returns false for any other code.
            return false;
        }
    }
}
