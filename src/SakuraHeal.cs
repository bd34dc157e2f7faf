/*
 * Server-side healing helpers, plus a lookup that finds a pawn by network id.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Server-side healing that sets the hurtbox's health directly through SvSetHealth.
    internal static class SakuraHeal
    {
        // Nothing happens when they're full already. Returns the health actually restored.
        public static int Quiet(Pawn p, int amount)
        {
            // Any of these cases returns 0 without touching health: not running on the server, no
            // pawn, a dead pawn, no hurtbox or a non-positive amount.
            if (!NetworkServer.active || p == null || p.IsDead || p.Hurtbox == null || amount <= 0)
            {
                return 0;
            }
            PawnHurtbox box = p.Hurtbox;
            int before = box.Health;
            if (before >= box.MaxHealth)
            {
                return 0;
            }
            // The result is capped at MaxHealth. For example, with health 80, max 100 and amount
            // 50, the health becomes 100.
            box.SvSetHealth(Mathf.Min(box.MaxHealth, before + amount));
            // The result is read back from the hurtbox, so it reports the change that actually
            // took effect; in the example above that is 20.
            return box.Health - before;
        }

        public static bool Full(Pawn p)
        {
            // A null pawn or a missing hurtbox counts as full.
            return p == null || p.Hurtbox == null || p.Hurtbox.Health >= p.Hurtbox.MaxHealth;
        }

        // The hurtbox's heal cue; any failure in it is swallowed.
        public static void Flash(Pawn p)
        {
            try
            {
                if (p != null && p.Hurtbox != null && !p.IsDead)
                {
                    p.Hurtbox.RpcOnHeal();
                }
            }
            catch (Exception)
            {
            }
        }

        public static Pawn PawnById(uint netId)
        {
            NetworkIdentity ni;
            // The client's spawned table is checked first. On the server, the server's own table
            // is checked as a second choice.
            if (NetworkClient.spawned.TryGetValue(netId, out ni) && ni != null)
            {
                return ni.GetComponent<Pawn>();
            }
            if (NetworkServer.active && NetworkServer.spawned.TryGetValue(netId, out ni) && ni != null)
            {
                return ni.GetComponent<Pawn>();
            }
            return null;
        }
    }
}
