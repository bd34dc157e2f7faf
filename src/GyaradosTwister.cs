/*
 * Runs a twister spell on the server, plus a separate helper that launches a pawn upward. On cast,
 * the server aims a short ray, finds floor near the hit point or just ahead of the caster, starts
 * a GyaradosTwisterRunner there and broadcasts an effect RPC. That RPC carries the id, lifetime
 * and radius packed into a Quaternion. Each frame the runner drifts toward the nearest uncaught
 * monster and holds and orbits the monsters inside its radius. It damages them and nearby non-NPC
 * targets every 0.5 s, and sends its position through SvMove every 0.4 s so clients can move the
 * visual by id. GyaradosLaunch works on its own, per pawn, driving a timed upward launch through
 * the pawn's rigidbody.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;
using Object = UnityEngine.Object;

namespace JujutsuWand;

/// <summary>
/// The negative execution order makes this FixedUpdate run ahead of default-order scripts, so the
/// velocity it writes is already set when they run in the same physics step.
/// </summary>
[DefaultExecutionOrder(-1000)]
internal class GyaradosLaunch : MonoBehaviour
{
    /// <summary>
    /// Vertical speed in units per second during the rise; Setup divides the allowed climb height
    /// by it to get riseTime.
    /// </summary>
    private const float Rise = 10f;

    private Pawn pawn;
    private Rigidbody body;
    private ControllerMovementComponent movement;
    private Vector3 dir;
    /// <summary>
    /// t is the time since launch and stuck is the total time the rigidbody has been kinematic;
    /// Setup zeroes both, so a relaunch restarts them.
    /// </summary>
    private float forward, riseTime, t, stuck;

    public static void Begin(Pawn pawn, Vector3 dir, float height, float forward)
    {
        // Reuses an existing launch on the pawn, so a second call restarts it instead of adding a
        // second component that would also write velocity.
        var launch = pawn.GetComponent<GyaradosLaunch>() ?? pawn.gameObject.AddComponent<GyaradosLaunch>();
        launch.Setup(pawn, dir, height, forward);
    }

    private void Setup(Pawn pawn, Vector3 dir, float height, float forward)
    {
        this.pawn = pawn;
        // A near-zero direction falls back to the pawn's flattened facing, so the forward push
        // never comes from normalizing a zero vector.
        this.dir = dir.sqrMagnitude > 0.0001f ? dir.normalized : DomainHelpers.Flat(pawn.transform.forward).normalized;
        this.forward = forward;
        body = pawn.ControllerStateMachine != null ? pawn.ControllerStateMachine.Rigidbody : null;
        movement = pawn.ControllerStateMachine != null && pawn.ControllerStateMachine.MoveJumpState != null
            ? pawn.ControllerStateMachine.MoveJumpState.MovementComponent
            : null;

        var scale = Mathf.Max(0.2f, pawn.transform.localScale.y);
        var feet = body != null ? body.position : pawn.transform.position;
        // Probes upward from about head height (1.7 times the pawn's height scale, with the scale
        // at least 0.2) and keeps a 0.3 gap below any ceiling found.
        var headroom = Combat.HeadroomAbove(feet + Vector3.up * (1.7f * scale), pawn.transform, height + 1f) - 0.3f;
        // The climb is the smaller of the requested height and the headroom, clamped to 0.1–15,
        // then turned into seconds. Height 6 under open sky gives 6 / 10 = 0.6 s; a ceiling that
        // leaves 2 after the margin gives 0.2 s.
        riseTime = Mathf.Clamp(Mathf.Min(height, headroom), 0.1f, 15f) / Rise;

        t = 0f;
        stuck = 0f;
        if (pawn.Hurtbox != null)
        {
            // Keeps the pawn invulnerable for the rise plus 3 s, and never shortens a longer
            // window that is already set.
            pawn.Hurtbox.InvulnerableTime = Mathf.Max(pawn.Hurtbox.InvulnerableTime, Time.time + riseTime + 3f);
        }
    }

    private void FixedUpdate()
    {
        // Removes itself once the pawn dies or the pawn or rigidbody is gone, which ends the
        // launch without a final push.
        if (pawn == null || body == null || pawn.IsDead)
        {
            Destroy(this);
            return;
        }

        t += Time.fixedDeltaTime;
        // While the body is kinematic, velocity writes are skipped; once its kinematic time adds
        // up to more than 0.2 s, the launch gives up.
        if (body.isKinematic)
        {
            stuck += Time.fixedDeltaTime;
            if (stuck > 0.2f)
                Destroy(this);
            return;
        }

        // When the rise ends, the upward speed drops to 1.5 while the forward speed stays, which
        // leaves the pawn in a gentle arc under normal physics.
        if (t >= riseTime)
        {
            body.linearVelocity = dir * forward + Vector3.up * 1.5f;
            Destroy(this);
            return;
        }

        var velocity = dir * forward + Vector3.up * Rise;
        body.linearVelocity = velocity;
        // Any failure inside the movement component clears movement, so that part is skipped for
        // the rest of the launch while the rigidbody push goes on.
        try
        {
            if (movement != null)
            {
                // Giving the horizontal part to the controller's goal velocity and forcing it
                // ungrounded keeps the controller from braking the launch or snapping the pawn
                // back to the ground.
                movement._goalVel = new Vector3(velocity.x, 0f, velocity.z);
                if (movement._groundingComponent != null)
                {
                    movement._groundingComponent.ForceUngrounded();
                }
            }
        }
        catch (Exception) { movement = null; }

        if (body.useGravity)
        {
            // Cancelling gravity as an acceleration stops the set upward speed from being pulled
            // down during this physics step.
            body.AddForce(-Physics.gravity, ForceMode.Acceleration);
        }
    }
}

public class GyaradosTwisterSpell : Spell
{
    public override bool IsInstantCast => true;

    protected override void Awake()
    {
        if (spellData == null)
        {
            spellData = SpellDataStore.Get(this);
        }

        base.Awake();
    }

    public override void OnSpellActivate()
    {
        base.OnSpellActivate();

        if (!NetworkServer.active || casterPawn == null)
            return;

        try
        {
            PokeAim.Get(casterPawn, out var eye, out var aim);
            var hit = Combat.CastForTarget(NetworkcasterIdentity, netIdentity, eye, aim, 14f, 0.3f);
            // First looks for floor under a point 0.8 short of the aim hit, but at least 1.5 out
            // (a hit at 10 gives 9.2). It then tries 2 ahead of the caster along the flattened
            // aim, with a search distance of 3 both times.
            if (!Decoys.OnFloor(eye + aim * Mathf.Max(1.5f, Vector3.Distance(eye, hit.Point) - 0.8f), 3f, out var at)
                && !Decoys.OnFloor(casterPawn.transform.position + DomainHelpers.Flat(aim).normalized * 2f, 3f, out at))
            {
                // With no floor found either way, the cast is refunded and nothing spawns.
                CharizardKit.Refund(this, "Twister", "no floor for it to touch down on");
                return;
            }

            var id = CharizardKit.NewId();
            var seconds = Mathf.Clamp(Cfg.GyaradosTwisterSeconds.Value, 1f, 30f);
            var radius = Mathf.Clamp(Cfg.GyaradosTwisterRadius.Value, 1f, 10f);
            GyaradosTwisterRunner.Begin(this, casterPawn, NetworkcasterIdentity, at, seconds, radius, id);
            // The Quaternion is only a carrier for four floats: x is the id, y the lifetime and z
            // the radius, and the RPC handler unpacks them.
            RpcPlayEffect((SpellEffectType)Fx.GyaradosTwisterCode, at, new Quaternion(id, seconds, radius, 0f));
        }
        catch (Exception ex)
        {
            Plugin.Log.LogError("Twister failed: " + ex);
        }
    }

    public void SvMove(int id, Vector3 at)
    {
        // A failed position send is ignored, so it never ends the server-side twister.
        try { RpcPlayEffect((SpellEffectType)Fx.GyaradosTwisterMoveCode, at, new Quaternion(id, 0, 0, 0)); }
        catch (Exception) { }
    }

    protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
        SpellEffectType effectType, Vector3 position, Quaternion rotation)
    {
        switch ((int)effectType)
        {
            case Fx.GyaradosTwisterCode:
                // The id travels as a float and is rounded back to an int, so it matches the
                // visual started by the cast RPC.
                GyaradosTwisterFx.Begin(Mathf.RoundToInt(rotation.x), position, rotation.y, rotation.z,
                    spellData != null ? spellData.impactEvent : default);
                break;

            case Fx.GyaradosTwisterMoveCode:
                GyaradosTwisterFx.MoveTo(Mathf.RoundToInt(rotation.x), position);
                break;

            default:
                base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
                break;
        }
    }
}

/// <summary>One twister: wanders, pulls in, hurts twice a second until cut.</summary>
internal class GyaradosTwisterRunner : MonoBehaviour
{
    public static void Begin(GyaradosTwisterSpell spell, Pawn caster, NetworkIdentity casterId,
        Vector3 at, float seconds, float radius, int id)
    {
        // Each twister lives on its own GameObject, and every exit path ends it by destroying that
        // object.
        var runner = new GameObject("MOD_GyaradosTwister").AddComponent<GyaradosTwisterRunner>();
        runner.spell = spell;
        runner.caster = caster;
        runner.casterId = casterId;
        runner.pos = at;
        runner.until = Time.time + seconds;
        runner.radius = radius;
        runner.id = id;
        // The per-id key lets NpcHold release only this twister's holds, even when several
        // twisters are active.
        runner.key = "GyaradosTwister" + id;
        runner.bonus = GyaradosShared.Bonus(caster);
        // nextHit starts at zero, so the first Update hurts at once, while the first position
        // message waits 0.4 s.
        runner.nextSend = Time.time + 0.4f;

        // The start or end of a round tears the twister down; OnDestroy removes these handlers.
        RoundEvents.Started += runner.Stop;
        RoundEvents.Ended += runner.Stop;
    }

    /// <summary>
    /// Monsters this twister has caught. They stay in the set until the twister ends, even after
    /// dying, and the places that use the set skip dead or destroyed ones.
    /// </summary>
    private readonly HashSet<NpcBehaviour> caught = new HashSet<NpcBehaviour>();
    private GyaradosTwisterSpell spell;
    private Pawn caster;
    private NetworkIdentity casterId;
    private Vector3 pos;
    private float until, radius, bonus;
    private int id;
    private string key;
    private float nextHit, nextSend, t;

    private void Stop()
    {
        if (this != null)
        {
            Destroy(gameObject);
        }
    }

    private void Update()
    {
        // Ends when the lifetime runs out or the server stops, since all of this work is
        // server-only.
        if (!NetworkServer.active || Time.time >= until)
        {
            Destroy(gameObject);
            return;
        }

        t += Time.deltaTime;
        try
        {
            Wander();
            Pull();
            if (Time.time >= nextHit)
            {
                nextHit = Time.time + 0.5f;
                Hurt();
            }
            if (Time.time >= nextSend)
            {
                nextSend = Time.time + 0.4f;
                if (spell != null)
                {
                    spell.SvMove(id, pos);
                }
            }
        }
        catch (Exception ex)
        {
            Plugin.Log.LogError("Twister failed: " + ex);
            // Any exception ends the twister, and OnDestroy still releases its holds.
            Destroy(gameObject);
        }
    }

    /// <summary>Creeps toward the nearest uncaught monster; stops when a wall is in the way.</summary>
    private void Wander()
    {
        NpcBehaviour chased = null;
        var best = float.MaxValue;
        // Picks by squared distance within 12 of the twister and ignores monsters already caught,
        // so it moves on to new ones.
        foreach (var monster in CharizardKit.Monsters(pos, 12f))
        {
            if (caught.Contains(monster))
                continue;
            var gap = (monster.transform.position - pos).sqrMagnitude;
            if (gap < best) { best = gap; chased = monster; }
        }
        if (chased == null)
            return;

        var toward = DomainHelpers.Flat(chased.transform.position - pos);
        // Holds still once it is within 0.5 of the target horizontally (0.25 squared).
        if (toward.sqrMagnitude < 0.25f)
            return;

        var next = pos + toward.normalized * Mathf.Clamp(Cfg.GyaradosTwisterSpeed.Value, 0f, 10f) * Time.deltaTime;
        if (Combat.BlockedByWall(pos + Vector3.up, next + Vector3.up))
            return;

        // Moves only onto floor found within 1 of the current height, so it never climbs or drops
        // a ledge; otherwise it stays put this frame.
        if (Decoys.OnFloor(next, 1f, out var floor) && Mathf.Abs(floor.y - pos.y) < 1f)
        {
            pos = floor;
        }
    }

    private void Pull()
    {
        foreach (var monster in CharizardKit.Monsters(pos, radius))
        {
            // Only monsters that NpcHold accepts under this twister's key join the set, and
            // OnDestroy releases that key.
            if (NpcHold.Add(monster, key, 0f))
            {
                caught.Add(monster);
            }
        }

        float orbit = 0f;
        foreach (var monster in caught)
        {
            if (monster == null || monster.IsKilled)
                continue;

            // Each live monster gets a slot numbered 1, 2, 3 and so on; when an earlier monster
            // dies, the later slots shift down.
            orbit += 1f;
            // The ring turns at 4 rad/s, and the slots sit 2.1 rad apart.
            var angle = t * 4f + orbit * 2.1f;
            // Spreads the slots over radii 0.8–1.6: slot 1 gives PingPong 0.37 and radius 1.096,
            // slot 3 gives PingPong 0.89 and radius 1.512.
            var radiusHere = Mathf.Lerp(0.8f, 1.6f, Mathf.PingPong(orbit * 0.37f, 1f));
            var want = pos + new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * radiusHere;

            var from = monster.transform.position;
            // Moves the monster only horizontally toward its slot point, at up to 6 per second.
            var next = Vector3.MoveTowards(from, new Vector3(want.x, from.y, want.z), 6f * Time.deltaTime);
            // If no floor is found within 0.8 of the step, the monster stays where it is this
            // frame.
            if (Decoys.OnFloor(next, 0.8f, out var floor))
            {
                CharizardKit.MoveNpc(monster, new Vector3(next.x, floor.y, next.z));
                monster.transform.Rotate(0f, 600f * Time.deltaTime, 0f);
            }
        }
    }

    private void Hurt()
    {
        foreach (var monster in caught)
        {
            if (monster != null && !monster.IsKilled)
            {
                // Uses the configured damage scaled by the bonus read from the caster at spawn,
                // with zero knockback.
                CharizardKit.Hit(monster, CharizardKit.Scale(Cfg.GyaradosTwisterEnemyDamage.Value, bonus),
                    Vector3.up, 0f, casterId);
            }
        }

        // The sphere is 60% of the pull radius and centred 1 up. NPC victims are skipped here, so
        // monsters are damaged only through the caught set above.
        foreach (var victim in Combat.GatherSphere(casterId, pos + Vector3.up, radius * 0.6f, Combat.BreakValuables))
        {
            if (victim.Npc != null)
                continue;

            // Crossing up with the flat offset gives the horizontal tangent, so victims are flung
            // around the twister. A victim at offset (1,0,0) gets (0,0,-1), which is lifted by 0.8
            // and normalized. A victim exactly at the centre gets a zero tangent and is flung
            // straight up.
            var away = Vector3.Cross(Vector3.up, DomainHelpers.Flat(victim.Point - pos));
            var fling = (away.normalized + Vector3.up * 0.8f).normalized;
            Combat.Strike(victim, casterId, fling, 0,
                CharizardKit.Scale(Cfg.GyaradosTwisterPlayerDamage.Value, bonus),
                CharizardKit.Scale(Cfg.GyaradosTwisterPropDamage.Value, bonus), 6f);
        }
    }

    private void OnDestroy()
    {
        RoundEvents.Started -= Stop;
        RoundEvents.Ended -= Stop;
        // Releases every hold taken under this twister's key, which frees caught monsters however
        // the twister ended.
        NpcHold.ReleaseKey(key);
        Plugin.Log.LogInfo($"Twister caught {caught.Count} monster(s).");
    }
}
