/*
 * Five spells built on GokuKitSpell, plus two helper MonoBehaviours. Each Cast reads clamped
 * config and acts through Combat, NpcHold, door or teleport calls. It ends by calling Send with an
 * Fx code and a quaternion of packed numbers, or Refund with a reason when there is no valid
 * target. Each Effect override returns true only for its own code and plays the matching
 * ShigarakiFx visuals. Decay attaches ShigarakiRotRunner for damage over time, and Decay Wave
 * attaches ShigarakiWaveRunner to grow its hit radius frame by frame; both runners unsubscribe
 * from RoundEvents in OnDestroy.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Decay: an aimed enemy takes a hit and then rots for a few seconds. A player takes a
    // hit only with Friendly Fire switched on. Otherwise a breakable in reach crumbles.
    public class ShigarakiDecaySpell : GokuKitSpell
    {
        private const int DecayCode = Fx.ShigarakiDecayCode;

        protected override string Label { get { return "Decay"; } }

        protected override void Cast()
        {
            PokeAim.Get(casterPawn, out Vector3 origin, out Vector3 dir);
            Mirror.NetworkIdentity caster = NetworkcasterIdentity;
            float reach = Mathf.Clamp(Cfg.ShigarakiDecayReach.Value, 1f, 10f);

            // The result is checked in order: hostile npc, then player, then prop, and the first
            // branch that applies returns.
            Combat.TargetHit t = Combat.CastForTarget(caster, netIdentity, origin, dir, reach, 0.4f);

            if (t.Npc != null && !Combat.IsFriendlyNpc(t.Npc))
            {
                NpcBehaviour npc = t.Npc;
                // Cleared right before the hit, the same pattern the rot runner uses around each
                // OnHit.
                npc.CollisionHitThisFrame = false;
                Combat.HitNpc(npc, Mathf.Max(0, Cfg.ShigarakiDecayEnemyDamage.Value), dir, 1f, caster);
                float rotFor = Mathf.Clamp(Cfg.ShigarakiDecayDecaySeconds.Value, 0f, 30f);
                // A rot time of 0 skips the runner but still sends the effect, which then lasts
                // 0.5 s.
                if (rotFor > 0f)
                {
                    GameObject rot = new GameObject("MOD_ShigarakiRot");
                    rot.AddComponent<ShigarakiRotRunner>().Init(npc, caster, rotFor);
                }
                // x carries the npc netId so the client effect can follow it, and y the effect
                // length; z is 0 here, 1 for players and 2 for props.
                Send(DecayCode, npc.CenterPosition, new UnityEngine.Quaternion(npc.netId, rotFor + 0.5f, 0, 0));
                Plugin.Log.LogInfo("Decay on " + npc.name + ".");
                return;
            }
            if (t.Player != null)
            {
                // With friendly fire off, a player target refunds instead of falling through to
                // props.
                if (!Cfg.FriendlyFire.Value) { Refund("FriendlyFire is off"); return; }
                Combat.HitPlayer(t.Player, Mathf.Max(0, Cfg.ShigarakiDecayPlayerDamage.Value), 1f, dir, caster, true);
                Send(DecayCode, t.Point, new UnityEngine.Quaternion(0, 1f, 1f, 0));
                return;
            }

            // The prop hit by the aim comes first; otherwise the nearest breakable within 0.8 m of
            // the aim point.
            NetworkPhysicsPropDestroy target = t.Obstacle != null ? t.Obstacle.GetComponentInParent<NetworkPhysicsPropDestroy>() : null;
            if (target == null) target = Combat.NearestBreakable(t.Point, 0.8f, Combat.BreakValuables);
            if (target == null || !Combat.IsBreakable(target, Combat.BreakValuables))
            {
                Refund("nothing within reach to crumble");
                return;
            }
            // Read before DamageProp, so the effect position doesn't depend on the prop surviving
            // the hit.
            Vector3 center = Transmute.BoundsOf(target.gameObject).center;
            Combat.DamageProp(target, Mathf.Max(0, Cfg.ShigarakiDecayPropDamage.Value), Vector3.down, caster);
            Send(DecayCode, center, new UnityEngine.Quaternion(0, 1.2f, 2, 0));
            Plugin.Log.LogInfo("Decay crumbled " + target.name + ".");
        }

        protected override bool Effect(int code, Vector3 position, UnityEngine.Quaternion q)
        {
            if (code != DecayCode) return false;
            // x is turned back into an id with GokuKit.Id; z above 1.5 is set only by the prop
            // branch.
            ShigarakiFx.Decay(position, GokuKit.Id(q.x), q.y, q.z > 1.5f);
            Fx.PlaySound(Impact, position);
            return true;
        }
    }

    // The rot: one tick of damage a second until the time runs out, the npc dies, or the
    // round starts or ends. Server only.
    internal class ShigarakiRotRunner : MonoBehaviour
    {
        private NpcBehaviour npc;
        private Mirror.NetworkIdentity caster;
        /// <summary>
        /// until is the absolute end time, and next is the absolute time of the next tick.
        /// </summary>
        private float until;
        private float next;

        public void Init(NpcBehaviour npc, Mirror.NetworkIdentity caster, float seconds)
        {
            this.npc = npc;
            this.caster = caster;
            until = Time.time + seconds;
            // The first tick comes one second after Init: with 3 rot seconds, ticks fall at about
            // 1, 2 and 3 s, and the 0.05 s grace in Update usually keeps the last one.
            next = Time.time + 1f;
            RoundEvents.Started += Stop;
            RoundEvents.Ended += Stop;
        }

        /// <summary>
        /// The this != null check covers a runner already destroyed when a round event fires.
        /// </summary>
        private void Stop() { if (this != null) Destroy(gameObject); }

        private void Update()
        {
            if (!NetworkServer.active || npc == null || npc.IsKilled || Time.time > until + 0.05f)
            {
                Destroy(gameObject);
                return;
            }
            if (Time.time < next) return;
            // Stepping next by 1 instead of resetting it from Time.time keeps ticks on
            // whole-second steps when frames arrive late.
            next += 1f;
            npc.CollisionHitThisFrame = false;
            npc.OnHit(Mathf.Max(0, Cfg.ShigarakiDecayDecayPerSecond.Value), Vector3.zero, false, caster);
            npc.CollisionHitThisFrame = true;
        }

        /// <summary>
        /// Matches the subscriptions in Init, whichever path destroyed the runner.
        /// </summary>
        private void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
        }
    }

    // Menacing Aura: every monster nearby in sight (and not protected) is held in place for
    // a few seconds through NpcHold.
    public class ShigarakiAuraSpell : GokuKitSpell
    {
        private const int AuraCode = Fx.ShigarakiAuraCode;
        private const int DreadCode = Fx.ShigarakiDreadCode;

        protected override string Label { get { return "Menacing Aura"; } }

        protected override void Cast()
        {
            float radius = Mathf.Clamp(Cfg.ShigarakiAuraRadius.Value, 2f, 40f);
            float seconds = Mathf.Clamp(Cfg.ShigarakiAuraSeconds.Value, 0.5f, 30f);
            // The line-of-sight test starts 1.5 m above the caster's position.
            Vector3 eye = casterPawn.transform.position + Vector3.up * 1.5f;
            // Sent before the loop, so the aura plays even if no monster is held; x carries the
            // radius and y the caster netId.
            Send(AuraCode, casterPawn.transform.position,
                new UnityEngine.Quaternion(radius, casterPawn.netId, 0, 0));
            int n_ = 0;
            foreach (NpcBehaviour npc in Combat.FindEnemies(casterPawn.transform.position, radius))
            {
                if (npc == null || npc.IsKilled || Combat.IsProtectedNpc(npc)) continue;
                if (Combat.BlockedByWall(eye, npc.CenterPosition, casterPawn.transform, npc.transform)) continue;
                // Monsters that NpcHold.Add refuses are neither counted nor shown.
                if (!NpcHold.Add(npc, "ShigarakiDread", seconds)) continue;
                // At most 24 dread effects are sent per cast, but every held monster still counts
                // in n_.
                if (n_ < 24) Send(DreadCode, npc.CenterPosition,
                    new UnityEngine.Quaternion(npc.netId, seconds, 0, 0));
                n_++;
            }
            Plugin.Log.LogInfo("Menacing Aura froze " + n_ + " monster(s) for " + seconds.ToString("0.#") + "s.");
        }

        protected override bool Effect(int code, Vector3 position, UnityEngine.Quaternion q)
        {
            if (code == AuraCode) { ShigarakiFx.Aura(position, q.x); return true; }
            if (code == DreadCode) { ShigarakiFx.Dread(GokuKit.Id(q.x), q.y); return true; }
            return false;
        }
    }

    // Decay Door: a locked door aimed at is forced open by the server and crumbles on the
    // clients. Keyed-lock doors want the KeyedDoors switch on.
    public class ShigarakiDoorSpell : GokuKitSpell
    {
        private const int DoorCode = Fx.ShigarakiDoorCode;

        protected override string Label { get { return "Decay Door"; } }

        protected override void Cast()
        {
            PokeAim.Get(casterPawn, out Vector3 origin, out Vector3 dir);
            float reach = Mathf.Clamp(Cfg.ShigarakiDoorReach.Value, 1f, 15f);
            LockableDoor door = AimedDoor(origin, dir, reach);
            if (door == null) { Refund("no door within reach"); return; }
            // The checks run in this order, each with its own refund reason, and a keyed door
            // passes only with KeyedDoors on.
            if (!door.IsLocked) { Refund("that door isn't locked"); return; }
            if (door.Frozen) { Refund("that door is frozen shut"); return; }
            if (door.lockState.needsKey && !Cfg.ShigarakiDoorKeyedDoors.Value)
            { Refund("that door needs a key (KeyedDoors is off)"); return; }

            door.ServerForceUnlock();
            Bounds b = Transmute.BoundsOf(door.gameObject);
            // The bounds extents go in x, y and z, and the caster netId in w, which Effect
            // resolves through Named.
            Send(DoorCode, b.center,
                new UnityEngine.Quaternion(b.extents.x, b.extents.y, b.extents.z, casterPawn.netId));
            Plugin.Log.LogInfo("Decay Door: " + door.name + " crumbled open.");
        }

        // The first door the aim ray hits before a wall, else the door nearest the ray.
        private LockableDoor AimedDoor(Vector3 origin, Vector3 dir, float reach)
        {
            // All layers are tested and triggers ignored; hits are sorted because RaycastAll gives
            // no distance order.
            RaycastHit[] hits = Physics.RaycastAll(origin, dir, reach, ~0, QueryTriggerInteraction.Ignore);
            System.Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
            float wall = reach;
            foreach (RaycastHit hit in hits)
            {
                // The caster's own colliders are skipped.
                if (hit.collider == null || hit.collider.transform.IsChildOf(casterPawn.transform)) continue;
                LockableDoor d = hit.collider.GetComponentInParent<LockableDoor>();
                if (d != null) return d;
                // The first non-passable collider that isn't a door ends the ray search and marks
                // the wall distance.
                if (!Combat.IsPassable(hit.collider, casterPawn.transform)) { wall = hit.distance; break; }
            }
            // Fallback over every door in the scene: its bounds center must project onto the ray
            // between 0 and wall + 1 m and lie within 1.6 m of it. For example, a center 3 m ahead
            // and 1 m to the side is taken unless another door is nearer.
            LockableDoor best = null;
            float bestMiss = 1.6f;
            foreach (LockableDoor d in UnityEngine.Object.FindObjectsByType<LockableDoor>(FindObjectsSortMode.None))
            {
                if (d == null) continue;
                Vector3 c = Transmute.BoundsOf(d.gameObject).center;
                float along = Vector3.Dot(c - origin, dir);
                if (along < 0f || along > wall + 1f) continue;
                float off = Vector3.Distance(origin + dir * along, c);
                if (off < bestMiss) { bestMiss = off; best = d; }
            }
            return best;
        }

        protected override bool Effect(int code, Vector3 position, UnityEngine.Quaternion q)
        {
            if (code != DoorCode) return false;
            ShigarakiFx.DoorRot(position, new Vector3(q.x, q.y, q.z), Named(q.w));
            Fx.PlaySound(Impact, position);
            return true;
        }
    }

    // Warp Gate: aim and step between two gates.
    public class ShigarakiWarpSpell : GokuKitSpell
    {
        private const int WarpCode = Fx.ShigarakiWarpCode;

        protected override string Label { get { return "Warp Gate"; } }

        protected override void Cast()
        {
            PokeAim.Get(casterPawn, out Vector3 origin, out Vector3 dir);
            float longest = Mathf.Clamp(Cfg.ShigarakiWarpRange.Value, 3f, 80f);
            float dist = Combat.FreeDistance(origin, dir, longest, 0.2f, casterPawn.transform);
            // The wanted spot sits 0.6 m short of the free distance: a wall at 10 m gives 9.4 m.
            Vector3 want = origin + dir * Mathf.Max(0f, dist - 0.6f);

            Vector3 dest = Vector3.zero;
            bool found = false;
            // Up to six tries, each 1 m further back along the flattened aim; a spot is accepted
            // once Decoys.OnFloor finds ground there and no locked door or wall lies between the
            // aim origin and it.
            for (float back = 0f; back < 6f && !found; back += 1f)
            {
                Vector3 aim2 = want - DomainHelpers.Flat(dir).normalized * back;
                if (Decoys.OnFloor(aim2, 3.5f, out Vector3 g) && !Combat.LockedDoorBetween(origin, g + Vector3.up)
                    && !Combat.BlockedByWall(origin, g + Vector3.up * 1.2f, casterPawn.transform, null)) { dest = g; found = true; }
            }
            // A squared distance under 4 means the spot is within 2 m of the caster, which also
            // refunds.
            if (!found || (dest - casterPawn.transform.position).sqrMagnitude < 4f)
            { Refund("no spot to warp to there"); return; }

            // The start position is kept before the teleport so gates can be shown at both ends.
            Vector3 first = casterPawn.transform.position;
            casterPawn.SvTeleport(dest, false, false);
            // The start is the position, and the destination rides in the quaternion's x, y and z;
            // Effect ignores w.
            Send(WarpCode, first, new UnityEngine.Quaternion(dest.x, dest.y, dest.z, casterPawn.netId));
            Plugin.Log.LogInfo("Warp Gate: " + Vector3.Distance(first, dest).ToString("0.#") + " m.");
        }

        protected override bool Effect(int code, Vector3 position, UnityEngine.Quaternion q)
        {
            if (code != WarpCode) return false;
            ShigarakiFx.Gate(position);
            ShigarakiFx.Gate(new Vector3(q.x, q.y, q.z));
            return true;
        }
    }

    // Decay Wave: a shockwave out from the caster over the configured seconds. As the rim
    // expands, everything it reaches is struck once: enemies, players, and breakables.
    public class ShigarakiWaveSpell : GokuKitSpell
    {
        private const int WaveCode = Fx.ShigarakiWaveCode;

        protected override string Label { get { return "Decay Wave"; } }

        protected override void Cast()
        {
            float r = Mathf.Clamp(Cfg.ShigarakiWaveRadius.Value, 2f, 40f);
            float secs = Mathf.Clamp(Cfg.ShigarakiWaveSeconds.Value, 0.2f, 10f);
            // The center is the floor found below a point 0.5 m above the caster, with 3 passed to
            // FloorBelow.
            Vector3 center = Combat.FloorBelow(casterPawn.transform.position + Vector3.up * 0.5f, casterPawn.transform, 3f);
            GameObject go = new GameObject("MOD_ShigarakiWave");
            go.AddComponent<ShigarakiWaveRunner>().Init(NetworkcasterIdentity, casterPawn.transform, center, r, secs);
            // x is the radius and y the seconds, so the client wave grows at the same pace as the
            // runner's rim.
            Send(WaveCode, center, new UnityEngine.Quaternion(r, secs, 0, 0));
            Plugin.Log.LogInfo("Decay Wave: " + r.ToString("0") + " m.");
        }

        protected override bool Effect(int code, Vector3 position, UnityEngine.Quaternion q)
        {
            if (code != WaveCode) return false;
            ShigarakiFx.Wave(position, q.x, q.y);
            Fx.PlaySound(Impact, position);
            return true;
        }
    }

    // The expanding rim: each victim is struck once, within a height band around the floor.
    internal class ShigarakiWaveRunner : MonoBehaviour
    {
        private Mirror.NetworkIdentity caster;
        private Transform casterRoot;
        private Vector3 c;
        private float radius;
        private float seconds;
        private float t;
        /// <summary>
        /// Keys of victims already struck; each is hit at most once per wave.
        /// </summary>
        private readonly HashSet<UnityEngine.Object> seen = new HashSet<UnityEngine.Object>();

        public void Init(Mirror.NetworkIdentity caster, Transform casterRoot, Vector3 center, float radius, float seconds)
        {
            this.caster = caster;
            this.casterRoot = casterRoot;
            c = center;
            this.radius = radius;
            this.seconds = seconds;
            RoundEvents.Started += Stop;
            RoundEvents.Ended += Stop;
        }

        private void Stop() { if (this != null) Destroy(gameObject); }

        private void Update()
        {
            if (!NetworkServer.active) { Destroy(gameObject); return; }
            t += Time.deltaTime;
            // The rim grows linearly: radius 10 over 2 s is 5 m after 1 s, and the clamp holds
            // full radius once t passes seconds.
            float rim = radius * Mathf.Clamp01(t / seconds);
            // Gathered around a point 1 m above the center, reaching 0.5 m past the rim.
            foreach (Combat.Victim v in Combat.GatherSphere(caster, c + Vector3.up, rim + 0.5f, Combat.BreakValuables))
            {
                // Victims more than 3 m above or 2 m below the center are skipped without being
                // marked, so they can still be struck if they enter the band later.
                if (seen.Contains(v.Key) || v.Point.y > c.y + 3f || v.Point.y < c.y - 2f) continue;
                // Blocked victims are not marked either and are tested again on later frames.
                if (Combat.BlockedByWall(c + Vector3.up * 0.6f, v.Point, casterRoot, v.Root)) continue;
                seen.Add(v.Key);
                Vector3 d = DomainHelpers.Flat(v.Point - c);
                // A victim straight above the center gets forward as its push direction, so a zero
                // vector is never normalized.
                if (d.sqrMagnitude < 0.01f) d = Vector3.forward;
                if (v.Npc != null) v.Npc.CollisionHitThisFrame = false;
                // The push is the flat outward direction tilted up by 0.3 and renormalized.
                Combat.Strike(v, caster, (d.normalized + Vector3.up * 0.3f).normalized,
                    Mathf.Max(0, Cfg.ShigarakiWaveEnemyDamage.Value), Mathf.Max(0, Cfg.ShigarakiWavePlayerDamage.Value),
                    Mathf.Max(0, Cfg.ShigarakiWavePropDamage.Value), 3f);
            }
            // The last frame still strikes at full radius before the runner ends.
            if (t >= seconds) Destroy(gameObject);
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
        }
    }
}
