/*
 * Describes a five-spell wand and hands both template choice and spell building to FriezaKitSetup.
 * Setup first asks for a fallback spell data record and returns false when there is none. It then
 * adds each spell with two candidate source spell names, a display name, its key and config
 * charges and recharge. Last, it sets the voice spell's list in the order disc, scatter, flare,
 * afterimage, swarm.
 */
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Krillin wand: five spells built through the shared FriezaKitSetup helpers.
    /// </summary>
    internal sealed class KrillinWandDef : CustomWand
    {
        public override string Id { get { return "KrillinWand"; } }
        public override string NameKey { get { return "KRILLIN_WAND_NAME"; } }
        /// <summary>
        /// The name comes from config and is read on each access, so changes show on the next read.
        /// </summary>
        public override string DisplayName { get { return Cfg.KrillinWandName.Value; } }
        public override Color Tint { get { return new Color(1f, 0.82f, 0.6f, 1f); } }
        public override string Series { get { return "DragonBall"; } }
        protected override System.Type KeepSpellType { get { return null; } }

        /// <summary>
        /// Each key is used once in Phrases, once in SpellAbout and once in Setup. Dictionary.Add
        /// throws on a repeated key, so all five must stay distinct.
        /// </summary>
        public const string KeyDisc = "KRILLIN_DESTRUCTO_DISC";
        public const string KeyScatter = "KRILLIN_SCATTERING_BULLET";
        public const string KeyFlare = "KRILLIN_SOLAR_FLARE";
        public const string KeyAfterimage = "KRILLIN_AFTERIMAGE";
        public const string KeySwarm = "KRILLIN_DISC_SWARM";

        public override Dictionary<string, string> Phrases()
        {
            var d = new Dictionary<string, string>();
            d.Add(KeyDisc, Cfg.KrillinDiscPhrase.Value);
            d.Add(KeyScatter, Cfg.KrillinScatterPhrase.Value);
            d.Add(KeyFlare, Cfg.KrillinFlarePhrase.Value);
            d.Add(KeyAfterimage, Cfg.KrillinAfterimagePhrase.Value);
            d.Add(KeySwarm, Cfg.KrillinSwarmPhrase.Value);
            return d;
        }
        public override Dictionary<string, string> SpellAbout()
        {
            var d = new Dictionary<string, string>();
            d.Add(KeyDisc, "A spinning disc of energy that cuts through everything in its path.");
            d.Add(KeyScatter, "An orb bursts overhead and rains bullets on every monster around where you aim.");
            // The 6 seconds is description text only; nothing in this file sets that duration, so
            // keep the text in step with the spell's own code.
            d.Add(KeyFlare, "A blinding flash: monsters that can see you stand helpless for 6 seconds.");
            d.Add(KeyAfterimage, "Dash off, leaving an afterimage that monsters go after.");
            d.Add(KeySwarm, "Six cutting discs at once, each after a different monster.");
            return d;
        }

        protected override GameObject PickBase(Catalog catalog) { return FriezaKitSetup.PickBase(catalog); }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // Fallback receives the wand's label for its own use. A null result ends Setup with
            // false before any component is added to the template.
            var baseD = FriezaKitSetup.Fallback(c, "Krillin Wand");
            if (baseD == null) return false;
            var disc = FriezaKitSetup.Add<KrillinDiscSpell>(tpl, c, baseD, new[] { "SPELL_BAS_VENTO", "SPELL_TEL_TELE_BLAST" }, "Destructo Disc", KeyDisc, Cfg.KrillinDiscCharges.Value, Cfg.KrillinDiscRecharge.Value);
            var scatter = FriezaKitSetup.Add<KrillinScatterSpell>(tpl, c, baseD, new[] { "SPELL_TEL_TELE_BLAST", "SPELL_FIR_MINE" }, "Scattering Bullet", KeyScatter, Cfg.KrillinScatterCharges.Value, Cfg.KrillinScatterRecharge.Value);
            var flare = FriezaKitSetup.Add<KrillinFlareSpell>(tpl, c, baseD, new[] { "SPELL_ILU_SCOUT", "SPELL_BLS_AEGIS" }, "Solar Flare", KeyFlare, Cfg.KrillinFlareCharges.Value, Cfg.KrillinFlareRecharge.Value);
            var afterimage = FriezaKitSetup.Add<KrillinAfterimageSpell>(tpl, c, baseD, new[] { "SPELL_ARC_BLINK", "SPELL_BAS_VENTO" }, "Afterimage", KeyAfterimage, Cfg.KrillinAfterimageCharges.Value, Cfg.KrillinAfterimageRecharge.Value);
            // The swarm is the only spell that passes a sixth config value, its secret flag, as
            // the last argument.
            var swarm = FriezaKitSetup.Add<KrillinSwarmSpell>(tpl, c, baseD, new[] { "SPELL_BAS_VENTO", "SPELL_TEL_TELE_BLAST" }, "Disc Swarm", KeySwarm, Cfg.KrillinSwarmCharges.Value, Cfg.KrillinSwarmRecharge.Value, Cfg.KrillinSwarmSecret.Value);
            // The array order sets the order of the spells in the voice spell, and true is
            // returned only after this assignment.
            voice.spells = new Spell[] { disc, scatter, flare, afterimage, swarm };
            return true;
        }
    }
}
