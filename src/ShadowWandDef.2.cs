/*
 * Defines the purple Shadow Magician wand, with four support casts on a voice-spell wand prefab.
 * Setup gates on finding any of four game spells and uses that spell as the fallback source for
 * every cast's cloned data. Only Raise Dead also takes an impact event, from a separate optional
 * lookup, and a secret flag from config. Each clone is stripped of visuals, assigned to its
 * component and registered in SpellDataStore by type before the voice spell gets the four
 * components.
 */
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;

namespace JujutsuWand

{
    internal sealed class ShadowWandDef : CustomWand
    {
        // Each cast uses its own name.
        public const string KeyHealBat = "SHADOW_HEAL_ME_PLEASE";
        public const string KeyHealPulse = "SHADOW_HEAL_PULSE";
        public const string KeyRevive = "SHADOW_REVIVE";
        /// <summary>
        /// The keys are shared between Phrases and the Clone calls in Setup; KeyHealBat's string
        /// differs from its constant's name, so search by value when tracing it.
        /// </summary>
        public const string KeyRaiseDead = "SHADOW_RAISE_DEAD";

        public override string Id { get { return "ShadowMagicianWand"; } }
        public override string NameKey { get { return "SHADOW_WAND_NAME"; } }
        public override string DisplayName { get { return Cfg.ShadowWandName.Value; } }
        public override Color Tint { get { return new Color(0.42f, 0.24f, 0.62f, 1f); } }

        protected override Type KeepSpellType { get { return null; } }

        public override Dictionary<string, string> Phrases()
        {
            Dictionary<string, string> d = new Dictionary<string, string>();
            d.Add(KeyHealBat, Cfg.HealBatPhrase.Value);
            d.Add(KeyHealPulse, Cfg.HealPulsePhrase.Value);
            d.Add(KeyRevive, Cfg.RevivePhrase.Value);
            d.Add(KeyRaiseDead, Cfg.RaiseDeadPhrase.Value);
            return d;
        }

        protected override GameObject PickBase(Catalog catalog)
        {
            // Voice-spell wands only, falling back to any wand with the push spell.
            string[] names = { "PropWandOfBlessed", "PropWandOfMinorArcanes", "PropWandOfBasics" };
            // The first listed prefab whose NetworkPuppetWandProp holds a VoiceSpell is returned;
            // if none qualify, the push-spell wand is used.
            foreach (string n in names)
            {
                GameObject go = catalog.PrefabNamed(n);
                if (go == null) continue;
                YAPYAP.NetworkPuppetWandProp p = go.GetComponent<YAPYAP.NetworkPuppetWandProp>();
                if (p != null && p.Spell is YAPYAP.VoiceSpell) return go;
            }
            return catalog.WandWith<YAPYAP.PushSpell>(null);
        }

        protected override bool Setup(GameObject tpl, YAPYAP.VoiceSpell voice, Catalog c)
        {
            // If none of these four ids resolves, Setup logs an error and returns false before any
            // component is added.
            YAPYAP.SpellData boomData = c.Data("SPELL_BLS_AEGIS", "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_MINE");
            if (boomData == null) { Plugin.Log.LogError("Shadow Magician Wand: couldn't find any of the game's spells to base it on."); return false; }
            // plainData has no fallback and may be null; only Raise Dead uses it, behind the null
            // check below.
            YAPYAP.SpellData plainData = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");

            ShadowHealBatSpell healBat = tpl.AddComponent<ShadowHealBatSpell>();
            YAPYAP.SpellData hbSd = SpellDataStore.StripVisuals(
                SpellDataStore.Clone(c.Data("SPELL_BLS_BUB_ANA", "SPELL_BLS_MERCI") ?? boomData,
                    "Heal Me Please", KeyHealBat, Cfg.HealBatCharges.Value, Cfg.HealBatRecharge.Value, 1f));
            healBat.spellData = hbSd;
            SpellDataStore.Set(typeof(ShadowHealBatSpell), hbSd);

            ShadowHealPulseSpell healPulse = tpl.AddComponent<ShadowHealPulseSpell>();
            YAPYAP.SpellData hpSd = SpellDataStore.StripVisuals(
                SpellDataStore.Clone(c.Data("SPELL_BLS_MERCI", "SPELL_BLS_AEGIS") ?? boomData,
                    "Heal Pulse", KeyHealPulse, Cfg.HealPulseCharges.Value, Cfg.HealPulseRecharge.Value, 1f));
            healPulse.spellData = hpSd;
            SpellDataStore.Set(typeof(ShadowHealPulseSpell), hpSd);

            ShadowReviveSpell revive = tpl.AddComponent<ShadowReviveSpell>();
            YAPYAP.SpellData rvSd = SpellDataStore.StripVisuals(
                SpellDataStore.Clone(c.Data("SPELL_BLS_REVIVE", "SPELL_BLS_AEGIS") ?? boomData,
                    "Revive", KeyRevive, Cfg.ReviveCharges.Value, Cfg.ReviveRecharge.Value, 1f));
            revive.spellData = rvSd;
            SpellDataStore.Set(typeof(ShadowReviveSpell), rvSd);

            ShadowRaiseDeadSpell raise = tpl.AddComponent<ShadowRaiseDeadSpell>();
            YAPYAP.SpellData ktSd = SpellDataStore.StripVisuals(
                SpellDataStore.Clone(c.Data("SPELL_ILU_ECHO_ME", "SPELL_ARC_LUX_ANA") ?? boomData,
                    "Raise Dead", KeyRaiseDead, Cfg.RaiseDeadCharges.Value, Cfg.RaiseDeadRecharge.Value, 1f));
            // Raise Dead's impact event comes from plainData only when plainData exists and its
            // event is set.
            if (plainData != null && !plainData.impactEvent.IsNull) ktSd.impactEvent = plainData.impactEvent;
            raise.spellData = ktSd;
            // The secret flag is read from config once here, when the template is set up.
            raise.isSecret = Cfg.RaiseDeadSecret.Value;
            SpellDataStore.Set(typeof(ShadowRaiseDeadSpell), ktSd);

            // The components go to the voice spell in this order: Heal Bat, Heal Pulse, Revive,
            // Raise Dead.
            voice.spells = new YAPYAP.Spell[] { healBat, healPulse, revive, raise };
            return true;
        }
    }
}
