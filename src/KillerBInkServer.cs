/*
 * A single server-side component tracks inked NPCs in a dictionary and keeps reapplying their
 * blind and slow. Ink creates the component on first use, merges repeat inks and blinds the NPC at
 * once. Update releases finished entries and refreshes the ranges, LateUpdate caps agent speed,
 * and Release restores both. The lastCap and repairUntil maps let a throttled Repair pass undo a
 * cap still left on an agent after release. The component destroys itself as soon as the server is
 * no longer active.
 */
using System;
using System.Collections.Generic;
using BepInEx.Logging;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // ============================================================
    //  Octopus Ink: a cone spray that BLINDS every enemy inside for a few seconds: they stop
    //  hunting (search and lose ranges collapsed to ~0) and move sluggishly.
    // ============================================================

    /// <summary>
    /// Server-side tracker of inked NPCs. While an NPC is inked its search and lose ranges are held
    /// collapsed (re-applied every 0.4 s) and its nav agent speed is capped to a fraction of its run
    /// speed every frame. On release the default ranges and the agent speed come back; for 12 s after
    /// a release a repair pass puts back the speed if the cap is still sitting on the agent.
    /// </summary>
    internal class KillerBInkServer : MonoBehaviour
    {
        /// <summary>
        /// Override ranges used while blinded. The checks below use small tolerances around these
        /// values: re-apply only if something raised the ranges again, and reset on release only if
        /// the ranges still sit at this value.
        /// </summary>
        private const float BlindSearch = 0.051f;
        private const float BlindLose   = 0.11f;

        /// <summary>
        /// Until is the Time.time when the ink ends, Factor the fraction of run speed allowed, and
        /// NextBlind the time of the next range refresh.
        /// </summary>
        private class Entry
        {
            public NpcBehaviour Npc;
            public float Until;
            public float Factor;
            public float NextBlind;
        }

        private static KillerBInkServer instance;
        private readonly Dictionary<NpcBehaviour, Entry> inked = new Dictionary<NpcBehaviour, Entry>();
        /// <summary>
        /// Reused list of keys to remove, so no dictionary is changed while it is being enumerated;
        /// ReleaseAll, Update and Repair all use it in turn.
        /// </summary>
        private readonly List<NpcBehaviour> scratch = new List<NpcBehaviour>();

        // ----- speed cap bookkeeping (server) -----
        private readonly Dictionary<NpcBehaviour, float> lastCap = new Dictionary<NpcBehaviour, float>();
        /// <summary>
        /// Per NPC, the Time.time until which Repair keeps checking the agent after a release.
        /// </summary>
        private readonly Dictionary<NpcBehaviour, float> repairUntil = new Dictionary<NpcBehaviour, float>();
        private float nextRepair;

        public static void Ink(NpcBehaviour npc, float seconds, float factor)
        {
            // Calls are ignored on clients and for null or killed NPCs.
            if (!NetworkServer.active || npc == null || npc.IsKilled) return;
            KillerBRounds.Hook();
            if (instance == null)
            {
                instance = new GameObject("MOD_KillerBInkServer").AddComponent<KillerBInkServer>();
                // The component survives scene loads; instance is cleared in OnDestroy, so the
                // next Ink after a shutdown creates a fresh one.
                DontDestroyOnLoad(instance.gameObject);
            }
            Entry e;
            if (instance.inked.TryGetValue(npc, out e))
            {
                // A repeat ink never shortens or weakens the effect. With 2 s left, a new 5 s ink
                // gives 5 s, and slow factors 0.5 then 0.3 keep 0.3, the lower cap.
                e.Until = Mathf.Max(e.Until, Time.time + seconds);
                e.Factor = Mathf.Min(e.Factor, factor);
            }
            else
            {
                e = new Entry { Npc = npc, Until = Time.time + seconds, Factor = factor };
                instance.inked[npc] = e;
            }
            // Each direct ink also clears the current target, while the periodic refresh from
            // Update passes false and only holds the ranges down.
            Blind(e, true);
        }

        public static void ReleaseAll()
        {
            if (instance == null) return;
            instance.scratch.Clear();
            instance.scratch.AddRange(instance.inked.Keys);
            foreach (NpcBehaviour npc in instance.scratch)
                instance.Release(npc);
        }

        private static void Blind(Entry e, bool dropTarget)
        {
            // The next refresh is scheduled even if targeting is null or the calls below throw.
            e.NextBlind = Time.time + 0.4f;
            try
            {
                NpcTargeting t = e.Npc.targeting;
                if (t == null) return;
                // The override is only applied when a range is above its blind value plus
                // tolerance, so repeated refreshes do nothing while the ranges stay collapsed.
                if (t._searchRange > BlindSearch + 0.001f || t.TargetLoseRange > BlindLose + 0.001f)
                {
                    t.SetOverrideRanges(BlindSearch, BlindLose);
                }
                if (dropTarget && t.Target != null) t.SetTarget(null);
            }
            catch (Exception) { }
        }

        private void Update()
        {
            // Off the server the state is cleared and the object destroyed; OnDestroy then clears
            // instance.
            if (!NetworkServer.active)
            {
                inked.Clear();
                Destroy(gameObject);
                return;
            }
            scratch.Clear();
            foreach (KeyValuePair<NpcBehaviour, Entry> kv in inked)
            {
                Entry e = kv.Value;
                // An entry ends when the NPC object is gone, killed or past Until. Ended entries
                // are collected first and released after the loop, because Release removes them
                // from inked.
                if (e.Npc == null || e.Npc.IsKilled || Time.time >= e.Until)
                {
                    scratch.Add(kv.Key);
                }
                else if (Time.time >= e.NextBlind)
                {
                    Blind(e, false);
                }
            }
            foreach (NpcBehaviour npc in scratch)
                Release(npc);
            // Repair runs at most once every 0.25 s, and only while some NPC is under watch.
            if (repairUntil.Count > 0 && Time.time >= nextRepair)
            {
                nextRepair = Time.time + 0.25f;
                Repair();
            }
        }

        /// Puts the normal speed back on released NPCs whose agent still carries the ink cap.
        private void Repair()
        {
            scratch.Clear();
            foreach (KeyValuePair<NpcBehaviour, float> kv in repairUntil)
            {
                NpcBehaviour npc = kv.Key;
                // The watch is dropped when the NPC is gone or killed, its 12 s window is over, or
                // it was inked again, since LateUpdate is capping it anew.
                if (npc == null || npc.IsKilled || Time.time >= kv.Value || inked.ContainsKey(npc))
                {
                    scratch.Add(npc);
                    continue;
                }
                try
                {
                    float cap;
                    // The speed is restored only if the agent is slower than npc.Speed and still
                    // matches the last cap within 0.002, so a speed set by other code is left
                    // alone. For example, with Speed 4 and cap 1.2, an agent at 1.2 goes back to
                    // 4, but an agent at 2 is untouched.
                    if (npc.Agent != null && npc.Speed > npc.Agent.speed + 0.01f &&
                        lastCap.TryGetValue(npc, out cap) && Mathf.Abs(npc.Agent.speed - cap) < 0.002f)
                    {
                        npc.Agent.speed = npc.Speed;
                    }
                }
                catch (Exception)
                {
                    scratch.Add(npc);
                }
            }
            foreach (NpcBehaviour npc in scratch)
            {
                repairUntil.Remove(npc);
                // lastCap is kept for NPCs that are inked again, because their next Release checks
                // it to start a new repair window.
                if (npc == null || !inked.ContainsKey(npc))
                    lastCap.Remove(npc);
            }
        }

        private void LateUpdate()
        {
            // LateUpdate runs after every Update in the frame, so a speed written during Update is
            // capped again before the frame ends.
            foreach (Entry e in inked.Values)
            {
                NpcBehaviour npc = e.Npc;
                if (npc == null || npc.IsKilled || npc.Agent == null) continue;
                try
                {
                    // The run speed is the largest of the three values, and the cap is Factor
                    // times that, at least 0.15. For example, run 5 with Factor 0.3 gives 1.5, and
                    // Factor 0.01 gives 0.15.
                    float run = Mathf.Max(npc.BaseRunSpeed, npc.BaseWalkSpeed, npc._currentRunSpeed);
                    float cap = Mathf.Max(0.15f, run * e.Factor);
                    // The cap only ever lowers the speed; lastCap records the value written so
                    // Repair can recognise it later.
                    if (npc.Agent.speed > cap + 0.01f)
                    {
                        npc.Agent.speed = cap;
                        lastCap[npc] = cap;
                    }
                }
                catch (Exception) { }
            }
        }

        private void Release(NpcBehaviour npc)
        {
            // The entry is removed first, so the NPC counts as released even if restoring the
            // ranges or speed throws.
            inked.Remove(npc);
            if (npc == null) return;
            try
            {
                NpcTargeting t = npc.targeting;
                // Default ranges come back only while the search range still sits at the blind
                // value, so any other override is left in place.
                if (t != null && Mathf.Abs(t._searchRange - BlindSearch) < 0.0005f)
                    t.SetDefaultRanges();
            }
            catch (Exception) { }
            try
            {
                if (npc.Agent != null && !npc.IsKilled)
                    npc.Agent.speed = npc.Speed;
            }
            catch (Exception) { }
            // Only NPCs whose agent was actually capped get a 12 s repair window.
            if (lastCap.ContainsKey(npc))
                repairUntil[npc] = Time.time + 12f;
        }

        private void OnDestroy()
        {
            if (instance == this) instance = null;
        }
    }
}
