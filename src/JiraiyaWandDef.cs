/*
 * Defines a four-spell voice wand that does not override the series. PickBase searches three named
 * wand prefabs for one whose prop spell is a VoiceSpell, and otherwise falls back to any wand with
 * a PushSpell. Setup resolves a required source plus optional fire, strong and shield data. For
 * each spell it clones and strips source data under the spell's name, key and configured counts,
 * then copies in events only where the donor resolved and the event is set. It stores each result
 * on the component and in SpellDataStore, then lists the four spells on the voice spell.
 */
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    internal sealed class JiraiyaWandDef : CustomWand
    {
        public const string KeyFlameBullet = "JIRAIYA_FLAME_BULLET";
        public const string KeyNeedleJizo = "JIRAIYA_NEEDLE_JIZO";
        public const string KeyToadSage = "JIRAIYA_TOAD_SAGE";
        public const string KeyGiantToad = "JIRAIYA_GIANT_TOAD";

        public override string Id { get { return "JiraiyaWand"; } }
        public override string NameKey { get { return "JIRAIYA_WAND_NAME"; } }
        public override string DisplayName { get { return Cfg.JiraiyaWandName.Value; } }
        /// <summary>
        /// Opaque warm red, as RGBA on the 0 to 1 scale.
        /// </summary>
        public override Color Tint { get { return new Color(0.95f, 0.35f, 0.30f, 1f); } }
        protected override System.Type KeepSpellType { get { return null; } }

        public override System.Collections.Generic.Dictionary<string, string> Phrases()
        {
            var d = new System.Collections.Generic.Dictionary<string, string>();
            d[KeyFlameBullet] = Cfg.FlameBulletPhrase.Value;
            d[KeyNeedleJizo] = Cfg.NeedleJizoPhrase.Value;
            d[KeyToadSage] = Cfg.ToadSagePhrase.Value;
            d[KeyGiantToad] = Cfg.GiantToadPhrase.Value;
            return d;
        }

        public override System.Collections.Generic.Dictionary<string, string> SpellAbout()
        {
            var d = new System.Collections.Generic.Dictionary<string, string>();
            d[KeyFlameBullet] = "Spit a huge stream of burning oil that leaves the ground on fire.";
            d[KeyNeedleJizo] = "Your hair wraps around you in a spiky shell: nothing hurts you and monsters that touch it get stabbed.";
            d[KeyToadSage] = "Toad Sage Mode: 200 health and endless stamina for a while.";
            d[KeyGiantToad] = "A giant toad drops where you aim, crushing what's under it, then fights beside you.";
            return d;
        }

        protected override GameObject PickBase(Catalog catalog)
        {
            // These are checked in order. A prefab that is missing, or whose prop spell is not a
            // VoiceSpell, is skipped.
            string[] names = { "PropWandOfMinorArcanes", "PropWandOfFire", "PropWandOfBasics" };
            for (int i = 0; i < names.Length; i++)
            {
                GameObject go = catalog.PrefabNamed(names[i]);
                if (go == null) continue;
                YAPYAP.NetworkPuppetWandProp s = go.GetComponent<YAPYAP.NetworkPuppetWandProp>();
                if (s != null && s.Spell is VoiceSpell) return go;
            }
            return catalog.WandWith<YAPYAP.PushSpell>();
        }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // Only three candidates are offered here, with no Aegis data. A null result logs an
            // error and ends Setup with false.
            SpellData src = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_MINE");
            if (src == null) { Plugin.Log.LogError("Jiraiya Wand: couldn't find any of the game's spells to base it on."); return false; }
            // Unlike the Itachi wand, fire and strong get no src fallback, so either can be null;
            // every later use checks for that.
            SpellData fire = c.Data("SPELL_FIR_MINE", "SPELL_TEL_TELE_BLAST");
            SpellData strong = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");

            var flame = tpl.AddComponent<JiraiyaFlameBulletSpell>();
            // Clones fireball data, then mine data, and src if neither resolves. StripVisuals then
            // runs on the clone.
            SpellData flameData = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_FIR_BALLS", "SPELL_FIR_MINE") ?? src, "Toad Oil Flame Bullet", KeyFlameBullet,
                Cfg.FlameBulletCharges.Value, Cfg.FlameBulletRecharge.Value));
            // Borrows the fire impact event only when fire data resolved and its event is set.
            if (fire != null && !fire.impactEvent.IsNull) flameData.impactEvent = fire.impactEvent;
            flame.spellData = flameData;
            SpellDataStore.Set(typeof(JiraiyaFlameBulletSpell), flameData);

            var jizo = tpl.AddComponent<JiraiyaNeedleJizoSpell>();
            SpellData jizoData = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_BLS_AEGIS", "SPELL_TEL_TELE_LOCK") ?? src, "Needle Jizo", KeyNeedleJizo,
                Cfg.NeedleJizoCharges.Value, Cfg.NeedleJizoRecharge.Value));
            // Needle Jizo takes strong's impact event, not fire's.
            if (strong != null && !strong.impactEvent.IsNull) jizoData.impactEvent = strong.impactEvent;
            jizo.spellData = jizoData;
            SpellDataStore.Set(typeof(JiraiyaNeedleJizoSpell), jizoData);

            var sage = tpl.AddComponent<JiraiyaToadSageSpell>();
            SpellData sageData = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_ARC_LUX_ANA", "SPELL_BLS_AEGIS") ?? src, "Toad Sage Mode", KeyToadSage,
                Cfg.ToadSageCharges.Value, Cfg.ToadSageRecharge.Value));
            // Aegis data is looked up again on its own, so Toad Sage can clone Lux data yet still
            // take Aegis's cast event.
            SpellData shield = c.Data("SPELL_BLS_AEGIS");
            // The cast event goes into customEvent, and only when Aegis data resolved and its
            // event is set.
            if (shield != null && !shield.castEvent.IsNull) sageData.customEvent = shield.castEvent;
            sage.spellData = sageData;
            SpellDataStore.Set(typeof(JiraiyaToadSageSpell), sageData);

            var toad = tpl.AddComponent<JiraiyaGiantToadSpell>();
            SpellData toadData = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_ILU_ECHO_ME", "SPELL_ARC_LUX_ANA") ?? src, "Summoning: Giant Toad", KeyGiantToad,
                Cfg.GiantToadCharges.Value, Cfg.GiantToadRecharge.Value));
            // crush prefers fire. For example, with no mine or blast data, fire is null and crush
            // uses strong, which can then only come from vento.
            SpellData crush = fire ?? strong;
            if (crush != null && !crush.impactEvent.IsNull) toadData.impactEvent = crush.impactEvent;
            // customEvent gets strong's impact event. When fire comes from mine data, the two
            // events come from different spells; when mine is missing, both come from blast data.
            if (strong != null && !strong.impactEvent.IsNull) toadData.customEvent = strong.impactEvent;
            toad.spellData = toadData;
            SpellDataStore.Set(typeof(JiraiyaGiantToadSpell), toadData);

            // The voice spell holds the four spells in this array order.
            voice.spells = new YAPYAP.Spell[] { flame, jizo, sage, toad };
            return true;
        }
    }
}
