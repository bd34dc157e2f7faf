/*
 * Ice-themed spell visuals, each a self-contained MonoBehaviour that keeps its own clock t,
 * animates line renderers and spawned pieces in Update, and destroys its GameObject when its time
 * runs out. Every effect subscribes Kill to RoundEvents.Started and Ended in Init and unsubscribes
 * in OnDestroy, so a round change clears it early; those holding a material destroy it there too.
 * Shapes and bursts come from SoulReaperDraw, lines and particles from Fx, and ground and headroom
 * probes from Combat. Init must run before the first Update, since Update uses the renderers Init
 * builds.
 */
using System.Collections.Generic;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand {

/// <summary>Ground circle that blooms with spinning spokes; after the delay a pale column
///  rises and ice crystals sprout inside the circle.</summary>
internal class RukiaMoonFx : MonoBehaviour {
    /// <summary>
    /// center is raised 0.06 above the given point; rings, spokes and crystals are all placed from
    /// it.
    /// </summary>
    Vector3 center;
    float radius, delay, freeze, t;
    LineRenderer rim, inner;
    bool risen;
    Material crystalMat;
    Transform crystals;
    readonly List<LineRenderer> spokes = new List<LineRenderer>();

    public void Init(Vector3 center, float radius, float delay, float freeze) {
        this.center = center + Vector3.up * 0.06f;
        this.radius = radius; this.delay = delay; this.freeze = freeze;
        rim = Circle("rim", 64);
        inner = Circle("inner", 48);
        for (int i = 0; i < 6; i++) {
            var l = Fx.NewLine(transform, "spoke" + i);
            l.sharedMaterial = Fx.SoftLine;
            l.positionCount = 2;
            spokes.Add(l);
        }
        RoundEvents.Started += Kill;
        RoundEvents.Ended += Kill;
    }

    LineRenderer Circle(string name, int n) {
        var l = Fx.NewLine(transform, name);
        l.sharedMaterial = Fx.SoftLine;
        l.loop = true;
        l.positionCount = n;
        return l;
    }

    /// <summary>
    /// The this != null check covers a handler running after Unity has already destroyed the
    /// component.
    /// </summary>
    void Kill() { if (this != null) Destroy(gameObject); }

    void Update() {
        t += Time.deltaTime;
        // Total lifetime: the bloom delay, the freeze hold, then a 0.6 s fade.
        float life = delay + freeze + 0.6f;
        if (t >= life) { Destroy(gameObject); return; }
        // Bloom progress over the delay, with a 0.15 s floor so a zero or tiny delay still
        // animates.
        float g = Mathf.Clamp01(t / Mathf.Max(0.15f, delay));
        float fade = t < delay + freeze ? 1f : 1f - (t - delay - freeze) / 0.6f;
        // For example g = 0.5 gives 1 - 0.25, so 75% of the radius.
        float rr = radius * (1f - (1f - g) * (1f - g));   // ring eases out to full size
        for (int i = 0; i < rim.positionCount; i++) {
            float a = (float)i / rim.positionCount * Mathf.PI * 2f;
            rim.SetPosition(i, center + new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * rr);
        }
        for (int i = 0; i < inner.positionCount; i++) {
            float a = (float)i / inner.positionCount * Mathf.PI * 2f;
            inner.SetPosition(i, center + new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * rr * 0.82f);
        }
        Fx.SetLine(rim, Fx.RukiaWhite, fade, 0.14f);
        Fx.SetLine(inner, Fx.RukiaIce, fade * 0.7f, 0.06f);
        float spin = t * 0.8f;
        for (int s = 0; s < spokes.Count; s++) {
            // Six spokes 60° apart turn together at 0.8 rad/s, reaching from 12% to 78% of the
            // current ring radius.
            float a = spin + s * Mathf.PI / 3f;
            var d = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a));
            spokes[s].SetPosition(0, center + d * rr * 0.12f);
            spokes[s].SetPosition(1, center + d * rr * 0.78f);
            Fx.SetLine(spokes[s], Fx.RukiaIce, fade * 0.8f, 0.05f);
        }

        // Rise runs once, on the first frame at or past the delay; crystalMat stays null until
        // then.
        if (!risen && t >= delay) Rise();
        if (crystalMat != null) Fx.SetColor(crystalMat, new Color(Fx.RukiaIce.r, Fx.RukiaIce.g, Fx.RukiaIce.b, 0.55f * Mathf.Clamp01(fade)));
    }

    void Rise() {
        risen = true;
        // Column height is the free space overhead, clamped to 2–9.
        float h = Mathf.Clamp(Combat.HeadroomAbove(center + Vector3.up * 0.2f), 2f, 9f);
        var rise = SoulReaperDraw.Shape(PrimitiveType.Cylinder, center, Quaternion.identity,
            new Vector3(radius * 2f, 0.05f, radius * 2f), new Vector3(radius * 2f, h * 0.5f, radius * 2f),
            new Color(Fx.RukiaWhite.r, Fx.RukiaWhite.g, Fx.RukiaWhite.b, 0.45f), 1.4f, 0.3f);
        if (rise != null) rise.localPosition = Vector3.up * (h * 0.5f);
        SoulReaperDraw.Burst(center + Vector3.up * 1.5f, Fx.RukiaWhite, 70, 5f, 0.18f, 1.4f, 0.2f, Fx.RukiaIce);
        SoulReaperDraw.Ring(center, Vector3.up, radius, radius * 1.4f, Fx.RukiaWhite, 0.2f, 0.6f);
        SoulReaperDraw.Shake(center, 18f, 0.25f);

        crystalMat = SoulReaperDraw.Mat(new Color(Fx.RukiaIce.r, Fx.RukiaIce.g, Fx.RukiaIce.b, 0.55f));
        crystals = new GameObject("crystals").transform;
        crystals.SetParent(transform, false);
        // One crystal per quarter unit of radius, between 6 and 40: radius 3 gives 12, radius 1
        // gives 6.
        int n = Mathf.Clamp(Mathf.RoundToInt(radius * 4f), 6, 40);
        for (int i = 0; i < n; i++) {
            var c = Random.insideUnitCircle * radius * 0.9f;
            float s = Random.Range(0.25f, 0.6f);
            // A cube 1.6 s tall centred 0.6 s up, so its bottom sits 0.2 s under the floor, tilted
            // up to 25° and spun freely.
            var piece = SoulReaperDraw.Piece(crystals, PrimitiveType.Cube,
                center + new Vector3(c.x, s * 0.6f, c.y), new Vector3(s * 0.35f, s * 1.6f, s * 0.35f),
                new Vector3(Random.Range(-25f, 25f), Random.Range(0f, 360f), Random.Range(-25f, 25f)), crystalMat);
            piece.SetParent(crystals, true);
        }
    }

    void OnDestroy() {
        RoundEvents.Started -= Kill;
        RoundEvents.Ended -= Kill;
        if (crystalMat != null) Destroy(crystalMat);
    }
}

/// <summary>Kido's travelling bursts along the aim line: spikes shoot up one after another.</summary>
internal class RukiaRippleFx : MonoBehaviour {
    Vector3 start, dir, side;
    float length, width, travel, t, placed;
    readonly List<Transform> spikes = new List<Transform>();
    readonly List<float> born = new List<float>(), sizes = new List<float>();
    ParticleSystem mist;
    Material spikeMat;

    public void Init(Vector3 start, Vector3 dir, float length, float width, float travel) {
        this.start = start;
        this.dir = dir;
        // Horizontal perpendicular to the aim, used to spread mist and spikes across the width.
        side = Vector3.Cross(Vector3.up, dir).normalized;
        this.length = length; this.width = width; this.travel = travel;
        mist = Fx.NewParticles(transform, "mist", 260, -0.05f);
        spikeMat = SoulReaperDraw.Mat(new Color(Fx.RukiaIce.r, Fx.RukiaIce.g, Fx.RukiaIce.b, 0.7f));
        RoundEvents.Started += Kill;
        RoundEvents.Ended += Kill;
    }

    void Kill() { if (this != null) Destroy(gameObject); }

    void Update() {
        t += Time.deltaTime;
        // Lifetime: the travel time, 1.2 s of hold, then a 0.5 s fade.
        if (t >= travel + 1.2f + 0.5f) { Destroy(gameObject); return; }

        // Ground point under the travelling front; mist trails it while it moves.
        float reach = length * Mathf.Clamp01(t / travel);
        // Ground point under the front, probed from 0.5 above.
        var ray = Combat.GroundBelow(start + dir * reach + Vector3.up * 0.5f);
        if (t < travel && mist != null)
            for (int i = 0; i < 6; i++) {
                var o = ray + side * Random.Range(-width * 0.5f, width * 0.5f) + Vector3.up * Random.Range(0f, 1.2f);
                Fx.Emit(mist, o, dir * Random.Range(2f, 5f) + Vector3.up * Random.Range(0f, 1f),
                    Random.Range(0.25f, 0.6f), Random.Range(0.5f, 0.9f), Random.value < 0.5f ? Fx.RukiaWhite : Fx.RukiaIce);
            }
        // Rows go every 0.55 along the line; the loop catches up when a frame covers more than one
        // step, so reach moving from 0 to 1.2 adds rows at 0.55 and 1.1.
        while (placed + 0.55f <= reach && spikeMat != null) {
            placed += 0.55f;
            var p = Combat.GroundBelow(start + dir * placed + Vector3.up * 0.5f);
            // Two spikes per row at random offsets inside 90% of the width.
            for (int i = 0; i < 2; i++) {
                float lat = Random.Range(-width * 0.45f, width * 0.45f);
                // Spikes grow toward the end, up to 1.5 times larger at the full length.
                float size = Random.Range(0.5f, 1.1f) * Mathf.Lerp(1f, 1.5f, placed / Mathf.Max(1f, length));
                var spike = SoulReaperDraw.Piece(transform, PrimitiveType.Cube, p + side * lat, Vector3.zero, Vector3.zero, spikeMat);
                spike.position = p + side * lat;
                // The negative pitch tilts each spike's long z axis up and forward along the aim,
                // with random wobble and roll.
                spike.rotation = Quaternion.LookRotation(dir)
                    * Quaternion.Euler(-55f + Random.Range(-15f, 15f), Random.Range(-20f, 20f), Random.Range(0f, 360f));
                spikes.Add(spike); born.Add(t); sizes.Add(size);
            }
        }
        // spikes, born and sizes are parallel lists indexed together.
        for (int i = 0; i < spikes.Count; i++) {
            if (spikes[i] == null) continue;
            // Each spike pops from zero to full size over 0.12 s after it was placed.
            float pop = Mathf.Clamp01((t - born[i]) / 0.12f);
            float survive = sizes[i] * pop;
            spikes[i].localScale = new Vector3(0.22f * survive, 0.22f * survive, 1.3f * survive);
        }
        // spikeMat is shared by all spikes, so one alpha change fades them together.
        float fade = t < travel + 1.2f ? 1f : 1f - (t - travel - 1.2f) / 0.5f;
        if (spikeMat != null) Fx.SetColor(spikeMat, new Color(Fx.RukiaIce.r, Fx.RukiaIce.g, Fx.RukiaIce.b, 0.7f * Mathf.Clamp01(fade)));
    }

    void OnDestroy() {
        RoundEvents.Started -= Kill;
        RoundEvents.Ended -= Kill;
        if (spikeMat != null) Destroy(spikeMat);
    }
}

/// <summary>A trapped victim: six bars fly in from all sides trailing streaks and
///  clamp tight around them, with a burst as they lock.</summary>
internal class RukiaRodsFx : MonoBehaviour {
    uint npcId;
    Transform npc;
    Vector3 last;
    float seconds, t, girth = 0.6f;
    /// <summary>
    /// rods and trails are indexed together, one pair per bar.
    /// </summary>
    readonly Transform[] rods = new Transform[6];
    readonly LineRenderer[] trails = new LineRenderer[6];
    Material mat;

    public void Init(uint npcId, Vector3 at, float seconds) {
        this.npcId = npcId; this.seconds = seconds; last = at;
        // Mirror's spawned table resolves the network id; if it is missing the bars close on the
        // given point instead.
        if (NetworkClient.spawned.TryGetValue(npcId, out var id) && id != null) {
            npc = id.transform;
            var pawn = id.GetComponent<NpcBehaviour>();
            if (pawn != null) last = pawn.CenterPosition;
            var r = id.GetComponentInChildren<Renderer>();
            // Bar radius follows the first child renderer's widest horizontal extent, clamped to
            // 0.3–1.6.
            if (r != null) girth = Mathf.Clamp(Mathf.Max(r.bounds.extents.x, r.bounds.extents.z), 0.3f, 1.6f);
        }
        transform.position = last;
        mat = SoulReaperDraw.Mat(new Color(Fx.RukiaKido.r, Fx.RukiaKido.g, Fx.RukiaKido.b, 0.9f));
        for (int i = 0; i < 6; i++) {
            rods[i] = SoulReaperDraw.Piece(transform, PrimitiveType.Cube, Vector3.zero,
                new Vector3(0.5f, 0.06f, 1.8f), Vector3.zero, mat);
            trails[i] = Fx.NewLine(transform, "trail" + i);
            trails[i].sharedMaterial = Fx.SoftLine;
        }
        RoundEvents.Started += Kill;
        RoundEvents.Ended += Kill;
    }

    void Kill() { if (this != null) Destroy(gameObject); }

    void Update() {
        t += Time.deltaTime;
        if (t >= seconds + 0.4f) { Destroy(gameObject); return; }
        // Follows the victim while its transform exists; once it is gone, last stays put.
        if (npc != null) {
            var pawn = npc.GetComponent<NpcBehaviour>();
            last = pawn != null ? pawn.CenterPosition : npc.position + Vector3.up;
        }
        transform.position = last;

        float s = Mathf.Clamp01(t / 0.3f);
        // Cubic ease-out over 0.3 s: at s = 0.5 squeeze is 0.875.
        float squeeze = 1f - (1f - s) * (1f - s) * (1f - s);
        float fade = t < seconds ? 1f : 1f - (t - seconds) / 0.4f;
        for (int i = 0; i < 6; i++) {
            // Six bars 60° apart, turned by 0.3 rad.
            float a = i * Mathf.PI / 3f + 0.3f;
            var dir = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a));
            // Bars close from 7 units out to 0.9 beyond the victim's girth.
            float out_ = Mathf.Lerp(7f, girth + 0.9f, squeeze);
            var p = last + dir * out_ + Vector3.up * (Mathf.Sin(i * 1.7f) * 0.12f);
            rods[i].position = p;
            // Each bar's long z axis points at the victim.
            rods[i].rotation = Quaternion.LookRotation(-dir, Vector3.up);
            if (trails[i] != null) {
                trails[i].SetPosition(0, p + dir * 0.9f);
                // Streaks behind each bar shrink from 3 units to nothing and fade as the bars
                // close.
                trails[i].SetPosition(1, p + dir * (0.9f + 3f * (1f - squeeze)));
                Fx.SetLine(trails[i], Fx.RukiaKido, (1f - squeeze) * 0.8f, 0.3f);
            }
        }
        // True only on the frame t crosses 0.3 s, so the lock burst plays once.
        if (s >= 1f && t - Time.deltaTime < 0.3f)
            SoulReaperDraw.Burst(last, Fx.RukiaKido, 24, 3f, 0.12f, 0.5f, 0f);
        // Bar alpha pulses between 0.7 and 1 times 0.9 and fades over the last 0.4 s.
        if (mat != null) Fx.SetColor(mat, new Color(Fx.RukiaKido.r, Fx.RukiaKido.g, Fx.RukiaKido.b, 0.9f * Mathf.Clamp01(fade) * (0.85f + Mathf.Sin(t * 9f) * 0.15f)));
    }

    void OnDestroy() {
        RoundEvents.Started -= Kill;
        RoundEvents.Ended -= Kill;
        if (mat != null) Destroy(mat);
    }
}

/// <summary>The hand-seal: a spinning hexagon and star that rise from the hand,
///  widen and fade out.</summary>
internal class RukiaSealFx : MonoBehaviour {
    LineRenderer hex, star;
    Vector3 from;
    float t;

    public void Init(Vector3 hand) {
        from = hand;
        hex = Fx.NewLine(transform, "hex");
        hex.sharedMaterial = Fx.SoftLine;
        hex.loop = true;
        hex.positionCount = 6;
        star = Fx.NewLine(transform, "star");
        star.loop = true;
        star.positionCount = 6;
        RoundEvents.Started += Kill;
        RoundEvents.Ended += Kill;
    }

    void Kill() { if (this != null) Destroy(gameObject); }

    void Update() {
        t += Time.deltaTime;
        if (t >= 1.6f) { Destroy(gameObject); return; }
        float k = t / 1.6f;                       // the seal drifts upward, speeding up
        // Height is k² × 9: halfway through, at t = 0.8, it is 2.25 up, and at the end 9.
        var basePos = from + Vector3.up * (k * k * 9f);
        // Radius widens from 0.35 to 0.95 while the hexagon turns at 3 rad/s.
        float r = 0.35f + k * 0.6f, spin = t * 3f;
        for (int i = 0; i < 6; i++) {
            float a = spin + i * Mathf.PI / 3f;
            hex.SetPosition(i, basePos + new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * r);
            // i * 2 % 6 gives 0, 2, 4, 0, 2, 4, so the star joins every other hexagon corner,
            // turning the opposite way at 75% of the radius.
            float b = -spin + (i * 2 % 6) * Mathf.PI / 3f;
            star.SetPosition(i, basePos + new Vector3(Mathf.Cos(b), 0f, Mathf.Sin(b)) * r * 0.75f);
        }
        // Both lines fade linearly to zero over the 1.6 s.
        float fade = 1f - k;
        Fx.SetLine(hex, Fx.RukiaKido, fade, 0.12f);
        Fx.SetLine(star, Fx.RukiaWhite, fade, 0.04f);
    }

    void OnDestroy() {
        RoundEvents.Started -= Kill;
        RoundEvents.Ended -= Kill;
    }
}
}
