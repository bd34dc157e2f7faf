/*
 * Runs one bird effect for one caster. Init stores the flight settings, registers the instance in
 * a static per-pawn table, picks a start point behind and above the caster, and builds the bird
 * from primitive parts. LateUpdate then moves through three phases in order. First the bird swoops
 * along an eased curve to a point over the head. Then Grab starts the flight, and the bird follows
 * the caster, turning and banking with its smoothed velocity. Finally Release sends it climbing
 * away, shrinking until it destroys itself.
 */
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

// A bird that swoops in from behind the caster, grabs them and starts their
// flight, then flaps along above them, leaning into turns, until the flight
// runs out or the caster dies. It then flies off and shrinks away.
internal class BirdFx : MonoBehaviour
{
    /// <summary>
    /// Maps each pawn to the bird now carrying it. Init overwrites any earlier entry for the same
    /// pawn, and only the instance named in an entry removes it.
    /// </summary>
    static readonly Dictionary<Pawn, BirdFx> Active = new();

    const float Swoop = 0.6f;

    Pawn pawn;
    float duration, speed, climb;
    bool thirdPerson;
    EventReference sound;
    /// <summary>
    /// Seconds since Init, added up in LateUpdate. duration is read on this same clock, so it marks
    /// when the flight ends, not how long is left.
    /// </summary>
    float t;
    bool grabbed;
    /// <summary>
    /// Stays negative while the bird is active. At release it takes the value of t, so t -
    /// releasedAt is how long the fly-off has run.
    /// </summary>
    float releasedAt = -1f;
    readonly List<Material> mats = new();
    Transform bird, wingL, wingR, elbowL, elbowR, tail;
    Vector3 swoopFrom, lastPawnPos, smoothVel;
    float yaw, bank, pitch, flapPhase;
    ParticleSystem feathers;

    /// <summary>
    /// Returns null for a missing pawn, a destroyed component, or a bird already flying off.
    /// </summary>
    public static BirdFx For(Pawn pawn) =>
        pawn != null && Active.TryGetValue(pawn, out var f) && f != null && f.releasedAt < 0 ? f : null;

    public void Extend(float more)
    {
        // Moves the end to at least 'more' seconds from now and never shortens it. With t=2 and
        // duration=5, Extend(1) keeps 5 and Extend(4) gives 6.
        duration = Mathf.Max(duration, t + more);
        if (pawn != null && pawn.isLocalPlayer)
        {
            CrackFlight.Begin(pawn, more, speed, climb);
            if (thirdPerson) ThirdPersonHold.Hold(pawn, "fly", more);
        }
    }

    public void Init(Pawn pawn, float duration, float speed, float climb, bool thirdPerson, EventReference sound)
    {
        this.pawn = pawn;
        this.duration = duration;
        this.speed = speed;
        this.climb = climb;
        this.thirdPerson = thirdPerson;
        this.sound = sound;
        Active[pawn] = this;
        lastPawnPos = pawn.transform.position;
        // Takes the heading from aim when aim has length, otherwise from the body's forward, then
        // flattens it. A near-vertical heading flattens to almost nothing, so the next line falls
        // back to world forward.
        var fwd = DomainHelpers.Flat(pawn.AimDirection.sqrMagnitude > 0.01f
            ? pawn.AimDirection : pawn.transform.forward);
        if (fwd.sqrMagnitude < 0.0001f) fwd = Vector3.forward;
        fwd.Normalize();
        // Atan2(x, z) gives degrees clockwise from +Z: (0,0,1) gives 0 and (1,0,0) gives 90.
        yaw = Mathf.Atan2(fwd.x, fwd.z) * Mathf.Rad2Deg;
        var scale = Scale();
        // enter from above and behind, below whatever roof might hide it
        var up = Combat.HeadroomAbove(pawn.transform.position + Vector3.up * 1.8f * scale,
            pawn.transform, 6f);
        // Starts 7 scaled units behind the heading. The height is head height plus the
        // HeadroomAbove value minus 0.8, clamped to 0.3..4, so a value of 6 gives 4 and a value of
        // 0.5 gives 0.3.
        swoopFrom = pawn.transform.position - fwd * 7f * scale
            + Vector3.up * (1.8f * scale + Mathf.Clamp(up - 0.8f, 0.3f, 4f));
        Build();
        bird.position = swoopFrom;
        bird.rotation = Quaternion.Euler(20f, yaw, 0f);
        Fx.PlaySound(sound, swoopFrom);
    }

    // the pawn's own size factor, so a tiny caster meets a small bird and a giant a big one
    float Scale()
    {
        if (pawn == null) return 1f;
        // Uses only the Y scale. A value of 0.1 becomes 0.2 and a value of 5 becomes 3.
        return Mathf.Clamp(pawn.transform.localScale.y, 0.2f, 3f);
    }

    /// <summary>
    /// Each material is kept in mats so that OnDestroy can destroy it.
    /// </summary>
    Material Mat(Color c, float glow)
    {
        var m = Fx.Solid(c, glow, false);
        mats.Add(m);
        return m;
    }

    /// <summary>
    /// Parts are laid out in the bird's local space with the beak toward +Z, so a rotation by yaw
    /// points the head along the heading. LateUpdate rescales the bird every frame, and all these
    /// offsets scale with it.
    /// </summary>
    void Build()
    {
        var brown = Mat(new Color(0.45f, 0.29f, 0.16f), 0.08f);
        var dark = Mat(new Color(0.27f, 0.17f, 0.09f), 0.05f);
        var pale = Mat(new Color(0.9f, 0.82f, 0.64f), 0.08f);
        var feather = Mat(new Color(0.96f, 0.96f, 0.93f), 0.12f);
        var beak = Mat(new Color(1f, 0.78f, 0.18f), 0.15f);
        var eye = Mat(new Color(0.03f, 0.03f, 0.03f), 0f);

        bird = new GameObject("bird").transform;
        bird.SetParent(transform, false);
        var body = bird;
        Fx.Part(body, PrimitiveType.Sphere, Vector3.zero, new Vector3(0.75f, 0.62f, 1.35f), default, brown);
        Fx.Part(body, PrimitiveType.Sphere, new Vector3(0, -0.12f, 0.10f), new Vector3(0.6f, 0.48f, 1f), default, pale);
        Fx.Part(body, PrimitiveType.Sphere, new Vector3(0, 0.24f, 0.78f), new Vector3(0.47f, 0.45f, 0.55f), default, feather);
        Fx.Part(body, PrimitiveType.Cube, new Vector3(0, 0.18f, 1.10f), new Vector3(0.14f, 0.12f, 0.30f), new Vector3(14, 0, 0), beak);
        Fx.Part(body, PrimitiveType.Cube, new Vector3(0, 0.10f, 1.24f), new Vector3(0.10f, 0.13f, 0.10f), new Vector3(48, 0, 0), beak);
        Fx.Part(body, PrimitiveType.Sphere, new Vector3(0.16f, 0.32f, 0.96f), Vector3.one * 0.075f, default, eye);
        Fx.Part(body, PrimitiveType.Sphere, new Vector3(-0.16f, 0.32f, 0.96f), Vector3.one * 0.075f, default, eye);
        Fx.Part(body, PrimitiveType.Cube, new Vector3(0, 0.38f, 0.86f), new Vector3(0.42f, 0.05f, 0.14f), new Vector3(-12, 0, 0), feather);

        tail = new GameObject("tail").transform;
        tail.SetParent(body, false);
        tail.localPosition = new Vector3(0, 0.04f, -0.62f);
        // Fans five tail feathers from -26 to 26 degrees in 13-degree steps, with the middle one
        // dark. Each feather is also moved along its own angle so that all their bases meet at the
        // tail pivot.
        for (int i = -2; i <= 2; i++)
        {
            var f = Fx.Part(tail, PrimitiveType.Cube, Vector3.zero, new Vector3(0.17f, 0.03f, 0.62f),
                new Vector3(0, i * 13f, 0), i == 0 ? dark : brown);
            f.transform.localPosition = Quaternion.Euler(0, i * 13f, 0) * new Vector3(0, 0, -0.30f);
        }

        wingL = Wing(body, -1f, brown, dark, out elbowL);
        wingR = Wing(body, 1f, brown, dark, out elbowR);

        for (int side = -1; side <= 1; side += 2)
        {
            var knee = new Vector3(0.17f * side, -0.30f, 0.05f);
            var claw = new Vector3(0.21f * side, -1.00f, 0.02f);
            Fx.Bone(body, knee, claw, 0.08f, beak);
            for (int toe = -1; toe <= 1; toe++)
                Fx.Part(body, PrimitiveType.Cube, claw + new Vector3(toe * 0.05f, -0.06f, 0.06f),
                    new Vector3(0.03f, 0.03f, 0.14f), new Vector3(55, toe * 20f, 0), eye);
            Fx.Part(body, PrimitiveType.Cube, claw + new Vector3(0, -0.06f, -0.07f),
                new Vector3(0.03f, 0.03f, 0.12f), new Vector3(-55, 0, 0), eye);
        }

        // A single particle system on the root feeds both the grab burst and the drifting
        // feathers.
        feathers = Fx.NewParticles(transform, "feathers", 120, 0.08f);
    }

    static Transform Wing(Transform body, float side, Material brown, Material dark, out Transform elbow)
    {
        // The side sign mirrors every x offset and yaw angle, so one routine builds either wing.
        // The shoulder pivot is returned, and the elbow is a separate pivot.
        var s = new GameObject(side < 0 ? "wingL" : "wingR").transform;
        s.SetParent(body, false);
        s.localPosition = new Vector3(0.3f * side, 0.14f, 0.18f);
        Fx.Part(s, PrimitiveType.Cube, new Vector3(0.52f * side, 0, -0.06f), new Vector3(1.05f, 0.06f, 0.66f), default, brown);
        elbow = new GameObject("elbow").transform;
        elbow.SetParent(s, false);
        elbow.localPosition = new Vector3(1.02f * side, 0, -0.04f);
        Fx.Part(elbow, PrimitiveType.Cube, new Vector3(0.38f * side, 0, -0.08f), new Vector3(0.78f, 0.05f, 0.52f), default, brown);
        for (int i = 0; i < 5; i++)
        {
            // For i=0..4, a runs from -11 to 33 degrees, fanning the primaries backward as each
            // steps 0.10 further back.
            float a = (i - 1) * 11f;
            var primary = Fx.Part(elbow, PrimitiveType.Cube, Vector3.zero,
                new Vector3(0.6f, 0.025f, 0.13f), new Vector3(0, -a * side, 0), dark);
            primary.transform.localPosition = new Vector3(0.78f * side, 0, -0.06f - i * 0.10f)
                + Quaternion.Euler(0, -a * side, 0) * (new Vector3(0.28f * side, 0, 0));
        }
        return s;
    }

    /// <summary>
    /// The bird aims at this point during the swoop and follows it after the grab.
    /// </summary>
    Vector3 Grip() => pawn.transform.position + Vector3.up * (2.45f * Scale());

    void LateUpdate()
    {
        var dt = Time.deltaTime;
        t += dt;
        // Release runs once, because releasedAt is then set. Duration is checked only after the
        // grab, so a short duration cannot cut the swoop off.
        if (pawn == null) { if (releasedAt < 0) Release(); }
        else if (releasedAt < 0 && (pawn.IsDead || (grabbed && t >= duration))) Release();

        float sc = Scale();
        bird.localScale = Vector3.one * sc;
        // Once the pawn is gone, pos stays at lastPawnPos, so the smoothed velocity decays to
        // zero.
        var pos = pawn != null ? pawn.transform.position : lastPawnPos;
        // The floor on dt keeps a zero-length frame from dividing by zero.
        var vel = (pos - lastPawnPos) / Mathf.Max(dt, 0.0001f);
        lastPawnPos = pos;
        // The factor 1-e^(-6dt) makes the smoothing independent of frame rate; about 63% of a
        // sudden change comes through in 1/6 second.
        smoothVel = Vector3.Lerp(smoothVel, vel, 1f - Mathf.Exp(-dt * 6f));
        var hv = DomainHelpers.Flat(smoothVel);

        float flapSpeed, sweep;
        if (releasedAt >= 0)
        {
            var since = t - releasedAt;
            var away = Quaternion.Euler(0, yaw, 0) * Vector3.forward;
            bird.position += (away * 9f + Vector3.up * 4f) * sc * dt;
            bird.rotation = Quaternion.Euler(-20f, yaw, 0);
            // Scale shrinks linearly to nothing over 1.6 seconds, with a floor of 0.01; at 0.8
            // seconds it is half.
            bird.localScale = Vector3.one * sc * Mathf.Max(0.01f, 1f - since / 1.6f);
            flapSpeed = 6f; sweep = 50f;
            // Returns right after Destroy so the wing code below does not run on this frame.
            if (since > 1.6f) { Destroy(gameObject); return; }
        }
        else if (!grabbed)
        {
            // Smoothstep ease feeds nested lerps, forming a quadratic Bezier through an apex 1
            // unit below the midpoint so the path dips. At ease=0.5 the position is 0.25 start,
            // 0.5 apex and 0.25 target.
            var a = Mathf.Clamp01(t / Swoop);
            var ease = a * a * (3 - 2 * a);
            // The target follows the live grip point, so the bird still meets a caster who moves.
            var target = pawn != null ? Grip() : swoopFrom;
            var apex = Vector3.Lerp(swoopFrom, target, 0.5f) + Vector3.down * 1f * sc;
            var q0 = Vector3.Lerp(swoopFrom, apex, ease);
            var q1 = Vector3.Lerp(apex, target, ease);
            bird.position = Vector3.Lerp(q0, q1, ease);
            bird.rotation = Quaternion.Euler(Mathf.Lerp(25f, -10f, a), yaw, 0);
            flapSpeed = 2f; sweep = 12f;
            // Grab sets grabbed, so this branch does not run again.
            if (a >= 1f && pawn != null) Grab();
        }
        else
        {
            // face the way the caster moves, or where they aim when standing still
            var facing = yaw;
            // A squared length above 1 means moving faster than 1 unit per second.
            if (hv.sqrMagnitude > 1f) facing = Mathf.Atan2(hv.x, hv.z) * Mathf.Rad2Deg;
            else if (pawn.AimDirection.sqrMagnitude > 0.01f)
            {
                var af = DomainHelpers.Flat(pawn.AimDirection);
                if (af.sqrMagnitude > 0.0001f) facing = Mathf.Atan2(af.x, af.z) * Mathf.Rad2Deg;
            }
            var turned = Mathf.MoveTowardsAngle(yaw, facing, 220f * dt);
            // the yaw rate leans the bird into a turn
            var turnRate = Mathf.DeltaAngle(yaw, turned) / Mathf.Max(dt, 0.0001f);
            yaw = turned;
            bank = Mathf.Lerp(bank, Mathf.Clamp(-turnRate * 0.25f, -35f, 35f), 1f - Mathf.Exp(-dt * 4f));
            // Positive pitch tips the nose down at 1.4 degrees per unit of horizontal speed, up to
            // 22; rising lifts it. With horizontal speed 10 and rise 5 the target is 14 - 10 = 4.
            pitch = Mathf.Lerp(pitch, Mathf.Clamp(hv.magnitude * 1.4f, 0f, 22f) - Mathf.Clamp(smoothVel.y * 2f, -15f, 15f),
                1f - Mathf.Exp(-dt * 4f));
            // Rate 25 keeps the bird tightly on the grip point.
            bird.position = Vector3.Lerp(bird.position, Grip(), 1f - Mathf.Exp(-dt * 25f));
            bird.rotation = Quaternion.Euler(pitch, yaw, bank);
            bool climbing = smoothVel.y > 1f, fast = smoothVel.magnitude > 2f;
            flapSpeed = climbing ? 7.5f : fast ? 5 : 3.6f;
            sweep = climbing ? 55 : fast ? 40 : 30;
            // A chance of dt*1.5 per frame averages about 1.5 feathers per second at any frame
            // rate.
            if (Random.value < dt * 1.5f)
                Fx.Emit(feathers, bird.position + Random.insideUnitSphere * 0.5f * sc,
                    Random.insideUnitSphere * 0.6f + Vector3.down * 0.3f,
                    Random.Range(0.06f, 0.12f) * sc, Random.Range(1.5f, 2.5f), new Color(0.5f, 0.35f, 0.2f, .9f));
        }

        // flapSpeed is in beats per second. The elbows trail the shoulders by 0.8 radians at 60%
        // of the sweep, and the signs mirror the two wings.
        flapPhase += dt * flapSpeed * Mathf.PI * 2;
        float flap = Mathf.Sin(flapPhase), lag = Mathf.Sin(flapPhase - 0.8f);
        if (wingL != null) wingL.localRotation = Quaternion.Euler(0, 0, -flap * sweep);
        if (wingR != null) wingR.localRotation = Quaternion.Euler(0, 0, flap * sweep);
        if (elbowL != null) elbowL.localRotation = Quaternion.Euler(0, 0, -lag * sweep * 0.6f);
        if (elbowR != null) elbowR.localRotation = Quaternion.Euler(0, 0, lag * sweep * 0.6f);
        // The tail counter-tilts by 40% of the pitch.
        if (tail != null) tail.localRotation = Quaternion.Euler(-pitch * 0.4f, 0, 0);
    }

    void Grab()
    {
        grabbed = true;
        // The flight is given at least 1 second.
        var remaining = Mathf.Max(1f, duration - t);
        if (pawn.isLocalPlayer)
        {
            CrackFlight.Begin(pawn, remaining, speed, climb);
            if (thirdPerson) ThirdPersonHold.Hold(pawn, "fly", remaining);
        }
        // A burst of 18 feathers, on average half brown and half white.
        for (int i = 0; i < 18; i++)
            Fx.Emit(feathers, bird.position + Random.insideUnitSphere * 0.6f, Random.insideUnitSphere * 2f,
                Random.Range(0.06f, 0.14f), Random.Range(1.2f, 2.2f),
                Random.value < 0.5f ? new Color(0.5f, 0.35f, 0.2f, .9f) : new Color(0.95f, 0.95f, .9f, .9f));
        Fx.PlaySound(sound, bird.position);
    }

    void Release()
    {
        // Release does not destroy anything: LateUpdate plays the fly-off and calls Destroy after
        // 1.6 seconds.
        releasedAt = t;
        if (pawn != null && pawn.isLocalPlayer) ThirdPersonHold.Release(pawn, "fly");
        // The entry is removed only if it still names this instance, so a newer bird on the same
        // pawn keeps its place.
        if (pawn != null && Active.TryGetValue(pawn, out var cur) && cur == this) Active.Remove(pawn);
    }

    void OnDestroy()
    {
        if (pawn != null && Active.TryGetValue(pawn, out var cur) && cur == this) Active.Remove(pawn);
        // Frees the camera hold only if Release has not already done so.
        if (pawn != null && pawn.isLocalPlayer && releasedAt < 0) ThirdPersonHold.Release(pawn, "fly");
        foreach (var m in mats) if (m != null) Destroy(m);
    }
}
