/*
 * Spawns one helper copy of the caster on the server and drives its effects on every client. On
 * activation the server builds HelperArmySettings from clamped config values and hands them to
 * HelperArmyRunner.Begin. If there is no decoy prefab or Begin returns 0, the charge is refunded.
 * The runner reports back through the four Sv methods. Each one packs its data into the Quaternion
 * argument of RpcPlayEffect, and the RPC override unpacks the fields by effect code and calls the
 * matching Fx routine.
 */
using System;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;
namespace JujutsuWand;

/// <summary>
/// Kiba: Man Beast Clone. Spawns a copy of the caster that fights for a while.
/// </summary>
public class KibaCloneSpell : Spell, IHelperArmySpell
{
    /// <summary>
    /// These codes are cast to SpellEffectType so they can ride the base RpcPlayEffect; the
    /// override below separates them by comparing the int value.
    /// </summary>
    private const int FxSpot = Fx.KibaCloneSpotCode;
    private const int FxDress = Fx.KibaCloneDressCode;
    private const int FxHit = Fx.KibaCloneHitCode;
    private const int FxGone = Fx.KibaCloneGoneCode;

    public override bool IsInstantCast => true;

    protected override void Awake()
    {
        // spellData is filled from SpellDataStore only when nothing was assigned, and before
        // base.Awake is called.
        if (spellData == null) spellData = SpellDataStore.Get(this);
        base.Awake();
    }

    public override void OnSpellActivate()
    {
        base.OnSpellActivate();
        // Only the server spawns the copy; clients stop here after the base activation.
        if (!NetworkServer.active || casterPawn == null) return;
        try
        {
            var args = new HelperArmySettings
            {
                Label = "Man Beast Clone",
                Count = 1,
                Duration = Mathf.Clamp(Cfg.KibaCloneDuration.Value, 3f, 300f),
                Damage = Mathf.Max(0, Cfg.KibaCloneDamage.Value),
                PropDamage = Mathf.Max(0, Cfg.KibaClonePropDamage.Value),
                HitsToBreak = Mathf.Max(1, Cfg.KibaCloneHitsToBreak.Value),
                OpenTime = 0.9f,
                RiseTime = 0.5f,
                FanDegrees = 0f,
                Distances = new[] { 2.4f, 1.8f, 1.3f }
            };
            // The refund adds at least one charge, capped at MaxCharges: with 2 of 3 charges and
            // chargePerCast 1, it goes back to 3.
            if (GameParts.DecoyPrefab == null || HelperArmyRunner.Begin(this, args, casterPawn, NetworkcasterIdentity) == 0)
            {
                // Refund the Man Beast charge: no room for the copy.
                SetCurrentCharges(Mathf.Min(MaxCharges, currentCharges + Mathf.Max(1, spellData.chargePerCast)));
                Plugin.Log.LogInfo("Man Beast Clone: no room for the copy here (or the game's decoy isn't available), charge returned.");
            }
        }
        catch (Exception err) { Plugin.Log.LogError("Man Beast Clone failed: " + err); }
    }

    /// <summary>
    /// The Quaternion here is four floats, not a rotation: x carries riseAt.
    /// </summary>
    public void SvHelperSpot(Vector3 at, float riseAt) => RpcPlayEffect((SpellEffectType)FxSpot, at, new Quaternion(riseAt, 0, 0, 0));
    /// <summary>
    /// Packs the decoy's netId, duration and rise; the client rounds x back to a uint and passes y
    /// + z as a single time.
    /// </summary>
    public void SvHelperDress(Pawn decoy, float duration, float rise) => RpcPlayEffect((SpellEffectType)FxDress, decoy.transform.position, new Quaternion(decoy.netId, duration, rise, 0));
    public void SvHelperHit(Vector3 at, Vector3 dir) => RpcPlayEffect((SpellEffectType)FxHit, at, new Quaternion(dir.x, dir.y, dir.z, 0));
    public void SvHelperGone(uint decoyId, Vector3 at) => RpcPlayEffect((SpellEffectType)FxGone, at, new Quaternion(decoyId, 0, 0, 0));

    protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
    {
        int kind = (int)effectType;
        if (kind == FxSpot)
        {
            Transform node = NetworkcasterIdentity != null ? NetworkcasterIdentity.transform : null;
            Fx.KibaCloneSpot(node, position, rotation.x);
        }
        else if (kind == FxDress)
        {
            Fx.KibaCloneDress((uint)Mathf.RoundToInt(rotation.x), rotation.y + rotation.z);
        }
        else if (kind == FxHit)
        {
            // Uses the spell's impactEvent when spellData is set, otherwise KibaSounds.Hit.
            Fx.KibaClaw(position, new Vector3(rotation.x, rotation.y, rotation.z), spellData != null ? spellData.impactEvent : KibaSounds.Hit);
        }
        else if (kind == FxGone)
        {
            Fx.KibaCloneGone((uint)Mathf.RoundToInt(rotation.x), position);
        }
        else base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
    }
}
