using System;
using System.Collections.Generic;
using UnityEngine;
using Mirror;
using YAPYAP;
namespace JujutsuWand
{
    // Shared bits for the third wand: giving a charge back, finding an effect's owner by net id, striking things along a line or in a sphere, finding a safe spot, a one-shot delayed step on the server, and small mesh and material helpers.
    internal static class FriezaKit
    {
        // Gives a charge back when a cast turned out to be pointless, so whiffing costs nothing.
        internal static void Refund(Spell s, string why)
        {
            if (s == null) return;
            // The refund is at least one charge and never goes above MaxCharges. With 2 of 3
            // charges and 1 per cast, it goes to 3; at 3 it stays 3.
            try { s.SetCurrentCharges(Mathf.Min(s.MaxCharges, s.currentCharges + Mathf.Max(1, s.spellData != null ? s.spellData.chargePerCast : 1))); }
            catch (Exception) { } // never cost the spell its charge
            // It logs only when a reason is given.
            if (!string.IsNullOrEmpty(why)) Plugin.Log.LogInfo(why + ", charge returned.");
        }

        internal static Pawn PawnOf(NetworkIdentity id) => id != null ? id.GetComponent<Pawn>() : null;

        // the NPC behind a recorded netId, looked up on the server first, then on the client
        internal static NpcBehaviour Npc(uint netId)
        {
            if (netId == 0) return null;
            // The server's table is checked first, then the client's, so this works on a host and
            // on a pure client.
            if (NetworkServer.active && NetworkServer.spawned.TryGetValue(netId, out NetworkIdentity spawned) && spawned != null) return spawned.GetComponent<NpcBehaviour>();
            if (NetworkClient.spawned.TryGetValue(netId, out NetworkIdentity known) && known != null) return known.GetComponent<NpcBehaviour>();
            return null;
        }

        /// <summary>
        /// The net id arrives as a float; zero or less means none, which Npc turns into null. For
        /// example, 12.4 gives 12.
        /// </summary>
        internal static uint Id(float f) => f <= 0f ? 0u : (uint)Mathf.RoundToInt(f);

        // a pawn that's not the caster, alive, and not an AI follower - so a teammate
        internal static bool Mate(Pawn p, Pawn caster) => p != null && p != caster && !p.IsDead && p.GetComponent<PawnAIFollower>() == null;

        // the teammate the caster's aim ray stops on, if any
        internal static Pawn AimedTeammate(Pawn caster, NetworkIdentity wand, float range)
        {
            if (caster == null) return null;
            PokeAim.Get(caster, out Vector3 point, out Vector3 dir);
            Combat.TargetHit hit = Combat.CastForTarget(caster.netIdentity, wand, point, dir, range, 0.5f);
            Pawn p = hit.Player != null ? hit.Player.GetComponentInParent<Pawn>() : null;
            return Mate(p, caster) ? p : null;
        }

        // a hit's payload - the game's OnHit won't take a second one while its hit flag is still up, so clear it first
        internal static void HitFresh(NpcBehaviour npc, int damage, Vector3 dir, float force, bool stun, NetworkIdentity caster)
        {
            if (npc == null || npc.IsKilled) return;
            // This is set back to true after the hit, so other collision hits this frame still see
            // the flag up.
            npc.CollisionHitThisFrame = false;
            // A zero direction would normalize to zero, so it points up instead.
            if (dir.sqrMagnitude < 0.0001f) dir = Vector3.up;
            // a protected body gets no shove, only the hit
            if (force > 0f && !Combat.IsProtectedNpc(npc)) npc.AddForce(dir.normalized * force);
            npc.OnHit(Mathf.Max(0, damage), dir.normalized, stun, caster);
            npc.CollisionHitThisFrame = true;
        }

        // moves an NPC together with its rigidbody, stopping it if it isn't kinematic
        internal static void MoveNpc(NpcBehaviour npc, Vector3 p)
        {
            if (npc == null) return;
            npc.transform.position = p;
            var rb = npc.Rigidbody;
            if (rb == null) return;
            // The body is moved as well as the transform, so the two agree.
            rb.position = p;
            // It stops here so the NPC doesn't carry its old momentum from the new spot.
            if (!rb.isKinematic) { rb.linearVelocity = Vector3.zero; rb.angularVelocity = Vector3.zero; }
        }

        // how far a ray gets before something stops it, never less than half a metre
        internal static float Reach(Vector3 from, Vector3 dir, float range, float radius, Transform casterRoot)
        { return Mathf.Max(0.5f, Combat.FreeDistance(from, dir, range, radius, casterRoot)); }

        // every distinct thing in a capsule from one point to another (breakables included) gets struck once
        internal static int Pierce(NetworkIdentity caster, Vector3 from, Vector3 to, float radius, int npcDamage, int playerDamage, int propDamage, float force, bool stun)
        {
            int n = 0;
            // Equal ends would normalize to zero, so the direction falls back to forward.
            Vector3 dir = to - from; if (dir.sqrMagnitude < 0.0001f) dir = Vector3.forward; dir.Normalize();
            foreach (Combat.Victim v in Combat.GatherCapsule(caster, from, to, radius, Combat.BreakValuables))
            {
                // NPCs take the fresh-hit path with a slight upward tilt. Everything else goes
                // through Combat.Strike and only counts when that reports a hit.
                if (v.Npc != null) { HitFresh(v.Npc, npcDamage, dir + Vector3.up * 0.15f, force, stun, caster); n++; }
                else if (Combat.Strike(v, caster, dir, npcDamage, playerDamage, propDamage, force)) n++;
            }
            return n;
        }

        // splash of a sphere centred at a point - npcs, players and breakables alike
        internal static int Blast(NetworkIdentity caster, Vector3 at, float radius, int npcDamage, int playerDamage, int propDamage, float force, float lift, bool stun)
        {
            int n = 0;
            foreach (Combat.Victim v in Combat.GatherSphere(caster, at, radius, Combat.BreakValuables))
            {
                // A victim at the very centre gets pushed forward.
                Vector3 away = v.Point - at; if (away.sqrMagnitude < 0.01f) away = Vector3.forward;
                // The push is never downward into the floor.
                away.y = Mathf.Max(0f, away.y);
                // With lift 0.5 and away (1,0,0), the kick is (1,0.5,0) normalized, about
                // (0.89,0.45,0).
                Vector3 kick = (away.normalized + Vector3.up * lift).normalized;
                if (v.Npc != null) { HitFresh(v.Npc, npcDamage, kick, force, stun, caster); n++; }
                else if (Combat.Strike(v, caster, kick, npcDamage, playerDamage, propDamage, force)) n++;
            }
            return n;
        }

        // the floor under the wanted spot, refused when there's a wall back to the caster (or a locked door) in the way - so nothing lands on the far side of a wall or out of the world
        internal static bool SafeSpot(Vector3 from, Vector3 want, Transform ignore, out Vector3 spot)
        {
            // On refusal, spot is left at the wanted point, not a floor point.
            spot = want;
            // The search for the floor reaches 2 units.
            if (!Decoys.OnFloor(want, 2f, out Vector3 floor)) return false;
            // Both ends are lifted one unit above the floor before the wall and door checks.
            if (Combat.BlockedByWall(from + Vector3.up, floor + Vector3.up, ignore)) return false;
            if (Combat.LockedDoorBetween(from + Vector3.up, floor + Vector3.up)) return false;
            spot = floor;
            return true;
        }

        // runs an action on the server after a short delay - ends with the round
        internal static void Later(float delay, Action act)
        {
            if (act == null) return;
            // The object owns its own lifetime; nothing needs to keep hold of it.
            new GameObject("MOD_W18Later").AddComponent<FriezaKitLater>().Init(delay, act);
        }

        // every live player's pawn within a radius
        internal static List<Pawn> PlayersNear(Vector3 at, float radius)
        {
            var found = new List<Pawn>();
            // Squared distances are compared, so no square root is taken.
            foreach (Pawn p in ShadowHelpers.Players()) if (p != null && !p.IsDead && (p.transform.position - at).sqrMagnitude <= radius * radius) found.Add(p);
            return found;
        }

        // one shared solid material per colour and glow, built once
        internal static Material Solid(Color c, float glow)
        {
            // The key is RGBA hex plus glow to two decimals, so white at 1.5 gives "FFFFFFFF1.50".
            // Glows that round the same share one material.
            string key = ColorUtility.ToHtmlStringRGBA(c) + glow.ToString("0.00");
            // A cached material that Unity has destroyed is built again.
            if (solids.TryGetValue(key, out Material m) && m != null) return m;
            m = Fx.Solid(c, glow, false);
            solids[key] = m;
            return m;
        }

        // a primitive without a collider or shadows, placed under a parent
        internal static GameObject Part(Transform parent, PrimitiveType type, Vector3 pos, Vector3 scale, Vector3 euler, Material mat)
        {
            GameObject go = GameObject.CreatePrimitive(type);
            // Destroy is deferred to the end of the frame, but the primitive never keeps a
            // collider.
            UnityEngine.Object.Destroy(go.GetComponent<Collider>());
            go.transform.SetParent(parent, false);
            go.transform.localPosition = pos;
            go.transform.localScale = scale;
            go.transform.localRotation = Quaternion.Euler(euler);
            Renderer r = go.GetComponent<Renderer>();
            r.sharedMaterial = mat;
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            r.receiveShadows = false;
            return go;
        }

        // a direction laid flat on the ground, forward when there's none left
        internal static Vector3 Flat(Vector3 v)
        {
            v.y = 0f;
            // A straight up or down vector has no flat part, so it gives forward.
            return v.sqrMagnitude < 1e-06f ? Vector3.forward : v.normalized;
        }

        static readonly Dictionary<string, Material> solids = new Dictionary<string, Material>();
    }

    // runs an action once after a delay, on the server, and goes away with the round - so a delayed step never lands after the game's reset
    internal class FriezaKitLater : MonoBehaviour
    {
        Action act;
        float at;

        public void Init(float delay, Action act)
        {
            this.act = act;
            // A negative delay counts as zero, which means it runs on the next Update.
            at = Time.time + Mathf.Max(0f, delay);
            RoundEvents.Started += Drop;
            RoundEvents.Ended += Drop;
        }

        /// <summary>
        /// The action is cleared first, so a round change can never let it run.
        /// </summary>
        void Drop() { act = null; if (this != null) Destroy(gameObject); }

        void Update()
        {
            if (Time.time < at) return;
            // The action is taken and cleared before running, so it runs at most once.
            Action a = act; act = null;
            // On a client the step is dropped without running, though the object still goes away.
            try { if (NetworkServer.active && a != null) a(); }
            catch (Exception e) { Plugin.Log.LogWarning("A delayed spell step failed: " + e.Message); }
            Destroy(gameObject);
        }

        void OnDestroy() { RoundEvents.Started -= Drop; RoundEvents.Ended -= Drop; }
    }
}
