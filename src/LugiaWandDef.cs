/*
 * Defines the Lugia wand: identity, tint and series values, plus five voice phrases and
 * descriptions keyed by constants. It also picks a base prefab, and its Setup builds five spells
 * with ToshiroKit.AddSpell. Setup first needs some base SpellData to clone from. It then adds each
 * spell component to the template, applies the config secret flag to Sky Attack, and installs all
 * five on the voice spell in order.
 */
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;
using static JujutsuWand.ToshiroKit;

namespace JujutsuWand
{
    // Lugia (Pokemon). Five ToshiroKit spells:
    //   "Aeroblast"    — hit the first monster, its shockwave shoves the rest
    //   "Whirlwind"    — blow every monster in front of you way back
    //   "Tailwind"     — team speed + stamina buff
    //   "Safeguard"    — team status-effect immunity
    //   "Sky Attack"   — secret glow-then-charge power hit
    internal sealed class LugiaWandDef : CustomWand
    {
        /// <summary>
        /// Each key links one spell's config phrase, its description and its AddSpell registration.
        /// Keys must be unique within this wand, or Dictionary.Add throws.
        /// </summary>
        public const string KeyAero     = "LUGIA_AEROBLAST";
        public const string KeyWhirl    = "LUGIA_WHIRLWIND";
        public const string KeyTailwind = "LUGIA_TAILWIND";
        public const string KeySafeguard = "LUGIA_SAFEGUARD";
        public const string KeySky      = "LUGIA_SKY_ATTACK";

        public override string Id { get { return "LugiaWand"; } }
        public override string NameKey { get { return "LUGIA_WAND_NAME"; } }
        public override string DisplayName { get { return Cfg.LugiaWandName.Value; } }
        public override Color Tint { get { return new Color(0.86f, 0.90f, 1.00f, 1f); } }
        public override string Series { get { return "Pokemon"; } }

        // overwrite the host spell; we have five custom spells
        protected override System.Type KeepSpellType { get { return null; } }

        /// <summary>
        /// Builds a new dictionary on each call, so a phrase changed in config appears the next
        /// time it is asked for.
        /// </summary>
        public override Dictionary<string, string> Phrases()
        {
            var p = new Dictionary<string, string>();
            p.Add(KeyAero,      Cfg.LugiaAeroPhrase.Value);
            p.Add(KeyWhirl,     Cfg.LugiaWhirlPhrase.Value);
            p.Add(KeyTailwind,  Cfg.LugiaTailwindPhrase.Value);
            p.Add(KeySafeguard, Cfg.LugiaSafeguardPhrase.Value);
            p.Add(KeySky,       Cfg.LugiaSkyPhrase.Value);
            return p;
        }

        public override Dictionary<string, string> SpellAbout()
        {
            var p = new Dictionary<string, string>();
            p.Add(KeyAero,      "A spiralling cannon of air: it hits the first monster hard and blows apart what's around it.");
            p.Add(KeyWhirl,     "A huge gust blows every monster in front of you far away down the room.");
            p.Add(KeyTailwind,  "A wind at your team's backs: everyone moves faster and nobody tires for a while.");
            p.Add(KeySafeguard, "A pale veil on your whole team: nobody gets knocked over, frozen, zapped, shrunk or silenced for a while.");
            p.Add(KeySky,       "Glow gold for a moment, then dive forward in a blaze, smashing everything in your path.");
            return p;
        }

        // Astral first, then Elements, then Basics
        protected override GameObject PickBase(Catalog catalog)
        {
            return ToshiroKit.WandBase(catalog,
                new[] { "PropWandOfAstral", "PropWandOfElements", "PropWandOfBasics" });
        }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // Any one of these four game spells is enough to supply baseData. If none is found, an
            // error is logged and Setup returns false before touching tpl.
            SpellData baseData = c.Data(new[] {
                "SPELL_BAS_VENTO", "SPELL_TEL_TELE_BLAST", "SPELL_BLS_AEGIS", "SPELL_FIR_MINE" });
            if (baseData == null)
            {
                Plugin.Log.LogError("Lugia Wand: couldn't find any of the game's spells to base it on.");
                return false;
            }

            // AddSpell takes the template, the catalog, the shared baseData, a display name, a
            // key, and charges and recharge from config, then two game spell ids. Unlike
            // SanjiKit.Add, it has no secret argument.
            var aero = AddSpell<LugiaAeroSpell>(tpl, c, baseData,
                "Aeroblast", KeyAero, Cfg.LugiaAeroCharges.Value, Cfg.LugiaAeroRecharge.Value,
                "SPELL_BAS_VENTO", "SPELL_TEL_TELE_BLAST");
            var whirl = AddSpell<LugiaWhirlSpell>(tpl, c, baseData,
                "Whirlwind", KeyWhirl, Cfg.LugiaWhirlCharges.Value, Cfg.LugiaWhirlRecharge.Value,
                "SPELL_BAS_TEMPEST", "SPELL_BAS_VENTO");
            var tailwind = AddSpell<LugiaTailwindSpell>(tpl, c, baseData,
                "Tailwind", KeyTailwind, Cfg.LugiaTailwindCharges.Value, Cfg.LugiaTailwindRecharge.Value,
                "SPELL_FIR_LEGS", "SPELL_BAS_UPDOG");
            var safeguard = AddSpell<LugiaSafeguardSpell>(tpl, c, baseData,
                "Safeguard", KeySafeguard, Cfg.LugiaSafeguardCharges.Value, Cfg.LugiaSafeguardRecharge.Value,
                "SPELL_BLS_AEGIS", "SPELL_BLS_BUB_ANA");
            var sky = AddSpell<LugiaSkySpell>(tpl, c, baseData,
                "Sky Attack", KeySky, Cfg.LugiaSkyCharges.Value, Cfg.LugiaSkyRecharge.Value,
                "SPELL_FIR_BALLS", "SPELL_TEL_TELE_BLAST");
            // The secret flag is set on the returned component after AddSpell runs, and only for
            // Sky Attack; the other four spells are left as AddSpell made them.
            sky.isSecret = Cfg.LugiaSkySecret.Value;

            // This array order fixes the spell order on the wand.
            voice.spells = new Spell[] { aero, whirl, tailwind, safeguard, sky };
            return true;
        }
    }
}
