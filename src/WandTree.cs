using System;
using System.Collections.Generic;
using HarmonyLib;
using Mirror;
using UnityEngine;

namespace JujutsuWand;

/// <summary>
/// Finds the beginner tree's wand branches and works out which custom wand each of them is this round.
/// </summary>
internal static class WandTree
{
    private static float nextScan;

    /// <summary>A spawner whose network prefab is a wand (holds a <see cref="YAPYAP.NetworkPuppetWandProp"/>).</summary>
    public static bool IsWandBranch(YAPYAP.InteractableSpawnItem s)
    {
        return s != null && s.networkPrefab != null && s.networkPrefab.GetComponent<YAPYAP.NetworkPuppetWandProp>() != null;
    }

    /// <summary>A wand spawner that is part of the scene itself, with a scene network id.</summary>
    private static bool IsTreeBranch(YAPYAP.InteractableSpawnItem s)
    {
        // A scene id of 0 means the object was spawned at run time, so only wand spawners placed
        // in the scene count.
        if (!IsWandBranch(s) || !s.gameObject.scene.IsValid()) return false;
        NetworkIdentity id = s.GetComponent<NetworkIdentity>();
        return id != null && id.sceneId != 0;
    }

    private static readonly List<YAPYAP.InteractableSpawnItem> branches = new List<YAPYAP.InteractableSpawnItem>();
    private static readonly List<CustomWand> listed = new List<CustomWand>();
    private static readonly HashSet<string> logged = new HashSet<string>();
    private static string listText;
    private static WandTreeRunner runner;

    public static void Ensure()
    {
        if (runner != null) return;
        runner = new GameObject("MOD_WandTree").AddComponent<WandTreeRunner>();
        UnityEngine.Object.DontDestroyOnLoad(runner.gameObject);
    }

    public static List<YAPYAP.InteractableSpawnItem> Branches()
    {
        // once any branch is gone, forget the list and scan again (at most every two seconds)
        for (int i = 0; i < branches.Count; i++)
        {
            // One destroyed or changed branch throws away the whole list.
            if (branches[i] == null || !IsWandBranch(branches[i])) { branches.Clear(); break; }
        }
        if (branches.Count == 0 && Time.unscaledTime >= nextScan)
        {
            // Unscaled time keeps pauses and time scale from delaying the rescan. Until then an
            // empty list is returned.
            nextScan = Time.unscaledTime + 2f;
            foreach (YAPYAP.InteractableSpawnItem s in UnityEngine.Object.FindObjectsByType<YAPYAP.InteractableSpawnItem>(FindObjectsInactive.Include, FindObjectsSortMode.None))
                if (IsTreeBranch(s)) branches.Add(s);
            // sorted by name, so every machine agrees which branch is which
            branches.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
        }
        return branches;
    }

    /// <summary>The wands named in the setting, read fresh if it was changed while playing.</summary>
    private static List<CustomWand> Listed()
    {
        string now = Cfg.TreeWands.Value ?? string.Empty;
        // Re-parsed only when the setting's text changes.
        if (now != listText)
        {
            listText = now;
            listed.Clear();
            listed.AddRange(WandNames.Parse(now, "BeginnerTree Wands"));
        }
        return listed;
    }

    private static int Round()
    {
        YAPYAP.GameManager gm = YAPYAP.GameManager.Instance;
        // 0 when there's no GameManager.
        return gm != null ? gm.TotalRoundsPlayed : 0;
    }

    /// <summary>
    /// What each of the tree's <paramref name="count"/> branches becomes this round: null leaves a branch as the tree
    /// made it. The first branches, as many as the wind setting asks for, stay so; the rest take the wands named in the
    /// setting, in order. When more wands are named than there are free branches, a pick seeded by the round number
    /// chooses which ones, so every machine comes out the same.
    /// </summary>
    public static CustomWand[] Layout(int count, int round)
    {
        CustomWand[] layout = new CustomWand[count];
        if (count == 0 || !Cfg.TreeEnabled.Value) return layout;

        List<CustomWand> wands = Listed();
        // Example: 5 branches and wind 2 leave 3 free. With 5 wands named, 3 of them are picked.
        int wind = Mathf.Clamp(Cfg.TreeWindBranches.Value, 0, count);
        int free = count - wind;
        List<int> pick = new List<int>();
        for (int i = 0; i < wands.Count; i++) pick.Add(i);
        if (pick.Count > free)
        {
            // The seed depends only on the round, so every machine builds the same order.
            System.Random rnd = new System.Random(round * 7919 + 104729);
            // Fisher–Yates shuffle of the wand indexes, then the first "free" are kept. With no
            // more wands than free branches, the setting's order is used unshuffled.
            for (int i = pick.Count - 1; i > 0; i--)
            {
                int j = rnd.Next(i + 1), t = pick[i]; pick[i] = pick[j]; pick[j] = t;
            }
            pick.RemoveRange(free, pick.Count - free);
        }
        for (int i = 0; i < pick.Count; i++)
        {
            CustomWand w = wands[pick[i]];
            // An unknown, failed or incomplete wand leaves its branch as the tree made it. The
            // slot isn't passed on to the next wand.
            if (w != null && !w.Failed && w.Template != null && w.Identity != null) layout[wind + i] = w;
        }
        return layout;
    }

    /// <summary>The wand a branch is this round, or null.</summary>
    public static CustomWand WandFor(YAPYAP.InteractableSpawnItem s)
    {
        List<YAPYAP.InteractableSpawnItem> all = Branches();
        int i = all.IndexOf(s);
        // Recomputed on each call from the current branch order.
        return i < 0 ? null : Layout(all.Count, Round())[i];
    }

    /// <summary>Shows the wand each branch is this round; on clients only.</summary>
    public static void Refresh()
    {
        if (!Mirror.NetworkClient.active) return;
        List<YAPYAP.InteractableSpawnItem> all = Branches();
        if (all.Count == 0) return;
        CustomWand[] layout = Layout(all.Count, Round());
        for (int i = 0; i < all.Count; i++)
        {
            // One branch failing doesn't stop the others.
            try { WandTreeBranch.Show(all[i], layout[i]); }
            catch (Exception error) { LogOnce("couldn't update " + (all[i] != null ? all[i].name : "a branch") + ": " + error.Message); }
        }
    }

    public static void LogOnce(string message)
    {
        // At most 50 distinct messages are logged, and each only once.
        if (logged.Count >= 50 || !logged.Add(message)) return;
        Plugin.Log.LogWarning("Beginner tree: " + message);
    }
}

/// <summary>Keeps the tree's branches up to date on clients.</summary>
internal sealed class WandTreeRunner : MonoBehaviour
{
    private float next;

    private void Update()
    {
        if (Time.unscaledTime < next) return;
        // Refreshes every half second of unscaled time.
        next = Time.unscaledTime + 0.5f;
        try { WandTree.Refresh(); }
        catch (Exception error) { WandTree.LogOnce("couldn't update the tree: " + error.Message); }
    }
}
