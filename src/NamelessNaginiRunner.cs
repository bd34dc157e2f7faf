using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using UnityEngine.AI;
using YAPYAP;
using Object = UnityEngine.Object;
namespace JujutsuWand {
    // A journey started by Name Nagini: a snake leaves the caster and follows a set of path points, end
    // to end, toward a monster. It lives on the server: it takes an InputLock and a Hurtbox hit hook, so the
    // body stays put while the snake travels and a hit on the body ends it; clients only get the path points
    // and the effects. Ends when it reaches a monster and bites, or there's nowhere left to go. Gone with the round.
    internal class NamelessNaginiRunner : MonoBehaviour {
        /// <summary>
        /// SetPath cuts any longer path to this many points, and each point goes out as its own
        /// SvPoint call. A cut path ends early, so the snake stops at its last kept point.
        /// </summary>
        const int MaxPoints = 24;
        /// <summary>
        /// One runner per caster. For returns null once the runner has ended or its object is
        /// destroyed.
        /// </summary>
        static readonly Dictionary<Pawn, NamelessNaginiRunner> Active = new Dictionary<Pawn, NamelessNaginiRunner>();
        public static NamelessNaginiRunner For(Pawn p) {
            if (p != null && Active.TryGetValue(p, out var r) && r != null && !r.ended) return r;
            return null;
        }

        /// <summary>
        /// Gives null when there is no path, when needComplete is set and the path is partial, or
        /// when there are fewer than two corners. Otherwise it keeps the corners up to the first
        /// locked door, checked between points raised 0.4 above each corner pair.
        /// </summary>
        public static Vector3[] Path(Vector3 from, Vector3 to, bool needComplete) {
            var np = new NavMeshPath();
            if (!NavMesh.CalculatePath(from, to, NavMesh.AllAreas, np)) return null;
            if (needComplete && np.status != NavMeshPathStatus.PathComplete) return null;
            var c = np.corners;
            if (c == null || c.Length < 2) return null;
            var pts = new List<Vector3> { c[0] };
            for (int i = 1; i < c.Length; i++) {
                if (Combat.LockedDoorBetween(c[i - 1] + Vector3.up * 0.4f, c[i] + Vector3.up * 0.4f)) break;
                pts.Add(c[i]);
            }
            // A door right after the first corner leaves one point, and that counts as no path.
            return pts.Count < 2 ? null : pts.ToArray();
        }

        /// <summary>
        /// Sum of segment lengths, e.g. (0,0,0) to (3,0,4) to (3,0,10) gives 5 + 6 = 11. An array
        /// with one point gives 0.
        /// </summary>
        public static float Length(Vector3[] p) {
            float l = 0f;
            for (int i = 1; i < p.Length; i++) l += Vector3.Distance(p[i - 1], p[i]);
            return l;
        }

        // The shortest route we can make out to a living monster around the caster, with it as the target.
        public static Vector3[] PathToMonster(Vector3 start, float range, out NpcBehaviour target) {
            target = null;
            Vector3[] best = null;
            // A monster inside range whose walking route is 1.5 times range or longer is never
            // chosen, e.g. range 10 skips routes of 15 or more. On a tie the first one found
            // stays.
            float bestLen = range * 1.5f;
            foreach (var npc in Combat.FindEnemies(start, range)) {
                if (npc == null || npc.netIdentity == null || Combat.IsProtectedNpc(npc)) continue;
                // The monster's spot is snapped to the navmesh within 2.5. A monster with no
                // navmesh near it is skipped.
                if (!NavMesh.SamplePosition(npc.transform.position, out var hit, 2.5f, NavMesh.AllAreas)) continue;
                var p = Path(start, hit.position, true);
                if (p == null) continue;
                float len = Length(p);
                if (len >= bestLen) continue;
                bestLen = len;
                best = p;
                target = npc;
            }
            return best;
        }

        NamelessNaginiSpell spell;
        Pawn caster;
        uint casterId;
        NetworkIdentity casterIdentity;
        NpcBehaviour target;
        Vector3[] path;
        float[] dist;
        float s, speed, until, nextRepath;
        Vector3 lastTargetPos;
        int castId, version;
        bool locked, hooked, bodyHit, ended;
        Vector3 head;

        /// <summary>
        /// The path must hold at least one point, since path[0] is read. Speed is clamped to 1..20
        /// and duration to 2..60 seconds.
        /// </summary>
        public static void Begin(NamelessNaginiSpell spell, Pawn caster, Vector3[] path, NpcBehaviour target) {
            var run = new GameObject("MOD_NamelessNagini").AddComponent<NamelessNaginiRunner>();
            run.spell = spell; run.caster = caster; run.casterId = caster.netId; run.casterIdentity = caster.netIdentity;
            run.target = target;
            run.castId = NamelessShared.NextId();
            run.speed = Mathf.Clamp(Cfg.NamelessNaginiSpeed.Value, 1f, 20f);
            float seconds = Mathf.Clamp(Cfg.NamelessNaginiSeconds.Value, 2f, 60f);
            run.until = Time.time + seconds;
            run.nextRepath = Time.time + 1f;
            run.lastTargetPos = target != null ? target.transform.position : Vector3.zero;
            run.head = path[0];
            Active[caster] = run;
            // Each flag is set only after its step succeeds, so End undoes only what was actually
            // taken.
            try {
                caster.InputLock++;
                run.locked = true;
                if (caster.Hurtbox != null) { caster.Hurtbox.HitEvent += run.OnBodyHit; run.hooked = true; }
            } catch (Exception e) { Plugin.Log.LogWarning("Nagini: " + e.Message); }
            RoundEvents.Started += run.OnRound;
            RoundEvents.Ended += run.OnRound;
            // The start goes out before the points SetPath sends, so clients know the cast before
            // its path arrives.
            spell.SvStart(run.casterId, run.castId, run.speed, seconds, run.head);
            run.SetPath(path);
            Plugin.Log.LogInfo($"Nagini: slithering {Length(path):0.#}m" + (target != null ? " toward " + target.name + "." : " the way you aimed."));
        }

        /// <summary>
        /// Progress restarts at 0 on the new path. The bumped version lets clients tell this path's
        /// points from the previous one's. dist holds running totals, e.g. segments 5 and 6 give
        /// {0, 5, 11}.
        /// </summary>
        void SetPath(Vector3[] p) {
            if (p.Length > MaxPoints) { var cut = new Vector3[MaxPoints]; Array.Copy(p, cut, MaxPoints); p = cut; }
            path = p;
            dist = new float[p.Length];
            for (int i = 1; i < p.Length; i++) dist[i] = dist[i - 1] + Vector3.Distance(p[i - 1], p[i]);
            s = 0f;
            version++;
            for (int i = 0; i < p.Length; i++) spell.SvPoint(castId, i, p.Length, version, p[i]);
        }

        void OnBodyHit() { bodyHit = true; }
        /// <summary>
        /// The null check covers the handler firing after Unity has destroyed this object.
        /// </summary>
        void OnRound() { if (this != null) End("the round changed"); }

        /// <summary>
        /// Point at distance d along the path. With dist {0, 5, 11} and d = 8, it lies halfway
        /// between points 1 and 2. Past the end it is the last point, and a zero-length segment
        /// gives its end point.
        /// </summary>
        Vector3 At(float d) {
            if (d <= 0f) return path[0];
            for (int i = 1; i < path.Length; i++) {
                if (d <= dist[i]) {
                    float segLen = dist[i] - dist[i - 1];
                    return Vector3.Lerp(path[i - 1], path[i], segLen > 0.0001f ? (d - dist[i - 1]) / segLen : 1f);
                }
            }
            return path[path.Length - 1];
        }

        void Update() {
            if (ended) return;
            if (!NetworkServer.active || spell == null) { End("the wand is gone"); return; }
            try {
                if (caster == null || caster.IsDead) { End("your body fell"); return; }
                if (bodyHit) { End("your body was hit"); return; }
                // the body being grabbed or knocked down while the snake's off somewhere: don't leave it locked.
                if (caster.GrabbedByNpcLocks > 0 || (caster.Blackboard != null && caster.Blackboard.IsRagdollMode)) { End("your body was knocked down"); return; }
                if (Time.time >= until) { End("time's up"); return; }
                s += speed * Time.deltaTime;
                head = At(s);
                // the snake's head bites whatever's there first: any monster close to its head, else the target itself.
                foreach (var npc in Combat.FindEnemies(head + Vector3.up * 0.4f, 1.4f)) {
                    if (npc == null || npc.IsKilled || Combat.IsProtectedNpc(npc)) continue;
                    Bite(npc); return;
                }
                if (target != null && !target.IsKilled) {
                    var d = target.transform.position - head;
                    d.y = 0f;
                    // Horizontal gap under 2.2 and height gap under 2.5, e.g. 2 across and 2 up
                    // still bites.
                    if (d.sqrMagnitude < 2.2f * 2.2f && Mathf.Abs(target.transform.position.y - head.y) < 2.5f) { Bite(target);  return; }
                }
                // Worked out before the repath, so a fresh path set this frame returns before any
                // end check.
                bool atEnd = s >= dist[dist.Length - 1];
                // a monster that's still moving gets a fresh path from the head, or the snake would arrive
                // somewhere it no longer is.
                if (target != null && !target.IsKilled && Time.time >= nextRepath) {
                    nextRepath = Time.time + 1f;
                    // Repaths at most once a second, and only after the target has moved more than
                    // 2.5 since the last path to it. A partial path is accepted here.
                    if ((target.transform.position - lastTargetPos).sqrMagnitude > 2.5f * 2.5f
                        && NavMesh.SamplePosition(target.transform.position, out var thit, 2.5f, NavMesh.AllAreas)) {
                        lastTargetPos = target.transform.position;
                        var np = Path(head, thit.position, false);
                        if (np != null) { SetPath(np); return; }
                    }
                }
                // With no live target the snake runs out its path and then ends.
                if (target == null || target.IsKilled) { if (atEnd) End("nothing to bite out there"); return; }
                if (atEnd) End("the way is blocked");
            } catch (Exception e) { Plugin.Log.LogError("Nagini failed: " + e); End("error"); }
        }

        /// <summary>
        /// The hit direction is flattened. When the head sits right on the monster's center,
        /// forward is used instead. Poison applies only when both damage and seconds come out above
        /// 0.
        /// </summary>
        void Bite(NpcBehaviour npc) {
            var dir = npc.CenterPosition - head; dir.y = 0f;
            NamelessShared.Hit(npc, Cfg.NamelessNaginiBiteDamage.Value, dir.sqrMagnitude > 0.0001f ? dir.normalized : Vector3.forward, 2f, casterIdentity);
            int pd = Mathf.Max(0, Cfg.NamelessNaginiPoisonDamage.Value);
            float pt = Mathf.Clamp(Cfg.NamelessNaginiPoisonSeconds.Value, 0f, 60f);
            if (pd > 0 && pt > 0f)
                OrochimaruDotRunner.Begin(npc, null, null, casterIdentity, pd, 1f, false, pt, 1f, "Nagini's poison");
            spell.SvBite(castId, npc.CenterPosition);
            End("it bit " + npc.name);
        }

        /// <summary>
        /// Runs once. InputLock never drops below 0. Failures while unhooking are swallowed so the
        /// end effect and the destroy still happen.
        /// </summary>
        public void End(string why) {
            if (ended) return;
            ended = true;
            try {
                if (locked && caster != null) caster.InputLock = Mathf.Max(0, caster.InputLock - 1);
                if (hooked && caster != null && caster.Hurtbox != null) caster.Hurtbox.HitEvent -= OnBodyHit;
            } catch (Exception) {}
            locked = false; hooked = false;
            try { if (spell != null && NetworkServer.active) spell.SvEnd(castId, casterId, head); } catch (Exception) {}
            Plugin.Log.LogInfo("Nagini over (" + why + ").");
            Object.Destroy(gameObject);
        }

        /// <summary>
        /// The Active entry is removed only while it still points to this runner, so a newer runner
        /// for the same caster keeps its entry.
        /// </summary>
        void OnDestroy() {
            RoundEvents.Started -= OnRound;
            RoundEvents.Ended -= OnRound;
            if (!ended) End("cleanup");
            if (caster != null && Active.TryGetValue(caster, out var r) && r == this) Active.Remove(caster);
        }
    }
}
