/*
 * Defines a four-spell wand that keeps the base wand's Aero push spell, turns it into a red
 * Stupefy, and adds three spells of its own. PickBase prefers the Basics prefab when it holds a
 * PushSpell. Setup clones the Aero projectile and its four visual prefabs, hue-shifting each one
 * through a single shared material cache, and points the existing PushSpell at the new Stupefy
 * data. Patronus, Lumos and Avada Kedavra are built like hand-made spells: cloned data, stripped
 * visuals, then assigned and registered in SpellDataStore. Setup returns false before changing
 * anything if the Aero data or its projectile is missing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace JujutsuWand
{
    internal sealed class RonWandDef : CustomWand
    {
        /// <summary>
        /// Four keys for four spells: Stupefy's key goes into the cloned Aero data rather than into
        /// a new component. All four feed Dictionary.Add in Phrases, so they must differ.
        /// </summary>
        public const string KeyPatronus = "RON_EXPECTO_PATRONUM";
        public const string KeyStupefy = "RON_STUPEFY";
        public const string KeyLumos = "RON_LUMOS";
        public const string KeyAvada = "RON_AVADA_KEDAVRA";
        // Red hue (0.0) for Stupefy's bolt and casting effect.
        private const float Red = 0f;

        public override string Id { get { return "RonWand"; } }
        public override string NameKey { get { return "RON_WAND_NAME"; } }
        public override string DisplayName { get { return Cfg.RonWandName.Value; } }
        public override Color Tint { get { return new Color(1f, 0.6f, 0.42f, 1f); } }
        /// <summary>
        /// Matches Setup, which looks up this PushSpell on the template and puts that same
        /// component in the spell list.
        /// </summary>
        protected override Type KeepSpellType { get { return typeof(YAPYAP.PushSpell); } }

        public override Dictionary<string, string> Phrases()
        {
            var p = new Dictionary<string, string>();
            p.Add(KeyPatronus, Cfg.PatronusPhrase.Value);
            p.Add(KeyStupefy, Cfg.StupefyPhrase.Value);
            p.Add(KeyLumos, Cfg.LumosPhrase.Value);
            p.Add(KeyAvada, Cfg.AvadaPhrase.Value);
            return p;
        }

        protected override GameObject PickBase(Catalog catalog)
        {
            // Prefer the Aero wand - its projectile becomes Stupefy.
            var aero = catalog.PrefabNamed("PropWandOfBasics");
            // The true argument makes the search include inactive children; the fallback asks the
            // catalog for a wand with a PushSpell, passing the Aero spell code.
            if (aero != null && aero.GetComponentInChildren<YAPYAP.PushSpell>(true) != null) return aero;
            return catalog.WandWith<YAPYAP.PushSpell>("SPELL_BAS_VENTO");
        }

        protected override bool Setup(GameObject tpl, YAPYAP.VoiceSpell voice, Catalog c)
        {
            var aero = tpl.GetComponentInChildren<YAPYAP.PushSpell>(true);
            var aeroData = aero != null ? aero.SpellData : null;
            // Both are needed, because the bolt is cloned from objectToSpawnPrefab.
            if (aeroData == null || aeroData.objectToSpawnPrefab == null)
            {
                Plugin.Log.LogError("Potter Wand: the Aero spell or its projectile is missing.");
                return false;
            }

            // Clone the Aero projectile + FX into red effects for Stupefy.
            var cache = new Dictionary<Material, Material>();
            // One material cache is passed to this call and to all four RedVisual calls, and
            // recolored adds up the part counts they return.
            var bolt = Registry.CloneNetworkPrefab(aeroData.objectToSpawnPrefab, "RonStupefyBolt");
            int recolored = Recolor.HueShiftHierarchy(bolt, Red, 0.8f, cache);

            // Cloned from the original Aero data with 0.5f, where the other clones in this file
            // pass 1f; its visuals are not stripped but replaced by red copies below.
            var stupefyData = SpellDataStore.Clone(aeroData, "Stupefy", KeyStupefy, Cfg.StupefyCharges.Value, Cfg.StupefyRecharge.Value, 0.5f);
            stupefyData.objectToSpawnPrefab = bolt;
            // Also recreate the cast flash / spawn burst / impact / end sparks red,
            // each of which is a separate cloned prefab.
            stupefyData.castVFXPrefab = RedVisual(aeroData.castVFXPrefab, "RonStupefyCastFx", cache, ref recolored);
            stupefyData.spawnVFXPrefab = RedVisual(aeroData.spawnVFXPrefab, "RonStupefySpawnFx", cache, ref recolored);
            stupefyData.impactVFXPrefab = RedVisual(aeroData.impactVFXPrefab, "RonStupefyImpactFx", cache, ref recolored);
            stupefyData.endVFXPrefab = RedVisual(aeroData.endVFXPrefab, "RonStupefyEndFx", cache, ref recolored);

            // Both the projectile prototype and the Aero spell now point at the Stupefy data,
            // while aeroData still holds the original Aero data for the fallbacks below.
            var proto = bolt.GetComponent<YAPYAP.BaseProjectile>();
            if (proto != null) proto.spellData = stupefyData;
            aero.spellData = stupefyData;   // the wand's Aero spell now casts Stupefy

            // Counts VisualEffect components on the bolt only, not on the four visual clones, and
            // is used only in the log line.
            int skipped = bolt.GetComponentsInChildren<UnityEngine.VFX.VisualEffect>(true).Length;
            Plugin.Log.LogInfo($"Stupefy: recolored {recolored} effect parts red"
                + (skipped > 0 ? $" ({skipped} VFX-graph parts can't be recolored)" : "")
                + ".");

            var patronus = tpl.AddComponent<RonPatronusSpell>();
            var lumos = tpl.AddComponent<RonLumosSpell>();
            var avada = tpl.AddComponent<RonAvadaSpell>();

            var patronusData = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_BLS_AEGIS", "SPELL_BLS_BUB_ANA") ?? aeroData,
                "Expecto Patronum", KeyPatronus, Cfg.PatronusCharges.Value, Cfg.PatronusRecharge.Value, 1f));
            var lumosData = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_ARC_LUX_ANA", "SPELL_BAS_TORCH") ?? aeroData,
                "Lumos", KeyLumos, Cfg.LumosCharges.Value, Cfg.LumosRecharge.Value, 1f));
            var avadaData = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data("SPELL_TEL_TELE_BLAST", "SPELL_BAS_VENTO") ?? aeroData,
                "Avada Kedavra", KeyAvada, Cfg.AvadaCharges.Value, Cfg.AvadaRecharge.Value, 1f));
            var avadaFx = c.Data("SPELL_FIR_MINE");
            // Borrowed only if the fire-mine spell exists and its event is set.
            if (avadaFx != null && !avadaFx.impactEvent.IsNull) avadaData.impactEvent = avadaFx.impactEvent;

            patronus.spellData = patronusData;
            lumos.spellData = lumosData;
            avada.spellData = avadaData;
            // Always secret, unlike RonBrokenWandDef, which reads its secret flag from config.
            avada.isSecret = true;
            SpellDataStore.Set(typeof(RonPatronusSpell), patronusData);
            SpellDataStore.Set(typeof(RonLumosSpell), lumosData);
            SpellDataStore.Set(typeof(RonAvadaSpell), avadaData);

            // Aero sits second, between Patronus and Lumos, matching the position of the Stupefy
            // key in Phrases.
            voice.spells = new YAPYAP.Spell[] { patronus, aero, lumos, avada };
            return true;
        }

        // Red clone of one visual prefab from the Aero projectile; returns null if
        // there is no such prefab to copy.
        private static GameObject RedVisual(GameObject source, string name, Dictionary<Material, Material> cache, ref int count)
        {
            // A null source also leaves the matching Stupefy field null and adds nothing to count.
            if (source == null) return null;
            var clone = Registry.CloneVisualPrefab(source, name);
            count += Recolor.HueShiftHierarchy(clone, Red, 0.8f, cache);
            return clone;
        }
    }
}
