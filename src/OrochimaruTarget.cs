using UnityEngine;
using YAPYAP;
using Mirror;

namespace JujutsuWand
{
    /// <summary>Orochimaru: finds a targeted entity by its network id and the point to hold it at.</summary>
    internal static class OrochimaruTarget
    {
        /// <summary>The transform for a watched entity by NetworkIdentity netId, or null if it is
        /// not known on this client right now.</summary>
        public static Transform Find(uint id)
        {
            // An id of 0 is treated as no target.
            if (id == 0) return null;
            if (NetworkClient.spawned.TryGetValue(id, out var identity) && identity != null)
                return identity.transform;
            return null;
        }

        /// <summary>Best point to apply the lift/grab at: NPCs define CenterPosition; pawns use the
        /// chest bone; anything else uses its bounds centre, measured once.</summary>
        public static Vector3 Center(Transform t, Vector3 fallback, ref Vector3 offset, ref bool haveOffset)
        {
            if (t == null) return fallback;
            var npc = t.GetComponent<NpcBehaviour>();
            // The NPC check comes before the pawn check, so an object with both components uses
            // CenterPosition.
            if (npc != null) return npc.CenterPosition;
            var pawn = t.GetComponent<Pawn>();
            if (pawn != null) return Bones.Position(pawn, HumanBodyBones.Chest);
            // The offset is measured once into caller-owned state and reused. It is in world axes
            // as measured then, so later turning of the object is not reflected.
            if (!haveOffset)
            {
                offset = Transmute.BoundsOf(t.gameObject).center - t.position;
                haveOffset = true;
            }
            return t.position + offset;
        }
    }
}
