/*
 * Defines the Deku Wand, a CustomWand in the MyHeroAcademia series with five voice-cast spells.
 * Unlike the wands that build their spells by hand, it hands base selection to LawKit.Base and
 * per-spell setup to LawKit.Add. LawKit.Add takes the template, catalog, fallback recipe,
 * preferred source names, display name, key, configured charges and recharge, a further SpellData
 * and a secret flag, and returns the added component. Setup then sets the five components as the
 * voice spell list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    internal sealed class DekuWandDef : CustomWand
    {
        /// <summary>
        /// Each key must match across Phrases, SpellAbout and the LawKit.Add calls in Setup.
        /// </summary>
        public const string KeyDetroit = "DEKU_DETROIT_SMASH", KeyDelaware = "DEKU_DELAWARE_SMASH",
                            KeyCowl = "DEKU_FULL_COWL", KeyWhip = "DEKU_BLACKWHIP",
                            KeyHundred = "DEKU_HUNDRED_PERCENT";

        public override string Id { get { return "DekuWand"; } }
        public override string NameKey { get { return "DEKU_WAND_NAME"; } }
        public override string DisplayName { get { return Cfg.DekuWandName.Value; } }
        public override Color Tint { get { return new Color(0.5f, 1f, 0.6f, 1f); } }
        public override string Series { get { return "MyHeroAcademia"; } }
        protected override Type KeepSpellType { get { return null; } }

        public override Dictionary<string, string> Phrases()
        {
            return new Dictionary<string, string>
            {
                { KeyDetroit,   Cfg.DekuDetroitPhrase.Value },
                { KeyDelaware,  Cfg.DekuDelawarePhrase.Value },
                { KeyCowl,      Cfg.DekuCowlPhrase.Value },
                { KeyWhip,      Cfg.DekuWhipPhrase.Value },
                { KeyHundred,   Cfg.DekuHundredPhrase.Value },
            };
        }

        public override Dictionary<string, string> SpellAbout()
        {
            return new Dictionary<string, string>
            {
                { KeyDetroit,   "A green-lightning punch: the air it shoves out hits everything in front of you." },
                { KeyDelaware,  "A finger flick fires a ball of air that blasts monsters and objects back hard." },
                { KeyCowl,      "Green lightning over your body: faster, tireless and higher jumps for a while." },
                { KeyWhip,      "Black tendrils catch the wall or ledge you aim at and reel you in." },
                { KeyHundred,   "Everything in one punch: costs you health, but the blast wrecks the whole corridor ahead." },
            };
        }

        protected override UnityEngine.GameObject PickBase(Catalog catalog)
        {
            // Passes Basics, Telekinesis and Elements as the preferred base prefabs, in that
            // order.
            return LawKit.Base(catalog, "PropWandOfBasics", "PropWandOfTelekinesis", "PropWandOfElements");
        }

        protected override bool Setup(UnityEngine.GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // Fallback for every LawKit.Add call. If none of the three is found, setup logs an
            // error and returns false before any component is added.
            SpellData recipe = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_MINE");
            if (recipe == null) { Plugin.Log.LogError("Deku Wand: couldn't find any of the game's spells to base it on."); return false; }
            // Looked up once and passed to both Detroit and Delaware as their extra SpellData; it
            // is null if the telekinesis blast is missing.
            SpellData detroitSrc = c.Data("SPELL_TEL_TELE_BLAST");

            DekuDetroitSpell detroitComp = LawKit.Add<DekuDetroitSpell>(tpl, c, recipe, new string[] { "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO" }, "Detroit Smash", KeyDetroit, Cfg.DekuDetroitCharges.Value, Cfg.DekuDetroitRecharge.Value, detroitSrc, false);
            DekuDelawareSpell delawareComp = LawKit.Add<DekuDelawareSpell>(tpl, c, recipe, new string[] { "SPELL_BAS_VENTO", "SPELL_TEL_TELE_BLAST" }, "Delaware Smash", KeyDelaware, Cfg.DekuDelawareCharges.Value, Cfg.DekuDelawareRecharge.Value, detroitSrc, false);
            // Full Cowl and Black Whip pass null for the extra SpellData and false for the secret
            // flag.
            DekuFullCowlSpell cowlComp = LawKit.Add<DekuFullCowlSpell>(tpl, c, recipe, new string[] { "SPELL_FIR_LEGS", "SPELL_BAS_UPDOG" }, "Full Cowl", KeyCowl, Cfg.DekuCowlCharges.Value, Cfg.DekuCowlRecharge.Value, null, false);
            DekuBlackwhipSpell whipComp = LawKit.Add<DekuBlackwhipSpell>(tpl, c, recipe, new string[] { "SPELL_ARC_GRAB_ANA", "SPELL_ARC_BLINK" }, "Black Whip", KeyWhip, Cfg.DekuWhipCharges.Value, Cfg.DekuWhipRecharge.Value, null, false);
            // 100% Smash is the only spell here with a config-driven secret flag. Its extra
            // SpellData is looked up with the fire mine before the telekinesis blast, the reverse
            // of Detroit's source.
            DekuHundredSpell hundredComp = LawKit.Add<DekuHundredSpell>(tpl, c, recipe, new string[] { "SPELL_TEL_TELE_BLAST", "SPELL_FIR_MINE" }, "100% Smash", KeyHundred, Cfg.DekuHundredCharges.Value, Cfg.DekuHundredRecharge.Value, c.Data("SPELL_FIR_MINE", "SPELL_TEL_TELE_BLAST"), Cfg.DekuHundredSecret.Value);

            // The array order matches the order of the Add calls.
            voice.spells = new Spell[] { detroitComp, delawareComp, cowlComp, whipComp, hundredComp };
            return true;
        }
    }
}
