/*
 * Base for instant-cast spells that route networked effects through a subclass hook, with Awake
 * looking up spell data when none is set, before base setup. SvPoisoned sends a poison marker over
 * the same RpcPlayEffect call, packing target id, seconds and kind into the Quaternion. The effect
 * override unpacks that marker for Fx.SasoriPoisoned, sends every other code to OnEffect, and runs
 * the base handling only when OnEffect returns false.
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
    public abstract class SasoriSpellBase : Spell
    {
        public override bool IsInstantCast
        {
            get
            {
                return true;
            }
        }
        protected override void Awake()
        {
            if (spellData == null)
            {
                spellData = SpellDataStore.Get(this);
            }
            base.Awake();
        }
        public void SvPoisoned(uint targetId, Vector3 at, float seconds, int kind)
        {
            // x carries the target netId as a float. It reads back exactly only while ids stay
            // below 2^24.
            RpcPlayEffect((SpellEffectType)Fx.SasoriPoisonCode, at, new Quaternion(targetId, seconds, kind, 0f));
        }
        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            int code = (int)effectType;
            // The poison marker is handled before OnEffect, so subclasses never see code 10402.
            if (code == Fx.SasoriPoisonCode)
            {
                // Undoes the packing in SvPoisoned: x is rounded back to the id (42f gives 42) and
                // y is the seconds; z, the kind, isn't read here.
                Fx.SasoriPoisoned((uint)Mathf.RoundToInt(rotation.x), position, rotation.y);
                return;
            }
            try
            {
                if (OnEffect(code, position, rotation))
                {
                    return;
                }
            }
            catch (Exception ex)
            {
                // A throwing OnEffect is logged, and the base handling is skipped as well.
                Plugin.Log.LogWarning("Sasori Wand effect failed: " + ex.Message);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
        protected abstract bool OnEffect(int code, Vector3 position, Quaternion rotation);
    }
}
