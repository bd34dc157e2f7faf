/*
 * Builds a custom wand with five spells. PickBase chooses which game wand prefab to build on.
 * Setup adds five spell components to that template. Each component gets a clone of an existing
 * game spell's data, with its visuals stripped and the configured charges and recharge applied,
 * and that data is registered in SpellDataStore under the spell's type. The five spells are then
 * listed on the voice spell. Phrases and SpellAbout use the same five keys to give each spell its
 * configured spoken phrase and a fixed description.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // =============================================================== WAND DEF

    internal sealed class BellatrixWandDef : CustomWand
    {
        public override string Id => "BellatrixWand";
        public override string NameKey => "BELLATRIX_WAND_NAME";
        /// <summary>
        /// DisplayName reads configuration each time it is called, so it always reflects the
        /// current config entry, while Id and NameKey are fixed strings.
        /// </summary>
        public override string DisplayName => Cfg.BellatrixWandName.Value;
        public override Color Tint => new Color(0.42f, 0.30f, 0.48f);

        protected override Type KeepSpellType => null;

        /// <summary>
        /// Each key links one spell's phrase, its description and the key passed to
        /// SpellDataStore.Clone in Setup. All three places use the same constant.
        /// </summary>
        public const string KeyIncendio = "BELLATRIX_INCENDIO";
        public const string KeyDagger = "BELLATRIX_SILVER_DAGGER";
        public const string KeyCackle = "BELLATRIX_CACKLE";
        public const string KeyMark = "BELLATRIX_MORSMORDRE";
        public const string KeyGeminio = "BELLATRIX_GEMINIO";

        public override Dictionary<string, string> Phrases()
        {
            Dictionary<string, string> d = new Dictionary<string, string>();
            // The phrases come from configuration when Phrases is called, not when the wand is set
            // up.
            d[KeyIncendio] = Cfg.BellatrixIncendioPhrase.Value;
            d[KeyDagger] = Cfg.BellatrixDaggerPhrase.Value;
            d[KeyCackle] = Cfg.BellatrixCacklePhrase.Value;
            d[KeyMark] = Cfg.BellatrixMarkPhrase.Value;
            d[KeyGeminio] = Cfg.BellatrixGeminioPhrase.Value;
            return d;
        }

        public override Dictionary<string, string> SpellAbout()
        {
            Dictionary<string, string> d = new Dictionary<string, string>();
            d[KeyIncendio] =
                "A stream of fire: monsters burn, objects catch alight, and burning furniture sets what's next to it on fire.";
            d[KeyDagger] =
                "A silver dagger bounces between three targets, then lands on the floor. Pick it up to get a charge back.";
            d[KeyCackle] = "A shrieking laugh: every monster on the map comes for you for 5 seconds.";
            d[KeyMark] =
                "A sigil rises over the room you aim at, telling how many monsters and how much gold are inside.";
            d[KeyGeminio] = "Copy the loot, wand or chest under your crosshair.";
            return d;
        }

        protected override GameObject PickBase(Catalog catalog)
        {
            // Candidates are tried in order, and a prefab is accepted only if it exists and its
            // NetworkPuppetWandProp holds a VoiceSpell. For example, if PropWandOfElements is
            // missing, PropWandOfBasics is checked next.
            string[] preferred = new string[] { "PropWandOfElements", "PropWandOfBasics", "PropWandOfTelekinesis" };
            for (int i = 0; i < preferred.Length; i++)
            {
                GameObject prefab = catalog.PrefabNamed(preferred[i]);
                if (prefab == null) continue;
                NetworkPuppetWandProp prop = prefab.GetComponent<NetworkPuppetWandProp>();
                if (prop != null && prop.Spell is VoiceSpell) return prefab;
            }

            // If none of the three candidates qualifies, the result is whatever
            // WandWith<PushSpell> returns for a null argument.
            return catalog.WandWith<PushSpell>(null);
        }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // fallback is the base for any spell whose own candidates are all missing. If none of
            // these four ids yields data, Setup logs an error and returns false before any
            // component is added to tpl.
            SpellData fallback = c.Data("SPELL_FIR_MINE", "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_BLS_AEGIS");
            if (fallback == null) { Plugin.Log.LogError("Bellatrix Wand: couldn't find any of the game's spells to base it on."); return false; }

            // bl is not given a fallback and may be null, so its use below is guarded.
            SpellData bl = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");   // impact event

            BellatrixIncendioSpell incendio = tpl.AddComponent<BellatrixIncendioSpell>();
            // Every spell follows the same steps: add the component, clone a base SpellData under
            // a new name and key with the configured charges and recharge, strip its visuals,
            // assign it to the component, and register it by the spell's type.
            SpellData incendioData = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_FIR_MINE", "SPELL_FIR_LEGS") ?? fallback, "Incendio", KeyIncendio,
                Cfg.BellatrixIncendioCharges.Value, Cfg.BellatrixIncendioRecharge.Value, 1f));
            incendio.spellData = incendioData;
            SpellDataStore.Set(typeof(BellatrixIncendioSpell), incendioData);

            BellatrixDaggerSpell dagger = tpl.AddComponent<BellatrixDaggerSpell>();
            SpellData daggerBase = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO") ?? fallback;
            SpellData daggerData = SpellDataStore.StripVisuals(SpellDataStore.Clone(daggerBase, "Silver Dagger", KeyDagger,
                Cfg.BellatrixDaggerCharges.Value, Cfg.BellatrixDaggerRecharge.Value, 1f));
            // The dagger keeps its cloned base's impact event unless bl exists and has a non-null
            // one, which then replaces it.
            if (bl != null && !bl.impactEvent.IsNull) daggerData.impactEvent = bl.impactEvent;
            dagger.spellData = daggerData;
            SpellDataStore.Set(typeof(BellatrixDaggerSpell), daggerData);

            BellatrixCackleSpell cackle = tpl.AddComponent<BellatrixCackleSpell>();
            SpellData cackleBase = c.Data("SPELL_ILU_ECHO_ME", "SPELL_BAS_TEMPEST", "SPELL_BAS_VENTO") ?? fallback;
            SpellData cackleData = SpellDataStore.StripVisuals(SpellDataStore.Clone(cackleBase, "Cackle", KeyCackle,
                Cfg.BellatrixCackleCharges.Value, Cfg.BellatrixCackleRecharge.Value, 1f));
            cackle.spellData = cackleData;
            SpellDataStore.Set(typeof(BellatrixCackleSpell), cackleData);

            BellatrixMarkSpell mark = tpl.AddComponent<BellatrixMarkSpell>();
            // Morsmordre and Geminio try the same candidate ids, but each has its own Clone call
            // with its own name, key and config values.
            SpellData markBase = c.Data("SPELL_ARC_LUX_ANA", "SPELL_BLS_AEGIS") ?? fallback;
            SpellData markData = SpellDataStore.StripVisuals(SpellDataStore.Clone(markBase, "Morsmordre", KeyMark,
                Cfg.BellatrixMarkCharges.Value, Cfg.BellatrixMarkRecharge.Value, 1f));
            mark.spellData = markData;
            SpellDataStore.Set(typeof(BellatrixMarkSpell), markData);

            BellatrixGeminioSpell gem = tpl.AddComponent<BellatrixGeminioSpell>();
            SpellData gemBase = c.Data("SPELL_ARC_LUX_ANA", "SPELL_BLS_AEGIS") ?? fallback;
            SpellData gemData = SpellDataStore.StripVisuals(SpellDataStore.Clone(gemBase, "Geminio", KeyGeminio,
                Cfg.BellatrixGeminioCharges.Value, Cfg.BellatrixGeminioRecharge.Value, 1f));
            gem.spellData = gemData;
            // Only Geminio sets isSecret from configuration in this wand; the other four
            // components keep whatever value they already have.
            gem.isSecret = Cfg.BellatrixGeminioSecret.Value;
            SpellDataStore.Set(typeof(BellatrixGeminioSpell), gemData);

            // This array sets the order of the voice spell's five spells, and each entry is a
            // component added to tpl above.
            voice.spells = new Spell[] { incendio, dagger, cackle, mark, gem };
            return true;
        }
    }
}
