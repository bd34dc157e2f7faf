/*
 * Four server-driven abilities share one pattern: a spell's OnSpellActivate runs only on the
 * server, starts a runner on its own GameObject, and sends an effect RPC whose numbers are packed
 * into the components of a Quaternion, which each client's RPC override unpacks by effect code.
 * Each runner subscribes to round start and end so a round boundary destroys it, and unsubscribes
 * in OnDestroy, where it also undoes anything it applied. Dark Smoke keeps one runner per pawn
 * that hides, shields and damages nearby monsters. Heavy Slam splits the work: the caster's own
 * client drives the leap through SnorlaxSlamMove, while the server's SnorlaxSlamRunner watches the
 * caster's height and applies the impact once it lands. Yawn delays a keyed hold on a monster, and
 * Rest holds the caster in place and heals at the end.
 */
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

// Snorlax. Dark Smoke: the caster is hidden and shielded, and monsters close by keep
// getting hurt until it clears.
// Heavy Slam: a leap, a plunge, then an AoE that hits hardest near the middle, flings
// what it hits and breaks props.
// Yawn: the monster under the crosshair falls asleep after a moment.
// Rest: sleep holding position, then wake up healed.

namespace JujutsuWand
{
    /// <summary>One darkness at a time per player; a second cast extends it.</summary>
    internal class SnapeSmokeRunner : MonoBehaviour
    {
        /// <summary>
        /// Shared name under which the shield and the hide are added in Begin and removed in
        /// OnDestroy, so the pairs match.
        /// </summary>
        private const string Key = "SnapeDarkSmoke";
        /// <summary>
        /// Time each monster was last damaged, so a monster is hit at most once per configured
        /// interval even though scans run every 0.1 s.
        /// </summary>
        private readonly Dictionary<NpcBehaviour, float> lastHit = new Dictionary<NpcBehaviour, float>();
        private Pawn pawn;
        private NetworkIdentity id;
        /// <summary>
        /// until is the Time.time at which the smoke ends; next throttles the scan.
        /// </summary>
        private float until;
        private float next;

        /// <summary>
        /// Looks for a runner already attached to this pawn and extends it; otherwise creates one.
        /// Example: a runner ends at 10 and a 5 s cast comes at time 8, so until becomes max(10,
        /// 13) = 13.
        /// </summary>
        public static void Begin(Pawn pawn, NetworkIdentity id, float seconds)
        {
            foreach (var o in UnityEngine.Object.FindObjectsByType<SnapeSmokeRunner>(FindObjectsSortMode.None))
            {
                if (o != null && o.pawn == pawn)
                {
                    o.id = id;
                    o.until = Mathf.Max(o.until, Time.time + seconds);
                    // The shield is refreshed to the new cast's length plus half a second.
                    PlayerShield.Add(pawn, Key, seconds + 0.5f);
                    return;
                }
            }

            // Only a new runner hides the pawn, so the single Show in OnDestroy matches the single
            // Hide.
            var runner = new GameObject("MOD_SnapeSmokeRun").AddComponent<SnapeSmokeRunner>();
            runner.pawn = pawn;
            runner.id = id;
            runner.until = Time.time + seconds;
            PlayerShield.Add(pawn, Key, seconds + 0.5f);
            PlayerHide.Hide(pawn, Key);
            // A round start or end destroys the runner, which in turn shows the pawn and removes
            // the shield.
            RoundEvents.Started += runner.Stop;
            RoundEvents.Ended += runner.Stop;
        }

        private void Stop()
        {
            // Unity's overloaded null check makes a late event on an already destroyed runner do
            // nothing.
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            // Any of these ends the smoke; destroying the object runs OnDestroy, which undoes the
            // hide and the shield.
            if (!NetworkServer.active || pawn == null || pawn.IsDead || Time.time >= until)
            {
                Destroy(gameObject); return;
            }
            if (Time.time < next) return;
            // Scans at most ten times a second, whatever the frame rate.
            next = Time.time + 0.1f;

            // Config values are clamped, so an interval of 0 becomes 0.1 s and a radius of 20
            // becomes 6.
            float every = Mathf.Clamp(Cfg.SnapeDarkSmokeHitEvery.Value, 0.1f, 10f);
            float radius = Mathf.Clamp(Cfg.SnapeDarkSmokeRadius.Value, 0.5f, 6f);
            // Searches from one unit above the feet with a one-unit margin: a radius of 3 gives a
            // sphere of 4.
            var hits = Combat.FindEnemies(pawn.transform.position + Vector3.up, radius + 1f);
            foreach (var npc in hits)
            {
                // Example with every = 1: a hit at 5.0 makes the scans at 5.1 to 5.9 skip this
                // monster, and the scan at 6.0 hits again.
                if (lastHit.TryGetValue(npc, out float t) && Time.time - t < every) continue;
                lastHit[npc] = Time.time;
                // Pushes away from the caster; when the monster is within 0.1 units of the
                // caster's position the direction falls back to straight up.
                Vector3 dir = npc.CenterPosition - pawn.transform.position;
                // Negative damage from config is clamped to 0; the caster's identity id goes with
                // every hit.
                Combat.HitNpc(npc, Mathf.Max(0, Cfg.SnapeDarkSmokeDamage.Value),
                    dir.sqrMagnitude > 0.01f ? dir.normalized : Vector3.up, 4f, id);
            }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
            if (pawn != null)
            {
                PlayerHide.Show(pawn, Key);
                // The shield is removed only on the server, while the pawn is shown again whether
                // or not the server is active.
                if (NetworkServer.active) PlayerShield.Remove(pawn, Key);
            }
        }
    }

    /// <summary>Leap up and come straight down where you are looking. Damage in a circle.</summary>
    public class SnorlaxSlamSpell : Spell
    {
        /// <summary>
        /// These codes let the RPC override tell the takeoff payload from the impact payload.
        /// </summary>
        private const int EffectSlam = Fx.SnorlaxSlamCode;
        private const int EffectImpact = Fx.SnorlaxSlamImpactCode;

        public override bool IsInstantCast { get { return true; } }

        protected override void Awake()
        {
            // Fills spellData from SpellDataStore before the base Awake runs, when nothing
            // assigned it.
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // Clients only run the base activation; everything after this is server work.
            if (!NetworkServer.active || casterPawn == null) return;

            try
            {
                // Only the aim direction is used; the aim position is discarded.
                PokeAim.Get(casterPawn, out var _, out var fwd);
                // The aim is flattened to the horizontal. When aiming almost straight up or down
                // it falls back to the body's forward, and then to world forward.
                Vector3 dir = DomainHelpers.Flat(fwd);
                if (dir.sqrMagnitude < 0.01f) dir = DomainHelpers.Flat(casterPawn.transform.forward);
                dir = dir.sqrMagnitude > 0.0001f ? dir.normalized : Vector3.forward;

                // Leap distance is clamped to 0–15 and height to 0.3–4 before they are packed into
                // the RPC.
                float leap = Mathf.Clamp(Cfg.SnorlaxSlamLeap.Value, 0f, 15f);
                float height = Mathf.Clamp(Cfg.SnorlaxSlamHeight.Value, 0.3f, 4f);
                casterPawn.NotifyTeleported();
                // The server runner records the caster's current height as the take-off height.
                SnorlaxSlamRunner.Begin(this, casterPawn, base.NetworkcasterIdentity);
                // x,y = direction (flattened), z = leap distance, w = height.
                RpcPlayEffect((SpellEffectType)EffectSlam, casterPawn.transform.position,
                    new Quaternion(dir.x, dir.z, leap, height));
            }
            catch (Exception e) { Plugin.Log.LogError("Heavy Slam failed: " + e); }
        }

        // Where it lands. Server only.
        public void SvImpact(Vector3 floor, float radius)
        {
            // The radius rides in x; the other three components are unused.
            RpcPlayEffect((SpellEffectType)EffectImpact, floor, new Quaternion(radius, 0, 0, 0));
        }

        /// <summary>
        /// Runs on every client; payloads are dispatched by effect code and anything else goes to
        /// the base class.
        /// </summary>
        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            int kind = (int)effectType;
            if (kind == EffectSlam)
            {
                Pawn caster = base.NetworkcasterIdentity != null
                    ? base.NetworkcasterIdentity.GetComponent<Pawn>() : null;
                // Only the client whose local player cast the spell starts the movement. It
                // rebuilds the direction from rotation.x and rotation.y and takes the leap and
                // height from z and w.
                if (caster != null && caster.isLocalPlayer)
                    SnorlaxSlamMove.Begin(caster,
                        new Vector3(rotation.x, 0f, rotation.y), rotation.z, rotation.w);
                // Everyone: the takeoff effect.
                Fx.SnorlaxTakeoff(position);
            }
            else if (kind == EffectImpact)
            {
                // rotation.x carries the impact radius; spellData's impactEvent is passed when
                // spellData is available.
                Fx.SnorlaxQuake(position, rotation.x,
                    spellData != null ? spellData.impactEvent : default);
            }
            else base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>Waits for the leap to fall, then hits everything near where it came down.</summary>
    internal class SnorlaxSlamRunner : MonoBehaviour
    {
        /// <summary>
        /// Fallback limit for landing detection, a little longer than the 2.2 s the client-side
        /// movement runs at most.
        /// </summary>
        private const float MaxTime = 2.4f;

        private SnorlaxSlamSpell spell;
        private Pawn caster;
        private NetworkIdentity casterId;
        /// <summary>
        /// Seconds since the runner started, summed from frame times.
        /// </summary>
        private float t;
        private float startY;
        /// <summary>
        /// Highest y seen so far, which starts at the take-off height.
        /// </summary>
        private float maxY;
        /// <summary>
        /// Set once the slam has fired or the runner was stopped, so Slam runs at most once.
        /// </summary>
        private bool done;
        /// <summary>
        /// Records that a lock was taken, so OnDestroy releases only a lock that was actually
        /// added.
        /// </summary>
        private bool locked;

        public static void Begin(SnorlaxSlamSpell spell, Pawn caster, NetworkIdentity casterId)
        {
            var runner = new GameObject("MOD_SnorlaxSlam").AddComponent<SnorlaxSlamRunner>();
            runner.spell = spell;
            runner.caster = caster;
            runner.casterId = casterId;
            runner.startY = runner.maxY = caster.transform.position.y;

            // The caster cannot be hurt during the leap.
            if (caster.Hurtbox != null)
            {
                caster.Hurtbox.SvIncreaseInvulnerableLocks();
                // Besides the lock count, invulnerability is stretched to at least 3 s from now
                // (MaxTime + 0.6).
                caster.Hurtbox.InvulnerableTime = Mathf.Max(
                    caster.Hurtbox.InvulnerableTime, Time.time + MaxTime + 0.6f);
                runner.locked = true;
            }
            RoundEvents.Started += runner.Stop;
            RoundEvents.Ended += runner.Stop;
        }

        private void Stop()
        {
            // Setting done first keeps a same-frame Update from slamming before the object is
            // gone.
            done = true;
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            // Losing the caster ends the runner without any impact.
            if (!NetworkServer.active || caster == null || caster.IsDead)
            {
                Destroy(gameObject);
                return;
            }
            // After a slam the object lingers 0.4 s, and Update does nothing in that time.
            if (done) return;

            t += Time.deltaTime;
            Vector3 pos = caster.transform.position;
            maxY = Mathf.Max(maxY, pos.y);

            bool grounded = Ground(pos, out Vector3 ground);
            // Close above the ground.
            bool falling = grounded && pos.y - ground.y < 0.55f;
            // The caster has risen more than 0.35 above the start, and is at least 0.2 below that
            // peak.
            bool peakedYet = maxY - startY > 0.35f;
            bool descending = pos.y < maxY - 0.2f;

            // Normal landing needs 0.3 s, a real peak, descent and being within 0.55 of the
            // ground. After 1.2 s, being near the ground alone is enough, which covers a leap that
            // never rose. Example: start 0, peak 1.5, now 0.4 above ground at 0, so all four tests
            // hold.
            if ((t > 0.3f && peakedYet && descending && falling) || (t > 1.2f && falling))
            {
                Slam(ground);
                return;
            }
            // Timeout: strikes at the ground if one was found, or else at the caster's current
            // position.
            if (t >= MaxTime) Slam(grounded ? ground : pos);
        }

        /// <summary>
        /// Casts from 0.3 above the point down 6 units, so ground up to 5.7 below is found. On
        /// failure, ground stays equal to the input point.
        /// </summary>
        private bool Ground(Vector3 p, out Vector3 ground)
        {
            ground = p;
            // Every surface, ignoring triggers, players and monsters.
            var hits = Physics.RaycastAll(p + Vector3.up * 0.3f, Vector3.down, 6f, ~0, QueryTriggerInteraction.Ignore);
            // RaycastAll gives hits in no set order; sorting makes the nearest acceptable surface
            // win.
            Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
            foreach (var h in hits)
            {
                Collider col = h.collider;
                if (col == null) continue;
                // Skips the caster's own colliders, player ragdolls, and anything belonging to a
                // pawn or a monster.
                if (col.transform.IsChildOf(caster.transform)) continue;
                if (Combat.IsPlayerRagdoll(col)) continue;
                if (col.GetComponentInParent<Pawn>() != null) continue;
                if (col.GetComponentInParent<NpcBehaviour>() != null) continue;
                ground = h.point;
                return true;
            }
            return false;
        }

        private void Slam(Vector3 floor)
        {
            // Marked done before the work, so an exception inside does not cause a retry on the
            // next frame.
            done = true;
            try
            {
                float radius = Mathf.Clamp(Cfg.SnorlaxSlamRadius.Value, 1f, 15f);
                float force = Mathf.Clamp(Cfg.SnorlaxSlamForce.Value, 0f, 80f);
                int hits = 0;

                // Targets are gathered in a sphere centred 0.8 above the floor point; wall checks
                // are made from there too.
                Vector3 center = floor + Vector3.up * 0.8f;
                Transform cast = caster.transform;
                foreach (var v in Combat.GatherSphere(casterId, center, radius, Combat.BreakValuables))
                {
                    if (Combat.BlockedByWall(center, v.Point, cast, v.Root)) continue;
                    // Distance is measured horizontally; a target right at the centre is pushed
                    // along the caster's forward.
                    Vector3 dir = v.Point - floor;
                    dir.y = 0f;
                    if (dir.sqrMagnitude < 0.01f) dir = cast.forward;
                    // Full damage within half the radius, then a linear fall to half at the edge.
                    // Example: radius 6 and a target 4.5 away give t = 0.75 and toll = 0.75, so 20
                    // damage becomes 15.
                    float t = Mathf.Clamp01(dir.magnitude / radius);
                    float toll = t < 0.5f ? 1f : Mathf.Lerp(1f, 0.5f, (t - 0.5f) * 2f);
                    // Outward plus 0.7 up, normalised, lifts targets about 35 degrees above
                    // horizontal.
                    Vector3 push = (dir.normalized + Vector3.up * 0.7f).normalized;
                    // Separate enemy, player and prop damage values get the same falloff; only
                    // strikes that report true are counted.
                    if (Combat.Strike(v, casterId, push,
                            Mathf.RoundToInt(Mathf.Max(0, Cfg.SnorlaxSlamEnemyDamage.Value) * toll),
                            Mathf.RoundToInt(Mathf.Max(0, Cfg.SnorlaxSlamPlayerDamage.Value) * toll),
                            Mathf.RoundToInt(Mathf.Max(0, Cfg.SnorlaxSlamPropDamage.Value) * toll),
                            force)) hits++;
                }

                // The impact effect is skipped if the spell object no longer exists.
                if (spell != null) spell.SvImpact(floor, radius);
                Plugin.Log.LogInfo(string.Format("Heavy Slam landed, hitting {0} thing(s).", hits));
            }
            catch (Exception e) { Plugin.Log.LogError("Heavy Slam failed: " + e); }
            // A delayed destroy runs even when the slam throws; done keeps Update idle until then.
            Destroy(gameObject, 0.4f);
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
            // Only undoes a lock this runner added; errors while releasing are swallowed.
            if (!locked) return;
            try
            {
                if (caster != null && caster.Hurtbox != null) caster.Hurtbox.SvDecreaseInvulnerableLocks();
            }
            catch (Exception) { }
        }
    }

    /// <summary>
    /// The leap is baked into the caster's velocity each physics step: up a little way,
    /// then down hard where it was aiming, ending with a landing.
    /// </summary>
    [DefaultExecutionOrder(-1000)]
    internal class SnorlaxSlamMove : MonoBehaviour
    {
        /// <summary>
        /// The runner's own gravity shapes the climb; the engine's gravity is cancelled in
        /// FixedUpdate. DefaultExecutionOrder(-1000) makes this FixedUpdate run before scripts with
        /// the default order.
        /// </summary>
        private const float Gravity = 16f;
        private const float SlamSpeed = 22f;  // How hard it is driven down at the end.
        private const float MaxTime = 2.2f;   // Safety if it never sees the floor.
        private const float Hang = 0.12f;     // A beat at the top before the plunge.

        private Pawn pawn;
        private Rigidbody body;
        private ControllerMovementComponent movement;
        private Vector3 dir;
        /// <summary>
        /// Set so the horizontal distance covered by the end of the plunge roughly equals the leap.
        /// </summary>
        private float forward;      // Speed along the flattened aim, on the way up.
        private float rise;         // Starting upward speed.
        private float apexTime;     // Seconds from take-off to the top.
        private float t;
        private bool slamming;
        private bool landed;
        private float landedAt;
        /// <summary>
        /// Time spent with a kinematic body, which ends the move after 0.2 s.
        /// </summary>
        private float stuckFor;     // A kinematic body must not hold the jump forever.

        public static void Begin(Pawn pawn, Vector3 dir, float leap, float height)
        {
            // Reuses a component already on the pawn, so a recast restarts the motion through
            // Setup.
            var m = pawn.GetComponent<SnorlaxSlamMove>() ?? pawn.gameObject.AddComponent<SnorlaxSlamMove>();
            m.Setup(pawn, dir, leap, height);
        }

        private void Setup(Pawn pawn, Vector3 dir, float leap, float height)
        {
            this.pawn = pawn;
            this.dir = dir.sqrMagnitude > 0.0001f ? dir.normalized : DomainHelpers.Flat(pawn.transform.forward).normalized;
            // Either reference may be null; a null body makes the first FixedUpdate remove the
            // component.
            body = pawn.ControllerStateMachine != null ? pawn.ControllerStateMachine.Rigidbody : null;
            movement = pawn.ControllerStateMachine != null && pawn.ControllerStateMachine.MoveJumpState != null
                ? pawn.ControllerStateMachine.MoveJumpState.MovementComponent : null;
            // Resets state so a reused component starts a fresh leap.
            t = 0f;
            stuckFor = 0f;
            slamming = false;
            landed = false;

            // How tall the up-leg is: as high as there is room for, up to the set height.
            float scale = Mathf.Max(0.2f, pawn.transform.localScale.y);
            // Estimates head height as 1.7 times the pawn's vertical scale, with the scale held to
            // at least 0.2.
            Vector3 head = (body != null ? body.position : pawn.transform.position) + Vector3.up * (1.7f * scale);
            // Headroom is probed up to 5 units, less a 0.25 margin.
            float headroom = Combat.HeadroomAbove(head, pawn.transform, 5f) - 0.25f;
            // The climb is the smaller of headroom and the requested height, clamped to 0.15–4.
            float rise0 = Mathf.Clamp(Mathf.Min(headroom, height), 0.15f, 4f);

            // v = sqrt(2gh) for the up-leg.
            rise = Mathf.Sqrt(2f * Gravity * rise0);
            // Example: rise0 = 1.2 gives rise = sqrt(38.4) ≈ 6.2 and apexTime ≈ 0.39 s.
            apexTime = rise / Gravity;
            float down = rise0 / SlamSpeed + 0.05f;
            // Continuing the example: the plunge takes 1.2/22 + 0.05 ≈ 0.10 s, the total is ≈ 0.61
            // s, and a leap of 8 gives forward ≈ 13.1. That is under the cap of 14.
            forward = Mathf.Min(14f, leap / Mathf.Max(0.25f, apexTime + Hang + down));

            // Keeps the caster invulnerable until at least 3 s from now.
            if (pawn.Hurtbox != null)
                pawn.Hurtbox.InvulnerableTime = Mathf.Max(pawn.Hurtbox.InvulnerableTime, Time.time + MaxTime + 0.8f);
        }

        private void FixedUpdate()
        {
            // Destroy(this) removes only this component, not the pawn.
            if (pawn == null || body == null || pawn.IsDead) { Destroy(this); return; }
            t += Time.fixedDeltaTime;

            // Held kinematic by something else: stop driving, and give up after a moment.
            if (body.isKinematic)
            {
                stuckFor += Time.fixedDeltaTime;
                // Gives up after 0.2 s of being held kinematic or at the time limit, without
                // forcing a landing.
                if (stuckFor > 0.2f || t >= MaxTime) Destroy(this);
                return;
            }

            if (landed)
            {
                // After landing, the component stays 0.15 s without touching velocity, then
                // removes itself.
                if (t > landedAt + 0.15f) Destroy(this);
                return;
            }

            Vector3 vel;
            if (!slamming)
            {
                // Up and forward, slowing as it climbs.
                float up = rise - Gravity * t;
                // The plunge begins once the apex time plus Hang has passed. Clamping up at zero
                // holds the height steady during Hang.
                if (t >= apexTime + Hang) slamming = true;
                vel = dir * forward + Vector3.up * Mathf.Max(0f, up);
            }
            else
            {
                // Down hard, keeping a little of the forward speed.
                vel = dir * forward * 0.3f + Vector3.down * SlamSpeed;
                // Ground is checked only while plunging; Land returns before this step's velocity
                // is written.
                if (OnGround() || t >= MaxTime) { Land(); return; }
            }

            body.linearVelocity = vel;
            try
            {
                if (movement != null)
                {
                    // The movement component's goal gets the same horizontal velocity. It is
                    // forced ungrounded every step while the move is driven. A failure drops the
                    // reference, so it is not tried again.
                    movement._goalVel = new Vector3(vel.x, 0f, vel.z);
                    if (movement._groundingComponent != null) movement._groundingComponent.ForceUngrounded();
                }
            }
            catch (Exception) { movement = null; }

            // Cancel the engine's gravity; the velocity above already accounts for it.
            if (body.useGravity)
                body.AddForce(-Physics.gravity, ForceMode.Acceleration);
        }

        private bool OnGround()
        {
            // Looks 0.3 plus one and a half steps of plunge ahead. At a 0.02 s step that is 0.3 +
            // 0.66 = 0.96 from a start 0.25 above the body.
            float reach = 0.3f + SlamSpeed * Time.fixedDeltaTime * 1.5f;
            var hits = Physics.RaycastAll(body.position + Vector3.up * 0.25f, Vector3.down,
                reach, ~0, QueryTriggerInteraction.Ignore);
            foreach (var h in hits)
            {
                // Any non-passable hit counts, so hit order does not matter here.
                if (Combat.IsPassable(h.collider, pawn.transform)) continue;
                return true;
            }
            return false;
        }

        private void Land()
        {
            landed = true;
            landedAt = t;
            // Stops the body dead and clears the movement goal so the plunge does not carry on.
            body.linearVelocity = Vector3.zero;
            try { if (movement != null) movement._goalVel = Vector3.zero; }
            catch (Exception) { }
            Fx.Shake(pawn.transform.position, 8f, 0.9f);
        }
    }

    /// <summary>Put the monster under the crosshair to sleep for a while.</summary>
    public class SnorlaxYawnSpell : Spell
    {
        private const int EffectYawn = Fx.SnorlaxYawnCode;

        public override bool IsInstantCast { get { return true; } }

        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;

            try
            {
                PokeAim.Get(casterPawn, out var castPos, out var aimDir);
                float range = Mathf.Clamp(Cfg.SnorlaxYawnRange.Value, 3f, 60f);
                // Player-controlled monsters are rejected along with misses.
                NpcBehaviour npc = Combat.CastForMonster(base.NetworkcasterIdentity, base.netIdentity,
                    castPos, aimDir, range, 0.9f).Npc;
                if (npc == null || npc.netIdentity == null || Combat.IsPlayerControlled(npc))
                {
                    // A failed target hands the cast to MegumiHelpers.GiveBack with a reason and
                    // stops there.
                    MegumiHelpers.GiveBack(this, "Yawn", "no monster under the crosshair");
                    return;
                }

                // Delay may be 0, so the monster falls asleep on the runner's first Update.
                float delay = Mathf.Clamp(Cfg.SnorlaxYawnDelay.Value, 0f, 15f);
                float sleep = Mathf.Clamp(Cfg.SnorlaxYawnSleep.Value, 0.5f, 60f);
                SnorlaxYawnRunner.Begin(npc, delay, sleep);
                // x carries the monster's netId as a float, which round-trips exactly for ids up
                // to 16,777,216. y is the delay and z the sleep length.
                RpcPlayEffect((SpellEffectType)EffectYawn, castPos,
                    new Quaternion(npc.netId, delay, sleep, casterPawn.netId));
                Plugin.Log.LogInfo(string.Format("Yawn on {0}: asleep in {1:0.#}s for {2:0.#}s.",
                    npc.name, delay, sleep));
            }
            catch (Exception e) { Plugin.Log.LogError("Yawn failed: " + e); }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == EffectYawn)
                Fx.SnorlaxYawn(PokeAim.StartPoint(this, position),
                    (uint)Mathf.RoundToInt(rotation.x), rotation.y, rotation.z);
            else base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>Falls asleep after a moment, and wakes up by itself when the time is up.</summary>
    internal class SnorlaxYawnRunner : MonoBehaviour
    {
        private NpcBehaviour npc;
        /// <summary>
        /// Built from the runner's instance id, so overlapping yawns on one monster add and release
        /// their holds separately.
        /// </summary>
        private string key;
        private float sleepAt;
        private float wakeAt;
        private bool asleep;

        public static void Begin(NpcBehaviour npc, float delay, float sleep)
        {
            var runner = new GameObject("MOD_SnorlaxYawn").AddComponent<SnorlaxYawnRunner>();
            runner.npc = npc;
            runner.key = "SnorlaxYawn" + runner.GetInstanceID();
            runner.sleepAt = Time.time + delay;
            // Example: delay 2 and sleep 5 at time 10 give sleepAt 12 and wakeAt 17.
            runner.wakeAt = runner.sleepAt + sleep;
            RoundEvents.Started += runner.Stop;
            RoundEvents.Ended += runner.Stop;
        }

        private void Stop()
        {
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            // Reaching wakeAt destroys the runner, and OnDestroy releases the hold.
            if (!NetworkServer.active || npc == null || npc.IsKilled || Time.time >= wakeAt)
            {
                Destroy(gameObject); return;
            }
            if (!asleep && Time.time >= sleepAt)
            {
                asleep = true;
                // Holds for only the time left, so a late first check still wakes on schedule.
                NpcHold.Add(npc, key, wakeAt - Time.time);
            }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
            // Releases only a hold this runner added.
            if (asleep && npc != null) NpcHold.Release(npc, key);
        }
    }

    /// <summary>Sleep in place for a while, then wake up healed.</summary>
    public class SnorlaxRestSpell : Spell
    {
        private const int EffectRest = Fx.SnorlaxRestCode;
        private const int EffectWake = Fx.SnorlaxWakeCode;

        public override bool IsInstantCast { get { return true; } }

        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;

            try
            {
                PawnHurtbox box = casterPawn.Hurtbox;
                // A dead caster or one at full health gets the cast back instead.
                if (box == null || casterPawn.IsDead || box.Health >= box.MaxHealth)
                {
                    MegumiHelpers.GiveBack(this, "Rest", "already at full health");
                    return;
                }

                float seconds = Mathf.Clamp(Cfg.SnorlaxRestSeconds.Value, 0.5f, 30f);
                SnorlaxRestRunner.Begin(this, casterPawn, seconds);
                // x carries the caster's netId and y the sleep length.
                RpcPlayEffect((SpellEffectType)EffectRest, casterPawn.transform.position,
                    new Quaternion(casterPawn.netId, seconds, 0, 0));
                Plugin.Log.LogInfo(string.Format("Rest: asleep for {0:0.#}s.", seconds));
            }
            catch (Exception e) { Plugin.Log.LogError("Rest failed: " + e); }
        }

        // Tells every client the sleeper woke up. Server only.
        public void SvWake(Pawn pawn, int healed)
        {
            // x carries the pawn's netId and y the amount healed.
            RpcPlayEffect((SpellEffectType)EffectWake, pawn.transform.position,
                new Quaternion(pawn.netId, healed, 0, 0));
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            int kind = (int)effectType;
            if (kind == EffectRest)
            {
                // The pawn is resolved through Who.Named from the packed id, with the caster's
                // pawn passed as the second argument.
                Pawn pawn = Who.Named(rotation.x,
                    base.NetworkcasterIdentity != null ? base.NetworkcasterIdentity.GetComponent<Pawn>() : null);
                if (pawn == null) return;
                // Only the sleeper's own client gets the third-person hold, for the sleep length.
                if (pawn.isLocalPlayer) ThirdPersonHold.Hold(pawn, "SnorlaxRest", rotation.y);
                Fx.SnorlaxSleep(pawn.transform, rotation.y, true);
            }
            else if (kind == EffectWake)
            {
                Pawn pawn = Who.Named(rotation.x, null);
                if (pawn != null && pawn.isLocalPlayer) ThirdPersonHold.Release(pawn, "SnorlaxRest");
                // If the pawn is not found, the wake effect plays at the RPC's position.
                Fx.SnorlaxWake(pawn != null ? pawn.transform.position : position);
            }
            else base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>Holds the body still and wakes it, healed, when the time is up.</summary>
    internal class SnorlaxRestRunner : MonoBehaviour
    {
        private SnorlaxRestSpell spell;
        private Pawn pawn;
        private float wakeAt;
        private float nextHold;

        public static void Begin(SnorlaxRestSpell spell, Pawn pawn, float seconds)
        {
            var runner = new GameObject("MOD_SnorlaxRest").AddComponent<SnorlaxRestRunner>();
            runner.spell = spell;
            runner.pawn = pawn;
            runner.wakeAt = Time.time + seconds;
            RoundEvents.Started += runner.Stop;
            RoundEvents.Ended += runner.Stop;
        }

        private void Stop()
        {
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            if (!NetworkServer.active || pawn == null || pawn.IsDead) { Destroy(gameObject); return; }
            // Wake runs before destruction; if the pawn dies first, the runner ends without
            // healing.
            if (Time.time >= wakeAt) { Wake(); Destroy(gameObject); return; }
            if (Time.time >= nextHold)
            {
                // Holds are renewed every 0.4 s for up to 0.6 s, so they overlap. Near the end the
                // hold shrinks to the time left plus 0.05, so with 0.3 s left it lasts 0.35 s.
                nextHold = Time.time + 0.4f;
                GameParts.HoldInPlace(pawn, Mathf.Min(0.6f, wakeAt - Time.time + 0.05f));
            }
        }

        private void Wake()
        {
            try
            {
                PawnHurtbox box = pawn.Hurtbox;
                if (box == null) return;
                // A configured heal of 0 or less means a heal up to max health.
                int target = Cfg.SnorlaxRestHeal.Value <= 0 ? box.MaxHealth : Cfg.SnorlaxRestHeal.Value;
                // The heal is capped by missing health: max 100, health 70 and a heal of 50 give
                // 30.
                int healed = Mathf.Max(0, Mathf.Min(target, box.MaxHealth - box.Health));
                if (healed > 0) box.SvApplyHeal(healed);
                // The wake RPC is sent even when nothing was healed, which releases the sleeper's
                // hold.
                if (spell != null) spell.SvWake(pawn, healed);
                Plugin.Log.LogInfo(string.Format("Rest: woke up, healed {0}.", healed));
            }
            catch (Exception e) { Plugin.Log.LogError("Rest wake failed: " + e); }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Stop;
            RoundEvents.Ended -= Stop;
        }
    }
}
