/*
 * Turns spell events into visual and audio effects. Most entry points check the shared
 * LineMaterial, create a named GameObject, add an effect component and pass it clamped arguments
 * through Init. Others forward to static Begin/End/For/Flash calls keyed by pawn, target id or
 * spell, so a later call can only reach an effect that an earlier call started. Sounds are often
 * played before the material check, so audio still plays when nothing can be drawn. The file also
 * handles distance-scaled screen shake, lazily built soft sprite materials, lit solid materials
 * with fallbacks, and small primitive-built model pieces. Robin's effects check OnePieceFx.On
 * instead of LineMaterial.
 */
using System;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

/// Effects: textured glowing bolts and rings, trails, particle bursts.
/// Every piece fails soft - a missing effect never takes down a cast.
internal static partial class Fx
{
    /// <summary>
    /// Point above the pawn's feet, raised by ObitoScale(pawn) world units. A null pawn gives the
    /// world origin.
    /// </summary>
    internal static Vector3 ObitoCenter(Pawn pawn)
    {
        if (pawn == null) return Vector3.zero;
        return pawn.transform.position + Vector3.up * ObitoScale(pawn);
    }

    /// <summary>
    /// Horizontal unit facing with two fallbacks. It first tries the flattened Bones.Facing, then
    /// the flattened transform.forward, then world forward. The 0.0001 threshold on sqrMagnitude
    /// rejects vectors shorter than 0.01, such as a facing pointed almost straight up or down,
    /// which flatten to nearly zero.
    /// </summary>
    internal static Vector3 ObitoFlatFacing(Pawn pawn)
    {
        if (pawn == null) return Vector3.forward;
        var facing = DomainHelpers.Flat(Bones.Facing(pawn));
        if (facing.sqrMagnitude < 0.0001f) facing = DomainHelpers.Flat(pawn.transform.forward);
        return facing.sqrMagnitude < 0.0001f ? Vector3.forward : facing.normalized;
    }

    /// <summary>
    /// Both pawns are looked up by id. A missing target skips the effect, but a missing caster is
    /// passed on as null. The duration is clamped to 0.5–120 s. The same serial value is later
    /// given to OrihimeTriangleFx.End by OrihimeSantenEnd.
    /// </summary>
    public static void OrihimeSanten(uint targetId, float seconds, uint casterId, int serial)
    {
        if (LineMaterial == null) return;
        Pawn target = SakuraHeal.PawnById(targetId);
        if (target == null) return;
        Pawn caster = SakuraHeal.PawnById(casterId);
        OrihimeTriangleFx.Begin(target, caster, Mathf.Clamp(seconds, 0.5f, 120f), serial);
    }

    /// <summary>
    /// The impact sound plays whether or not LineMaterial exists. Only the flash goes through the
    /// triangle effect registered for this target id.
    /// </summary>
    public static void OrihimeSantenHit(uint targetId, Vector3 at, FMODUnity.EventReference impact)
    {
        PlaySound(impact, at);
        OrihimeTriangleFx.Flash(targetId);
    }

    public static void OrihimeSantenEnd(uint targetId, int serial)
    {
        OrihimeTriangleFx.End(targetId, serial);
    }

    /// <summary>
    /// The radius is clamped to 0.5–20 and the duration to 0.5–60 s. The final false flag separates
    /// this dome from the one OrihimeReject builds with true.
    /// </summary>
    public static void OrihimeSoten(Vector3 at, float radius, float seconds)
    {
        if (LineMaterial == null) return;
        var go = new GameObject("MOD_OrihimeSoten");
        var fx = go.AddComponent<OrihimeDomeFx>();
        fx.Init(at, Mathf.Clamp(radius, 0.5f, 20f), Mathf.Clamp(seconds, 0.5f, 60f), false);
    }

    /// <summary>
    /// Travel time is clamped to 0.05–5 s. The impact sound is handed to the component rather than
    /// played here.
    /// </summary>
    public static void OrihimeKoten(Vector3 from, Vector3 to, float travel,
        FMODUnity.EventReference impact)
    {
        if (LineMaterial == null) return;
        var go = new GameObject("MOD_OrihimeKoten");
        var fx = go.AddComponent<OrihimeKotenFx>();
        fx.Init(from, to, Mathf.Clamp(travel, 0.05f, 5f), impact);
    }

    /// <summary>
    /// Panels last 0.5–120 s and are closed later by caster id through OrihimeShitenReflect or
    /// OrihimeShitenEnd.
    /// </summary>
    public static void OrihimeShiten(Pawn pawn, float seconds)
    {
        if (LineMaterial == null || pawn == null) return;
        OrihimePanelsFx.Begin(pawn, Mathf.Clamp(seconds, 0.5f, 120f));
    }

    /// <summary>
    /// The sound and the panel close (End with true) run before the material check, so the shield
    /// still closes and is heard when nothing can be drawn. Only then come the gold beam from the
    /// shield to the target and the two bursts, a larger warm one at the target and a white one at
    /// the shield.
    /// </summary>
    public static void OrihimeShitenReflect(uint casterId, Vector3 shield, Vector3 to, FMODUnity.EventReference impact)
    {
        PlaySound(impact, to);
        OrihimePanelsFx.End(casterId, true);
        if (LineMaterial == null) return;
        Beam(shield, to, OrihimeGold, 0.18f, 0.35f);
        OrihimeBurstFx.Spawn(to, 1f, OrihimeWarm, OrihimeGold, 0.45f);
        OrihimeBurstFx.Spawn(shield, 0.6f, Color.white, OrihimeGold, 0.35f);
    }

    public static void OrihimeShitenEnd(uint casterId)
    {
        // Passes false, unlike the reflect path, which passes true to End.
        OrihimePanelsFx.End(casterId, false);
    }

    /// <summary>
    /// A revive gives a larger and longer dome (1.3 instead of 1, 2.4 s instead of 1.6 s). The true
    /// flag marks this kind of dome, unlike the Soten dome.
    /// </summary>
    public static void OrihimeReject(uint targetId, Vector3 at, bool revived)
    {
        if (LineMaterial == null) return;
        var go = new GameObject("MOD_OrihimeReject");
        var fx = go.AddComponent<OrihimeDomeFx>();
        fx.Init(at, revived ? 1.3f : 1f, revived ? 2.4f : 1.6f, true);
    }

    public static void OrochimaruShadowSnakes(Pawn caster, uint targetId, Vector3 point,
        float bite, float yank, int kind, int poisonSeconds, FMODUnity.EventReference impact)
    {
        // Without a line material only the impact sound plays. Otherwise the component receives
        // the sound and plays it itself.
        if (LineMaterial == null)
        {
            PlaySound(impact, point);
            return;
        }
        var go = new GameObject("MOD_ShadowSnakesFx");
        var fx = go.AddComponent<OrochimaruShadowSnakesFx>();
        fx.Init(caster, targetId, point, bite, yank, kind, poisonSeconds, impact);
    }

    public static void OrochimaruKusanagi(Pawn caster, uint targetId, Vector3 end, float extend,
        int kind, FMODUnity.EventReference impact)
    {
        // This effect is gated on the caster, not on LineMaterial. With no caster only the impact
        // sound plays.
        if (caster == null)
        {
            PlaySound(impact, end);
            return;
        }
        var go = new GameObject("MOD_KusanagiFx");
        var fx = go.AddComponent<OrochimaruKusanagiFx>();
        fx.Init(caster, targetId, end, extend, kind, impact);
    }

    public static void OrochimaruHeavenCurse(Pawn caster, uint targetId, Vector3 at, float seconds,
        float value, int kind, FMODUnity.EventReference impact, FMODUnity.EventReference boost)
    {
        // The bite visual needs both a material and a caster, and is drawn for every kind.
        if (LineMaterial != null && caster != null)
        {
            var bite = new GameObject("MOD_CurseBite");
            var fx = bite.AddComponent<OrochimaruBiteFx>();
            fx.Init(caster, targetId, at, 0.28f, impact);
        }

        // The target may not resolve. For kind 1 that ends the call with no marks and no boost
        // sound.
        Transform target = OrochimaruTarget.Find(targetId);
        if (kind == 1)
        {
            Pawn pawn = target != null ? target.GetComponent<Pawn>() : null;
            if (pawn == null) return;
            // The speed boost is applied only on the client whose local player is the target.
            // Every client still draws the marks and plays the boost sound.
            if (pawn.isLocalPlayer)
            {
                SpeedBoost.Apply(pawn, "OrochimaruHeavenCurse", value, seconds);
            }
            if (LineMaterial != null)
            {
                OrochimaruMarksPawnFx.Begin(pawn, seconds, 0.28f);
            }
            PlaySound(boost, at);
            return;
        }

        // For kinds other than 1 the marks effect carries the impact sound. Without a material the
        // sound is played directly, so it is heard in both branches.
        if (LineMaterial != null)
        {
            OrochimaruMarksTargetFx.Begin(targetId, at, seconds, value, 0.28f, impact);
        }
        else
        {
            PlaySound(impact, at);
        }
    }

    public static void OrochimaruSnakeErupt(Spell spell, Transform caster, Vector3 spot,
        float delay, float duration, float size, FMODUnity.EventReference impact,
        FMODUnity.EventReference rumble)
    {
        // Erupt registers a snake for this spell. The Move, Squeeze, Sink and Release calls below
        // find it through For(spell) and quietly do nothing if no snake exists, so Erupt must come
        // first.
        if (spell == null) return;
        OrochimaruGiantSnakeFx.Erupt(spell, caster, spot, delay, duration, size, impact, rumble);
    }

    public static void OrochimaruSnakeMove(Spell spell, Vector3 from, Vector3 to, float time)
    {
        var fx = OrochimaruGiantSnakeFx.For(spell);
        fx?.Move(from, to, time);
    }

    public static void OrochimaruSnakeSqueeze(Spell spell, uint targetId, Vector3 at, int pulse)
    {
        var fx = OrochimaruGiantSnakeFx.For(spell);
        fx?.Squeeze(targetId, at, pulse);
    }

    public static void OrochimaruSnakeSink(Spell spell, Vector3 at)
    {
        var fx = OrochimaruGiantSnakeFx.For(spell);
        fx?.Sink(at);
    }

    public static void OrochimaruSnakeRelease(Spell spell, Vector3 at)
    {
        var fx = OrochimaruGiantSnakeFx.For(spell);
        fx?.Release(at);
    }

    public static void PainPush(Vector3 feet, float radius, float shatter, float scale, Transform caster, FMODUnity.EventReference sound)
    {
        // The sound and shake always happen. The shake reaches 8 units past the push radius at
        // strength 0.7, before the material check.
        PlaySound(sound, feet);
        Shake(feet, radius + 8f, 0.7f);
        if (LineMaterial == null) return;
        var go = new GameObject("MOD_PainPush");
        var fx = go.AddComponent<PainPushFx>();
        fx.Init(feet, radius, shatter, scale, caster);
    }

    public static void PainPull(Vector3 feet, float radius, float scale, Transform caster, FMODUnity.EventReference sound)
    {
        PlaySound(sound, feet);
        // The pull uses a gentler shake than the push, reaching 4 units past the radius at
        // strength 0.35.
        Shake(feet, radius + 4f, 0.35f);
        if (LineMaterial == null) return;
        var go = new GameObject("MOD_PainPull");
        var fx = go.AddComponent<PainPullFx>();
        fx.Init(feet, radius, scale, caster);
    }

    public static void PainSamsaraHead(Vector3 spot, float yaw, float size, float rise, float life, FMODUnity.EventReference sound)
    {
        PlaySound(sound, spot);
        // The shake reach here is a fixed 18 units at strength 0.45, whatever the head's size.
        Shake(spot, 18f, 0.45f);
        if (LineMaterial == null) return;
        var go = new GameObject("MOD_PainSamsaraHead");
        var fx = go.AddComponent<PainSamsaraHeadFx>();
        fx.Init(spot, yaw, size, rise, life);
    }

    public static void PainSamsaraSoul(Vector3 mouth, uint targetId, float delay, float travel)
    {
        if (LineMaterial == null) return;
        var go = new GameObject("MOD_PainSoul");
        var fx = go.AddComponent<PainSoulFx>();
        fx.Init(mouth, targetId, delay, travel);
    }

    /// <summary>
    /// Held rumble that weakens linearly with the local pawn's distance. For example, with reach
    /// 10, distance 4 and level 0.5, it gives 0.5 × (1 − 0.4) = 0.3. HoldShake only raises the
    /// trauma, and any exception is swallowed.
    /// </summary>
    internal static void PainRumble(Vector3 at, float reach, float level)
    {
        try
        {
            Pawn local = Pawn.LocalInstance;
            if (local == null) return;
            float dist = Vector3.Distance(local.transform.position, at);
            if (dist >= reach) return;
            HoldShake(level * (1f - dist / reach));
        }
        catch (Exception)
        { }
    }

    internal static GameObject PainRockPiece(Transform parent, Vector3 pos, float size, Material mat)
    {
        // About 55% of pieces are cubes and the rest spheres. Each axis gets its own random
        // stretch, with the height squatter (0.55–1.1) than the width and depth (0.7–1.3), all
        // times size, plus a random rotation.
        PrimitiveType kind = UnityEngine.Random.value < 0.55f ? PrimitiveType.Cube : PrimitiveType.Sphere;
        Vector3 scale = new Vector3(
            UnityEngine.Random.Range(0.7f, 1.3f),
            UnityEngine.Random.Range(0.55f, 1.1f),
            UnityEngine.Random.Range(0.7f, 1.3f)) * size;
        return Part(parent, kind, pos, scale, UnityEngine.Random.rotation.eulerAngles, mat);
    }

    /// A soft round sprite (smooth radial falloff) instead of the pixel font's hard blocky dot.
    public static Material SoftDot
    {
        get
        {
            // Built once, the first time this is read while LineMaterial exists, then cached in
            // softDot. Until then the plain LineMaterial is returned.
            if (softDot == null && LineMaterial != null)
                softDot = Textured("MOD_SoftDot", MakeTexture(64, 64, (u, v) =>
                {
                    // Distance from the texture centre, scaled so the middle of an edge is 1. The
                    // corners go past 1 and clamp to zero alpha.
                    float r = Mathf.Sqrt((u - 0.5f) * (u - 0.5f) + (v - 0.5f) * (v - 0.5f)) * 2f;
                    float a = Mathf.Clamp01(1f - r);
                    // Smoothstep of the linear falloff. For example, r = 0.5 gives a = 0.5 and
                    // alpha 0.5, while the centre is 1 and the rim 0.
                    return a * a * (3f - 2f * a);
                }));
            return softDot != null ? softDot : LineMaterial;
        }
    }

    /// A thin smooth line sprite that runs along the mesh UVs.
    public static Material SoftLine
    {
        get
        {
            // Cached the same way as SoftDot. The 4×64 texture varies only along v, so its alpha
            // runs across the width of the line.
            if (softLine == null && LineMaterial != null)
                softLine = Textured("MOD_SoftLine", MakeTexture(4, 64, (u, v) =>
                {
                    // Alpha is 1 at v = 0.5 and 0 at both edges, smoothed the same way as the dot.
                    float d = Mathf.Clamp01(1f - Mathf.Abs(v - 0.5f) * 2f);
                    return d * d * (3f - 2f * d);
                }));
            return softLine != null ? softLine : LineMaterial;
        }
    }

    private static Material Textured(string name, Texture2D tex)
    {
        // Copies LineMaterial, so the shader and blend settings come from it and only the texture
        // differs. HideAndDontSave keeps the copy out of the hierarchy and scene saving.
        return new Material(LineMaterial)
        {
            name = name,
            hideFlags = HideFlags.HideAndDontSave,
            mainTexture = tex
        };
    }

    private static Texture2D MakeTexture(int w, int h, Func<float, float, float> alpha)
    {
        // Clamp wrapping stops the transparent edges from bleeding into the opposite side under
        // bilinear filtering.
        var t = new Texture2D(w, h, TextureFormat.RGBA32, false)
        {
            wrapMode = TextureWrapMode.Clamp,
            filterMode = FilterMode.Bilinear,
            hideFlags = HideFlags.HideAndDontSave
        };
        var pix = new Color32[w * h];
        for (int y = 0; y < h; y++)
            for (int x = 0; x < w; x++)
            {
                // Samples at pixel centres, so u and v lie strictly between 0 and 1. For example,
                // with w = 4, u runs 0.125, 0.375, 0.625, 0.875. Colour is always white, and the
                // callback decides only the alpha.
                float a = Mathf.Clamp01(alpha((x + 0.5f) / w, (y + 0.5f) / h));
                pix[y * w + x] = new Color32(255, 255, 255, (byte)Mathf.RoundToInt(a * 255f));
            }
        t.SetPixels32(pix);
        // Uploads without mipmaps and marks the texture no longer readable, which drops its
        // CPU-side pixel copy.
        t.Apply(false, true);
        return t;
    }

    public static void Thunderbolt(Vector3 from, Vector3 to)
    {
        if (LineMaterial == null) return;
        var go = new GameObject("MOD_Thunderbolt");
        var lit = go.AddComponent<LightningFx>();
        // Thunderbolt and Zap differ only in the flag passed to LightningFx.Init.
        lit.Init(from, to, true);
    }

    public static void Zap(Vector3 from, Vector3 to)
    {
        if (LineMaterial == null) return;
        var go = new GameObject("MOD_Zap");
        var lit = go.AddComponent<LightningFx>();
        lit.Init(from, to, false);
    }

    public static void FireBlast(Vector3 from, Vector3 to, float travel, float radius)
    {
        if (LineMaterial == null) return;
        var go = new GameObject("MOD_Fireball");
        var ball = go.AddComponent<FireballFx>();
        // Travel time is clamped to 0.05–10 s while the radius passes through unclamped. Meteor
        // differs only by the false flag.
        ball.Init(from, to, Mathf.Clamp(travel, 0.05f, 10f), radius, true);
    }

    public static void Meteor(Vector3 from, Vector3 to, float travel, float radius)
    {
        if (LineMaterial == null) return;
        var go = new GameObject("MOD_Meteor");
        var ball = go.AddComponent<FireballFx>();
        ball.Init(from, to, Mathf.Clamp(travel, 0.05f, 10f), radius, false);
    }

    public static void HyperBeam(Spell spell, Pawn caster, float duration, float range)
    {
        if (LineMaterial == null || spell == null || caster == null) return;
        // The duration is clamped to 0.2–12 s and the range is at least 1.
        HyperBeamFx.Begin(spell, caster, Mathf.Clamp(duration, 0.2f, 12f), Mathf.Max(1f, range));
    }

    public static void Earthquake(Vector3 center, float radius)
    {
        if (LineMaterial == null) return;
        var go = new GameObject("MOD_Earthquake");
        var quake = go.AddComponent<QuakeFx>();
        quake.Init(center, radius);
    }

    // --------------------------------------------------------------- screen shake

    public static void Shake(Vector3 at, float reach, float strength)
    {
        try
        {
            Pawn local = Pawn.LocalInstance;
            CameraManager cam = CameraManager.Instance;
            if (local == null || cam == null || cam.screenShake == null) return;
            float dist = Vector3.Distance(local.transform.position, at);
            if (dist >= reach) return;
            cam.screenShake.AddShakeTrauma(strength * (1f - dist / reach));
        }
        catch (Exception)
        {
        }
    }

    /// Keep the camera trembling for a held spell - raise-only so nothing else is disturbed.
    public static void HoldShake(float level)
    {
        // Unlike Shake, this has no try/catch and no distance falloff. It only ever raises trauma,
        // so a stronger shake already running is left alone.
        CameraManager cam = CameraManager.Instance;
        if (cam == null || cam.screenShake == null) return;
        if (cam.screenShake.trauma < level) cam.screenShake.trauma = level;
    }

    // --------------------------------------------------------------- shared helpers

    /// Fills the points along a-b with a random sideways jitter that is largest mid-way.
    public static void Jagged(Vector3[] pts, Vector3 a, Vector3 b, float amplitude)
    {
        // Builds a side/up frame perpendicular to the segment. An empty array fills nothing, and a
        // zero-length segment uses forward as its direction.
        int count = pts.Length;
        Vector3 span = b - a;
        float len = span.magnitude;
        Vector3 dir = len > 0.0001f ? span / len : Vector3.forward;
        Vector3 side = Vector3.Cross(dir, Vector3.up);
        // A vertical segment crossed with world up is zero, so world right is used to get a usable
        // side axis.
        if (side.sqrMagnitude < 0.001f) side = Vector3.Cross(dir, Vector3.right);
        side.Normalize();
        Vector3 up = Vector3.Cross(side, dir);
        for (int i = 0; i < count; i++)
        {
            // t runs from 0 to 1 inclusive, and a single point sits at a. Because sin(πt) is 0 at
            // both ends, the first and last points land exactly on a and b. With 5 points, the
            // middle one (t = 0.5) gets the full amplitude on each axis.
            float t = count == 1 ? 0f : (float)i / (count - 1);
            float swell = Mathf.Sin(t * Mathf.PI);
            pts[i] = a + span * t
                + (side * UnityEngine.Random.Range(-1f, 1f) + up * UnityEngine.Random.Range(-1f, 1f)) * (amplitude * swell);
        }
    }

    /// A world-space particle system that only emits by hand, with soft dots that fade out.
    public static ParticleSystem NewParticles(Transform parent, string name, int max, float gravity = 0f)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        var ps = go.AddComponent<ParticleSystem>();
        // Stops and clears right after adding the system, so it can't emit before the settings
        // below are in place.
        ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        var main = ps.main;
        main.duration = 1f;
        main.loop = true;
        main.playOnAwake = false;
        main.startLifetime = 1f;
        main.startSpeed = 0f;
        main.startSize = 0.2f;
        // World simulation keeps emitted particles where they were spawned even if the parent
        // moves.
        main.simulationSpace = ParticleSystemSimulationSpace.World;
        main.maxParticles = max;
        main.gravityModifier = gravity;
        var emission = ps.emission;
        // A zero rate and a disabled shape mean particles appear only through Emit, at the exact
        // given position.
        emission.rateOverTime = 0f;
        var shape = ps.shape;
        shape.enabled = false;
        var fade = ps.colorOverLifetime;
        fade.enabled = true;
        var gradient = new Gradient();
        gradient.SetKeys(
            new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
            new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(0.8f, 0.5f), new GradientAlphaKey(0f, 1f) });
        fade.color = gradient;
        var rend = go.GetComponent<ParticleSystemRenderer>();
        rend.sharedMaterial = SoftDot;
        rend.renderMode = ParticleSystemRenderMode.Billboard;
        rend.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        rend.receiveShadows = false;
        // Play is needed so that hand-emitted particles are simulated and fade.
        ps.Play();
        return ps;
    }

    public static void Emit(ParticleSystem ps, Vector3 pos, Vector3 vel, float size, float life, Color color)
    {
        if (ps == null) return;
        var emit = new ParticleSystem.EmitParams
        {
            position = pos,
            velocity = vel,
            startSize = size,
            startLifetime = life,
            startColor = color,
            applyShapeToPosition = false
        };
        // Emits exactly one particle whose position, velocity, size, life and colour override the
        // system defaults.
        ps.Emit(emit, 1);
    }

    public static void SetLine(LineRenderer lr, Color color, float alpha, float width)
    {
        if (lr == null) return;
        // The alpha scales the colour's own alpha rather than replacing it, and is clamped to 0–1.
        // The width is floored at 0.
        color.a *= Mathf.Clamp01(alpha);
        lr.startColor = color;
        lr.endColor = color;
        lr.widthMultiplier = Mathf.Max(0f, width);
    }

    public static void BodySlamLeap(Transform caster)
    {
        if (LineMaterial == null || caster == null) return;
        var go = new GameObject("MOD_BodySlamLeap");
        var fx = go.AddComponent<LeapTrailFx>();
        fx.Init(caster);
    }

    public static void BodySlamImpact(Vector3 floor, float radius)
    {
        // The explosion sound plays even when Earthquake skips its visual for lack of a material.
        Earthquake(floor, radius);
        PlaySound(GameParts.ExplosionSfx, floor);
    }

    public static void GunkShot(Spell spell, Vector3 from, Vector3 to, float travel, float radius, SpellData sounds)
    {
        if (LineMaterial == null) return;
        var go = new GameObject("MOD_GunkShot");
        var fx = go.AddComponent<GunkFx>();
        // Travel time is clamped to 0.1–6 s and the radius to 0.5–10. The SpellData is passed
        // through for the component's sounds.
        fx.Init(spell, from, to, Mathf.Clamp(travel, 0.1f, 6f), Mathf.Clamp(radius, 0.5f, 10f), sounds);
    }

    public static void TrickRoomOpen(TrickRoom.Zone zone, FMODUnity.EventReference sound)
    {
        if (zone == null) return;
        // The client-side Trick Room setup and the sound run before the material check, so they
        // happen even when the room isn't drawn.
        TrickRoomClient.Ensure();
        PlaySound(sound, zone.Center);
        if (LineMaterial == null) return;
        var go = new GameObject("MOD_TrickRoom");
        var fx = go.AddComponent<TrickRoomFx>();
        fx.Init(zone);
    }

    public static void Bird(Pawn pawn, float duration, float speed, float climb, bool thirdPerson, FMODUnity.EventReference sound)
    {
        if (pawn == null) return;
        // A pawn keeps one bird effect. A repeat cast only extends its duration, and the new
        // speed, climb, view and sound are ignored.
        BirdFx existing = BirdFx.For(pawn);
        if (existing != null)
        {
            existing.Extend(duration);
            return;
        }
        var go = new GameObject("MOD_Bird");
        var fx = go.AddComponent<BirdFx>();
        fx.Init(pawn, duration, speed, climb, thirdPerson, sound);
    }

    public static void RikaSummon(Spell spell, Transform caster, float duration, float size)
    {
        // Only summoning is gated. Strike and Dismiss are forwarded unconditionally, and RikaFx
        // handles a spell with no summon.
        if (LineMaterial == null || spell == null || caster == null) return;
        RikaFx.Summon(spell, caster, duration, size);
    }

    public static void RikaStrike(Spell spell, Vector3 target, FMODUnity.EventReference impact)
    {
        RikaFx.Strike(spell, target, impact);
    }

    public static void RikaDismiss(Spell spell)
    {
        RikaFx.Dismiss(spell);
    }

    // ------ game colour handling ------

    /// A game-lit solid material (URP Lit), so model parts take the game's light, shadows and
    /// time-of-day tints instead of floating as self-lit flat colours.
    public static Material Solid(Color c, float glow = 0f, bool plain = false)
    {
        // Tries the game's own look first, unless plain is set, the game look is inactive, an
        // earlier attempt failed, or the glow is 0.5 or more and the game look can't glow.
        if (!plain && (glow < 0.5f || GameLook.CanGlow) && !gameLookFailed && GameLook.Active)
        {
            try { return GameLook.Solid(c, glow); }
            catch (Exception ex)
            {
                // One failure turns the game look off for the rest of the session, so later
                // materials go straight to the fallbacks.
                gameLookFailed = true;
                Plugin.Log.LogWarning("Game look: a material couldn't be made with the game's shader ("
                    + ex.Message + "); using the plain look.");
            }
        }
        // The URP Lit lookup and its log line happen once. A missing shader is remembered as null,
        // and every later call then falls back to Tinted.
        if (!litChecked)
        {
            litChecked = true;
            litShader = Shader.Find("Universal Render Pipeline/Lit");
            Plugin.Log.LogInfo(litShader != null
                ? "Solid models use the game's URP Lit shader."
                : "URP Lit shader not found; solid models use flat colours.");
        }
        if (litShader == null) return Tinted(c);
        // Every call creates a new material instance.
        var mat = new Material(litShader) { hideFlags = HideFlags.HideAndDontSave };
        if (mat.HasProperty("_BaseColor")) mat.SetColor("_BaseColor", c);
        if (mat.HasProperty("_Smoothness")) mat.SetFloat("_Smoothness", 0.15f);
        if (glow > 0f && mat.HasProperty("_EmissionColor"))
        {
            mat.EnableKeyword("_EMISSION");
            mat.globalIlluminationFlags = MaterialGlobalIlluminationFlags.RealtimeEmissive;
            // The emission uses the colour with its alpha forced to 1, scaled by glow. For
            // example, glow 2 doubles each channel.
            mat.SetColor("_EmissionColor", new Color(c.r, c.g, c.b, 1f) * glow);
        }
        return mat;
    }

    public static void SetSmoothness(Material m, float smoothness, float metallic = -1f)
    {
        if (m == null) return;
        // Materials made by the game look are adjusted through it. The default metallic of −1
        // leaves metallic unchanged.
        if (GameLook.Owns(m)) { GameLook.SetSmoothness(m, smoothness); return; }
        if (m.HasProperty("_Smoothness")) m.SetFloat("_Smoothness", smoothness);
        if (metallic >= 0f && m.HasProperty("_Metallic")) m.SetFloat("_Metallic", metallic);
    }

    public static void SetEmission(Material m, Color c)
    {
        if (m == null) return;
        if (GameLook.Owns(m)) { GameLook.SetEmission(m, c); return; }
        if (!m.HasProperty("_EmissionColor")) return;
        m.EnableKeyword("_EMISSION");
        m.globalIlluminationFlags = MaterialGlobalIlluminationFlags.RealtimeEmissive;
        m.SetColor("_EmissionColor", c);
    }

    /// Sets the main texture and its tiling on whichever main-texture slots the material has.
    public static void SetMainTexture(Material m, Texture tex, Vector2 tiling)
    {
        if (m == null) return;
        if (GameLook.Owns(m)) { GameLook.SetTexture(m, tex, tiling); return; }
        // Covers both the URP and the built-in main-texture names, setting every one the material
        // has.
        foreach (var prop in new[] { "_BaseMap", "_MainTex" })
        {
            if (!m.HasProperty(prop)) continue;
            m.SetTexture(prop, tex);
            m.SetTextureScale(prop, tiling);
        }
    }

    /// A capsule part along a segment (joints between shapes).
    public static void PlaceBone(Transform bone, Vector3 a, Vector3 b, float thickness)
    {
        // Unity's capsule and cylinder primitives are 2 units tall at scale 1, so a y scale of len
        // × 0.5 makes the part span exactly a to b. The rotation turns local up onto the segment,
        // and a zero-length segment gets identity rotation and zero height.
        Vector3 d = b - a;
        float len = d.magnitude;
        bone.position = (a + b) * 0.5f;
        bone.rotation = len > 0.0001f
            ? Quaternion.FromToRotation(Vector3.up, d / len)
            : Quaternion.identity;
        bone.localScale = new Vector3(thickness, len * 0.5f, thickness);
    }

    // --------------------------------------------------------------- Robin's prefabs

    public static void RobinArms(NpcBehaviour npc, Vector3 at, float seconds, bool ring)
    {
        // Robin's effects are gated on OnePieceFx.On, not on LineMaterial.
        if (!OnePieceFx.On) return;
        var go = new GameObject("MOD_RobinArms");
        var fx = go.AddComponent<RobinArmsFx>();
        fx.Init(npc, at, seconds, ring);
    }

    public static void RobinEye(Vector3 at, float seconds, float yaw)
    {
        if (!OnePieceFx.On) return;
        var go = new GameObject("MOD_RobinEye");
        var fx = go.AddComponent<RobinEyeFx>();
        fx.Init(at, seconds, yaw);
    }

    public static void RobinWings(Pawn pawn, float seconds)
    {
        if (!OnePieceFx.On || pawn == null) return;
        var go = new GameObject("MOD_RobinWings");
        var fx = go.AddComponent<RobinWingsFx>();
        fx.Init(pawn, seconds);
    }

    public static void RobinHands(OnePieceSpell spell, Vector3 floor, float radius, float delay, Vector3 flat)
    {
        if (!OnePieceFx.On) return;
        var go = new GameObject("MOD_RobinHands");
        var fx = go.AddComponent<RobinHandsFx>();
        fx.Init(spell, floor, radius, delay, flat);
    }

    /// One of Robin's arms: a pale arm with a palm, fingers and a thumb, hanging from its shoulder.
    public static Transform RobinArm(Transform parent, float length, float thick)
    {
        // The arm runs along the root's local up axis. The cylinder centred at length/2 spans 0 to
        // length, and the hand is placed at the tip. There are three fingers spaced 0.75 thick
        // apart and tilted 25° about x, and a thumb offset to +x and rolled −45°. All sizes scale
        // with thick, and the arm root is returned so the caller can aim it.
        Material m = OnePieceFx.Solid(RobinSkin, 0.05f);
        var arm = new GameObject("arm").transform;
        arm.SetParent(parent, false);
        Part(arm, PrimitiveType.Cylinder, new Vector3(0f, length * 0.5f, 0f),
            new Vector3(thick, length * 0.5f, thick), Vector3.zero, m);
        var hand = new GameObject("hand").transform;
        hand.SetParent(arm, false);
        hand.localPosition = new Vector3(0f, length, 0f);
        Part(hand, PrimitiveType.Sphere, new Vector3(0f, thick * 1.2f, 0f),
            new Vector3(thick * 2.2f, thick * 2.6f, thick * 1.0f), Vector3.zero, m);
        for (int i = 0; i < 3; i++)
        {
            Part(hand, PrimitiveType.Capsule,
                new Vector3((i - 1) * thick * 0.75f, thick * 3.0f, thick * 0.3f),
                new Vector3(thick * 0.45f, thick * 1.1f, thick * 0.45f),
                new Vector3(25f, 0f, 0f), m);
        }
        Part(hand, PrimitiveType.Capsule,
            new Vector3(thick * 1.3f, thick * 1.6f, thick * 0.2f),
            new Vector3(thick * 0.45f, thick * 0.8f, thick * 0.45f),
            new Vector3(0f, 0f, -45f), m);
        return arm;
    }
}
