/*
 * Defines a wand with four voice spells built around teleports and freezing, with config-driven
 * name, phrases, charges and recharge, and descriptions keyed by shared constants. PickBase picks
 * a template prefab that carries a voice slot. Setup then attaches one spell component per key,
 * each with a cloned, visually stripped SpellData. That data is both assigned to the component and
 * registered in SpellDataStore by type before the voice slot's spell list is replaced.
 */
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    internal sealed class NaoyaWandDef : CustomWand
    {
        public override string Id => "NaoyaWand";
        public override string NameKey => "NAOYA_WAND_NAME";
        public override string DisplayName => Cfg.NaoyaWandName.Value;
        public override Color Tint => new Color(0.86f, 0.82f, 0.62f);
        protected override System.Type KeepSpellType => null;

        public const string KeyProjection = "NAOYA_PROJECTION_SORCERY", KeyFreeze = "NAOYA_FRAME_FREEZE",
                            KeyStab = "NAOYA_SPEED_STAB", KeyBlitz = "NAOYA_FRAME_BLITZ";

        public override System.Collections.Generic.Dictionary<string, string> Phrases() => new System.Collections.Generic.Dictionary<string, string>
        {
            { KeyProjection, Cfg.NaoyaProjectionPhrase.Value },
            { KeyFreeze,     Cfg.NaoyaFreezePhrase.Value },
            { KeyStab,       Cfg.NaoyaStabPhrase.Value },
            { KeyBlitz,      Cfg.NaoyaBlitzPhrase.Value },
        };

        public override System.Collections.Generic.Dictionary<string, string> SpellAbout() => new System.Collections.Generic.Dictionary<string, string>
        {
            { KeyProjection, "Reach the spot you point at in two dozen teleport hops in one second, leaving afterimages behind." },
            { KeyFreeze, "The monster you aim at is caught in a frame and frozen for ten seconds." },
            { KeyStab, "Teleport to a monster or object, stab it with a small knife, and teleport straight back." },
            { KeyBlitz, "Zip between up to five monsters, freezing each in a frame, then shatter them all at once." },
        };

        protected override UnityEngine.GameObject PickBase(Catalog catalog)
        {
            // Tried in order; the first existing prefab whose prop component holds a VoiceSpell
            // wins, otherwise the catalog's PushSpell wand is used.
            foreach (string n in new[] { "PropWandOfTelekinesis", "PropWandOfMinorArcanes", "PropWandOfBasics" })
            {
                var t = catalog.PrefabNamed(n); if (t == null) continue;
                var comp = t.GetComponent<NetworkPuppetWandProp>();
                if (comp != null && comp.Spell is VoiceSpell) return t;   // must have the voice slot
            }
            return catalog.WandWith<PushSpell>();
        }

        protected override bool Setup(UnityEngine.GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // sBase is required. SPELL_ARC_BLINK is listed first here and is also tried again for
            // three of the four clones, so sBase only matters to them when blink is absent.
            SpellData sBase = c.Data("SPELL_ARC_BLINK", "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_MINE");
            if (sBase == null) { Plugin.Log.LogError("Naoya Wand: couldn't find any of the game's spells to base it on."); return false; }
            // sStab is optional and only donates its impact event to Speed Stab and Blitz, each
            // behind a null check.
            SpellData sStab = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");

            var p = tpl.AddComponent<NaoyaProjectionSpell>();
            var sP = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_ARC_BLINK") ?? sBase,
                "Projection Sorcery", KeyProjection, Cfg.NaoyaProjectionCharges.Value, Cfg.NaoyaProjectionRecharge.Value, 1f));
            p.spellData = sP; SpellDataStore.Set(typeof(NaoyaProjectionSpell), sP);

            var f = tpl.AddComponent<NaoyaFrameFreezeSpell>();
            // Frame Freeze is the one spell cloned from SPELL_ICE_LOCK_FROST or
            // SPELL_TEL_TELE_LOCK rather than from blink.
            var sF = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_ICE_LOCK_FROST", "SPELL_TEL_TELE_LOCK") ?? sBase,
                "Frame Freeze", KeyFreeze, Cfg.NaoyaFreezeCharges.Value, Cfg.NaoyaFreezeRecharge.Value, 1f));
            f.spellData = sF; SpellDataStore.Set(typeof(NaoyaFrameFreezeSpell), sF);

            var st = tpl.AddComponent<NaoyaSpeedStabSpell>();
            var sS = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_ARC_BLINK") ?? sBase,
                "Speed Stab", KeyStab, Cfg.NaoyaStabCharges.Value, Cfg.NaoyaStabRecharge.Value, 1f));
            // Speed Stab keeps its blink-based data but swaps in the impact event from the tele
            // blast or vento spell when one is found and set.
            if (sStab != null && !sStab.impactEvent.IsNull) sS.impactEvent = sStab.impactEvent;
            st.spellData = sS; SpellDataStore.Set(typeof(NaoyaSpeedStabSpell), sS);

            var b = tpl.AddComponent<NaoyaBlitzSpell>();
            var sB = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_ARC_BLINK") ?? sBase,
                "24-Frame Blitz", KeyBlitz, Cfg.NaoyaBlitzCharges.Value, Cfg.NaoyaBlitzRecharge.Value, 1f));
            if (sStab != null && !sStab.impactEvent.IsNull) sB.impactEvent = sStab.impactEvent;
            // Blitz is the only spell here whose isSecret comes from config.
            b.spellData = sB; b.isSecret = Cfg.NaoyaBlitzSecret.Value; SpellDataStore.Set(typeof(NaoyaBlitzSpell), sB);

            voice.spells = new Spell[] { p, f, st, b };
            return true;
        }
    }
}
