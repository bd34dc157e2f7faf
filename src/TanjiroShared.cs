/*
 * Shared spell helpers, plus two self-cleaning runtime objects. The static helpers pick a wand
 * prefab, find the nearest loose valuable, gather and strike victims along a capsule, measure how
 * far a pawn can dash, and hand the local pawn to a mover. TanjiroDot deals server-side damage
 * once per second per effect name and npc, and TanjiroLater runs an action after a delay. Both
 * objects are destroyed on round start or end and unsubscribe in OnDestroy.
 */
using Mirror;
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    internal static class TanjiroShared
    {
        public static NpcBehaviour Npc(uint id) => NoelleKit.ById<NpcBehaviour>(id);

        /// The first named prefab whose wand carries a vanilla voice spell, else a push wand
        public static GameObject VoiceBase(Catalog catalog, params string[] names)
        {
            foreach (var name in names)
            {
                var prefab = catalog.PrefabNamed(name);
                if (prefab == null) continue;
                var prop = prefab.GetComponent<NetworkPuppetWandProp>();
                // Missing prefabs and those without a NetworkPuppetWandProp are skipped; the first
                // in the given order whose spell is a VoiceSpell is returned.
                if (prop != null && prop.Spell is VoiceSpell) return prefab;
            }

            return catalog.WandWith<PushSpell>(null);
        }

        public static Vector3[] Path(Vector3 a, Vector3 b)
        {
            return MalfoyShared.Path(a, b);
        }

        /// Nearest loose loot (valuable not destroyed or inside an inventory) within a radius
        public static ValuableObject NearestLoot(Vector3 from, float radius)
        {
            ValuableObject best = null;
            // Squared distances avoid a square root; starting at radius squared with a strict
            // less-than means radius 3 accepts a valuable at distance 2 (4 < 9) but not one at
            // exactly 3, and null returns when nothing qualifies.
            float bd = radius * radius;
            foreach (var v in Object.FindObjectsByType<ValuableObject>(FindObjectsSortMode.None))
            {
                if (v == null || !v.gameObject.activeInHierarchy) continue;
                var prop = v.GetComponentInParent<NetworkPhysicsPropDestroy>();
                if (prop != null && (prop.isDestroyed || prop.IsInInventory())) continue;
                float d = (v.transform.position - from).sqrMagnitude;
                if (d < bd)
                {
                    bd = d;
                    best = v;
                }
            }

            return best;
        }

        /// Everyone a capsule from a to b sweeps
        public static List<Combat.Victim> Line(NetworkIdentity caster, Vector3 a, Vector3 b, float radius)
        {
            return Combat.GatherCapsule(caster, a, b, radius, Combat.BreakValuables);
        }

        public static int StrikeAll(List<Combat.Victim> list, NetworkIdentity caster, Vector3 dir, int npc, int player, int prop, float force, HashSet<Object> already = null)
        {
            int n = 0;
            foreach (var v in list)
            {
                // A set shared across calls lets each key be hit at most once, since HashSet.Add
                // returns false for a repeat; only strikes reporting success are counted.
                if (already != null && !already.Add(v.Key)) continue;
                if (Combat.Strike(v, caster, dir, npc, player, prop, force)) n++;
            }

            return n;
        }

        /// Where a body would stop going `max` ahead along the horizontal direction (wall-stopped)
        public static Vector3 DashEnd(Pawn pawn, Vector3 flatDir, float max)
        {
            // The probe starts one unit above the feet, asks for at least 0.1 and backs off 0.45:
            // 3 free units give an end 2.55 ahead, and 0.3 free units clamp to 0, leaving the pawn
            // in place.
            float free = Combat.FreeDistance(pawn.transform.position + Vector3.up * 1f, flatDir, Mathf.Max(0.1f, max), 0.4f, pawn.transform) - 0.45f;
            return pawn.transform.position + flatDir * Mathf.Max(0f, free);
        }

        /// The caster's body is carried to `to` over `seconds` by the vanilla mover (local player only, like everything on a pawn)
        public static void Carry(Pawn pawn, Vector3 to, float seconds)
        {
            if (pawn == null || !pawn.isLocalPlayer) return;
            float dist = Vector3.Distance(pawn.transform.position, to);
            // Moves under 0.3 units are ignored; otherwise speed is distance over time, e.g. 6
            // units in 0.5 seconds gives 12, with time floored at 0.05 and the target lifted 0.1.
            if (dist < 0.3f) return;
            MayuriMover.Begin(pawn, to + Vector3.up * 0.1f, dist / Mathf.Max(0.05f, seconds), seconds + 0.4f);
        }

        public static void Ring(LineRenderer lr, Vector3 center, float radius, float turn = 0f)
        {
            NoelleKit.Circle(lr, center, radius, Vector3.right, Vector3.forward, turn, 0f, 0);
        }
    }

    /// Vanilla damage over time: a once-per-second NpcBehaviour.OnHit (server side). Per npc and name, shared by
    /// every effect that adds to it: a repeat call extends the time and keeps the stronger tick.
    internal class TanjiroDot : MonoBehaviour
    {
        private static readonly Dictionary<string, TanjiroDot> Active = new Dictionary<string, TanjiroDot>();
        private NpcBehaviour npc;
        private NetworkIdentity caster;
        private int perTick;
        private float until;
        private float next;
        private string key;

        public static void Add(NpcBehaviour npc, NetworkIdentity caster, string name, int perSecond, float seconds)
        {
            if (!NetworkServer.active || npc == null || npc.IsKilled || perSecond <= 0 || seconds <= 0f) return;
            // The key joins the effect name with the npc's instance id, so different effects stack
            // on one npc while one effect shares one object.
            string k = name + "_" + npc.GetInstanceID();
            if (Active.TryGetValue(k, out var o) && o != null)
            {
                // A repeat call sets the end to now plus seconds and never lowers the tick damage,
                // leaving the tick schedule and caster as they were.
                o.until = Time.time + seconds;
                o.perTick = Mathf.Max(o.perTick, perSecond);
                return;
            }

            var g = new GameObject("MOD_W11Dot");
            var d = g.AddComponent<TanjiroDot>();
            d.npc = npc;
            d.caster = caster;
            d.perTick = perSecond;
            d.until = Time.time + seconds;
            d.next = Time.time + 1f;
            d.key = k;
            Active[k] = d;
            RoundEvents.Started += d.Stop;
            RoundEvents.Ended += d.Stop;
        }

        private void Stop()
        {
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            // Ends when the server stops, the npc is gone or killed, or time runs past until by
            // more than 0.01 seconds.
            if (!NetworkServer.active || npc == null || npc.IsKilled || Time.time > until + 0.01f)
            {
                Destroy(gameObject);
                return;
            }

            if (Time.time < next) return;
            // Advancing next from its own value rather than from now keeps ticks on whole seconds
            // from the start even when frames land late.
            next += 1f;
            try
            {
                npc.OnHit(perTick, Vector3.up, false, caster);
            }
            catch (System.Exception)
            {
                Destroy(gameObject);
            }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
            // The entry is removed only while it still maps to this instance, so a newer object
            // under the same key stays registered.
            if (key != null && Active.TryGetValue(key, out var o) && o == this) Active.Remove(key);
        }
    }

    /// A delayed step with the safety net of every other mod object: a round start or end destroys it.
    internal class TanjiroLater : MonoBehaviour
    {
        private System.Action act;
        private float at;

        public static void Run(float delay, System.Action act)
        {
            var g = new GameObject("MOD_W11Later");
            var d = g.AddComponent<TanjiroLater>();
            d.act = act;
            d.at = Time.time + Mathf.Max(0f, delay);
            RoundEvents.Started += d.Kill;
            RoundEvents.Ended += d.Kill;
        }

        private void Kill()
        {
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            if (Time.time < at) return;
            try
            {
                // A round event destroys the object before this, and then the action never runs;
                // otherwise it runs once, a throw is only logged, and the object is destroyed
                // either way.
                act?.Invoke();
            }
            catch (System.Exception e)
            {
                Plugin.Log.LogWarning("A delayed spell step failed: " + e.Message);
            }

            Destroy(gameObject);
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
        }
    }
}
