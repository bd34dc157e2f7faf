/*
 * Plants a delayed damage-over-time drain on up to a configured number of visible monsters. The
 * cast takes the monster under the aim first, then the others nearest the eye, and skips
 * walled-off or unhittable ones. If none qualify, the charge is refunded. For each pick, the
 * server starts or extends a HanamiBudsRunner and sends an RPC for the seed effect; the drain
 * begins when the seed would arrive. A static map tracks runners per monster, so a repeat seed
 * extends the drain instead of stacking, and all runners end when a round starts or ends.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;
using Object = UnityEngine.Object;

namespace JujutsuWand;

/// <summary>Seeds a damage-over-time drain into the monsters in sight.</summary>
public class HanamiBudsSpell : Spell
{
    public override bool IsInstantCast => true;

    protected override void Awake()
    {
        if (spellData == null)
        {
            spellData = SpellDataStore.Get(this);
        }

        MahitoSenderList.Hanami.Add(this);
        base.Awake();
    }

    public override void OnSpellActivate()
    {
        base.OnSpellActivate();

        if (!NetworkServer.active || casterPawn == null)
            return;

        try
        {
            var range = Mathf.Clamp(Cfg.HanamiBudsRange.Value, 3f, 80f);
            var count = Mathf.Clamp(Cfg.HanamiBudsTargets.Value, 1, 16);
            var seconds = Mathf.Clamp(Cfg.HanamiBudsSeconds.Value, 1f, 120f);
            var speed = Mathf.Clamp(Cfg.HanamiBudsSeedSpeed.Value, 3f, 200f);

            PokeAim.Get(casterPawn, out var origin, out var aim);

            var picked = new List<NpcBehaviour>();
            // The monster directly under the aim, found by a cast 1.2 wide, is taken first so
            // closer monsters never crowd it out.
            var direct = Combat.CastForMonster(NetworkcasterIdentity, null, origin, aim, range, 1.2f).Npc;
            if (direct != null && SasoriHelpers.Hittable(direct))
            {
                picked.Add(direct);
            }

            var found = Combat.FindEnemies(casterPawn.transform.position, range);
            // Sorted by distance from the eye, even though the search is centred on the caster's
            // position.
            found.Sort((a, b) => (a.CenterPosition - origin).sqrMagnitude.CompareTo((b.CenterPosition - origin).sqrMagnitude));
            foreach (var monster in found)
            {
                if (picked.Count >= count)
                    break;
                if (picked.Contains(monster))
                    continue;
                if (!SasoriHelpers.Hittable(monster) || monster.netIdentity == null)
                    continue;
                if (Combat.BlockedByWall(origin, monster.CenterPosition, casterPawn.transform, monster.transform))
                    continue;

                picked.Add(monster);
            }

            if (picked.Count == 0)
            {
                // With nothing to seed, restores at least one charge, capped at MaxCharges.
                SetCurrentCharges(Mathf.Min(MaxCharges, currentCharges + Mathf.Max(1, spellData.chargePerCast)));
                Plugin.Log.LogInfo("Cursed Buds: no monster in sight, charge returned.");
                return;
            }

            foreach (var monster in picked)
            {
                // The delay is the travel time at seed speed, clamped to 0.1–4 s: a monster 20
                // away at speed 40 is reached after 0.5 s.
                var arrives = Mathf.Clamp(Vector3.Distance(origin, monster.CenterPosition) / speed, 0.1f, 4f);
                HanamiBudsRunner.Seed(NetworkcasterIdentity, monster, arrives, seconds);
                // Packs the monster's netId, the delay, the duration and the caster's netId into
                // the Quaternion's four floats.
                RpcPlayEffect((SpellEffectType)Fx.HanamiBudsCode, monster.CenterPosition,
                    new Quaternion(monster.netId, arrives, seconds, casterPawn.netId));
            }

            Plugin.Log.LogInfo($"Cursed Buds: {picked.Count} monster(s) seeded.");
        }
        catch (Exception ex)
        {
            Plugin.Log.LogError("Cursed Buds failed: " + ex);
        }
    }

    protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
        SpellEffectType effectType, Vector3 position, Quaternion rotation)
    {
        if (Fx.HanamiHandle(this, (int)effectType, position, rotation))
            return;

        base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
    }
}

/// <summary>Ticks drain damage into one seeded monster once a second until it runs out.</summary>
internal class HanamiBudsRunner : MonoBehaviour
{
    /// <summary>
    /// Holds at most one live runner per monster; Seed checks it to extend a drain rather than
    /// stack a second one.
    /// </summary>
    private static readonly Dictionary<NpcBehaviour, HanamiBudsRunner> Active =
        new Dictionary<NpcBehaviour, HanamiBudsRunner>();

    private static bool hooked;
    private NpcBehaviour npc;
    private NetworkIdentity caster;
    private float startAt, until, nextTick;
    private int total;
    private bool done;

    /// <summary>Plants a drain on one monster; if it already carries one, that one is extended.</summary>
    public static void Seed(NetworkIdentity caster, NpcBehaviour npc, float delay, float seconds)
    {
        // The round hooks are added once for the static map, not once per runner.
        if (!hooked)
        {
            hooked = true;
            RoundEvents.Started += EndAll;
            RoundEvents.Ended += EndAll;
        }

        if (Active.TryGetValue(npc, out var held) && held != null && !held.done)
        {
            // Keeps the later end, so a reseed never shortens a drain, and the extension counts
            // from the new seed's arrival.
            held.until = Mathf.Max(held.until, Time.time + delay + seconds);
            return;
        }

        var runner = new GameObject("MOD_HanamiBuds").AddComponent<HanamiBudsRunner>();
        runner.npc = npc;
        runner.caster = caster;
        runner.startAt = Time.time + delay;
        runner.until = runner.startAt + seconds;
        // With delay 0.5 and 5 s at time 10, the drain starts at 10.5 and ends at 15.5. Ticks fall
        // at 11.5 through 15.5, the last only if a frame lands inside Update's 0.05 grace.
        runner.nextTick = runner.startAt + 1f;
        Active[npc] = runner;
    }

    private static void EndAll()
    {
        // Iterates over a copy, because runners remove themselves from the map in OnDestroy and
        // the map is cleared straight after.
        foreach (var runner in new List<HanamiBudsRunner>(Active.Values))
        {
            if (runner != null)
            {
                // done stops Update from running before the deferred Destroy takes effect.
                runner.done = true;
                Destroy(runner.gameObject);
            }
        }

        Active.Clear();
    }

    private void Stop()
    {
        done = true;
        // Removes the map entry only if it still points to this runner, so a newer runner for the
        // same monster keeps its entry.
        if (npc != null && Active.TryGetValue(npc, out var held) && held == this)
        {
            Active.Remove(npc);
        }

        Destroy(gameObject);
    }

    private void Update()
    {
        if (done)
            return;

        // The 0.05 s grace past until lets a tick scheduled exactly at until still fire.
        if (!NetworkServer.active || npc == null || npc.IsKilled || Time.time >= until + 0.05f)
        {
            Stop();
            return;
        }

        if (Time.time < nextTick)
            return;
        // Advancing from the schedule rather than from the current time keeps ticks on whole
        // seconds after the start, even when a frame is late.
        nextTick += 1f;

        try
        {
            // A negative configured damage counts as zero.
            var dose = Math.Max(0, Cfg.HanamiBudsDamagePerSecond.Value);
            SasoriHelpers.Tick(npc, dose, caster, false, Vector3.up);
            total += dose;
        }
        catch (Exception ex)
        {
            Plugin.Log.LogWarning("Cursed Buds: a drain tick failed: " + ex.Message);
            Stop();
        }
    }

    private void OnDestroy()
    {
        // Also clears the entry when the object is destroyed some other way, such as by EndAll.
        if (npc != null && Active.TryGetValue(npc, out var held) && held == this)
        {
            Active.Remove(npc);
        }
    }
}
