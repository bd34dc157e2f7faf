/*
 * Holds four OnePieceAnim effects, each calling Hook during setup and advancing the inherited t
 * every frame, plus a static per-pawn cloud registry. The thunder strike and the puddle run on
 * elapsed time alone and then destroy themselves. The shimmer destroys itself after one second.
 * The compass is kept one per pawn and re-aimed by each Point call. NamiZeusClouds extends an
 * existing cloud rather than stacking another, and Where reads the cloud's position as the
 * lightning origin.
 */
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // One thunderclap of the storm: warning sparks over a spot, then the bolt down, a ring
    // on the ground and the spell's own thunder. Spawned per hit on every machine, so it
    // hooks the round border itself.
    internal class NamiThunderFx : OnePieceAnim
    {
        /// <summary>
        /// Only used for its impact sound at the strike; it may be null.
        /// </summary>
        private OnePieceSpell spell;
        private Vector3 floor;
        private float height;
        private float delay;
        private float radius;
        private OnePieceCloudFx cloud;
        private bool struck;
        private ParticleSystem sparks;

        public void Init(OnePieceSpell spell, Vector3 floor, float height, float delay, float radius)
        {
            Hook();
            this.spell = spell;
            this.floor = floor;
            this.height = height;
            this.delay = delay;
            this.radius = radius;
            // The root sits height above floor, and the bolt is drawn from here down to just above
            // the floor.
            transform.position = floor + Vector3.up * height;
            // The cloud lasts delay + 0.7 s, so it stays past the strike.
            cloud = OnePieceCloudFx.Make(floor, null, height, 0.9f, delay + 0.7f,
                Fx.NamiStormTop, Fx.NamiStormUnder, 0f);
            sparks = Fx.NewParticles(transform, "sparks", 80, 0f);
        }

        private void Update()
        {
            t += Time.deltaTime;
            // After the strike, Update does nothing, and the object is destroyed a second later.
            if (!struck)
            {
                // Little sparks spit out towards the target before it lands.
                if (sparks != null && Random.value < 0.5f)
                {
                    Fx.Emit(sparks, transform.position + Random.insideUnitSphere * 0.6f,
                        Random.insideUnitSphere * 0.6f, Random.Range(0.04f, 0.09f), 0.15f, Fx.NamiBolt);
                }
                // For example, with delay 0.5 the strike happens on the first frame where t
                // reaches 0.5.
                if (t < delay)
                {
                    return;
                }
                struck = true;
                Fx.Thunderbolt(transform.position, floor + Vector3.up * 0.1f);
                OnePieceFx.Burst(floor + Vector3.up * 0.5f, radius, Fx.NamiBolt, Fx.NamiBoltGlow, 40);
                OnePieceFx.Ring(floor, radius * 1.1f, 0.5f, Fx.NamiBoltGlow, 0.12f);
                Fx.Shake(floor, 14f, 0.35f);
                if (spell != null && spell.spellData != null)
                {
                    Fx.PlaySound(spell.spellData.impactEvent, floor);
                }
                // During the one-second delay, the struck flag keeps the strike from repeating.
                Destroy(gameObject, 1.0f);
            }
        }
    }

    // Wide puddle (1.4): a gentle blue seep rising out of the ground, splashing.
    internal class NamiPuddleFx : OnePieceAnim
    {
        private LineRenderer rim;
        private ParticleSystem splash;
        private float radius;
        private float seconds;
        /// <summary>
        /// Fractional splash count carried between frames, so emission keeps an even rate at any
        /// frame rate.
        /// </summary>
        private float acc;

        public void Init(Vector3 floor, float radius, float seconds)
        {
            Hook();
            transform.position = floor + Vector3.up * 0.05f;
            this.radius = radius;
            this.seconds = seconds;
            rim = Fx.NewLine(transform, "rim");
            rim.sharedMaterial = Fx.SoftLine;
            rim.loop = true;
            rim.positionCount = 48;
            splash = Fx.NewParticles(transform, "splash", 200, 1.2f);
        }

        private void Update()
        {
            t += Time.deltaTime;
            // The puddle lives for seconds plus a 0.6 s fade.
            if (t >= seconds + 0.6f)
            {
                Destroy(gameObject);
                return;
            }
            // The rim grows to full radius over the first 0.8 s, and its alpha falls to 0 over the
            // 0.6 s after seconds.
            float grow = Mathf.Clamp01(t / 0.8f);
            float fade = 1f - Mathf.Clamp01((t - seconds) / 0.6f);
            OnePieceFx.Circle(rim, transform.position, radius * grow, Vector3.right, Vector3.forward, 0.03f, t * 2f);
            Fx.SetLine(rim, new Color(0.45f, 0.6f, 0.9f, 1f), 0.6f * fade, 0.08f);
            // Once seconds have passed, only the rim keeps fading and no splashes spawn.
            if (t > seconds)
            {
                return;
            }
            // Gives 30 splashes a second per unit of radius; with radius 2 at 60 fps that adds
            // exactly 1 per frame.
            acc += Time.deltaTime * 30f * radius;
            while (acc >= 1f)
            {
                acc -= 1f;
                // Splashes spawn only within the rim's current grown radius.
                Vector2 fork = Random.insideUnitCircle * radius * grow;
                Vector3 at = transform.position + new Vector3(fork.x, 0f, fork.y);
                Fx.Emit(splash, at, new Vector3(Random.Range(-0.4f, 0.4f), Random.Range(0.8f, 1.6f), Random.Range(-0.4f, 0.4f)),
                    Random.Range(0.03f, 0.06f), 0.25f, new Color(0.7f, 0.82f, 1f, 0.8f));
            }
        }
    }

    // Void Cloak / Dark Mirror: a shimmer bursting out of, or knitting back together at, the
    // body. Own object, since the pawn is moving the whole time.
    internal class NamiShimmerFx : OnePieceAnim
    {
        private readonly List<LineRenderer> rings = new List<LineRenderer>();
        /// <summary>
        /// True spreads the rings from 0.2 out to 1.2; false draws them inward from 1.2 to 0.2.
        /// </summary>
        private bool vanish;

        public void Init(Vector3 at, bool vanish)
        {
            Hook();
            this.vanish = vanish;
            transform.position = at;
            for (int i = 0; i < 3; i++)
            {
                LineRenderer ring = Fx.NewLine(transform, "haze" + i);
                ring.sharedMaterial = Fx.SoftLine;
                ring.loop = true;
                ring.positionCount = 32;
                rings.Add(ring);
            }
            ParticleSystem glints = Fx.NewParticles(transform, "glint", 60, -0.2f);
            // All 30 glints are emitted at once here, between 0.1 and 1.9 above the spot.
            for (int g = 0; g < 30; g++)
            {
                Vector3 p = at + Vector3.up * Random.Range(0.1f, 1.9f) + Random.insideUnitSphere * 0.4f;
                Fx.Emit(glints, p, Random.insideUnitSphere * 0.8f, Random.Range(0.04f, 0.10f),
                    Random.Range(0.4f, 0.8f), Color.Lerp(new Color(1f, 0.85f, 0.55f, 1f), new Color(1f, 1f, 1f, 1f), Random.value));
            }
            // Life is fixed at 1 s; the rings reach zero alpha at 0.8 s and stay invisible for the
            // rest.
            Destroy(gameObject, 1.0f);
        }

        private void Update()
        {
            t += Time.deltaTime;
            float frac = Mathf.Clamp01(t / 0.8f);
            for (int i = 0; i < rings.Count; i++)
            {
                // At t = 0.4, frac is 0.5 and r is 0.7 in either direction.
                float r = vanish ? Mathf.Lerp(0.2f, 1.2f, frac) : Mathf.Lerp(1.2f, 0.2f, frac);
                // Stacks three rings at 0.4, 1.0 and 1.6 above the spot, each with its own phase.
                OnePieceFx.Circle(rings[i], transform.position + Vector3.up * (0.4f + i * 0.6f),
                    r, Vector3.right, Vector3.forward, 0.15f, t * 14f + i * 2f);
                Fx.SetLine(rings[i], new Color(1f, 0.9f, 0.7f, 1f), 0.5f * (1f - frac), 0.04f);
            }
        }
    }

    // Truth Seeker's Orbs: a compass dial held on the caster's chest, the needle swinging
    // towards the sought point.
    internal class NamiCompassFx : OnePieceAnim
    {
        /// <summary>
        /// One compass per pawn; an entry whose compass has been destroyed is replaced on the next
        /// Point.
        /// </summary>
        private static readonly Dictionary<Pawn, NamiCompassFx> Active = new Dictionary<Pawn, NamiCompassFx>();
        private Pawn pawn;
        private Vector3 point;
        private float until;
        private Transform dial;
        private Transform needle;
        private LineRenderer face;
        private Material red;
        private Material white;
        private Material brass;

        // Reuses the pawn's compass if it has one; every call re-aims it and resets its time.
        public static void Point(Pawn pawn, Vector3 point, float seconds)
        {
            NamiCompassFx fx;
            if (!Active.TryGetValue(pawn, out fx) || fx == null)
            {
                fx = new GameObject("MOD_NamiCompass").AddComponent<NamiCompassFx>();
                fx.Init(pawn);
                Active[pawn] = fx;
            }
            fx.point = point;
            // Clamps the time: for example, 0 becomes 0.2 s and 500 becomes 120 s.
            fx.until = Time.time + Mathf.Clamp(seconds, 0.2f, 120f);
        }

        private void Init(Pawn pawn)
        {
            Hook();
            this.pawn = pawn;
            red = OnePieceFx.Solid(new Color(0.9f, 0.15f, 0.12f, 1f), 0.4f);
            white = OnePieceFx.Solid(new Color(0.95f, 0.95f, 0.92f, 1f), 0.2f);
            brass = OnePieceFx.Solid(new Color(0.85f, 0.65f, 0.3f, 1f), 0.15f);
            dial = new GameObject("dial").transform;
            dial.SetParent(transform, false);
            Fx.Part(dial, PrimitiveType.Cylinder, Vector3.zero, new Vector3(0.22f, 0.006f, 0.22f), Vector3.zero, brass);
            needle = new GameObject("needle").transform;
            needle.SetParent(dial, false);
            needle.localPosition = Vector3.up * 0.012f;
            // Red half points the way; white half points back.
            Fx.Part(needle, PrimitiveType.Cube, new Vector3(0f, 0f, 0.05f), new Vector3(0.025f, 0.008f, 0.10f), Vector3.zero, red);
            Fx.Part(needle, PrimitiveType.Cube, new Vector3(0f, 0f, -0.05f), new Vector3(0.025f, 0.008f, 0.10f), Vector3.zero, white);
            Fx.Part(needle, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.022f, Vector3.zero, brass);
            face = Fx.NewLine(dial, "rim");
            face.sharedMaterial = Fx.SoftLine;
            face.loop = true;
            face.positionCount = 28;
            // Sets a default target and one second of life, which Point overwrites straight after
            // Init.
            point = pawn.transform.position + pawn.transform.forward;
            until = Time.time + 1f;
        }

        // Chest height, out in front of the body; the needle eases round towards the point
        // rather than snapping.
        private void LateUpdate()
        {
            t += Time.deltaTime;
            // Once the compass times out it is destroyed, and the next Point builds a new one.
            if (pawn == null || pawn.IsDead || Time.time >= until)
            {
                Destroy(gameObject);
                return;
            }
            // Only the local player's aim direction is used; other pawns' compasses follow their
            // body forward.
            Vector3 front = pawn.isLocalPlayer && pawn.AimDirection.sqrMagnitude > 0.01f
                ? pawn.AimDirection : pawn.transform.forward;
            Vector3 f = DomainHelpers.Flat(front);
            // Falls back to world forward when the flattened direction is nearly zero, so
            // Normalize and the offsets stay defined.
            if (f.sqrMagnitude < 0.0001f)
            {
                f = Vector3.forward;
            }
            f.Normalize();
            // The local player's dial sits ahead of and below the view origin; other pawns' dials
            // sit 1.25 above their feet.
            Vector3 at = pawn.isLocalPlayer
                ? pawn.LookOrigin + f * 0.55f + Vector3.down * 0.32f
                : pawn.transform.position + Vector3.up * 1.25f + f * 0.45f;
            transform.position = at;
            // The dial stays level in world space, so the needle's world rotation alone shows the
            // heading.
            dial.rotation = Quaternion.identity;
            Vector3 want = DomainHelpers.Flat(point - at);
            if (want.sqrMagnitude > 0.0001f)
            {
                Quaternion goal = Quaternion.LookRotation(want.normalized, Vector3.up);
                // At 60 fps each frame covers about a tenth of the remaining angle, so the needle
                // eases in.
                needle.rotation = Quaternion.Slerp(needle.rotation, goal, Time.deltaTime * 6f);
            }
            float bob = Mathf.Sin(t * 3f) * 0.01f;
            dial.localPosition = Vector3.up * bob;
            OnePieceFx.Circle(face, at + Vector3.up * bob, 0.12f, Vector3.right, Vector3.forward, 0f, 0f);
            Fx.SetLine(face, new Color(1f, 0.85f, 0.45f, 1f), 0.7f, 0.01f);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            NamiCompassFx fx;
            // Removes the entry only while it is still this compass.
            if (pawn != null && Active.TryGetValue(pawn, out fx) && fx == this)
            {
                Active.Remove(pawn);
            }
        }
    }

    // Zeus: the little storm cloud over a pawn while Thunder Formation is up, following them.
    internal static class NamiZeusClouds
    {
        /// <summary>
        /// Holds at most one cloud per pawn; an entry for a destroyed cloud stays until Start
        /// replaces it.
        /// </summary>
        private static readonly Dictionary<Pawn, OnePieceCloudFx> Clouds = new Dictionary<Pawn, OnePieceCloudFx>();

        public static void Start(Pawn pawn, float seconds)
        {
            OnePieceCloudFx fx;
            if (Clouds.TryGetValue(pawn, out fx) && fx != null)
            {
                // A repeat Start lengthens the live cloud instead of stacking a second one.
                fx.Extend(seconds);
                return;
            }
            // Passes the pawn's transform so the cloud can follow the pawn, at a height of 3.
            fx = OnePieceCloudFx.Make(pawn.transform.position, pawn.transform, 3f, 1.3f, seconds,
                Fx.NamiStormTop, Fx.NamiStormUnder, 0f);
            if (fx != null)
            {
                Clouds[pawn] = fx;
            }
        }

        // Where the next lightning should come from.
        public static Vector3 Where(Pawn pawn, Vector3 fallback)
        {
            OnePieceCloudFx fx;
            if (pawn != null && Clouds.TryGetValue(pawn, out fx) && fx != null)
            {
                return fx.transform.position;
            }
            // Without a live cloud, the origin is 3 above the pawn, the same height Start uses;
            // the fallback applies only when pawn is null.
            return pawn != null ? pawn.transform.position + Vector3.up * 3f : fallback;
        }
    }
}
