// Hydro Cannon for the Water Blastoise spell: BlastoiseCannonSpell.cs
// handles the activation, BlastoiseCannonRunner the pulses.
//
// Two barrels at shoulder height fire together along the aim. After a
// short warm-up, four pulses sweep both beam capsules; each pulse deals
// its share of the configured enemy, player and prop damage, and each
// thing is hit at most once per pulse.
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

internal static class BlastoiseCannon
{
    public const float WarmUp = 0.35f;  // seconds before the beam falls free

    /// <summary>
    /// Two points at shoulder height: 0.55 m either side of the centre and
    /// 0.45 m out along the flattened `dir`. Scales with the caster.
    /// </summary>
    public static void Muzzles(Transform root, Vector3 dir, out Vector3 left, out Vector3 right)
    {
        // The caster's height scale is held to 0.4–2.5 so that odd scales don't throw the muzzles
        // far off.
        float size = Mathf.Clamp(root.lossyScale.y, 0.4f, 2.5f);
        var forward = DomainHelpers.Flat(dir);
        // When the aim is nearly vertical its flattened length is almost zero, so the caster's
        // facing is used instead.
        if (forward.sqrMagnitude < 0.0001f) forward = DomainHelpers.Flat(root.forward);
        forward.Normalize();
        var size11 = size;
        var up = Vector3.up;
        // Cross(up, forward) points to the caster's right, so left sits at minus across.
        var across = Vector3.Cross(up, forward).normalized;
        // At scale 1 the muzzles are 1.75 m up, 0.45 m ahead and 1.1 m apart.
        var centre = root.position + up * 1.75f * size11 + forward * 0.45f * size11;
        left = centre - across * 0.55f * size11;
        right = centre + across * 0.55f * size11;
    }
}

/// <summary>
/// Server: after the warm-up, four evenly spaced pulses sweep both
/// capsules. One runner per activation; destroying it stops the sweep.
/// </summary>
internal class BlastoiseCannonRunner : MonoBehaviour
{
    private const int Pulses = 4;
    private NetworkIdentity caster;
    private Vector3 l0, l1, r0, r1;
    private float seconds;
    private float t;
    private int pulse;
    private int hits;

    public void Init(NetworkIdentity caster, Vector3 l0, Vector3 l1, Vector3 r0, Vector3 r1, float seconds)
    {
        this.caster = caster;
        this.l0 = l0; this.l1 = l1;
        this.r0 = r0; this.r1 = r1;
        this.seconds = seconds;
        RoundEvents.Started += Stop;
        RoundEvents.Ended += Stop;
    }

    private void Stop() { if (this != null) Destroy(gameObject); }

    private void Update()
    {
        if (!NetworkServer.active) { Destroy(gameObject); return; }
        t += Time.deltaTime; 
        try
        {
            // Pulse i fires at 0.4 + i·seconds/4; for 2 s that is 0.4, 0.9, 1.4 and 1.9. The loop
            // catches up on several pulses in one long frame.
            while (pulse < Pulses && t >= 0.4f + pulse * seconds / Pulses)
            {
                Pulse(pulse);
                pulse++;
            }
        }
        catch (Exception e) { Plugin.Log.LogError("Hydro Cannon pulse failed: " + e); pulse = Pulses; }
        if (pulse >= Pulses)
        {
            Plugin.Log.LogInfo($"Hydro Cannon: {hits} hit(s).");
            Destroy(gameObject);
        }
    }

    private void Pulse(int i)
    {
        // Each pulse deals its share of the configured total. Negative totals count as zero.
        int enemy = DagonMath.Share(Mathf.Max(0, Cfg.BlastoiseCannonEnemyDamage.Value), i, Pulses);
        int player = DagonMath.Share(Mathf.Max(0, Cfg.BlastoiseCannonPlayerDamage.Value), i, Pulses);
        int prop = DagonMath.Share(Mathf.Max(0, Cfg.BlastoiseCannonPropDamage.Value), i, Pulses);
        float forceShare = Mathf.Clamp(Cfg.BlastoiseCannonForce.Value, 0f, 80f);
        // Half the configured width is the capsule radius, held to 0.2–3 m.
        float radius = Mathf.Clamp(Cfg.BlastoiseCannonWidth.Value * 0.5f, 0.2f, 3f);
        // A fresh set each pulse means a thing caught by both capsules is struck once per pulse
        // but again on the next pulse.
        var done = new HashSet<UnityEngine.Object>();
        var caught = Combat.GatherCapsule(caster, l0, l1, radius, Combat.BreakValuables);
        caught.AddRange(Combat.GatherCapsule(caster, r0, r1, radius, Combat.BreakValuables));
        // The push follows the average of the two beam directions.
        var dir = (l1 - l0 + (r1 - r0)).normalized;
        foreach (var v in caught)
        {
            var key = v.Key;
            if (key == null || !done.Add(key)) continue;
            if (v.Npc != null) v.Npc.CollisionHitThisFrame = false;
            // The push is tilted slightly upward.
            if (Combat.Strike(v, caster, (dir + Vector3.up * 0.2f).normalized,
                              enemy, player, prop, forceShare)) hits++;
        }
    }

    private void OnDestroy()
    {
        RoundEvents.Started -= Stop;
        RoundEvents.Ended -= Stop;
    }
}
