using System;
using System.Collections.Generic;
using BepInEx.Logging;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Wand 08: Noelle Silva. Five water-dragon spells, each built off real base spells:
    // Sea Dragon's Roar, Bubble Breath, Sea Dragon's Cradle, Valkyrie Armor, Dragon's Lair.
    internal sealed class NoelleWandDef : CustomWand
    {
        public override string Id { get { return "NoelleWand"; } }
        public override string NameKey { get { return "NOELLE_WAND_NAME"; } }
        public override string DisplayName { get { return Cfg.NoelleWandName.Value; } }

        // The palette: sea-dragon ice blue, with a floor to read on dark walls.
        public override Color Tint { get { return new Color(0.62f, 0.8f, 1f, 1f); } }

        protected override Type KeepSpellType { get { return null; } }

        public override string Series { get { return "BlackClover"; } }

        /// <summary>
        /// Each key is shared by Phrases, SpellAbout and the NoelleKit.Add call in Setup, so all three
        /// must change together.
        /// </summary>
        public const string KeyRoar = "NOELLE_SEA_DRAGONS_ROAR", KeyBubble = "NOELLE_BUBBLE_BREATH",
                            KeyCradle = "NOELLE_SEA_DRAGONS_CRADLE", KeyArmor = "NOELLE_VALKYRIE_ARMOR",
                            KeyLair = "NOELLE_DRAGONS_LAIR";

        public override Dictionary<string, string> Phrases()
        {
            return new Dictionary<string, string>
            {
                { KeyRoar, Cfg.NoelleRoarPhrase.Value }, { KeyBubble, Cfg.NoelleBubblePhrase.Value },
                { KeyCradle, Cfg.NoelleCradlePhrase.Value }, { KeyArmor, Cfg.NoelleArmorPhrase.Value },
                { KeyLair, Cfg.NoelleLairPhrase.Value },
            };
        }

        public override Dictionary<string, string> SpellAbout()
        {
            return new Dictionary<string, string>
            {
                { KeyRoar, "A serpent of water surges to what you aim at and crashes in a big splash." },
                { KeyBubble, "Trap the monster you aim at in a floating water bubble; it can't move or attack until it pops." },
                { KeyCradle, "A water dome rises around you; everyone inside is safe from attacks for a few seconds." },
                { KeyArmor, "Water armor: take half damage and move faster for a while." },
                { KeyLair, "Flood the floor around you; water spears burst up under every monster in it." },
            };
        }

        protected override GameObject PickBase(Catalog catalog)
        {
            // Elements first, then Basics and Telekinesis, else the wand with Push.
            foreach (var name in new[] { "PropWandOfElements", "PropWandOfBasics", "PropWandOfTelekinesis" })
            {
                // A missing prefab, a prop without the networked component, or one whose spell is
                // not a voice spell (including a null spell) moves on to the next name.
                var prefab = catalog.PrefabNamed(name);
                if (prefab == null) continue;
                var net = prefab.GetComponent<NetworkPuppetWandProp>();
                if (net != null && net.Spell is VoiceSpell) return prefab;
            }
            return catalog.WandWith<PushSpell>(null);
        }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // Vento is tried first here. Setup fails only when none of the three resolve, and
            // baseData goes to every NoelleKit.Add call below.
            var baseData = c.Data("SPELL_BAS_VENTO", "SPELL_TEL_TELE_BLAST", "SPELL_BLS_AEGIS");
            if (baseData == null) { Plugin.Log.LogError("Noelle Wand: couldn't find any of the game's spells to base it on."); return false; }

            // After the name, key, charges and recharge comes a bool, then the spell ids to base
            // this spell on. Only Dragon's Lair takes its bool from config (NoelleLairSecret); the
            // rest pass false.
            var roar = NoelleKit.Add<NoelleRoarSpell>(tpl, c, baseData, "Sea Dragon's Roar", KeyRoar,
                Cfg.NoelleRoarCharges.Value, Cfg.NoelleRoarRecharge.Value, false, "SPELL_FIR_MINE", "SPELL_TEL_TELE_BLAST");
            var bubble = NoelleKit.Add<NoelleBubbleSpell>(tpl, c, baseData, "Bubble Breath", KeyBubble,
                Cfg.NoelleBubbleCharges.Value, Cfg.NoelleBubbleRecharge.Value, false, "SPELL_ICE_LOCK_FROST", "SPELL_TEL_TELE_LOCK");
            var cradle = NoelleKit.Add<NoelleCradleSpell>(tpl, c, baseData, "Sea Dragon's Cradle", KeyCradle,
                Cfg.NoelleCradleCharges.Value, Cfg.NoelleCradleRecharge.Value, false, "SPELL_BLS_AEGIS", "SPELL_BLS_BUB_ANA");
            var armor = NoelleKit.Add<NoelleArmorSpell>(tpl, c, baseData, "Valkyrie Armor", KeyArmor,
                Cfg.NoelleArmorCharges.Value, Cfg.NoelleArmorRecharge.Value, false, "SPELL_BLS_AEGIS", "SPELL_BLS_MERCI");
            var lair = NoelleKit.Add<NoelleLairSpell>(tpl, c, baseData, "Dragon's Lair", KeyLair,
                Cfg.NoelleLairCharges.Value, Cfg.NoelleLairRecharge.Value, Cfg.NoelleLairSecret.Value, "SPELL_BAS_TEMPEST", "SPELL_FIR_MINE");

            // Dragon's Lair, the only spell whose bool comes from config, comes last.
            voice.spells = new Spell[] { roar, bubble, cradle, armor, lair };
            return true;
        }
    }
}
