/*
 * Runs actions on the host after a delay, from one lazily created object that survives scene
 * loads. The queue is emptied on round start and end, and whenever the host stops.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Mirror;

namespace JujutsuWand
{
    /// A small host-side timer that runs queued actions after a delay.
    internal class HashiramaLater : MonoBehaviour
    {
        private static HashiramaLater instance;
        private static bool listening;
        private readonly List<Job> jobs = new List<Job>();

        /// <summary>
        /// Does nothing on clients or for a null action; a negative delay runs on the next frame.
        /// </summary>
        public static void Run(float delay, string label, Action run)
        {
            if (!NetworkServer.active || run == null) return;
            if (instance == null)
            {
                instance = new GameObject("MOD_HashiramaLater").AddComponent<HashiramaLater>();
                DontDestroyOnLoad(instance.gameObject);
            }
            if (!listening)
            {
                listening = true;
                RoundEvents.Started += Clear;
                RoundEvents.Ended += Clear;
            }
            instance.jobs.Add(new Job { At = Time.time + Mathf.Max(0f, delay), Run = run, Label = label });
        }

        /// A new round must not inherit queued actions from the previous one.
        private static void Clear()
        {
            if (instance != null) instance.jobs.Clear();
        }

        private void Update()
        {
            if (!NetworkServer.active) { jobs.Clear(); return; }
            if (jobs.Count == 0) return;
            float now = Time.time;
            // Walks backwards so removals do not shift unvisited jobs; the bound check covers a
            // job that emptied the list. A failing job is still removed and only logged.
            for (int i = jobs.Count - 1; i >= 0; i--)
            {
                if (i >= jobs.Count || now < jobs[i].At) continue;
                Job job = jobs[i];
                jobs.RemoveAt(i);
                try { job.Run(); }
                catch (Exception ex) { Plugin.Log.LogWarning(job.Label + ": " + ex.Message); }
            }
        }

        /// <summary>
        /// Lets the next Run create a fresh object.
        /// </summary>
        private void OnDestroy() { if (instance == this) instance = null; }

        private class Job
        {
            public float At;
            public Action Run;
            public string Label;
        }
    }
}
