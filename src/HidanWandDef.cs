/*
 * Defines a five-spell wand in the same way as the other wand definitions. A base prefab is chosen
 * from a preference list, and each spell component receives a cloned, visual-stripped SpellData
 * that is also stored by type. A separate hit SpellData supplies an impact sound to spells whose
 * source lacks one and is the direct source for the two self-stab spells. Setup gives up before
 * touching the template when no base spell data exists.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;
using FMODUnity;

namespace JujutsuWand
{
    /// <summary>Hidan's Wand: Scythe, Jashin Ritual, Immortality, Cut Self and (secret) Baker.</summary>
    internal sealed class HidanWandDef : CustomWand
    {
        public override string Id { get { return "HidanWand"; } }
        public override string NameKey { get { return "HIDAN_WAND_NAME"; } }
        public override string DisplayName { get { return Cfg.HidanWandName.Value; } }
        public override Color Tint { get { return new Color(.62f, .1f, .12f); } }
        protected override Type KeepSpellType { get { return null; } }

        public const string KeyScythe = "HIDAN_SCYTHE_THROW";
        public const string KeyRitual = "HIDAN_JASHIN_RITUAL";
        public const string KeyImmortality = "HIDAN_IMMORTALITY";
        public const string KeyCut = "HIDAN_CUT_SELF";
        public const string KeyBaker = "HIDAN_BAKER";

        /// <summary>
        /// Built fresh on each call, so the configured phrases are read when asked for.
        /// </summary>
        public override Dictionary<string, string> Phrases()
        {
            return new Dictionary<string, string>
            {
                { KeyScythe, Cfg.HidanScythePhrase.Value },
                { KeyRitual, Cfg.HidanRitualPhrase.Value },
                { KeyImmortality, Cfg.HidanImmortalityPhrase.Value },
                { KeyCut, Cfg.HidanCutPhrase.Value },
                { KeyBaker, Cfg.HidanBakerPhrase.Value }
            };
        }
        public override Dictionary<string, string> SpellAbout()
        {
            return new Dictionary<string, string>
            {
                { KeyScythe, "Throw your scythe on its cable: it loops through everything in front of you and comes back." },
                { KeyRitual, "Link yourself to the monster you aim at. While you stand in the ritual circle, every hit you take, it takes too." },
                { KeyImmortality, "For two and a half minutes your health can't drop below 1." },
                { KeyCut, "Stab yourself. It hurts you, and through the ritual it hurts your target." },
                { KeyBaker, "With Immortality on, stab yourself thirteen times in a row." }
            };
        }

        protected override GameObject PickBase(Catalog catalog)
        {
            // The preferred order differs from the other wands; the first existing prefab carrying
            // a VoiceSpell wins, with the PushSpell wand as the fallback.
            string[] order = { "PropWandOfGrotesque", "PropWandOfDestruction", "PropWandOfFire", "PropWandOfBasics" };
            foreach (string n in order)
            {
                GameObject p = catalog.PrefabNamed(n);
                if (p == null) continue;
                NetworkPuppetWandProp prop = p.GetComponent<NetworkPuppetWandProp>();
                if (prop != null && prop.Spell is VoiceSpell) return p;
            }
            return catalog.WandWith<PushSpell>(null);
        }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // A null result means none of these game spells exist; returning false leaves the
            // template without any added components.
            SpellData baseData = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_MINE");
            if (baseData == null) { Plugin.Log.LogError("Hidan Wand: couldn't find any of the game's spells to base it on."); return false; }
            // Falls back to baseData, which has already been checked, so hit is never null from
            // here on.
            SpellData hit = c.Data("SPELL_TEL_TELE_BLAST") ?? baseData; // a hit-based spell with a nice impact sound

            // Spell 1 - Scythe Throw: a scythe that flies out, loops through, and comes back.
            HidanScytheSpell scythe = tpl.AddComponent<HidanScytheSpell>();
            // The optional last argument to Clone is passed here and for Cut Self, while the other
            // three spells leave it out.
            SpellData scytheData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data("SPELL_BAS_TEMPEST", "SPELL_BAS_VENTO") ?? baseData, "Scythe Throw", KeyScythe,
                Cfg.HidanScytheCharges.Value, Cfg.HidanScytheRecharge.Value, 0.5f));
            // The sound is filled only when the clone has none and hit has one, so a clone with
            // its own impact sound keeps it.
            if (scytheData.impactEvent.IsNull && !hit.impactEvent.IsNull) scytheData.impactEvent = hit.impactEvent;
            scythe.spellData = scytheData;
            SpellDataStore.Set(typeof(HidanScytheSpell), scytheData);

            // Spell 2 - Jashin Ritual: a circle at the aimed target; your hits pass into them.
            HidanRitualSpell ritual = tpl.AddComponent<HidanRitualSpell>();
            SpellData ritualData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data("SPELL_ILU_ECHO_ME", "SPELL_ARC_LUX_ANA", "SPELL_TEL_TELE_LOCK") ?? baseData, "Jashin Ritual", KeyRitual,
                Cfg.HidanRitualCharges.Value, Cfg.HidanRitualRecharge.Value));
            // Same rule as Scythe Throw: borrow hit's impact sound only where the clone lacks one.
            if (ritualData.impactEvent.IsNull && !hit.impactEvent.IsNull) ritualData.impactEvent = hit.impactEvent;
            ritual.spellData = ritualData;
            SpellDataStore.Set(typeof(HidanRitualSpell), ritualData);

            // Spell 3 - Immortality: health can't drop below 1.
            HidanImmortalitySpell immortality = tpl.AddComponent<HidanImmortalitySpell>();
            SpellData immortalityData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data("SPELL_BLS_AEGIS", "SPELL_FIR_LEGS") ?? baseData, "Immortality", KeyImmortality,
                Cfg.HidanImmortalityCharges.Value, Cfg.HidanImmortalityRecharge.Value));
            immortality.spellData = immortalityData;
            SpellDataStore.Set(typeof(HidanImmortalitySpell), immortalityData);

            // Spell 4 - Cut Self: hurts you, and through the ritual hurts your target.
            HidanCutSelfSpell cut = tpl.AddComponent<HidanCutSelfSpell>();
            // Cut Self and Baker clone hit directly instead of asking Data for alternatives, so
            // both inherit its impact sound.
            SpellData cutData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                hit, "Cut Self", KeyCut, Cfg.HidanCutCharges.Value, Cfg.HidanCutRecharge.Value, 0.4f));
            cut.spellData = cutData;
            SpellDataStore.Set(typeof(HidanCutSelfSpell), cutData);

            // Spell 5 (secret) - Baker: thirteen self-stabs in a row under Immortality.
            HidanBakerSpell baker = tpl.AddComponent<HidanBakerSpell>();
            SpellData bakerData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                hit, "Baker", KeyBaker, Cfg.HidanBakerCharges.Value, Cfg.HidanBakerRecharge.Value));
            baker.spellData = bakerData;
            // Secrecy is read from config for the last spell only.
            baker.isSecret = Cfg.HidanBakerSecret.Value;
            SpellDataStore.Set(typeof(HidanBakerSpell), bakerData);

            // The array order is the order of spells on the wand, replacing the base VoiceSpell's
            // own list.
            voice.spells = new Spell[] { scythe, ritual, immortality, cut, baker };
            return true;
        }
    }
}
