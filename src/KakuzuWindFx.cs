/*
 * Plays one stretch of a gale as seven spiralling streaks that run from `from` to `to` over
 * `travel` seconds. Init must run first to set the endpoints and build the lines and particles.
 * Update moves each streak's head with progress, trailing 35% of the path behind it. On arrival it
 * bursts puffs, shakes, and spawns the game's wind effect when configured. The streaks fade over
 * 0.3 s and the object is destroyed 0.7 s after arrival.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using FMODUnity;
using HarmonyLib;
using Mirror;
using UnityEngine;
using UnityEngine.InputSystem;
using YAPYAP;

namespace JujutsuWand;

internal class KakuzuWindFx : MonoBehaviour
{
    private const int Streaks = 7;
    private const int Points = 8;
    private readonly List<LineRenderer> lines = new();
    private readonly List<float> phases = new();
    private Vector3 from;
    private Vector3 to;
    private float travel;
    private float t;
    private bool arrived;
    private ParticleSystem? puffs;

    // `travel` is how long this bit of the gale takes to cross from `from` to `to`.
    public void Init(Vector3 from, Vector3 to, float travel)
    {
        this.from = from;
        this.to = to;
        // The floor keeps t / travel finite in Update.
        this.travel = Mathf.Max(0.05f, travel);
        transform.position = from;
        const int count = 7;
        for (int i = 0; i < count; i++)
        {
            LineRenderer line = Fx.NewLine(transform, "streak");
            line.positionCount = 8;
            line.widthCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.6f, 1f), new Keyframe(1f, 0.2f));
            lines.Add(line);
            // Streaks start evenly around the axis, 2π/7 ≈ 0.90 rad apart, each jittered by ±0.3.
            phases.Add(i * Mathf.PI * 2f / count + UnityEngine.Random.Range(-0.3f, 0.3f));
        }
        puffs = Fx.NewParticles(transform, "puffs", 120);
    }

    private void Update()
    {
        t += Time.deltaTime;
        Vector3 axis = to - from;
        float len = axis.magnitude;
        Vector3 dir = len > 0.0001f ? axis / len : Vector3.forward;
        Vector3 u = Vector3.Cross(Vector3.up, dir);
        if (u.sqrMagnitude < 0.0001f)
        {
            u = Vector3.right;
        }
        u.Normalize();
        Vector3 v = Vector3.Cross(dir, u).normalized;
        float progress = Mathf.Clamp01(t / travel);
        // Fully visible while travelling, then fading linearly to zero over 0.3 s.
        float fade = t <= travel ? 1f : Mathf.Clamp01(1f - (t - travel) / 0.3f);
        for (int i = 0; i < lines.Count; i++)
        {
            LineRenderer line = lines[i];
            if (line == null)
            {
                continue;
            }
            float head = progress;
            // At progress 0.2 the tail is clamped to the start; at progress 1 the streak covers
            // 0.65–1.
            float tail = Mathf.Max(0f, head - 0.35f);
            for (int p = 0; p < 8; p++)
            {
                float seg = Mathf.Lerp(tail, head, p / 7f);
                float angle = phases[i] + seg * 9f;
                // Each streak twists 9 radians along the full path while its radius widens from
                // 0.12 to 0.34.
                float radius = 0.12f + 0.22f * seg;
                line.SetPosition(p, from + axis * seg + (u * Mathf.Cos(angle) + v * Mathf.Sin(angle)) * radius);
            }
            Fx.SetLine(line, Fx.KakuzuWind, fade, 0.06f);
        }
        // The arrival effects fire once.
        if (!arrived && t >= travel)
        {
            arrived = true;
            for (int i = 0; i < 26; i++)
            {
                Vector3 dustVel = (UnityEngine.Random.onUnitSphere + dir * 1.2f).normalized * UnityEngine.Random.Range(1.5f, 4f);
                Fx.Emit(puffs, to + UnityEngine.Random.insideUnitSphere * 0.3f, dustVel, UnityEngine.Random.Range(0.2f, 0.45f), UnityEngine.Random.Range(0.3f, 0.6f), Fx.KakuzuWind);
            }
            Fx.Shake(to, 6f, 0.08f);
            // The game effect is optional and depends on the config and manager, and any exception
            // is swallowed.
            try
            {
                if (KakuzuWandDef.WindVfx != null && Cfg.GameEffects.Value && VfxManager.Instance != null)
                {
                    VfxManager.Instance.SpawnVfx(KakuzuWandDef.WindVfx, to, Quaternion.LookRotation(dir), null, 2f);
                }
            }
            catch (Exception)
            {
            }
        }
        // Destroyed at travel + 0.7, after the fade ended at travel + 0.3, leaving the arrival
        // puffs time to play.
        if (t > travel + 0.7f)
        {
            UnityEngine.Object.Destroy(gameObject);
        }
    }
}
