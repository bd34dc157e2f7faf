/*
 * Builds the Charmy wand's five voice spells and the helper that creates each one. PickBase walks
 * a short list of wand prefabs and takes the first whose puppet prop already holds a voice spell.
 * If none qualifies, it asks the catalog for a wand with a push spell. Setup checks for a fallback
 * donor and then calls CharmySetup.Add once per spell with that spell's donor names. Add clones
 * and strips the donor data, fills in a missing impact sound, attaches the spell to the template
 * and registers the data under the spell's type.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace JujutsuWand
{
    /// <summary>
    /// Five voice spells, all built through CharmySetup.Add, which keeps each donor's own impact sound
    /// if it has one.
    /// </summary>
    internal sealed class CharmyWandDef : CustomWand
    {
        /// <summary>
        /// Each constant ties a phrase, a description and the spell built in Setup together under
        /// one key. The keys differ, as Dictionary.Add requires.
        /// </summary>
        public const string KeyMouth = "CHARMY_DEVOURING_MOUTH";
        public const string KeySleep = "CHARMY_SHEEP_SLEEP";
        public const string KeyCook = "CHARMY_SHEEP_COOK";
        public const string KeyCloud = "CHARMY_COTTON_CLOUD";
        public const string KeyGiant = "CHARMY_DWARF_GIANT";

        public override string Id { get { return "CharmyWand"; } }
        public override string NameKey { get { return "CHARMY_WAND_NAME"; } }
        public override string DisplayName { get { return Cfg.CharmyWandName.Value; } }
        public override Color Tint { get { return new Color(1f, 0.86f, 0.9f, 1f); } }
        public override string Series { get { return "BlackClover"; } }
        protected override Type KeepSpellType { get { return null; } }

        public override Dictionary<string, string> Phrases()
        {
            var d = new Dictionary<string, string>();
            d.Add(KeyMouth, Cfg.CharmyMouthPhrase.Value);
            d.Add(KeySleep, Cfg.CharmySleepPhrase.Value);
            d.Add(KeyCook, Cfg.CharmyCookPhrase.Value);
            d.Add(KeyCloud, Cfg.CharmyCloudPhrase.Value);
            d.Add(KeyGiant, Cfg.CharmyGiantPhrase.Value);
            return d;
        }

        public override Dictionary<string, string> SpellAbout()
        {
            var d = new Dictionary<string, string>();
            d.Add(KeyMouth, "A big cotton mouth appears on what you aim at and bites it again and again.");
            d.Add(KeySleep, "Drop a cloud of cotton fluff: every monster in it falls asleep until it's hurt.");
            d.Add(KeyCook, "A little woolly cook serves a plate to everyone near you, healing them.");
            d.Add(KeyCloud, "Ride a fluffy cotton cloud through the air.");
            d.Add(KeyGiant, "Grow huge for a while; every few steps you stomp everything around you.");
            return d;
        }

        protected override GameObject PickBase(Catalog catalog)
        {
            // prefer a wand that already has a voice spell slot; else a wand with a push spell.
            var pool = new[] { "PropWandOfBlessed", "PropWandOfBasics", "PropWandOfTelekinesis" };
            // Pool order sets the priority: the blessed wand wins if it qualifies, then basics,
            // then telekinesis.
            foreach (var name in pool)
            {
                var p = catalog.PrefabNamed(name);
                // A prefab missing from the catalog is skipped, and the search moves on to the
                // next name.
                if (p == null) continue;
                var nps = p.GetComponent<YAPYAP.NetworkPuppetWandProp>();
                // The type test is false for a null Spell, so a prop without a spell is passed
                // over too.
                if (nps != null && nps.Spell is YAPYAP.VoiceSpell) return p;
            }
            return catalog.WandWith<YAPYAP.PushSpell>(null);
        }

        protected override bool Setup(GameObject tpl, YAPYAP.VoiceSpell voice, Catalog c)
        {
            // If none of these four donors resolves, Setup returns false before any
            // CharmySetup.Add call, so tpl gets no spell components.
            var fallback = c.Data("SPELL_BAS_VENTO", "SPELL_TEL_TELE_BLAST", "SPELL_BLS_AEGIS", "SPELL_FIR_MINE");
            if (fallback == null)
            {
                Plugin.Log.LogError("Charmy Wand: couldn't find any of the game's spells to base it on.");
                return false;
            }

            var mouth = CharmySetup.Add<CharmyMouthSpell>(tpl, c, fallback, "Devouring Mouth", KeyMouth,
                Cfg.CharmyMouthCharges.Value, Cfg.CharmyMouthRecharge.Value,
                "SPELL_ARC_GRAB_ANA", "SPELL_TEL_TELE_BLAST");
            var sleep = CharmySetup.Add<CharmySleepSpell>(tpl, c, fallback, "Sheep Sleep", KeySleep,
                Cfg.CharmySleepCharges.Value, Cfg.CharmySleepRecharge.Value,
                "SPELL_ILU_POOF", "SPELL_BAS_TEMPEST");
            var cook = CharmySetup.Add<CharmyCookSpell>(tpl, c, fallback, "Sheep Cook", KeyCook,
                Cfg.CharmyCookCharges.Value, Cfg.CharmyCookRecharge.Value,
                "SPELL_BLS_MERCI", "SPELL_BLS_AEGIS");
            var cloud = CharmySetup.Add<CharmyCloudSpell>(tpl, c, fallback, "Cotton Cloud", KeyCloud,
                Cfg.CharmyCloudCharges.Value, Cfg.CharmyCloudRecharge.Value,
                "SPELL_BAS_UPDOG", "SPELL_TEL_FLOAT_DOG");
            var giant = CharmySetup.Add<CharmyGiantSpell>(tpl, c, fallback, "Dwarf Giant", KeyGiant,
                Cfg.CharmyGiantCharges.Value, Cfg.CharmyGiantRecharge.Value,
                "SPELL_TEL_TELE_BLAST", "SPELL_BAS_TEMPEST");
            // The secret flag is set after Add returns because Add has no parameter for it. Dwarf
            // Giant is the only Charmy spell that takes one.
            giant.isSecret = Cfg.CharmyGiantSecret.Value;

            voice.spells = new YAPYAP.Spell[] { mouth, sleep, cook, cloud, giant };
            return true;
        }
    }

    internal static class CharmySetup
    {
        // Clone a spell (from its donors else fallback), strip its visuals, and register it.
        // Returns it assigned.
        public static T Add<T>(GameObject tpl, Catalog c, YAPYAP.SpellData fallback, string name, string key,
            int charges, float recharge, params string[] donors) where T : YAPYAP.Spell
        {
            var spell = tpl.AddComponent<T>();
            // The donor names are tried through c.Data. If none resolves, the shared fallback is
            // cloned instead, so once Setup's null check passes, Clone is never handed null. For
            // example, Sheep Sleep with neither SPELL_ILU_POOF nor SPELL_BAS_TEMPEST present
            // clones whatever the fallback resolved to.
            var d = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data(donors) ?? fallback, name, key, charges, recharge, 1f));
            // give the spell an impact sound when its donor has none.
            var impactRef = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");
            if (d.impactEvent.IsNull && impactRef != null && !impactRef.impactEvent.IsNull)
                d.impactEvent = impactRef.impactEvent;
            spell.spellData = d;
            // The data is registered under typeof(T), so the entry is keyed by the spell class and
            // not by the spell's key string.
            SpellDataStore.Set(typeof(T), d);
            return spell;
        }
    }
}
