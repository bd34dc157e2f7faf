// The "Roar, Zabimaru" spell.
// The server aims from the caster, starts a ZabimaruRunner for the hits
// and sends the sweep effect (7801); each hit sends a hit effect (7802).
//
// ZABIMARU
//   A blade sweeps the configured arc in front of the caster once. Every
//   victim inside the arc and reach, and not behind a wall, is struck at
//   the moment the blade passes its angle.
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

internal static class ZabimaruTiming
{
    /// <summary>
    /// Windup plus Sweep is 0.62 s, the boundary used in Angle and by the runner's end check.
    /// </summary>
    public const float Windup = 0.26f, Sweep = 0.36f, Recover = 0.42f;
    /// <summary>
    /// Overdraw is how many degrees past the starting edge the blade winds back before the sweep.
    /// </summary>
    public const float Overdraw = 22f, SegmentLag = 0.018f, Total = 1.24f;

    // Cosine ease-in-out
    public static float Ease(float k)
    {
        k = Mathf.Clamp01(k);
        // Maps 0 to 0, 0.5 to 0.5 and 1 to 1, slow at both ends.
        return (1f - Mathf.Cos(Mathf.PI * k)) * 0.5f;
    }

    public static float InverseEase(float e)
    {
        // Undoes Ease on [0,1]: from e = (1 − cos πk)/2 it follows that k = acos(1 − 2e)/π.
        return Mathf.Acos(1f - 2f * Mathf.Clamp01(e)) / Mathf.PI;
    }

    // Blade angle over time: wind-up past the start, sweep across, recover
    public static float Angle(float time, float half)
    {
        float over = half + Overdraw;
        if (time <= 0f) return half;
        // During the wind-up the blade moves from +half out to half + Overdraw.
        if (time < Windup) return Mathf.Lerp(half, over, Ease(time / Windup));
        // The sweep runs from the overdrawn angle to −half with Ease over Sweep seconds.
        if (time < 0.62f) return Mathf.Lerp(over, -half, Ease((time - Windup) / Sweep));
        float r = Mathf.Clamp01((time - Windup - Sweep) / Recover);
        // After the sweep, the blade dips briefly past −half and settles back; at r = 0.5 it is 5°
        // beyond, and at r = 1 it is exactly −half.
        return -half - 10f * Mathf.Sin(r * Mathf.PI) * (1f - r);
    }

    // The moment the sweep reaches the given angle, plus a short lag
    public static float HitTime(float angle, float half)
    {
        float over = half + Overdraw;
        // e is how far along the sweep, from over to −half, the angle lies; for a 90° arc (half
        // 45, over 67), angle 0 gives e = 67/112 ≈ 0.60.
        float e = (over - angle) / Mathf.Max(1f, over + half);
        // Continuing that example: InverseEase(0.60) ≈ 0.563, so the hit comes at 0.26 + 0.203 +
        // 0.054 ≈ 0.52 s; angle −45 lands at 0.674 s, after the 0.62 s sweep.
        return Windup + InverseEase(e) * Sweep + 0.054f;
    }
}

public class BleachZabimaruSpell : YAPYAP.Spell
{
    private const int EffectSweep = Fx.ZabimaruCode;
    private const int EffectHit = Fx.ZabimaruHitCode;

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
            PokeAim.Get(casterPawn, out _, out var rawDir);
            // Flattened so the arc is measured around the vertical, whatever the aim's pitch.
            var dir = DomainHelpers.Flat(rawDir);

            float reach = Mathf.Clamp(Cfg.ZabimaruReach.Value, 2f, 15f);
            float arc = Mathf.Clamp(Cfg.ZabimaruArc.Value, 30f, 300f);
            // Returns how many victims were scheduled; the hits themselves land later in the
            // runner's Update.
            int n = ZabimaruRunner.Begin(
                this, casterPawn, NetworkcasterIdentity, dir, reach, arc);

            var yaw = Quaternion.LookRotation(dir).eulerAngles.y;
            // The quaternion carries the facing yaw, reach and arc in x, y and z for the client
            // effect.
            RpcPlayEffect((SpellEffectType)EffectSweep,
                          casterPawn.transform.position,
                          new Quaternion(yaw, reach, arc, 0));
            Plugin.Log.LogInfo($"Roar, Zabimaru: {n} thing(s) in the sweep.");
        }
        catch (Exception e) { Plugin.Log.LogError("Roar Zabimaru failed: " + e); }
    }

    /// <summary>SERVER: relayed to the clients so the struck get their marks (7802).</summary>
    public void SvHitFx(Vector3 at, Vector3 dir)
    {
        // The knock direction goes in the quaternion's x, y, z, and w is unused.
        RpcPlayEffect((SpellEffectType)EffectHit, at,
                      new Quaternion(dir.x, dir.y, dir.z, 0));
    }

    protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
        SpellEffectType effectType, Vector3 position, Quaternion rotation)
    {
        int t = (int)effectType;
        if (t == EffectSweep)
        {
            var caster = NetworkcasterIdentity != null ? NetworkcasterIdentity.transform : null;
            Fx.Zabimaru(this, caster, position, rotation.x, rotation.y, rotation.z);
            return;
        }
        if (t == EffectHit)
        {
            Fx.ZabimaruHit(position, new Vector3(rotation.x, rotation.y, rotation.z),
                           spellData != null ? spellData.impactEvent : default);
            return;
        }
        base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
    }
}

/// <summary>SERVER: the sweep — victims due at their moment in it, each hit
/// once, through Combat.Strike.</summary>
internal class ZabimaruRunner : MonoBehaviour
{
    /// <summary>
    /// One scheduled hit: the victim, the sweep time at which it is struck, and its knock
    /// direction.
    /// </summary>
    private class Pending { public Combat.Victim Victim; public float At; public Vector3 Dir; }

    private BleachZabimaruSpell spell;
    private NetworkIdentity caster;
    private readonly List<Pending> pending = new List<Pending>();
    private float t;
    /// <summary>
    /// effects caps the hit effects sent at 8 per sweep.
    /// </summary>
    private int hits, effects;

    public static int Begin(BleachZabimaruSpell spell, Pawn pawn, NetworkIdentity caster,
                            Vector3 forward, float reach, float arc)
    {
        var host = new GameObject("MOD_ZabimaruRunner");
        var runner = host.AddComponent<ZabimaruRunner>();
        runner.spell = spell;
        runner.caster = caster;
        float half = arc * 0.5f;
        var t = pawn.transform;
        var origin = t.position + Vector3.up * 1.1f;

        // Gathers 0.8 m beyond reach to allow for a victim's width, then filters by flat distance,
        // height and angle.
        foreach (var v in Combat.GatherSphere(caster, origin, reach + 0.8f, Combat.BreakValuables))
        {
            var delta = v.Point - origin;
            var flat = new Vector3(delta.x, 0, delta.z);
            float dist = flat.magnitude;
            if (dist > reach + 0.8f) continue;
            // Keeps only victims between 2.2 m below and 2.6 m above the origin, which sits 1.1 m
            // above the caster's feet.
            if (delta.y > 2.6f || delta.y < -2.2f) continue;
            // Within 0.5 m horizontally the angle is treated as 0, and the slack below becomes
            // 90°, so anything that close is always in the arc.
            float ang = dist < 0.5f ? 0f : Vector3.SignedAngle(forward, flat, Vector3.up);
            // Extra angular slack for a victim's width, shrinking with distance
            float slack = dist > 0.5f ? Mathf.Rad2Deg * Mathf.Atan2(0.6f, dist) : 90f;
            // At 2 m the slack is atan2(0.6, 2) ≈ 16.7°, so a 90° arc accepts |ang| up to about
            // 61.7°.
            if (Mathf.Abs(ang) > half + slack) continue;
            if (Combat.BlockedByWall(origin, v.Point, t, v.Root)) continue;
            var where = dist > 0.01f ? flat / dist : forward;
            // The knock leans outward, up, and mostly toward −Cross(up, where), which in Unity is
            // the caster's left, the way the blade travels from + to − angles.
            var dir = (where * 0.55f + (-Vector3.Cross(Vector3.up, where)) * 0.8f + Vector3.up * 0.25f).normalized;
            // The angle is clamped so victims let in only by the slack are struck at the edge of
            // the sweep.
            runner.pending.Add(new Pending { Victim = v, At = ZabimaruTiming.HitTime(Mathf.Clamp(ang, -half, half), half), Dir = dir });
        }
        return runner.pending.Count;
    }

    private void Update()
    {
        if (!NetworkServer.active) { Destroy(gameObject); return; }
        t += Time.deltaTime;
        try
        {
            // Walks backward so RemoveAt does not skip the next entry.
            for (int i = pending.Count - 1; i >= 0; i--)
            {
                var p = pending[i];
                if (t < p.At) continue;
                // Removed before striking, so a victim is struck at most once even if Strike
                // fails; an exception clears every pending hit.
                pending.RemoveAt(i);
                if (Combat.Strike(p.Victim, caster, p.Dir, Cfg.ZabimaruEnemyDamage.Value,
                                  Cfg.ZabimaruPlayerDamage.Value, Cfg.ZabimaruPropDamage.Value,
                                  Cfg.ZabimaruForce.Value))
                {
                    hits++;
                    // Effects are sent only for victims with no Body, and at most 8 of them.
                    if (spell != null && effects < 8 && p.Victim.Body == null)
                    {
                        effects++;
                        spell.SvHitFx(p.Victim.Npc != null ? p.Victim.Npc.CenterPosition : p.Victim.Point, p.Dir);
                    }
                }
            }
        }
        catch (Exception e) { Plugin.Log.LogError("Roar Zabimaru failed: " + e); pending.Clear(); }

        // Waits for both the sweep time and an empty list, because late victims can fall due after
        // 0.62 s.
        if (pending.Count == 0 && t > 0.62f)
        {
            if (hits > 0) Plugin.Log.LogInfo($"Roar, Zabimaru hit {hits} thing(s).");
            Destroy(gameObject);
        }
    }
}
