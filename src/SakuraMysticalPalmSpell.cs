/*
 * Heals one player over time while the caster stands still. On the server the spell picks the
 * nearest aimed-at player, or the caster when nobody is aimed at. It refunds the charge when there
 * is no one to heal or the target is already full. Otherwise it starts a runner kept per spell
 * instance, which heals in quarter-second ticks until a stop condition ends it and calls SvStop,
 * so every client ends the beam. Effect data travels in a quaternion, with x as the target's netId
 * and y as the duration.
 */
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

/// <summary>Mystical Palm Technique: heals the aimed player, or the caster when nobody is
/// aimed at, for a while. The caster has to stand still; the palm is the whole cast.</summary>
public class SakuraMysticalPalmSpell : Spell
{
    /// <summary>
    /// These three effect codes go out through RpcPlayEffect and are matched in the handler below.
    /// </summary>
    private const int PalmStart = Fx.SakuraPalmStartCode;
    private const int PalmStop = Fx.SakuraPalmStopCode;
    private const int PalmNone = Fx.SakuraPalmFullCode;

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
            Pawn target = FindTarget();
            // FindTarget falls back to the caster, so this mostly catches a pawn with no hurtbox
            // or a dead one. Nothing is healed in that case, so the charge is refunded.
            if (target == null || target.Hurtbox == null || target.IsDead) { GiveBack("nobody to heal"); return; }
            if (SakuraHeal.Full(target))
            {
                GiveBack((target == casterPawn ? "you're" : target.PlayerName + " is") + " already at full health");
                // The effect still plays so players can see why nothing happened; the target's
                // netId rides in rotation.x.
                RpcPlayEffect((SpellEffectType)PalmNone, target.transform.position, new Quaternion(target.netId, 0f, 0f, 0f));
                return;
            }
            float seconds = Mathf.Clamp(Cfg.MysticalPalmMaxSeconds.Value, 1f, 60f);
            // Range uses the same 1 to 30 clamp as FindTarget, so the runner's reach limit matches
            // the targeting distance.
            SakuraPalmRunner.Begin(this, casterPawn, target, seconds,
                Mathf.Clamp(Cfg.MysticalPalmHealPerSecond.Value, 0.5f, 200f),
                Mathf.Clamp(Cfg.MysticalPalmRange.Value, 1f, 30f),
                Mathf.Clamp(Cfg.MysticalPalmMoveTolerance.Value, 0.1f, 10f));
            // The netId is sent as a float in x, and the handler rounds it back to a uint.
            RpcPlayEffect((SpellEffectType)PalmStart, target.transform.position,
                new Quaternion(target.netId, seconds, 0f, 0f));
            Plugin.Log.LogInfo($"Mystical Palm: healing {(target == casterPawn ? "yourself" : target.PlayerName)}.");
        }
        catch (Exception ex) { Plugin.Log.LogError("Mystical Palm failed: " + ex); }
    }

    private void GiveBack(string why)
    {
        // Nothing was healed, so the charge goes back.
        SetCurrentCharges(Mathf.Min(MaxCharges, currentCharges + Mathf.Max(1, spellData.chargePerCast)));
        Plugin.Log.LogInfo($"Mystical Palm: {why}, charge returned.");
    }

    /// <summary>The nearest player in the aim cone. With nobody there the caster is the
    /// patient; AI followers are skipped.</summary>
    private Pawn FindTarget()
    {
        PokeAim.Get(casterPawn, out Vector3 origin, out Vector3 dir);
        float range = Mathf.Clamp(Cfg.MysticalPalmRange.Value, 1f, 30f);
        // The sweep length is limited to what Combat.FreeDistance returns along the aim, so it can
        // be shorter than range.
        float reach = Combat.FreeDistance(origin, dir, range, 0.05f, casterPawn.transform);
        Pawn best = null; float bestDist = float.MaxValue;
        // This is a 0.45-radius sweep over all layers, triggers included. Each hit is mapped up to
        // its Pawn.
        foreach (RaycastHit hit in Physics.SphereCastAll(origin, 0.45f, dir, reach, ~0, QueryTriggerInteraction.Collide))
        {
            Pawn p = hit.collider != null ? hit.collider.GetComponentInParent<Pawn>() : null;
            if (p == null || p == casterPawn || p.IsDead) continue;
            if (p.GetComponent<PawnAIFollower>() != null) continue;
            // Besides the sweep, the target's own position must be within range of the caster's
            // position.
            if ((p.transform.position - casterPawn.transform.position).magnitude > range) continue;
            // The nearest hit along the sweep wins. Several colliders of one pawn just compare
            // their distances again.
            if (hit.distance < bestDist) { bestDist = hit.distance; best = p; }
        }
        return best != null ? best : casterPawn;
    }

    /// <summary>Called by the runner when the palm ends.</summary>
    public void SvStop(uint targetId, Vector3 at)
    {
        RpcPlayEffect((SpellEffectType)PalmStop, at, new Quaternion(targetId, 0f, 0f, 0f));
    }

    protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
    {
        switch ((int)effectType)
        {
            case PalmStart:
            {
                Pawn o = NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null;
                // If the target can't be found on this client, the visual falls back to the
                // caster.
                uint id = (uint)Mathf.RoundToInt(rotation.x);
                Pawn t = SakuraHeal.PawnById(id);
                if (o != null) Fx.SakuraPalm(this, o, t != null ? t : o, rotation.y);
                break;
            }
            case PalmStop: Fx.SakuraPalmStop(this); break;
            case PalmNone:
                // The target is already whole: a quiet green swell, not a beam.
                Fx.Sparkle(position + Vector3.up * 1f, Fx.SakuraHealGreen, 0.6f);
                break;
            default: base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation); break;
        }
    }
}

/// <summary>The palm itself, running on the server beside the caster. It ends when the caster
/// moves or dies, the target dies, walks out of reach or is whole, or the time runs out.</summary>
internal class SakuraPalmRunner : MonoBehaviour
{
    /// <summary>
    /// Holds one runner per spell instance; a re-cast replaces the old runner.
    /// </summary>
    private static readonly Dictionary<SakuraMysticalPalmSpell, SakuraPalmRunner> Active = new();
    private const float Tick = 0.25f;          // 4 Hz heals
    private const float Settle = 0.3f;         // time after casting before move-cancel arms

    private SakuraMysticalPalmSpell spell;
    private Pawn caster, target;
    private uint targetId;
    /// <summary>
    /// The move check measures the caster's position from here. During the settle window the anchor
    /// follows the caster.
    /// </summary>
    private Vector3 anchor;
    private float start, until, perSecond, range, tolerance;
    /// <summary>
    /// acc carries fractional healing between ticks, and nextTick is the next due time.
    /// </summary>
    private float acc, nextTick;
    private int healed;
    /// <summary>
    /// ended stops a second Finish and any work in the frames before Unity carries out the Destroy.
    /// </summary>
    private bool flashed, ended;

    public static void Begin(SakuraMysticalPalmSpell spell, Pawn caster, Pawn target,
        float seconds, float perSecond, float range, float tolerance)
    {
        // The old runner ends without a stop effect because the new cast's start effect follows.
        // Its OnDestroy identity check leaves the new entry alone.
        if (Active.TryGetValue(spell, out var old) && old != null) old.Finish("cast again", tellEveryone: false);
        var runner = new GameObject("MOD_SakuraPalmRunner").AddComponent<SakuraPalmRunner>();
        runner.spell = spell;
        // The netId is kept so the stop effect can still be addressed after the target object is
        // gone.
        runner.caster = caster; runner.target = target; runner.targetId = target.netId;
        runner.anchor = caster.transform.position;
        runner.start = Time.time; runner.until = Time.time + seconds;
        runner.perSecond = perSecond; runner.range = range; runner.tolerance = tolerance;
        runner.nextTick = Time.time + Tick;
        Active[spell] = runner;
    }

    private void Update()
    {
        if (ended) return;
        if (!NetworkServer.active || spell == null) { ended = true; Destroy(gameObject); return; }
        try
        {
            if (caster == null || caster.IsDead) { Finish("you fell", tellEveryone: true); return; }
            if (target == null || target.IsDead) { Finish("they fell", tellEveryone: true); return; }

            // Move cancels - allowing for the settling drop at the start of the cast.
            Vector3 d = caster.transform.position - anchor; d.y = 0f;
            // The vertical part is ignored. After settling, the limit is tolerance scaled by
            // caster height: tolerance 0.5 at scale 2 allows 1 unit of horizontal drift.
            if (Time.time - start < Settle) anchor = caster.transform.position;
            else
            {
                float scale = Mathf.Clamp(caster.transform.lossyScale.y, 0.5f, 3f);
                if (d.magnitude > tolerance * scale) { Finish("you moved", tellEveryone: true); return; }
            }
            // Range is not checked when the caster heals themselves.
            if (target != caster && (target.transform.position - caster.transform.position).magnitude > range)
            { Finish("they're out of reach", tellEveryone: true); return; }
            if (Time.time >= until) { Finish("time's up", tellEveryone: true); return; }

            if (Time.time < nextTick) return;
            nextTick += Tick;
            // At 3 per second each tick adds 0.75. Ticks go 0.75 (nothing), 1.5 (heal 1, keep
            // 0.5), 1.25 (1), 1.0 (1), which is 3 per second.
            acc += perSecond * Tick;
            int whole = Mathf.FloorToInt(acc);
            if (whole <= 0) return;
            acc -= whole;
            // The flash plays only on the first heal that actually lands.
            if (!flashed) { flashed = true; SakuraHeal.Flash(target); }
            healed += SakuraHeal.Quiet(target, whole);
            // The palm stops as soon as the target is whole rather than running out the time.
            if (SakuraHeal.Full(target)) Finish("full health", tellEveryone: true);
        }
        catch (Exception ex)
        {
            Plugin.Log.LogError("Mystical Palm failed: " + ex);
            Finish("error", tellEveryone: true);
        }
    }

    /// <summary>tellEveryone is false on a re-cast, whose own start effect follows.</summary>
    private void Finish(string why, bool tellEveryone)
    {
        // This makes Finish idempotent, so the error path and the normal stop can't both send
        // effects.
        if (ended) return;
        ended = true;
        try
        {
            if (tellEveryone && spell != null)
                spell.SvStop(targetId, target != null ? target.transform.position : anchor);
        }
        catch (Exception) { }
        Plugin.Log.LogInfo($"Mystical Palm ended ({why}) after healing {healed}.");
        Destroy(gameObject);
    }

    private void OnDestroy()
    {
        // The identity check means a replaced runner never removes its successor's entry.
        if (spell != null && Active.TryGetValue(spell, out var me) && me == this) Active.Remove(spell);
    }
}
