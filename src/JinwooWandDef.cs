/*
 * Defines a five-spell voice wand in the "Other" series, pairing each spell key with a configured
 * phrase and a fixed description. Setup resolves one source spell data object and logs and returns
 * false if none resolves. Otherwise it builds each spell through the same helper call, with a
 * name, key, configured charges and recharge, a secret flag and two game spell ids. It then lists
 * the five spells on the voice spell.
 */
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Five-spell wand whose base prefab choice and spell construction both go through JinwooKit.
    /// </summary>
    internal sealed class JinwooWandDef : CustomWand
    {
        /// <summary>
        /// Phrases, SpellAbout and Setup all use these five keys; a spell's phrase and description
        /// only match its data while they share the constant.
        /// </summary>
        public const string KeyRush = "JINWOO_DAGGER_RUSH";
        public const string KeyAuthority = "JINWOO_RULERS_AUTHORITY";
        public const string KeyStealth = "JINWOO_STEALTH";
        public const string KeyExchange = "JINWOO_SHADOW_EXCHANGE";
        public const string KeyArise = "JINWOO_ARISE";

        public override string Id { get { return "JinwooWand"; } }
        public override string NameKey { get { return "JINWOO_WAND_NAME"; } }
        public override string DisplayName { get { return Cfg.JinwooWandName.Value; } }
        /// <summary>
        /// Opaque muted violet, as RGBA on the 0 to 1 scale.
        /// </summary>
        public override Color Tint { get { return new Color(0.55f, 0.48f, 0.80f, 1f); } }
        public override string Series { get { return "Other"; } }
        protected override System.Type KeepSpellType { get { return null; } }

        public override System.Collections.Generic.Dictionary<string, string> Phrases()
        {
            // Each call builds a new dictionary from the current config values; the five distinct
            // keys give five entries.
            var d = new System.Collections.Generic.Dictionary<string, string>();
            d[KeyRush] = Cfg.JinwooRushPhrase.Value;
            d[KeyAuthority] = Cfg.JinwooAuthorityPhrase.Value;
            d[KeyStealth] = Cfg.JinwooStealthPhrase.Value;
            d[KeyExchange] = Cfg.JinwooExchangePhrase.Value;
            d[KeyArise] = Cfg.JinwooArisePhrase.Value;
            return d;
        }

        public override System.Collections.Generic.Dictionary<string, string> SpellAbout()
        {
            // The descriptions are fixed text keyed the same way as the phrases.
            var d = new System.Collections.Generic.Dictionary<string, string>();
            d[KeyRush] = "Dash forward with twin daggers, cutting everything you pass.";
            d[KeyAuthority] = "An invisible hand slams down where you aim and pins what's under it.";
            d[KeyStealth] = "Vanish: monsters lose you and other players see only a trail of shadow.";
            d[KeyExchange] = "Leave your shadow behind. Say it again to swap back to it from anywhere.";
            d[KeyArise] = "The last monster that died near you rises as your shadow soldier.";
            return d;
        }

        protected override GameObject PickBase(Catalog catalog)
        {
            // Base prefab selection is entirely delegated to the helper.
            return JinwooKit.PickBase(catalog);
        }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // This is the same candidate list the Inosuke wand uses. A null result means none of
            // the four resolved, and Setup stops before adding any spell.
            SpellData src = c.Data("SPELL_BAS_VENTO", "SPELL_TEL_TELE_BLAST", "SPELL_FIR_MINE", "SPELL_BLS_AEGIS");
            if (src == null) { Plugin.Log.LogError("Jinwoo Wand: couldn't find any of the game's spells to base it on."); return false; }

            // The arguments are the template, catalog, resolved source data, display name, key,
            // configured charges and recharge, a bool, and two more game spell ids. The bool is
            // fixed false for the first four spells.
            var rush = JinwooKit.Add<JinwooRushSpell>(tpl, c, src, "Dagger Rush", KeyRush,
                Cfg.JinwooRushCharges.Value, Cfg.JinwooRushRecharge.Value, false,
                "SPELL_ARC_BLINK", "SPELL_BAS_VENTO");
            var auth = JinwooKit.Add<JinwooAuthoritySpell>(tpl, c, src, "Ruler's Authority", KeyAuthority,
                Cfg.JinwooAuthorityCharges.Value, Cfg.JinwooAuthorityRecharge.Value, false,
                "SPELL_TEL_TELE_BLAST", "SPELL_TEL_TELE_LOCK");
            var stealth = JinwooKit.Add<JinwooStealthSpell>(tpl, c, src, "Stealth", KeyStealth,
                Cfg.JinwooStealthCharges.Value, Cfg.JinwooStealthRecharge.Value, false,
                "SPELL_ILU_SCOUT", "SPELL_ARC_BLINK");
            var exchange = JinwooKit.Add<JinwooExchangeSpell>(tpl, c, src, "Shadow Exchange", KeyExchange,
                Cfg.JinwooExchangeCharges.Value, Cfg.JinwooExchangeRecharge.Value, false,
                "SPELL_ARC_BLINK", "SPELL_TEL_TELE_LOCK");
            // Arise is the only spell whose bool comes from config, from the entry named as its
            // secret setting.
            var arise = JinwooKit.Add<JinwooAriseSpell>(tpl, c, src, "Arise", KeyArise,
                Cfg.JinwooAriseCharges.Value, Cfg.JinwooAriseRecharge.Value, Cfg.JinwooAriseSecret.Value,
                "SPELL_ARC_GRAB_ANA", "SPELL_BAS_TEMPEST");

            // The voice spell holds the spells in this array order; the five components added
            // above are all listed.
            voice.spells = new YAPYAP.Spell[] { rush, auth, stealth, exchange, arise };
            return true;
        }
    }
}
