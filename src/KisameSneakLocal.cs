/*
 * Gives the local player a timed shark sprint. Begin starts a stamina boost for the span and sets
 * up a per-pawn component. Each frame that component adds a speed boost while the pawn sprints and
 * removes it when the sprint stops. Calling Begin again extends the timer and replaces the speed.
 * The component destroys itself when time runs out, on death, on End or when a round starts or
 * ends, and OnDestroy removes both boosts.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    internal class KisameSneakLocal : MonoBehaviour
    {
        /// <summary>
        /// Both boosts are applied and removed under this one key.
        /// </summary>
        private const string BoostKey = "kisameShark";
        private static readonly Dictionary<Pawn, KisameSneakLocal> Active = new Dictionary<Pawn, KisameSneakLocal>();
        private static bool listening;

        private Pawn pawn;
        private float until;
        private float speed;
        private bool boosted;

        public static void Begin(Pawn pawn, float speed, float remaining)
        {
            // Only the local player's own pawn gets a component. For other pawns the call does
            // nothing.
            if (pawn == null || !pawn.isLocalPlayer)
            {
                return;
            }
            if (!listening)
            {
                listening = true;
                RoundEvents.Started += EndAll;
                RoundEvents.Ended += EndAll;
            }
            float span = Mathf.Clamp(remaining, 0.5f, 300f);
            // The stamina boost is applied again on every Begin, including one that only refreshes
            // a running component.
            StaminaBoost.Apply(pawn, span, BoostKey);

            KisameSneakLocal fx;
            if (Active.TryGetValue(pawn, out fx) && fx != null)
            {
                fx.until = Time.time + span;
                // Speed is kept between 1 and 6.
                fx.speed = Mathf.Clamp(speed, 1f, 6f);
                return;
            }
            var host = new GameObject("MOD_KisameSneakLocal");
            fx = host.AddComponent<KisameSneakLocal>();
            fx.pawn = pawn;
            fx.until = Time.time + span;
            fx.speed = Mathf.Clamp(speed, 1f, 6f);
            Active[pawn] = fx;
        }

        public static void End(Pawn pawn)
        {
            KisameSneakLocal fx;
            if (pawn != null && Active.TryGetValue(pawn, out fx) && fx != null)
            {
                Destroy(fx.gameObject);
            }
        }

        private static void EndAll()
        {
            foreach (var key in new List<KisameSneakLocal>(Active.Values))
            {
                if (key != null)
                {
                    Destroy(key.gameObject);
                }
            }
            Active.Clear();
        }

        private void Update()
        {
            if (pawn == null || pawn.IsDead || Time.time >= until)
            {
                Destroy(gameObject);
                return;
            }

            // Only boost while actually sprinting.
            bool sprinting = false;
            try
            {
                // An exception counts as not sprinting, so the speed boost is removed rather than
                // left on.
                sprinting = pawn.Blackboard != null && pawn.Blackboard.IsSprinting;
            }
            catch (System.Exception)
            {
            }

            if (sprinting)
            {
                SpeedBoost.Apply(pawn, BoostKey, speed, 0.4f);
                // This flag makes sure the boost is removed only once, when sprinting stops, and
                // not on every frame spent walking.
                boosted = true;
            }
            else if (boosted)
            {
                SpeedBoost.Remove(pawn, BoostKey);
                boosted = false;
            }
        }

        private void OnDestroy()
        {
            KisameSneakLocal own;
            // Only removes the dictionary entry if it still points at this instance.
            if (pawn != null && Active.TryGetValue(pawn, out own) && own == this)
            {
                Active.Remove(pawn);
            }
            if (boosted && pawn != null)
            {
                SpeedBoost.Remove(pawn, BoostKey);
            }
            if (pawn != null)
            {
                StaminaBoost.Remove(pawn, BoostKey);
            }
        }
    }
}
