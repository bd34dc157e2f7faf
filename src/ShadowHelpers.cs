using System;
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;
using Random = UnityEngine.Random;

namespace JujutsuWand
{
    internal static class ShadowHelpers
    {
        // All player pawns from the game's roster; a scene scan is used only when the roster
        // yields none.
        public static List<Pawn> Players()
        {
            List<Pawn> players = new List<Pawn>();
            try
            {
                if (GameManager.Instance != null)
                {
                    foreach (Pawn pawn in GameManager.Instance.playersByPlayerId.Values)
                    {
                        if (pawn != null) players.Add(pawn);
                    }
                }
            }
            catch (Exception) { }
            // The scene scan is only a fallback. It skips pawns with PawnAIFollower so that
            // AI-followed pawns are not counted as players.
            if (players.Count == 0)
            {
                foreach (Pawn pawn in UnityEngine.Object.FindObjectsByType<Pawn>(FindObjectsSortMode.None))
                {
                    if (pawn != null && pawn.GetComponent<PawnAIFollower>() == null) players.Add(pawn);
                }
            }
            return players;
        }

        // Where the body actually is: the ragdoll root for a dead pawn, else the pawn itself.
        public static Vector3 BodyOf(Pawn pawn)
        {
            try
            {
                // A dead pawn's transform can stay behind while its ragdoll moves, so the
                // rigidbody is used.
                if (pawn.IsDead && pawn.View != null && pawn.View.PuppetMaster != null && pawn.View.PuppetRootRigidbody != null)
                    return pawn.View.PuppetRootRigidbody.position;
            }
            catch (Exception) { }
            return pawn.transform.position;
        }
    }
}
