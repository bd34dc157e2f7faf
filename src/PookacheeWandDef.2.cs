/*
 * Sets up a four-spell voice wand that prefers the fire wand as its base. Setup adds the
 * Thunderbolt, Fire Blast, Hyper Beam and Earthquake components and fills each with SpellData
 * cloned from a matching game spell or a shared basis. It then registers that data with
 * SpellDataStore by spell type. Unlike the other wands, all four components are added first and
 * their data is assigned afterwards.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using YAPYAP;
using UnityEngine;

namespace JujutsuWand
{
    internal sealed class PookacheeWandDef : CustomWand
    {
        public const string KeyThunder = "POKE_THUNDERBOLT";
        public const string KeyFireBlast = "POKE_FIRE_BLAST";
        public const string KeyHyperBeam = "POKE_HYPER_BEAM";
        public const string KeyQuake = "POKE_EARTHQUAKE";

        public override string Id { get { return "PookacheeWand"; } }
        public override string NameKey { get { return "POKE_WAND_NAME"; } }
        public override string DisplayName { get { return Cfg.PokeWandName.Value; } }
        public override Color Tint { get { return new Color(1f, 0.88f, 0.2f, 1f); } } // yellow

        protected override Type KeepSpellType { get { return null; } } // nothing carries over

        public override Dictionary<string, string> Phrases()
        {
            return new Dictionary<string, string>
            {
                { KeyThunder, Cfg.ThunderPhrase.Value },
                { KeyFireBlast, Cfg.FireBlastPhrase.Value },
                { KeyHyperBeam, Cfg.HyperBeamPhrase.Value },
                { KeyQuake, Cfg.QuakePhrase.Value },
            };
        }

        /// <summary>
        /// Returns "PropWandOfFire" only if its prop holds a VoiceSpell. Otherwise it returns any
        /// wand the catalog finds with a MineSpell, and last of all any with a PushSpell.
        /// </summary>
        protected override GameObject PickBase(Catalog catalog)
        {
            GameObject fireWand = catalog.PrefabNamed("PropWandOfFire");
            if (fireWand != null)
            {
                NetworkPuppetWandProp fire = fireWand.GetComponent<NetworkPuppetWandProp>();
                if (fire != null && fire.Spell is VoiceSpell)
                {
                    return fireWand;
                }
            }
            GameObject mineWand = catalog.WandWith<MineSpell>(null);
            if (mineWand != null)
            {
                return mineWand;
            }
            return catalog.WandWith<PushSpell>(null);
        }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // Returning false here comes before any AddComponent call, so the template is left
            // without these spells on failure.
            SpellData basis = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_MINE");
            if (basis == null)
            {
                Plugin.Log.LogError("Pookachee: couldn't find any of the game's spells to base it on.");
                return false;
            }

            PokeThunderSpell thunder = tpl.AddComponent<PokeThunderSpell>();
            PokeFireBlastSpell fireBlast = tpl.AddComponent<PokeFireBlastSpell>();
            PokeHyperBeamSpell hyper = tpl.AddComponent<PokeHyperBeamSpell>();
            PokeQuakeSpell quake = tpl.AddComponent<PokeQuakeSpell>();

            // Thunderbolt alone passes 0.5 as the last Clone argument, where the other three pass
            // 1.
            SpellData dThunder = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data("SPELL_TEL_TELE_BLAST") ?? basis, "Thunderbolt", KeyThunder,
                Cfg.ThunderCharges.Value, Cfg.ThunderRecharge.Value, 0.5f));
            SpellData dFire = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data("SPELL_FIR_BALLS", "SPELL_FIR_MINE") ?? basis, "Fire Blast", KeyFireBlast,
                Cfg.FireBlastCharges.Value, Cfg.FireBlastRecharge.Value, 1f));
            SpellData dHyper = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data("SPELL_FIR_TONGUE", "SPELL_TEL_TELE_BLAST") ?? basis, "Hyper Beam", KeyHyperBeam,
                Cfg.HyperBeamCharges.Value, Cfg.HyperBeamRecharge.Value, 1f));
            // Hyper Beam's impact event is replaced only when the tele blast data exists and has
            // one; otherwise it keeps what its clone carried.
            SpellData tele = c.Data("SPELL_TEL_TELE_BLAST");
            if (tele != null && !tele.impactEvent.IsNull) // the game's tele blast hit cue for the beam
            {
                dHyper.impactEvent = tele.impactEvent;
            }
            // Earthquake clones the tempest data, then the mine data, then basis.
            SpellData dQuake = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data("SPELL_BAS_TEMPEST", "SPELL_FIR_MINE") ?? basis, "Earthquake", KeyQuake,
                Cfg.QuakeCharges.Value, Cfg.QuakeRecharge.Value, 1f));

            thunder.spellData = dThunder;
            fireBlast.spellData = dFire;
            hyper.spellData = dHyper;
            quake.spellData = dQuake;
            // Only Earthquake can be secret, and whether it is comes from config.
            quake.isSecret = Cfg.QuakeSecret.Value;
            SpellDataStore.Set(typeof(PokeThunderSpell), dThunder);
            SpellDataStore.Set(typeof(PokeFireBlastSpell), dFire);
            SpellDataStore.Set(typeof(PokeHyperBeamSpell), dHyper);
            SpellDataStore.Set(typeof(PokeQuakeSpell), dQuake);

            // The array order sets the wand's spell list: thunder, fire blast, hyper beam, quake.
            voice.spells = new Spell[] { thunder, fireBlast, hyper, quake };
            return true;
        }
    }
}
