/*
 * Puts a chakra-flame effect on hostile monsters, with at most one effect per monster, tracked by
 * network id. Begin either extends the burn of the existing effect or creates a new one and
 * records it in the static table. Each frame, LateUpdate follows the monster's feet, redraws four
 * flickering flame lines and a pulsing core, and fades the whole effect in and out. The effect is
 * destroyed when its time runs out, when the monster is killed or deactivated, or when a round
 * starts or ends; OnDestroy then removes it from the table and frees its two materials.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using FMODUnity;
using HarmonyLib;
using Mirror;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using YAPYAP;

namespace JujutsuWand;

// A sensed monster burns with chakra flame: a few tongues of flame rising
// from its feet around a translucent glowing core, sized by its health.
// One flame per monster; sensing it again extends the burn. It ends when
// the time runs out, the monster dies or vanishes, or the round changes.
internal class KarinFlameFx : MonoBehaviour
{
    const int Tongues = 4;
    const int Points = 8;

    uint id;
    NpcBehaviour npc;
    float until;
    float size;
    float t;
    float nextBounds;
    Bounds bounds;
    Material mat, coreMat;
    readonly LineRenderer[] tongues = new LineRenderer[Tongues];
    readonly float[] phase = new float[Tongues];
    readonly Vector3[] pts = new Vector3[Points];
    Transform core;

    /// <summary>
    /// Maps a monster's netId to its live flame. Entries are removed in OnDestroy, and an entry
    /// whose object was already destroyed is overwritten by Begin.
    /// </summary>
    static readonly Dictionary<uint, KarinFlameFx> Active
        = new Dictionary<uint, KarinFlameFx>();
    static readonly AnimationCurve Taper = new AnimationCurve(new[] {
        new Keyframe(0f, 1f), new Keyframe(0.6f, 0.55f), new Keyframe(1f, 0f)});

    // Light up one monster, or extend the burn on one already lit.
    public static bool Begin(NpcBehaviour npc, float seconds)
    {
        uint id = npc.netId;
        // A destroyed Unity object compares equal to null, so a stale entry falls through and a
        // new flame replaces it.
        if (Active.TryGetValue(id, out var fx) && fx != null)
        {
            // Max keeps the later end time, so a short re-sense never cuts off a longer burn.
            fx.until = Mathf.Max(fx.until, Time.time + seconds);
            return true;
        }
        var obj = new GameObject("MOD_KarinFlame");
        var f = obj.AddComponent<KarinFlameFx>();
        f.Init(id, npc, seconds);
        Active[id] = f;
        return true;
    }

    void Init(uint id, NpcBehaviour npc, float seconds)
    {
        this.id = id;
        this.npc = npc;
        until = Time.time + seconds;
        RoundEvents.Started += End;
        RoundEvents.Ended += End;

        int hp = 100;
        try
        {
            var hb = npc.GetComponentInChildren<NpcHurtbox>(true);
            if (hb != null && hb.MaxHealth > 0) hp = hb.MaxHealth;
        }
        catch (Exception) { /* size falls back to 100 health */ }
        // Size grows with the square root of max health. For example, 400 health gives sqrt(4) =
        // 2, while 25 health gives 0.5, which is clamped up to 0.55. The result is then scaled by
        // the clamped config value.
        size = Mathf.Clamp(Mathf.Sqrt(hp / 100f), 0.55f, 2.6f)
             * Mathf.Clamp(Cfg.KarinKaguraFlameSize.Value, 0.2f, 5f);
        bounds = Transmute.BoundsOf(npc.gameObject);

        mat = Fx.KarinOverlay(Color.white);  // per-vertex colors carry the hue
        coreMat = Fx.KarinOverlay(new Color(Fx.KarinChakraCore.r,
            Fx.KarinChakraCore.g, Fx.KarinChakraCore.b, 0.55f));

        for (int i = 0; i < Tongues; i++)
        {
            var lr = Fx.NewLine(transform, "tongue");
            lr.sharedMaterial = mat;
            lr.positionCount = Points;
            lr.numCapVertices = 3;
            lr.widthCurve = Taper;
            tongues[i] = lr;
            phase[i] = UnityEngine.Random.value * 6.28f;
        }
        // A translucent glowing core at the base of the flames.
        core = Fx.Part(transform, PrimitiveType.Sphere, Vector3.zero,
            Vector3.one * 0.5f * size, Vector3.zero, coreMat).transform;
    }

    void End() { if (this != null) Destroy(gameObject); }

    void LateUpdate()
    {
        t += Time.deltaTime;
        // Checks for death and timeout before any drawing, so no frame is drawn with a missing
        // monster.
        if (npc == null || npc.IsKilled || !npc.gameObject.activeInHierarchy
            || Time.time >= until)
        {
            Destroy(gameObject);
            return;
        }
        // Recomputes the bounds only every half second, since walking the renderers every frame is
        // avoidable.
        if (Time.time >= nextBounds)
        {
            nextBounds = Time.time + 0.5f;
            bounds = Transmute.BoundsOf(npc.gameObject);
        }

        // Root the flames at the feet, not at the body's center.
        Vector3 c = npc.CenterPosition;
        // Takes whichever is lower, the bounds bottom or 0.3 below the center, so the root stays
        // low even when the bounds are empty or small.
        float feet = Mathf.Min(bounds.min.y, c.y - 0.3f);
        Vector3 root = new Vector3(c.x, feet + 0.1f, c.z);
        // The flame fades in over the first 0.6 s and fades out over the last 1.5 s before
        // `until`.
        float visible = Mathf.Clamp01(t / 0.6f)
                      * Mathf.Clamp01((until - Time.time) / 1.5f);
        float tallness = 1.4f * size;
        Camera cam = Camera.main;
        Vector3 side = cam != null
            ? cam.transform.right : Vector3.right;
        for (int i = 0; i < Tongues; i++)
        {
            var lr = tongues[i];
            if (lr == null) continue;
            // Gives leans of -1.5, -0.5, 0.5 and 1.5 times 0.18·size, which fans the tongues
            // symmetrically about the center.
            float lean = (i - (Tongues - 1) / 2f) * 0.18f * size;
            float h = tallness * (i == 1 || i == 2 ? 1f : 0.72f) * (0.88f
                    + 0.12f * Mathf.Sin(t * 9f + phase[i]));
            for (int p = 0; p < Points; p++)
            {
                float u = p / (float)(Points - 1);
                // The wave is multiplied by u, so the base stays fixed while the tip sways most.
                float wave = Mathf.Sin(t * 7f + phase[i] + u * 4f) * 0.12f * size * u;
                pts[p] = root
                    + side * (lean * (1f - u * 0.8f) + wave)
                    + Vector3.up * (u * h);
            }
            lr.SetPositions(pts);
            var color = Color.Lerp(Fx.KarinChakra, Fx.KarinChakraCore,
                                   i == 1 || i == 2 ? 0.45f : 0f);
            Fx.SetLine(lr, color, 0.75f * visible, 0.45f * size);
        }

        if (core != null)
        {
            core.position = root + Vector3.up * tallness * 0.28f;
            core.localScale = Vector3.one * 0.5f * size
                * (0.9f + 0.1f * Mathf.Sin(t * 6f)) * Mathf.Max(0.05f, visible);
        }
    }

    void OnDestroy()
    {
        RoundEvents.Started -= End;
        RoundEvents.Ended -= End;
        // Removes the entry only if it still points to this flame, so a newer flame registered
        // under the same id is left in place.
        if (Active.TryGetValue(id, out var fx) && fx == this) Active.Remove(id);
        if (mat != null) Destroy(mat);
        if (coreMat != null) Destroy(coreMat);
    }
}
