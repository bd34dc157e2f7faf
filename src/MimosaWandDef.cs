/*
 * Describes a five-spell plant wand. PickBase chooses a game prefab whose wand prop holds a
 * VoiceSpell. Setup then adds five spell components to the template, clones and strips a source
 * SpellData for each with its key and its configured charges and recharge, and records that data
 * by spell type. The VoiceSpell's spell list is replaced with them in order. Phrases and
 * SpellAbout share the same five keys.
 */
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;
using BC = YAPYAP.SpellChoice.SpellComponent.BaseColor;

namespace JujutsuWand
{
    internal sealed class MimosaWandDef : CustomWand
    {
        public override string Id { get { return "MimosaWand"; } }
        public override string NameKey { get { return "MIMOSA_WAND_NAME"; } }
        public override string DisplayName { get { return Cfg.MimosaWandName.Value; } }
        public override Color Tint { get { return new Color(0.75f, 0.95f, 0.72f, 1f); } }
        public override string Series { get { return "BlackClover"; } }
        protected override System.Type KeepSpellType { get { return null; } }

        /// <summary>
        /// Each key links a config phrase, a description and the SpellData cloned in Setup, so all
        /// three must use the same string.
        /// </summary>
        public const string KeyWhip = "MIMOSA_THORN_WHIP";
        public const string KeyTrap = "MIMOSA_PLANT_TRAP";
        public const string KeyCloak = "MIMOSA_HEALING_CLOAK";
        public const string KeyGuide = "MIMOSA_FLOWER_GUIDE";
        public const string KeySanctuary = "MIMOSA_SANCTUARY";

        /// <summary>
        /// Phrases are read from config on every call, so a changed config value shows up the next
        /// time the dictionary is built.
        /// </summary>
        public override Dictionary<string, string> Phrases()
        {
            return new Dictionary<string, string> {
                { KeyWhip, Cfg.MimosaWhipPhrase.Value }, { KeyTrap, Cfg.MimosaTrapPhrase.Value },
                { KeyCloak, Cfg.MimosaCloakPhrase.Value }, { KeyGuide, Cfg.MimosaGuidePhrase.Value },
                { KeySanctuary, Cfg.MimosaSanctuaryPhrase.Value } };
        }

        public override Dictionary<string, string> SpellAbout()
        {
            return new Dictionary<string, string> {
                { KeyWhip, "A thorny whip lashes out in a line, hitting everything along it." },
                { KeyTrap, "A biting plant grabs the monster you aim at and chews on it. Aimed at the floor, a bud waits for one." },
                { KeyCloak, "A petal cloak heals the teammate you look at (or you) over a few seconds." },
                { KeyGuide, "Flowers bloom along the floor to the nearest loot." },
                { KeySanctuary, "A garden springs up around you, healing every player in it." } };
        }

        /// <summary>
        /// PropWandOfElements is tried first here. A candidate is taken only if its
        /// NetworkPuppetWandProp holds a VoiceSpell. For example, a Basics prefab whose prop holds
        /// some other spell type is skipped. If none of the three qualifies, any wand with a
        /// PushSpell is used.
        /// </summary>
        protected override GameObject PickBase(Catalog c)
        {
            string[] tries = new string[] { "PropWandOfElements", "PropWandOfBasics", "PropWandOfTelekinesis" };
            for (int i = 0; i < tries.Length; ++i)
            {
                GameObject p = c.PrefabNamed(tries[i]);
                if (p == null) continue;
                NetworkPuppetWandProp nw = p.GetComponent<NetworkPuppetWandProp>();
                if (nw != null && nw.Spell is VoiceSpell) return p;
            }
            return c.WandWith<PushSpell>(null);
        }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // fallback backs every spell whose own candidates are all missing. When even these
            // four names fail, the wand is not built and false is returned.
            SpellData fallback = c.Data("SPELL_BAS_VENTO", "SPELL_TEL_TELE_BLAST", "SPELL_FIR_MINE", "SPELL_BLS_AEGIS");
            if (fallback == null) { Plugin.Log.LogError("Mimosa Wand: couldn't find any of the game's spells to base it on."); return false; }

            // Each block adds the component first, then clones its source data under the new name
            // and key, strips visuals, assigns it, and records it under the component's type.
            MimosaWhipSpell whip = tpl.AddComponent<MimosaWhipSpell>();
            SpellData dw = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data("SPELL_BAS_VENTO", "SPELL_TEL_TELE_BLAST") ?? fallback, "Thorn Whip",
                KeyWhip, Cfg.MimosaWhipCharges.Value, Cfg.MimosaWhipRecharge.Value, 1f));
            whip.spellData = dw; SpellDataStore.Set(typeof(MimosaWhipSpell), dw);

            MimosaTrapSpell trap = tpl.AddComponent<MimosaTrapSpell>();
            // Plant Trap starts from the frost or tele-lock data. Like the other four spells, it
            // keeps the events of whichever source it cloned, since this wand copies no events
            // between spells.
            SpellData dt = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data("SPELL_ICE_LOCK_FROST", "SPELL_TEL_TELE_LOCK") ?? fallback, "Plant Trap",
                KeyTrap, Cfg.MimosaTrapCharges.Value, Cfg.MimosaTrapRecharge.Value, 1f));
            trap.spellData = dt; SpellDataStore.Set(typeof(MimosaTrapSpell), dt);

            MimosaCloakSpell cloak = tpl.AddComponent<MimosaCloakSpell>();
            // Healing Cloak prefers the MERCI data, then AEGIS, then fallback.
            SpellData dk = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data("SPELL_BLS_MERCI", "SPELL_BLS_AEGIS") ?? fallback, "Healing Cloak",
                KeyCloak, Cfg.MimosaCloakCharges.Value, Cfg.MimosaCloakRecharge.Value, 1f));
            cloak.spellData = dk; SpellDataStore.Set(typeof(MimosaCloakSpell), dk);

            MimosaGuideSpell guide = tpl.AddComponent<MimosaGuideSpell>();
            SpellData dg = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data("SPELL_ILU_SCOUT", "SPELL_ARC_BLINK") ?? fallback, "Flower Guide",
                KeyGuide, Cfg.MimosaGuideCharges.Value, Cfg.MimosaGuideRecharge.Value, 1f));
            guide.spellData = dg; SpellDataStore.Set(typeof(MimosaGuideSpell), dg);

            MimosaSanctuarySpell sanct = tpl.AddComponent<MimosaSanctuarySpell>();
            // Sanctuary is the only spell here with three candidates before falling back.
            SpellData ds = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data("SPELL_BLS_MERCI", "SPELL_BLS_BUB_ANA", "SPELL_BLS_AEGIS") ?? fallback, "Sanctuary",
                KeySanctuary, Cfg.MimosaSanctuaryCharges.Value, Cfg.MimosaSanctuaryRecharge.Value, 1f));
            // Only Sanctuary's secret flag comes from config; the other spells are left at their
            // component default.
            sanct.spellData = ds; sanct.isSecret = Cfg.MimosaSanctuarySecret.Value;
            SpellDataStore.Set(typeof(MimosaSanctuarySpell), ds);

            // Spell order on the voice spell follows this array, and it must include every
            // component added above.
            voice.spells = new Spell[] { whip, trap, cloak, guide, sanct };
            return true;
        }
    }
}
