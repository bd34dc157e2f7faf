/*
 * Defines five hero spells on HeroSpell. Each overrides Cast to do its work and OnFx to play its
 * visuals when its effect code arrives. Cast usually reads clamped config values, applies damage
 * or healing, and calls Send with a code and a quaternion whose fields carry net ids, sizes or a
 * second position rather than a rotation. OnFx returns false for codes it does not own. The United
 * spell also schedules a delayed smash with HeroKit.Later and, on the caster's own client, runs a
 * two-stage leap through AllMightLeap.
 */
using BepInEx;
using BepInEx.Bootstrap;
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
/// TEXAS SMASH is a long punch with high knockback.
/// </summary>
public class AllMightTexasSpell : HeroSpell
{
    private const int TexasCode = Fx.AllMightTexasCode;

    protected override string Label => "Texas Smash";

    protected override void Cast()
    {
        Vector3 aim, flat; Aim(out aim, out flat);
        Transform t = casterPawn.transform;
        // The punch starts 1.2 m above the feet, and the obstacle probe uses 40% of the width as
        // its radius, so width 2 probes with 0.8.
        Vector3 start = t.position + Vector3.up * 1.2f;
        float reach = Mathf.Clamp(Cfg.AllMightTexasRange.Value, 2f, 50f);
        float width = Mathf.Clamp(Cfg.AllMightTexasWidth.Value, 0.3f, 6f);
        float free = Combat.FreeDistance(start, flat, reach, width * 0.4f, t);
        // The end point stops at the first obstacle but is always at least 1 m out, even when the
        // path is blocked immediately.
        Vector3 end = start + flat * Mathf.Max(1f, free);

        HeroUtil.Sweep(NetworkcasterIdentity, start, end, width,
            Mathf.Max(0, Cfg.AllMightTexasEnemyDamage.Value), Mathf.Max(0, Cfg.AllMightTexasPlayerDamage.Value), Mathf.Max(0, Cfg.AllMightTexasPropDamage.Value),
            Mathf.Clamp(Cfg.AllMightTexasForce.Value, 0f, 60f), 0.25f);
        // The caster's netId in x lets OnFx find the pawn through Named; the width in y sizes the
        // visual.
        Send(TexasCode, end, new Quaternion(casterPawn.netId, width, 0f, 0f));
    }

    protected override bool OnFx(int code, Vector3 pos, Quaternion q)
    {
        if (code != TexasCode) return false;
        // If the caster can't be resolved on this client, the visual is skipped, but returning
        // true still claims the code.
        Pawn p = Named(q.x);
        if (p != null) Fx.AllMightWindPunch(p, pos, q.y, Impact);
        return true;
    }
}

/// <summary>
/// CAROLINA SMASH sends a close wind punch direct where the caster is aiming.
/// </summary>
public class AllMightCarolinaSpell : HeroSpell
{
    private const int CarolinaCode = Fx.AllMightCarolinaCode;

    protected override string Label => "Carolina Smash";

    protected override void Cast()
    {
        Vector3 aim, flat; Aim(out aim, out flat);
        float reach = Mathf.Clamp(Cfg.AllMightCarolinaReach.Value, 1f, 10f);
        Vector3 fwd = HeroKit.Flat(flat);
        // The smash centre sits 60% of reach ahead at 1.1 m height, and its radius is also 60% of
        // reach; for example, reach 5 gives radius 3 centred 3 m ahead. Force is fixed at 7.
        Vector3 c = casterPawn.transform.position + Vector3.up * 1.1f + fwd * reach * 0.6f;
        HeroUtil.Smash(NetworkcasterIdentity, c, reach * 0.6f,
            Mathf.Max(0, Cfg.AllMightCarolinaEnemyDamage.Value), Mathf.Max(0, Cfg.AllMightCarolinaPlayerDamage.Value), Mathf.Max(0, Cfg.AllMightCarolinaPropDamage.Value),
            7f, 0.2f);
        // The flat direction travels as x and z in q.x and q.y, with reach in q.z; OnFx rebuilds
        // the direction with y = 0.
        Send(CarolinaCode, c, new Quaternion(fwd.x, fwd.z, reach, casterPawn.netId));
    }

    protected override bool OnFx(int code, Vector3 pos, Quaternion q)
    {
        if (code != CarolinaCode) return false;
        Fx.AllMightCross(pos, new Vector3(q.x, 0f, q.y), q.z, Impact);
        return true;
    }
}

/// <summary>
/// NOW I AM HERE finds the team mate most in need and arrives beside them.
/// A flat space near them is found by shifting the arrival so the player lands beside rather than inside.
/// </summary>
public class AllMightHereSpell : HeroSpell
{
    private const int HereCode = Fx.AllMightHereCode;
    private const int StreakCode = Fx.AllMightHereFromCode;

    protected override string Label => "Now I Am Here";

    protected override void Cast()
    {
        float reach = Mathf.Clamp(Cfg.AllMightHereRange.Value, 2f, 150f);
        Pawn target = null;
        // Lowest score wins. Health fraction is weighted by 1000, so health dominates and distance
        // mostly breaks near-ties. For example, a mate at 40% and 50 m scores 450 and beats a mate
        // at 50% and 5 m, who scores 505.
        float bestScore = float.MaxValue;
        Vector3 from = casterPawn.transform.position;
        foreach (Pawn p in ShadowHelpers.Players())
        {
            if (!HeroUtil.IsMate(casterPawn, p) || p.Hurtbox == null) continue;
            float d = Vector3.Distance(p.transform.position, from);
            if (d > reach) continue;
            // Zero MaxHealth counts as full health, which avoids dividing by zero.
            float hp = p.Hurtbox.MaxHealth > 0 ? (float)p.Hurtbox.Health / p.Hurtbox.MaxHealth : 1f;
            float score = hp * 1000f + d;
            if (score < bestScore) { bestScore = score; target = p; }
        }
        if (target == null) { Refund("no teammate in range"); return; }

        // Candidate spots lie 1.3 m from the target, tried in this order: the caster's side, the
        // two perpendicular sides, then behind. A spot is skipped if a wall separates it from the
        // target or no floor lies within 1.5 m.
        Vector3 dir = HeroKit.Flat(from - target.transform.position);
        Vector3 dest = target.transform.position;
        bool found = false;
        foreach (Vector3 s in new[] { dir, Vector3.Cross(Vector3.up, dir), -Vector3.Cross(Vector3.up, dir), -dir })
        {
            Vector3 c = target.transform.position + s * 1.3f;
            Vector3 floor;
            if (Combat.BlockedByWall(target.transform.position + Vector3.up, c + Vector3.up, target.transform, null)) continue;
            if (!Decoys.OnFloor(c, 1.5f, out floor)) continue;
            dest = floor; found = true; break;
        }
        // With no side spot, the floor under the target itself, within 2 m, is the last resort;
        // the cast is refunded only if that also fails.
        if (!found && !Decoys.OnFloor(target.transform.position, 2f, out dest))
        {
            Refund("no room beside " + target.PlayerName);
            return;
        }

        float hold = Mathf.Clamp(Cfg.AllMightHereShieldSeconds.Value, 0f, 30f);
        // The origin is saved before the teleport so the streak effect can start from the old
        // spot.
        Vector3 origin = casterPawn.transform.position;
        casterPawn.SvTeleport(dest, false, true);
        if (hold > 0f)
        {
            PlayerShield.Add(target, "AllMightHere", hold);
            PlayerShield.Add(casterPawn, "AllMightHere", hold);
        }
        // Two effects go out. The first is the arrival at dest, carrying both net ids and the
        // shield time. The second is a streak from the origin whose quaternion carries dest.
        Send(HereCode, dest, new Quaternion(casterPawn.netId, target.netId, hold, 0f));
        Send(StreakCode, origin, new Quaternion(dest.x, dest.y, dest.z, 0f));
        Plugin.Log.LogInfo($"Now I Am Here: {casterPawn.PlayerName} is beside {target.PlayerName}.");
    }

    protected override bool OnFx(int code, Vector3 pos, Quaternion q)
    {
        if (code == HereCode)
        {
            // The target id is rounded back to an integer before lookup, since it travelled as a
            // float.
            Fx.AllMightArrive(Named(q.x), SakuraHeal.PawnById((uint)Mathf.RoundToInt(q.y)), pos, q.z, CastSound);
            return true;
        }
        if (code == StreakCode) { Fx.AllMightStreak(pos, new Vector3(q.x, q.y, q.z)); return true; }
        return false;
    }
}

/// <summary>SMILE BRIGHT is a wide heal and morale pulse for the caster and nearby players.</summary>
public class AllMightSmileSpell : HeroSpell
{
    private const int SmileCode = Fx.AllMightSmileCode;

    protected override string Label => "Smile Bright";

    protected override void Cast()
    {
        float radius = Mathf.Clamp(Cfg.AllMightSmileRadius.Value, 1f, 50f);
        int heal = Mathf.Max(0, Cfg.AllMightSmileHealth.Value);
        float shield = Mathf.Clamp(Cfg.AllMightSmileSeconds.Value, 0f, 60f);
        Vector3 center = casterPawn.transform.position;
        int count = 0;
        foreach (Pawn p in ShadowHelpers.Players())
        {
            // Skips null and dead pawns and any pawn that has a PawnAIFollower component.
            if (p == null || p.IsDead || p.GetComponent<PawnAIFollower>() != null) continue;
            // The caster is exempt from the radius check; others are compared by squared distance,
            // which avoids a square root.
            if (p != casterPawn && (p.transform.position - center).sqrMagnitude > radius * radius) continue;
            HeroKit.Heal(p, heal);
            if (shield > 0f) KirishimaSteady.Add(p, "AllMightSmile", shield);
            count++;
        }
        Send(SmileCode, center, new Quaternion(casterPawn.netId, radius, 0f, 0f));
        Plugin.Log.LogInfo($"Smile Bright: {count} player(s) cheered up.");
    }

    protected override bool OnFx(int code, Vector3 pos, Quaternion q)
    {
        if (code != SmileCode) return false;
        Fx.AllMightSmile(pos, q.y, CastSound);
        return true;
    }
}

/// <summary>
/// UNITED STATES OF SMASH leaps first and then falls.
/// </summary>
public class AllMightUnitedSpell : HeroSpell
{
    private const int UnitedCode = Fx.AllMightLeapCode;
    private const int CraterCode = Fx.AllMightBlastCode;

    protected override string Label => "United States Of Smash";

    protected override void Cast()
    {
        Vector3 aim, flat; Aim(out aim, out flat);
        float jump = Mathf.Clamp(Cfg.AllMightUnitedLeap.Value, 0f, 30f);
        Vector3 land = casterPawn.transform.position;
        Vector3 near;
        // The caster leaps only when the configured distance exceeds 1 m and DashPoint yields a
        // point; otherwise they come down where they stand.
        if (jump > 1f && HeroKit.DashPoint(casterPawn, flat, jump, out near)) land = near;

        // Apex height is the headroom above the path midpoint, probed from 1.8 m up within 4 m,
        // minus 0.4 clearance and clamped to 0.3–3.5. For example, 2 m of headroom gives an apex
        // of 1.6.
        float air = Mathf.Clamp(Combat.HeadroomAbove(Vector3.Lerp(
            casterPawn.transform.position, land, 0.5f) + Vector3.up * 1.8f, casterPawn.transform, 4f) - 0.4f, 0.3f, 3.5f);
        // The 1.5 s shield outlasts the 0.9 s flight before the delayed smash.
        PlayerShield.Add(casterPawn, "AllMightUnited", 1.5f);
        // Values are copied into locals so the delayed callback uses those captured at cast time.
        Pawn self = casterPawn;
        NetworkIdentity caster = NetworkcasterIdentity;
        float radius = Mathf.Clamp(Cfg.AllMightUnitedRadius.Value, 1f, 25f);
        int npcDmg = Mathf.Max(0, Cfg.AllMightUnitedEnemyDamage.Value);
        int plDmg = Mathf.Max(0, Cfg.AllMightUnitedPlayerDamage.Value);
        int propDmg = Mathf.Max(0, Cfg.AllMightUnitedPropDamage.Value);
        float force = Mathf.Clamp(Cfg.AllMightUnitedForce.Value, 0f, 80f);
        float arrive = 0.9f;
        HeroKit.Later(arrive, delegate
        {
            // If the caster pawn is gone when the timer fires, the planned landing point is used
            // instead.
            Vector3 at = self != null ? self.transform.position : land;
            HeroUtil.Smash(caster, at + Vector3.up * 0.6f, radius, npcDmg, plDmg, propDmg, force, 0.6f);
            // Exceptions from the late RPC are caught so they don't escape the scheduled callback.
            try { RpcPlayEffect((SpellEffectType)CraterCode, at, new Quaternion(radius, 0f, 0f, 0f)); }
            catch (Exception) { }
        });
        // q.y carries the apex height and q.z the 0.9 s flight time, which matches the delay on
        // the smash.
        Send(UnitedCode, land, new Quaternion(casterPawn.netId, air, arrive, 0f));
    }

    protected override bool OnFx(int code, Vector3 pos, Quaternion q)
    {
        if (code == UnitedCode)
        {
            Pawn p = Named(q.x);
            if (p == null) return true;
            // Only the owning client moves its pawn, while every client that resolves the pawn
            // draws the trail.
            if (p.isLocalPlayer) AllMightLeap.Begin(p, pos, q.y, q.z);
            Fx.AllMightLeapTrail(p, q.z, CastSound);
            return true;
        }
        if (code == CraterCode) { Fx.AllMightCrater(pos, q.x, Impact); return true; }
        return false;
    }
}

/// <summary>UNITED STATES OF SMASH leap: rises to the apex, then falls onto the landing point.</summary>
internal static class AllMightLeap
{
    /// <summary>
    /// Splits the flight into two HeroMover legs of half the air time each. The first goes up to a
    /// midpoint raised by apex, the second down to 0.1 m above the landing point. Speed is distance
    /// over time, floored at 4 and 6, and the downward leg is boosted by 20%. For example, air 0.9
    /// gives half 0.45, and a 3 m climb runs at max(4, 6.67) = 6.67. The last argument pads each
    /// leg by 0.1 and 0.3.
    /// </summary>
    public static void Begin(Pawn p, Vector3 land, float apex, float air)
    {
        Vector3 from = p.transform.position;
        Vector3 mid = Vector3.Lerp(from, land, 0.5f) + Vector3.up * apex;
        float up = Vector3.Distance(from, mid), down = Vector3.Distance(mid, land);
        float half = Mathf.Max(0.15f, air * 0.5f);
        HeroMover.Begin(p, mid, Mathf.Max(4f, up / half), half + 0.1f);
        HeroKit.Later(half, delegate
        {
            // The second leg is skipped if the pawn died or was destroyed during the climb.
            if (p == null || p.IsDead) return;
            HeroMover.Begin(p, land + Vector3.up * 0.1f, Mathf.Max(6f, down / (air - half) * 1.2f), air - half + 0.3f);
        });
    }
}
