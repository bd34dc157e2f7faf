/*
 * Builds the Itachi wand. PickBase picks a game wand prefab whose prop holds a VoiceSpell. Setup
 * adds four spell components to that template, gives each a stripped clone of an existing game
 * spell's data and makes them the voice spell's whole list. Phrases and SpellAbout use the same
 * four key constants that Setup passes to Clone. Names, phrases, charges, recharge times and
 * Totsuka Blade's secret flag all come from Cfg.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    internal sealed class ItachiWandDef : CustomWand
    {
        public override string Id { get { return "ItachiWand"; } }
        public override string NameKey { get { return "ITACHI_WAND_NAME"; } }
        public override string DisplayName { get { return Cfg.ItachiWandName.Value; } }
        public override Color Tint { get { return new Color(0.62f, 0.07f, 0.12f, 1f); } }
        /// <summary>
        /// Null here, unlike the Jujutsu wand, which names SwapSpell; this wand's spell list is
        /// built only from new components.
        /// </summary>
        protected override Type KeepSpellType { get { return null; } }

        /// <summary>
        /// Each key is passed to Clone in Setup and is also used in Phrases and SpellAbout, so a
        /// spell's phrase, help text and data share one identifier.
        /// </summary>
        public const string KeyDratavex = "ITACHI_DRATAVEX";
        public const string KeyCrow = "ITACHI_CROW_CLONE";
        public const string KeySusanoo = "ITACHI_SUSANOO";
        public const string KeyTotsuka = "ITACHI_TOTSUKA_BLADE";

        public override Dictionary<string, string> Phrases()
        {
            return new Dictionary<string, string>
            {
                { KeyDratavex, Cfg.ItachiDratavexPhrase.Value },
                { KeyCrow, Cfg.ItachiCrowPhrase.Value },
                { KeySusanoo, Cfg.ItachiSusanooPhrase.Value },
                { KeyTotsuka, Cfg.ItachiTotsukaPhrase.Value },
            };
        }

        public override Dictionary<string, string> SpellAbout()
        {
            return new Dictionary<string, string>
            {
                { KeyDratavex, "Monsters near you fight illusions of themselves; the one you aim at is trapped among copies of itself on crosses while swords stab it." },
                { KeyCrow, "Turn into a crow and fly for two minutes. Say it again to turn back." },
                { KeySusanoo, "A ghostly red warrior with a mirror shield surrounds you: almost no damage gets through, and attackers get it back." },
                { KeyTotsuka, "A ghostly arm drives a spirit sword into the monster you aim at and seals it away for a while." },
            };
        }

        protected override GameObject PickBase(Catalog catalog)
        {
            // Tries these prefabs in order and takes the first whose NetworkPuppetWandProp holds a
            // VoiceSpell. A prefab that is missing or holds another spell type is skipped. If none
            // qualify, it falls back to a wand carrying PushSpell.
            foreach (string name in new[] { "PropWandOfIllusions", "PropWandOfAstral", "PropWandOfBasics" })
            {
                GameObject p = catalog.PrefabNamed(name);
                if (p == null) continue;
                NetworkPuppetWandProp pr = p.GetComponent<NetworkPuppetWandProp>();
                if (pr != null && pr.Spell is VoiceSpell) return p;
            }
            return catalog.WandWith<PushSpell>(null);
        }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // telport is the only required donor. If this lookup yields null, Setup logs an error
            // and returns false before any component is added.
            SpellData telport = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_MINE", "SPELL_ARC_SWAP");
            if (telport == null)
            {
                Plugin.Log.LogError("Itachi Wand: couldn't find any of the game's spells to base it on.");
                return false;
            }
            // life falls back to telport, so it is never null here, and its impact sound can be
            // read below without a null check.
            SpellData life = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO") ?? telport;
            // aegis may be null. It is used only as Susanoo's first donor and for its cast sound.
            SpellData aegis = c.Data("SPELL_BLS_AEGIS");

            ItachiDratavexSpell dratavex = tpl.AddComponent<ItachiDratavexSpell>();
            // Each spell clones a donor's data under its own name, key and Cfg charges and
            // recharge, then strips the visuals. The ?? chain drops to life when the named donors
            // are missing.
            SpellData dratavexData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data("SPELL_ARC_LUX_ANA", "SPELL_TEL_TELE_LOCK") ?? life, "Dratavex", KeyDratavex, Cfg.ItachiDratavexCharges.Value, Cfg.ItachiDratavexRecharge.Value, 1f));
            // The impact sound is replaced only when life has one; otherwise the clone keeps its
            // donor's sound.
            if (!life.impactEvent.IsNull) dratavexData.impactEvent = life.impactEvent;
            dratavex.spellData = dratavexData;
            // Set records the data under the spell's component type, in addition to the
            // component's own spellData field.
            SpellDataStore.Set(typeof(ItachiDratavexSpell), dratavexData);

            ItachiCrowSpell crow = tpl.AddComponent<ItachiCrowSpell>();
            SpellData crowData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data("SPELL_ILU_POOF", "SPELL_BAS_UPDOG") ?? life, "Crow Clone", KeyCrow, Cfg.ItachiCrowCharges.Value, Cfg.ItachiCrowRecharge.Value, 1f));
            crow.spellData = crowData;
            SpellDataStore.Set(typeof(ItachiCrowSpell), crowData);

            ItachiSusanooSpell susanoo = tpl.AddComponent<ItachiSusanooSpell>();
            // Donor order for Susanoo is aegis, then the bubble spell, then life.
            SpellData susanooData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                aegis ?? c.Data("SPELL_BLS_BUB_ANA") ?? life, "Susanoo", KeySusanoo, Cfg.ItachiSusanooCharges.Value, Cfg.ItachiSusanooRecharge.Value, 1f));
            // When aegis exists, its cast sound becomes Susanoo's custom event.
            if (aegis != null && !aegis.castEvent.IsNull) susanooData.customEvent = aegis.castEvent;
            if (!life.impactEvent.IsNull) susanooData.impactEvent = life.impactEvent;
            susanoo.spellData = susanooData;
            SpellDataStore.Set(typeof(ItachiSusanooSpell), susanooData);

            ItachiTotsukaSpell totsuka = tpl.AddComponent<ItachiTotsukaSpell>();
            SpellData totsukaData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data("SPELL_ARC_TELE_PORT_ANA", "SPELL_TEL_TELE_LOCK") ?? life, "Totsuka Blade", KeyTotsuka, Cfg.ItachiTotsukaCharges.Value, Cfg.ItachiTotsukaRecharge.Value, 1f));
            if (!life.impactEvent.IsNull) totsukaData.impactEvent = life.impactEvent;
            totsuka.spellData = totsukaData;
            // Totsuka Blade is the only spell here whose secret flag is read from Cfg.
            totsuka.isSecret = Cfg.ItachiTotsukaSecret.Value;
            SpellDataStore.Set(typeof(ItachiTotsukaSpell), totsukaData);

            // Assigning a new array replaces whatever spells the base voice spell held. The order
            // is dratavex, crow, susanoo, totsuka.
            voice.spells = new Spell[] { dratavex, crow, susanoo, totsuka };
            return true;
        }
    }
}
