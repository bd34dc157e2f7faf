using System;
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    ///  The Hawks Wand: five feather moves for Hawks from My Hero Academia. Charges live in
    ///  the config file, no battery.
    ///
    ///   Feather Blades:    a fan of red feathers; each one cuts the first thing it meets.
    ///   Feather Save:      feathers grab the monsters in front and drag them far away.
    ///   Fierce Wings:      spread great red wings and fly where you look.
    ///   Feather Search:    scatter guiding feathers: every monster around shows up for
    ///                      your whole team.
    ///   Feather Storm:     a whirling storm of crimson feathers all around you.
    /// </summary>
    internal sealed class HawksWandDef : CustomWand
    {
        public override string Id => "HawksWand";
        public override string NameKey => "HAWKS_WAND_NAME";
        public override string DisplayName => Cfg.HawksWandName.Value;
        public override Color Tint => new Color(0.95f, 0.55f, 0.50f);
        public override string Series => "MyHeroAcademia";

        public const string KeyBlades = "HAWKS_FEATHER_BLADES";
        public const string KeySave = "HAWKS_FEATHER_SAVE";
        public const string KeyWings = "HAWKS_FIERCE_WINGS";
        public const string KeySearch = "HAWKS_FEATHER_SEARCH";
        public const string KeyStorm = "HAWKS_FEATHER_STORM";

        protected override Type KeepSpellType => null;

        /// <summary>
        /// This is rebuilt on each call from the current config values. A duplicated key would
        /// throw ArgumentException here.
        /// </summary>
        public override Dictionary<string, string> Phrases() => new Dictionary<string, string>
        {
            { KeyBlades, Cfg.HawksFeatherBladesPhrase.Value },
            { KeySave, Cfg.HawksFeatherSavePhrase.Value },
            { KeyWings, Cfg.HawksFierceWingsPhrase.Value },
            { KeySearch, Cfg.HawksFeatherSearchPhrase.Value },
            { KeyStorm, Cfg.HawksFeatherStormPhrase.Value }
        };

        public override Dictionary<string, string> SpellAbout() => new Dictionary<string, string>
        {
            { KeyBlades, "A fan of red feathers flies out; each one cuts the first thing it meets." },
            { KeySave, "Feathers grab the monsters in front of you and drag them far away, dazed." },
            { KeyWings, "Spread great red wings and fly where you look." },
            { KeySearch, "Feathers scatter around you and mark every monster nearby for your whole team." },
            { KeyStorm, "A storm of crimson feathers whirls around you, shredding everything in it." }
        };

        /// <summary>
        /// The preference order for the base wand is Elements, then Basics, then Telekinesis.
        /// </summary>
        protected override GameObject PickBase(Catalog catalog)
            => GokuKit.PickBase(catalog, "PropWandOfElements", "PropWandOfBasics", "PropWandOfTelekinesis");

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // This is the fallback handed to every spell. With none of these four found, Setup
            // returns false and no wand is built.
            var baseData = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_MINE", "SPELL_BLS_AEGIS");
            if (baseData == null)
            {
                Plugin.Log.LogError("Hawks Wand: couldn't find any of the game's spells to base it on.");
                return false;
            }
            // This may be null. Only Feather Blades and Feather Storm are given it.
            var burstBase = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");

            // After the name and key, the arguments are charges, recharge, the secret flag, the
            // burst base, and then the preferred spell names.
            var spBlades = GokuKit.Add<HawksFeatherBladesSpell>(tpl, c, baseData, "Feather Blades", KeyBlades,
                Cfg.HawksFeatherBladesCharges.Value, Cfg.HawksFeatherBladesRecharge.Value,
                false, burstBase, new[] { "SPELL_BAS_VENTO", "SPELL_TEL_TELE_BLAST" });
            var spSave = GokuKit.Add<HawksFeatherSaveSpell>(tpl, c, baseData, "Feather Save", KeySave,
                Cfg.HawksFeatherSaveCharges.Value, Cfg.HawksFeatherSaveRecharge.Value,
                false, null, new[] { "SPELL_ARC_GRAB_ANA", "SPELL_TEL_TELE_BLAST" });
            var spWings = GokuKit.Add<HawksFierceWingsSpell>(tpl, c, baseData, "Fierce Wings", KeyWings,
                Cfg.HawksFierceWingsCharges.Value, Cfg.HawksFierceWingsRecharge.Value,
                false, null, new[] { "SPELL_BAS_UPDOG", "SPELL_TEL_FLOAT_DOG" });
            var spSearch = GokuKit.Add<HawksFeatherSearchSpell>(tpl, c, baseData, "Feather Search", KeySearch,
                Cfg.HawksFeatherSearchCharges.Value, Cfg.HawksFeatherSearchRecharge.Value,
                false, null, new[] { "SPELL_ILU_SCOUT", "SPELL_BAS_TEMPEST" });
            // Feather Storm is the only spell that can be secret, and only when the config flag is
            // set at Setup time.
            var spStorm = GokuKit.Add<HawksFeatherStormSpell>(tpl, c, baseData, "Feather Storm", KeyStorm,
                Cfg.HawksFeatherStormCharges.Value, Cfg.HawksFeatherStormRecharge.Value,
                Cfg.HawksFeatherStormSecret.Value,
                burstBase, new[] { "SPELL_BAS_TEMPEST", "SPELL_BAS_VENTO" });

            // This lists the five spells in the same order as the keys in Phrases and SpellAbout.
            voice.spells = new Spell[] { spBlades, spSave, spWings, spSearch, spStorm };
            return true;
        }
    }
}
