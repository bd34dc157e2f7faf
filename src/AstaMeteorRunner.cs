/*
 * Watches the caster after a Black Meteorite leap on the server, using a temporary GameObject that
 * checks every frame whether they have landed and then applies one area smash. Begin makes the
 * caster invulnerable and subscribes to round start and end so the runner is destroyed between
 * rounds; OnDestroy unsubscribes and releases the invulnerability lock. Landing is judged from
 * height above the floor and time elapsed, with a hard cap of 1.8 s.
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

internal class AstaMeteorRunner : MonoBehaviour
{
    private AstaMeteorSpell spell;
    private Pawn caster;
    private NetworkIdentity casterId;
    private float t, startY, maxY;
    private bool landed, locked;
    private const float MaxTime = 1.8f;

    public static void Begin(AstaMeteorSpell spell, Pawn caster, NetworkIdentity casterId)
    {
        AstaMeteorRunner r = new GameObject("MOD_AstaMeteor").AddComponent<AstaMeteorRunner>();
        r.spell = spell;
        r.caster = caster;
        r.casterId = casterId;
        r.startY = caster.transform.position.y;
        r.maxY = r.startY;
        if (caster.Hurtbox != null)
        {
            caster.Hurtbox.SvIncreaseInvulnerableLocks();
            // The invulnerable window is the cap plus 0.6 s, which is 2.4 s from now.
            caster.Hurtbox.InvulnerableTime = Time.time + MaxTime + 0.6f;
            // Records that a lock was taken, so OnDestroy releases one only in that case.
            r.locked = true;
        }
        RoundEvents.Started += r.Stop;
        RoundEvents.Ended += r.Stop;
    }

    private void Stop() { if (this != null) Destroy(gameObject); }

    private void Update()
    {
        // The runner is destroyed on the frame after the smash, or as soon as the server stops or
        // the caster is gone or dead.
        if (!NetworkServer.active || caster == null || caster.IsDead || landed)
        {
            Destroy(gameObject);
            return;
        }

        t += Time.deltaTime;
        Vector3 p = caster.transform.position;
        maxY = Mathf.Max(maxY, p.y);

        Vector3 floor = Combat.FloorBelow(p + Vector3.up * 0.3f, caster.transform, 6f);
        // The caster counts as grounded within 0.55 m of the floor found up to 6 m below a point
        // 0.3 m above the feet.
        bool onGround = p.y - floor.y < 0.55f;
        // Stalled means that after 0.25 s the caster has risen over 0.35 m and then dropped 0.2 m
        // below the peak; for example, start 0, peak 1.0 and now 0.7 counts.
        bool stalled = t > 0.25f && maxY - startY > 0.35f && p.y < maxY - 0.2f;
        // Smashes when landing after a rise, when grounded after 0.9 s (for leaps that never rose
        // much), or at 1.8 s regardless, using the caster's position if still airborne.
        if ((stalled && onGround) || (onGround && t > 0.9f) || t >= MaxTime)
            Smash(onGround ? floor : p);
    }

    private void Smash(Vector3 floor)
    {
        // Set first, so Update tears the runner down on the next frame even if the smash throws.
        landed = true;
        try
        {
            // The bonus scales enemy and prop damage; player damage is not scaled.
            float bonus = AstaFormRunner.Bonus(caster);
            float radius = Mathf.Clamp(Cfg.AstaMeteorRadius.Value, 1f, 15f);
            int npcDamage = Mathf.RoundToInt(Mathf.Max(0, Cfg.AstaMeteorEnemyDamage.Value) * bonus);
            int plDamage = Mathf.Max(0, Cfg.AstaMeteorPlayerDamage.Value);
            int propDamage = Mathf.RoundToInt(Mathf.Max(0, Cfg.AstaMeteorPropDamage.Value) * bonus);
            int hits = Combat.SmashArea(casterId, floor, radius, npcDamage, plDamage, propDamage, 16f, 0.7f);
            if (spell != null) spell.SvImpact(floor, radius);
            Plugin.Log.LogInfo($"Black Meteorite landed, hitting {hits} thing(s).");
        }
        catch (Exception e) { Plugin.Log.LogError("Black Meteorite smash failed: " + e); }
    }

    private void OnDestroy()
    {
        RoundEvents.Started -= Stop;
        RoundEvents.Ended -= Stop;
        // Releases a lock only if Begin actually took one.
        if (!locked) return;
        try
        {
            if (caster != null && caster.Hurtbox != null) caster.Hurtbox.SvDecreaseInvulnerableLocks();
        }
        catch (Exception) { }
    }
}
