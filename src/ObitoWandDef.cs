/*
 * Builds the Obito wand from four voice spells, each cloned from a different game spell. Setup
 * first resolves four source spells through fallback chains that end at baseData, so none of them
 * is null. For each spell it adds a component, clones and strips that source's data with the
 * spell's name, key, charges and recharge, and may copy in another spell's event. It then
 * registers the clone with SpellDataStore under the component's type. The voice spell's list is
 * replaced at the end, and Setup fails only when none of the three base spells exist.
 */
using System;
using System.Collections.Generic;
using BepInEx.Logging;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Wand 11: Obito Uchiha. Four spells on four bases: Kamui (Astral Eyes), Warp (Blink),
    // Izanagi (Revive), Ten-Tails (Tele-Blast).
    internal sealed class ObitoWandDef : CustomWand
    {
        public override string Id { get { return "ObitoWand"; } }
        public override string NameKey { get { return "OBITO_WAND_NAME"; } }
        public override string DisplayName { get { return Cfg.ObitoWandName.Value; } }

        // The palette: masked black with a Mangekyō shimmer.
        public override Color Tint { get { return new Color(0.5f, 0.34f, 0.66f, 1f); } }

        protected override Type KeepSpellType { get { return null; } }

        public const string KeyKamui = "OBITO_KAMUI", KeyWarp = "OBITO_WARP",
                            KeyIzanagi = "OBITO_IZANAGI", KeyTenTails = "OBITO_TEN_TAILS";

        public override Dictionary<string, string> Phrases()
        {
            return new Dictionary<string, string>
            {
                { KeyKamui, Cfg.ObitoKamuiPhrase.Value }, { KeyWarp, Cfg.ObitoWarpPhrase.Value },
                { KeyIzanagi, Cfg.ObitoIzanagiPhrase.Value }, { KeyTenTails, Cfg.ObitoTenTailsPhrase.Value },
            };
        }

        public override Dictionary<string, string> SpellAbout()
        {
            return new Dictionary<string, string>
            {
                { KeyKamui, "Turn intangible for a while: nothing can hurt you, monsters lose interest and you walk through them." },
                { KeyWarp, "Vanish into a swirl and reappear where you aim." },
                { KeyIzanagi, "For a few minutes, a death is undone: you're healed and pulled back along your steps." },
                { KeyTenTails, "Black orbs float behind you and block hits from behind. Say it again to fire one." },
            };
        }

        /// <summary>
        /// Takes the first listed prefab whose NetworkPuppetWandProp holds a VoiceSpell, else the
        /// catalog's wand carrying PushSpell.
        /// </summary>
        protected override GameObject PickBase(Catalog catalog)
        {
            // Astral first, then Illusions and Minor Arcanes, then Basics, else the wand with Push.
            foreach (var name in new[] { "PropWandOfAstral", "PropWandOfIllusions", "PropWandOfMinorArcanes", "PropWandOfBasics" })
            {
                var prefab = catalog.PrefabNamed(name);
                if (prefab == null) continue;
                var net = prefab.GetComponent<NetworkPuppetWandProp>();
                if (net != null && net.Spell is VoiceSpell) return prefab;
            }
            return catalog.WandWith<PushSpell>(null);
        }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            var baseData = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_MINE");
            if (baseData == null) { Plugin.Log.LogError("Obito Wand: couldn't find any of the game's spells to base it on."); return false; }

            // Each source falls back in turn. For example, with Astral Eyes and Poof missing but
            // Lux present, astral is Lux's data; with all three missing, astral is whatever blink
            // resolved to, which is Blink, Swap or baseData.
            var tele = c.Data("SPELL_TEL_TELE_BLAST") ?? baseData;
            var blink = c.Data("SPELL_ARC_BLINK", "SPELL_ARC_SWAP") ?? baseData;
            var astral = c.Data("SPELL_ARC_ASTRAL_EYES", "SPELL_ILU_POOF", "SPELL_ARC_LUX_ANA") ?? blink;
            var revive = c.Data("SPELL_BLS_REVIVE", "SPELL_BLS_AEGIS", "SPELL_BLS_MERCI") ?? baseData;

            // Kamui — Astral Eyes, its own trigger, its own pool.
            var kamui = tpl.AddComponent<ObitoKamuiSpell>();
            var kamuiData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                astral, "Kamui", KeyKamui, Cfg.ObitoKamuiCharges.Value, Cfg.ObitoKamuiRecharge.Value, 1f));
            // Kamui borrows blink's cast event as its start event only when the cloned data has
            // none and blink's is set.
            if (kamuiData.startEvent.IsNull && !blink.castEvent.IsNull) kamuiData.startEvent = blink.castEvent;
            kamui.spellData = kamuiData;
            SpellDataStore.Set(typeof(ObitoKamuiSpell), kamuiData);

            // Warp — Blink's teleport.
            var warp = tpl.AddComponent<ObitoWarpSpell>();
            var warpData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                blink, "Warp", KeyWarp, Cfg.ObitoWarpCharges.Value, Cfg.ObitoWarpRecharge.Value, 0.5f));
            warp.spellData = warpData;
            SpellDataStore.Set(typeof(ObitoWarpSpell), warpData);

            // Izanagi — Revive, its own trigger, its own pool.
            var izanagi = tpl.AddComponent<ObitoIzanagiSpell>();
            var izanagiData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                revive, "Izanagi", KeyIzanagi, Cfg.ObitoIzanagiCharges.Value, Cfg.ObitoIzanagiRecharge.Value, 1f));
            // Izanagi likewise gets blink's cast event as its custom event only when its own is
            // empty.
            if (izanagiData.customEvent.IsNull && !blink.castEvent.IsNull) izanagiData.customEvent = blink.castEvent;
            izanagi.spellData = izanagiData;
            SpellDataStore.Set(typeof(ObitoIzanagiSpell), izanagiData);

            // Ten-Tails — Tele-Blast.
            var tenTails = tpl.AddComponent<ObitoTenTailsSpell>();
            var tenTailsData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                tele, "Ten-Tails Jinchuriki", KeyTenTails, Cfg.ObitoTenTailsCharges.Value, Cfg.ObitoTenTailsRecharge.Value, 0.6f));
            // Unlike the two checks above, this overwrites Ten-Tails' custom event whenever astral
            // has a cast event, whatever the clone held.
            if (!astral.castEvent.IsNull) tenTailsData.customEvent = astral.castEvent;
            tenTails.spellData = tenTailsData;
            SpellDataStore.Set(typeof(ObitoTenTailsSpell), tenTailsData);

            // The spells appear in the voice list in this order: Kamui, Warp, Izanagi, Ten-Tails.
            voice.spells = new Spell[] { kamui, warp, izanagi, tenTails };
            return true;
        }
    }
}
