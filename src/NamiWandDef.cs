/*
 * Defines a wand in the OnePiece series with five voice spells, a config-driven name and phrases,
 * and player-facing descriptions keyed by the same constants. PickBase delegates the template
 * choice to OnePieceKit.Base with three candidate props. Setup resolves the shared base data, lets
 * OnePieceKit.Add build each spell, then installs the results as the voice slot's spells.
 */
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Wand with five voice spells, each added through OnePieceKit.Add with sThunder and its own
    /// candidate spell names.
    /// </summary>
    internal sealed class NamiWandDef : CustomWand
    {
        public override string Id => "NamiWand";
        public override string NameKey => "NAMI_WAND_NAME";
        public override string DisplayName => Cfg.NamiWandName.Value;
        public override Color Tint => new Color(1f, 0.72f, 0.40f);
        public override string Series => "OnePiece";
        protected override System.Type KeepSpellType => null;

        public const string KeyThunder = "NAMI_THUNDERBOLT_TEMPO", KeyRain = "NAMI_RAIN_TEMPO", KeyMirage = "NAMI_MIRAGE_TEMPO",
                            KeyNavigator = "NAMI_NAVIGATOR", KeyZeus = "NAMI_ZEUS_BREEZE_TEMPO";

        /// <summary>
        /// A new dictionary is built on every call from the current config values, and duplicate
        /// keys would throw during initialization.
        /// </summary>
        public override System.Collections.Generic.Dictionary<string, string> Phrases() => new System.Collections.Generic.Dictionary<string, string>
        {
            { KeyThunder, Cfg.NamiThunderPhrase.Value },
            { KeyRain,    Cfg.NamiRainPhrase.Value },
            { KeyMirage,  Cfg.NamiMiragePhrase.Value },
            { KeyNavigator, Cfg.NamiNavigatorPhrase.Value },
            { KeyZeus,    Cfg.NamiZeusPhrase.Value },
        };

        public override System.Collections.Generic.Dictionary<string, string> SpellAbout() => new System.Collections.Generic.Dictionary<string, string>
        {
            { KeyThunder, "A little dark cloud gathers over where you aim, then a lightning bolt strikes down from it." },
            { KeyRain, "A rain cloud hangs over where you aim. Monsters caught in the downpour slow to a crawl." },
            { KeyMirage, "You shimmer out of sight while mirage copies of you run off in every direction, drawing monsters after them." },
            { KeyNavigator, "A compass needle floats in front of you and points the way to the exit." },
            { KeyZeus, "A thundercloud follows you around, striking nearby monsters with lightning." },
        };

        protected override UnityEngine.GameObject PickBase(Catalog catalog) => OnePieceKit.Base(catalog, "PropWandOfElements", "PropWandOfBasics", "PropWandOfTelekinesis");

        protected override bool Setup(UnityEngine.GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // sThunder is the only required base. Four names are tried, and if none resolves Setup
            // logs and returns false before touching the template.
            SpellData sThunder = c.Data("SPELL_BAS_TEMPEST", "SPELL_BAS_VENTO", "SPELL_TEL_TELE_BLAST", "SPELL_FIR_MINE");
            if (sThunder == null) { Plugin.Log.LogError("Nami Wand: couldn't find any of the game's spells to base it on."); return false; }
            // anyBolt has no fallback and may be null. It is passed only to Thunderbolt and Zeus;
            // the other three spells pass null in that position.
            SpellData anyBolt = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_FIR_MINE");

            // Arguments in order: template, catalog, fallback base, preferred base names, display
            // name, key, charges, recharge, an extra spell data, and the secret flag. Only Zeus
            // takes its secret flag from config; the rest pass false.
            var thunder = OnePieceKit.Add<NamiThunderSpell>(tpl, c, sThunder, new[] { "SPELL_BAS_TEMPEST", "SPELL_TEL_TELE_BLAST" }, "Thunderbolt Tempo", KeyThunder, Cfg.NamiThunderCharges.Value, Cfg.NamiThunderRecharge.Value, anyBolt, false);
            var rain    = OnePieceKit.Add<NamiRainSpell>(tpl, c, sThunder, new[] { "SPELL_BAS_TEMPEST", "SPELL_ILU_SCOUT" }, "Rain Tempo", KeyRain, Cfg.NamiRainCharges.Value, Cfg.NamiRainRecharge.Value, null, false);
            var mirage  = OnePieceKit.Add<NamiMirageSpell>(tpl, c, sThunder, new[] { "SPELL_ILU_POOF", "SPELL_ILU_SCOUT" }, "Mirage Tempo", KeyMirage, Cfg.NamiMirageCharges.Value, Cfg.NamiMirageRecharge.Value, null, false);
            var navigator = OnePieceKit.Add<NamiNavigatorSpell>(tpl, c, sThunder, new[] { "SPELL_ARC_LUX_ANA", "SPELL_ILU_SCOUT" }, "Navigator", KeyNavigator, Cfg.NamiNavigatorCharges.Value, Cfg.NamiNavigatorRecharge.Value, null, false);
            var zeus    = OnePieceKit.Add<NamiZeusSpell>(tpl, c, sThunder, new[] { "SPELL_BAS_TEMPEST", "SPELL_TEL_TELE_BLAST" }, "Zeus Breeze Tempo", KeyZeus, Cfg.NamiZeusCharges.Value, Cfg.NamiZeusRecharge.Value, anyBolt, Cfg.NamiZeusSecret.Value);

            // Overwrites the voice slot's spells with these five components in this order.
            voice.spells = new Spell[] { thunder, rain, mirage, navigator, zeus };
            return true;
        }
    }
}
