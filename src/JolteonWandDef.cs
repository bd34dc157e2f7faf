/*
 * Registers a lightning-themed Pokemon wand with five spells. A base wand prop that has a
 * VoiceSpell is picked first. Setup then adds one component per spell to the template, with spell
 * data cloned from a game spell chosen for each, falling back to a single shared donor. Names,
 * charges and recharges come from config, and each spell's data is stored in SpellDataStore under
 * the spell's type. Three of the spells borrow one zap impact sound when it is available.
 */
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Jolteon (Pokemon): an agility + a zap wand.
    // Spells:
    //   "Pin Missile"  — a rapid burst of five crackling needles where you aim.
    //   "Thunder Wave" — a ring of static jumps onto the monster you look at: it seizes
    //                    up over and over, barely able to move.
    //   "Agility"      — you move twice as fast for a while.
    //   "Volt Switch"  — zap what you aim at, then swap places with the nearest teammate
    //                    in a flash of lightning.
    //   "Discharge"    — release all the charge at once: lightning arcs to every monster
    //                    around you.
    internal sealed class JolteonWandDef : CustomWand
    {
        public override string Id => "JolteonWand";
        public override string NameKey => "JOLTEON_WAND_NAME";
        public override string DisplayName => Cfg.JolteonWandName.Value;
        public override Color Tint => new Color(1f, 0.92f, 0.55f, 1f);
        /// <summary>
        /// Groups this wand under the Pokemon series, unlike the Jogo wand, which sets no series
        /// here.
        /// </summary>
        public override string Series => "Pokemon";
        protected override System.Type KeepSpellType => null;

        public const string KeyPin = "JOLTEON_PIN_MISSILE";
        public const string KeyWave = "JOLTEON_THUNDER_WAVE";
        public const string KeyAgility = "JOLTEON_AGILITY";
        public const string KeySwitch = "JOLTEON_VOLT_SWITCH";
        public const string KeyDischarge = "JOLTEON_DISCHARGE";

        /// <summary>
        /// Built fresh from config on each call; the keys match SpellAbout and the Clone calls in
        /// Setup.
        /// </summary>
        public override Dictionary<string, string> Phrases() => new Dictionary<string, string>
        {
            { KeyPin, Cfg.JolteonPinPhrase.Value },
            { KeyWave, Cfg.JolteonWavePhrase.Value },
            { KeyAgility, Cfg.JolteonAgilityPhrase.Value },
            { KeySwitch, Cfg.JolteonSwitchPhrase.Value },
            { KeyDischarge, Cfg.JolteonDischargePhrase.Value },
        };

        public override Dictionary<string, string> SpellAbout() => new Dictionary<string, string>
        {
            { KeyPin, "A rapid burst of five crackling needles where you aim." },
            { KeyWave, "A ring of static jumps onto the monster you look at. It seizes up over and over for a while, barely able to move." },
            { KeyAgility, "Sparks race over you: you move twice as fast for a while." },
            { KeySwitch, "Zap what you aim at, then swap places with the nearest teammate in a flash of lightning." },
            { KeyDischarge, "Release all your charge at once: lightning arcs to every monster around you." },
        };

        /// <summary>
        /// The elements wand is tried first, then basics, then telekinesis. Each must carry a
        /// VoiceSpell on its wand prop; otherwise any wand with a PushSpell is used.
        /// </summary>
        protected override GameObject PickBase(Catalog catalog)
        {
            foreach (var name in new[] { "PropWandOfElements", "PropWandOfBasics", "PropWandOfTelekinesis" })
            {
                var gop = catalog.PrefabNamed(name);
                if (gop == null) continue;
                var wp = gop.GetComponent<NetworkPuppetWandProp>();
                if (wp != null && wp.Spell is VoiceSpell) return gop;
            }
            return catalog.WandWith<PushSpell>();
        }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // tele is the last-resort donor for every spell. If none of these keys resolves, Setup
            // returns false before any component is added.
            var tele = c.Data(new[] { "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_MINE", "SPELL_BLS_AEGIS" });
            if (tele == null)
            {
                Plugin.Log.LogError("Jolteon Wand: couldn't find any of the game's spells to base it on.");
                return false;
            }
            // zapSrc provides the shared impact sound for Pin Missile, Volt Switch and Discharge.
            // Thunder Wave and Agility keep whatever sound they cloned.
            var zapSrc = c.Data(new[] { "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO" });

            // Pin Missile.
            var pin = tpl.AddComponent<JolteonPinSpell>();
            // Vento is preferred over Tele Blast as the donor, with tele when neither resolves;
            // visuals are stripped so only the data carries over.
            var pData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data(new[] { "SPELL_BAS_VENTO", "SPELL_TEL_TELE_BLAST" }) ?? tele,
                "Pin Missile", KeyPin, Cfg.JolteonPinCharges.Value, Cfg.JolteonPinRecharge.Value));
            if (zapSrc != null && !zapSrc.impactEvent.IsNull) pData.impactEvent = zapSrc.impactEvent;
            pin.spellData = pData;
            SpellDataStore.Set(typeof(JolteonPinSpell), pData);

            // Thunder Wave.
            var wave = tpl.AddComponent<JolteonWaveSpell>();
            // Tele Lock is the preferred donor and Scout the next; either way the visuals are
            // stripped.
            var wData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data(new[] { "SPELL_TEL_TELE_LOCK", "SPELL_ILU_SCOUT" })
                    ?? tele,
                "Thunder Wave", KeyWave, Cfg.JolteonWaveCharges.Value, Cfg.JolteonWaveRecharge.Value));
            wave.spellData = wData;
            SpellDataStore.Set(typeof(JolteonWaveSpell), wData);

            // Agility.
            var agility = tpl.AddComponent<JolteonAgilitySpell>();
            // Updog is the preferred donor and Blink the next, falling back to tele.
            var aData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data(new[] { "SPELL_BAS_UPDOG", "SPELL_ARC_BLINK" }) ?? tele,
                "Agility", KeyAgility, Cfg.JolteonAgilityCharges.Value, Cfg.JolteonAgilityRecharge.Value));
            agility.spellData = aData;
            SpellDataStore.Set(typeof(JolteonAgilitySpell), aData);

            // Volt Switch — based on the Blink spell.
            var vswitch = tpl.AddComponent<JolteonSwitchSpell>();
            var vData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data(new[] { "SPELL_ARC_BLINK", "SPELL_TEL_TELE_BLAST" }) ?? tele,
                "Volt Switch", KeySwitch, Cfg.JolteonSwitchCharges.Value, Cfg.JolteonSwitchRecharge.Value));
            // The zap sound replaces the impact sound from Blink only when zapSrc has one.
            if (zapSrc != null && !zapSrc.impactEvent.IsNull) vData.impactEvent = zapSrc.impactEvent;
            vswitch.spellData = vData;
            SpellDataStore.Set(typeof(JolteonSwitchSpell), vData);

            // Discharge — based on the Tempest spell.
            var discharge = tpl.AddComponent<JolteonDischargeSpell>();
            var dData = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data(new[] { "SPELL_BAS_TEMPEST", "SPELL_TEL_TELE_BLAST" }) ?? tele,
                "Discharge", KeyDischarge, Cfg.JolteonDischargeCharges.Value, Cfg.JolteonDischargeRecharge.Value));
            if (zapSrc != null && !zapSrc.impactEvent.IsNull) dData.impactEvent = zapSrc.impactEvent;
            discharge.spellData = dData;
            // Discharge is the only spell here whose secret flag is read from config.
            discharge.isSecret = Cfg.JolteonDischargeSecret.Value;
            SpellDataStore.Set(typeof(JolteonDischargeSpell), dData);

            // Replaces the voice spell's list with these five components, in this order.
            voice.spells = new Spell[] { pin, wave, agility, vswitch, discharge };
            return true;
        }
    }
}
