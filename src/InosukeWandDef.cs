/*
 * Defines a five-spell voice wand. It supplies an id, a name key, a configured display name, a
 * tint and a series, and maps each spell key both to a spoken phrase from config and to a fixed
 * description. A shared helper picks the base prefab. Setup then adds the five spell components to
 * the template and hands them to the voice spell. If no source spell data resolves, Setup logs an
 * error and returns false before anything is added.
 */
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Wand definition whose five spells are all added through NoelleKit. Each key below ties one
    /// spell to its spoken phrase and its description.
    /// </summary>
    internal sealed class InosukeWandDef : CustomWand
    {
        /// <summary>
        /// Phrases, SpellAbout and Setup all use these five keys, so a spell's phrase, description
        /// and data stay linked only while the same constant is used in all three places.
        /// </summary>
        public const string KeyCrazyCutting = "INOSUKE_CRAZY_CUTTING";
        public const string KeyPiercingFang = "INOSUKE_PIERCING_FANG";
        public const string KeyBoarCharge = "INOSUKE_BOAR_CHARGE";
        public const string KeySpatialAwareness = "INOSUKE_SPATIAL_AWARENESS";
        public const string KeyJointDislocation = "INOSUKE_JOINT_DISLOCATION";

        public override string Id { get { return "InosukeWand"; } }
        public override string NameKey { get { return "INOSUKE_WAND_NAME"; } }
        /// <summary>
        /// Reads the config entry each time the property is read rather than caching it.
        /// </summary>
        public override string DisplayName { get { return Cfg.InosukeWandName.Value; } }
        /// <summary>
        /// RGBA on the 0 to 1 scale with alpha 1, so the tint is fully opaque; these values give a
        /// pale blue.
        /// </summary>
        public override Color Tint { get { return new Color(0.60f, 0.75f, 0.95f, 1f); } }
        public override string Series { get { return "DemonSlayer"; } }
        protected override System.Type KeepSpellType { get { return null; } }

        public override System.Collections.Generic.Dictionary<string, string> Phrases()
        {
            // Each call builds a fresh dictionary filled by indexer, so a caller may change it
            // without affecting later calls; the five distinct keys give five entries.
            var d = new System.Collections.Generic.Dictionary<string, string>();
            d[KeyCrazyCutting] = Cfg.InosukeCrazyCuttingPhrase.Value;
            d[KeyPiercingFang] = Cfg.InosukePiercingFangPhrase.Value;
            d[KeyBoarCharge] = Cfg.InosukeBoarChargePhrase.Value;
            d[KeySpatialAwareness] = Cfg.InosukeSpatialAwarenessPhrase.Value;
            d[KeyJointDislocation] = Cfg.InosukeJointDislocationPhrase.Value;
            return d;
        }

        public override System.Collections.Generic.Dictionary<string, string> SpellAbout()
        {
            var d = new System.Collections.Generic.Dictionary<string, string>();
            // The descriptions are fixed text, unlike the phrases, and they use the same keys so
            // that each description lines up with its phrase.
            d[KeyCrazyCutting] = "Wild slashes all around you.";
            d[KeyPiercingFang] = "A double stab that reaches far ahead.";
            d[KeyBoarCharge] = "Charge forward and headbutt monsters to the floor.";
            d[KeySpatialAwareness] = "Feel through walls: monsters and loot near you show for a while.";
            d[KeyJointDislocation] = "Slip through monsters, players and anything holding you, and move faster for a while.";
            return d;
        }

        protected override GameObject PickBase(Catalog catalog)
        {
            // Passes three wand prefab names to the shared helper; the Itachi and Jiraiya
            // definitions do a similar search inline.
            return TanjiroShared.VoiceBase(catalog, "PropWandOfTelekinesis", "PropWandOfBasics", "PropWandOfElements");
        }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // Several game spell ids are offered here. A null result means none of them could be
            // resolved from the catalog, and that is the only case in which Setup gives up.
            SpellData src = c.Data("SPELL_BAS_VENTO", "SPELL_TEL_TELE_BLAST", "SPELL_FIR_MINE", "SPELL_BLS_AEGIS");
            if (src == null) { Plugin.Log.LogError("Inosuke Wand: couldn't find any of the game's spells to base it on."); return false; }

            // Each call adds one spell to the template with its display name, key and configured
            // charge and recharge values. The bool is false for the first four spells, and the two
            // trailing ids are further game spell ids handed to the helper.
            var crazy = NoelleKit.Add<InosukeCrazyCuttingSpell>(tpl, c, src, "Crazy Cutting", KeyCrazyCutting,
                Cfg.InosukeCrazyCuttingCharges.Value, Cfg.InosukeCrazyCuttingRecharge.Value, false,
                "SPELL_BAS_VENTO", "SPELL_TEL_TELE_BLAST");
            var fang = NoelleKit.Add<InosukePiercingFangSpell>(tpl, c, src, "Piercing Fang", KeyPiercingFang,
                Cfg.InosukePiercingFangCharges.Value, Cfg.InosukePiercingFangRecharge.Value, false,
                "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");
            var charge = NoelleKit.Add<InosukeBoarChargeSpell>(tpl, c, src, "Boar Charge", KeyBoarCharge,
                Cfg.InosukeBoarChargeCharges.Value, Cfg.InosukeBoarChargeRecharge.Value, false,
                "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");
            var sense = NoelleKit.Add<InosukeSpatialAwarenessSpell>(tpl, c, src, "Spatial Awareness", KeySpatialAwareness,
                Cfg.InosukeSpatialAwarenessCharges.Value, Cfg.InosukeSpatialAwarenessRecharge.Value, false,
                "SPELL_ILU_SCOUT", "SPELL_ARC_LUX_ANA");
            // Only this spell takes its bool from config, using the entry named as its secret
            // setting.
            var escape = NoelleKit.Add<InosukeJointDislocationSpell>(tpl, c, src, "Joint Dislocation", KeyJointDislocation,
                Cfg.InosukeJointDislocationCharges.Value, Cfg.InosukeJointDislocationRecharge.Value, Cfg.InosukeJointDislocationSecret.Value,
                "SPELL_ARC_BLINK", "SPELL_ILU_SCOUT");

            // The voice spell holds the spells in this array order. A spell added above but left
            // out of this array would not be part of it.
            voice.spells = new YAPYAP.Spell[] { crazy, fang, charge, sense, escape };
            return true;
        }
    }
}
