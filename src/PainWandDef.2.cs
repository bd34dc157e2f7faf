/*
 * Builds a four-spell voice wand on a copy of a game wand. PickBase chooses the prefab to copy.
 * Setup then adds the Almighty Push, Universal Pull, Planetary Devastation and Samsara components
 * to the template. Each component gets a SpellData cloned from game spells looked up by id, or
 * from a common basis when none is found, and that data is registered with SpellDataStore under
 * the spell's type. The same four key constants tie together the configured phrases, the
 * descriptions and the cloned data. The order of voice.spells sets the wand's spell list.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using YAPYAP;
using UnityEngine;
using UnityEngine.VFX;
using FMODUnity;
using Object = UnityEngine.Object;

namespace JujutsuWand
{
    internal sealed class PainWandDef : CustomWand
    {
        /// <summary>
        /// The keys are used by Phrases, SpellAbout and the SpellData clones, so changing a
        /// constant changes the lookup for all three at once.
        /// </summary>
        public const string KeyPush = "PAIN_ALMIGHTY_PUSH";
        public const string KeyPull = "PAIN_UNIVERSAL_PULL";
        public const string KeyPlanetary = "PAIN_PLANETARY_DEVASTATION";
        public const string KeySamsara = "PAIN_SAMSARA";

        public override string Id { get { return "PainWand"; } }
        public override string NameKey { get { return "PAIN_WAND_NAME"; } }
        public override string DisplayName { get { return Cfg.PainWandName.Value; } }
        public override Color Tint { get { return new Color(0.6f, 0.52f, 0.82f, 1f); } } // pale lavender-white

        protected override Type KeepSpellType { get { return null; } } // nothing carries over

        public override Dictionary<string, string> Phrases()
        {
            return new Dictionary<string, string>
            {
                { KeyPush, Cfg.PainPushPhrase.Value },
                { KeyPull, Cfg.PainPullPhrase.Value },
                { KeyPlanetary, Cfg.PainPlanetaryPhrase.Value },
                { KeySamsara, Cfg.PainSamsaraPhrase.Value },
            };
        }

        public override Dictionary<string, string> SpellAbout()
        {
            return new Dictionary<string, string>
            {
                { KeyPush, "A shockwave of pure force throws everything around you away and shatters the objects closest to you." },
                { KeyPull, "Every monster and loose object around you is yanked straight to you." },
                { KeyPlanetary, "A black orb floats above you and pulls the monsters and objects around it up into a giant ball of rock that traps them." },
                { KeySamsara, "A giant stone head rises from the floor and breathes out souls that bring every fallen player back to life." },
            };
        }

        /// <summary>
        /// Tries the named wands in order and returns the first whose NetworkPuppetWandProp holds a
        /// VoiceSpell. A prefab that is missing, lacks the prop or holds another spell kind is
        /// skipped. If none qualifies, it returns whatever wand the catalog finds with a PushSpell.
        /// </summary>
        protected override GameObject PickBase(Catalog catalog)
        {
            string[] bases = { "PropWandOfTelekinesis", "PropWandOfAstral", "PropWandOfBasics" };
            foreach (string from in bases)
            {
                GameObject prefab = catalog.PrefabNamed(from);
                if (prefab == null)
                {
                    continue;
                }
                NetworkPuppetWandProp prop = prefab.GetComponent<NetworkPuppetWandProp>();
                if (prop != null && prop.Spell is VoiceSpell)
                {
                    return prefab;
                }
            }
            return catalog.WandWith<PushSpell>(null);
        }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // This check comes before any AddComponent call, so a false return leaves the template
            // without the wand's spell components.
            SpellData push = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_MINE", "SPELL_BLS_AEGIS");
            if (push == null)
            {
                Plugin.Log.LogError("Pain Wand: couldn't find any of the game's spells to base it on.");
                return false;
            }
            // pullBase can be null even when push exists, for example when only the mine or aegis
            // data is found; each use below guards against that.
            SpellData pullBase = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_TEMPEST", "SPELL_BAS_VENTO");

            PainAlmightyPushSpell painPush = tpl.AddComponent<PainAlmightyPushSpell>();
            // Almighty Push is cloned from pullBase when it exists and falls back to push only
            // otherwise.
            SpellData dPPush = SpellDataStore.StripVisuals(SpellDataStore.Clone(pullBase ?? push,
                "Almighty Push", KeyPush, Cfg.PainPushCharges.Value, Cfg.PainPushRecharge.Value, 1f));
            painPush.spellData = dPPush;
            SpellDataStore.Set(typeof(PainAlmightyPushSpell), dPPush);

            PainUniversalPullSpell pull = tpl.AddComponent<PainUniversalPullSpell>();
            SpellData fPull = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data("SPELL_ARC_GRAB_ANA", "SPELL_TEL_TELE_FLOAT", "SPELL_TEL_TELE_BLAST") ?? push,
                "Universal Pull", KeyPull, Cfg.PainPullCharges.Value, Cfg.PainPullRecharge.Value, 1f));
            // Pull takes pullBase's impact event only when its own clone has none, so a clone that
            // already carries an impact event keeps it.
            if (fPull.impactEvent.IsNull && pullBase != null)
            {
                fPull.impactEvent = pullBase.impactEvent;
            }
            pull.spellData = fPull;
            SpellDataStore.Set(typeof(PainUniversalPullSpell), fPull);

            PainPlanetarySpell planetary = tpl.AddComponent<PainPlanetarySpell>();
            SpellData dJan = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data("SPELL_TEL_TELE_LOCK", "SPELL_TEL_TELE_FLOAT") ?? push,
                "Planetary Devastation", KeyPlanetary, Cfg.PainPlanetaryCharges.Value, Cfg.PainPlanetaryRecharge.Value, 1f));
            // Unlike Pull, Planetary and Samsara overwrite their impact event with pullBase's
            // whenever pullBase has one, even if the clone already had its own.
            if (pullBase != null && !pullBase.impactEvent.IsNull)
            {
                dJan.impactEvent = pullBase.impactEvent;
            }
            planetary.spellData = dJan;
            SpellDataStore.Set(typeof(PainPlanetarySpell), dJan);

            PainSamsaraSpell samsara = tpl.AddComponent<PainSamsaraSpell>();
            SpellData fSam = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data("SPELL_BLS_REVIVE", "SPELL_BLS_AEGIS") ?? push, "Samsara of Heavenly Life", KeySamsara,
                Cfg.PainSamsaraCharges.Value, Cfg.PainSamsaraRecharge.Value, 1f));
            if (pullBase != null && !pullBase.impactEvent.IsNull)
            {
                fSam.impactEvent = pullBase.impactEvent;
            }
            samsara.spellData = fSam;
            // Whether Samsara is hidden as a secret spell comes from config rather than being
            // fixed.
            samsara.isSecret = Cfg.PainSamsaraSecret.Value;
            SpellDataStore.Set(typeof(PainSamsaraSpell), fSam);

            // Every entry is a component added to tpl above, and the array order is the order the
            // wand lists its four spells.
            voice.spells = new Spell[] { painPush, pull, planetary, samsara };
            return true;
        }
    }
}
