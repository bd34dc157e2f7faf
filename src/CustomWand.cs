/*
 * Turns one of the game's wand prefabs into a new shop wand: a subclass names it, picks the base
 * prefab, says which one spell to keep and finishes the setup, while Build does the shared
 * cloning. Build copies the base under the holder, gives the copy its own network asset id, strips
 * every spell but the voice spell list and the first one of KeepSpellType, then runs Setup and
 * fills in price, item data and tint. Any failure after picking sets Failed and logs, and one
 * after cloning also destroys the copy, leaving Template null. VoiceCommands and
 * AlternativeCommands turn Phrases into word lists through Registry.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx.Logging;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>A new wand cloned from one of the game's wands: its own asset id, name, price, tint and phrases.</summary>
    internal abstract class CustomWand
    {
        public GameObject Template;
        public GameObject BasePrefab;
        public NetworkIdentity Identity;
        public uint AssetId;
        public int Price;
        /// <summary>
        /// Set when Build gives up; Template and Identity are only assigned after every step has
        /// passed.
        /// </summary>
        public bool Failed;

        public abstract string Id { get; }
        public abstract string NameKey { get; }
        public abstract string DisplayName { get; }
        public abstract Color Tint { get; }
        public virtual string Series => "Original";
        public abstract Dictionary<string, string> Phrases();
        protected abstract GameObject PickBase(Catalog catalog);
        protected abstract Type KeepSpellType { get; }
        protected abstract bool Setup(GameObject template, VoiceSpell voice, Catalog catalog);

        public virtual Dictionary<string, string> SpellAbout()
        {
            return null;
        }

        public Dictionary<string, string[]> VoiceCommands()
        {
            Dictionary<string, string[]> commands = new Dictionary<string, string[]>();
            foreach (KeyValuePair<string, string> phrase in Phrases())
            {
                commands[phrase.Key] = Registry.Words(phrase.Value);
            }
            return commands;
        }

        /// <summary>
        /// Phrases with no alternatives get no key at all, so callers have to look up with
        /// TryGetValue or ContainsKey.
        /// </summary>
        public Dictionary<string, List<string[]>> AlternativeCommands()
        {
            Dictionary<string, List<string[]>> commands = new Dictionary<string, List<string[]>>();
            foreach (KeyValuePair<string, string> phrase in Phrases())
            {
                List<string[]> alternatives = Registry.Alternatives(phrase.Value);
                if (alternatives.Count > 0)
                {
                    commands[phrase.Key] = alternatives;
                }
            }
            return commands;
        }

        public void Build(Catalog catalog, Transform holder)
        {
            GameObject basePrefab = PickBase(catalog);
            if (basePrefab == null)
            {
                Failed = true;
                Plugin.Log.LogError(Id + ": couldn't find the game wand it's based on, so it won't be added.");
                return;
            }

            GameObject template = UnityEngine.Object.Instantiate(basePrefab, holder);
            template.name = Id;
            NetworkIdentity identity = template.GetComponent<NetworkIdentity>();
            AssetId = Registry.AllocateAssetId(Id);
            // Mirror spawns objects by asset id, so the clone needs an id of its own apart from
            // the base prefab's; sceneId is cleared so Mirror handles it as a spawnable prefab,
            // not a scene object.
            identity._assetId = AssetId;
            identity.sceneId = 0ul;

            NetworkPuppetWandProp prop = template.GetComponent<NetworkPuppetWandProp>();
            VoiceSpell voice = prop != null ? prop.Spell as VoiceSpell : null;
            if (voice == null)
            {
                Failed = true;
                Plugin.Log.LogError(Id + ": base wand '" + basePrefab.name + "' has no voice spell list.");
                UnityEngine.Object.Destroy(template);
                return;
            }

            Spell kept = null;
            // Passing true includes inactive children. Only the first spell whose type is exactly
            // KeepSpellType survives, since a subclass type does not match; DestroyImmediate
            // removes the rest before Setup looks at the template, and a failed removal is only
            // logged.
            foreach (Spell spell in template.GetComponentsInChildren<Spell>(true))
            {
                if (spell == voice)
                {
                    continue;
                }
                if (kept == null && KeepSpellType != null && spell.GetType() == KeepSpellType)
                {
                    kept = spell;
                }
                else
                {
                    try
                    {
                        UnityEngine.Object.DestroyImmediate(spell);
                    }
                    catch (Exception e)
                    {
                        Plugin.Log.LogWarning(Id + ": couldn't remove " + spell.GetType().Name + ": " + e.Message);
                    }
                }
            }

            if (!Setup(template, voice, catalog))
            {
                Failed = true;
                UnityEngine.Object.Destroy(template);
                return;
            }

            int basePrice = prop.purchasePrice;
            // A Cfg.Price of 0 or more wins for every wand; -1 falls back to the base's price, and
            // to the catalog's average wand price when the base costs 0 or less.
            Price = Cfg.Price.Value >= 0 ? Cfg.Price.Value : basePrice > 0 ? basePrice : catalog.AverageWandPrice();
            prop.purchasePrice = Price;
            BasePrefab = basePrefab;
            ItemData baseItem = prop.itemData;
            // A new ItemData is assigned rather than editing baseItem, which the clone may share
            // with the base prefab; only the icon carries over.
            prop.itemData = new ItemData { localisationKey = NameKey, icon = baseItem != null ? baseItem.icon : null };
            if (Cfg.TintWands.Value)
            {
                Recolor.Multiply(template, Tint, voice.activeEffectRenderer);
            }
            Template = template;
            Identity = identity;
            Plugin.Log.LogInfo(string.Format("{0} built from '{1}' (assetId {2}, {3} gold).",
                DisplayName, basePrefab.name, AssetId, Price));
        }
    }
}
