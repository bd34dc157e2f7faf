/*
 * Defines the Gohan wand: ids, a name from config, a gold tint, phrases from config and fixed help
 * texts for five techniques keyed by the Key constants. The base prefab and the fallback blueprint
 * both come from FriezaKitSetup. Each technique is attached to the template through
 * FriezaKitSetup.Add, which gets a pair of catalog spell ids, a label, a key, config charges and
 * recharge, and two flags. Setup then installs the five components, in that order, as the voice
 * spell's list.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Gohan's five techniques.
    internal sealed class GohanWandDef : CustomWand
    {
        /// <summary>
        /// Each key ties a phrase in Phrases to its help text in SpellAbout and to the component
        /// built for it in Setup. Keep the set distinct, because either dictionary initializer
        /// throws on a repeated key.
        /// </summary>
        public const string KeyMasenko = "GOHAN_MASENKO";
        public const string KeyRoar = "GOHAN_HIDDEN_ROAR";
        public const string KeySenzu = "GOHAN_SENZU_BEAN";
        public const string KeyFlight = "GOHAN_KI_FLIGHT";
        public const string KeyFatherSon = "GOHAN_FATHER_SON";

        public override string Id => "GohanWand";
        public override string NameKey => "GOHAN_WAND_NAME";
        public override string DisplayName => Cfg.GohanWandName.Value;
        public override Color Tint => new Color(0.95f, 0.85f, 0.55f, 1f);
        public override string Series => "DragonBall";

        protected override Type KeepSpellType => null;

        public override Dictionary<string, string> Phrases()
        {
            return new Dictionary<string, string>
            {
                { KeyMasenko, Cfg.GohanMasenkoPhrase.Value }, { KeyRoar, Cfg.GohanRoarPhrase.Value },
                { KeySenzu, Cfg.GohanSenzuPhrase.Value }, { KeyFlight, Cfg.GohanFlightPhrase.Value },
                { KeyFatherSon, Cfg.GohanFatherSonPhrase.Value }
            };
        }

        /// <summary>
        /// Fixed English text, unlike Phrases, which follows config; it is built fresh on each
        /// call.
        /// </summary>
        public override Dictionary<string, string> SpellAbout()
        {
            return new Dictionary<string, string>
            {
                { KeyMasenko, "Golden light gathers over your head, then blasts where you aim and bursts." },
                { KeyRoar, "A power-up roar that knocks every monster around you back and stuns it." },
                { KeySenzu, "Toss a bean to the teammate you look at (or eat it): a full heal. Once per raid." },
                { KeyFlight, "Fly for 15 seconds on your own ki." },
                { KeyFatherSon, "A huge blue beam, with a ghostly second pair of hands glowing behind yours." }
            };
        }

        protected override GameObject PickBase(Catalog catalog) { return FriezaKitSetup.PickBase(catalog); }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // A null blueprint ends Setup with false before any spell is added. Only
            // FriezaKitSetup.Fallback is given the wand's label; nothing is logged here.
            SpellData blueprint = FriezaKitSetup.Fallback(c, "Gohan Wand");
            if (blueprint == null) return false;
            GohanMasenkoSpell masenko = FriezaKitSetup.Add<GohanMasenkoSpell>(tpl, c, blueprint, new[] { "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO" },
                "Masenko", KeyMasenko, Cfg.GohanMasenkoCharges.Value, Cfg.GohanMasenkoRecharge.Value, false, false);
            GohanRoarSpell roar = FriezaKitSetup.Add<GohanRoarSpell>(tpl, c, blueprint, new[] { "SPELL_BAS_VENTO", "SPELL_TEL_TELE_BLAST" },
                "Hidden Roar", KeyRoar, Cfg.GohanRoarCharges.Value, Cfg.GohanRoarRecharge.Value, false, false);
            // Senzu Bean is the only spell whose second flag is read from config
            // (Cfg.GohanSenzuOncePerRaid). Every other call passes false there.
            GohanSenzuSpell senzu = FriezaKitSetup.Add<GohanSenzuSpell>(tpl, c, blueprint, new[] { "SPELL_BLS_MERCI", "SPELL_BLS_AEGIS" },
                "Senzu Bean", KeySenzu, Cfg.GohanSenzuCharges.Value, Cfg.GohanSenzuRecharge.Value, false, Cfg.GohanSenzuOncePerRaid.Value);
            GohanFlightSpell fly = FriezaKitSetup.Add<GohanFlightSpell>(tpl, c, blueprint, new[] { "SPELL_BAS_UPDOG", "SPELL_TEL_FLOAT_DOG" },
                "Ki Flight", KeyFlight, Cfg.GohanFlightCharges.Value, Cfg.GohanFlightRecharge.Value, false, false);
            // Father-Son is the only call here that takes its first flag from config
            // (Cfg.GohanFatherSonSecret). Its second flag stays false.
            GohanFatherSonSpell father = FriezaKitSetup.Add<GohanFatherSonSpell>(tpl, c, blueprint, new[] { "SPELL_FIR_MINE", "SPELL_TEL_TELE_BLAST" },
                "Father-Son Kamehameha", KeyFatherSon, Cfg.GohanFatherSonCharges.Value, Cfg.GohanFatherSonRecharge.Value,
                Cfg.GohanFatherSonSecret.Value, false);

            // Assigning a new array replaces whatever list voice.spells held, so these five
            // components become its whole list, in this order.
            voice.spells = new Spell[] { masenko, roar, senzu, fly, father };
            return true;
        }
    }
}
