using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

// Cleave: a reaper appears behind the caster while chains bind the target, a portal opens under it,
// and at the kill the chains snap taut and the body sinks into the portal.
internal class ReaperFx : MonoBehaviour
{
    /// <summary>
    /// Also sets how far in from the portal rim the three chain anchors sit.
    /// </summary>
    const float Scale = 0.85f; // the reaper is this much smaller than a player body
    /// <summary>
    /// Spacing between links, in metres; chain link counts are path length divided by this.
    /// </summary>
    const float LinkSpacing = 0.15f;

    /// <summary>
    /// fading and fadingBase are parallel: index i of one belongs to index i of the other.
    /// </summary>
    private readonly List<Material> fading = new List<Material>();
    private readonly List<Color> fadingBase = new List<Color>();
    private Transform caster;
    private NpcBehaviour npc;
    private Transform other;
    private Vector3 otherOffset;
    private Transform model;
    private Vector3 modelStart;
    private float sinkDepth;
    private Vector3 lastCenter;
    private float killAt;
    private float life;
    private float t;
    private EventReference impact;
    private bool impactPlayed;

    // Reaper
    private Transform reaper;
    private Vector3 handLocal;
    private Light eyeLight;

    // Chains: from the reaper's hand and from anchors on the portal rim to the target
    private class Chain
    {
        /// <summary>
        /// Hand chains start at the reaper's hand each frame; the others start at their fixed
        /// Anchor.
        /// </summary>
        public bool FromHand;
        public Vector3 Anchor;   // world: portal rim point (non-hand chains)
        public Vector3 EndOffset; // around the target, so the chains grip, not stab
        /// <summary>
        /// Seconds after the start that links begin to show, then seconds until the whole chain is
        /// out.
        /// </summary>
        public float Appear;
        public float Reveal;
        public readonly List<Transform> Links = new List<Transform>();
    }
    private readonly List<Chain> chains = new List<Chain>();

    // Portal
    private Vector3 portalCenter;
    private float portalRadius;
    private Transform portal;
    private Material portalMaterial;
    private LineRenderer portalRing;
    private ParticleSystem portalParticles;
    private Light portalLight;
    private Material chainMaterial;

    public void Init(Transform caster, uint npcNetId, Vector3 targetPos, float killAt, EventReference impact)
    {
        this.caster = caster;
        // At least 1.2s, so the sink has time to play before the kill.
        this.killAt = Mathf.Max(1.2f, killAt);
        this.impact = impact;
        // Covers the 0.3s chain retract after the kill plus the portal closing over the last 0.4s.
        // With killAt 1.2, life is 2.1.
        life = this.killAt + 0.9f; // pull + zip tight + sink

        lastCenter = targetPos + Vector3.up;
        // If the id isn't spawned on this client, npc and other stay null and everything centres
        // on targetPos.
        if (NetworkClient.spawned.TryGetValue(npcNetId, out var ni) && ni != null)
        {
            npc = ni.GetComponent<NpcBehaviour>();
            if (npc == null) other = ni.transform; // not an npc: follow its own transform
        }

        // Fallback extents: a 1m cube centred 1m above targetPos.
        var bounds = new Bounds(targetPos + Vector3.up, Vector3.one);
        if (npc == null && other != null)
        {
            bounds = Transmute.BoundsOf(other.gameObject);
            lastCenter = bounds.center;
            otherOffset = lastCenter - other.position;
        }
        if (npc != null)
        {
            lastCenter = npc.CenterPosition;
            bool first = false;
            foreach (var r in npc.GetComponentsInChildren<Renderer>())
            {
                if (r is ParticleSystemRenderer || r is LineRenderer || r is TrailRenderer) continue; // not physical extents
                // The first renderer seeds the bounds, so the fallback cube never inflates the
                // result. With no renderers, the fallback stays.
                if (!first) { bounds = r.bounds; first = true; }
                else bounds.Encapsulate(r.bounds);
            }
            model = FindModel(npc);
            if (model != null) modelStart = model.localPosition;
        }

        // Body height plus 0.6m. A 1.8m body sinks 2.4m.
        sinkDepth = Mathf.Clamp(bounds.size.y + 0.6f, 1.2f, 8f);
        // Widest horizontal half-extent plus 0.5m. A 0.4m half-width gives 0.9m.
        portalRadius = Mathf.Clamp(Mathf.Max(bounds.extents.x, bounds.extents.z) + 0.5f, 0.9f, 3f);
        // The target's own colliders are skipped, so the ray doesn't stop on its body.
        portalCenter = FindFloor(lastCenter, npc != null ? npc.transform : other, bounds.min.y);

        BuildReaper();
        BuildPortal();
        BuildChains();

        Fx.Shake(lastCenter, 15f, 0.25f);
        Step(0f); // visible from its first frame
    }

    private static Transform FindModel(NpcBehaviour npc)
    {
        var anim = npc.GetComponentInChildren<Animator>();
        // The npc root is skipped so the sink offsets a child, never the npc transform itself.
        if (anim != null && anim.transform != npc.transform) return anim.transform;
        foreach (Transform child in npc.transform)
            if (child.GetComponentInChildren<Renderer>() != null) return child; // first child that renders something
        return null;
    }

    // Ground for the portal: straight down from the target's middle, skipping its own body.
    // Falls back to the bottom of its bounds if nothing is found.
    private static Vector3 FindFloor(Vector3 from, Transform ignore, float fallbackY)
    {
        // All layers, triggers ignored, 12m down. RaycastAll returns hits in no set order, hence
        // the sort.
        var hits = Physics.RaycastAll(from, Vector3.down, 12f, ~0, QueryTriggerInteraction.Ignore);
        System.Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
        foreach (var h in hits)
        {
            if (h.collider == null) continue;
            // IsChildOf is also true for ignore itself.
            if (ignore != null && h.collider.transform.IsChildOf(ignore)) continue;
            return h.point;
        }
        return new Vector3(from.x, fallbackY, from.z);
    }

    private Material Mat(Color c)
    {
        // Starts fully transparent. The wanted colour is kept at the same index so Step can scale
        // its alpha.
        var m = Fx.Tinted(new Color(c.r, c.g, c.b, 0f));
        fading.Add(m);
        fadingBase.Add(c);
        return m;
    }

    // ------------------------------ reaper ------------------------------

    private void BuildReaper()
    {
        reaper = new GameObject("reaper").transform;
        reaper.SetParent(transform, false);
        reaper.localScale = Vector3.one * Scale;

        var robe = Mat(new Color(0.16f, 0.08f, 0.24f, Scale));
        var bone = Mat(new Color(0.86f, 0.88f, 0.98f, 0.8f));
        var skull = Mat(new Color(0.95f, 0.96f, 1f, 0.8f));
        var horn = Mat(new Color(0.95f, 0.88f, 0.65f, 0.9f));
        var eyeMat = Mat(new Color(1f, 0.2f, 0.1f, 1f));
        var blade = Mat(new Color(0.82f, 0.86f, 0.95f, 0.95f));

        // Robe
        Fx.Part(reaper, PrimitiveType.Cylinder, new Vector3(0f, 0.9f, 0f), new Vector3(1f, 0.9f, 0.9f), Vector3.zero, robe);

        // Body and neck
        Fx.Part(reaper, PrimitiveType.Sphere, new Vector3(0f, 2.15f, 0f), new Vector3(1.15f, 1.2f, 0.8f), Vector3.zero, bone);
        Fx.Part(reaper, PrimitiveType.Sphere, new Vector3(0f, 3.05f, 0.05f), new Vector3(0.62f, 0.7f, 0.62f), Vector3.zero, bone);

        // Skull and spine
        Fx.Part(reaper, PrimitiveType.Sphere, new Vector3(0f, 3.12f, -0.22f), new Vector3(0.85f, 1.25f, 0.7f), Vector3.zero, skull);
        Fx.Bone(reaper, new Vector3(0f, 3.1f, -0.3f), new Vector3(0f, 1.7f, -0.5f), 0.5f, skull);

        for (int side = -1; side <= 1; side += 2)
        {
            float s = side;
            // horn: starts at the temple so there's nothing floating between it and the skull
            Fx.Bone(reaper, new Vector3(s * 0.18f, 3.35f, 0.05f), new Vector3(s * 0.42f, 3.95f, -0.05f), 0.08f, horn);
            Fx.Bone(reaper, new Vector3(s * 0.42f, 3.95f, -0.05f), new Vector3(s * 0.36f, 4.25f, 0.12f), 0.055f, horn);

            Fx.Part(reaper, PrimitiveType.Sphere, new Vector3(s * 0.13f, 3.1f, 0.33f), Vector3.one * 0.09f, Vector3.zero, eyeMat);
        }

        // Teeth: a thin pale strip along the jaw line
        Fx.Part(reaper, PrimitiveType.Cube, new Vector3(0.12f, 2.88f, 0.36f), new Vector3(0.55f, 0.035f, 0.07f), new Vector3(0f, 0f, -8f), blade);

        // Arms: the right one reaches forward to the hand the chains leave from
        handLocal = new Vector3(0.75f, 1.95f, 1.3f);
        Fx.Bone(reaper, new Vector3(0.55f, 2.45f, 0.05f), new Vector3(0.8f, 2.05f, 0.6f), 0.16f, bone);
        Fx.Bone(reaper, new Vector3(0.8f, 2.05f, 0.6f), handLocal, 0.13f, bone);

        Fx.Part(reaper, PrimitiveType.Sphere, handLocal, Vector3.one * 0.22f, Vector3.zero, bone);
        Fx.Bone(reaper, new Vector3(-0.55f, 2.45f, 0.05f), new Vector3(-0.45f, 1.9f, 0.45f), 0.16f, bone);

        var lightHost = new GameObject("eyes");
        lightHost.transform.SetParent(reaper, false);
        lightHost.transform.localPosition = new Vector3(0f, 3.1f, 0.6f);
        eyeLight = Fx.AddLight(lightHost, new Color(1f, 0.25f, 0.15f), 3.5f);
    }

    // ------------------------------ portal ------------------------------

    private void BuildPortal()
    {
        // Flat on the floor: a disc leaking soul particles, with a spinning ring along its rim.
        portal = new GameObject("portal").transform;
        portal.SetParent(transform, false);
        // Lifted 3cm so the disc doesn't z-fight with the floor.
        portal.position = portalCenter + Vector3.up * 0.03f;

        // Nearly black: it should read as a hole in space, not as a light.
        portalMaterial = Fx.Tinted(new Color(0.06f, 0f, 0.1f, 0f));
        // A unit cylinder is 1m across, so scale 2 gives radius 1. Scaling portal by portalRadius
        // then gives that radius in metres.
        Fx.Part(portal, PrimitiveType.Cylinder, Vector3.zero, new Vector3(2f, 0.01f, 2f), Vector3.zero, portalMaterial); // a thin dark disc sitting on the ground
        // Closed until Step opens it.
        portal.localScale = Vector3.zero;

        portalRing = Fx.NewLine(transform, "portalRing");
        portalRing.sharedMaterial = Fx.SoftLine;
        portalRing.loop = true;
        portalRing.positionCount = 40;

        portalParticles = Fx.NewParticles(transform, "portalParticles", 300, -0.05f);

        // Purple glow just above the portal
        var lightHost = new GameObject("portalLight");
        lightHost.transform.SetParent(transform, false);
        lightHost.transform.position = portalCenter + Vector3.up * 0.5f;
        portalLight = Fx.AddLight(lightHost, new Color(0.55f, 0.2f, 0.9f), 6f);
    }

    // ------------------------------ chains ------------------------------

    private void BuildChains()
    {
        chainMaterial = Fx.Tinted(new Color(0.22f, 0.22f, 0.27f, 1f));

        // 3m longer than the straight line, so the hand chains have slack.
        float handDist = Vector3.Distance(caster.position, lastCenter) + 3f;
        for (int i = 0; i < 2; i++)
        {
            var c = new Chain { FromHand = true, EndOffset = new Vector3(i == 0 ? -0.15f : 0.15f, i == 0 ? 0.15f : -0.1f, 0f), Appear = 0.15f, Reveal = 0.45f };
            // At 5m apart: 8m / 0.15 rounds up to 54 links.
            AddLinks(c, Mathf.Clamp(Mathf.CeilToInt(handDist / LinkSpacing), 6, 110)); // extra length so the chain can sag
            chains.Add(c);
        }

        // Three anchors spaced evenly on a circle slightly inside the portal rim, at a random starting angle.
        // They appear a little later than the hand chains.
        float start = Random.value * Mathf.PI * 2f;
        for (int i = 0; i < 3; i++)
        {
            float a = start + i * Mathf.PI * 2f / 3f;
            // Anchors sit at 85% of the portal radius.
            var pos = portalCenter + new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * portalRadius * Scale;
            var c = new Chain { FromHand = false, Anchor = pos, EndOffset = Random.insideUnitSphere * 0.2f, Appear = 0.6f, Reveal = 0.3f };
            float d = Vector3.Distance(pos, lastCenter) + 1f;
            // Rim chains are capped at 50 links; 1m of slack is added.
            AddLinks(c, Mathf.Clamp(Mathf.CeilToInt(d / LinkSpacing), 4, 50));
            chains.Add(c);
        }
    }

    private void AddLinks(Chain chain, int count)
    {
        for (int i = 0; i < count; i++)
        {
            // Links hang from the effect root, not the reaper. They are placed in world space and
            // go when the effect is destroyed.
            var part = Fx.Part(transform, PrimitiveType.Sphere, Vector3.zero, new Vector3(0.1f, 0.035f, 0.17f), Vector3.zero, chainMaterial);
            // Hidden until PlaceLinks reveals them.
            part.SetActive(false);
            chain.Links.Add(part.transform);
        }
    }

    // ------------------------------ animation ------------------------------

    private void Update()
    {
        t += Time.deltaTime;
        // Destroying here triggers OnDestroy, which restores a living target's model.
        if (t >= life) { Destroy(gameObject); return; }
        Step(Time.deltaTime);
    }

    private void Step(float dt)
    {
        // Once the npc is killed, lastCenter stays at its last live position.
        if (npc != null && !npc.IsKilled) lastCenter = npc.CenterPosition;
        else if (other != null) lastCenter = other.position + otherOffset;

        // --- sink: starts after 1s and reaches full depth at the kill.
        // Only a living npc's model is moved; a killed one is left where it is.
        float sink = Mathf.Clamp01((t - 1f) / (killAt - 1f));
        // killAt is at least 1.2, so the ramp above spans at least 0.2s and never divides by zero.
        // With killAt 2 and t 1.5 it is 0.5, and 0.25 once eased.
        sink *= sink; // eased: barely moving at first, dragged down faster near the end
        Vector3 sinkCenter = lastCenter + Vector3.down * (sink * sinkDepth);
        // The world-space drop is converted into the parent's local space, so a scaled or rotated
        // parent still sinks sinkDepth metres straight down.
        if (model != null && model.parent != null && npc != null && !npc.IsKilled)
            model.localPosition = modelStart + model.parent.InverseTransformVector(Vector3.down * (sink * sinkDepth));

        // --- reaper: fades in over 0.4s, out over the last 0.5s
        float appear = Mathf.Clamp01(t / 0.4f);
        // With life 2.1, the reaper is fully visible from 0.4s to 1.6s.
        float disappear = Mathf.Clamp01((life - t) / 0.5f);
        float visible = Mathf.Min(appear, disappear);

        if (caster != null)
        {
            // Just behind the caster, bobbing gently, turned toward the target.
            Vector3 fwd = DomainHelpers.Flat(caster.forward);
            Vector3 pos = caster.position - fwd * 1.8f + Vector3.up * (0.3f + 0.08f * Mathf.Sin(t * 2.5f));
            reaper.position = pos;
            reaper.rotation = Quaternion.LookRotation(DomainHelpers.Flat(lastCenter - pos));
        }

        // Applies one shared fade to every reaper material, keeping each one's own base alpha.
        for (int i = 0; i < fading.Count; i++)
        {
            var c = fadingBase[i];
            Fx.SetColor(fading[i], new Color(c.r, c.g, c.b, c.a * visible));
        }
        if (eyeLight != null) eyeLight.intensity = 3f * visible;

        // --- portal: opens from 0.5s, closes at the end
        float open = Mathf.Clamp01((t - 0.5f) / 0.3f) * Mathf.Clamp01((life - t) / 0.4f);
        // Open grows over 0.3s from 0.5s and shrinks over the last 0.4s. At t 0.65 it is 0.5.
        portal.localScale = new Vector3(portalRadius * open, 1f, portalRadius * open);
        Fx.SetColor(portalMaterial, new Color(0.06f, 0f, 0.1f, 0.9f * open));

        // Ring along the rim, slowly spinning
        for (int i = 0; i < 40; i++)
        {
            // The ring spins at 1.5 radians per second.
            float a = (float)i / 40f * Mathf.PI * 2f + t * 1.5f;

            portalRing.SetPosition(i, portalCenter + new Vector3(Mathf.Cos(a), 0.05f, Mathf.Sin(a)) * portalRadius * open);
        }
        Fx.SetLine(portalRing, new Color(0.65f, 0.3f, 1f, 1f), open, 0.12f);
        if (portalLight != null) portalLight.intensity = 3f * open;

        // A few souls per frame drifting up out of the portal, only once it's open
        if (open > 0.1f && dt > 0f)
        {
            // The dt > 0 check above keeps the Step(0) call from Init from emitting. Two per frame
            // means the rate follows frame rate.
            for (int i = 0; i < 2; i++)
            {
                var rim = Random.insideUnitCircle * portalRadius * open;
                Fx.Emit(portalParticles, portalCenter + new Vector3(rim.x, 0.05f, rim.y), Vector3.up * Random.Range(0.3f, 1.2f),
                    Random.Range(0.1f, 0.3f), Random.Range(0.6f, 1.2f),
                    Random.value < 0.5f ? new Color(0.35f, 0.05f, 0.55f, 0.8f) : new Color(0f, 0f, 0f, 0.8f));
            }
        }

        // --- chains
        var handPos = reaper.TransformPoint(handLocal);
        bool snapped = t >= killAt;
        foreach (var c in chains)
        {
            // Before the kill, hand chains run out from 0.15s to 0.6s and rim chains from 0.6s to
            // 0.9s. After it, all retract toward their start over 0.3s.
            float reveal = snapped
                ? Mathf.Clamp01(1f - (t - killAt) / 0.3f)                 // snap taut, then vanish into the portal
                : Mathf.Clamp01((t - c.Appear) / c.Reveal);

            Vector3 a = c.FromHand ? handPos : c.Anchor;
            // The far end follows the sinking centre, so the chains drag the target down.
            Vector3 b = sinkCenter + c.EndOffset;
            PlaceLinks(c, a, b, reveal, visible);
        }

        // --- impact: once, at the kill
        if (snapped && !impactPlayed)
        {
            // Set before the effects, so they fire once.
            impactPlayed = true;
            Fx.PlaySound(impact, portalCenter);
            Fx.Shake(portalCenter, 12f, 0.35f);
            for (int i = 0; i < 40; i++)
                Fx.Emit(portalParticles, portalCenter + Vector3.up * 0.2f, (Random.onUnitSphere + Vector3.up).normalized * Random.Range(1.5f, 4f),
                    Random.Range(0.15f, 0.35f), Random.Range(0.6f, 1.1f), new Color(0.3f, 0.05f, 0.5f, 0.9f));
        }
    }

    private static void PlaceLinks(Chain chain, Vector3 a, Vector3 b, float reveal, float alpha)
    {
        int n = chain.Links.Count;
        // Links come first-to-last from a, so a partial reveal grows out from a. Under 2% alpha,
        // every link is hidden.
        int shown = alpha <= 0.02f ? 0 : Mathf.CeilToInt(n * reveal);
        // A 5m chain sags 0.6m; from 10m on, the sag stays at 1.2m.
        float droop = Mathf.Min(1.2f, Vector3.Distance(a, b) * 0.12f); // longer chains sag more

        // This is a control point. The curve's midpoint sags only half of droop below the straight
        // line.
        Vector3 mid = (a + b) * 0.5f + Vector3.down * droop;
        for (int i = 0; i < n; i++)
        {
            var link = chain.Links[i];
            if (i >= shown) { if (link.gameObject.activeSelf) link.gameObject.SetActive(false); continue; }

            // Position on the drooping curve, tangent = how the link is aimed.
            // Every other link turns a quarter turn on its own axis, so a chain reads as a chain rather than a beam.
            float u = n == 1 ? 0f : (float)i / (n - 1);
            Vector3 p = Bezier(a, mid, b, u);
            // Central difference, clamped to 0..1 at the ends.
            Vector3 tangent = Bezier(a, mid, b, Mathf.Min(1f, u + 0.01f)) - Bezier(a, mid, b, Mathf.Max(0f, u - 0.01f));
            // Happens when a and b coincide. It keeps LookRotation off a zero vector.
            if (tangent.sqrMagnitude < 1e-6f) tangent = b - a;
            // The activeSelf checks avoid calling SetActive on every link each frame.
            if (!link.gameObject.activeSelf) link.gameObject.SetActive(true);
            link.position = p;
            link.rotation = Quaternion.LookRotation(tangent.normalized) * Quaternion.Euler(0f, 0f, i % 2 * 90f);
        }
    }

    private static Vector3 Bezier(Vector3 a, Vector3 c, Vector3 b, float u)
    {
        float inv = 1f - u;
        // Quadratic Bezier: u 0 gives a, u 1 gives b.
        return inv * inv * a + 2f * inv * u * c + u * u * b;
    }

    private void OnDestroy()
    {
        // Put a living target's model back; a killed one stays where the portal swallowed it.
        if (model != null && npc != null && !npc.IsKilled) model.localPosition = modelStart;

        // Runtime materials are not freed when the GameObject is destroyed, so each is destroyed
        // here.
        foreach (var m in fading) if (m != null) Destroy(m);
        if (portalMaterial != null) Destroy(portalMaterial);
        if (chainMaterial != null) Destroy(chainMaterial);
    }
}
