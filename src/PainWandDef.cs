/*
 * Builds a five-spell voice wand: four mod spells plus a flying spell added through
 * SecretFlySpell. PickBase picks the prop to copy. Phrases and SpellAbout map every key, including
 * the fly key, to a configured phrase and a description. In Setup, each of the first four spells
 * clones a game SpellData with configured charges and recharge and may borrow src2's impact cue.
 * Each is then stored on its component and in SpellDataStore under its type, while the fly spell
 * comes from the shared helper instead. Setup stops early and returns false when no base spell
 * data is found.
 */
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // PAIN WAND ↗︎: almighty push, universal pull, planetary devastation, samsara - plus a
    // secret spell that flies for a minute. Same def pattern as the others.


    // The wand's extra secret spell is a SecretFlySpell.
    internal sealed class PainWandDef : CustomWand
    {
        public override string Id { get { return "PainWand"; } }
        public override string NameKey { get { return "PAIN_WAND_NAME"; } }
        public override string DisplayName { get { return Cfg.PainWandName.Value; } }
        public override Color Tint { get { return new Color(0.6f, 0.52f, 0.82f, 1f); } }
        protected override System.Type KeepSpellType { get { return null; } }

        // The spellPhrase overrides.
        public const string KeyPush = "PAIN_ALMIGHTY_PUSH";
        public const string KeyPull = "PAIN_UNIVERSAL_PULL";
        public const string KeyPlanetary = "PAIN_PLANETARY_DEVASTATION";
        public const string KeySamsara = "PAIN_SAMSARA";
        public const string KeyFlySecret = "PAIN_FLY";

        public override System.Collections.Generic.Dictionary<string, string> Phrases()
        {
            var d = new System.Collections.Generic.Dictionary<string, string>();
            d.Add(KeyPush, Cfg.PainPushPhrase.Value);
            d.Add(KeyPull, Cfg.PainPullPhrase.Value);
            d.Add(KeyPlanetary, Cfg.PainPlanetaryPhrase.Value);
            d.Add(KeySamsara, Cfg.PainSamsaraPhrase.Value);
            // The fly phrase comes from the PainFly config group, the same group that Setup hands
            // to SecretFlySpell.AddTo.
            d.Add(KeyFlySecret, Cfg.PainFly.Phrase.Value);
            return d;
        }

        // "What It Does" descriptions, keyed by spellPhrase - mirrors Phrases().
        public override System.Collections.Generic.Dictionary<string, string> SpellAbout()
        {
            var d = new System.Collections.Generic.Dictionary<string, string>();
            d.Add(KeyPush, "A shockwave of pure force throws everything around you away and shatters the objects closest to you.");
            d.Add(KeyPull, "Every monster and loose object around you is yanked straight to you.");
            d.Add(KeyPlanetary, "A black orb floats above you and pulls the monsters and objects around it up into a giant ball of rock that traps them.");
            d.Add(KeySamsara, "A giant stone head rises from the floor and breathes out souls that bring every fallen player back to life.");
            d.Add(KeyFlySecret, "Fly where you look for a minute: jump climbs, crouch dives.");
            return d;
        }

        // Voice-casting wand base, with a push wand as fallback.
        protected override GameObject PickBase(Catalog catalog)
        {
            // Same scan as the other wands, but with telekinesis first: the first existing prefab
            // whose wand prop holds a VoiceSpell wins, else the push-spell wand.
            foreach (var c in new[] { "PropWandOfTelekinesis", "PropWandOfAstral", "PropWandOfBasics" })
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
            // src has four candidate names, including aegis, and is the last fallback for every
            // clone and for the fly helper.
            var src = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_MINE", "SPELL_BLS_AEGIS");
            if (src == null) { Plugin.Log.LogError("Pain Wand: couldn't find any of the game's spells to base it on."); return false; }
            // src2 is Almighty Push's clone source when present, and the impact-cue donor for
            // Pull, Planetary and Samsara.
            var src2 = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_TEMPEST", "SPELL_BAS_VENTO");
            PainAlmightyPushSpell almightyPush = tpl.AddComponent<PainAlmightyPushSpell>();
            SpellData almightyPushData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                src2 ?? src, "Almighty Push", KeyPush, Cfg.PainPushCharges.Value, Cfg.PainPushRecharge.Value, 1f));
            almightyPush.spellData = almightyPushData;
            SpellDataStore.Set(typeof(PainAlmightyPushSpell), almightyPushData);
            PainUniversalPullSpell universalPull = tpl.AddComponent<PainUniversalPullSpell>();
            SpellData universalPullData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data("SPELL_ARC_GRAB_ANA", "SPELL_TEL_TELE_FLOAT", "SPELL_TEL_TELE_BLAST") ?? src, "Universal Pull", KeyPull, Cfg.PainPullCharges.Value, Cfg.PainPullRecharge.Value, 1f));
            // Unlike the other spells, Pull keeps its cloned impact cue when it has one and only
            // takes src2's when its own is empty.
            if (universalPullData.impactEvent.IsNull && src2 != null) universalPullData.impactEvent = src2.impactEvent;
            universalPull.spellData = universalPullData;
            SpellDataStore.Set(typeof(PainUniversalPullSpell), universalPullData);
            PainPlanetarySpell planetaryDevastation = tpl.AddComponent<PainPlanetarySpell>();
            SpellData planetaryDevastationData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data("SPELL_TEL_TELE_LOCK", "SPELL_TEL_TELE_FLOAT") ?? src, "Planetary Devastation", KeyPlanetary, Cfg.PainPlanetaryCharges.Value, Cfg.PainPlanetaryRecharge.Value, 1f));
            // Planetary and Samsara overwrite their impact cue with src2's whenever src2 has a
            // real one, even if their own cue was set.
            if (src2 != null && !src2.impactEvent.IsNull) planetaryDevastationData.impactEvent = src2.impactEvent;
            planetaryDevastation.spellData = planetaryDevastationData;
            SpellDataStore.Set(typeof(PainPlanetarySpell), planetaryDevastationData);
            PainSamsaraSpell samsara = tpl.AddComponent<PainSamsaraSpell>();
            SpellData samsaraData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data("SPELL_BLS_REVIVE", "SPELL_BLS_AEGIS") ?? src, "Samsara of Heavenly Life", KeySamsara, Cfg.PainSamsaraCharges.Value, Cfg.PainSamsaraRecharge.Value, 1f));
            if (src2 != null && !src2.impactEvent.IsNull) samsaraData.impactEvent = src2.impactEvent;
            samsara.spellData = samsaraData;
            // Samsara's secret flag comes from config; no such flag is set on the fly spell in
            // this method.
            samsara.isSecret = Cfg.PainSamsaraSecret.Value;
            SpellDataStore.Set(typeof(PainSamsaraSpell), samsaraData);
            // AddTo returns the PainFlySpell that goes last in the spell array. It is given the
            // template, catalog, fallback src, fly key and PainFly config group.
            PainFlySpell flySecret = SecretFlySpell.AddTo<PainFlySpell>(tpl, c, src, KeyFlySecret, Cfg.PainFly);

            // Five entries in this order become the copied VoiceSpell's spell list.
            voice.spells = new YAPYAP.Spell[] { almightyPush, universalPull, planetaryDevastation, samsara, flySecret };
            return true;
        }
    }
}
