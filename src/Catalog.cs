using System;
using System.Collections.Generic;
using System.Text;
using YAPYAP;

namespace JujutsuWand;

/// <summary>
/// The game's spells, resolved off the live network prefabs instead of hard coded ids or assets.
/// Looked up by Spell type and SpellData key because a wand prefab carries several spell
/// components and only one of them is the wand spell.
/// </summary>
internal sealed class Catalog
{
    private readonly List<Entry> entries = new();
    public readonly Dictionary<string, SpellData> DataByKey = new();
    public readonly List<UnityEngine.GameObject> Prefabs = new();

    public static Catalog Build(YapNetworkManager mgr, bool log)
    {
        var c = new Catalog();
        var sb = new StringBuilder();
        // Every spawn prefab is kept, even ones without spells, so PrefabNamed can find any of
        // them.
        foreach (var prefab in mgr.spawnPrefabs)
        {
            if (prefab == null) continue;
            c.Prefabs.Add(prefab);
            var spells = prefab.GetComponentsInChildren<Spell>(true);
            if (spells.Length == 0) continue;
            var wand = prefab.GetComponent<NetworkPuppetWandProp>();
            // A prefab counts as a voice wand only when its wand prop's own spell is a VoiceSpell;
            // every other spell on that prefab still gets this flag.
            var onWand = wand != null && wand.Spell is VoiceSpell;
            sb.Append("\n  ").Append(prefab.name).Append(wand != null ? " [wand]: " : ": ");
            foreach (var s in spells)
            {
                var d = s.SpellData;
                sb.Append(s.GetType().Name)
                    .Append('(').Append(d != null ? d.voiceCommandKey : "-").Append(s.IsSecret ? ",secret" : "").Append(") ");
                c.entries.Add(new Entry { Prefab = prefab, Spell = s, OnVoiceWand = onWand });
                // The first prefab with a given voice key wins; later duplicates are ignored.
                if (d != null && !string.IsNullOrEmpty(d.voiceCommandKey) && !c.DataByKey.ContainsKey(d.voiceCommandKey))
                    c.DataByKey[d.voiceCommandKey] = d;
            }
        }
        if (log) Plugin.Log.LogInfo("Game spell catalog (prefab: Spell(voice key)):" + sb);
        return c;
    }

    private sealed class Entry
    {
        public UnityEngine.GameObject Prefab;
        public Spell Spell;
        public bool OnVoiceWand;
    }

    /// <summary>The live component for a spell, matched by type and optionally by voice key.</summary>
    public T Spell<T>(string voiceKey = null, bool requireVoiceWand = false) where T : Spell
    {
        foreach (var e in entries)
        {
            // Matching is by exact type, so a subclass of T is not returned.
            if (e.Spell.GetType() != typeof(T)) continue;
            if (requireVoiceWand && !e.OnVoiceWand) continue;
            // With a voice key, entries lacking SpellData never match.
            if (voiceKey != null && (e.Spell.SpellData == null || e.Spell.SpellData.voiceCommandKey != voiceKey)) continue;
            return (T)e.Spell;
        }
        return null;
    }

    /// <summary>The game's own wand prefab for a spell, so a wielder holds something recognisable.</summary>
    public UnityEngine.GameObject WandWith<T>(string voiceKey = null) where T : Spell
    {
        foreach (var e in entries)
        {
            // Returns the first voice wand prefab holding this spell type, in spawn-prefab order.
            if (!e.OnVoiceWand || e.Spell.GetType() != typeof(T)) continue;
            if (voiceKey != null && (e.Spell.SpellData == null || e.Spell.SpellData.voiceCommandKey != voiceKey)) continue;
            return e.Prefab;
        }
        return null;
    }

    public UnityEngine.GameObject PrefabNamed(string name)
    {
        foreach (var p in Prefabs)
            if (p != null && string.Equals(p.name, name, StringComparison.Ordinal)) return p;
        return null;
    }

    /// <summary>The average of the game's own wand prices, 100 when none has a price. The prices
    /// are logged the first time.</summary>
    public int AverageWandPrice()
    {
        int sum = 0, n = 0;
        var listed = new StringBuilder();
        foreach (var p in Prefabs)
        {
            if (p == null) continue;
            var wand = p.GetComponent<NetworkPuppetWandProp>();
            if (wand == null || !(wand.Spell is VoiceSpell)) continue;
            // Wands with no price or a negative price are left out of the average instead of
            // pulling it down.
            if (wand.purchasePrice <= 0) continue;
            sum += wand.purchasePrice;
            n++;
            listed.Append(' ').Append(p.name).Append('=').Append(wand.purchasePrice);
        }
        // For example prices 150 and 251 average 200.5, which rounds to 200 since RoundToInt
        // rounds halves to even.
        var average = n > 0 ? UnityEngine.Mathf.RoundToInt(sum / (float)n) : 100;
        if (!loggedPrices)
        {
            loggedPrices = true;
            Plugin.Log.LogInfo($"Game wand prices:{listed} (average {average}).");
        }
        return average;
    }

    private bool loggedPrices;

    /// <summary>
    /// The keys are tried in order and the first one that is present wins; an empty list returns
    /// null.
    /// </summary>
    public SpellData Data(params string[] keys)
    {
        foreach (var k in keys)
            if (DataByKey.TryGetValue(k, out var d) && d != null) return d;
        return null;
    }
}
