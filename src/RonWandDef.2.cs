/*
 * Builds a wand around the base wand's own PushSpell, which is kept and turned into a red Stupefy,
 * with Patronus, Lumos and Avada voice spells added beside it. Stupefy gets copies of the Aero
 * projectile and its four effect prefabs, hue-shifted through Recolor with one shared material
 * cache. Its cloned SpellData is pointed at those copies and given to both the projectile and the
 * kept PushSpell. The other three spells take cloned, stripped game data the same way as the other
 * wands. Setup fails when the chosen base lacks a PushSpell with a projectile.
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
    internal sealed class RonWandDef : CustomWand
    {
        public const string KeyPatronus = "RON_EXPECTO_PATRONUM";
        public const string KeyStupefy = "RON_STUPEFY";
        public const string KeyLumos = "RON_LUMOS";
        public const string KeyAvada = "RON_AVADA_KEDAVRA";

        /// <summary>
        /// This hue value is passed with 0.8 to every Recolor call for Stupefy; 0 sits at the red
        /// end of the hue circle.
        /// </summary>
        private const float Red = 0f;

        public override string Id { get { return "RonWand"; } }
        public override string NameKey { get { return "RON_WAND_NAME"; } }
        public override string DisplayName { get { return Cfg.RonWandName.Value; } }
        public override Color Tint { get { return new Color(1f, 0.6f, 0.42f, 1f); } } // soft apricot

        /// <summary>
        /// Names PushSpell as the spell kept from the base wand; Setup looks it up again on the
        /// template and reuses it.
        /// </summary>
        protected override Type KeepSpellType { get { return typeof(PushSpell); } }

        public override Dictionary<string, string> Phrases()
        {
            return new Dictionary<string, string>
            {
                { KeyPatronus, Cfg.PatronusPhrase.Value },
                { KeyStupefy, Cfg.StupefyPhrase.Value },
                { KeyLumos, Cfg.LumosPhrase.Value },
                { KeyAvada, Cfg.AvadaPhrase.Value },
            };
        }

        /// <summary>
        /// Prefers "PropWandOfBasics" when a PushSpell exists anywhere under it, inactive children
        /// included. Otherwise it asks the catalog for a PushSpell wand with "SPELL_BAS_VENTO".
        /// </summary>
        protected override GameObject PickBase(Catalog catalog)
        {
            GameObject pattern = catalog.PrefabNamed("PropWandOfBasics");
            if (pattern != null && pattern.GetComponentInChildren<PushSpell>(true) != null)
            {
                return pattern;
            }
            return catalog.WandWith<PushSpell>("SPELL_BAS_VENTO");
        }

        protected override bool Setup(GameObject tpl, VoiceSpell voice, Catalog c)
        {
            // Setup returns false unless the kept PushSpell has data with a projectile prefab,
            // because Stupefy is built by copying that projectile.
            PushSpell keptPush = tpl.GetComponentInChildren<PushSpell>(true);
            SpellData aeroBasis = keptPush != null ? keptPush.SpellData : null;
            if (aeroBasis == null || aeroBasis.objectToSpawnPrefab == null)
            {
                Plugin.Log.LogError("Ron's Wand: the Aero spell or its projectile is missing.");
                return false;
            }

            // --- Stupefy: the projectile and its effects recolored red on copies of the prefabs.
            Dictionary<Material, Material> hueCache = new Dictionary<Material, Material>();
            // One cache, keyed by source material, is shared by the projectile and all four effect
            // prefabs. recoloredParts starts with the projectile's count, and RedVisual adds each
            // effect prefab's count to it.
            GameObject aeroProj = Registry.CloneNetworkPrefab(aeroBasis.objectToSpawnPrefab, "RonStupefyBolt");
            int recoloredParts = Recolor.HueShiftHierarchy(aeroProj, Red, 0.8f, hueCache);
            // Unlike the voice spells, Stupefy's clone is not passed through StripVisuals. Each of
            // its four visual fields is then replaced with a red copy, or set to null when Aero
            // had none.
            SpellData stupefyData = SpellDataStore.Clone(aeroBasis, "Stupefy", KeyStupefy,
                Cfg.StupefyCharges.Value, Cfg.StupefyRecharge.Value, 0.5f);
            stupefyData.objectToSpawnPrefab = aeroProj;
            stupefyData.castVFXPrefab = RedVisual(aeroBasis.castVFXPrefab, "RonStupefyCastFx", hueCache, ref recoloredParts);
            stupefyData.spawnVFXPrefab = RedVisual(aeroBasis.spawnVFXPrefab, "RonStupefySpawnFx", hueCache, ref recoloredParts);
            stupefyData.impactVFXPrefab = RedVisual(aeroBasis.impactVFXPrefab, "RonStupefyImpactFx", hueCache, ref recoloredParts);
            stupefyData.endVFXPrefab = RedVisual(aeroBasis.endVFXPrefab, "RonStupefyEndFx", hueCache, ref recoloredParts);
            // When the projectile copy has a BaseProjectile, it and the kept PushSpell end up
            // pointing at the same Stupefy SpellData.
            BaseProjectile proj = aeroProj.GetComponent<BaseProjectile>();
            if (proj != null)
            {
                proj.spellData = stupefyData;
            }
            // From here the kept PushSpell casts with Stupefy's data instead of Aero's.
            keptPush.spellData = stupefyData;

            // Only the projectile's VisualEffect components are counted, not those in the four
            // effect copies. For example, 12 recolored parts and 2 VFX-graph parts log "Stupefy:
            // recolored 12 effect parts red (2 VFX-graph parts can't be recolored).", and with 0
            // VFX parts the bracket is dropped.
            int vfxParts = aeroProj.GetComponentsInChildren<VisualEffect>(true).Length;
            Plugin.Log.LogInfo("Stupefy: recolored " + recoloredParts + " effect parts red"
                + (vfxParts > 0 ? " (" + vfxParts + " VFX-graph parts can't be recolored)" : "") + ".");

            // --- Voice spells
            RonPatronusSpell patronus = tpl.AddComponent<RonPatronusSpell>();
            // When none of their game spells is found, the voice spells fall back to the original
            // Aero data, not Stupefy's.
            SpellData dPat = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data("SPELL_BLS_AEGIS", "SPELL_BLS_BUB_ANA") ?? aeroBasis, "Expecto Patronum", KeyPatronus,
                Cfg.PatronusCharges.Value, Cfg.PatronusRecharge.Value, 1f));
            patronus.spellData = dPat;
            SpellDataStore.Set(typeof(RonPatronusSpell), dPat);

            RonLumosSpell lumos = tpl.AddComponent<RonLumosSpell>();
            SpellData dLum = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data("SPELL_ARC_LUX_ANA", "SPELL_BAS_TORCH") ?? aeroBasis, "Lumos", KeyLumos,
                Cfg.LumosCharges.Value, Cfg.LumosRecharge.Value, 1f));
            lumos.spellData = dLum;
            SpellDataStore.Set(typeof(RonLumosSpell), dLum);

            RonAvadaSpell avada = tpl.AddComponent<RonAvadaSpell>();
            SpellData dAv = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO") ?? aeroBasis, "Avada Kedavra", KeyAvada,
                Cfg.AvadaCharges.Value, Cfg.AvadaRecharge.Value, 1f));
            SpellData mineData = c.Data("SPELL_FIR_MINE");
            // Avada's impact event is replaced only when the mine data exists and carries one.
            if (mineData != null && !mineData.impactEvent.IsNull)
            {
                dAv.impactEvent = mineData.impactEvent; // the mine's boom
            }
            avada.spellData = dAv;
            // Avada is always secret here, with no config switch.
            avada.isSecret = true;
            SpellDataStore.Set(typeof(RonAvadaSpell), dAv);

            // keptPush sits second in the array, so Stupefy is the wand's second spell.
            voice.spells = new Spell[] { patronus, keptPush, lumos, avada };
            return true;
        }

        // A hue-shifted clone of a cast/spawn/impact/end prefab, or null.
        private static GameObject RedVisual(GameObject source, string name,
            Dictionary<Material, Material> cache, ref int count)
        {
            // A missing effect returns null, which leaves that Stupefy field empty and the count
            // unchanged. Otherwise the copy's recolored parts are added to count through the ref
            // parameter.
            if (source == null)
            {
                return null;
            }
            GameObject copy = Registry.CloneVisualPrefab(source, name);
            count += Recolor.HueShiftHierarchy(copy, Red, 0.8f, cache);
            return copy;
        }
    }
}
