/*
 * Defines a voice-cast wand with four wood spells keyed HASHIRAMA_*, each given a config phrase by
 * Phrases and a description by SpellAbout. PickBase picks the first of three wand prefabs whose
 * network prop holds a VoiceSpell, and otherwise a push-spell wand. For each spell, Setup clones a
 * game spell's data under the new name, key, charges and recharge, strips its visuals, and borrows
 * events from the Tele Blast or Vento spell and from Aegis where they are present. Each data
 * object is stored both on its component and in SpellDataStore by spell type, and the spells are
 * installed in a fixed order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    ///  The Hashirama Wand: four Wood Release moves, lifted from the anime by name.
    ///  Charges live in the config file, no battery.
    ///
    ///   Wood Dragon:       a dragon of wood coils around what you aim at, holds it, and
    ///                      drains its health into you.
    ///   Deep Forest:       giant trees burst up where you aim, block the way and tangle.
    ///   Gate of God:       a row of red gates slams down in front of you.
    ///   Thousand Hands:    a wooden many-armed statue behind you pounds every monster
    ///                      around with giant wooden palms.
    /// </summary>
    internal sealed class HashiramaWandDef : CustomWand
    {
        public override string Id => "HashiramaWand";
        public override string NameKey => "HASHIRAMA_WAND_NAME";
        public override string DisplayName => Cfg.HashiramaWandName.Value;
        public override Color Tint => new Color(0.36f, 0.62f, 0.28f);

        public const string KeyWoodDragon = "HASHIRAMA_WOOD_DRAGON";
        public const string KeyDeepForest = "HASHIRAMA_DEEP_FOREST";
        public const string KeyGateOfGod = "HASHIRAMA_GATE_OF_GOD";
        public const string KeyThousandHands = "HASHIRAMA_THOUSAND_HANDS";

        protected override Type KeepSpellType => null;

        public override Dictionary<string, string> Phrases() => new Dictionary<string, string>
        {
            { KeyWoodDragon, Cfg.HashiramaDragonPhrase.Value },
            { KeyDeepForest, Cfg.HashiramaForestPhrase.Value },
            { KeyGateOfGod, Cfg.HashiramaGatePhrase.Value },
            { KeyThousandHands, Cfg.HashiramaHandsPhrase.Value }
        };

        public override Dictionary<string, string> SpellAbout() => new Dictionary<string, string>
        {
            { KeyWoodDragon, "A wooden dragon coils around the monster you aim at, holds it and drains its health into you." },
            { KeyDeepForest, "Giant trees burst up where you aim, block the way and tangle the monsters among them." },
            { KeyGateOfGod, "A row of red gates slams down in front of you and pins everything under them to the floor." },
            { KeyThousandHands, "A wooden many-armed statue grows up behind you and pounds every monster around with giant palms." }
        };

        protected override GameObject PickBase(Catalog catalog)
        {
            // Telekinesis is tried before Basics here. A prefab qualifies only if it exists and
            // has a NetworkPuppetWandProp whose Spell is a VoiceSpell.
            foreach (var n in new[] { "PropWandOfElements", "PropWandOfTelekinesis", "PropWandOfBasics" })
            {
                var prop = catalog.PrefabNamed(n);
                if (prop == null) continue;
                var netProp = prop.GetComponent<NetworkPuppetWandProp>();
                if (netProp != null && netProp.Spell is VoiceSpell) return prop;
            }
            // This fallback is used when none of the three prefabs qualifies.
            return catalog.WandWith<PushSpell>(null);
        }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // This fallback list starts with Tele Lock and leaves out Aegis. Null means none of
            // the four resolved, and Setup returns false before adding any component.
            var baseData = c.Data("SPELL_TEL_TELE_LOCK", "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_MINE");
            if (baseData == null)
            {
                Plugin.Log.LogError("Hashirama Wand: couldn't find any of the game's spells to base it on.");
                return false;
            }
            // burstBase may be null, so every use below checks it before reading its impact event.
            var burstBase = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");

            var spWoodDragon = tpl.AddComponent<HashiramaWoodDragonSpell>();
            // The clone source is Tele Lock or Ice Lock Frost, or baseData when neither resolves.
            // All four spells here pass the same trailing 1f.
            var woodDragonData = SpellDataStore.StripVisuals(
                SpellDataStore.Clone(c.Data("SPELL_TEL_TELE_LOCK", "SPELL_ICE_LOCK_FROST")
                    ?? baseData, "Wood Dragon", KeyWoodDragon,
                    Cfg.HashiramaDragonCharges.Value, Cfg.HashiramaDragonRecharge.Value, 1f));
            // Wood Dragon keeps its own impact event when the clone already has one, and takes the
            // burst spell's only when its own is null. The other three spells overwrite theirs
            // whenever the burst event is set.
            if (burstBase != null && woodDragonData.impactEvent.IsNull && !burstBase.impactEvent.IsNull)
                woodDragonData.impactEvent = burstBase.impactEvent;
            spWoodDragon.spellData = woodDragonData;
            SpellDataStore.Set(typeof(HashiramaWoodDragonSpell), woodDragonData);

            var spDeepForest = tpl.AddComponent<HashiramaDeepForestSpell>();
            var deepForestData = SpellDataStore.StripVisuals(
                SpellDataStore.Clone(c.Data("SPELL_BAS_TEMPEST", "SPELL_TEL_TELE_BLAST")
                    ?? baseData, "Deep Forest", KeyDeepForest,
                    Cfg.HashiramaForestCharges.Value, Cfg.HashiramaForestRecharge.Value, 1f));
            if (burstBase != null && !burstBase.impactEvent.IsNull) deepForestData.impactEvent = burstBase.impactEvent;
            spDeepForest.spellData = deepForestData;
            SpellDataStore.Set(typeof(HashiramaDeepForestSpell), deepForestData);

            var spGate = tpl.AddComponent<HashiramaGateOfGodSpell>();
            var gateData = SpellDataStore.StripVisuals(
                SpellDataStore.Clone(c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_TEMPEST")
                    ?? baseData, "Sage Art: Gate of God", KeyGateOfGod,
                    Cfg.HashiramaGateCharges.Value, Cfg.HashiramaGateRecharge.Value, 1f));
            if (burstBase != null && !burstBase.impactEvent.IsNull) gateData.impactEvent = burstBase.impactEvent;
            spGate.spellData = gateData;
            SpellDataStore.Set(typeof(HashiramaGateOfGodSpell), gateData);

            var spHands = tpl.AddComponent<HashiramaThousandHandsSpell>();
            var handsData = SpellDataStore.StripVisuals(
                SpellDataStore.Clone(c.Data("SPELL_BLS_AEGIS", "SPELL_TEL_TELE_LOCK")
                    ?? baseData, "Thousand Hands", KeyThousandHands,
                    Cfg.HashiramaHandsCharges.Value, Cfg.HashiramaHandsRecharge.Value, 1f));
            if (burstBase != null && !burstBase.impactEvent.IsNull) handsData.impactEvent = burstBase.impactEvent;
            // Aegis is fetched separately because the clone source may be Tele Lock or baseData
            // instead. Thousand Hands is the only spell here that gets both the burst impact event
            // and the Aegis cast event, the latter as its custom event.
            var handsAegis = c.Data("SPELL_BLS_AEGIS");
            if (handsAegis != null && !handsAegis.castEvent.IsNull) handsData.customEvent = handsAegis.castEvent;
            spHands.spellData = handsData;
            SpellDataStore.Set(typeof(HashiramaThousandHandsSpell), handsData);

            // This array fixes the order of the four spells in the voice spell's list; returning
            // true reports that the wand was built.
            voice.spells = new Spell[] { spWoodDragon, spDeepForest, spGate, spHands };
            return true;
        }
    }
}
