/*
 * Builds a custom wand with five voice-triggered spells on top of one of the game's existing wand
 * prefabs. PickBase chooses the prefab to copy, and Setup then works on that template. For each
 * ability, Setup adds a spell component and gives it a cloned, visual-stripped copy of a game
 * SpellData. It also records that same data in SpellDataStore under the component's type, and then
 * replaces the VoiceSpell's list with the new components. Phrases and SpellAbout key the spoken
 * phrase and the description text by the same constants.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;
using FMODUnity;

namespace JujutsuWand
{
    /// <summary>Hermione Granger's Wand of Magic: Leviosa, Confringo, Revelio, Alohomora and (secret)
    /// Time-Turner.</summary>
    internal sealed class HermioneWandDef : CustomWand
    {
        public override string Id { get { return "HermioneWand"; } }
        public override string NameKey { get { return "HERMIONE_WAND_NAME"; } }
        public override string DisplayName { get { return Cfg.HermioneWandName.Value; } }
        public override Color Tint { get { return new Color(.9f, .78f, .62f); } }
        public override string Series { get { return "HarryPotter"; } }
        protected override Type KeepSpellType { get { return null; } }

        /// <summary>
        /// These keys link the phrase table, the description table and the key given to each cloned
        /// SpellData, so a change to one must match the other two.
        /// </summary>
        public const string KeyLeviosa = "HERMIONE_LEVIOSA";
        public const string KeyConfringo = "HERMIONE_CONFRINGO";
        public const string KeyRevelio = "HERMIONE_REVELIO";
        public const string KeyAlohomora = "HERMIONE_ALOHOMORA";
        public const string KeyTimeTurner = "HERMIONE_TIME_TURNER";

        /// <summary>
        /// A new dictionary is built on every call, so the configured phrases are read at call time
        /// rather than kept here.
        /// </summary>
        public override Dictionary<string, string> Phrases()
        {
            return new Dictionary<string, string>
            {
                { KeyLeviosa, Cfg.HermioneLeviosaPhrase.Value },
                { KeyConfringo, Cfg.HermioneConfringoPhrase.Value },
                { KeyRevelio, Cfg.HermioneRevelioPhrase.Value },
                { KeyAlohomora, Cfg.HermioneAlohomoraPhrase.Value },
                { KeyTimeTurner, Cfg.HermioneTimeTurnerPhrase.Value }
            };
        }
        /// <summary>
        /// Keyed by the same constants as Phrases, so each description lines up with the phrase
        /// that casts that spell.
        /// </summary>
        public override Dictionary<string, string> SpellAbout()
        {
            return new Dictionary<string, string>
            {
                { KeyLeviosa, "Lift the monster or object you aim at and steer it with your crosshair, then drop it. Say it again to drop it early." },
                { KeyConfringo, "A small fireball that explodes where it hits, breaking objects and setting monsters on fire." },
                { KeyRevelio, "A blue pulse: for a few seconds you see every player and monster nearby through walls." },
                { KeyAlohomora, "A ribbon of golden light shows the way to the exit." },
                { KeyTimeTurner, "Go back to where you were a few seconds ago, with the health you had then. Once per raid." }
            };
        }

        /// <summary>
        /// Returns the first listed prefab that exists and whose NetworkPuppetWandProp holds a
        /// VoiceSpell, because Setup needs that VoiceSpell to carry the new spells. Prefabs missing
        /// either are skipped. If none qualify, the catalog's PushSpell wand lookup is the
        /// fallback.
        /// </summary>
        protected override GameObject PickBase(Catalog catalog)
        {
            string[] order = { "PropWandOfBasics", "PropWandOfTelekinesis", "PropWandOfElements" };
            foreach (string n in order)
            {
                GameObject p = catalog.PrefabNamed(n);
                if (p == null) continue;
                NetworkPuppetWandProp prop = p.GetComponent<NetworkPuppetWandProp>();
                if (prop != null && prop.Spell is VoiceSpell) return p;
            }
            return catalog.WandWith<PushSpell>(null);
        }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // Data takes several game spell names as alternatives. A null result means none were
            // found, and the wand is abandoned before any component is added to the template.
            SpellData baseData = c.Data("SPELL_BAS_VENTO", "SPELL_TEL_TELE_BLAST", "SPELL_FIR_MINE", "SPELL_BLS_AEGIS");
            if (baseData == null) { Plugin.Log.LogError("Hermione Wand: couldn't find any of the game's spells to base it on."); return false; }

            // Can be null; Confringo checks it before borrowing its impact sound.
            SpellData burstHits = c.Data("SPELL_FIR_MINE", "SPELL_TEL_TELE_BLAST"); // a burst with a nice hit sound

            // Spell 1 - Leviosa: lifts and steers the aimed target.
            HermioneLeviosaSpell levitate = tpl.AddComponent<HermioneLeviosaSpell>();
            // Every spell follows one pattern: clone a game SpellData under the new name and key
            // with the configured charges and recharge, then strip its visuals. When none of the
            // preferred sources exist, baseData is used instead.
            SpellData levitateData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data("SPELL_TEL_TELE_LOCK", "SPELL_TEL_TELE_BLAST") ?? baseData, "Leviosa", KeyLeviosa,
                Cfg.HermioneLeviosaCharges.Value, Cfg.HermioneLeviosaRecharge.Value, 1f));
            levitate.spellData = levitateData;
            // The same data object goes on the component and into the store keyed by the spell's
            // type, so both readers see the same values.
            SpellDataStore.Set(typeof(HermioneLeviosaSpell), levitateData);

            // Spell 2 - Confringo (fireball with splash damage).
            HermioneConfringoSpell fire = tpl.AddComponent<HermioneConfringoSpell>();
            SpellData fireData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data("SPELL_FIR_BALLS", "SPELL_FIR_MINE") ?? baseData, "Confringo", KeyConfringo,
                Cfg.HermioneConfringoCharges.Value, Cfg.HermioneConfringoRecharge.Value));
            // The impact sound is replaced only when a source sound exists; otherwise the clone
            // keeps the one it copied.
            if (burstHits != null && !burstHits.impactEvent.IsNull) fireData.impactEvent = burstHits.impactEvent; // explosion sound
            fire.spellData = fireData;
            SpellDataStore.Set(typeof(HermioneConfringoSpell), fireData);

            // Spell 3 - Revelio: players and monsters nearby show through walls.
            HermioneRevelioSpell scout = tpl.AddComponent<HermioneRevelioSpell>();
            SpellData scoutData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data("SPELL_ILU_SCOUT", "SPELL_ILU_ECHO_ME", "SPELL_BAS_TEMPEST") ?? baseData, "Revelio", KeyRevelio,
                Cfg.HermioneRevelioCharges.Value, Cfg.HermioneRevelioRecharge.Value));
            scout.spellData = scoutData;
            SpellDataStore.Set(typeof(HermioneRevelioSpell), scoutData);

            // Spell 4 - Alohomora: a ribbon of light towards the exit.
            HermioneAlohomoraSpell tracker = tpl.AddComponent<HermioneAlohomoraSpell>();
            SpellData trackerData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data("SPELL_ILU_SCOUT", "SPELL_ARC_BLINK") ?? baseData, "Alohomora", KeyAlohomora,
                Cfg.HermioneAlohomoraCharges.Value, Cfg.HermioneAlohomoraRecharge.Value));
            tracker.spellData = trackerData;
            SpellDataStore.Set(typeof(HermioneAlohomoraSpell), trackerData);

            // Spell 5 (secret) - Time-Turner: back to an earlier position and health.
            HermioneTimeTurnerSpell revive = tpl.AddComponent<HermioneTimeTurnerSpell>();
            // A configured recharge of zero or less is treated as no recharge at all.
            float timeReload = Cfg.HermioneTimeTurnerRecharge.Value;
            // Mathf.Max keeps the interval handed to Clone at 1 or more. For example, a config of
            // 0 gives an interval of 1 here, and the next step then sets regeneration to 0 so
            // spent charges are not regained.
            SpellData reviveData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data("SPELL_ARC_BLINK", "SPELL_ARC_SWAP") ?? baseData, "Time-Turner", KeyTimeTurner,
                Cfg.HermioneTimeTurnerCharges.Value, Mathf.Max(1f, timeReload)));
            if (timeReload <= 0f) reviveData.chargesRegenPerInterval = 0; // no recharge at all
            revive.spellData = reviveData;
            // Whether the spell is hidden comes from config rather than being fixed in code.
            revive.isSecret = Cfg.HermioneTimeTurnerSecret.Value;
            SpellDataStore.Set(typeof(HermioneTimeTurnerSpell), reviveData);

            // Array order is the spell order on the wand, and this array replaces whatever spells
            // the base prefab's VoiceSpell had.
            voice.spells = new Spell[] { levitate, fire, scout, tracker, revive };
            return true;
        }
    }
}
