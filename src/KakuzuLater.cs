/*
 * Runs delayed server actions and clears Kakuzu's pending work at round boundaries. Run adds a
 * KakuzuLater object to the static Waiting list, first making sure KakuzuRound has subscribed to
 * the round events. When a round starts or ends, EndAll drops every waiting action and calls
 * EndAll on the four Kakuzu runner types.
 */
using System;
using System.Collections.Generic;
using BepInEx.Logging;
using Mirror;
using UnityEngine;

namespace JujutsuWand
{
    // WHAT: a short-lived server timer that runs one action after a delay.
    // WHY: pending actions, together with Kakuzu's running spells, are dropped whenever a round
    // starts or ends.
    internal class KakuzuLater : MonoBehaviour
    {
        static readonly List<KakuzuLater> Waiting = new List<KakuzuLater>();

        System.Action action;
        float at;

        public static void Run(float delay, System.Action action)
        {
            KakuzuRound.Ensure();
            KakuzuLater l = new GameObject("MOD_KakuzuLater").AddComponent<KakuzuLater>();
            l.action = action;
            // A negative delay counts as zero, so the action fires on the object's first Update.
            l.at = Time.time + Mathf.Max(0f, delay);
            Waiting.Add(l);
        }

        public static void DropAll()
        {
            // Loops over a copy and then clears the list, so OnDestroy's Remove never alters the
            // list being iterated.
            KakuzuLater[] all = Waiting.ToArray();
            for (int i = 0; i < all.Length; i++)
                if (all[i] != null) Destroy(all[i].gameObject);
            Waiting.Clear();
        }

        void Update()
        {
            if (!NetworkServer.active) { Destroy(gameObject); return; }
            if (Time.time < at) return;
            // A throwing action is logged and the object is still destroyed, so each action runs
            // at most once.
            try { action?.Invoke(); }
            catch (Exception ex) { Plugin.Log.LogWarning("Kakuzu Wand: a delayed hit failed: " + ex.Message); }
            Destroy(gameObject);
        }

        void OnDestroy()
        {
            Waiting.Remove(this);
        }
    }

    internal static class KakuzuRound
    {
        static bool hooked;

        public static void Ensure()
        {
            // The flag keeps the handlers subscribed only once, however often Run is called.
            if (hooked) return;
            hooked = true;
            RoundEvents.Started += EndAll;
            RoundEvents.Ended += EndAll;
        }

        static void EndAll()
        {
            // Clients ignore round events; only the server owns these timers and runners.
            if (!NetworkServer.active) return;
            KakuzuLater.DropAll();
            KakuzuSpearRunner.EndAll();
            KakuzuBeastsRunner.EndAll();
            KakuzuThreadsRunner.EndAll();
            KakuzuHeartRunner.EndAll();
        }
    }
}
