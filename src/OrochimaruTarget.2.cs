using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Where a linked fight bolt should go: the victim's CURRENT centre, never a snapshot.
    // An NPC gives its own centre position and a pawn its chest. Mannequins/living statues
    // are props whose pivot is not their visual centre, so where the prop has no NPC
    // behaviour the cast-time visual-to-centre gap is reapplied.
    internal static class OrochimaruTarget
    {
        // Resolve the victim's transform by net id; null when they no longer exist on the client.
        public static Transform Find(uint id)
        {
            // Net id 0 is never a spawned object in Mirror.
            if (id == 0u) return null;
            NetworkIdentity ni;
            if (!NetworkClient.spawned.TryGetValue(id, out ni) || ni == null) return null;
            return ni.transform;
        }

        // The point a hit bolt should travel to, following the victim every frame.
        public static Vector3 Center(Transform t, Vector3 fallback,
            ref Vector3 offset, ref bool haveOffset)
        {
            // With the victim gone, the bolt goes to the caller's fallback point.
            if (t == null) return fallback;
            // An NPC knows its own centre.
            var npc = t.GetComponent<NpcBehaviour>();
            if (npc != null) return npc.CenterPosition;
            // A pawn: aim at the chest.
            var pawn = t.GetComponent<Pawn>();
            if (pawn != null) return Bones.Position(pawn, HumanBodyBones.Chest);
            // Props only: restore the victim's cast-time visual-to-centre gap (once).
            if (!haveOffset)
            {
                // Measured on first use only and kept in the caller's variables, so later calls
                // reuse that gap even as the prop moves.
                offset = Transmute.BoundsOf(t.gameObject).center - t.position;
                haveOffset = true;
            }
            return t.position + offset;
        }
    }
}
