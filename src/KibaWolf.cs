/*
 * Holds the Two-Headed Wolf spell and its server runner. The server cast refunds the charge if
 * Fang Over Fang is drilling for the caster or a Wolf runner for him is still active. Otherwise it
 * starts KibaWolfRunner and sends one RPC carrying drill time and speed. On the caster's own
 * client that RPC starts steering and a third-person hold, and every client plays the start
 * effect. The runner strikes only between HeadStart and HeadStart + drill, aiming its sphere along
 * the caster's movement. If it is destroyed before its total time, it sends SvEnd so clients stop
 * steering. Active maps each caster to at most one runner.
 */
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;
namespace JujutsuWand;

/// <summary>Kiba: Two-Headed Wolf. A drill dash that hits everything around the caster for a
/// few seconds; it can't start while Fang Over Fang is running.</summary>
public class KibaWolfSpell : Spell
{
    private const int FxWolf = Fx.KibaWolfCode;
    private const int FxWolfHit = Fx.KibaWolfHitCode;
    private const int FxWolfEnd = Fx.KibaWolfEndCode;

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
            // A configured 20 s drill becomes 8, and 0.1 s becomes 0.5.
            float drill = Mathf.Clamp(Cfg.KibaWolfDrillSeconds.Value, 0.5f, 8f);
            // The server runner does not use speed; it only travels in the RPC to the caster's
            // client for steering.
            float speed = Mathf.Clamp(Cfg.KibaWolfSpeed.Value, 3f, 30f);
            // Both refusals share one refund: Fang is running for this caster, or Begin returns
            // false because a Wolf runner for him still exists.
            if (KibaFangRunner.IsDrilling(casterPawn) || !KibaWolfRunner.Begin(this, casterPawn, NetworkcasterIdentity, drill))
            {
                SetCurrentCharges(Mathf.Min(MaxCharges, currentCharges + Mathf.Max(1, spellData.chargePerCast)));
                Plugin.Log.LogInfo("Two-Headed Wolf: you're already drilling, charge returned.");
                return;
            }
            // x carries the drill seconds and y the speed.
            RpcPlayEffect((SpellEffectType)FxWolf, casterPawn.transform.position, new Quaternion(drill, speed, 0, 0));
            Plugin.Log.LogInfo($"Two-Headed Wolf: drilling for {drill:0.#}s.");
        }
        catch (Exception err) { Plugin.Log.LogError("Two-Headed Wolf failed: " + err); }
    }

    public void SvHit(Vector3 at, Vector3 dir) => RpcPlayEffect((SpellEffectType)FxWolfHit, at, new Quaternion(dir.x, dir.y, dir.z, 0));
    public void SvEnd(Vector3 at) => RpcPlayEffect((SpellEffectType)FxWolfEnd, at, Quaternion.identity);

    protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(SpellEffectType effectType, Vector3 position, Quaternion rotation)
    {
        int kind = (int)effectType;
        // Each client resolves the caster's Pawn from the synced caster identity.
        Pawn pawn = NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null;
        if (kind == FxWolf)
        {
            float drill = rotation.x;
            // Only the caster's own client steers with HeadStart, drill and speed, and holds third
            // person for WolfTotal(drill) + 0.2 s.
            if (pawn != null && pawn.isLocalPlayer) { KibaDrillMove.BeginSteer(pawn, KibaWolfRunner.HeadStart, drill, rotation.y); ThirdPersonHold.Hold(pawn, "kibawolf", KibaTiming.WolfTotal(drill) + 0.2f); }
            Fx.KibaWolf(pawn, position, drill);
        }
        else if (kind == FxWolfHit) Fx.KibaDrillHit(position, new Vector3(rotation.x, rotation.y, rotation.z), 1.2f);
        else if (kind == FxWolfEnd)
        {
            // The end effect releases steering and the hold only on the caster's own client.
            if (pawn != null && pawn.isLocalPlayer) { KibaDrillMove.Stop(pawn); ThirdPersonHold.Release(pawn, "kibawolf"); }
            Fx.KibaWolfEnd(pawn, position);
        }
        else base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
    }
}

/// <summary>Server side of Wolf: follows the caster and hits everything in a sphere in front
/// of his chest, in the direction he is moving.</summary>
internal class KibaWolfRunner : MonoBehaviour
{
    /// <summary>
    /// Seconds after the start before hits begin; the client steer call receives the same value.
    /// </summary>
    internal const float HeadStart = 1.1500001f;

    /// <summary>
    /// Begin refuses while this caster has a non-null entry; OnDestroy removes the entry only if it
    /// still points at this runner.
    /// </summary>
    private static readonly Dictionary<Pawn, KibaWolfRunner> Active = new Dictionary<Pawn, KibaWolfRunner>();
    private readonly Dictionary<UnityEngine.Object, Tally> tally = new Dictionary<UnityEngine.Object, Tally>();

    private KibaWolfSpell spell;
    private Pawn caster;
    private NetworkIdentity casterId;
    private float drill;
    private float total;
    private float t;
    private float nextTick;
    private float scale;
    private float radius;
    private int maxHits;
    private int npcDamage;
    private int playerDamage;
    private int propDamage;
    private int hits;
    private int sparks;
    private bool finished;
    private string key;
    private Vector3 lastPos;
    private Vector3 moveDir;
    private static bool hooked;
    private static int serial;

    private class Tally { public int Count; public float Next; }

    private static void Hook()
    {
        if (hooked) return;
        hooked = true;
        RoundEvents.Started += EndAll;
        RoundEvents.Ended += EndAll;
    }

    private static void EndAll()
    {
        // Collects the runners into a list before destroying them, since OnDestroy removes entries
        // from Active.
        var runners = new List<KibaWolfRunner>(Active.Values);
        foreach (var rn in runners) { if (rn != null) UnityEngine.Object.Destroy(rn.gameObject); }
    }

    public static bool IsWolf(Pawn pawn) => pawn != null && Active.TryGetValue(pawn, out var r) && r != null;

    public static bool Begin(KibaWolfSpell spell, Pawn caster, NetworkIdentity casterId, float drill)
    {
        if (Active.TryGetValue(caster, out var existing) && existing != null) return false;
        Hook();
        var go = new GameObject("MOD_KibaWolfRunner");
        var rn = go.AddComponent<KibaWolfRunner>();
        rn.spell = spell;
        rn.caster = caster;
        rn.casterId = casterId;
        rn.drill = drill;
        // The shield below lasts one second longer than this total.
        rn.total = KibaTiming.WolfTotal(drill);
        rn.scale = Mathf.Clamp(caster.transform.lossyScale.y, 0.3f, 3f);
        // A configured radius of 3 with a caster scale of 1.5 gives 4.5 m.
        rn.radius = Mathf.Clamp(Cfg.KibaWolfRadius.Value, 0.5f, 10f) * rn.scale;
        rn.maxHits = Mathf.Clamp(Cfg.KibaWolfHitsEach.Value, 1, 20);
        rn.npcDamage = Mathf.Max(0, Cfg.KibaWolfEnemyDamage.Value);
        rn.playerDamage = Mathf.Max(0, Cfg.KibaWolfPlayerDamage.Value);
        rn.propDamage = Mathf.Max(0, Cfg.KibaWolfPropDamage.Value);
        rn.key = "KibaWolf#" + (++serial);
        rn.lastPos = caster.transform.position;
        PokeAim.Get(caster, out Vector3 aimA, out Vector3 aimB);
        rn.moveDir = KibaTiming.FlatDir(aimB, caster.transform.forward);
        PlayerShield.Add(caster, rn.key, rn.total + 1f);
        KibaHide.Hide(caster, rn.key);
        Active[caster] = rn;
        return true;
    }

    private void Update()
    {
        if (!NetworkServer.active) { UnityEngine.Object.Destroy(gameObject); return; }
        if (caster == null) { UnityEngine.Object.Destroy(gameObject); return; }
        t += Time.deltaTime;
        // finished marks a natural end, so OnDestroy does not send SvEnd.
        if (t >= total) { finished = true; UnityEngine.Object.Destroy(gameObject); return; }
        float headStart = HeadStart;
        // With drill 2, strikes happen only from 1.15 s to 3.15 s.
        if (t < headStart || t > headStart + drill) return;   // only hit while actually drilling
        if (t < nextTick) return;
        nextTick = t + Tick;
        try
        {
            Vector3 now = caster.transform.position;
            // momentum: the dash takes its direction from where Kiba is MOVING, not where
            // he points the wand; height is the caster's own chest either way, and a still
            // man keeps the last dash direction.
            Vector3 step = KibaTiming.Flat(now - lastPos);
            // The threshold 0.0025 is 0.05 m squared, so a flat move under 5 cm per tick keeps the
            // previous direction.
            if (step.sqrMagnitude > 0.0025f) moveDir = step.normalized;
            lastPos = now;
            // The sphere sits 1.1 × scale up and 0.9 × scale ahead along the movement direction.
            Vector3 center = now + Vector3.up * (1.1f * scale) + moveDir * (0.9f * scale);
            foreach (Combat.Victim v in Combat.GatherSphere(casterId, center, radius, Combat.BreakValuables))
            {
                UnityEngine.Object key = v.Key;
                if (key == null) continue;
                if (!tally.TryGetValue(key, out Tally rec)) { rec = new Tally(); tally[key] = rec; }
                if (rec.Count >= maxHits) continue;
                if (t < rec.Next) continue;
                // Next is set before Strike, so a failed strike still waits HitGap (0.3 s) before
                // that target is tried again.
                rec.Next = t + HitGap;
                Vector3 face = KibaTiming.Flat(v.Point - now);
                // Weights the outward and movement directions equally at 0.7, with 0.45 up, then
                // normalizes; a target at the caster's feet gets only movement and up.
                Vector3 push = ((face.sqrMagnitude > 0.0001f ? face.normalized * 0.7f : Vector3.zero) + moveDir * 0.7f + Vector3.up * 0.45f).normalized;
                if (Combat.Strike(v, casterId, push, npcDamage, playerDamage, propDamage, 16f)) { rec.Count++; hits++;
                    // At most 16 hit effects per runner; hits keeps counting past that.
                    if (sparks < 16 && spell != null) { sparks++; spell.SvHit(v.Point, push); } }
            }
        }
        catch (Exception err) { Plugin.Log.LogError("Two-Headed Wolf failed: " + err); UnityEngine.Object.Destroy(gameObject); }
    }

    private const float Tick = 0.08f;
    private const float HitGap = 0.3f;

    private void OnDestroy()
    {
        // ReferenceEquals lets a destroyed caster, which compares equal to null in Unity, still
        // have its Active entry removed.
        if (!ReferenceEquals(caster, null) && Active.TryGetValue(caster, out var r) && r == this) Active.Remove(caster);
        if (!NetworkServer.active) return;
        try
        {
            if (caster != null) PlayerShield.Remove(caster, key);
            KibaHide.Show(caster, key);
            // Only early ends send SvEnd, using lastPos when the caster is gone.
            if (!finished && spell != null) spell.SvEnd(caster != null ? caster.transform.position : lastPos);
        }
        catch (Exception) { }
        Plugin.Log.LogInfo($"Two-Headed Wolf over ({hits} hit(s)).");
    }
}
