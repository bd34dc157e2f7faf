/*
 * Helpers that give each wand a spell component and spell data, choose a base wand prefab, and
 * find fallback spell data.
 */
using BepInEx;
using BepInEx.Configuration;
using FMODUnity;
using HarmonyLib;
using Mirror;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using YAPYAP;

namespace JujutsuWand
{
    // Bookkeeping every wand script repeats: adding the component, giving it
    // a copy of a donor spell's data under its own name, charges and recharge
    // with the donor's visuals stripped, and registering that data for the
    // spell type.
    internal static class SoulReaperSetup
    {
        public static T Add<T>(GameObject tpl, Catalog c, SpellData fallback,
                               string name, string key, int charges, float recharge,
                               bool secret, params string[] donors) where T : Spell
        {
            T comp = tpl.AddComponent<T>();
            SpellData data = SpellDataStore.StripVisuals(SpellDataStore.Clone(
                c.Data(donors) ?? fallback, name, key, charges, recharge, 1f));
            comp.spellData = data;
            comp.isSecret = secret;
            SpellDataStore.Set(typeof(T), data);
            return comp;
        }

        public static GameObject PickBase(Catalog catalog, params string[] names)
        {
            foreach (string name in names)
            {
                GameObject candidate = catalog.PrefabNamed(name);
                if (candidate == null) continue;
                var puppet = candidate.GetComponent<NetworkPuppetWandProp>();
                // Names are tried in order, and a prefab counts only if its puppet prop holds a
                // VoiceSpell; otherwise the wand with a PushSpell is used.
                if (puppet != null && puppet.Spell is VoiceSpell) return candidate;
            }
            return catalog.WandWith<PushSpell>(null);
        }

        public static SpellData Fallback(Catalog c, string wand)
        {
            SpellData fb = c.Data("SPELL_BAS_VENTO", "SPELL_TEL_TELE_BLAST",
                                  "SPELL_FIR_MINE", "SPELL_BLS_AEGIS");
            if (fb == null)
                Plugin.Log.LogError(wand + ": couldn't find any of the game's spells to base it on.");
            // Runs whether or not data was found, so building any wand hooks the per-round boost
            // reset.
            SoulReaperRoundHook.Ensure();
            return fb;
        }
    }
}
