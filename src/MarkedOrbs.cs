/*
 * Renders two healing visuals: a bat that follows one pawn, and a one-shot pulse on the ground.
 * HealBatFx keeps at most one live bat per pawn in a static map. Begin either lengthens the
 * current bat's stay or builds a new one. Each frame, LateUpdate moves the bat through three
 * phases: an orbit around the head, a swoop to the chest every interval (a burst of motes and
 * sound at its midpoint), and a rise-and-shrink exit. HealPulseFx does all its gameplay-facing
 * work in Init, where it spawns the game's heal VFX on nearby living players. Its Update only
 * animates rings and light for 1.6 s, then destroys itself.
 */
using System;
using System.Collections.Generic;

using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand {

// --------------------------------------------------------------------------------------------
// Healing bat: a fast black bat loops your head and every few seconds swoops at your chest with
// a burst of green motes.
// --------------------------------------------------------------------------------------------

internal class HealBatFx : MonoBehaviour {
    /// <summary>
    /// Maps a pawn to its live bat. Begin reads it, and OnDestroy removes an entry only while it
    /// still points to that instance.
    /// </summary>
    static readonly Dictionary<Pawn, HealBatFx> Active = new Dictionary<Pawn, HealBatFx>();

    Pawn pawn;
    /// <summary>
    /// t is seconds since Init. pulseAt starts at -10, so the swoop value (t - pulseAt) / 0.7 is
    /// above 1 until the first pulse.
    /// </summary>
    float duration, interval, t, nextPulse, pulseAt = -10f;
    /// <summary>
    /// A negative value means the bat is still active. Once set to t, the bat enters its exit phase
    /// and is never reactivated.
    /// </summary>
    float leaveAt = -1f;
    Transform bat, wingL, wingR;
    ParticleSystem motes;
    readonly List<Material> mats = new List<Material>();
    Light glow;
    Vector3 vel;

    public static void Begin(Pawn pawn, float duration, float interval) {
        // Extends a bat that is not leaving. duration is measured against its own t, so t +
        // duration grants the full new span from now; interval is kept. A leaving bat is replaced,
        // and overwriting Active keeps the old bat's OnDestroy from removing the new entry.
        if (Active.TryGetValue(pawn, out var existing) && existing != null && existing.leaveAt < 0)
            { existing.duration = existing.t + duration; return; }
        var go = new GameObject("MOD_HealBat");
        var fx = go.AddComponent<HealBatFx>();
        fx.Init(pawn, duration, interval);
        Active[pawn] = fx;
    }

    /// <summary>
    /// Every material made here is recorded so OnDestroy can free it.
    /// </summary>
    Material Mat(Color c, float glowAmount = 0f) { var m = Fx.Solid(c, glowAmount); mats.Add(m); return m; }

    void Init(Pawn pawn, float duration, float interval) {
        this.pawn = pawn; this.duration = duration; this.interval = interval;
        nextPulse = interval;
        var skin  = Mat(new Color(0.13f, 0.06f, 0.18f), 0.08f);
        var fold  = Mat(new Color(0.24f, 0.10f, 0.32f), 0.12f);
        var light = Mat(Fx.ShadowGreen, 2.5f);         // glowing green eyes
        var eye   = Mat(Color.white, 0.3f);

        bat = new GameObject("bat").transform;
        bat.SetParent(transform, false);
        Fx.Part(bat, PrimitiveType.Sphere, Vector3.zero, new Vector3(0.15f, 0.14f, 0.20f), Vector3.zero, skin);   // body
        Fx.Part(bat, PrimitiveType.Sphere, new Vector3(0f, 0.06f, 0.10f), Vector3.one * 0.12f, Vector3.zero, skin); // head
        // ears
        Fx.Part(bat, PrimitiveType.Cube, new Vector3(0.04f, 0.13f, 0.10f), new Vector3(0.035f, 0.08f, 0.025f), new Vector3(0f, 0f, -16f), skin);
        Fx.Part(bat, PrimitiveType.Cube, new Vector3(-0.04f, 0.13f, 0.10f), new Vector3(0.035f, 0.08f, 0.025f), new Vector3(0f, 0f, 16f), skin);
        // eyes / fangs
        Fx.Part(bat, PrimitiveType.Sphere, new Vector3(0.03f, 0.08f, 0.155f), Vector3.one * 0.026f, Vector3.zero, light);
        Fx.Part(bat, PrimitiveType.Sphere, new Vector3(-0.03f, 0.08f, 0.155f), Vector3.one * 0.026f, Vector3.zero, light);
        Fx.Part(bat, PrimitiveType.Cube, new Vector3(0.015f, 0.025f, 0.155f), new Vector3(0.008f, 0.025f, 0.008f), Vector3.zero, eye);
        Fx.Part(bat, PrimitiveType.Cube, new Vector3(-0.015f, 0.025f, 0.155f), new Vector3(0.008f, 0.025f, 0.008f), Vector3.zero, eye);

        // Wing takes the membrane material first, so the panels get fold and the finger bones get
        // skin.
        wingL = Wing(-1f, fold, skin);
        wingR = Wing(+1f, fold, skin);

        motes = Fx.NewParticles(transform, "motes", 300, -0.05f);
        var go = new GameObject("glow"); go.transform.SetParent(bat, false);
        glow = Fx.AddLight(go, Fx.ShadowGreen, 2.5f); glow.intensity = 0.6f;

        // Spawns 1.5 above the head, so the damped follow drops it into the orbit.
        bat.position = Head() + Vector3.up * 1.5f;
        Fx.Sparkle(Head(), Fx.ShadowPurple, 0.5f);
    }

    // A pivot, a membrane panel and a few finger bones.
    Transform Wing(float side, Material skin, Material bone) {
        var pivot = new GameObject(side < 0 ? "wingL" : "wingR").transform;
        pivot.SetParent(bat, false);
        pivot.localPosition = new Vector3(0.06f * side, 0.03f, 0f);
        Fx.Part(pivot, PrimitiveType.Cube, new Vector3(0.17f * side, 0f, -0.04f), new Vector3(0.34f, 0.01f, 0.20f), Vector3.zero, skin);
        for (int i = 0; i < 3; i++) {
            // Fans the bones outward and back: i=0 ends at (0.20·side, 0, 0.03), i=2 at
            // (0.34·side, 0, -0.11).
            Vector3 tip = new Vector3((0.20f + i * 0.07f) * side, 0f, 0.03f - i * 0.07f);
            Fx.Bone(pivot, Vector3.zero, tip, 0.012f, bone);
        }
        return pivot;
    }

    Vector3 Head() {
        if (pawn == null) return bat != null ? bat.position : Vector3.zero;
        // Head height follows the pawn's scale.
        float s = Mathf.Clamp(pawn.transform.localScale.y, 0.2f, 3f);
        return pawn.transform.position + Vector3.up * (1.75f * s);
    }

    void LateUpdate() {
        float dt = Time.deltaTime; t += dt;
        // The exit starts once, on pawn loss, death or timeout, whichever comes first.
        if (leaveAt < 0 && (pawn == null || pawn.IsDead || t >= duration)) leaveAt = t;

        Vector3 target;
        if (leaveAt >= 0) {
            float gone = t - leaveAt;
            // The target is rebuilt from the bat's current position each frame, so it keeps
            // climbing and drifting forward while shrinking.
            target = bat.position + Vector3.up * 3f + transform.forward;
            // Shrinks linearly over 1.2 s. The 0.01 floor avoids a zero scale before the object is
            // destroyed.
            bat.localScale = Vector3.one * Mathf.Max(0.01f, 1f - gone / 1.2f);
            if (gone > 1.2f) { Destroy(gameObject); return; }
        } else {
            float yaw = pawn.transform.eulerAngles.y;                 // the pawn's own facing — not the camera's
            float ang = t * 1.3f;                                      // a looping orbit around and slightly behind the head
            // x = 0.75·cos and z = 0.45·sin(2·ang) trace a figure-eight centred 0.25 behind the
            // head. One loop takes 2π/1.3 ≈ 4.8 s.
            Vector3 orbit = new Vector3(Mathf.Cos(ang) * 0.75f, 0.12f + 0.18f * Mathf.Sin(ang * 2.3f), -0.25f + Mathf.Sin(ang) * Mathf.Cos(ang) * 0.9f);
            target = Head() + Quaternion.Euler(0f, yaw, 0f) * orbit;

            // Advancing nextPulse by interval, rather than from t, keeps the pulses on a fixed
            // schedule.
            if (t >= nextPulse) { nextPulse += interval; pulseAt = t; }
            float pulse = (t - pulseAt) / 0.70f;
            if (pulse >= 0f && pulse <= 1f) {
                float swoop = Mathf.Sin(pulse * Mathf.PI);
                Vector3 chest = pawn.transform.position + Vector3.up * (1.2f * Mathf.Clamp(pawn.transform.localScale.y, 0.2f, 3f));
                // The weight peaks at 0.8 when pulse is 0.5, aiming 0.45 in front of the chest
                // along the pawn's facing.
                target = Vector3.Lerp(target, chest + Quaternion.Euler(0f, yaw, 0f) * new Vector3(0f, 0f, 0.45f), swoop * 0.8f); // straight at the chest, close in
                // Fires Heal only in the frame where pulse crosses 0.45. Example: at dt = 0.02,
                // pulse steps by about 0.029, so exactly one frame straddles the threshold.
                if (pulse > 0.45f && pulse - dt / 0.70f <= 0.45f) Heal(chest);
            }
        }

        // Damped follow so the loop stays smooth.
        Vector3 prev = bat.position;
        // Frame-rate independent smoothing. At 60 fps, each frame closes about 11% of the gap to
        // the target.
        bat.position = Vector3.Lerp(bat.position, target, 1f - Mathf.Exp(-dt * 7f));
        // Velocity is smoothed the same way. The 0.0001 floor keeps a zero dt from dividing by
        // zero.
        vel = Vector3.Lerp(vel, (bat.position - prev) / Mathf.Max(dt, 0.0001f), 1f - Mathf.Exp(-dt * 8f));

        // Face its flight path (falling back to facing the head when barely moving).
        Vector3 dir = vel.sqrMagnitude > 0.05f ? vel : (Head() - bat.position);
        // Skips LookRotation when the direction is near zero.
        if (dir.sqrMagnitude > 0.0001f)
            bat.rotation = Quaternion.Slerp(bat.rotation, Quaternion.LookRotation(dir.normalized), 1f - Mathf.Exp(-dt * 10f));

        // Fast wing flutter.
        float flap = Mathf.Sin(t * Mathf.PI * 2f * 9f) * 60f;
        // Nine flaps per second, each swinging ±60°, with the wings mirrored.
        if (wingL != null) wingL.localRotation = Quaternion.Euler(0f, 0f, -flap);
        if (wingR != null) wingR.localRotation = Quaternion.Euler(0f, 0f, flap);
        // After Heal sets 3.5, the glow decays back to 0.6 at 3 per second, in about a second.
        if (glow != null) glow.intensity = Mathf.MoveTowards(glow.intensity, 0.6f, dt * 3f);

        // On average about six dust motes per second, whatever the frame rate.
        if (UnityEngine.Random.value < dt * 6f)   // a little drifting dust
            Fx.Emit(motes, bat.position, UnityEngine.Random.insideUnitSphere * 0.2f,
                UnityEngine.Random.Range(0.02f, 0.05f), UnityEngine.Random.Range(0.5f, 0.9f),
                UnityEngine.Random.value < 0.5f ? Fx.ShadowPurple : Fx.ShadowGreen);
    }

    void Heal(Vector3 chest) {
        for (int i = 0; i < 26; i++) {
            Vector3 from = bat.position + UnityEngine.Random.insideUnitSphere * 0.15f;
            // Speed scales with distance to the chest, so motes arrive in roughly 0.4–0.6 s from
            // any start point.
            Fx.Emit(motes, from, (chest - from) * UnityEngine.Random.Range(1.6f, 2.6f) + UnityEngine.Random.insideUnitSphere * 0.4f,
                UnityEngine.Random.Range(0.04f, 0.09f), UnityEngine.Random.Range(0.35f, 0.6f),
                UnityEngine.Random.value < 0.6f ? Fx.ShadowGreen : Color.white);
        }
        // This brief flare is the one that LateUpdate eases back down.
        if (glow != null) glow.intensity = 3.5f;
        Fx.PlayQuiet(GameParts.HealSfx, chest, 0.45f);
    }

    void OnDestroy() {
        // A replaced bat must not remove its successor's map entry.
        if (pawn != null && Active.TryGetValue(pawn, out var cur) && cur == this) Active.Remove(pawn);
        // The bat owns these materials; the rest of the hierarchy is destroyed with the
        // GameObject.
        foreach (var m in mats) if (m != null) Destroy(m);
    }
}

// --------------------------------------------------------------------------------------------
// Healing pulse: two rings sweep out over the ground, green and violet motes rise, and every
// living player inside the radius gets the game's heal effect and a sparkle.
// --------------------------------------------------------------------------------------------

internal class HealPulseFx : MonoBehaviour {
    /// <summary>
    /// The total lifetime. Both ring animations and the flash finish well before it.
    /// </summary>
    const float Life = 1.6f;
    Vector3 center;
    float radius, t;
    LineRenderer outer, inner;
    ParticleSystem motes;
    Light flash;

    public void Init(Vector3 center, float radius) {
        this.center = center; this.radius = radius;
        outer = Ring("outer");
        inner = Ring("inner");
        motes = Fx.NewParticles(transform, "motes", 600, -0.12f);
        for (int i = 0; i < 90; i++) {
            // Spreads 90 motes evenly over the disc just above the ground.
            var p = UnityEngine.Random.insideUnitCircle * radius;
            Fx.Emit(motes, center + new Vector3(p.x, 0.1f, p.y), Vector3.up * UnityEngine.Random.Range(0.5f, 1.8f),
                UnityEngine.Random.Range(0.04f, 0.12f), UnityEngine.Random.Range(0.8f, 1.5f),
                UnityEngine.Random.value < 0.5f ? Fx.ShadowGreen : Fx.ShadowPurple);
        }
        var go = new GameObject("flash"); go.transform.SetParent(transform, false);
        go.transform.position = center + Vector3.up;
        // The light's range reaches 4 beyond the pulse radius.
        flash = Fx.AddLight(go, Fx.ShadowGreen, radius + 4f);

        foreach (var player in ShadowHelpers.Players()) {
            if (player == null || player.IsDead) continue;
            // Squared 3D distance from the centre, so height difference counts as well.
            if ((player.transform.position - center).sqrMagnitude > radius * radius) continue;
            // A failed VFX spawn is swallowed, so the player still gets a sparkle and the loop
            // continues.
            try {
                if (GameParts.HealVfx != null && VfxManager.Instance != null)
                    VfxManager.Instance.SpawnVfx(GameParts.HealVfx, player.transform.position, Quaternion.identity, player.transform, 2f);
            } catch (Exception) {}
            Fx.Sparkle(player.transform.position, Fx.ShadowGreen, 0.7f);
        }
    }

    LineRenderer Ring(string name) {
        var lr = Fx.NewLine(transform, name);
        lr.sharedMaterial = Fx.SoftLine;
        lr.loop = true; lr.positionCount = 64;
        return lr;
    }

    void Update() {
        t += Time.deltaTime;
        // Self-destructs at Life. Children such as lights and particles go with it.
        if (t >= Life) { Destroy(gameObject); return; }

        // Outer ring eases out to the full radius and fades as it goes.
        float k1 = Mathf.Clamp01(t / 0.8f);
        // Quadratic ease-out. At k1 = 0.5, the ring has covered 75% of the way from 0.3 to radius.
        float ease1 = 1f - (1f - k1) * (1f - k1);
        Fx.Circle(outer, center + Vector3.up * 0.08f, Vector3.right, Vector3.forward, Mathf.Lerp(0.3f, radius, ease1));
        // Alpha fades from 1 to 0 while the width narrows from 0.55 to 0.05.
        Fx.SetLine(outer, Fx.ShadowPurple, 1f - k1, 0.5f * (1f - k1) + 0.05f);

        // Inner ring follows a moment later.
        float k2 = Mathf.Clamp01((t - 0.15f) / 0.8f);
        float ease2 = 1f - (1f - k2) * (1f - k2);
        Fx.Circle(inner, center + Vector3.up * 0.12f, Vector3.right, Vector3.forward, Mathf.Lerp(0.2f, radius * 0.92f, ease2));
        Fx.SetLine(inner, Fx.ShadowGreen, (1f - k2) * (k2 > 0f ? 1f : 0f), 0.25f * (1f - k2) + 0.03f);

        // The flash falls linearly from 4 to 0 over the first 0.6 s.
        if (flash != null) flash.intensity = 4f * (1f - Mathf.Clamp01(t / 0.6f));
    }
}

}
