using System;
using BepInEx.Logging;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

/// <summary>
/// Sand Cloud: the caster rides over the map on a cloud of sand for a while. The host reads the settings
/// and every client starts the ride from the effect it sends.
/// </summary>
public class GaaraSandCloudSpell : Spell
{
    /// <summary>
    /// An id outside the game's own effect values, carried through RpcPlayEffect.
    /// </summary>
    private const int CloudStartEffect = Fx.GaaraCloudCode;

    public override bool IsInstantCast => true;

    protected override void Awake()
    {
        if (spellData == null)
        {
            spellData = SpellDataStore.Get(this);
        }

        base.Awake();
    }

    public override void OnSpellActivate()
    {
        base.OnSpellActivate();

        if (!NetworkServer.active || casterPawn == null)
        {
            return;
        }

        try
        {
            float seconds = Mathf.Clamp(Cfg.SandCloudDuration.Value, 3f, 600f);
            // The ride moves the player far and fast, so the game is told up front.
            casterPawn.NotifyTeleported();
            RpcPlayEffect((SpellEffectType)CloudStartEffect, casterPawn.transform.position,
                new Quaternion(seconds, Mathf.Clamp(Cfg.SandCloudSpeed.Value, 1f, 40f),
                    Mathf.Clamp(Cfg.SandCloudClimb.Value, 0.5f, 30f),
                    Cfg.SandCloudThirdPerson.Value ? 1f : 0f));
            Plugin.Log.LogInfo($"Sand Cloud for {seconds:0}s.");
        }
        catch (Exception e)
        {
            Plugin.Log.LogError("Sand Cloud failed: " + e);
        }
    }

    protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
        SpellEffectType effectType, Vector3 position, Quaternion rotation)
    {
        // Runs on every client, so each one starts the ride for the caster's pawn locally.
        if ((int)effectType == CloudStartEffect)
        {
            Pawn pawn = NetworkcasterIdentity != null
                ? NetworkcasterIdentity.GetComponent<Pawn>()
                : null;
            if (pawn != null)
            {
                MountFx.Begin<GaaraSandCloudMount>(pawn, rotation.x, rotation.y, rotation.z, rotation.w > 0.5f);
            }

            return;
        }

        base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
    }
}
