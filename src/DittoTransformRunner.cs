/*
 * Tracks one live disguise per pawn on the server. Begin creates the runner, records it in the
 * static Active map, hides the pawn and hooks round events. Update ends the disguise when the
 * server stops, the pawn dies or time runs out, and End ends it early. OnDestroy is the one
 * teardown path: it unregisters the runner, shows the pawn again and calls the spell's SvEnd so
 * every client reverts.
 */
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Server-side runner: hides the pawn, expires on the timer, on the pawn's death or on a
    // round starting or ending, then shows the pawn again and tells every client to revert.
    internal class DittoTransformRunner : MonoBehaviour
    {
        private static readonly Dictionary<Pawn, DittoTransformRunner> Active =
            new Dictionary<Pawn, DittoTransformRunner>();

        private DittoTransformSpell spell;
        private Pawn pawn;
        /// <summary>
        /// The netId is cached at Begin so SvEnd can still name the pawn when the Pawn reference is
        /// gone at teardown.
        /// </summary>
        private uint pawnId;
        private float until;

        public static DittoTransformRunner For(Pawn pawn)
        {
            return pawn != null && Active.TryGetValue(pawn, out DittoTransformRunner r) && r != null ? r : null;
        }

        public static void Begin(DittoTransformSpell spell, Pawn pawn, float seconds)
        {
            DittoTransformRunner runner = new GameObject("MOD_DittoTransformRunner")
                .AddComponent<DittoTransformRunner>();
            runner.spell = spell;
            runner.pawn = pawn;
            runner.pawnId = pawn.netId;
            runner.until = Time.time + seconds;
            // A second Begin for the same pawn replaces the map entry, and the older runner then
            // leaves the entry alone when it is destroyed.
            Active[pawn] = runner;
            // reverted by the Show in OnDestroy
            PlayerHide.Hide(pawn, "DittoTransform");
            RoundEvents.Started += runner.End;
            RoundEvents.Ended += runner.End;
        }

        public void End()
        {
            if (this != null)
            {
                Destroy(gameObject);
            }
        }

        private void Update()
        {
            if (!NetworkServer.active || pawn == null || pawn.IsDead || Time.time >= until)
            {
                Destroy(gameObject);
            }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= End;
            RoundEvents.Ended -= End;
            // Removes the entry only while it is still this runner.
            if (pawn != null && Active.TryGetValue(pawn, out DittoTransformRunner r) && r == this)
            {
                Active.Remove(pawn);
            }
            if (pawn != null)
            {
                PlayerHide.Show(pawn, "DittoTransform");
            }
            try
            {
                // SvEnd sends an RPC, so it is called only while the server is active; exceptions
                // are swallowed.
                if (spell != null && NetworkServer.active)
                {
                    spell.SvEnd(pawnId);
                }
            }
            catch (Exception) { }
        }
    }
}
