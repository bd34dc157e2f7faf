/*
 * Builds the Ditto wand on a fresh template. PickBase chooses a game wand prefab whose prop spell
 * is a VoiceSpell. Setup then attaches five spell components, each with spell data derived from
 * donor game spells looked up by key. It lists them on the voice spell in the order Transform,
 * Substitute, Mimic, Metronome, Sketch. Phrases and SpellAbout map the same five keys to
 * configured phrases and fixed descriptions. If no fallback spell data is found, Setup logs an
 * error and returns false before adding any component.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>A little pink wand: <see cref="DittoTransformSpell"/> melts the caster into the shape of a
    /// monster (monsters ignore them), and <see cref="DittoSubstituteSpell"/> stands a wobbly copy of them
    /// up that the monsters around it chase instead. <see cref="DittoMimicSpell"/> repeats the last spell
    /// anyone near you cast, from any wand, while <see cref="DittoMetronomeSpell"/> casts a random spell from
    /// a random wand in the mod, and <see cref="DittoSketchSpell"/> copies the last spell cast near you onto
    /// your wand - the first time each round - after which it casts what was copied.</summary>
    internal sealed class DittoWandDef : CustomWand
    {
        /// <summary>
        /// Each key ties one spell together across Phrases, SpellAbout and the key passed to Add in
        /// Setup, so a renamed key has to change in all three places.
        /// </summary>
        public const string KeyTransform = "DITTO_TRANSFORM", KeySubstitute = "DITTO_SUBSTITUTE",
            KeyMimic = "DITTO_MIMIC", KeyMetronome = "DITTO_METRONOME", KeySketch = "DITTO_SKETCH";

        public override string Id => "DittoWand";
        public override string NameKey => "DITTO_WAND_NAME";
        public override string DisplayName => Cfg.DittoWandName.Value;
        public override Color Tint => new Color(0.86f, 0.66f, 0.96f, 1f); // soft pink, idle
        public override string Series => "Pokemon";
        protected override Type KeepSpellType => null; // a fresh wand

        public override Dictionary<string, string> Phrases() => new Dictionary<string, string>
        {
            { KeyTransform, Cfg.DittoTransformPhrase.Value },
            { KeySubstitute, Cfg.DittoSubstitutePhrase.Value },
            { KeyMimic, Cfg.DittoMimicPhrase.Value },
            { KeyMetronome, Cfg.DittoMetronomePhrase.Value },
            { KeySketch, Cfg.DittoSketchPhrase.Value },
        };

        public override Dictionary<string, string> SpellAbout() => new Dictionary<string, string>
        {
            { KeyTransform, "You melt into the shape of a monster; monsters ignore you. Say it again to change back." },
            { KeySubstitute, "A wobbly copy of you appears and the monsters around it chase it instead." },
            { KeyMimic, "Repeats the last spell anyone near you cast, from any wand." },
            { KeyMetronome, "Casts a random spell from a random wand in the mod. Anything can happen." },
            { KeySketch, "The first time each round, copies the last spell cast near you onto your wand; after that, Sketch casts it." },
        };

        /// <summary>
        /// Tries the three named prefabs in order and returns the first one that exists and whose
        /// NetworkPuppetWandProp holds a VoiceSpell. A prefab without the prop, or whose prop spell
        /// is another kind, is passed over. If none qualifies, the catalog's wand with a PushSpell
        /// is used instead.
        /// </summary>
        protected override GameObject PickBase(Catalog catalog)
        {
            string[] tryNames = { "PropWandOfTelekinesis", "PropWandOfBasics", "PropWandOfElements" };
            for (int i = 0; i < tryNames.Length; i++)
            {
                GameObject w = catalog.PrefabNamed(tryNames[i]);
                if (w == null) continue;
                var prop = w.GetComponent<NetworkPuppetWandProp>();
                if (prop != null && prop.Spell is VoiceSpell) return w;
            }
            return catalog.WandWith<PushSpell>(null);
        }

        /// <summary>
        /// Adds a T component to the template and builds its data in steps. First it looks up the
        /// donor keys, using the fallback when that lookup yields null. Then Clone applies the
        /// title, key, charges and recharge, and StripVisuals runs on the result. The final data is
        /// also stored in SpellDataStore under typeof(T).
        /// </summary>
        static T Add<T>(GameObject tpl, Catalog c, SpellData fallback, SpellData thump,
                        string title, string key, int charges, float recharge, params string[] donors) where T : Spell
        {
            T sp = tpl.AddComponent<T>();
            SpellData data = c.Data(donors) ?? fallback;
            data = SpellDataStore.Clone(data, title, key, charges, recharge);
            data = SpellDataStore.StripVisuals(data);
            // Only the impact event is borrowed from thump, and only when thump has one and the
            // built data has none, so a donor's own impact event is kept.
            if (thump != null && !thump.impactEvent.IsNull && data.impactEvent.IsNull) data.impactEvent = thump.impactEvent;
            sp.spellData = data;
            SpellDataStore.Set(typeof(T), data);
            return sp;
        }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // Used by any spell whose donor lookup comes back null; when even this is null the
            // whole wand is abandoned.
            SpellData fallback = c.Data("SPELL_BAS_VENTO", "SPELL_TEL_TELE_BLAST", "SPELL_FIR_MINE", "SPELL_BLS_AEGIS");
            if (fallback == null) { Plugin.Log.LogError("Ditto Wand: couldn't find any of the game's spells to base it on."); return false; }
            SpellData thump = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");

            // Called before any spell component is added; the Eevee wand's Setup makes the same
            // call.
            DittoSpellLog.Ensure();
            var transform = Add<DittoTransformSpell>(tpl, c, fallback, thump, "Transform", KeyTransform, Cfg.DittoTransformCharges.Value, Cfg.DittoTransformRecharge.Value,
                "SPELL_ILU_POOF", "SPELL_ILU_SHRINK");
            var substitute = Add<DittoSubstituteSpell>(tpl, c, fallback, thump, "Substitute", KeySubstitute, Cfg.DittoSubstituteCharges.Value, Cfg.DittoSubstituteRecharge.Value,
                "SPELL_ILL_DECOY", "SPELL_ILU_POOF");
            var mimic = Add<DittoMimicSpell>(tpl, c, fallback, thump, "Mimic", KeyMimic, Cfg.DittoMimicCharges.Value, Cfg.DittoMimicRecharge.Value,
                "SPELL_ILU_ECHO_ME", "SPELL_ARC_LUX_ANA");
            var metronome = Add<DittoMetronomeSpell>(tpl, c, fallback, thump, "Metronome", KeyMetronome, Cfg.DittoMetronomeCharges.Value, Cfg.DittoMetronomeRecharge.Value,
                "SPELL_ARC_LUX_ANA", "SPELL_ILU_ECHO_ME");
            var sketch = Add<DittoSketchSpell>(tpl, c, fallback, thump, "Sketch", KeySketch, Cfg.DittoSketchCharges.Value, Cfg.DittoSketchRecharge.Value,
                "SPELL_ILU_ECHO_ME", "SPELL_ARC_LUX_ANA");
            // Of the five spells, only Sketch can be made secret, and that comes from config.
            sketch.isSecret = Cfg.DittoSketchSecret.Value;

            // The order of this array is the order of the spells on the voice spell.
            voice.spells = new Spell[] { transform, substitute, mimic, metronome, sketch };
            return true;
        }
    }
}
