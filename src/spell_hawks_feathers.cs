/*
 * Five feather spells built on GokuKitSpell. In each one, Cast does the gameplay and calls Send
 * with an effect code, a position and a Quaternion used as four plain numbers. Effect runs on the
 * receiving side and returns true only for that spell's own codes, turning those numbers back into
 * HawksFx visuals. Feather Save hands each monster to a HawksDragRunner, and Feather Storm starts
 * a HawksStormRunner. Each runner is a MonoBehaviour on its own GameObject that acts every frame
 * while NetworkServer is active. It destroys itself when its work ends, when its subject is gone,
 * or when a round starts or ends.
 */
using BepInEx.Logging;
using Mirror;
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // FEATHER BLADES - a fan of feathers cast along the aim. Each feather
    // looks for its own target and hits on its own.
    public class HawksFeatherBladesSpell : GokuKitSpell
    {
        protected override string Label { get { return "Feather Blades"; } }

        protected override void Cast()
        {
            Vector3 eye, aim;
            PokeAim.Get(casterPawn, out eye, out aim);
            Vector3 tip;
            // Only the visual start uses the wand tip when one is found; every hit test below
            // still starts at the eye.
            Vector3 from = PokeAim.WandTip(this, out tip) ? tip : eye;

            NetworkIdentity cid = NetworkcasterIdentity;
            // The feather count is clamped to 1–24, the half-spread to 0–60 degrees and the range
            // to 3–80.
            int count = Mathf.Clamp(Cfg.HawksFeatherBladesCount.Value, 1, 24);
            float spread = Mathf.Clamp(Cfg.HawksFeatherBladesSpread.Value, 0f, 60f);
            float range = Mathf.Clamp(Cfg.HawksFeatherBladesRange.Value, 3f, 80f);

            int hit = 0;
            // Each feather gets one target search and one effect. The effect's delay is i × 0.035
            // seconds, so with 12 feathers the last starts 0.385 seconds after the first.
            for (int i = 0; i < count; i++)
            {
                // t runs evenly from 0 to 1 across the feathers, so the yaws span -spread to
                // +spread. With count 5 and spread 20, the yaws are -20, -10, 0, 10 and 20, each
                // with up to ±1.5 degrees of jitter. A single feather gets t = 0.5, which is
                // straight along the aim.
                float t = count == 1 ? 0.5f : (float)i / (count - 1);
                float yaw = Mathf.Lerp(-spread, spread, t) + Random.Range(-1.5f, 1.5f);
                // Pitches each feather up to 3 degrees up or down around the horizontal side axis.
                float lift = Random.Range(-3f, 3f);
                Vector3 side = Vector3.Cross(Vector3.up, aim);
                // When the aim is almost straight up or down, the cross product nearly vanishes,
                // so the pawn's right vector is used instead.
                if (side.sqrMagnitude < 0.0001f) side = casterPawn.transform.right;
                // Yaw is applied around world up first, then the pitch around the side axis worked
                // out from the unrotated aim.
                Vector3 dir = Quaternion.AngleAxis(lift, side.normalized)
                    * (Quaternion.AngleAxis(yaw, Vector3.up) * aim);

                Combat.TargetHit h = Combat.CastForTarget(cid, netIdentity, eye, dir, range, 0.15f);
                if (h.Npc != null)
                {
                    // Each feather lands on its own - none of them waits out an
                    // earlier one's hit this frame.
                    h.Npc.CollisionHitThisFrame = false;
                    Combat.HitNpc(h.Npc, Mathf.Max(0, Cfg.HawksFeatherBladesEnemyDamage.Value), dir, 3f, cid);
                    hit++;
                }
                else if (h.Player != null)
                {
                    // Players are only hurt with friendly fire on, and they are never counted in
                    // hit.
                    if (Cfg.FriendlyFire.Value)
                        Combat.HitPlayer(h.Player, Mathf.Max(0, Cfg.HawksFeatherBladesPlayerDamage.Value), 2f, dir, cid, false);
                }
                else if (h.Obstacle != null)
                {
                    NetworkPhysicsPropDestroy prop = h.Obstacle.GetComponentInParent<NetworkPhysicsPropDestroy>();
                    // Only props that Combat.IsBreakable accepts under the BreakValuables setting
                    // take damage and count as hits.
                    if (prop != null && Combat.IsBreakable(prop, Combat.BreakValuables))
                    {
                        Combat.DamageProp(prop, Mathf.Max(0, Cfg.HawksFeatherBladesPropDamage.Value), dir * 3f, cid);
                        hit++;
                    }
                }

                // Rotation.xyz is where the feather starts, w its delay, so the
                // burst spreads out instead of landing all at once.
                Send(Fx.HawksBladesCode, h.Point,
                    new Quaternion(from.x, from.y, from.z, i * 0.035f));
            }
            Plugin.Log.LogInfo($"Feather Blades: {count} feathers, {hit} hit.");
        }

        protected override bool Effect(int code, Vector3 position, Quaternion q)
        {
            if (code != Fx.HawksBladesCode) return false;
            // The start point is worked out again on the receiving side from the origin sent in
            // xyz.
            HawksFx.Blade(PokeAim.StartPoint(this, new Vector3(q.x, q.y, q.z)), position, q.w);
            return true;
        }
    }

    // FEATHER SAVE - drags the nearest monsters in front of you away from
    // you and leaves them stunned.
    public class HawksFeatherSaveSpell : GokuKitSpell
    {
        protected override string Label { get { return "Feather Save"; } }

        protected override void Cast()
        {
            Vector3 eye, aim;
            PokeAim.Get(casterPawn, out eye, out aim);
            Vector3 me = casterPawn.transform.position;
            // Holds the flattened aim direction; the cone test measures angles from it, so only
            // monsters in front of the caster are chosen.
            Vector3 backward = DomainHelpers.Flat(aim).normalized;
            float radius = Mathf.Clamp(Cfg.HawksFeatherSaveRange.Value, 2f, 40f);
            // cone is the largest allowed angle from the aim, so 45 gives a 90-degree wedge, and
            // 180 takes every direction.
            float cone = Mathf.Clamp(Cfg.HawksFeatherSaveCone.Value, 5f, 180f);

            var chosen = new List<NpcBehaviour>();
            foreach (NpcBehaviour npc in Combat.FindEnemies(me, radius))
            {
                if (npc == null || npc.IsKilled || Combat.IsProtectedNpc(npc)) continue;
                Vector3 to = DomainHelpers.Flat(npc.transform.position - me);
                // Monsters within 0.5 m (a squared length of 0.25) skip the angle test, so one
                // standing on the caster is still eligible.
                if (to.sqrMagnitude > 0.25f && Vector3.Angle(backward, to) > cone) continue;
                if (Combat.BlockedByWall(eye, npc.CenterPosition, casterPawn.transform, npc.transform)) continue;
                chosen.Add(npc);
            }
            // Nearest first.
            chosen.Sort((a, b) =>
            {
                // Sorted by squared 3D distance; no square root is needed to compare.
                Vector3 da = a.transform.position - me, db = b.transform.position - me;
                return da.sqrMagnitude.CompareTo(db.sqrMagnitude);
            });

            // max is clamped to 1–12. A monster whose drag fails does not use up a slot, so the
            // next nearest is tried.
            int max = Mathf.Clamp(Cfg.HawksFeatherSaveMaxMonsters.Value, 1, 12);
            int dragged = 0;
            foreach (NpcBehaviour npc in chosen)
            {
                if (dragged >= max) break;
                // Begin returns false when no landing spot is found or the hold is refused. The
                // 0.8 sent as y just below matches HawksDragRunner.DragSeconds.
                if (!HawksDragRunner.Begin(npc, casterPawn.transform.position,
                    Cfg.HawksFeatherSaveDistance.Value, Cfg.HawksFeatherSaveStunSeconds.Value, NetworkcasterIdentity))
                    continue;
                // Rotation.x is the monster dragged, z the caster.
                Send(Fx.HawksSaveCode,
                    casterPawn.transform.position + Vector3.up,
                    new Quaternion((float)npc.netId, 0.8f, (float)casterPawn.netId, 0f));
                dragged++;
            }

            // The cast is refunded only if not a single monster was dragged.
            if (dragged == 0) { Refund("no monster in front of you"); return; }
            Plugin.Log.LogInfo($"Feather Save: dragged {dragged} monster(s) away.");
        }

        protected override bool Effect(int code, Vector3 position, Quaternion q)
        {
            if (code != Fx.HawksSaveCode) return false;
            HawksFx.Swarm(position, GokuKit.Id(q.x), q.y);
            return true;
        }
    }

    // Server-only: drags one monster away from the caster along the ground,
    // then leaves it stunned.
    internal class HawksDragRunner : MonoBehaviour
    {
        /// <summary>
        /// The drag takes 0.8 seconds, and the stun is counted on top of it.
        /// </summary>
        public const float DragSeconds = 0.8f;

        /// <summary>
        /// key names this runner's NpcHold entry; OnDestroy releases it.
        /// </summary>
        NpcBehaviour npc;
        string key;
        Vector3 from, to;
        /// <summary>
        /// t is the time since the drag began; stun is the clamped stun length.
        /// </summary>
        float t, stun;
        NetworkIdentity caster;
        bool landed;

        public static bool Begin(NpcBehaviour npc, Vector3 casterPos, float distance, float stun, NetworkIdentity caster)
        {
            if (npc == null) return false;
            Vector3 start = npc.transform.position;
            Vector3 away = DomainHelpers.Flat(start - casterPos);
            // A monster standing level with the caster has no away direction, so it is pushed
            // toward world forward.
            if (away.sqrMagnitude < 0.01f) away = Vector3.forward;
            away.Normalize();
            distance = Mathf.Clamp(distance, 1f, 40f);

            Vector3 end = start;
            bool found = false;
            // Steps down from the full distance 1 m at a time and keeps the first spot that has no
            // wall, no locked door and a floor within 1.5. So the farthest clear spot wins:
            // distance 6 tries 6, 5, 4, 3 and 2, while 2.5 tries 2.5 and 1.5. Both line checks run
            // 1 m above the ground.
            for (float d = distance; d >= 1.5f; d--)
            {
                Vector3 candidate = start + away * d;
                if (Combat.BlockedByWall(start + Vector3.up, candidate + Vector3.up, null, npc.transform)) continue;
                if (Combat.LockedDoorBetween(start + Vector3.up, candidate + Vector3.up)) continue;
                if (!Decoys.OnFloor(candidate, 1.5f, out end)) continue;
                found = true;
                break;
            }
            // When no spot is found, nothing is held and no runner is created.
            if (!found) return false;

            string k = "HawksDrag" + npc.netId.ToString();
            // The hold lasts the drag, plus the clamped stun, plus 0.2 seconds: a stun of 3 gives
            // 4.0 seconds, a little longer than the runner's own 3.8. If Add refuses the hold,
            // nothing is created.
            if (!NpcHold.Add(npc, k, DragSeconds + Mathf.Clamp(stun, 0f, 10f) + 0.2f)) return false;

            var r = new GameObject("MOD_HawksDrag").AddComponent<HawksDragRunner>();
            r.npc = npc; r.key = k; r.from = start; r.to = end;
            r.stun = Mathf.Clamp(stun, 0f, 10f); r.caster = caster;
            // These handlers are removed again in OnDestroy.
            RoundEvents.Started += r.Stop; RoundEvents.Ended += r.Stop;
            return true;
        }

        /// <summary>
        /// Unity's null check is true for a destroyed component, so a late round event does
        /// nothing.
        /// </summary>
        void Stop() { if (this != null) Destroy(gameObject); }

        void Update()
        {
            // Ending early still runs OnDestroy, which releases the hold.
            if (!NetworkServer.active || npc == null || npc.IsKilled) { Destroy(gameObject); return; }
            t += Time.deltaTime;
            // u runs from 0 to 1 over DragSeconds.
            float u = Mathf.Clamp01(t / DragSeconds);

            if (!landed)
            {
                // Ease-in-out across the ground with a small hop.
                float e = u * u * (3f - 2f * u);
                Vector3 at = Vector3.Lerp(from, to, e) + Vector3.up * Mathf.Sin(e * Mathf.PI) * 1.2f;
                // On the last drag frame the monster snaps to the exact landing point instead of
                // the eased position.
                GojoShared.MoveNpc(npc, u >= 1f ? to : at);
                if (u >= 1f)
                {
                    landed = true;
                    npc.CollisionHitThisFrame = false;
                    npc.OnStunned();
                }
                return;
            }
            // t keeps counting from the start of the drag, so the runner lives stun seconds after
            // landing.
            if (t >= DragSeconds + stun) Destroy(gameObject);
        }

        void OnDestroy()
        {
            RoundEvents.Started -= Stop; RoundEvents.Ended -= Stop;
            if (npc != null) NpcHold.Release(npc, key);
        }
    }

    // FIERCE WINGS - lets the caster fly for a while. Everyone gets the same
    // message; the bearer's own client drives the flight.
    public class HawksFierceWingsSpell : GokuKitSpell
    {
        protected override string Label { get { return "Fierce Wings"; } }

        protected override void Cast()
        {
            // Packs the duration (2–600 s) in x, the speed (1–40) in y, the climb (0.5–30) in z
            // and the caster netId in w.
            float seconds = Mathf.Clamp(Cfg.HawksFierceWingsDuration.Value, 2f, 600f);
            casterPawn.NotifyTeleported();
            Send(Fx.HawksWingsCode, casterPawn.transform.position,
                new Quaternion(seconds, Mathf.Clamp(Cfg.HawksFierceWingsSpeed.Value, 1f, 40f),
                    Mathf.Clamp(Cfg.HawksFierceWingsClimb.Value, 0.5f, 30f), (float)casterPawn.netId));
            Plugin.Log.LogInfo($"Fierce Wings: flying for {seconds:0}s.");
        }

        protected override bool Effect(int code, Vector3 position, Quaternion q)
        {
            if (code != Fx.HawksWingsCode) return false;
            // An unknown bearer still returns true, so the code counts as handled and nothing
            // plays.
            Pawn bearer = Named(q.w);
            if (bearer == null) return true;
            // The bearer drives its own flight; everyone else just
            // sees the wing FX.
            if (bearer.isLocalPlayer) CrackFlight.Begin(bearer, q.x, q.y, q.z);
            HawksFx.Wings(bearer, q.x);
            return true;
        }
    }

    // FEATHER SEARCH - every monster inside the range is marked for everyone
    // for a while.
    public class HawksFeatherSearchSpell : GokuKitSpell
    {
        protected override string Label { get { return "Feather Search"; } }

        protected override void Cast()
        {
            // The radius is clamped to 5–150 and the mark time to 1–120 seconds.
            float radius = Mathf.Clamp(Cfg.HawksFeatherSearchRadius.Value, 5f, 150f);
            float seconds = Mathf.Clamp(Cfg.HawksFeatherSearchSeconds.Value, 1f, 120f);
            Vector3 me = casterPawn.transform.position;
            Send(Fx.HawksSearchCode, me + Vector3.up,
                new Quaternion(radius, seconds, (float)casterPawn.netId, 0f));

            // Sorted nearest first, so the 32-mark cap keeps the closest monsters.
            List<NpcBehaviour> found = Combat.FindEnemies(me, radius);
            found.Sort((a, b) =>
            {
                Vector3 da = a.transform.position - me, db = b.transform.position - me;
                return da.sqrMagnitude.CompareTo(db.sqrMagnitude);
            });
            int marked = 0;
            foreach (NpcBehaviour npc in found)
            {
                // Past 32 marks the rest are skipped, and killed monsters do not use up a slot.
                // The z stagger is marked × 0.05, so the 32nd mark starts 1.55 seconds in.
                if (npc == null || npc.IsKilled || marked >= 32) continue;
                Send(Fx.HawksMarkCode, npc.CenterPosition,
                    new Quaternion((float)npc.netId, seconds, marked * 0.05f, 0f));
                marked++;
            }
            Plugin.Log.LogInfo($"Feather Search: {marked} monster(s) marked for {seconds:0}s.");
        }

        protected override bool Effect(int code, Vector3 position, Quaternion q)
        {
            if (code == Fx.HawksSearchCode)
            {
                HawksFx.Scatter(position, q.x);
                return true;
            }
            if (code == Fx.HawksMarkCode)
            {
                // GokuKit.Id turns the float sent in x back into the monster's id; y is the mark
                // time and z the stagger.
                uint id = GokuKit.Id(q.x);
                SaiRevealFx.Reveal(id, q.y, HawksFx.Red);
                HawksFx.Marker(id, q.y, q.z);
                return true;
            }
            return false;
        }
    }

    // FEATHER STORM - a storm of feathers around the bearer for a few
    // seconds, hitting everything caught in it.
    public class HawksFeatherStormSpell : GokuKitSpell
    {
        protected override string Label { get { return "Feather Storm"; } }

        protected override void Cast()
        {
            float seconds = Mathf.Clamp(Cfg.HawksFeatherStormDuration.Value, 1f, 30f);
            float radius = Mathf.Clamp(Cfg.HawksFeatherStormRadius.Value, 2f, 25f);
            // Init has to follow AddComponent right away: before it, caster is null and Update
            // would destroy the runner.
            new GameObject("MOD_HawksStorm").AddComponent<HawksStormRunner>().Init(casterPawn, NetworkcasterIdentity, seconds, radius);
            Send(Fx.HawksStormCode, casterPawn.transform.position,
                new Quaternion(seconds, radius, (float)casterPawn.netId, 0f));
            Plugin.Log.LogInfo($"Feather Storm for {seconds:0}s.");
        }

        protected override bool Effect(int code, Vector3 position, Quaternion q)
        {
            if (code != Fx.HawksStormCode) return false;
            // x is the duration, y the radius, and z resolves to the bearer.
            HawksFx.Storm(Named(q.z), position, q.x, q.y);
            return true;
        }
    }

    // Server-only, lives with the bearer: every tick it strikes everything
    // within the radius that no wall hides, pushing it sideways around them.
    internal class HawksStormRunner : MonoBehaviour
    {
        Pawn caster;
        NetworkIdentity casterId;
        /// <summary>
        /// next starts at zero, so the first strike lands on the first Update.
        /// </summary>
        float until, radius, next;

        public void Init(Pawn caster, NetworkIdentity casterId, float duration, float radius)
        {
            this.caster = caster; this.casterId = casterId; this.radius = radius;
            until = Time.time + duration;
            RoundEvents.Started += Stop; RoundEvents.Ended += Stop;
        }
        void Stop() { if (this != null) Destroy(gameObject); }

        void Update()
        {
            if (!NetworkServer.active || caster == null || caster.IsDead || Time.time >= until) { Destroy(gameObject); return; }
            if (Time.time < next) return;
            // The tick is clamped to 0.1–3 seconds. With 0.5 and a 6-second storm, each target is
            // struck about 12 times.
            next = Time.time + Mathf.Clamp(Cfg.HawksFeatherStormTick.Value, 0.1f, 3f);

            Vector3 origin = caster.transform.position + Vector3.up;
            foreach (Combat.Victim v in Combat.GatherSphere(casterId, origin, radius, Combat.BreakValuables))
            {
                if (Combat.BlockedByWall(origin, v.Point, caster.transform, v.Root)) continue;
                Vector3 to = (v.Point - origin);
                // Cross(up, to) is horizontal and at right angles to the offset, so targets are
                // pushed around the caster, not away from them. A target straight above gets only
                // the upward part.
                Vector3 dir = Vector3.Cross(Vector3.up, to);
                // Clears the per-frame hit flag so each tick can land on a monster, as the
                // feathers do.
                if (v.Npc != null) v.Npc.CollisionHitThisFrame = false;
                Combat.Strike(v, casterId, (dir.normalized + Vector3.up * 0.2f).normalized,
                    Mathf.Max(0, Cfg.HawksFeatherStormEnemyDamage.Value),
                    Mathf.Max(0, Cfg.HawksFeatherStormPlayerDamage.Value),
                    Mathf.Max(0, Cfg.HawksFeatherStormPropDamage.Value), 2f);
            }
        }

        /// <summary>
        /// Removes the round handlers that Init added.
        /// </summary>
        void OnDestroy() { RoundEvents.Started -= Stop; RoundEvents.Ended -= Stop; }
    }
}
