/*
 * Krillin's Destructo Disc. The server picks a start point at the wand tip, or 0.6 ahead of the
 * eye, and hands it to KrillinShared.Launch. Launch measures the reach, spawns a KrillinDiscRunner
 * to sweep the path and sends one RPC so clients can animate the disc. Only the runner deals
 * damage: it steps along the line over the travel time and strikes each victim at most once. It
 * removes itself at the end of the path, when the server stops, or when a round starts or ends.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using YAPYAP;
using NetworkIdentity = Mirror.NetworkIdentity;

namespace JujutsuWand
{
internal static class KrillinShared
{
    ///<summary>Sends a disc out along the aim, starts its sweep and returns where it ends.</summary>
    public static Vector3 Launch(FriezaKitSpell spell, NetworkIdentity caster, Transform casterRoot,
        Vector3 start, Vector3 dir, float range, int code)
    {
        float speed = Mathf.Clamp(Cfg.KrillinDiscSpeed.Value, 2f, 80f);
        // end is where the disc stops for this aim and range, as FriezaKit.Reach measures it. Both
        // the runner and the clients use that point.
        float reach = FriezaKit.Reach(start, dir, range, 0.3f, casterRoot);
        Vector3 end = start + dir * reach;
        new GameObject("MOD_KrillinDisc").AddComponent<KrillinDiscRunner>()
            .Init(spell, caster, start, end, speed);
        // Payload: position is the end, xyz is the start and w is the travel time clamped to
        // 0.05–9 s. Example: a reach of 20 at speed 40 gives 0.5 s.
        spell.RpcPlayEffect((SpellEffectType)code, end,
            new Quaternion(start.x, start.y, start.z, Mathf.Clamp(reach / speed, 0.05f, 9f)));
        return end;
    }
}

///<summary>
/// Destructo Disc (Krillin) — a ki disc flies from his wand the way he's looking, striking
/// everything along its path once: a monster takes damage, a player takes some damage and is
/// knocked back, and breakable valuables are damaged.
///</summary>
public class KrillinDiscSpell : FriezaKitSpell
{
    private const int FireCode = Fx.KrillinDiscCode;

    public override void OnSpellActivate()
    {
        base.OnSpellActivate();
        if (!Mirror.NetworkServer.active || casterPawn == null) return;
        try
        {
            Vector3 eye, dir;
            PokeAim.Get(casterPawn, out eye, out dir);
            Vector3 start, tipForward;
            // Without a wand tip, the disc starts 0.6 ahead of the eye.
            start = PokeAim.WandTip(this, out tipForward) ? tipForward : eye + dir * 0.6f;
            float range = Mathf.Clamp(Cfg.KrillinDiscRange.Value, 3f, 100f);
            KrillinShared.Launch(this, NetworkcasterIdentity, casterPawn.transform, start, dir, range, FireCode);
        }
        catch (Exception ex) { Plugin.Log.LogError($"Destructo Disc failed: {ex}"); }
    }

    protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
        SpellEffectType effectType, Vector3 position, Quaternion rotation)
    {
        if ((int)effectType == FireCode)
        {
            // The server's start goes through PokeAim.StartPoint, and w sets how long the disc
            // takes to reach the end.
            Fx.KrillinDisc(PokeAim.StartPoint(this, new Vector3(rotation.x, rotation.y, rotation.z)),
                position, rotation.w, 1f);
            Fx.PlaySound(spellData != null ? spellData.startEvent : default(FMODUnity.EventReference), position);
        }
        else
        {
            base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
        }
    }
}

///<summary>Drives the sweep server-side: clocked points, each victim struck once.</summary>
internal class KrillinDiscRunner : MonoBehaviour
{
    private NetworkIdentity caster;
    private Vector3 start, end, last;
    private float travel, t, nextCut;
    /// <summary>
    /// Keys of everything struck so far, so each victim is hit at most once per disc.
    /// </summary>
    private readonly HashSet<UnityEngine.Object> seen = new HashSet<UnityEngine.Object>();

    public void Init(FriezaKitSpell spell, NetworkIdentity caster, Vector3 start, Vector3 end, float speed)
    {
        this.caster = caster;
        this.start = start;
        this.end = end;
        last = start;
        // This uses the same distance and speed as the RPC's duration, with a floor of 0.05 s so
        // that a zero-length throw still completes.
        travel = Mathf.Max(0.05f, Vector3.Distance(start, end) / speed);
        // A round starting or ending destroys the disc mid-flight; OnDestroy unsubscribes.
        RoundEvents.Started += Stop;
        RoundEvents.Ended += Stop;
    }

    private void Stop()
    {
        // Unity's null check skips a runner that has already been destroyed.
        if (this != null) Destroy(gameObject);
    }

    private void Update()
    {
        if (!Mirror.NetworkServer.active) { Destroy(gameObject); return; }
        t += Time.deltaTime;
        float u = Mathf.Clamp01(t / travel);
        // The path is sampled every 0.06 s, and always on the final frame, so the segment reaching
        // the end is swept before the destroy. nextCut starts at 0, so the first frame sweeps too.
        if (Time.time >= nextCut || u >= 1f)
        {
            nextCut = Time.time + 0.06f;
            Vector3 here = Vector3.Lerp(start, end, u);
            Vector3 fwd = (end - start).normalized;
            // A capsule from the previous sample to this one covers the gap between samples, so a
            // fast disc cannot skip victims.
            foreach (Combat.Victim v in Combat.GatherCapsule(caster, last, here, 0.55f,
                Combat.BreakValuables))
            {
                if (!seen.Add(v.Key)) continue;
                // Monsters go through HitFresh with the enemy damage. Everything else goes through
                // Combat.Strike with a damage for each kind of victim. Both paths use the disc's
                // direction and 5.
                if (v.Npc != null)
                    FriezaKit.HitFresh(v.Npc, Mathf.Max(0, Cfg.KrillinDiscEnemyDamage.Value),
                        fwd, 5f, true, caster);
                else
                    Combat.Strike(v, caster, fwd, Mathf.Max(0, Cfg.KrillinDiscEnemyDamage.Value),
                        Mathf.Max(0, Cfg.KrillinDiscPlayerDamage.Value),
                        Mathf.Max(0, Cfg.KrillinDiscPropDamage.Value), 5f);
            }
            last = here;
        }
        if (u >= 1f) Destroy(gameObject);
    }

    private void OnDestroy()
    {
        RoundEvents.Started -= Stop;
        RoundEvents.Ended -= Stop;
    }
}
}
