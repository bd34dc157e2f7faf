/*
 * Handles Bull Thrust. The server works out how far the caster can rush along the flat aim, starts
 * an AstaThrustRunner for the rush's duration, and broadcasts destination, speed and duration. On
 * clients the effect override moves the owning player toward the destination with MayuriMover, and
 * every client that resolves the pawn plays the thrust visual with the impact sound.
 */
using BepInEx;
using BepInEx.Logging;
using FMODUnity;
using HarmonyLib;
using Mirror;
using System;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.InputSystem.UI;
using UnityEngine.SceneManagement;
using UnityEngine.TestTools;
using UnityEngine.UI;
using YAPYAP;

namespace JujutsuWand;

/// <summary>
/// BULL THRUST is a short forward rush along the caster's aim.
/// </summary>
public class AstaThrustSpell : Spell
{
    private const SpellEffectType ThrustEffect = (SpellEffectType)Fx.AstaThrustCode;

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
            Vector3 flat = MayuriKit.FlatAim(casterPawn);
            Vector3 origin = casterPawn.transform.position;
            float reach = Mathf.Clamp(Cfg.AstaThrustDistance.Value, 1f, 30f);
            // The destination comes from ReachAlong with the caster's transform, so it can fall
            // short of the configured reach.
            Vector3 dest = MayuriKit.ReachAlong(origin, flat, reach, casterPawn.transform);
            float speed = Mathf.Clamp(Cfg.AstaThrustSpeed.Value, 4f, 50f);
            // Duration is travel time plus 0.25 s, clamped to 0.2–3; for example, 10 m at speed 20
            // gives 0.75 s.
            float duration = Mathf.Clamp(Vector3.Distance(origin, dest) / speed + 0.25f, 0.2f, 3f);

            casterPawn.NotifyTeleported();
            GameObject go = new GameObject("MOD_AstaThrust");
            AstaThrustRunner runner = go.AddComponent<AstaThrustRunner>();
            // Each cast gets its own GameObject and runner, initialised with the aim and the same
            // duration sent to clients.
            runner.Init(casterPawn, NetworkcasterIdentity, flat, duration);

            // q.x carries the caster netId, y the speed and z the duration; w is unused.
            RpcPlayEffect(ThrustEffect, dest,
                new Quaternion(casterPawn.netId, speed, duration, 0f));
        }
        catch (Exception e) { Plugin.Log.LogError("Bull Thrust failed: " + e); }
    }

    protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
    {
        if (effectType == ThrustEffect)
        {
            Pawn p = Who.Named(rotation.x, null);
            // Without a resolvable pawn, this client plays nothing.
            if (p == null) return;
            // Only the owning client moves, travelling toward position at the sent speed for the
            // sent duration.
            if (p.isLocalPlayer) MayuriMover.Begin(p, position, rotation.y, rotation.z);
            Fx.AstaThrust(p, rotation.z, spellData != null ? spellData.impactEvent : default);
            return;
        }
        base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
    }
}
