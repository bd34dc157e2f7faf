/*
 * Client-side cosmetic effects built from primitive parts and line renderers: Mahito's domain with
 * hands rising around its rim, a short swirling gust, a serpent that follows a moving goal, and a
 * wardrobe-like cabinet. The domain, serpent and cabinet each keep a static registry so that
 * callers address a running effect by a number, and starting one for a number already in use
 * replaces the old one. Those three registries are emptied when a round starts or ends. Each
 * effect animates in Update from its own elapsed time. OnDestroy removes a registry entry only
 * while it still points to the dying instance, so an old effect finishing late cannot unregister
 * its replacement.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;

namespace JujutsuWand;

/// <summary>
/// Mahito's domain: a dark dome with a ring of solid human hands rising around its edge.
/// </summary>
internal class MahitoDomainFx : MonoBehaviour
{
    /// <summary>
    /// Keyed by cast id. Begin closes the previous effect for the id and then overwrites the entry,
    /// so the old dome can still fade out while the new one takes over the key.
    /// </summary>
    static readonly Dictionary<int, MahitoDomainFx> Active = new Dictionary<int, MahitoDomainFx>();
    /// <summary>
    /// Base is the floor point the hand rises to and Inward is the unit direction toward the
    /// centre. Phase offsets each hand's sway and finger curl so the hands do not move in step.
    /// Fingers holds four fingers at indexes 0 to 3 and the thumb at index 4.
    /// </summary>
    private class Hand { public Transform Root; public Transform[] Fingers; public Vector3 Base; public Vector3 Inward; public float Phase; }
    /// <summary>
    /// Static, so the round handlers are subscribed once for all domains rather than once per cast.
    /// </summary>
    private static bool hooked;
    int  castId;
    MahitoDomeFx dome;
    readonly List<Hand> hands = new List<Hand>();
    /// <summary>
    /// A closing value of -1 means Close has not been called. From that call on it counts the
    /// seconds since.
    /// </summary>
    float duration, radius, t, closing = -1f;
    /// <summary>
    /// The full scale of one hand, kept from Init so that Update can grow each hand from zero up to
    /// it.
    /// </summary>
    float size;

    public static void Begin(int castId, Vector3 center, float radius, float duration)
    {
        End(castId);
        // Round events destroy domains at once, with no fade.
        if (!hooked) { hooked = true; RoundEvents.Started += EndAll; RoundEvents.Ended += EndAll; }
        var fx = new GameObject("MOD_MahitoDomain").AddComponent<MahitoDomainFx>();
        Active[castId] = fx;
        fx.Init(castId, center, radius, duration);
    }

    public static void End(int castId)
    {
        // Close starts a fade instead of destroying the domain, so the registry entry stays until
        // OnDestroy runs.
        if (Active.TryGetValue(castId, out var fx) && fx != null) fx.Close();
    }

    static void EndAll()
    {
        // Iterates a copy so the loop does not depend on changes to Active while the effects are
        // destroyed.
        foreach (var fx in new List<MahitoDomainFx>(Active.Values))
            if (fx != null) Destroy(fx.gameObject);
        Active.Clear();
    }

    void Init(int castId, Vector3 center, float radius, float duration)
    {
        this.castId = castId;
        // Keeps radius within 3 to 40 and duration within 1 to 120 seconds, whatever the caller
        // sends.
        this.radius   = Mathf.Clamp(radius, 3f, 40f);
        this.duration = Mathf.Clamp(duration, 1f, 120f);
        transform.position = center;
        dome = MahitoDomeFx.Make(transform, center, this.radius, this.duration,
            new Color(0.08f, 0.07f, 0.12f, 0.5f), Fx.MahitoSoul,
            new Color(0.12f, 0.1f, 0.2f, 0.35f), new Color(0.7f, 0.75f, 0.95f, 0.8f));

        // Solid human hands: palm, four fingers and a thumb each.
        int count = Mathf.Clamp(Mathf.RoundToInt(this.radius * 0.7f), 6, 14);
        // Hand count and size both follow the radius. At radius 10 there are round(7)=7 hands of
        // size 2.8. At radius 3, round(2.1)=2 is raised to the minimum of 6 and size 0.84 is
        // raised to 1.5. At radius 40 the count is capped at 14 and the size at 7.
        float size = Mathf.Clamp(this.radius * 0.28f, 1.5f, 7f);
        var skin = Fx.MahitoMat(Fx.MahitoHand, 0.12f);
        var nail = Fx.MahitoMat(new Color(0.5f, 0.52f, 0.62f, 1f), 0.08f);
        var seam = Fx.MahitoMat(Fx.MahitoStitch, 0f);
        for (int i = 0; i < count; i++)
        {
            // The half step shifts the ring so that no hand sits on angle zero. With 8 hands, the
            // first stands at 22.5 degrees.
            float ang = (i + 0.5f) / count * Mathf.PI * 2f;
            var outward = new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang));
            // At 0.92 of the radius the hands stand just inside the dome's edge.
            var pos = center + outward * this.radius * 0.92f;
            // The point handed to Combat.FloorBelow is lifted two units above the ring, and its
            // result becomes the hand's Base.
            pos = Combat.FloorBelow(pos + Vector3.up * 2f, null, 6f);
            // A phase between 0 and 6 radians covers roughly one full sine cycle.
            var h = new Hand { Base = pos, Inward = -outward, Phase = Random.Range(0f, 6f) };
            h.Root = new GameObject("hand").transform;
            h.Root.SetParent(transform, false);
            h.Root.position = pos;
            h.Root.localScale = Vector3.one * size;
            // Wrist, back of the hand and a stitched seam.
            Fx.Part(h.Root, PrimitiveType.Cube, new Vector3(0f, 0.6f, 0f), new Vector3(0.32f, 0.65f, 0.28f), Vector3.zero, skin);
            Fx.Part(h.Root, PrimitiveType.Sphere, new Vector3(0f, 1.35f, 0f), new Vector3(0.62f, 0.62f, 0.24f), Vector3.zero, skin);
            Fx.Part(h.Root, PrimitiveType.Cube, new Vector3(0f, 0.95f, 0.13f), new Vector3(0.30f, 0.02f, 0.02f), new Vector3(0, 0, 20), seam);
            // Four fingers.
            h.Fingers = new Transform[5];
            for (int f = 0; f < 4; f++)
            {
                var finger = new GameObject("finger").transform;
                finger.SetParent(h.Root, false);
                // Fingers are spread across the palm at x = -0.22, -0.075, 0.07 and 0.215. The
                // outer two are shorter, at 0.42 against 0.52.
                finger.localPosition = new Vector3(-0.22f + f * 0.145f, 1.6f, 0f);
                float len = f == 0 || f == 3 ? 0.42f : 0.52f;
                // The cube is centred at half the finger's length, so the finger transform acts as
                // a knuckle pivot and rotating it curls the whole finger.
                Fx.Part(finger, PrimitiveType.Cube, new Vector3(0f, len * 0.5f, 0f), new Vector3(0.11f, len * 0.5f, 0.11f), Vector3.zero, skin);
                Fx.Part(finger, PrimitiveType.Sphere, new Vector3(0f, len * 0.92f, -0.04f), new Vector3(0.08f, 0.1f, 0.03f), Vector3.zero, nail);
                h.Fingers[f] = finger;
            }
            var thumb = new GameObject("thumb").transform;
            thumb.SetParent(h.Root, false);
            thumb.localPosition = new Vector3(0.3f, 1.2f, 0f);
            thumb.localRotation = Quaternion.Euler(0f, 0f, -50f);
            Fx.Part(thumb, PrimitiveType.Cube, new Vector3(0f, 0.2f, 0f), new Vector3(0.12f, 0.2f, 0.12f), Vector3.zero, skin);
            h.Fingers[4] = thumb;
            // Face the hand toward the centre.
            h.Root.rotation = Quaternion.LookRotation(h.Inward, Vector3.up);
            // Parts were built at full size, then the root is zeroed so that Update can grow the
            // hand out of the ground.
            h.Root.localScale = Vector3.zero;   // they rise into the dome on the open
            hands.Add(h);
        }
        this.size = size;
    }

    /// <summary>
    /// Repeated calls do not restart the fade once it is running.
    /// </summary>
    void Close() { if (closing < 0f) closing = 0f; if (dome != null) dome.Close(); }

    void Update()
    {
        float dt = Time.deltaTime;
        t += dt;
        if (closing >= 0f) closing += dt;
        // Ends 0.2 s after the duration runs out, or 0.7 s after Close. By then the 0.6 s closing
        // ramp has already brought the hands to zero.
        if (t >= duration + 0.2f || closing > 0.7f) { Destroy(gameObject); return; }
        float open  = Mathf.Clamp01(t / 0.8f);
        // Ease-out curve: a linear 0.5 becomes 0.75, so the hands rise fast and then settle.
        open = 1f - (1f - open) * (1f - open);
        // While closing, shut falls linearly from 1 to 0 over 0.6 s. Otherwise it stays at 1 until
        // the last 0.8 s of the duration. With duration 10 and t = 9.6 it is 0.4/0.8 = 0.5.
        float shut  = closing >= 0f ? 1f - Mathf.Clamp01(closing / 0.6f) : Mathf.Clamp01((duration - t) / 0.8f);
        float amt   = open * shut;
        foreach (var h in hands)
        {
            if (h.Root == null) continue;
            // The 0.001 floor keeps the scale from reaching exactly zero.
            h.Root.localScale = Vector3.one * size * Mathf.Max(0.001f, amt);
            // A hand starts two sizes below its base and climbs as amt rises. At size 2.8 it
            // starts 5.6 units down.
            h.Root.position = h.Base - Vector3.up * size * 2f * (1f - amt);
            // At full size the hand tilts 35 degrees with a 6 degree sway. The lean axis is
            // horizontal and perpendicular to Inward, so the tilt stays in the vertical plane
            // through the centre.
            float grow = 35f * amt + 6f * Mathf.Sin(t * 0.9f + h.Phase);
            var lean = Vector3.Cross(Vector3.up, h.Inward);
            h.Root.rotation = Quaternion.AngleAxis(grow, lean) * Quaternion.LookRotation(h.Inward, Vector3.up);
            // A slow reach: fingers curling and partially uncurling.
            float reach = 20f + 25f * (0.5f + 0.5f * Mathf.Sin(t * 1.4f + h.Phase));
            for (int f = 0; f < 4; f++)
                if (h.Fingers[f] != null)
                    h.Fingers[f].localRotation = Quaternion.Euler(reach, 0f, (f - 1.5f) * 6f);
        }
    }

    void OnDestroy()
    {
        // Leaves the entry alone if a newer domain already owns this cast id.
        if (Active.TryGetValue(castId, out var fx) && fx == this) Active.Remove(castId);
    }
}

/// <summary>
/// A short gust that spirals around a target, or around a fixed spot when there is none.
/// </summary>
internal class MalfoySpinFx : MonoBehaviour
{
    Transform target;
    Vector3 at;
    float t;
    LineRenderer swirl;

    public void Init(Vector3 at, uint targetId)
    {
        this.at = at;
        // A target id of zero, or one not found among spawned network objects, leaves target null,
        // and the swirl then centres on the fixed spot.
        if (targetId != 0u && NetworkClient.spawned.TryGetValue(targetId, out var ni) && ni != null) target = ni.transform;
        swirl = Fx.NewLine(transform, "swirl");
        swirl.sharedMaterial = Fx.SoftLine;
        swirl.positionCount = 40;
    }

    void Update()
    {
        t += Time.deltaTime;
        if (t > 0.9f) { Destroy(gameObject); return; }
        // Follows the target's bounds centre every frame. If the target object is destroyed
        // mid-effect, the swirl falls back to the fixed spot.
        var center = target != null ? Transmute.BoundsOf(target.gameObject).center : at;
        float fade = 1f - t / 0.9f;
        for (int i = 0; i < 40; i++)
        {
            float u = i / 39f;
            // Over its 40 points the line makes three turns (6π) and spins at 22 rad/s. The radius
            // widens from 0.35 to 0.85 while the height goes from -0.7 to +0.7, so the spiral
            // widens upward.
            float ang = u * Mathf.PI * 6f + t * 22f;
            float r = 0.35f + u * 0.5f;
            swirl.SetPosition(i, center + new Vector3(Mathf.Cos(ang) * r, (u - 0.5f) * 1.4f, Mathf.Sin(ang) * r));
        }
        // The width factor fades linearly from 0.7 to zero over the 0.9 s life.
        Fx.SetLine(swirl, Fx.MalfoyGust, 0.7f * fade, 0.06f);
    }
}

/// <summary>
/// Malfoy's Snake: a serpent that slithers after a moving goal and lunges when it bites.
/// Client-local and cosmetic.
/// </summary>
internal class MalfoySerpentFx : MonoBehaviour
{
    /// <summary>
    /// Keyed by id. Unlike the domain, End destroys the serpent at once and removes its key.
    /// </summary>
    static readonly Dictionary<int, MalfoySerpentFx> Active = new Dictionary<int, MalfoySerpentFx>();
    const int Segments = 14;
    /// <summary>
    /// Fourteen segments spaced 0.16 apart give a body about 2.24 units long along the trail.
    /// </summary>
    const float Spacing = 0.16f;
    int id;
    /// <summary>
    /// lungeAt starts at -10, so Time.time minus it is always at least 10 and no bite shows at the
    /// start.
    /// </summary>
    float until, t, lungeAt = -10f;
    Vector3 goal, headPos, lungeTo;
    readonly List<Vector3> trail = new List<Vector3>();
    readonly List<Transform> segs = new List<Transform>();
    readonly List<Material> owned = new List<Material>();
    Transform head;

    public static void Begin(int id, Vector3 at, float seconds, float yaw)
    {
        End(id);
        var f = new GameObject("MOD_MalfoySerpent").AddComponent<MalfoySerpentFx>();
        f.Init(id, at, seconds, yaw);
        Active[id] = f;
    }

    public static void MoveTo(int id, Vector3 at)
    {
        // Only the goal changes here. The head travels toward it in Update.
        if (Active.TryGetValue(id, out var f) && f != null) f.goal = at;
    }

    public static void Bite(int id, Vector3 at)
    {
        if (Active.TryGetValue(id, out var f) && f != null) { f.lungeAt = Time.time; f.lungeTo = at; }
    }

    public static void End(int id)
    {
        if (Active.TryGetValue(id, out var f) && f != null) Destroy(f.gameObject);
        Active.Remove(id);
    }

    void Init(int id, Vector3 at, float seconds, float yaw)
    {
        this.id = id;
        // The serpent lives one second past the requested time.
        until = Time.time + seconds + 1f;
        goal = headPos = at;
        var skin = Fx.Solid(Fx.MalfoySnake, 0.05f, false);
        var dark = Fx.Solid(Fx.MalfoySnakeBelly, 0f, false);
        var eye = Fx.Solid(Fx.MalfoyEye, 2.5f, false);
        // These per-serpent materials are destroyed with it in OnDestroy.
        owned.Add(skin); owned.Add(dark); owned.Add(eye);
        var back = Quaternion.Euler(0f, yaw, 0f) * Vector3.back;
        // Seeds 42 points behind the head along the yaw, 0.0544 apart, about 2.23 units in all.
        // That matches the body length, so the snake appears stretched out rather than bunched in
        // one spot.
        for (int i = 0; i < 42; i++) trail.Add(at + back * i * Spacing * 0.34f);
        // Body segments tapering toward the tail, every third one in the belly colour.
        for (int i = 0; i < Segments; i++)
        {
            // Segment radius tapers from 0.2 at the neck to 0.07 at the tail.
            float r = Mathf.Lerp(0.2f, 0.07f, i / 13f);
            var seg = Fx.Part(transform, PrimitiveType.Sphere, Vector3.zero, new Vector3(r, r * 0.8f, r * 1.3f), Vector3.zero,
                i % 3 == 1 ? dark : skin).transform;
            segs.Add(seg);
        }
        head = new GameObject("head").transform;
        head.SetParent(transform, false);
        Fx.Part(head, PrimitiveType.Sphere, new Vector3(0, 0, 0.05f), new Vector3(0.2f, 0.13f, 0.3f), Vector3.zero, skin);
        Fx.Part(head, PrimitiveType.Sphere, new Vector3(0.07f, 0.05f, 0.12f), Vector3.one * 0.045f, Vector3.zero, eye);
        Fx.Part(head, PrimitiveType.Sphere, new Vector3(-0.07f, 0.05f, 0.12f), Vector3.one * 0.045f, Vector3.zero, eye);
        Fx.GamePoof(at + Vector3.up * 0.3f, 0.6f);
        // Subscribed per instance and removed again in OnDestroy.
        RoundEvents.Started += Stop; RoundEvents.Ended += Stop;
    }

    /// <summary>
    /// Guards against a round event arriving after this object has already been destroyed.
    /// </summary>
    void Stop() { if (this != null) Destroy(gameObject); }

    void Update()
    {
        t += Time.deltaTime;
        if (Time.time > until) { Destroy(gameObject); return; }
        // Speed is eight times the remaining distance, but never below 3. A goal 2 units away is
        // chased at 16 units/s, and one 0.2 away at 3.
        headPos = Vector3.MoveTowards(headPos, goal, Mathf.Max(3f, (goal - headPos).magnitude * 8f) * Time.deltaTime);
        // Records a new point only once the head has moved more than 0.05 units, so a resting
        // snake does not fill the trail with duplicates.
        if ((trail[0] - headPos).sqrMagnitude > 0.0025f) trail.Insert(0, headPos);
        // At most one point is added per frame, so trimming one keeps the trail at 84 points or
        // fewer.
        if (trail.Count > Segments * 6) trail.RemoveAt(trail.Count - 1);
        // One pass along the trail, summing arc length. Each segment takes the point where the
        // next step would reach (i+1)*Spacing, with no interpolation between points.
        float acc = 0f; int ti = 0;
        for (int i = 0; i < Segments; i++)
        {
            float need = (i + 1) * Spacing;
            while (ti < trail.Count - 1 && acc + Vector3.Distance(trail[ti], trail[ti + 1]) < need)
            { acc += Vector3.Distance(trail[ti], trail[ti + 1]); ti++; }
            var p = trail[Mathf.Min(ti, trail.Count - 1)];
            // Faces each segment from its point toward the one nearer the head, flattened. A zero
            // vector falls back to world forward.
            var fwd = DomainHelpers.Flat(trail[Mathf.Max(0, ti - 1)] - p);
            if (fwd.sqrMagnitude < 1e-4f) fwd = Vector3.forward;
            var side = Vector3.Cross(Vector3.up, fwd).normalized;
            // A travelling side-to-side wave of amplitude 0.06, lagging 0.7 radians per segment
            // from head to tail.
            segs[i].position = p + Vector3.up * 0.08f + side * Mathf.Sin(t * 9f - i * 0.7f) * 0.06f;
            segs[i].rotation = Quaternion.LookRotation(fwd);
        }
        // The head's resting direction runs from the fourth trail point to the newest one.
        var toward = trail.Count > 3 ? DomainHelpers.Flat(trail[0] - trail[3]) : Vector3.forward;
        if (toward.sqrMagnitude < 1e-4f) toward = head.forward;
        // A bite: the head darts toward the target, snaps, and comes back.
        float lunge = Time.time - lungeAt;
        var pos = headPos + Vector3.up * 0.14f;
        // sin(lunge/0.3·π) peaks at 0.15 s, carrying the head 70% of the way to the bite point and
        // back to rest by 0.3 s.
        if (lunge < 0.3f) pos = Vector3.Lerp(pos, lungeTo, Mathf.Sin(lunge / 0.3f * Mathf.PI) * 0.7f);
        head.position = pos;
        // During a bite the head faces the bite point instead of its direction of travel.
        head.rotation = Quaternion.LookRotation(lunge < 0.3f ? (lungeTo - pos).normalized : toward);
    }

    void OnDestroy()
    {
        RoundEvents.Started -= Stop; RoundEvents.Ended -= Stop;
        if (Active.TryGetValue(id, out var f) && f == this) Active.Remove(id);
        foreach (var m in owned) if (m != null) Destroy(m);
    }
}

/// <summary>
/// Malfoy's cabinet: a dark wooden wardrobe placed at a spot, one per owner and slot.
/// It rattles and flares its glow when a spell fires close by. Everything here is cosmetic.
/// </summary>
internal class MalfoyCabinetFx : MonoBehaviour
{
    /// <summary>
    /// One cabinet per key built from owner and slot.
    /// </summary>
    static readonly Dictionary<long, MalfoyCabinetFx> Active = new Dictionary<long, MalfoyCabinetFx>();
    /// <summary>
    /// Created on the first Init and shared by every cabinet.
    /// </summary>
    static Material wood, woodDark, gilt, seam;
    static readonly List<Material> Shared = new List<Material>();
    static bool hooked;
    /// <summary>
    /// The slot contributes only its lowest bit, so slots 0 and 2 share a key. Owner 5 with slot 1
    /// gives (5 &lt;&lt; 1) | 1 = 11.
    /// </summary>
    static long Key(uint owner, int slot) => ((long)owner << 1) | (slot & 1);

    long key;
    uint owner;
    float t, rattleAt = -10f;
    Transform body;
    Light glow;

    public static void Place(uint owner, int slot, Vector3 at, float yaw)
    {
        long k = Key(owner, slot);
        // The old cabinet's OnDestroy runs after the entry is replaced, finds a different instance
        // and leaves it.
        if (Active.TryGetValue(k, out var old) && old != null) Destroy(old.gameObject);
        var f = new GameObject("MOD_MalfoyCabinet").AddComponent<MalfoyCabinetFx>();
        f.Init(k, owner, at, yaw);
        Active[k] = f;
        Fx.GamePoof(at + Vector3.up, 1f);
    }

    /// <summary>Rattles every cabinet within three metres of the given spot.</summary>
    public static void Rattle(Vector3 near)
    {
        foreach (var f in Active.Values)
            if (f != null && (f.transform.position - near).sqrMagnitude < 9f) f.rattleAt = Time.time;
    }

    public static void Clear(uint owner)
    {
        var gone = new List<long>();
        // Entries whose cabinets were destroyed elsewhere are purged here as well.
        foreach (var kv in Active) if (kv.Value == null || kv.Value.owner == owner) gone.Add(kv.Key);
        foreach (var k in gone)
        {
            if (Active.TryGetValue(k, out var f) && f != null) Destroy(f.gameObject);
            Active.Remove(k);
        }
    }

    static void ClearAll()
    {
        foreach (var f in Active.Values) if (f != null) Destroy(f.gameObject);
        Active.Clear();
    }

    void Init(long key, uint owner, Vector3 at, float yaw)
    {
        this.key = key;
        this.owner = owner;
        if (!hooked) { hooked = true; RoundEvents.Started += ClearAll; RoundEvents.Ended += ClearAll; }
        transform.SetPositionAndRotation(at, Quaternion.Euler(0f, yaw, 0f));
        if (wood == null)
        {
            wood = Fx.Solid(Fx.MalfoyWood, 0f, false);
            woodDark = Fx.Solid(Fx.MalfoyWoodDark, 0f, false);
            gilt = Fx.Solid(Fx.MalfoyGilt, 0.4f, false);
            seam = Fx.Solid(new Color(0.65f, 0.35f, 1f, 1f), 2f, false);
            Shared.Add(wood); Shared.Add(woodDark); Shared.Add(gilt); Shared.Add(seam);
        }
        body = new GameObject("body").transform;
        body.SetParent(transform, false);
        // A tall wardrobe body with a top and a plinth.
        Fx.Part(body, PrimitiveType.Cube, new Vector3(0f, 1.15f, 0f), new Vector3(1f, 2f, 0.62f), Vector3.zero, woodDark);
        Fx.Part(body, PrimitiveType.Cube, new Vector3(0f, 2.2f, 0f), new Vector3(1.12f, 0.12f, 0.7f), Vector3.zero, wood);
        Fx.Part(body, PrimitiveType.Cube, new Vector3(0f, 0.17f, 0f), new Vector3(1.08f, 0.1f, 0.68f), Vector3.zero, wood);
        // The two doors, each with two panels and a gilt knob, and a pair of feet on each side.
        for (int s = -1; s <= 1; s += 2)
        {
            // Run with s at -1 and then 1, so each door and foot is mirrored left and right.
            Fx.Part(body, PrimitiveType.Cube, new Vector3(0.25f * s, 1.15f, 0.315f), new Vector3(0.47f, 1.9f, 0.03f), Vector3.zero, wood);
            Fx.Part(body, PrimitiveType.Cube, new Vector3(0.25f * s, 1.55f, 0.335f), new Vector3(0.32f, 0.6f, 0.015f), Vector3.zero, woodDark);
            Fx.Part(body, PrimitiveType.Cube, new Vector3(0.25f * s, 0.75f, 0.335f), new Vector3(0.32f, 0.6f, 0.015f), Vector3.zero, woodDark);
            Fx.Part(body, PrimitiveType.Sphere, new Vector3(0.06f * s, 1.15f, 0.35f), Vector3.one * 0.06f, Vector3.zero, gilt);
            Fx.Part(body, PrimitiveType.Cube, new Vector3(0.45f * s, 0.06f, 0.25f), new Vector3(0.08f, 0.12f, 0.08f), Vector3.zero, wood);
            Fx.Part(body, PrimitiveType.Cube, new Vector3(0.45f * s, 0.06f, -0.25f), new Vector3(0.08f, 0.12f, 0.08f), Vector3.zero, wood);
        }
        Fx.Part(body, PrimitiveType.Cube, new Vector3(0f, 1.15f, 0.32f), new Vector3(0.012f, 1.85f, 0.02f), Vector3.zero, seam);
        // Strips the colliders that the primitive parts carry, so the cabinet has no physical
        // presence.
        foreach (var c in body.GetComponentsInChildren<Collider>(true)) Destroy(c);
        var glowObj = new GameObject("glow");
        glowObj.transform.SetParent(transform, false);
        glowObj.transform.localPosition = new Vector3(0f, 1.2f, 0.6f);
        // The glow sits 0.6 in front of the doors at mid height.
        glow = Fx.AddLight(glowObj, new Color(0.65f, 0.35f, 1f, 1f), 2.5f);
    }

    void Update()
    {
        t += Time.deltaTime;
        float rattle = Time.time - rattleAt;
        // A rattle shakes up to 3 degrees about x and 2 degrees about z, with amplitude falling
        // linearly to zero at 0.5 s.
        if (body != null)
            body.localRotation = rattle < 0.5f
                ? Quaternion.Euler(Mathf.Sin(rattle * 60f) * 3f * (1f - rattle / 0.5f), 0f, Mathf.Cos(rattle * 50f) * 2f * (1f - rattle / 0.5f))
                : Quaternion.identity;
        // The glow pulses 0.6 ± 0.25. A rattle adds a flare of 3 that falls to zero over 0.6 s, so
        // it peaks near 3.6 right after a spell.
        if (glow != null) glow.intensity = 0.6f + Mathf.Sin(t * 2f) * 0.25f + (rattle < 0.6f ? 3f * (1f - rattle / 0.6f) : 0f);
    }

    void OnDestroy()
    {
        // Leaves the key to any newer cabinet placed for the same owner and slot.
        if (Active.TryGetValue(key, out var f) && f == this) Active.Remove(key);
    }
}
