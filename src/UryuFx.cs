/*
 * Draws two timed effects: wing feathers behind a pawn, and a streaking arrow volley flying to a
 * point. UryuWingsFx keeps at most one rig per pawn netId in a static map. Begin either extends
 * the live rig's end time or builds a new GameObject with 14 line feathers and a mote particle
 * system. The rig destroys itself when its time runs out, the pawn is gone or dead, or a round
 * starts or ends. UryuVolleyFx needs Init before its first Update, then moves each arrow along a
 * bowed path and bursts at the target when travel completes.
 */
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

/// <summary>Spirit wings unfold behind the pawn for a few seconds.</summary>
internal class UryuWingsFx : MonoBehaviour
{
    /// <summary>
    /// Keyed by pawn netId. A destroyed rig compares equal to null through Unity's overloaded ==,
    /// which is why lookups also test live != null.
    /// </summary>
    private static readonly Dictionary<uint, UryuWingsFx> Active = new();
    private readonly List<LineRenderer> feathers = new();
    private Pawn pawn;
    private uint id;
    private float until;
    private float t;
    private ParticleSystem motes;

    public static void Begin(Pawn pawn, float seconds)
    {
        if (Active.TryGetValue(pawn.netId, out var live) && live != null)
        {
            // Max means a shorter repeat call never cuts a longer running rig short; it only
            // extends.
            live.until = Mathf.Max(live.until, UnityEngine.Time.time + seconds);
            return;
        }

        var go = new GameObject("MOD_UryuWings");
        UryuWingsFx rig = go.AddComponent<UryuWingsFx>();
        rig.pawn = pawn;
        rig.id = pawn.netId;
        rig.until = UnityEngine.Time.time + seconds;
        Active[pawn.netId] = rig;
        // Update treats indices 0–6 as the left wing and 7–13 as the right.
        for (int i = 0; i < 14; i++)
            rig.feathers.Add(OrihimeKit.Line(go.transform, "feather" + i, 2));
        rig.motes = Fx.NewParticles(go.transform, "motes", 200, -0.05f);
        // Both subscriptions are undone in OnDestroy, so the static events do not keep a destroyed
        // rig alive.
        RoundEvents.Started += rig.Kill;
        RoundEvents.Ended += rig.Kill;
    }

    public static void End(uint id)
    {
        if (Active.TryGetValue(id, out var live) && live != null)
            UnityEngine.Object.Destroy(live.gameObject);
    }

    /// <summary>
    /// The this != null guard covers an event arriving after the component was already destroyed.
    /// </summary>
    private void Kill() { if (this != null) UnityEngine.Object.Destroy(gameObject); }

    private void Update()
    {
        t += UnityEngine.Time.deltaTime;
        if (pawn == null || pawn.IsDead || UnityEngine.Time.time >= until)
        {
            UnityEngine.Object.Destroy(gameObject);
            return;
        }

        bool firstPerson = pawn.isLocalPlayer && Bones.InFirstPerson(pawn);
        Vector3 shoulders = pawn.transform.position + Vector3.up * 1.45f - pawn.transform.forward * 0.25f;
        Vector3 right = pawn.transform.right;
        float flutter = Mathf.Sin(t * 2.2f) * 12f;
        // Ramps 0→1 over the first 0.5 s and back to 0 over the last 0.5 s; e.g. t = 0.25 with 3 s
        // left gives 0.5 × 1 = 0.5.
        float fadeIn = Mathf.Clamp01(t / 0.5f) * Mathf.Clamp01((until - UnityEngine.Time.time) / 0.5f);
        for (int i = 0; i < feathers.Count; i++)
        {
            int side = i < 7 ? -1 : 1;
            int slot = i % 7;
            // Slots 0–6 give base angles −10°, 4°, 18° … 74°, and the shared flutter swings all of
            // them by ±12°.
            float curl = (-10f + slot * 14f + flutter) * Mathf.Deg2Rad;
            Vector3 splay = (right * side * Mathf.Cos(curl) + Vector3.up * Mathf.Sin(curl) - pawn.transform.forward * 0.25f).normalized;
            // The middle slot is longest: slot 3 gives 1.1 + 3 × 0.25 = 1.85, while slots 0 and 6
            // give 1.1, all scaled by fadeIn.
            float length = (1.1f + (3 - Mathf.Abs(slot - 3)) * 0.25f) * fadeIn;
            Vector3 root = shoulders + right * side * 0.15f;
            feathers[i].SetPosition(0, root);
            feathers[i].SetPosition(1, root + splay * length);
            // Even slots alternate with odd ones in colour; for the local player in first person
            // the third argument drops from 0.85 to 0.25.
            Fx.SetLine(feathers[i], slot % 2 == 0 ? Fx.UryuLight : Fx.UryuBlue, firstPerson ? 0.25f : 0.85f, 0.07f);
        }

        // About 40% of frames emit one mote somewhere within 0.9 of the shoulders.
        if (UnityEngine.Random.value < 0.4f)
            Fx.Emit(motes, shoulders + UnityEngine.Random.insideUnitSphere * 0.9f, Vector3.down * 0.2f, UnityEngine.Random.Range(0.04f, 0.1f), 0.8f, Fx.UryuLight);
    }

    private void OnDestroy()
    {
        RoundEvents.Started -= Kill;
        RoundEvents.Ended -= Kill;
        // Removal only when the entry is this rig, so a newer rig registered under the same id is
        // not dropped.
        if (Active.TryGetValue(id, out var live) && live == this) Active.Remove(id);
    }
}

/// <summary>A visible arrow barrage streaming to its mark — the volley flies actual arrows.</summary>
internal class UryuVolleyFx : MonoBehaviour
{
    private Vector3 from, to;
    private float travel, t;
    private LineRenderer[] arrows;
    private Vector3[] bends;

    public void Init(Vector3 from, Vector3 to, int count)
    {
        this.from = from;
        this.to = to;
        // Flight time is distance / 60, clamped to 0.05–2 s; e.g. 30 m takes 0.5 s and 200 m is
        // capped at 2 s.
        travel = Mathf.Clamp(Vector3.Distance(from, to) / 60f, 0.05f, 2f);
        arrows = new LineRenderer[count];
        bends = new Vector3[count];
        OrihimeKit.Across(to - from, out Vector3 a, out Vector3 b);
        for (int i = 0; i < count; i++)
        {
            arrows[i] = OrihimeKit.Line(transform, "arrow" + i, 2);
            // Spreads the bends evenly around a circle; count 4 gives angles 0, 90, 180 and 270
            // degrees, each at radius 1.4.
            float turn = (float)i / count * Mathf.PI * 2f;
            bends[i] = (a * Mathf.Cos(turn) + b * Mathf.Sin(turn)) * 1.4f;
        }
    }

    private void Update()
    {
        t += UnityEngine.Time.deltaTime;
        float k = t / travel;
        // On arrival the burst spawns and the object is destroyed, so this branch runs once.
        if (k >= 1f)
        {
            OrihimeBurstFx.Spawn(to, 0.6f, Color.white, Fx.UryuBlue, 0.35f);
            Destroy(gameObject);
            return;
        }

        for (int i = 0; i < arrows.Length; i++)
        {
            // Sin(kπ) is zero at both ends, so every arrow leaves from and lands exactly on to,
            // bowing fully out at the midpoint.
            Vector3 head = Vector3.Lerp(from, to, k) + bends[i] * Mathf.Sin(k * Mathf.PI);
            // The tail lags the head by 0.12 of the flight, clamped at 0 so it never starts behind
            // the launch point.
            Vector3 tail = Vector3.Lerp(from, to, Mathf.Max(0f, k - 0.12f)) + bends[i] * Mathf.Sin(Mathf.Max(0f, k - 0.12f) * Mathf.PI);
            arrows[i].SetPosition(0, tail);
            arrows[i].SetPosition(1, head);
            Fx.SetLine(arrows[i], Fx.UryuLight, 1f, 0.045f);
        }
    }
}
