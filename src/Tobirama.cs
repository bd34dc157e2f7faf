/*
 * Runs three spells whose server work happens in OnSpellActivate and whose visuals run in the
 * RpcPlayEffect override. The server side measures the surroundings and packs positions and
 * settings into the Vector3 and Quaternion of one RpcPlayEffect call. For the dragon and the
 * slash, it hands delayed damage to a MonoBehaviour runner that counts time in Update and destroys
 * itself when done. The dragon gets its mouth point from TobiramaWater.DragonMouth, and its runner
 * strikes along the mouth-to-end line in three timed pulses. The wall sends only numbers and lets
 * each receiver build the mount. The slash teleports the caster behind a monster and refunds the
 * charge when that fails; a runner then kills or damages the monster a moment later.
 */
using System;
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

/// <summary>
/// Shared dragon geometry: where its mouth sits beside the caster, and an ease-out curve for a
/// growing wave.
/// </summary>
internal static class TobiramaWater
{
    public const float DragonRise = 0.75f;
    public const float HeadScale = 1.25f;
    public const float MouthAhead = 0.68f;

    /// <summary>
    /// Probes sideways at chest height, puts the mount on the side with more free space, steps it
    /// slightly forward, drops it to the ground and raises it by the available headroom. All
    /// lengths scale with the caster's height scale, clamped to 0.4–2.5.
    /// </summary>
    public static Vector3 DragonMouth(Pawn caster, Vector3 target)
    {
        var root = caster.transform;
        float scale = Mathf.Clamp(root.lossyScale.y, 0.4f, 2.5f);
        Vector3 feet = root.position;
        Vector3 flat = DomainHelpers.Flat(target - feet);
        Vector3 side = Vector3.Cross(Vector3.up, flat).normalized;
        Vector3 chest = feet + Vector3.up * 1.1f * scale;
        float probe = 1.8f * scale;

        float left = Combat.FreeDistance(chest, side, probe, 0.35f, root);
        float right = Combat.FreeDistance(chest, -side, probe, 0.35f, root);
        // The side with more free distance wins, and a tie picks the left-hand cross product.
        Vector3 outward = left >= right ? side : -side;
        // Example at scale 1: 1.8 m free on one side and 0.6 m on the other gives outboard =
        // clamp(1.8 − 0.45, 0.3, 1.5) = 1.35 m toward the freer side.
        float outboard = Mathf.Clamp(Mathf.Max(left, right) - 0.45f * scale, 0.3f * scale, 1.5f * scale);
        // Forward offset is the free space ahead minus a 0.35 margin, kept between 0 and half a
        // scaled metre.
        float ahead = Mathf.Clamp(Combat.FreeDistance(chest + outward * outboard, flat,
            0.9f * scale, 0.35f, root) - 0.35f * scale, 0, 0.5f * scale);
        var mount = chest + outward * outboard + flat * ahead + Vector3.up * 0.5f;
        Vector3 ground = Combat.GroundBelow(mount, root, 3f);
        // Height above the found ground is the room overhead minus a scaled 0.6 margin, clamped
        // between 1.2 and 2.6 times the scale.
        float headroom = Mathf.Clamp(Combat.HeadroomAbove(ground + Vector3.up * 0.2f, root, 4f) - 0.6f * scale,
            1.2f, 2.6f * scale);
        return ground + Vector3.up * headroom;
    }

    public static float WaveFront(float t, float radius, float seconds)
    {
        // Progress p runs from 0 to 1 over the given seconds; the 0.05 floor keeps a zero duration
        // from dividing by zero. The curve eases out, so at p = 0.5 the front is already at 0.75 ×
        // radius.
        float p = Mathf.Clamp01(t / Mathf.Max(0.05f, seconds));
        return radius * (1f - (1f - p) * (1f - p));
    }
}

// ============================== Water Dragon Bullet ========================

public class TobiramaWaterDragonSpell : Spell
{
    private const int DragonEffect = Fx.TobiramaDragonCode;

    public override bool IsInstantCast => true;

    /// <summary>
    /// Fills spellData from SpellDataStore when none is assigned, before base.Awake runs.
    /// </summary>
    protected override void Awake()
    {
        if (spellData == null) spellData = SpellDataStore.Get(this);
        base.Awake();
    }

    public override void OnSpellActivate()
    {
        base.OnSpellActivate();
        // Damage and the effect call happen only on the server and need a caster.
        if (!NetworkServer.active || casterPawn == null) return;

        try
        {
            float range = Mathf.Clamp(Cfg.TobiramaDragonRange.Value, 5f, 80f);

            // Find the target first, then fire from the dragon's mouth at it.
            PokeAim.Get(casterPawn, out var eye, out var look);
            var hit = Combat.CastForMonster(NetworkcasterIdentity, netIdentity, eye, look, range, 0.6f);
            var target = hit.Point;

            Transform casterRoot = casterPawn.transform;
            Vector3 mouth = TobiramaWater.DragonMouth(casterPawn, target);
            Vector3 toTarget = target - mouth;
            // A target within 1 m of the mouth gives no useful direction, so the aim moves 3 m
            // ahead along the level look direction.
            if (toTarget.magnitude < 1f) { target = mouth + DomainHelpers.Flat(look) * 3f; toTarget = target - mouth; }
            float requested = toTarget.magnitude;
            Vector3 dir = toTarget / requested;

            // The jet uses the same room check as the dragon does, so it can't
            // punch through the wall while the dragon stays outside of it.
            float distance = Mathf.Clamp(Combat.FreeDistance(mouth, dir, range, 0.2f, casterRoot), 0.5f, range);
            Vector3 end = mouth + dir * distance;

            float delay = Mathf.Clamp(Cfg.TobiramaDragonJetSeconds.Value, 0.3f, 4f);
            float thickness = Mathf.Clamp(Cfg.TobiramaDragonWidth.Value, 0.4f, 6f);

            var rig = new GameObject("MOD_TobiramaJet").AddComponent<TobiramaJetRunner>();
            // Init's fourth argument is the runner's wait before the first pulse, so it waits
            // DragonRise (0.75 s) and spreads the pulses over the configured jet seconds.
            rig.Init(NetworkcasterIdentity, mouth, end, TobiramaWater.DragonRise, delay, thickness);

            // Everything the clients need to draw the same dragon and the same
            // jet in the same place. The mouth rides in the rotation, the end of
            // the jet in the position, and width and jet time share the w slot.
            float payload = Mathf.Round(thickness * 10f) * 1000f + Mathf.Round(delay * 100f);
            // Example: width 1.5 and jet 2 s give payload 15 × 1000 + 200 = 15200.
            RpcPlayEffect((SpellEffectType)DragonEffect, end, new Quaternion(mouth.x, mouth.y, mouth.z, payload));
            Plugin.Log.LogInfo($"Water Dragon Bullet: a {distance:0.#}m jet{(hit.Npc != null ? " at " + hit.Npc.name : "")}.");
        }
        catch (Exception e)
        {
            Plugin.Log.LogError("Water Dragon Bullet failed: " + e);
        }
    }

    protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
        SpellEffectType effectType, Vector3 position, Quaternion rotation)
    {
        if ((int)effectType == DragonEffect)
        {
            float payload = Mathf.Max(0f, rotation.w);
            // Splits the payload: 15200 gives 15 in delay and 200 / 100 = 2 in thickness. The
            // small epsilon keeps a value just under a multiple of 1000 from flooring one lower.
            float delay = Mathf.Floor(payload / 1000f + 0.0001f);
            float thickness = (payload - delay * 1000f) / 100f;
            var caster = NetworkcasterIdentity != null ? NetworkcasterIdentity.transform : null;
            Vector3 mouth = new Vector3(rotation.x, rotation.y, rotation.z);
            Vector3 target = position;
            float rise = TobiramaWater.DragonRise;
            // From that split, sound receives 2, the jet seconds, and charge receives 15 / 10 =
            // 1.5, the width.
            float sound = thickness;
            float charge = delay / 10f;
            EventReference dragonSound = spellData != null ? spellData.impactEvent : default;
            Fx.TobiramaDragon(caster, mouth, target, rise, sound, charge, dragonSound);
            return;
        }
        // Other effect codes go to the base handler.
        base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
    }
}

/// <summary>Owns the jet: waits out the dragon, then runs a few bursts of Combat.Strike along the line.</summary>
internal class TobiramaJetRunner : MonoBehaviour
{
    /// <summary>
    /// Number of damage bursts; the last one also adds the splash at the end of the jet.
    /// </summary>
    private const int Pulses = 3;

    private NetworkIdentity caster;
    private Vector3 mouth;
    private Vector3 end;
    private Vector3 dir;
    private float delay;
    private float jet;
    private float width;
    /// <summary>
    /// Seconds since the runner started, advanced each frame.
    /// </summary>
    private float t;
    private int pulse;
    private int hits;

    public void Init(NetworkIdentity caster, Vector3 mouth, Vector3 end, float delay, float jet, float width)
    {
        this.caster = caster;
        this.mouth = mouth;
        this.end = end;
        this.delay = delay;
        this.jet = jet;
        this.width = width;
        Vector3 flat = end - mouth;
        // A zero-length line falls back to world forward so the direction is never NaN.
        dir = flat.sqrMagnitude > 0.0001f ? flat.normalized : Vector3.forward;
    }

    private void Update()
    {
        if (!NetworkServer.active) { Destroy(gameObject); return; }
        t += Time.deltaTime;

        try
        {
            // Pulse i fires once t ≥ delay + 0.05 + i × jet / 3; with delay 0.75 and jet 2 that is
            // 0.8, about 1.47 and about 2.13 s. The while loop catches up on several pulses after
            // a long frame.
            while (pulse < Pulses && t >= delay + 0.05f + pulse * jet / Pulses) { Pulse(pulse); pulse++; }
        }
        catch (Exception e)
        {
            Plugin.Log.LogError("Water Dragon Bullet pulse failed: " + e);
            // A thrown pulse ends the sequence so the runner is still destroyed below.
            pulse = Pulses;
        }

        // Done after the last pulse, with a 5 s timeout past the jet as a backstop.
        if (pulse >= Pulses || t > delay + jet + 5f)
        {
            Plugin.Log.LogInfo($"Water Dragon Bullet: {hits} hit(s).");
            Destroy(gameObject);
        }
    }

    private void Pulse(int i)
    {
        // Each configured total is clamped at zero and passed through DagonMath.Share with the
        // pulse index and count.
        int enemy = DagonMath.Share(Mathf.Max(0, Cfg.TobiramaDragonEnemyDamage.Value), i, Pulses);
        int player = DagonMath.Share(Mathf.Max(0, Cfg.TobiramaDragonPlayerDamage.Value), i, Pulses);
        int prop = DagonMath.Share(Mathf.Max(0, Cfg.TobiramaDragonPropDamage.Value), i, Pulses);
        float push = Mathf.Clamp(Cfg.TobiramaDragonForce.Value, 0f, 80f);

        float radius = Mathf.Clamp(width * 0.5f, 0.2f, 3f);
        var mark = new System.Collections.Generic.HashSet<UnityEngine.Object>();
        // The capsule starts half a metre past the mouth and runs to the end point, with radius
        // half the width clamped to 0.2–3.
        var victims = Combat.GatherCapsule(caster, mouth + dir * 0.5f, end, radius, Combat.BreakValuables);
        // Victims at indexes from body onward came from the splash sphere, which the loop uses to
        // treat them differently.
        int body = victims.Count;

        if (i == Pulses - 1)
        {
            // The splash is skipped unless its clamped radius exceeds 0.2.
            float splash = Mathf.Clamp(Cfg.TobiramaDragonSplashRadius.Value, 0f, 8f);
            if (splash > 0.2f) victims.AddRange(Combat.GatherSphere(caster, end - dir * 0.3f, splash, Combat.BreakValuables));
        }

        Transform root = caster != null ? caster.transform : null;
        for (int n = 0; n < victims.Count; n++)
        {
            var victim = victims[n];
            UnityEngine.Object key = victim.Key;
            // Capsule victims come first in the list, so a target inside both shapes is handled
            // once, as a capsule hit; victims without a key are skipped.
            if (key == null || !mark.Add(key)) continue;

            var away = (dir + Vector3.up * 0.2f).normalized;
            if (n >= body)
            {
                // Splash victims behind a wall from the impact point are skipped, and the rest are
                // pushed outward from the end point, with some forward and upward lift.
                if (Combat.BlockedByWall(end - dir * 0.3f, victim.Point, root, victim.Root)) continue;
                Vector3 out2d = victim.Point - end; out2d.y = 0f;
                away = ((out2d.sqrMagnitude > 0.01f ? out2d.normalized : dir) + dir * 0.5f + Vector3.up * 0.3f).normalized;
            }

            if (victim.Player != null)
            {
                // Players are never passed to Strike: they take damage only with friendly fire on
                // and a positive player share, and are skipped otherwise.
                if (Cfg.FriendlyFire.Value && player > 0)
                {
                    Combat.HitPlayer(victim.Player, player, push, away, caster, false);
                    hits++;
                }
                continue;
            }

            // Strike reports whether it hit, and only those hits are counted.
            if (Combat.Strike(victim, caster, away, enemy, player, prop, push)) hits++;
        }
    }
}

// ============================== Water Formation: Wall ======================

public class TobiramaWaterWallSpell : Spell
{
    private const int WaterWallEffect = Fx.TobiramaWallCode;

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
            float duration = Mathf.Clamp(Cfg.TobiramaWallDuration.Value, 3f, 600f);

            float lift = Mathf.Clamp(Cfg.TobiramaWallLift.Value, 0f, 8f);
            // The lift is kept to two decimal places, which leaves the last
            // digit free for the third-person flag.
            casterPawn.NotifyTeleported();
            // Example: lift 2.5 with third person on gives 250 × 10 + 1 = 2501.
            float payload = Mathf.Round(lift * 100f) * 10f + (Cfg.TobiramaWallThirdPerson.Value ? 1f : 0f);
            RpcPlayEffect((SpellEffectType)WaterWallEffect,
                          casterPawn.transform.position,
                          new Quaternion(duration,
                                         Mathf.Clamp(Cfg.TobiramaWallSpeed.Value, 1f, 40f),
                                         Mathf.Clamp(Cfg.TobiramaWallClimb.Value, 0.5f, 30f),
                                         payload));
            Plugin.Log.LogInfo($"Water Formation Wall for {duration:0}s.");
        }
        catch (Exception e)
        {
            Plugin.Log.LogError("Water Formation Wall failed: " + e);
        }
    }

    protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
        SpellEffectType effectType, Vector3 position, Quaternion rotation)
    {
        if ((int)effectType == WaterWallEffect)
        {
            var caster = NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null;
            if (caster == null) return;

            float duration = rotation.x;
            float speed = rotation.y;
            float climb = rotation.z;
            // Decoding 2501: the remainder 1 turns third person on, and 2501 / 10 = 250 in integer
            // division, / 100 = 2.5 lift.
            int payload = Mathf.Max(0, Mathf.RoundToInt(rotation.w));
            bool thirdPerson = payload % 10 == 1;
            float lift = payload / 10 / 100f;

            // Only the caster lifts himself.
            if (caster.isLocalPlayer && MountFx.For(caster) == null && caster.GetComponent<CrackFlight>() == null)
                TobiramaGeyserLift.Begin(caster, lift, 0.6f);

            // Every client, the caster included, builds it with the same local FX.
            MountFx.Begin<TobiramaWaterWallMount>(caster, duration, speed, climb, thirdPerson);
            return;
        }
        base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
    }
}

// ============================== Thunder God Slash ==========================

public class TobiramaThunderSlashSpell : Spell
{
    /// <summary>
    /// Shared by the server runner and the client effect, so the blow lands as the visual arrives.
    /// </summary>
    public const float SlashDelay = 0.12f;

    private const int ThunderSlashEffect = Fx.TobiramaSlashCode;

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
            Transform casterRoot = casterPawn.transform;
            float range = Mathf.Clamp(Cfg.TobiramaSlashRange.Value, 3f, 100f);

            var candidates = Candidates(casterPawn, range, Cfg.TobiramaSlashThroughWalls.Value);
            // With no candidate the charge is refunded and nothing happens.
            if (candidates.Count == 0) { GiveBack("no monster in range"); return; }

            NpcBehaviour victim = null;
            Vector3 dest = Vector3.zero;
            // Only the six best-ranked candidates are tried for a landing spot behind them.
            for (int i = 0; i < candidates.Count && i < 6; i++)
            {
                if (!BehindSpot(candidates[i], casterRoot, out dest)) continue;
                victim = candidates[i];
                break;
            }
            if (victim == null) { GiveBack("no room to land behind " + candidates[0].name); return; }

            Vector3 from = casterRoot.position;
            casterPawn.SvTeleport(dest, false, true);
            // If the teleport didn't take, the charge goes back.
            var drag = casterRoot.position - dest;
            drag.y = 0f;
            // More than 1 m of horizontal gap between the caster and dest means the teleport
            // didn't take, so the charge is refunded before any hit.
            if (drag.sqrMagnitude > 1f) { GiveBack("teleporting isn't allowed right now (the round just started)"); return; }
            Vector3 side = DomainHelpers.Flat(victim.transform.position - dest);

            // A zero-damage hit from the arrival side; the real blow comes from the runner after
            // SlashDelay.
            victim.OnHit(0, side, true, NetworkcasterIdentity);
            var runner = new GameObject("MOD_TobiramaSlash").AddComponent<TobiramaSlashRunner>();
            runner.Init(victim, NetworkcasterIdentity, SlashDelay, Mathf.Max(0, Cfg.TobiramaSlashProtectedDamage.Value));
            // The start position rides in x, y and z, and the victim's netId in w.
            RpcPlayEffect((SpellEffectType)ThunderSlashEffect, dest,
                          new Quaternion(from.x, from.y, from.z, victim.netId));

            Plugin.Log.LogInfo($"Thunder God Slash: {Vector3.Distance(from, dest):0.#}m to {victim.name}.");
        }
        catch (Exception e)
        {
            Plugin.Log.LogError("Thunder God Slash failed: " + e);
        }
    }

    /// <summary>Returns the spent charge.</summary>
    private void GiveBack(string why)
    {
        // Adds back at least one charge, capped at MaxCharges.
        SetCurrentCharges(Mathf.Min(MaxCharges, currentCharges + Mathf.Max(1, spellData.chargePerCast)));
        Plugin.Log.LogInfo("Thunder God Slash: " + why + ", charge returned.");
    }

    /// <summary>Monsters in range, nearest first, with the protected ones after
    /// all the others.</summary>
    private static System.Collections.Generic.List<NpcBehaviour> Candidates(Pawn caster, float range, bool throughWalls)
    {
        var casterRoot = caster.transform;
        // Distances are measured from 1 m above the caster's feet, while the wall check starts at
        // the look origin.
        Vector3 from = casterRoot.position + Vector3.up;
        Vector3 eye = caster.LookOrigin;

        var free = new List<KeyValuePair<float, NpcBehaviour>>();
        var pinned = new List<KeyValuePair<float, NpcBehaviour>>();
        foreach (var npc in Combat.FindEnemies(from, range))
        {
            if (npc == null || npc.netIdentity == null) continue;
            // Monsters a player is controlling are left alone.
            if (Combat.IsPlayerControlled(npc)) continue;
            // Unless through-walls is on, monsters whose centre is hidden from the caster's eye
            // are dropped.
            if (!throughWalls && Combat.BlockedByWall(eye, npc.CenterPosition, casterRoot, npc.transform)) continue;
            float d = (npc.CenterPosition - from).sqrMagnitude;
            (Combat.IsProtectedNpc(npc) ? pinned : free).Add(new KeyValuePair<float, NpcBehaviour>(d, npc));
        }
        // Both lists sort by squared distance, and protected monsters are appended after all
        // others, so any unprotected one is tried first.
        free.Sort((a, b) => a.Key.CompareTo(b.Key));
        pinned.Sort((a, b) => a.Key.CompareTo(b.Key));

        var ranked = new System.Collections.Generic.List<NpcBehaviour>();
        foreach (var kv in free) ranked.Add(kv.Value);
        foreach (var kv in pinned) ranked.Add(kv.Value);
        return ranked;
    }

    /// <summary>Free floor behind the monster, judged by its facing, trying
    /// wider angles when straight behind is blocked.</summary>
    private static bool BehindSpot(NpcBehaviour npc, Transform casterRoot, out Vector3 dest)
    {
        Vector3 foot = npc.transform.position;
        Vector3 chest = npc.CenterPosition;
        var bounds = Transmute.BoundsOf(npc.gameObject);
        // Reach is the larger horizontal half-size, clamped to 0.3–2.5. For reach 1 the probe
        // lands 1.9 m out, and floors closer than 0.9 m horizontally are rejected.
        float reach = Mathf.Clamp(Mathf.Max(bounds.extents.x, bounds.extents.z), 0.3f, 2.5f);

        float step = reach + 0.9f;
        Vector3 back = -DomainHelpers.Flat(npc.transform.forward);
        // Straight behind is tried first, then alternating sides at wider angles, ending in front
        // at 180.
        foreach (float yaw in new float[] { 0f, 35f, -35f, 70f, -70f, 110f, -110f, 150f, -150f, 180f })
        {
            Vector3 ray = Quaternion.Euler(0f, yaw, 0f) * back;
            if (!Decoys.OnFloor(foot + ray * step, 1.2f, out var floor)) continue;
            Vector3 d = floor - foot; d.y = 0f;
            if (d.magnitude < reach * 0.6f + 0.3f) continue;                            // on top of it
            if (Mathf.Abs(floor.y - foot.y) > 2.5f) continue;                           // different floor
            if (Combat.BlockedByWall(chest, floor + Vector3.up * 0.9f, casterRoot, npc.transform)) continue;
            // The spot needs at least 1.8 m of clear space above it, probed up to 1.9 m.
            if (Combat.HeadroomAbove(floor + Vector3.up * 0.1f, casterRoot, 1.9f) < 1.8f) continue;
            dest = floor;
            return true;
        }
        // With no spot found, dest is the monster's own feet and the caller skips this candidate.
        dest = foot;
        return false;
    }

    protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
        SpellEffectType effectType, Vector3 position, Quaternion rotation)
    {
        if ((int)effectType == ThunderSlashEffect)
        {
            var caster = NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null;
            Vector3 from = new Vector3(rotation.x, rotation.y, rotation.z);
            Vector3 to = position;
            // The netId travels as a float and is rounded back to an integer here.
            int victim = Mathf.RoundToInt(rotation.w);
            float delay = SlashDelay;
            EventReference sound = spellData != null ? spellData.impactEvent : default;
            Fx.TobiramaSlash(caster, from, to, (uint)victim, delay, sound);
            return;
        }
        base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
    }
}

/// <summary>Runs server-side after the wave has had time to arrive and deals
/// the actual blow.</summary>
internal class TobiramaSlashRunner : MonoBehaviour
{
    private NpcBehaviour npc;
    private NetworkIdentity caster;
    private float at;
    private int protectedDamage;

    public void Init(NpcBehaviour npc, NetworkIdentity caster, float delay, int protectedDamage)
    {
        this.npc = npc;
        this.caster = caster;
        this.protectedDamage = protectedDamage;
        at = Time.time + delay;
    }

    private void Update()
    {
        // The runner quits silently off the server, or if the monster is gone or already dead.
        if (!NetworkServer.active || npc == null || npc.IsKilled) { Destroy(gameObject); return; }
        if (Time.time < at) return;

        try
        {
            // The push points level from caster to monster, or along the monster's facing if the
            // caster is gone.
            var away = caster != null ? DomainHelpers.Flat(npc.transform.position - caster.transform.position) : npc.transform.forward;
            // Protected monsters only take the configured damage with force 8; all others are
            // killed outright.
            if (Combat.IsProtectedNpc(npc))
            {
                Combat.HitNpc(npc, protectedDamage, (away + Vector3.up * 0.2f).normalized, 8f, caster);
                Plugin.Log.LogInfo($"Thunder God Slash: {npc.name} can't be cut down, so it took {protectedDamage} damage.");
            }
            else
            {
                npc.SvKill(false, caster);
                Plugin.Log.LogInfo($"Thunder God Slash cut down {npc.name}.");
            }
        }
        catch (Exception e)
        {
            Plugin.Log.LogError("Thunder God Slash failed: " + e);
        }
        Destroy(gameObject);
    }
}
