using System;
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

// Helpers shared by the spells. A spell extends DemonSlayerSpell and overrides Show for its own visuals.

// =======================================================================================
// Server-wide helpers.
//
//  DemonSlayerDot      Damage over time that follows the monster, runs off the server clock, and can
//              stack several casts at once.
//  DemonSlayerBurst    Big one-off hit marker, a hollow ring and a spray of bits.
//  DemonSlayerArc      Arc on the ground, for cones and swaths.
//  DemonSlayerFollow   Particle emitter stuck to a pawn for a set time.
// =======================================================================================

internal static class DemonSlayerShared
{
    /// <summary>
    /// Shared buffer. OverlapCapsuleNonAlloc fills at most 32 hits and drops the rest.
    /// </summary>
    static readonly Collider[] Near = new Collider[32];

    // Ally under the reticle, another player. Null when the reticle is empty.
    public static Pawn AimedMate(Spell spell, Pawn caster, float range)
    {
        if (caster == null) return null;
        PokeAim.Get(caster, out var origin, out var direction);
        return DemonSlayerKit.TeammateFrom(
            Combat.CastForTarget(spell.NetworkcasterIdentity, spell.netIdentity, origin, direction, range, 0.5f).Player,
            caster);
    }

    // Monster under the reticle with a little assist.
    public static NpcBehaviour AimedMonster(Spell spell, Pawn caster, float range, float assist)
    {
        if (caster == null) return null;
        PokeAim.Get(caster, out var origin, out var direction);
        var npc = Combat.CastForMonster(spell.NetworkcasterIdentity, spell.netIdentity, origin, direction, range, assist).Npc;
        return npc != null && !npc.IsKilled && !Combat.IsFriendlyNpc(npc) ? npc : null;
    }

    // Where a dash along `forward` ends: short of the first wall, clear of bodies, on the floor below.
    public static Vector3 DashEnd(Transform root, Vector3 start, Vector3 forward, float distance)
    {
        // Probes one metre up with a 0.3 radius, ignoring the caster's own colliders.
        float reach = Combat.FreeDistance(start + Vector3.up, forward, distance, 0.3f, root);
        // A blocked dash stops 0.4 short of the hit, never below zero. A wall at 3 gives 2.6.
        if (reach < distance) reach = Mathf.Max(0f, reach - 0.4f);

        var at = start + forward * reach;

        // The capsule clips the wall on the way past, so step it back until it has somewhere to stand.
        for (int i = 0; i < 12 && reach > 0.3f && Occupied(at + Vector3.up * 0.9f, root); i++)
        {
            reach -= 0.5f;
            at = start + forward * Mathf.Max(0f, reach);
        }

        var top = at + Vector3.up;
        var floor = Combat.FloorBelow(top, root, 2.5f);
        // A result equal to the probe point is taken as no floor within 2.5 m, so the dash point
        // is kept.
        return floor != top ? floor : at;
    }

    // Something solid at this spot. Pawns and NPCs, not arbitrary colliders, so scenery and
    // decoration cannot stand in the way of the dash.
    static bool Occupied(Vector3 at, Transform self)
    {
        // The capsule is centred 0.9 m above the point. Its spheres at ±0.5 with radius 0.3 cover
        // about 0.1 to 1.7 m. It checks all layers and ignores triggers.
        int count = Physics.OverlapCapsuleNonAlloc(at + Vector3.down * 0.5f, at + Vector3.up * 0.5f,
                                                   0.3f, Near, ~0, QueryTriggerInteraction.Ignore);

        for (int i = 0; i < count; i++)
        {
            var col = Near[i];
            // Skips the caster's own colliders.
            if (col == null || col.transform.IsChildOf(self)) continue;
            if (col.GetComponentInParent<NpcBehaviour>() != null) return true;
            if (col.GetComponentInParent<Pawn>() != null) return true;
        }

        return false;
    }

    // Hostile NPCs around a point that do not have a straight wall in the way of it. Setting a zone
    // on a monster on the far side of a door helps nobody.
    public static List<NpcBehaviour> MonstersInSight(Vector3 center, float radius, Transform ignore)
    {
        var output = new List<NpcBehaviour>();

        foreach (var npc in Combat.FindEnemies(center, radius))
        {
            if (npc == null || npc.IsKilled || Combat.IsFriendlyNpc(npc)) continue;
            if (Combat.BlockedByWall(center, npc.CenterPosition, ignore, npc.transform)) continue;
            output.Add(npc);
        }

        return output;
    }

    // Pack a 0..160 and a 0..999 number into one float, both to one decimal, and back. The
    // largest value, 16009990, is under 2^24, so a float holds it exactly.
    public static float Pack(float a, float b) => Mathf.Round(Mathf.Clamp(a, 0f, 160f) * 10f) * 10000f + Mathf.Round(Mathf.Clamp(b, 0f, 999f) * 10f);

    public static void Unpack(float v, out float a, out float b)
    {
        // Floor(1230456 / 10000) = 123 gives a = 12.3, and the remaining 456 gives b = 45.6.
        float whole = Mathf.Floor(v / 10000f);
        a = whole / 10f;
        b = (v - whole * 10000f) / 10f;
    }
}

// Damage over time that follows the monster rather than standing still, and can stack several
// casts at once. Runs off the server clock.
internal class DemonSlayerDot : MonoBehaviour
{
    class Entry
    {
        public NpcBehaviour Npc;
        public float PerSecond;
        public int Stacks;
        public float Until;
        public float Carry;
        public NetworkIdentity Source;
    }

    static DemonSlayerDot instance;
    /// <summary>
    /// This is kept apart from instance, so the round handlers subscribe once even if the object is
    /// rebuilt.
    /// </summary>
    static bool hooked;
    readonly Dictionary<string, Entry> entries = new Dictionary<string, Entry>();
    float next;

    static DemonSlayerDot Instance
    {
        get
        {
            if (instance == null)
            {
                var go = new GameObject("MOD_W12Dot");
                // Survives scene loads. Entries are emptied only by the round events.
                DontDestroyOnLoad(go);
                instance = go.AddComponent<DemonSlayerDot>();

                // The monster stays spawned when the round ends, so without this the ticking carries on.
                if (!hooked)
                {
                    hooked = true;
                    RoundEvents.Started += Clear;
                    RoundEvents.Ended += Clear;
                }
            }

            return instance;
        }
    }

    static void Clear()
    {
        if (instance != null) instance.entries.Clear();
    }

    // Up to `maxStacks` of the same key on one monster, each adding to the rate; a new cast
    // refreshes the timer.
    public static int Add(NpcBehaviour npc, string key, float perSecond, float seconds,
                          NetworkIdentity source, int maxStacks = 1)
    {
        if (!NetworkServer.active || npc == null || npc.IsKilled || perSecond <= 0f || seconds <= 0f) return 0;

        var d = Instance;
        // Keyed per monster, so one key on two monsters keeps two separate entries.
        string mapKey = key + "_" + npc.netId;

        // The Npc check stops a reused netId from inheriting another monster's entry.
        if (d.entries.TryGetValue(mapKey, out var has) && has.Npc == npc)
        {
            // A maxStacks of 0 or less acts as 1. The rate is replaced rather than summed, and the
            // stack count multiplies it on each tick.
            has.Stacks = Mathf.Min(Mathf.Max(1, maxStacks), has.Stacks + 1);
            has.PerSecond = perSecond;
            has.Until = Time.time + seconds;
            has.Source = source;
            return has.Stacks;
        }

        // Returns the stack count after this cast, or 0 when the cast was refused.
        d.entries[mapKey] = new Entry { Npc = npc, PerSecond = perSecond, Stacks = 1, Until = Time.time + seconds, Source = source };
        return 1;
    }

    public static int StacksOf(NpcBehaviour npc, string key)
    {
        if (instance == null || npc == null) return 0;
        // An expired entry reads as 0 even before the tick has removed it.
        return instance.entries.TryGetValue(key + "_" + npc.netId, out var e) && e.Npc == npc && Time.time < e.Until ? e.Stacks : 0;
    }

    void Update()
    {
        if (!NetworkServer.active || Time.time < next || entries.Count == 0) return;
        // Ticks every 0.5 s on the server only.
        next = Time.time + 0.5f;

        // A failing tick removes its own entry and nothing else, the rest carry on regardless.
        List<string> dead = null;

        foreach (var pair in entries)
        {
            var e = pair.Value;

            if (e.Npc == null || e.Npc.IsKilled || Time.time >= e.Until)
            {
                (dead ?? (dead = new List<string>())).Add(pair.Key);
                continue;
            }

            // Small rates deal less than one a tick, so carry the fractions.
            e.Carry += e.PerSecond * e.Stacks * 0.5f;
            // At 3 per second and one stack, each tick adds 1.5. The tick deals 1 and leaves 0.5,
            // then the next deals 2.
            int hit = Mathf.FloorToInt(e.Carry);
            if (hit <= 0) continue;
            e.Carry -= hit;

            try { e.Npc.OnHit(hit, Vector3.up, false, e.Source); }
            catch (Exception) { (dead ?? (dead = new List<string>())).Add(pair.Key); }
        }

        if (dead != null) foreach (var key in dead) entries.Remove(key);
    }
}

// One-off flash at an impact, a flat ring growing out and fading while a spray of bits leaves it.
internal class DemonSlayerBurst : DemonSlayerFx
{
    Vector3 at;
    float radius;
    Color ringColor;
    LineRenderer ring;

    public static void Play(Vector3 at, float radius, Color a, Color b, int count, float speed, float gravity, float size = 0.25f)
    {
        if (Fx.LineMaterial == null) return;
        new GameObject("MOD_W12Burst").AddComponent<DemonSlayerBurst>().Init(at, radius, a, b, count, speed, gravity, size);
    }

    void Init(Vector3 at, float radius, Color a, Color b, int count, float speed, float gravity, float size)
    {
        this.at = at;
        this.radius = radius;
        ringColor = a;
        life = 0.8f;

        ring = DemonSlayerKit.Line(transform, "ring", 36, true);

        // The pool is clamped to 1..300 particles.
        var ps = Fx.NewParticles(transform, "bits", Mathf.Clamp(count, 1, 300), gravity);
        for (int i = 0; i < count; i++)
        {
            var dir = UnityEngine.Random.onUnitSphere;
            // Forces every bit upward with y between 0.15 and 0.85, so the spray leaves the ground
            // instead of going into it.
            dir.y = Mathf.Abs(dir.y) * 0.7f + 0.15f;
            Fx.Emit(ps, at + UnityEngine.Random.insideUnitSphere * 0.2f, dir * UnityEngine.Random.Range(0.4f, 1f) * speed,
                    UnityEngine.Random.Range(size * 0.5f, size * 1.4f), UnityEngine.Random.Range(0.35f, 0.8f),
                    UnityEngine.Random.value < 0.5f ? a : b);
        }

        Hook();
    }

    protected override void Tick(float k)
    {
        // Sqrt makes the ring grow fast and then slow. At k = 0.25 it is halfway out. The ring
        // also turns as it grows.
        DemonSlayerKit.Circle(ring, at + Vector3.up * 0.08f, Mathf.Lerp(0.2f, radius, Mathf.Sqrt(k)),
                      Vector3.right, Vector3.forward, k * 2f);
        // The line narrows from 0.21 to 0.03 as it fades.
        Fx.SetLine(ring, ringColor, 0.8f * (1f - k), 0.18f * (1f - k) + 0.03f);
    }
}

// Arc for a melee swath or a cone reaching out, from `centre` toward `forward`, in the plane
// across `up`. `spanDegrees` is the total arc across, `color` fills the wide glow and `edge` the
// thin line over it, `width` is the glow's width.
internal class DemonSlayerArc : DemonSlayerFx
{
    Vector3 center;
    Vector3 a, b;
    float radius, span;
    Color color, edge;
    float width;
    LineRenderer main, glow;

    public static void Play(Vector3 center, Vector3 forward, Vector3 up, float radius,
                            float spanDegrees, Color color, Color edge, float width, float seconds)
    {
        if (Fx.LineMaterial == null) return;
        new GameObject("MOD_W12Arc").AddComponent<DemonSlayerArc>()
            .Init(center, forward, up, radius, spanDegrees, color, edge, width, seconds);
    }

    void Init(Vector3 center, Vector3 forward, Vector3 up, float radius, float spanDegrees,
              Color color, Color edge, float width, float seconds)
    {
        this.center = center;
        this.radius = radius;
        // Stored in radians for the per-point angle.
        this.span = spanDegrees * Mathf.Deg2Rad;
        this.color = color;
        this.edge = edge;
        this.width = width;
        life = Mathf.Max(0.1f, seconds);

        up = up.sqrMagnitude > 1e-4f ? up.normalized : Vector3.up;
        a = Vector3.ProjectOnPlane(forward, up);
        // A forward parallel to up has no projection, so any direction perpendicular to up is
        // used.
        if (a.sqrMagnitude < 1e-4f) a = Vector3.Cross(up, Vector3.right);
        a.Normalize();
        // a and b span the arc's plane. The angle is measured from a.
        b = Vector3.Cross(up, a).normalized;

        // The thin edge line is the only one without the soft material.
        main = DemonSlayerKit.Line(transform, "arc", 24, false, false);
        glow = DemonSlayerKit.Line(transform, "glow", 24, false);
        Hook();
    }

    protected override void Tick(float k)
    {
        // Opens out from the middle, then fades.
        float drawn = Mathf.Clamp01(k * 2.5f);
        int n = main.positionCount;

        for (int i = 0; i < n; i++)
        {
            // Runs 0..1 across the arc. Line guarantees at least two points, so n - 1 is never
            // zero.
            float v = i / (float)(n - 1);
            float ang = (v - 0.5f) * span * drawn;
            // The ends pull in by up to 6%, giving a slight curve.
            float r = radius * (1f - 0.12f * Mathf.Abs(v - 0.5f));
            var pt = center + (a * Mathf.Cos(ang) + b * Mathf.Sin(ang)) * r;
            main.SetPosition(i, pt);
            glow.SetPosition(i, pt);
        }

        // Fading starts at k = 0.3 and reaches zero at k = 1.
        float fade = 1f - Mathf.Clamp01((k - 0.3f) / 0.7f);
        Fx.SetLine(main, edge, fade, width * 0.35f);
        Fx.SetLine(glow, color, 0.7f * fade, width);
    }
}

// Follows a pawn and calls Emit each frame until its time runs out or the pawn dies.
internal abstract class DemonSlayerFollow : DemonSlayerFx
{
    protected Pawn pawn;
    protected ParticleSystem ps;

    protected void Begin(Pawn pawn, float seconds, int maxParticles, float gravity)
    {
        this.pawn = pawn;
        life = Mathf.Max(0.1f, seconds);
        ps = Fx.NewParticles(transform, "bits", maxParticles, gravity);
        Hook();
    }

    protected abstract void Emit(Vector3 feet, float k);

    protected override void Tick(float k)
    {
        // A dead or missing pawn ends the effect before its time is up.
        if (pawn == null || pawn.IsDead) { Destroy(gameObject); return; }
        transform.position = pawn.transform.position;
        if (ps != null) Emit(pawn.transform.position, k);
    }
}

// ===========================================================================
// Base spell which fires once, shows its effect once and then goes away.
// ===========================================================================
public abstract class DemonSlayerSpell : Spell
{
    protected abstract string Label { get; }
    protected abstract void Cast();
    public override bool IsInstantCast => true;

    protected override void Awake()
    {
        // Falls back to the data stored under this spell's type when the instance arrives without
        // its own.
        if (spellData == null) spellData = SpellDataStore.Get(this);
        base.Awake();
    }

    public override void OnSpellActivate()
    {
        base.OnSpellActivate();
        // The spell's work runs only on the server and only with a caster.
        if (!NetworkServer.active || casterPawn == null) return;

        try
        {
            Cast();
        }
        catch (Exception ex)
        {
            // Logged rather than thrown up the stack.
            Plugin.Log.LogError($"{Label} failed: {ex}");
        }
    }

    // Build the custom visual locally, return false to use the stock one instead.
    protected virtual bool Show(int code, Vector3 position, Quaternion data) => false;

    protected override void UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(
        SpellEffectType effectType, Vector3 position, Quaternion rotation)
    {
        // Every client runs this, so a failing visual is logged and must not throw up the stack.
        try
        {
            // True means the spell drew its own visual. False falls through to the stock effect.
            if (Show((int)effectType, position, rotation)) return;
        }
        catch (Exception ex)
        {
            Plugin.Log.LogWarning($"{Label} visuals failed: {ex.Message}");
            // After a failed custom visual, the stock one is skipped as well.
            return;
        }
        base.UserCode_RpcPlayEffect__SpellEffectType__Vector3__Quaternion(effectType, position, rotation);
    }

    // The effect type slot carries the spell's own code.
    protected void Send(int code, Vector3 position, Quaternion data) => RpcPlayEffect((SpellEffectType)code, position, data);

    protected void Refund(string why) => BellatrixShared.Refund(this, Label, why);

    // Tip of the controller's wand if it could be found, otherwise the fallback point.
    protected Vector3 Tip(Vector3 fallback) => PokeAim.WandTip(this, out var hand) ? hand : fallback;

    // Pawn named by an id sent with an effect, with the caster as fallback.
    protected Pawn CasterNamed(float id)
        => Who.Named(id, NetworkcasterIdentity != null ? NetworkcasterIdentity.GetComponent<Pawn>() : null);

    protected EventReference Impact => spellData != null ? spellData.impactEvent : default;
    protected EventReference CastSound => spellData != null ? spellData.castEvent : default;
}

// ===========================================================================
// DemonSlayerKit  Building a spell, finding things, pawn deltas, placing geometry, and line/ring shaping.
// ===========================================================================
internal static class DemonSlayerKit
{
    // Clone a stock spell's data under a new name and hang the spell on the template so
    // CastSpell instantiates it.
    public static T Add<T>(GameObject tpl, Catalog c, SpellData fallback, string name, string key,
                           int charges, float recharge, bool secret,
                           params string[] baseSpells) where T : Spell
    {
        var spell = tpl.AddComponent<T>();
        // If none of the base spells resolves, the fallback is cloned.
        var data = SpellDataStore.StripVisuals(SpellDataStore.Clone(c.Data(baseSpells) ?? fallback, name, key, charges, recharge));
        spell.spellData = data;
        spell.isSecret = secret;
        SpellDataStore.Set(typeof(T), data);
        return spell;
    }

    public static T ById<T>(uint netId) where T : Component
    {
        // A netId of 0 is treated as nothing.
        if (netId == 0) return null;
        if (NetworkClient.spawned.TryGetValue(netId, out var id) && id != null) return id.GetComponent<T>();
        // When the client table lacks the id, the server's table is tried, but only while a server
        // is running.
        if (NetworkServer.active && NetworkServer.spawned.TryGetValue(netId, out id) && id != null) return id.GetComponent<T>();
        return null;
    }

    public static Pawn Pawn(NetworkIdentity id) => id != null ? id.GetComponent<Pawn>() : null;

    // Living players with a hurtbox within `radius` of a point.
    public static List<Pawn> PlayersNear(Vector3 center, float radius)
    {
        var output = new List<Pawn>();

        foreach (var player in ShadowHelpers.Players())
        {
            if (player == null || player.IsDead || player.Hurtbox == null) continue;
            // Compared squared to avoid a square root.
            if ((player.transform.position - center).sqrMagnitude > radius * radius) continue;
            output.Add(player);
        }

        return output;
    }

    public static void Heal(Pawn p, int amount)
    {
        if (!NetworkServer.active || p == null || p.IsDead || p.Hurtbox == null || amount <= 0) return;
        var hb = p.Hurtbox;
        // Healing is capped at the missing health, so a pawn at full health receives nothing.
        if (hb.Health < hb.MaxHealth) hb.SvApplyHeal(Mathf.Min(amount, hb.MaxHealth - hb.Health));
    }

    // Ally behind a player hurtbox, never the caster and never a follower.
    public static Pawn TeammateFrom(PawnHurtbox hb, Pawn caster)
    {
        var pawn = hb != null ? hb.GetComponentInParent<Pawn>() : null;
        if (pawn == null || pawn == caster || pawn.IsDead) return null;
        if (pawn.GetComponent<PawnAIFollower>() != null) return null;
        return pawn;
    }

    // Where a ring should sit, the ground straight down rather than the point it was cast from.
    public static Vector3 Floor(Vector3 at, Transform ignore) => Combat.GroundBelow(at + Vector3.up * 0.5f, ignore, 6f);

    // Horizontal heading, never vertical.
    public static Vector3 Flat(Vector3 v)
    {
        v.y = 0f;
        return v.sqrMagnitude > 1e-6f ? v.normalized : Vector3.forward;
    }

    // Two unit vectors at right angles to `n`, the plane a circle sits in.
    public static void Axes(Vector3 n, out Vector3 a, out Vector3 b)
    {
        n = n.sqrMagnitude > 1e-6f ? n.normalized : Vector3.up;
        // The helper axis switches away from up when n is near vertical, so the cross product
        // never collapses.
        a = Vector3.Cross(n, Mathf.Abs(n.y) > 0.9f ? Vector3.forward : Vector3.up).normalized;
        b = Vector3.Cross(n, a).normalized;
    }

    // Keep the points the renderer already has, just moved.
    public static void Circle(LineRenderer lr, Vector3 center, float radius, Vector3 a, Vector3 b,
                              float turn = 0f, float wobble = 0f, int lobes = 0)
    {
        if (lr == null) return;
        int n = lr.positionCount;

        for (int i = 0; i < n; i++)
        {
            // Dividing by n rather than n - 1 spaces points evenly around a closed loop. wobble
            // only applies when lobes is positive.
            float ang = (i / (float)n) * Mathf.PI * 2f + turn;
            float r = radius * (1f + (lobes > 0 ? wobble * Mathf.Sin(ang * lobes) : 0f));
            lr.SetPosition(i, center + (a * Mathf.Cos(ang) + b * Mathf.Sin(ang)) * r);
        }
    }

    // Soft material unless `soft` is false.
    static public LineRenderer Line(Transform parent, string name, int points, bool loop, bool soft = true)
    {
        var lr = Fx.NewLine(parent, name);
        if (soft) lr.sharedMaterial = Fx.SoftLine;
        // A renderer is never given fewer than two points.
        lr.positionCount = Mathf.Max(2, points);
        lr.loop = loop;
        return lr;
    }

    // Primitive shape with everything except its renderer stripped off it.
    public static GameObject Shape(Transform parent, PrimitiveType type, Vector3 localPos, Vector3 scale, Color c, List<Material> owned)
    {
        var go = GameObject.CreatePrimitive(type);

        var col = go.GetComponent<Collider>();
        // The collider is removed so the shape blocks nothing.
        if (col != null) UnityEngine.Object.Destroy(col);

        go.transform.SetParent(parent, false);
        go.transform.localPosition = localPos;
        go.transform.localScale = scale;

        var r = go.GetComponent<Renderer>();
        var mat = Fx.Tinted(c);

        if (mat != null)
        {
            r.sharedMaterial = mat;
            // The caller gets the material so it can dispose of it later.
            owned?.Add(mat);
        }

        r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        r.receiveShadows = false;
        return go;
    }

    static public void Tint(Material m, Color c, float alpha)
    {
        // alpha scales the colour's own alpha and is clamped to 0..1.
        c.a *= Mathf.Clamp01(alpha);
        Fx.SetColor(m, c);
    }
}
