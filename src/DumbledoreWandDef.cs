/*
 * Turns the game's Basics wand into the Dumbledore wand. PickBase finds a prefab carrying a
 * PushSpell. Setup re-skins that kept PushSpell as a red Stupefy and adds four new spells through
 * NoelleKit.Add. Stupefy's projectile and effect prefabs are cloned from the Aero data and
 * hue-shifted with one shared material cache, and the bolt and the spell are pointed at the same
 * Stupefy data. Setup returns false, before changing anything, when the Aero spell or its
 * projectile prefab is missing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary><see cref="DumbledoreFirestormSpell"/> spins three comets of fire round you for a few
    /// seconds, <see cref="DumbledoreWaterShieldSpell"/> is a sphere of water that stops attacks on you and
    /// then bursts outward, <see cref="DumbledoreFawkesSpell"/> appears beside the nearest teammate, the
    /// kept Aero spell becomes a red Stupefy with its own hue-shifted projectile and effects, and
    /// <see cref="DumbledoreElderWandSpell"/> is a floating wand that fights beside you.</summary>
    internal sealed class DumbledoreWandDef : CustomWand
    {
        public const string KeyFirestorm = "DUMBLEDORE_FIRESTORM", KeyWater = "DUMBLEDORE_WATER_SHIELD",
            KeyFawkes = "DUMBLEDORE_FAWKES", KeyStupefy = "DUMBLEDORE_STUPEFY", KeyElder = "DUMBLEDORE_ELDER_WAND";
        /// <summary>
        /// The hue passed to every HueShiftHierarchy call here, for the bolt and for each cloned
        /// effect.
        /// </summary>
        const float Red = 0f;

        public override string Id => "DumbledoreWand";
        public override string NameKey => "DUMBLEDORE_WAND_NAME";
        public override string DisplayName => Cfg.DumbledoreWandName.Value;
        public override Color Tint => new Color(0.86f, 0.82f, 0.95f, 1f); // silvery, like the Elder Wand, idle
        public override string Series => "HarryPotter";
        protected override Type KeepSpellType => typeof(PushSpell); // Aero: becomes the red Stupefy

        public override Dictionary<string, string> Phrases() => new Dictionary<string, string>
        {
            { KeyFirestorm, Cfg.DumbledoreFirestormPhrase.Value },
            { KeyWater, Cfg.DumbledoreWaterShieldPhrase.Value },
            { KeyFawkes, Cfg.DumbledoreFawkesPhrase.Value },
            { KeyStupefy, Cfg.DumbledoreStupefyPhrase.Value },
            { KeyElder, Cfg.DumbledoreElderWandPhrase.Value },
        };

        public override Dictionary<string, string> SpellAbout() => new Dictionary<string, string>
        {
            { KeyFirestorm, "Three comets of fire spin round you for a few seconds, burning whatever they touch." },
            { KeyWater, "A sphere of water stops every attack on you, then bursts outward and knocks everything back." },
            { KeyFawkes, "Burst into flames and appear beside the nearest teammate (alone: somewhere safe nearby)." },
            { KeyStupefy, "A red stunning bolt, like the Potter Wand's." },
            { KeyElder, "A floating wand fights beside you, firing at monsters it can see." },
        };

        protected override GameObject PickBase(Catalog catalog)
        {
            // the Basics wand (Aero).
            GameObject basics = catalog.PrefabNamed("PropWandOfBasics");
            // The true argument makes the search include inactive children. If Basics is absent or
            // has no PushSpell, the catalog is asked for a PushSpell wand, given the
            // SPELL_BAS_VENTO key.
            if (basics != null && basics.GetComponentInChildren<PushSpell>(true) != null) return basics;
            return catalog.WandWith<PushSpell>("SPELL_BAS_VENTO");
        }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            var aero = tpl.GetComponentInChildren<PushSpell>(true);
            SpellData aeroData = aero != null ? aero.SpellData : null;
            // Both are required: the Aero component is the one reused as Stupefy, and its
            // projectile prefab is what the red bolt is cloned from.
            if (aeroData == null || aeroData.objectToSpawnPrefab == null) { Plugin.Log.LogError("Dumbledore Wand: the Aero spell or its projectile is missing."); return false; }

            // red Stupefy: its own hue-shifted copy of the Aero projectile and effects.
            var redCache = new Dictionary<Material, Material>();
            // The bolt and the four effect clones below all go through the same redCache. tinted
            // adds up what each HueShiftHierarchy call returns across all five.
            GameObject boltPrefab = Registry.CloneNetworkPrefab(aeroData.objectToSpawnPrefab, "DumbledoreStupefyBolt");
            int tinted = Recolor.HueShiftHierarchy(boltPrefab, Red, 0.8f, redCache);
            SpellData stupefy = SpellDataStore.Clone(aeroData, "Stupefy", KeyStupefy, Cfg.DumbledoreStupefyCharges.Value, Cfg.DumbledoreStupefyRecharge.Value, 0.5f);
            stupefy.objectToSpawnPrefab = boltPrefab;
            // Each effect slot gets its own named red clone; a slot that is null on Aero stays
            // null on Stupefy.
            stupefy.castVFXPrefab = RedVisual(aeroData.castVFXPrefab, "DumbledoreStupefyCastFx", redCache, ref tinted);
            stupefy.spawnVFXPrefab = RedVisual(aeroData.spawnVFXPrefab, "DumbledoreStupefySpawnFx", redCache, ref tinted);
            stupefy.impactVFXPrefab = RedVisual(aeroData.impactVFXPrefab, "DumbledoreStupefyImpactFx", redCache, ref tinted);
            stupefy.endVFXPrefab = RedVisual(aeroData.endVFXPrefab, "DumbledoreStupefyEndFx", redCache, ref tinted);
            var bolt = boltPrefab.GetComponent<BaseProjectile>();
            // Links the cloned projectile to the Stupefy data; a bolt prefab without
            // BaseProjectile is left as it is.
            if (bolt != null) bolt.spellData = stupefy;

            ((Spell)aero).spellData = stupefy;

            // Firestorm takes the mine or tempest data as its base when the lookup resolves, else
            // the Aero data. The other three new spells use the Aero data directly.
            SpellData firestormBase = c.Data("SPELL_FIR_MINE", "SPELL_BAS_TEMPEST") ?? aeroData;
            var firestorm = NoelleKit.Add<DumbledoreFirestormSpell>(tpl, c, firestormBase, "Firestorm", KeyFirestorm, Cfg.DumbledoreFirestormCharges.Value, Cfg.DumbledoreFirestormRecharge.Value, false,
                donors: new[] { "SPELL_BAS_TEMPEST", "SPELL_FIR_MINE" });

            var water = NoelleKit.Add<DumbledoreWaterShieldSpell>(tpl, c, aeroData, "Water Shield", KeyWater, Cfg.DumbledoreWaterShieldCharges.Value, Cfg.DumbledoreWaterShieldRecharge.Value, false,
                donors: new[] { "SPELL_BLS_AEGIS", "SPELL_BLS_BUB_ANA" });
            SpellData shove = c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO");
            // Unlike the thump handling in the fresh wands, this replaces Water Shield's impact
            // event whenever the shove data has one, even if its donor data already had one.
            if (shove != null && !shove.impactEvent.IsNull) water.spellData.impactEvent = shove.impactEvent;

            var fawkes = NoelleKit.Add<DumbledoreFawkesSpell>(tpl, c, aeroData, "Fawkes", KeyFawkes, Cfg.DumbledoreFawkesCharges.Value, Cfg.DumbledoreFawkesRecharge.Value, false,
                donors: new[] { "SPELL_ARC_BLINK", "SPELL_FIR_MINE" });

            // Only Elder Wand reads its secret flag from config; the other three pass false.
            var elder = NoelleKit.Add<DumbledoreElderWandSpell>(tpl, c, aeroData, "Elder Wand", KeyElder, Cfg.DumbledoreElderWandCharges.Value, Cfg.DumbledoreElderWandRecharge.Value, Cfg.DumbledoreElderWandSecret.Value,
                donors: new[] { "SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO" });

            // The kept Aero component, now carrying the Stupefy data, takes the fourth slot.
            voice.spells = new Spell[] { firestorm, water, fawkes, aero, elder };
            return true;
        }

        /// <summary>
        /// Clones a visual prefab under the given name and hue-shifts it with the shared cache,
        /// adding the number returned to count. A null source gives null back and leaves count
        /// unchanged.
        /// </summary>
        static GameObject RedVisual(GameObject source, string name, Dictionary<Material, Material> cache, ref int count)
        {
            if (source == null) return null;
            GameObject clone = Registry.CloneVisualPrefab(source, name);
            count += Recolor.HueShiftHierarchy(clone, Red, 0.8f, cache);
            return clone;
        }
    }
}
