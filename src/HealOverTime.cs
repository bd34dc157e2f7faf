// Moved unchanged from BleachNandoModules.cs (out of the build: its other classes are built from BleachBrookSpells.cs).
using System;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Heals one pawn a little at a time for a few seconds, server-side. Health only — stamina isn't touched.
    /// </summary>
    internal class HealOverTime : MonoBehaviour
    {
        private Pawn pawn;
        private int perTick;
        private int ticksLeft;
        private int healed;
        private float next;

        public void Init(Pawn pawn, int perSecond, float duration)
        {
            this.pawn = pawn;
            perTick = perSecond;
            // One tick per whole second of duration, rounded, with at least one. For example 4.6 s
            // gives 5 ticks.
            ticksLeft = Mathf.Max(1, Mathf.RoundToInt(duration));
            // The first tick comes 0.5 s after the cast and later ticks follow every 1 s.
            next = Time.time + 0.5f;
        }

        private void Update()
        {
            if (!NetworkServer.active || pawn == null || pawn.IsDead || pawn.Hurtbox == null)
            {
                Destroy(gameObject);
                return;
            }

            if (Time.time < next)
            {
                return;
            }

            // Adding to the scheduled time instead of Time.time keeps ticks on a fixed cadence.
            // After a long frame, the missed ticks fire on the frames that follow.
            next += 1f;
            int before = pawn.Hurtbox.Health;
            pawn.Hurtbox.SvApplyHeal(perTick);
            // Counts only the health actually gained, so healing past the cap does not inflate the
            // total.
            healed += pawn.Hurtbox.Health - before;

            if (--ticksLeft <= 0)
            {
                Plugin.Log.LogInfo($"Crackhead Healing restored {healed} health.");
                Destroy(gameObject);
            }
        }
    }
}
