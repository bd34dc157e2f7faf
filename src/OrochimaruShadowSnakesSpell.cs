/*
 * Casts Striking Shadow Snakes on the server and carries out the bite over the following frames.
 * OnSpellActivate picks a target in order: a creature, then a player when friendly fire is on,
 * then a loose networked prop, then a loose networked body. It then starts an
 * OrochimaruSnakeBiteRunner, starts a pull of the caster toward a bare surface, or refunds the
 * charge. The chosen values travel in an effect RPC's rotation, which the override decodes. The
 * bite runner waits for the strike, deals damage, may start an OrochimaruDotRunner for poison, and
 * then yanks a creature under an NpcHold or lobs a body by setting its velocity.
 */
using System;
using System.Linq;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

// Striking Shadow Snakes: the first creature, player (friendly fire only) or loose prop along the
// crosshair is bitten, poisoned and yanked toward the caster; on a bare surface the snakes can
// pull the caster over instead.
public class OrochimaruShadowSnakesSpell : Spell
{
    /// <summary>
    /// Marks a pull in the RPC rotation's w. Bite values are a kind from 1 to 3 plus a multiple of
    /// ten, so they never equal 4.
    /// </summary>
    private const int PullKind = 4;

    private const SpellEffectType ShadowSnakesEffect = (SpellEffectType)Fx.OrochimaruSnakesCode;

    public override bool IsInstantCast => true;

    protected override void Awake()
    {
        if (spellData == null)
        {
            // Set only when unassigned, and before base.Awake runs.
            spellData = SpellDataStore.Get(this);
        }

        base.Awake();
    }

    public override void OnSpellActivate()
    {
        base.OnSpellActivate();
        // Target choice and damage run only on the server; other peers act only on the RPC.
        if (!NetworkServer.active || casterPawn == null)
        {
            return;
        }

        try
        {
            PokeAim.Get(casterPawn, out Vector3 origin, out Vector3 fwd);
            NetworkIdentity caster = NetworkcasterIdentity;
            float range = Mathf.Clamp(Cfg.ShadowSnakesRange.Value, 3f, 60f);

            Combat.TargetHit hit = Combat.CastForTarget(caster, netIdentity, origin, fwd, range, 0.8f);
            NpcBehaviour hitNpc = hit.Npc;
            PawnHurtbox hitPlayer = hit.Player;
            NetworkPhysicsPropDestroy hitProp = null;
            Rigidbody hitBody = null;
            // With friendly fire off, a player hit is dropped, so the code below searches for a
            // prop or body instead.
            if (hitPlayer != null && !Cfg.FriendlyFire.Value)
            {
                hitPlayer = null;
            }

            if (hitNpc == null && hitPlayer == null)
            {
                // The search reaches 0.3 past the hit point so a prop at the struck surface is
                // still found. Colliders under the caster's own transform are skipped.
                hitProp = ObjectAlong(origin, fwd, Vector3.Distance(origin, hit.Point) + 0.3f,
                    casterPawn.transform);
                if (hitProp == null && hit.Obstacle != null)
                {
                    hitProp = hit.Obstacle.GetComponentInParent<NetworkPhysicsPropDestroy>();
                }

                if (hitProp != null)
                {
                    // Props held in an inventory or already destroyed cannot be bitten.
                    if (hitProp.IsInInventory() || hitProp.isDestroyed)
                    {
                        hitProp = null;
                    }
                }

                if (hitProp != null)
                {
                    // The strike is aimed at the centre of the prop's bounds rather than the
                    // surface point.
                    hit.Point = Transmute.BoundsOf(hitProp.gameObject).center;
                    // The prop's own Rigidbody is tried first, then one in its children; a body
                    // found here is what may later be lobbed.
                    hitBody = hitProp.GetComponent<Rigidbody>();
                    if (hitBody == null)
                    {
                        hitBody = hitProp.GetComponentInChildren<Rigidbody>();
                    }
                }
            }

            // An obstacle hit may still carry a loose networked body that can be thrown.
            if (hitNpc == null && hitPlayer == null && hitProp == null && hit.Obstacle != null)
            {
                hitBody = hit.Obstacle.attachedRigidbody;
                // Kinematic bodies, bodies under a Pawn and bodies with no NetworkIdentity above
                // them are rejected.
                if (hitBody != null
                    && (hitBody.isKinematic || hitBody.GetComponentInParent<Pawn>() != null
                        || hitBody.GetComponentInParent<NetworkIdentity>() == null))
                {
                    hitBody = null;
                }

                if (hitBody != null && hitProp == null)
                {
                    NetworkPhysicsPropDestroy heldProp =
                        hitBody.GetComponentInParent<NetworkPhysicsPropDestroy>();
                    // A body belonging to a prop held in an inventory is not taken.
                    if (heldProp != null && heldProp.IsInInventory())
                    {
                        hitBody = null;
                    }
                }
            }

            // The same filter runs again for a body found through a prop. A prop with a kinematic
            // body stays the target but is not lobbed.
            if (hitBody != null
                && (hitBody.isKinematic || hitBody.GetComponentInParent<Pawn>() != null
                    || hitBody.GetComponentInParent<NetworkIdentity>() == null))
            {
                hitBody = null;
            }

            // The caster is pulled only when nothing is bitable, the pull option is on and a
            // surface was hit.
            if (hitNpc == null && hitPlayer == null && hitProp == null && hitBody == null
                && Cfg.ShadowSnakesPullYou.Value && hit.Obstacle != null)
            {
                Vector3 chest = casterPawn.transform.position + Vector3.up;
                float toPoint = Vector3.Distance(chest, hit.Point);
                // A surface closer than 2.5 to the chest point falls through to the charge refund.
                if (toPoint >= 2.5f)
                {
                    float speed = Mathf.Clamp(Cfg.ShadowSnakesPullSpeed.Value, 5f, 60f);
                    // Example: 20 away at speed 20 gives an in-flight time of 20/20*1.7+0.4 = 2.1
                    // and a strike of 20/34 ≈ 0.59. At 3 away and speed 60, the results clamp to
                    // 0.8 and 0.12.
                    float inFlight = Mathf.Clamp(toPoint / speed * 1.7f + 0.4f, 0.8f, 4f);
                    float strike = Mathf.Clamp(toPoint / 34f, 0.12f, 0.8f);
                    casterPawn.NotifyTeleported();
                    // The rotation carries speed in x, strike time in y, in-flight time in z and
                    // PullKind in w.
                    RpcPlayEffect(ShadowSnakesEffect, hit.Point,
                        new Quaternion(speed, strike, inFlight, PullKind));
                    Plugin.Log.LogInfo($"Striking Shadow Snakes latched onto a surface {toPoint:0.#}m away and are pulling you over.");
                    return;
                }
            }

            if (hitNpc == null && hitPlayer == null && hitProp == null && hitBody == null)
            {
                // Refund adds chargePerCast, at least 1, capped at MaxCharges; with a cap of 3 and
                // 2 charges held, the result is 3.
                SetCurrentCharges(Mathf.Min(MaxCharges,
                    currentCharges + Mathf.Max(1, spellData.chargePerCast)));
                Plugin.Log.LogInfo("Striking Shadow Snakes: nothing to bite under the crosshair, charge returned.");
                return;
            }

            // Strike timing follows the snakes' travel time to the hit point.
            float scale = Mathf.Clamp(casterPawn.transform.lossyScale.y, 0.2f, 3f);
            float strikeAfter = Mathf.Clamp(
                Vector3.Distance(casterPawn.transform.position + Vector3.up * 1.1f * scale, hit.Point) / 34f,
                0.12f, 0.8f);

            // Only unprotected creatures and loose bodies are yanked; players are not.
            float yankTime = Cfg.ShadowSnakesYank.Value
                && ((hitNpc != null && !Combat.IsProtectedNpc(hitNpc)) || hitBody != null)
                ? 0.55f
                : 0f;

            // The last branch is reached only for a body that passed the filter above, so its
            // NetworkIdentity exists.
            uint holder = hitNpc != null ? hitNpc.netId
                : hitPlayer != null ? hitPlayer.netId : hitProp != null ? hitProp.netId
                    : hitBody.GetComponentInParent<NetworkIdentity>().netId;
            // Snake kinds are 1 for a creature, 2 for a player and 3 for a prop or body.
            int kind = hitNpc != null ? 1 : hitPlayer != null ? 2 : 3;
            // Poison applies only to creatures and players, clamped to 0 to 60 seconds.
            float poison = kind < 3 ? Mathf.Clamp(Cfg.ShadowSnakesPoisonSeconds.Value, 0f, 60f) : 0f;

            new GameObject("MOD_ShadowSnakes").AddComponent<OrochimaruSnakeBiteRunner>()
                .Init(caster, casterPawn, hitNpc, hitPlayer, hitProp, hitBody, hit.Point,
                    strikeAfter, yankTime, poison);
            // w packs kind plus ten times the rounded poison. For example, a creature with 5.4 s
            // of poison sends 51, which decodes to kind 1 and 5 s. The runner itself keeps the
            // unrounded 5.4.
            RpcPlayEffect(ShadowSnakesEffect, hit.Point,
                new Quaternion(holder, strikeAfter, yankTime,
                    kind + 10 * Mathf.Round(poison)));
            Plugin.Log.LogInfo("Striking Shadow Snakes on " + (hitNpc != null ? hitNpc.name
                : hitPlayer != null ? "a player" : hitProp != null ? hitProp.name : hitBody.name) + ".");
        }
        catch (Exception e)
        {
            Plugin.Log.LogError("Striking Shadow Snakes failed: " + e);
        }
    }

    // Finds the nearest loose prop along the ray, retrying with a 0.5 radius sphere cast when the
    // thin ray finds none.
    internal static NetworkPhysicsPropDestroy ObjectAlong(Vector3 origin, Vector3 dir, float range,
        Transform casterRoot)
    {
        // First a thin ray, then a 0.5 radius sphere cast, which runs only when the ray finds no
        // usable prop.
        foreach (float radius in new[] { 0f, 0.5f })
        {
            // ~0 selects every layer, and triggers are included.
            RaycastHit[] hits = radius <= 0f
                ? Physics.RaycastAll(origin, dir, range, ~0, QueryTriggerInteraction.Collide)
                : Physics.SphereCastAll(origin, radius, dir, range, ~0, QueryTriggerInteraction.Collide);
            // Results of RaycastAll and SphereCastAll come in no set order, so sorting by distance
            // makes the first match the nearest.
            Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
            foreach (RaycastHit h in hits)
            {
                if (h.collider == null)
                {
                    continue;
                }

                if (casterRoot != null && h.collider.transform.IsChildOf(casterRoot))
                {
                    continue;
                }

                NetworkPhysicsPropDestroy prop = h.collider.GetComponentInParent<NetworkPhysicsPropDestroy>();
                // Destroyed props and props held in an inventory are passed over, and the search
                // moves on to farther hits.
                if (prop != null && !prop.isDestroyed && !prop.IsInInventory())
                {
                    return prop;
                }
            }
        }

        return null;
    }

    protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
        SpellEffectType effectType, Vector3 position, Quaternion rotation)
    {
        if (effectType == ShadowSnakesEffect)
        {
            Pawn pawn = NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null;
            // Rounding recovers the integer that was packed into a float.
            int rot = Mathf.RoundToInt(rotation.w);
            if (rot == PullKind)
            {
                // Only the caster's own client starts the pull. Every client still plays the
                // effect below.
                if (pawn != null && pawn.isLocalPlayer)
                {
                    // Arguments are passed as speed, in-flight time and strike time, which is x,
                    // z, y of the packed rotation.
                    OrochimaruSnakePullDelay.Begin(pawn, position, rotation.x, rotation.z, rotation.y);
                }

                Fx.OrochimaruShadowSnakes(pawn, 0u, position, rotation.y, 0f, 3, 0,
                    spellData != null ? spellData.impactEvent : default);
                return;
            }

            // rot % 10 gives the kind and rot / 10 gives the whole seconds of poison.
            Fx.OrochimaruShadowSnakes(pawn, (uint)Mathf.RoundToInt(rotation.x), position, rotation.y,
                rotation.z, rot % 10, rot / 10, spellData != null ? spellData.impactEvent : default);
            return;
        }

        base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
    }
}

// Server-side: waits for the strike to land, bites and poisons the target, then yanks a creature
// or lobs a loose body toward the caster.
internal class OrochimaruSnakeBiteRunner : MonoBehaviour
{
    /// <summary>
    /// Planned flight time of a lob. UpdateLob also ends the runner 0.6 s after it.
    /// </summary>
    private const float LobTime = 0.75f;

    private string holdKey;

    private NetworkIdentity caster;
    private Pawn casterPawn;
    private NpcBehaviour npc;
    private PawnHurtbox player;
    private NetworkPhysicsPropDestroy prop;
    private Rigidbody body;
    private Vector3 point;
    private float biteAt;
    /// <summary>
    /// 0 means neither a yank nor a lob is started.
    /// </summary>
    private float yankTime;
    private float poison;
    private bool bitten;
    private bool yanking;
    private bool held;
    /// <summary>
    /// Frame on which the yank may begin, set to the frame after the bite.
    /// </summary>
    private int pullFrame;
    /// <summary>
    /// -1 until the first pull frame records the start time.
    /// </summary>
    private float pullStart = -1f;
    private Vector3 start;
    private Vector3 dest;
    private bool lobbing;
    private Vector3 lobSpot;
    private float lobAt;

    /// <summary>
    /// Built once from the instance id, so this runner adds and releases its own hold on a creature
    /// under a key no other runner uses.
    /// </summary>
    private string HoldKey => holdKey ?? (holdKey = "OrochimaruYank" + GetInstanceID());

    public void Init(NetworkIdentity caster, Pawn casterPawn, NpcBehaviour npc, PawnHurtbox player,
        NetworkPhysicsPropDestroy prop, Rigidbody body, Vector3 point, float bite, float yankTime, float poison)
    {
        this.caster = caster;
        this.casterPawn = casterPawn;
        this.npc = npc;
        this.player = player;
        this.prop = prop;
        this.body = body;
        this.point = point;
        // Stored as an absolute time that Update compares against.
        biteAt = Time.time + bite;
        this.yankTime = yankTime;
        this.poison = poison;
    }

    private void Update()
    {
        // If the server stops, the runner removes itself.
        if (!NetworkServer.active)
        {
            Destroy(gameObject);
            return;
        }

        try
        {
            // The bite happens once, on the first frame at or after biteAt. On that frame, if no
            // yank or lob began, the object is destroyed.
            if (!bitten)
            {
                if (Time.time < biteAt)
                {
                    return;
                }

                Bite();
            }

            if (yanking)
            {
                UpdateYank();
            }
            else if (lobbing)
            {
                UpdateLob();
            }
            else
            {
                Destroy(gameObject);
            }
        }
        catch (Exception e)
        {
            Plugin.Log.LogError("Striking Shadow Snakes failed: " + e);
            Destroy(gameObject);
        }
    }

    // Drags the held creature from start to dest along a small arc, placing it directly each frame.
    private void UpdateYank()
    {
        // If the creature object is gone, the runner ends.
        if (npc == null)
        {
            Destroy(gameObject);
            return;
        }

        // The pull starts on the frame after the bite.
        if (Time.frameCount < pullFrame)
        {
            return;
        }

        if (pullStart < 0f)
        {
            pullStart = Time.time;
        }

        if (npc.IsKilled)
        {
            // Killed mid-pull: settle at the destination.
            Move(dest);
            Destroy(gameObject);
            return;
        }

        // The duration is floored at 0.05 to avoid dividing by zero. ease is a smoothstep of u,
        // and the sine adds a hop of up to 0.6. For example, with a 0.55 s yank, 0.275 s in gives
        // u = ease = 0.5: the midpoint of start and dest, raised 0.6.
        float u = Mathf.Clamp01((Time.time - pullStart) / Mathf.Max(0.05f, yankTime));
        float ease = u * u * (3f - 2f * u);
        Move(Vector3.Lerp(start, dest, ease) + Vector3.up * 0.6f * Mathf.Sin(ease * Mathf.PI));
        if (u >= 1f)
        {
            Move(dest);
            Destroy(gameObject);
        }
    }

    private void Move(Vector3 p)
    {
        // Both the transform and a present Rigidbody are set to the spot. A non-kinematic body
        // also has its velocity cleared so physics does not carry it off the spot.
        npc.transform.position = p;
        Rigidbody body = npc.Rigidbody;
        if (body == null)
        {
            return;
        }

        body.position = p;
        if (!body.isKinematic)
        {
            body.linearVelocity = Vector3.zero;
            body.angularVelocity = Vector3.zero;
        }
    }

    // Once the lobbed body nears its landing spot or its flight time is up, damp its sideways
    // speed so it settles there.
    private void UpdateLob()
    {
        // The runner ends if the body is gone or kinematic, or if more than 0.6 s have passed
        // beyond the planned flight.
        if (body == null || body.isKinematic || Time.time > lobAt + LobTime + 0.6f)
        {
            Destroy(gameObject);
            return;
        }

        // Only horizontal distance counts. Damping waits until the body is within 0.9 of the spot
        // or the flight time has run out.
        Vector3 toDest = body.position - lobSpot;
        toDest.y = 0f;
        if (toDest.magnitude > 0.9f && Time.time < lobAt + LobTime)
        {
            return;
        }

        Vector3 v = body.linearVelocity;
        // Horizontal speed drops to 15%, upward speed is removed and spin drops to 30%.
        body.linearVelocity = new Vector3(v.x * 0.15f, Mathf.Min(v.y, 0f), v.z * 0.15f);
        body.angularVelocity *= 0.3f;
        Destroy(gameObject);
    }

    private void Bite()
    {
        bitten = true;
        // If the caster is gone, the hit point itself is used.
        Vector3 pawn = casterPawn != null ? casterPawn.transform.position : point;
        Vector3 away = DomainHelpers.Flat(pawn - point);
        // Negative config values count as 0.
        int damage = Mathf.Max(0, Cfg.ShadowSnakesBiteDamage.Value);
        int poisonDamage = Mathf.Max(0, Cfg.ShadowSnakesPoisonDamage.Value);

        if (npc != null)
        {
            if (npc.IsKilled)
            {
                return;
            }

            // The knock direction is the flattened hit-to-caster vector tilted 0.2 upward, then
            // normalized.
            Combat.HitNpc(npc, damage, (away + Vector3.up * 0.2f).normalized, 2f, caster);
            if (poison > 0f && poisonDamage > 0)
            {
                // Poison ticks every second, with the first tick 1 s after the bite, for the
                // stored poison seconds, through the non-stun OnHit path.
                OrochimaruDotRunner.Begin(npc, null, null, caster, poisonDamage, 1f,
                    false, poison, 1f, "Shadow snake poison");
            }

            // Conditions are checked again after the bite, since the bite itself may have killed
            // the creature.
            if (yankTime > 0f && casterPawn != null && !npc.IsKilled && !Combat.IsProtectedNpc(npc))
            {
                start = npc.transform.position;
                dest = Destination(start, npc.transform);
                // The yank starts only if it moves the creature more than about 0.71 (the square
                // root of 0.5) and NpcHold accepts the hold. The hold lasts 0.5 s past the yank.
                if ((dest - start).sqrMagnitude > 0.5f && NpcHold.Add(npc, HoldKey, yankTime + 0.5f))
                {
                    held = true;
                    yanking = true;
                    pullFrame = Time.frameCount + 1;
                }
            }
        }
        else if (player != null)
        {
            // Friendly fire is read again at bite time, so turning it off during the wait skips
            // the bite.
            if (!Cfg.FriendlyFire.Value)
            {
                return;
            }

            Combat.HitPlayer(player, damage, 2f, (away + Vector3.up * 0.2f).normalized, caster, true);
            if (poison > 0f && poisonDamage > 0)
            {
                OrochimaruDotRunner.Begin(null, player, null, caster, poisonDamage, 1f,
                    false, poison, 1f, "Shadow snake poison");
            }
        }
        else
        {
            int propDamage = Mathf.Max(0, Cfg.ShadowSnakesPropDamage.Value);
            if (prop != null && !prop.isDestroyed && propDamage > 0)
            {
                Combat.DamageProp(prop, propDamage, away * 2f, caster);
                Plugin.Log.LogInfo($"Striking Shadow Snakes bit {prop.name} for {propDamage}" +
                    (prop.isDestroyed ? " and broke it." : "."));
            }

            // A loose body is thrown in an arc toward the landing spot in front of the caster,
            // unless the bite broke its prop.
            if (body != null && yankTime > 0f && casterPawn != null && !body.isKinematic)
            {
                if (prop == null || !prop.isDestroyed)
                {
                    // Ballistic throw: the horizontal velocity covers the gap in LobTime, and
                    // g·T/2 of extra upward speed brings the body back down to the same height
                    // after T. For example, 6 away gives 8/s across plus about 3.68/s up. The 25
                    // cap shortens very long throws.
                    lobSpot = Destination(body.position, body.transform) + Vector3.up * 0.25f;
                    Vector3 v = (lobSpot - body.position) / LobTime;
                    v.y += 0.5f * Physics.gravity.magnitude * LobTime;
                    body.linearVelocity = Vector3.ClampMagnitude(v, 25f);
                    body.angularVelocity = UnityEngine.Random.insideUnitSphere * 2f;
                    lobbing = true;
                    lobAt = Time.time;
                }
            }
        }
    }

    // A floor spot just ahead of the caster; when a wall blocks the way there, the nearest open
    // floor short of it along the same line.
    private Vector3 Destination(Vector3 from, Transform victim)
    {
        // With a scale of 1, the spot lies 1.6 ahead of the caster in the flattened aim direction.
        float scale = Mathf.Clamp(casterPawn.transform.lossyScale.y, 0.2f, 3f);
        PokeAim.Get(casterPawn, out _, out Vector3 fwd);
        Vector3 combed = casterPawn.transform.position + DomainHelpers.Flat(fwd) * 1.6f * scale;
        // If OnFloor reports no floor within 2, the unadjusted point is used.
        if (!Decoys.OnFloor(combed, 2f, out Vector3 floor))
        {
            floor = combed;
        }

        // The check runs at 0.8 height, ignoring the caster's and the victim's own transforms.
        if (!Combat.BlockedByWall(from + Vector3.up * 0.8f, floor + Vector3.up * 0.8f,
            casterPawn.transform, victim))
        {
            return floor;
        }

        Vector3 dir = floor - from;
        dir.y = 0f;
        float dist = dir.magnitude;
        // Under 0.5 of horizontal travel, the victim stays where it is.
        if (dist < 0.5f)
        {
            return from;
        }

        float open = Combat.FreeDistance(from + Vector3.up * 0.8f, dir / dist, dist, 0.3f, casterPawn.transform);
        // The victim stops 0.6 short of the free distance. For example, a free distance of 5
        // places it 4.4 along the line, then snaps it to the floor there. With no floor, it stays
        // put.
        if (!Decoys.OnFloor(from + (dir / dist) * Mathf.Max(0f, open - 0.6f), 2f, out Vector3 snug))
        {
            return from;
        }

        return snug;
    }

    private void OnDestroy()
    {
        // A hold is released only if this runner took it.
        if (held && npc != null)
        {
            NpcHold.Release(npc, HoldKey);
        }
    }
}

// Damage over time on a creature, player or prop, ticking at a fixed interval until it runs out
// or the target is gone.
internal class OrochimaruDotRunner : MonoBehaviour
{
    private NpcBehaviour npc;
    private PawnHurtbox player;
    private NetworkPhysicsPropDestroy prop;
    private NetworkIdentity caster;
    private int damage;
    private float interval;
    private bool stun;
    private float next;
    private float until;
    private string label;
    private int ticks;

    public static void Begin(NpcBehaviour npc, PawnHurtbox player, NetworkPhysicsPropDestroy prop,
        NetworkIdentity caster, int damage, float interval, bool stun, float seconds,
        float firstAfter, string label)
    {
        var d = new GameObject("MOD_Dot").AddComponent<OrochimaruDotRunner>();
        d.npc = npc;
        d.player = player;
        d.prop = prop;
        d.caster = caster;
        d.damage = damage;
        // The interval is at least 0.2 s, and the first tick comes at least 0.05 s after Begin.
        d.interval = Mathf.Max(0.2f, interval);
        d.stun = stun;
        d.next = Time.time + Mathf.Max(0.05f, firstAfter);
        // The 0.05 margin lets a tick scheduled exactly at the end still run. With 5 s, a first
        // tick at 1 and an interval of 1, ticks fall at 1 through 5.
        d.until = Time.time + seconds + 0.05f;
        d.label = label;
    }

    private void Update()
    {
        if (!NetworkServer.active || Time.time >= until)
        {
            Destroy(gameObject);
            return;
        }

        if (Time.time < next)
        {
            return;
        }

        // next advances from the scheduled time rather than from the current time. After a stall,
        // one missed tick runs per frame until the schedule catches up.
        next += interval;
        try
        {
            if (npc != null)
            {
                if (npc.IsKilled)
                {
                    Destroy(gameObject);
                    return;
                }

                // Stun ticks go through Combat.HitNpc; other ticks call npc.OnHit directly.
                if (stun)
                {
                    Combat.HitNpc(npc, damage, Vector3.up, 2f, caster);
                }
                else
                {
                    npc.OnHit(damage, Vector3.up, false, caster);
                }
            }
            else if (player != null)
            {
                Pawn victim = player.GetComponentInParent<Pawn>();
                if (victim == null || victim.IsDead)
                {
                    Destroy(gameObject);
                    return;
                }

                // With friendly fire off, ticks deal nothing, but the runner keeps going until its
                // time ends or the player dies.
                if (Cfg.FriendlyFire.Value)
                {
                    Combat.HitPlayer(player, damage, 0f, Vector3.up, caster, false);
                }
            }
            else if (prop != null)
            {
                if (prop.isDestroyed)
                {
                    Destroy(gameObject);
                    return;
                }

                Combat.DamageProp(prop, damage, Vector3.up * 0.5f, caster);
            }
            else
            {
                Destroy(gameObject);
                return;
            }

            ticks++;
        }
        catch (Exception e)
        {
            // Any failure is logged under the label and ends the runner.
            Plugin.Log.LogWarning($"{label}: {e.Message}");
            Destroy(gameObject);
        }
    }
}
