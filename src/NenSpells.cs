/*
 * Two Nen spells whose effects are custom codes cast to SpellEffectType and routed through an
 * overridden RPC handler; other codes go to the base handler. Bungee Gum works in three parts. On
 * the server, activation picks a target, starts a BungeeRunner and broadcasts the fire effect.
 * Each client's handler then draws the strand, and the caster's own client adds a BungeePull that
 * physically reels the caster in. Meanwhile the server runner waits for the caster to come close,
 * applies the slam and sends the impact effect back through SvImpact. Godspeed only broadcasts
 * duration and multiplier, and the caster's own client applies the speed boost.
 */
using BepInEx;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Bungee Gum: the caster fires a sticky strand at whatever it hits (a monster, a player, a loose prop
    /// or a wall). After a brief stretch the caster is reeled in toward the stuck point; arriving next to a
    /// monster or a breakable prop slams into it.
    /// </summary>
    public class NenBungeeGumSpell : Spell
    {
        private const int FxFire = 7901;
        private const int FxImpact = 7902;

        public override bool IsInstantCast => true;

        /// <summary>
        /// spellData is filled from the store only when unset, and before base.Awake runs.
        /// </summary>
        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            // Only the server resolves the target; elsewhere only the base activation runs.
            if (!NetworkServer.active || casterPawn == null) return;
            try
            {
                PokeAim.Get(casterPawn, out Vector3 from, out Vector3 dir);
                float range = Mathf.Clamp(Cfg.BungeeRange.Value, 3f, 80f);
                Combat.TargetHit hit = Combat.CastForTarget(NetworkcasterIdentity, netIdentity, from, dir, range, 0.5f);
                NetworkIdentity svStuck = null;
                // A monster, player or non-kinematic prop gives a networked object to follow. A
                // static obstacle such as a wall leaves svStuck null and uses the fixed hit point.
                // Only a complete miss returns the charge.
                if (hit.Npc != null) svStuck = hit.Npc.netIdentity;
                else if (hit.Player != null) svStuck = hit.Player.netIdentity;
                else if (hit.Obstacle != null)
                {
                    Rigidbody rb = hit.Obstacle.attachedRigidbody;
                    if (rb != null && !rb.isKinematic) svStuck = hit.Obstacle.GetComponentInParent<NetworkIdentity>();
                }
                else { Refund("nothing to stick to"); return; }

                Vector3 point = hit.Point;
                float dist = Vector3.Distance(casterPawn.transform.position + Vector3.up, point);
                // Distance is measured from one metre above the caster's feet; under 2.5 m the
                // charge is returned.
                if (dist < 2.5f) { Refund("too close"); return; }
                float shotSpeed = Mathf.Clamp(Cfg.BungeeSpeed.Value, 5f, 60f);
                // The pull time allowance is distance over shot speed, times 1.7, plus 0.4,
                // clamped to 0.8–4 s; 20 m at speed 25 gives 1.76 s.
                float maxPull = Mathf.Clamp(dist / shotSpeed * 1.7f + 0.4f, 0.8f, 4f);

                // The server watches for the slam; the reel itself runs on the caster after the strand's brief travel.
                casterPawn.NotifyTeleported();
                GameObject worker = new GameObject("MOD_BungeeRunner");
                // The server runner gets 0.6 s more than the pull allowance, so it can still see
                // an arrival near the end of the reel.
                worker.AddComponent<BungeeRunner>().Init(this, casterPawn, NetworkcasterIdentity, hit.Npc,
                    svStuck ? svStuck.transform : null, point, maxPull + 0.6f);

                // The quaternion carries the stuck object's netId (0 when nothing networked was
                // hit), the shot speed and the pull allowance.
                RpcPlayEffect((SpellEffectType)FxFire, point, new Quaternion(svStuck ? svStuck.netId : 0u, shotSpeed, maxPull, 0f));
                Plugin.Log.LogInfo($"Bungee Gum stuck {dist:0.#}m away"
                    + (hit.Npc != null ? " to a monster." : "."));
            }
            catch (System.Exception e) { Plugin.Log.LogError("Bungee Gum failed: " + e); }
        }

        private void Refund(string why)
        {
            // Gives back the spell's charge per cast, at least one, without going over MaxCharges.
            SetCurrentCharges(Mathf.Min(MaxCharges, currentCharges + Mathf.Max(1,
                spellData.chargePerCast)));
            Plugin.Log.LogInfo("Bungee Gum: " + why + ", charge returned.");
        }

        /// <summary>Server: play the slam impact for everyone.</summary>
        public void SvImpact(Vector3 at) { RpcPlayEffect((SpellEffectType)FxImpact, at, Quaternion.identity); }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            switch ((int)effectType)
            {
                case FxFire:
                {
                    Pawn pawn = NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null;
                    Transform hitT = null;
                    // The netId arrives as a float and is rounded back; 0 means the strand sticks
                    // to a fixed point.
                    uint otherId = (uint)Mathf.RoundToInt(rotation.x);
                    if (otherId != 0 && NetworkClient.spawned.TryGetValue(otherId, out NetworkIdentity oid))
                        if (oid != null) hitT = oid.transform;
                    // Only the caster's own client drives the reel, while every client draws the
                    // strand.
                    if (pawn != null && pawn.isLocalPlayer) BungeePull.Begin(pawn, position, hitT, rotation.y, rotation.z);
                    Fx.BungeeGum(this, pawn ? pawn.transform : null, position, hitT, rotation.z);
                    return;
                }
                case FxImpact:
                    Vector3 spot = position;
                    // Without spellData the splat plays with a default sound reference.
                    EventReference impact = spellData != null ? spellData.impactEvent : default;
                    Fx.BungeeSplat(spot, impact);
                    return;
                default:
                    base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
                    return;
            }
        }
    }

    /// <summary>Server: waits for the caster to reach the stuck point and applies the slam there.</summary>
    internal class BungeeRunner : MonoBehaviour
    {
        private NenBungeeGumSpell spell;
        private Pawn caster;
        private NetworkIdentity casterId;
        private NpcBehaviour npc;
        private Transform stuck;
        private Vector3 local, world;
        private float until;

        public void Init(NenBungeeGumSpell spell, Pawn caster, NetworkIdentity casterId, NpcBehaviour npc,
                         Transform stuck, Vector3 point, float duration)
        {
            this.spell = spell; this.caster = caster; this.casterId = casterId; this.npc = npc; this.stuck = stuck; world = point;
            // The hit point is stored in the stuck object's local space so the anchor moves with
            // that object.
            if (stuck != null) local = stuck.InverseTransformPoint(point);
            until = Time.time + duration;
        }

        /// <summary>
        /// The anchor follows a living monster's centre, otherwise the stuck transform at the
        /// stored offset, otherwise the fixed hit point.
        /// </summary>
        private Vector3 Anchor => npc != null && !npc.IsKilled ? npc.CenterPosition
            : (stuck != null ? stuck.TransformPoint(local) : world);

        private void Update()
        {
            // If the caster never arrives within the duration, or dies or is gone, the runner ends
            // with no slam.
            if (!NetworkServer.active || caster == null || caster.IsDead || Time.time > until)
            { Destroy(gameObject); return; }
            try
            {
                Vector3 from = caster.transform.position + Vector3.up;
                Vector3 anchor = Anchor;
                // 6.76 is 2.6 squared, so the slam waits until the point one metre above the
                // caster is within 2.6 m of the anchor.
                if ((anchor - from).sqrMagnitude > 6.76f) return; // not there yet - keep waiting
                bool landed = false;
                Vector3 away = (DomainHelpers.Flat(anchor - from) + Vector3.up * 0.3f).normalized;
                int npcDamage = Mathf.Max(0, Cfg.BungeeImpactDamage.Value);
                // A configured monster damage of 0 skips the monster hit.
                if (npc != null && !npc.IsKilled && npcDamage > 0) { Combat.HitNpc(npc, npcDamage, away, 12f, casterId); landed = true; }
                // Props are smashed three quarters of the way toward the anchor within 1.8 m;
                // hitting either a monster or a prop counts as landing.
                if (Cfg.BungeePropDamage.Value > 0 && Combat.SmashObjects(casterId, Vector3.Lerp(from, anchor, 0.75f),
                        1.8f, Cfg.BungeePropDamage.Value, 10f) > 0) landed = true;
                if (landed)
                {
                    if (spell != null) spell.SvImpact(Vector3.Lerp(from, anchor, 0.6f));
                    Plugin.Log.LogInfo("Bungee Gum slammed you into " + (npc != null ? "a monster." : "something breakable."));
                }
            }
            catch (System.Exception e) { Plugin.Log.LogError("Bungee Gum failed: " + e); }
            // The runner acts once: after the first close approach it is destroyed, whether or not
            // anything was hit.
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// The reel: while the strand is attached, drive the caster toward the stuck point after the short
    /// strand wiggle and release at the end with some momentum (they "fly" there).
    /// </summary>
    [DefaultExecutionOrder(-1000)]
    internal class BungeePull : MonoBehaviour
    {
        public const float Stretch = 0.14f; // the brief sticky-strand wiggle between firing and then being pulled
        private const float StopDistance = 1.9f;
        /// <summary>
        /// Fall-speed cap applied once the caster has been released.
        /// </summary>
        private const float SafeFallSpeed = 6f;
        private Pawn pawn;
        private Rigidbody body;
        private ControllerMovementComponent movement;
        private Transform target;
        private Vector3 localAnchor, worldAnchor;
        private float speed, started, until, softUntil;
        private bool released;
        private Vector3 lastVelocity;

        public static void Begin(Pawn pawn, Vector3 point, Transform target, float speed, float maxTime)
        {
            // Reuses a BungeePull found on the pawn, so a new strand restarts the reel instead of
            // stacking a second one.
            BungeePull pull = pawn.GetComponent<BungeePull>() ?? pawn.gameObject.AddComponent<BungeePull>();
            pull.Setup(pawn, point, target, speed, maxTime);
        }

        private void Setup(Pawn pawn, Vector3 point, Transform target, float speed, float maxTime)
        {
            this.pawn = pawn;
            this.target = target;
            this.speed = Mathf.Clamp(speed, 5f, 60f);
            worldAnchor = point;
            if (target != null) localAnchor = target.InverseTransformPoint(point);
            started = Time.time;
            // The total allowance is the stretch plus the pull time, with the pull time clamped to
            // 0.5–5 s.
            until = started + Stretch + Mathf.Clamp(maxTime, 0.5f, 5f);
            released = false;
            // Missing controller parts leave body or movement null; a null body ends the pull on
            // the next physics step.
            body = pawn.ControllerStateMachine != null ? pawn.ControllerStateMachine.Rigidbody : null;
            movement = pawn.ControllerStateMachine != null && pawn.ControllerStateMachine.MoveJumpState != null
                ? pawn.ControllerStateMachine.MoveJumpState.MovementComponent : null;
        }

        private Vector3 Anchor => target != null ? target.TransformPoint(localAnchor) : worldAnchor;

        /// <summary>
        /// The class's execution order of -1000 makes this run before scripts with the default
        /// order in each physics step.
        /// </summary>
        private void FixedUpdate()
        {
            if (pawn == null || body == null || pawn.IsDead) { Destroy(this); return; }
            // While the body is kinematic the pull pauses without timing out or releasing.
            if (body.isKinematic) return;
            float now = Time.time;
            if (!released)
            {
                if (now - started < Stretch) return;
                Vector3 from = body.position + Vector3.up;
                Vector3 anchor = Anchor;
                // An anchor below the chest point is raised by up to 0.9 m but never above it: one
                // 3 m below is lifted 0.9 m, one 0.5 m below ends level.
                if (anchor.y < from.y) anchor.y = Mathf.Min(from.y, anchor.y + 0.9f);
                Vector3 toAnchor = anchor - from;
                float dist = toAnchor.magnitude;
                // Releases on arrival within 1.9 m or when the allowance runs out.
                if (dist <= StopDistance || Time.time >= until) { Release(); return; }
                float ramp = Mathf.Clamp01((now - started - Stretch) / 0.18f);
                // Speed ramps from 35% to full over 0.18 s after the stretch.
                float want = speed * Mathf.Lerp(0.35f, 1f, ramp);
                // Inside 4 m the speed eases linearly to half at the stop distance: at 2.95 m the
                // factor is 0.75.
                if (dist < 4f) want *= Mathf.Lerp(0.5f, 1f, (dist - StopDistance) / 2.1f);
                // drive the physics body AND the movement controller's own velocity goal, or its
                // script keeps fighting the pull
                Vector3 drive = (toAnchor / dist) * want;
                body.linearVelocity = drive;
                lastVelocity = drive;
                try
                {
                    if (movement != null)
                    {
                        movement._goalVel = drive;
                        if (movement._groundingComponent != null) movement._groundingComponent.ForceUngrounded();
                    }
                }
                catch (System.Exception) { movement = null; }
                // Cancels gravity while pulling so the drive velocity is not dragged downward.
                if (body.useGravity) body.AddForce(-Physics.gravity, ForceMode.Acceleration);
            }
            else
            {
                Vector3 low = body.linearVelocity;
                if (low.y < -SafeFallSpeed)
                {
                    low.y = -SafeFallSpeed;
                    body.linearVelocity = low;
                }
                // The soft phase ends after 4 s. It can end sooner once at least 0.5 s have
                // passed, the caster is not falling and there is ground within 1.5 m below.
                if (Time.time > softUntil || (low.y > -0.05f && Time.time > softUntil - 3.5f
                    && Physics.Raycast(body.position + Vector3.up * 0.2f, Vector3.down, 1.5f, ~0,
                        QueryTriggerInteraction.Ignore))) Destroy(this);
            }
        }

        private void Release()
        {
            released = true;
            softUntil = Time.time + 4f;
            // Keeps 30% of the last pull velocity plus a small upward hop, so the caster carries
            // on through the air.
            body.linearVelocity = lastVelocity * 0.3f + Vector3.up * 1.5f;
            // Clears the controller's velocity goal so it no longer aims for the pull velocity.
            try { if (movement != null) movement._goalVel = Vector3.zero; } catch (System.Exception) { }
        }
    }

    /// <summary>
    /// Godspeed: a timed speed boost for the caster (configurable duration and multiplier).
    /// </summary>
    public class NenGodspeedSpell : Spell
    {
        private const int FxCloak = 7903;

        public override bool IsInstantCast => true;

        protected override void Awake()
        {
            if (spellData == null) spellData = SpellDataStore.Get(this);
            base.Awake();
        }

        public override void OnSpellActivate()
        {
            base.OnSpellActivate();
            if (!NetworkServer.active || casterPawn == null) return;
            float seconds = Mathf.Clamp(Cfg.GodspeedDuration.Value, 1f, 600f);
            float mult = Mathf.Clamp(Cfg.GodspeedMultiplier.Value, 1f, 5f);
            // The quaternion carries duration in x and multiplier in y, not a rotation.
            RpcPlayEffect((SpellEffectType)FxCloak, casterPawn.transform.position, new Quaternion(seconds, mult, 0f, 0f));
            Plugin.Log.LogInfo($"Godspeed: x{mult:0.#} speed for {seconds:0}s.");
        }

        protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            SpellEffectType effectType, Vector3 position, Quaternion rotation)
        {
            if ((int)effectType == FxCloak)
            {
                Pawn pawn = NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null;
                // Only the caster's own client applies the boost; every client plays the visual
                // for the duration.
                if (pawn != null && pawn.isLocalPlayer) CrackSpeedBoost.Apply(pawn, rotation.y, rotation.x);
                Fx.Godspeed(this, pawn ? pawn.transform : null, rotation.x, spellData != null ? spellData.impactEvent : default);
                return;
            }
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}
