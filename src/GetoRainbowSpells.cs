using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

// Rainbow Dragon rushes forward from the caster and rams everything in its lane.
public class GetoDragonSpell : Spell
{
    private const int DragonEffect = Fx.GetoDragonCode;

    public override bool IsInstantCast => true;

    protected override void Awake()
    {
        if (spellData == null) spellData = SpellDataStore.Get(this);
        base.Awake();
    }

    /// <summary>
    /// Only the server plans the charge and spawns the runner; other peers just receive the effect
    /// call.
    /// </summary>
    public override void OnSpellActivate()
    {
        base.OnSpellActivate();
        if (!NetworkServer.active || casterPawn == null) return;
        try
        {
            PokeAim.Get(casterPawn, out _, out var aim);
            var flat = DomainHelpers.Flat(aim);
            float width = Mathf.Clamp(Cfg.GetoDragonWidth.Value, 0.5f, 6f);
            var chest = casterPawn.transform.position + Vector3.up * 1.2f;
            // Don't dash straight into a wall right in front of you.
            float gap = Combat.FreeDistance(chest, flat, 0.8f, 0.3f, casterPawn.transform);
            // With under 0.4m of room the cast is handed back. The refund is one charge, or
            // chargePerCast if larger, and never goes above MaxCharges.
            if (gap < 0.4f)
            {
                SetCurrentCharges(Mathf.Min(MaxCharges,
                    currentCharges + Mathf.Max(1, spellData.chargePerCast)));
                Plugin.Log.LogInfo("Rainbow Dragon: a wall is right in front of you, charge returned.");
                return;
            }
            // The head starts 0.3m short of whatever the short probe hit, but never behind the
            // chest. A 0.6m gap starts it 0.3m out.
            var start = chest + flat * Mathf.Max(0f, gap - 0.3f);
            float range = Mathf.Clamp(Cfg.GetoDragonRange.Value, 3f, 80f);
            // The lane probe is a quarter of the width, capped at 0.5. The run is at least 2m even
            // when something blocks it sooner.
            float travel = Mathf.Max(2f,
                Combat.FreeDistance(start, flat, range, Mathf.Min(0.5f, width * 0.25f),
                    casterPawn.transform));
            var end = start + flat * travel;
            // Duration is distance over speed, with speed floored at 1. For example, 30m at 15
            // gives 2s. The result is held within 0.1 to 8s.
            float secs = Mathf.Clamp(travel / Mathf.Max(1f, Cfg.GetoDragonSpeed.Value), 0.1f, 8f);
            // The fourth argument is this duration in seconds, not a distance.
            GetoDragonRunner.Begin(NetworkcasterIdentity, start, end, secs, width);
            // End point and duration ride in the rotation.
            RpcPlayEffect((SpellEffectType)DragonEffect, start, new Quaternion(end.x, end.y, end.z, secs));
            Plugin.Log.LogInfo($"Rainbow Dragon: charging {travel:0}m.");
        }
        catch (System.Exception e) { Plugin.Log.LogError("Rainbow Dragon failed: " + e); }
    }

    protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
        SpellEffectType effectType, Vector3 position, Quaternion rotation)
    {
        if ((int)effectType == DragonEffect)
        {
            var er = spellData != null ? spellData.impactEvent : new EventReference();
            Fx.GetoDragon(position, new Vector3(rotation.x, rotation.y, rotation.z), rotation.w, er);
            return;
        }
        base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
    }
}

// Drives the charge: hits everything in a capsule swept between its last two frames, so a
// fast mover can't tunnel past a body. Everyone is only hit once per run. A round end
// destroys the runner mid-burst, which is what should happen to a spell cast across one.
internal class GetoDragonRunner : MonoBehaviour
{
    private NetworkIdentity caster;
    private Vector3 start, end;
    private float travel, width, t, done;
    private int hits;
    private readonly HashSet<Object> struck = new HashSet<Object>();

    public static void Begin(NetworkIdentity caster, Vector3 start, Vector3 end, float travel, float width)
    {
        var r = new GameObject("MOD_GetoDragon").AddComponent<GetoDragonRunner>();
        r.caster = caster;
        r.start = start;
        r.end = end;
        r.travel = travel;
        r.width = width;
        RoundEvents.Started += r.Stop;
        RoundEvents.Ended += r.Stop;
    }

    private void Stop()
    {
        // Unity's null check is false once the object is destroyed, so a round event arriving
        // after destruction does nothing.
        if (this != null) Destroy(gameObject);
    }

    private void Update()
    {
        // Damage is server-only, so a runner left on a peer that is not the server removes itself.
        if (!NetworkServer.active)
        {
            Destroy(gameObject);
            return;
        }
        t += Time.deltaTime;
        try
        {
            // k is the fraction of the run done. It reaches 1 on the last frame, so the end point
            // is always swept.
            float k = Mathf.Clamp01(t / travel);
            var dir = end - start;
            // A zero-length lane falls back to world forward, so the side vector below is never
            // zero.
            if (dir.sqrMagnitude < 1e-4f) dir = Vector3.forward;
            dir.Normalize();
            // Carry last frame's head a little into this one, so the body never crosses the
            // gap between the two points unchecked.
            var from = Vector3.Lerp(start, end, done);
            var to = Vector3.Lerp(start, end, k);
            done = k;
            var side = Vector3.Cross(Vector3.up, dir).normalized;
            // The capsule reaches 0.5m behind last frame's head and 0.6m past this frame's.
            foreach (var v in Combat.GatherCapsule(caster, from - dir * 0.5f,
                to + dir * 0.6f, width * 0.5f, Combat.BreakValuables))
            {
                // HashSet.Add returns false for anything already struck, which keeps every target
                // to one hit per run.
                if (v.Key == null || !struck.Add(v.Key)) continue;
                // Whatever is off to one side gets knocked off to that side.
                float pulled = Vector3.Dot(v.Point - to, side) >= 0f ? 1f : -1f;
                var hit = (dir + side * pulled * 0.6f + Vector3.up * 0.35f).normalized;
                SukunaCuts.Fresh(v);
                if (Combat.Strike(v, caster, hit,
                    Mathf.Max(0, Cfg.GetoDragonEnemyDamage.Value),
                    Mathf.Max(0, Cfg.GetoDragonPlayerDamage.Value),
                    Mathf.Max(0, Cfg.GetoDragonPropDamage.Value),
                    Mathf.Max(0f, Cfg.GetoDragonForce.Value)))
                    hits++;
            }
        }
        catch (System.Exception e)
        {
            Plugin.Log.LogError("Rainbow Dragon failed: " + e);
            Destroy(gameObject);
            return;
        }
        // The runner is destroyed only after a frame with k at 1 has been swept.
        if (t >= travel) Destroy(gameObject);
    }

    private void OnDestroy()
    {
        // The round events are static and would otherwise keep this runner referenced.
        RoundEvents.Started -= Stop;
        RoundEvents.Ended -= Stop;
        Plugin.Log.LogInfo($"Rainbow Dragon rammed {hits} thing(s).");
    }
}
