/*
 * Each trapped target gets one server-side timer. It holds the target in place and drowns it in
 * half-second ticks until time runs out, the target dies, the host stops, or the round changes.
 * ByTarget maps a target netId to its live runner, and KisameWaterPrisonSpell checks Traps before
 * creating a new one through ForNpc or ForPlayer. Finish runs at most once: it tells the spell to
 * broadcast the end effect at the target's last position, then destroys the object. OnDestroy then
 * removes the map entry and releases the NPC hold.
 */
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    internal class KisamePrisonRunner : MonoBehaviour
    {
        /// <summary>
        /// Returns true only when a runner is registered for the target, its Unity object still
        /// exists, and it has not finished.
        /// </summary>
        public static bool Traps(uint targetId)
        {
            KisamePrisonRunner live;
            return ByTarget.TryGetValue(targetId, out live) && live != null && !live.done;
        }

        static KisamePrisonRunner Make(KisameWaterPrisonSpell spell, NetworkIdentity caster, uint targetId, int kind, float seconds, Vector3 at)
        {
            // The static flag subscribes EndAll to the round events once for the whole process.
            if (!listening)
            {
                listening = true;
                RoundEvents.Started += EndAll;
                RoundEvents.Ended += EndAll;
            }

            KisamePrisonRunner r = new GameObject("MOD_KisamePrison").AddComponent<KisamePrisonRunner>();
            r.spell = spell;
            r.caster = caster;
            r.Id = nextId++;
            // Ids run from 1 to 1000000 and then wrap to 1. SvStart sends Id as a float, and a
            // float holds every integer in that range exactly.
            if (nextId > 1000000)
            {
                nextId = 1;
            }

            r.TargetId = targetId;
            r.Kind = kind;
            r.key = "KisamePrison:" + r.Id.ToString();
            r.until = Time.time + seconds;
            r.next = Time.time + Tick;
            r.lastPos = at;

            // This overwrites any earlier entry for the same target. Callers prevent duplicates by
            // checking Traps first.
            ByTarget[targetId] = r;
            return r;
        }

        public static KisamePrisonRunner ForNpc(KisameWaterPrisonSpell spell, NpcBehaviour npc, NetworkIdentity caster, float seconds)
        {
            KisamePrisonRunner r = Make(spell, caster, npc.netId, 0, seconds, npc.CenterPosition);
            r.npc = npc;
            // A protected NPC is not held, and neither is one where NpcHold.Add returns false; in
            // both cases Holding is false, but the NPC still takes drowning damage. The hold lasts
            // 0.5 s longer than the trap.
            r.Holding = !Combat.IsProtectedNpc(npc) && NpcHold.Add(npc, r.key, seconds + 0.5f);
            return r;
        }

        public static KisamePrisonRunner ForPlayer(KisameWaterPrisonSpell spell, Pawn victim, NetworkIdentity caster, float seconds)
        {
            // Kind is 0 for NPCs and 2 for players. A player's position is taken one unit above
            // the feet.
            KisamePrisonRunner r = Make(spell, caster, victim.netId, 2, seconds, victim.transform.position + Vector3.up);
            r.player = victim;
            GameParts.HoldInPlace(victim, seconds);
            r.Holding = true;
            return r;
        }

        /// <summary>
        /// Refreshes lastPos from the live target when possible. If the target is gone or the read
        /// throws, it returns the last known position, which the end effect then uses.
        /// </summary>
        Vector3 Where()
        {
            try
            {
                if (npc != null)
                {
                    lastPos = npc.CenterPosition;
                }
                else if (player != null)
                {
                    lastPos = player.transform.position + Vector3.up;
                }
            }
            catch (Exception)
            {
            }

            return lastPos;
        }

        bool TargetGone()
        {
            // Kind 0 checks the NPC; any other kind checks the player.
            if (Kind == 0)
            {
                return npc == null || npc.IsKilled;
            }

            return player == null || player.IsDead;
        }

        void Update()
        {
            if (done)
            {
                return;
            }

            if (!NetworkServer.active)
            {
                Finish("the host left");
                return;
            }

            try
            {
                if (TargetGone())
                {
                    Finish("it fell");
                    return;
                }

                if (Time.time >= next)
                {
                    // Adding Tick to next, not to Time.time, keeps the ticks on a fixed
                    // half-second grid. If a frame runs late, only one Drown fires per Update, and
                    // the missed ticks are made up on the frames that follow.
                    next += Tick;
                    Drown();
                }

                // Expiry is checked after damage, so a tick that falls due in the same frame still
                // lands.
                if (Time.time >= until)
                {
                    Finish("time's up");
                }
            }
            catch (Exception error)
            {
                Plugin.Log.LogError("Water Prison failed: " + error);
                Finish("error");
            }
        }

        void Drown()
        {
            if (npc != null && !npc.IsKilled)
            {
                // Damage builds up as a fraction and is dealt in whole points. For example, at 3
                // per second each tick adds 1.5: the first tick deals 1 and keeps 0.5, the second
                // deals 2. A negative config value is treated as 0.
                acc += Mathf.Max(0f, Cfg.KisamePrisonDamagePerSecond.Value) * Tick;
                int whole = Mathf.FloorToInt(acc);
                if (whole <= 0)
                {
                    return;
                }

                acc -= whole;
                Combat.HitNpc(npc, whole, Vector3.up, 0f, caster);
                dealt += whole;
                return;
            }

            // The NPC branch returns first. Players take damage only when friendly fire is on and
            // they have a Hurtbox.
            if (player != null && !player.IsDead && player.Hurtbox != null && Cfg.FriendlyFire.Value)
            {
                acc += Mathf.Max(0f, Cfg.KisamePrisonPlayerDamagePerSecond.Value) * Tick;
                int whole = Mathf.FloorToInt(acc);
                if (whole <= 0)
                {
                    return;
                }

                acc -= whole;
                Combat.HitPlayer(player.Hurtbox, whole, 0f, Vector3.up, caster, false);
                dealt += whole;
            }
        }

        void Finish(string why)
        {
            // The done flag makes Finish run only once, since Update and EndAll can both reach it.
            if (done)
            {
                return;
            }

            done = true;

            try
            {
                if (spell != null && NetworkServer.active)
                {
                    // Any exception from the end broadcast is swallowed, so the runner is still
                    // destroyed.
                    spell.SvEnd(Id, Where());
                }
            }
            catch (Exception)
            {
            }

            Plugin.Log.LogInfo(string.Format("Water Prison over ({0}) after {1} damage.", why, dealt));
            Destroy(gameObject);
        }

        static void EndAll()
        {
            // EndAll loops over a copy of the values, so the dictionary is not enumerated while it
            // might change, and then clears the map.
            List<KisamePrisonRunner> live = new List<KisamePrisonRunner>(ByTarget.Values);
            foreach (KisamePrisonRunner r in live)
            {
                if (r != null)
                {
                    r.Finish("the round changed");
                }
            }

            ByTarget.Clear();
        }

        void OnDestroy()
        {
            KisamePrisonRunner live;
            // The entry is removed only if it still points to this runner, so a newer runner for
            // the same target keeps its entry.
            if (ByTarget.TryGetValue(TargetId, out live) && live == this)
            {
                ByTarget.Remove(TargetId);
            }

            if (npc != null)
            {
                // The hold is released with the same per-runner key that ForNpc used to add it.
                NpcHold.Release(npc, key);
            }
        }

        const float Tick = 0.5f;

        static int nextId = 1;

        static bool listening;

        static readonly Dictionary<uint, KisamePrisonRunner> ByTarget = new Dictionary<uint, KisamePrisonRunner>();

        KisameWaterPrisonSpell spell;

        NetworkIdentity caster;

        NpcBehaviour npc;

        Pawn player;

        string key;

        float until;

        float next;

        /// <summary>
        /// Holds the fraction of damage not yet dealt between ticks.
        /// </summary>
        float acc;

        int dealt;

        bool done;

        Vector3 lastPos;

        public int Id { get; private set; }

        public uint TargetId { get; private set; }

        public int Kind { get; private set; }

        public bool Holding { get; private set; }

        /// <summary>
        /// Never less than 0.1, so the start effect always gets a positive duration.
        /// </summary>
        public float Remaining
        {
            get
            {
                return Mathf.Max(0.1f, until - Time.time);
            }
        }
    }
}
