/*
 * Starts Fly on the server. It clamps the configured duration, speed and climb rate, calls
 * NotifyTeleported on the caster and sends one effect RPC carrying those values. Each client then
 * passes them to Fx.Bird together with the spell's start sound event.
 */
using BepInEx.Logging;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;
using YAPYAP.Npc.Jester;

namespace JujutsuWand;

/// <summary>
/// Pokémon — Fly: you fetch the huge bird and fly away (carried by it).
/// </summary>
public class Poke2FlySpell : Spell
{
    private const SpellEffectType FlyEffect = (SpellEffectType)Fx.FlyCode;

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
            // Duration is held to 3–600 s, speed to 1–40 and climb to 0.5–30, so clients only ever
            // receive clamped values.
            float duration = Mathf.Clamp(Cfg.FlyDuration.Value, 3f, 600f);
            casterPawn.NotifyTeleported();
            // x = duration, y = speed, z = climb rate, w = third-person flag.
            RpcPlayEffect(FlyEffect, casterPawn.transform.position,
                new Quaternion(
                    duration,
                    Mathf.Clamp(Cfg.FlySpeed.Value, 1f, 40f),
                    Mathf.Clamp(Cfg.FlyClimb.Value, 0.5f, 30f),
                    Cfg.FlyThirdPerson.Value ? 1f : 0f));
            Plugin.Log.LogInfo($"Fly for {duration:0}s.");
        }
        catch (System.Exception e)
        {
            Plugin.Log.LogError("Fly failed: " + e);
        }
    }

    protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
    {
        if (effectType == FlyEffect)
        {
            Pawn pawn = NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null;
            // If the caster identity has no Pawn, the effect is dropped and not handed to the
            // base.
            if (pawn != null)
            {
                // The third-person flag travels as 1 or 0 in a float, so it is recovered by
                // testing w against 0.5.
                Fx.Bird(pawn, rotation.x, rotation.y, rotation.z, rotation.w > 0.5f,
                    spellData != null ? spellData.startEvent : default);
            }
            return;
        }
        base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
    }
}
