/*
 * Defines the Crackwand as a CustomWand with four voice-cast spells: healing, pipe, speed and
 * flight. PickBase chooses a game wand prefab whose prop carries a VoiceSpell. Setup then adds one
 * component per spell to that template, gives each a cloned SpellData with its visuals stripped,
 * registers that data per spell type in SpellDataStore, and installs the four components as the
 * voice spell list. Phrases maps the same four keys to their configured spoken phrases.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // The Crackwand: a puff heals you, plus a pipe, a speed boost and a (secret) flight.
    internal sealed class CrackWandDef : CustomWand
    {
        /// <summary>
        /// These keys link each spell's phrase in Phrases to the SpellData cloned under the same
        /// key in Setup.
        /// </summary>
        public const string KeyHeal = "CRACK_HEALING", KeyPipe = "CRACK_PIPE",
                            KeySpeed = "CRACK_SPEED", KeyFlight = "CRACK_FLIGHT";

        public override string Id { get { return "CrackWand"; } }
        public override string NameKey { get { return "CRACK_WAND_NAME"; } }
        public override string DisplayName { get { return Cfg.CrackWandName.Value; } }
        public override Color Tint { get { return new Color(1f, 0.96f, 0.82f, 1f); } }   // glass tube
        protected override Type KeepSpellType { get { return null; } }

        public override Dictionary<string, string> Phrases()
        {
            return new Dictionary<string, string>
            {
                { KeyHeal,   Cfg.CrackHealPhrase.Value },
                { KeyPipe,   Cfg.CrackPipePhrase.Value },
                { KeySpeed,  Cfg.CrackSpeedPhrase.Value },
                { KeyFlight, Cfg.CrackFlightPhrase.Value },
            };
        }

        // A game wand to base it on. Crackwand needs voice casting, so only voice-cast props qualify.
        protected override UnityEngine.GameObject PickBase(Catalog catalog)
        {
            // Tries each preferred prefab in order, skipping names the catalog lacks and props
            // whose spell is not a VoiceSpell. If Grotesque is missing, Basics is tried next; if
            // neither qualifies, the first wand with a PushSpell is used.
            foreach (var want in new string[] { "PropWandOfGrotesque", "PropWandOfBasics" })
            {
                var go = catalog.PrefabNamed(want);
                if (go == null) continue;
                var prop = go.GetComponent<NetworkPuppetWandProp>();
                if (prop != null && prop.Spell is VoiceSpell) return go;
            }
            return catalog.WandWith<PushSpell>(null);
        }

        protected override bool Setup(UnityEngine.GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // Shared fallback source. Every per-spell lookup below ends in ?? recipe, so once this
            // is non-null each Clone gets a source; a null here stops setup with false before any
            // component is added.
            SpellData recipe = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_MINE");
            if (recipe == null) { Plugin.Log.LogError("Crackwand: couldn't find any of the game's spells to base it on."); return false; }

            var healComp = tpl.AddComponent<CrackHealSpell>();
            var pipeComp = tpl.AddComponent<CrackPipeSpell>();
            var speedComp = tpl.AddComponent<CrackSpeedSpell>();
            var flightComp = tpl.AddComponent<CrackFlightSpell>();

            // Each spell is cloned from its own preferred game spell under its name, key,
            // configured charges and recharge, then stripped of visuals. The last Clone argument
            // is 0.5 for the pipe and 1 for the other three.
            SpellData heal = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data("SPELL_BLS_BUB_ANA", "SPELL_BLS_MERCI") ?? recipe, "Crackhead Healing", KeyHeal,
                Cfg.CrackHealCharges.Value, Cfg.CrackHealRecharge.Value, 1f));
            SpellData pipe = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data("SPELL_FIR_MINE", "SPELL_TEL_TELE_BLAST") ?? recipe, "Crackpipe", KeyPipe,
                Cfg.CrackPipeCharges.Value, Cfg.CrackPipeRecharge.Value, 0.5f));
            SpellData speed = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data("SPELL_FIR_LEGS") ?? recipe, "Crackspeed", KeySpeed,
                Cfg.CrackSpeedCharges.Value, Cfg.CrackSpeedRecharge.Value, 1f));
            SpellData flight = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data("SPELL_BAS_UPDOG") ?? recipe, "Crack Flight", KeyFlight,
                Cfg.CrackFlightCharges.Value, Cfg.CrackFlightRecharge.Value, 1f));

            healComp.spellData = heal; pipeComp.spellData = pipe; speedComp.spellData = speed; flightComp.spellData = flight;
            // Only flight takes a secret flag, read from config when Setup runs.
            flightComp.isSecret = Cfg.CrackFlightSecret.Value;
            SpellDataStore.Set(typeof(CrackHealSpell), heal);
            SpellDataStore.Set(typeof(CrackPipeSpell), pipe);
            SpellDataStore.Set(typeof(CrackSpeedSpell), speed);
            SpellDataStore.Set(typeof(CrackFlightSpell), flight);

            // The voice spells are listed as heal, pipe, speed, flight, the same order the
            // components were added.
            voice.spells = new Spell[] { healComp, pipeComp, speedComp, flightComp };
            return true;
        }
    }
}
