/*
 * Describes a five-spell wand that borrows the CharizardKitSetup helpers. PickBase passes three
 * prefab names to CharizardKitSetup.Base. Setup resolves a fallback spell data record and an
 * impact source, then adds each spell with two candidate source names, a display name, its key,
 * config charges and recharge, and an impact source or null. The voice spell's list is set last. A
 * missing fallback ends Setup with false before any component is added.
 */
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    internal sealed class LucarioWandDef : CustomWand
    {
        public override string Id { get { return "LucarioWand"; } }
        public override string NameKey { get { return "LUCARIO_WAND_NAME"; } }
        public override string DisplayName { get { return Cfg.LucarioWandName.Value; } }
        public override Color Tint { get { return new Color(0.4f, 0.6f, 1f, 1f); } }
        public override string Series { get { return "Pokemon"; } }
        protected override System.Type KeepSpellType { get { return null; } }

        /// <summary>
        /// The keys tie each phrase and description to its spell. Dictionary.Add throws on a
        /// duplicate, so the five must stay distinct.
        /// </summary>
        public const string KeySphere = "LUCARIO_AURA_SPHERE";
        public const string KeyPalm = "LUCARIO_FORCE_PALM";
        public const string KeySpeed = "LUCARIO_EXTREME_SPEED";
        public const string KeyDetect = "LUCARIO_DETECT";
        public const string KeyStaff = "LUCARIO_AURA_STAFF";

        public override Dictionary<string, string> Phrases()
        {
            var d = new Dictionary<string, string>();
            d.Add(KeySphere, Cfg.LucarioSpherePhrase.Value);
            d.Add(KeyPalm, Cfg.LucarioPalmPhrase.Value);
            d.Add(KeySpeed, Cfg.LucarioSpeedPhrase.Value);
            d.Add(KeyDetect, Cfg.LucarioDetectPhrase.Value);
            d.Add(KeyStaff, Cfg.LucarioStaffPhrase.Value);
            return d;
        }
        public override Dictionary<string, string> SpellAbout()
        {
            var d = new Dictionary<string, string>();
            d.Add(KeySphere, "A sphere of blue aura seeks out the monster you aim at (or the nearest one ahead) and never misses.");
            d.Add(KeyPalm, "A point-blank blast of aura from your palm stuns whatever is in front of you and hurls it away.");
            d.Add(KeySpeed, "You blur forward several meters in an instant, striking everything you pass.");
            // Description text only; the length of the protection is not set anywhere in this
            // file.
            d.Add(KeyDetect, "You sense what's coming: for a few seconds, the next hit on you does nothing at all.");
            d.Add(KeyStaff, "A staff of pure aura spins around you, smashing everything in reach.");
            return d;
        }

        protected override GameObject PickBase(Catalog catalog)
        {
            // Prefab names are passed in the order basics, telekinesis, elements; the choice among
            // them happens inside CharizardKitSetup.Base.
            return CharizardKitSetup.Base(catalog, "PropWandOfBasics", "PropWandOfTelekinesis", "PropWandOfElements");
        }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // All five spells fall back to this record. If none of the four names resolves, Setup
            // logs and returns false before changing the template.
            var safeSpell = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_MINE", "SPELL_BLS_AEGIS");
            if (safeSpell == null)
            {
                Plugin.Log.LogError("Lucario Wand: couldn't find any of the game's spells to base it on.");
                return false;
            }
            // impactBase may be null when neither candidate exists, and it is still passed to four
            // of the spells.
            var impactBase = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");

            var sphere = CharizardKitSetup.Add<LucarioAuraSphereSpell>(tpl, c, safeSpell, new[] { "SPELL_ARC_LUX_ANA", "SPELL_TEL_TELE_BLAST" }, "Aura Sphere", KeySphere, Cfg.LucarioSphereCharges.Value, Cfg.LucarioSphereRecharge.Value, impactBase);
            var palm = CharizardKitSetup.Add<LucarioForcePalmSpell>(tpl, c, safeSpell, new[] { "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO" }, "Force Palm", KeyPalm, Cfg.LucarioPalmCharges.Value, Cfg.LucarioPalmRecharge.Value, impactBase);
            var speed = CharizardKitSetup.Add<LucarioExtremeSpeedSpell>(tpl, c, safeSpell, new[] { "SPELL_ARC_BLINK", "SPELL_BAS_VENTO" }, "Extreme Speed", KeySpeed, Cfg.LucarioSpeedCharges.Value, Cfg.LucarioSpeedRecharge.Value, impactBase);
            // Detect is the only spell given null for its impact source.
            var detect = CharizardKitSetup.Add<LucarioDetectSpell>(tpl, c, safeSpell, new[] { "SPELL_BLS_AEGIS", "SPELL_BLS_BUB_ANA" }, "Detect", KeyDetect, Cfg.LucarioDetectCharges.Value, Cfg.LucarioDetectRecharge.Value, null);
            // Aura Staff alone passes a secret flag from config, as the trailing argument.
            var staff = CharizardKitSetup.Add<LucarioAuraStaffSpell>(tpl, c, safeSpell, new[] { "SPELL_BAS_TEMPEST", "SPELL_BAS_VENTO" }, "Aura Staff", KeyStaff, Cfg.LucarioStaffCharges.Value, Cfg.LucarioStaffRecharge.Value, impactBase, Cfg.LucarioStaffSecret.Value);

            // The voice spell receives the spells in this order, and Setup reports success only
            // after the list is set.
            voice.spells = new Spell[] { sphere, palm, speed, detect, staff };
            return true;
        }
    }
}
