/*
 * Defines a wand in the "Other" series with five fire-themed voice spells, a config-driven name,
 * phrases, charges and recharge, and descriptions keyed by shared constants. PickBase hands the
 * template choice to EdwardKit.PickBase with three candidate props. Setup resolves one required
 * base SpellData, passes it with per-spell names to EdwardKit.Add, and installs the returned
 * components as the voice slot's spells.
 */
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Wand with five voice spells. Each is added through EdwardKit.Add with sAny and its own candidate
    /// spell names.
    /// </summary>
    internal sealed class NatsuWandDef : CustomWand
    {
        public override string Id => "NatsuWand";
        public override string NameKey => "NATSU_WAND_NAME";
        public override string DisplayName => Cfg.NatsuWandName.Value;
        public override Color Tint => new Color(1f, 0.72f, 0.55f);
        public override string Series => "Other";
        protected override System.Type KeepSpellType => null;
        public const string KeyRoar = "NATSU_FIRE_DRAGONS_ROAR", KeyFist = "NATSU_IRON_FIST", KeyWing = "NATSU_WING_SLASH",
                            KeyEat = "NATSU_FLAME_EATING", KeyForce = "NATSU_DRAGON_FORCE";

        /// <summary>
        /// Built anew on every call from the current config phrases. Keys must stay distinct or the
        /// initializer throws.
        /// </summary>
        public override System.Collections.Generic.Dictionary<string, string> Phrases() => new System.Collections.Generic.Dictionary<string, string>
        {
            { KeyRoar, Cfg.NatsuRoarPhrase.Value }, { KeyFist, Cfg.NatsuFistPhrase.Value }, { KeyWing, Cfg.NatsuWingPhrase.Value },
            { KeyEat,  Cfg.NatsuEatPhrase.Value },  { KeyForce, Cfg.NatsuForcePhrase.Value },
        };

        public override System.Collections.Generic.Dictionary<string, string> SpellAbout() => new System.Collections.Generic.Dictionary<string, string>
        {
            { KeyRoar, "A roaring stream of fire pours from you along where you look." },
            { KeyFist, "Lunge forward with a flaming fist that explodes where it lands." },
            { KeyWing, "Wings of fire sweep across the front, flinging monsters aside and stunning them." },
            { KeyEat, "Swallow the fire around you to heal." },
            { KeyForce, "Scales of flame: your Natsu spells hit harder, you're faster, tougher and burn what gets close." },
        };

        protected override UnityEngine.GameObject PickBase(Catalog catalog) => EdwardKit.PickBase(catalog, "PropWandOfElements", "PropWandOfBasics", "PropWandOfTelekinesis");

        protected override bool Setup(UnityEngine.GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // sAny is the only required lookup. If none of the four names resolves, Setup logs and
            // returns false before adding anything to the template.
            SpellData sAny = c.Data("SPELL_FIR_MINE", "SPELL_FIR_BALLS", "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");
            if (sAny == null) { Plugin.Log.LogError("Natsu Wand: couldn't find any of the game's spells to base it on."); return false; }

            // Argument order differs from OnePieceKit.Add: after recharge comes the secret flag,
            // then the preferred base names, and sAny is the shared base passed to every call.
            // Only Dragon Force reads its secret flag from config.
            var roar = EdwardKit.Add<NatsuRoarSpell>(tpl, c, sAny, "Fire Dragon's Roar", KeyRoar, Cfg.NatsuRoarCharges.Value, Cfg.NatsuRoarRecharge.Value, false, new[] { "SPELL_FIR_TONGUE", "SPELL_FIR_BALLS" });
            var fist = EdwardKit.Add<NatsuFistSpell>(tpl, c, sAny, "Fire Dragon's Iron Fist", KeyFist, Cfg.NatsuFistCharges.Value, Cfg.NatsuFistRecharge.Value, false, new[] { "SPELL_FIR_MINE", "SPELL_TEL_TELE_BLAST" });
            var wing = EdwardKit.Add<NatsuWingSpell>(tpl, c, sAny, "Fire Dragon's Wing Slash", KeyWing, Cfg.NatsuWingCharges.Value, Cfg.NatsuWingRecharge.Value, false, new[] { "SPELL_FIR_LEGS", "SPELL_BAS_VENTO" });
            var eat = EdwardKit.Add<NatsuEatSpell>(tpl, c, sAny, "Flame Eating", KeyEat, Cfg.NatsuEatCharges.Value, Cfg.NatsuEatRecharge.Value, false, new[] { "SPELL_BLS_MERCI", "SPELL_FIR_BALLS" });
            var force = EdwardKit.Add<NatsuForceSpell>(tpl, c, sAny, "Dragon Force", KeyForce, Cfg.NatsuForceCharges.Value, Cfg.NatsuForceRecharge.Value, Cfg.NatsuForceSecret.Value, new[] { "SPELL_FIR_MINE", "SPELL_BAS_TEMPEST" });

            // Replaces the voice slot's spell array with the five returned components in this
            // order.
            voice.spells = new Spell[] { roar, fist, wing, eat, force };
            return true;
        }
    }
}
