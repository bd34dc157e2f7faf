using System;
using System.Collections.Generic;
using HarmonyLib;
using Mirror;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.VFX;
using YAPYAP;
using Random = UnityEngine.Random;

namespace JujutsuWand
{


/// <summary>
/// Shrine effect for one domain. It rises inside a red ring, lasts `duration`, then sinks over
/// SinkTime and destroys itself. Instances are tracked per caster in Active.
/// </summary>
internal class SukunaShrineFx : MonoBehaviour
{
    // The domain rises out of the ground: the whole shrine starts below the
    // floor and climbs into place over the rise time.
    public const float RiseTime = 1.4f;
    // How long the shrine takes to sink back under the floor once the domain
    // ends.
    private const float SinkTime = 1.2f;

    /// <summary>
    /// A caster id of 0 is never recorded in Active, so such a shrine is never replaced by a later
    /// cast and can't be ended through EndFor.
    /// </summary>
    public static void Begin(uint casterId, Vector3 center, float radius, float duration, float yaw)
    {
        SukunaShrineFx old;
        // End only starts the old shrine's sink, so for up to SinkTime the old one goes down while
        // the new one comes up.
        if (Active.TryGetValue(casterId, out old) && old != null) old.End();
        var o = new GameObject("MOD_SukunaShrine");
        var fx = o.AddComponent<SukunaShrineFx>();
        fx.Init(casterId, center, radius, duration, yaw);
        // Overwriting here is why OnDestroy checks the entry is still its own before removing it.
        if (casterId != 0) Active[casterId] = fx;
    }

    public static void EndFor(uint casterId)
    {
        SukunaShrineFx fx;
        if (Active.TryGetValue(casterId, out fx) && fx != null) fx.End();
    }

    private void End()
    {
        // Only the first call counts. Later calls keep the original end time, so the sink never
        // restarts.
        if (endAt < 0f) endAt = t;
    }

    private uint casterId;
    private Vector3 center;
    private float radius;
    private float duration;
    private float t;                 // seconds since the barrier went up
    private float endAt = -1f;       // when the duration ran out
    private float height = DefaultHeight;    // how tall the roof stands, measured under the street
    private const float DefaultHeight = 7f;  // only used until the caster's ceiling is known

    private Transform shrine;        // everything that moves
    private Vector3 floor;           // where the top step's centre started (below the street)
    private LineRenderer edge;
    private ParticleSystem embers;
    private Light lamp;
    // Every material the shrine creates, kept here so none of them survive the
    // effect.
    private readonly List<Material> mats = new List<Material>();

    private Material Mat(Color c, float glow)
    {
        Material m = Fx.Solid(c, glow, false);
        mats.Add(m);
        return m;
    }

    private void Init(uint casterId, Vector3 center, float radius, float duration, float yaw)
    {
        this.casterId = casterId;
        this.center = center;
        this.radius = radius;
        this.duration = duration;

        // The shrine has no reason to stand when a round starts or ends.
        RoundEvents.Started += Kill;
        // These are static events and would hold this component after it is gone, so OnDestroy
        // unsubscribes both.
        RoundEvents.Ended += Kill;

        // Behind the caster, clear of walls and props.
        Vector3 facing = Quaternion.Euler(0f, yaw, 0f) * Vector3.back;
        Vector3 want = center + facing * 4.5f;
        float open = Combat.FreeDistance(center + Vector3.up, facing, 4.5f, 0.6f, null);
        // Pulled 1.5 m short of the first obstacle but never closer than 1.5 m. A free distance of
        // 4 puts the shrine 2.5 m back, and anything under 3 still gives 1.5 m.
        want = center + facing * Mathf.Max(1.5f, open - 1.5f);

        floor = Combat.FloorBelow(want + Vector3.up, null, 4f);
        // How tall is there? From just above the floor to the first ceiling
        // surface.
        float head = Combat.HeadroomAbove(floor + Vector3.up * 0.3f, null, 12f);
        // A headroom of 6.3 gives a 6 m shrine, 12 gives the 8 m cap, and under 3.3 it still
        // stands 3 m.
        height = Mathf.Clamp(head - 0.3f, 3f, 8f);

        // Needs `floor` and `height` from above, and must come before the light, which is attached
        // to the shrine object.
        BuildShrine(yaw);
        edge = Fx.NewLine(transform, "edge");
        edge.sharedMaterial = Fx.SoftLine;
        edge.loop = true;
        edge.positionCount = 96;
        embers = Fx.NewParticles(transform, "embers", 700, gravity: -0.03f);
        lamp = Fx.AddLight(shrine.gameObject, new Color(1f, 0.15f, 0.1f), 14f);
        Fx.Shake(center, radius, 0.4f);
        // Placed once for t = 0 so nothing shows at its build position before the first Update.
        Step();
    }

    // A temple sized off the ground under it. The whole model is scaled
    // together so its roof fits under the ceiling, and `yaw` turns it to face
    // along the caster's aim.
    private void BuildShrine(float yaw)
    {
        shrine = new GameObject("shrine").transform;
        shrine.SetParent(transform, false);
        shrine.position = floor;
        shrine.rotation = Quaternion.Euler(0f, yaw, 0f);

        // Everything below is one model in 7 m units, scaled so its top is
        // `height` metres above its base.
        Transform model = new GameObject("model").transform;
        model.SetParent(shrine, false);
        // A height of 3.5 gives s = 0.5, halving every part below.
        float s = height / 7f;
        model.localScale = Vector3.one * s;

        Material muted = Mat(new Color(0.20f, 0.18f, 0.18f, 1), 0.02f);
        Material dark = Mat(new Color(0.08f, 0.03f, 0.04f, 1), 0.03f);
        Material eaveCopper = Mat(new Color(0.24f, 0.04f, 0.06f, 1), 0.08f);
        Material gold = Mat(new Color(0.55f, 0.42f, 0.25f, 1), 0.10f);
        Material eyeMat = Mat(new Color(1f, 0.20f, 0.12f, 1), 1.4f);

        // Foundation and the plinth on it.
        Fx.Part(model, PrimitiveType.Cube, new Vector3(0, 0.20f, 0), new Vector3(5.4f, 0.4f, 4.2f), Vector3.zero, muted);
        Fx.Part(model, PrimitiveType.Cube, new Vector3(0, 0.55f, 0), new Vector3(4.6f, 0.3f, 3.5f), Vector3.zero, muted);
        // The four pillars of the hall.
        for (int ix = -1; ix <= 1; ix += 2)
            for (int iz = -1; iz <= 1; iz += 2)
                Fx.Part(model, PrimitiveType.Cylinder, new Vector3(ix * 1.85f, 2.2f, iz * 1.35f), new Vector3(0.32f, 1.5f, 0.32f), Vector3.zero, dark);
        // The back wall and the hall's ceiling.
        Fx.Part(model, PrimitiveType.Cube, new Vector3(0, 2.1f, -1.3f), new Vector3(3.5f, 2.8f, 0.15f), Vector3.zero, dark);
        Fx.Part(model, PrimitiveType.Cube, new Vector3(0, 3.65f, 0), new Vector3(4.2f, 0.18f, 3.1f), Vector3.zero, gold);
        // The lower eave with its corner brackets.
        Fx.Part(model, PrimitiveType.Cube, new Vector3(0, 4.0f, 0), new Vector3(5.6f, 0.35f, 4.4f), Vector3.zero, eaveCopper);
        for (int ix = -1; ix <= 1; ix += 2)
            for (int iz = -1; iz <= 1; iz += 2)
                Fx.Part(model, PrimitiveType.Cube, new Vector3(ix * 2.85f, 4.25f, iz * 2.25f), new Vector3(0.9f, 0.18f, 0.35f), new Vector3(0, ix * iz * 40f, ix * -25f), eaveCopper);
        // The upper storey, its eave and brackets, the ridge and the finial.
        Fx.Part(model, PrimitiveType.Cube, new Vector3(0, 4.8f, 0), new Vector3(2.8f, 1.2f, 2.1f), Vector3.zero, dark);
        Fx.Part(model, PrimitiveType.Cube, new Vector3(0, 5.5f, 0), new Vector3(4.0f, 0.3f, 3.2f), Vector3.zero, eaveCopper);
        for (int ix = -1; ix <= 1; ix += 2)
            for (int iz = -1; iz <= 1; iz += 2)
                Fx.Part(model, PrimitiveType.Cube, new Vector3(ix * 2.05f, 5.72f, iz * 1.65f), new Vector3(0.75f, 0.15f, 0.3f), new Vector3(0, ix * iz * 40f, ix * -25f), eaveCopper);
        Fx.Part(model, PrimitiveType.Cube, new Vector3(0, 6.1f, 0), new Vector3(2.2f, 0.5f, 1.4f), Vector3.zero, eaveCopper);
        Fx.Part(model, PrimitiveType.Cylinder, new Vector3(0, 6.7f, 0), new Vector3(0.12f, 0.45f, 0.12f), Vector3.zero, gold);

        // Five eyes across the front, each hung from a short bone.
        for (int i = -2; i <= 2; i++)
        {
            Fx.Part(model, PrimitiveType.Sphere, new Vector3(i * 1.05f, 3.35f, 1.75f), new Vector3(0.36f, 0.48f, 0.36f), Vector3.zero, eyeMat);
            // The bone runs down to 3.58, which is where the eye's top sits (3.35 + 0.48 / 2).
            Fx.Bone(model, new Vector3(i * 1.05f, 3.85f, 1.75f), new Vector3(i * 1.05f, 3.58f, 1.75f), 0.03f, gold);
        }

        // Dropped clear through the ground to start.
        shrine.position = floor - Vector3.up * (height + 0.5f);
    }

    private void Kill()
    {
        // Unity's null check, so a call on an already destroyed component does nothing.
        if (this != null) Destroy(gameObject);
    }

    private void Update()
    {
        t += Time.deltaTime;
        // Running out of time starts the same sink as End.
        if (endAt < 0f && t >= duration) endAt = t;
        // Return so nothing is moved in the frame the object is being destroyed.
        if (endAt >= 0f && t - endAt >= SinkTime) { Destroy(gameObject); return; }
        Step();
    }

    // Where everything is `t` seconds in.
    private void Step()
    {
        // Ease-out on the way up; the sink eases in from where the rise stands.
        float up = Mathf.Clamp01(t / RiseTime);
        // Ease-out: halfway through the rise time the shrine is 75% up.
        up = 1f - (1f - up) * (1f - up);
        float gone = endAt < 0f ? 0f : Mathf.Clamp01((t - endAt) / SinkTime);
        // Squared sink: halfway through SinkTime, 75% of the current rise is left.
        float rise = up * (1f - gone * gone);
        if (shrine != null)
        {
            // At rise 0 this is `height + 0.5` under the floor, matching BuildShrine's start. It
            // jitters by 4 cm only while still rising.
            shrine.position = floor - Vector3.up * (height + 0.5f) * (1f - rise) + Random.insideUnitSphere * (up < 1f ? 0.04f : 0f);
        }
        // The ring fades in quickly and goes as the shrine does.
        float ready = Mathf.Clamp01(t / 0.4f) * (1f - gone);

        if (edge != null)
        {
            // The ring grows from the centre to full radius over 0.6 s.
            Fx.Circle(edge, center + Vector3.up * 0.08f, Vector3.right, Vector3.forward, radius * Mathf.Clamp01(t / 0.6f));
            Fx.SetLine(edge, Fx.SukunaRed, 0.85f * ready, 0.18f);
        }
        if (lamp != null)
        {
            lamp.transform.position = floor + Vector3.up * (height * 0.5f);
            // Flickers between 3.2 and 4.8 and scales with `rise`, so it is dark while the shrine
            // is under the floor.
            lamp.intensity = (4f + Mathf.Sin(t * 7f) * 0.8f) * rise;
        }

        // A thin drift of embers inside the ring.
        if (embers != null && Random.value < 0.9f * ready)
        {
            for (int i = 0; i < 3; i++)
            {
                Vector2 off = Random.insideUnitCircle * radius;
                Vector3 at = center + new Vector3(off.x, Random.Range(0.1f, 2.5f), off.y);
                Fx.Emit(embers, at, Vector3.up * Random.Range(0.2f, 0.8f) + Random.insideUnitSphere * 0.2f,
                        Random.Range(0.05f, 0.14f), Random.Range(0.8f, 1.6f),
                        Color.Lerp(Fx.SukunaRed, new Color(1f, 0.5f, 0.2f, 1), Random.value));
            }
        }
    }

    private void OnDestroy()
    {
        RoundEvents.Started -= Kill;
        RoundEvents.Ended -= Kill;
        // Only clear our own entry, in case a new one already replaced it.
        SukunaShrineFx self;
        if (Active.TryGetValue(casterId, out self) && self == this) Active.Remove(casterId);
        // Only materials made through Mat are listed here.
        foreach (Material m in mats) if (m != null) Destroy(m);
    }

    // One domain per caster at a time; a second cast while the first is still
    // standing ends the first rather than stacking barriers.
    private static readonly Dictionary<uint, SukunaShrineFx> Active = new Dictionary<uint, SukunaShrineFx>();
}
}
