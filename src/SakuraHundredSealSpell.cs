/*
 * Grants the caster a timed seal. The server starts a regeneration runner and broadcasts one
 * effect whose quaternion carries the duration and speed multiplier. Each client unpacks that
 * effect to play the visual, and only the caster's own client applies the speed and stamina
 * boosts. Runners are kept per pawn in a static map, so casting again extends the running seal
 * instead of adding a second one.
 */
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

/// <summary>Strength of a Hundred Seal: the caster is sealed for a while - faster movement,
/// more stamina, and health back every tick.</summary>
public class SakuraHundredSealSpell : Spell
{
    private const int SealStart = Fx.SakuraSealCode;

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
            // The same clamped duration goes to the runner and to the clients, so a config of 0 or
            // a huge value still gives 1 to 600 seconds on both sides.
            float seconds = Mathf.Clamp(Cfg.HundredSealDuration.Value, 1f, 600f);
            // Health per tick is at least 1 and the tick is 0.1 to 10 s. For example, 5 every 0.5
            // s over 20 s pays about 40 ticks, roughly 200 health.
            SakuraSealRunner.Begin(casterPawn, seconds,
                Mathf.Max(1, Cfg.HundredSealHealthPerTick.Value),
                Mathf.Clamp(Cfg.HundredSealTickSeconds.Value, 0.1f, 10f));
            // data: x = seconds, y = speed multiplier.
            RpcPlayEffect((SpellEffectType)SealStart, casterPawn.transform.position,
                new Quaternion(seconds, Mathf.Clamp(Cfg.HundredSealSpeed.Value, 1f, 5f), 0f, 0f));
            Plugin.Log.LogInfo($"Strength of a Hundred Seal for {seconds:0}s.");
        }
        catch (Exception ex) { Plugin.Log.LogError("Strength of a Hundred Seal failed: " + ex); }
    }

    protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
    {
        if ((int)effectType == SealStart)
        {
            Pawn o = NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null;
            if (o != null)
            {
                // Only the caster's client applies the boosts, with rotation.y as the speed
                // multiplier and rotation.x as the seconds.
                if (o.isLocalPlayer)
                {
                    SpeedBoost.Apply(o, "SakuraSeal", rotation.y, rotation.x);
                    StaminaBoost.Apply(o, rotation.x);
                }
                Fx.SakuraSeal(o, rotation.x);
            }
            return;
        }
        base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
    }
}

/// <summary>Keeps the Hundred Seal's regeneration going for the caster on the server.
/// Instances share one seal: casting again while it is running tops the duration up instead
/// of stacking copies of the same health.</summary>
internal class SakuraSealRunner : MonoBehaviour
{
    /// <summary>
    /// Holds one runner per pawn so Begin can find a live seal. OnDestroy removes the entry.
    /// </summary>
    private static readonly Dictionary<Pawn, SakuraSealRunner> Active = new();
    private Pawn pawn;
    private float until;
    private int perTick;
    private float tick, next;
    private int healed;

    public static void Begin(Pawn pawn, float duration, int perTick, float tick)
    {
        if (Active.TryGetValue(pawn, out var old) && old != null)
        {
            // A recast only pushes the end time out and keeps the first cast's heal amount and
            // tick. With 30 s left, a 20 s recast still leaves 30 s.
            old.until = Mathf.Max(old.until, Time.time + duration);
            return;
        }
        var runner = new GameObject("MOD_SakuraSealRunner").AddComponent<SakuraSealRunner>();
        runner.pawn = pawn;
        runner.until = Time.time + duration;
        runner.perTick = perTick;
        runner.tick = tick;
        // The first heal lands one tick after the start; the flash below marks the start instead.
        runner.next = Time.time + tick;
        Active[pawn] = runner;
        SakuraHeal.Flash(pawn);
    }

    private void Update()
    {
        if (!NetworkServer.active || pawn == null || pawn.IsDead || Time.time >= until) { Destroy(gameObject); return; }
        if (Time.time < next) return;
        // Stepping from the previous due time keeps a steady cadence, so after a long frame one
        // overdue tick is paid per frame until it catches up.
        next += tick;
        healed += SakuraHeal.Quiet(pawn, perTick);
    }

    private void OnDestroy()
    {
        // The identity check means a runner being destroyed never removes a newer runner's entry
        // for the same pawn.
        if (pawn != null && Active.TryGetValue(pawn, out var me) && me == this) Active.Remove(pawn);
        Plugin.Log.LogInfo($"Strength of a Hundred Seal over (regenerated {healed}).");
    }
}
