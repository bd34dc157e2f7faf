/*
 * Defines the navy Sasuke wand, whose casts are assembled into a list that can hold five or four
 * spells. Setup needs one of three blast spells or it logs an error and returns false; that spell
 * also backs every clone whose preferred source is missing. The Rinnegan cast is built only when
 * GameParts.SwapDonor and its spell data exist. It copies the donor's SwapSpell fields and clears
 * its visual references. Curse Mark borrows the cast event of a separate spell and takes its
 * secret flag from config. Each cast's data is registered in SpellDataStore by component type
 * before the list becomes the voice spell's array.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Mirror;

namespace JujutsuWand
{
    internal sealed class SasukeWandDef : CustomWand
    {
        // Each cast uses its own name.
        public const string KeyChidori = "SASUKE_CHIDORI";
        public const string KeyRinnegan = "SASUKE_RINNEGAN";
        public const string KeyGenjutsu = "SASUKE_GENJUTSU";
        public const string KeyAmaterasu = "SASUKE_AMATERASU";
        /// <summary>
        /// Five keys here, one per cast, each used in Phrases and as the key given to Clone in
        /// Setup.
        /// </summary>
        public const string KeyCurse = "SASUKE_CURSE_MARK";

        public override string Id { get { return "SasukeWand"; } }
        public override string NameKey { get { return "SASUKE_WAND_NAME"; } }
        public override string DisplayName { get { return Cfg.SasukeWandName.Value; } }
        public override Color Tint { get { return new Color(0.36f, 0.32f, 0.8f, 1f); } } // sasuke navy

        protected override Type KeepSpellType { get { return null; } }

        public override Dictionary<string, string> Phrases()
        {
            Dictionary<string, string> d = new Dictionary<string, string>();
            d.Add(KeyChidori, Cfg.ChidoriPhrase.Value);
            d.Add(KeyRinnegan, Cfg.RinneganPhrase.Value);
            d.Add(KeyGenjutsu, Cfg.GenjutsuPhrase.Value);
            d.Add(KeyAmaterasu, Cfg.AmaterasuPhrase.Value);
            d.Add(KeyCurse, Cfg.CurseMarkPhrase.Value);
            return d;
        }

        protected override GameObject PickBase(Catalog catalog)
        {
            // Voice-spell wands only, falling back to any wand with the push spell.
            string[] names = { "PropWandOfIllusions", "PropWandOfTelekinesis", "PropWandOfBasics" };
            foreach (string n in names)
            {
                GameObject go = catalog.PrefabNamed(n);
                if (go == null) continue;
                YAPYAP.NetworkPuppetWandProp p = go.GetComponent<YAPYAP.NetworkPuppetWandProp>();
                if (p != null && p.Spell is YAPYAP.VoiceSpell) return go;
            }
            return catalog.WandWith<YAPYAP.PushSpell>(null);
        }

        protected override bool Setup(GameObject tpl, YAPYAP.VoiceSpell voice, Catalog c)
        {
            // blast gates the whole setup: if none of these ids resolves, no component is added
            // and false is returned.
            YAPYAP.SpellData blast = c.Data(
                "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_MINE");
            if (blast == null) { Plugin.Log.LogError("Sasuke Wand: couldn't find any of the game's spells to base it on."); return false; }
            // plainData falls back to blast, so every ?? plainData below has a non-null source.
            YAPYAP.SpellData plainData = c.Data("SPELL_TEL_TELE_BLAST") ?? blast;
            // aegis has no fallback and may be null; it is used only for Curse Mark's customEvent,
            // behind a null check.
            YAPYAP.SpellData aegis = c.Data("SPELL_BLS_AEGIS");
            // A list is used because Rinnegan is added conditionally: with a swap donor the wand
            // gets five casts, without one it gets four.
            List<YAPYAP.Spell> list = new List<YAPYAP.Spell>();

            // Chidori
            SasukeChidoriSpell chidori = tpl.AddComponent<SasukeChidoriSpell>();
            // If the first id is missing, plainData has already fallen back to blast, so Chidori
            // clones blast instead.
            YAPYAP.SpellData chSd = SpellDataStore.StripVisuals(
                SpellDataStore.Clone(c.Data("SPELL_TEL_TELE_BLAST") ?? plainData,
                    "Chidori", KeyChidori, Cfg.SasukeChidoriCharges.Value, Cfg.SasukeChidoriRecharge.Value, 0.5f));
            chidori.spellData = chSd;
            SpellDataStore.Set(typeof(SasukeChidoriSpell), chSd);
            list.Add(chidori);

            // Rinnegan - built on a copy of the game's swap spell.
            if (GameParts.SwapDonor != null && GameParts.SwapDonor.SpellData != null)
            {
                SasukeRinneganSpell rin = tpl.AddComponent<SasukeRinneganSpell>();
                // The donor's SwapSpell-declared serialized fields are copied onto rin first. The
                // next lines then replace the particle array and both VFX references, so the
                // copied visual references are not kept.
                Registry.CopyDeclaredSerializedFields(typeof(YAPYAP.SwapSpell), GameParts.SwapDonor, rin);
                rin.swapParticles = new ParticleSystem[0];
                rin.swapStartVFX = null; rin.swapEndVFX = null;
                YAPYAP.SpellData rnSd = SpellDataStore.StripVisuals(
                    SpellDataStore.Clone(GameParts.SwapDonor.SpellData, "Rinnegan", KeyRinnegan, Cfg.RinneganCharges.Value, Cfg.RinneganRecharge.Value, 1f));
                // This is set after StripVisuals has run, so normalCategory is the final animation
                // type on Rinnegan's data.
                rnSd.castingAnimationType = YAPYAP.CastingAnimationType.normalCategory;
                rin.spellData = rnSd;
                SpellDataStore.Set(typeof(SasukeRinneganSpell), rnSd);
                list.Add(rin);
            }
            else Plugin.Log.LogWarning("Sasuke Wand: Rinnegan left out (the game's swap spell wasn't found).");

            // Genjutsu
            SasukeGenjutsuSpell gen = tpl.AddComponent<SasukeGenjutsuSpell>();
            YAPYAP.SpellData gjSd = SpellDataStore.StripVisuals(
                SpellDataStore.Clone(c.Data("SPELL_ARC_LUX_ANA", "SPELL_TEL_TELE_LOCK") ?? plainData,
                    "Genjutsu", KeyGenjutsu, Cfg.GenjutsuCharges.Value, Cfg.GenjutsuRecharge.Value, 1f));
            gen.spellData = gjSd;
            SpellDataStore.Set(typeof(SasukeGenjutsuSpell), gjSd);
            list.Add(gen);

            // Amaterasu
            SasukeAmaterasuSpell amaterasu = tpl.AddComponent<SasukeAmaterasuSpell>();
            YAPYAP.SpellData amSd = SpellDataStore.StripVisuals(
                SpellDataStore.Clone(c.Data("SPELL_FIR_BALLS", "SPELL_FIR_TONGUE") ?? plainData,
                    "Amaterasu", KeyAmaterasu, Cfg.AmaterasuCharges.Value, Cfg.AmaterasuRecharge.Value, 1f));
            amaterasu.spellData = amSd;
            SpellDataStore.Set(typeof(SasukeAmaterasuSpell), amSd);
            list.Add(amaterasu);

            // Curse Mark
            SasukeCurseMarkSpell curse = tpl.AddComponent<SasukeCurseMarkSpell>();
            YAPYAP.SpellData cmSd = SpellDataStore.StripVisuals(
                SpellDataStore.Clone(c.Data("SPELL_TEL_TELE_LOCK", "SPELL_BLS_AEGIS") ?? plainData,
                    "Curse Mark", KeyCurse, Cfg.CurseCharges.Value, Cfg.CurseRecharge.Value, 1f));
            // Curse Mark's customEvent is replaced with aegis's cast event only when aegis exists
            // and that event is set.
            if (aegis != null && !aegis.castEvent.IsNull) cmSd.customEvent = aegis.castEvent;
            curse.spellData = cmSd;
            // isSecret comes from config at setup time, so a later config change needs another
            // Setup to take effect on this component.
            curse.isSecret = Cfg.CurseSecret.Value;
            SpellDataStore.Set(typeof(SasukeCurseMarkSpell), cmSd);
            list.Add(curse);

            // The array order follows the Add calls: Chidori, Rinnegan if present, Genjutsu,
            // Amaterasu, Curse Mark.
            voice.spells = list.ToArray();
            return true;
        }
    }
}
