/*
 * Defines a wand with seven voice spells, with config-driven name, phrases, charges, recharge and
 * secret flags. PickBase chooses a template prefab carrying a voice slot. Setup adds one component
 * per spell key and gives each a cloned, visually stripped SpellData, sometimes swapping in cast,
 * custom or impact events from other game spells. It registers that data in SpellDataStore by the
 * component's type, then replaces the voice slot's spell list in a fixed order.
 */
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    internal sealed class NarutoWandDef : CustomWand
    {
        public override string Id => "NarutoWand";
        public override string NameKey => "NARUTO_WAND_NAME";
        public override string DisplayName => Cfg.NarutoWandName.Value;
        public override Color Tint => new Color(1f, 0.62f, 0.22f);
        protected override System.Type KeepSpellType => null;
        /// <summary>
        /// Each key must appear in Phrases and in a Clone call in Setup. The dictionary initializer
        /// throws if two entries share a key.
        /// </summary>
        public const string KeyRasengan = "NARUTO_RASENGAN", KeyShadowClone = "NARUTO_SHADOW_CLONE", KeySage = "NARUTO_SAGE_MODE",
                            KeyRaijin = "NARUTO_FLYING_RAIJIN", KeyReaper = "NARUTO_REAPER_DEATH_SEAL", KeySixPaths = "NARUTO_SAGE_OF_SIX_PATHS",
                            KeyRasenshuriken = "NARUTO_RASENSHURIKEN";

        public override System.Collections.Generic.Dictionary<string, string> Phrases() => new System.Collections.Generic.Dictionary<string, string>
        {
            { KeyRasengan, Cfg.RasenganPhrase.Value },   { KeyShadowClone, Cfg.ShadowClonePhrase.Value },
            { KeyRaijin,   Cfg.RaijinPhrase.Value },      { KeyReaper, Cfg.ReaperPhrase.Value },
            { KeySage,     Cfg.SagePhrase.Value },       { KeySixPaths,   Cfg.SixPathsPhrase.Value },
            { KeyRasenshuriken, Cfg.RasenshurikenPhrase.Value },
        };

        /// <summary>
        /// Returns the first listed prefab that exists and whose prop holds a VoiceSpell, trying
        /// illusions, then telekinesis, then basics. If none qualify it falls back to the catalog's
        /// PushSpell wand.
        /// </summary>
        protected override UnityEngine.GameObject PickBase(Catalog catalog)
        {
            foreach (string n in new[] { "PropWandOfIllusions", "PropWandOfTelekinesis", "PropWandOfBasics" })
            {
                var t = catalog.PrefabNamed(n); if (t == null) continue;
                var comp = t.GetComponent<NetworkPuppetWandProp>();
                if (comp != null && comp.Spell is VoiceSpell) return t;   // must have the voice slot
            }
            return catalog.WandWith<PushSpell>();
        }

        protected override bool Setup(UnityEngine.GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // sAny is the only required base. sBlast falls back to it, so both are non-null for
            // the rest of Setup.
            SpellData sAny = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_MINE");
            if (sAny == null) { Plugin.Log.LogError("Naruto Wand: couldn't find any of the game's spells to base it on."); return false; }
            SpellData sBlast = c.Data("SPELL_TEL_TELE_BLAST") ?? sAny;

            var ras = tpl.AddComponent<NarutoRasenganSpell>();
            // The last Clone argument is 0.5 for Rasengan and Flying Raijin, 0.6 for Six Paths and
            // Rasenshuriken, and 1 for the other three.
            var sA = SpellDataStore.StripVisuals(SpellDataStore.Clone(sBlast,
                "Rasengan", KeyRasengan, Cfg.RasenganCharges.Value, Cfg.RasenganRecharge.Value, 0.5f));
            ras.spellData = sA; SpellDataStore.Set(typeof(NarutoRasenganSpell), sA);

            var clone = tpl.AddComponent<NarutoShadowCloneSpell>();
            var sB = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_ILL_DECOY", "SPELL_TEL_TELE_FLOAT") ?? sBlast,
                "Shadow Clone Jutsu", KeyShadowClone, Cfg.ShadowCloneCharges.Value, Cfg.ShadowCloneRecharge.Value, 1f));
            // The decoy's cast event is used only when GameParts.DecoyPrefab is set and the
            // catalog yields an AIDecoySpell with data. If either is missing, cloneBase is null
            // and the cloned cast event stays unchanged.
            SpellData cloneBase = GameParts.DecoyPrefab != null ? c.Spell<AIDecoySpell>(null, false)?.SpellData : null;
            if (cloneBase != null && !cloneBase.castEvent.IsNull) sB.castEvent = cloneBase.castEvent;
            clone.spellData = sB; SpellDataStore.Set(typeof(NarutoShadowCloneSpell), sB);

            var raijin = tpl.AddComponent<NarutoRaijinSpell>();
            var sC = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_ARC_BLINK") ?? sAny,
                "Flying Raijin", KeyRaijin, Cfg.RaijinCharges.Value, Cfg.RaijinRecharge.Value, 0.5f));
            raijin.spellData = sC; SpellDataStore.Set(typeof(NarutoRaijinSpell), sC);

            var reaper = tpl.AddComponent<NarutoReaperSpell>();
            var sD = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_TEL_TELE_LOCK", "SPELL_BLS_AEGIS") ?? sAny,
                "Reaper Death Seal", KeyReaper, Cfg.ReaperCharges.Value, Cfg.ReaperRecharge.Value, 1f));
            // Here the data is assigned to the component before its impact event is replaced with
            // sBlast's. The component and the store both receive the same object returned by
            // StripVisuals.
            reaper.spellData = sD; reaper.isSecret = Cfg.ReaperSecret.Value;
            if (!sBlast.impactEvent.IsNull) sD.impactEvent = sBlast.impactEvent;
            SpellDataStore.Set(typeof(NarutoReaperSpell), sD);

            var sage = tpl.AddComponent<NarutoSageModeSpell>();
            var sE = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_BLS_AEGIS", "SPELL_ARC_LUX_ANA") ?? sBlast,
                "Sage Mode", KeySage, Cfg.SageCharges.Value, Cfg.SageRecharge.Value, 1f));
            // aegisE is looked up once, and when present its cast event becomes the custom event
            // for both Sage Mode and Six Paths.
            var aegisE = c.Data("SPELL_BLS_AEGIS");
            if (aegisE != null && !aegisE.castEvent.IsNull) sE.customEvent = aegisE.castEvent;
            sage.spellData = sE; sage.isSecret = Cfg.SageSecret.Value; SpellDataStore.Set(typeof(NarutoSageModeSpell), sE);

            var six = tpl.AddComponent<NarutoSixPathsSpell>();
            // Six Paths and Rasenshuriken clone sBlast directly, without trying other spell names
            // first.
            var sF = SpellDataStore.StripVisuals(SpellDataStore.Clone(sBlast,
                "Sage of Six Paths", KeySixPaths, Cfg.SixPathsCharges.Value, Cfg.SixPathsRecharge.Value, 0.6f));
            if (aegisE != null && !aegisE.castEvent.IsNull) sF.customEvent = aegisE.castEvent;
            six.spellData = sF; six.isSecret = Cfg.SixPathsSecret.Value; SpellDataStore.Set(typeof(NarutoSixPathsSpell), sF);

            var rasenshuriken = tpl.AddComponent<NarutoRasenshurikenSpell>();
            var sR2 = SpellDataStore.StripVisuals(SpellDataStore.Clone(sBlast,
                "Rasenshuriken", KeyRasenshuriken, Cfg.RasenshurikenCharges.Value, Cfg.RasenshurikenRecharge.Value, 0.6f));
            rasenshuriken.spellData = sR2; rasenshuriken.isSecret = Cfg.RasenshurikenSecret.Value; SpellDataStore.Set(typeof(NarutoRasenshurikenSpell), sR2);

            // Replaces the voice slot's spell array with all seven components.
            voice.spells = new Spell[] { ras, clone, raijin, reaper, sage, six, rasenshuriken };
            return true;
        }
    }
}
