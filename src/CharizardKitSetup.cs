using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Small shared seams for the Charizard kit: add a spell component with cloned, stripped spell data,
    // and pick a stock puppet prop to host the set.
    internal static class CharizardKitSetup
    {
        /// <summary>
        /// Adds spell T to the template. Its data is cloned from the donors, or from the fallback
        /// when none is found, then stripped of visuals and stored under T. The impact event is
        /// copied only from a source that has one.
        /// </summary>
        public static T Add<T>(GameObject tpl, Catalog c, SpellData fallback, string[] donors,
            string name, string key, int charges, float recharge, SpellData impactFrom = null,
            bool secret = false) where T : Spell
        {
            T spell = tpl.AddComponent<T>();
            SpellData data = SpellDataStore.StripVisuals(
                SpellDataStore.Clone(c.Data(donors) ?? fallback, name, key, charges, recharge, 1f));
            if (impactFrom != null && !impactFrom.impactEvent.IsNull) data.impactEvent = impactFrom.impactEvent;
            spell.spellData = data;
            spell.isSecret = secret;
            SpellDataStore.Set(typeof(T), data);
            return spell;
        }

        // The first named stock puppet wand whose spell is a voice spell, else the push wand.
        public static GameObject Base(Catalog catalog, params string[] names)
        {
            foreach (string wanted in names)
            {
                GameObject prefab = catalog.PrefabNamed(wanted);
                // Names missing from the catalog are skipped.
                if (prefab == null) continue;
                NetworkPuppetWandProp puppet = prefab.GetComponent<NetworkPuppetWandProp>();
                if (puppet != null && puppet.Spell is VoiceSpell) return prefab;
            }
            return catalog.WandWith<PushSpell>(null);
        }
    }
}
