namespace JujutsuWand;

using Mirror;
using UnityEngine;
using YAPYAP;

// ---- helpers shared by the kit's spells ----------------------------------------------------------

internal static class OnePieceKit
{
    private static int nextId = 1;

    // ---- ids ---------------------------------------------------------------------------------------

    /// <summary>A new id, wrapping back to 1 after 100000.</summary>
    public static int NewId()
    {
        int id = nextId;
        nextId++;
        // Ids run from 1 to 100000 and then repeat; 0 is never handed out.
        if (nextId > 100000)
        {
            nextId = 1;
        }
        return id;
    }

    public static NetworkIdentity Identity(uint id)
    {
        // 0 is treated as no identity.
        if (id == 0)
        {
            return null;
        }
        // The server table is checked first, then the client table.
        if (NetworkServer.active && NetworkServer.spawned.TryGetValue(id, out NetworkIdentity spawned))
        {
            return spawned;
        }
        if (NetworkClient.spawned.TryGetValue(id, out NetworkIdentity client))
        {
            return client;
        }
        return null;
    }

    public static NpcBehaviour NpcById(uint id)
    {
        NetworkIdentity ni = Identity(id);
        return ni != null ? ni.GetComponent<NpcBehaviour>() : null;
    }

    /// <summary>Rides a float parameter back into a round id (exact below 2^24, way beyond any round).</summary>
    public static NpcBehaviour NpcById(float id)
    {
        return NpcById((uint)Mathf.RoundToInt(id));
    }

    // ---- combat ------------------------------------------------------------------------------------

    /// <summary>Hurt an enemy the way every spell here does: a plain <c>OnHit</c> with an optional push
    /// and, for stuns, <c>Combat.HitNpc</c>.</summary>
    public static void Hit(NpcBehaviour npc, int damage, Vector3 dir, float force, NetworkIdentity caster, bool stun)
    {
        if (npc == null || npc.IsKilled)
        {
            return;
        }
        // Cleared before the hit; only the plain path below sets it again, and the stun path
        // returns with it left false.
        npc.CollisionHitThisFrame = false;
        // A zero direction would normalise to zero, so straight up is used instead.
        if (dir.sqrMagnitude < 0.0001f)
        {
            dir = Vector3.up;
        }
        dir.Normalize();
        if (stun)
        {
            // A stun hands damage and push to Combat.HitNpc and returns, so the push and OnHit
            // below never also run.
            Combat.HitNpc(npc, Mathf.Max(0, damage), dir, force, caster);
            return;
        }
        // Protected enemies still take damage but are never pushed.
        if (force > 0f && !Combat.IsProtectedNpc(npc))
        {
            npc.AddForce(dir * force);
        }
        npc.OnHit(Mathf.Max(0, damage), dir, false, caster);
        npc.CollisionHitThisFrame = true;
    }

    /// <summary>A player this caster may heal or support: a live player other than themselves and not
    /// an AI follower.</summary>
    public static bool IsMate(Pawn caster, Pawn p)
    {
        // AI followers are excluded even though they are pawns.
        return p != null && p != caster && !p.IsDead && p.GetComponent<PawnAIFollower>() == null;
    }

    public static Pawn AimedMate(Pawn caster, NetworkIdentity casterId, float range, float cone)
    {
        Vector3 cast, dir;
        PokeAim.Get(caster, out cast, out dir);
        // A direct 0.4-radius cast wins first; the cone search below runs only when it does not
        // hit a mate.
        Combat.TargetHit hit = Combat.CastForTarget(casterId, null, cast, dir, range, 0.4f);
        Pawn direct = hit.Player != null ? hit.Player.GetComponentInParent<Pawn>() : null;
        if (IsMate(caster, direct))
        {
            return direct;
        }
        Pawn best = null;
        // Vector3.Angle is in degrees, so cone is too; each accepted mate narrows the limit,
        // leaving the one nearest the aim line.
        float bestAngle = cone;
        foreach (Pawn p in ShadowHelpers.Players())
        {
            if (!IsMate(caster, p))
            {
                continue;
            }
            // Aims one metre above the feet, not at the feet.
            Vector3 to = (p.transform.position + Vector3.up) - cast;
            if (to.magnitude > range)
            {
                continue;
            }
            float angle = Vector3.Angle(dir, to);
            // The wall test runs only for mates already inside range and angle.
            if (angle > bestAngle || Combat.BlockedByWall(cast, p.transform.position + Vector3.up, caster.transform, p.transform))
            {
                continue;
            }
            bestAngle = angle;
            best = p;
        }
        return best;
    }

    /// <summary>Living enemies within <paramref name="radius"/> of a point.</summary>
    public static System.Collections.Generic.List<NpcBehaviour> Monsters(Vector3 center, float radius)
    {
        System.Collections.Generic.List<NpcBehaviour> found = new System.Collections.Generic.List<NpcBehaviour>();
        foreach (NpcBehaviour n in Combat.FindEnemies(center, radius))
        {
            if (n != null && !n.IsKilled)
            {
                found.Add(n);
            }
        }
        return found;
    }

    // ---- healing & aim ---------------------------------------------------------------------------

    /// <summary>Heal a player through their hurtbox. <paramref name="amount"/> 0 or less heals them in
    /// full. Returns the health actually gained.</summary>
    public static int Heal(Pawn p, int amount)
    {
        if (p == null || p.IsDead || p.Hurtbox == null)
        {
            return 0;
        }
        PawnHurtbox hurtbox = p.Hurtbox;
        int before = hurtbox.Health;
        // At full health no heal is applied and the result is 0.
        if (hurtbox.Health < hurtbox.MaxHealth)
        {
            hurtbox.SvApplyHeal(amount <= 0 ? hurtbox.MaxHealth : amount);
        }
        // The gain is read back from the hurtbox, so any capping it applies is reflected; Max
        // keeps the result from going negative.
        return Mathf.Max(0, hurtbox.Health - before);
    }

    /// <summary>Where the player is looking, flattened, without an empty vector.</summary>
    public static Vector3 FlatAim(Pawn pawn)
    {
        PokeAim.Get(pawn, out Vector3 cast, out Vector3 dir);
        Vector3 flat = DomainHelpers.Flat(dir);
        // Looking straight up or down flattens to nearly nothing, so the body's facing is used,
        // then world forward.
        if (flat.sqrMagnitude < 0.0001f)
        {
            flat = DomainHelpers.Flat(pawn.transform.forward);
        }
        if (flat.sqrMagnitude < 0.0001f)
        {
            flat = Vector3.forward;
        }
        return flat.normalized;
    }

    /// <summary>Where a spell's aim lands along the look ray within <paramref name="range"/>, with a
    /// down-ray marking its ground for the FX.</summary>
    public static Vector3 AimPoint(Pawn pawn, NetworkIdentity casterId, NetworkIdentity wand, float range, out Vector3 floor)
    {
        PokeAim.Get(pawn, out Vector3 cast, out Vector3 dir);
        Combat.TargetHit hit = Combat.CastForTarget(casterId, wand, cast, dir, range, 0f);
        // On a miss the point is pulled 0.4 m back along the ray.
        Vector3 point = hit.Found ? hit.Point : hit.Point - dir * 0.4f;
        // The down-ray starts 0.3 m above the point so a point lying on the ground still finds it,
        // and searches 12 m down.
        floor = Combat.FloorBelow(point + Vector3.up * 0.3f, pawn.transform, 12f);
        return point;
    }

    // ---- spell data ----------------------------------------------------------------------------------

    /// <summary>Add and configure one kit spell from a donor's data.</summary>
    public static T Add<T>(GameObject tpl, Catalog c, SpellData fallback, string[] donors, string name, string key,
        int charges, float recharge, SpellData impactFrom = null, bool secret = false) where T : Spell
    {
        T spell = tpl.AddComponent<T>();
        // Donors come from the catalogue; fallback is used when none is found, and visuals are
        // stripped from the copy.
        SpellData d = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data(donors) ?? fallback, name, key, charges, recharge, 1f));
        // Another spell's impact sound replaces this one only when it actually has one.
        if (impactFrom != null && !impactFrom.impactEvent.IsNull)
        {
            d.impactEvent = impactFrom.impactEvent;
        }
        spell.spellData = d;
        spell.isSecret = secret;
        // Stored per spell type so OnePieceSpell.Awake can find it for instances that arrive without
        // data.
        SpellDataStore.Set(typeof(T), d);
        return spell;
    }

    /// <summary>The wand a kit spell is dressed up as: the first named prefab carrying a voice spell, or
    /// a plain push wand when there is none.</summary>
    public static GameObject Base(Catalog catalog, params string[] names)
    {
        foreach (string n in names)
        {
            GameObject go = catalog.PrefabNamed(n);
            if (go == null)
            {
                continue;
            }
            NetworkPuppetWandProp prop = go.GetComponent<NetworkPuppetWandProp>();
            // Only a prefab whose wand prop casts a VoiceSpell qualifies; the rest are skipped.
            if (prop != null && prop.Spell is VoiceSpell)
            {
                return go;
            }
        }
        return catalog.WandWith<PushSpell>(null);
    }
}
