/*
 * Builds the pale-cream four-spell voice wand. PickBase chooses a base prefab. Setup adds heal,
 * pipe, speed and flight spell components and gives each a SpellData derived from a game spell
 * with config charges and recharge. It registers each SpellData per type in SpellDataStore and
 * installs the spells on the VoiceSpell in Phrases order. No sound events are borrowed from other
 * spells, and only the flight spell's secret flag comes from config.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using Mirror;
using UnityEngine;
using YAPYAP;
using Random = UnityEngine.Random;

namespace JujutsuWand
{
    /// <summary>
    /// Crackwand: crackhead healing, crackpipe, crackspeed and crackflight.
    /// </summary>
    internal sealed class CrackWandDef : CustomWand
    {
        /// <summary>
        /// These constant spell keys are shared by Phrases and the cloned SpellData; Dictionary.Add
        /// throws if two were equal.
        /// </summary>
        public const string KeyHeal = "CRACK_HEALING";
        public const string KeyPipe = "CRACK_PIPE";
        public const string KeySpeed = "CRACK_SPEED";
        public const string KeyFlight = "CRACK_FLIGHT";

        public override string Id { get { return "CrackWand"; } }
        public override string NameKey { get { return "CRACK_WAND_NAME"; } }
        public override string DisplayName { get { return Cfg.CrackWandName.Value; } }
        public override Color Tint { get { return new Color(1f, 0.96f, 0.82f); } }
        protected override Type KeepSpellType { get { return null; } }

        public override Dictionary<string, string> Phrases()
        {
            Dictionary<string, string> d = new Dictionary<string, string>();
            d.Add(KeyHeal, Cfg.CrackHealPhrase.Value);
            d.Add(KeyPipe, Cfg.CrackPipePhrase.Value);
            d.Add(KeySpeed, Cfg.CrackSpeedPhrase.Value);
            d.Add(KeyFlight, Cfg.CrackFlightPhrase.Value);
            return d;
        }

        protected override GameObject PickBase(Catalog catalog)
        {
            // The Grotesque base is tried first, then Basics. A prefab that exists but whose
            // puppet spell isn't a VoiceSpell is skipped, and the final fallback is a PushSpell
            // wand.
            string[] bases = { "PropWandOfGrotesque", "PropWandOfBasics" };
            for (int i = 0; i < bases.Length; i++)
            {
                GameObject prop = catalog.PrefabNamed(bases[i]);
                if (prop == null) continue;
                NetworkPuppetWandProp puppet = prop.GetComponent<NetworkPuppetWandProp>();
                if (puppet != null && puppet.Spell is VoiceSpell) return prop;
            }
            return catalog.WandWith<PushSpell>(null);
        }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // This check runs before any component is added, so a false return leaves the template
            // unchanged by this method.
            SpellData fallback = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_MINE");
            if (fallback == null)
            {
                Plugin.Log.LogError("Crackwand: couldn't find any of the game's spells to base it on.");
                return false;
            }
            CrackHealSpell h = tpl.AddComponent<CrackHealSpell>();
            CrackPipeSpell p = tpl.AddComponent<CrackPipeSpell>();
            CrackSpeedSpell sp = tpl.AddComponent<CrackSpeedSpell>();
            CrackFlightSpell f = tpl.AddComponent<CrackFlightSpell>();
            // Heal tries two blessed spells, then the fallback; ?? ensures Clone never gets a null
            // source even if both lookups fail.
            SpellData dHeal = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_BLS_BUB_ANA", "SPELL_BLS_MERCI") ?? fallback,
                "Crackhead Healing", KeyHeal, Cfg.CrackHealCharges.Value, Cfg.CrackHealRecharge.Value));
            // Only the pipe passes an extra final argument (0.5) to Clone; the other three omit
            // it.
            SpellData dPipe = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_FIR_MINE", "SPELL_TEL_TELE_BLAST") ?? fallback,
                "Crackpipe", KeyPipe, Cfg.CrackPipeCharges.Value, Cfg.CrackPipeRecharge.Value, 0.5f));
            SpellData dSpeed = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_FIR_LEGS") ?? fallback,
                "Crackspeed", KeySpeed, Cfg.CrackSpeedCharges.Value, Cfg.CrackSpeedRecharge.Value));
            SpellData dFlight = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_BAS_UPDOG") ?? fallback,
                "Crack Flight", KeyFlight, Cfg.CrackFlightCharges.Value, Cfg.CrackFlightRecharge.Value));
            h.spellData = dHeal;
            p.spellData = dPipe;
            sp.spellData = dSpeed;
            f.spellData = dFlight;
            // Flight is the one spell whose isSecret is set, and the value comes from config.
            f.isSecret = Cfg.CrackFlightSecret.Value;
            SpellDataStore.Set(typeof(CrackHealSpell), dHeal);
            SpellDataStore.Set(typeof(CrackPipeSpell), dPipe);
            SpellDataStore.Set(typeof(CrackSpeedSpell), dSpeed);
            SpellDataStore.Set(typeof(CrackFlightSpell), dFlight);
            // The index order matches the Phrases entries: heal, pipe, speed, flight.
            voice.spells = new Spell[] { h, p, sp, f };
            return true;
        }
    }
}
