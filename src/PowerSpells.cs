/*
 * Five spells share one pattern. Cast reads config values and clamps them, applies the gameplay
 * effect (often later through EdwardKitLater.Run), then calls Send with an effect code, a position
 * and a Quaternion that only carries four packed floats. Show is the receiving side. It returns
 * false for any code but its own; otherwise it plays the cast sound and spawns a named GameObject
 * with the matching effect component, reading the floats from the slots Cast put them in. Net ids
 * travel as floats in x and are turned back into objects with CasterNamed or EdwardKit.Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

/// <summary>Blood Hammer — a delayed slam on the floor ahead of the caster.</summary>
public class PowerHammerSpell : EdwardKitSpell
{
    protected override string Label => "Blood Hammer";

    protected override void Cast()
    {
        // Only the direction is used. The hammer lands on the floor along its flattened form, not
        // at the point under the crosshair.
        Aim(out _, out var direction);
        Transform self = casterPawn.transform;
        Vector3 flat = EdwardKit.Flat(direction);

        // Reach is held to 1–8 m whatever the config holds. FreeDistance then measures open space
        // from one unit up along the flat aim.
        float maxReach = Mathf.Clamp(Cfg.PowerHammerDistance.Value, 1f, 8f);
        float free = Combat.FreeDistance(self.position + Vector3.up, flat, maxReach, 0.3f, self);
        // The slam sits 0.3 m short of the free distance but never nearer than 0.8 m. With reach 5
        // and 2 m free it lands 1.7 m out; with 0.5 m free it still lands 0.8 m out.
        Vector3 slam = EdwardKit.Floor(
            self.position + flat * Mathf.Max(0.8f, Mathf.Min(maxReach, free - 0.3f)) + Vector3.up * 0.5f, self);

        float radius = Mathf.Clamp(Cfg.PowerHammerRadius.Value, 0.5f, 10f);
        // Everything the delayed lambda needs is captured into locals, so the hit uses cast-time
        // values.
        NetworkIdentity caster = NetworkcasterIdentity;
        int npc = Mathf.Max(0, Cfg.PowerHammerEnemyDamage.Value);
        int pl = Mathf.Max(0, Cfg.PowerHammerPlayerDamage.Value);
        int prop = Mathf.Max(0, Cfg.PowerHammerPropDamage.Value);
        float force = Mathf.Clamp(Cfg.PowerHammerForce.Value, 0f, 40f);

        // Damage lands 0.45 s after the cast, and the same 0.45 is sent in w for the effect.
        EdwardKitLater.Run(0.45f, () => Combat.SmashArea(caster, slam, radius, npc, pl, prop, force, 0.6f));

        // Heading in degrees around the up axis, measured from +z: a flat direction of (1,0,0)
        // gives 90.
        float yaw = Mathf.Atan2(flat.x, flat.z) * Mathf.Rad2Deg;

        // Packed as caster net id, yaw, radius and delay, which Show reads back as x, y, z and w.
        Send(Fx.PowerHammerCode, slam, new Quaternion(casterPawn.netId, yaw, radius, 0.45f));
    }

    protected override bool Show(int code, Vector3 pos, Quaternion q)
    {
        if (code != Fx.PowerHammerCode) return false;

        Fx.PlaySound(CastSound, pos);
        // CasterNamed may find nobody on this peer; the effect is still spawned, with a null
        // transform.
        Pawn who = CasterNamed(q.x);
        new GameObject("MOD_PowerHammer").AddComponent<PowerHammerFx>()
            .Init(who != null ? who.transform : null, pos, q.y, q.z, q.w, Impact);
        return true;
    }
}

/// <summary>Blood Spear — a fan of spears that actually fly, landing their hits
/// when each spear would arrive.</summary>
public class PowerSpearSpell : EdwardKitSpell
{
    protected override string Label => "Blood Spear";

    protected override void Cast()
    {
        Aim(out Vector3 origin, out Vector3 direction);

        int count = Mathf.Clamp(Cfg.PowerSpearCount.Value, 1, 12);
        float spread = Mathf.Clamp(Cfg.PowerSpearSpread.Value, 0f, 120f);
        float range = Mathf.Clamp(Cfg.PowerSpearRange.Value, 3f, 60f);
        float speed = Mathf.Clamp(Cfg.PowerSpearSpeed.Value, 5f, 100f);

        NetworkIdentity caster = NetworkcasterIdentity;
        Vector3 tip = Tip(origin);
        int npc = Mathf.Max(0, Cfg.PowerSpearEnemyDamage.Value);
        int pl = Mathf.Max(0, Cfg.PowerSpearPlayerDamage.Value);
        int prop = Mathf.Max(0, Cfg.PowerSpearPropDamage.Value);

        for (int i = 0; i < count; i++)
        {
            // Angles are spread evenly across the fan. With 5 spears over 60 degrees they are -30,
            // -15, 0, 15 and 30. A single spear flies straight, which also keeps count - 1 from
            // being zero.
            float a = count > 1 ? -spread / 2f + spread * i / (count - 1) : 0f;
            Vector3 shaft = Quaternion.AngleAxis(a, Vector3.up) * direction;

            // hit.Point is used as the landing point whether or not a target was found.
            Combat.TargetHit hit = Combat.CastForTarget(caster, netIdentity,
                origin, shaft, range, 0.15f);
            Vector3 at = hit.Point;

            // The ray is instant; the spear is not. Land when it actually would.
            float flight = Mathf.Clamp(Vector3.Distance(tip, at) / speed, 0.03f, 3f);
            // Flight time is distance over speed, held to 0.03–3 s: 12 m at 30 m/s gives 0.4 s.
            // The hit is copied per iteration so each delayed closure keeps its own spear's
            // target.
            Combat.TargetHit wounded = hit;

            // The target is checked again when the spear arrives. A monster killed meanwhile takes
            // no hit. Players are hit only with friendly fire on and positive damage. An obstacle
            // is damaged only through a breakable NetworkPhysicsPropDestroy on it or a parent.
            EdwardKitLater.Run(flight, () =>
            {
                if (wounded.Npc != null && !wounded.Npc.IsKilled)
                    EdwardKit.HitNpc(wounded.Npc, npc, shaft, 3f, caster);
                else if (wounded.Player != null)
                {
                    if (Cfg.FriendlyFire.Value && pl > 0)
                        Combat.HitPlayer(wounded.Player, pl, 2f, shaft, caster, true);
                }
                else if (wounded.Obstacle != null)
                {
                    NetworkPhysicsPropDestroy prop_ =
                        wounded.Obstacle.GetComponentInParent<NetworkPhysicsPropDestroy>();
                    if (prop_ != null && Combat.IsBreakable(prop_, Combat.BreakValuables))
                        Combat.DamageProp(prop_, prop, shaft * 3f, caster);
                }
            });

            // The travel time rides in the Quaternion's w (it is never used as a
            // rotation), +100 flags "something was hit" and +1000 marks the first spear.
            Send(Fx.PowerSpearCode, at,
                new Quaternion(tip.x, tip.y, tip.z, flight + (wounded.Found ? 100f : 0f) + (i == 0 ? 1000f : 0f)));
        }
    }

    protected override bool Show(int code, Vector3 pos, Quaternion q)
    {
        if (code != Fx.PowerSpearCode) return false;

        // Decoding removes the offsets from largest to smallest. 1100.4 means first spear, struck,
        // 0.4 s; 100.4 means a later struck spear; 0.4 means a miss. This works because flight
        // never exceeds 3 s.
        float flight = q.w;
        bool first = flight >= 1000f;
        if (first) flight -= 1000f;

        bool struck = flight >= 100f;
        float seconds = struck ? flight - 100f : flight;
        Vector3 tip = StartAt(new Vector3(q.x, q.y, q.z));

        // One clap for the volley, not one per spear.
        if (first) Fx.PlaySound(CastSound, tip);

        new GameObject("MOD_PowerSpear").AddComponent<PowerSpearFx>()
            .Init(tip, pos, seconds, struck, Impact);
        return true;
    }
}

/// <summary>Blood Shield — a timed guard on the caster.</summary>
public class PowerShieldSpell : EdwardKitSpell
{
    protected override string Label => "Blood Shield";

    protected override void Cast()
    {
        float seconds = Mathf.Clamp(Cfg.PowerShieldSeconds.Value, 0.5f, 30f);
        // The guard lasts the clamped 0.5–30 s, and the same duration is sent in y to the effect.
        EdwardKitGuard.Add(casterPawn, "PowerShield", seconds, 0f);
        Send(Fx.PowerShieldCode, casterPawn.transform.position,
            new Quaternion(casterPawn.netId, seconds, 0f, 0f));
    }

    protected override bool Show(int code, Vector3 pos, Quaternion q)
    {
        if (code != Fx.PowerShieldCode) return false;
        Fx.PlaySound(CastSound, pos);
        Pawn who = CasterNamed(q.x);
        new GameObject("MOD_PowerShield").AddComponent<PowerShieldFx>()
            .Init(who != null ? who.transform : null, pos, q.y);
        return true;
    }
}

/// <summary>Blood Bond — holds the aimed monster and hits it.</summary>
public class PowerBondSpell : EdwardKitSpell
{
    protected override string Label => "Blood Bond";

    protected override void Cast()
    {
        Aim(out Vector3 origin, out Vector3 direction);
        NpcBehaviour npc = Combat.CastForMonster(NetworkcasterIdentity, netIdentity,
            origin, direction,
            Mathf.Clamp(Cfg.PowerBondRange.Value, 3f, 60f), 1f).Npc;

        // A missing, dead or protected monster makes the cast refund instead of going ahead.
        if (npc == null || npc.IsKilled || Combat.IsProtectedNpc(npc))
        {
            Refund("no monster under the crosshair");
            return;
        }

        float seconds = Mathf.Clamp(Cfg.PowerBondSeconds.Value, 0.5f, 30f);

        // Pinned before the strike.
        string id = "PowerBond" + npc.netId;
        // The hold id carries the monster's net id. If NpcHold.Add refuses, the cast is refunded
        // before any damage is dealt.
        if (!NpcHold.Add(npc, id, seconds))
        {
            Refund("that monster can't be held");
            return;
        }

        EdwardKit.HitNpc(npc, Mathf.Max(0, Cfg.PowerBondDamage.Value), Vector3.down, 0f, NetworkcasterIdentity);

        Send(Fx.PowerBondCode, npc.transform.position,
            new Quaternion(npc.netId, seconds, 0f, 0f));
    }

    protected override bool Show(int code, Vector3 pos, Quaternion q)
    {
        if (code != Fx.PowerBondCode) return false;
        Fx.PlaySound(CastSound, pos);
        new GameObject("MOD_PowerBond").AddComponent<PowerBondFx>()
            .Init(EdwardKit.Id(q.x), pos, q.y, Impact, 0f);
        return true;
    }
}

/// <summary>Blood Devil — every monster around the caster, nearest first.
///
/// The hits are staggered, 0.05 s apart, starting 0.8 s after the cast.</summary>
public class PowerDevilSpell : EdwardKitSpell
{
    protected override string Label => "Blood Devil";

    protected override void Cast()
    {
        Vector3 me = casterPawn.transform.position;
        float radius = Mathf.Clamp(Cfg.PowerDevilRadius.Value, 3f, 50f);
        float bind = Mathf.Clamp(Cfg.PowerDevilBindSeconds.Value, 0f, 30f);
        int dmg = Mathf.Max(0, Cfg.PowerDevilDamage.Value);
        int max = Mathf.Clamp(Cfg.PowerDevilMax.Value, 1, 40);

        List<NpcBehaviour> found = Combat.FindEnemies(me, radius);
        // Sorting by squared distance keeps the same order without square roots, so the nearest
        // monsters get the first and earliest slots.
        found.Sort((a, b) => (a.transform.position - me).sqrMagnitude
            .CompareTo((b.transform.position - me).sqrMagnitude));

        NetworkIdentity caster = NetworkcasterIdentity;
        int n = 0;
        foreach (NpcBehaviour one in found)
        {
            // max counts accepted monsters only. Null or dead entries, and those behind a locked
            // door, are skipped without using a slot.
            if (n >= max) break;
            if (one == null || one.IsKilled || Combat.LockedDoorBetween(me + Vector3.up, one.CenterPosition)) continue;

            // Timing follows the slot, not the list position: the third accepted monster (n = 2)
            // is hit at 0.9 s.
            float at = 0.8f + n * 0.05f;
            NpcBehaviour target = one;

            EdwardKitLater.Run(at, () =>
            {
                // Checked again at hit time, since the monster may die or vanish during the wait.
                // Protected monsters still take damage but are never held and get no mark.
                if (target == null || target.IsKilled) return;
                EdwardKit.HitNpc(target, dmg, Vector3.down, 0f, caster);
                if (bind > 0f && !Combat.IsProtectedNpc(target))
                    NpcHold.Add(target, "PowerDevil" + target.netId, bind);
            });

            // Each monster gets its own mark, staggered the same way as its damage.
            if (!Combat.IsProtectedNpc(one))
                Send(Fx.PowerDevilBondCode, one.transform.position,
                    new Quaternion(one.netId, bind, at, 0f));

            n++;
        }

        Send(Fx.PowerDevilCode, me, new Quaternion(casterPawn.netId, radius, 2.2f, 0f));
        Plugin.Log.LogInfo($"Blood Devil: {n} monster(s) under the rain.");
    }

    protected override bool Show(int code, Vector3 pos, Quaternion q)
    {
        // The per-monster mark passes the stagger from z as the bond effect's delay, so each mark
        // follows the same timing as its hit.
        if (code == Fx.PowerDevilBondCode)
        {
            new GameObject("MOD_PowerDevilBond").AddComponent<PowerBondFx>()
                .Init(EdwardKit.Id(q.x), pos, q.y, Impact, q.z);
            return true;
        }
        if (code != Fx.PowerDevilCode) return false;

        Fx.PlaySound(CastSound, pos);
        new GameObject("MOD_PowerRain").AddComponent<PowerRainFx>().Init(pos, q.y, q.z);
        return true;
    }
}
