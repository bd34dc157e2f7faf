/*
 * Six fire spells built on DemonSlayerSpell. Each Cast applies gameplay from clamped config
 * values, and each Show replays visuals from a Send code plus a Quaternion used as four packed
 * floats. Some spells strike inside Cast. The pounce, the guard's burning circle and the serpent
 * hand off to runner components that act in Update. A runner removes itself when the server is no
 * longer active, and it subscribes to RoundEvents.Started and Ended so a round change cancels it.
 * Buffs and damage over time go through DemonSlayerGuard, OrochimaruCurseBoost and DemonSlayerDot.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

/// <summary>Unknowing Fire — a dash along the aim, striking everything on the path.</summary>
public class RengokuUnknowingSpell : DemonSlayerSpell
{
    protected override string Label => "Unknowing Fire";

    protected override void Cast()
    {
        PokeAim.Get(casterPawn, out _, out Vector3 direction);
        Vector3 flat = DemonSlayerKit.Flat(direction);
        Vector3 from = casterPawn.transform.position;

        Vector3 to = DemonSlayerShared.DashEnd(casterPawn.transform, from, flat,
            Mathf.Clamp(Cfg.RengokuUnknowingDistance.Value, 1f, 30f));

        // A dash shorter than about 0.71 m (0.5 squared) counts as blocked and is refunded.
        if ((to - from).sqrMagnitude < 0.5f)
        {
            Refund("a wall right in front of you");
            return;
        }

        // The whole path, not just the landing.
        float width = Mathf.Clamp(Cfg.RengokuUnknowingWidth.Value, 0.3f, 5f);
        // Victims are gathered before the teleport, along a capsule from start to end raised one
        // unit.
        List<Combat.Victim> victims = Combat.GatherCapsule(NetworkcasterIdentity,
            from + Vector3.up, to + Vector3.up, width, Combat.BreakValuables);

        int hit = 0;
        foreach (Combat.Victim victim in victims)
        {
            // Throw them off to the side they stand on.
            Vector3 side = Vector3.Cross(Vector3.up, flat) *
                (Vector3.Dot(victim.Point - from, Vector3.Cross(Vector3.up, flat)) >= 0f ? 1f : -1f);

            // Cross(up, flat) is the caster's right, and the sign of the dot product picks right
            // or left. Facing +z, a victim at x = 2 is pushed along (1,0,0.5) normalized: away
            // from the path and slightly forward. Only strikes that report success are counted.
            if (Combat.Strike(victim, NetworkcasterIdentity, (side + flat * 0.5f).normalized,
                    Mathf.Max(0, Cfg.RengokuUnknowingEnemyDamage.Value),
                    Mathf.Max(0, Cfg.RengokuUnknowingPlayerDamage.Value),
                    Mathf.Max(0, Cfg.RengokuUnknowingPropDamage.Value), 8f))
                hit++;
        }

        // Server-side move; every peer shows the trip through Show below.
        casterPawn.SvTeleport(to, false, true);

        // The start point rides in xyz so Show can draw the streak from start to end; w is unused.
        Send(Fx.RengokuUnknowingCode, to, new Quaternion(from.x, from.y, from.z, 0f));
        Plugin.Log.LogInfo($"Unknowing Fire: {Vector3.Distance(from, to):0.#}m, hit {hit}.");
    }

    protected override bool Show(int code, Vector3 position, Quaternion data)
    {
        if (code != Fx.RengokuUnknowingCode) return false;

        Vector3 src = new Vector3(data.x, data.y, data.z);

        GameObject go = new GameObject("MOD_RengokuUnknowingFx");
        go.AddComponent<RengokuStreakFx>().Init(src, position);

        Fx.PlaySound(CastSound, src);
        Fx.PlaySound(Impact, position);
        return true;
    }
}

/// <summary>Flame Tiger — pounces to the aimed spot and strikes around the landing.</summary>
public class RengokuTigerSpell : DemonSlayerSpell
{
    protected override string Label => "Flame Tiger";

    protected override void Cast()
    {
        PokeAim.Get(casterPawn, out Vector3 origin, out Vector3 direction);

        Combat.TargetHit hit = Combat.CastForTarget(NetworkcasterIdentity, netIdentity,
            origin, direction, Mathf.Clamp(Cfg.RengokuTigerRange.Value, 3f, 80f), 0.8f);

        // With a found target the landing is its point. Otherwise it backs off 0.4 m from the
        // ray's end toward the caster. FloorBelow is then queried from half a unit above that
        // spot.
        Vector3 land = Combat.FloorBelow(
            (hit.Found ? hit.Point : hit.Point - direction * 0.4f) + Vector3.up * 0.5f,
            casterPawn.transform, 6f);

        Vector3 tip = Tip(origin);
        float leap = Mathf.Clamp(Cfg.RengokuTigerLeapSeconds.Value, 0.15f, 3f);

        GameObject runner = new GameObject("MOD_RengokuTiger");
        // No damage is dealt here. The runner strikes after leap seconds (0.15–3), and the same
        // leap is sent to the effect.
        runner.AddComponent<RengokuTigerRunner>().Init(NetworkcasterIdentity, land, leap);

        // Leap and radius share w through DemonSlayerShared.Pack, and Show must DemonSlayerShared.Unpack them in the same
        // order.
        Send(Fx.RengokuTigerCode, land,
            new Quaternion(tip.x, tip.y, tip.z,
                DemonSlayerShared.Pack(leap, Mathf.Clamp(Cfg.RengokuTigerRadius.Value, 0.5f, 12f))));
    }

    protected override bool Show(int code, Vector3 position, Quaternion data)
    {
        if (code != Fx.RengokuTigerCode) return false;

        DemonSlayerShared.Unpack(data.w, out float leap, out float radius);
        Vector3 tip = PokeAim.StartPoint(this, new Vector3(data.x, data.y, data.z));

        GameObject go = new GameObject("MOD_RengokuTigerFx");
        go.AddComponent<RengokuTigerFx>().Init(tip, position, leap, radius, Impact);
        Fx.PlaySound(CastSound, tip);
        return true;
    }
}

/// <summary>The server-side landing of the pounce. Stops when a round starts or ends.</summary>
internal class RengokuTigerRunner : MonoBehaviour
{
    private NetworkIdentity caster;
    private Vector3 land;
    /// <summary>
    /// Time.time at which the landing strikes, set once in Init.
    /// </summary>
    private float at;

    public void Init(NetworkIdentity caster, Vector3 land, float leap)
    {
        this.caster = caster;
        this.land = land;
        at = Time.time + leap;
        RoundEvents.Started += Stop;
        RoundEvents.Ended += Stop;
    }

    private void Stop()
    {
        // Unity's null check is false for a destroyed component, so an event arriving after
        // destruction never touches gameObject.
        if (this != null) Destroy(gameObject);
    }

    private void Update()
    {
        // Where no server is active the runner removes itself at once, so the landing is resolved
        // only on the server.
        if (!NetworkServer.active) { Destroy(gameObject); return; }
        if (Time.time < at) return;

        try
        {
            // Radius and hold time are read at landing time, not at cast time.
            float radius = Mathf.Clamp(Cfg.RengokuTigerRadius.Value, 0.5f, 12f);
            float pause = Mathf.Clamp(Cfg.RengokuTigerPinSeconds.Value, 0f, 20f);

            foreach (Combat.Victim one in Combat.GatherSphere(caster,
                land + Vector3.up * 0.6f, radius, Combat.BreakValuables))
            {
                // Each victim is pushed away from the landing point, tilted up by 0.3 before
                // normalizing.
                Combat.Strike(one, caster, (one.Point - land + Vector3.up * 0.3f).normalized,
                    Mathf.Max(0, Cfg.RengokuTigerEnemyDamage.Value),
                    Mathf.Max(0, Cfg.RengokuTigerPlayerDamage.Value),
                    Mathf.Max(0, Cfg.RengokuTigerPropDamage.Value), 6f);

                // Monsters struck are held briefly.
                if (one.Npc != null && pause > 0f && !one.Npc.IsKilled && !Combat.IsProtectedNpc(one.Npc))
                    NpcHold.Add(one.Npc, "RengokuTiger", pause);
            }
        }
        catch (System.Exception e)
        {
            Plugin.Log.LogWarning($"Flame Tiger: the landing failed ({e.Message}).");
        }

        // Reached after success or a logged failure, so each runner strikes at most once.
        Destroy(gameObject);
    }

    private void OnDestroy()
    {
        // RoundEvents is reached through its type, so without this its events would keep pointing
        // at destroyed runners.
        RoundEvents.Started -= Stop;
        RoundEvents.Ended -= Stop;
    }
}

/// <summary>Flame Guard — a timed guard plus a burning circle in front of the caster.</summary>
public class RengokuGuardSpell : DemonSlayerSpell
{
    protected override string Label => "Flame Guard";

    protected override void Cast()
    {
        float seconds = Mathf.Clamp(Cfg.RengokuGuardSeconds.Value, 0.5f, 60f);
        // The guard lasts the clamped 0.5–60 s. The circle runner gets the same seconds but keeps
        // its own clock.
        DemonSlayerGuard.Add(casterPawn, "RengokuGuard", seconds, 0f, null);

        GameObject go = new GameObject("MOD_RengokuGuard");
        go.AddComponent<RengokuGuardRunner>().Init(casterPawn, seconds);

        Send(Fx.RengokuGuardCode, casterPawn.transform.position,
            new Quaternion(casterPawn.netId, seconds, 0f, 0f));
    }

    protected override bool Show(int code, Vector3 position, Quaternion data)
    {
        if (code != Fx.RengokuGuardCode) return false;

        Pawn who = CasterNamed(data.x);
        // The wheel effect appears only if this peer finds the caster; the sound plays either way.
        if (who != null)
            new GameObject("MOD_RengokuGuardFx").AddComponent<RengokuWheelFx>().Init(who, data.y);

        Fx.PlaySound(CastSound, position);
        return true;
    }
}

/// <summary>The circle itself, server-side. Destroys itself when the guard lapses,
/// the caster dies or a round starts or ends.</summary>
internal class RengokuGuardRunner : MonoBehaviour
{
    private Pawn pawn;
    private float until;
    /// <summary>
    /// next starts at 0, so the first Update after Init burns at once.
    /// </summary>
    private float next;

    public void Init(Pawn pawn, float seconds)
    {
        this.pawn = pawn;
        until = Time.time + seconds;
        RoundEvents.Started += Stop;
        RoundEvents.Ended += Stop;
    }

    private void Stop()
    {
        if (this != null) Destroy(gameObject);
    }

    private void Update()
    {
        // Any of these ends the circle; the guard itself is timed separately by DemonSlayerGuard.
        if (!NetworkServer.active || pawn == null || pawn.IsDead || Time.time >= until)
        {
            Destroy(gameObject);
            return;
        }
        if (Time.time < next) return;
        // Ticks are half a second apart, measured from the last tick that ran.
        next = Time.time + 0.5f;

        // Half the burn damage every half second.
        int burn = Mathf.Max(0, Cfg.RengokuGuardBurnDamage.Value) / 2;
        // Integer division rounds down: a burn of 15 deals 7 per tick, 14 a second.
        float reach = Mathf.Clamp(Cfg.RengokuGuardReach.Value, 0.5f, 8f);
        Vector3 forward = DemonSlayerKit.Flat(pawn.transform.forward);

        // The circle is centered half the reach ahead at 1.1 height, with radius 0.7 × reach. A
        // reach of 4 gives a 2.8 m circle 2 m ahead.
        Vector3 ring = pawn.transform.position + Vector3.up * 1.1f + forward * reach * 0.5f;
        // Friendly monsters are skipped. Others take knockback 6 along the caster's facing,
        // credited to the caster's identity.
        foreach (NpcBehaviour one in Combat.FindEnemies(ring, reach * 0.7f))
            if (one != null && !one.IsKilled && !Combat.IsFriendlyNpc(one))
                Combat.HitNpc(one, burn, forward, 6f, pawn.netIdentity);
    }

    private void OnDestroy()
    {
        RoundEvents.Started -= Stop;
        RoundEvents.Ended -= Stop;
    }
}

/// <summary>Set Your Heart Ablaze — heals nearby players and boosts their damage for a while.</summary>
public class RengokuHeartSpell : DemonSlayerSpell
{
    protected override string Label => "Set Your Heart Ablaze";

    protected override void Cast()
    {
        float radius = Mathf.Clamp(Cfg.RengokuHeartRadius.Value, 1f, 100f);
        float seconds = Mathf.Clamp(Cfg.RengokuHeartSeconds.Value, 1f, 600f);
        float boost = Mathf.Clamp(Cfg.RengokuHeartDamageBoost.Value, 1f, 5f);

        int swung = 0;
        // Each player found within the clamped 1–100 m is healed, given a 1–5 damage multiplier,
        // and gets its own effect message.
        foreach (Pawn pawn in DemonSlayerKit.PlayersNear(casterPawn.transform.position, radius))
        {
            DemonSlayerKit.Heal(pawn, Mathf.Max(0, Cfg.RengokuHeartHeal.Value));

            // A damage multiplier for the given number of seconds.
            OrochimaruCurseBoost.Add(pawn, seconds, boost);

            Send(Fx.RengokuHeartCode, pawn.transform.position,
                new Quaternion(pawn.netId, seconds, 0f, 0f));
            swung++;
        }

        Plugin.Log.LogInfo($"Set Your Heart Ablaze fired up {swung} player(s).");
    }

    protected override bool Show(int code, Vector3 position, Quaternion data)
    {
        if (code != Fx.RengokuHeartCode) return false;

        // The net id arrived as a float, so it is rounded before the cast to uint.
        Pawn who = DemonSlayerKit.ById<Pawn>((uint)Mathf.RoundToInt(data.x));
        if (who != null)
            new GameObject("MOD_RengokuHeartFx").AddComponent<RengokuHeartFx>().Init(who, data.y);

        Fx.PlaySound(CastSound, position);
        return true;
    }
}

/// <summary>Rengoku — a serpent of fire that runs along a line, striking each body
/// once and leaving monsters burning (`DemonSlayerDot`).</summary>
public class RengokuPurgatorySpell : DemonSlayerSpell
{
    protected override string Label => "Rengoku";

    protected override void Cast()
    {
        PokeAim.Get(casterPawn, out _, out Vector3 direction);
        Vector3 flat = DemonSlayerKit.Flat(direction);
        // The serpent starts 0.8 m ahead of the caster.
        Vector3 from = casterPawn.transform.position + flat * 0.8f;

        float range = Mathf.Clamp(Cfg.RengokuPurgatoryRange.Value, 3f, 100f);
        // The run stops at the first obstacle within range but is never shorter than 2 m.
        float run = Mathf.Max(2f, Combat.FreeDistance(from + Vector3.up * 1f, flat, range, 0.6f, casterPawn.transform));
        float speed = Mathf.Clamp(Cfg.RengokuPurgatorySpeed.Value, 3f, 80f);

        GameObject go = new GameObject("MOD_RengokuPurgatory");
        // Hits come from the runner over time; the cast only starts it.
        go.AddComponent<RengokuSurgeRunner>().Init(NetworkcasterIdentity, from, flat, run, speed);

        // Only x and z of the direction are sent, and Show rebuilds it with y = 0. z and w carry
        // run length and speed.
        Send(Fx.RengokuPurgatoryCode, from, new Quaternion(flat.x, flat.z, run, speed));
    }

    protected override bool Show(int code, Vector3 position, Quaternion data)
    {
        if (code != Fx.RengokuPurgatoryCode) return false;

        Vector3 flat = new Vector3(data.x, 0f, data.y);
        // Width is read from this peer's own config rather than sent.
        new GameObject("MOD_RengokuSerpentFx").AddComponent<RengokuSerpentFx>()
            .Init(position, flat, data.z, data.w,
                Mathf.Clamp(Cfg.RengokuPurgatoryWidth.Value, 0.5f, 8f), Impact);

        Fx.PlaySound(CastSound, position);
        Fx.PlaySound(Impact, position);
        return true;
    }
}

/// <summary>The serpent's hit test, server-side: one capsule per frame at the head
/// of the run, once per body, and every monster it lights up keeps burning (`DemonSlayerDot`).</summary>
internal class RengokuSurgeRunner : MonoBehaviour
{
    /// <summary>
    /// Keys already struck. HashSet.Add returning false is what limits each body to one hit per
    /// run.
    /// </summary>
    private readonly HashSet<Object> done = new HashSet<Object>();
    private NetworkIdentity caster;
    private Vector3 start;
    private Vector3 dir;
    private float travel;
    private float speed;
    private float t;

    public void Init(NetworkIdentity caster, Vector3 start, Vector3 dir, float travel, float speed)
    {
        this.caster = caster; this.start = start; this.dir = dir; this.travel = travel; this.speed = speed;
        // A round can end between the spell and the strike.
        RoundEvents.Started += Stop;
        RoundEvents.Ended += Stop;
    }

    private void Stop()
    {
        if (this != null) Destroy(gameObject);
    }

    private void Update()
    {
        if (!NetworkServer.active) { Destroy(gameObject); return; }

        t += Time.deltaTime;
        // Distance grows with elapsed time and stops at travel: at 20 m/s on a 30 m run the head
        // reaches the end after 1.5 s.
        float dist = Mathf.Min(travel, t * speed);
        Vector3 head = start + dir * dist;
        float width = Mathf.Clamp(Cfg.RengokuPurgatoryWidth.Value, 0.5f, 8f);

        // The capsule spans 0.4 to 2 units above the current head only, so each frame tests where
        // the head is now.
        foreach (Combat.Victim one in Combat.GatherCapsule(caster,
            head + Vector3.up * 0.4f, head + Vector3.up * 2f, width, Combat.BreakValuables))
        {
            // Victims without a key cannot be tracked in done, so they are skipped.
            if (one.Key == null || !done.Add(one.Key)) continue;

            Combat.Strike(one, caster, (dir + Vector3.up * 0.4f).normalized,
                Mathf.Max(0, Cfg.RengokuPurgatoryEnemyDamage.Value),
                Mathf.Max(0, Cfg.RengokuPurgatoryPlayerDamage.Value),
                Mathf.Max(0, Cfg.RengokuPurgatoryPropDamage.Value), 12f);

            // Each body the serpent lights up keeps burning after the swipe.
            if (one.Npc != null && !one.Npc.IsKilled)
                DemonSlayerDot.Add(one.Npc, "RengokuBurn",
                    Cfg.RengokuPurgatoryBurnPerSecond.Value,
                    Mathf.Clamp(Cfg.RengokuPurgatoryBurnSeconds.Value, 0f, 60f),
                    caster, 1);
        }

        // The end point is tested on the frame where dist first reaches travel, and then the
        // runner is removed.
        if (dist >= travel) Destroy(gameObject);
    }

    private void OnDestroy()
    {
        RoundEvents.Started -= Stop;
        RoundEvents.Ended -= Stop;
    }
}
