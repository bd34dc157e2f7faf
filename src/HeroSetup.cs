/*
 * Attaches the hero spells to a wand template. PickBase returns the first named prefab whose wand
 * holds a VoiceSpell, or else a wand with a PushSpell. Fallback looks up base spell data and
 * installs the round hook. Add clones the donor or fallback data, strips its visuals and stores it
 * under the spell's type.
 */
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    internal static class HeroSetup
    {
        public static T Add<T>(GameObject tpl, Catalog c, SpellData fallback, string name, string key, int charges, float recharge, bool secret, params string[] donors) where T : Spell
        {
            T spell = tpl.AddComponent<T>();
            SpellData data = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data(donors) ?? fallback, name, key, charges, recharge, 1f));
            spell.spellData = data;
            spell.isSecret = secret;
            // HeroSpell.Awake reads SpellDataStore whenever a spell component has no data of its
            // own.
            SpellDataStore.Set(typeof(T), data);
            return spell;
        }

        public static GameObject PickBase(Catalog catalog, params string[] names)
        {
            foreach (string n in names)
            {
                GameObject prefab = catalog.PrefabNamed(n);
                if (prefab == null) continue;
                NetworkPuppetWandProp wand = prefab.GetComponent<NetworkPuppetWandProp>();
                if (wand != null && wand.Spell is VoiceSpell) return prefab;
            }
            return catalog.WandWith<PushSpell>(null);
        }

        public static SpellData Fallback(Catalog c, string wand)
        {
            SpellData f = c.Data("SPELL_BAS_VENTO", "SPELL_TEL_TELE_BLAST", "SPELL_FIR_MINE", "SPELL_BLS_AEGIS");
            // The error is logged, but null is still returned, so Add then depends on the donors
            // being found.
            if (f == null) Plugin.Log.LogError(wand + ": couldn't find any of the game's spells to base it on.");
            HeroRoundHook.Ensure();
            return f;
        }
    }
}
