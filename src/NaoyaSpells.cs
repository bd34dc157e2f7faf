using Mirror;
using System;
using UnityEngine;
using UnityEngine.AI;
using YAPYAP;

namespace JujutsuWand {
        // ---------------------------------------------------------------------------------
        // Naoya — aiming and placement helpers shared by the Naoya spells.
        // ---------------------------------------------------------------------------------
        internal static class NaoyaAim {
            // What the caster's aim hits within range: a living monster, or else a
            // breakable prop, together with the point struck.
            public static void Target(Spell spell, Pawn caster, NetworkIdentity casterId,
                                      float range, out NpcBehaviour npc, out NetworkPhysicsPropDestroy prop,
                                      out Vector3 point) {
                // A monster wins over a prop. A dead monster, or one with no network identity, is
                // dropped and the struck obstacle is checked for a breakable prop instead.
                Vector3 origin, aim;
                PokeAim.Get(caster, out origin, out aim);
                Combat.TargetHit hit = Combat.CastForMonster(casterId, spell.netIdentity, origin, aim, range, 0.8f);
                npc = hit.Npc; prop = null; point = hit.Point;
                if (npc != null && (npc.IsKilled || npc.netIdentity == null)) npc = null;
                if (npc == null && hit.Obstacle != null) {
                    var breakable = hit.Obstacle.GetComponentInParent<NetworkPhysicsPropDestroy>();
                    if (Combat.IsBreakable(breakable, Combat.BreakValuables)) prop = breakable;
                }
            }

            // The nearest monster in a cone ahead of the caster's aim, with no wall in between.
            public static NpcBehaviour InFront(Pawn caster, float range) {
                // The cone keeps dot ≥ 0.6 between the unit aim and the direction to the monster,
                // about 53° either side. Anything closer than 0.01m is skipped to avoid dividing
                // by zero.
                Vector3 origin, aim;
                PokeAim.Get(caster, out origin, out aim);
                NpcBehaviour best = null;
                float bestDist = float.MaxValue;
                foreach (NpcBehaviour npc in Combat.FindEnemies(origin, range)) {
                    if (npc == null || npc.netIdentity == null || Combat.IsPlayerControlled(npc)) continue;
                    Vector3 to = npc.CenterPosition - origin;
                    float dist = to.magnitude;
                    if (dist < 0.01f || Vector3.Dot(to / dist, aim) < 0.6f) continue;
                    if (Combat.BlockedByWall(origin, npc.CenterPosition, caster.transform, npc.transform)) continue;
                    if (dist < bestDist) { bestDist = dist; best = npc; }
                }
                return best;
            }

            // An object's own size: half its footprint from its bounds, clamped to 0.3-2.5m.
            public static float RadiusOf(GameObject go) {
                // For example, extents of 1.2 × 0.4 give 1.2. A tiny prop is raised to 0.3.
                Bounds b = Transmute.BoundsOf(go);
                float span = Mathf.Max(b.extents.x, b.extents.z); // half the footprint
                return Mathf.Clamp(span, 0.3f, 2.5f);
            }

            // A free spot on a ring just outside the target's footprint, tried first on
            // the side the caster comes from and then further round. A spot has to be on
            // the floor, outside the footprint, on roughly the same level, in sight of the
            // target's centre and with room to stand. False when no spot qualifies.
            public static bool SpotNear(Vector3 feet, Vector3 center, float radius, Vector3 from,
                Transform casterRoot, Transform victimRoot, out Vector3 spot) {
                // Direction the caster is coming from, flattened.
                Vector3 inward = DomainHelpers.Flat(from - feet);
                // If the caster stands on the target's spot, the search starts facing world
                // forward.
                if (inward.sqrMagnitude < 0.01f) inward = Vector3.forward;
                // Example: radius 1 puts the ring at 1.9m. A snapped spot closer than 0.9m is
                // treated as inside the footprint.
                float distance = radius + 0.9f; // just outside the target's body
                // The angles alternate sides, moving away from the caster's approach. 180° is
                // tried last, directly behind the target.
                float[] angles = new float[] { 0f, 35f, -35f, 70f, -70f, 110f, -110f, 150f, -150f, 180f };
                for (int i = 0; i < angles.Length; i++) {
                    Vector3 candidate;
                    if (!Decoys.OnFloor(feet + Quaternion.Euler(0f, angles[i], 0f) * inward * distance, 1.2f, out candidate)) continue;
                    Vector3 flat = candidate - feet; flat.y = 0f;
                    if (flat.magnitude < radius * 0.6f + 0.3f) continue; // inside the footprint
                    if (Mathf.Abs(candidate.y - feet.y) > 2.5f) continue; // a different level
                    if (Combat.BlockedByWall(center, candidate + Vector3.up * 0.9f, casterRoot, victimRoot)) continue;
                    if (Combat.HeadroomAbove(candidate + Vector3.up * 0.1f, casterRoot, 1.9f) < 1.8f) continue; // no room to stand

                    spot = candidate;
                    return true;
                }
                // On failure, spot is set to feet only so that the out parameter has a value.
                // Callers go by the return value.
                spot = feet;
                return false;
            }

            // Teleports the pawn and reports whether it actually arrived (within 1m,
            // ignoring height).
            public static bool Teleport(Pawn pawn, Vector3 dest) {
                if (pawn == null) return false;
                pawn.SvTeleport(dest, false, true);
                // Only the horizontal gap counts, so a floor snap after the teleport isn't read as
                // a failure.
                Vector3 gap = pawn.transform.position - dest;
                gap.y = 0f;
                return gap.sqrMagnitude <= 1f;
            }

            public static void Refund(Spell spell, string what, string why) {
                if (spell == null) return;
                // Returns chargePerCast charges (at least 1, and 1 without spell data), never more
                // than MaxCharges.
                spell.SetCurrentCharges(Mathf.Min(spell.MaxCharges, spell.currentCharges + Mathf.Max(1, spell.spellData != null ? spell.spellData.chargePerCast : 1)));
                Plugin.Log.LogInfo(what + ": " + why + ", charge returned.");
            }

            // The path re-cut into `count` evenly spaced points along its length, the
            // last one on the final corner.
            public static Vector3[] Resample(Vector3[] corners, int count) {
                float[] dist = new float[corners.Length];
                for (int i = 1; i < corners.Length; i++) dist[i] = dist[i - 1] + Vector3.Distance(corners[i - 1], corners[i]);
                float total = dist[corners.Length - 1];
                var result = new Vector3[count];
                int seg = 1;
                for (int i = 0; i < count; i++) {
                    float t = total * (i + 1) / count;
                    while (seg < corners.Length - 1 && dist[seg] < t) seg++;
                    float segLen = dist[seg] - dist[seg - 1];
                    // A zero-length segment snaps to its far end instead of dividing by zero.
                    float f = segLen > 0.0001f ? Mathf.Clamp01((t - dist[seg - 1]) / segLen) : 1f;
                    result[i] = Vector3.Lerp(corners[seg - 1], corners[seg], f);
                }
                return result;
            }
        }

        // Keeps a hold on a monster for a while and lets go when the time is up, the
        // monster dies or the round starts or ends.
        internal class NaoyaHoldRunner : MonoBehaviour {
            NpcBehaviour npc;
            string key;
            float until;

            public static void Begin(NpcBehaviour npc, string key, float seconds) {
                var go = new GameObject("MOD_NaoyaHold");
                var r = go.AddComponent<NaoyaHoldRunner>();
                r.npc = npc;
                r.key = key;
                r.until = Time.time + seconds;
                RoundEvents.Started += r.End;
                RoundEvents.Ended += r.End;
            }

            void End() { if (this != null) Destroy(gameObject); }

            void Update() {
                // Also ends off the server, and OnDestroy then calls Release there too.
                if (!NetworkServer.active || npc == null || npc.IsKilled || Time.time >= until) Destroy(gameObject);
            }

            void OnDestroy() {
                RoundEvents.Started -= End;
                RoundEvents.Ended -= End;
                // Let go of the monster.
                if (npc != null) NpcHold.Release(npc, key);
            }
        }

    // ---------------------------------------------------------------------------------
    // Naoya — Projection Sorcery: run along the floor path in a series of hops, ending
    // right next to the aimed monster or breakable prop, or at the aimed point if there
    // is nothing there. The hops are run on the server.
    // ---------------------------------------------------------------------------------
    public class NaoyaProjectionSpell : Spell {
        /// <summary>
        /// A custom effect code, cast to SpellEffectType and caught in the RPC override before the
        /// base handler.
        /// </summary>
        const int NaoyaHop = Fx.NaoyaHopCode;

        // Instant on purpose: the run itself is the delay.
        public override bool IsInstantCast { get { return true; } }

        protected override void Awake() {
            // Must run before base.Awake so the base sees the spell data.
            if (spellData == null) spellData = SpellDataStore.Get(this); // fall back to the stored spell data
            base.Awake();
        }

        public override void OnSpellActivate() {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            try {
                Transform t = casterPawn.transform;
                float range = Mathf.Clamp(Cfg.NaoyaProjectionRange.Value, 3f, 100f);
                NpcBehaviour npc; NetworkPhysicsPropDestroy prop; Vector3 point;
                NaoyaAim.Target(this, casterPawn, NetworkcasterIdentity, range, out npc, out prop, out point);
                Vector3 from = t.position;

                Vector3 goal;
                bool placed;
                if (npc != null) {
                    placed = NaoyaAim.SpotNear(npc.transform.position, npc.CenterPosition,
                                               NaoyaAim.RadiusOf(npc.gameObject), from, t,
                                               npc.transform, out goal);
                } else if (prop != null) {
                    // A breakable: a spot on the ring around it, measured from the floor
                    // beneath its centre.
                    Bounds pb = Transmute.BoundsOf(prop.gameObject);
                    Vector3 ccenter = pb.center;
                    // The ring is built around the floor found within 3m below the prop's centre,
                    // so a prop on a shelf is reached from the floor.
                    placed = NaoyaAim.SpotNear(Combat.FloorBelow(ccenter, t, 3f), ccenter, NaoyaAim.RadiusOf(prop.gameObject), from, t, prop.transform, out goal);
                } else {
                    // Nothing caught: land just short of the aimed point, on the floor.
                    Vector3 look, aim;
                    PokeAim.Get(casterPawn, out look, out aim);
                    // Lands 0.6m back along the aim from the hit point, so it is not inside the
                    // surface. The floor is searched up to 6m down, then snapped within 2.5m.
                    placed = Decoys.OnFloor(Combat.FloorBelow(point - aim * 0.6f, t, 6f), 2.5f, out goal);
                }
                if (!placed) {
                    NaoyaAim.Refund(this, "Projection Sorcery", "nowhere to stand there");
                    return;
                }

                Vector3 startAt = from;
                NavMeshHit hit0;
                // If no navmesh is within 2.5m, the raw position is used as the start.
                if (NavMesh.SamplePosition(from, out hit0, 2.5f, NavMesh.AllAreas)) startAt = hit0.position;
                var path = new NavMeshPath();
                // A partial path is accepted and runs as far as the floor goes. Only a failed path
                // or one with fewer than 2 corners is refused.
                if (!NavMesh.CalculatePath(startAt, goal, NavMesh.AllAreas, path)
                    || path.corners == null || path.corners.Length < 2) {
                    NaoyaAim.Refund(this, "Projection Sorcery", "no way there");
                    return;
                }

                Vector3[] corners = path.corners;
                // A path that ends within 2m of the caster goes nowhere.
                if (Vector3.Distance(corners[corners.Length - 1], from) < 2f) { NaoyaAim.Refund(this, "Projection Sorcery", "already there"); return; }

                // At least 4 hops, and 2 corners are guaranteed above, which is what Resample
                // needs.
                int hops = Mathf.Clamp(Cfg.NaoyaProjectionHops.Value, 4, 48);
                float seconds = Mathf.Clamp(Cfg.NaoyaProjectionSeconds.Value, 0.2f, 5f);

                // The path corners, cut into evenly spaced waypoints and walked by the
                // hop runner over the set time.
                Vector3[] waypoints = NaoyaAim.Resample(corners, hops);
                var runner = new GameObject("MOD_NaoyaHops").AddComponent<NaoyaHopRunner>();
                runner.Init(this, casterPawn, waypoints, seconds);
                Plugin.Log.LogInfo(string.Format("Projection Sorcery: {0} hops over {1:0.#}m",
                    hops, Vector3.Distance(from, corners[corners.Length - 1])) + (path.status == NavMeshPathStatus.PathComplete ? "."
                    : " (as far as the floor goes)."));
            } catch (Exception e) { Plugin.Log.LogError("Projection Sorcery failed: " + e); }
        }

        // Each hop is played on every machine through the effect RPC.
        public void SvHop(Pawn caster, Vector3 at, int index, int count) {
            // x holds the caster netId as a float, exact up to 16,777,216. y and z hold the hop
            // index and count.
            RpcPlayEffect((SpellEffectType)NaoyaHop, at, new Quaternion(caster.netId, index, count, 0f));
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation) {
            if ((int)effectType == NaoyaHop) {
                // The index and count are rounded back from float. If netId lookup fails, the
                // caster identity's pawn is used instead.
                Fx.NaoyaHop(Who.Named(rotation.x, NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null), position, Mathf.RoundToInt(rotation.y), Mathf.RoundToInt(rotation.z));
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
