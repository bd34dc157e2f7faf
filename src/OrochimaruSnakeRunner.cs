using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using UnityEngine.AI;
using YAPYAP;

namespace JujutsuWand
{
    // ============================================================
    //  GIANT SNAKE - server-side behaviour node
    // ============================================================
    //  It rises out at a spot, then hunts the nearest monster within its reach, coils round that
    //  one monster, squeezes on a fixed cadence, breaks every prop its body passes through,
    //  releases, and hunts again until its time is up.
    //
    //  A monster in its coils is held with `NpcHold` for as long as the squeezing goes on, and is
    //  let go the instant the snake releases it or sinks.
    // ============================================================

    internal class OrochimaruSnakeRunner : MonoBehaviour
    {
        /// <summary>
        /// One runner per spell instance; an entry is removed only by the runner it points at, so a
        /// replaced runner's teardown cannot drop its successor.
        /// </summary>
        private static readonly Dictionary<OrochimaruGiantSnakeSpell, OrochimaruSnakeRunner> Active =
            new Dictionary<OrochimaruGiantSnakeSpell, OrochimaruSnakeRunner>();

        // How long the head pauses on the spot before the snake parts ways from the ground.
        public const float EruptDelay = 0.6f;

        // The head crawls along the walkable ground rather than gliding at a fixed height: that is
        // the whole point of having it follow NavMesh paths instead of a straight vector.
        private const float Speed = 7f;

        // Three squeezes per monster: a fixed number rather than rising forever so the damage is
        // always a known, small amount and the snake always comes free to chase the next target.
        private const int SqueezesPerTarget = 3;

        private string holdKey;
        /// <summary>
        /// Built lazily from the instance ID so each snake holds monsters under its own key and
        /// releasing one never frees a monster another snake still holds.
        /// </summary>
        private string HoldKey { get { return holdKey ?? (holdKey = "OrochimaruSnake" + GetInstanceID()); } }

        private OrochimaruGiantSnakeSpell spell;
        private Pawn caster;
        private NetworkIdentity casterId;

        private Vector3 anchor;      // Where it emerged.
        private Vector3 head;        // Where the head actually is.

        private float eruptAt;
        private float until;
        private bool erupted;

        // Head-crawl: a queue of waypoints walked in a straight segment at a time, so it hops
        // between corners rather than tunnelling across the map.
        private readonly Queue<Vector3> path = new Queue<Vector3>();
        private bool moving;
        private Vector3 segFrom, segTo;
        private float segEnd;

        private NpcBehaviour chase;       // The monster it is heading for, if any.
        private NpcBehaviour squeezing;   // The monster currently in its coils.
        private bool coiled;
        private int squeezes;
        private float nextSqueeze;
        private float nextThink;

        private readonly NavMeshPath navPath = new NavMeshPath();

        private bool sunk;
        private int hits;

        public static void Begin(OrochimaruGiantSnakeSpell spell, Pawn caster, NetworkIdentity casterId, Vector3 spot)
        {
            // Casting again while one's already out retracts the old one and raises a fresh one.
            OrochimaruSnakeRunner prev;
            // The old runner is sunk before the new one is registered, so its OnDestroy sees a
            // different runner in the table and leaves the new entry alone.
            if (Active.TryGetValue(spell, out prev) && prev != null) prev.Sink();

            var go = new GameObject("MOD_GiantSnake");
            var runner = go.AddComponent<OrochimaruSnakeRunner>();
            runner.spell = spell;
            runner.caster = caster;
            runner.casterId = casterId;
            runner.anchor = spot;
            runner.head = spot;
            runner.eruptAt = Time.time + EruptDelay;
            var duration = Mathf.Clamp(Cfg.GiantSnakeDuration.Value, 3f, 600f);
            // The lifetime counts from the eruption, not the cast: with the 0.6s delay and the 3s
            // floor, a snake lasts at least 3.6s after casting.
            runner.until = runner.eruptAt + duration;
            Active[spell] = runner;

            spell.SvErupt(spot, EruptDelay, duration,
                Mathf.Clamp(Cfg.GiantSnakeSize.Value, 0.3f, 3f));
            Plugin.Log.LogInfo($"Summoning: Giant Snake: bursting out {Vector3.Distance(caster.transform.position, spot):0.#}m away for {duration:0}s.");
        }

        private void Update()
        {
            // Runs only on the server; on a client, or once the spell object is gone, the runner
            // removes itself.
            if (!NetworkServer.active || spell == null) { Destroy(gameObject); return; }

            try
            {
                float now = Time.time;

                if (!erupted)
                {
                    if (now < eruptAt) return;
                    erupted = true;
                    // The eruption blast hits once, at the anchor, when the delay has passed; the
                    // radius is kept to 0.5 to 12.
                    hits += Combat.SmashArea(casterId, anchor,
                        Mathf.Clamp(Cfg.GiantSnakeEruptRadius.Value, 0.5f, 12f),
                        Cfg.GiantSnakeEruptEnemyDamage.Value, Cfg.GiantSnakeEruptPlayerDamage.Value,
                        Cfg.GiantSnakeEruptPropDamage.Value, 14f, 1.4f);
                    // Gives a 0.7s pause after bursting out before the first hunt.
                    nextThink = now + 0.7f;
                    return;
                }

                // Time up or caster gone ends everything, even in the middle of a squeeze or a
                // crawl.
                if (now >= until || caster == null) { Sink(); return; }

                // While coiled, nothing else runs: no crawling and no new target until the squeeze
                // ends.
                if (coiled) { Squeeze(now); return; }

                if (moving)
                {
                    if (now < segEnd) return;
                    moving = false;
                    var prev = head;
                    head = segTo;
                    // Props are smashed per finished segment, along the straight line from corner
                    // to corner.
                    SmashPath(prev, head);
                    if (path.Count > 0) { NextSegment(); return; }
                    Arrived(now);
                    return;
                }

                if (now >= nextThink) Think(now);
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Summoning: Giant Snake failed: " + e);
                // Any exception sinks the snake, so a held monster is never left stuck in NpcHold.
                Sink();
            }
        }

        /// <summary>
        /// Read on each use, so a config change takes effect mid-life; kept to the same range used
        /// at the eruption.
        /// </summary>
        private float Size { get { return Mathf.Clamp(Cfg.GiantSnakeSize.Value, 0.3f, 3f); } }
        private float Interval { get { return Mathf.Clamp(Cfg.GiantSnakeSqueezeInterval.Value, 0.3f, 10f); } }

        // ------------------------------------------------------------------
        //  DECIDING
        // ------------------------------------------------------------------

        private static Vector3 Flat(Vector3 v) { v.y = 0f; return v; }

        private static bool Squeezable(NpcBehaviour npc)
        {
            // Dead or protected monsters are never coiled; the same check ends a squeeze part-way
            // if the target stops qualifying.
            return npc != null && !npc.IsKilled && !Combat.IsProtectedNpc(npc);
        }

        // Precise arrival: the head has to actually be against something before the coil starts. A
        // snake-head whose centre is still two metres away from its target swings its coil at thin
        // air and the squeeze lands on nothing.
        private void Arrived(float now)
        {
            if (Squeezable(chase))
            {
                var flat = Flat(chase.transform.position - head);
                // Arrival tolerance is 3.2 x size on the flat, looser than the 2.6 x size used to
                // coil in place from Think, so a path that stops 1.4 x size short still counts as
                // arrived.
                if (flat.magnitude < 3.2f * Size)
                {
                    squeezing = chase;
                    coiled = true;
                    squeezes = 0;
                    nextSqueeze = now + EruptDelay;
                    // The first hold covers the whole run plus 0.5s: with the default interval
                    // clamped to 0.3..10, e.g. 0.6 + 1 x 3 + 0.5 = 4.1s when the interval is 1s.
                    NpcHold.Add(squeezing, HoldKey, EruptDelay + Interval * SqueezesPerTarget + 0.5f);
                    spell.SvSqueeze(squeezing, 0);
                    return;
                }
            }
            chase = null;
            nextThink = now + 0.4f;
        }

        private void Squeeze(float now)
        {
            // Three squeezes done, or the target dead or protected, releases the coil.
            if (!Squeezable(squeezing) || squeezes >= SqueezesPerTarget) { EndSqueeze(now); return; }
            if (now < nextSqueeze) return;

            nextSqueeze = now + Interval;
            squeezes++;

            Combat.HitNpc(squeezing, Mathf.Max(0, Cfg.GiantSnakeSqueezeDamage.Value),
                Vector3.up, 2f, casterId);

            var crush = Mathf.Max(0, Cfg.GiantSnakePropDamage.Value);
            // Prop crushing around the victim is skipped entirely at zero damage.
            if (crush > 0)
                Combat.SmashObjects(casterId, squeezing.CenterPosition, 1.8f * Size, crush, 5f, false);

            hits++;
            // A kill ends the coil at once, without waiting for the next beat.
            if (squeezing.IsKilled) { EndSqueeze(now); return; }

            // Refresh rather than extend from scratch every beat, so the hold can only ever spring
            // open on its own a short grace after the last squeeze actually ran.
            NpcHold.Add(squeezing, HoldKey, Interval + EruptDelay);
            spell.SvSqueeze(squeezing, squeezes);
        }

        private void EndSqueeze(float now)
        {
            // The release uses this snake's own key, so holds from other sources stay in place.
            if (squeezing != null) NpcHold.Release(squeezing, HoldKey);
            squeezing = null;
            coiled = false;
            chase = null;
            squeezes = 0;
            nextThink = now + 0.3f;
            if (spell != null) spell.SvRelease(head);
        }

        private void Think(float now)
        {
            // Set first so that even a scan that finds nothing waits 1.6s before trying again.
            nextThink = now + 1.6f;

            var reach = Mathf.Clamp(Cfg.GiantSnakeReach.Value, 3f, 60f);
            var hasCaster = caster != null && !caster.IsDead;

            // Scan around where it emerged and around the caster, in one combined, de-duplicated
            // list, then sort it by distance from the head.
            var list = new List<NpcBehaviour>(Combat.FindEnemies(anchor, reach));
            if (hasCaster)
                foreach (var n in Combat.FindEnemies(caster.transform.position, reach))
                    if (!list.Contains(n)) list.Add(n);
            list.RemoveAll(n => !Squeezable(n));
            list.Sort((a, b) =>
            {
                var da = (a.transform.position - head).sqrMagnitude;
                return da.CompareTo((b.transform.position - head).sqrMagnitude);
            });

            // Coil in place if something is close enough; otherwise set off toward whoever's
            // nearest that a path can be found to at all.
            foreach (var n in list)
            {
                var flat = Flat(n.transform.position - head).magnitude;
                // Close on the flat and within 2.5m in height counts as already against it, so no
                // path is needed.
                if (flat < 2.6f * Size && Mathf.Abs(n.transform.position.y - head.y) < 2.5f)
                { chase = n; Arrived(now); return; }
                // The first monster, nearest first, with a reachable path wins; unreachable nearer
                // ones are skipped.
                if (PathTo(n.transform.position, 1.4f * Size)) { chase = n; return; }
            }
            chase = null;

            var target = hasCaster ? caster.transform.position : anchor;
            // More than 10m from a living caster (100 = 10 squared) sends it back toward the
            // caster instead of wandering.
            if (hasCaster && (target - head).sqrMagnitude > 100f)
            { PathTo(target, 3f); return; }

            for (int i = 0; i < 4; i++)
            {
                Vector2 flat = UnityEngine.Random.insideUnitCircle * 6f;
                var c = head + new Vector3(flat.x, 0f, flat.y);
                // A wander spot is kept only if it lies within reach of the anchor or of the
                // target.
                if ((c - anchor).sqrMagnitude > reach * reach && (c - target).sqrMagnitude > reach * reach) continue;

                // Up to four random tries; if all fail it stays put until the next Think.
                if (Decoys.OnFloor(c, 2f, out Vector3 landed) && PathTo(landed, 0f)) return;
            }
        }

        private bool PathTo(Vector3 target, float stopShort)
        {
            // If the head is not over the floor, the raw position is used as the path start.
            if (!Decoys.OnFloor(head, 2f, out Vector3 from)) from = head;
            if (!Decoys.OnFloor(target, 2.5f, out Vector3 to)) return false;
            if (!NavMesh.CalculatePath(from, to, NavMesh.AllAreas, navPath)) return false;
            if (navPath.status == NavMeshPathStatus.PathInvalid) return false;

            var c = navPath.corners;
            if (c == null || c.Length < 2) return false;

            float whole = 0f;
            for (int i = 1; i < c.Length; i++) whole += Vector3.Distance(c[i - 1], c[i]);
            // Paths longer than 35m are refused, so it never sets off on long detours.
            if (whole > 35f) return false;

            // The route is cut stopShort before the end; e.g. a 10m path with a 1.4 stop at size 1
            // walks 8.6m, and anything under 0.4m is not worth moving.
            var wanted = Mathf.Max(0f, whole - stopShort);
            if (wanted < 0.4f) return false;

            path.Clear();
            float walked = 0f;
            for (int i = 1; i < c.Length; i++)
            {
                var leg = Vector3.Distance(c[i - 1], c[i]);
                if (walked + leg >= wanted)
                {
                    // A zero-length leg takes the corner itself.
                    float along = leg > 0.0001f ? (wanted - walked) / leg : 1f;
                    path.Enqueue(Vector3.Lerp(c[i - 1], c[i], along));
                    break;
                }
                walked += leg;
                path.Enqueue(c[i]);
            }
            if (path.Count == 0) return false;
            NextSegment();
            return true;
        }

        private void NextSegment()
        {
            segFrom = head;
            segTo = path.Dequeue();
            // Speed grows with the square root of size: size 4 would double it, and clamped size 3
            // gives about 12.1m/s. Each segment lasts at least 0.2s.
            var time = Mathf.Max(0.2f, Vector3.Distance(segFrom, segTo) / (Speed * Mathf.Sqrt(Size)));
            segEnd = Time.time + time;
            moving = true;
            spell.SvMove(segFrom, segTo, time);
        }

        // ------------------------------------------------------------------
        //  CRUSHING
        // ------------------------------------------------------------------

        // Everything the head passes through gets struck.
        private void SmashPath(Vector3 from, Vector3 to)
        {
            var crush = Mathf.Max(0, Cfg.GiantSnakePropDamage.Value);
            var bodyR = 0.9f * Size;
            var low = from + Vector3.up * 0.5f;
            var high = to + Vector3.up * 0.5f;

            foreach (var v in Combat.GatherCapsule(casterId, low, high, bodyR, false))
            {
                var dir = Flat(v.Point - from);
                // Take out the part along the direction of travel, so whatever is struck is
                // shoved aside off the snake's line rather than forwards.
                var dt = Flat(to - from);
                // With no horizontal travel (a purely vertical segment) the offset is left
                // unprojected.
                if (dt.sqrMagnitude > 0.0001f) dir = Vector3.ProjectOnPlane(dir, dt.normalized);
                // Something exactly on the line is thrown straight up, plus the 0.4 upward lift.
                var forward = (dir.sqrMagnitude > 0.0001f ? dir.normalized : Vector3.up)
                              + Vector3.up * 0.4f;

                if (v.Npc != null)
                {
                    // Never of its own target: the coil already has that one.
                    if (v.Npc != chase && v.Npc != squeezing && !Combat.IsProtectedNpc(v.Npc)
                        && Combat.Strike(v, casterId, forward, 10,
                            0, 0, 7f))
                        hits++;
                }
                else if ((v.Prop != null || v.Body != null) && crush > 0)
                {
                    if (Combat.Strike(v, casterId, forward, 0, 0, crush, 7f))
                        hits++;
                }
            }
        }

        // ------------------------------------------------------------------
        //  CLEARING UP
        // ------------------------------------------------------------------

        private void Sink()
        {
            // Guards against a double sink, since both Update and OnDestroy can reach here.
            if (sunk) return;
            sunk = true;
            if (squeezing != null) NpcHold.Release(squeezing, HoldKey);
            squeezing = null;
            coiled = false;
            try { if (spell != null) spell.SvSink(head); }
            catch (Exception) { }
            Destroy(gameObject);
        }

        private void OnDestroy()
        {
            // A repeat release in case the object is destroyed other than through Sink.
            if (squeezing != null) NpcHold.Release(squeezing, HoldKey);
            OrochimaruSnakeRunner cur;
            if (spell != null && Active.TryGetValue(spell, out cur) && cur == this) Active.Remove(spell);
            // When the object is destroyed without Sink (scene unload, server stop), the sink is
            // still sent once while the server is up.
            if (!sunk && NetworkServer.active && spell != null)
            {
                sunk = true;
                try { spell.SvSink(head); }
                catch (Exception) { }
            }
            Plugin.Log.LogInfo($"Summoning: Giant Snake went back underground ({hits} hit(s)).");
        }
    }
}
