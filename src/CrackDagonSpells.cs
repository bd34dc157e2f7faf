/*
 * Five spells share one pattern: each acts only on the server, reads its tuning from `Cfg`, and
 * sends a custom effect through `RpcPlayEffect`. Extra numbers ride in that call's `Quaternion`
 * argument rather than a real rotation. Each spell's RPC handler catches its own effect type and
 * hands every other type to the base handler. Crackpipe strikes in one blast. Water Torrent and
 * Death Swarm spawn a runner object that deals damage over time on the server and then destroys
 * itself. Crackspeed and Crack Flight add a component to the caster's pawn, only on the caster's
 * own client, which changes movement until it expires.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using FMODUnity;
using HarmonyLib;
using Mirror;
using UnityEngine;
using UnityEngine.InputSystem;
using YAPYAP;

namespace JujutsuWand
{
    public class CrackPipeSpell : Spell
    {
        /// <summary>
        /// Casting a number to the game's enum gives this spell a private effect type, so its
        /// handler can tell its burst apart from other effects sent through the shared RPC.
        /// </summary>
        private const SpellEffectType CrackPipeBurst = (SpellEffectType)Fx.CrackPipeCode;

        public override bool IsInstantCast => true;

        protected override void Awake()
        {
            // The lookup runs only when nothing assigned `spellData`, and it runs before
            // `base.Awake`.
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // Clients return here, so damage is worked out once on the server and clients only see
            // the RPC effect; a null caster also stops the cast.
            if (!NetworkServer.active || casterPawn == null)
                return;
            try
            {
                PokeAim.Get(casterPawn, out Vector3 eye, out Vector3 dir);

                // The range is floored at 3, so a configured range of 1 still searches 3 units
                // ahead.
                var hit = Combat.CastForTarget(NetworkcasterIdentity, netIdentity, eye, dir,
                    Mathf.Max(3f, Cfg.CrackPipeRange.Value), 0.8f);
                // With a target, the blast sits on the hit point; without one, the center is moved
                // 0.3 units back toward the caster along the aim.
                Vector3 center = hit.Found ? hit.Point : hit.Point - dir * 0.3f;

                // The radius is floored at 0.5 and is reused below both for the damage and for the
                // size of the visual.
                float radius = Mathf.Max(0.5f, Cfg.CrackPipeRadius.Value);
                // `BlastArea` returns how many things it struck, and that count is only used for
                // the log line.
                int struck = Combat.BlastArea(NetworkcasterIdentity,
                    center,
                    radius,
                    Cfg.CrackPipeEnemyDamage.Value,
                    Cfg.CrackPipePlayerDamage.Value,
                    Cfg.CrackPipePropDamage.Value,
                    14f,
                    0.45f);
                // The radius travels in the quaternion's x component; the handler below reads
                // `rotation.x` as the smoke size.
                RpcPlayEffect(CrackPipeBurst, center, new Quaternion(radius, 0f, 0f, 0f));
                Plugin.Log.LogInfo($"Crackpipe exploded, hitting {struck} thing(s).");
            }
            catch (Exception ex)
            {
                // Catching here keeps a failing blast from throwing out of `OnSpellActivate`; it
                // is only logged.
                Plugin.Log.LogError("Crackpipe failed: " + ex);
            }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == CrackPipeBurst)
            {
                Fx.SmokeBlast(position, rotation.x);
                return;
            }

            // Effect types this spell does not own keep the base behaviour.
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    public class CrackSpeedSpell : Spell
    {
        private const SpellEffectType CrackSpeedBoostEffect = (SpellEffectType)Fx.CrackSpeedCode;

        public override bool IsInstantCast => true;

        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null)
                return;
            // Duration is clamped to 1..120 seconds and multiplier to 1..5, so a multiplier of 1
            // adds no speed.
            float duration = Mathf.Clamp(Cfg.CrackSpeedDuration.Value, 1f, 120f);
            float multiplier = Mathf.Clamp(Cfg.CrackSpeedMultiplier.Value, 1f, 5f);
            // Duration goes in x and multiplier in y; the handler swaps them back into `Apply`'s
            // (multiplier, duration) order.
            RpcPlayEffect(CrackSpeedBoostEffect, casterPawn.transform.position,
                new Quaternion(duration, multiplier, 0f, 0f));
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == CrackSpeedBoostEffect)
            {
                // The handler runs on each receiving client, but only the client whose local
                // player is the caster changes movement; others just show the aura.
                var pawn = NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null;
                if (pawn != null && pawn.isLocalPlayer)
                    CrackSpeedBoost.Apply(pawn, rotation.y, rotation.x);
                Fx.Aura(AuraStyle.Speed, pawn != null ? pawn.transform : null, rotation.x);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>
    /// Lives on the caster's pawn and raises its movement through additive speed fields, then takes
    /// off exactly what it added when destroyed.
    /// </summary>
    internal class CrackSpeedBoost : MonoBehaviour
    {
        private Pawn pawn;
        private ControllerMovementComponent movement;
        private float addWalk;
        private float addSprint;
        /// <summary>
        /// The `Time.time` value at which the boost ends.
        /// </summary>
        private float until;
        /// <summary>
        /// Set only after `Begin` has added speed, so `OnDestroy` never subtracts amounts that were
        /// never added.
        /// </summary>
        private bool applied;

        public static void Apply(Pawn pawn, float multiplier, float duration)
        {
            // A recast while boosted only pushes the deadline later and keeps the first
            // multiplier. With 10 seconds left, an 8-second recast changes nothing, while a
            // 20-second recast extends it.
            var existing = pawn.GetComponent<CrackSpeedBoost>();
            if (existing != null)
            {
                existing.until = Mathf.Max(existing.until, Time.time + duration);
                return;
            }

            var boost = pawn.gameObject.AddComponent<CrackSpeedBoost>();
            boost.Begin(pawn, multiplier, duration);
        }

        private void Begin(Pawn pawn, float multiplier, float duration)
        {
            this.pawn = pawn;
            until = Time.time + duration;
            // The movement component is reached through the state machine's move-jump state; any
            // null link leaves it null.
            movement = pawn.ControllerStateMachine != null && pawn.ControllerStateMachine.MoveJumpState != null
                ? pawn.ControllerStateMachine.MoveJumpState.MovementComponent
                : null;
            if (movement == null || movement._settings == null)
            {
                Plugin.Log.LogWarning("Crackspeed: couldn't find your movement settings.");
                // Destroying before `applied` is set makes `OnDestroy` a no-op.
                Destroy(this);
                return;
            }

            float walk = movement._settings.walkSpeed;
            float sprint = movement._settings.sprintSpeed;
            // With walk 4, sprint 7 and multiplier 2: `addWalk` = 4 × 1 = 4 and `addSprint` = (7 −
            // 4) × 1 = 3.
            addWalk = walk * (multiplier - 1f);
            addSprint = (sprint - walk) * (multiplier - 1f);

            movement.AdditiveWalkSpeed += addWalk;
            movement.AdditiveSprintSpeed += addSprint;

            // If the pawn is already sprinting, the live `_speed` is raised now too; `OnDestroy`
            // lowers it under the same sprint check.
            if (pawn.Blackboard != null && pawn.Blackboard.IsSprinting)
                movement._speed += addSprint;

            applied = true;
        }

        private void Update()
        {
            // Checked every frame, the boost ends at the deadline, when the pawn is gone, or when
            // it dies.
            if (Time.time >= until || pawn == null || pawn.IsDead)
                Destroy(this);
        }

        private void OnDestroy()
        {
            // Nothing to undo when `Begin` bailed out or the movement component has gone.
            if (!applied || movement == null)
                return;
            movement.AdditiveWalkSpeed -= addWalk;
            movement.AdditiveSprintSpeed -= addSprint;
            if (pawn != null && pawn.Blackboard != null && pawn.Blackboard.IsSprinting)
                movement._speed -= addSprint;
            applied = false;
        }
    }

    public class CrackFlightSpell : Spell
    {
        private const SpellEffectType CrackFlightEffect = (SpellEffectType)Fx.CrackFlightCode;

        public override bool IsInstantCast => true;

        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null)
                return;
            try
            {
                // Flight time scales the game's Updog duration by the config ratio, with the ratio
                // floored at 0.1 and the result clamped to 1..120. A duration of 10 with ratio 1.5
                // gives 15 seconds; a ratio of 0.05 acts as 0.1, which gives 1 second.
                float duration = Mathf.Clamp(
                    GameParts.UpdogDuration * Mathf.Max(0.1f, Cfg.CrackFlightVsUpdog.Value),
                    1f,
                    120f);
                casterPawn.NotifyTeleported();
                // Duration, horizontal speed (1..40) and climb rate (0.5..30) travel in x, y and
                // z, and the handler passes them to `CrackFlight.Begin` in that order.
                RpcPlayEffect(
                    CrackFlightEffect,
                    casterPawn.transform.position,
                    new Quaternion(
                        duration,
                        Mathf.Clamp(Cfg.CrackFlightSpeed.Value, 1f, 40f),
                        Mathf.Clamp(Cfg.CrackFlightClimb.Value, 0.5f, 30f),
                        0f));
                Plugin.Log.LogInfo($"Crack Flight for {duration:0.#}s.");
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("Crack Flight failed: " + ex);
            }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == CrackFlightEffect)
            {
                var pawn = NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null;
                // Only the caster's own client flies the pawn; the aura below is shown on every
                // receiving client.
                if (pawn != null && pawn.isLocalPlayer)
                    CrackFlight.Begin(pawn, rotation.x, rotation.y, rotation.z);
                Fx.Aura(AuraStyle.Flight, pawn != null ? pawn.transform : null, rotation.x);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>
    /// Runs on the caster's client and steers the pawn's rigidbody from input while flight lasts. A
    /// soft-landing phase follows in which fall speed is capped, and then the component removes
    /// itself.
    /// </summary>
    internal class CrackFlight : MonoBehaviour
    {
        /// <summary>
        /// The most the velocity may change per second, through `MoveTowards` in `FixedUpdate`.
        /// </summary>
        private const float Acceleration = 40f;
        private const float SafeFallSpeed = 6f;
        /// <summary>
        /// How long the soft-landing phase may last after flight time ends.
        /// </summary>
        private const float SoftLandingSeconds = 6f;

        private Pawn pawn;
        private Rigidbody body;
        private InputAction move;
        private InputAction jump;
        private InputAction crouch;
        private float until;
        private float softUntil;
        private float speed;
        private float climb;

        public static void Begin(Pawn pawn, float duration, float speed, float climb)
        {
            // Unlike the speed boost, a recast reruns `Setup`, so the newest speed and climb apply
            // and the deadline only grows.
            var flight = pawn.GetComponent<CrackFlight>();
            if (flight == null)
                flight = pawn.gameObject.AddComponent<CrackFlight>();
            flight.Setup(pawn, duration, speed, climb);
        }

        private void Setup(Pawn pawn, float duration, float speed, float climb)
        {
            this.pawn = pawn;
            this.speed = speed;
            this.climb = climb;
            // `Mathf.Max` keeps a shorter recast from cutting an active flight short.
            until = Mathf.Max(until, Time.time + duration);
            // Soft landing always ends 6 seconds after the flight deadline.
            softUntil = until + SoftLandingSeconds;
            body = pawn.ControllerStateMachine != null ? pawn.ControllerStateMachine.Rigidbody : null;

            var input = YAPYAP.InputManager.Instance;
            if (input != null)
            {
                move = input.GetActionByInputTarget(InputTarget.Move);
                jump = input.GetActionByInputTarget(InputTarget.Jump);
                crouch = input.GetActionByInputTarget(InputTarget.Crouch);
            }

            // A one-time upward velocity kick of 4 lifts the pawn off the ground; a kinematic body
            // is left alone.
            if (body != null && !body.isKinematic)
                body.AddForce(Vector3.up * 4f, ForceMode.VelocityChange);
        }

        /// <summary>
        /// Prefers the game's Move action; if reading it throws, the action is dropped for this
        /// flight and WASD is used instead.
        /// </summary>
        private Vector2 ReadMove()
        {
            try
            {
                if (move != null && move.enabled)
                    return Vector2.ClampMagnitude(move.ReadValue<Vector2>(), 1f);
            }
            catch (Exception)
            {
                move = null;
            }

            var keyboard = Keyboard.current;
            if (keyboard == null)
                return Vector2.zero;
            float x = (keyboard.dKey.isPressed ? 1f : 0f) - (keyboard.aKey.isPressed ? 1f : 0f);
            float y = (keyboard.wKey.isPressed ? 1f : 0f) - (keyboard.sKey.isPressed ? 1f : 0f);
            // Clamping keeps diagonals from being faster: (1, 1) has length about 1.414 and
            // becomes about (0.707, 0.707).
            return Vector2.ClampMagnitude(new Vector2(x, y), 1f);
        }

        /// <summary>
        /// Uses the game action when it is enabled; on an exception or a missing action, the given
        /// keyboard key decides.
        /// </summary>
        private static bool Pressed(InputAction action, Key fallback)
        {
            try
            {
                if (action != null && action.enabled)
                    return action.IsPressed();
            }
            catch (Exception)
            {
            }

            var keyboard = Keyboard.current;
            return keyboard != null && keyboard[fallback].isPressed;
        }

        internal float FlightUntil => until;

        /// <summary>
        /// Cuts active flight to now and starts a fresh 6-second soft landing; it does nothing once
        /// the flight phase is already over.
        /// </summary>
        public void EndFlightSoon()
        {
            if (until <= Time.time)
                return;
            until = Time.time;
            softUntil = until + SoftLandingSeconds;
        }

        private void FixedUpdate()
        {
            // Ends the component when the pawn or body is gone, the pawn is dead, or the
            // soft-landing window has passed.
            if (pawn == null || body == null || pawn.IsDead || Time.time > softUntil)
            {
                Destroy(this);
                return;
            }
            // A kinematic body is skipped without destroying the component, so control resumes if
            // it becomes non-kinematic before the deadline.
            if (body.isKinematic)
                return;

            if (Time.time < until)
            {
                Vector2 input = ReadMove();
                float lift = (Pressed(jump, Key.Space) ? 1f : 0f) - (Pressed(crouch, Key.LeftCtrl) ? 1f : 0f);

                Camera camera = Camera.main;
                // The forward vector keeps its vertical part, so looking up while moving forward
                // also climbs. Only the right vector is flattened, and it falls back to world
                // right when it is nearly vertical.
                Vector3 forward = camera != null ? camera.transform.forward : pawn.transform.forward;
                Vector3 right = camera != null ? camera.transform.right : pawn.transform.right;
                right.y = 0f;
                right = right.sqrMagnitude > 0.0001f ? right.normalized : Vector3.right;

                // With input (0, 1), speed 10, Space held and climb 5, the target velocity is
                // forward × 10 + up × 5.
                Vector3 movement = (forward * input.y + right * input.x) * speed + Vector3.up * (lift * climb);
                // Each physics step moves velocity at most `Acceleration × fixedDeltaTime` toward
                // the target. At a 0.02-second step that is 0.8, so going from rest to 10 takes
                // about 13 steps.
                body.linearVelocity = Vector3.MoveTowards(body.linearVelocity, movement, Acceleration * Time.fixedDeltaTime);
                // Adding the opposite of gravity as an acceleration lets the pawn hover when no
                // keys are held.
                if (body.useGravity)
                    body.AddForce(-Physics.gravity, ForceMode.Acceleration);
                return;
            }

            // From here on the pawn is in soft landing: there is no steering, and only the fall is
            // limited.
            Vector3 velocity = body.linearVelocity;
            // Downward speed is capped at 6; a step that caps it skips the ground check.
            if (velocity.y < -SafeFallSpeed)
            {
                velocity.y = -SafeFallSpeed;
                body.linearVelocity = velocity;
                return;
            }
            // Ends early once the pawn is no longer falling noticeably, at least 0.5 seconds after
            // flight ended, and the ray finds ground within 2.5 units below a point 0.2 above the
            // body. `~0` tests all layers, and triggers are ignored.
            if (velocity.y > -0.05f && Time.time > until + 0.5f &&
                Physics.Raycast(body.position + Vector3.up * 0.2f, Vector3.down, 2.5f, ~0, QueryTriggerInteraction.Ignore))
                Destroy(this);
        }
    }

    internal static class DagonMath
    {
        /// <summary>
        /// Splits `total` into `n` whole parts that add up to exactly `total`, because the
        /// differences of rounded running totals telescope. For total 10 and n 3 the running totals
        /// round to 0, 3, 7 and 10, so the parts are 3, 4 and 3. When n ≤ 1 the whole total is
        /// returned.
        /// </summary>
        public static int Share(int total, int i, int n)
        {
            return n <= 1 ? total : Mathf.RoundToInt((float)(total * (i + 1)) / n) - Mathf.RoundToInt((float)(total * i) / n);
        }
    }

    public class DagonWaterTorrentSpell : Spell
    {
        private const SpellEffectType DagonTorrentEffect = (SpellEffectType)Fx.DagonTorrentCode;

        public override bool IsInstantCast => true;

        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null)
                return;
            try
            {
                PokeAim.Get(casterPawn, out Vector3 eye, out Vector3 dir);
                // Range is clamped to 3..80, and the damage length is whatever
                // `Combat.FreeDistance` gives for that range, but at least 1.
                float range = Mathf.Clamp(Cfg.WaterTorrentRange.Value, 3f, 80f);
                float length = Mathf.Max(1f, Combat.FreeDistance(eye, dir, range, 0.25f, casterPawn.transform));
                Vector3 end = eye + dir * length;
                // The visual starts at the wand tip when one is found, otherwise at the eye;
                // damage is always traced from the eye.
                Vector3 tip = PokeAim.WandTip(this, out Vector3 hand) ? hand : eye;
                float duration = Mathf.Clamp(Cfg.WaterTorrentDuration.Value, 0.3f, 4f);
                // The damage runs on its own new GameObject, which ticks over the torrent's
                // duration and destroys itself.
                var runner = new GameObject("MOD_DagonTorrent").AddComponent<DagonTorrentRunner>();
                runner.Init(NetworkcasterIdentity, eye, dir, length, duration);

                // The far end goes in `position`; the visual start is in xyz and the duration in
                // w, and the handler unpacks them in that order.
                RpcPlayEffect(DagonTorrentEffect, end,
                    new Quaternion(tip.x, tip.y, tip.z, duration));
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("Water Torrent failed: " + ex);
            }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == DagonTorrentEffect)
            {
                Fx.DagonTorrent(this, new Vector3(rotation.x, rotation.y, rotation.z), position, rotation.w,
                    spellData != null ? spellData.impactEvent : default, 1f);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>
    /// Server-only object that spreads a torrent's damage over three capsule sweeps along the aim
    /// line.
    /// </summary>
    internal class DagonTorrentRunner : MonoBehaviour
    {
        private const int Pulses = 3;

        private NetworkIdentity caster;
        private Vector3 origin;
        private Vector3 dir;
        private float reach;
        private float duration;
        private float t;
        private int pulse;
        private int hits;

        public void Init(NetworkIdentity caster, Vector3 origin, Vector3 dir, float reach, float duration)
        {
            this.caster = caster;
            this.origin = origin;
            this.dir = dir;
            this.reach = reach;
            this.duration = duration;
        }

        private void Update()
        {
            // If the server stops, the runner removes itself without dealing further damage.
            if (!NetworkServer.active)
            {
                Destroy(gameObject);
                return;
            }
            t += Time.deltaTime;
            try
            {
                // Pulse i fires once `t` reaches i × duration / 3, so a duration of 1.5 fires at
                // 0, 0.5 and 1.0. Pulse 0 fires on the first frame, and the loop lets several
                // pulses catch up after a long frame. The runner ends right after the third pulse,
                // not at the full duration.
                while (pulse < Pulses && t >= pulse * duration / Pulses)
                {
                    Pulse(pulse);
                    pulse++;
                }
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("Water Torrent pulse failed: " + ex);
                // A failing pulse stops all later pulses, and the runner ends below.
                pulse = Pulses;
            }
            if (pulse >= Pulses)
            {
                Plugin.Log.LogInfo($"Water Torrent: {hits} hit(s) over {reach:0.#}m.");
                Destroy(gameObject);
            }
        }

        private void Pulse(int i)
        {
            // Each pulse deals its `DagonMath.Share` part, so the three pulses add up to exactly
            // the configured totals; negative settings count as 0.
            int enemy = DagonMath.Share(Mathf.Max(0, Cfg.WaterTorrentEnemyDamage.Value), i, Pulses);
            int player = DagonMath.Share(Mathf.Max(0, Cfg.WaterTorrentPlayerDamage.Value), i, Pulses);
            int prop = DagonMath.Share(Mathf.Max(0, Cfg.WaterTorrentPropDamage.Value), i, Pulses);
            float force = Mathf.Clamp(Cfg.WaterTorrentForce.Value, 0f, 60f);
            // The configured width is halved into a radius and clamped to 0.2..3.
            float radius = Mathf.Clamp(Cfg.WaterTorrentWidth.Value * 0.5f, 0.2f, 3f);
            // The push follows the aim with a slight upward tilt.
            Vector3 shove = (dir + Vector3.up * 0.15f).normalized;

            // The capsule starts 0.6 units ahead of the origin, and victims inside it are struck
            // again on each pulse.
            var struck = Combat.GatherCapsule(caster, origin + dir * 0.6f, origin + dir * reach,
                radius, Combat.BreakValuables);
            foreach (var victim in struck)
            {
                // Players are handled here and never reach `Strike`: they take damage only when
                // friendly fire is on and this pulse's player share is above 0.
                if (victim.Player != null)
                {
                    if (Cfg.FriendlyFire.Value && player > 0)
                    {
                        Combat.HitPlayer(victim.Player, player, force, shove, caster, false);
                        hits++;
                    }
                    continue;
                }
                if (Combat.Strike(victim, caster, shove, enemy, player, prop, force))
                    hits++;
            }
        }
    }

    public class DagonDeathSwarmSpell : Spell
    {
        private const SpellEffectType DagonSwarmEffect = (SpellEffectType)Fx.DagonSwarmCode;

        public override bool IsInstantCast => true;

        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null)
                return;
            try
            {
                PokeAim.Get(casterPawn, out Vector3 eye, out Vector3 aim);

                Vector3 dir = DomainHelpers.Flat(aim);
                // The swarm is traced from a point 1 unit above the pawn's origin, starting 1.2
                // units ahead of it.
                Vector3 caster = casterPawn.transform.position + Vector3.up * 1f;
                float range = Mathf.Clamp(Cfg.DeathSwarmRange.Value, 4f, 60f);
                float reach = Combat.FreeDistance(caster, dir, range + 1.2f, 0.5f, casterPawn.transform);
                // The 1.2 start offset and a 0.4 margin come off the free reach, with a floor of
                // 1.5. At range 20 with nothing in the way, reach is 21.2 and length is 19.6.
                float length = Mathf.Max(1.5f, reach - 1.2f - 0.4f);
                Vector3 start = caster + dir * 1.2f;
                Vector3 end = start + dir * length;

                // `baseSpeed` is units per second over the configured range; `speed` is the time
                // in seconds to cover `length`, clamped to 0.1..9.9. With range 20 and 4 seconds,
                // `baseSpeed` is 5 and `speed` is 19.6 / 5 = 3.92. The runner then gets length /
                // speed = 5 units per second.
                float baseSpeed = range / Mathf.Clamp(Cfg.DeathSwarmSeconds.Value, 0.5f, 8f);
                float speed = Mathf.Clamp(length / baseSpeed, 0.1f, 9.9f);
                float width = Mathf.Clamp(Cfg.DeathSwarmWidth.Value, 1.5f, 14f);

                var runner = new GameObject("MOD_DagonSwarm").AddComponent<DagonSwarmRunner>();
                runner.Init(NetworkcasterIdentity, start, dir, length, length / speed, width);

                // Width and travel time share one float: width × 10 in the thousands and time ×
                // 100 below them. Width 6 and time 3.92 give 60 × 1000 + 392 = 60392. The 9.9 cap
                // keeps the lower part at 990 or less, so it never spills into the width digits.
                float packed = Mathf.Round(width * 10f) * 1000f + Mathf.Round(speed * 100f);
                RpcPlayEffect(DagonSwarmEffect, start, new Quaternion(end.x, end.y, end.z, packed));
                Plugin.Log.LogInfo($"Death Swarm: {length:0.#}m in {speed:0.##}s.");
            }
            catch (Exception ex)
            {
                Plugin.Log.LogError("Death Swarm failed: " + ex);
            }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == DagonSwarmEffect)
            {
                // Unpacking 60392: 60.392 floors to 60, the remainder 392 becomes 3.92 seconds,
                // and 60 / 10 gives width 6. The tiny epsilon guards the floor against float
                // error.
                float packed = Mathf.Max(0f, rotation.w);
                float width = Mathf.Floor(packed / 1000f + 0.0001f);
                float speed = (packed - width * 1000f) / 100f;
                Fx.DagonSwarm(position, new Vector3(rotation.x, rotation.y, rotation.z),
                    width / 10f, speed,
                    spellData != null ? spellData.impactEvent : default);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>
    /// Server-only object that moves a 5-unit swarm body along a line. It bites each victim up to
    /// three times as the body passes, based on how far the head has moved beyond the victim.
    /// </summary>
    internal class DagonSwarmRunner : MonoBehaviour
    {
        public const float BodyLength = 5f;
        private const int Bites = 3;

        private NetworkIdentity caster;
        private Vector3 start;
        private Vector3 dir;
        private float length;
        private float speed;
        private float width;
        private float t;
        private float nextTick;
        private int bites;
        /// <summary>
        /// Held by reference in the dictionary, so raising `Count` on a looked-up record updates
        /// the stored one.
        /// </summary>
        private class Bitten { public int Count; }
        private readonly Dictionary<UnityEngine.Object, Bitten> bitten = new Dictionary<UnityEngine.Object, Bitten>();

        public void Init(NetworkIdentity caster, Vector3 start, Vector3 dir, float length, float speed, float width)
        {
            this.caster = caster;
            this.start = start;
            this.dir = dir;
            this.length = length;
            // Here `speed` is units per second, floored at 0.5.
            this.speed = Mathf.Max(0.5f, speed);
            this.width = width;
        }

        private void Update()
        {
            if (!NetworkServer.active)
            {
                Destroy(gameObject);
                return;
            }
            t += Time.deltaTime;
            // Damage is checked at most every 0.1 seconds rather than every frame.
            if (t < nextTick)
                return;
            nextTick = t + 0.1f;

            // `head` is the front, `tail` is the front capped at the line's end, and `nearEdge` is
            // the back of the body. At speed 5 and t = 2 the body covers 5..10.
            float head = speed * t;
            float tail = Mathf.Min(head, length);
            float nearEdge = Mathf.Max(0f, head - BodyLength);
            // Ends when the back of the body passes the line's end (at length 19.6 and speed 5,
            // that is at t = 4.92), or after 15 seconds at most.
            if (nearEdge >= length || t > 15f)
            {
                Plugin.Log.LogInfo($"Death Swarm: {bites} bite(s) on {bitten.Count} thing(s).");
                Destroy(gameObject);
                return;
            }
            // Skips ticks where the body segment on the line is shorter than 0.05.
            if (tail - nearEdge < 0.05f)
                return;

            try
            {
                Vector3 mid = start + dir * ((tail + nearEdge) * 0.5f) + Vector3.up * 0.1f;
                // `LookRotation(dir)` turns the box's z axis along the line, so z gets half the
                // segment plus 0.4, x gets half the width, and y gets 1.6.
                Vector3 half = new Vector3(width * 0.5f, 1.6f, (tail - nearEdge) * 0.5f + 0.4f);
                // Bites are 5 / 3 ≈ 1.67 units apart along the body.
                float spacing = BodyLength / Bites;
                var mouth = caster != null ? caster.transform : null;
                var caught = Combat.GatherBox(caster, mid, half,
                    Quaternion.LookRotation(dir), Combat.BreakValuables);
                foreach (var victim in caught)
                {
                    var key = victim.Key;
                    if (key == null)
                        continue;
                    Bitten record;
                    if (!bitten.TryGetValue(key, out record))
                    {
                        record = new Bitten();
                        bitten[key] = record;
                    }
                    if (record.Count >= Bites)
                        continue;

                    float along = Vector3.Dot(victim.Point - start, dir);
                    // A victim earns one bite when the head reaches it and another for each 1.67
                    // units the head moves past it, up to 3. At position 6 with the head at 8:
                    // floor(2 / 1.67) + 1 = 2.
                    int deserved = Mathf.Clamp(Mathf.FloorToInt((head - along) / spacing) + 1, 0, Bites);
                    if (deserved <= record.Count)
                        continue;
                    // The wall check runs from the victim's point on the line, clamped to the line
                    // and raised to the victim's height. A blocked victim keeps its count and can
                    // be bitten on a later tick.
                    Vector3 bitePoint = start + dir * Mathf.Clamp(along, 0f, length);
                    bitePoint.y = victim.Point.y;
                    if (Combat.BlockedByWall(bitePoint, victim.Point, mouth, victim.Root))
                        continue;

                    int enemy = 0;
                    int player = 0;
                    int prop = 0;
                    // Adds up the shares for every bite earned since the last tick, so a victim
                    // bitten late still takes the full configured totals over its three bites.
                    for (int i = record.Count; i < deserved; i++)
                    {
                        enemy += DagonMath.Share(Mathf.Max(0, Cfg.DeathSwarmEnemyDamage.Value), i, Bites);
                        player += DagonMath.Share(Mathf.Max(0, Cfg.DeathSwarmPlayerDamage.Value), i, Bites);
                        prop += DagonMath.Share(Mathf.Max(0, Cfg.DeathSwarmPropDamage.Value), i, Bites);
                    }
                    record.Count = deserved;
                    // Each bite pushes along the swarm with a random spread and a slight lift.
                    Vector3 shove = (dir + UnityEngine.Random.insideUnitSphere * 0.3f + Vector3.up * 0.2f)
                        .normalized;
                    if (victim.Player != null)
                    {
                        if (Cfg.FriendlyFire.Value && player > 0)
                        {
                            Combat.HitPlayer(victim.Player, player, 3f, shove, caster, false);
                            bites++;
                        }
                        continue;
                    }
                    if (Combat.Strike(victim, caster, shove, enemy, player, prop, 3f))
                        bites++;
                }
            }
            catch (Exception ex)
            {
                // Any failure during a bite tick ends the swarm.
                Plugin.Log.LogError("Death Swarm bite failed: " + ex);
                Destroy(gameObject);
            }
        }
    }
}
