using System;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // ------------------------------------------------------------------ Body Slam

    // Leaps up and forward, then slams down, hurting everything nearby and shaking the ground.
    public class Poke2BodySlamSpell : Spell
    {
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
                Vector3 from, target;
                // Target is used as a direction from here on, not as a point.
                PokeAim.Get(casterPawn, out from, out target);
                Vector3 dir = DomainHelpers.Flat(target);
                if (dir.sqrMagnitude < 0.01f) dir = DomainHelpers.Flat(casterPawn.transform.forward);
                dir = dir.sqrMagnitude > 0.0001f ? dir.normalized : Vector3.forward;
                float leap = Mathf.Clamp(Cfg.BodySlamLeap.Value, 0f, 12f);

                // Flags the coming forced movement before the runner and the client start moving
                // the caster.
                casterPawn.NotifyTeleported();
                // Landing and damage are decided here on the server. The Rpc below only drives the
                // owning client's motion.
                BodySlamRunner.Begin(this, casterPawn, NetworkcasterIdentity);
                // The quaternion carries the flat direction as x and z plus the leap distance.
                RpcPlayEffect((SpellEffectType)FxType.BodySlamLeap, casterPawn.transform.position,
                    new Quaternion(dir.x, dir.z, leap, 0f));
            }
            catch (Exception e) { Plugin.Log.LogError("Body Slam failed: " + e); }
        }

        // Called by the runner exactly once, on the floor it landed on.
        public void SvImpact(Vector3 floor, float radius)
        {
            RpcPlayEffect((SpellEffectType)FxType.BodySlamImpact, floor, new Quaternion(radius, 0f, 0f, 0f));
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            switch ((FxType)effectType)
            {
                case FxType.BodySlamLeap:
                {
                    Pawn body = NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null;
                    // Only the owning client moves the body, because the caster's rigidbody is
                    // driven locally. Other clients only show effects.
                    if (body != null && body.isLocalPlayer)
                        BodySlamMove.Begin(body, new Vector3(rotation.x, 0f, rotation.y), rotation.z);
                    if (body != null) Fx.BodySlamLeap(body.transform);
                    break;
                }
                case FxType.BodySlamImpact:
                    Fx.BodySlamImpact(position, rotation.x);
                    break;
                default:
                    base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
                    break;
            }
        }
    }

    // Owns the fall on the server, which is where the landing is found and the damage dealt.
    internal class BodySlamRunner : MonoBehaviour
    {
        private Poke2BodySlamSpell spell;
        private Pawn caster;
        private NetworkIdentity casterId;
        private float t;
        private float startY;
        private float maxY;
        private float landedAt = -1f;
        private bool locked;
        /// <summary>
        /// Longer than the client's 1.4s leap, so the server still sees the landing if motion
        /// arrives late.
        /// </summary>
        private const float MaxTime = 1.8f;

        public static void Begin(Poke2BodySlamSpell spell, Pawn caster, NetworkIdentity casterId)
        {
            GameObject go = new GameObject("MOD_BodySlamRunner");
            BodySlamRunner r = go.AddComponent<BodySlamRunner>();
            r.spell = spell;
            r.caster = caster;
            r.casterId = casterId;
            r.startY = caster.transform.position.y;
            r.maxY = r.startY;
            if (caster.Hurtbox != null)
            {
                // Keep the caster from taking damage while in the air.
                caster.Hurtbox.SvIncreaseInvulnerableLocks();
                // Covers the longest airtime plus a margin after a forced slam.
                caster.Hurtbox.InvulnerableTime = Time.time + MaxTime + 0.6f;
                r.locked = true;
            }
        }

        private void Update()
        {
            if (!NetworkServer.active || caster == null || caster.IsDead) { Destroy(gameObject); return; }
            t += Time.deltaTime;
            if (landedAt >= 0f)
            {
                // Hold the lock a moment after landing.
                if (t >= landedAt + 0.35f) Destroy(gameObject);
                return;
            }

            Vector3 p = caster.transform.position;
            maxY = Mathf.Max(maxY, p.y);
            Vector3 ground;
            bool found = GroundUnder(p, out ground);
            bool grounded = found && (p.y - ground.y) < 0.55f;
            // Past the top of the leap and coming back down onto ground.
            bool somethingKicked = (p.y - maxY) < -0.2f && (maxY - startY) > 0.35f;
            // Ground within 0.25s could be the starting floor, so a landing then needs a real
            // peak. After 0.9s any ground counts, for leaps that never rose.
            if ((t > 0.25f && somethingKicked && grounded) || (t > 0.9f && grounded))
            {
                Slam(ground);
                return;
            }
            // The time limit forces a slam, at the found ground or at the current position.
            if (t >= MaxTime) Slam(found ? ground : p);
        }

        // Down to the first thing under the caster that counts as ground:
        // never a player, an NPC, a ragdoll, or the caster itself.
        private bool GroundUnder(Vector3 p, out Vector3 ground)
        {
            ground = p;
            RaycastHit[] hits = Physics.RaycastAll(p + Vector3.up * 0.3f, Vector3.down, 6f, ~0,
                QueryTriggerInteraction.Ignore);
            // RaycastAll is unordered, so hits are sorted to take the nearest ground.
            Array.Sort(hits, delegate (RaycastHit a, RaycastHit b) { return a.distance.CompareTo(b.distance); });
            foreach (RaycastHit h in hits)
            {
                Collider col = h.collider;
                if (col == null) continue;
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
            // Set before damage so an exception still ends the runner on its timer.
            landedAt = t;
            try
            {
                float radius = Mathf.Clamp(Cfg.BodySlamRadius.Value, 1f, 15f);
                int struck = Combat.SmashArea(casterId, floor, radius, Cfg.BodySlamEnemyDamage.Value,
                    Cfg.BodySlamPlayerDamage.Value, Cfg.BodySlamPropDamage.Value, 14f, 0.7f);
                if (spell != null) spell.SvImpact(floor, radius);
                Plugin.Log.LogInfo(string.Format("Body Slam landed, hitting {0} thing(s).", struck));
            }
            catch (Exception e) { Plugin.Log.LogError("Body Slam failed: " + e); }
        }

        private void OnDestroy()
        {
            if (!locked) return;
            try
            {
                if (caster != null && caster.Hurtbox != null) caster.Hurtbox.SvDecreaseInvulnerableLocks();
            }
            catch (Exception) { }
        }
    }

    // Runs on the casting player's own client and drives their rigidbody through the leap and the slam.
    [DefaultExecutionOrder(-1000)]
    internal class BodySlamMove : MonoBehaviour
    {
        private const float Gravity = 24f;
        private const float SlamSpeed = 19f;
        private const float MaxTime = 1.4f;

        private Pawn pawn;
        private Rigidbody body;
        private ControllerMovementComponent movement;
        private Vector3 dir;
        private float forward;
        private float rise;
        private float apexTime;
        private float t;
        private bool slamming;
        private bool landed;
        private float landedAt;
        private float stuckFor;

        public static void Begin(Pawn pawn, Vector3 dir, float leap)
        {
            BodySlamMove m = pawn.GetComponent<BodySlamMove>();
            // Reused if already present, and Setup resets all state, so a new cast restarts the
            // leap.
            if (m == null) m = pawn.gameObject.AddComponent<BodySlamMove>();
            m.Setup(pawn, dir, leap);
        }

        private void Setup(Pawn pawn, Vector3 dir, float leap)
        {
            this.pawn = pawn;
            this.dir = dir.sqrMagnitude > 0.0001f ? dir.normalized : DomainHelpers.Flat(pawn.transform.forward).normalized;
            body = pawn.ControllerStateMachine != null ? pawn.ControllerStateMachine.Rigidbody : null;
            movement = pawn.ControllerStateMachine != null && pawn.ControllerStateMachine.MoveJumpState != null
                ? pawn.ControllerStateMachine.MoveJumpState.MovementComponent : null;
            t = 0f; stuckFor = 0f; slamming = false; landed = false;

            // Never launch past what is overhead.
            float bodyScale = Mathf.Max(0.2f, pawn.transform.localScale.y);
            // Peak height is headroom less 0.25, held to 0.15..1.5. It is measured from head
            // height, 1.7 times the body scale.
            float reach = Mathf.Clamp(
                Combat.HeadroomAbove((body != null ? body.position : pawn.transform.position) + Vector3.up * 1.7f * bodyScale, pawn.transform, 3f) - 0.25f,
                0.15f, 1.5f);
            // Launch speed that stops exactly at reach under Gravity. Reach 1.5 gives rise ≈ 8.49
            // and apex ≈ 0.354s.
            rise = Mathf.Sqrt(2f * Gravity * reach);
            apexTime = rise / Gravity;
            float fallHeight = reach;
            // The slam falls at a steady SlamSpeed, plus one step of slack: 1.5/19+0.04 ≈ 0.119s.
            float fallTime = fallHeight / SlamSpeed + 0.04f;
            // forward is marching during both phases, so it must cover the whole climb and the whole drop.
            forward = Mathf.Min(16f, Mathf.Clamp(leap, 0f, 12f) / Mathf.Max(0.2f, apexTime + fallTime));
            if (pawn.Hurtbox != null) pawn.Hurtbox.InvulnerableTime = Time.time + MaxTime + 0.8f;
        }

        private void FixedUpdate()
        {
            if (pawn == null || body == null || pawn.IsDead) { Destroy(this); return; }
            t += Time.fixedDeltaTime;

            // A kinematic body cannot be driven; give up after a short wait.
            if (body.isKinematic)
            {
                stuckFor += Time.fixedDeltaTime;
                // t keeps counting while stuck, so MaxTime still ends it.
                if (stuckFor > 0.2f || t >= MaxTime) Destroy(this);
                return;
            }
            if (landed)
            {
                if (t > landedAt + 0.15f) Destroy(this);
                return;
            }

            Vector3 vel;
            if (!slamming)
            {
                float up = rise - Gravity * t;
                // Ascent ends at apex. The step that reaches it still uses up 0 while the next
                // starts the slam.
                if (up <= 0f || t >= apexTime) slamming = true;
                vel = dir * forward + Vector3.up * Mathf.Max(0f, up);
            }
            else
            {
                // Keep a little forward drift while slamming down.
                vel = dir * forward * 0.35f + Vector3.down * SlamSpeed;
                if (OnGround() || t >= MaxTime) { Land(); return; }
            }

            body.linearVelocity = vel;
            try
            {
                // The controller's goal velocity is matched so its own movement does not pull
                // against the leap. Any failure turns this off for the rest of the leap.
                if (movement != null) movement._goalVel = new Vector3(vel.x, 0f, vel.z);
                // Grounding would clamp or snap the body, so it is forced off each step.
                if (movement != null && movement._groundingComponent != null) movement._groundingComponent.ForceUngrounded();
            }
            catch (Exception) { movement = null; }
            // Cancel the engine's gravity so the set velocity holds.
            if (body.useGravity) body.AddForce(-Physics.gravity, ForceMode.Acceleration);
        }

        private bool OnGround()
        {
            // Look ahead a little more than one step's fall at SlamSpeed.
            float lead = 0.3f + SlamSpeed * Time.fixedDeltaTime * 1.5f;
            // Starts a little above the body so a floor already touched is still hit.
            RaycastHit[] hits = Physics.RaycastAll(body.position + Vector3.up * 0.25f, Vector3.down, lead,
                ~0, QueryTriggerInteraction.Ignore);
            foreach (RaycastHit h in hits)
                if (!Combat.IsPassable(h.collider, pawn.transform)) return true;
            return false;
        }

        private void Land()
        {
            landed = true; landedAt = t;
            body.linearVelocity = Vector3.zero;
            try { if (movement != null) movement._goalVel = Vector3.zero; } catch (Exception) { }
            Fx.Shake(pawn.transform.position, 6f, 0.7f);
        }
    }
}
