/*
 * Moves a caster's body through committed moves and draws short-lived effects built from drill and
 * dog figures. KibaDrillMove is attached to a pawn by a Begin call. It locks input, makes the body
 * invulnerable for a window, and sets the rigidbody's velocity each physics step until the move
 * ends, then removes itself and gives the lock back. Each effect component builds its parts,
 * collects their materials in its own list, and advances its own timer every frame. When done it
 * destroys its game object, and OnDestroy frees those materials and any looping sound. Static
 * registries let a new feral form remove a running dog near the caster and replace an older form
 * on the same network id.
 */
using System;
using System.Collections.Generic;
using FMOD;
using FMOD.Studio;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand;

// KibaDrillMove drives the caster's body for a committed move: Line carries it to a point at a
// fixed pace, holds it there and knocks it back off the line; Steer runs it along the aim for
// the length of a drill.  Input is locked for the duration and the body is kept briefly
// invulnerable.  While flying, gravity is cancelled with an opposing acceleration and the
// controller's _goalVel is aimed along the path too.
[DefaultExecutionOrder(-1000)]
internal class KibaDrillMove : MonoBehaviour
{
    /// <summary>
    /// Chooses which step FixedUpdate runs; the Begin call sets it after Attach.
    /// </summary>
    private enum Mode { Line, Steer }
    /// <summary>
    /// Radians per second the Steer heading may turn toward the aim; with a 0.02 s step that is
    /// 0.048 radians per step.
    /// </summary>
    private const float TurnRate = 2.4f;

    private Pawn pawn;
    private Rigidbody body;
    private ControllerMovementComponent movement;
    private Mode mode;
    /// <summary>
    /// Seconds since the latest Begin call; Attach resets it, so calling Begin again restarts the
    /// move on the same component.
    /// </summary>
    private float t;
    /// <summary>
    /// Seconds the body has been kinematic in a row; it goes back to zero on any non-kinematic
    /// step.
    /// </summary>
    private float stuckFor;
    /// <summary>
    /// True while this component holds one count of InputLock, so Attach adds at most one count and
    /// OnDestroy takes back exactly that one.
    /// </summary>
    private bool locked;

    private Vector3 to;
    private Vector3 lineDir;
    private float lineSpeed;
    private float travel;
    private float hold;
    /// <summary>
    /// Time the Line flight ended; negative means still flying.
    /// </summary>
    private float arrivedAt = -1f;
    /// <summary>
    /// Progress sample taken every 0.15 s; LineStep compares against it to notice a body that has
    /// been stopped.
    /// </summary>
    private float checkAt;
    private Vector3 checkPos;

    private float delay;
    private float drill;
    private float speed;
    private Vector3 heading;

    /// <summary>
    /// Does nothing when Attach fails. Pace is distance over travel, capped at 45: 9 m in 0.3 s
    /// gives 30 m/s, while 18 m in 0.3 s would be 60 and is capped to 45, taking 0.4 s, still
    /// inside the travel + 0.35 s limit.
    /// </summary>
    public static void BeginLine(Pawn pawn, Vector3 to, float travel, float hold)
    {
        KibaDrillMove m = Attach(pawn);
        if (m == null) return;
        m.mode = Mode.Line;
        m.to = to;
        m.travel = Mathf.Max(0.05f, travel);
        m.hold = Mathf.Max(0f, hold);
        Vector3 from = m.body.position;
        Vector3 ahead = to - from;
        // A near-zero path falls back to the flat facing, so the knock-back at the end still has a
        // direction.
        m.lineDir = ahead.sqrMagnitude > 0.0001f ? ahead.normalized : KibaTiming.FlatDir(pawn.transform.forward, Vector3.forward);
        m.lineSpeed = Mathf.Min(45f, ahead.magnitude / m.travel);
        // Starting within 0.15 m counts as arrived at t = 0, so the hold begins on the first step.
        m.arrivedAt = ahead.magnitude < 0.15f ? 0f : -1f;
        m.checkAt = 0.15f;
        m.checkPos = from;
        m.Protect(m.travel + m.hold + 0.8f);
    }

    /// <summary>
    /// Clamps the inputs so there is at least 0.1 s of drilling and never a negative pace;
    /// protection covers the wait, the drill and one more second.
    /// </summary>
    public static void BeginSteer(Pawn pawn, float delay, float drill, float speed)
    {
        KibaDrillMove m = Attach(pawn);
        if (m == null) return;
        m.mode = Mode.Steer;
        m.delay = Mathf.Max(0f, delay);
        m.drill = Mathf.Max(0.1f, drill);
        m.speed = Mathf.Max(0f, speed);
        m.heading = KibaTiming.FlatDir(pawn.AimDirection, pawn.transform.forward);
        m.Protect(m.delay + m.drill + 1f);
    }

    public static void Stop(Pawn pawn)
    {
        KibaDrillMove m = pawn != null ? pawn.GetComponent<KibaDrillMove>() : null;
        if (m != null) Destroy(m);
    }

    /// <summary>
    /// Returns null without a state machine or rigidbody, so the Begin call does nothing. It reuses
    /// a component already on the pawn and resets only the shared timers; the Begin call sets the
    /// mode fields.
    /// </summary>
    private static KibaDrillMove Attach(Pawn pawn)
    {
        if (pawn == null || pawn.ControllerStateMachine == null) return null;
        Rigidbody rb = pawn.ControllerStateMachine.Rigidbody;
        if (rb == null) return null;
        KibaDrillMove m = pawn.GetComponent<KibaDrillMove>() ?? pawn.gameObject.AddComponent<KibaDrillMove>();
        m.pawn = pawn;
        m.body = rb;
        m.t = 0f;
        m.stuckFor = 0f;
        // If reaching the movement component throws, the move still runs on the rigidbody alone,
        // with no input lock and no goal velocity.
        try
        {
            m.movement = pawn.ControllerStateMachine.MoveJumpState != null
                ? pawn.ControllerStateMachine.MoveJumpState.MovementComponent : null;
            if (!m.locked && m.movement != null)
            {
                m.movement.InputLock++;
                m.locked = true;
            }
        }
        catch (Exception) { m.movement = null; }
        return m;
    }

    /// <summary>
    /// Only pushes the invulnerability end time later; an existing longer window is kept.
    /// </summary>
    private void Protect(float seconds)
    {
        try
        {
            PawnHurtbox h = pawn.Hurtbox;
            if (h != null) h.InvulnerableTime = Mathf.Max(h.InvulnerableTime, Time.time + seconds);
        }
        catch (Exception) { }
    }

    private void FixedUpdate()
    {
        // A dead or missing pawn ends the move, and OnDestroy then releases the input lock.
        if (pawn == null || body == null || pawn.IsDead) { Destroy(this); return; }
        float dt = Time.fixedDeltaTime;
        t += dt;
        if (body.isKinematic)
        {
            // Something else got hold of the body.  A short while is plenty to notice; after
            // that this is taking input away for nothing.
            stuckFor += dt;
            if (stuckFor > 0.25f) Destroy(this);
            return;
        }
        stuckFor = 0f;
        if (mode == Mode.Line) LineStep(dt);
        else SteerStep(dt);
    }

    private void LineStep(float dt)
    {
        if (arrivedAt < 0f)
        {
            Vector3 from = body.position;
            Vector3 toGo = to - from;
            // Arriving is reaching the point, being past it, or having been stopped (a wall or a
            // floor that will not let the line pass straight through).  The distance test must
            // leave room for a step this frame and the next; the travel cap makes the line always
            // end, whatever the physics is doing with it.  A body that covers less than the pace
            // says it met something straight away, not after the whole Travel has run out.
            bool arrived = toGo.magnitude <= lineSpeed * dt + 0.05f
                || Vector3.Dot(toGo, lineDir) <= 0f
                || t >= travel + 0.35f;
            // Stall check: at 30 m/s the body should cover 4.5 m per 0.15 s sample; moving less
            // than 1.2 m (speed × 0.04) counts as stopped by something.
            if (!arrived && t >= checkAt)
            {
                if ((from - checkPos).magnitude < lineSpeed * 0.04f) arrived = true;
                checkAt = t + 0.15f;
                checkPos = from;
            }
            if (!arrived)
            {
                Fly(toGo.normalized * lineSpeed);
                return;
            }
            // From here the hold runs for hold seconds measured from this time, then comes the
            // knock-back.
            arrivedAt = t;
        }
        if (t < arrivedAt + hold)
        {
            // Parked in place for the hold.
            Fly(Vector3.zero);
            return;
        }
        // Pushes the body 2 m/s back along the line and 3 m/s up, then removal releases input.
        body.linearVelocity = -lineDir * 2f + Vector3.up * 3f;
        Destroy(this);
    }

    /// <summary>
    /// Waits for delay, drills until delay + drill, then leaves with 15% of the pace.
    /// </summary>
    private void SteerStep(float dt)
    {
        if (t < delay)
        {
            // Committed and not yet drilling: the knight stays where he is.
            Run(Vector3.zero);
            return;
        }
        if (t >= delay + drill)
        {
            // Spent: leave with a little of the pace that was built up and give the body back.
            Run(heading * speed * 0.15f);
            Destroy(this);
            return;
        }
        // Aim is flattened; when it is near vertical the flat part is almost zero and the heading
        // is kept as it was.
        Vector3 want = pawn.AimDirection;
        want.y = 0f;
        if (want.sqrMagnitude > 0.0001f)
            heading = Vector3.RotateTowards(heading, want.normalized, TurnRate * dt, 0f);
        Run(heading * speed);
    }

    /// <summary>
    /// Sets the whole velocity, vertical included, and forces the grounding off so the controller
    /// does not pull the body to the floor. Adding minus gravity as an acceleration each step
    /// cancels gravity, so a zero velocity really parks the body in the air.
    /// </summary>
    private void Fly(Vector3 v)
    {
        body.linearVelocity = v;
        try
        {
            if (movement != null)
            {
                // The controller gets only the horizontal part as its goal, so its own movement
                // does not fight the flight.
                movement._goalVel = new Vector3(v.x, 0f, v.z);
                if (movement._groundingComponent != null) movement._groundingComponent.ForceUngrounded();
            }
        }
        catch (Exception) { movement = null; }
        if (body.useGravity) body.AddForce(-Physics.gravity, ForceMode.Acceleration);
    }

    /// <summary>
    /// Keeps the body's own vertical velocity, so gravity and the ground still act while steering.
    /// </summary>
    private void Run(Vector3 v)
    {
        body.linearVelocity = new Vector3(v.x, body.linearVelocity.y, v.z);
        try { if (movement != null) movement._goalVel = new Vector3(v.x, 0f, v.z); }
        catch (Exception) { movement = null; }
    }

    private void OnDestroy()
    {
        if (!locked) return;
        locked = false;
        // Clamped at zero so the count never goes negative if something else has already lowered
        // it.
        try { if (movement != null) movement.InputLock = Mathf.Max(0, movement.InputLock - 1); }
        catch (Exception) { }
    }
}

internal static class KibaFxUtil
{
    /// <summary>
    /// Smoothstep easing of k clamped to 0..1, for example k = 0.25 gives 0.0625 × 2.5 = 0.156, and
    /// k = 0.5 gives 0.5.
    /// </summary>
    public static float Smooth(float k)
    {
        k = Mathf.Clamp01(k);
        return k * k * (3f - 2f * k);
    }

    /// <summary>
    /// Returns a default instance when the reference is null, the audio service is missing or the
    /// call throws; Stop treats that as nothing to stop.
    /// </summary>
    public static FMOD.Studio.EventInstance Loop(EventReference ev, Vector3 at, Transform follow, float volume = 1f)
    {
        try
        {
            AudioManager am;
            if (!ev.IsNull && Service.Get(out am)) return am.PlayLoopingEvent(ev, at, volume, true, follow, true);
        }
        catch (Exception e) { Plugin.Log.LogWarning("Kiba Wand: sound failed: " + e.Message); }
        return default;
    }

    /// <summary>
    /// Fades the sound out and releases it, then clears the handle so a second call does nothing.
    /// </summary>
    public static void Stop(ref FMOD.Studio.EventInstance loop)
    {
        try
        {
            if (loop.isValid()) { loop.stop(STOP_MODE.ALLOWFADEOUT); loop.release(); }
        }
        catch (Exception) { }
        loop = default;
    }

    /// <summary>
    /// Destroys every material in the list and empties it; null entries are skipped.
    /// </summary>
    public static void DestroyAll(List<Material> mats)
    {
        foreach (Material m in mats) if (m != null) UnityEngine.Object.Destroy(m);
        mats.Clear();
    }

    /// <summary>
    /// Looks the id up among the objects spawned on this client; returns null when it is absent.
    /// </summary>
    public static Transform Find(uint id)
    {
        NetworkIdentity ni;
        if (NetworkClient.spawned.TryGetValue(id, out ni) && ni != null) return ni.transform;
        return null;
    }
}

// The Keen Fang: a drill head grinds out from the caster toward the end point while the dog
// pops out beside the line and turns into a drill of its own, throwing dust; at the end both
// burst and the dog shakes itself and vanishes.
internal class KibaFangFx : MonoBehaviour
{
    /// <summary>
    /// Every material made for this effect, freed in OnDestroy.
    /// </summary>
    private readonly List<Material> mats = new List<Material>();
    private Pawn caster;
    private Vector3 start, end, dir, pointing;
    private float travel, grind, side, scale;
    /// <summary>
    /// Seconds the dog runs as a dog before it turns into its drill.
    /// </summary>
    private const float Pop = 0.18f;
    private float t;
    private KibaDrill mine;
    private KibaDrill dogDrill;
    private KibaHound hound;
    private ParticleSystem dust;
    private FMOD.Studio.EventInstance loop;
    private bool burst;
    private float burstAt;
    private bool houndGone;

    /// <summary>
    /// The caster must be non-null here, since its transform is read at once. Size follows the
    /// caster's height scale clamped to 0.3–3, and both drills start hidden.
    /// </summary>
    public void Init(Pawn caster, Vector3 start, Vector3 end, float travel, float grind, float side)
    {
        this.caster = caster;
        this.start = start; this.end = end;
        this.travel = Mathf.Max(0.05f, travel);
        this.grind = grind;
        this.side = side;
        scale = Mathf.Clamp(caster.transform.lossyScale.y, 0.3f, 3f);
        dir = KibaTiming.FlatDir(end - start, caster.transform.forward);
        pointing = dir;
        mine = KibaDrill.Build(transform, 1.7f * scale, 0.5f * scale, new Color(0.62f, 0.56f, 0.5f), new Color(0.32f, 0.29f, 0.27f), 1900f, mats);
        dogDrill = KibaDrill.Build(transform, 1.25f * scale, 0.38f * scale, Fx.KibaCoat, Fx.KibaSaddle, -2100f, mats);
        mine.Active = false;
        dogDrill.Active = false;
        hound = KibaHound.Build(transform, scale, mats);
        Vector3 first = KibaTiming.DogAt(start, end, side, 0f, travel, scale);
        hound.Root.position = first;
        hound.Root.rotation = Quaternion.LookRotation(dir);
        dust = Fx.NewParticles(transform, "dust", 400, 0.25f);
        Fx.KibaPoof(first + Vector3.up * 0.5f * scale);
        loop = KibaFxUtil.Loop(KibaSounds.DrillLoop, caster.transform.position, caster.transform, 0.8f);
    }

    /// <summary>
    /// Runs the travel phase and then the grind phase for grind seconds; after Burst, every frame
    /// goes to After instead.
    /// </summary>
    private void Update()
    {
        float dt = Time.deltaTime;
        t += dt;
        if (burst)
        {
            After(dt);
            return;
        }
        if (caster == null || t >= travel + grind)
        {
            Burst();
            return;
        }
        // The caster's drill shows only from 0.09 s on.
        bool going = t >= 0.09f;
        Vector3 from = caster.transform.position + Vector3.up * 0.85f * scale;
        // The local player in first person sees the drill start 0.35 m lower.
        if (caster.isLocalPlayer && Bones.InFirstPerson(caster)) from += Vector3.down * 0.35f * scale;
        Vector3 to = end + Vector3.up * 0.85f * scale;
        Vector3 ahead = to - from;
        // Pointing turns only during travel and while the end is more than 0.3 m away (0.09 is 0.3
        // squared). It eases by dt × 12 per frame, about 0.2 at 60 frames per second.
        if (t < travel && ahead.sqrMagnitude > 0.09f)
            pointing = Vector3.Slerp(pointing, ahead.normalized, Mathf.Clamp01(dt * 12f));
        mine.Active = going;
        if (going)
        {
            mine.Root.position = from;
            mine.Root.rotation = Quaternion.LookRotation(pointing, Vector3.up);
            // The second argument ramps from 0 to 1 over 0.15 s after the drill appears; for
            // example t = 0.165 gives 0.5.
            mine.Update(dt, Mathf.Clamp01(( t - 0.09f ) / 0.15f));
        }
        Vector3 p = KibaTiming.DogAt(start, end, side, t, travel, scale);
        if (t < Pop)
        {
            hound.Root.position = p;
            hound.Animate(dt, 0.4f);
        }
        else
        {
            hound.Active = false;
            dogDrill.Active = true;
            dogDrill.Root.position = p + Vector3.up * 0.45f * scale;
            dogDrill.Root.rotation = Quaternion.LookRotation(pointing, Vector3.up);
            dogDrill.Update(dt, Mathf.Clamp01(( t - Pop ) / 0.15f));
        }
        // Chance of dt × 40 per frame gives roughly 40 puffs a second; at low frame rates it
        // saturates at one per frame.
        if (going && UnityEngine.Random.value < dt * 40f)
        {
            Vector3 at = UnityEngine.Random.value < 0.5f
                ? from - pointing * 0.8f * scale
                : p - pointing * 0.6f * scale + Vector3.up * 0.4f * scale;
            Fx.Emit(dust, at + UnityEngine.Random.insideUnitSphere * 0.25f * scale,
                -pointing * UnityEngine.Random.Range(1f, 3f) + UnityEngine.Random.insideUnitSphere * 1.5f + Vector3.up,
                UnityEngine.Random.Range(0.12f, 0.3f) * scale, UnityEngine.Random.Range(0.4f, 0.8f),
                UnityEngine.Random.value < 0.6f ? Fx.DustColor : Fx.KibaCoat);
        }
        // Once travel is over, grinding throws smaller bits at about 60 a second from just ahead
        // of each drill and shakes the view near them.
        if (t >= travel && UnityEngine.Random.value < dt * 60f)
        {
            Vector3 at = ( UnityEngine.Random.value < 0.5f ? from : p + Vector3.up * 0.45f * scale ) + pointing * 0.9f * scale;
            Fx.Emit(dust, at, ( UnityEngine.Random.onUnitSphere + Vector3.up * 0.5f ) * UnityEngine.Random.Range(2f, 5f),
                UnityEngine.Random.Range(0.05f, 0.12f) * scale, UnityEngine.Random.Range(0.25f, 0.45f),
                UnityEngine.Random.value < 0.5f ? Fx.KibaWind : Fx.DustColor);
            Fx.Shake(at, 8f, 0.06f);
        }
    }

    /// <summary>
    /// Runs once. The burst point is the visible drill, else the caster's chest, else 1 m above the
    /// end. The 30 bits alternate between that point and the dog's final spot, 15 each.
    /// </summary>
    private void Burst()
    {
        burst = true;
        burstAt = t;
        KibaFxUtil.Stop(ref loop);
        Vector3 maw = mine.Active ? mine.Root.position
            : caster != null ? caster.transform.position + Vector3.up * 0.85f * scale
            : end + Vector3.up;
        Vector3 lunge = KibaTiming.DogAt(start, end, side, travel, travel, scale);
        mine.Active = false;
        dogDrill.Active = false;
        for (int i = 0; i < 30; i++)
        {
            Vector3 at = i % 2 == 0 ? maw : lunge + Vector3.up * 0.45f * scale;
            Fx.Emit(dust, at, UnityEngine.Random.onUnitSphere * UnityEngine.Random.Range(1.5f, 4f) + Vector3.up,
                UnityEngine.Random.Range(0.06f, 0.16f) * scale, UnityEngine.Random.Range(0.4f, 0.8f),
                UnityEngine.Random.value < 0.5f ? Fx.KibaCoat : Fx.KibaWind);
        }
        hound.Active = true;
        // The dog reappears on the ground under its final position on the line.
        hound.Root.position = Combat.GroundBelow(lunge + Vector3.up * 0.5f * scale, null, 3f);
        hound.Root.rotation = Quaternion.LookRotation(dir);
    }

    /// <summary>
    /// The dog shakes with strength fading from 0.6 to 0 over 0.6 s and vanishes at 0.75 s; the
    /// object stays until 2 s after the burst.
    /// </summary>
    private void After(float dt)
    {
        float a = t - burstAt;
        if (!houndGone)
        {
            hound.Animate(dt, 0f);
            hound.Shake(dt, Mathf.Clamp01(1f - a / 0.6f) * 0.6f);
            if (a >= 0.75f)
            {
                houndGone = true;
                Fx.KibaPoof(hound.Root.position + Vector3.up * 0.45f * scale);
                hound.Active = false;
            }
        }
        if (a >= 2f) Destroy(gameObject);
    }

    private void OnDestroy()
    {
        // Also covers destruction before the burst, when the drill sound is still playing.
        KibaFxUtil.Stop(ref loop);
        KibaFxUtil.DestroyAll(mats);
    }
}

// The calling dog: runs from beside the caster to the target, arriving at riseAt, and
// vanishes a moment later.
internal class KibaHoundRunFx : MonoBehaviour
{
    private readonly List<Material> mats = new List<Material>();
    /// <summary>
    /// Live runs, kept so Vanish can find the dogs headed near a point.
    /// </summary>
    private static readonly List<KibaHoundRunFx> Running = new List<KibaHoundRunFx>();
    private KibaHound hound;
    private Vector3 from, to;
    private float duration;
    private float t;

    /// <summary>
    /// Cross(up, toTarget) is the caster's right side along the line, so the dog starts 0.7 m to
    /// the right; with no caster it starts 1.5 m back from the target. The run lasts at least 0.3
    /// s.
    /// </summary>
    public void Init(Transform caster, Vector3 at, float riseAt)
    {
        Vector3 toTarget = caster != null ? KibaTiming.FlatDir(at - caster.position, caster.forward) : Vector3.forward;
        from = caster != null ? caster.position + Vector3.Cross(Vector3.up, toTarget) * 0.7f : at - toTarget * 1.5f;
        from = Combat.GroundBelow(from + Vector3.up * 0.5f, caster, 3f);
        to = at;
        duration = Mathf.Max(0.3f, riseAt);
        float scale = caster != null ? Mathf.Clamp(caster.lossyScale.y, 0.3f, 3f) : 1f;
        hound = KibaHound.Build(transform, scale, mats);
        hound.Root.position = from;
        hound.Root.rotation = Quaternion.LookRotation(KibaTiming.FlatDir(to - from, toTarget));
        Fx.KibaPoof(from + Vector3.up * 0.45f);
        Running.Add(this);
    }

    // Removes every running dog headed for a point near this one.
    public static void Vanish(Vector3 near)
    {
        // Walks a copy of the list. The cut-off of 16 is 4 m squared.
        foreach (KibaHoundRunFx f in Running.ToArray())
        {
            if (f == null) continue;
            if ((f.to - near).sqrMagnitude < 16f) Destroy(f.gameObject);
        }
    }

    private void Update()
    {
        float dt = Time.deltaTime;
        t += dt;
        float p = Mathf.Clamp01(t / duration);
        Vector3 at = Vector3.Lerp(from, to, KibaFxUtil.Smooth(p));
        // |sin(3πp)| gives three hops over the run, shrinking toward arrival; at p = 1/6 the hop
        // is 0.12 × 5/6 = 0.1 m.
        at.y += Mathf.Abs(Mathf.Sin(p * Mathf.PI * 3f)) * 0.12f * (1f - p); // little footfall bounce
        hound.Root.position = at;
        hound.Animate(dt, p < 1f ? 1f : 0.2f);
        // The dog idles 0.8 s at the target before vanishing.
        if (t >= duration + 0.8f)
        {
            Fx.KibaPoof(at + Vector3.up * 0.45f);
            Destroy(gameObject);
        }
    }

    private void OnDestroy()
    {
        Running.Remove(this);
        KibaFxUtil.DestroyAll(mats);
    }
}

// The form's identity, arranged over the real character for its whole Duration: ears raised
// twitching above the head and a swaying tail -- both follow the caster's own head and hip
// bones every frame.
internal class KibaFeralFx : MonoBehaviour
{
    /// <summary>
    /// At most one form per network id; a newer form replaces the older one.
    /// </summary>
    private static readonly Dictionary<uint, KibaFeralFx> Active = new Dictionary<uint, KibaFeralFx>();
    private readonly Transform[] ears = new Transform[2];
    private readonly List<Material> mats = new List<Material>();
    private uint id;
    private Pawn pawn;
    private float until;
    private float t;
    private Transform tail;

    /// <summary>
    /// Clears a calling dog within 4 m of the caster and replaces any form on the same id. The
    /// lifetime is the duration clamped to 1–600 s plus 3 s, so a duration of 0 lasts 4 s.
    /// </summary>
    public void Init(Pawn pawn, float duration)
    {
        KibaHoundRunFx.Vanish(pawn.transform.position);
        this.pawn = pawn;
        id = pawn.netId;
        KibaFeralFx old;
        if (Active.TryGetValue(id, out old) && old != null) Destroy(old.gameObject);
        Active[id] = this;
        until = Time.time + Mathf.Clamp(duration, 1f, 600f) + 3f;
        Material coat = Fx.Solid(Fx.KibaCoat, 0.06f);
        Material ear = Fx.Solid(Fx.KibaEar, 0.03f);
        Material dull = Fx.Solid(Fx.KibaSaddle, 0.04f);
        mats.Add(coat);
        mats.Add(ear);
        mats.Add(dull);
        for (int i = 0; i < 2; i++)
        {
            ears[i] = new GameObject("ear").transform;
            ears[i].SetParent(transform, false);
            Fx.Part(ears[i], PrimitiveType.Sphere, new Vector3(0f, -0.07f, 0f), new Vector3(0.05f, 0.17f, 0.1f), Vector3.zero, ear);
        }
        tail = new GameObject("tail").transform;
        tail.SetParent(transform, false);
        Fx.Bone(tail, Vector3.zero, new Vector3(0f, 0.12f, 0.3f), 0.07f, coat);
        Fx.Part(tail, PrimitiveType.Sphere, new Vector3(0f, 0.14f, 0.34f), new Vector3(0.09f, 0.09f, 0.12f), Vector3.zero, dull);
    }

    /// <summary>
    /// Looks the form up by the id it was stored under, the pawn's netId.
    /// </summary>
    public static void End(uint decoyId)
    {
        KibaFeralFx f;
        if (Active.TryGetValue(decoyId, out f) && f != null) Destroy(f.gameObject);
    }

    /// <summary>
    /// Runs late in the frame and re-places the ears and tail on the head and hip bones every
    /// frame. The pawn's height scale, clamped to 0.3–3, sizes them.
    /// </summary>
    private void LateUpdate()
    {
        t += Time.deltaTime;
        if (pawn == null || pawn.IsDead || Time.time >= until) { Destroy(gameObject); return; }
        Transform cm = pawn.transform;
        float s = Mathf.Clamp(cm.lossyScale.y, 0.3f, 3f);
        Vector3 head = Bones.Position(pawn, HumanBodyBones.Head);
        Quaternion facing = Quaternion.LookRotation(KibaTiming.FlatDir(cm.forward, Vector3.forward));
        for (int i = 0; i < 2; i++)
        {
            float side = i == 0 ? 1f : -1f;
            ears[i].position = head + Vector3.up * 0.13f * s + cm.right * 0.09f * side * s;
            // side mirrors the roll, so both ears lean outward by 28 ± 6 degrees, with a ±8 degree
            // twitch offset per ear.
            ears[i].rotation = facing * Quaternion.Euler(Mathf.Sin(t * 9f + i) * 8f, 0f, (28f + Mathf.Sin(t * 6f) * 6f) * side);
            ears[i].localScale = Vector3.one * s;
        }
        Vector3 hips = Bones.Position(pawn, HumanBodyBones.Hips);
        tail.position = hips - cm.forward * 0.14f * s;
        // The tail points backward, tilted up 25 degrees and wagging ±35 degrees side to side.
        tail.rotation = Quaternion.LookRotation(-cm.forward) * Quaternion.Euler(-25f, Mathf.Sin(t * 13f) * 35f, 0f);
        tail.localScale = Vector3.one * s;
    }

    private void OnDestroy()
    {
        KibaFeralFx f;
        // Removes the entry only if it is still this one, so destroying a replaced form leaves its
        // successor registered.
        if (Active.TryGetValue(id, out f) && f == this) Active.Remove(id);
        KibaFxUtil.DestroyAll(mats);
    }
}

// The Shake: a small dog appears on the ground at a point, shakes itself and vanishes.
internal class KibaHoundShakeFx : MonoBehaviour
{
    private readonly List<Material> mats = new List<Material>();
    private KibaHound hound;
    private ParticleSystem drops;
    private float t;

    /// <summary>
    /// A unit-scale dog, grounded below the point and turned to a random facing.
    /// </summary>
    public void Init(Vector3 at)
    {
        hound = KibaHound.Build(transform, 1f, mats);
        hound.Root.position = Combat.GroundBelow(at + Vector3.up * 0.5f, null, 3f);
        hound.Root.rotation = Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f);
        drops = Fx.NewParticles(transform, "fur", 120, 0.6f);
    }

    private void Update()
    {
        float dt = Time.deltaTime;
        t += dt;
        hound.Animate(dt, 0f);
        // Shake strength falls from 1 to 0 over 0.8 s. Fur flies for the first 0.7 s, the dog
        // vanishes at 0.9 s, and the object goes at 2 s.
        hound.Shake(dt, Mathf.Clamp01(1f - t / 0.8f));
        if (t < 0.7f && UnityEngine.Random.value < dt * 50f)
            Fx.Emit(drops, hound.Root.position + Vector3.up * 0.6f + UnityEngine.Random.insideUnitSphere * 0.25f,
                UnityEngine.Random.onUnitSphere * UnityEngine.Random.Range(1.5f, 3f),
                UnityEngine.Random.Range(0.03f, 0.07f), UnityEngine.Random.Range(0.3f, 0.5f),
                UnityEngine.Random.value < 0.6f ? Fx.KibaCoat : Fx.DustColor);
        if (t >= 0.9f && hound.Active)
        {
            Fx.KibaPoof(hound.Root.position + Vector3.up * 0.45f);
            hound.Active = false;
        }
        if (t >= 2f) Destroy(gameObject);
    }

    private void OnDestroy() { KibaFxUtil.DestroyAll(mats); }
}
