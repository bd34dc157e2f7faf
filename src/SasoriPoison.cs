/*
 * Keeps one poison entry per network id on the server and deals its damage in half-second ticks,
 * from a single lazily made object kept across scene loads. OnNpc and OnPlayer check the target
 * and pass to Add, which merges repeat hits into the existing entry. Update deals the damage and
 * drops entries that have ended or whose target is gone. Round start and end wipe every entry.
 * Fractional damage carries over between ticks, so low rates still land.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using FMODUnity;
using HarmonyLib;
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.VFX;
using YAPYAP;
using System.Reflection.Emit;

namespace JujutsuWand
{
    internal class SasoriPoison : MonoBehaviour
    {
        /// <summary>
        /// One poisoned target, with either Npc or Player set. Carry is damage not yet dealt as
        /// whole points, and ShownUntil is the end time last sent to clients.
        /// </summary>
        private class Entry
        {
            public NpcBehaviour Npc;
            public Pawn Player;
            public uint Id;
            public NetworkIdentity Caster;
            public float Until;
            public float Dps;
            public float Carry;
            public float ShownUntil;
            public int Dealt;
        }
        private const float Tick = 0.5f;
        private static SasoriPoison instance;
        /// <summary>
        /// Set once so the round handlers are subscribed only once, even if the object is made
        /// again.
        /// </summary>
        private static bool listening;
        private readonly Dictionary<uint, Entry> entries = new Dictionary<uint, Entry>();
        private readonly List<uint> scratch = new List<uint>();
        private float next;
        private static SasoriPoison Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new GameObject("MOD_SasoriPoison").AddComponent<SasoriPoison>();
                    // Kept across scene loads; round events clear the entries instead.
                    DontDestroyOnLoad(instance.gameObject);
                }
                if (!listening)
                {
                    listening = true;
                    RoundEvents.Started += ClearAll;
                    RoundEvents.Ended += ClearAll;
                }
                return instance;
            }
        }
        public static void OnNpc(SasoriSpellBase spell, NpcBehaviour npc, float seconds, float dps, NetworkIdentity caster)
        {
            if (!NetworkServer.active || npc == null || npc.IsKilled || npc.netIdentity == null || seconds <= 0f || dps <= 0f)
            {
                return;
            }
            // The last argument, 0 here and 1 for players, is the kind passed on to SvPoisoned.
            Add(spell, npc.netId, npc, null, npc.CenterPosition, seconds, dps, caster, 0);
        }
        public static void OnPlayer(SasoriSpellBase spell, Pawn player, float seconds, float dps, NetworkIdentity caster)
        {
            if (!NetworkServer.active || player == null || player.IsDead || player.Hurtbox == null || !Cfg.FriendlyFire.Value || seconds <= 0f || dps <= 0f)
            {
                return;
            }
            Add(spell, player.netId, null, player, player.transform.position + Vector3.up, seconds, dps, caster, 1);
        }
        private static void Add(SasoriSpellBase spell, uint id, NpcBehaviour npc, Pawn player, Vector3 at, float seconds, float dps, NetworkIdentity caster, int kind)
        {
            SasoriPoison holder = Instance;
            float until = Time.time + seconds;
            Entry entry;
            if (!holder.entries.TryGetValue(id, out entry))
            {
                entry = new Entry { Npc = npc, Player = player, Id = id };
                holder.entries[id] = entry;
            }
            // A new hit never shortens or weakens poison: the later end and higher rate win, and
            // the latest caster is credited.
            entry.Until = Mathf.Max(entry.Until, until);
            entry.Dps = Mathf.Max(entry.Dps, dps);
            entry.Caster = caster;
            // Clients are told again only when the end moves more than 0.75 s past what they were
            // last shown; e.g. shown until 10.0, a re-hit to 10.5 sends nothing, while one to 11.0
            // sends.
            if (spell != null && entry.Until > entry.ShownUntil + 0.75f)
            {
                entry.ShownUntil = entry.Until;
                spell.SvPoisoned(id, at, entry.Until - Time.time, kind);
            }
        }
        public static void ClearAll()
        {
            if (instance == null)
            {
                return;
            }
            instance.entries.Clear();
        }
        private void Update()
        {
            // Off the server nothing ticks, and entries are dropped so none remain.
            if (!NetworkServer.active)
            {
                entries.Clear();
                return;
            }
            if (Time.time < next || entries.Count == 0)
            {
                return;
            }
            // Ticks run at most every 0.5 s, and each deals rate times 0.5 however much time
            // actually passed.
            next = Time.time + Tick;
            scratch.Clear();
            foreach (KeyValuePair<uint, Entry> pair in entries)
            {
                Entry entry = pair.Value;
                try
                {
                    bool gone = Time.time >= entry.Until
                        || (entry.Npc == null && entry.Player == null)
                        || (entry.Npc != null && entry.Npc.IsKilled)
                        || (entry.Player != null && (entry.Player.IsDead || entry.Player.Hurtbox == null || !Cfg.FriendlyFire.Value));
                    if (gone)
                    {
                        // Removal waits until after the loop, since the dictionary can't change
                        // while it is enumerated.
                        scratch.Add(pair.Key);
                        continue;
                    }
                    // Whole points are dealt and the fraction kept: at 3 dps each tick adds 1.5,
                    // so the ticks deal 1, then 2 (0.5 + 1.5), and so on.
                    entry.Carry += entry.Dps * Tick;
                    int damage = Mathf.FloorToInt(entry.Carry);
                    if (damage <= 0)
                    {
                        continue;
                    }
                    entry.Carry -= damage;
                    entry.Dealt += damage;
                    if (entry.Npc != null)
                    {
                        SasoriHelpers.Tick(entry.Npc, damage, entry.Caster, false, Vector3.up);
                    }
                    else
                    {
                        Combat.HitPlayer(entry.Player.Hurtbox, damage, 0f, Vector3.up, entry.Caster, false);
                    }
                }
                catch (Exception ex)
                {
                    Plugin.Log.LogWarning("Sasori poison: " + ex.Message);
                    // A failing entry is dropped so it doesn't throw on every tick.
                    scratch.Add(pair.Key);
                }
            }
            foreach (uint id in scratch)
            {
                entries.Remove(id);
            }
        }
        private void OnDestroy()
        {
            // The static reference is cleared only if it still points here, so Instance makes a
            // fresh object next time.
            if (instance == this)
            {
                instance = null;
            }
        }
    }
}
