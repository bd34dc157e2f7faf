/*
 * Defines a four-spell wand built on one of the game's prop wands. PickBase keeps the first of the
 * elements, basics and telekinesis prefabs whose prop holds a VoiceSpell, else asks for a
 * push-spell wand. Setup gives each spell a cloned, visually stripped SpellData with configured
 * charges and recharge, and registers it by component type in SpellDataStore. Some copies are then
 * adjusted: release and dragon borrow one FMOD impact event, absorption can lose charge
 * regeneration, and Uzumaki can take Aegis's cast event as its custom event.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // ---------------------------------------------------------------------
    // GETO WAND - Cursed Spirit Manipulation, Rainbow Dragon, Curse
    // Absorption and the secret Maximum: Uzumaki.
    // ---------------------------------------------------------------------
    internal sealed class GetoWandDef : CustomWand
    {
        /// <summary>
        /// These four keys link each spell's config phrase, description and SpellData. They must
        /// stay distinct, since Dictionary.Add throws on a repeated key.
        /// </summary>
        public const string KeyRelease = "GETO_CURSED_SPIRIT_MANIPULATION";
        public const string KeyDragon = "GETO_RAINBOW_DRAGON";
        public const string KeyAbsorb = "GETO_CURSE_ABSORPTION";
        public const string KeyUzumaki = "GETO_MAXIMUM_UZUMAKI";

        public override string Id { get { return "GetoWand"; } }
        public override string NameKey { get { return "GETO_WAND_NAME"; } }
        public override string DisplayName { get { return Cfg.GetoWandName.Value; } }
        public override Color Tint { get { return new Color(0.32f, 0.24f, 0.42f, 1f); } }
        protected override Type KeepSpellType { get { return null; } }

        public override Dictionary<string, string> Phrases()
        {
            var phrases = new Dictionary<string, string>();
            phrases.Add(KeyRelease, Cfg.GetoReleasePhrase.Value);
            phrases.Add(KeyDragon, Cfg.GetoDragonPhrase.Value);
            phrases.Add(KeyAbsorb, Cfg.GetoAbsorbPhrase.Value);
            phrases.Add(KeyUzumaki, Cfg.GetoUzumakiPhrase.Value);
            return phrases;
        }

        public override Dictionary<string, string> SpellAbout()
        {
            var about = new Dictionary<string, string>();
            about.Add(KeyRelease, "Release the last monster you absorbed as a shadowy curse that fights for you.");
            about.Add(KeyDragon, "A long armored dragon curse in shifting colours charges out and rams through everything in its path.");
            about.Add(KeyAbsorb, "Crush a monster into a black orb and swallow it. It's gone, and you keep it to release later.");
            about.Add(KeyUzumaki, "Every curse you've stored spirals into one ball of cursed energy and is fired as a devastating blast.");
            return about;
        }

        /// <summary>
        /// A candidate is skipped if its prefab is missing, has no NetworkPuppetWandProp, or has a
        /// prop whose spell is not a VoiceSpell.
        /// </summary>
        protected override GameObject PickBase(Catalog catalog)
        {
            foreach (string name in new[] { "PropWandOfElements", "PropWandOfBasics", "PropWandOfTelekinesis" })
            {
                GameObject prefab = catalog.PrefabNamed(name);
                if (prefab == null) continue;
                NetworkPuppetWandProp prop = prefab.GetComponent<NetworkPuppetWandProp>();
                if (prop != null && prop.Spell is VoiceSpell) return prefab;
            }
            return catalog.WandWith<PushSpell>(null);
        }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // A null fallback makes Setup return false before any component is added to tpl.
            SpellData fallback = c.Data(new[] { "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_MINE", "SPELL_BLS_AEGIS" });
            if (fallback == null)
            {
                Plugin.Log.LogError("Geto Wand: couldn't find any of the game's spells to base it on.");
                return false;
            }
            SpellData impactSource = c.Data(new[] { "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO" });
            // The impact event is read once here and shared by the release and dragon data. If
            // neither source resolves, it stays the default EventReference, and the IsNull checks
            // below decide whether it is copied.
            EventReference impact = impactSource != null ? impactSource.impactEvent : default(EventReference);

            GetoReleaseSpell release = tpl.AddComponent<GetoReleaseSpell>();
            SpellData releaseData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data(new[] { "SPELL_ARC_LUX_ANA", "SPELL_BLS_BUB_ANA" }) ?? fallback,
                "Cursed Spirit Manipulation", KeyRelease, Cfg.GetoReleaseCharges.Value, Cfg.GetoReleaseRecharge.Value, 1f));
            // The event is assigned after StripVisuals, so the borrowed event survives. When
            // impact IsNull, the cloned data keeps its own event.
            if (!impact.IsNull) releaseData.impactEvent = impact;
            release.spellData = releaseData;
            SpellDataStore.Set(typeof(GetoReleaseSpell), releaseData);

            GetoDragonSpell dragon = tpl.AddComponent<GetoDragonSpell>();
            SpellData dragonData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data(new[] { "SPELL_BAS_TEMPEST", "SPELL_BAS_VENTO" }) ?? fallback,
                "Rainbow Dragon", KeyDragon, Cfg.GetoDragonCharges.Value, Cfg.GetoDragonRecharge.Value, 1f));
            // Same rule as for the release spell.
            if (!impact.IsNull) dragonData.impactEvent = impact;
            dragon.spellData = dragonData;
            SpellDataStore.Set(typeof(GetoDragonSpell), dragonData);

            GetoAbsorbSpell absorb = tpl.AddComponent<GetoAbsorbSpell>();
            // The refill setting below is read once at setup, so its effect is fixed into this
            // SpellData copy rather than checked during play.
            SpellData absorbData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data(new[] { "SPELL_ARC_GRAB_ANA", "SPELL_TEL_TELE_LOCK" }) ?? fallback,
                "Curse Absorption", KeyAbsorb, Cfg.GetoAbsorbCharges.Value, Cfg.GetoAbsorbRecharge.Value, 1f));
            // Charges come back only at the start of each raid.
            if (Cfg.GetoAbsorbRefillEachRaid.Value) absorbData.chargesRegenPerInterval = 0;
            absorb.spellData = absorbData;
            SpellDataStore.Set(typeof(GetoAbsorbSpell), absorbData);

            GetoUzumakiSpell uzumaki = tpl.AddComponent<GetoUzumakiSpell>();
            SpellData uzumakiData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data(new[] { "SPELL_FIR_BALLS", "SPELL_TEL_TELE_BLAST" }) ?? fallback,
                "Maximum: Uzumaki", KeyUzumaki, Cfg.GetoUzumakiCharges.Value, Cfg.GetoUzumakiRecharge.Value, 1f));
            // Aegis is looked up on its own. Its cast event becomes Uzumaki's customEvent only
            // when Aegis resolves and its castEvent isn't IsNull; otherwise customEvent stays as
            // cloned.
            SpellData aegis = c.Data(new[] { "SPELL_BLS_AEGIS" });
            if (aegis != null && !aegis.castEvent.IsNull) uzumakiData.customEvent = aegis.castEvent;
            uzumaki.spellData = uzumakiData;
            // Uzumaki is the only spell whose secret flag is read from config.
            uzumaki.isSecret = Cfg.GetoUzumakiSecret.Value;
            SpellDataStore.Set(typeof(GetoUzumakiSpell), uzumakiData);

            // Only four spells go on this wand, with Cursed Spirit Manipulation first and Maximum:
            // Uzumaki last.
            voice.spells = new Spell[] { release, dragon, absorb, uzumaki };
            return true;
        }
    }
}
