/*
 * Six MonoBehaviour effects. Each builds its lines, particles and optional light in Init, then
 * animates them in Update from its own clock t until it destroys its GameObject. The moon ball
 * glides along a hop to its target spot and switches once to a burst phase. The pulse ring flies
 * to a transform that may move, then sinks around it. The wish star hangs until its delay ends,
 * and the grant burst is drawn at the same 2.2 height that the star sinks to. The moon, wish and
 * mist effects also subscribe to the round start and end events and unsubscribe in OnDestroy.
 */
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;
using UnityEngine.Rendering;
using YAPYAP;

namespace JujutsuWand
{
    // a ball gliding to the target spot with a pink ring around it and motes behind it
    // on arrival it bursts: flash, shock ring, spray of light, shake and sound
    internal class GardevoirMoonFx : MonoBehaviour
    {
        private Vector3 from, to;
        private float travel;
        private float radius;
        private EventReference impact;

        /// <summary>
        /// Seconds since Init, advanced in Update; burstAt records t at arrival.
        /// </summary>
        private float t;
        private bool burst;
        private float burstAt;

        private Transform orb;
        private Material orbMat;
        private LineRenderer ring;
        private ParticleSystem motes;
        // burst bits, built on arrival
        private Transform flash;
        private Material flashMat;
        private LineRenderer shock;
        private Light glow;

        /// <summary>
        /// Time.time before which no new trail mote is emitted, which keeps the trail to one mote
        /// per 0.015 s.
        /// </summary>
        private float nextMote;

        public void Init(Vector3 from, Vector3 to, float travel, float radius, EventReference impact)
        {
            // Travel is floored at 0.05 s because Update divides by it.
            this.from = from; this.to = to; this.travel = Mathf.Max(0.05f, travel);
            this.radius = radius; this.impact = impact;
            transform.position = from;

            orbMat = Fx.MahitoMat(Fx.GardevoirMoonWhite, 0.9f);
            orb = Fx.Part(transform, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.4f,
                Vector3.zero, orbMat).transform;
            ring = Fx.NewLine(transform, "ring");
            ring.loop = true; ring.positionCount = 28;
            ring.sharedMaterial = Fx.SoftLine;
            motes = Fx.NewParticles(transform, "motes", 200, -0.05f);
            // may be null
            glow = Fx.AddLight(gameObject, Fx.GardevoirPink, 4f);
            if (glow != null) glow.intensity = 1.5f;

            // ends with the round
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        private void Kill()
        {
            // Unity's overloaded null check skips Destroy if this component is already gone when a
            // round event fires.
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            t += Time.deltaTime;

            if (!burst)
            {
                // k is the flight fraction, going from 0 to 1 over travel seconds; Burst fires on
                // the frame it reaches 1.
                float k = Mathf.Clamp01(t / travel);
                // low hop while it glides, higher when the path is long
                Vector3 pos = Vector3.Lerp(from, to, k)
                              + Vector3.up * Mathf.Sin(k * Mathf.PI) * Mathf.Min(1.2f, Vector3.Distance(from, to) * 0.06f);
                // The hop peaks at mid-flight at 6% of the path length, capped at 1.2: a path 10
                // long rises 0.6, and one of 20 or more rises 1.2.
                transform.position = pos;
                orb.position = pos;
                // face tumbles over time; the ring is drawn in the plane perpendicular to it, so
                // it spins around the orb at radius 0.42.
                Vector3 face = Quaternion.Euler(t * 140f, t * 90f, 0f) * Vector3.up;
                Vector3 ra = Vector3.Cross(face, Vector3.forward);
                // When face is nearly parallel to forward the cross product vanishes, so world
                // right stands in to keep ra and rb a valid basis.
                if (ra.sqrMagnitude < 1e-4f) ra = Vector3.right;
                ra.Normalize();
                Vector3 rb = Vector3.Cross(face, ra).normalized;
                for (int i = 0; i < 28; i++)
                {
                    // Dividing by 28, not 27, keeps the last point short of the first; the looped
                    // line closes the gap.
                    float a = i / 28f * Mathf.PI * 2f;
                    ring.SetPosition(i, pos + (ra * Mathf.Cos(a) + rb * Mathf.Sin(a)) * 0.42f);
                }
                Fx.SetLine(ring, Fx.GardevoirPink, 0.9f, 0.04f);
                // shed motes as it goes
                if (Time.time >= nextMote)
                {
                    nextMote = Time.time + 0.015f;
                    Fx.Emit(motes, pos + Random.insideUnitSphere * 0.15f, Random.insideUnitSphere * 0.3f,
                        Random.Range(0.05f, 0.12f), 0.6f,
                        Random.value < 0.6f ? Fx.GardevoirPink : Fx.GardevoirMoonWhite);
                }
                // The burst flag sends every later frame to the else branch, so this runs once.
                if (k >= 1f) Burst();
            }
            else
            {
                // bt runs from 0 to 1 over 0.6 s after the burst; the object is destroyed only
                // once 1.2 s have passed, so it outlasts the fade by another 0.6 s.
                float bt = Mathf.Clamp01((t - burstAt) / 0.6f);
                if (bt >= 1f && t - burstAt > 1.2f) { Destroy(gameObject); return; }
                // the flash and ring blow out to the cast size and fade
                float ease = 1f - (1f - bt) * (1f - bt);
                // ease is an ease-out curve: bt 0.5 already gives 0.75 of the final size.
                if (flash != null)
                {
                    // A scale of 2 × radius makes Unity's unit-diameter sphere reach the cast
                    // radius.
                    flash.localScale = Vector3.one * radius * 2f * ease;
                    Fx.SetColor(flashMat, new Color(Fx.GardevoirMoonWhite.r, Fx.GardevoirMoonWhite.g,
                        Fx.GardevoirMoonWhite.b, 0.55f * (1f - bt)));
                }
                if (shock != null)
                {
                    Fx.SnorlaxCircle(shock, to, radius * 1.3f * ease, 0.02f, t * 5f);
                    Fx.SetLine(shock, Fx.GardevoirPink, 1f - bt, 0.2f);
                }
                // The light jumps from its glide value of 1.5 to 4 at the burst, then fades with
                // bt.
                if (glow != null) glow.intensity = 4f * (1f - bt);
            }
        }

        private void Burst()
        {
            burst = true;
            burstAt = t;
            // The orb and flight ring are only hidden; the burst branch of Update no longer
            // touches them.
            orb.gameObject.SetActive(false);
            ring.gameObject.SetActive(false);
            Fx.PlaySound(impact, to);
            flashMat = Fx.Tinted(new Color(Fx.GardevoirMoonWhite.r, Fx.GardevoirMoonWhite.g,
                Fx.GardevoirMoonWhite.b, 0.55f));
            // Created at 0.1 scale; Update rescales it from the next frame on.
            flash = Fx.Part(transform, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.1f,
                Vector3.zero, flashMat).transform;
            flash.position = to;
            shock = Fx.NewLine(transform, "shock");
            shock.loop = true; shock.positionCount = 40;
            shock.sharedMaterial = Fx.SoftLine;
            // throw a spray of light outward from the impact spot
            for (int i = 0; i < 60; i++)
            {
                Vector3 dir = Random.onUnitSphere;
                // Spray speed is 1.5–4 scaled by max(1, 0.6 × radius), so a radius 5 burst throws
                // three times faster and small bursts are never slowed.
                Fx.Emit(motes, to + dir * 0.2f, dir * Random.Range(1.5f, 4f) * Mathf.Max(1f, radius * 0.6f),
                    Random.Range(0.06f, 0.14f), Random.Range(0.4f, 0.9f),
                    Random.value < 0.5f ? Fx.GardevoirPink : Fx.GardevoirMoonWhite);
            }
            Fx.Shake(to, radius * 3f, 0.4f);
        }

        private void OnDestroy()
        {
            // Removing the handlers keeps the round events from holding on to this destroyed
            // component; flashMat, built in Burst, is destroyed along with it.
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
            if (flashMat != null) Destroy(flashMat);
        }
    }

    // three staggered wavy arcs sweeping out over a cone, the middle one white,
    // with sparkles thrown along it, gone shortly after
    internal class GardevoirVoiceFx : MonoBehaviour
    {
        /// <summary>
        /// Seconds during which sparkles are thrown; the object itself is destroyed at Life + 0.6.
        /// </summary>
        private const float Life = 0.75f;

        private Vector3 origin;
        private Vector3 flat;
        private float range, half;

        private float t;
        private readonly List<LineRenderer> arcs = new List<LineRenderer>();
        private ParticleSystem sparkles;
        private float nextSparkle;

        public void Init(Vector3 origin, Vector3 flat, float range, float half)
        {
            this.origin = origin;
            // A near-zero direction falls back to world forward so the fan still has a heading.
            this.flat = flat.sqrMagnitude > 1e-4f ? flat.normalized : Vector3.forward;
            this.range = range;
            // The half-angle is capped at 85°, so the fan spans at most 170°.
            this.half = Mathf.Min(half, 85f);
            for (int a = 0; a < 3; a++)
            {
                LineRenderer lr = Fx.NewLine(transform, "arc" + a);
                lr.positionCount = 20;
                lr.sharedMaterial = Fx.SoftLine;
                arcs.Add(lr);
            }
            sparkles = Fx.NewParticles(transform, "sparkles", 120, -0.1f);
        }

        private void Update()
        {
            t += Time.deltaTime;
            if (t >= Life + 0.6f) { Destroy(gameObject); return; }

            // Arc a starts 0.12 s after the one before and takes 0.51 s to reach full range, so
            // arc 2 finishes at 0.24 + 0.51 = 0.75, exactly Life.
            for (int a = 0; a < arcs.Count; a++)
            {
                // each arc starts a little behind the one before it
                float k = Mathf.Clamp01((t - a * 0.12f) / 0.51f);
                float len = range * k;
                // Points fan from -half to +half degrees around flat at distance len, rising and
                // falling by 0.08 in a travelling wave.
                for (int i = 0; i < 20; i++)
                {
                    // a wave along its width, not a straight segment
                    float yaw = Mathf.Lerp(-half, half, i / 19f);
                    Vector3 d = Quaternion.Euler(0f, yaw, 0f) * flat;
                    Vector3 p = origin + d * len
                                + Vector3.up * Mathf.Sin(i * 0.6f + t * 18f) * 0.08f;
                    lr(a).SetPosition(i, p);
                }
                // An arc that has not started yet (k 0) is invisible; once moving, it fades as it
                // spreads and reaches 0 at full range.
                float life = k <= 0f ? 0f : 1f - k;
                Fx.SetLine(lr(a), a == 1 ? Fx.GardevoirMoonWhite : Fx.GardevoirPink, life, 0.14f);
            }

            // sparkles thrown out along the swept area
            if (t < Life && Time.time >= nextSparkle)
            {
                // One sparkle every 0.02 s, at a random yaw and no further out than the arcs have
                // had time to sweep, range × t / Life.
                nextSparkle = Time.time + 0.02f;
                float yaw = Random.Range(-half, half);
                Vector3 d = Quaternion.Euler(0f, yaw, 0f) * flat;
                Fx.Emit(sparkles, origin + d * Random.Range(0.3f, range * Mathf.Clamp01(t / Life)),
                    d * 1.5f + Vector3.up * 0.5f, Random.Range(0.04f, 0.1f), 0.5f, Fx.GardevoirPink);
            }
        }

        private LineRenderer lr(int i) { return arcs[i]; }
    }

    // a ring flying from a point to the target, sparkles around the target on
    // arrival, then the ring sinks to the floor, widens and fades
    internal class GardevoirPulseFx : MonoBehaviour
    {
        /// <summary>
        /// Flight time in seconds; it is also passed as the flying ring's radius, which matches the
        /// 0.35 start of the sinking phase so the ring does not jump.
        /// </summary>
        private const float Travel = 0.35f;

        private Vector3 from;
        private Transform target;
        private float t;

        private LineRenderer ring;
        private ParticleSystem ps;
        private bool arrived;
        private float arrivedAt;

        public void Init(Vector3 from, Transform target)
        {
            this.from = from;
            this.target = target;
            ring = Fx.NewLine(transform, "ring");
            ring.loop = true; ring.positionCount = 30;
            ring.sharedMaterial = Fx.SoftLine;
            ps = Fx.NewParticles(transform, "sparkles", 80, -0.1f);
        }

        private void Update()
        {
            t += Time.deltaTime;
            // Losing the target ends the effect at once, in either phase.
            if (target == null) { Destroy(gameObject); return; }
            // aim is recomputed every frame, so the ring follows a target that moves during the
            // flight.
            Vector3 aim = target.position + Vector3.up * 1.1f;
            if (!arrived)
            {
                float k = Mathf.Clamp01(t / Travel);
                Vector3 c = Vector3.Lerp(from, aim, k);
                Vector3 dir = aim - from;
                // A zero-length path falls back to forward so the ring still gets a plane.
                Vector3 face = dir.sqrMagnitude > 1e-4f ? dir.normalized : Vector3.forward;
                Ring(c, face, Travel);
                Fx.SetLine(ring, Fx.GardevoirGreen, 1f, 0.08f);
                if (k >= 1f)
                {
                    arrived = true;
                    arrivedAt = t;
                    // a burst of sparkles around the target on contact
                    for (int i = 0; i < 36; i++)
                    {
                        Vector3 p = target.position + new Vector3(Random.Range(-0.5f, 0.5f),
                            Random.Range(0.2f, 2f), Random.Range(-0.5f, 0.5f));
                        Fx.Emit(ps, p, Vector3.up * Random.Range(0.4f, 1.2f),
                            Random.Range(0.05f, 0.12f), Random.Range(0.6f, 1.1f),
                            Random.value < 0.5f ? Fx.GardevoirGreen : Fx.GardevoirPink);
                    }
                }
                // The flight phase returns here, so the sinking code below first runs on the frame
                // after arrival.
                return;
            }
            // the ring sinks around the target, widening as it fades
            float b = Mathf.Clamp01((t - arrivedAt) / 0.8f);
            // b runs from 0 to 1 over 0.8 s: the ring drops from 1.1 to 0.05 above the target's
            // position and widens from 0.35 to 0.9; the object is destroyed 1.2 s after arrival.
            if (b >= 1f && t - arrivedAt > 1.2f) { Destroy(gameObject); return; }
            Ring(target.position + Vector3.up * Mathf.Lerp(1.1f, 0.05f, b), Vector3.up, Mathf.Lerp(0.35f, 0.9f, b));
            Fx.SetLine(ring, Fx.GardevoirGreen, 1f - b, 0.08f);
        }

        private void Ring(Vector3 c, Vector3 facing, float r)
        {
            // Once facing is up, after arrival, the cross product is zero, so ra becomes world
            // right and rb = up × right = -forward, laying the ring flat.
            Vector3 ra = Vector3.Cross(facing, Vector3.up);
            if (ra.sqrMagnitude < 1e-4f) ra = Vector3.right;
            ra.Normalize();
            Vector3 rb = Vector3.Cross(facing, ra).normalized;
            for (int i = 0; i < 30; i++)
            {
                float a = i / 30f * Mathf.PI * 2f;
                ring.SetPosition(i, c + (ra * Mathf.Cos(a) + rb * Mathf.Sin(a)) * r);
            }
        }
    }

    // a small star floating above the spot with a ring on the floor around it,
    // glow and falling motes, gone once the delay runs out
    internal class GardevoirWishFx : MonoBehaviour
    {
        private Vector3 spot;
        private float delay, radius;
        private float t;

        private LineRenderer star, floor;
        private ParticleSystem ps;
        private Light glow;
        private float nextMote;

        public void Init(Vector3 spot, float delay, float radius)
        {
            this.spot = spot;
            // The delay is floored at 0.1 s because Update divides by it; t / delay then stays
            // below 1, since the object is destroyed when t reaches the delay.
            this.delay = Mathf.Max(0.1f, delay);
            this.radius = radius;
            star = Fx.NewLine(transform, "star");
            star.loop = true; star.positionCount = 10;
            star.sharedMaterial = Fx.SoftLine;
            floor = Fx.NewLine(transform, "floor");
            floor.loop = true; floor.positionCount = 40;
            floor.sharedMaterial = Fx.SoftLine;
            ps = Fx.NewParticles(transform, "motes", 100, 0.05f);
            // may be null
            glow = Fx.AddLight(gameObject, Fx.GardevoirGold, 4f);

            // ends with the round
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        private void Kill()
        {
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            t += Time.deltaTime;
            if (t >= delay) { Destroy(gameObject); return; }
            // k is the fraction of the delay used; the star sinks from 3 to 2.2 above the spot as
            // k nears 1, bobbing by 0.08.
            float k = t / delay;
            Vector3 c = spot + Vector3.up * Mathf.Lerp(3f, 2.2f, k)
                        + Vector3.up * (Mathf.Sin(t * 2.5f) * 0.08f);
            transform.position = c;
            Camera cam = Camera.main;
            // The star is drawn in the camera's right/up plane so it faces the viewer, falling
            // back to world axes when there is no main camera.
            Vector3 right = (cam != null ? cam.transform.right : Vector3.right);
            Vector3 up = (cam != null ? cam.transform.up : Vector3.up);
            // puffiness pulses between 0.6 and 1.0, and the star also grows by up to 40% towards
            // the end.
            float puffiness = 0.8f + Mathf.Sin(t * 9f) * 0.2f;
            Fx.GardevoirStar(star, c, right, up, 0.28f * puffiness * (1f + k * 0.4f), t * 1.5f);
            Fx.SetLine(star, Fx.GardevoirGold, 1f, 0.06f);
            Fx.SnorlaxCircle(floor, spot + Vector3.up * 0.05f, radius, 0f, 0f);
            Fx.SetLine(floor, Fx.GardevoirGold, 0.35f + Mathf.Sin(t * 4f) * 0.15f, 0.06f);
            // The light brightens from 1.2 to 2.7 as the delay runs out.
            if (glow != null) glow.intensity = 1.2f + k * 1.5f;
            if (Time.time >= nextMote)
            {
                nextMote = Time.time + 0.08f;
                Fx.Emit(ps, c + Random.insideUnitSphere * 0.2f,
                    Vector3.down * 0.4f + Random.insideUnitSphere * 0.2f,
                    Random.Range(0.03f, 0.07f), 1.2f, Fx.GardevoirGold);
            }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
        }
    }

    // the light blows out: rays shoot out from where the star was, a shower of
    // dots spreads over the ring and the floor ring widens and fades
    internal class GardevoirGrantFx : MonoBehaviour
    {
        private const float Life = 1.4f;

        private Vector3 spot;
        private float radius;
        private float t;

        private readonly List<LineRenderer> rays = new List<LineRenderer>();
        private readonly List<Vector3> rayDirs = new List<Vector3>();
        private LineRenderer floor;
        private Light glow;

        public void Init(Vector3 spot, float radius)
        {
            this.spot = spot; this.radius = radius;
            // 2.2 above the spot is the height where the wish star ends its sink, so the burst
            // starts where the star was.
            Vector3 src = spot + Vector3.up * 2.2f;
            const int N = 10;
            for (int i = 0; i < N; i++)
            {
                // rays in random directions from the star
                LineRenderer lr = Fx.NewLine(transform, "ray" + i);
                lr.sharedMaterial = Fx.SoftLine;
                rays.Add(lr);
                // Each ray keeps one random direction for its whole life.
                rayDirs.Add(Random.onUnitSphere);
            }
            floor = Fx.NewLine(transform, "floor");
            floor.loop = true; floor.positionCount = 40;
            floor.sharedMaterial = Fx.SoftLine;
            // This shower system is used only in Init, so no field keeps it.
            ParticleSystem ps = Fx.NewParticles(transform, "shower", 140, 0.25f);
            // an initial shower of dots over the ring
            for (int i = 0; i < 120; i++)
            {
                // Each dot starts at 0.3 of a random disc offset and moves with the full offset as
                // its horizontal velocity, plus 0.5–2 upward, so dots placed further out fly
                // outward faster.
                Vector2 c2 = Random.insideUnitCircle * radius;
                Fx.Emit(ps, src + new Vector3(c2.x * 0.3f, 0f, c2.y * 0.3f),
                    new Vector3(c2.x, Random.Range(0.5f, 2f), c2.y),
                    Random.Range(0.05f, 0.1f), Random.Range(0.8f, Life),
                    Random.value < 0.6f ? Fx.GardevoirGold : Fx.GardevoirGreen);
            }
            glow = Fx.AddLight(gameObject, Fx.GardevoirGold, radius * 3f);
            transform.position = src;
        }

        private void Update()
        {
            t += Time.deltaTime;
            float k = Mathf.Clamp01(t / Life);
            if (k >= 1f) { Destroy(gameObject); return; }
            Vector3 src = spot + Vector3.up * 2.2f;
            // Rays grow from 0.3 to 2.3 long in the first 0.3 s and fade out by 0.6 s, well before
            // the floor ring does.
            float open = Mathf.Clamp01(t / 0.3f);
            for (int i = 0; i < rays.Count; i++)
            {
                rays[i].SetPosition(0, src);
                rays[i].SetPosition(1, src + rayDirs[i] * (0.3f + open * 2f));
                Fx.SetLine(rays[i], Fx.GardevoirGold, 1f - Mathf.Clamp01(t / 0.6f), 0.08f);
            }
            // The floor ring widens from 0.8 to 1.2 of the radius while fading to 0 over Life.
            Fx.SnorlaxCircle(floor, spot + Vector3.up * 0.05f, radius * (0.8f + k * 0.4f), 0.02f, t * 3f);
            Fx.SetLine(floor, Fx.GardevoirGreen, 1f - k, 0.15f);
            if (glow != null) glow.intensity = 5f * (1f - k);
        }
    }

    // a patch of pink mist on the floor inside a ring, fades out after its time
    internal class GardevoirMistFx : MonoBehaviour
    {
        private Vector3 spot;
        private float seconds, radius;
        private float t;

        private ParticleSystem mist;
        private LineRenderer edge;
        private float nextPuff;

        public void Init(Vector3 spot, float seconds, float radius)
        {
            this.spot = spot; this.seconds = seconds; this.radius = radius;
            transform.position = spot;
            mist = Fx.NewParticles(transform, "mist", 400, -0.01f);
            edge = Fx.NewLine(transform, "edge");
            edge.loop = true; edge.positionCount = 64;
            edge.sharedMaterial = Fx.SoftLine;

            // also ends with the round
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        private void Kill()
        {
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            t += Time.deltaTime;
            // The object outlasts seconds by 2.5 s: puffs stop at seconds, and the edge ring fades
            // over the first 1 s of that time.
            if (t >= seconds + 2.5f) { Destroy(gameObject); return; }
            bool active = t < seconds;
            // The ring and the puff area grow from 0 to the full radius over the first second.
            float k = Mathf.Clamp01(t / 1f);
            float fade = active ? 1f : 1f - Mathf.Clamp01((t - seconds) / 1f);
            Fx.SnorlaxCircle(edge, spot + Vector3.up * 0.08f, radius * k, 0.03f, t * 0.8f);
            Fx.SetLine(edge, Fx.GardevoirPink, 0.45f * fade, 0.1f);

            // puffs appear anywhere inside the growing ring and drift slowly
            if (active && Time.time >= nextPuff)
            {
                // The puff interval shrinks with size, from 0.05 s down to 0.012 s at radius 12 or
                // more; radius 6 gives about 0.031 s.
                nextPuff = Time.time + Mathf.Lerp(0.05f, 0.012f, Mathf.Clamp01(radius / 12f));
                // Offsets use the current k, so early puffs stay inside the growing ring.
                Vector2 off2 = Random.insideUnitCircle * radius * k;
                Vector3 pos = spot + new Vector3(off2.x, Random.Range(0.05f, 0.45f), off2.y);
                // Puffs are pink lightened 20–60% towards white, with alpha 0.28.
                Color col = Color.Lerp(Fx.GardevoirPink, Color.white, Random.Range(0.2f, 0.6f));
                col.a = 0.28f;
                Fx.Emit(mist, pos, new Vector3(Random.Range(-0.2f, 0.2f), 0.03f, Random.Range(-0.2f, 0.2f)),
                    Random.Range(0.8f, 1.6f), Random.Range(2f, 3.5f), col);
            }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
        }
    }
}
