using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Infinite stamina for a while. Holds are kept under keys: the stamina is
    // infinite while any is held, and goes back to normal only once the last
    // one has ended or been removed.
    internal class StaminaBoost : MonoBehaviour
    {
        readonly Dictionary<string, float> holds = new Dictionary<string, float>();
        ControllerStaminaComponent stamina;
        bool on;

        // The keyless hold: applying it again never shortens it.
        public static void Apply(Pawn pawn, float duration) { Apply(pawn, duration, ""); }

        // A keyed hold: applying the same key again sets its end time anew,
        // and different keys hold together.
        public static void Apply(Pawn pawn, float duration, string key)
        {
            if (pawn == null) return;
            if (key == null) key = "";
            float until = Time.time + Mathf.Max(0f, duration);
            // One component per pawn holds every key.
            StaminaBoost boost = pawn.GetComponent<StaminaBoost>() ?? pawn.gameObject.AddComponent<StaminaBoost>();
            float held;
            // Only the keyless hold keeps the later end time; a keyed one is simply replaced.
            if (key.Length == 0 && boost.holds.TryGetValue(key, out held)) until = Mathf.Max(held, until);
            boost.holds[key] = until;
            if (!boost.on)
            {
                boost.stamina = pawn.ControllerStateMachine != null && pawn.ControllerStateMachine.MoveJumpState != null
                    ? pawn.ControllerStateMachine.MoveJumpState.StaminaComponent : null;
                // Without a stamina component no hold is kept, and infinite stamina is never
                // turned on.
                if (boost.stamina == null) { Plugin.Log.LogWarning("Couldn't find your stamina to make it infinite."); boost.holds.Clear(); return; }
                boost.Set(true);
            }
            // Enabled again in case Update turned it off when the last hold ran out.
            boost.enabled = true;
        }

        // Lets one hold go under its key; the stamina goes back to normal
        // only once the last one has gone.
        public static void Remove(Pawn pawn, string key)
        {
            StaminaBoost boost = pawn != null ? pawn.GetComponent<StaminaBoost>() : null;
            if (boost != null && key != null)
            {
                boost.holds.Remove(key);
                if (boost.holds.Count == 0) boost.Set(false);
            }
        }

        void Set(bool value)
        {
            // Calls the game only when the state changes, so repeated holds toggle it once.
            if (on == value) return;
            on = value;
            try { if (stamina != null) stamina.SetInfiniteStamina(value); } catch (System.Exception) { }
        }

        void Update()
        {
            if (holds.Count > 0)
            {
                float now = Time.time;
                List<string> spent = null;
                foreach (KeyValuePair<string, float> hold in holds)
                    if (now >= hold.Value)
                        (spent = spent ?? new List<string>()).Add(hold.Key);
                if (spent != null) foreach (string key in spent) holds.Remove(key);
            }
            // Disabled once idle, so Update stops running until the next Apply.
            if (holds.Count == 0) { Set(false); enabled = false; }
        }

        /// <summary>
        /// Stamina goes back to normal if the component or pawn is destroyed while a hold is on.
        /// </summary>
        void OnDestroy() { Set(false); }
    }
}
