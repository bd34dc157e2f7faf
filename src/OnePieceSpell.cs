namespace JujutsuWand;

using Mirror;
using UnityEngine;
using YAPYAP;

// Shared by every spell in the kit: the instant-cast shape and relaying a one-off effect to everyone.

public abstract class OnePieceSpell : Spell
{
    public override bool IsInstantCast
    {
        get { return true; }
    }

    /// <summary>Act on one relayed one-off effect on a machine (see <see cref="Send"/>). Return false
    /// to let the stock effect play.</summary>
    protected abstract bool Play(int code, Vector3 position, Quaternion data);

    protected override void Awake()
    {
        if (spellData == null)
        {
            // Data must be filled in before base.Awake runs, so the base sees it.
            spellData = SpellDataStore.Get(this);
        }
        base.Awake();
    }

    /// <summary>Give back a charge whose effect never happens, with a reason.</summary>
    internal void Refund(string what, string why)
    {
        // At least one charge comes back even when chargePerCast is 0, and never more than
        // MaxCharges.
        SetCurrentCharges(Mathf.Min(MaxCharges, currentCharges + Mathf.Max(1, spellData != null ? spellData.chargePerCast : 1)));
        Plugin.Log.LogInfo(what + ": " + why + ", charge returned.");
    }

    /// <summary>Play a one-off effect for everyone (server only). Each kit spell owns its effect codes; a
    /// code it does not handle falls through to the game's own effect.</summary>
    internal void Send(int code, Vector3 pos, Quaternion data)
    {
        try
        {
            // The null check catches a destroyed spell; off the server nothing is sent.
            if (this != null && NetworkServer.active)
            {
                // The int code is cast as-is, so values outside SpellEffectType still reach Play
                // on each client.
                RpcPlayEffect((SpellEffectType)code, pos, data);
            }
        }
        catch (System.Exception ex)
        {
            Plugin.Log.LogWarning("A W14 effect message couldn't be sent (" + ex.Message + ").");
        }
    }

    /// <summary>The pawn behind an event's identity, with the casting pawn as the fallback.</summary>
    internal Pawn Named(float id)
    {
        return Who.Named(id, NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null);
    }

    /// <summary>A spell's own cast/impact cue at a point.</summary>
    internal void Sound(Vector3 at, bool impact = false)
    {
        if (spellData == null)
        {
            return;
        }
        Fx.PlaySound(impact ? spellData.impactEvent : spellData.startEvent, at);
    }

    protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
    {
        // Runs on every machine that receives the effect.
        if (Play((int)effectType, position, rotation))
        {
            return;
        }
        base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
    }
}
