/*
 * Swaps the caster's position with a teammate found along the aim. Only the server does this work.
 * OnSpellActivate finds the teammate, teleports the caster to the teammate's spot and then the
 * teammate to the caster's old spot, and refunds the cast if either move is refused. The swap is
 * then broadcast through RpcPlayEffect, whose override on each client plays a blink at both ends,
 * with the second position packed into the quaternion argument.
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
/// ALLY SWITCH swaps positions with the teammate in front.
/// </summary>
public class AlakazamAllySwitchSpell : Spell
{
    /// <summary>
    /// Custom code cast into the game's effect enum so the shared RpcPlayEffect channel can carry
    /// it; the override below intercepts it.
    /// </summary>
    private const SpellEffectType AllySwitchEffect = (SpellEffectType)Fx.AlakazamSwitchCode;

    public override bool IsInstantCast => true;

    protected override void Awake()
    {
        // Fills spellData from the store before base.Awake runs, but only when nothing was
        // assigned.
        if (spellData == null) spellData = SpellDataStore.Get(this);
        base.Awake();
    }

    public override void OnSpellActivate()
    {
        base.OnSpellActivate();
        // Clients also reach this method but stop after the base call; only the server moves
        // players.
        if (!NetworkServer.active || casterPawn == null) return;

        try
        {
            // The aim cone angle is clamped to 2–60, so a configured 90 becomes 60; search
            // distance is fixed at 1000.
            Pawn mate = CharizardKit.TeammateInAim(casterPawn, Mathf.Clamp(Cfg.AlakazamSwitchAngle.Value, 2f, 60f), 1000f);
            if (mate == null) { CharizardKit.Refund(this, "Ally Switch", "no teammate in that direction"); return; }

            // Both positions are captured before any move, because after the first teleport the
            // caster no longer stands at the origin.
            Vector3 a = casterPawn.transform.position;
            Vector3 b = mate.transform.position;

            casterPawn.NotifyTeleported();
            mate.NotifyTeleported();

            if (!CharizardKit.Teleport(casterPawn, b)) { CharizardKit.Refund(this, "Ally Switch", "the game didn't allow it yet"); return; }
            // If the teammate can't be moved, the caster is sent back to a so both players are not
            // left at b.
            if (!CharizardKit.Teleport(mate, a))
            {
                CharizardKit.Teleport(casterPawn, a);
                CharizardKit.Refund(this, "Ally Switch", "the game didn't allow it yet");
                return;
            }

            // The quaternion is not a rotation here: x, y and z carry position b and w is unused,
            // so clients can draw both ends.
            RpcPlayEffect(AllySwitchEffect, a, new Quaternion(b.x, b.y, b.z, 0f));
            Plugin.Log.LogInfo($"Ally Switch: {casterPawn.PlayerName} and {mate.PlayerName} swapped places.");
        }
        catch (Exception e) { Plugin.Log.LogError("Ally Switch failed: " + e); }
    }

    protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
    {
        if (effectType == AllySwitchEffect)
        {
            // Rebuilds the second position from the quaternion fields filled in OnSpellActivate.
            Vector3 other = new Vector3(rotation.x, rotation.y, rotation.z);
            // Only the blink starting at the caster's old spot carries the spell's start sound;
            // the reverse blink passes default.
            Fx.AlakazamBlink(position, other, spellData != null ? spellData.startEvent : default);
            Fx.AlakazamBlink(other, position, default);
            return;
        }
        // Any other effect code falls through to the base handler.
        base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
    }
}
