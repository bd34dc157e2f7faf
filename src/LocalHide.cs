/*
 * Sets up timed, keyed hiding for the local player's pawn through one persistent component. Add
 * and Remove edit the key map and then call Apply, and Update drops keys whose time has passed.
 * Apply raises the pawn's counter while any key is left and the pawn lives, and lowers it
 * otherwise. The raised flag keeps this object's share of the counter at one, so counts from other
 * sources are never touched.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Hides the local player from monsters, on his own client.
    //
    // Raises the pawn's Blackboard.IsHidingLocks counter while any key is
    // held, and lowers it again once the last key expires or is removed,
    // the pawn dies, or a round starts or ends.
    internal class LocalHide : MonoBehaviour
    {
        /// <summary>
        /// Made lazily by Instance and kept across scene loads.
        /// </summary>
        static LocalHide instance;

        public static void Add(Pawn p, string key, float seconds)
        {
            if (p == null || !p.isLocalPlayer || string.IsNullOrEmpty(key)) return;
            LocalHide h = Instance;
            // For a different pawn, the old pawn's count is lowered before its keys are cleared,
            // so it is not left hidden.
            if (h.pawn != p) { h.Lower(); h.keys.Clear(); h.pawn = p; }
            // The end is at least half a second away: a call with seconds 0 ends at Time.time +
            // 0.5. Adding a key that is already there replaces its end time, which can shorten it.
            h.keys[key] = Time.time + Mathf.Max(0.5f, seconds);
            h.Apply();
        }

        public static void Remove(Pawn p, string key)
        {
            if (instance == null || p == null || instance.pawn != p) return;
            instance.keys.Remove(key);
            instance.Apply();
        }

        static LocalHide Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new GameObject("MOD_LocalHide").AddComponent<LocalHide>();
                    DontDestroyOnLoad(instance.gameObject);
                    RoundEvents.Started += ClearAll;
                    RoundEvents.Ended += ClearAll;
                }
                return instance;
            }
        }

        static void ClearAll()
        {
            if (instance == null) return;
            instance.keys.Clear();
            instance.Apply();
        }

        readonly Dictionary<string, float> keys = new Dictionary<string, float>();
        Pawn pawn;
        /// <summary>
        /// True while this object holds one count on the pawn's IsHidingLocks.
        /// </summary>
        bool raised;

        void Update()
        {
            if (keys.Count == 0) return;
            float now = Time.time;
            List<string> done = null;
            foreach (KeyValuePair<string, float> k in keys)
                if (now >= k.Value)
                    (done = done ?? new List<string>()).Add(k.Key);
            // Expired keys are gathered first because a dictionary can't be changed while it is
            // being enumerated.
            if (done != null) { foreach (string k in done) keys.Remove(k); Apply(); }
            if (pawn == null || pawn.IsDead) { keys.Clear(); Apply(); }
        }

        void Apply()
        {
            if (keys.Count > 0 && pawn != null && !pawn.IsDead) Raise();
            else Lower();
        }

        void Raise()
        {
            if (raised || pawn == null || pawn.Blackboard == null) return;
            try { pawn.Blackboard.IsHidingLocks++; raised = true; }
            catch (System.Exception e) { Plugin.Log.LogWarning("Couldn't hide you from monsters: " + e.Message); }
        }

        void Lower()
        {
            if (!raised) return;
            raised = false;
            try
            {
                if (pawn != null && pawn.Blackboard != null)
                    pawn.Blackboard.IsHidingLocks = Mathf.Max(0, pawn.Blackboard.IsHidingLocks - 1);
            }
            catch (System.Exception) { }
        }
    }
}
