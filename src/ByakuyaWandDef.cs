/*
 * Builds a five-spell custom wand in the Bleach series. Prefab choice and per-spell setup are
 * handed to ToshiroKit helpers. Setup checks for a fallback SpellData, creates each spell through
 * ToshiroKit.AddSpell with a name, a key, configured charges and recharge, and two candidate
 * source ids. It then marks one spell secret from configuration and lists all five on the voice
 * spell. Phrases and SpellAbout share the same five keys.
 */
using System;
using System.Collections.Generic;

namespace JujutsuWand
{
    internal sealed class ByakuyaWandDef : CustomWand
    {
        public override string Id => "ByakuyaWand";
        public override string NameKey => "BYAKUYA_WAND_NAME";
        public override string DisplayName => Cfg.ByakuyaWandName.Value;
        public override UnityEngine.Color Tint => new UnityEngine.Color(1f, 0.82f, 0.9f);
        public override string Series => "Bleach";
        protected override Type KeepSpellType => null;

        public const string KeySenbon = "BYAKUYA_SENBONZAKURA";
        public const string KeyByakurai = "BYAKUYA_BYAKURAI";
        public const string KeySenkei = "BYAKUYA_SENKEI";
        public const string KeyUtsusemi = "BYAKUYA_UTSUSEMI";
        public const string KeyKageyoshi = "BYAKUYA_KAGEYOSHI";

        public override Dictionary<string, string> Phrases()
        {
            Dictionary<string, string> d = new Dictionary<string, string>();
            d[KeySenbon] = Cfg.ByakuyaSenbonPhrase.Value;
            d[KeyByakurai] = Cfg.ByakuyaByakuraiPhrase.Value;
            d[KeySenkei] = Cfg.ByakuyaSenkeiPhrase.Value;
            d[KeyUtsusemi] = Cfg.ByakuyaUtsusemiPhrase.Value;
            d[KeyKageyoshi] = Cfg.ByakuyaKageyoshiPhrase.Value;
            return d;
        }

        public override Dictionary<string, string> SpellAbout()
        {
            Dictionary<string, string> d = new Dictionary<string, string>();
            d[KeySenbon] = "A stream of pink blade-petals chases your crosshair for a few seconds, shredding what it passes through.";
            d[KeyByakurai] = "A thin white lightning bolt pierces every monster in a line.";
            d[KeySenkei] = "A ring of swords rises around the monster under your crosshair and traps it.";
            d[KeyUtsusemi] = "Flash-step away, leaving an afterimage monsters go for while they lose track of you.";
            d[KeyKageyoshi] = "A storm of a million petals whirls around you, shredding everything near you.";
            return d;
        }

        /// <summary>
        /// ToshiroKit.WandBase receives three prefab names in preference order, starting with
        /// PropWandOfBlessed.
        /// </summary>
        protected override UnityEngine.GameObject PickBase(Catalog catalog) =>
            ToshiroKit.WandBase(catalog, "PropWandOfBlessed", "PropWandOfMinorArcanes", "PropWandOfBasics");

        protected override bool Setup(UnityEngine.GameObject tpl, YAPYAP.VoiceSpell voice, Catalog c)
        {
            // This check runs before any ToshiroKit.AddSpell call, so a failed setup returns false
            // without adding spells.
            YAPYAP.SpellData fallback = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_BLS_AEGIS", "SPELL_FIR_MINE");
            if (fallback == null) { Plugin.Log.LogError("Byakuya Wand: couldn't find any of the game's spells to base it on."); return false; }

            // Each AddSpell call passes the template, the catalog, fallback, the display name, the
            // key, the charges and the recharge, followed by two candidate ids. Senbonzakura and
            // Kageyoshi both list SPELL_BAS_TEMPEST first but differ in their second id.
            ByakuyaSenbonSpell senbon = ToshiroKit.AddSpell<ByakuyaSenbonSpell>(tpl, c, fallback, "Senbonzakura", KeySenbon,
                Cfg.ByakuyaSenbonCharges.Value, Cfg.ByakuyaSenbonRecharge.Value, "SPELL_BAS_TEMPEST", "SPELL_BAS_VENTO");
            ByakuyaByakuraiSpell byakurai = ToshiroKit.AddSpell<ByakuyaByakuraiSpell>(tpl, c, fallback, "Byakurai", KeyByakurai,
                Cfg.ByakuyaByakuraiCharges.Value, Cfg.ByakuyaByakuraiRecharge.Value, "SPELL_ARC_LUX_ANA", "SPELL_TEL_TELE_BLAST");
            ByakuyaSenkeiSpell senkei = ToshiroKit.AddSpell<ByakuyaSenkeiSpell>(tpl, c, fallback, "Senkei", KeySenkei,
                Cfg.ByakuyaSenkeiCharges.Value, Cfg.ByakuyaSenkeiRecharge.Value, "SPELL_TEL_TELE_LOCK", "SPELL_ICE_LOCK_FROST");
            ByakuyaUtsusemiSpell utsusemi = ToshiroKit.AddSpell<ByakuyaUtsusemiSpell>(tpl, c, fallback, "Utsusemi", KeyUtsusemi,
                Cfg.ByakuyaUtsusemiCharges.Value, Cfg.ByakuyaUtsusemiRecharge.Value, "SPELL_ARC_BLINK", "SPELL_ILL_DECOY");
            ByakuyaKageyoshiSpell kageyoshi = ToshiroKit.AddSpell<ByakuyaKageyoshiSpell>(tpl, c, fallback, "Senbonzakura Kageyoshi", KeyKageyoshi,
                Cfg.ByakuyaKageyoshiCharges.Value, Cfg.ByakuyaKageyoshiRecharge.Value, "SPELL_BAS_TEMPEST", "SPELL_BLS_AEGIS");
            // Here the secret flag is set on the returned component after AddSpell, not passed as
            // an argument. Only Kageyoshi gets it.
            kageyoshi.isSecret = Cfg.ByakuyaKageyoshiSecret.Value;

            // This array sets the order of the five spells on the voice spell.
            voice.spells = new YAPYAP.Spell[] { senbon, byakurai, senkei, utsusemi, kageyoshi };
            return true;
        }
    }
}
