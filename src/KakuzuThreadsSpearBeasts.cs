using System;
using System.Collections.Generic;
using BepInEx.Logging;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

internal class KakuzuThreadsRunner : MonoBehaviour
{
    public const float YankTime = 0.55f;
    private const float LobTime = 0.75f;

    private string holdKey;
    private string HoldKey => holdKey ?? (holdKey = "KakuzuThreads" + GetInstanceID());

    private NetworkIdentity caster; private Pawn casterPawn; private NpcBehaviour npc;
    private PawnHurtbox player; private Rigidbody body; private NetworkPhysicsPropDestroy prop;
    private Vector3 point; private float grabAt; private bool pull;
    private bool grabbed, yanking, held, lobbing;
    private int pullFrame; private float pullStart = -1f;
    private Vector3 start, dest, lobSpot; private float lobAt;
    private static readonly List<KakuzuThreadsRunner> All = new List<KakuzuThreadsRunner>();

    public void Init(NetworkIdentity caster, Pawn casterPawn, NpcBehaviour npc,
                     PawnHurtbox player, Rigidbody body, Vector3 point, float reach, bool pull,
                     NetworkPhysicsPropDestroy prop)
    {
        KakuzuRound.Ensure();
        this.caster = caster; this.casterPawn = casterPawn; this.npc = npc;
        this.player = player; this.body = body; this.point = point; this.pull = pull; this.prop = prop;
        grabAt = Time.time + reach;
        All.Add(this);
    }

    /// <summary>Round teardown: drop any threads still reaching.</summary>
    public static void EndAll()
    {
        // Iterates a copy because Destroy runs OnDestroy, which removes entries from All.
        foreach (KakuzuThreadsRunner r in All.ToArray())
            if (r != null) UnityEngine.Object.Destroy(r.gameObject);
        All.Clear();
    }

    private void Update()
    {
        if (!NetworkServer.active) { Destroy(gameObject); return; }
        try
        {
            if (!grabbed)
            {
                if (Time.time < grabAt) return;   // still reaching out
                Grab();
            }
            if (yanking) { UpdateYank(); return; }
            if (lobbing) { UpdateLob(); return; }
            Destroy(gameObject);
        }
        catch (Exception e)
        {
            Plugin.Log.LogError("Earth Grudge Threads failed: " + e);
            Destroy(gameObject);
        }
    }

    private void Grab()
    {
        grabbed = true;
        // The shove points from the grab point toward the caster, flattened. If the two coincide
        // it falls back to world forward so Normalize has a direction to work with.
        Vector3 shove = DomainHelpers.Flat((casterPawn != null
            ? casterPawn.transform.position : point) - point);
        if (shove.sqrMagnitude < 0.0001f) shove = Vector3.forward;
        shove.Normalize();

        // A grabbed object takes the threads' damage first; what survives is pulled over below.
        if (prop != null && !prop.isDestroyed)
            Combat.DamageProp(prop, Mathf.Max(0, Cfg.KakuzuThreadsPropDamage.Value), shove * 2f, caster);

        if (npc != null)
        {
            // The grab lands only after the reach delay, so the enemy may already be dead by then.
            if (npc.IsKilled) return;                        // died to the delay
            Combat.HitNpc(npc, Mathf.Max(0, Cfg.KakuzuThreadsEnemyDamage.Value),
                          (shove + Vector3.up * 0.2f).normalized, 2f, caster);
            if (pull && casterPawn != null && !npc.IsKilled && !Combat.IsProtectedNpc(npc))
            {
                start = npc.transform.position;
                dest = Destination(start, npc.transform);
                // Skips the yank when the destination is within about 0.7m of the start, since
                // there is nothing to pull.
                if ((dest - start).sqrMagnitude > 0.5f
                    && NpcHold.Add(npc, HoldKey, YankTime + 0.5f)) // we own the drive
                {
                    held = true; yanking = true;
                    // The first yank step waits one frame so the hold has taken over the enemy's
                    // movement before positions are written.
                    pullFrame = Time.frameCount + 1;  // first step a frame out
                }
            }
        }
        else if (player != null)
        {
            // With friendly fire off, threads that reach a player do nothing at all.
            if (!Cfg.FriendlyFire.Value) return;             // friends never get hit
            Pawn victim = player.GetComponentInParent<Pawn>();
            if (victim == null || victim.IsDead) return;
            Combat.HitPlayer(player, Mathf.Max(0, Cfg.KakuzuThreadsPlayerDamage.Value),
                             14f, (shove + Vector3.up * 0.3f).normalized, caster, true);
        }
        else if (body != null && casterPawn != null && !body.isKinematic)
        {
            NetworkPhysicsPropDestroy destroy = body.GetComponentInParent<NetworkPhysicsPropDestroy>();
            if (destroy != null && destroy.isDestroyed) return;
            lobSpot = Destination(body.position, body.transform) + Vector3.up * 0.25f;
            Vector3 v = (lobSpot - body.position) / LobTime;
            // Adds the upward speed that gravity removes over LobTime, so the prop lands at
            // lobSpot after LobTime seconds. For example, with gravity 9.81 and 0.75s this adds
            // about 3.68 m/s.
            v.y += 0.5f * Physics.gravity.magnitude * LobTime;
            // The clamp caps long throws at 25 m/s, so a far prop falls short of the mark rather
            // than arriving on time.
            body.linearVelocity = Vector3.ClampMagnitude(v, 25f);
            body.angularVelocity = UnityEngine.Random.insideUnitSphere * 2f;
            lobbing = true; lobAt = Time.time;
        }
    }

    /// <summary>Step the enemy along the yank while the hold keeps its own movement off it.</summary>
    private void UpdateYank()
    {
        if (npc == null) { Destroy(gameObject); return; }
        // pullStart is taken on the first step that runs, not at grab time, so the whole YankTime
        // curve is played even if frames were skipped.
        if (Time.frameCount < pullFrame) return;                         // spawned this frame
        if (pullStart < 0f) pullStart = Time.time;
        if (npc.IsKilled)
        {
            // A victim killed mid-yank is still placed at dest so the body lands where the pull
            // was heading.
            Move(dest);                                      // final spot: the corpse body
            Destroy(gameObject); return;
        }
        float t = Mathf.Clamp01((Time.time - pullStart) / YankTime);
        // Smoothstep of t, so pt also runs 0 to 1. The sine adds an arc that peaks 0.5m above the
        // line at the midpoint and is zero at both ends.
        float pt = t * t * (3f - 2f * t);                    // start slow, whip at the end
        Move(Vector3.Lerp(start, dest, pt) + Vector3.up * 0.5f * Mathf.Sin(pt * Mathf.PI));
        if (t >= 1f) { Move(dest); Destroy(gameObject); }
    }

    /// <summary>Write one step to the transform and to the rigidbody itself,
    /// stopping any velocity it still carries.</summary>
    private void Move(Vector3 p)
    {
        npc.transform.position = p;
        Rigidbody r = npc.Rigidbody;
        if (r == null) return;
        // Both the transform and the rigidbody are written; setting only the transform would let
        // the physics body put the enemy back at its old spot on the next step.
        r.position = p;
        if (!r.isKinematic) { r.linearVelocity = Vector3.zero; r.angularVelocity = Vector3.zero; }
    }

    private void UpdateLob()
    {
        // The extra 0.6s margin ends the runner even if the prop never gets near the mark.
        if (body == null || body.isKinematic || Time.time > lobAt + LobTime + 0.6f)
        { Destroy(gameObject); return; }
        // Land once on the mark (still low, or stopped): bleed off the speed so
        // the prop comes to rest roughly there instead of rolling halfway across.
        Vector3 d = body.position - lobSpot; d.y = 0f;
        // Until LobTime has passed, the speed is bled off only once the prop is within 0.9m of the
        // mark horizontally. After LobTime it is done wherever the prop is.
        if (d.magnitude > 0.9f && Time.time < lobAt + LobTime) return;
        Vector3 v = body.linearVelocity;
        // Only downward vertical speed is kept, so the prop cannot bounce up again off the
        // damping.
        body.linearVelocity = new Vector3(v.x * 0.15f, Mathf.Min(v.y, 0f), v.z * 0.15f);
        body.angularVelocity *= 0.3f;
        Destroy(gameObject);
    }

    /// <summary>Where the victim ends up: in front of the caster along the aim,
    /// clamped so a wall in between stops it at the near side rather than
    /// dropping it inside the wall — and resting on whatever floor is there.</summary>
    private Vector3 Destination(Vector3 from, Transform victim)
    {
        // The caster's scale is clamped to 0.2 to 3 so a tiny or huge caster cannot put the drop
        // point inside them or far away.
        float ks = Mathf.Clamp(casterPawn.transform.lossyScale.y, 0.2f, 3f);
        PokeAim.Get(casterPawn, out _, out Vector3 fwd);
        // Tries 1.6m ahead of the caster first, then the caster's own spot. When neither has floor
        // within 2m, the victim is left where it is.
        if (!Decoys.OnFloor(casterPawn.transform.position + DomainHelpers.Flat(fwd) * 1.6f * ks, 2f, out Vector3 want)
            && !Decoys.OnFloor(casterPawn.transform.position, 2f, out want))
            return from;                                     // airborne everywhere: don't move them
        if (Combat.BlockedByWall(from + Vector3.up * 0.8f, want + Vector3.up * 0.8f,
                                 casterPawn.transform, victim))
        {
            Vector3 d = want - from; d.y = 0f;
            float len = d.magnitude;
            if (len < 0.5f) return from;
            float free = Combat.FreeDistance(from + Vector3.up * 0.8f, d / len, len, 0.30f, casterPawn.transform);
            // the free distance is centreline — land short of it by the hull radius,
            // and put us back on the floor.
            if (!Decoys.OnFloor(from + d / len * Mathf.Max(0f, free - 0.6f), 2f, out Vector3 stop)) return from;
            return stop;
        }
        return want;
    }

    private void OnDestroy()
    {
        All.Remove(this);
        // The hold is only released when this runner took it, so a hold owned by another effect is
        // never freed here.
        if (held && npc != null) NpcHold.Release(npc, HoldKey);
    }
}

/// <summary>
/// Earth Spear — stone skin. For a while the wearer is rock: damage and
/// knockback aimed at them are turned down, and a chip of stone falls off
/// wherever a hit lands. A recast extends the skin and takes the current values.
/// </summary>
public class KakuzuSpearSpell : Spell
{
    private const int StoneSkinFx = Fx.KakuzuSpearCode, StoneChipFx = Fx.KakuzuSpearChipCode, StoneEndFx = Fx.KakuzuSpearEndCode;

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
        try
        {
            float dur = Mathf.Clamp(Cfg.KakuzuSpearDuration.Value, 1f, 600f);
            float left = KakuzuSpearRunner.Begin(this, casterPawn, dur,
                Mathf.Clamp01(Cfg.KakuzuSpearDamageTaken.Value),
                Mathf.Clamp01(Cfg.KakuzuSpearKnockbackTaken.Value));
            // The remaining seconds travel to clients in rotation.x, since the effect RPC carries
            // only a position and a quaternion; a recast sends the extended time, not the
            // configured duration.
            RpcPlayEffect((SpellEffectType)StoneSkinFx, casterPawn.transform.position, new Quaternion(left, 0f, 0f, 0f));
            Plugin.Log.LogInfo($"Earth Spear: stone skin for {left:0}s.");
        }
        catch (Exception e) { Plugin.Log.LogError("Earth Spear failed: " + e); }
    }

    /// <summary>Server: one rock falling off the wearer.</summary>
    public void SvChip(Vector3 at) => RpcPlayEffect((SpellEffectType)StoneChipFx, at, Quaternion.identity);

    /// <summary>Server: the stone skin ends.</summary>
    public void SvEnd(Pawn who) => RpcPlayEffect((SpellEffectType)StoneEndFx,
        who.transform.position, new Quaternion(who.netId, 0f, 0f, 0f));

    protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
        SpellEffectType effectType, Vector3 position, Quaternion rotation)
    {
        int e = (int)effectType;
        Pawn who = NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null;
        if (e == StoneSkinFx) { if (who != null) Fx.KakuzuStoneSkin(who, rotation.x); return; }
        if (e == StoneChipFx) { Fx.KakuzuStoneChips(position, 0.6f); return; }
        if (e == StoneEndFx)
        {
            // rotation.x carries the wearer's netId here, so the end effect plays on that pawn
            // even when the spell's caster identity is gone or differs.
            who = Who.Named(rotation.x, who);
            if (who != null) Fx.KakuzuStoneSkinEnd(who);
            return;
        }
        base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
    }
}

/// <summary>
/// Server-only: the filter turns hits aimed at the wearer into lesser ones
/// before they land. Removed on every exit (timeout, death, round end) so a
/// stale skin can't outlive its wearer.
/// </summary>
internal class KakuzuSpearRunner : MonoBehaviour
{
    private static readonly Dictionary<Pawn, KakuzuSpearRunner> Active = new Dictionary<Pawn, KakuzuSpearRunner>();

    private KakuzuSpearSpell spell;
    private Pawn pawn;
    private float until, damageTaken, knockTaken, nextChip;
    private string key;
    private int softened, blocked;
    private bool hooked;

    /// <summary>
    /// One stone skin per player: a recast resets the clock rather than
    /// stacking skins (and their end effects) on the same body. Returns
    /// the skin's seconds left.
    /// </summary>
    public static float Begin(KakuzuSpearSpell spell, Pawn pawn, float duration,
                              float damageTaken, float knockTaken)
    {
        KakuzuRound.Ensure();
        if (Active.TryGetValue(pawn, out KakuzuSpearRunner r) && r != null)
        {
            // Max keeps a longer remaining skin from being shortened by a recast with a smaller
            // duration.
            r.until = Mathf.Max(r.until, Time.time + duration);
            r.spell = spell;                 // keep the end-effect caster current
            r.damageTaken = damageTaken;     // take the new values: retuning
            r.knockTaken = knockTaken;       // affects skins already on
            return r.until - Time.time;
        }
        KakuzuSpearRunner runner = new GameObject("MOD_KakuzuSpear").AddComponent<KakuzuSpearRunner>();
        runner.spell = spell;
        runner.pawn = pawn;
        runner.until = Time.time + duration;
        runner.damageTaken = damageTaken;
        runner.knockTaken = knockTaken;
        runner.key = "KakuzuSpear#" + pawn.netId;
        Active[pawn] = runner;
        // The filter's key carries the wearer's netId, so each wearer's filter is removed on its
        // own.
        PlayerHits.AddFilter(runner.key, 100, runner.Soften);
        PlayerHits.Landed += runner.OnLanded;
        runner.hooked = true;
        return duration;
    }

    /// <summary>Round teardown (server): a stale skin must not outlive its wearer onto the next body.</summary>
    public static void EndAll()
    {
        foreach (KakuzuSpearRunner r in new List<KakuzuSpearRunner>(Active.Values))
            if (r != null) UnityEngine.Object.Destroy(r.gameObject);
        Active.Clear();
    }

    /// <summary>The filter: a hit aimed at this wearer comes out lesser.</summary>
    private void Soften(PlayerHits.Hit hit)
    {
        if (hit.Pawn != pawn || pawn == null) return;
        int was = hit.Damage;
        int now = Mathf.RoundToInt(was * damageTaken);
        // Turned down means turned down: a hit that was going to land for
        // damage survives it with at least the token point, so it reads
        // as hurt rather than an unexplained miss. Hits already going to zero
        // stay zero.
        if (damageTaken > 0f && was > 0 && now < 1) now = 1;
        hit.Damage = now;
        hit.ImpactForce *= knockTaken;
        // Counts only the damage removed here, for the summary logged when the skin ends.
        blocked += Mathf.Max(0, was - now);
        softened++;
    }

    /// <summary>A hit of any strength on the wearer rings the stone: a chip
    /// falls off at most every 0.3s.</summary>
    private void OnLanded(PlayerHits.Hit hit, int taken)
    {
        if (hit.Pawn != pawn || pawn == null || spell == null) return;
        if (Time.time < nextChip) return;
        nextChip = Time.time + 0.3f;
        // The exception is swallowed because this runs inside the hit event, and a failed chip
        // effect must not stop the hit.
        try { spell.SvChip(Bones.Position(pawn, UnityEngine.HumanBodyBones.Chest)); }
        catch (Exception) { /* cosmetic only; never let it hurt the hit path */ }
    }

    private void Update()
    {
        if (!NetworkServer.active || pawn == null || pawn.IsDead || Time.time >= until)
            Destroy(gameObject);
    }

    private void OnDestroy()
    {
        if (hooked)
        {
            PlayerHits.RemoveFilter(key);
            PlayerHits.Landed -= OnLanded;
        }
        // The entry is removed only if it still points at this runner, so a newer skin on the same
        // pawn stays registered.
        if (pawn != null && Active.TryGetValue(pawn, out KakuzuSpearRunner r) && r == this)
            Active.Remove(pawn);
        try { if (NetworkServer.active && spell != null && pawn != null) spell.SvEnd(pawn); }
        catch (Exception) { /* cosmetic only */ }
        Plugin.Log.LogInfo($"Earth Spear over: softened {softened} hit(s), {blocked} damage kept off.");
    }
}

/// <summary>
/// Mask Beasts — masks come out of the wearer's chest for a set time and
/// fire at their targets; the runner does the work, this class plays the effects.
/// </summary>
public class KakuzuBeastsSpell : Spell
{
    private const int BeastsFx = Fx.KakuzuBeastsCode, BeastFireFx = Fx.KakuzuFireCode, BeastWindFx = Fx.KakuzuWindCode, BeastsEndFx = Fx.KakuzuBeastsEndCode;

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
        try
        {
            float dur = Mathf.Clamp(Cfg.KakuzuBeastsDuration.Value, 2f, 600f);
            float left = KakuzuBeastsRunner.Begin(this, casterPawn, NetworkcasterIdentity, dur);
            RpcPlayEffect((SpellEffectType)BeastsFx, casterPawn.transform.position, new Quaternion(left, 0f, 0f, 0f));
            Plugin.Log.LogInfo($"Mask Beasts for {left:0}s.");
        }
        catch (Exception e) { Plugin.Log.LogError("Mask Beasts failed: " + e); }
    }

    /// <summary>Server: a Flame beast fires at its victim (the origin rides in position).</summary>
    public void SvFire(Pawn who, Vector3 at, float travel, float radius)
        => RpcPlayEffect((SpellEffectType)BeastFireFx, at, new Quaternion(travel, radius,
            who != null ? who.netId : 0, 0f));

    /// <summary>Server: a Wind beast fires (travel rides in rotation.x, the target in rotation.y).</summary>
    public void SvWind(Pawn who, Vector3 at, float travel)
        => RpcPlayEffect((SpellEffectType)BeastWindFx, at, new Quaternion(travel, who != null ? who.netId : 0, 0f, 0f));

    /// <summary>Server: the beasts collapse.</summary>
    public void SvEnd(Pawn who)
        => RpcPlayEffect((SpellEffectType)BeastsEndFx, who.transform.position, new Quaternion(who.netId, 0f, 0f, 0f));

    protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
        SpellEffectType effectType, Vector3 position, Quaternion rotation)
    {
        int e = (int)effectType;
        Pawn who = NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null;
        if (e == BeastsFx)
        {
            if (who != null) Fx.KakuzuBeasts(who, rotation.x,
                spellData != null ? spellData.castEvent : default);
            return;
        }
        // rotation.x is the travel time, rotation.y the radius and rotation.z the target's netId,
        // matching the packing in SvFire; a netId of 0 falls back to the caster.
        if (e == BeastFireFx) { Fx.KakuzuBeastFire(Who.Named(rotation.z, who), position, rotation.x, rotation.y); return; }
        // Wind packs travel in rotation.x and the target's netId in rotation.y, one slot earlier
        // than the Flame layout, so the two must not be swapped.
        if (e == BeastWindFx) { Fx.KakuzuBeastWind(Who.Named(rotation.y, who), position, rotation.x); return; }
        if (e == BeastsEndFx)
        {
            // rotation.x holds the wearer's netId, as packed by SvEnd.
            who = Who.Named(rotation.x, who);
            if (who != null) Fx.KakuzuBeastsEnd(who);
            return;
        }
        base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
    }
}

/// <summary>Where the masks sit around the wearer: two slots, one on each side of the chest.</summary>
internal static class KakuzuBeastSlots
{
    public const float EmergeTime = 0.75f;

    /// <summary>Where a mask gathers: the wearer's chest height, scaled with them.</summary>
    public static Vector3 Chest(Pawn pawn)
    {
        float root = Mathf.Clamp(pawn.transform.lossyScale.y, 0.2f, 3f);
        return pawn.transform.position + Vector3.up * 1.35f * root;
    }

    /// <summary>A resting slot: beside the chest, kept out of walls (<paramref name="index"/> 0 is the left mask).</summary>
    public static Vector3 Slot(Pawn pawn, int index)
    {
        float root = Mathf.Clamp(pawn.transform.lossyScale.y, 0.2f, 3f);
        Transform tr = pawn.transform;
        Vector3 fwd = DomainHelpers.Flat(tr.forward);
        if (fwd.sqrMagnitude < 0.0001f) fwd = Vector3.forward;
        fwd.Normalize();
        Vector3 right = Vector3.Cross(Vector3.up, fwd).normalized;
        Vector3 chest = Chest(pawn);
        float side = index == 0 ? -0.95f : 0.95f;
        // The slot sits 0.95 to the side, 0.5 behind and 0.55 above the chest, all scaled with the
        // wearer. Index 0 takes the left side and any other index the right.
        Vector3 want = chest + (right * side - fwd * 0.5f + Vector3.up * 0.55f) * root;
        Vector3 r = want - chest; float len = r.magnitude;
        if (len < 0.001f) return want;
        float free = Combat.FreeDistance(chest, r / len, len, 0.22f * root, tr);
        // The distance is kept 0.05 short of any obstruction, but never closer than 0.25·scale to
        // the chest, even if a wall is nearer than that.
        return chest + r / len * Mathf.Clamp(free - 0.05f, 0.25f * root, len);
    }
}
