using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Shrinks one PLAYER into a crow while the power lasts.
    //
    // The player's size goes through PawnScaleFx for the length of the power plus a margin,
    // and is put back when the crow ends, the round starts or the round ends.
    static class ItachiCrow
    {
        /// <summary>
        /// Set once so the round hooks are added a single time, however many crows begin.
        /// </summary>
        static bool hooked;
        static readonly HashSet<Pawn> Crows = new HashSet<Pawn>();

        public static void Begin(Pawn pawn, float duration, float speed, float climb, float size)
        {
            if (pawn == null) return;
            if (!hooked)
            {
                hooked = true;
                RoundEvents.Started += EndAll;
                RoundEvents.Ended += EndAll;
            }
            // Added before the shrink is tried, so a failed shrink still leaves the pawn where the
            // round hooks will restore it.
            Crows.Add(pawn);
            try
            {
                // The scale effect lasts past the crow by 0.35s plus a 2s margin; with a 10s crow
                // it runs 12.35s.
                PawnScaleFx.Apply(pawn, size, 0.35f + duration + 2f);
            }
            catch (System.Exception e)
            {
                Plugin.Log.LogWarning("Crow Clone: couldn't shrink the player: " + e.Message);
            }
            // The mount never lasts under one second, even for a zero or negative duration.
            MountFx.Begin<ItachiCrowFx>(pawn, Mathf.Max(1f, duration), speed, climb, true);
        }

        public static void End(Pawn pawn)
        {
            if (pawn == null) return;
            try
            {
                var fx = MountFx.For(pawn) as ItachiCrowFx;
                if (fx != null) fx.End();
            }
            catch (System.Exception) { }
            // Runs even when the mount lookup throws, so the size is always given back.
            Forget(pawn);
        }

        // Drops the pawn from the crows and gives it back its own size.
        internal static void Forget(Pawn pawn)
        {
            // Only a pawn still in the set is restored, so a second End for the same pawn does
            // nothing.
            if (pawn == null || !Crows.Remove(pawn)) return;
            try
            {
                PawnScaleFx.End(pawn);
            }
            catch (System.Exception) { }
        }

        static void EndAll()
        {
            // Iterates a copy, since End removes each pawn from the set during the loop.
            foreach (Pawn pawn in new List<Pawn>(Crows))
                End(pawn);
            Crows.Clear();
        }
    }
}
