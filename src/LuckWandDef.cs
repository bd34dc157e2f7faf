/*
 * Describes a five-spell lightning wand. PickBase chooses a template prefab itself, and Setup
 * builds each spell through CharmySetup.Add. Setup resolves one fallback spell data record and
 * returns false without adding anything if it is missing. Each spell is then added with its
 * display name, key, config charges and recharge, and two source spell names. The roar is marked
 * secret afterward, and the voice spell's list is set last.
 */
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Luck wand: five lightning spells built through the CharmySetup helpers.
    /// </summary>
    internal sealed class LuckWandDef : CustomWand
    {
        public override string Id { get { return "LuckWand"; } }
        public override string NameKey { get { return "LUCK_WAND_NAME"; } }
        public override string DisplayName { get { return Cfg.LuckWandName.Value; } }
        public override Color Tint { get { return new Color(1f, 0.97f, 0.7f, 1f); } }
        public override string Series { get { return "BlackClover"; } }
        protected override System.Type KeepSpellType { get { return null; } }

        /// <summary>
        /// The keys link each phrase and description to its spell. Dictionary.Add throws on a
        /// repeated key, so all five must stay distinct.
        /// </summary>
        public const string KeyOrb = "LUCK_CRUMBLING_ORB";
        public const string KeyGloves = "LUCK_THUNDER_GLOVES";
        public const string KeyChains = "LUCK_THUNDER_CHAINS";
        public const string KeyBoots = "LUCK_THUNDER_BOOTS";
        public const string KeyRoar = "LUCK_THUNDER_ROAR";

        public override Dictionary<string, string> Phrases()
        {
            var d = new Dictionary<string, string>();
            d.Add(KeyOrb, Cfg.LuckOrbPhrase.Value);
            d.Add(KeyGloves, Cfg.LuckGlovesPhrase.Value);
            d.Add(KeyChains, Cfg.LuckChainsPhrase.Value);
            d.Add(KeyBoots, Cfg.LuckBootsPhrase.Value);
            d.Add(KeyRoar, Cfg.LuckRoarPhrase.Value);
            return d;
        }
        public override Dictionary<string, string> SpellAbout()
        {
            var d = new Dictionary<string, string>();
            d.Add(KeyOrb, "A crackling orb of lightning flies out and bursts on what it hits.");
            d.Add(KeyGloves, "A flurry of lightning punches in front of you.");
            d.Add(KeyChains, "Chains of lightning link the monsters where you aim and hold them still.");
            d.Add(KeyBoots, "Lightning-fast feet: you run much faster, without tiring.");
            d.Add(KeyRoar, "A lightning storm rages around you, striking every monster near.");
            return d;
        }

        /// <summary>
        /// Tries the prefabs in the order elements, basics, telekinesis and takes the first whose
        /// NetworkPuppetWandProp carries a VoiceSpell, the component Setup fills. For example, if
        /// the elements prefab is missing, the basics prefab is checked next. If no listed prefab
        /// qualifies, it falls back to the wand with a PushSpell.
        /// </summary>
        protected override GameObject PickBase(Catalog catalog)
        {
            var order = new[] { "PropWandOfElements", "PropWandOfBasics", "PropWandOfTelekinesis" };
            foreach (var n in order)
            {
                var go = catalog.PrefabNamed(n);
                if (go == null) continue;
                var w = go.GetComponent<NetworkPuppetWandProp>();
                if (w != null && w.Spell is VoiceSpell) return go;
            }
            return catalog.WandWith<PushSpell>();
        }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // safeSpell is handed to every Add call as the fallback source. If none of the four
            // names resolves, Setup logs and returns false.
            var safeSpell = c.Data("SPELL_BAS_VENTO", "SPELL_TEL_TELE_BLAST", "SPELL_FIR_MINE", "SPELL_BLS_AEGIS");
            if (safeSpell == null)
            {
                Plugin.Log.LogError("Luck Wand: couldn't find any of the game's spells to base it on.");
                return false;
            }
            // Unlike the other kit helpers, CharmySetup.Add takes its two source spell names as
            // the trailing arguments, after charges and recharge.
            var orb = CharmySetup.Add<LuckOrbSpell>(tpl, c, safeSpell, "Thunder Crumbling Orb", KeyOrb, Cfg.LuckOrbCharges.Value, Cfg.LuckOrbRecharge.Value, "SPELL_FIR_BALLS", "SPELL_TEL_TELE_BLAST");
            var gloves = CharmySetup.Add<LuckGlovesSpell>(tpl, c, safeSpell, "Thunder God's Gloves", KeyGloves, Cfg.LuckGlovesCharges.Value, Cfg.LuckGlovesRecharge.Value, "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");
            var chains = CharmySetup.Add<LuckChainsSpell>(tpl, c, safeSpell, "Thunder Chains", KeyChains, Cfg.LuckChainsCharges.Value, Cfg.LuckChainsRecharge.Value, "SPELL_TEL_TELE_LOCK", "SPELL_ARC_GRAB_ANA");
            var boots = CharmySetup.Add<LuckBootsSpell>(tpl, c, safeSpell, "Thunder God's Boots", KeyBoots, Cfg.LuckBootsCharges.Value, Cfg.LuckBootsRecharge.Value, "SPELL_FIR_LEGS", "SPELL_BAS_UPDOG");
            var roar = CharmySetup.Add<LuckRoarSpell>(tpl, c, safeSpell, "Thunder God's Roar", KeyRoar, Cfg.LuckRoarCharges.Value, Cfg.LuckRoarRecharge.Value, "SPELL_BAS_TEMPEST", "SPELL_TEL_TELE_BLAST");
            // The secret flag is set on the returned component after it is added, rather than
            // passed into Add. Only the roar gets it.
            roar.isSecret = Cfg.LuckRoarSecret.Value;
            // The array order decides the order of the spells in the voice spell, and true is
            // returned only after this list is set.
            voice.spells = new Spell[] { orb, gloves, chains, boots, roar };
            return true;
        }
    }
}
