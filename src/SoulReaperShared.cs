/*
 * Shared game logic for the wand's spells: telling teammates apart, finding a dash landing spot,
 * timed damage multipliers, damage guards, delayed actions and timed per-object states. Boosts
 * live in a static per-player map that ClearRound empties at each round change through
 * SoulReaperRoundHook. SoulReaperLater and SoulReaperTimed each run on their own GameObject and
 * listen to the round events, so pending work is dropped, run or ended when a round starts or
 * ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using FMODUnity;
using HarmonyLib;
using Mirror;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using YAPYAP;

namespace JujutsuWand
{
    // Wand 05 shared helpers.
    internal static class SoulReaperShared
    {
        private static readonly Dictionary<Pawn, List<Boost>> Boosts = new Dictionary<Pawn, List<Boost>>();
        /// <summary>
        /// Latest serial for each guard filter name, so an older guard's timer can tell it was
        /// superseded.
        /// </summary>
        private static readonly Dictionary<string, int> GuardSerial = new Dictionary<string, int>();
        private static int guardSerials = 0;

        private class Boost
        {
            public string Key;
            public float Mult;
            public float Until;
        }

        public static bool Teammate(Pawn p, Pawn caster)
        {
            if (p == null || p == caster || p.IsDead) return false;
            // Pawns carrying PawnAIFollower are excluded, so only other living pawns without it
            // count.
            return p.GetComponent<PawnAIFollower>() == null;
        }

        public static Pawn AimedTeammate(Pawn caster, NetworkIdentity casterId, float range)
        {
            Vector3 origin, dir;
            PokeAim.Get(caster, out origin, out dir);
            Combat.TargetHit aim = Combat.CastForTarget(casterId, null, origin, dir, range, 0.5f);
            // The hit collider may be on a child, so the Pawn is looked up in its parents;
            // anything failing Teammate gives null.
            Pawn pawn = aim.Player != null ? aim.Player.GetComponentInParent<Pawn>() : null;
            return Teammate(pawn, caster) ? pawn : null;
        }

        public static Vector3 Flat(Vector3 v)
        {
            v.y = 0f;
            return v.sqrMagnitude > 0.000001f ? v.normalized : Vector3.forward;
        }

        public static bool Floor(Vector3 p, out Vector3 at)
        {
            return Decoys.OnFloor(p, 2.5f, out at);
        }

        public static bool DashPoint(Pawn caster, Vector3 dir, float range, out Vector3 at)
        {
            Transform body = caster.transform;
            Vector3 d = Flat(dir);
            Vector3 from = body.position + Vector3.up * 1f;
            // 0.6 m is kept back from the first obstacle.
            float free = Combat.FreeDistance(from, d, range, 0.35f, body) - 0.6f;
            // Tries spots from the farthest free distance back in 0.8 m steps; e.g. free 5 tries
            // 5, 4.2, 3.4, 2.6, 1.8 and 1.0, then stops since 0.2 is not over 0.8.
            for (float dist = free; dist > 0.8f; dist -= 0.8f)
            {
                Vector3 to = from + d * dist;
                if (Combat.LockedDoorBetween(from, to)) continue;
                if (!Floor(to, out at)) continue;
                // Rejects floors 2.5 m or more above or below the caster.
                if (Mathf.Abs(at.y - body.position.y) >= 2.5f) continue;
                if (Combat.BlockedByWall(from, at + Vector3.up, body, null)) continue;
                return true;
            }
            // On failure, at is the caster's own position, so callers still get a usable point.
            at = body.position;
            return false;
        }

        // Boosts are kept per player by key. Adding a key again replaces it,
        // and boosts under different keys multiply together.
        public static void AddPower(Pawn p, string key, float mult, float seconds)
        {
            if (p == null) return;
            List<Boost> list;
            if (!Boosts.TryGetValue(p, out list)) Boosts[p] = list = new List<Boost>();
            list.RemoveAll(delegate (Boost b) { return b.Key == key; });
            // Multipliers under 0.1 are raised to 0.1, so no boost can make the product zero or
            // negative.
            list.Add(new Boost { Key = key, Mult = Mathf.Max(0.1f, mult), Until = Time.time + seconds });
        }

        public static void RemovePower(Pawn p, string key)
        {
            List<Boost> list;
            if (p != null && Boosts.TryGetValue(p, out list))
                list.RemoveAll(delegate (Boost b) { return b.Key == key; });
        }

        public static float Power(Pawn p)
        {
            List<Boost> list;
            if (p == null || !Boosts.TryGetValue(p, out list)) return 1f;
            float mult = 1f;
            // Reading prunes expired boosts, and the rest multiply, e.g. 1.5 and 2 give 3.
            list.RemoveAll(delegate (Boost b) { return b.Until < Time.time; });
            foreach (Boost b in list) mult *= b.Mult;
            return mult;
        }

        public static int Scaled(Pawn p, int damage)
        {
            // E.g. 30 damage with a 1.5 total gives 45; the result is rounded to the nearest
            // integer.
            return Mathf.RoundToInt(damage * Power(p));
        }

        // Cuts the damage one player takes to a fraction for a while, then
        // removes itself. A fraction of zero blocks the hit outright.
        public static void Guard(Pawn p, string key, float taken, float seconds)
        {
            // Guards are only added where NetworkServer is active; elsewhere the call has no
            // effect.
            if (p == null || !NetworkServer.active) return;
            // The name combines key and netId, so the same key guards different players
            // independently.
            string full = "W05Guard_" + key + "_" + p.netId;
            float until = Time.time + seconds;
            float frac = Mathf.Clamp01(taken);
            PlayerHits.AddFilter(full, 100, delegate (PlayerHits.Hit hit)
            {
                if (hit.Pawn != p) return;
                // After the deadline, the filter removes itself on the next hit to this player
                // instead of scaling it.
                if (Time.time > until || p == null)
                {
                    PlayerHits.RemoveFilter(full);
                    return;
                }
                // E.g. taken 0.25 turns 40 damage into 10 and scales the impact force by the same
                // fraction.
                hit.Damage = Mathf.RoundToInt(hit.Damage * frac);
                hit.ImpactForce *= frac;
                if (frac <= 0.001f) hit.Blocked = true;
            });
            // Each call stamps a new serial under the name; the delayed removal acts only if its
            // serial is still current, so an earlier call's timer cannot remove a later guard with
            // the same name.
            int serial = ++guardSerials;
            GuardSerial[full] = serial;
            // cleanup set to true makes the removal run at once on a round change rather than
            // being dropped.
            Later(seconds + 0.1f, delegate ()
            {
                int s;
                if (GuardSerial.TryGetValue(full, out s) && s == serial)
                {
                    PlayerHits.RemoveFilter(full);
                    GuardSerial.Remove(full);
                }
            }, true);
        }

        public static void Unguard(Pawn p, string key)
        {
            if (p == null) return;
            string full = "W05Guard_" + key + "_" + p.netId;
            PlayerHits.RemoveFilter(full);
            GuardSerial.Remove(full);
        }

        public static void Later(float seconds, Action act, bool cleanup = false)
        {
            GameObject go = new GameObject("MOD_W05Later");
            var l = go.AddComponent<SoulReaperLater>();
            l.Init(seconds, act, cleanup);
        }

        public static void ClearRound()
        {
            // Only boosts are cleared here; guards and pending Later objects handle round changes
            // themselves.
            Boosts.Clear();
        }

        // Heal through the route that leaves no numbers.
        public static void Heal(Pawn p, int amount)
        {
            if (p == null || p.IsDead || amount <= 0) return;
            // The flash only plays when Quiet returns more than zero.
            if (SakuraHeal.Quiet(p, amount) > 0) SakuraHeal.Flash(p);
        }

        public static void Aggro(NpcBehaviour npc, NetworkIdentity target)
        {
            if (npc == null || npc.IsKilled || target == null) return;
            try { npc.OnAggro(target); } catch (Exception) { }
        }

        // CollisionHitThisFrame limits hits to one per monster per frame.
        // Clearing it first lets this hit land, unless fresh is false.
        public static void HitMonster(NpcBehaviour npc, int damage, Vector3 dir,
                                      float force, NetworkIdentity source, bool fresh = true)
        {
            if (npc == null || npc.IsKilled) return;
            if (fresh) npc.CollisionHitThisFrame = false;
            Combat.HitNpc(npc, damage, dir, force, source);
        }
    }

    // A small wait tied to the round. When the round changes it is dropped,
    // or run at once if cleanup is set.
    internal class SoulReaperLater : MonoBehaviour
    {
        private float at;
        private Action act;
        /// <summary>
        /// done makes the action run at most once and also marks a wait that was dropped.
        /// </summary>
        private bool done;
        private bool cleanup;

        public void Init(float seconds, Action act, bool cleanup)
        {
            // Negative delays count as zero, so the action runs on the next Update.
            at = Time.time + Mathf.Max(0f, seconds);
            this.act = act;
            this.cleanup = cleanup;
            RoundEvents.Started += RoundChange;
            RoundEvents.Ended += RoundChange;
        }

        private void RoundChange()
        {
            if (cleanup) { Fire(); return; }
            done = true;
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            if (Time.time >= at) Fire();
        }

        private void Fire()
        {
            if (done) return;
            done = true;
            // A throwing action is logged, and the object is still destroyed.
            try { if (act != null) act(); }
            catch (Exception e) { Plugin.Log.LogWarning("A delayed effect failed: " + e.Message); }
            if (this != null) Destroy(gameObject);
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= RoundChange;
            RoundEvents.Ended -= RoundChange;
        }
    }

    // A timed state on one object. Ending it restores whatever it changed.
    internal class SoulReaperTimed : MonoBehaviour
    {
        public Pawn Pawn;
        public float Until;
        public Action<SoulReaperTimed> Tick;
        public Action<SoulReaperTimed> End;
        public float Age;
        private string key;
        private bool ended;

        public static SoulReaperTimed Start(string key, Pawn pawn, float seconds,
                                     Action<SoulReaperTimed> tick, Action<SoulReaperTimed> end)
        {
            // Only one state per key: an existing one is finished, running its End, before the new
            // one starts.
            Stop(key);
            GameObject go = new GameObject("MOD_W05Timed_" + key);
            var t = go.AddComponent<SoulReaperTimed>();
            t.key = key;
            t.Pawn = pawn;
            t.Until = Time.time + seconds;
            t.Tick = tick;
            t.End = end;
            Running[key] = t;
            RoundEvents.Started += t.Finish;
            RoundEvents.Ended += t.Finish;
            return t;
        }

        private static readonly Dictionary<string, SoulReaperTimed> Running = new Dictionary<string, SoulReaperTimed>();

        public static SoulReaperTimed Get(string key)
        {
            SoulReaperTimed t;
            // A destroyed instance still in the map reads as null through Unity's null check.
            return Running.TryGetValue(key, out t) && t != null ? t : null;
        }

        public static void Stop(string key)
        {
            SoulReaperTimed t = Get(key);
            if (t != null) t.Finish();
        }

        public void Finish()
        {
            if (ended) return;
            // ended makes End run once, whether reached by timer, Stop, round change or OnDestroy.
            ended = true;
            try { if (End != null) End(this); }
            catch (Exception e) { Plugin.Log.LogWarning("Ending a timed effect failed: " + e.Message); }
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            Age += Time.deltaTime;
            if (Pawn == null || Pawn.IsDead || Time.time >= Until) { Finish(); return; }
            try { if (Tick != null) Tick(this); }
            catch (Exception e)
            {
                Plugin.Log.LogWarning("A timed effect failed: " + e.Message);
                // A throwing Tick ends the state so it can't fail every frame.
                Finish();
            }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Finish;
            RoundEvents.Ended -= Finish;
            SoulReaperTimed t;
            // Destroy is deferred, so Start may already have put a new instance under this key;
            // the entry is only removed if it still maps here.
            if (Running.TryGetValue(key, out t) && t == this) Running.Remove(key);
            // If destroyed without Finish, e.g. by a scene unload, End still runs once, with
            // errors ignored.
            if (!ended)
            {
                ended = true;
                try { if (End != null) End(this); } catch (Exception) { }
            }
        }
    }
}
