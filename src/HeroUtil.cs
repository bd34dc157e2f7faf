using System;
using System.Collections.Generic;
using FMODUnity;
using HarmonyLib;
using Mirror;
using UnityEngine;
using UnityEngine.Rendering;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>Shared helpers for the second wave of wands.</summary>
    internal static class HeroUtil
    {
        /// <summary>The pawn behind a spell's caster identity, or null if it can't be found.</summary>
        public static Pawn Caster(Spell s)
        {
            // The negated != checks use Unity's overloaded equality, so a destroyed spell or
            // identity also returns null here.
            if (!(s != null) || !(s.NetworkcasterIdentity != null)) return null;
            return s.NetworkcasterIdentity.GetComponent<Pawn>();
        }

        /// <summary>A usable caster identity, or null if it's gone.</summary>
        public static NetworkIdentity Live(NetworkIdentity id)
        {
            // Unity's overloaded != treats a destroyed object as null, so a destroyed identity
            // comes back as a real null.
            return id != null ? id : null;
        }

        /// <summary>A teammate: a player pawn, not the caster, not down, and not a summoned decoy.</summary>
        public static bool IsMate(Pawn caster, Pawn p)
        {
            return p != null && p != caster && !p.IsDead && p.GetComponent<PawnAIFollower>() == null;
        }

        /// <summary>Move an enemy to a new spot: the body keeps no velocity, so it doesn't fly off here.</summary>
        public static void MoveNpc(NpcBehaviour npc, Vector3 p)
        {
            if (npc == null) return;
            npc.transform.position = p;
            Rigidbody r = npc.Rigidbody;
            if (r == null) return;
            r.position = p;
            if (!r.isKinematic)
            {
                r.linearVelocity = Vector3.zero;
                r.angularVelocity = Vector3.zero;
            }
        }

        /// <summary>Hit everything in a sphere: enemies roughly towards the point, and soft props aside as well.</summary>
        public static int Smash(NetworkIdentity caster, Vector3 point, float radius,
            int npcDamage, int playerDamage, int propDamage, float force, float lift)
        {
            caster = Live(caster);
            int hits = 0;
            foreach (Combat.Victim v in Combat.GatherSphere(caster, point, radius, Combat.BreakValuables))
            {
                Vector3 from = v.Point - point; from.y = 0f;
                // If the victim is within 0.1 m horizontally of the point, the direction falls
                // back to forward so normalizing never yields zero.
                if (from.sqrMagnitude < 0.01f) from = Vector3.forward;
                // Lift tilts the push upwards. For example, a lift of 0.5 on a flat unit direction
                // aims about 27° above horizontal.
                Vector3 dir = (from.normalized + Vector3.up * lift).normalized;
                if (v.Npc != null)
                {
                    // Friendly enemies are skipped and not counted.
                    if (Combat.IsFriendlyNpc(v.Npc)) continue;
                    v.Npc.CollisionHitThisFrame = false;   // close quarters: take a hit each frame
                }
                // Only strikes that Combat.Strike reports as landed add to the count.
                if (Combat.Strike(v, caster, dir, npcDamage, playerDamage, propDamage, force)) hits++;
            }
            return hits;
        }

        /// <summary>Everything struck once between two points: the first contact per object wins; anything
        /// in the optional skip set was already hit earlier this release and is passed over.</summary>
        public static int Sweep(NetworkIdentity caster, Vector3 a, Vector3 b, float radius,
            int npcDamage, int playerDamage, int propDamage, float force, float lift,
            HashSet<UnityEngine.Object> skip = null)
        {
            caster = Live(caster);
            int hits = 0;
            // The path is flattened, so the only upward part of the push comes from lift.
            Vector3 along = b - a; along.y = 0f;
            Vector3 dir = (along.sqrMagnitude > 0.0001f ? along.normalized : Vector3.forward)
                + Vector3.up * lift;
            foreach (Combat.Victim v in Combat.GatherCapsule(caster, a, b, radius, Combat.BreakValuables))
            {
                // Add returns false for a key already in the set, so the set both filters and
                // records. The key is recorded before the friendly check below.
                if (skip != null && !skip.Add(v.Key)) continue;
                if (v.Npc != null)
                {
                    if (Combat.IsFriendlyNpc(v.Npc)) continue;
                    v.Npc.CollisionHitThisFrame = false;   // close quarters: take a hit each frame
                }
                if (Combat.Strike(v, caster, dir.normalized, npcDamage, playerDamage, propDamage, force)) hits++;
            }
            return hits;
        }

        /// <summary>An enemy's own (server) object, found by its network id.</summary>
        public static NpcBehaviour NpcById(uint id)
        {
            if (id == 0) return null;
            NetworkIdentity n;
            // The server's own object is preferred, and the client's copy is used only when no
            // server is running here.
            if (NetworkServer.active && NetworkServer.spawned.TryGetValue(id, out n) && n != null)
                return n.GetComponent<NpcBehaviour>();
            if (NetworkClient.spawned.TryGetValue(id, out n) && n != null)
                return n.GetComponent<NpcBehaviour>();
            return null;
        }

        /// <summary>Where an enemy's middle is: the game's own centre, with a fallback for variants lacking it.</summary>
        public static Vector3 Center(NpcBehaviour npc)
        {
            // One metre above the pivot stands in when the game's centre can't be read.
            try { return npc.CenterPosition; }
            catch (Exception) { return npc.transform.position + Vector3.up; }
        }

        /// <summary>The enemies around a point that the wand could plausibly harm.</summary>
        public static List<NpcBehaviour> Monsters(Vector3 center, float radius, bool needSight, Transform casterRoot)
        {
            List<NpcBehaviour> list = new List<NpcBehaviour>();
            foreach (NpcBehaviour npc in Combat.FindEnemies(center, radius))
            {
                if (npc == null || npc.IsKilled || Combat.IsFriendlyNpc(npc) || Combat.IsProtectedNpc(npc)) continue;
                // Sight runs from the query centre to the enemy's middle, ignoring the caster and
                // the enemy's own colliders.
                if (needSight && Combat.BlockedByWall(center, Center(npc), casterRoot, npc.transform)) continue;
                list.Add(npc);
            }
            return list;
        }

        /// <summary>Pack two small numbers into one float the network offers (whole part holds the second).</summary>
        public static float Pack(float a, float b)
        {
            // a must stay in 0..999 and b is floored to a whole number in 0..15000, so Unpack can
            // separate them. For example, a = 12.5 and b = 3 give 3012.5. As b grows, a keeps
            // fewer fractional digits.
            return Mathf.Floor(Mathf.Clamp(b, 0f, 15000f)) * 1000f + Mathf.Clamp(a, 0f, 999f);
        }

        public static void Unpack(float v, out float a, out float b)
        {
            // For example, 3012.5 gives b = 3 and a = 12.5.
            b = Mathf.Floor(v / 1000f);
            a = v - b * 1000f;
        }
    }
}
