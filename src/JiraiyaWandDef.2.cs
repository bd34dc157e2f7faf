/*
 * Builds the Jiraiya wand. PickBase picks a base wand prefab whose prop holds a VoiceSpell. Setup
 * adds four spell components, gives each a stripped clone of a game spell's data registered under
 * its type, and makes them the voice spell's whole list. Three donor lookups are shared by the
 * spells: fire is required and is every spell's last fallback, while burst and wind may be null
 * and only lend sounds. Names, phrases, charges and recharge times are read from Cfg.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    internal sealed class JiraiyaWandDef : CustomWand
    {
        public override string Id { get { return "JiraiyaWand"; } }
        public override string NameKey { get { return "JIRAIYA_WAND_NAME"; } }
        public override string DisplayName { get { return Cfg.JiraiyaWandName.Value; } }
        public override Color Tint { get { return new Color(0.95f, 0.35f, 0.30f, 1f); } }
        protected override Type KeepSpellType { get { return null; } }

        public const string KeyFlameBullet = "JIRAIYA_FLAME_BULLET";
        public const string KeyNeedleJizo = "JIRAIYA_NEEDLE_JIZO";
        public const string KeyToadSage = "JIRAIYA_TOAD_SAGE";
        public const string KeyGiantToad = "JIRAIYA_GIANT_TOAD";

        public override Dictionary<string, string> Phrases()
        {
            return new Dictionary<string, string>
            {
                { KeyFlameBullet, Cfg.FlameBulletPhrase.Value },
                { KeyNeedleJizo, Cfg.NeedleJizoPhrase.Value },
                { KeyToadSage, Cfg.ToadSagePhrase.Value },
                { KeyGiantToad, Cfg.GiantToadPhrase.Value },
            };
        }

        public override Dictionary<string, string> SpellAbout()
        {
            return new Dictionary<string, string>
            {
                { KeyFlameBullet, "Spit a huge stream of burning oil that leaves the ground on fire." },
                { KeyNeedleJizo, "Your hair wraps around you in a spiky shell: nothing hurts you and monsters that touch it get stabbed." },
                { KeyToadSage, "Toad Sage Mode: 200 health and endless stamina for a while." },
                { KeyGiantToad, "A giant toad drops where you aim, crushing what's under it, then fights beside you." },
            };
        }

        protected override GameObject PickBase(Catalog catalog)
        {
            // Prefers the minor arcanes wand, then the fire wand, then basics. Any prefab that is
            // missing, or whose prop spell isn't a VoiceSpell, is skipped. With none usable, it
            // falls back to a wand carrying PushSpell.
            foreach (string name in new[] { "PropWandOfMinorArcanes", "PropWandOfFire", "PropWandOfBasics" })
            {
                GameObject p = catalog.PrefabNamed(name);
                if (p == null) continue;
                NetworkPuppetWandProp pr = p.GetComponent<NetworkPuppetWandProp>();
                if (pr != null && pr.Spell is VoiceSpell) return p;
            }
            return catalog.WandWith<PushSpell>(null);
        }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // If this lookup yields null, Setup logs an error and returns false before adding any
            // component to the template.
            SpellData fire = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_MINE");
            if (fire == null)
            {
                Plugin.Log.LogError("Jiraiya Wand: couldn't find any of the game's spells to base it on.");
                return false;
            }
            // burst and wind may be null, so each use below checks them first.
            SpellData burst = c.Data("SPELL_FIR_MINE", "SPELL_TEL_TELE_BLAST");
            SpellData wind = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");

            JiraiyaFlameBulletSpell flame = tpl.AddComponent<JiraiyaFlameBulletSpell>();
            // Flame Bullet clones the fireballs or mine data, else fire. It takes burst's impact
            // sound when burst has one.
            SpellData flameData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data("SPELL_FIR_BALLS", "SPELL_FIR_MINE") ?? fire, "Toad Oil Flame Bullet", KeyFlameBullet, Cfg.FlameBulletCharges.Value, Cfg.FlameBulletRecharge.Value, 1f));
            if (burst != null && !burst.impactEvent.IsNull) flameData.impactEvent = burst.impactEvent;
            flame.spellData = flameData;
            SpellDataStore.Set(typeof(JiraiyaFlameBulletSpell), flameData);

            JiraiyaNeedleJizoSpell needle = tpl.AddComponent<JiraiyaNeedleJizoSpell>();
            // Needle Jizo is based on the aegis or lock data, else fire, and borrows wind's impact
            // sound when there is one.
            SpellData needleData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data("SPELL_BLS_AEGIS", "SPELL_TEL_TELE_LOCK") ?? fire, "Needle Jizo", KeyNeedleJizo, Cfg.NeedleJizoCharges.Value, Cfg.NeedleJizoRecharge.Value, 1f));
            if (wind != null && !wind.impactEvent.IsNull) needleData.impactEvent = wind.impactEvent;
            needle.spellData = needleData;
            SpellDataStore.Set(typeof(JiraiyaNeedleJizoSpell), needleData);

            JiraiyaToadSageSpell sage = tpl.AddComponent<JiraiyaToadSageSpell>();
            // Toad Sage Mode clones the lux or aegis data. Aegis is looked up again on its own,
            // and its cast sound, when present, becomes the custom event.
            SpellData sageData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data("SPELL_ARC_LUX_ANA", "SPELL_BLS_AEGIS") ?? fire, "Toad Sage Mode", KeyToadSage, Cfg.ToadSageCharges.Value, Cfg.ToadSageRecharge.Value, 1f));
            SpellData aegis = c.Data("SPELL_BLS_AEGIS");
            if (aegis != null && !aegis.castEvent.IsNull) sageData.customEvent = aegis.castEvent;
            sage.spellData = sageData;
            SpellDataStore.Set(typeof(JiraiyaToadSageSpell), sageData);

            JiraiyaGiantToadSpell toad = tpl.AddComponent<JiraiyaGiantToadSpell>();
            SpellData toadData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data("SPELL_ILU_ECHO_ME", "SPELL_ARC_LUX_ANA") ?? fire, "Summoning: Giant Toad", KeyGiantToad, Cfg.GiantToadCharges.Value, Cfg.GiantToadRecharge.Value, 1f));
            // thud prefers burst and falls back to wind. It can still be null when both are
            // missing, hence the check on the next line.
            SpellData thud = burst ?? wind;
            if (thud != null && !thud.impactEvent.IsNull) toadData.impactEvent = thud.impactEvent;
            // The giant toad gets two sounds: an impact from thud, and wind's impact as its custom
            // event. When burst is null, both are the same wind sound.
            if (wind != null && !wind.impactEvent.IsNull) toadData.customEvent = wind.impactEvent;
            toad.spellData = toadData;
            SpellDataStore.Set(typeof(JiraiyaGiantToadSpell), toadData);

            // Replaces the base voice spell's list with exactly these four spells, in this order.
            voice.spells = new Spell[] { flame, needle, sage, toad };
            return true;
        }
    }
}
