using Mirror;
using RootMotion.Dynamics;
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;
using YAPYAP.Npc.Fairy;
using YAPYAP.Npc.Ghost;
using YAPYAP.Npc.HealFairy;
using YAPYAP.Npc.Jester;
using YAPYAP.Npc.Shopkeeper;

namespace JujutsuWand;

internal static class Combat
{
    /// <summary>
    /// Shared scratch array for all overlap queries. It only grows, never shrinks, and is not safe
    /// to use from more than one thread or from nested queries.
    /// </summary>
    private static Collider[] Buffer = new Collider[512];

    // the physics query wants one up front; grow on overflow so nothing misses a target
    private static int Sphere(Vector3 center, float radius, QueryTriggerInteraction triggers)
    {
        int n = Physics.OverlapSphereNonAlloc(center, radius, Buffer, ~0, triggers);
        // Unity fills at most Buffer.Length colliders and returns that count, so a full buffer may
        // mean more were dropped; doubling from 512 retries up to 16384 slots, after which a full
        // result is accepted as is.
        while (n >= Buffer.Length && Buffer.Length < 16384)
        {
            // Buffer is shared by every query here, so callers must read Buffer[0..n) before the
            // next Sphere, Capsule or Box call overwrites it; the grown array is kept for later
            // calls.
            Buffer = new Collider[Buffer.Length * 2];
            n = Physics.OverlapSphereNonAlloc(center, radius, Buffer, ~0, triggers);
        }
        return n;
    }

    private static int Capsule(Vector3 a, Vector3 b, float radius)
    {
        int n = Physics.OverlapCapsuleNonAlloc(a, b, radius, Buffer, ~0, QueryTriggerInteraction.Collide);
        while (n >= Buffer.Length && Buffer.Length < 16384)
        {
            Buffer = new Collider[Buffer.Length * 2];
            n = Physics.OverlapCapsuleNonAlloc(a, b, radius, Buffer, ~0, QueryTriggerInteraction.Collide);
        }
        return n;
    }

    private static int Box(Vector3 center, Vector3 halfExtents, Quaternion rotation)
    {
        int n = Physics.OverlapBoxNonAlloc(center, halfExtents, Buffer, rotation, ~0, QueryTriggerInteraction.Collide);
        while (n >= Buffer.Length && Buffer.Length < 16384)
        {
            Buffer = new Collider[Buffer.Length * 2];
            n = Physics.OverlapBoxNonAlloc(center, halfExtents, Buffer, rotation, ~0, QueryTriggerInteraction.Collide);
        }
        return n;
    }

    /// <summary>True for NPCs that must never be attacked: fairies and merchants.</summary>
    public static bool IsFriendlyNpc(NpcBehaviour npc)
    {
        return npc.GetComponent<FairyStateMachine>() != null
            || npc.GetComponent<HealFairyStateMachine>() != null
            || npc.GetComponent<ShopkeeperStateMachine>() != null
            || npc.GetComponent<YAPYAP.Npc.CatacombMerchant.CatacombMerchantStateMachine>() != null;
    }

    /// <summary>True if a player is driving this body right now (a component on it, or a
    /// parent above it, is an <see cref="IPlayerControllableNpc"/> under player control).</summary>
    public static bool IsPlayerControlled(NpcBehaviour npc)
    {
        if (npc == null) return false;
        try
        {
            foreach (var mb in npc.GetComponentsInChildren<MonoBehaviour>(true))
                if (mb is IPlayerControllableNpc p && p.IsPlayerControlled) return true;
            // The search starts at the parent because the loop above already covered this object
            // and its children.
            var host = npc.transform.parent != null ? npc.transform.parent.GetComponentInParent<IPlayerControllableNpc>() : null;
            if (host != null && host.IsPlayerControlled) return true;
        }
        catch (System.Exception) { }
        return false;
    }

    /// <summary>NPCs to treat with care: jesters, ghosts, or someone's puppet.</summary>
    public static bool IsProtectedNpc(NpcBehaviour npc)
    {
        // A null NPC counts as protected, so callers treat a missing NPC as off limits.
        return npc == null
            || npc.GetComponent<JesterStateMachine>() != null
            || npc.GetComponent<GhostStateMachine>() != null
            || IsPlayerControlled(npc);
    }

    public static NpcBehaviour NearestEnemy(Vector3 center, float radius, bool needSight = false, Transform casterRoot = null)
    {
        NpcBehaviour best = null;
        float bestDist = float.MaxValue;
        foreach (var npc in FindEnemies(center, radius))
        {
            float d = (npc.CenterPosition - center).sqrMagnitude;
            // Distances are squared; the sight check runs only for a candidate already nearer than
            // the best, saving raycasts.
            if (d >= bestDist) continue;
            if (needSight && BlockedByWall(center, npc.CenterPosition, casterRoot, npc.transform)) continue;
            bestDist = d;
            best = npc;
        }
        return best;
    }

    public static List<NpcBehaviour> FindEnemies(Vector3 center, float radius)
    {
        var list = new List<NpcBehaviour>();
        float r2 = radius * radius;
        foreach (var npc in Object.FindObjectsByType<NpcBehaviour>(FindObjectsSortMode.None))
        {
            if (npc == null || !npc.gameObject.activeInHierarchy) continue;
            if (npc.IsKilled || IsFriendlyNpc(npc)) continue;
            if ((npc.CenterPosition - center).sqrMagnitude > r2) continue;
            // NPCs sealed away by ItachiSealRunner are left out even when alive and in range.
            if (ItachiSealRunner.IsSealedAway(npc)) continue;
            list.Add(npc);
        }
        return list;
    }

    public static void HitNpc(NpcBehaviour npc, int damage, Vector3 dir, float force, NetworkIdentity source)
    {
        if (npc == null || npc.IsKilled) return;
        npc.AddForce(dir * force);
        npc.OnHit(damage, dir, true, source);
        npc.CollisionHitThisFrame = true;
    }

    public struct TargetHit
    {
        public Vector3 Point;
        public NpcBehaviour Npc;
        public PawnHurtbox Player;
        public Collider Obstacle;
        public bool Found => Npc != null || Player != null;
    }

    private static bool Skip(Collider col, Transform casterRoot, NetworkIdentity ignore)
    {
        if (col == null) return true;
        if (casterRoot != null && col.transform.IsChildOf(casterRoot)) return true;
        if (ignore != null)
        {
            var id = col.GetComponentInParent<NetworkIdentity>();
            if (id != null && id == ignore) return true;
        }
        return false;
    }

    // ---------------------------------------------------------------
    // ranged strikes
    //
    // Aimed spells want one shot along the ray: hit whatever the ray reaches first,
    // or settle for the nearest thing within reach of the ray.

    private static bool TryTarget(Collider col, NetworkIdentity caster, ref TargetHit result)
    {
        var hurt = col.GetComponent<PawnHurtbox>();
        if (hurt == null)
        {
            var pawn = col.GetComponentInParent<Pawn>();
            if (pawn != null) hurt = pawn.Hurtbox;
        }
        if (hurt != null)
        {
            // the player who cast it is not a valid target, a dead player is not either
            if (hurt.netIdentity == caster) return false;
            var hp = hurt.GetComponentInParent<Pawn>();
            if (hp != null && hp.IsDead) return false;
            result.Player = hurt;
            return true;
        }

        var npc = col.GetComponentInParent<NpcBehaviour>();
        if (npc != null && !npc.IsKilled && !IsFriendlyNpc(npc))
        {
            result.Npc = npc;
            return true;
        }
        return false;
    }

    /// <summary>Fire straight down the ray. The first victim is hit; any solid wall or floor
    /// stops the shot there. A sphere cast up to that point then rescues an aim that sat
    /// a hair off the body.</summary>
    public static TargetHit CastForTarget(NetworkIdentity caster, NetworkIdentity ignore,
        Vector3 origin, Vector3 dir, float range, float assistRadius = 0.6f)
    {
        var closest = new TargetHit { Point = origin + dir * range };
        Transform casterRoot = caster != null ? caster.transform : null;
        float wallDist = range;

        var hits = Physics.RaycastAll(origin, dir, range, ~0, QueryTriggerInteraction.Collide);
        // RaycastAll returns hits in no guaranteed order, so they are sorted nearest first before
        // looking for the first victim or wall.
        System.Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
        foreach (var h in hits)
        {
            if (Skip(h.collider, casterRoot, ignore)) continue;
            if (TryTarget(h.collider, caster, ref closest)) { closest.Point = h.point; return closest; }
            // geometry stops the shot, but only solid geometry: triggers are passed through
            if (!h.collider.isTrigger) { wallDist = h.distance; closest.Point = h.point; closest.Obstacle = h.collider; break; }
        }

        if (assistRadius > 0f)
        {
            // The assist sweep runs only when the ray found no victim, since a ray victim returns
            // early. It sweeps only up to the wall, so it cannot grab a target behind geometry.
            var near = Physics.SphereCastAll(origin, assistRadius, dir, wallDist, ~0, QueryTriggerInteraction.Collide);
            System.Array.Sort(near, (a, b) => a.distance.CompareTo(b.distance));
            foreach (var h in near)
            {
                if (Skip(h.collider, casterRoot, ignore)) continue;
                if (TryTarget(h.collider, caster, ref closest))
                {
                    // A sphere cast that starts already overlapping a collider reports a zero
                    // point, so the collider's bounds centre stands in as the hit point.
                    closest.Point = h.point != Vector3.zero ? h.point : h.collider.bounds.center;
                    return closest;
                }
            }
        }
        return closest;
    }

    /// <summary>Like <see cref="CastForTarget"/> but only NPCs count: player parts are passed
    /// through, the first live hostile NPC is hit, and solid geometry stops the shot.
    /// Trigger volumes never stop it.</summary>
    public static TargetHit CastForMonster(NetworkIdentity caster, NetworkIdentity ignore,
        Vector3 origin, Vector3 dir, float range, float assistRadius)
    {
        var closest = new TargetHit { Point = origin + dir * range };
        Transform casterRoot = caster != null ? caster.transform : null;
        float wallDist = range;

        var hits = Physics.RaycastAll(origin, dir, range, ~0, QueryTriggerInteraction.Collide);
        System.Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
        foreach (var h in hits)
        {
            if (Skip(h.collider, casterRoot, ignore)) continue;
            // Player colliders are skipped before the wall test, so a player body between caster
            // and NPC neither takes the hit nor blocks it.
            if (IsPlayerPart(h.collider)) continue;
            var npc = h.collider.GetComponentInParent<NpcBehaviour>();
            if (npc != null && !npc.IsKilled && !IsFriendlyNpc(npc))
            { closest.Npc = npc; closest.Point = h.point; return closest; }
            if (!h.collider.isTrigger) { wallDist = h.distance; closest.Point = h.point; closest.Obstacle = h.collider; break; }
        }

        if (assistRadius > 0f)
        {
            var near = Physics.SphereCastAll(origin, assistRadius, dir, wallDist, ~0, QueryTriggerInteraction.Collide);
            System.Array.Sort(near, (a, b) => a.distance.CompareTo(b.distance));
            foreach (var h in near)
            {
                if (Skip(h.collider, casterRoot, ignore)) continue;
                if (IsPlayerPart(h.collider)) continue;
                var npc = h.collider.GetComponentInParent<NpcBehaviour>();
                if (npc == null || npc.IsKilled || IsFriendlyNpc(npc)) continue;
                closest.Npc = npc;
                // A wall hit from the ray pass may have set Obstacle; clearing it keeps a rescued
                // NPC hit from also reading as a wall hit.
                closest.Obstacle = null;
                closest.Point = h.point != Vector3.zero ? h.point : h.collider.bounds.center;
                return closest;
            }
        }
        return closest;
    }

    /// <summary>A <see cref="PawnHurtbox"/> collider, any collider under a <see cref="Pawn"/>,
    /// or a killed player's ragdoll piece.</summary>
    public static bool IsPlayerPart(Collider c)
    {
        if (c == null) return false;
        if (c.GetComponent<PawnHurtbox>() != null
            || c.GetComponentInParent<Pawn>() != null)
            return true;
        return IsPlayerRagdoll(c);
    }

    public static void KillPlayer(PawnHurtbox hurtbox, NetworkIdentity caster, Vector3 dir)
    {
        if (hurtbox == null) return;
        // A very large damage value with the flag that differs from HitPlayer is used so a single
        // call kills whatever health remains; 0 stands for no caster.
        hurtbox.OnHit(100000, 8f, dir, null, true, false, false, caster != null ? caster.netId : 0u);
    }

    /// <summary>Damage/launch sweep for a radial slash; returns how many things were struck.</summary>
    public static int SlashArea(NetworkIdentity caster, Vector3 center, Vector3 dir, float radius)
    {
        return SlashArea(caster, center, dir, radius,
            Cfg.SliceEnemyDamage.Value, Cfg.SlicePlayerDamage.Value,
            Cfg.SlicePropDamage.Value, Cfg.SliceForce.Value);
    }

    // overlaps report every collider, so one object can surface several times in a single
    // sweep — a person's body under all their hurtboxes, or one prop's collider hierarchy.
    // Each victim gets at most one hit, and each rigidbody at most one kick.
    public static int SlashArea(NetworkIdentity caster, Vector3 center, Vector3 dir, float radius,
        int npcDamage, int playerDamage, int propDamage, float force, bool allowValuables = true)
    {
        int struck = 0;
        var seen = new HashSet<uint>();              // players: one netId, one strike
        var seenN = new HashSet<NpcBehaviour>();
        var seenP = new HashSet<NetworkPhysicsPropDestroy>();
        var seenB = new HashSet<Rigidbody>();
        Transform casterRoot = caster != null ? caster.transform : null;
        // A radius below 0.1 is raised to 0.1, so zero or negative radii still query a small
        // sphere.
        int count = Sphere(center, Mathf.Max(0.1f, radius), QueryTriggerInteraction.Collide);
        for (int i = 0; i < count; i++)
        {
            var col = Buffer[i];
            if (col == null) continue;
            if (casterRoot != null && col.transform.IsChildOf(casterRoot)) continue;
            if (IsPlayerRagdoll(col)) continue;      // dead bodies are not targets
            var hurtbox = col.GetComponent<PawnHurtbox>();
            if (hurtbox != null)
            {
                if (hurtbox.netIdentity == caster) continue;
                if (!Cfg.FriendlyFire.Value || playerDamage <= 0) continue;
                // A player has many hurtboxes; the netId set limits each player to one hit per
                // sweep.
                if (!seen.Add(hurtbox.netId)) continue;
                HitPlayer(hurtbox, playerDamage, force, dir, caster, true);
                struck++;
                continue;
            }
            // Hurtbox colliders are handled above; any other collider under a Pawn is skipped here
            // so it never reaches the NPC, prop or rigidbody branches.
            if (col.GetComponentInParent<Pawn>() != null)
            {
                continue;            // a player colliding away from their hurtbox: never a target
            }

            var npc = col.GetComponentInParent<NpcBehaviour>();
            if (npc != null)
            {
                if (npc.IsKilled || IsFriendlyNpc(npc)) continue;
                if (!seenN.Add(npc)) continue;
                // NPCs get twice the knockback force of players and props in this sweep; Strike
                // uses the same doubling.
                HitNpc(npc, npcDamage, dir, force * 2f, caster);
                struck++;
                continue;
            }

            var prop = col.GetComponentInParent<NetworkPhysicsPropDestroy>();
            // A prop whose collider surfaces again is not damaged twice, but control still falls
            // through to the rigidbody kick below, which has its own dedup.
            // Valuables are left whole when the caller does not allow them.
            if (prop != null && (allowValuables || prop.GetComponent<ValuableObject>() == null) && seenP.Add(prop))
            {
                DamageProp(prop, propDamage, dir * force, caster);
                struck++;
            }

            var body = col.attachedRigidbody;
            if (body != null && !body.isKinematic)
            {
                // a body can carry many colliders — kick it once, not once per collider
                if (!seenB.Add(body)) continue;
                // The force is clamped against the body's mass by the game, so light debris is not
                // launched absurdly far; the impulse is applied once per body.
                body.AddForce(dir * GameManager.GetMassClampedForce(force, body.mass), ForceMode.Impulse);
            }
        }
        return struck;
    }

    /// <summary>Spell-hit on a player via the same network hit the game uses.</summary>
    public static void HitPlayer(PawnHurtbox hurtbox, int damage, float force, Vector3 dir, NetworkIdentity caster, bool hitInvulnerability = false)
    {
        // Zero or negative damage does nothing at all, not even knockback.
        if (hurtbox == null || damage <= 0) return;
        float f = force;
        var body = hurtbox.GetComponent<Rigidbody>();
        if (body != null)
        {
            // Ragdoll-layer hurtboxes take the game's mass-corrected multiplier before the mass
            // clamp, matching how the game scales force on those bodies.
            if (body.gameObject.layer == TagLayerManager.RagdollLayer)
                f *= Pawn.MassCorrectedForce;
            f = GameManager.GetMassClampedForce(f, body.mass);
        }
        hurtbox.OnHit(damage, f, dir, null, false, hitInvulnerability, false,
            caster != null ? caster.netId : 0u);
    }

    /// <summary>
    /// A missing setting entry counts as allowing valuables to break.
    /// </summary>
    public static bool BreakValuables => Cfg.SpellsBreakValuables == null || Cfg.SpellsBreakValuables.Value;

    public static void DamageProp(NetworkPhysicsPropDestroy prop, int damage, Vector3 push, NetworkIdentity caster)
    {
        if (prop == null || damage <= 0) return;
        bool valuable = prop.TryGetComponent<ValuableObject>(out var vo);
        // valuables are spared when the setting says so; otherwise the caster is credited
        // as the valuable's recent interactor if nobody is yet
        if (valuable && !BreakValuables) return;
        // Credit is given only when no interactor is recorded yet, so an earlier interactor is
        // never overwritten; 0 means none.
        if (caster != null && valuable && vo.RecentInteractorNetId == 0u)
            vo.SetRecentInteractor(caster.netId);
        prop.ApplyDamage(damage, push, caster);
    }

    /// <summary>Whether the prop can take damage: not invincible, destroyed or held, able to
    /// break, and a puppet prop only while placed down.</summary>
    public static bool IsBreakable(NetworkPhysicsPropDestroy prop, bool allowValuables)
    {
        if (prop == null || prop.invincible || prop.isDestroyed) return false;
        if (!prop.hasHealth && !prop.destroyOnDamageHit) return false;
        if (prop.IsInInventory()) return false;
        var puppet = prop.GetComponent<NetworkPuppetProp>();
        // A puppet prop in any state other than placed down, such as carried, cannot be broken.
        if (puppet != null && puppet.CurrentState.state != PropState.Placed_Down) return false;
        return allowValuables || prop.GetComponent<ValuableObject>() == null;
    }

    public static NetworkPhysicsPropDestroy NearestBreakable(Vector3 center, float radius, bool allowValuables)
    {
        // Triggers are ignored here, so only solid colliders can nominate a prop.
        int count = Sphere(center, Mathf.Max(0.1f, radius), QueryTriggerInteraction.Ignore);
        NetworkPhysicsPropDestroy best = null;
        float bestDist = float.MaxValue;
        for (int i = 0; i < count; i++)
        {
            var col = Buffer[i];
            if (col == null) continue;
            if (col.GetComponentInParent<Pawn>() != null) continue;     // never a player
            var prop = col.GetComponentInParent<NetworkPhysicsPropDestroy>();
            // Skipping the current best avoids re-measuring the same prop when several of its
            // colliders overlap; other repeats are simply measured again and lose the tie.
            if (prop == null || prop == best) continue;
            if (!IsBreakable(prop, allowValuables)) continue;
            float d = (prop.transform.position - center).sqrMagnitude;
            if (d < bestDist) { bestDist = d; best = prop; }
        }
        return best;
    }

    public static int SmashObjects(NetworkIdentity caster, Vector3 center, float radius, int propDamage, float force)
    {
        return SmashObjects(caster, center, radius, propDamage, force, BreakValuables);
    }

    public static int SmashObjects(NetworkIdentity caster, Vector3 center, float radius, int propDamage, float force, bool allowValuables)
    {
        // overlaps report every collider, so one object can come back several times in a
        // single sweep; Gather dedups per victim.
        int struck = 0;
        // Valuables are gathered only when both the caller and the global setting allow them.
        foreach (var v in GatherSphere(caster, center, radius, allowValuables && BreakValuables))
        {
            // NPC and player victims are left out, so this smash only touches objects even though
            // Gather returns everyone.
            if (v.Prop == null && v.Body == null) continue;      // only props and loose bodies are smashed
            var dir = v.Point - center;
            dir.y = 0f;
            // A victim at or directly above the centre has no horizontal direction; forward is
            // used instead of normalising a near-zero vector.
            if (dir.sqrMagnitude < 0.01f) dir = Vector3.forward;
            // Adding 0.3 up before renormalising tilts the push upward; for a flat direction
            // (1,0,0) that gives about (0.96, 0.29, 0).
            if (Strike(v, caster, (dir.normalized + Vector3.up * 0.3f).normalized, 0, 0, propDamage, force))
                struck++;
        }
        return struck;
    }

    // ---------------------------------------------------------------
    // area helpers

    /// <summary>Explosive knockback for a blast: props are damaged and pushed, players are
    /// launched (friendly-fire rules apply), and hostile NPCs are hit.
    /// Returns how many things were struck.</summary>
    // overlaps report each collider they touch and one body can surface several times —
    // each victim gets one hit, and each rigidbody one kick.
    public static int BlastArea(NetworkIdentity caster, Vector3 center, float radius, int npcDamage, int playerDamage, int propDamage, float force, float lift)
    {
        int struck = 0;
        var seen = new HashSet<uint>();
        var seenN = new HashSet<NpcBehaviour>();
        var seenP = new HashSet<NetworkPhysicsPropDestroy>();
        var seenB = new HashSet<Rigidbody>();
        Transform casterRoot = caster != null ? caster.transform : null;
        int count = Sphere(center, Mathf.Max(0.1f, radius), QueryTriggerInteraction.Collide);
        for (int i = 0; i < count; i++)
        {
            var col = Buffer[i];
            if (col == null) continue;
            if (casterRoot != null && col.transform.IsChildOf(casterRoot)) continue;
            if (IsPlayerRagdoll(col)) continue;      // dead bodies don't fly
            // Direction comes from each collider's own bounds centre, so different limbs of one
            // body can get different directions, but only the first collider seen per victim is
            // used.
            Vector3 dir = col.bounds.center - center;
            dir.y = 0f;
            if (dir.sqrMagnitude < 0.01f) dir = Vector3.forward;
            // lift is the upward share before normalising; with lift 1 a flat direction becomes a
            // 45-degree launch.
            Vector3 dd = (dir.normalized + Vector3.up * lift).normalized;

            var hurtbox = col.GetComponent<PawnHurtbox>();
            if (hurtbox != null)
            {
                if (hurtbox.netIdentity == caster) continue;
                if (!Cfg.FriendlyFire.Value || playerDamage <= 0) continue;
                if (!seen.Add(hurtbox.netId)) continue;
                HitPlayer(hurtbox, playerDamage, force, dd, caster, true);
                struck++;
                continue;
            }
            if (col.GetComponentInParent<Pawn>() != null)
            {
                continue;
            }

            var npc = col.GetComponentInParent<NpcBehaviour>();
            if (npc != null)
            {
                if (npc.IsKilled || IsFriendlyNpc(npc)) continue;
                if (!seenN.Add(npc)) continue;
                Combat.HitNpc(npc, npcDamage, dd, force, caster);
                struck++;
                continue;
            }

            var prop = col.GetComponentInParent<NetworkPhysicsPropDestroy>();
            if (prop != null && seenP.Add(prop))
            {
                // Props and loose bodies get half the blast force that NPCs and players get.
                DamageProp(prop, propDamage, dd * force * 0.5f, caster);
                struck++;
            }

            var body = col.attachedRigidbody;
            if (body != null && !body.isKinematic)
            {
                if (!seenB.Add(body)) continue;
                body.AddForce(dd * GameManager.GetMassClampedForce(force * 0.5f, body.mass), ForceMode.Impulse);
            }
        }
        return struck;
    }

    /// <summary>One damage tick of a hold beam.</summary>
    public static Combat.TargetHit BeamTick(NetworkIdentity caster, NetworkIdentity wand, Vector3 origin, Vector3 dir, float range, int npcDamage, int playerDamage, int propDamage, float force, bool stun)
    {
        // The wand is passed as the ignore identity so the beam never stops on the wand's own
        // colliders; 0.3 is the assist radius.
        var hit = Combat.CastForTarget(caster, wand, origin, dir, range, 0.3f);
        if (hit.Npc != null)
        {
            hit.Npc.AddForce(dir * force);
            hit.Npc.OnHit(npcDamage, dir, stun, caster);
            hit.Npc.CollisionHitThisFrame = true;
        }
        else if (hit.Player != null)
        {
            // The beam passes zero knockback and no hit-invulnerability, so repeated ticks keep
            // landing without pushing the player away.
            if (Cfg.FriendlyFire.Value) HitPlayer(hit.Player, playerDamage, 0f, dir, caster, false);
        }
        else if (hit.Obstacle != null)
        {
            // Any solid obstacle is handed over; DamageProp returns at once when the obstacle has
            // no NetworkPhysicsPropDestroy.
            DamageProp(hit.Obstacle.GetComponentInParent<NetworkPhysicsPropDestroy>(), propDamage, dir * force, caster);
        }
        return hit;
    }

    /// <summary>One thing a sweep can strike. Key is the first of Npc, Player, Prop and Body
    /// that is set.</summary>
    public class Victim
    {
        public NpcBehaviour Npc;
        public PawnHurtbox Player;
        public NetworkPhysicsPropDestroy Prop;
        public Rigidbody Body;
        public Vector3 Point;
        public Transform Root;
        /// <summary>
        /// The victim key matches the object added to Gather's seen set (for a player, the
        /// network identity its hurtboxes share), so two records for one object never coexist.
        /// </summary>
        public Object Key => Npc != null ? Npc : Player != null ? (Object)Player.netIdentity : Prop != null ? (Object)Prop : Body;
    }

    /// <summary>Sphere sweep: every NPC, player, prop and rigidbody touching the sphere,
    /// one per object.</summary>
    public static List<Victim> GatherSphere(NetworkIdentity caster, Vector3 center, float radius, bool includeValuables = false)
    {
        int count = Sphere(center, Mathf.Max(0.1f, radius), QueryTriggerInteraction.Collide);
        return Gather(caster, count, includeValuables);
    }

    public static List<Victim> GatherCapsule(NetworkIdentity caster, Vector3 a, Vector3 b, float radius, bool includeValuables = false)
    {
        int count = Capsule(a, b, Mathf.Max(0.1f, radius));
        return Gather(caster, count, includeValuables);
    }

    public static List<Victim> GatherBox(NetworkIdentity caster, Vector3 center, Vector3 halfExtents, Quaternion rotation, bool includeValuables = false)
    {
        int count = Box(center, halfExtents, rotation);
        return Gather(caster, count, includeValuables);
    }

    private static List<Victim> Gather(NetworkIdentity caster, int count, bool includeValuables)
    {
        var out_ = new List<Victim>();
        var seen = new HashSet<Object>();
        Transform casterRoot = caster != null ? caster.transform : null;
        for (int i = 0; i < count; i++)
        {
            var col = Buffer[i];
            if (col == null) continue;
            if (casterRoot != null && col.transform.IsChildOf(casterRoot)) continue;
            // Ragdoll pieces are checked before hurtboxes, so a dead player's body parts never
            // become victims.
            if (IsPlayerRagdoll(col)) continue;
            var hurtbox = col.GetComponent<PawnHurtbox>();
            if (hurtbox != null)
            {
                var identity = hurtbox.netIdentity;
                if (identity == caster) continue;
                var pawn = hurtbox.GetComponentInParent<Pawn>();
                if (pawn != null && pawn.IsDead) continue;
                // A player has many hurtboxes; they share one identity, so each player is one victim.
                if (seen.Add(identity))
                    out_.Add(new Victim { Player = hurtbox, Point = col.bounds.center, Root = pawn != null ? pawn.transform : hurtbox.transform });
                continue;
            }
            if (col.GetComponentInParent<Pawn>() != null)
            {
                continue;
            }
            var npc = col.GetComponentInParent<NpcBehaviour>();
            if (npc != null)
            {
                // Killed or friendly NPCs still take the continue, so their colliders never fall
                // through to be treated as props or loose bodies.
                if (!npc.IsKilled && !IsFriendlyNpc(npc) && seen.Add(npc))
                    out_.Add(new Victim { Npc = npc, Point = npc.CenterPosition, Root = npc.transform });
                continue;
            }
            var prop = col.GetComponentInParent<NetworkPhysicsPropDestroy>();
            if (prop != null)
            {
                if (prop.IsInInventory()) continue;
                if (!includeValuables && prop.GetComponent<ValuableObject>() != null) continue;
                if (seen.Add(prop))
                    out_.Add(new Victim { Prop = prop, Point = col.bounds.center, Root = prop.transform });
                continue;
            }
            var body = col.attachedRigidbody;
            if (body != null && !body.isKinematic)
            {
                // Loose bodies under a valuable follow the same valuables rule as props, even when
                // they carry no prop component.
                if (!includeValuables && body.GetComponentInParent<ValuableObject>() != null) continue;
                if (seen.Add(body))
                    out_.Add(new Victim { Body = body, Point = body.worldCenterOfMass, Root = body.transform });
            }
        }
        return out_;
    }

    /// <summary>A killed player leaves ragdoll pieces on the Ragdoll layer — they are gone
    /// as far as every ability here is concerned.</summary>
    public static bool IsPlayerRagdoll(Collider c)
    {
        // The layer test comes first as a cheap filter before walking to the root; any exception
        // during the lookup counts as not a ragdoll.
        if (c == null || c.gameObject.layer != TagLayerManager.RagdollLayer) return false;
        try
        {
            // The ragdoll belongs to a player only when the PuppetMaster at the hierarchy root
            // drives a target under a Pawn, so NPC ragdolls on the same layer are not matched.
            var pm = c.transform.root.GetComponent<PuppetMaster>();
            return pm != null && pm.targetRoot != null && pm.targetRoot.GetComponentInParent<Pawn>() != null;
        }
        catch (System.Exception) { return false; }
    }

    /// <summary>Strike whatever a victim record stands for in direction 'dir'.
    /// Returns true if something was actually struck.</summary>
    public static bool Strike(Victim v, NetworkIdentity caster, Vector3 dir,
        int npcDamage, int playerDamage, int propDamage, float force)
    {
        if (v == null) return false;
        // A near-zero direction would normalise to zero, so straight up is used instead.
        if (dir.sqrMagnitude < 0.0001f) dir = Vector3.up;
        dir.Normalize();
        if (v.Npc != null)
        {
            if (v.Npc.IsKilled) return false;
            HitNpc(v.Npc, npcDamage, dir, force * 2f, caster);
            return true;
        }
        if (v.Player != null)
        {
            if (!Cfg.FriendlyFire.Value || playerDamage <= 0) return false;
            HitPlayer(v.Player, playerDamage, force, dir, caster, true);
            return true;
        }
        if (v.Prop != null)
        {
            // Props destroyed after the sweep gathered them are not counted.
            if (v.Prop.isDestroyed) return false;
            DamageProp(v.Prop, propDamage, dir * force, caster);
            return true;
        }
        if (v.Body != null && !v.Body.isKinematic)
        {
            v.Body.AddForce(dir * GameManager.GetMassClampedForce(force, v.Body.mass), ForceMode.Impulse);
            return true;
        }
        return false;
    }

    // ---------------------------------------------------------------

    /// <summary>Close-range smash around a point: NPCs are hit, props are damaged, players
    /// launched. Returns how many things were struck.</summary>
    public static int SmashArea(NetworkIdentity caster, Vector3 point, float radius,
        int npcDamage, int playerDamage, int propDamage, float force, float lift)
    {
        int struck = 0;
        // The sphere is centred 0.8 above the point, about body height, but directions are still
        // measured from the point itself.
        foreach (var v in GatherSphere(caster, point + Vector3.up * 0.8f, radius, BreakValuables))
        {
            Vector3 d = v.Point - point;
            d.y = 0f;
            if (d.sqrMagnitude < 0.01f) d = Vector3.forward;
            Vector3 dd = (d.normalized + Vector3.up * lift).normalized;
            if (Strike(v, caster, dd, npcDamage, playerDamage, propDamage, force))
                struck++;
        }
        return struck;
    }

    /// <summary>True when solid geometry sits between the two points.</summary>
    public static bool BlockedByWall(Vector3 from, Vector3 to, Transform casterRoot = null, Transform victimRoot = null)
    {
        Vector3 d = to - from;
        float len = d.magnitude;
        // Points closer than 0.05 are never blocked, which also avoids dividing by a near-zero
        // length.
        if (len < 0.05f) return false;
        var hits = Physics.RaycastAll(from, d / len, len, ~0, QueryTriggerInteraction.Ignore);
        foreach (var h in hits)
        {
            // Players, NPCs, props, loose bodies and the caster never block sight; only static or
            // kinematic geometry does.
            if (IsPassable(h.collider, casterRoot)) continue;
            if (victimRoot != null && h.collider.transform.IsChildOf(victimRoot)) continue;
            return true;
        }
        return false;
    }

    /// <summary>True when a locked door stands on the straight line between the two points.</summary>
    public static bool LockedDoorBetween(Vector3 from, Vector3 to)
    {
        Vector3 d = to - from;
        float len = d.magnitude;
        if (len < 0.05f) return false;
        foreach (var h in Physics.RaycastAll(from, d / len, len, ~0, QueryTriggerInteraction.Collide))
        {
            var door = h.collider != null ? h.collider.GetComponentInParent<LockableDoor>() : null;
            if (door != null && door.IsLocked) return true;
        }
        return false;
    }

    /// <summary>Distance a body of 'radius' can travel from 'from' along 'dir' through free
    /// space, up to 'range'.</summary>
    public static float FreeDistance(Vector3 from, Vector3 dir, float range, float radius, Transform casterRoot = null)
    {
        var hits = Physics.SphereCastAll(from, Mathf.Max(0.05f, radius), dir, range, ~0, QueryTriggerInteraction.Ignore);
        float free = range;
        foreach (var h in hits)
        {
            // A zero distance means the sphere began inside that collider; it is ignored so a body
            // touching a wall at start can still move away from it.
            if (h.distance <= 0f) continue;                 // already overlapping the start
            if (IsPassable(h.collider, casterRoot)) continue;
            if (h.distance < free) free = h.distance;
        }
        return free;
    }

    /// <summary>Where a surface below 'from' should catch a flying body: the first hit
    /// under it that is not some player, NPC, prop or loose object.</summary>
    public static Vector3 FloorBelow(Vector3 from, Transform casterRoot = null, float reach = 3f)
    {
        // The ray starts 0.5 above 'from' and reaches 0.5 further, so a floor level with or just
        // above the feet is still found.
        var hits = Physics.RaycastAll(from + Vector3.up * 0.5f, Vector3.down, reach + 0.5f, ~0, QueryTriggerInteraction.Ignore);
        System.Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
        foreach (var h in hits)
        {
            if (IsPassable(h.collider, casterRoot)) continue;
            return h.point;
        }
        // With no floor in reach, 'from' itself is returned, so callers cannot tell a miss from a
        // floor exactly at 'from'.
        return from;
    }

    /// <summary>Straight up from a feet position: the nearest solid collider above it within
    /// 'reach'; reach when the air is clear.</summary>
    public static float HeadroomAbove(Vector3 from, Transform casterRoot = null, float reach = 12f)
    {
        var hits = Physics.RaycastAll(from, Vector3.up, reach, ~0, QueryTriggerInteraction.Ignore);
        float free = reach;
        foreach (var h in hits)
        {
            if (IsPassable(h.collider, casterRoot)) continue;
            if (h.distance < free) free = h.distance;
        }
        return free;
    }

    public static bool IsPassable(Collider col, Transform casterRoot = null)
    {
        if (col == null) return true;
        if (casterRoot != null && col.transform.IsChildOf(casterRoot)) return true;
        // Anything belonging to a player or NPC counts as passable, so movement and sight checks
        // look through creatures.
        if (col.GetComponentInParent<Pawn>() != null || col.GetComponentInParent<NpcBehaviour>() != null)
            return true;
        if (col.GetComponentInParent<NetworkPhysicsPropDestroy>() != null) return true;
        var rb = col.attachedRigidbody;
        // A kinematic rigidbody counts as solid, like static geometry.
        return rb != null && !rb.isKinematic;
    }

    /// <summary>First non-moving collider under 'from' within 'reach' — the ground a fresh
    /// NPC should be dropped onto.</summary>
    public static Vector3 GroundBelow(Vector3 from, Transform ignoreRoot = null, float reach = 3f)
    {
        var hits = Physics.RaycastAll(from + Vector3.up * 0.5f, Vector3.down, reach + 0.5f, ~0, QueryTriggerInteraction.Ignore);
        System.Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
        foreach (var h in hits)
        {
            if (h.collider == null) continue;
            if (ignoreRoot != null && h.collider.transform.IsChildOf(ignoreRoot)) continue;
            // Unlike FloorBelow, players, NPCs and props on kinematic or static colliders count as
            // ground here; only moving rigidbodies are skipped.
            if (h.collider.attachedRigidbody != null && !h.collider.attachedRigidbody.isKinematic) continue;
            return h.point;
        }
        return from;
    }
}
