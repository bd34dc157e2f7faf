/*
 * Runs the Fang Over Fang hit window on the server as a standalone GameObject. Begin copies the
 * path and clamped config, shields and hides the caster under a per-runner key, and registers the
 * runner in the static Running list. Each Update advances its own clock t, and every Tick it
 * sweeps two spheres: one at the caster's chest and one at the dog's position from
 * KibaTiming.DogAt. Each sphere has its own per-target tally. The runner destroys itself after
 * travel + grind + 0.05 s, or when the server stops or the caster is gone. OnDestroy unregisters
 * it and undoes the shield and hide, and round start or end destroys every runner.
 */
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;
namespace JujutsuWand;

/// <summary>Kiba: Fang Over Fang. The dog leads into a short rush, then drills through the
/// enemy for a while. Ticks happen here, on the server.</summary>
internal class KibaFangRunner : MonoBehaviour
{
    /// <summary>
    /// Set on the first Begin, so the round handlers are subscribed only once.
    /// </summary>
    private static bool hooked;
    /// <summary>
    /// Incremented per runner so each runner's shield and hide entries use a distinct key.
    /// </summary>
    private static int serial;
    /// <summary>
    /// IsDrilling reads this list, and KibaWolfSpell checks it before starting; entries are removed
    /// in OnDestroy.
    /// </summary>
    private static readonly List<KibaFangRunner> Running = new List<KibaFangRunner>();

    private KibaFangSpell spell;
    private Pawn caster;
    private NetworkIdentity casterId;
    private Vector3 start;
    private Vector3 end;
    private Vector3 dir;
    private float travel;
    private float grind;
    private float side;
    private float scale;
    private float t;
    private const float Tick = 0.08f;
    private float nextTick;
    private int maxHits;
    private int npcDamage;
    private int playerDamage;
    private int propDamage;
    private const float HitGap = 0.2f;
    /// <summary>
    /// Separate records for the chest sphere and the dog sphere, so maxHits and HitGap apply to
    /// each sphere independently and one target can be hit by both.
    /// </summary>
    private readonly Dictionary<UnityEngine.Object, Tally> byCaster = new Dictionary<UnityEngine.Object, Tally>();
    private readonly Dictionary<UnityEngine.Object, Tally> byDog = new Dictionary<UnityEngine.Object, Tally>();
    private int hits;
    private int sparks;
    private string key;

    private class Tally
    {
        public int Count;
        public float Next;
    }

    private static void Hook()
    {
        if (hooked) return;
        hooked = true;
        RoundEvents.Started += EndAll;
        RoundEvents.Ended += EndAll;
    }

    private static void EndAll()
    {
        // Works on a copy of the list, since each destroyed runner removes itself from Running in
        // OnDestroy.
        foreach (var r in Running.ToArray()) { if (r != null) UnityEngine.Object.Destroy(r.gameObject); }
    }

    public static bool IsDrilling(Pawn pawn)
    {
        foreach (var r in Running) { if (r != null && r.caster == pawn) return true; }
        return false;
    }

    public static void Begin(KibaFangSpell spell, Pawn caster, NetworkIdentity casterId, Vector3 start, Vector3 end, float travel, float grind, float side)
    {
        Hook();
        var go = new GameObject("MOD_KibaFangRunner");
        var r = go.AddComponent<KibaFangRunner>();
        r.spell = spell;
        r.caster = caster;
        r.casterId = casterId;
        r.start = start;
        r.end = end;
        r.travel = travel;
        r.grind = grind;
        r.side = side;
        // The caster's height scale, clamped to 0.3–3, multiplies every sphere offset and radius
        // in Update.
        r.scale = Mathf.Clamp(caster.transform.lossyScale.y, 0.3f, 3f);
        // The caster's forward is passed to FlatDir as the fallback direction.
        r.dir = KibaTiming.FlatDir(end - start, caster.transform.forward);
        r.maxHits = Mathf.Clamp(Cfg.KibaFangHitsEach.Value, 1, 20);
        r.npcDamage = Mathf.Max(0, Cfg.KibaFangEnemyDamage.Value);
        r.playerDamage = Mathf.Max(0, Cfg.KibaFangPlayerDamage.Value);
        r.propDamage = Mathf.Max(0, Cfg.KibaFangPropDamage.Value);
        r.key = "KibaFang#" + (++serial);
        // The shield outlasts the hit window by 0.8 s. For example, with travel 0.4 and grind 2,
        // the runner ends at 2.45 s and the shield is set for 3.2 s; OnDestroy removes it either
        // way.
        PlayerShield.Add(caster, r.key, travel + grind + 0.8f);
        KibaHide.Hide(caster, r.key);
        Running.Add(r);
    }

    private void Update()
    {
        if (!NetworkServer.active || caster == null)
        {
            UnityEngine.Object.Destroy(gameObject);
            return;
        }
        t += Time.deltaTime;
        if (t >= travel + grind + 0.05f)
        {
            UnityEngine.Object.Destroy(gameObject);
            return;
        }
        // With Tick 0.08 at 60 fps, roughly every fifth frame does a sweep.
        if (t < nextTick) return;
        nextTick = t + Tick;
        try
        {
            float sc = scale;
            // One sphere around the caster's chest, so the hit also lands right where he is.
            Vector3 chest = caster.transform.position + Vector3.up * (0.8f * sc) + dir * (0.35f * sc);
            Sweep(chest, 1.2f * sc, byCaster);

            // …and one around the dog along its rush.
            Vector3 dog = KibaTiming.DogAt(start, end, side, t, travel, sc);
            // The dog sphere is lifted 0.45 and pushed 0.3 along dir, both scaled, with a radius
            // of 1 × scale.
            Sweep(dog + Vector3.up * 0.45f * sc + dir * 0.3f * sc, 1f * sc, byDog);
        }
        catch (Exception err)
        {
            Plugin.Log.LogError("Fang Over Fang failed: " + err);
            UnityEngine.Object.Destroy(gameObject);
        }
    }

    private void Sweep(Vector3 center, float radius, Dictionary<UnityEngine.Object, Tally> tally)
    {
        foreach (var v in Combat.GatherSphere(casterId, center, radius, Combat.BreakValuables))
        {
            var key = v.Key;
            if (key == null) continue;
            // A record is created the first time a target is gathered; only successful strikes
            // count toward maxHits.
            if (!tally.TryGetValue(key, out var rec)) { rec = new Tally(); tally[key] = rec; }
            // Hold off between hits on the same thing, and cap how often a single dash can hit it.
            if (rec.Count >= maxHits) continue;
            if (t < rec.Next) continue;
            // Next is set before Strike, so a failed strike also waits HitGap (0.2 s) before that
            // target is tried again.
            rec.Next = t + HitGap;

            // push along the dash, outward from the sphere's center and slightly up
            Vector3 face = KibaTiming.Flat(v.Point - center);
            // For a target directly beside the centre, push is dir + 0.5 × side + 0.2 × up,
            // normalized; a target at the centre gets only dir + 0.2 × up.
            Vector3 push = (dir + (face.sqrMagnitude > 0.0001f ? face.normalized * 0.5f : Vector3.zero) + Vector3.up * 0.20f).normalized;
            if (v.Npc != null) v.Npc.CollisionHitThisFrame = false;   // the rush driving into him is not a second hit
            if (Combat.Strike(v, casterId, push, npcDamage, playerDamage, propDamage, 5f))
            {
                rec.Count++;
                hits++;
                // At most 12 hit effects are sent per runner, while hits keeps counting past that.
                if (sparks < 12 && spell != null) { sparks++; spell.SvHit(v.Point, push); }
            }
        }
    }

    private void OnDestroy()
    {
        Running.Remove(this);
        // Running is cleaned on every side, but the shield and hide are undone only on the server.
        if (!NetworkServer.active) return;
        try
        {
            if (caster != null) PlayerShield.Remove(caster, key);
            KibaHide.Show(caster, key);
        }
        catch (Exception) { }
        Plugin.Log.LogInfo($"Fang Over Fang landed {hits} hit(s).");
    }
}
