/*
 * Describes a five-spell wand and builds it onto a copied game wand. PickBase returns the game
 * prefab to start from. Setup then adds five spell components to the template `tpl`, gives each a
 * cloned, visual-stripped SpellData with its key and its configured charges and recharge, and
 * records that data under the spell's type. Last, it installs the spells on the template's
 * VoiceSpell in a fixed order. Phrases and SpellAbout map the same five keys to the spoken phrase
 * and to the description text.
 */
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;
using BC = YAPYAP.SpellChoice.SpellComponent.BaseColor;

namespace JujutsuWand
{
    internal sealed class MewtwoWandDef : CustomWand
    {
        public override string Id       { get { return "MewtwoWand"; } }
        public override string NameKey  { get { return "MEWTWO_WAND_NAME"; } }
        public override string DisplayName { get { return Cfg.MewtwoWandName.Value; } }
        public override Color Tint      { get { return new Color(0.82f, 0.68f, 0.95f, 1f); } }
        public override string Series   { get { return "Pokemon"; } }
        protected override System.Type KeepSpellType { get { return null; } }

        /// <summary>
        /// These five keys tie together the phrase map, the description map and the SpellData
        /// cloned for each spell in Setup. A key renamed in one place must be renamed in the
        /// others, or the phrase no longer reaches its spell.
        /// </summary>
        public const string KeyStrike    = "MEWTWO_PSYSTRIKE";
        public const string KeyConfusion = "MEWTWO_CONFUSION";
        public const string KeyBarrier   = "MEWTWO_BARRIER";
        public const string KeyRecover   = "MEWTWO_RECOVER";
        public const string KeyBoost     = "MEWTWO_PSYCHO_BOOST";

        /// <summary>
        /// Builds a new dictionary on each call, so phrases always reflect the current config
        /// values rather than ones captured at startup.
        /// </summary>
        public override Dictionary<string, string> Phrases()
        {
            return new Dictionary<string, string> {
                { KeyStrike,    Cfg.MewtwoStrikePhrase.Value },
                { KeyConfusion, Cfg.MewtwoConfusionPhrase.Value },
                { KeyBarrier,   Cfg.MewtwoBarrierPhrase.Value },
                { KeyRecover,   Cfg.MewtwoRecoverPhrase.Value },
                { KeyBoost,     Cfg.MewtwoBoostPhrase.Value }
            };
        }

        /// <summary>
        /// Descriptions are fixed English text, not read from config as the phrases are. They use
        /// the same keys as Phrases.
        /// </summary>
        public override Dictionary<string, string> SpellAbout()
        {
            return new Dictionary<string, string> {
                { KeyStrike, "A rippling psychic wave rolls forward, hurting everything it passes. It goes straight through the first wall." },
                { KeyConfusion, "Monsters in front of you lose their minds for a few seconds: they stop chasing anyone and lash out at each other." },
                { KeyBarrier, "Glassy psychic bubbles close around you and every teammate near you, blocking every attack for a few seconds." },
                { KeyRecover, "Psychic light knits your wounds: you heal 50." },
                { KeyBoost, "Gather all your power and let it burst: a huge blast hits everything around you. Your other spells are weaker for a while after." }
            };
        }

        /// <summary>
        /// Tries three prefab names in order and takes the first that exists and whose
        /// NetworkPuppetWandProp holds a VoiceSpell, since Setup needs that VoiceSpell to hold the
        /// new spells. For example, if PropWandOfTelekinesis is absent, p is null and the loop
        /// moves on to PropWandOfBasics. If none qualifies, it falls back to whatever wand the
        /// catalog finds carrying a PushSpell.
        /// </summary>
        protected override GameObject PickBase(Catalog c)
        {
            string[] tries = new string[] { "PropWandOfTelekinesis", "PropWandOfBasics", "PropWandOfElements" };
            for (int i = 0; i < tries.Length; ++i)
            {
                GameObject p = c.PrefabNamed(tries[i]);
                if (p == null) continue;
                NetworkPuppetWandProp nw = p.GetComponent<NetworkPuppetWandProp>();
                if (nw != null && nw.Spell is VoiceSpell) return p;
            }
            return c.WandWith<PushSpell>(null);
        }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // fallback is the last resort for every spell below. If none of the four names
            // resolves, the wand cannot be built, so Setup logs an error and returns false before
            // adding any component.
            SpellData fallback = c.Data("SPELL_TEL_TELE_BLAST","SPELL_BAS_VENTO","SPELL_FIR_MINE","SPELL_BLS_AEGIS");
            if (fallback == null) { Plugin.Log.LogError("Mewtwo Wand: couldn't find any of the game's spells to base it on."); return false; }
            // blast has no fallback, so it can be null. It only lends its impact event to
            // Confusion and Psycho Boost, and both copies check it for null first.
            SpellData blast = c.Data("SPELL_TEL_TELE_BLAST","SPELL_BAS_VENTO");

            MewtwoStrikeSpell strike = tpl.AddComponent<MewtwoStrikeSpell>();
            // Every spell follows the same steps. It picks a source SpellData from the listed
            // candidates (else fallback), clones it under a new name and key with the configured
            // charges and recharge, and strips its visuals. The clone is then assigned to the
            // component and recorded under the spell's type.
            SpellData ds = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data("SPELL_TEL_TELE_BLAST","SPELL_BAS_VENTO") ?? fallback, "Psystrike",
                KeyStrike, Cfg.MewtwoStrikeCharges.Value, Cfg.MewtwoStrikeRecharge.Value, 1f));
            strike.spellData = ds;
            SpellDataStore.Set(typeof(MewtwoStrikeSpell), ds);

            MewtwoConfusionSpell conf = tpl.AddComponent<MewtwoConfusionSpell>();
            SpellData dc = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data("SPELL_TEL_TELE_LOCK","SPELL_ILU_SCOUT") ?? fallback, "Confusion",
                KeyConfusion, Cfg.MewtwoConfusionCharges.Value, Cfg.MewtwoConfusionRecharge.Value, 1f));
            // Replaces the event only when blast was found and its impact event is set; otherwise
            // Confusion keeps the event cloned from its own source.
            if (blast != null && !blast.impactEvent.IsNull) dc.impactEvent = blast.impactEvent;
            conf.spellData = dc;
            SpellDataStore.Set(typeof(MewtwoConfusionSpell), dc);

            MewtwoBarrierSpell bar = tpl.AddComponent<MewtwoBarrierSpell>();
            SpellData db = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data("SPELL_BLS_AEGIS","SPELL_BLS_BUB_ANA") ?? fallback, "Barrier",
                KeyBarrier, Cfg.MewtwoBarrierCharges.Value, Cfg.MewtwoBarrierRecharge.Value, 1f));
            bar.spellData = db;
            SpellDataStore.Set(typeof(MewtwoBarrierSpell), db);

            MewtwoRecoverSpell rec = tpl.AddComponent<MewtwoRecoverSpell>();
            SpellData dr = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data("SPELL_BLS_MERCI","SPELL_BLS_BUB_ANA") ?? fallback, "Recover",
                KeyRecover, Cfg.MewtwoRecoverCharges.Value, Cfg.MewtwoRecoverRecharge.Value, 1f));
            rec.spellData = dr;
            SpellDataStore.Set(typeof(MewtwoRecoverSpell), dr);

            MewtwoBoostSpell boost = tpl.AddComponent<MewtwoBoostSpell>();
            SpellData db2 = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data("SPELL_FIR_MINE","SPELL_BAS_TEMPEST") ?? fallback, "Psycho Boost",
                KeyBoost, Cfg.MewtwoBoostCharges.Value, Cfg.MewtwoBoostRecharge.Value, 1f));
            // Psycho Boost gets the same blast impact event as Confusion, under the same guard.
            if (blast != null && !blast.impactEvent.IsNull) db2.impactEvent = blast.impactEvent;
            { SpellData aegis = c.Data("SPELL_BLS_AEGIS");
              if (aegis != null && !aegis.castEvent.IsNull) db2.customEvent = aegis.castEvent; }
            // Only Psycho Boost takes its secret flag from config; the other four spells keep
            // their component default.
            boost.spellData = db2; boost.isSecret = Cfg.MewtwoBoostSecret.Value;
            SpellDataStore.Set(typeof(MewtwoBoostSpell), db2);

            // The array order sets the order of the spells on the voice spell. Each component
            // added above must appear here to be castable.
            voice.spells = new Spell[] { strike, conf, bar, rec, boost };
            return true;
        }
    }
}
