/*
 * Defines a five-spell mirror wand built on one of the game's prop wands. PickBase prefers the
 * illusions prefab, then astral, then basics, keeping the first whose prop holds a VoiceSpell;
 * otherwise it asks the catalog for a push-spell wand. Setup resolves a shared fallback SpellData
 * and hands each spell to CharmySetup.Add. Each call passes the spell's name, key, configured
 * charges and recharge, and a list of preferred source spells. Setup then installs all five
 * components on the voice spell.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // ---------------------------------------------------------------------
    // GAUCHE WAND - Reflect Ray, Mirror Shield, Mirror Clone, Mirror Scout
    // and the secret Endless Reflection.
    // ---------------------------------------------------------------------
    internal sealed class GaucheWandDef : CustomWand
    {
        /// <summary>
        /// Each key is shared by Phrases, SpellAbout and that spell's setup call, so editing a
        /// value here changes all three together. The keys must stay distinct, because
        /// Dictionary.Add throws on a repeat.
        /// </summary>
        public const string KeyRay = "GAUCHE_REFLECT_RAY";
        public const string KeyShield = "GAUCHE_MIRROR_SHIELD";
        public const string KeyClone = "GAUCHE_MIRROR_CLONE";
        public const string KeyScout = "GAUCHE_MIRROR_SCOUT";
        public const string KeyEndless = "GAUCHE_ENDLESS_REFLECTION";

        public override string Id { get { return "GaucheWand"; } }
        public override string NameKey { get { return "GAUCHE_WAND_NAME"; } }
        public override string DisplayName { get { return Cfg.GaucheWandName.Value; } }
        public override Color Tint { get { return new Color(0.85f, 0.9f, 1f, 1f); } }
        public override string Series { get { return "BlackClover"; } }
        protected override Type KeepSpellType { get { return null; } }

        public override Dictionary<string, string> Phrases()
        {
            var phrases = new Dictionary<string, string>();
            phrases.Add(KeyRay, Cfg.GaucheRayPhrase.Value);
            phrases.Add(KeyShield, Cfg.GaucheShieldPhrase.Value);
            phrases.Add(KeyClone, Cfg.GaucheClonePhrase.Value);
            phrases.Add(KeyScout, Cfg.GaucheScoutPhrase.Value);
            phrases.Add(KeyEndless, Cfg.GaucheEndlessPhrase.Value);
            return phrases;
        }

        public override Dictionary<string, string> SpellAbout()
        {
            var about = new Dictionary<string, string>();
            about.Add(KeyRay, "A beam of light that bounces off walls, hurting everything it passes through.");
            about.Add(KeyShield, "A mirror in front of you takes the next attack and sends it back.");
            about.Add(KeyClone, "A mirror copy of you runs off, and the monsters near it chase it instead.");
            about.Add(KeyScout, "A hand mirror flies ahead and shows every monster near it through walls.");
            about.Add(KeyEndless, "Mirrors circle you and fire beams at every monster around.");
            return about;
        }

        /// <summary>
        /// A candidate is skipped when its prefab is missing, has no NetworkPuppetWandProp, or has
        /// a prop whose spell isn't a VoiceSpell.
        /// </summary>
        protected override GameObject PickBase(Catalog catalog)
        {
            foreach (string name in new[] { "PropWandOfIllusions", "PropWandOfAstral", "PropWandOfBasics" })
            {
                GameObject prefab = catalog.PrefabNamed(name);
                if (prefab == null) continue;
                NetworkPuppetWandProp prop = prefab.GetComponent<NetworkPuppetWandProp>();
                if (prop != null && prop.Spell is VoiceSpell) return prefab;
            }
            // Reached only when none of the three names qualifies.
            return catalog.WandWith<PushSpell>(null);
        }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // When fallback is null, Setup returns false before any component is added to tpl. The
            // voice spell's list is then left as it was.
            SpellData fallback = c.Data(new[] { "SPELL_ARC_LUX_ANA", "SPELL_BAS_VENTO", "SPELL_TEL_TELE_BLAST", "SPELL_BLS_AEGIS" });
            if (fallback == null)
            {
                Plugin.Log.LogError("Gauche Wand: couldn't find any of the game's spells to base it on.");
                return false;
            }
            // Each call gets its own preferred source names plus the shared fallback. Reflect Ray
            // and Endless Reflection name the same first choice.
            GaucheRaySpell ray = CharmySetup.Add<GaucheRaySpell>(tpl, c, fallback, "Reflect Ray", KeyRay,
                Cfg.GaucheRayCharges.Value, Cfg.GaucheRayRecharge.Value, new[] { "SPELL_ARC_LUX_ANA", "SPELL_TEL_TELE_BLAST" });
            GaucheShieldSpell shield = CharmySetup.Add<GaucheShieldSpell>(tpl, c, fallback, "Mirror Shield", KeyShield,
                Cfg.GaucheShieldCharges.Value, Cfg.GaucheShieldRecharge.Value, new[] { "SPELL_BLS_AEGIS", "SPELL_BLS_BUB_ANA" });
            // Mirror Clone is the only spell given the decoy data as its first preferred source.
            GaucheCloneSpell clone = CharmySetup.Add<GaucheCloneSpell>(tpl, c, fallback, "Mirror Clone", KeyClone,
                Cfg.GaucheCloneCharges.Value, Cfg.GaucheCloneRecharge.Value, new[] { "SPELL_ILL_DECOY", "SPELL_ILU_POOF" });
            GaucheScoutSpell scout = CharmySetup.Add<GaucheScoutSpell>(tpl, c, fallback, "Mirror Scout", KeyScout,
                Cfg.GaucheScoutCharges.Value, Cfg.GaucheScoutRecharge.Value, new[] { "SPELL_ILU_SCOUT", "SPELL_ARC_ASTRAL_EYES" });
            GaucheEndlessSpell endless = CharmySetup.Add<GaucheEndlessSpell>(tpl, c, fallback, "Endless Reflection", KeyEndless,
                Cfg.GaucheEndlessCharges.Value, Cfg.GaucheEndlessRecharge.Value, new[] { "SPELL_ARC_LUX_ANA", "SPELL_BAS_TEMPEST" });
            // Only Endless Reflection takes its secret flag from config. The flag is set on the
            // component after CharmySetup.Add returns it.
            endless.isSecret = Cfg.GaucheEndlessSecret.Value;
            // The array order is the spell order on the voice spell: Reflect Ray first, Endless
            // Reflection last.
            voice.spells = new Spell[] { ray, shield, clone, scout, endless };
            return true;
        }
    }
}
