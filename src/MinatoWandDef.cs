/*
 * Describes a five-spell teleport-and-chakra wand. PickBase picks a game prefab whose wand prop
 * holds a VoiceSpell. Setup resolves two shared sources, a blink spell and a blast spell, and
 * clones them for most of the five components, adding an event from one to another where wanted.
 * Each clone is recorded by spell type, and the VoiceSpell's list is replaced in order. Unlike
 * most wands in this set, it does not override Series.
 */
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;
using BC = YAPYAP.SpellChoice.SpellComponent.BaseColor;

namespace JujutsuWand
{
    internal sealed class MinatoWandDef : CustomWand
    {
        public override string Id       { get { return "MinatoWand"; } }
        public override string NameKey  { get { return "MINATO_WAND_NAME"; } }
        public override string DisplayName { get { return Cfg.MinatoWandName.Value; } }
        public override Color Tint      { get { return new Color(1.00f, 0.90f, 0.32f, 1f); } }  // Flash-step yellow
        protected override System.Type KeepSpellType { get { return null; } }

        /// <summary>
        /// These keys join the config phrases, the descriptions and the SpellData keys set in
        /// Setup, so each must match across all three.
        /// </summary>
        public const string KeyRaijin  = "MINATO_FLYING_RAIJIN";
        public const string KeyMark    = "MINATO_THUNDER_GOD_MARK";
        public const string KeyRasengan = "MINATO_RASENGAN";
        public const string KeyReaper  = "MINATO_REAPER_DEATH_SEAL";
        public const string KeyFlash   = "MINATO_FLASH_RASENGAN";

        /// <summary>
        /// A fresh dictionary is built from current config values on each call.
        /// </summary>
        public override Dictionary<string, string> Phrases()
        {
            return new Dictionary<string, string> {
                { KeyRaijin, Cfg.MinatoRaijinPhrase.Value },
                { KeyMark, Cfg.MinatoMarkPhrase.Value },
                { KeyRasengan, Cfg.MinatoRasenganPhrase.Value },
                { KeyReaper, Cfg.MinatoReaperPhrase.Value },
                { KeyFlash, Cfg.MinatoFlashPhrase.Value } };
        }

        public override Dictionary<string, string> SpellAbout()
        {
            return new Dictionary<string, string> {
                { KeyRaijin, "Teleport to where you aim." },
                { KeyMark, "Mark the monster or player you aim at; say it again to teleport next to them, wherever they are." },
                { KeyRasengan, "A spinning orb of pale chakra that bursts on impact." },
                { KeyReaper, "A death god drags the monster you aim at underground." },
                { KeyFlash, "Teleport above a monster and slam a rasengan down on it. The shockwave throws everything around." } };
        }

        protected override GameObject PickBase(Catalog c)
        {
            // Four candidates, MinorArcanes first. The first one that exists and whose
            // NetworkPuppetWandProp holds a VoiceSpell is used; if none qualifies, any wand with a
            // PushSpell is used.
            string[] tries = new string[] { "PropWandOfMinorArcanes", "PropWandOfAstral",
                                            "PropWandOfTelekinesis", "PropWandOfBasics" };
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
            // If none of these three resolves, Setup logs an error and returns false, leaving no
            // spells added.
            SpellData fallback = c.Data("SPELL_TEL_TELE_BLAST","SPELL_BAS_VENTO","SPELL_FIR_MINE");
            if (fallback == null) { Plugin.Log.LogError("Minato Wand: couldn't find any of the game's spells to base it on."); return false; }
            // Because fallback was already checked for null, blast is never null from here on.
            // That is why the Reaper step uses blast without a null check.
            SpellData blast = c.Data("SPELL_TEL_TELE_BLAST") ?? fallback;     // blast SFX
            // blink, also never null, is cloned for two spells and lends its cast event to Flash
            // Rasengan.
            SpellData blink = c.Data("SPELL_ARC_BLINK","SPELL_ARC_SWAP") ?? fallback;   // single-caster teleport + SFX

            MinatoRaijinSpell raijin = tpl.AddComponent<MinatoRaijinSpell>();
            // Raijin and Thunder God Mark both clone the same blink data, and each gets its own
            // copy under its own key.
            SpellData dr = SpellDataStore.StripVisuals(SpellDataStore.Clone(blink, "Flying Raijin",
                KeyRaijin, Cfg.MinatoRaijinCharges.Value, Cfg.MinatoRaijinRecharge.Value, 0.5f));
            raijin.spellData = dr; SpellDataStore.Set(typeof(MinatoRaijinSpell), dr);

            MinatoThunderGodSpell mark = tpl.AddComponent<MinatoThunderGodSpell>();
            SpellData dm = SpellDataStore.StripVisuals(SpellDataStore.Clone(blink, "Flying Thunder God",
                KeyMark, Cfg.MinatoMarkCharges.Value, Cfg.MinatoMarkRecharge.Value, 0.5f));
            mark.spellData = dm; SpellDataStore.Set(typeof(MinatoThunderGodSpell), dm);

            MinatoRasenganSpell rasengan = tpl.AddComponent<MinatoRasenganSpell>();
            SpellData dg = SpellDataStore.StripVisuals(SpellDataStore.Clone(blast, "Rasengan",
                KeyRasengan, Cfg.MinatoRasenganCharges.Value, Cfg.MinatoRasenganRecharge.Value, 0.5f));
            rasengan.spellData = dg; SpellDataStore.Set(typeof(MinatoRasenganSpell), dg);

            MinatoReaperSpell reaper = tpl.AddComponent<MinatoReaperSpell>();
            // Reaper is the only spell here that looks up its own candidates rather than using
            // blink or blast directly.
            SpellData dp = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data("SPELL_TEL_TELE_LOCK","SPELL_BLS_AEGIS") ?? fallback, "Reaper Death Seal",
                KeyReaper, Cfg.MinatoReaperCharges.Value, Cfg.MinatoReaperRecharge.Value, 1f));
            // Overwrites Reaper's impact event only when blast's event is set; otherwise the
            // cloned one stays.
            if (!blast.impactEvent.IsNull) dp.impactEvent = blast.impactEvent;
            // Reaper is fixed as not secret, whatever config says; only Flash Rasengan reads a
            // secret flag from config.
            reaper.spellData = dp; reaper.isSecret = false;
            SpellDataStore.Set(typeof(MinatoReaperSpell), dp);

            MinatoFlashRasenganSpell flash = tpl.AddComponent<MinatoFlashRasenganSpell>();
            // Flash Rasengan clones the blast data, then takes blink's cast event as its custom
            // event, so it combines parts of both sources.
            SpellData df = SpellDataStore.StripVisuals(SpellDataStore.Clone(blast, "Flash Rasengan",
                KeyFlash, Cfg.MinatoFlashCharges.Value, Cfg.MinatoFlashRecharge.Value, 1f));
            if (!blink.castEvent.IsNull) df.customEvent = blink.castEvent;   // single-player blink SFX
            flash.spellData = df; flash.isSecret = Cfg.MinatoFlashSecret.Value;
            SpellDataStore.Set(typeof(MinatoFlashRasenganSpell), df);

            // This array order is the spell order on the voice spell; each component added above
            // must be listed.
            voice.spells = new Spell[] { raijin, mark, rasengan, reaper, flash };
            return true;
        }
    }
}
