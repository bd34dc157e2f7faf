/*
 * Shows a heal-over-time effect: a bat built from primitives circles a player's head, swoops
 * toward the chest once per interval with a mote burst and heal sound, then climbs and shrinks
 * away. Begin keeps one bat per Pawn in a static map. While that bat is not leaving, a new Begin
 * only resets its remaining time. All motion runs in LateUpdate from a local clock t, which drives
 * both the orbit and the pulse schedule.
 */
namespace JujutsuWand;

using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

// A small bat that circles a player's head and swoops to the chest every interval to heal
internal class HealBatFx : MonoBehaviour
{
    static readonly Dictionary<Pawn, HealBatFx> Active = new();

    const float PulseTime = 0.7f;
    const float Chest = 1.2f;

    public static void Begin(Pawn pawn, float duration, float interval)
    {
        // The end is reset relative to now: at t = 8 with duration 10, the bat leaves at t = 18. A
        // bat that is already leaving is replaced by a new one.
        if (Active.TryGetValue(pawn, out var cur) && cur != null && cur.leaveAt < 0f) { cur.duration = cur.t + duration; return; }
        var fx = new GameObject("MOD_HealBat").AddComponent<HealBatFx>();
        fx.Init(pawn, duration, interval);
        Active[pawn] = fx;
    }

    Pawn pawn;
    /// <summary>
    /// pulseAt starts at -10 so no swoop plays at start; leaveAt is -1 until the bat begins
    /// leaving.
    /// </summary>
    float duration, interval, t, nextPulse, pulseAt = -10f, leaveAt = -1f;
    Transform bat, wingL, wingR;
    ParticleSystem motes;
    Light glow;
    Vector3 vel;
    /// <summary>
    /// Holds materials made for this bat only; OnDestroy frees them.
    /// </summary>
    readonly List<Material> mats = new();

    Material Mat(Color c, float glowAmount) { var m = Fx.Solid(c, glowAmount, false); mats.Add(m); return m; }

    void Init(Pawn pawn, float duration, float interval)
    {
        this.pawn = pawn;
        this.duration = duration;
        this.interval = interval;
        // The first swoop comes one interval after spawning.
        nextPulse = interval;

        var skin = Mat(new Color(0.13f, 0.06f, 0.18f), 0.08f);
        var dark = Mat(new Color(0.24f, 0.1f, 0.32f), 0.12f);
        var eye = Mat(Fx.ShadowGreen, 2.5f);
        var fang = Mat(Color.white, 0.3f);

        bat = new GameObject("bat").transform;
        bat.SetParent(transform, false);
        Fx.Part(bat, PrimitiveType.Sphere, Vector3.zero, new Vector3(0.15f, 0.14f, 0.2f), Vector3.zero, skin); // body
        Fx.Part(bat, PrimitiveType.Sphere, new Vector3(0f, 0.06f, 0.10f), Vector3.one * 0.12f, Vector3.zero, skin); // head
        Fx.Part(bat, PrimitiveType.Cube, new Vector3(0.04f, 0.13f, 0.1f), new Vector3(0.035f, 0.08f, 0.025f), new Vector3(0, 0, -16), skin); // ear L
        Fx.Part(bat, PrimitiveType.Cube, new Vector3(-0.04f, 0.13f, 0.1f), new Vector3(0.035f, 0.08f, 0.025f), new Vector3(0, 0, 16), skin); // ear R
        Fx.Part(bat, PrimitiveType.Sphere, new Vector3(0.03f, 0.08f, 0.155f), Vector3.one * 0.026f, Vector3.zero, eye); // eye glow
        Fx.Part(bat, PrimitiveType.Sphere, new Vector3(-0.03f, 0.08f, 0.155f), Vector3.one * 0.026f, Vector3.zero, eye);
        Fx.Part(bat, PrimitiveType.Cube, new Vector3(0.015f, 0.025f, 0.155f), new Vector3(0.008f, 0.025f, 0.008f), Vector3.zero, fang);
        Fx.Part(bat, PrimitiveType.Cube, new Vector3(-0.015f, 0.025f, 0.155f), new Vector3(0.008f, 0.025f, 0.008f), Vector3.zero, fang);

        // The dark material becomes the wing membrane and skin colours the ribs.
        wingL = Wing(-1f, dark, skin);
        wingR = Wing(1f, dark, skin);

        // trailing motes
        motes = Fx.NewParticles(transform, "motes", 300, -0.05f);
        var glowGo = new GameObject("glow");
        glowGo.transform.SetParent(bat, false);
        glow = Fx.AddLight(glowGo, Fx.ShadowGreen, 2.5f);
        glow.intensity = 0.6f;

        // The bat appears 1.5 above the head and eases down into orbit.
        bat.position = Head() + Vector3.up * 1.5f;
        Fx.Sparkle(Head(), Fx.ShadowPurple, 0.5f);
    }

    Transform Wing(float side, Material skin, Material bone)
    {
        var w = new GameObject(side < 0 ? "wingL" : "wingR").transform;
        w.SetParent(bat, false);
        w.localPosition = new Vector3(0.06f * side, 0.03f, 0f);
        Fx.Part(w, PrimitiveType.Cube, new Vector3(0.17f * side, 0, -0.04f), new Vector3(0.34f, 0.01f, 0.2f), Vector3.zero, skin);
        // three bone membrane ribs along the wing
        for (var i = 0; i < 3; i++)
        {
            var tip = new Vector3((0.2f + i * 0.07f) * side, 0, 0.03f - i * 0.07f);
            Fx.Bone(w, Vector3.zero, tip, 0.012f, bone);
        }
        return w;
    }

    Vector3 Head()
    {
        // Height scales with the pawn's Y scale clamped to 0.2–3. At scale 2 the head point is 3.5
        // above the pivot.
        var scale = pawn != null ? Mathf.Clamp(pawn.transform.localScale.y, 0.2f, 3f) : 1f;
        return pawn != null ? pawn.transform.position + Vector3.up * 1.75f * scale : bat ? bat.position : Vector3.zero;
    }

    void LateUpdate()
    {
        var dt = Time.deltaTime;
        t += dt;

        // Leaving is latched once and never undone.
        if (leaveAt < 0f && (pawn == null || pawn.IsDead || t >= duration)) leaveAt = t;

        Vector3 targetPos, prevPos, facing;
        float flap;

        if (leaveAt >= 0f)
        {
            // shrink away while flying up
            var lt = t - leaveAt;
            // The target is measured from the bat's current spot, so it keeps climbing while it
            // shrinks to nothing over 1.2 s.
            targetPos = bat.position + Vector3.up * 3f + transform.forward;
            bat.localScale = Vector3.one * Mathf.Max(0.01f, 1f - lt / 1.2f);
            if (lt > 1.2f) { Destroy(gameObject); return; }
        }
        else
        {
            var heading = pawn.transform.eulerAngles.y;
            var wander = t * 1.3f;
            // A looping orbit in the pawn's yaw frame: ±0.75 to the sides, a small vertical bob,
            // and a front-to-back swing centred slightly behind.
            var local = new Vector3(Mathf.Cos(wander) * 0.75f, 0.12f + 0.18f * Mathf.Sin(wander * 2.3f),
                -0.25f + Mathf.Sin(wander) * Mathf.Cos(wander) * 0.9f);
            targetPos = Head() + Quaternion.Euler(0f, heading, 0f) * local;

            // Adding interval, rather than restarting from t, keeps the schedule fixed; a long
            // frame fires only one pulse.
            if (t >= nextPulse) { nextPulse += interval; pulseAt = t; } // one pulse per interval

            var f = (t - pulseAt) / PulseTime;
            if (f >= 0f && f <= 1f)
            {
                // The sine bell peaks mid-swoop, pulling the target up to 80% of the way toward a
                // point 0.45 in front of the chest.
                var bell = Mathf.Sin(f * Mathf.PI);
                var chest = pawn.transform.position + Vector3.up * Chest * Mathf.Clamp(pawn.transform.localScale.y, 0.2f, 3f);
                targetPos = Vector3.Lerp(targetPos, chest + Quaternion.Euler(0f, heading, 0f) * (Vector3.forward * 0.45f), bell * 0.8f);
                // Fires only on the frame where f crosses 0.45. With dt 0.1, f steps by about
                // 0.143, so a frame at 0.5 after 0.357 triggers it once.
                if (f > 0.45f && f - dt / PulseTime <= 0.45f) Heal(chest);
            }
        }

        prevPos = bat.position;
        // Exponential smoothing keeps the approach rate the same at any frame rate.
        bat.position = Vector3.Lerp(bat.position, targetPos, 1f - Mathf.Exp(-dt * 7f));
        // Velocity comes from how far the bat actually moved; dt is floored to avoid dividing by
        // zero.
        vel = Vector3.Lerp(vel, (bat.position - prevPos) / Mathf.Max(dt, 0.0001f), 1f - Mathf.Exp(-dt * 8f));

        // When nearly still, the bat turns toward the head instead.
        facing = vel.sqrMagnitude > 0.05f ? vel : Head() - bat.position;
        if (facing.sqrMagnitude > 0.0001f)
            bat.rotation = Quaternion.Slerp(bat.rotation, Quaternion.LookRotation(facing.normalized), 1f - Mathf.Exp(-dt * 10f));

        // wings beat fast
        flap = Mathf.Sin(t * Mathf.PI * 2f * 9f) * 60f;
        if (wingL != null) wingL.localRotation = Quaternion.Euler(0f, 0f, -flap);
        if (wingR != null) wingR.localRotation = Quaternion.Euler(0f, 0f, flap);
        // Eases back to 0.6 after the 3.5 flash from Heal.
        if (glow != null) glow.intensity = Mathf.MoveTowards(glow.intensity, 0.6f, dt * 3f);
        // About six motes a second on average.
        if (Random.value < dt * 6f)
            Fx.Emit(motes, bat.position, Random.insideUnitSphere * 0.2f, Random.Range(0.02f, 0.05f), Random.Range(0.5f, 0.9f), Random.value < 0.5f ? Fx.ShadowPurple : Fx.ShadowGreen);
    }

    void Heal(Vector3 chest)
    {
        for (var i = 0; i < 26; i++)
        {
            var from = bat.position + Random.insideUnitSphere * 0.15f;
            // Each mote's velocity points at the chest, scaled 1.6 to 2.6 times the distance, plus
            // some jitter.
            Fx.Emit(motes, from, (chest - from) * Random.Range(1.6f, 2.6f) + Random.insideUnitSphere * 0.4f,
                Random.Range(0.04f, 0.09f), Random.Range(0.35f, 0.6f), Random.value < 0.6f ? Fx.ShadowGreen : Color.white);
        }
        if (glow != null) glow.intensity = 3.5f;
        Fx.PlayQuiet(GameParts.HealSfx, chest, 0.45f);
    }

    void OnDestroy()
    {
        // Removes the map entry only if it is this bat, so a replacement bat keeps its entry.
        if (pawn != null && Active.TryGetValue(pawn, out var cur) && ReferenceEquals(cur, this)) Active.Remove(pawn);
        foreach (var m in mats) if (m != null) Destroy(m);
    }
}
