/*
 * Places a temporary wall in front of the caster. On the server, OnSpellActivate flattens the aim
 * and measures the free space ahead. It then drops the wall's centre onto the floor just short of
 * any obstacle, refunding the cast when less than 1.2 m of room is found. Yaw, duration, width and
 * height travel to clients in the quaternion's four fields through RpcPlayEffect, and the client
 * handler starts the wall visual and the start sound.
 */
using BepInEx;
using BepInEx.Logging;
using FMODUnity;
using HarmonyLib;
using Mirror;
using System;
using System.Linq;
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
/// REFLECT creates a wall in front of the caster.
/// </summary>
public class AlakazamReflectSpell : Spell
{
    private const SpellEffectType ReflectEffect = (SpellEffectType)Fx.AlakazamReflectCode;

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
            Vector3 aim; PokeAim.Get(casterPawn, out _, out aim);
            Vector3 dir = DomainHelpers.Flat(aim);
            // A near-zero flat aim, such as looking straight up or down, falls back to the body's
            // forward direction so Normalize has a usable vector.
            if (dir.sqrMagnitude < 0.0001f) dir = DomainHelpers.Flat(casterPawn.transform.forward);
            dir.Normalize();
            Vector3 origin = casterPawn.transform.position;
            // The look-ahead distance is clamped to 1–10 m.
            float look = Mathf.Clamp(Cfg.AlakazamReflectDistance.Value, 1f, 10f);
            // Free space is probed from 1 m above the feet with a 0.3 radius, passing the caster's
            // transform so the caster's own body is not treated as the obstacle.
            float free = Combat.FreeDistance(origin + Vector3.up, dir, look, 0.3f, casterPawn.transform);
            if (free < 1.2f) { CharizardKit.Refund(this, "Reflect", "no room in front of you for the wall"); return; }

            // The wall sits 0.2 m short of the obstacle but never closer than 0.8 m. For example,
            // free = 5 places it 4.8 m ahead and free = 1.2 places it 1.0 m ahead. The point is
            // raised 1 m and then snapped to the floor within 3 m below.
            Vector3 center = Combat.FloorBelow(
                origin + dir * Mathf.Max(0.8f, free - 0.2f) + Vector3.up,
                casterPawn.transform, 3f);
            // Only the yaw is kept, so the wall stands upright and faces along the flattened aim.
            float yaw = Quaternion.LookRotation(dir).eulerAngles.y;
            float seconds = Mathf.Clamp(Cfg.AlakazamReflectSeconds.Value, 1f, 60f);
            float width = Mathf.Clamp(Cfg.AlakazamReflectWidth.Value, 1f, 12f);
            float height = Mathf.Clamp(Cfg.AlakazamReflectHeight.Value, 1f, 8f);

            // The quaternion is a parameter bundle: x holds yaw, y seconds, z width and w height.
            RpcPlayEffect(ReflectEffect, center, new Quaternion(yaw, seconds, width, height));
            Plugin.Log.LogInfo($"Reflect: a {width:0.#} m glass wall for {seconds:0}s.");
        }
        catch (Exception e) { Plugin.Log.LogError("Reflect failed: " + e); }
    }

    protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
    {
        if (effectType == ReflectEffect)
        {
            // Unpacks the fields in the same order the server packed them.
            AlakazamWallFx.Begin(position, rotation.x, rotation.y, rotation.z, rotation.w);
            Fx.PlaySound(spellData != null ? spellData.startEvent : default, position);
            return;
        }
        base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
    }
}
