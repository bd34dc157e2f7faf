/*
 * Lifts an enemy or a loose physics prop, holds it in the air, then throws it along the caster's
 * current aim, all driven on the server. The spell picks the target and starts an
 * AlakazamLiftRunner, which moves the target each frame through rise, hold and flight phases. A
 * thrown NPC is steered onto a floor spot, damaged, and jolts things nearby; a thrown prop is
 * given a ballistic velocity, and breakable ones are set to shatter. When an NPC lands, the runner
 * calls SvLanded, which sends the landing effect. Round start and end destroy any runner still
 * active.
 */
using System;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// PSYCHIC — cast at an enemy or a loose physics prop under the
    /// crosshair. The target rises over a short wind-up, hangs for the hold
    /// time, then is flung along the caster's aim. A flung enemy lands on a
    /// floor patch along the flight, takes damage and jolts everything
    /// around the landing spot; a flung breakable prop shatters on impact.
    /// </summary>
    public class AlakazamPsychicSpell : Spell
    {
        private const SpellEffectType AlakazamPsychicChannel = (SpellEffectType)Fx.AlakazamPsychicCode;
        private const SpellEffectType AlakazamPsychicLandedChannel = (SpellEffectType)Fx.AlakazamPsychicLandCode;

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
                Vector3 eye; Vector3 aim;
                PokeAim.Get(casterPawn, out eye, out aim);
                float range = Mathf.Clamp(Cfg.AlakazamPsychicRange.Value, 2f, 60f);
                float hold = Mathf.Clamp(Cfg.AlakazamPsychicHoldSeconds.Value, 0.2f, 10f);
                Combat.TargetHit hit = Combat.CastForTarget(NetworkcasterIdentity, netIdentity,
                    eye, aim, range, 0.6f);
                uint liftedId;
                // An NPC is tried first. A prop is tried only if no NPC lift started and its
                // rigidbody is non-kinematic. If neither works, the cast is refunded.
                if (hit.Npc != null && !hit.Npc.IsKilled && !Combat.IsProtectedNpc(hit.Npc)
                    && AlakazamLiftRunner.Begin(this, casterPawn, NetworkcasterIdentity,
                        hit.Npc, null, hold))
                {
                    liftedId = hit.Npc.netId;
                }
                else if (hit.Obstacle != null && hit.Obstacle.attachedRigidbody != null
                    && !hit.Obstacle.attachedRigidbody.isKinematic
                    && AlakazamLiftRunner.Begin(this, casterPawn, NetworkcasterIdentity,
                        null, hit.Obstacle.attachedRigidbody, hold))
                {
                    NetworkIdentity ni = hit.Obstacle.attachedRigidbody.GetComponentInParent<NetworkIdentity>();
                    // liftedId is 0 when the prop has no NetworkIdentity above it.
                    liftedId = ni != null ? ni.netId : 0u;
                }
                else
                {
                    CharizardKit.Refund(this, "Psychic", "nothing it can lift under the crosshair");
                    return;
                }
                RpcPlayEffect(AlakazamPsychicChannel, hit.Point,
                    new Quaternion(liftedId, hold + 1.2f, casterPawn.netId, 0f));
            }
            catch (Exception e) { Plugin.Log.LogError("Psychic failed: " + e); }
        }

        /// <summary>
        /// Called by the runner after an NPC lands, so clients play the landing effect at that
        /// spot.
        /// </summary>
        public void SvLanded(Vector3 at)
        {
            try { RpcPlayEffect(AlakazamPsychicLandedChannel, at, Quaternion.identity); }
            catch (Exception) { }
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if (effectType == AlakazamPsychicChannel)
            {
                // The caster is resolved from the netId in z, falling back to the spell's own
                // caster pawn.
                Fx.AlakazamPsychic(
                    Who.Named(rotation.z, NetworkcasterIdentity != null
                        ? NetworkcasterIdentity.GetComponent<Pawn>() : null),
                    (uint)Mathf.RoundToInt(rotation.x), position, rotation.y);
            }
            else if (effectType == AlakazamPsychicLandedChannel)
            {
                Fx.PlaySound(spellData != null ? spellData.impactEvent : default(FMODUnity.EventReference),
                    position);
                CharizardKitFx.Burst(position + Vector3.up * 0.4f, 1.6f,
                    Fx.AlakazamGold, Fx.AlakazamPurple, 40);
                Fx.Shake(position, 8f, 0.35f);
            }
            else base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }

    /// <summary>
    /// Server-side driver for one lift. Update advances a timer t through rise (RiseTime), hold
    /// (hold), and flight (FlyTime). It destroys itself once the target is gone, killed or landed.
    /// </summary>
    internal class AlakazamLiftRunner : MonoBehaviour
    {
        private const float Lift = 1.6f;
        private const float RiseTime = 0.45f;
        private const float FlyTime = 0.55f;
        private AlakazamPsychicSpell spell;
        private Pawn caster;
        private NetworkIdentity casterId;
        private NpcBehaviour npc;
        private Rigidbody body;
        private string key;
        private Vector3 start;
        private Vector3 high;
        private Vector3 land;
        private float hold;
        private float t;
        private bool thrown;
        private bool landed;

        /// <summary>
        /// Returns false, creating nothing, when the NPC can't be held or the prop is in an
        /// inventory or destroyed. It also returns false when both targets are null.
        /// </summary>
        public static bool Begin(AlakazamPsychicSpell spell, Pawn caster,
            NetworkIdentity casterId, NpcBehaviour npc, Rigidbody body, float hold)
        {
            string key = null;
            if (npc != null)
            {
                key = "AlakazamPsychic" + npc.netId;
                // Holding the NPC under a per-NPC key stops its movement during the lift. A failed
                // Add refuses the lift.
                if (!NpcHold.Add(npc, key, 0f)) return false;
            }
            else if (body != null)
            {
                NetworkPhysicsPropDestroy p = body.GetComponentInParent<NetworkPhysicsPropDestroy>();
                if (p != null && (p.IsInInventory() || p.isDestroyed)) return false;
            }
            else return false;
            AlakazamLiftRunner r = new GameObject("MOD_AlakazamLift").AddComponent<AlakazamLiftRunner>();
            r.spell = spell;
            r.caster = caster;
            r.casterId = casterId;
            r.npc = npc;
            r.body = body;
            r.key = key;
            r.hold = hold;
            r.start = npc != null ? npc.transform.position : body.position;
            // The headroom probe starts 2 units up for an NPC or 0.5 for a prop, and looks at most
            // Lift + 0.5 upward.
            float headroom = Combat.HeadroomAbove(r.start + Vector3.up * (npc != null ? 2f : 0.5f),
                npc != null ? npc.transform : body.transform, Lift + 0.5f);
            // Peak height is the headroom minus 0.3, clamped to 0.3–1.6. A headroom of 1.2 lifts
            // 0.9; a headroom of 3 lifts the full 1.6.
            r.high = r.start + Vector3.up * Mathf.Clamp(headroom - 0.3f, 0.3f, Lift);
            RoundEvents.Started += r.Stop;
            RoundEvents.Ended += r.Stop;
            return true;
        }

        private void Stop()
        {
            // this != null uses Unity's check, which skips objects already destroyed.
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            // Ends the lift off-server, when both targets are null, when the NPC is killed, or
            // once landed was set on the previous frame.
            if (!NetworkServer.active || ((npc == null && body == null)
                || (npc != null && npc.IsKilled) || landed))
            {
                Destroy(gameObject);
                return;
            }
            t += Time.deltaTime;
            try
            {
                if (t < RiseTime + hold)
                {
                    float p = Mathf.Clamp01(t / RiseTime);
                    // Ease-out rise: at p = 0.5 the target is 75% of the way up. A small bob of
                    // 0.08 units grows in with p and continues through the hold.
                    Vector3 pos = Vector3.Lerp(start, high, 1f - (1f - p) * (1f - p))
                        + Vector3.up * Mathf.Sin(t * 4f) * 0.08f * p;
                    Place(pos);
                    return;
                }
                // Throw runs once, on the first frame after the hold.
                if (!thrown) Throw();
                float f = Mathf.Clamp01((t - RiseTime - hold) / FlyTime);
                // An NPC follows a lerp from the peak to the landing spot with an arc 1.2 units
                // high at mid-flight. A prop flies on its own physics and counts as landed when
                // flight time ends or it turns kinematic.
                if (npc != null)
                {
                    Vector3 pos = Vector3.Lerp(high, land, f)
                        + Vector3.up * Mathf.Sin(f * Mathf.PI) * 1.2f;
                    Place(pos);
                    if (f >= 1f) Land(land);
                }
                else if (f >= 1f || (body != null && body.isKinematic)) landed = true;
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Psychic failed: " + e);
                Destroy(gameObject);
            }
        }

        private void Place(Vector3 p)
        {
            if (npc != null) CharizardKit.MoveNpc(npc, p);
            else if (body != null)
            {
                // Steers the prop by velocity, not position: gain 8 toward the target point,
                // capped at 12 units/s, with spin eased toward a slow turn about the vertical.
                Vector3 v = (p - body.position) * 8f;
                body.linearVelocity = Vector3.ClampMagnitude(v, 12f);
                body.angularVelocity = Vector3.Lerp(body.angularVelocity,
                    Vector3.up * 2f, Time.deltaTime * 4f);
            }
        }

        private void Throw()
        {
            thrown = true;
            Vector3 from = npc != null ? npc.transform.position : body.position;
            Vector3 aimAt = from;
            if (caster != null && !caster.IsDead)
            {
                Vector3 eye; Vector3 dir;
                PokeAim.Get(caster, out eye, out dir);
                float range = Mathf.Clamp(Cfg.AlakazamPsychicThrowRange.Value, 2f, 50f);
                Vector3 far = Combat.CastForTarget(casterId, null, eye, dir, range + 8f, 0.3f)
                    .Point - dir * 0.5f;
                aimAt = far;
                Vector3 off = far - from;
                // Limits the throw to the configured range. With a range of 20 and an aimed point
                // 30 m away, the target becomes 20 m along the same line.
                if (off.magnitude > range) aimAt = from + off.normalized * range;
            }
            if (npc != null)
            {
                // The first floor patch from the aim point back toward the
                // thrower that no wall shields; with none, the lift's start.
                Vector3 to = start;
                // Nine samples from the aim point (s = 0) back to the current position (s = 8).
                for (int s = 0; s <= 8; s++)
                {
                    Vector3 step = Vector3.Lerp(aimAt, from, s / 8f);
                    Vector3 patch;
                    if (!Decoys.OnFloor(step, 2.5f, out patch)) continue;
                    if (Combat.BlockedByWall(from, patch + Vector3.up, npc.transform))
                        continue;
                    to = patch;
                    break;
                }
                land = to;
            }
            else
            {
                NetworkPhysicsPropDestroy prop = body.GetComponentInParent<NetworkPhysicsPropDestroy>();
                Vector3 off = aimAt - body.position;
                float t = 0.6f;
                // Velocity that reaches aimAt in 0.6 s under gravity. For a 6 m flat offset this
                // gives 10 m/s across plus 2.94 m/s upward, capped at 30 m/s.
                Vector3 v = off / t - Physics.gravity * (0.5f * t);
                body.linearVelocity = Vector3.ClampMagnitude(v, 30f);
                body.angularVelocity = UnityEngine.Random.onUnitSphere * 10f;
                // Reuses any existing shatter component on the body, else adds one, then arms it
                // with the prop and caster.
                if (prop != null && Combat.IsBreakable(prop, Combat.BreakValuables))
                {
                    GameObject go = body.gameObject;
                    MalfoyShatterOnImpact s = go.GetComponent<MalfoyShatterOnImpact>()
                        ?? go.AddComponent<MalfoyShatterOnImpact>();
                    s.Arm(prop, casterId, 3f);
                }
            }
        }

        private void Land(Vector3 at)
        {
            // Setting landed first lets the next Update destroy the runner.
            landed = true;
            if (npc != null) NpcHold.Release(npc, key);
            int dmg = Mathf.Max(0, Cfg.AlakazamPsychicEnemyDamage.Value);
            // The thrown NPC takes the full damage; others in the 1.8-unit sphere take dmg / 2 in
            // integer division, so 25 becomes 12.
            if (npc != null) CharizardKit.Hit(npc, dmg, Vector3.down, 0f, casterId, true);
            foreach (Combat.Victim v in Combat.GatherSphere(casterId,
                at + Vector3.up * 0.6f, 1.8f, Combat.BreakValuables))
            {
                // Skips the thrown NPC so it is not struck a second time.
                if (v.Npc == npc) continue;
                Vector3 d = DomainHelpers.Flat(v.Point - at);
                if (d.sqrMagnitude < 0.01f) d = Vector3.forward;
                if (v.Npc != null) v.Npc.CollisionHitThisFrame = false;
                Combat.Strike(v, casterId, (d.normalized + Vector3.up * 0.4f).normalized,
                    dmg / 2, 0, Mathf.Max(0, Cfg.AlakazamPsychicPropDamage.Value), 8f);
            }
            if (spell != null) spell.SvLanded(at);
        }

        private void OnDestroy()
        {
            // Removing a new delegate for the same target and method unsubscribes the one added in
            // Begin.
            RoundEvents.Started -= new System.Action(Stop);
            RoundEvents.Ended -= new System.Action(Stop);
            // Releases the NPC hold if the runner is destroyed before landing.
            if (npc != null && key != null) NpcHold.Release(npc, key);
        }
    }
}
