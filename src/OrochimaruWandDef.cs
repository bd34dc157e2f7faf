/*
 * Defines a custom wand that copies a native voice-casting wand prop and replaces its spell list
 * with four mod spells. PickBase chooses the prop to copy. Phrases and SpellAbout give each spell
 * key its configured spoken phrase and its description. Setup builds the spells on the copied
 * template: for each spell it adds the component and clones a game SpellData under the mod key
 * with configured charges and recharge. It then swaps in borrowed sound events and stores the same
 * data both on the component and in SpellDataStore by spell type. The VoiceSpell receives the
 * spell array only after all four are built.
 */
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // OROCHIMARU WAND 🐍: snakes, a sword out of the mouth, a curse, and a giant snake.
    // Same def pattern as the Pookachee wand (PookacheeWand.cs).


    // The wand: spell phrase overrides and a copy of a native voice-casting wand whose
    // spells are the mod clones below.
    internal sealed class OrochimaruWandDef : CustomWand
    {
        public override string Id { get { return "OrochimaruWand"; } }
        public override string NameKey { get { return "OROCHI_WAND_NAME"; } }
        public override string DisplayName { get { return Cfg.OrochimaruWandName.Value; } }
        public override Color Tint { get { return new Color(0.6f, 0.75f, 0.45f, 1f); } }
        protected override System.Type KeepSpellType { get { return null; } }

        // The spellPhrase overrides.
        public const string KeyShadowSnakes = "OROCHI_SHADOW_SNAKES";
        public const string KeyKusanagi = "OROCHI_KUSANAGI";
        public const string KeyHeavenCurse = "OROCHI_HEAVEN_CURSE";
        public const string KeyGiantSnake = "OROCHI_GIANT_SNAKE";

        /// <summary>
        /// Phrases and SpellAbout use the same four keys. Phrases reads each config Value when it
        /// is called, so the returned phrases follow the config as it stands at that moment.
        /// </summary>
        public override System.Collections.Generic.Dictionary<string, string> Phrases()
        {
            var d = new System.Collections.Generic.Dictionary<string, string>();
            d.Add(KeyShadowSnakes, Cfg.ShadowSnakesPhrase.Value);
            d.Add(KeyKusanagi, Cfg.KusanagiPhrase.Value);
            d.Add(KeyHeavenCurse, Cfg.HeavenCursePhrase.Value);
            d.Add(KeyGiantSnake, Cfg.GiantSnakePhrase.Value);
            return d;
        }

        // "What It Does" descriptions, keyed by spellPhrase - mirrors Phrases().
        public override System.Collections.Generic.Dictionary<string, string> SpellAbout()
        {
            var d = new System.Collections.Generic.Dictionary<string, string>();
            d.Add(KeyShadowSnakes, "Snakes shoot from your sleeves, poison what you aim at and drag it over to you.");
            d.Add(KeyKusanagi, "A long blade shoots out of your mouth and stabs what you aim at, far away.");
            d.Add(KeyHeavenCurse, "Bite a player for a big damage and speed boost, or a monster to fill it with bursts of pain.");
            d.Add(KeyGiantSnake, "A giant snake bursts out of the ground where you aim and crushes monsters for a while.");
            return d;
        }

        // Voice-casting wand base, with a push wand as fallback.
        protected override GameObject PickBase(Catalog catalog)
        {
            // Returns the first listed prefab that exists and whose wand prop casts through a
            // VoiceSpell. For example, if the Grotesque prefab is absent and the Illusions prop
            // holds another spell type, Basics is checked next. If none qualifies, the push-spell
            // wand from WandWith is returned.
            foreach (var c in new[] { "PropWandOfGrotesque", "PropWandOfIllusions", "PropWandOfBasics" })
            {
                var p = catalog.PrefabNamed(c);
                if (p == null) continue;
                var prop = p.GetComponent<YAPYAP.NetworkPuppetWandProp>();
                if (prop != null && prop.Spell is YAPYAP.VoiceSpell) return p;
            }
            return catalog.WandWith<YAPYAP.PushSpell>();
        }

        protected override bool Setup(GameObject tpl, YAPYAP.VoiceSpell voice, Catalog c)
        {
            // src is the last fallback clone source for every spell. When c.Data finds none of the
            // given names it yields null, and Setup logs and returns false before any component is
            // added.
            var src = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_MINE");
            if (src == null) { Plugin.Log.LogError("Orochimaru Wand: couldn't find any of the game's spells to base it on."); return false; }
            // src2 and srcFinal may each be null. They only lend impact and custom sound events,
            // and every use below checks them first.
            var src2 = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");
            var srcFinal = c.Data("SPELL_FIR_MINE", "SPELL_TEL_TELE_BLAST");
            OrochimaruShadowSnakesSpell shadowSnakes = tpl.AddComponent<OrochimaruShadowSnakesSpell>();
            // Shadow snakes prefer the grab spell's data and fall back to src. The trailing 0.5f
            // here and for Kusanagi differs from the 1f used for the curse and the giant snake.
            SpellData shadowSnakesData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data("SPELL_ARC_GRAB_ANA", "SPELL_TEL_TELE_BLAST") ?? src, "Striking Shadow Snakes", KeyShadowSnakes, Cfg.ShadowSnakesCharges.Value, Cfg.ShadowSnakesRecharge.Value, 0.5f));
            // The impact cue is replaced only when src2 exists and holds a real event; otherwise
            // the clone keeps its own cue.
            if (src2 != null && !src2.impactEvent.IsNull) shadowSnakesData.impactEvent = src2.impactEvent;
            shadowSnakes.spellData = shadowSnakesData;
            SpellDataStore.Set(typeof(OrochimaruShadowSnakesSpell), shadowSnakesData);
            OrochimaruKusanagiSpell kusanagi = tpl.AddComponent<OrochimaruKusanagiSpell>();
            SpellData kusanagiData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO") ?? src, "Sword of Kusanagi", KeyKusanagi, Cfg.KusanagiCharges.Value, Cfg.KusanagiRecharge.Value, 0.5f));
            kusanagi.spellData = kusanagiData;
            SpellDataStore.Set(typeof(OrochimaruKusanagiSpell), kusanagiData);
            OrochimaruHeavenCurseSpell heavenCurse = tpl.AddComponent<OrochimaruHeavenCurseSpell>();
            SpellData heavenCurseData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data("SPELL_GRS_FISH_YUK", "SPELL_ILU_SHRINK", "SPELL_TEL_TELE_LOCK") ?? src, "Curse Mark of Heaven", KeyHeavenCurse, Cfg.HeavenCurseCharges.Value, Cfg.HeavenCurseRecharge.Value, 1f));
            if (src2 != null && !src2.impactEvent.IsNull) heavenCurseData.impactEvent = src2.impactEvent;
            // The curse's custom event is the aegis spell's cast cue. It stays as cloned when that
            // spell or its cue is absent.
            var heavenBell = c.Data("SPELL_BLS_AEGIS");
            if (heavenBell != null && !heavenBell.castEvent.IsNull) heavenCurseData.customEvent = heavenBell.castEvent;
            heavenCurse.spellData = heavenCurseData;
            SpellDataStore.Set(typeof(OrochimaruHeavenCurseSpell), heavenCurseData);
            OrochimaruGiantSnakeSpell giantSnake = tpl.AddComponent<OrochimaruGiantSnakeSpell>();
            SpellData giantSnakeData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data("SPELL_BAS_TEMPEST", "SPELL_ILU_ECHO_ME") ?? src, "Summoning: Giant Snake", KeyGiantSnake, Cfg.GiantSnakeCharges.Value, Cfg.GiantSnakeRecharge.Value, 1f));
            // The giant snake's impact cue comes from srcFinal when found, else from src2. If both
            // are null or empty, the cloned cue stays.
            var giantFinal = srcFinal ?? src2;
            if (giantFinal != null && !giantFinal.impactEvent.IsNull) giantSnakeData.impactEvent = giantFinal.impactEvent;
            // The custom event is set separately to src2's impact cue, so the snake can carry two
            // different borrowed cues.
            if (src2 != null && !src2.impactEvent.IsNull) giantSnakeData.customEvent = src2.impactEvent;
            giantSnake.spellData = giantSnakeData;
            SpellDataStore.Set(typeof(OrochimaruGiantSnakeSpell), giantSnakeData);
            // The array order is the order of spells on the copied VoiceSpell. Each entry's data
            // was already stored in SpellDataStore above.
            voice.spells = new YAPYAP.Spell[] { shadowSnakes, kusanagi, heavenCurse, giantSnake };
            return true;
        }
    }
}
