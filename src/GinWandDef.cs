/*
 * Defines a five-spell blade wand. PickBase keeps the first of the telekinesis, basics and
 * elements prefabs whose prop holds a VoiceSpell, else asks for a push-spell wand. Setup resolves
 * a fallback and an impact source, then builds each spell with the private Add helper. That helper
 * keeps the add, clone, strip and register steps in one place. Setup finally installs the five
 * components on the voice spell in order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // ---------------------------------------------------------------------
    // GIN WAND - Shinso, Butoren, Snap Back, Shed and the secret
    // Kamishini no Yari.
    // ---------------------------------------------------------------------
    internal sealed class GinWandDef : CustomWand
    {
        /// <summary>
        /// Each key links a spell's phrase, its description and its SpellData key. The values must
        /// differ, because Dictionary.Add throws on a repeat.
        /// </summary>
        public const string KeyShinso = "GIN_SHINSO";
        public const string KeyButoren = "GIN_BUTOREN";
        public const string KeySnap = "GIN_SNAP_BACK";
        public const string KeyShed = "GIN_SHED";
        public const string KeyYari = "GIN_KAMISHINI_NO_YARI";

        public override string Id { get { return "GinWand"; } }
        public override string NameKey { get { return "GIN_WAND_NAME"; } }
        public override string DisplayName { get { return Cfg.GinWandName.Value; } }
        public override Color Tint { get { return new Color(0.86f, 0.88f, 0.92f, 1f); } }
        public override string Series { get { return "Bleach"; } }
        protected override Type KeepSpellType { get { return null; } }

        public override Dictionary<string, string> Phrases()
        {
            var phrases = new Dictionary<string, string>();
            phrases.Add(KeyShinso, Cfg.GinShinsoPhrase.Value);
            phrases.Add(KeyButoren, Cfg.GinButorenPhrase.Value);
            phrases.Add(KeySnap, Cfg.GinSnapPhrase.Value);
            phrases.Add(KeyShed, Cfg.GinShedPhrase.Value);
            phrases.Add(KeyYari, Cfg.GinYariPhrase.Value);
            return phrases;
        }

        public override Dictionary<string, string> SpellAbout()
        {
            var about = new Dictionary<string, string>();
            about.Add(KeyShinso, "The blade shoots out 20 meters in a blink, cutting everything in a line, and snaps back.");
            about.Add(KeyButoren, "A flurry of quick blade thrusts, each where you look as it goes.");
            about.Add(KeySnap, "The blade sticks in the wall you aim at and pulls you there.");
            about.Add(KeyShed, "Slip out of your skin: for a moment nothing can hurt you, monsters lose you, and you're quicker.");
            about.Add(KeyYari, "A 45-meter blade that cuts through everything in a line and poisons every monster it cut.");
            return about;
        }

        /// <summary>
        /// A candidate prefab is skipped when it is missing, has no NetworkPuppetWandProp, or holds
        /// a non-VoiceSpell spell.
        /// </summary>
        protected override GameObject PickBase(Catalog catalog)
        {
            foreach (string name in new[] { "PropWandOfTelekinesis", "PropWandOfBasics", "PropWandOfElements" })
            {
                GameObject prefab = catalog.PrefabNamed(name);
                if (prefab == null) continue;
                NetworkPuppetWandProp prop = prefab.GetComponent<NetworkPuppetWandProp>();
                if (prop != null && prop.Spell is VoiceSpell) return prefab;
            }
            return catalog.WandWith<PushSpell>(null);
        }

        /// <summary>
        /// Adds a T component to tpl and clones src under the given name, key, charges and
        /// recharge, with the last clone argument fixed at 1f. It then strips visuals, assigns the
        /// copy to the component and registers it in SpellDataStore under typeof(T). Callers must
        /// pass a non-null src, which Setup ensures by falling back.
        /// </summary>
        private static T Add<T>(GameObject tpl, SpellData src, string name, string key, int charges, float recharge, SpellData impact) where T : Spell
        {
            T spell = tpl.AddComponent<T>();
            SpellData data = SpellDataStore.StripVisuals(SpellDataStore.Clone(src, name, key, charges, recharge, 1f));
            // The copy happens after StripVisuals, so the borrowed event is set on the final data.
            // A null impact, or an event that IsNull, leaves the cloned event as it was.
            if (impact != null && !impact.impactEvent.IsNull) data.impactEvent = impact.impactEvent;
            spell.spellData = data;
            SpellDataStore.Set(typeof(T), data);
            return spell;
        }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // A null fallback makes Setup return false before Add runs, so tpl gets no spell
            // components.
            SpellData fallback = c.Data(new[] { "SPELL_BAS_VENTO", "SPELL_TEL_TELE_BLAST", "SPELL_FIR_MINE", "SPELL_BLS_AEGIS" });
            if (fallback == null)
            {
                Plugin.Log.LogError("Gin Wand: couldn't find any of the game's spells to base it on.");
                return false;
            }
            // impact may be null, in which case Add leaves each clone's own impact event alone.
            SpellData impact = c.Data(new[] { "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO" });

            // Shinso and Butoren are given the same preferred source names. They differ only in
            // name, key and configured charges and recharge.
            GinShinsoSpell shinso = Add<GinShinsoSpell>(tpl, c.Data(new[] { "SPELL_BAS_VENTO", "SPELL_TEL_TELE_BLAST" }) ?? fallback,
                "Shinso", KeyShinso, Cfg.GinShinsoCharges.Value, Cfg.GinShinsoRecharge.Value, impact);
            GinButorenSpell butoren = Add<GinButorenSpell>(tpl, c.Data(new[] { "SPELL_BAS_VENTO", "SPELL_TEL_TELE_BLAST" }) ?? fallback,
                "Butoren", KeyButoren, Cfg.GinButorenCharges.Value, Cfg.GinButorenRecharge.Value, impact);
            GinSnapSpell snap = Add<GinSnapSpell>(tpl, c.Data(new[] { "SPELL_ARC_BLINK", "SPELL_ARC_GRAB_ANA" }) ?? fallback,
                "Snap Back", KeySnap, Cfg.GinSnapCharges.Value, Cfg.GinSnapRecharge.Value, impact);
            // Shed is the only spell passed a null impact, so its cloned impact event is never
            // replaced.
            GinShedSpell shed = Add<GinShedSpell>(tpl, c.Data(new[] { "SPELL_ILU_SCOUT", "SPELL_ARC_BLINK" }) ?? fallback,
                "Shed", KeyShed, Cfg.GinShedCharges.Value, Cfg.GinShedRecharge.Value, null);
            GinYariSpell yari = Add<GinYariSpell>(tpl, c.Data(new[] { "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO" }) ?? fallback,
                "Kamishini no Yari", KeyYari, Cfg.GinYariCharges.Value, Cfg.GinYariRecharge.Value, impact);
            // Kamishini no Yari is the only spell whose secret flag is read from config, set after
            // Add returns the component.
            yari.isSecret = Cfg.GinYariSecret.Value;

            // The array replaces the voice spell's list in this order, from Shinso first to
            // Kamishini no Yari last.
            voice.spells = new Spell[] { shinso, butoren, snap, shed, yari };
            return true;
        }
    }
}
