/*
 * Luffy abilities built on SanjiKitSpell, where each class supplies a Label, a Cast that does the
 * gameplay work and calls Send with an effect code and a Quaternion used as four numbers, and a
 * Show that unpacks the codes it owns. Show returns false for codes it does not own. For its own
 * code it returns true even when the caster cannot be found, in which case nothing is spawned.
 * Timed behaviour is handed to helpers: DelayedBlast for the pistol hit, SanjiKitRepeat for the
 * gatling ticks, SanjiKitGuard for the balloon bounces, and OrochimaruCurseBoost for the Gear
 * Second damage.
 */
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

// ======================================================================
//  MONKEY D. LUFFY
// ======================================================================

/// <summary>
/// Fires the arm at the aim point; the hit lands there once the flight
/// time is up.
/// </summary>
public class LuffyPistolSpell : SanjiKitSpell
{
    protected override string Label { get { return "Gum-Gum Pistol"; } }

    protected override void Cast()
    {
        PokeAim.Get(casterPawn, out Vector3 origin, out Vector3 dir);
        Combat.TargetHit aimed = Combat.CastForTarget(
            NetworkcasterIdentity, netIdentity, origin, dir,
            Mathf.Clamp(Cfg.LuffyPistolRange.Value, 2f, 60f), 0.5f);
        // With no target found, the landing point is pulled back 0.25 m along the aim from the
        // cast's end point.
        Vector3 point = aimed.Found ? aimed.Point : aimed.Point - dir * 0.25f;

        Vector3 start = Tip(origin);
        float speed = Mathf.Clamp(Cfg.LuffyPistolSpeed.Value, 2f, 150f);
        // Flight time is distance divided by speed, clamped to 0.05–3 s: 30 m at 60 m/s gives 0.5
        // s, and 1 m at 60 m/s gives 0.0167 s, raised to 0.05 s.
        float flight = Mathf.Clamp(Vector3.Distance(start, point) / speed, 0.05f, 3f);

        // DelayedBlast receives the same point and flight time that are sent to clients, so the
        // hit and the arm animation finish together.
        new GameObject("MOD_LuffyPistol").AddComponent<DelayedBlast>().Init(
            NetworkcasterIdentity, point, flight, 0.9f,
            Mathf.Max(0, Cfg.LuffyPistolEnemyDamage.Value),
            Mathf.Max(0, Cfg.LuffyPistolPlayerDamage.Value),
            Mathf.Max(0, Cfg.LuffyPistolPropDamage.Value),
            Mathf.Clamp(Cfg.LuffyPistolForce.Value, 0f, 80f),
            "Gum-Gum Pistol");

        // Payload: x, y and z hold the server's arm start and w holds the flight time.
        Send(Fx.LuffyPistolCode, point, new Quaternion(start.x, start.y, start.z, flight));
    }

    protected override bool Show(int code, Vector3 position, Quaternion data)
    {
        if (code != Fx.LuffyPistolCode) return false;
        // Clients recompute the start with PokeAim.StartPoint, passing the position the server
        // sent.
        Vector3 start = PokeAim.StartPoint(this, new Vector3(data.x, data.y, data.z));
        Pawn caster = NetworkcasterIdentity != null
            ? NetworkcasterIdentity.GetComponent<Pawn>() : null;
        new GameObject("MOD_LuffyPistolFx").AddComponent<LuffyArmFx>()
            .Init(caster, start, position, data.w, Impact);
        Fx.PlaySound(CastSound, start);
        return true;
    }
}

/// <summary>Server loop: one punch per tick, aimed fresh each one.</summary>
public class LuffyGatlingSpell : SanjiKitSpell
{
    protected override string Label { get { return "Gum-Gum Gatling"; } }

    protected override void Cast()
    {
        float seconds = Mathf.Clamp(Cfg.LuffyGatlingSeconds.Value, 0.2f, 10f);
        float every = Mathf.Clamp(Cfg.LuffyGatlingPunchEvery.Value, 0.04f, 1f);
        float reach = Mathf.Clamp(Cfg.LuffyGatlingReach.Value, 1f, 20f);
        float width = Mathf.Clamp(Cfg.LuffyGatlingWidth.Value, 0.2f, 5f);
        Mirror.NetworkIdentity caster = NetworkcasterIdentity;
        Pawn pawn = casterPawn;
        // The closure captures this count and adds to it on every tick; the finish callback logs
        // the total.
        int total = 0;

        SanjiKitRepeat.Run("LuffyGatling", 0.1f, every, seconds, delegate (int i)
        {
            // The tick returns false once the caster is gone or dead.
            if (pawn == null || pawn.IsDead) return false;
            PokeAim.Get(pawn, out Vector3 origin, out Vector3 dir);
            float d = Combat.FreeDistance(origin, dir, reach, 0.2f, pawn.transform);
            // The sweep runs from 0.4 m ahead to the free distance, but never ends closer than 0.5
            // m, so a wall 0.3 m away still gives a 0.5 m sweep.
            total += SanjiKit.Sweep(caster, origin + dir * 0.4f, origin + dir * Mathf.Max(0.5f, d),
                width, dir,
                Mathf.Max(0, Cfg.LuffyGatlingEnemyDamage.Value),
                Mathf.Max(0, Cfg.LuffyGatlingPlayerDamage.Value),
                Mathf.Max(0, Cfg.LuffyGatlingPropDamage.Value),
                2.5f, null);
            return true;
        }, delegate
        {
            Plugin.Log.LogInfo(string.Format("Gum-Gum Gatling: {0} hit(s).", total));
        });

        // Payload: caster net id, seconds, reach and width for the client arm effect.
        Send(Fx.LuffyGatlingCode, pawn.transform.position,
            new Quaternion(pawn.netId, seconds, reach, width));
    }

    protected override bool Show(int code, Vector3 position, Quaternion data)
    {
        if (code != Fx.LuffyGatlingCode) return false;
        Pawn caster = CasterNamed(data.x);
        if (caster == null) return true;
        new GameObject("MOD_LuffyGatlingFx").AddComponent<LuffyGatlingFx>()
            .Init(caster, this, data.y, data.z, data.w);
        Fx.PlaySound(CastSound, position);
        return true;
    }
}

/// <summary>
/// Slings the caster toward what the ray hit, stopping just short of it,
/// with the travel time scaled to the real distance.
/// </summary>
public class LuffyRocketSpell : SanjiKitSpell
{
    protected override string Label { get { return "Gum-Gum Rocket"; } }

    protected override void Cast()
    {
        PokeAim.Get(casterPawn, out Vector3 origin, out Vector3 dir);
        float range = Mathf.Clamp(Cfg.LuffyRocketRange.Value, 3f, 80f);

        Combat.TargetHit hit = Combat.CastForMonster(NetworkcasterIdentity, netIdentity,
            origin, dir, range, 0f);
        // The spell is refunded when the ray hit neither an obstacle nor an NPC.
        if (hit.Obstacle == null && hit.Npc == null)
        {
            Refund("nothing to grab within reach");
            return;
        }

        // Stop short, roughly an arm's length from what was grabbed.
        Vector3 landing = hit.Point - dir * 0.8f;
        // A landing point under 2 m from the caster is refunded instead of slinging.
        if (Vector3.Distance(landing, casterPawn.transform.position) < 2f)
        {
            Refund("too close to sling");
            return;
        }

        float speed = Mathf.Clamp(Cfg.LuffyRocketSpeed.Value, 4f, 60f);
        // Travel time is distance over speed plus 0.8 s: 20 m at 40 m/s gives 1.3 s.
        float travel = Vector3.Distance(landing, casterPawn.transform.position) / speed + 0.8f;
        casterPawn.NotifyTeleported();

        // Payload: caster net id, speed and travel time, with the landing point sent as the
        // position.
        Send(Fx.LuffyRocketCode, landing, new Quaternion(casterPawn.netId, speed, travel, 0f));
        Plugin.Log.LogInfo(string.Format("Gum-Gum Rocket: {0:0.#} m.",
            Vector3.Distance(landing, casterPawn.transform.position)));
    }

    protected override bool Show(int code, Vector3 position, Quaternion data)
    {
        if (code != Fx.LuffyRocketCode) return false;
        Pawn caster = CasterNamed(data.x);
        if (caster == null) return true;
        new GameObject("MOD_LuffyRocketFx").AddComponent<LuffyRocketFx>()
            .Init(caster, this, position, data.y, data.z);
        Fx.PlaySound(CastSound, caster.transform.position);
        return true;
    }
}

/// <summary>
/// Guards the caster for a while; monsters that hit them are bounced back
/// away, at most once every half second each.
/// </summary>
public class LuffyBalloonSpell : SanjiKitSpell
{
    protected override string Label { get { return "Gum-Gum Balloon"; } }

    protected override void Cast()
    {
        float seconds = Mathf.Clamp(Cfg.LuffyBalloonSeconds.Value, 0.5f, 60f);
        Mirror.NetworkIdentity caster = NetworkcasterIdentity;
        Pawn pawn = casterPawn;
        // Last bounce time per NPC, shared by every call of the guard callback during this cast.
        var lastBounce = new System.Collections.Generic.Dictionary<NpcBehaviour, float>();

        SanjiKitGuard.Add(pawn, "LuffyBalloon", seconds, 0f, delegate (PlayerHits.Hit hit)
        {
            NpcBehaviour n = hit.AttackerNpc;
            if (n == null || n.IsKilled || pawn == null) return;
            float last;
            // A second hit from the same NPC within 0.5 s is ignored: hits at 10.0 and 10.3 bounce
            // once, and a hit at 10.6 bounces again.
            if (lastBounce.TryGetValue(n, out last) && Time.time - last < 0.5f) return;
            lastBounce[n] = Time.time;

            Vector3 away = SanjiKit.Flat(n.transform.position - pawn.transform.position);
            // The push points away from the caster, tilted up by 0.35 before normalizing, with the
            // force clamped to 0–120.
            Combat.HitNpc(n, Mathf.Max(0, Cfg.LuffyBalloonBounceDamage.Value),
                (away + Vector3.up * 0.35f).normalized,
                Mathf.Clamp(Cfg.LuffyBalloonBounceForce.Value, 0f, 120f), caster);
            // Only the horizontal x and z of the push are sent, and Show rebuilds the direction
            // with y = 0.
            Send(Fx.LuffyBounceCode,
                pawn.transform.position + Vector3.up + away * 0.9f,
                new Quaternion(away.x, away.z, 0f, 0f));
        });

        Send(Fx.LuffyBalloonCode, pawn.transform.position,
            new Quaternion(pawn.netId, seconds, 0f, 0f));
    }

    protected override bool Show(int code, Vector3 position, Quaternion data)
    {
        if (code == Fx.LuffyBalloonCode)
        {
            Pawn caster = CasterNamed(data.x);
            if (caster != null)
                new GameObject("MOD_LuffyBalloonFx").AddComponent<LuffyBalloonFx>()
                    .Init(caster, data.y);
            Fx.PlaySound(CastSound, position);
            return true;
        }
        if (code == Fx.LuffyBounceCode)
        {
            new GameObject("MOD_LuffyBounceFx").AddComponent<LuffyBounceFx>()
                .Init(position, new Vector3(data.x, 0f, data.y));
            Fx.PlaySound(Impact, position);
            return true;
        }
        return false;
    }
}

/// <summary>
/// Gear Second: a damage boost for the caster, plus a speed boost applied
/// on the caster's own client.
/// </summary>
public class LuffyGearSpell : SanjiKitSpell
{
    protected override string Label { get { return "Gear Second"; } }

    protected override void Cast()
    {
        float seconds = Mathf.Clamp(Cfg.LuffyGearSeconds.Value, 1f, 120f);
        // The damage boost is applied directly here with a factor clamped to 1–5, while the speed
        // boost travels in the payload.
        OrochimaruCurseBoost.Add(casterPawn, seconds,
            Mathf.Clamp(Cfg.LuffyGearDamage.Value, 1f, 5f));
        Send(Fx.LuffyGearCode, casterPawn.transform.position,
            new Quaternion(casterPawn.netId, seconds,
                Mathf.Clamp(Cfg.LuffyGearSpeed.Value, 1f, 4f), 0f));
        Plugin.Log.LogInfo(string.Format("Gear Second for {0:0}s.", seconds));
    }

    protected override bool Show(int code, Vector3 position, Quaternion data)
    {
        if (code != Fx.LuffyGearCode) return false;
        Pawn pawn = CasterNamed(data.x);
        if (pawn == null) return true;
        // Only the caster's own client applies the speed boost (factor in z, seconds in y), but
        // every client spawns the steam effect.
        if (pawn.isLocalPlayer)
            SpeedBoost.Apply(pawn, "LuffyGear", data.z, data.y);
        new GameObject("MOD_LuffyGearFx").AddComponent<LuffySteamFx>().Init(pawn, data.y);
        Fx.PlaySound(CastSound, position);
        return true;
    }
}
