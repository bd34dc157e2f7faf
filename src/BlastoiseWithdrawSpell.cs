// Water Blastoise's "Withdraw" spell.
// The server toggles a shell around the caster:
//   14903  the caster draws into the shell. For the configured time the
//          runner registers them with PlayerShield and holds them in place.
//          The local player is held in third person.
//   14904  the shell comes down. A second cast ends it early and keeps the
//          recast free.
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

public class BlastoiseWithdrawSpell : YAPYAP.Spell
{
    private const int EffectShell = Fx.BlastoiseShellCode;
    private const int EffectShellEnd = Fx.BlastoiseShellEndCode;
    private const string ShellKey = "BlastoiseShell";

    /// <summary>
    /// Holds the recast state across one activation: Save on activation, Keep when the shell is
    /// ended early, Restore on deactivation.
    /// </summary>
    private readonly FreeRecast free = new FreeRecast();

    public override bool IsInstantCast => true;

    protected override void Awake()
    {
        if (spellData == null) spellData = SpellDataStore.Get(this);
        base.Awake();
    }

    public override void OnSpellDeactivate()
    {
        base.OnSpellDeactivate();
        // Restores after the base deactivation, so the Keep of an early exit can take effect here.
        free.Restore(this);
    }

    public override bool CanCast()
    {
        // While the caster has a live shell on the server, base.CanCast is skipped and only
        // casting, cooldown and initialisation are checked, so the second cast that ends the shell
        // can go through.
        if (NetworkServer.active && NetworkcasterIdentity != null &&
            BlastoiseShellRunner.For(NetworkcasterIdentity.GetComponent<Pawn>()) != null)
            return !isCasting && !IsOnCooldown && isInitialized;
        return base.CanCast();
    }

    public override void OnSpellActivate()
    {
        // Save runs on every activation, before the base call and before the server-only check.
        free.Save(this);
        base.OnSpellActivate();
        if (!NetworkServer.active || casterPawn == null) return;
        try
        {
            var existing = BlastoiseShellRunner.For(casterPawn);
            if (existing != null)
            {
                // End destroys the runner, and the runner's OnDestroy removes the shield and sends
                // the shell-end effect, so no RPC is needed here.
                existing.End();
                free.Keep(this);
                Plugin.Log.LogInfo("Withdraw: came out early.");
                return;
            }
            float seconds = Mathf.Clamp(Cfg.BlastoiseWithdrawSeconds.Value, 0.5f, 60f);
            BlastoiseShellRunner.Begin(this, casterPawn, seconds);
            // The pawn's netId travels in x as a float and the duration in y; the handler reads
            // them back as the pawn id and seconds.
            RpcPlayEffect((SpellEffectType)EffectShell, casterPawn.transform.position,
                          new Quaternion(casterPawn.netId, seconds, 0f, 0f));
            Plugin.Log.LogInfo($"Withdraw for {seconds:0.#}s.");
        }
        catch (Exception e) { Plugin.Log.LogError("Withdraw failed: " + e); }
    }

    /// <summary>
    /// Called from the runner's OnDestroy, so it covers every way a shell can end: time, death, a
    /// round event or an early recast.
    /// </summary>
    public void SvOut(uint pawnId, Vector3 at)
    {
        RpcPlayEffect((SpellEffectType)EffectShellEnd, at, new Quaternion(pawnId, 0f, 0f, 0f));
    }

    protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
        SpellEffectType effectType, Vector3 position, Quaternion rotation)
    {
        int t = (int)effectType;
        if (t == EffectShell)
        {
            // Who.Named looks up the pawn from the id carried in x, given the caster's pawn as its
            // second argument; if no pawn is found, nothing is shown.
            var who = Who.Named(rotation.x, NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null);
            if (who == null) return;
            // Only the local player's camera is held, under ShellKey, for the shell's duration;
            // other clients just see the shell effect.
            if (who.isLocalPlayer) ThirdPersonHold.Hold(who, ShellKey, rotation.y);
            Fx.BlastoiseShell(who, rotation.y);
            return;
        }
        if (t == EffectShellEnd)
        {
            var who = Who.Named(rotation.x, null);
            // Releases the hold under the same ShellKey used when it was taken.
            if (who != null && who.isLocalPlayer) ThirdPersonHold.Release(who, ShellKey);
            Fx.BlastoiseShellEnd(who);
            return;
        }
        base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
    }
}

/// <summary>
/// Server: the active shell around one caster. Registers the caster with
/// PlayerShield, holds them in place, and ends after the time, on death,
/// or when a round starts or ends.
/// </summary>
internal class BlastoiseShellRunner : MonoBehaviour
{
    /// <summary>
    /// Names this runner's PlayerShield entry, so Add in Begin and Remove in OnDestroy refer to the
    /// same entry.
    /// </summary>
    private const string Key = "BlastoiseShell";
    /// <summary>
    /// One runner per pawn: For reads it, Begin overwrites it, and OnDestroy clears an entry only
    /// while it still points at that runner.
    /// </summary>
    private static readonly Dictionary<Pawn, BlastoiseShellRunner> Active = new Dictionary<Pawn, BlastoiseShellRunner>();

    private BlastoiseWithdrawSpell spell;
    private Pawn pawn;
    private uint pawnId;
    private float until;
    private float nextHold;

    public static BlastoiseShellRunner For(Pawn p)
    {
        // Returns null for a null pawn, a pawn with no entry, or an entry whose runner has been
        // destroyed.
        return p != null && Active.TryGetValue(p, out var r) && r != null ? r : null;
    }

    public static void Begin(BlastoiseWithdrawSpell spell, Pawn pawn, float seconds)
    {
        var runner = new GameObject("MOD_BlastoiseShell").AddComponent<BlastoiseShellRunner>();
        runner.spell = spell;
        runner.pawn = pawn;
        runner.pawnId = pawn.netId;
        // until is an absolute Time.time; Update compares against it directly.
        runner.until = Time.time + seconds;
        Active[pawn] = runner;
        PlayerShield.Add(pawn, Key, seconds);
        RoundEvents.Started += runner.End;
        RoundEvents.Ended += runner.End;
    }

    public void End()
    {
        if (this != null) Destroy(gameObject);
    }

    private void Update()
    {
        // The shell ends when the server stops, the pawn is gone or dead, or the time runs out,
        // and all of these go through OnDestroy.
        if (!NetworkServer.active || pawn == null || pawn.IsDead || Time.time >= until)
        {
            Destroy(gameObject);
            return;
        }
        if (Time.time >= nextHold)
        {
            // Re-holds every 0.4 s for min(0.6, remaining + 0.05) s, so each hold overlaps the
            // next refresh; with 3 s left it is 0.6 s, with 0.2 s left it is 0.25 s.
            nextHold = Time.time + 0.4f;
            GameParts.HoldInPlace(pawn, Mathf.Min(0.6f, until - Time.time + 0.05f));
        }
    }

    private void OnDestroy()
    {
        RoundEvents.Started -= End;
        RoundEvents.Ended -= End;
        if (pawn != null)
        {
            PlayerShield.Remove(pawn, Key);
            // The check keeps a newer runner registered for the same pawn from being removed by an
            // older one.
            if (Active.TryGetValue(pawn, out var cur) && cur == this) Active.Remove(pawn);
        }
        // Sends the end effect at the pawn, or at the origin if the pawn is gone; any exception is
        // dropped so the rest of OnDestroy has already run and nothing escapes it.
        try { if (spell != null && NetworkServer.active) spell.SvOut(pawnId, pawn != null ? pawn.transform.position : Vector3.zero); }
        catch (Exception) { }
    }
}
