/*
 * Three summon spells that decide everything on the server and show it on every client through
 * RpcPlayEffect, packing up to four numbers into the Quaternion argument that each spell's
 * override unpacks by effect code. Divine Dogs hands placement and lifetime to HelperArmyRunner
 * and exposes Sv callbacks that turn its events into effects. Summon Bird starts a
 * MegumiBirdRunner that ticks on the server, queues dives and lands each after DiveTime. Summon
 * Elephant turns the caster's aim into a floor spot with AimFloor, pushes it clear of players with
 * ClearOfPlayers, sizes it to the head-room and hands it to MegumiElephantRunner. When placement
 * fails, GiveBack refunds the charge.
 */
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

// Shared parts of Megumi's three summons, notably turning the caster's aim into a floor spot.
internal static class MegumiHelpers
{
    /// <summary>
    /// Shared result buffer for NearestBreakableInSight; the non-allocating overlap fills at most
    /// these 256 slots, so colliders past that count are not seen.
    /// </summary>
    private static readonly Collider[] Nearby = new Collider[256];

    // Give the charge back when the spell could not be carried out.
    public static void GiveBack(Spell spell, string label, string why)
    {
        if (spell == null)
            return;
        // Refund at least one charge, and exactly one when there is no spell data; a chargePerCast
        // of 0 still refunds 1.
        int per = spell.SpellData != null ? Mathf.Max(1, spell.SpellData.chargePerCast) : 1;
        // Capped at MaxCharges: with 3 of 4 charges and a cost of 2 the result is 4, not 5.
        spell.SetCurrentCharges(Mathf.Min(spell.MaxCharges, spell.CurrentCharges + per));
        Plugin.Log.LogInfo($"{label}: {why}, charge returned.");
    }

    public static NetworkIdentity IdentityById(uint netId)
    {
        // A netId of 0 never names a spawned object, so it is answered without a lookup.
        if (netId == 0)
            return null;
        NetworkIdentity id;
        // The server's table is tried first and only while the server runs; on a host both tables
        // may hold the object, and a client-only process falls through to the client table.
        if (NetworkServer.active && NetworkServer.spawned.TryGetValue(netId, out id) && id != null)
            return id;
        if (NetworkClient.spawned.TryGetValue(netId, out id) && id != null)
            return id;
        return null;
    }

    public static Pawn PawnById(uint netId)
    {
        NetworkIdentity id = IdentityById(netId);
        return id != null ? id.GetComponent<Pawn>() : null;
    }

    public static NpcBehaviour NpcById(uint netId)
    {
        NetworkIdentity id = IdentityById(netId);
        return id != null ? id.GetComponent<NpcBehaviour>() : null;
    }

    // Turn the caster's aim into a point on the ground where they are looking,
    // walls and players taken into account.
    public static bool AimFloor(Pawn caster, NetworkIdentity casterId, NetworkIdentity wand, float range,
        out Vector3 floor, out NpcBehaviour npc)
    {
        PokeAim.Get(caster, out Vector3 eye, out Vector3 dir);
        // Finds what the aim ray meets within range; the result carries a creature, a player, an
        // obstacle or just an end point.
        Combat.TargetHit hit = Combat.CastForTarget(casterId, wand, eye, dir, range, 0.4f);
        npc = hit.Npc;

        Vector3 aimed;
        // A hit creature or player is aimed at half a metre above its transform position rather
        // than at the ray's contact point.
        if (hit.Npc != null)
            aimed = hit.Npc.transform.position + Vector3.up * 0.5f;
        else if (hit.Player != null)
            aimed = hit.Player.transform.position + Vector3.up * 0.5f;
        else
        {
            aimed = hit.Point;
            // When the ray ended on an obstacle, the point is pulled 0.6 m back along the aim
            // toward the caster so the floor search starts on the caster's side of the wall.
            if (hit.Obstacle != null)
                aimed -= dir * 0.6f;                                        // on the near side of the wall
        }

        // The search starts 0.3 m above the aimed point and reaches down 30 m; the comparison
        // below treats getting the start point back as no floor found.
        floor = Combat.FloorBelow(aimed + Vector3.up * 0.3f, caster.transform, 30f);
        // A far drop means the nearest floor is elsewhere.
        return floor != aimed + Vector3.up * 0.3f && aimed.y - floor.y < 30f;
    }

    // First distance that stands (on a floor, no wall between) in front of the caster.
    public static bool SpotInFront(Pawn caster, float[] distances, out Vector3 spot, out float yaw)
    {
        PokeAim.Get(caster, out Vector3 eye, out Vector3 dir);
        Vector3 f = DomainHelpers.Flat(dir);
        // Atan2(x, z) gives the facing angle in degrees: 0 for +Z, 90 for +X, -90 for -X.
        yaw = Mathf.Atan2(f.x, f.z) * Mathf.Rad2Deg;
        // Distances are tried in the order given, so callers list the preferred one first; a spot
        // is rejected when a wall stands between the caster's and the spot's points 1 m up, or
        // when no floor lies within 1.5.
        foreach (float d in distances)
        {
            Vector3 p = caster.transform.position + f * d;
            if (Combat.BlockedByWall(caster.transform.position + Vector3.up, p + Vector3.up, caster.transform))
                continue;
            if (Decoys.OnFloor(p, 1.5f, out spot))
                return true;
        }
        // On failure the spot falls back to the caster's own position, and yaw is still set.
        spot = caster.transform.position;
        return false;
    }

    // Push the floor point out of any player within clear metres.
    public static bool ClearOfPlayers(ref Vector3 floor, float clear, Vector3 pushDir)
    {
        pushDir.y = 0f;
        // A vertical or zero push direction would give no sideways push, so it falls back to world
        // forward.
        pushDir = pushDir.sqrMagnitude > 0.0001f ? pushDir.normalized : Vector3.forward;
        const float Height = 3.5f;                                          // no shifting over to the floor above

        // At most six passes; each moves the point away from one player, and a move can land it
        // near another, so the loop checks again until no one is near.
        for (int pass = 0; pass < 6; pass++)
        {
            Pawn nearest = null;
            // Starting best at clear squared means only players strictly inside clear metres
            // horizontally are considered.
            float best = clear * clear;
            foreach (Pawn p in ShadowHelpers.Players())
            {
                if (p == null || p.IsDead)
                    continue;
                Vector3 d = p.transform.position - floor;
                // Players more than 3.5 m above or below are ignored, so someone on another storey
                // does not shift the point.
                if (Mathf.Abs(d.y) > Height)
                    continue;
                d.y = 0f;
                if (d.sqrMagnitude < best)
                {
                    best = d.sqrMagnitude;
                    nearest = p;
                }
            }
            if (nearest == null)
                return true;

            Vector3 pp = nearest.transform.position;
            Vector3 shift = floor - pp;
            shift.y = 0f;
            // The point moves straight away from the player; with the player at (0,0,0), floor at
            // (1,0,0) and clear 2.5, moved becomes (2.8,0,0). When they are within 0.2 m
            // horizontally (0.04 squared) that direction is unreliable, so pushDir is used.
            shift = shift.sqrMagnitude > 0.04f ? shift.normalized : pushDir;
            Vector3 moved = pp + shift * (clear + 0.3f);
            moved.y = floor.y;
            // When a wall blocks the move, the point is placed along pushDir from the player
            // instead, and that path is checked from the player's position; if it is blocked too,
            // placement fails.
            if (Combat.BlockedByWall(floor + Vector3.up, moved + Vector3.up))
            {
                moved = pp + pushDir * (clear + 0.3f);
                moved.y = floor.y;
                if (Combat.BlockedByWall(pp + Vector3.up, moved + Vector3.up))
                    return false;
            }
            // The new spot must have floor within 4 m below a start 1.5 m above it, otherwise the
            // spot is over a drop.
            Vector3 ground = Combat.FloorBelow(moved + Vector3.up * 1.5f, null, 4f);
            if (ground == moved + Vector3.up * 1.5f)
                return false;                                               // into a void, give up
            floor = ground;
        }
        // Still crowded after six passes counts as failure.
        return false;
    }

    // Nearest breakable prop within a sphere around center that can be seen from eye.
    // Only breakable props are candidates.
    public static NetworkPhysicsPropDestroy NearestBreakableInSight(Vector3 center, float radius, Vector3 eye,
        Transform casterRoot, float maxDy)
    {
        // All layers are searched and trigger colliders skipped; the radius is kept at 0.1 or
        // more.
        int n = Physics.OverlapSphereNonAlloc(center, Mathf.Max(0.1f, radius), Nearby,
            ~0, QueryTriggerInteraction.Ignore);
        NetworkPhysicsPropDestroy best = null;
        float bestSqr = float.MaxValue;
        HashSet<NetworkPhysicsPropDestroy> seen = new HashSet<NetworkPhysicsPropDestroy>();
        for (int i = 0; i < n; i++)
        {
            Collider c = Nearby[i];
            // Colliders under a Pawn are skipped so props carried on or attached to a pawn never
            // count.
            if (c == null || c.GetComponentInParent<Pawn>() != null)
                continue;                                                   // hitbox children never count
            NetworkPhysicsPropDestroy p = c.GetComponentInParent<NetworkPhysicsPropDestroy>();
            // A prop with several colliders is checked only once because the set refuses it the
            // second time.
            if (p == null || !seen.Add(p) || !Combat.IsBreakable(p, false))
                continue;
            Vector3 bc = Transmute.BoundsOf(p.gameObject).center;
            // Props whose bounds centre lies more than maxDy above or below the search centre are
            // skipped.
            if (Mathf.Abs(bc.y - center.y) > maxDy)
                continue;
            float sqr = (bc - center).sqrMagnitude;
            // The wall test runs only for candidates closer than the best so far, saving line
            // checks; the caster and the prop itself are ignored by it.
            if (sqr >= bestSqr || Combat.BlockedByWall(eye, bc, casterRoot, p.transform))
                continue;
            bestSqr = sqr;
            best = p;
        }
        return best;
    }

    // Yaw (facing angle) of a look direction.
    public static float Yaw(Vector3 dir)
    {
        dir.y = 0f;
        // A straight up, straight down or zero direction has no facing, and 0 is returned.
        return dir.sqrMagnitude > 0.0001f ? Mathf.Atan2(dir.x, dir.z) * Mathf.Rad2Deg : 0f;
    }
}

// Divine Dogs: wolves rise beside the caster and fight for a while.
public class MegumiDivineDogsSpell : Spell, IHelperArmySpell
{
    private const int EffectHandSign = Fx.MegumiHandSignCode;
    private const int EffectPool = Fx.MegumiPoolCode;
    private const int EffectWolf = Fx.MegumiWolfCode;
    private const int EffectWolfHit = Fx.MegumiWolfBiteCode;
    private const int EffectWolfGone = Fx.MegumiWolfGoneCode;

    /// <summary>
    /// Counts wolves dressed during the current cast, so their sides alternate 0, 1, 0, 1.
    /// </summary>
    private int dressed;

    public override bool IsInstantCast => true;

    protected override void Awake()
    {
        if (spellData == null)
            spellData = SpellDataStore.Get(this);
        base.Awake();
    }

    public override void OnSpellActivate()
    {
        base.OnSpellActivate();
        if (!NetworkServer.active || casterPawn == null)
            return;
        try
        {
            // Config values are clamped here: 1 to 4 wolves, 3 to 300 seconds, damage not below 0
            // and at least one hit to break.
            HelperArmySettings s = new HelperArmySettings
            {
                Label = "Divine Dogs",
                Count = Mathf.Clamp(Cfg.MegumiDogsCount.Value, 1, 4),
                Duration = Mathf.Clamp(Cfg.MegumiDogsDuration.Value, 3f, 300f),
                Damage = Mathf.Max(0, Cfg.MegumiDogsDamage.Value),
                PropDamage = Mathf.Max(0, Cfg.MegumiDogsPropDamage.Value),
                HitsToBreak = Mathf.Max(1, Cfg.MegumiDogsHitsToBreak.Value),
                OpenTime = 0.7f,
                RiseTime = 0.9f,
                FanDegrees = 50f,
                Distances = new float[] { 2f, 1.5f, 1f },
                Scale = 0.62f,
            };
            dressed = 0;
            // The hand sign plays before placement, so it shows even when the charge is refunded
            // below.
            RpcPlayEffect((SpellEffectType)EffectHandSign, casterPawn.transform.position, Quaternion.identity);
            // When the decoy prefab is missing, Begin is not called at all; a result of 0 from
            // Begin also refunds the charge.
            if (GameParts.DecoyPrefab == null || HelperArmyRunner.Begin(this, s, casterPawn, NetworkcasterIdentity) == 0)
                MegumiHelpers.GiveBack(this, "Divine Dogs", "no room for the wolves here");
        }
        catch (Exception e)
        {
            Plugin.Log.LogError("Divine Dogs failed: " + e);
        }
    }

    // Server: a wolf's spot is chosen; show its pool.
    public void SvHelperSpot(Vector3 at, float riseAt)
    {
        // The pool effect receives riseAt plus 1.6 and 0.85 as its two numbers, read back at the
        // EffectPool case.
        RpcPlayEffect((SpellEffectType)EffectPool, at, new Quaternion(riseAt + 1.6f, 0.85f, 0f, 0f));
    }

    // Server: a wolf has risen from the pool.
    public void SvHelperDress(Pawn decoy, float duration, float rise)
    {
        try
        {
            // The decoy pawn's own look is hidden so only the wolf effect shows; a failure here is
            // swallowed so the effect below still plays.
            if (decoy.PawnMaterial != null)
                decoy.PawnMaterial.SetVisibility(false);
        }
        catch (Exception) { }
        int side = dressed++ % 2;
        // The wolf's netId, duration, rise time and side travel as the four floats; the receiver
        // rounds x back to a uint, which is exact while the id stays below 16,777,216.
        RpcPlayEffect((SpellEffectType)EffectWolf, decoy.transform.position,
            new Quaternion(decoy.netId, duration, rise, side));
    }

    // Server: a wolf bites whatever it just hit.
    public void SvHelperHit(Vector3 at, Vector3 dir)
    {
        RpcPlayEffect((SpellEffectType)EffectWolfHit, at, new Quaternion(dir.x, dir.y, dir.z, 0f));
    }

    // Server: a wolf is gone.
    public void SvHelperGone(uint decoyId, Vector3 at)
    {
        RpcPlayEffect((SpellEffectType)EffectWolfGone, at, new Quaternion(decoyId, 0f, 0f, 0f));
    }

    protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
        SpellEffectType effectType, Vector3 position, Quaternion rotation)
    {
        // Each custom code is handled here; any other effect type goes to the base handler.
        switch ((int)effectType)
        {
            case EffectHandSign:
                // Each client resolves the caster pawn from the networked identity rather than
                // receiving it in the message.
                Fx.MegumiHandSign(NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null);
                break;
            case EffectPool:
                Fx.MegumiPool(position, rotation.x, rotation.y);
                break;
            case EffectWolf:
                // Side 0 arrives as w = 0 and gives true, side 1 gives false.
                Fx.MegumiWolf((uint)Mathf.RoundToInt(rotation.x), rotation.y, rotation.z, rotation.w < 0.5f);
                break;
            case EffectWolfHit:
                Fx.MegumiWolfBite(position, new Vector3(rotation.x, rotation.y, rotation.z),
                    spellData != null ? spellData.impactEvent : default);
                break;
            case EffectWolfGone:
                Fx.MegumiWolfGone((uint)Mathf.RoundToInt(rotation.x), position);
                break;
            default:
                base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
                break;
        }
    }
}

// Summon Bird: a raven stays with the caster and dives at the nearest enemy in reach,
// or at a breakable prop where there is none.
public class MegumiSummonBirdSpell : Spell
{
    /// <summary>
    /// Public so MegumiBirdRunner can time dives and the raven's appearance.
    /// </summary>
    public const float DiveTime = 0.6f;
    public const float RiseTime = 1.1f;

    private const int EffectBird = Fx.MegumiBirdCode;
    private const int EffectDive = Fx.MegumiBirdDiveCode;

    public override bool IsInstantCast => true;

    protected override void Awake()
    {
        if (spellData == null)
            spellData = SpellDataStore.Get(this);
        base.Awake();
    }

    public override void OnSpellActivate()
    {
        base.OnSpellActivate();
        if (!NetworkServer.active || casterPawn == null)
            return;
        try
        {
            // Duration is clamped to 3 to 120 seconds.
            float duration = Mathf.Clamp(Cfg.MegumiBirdDuration.Value, 3f, 120f);
            Vector3 spot;
            // The spot only places the raven's appearing effect; when no spot is found it is the
            // caster's position, so the cast still proceeds.
            MegumiHelpers.SpotInFront(casterPawn, new float[] { 1.8f, 1.2f, 0.7f }, out spot, out _);
            MegumiBirdRunner.Begin(this, casterPawn, NetworkcasterIdentity, duration);
            RpcPlayEffect((SpellEffectType)EffectBird, spot, new Quaternion(duration, 0f, 0f, 0f));
            Plugin.Log.LogInfo($"Summon Bird for {duration:0}s.");
        }
        catch (Exception e)
        {
            Plugin.Log.LogError("Summon Bird failed: " + e);
        }
    }

    // Server: the raven committed to a target; it lands there after DiveTime.
    public void SvDive(Vector3 target, uint targetId)
    {
        // The target id and the dive time travel in x and y; a target id of 0 is sent when none
        // applies.
        RpcPlayEffect((SpellEffectType)EffectDive, target, new Quaternion(targetId, DiveTime, 0f, 0f));
    }

    protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
        SpellEffectType effectType, Vector3 position, Quaternion rotation)
    {
        switch ((int)effectType)
        {
            case EffectBird:
                Fx.MegumiBird(this, NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null,
                    position, rotation.x);
                break;
            case EffectDive:
                Fx.MegumiBirdDive(this, position, (uint)Mathf.RoundToInt(rotation.x), rotation.y,
                    spellData != null ? spellData.impactEvent : default);
                break;
            default:
                base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
                break;
        }
    }
}

internal class MegumiBirdRunner : MonoBehaviour
{
    /// <summary>
    /// Set once so the round start and end handlers are added a single time, however many ravens
    /// are summoned.
    /// </summary>
    private static bool hooked;
    /// <summary>
    /// Every live runner, so a round change can end all ravens at once.
    /// </summary>
    private static readonly List<MegumiBirdRunner> Running = new List<MegumiBirdRunner>();

    private MegumiSummonBirdSpell spell;
    private Pawn caster;
    private NetworkIdentity casterId;
    /// <summary>
    /// Time at which the raven's stay ends.
    /// </summary>
    private float until;
    private float nextDive;
    private int dives;
    /// <summary>
    /// Dives sent to clients but not yet landed.
    /// </summary>
    private readonly List<Dive> pending = new List<Dive>();

    private class Dive
    {
        public float At;
        public NpcBehaviour Npc;
        public NetworkPhysicsPropDestroy Prop;
        public Vector3 Point;
    }

    private static void EndAll()
    {
        // Iterates a copy because each runner's OnDestroy removes it from Running.
        foreach (MegumiBirdRunner r in Running.ToArray())
            if (r != null) Destroy(r.gameObject);
    }

    public static void Begin(MegumiSummonBirdSpell spell, Pawn caster, NetworkIdentity casterId, float duration)
    {
        if (!hooked)
        {
            hooked = true;
            RoundEvents.Started += EndAll;
            RoundEvents.Ended += EndAll;
        }
        MegumiBirdRunner r = new GameObject("MOD_MegumiBirdRunner").AddComponent<MegumiBirdRunner>();
        Running.Add(r);
        r.spell = spell;
        r.caster = caster;
        r.casterId = casterId;
        // Example: duration 20 cast at time 100 gives until 121.1 and a first dive at 101.4, 0.3 s
        // after the raven has risen.
        r.until = Time.time + MegumiSummonBirdSpell.RiseTime + duration;
        r.nextDive = Time.time + MegumiSummonBirdSpell.RiseTime + 0.3f;
    }

    private void Update()
    {
        // Runners act only on the server; if the spell object is gone, the runner ends.
        if (!NetworkServer.active || spell == null)
        {
            Destroy(gameObject);
            return;
        }
        try
        {
            // Walking backwards keeps indices valid while due dives are removed.
            for (int i = pending.Count - 1; i >= 0; i--)
                if (Time.time >= pending[i].At)
                {
                    Dive d = pending[i];
                    pending.RemoveAt(i);
                    Land(d);
                }
            // A dead or missing caster or an elapsed stay stops new dives, but the runner stays
            // until every dive in flight has landed.
            if (caster == null || caster.IsDead || Time.time >= until)
            {
                if (pending.Count == 0)                                     // let in-flight dives land first
                    Destroy(gameObject);
                return;
            }
            // No dive starts unless it is due and can land with 0.4 s to spare; with until at
            // 121.1 the last start is at 120.1.
            if (Time.time < nextDive || Time.time > until - MegumiSummonBirdSpell.DiveTime - 0.4f)
                return;
            // The next time is set before picking, so when nothing is found the raven retries one
            // interval later; the interval is clamped to 0.5 to 10 seconds.
            nextDive = Time.time + Mathf.Clamp(Cfg.MegumiBirdDiveInterval.Value, 0.5f, 10f);
            PickAndDive();
        }
        catch (Exception e)
        {
            Plugin.Log.LogError("Summon Bird failed: " + e);
            Destroy(gameObject);
        }
    }

    // A dive's target: the nearest enemy creature in reach and in sight that no dive is
    // already on, else the nearest breakable in sight.
    private void PickAndDive()
    {
        // Distances are measured from the caster's position, while sight lines start 2.2 m above
        // it.
        Vector3 eye = caster.transform.position;
        Vector3 center = eye + Vector3.up * 2.2f;
        float radius = Mathf.Clamp(Cfg.MegumiBirdRadius.Value, 3f, 60f);

        NpcBehaviour enemy = null;
        float bestSqr = float.MaxValue;
        foreach (NpcBehaviour n in Combat.FindEnemies(eye, radius))
        {
            // Creatures already targeted by a pending dive, or more than 4 m above or below the
            // caster, are skipped.
            if (pending.Exists(p => p.Npc == n) || Mathf.Abs(n.transform.position.y - eye.y) > 4f)
                continue;
            float sqr = (n.transform.position - eye).sqrMagnitude;
            // Only a closer creature pays for the wall test, which ignores the caster and the
            // creature itself.
            if (sqr >= bestSqr || Combat.BlockedByWall(center, n.CenterPosition, caster.transform, n.transform))
                continue;
            bestSqr = sqr;
            enemy = n;
        }

        Dive d = new Dive { At = Time.time + MegumiSummonBirdSpell.DiveTime };
        if (enemy != null)
        {
            d.Npc = enemy;
            d.Point = enemy.CenterPosition;
            spell.SvDive(d.Point, enemy.netId);
        }
        else
        {
            // With no creature, the nearest breakable prop is taken, searched 1 m above the caster
            // within at most 15 m and 4 m up or down, and seen from the same raised point.
            NetworkPhysicsPropDestroy prop = MegumiHelpers.NearestBreakableInSight(eye + Vector3.up,
                Mathf.Min(radius, 15f), center, caster.transform, 4f);
            if (prop == null)
                return;                                                     // nothing: the raven perches and waits
            d.Prop = prop;
            d.Point = Transmute.BoundsOf(prop.gameObject).center;
            spell.SvDive(d.Point, prop.netId);
        }
        pending.Add(d);
    }

    private void Land(Dive d)
    {
        Vector3 point = d.Point;
        // A living target is hit where it stands now, not where the dive aimed.
        if (d.Npc != null && !d.Npc.IsKilled)
        {
            point = d.Npc.CenterPosition;
            // With the caster gone, the fallback puts a point 1 m behind the target, so the push
            // goes along +Z.
            Vector3 fromCaster = caster != null ? caster.transform.position : point - Vector3.forward;
            // The push is flattened and tilted down by 0.6 before normalising.
            Vector3 dir = (DomainHelpers.Flat(point - fromCaster) + Vector3.down * 0.6f).normalized;
            Combat.HitNpc(d.Npc, Mathf.Max(0, Cfg.MegumiBirdDamage.Value), dir, 3f, casterId);
        }
        else if (d.Prop != null && !d.Prop.isDestroyed)
            point = Transmute.BoundsOf(d.Prop.gameObject).center;
        int propDmg = Mathf.Max(0, Cfg.MegumiBirdPropDamage.Value);
        // The area smash is centred on the landing point whether the target still exists or not;
        // the final flag can be true only for a dive aimed at a creature.
        if (propDmg > 0)
            Combat.SmashObjects(casterId, point, 2f, propDmg, 5f,
                d.Npc != null && Combat.BreakValuables);
        // Counted for the closing log even when the target was already gone.
        dives++;
    }

    private void OnDestroy()
    {
        Running.Remove(this);
        Plugin.Log.LogInfo($"Summon Bird over ({dives} dive(s)).");
    }
}

// Summon Elephant: an elephant falls onto the spot the caster aims at, facing the
// direction the caster was looking.
public class MegumiSummonElephantSpell : Spell
{
    /// <summary>
    /// Public timing and size constants; BaseHeight is the head-room that scale 1 needs.
    /// </summary>
    public const float FallTime = 0.75f;
    public const float SprayDelay = 0.9f;
    public const float BaseHeight = 3.3f;

    private const int EffectElephant = Fx.MegumiElephantCode;
    private const int EffectSpray = Fx.MegumiElephantSprayCode;

    public override bool IsInstantCast => true;

    protected override void Awake()
    {
        if (spellData == null)
            spellData = SpellDataStore.Get(this);
        base.Awake();
    }

    public override void OnSpellActivate()
    {
        base.OnSpellActivate();
        if (!NetworkServer.active || casterPawn == null)
            return;
        try
        {
            // Range is clamped to 3 to 80 m.
            float range = Mathf.Clamp(Cfg.MegumiElephantRange.Value, 3f, 80f);
            Vector3 floor;
            NpcBehaviour aimed;
            if (!MegumiHelpers.AimFloor(casterPawn, NetworkcasterIdentity, netIdentity, range, out floor, out aimed))
            {
                MegumiHelpers.GiveBack(this, "Summon Elephant", "nowhere for it to land");
                return;
            }
            // Sized before the push away from players, so reach follows the first spot's
            // head-room.
            float scale = SizeAt(floor);
            Vector3 camDir;
            PokeAim.Get(casterPawn, out _, out camDir);
            float yaw = MegumiHelpers.Yaw(camDir);

            // The clearance grows with size: 2.5 m at scale 1, about 1.1 m at the minimum 0.45.
            float reach = 2.5f * scale;
            if (!MegumiHelpers.ClearOfPlayers(ref floor, reach, camDir))
            {
                MegumiHelpers.GiveBack(this, "Summon Elephant", "no room for it away from the players");
                return;
            }
            // After the push the spot may have less head-room; taking the smaller scale means the
            // elephant never grows from the move.
            scale = Mathf.Min(SizeAt(floor), scale);

            GameObject go = new GameObject("MOD_MegumiElephantRunner");
            // The runner gets the same floor, scale and yaw as the effect below.
            go.AddComponent<MegumiElephantRunner>().Init(this, NetworkcasterIdentity, floor, scale, yaw);
            // Yaw, scale and fall time travel in x, y and z.
            RpcPlayEffect((SpellEffectType)EffectElephant, floor, new Quaternion(yaw, scale, FallTime, 0f));
        }
        catch (Exception e)
        {
            Plugin.Log.LogError("Summon Elephant failed: " + e);
        }
    }

    // Scale that fits the head-room above a spot.
    private static float SizeAt(Vector3 floor)
    {
        // Head-room is measured from 0.2 m above the floor up to 12 m and that 0.2 m is taken back
        // off; 3.5 m of head-room gives (3.5 - 0.2) / 3.3 = 1.0, and 12 m would give 3.58, clamped
        // to 1.15.
        return Mathf.Clamp((Combat.HeadroomAbove(floor + Vector3.up * 0.2f, null, 12f) - 0.2f) / BaseHeight,
            0.45f, 1.15f);
    }

    // Server: show the elephant's spray from the floor point in the given direction.
    public void SvSpray(Vector3 floor, Vector3 dir)
    {
        // The direction travels in x, y and z; w is unused.
        RpcPlayEffect((SpellEffectType)EffectSpray, floor, new Quaternion(dir.x, dir.y, dir.z, 0f));
    }

    protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
        SpellEffectType effectType, Vector3 position, Quaternion rotation)
    {
        switch ((int)effectType)
        {
            case EffectElephant:
                Fx.MegumiElephant(this, position, rotation.x, rotation.y, rotation.z,
                    spellData != null ? spellData.impactEvent : default);
                break;
            case EffectSpray:
                Fx.MegumiElephantSpray(this, position, new Vector3(rotation.x, rotation.y, rotation.z));
                break;
            default:
                base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
                break;
        }
    }
}
