/*
 * Runs the shadow-sink state for pawns, keeping one instance per pawn in the static `Active` map.
 * Calling Begin again refreshes that instance's timer instead of creating a second one. Only the
 * local player gets the speed boost and the screen haze; instances for other pawns just track
 * timing. Update destroys the object when the pawn dies or is gone, the time runs out, or the pawn
 * becomes visible. OnDestroy removes the registry entry, the boost and the overlay. Round start
 * and end destroy every instance.
 */
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;
using UnityEngine.UI;
using YAPYAP;

namespace JujutsuWand
{
    // Sinking into the shadows. For the duration (the mark's remaining seconds)
    // the local caster moves faster and sees a dark-violet screen haze. It ends
    // on timeout, on death, once the pawn is visible again, or when a round
    // starts or ends.
    internal class MegumiSinkFx : MonoBehaviour
    {
        /// <summary>
        /// Names this boost so that SpeedBoost.Remove undoes only this one.
        /// </summary>
        const string BoostKey = "megumiSink";

        static readonly Dictionary<Pawn, MegumiSinkFx> Active = new Dictionary<Pawn, MegumiSinkFx>();
        /// <summary>
        /// Ensures the round events are subscribed only once.
        /// </summary>
        static bool hooked;
        Pawn pawn;
        float started, until;
        GameObject overlay;
        Image dark;
        bool boosted;

        public static void Begin(Pawn pawn, float speed, float remaining)
        {
            if (pawn == null) return;
            if (!hooked)
            {
                hooked = true;
                RoundEvents.Started += EndAll;
                RoundEvents.Ended += EndAll;
            }
            // For example, a remaining time of 0.2 gives 1.5 s and 10 gives 11 s; the speed factor
            // is clamped to 1–5.
            float duration = Mathf.Clamp(remaining, 0.5f, 180f) + 1.0f;
            MegumiSinkFx old;
            // The null check also catches destroyed Unity objects still left in the map.
            if (Active.TryGetValue(pawn, out old) && old != null)
            {
                // Resetting `started` also restarts the 0.6 s visibility grace period and the haze
                // fade-in.
                old.started = Time.time;
                old.until = Time.time + duration;
                // Already running: refresh the timer and the speed boost.
                if (old.boosted) SpeedBoost.Apply(pawn, BoostKey, Mathf.Clamp(speed, 1f, 5f), duration);
                return;
            }
            var go = new GameObject("MOD_MegumiSink");
            var fx = go.AddComponent<MegumiSinkFx>();
            fx.pawn = pawn;
            fx.started = Time.time;
            fx.until = Time.time + duration;
            Active[pawn] = fx;
            // Only the local player's instance sets `boosted`, which OnDestroy relies on to remove
            // the boost.
            if (pawn.isLocalPlayer)
            {
                SpeedBoost.Apply(pawn, BoostKey, Mathf.Clamp(speed, 1f, 5f), duration);
                fx.boosted = true;
                fx.BuildOverlay();
            }
        }

        public static void End(Pawn pawn)
        {
            if (pawn == null) return;
            MegumiSinkFx old;
            if (Active.TryGetValue(pawn, out old) && old != null) Destroy(old.gameObject);
        }

        static void EndAll()
        {
            // Iterates over a copy, since each destroyed effect removes itself from `Active` in
            // OnDestroy.
            foreach (var fx in new List<MegumiSinkFx>(Active.Values))
                if (fx != null) Destroy(fx.gameObject);
        }

        void BuildOverlay()
        {
            overlay = new GameObject("MOD_MegumiSinkView");
            var canvas = overlay.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // Sorts beneath any overlay canvases with a higher sorting order.
            canvas.sortingOrder = -99;
            var d = new GameObject("dark");
            d.transform.SetParent(overlay.transform, false);
            dark = d.AddComponent<Image>();
            dark.raycastTarget = false;
            // Starts fully transparent, and Update fades the alpha in.
            dark.color = new Color(0.03f, 0.00f, 0.08f, 0.0f);
            var rt = dark.rectTransform;
            rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one;
            // Stretches the image over the whole screen.
            rt.offsetMin = rt.offsetMax = Vector2.zero;
        }

        void Update()
        {
            bool gone = false;
            try
            {
                // Ignores visibility for the first 0.6 s. Any exception during the check counts as
                // gone.
                gone = Time.time - started > 0.6f && pawn != null && pawn.PawnMaterial != null && pawn.PawnMaterial.IsVisible;
            }
            catch (System.Exception) { gone = true; }
            if (pawn == null || pawn.IsDead || Time.time >= until || gone) { Destroy(gameObject); return; }
            if (dark != null)
                dark.color = new Color(0.03f, 0.00f, 0.08f,
                    Mathf.Min(0.5f, (Time.time - started) * 2f) * (0.9f + 0.1f * Mathf.Sin(Time.time * 3f)));
        }

        void OnDestroy()
        {
            MegumiSinkFx cur;
            // Removes the entry only if it still points at this instance, so a newer registration
            // is not dropped.
            if (pawn != null && Active.TryGetValue(pawn, out cur) && cur == this) Active.Remove(pawn);
            if (boosted && pawn != null) SpeedBoost.Remove(pawn, BoostKey);
            if (overlay != null) Destroy(overlay);
        }
    }
}
