using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

// ---------------- Flash Rasengan ---------------

// ---------------- server-side state for the flash rasengan ---------------

// ---------------- client-side drop from above ---------------

/// <summary>
/// On the local player's client, makes the caster briefly invulnerable and, when they were set above the monster,
/// holds them in the air for a moment and then drives them straight down until they land on something or time runs out.
/// </summary>
[DefaultExecutionOrder(-1000)]
internal class MinatoFlashMove : MonoBehaviour
{
    private Pawn pawn;
    private Rigidbody body;
    private ControllerMovementComponent movement;
    private float t;

    public static void Begin(Pawn pawn, bool above)
    {
        if (pawn == null) return;
        // Invulnerability covers the 1.3 s drop plus a second, even when there is no drop.
        if (pawn.Hurtbox != null) pawn.Hurtbox.InvulnerableTime = Time.time + MaxTime + 1f;
        if (!above) return;
        // A repeat cast reuses the component and restarts its timers.
        var mv = pawn.GetComponent<MinatoFlashMove>() ?? pawn.gameObject.AddComponent<MinatoFlashMove>();
        mv.Setup(pawn);
    }

    private void Setup(Pawn pawn)
    {
        this.pawn = pawn;
        body = pawn.ControllerStateMachine != null ? pawn.ControllerStateMachine.Rigidbody : null;
        movement = pawn.ControllerStateMachine != null && pawn.ControllerStateMachine.MoveJumpState != null
            ? pawn.ControllerStateMachine.MoveJumpState.MovementComponent : null;
        t = 0f;
        landed = false;
        stuckFor = 0f;
    }

    private const float Hang = 0.22f;       // a moment in the air before the drop
    private const float SlamSpeed = 20f;
    private const float MaxTime = 1.3f;

    private bool landed;
    private float landedAt;
    private float stuckFor;

    private void FixedUpdate()
    {
        if (pawn == null || body == null || pawn.IsDead) { Destroy(this); return; }
        t += Time.fixedDeltaTime;

        if (body.isKinematic)
        {
            // Something else has taken the body over; give up shortly rather than fight it.
            stuckFor += Time.fixedDeltaTime;
            if (stuckFor > 0.2f || t >= MaxTime) Destroy(this);
            return;
        }
        // After landing the component stays 0.1 s more, then hands control back.
        if (landed) { if (t > landedAt + 0.1f) Destroy(this); return; }   // a beat on the ground before carrying on

        var target = Vector3.zero;
        if (t >= Hang)
        {
            if (OnSomething() || t >= MaxTime) { Land(); return; }
            target = Vector3.down * SlamSpeed;
        }
        body.linearVelocity = target;
        try
        {
            if (movement != null)
            {
                // The controller's walking goal is zeroed so it does not pull against the set
                // velocity.
                movement._goalVel = Vector3.zero;                                      // no walking momentum of its own
                if (movement._groundingComponent != null) movement._groundingComponent.ForceUngrounded();
            }
        }
        catch (Exception) { movement = null; }
        // Gravity is cancelled so the body holds still while hanging and falls at exactly
        // SlamSpeed.
        if (body.useGravity) body.AddForce(-Physics.gravity, ForceMode.Acceleration);   // cancel gravity; the velocity is set directly
    }

    private bool OnSomething()
    {
        // The probe looks 1.5 steps ahead: at 50 Hz, 0.3 + 20 × 0.02 × 1.5 = 0.9, so the fall
        // stops before passing through a floor.
        float drop = 0.3f + SlamSpeed * Time.fixedDeltaTime * 1.5f;
        foreach (var h in Physics.RaycastAll(body.position + Vector3.up * 0.25f, Vector3.down, drop, ~0, QueryTriggerInteraction.Ignore))
        {
            if (h.collider == null) continue;
            if (h.collider.transform.IsChildOf(pawn.transform)) continue;   // their own body
            if (Combat.IsPlayerRagdoll(h.collider)) continue;
            return true;
        }
        return false;
    }

    private void Land()
    {
        landed = true;
        landedAt = t;
        body.linearVelocity = Vector3.zero;
        try { if (movement != null) movement._goalVel = Vector3.zero; } catch (Exception) { }
    }
}

// ---------------- delayed burst ---------------

/// <summary>A burst left behind to go off a moment later. Server only.</summary>
internal class DelayedBlast : MonoBehaviour
{
    private NetworkIdentity caster;
    private Vector3 point;
    private float at;
    private float radius;
    private int npcDamage, playerDamage, propDamage;
    private float force;
    private string label;

    public void Init(NetworkIdentity caster, Vector3 point, float delay, float radius, int npcDamage, int playerDamage, int propDamage, float force, string label)
    {
        this.caster = caster;
        this.point = point;
        this.radius = radius;
        this.npcDamage = npcDamage;
        this.playerDamage = playerDamage;
        this.propDamage = propDamage;
        this.force = force;
        this.label = label;
        at = Time.time + delay;
    }

    private void Update()
    {
        if (!NetworkServer.active) { Destroy(gameObject); return; }
        if (Time.time < at) return;
        try
        {
            // The fixed 0.3 is passed where the rasengan's shockwave passes 0.8.
            int area = Combat.BlastArea(caster, point, radius, npcDamage, playerDamage, propDamage, force, 0.3f);
            Plugin.Log.LogInfo(label + " hit " + area + " thing(s).");
        }
        catch (Exception ex) { Plugin.Log.LogError(label + " failed: " + ex); }
        // The burst goes off once, and the object is removed whether it succeeded or failed.
        Destroy(gameObject);
    }
}
