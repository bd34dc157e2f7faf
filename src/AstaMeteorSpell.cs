/*
 * Starts the Black Meteorite leap on the server and plays its visuals on clients. OnSpellActivate
 * hands landing detection and damage to AstaMeteorRunner and broadcasts the leap effect. The
 * runner later calls SvImpact, which broadcasts the impact. The effect override moves the owning
 * client along the flat aim and draws the trail, or plays the impact at the floor point.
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
/// BLACK METEORITE leaps along the aim while invulnerable and smashes the ground where the caster lands.
/// </summary>
public class AstaMeteorSpell : Spell
{
    private const SpellEffectType MeteorEffect = (SpellEffectType)Fx.AstaMeteorLeapCode;
    private const SpellEffectType MeteorImpactEffect = (SpellEffectType)Fx.AstaMeteorImpactCode;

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
            // The leap strength is clamped to 0–12.
            float leap = Mathf.Clamp(Cfg.AstaMeteorLeap.Value, 0f, 12f);
            casterPawn.NotifyTeleported();
            AstaMeteorRunner.Begin(this, casterPawn, NetworkcasterIdentity);
            // The quaternion packs the flat aim's x and z into x and y, the leap into z, and the
            // caster netId into w.
            RpcPlayEffect(MeteorEffect, casterPawn.transform.position,
                new Quaternion(flat.x, flat.z, leap, casterPawn.netId));
        }
        catch (Exception e) { Plugin.Log.LogError("Black Meteorite failed: " + e); }
    }

    /// <summary>
    /// Called by AstaMeteorRunner when the smash lands; the radius travels in q.x.
    /// </summary>
    public void SvImpact(Vector3 floor, float radius)
    {
        RpcPlayEffect(MeteorImpactEffect, floor, new Quaternion(radius, 0f, 0f, 0f));
    }

    protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
    {
        if (effectType == MeteorEffect)
        {
            // Looks up the pawn from the id in w, passing the spell's own caster pawn, or null, as
            // the second argument.
            Pawn p = Who.Named(rotation.w, NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null);
            // Only the client that owns the pawn drives its movement; the trail call runs on every
            // client.
            if (p != null && p.isLocalPlayer)
                BodySlamMove.Begin(p, new Vector3(rotation.x, 0f, rotation.y), rotation.z);
            Fx.AstaMeteorTrail(p);
            return;
        }
        if (effectType == MeteorImpactEffect)
        {
            // The impact uses the spell's impactEvent sound, sized by the radius from q.x.
            Fx.AstaMeteorImpact(position, rotation.x, spellData != null ? spellData.impactEvent : default);
            return;
        }
        base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
    }
}
