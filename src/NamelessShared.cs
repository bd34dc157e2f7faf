/*
 * Static helpers for the Nameless spells. They provide a wrapping cast-id counter, a charge refund
 * for casts that found nothing to do, a hit wrapper that skips dead monsters and floors damage at
 * zero, and a room lookup that yields null instead of throwing.
 */
using System;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Helpers shared by the Nameless spells.
    internal static class NamelessShared
    {
        static int serial;

        public static int NextId()
        {
            // Cycles through 1 to 1000000 and never returns 0. From 0 the first id is 1, and after
            // 1000000 the next is again 1.
            serial = serial % 1000000 + 1;
            return serial;
        }

        // Gives back the charge of a cast that had nothing to do.
        public static void Refund(Spell spell, string what, string why)
        {
            if (spell == null) return;
            int perCast = spell.spellData != null ? spell.spellData.chargePerCast : 1;
            // At least one charge comes back, one when spell data is missing, capped at
            // MaxCharges. With 2 charges, a charge per cast of 0 and a maximum of 3, the result is
            // 3.
            spell.SetCurrentCharges(Mathf.Min(spell.MaxCharges, spell.currentCharges + Mathf.Max(1, perCast)));
            Plugin.Log.LogInfo(what + ": " + why + ", charge returned.");
        }

        public static void Hit(NpcBehaviour npc, int damage, Vector3 dir, float force, NetworkIdentity caster)
        {
            if (npc == null || npc.IsKilled) return;
            npc.CollisionHitThisFrame = false;
            Combat.HitNpc(npc, Mathf.Max(0, damage), dir, force, caster);
        }

        public static DungeonGeneration.RoomData RoomAt(Vector3 p)
        {
            // A missing gameplay instance, a missing generator or any exception gives null, which
            // callers treat as standing in no room.
            try
            {
                DungeonGameplay gameplay = DungeonGameplay.Instance;
                DungeonGeneration.DungeonGenerator generator = gameplay != null ? gameplay.generator : null;
                return generator != null ? generator.GetRoomAtPosition(p) : null;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
