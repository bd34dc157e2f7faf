/*
 * Runs a timed Ten-Tails form on the server and shows it on clients through four effect RPCs. A
 * cast with no form running starts an ObitoTenTailsRunner with a clamped duration and orb count,
 * then sends the begin effect. A cast while the form runs calls Keep and fires an orb instead.
 * SvFire, SvBlock and SvEnd each pack their values into the RPC's quaternion, and the RPC override
 * unpacks them into the matching Fx call.
 */
namespace JujutsuWand;

using Mirror;
using UnityEngine;
using YAPYAP;

/// <summary>Obito's Ten-Tails Jinchuriki: a timed form with orbs; casting again while it runs fires an orb.</summary>
public class ObitoTenTailsSpell : Spell
{
    private const int TenTailsBeginEffect = Fx.ObitoTenTailsCode;
    private const int TenTailsFireEffect = Fx.ObitoTenTailsFireCode;
    private const int TenTailsBlockEffect = Fx.ObitoTenTailsBlockCode;
    private const int TenTailsEndEffect = Fx.ObitoTenTailsEndCode;

    public override bool IsInstantCast => true;

    private readonly FreeRecast free = new FreeRecast();

    protected override void Awake()
    {
        if (spellData == null) spellData = SpellDataStore.Get(this);
        base.Awake();
    }

    public override void OnSpellDeactivate()
    {
        base.OnSpellDeactivate();
        free.Restore(this);
    }

    public override bool CanCast()
    {
        // While the form runs, base.CanCast is skipped and only casting state, cooldown and
        // initialization decide, so the recasts that fire orbs go through.
        if (NetworkServer.active &&
            NetworkcasterIdentity != null &&
            ObitoTenTailsRunner.For(NetworkcasterIdentity.GetComponent<Pawn>()) != null)
        {
            return !isCasting && !IsOnCooldown && isInitialized;
        }
        return base.CanCast();
    }

    public override void OnSpellActivate()
    {
        // Called before base.OnSpellActivate and before the server-only check, so it runs on every
        // activation.
        free.Save(this);
        base.OnSpellActivate();
        if (!NetworkServer.active || casterPawn == null) return;

        try
        {
            ObitoTenTailsRunner running = ObitoTenTailsRunner.For(casterPawn);
            if (running != null)
            {
                // Already running: this cast fires another orb and costs no charge.
                free.Keep(this);
                running.Fire();
                return;
            }

            // Clamped ranges are 3..600 seconds and 1..12 orbs. An orb setting of 20 becomes 12,
            // and 0 becomes 1.
            float seconds = Mathf.Clamp(Cfg.ObitoTenTailsSeconds.Value, 3f, 600f);
            int orbs = Mathf.Clamp(Cfg.ObitoTenTailsOrbs.Value, 1, 12);
            ObitoTenTailsRunner.Begin(this, casterPawn, seconds, orbs);
            // x carries the netId, y the seconds, z the orb count, and w the white-hair setting as
            // 1 or 0.
            RpcPlayEffect(
                (SpellEffectType)TenTailsBeginEffect,
                casterPawn.transform.position,
                new Quaternion((float)casterPawn.netId, seconds, orbs,
                    Cfg.ObitoTenTailsWhiteHair.Value ? 1f : 0f));
            Plugin.Log.LogInfo($"Ten-Tails Jinchuriki: {orbs} orb(s) for {seconds:0}s.");
        }
        catch (System.Exception e)
        {
            Plugin.Log.LogError("Ten-Tails Jinchuriki failed: " + e);
        }
    }

    /// <summary>Server: one orb fired at the target.</summary>
    public void SvFire(uint pawnId, Vector3 target, float travel, int left)
    {
        // position is the target, y the travel value and z the orbs left, which clients round back
        // to an int.
        RpcPlayEffect(
            (SpellEffectType)TenTailsFireEffect,
            target, new Quaternion((float)pawnId, travel, left, 0f));
    }

    /// <summary>Server: an orb was blocked.</summary>
    public void SvBlock(uint pawnId, Vector3 at)
    {
        RpcPlayEffect(
            (SpellEffectType)TenTailsBlockEffect,
            at, new Quaternion((float)pawnId, 0f, 0f, 0f));
    }

    /// <summary>Server: the seconds are over.</summary>
    public void SvEnd(uint pawnId)
    {
        RpcPlayEffect(
            (SpellEffectType)TenTailsEndEffect,
            Vector3.zero, new Quaternion((float)pawnId, 0f, 0f, 0f));
    }

    protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
        SpellEffectType effectType, Vector3 position, Quaternion rotation)
    {
        switch ((int)effectType)
        {
            case TenTailsBeginEffect:
            {
                Pawn who = SakuraHeal.PawnById((uint)Mathf.RoundToInt(rotation.x));
                if (who != null)
                {
                    // The orb count is rounded because it arrives as a float, and w uses a 0.5
                    // threshold to recover the flag.
                    Fx.ObitoTenTails(who, rotation.y, Mathf.RoundToInt(rotation.z), rotation.w > 0.5f,
                        spellData != null ? spellData.customEvent : new FMODUnity.EventReference());
                }
                return;
            }
            case TenTailsFireEffect:
            {
                Fx.ObitoTenTailsFire((uint)Mathf.RoundToInt(rotation.x), position,
                    rotation.y, Mathf.RoundToInt(rotation.z),
                    spellData != null ? spellData.impactEvent : new FMODUnity.EventReference());
                return;
            }
            case TenTailsBlockEffect:
            {
                Fx.ObitoTenTailsBlock((uint)Mathf.RoundToInt(rotation.x), position);
                return;
            }
            case TenTailsEndEffect:
            {
                Fx.ObitoTenTailsEnd((uint)Mathf.RoundToInt(rotation.x));
                return;
            }
        }
        // Effect codes not handled above go to the base spell.
        base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
    }
}
