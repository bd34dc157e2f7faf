using System;
using System.Collections.Generic;

using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand {

// --------------------------------------------------------------------------------------------
// "Revival" ritual visual — a ground circle of dark light with rune ticks, rising dark mist,
// violet tendrils converging on the target and a pillar of light that climbs as it completes.
// --------------------------------------------------------------------------------------------
internal class ReviveRitualFx : MonoBehaviour {
    /// <summary>
    /// pts is sized by TendrilPoints, which must match each tendril's positionCount.
    /// </summary>
    const int Tendrils = 6, TendrilPoints = 14;
    uint targetId;
    Vector3 at;                       // ground position under the target
    float ritual;                     // seconds before it completes
    float t;
    Pawn pawn;

    LineRenderer circle, runes, pillar;
    readonly List<LineRenderer> tendrils = new List<LineRenderer>();
    ParticleSystem mist;
    Light glow;
    GameObject chant;                 // the spawned chant bubbles
    readonly Vector3[] pts = new Vector3[TendrilPoints];

    public void Init(uint targetId, Vector3 at, float ritual) {
        this.targetId = targetId;
        // Clamped so the later divisions by ritual never hit zero or go negative.
        this.ritual = Mathf.Max(0.1f, ritual);
        NetworkIdentity tid;
        // The target may not be spawned on this client. pawn then stays null and the passed
        // position is used.
        if (NetworkClient.spawned.TryGetValue(targetId, out tid) && tid != null)
            pawn = tid.GetComponent<Pawn>();
        // Start from just above the body and drop to the ground beneath it.
        this.at = Combat.GroundBelow((pawn != null ? ShadowHelpers.BodyOf(pawn) + Vector3.up * 0.5f : at + Vector3.up * 0.5f),
            pawn != null ? pawn.transform : null, 3f);

        circle  = Line("circle", 64, true);
        runes   = Line("runes", 48, true);
        pillar  = Line("pillar", 2, false);
        for (int i = 0; i < Tendrils; i++) tendrils.Add(Line("tendril", TendrilPoints, false));
        mist = Fx.NewParticles(transform, "mist", 400, -0.06f);
        var go = new GameObject("glow"); go.transform.SetParent(transform, false);
        go.transform.position = this.at + Vector3.up * 1.2f;
        glow = Fx.AddLight(go, Fx.ShadowGreen, 7f);

        // bubbles — held on screen for the whole chant
        try {
            if (GameParts.ChantVfx != null && VfxManager.Instance != null)
                chant = VfxManager.Instance.SpawnVfx(GameParts.ChantVfx, this.at, Quaternion.identity, null, this.ritual + 0.5f);
        } catch (Exception) {}
    }

    LineRenderer Line(string name, int points, bool loop) {
        var lr = Fx.NewLine(transform, name);
        lr.sharedMaterial = Fx.SoftLine;
        lr.positionCount = points; lr.loop = loop;
        return lr;
    }

    void Update() {
        t += Time.deltaTime;
        // ritual + 0.9 covers the 0.8 s fade below with a small margin.
        if (t >= ritual + 0.9f) { Destroy(gameObject); return; }

        // Life envelopes: swell in over 0.4s, fade out over 0.8s once the ritual completes.
        float alive = Mathf.Clamp01(t / 0.4f);
        // Stays 1 until the ritual completes, then falls to 0 over 0.8 s.
        float gone  = 1f - Mathf.Clamp01((t - ritual) / 0.8f);
        float vis   = alive * gone;

        // The circle swells out from the centre instead of popping.
        float radius = 1.3f * alive;
        Fx.Circle(circle, at + Vector3.up * 0.05f, Vector3.right, Vector3.forward, radius);
        Fx.SetLine(circle, Fx.ShadowPurple, vis, 0.12f);
        for (int i = 0; i < 48; i++) {                      // counter-rotating rune ticks
            // Turns at -0.8 rad/s, against the tendrils' +1.6.
            float ang = i / 48f * Mathf.PI * 2 - t * 0.8f;
            // Every fourth of the 48 looped points is pulled in to 0.72. The zig-zag between them
            // draws 12 ticks.
            float rr = radius * (i % 4 == 0 ? 0.72f : 0.82f);
            runes.SetPosition(i, at + new Vector3(Mathf.Cos(ang) * rr, 0.06f, Mathf.Sin(ang) * rr));
        }
        Fx.SetLine(runes, Fx.ShadowGreen, 0.8f * vis, 0.06f);

        float fill = Mathf.Clamp01(t / ritual);
        for (int i = 0; i < Tendrils; i++) {                // each tendril reaches in and up, swaying
            float baseAng = i / (float)Tendrils * Mathf.PI * 2f;
            for (int k = 0; k < TendrilPoints; k++) {
                // f runs from 0 at the outer base to 1 at the tip. Each tendril twists 2.4 rad
                // along its length while its radius shrinks from 1.1 to 0.25. The tip climbs from
                // 0.4 m to 2.2 m as fill reaches 1.
                float f = k / (float)(TendrilPoints - 1);
                float ang = baseAng + f * 2.4f + t * 1.6f;
                float rr = Mathf.Lerp(1.1f, 0.25f, f) * alive;
                pts[k] = at + new Vector3(Mathf.Cos(ang) * rr, f * (0.4f + 1.8f * fill), Mathf.Sin(ang) * rr);
            }
            // One shared buffer serves every tendril, since SetPositions copies the points into
            // the renderer.
            tendrils[i].SetPositions(pts);
            Fx.SetLine(tendrils[i], i % 2 == 0 ? Fx.ShadowPurple : Fx.ShadowDark, 0.85f * vis, 0.09f);
        }

        // The pillar of light thickens and climbs as the ritual completes.
        pillar.SetPosition(0, at);
        // The pillar grows from 0.5 m to 4 m tall while its width goes from 0.1 to 1.
        pillar.SetPosition(1, at + Vector3.up * (0.5f + 3.5f * fill));
        Fx.SetLine(pillar, Fx.ShadowGreen, 0.55f * vis, 0.9f * fill + 0.1f);

        // Glow brightens from 1.5 to 4.5 with fill, scaled by the envelope.
        if (glow != null) glow.intensity = (1.5f + 3f * fill) * vis;
        if (UnityEngine.Random.value < 0.8f) {              // rising dark mist around the circle
            var p = UnityEngine.Random.insideUnitCircle * radius;
            Fx.Emit(mist, at + new Vector3(p.x, 0.1f, p.y), Vector3.up * UnityEngine.Random.Range(0.4f, 1.4f),
                UnityEngine.Random.Range(0.15f, 0.4f), UnityEngine.Random.Range(0.7f, 1.3f),
                UnityEngine.Random.value < 0.5f ? new Color(0.3f, 0.10f, 0.5f, 0.55f) : new Color(0.05f, 0.02f, 0.08f, 0.6f));
        }
    }
}
}
