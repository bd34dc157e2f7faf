/*
 * Builds a custom wand with five voice spells. Phrases and SpellAbout map the five spell keys to
 * configured phrases and fixed descriptions. PickBase picks the game wand prefab to build on.
 * Setup finds one fallback spell data, then passes each spell to NoelleKit.Add with its title,
 * key, configured charges and recharge, a secret flag and its donor spell names. It lists the five
 * returned components on the voice spell.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using HarmonyLib;
using Mirror;
using Mirror.RemoteCalls;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>The Yami Wand's spell set: five Black Clover spells.</summary>
    internal sealed class YamiWandDef : CustomWand
    {
        /// <summary>
        /// Keys used by Phrases, SpellAbout and Setup. They must stay distinct, because
        /// Dictionary.Add throws on a repeated key.
        /// </summary>
        public const string KeySlash = "YAMI_AVIDYA_SLASH";
        public const string KeyHole = "YAMI_BLACK_HOLE";
        public const string KeyCloak = "YAMI_DARK_CLOAK";
        public const string KeyOrders = "YAMI_CAPTAINS_ORDERS";
        public const string KeyDimension = "YAMI_DIMENSION_SLASH";

        public override string Id { get { return "YamiWand"; } }
        public override string NameKey { get { return "YAMI_WAND_NAME"; } }
        /// <summary>
        /// The config entry is read on every get, so the shown name follows the current setting.
        /// </summary>
        public override string DisplayName { get { return Cfg.YamiWandName.Value; } }
        public override Color Tint { get { return new Color(0.55f, 0.5f, 0.68f, 1f); } }
        public override string Series { get { return "BlackClover"; } }
        protected override Type KeepSpellType { get { return null; } }

        public override Dictionary<string, string> Phrases()
        {
            Dictionary<string, string> d = new Dictionary<string, string>();
            d.Add(KeySlash, Cfg.YamiSlashPhrase.Value);
            d.Add(KeyHole, Cfg.YamiHolePhrase.Value);
            d.Add(KeyCloak, Cfg.YamiCloakPhrase.Value);
            d.Add(KeyOrders, Cfg.YamiOrdersPhrase.Value);
            d.Add(KeyDimension, Cfg.YamiDimensionPhrase.Value);
            return d;
        }

        public override Dictionary<string, string> SpellAbout()
        {
            Dictionary<string, string> d = new Dictionary<string, string>();
            d.Add(KeySlash, "Three wild crescents of darkness cut everything in a wide band ahead.");
            d.Add(KeyHole, "A sphere of darkness drags monsters and loose objects in and holds monsters at its middle.");
            d.Add(KeyCloak, "Darkness wraps around you: monsters can't see you for a while.");
            d.Add(KeyOrders, "Your whole team nearby hits monsters and objects 50% harder for a while.");
            d.Add(KeyDimension, "One cut through space: everything on a long straight line is hit, even past walls.");
            return d;
        }

        protected override GameObject PickBase(Catalog catalog)
        {
            // The names are tried in order. The first existing prefab whose NetworkPuppetWandProp
            // holds a VoiceSpell is returned, so Elements wins over Basics when both qualify.
            string[] prefer = { "PropWandOfElements", "PropWandOfBasics", "PropWandOfTelekinesis" };
            for (int i = 0; i < prefer.Length; i++)
            {
                GameObject p = catalog.PrefabNamed(prefer[i]);
                if (p == null) continue;
                NetworkPuppetWandProp prop = p.GetComponent<NetworkPuppetWandProp>();
                if (prop != null && prop.Spell is VoiceSpell) return p;
            }
            // This fallback is used when no preferred prefab qualifies. It returns a wand the
            // catalog finds carrying PushSpell.
            return catalog.WandWith<PushSpell>(null);
        }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // The fallback for the whole wand. Without it, Setup logs an error and returns false
            // before adding any component. Unlike the other wands here, no separate impact-event
            // source is looked up.
            SpellData fallback = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_BLS_AEGIS");
            if (fallback == null) { Plugin.Log.LogError("Yami Wand: couldn't find any of the game's spells to base it on."); return false; }

            YamiSlashSpell slash = NoelleKit.Add<YamiSlashSpell>(tpl, c, fallback, "Avidya Slash", KeySlash,
                Cfg.YamiSlashCharges.Value, Cfg.YamiSlashRecharge.Value, false, "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");
            YamiHoleSpell hole = NoelleKit.Add<YamiHoleSpell>(tpl, c, fallback, "Black Hole", KeyHole,
                Cfg.YamiHoleCharges.Value, Cfg.YamiHoleRecharge.Value, false, "SPELL_TEL_TELE_LOCK", "SPELL_BAS_TEMPEST");
            YamiCloakSpell cloak = NoelleKit.Add<YamiCloakSpell>(tpl, c, fallback, "Dark Cloak", KeyCloak,
                Cfg.YamiCloakCharges.Value, Cfg.YamiCloakRecharge.Value, false, "SPELL_ILU_SCOUT", "SPELL_ARC_BLINK");
            YamiOrdersSpell orders = NoelleKit.Add<YamiOrdersSpell>(tpl, c, fallback, "Captain's Orders", KeyOrders,
                Cfg.YamiOrdersCharges.Value, Cfg.YamiOrdersRecharge.Value, false, "SPELL_BLS_AEGIS", "SPELL_BLS_MERCI");
            // Dimension Slash is the only spell whose secret flag comes from config. The other
            // four pass false.
            YamiDimensionSpell dim = NoelleKit.Add<YamiDimensionSpell>(tpl, c, fallback, "Dimension Slash", KeyDimension,
                Cfg.YamiDimensionCharges.Value, Cfg.YamiDimensionRecharge.Value, Cfg.YamiDimensionSecret.Value,
                "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");

            // The array holds all five components returned by the helper, in this order.
            voice.spells = new Spell[] { slash, hole, cloak, orders, dim };
            return true;
        }
    }
}
