/*
 * Builds the red four-spell voice wand. PickBase chooses a base wand prefab. Setup then adds four
 * spell components to the template and gives each a SpellData derived from one of the game's own
 * spells. It registers that data per spell type in SpellDataStore and puts the spells on the
 * VoiceSpell in the same order as the phrase keys. Phrases maps each spell key to its configured
 * spoken phrase, so the key constants tie spoken phrases, spell data and components together.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;
using Random = UnityEngine.Random;

namespace JujutsuWand
{
    /// <summary>
    /// Bleach Wand: Zabimaru roar, Flash Step, Getsuga Tensho and a Hado #90 style Kurohitsugi.
    /// </summary>
    internal sealed class BleachWandDef : CustomWand
    {
        /// <summary>
        /// These keys are used as Phrases dictionary keys and are also passed into each cloned
        /// SpellData; they must stay distinct or Dictionary.Add throws.
        /// </summary>
        public const string KeyZabimaru = "BLEACH_ROAR_ZABIMARU";
        public const string KeyFlashStep = "BLEACH_FLASH_STEP";
        public const string KeyGetsuga = "BLEACH_GETSUGA_TENSHO";
        public const string KeyKurohitsugi = "BLEACH_KUROHITSUGI";

        public override string Id { get { return "BleachWand"; } }
        public override string NameKey { get { return "BLEACH_WAND_NAME"; } }
        public override string DisplayName { get { return Cfg.BleachWandName.Value; } }
        /// <summary>
        /// This is the three-argument Unity Color, so alpha is 1.
        /// </summary>
        public override Color Tint { get { return new Color(0.82f, 0.2f, 0.2f); } }
        protected override Type KeepSpellType { get { return null; } }

        /// <summary>
        /// Values come from config and may repeat; only the four constant keys must be unique.
        /// </summary>
        public override Dictionary<string, string> Phrases()
        {
            Dictionary<string, string> d = new Dictionary<string, string>();
            d.Add(KeyZabimaru, Cfg.ZabimaruPhrase.Value);
            d.Add(KeyFlashStep, Cfg.FlashStepPhrase.Value);
            d.Add(KeyGetsuga, Cfg.GetsugaPhrase.Value);
            d.Add(KeyKurohitsugi, Cfg.KurohitsugiPhrase.Value);
            return d;
        }

        /// <summary>
        /// Tries each named prefab in order and takes the first whose NetworkPuppetWandProp holds a
        /// VoiceSpell; a prefab that exists with any other spell is skipped, and if none qualify it
        /// falls back to a wand carrying a PushSpell.
        /// </summary>
        protected override GameObject PickBase(Catalog catalog)
        {
            string[] bases = { "PropWandOfDestruction", "PropWandOfElements", "PropWandOfBlessed", "PropWandOfBasics" };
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
            // This check runs before any AddComponent, so a false return leaves the template
            // without added spell components.
            SpellData fallback = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_MINE");
            if (fallback == null)
            {
                Plugin.Log.LogError("Bleach Wand: couldn't find any of the game's spells to base it on.");
                return false;
            }
            BleachZabimaruSpell z = tpl.AddComponent<BleachZabimaruSpell>();
            BleachFlashStepSpell f = tpl.AddComponent<BleachFlashStepSpell>();
            BleachGetsugaSpell s = tpl.AddComponent<BleachGetsugaSpell>();
            BleachKurohitsugiSpell k = tpl.AddComponent<BleachKurohitsugiSpell>();
            // Each ?? keeps a missing lookup from reaching Clone as null. With no TELE_BLAST,
            // Getsuga's base, the roar's impact override and Kurohitsugi's impact all come from
            // the fallback.
            SpellData force = c.Data("SPELL_TEL_TELE_BLAST") ?? fallback;
            SpellData roarBase = c.Data("SPELL_BAS_VENTO") ?? fallback;
            SpellData dRoar = SpellDataStore.StripVisuals(
                SpellDataStore.Clone(roarBase, "Roar, Zabimaru", KeyZabimaru, Cfg.ZabimaruCharges.Value, Cfg.ZabimaruRecharge.Value, 0.6f));
            // Overwrite only when the source event is set, so an unset event never replaces the
            // one on the cloned data.
            if (!force.impactEvent.IsNull) dRoar.impactEvent = force.impactEvent;
            // Flash Step has a two-step fallback: Blink, else the roar's base (Vento), else the
            // general fallback.
            SpellData dFlash = SpellDataStore.StripVisuals(
                SpellDataStore.Clone(c.Data("SPELL_ARC_BLINK") ?? roarBase, "Flash Step", KeyFlashStep, Cfg.FlashStepCharges.Value, Cfg.FlashStepRecharge.Value, 0.25f));
            SpellData dGetsuga = SpellDataStore.StripVisuals(
                SpellDataStore.Clone(force, "Getsuga Tensho", KeyGetsuga, Cfg.GetsugaCharges.Value, Cfg.GetsugaRecharge.Value, 0.8f));
            SpellData dKuro = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_TEL_TELE_LOCK", "SPELL_BLS_AEGIS") ?? fallback,
                "Hado #90: Kurohitsugi", KeyKurohitsugi, Cfg.KurohitsugiCharges.Value, Cfg.KurohitsugiRecharge.Value));
            if (!force.impactEvent.IsNull) dKuro.impactEvent = force.impactEvent;
            SpellData aegis = c.Data("SPELL_BLS_AEGIS");
            // Kurohitsugi takes Aegis's cast event as its custom event only when Aegis is found
            // and that event is set.
            if (aegis != null && !aegis.castEvent.IsNull) dKuro.customEvent = aegis.castEvent;
            z.spellData = dRoar;
            f.spellData = dFlash;
            s.spellData = dGetsuga;
            k.spellData = dKuro;
            k.isSecret = Cfg.KurohitsugiSecret.Value;
            // Data is registered by spell type as well as assigned to the component, so lookups by
            // type find the same objects.
            SpellDataStore.Set(typeof(BleachZabimaruSpell), dRoar);
            SpellDataStore.Set(typeof(BleachFlashStepSpell), dFlash);
            SpellDataStore.Set(typeof(BleachGetsugaSpell), dGetsuga);
            SpellDataStore.Set(typeof(BleachKurohitsugiSpell), dKuro);
            // The order here matches the Phrases entries: roar, flash step, getsuga, kurohitsugi.
            voice.spells = new Spell[] { z, f, s, k };
            return true;
        }
    }
}
