using System.Collections.Generic;
using Mirror;
using YAPYAP;

namespace JujutsuWand
{
    // Hides player bodies and restores them.
    //
    // A player's body is his PawnMaterial, the material his own pawn renders
    // with (PawnMaterial.SetVisibility). Only the host hides. A polymorphed
    // body is not made visible again, and the start or end of a round
    // restores every body.
    // Hides are keyed: a body is back once no key holds it.
    internal static class PlayerHide
    {
        /// <summary>
        /// Each pawn's set of keys; a pawn with no entry, or an empty set, is visible as far as
        /// this class knows.
        /// </summary>
        private static readonly Dictionary<Pawn, HashSet<string>> Keys = new Dictionary<Pawn, HashSet<string>>();
        // Pawns made invisible here; a body that was already hidden is not
        // shown again.
        private static readonly HashSet<Pawn> WeHid = new HashSet<Pawn>();
        private static bool hooked;

        // Round started or ended: put every body back and start again clean.
        static void ShowAll()
        {
            // Copied first, since Show removes entries from Keys while this walks it.
            foreach (Pawn pawn in new List<Pawn>(Keys.Keys))
            {
                HashSet<string> held;
                // A destroyed pawn still gets its keys released, so only a true null reference is
                // skipped.
                if (object.ReferenceEquals(pawn, null) || !Keys.TryGetValue(pawn, out held)) continue;
                foreach (string key in new List<string>(held)) Show(pawn, key);
            }
            Keys.Clear();
            WeHid.Clear();
        }

        // Hidden under one of its keys. A second key adds nothing more;
        // the body comes back when the last one lets go of it.
        public static void Hide(Pawn pawn, string key)
        {
            if (!NetworkServer.active || pawn == null || pawn.PawnMaterial == null) return;
            // Hooked on the first hide rather than at load, and only once.
            if (!hooked) { hooked = true; RoundEvents.Started += ShowAll; RoundEvents.Ended += ShowAll; }
            HashSet<string> held;
            if (!Keys.TryGetValue(pawn, out held)) { held = new HashSet<string>(); Keys[pawn] = held; }
            // Only the first key touches visibility; later keys just join the set.
            bool first = held.Count == 0;
            held.Add(key);
            if (!first) return;
            try
            {
                // A body already hidden by the game is left out of WeHid, so the last key never
                // makes it visible.
                if (pawn.PawnMaterial.IsVisible)
                {
                    pawn.PawnMaterial.SetVisibility(false);
                    WeHid.Add(pawn);
                }
            }
            catch (System.Exception e) { Plugin.Log.LogWarning("Couldn't hide a player: " + e.Message); }
        }

        // The last key lets go: the body comes back, so long as it was
        // hidden here.
        public static void Show(Pawn pawn, string key)
        {
            HashSet<string> held;
            // Reference check rather than Unity's ==, so keys held by a destroyed pawn can still
            // be released.
            if (object.ReferenceEquals(pawn, null) || !Keys.TryGetValue(pawn, out held)) return;
            held.Remove(key);
            if (held.Count > 0) return;
            Keys.Remove(pawn);
            // The entry is dropped even when the pawn is destroyed or the host stopped, so it
            // can't linger.
            if (!WeHid.Remove(pawn) || pawn == null || !NetworkServer.active) return;
            try
            {
                // A polymorphed pawn keeps its body hidden.
                if (pawn.PawnMaterial != null && !pawn.IsPolymorphed)
                    pawn.PawnMaterial.SetVisibility(true);
            }
            catch (System.Exception) { }
        }

        // True while some key holds this body hidden.
        public static bool IsHidden(Pawn pawn)
        {
            HashSet<string> held;
            // Every key for the pawn was released, or none was set.
            return pawn != null && Keys.TryGetValue(pawn, out held) && held.Count > 0;
        }

    }
}
