/*
 * Helpers shared by the hero spells: picking teammates, finding dash destinations, timed damage
 * multipliers and guards, delayed actions, and healing or hitting NPCs. Boosts holds per-pawn
 * multipliers that Power multiplies together, pruning the expired ones whenever it reads them, and
 * ClearRound wipes them all. Guard installs a PlayerHits filter that scales incoming hits on one
 * pawn. A serial number per filter name lets the delayed removal skip a filter that has since been
 * renewed. Later hands deferred work to a HeroLater object.
 */
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    internal static class HeroKit
    {
        private static readonly Dictionary<Pawn, List<Boost>> Boosts = new Dictionary<Pawn, List<Boost>>();
        private static readonly Dictionary<string, int> GuardSerial = new Dictionary<string, int>();
        private static int guardSerials;

        private class Boost
        {
            public string Key;
            public float Mult;
            public float Until;
        }

        public static bool Teammate(Pawn p, Pawn caster)
        {
            return p != null && p != caster && !p.IsDead && p.GetComponent<PawnAIFollower>() == null;
        }

        public static Pawn AimedTeammate(Pawn caster, NetworkIdentity casterId, float range)
        {
            Vector3 origin, dir;
            PokeAim.Get(caster, out origin, out dir);
            Combat.TargetHit hit = Combat.CastForTarget(casterId, null, origin, dir, range, 0.5f);
            // The hit's player object is walked up to its Pawn, and anything that is not a living
            // teammate gives null.
            Pawn p = hit.Player != null ? hit.Player.GetComponentInParent<Pawn>() : null;
            return Teammate(p, caster) ? p : null;
        }

        public static Vector3 Flat(Vector3 v)
        {
            v.y = 0f;
            // A straight up or down vector has no flat part, so forward is used instead.
            return v.sqrMagnitude > 0.000001f ? v.normalized : Vector3.forward;
        }

        public static bool Floor(Vector3 p, out Vector3 at)
        {
            return Decoys.OnFloor(p, 2.5f, out at);
        }

        // Farthest floor point within reach, stepped back from walls.
        public static bool DashPoint(Pawn caster, Vector3 dir, float range, out Vector3 at)
        {
            Transform t = caster.transform;
            Vector3 d = Flat(dir);
            Vector3 eye = t.position + Vector3.up;
            float hit = Combat.FreeDistance(eye, d, range, 0.35f, t);
            // Starts 0.6 short of the first obstacle and steps back 0.8 at a time while more than
            // 0.8 out: with a free distance of 5 it tries 4.4, 3.6, 2.8, 2.0 and 1.2.
            for (float step = hit - 0.6f; step > 0.8f; step -= 0.8f)
            {
                Vector3 p = eye + d * step;
                // A candidate is rejected if a locked door is in the way, there is no floor under
                // it, the floor is 2.5 or more above or below the caster, or a wall lies between
                // the eye and a point one unit above the landing.
                if (Combat.LockedDoorBetween(eye, p)) continue;
                if (!Floor(p, out at)) continue;
                if (Mathf.Abs(at.y - t.position.y) >= 2.5f) continue;
                if (Combat.BlockedByWall(eye, at + Vector3.up, t, null)) continue;
                return true;
            }
            // On failure, at still holds the caster's own position.
            at = t.position;
            return false;
        }

        public static void AddPower(Pawn p, string key, float mult, float seconds)
        {
            if (p == null) return;
            List<Boost> list;
            // A key that already exists is replaced, so repeated casts refresh rather than stack;
            // mult is floored at 0.1.
            if (!Boosts.TryGetValue(p, out list)) Boosts[p] = list = new List<Boost>();
            list.RemoveAll(b => b.Key == key);
            list.Add(new Boost { Key = key, Mult = Mathf.Max(0.1f, mult), Until = Time.time + seconds });
        }

        public static void RemovePower(Pawn p, string key)
        {
            if (p == null) return;
            List<Boost> list;
            if (Boosts.TryGetValue(p, out list)) list.RemoveAll(b => b.Key == key);
        }

        // Multiplier the target's own strikes deal through.
        public static float Power(Pawn p)
        {
            List<Boost> list;
            if (p == null || !Boosts.TryGetValue(p, out list)) return 1f;
            float mult = 1f;
            // Expired boosts are pruned on read and the rest multiply together, so 1.5 and 2 give
            // 3.
            list.RemoveAll(b => b.Until < Time.time);
            foreach (Boost b in list) mult *= b.Mult;
            return mult;
        }

        public static int Scaled(Pawn p, int damage)
        {
            // The result is rounded to a whole number: 10 damage at a power of 3 becomes 30.
            return Mathf.RoundToInt(damage * Power(p));
        }

        public static void Guard(Pawn p, string key, float taken, float seconds)
        {
            // Only the server installs guards, and the name combines key with the pawn's netId, so
            // each pawn has one guard name per key.
            if (p == null || !NetworkServer.active) return;
            string full = "W16Guard_" + key + "_" + p.netId.ToString();
            float until = Time.time + seconds;
            float frac = Mathf.Clamp01(taken);
            PlayerHits.AddFilter(full, 100, (PlayerHits.Hit hit) =>
            {
                if (hit.Pawn != p) return;
                // The filter removes itself on the first hit after expiry, or once the pawn is
                // gone.
                if (Time.time > until || p == null)
                {
                    PlayerHits.RemoveFilter(full);
                    return;
                }
                // A taken of 0.25 turns 40 damage into 10 and quarters the impact force, while
                // zero marks the hit as blocked outright.
                hit.Damage = Mathf.RoundToInt(hit.Damage * frac);
                hit.ImpactForce *= frac;
                if (frac <= 0.001f) hit.Blocked = true;
            });
            // Each call gets a new serial, and the delayed removal acts only if its serial is
            // still current. So a guard at 0 s lasting 5 s, renewed at 3 s, is not stripped by the
            // first timer at 5.1 s.
            int serial = ++guardSerials;
            GuardSerial[full] = serial;
            // The removal runs 0.1 seconds after expiry, and cleanup is set so that a round change
            // removes the filter at once.
            Later(seconds + 0.1f, delegate
            {
                int current;
                if (GuardSerial.TryGetValue(full, out current) && current == serial)
                {
                    PlayerHits.RemoveFilter(full);
                    GuardSerial.Remove(full);
                }
            }, true);
        }

        public static void Unguard(Pawn p, string key)
        {
            if (p == null) return;
            string full = "W16Guard_" + key + "_" + p.netId.ToString();
            PlayerHits.RemoveFilter(full);
            // Dropping the serial as well means any pending removal timer finds nothing to do.
            GuardSerial.Remove(full);
        }

        public static void Later(float seconds, Action act, bool cleanup = false)
        {
            GameObject holder = new GameObject("MOD_W16Later");
            holder.AddComponent<HeroLater>().Init(seconds, act, cleanup);
        }

        public static void ClearRound()
        {
            // Runs on every round start and end through HeroRoundHook.
            Boosts.Clear();
        }

        public static void Heal(Pawn p, int amount)
        {
            if (p == null || p.IsDead || amount <= 0) return;
            // Flash plays only when SakuraHeal.Quiet returns a positive amount.
            if (SakuraHeal.Quiet(p, amount) > 0) SakuraHeal.Flash(p);
        }

        public static void Aggro(NpcBehaviour npc, NetworkIdentity target)
        {
            if (npc == null || npc.IsKilled || target == null) return;
            // Exceptions from OnAggro are swallowed, so the caller carries on.
            try { npc.OnAggro(target); }
            catch (Exception) { }
        }

        public static void HitMonster(NpcBehaviour npc, int damage, Vector3 dir, float force, NetworkIdentity source, bool fresh = true)
        {
            if (npc == null || npc.IsKilled) return;
            if (fresh) npc.CollisionHitThisFrame = false;
            Combat.HitNpc(npc, damage, dir, force, source);
        }
    }
}
