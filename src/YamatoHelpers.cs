using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Helpers shared by the Wood Style spells.
    internal static class YamatoHelpers
    {
        /// <summary>
        /// The client's spawned table is checked first, then the server's. The result is null when
        /// neither holds the id.
        /// </summary>
        public static NpcBehaviour NpcById(uint netId)
        {
            NetworkIdentity ident;
            if (NetworkClient.spawned.TryGetValue(netId, out ident) && ident != null)
            {
                return ident.GetComponent<NpcBehaviour>();
            }
            if (NetworkServer.active && NetworkServer.spawned.TryGetValue(netId, out ident) && ident != null)
            {
                return ident.GetComponent<NpcBehaviour>();
            }
            return null;
        }

        // The ground under a monster, if it is close to the monster's own
        // position; otherwise the position itself.
        public static Vector3 Feet(NpcBehaviour npc)
        {
            Vector3 p = npc.transform.position;
            // The probe starts 0.6 m above the monster and reaches 3 m down. Ground more than 1.5
            // m off the monster's height is ignored.
            Vector3 ground = Combat.GroundBelow(p + Vector3.up * 0.6f, npc.transform, 3f);
            return Mathf.Abs(ground.y - p.y) < 1.5f ? ground : p;
        }

        // The object's bounds, clamped to a sensible box.
        public static Vector3 Size(GameObject go)
        {
            Bounds b = Transmute.BoundsOf(go);
            return new Vector3(
                Mathf.Clamp(b.size.x, 0.4f, 6f),
                Mathf.Clamp(b.size.y, 0.5f, 7f),
                Mathf.Clamp(b.size.z, 0.4f, 6f));
        }

        // Returns the charge spent on a cast that found nothing to act on.
        public static void GiveBack(Spell spell, string name, string why)
        {
            if (spell == null)
            {
                return;
            }
            // Refunds chargePerCast, at least 1, and never above MaxCharges.
            spell.SetCurrentCharges(Mathf.Min(
                spell.MaxCharges,
                spell.CurrentCharges + Mathf.Max(1, spell.SpellData != null ? spell.SpellData.chargePerCast : 1)));
            Plugin.Log.LogInfo(name + ": " + why + ", charge returned.");
        }
    }
}
