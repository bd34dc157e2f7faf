/*
 * Spawns and animates a bird effect for each spell: it rises from a spawn point, circles the
 * caster, dives at a target on request and then flies off and shrinks away. Begin creates a
 * GameObject with this component and registers it in a static dictionary keyed by spell. Dive then
 * finds that instance and arms its dive state. LateUpdate runs a per-frame state machine whose
 * phases (leaving, arrival, diving, climbing, circling) are checked in that priority. Leave only
 * unregisters the bird and starts the exit; the object destroys itself once the exit animation
 * ends. Round start and end events, hooked once, send every registered bird away.
 */
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // A shikigami lightning hawk. It arrives flying from below its spawn point and climbs into a slow loping circuit
    // around the caster on beating wings, then dives into its target.
    // Built from primitive parts; lightning arcs crackle around it.
    internal class MegumiBirdFx : MonoBehaviour
    {
        /// <summary>
        /// Horizontal distance from Center() to the circuit the bird flies.
        /// </summary>
        private const float CircleRadius = 4f;
        /// <summary>
        /// Length in seconds of the climb after a strike. It also feeds the safety timeout and is
        /// reused as the radian lag of the elbow beat behind the shoulder beat.
        /// </summary>
        private const float ClimbTime = 0.8f;
        /// <summary>
        /// Seconds over which a leaving bird shrinks before it is destroyed.
        /// </summary>
        private const float LeaveTime = 1.4f;

        /// <summary>
        /// Height of the circuit above the caster. It is resampled every 0.5 s in LateUpdate and
        /// stays between 2.2 and 4.8.
        /// </summary>
        private float altitude = 3.5f;
        /// <summary>
        /// Value of t when Leave ran; negative means the bird is not leaving. Dive refuses a bird
        /// whose value is non-negative.
        /// </summary>
        private float leaveAt = -1f;
        /// <summary>
        /// Negative means no post-strike climb is in progress.
        /// </summary>
        private float climbT = -1f;
        private readonly List<LineRenderer> arcs = new List<LineRenderer>();

        /// <summary>
        /// Holds at most one entry per spell. Leave and OnDestroy remove an entry only while it
        /// still points at their own instance.
        /// </summary>
        private static readonly Dictionary<Spell, MegumiBirdFx> Active = new Dictionary<Spell, MegumiBirdFx>();

        private Spell spell;
        private Pawn caster;
        private Vector3 from;
        private float duration;
        /// <summary>
        /// Seconds accumulated since this component started updating.
        /// </summary>
        private float t;
        private Transform bird;
        private Transform wingL, wingR;
        private Transform elbowL, elbowR;
        private Transform tail;
        /// <summary>
        /// nextAltitude is the Time.time of the next headroom sample; it starts at 0, so the first
        /// frame samples.
        /// </summary>
        private float angle, nextAltitude;
        /// <summary>
        /// Smoothed world velocity, used for facing and for the direction of the exit flight.
        /// </summary>
        private Vector3 velocity;
        private float flapPhase;
        /// <summary>
        /// One scratch buffer shared by all three arcs, so each arc has seven points.
        /// </summary>
        private readonly Vector3[] arcPts = new Vector3[7];
        private bool diving;
        private float diveT, diveDur;
        private Vector3 diveFrom, diveTo;
        /// <summary>
        /// Looked up again every frame of the dive to follow the target.
        /// </summary>
        private uint diveTarget;
        private EventReference diveSound;
        private Vector3 climbFrom;

        // Crackling arcs, glow and sparks around the bird.
        private float nextArc;
        private Light glow;
        private ParticleSystem sparks;
        /// <summary>
        /// Makes the round handlers subscribe only once, however many birds are created; they are
        /// never unsubscribed.
        /// </summary>
        private static bool hooked;

        // The bird does not survive a round boundary.
        private static void LeaveAll()
        {
            // Iterates over a copy, because Leave removes entries from Active during the loop.
            foreach (MegumiBirdFx fx in new List<MegumiBirdFx>(Active.Values))
            {
                if (fx != null) fx.Leave();
            }
        }

        public static void Begin(Spell spell, Pawn caster, Vector3 from, float duration)
        {
            if (!hooked)
            {
                hooked = true;
                RoundEvents.Started += LeaveAll;
                RoundEvents.Ended += LeaveAll;
            }

            // An earlier bird for the same spell is sent away before the new one overwrites its
            // entry, and it keeps playing its exit until it destroys itself.
            if (Active.TryGetValue(spell, out MegumiBirdFx stale) && stale != null) stale.Leave();

            GameObject go = new GameObject("MOD_MegumiBird");
            MegumiBirdFx fx = go.AddComponent<MegumiBirdFx>();
            // Init runs right after AddComponent, before any LateUpdate, so bird and the wings
            // exist by the first frame.
            fx.Init(spell, caster, from, duration);
        }

        // Announce the target to the incoming bird. Called the instant the telegraph has revealed the victim.
        public static bool Dive(Spell spell, Vector3 target, uint targetId, float dive, EventReference sound)
        {
            // Returns false when the spell has no registered bird or the bird is leaving, so the
            // caller learns that no strike will follow.
            if (spell == null || !Active.TryGetValue(spell, out MegumiBirdFx fx) || fx == null || fx.leaveAt >= 0f) return false;

            fx.diving = true;
            fx.diveT = 0f;
            // The duration has a 0.15 s floor, which keeps k finite and stops the swoop from
            // landing instantly.
            fx.diveDur = Mathf.Max(0.15f, dive);
            // The swoop starts from wherever the current phase has put the bird.
            fx.diveFrom = fx.bird.position;
            fx.diveTo = target;
            fx.diveTarget = targetId;
            fx.diveSound = sound;
            // Cancels any climb. A dive requested during the first 1.1 s still waits, because the
            // arrival branch takes priority and diveT only advances in the dive branch.
            fx.climbT = -1f;
            return true;
        }

        private void Init(Spell spell, Pawn caster, Vector3 from, float duration)
        {
            this.spell = spell;
            this.caster = caster;
            this.from = from;
            this.duration = duration;
            Active[spell] = this;

            Build();

            // Starts below the spawn point and is immediately airborne.
            bird.position = from + Vector3.down * 1.2f;
            // Heading angle of the spawn point seen from the caster in the XZ plane. It matches
            // the (cos, sin) ring formula, so the arrival aims at the ring point on the spawn's
            // side.
            angle = caster != null ? Mathf.Atan2((from - caster.transform.position).z, (from - caster.transform.position).x) : 0f;
            Fx.MegumiPool(from, 1.9000001f, 1.3f);
            Fx.MegumiSplash(from + Vector3.up * 0.2f, 1.2f, 24);
        }

        // Builds the hawk from primitive parts in the shadow ink, with glowing eyes.
        private void Build()
        {
            Material ink = MegumiShadow.Ink, edge = MegumiShadow.Glow;

            bird = new GameObject("bird").transform;
            bird.SetParent(transform, false);
            // Every part below is parented to this transform, so moving, rotating or scaling bird
            // carries the whole body.
            Transform b = bird;

            // Solid body, head, beak and eyes.
            Fx.Part(b, PrimitiveType.Sphere, Vector3.zero, new Vector3(0.62f, 0.55f, 1.45f), Vector3.zero, ink);
            Fx.Part(b, PrimitiveType.Sphere, new Vector3(0f, 0.22f, 0.86f), new Vector3(0.46f, 0.44f, 0.5f), Vector3.zero, ink);
            Fx.Part(b, PrimitiveType.Capsule, new Vector3(0f, 0.16f, 1.2f), new Vector3(0.12f, 0.1f, 0.34f), new Vector3(12f, 0f, 0f), MegumiShadow.Ivory);
            Fx.Part(b, PrimitiveType.Sphere, new Vector3(0.15f, 0.3f, 1.02f), Vector3.one * 0.08f, Vector3.zero, edge);
            Fx.Part(b, PrimitiveType.Sphere, new Vector3(-0.15f, 0.3f, 1.02f), Vector3.one * 0.08f, Vector3.zero, edge);

            // A crest: three fins along the spine.
            for (int i = 0; i < 3; i++)
            {
                Fx.Part(b, PrimitiveType.Capsule, new Vector3(0f, 0.42f + i * 0.02f, 0.75f - i * 0.16f), new Vector3(0.04f, 0.22f, 0.12f), new Vector3(-40f, 0f, 0f), ink);
            }

            // A fanned tail of five feathers.
            tail = new GameObject("tail").transform;
            tail.SetParent(b, false);
            tail.localPosition = new Vector3(0f, 0.05f, -0.7f);
            for (int side = -2; side <= 2; side++)
            {
                // For side -2..2 the feathers turn -28, -14, 0, 14 and 28 degrees, and each sits
                // 0.34 back along its own turned axis, fanning out from the tail root.
                Fx.Part(tail, PrimitiveType.Capsule, Vector3.zero, new Vector3(0.18f, 0.03f, 0.7f), new Vector3(0f, side * 14f, 0f), ink)
                    .transform.localPosition = Quaternion.Euler(0f, side * 14f, 0f) * new Vector3(0f, 0f, -0.34f);
            }

            // Two jointed wings: a broad pinion beating at the shoulder, then a thinner secondary folding past the elbow.
            wingL = Wing(b, -1f, ink, edge, out elbowL);
            // A side of -1 or 1 mirrors every x offset inside Wing, and each call hands back its
            // elbow for animation.
            wingR = Wing(b, 1f, ink, edge, out elbowR);

            glow = Fx.AddLight(bird.gameObject, new Color(0.7f, 0.6f, 1f), 7f);
            glow.intensity = 1.2f;
            sparks = Fx.NewParticles(transform, "sparks", 200, 0.4f);
            for (int i = 0; i < 3; i++)
            {
                // Three arcs, each with arcPts.Length positions and no end caps.
                LineRenderer arc = Fx.NewLine(transform, "arc");
                arc.sharedMaterial = Fx.LineMaterial;
                arc.positionCount = arcPts.Length;
                arc.numCapVertices = 0;
                arcs.Add(arc);
            }
        }

        // One flat vane with a leading-edge bone, and an outer section past the elbow with raked finger feathers.
        private static Transform Wing(Transform body, float side, Material ink, Material edge, out Transform elbow)
        {
            Transform w = new GameObject(side < 0f ? "wingL" : "wingR").transform;
            w.SetParent(body, false);
            // Close to the fuselage.
            w.localPosition = new Vector3(0.26f * side, 0.15f, 0.2f);

            Fx.Part(w, PrimitiveType.Capsule, new Vector3(0.55f * side, 0f, -0.08f), new Vector3(1.1f, 0.06f, 0.72f), Vector3.zero, ink);
            Fx.Bone(w, Vector3.zero, new Vector3(1.1f * side, 0f, 0.26f), 0.05f, edge);

            // Raked finger feathers at the wingtip.
            elbow = new GameObject("elbow").transform;
            elbow.SetParent(w, false);
            elbow.localPosition = new Vector3(1.08f * side, 0f, -0.02f);
            Fx.Part(elbow, PrimitiveType.Capsule, new Vector3(0.45f * side, 0f, -0.12f), new Vector3(0.9f, 0.05f, 0.52f), Vector3.zero, ink);
            Fx.Bone(elbow, new Vector3(0f, 0f, 0.26f), new Vector3(0.95f * side, 0f, -0.1f), 0.04f, edge);
            for (int i = 0; i < 5; i++)
            {
                // For i = 0..4 the sweep is -12, 0, 12, 24 and 36 degrees. Multiplying by -side
                // mirrors the rake between the two wings.
                float sweep = (i - 1f) * 12f;
                Fx.Part(elbow, PrimitiveType.Capsule, Vector3.zero, new Vector3(0.65f, 0.025f, 0.14f), new Vector3(0f, -sweep * side, 0f), ink)
                    .transform.localPosition = new Vector3(0.82f * side, 0f, -0.1f - i * 0.1f) + Quaternion.Euler(0f, -sweep * side, 0f) * new Vector3(0.3f * side, 0f, 0f);
            }
            return w;
        }

        private Vector3 Center()
        {
            // Follows the caster while it is alive, and falls back to the spawn point once it is
            // dead or gone.
            Vector3 origin = caster != null && !caster.IsDead ? caster.transform.position : from;
            return origin + Vector3.up * altitude;
        }

        private void Leave()
        {
            // A second call is ignored, so leaveAt keeps the time of the first call.
            if (leaveAt >= 0f) return;
            leaveAt = t;
            // Removes the entry only if it is still this bird, since Begin may already have
            // registered a replacement.
            if (spell != null && Active.TryGetValue(spell, out MegumiBirdFx fx) && fx == this) Active.Remove(spell);
        }

        private void LateUpdate()
        {
            float dt = Time.deltaTime;
            t += dt;

            // Safety net: leave once the cast should be over, or when the caster is gone.
            if (leaveAt < 0f && t >= ClimbTime + 0.3f + duration) Leave();
            // This check also catches a caster whose Unity object has been destroyed.
            if (leaveAt < 0f && caster == null) Leave();

            // Fly lower under a ceiling: the headroom above the caster is sampled twice a second.
            if (Time.time >= nextAltitude)
            {
                nextAltitude = Time.time + 0.5f;
                Vector3 center = caster != null ? caster.transform.position : from;
                float headroom = Combat.HeadroomAbove(center + Vector3.up * 1.6f, caster != null ? caster.transform : null, 6f);
                // The headroom minus 0.9 is clamped to 0.6..3.2. For example, a headroom of 2
                // gives an altitude of 1.6 + 1.1 = 2.7.
                altitude = 1.6f + Mathf.Clamp(headroom - 0.9f, 0.6f, 3.2f);
            }

            // Kept so the per-frame velocity can be estimated after the phase has moved the bird.
            Vector3 previous = bird.position;
            // Flap rate, wing tilt and pitch, set per flight phase.
            float flapHz = 2.2f, tilt = 18f, pitch = 0f;

            // Leaving overrides every other phase, so a dive under way when Leave runs ends
            // without a Strike.
            if (leaveAt >= 0f)
            {
                // g runs from 0 to 1 over LeaveTime. The scale shrinks as 1 - g with a 0.01 floor,
                // and the object is destroyed once g reaches 1.
                float g = (t - leaveAt) / LeaveTime;
                Vector3 flee = velocity.sqrMagnitude > 0.1f ? velocity.normalized : Vector3.forward;
                // Keeps the current heading but forces an upward component of at least 0.5 before
                // normalizing.
                flee.y = Mathf.Max(flee.y, 0.5f);
                bird.position += flee.normalized * 9f * dt;
                bird.localScale = Vector3.one * Mathf.Max(0.01f, 1f - g);
                flapHz = 5f;
                tilt = 45f;
                if (g >= 1f)
                {
                    Destroy(gameObject);
                    return;
                }
            }
            else if (t < 1.1f)
            {
                // Arrival: from below the spawn point, climbing steeply onto the circuit.
                float k = Mathf.Clamp01(t / 1.1f), ease = 1f - (1f - k) * (1f - k);
                Vector3 ring = Center() + new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * CircleRadius;
                Vector3 mid = from + Vector3.up * 2f;
                // A quadratic Bézier runs from below the spawn, through a point 2 above it, to the
                // ring point. The ring point is recomputed each frame, so it tracks the caster.
                bird.position = Vector3.Lerp(Vector3.Lerp(from + Vector3.down * 1.2f, mid, ease), Vector3.Lerp(mid, ring, ease), ease);
                bird.localScale = Vector3.one * Mathf.Lerp(0.3f, 1f, ease);
                flapHz = 4.5f;
                tilt = 50f;
                pitch = -35f * (1f - ease);
            }
            else if (diving)
            {
                diveT += dt;
                // Squared at the lerp below, which gives an accelerating swoop.
                float k = Mathf.Clamp01(diveT / diveDur);
                // The swoop steers toward the live target each frame; a target already killed keeps its last point.
                NpcBehaviour foe = MegumiHelpers.NpcById(diveTarget);
                if (foe != null && !foe.IsKilled)
                {
                    // Closes half the remaining gap to the live target each frame.
                    diveTo = Vector3.Lerp(diveTo, foe.CenterPosition, 0.5f);
                }
                bird.position = Vector3.Lerp(diveFrom, diveTo + Vector3.up * 0.6f, k * k);
                flapHz = 0.5f;
                tilt = 5f;
                pitch = 40f;

                // The strike happens exactly once, then the climb starts from the impact point.
                if (k >= 1f)
                {
                    diving = false;
                    Strike();
                    climbT = 0f;
                    climbFrom = bird.position;
                }
            }
            else if (climbT >= 0f)
            {
                // After the strike he powers away back to height.
                climbT += dt;
                float k = Mathf.Clamp01(climbT / ClimbTime), ease = 1f - (1f - k) * (1f - k);
                Vector3 ring = Center() + new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * CircleRadius;
                bird.position = Vector3.Lerp(climbFrom, ring, ease);
                flapHz = 5f;
                tilt = 55f;
                pitch = -25f * (1f - k);
                // Ends the climb, so the next frame falls through to circling.
                if (k >= 1f) climbT = -1f;
            }
            else
            {
                // A wide, slow, unhurried loop around the caster.
                angle += dt * 1.0f;
                Vector3 ring = Center() + new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * CircleRadius;
                // Exponential smoothing toward the moving ring point; its strength depends on dt,
                // not on frame rate.
                bird.position = Vector3.Lerp(bird.position, ring, 1f - Mathf.Exp(-dt * 4f));
            }

            // Raw velocity from this frame's movement. Samples faster than 30 units/s (square 900)
            // are dropped, so a sudden jump does not spin the bird.
            Vector3 delta = (bird.position - previous) / Mathf.Max(dt, 0.0001f);
            if (delta.sqrMagnitude < 900f) velocity = Vector3.Lerp(velocity, delta, 1f - Mathf.Exp(-dt * 8f));
            Vector3 heading = velocity.sqrMagnitude > 0.2f ? velocity : bird.forward;
            Vector3 look = DomainHelpers.Flat(heading);
            // Banked into the circle while circling.
            float roll = diving || leaveAt >= 0f ? 0f : -22f;
            if (look.sqrMagnitude > 0.0001f)
            {
                // While diving the bird faces its full heading, including the vertical part;
                // otherwise it faces look.
                Quaternion want = Quaternion.LookRotation(diving ? heading.normalized : look);
                bird.rotation = Quaternion.Slerp(bird.rotation, want * Quaternion.Euler(pitch, 0f, roll), 1f - Mathf.Exp(-dt * 8f));
            }

            // Beats at the shoulders; the elbows trail behind.
            flapPhase += dt * flapHz * Mathf.PI * 2f;
            float beat = Mathf.Sin(flapPhase);
            float trail = Mathf.Sin(flapPhase - ClimbTime);
            // During a dive the wings sweep back 55 degrees in yaw and the elbows 33 degrees.
            float diveSpan = diving ? 55f : 0f;
            if (wingL != null) wingL.localRotation = Quaternion.Euler(0f, -diveSpan, -beat * tilt);
            if (wingR != null) wingR.localRotation = Quaternion.Euler(0f, diveSpan, beat * tilt);
            if (elbowL != null) elbowL.localRotation = Quaternion.Euler(0f, -diveSpan * 0.6f, -trail * tilt * 0.6f);
            if (elbowR != null) elbowR.localRotation = Quaternion.Euler(0f, diveSpan * 0.6f, trail * tilt * 0.6f);
            if (tail != null) tail.localRotation = Quaternion.Euler(-pitch * 0.3f, 0f, 0f);

            Crackle();
        }

        // Arcs redrawn at random points around the bird every few frames, occasional sparks, and a flickering glow.
        private void Crackle()
        {
            // Arcs are redrawn at most every 0.07 s, not every frame.
            if (Time.time >= nextArc)
            {
                nextArc = Time.time + 0.07f;
                // The uniform scale also scales arc length and width, so the arcs shrink with the
                // bird during arrival and exit.
                float scale = bird.localScale.x;
                foreach (LineRenderer lr in arcs)
                {
                    Vector3 a = bird.TransformPoint(new Vector3(Random.Range(-2f, 2f), Random.Range(-0.1f, 0.3f), Random.Range(-0.6f, 0.9f)));
                    Vector3 b = a + Random.onUnitSphere * Random.Range(0.4f, 1.1f) * scale;
                    Fx.Jagged(arcPts, a, b, 0.12f * scale);
                    lr.SetPositions(arcPts);
                    Fx.SetLine(lr, Random.value < 0.5f ? Color.white : new Color(0.75f, 0.65f, 1f, 1f),
                        Random.value < 0.3f ? 0f : 1f, 0.025f * scale);
                }

                // About a quarter of the arc refreshes also emit one spark.
                if (Random.value < 0.25f)
                {
                    Fx.Emit(sparks, bird.position + Random.insideUnitSphere * 1.2f, Random.insideUnitSphere * 2f,
                        Random.Range(0.03f, 0.07f), Random.Range(0.2f, 0.4f), new Color(0.85f, 0.8f, 1f, 1f));
                }
            }
            // The glow eases toward 1, or toward 2.5 on about one frame in ten, at 10 units per
            // second. After a Strike sets 6, it settles in about 0.5 s.
            if (glow != null) glow.intensity = Mathf.MoveTowards(glow.intensity, 1f + (Random.value < 0.1f ? 1.5f : 0f), Time.deltaTime * 10f);
        }

        // The hit: a bolt from the bird to the victim, the impact sound, a shake and a burst of sparks.
        private void Strike()
        {
            // The bolt starts just above the bird and ends at diveTo, the point that was chased
            // during the swoop.
            Fx.Zap(bird.position + Vector3.up * 0.2f, diveTo);
            Fx.Smack(diveTo, diveSound);
            Fx.Shake(diveTo, 10f, 0.25f);
            for (int i = 0; i < 30; i++)
            {
                Fx.Emit(sparks, diveTo, Random.onUnitSphere * Random.Range(2f, 6f), Random.Range(0.04f, 0.1f), Random.Range(0.2f, 0.5f),
                    Random.value < 0.5f ? Color.white : new Color(0.7f, 0.6f, 1f, 1f));
            }
            if (glow != null) glow.intensity = 6f;
        }

        private void OnDestroy()
        {
            // Covers destruction that never passed through Leave, so no entry is left pointing at
            // a destroyed bird.
            if (spell != null && Active.TryGetValue(spell, out MegumiBirdFx fx) && fx == this) Active.Remove(spell);
        }
    }
}
