using UnityEngine;

namespace JujutsuWand;

// Expecto Patronum. A silver stag that canters from the wand out to the caster.
// The caster's position is re-read each frame while they exist; if they are gone,
// the last known position is used. The stag is built from primitives, and its
// legs are driven by a sine wave in local space so they articulate as joints
// instead of sliding rigidly. Local Z is forward.
internal class PatronusFx : MonoBehaviour
{
    private Vector3 start;
    private Vector3 dir;
    private Vector3 lastCasterPos;
    private Transform caster;
    private float duration;
    private float t;
    private float phase;
    private Transform model;
    private Material bodyMaterial;
    private Light glow;
    private ParticleSystem sparkles;
    private Vector3 lastPos;
    private readonly System.Collections.Generic.List<Transform> legs = new System.Collections.Generic.List<Transform>();

    public void Init(Vector3 start, Vector3 dir, float duration, Transform caster)
    {
        this.start = start;
        this.dir = dir;
        // Clamped to at least one second so the 0.35 s fade-in and 0.7 s fade-out in Update always
        // fit; a zero or negative duration still shows a short run.
        this.duration = Mathf.Max(1f, duration);
        this.caster = caster;
        // With no caster the target collapses to the start point, so the path has a defined end
        // from the first frame.
        lastCasterPos = caster != null ? caster.position : start;

        transform.position = start;
        transform.rotation = Quaternion.LookRotation(dir);
        lastPos = start;

        bodyMaterial = new Material(Fx.LineMaterial) { hideFlags = HideFlags.HideAndDontSave };
        // Starts fully transparent and fades in during Update rather than
        // spawning as an opaque block.
        Fx.SetColor(bodyMaterial, new Color(Fx.PatronusColor.r, Fx.PatronusColor.g, Fx.PatronusColor.b, 0f));
        model = new GameObject("stag").transform;
        model.SetParent(transform, false);
        BuildStag(model, bodyMaterial);

        var lightGo = new GameObject("glow");
        lightGo.transform.SetParent(transform, false);
        lightGo.transform.localPosition = new Vector3(0f, 1.4f, 0.2f);
        glow = Fx.AddLight(lightGo, new Color(0.75f, 0.88f, 1f), 10f);

        // Silver sparkles drifting off over the length the stag occupies.
        sparkles = gameObject.AddComponent<ParticleSystem>();
        // A component added this way may begin emitting with default settings; stopping and
        // clearing first lets the module settings below take effect before the first particle.
        sparkles.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        var main = sparkles.main;
        main.duration = this.duration;
        main.loop = true;
        main.startLifetime = 0.9f;
        main.startSpeed = 0.25f;
        main.startSize = new ParticleSystem.MinMaxCurve(0.03f, 0.09f);
        main.startColor = new ParticleSystem.MinMaxGradient(new Color(0.85f, 0.95f, 1f, 0.9f), new Color(1f, 1f, 1f, 0.6f));
        // World space lets sparkles already emitted stay where they were shed, leaving a trail
        // behind the moving stag instead of travelling with it.
        main.simulationSpace = ParticleSystemSimulationSpace.World;
        main.maxParticles = 400;
        var emission = sparkles.emission;
        emission.rateOverTime = 70f;
        var shape = sparkles.shape;
        shape.shapeType = ParticleSystemShapeType.Box;
        shape.position = new Vector3(0f, 1.2f, 0f);
        shape.scale = new Vector3(0.6f, 1.2f, 1.4f);
        var col = sparkles.colorOverLifetime;
        col.enabled = true;
        var g = new Gradient();
        g.SetKeys(
            new GradientColorKey[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
            new GradientAlphaKey[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(0f, 1f) });
        col.color = g;
        var psr = GetComponent<ParticleSystemRenderer>();
        psr.sharedMaterial = Fx.LineMaterial;
        psr.renderMode = ParticleSystemRenderMode.Billboard;
        sparkles.Play();
    }

    // Body, neck, head, tail and a pair of branching antlers, then four legs.
    private void BuildStag(Transform root, Material m)
    {
        Fx.Part(root, PrimitiveType.Sphere, new Vector3(0f, 1.08f, -0.05f), new Vector3(0.46f, 0.5f, 1.15f), Vector3.zero, m);
        Fx.Part(root, PrimitiveType.Sphere, new Vector3(0f, 1.16f, 0.38f), new Vector3(0.42f, 0.55f, 0.5f), Vector3.zero, m);
        Fx.Part(root, PrimitiveType.Sphere, new Vector3(0f, 1.1f, -0.5f), new Vector3(0.42f, 0.48f, 0.45f), Vector3.zero, m);
        Fx.Bone(root, new Vector3(0f, 1.25f, 0.48f), new Vector3(0f, 1.75f, 0.78f), 0.2f, m);
        Fx.Part(root, PrimitiveType.Sphere, new Vector3(0f, 1.82f, 0.86f), new Vector3(0.22f, 0.24f, 0.42f), new Vector3(25f, 0f, 0f), m);
        Fx.Part(root, PrimitiveType.Sphere, new Vector3(0f, 1.74f, 1.03f), new Vector3(0.14f, 0.13f, 0.2f), Vector3.zero, m);
        Fx.Part(root, PrimitiveType.Sphere, new Vector3(0f, 1.25f, -0.72f), new Vector3(0.1f, 0.16f, 0.08f), new Vector3(-30f, 0f, 0f), m);
        for (int side = -1; side <= 1; side += 2)
        {
            float s = side;
            // Ear.
            Fx.Part(root, PrimitiveType.Sphere, new Vector3(s * 0.13f, 1.95f, 0.8f), new Vector3(0.07f, 0.15f, 0.05f), new Vector3(0f, 0f, s * 30f), m);
            Vector3 antlerBase = new Vector3(s * 0.07f, 1.97f, 0.82f);
            Vector3 antlerLow = new Vector3(s * 0.2f, 2.25f, 0.74f);
            Vector3 antlerMid = new Vector3(s * 0.33f, 2.52f, 0.6f);
            Vector3 antlerTop = new Vector3(s * 0.4f, 2.78f, 0.42f);
            Fx.Bone(root, antlerBase, antlerLow, 0.045f, m);
            Fx.Bone(root, antlerLow, antlerMid, 0.04f, m);
            Fx.Bone(root, antlerMid, antlerTop, 0.035f, m);
            Fx.Bone(root, antlerLow, new Vector3(s * 0.14f, 2.46f, 0.95f), 0.03f, m);
            Fx.Bone(root, antlerMid, new Vector3(s * 0.27f, 2.78f, 0.78f), 0.028f, m);
            Fx.Bone(root, antlerMid, new Vector3(s * 0.55f, 2.72f, 0.55f), 0.028f, m);
            Fx.Bone(root, antlerTop, new Vector3(s * 0.5f, 2.98f, 0.38f), 0.025f, m);
        }
        AddLeg(root, new Vector3(-0.16f, 0.95f, 0.42f), m);
        AddLeg(root, new Vector3(0.16f, 0.95f, 0.42f), m);
        AddLeg(root, new Vector3(-0.16f, 0.95f, -0.45f), m);
        AddLeg(root, new Vector3(0.16f, 0.95f, -0.45f), m);
    }

    // Each leg hangs from its own pivot at the hip so it can swing as a joint.
    private void AddLeg(Transform root, Vector3 hip, Material m)
    {
        Transform leg = new GameObject("leg").transform;
        leg.SetParent(root, false);
        leg.localPosition = hip;
        Fx.Bone(leg, Vector3.zero, new Vector3(0f, -0.5f, 0.03f), 0.09f, m);
        Fx.Bone(leg, new Vector3(0f, -0.5f, 0.03f), new Vector3(0f, -0.95f, -0.02f), 0.06f, m);
        legs.Add(leg);
    }

    // Follows the path, turns toward the direction of travel and swings the
    // legs faster and wider the faster the stag moves.
    private void Update()
    {
        t += Time.deltaTime;
        if (t >= duration)
        {
            Destroy(gameObject);
            return;
        }

        if (caster != null)
        {
            lastCasterPos = caster.position;
        }
        Vector3 pos = PatronusPath.Position(start, dir, lastCasterPos, t);
        // Velocity is taken from the frame-to-frame change in position, since the path gives only
        // positions. The floor on deltaTime avoids dividing by zero on a paused or zero-length
        // frame.
        Vector3 vel = (pos - lastPos) / Mathf.Max(Time.deltaTime, 0.0001f);
        lastPos = pos;
        transform.position = pos;
        var flat = new Vector3(vel.x, 0f, vel.z);
        // Below this squared speed (about 0.22 units per second) the heading is kept, so a stag
        // standing still or moving straight up does not spin or get a zero LookRotation.
        if (flat.sqrMagnitude > 0.05f)
        {
            // Slerp by deltaTime * 10 eases the turn over roughly a tenth of a second rather than
            // snapping to the new heading.
            transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(flat), Time.deltaTime * 10f);
        }

        // Normalised speed: 0 at rest, 1 at 9 units per second or more. At 4.5 u/s the stride rate
        // is 9 rad/s and the swing 29 degrees.
        float fast = Mathf.Clamp01(flat.magnitude / 9f);
        phase += Time.deltaTime * Mathf.Lerp(5f, 13f, fast);
        float amp = Mathf.Lerp(20f, 38f, fast);
        // Legs are added front-left, front-right, back-left, back-right. Each front pair is half a
        // radian apart, and the back pair is a half cycle behind the front, giving a gait rather
        // than all four legs swinging in step.
        float[] offsets = { 0f, 0.5f, Mathf.PI, Mathf.PI + 0.5f };
        // Both bounds are checked so a change to the leg count cannot index past the offsets.
        for (int i = 0; i < legs.Count && i < offsets.Length; i++)
        {
            legs[i].localRotation = Quaternion.Euler(Mathf.Sin(phase + offsets[i]) * amp, 0f, 0f);
        }
        // The absolute sine bobs the body twice per stride cycle and never dips below its rest
        // height.
        model.localPosition = new Vector3(0f, Mathf.Abs(Mathf.Sin(phase)) * 0.1f, 0f);

        float fadeIn = Mathf.Clamp01(t / 0.35f);
        // The alpha is the lower of the two ramps, so with the one-second minimum duration it
        // peaks at 1 and then falls linearly to zero exactly at destruction.
        float fadeOut = Mathf.Clamp01((duration - t) / 0.7f);
        float a = Mathf.Min(fadeIn, fadeOut);
        Fx.SetColor(bodyMaterial, new Color(Fx.PatronusColor.r, Fx.PatronusColor.g, Fx.PatronusColor.b, Fx.PatronusColor.a * a));
        if (glow != null)
        {
            glow.intensity = 3.2f * a;
        }
        if (sparkles != null)
        {
            var emission = sparkles.emission;
            // Emission follows the same alpha, so no new sparkles appear while the stag is fading
            // out.
            emission.rateOverTime = 70f * a;
        }
    }

    private void OnDestroy()
    {
        if (bodyMaterial != null)
        {
            // The material was created per instance with HideAndDontSave, so it is not unloaded
            // with the scene and has to be destroyed here.
            Destroy(bodyMaterial);
        }
    }
}

// Lumos. A steady wand light with a small glowing orb that holds until its
// time runs out, then fades.
internal class LumosLightFx : MonoBehaviour
{
    private Light glow;
    private GameObject orb;
    private Material orbMaterial;
    private float started;
    private float ends;

    public void Init(float duration)
    {
        started = Time.time;
        // A half-second minimum keeps room for the 0.2 s fade-in and 0.4 s fade-out.
        ends = Time.time + Mathf.Max(0.5f, duration);

        glow = Fx.AddLight(gameObject, Fx.LumosColor, 14f);
        // Without the shared line material there is no orb; only the light is shown, and Update
        // handles the null orb.
        if (Fx.LineMaterial != null)
        {
            orbMaterial = new Material(Fx.LineMaterial) { hideFlags = HideFlags.HideAndDontSave };
            Fx.SetColor(orbMaterial, new Color(1f, 1f, 0.95f, 0.9f));
            orb = Fx.Part(transform, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.08f, Vector3.zero, orbMaterial);
        }
    }

    // Pushes the end back so the light lasts at least the given duration from
    // now; it is never shortened. The start time is kept, so no fade-in repeats.
    public void Extend(float duration)
    {
        ends = Mathf.Max(ends, Time.time + Mathf.Max(0.5f, duration));
    }

    private void Update()
    {
        if (Time.time >= ends)
        {
            Destroy(gameObject);
            return;
        }
        // Opens over 0.2 s and closes over the final 0.4 s. An Extend during the fade-out pushes
        // the end back and raises the light again without restarting the fade-in.
        float open = Mathf.Min(Mathf.Clamp01((Time.time - started) / 0.2f), Mathf.Clamp01((ends - Time.time) / 0.4f));
        // Two slow sines, not white noise: a nervous shimmer rather than a strobe.
        float flicker = 1f + Mathf.Sin(Time.time * 23f) * 0.04f + Mathf.Sin(Time.time * 7f) * 0.05f;
        if (glow != null)
        {
            glow.intensity = 2.6f * open * flicker;
        }
        if (orb != null)
        {
            // The orb scales between 0.06 and about 0.085 as the light opens, following the same
            // flicker.
            orb.transform.localScale = Vector3.one * (0.06f + 0.025f * open * flicker);
        }
    }

    private void OnDestroy()
    {
        if (orbMaterial != null)
        {
            // This only exists when the orb was built, hence the null check.
            Destroy(orbMaterial);
        }
    }
}

// Lumos highlight pass: on every destroyable prop within the radius, a ground
// ring and a vertical beam that fade in, shimmer and fade out. A marker hides
// once its prop is destroyed.
internal class LumosHighlightFx : MonoBehaviour
{
    private class Marker
    {
        public YAPYAP.NetworkPhysicsPropDestroy Prop;
        public LineRenderer Ring;
        public LineRenderer Beam;
    }
    private readonly System.Collections.Generic.List<Marker> markers = new System.Collections.Generic.List<Marker>();
    private const int MaxMarkers = 40;
    private const int RingSegments = 28;
    private float duration;
    private float t;

    public void Init(Vector3 center, float radius, float duration)
    {
        this.duration = Mathf.Max(0.5f, duration);
        // Distances are compared squared, so no square root is taken per prop.
        var found = new System.Collections.Generic.List<YAPYAP.NetworkPhysicsPropDestroy>();
        float r2 = radius * radius;
        foreach (YAPYAP.NetworkPhysicsPropDestroy p in Object.FindObjectsByType<YAPYAP.NetworkPhysicsPropDestroy>(FindObjectsSortMode.None))
        {
            // Skips props that cannot be broken or are already gone: invincible, destroyed,
            // carried in an inventory, or with neither health nor destruction on hit.
            if (p == null || !p.gameObject.activeInHierarchy || p.invincible || p.isDestroyed || (!p.hasHealth && !p.destroyOnDamageHit) || p.IsInInventory())
            {
                continue;
            }
            if ((p.transform.position - center).sqrMagnitude > r2)
            {
                continue;
            }
            found.Add(p);
        }
        // Nearest first, so the marker cap goes to the props closest to the
        // centre rather than whatever happened to scan first.
        found.Sort((a, b) => (a.transform.position - center).sqrMagnitude.CompareTo((b.transform.position - center).sqrMagnitude));

        for (int i = 0; i < found.Count && markers.Count < MaxMarkers; i++)
        {
            // Props with no usable renderer get no marker and do not count toward the cap.
            if (!TryBounds(found[i].gameObject, out Bounds b))
            {
                continue;
            }
            // Sized off the prop's own footprint rather than a fixed radius, so a
            // crate and a bookshelf each get a marker that actually reads.
            float ringR = Mathf.Clamp(Mathf.Max(b.extents.x, b.extents.z) + 0.15f, 0.25f, 2.5f);
            var marker = new Marker { Prop = found[i] };

            marker.Ring = Fx.NewLine(transform, "ring");
            marker.Ring.loop = true;
            marker.Ring.positionCount = RingSegments;
            marker.Ring.widthMultiplier = 0.035f;
            for (int s = 0; s < RingSegments; s++)
            {
                float a = s / (float)RingSegments * Mathf.PI * 2f;
                // Raised 0.04 above the bottom of the bounds to keep the ring from z-fighting with
                // the floor.
                marker.Ring.SetPosition(s, new Vector3(b.center.x + Mathf.Cos(a) * ringR, b.min.y + 0.04f, b.center.z + Mathf.Sin(a) * ringR));
            }

            marker.Beam = Fx.NewLine(transform, "beam");
            Vector3 s0 = new Vector3(b.center.x, b.max.y + 0.1f, b.center.z);
            marker.Beam.SetPosition(0, s0);
            marker.Beam.SetPosition(1, s0 + Vector3.up * 0.9f);
            // The beam tapers to a point at its top, and its alpha also goes to zero there in
            // Update.
            marker.Beam.widthCurve = AnimationCurve.Linear(0f, 1f, 1f, 0f);
            marker.Beam.widthMultiplier = 0.06f;

            markers.Add(marker);
        }
    }

    // Combined bounds of every active renderer on the prop and its children, so
    // a composite prefab whose renderers are not on its root still gets a
    // marker of its real size.
    private static bool TryBounds(GameObject go, out Bounds bounds)
    {
        bounds = default;
        bool any = false;
        // Passing false leaves inactive children out of the bounds.
        foreach (Renderer r in go.GetComponentsInChildren<Renderer>(false))
        {
            // Particle, line and trail renderers are skipped so that effects
            // attached to a prop do not distort its bounds.
            if (r is ParticleSystemRenderer || r is LineRenderer || r is TrailRenderer)
            {
                continue;
            }
            if (!any)
            {
                bounds = r.bounds;
                any = true;
            }
            else
            {
                bounds.Encapsulate(r.bounds);
            }
        }
        return any;
    }

    private void Update()
    {
        t += Time.deltaTime;
        if (t >= duration)
        {
            Destroy(gameObject);
            return;
        }
        float open = Mathf.Min(Mathf.Clamp01(t / 0.3f), Mathf.Clamp01((duration - t) / 0.6f));
        // A slow shimmer, like the Lumos orb: an oversight, not an alarm.
        float flicker = 0.65f + 0.35f * Mathf.Sin(t * 6f);
        Color c = Fx.HighlightColor;
        c.a = open * flicker;
        foreach (Marker m in markers)
        {
            // A marker's objects are hidden rather than destroyed when its prop breaks; they all
            // go when this object is destroyed.
            bool alive = m.Prop != null && !m.Prop.isDestroyed;
            if (m.Ring != null)
            {
                m.Ring.enabled = alive;
                m.Ring.startColor = c;
                m.Ring.endColor = c;
            }
            if (m.Beam != null)
            {
                m.Beam.enabled = alive;
                m.Beam.startColor = c;
                Color top = c;
                top.a = 0f;
                m.Beam.endColor = top;
            }
        }
    }
}
