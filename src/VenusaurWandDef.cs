/*
 * Builds a custom wand with five voice spells. Phrases and SpellAbout map the five spell keys to
 * configured phrases and fixed descriptions. PickBase chooses the game wand prefab to build on.
 * Setup adds one spell component per key to the template through the private Add helper, then
 * lists the components on the voice spell. Each spell's data is cloned from a donor spell, or from
 * a shared fallback spell when the donor lookup returns null.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using HarmonyLib;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.Rendering;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    ///   The Venusaur Wand: five Pokemon grass spells - Solar Beam, Sleep Powder, Leech Seed, Vine Whip
    ///   and Frenzy Plant.
    /// </summary>
    internal sealed class VenusaurWandDef : CustomWand
    {
        /// <summary>
        /// Keys used by Phrases, SpellAbout and Setup. Dictionary.Add throws if any two of them are
        /// equal.
        /// </summary>
        public const string KeySolar = "VENUSAUR_SOLAR_BEAM";
        public const string KeySleep = "VENUSAUR_SLEEP_POWDER";
        public const string KeyLeech = "VENUSAUR_LEECH_SEED";
        public const string KeyVine = "VENUSAUR_VINE_WHIP";
        public const string KeyFrenzy = "VENUSAUR_FRENZY_PLANT";

        public override string Id { get { return "VenusaurWand"; } }
        public override string NameKey { get { return "VENUSAUR_WAND_NAME"; } }
        public override string DisplayName { get { return Cfg.VenusaurWandName.Value; } }
        public override Color Tint { get { return new Color(0.55f, 0.88f, 0.68f, 1f); } }
        public override string Series { get { return "Pokemon"; } }
        protected override Type KeepSpellType { get { return null; } }

        public override Dictionary<string, string> Phrases()
        {
            Dictionary<string, string> d = new Dictionary<string, string>();
            d.Add(KeySolar, Cfg.VenusaurSolarPhrase.Value);
            d.Add(KeySleep, Cfg.VenusaurSleepPhrase.Value);
            d.Add(KeyLeech, Cfg.VenusaurLeechPhrase.Value);
            d.Add(KeyVine, Cfg.VenusaurVinePhrase.Value);
            d.Add(KeyFrenzy, Cfg.VenusaurFrenzyPhrase.Value);
            return d;
        }

        public override Dictionary<string, string> SpellAbout()
        {
            Dictionary<string, string> d = new Dictionary<string, string>();
            d.Add(KeySolar, "Sunlight gathers in your wand for two seconds, then a huge beam blasts everything in its path.");
            d.Add(KeySleep, "A cloud of spores puts the monsters it lands on to sleep until something hits them.");
            d.Add(KeyLeech, "A seed sprouts on a monster and drains it every second; you heal what it loses.");
            d.Add(KeyVine, "A vine lashes out: it drags loot and loose objects to you, or pulls you to the wall or ledge it grabs.");
            d.Add(KeyFrenzy, "Giant roots burst out of the floor in a line, battering and trapping every monster in it.");
            return d;
        }

        protected override GameObject PickBase(Catalog catalog)
        {
            // The names are tried in order. The first prefab whose NetworkPuppetWandProp holds a
            // VoiceSpell is returned.
            string[] prefer = { "PropWandOfTelekinesis", "PropWandOfBasics", "PropWandOfElements" };
            for (int i = 0; i < prefer.Length; i++)
            {
                GameObject p = catalog.PrefabNamed(prefer[i]);
                // A missing prefab is skipped rather than treated as a failure. So is a prefab
                // without the prop component or with a different spell.
                if (p == null) continue;
                NetworkPuppetWandProp prop = p.GetComponent<NetworkPuppetWandProp>();
                if (prop != null && prop.Spell is VoiceSpell) return p;
            }
            // When none of the three qualifies, the catalog is asked for a wand carrying the
            // game's PushSpell.
            return catalog.WandWith<YAPYAP.PushSpell>(null);
        }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // Used for any spell whose donor lookup returns null. If this is null too, Setup logs
            // an error, adds nothing and returns false.
            SpellData fallback = c.Data("SPELL_BAS_VENTO", "SPELL_TEL_TELE_BLAST", "SPELL_FIR_MINE", "SPELL_BLS_AEGIS");
            if (fallback == null) { Plugin.Log.LogError("Venusaur Wand: couldn't find any of the game's spells to base it on."); return false; }
            // This may be null. In that case Add leaves each spell's impact event as it was
            // cloned.
            SpellData thump = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");

            VenusaurSolarSpell solar = Add<VenusaurSolarSpell>(tpl, c, fallback, thump, "Solar Beam", KeySolar,
                Cfg.VenusaurSolarCharges.Value, Cfg.VenusaurSolarRecharge.Value, "SPELL_FIR_BALLS", "SPELL_TEL_TELE_BLAST");
            VenusaurSleepSpell sleep = Add<VenusaurSleepSpell>(tpl, c, fallback, thump, "Sleep Powder", KeySleep,
                Cfg.VenusaurSleepCharges.Value, Cfg.VenusaurSleepRecharge.Value, "SPELL_ILU_POOF", "SPELL_BAS_TEMPEST");
            VenusaurLeechSpell leech = Add<VenusaurLeechSpell>(tpl, c, fallback, thump, "Leech Seed", KeyLeech,
                Cfg.VenusaurLeechCharges.Value, Cfg.VenusaurLeechRecharge.Value, "SPELL_ARC_GRAB_ANA", "SPELL_TEL_TELE_BLAST");
            VenusaurVineSpell vine = Add<VenusaurVineSpell>(tpl, c, fallback, thump, "Vine Whip", KeyVine,
                Cfg.VenusaurVineCharges.Value, Cfg.VenusaurVineRecharge.Value, "SPELL_ARC_GRAB_ANA", "SPELL_ARC_BLINK");
            VenusaurFrenzySpell frenzy = Add<VenusaurFrenzySpell>(tpl, c, fallback, thump, "Frenzy Plant", KeyFrenzy,
                Cfg.VenusaurFrenzyCharges.Value, Cfg.VenusaurFrenzyRecharge.Value, "SPELL_BAS_TEMPEST", "SPELL_TEL_TELE_BLAST");
            // Frenzy Plant is the only spell whose secret flag comes from config. Add sets no such
            // flag on the other spells.
            frenzy.isSecret = Cfg.VenusaurFrenzySecret.Value;

            voice.spells = new Spell[] { solar, sleep, leech, vine, frenzy };
            return true;
        }

        /// <summary>
        /// Adds a T component to tpl and builds its spell data. The data is a clone of
        /// c.Data(donors), or of fallback when that lookup is null, renamed with title and key,
        /// given the charges and recharge, then stripped of visuals. Example: Vine Whip looks up
        /// SPELL_ARC_GRAB_ANA and SPELL_ARC_BLINK, and clones fallback only if that lookup returns
        /// null.
        /// </summary>
        private static T Add<T>(GameObject tpl, Catalog c, SpellData fallback, SpellData thump,
            string title, string key, int charges, float recharge, params string[] donors) where T : Spell
        {
            T spell = tpl.AddComponent<T>();
            SpellData d = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data(donors) ?? fallback,
                title, key, charges, recharge, 1f));
            // The thump impact event is borrowed only when the clone has none of its own. A
            // donor's own impact event is kept.
            if (thump != null && !thump.impactEvent.IsNull && d.impactEvent.IsNull)
                d.impactEvent = thump.impactEvent;
            spell.spellData = d;
            // The data is also recorded in SpellDataStore under the spell's type.
            SpellDataStore.Set(typeof(T), d);
            return spell;
        }
    }
}
