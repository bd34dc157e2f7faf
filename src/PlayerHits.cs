using System;
using System.Collections.Generic;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Everything that lands on a player, as one seam to hook and to listen through.
    //
    // Hits on a player go through PawnHurtbox.OnHit. Filters run there on the host,
    // in order, and may change the damage and force of a hit or block it outright.
    // Listeners are told what landed once the game has applied it.
    internal static class PlayerHits
    {
        // A hit on a player: the hurtbox, the pawn behind it, the damage, the
        // force and direction, and the attacker's net id where there is one.
        // A filter may change the damage and force, or block the hit.
        public class Hit
        {
            public Pawn Pawn;
            public PawnHurtbox Hurtbox;
            // The damage before any filter ran.
            public int Original;
            public int Damage;
            public float ImpactForce;
            public Vector3 Direction;
            // The attacker's network id, 0 when there is none.
            public uint AttackerId;
            // Set by a filter to stop the hit from landing.
            public bool Blocked;
            // What landed in the end: 0 outside a playing round, when the
            // hurtbox was protected, or when the game refused the hit.
            public int Applied;

            public NetworkIdentity Attacker
            {
                get
                {
                    NetworkIdentity who;
                    // Looked up on each read; a despawned attacker gives null even while
                    // AttackerId is set.
                    return AttackerId != 0 && NetworkServer.spawned.TryGetValue(AttackerId, out who) ? who : null;
                }
            }
            public NpcBehaviour AttackerNpc
            {
                get { NetworkIdentity a = Attacker; return a != null ? a.GetComponent<NpcBehaviour>() : null; }
            }
            public Pawn AttackerPawn
            {
                get { NetworkIdentity a = Attacker; return a != null ? a.GetComponent<Pawn>() : null; }
            }
            // Where the hit came from: the attacker's position where there is
            // one; otherwise a point two metres back along the hit's direction
            // from the pawn, or the pawn itself when there is no direction.
            public Vector3 SourcePosition
            {
                get
                {
                    NetworkIdentity a = Attacker;
                    if (a != null) return a.transform.position;
                    Vector3 to = Pawn != null ? Pawn.transform.position : Vector3.zero;
                    // Under 0.0001 the direction is treated as none, since normalizing it isn't
                    // meaningful.
                    return Direction.sqrMagnitude > 0.0001f ? to - Direction.normalized * 2f : to;
                }
            }
        }

        class Filter
        {
            public string Key;
            public int Order;
            public Action<Hit> Run;
        }

        internal class State
        {
            public Hit Hit;
            public int HealthBefore;
            public bool WasProtected;
            public bool RoundPlaying;
        }

        static readonly List<Filter> Filters = new List<Filter>();

        // Adds or replaces a filter under its key; filters run by ascending order.
        public static void AddFilter(string key, int order, Action<Hit> filter)
        {
            RemoveFilter(key);
            Filters.Add(new Filter { Key = key, Order = order, Run = filter });
            // List.Sort is not stable, so filters sharing an order have no fixed order among them.
            Filters.Sort(delegate (Filter a, Filter b) { return a.Order.CompareTo(b.Order); });
        }

        public static void RemoveFilter(string key)
        {
            Filters.RemoveAll(f => f.Key == key);
        }

        public static bool HasFilter(string key)
        {
            return Filters.Exists(f => f.Key == key);
        }

        // Told what landed, after the game and the filters: the hit, and the
        // health the pawn actually lost.
        public static event Action<Hit, int> Landed;

        // The hook does nothing unless a filter or listener is in play.
        internal static bool Active { get { return Filters.Count > 0 || Landed != null; } }

        internal static void RunFilters(Hit hit)
        {
            // A copy, so a filter may add or remove filters while they run.
            foreach (Filter f in Filters.ToArray())
            {
                try { f.Run(hit); }
                catch (Exception e) { Plugin.Log.LogWarning("Player hit filter '" + f.Key + "' failed: " + e.Message); }
                // The first block stops the rest; a filter that throws is logged and the next one
                // runs.
                if (hit.Blocked) return;
            }
        }

        internal static void RaiseLanded(Hit hit, int taken)
        {
            Action<Hit, int> landed = Landed;
            if (landed == null) return;
            // Each listener is called alone, so one that throws doesn't stop the others.
            foreach (Action<Hit, int> listener in landed.GetInvocationList())
            {
                try { listener(hit, taken); }
                catch (Exception e) { Plugin.Log.LogWarning("Player hit listener failed: " + e.Message); }
            }
        }
    }

    // The seam itself. It runs once per hit however many filters are in play,
    // and is skipped outright when none is.
    [HarmonyPatch(typeof(PawnHurtbox), nameof(PawnHurtbox.OnHit))]
    static class PlayerHitsPatch
    {
        // Runs ahead of most other patches on the same method.
        [HarmonyPriority(600)]
        static bool Prefix(PawnHurtbox __instance, ref int damage, ref float impactForce,
                           Vector3 forceDir, uint ownerNetId, ref bool __result, out PlayerHits.State __state)
        {
            __state = null;
            try
            {
                // The hook does nothing on clients, for zero damage, on an invulnerable hurtbox,
                // or with nothing in play.
                if (!NetworkServer.active || damage <= 0 || !PlayerHits.Active
                    || __instance == null || __instance.IsInvulnerable) return true;
                Pawn pawn = __instance.GetComponentInParent<Pawn>();
                if (pawn == null || pawn.IsDead) return true;

                var hit = new PlayerHits.Hit { Pawn = pawn, Hurtbox = __instance, Original = damage,
                    Damage = damage, ImpactForce = impactForce, Direction = forceDir, AttackerId = ownerNetId };
                PlayerHits.RunFilters(hit);
                // Skips the game's OnHit and reports the hit as refused; listeners are not told.
                if (hit.Blocked) { __result = false; return false; }

                // A filter setting negative damage is clamped to 0, so it can't heal.
                damage = Mathf.Max(0, hit.Damage);
                impactForce = hit.ImpactForce;
                // Taken before the game runs, as the Postfix needs the health and the protection
                // as they were before the hit.
                __state = new PlayerHits.State { Hit = hit, HealthBefore = __instance.Health,
                    WasProtected = __instance.IsProtected, RoundPlaying = GameManager.Instance != null && GameManager.Instance.RoundPlaying };
            }
            catch (Exception e) { Plugin.Log.LogWarning("Player hit hook failed: " + e.Message); __state = null; }
            return true;   // the game applies the filtered hit itself
        }

        // What landed is what the game put through.
        static void Postfix(PawnHurtbox __instance, int damage, bool __result, PlayerHits.State __state)
        {
            // A null state means the Prefix passed this hit through untouched or failed.
            if (__state == null || __instance == null) return;
            try
            {
                PlayerHits.Hit hit = __state.Hit;
                hit.Damage = Mathf.Max(0, damage);
                // The damage counts as applied only if the game accepted it, a round was playing,
                // and the hurtbox wasn't protected.
                hit.Applied = __result && __state.RoundPlaying && !__state.WasProtected ? hit.Damage : 0;
                // The health actually lost, which the game clamps at 0.
                int taken = Mathf.Max(0, __state.HealthBefore - __instance.Health);
                PlayerHits.RaiseLanded(hit, taken);
            }
            catch (Exception e) { Plugin.Log.LogWarning("Player hit hook failed: " + e.Message); }
        }
    }
}
