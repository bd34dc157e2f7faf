/*
 * Shared helpers for the Hidan spells: resolving netids carried in effect floats back into
 * objects, and returning a spent charge when a cast finds nothing to act on.
 */
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    internal static class HidanUtil
    {
        // Netid carried through an effect's floats. The client's registry first, then
        // the server's, which also holds what a client can't see.
        public static Pawn PawnById(uint netId)
        {
            // Zero never resolves; an identity without a Pawn also yields null.
            if (netId == 0) return null;
            NetworkIdentity id;
            if (NetworkClient.spawned.TryGetValue(netId, out id) && id != null) return id.GetComponent<Pawn>();
            if (NetworkServer.active && NetworkServer.spawned.TryGetValue(netId, out id) && id != null) return id.GetComponent<Pawn>();
            return null;
        }

        public static NetworkIdentity IdentityById(uint netId)
        {
            if (netId == 0) return null;
            NetworkIdentity id;
            if (NetworkClient.spawned.TryGetValue(netId, out id) && id != null) return id;
            if (NetworkServer.active && NetworkServer.spawned.TryGetValue(netId, out id) && id != null) return id;
            return null;
        }

        public static uint Id(float packed)
        {
            // Rounds the float back to a netid; zero or negative floats give 0, which the lookups
            // treat as no object.
            return packed > 0f ? (uint)Mathf.RoundToInt(packed) : 0;
        }

        public static void GiveBack(Spell spell, string what, string why)
        {
            try
            {
                // Adds back the charge per cast, at least 1, capped at MaxCharges: 2 of 3 with 1
                // per cast becomes 3, and 3 of 3 stays 3; errors are swallowed so the log line
                // still prints.
                spell.SetCurrentCharges(Mathf.Min(spell.MaxCharges,
                    spell.currentCharges + Mathf.Max(1, spell.spellData != null ? spell.spellData.chargePerCast : 1)));
            }
            catch (System.Exception) { }
            Plugin.Log.LogInfo(what + ": " + why + ", charge returned.");
        }
    }
}
