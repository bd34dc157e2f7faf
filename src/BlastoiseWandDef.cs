/*
 * Builds a five-spell custom wand in the Pokemon series. It uses the same prefab choice as the
 * other wand definitions: the first listed prefab whose puppet prop holds a VoiceSpell. Setup
 * clones existing game spell data for each spell, applies the configured charges and recharge,
 * strips visuals, registers the data by spell type, and fills the voice spell's list. Setup can
 * also fill the static DagonSounds.Stream with sound data, which any code reading that member then
 * shares.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // =============================================================== WAND DEF

    internal sealed class BlastoiseWandDef : CustomWand
    {
        public override string Id => "BlastoiseWand";
        public override string NameKey => "BLASTOISE_WAND_NAME";
        public override string DisplayName => Cfg.BlastoiseWandName.Value;
        public override Color Tint => new Color(0.55f, 0.72f, 1f);
        public override string Series => "Pokemon";

        protected override Type KeepSpellType => null;

        public const string KeyBash = "BLASTOISE_SKULL_BASH";
        public const string KeySpin = "BLASTOISE_RAPID_SPIN";
        public const string KeyWithdraw = "BLASTOISE_WITHDRAW";
        public const string KeyRain = "BLASTOISE_RAIN_DANCE";
        public const string KeyCannon = "BLASTOISE_HYDRO_CANNON";

        public override Dictionary<string, string> Phrases()
        {
            Dictionary<string, string> d = new Dictionary<string, string>();
            d[KeyBash] = Cfg.BlastoiseBashPhrase.Value;
            d[KeySpin] = Cfg.BlastoiseSpinPhrase.Value;
            d[KeyWithdraw] = Cfg.BlastoiseWithdrawPhrase.Value;
            d[KeyRain] = Cfg.BlastoiseRainPhrase.Value;
            d[KeyCannon] = Cfg.BlastoiseCannonPhrase.Value;
            return d;
        }

        public override Dictionary<string, string> SpellAbout()
        {
            Dictionary<string, string> d = new Dictionary<string, string>();
            d[KeyBash] = "Tuck in for a moment (nothing can hurt you), then ram forward head-first, smashing through what's in the way.";
            d[KeySpin] = "Spin across the floor in your shell, flinging water and smashing every object you hit.";
            d[KeyWithdraw] = "Pull into a heavy shell: you can't move, but nothing can hurt you. Say it again to come out early.";
            d[KeyRain] = "Dark rain pours down around you for a while. Monsters caught in it slow down.";
            d[KeyCannon] = "Twin water cannons rise over your shoulders and blast down the corridor, sweeping everything away.";
            return d;
        }

        protected override GameObject PickBase(Catalog catalog)
        {
            // Candidates are tried in order, and a prefab is accepted only if it exists and its
            // NetworkPuppetWandProp holds a VoiceSpell.
            string[] preferred = new string[] { "PropWandOfElements", "PropWandOfBasics", "PropWandOfTelekinesis" };
            for (int i = 0; i < preferred.Length; i++)
            {
                GameObject prefab = catalog.PrefabNamed(preferred[i]);
                if (prefab == null) continue;
                NetworkPuppetWandProp prop = prefab.GetComponent<NetworkPuppetWandProp>();
                if (prop != null && prop.Spell is VoiceSpell) return prefab;
            }

            // If no candidate qualifies, the result is whatever WandWith<PushSpell> returns for a
            // null argument.
            return catalog.WandWith<PushSpell>(null);
        }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // This fallback list puts SPELL_TEL_TELE_BLAST first. If all four ids are missing,
            // Setup logs an error and returns false before touching DagonSounds or tpl.
            SpellData fallback = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO", "SPELL_FIR_MINE", "SPELL_BLS_AEGIS");
            if (fallback == null) { Plugin.Log.LogError("Blastoise Wand: couldn't find any of the game's spells to base it on."); return false; }

            // bl may be null. Bash, spin and cannon copy its impact event only when it exists and
            // is not null.
            SpellData bl = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");

            // DagonSounds.Stream is static and is filled only while it is null. The first Setup
            // that finds one of the two source spells sets it, and later calls leave it alone. If
            // neither source exists, it stays null and the next Setup tries again.
            if (DagonSounds.Stream == null)
            {
                SpellData dhSrc = c.Data("SPELL_GRS_PISS_YUK", "SPELL_GRS_PISS_YUK_2");
                // Unlike the spell data below, this clone is not passed through StripVisuals. It
                // gets a charge count of 1, the values 1f and 0f, and its own name and key rather
                // than one of this wand's keys.
                if (dhSrc != null) DagonSounds.Stream = SpellDataStore.Clone(dhSrc, "Water Torrent sounds", "MOD_DAGON_STREAM", 1, 1f, 0f);
            }

            BlastoiseBashSpell bash = tpl.AddComponent<BlastoiseBashSpell>();
            // Each spell tries its own two candidates and uses fallback if both are missing. It is
            // then cloned with config values, stripped, assigned and registered by type.
            SpellData bashData = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_ARC_BLINK", "SPELL_TEL_TELE_BLAST") ?? fallback,
                "Skull Bash", KeyBash, Cfg.BlastoiseBashCharges.Value, Cfg.BlastoiseBashRecharge.Value, 1f));
            if (bl != null && !bl.impactEvent.IsNull) bashData.impactEvent = bl.impactEvent;
            bash.spellData = bashData;
            SpellDataStore.Set(typeof(BlastoiseBashSpell), bashData);

            BlastoiseSpinSpell spin = tpl.AddComponent<BlastoiseSpinSpell>();
            SpellData spinData = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_BAS_TEMPEST", "SPELL_BAS_VENTO") ?? fallback,
                "Rapid Spin", KeySpin, Cfg.BlastoiseSpinCharges.Value, Cfg.BlastoiseSpinRecharge.Value, 1f));
            if (bl != null && !bl.impactEvent.IsNull) spinData.impactEvent = bl.impactEvent;
            spin.spellData = spinData;
            SpellDataStore.Set(typeof(BlastoiseSpinSpell), spinData);

            BlastoiseWithdrawSpell wd = tpl.AddComponent<BlastoiseWithdrawSpell>();
            // Withdraw and Rain Dance do not take bl's impact event, so they keep whatever event
            // their clone carries.
            SpellData wdData = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_BLS_AEGIS", "SPELL_TEL_TELE_LOCK") ?? fallback,
                "Withdraw", KeyWithdraw, Cfg.BlastoiseWithdrawCharges.Value, Cfg.BlastoiseWithdrawRecharge.Value, 1f));
            wd.spellData = wdData;
            SpellDataStore.Set(typeof(BlastoiseWithdrawSpell), wdData);

            BlastoiseRainSpell rain = tpl.AddComponent<BlastoiseRainSpell>();
            SpellData rainData = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_BAS_TEMPEST", "SPELL_ILU_SCOUT") ?? fallback,
                "Rain Dance", KeyRain, Cfg.BlastoiseRainCharges.Value, Cfg.BlastoiseRainRecharge.Value, 1f));
            rain.spellData = rainData;
            SpellDataStore.Set(typeof(BlastoiseRainSpell), rainData);

            BlastoiseCannonSpell cannon = tpl.AddComponent<BlastoiseCannonSpell>();
            SpellData cannonData = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO") ?? fallback,
                "Hydro Cannon", KeyCannon, Cfg.BlastoiseCannonCharges.Value, Cfg.BlastoiseCannonRecharge.Value, 1f));
            if (bl != null && !bl.impactEvent.IsNull) cannonData.impactEvent = bl.impactEvent;
            cannon.spellData = cannonData;
            // Only Hydro Cannon's isSecret comes from configuration in this wand.
            cannon.isSecret = Cfg.BlastoiseCannonSecret.Value;
            SpellDataStore.Set(typeof(BlastoiseCannonSpell), cannonData);

            // This array sets the order of the five spells on the voice spell, and every entry was
            // added to tpl above.
            voice.spells = new Spell[] { bash, spin, wd, rain, cannon };
            return true;
        }
    }
}
