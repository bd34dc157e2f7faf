/*
 * On the server, casting starts a timed MachampBuffRunner whose hit callback multiplies incoming
 * damage on the caster, and adds the caster's netId to MachampShared.NoGuard until the runner's
 * Ended callback takes it out. The cast then sends one RPC carrying the caster id and duration.
 * Each client routes that code and the matching end code into MachampShared.Aura, and plays the
 * cast sound only for the start code.
 */
using System;
using Mirror;
using Mirror.RemoteCalls;
using YAPYAP;
using BepInEx;
using UnityEngine;
using HarmonyLib;
using UnityEngine.UI;
using FMODUnity;
using System.Collections.Generic;
using System.Reflection.Emit;

namespace JujutsuWand
{
    public class MachampNoGuardSpell : Spell
    {
        public override bool IsInstantCast => true;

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
                float t = Mathf.Clamp(Cfg.MachampNoGuardSeconds.Value, 1f, 300f);
                uint id = casterPawn.netId;
                MachampBuffRunner r = MachampBuffRunner.Begin(this, casterPawn, "noguard", t, Fx.MachampNoGuardEndCode, h =>
                {
                    // The multiplier is read again on each hit, so config changes apply while the
                    // buff runs; at 2, a 15-damage hit becomes 30.
                    float m = Mathf.Clamp(Cfg.MachampNoGuardDamageTaken.Value, 1f, 10f);
                    h.Damage = Mathf.RoundToInt(h.Damage * m);
                }, 150);
                MachampShared.NoGuard.Add(id);
                r.Ended = () => MachampShared.NoGuard.Remove(id);
                // The netId travels as a float in the quaternion's x slot and the duration in y,
                // which clients read back to find and time the aura.
                RpcPlayEffect((SpellEffectType)Fx.MachampNoGuardCode, casterPawn.transform.position, new Quaternion((float)id, t, 0f, 0f));
                Plugin.Log.LogInfo($"No Guard for {t:0}s.");
            }
            catch (Exception e) { Plugin.Log.LogError("No Guard failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            int ty = (int)effectType;
            if (ty == Fx.MachampNoGuardCode || ty == Fx.MachampNoGuardEndCode)
            {
                MachampShared.Aura(this, ty, Fx.MachampNoGuardCode, "noguard", rotation);
                if (ty == Fx.MachampNoGuardCode)
                {
                    Fx.PlaySound(spellData == null ? default : spellData.castEvent, position);
                }
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
