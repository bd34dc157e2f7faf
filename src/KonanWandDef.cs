/*
 * Defines a four-spell wand from four key constants that link the spoken phrases, the descriptions
 * and the spell data. PickBase chooses the template wand prefab. Setup then adds one spell
 * component per key to that template and builds a spell data record for each by cloning, stripping
 * visuals, patching events and registering it by spell type. It ends by setting the voice spell's
 * list. If no fallback spell data is found, Setup returns false before adding any component.
 */
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    internal sealed class KonanWandDef : CustomWand
    {
        public override string Id { get { return "KonanWand"; } }
        public override string NameKey { get { return "KONAN_WAND_NAME"; } }
        /// <summary>
        /// DisplayName reads the config entry on every access, so a changed config value shows up
        /// on the next read rather than being fixed when the wand is created.
        /// </summary>
        public override string DisplayName { get { return Cfg.KonanWandName.Value; } }
        public override Color Tint { get { return new Color(0.78f, 0.74f, 1f, 1f); } }
        protected override System.Type KeepSpellType { get { return null; } }

        /// <summary>
        /// These keys appear once in Phrases, once in SpellAbout and once in Setup. Dictionary.Add
        /// throws on a repeated key, so the four constants must stay distinct.
        /// </summary>
        public const string KeyShuriken = "KONAN_PAPER_SHURIKEN";
        public const string KeyWings = "KONAN_PAPER_WINGS";
        public const string KeyDispersal = "KONAN_PAPER_DISPERSAL";
        public const string KeyOcean = "KONAN_PAPER_OCEAN";

        /// <summary>
        /// Phrase text comes from config while the keys stay constant, so players can change what
        /// they say without breaking the link to each spell.
        /// </summary>
        public override Dictionary<string, string> Phrases()
        {
            var d = new Dictionary<string, string>();
            d.Add(KeyShuriken, Cfg.KonanShurikenPhrase.Value);
            d.Add(KeyWings, Cfg.KonanWingsPhrase.Value);
            d.Add(KeyDispersal, Cfg.KonanDispersalPhrase.Value);
            d.Add(KeyOcean, Cfg.KonanOceanPhrase.Value);
            return d;
        }

        public override Dictionary<string, string> SpellAbout()
        {
            var d = new Dictionary<string, string>();
            d.Add(KeyShuriken, "A stream of razor-sharp paper shuriken cuts whatever your crosshair is on.");
            d.Add(KeyWings, "Huge paper wings unfold from your back and you fly. Say it again to fold them away.");
            d.Add(KeyDispersal, "Scatter into a cloud of paper that nothing can hurt, fly it anywhere, and reform. Say it again to reform.");
            d.Add(KeyOcean, "The floor around you becomes a sea of paper tags that keep exploding for several seconds.");
            return d;
        }

        /// <summary>
        /// Tries the three prefabs in order and takes the first one whose NetworkPuppetWandProp
        /// holds a VoiceSpell, the component Setup fills. For example, if the first prefab is
        /// absent and the second's spell is not a VoiceSpell, the third is checked. If none
        /// qualifies, it falls back to the wand carrying a PushSpell.
        /// </summary>
        protected override GameObject PickBase(Catalog catalog)
        {
            var order = new[] { "PropWandOfBlessed", "PropWandOfAstral", "PropWandOfBasics" };
            foreach (var n in order)
            {
                var go = catalog.PrefabNamed(n);
                if (go == null) continue;
                var w = go.GetComponent<NetworkPuppetWandProp>();
                if (w != null && w.Spell is VoiceSpell) return go;
            }
            return catalog.WandWith<PushSpell>();
        }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // safeSpell is the last-resort source for every clone below. A null result means none
            // of the named spells resolved, and Setup logs and stops before touching the template.
            var safeSpell = c.Data("SPELL_BAS_VENTO", "SPELL_TEL_TELE_BLAST", "SPELL_FIR_MINE", "SPELL_BLS_AEGIS");
            if (safeSpell == null)
            {
                Plugin.Log.LogError("Konan Wand: couldn't find any of the game's spells to base it on.");
                return false;
            }
            // impactBase may be null. It is used only to fill in an impact event on the shuriken
            // data when the clone lacks one.
            var impactBase = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_BALLS");

            var shuriken = tpl.AddComponent<KonanPaperShurikenSpell>();
            // Each spell runs through the same steps: add the component, clone its source data
            // with display name, key, config charges, recharge and a per-spell float (0.3 here,
            // 0.5 for wings and dispersal, 1 for ocean), then strip visuals. Next come any event
            // patches, assignment to the component and registration by type. The ?? falls back to
            // safeSpell when none of the preferred sources is found.
            var shurikenData = SpellDataStore.Clone(
                c.Data("SPELL_BAS_VENTO", "SPELL_TEL_TELE_BLAST") ?? safeSpell,
                "Paper Shuriken", KeyShuriken,
                Cfg.KonanShurikenCharges.Value, Cfg.KonanShurikenRecharge.Value, 0.3f);
            shurikenData = SpellDataStore.StripVisuals(shurikenData);
            // This check runs on the stripped record. Only an impact event that is still null
            // there is filled from impactBase, and nothing changes when impactBase is null.
            if (shurikenData.impactEvent.IsNull && impactBase != null) shurikenData.impactEvent = impactBase.impactEvent;
            shuriken.spellData = shurikenData;
            SpellDataStore.Set(typeof(KonanPaperShurikenSpell), shurikenData);

            var wings = tpl.AddComponent<KonanPaperWingsSpell>();
            var wingsData = SpellDataStore.Clone(
                c.Data("SPELL_BAS_UPDOG", "SPELL_TEL_FLOAT_DOG", "SPELL_TEL_TELE_FLOAT") ?? safeSpell,
                "Paper Wings", KeyWings,
                Cfg.KonanWingsCharges.Value, Cfg.KonanWingsRecharge.Value, 0.5f);
            wingsData = SpellDataStore.StripVisuals(wingsData);
            wings.spellData = wingsData;
            SpellDataStore.Set(typeof(KonanPaperWingsSpell), wingsData);

            var dispersal = tpl.AddComponent<KonanPaperDispersalSpell>();
            var dispersalData = SpellDataStore.Clone(
                c.Data("SPELL_ILU_POOF", "SPELL_ARC_BLINK", "SPELL_BAS_UPDOG") ?? safeSpell,
                "Paper Dispersal", KeyDispersal,
                Cfg.KonanDispersalCharges.Value, Cfg.KonanDispersalRecharge.Value, 0.5f);
            dispersalData = SpellDataStore.StripVisuals(dispersalData);
            dispersal.spellData = dispersalData;
            SpellDataStore.Set(typeof(KonanPaperDispersalSpell), dispersalData);

            var ocean = tpl.AddComponent<KonanPaperOceanSpell>();
            var oceanData = SpellDataStore.Clone(
                c.Data("SPELL_FIR_MINE", "SPELL_FIR_BALLS") ?? safeSpell,
                "Paper Ocean", KeyOcean,
                Cfg.KonanOceanCharges.Value, Cfg.KonanOceanRecharge.Value, 1f);
            oceanData = SpellDataStore.StripVisuals(oceanData);
            // The ocean borrows another spell's cast event as its custom event, but only when that
            // spell exists and its cast event is set. Otherwise the clone keeps its own
            // customEvent.
            var auraEvent = c.Data("SPELL_BLS_AEGIS");
            if (auraEvent != null && !auraEvent.castEvent.IsNull) oceanData.customEvent = auraEvent.castEvent;
            ocean.spellData = oceanData;
            // Only the ocean spell takes a secret flag, read from config.
            ocean.isSecret = Cfg.KonanOceanSecret.Value;
            SpellDataStore.Set(typeof(KonanPaperOceanSpell), oceanData);

            // The array order fixes the order of the spells inside the voice spell. Setup returns
            // true only after this list has been set.
            voice.spells = new Spell[] { shuriken, wings, dispersal, ocean };
            return true;
        }
    }
}
