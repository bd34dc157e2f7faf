/*
 * Four instant-cast Dragonite spells (Rush, Hurricane, Roost and Tail). Each OnSpellActivate does
 * its work only on the server and only when there is a caster. It reads config values, clamps each
 * to a fixed range, and (for all but Tail) spawns a short-lived runner GameObject whose Update
 * does the per-frame server work. It then sends RpcPlayEffect with the spell's own effect code,
 * packing extra data into the Quaternion's four floats, and the RPC override unpacks them for the
 * visuals while passing any other code to the base spell. Runners destroy themselves when a round
 * starts or ends and unsubscribe in OnDestroy.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Rush dashes the caster along the flat aim direction, while a server runner sweeps a capsule
    /// along the same line and strikes whatever it passes.
    /// </summary>
    public class DragoniteRushSpell : Spell
    {
        private const int RushEffect = Fx.DragoniteRushCode;

        public override bool IsInstantCast
        {
            get { return true; }
        }

        protected override void Awake()
        {
            // Fills spellData from SpellDataStore when it is unset, before base.Awake runs.
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // Clients skip all of this; they only get the visuals and movement through the RPC.
            if (!Mirror.NetworkServer.active || casterPawn == null) return;
            try
            {
                Transform t = casterPawn.transform;
                Vector3 origin, aim;
                PokeAim.Get(casterPawn, out origin, out aim);
                Vector3 dir = DomainHelpers.Flat(aim);
                // Aiming almost straight up or down leaves a near-zero flat vector, so the pawn's
                // facing is used instead.
                if (dir.sqrMagnitude < 0.0001f) dir = DomainHelpers.Flat(t.forward);
                dir.Normalize();
                float desired = Mathf.Clamp(Cfg.DragoniteRushDistance.Value, 2f, 40f);
                // Combat.FreeDistance is probed from 0.9 above the feet with a 0.4 probe width and
                // desired as its limit; the result is shortened by 0.5 and floored at 0.5. For
                // example, a result of 8 gives 7.5, and a result of 0.7 gives 0.5.
                float distance = Mathf.Max(0.5f, Combat.FreeDistance(t.position + Vector3.up * 0.9f, dir, desired, 0.4f, t) - 0.5f);
                Vector3 start = t.position;
                Vector3 to = start + dir * distance;
                // Travel time is distance over the clamped speed, then held between 0.08 and 3
                // seconds: 7.5 m at speed 15 takes 0.5 s, and 60 m at speed 4 would be capped at 3
                // s.
                float travel = Mathf.Clamp(distance / Mathf.Clamp(Cfg.DragoniteRushSpeed.Value, 4f, 45f), 0.08f, 3f);
                // The shield lasts the whole dash plus 0.4 s of margin.
                PlayerShield.Add(casterPawn, "DragoniteRush", travel + 0.4f);
                GameObject host = new GameObject("MOD_DragoniteRushRunner");
                host.AddComponent<DragoniteRushRunner>().Init(base.NetworkcasterIdentity, t, start, to, travel);
                // Position is the dash end; rotation.x carries the caster's netId and rotation.y
                // the travel time.
                RpcPlayEffect((SpellEffectType)RushEffect, to, new Quaternion(casterPawn.netId, travel, 0f, 0f));
            }
            catch (System.Exception e)
            {
                Plugin.Log.LogError("Dragon Rush failed: " + e);
            }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == RushEffect)
            {
                Pawn caster = VenusaurKit.CasterOf(this, rotation.x);
                if (caster == null) return;
                // Only the caster's own client starts the line movement, so the pawn is moved by
                // its local player over rotation.y seconds.
                if (caster.isLocalPlayer) KibaDrillMove.BeginLine(caster, position, rotation.y, 0f);
                Fx.DragoniteRush(caster, caster.transform.position, position, rotation.y);
                Fx.PlaySound(spellData != null ? spellData.castEvent : default(FMODUnity.EventReference), caster.transform.position);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>
    /// Server-only hit sweep for one rush. Each frame it checks only the stretch between the last
    /// progress point and the current one, so a long frame cannot skip over victims.
    /// </summary>
    internal class DragoniteRushRunner : MonoBehaviour
    {
        private NetworkIdentity caster;
        private Transform casterRoot;
        private Vector3 from, to;
        private float travel, t, done;
        /// <summary>
        /// Victims already struck; each key is hit at most once per rush.
        /// </summary>
        private readonly HashSet<UnityEngine.Object> seen = new HashSet<UnityEngine.Object>();

        public void Init(NetworkIdentity caster, Transform casterRoot, Vector3 from, Vector3 to, float travel)
        {
            this.caster = caster; this.casterRoot = casterRoot; this.from = from; this.to = to; this.travel = travel;
            RoundEvents.Started += Stop; RoundEvents.Ended += Stop;
        }

        private void Stop()
        {
            // Unity's overloaded null check skips Destroy when this component is already
            // destroyed.
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            // The runner only makes sense on the server; it removes itself otherwise.
            if (!Mirror.NetworkServer.active) { Destroy(gameObject); return; }
            t += Time.deltaTime;
            // When created by the spell, travel is at least 0.08, so this division is safe there.
            float progress = Mathf.Clamp01(t / travel);
            try
            {
                // The segment runs from the last frame's progress to this frame's, at chest
                // height. With travel 0.5 and a 0.1 s frame, the second frame covers the path from
                // 20% to 40%.
                Vector3 previous = Vector3.Lerp(from, to, done) + Vector3.up * 0.9f;
                Vector3 current = Vector3.Lerp(from, to, progress) + Vector3.up * 0.9f;
                done = progress;
                Vector3 dir = (to - from).normalized;
                // Horizontal vector perpendicular to the dash, used to tell which side of the path
                // a victim is on.
                Vector3 side = Vector3.Cross(Vector3.up, dir);
                float width = Mathf.Clamp(Cfg.DragoniteRushWidth.Value, 0.4f, 5f);
                // The capsule radius is half the configured width plus 0.3, so a width of 2 gives
                // 1.3.
                foreach (Combat.Victim v in Combat.GatherCapsule(caster, previous, current, width * 0.5f + 0.3f, Combat.BreakValuables))
                {
                    if (v.Key == null || !seen.Add(v.Key)) continue;
                    Vector3 away = v.Point - current;
                    // Victims are pushed forward, outward toward their own side of the path at 0.8
                    // weight, and slightly up; the tiny offset sends a victim exactly on the line
                    // to the positive side.
                    Vector3 channel = (dir + side * Mathf.Sign(Vector3.Dot(away, side) + 0.001f) * 0.8f + Vector3.up * 0.3f).normalized;
                    if (v.Npc != null) v.Npc.CollisionHitThisFrame = false;
                    // Damage values are floored at zero and the force is kept between 0 and 80.
                    Combat.Strike(v, caster, channel,
                        Mathf.Max(0, Cfg.DragoniteRushEnemyDamage.Value),
                        Mathf.Max(0, Cfg.DragoniteRushPlayerDamage.Value),
                        Mathf.Max(0, Cfg.DragoniteRushPropDamage.Value),
                        Mathf.Clamp(Cfg.DragoniteRushForce.Value, 0f, 80f));
                }
            }
            catch (System.Exception e)
            {
                Plugin.Log.LogError("Dragon Rush hits failed: " + e);
                // The runner is destroyed after a failure, so the same error is not logged every
                // frame.
                Destroy(gameObject);
                return;
            }
            // The sweep ends on the frame that reaches the end point, after that frame's hits.
            if (progress >= 1f)
            {
                Plugin.Log.LogInfo("Dragon Rush: " + seen.Count + " hit(s).");
                Destroy(gameObject);
            }
        }

        private void OnDestroy()
        {
            // Unsubscribing keeps the static round events from calling a destroyed runner.
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
        }
    }

    /// <summary>
    /// Hurricane places a lasting vortex at a monster in the aim line, or where the aim cast
    /// stopped, and a server runner pulls and damages what is inside it.
    /// </summary>
    public class DragoniteHurricaneSpell : Spell
    {
        private const int HurricaneEffect = Fx.DragoniteHurricaneCode;

        public override bool IsInstantCast
        {
            get { return true; }
        }

        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!Mirror.NetworkServer.active || casterPawn == null) return;
            try
            {
                Vector3 origin, aim;
                PokeAim.Get(casterPawn, out origin, out aim);
                Combat.TargetHit hit = Combat.CastForMonster(base.NetworkcasterIdentity, netIdentity, origin, aim,
                    Mathf.Clamp(Cfg.DragoniteHurricaneRange.Value, 2f, 60f), 0.4f);
                // Without a monster, the point is backed off 0.5 along the aim so it sits in front
                // of the surface that was hit rather than inside it.
                Vector3 at = hit.Npc != null ? hit.Npc.transform.position : hit.Point - aim * 0.5f;
                // The point is snapped to ground searched from 0.5 above it, within 5.
                at = Combat.GroundBelow(at + Vector3.up * 0.5f, casterPawn.transform, 5f);
                float radius = Mathf.Clamp(Cfg.DragoniteHurricaneRadius.Value, 1f, 20f);
                float seconds = Mathf.Clamp(Cfg.DragoniteHurricaneSeconds.Value, 0.5f, 30f);
                GameObject host = new GameObject("MOD_DragoniteHurricaneRunner");
                host.AddComponent<DragoniteHurricaneRunner>().Init(base.NetworkcasterIdentity, at, radius, seconds);
                // The client visual gets the radius in rotation.x and the duration in rotation.y.
                RpcPlayEffect((SpellEffectType)HurricaneEffect, at, new Quaternion(radius, seconds, 0f, 0f));
            }
            catch (System.Exception e)
            {
                Plugin.Log.LogError("Hurricane failed: " + e);
            }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == HurricaneEffect)
            {
                Fx.DragoniteHurricane(position, rotation.x, rotation.y);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>
    /// Vortex ticks every 0.25 s until its time runs out; every tick pulls, and about once a second
    /// a tick also deals damage.
    /// </summary>
    internal class DragoniteHurricaneRunner : MonoBehaviour
    {
        private NetworkIdentity caster;
        private Vector3 at;
        private float radius, until, nextPull, nextHurt;

        public void Init(NetworkIdentity caster, Vector3 at, float radius, float seconds)
        {
            this.caster = caster; this.at = at; this.radius = radius;
            until = Time.time + seconds;
            // nextPull starts at zero, so the first pull comes at once; the first damage waits 0.5
            // s.
            nextHurt = Time.time + 0.5f;
            RoundEvents.Started += Stop; RoundEvents.Ended += Stop;
        }

        private void Stop()
        {
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            if (!Mirror.NetworkServer.active || Time.time >= until) { Destroy(gameObject); return; }
            if (Time.time < nextPull) return;
            nextPull = Time.time + 0.25f;
            bool hurt = Time.time >= nextHurt;
            // Adding 1 instead of resetting from now keeps the damage cadence steady, though each
            // damage tick still lands on the next 0.25 s pull tick.
            if (hurt) nextHurt += 1f;
            try
            {
                float pull = Mathf.Clamp(Cfg.DragoniteHurricanePull.Value, 0f, 60f);
                int damage = Mathf.Max(0, Cfg.DragoniteHurricaneDamagePerSecond.Value);
                Vector3 center = at + Vector3.up * 1f;
                foreach (Combat.Victim v in Combat.GatherSphere(caster, center, radius, false))
                {
                    // Players are never pulled, and victims behind a wall from the centre are
                    // skipped.
                    if (v.Player != null || Combat.BlockedByWall(center, v.Point, null, v.Root)) continue;
                    Vector3 flatDir = center - v.Point;
                    flatDir.y = 0f;
                    // Within 0.2 m of the axis (0.04 squared) there is no inward pull, and the
                    // swirl is zero too, leaving only the upward part.
                    Vector3 linear = flatDir.sqrMagnitude > 0.04f ? flatDir.normalized : Vector3.zero;
                    // Perpendicular horizontal push that makes victims circle the centre.
                    Vector3 swirl = Vector3.Cross(Vector3.up, linear);
                    Vector3 force = (linear * 0.8f + swirl * 0.6f + Vector3.up * 0.25f);
                    if (v.Npc != null)
                    {
                        // On non-damage ticks a monster still gets the pull with zero damage.
                        if (!Combat.IsProtectedNpc(v.Npc)) VenusaurKit.Hit(v.Npc, hurt ? damage : 0, force.normalized, pull, hurt, caster);
                    }
                    else if (v.Body != null && !v.Body.isKinematic)
                    {
                        // Loose rigidbodies get a mass-clamped impulse at a quarter of the pull
                        // strength.
                        v.Body.AddForce(force * GameManager.GetMassClampedForce(pull * 0.25f, v.Body.mass), ForceMode.Impulse);
                    }
                    else
                    {
                        Rigidbody rb;
                        // Props without their own entry here are pushed through their Rigidbody,
                        // if it is not kinematic.
                        if (v.Prop != null && v.Prop.TryGetComponent<Rigidbody>(out rb) && !rb.isKinematic)
                            rb.AddForce(force * GameManager.GetMassClampedForce(pull * 0.25f, rb.mass), ForceMode.Impulse);
                    }
                }
            }
            catch (System.Exception e)
            {
                Plugin.Log.LogError("Hurricane tick failed: " + e);
                Destroy(gameObject);
            }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
        }
    }

    /// <summary>
    /// Roost roots the caster in place for a few seconds and heals them gradually over the same
    /// time.
    /// </summary>
    public class DragoniteRoostSpell : Spell
    {
        private const int RoostEffect = Fx.DragoniteRoostCode;

        public override bool IsInstantCast
        {
            get { return true; }
        }

        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!Mirror.NetworkServer.active || casterPawn == null) return;
            try
            {
                float seconds = Mathf.Clamp(Cfg.DragoniteRoostSeconds.Value, 0.2f, 15f);
                GameParts.HoldInPlace(casterPawn, seconds);
                SakuraHeal.Flash(casterPawn);
                GameObject host = new GameObject("MOD_DragoniteRoostRunner");
                // Total healing from config, floored at zero, spread over the hold time by the
                // runner.
                host.AddComponent<DragoniteRoostRunner>().Init(casterPawn, Mathf.Max(0, Cfg.DragoniteRoostHeal.Value), seconds);
                // rotation.x carries the caster's netId and rotation.y the duration, for the
                // client effect.
                RpcPlayEffect((SpellEffectType)RoostEffect, casterPawn.transform.position, new Quaternion(casterPawn.netId, seconds, 0f, 0f));
            }
            catch (System.Exception e)
            {
                Plugin.Log.LogError("Roost failed: " + e);
            }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == RoostEffect)
            {
                Fx.DragoniteRoost(VenusaurKit.CasterOf(this, rotation.x), rotation.y);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>
    /// Spreads a total heal evenly over the duration, giving each frame only the difference between
    /// what is due so far and what was already given.
    /// </summary>
    internal class DragoniteRoostRunner : MonoBehaviour
    {
        private Pawn pawn;
        private int total, given;
        private float seconds, t;

        public void Init(Pawn pawn, int total, float seconds)
        {
            this.pawn = pawn;
            this.total = total;
            // The 0.1 s floor keeps the progress division in Update from dividing by zero.
            this.seconds = Mathf.Max(0.1f, seconds);
            RoundEvents.Started += Stop; RoundEvents.Ended += Stop;
        }

        private void Stop()
        {
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            // Healing stops for good if the pawn dies or goes missing.
            if (!Mirror.NetworkServer.active || pawn == null || pawn.IsDead) { Destroy(gameObject); return; }
            t += Time.deltaTime;
            // Progress is the healing due so far, rounded: total 50 over 4 s gives 15 due at t =
            // 1.2 s.
            int due = Mathf.RoundToInt(total * Mathf.Clamp01(t / seconds));
            if (due > given)
            {
                SakuraHeal.Quiet(pawn, due - given);
                given = due;
            }
            // At the end the fraction is 1, so the whole total has been handed out before the
            // runner is destroyed.
            if (t >= seconds) Destroy(gameObject);
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
        }
    }

    /// <summary>
    /// Tail hits one monster in front of the caster and flings it along the aim. If no suitable
    /// monster is found, the spell is refunded.
    /// </summary>
    public class DragoniteTailSpell : Spell
    {
        private const int TailEffect = Fx.DragoniteTailCode;

        public override bool IsInstantCast
        {
            get { return true; }
        }

        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!Mirror.NetworkServer.active || casterPawn == null) return;
            try
            {
                Transform t = casterPawn.transform;
                Vector3 origin, aim;
                PokeAim.Get(casterPawn, out origin, out aim);
                float range = Mathf.Clamp(Cfg.DragoniteTailRange.Value, 1f, 20f);
                // A cast along the aim with a 1 m probe width is tried first; nearby enemies are
                // only searched when it finds no monster.
                Combat.TargetHit hit = Combat.CastForMonster(base.NetworkcasterIdentity, netIdentity, origin, aim, range, 1f);
                NpcBehaviour target = hit.Npc;
                if (target == null)
                {
                    float best = float.MaxValue;
                    foreach (NpcBehaviour npc in Combat.FindEnemies(t.position, range))
                    {
                        Vector3 v = npc.CenterPosition - t.position;
                        // A dot product below 0.3 means more than about 72 degrees off the flat
                        // aim, so that monster is not counted as in front.
                        if (Vector3.Dot(DomainHelpers.Flat(v).normalized, DomainHelpers.Flat(aim).normalized) < 0.3f) continue;
                        if (Combat.BlockedByWall(origin, npc.CenterPosition, t, npc.transform)) continue;
                        // Of the remaining candidates, the nearest by squared distance wins.
                        if (v.sqrMagnitude < best) { best = v.sqrMagnitude; target = npc; }
                    }
                }
                // Protected or player-controlled monsters are refused, even when the aim cast hit
                // them directly.
                if (target == null || Combat.IsProtectedNpc(target) || Combat.IsPlayerControlled(target))
                {
                    VenusaurKit.Refund(this, "Dragon Tail: no monster in reach");
                    return;
                }

                Vector3 dir = DomainHelpers.Flat(aim);
                if (dir.sqrMagnitude < 0.0001f) dir = DomainHelpers.Flat(t.forward);
                dir.Normalize();
                Vector3 from = target.transform.position, at = from;
                float force = Mathf.Clamp(Cfg.DragoniteTailFling.Value, 2f, 60f);
                Vector3 destination;
                // The push destination is used only if it changes height by less than 6 m;
                // otherwise the monster stays where it is.
                if (ToshiroKit.PushDestination(target, dir, force, t, out destination) && Mathf.Abs(destination.y - from.y) < 6f)
                    at = destination;
                VenusaurKit.Hit(target, Mathf.Max(0, Cfg.DragoniteTailEnemyDamage.Value), (dir + Vector3.up * 0.3f).normalized, 10f, true, base.NetworkcasterIdentity);
                // The monster is moved only if it survived the hit and the move is longer than 1
                // m.
                if (!target.IsKilled && (at - from).sqrMagnitude > 1f)
                {
                    // Warp moves a NavMeshAgent together with its navmesh position; setting the
                    // transform directly is used only when there is no active agent on the
                    // navmesh.
                    if (target.Agent != null && target.Agent.enabled && target.Agent.isOnNavMesh)
                        target.Agent.Warp(at);
                    else target.transform.position = at;
                }
                // Position is the landing point; rotation packs the start point in x, y and z and
                // the flat aim yaw, atan2(x, z), in w.
                RpcPlayEffect((SpellEffectType)TailEffect, at, new Quaternion(from.x, from.y, from.z, Mathf.Atan2(dir.x, dir.z)));
                Plugin.Log.LogInfo("Dragon Tail: " + target.name + " flung " + Vector3.Distance(from, at).ToString("0.#") + "m.");
            }
            catch (System.Exception e)
            {
                Plugin.Log.LogError("Dragon Tail failed: " + e);
            }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == TailEffect)
            {
                Vector3 at = new Vector3(rotation.x, rotation.y, rotation.z);
                // sin and cos of the yaw undo atan2(x, z) and rebuild the flat unit direction.
                Vector3 dir = new Vector3(Mathf.Sin(rotation.w), 0f, Mathf.Cos(rotation.w));
                Fx.DragoniteTail(at, position, dir);
                Fx.PlaySound(spellData != null ? spellData.impactEvent : default(FMODUnity.EventReference), at);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
