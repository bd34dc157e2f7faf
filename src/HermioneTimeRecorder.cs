using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Keeps a short history of every living player's position and health on the server,
    // so the Time-Turner can put anybody back where they were a few seconds ago.
    internal class HermioneTimeRecorder : MonoBehaviour
    {
        /// <summary>
        /// Created once by Ensure and kept across scene loads, so Ensure's early return also stops
        /// the round events being subscribed twice.
        /// </summary>
        private static HermioneTimeRecorder instance;

        private readonly Dictionary<Pawn, List<Sample>> history =
            new Dictionary<Pawn, List<Sample>>();

        private readonly List<Pawn> gone = new List<Pawn>();
        private float next;

        public static void Ensure()
        {
            if (instance != null) return;
            instance = new GameObject("MOD_HermioneTimeRecorder").AddComponent<HermioneTimeRecorder>();
            DontDestroyOnLoad(instance.gameObject);

            // Samples from a round that's over would put people somewhere they never
            // were on the new map, so drop them whenever a round starts or ends.
            RoundEvents.Started += Forget;
            RoundEvents.Ended += Forget;
        }

        private static void Forget()
        {
            if (instance != null) instance.history.Clear();
        }

        // Where someone was `back` seconds ago.  The oldest thing we have for them is
        // used while our window is still warming up, so spells aren't dead the first few
        // seconds.
        public static bool Then(Pawn pawn, float back, out Vector3 pos, out int health)
        {
            pos = Vector3.zero;
            health = 0;
            List<Sample> list;
            if (instance == null || pawn == null
                || !instance.history.TryGetValue(pawn, out list) || list.Count == 0)
                return false;

            // Samples are appended in time order, so walking back from the newest finds the latest
            // one taken at or before this moment.
            float at = Time.time - back;
            for (int i = list.Count - 1; i >= 0; i--)
            {
                if (list[i].Time <= at)
                {
                    pos = list[i].Pos;
                    health = list[i].Health;
                    return true;
                }
            }

            // While the oldest sample is under a second old, there is no history to fall back on;
            // after that the oldest one stands in for anything earlier.
            if (Time.time - list[0].Time < 1f) return false; // too new, nothing says where they were
            pos = list[0].Pos;
            health = list[0].Health;
            return true;
        }

        private void Update()
        {
            // History is only gathered where the server runs; anywhere else it is emptied so stale
            // samples are never answered.
            if (!NetworkServer.active)
            {
                if (history.Count > 0) history.Clear();
                return;
            }
            if (Time.time < next) return;
            // One sample per player every 0.2s.
            next = Time.time + 0.2f;

            // Keep the rewind length plus five seconds of margin; a 10s setting keeps 15s, about
            // 75 samples per player.
            float keep = Mathf.Clamp(Cfg.HermioneTimeTurnerSeconds.Value, 1f, 25f) + 5f;
            try
            {
                foreach (var pawn in ShadowHelpers.Players())
                {
                    // Dead players get no new samples.
                    if (pawn == null || pawn.IsDead || pawn.Hurtbox == null) continue;
                    List<Sample> list;
                    if (!history.TryGetValue(pawn, out list))
                    {
                        list = new List<Sample>();
                        history[pawn] = list;
                    }
                    list.Add(new Sample
                    {
                        Time = Time.time,
                        Pos = pawn.transform.position,
                        Health = pawn.Hurtbox.Health,
                    });
                    while (list.Count > 0 && Time.time - list[0].Time > keep) list.RemoveAt(0);
                }

                // drop players who left
                gone.Clear();
                // Destroyed Unity objects compare equal to null here. They are collected first and
                // removed afterwards, because removing while walking the keys would throw.
                foreach (var key in history.Keys) if (key == null) gone.Add(key);
                foreach (var key in gone) history.Remove(key);
            }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("Time-Turner recorder: " + e.Message);
            }
        }

        private struct Sample
        {
            public float Time;
            public Vector3 Pos;
            public int Health;
        }
    }
}
