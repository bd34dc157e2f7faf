using System;
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    ///  The Grimmjow Wand: Espada powers from Bleach, spells in Spanish. Charges live in the
    ///  config file, no battery.
    ///
    ///   Cero:     red light gathers in your hand and fires as a beam that hits everything along it.
    ///   Desgarrón: five long claw slashes of blue light tear forward, each one cutting as it goes.
    ///   Hierro:   your skin hardens like steel: you take half the hits for a while.
    ///   Pesquisa: one pulse, everything nearby shows through walls.
    ///   Pantera:  you run like a panther: claws, jumps, short hops through the air.
    /// </summary>
    internal sealed class GrimmjowWandDef : CustomWand
    {
        /// <summary>
        /// Id and the Key constants are fixed strings. DisplayName alone comes from the config, and
        /// it is read again on every access.
        /// </summary>
        public override string Id => "GrimmjowWand";
        public override string NameKey => "GRIMMJOW_WAND_NAME";
        public override string DisplayName => Cfg.GrimmjowWandName.Value;
        public override Color Tint => new Color(0.55f, 0.80f, 1f);
        public override string Series => "Bleach";

        /// <summary>
        /// Each key is used three ways: as the Phrases key, as the SpellAbout key, and as the spell
        /// key handed to AddSpell. Renaming it here keeps all three in step.
        /// </summary>
        public const string KeyCero = "GRIMMJOW_CERO";
        public const string KeyClaw = "GRIMMJOW_DESGARRON";
        public const string KeyHierro = "GRIMMJOW_HIERRO";
        public const string KeyPesquisa = "GRIMMJOW_PESQUISA";
        public const string KeyPantera = "GRIMMJOW_PANTERA";

        protected override Type KeepSpellType => null;

        /// <summary>
        /// A new dictionary is built on each call, so edited config phrases show up on the next
        /// call. The initializer calls Add, so two equal keys would throw ArgumentException here.
        /// </summary>
        public override Dictionary<string, string> Phrases() => new Dictionary<string, string>
        {
            { KeyCero, Cfg.GrimmjowCeroPhrase.Value },
            { KeyClaw, Cfg.GrimmjowClawPhrase.Value },
            { KeyHierro, Cfg.GrimmjowHierroPhrase.Value },
            { KeyPesquisa, Cfg.GrimmjowPesquisaPhrase.Value },
            { KeyPantera, Cfg.GrimmjowPanteraPhrase.Value }
        };

        public override Dictionary<string, string> SpellAbout() => new Dictionary<string, string>
        {
            { KeyCero, "Red light gathers in your hand and fires as a beam that hits everything along it." },
            { KeyClaw, "Five long claw slashes of blue light tear forward through everything ahead." },
            { KeyHierro, "Your skin hardens like steel: you take half damage for a while." },
            { KeyPesquisa, "A sonar pulse: every monster and player near you shows through walls." },
            { KeyPantera, "Release the panther: claws, speed, and jumps off thin air." }
        };

        protected override GameObject PickBase(Catalog catalog)
            => OrihimeKit.PickBase(catalog, "PropWandOfDestruction", "PropWandOfElements", "PropWandOfBasics");

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // This is the shared fallback for every spell below. If none of these four exists,
            // Setup returns false and the wand is not built.
            var baseData = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_MINE", "SPELL_BLS_AEGIS");
            if (baseData == null)
            {
                Plugin.Log.LogError("Grimmjow Wand: couldn't find any of the game's spells to base it on.");
                return false;
            }
            // This may be null when neither spell exists. It goes in as the last AddSpell argument
            // for Desgarron, Hierro and Pantera.
            var burstBase = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");
            // Only Cero gets this, and it may also be null.
            var beamBase = c.Data("SPELL_FIR_MINE", "SPELL_TEL_TELE_BLAST");
            // This is never null after the ?? because baseData was checked above.
            var ceroData = c.Data("SPELL_FIR_BALLS", "SPELL_TEL_TELE_BLAST") ?? baseData;
            var spCero = OrihimeKit.AddSpell<GrimmjowCeroSpell>(tpl, ceroData, "Cero", KeyCero,
                Cfg.GrimmjowCeroCharges.Value, Cfg.GrimmjowCeroRecharge.Value, beamBase);
            var spClaw = OrihimeKit.AddSpell<GrimmjowClawSpell>(tpl, c.Data("SPELL_BAS_VENTO", "SPELL_TEL_TELE_BLAST") ?? baseData,
                "Desgarron", KeyClaw, Cfg.GrimmjowClawCharges.Value, Cfg.GrimmjowClawRecharge.Value, burstBase);
            var spHierro = OrihimeKit.AddSpell<GrimmjowHierroSpell>(tpl, c.Data("SPELL_BLS_AEGIS", "SPELL_BLS_BUB_ANA") ?? baseData,
                "Hierro", KeyHierro, Cfg.GrimmjowHierroCharges.Value, Cfg.GrimmjowHierroRecharge.Value, burstBase);
            // Pesquisa is the only spell given null as its last base.
            var spPesquisa = OrihimeKit.AddSpell<GrimmjowPesquisaSpell>(tpl, c.Data("SPELL_ARC_ASTRAL_EYES", "SPELL_ILU_SCOUT") ?? baseData,
                "Pesquisa", KeyPesquisa, Cfg.GrimmjowPesquisaCharges.Value, Cfg.GrimmjowPesquisaRecharge.Value, null);
            var spPantera = OrihimeKit.AddSpell<GrimmjowPanteraSpell>(tpl, c.Data("SPELL_FIR_LEGS", "SPELL_BAS_UPDOG") ?? baseData,
                "Pantera", KeyPantera, Cfg.GrimmjowPanteraCharges.Value, Cfg.GrimmjowPanteraRecharge.Value, burstBase);
            // Pantera is the only spell here whose secret flag comes from the config.
            spPantera.isSecret = Cfg.GrimmjowPanteraSecret.Value;
            // This replaces the voice spell list whole. Its order follows the key order of Phrases
            // and SpellAbout.
            voice.spells = new Spell[] { spCero, spClaw, spHierro, spPesquisa, spPantera };
            return true;
        }
    }
}
