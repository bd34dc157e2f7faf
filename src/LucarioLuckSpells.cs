/*
 * Server-side logic and client effects for a set of spells. Each Spell subclass does its hit logic
 * in OnSpellActivate only when NetworkServer.active, clamps its Cfg values to fixed ranges, and
 * then calls RpcPlayEffect with a custom effect code and parameters packed into the Quaternion
 * fields. The matching UserCode_RpcPlayEffect override on each peer unpacks those fields and plays
 * the Fx, and passes unknown codes to the base. Work that outlasts the cast runs in runner
 * MonoBehaviours on new GameObjects. Each runner subscribes to RoundEvents.Started and Ended to
 * destroy itself, and unsubscribes in OnDestroy.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using FMODUnity;
using HarmonyLib;
using Mirror;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using YAPYAP;
using Random = UnityEngine.Random;


namespace JujutsuWand
{
/// <summary>
/// Invisible projectile driven only by the server. It moves a virtual point pos toward end at
/// speed, follows npc when one was given, and calls Burst on arrival or timeout.
/// </summary>
internal class LucarioSphereRunner : MonoBehaviour
{
    NetworkIdentity casterId;
    Pawn caster;
    NpcBehaviour npc;
    Vector3 pos, end;
    float speed, timeout;
    /// <summary>
    /// Set once in Begin. If the tracked NPC later dies, end stops updating and the sphere finishes
    /// at the last known centre.
    /// </summary>
    bool homing;

    public static void Begin(NetworkIdentity casterId, Pawn caster,
        NpcBehaviour npc, Vector3 from, Vector3 end, float speed)
    {
        LucarioSphereRunner runner = new GameObject("MOD_LucarioSphere")
            .AddComponent<LucarioSphereRunner>();
        runner.casterId = casterId;
        runner.caster = caster;
        runner.npc = npc;
        runner.homing = npc != null;
        runner.pos = from;
        runner.end = end;
        runner.speed = speed;
        // The deadline is 2.5 times the straight-line travel time plus 1.5 s. For example, 10 m at
        // 20 m/s gives 0.5 * 2.5 + 1.5 = 2.75 s, which caps a chase after a moving target.
        runner.timeout = Time.time
            + Vector3.Distance(from, end) / speed * 2.5f + 1.5f;
        // Round start or end destroys the runner. OnDestroy removes these handlers so the static
        // events stop referencing a dead component.
        RoundEvents.Started += runner.Stop;
        RoundEvents.Ended += runner.Stop;
    }

    void Stop()
    {
        // Unity's overloaded null check makes a handler that fires after destruction do nothing.
        if (this != null)
            Destroy(gameObject);
    }

    void Update()
    {
        // If the server is no longer running, the sphere is removed without bursting.
        if (!NetworkServer.active) { Destroy(gameObject); return; }
        if (homing && npc != null && !npc.IsKilled)
            end = npc.CenterPosition;
        Vector3 to = end - pos;
        float step = speed * Time.deltaTime;
        // The arrival radius is the larger of 0.6 m and this frame's step, so a fast sphere can't
        // step past end and swing back and forth.
        if (to.magnitude <= Mathf.Max(0.6f, step) || Time.time >= timeout)
        {
            Burst();
            return;
        }
        pos += to.normalized * step;
    }

    void Burst()
    {
        try
        {
            // A live homing target takes the enemy damage directly. The knockback runs from the
            // caster to the NPC, or from the sphere's position if the caster is gone.
            if (homing && npc != null && !npc.IsKilled)
            {
                Vector3 to = npc.CenterPosition -
                    (caster != null ? caster.transform.position : pos);
                Vector3 dir = to.normalized;
                CharizardKit.Hit(npc,
                    Mathf.Max(0, Cfg.LucarioSphereEnemyDamage.Value),
                    dir, 6f, casterId, true);
            }
            // The 1.2 m blast skips NPCs and gives players and props their own damage values.
            // Enemy damage is 0 in this pass.
            foreach (Combat.Victim victim in Combat.GatherSphere(
                casterId, end, 1.2f, Combat.BreakValuables))
            {
                if (victim.Npc != null) continue;
                Vector3 dir = (victim.Point - end).normalized;
                Combat.Strike(victim, casterId, dir, 0,
                    Mathf.Max(0, Cfg.LucarioSpherePlayerDamage.Value),
                    Mathf.Max(0, Cfg.LucarioSpherePropDamage.Value), 5f);
            }
            // Without homing, a second 1.2 m query gives every NPC in the blast enemy damage. In
            // homing mode only the tracked NPC is damaged.
            if (!homing)
            {
                foreach (Combat.Victim victim in Combat.GatherSphere(
                    casterId, end, 1.2f, false))
                {
                    if (victim.Npc == null) continue;
                    Vector3 dir = (victim.Point - end).normalized;
                    Combat.Strike(victim, casterId, dir,
                        Mathf.Max(0, Cfg.LucarioSphereEnemyDamage.Value),
                        0, 0, 5f);
                }
            }
        }
        catch (Exception e)
        {
            Plugin.Log.LogError("Aura Sphere burst failed: " + e);
        }
        // Placed after the try so that a burst which throws still removes the runner instead of
        // retrying every frame.
        Destroy(gameObject);
    }

    void OnDestroy()
    {
        RoundEvents.Started -= Stop;
        RoundEvents.Ended -= Stop;
    }
}

/// <summary>
/// Instant short-range strike. It damages and knocks back one NPC or player along the aim, may stun
/// the NPC after a delay, and damages props near the impact.
/// </summary>
public class LucarioForcePalmSpell : Spell
{
    /// <summary>
    /// A custom effect code cast into SpellEffectType, so it can travel through the shared
    /// RpcPlayEffect and be picked out in the override.
    /// </summary>
    const SpellEffectType ForcePalmEffect = (SpellEffectType)Fx.LucarioPalmCode;

    public override bool IsInstantCast
    {
        get { return true; }
    }

    protected override void Awake()
    {
        // spellData is fetched from SpellDataStore when not assigned, before base.Awake runs.
        if (spellData == null) spellData = SpellDataStore.Get(this);
        base.Awake();
    }

    public override void OnSpellActivate()
    {
        base.OnSpellActivate();
        // base.OnSpellActivate runs on every peer. Damage is applied only on the server and only
        // with a caster pawn.
        if (!NetworkServer.active || casterPawn == null) return;
        try
        {
            Vector3 origin, aim;
            PokeAim.Get(casterPawn, out origin, out aim);
            // Reach is held to 1–8 m and force to 0–80.
            float reach = Mathf.Clamp(Cfg.LucarioPalmReach.Value, 1f, 8f);
            float force = Mathf.Clamp(Cfg.LucarioPalmForce.Value, 0f, 80f);
            Combat.TargetHit target = Combat.CastForTarget(
                NetworkcasterIdentity, netIdentity, origin, aim, reach, 0.8f);
            // The knockback is horizontal aim plus a 0.35 lift, renormalised. For example, a flat
            // aim of (0,0,1) becomes about (0, 0.33, 0.94).
            Vector3 dir = DomainHelpers.Flat(aim).normalized + Vector3.up * 0.35f;
            dir = dir.normalized;
            Vector3 at = target.Point;
            if (target.Npc != null && !target.Npc.IsKilled)
            {
                NpcBehaviour npc = target.Npc;
                at = npc.CenterPosition;
                // NPCs that Combat.IsProtectedNpc reports get no knockback. Others get twice the
                // configured force.
                CharizardKit.Hit(npc,
                    Mathf.Max(0, Cfg.LucarioPalmEnemyDamage.Value), dir,
                    Combat.IsProtectedNpc(npc) ? 0f : force * 2f,
                    NetworkcasterIdentity, true);
                float hold = Mathf.Clamp(
                    Cfg.LucarioPalmStunSeconds.Value, 0f, 10f);
                // The stun starts 0.6 s later through LucarioLateHold. Its key includes the NPC's
                // netId, so palms on the same NPC use the same key.
                if (hold > 0f)
                    LucarioLateHold.Begin(npc,
                        "LucarioPalm" + npc.netId.ToString(), 0.6f, hold);
            }
            else if (target.Player != null)
            {
                // A player target is struck through a Victim built from the hit, with only player
                // damage and the full force.
                Combat.Strike(new Combat.Victim
                {
                    Player = target.Player,
                    Point = target.Point,
                    Root = target.Player.transform
                }, NetworkcasterIdentity, dir, 0,
                    Mathf.Max(0, Cfg.LucarioPalmPlayerDamage.Value),
                    0, force);
            }
            // Centres the prop sweep at the impact point, or at full reach if that is nearer,
            // measured along aim from origin.
            float reachLen = Mathf.Min(reach,
                Vector3.Distance(origin, at));
            foreach (Combat.Victim victim in Combat.GatherSphere(
                NetworkcasterIdentity, origin + aim * reachLen,
                1.2f, Combat.BreakValuables))
            {
                // NPCs and players were handled above, so this sweep damages only props.
                if (victim.Npc != null || victim.Player != null) continue;
                Combat.Strike(victim, NetworkcasterIdentity, dir, 0,
                    0, Mathf.Max(0, Cfg.LucarioPalmPropDamage.Value), force);
            }
            // The Quaternion is only a carrier: xyz holds the aim and w holds the reach. The
            // effect is placed 1.2 m ahead, or at the reach if that is shorter.
            RpcPlayEffect(ForcePalmEffect,
                origin + aim * Mathf.Min(1.2f, reach),
                new Quaternion(aim.x, aim.y, aim.z, reach));
        }
        catch (Exception e)
        {
            Plugin.Log.LogError("Force Palm failed: " + e);
        }
    }

    /// <summary>
    /// Runs on receiving peers. It unpacks aim and reach for the palm effect and uses the impact
    /// sound from spellData when present.
    /// </summary>
    protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion
        (SpellEffectType effectType, Vector3 position, Quaternion rotation)
    {
        if (effectType == ForcePalmEffect)
        {
            Vector3 aim = new Vector3(
                rotation.x, rotation.y, rotation.z);
            EventReference sfx = spellData != null
                ? spellData.impactEvent : new EventReference();
            Fx.LucarioForcePalm(
                position, aim, rotation.w, sfx);
            return;
        }
        base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            effectType, position, rotation);
    }
}

/// <summary>
/// Waits until the at time, then applies NpcHold once under key for seconds. It gives up if the
/// server stops, the NPC is gone or killed, or the round changes.
/// </summary>
internal class LucarioLateHold : MonoBehaviour
{
    NpcBehaviour npc;
    string key;
    float at, seconds;

    public static void Begin(NpcBehaviour npc, string key,
        float delay, float seconds)
    {
        LucarioLateHold runner = new GameObject("MOD_LucarioLateHold")
            .AddComponent<LucarioLateHold>();
        runner.npc = npc;
        runner.key = key;
        runner.at = Time.time + delay;
        runner.seconds = seconds;
        RoundEvents.Started += runner.Stop;
        RoundEvents.Ended += runner.Stop;
    }

    void Stop()
    {
        if (this != null)
            Destroy(gameObject);
    }

    void Update()
    {
        if (!NetworkServer.active || npc == null || npc.IsKilled)
        {
            Destroy(gameObject);
            return;
        }
        // Until the delay has passed, each frame only rechecks the cancel conditions above.
        if (Time.time < at)
            return;
        NpcHold.Add(npc, key, seconds);
        Destroy(gameObject);
    }

    void OnDestroy()
    {
        RoundEvents.Started -= Stop;
        RoundEvents.Ended -= Stop;
    }
}

/// <summary>
/// Instant dash along the flat aim to the farthest reachable floor point. Everything in a capsule
/// between start and end is struck before the caster moves.
/// </summary>
public class LucarioExtremeSpeedSpell : Spell
{
    const SpellEffectType ExtremeSpeedEffect = (SpellEffectType)Fx.LucarioSpeedCode;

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
        if (!NetworkServer.active || casterPawn == null) return;
        try
        {
            Vector3 origin, aim;
            PokeAim.Get(casterPawn, out origin, out aim);
            Vector3 dir = DomainHelpers.Flat(aim);
            // When aim is nearly vertical its flat part is near zero, so the caster's facing is
            // used instead.
            if (dir.sqrMagnitude < 0.0001f)
                dir = DomainHelpers.Flat(casterPawn.transform.forward);
            dir.Normalize();
            Vector3 from = casterPawn.transform.position;
            float distance = Mathf.Clamp(
                Cfg.LucarioSpeedDistance.Value, 2f, 30f);
            // The free distance is measured at chest height and reduced by 0.5 m, so the landing
            // spot stays clear of the obstacle.
            float room = Combat.FreeDistance(from + Vector3.up, dir,
                distance, 0.4f, casterPawn.transform) - 0.5f;
            Vector3 to = from;
            bool found = false;
            // Walks back from room in 0.5 m steps, down to 1.5 m, and keeps the first point with
            // floor below it, a rise of at most 2 m and no wall in between. For example, room 6.3
            // tries 6.3, 5.8 … 1.8. Room under 1.5 tries nothing.
            for (float at = room; at >= 1.5f; at -= 0.5f)
            {
                Vector3 floor;
                if (!Decoys.OnFloor(from + dir * at, 1.5f, out floor))
                    continue;
                if (Mathf.Abs(floor.y - from.y) > 2f ||
                    Combat.BlockedByWall(from + Vector3.up,
                        floor + Vector3.up, casterPawn.transform, null))
                    continue;
                to = floor;
                found = true;
                break;
            }
            if (!found)
            {
                // With no valid spot, CharizardKit.Refund is called with a reason and nothing is
                // hit or moved.
                CharizardKit.Refund(this, "Extreme Speed",
                    "no room to dash");
                return;
            }
            int hit = 0;
            foreach (Combat.Victim victim in Combat.GatherCapsule(
                NetworkcasterIdentity, from + Vector3.up,
                to + Vector3.up, 1.1f, Combat.BreakValuables))
            {
                if (victim.Npc != null)
                    victim.Npc.CollisionHitThisFrame = false;
                // Only victims for which Strike returns true are counted for the log line.
                if (Combat.Strike(victim, NetworkcasterIdentity,
                    (dir + Vector3.up * 0.3f).normalized,
                    Mathf.Max(0, Cfg.LucarioSpeedEnemyDamage.Value),
                    Mathf.Max(0, Cfg.LucarioSpeedPlayerDamage.Value),
                    Mathf.Max(0, Cfg.LucarioSpeedPropDamage.Value), 8f))
                    hit++;
            }
            // The caster gets a 0.6 s shield and the teleport notice before the move.
            PlayerShield.Add(casterPawn, "LucarioSpeed", 0.6f);
            casterPawn.NotifyTeleported();
            CharizardKit.Teleport(casterPawn, to);
            // The effect is placed at the start point, and xyz carries the landing point. w is
            // unused.
            RpcPlayEffect(ExtremeSpeedEffect,
                from, new Quaternion(to.x, to.y, to.z, 0f));
            Plugin.Log.LogInfo(string.Format(
                "Extreme Speed: dashed {0:0.#} m, hitting {1} thing(s).",
                Vector3.Distance(from, to), hit));
        }
        catch (Exception e)
        {
            Plugin.Log.LogError("Extreme Speed failed: " + e);
        }
    }

    protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion
        (SpellEffectType effectType, Vector3 position, Quaternion rotation)
    {
        if (effectType == ExtremeSpeedEffect)
        {
            Vector3 aim = new Vector3(
                rotation.x, rotation.y, rotation.z);
            EventReference sfx = spellData != null
                ? spellData.impactEvent : new EventReference();
            Fx.LucarioExtremeSpeed(position, aim, sfx);
            return;
        }
        base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            effectType, position, rotation);
    }
}

/// <summary>
/// Grants a timed single dodge. While it lasts, the first unblocked hit on the caster is cancelled
/// and a dodge effect plays.
/// </summary>
public class LucarioDetectSpell : Spell
{
    const SpellEffectType DetectEffect = (SpellEffectType)Fx.LucarioDetectCode;
    const SpellEffectType DodgedEffect = (SpellEffectType)Fx.LucarioDodgeCode;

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
        if (!NetworkServer.active || casterPawn == null) return;
        try
        {
            // The duration is held to 0.5–30 s and also sent in rotation.y.
            float seconds = Mathf.Clamp(
                Cfg.LucarioDetectSeconds.Value, 0.5f, 30f);
            LucarioDetectRunner.Begin(this, casterPawn, seconds);
            // The caster's netId travels as a float in rotation.x and is resolved back to a pawn
            // with Who.Named on receipt.
            RpcPlayEffect(DetectEffect,
                casterPawn.transform.position,
                new Quaternion(casterPawn.netId, seconds, 0f, 0f));
        }
        catch (Exception e)
        {
            Plugin.Log.LogError("Detect failed: " + e);
        }
    }

    /// <summary>
    /// Called by LucarioDetectRunner on the server when a hit is blocked. Exceptions are swallowed
    /// so a failed effect never disturbs the hit filter that called it.
    /// </summary>
    public void SvDodged(Pawn pawn)
    {
        try
        {
            RpcPlayEffect(DodgedEffect,
                pawn.transform.position,
                new Quaternion(pawn.netId, 0f, 0f, 0f));
        }
        catch (Exception)
        {
        }
    }

    protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion
        (SpellEffectType effectType, Vector3 position, Quaternion rotation)
    {
        // The pawn is resolved from rotation.x, with the caster's Pawn passed as the second
        // argument. The aura visuals run for rotation.y seconds when a pawn is found.
        if (effectType == DetectEffect)
        {
            Pawn pawn = Who.Named(
                rotation.x, NetworkcasterIdentity == null
                    ? null : NetworkcasterIdentity.GetComponent<Pawn>());
            if (pawn != null)
                LucarioDetectFx.Begin(pawn, rotation.y);
            return;
        }
        if (effectType == DodgedEffect)
        {
            LucarioDetectFx.Dodged(Who.Named(rotation.x, null),
                position);
            return;
        }
        base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            effectType, position, rotation);
    }
}

/// <summary>
/// Per-pawn dodge state. Active maps each pawn to its current runner. The runner registers a
/// PlayerHits filter that blocks one hit, then removes itself.
/// </summary>
internal class LucarioDetectRunner : MonoBehaviour
{
    LucarioDetectSpell spell;
    Pawn pawn;
    string key;
    float until;
    bool used;
    static readonly Dictionary<Pawn, LucarioDetectRunner> Active =
        new Dictionary<Pawn, LucarioDetectRunner>();

    public static void Begin(LucarioDetectSpell spell, Pawn pawn,
        float seconds)
    {
        LucarioDetectRunner old;
        // Recasting while an unused runner exists only extends it to the later end time. For
        // example, 3 s left and a 5 s recast leaves 5 s from now. A used runner is replaced by a
        // new one.
        if (Active.TryGetValue(pawn, out old) && old != null && !old.used)
        {
            old.until = Mathf.Max(old.until, Time.time + seconds);
            return;
        }
        LucarioDetectRunner runner = new GameObject("MOD_LucarioDetect")
            .AddComponent<LucarioDetectRunner>();
        // Overwrites any older entry, so that runner's OnDestroy sees it is no longer current and
        // leaves this entry and filter alone.
        Active[pawn] = runner;
        runner.spell = spell;
        runner.pawn = pawn;
        runner.key = "LucarioDetect" + pawn.netId.ToString();
        runner.until = Time.time + seconds;
        // The filter key depends only on the pawn's netId, so each pawn has a single key.
        PlayerHits.AddFilter(runner.key, 0, runner.Filter);
        RoundEvents.Started += runner.Stop;
        RoundEvents.Ended += runner.Stop;
    }

    void Filter(PlayerHits.Hit hit)
    {
        // Ignores hits on other pawns, hits already blocked by another filter, and everything
        // after the single dodge is spent.
        if (used || hit == null || hit.Pawn != pawn || hit.Blocked)
            return;
        hit.Blocked = true;
        used = true;
        if (spell != null)
            spell.SvDodged(pawn);
        Plugin.Log.LogInfo(string.Format(
            "Detect: {0} dodged a hit of {1}.",
            pawn.PlayerName, hit.Damage));
    }

    void Stop()
    {
        if (this != null)
            Destroy(gameObject);
    }

    void Update()
    {
        // Update only enforces the end conditions: server stopped, pawn gone or dead, dodge used,
        // or time up. The blocking itself happens in Filter.
        if (!NetworkServer.active || pawn == null || pawn.IsDead || used ||
            Time.time >= until)
        {
            Destroy(gameObject);
            return;
        }
    }

    void OnDestroy()
    {
        RoundEvents.Started -= Stop;
        RoundEvents.Ended -= Stop;
        LucarioDetectRunner current;
        // Only the runner still registered for the pawn clears the entry and filter, so destroying
        // a replaced runner doesn't strip its successor's filter.
        if (pawn != null && Active.TryGetValue(pawn, out current) &&
            current == this)
        {
            Active.Remove(pawn);
            PlayerHits.RemoveFilter(key);
        }
    }
}

/// <summary>
/// Starts a pulsing aura around the caster that strikes everything within radius for a set time.
/// </summary>
public class LucarioAuraStaffSpell : Spell
{
    const SpellEffectType AuraStaffEffect = (SpellEffectType)Fx.LucarioStaffCode;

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
        if (!NetworkServer.active || casterPawn == null) return;
        try
        {
            // The duration is held to 1–30 s and the radius to 1–8 m. Both are packed after the
            // caster's netId so clients can size the visuals.
            float seconds = Mathf.Clamp(
                Cfg.LucarioStaffSeconds.Value, 1f, 30f);
            float radius = Mathf.Clamp(
                Cfg.LucarioStaffRadius.Value, 1f, 8f);
            LucarioStaffRunner.Begin(casterPawn,
                NetworkcasterIdentity, seconds, radius);
            RpcPlayEffect(AuraStaffEffect,
                casterPawn.transform.position,
                new Quaternion(casterPawn.netId, seconds, radius, 0f));
        }
        catch (Exception e)
        {
            Plugin.Log.LogError("Aura Staff failed: " + e);
        }
    }

    protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion
        (SpellEffectType effectType, Vector3 position, Quaternion rotation)
    {
        if (effectType == AuraStaffEffect)
        {
            Pawn pawn = Who.Named(
                rotation.x, NetworkcasterIdentity == null
                    ? null : NetworkcasterIdentity.GetComponent<Pawn>());
            float seconds = rotation.y;
            float radius = rotation.z;
            EventReference sfx = spellData != null
                ? spellData.impactEvent : new EventReference();
            Fx.LucarioAuraStaff(pawn, seconds, radius, sfx);
            return;
        }
        base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            effectType, position, rotation);
    }
}

/// <summary>
/// Server pulse loop. next starts at 0, so the first pulse lands at once and the rest follow every
/// 0.33 s. A 3 s staff pulses at 0, 0.33 … 2.97, which is 10 times.
/// </summary>
internal class LucarioStaffRunner : MonoBehaviour
{
    Pawn caster;
    NetworkIdentity casterId;
    float until, radius, next;
    int total;

    public static void Begin(Pawn caster, NetworkIdentity casterId,
        float seconds, float radius)
    {
        LucarioStaffRunner runner = new GameObject("MOD_LucarioStaff")
            .AddComponent<LucarioStaffRunner>();
        runner.caster = caster;
        runner.casterId = casterId;
        runner.until = Time.time + seconds;
        runner.radius = radius;
        RoundEvents.Started += runner.Stop;
        RoundEvents.Ended += runner.Stop;
    }

    void Stop()
    {
        if (this != null)
            Destroy(gameObject);
    }

    void Update()
    {
        // Stops when the server stops, the caster is gone or dead, or the time is up.
        if (!NetworkServer.active || caster == null || caster.IsDead ||
            Time.time >= until)
        {
            Destroy(gameObject);
            return;
        }
        if (Time.time < next)
            return;
        next = Time.time + 0.33f;
        try
        {
            // Pulses are centred 1 m above the caster's feet.
            Vector3 center = caster.transform.position + Vector3.up * 1f;
            foreach (Combat.Victim victim in Combat.GatherSphere(
                casterId, center, radius, Combat.BreakValuables))
            {
                // Victims with a Root are skipped when a wall lies between the centre and their
                // point. Victims without a Root are not wall-checked.
                if (victim.Root != null &&
                    Combat.BlockedByWall(center, victim.Point,
                        caster.transform, victim.Root))
                    continue;
                // The push is horizontal and outward from the centre. A victim within 0.1 m
                // horizontally uses the caster's facing, and 0.3 lift is added before normalising.
                Vector3 dir = DomainHelpers.Flat(
                    victim.Point - center);
                if (dir.sqrMagnitude < 0.01f)
                    dir = caster.transform.forward;
                if (victim.Npc != null)
                    victim.Npc.CollisionHitThisFrame = false;
                if (Combat.Strike(victim, casterId,
                    (dir.normalized + Vector3.up * 0.3f).normalized,
                    Mathf.Max(0, Cfg.LucarioStaffEnemyDamage.Value),
                    Mathf.Max(0, Cfg.LucarioStaffPlayerDamage.Value),
                    Mathf.Max(0, Cfg.LucarioStaffPropDamage.Value),
                    Mathf.Clamp(Cfg.LucarioStaffForce.Value, 0f, 40f)))
                    total++;
            }
        }
        catch (Exception e)
        {
            Plugin.Log.LogError("Aura Staff failed: " + e);
            // Any exception ends the aura so the error isn't logged on every pulse.
            Destroy(gameObject);
        }
    }

    void OnDestroy()
    {
        RoundEvents.Started -= Stop;
        RoundEvents.Ended -= Stop;
        // A single summary line is logged only when at least one strike landed.
        if (total > 0)
            Plugin.Log.LogInfo(string.Format(
                "Aura Staff landed {0} hit(s).", total));
    }
}

/// <summary>
/// Aims a delayed area blast. A DelayedBlast waits for the orb's travel time and then damages
/// everything in the radius, while the RPC shows the flight.
/// </summary>
public class LuckOrbSpell : CharmySpellBase
{
    const SpellEffectType LuckOrbEffect = (SpellEffectType)Fx.LuckOrbCode;

    public override void OnSpellActivate()
    {
        base.OnSpellActivate();
        if (!NetworkServer.active || casterPawn == null) return;
        try
        {
            Vector3 origin, aim;
            PokeAim.Get(casterPawn, out origin, out aim);
            NetworkIdentity casterId = NetworkcasterIdentity;
            float range = Mathf.Clamp(Cfg.LuckOrbRange.Value, 3f, 100f);
            Combat.TargetHit target = Combat.CastForTarget(
                casterId, netIdentity, origin, aim, range, 0.5f);
            // With no target found, the blast point is pulled 0.3 m back toward the caster along
            // aim.
            Vector3 at = target.Found
                ? target.Point : target.Point - aim * 0.3f;
            Vector3 tip = TipOr(origin);
            float speed = Mathf.Clamp(Cfg.LuckOrbSpeed.Value, 1f, 80f);
            // The delay is the travel time from the tip to the blast point, held to 0.05–8 s. For
            // example, 20 m at 10 m/s gives 2 s.
            float delay = Mathf.Clamp(
                Vector3.Distance(tip, at) / speed, 0.05f, 8f);
            float radius = Mathf.Clamp(Cfg.LuckOrbRadius.Value, 0.5f, 15f);
            new GameObject("MOD_LuckOrb").AddComponent<DelayedBlast>().Init(
                casterId, at, delay, radius,
                Mathf.Max(0, Cfg.LuckOrbEnemyDamage.Value),
                Mathf.Max(0, Cfg.LuckOrbPlayerDamage.Value),
                Mathf.Max(0, Cfg.LuckOrbPropDamage.Value), 10f,
                "Thunder Crumbling Orb");
            // The tip goes in xyz. w packs the delay plus the radius in tenths times 100. For
            // example, a 2 s delay and a 4 m radius give 40 * 100 + 2 = 4002.
            RpcPlayEffect(LuckOrbEffect, at,
                new Quaternion(tip.x, tip.y, tip.z,
                               delay + Mathf.Round(radius * 10) * 100));
        }
        catch (Exception e)
        {
            Plugin.Log.LogError("Thunder Crumbling Orb failed: " + e);
        }
    }

    protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion
        (SpellEffectType effectType, Vector3 position, Quaternion rotation)
    {
        if (effectType == LuckOrbEffect)
        {
            float delay = Mathf.Floor(rotation.w / 100f) / 10f;
            float radius = rotation.w -
                Mathf.Floor(rotation.w / 100f) * 100f;
            // The start point comes from PokeAim.StartPoint, given this spell and the tip sent by
            // the server.
            Vector3 tip = PokeAim.StartPoint(this,
                new Vector3(rotation.x, rotation.y, rotation.z));
            Fx.LuckOrb(tip, position, radius, Mathf.Max(0.5f, delay));
            Sound(tip, false);
            return;
        }
        base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            effectType, position, rotation);
    }
}

/// <summary>
/// Starts a LuckGlovesRunner for the caster with a punch count, interval and reach, and sends those
/// values to clients for the visuals.
/// </summary>
public class LuckGlovesSpell : CharmySpellBase
{
    const SpellEffectType LuckGlovesEffect = (SpellEffectType)Fx.LuckGlovesCode;

    public override void OnSpellActivate()
    {
        base.OnSpellActivate();
        if (!NetworkServer.active || casterPawn == null) return;
        try
        {
            // There are 1–30 punches, one every 0.06–1 s, each reaching 1–8 m.
            int punches = Mathf.Clamp(
                Cfg.LuckGlovesPunches.Value, 1, 30);
            float every = Mathf.Clamp(
                Cfg.LuckGlovesPunchEvery.Value, 0.06f, 1f);
            float reach = Mathf.Clamp(
                Cfg.LuckGlovesReach.Value, 1f, 8f);
            new GameObject("MOD_LuckGloves").AddComponent<LuckGlovesRunner>()
                .Init(casterPawn, punches, every, reach);
            // x carries the caster's netId, and y, z and w carry punches, interval and reach.
            RpcPlayEffect(LuckGlovesEffect,
                casterPawn.transform.position,
                new Quaternion(casterPawn.netId, punches, every, reach));
        }
        catch (Exception e)
        {
            Plugin.Log.LogError("Thunder God's Gloves failed: " + e);
        }
    }

    protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion
        (SpellEffectType effectType, Vector3 position, Quaternion rotation)
    {
        if (effectType == LuckGlovesEffect)
        {
            // The punch count is rounded back to an int because it travelled as a float. The sound
            // plays even when no pawn is resolved.
            Pawn pawn = Named(rotation.x);
            if (pawn != null)
                Fx.LuckGloves(pawn, Mathf.RoundToInt(rotation.y),
                    rotation.z, rotation.w);
            Sound(position, true);
            return;
        }
        base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
            effectType, position, rotation);
    }
}

}
