using System;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

internal static partial class Fx
{
    /// <summary>
    /// Draw-only: with no line material or no pawn nothing happens, not even a sound.
    /// </summary>
    public static void HidanFizzle(Pawn pawn)
    {
        if (LineMaterial == null || pawn == null) return;
        GameObject go = new("MOD_HidanFizzle");
        go.AddComponent<HidanSparkFx>().Init(HidanStabFx.ChestOf(pawn), 0.7f, new Color(0.45f, 0.4f, 0.42f, 1f));
    }

    /// <summary>Hiruzen's main throw: the parent shuriken flies from the hand to the split point.</summary>
    public static void HiruzenShurikenThrow(Vector3 from, Vector3 split, float time)
    {
        if (LineMaterial == null) return;
        // Unlike a child throw, the parent never sticks and carries no impact sound.
        HiruzenShurikenFx.Spawn(from, split, time, 1.35f, true, false, default);
    }

    /// <summary>One of Hiruzen's child shurikens; one that sticks stays in place.</summary>
    public static void HiruzenShurikenChild(Vector3 from, Vector3 to, float time, bool sticks, EventReference impact)
    {
        if (LineMaterial == null) return;
        HiruzenShurikenFx.Spawn(from, to, time, 1f, false, sticks, impact);
    }

    /// <summary>Fire Dragon: the head streak from the mouth to the impact. Without the line
    /// material only the impact sound plays.</summary>
    public static void HiruzenFireDragon(Pawn caster, Vector3 mouth, Vector3 end, float travel,
                                         EventReference impact)
    {
        // Without the material the impact is still heard at the end point.
        if (LineMaterial == null) { PlaySound(impact, end); return; }
        GameObject go = new("MOD_HiruzenFireDragon");
        go.AddComponent<HiruzenFireDragonFx>().Init(caster, mouth, end, travel, impact);
    }

    // -- Enma staff ------------
    // The staff is HiruzenStaffFx's, drawn while the hold lasts.
    public static void HiruzenEnmaSummon(Pawn pawn, float duration, float formTime)
    {
        // Swing, Extend and End below forward to HiruzenStaffFx with no material or null checks.
        // They can arrive for a pawn whose staff this call never began.
        if (LineMaterial == null || pawn == null) return;
        HiruzenStaffFx.Begin(pawn, duration, formTime);
    }

    public static void HiruzenEnmaSwing(Pawn pawn, float yaw, float reach, bool hit, EventReference impact)
        => HiruzenStaffFx.Swing(pawn, yaw, reach, hit, impact);

    public static void HiruzenEnmaExtend(Pawn pawn, Vector3 end, bool hit, EventReference impact)
        => HiruzenStaffFx.Extend(pawn, end, hit, impact);

    public static void HiruzenEnmaEnd(uint netId, Vector3 at)
        => HiruzenStaffFx.End(netId);

    public static void InoMindWave(Spell spell, Pawn caster, uint targetId, Vector3 at, float seconds, bool isPlayer, EventReference sound)
    {
        // The sound plays first, whatever the material, the origin or the target.
        PlaySound(sound, at);

        // The projectile leaves from the wand tip for whoever's holding it;
        // anyone else sees it leave their hand.
        Vector3 origin = at;
        // The origin falls back from the wand tip to the caster's hand. With neither, it falls
        // back to the target point itself, and the wave then has no length.
        if (PokeAim.WandTip(spell, out Vector3 tip)) origin = tip;
        else if (caster != null) origin = Bones.Hand(caster, false);

        if (LineMaterial != null)
        {
            new GameObject("MOD_InoWave").AddComponent<InoWaveFx>().Init(origin, at);
        }
        // The daze begins whether or not the line material exists. Only the wave needs the
        // material.
        InoDazeFx.Begin(targetId, seconds);
        // The scramble only plays on the client whose own pawn was hit. The lookup fails if the
        // target isn't spawned here, and the null check skips an entry whose object is gone.
        if (isPlayer
            && NetworkClient.spawned.TryGetValue(targetId, out NetworkIdentity ni)
            && ni != null
            && ni.GetComponent<Pawn>() is { isLocalPlayer: true } mine)
        {
            InoScrambleFx.Begin(mine, seconds);
        }
    }

    // ==== Ino's link bond ====
    public static void InoMindLink(Pawn caster, float duration, EventReference sound)
    {
        // The sound needs the caster's position. The link effect is started with the caster as
        // given.
        if (caster != null) PlaySound(sound, caster.transform.position);
        if (LineMaterial != null) InoLinkFx.Begin(caster, duration);
    }

    // ================= Ino Yamanaka: Medical =================
    public static void InoMedical(Spell spell, Pawn caster, float duration, float radius)
    {
        if (caster == null) return;
        // The heal sound plays at 0.6 volume before the material check, so it is heard even when
        // nothing is drawn.
        PlayQuiet(GameParts.HealSfx, caster.transform.position, 0.6f);
        if (LineMaterial == null) return;
        InoMedicalFx.Begin(spell, caster, duration, radius);
    }

    /// <summary>The Medical mode ends.</summary>
    public static void InoMedicalStop(Spell spell) => InoMedicalFx.Stop(spell);

    // ==== Ino's Mind Switch ====
    /// <summary>The switch begins: the mind cue and pooled mind VFX at the spot, then the switch effect.</summary>
    public static void InoSwitchBegin(Spell spell, Pawn caster, uint npcId, float seconds, Vector3 at)
    {
        // These cues can be unset, so each is played only when it holds an event.
        if (!InoParts.MindSfx.IsNull) PlaySound(InoParts.MindSfx, at);
        InoGameVfx(at);
        // The switch effect starts whatever the line material and the VFX outcome.
        InoSwitchFx.Begin(spell, caster, npcId, seconds);
    }

    /// <summary>The switch ends: the release cue and pooled mind VFX at the spot, then the effect clears.</summary>
    public static void InoSwitchEnd(Spell spell, Vector3 at)
    {
        if (!InoParts.MindReleaseSfx.IsNull) PlaySound(InoParts.MindReleaseSfx, at);
        InoGameVfx(at);
        InoSwitchFx.End(spell);
    }

    // Pooled mind puff — silently skipped if that slot can't play.
    private static void InoGameVfx(Vector3 at)
    {
        // Skipped when the pool asset or the manager is missing, or when game effects are turned
        // off in the config. Any exception is swallowed, so the switch goes on without the puff.
        if (InoParts.MindVfx == null || VfxManager.Instance == null || !Cfg.GameEffects.Value) return;
        try { VfxManager.Instance.SpawnVfx(InoParts.MindVfx, at, Quaternion.identity, null, 2f); }
        catch (Exception) { }
    }

    /// <summary>The sink effect over the victim, with its sound at the spot.</summary>
    public static void InoDishes(uint targetId, Vector3 at, float yaw, float seconds, bool isPlayer, EventReference sound)
    {
        PlaySound(sound, at);
        if (LineMaterial == null) return;
        GameObject go = new("MOD_InoSink");
        go.AddComponent<InoSinkFx>().Init(targetId, at, yaw, seconds, isPlayer);
    }

    /// <summary>The analyze sweep around the caster on their own client; others see a sparkle overhead.</summary>
    public static void InoAnalyze(Pawn caster, float duration, float radius, EventReference sound)
    {
        if (caster == null) return;
        // Other viewers get only a sparkle 1.6 above the caster's feet, with no sound. The
        // caster's own client gets the sound and the sweep even without the line material.
        if (!caster.isLocalPlayer)
        {
            if (LineMaterial != null) Sparkle(caster.transform.position + Vector3.up * 1.6f, InoAnalyzeGlow, 0.5f);
            return;
        }
        PlaySound(sound, caster.transform.position);
        InoAnalyzeFx.Begin(caster, duration, radius);
    }

    /// <summary>Every viewer's half of a Dratavex hold, placed on the target.</summary>
    public static void ItachiDratavex(uint npcId, Vector3 at, float duration,
                                       float firstStab, float interval, EventReference stab)
    {
        if (LineMaterial == null) return;
        ItachiDratavexFx.Begin(npcId, at, duration, firstStab, interval, stab);
    }

    public static void ItachiDratavexEnd(uint npcId) => ItachiDratavexFx.End(npcId);

    /// <summary>The opener: a screen tint for the local caster plus a pulse that sweeps the radius.</summary>
    public static void ItachiDratavexCast(Pawn caster, Vector3 at, float radius)
    {
        // The tint is only for the caster's own client, and it doesn't need the line material.
        if (caster != null && caster.isLocalPlayer) ItachiTintFx.Play(1.6f);
        if (LineMaterial != null)
        {
            GameObject go = new("MOD_ItachiPulse");
            // The pulse radius is held to 2..40, so a radius of 0.5 still sweeps to 2 and 100
            // stops at 40.
            go.AddComponent<ItachiPulseFx>().Init(at, Mathf.Clamp(radius, 2f, 40f));
        }
    }

    // ===== Crow ghosting =====
    public static void ItachiCrowBegin(Pawn pawn, float duration, float speed, float climb, float size)
        => ItachiCrow.Begin(pawn, duration, speed, climb, size);

    public static void ItachiCrowEnd(Pawn pawn) => ItachiCrow.End(pawn);

    // ===== Susanoo =====
    public static void ItachiSusanoo(Pawn pawn, float duration, float size, EventReference sound)
    {
        if (LineMaterial == null) return;
        ItachiSusanooFx.Begin(pawn, duration, size, sound);
    }

    public static void ItachiSusanooEnd(Pawn pawn) => ItachiSusanooFx.End(pawn);

    public static void ItachiSusanooBlock(Pawn pawn, uint attackerId, EventReference sound)
        => ItachiSusanooFx.Block(pawn, attackerId, sound);

    // ===== Totsuka =====
    public static void ItachiTotsuka(Pawn caster, uint npcId, Vector3 at, float stabAt, float sealAt,
                                     EventReference impact)
    {
        if (LineMaterial == null) return;
        GameObject go = new("MOD_ItachiTotsuka");
        go.AddComponent<ItachiTotsukaFx>().Init(caster, npcId, at, stabAt, sealAt, impact);
    }

    public static void ItachiSealReturn(uint npcId, Vector3 at)
    {
        if (LineMaterial == null) return;
        GameObject go = new("MOD_ItachiSealReturn");
        go.AddComponent<ItachiSealReturnFx>().Init(npcId, at);
    }

    /// <summary>Smoothstep ease over a clamped 0..1.</summary>
    internal static float ItachiEase(float k)
    {
        // Smoothstep: k = 0.25 gives 0.15625, k = 0.5 gives 0.5, and anything at or below 0 gives
        // 0.
        k = Mathf.Clamp01(k);
        return k * k * (3f - 2f * k);
    }

    /// <summary>The flame stream to <paramref name="end"/>; without the line material only the impact sound plays.</summary>
    public static void JiraiyaFlameBullet(Pawn caster, Vector3 end, float travel, EventReference impact)
    {
        // Without the material the impact is still heard at the end point.
        if (LineMaterial == null) { PlaySound(impact, end); return; }
        GameObject go = new("MOD_FlameStream");
        go.AddComponent<JiraiyaFlameStreamFx>().Init(caster, end, travel, impact);
    }

    /// <summary>A patch of fire left where the fireball landed.</summary>
    public static void JiraiyaFirePatch(Vector3 center, float radius, float seconds, float delay)
    {
        // A non-positive radius or duration draws nothing.
        if (LineMaterial == null || radius <= 0f || seconds <= 0f) return;
        GameObject go = new("MOD_FirePatch");
        go.AddComponent<JiraiyaFirePatchFx>().Init(center, radius, seconds, delay);
    }

    /// <summary>Needle Jizo on the pawn for the duration.</summary>
    public static void JiraiyaNeedleJizo(Pawn pawn, float duration, float reach)
    {
        // The jizo begins with no line material check.
        if (pawn == null) return;
        JiraiyaJizoFx.Begin(pawn, duration, reach);
    }

    /// <summary>One jab's end burst on a hit: a sound, a shake, and a spray of hair
    /// splinters (+ a little flesh) flung out along the impact's direction.</summary>
    public static void JiraiyaJizoPrick(Vector3 at, Vector3 dir, EventReference sound)
    {
        // The sound and shake come before the material check, so a hit is heard and felt even when
        // nothing is drawn.
        PlayQuiet(sound, at, 0.6f);
        Shake(at, 6f, 0.1f);
        if (LineMaterial == null) return;
        GameObject go = new("MOD_JizoPrick");
        go.transform.position = at;
        ParticleSystem ps = NewParticles(go.transform, "splinters", 60, 0.8f);
        // A near-zero direction can't be normalized. The spray then goes straight up.
        if (dir.sqrMagnitude < 0.0001f) dir = Vector3.up;
        dir = dir.normalized;
        // 22 splinters fly 2..5 units/s along the hit direction, each jittered by up to 2 in any
        // direction. About 70% take the hair colour and the rest a flesh tone.
        for (int i = 0; i < 22; i++)
        {
            Vector3 v = dir * UnityEngine.Random.Range(2f, 5f) + UnityEngine.Random.insideUnitSphere * 2f;
            Emit(ps, at, v, UnityEngine.Random.Range(0.04f, 0.09f), UnityEngine.Random.Range(0.2f, 0.4f),
                 UnityEngine.Random.value < 0.7f ? JiraiyaHair : new Color(1f, 0.85f, 0.75f, 1f));
        }
        // The burst object is removed after one second.
        UnityEngine.Object.Destroy(go, 1f);
    }

    /// <summary>The bearer's Sage Mode face for the duration.</summary>
    public static void JiraiyaSageFace(Pawn pawn, float duration)
    {
        if (pawn == null) return;
        JiraiyaSageFaceFx.Begin(pawn, duration);
    }

    // ==== Jiraiya's toad ====
    public static void JiraiyaToadArrive(Spell spell, Transform caster, Vector3 spot, float yaw, float drop,
                                         float duration, float size, EventReference impact, EventReference hop)
    {
        // A null spell draws no toad.
        if (spell == null) return;
        JiraiyaToadFx.Arrive(spell, caster, spot, yaw, drop, duration, size, impact, hop);
    }

    public static void JiraiyaToadLeap(Spell spell, Vector3 from, Vector3 to, float time, bool attack)
        => JiraiyaToadFx.Leap(spell, from, to, time, attack);

    public static void JiraiyaToadLeave(Spell spell, Vector3 at) => JiraiyaToadFx.Leave(spell, at);

    /// <summary>A large smoke poof: the game's own if it can play, otherwise a drawn cloud.</summary>
    public static void JiraiyaBigPoof(Vector3 at, float size)
    {
        // The game's poof wins when it plays, and nothing is drawn then. Size is clamped to 0.3..4
        // and scaled by 1.8: size 1 gives 1.8, and size 10 gives 7.2.
        if (GamePoof(at, Mathf.Clamp(size, 0.3f, 4f) * 1.8f)) return;
        if (LineMaterial == null) return;
        GameObject go = new("MOD_BigPoof");
        go.transform.position = at;
        ParticleSystem ps = NewParticles(go.transform, "smoke", 160, -0.05f);
        ParticleSystem.SizeOverLifetimeModule grow = ps.sizeOverLifetime;
        grow.enabled = true;
        grow.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0f, 0.6f, 1f, 1.6f));
        // The same clamp as the game poof, applied to every spread, speed and particle size below.
        size = Mathf.Clamp(size, 0.3f, 4f);
        for (int i = 0; i < 80; i++)
        {
            Vector3 v = UnityEngine.Random.onUnitSphere;
            // This squashes the vertical spread and lifts it. y in -1..1 becomes -0.4..0.8, so the
            // cloud billows more up than down.
            v.y = v.y * 0.6f + 0.2f;
            Emit(ps, at + UnityEngine.Random.insideUnitSphere * 0.8f * size, v * UnityEngine.Random.Range(1.5f, 4.5f) * size,
                 UnityEngine.Random.Range(0.9f, 2f) * size, UnityEngine.Random.Range(0.7f, 1.3f),
                 Color.Lerp(JiraiyaSmoke, Color.white, UnityEngine.Random.value * 0.5f));
        }
        // The drawn cloud is removed after 2.6 seconds.
        UnityEngine.Object.Destroy(go, 2.6f);
    }

    /// <summary>The insect leaves the start point and homes on its target.</summary>
    public static void JogoInsectLaunch(int id, Vector3 start, uint targetId, float yaw, float speed)
    {
        if (LineMaterial == null) return;
        JogoInsectFx.Launch(id, start, targetId, yaw, speed);
    }

    /// <summary>The insect pops: its sound, a shake, and a burst at the spot.</summary>
    public static void JogoInsectBurst(int id, Vector3 at, EventReference sound)
    {
        // The insect pops whatever the material, so a launched insect is always told to end.
        JogoInsectFx.Pop(id);
        PlayQuiet(sound, at, 0.8f);
        Shake(at, 8f, 0.12f);
        if (LineMaterial == null) return;
        JogoBurstFx.Spawn(at, 1f);
    }

    /// <summary>A volcano over <paramref name="spot"/>: a ground shake, then the eruption after
    /// <paramref name="delay"/> and the lava pool.</summary>
    public static void JogoVolcano(Vector3 spot, float radius, float lavaSeconds, float delay, EventReference sound)
    {
        // The shake reaches at least 8, or three times the radius when that is more: radius 2
        // gives 8, radius 5 gives 15.
        Shake(spot, Mathf.Max(8f, radius * 3f), 0.25f);
        // Without the material the sound plays at once. The delay is passed only to the drawn
        // effect.
        if (LineMaterial == null) { PlaySound(sound, spot); return; }
        GameObject go = new("MOD_JogoVolcano");
        go.AddComponent<JogoVolcanoFx>().Init(spot, radius, lavaSeconds, delay, sound);
    }

    /// <summary>Fire on a pawn caught by the tornado.</summary>
    public static void JogoTornadoFire(uint netId, Vector3 at, float seconds)
    {
        if (LineMaterial == null) return;
        GameObject go = new("MOD_JogoTornadoFire");
        go.AddComponent<JogoTornadoFireFx>().Init(netId, at, seconds);
    }

    // ===== Jogo's domain =====
    /// <summary>The domain sound at <paramref name="center"/>, the Iron Mountain dome and the volcano domain effect.</summary>
    public static void JogoDomain(int id, Vector3 center, float radius, float duration, EventReference sound)
    {
        PlaySound(sound, center);
        if (LineMaterial == null) return;

        // If the Iron Mountain dome throws, the error is logged and dome stays null. The volcano
        // domain is still built and registered, with a null Dome.
        DomainFx dome = null;
        try
        {
            GameObject ifo = new("MOD_Domain_" + DomainStyle.IronMountain);
            dome = ifo.AddComponent<DomainFx>();
            dome.Init(DomainStyle.IronMountain, center, null, radius, duration);
        }
        catch (Exception e)
        {
            Plugin.Log.LogWarning($"Jogo's domain dome failed: {e.Message}");
        }

        GameObject go = new("MOD_JogoVolcanoDomain");
        JogoVolcanoDomainFx fx = go.AddComponent<JogoVolcanoDomainFx>();
        fx.Init(center, radius, duration);
        fx.Dome = dome;
        // Registered under id so that JogoDomainEnd can end this domain early.
        JogoVolcanoDomainFx.Register(id, fx);
    }

    /// <summary>Jogo's domain ended early.</summary>
    public static void JogoDomainEnd(int id) => JogoVolcanoDomainFx.EndEarly(id);

    /// <summary>A fire geyser at <paramref name="at"/>; without the line material only the sound plays.</summary>
    public static void JogoGeyser(Vector3 at, float delay, float radius, EventReference sound)
    {
        if (LineMaterial == null) { PlaySound(sound, at); return; }
        GameObject go = new("MOD_JogoGeyser");
        go.AddComponent<JogoGeyserFx>().Init(at, delay, radius, sound);
    }

    /// <summary>The needle drawn from <paramref name="from"/> to <paramref name="to"/>;
    /// a hit plays the sound on the target.</summary>
    public static void JolteonNeedle(Vector3 from, Vector3 to, bool hit, EventReference sound)
    {
        // Only a hit plays a sound, and it plays at the target.
        if (hit) PlaySound(sound, to);
        if (LineMaterial == null) return;
        new GameObject("MOD_JolteonNeedle").AddComponent<JolteonNeedleFx>().Init(from, to, hit);
    }

    /// <summary>The static wave onto the struck NPC.</summary>
    public static void JolteonWave(Vector3 from, uint npcId, float seconds)
    {
        if (LineMaterial == null) return;
        new GameObject("MOD_JolteonWave").AddComponent<JolteonStaticFx>().Init(from, npcId, seconds);
    }

    // ==== Jolteon's Agility scroll ====
    /// <summary>The speed effect on the target for the duration.</summary>
    public static void JolteonAgility(Transform target, float seconds)
    {
        if (LineMaterial == null || target == null) return;
        new GameObject("MOD_JolteonAgility").AddComponent<JolteonSpeedFx>().Init(target, seconds);
    }

    /// <summary>A single close lightning bolt.</summary>
    public static void JolteonBolt(Vector3 from, Vector3 to, bool hit, EventReference sound)
    {
        // The sound always plays at the target end. A hit draws the bolt with 20 rather than 8 in
        // its last argument.
        PlaySound(sound, to);
        if (LineMaterial == null) return;
        new GameObject("MOD_JolteonBolt").AddComponent<JolteonBoltFx>()
            .Init(from, to, 0.3f, 0.12f, 0.35f, hit ? 20 : 8);
    }

    /// <summary>Teleport: a lightning strike onto each pawn's new spot.</summary>
    public static void JolteonSwap(Vector3 a, Vector3 b)
    {
        // Both ends shake before the material check, so the swap is felt even when nothing is
        // drawn.
        Shake(a, 6f, 0.3f);
        Shake(b, 6f, 0.3f);
        if (LineMaterial == null) return;
        new GameObject("MOD_JolteonPillar").AddComponent<JolteonBoltFx>().Init(a + Vector3.up * 4f, a, 0.35f, 0.18f, 0.6f, 16);
        new GameObject("MOD_JolteonPillar").AddComponent<JolteonBoltFx>().Init(b + Vector3.up * 4f, b, 0.35f, 0.18f, 0.6f, 16);
        // The link runs one unit above both spots and passes 0 where the pillars pass 16.
        new GameObject("MOD_JolteonLink").AddComponent<JolteonBoltFx>().Init(a + Vector3.up, b + Vector3.up, 0.4f, 0.1f, 0.8f, 0);
    }

    /// <summary>Discharge: the sound and a wide shake at the centre, plus the burst.</summary>
    public static void JolteonDischarge(Transform caster, Vector3 center, float radius, EventReference sound)
    {
        PlaySound(sound, center);
        Shake(center, radius * 1.5f, 0.6f);
        if (LineMaterial == null) return;
        new GameObject("MOD_JolteonDischarge").AddComponent<JolteonBurstFx>().Init(caster, center, radius);
    }

    /// <summary>An arc of lightning between two points.</summary>
    public static void JolteonArc(Vector3 from, Vector3 to)
    {
        if (LineMaterial == null) return;
        // The jag amplitude grows with length, 0.08 per unit, clamped to 0.2..0.9. A 5-unit arc
        // gives 0.4, and a 20-unit arc is capped at 0.9.
        new GameObject("MOD_JolteonArc").AddComponent<JolteonBoltFx>()
            .Init(from, to, 0.45f, 0.1f, Mathf.Clamp(Vector3.Distance(from, to) * 0.08f, 0.2f, 0.9f), 10);
    }

    // The shared jag builder: jitters a LineRenderer's points between a and b, tapered at both ends.
    internal static void JolteonJag(LineRenderer lr, Vector3 a, Vector3 b, float amplitude)
    {
        // Needs at least two positions on the line. With one, t is 0/0 and the point is not a
        // number.
        int n = lr.positionCount;
        Vector3 axis = b - a;
        // Builds two directions across the bolt's axis. A straight-up or straight-down axis
        // crosses Vector3.up to zero, so Vector3.right stands in to keep the basis usable.
        Vector3 up = Vector3.Cross(axis, Vector3.up);
        if (up.sqrMagnitude < 0.0001f) up = Vector3.right;
        up.Normalize();
        Vector3 right = Vector3.Cross(axis, up).normalized;
        for (int i = 0; i < n; i++)
        {
            float t = i / (float)(n - 1);
            // The sine taper is 0 at t = 0 and t = 1, so the ends sit exactly on a and b. At t =
            // 0.5 the jitter reaches the full amplitude.
            float taper = Mathf.Sin(t * Mathf.PI);
            lr.SetPosition(i, a + axis * t + (up * UnityEngine.Random.Range(-1f, 1f) + right * UnityEngine.Random.Range(-1f, 1f)) * amplitude * taper);
        }
    }

    /// <summary>The Clock Bomb with its fuse.</summary>
    public static void JuliusClockBomb(uint id, Vector3 at, float fuse)
    {
        if (LineMaterial == null) return;
        new GameObject("MOD_JuliusBomb").AddComponent<JuliusBombFx>().Init(id, at, fuse);
    }

    /// <summary>Explode: a screen shake, the game's smoke poof, and our own burst scaled to the radius.</summary>
    public static void JuliusBoom(Vector3 at, float radius)
    {
        // The shake reaches four times the blast radius.
        Shake(at, radius * 4f, 0.45f);
        // GamePoof is always tried, and it runs before the material check. The burst is drawn only
        // when the line material exists, whether or not the game's poof played.
        if (GamePoof(at, radius * 0.5f) || LineMaterial != null)
        {
            if (LineMaterial == null) return;
            GameObject go = new("MOD_JuliusBoom");
            go.AddComponent<JuliusBoomFx>().Init(at, radius);
        }
    }

    /// <summary>Stasis on the caught pawn for the given seconds.</summary>
    public static void JuliusStasis(uint id, Vector3 at, float seconds)
    {
        if (LineMaterial == null) return;
        new GameObject("MOD_JuliusStasis").AddComponent<JuliusStasisFx>().Init(id, at, seconds);
    }

    /// <summary>The acceleration field at the spot.</summary>
    public static void JuliusAccel(Vector3 at, float radius, float seconds)
    {
        if (LineMaterial == null) return;
        new GameObject("MOD_JuliusAccel").AddComponent<JuliusAccelFx>().Init(at, radius, seconds);
    }

    /// <summary>The rewind cue on the restored pawn.</summary>
    public static void JuliusRewind(Pawn pawn)
    {
        if (LineMaterial == null || pawn == null) return;
        new GameObject("MOD_JuliusRewind").AddComponent<JuliusRewindFx>().Init(pawn);
    }

    /// <summary>Time stop: a screen tint for a local viewer inside the radius, plus the stop effect.</summary>
    public static void JuliusTimeStop(Vector3 at, float radius, float seconds)
    {
        // The tint shows only when the local viewer is within the radius, and it doesn't need the
        // line material.
        if (CharmyShared.LocalWithin(at, radius))
            CharmyScreenTint.Show(new Color(0.55f, 0.52f, 0.48f, 0.28f), seconds);
        if (LineMaterial == null) return;
        new GameObject("MOD_JuliusStop").AddComponent<JuliusStopFx>().Init(at, radius, seconds);
    }

    /// <summary>Lightning Blade: an arc from <paramref name="from"/> to <paramref name="to"/>.</summary>
    public static void KakashiLightning(Vector3 from, Vector3 to, bool hit)
    {
        if (LineMaterial == null) return;
        new GameObject("MOD_KakashiLightning").AddComponent<KakashiBoltFx>().Init(from, to, hit);
    }

    // ==== Kakashi's Ninja Hounds ====
    public static void KakashiHounds(int castId, uint targetId, Vector3 at, float duration, bool isObject,
                                     int count, float interval, EventReference bite)
    {
        // The hounds begin with no line material check.
        KakashiHoundsFx.Begin(castId, targetId, at, duration, isObject, count, interval, bite);
    }

    /// <summary>The Sharingan effect on the pawn.</summary>
    public static void KakashiEye(Pawn pawn, Vector3 at, bool copied)
    {
        // The eye effect is created with no line material or null check.
        new GameObject("MOD_KakashiEye").AddComponent<KakashiEyeFx>().Init(pawn, at, copied);
    }

    /// <summary>Kamui: the target drawn away toward the caster.</summary>
    public static void KakashiKamui(Transform caster, uint targetId, Vector3 at, float suck, bool isObject, EventReference sound)
    {
        if (LineMaterial == null) return;
        // The pull time is held to 0.3..8.
        new GameObject("MOD_KakashiKamui").AddComponent<KakashiKamuiFx>().Init(caster, targetId, at, Mathf.Clamp(suck, 0.3f, 8f), isObject, sound);
    }

    // The viewer half of Kakuzu's threads; without the line material only the impact sound plays.
    public static void KakuzuThreads(Pawn caster, uint targetId, Vector3 point, float reach,
                                     float yank, int kind, EventReference impact)
    {
        if (LineMaterial == null)
        {
            // Without the material the impact is still heard at the point.
            PlaySound(impact, point);
            return;
        }

        new GameObject("MOD_KakuzuThreadsFx").AddComponent<KakuzuThreadsFx>()
            .Init(caster, targetId, point, reach, yank, kind, 7, impact);
    }

    /// <summary>Greed's threads at the given point.</summary>
    public static void KakuzuGreedThreads(Pawn caster, Vector3 point)
    {
        if (LineMaterial == null || caster == null) return;

        // Greed passes no target id and no impact sound.
        new GameObject("MOD_KakuzuGreedFx").AddComponent<KakuzuThreadsFx>()
            .Init(caster, 0u, point, 0.2f, 0.15f, 0, 4, default);
    }

    // ==== Kakuzu's Stone Skin ====
    public static void KakuzuStoneSkin(Pawn pawn, float duration)
        => KakuzuStoneSkinFx.Begin(pawn, Mathf.Clamp(duration, 0.5f, 600f));

    public static void KakuzuStoneSkinEnd(Pawn pawn) => KakuzuStoneSkinFx.End(pawn);

    /// <summary>Chips and dust of stone flying off at the spot.</summary>
    public static void KakuzuStoneChips(Vector3 at, float size)
    {
        if (LineMaterial == null) return;
        GameObject go = new("MOD_KakuzuChips");
        go.transform.position = at;
        ParticleSystem ps = NewParticles(go.transform, "chips", 60, 1.2f);
        // One chip and one dust puff per step, so 2n particles in all. Size 1 gives n = 10. Size
        // is clamped to 0.2..3, so n runs from 2 up to 30, which is 60 particles.
        int n = Mathf.RoundToInt(10f * Mathf.Clamp(size, 0.2f, 3f));
        for (int i = 0; i < n; i++)
        {
            Vector3 v = UnityEngine.Random.insideUnitSphere * 2.2f + Vector3.up * 1.4f;
            // The colour moves at most 60% of the way toward the dust colour. The alpha is then
            // forced to 1 so no chip is see-through.
            Color c = Color.Lerp(KakuzuStoneChip, KakuzuStoneDust, UnityEngine.Random.value * 0.6f);
            c.a = 1f;
            Emit(ps, at + UnityEngine.Random.insideUnitSphere * 0.25f, v,
                 UnityEngine.Random.Range(0.05f, 0.11f) * size, UnityEngine.Random.Range(0.5f, 0.9f), c);
        }
        for (int i = 0; i < n; i++)
        {
            Vector3 v = UnityEngine.Random.insideUnitSphere * 0.6f;
            Emit(ps, at + UnityEngine.Random.insideUnitSphere * 0.3f, v,
                 UnityEngine.Random.Range(0.18f, 0.35f) * size, UnityEngine.Random.Range(0.4f, 0.8f), KakuzuStoneDust);
        }
        // The chips object is removed after 1.6 seconds.
        UnityEngine.Object.Destroy(go, 1.6f);
    }

    // ==== Kakuzu's beasts ====
    public static void KakuzuBeasts(Pawn pawn, float duration, EventReference sound)
        => KakuzuBeastsFx.Begin(pawn, Mathf.Clamp(duration, 1f, 600f), sound);

    public static void KakuzuBeastsEnd(Pawn pawn) => KakuzuBeastsFx.End(pawn);

    /// <summary>The fire beast's breath: a fireball from its mouth to the target point.</summary>
    public static void KakuzuBeastFire(Pawn pawn, Vector3 target, float travel, float radius)
    {
        // Index 0 takes the fire mouth, and the returned mouth is where the fireball, sound and
        // breath start.
        Vector3 mouth = KakuzuBeastsFx.Blast(pawn, 0, target);

        // Travel is held to 0.05..3. The meteor is launched whether or not the line material
        // exists.
        Meteor(mouth, target, Mathf.Clamp(travel, 0.05f, 3f), radius);
        // The fire sound plays only when there is a pawn.
        if (pawn != null) PlayQuiet(KakuzuWandDef.FireSound, mouth, 0.6f);

        KakuzuBeastsFx.Breath(mouth, target - mouth, true);
    }

    public static void KakuzuBeastWind(Pawn pawn, Vector3 target, float travel)
    {
        Vector3 mouth = KakuzuBeastsFx.Blast(pawn, 1, target);
        // Only the wind streak needs the material. Travel is held to 0.05..2, and the sound and
        // breath always follow.
        if (LineMaterial != null)
        {
            new GameObject("MOD_KakuzuWind").AddComponent<KakuzuWindFx>()
                .Init(mouth, target, Mathf.Clamp(travel, 0.05f, 2f));
        }
        PlayQuiet(KakuzuWandDef.WindSound, mouth, 0.7f);
        KakuzuBeastsFx.Breath(mouth, target - mouth, false);
    }
}
