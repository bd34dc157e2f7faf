/*
 * Five short-lived MonoBehaviour effects draw Snorlax moves with LineRenderers and particle
 * systems built through the Fx helpers: a quake of rings over ground cracks, a yawn bubble that
 * hands off to SnorlaxZsFx, a wake-up sparkle ring, a pawn-keyed block wall and a drum pulse. Each
 * is set up by an Init call (or SnorlaxBlockFx.Begin) after AddComponent. Each then animates in
 * Update from its own accumulated time t and destroys its GameObject when its time, target or fade
 * runs out. All but the wake effect hook RoundEvents.Started and Ended to destroy themselves and
 * unhook in OnDestroy, and SnorlaxBlockFx also keeps a static pawn-to-effect map.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JujutsuWand
{
    /// <summary>Snorlax's Judgment hit: two expanding rings over radiating ground cracks, gone inside ~1.4s.</summary>
    internal class SnorlaxQuakeFx : MonoBehaviour
    {
        /// <summary>
        /// Total lifetime in seconds. It matches the end of the crack fade, which starts at 0.6 s
        /// and lasts 0.8 s (0.6 + 0.8 = 1.4).
        /// </summary>
        private const float Life = 1.4f;
        private Vector3 center;
        private float radius;
        private float t;
        private LineRenderer ring;
        private LineRenderer ring2;
        private readonly List<LineRenderer> cracks = new List<LineRenderer>();

        public void Init(Vector3 at, float radius)
        {
            // Lifted 0.06 above the hit point, and both rings are redrawn around this point every
            // frame.
            center = at + Vector3.up * 0.06f;
            this.radius = radius;
            ring = Fx.NewLine(transform, "ring");
            ring.loop = true; ring.positionCount = 48; ring.sharedMaterial = Fx.SoftLine;
            ring2 = Fx.NewLine(transform, "ring2");
            ring2.loop = true; ring2.positionCount = 48; ring2.sharedMaterial = Fx.SoftLine;

            // Crack count is 8 to 11, because the int overload of Random.Range excludes its upper
            // bound.
            int n = Random.Range(8, 12);
            for (int i = 0; i < n; i++)
            {
                var crack = Fx.NewLine(transform, "crack" + i);
                const int pts = 6;
                crack.positionCount = pts;
                // Each crack gets its own slot of the circle, i/n of a turn, jittered by up to 0.3
                // of a slot either way. With n = 8, crack 2 lands between 1.7/8 and 2.3/8 of a
                // turn.
                float ang = (i + Random.Range(-0.3f, 0.3f)) / n * Mathf.PI * 2f;
                Vector3 dir = new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang));
                Vector3 perp = Vector3.Cross(Vector3.up, dir);
                // Cracks reach 55–95% of the radius, so they end short of the outer ring's full
                // size.
                float len = radius * Random.Range(0.55f, 0.95f);
                for (int p = 0; p < pts; p++)
                {
                    float f = p / (float)(pts - 1);
                    // Points run evenly from the centre (f = 0) to len (f = 1). All but the first
                    // are pushed sideways by up to a sixteenth of len, so every crack starts
                    // exactly at the centre and zigzags outward.
                    Vector3 pos = center + dir * len * f + perp * (p == 0 ? 0f : Random.Range(-0.25f, 0.25f) * len * 0.25f);
                    // Each flat point is passed to Combat.GroundBelow from 0.6 above, and the
                    // result is raised 0.04. Crack placement therefore comes from that call rather
                    // than from the flat plane through the centre.
                    crack.SetPosition(p, Combat.GroundBelow(pos + Vector3.up * 0.6f, null, 1.5f) + Vector3.up * 0.04f);
                }
                // Crack colour and width are set once here, and Update afterwards only rewrites
                // their alpha.
                Fx.SetLine(crack, Fx.SnorlaxCrack, 0.9f, Random.Range(0.06f, 0.12f));
                cracks.Add(crack);
            }

            // These static events keep a reference to Kill, so OnDestroy must unhook both.
            // Otherwise later round events would keep reaching this destroyed instance.
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        private void Kill()
        {
            // Unity's overloaded null test is true for an already destroyed component, so a late
            // event does not call Destroy a second time.
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            t += Time.deltaTime;
            if (Mathf.Clamp01(t / Life) >= 1f) { Destroy(gameObject); return; }
            // The outer ring grows over the first 0.45 s. The inner ring starts 0.12 s later and
            // takes 0.55 s, which staggers the two.
            float p = Mathf.Clamp01(t / 0.45f);
            float q = Mathf.Clamp01((t - 0.12f) / 0.55f);
            // Radius follows the ease-out 1-(1-p)^2. At t = 0.225, p = 0.5 gives 0.75, i.e. 75% of
            // the way from 0.3 to radius, so most growth happens early.
            Fx.SnorlaxCircle(ring, center, Mathf.Lerp(0.3f, radius, 1f - (1f - p) * (1f - p)), 0.03f, t * 6f);
            Fx.SnorlaxCircle(ring2, center, Mathf.Lerp(0.2f, radius * 0.8f, 1f - (1f - q) * (1f - q)), 0.05f, -t * 5f);
            // The outer ring is blended 40% toward white and its alpha term 1-p reaches 0 at 0.45
            // s. Its last argument falls from 0.35 to 0.14 over the same time.
            Fx.SetLine(ring, Color.Lerp(Fx.SnorlaxDust, Color.white, 0.4f), 1f - p, 0.35f * (1f - p * 0.6f));
            Fx.SetLine(ring2, Fx.SnorlaxDust, (1f - q) * 0.8f, 0.25f);
            // Crack alpha stays full until 0.6 s, then falls linearly to 0 at 1.4 s. At t = 1.0 it
            // is 0.5, which becomes 0.45 after the 0.9 factor.
            float a = 1f - Mathf.Clamp01((t - 0.6f) / 0.8f);
            // Only alpha changes; rgb is re-read from SnorlaxCrack each frame.
            foreach (var crack in cracks)
                crack.startColor = crack.endColor = new Color(Fx.SnorlaxCrack.r, Fx.SnorlaxCrack.g, Fx.SnorlaxCrack.b, 0.9f * a);
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
        }
    }

    /// <summary>
    /// Sleep Kidnap: a bubble arcs from the source to the target NPC's head and pops into
    /// drowsy motes; during the sleep delay motes keep rising around the head, then z's
    /// float over it until the sleep ends.
    /// </summary>
    internal class SnorlaxYawnFx : MonoBehaviour
    {
        /// <summary>
        /// Seconds the bubble takes to reach the head. It also marks where the sleep-delay phase
        /// begins, since that phase is measured as t - Travel.
        /// </summary>
        private const float Travel = 0.7f;
        private Vector3 from;
        private uint npcId;
        private float delay;
        private float sleep;
        private float t;
        private Transform bubble;
        private Material bubbleMat;
        private ParticleSystem drowsy;
        private SnorlaxZsFx zs;
        private bool popped;
        private float nextBubble;

        /// <summary>
        /// Timeline after Init: from 0 to Travel the bubble flies, from Travel to Travel+delay
        /// motes rise, then a SnorlaxZsFx runs for sleep seconds. This object lives at most
        /// Travel+delay+sleep+0.5 s.
        /// </summary>
        public void Init(Vector3 from, uint npcId, float delay, float sleep)
        {
            this.from = from;
            this.npcId = npcId;
            this.delay = delay;
            this.sleep = sleep;
            transform.position = from;
            // The bubble material is created per instance, so OnDestroy destroys it.
            bubbleMat = Fx.Tinted(new Color(Fx.SnorlaxDrowsy.r, Fx.SnorlaxDrowsy.g, Fx.SnorlaxDrowsy.b, 0.5f));
            bubble = Fx.Part(transform, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.35f,
                Vector3.zero, bubbleMat).transform;
            drowsy = Fx.NewParticles(transform, "drowsy", 60, -0.08f);
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        private void Kill()
        {
            if (this != null) Destroy(gameObject);
        }

        /// <summary>Head top from the NPC's collider.</summary>
        private Vector3 Head(YAPYAP.NpcBehaviour npc)
        {
            // Fallback height, used when no collider is found or the lookup throws.
            float h = 1.6f;
            try
            {
                var col = npc.GetComponentInChildren<Collider>();
                // Height is the collider top above the NPC origin, clamped to 0.6–4. A top 1.9
                // above the origin gives 1.9, and a top 5 above is capped at 4.
                if (col != null) h = Mathf.Clamp(col.bounds.max.y - npc.transform.position.y, 0.6f, 4f);
            }
            catch (System.Exception) { }
            return npc.transform.position + Vector3.up * (h + 0.2f);
        }

        private void Update()
        {
            t += Time.deltaTime;
            // The NPC is looked up by id every frame, so a missing or killed NPC ends the effect
            // on the next frame.
            var npc = MegumiHelpers.NpcById(npcId);
            if (npc == null || npc.IsKilled || t > Travel + delay + sleep + 0.5f)
            {
                // The z effect lives on its own unparented GameObject, so it must be stopped
                // explicitly before this object goes.
                if (zs != null) zs.Stop();
                Destroy(gameObject);
                return;
            }

            // The head position is recomputed each frame so the bubble, motes and z height follow
            // a moving NPC.
            Vector3 head = Head(npc);
            if (!popped)
            {
                // bubble arcing up from the source to the head, wobbling as it goes
                float k = Mathf.Clamp01(t / Travel);
                Vector3 p = Vector3.Lerp(from, head, k);
                // Adds a sine hump on top of the straight path, peaking 0.8 up at k = 0.5, plus a
                // small sideways wobble at 9 rad/s.
                p += Vector3.up * Mathf.Sin(k * Mathf.PI) * 0.8f + Vector3.right * Mathf.Sin(t * 9f) * 0.08f;
                bubble.position = p;
                bubble.localScale = Vector3.one * (0.3f + Mathf.Sin(t * 12f) * 0.04f);
                // The pop runs once, on the first frame k reaches 1. The bubble is only hidden,
                // and popped sends every later frame past this block.
                if (k >= 1f)
                {
                    popped = true;
                    bubble.gameObject.SetActive(false);
                    for (int i = 0; i < 14; i++)
                        Fx.Emit(drowsy, head, Random.onUnitSphere * 1.5f,
                            Random.Range(0.06f, 0.12f), 0.5f, Fx.SnorlaxDrowsy);
                }
                return;
            }

            // Time since arrival, compared with delay to choose between the mote phase and the z
            // phase.
            float sleeping = t - Travel;
            if (sleeping < delay)
            {
                // sleep delay: motes rising around the head, coming faster
                if (Time.time >= nextBubble)
                {
                    // The mote interval shrinks from 0.35 s to 0.12 s across the delay, about
                    // 0.235 s halfway. Max(0.1, delay) bounds the division for very short delays.
                    nextBubble = Time.time + Mathf.Lerp(0.35f, 0.12f, sleeping / Mathf.Max(0.1f, delay));
                    Fx.Emit(drowsy, head + Random.insideUnitSphere * 0.3f,
                        Vector3.up * Random.Range(0.3f, Travel), Random.Range(0.05f, 0.14f), 1.1f,
                        new Color(Fx.SnorlaxDrowsy.r, Fx.SnorlaxDrowsy.g, Fx.SnorlaxDrowsy.b, Travel));
                }
                return;
            }
            // Created once, on the first frame after the delay. Its height is the head offset from
            // the NPC origin, so it tracks the NPC transform, and it is made without a bubble.
            if (zs == null)
            {
                zs = new GameObject("MOD_SnorlaxYawnZs").AddComponent<SnorlaxZsFx>();
                zs.Init(npc.transform, head.y - npc.transform.position.y, sleep, false);
            }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
            // Frees the material created in Init.
            if (bubbleMat != null) Destroy(bubbleMat);
        }
    }

    /// <summary>Wake-up: sparkles rising around the body and a ring that climbs up it and shrinks.</summary>
    internal class SnorlaxWakeFx : MonoBehaviour
    {
        /// <summary>
        /// Lifetime in seconds. The ring's climb, shrink and fade all derive from p = t / Life.
        /// </summary>
        private const float Life = 1.3f;
        private float t;
        private LineRenderer ring;
        private ParticleSystem ps;
        private Vector3 at;

        public void Init(Vector3 at)
        {
            this.at = at + Vector3.up * 0.05f;
            ring = Fx.NewLine(transform, "ring");
            ring.loop = true; ring.positionCount = 40; ring.sharedMaterial = Fx.SoftLine;
            ps = Fx.NewParticles(transform, "sparkle", 60, -0.15f);
            // All 40 sparkles are emitted at once here, in a band 0.2–0.8 from the point and up to
            // 1.8 high. Update only animates the ring.
            for (int i = 0; i < 40; i++)
            {
                float ang = Random.Range(0f, Mathf.PI * 2f);
                Vector3 pos = at + new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang)) * Random.Range(0.2f, 0.8f)
                    + Vector3.up * Random.Range(0f, 1.8f);
                Fx.Emit(ps, pos, Vector3.up * Random.Range(0.5f, 1.6f), Random.Range(0.05f, 0.14f),
                    Random.Range(0.6f, 1.2f), Fx.SnorlaxHeal);
            }
        }

        private void Update()
        {
            t += Time.deltaTime;
            float p = Mathf.Clamp01(t / Life);
            if (p >= 1f) { Destroy(gameObject); return; }
            // The ring rises 1.6 over the lifetime while its radius shrinks from 0.9 to 0.4. At p
            // = 0.5 it sits 0.8 up with radius 0.65.
            Fx.SnorlaxCircle(ring, at + Vector3.up * p * 1.6f, Mathf.Lerp(0.9f, 0.4f, p), 0.02f, t * 4f);
            Fx.SetLine(ring, Fx.SnorlaxHeal, 1f - p, 0.12f);
        }
    }

    /// <summary>
    /// A ring wall on the ground around the pawn with rising posts, for the block ultimate.
    /// Keyed by pawn so a recast replaces the old wall instead of stacking two.
    /// </summary>
    internal class SnorlaxBlockFx : MonoBehaviour
    {
        /// <summary>
        /// Holds one live wall per pawn. Begin overwrites an existing entry, and OnDestroy removes
        /// an entry only if it still points at that instance.
        /// </summary>
        private static readonly Dictionary<YAPYAP.Pawn, SnorlaxBlockFx> Active = new Dictionary<YAPYAP.Pawn, SnorlaxBlockFx>();

        private YAPYAP.Pawn pawn;
        private float radius;
        private float until;
        private float t;
        /// <summary>
        /// Negative while the wall is running. Finish stores the t at which the 0.4 s fade-out
        /// starts.
        /// </summary>
        private float endAt = -1f;
        private LineRenderer ring;
        private LineRenderer inner;
        private readonly List<LineRenderer> posts = new List<LineRenderer>();

        public static void Begin(YAPYAP.Pawn pawn, float seconds, float radius)
        {
            // Destroy is deferred to the end of the frame, so the old wall's OnDestroy runs after
            // Active already points at the new one. The fx == this test there keeps the new entry
            // in place.
            if (Active.TryGetValue(pawn, out var old) && old != null) Destroy(old.gameObject);
            var fx = new GameObject("MOD_SnorlaxBlock").AddComponent<SnorlaxBlockFx>();
            Active[pawn] = fx;
            fx.Init(pawn, seconds, radius);
        }

        public static void End(YAPYAP.Pawn pawn)
        {
            // pawn is checked first because Dictionary lookups throw on a null key. End only
            // starts the fade; the object removes itself later in Update.
            if (pawn != null && Active.TryGetValue(pawn, out var fx) && fx != null) fx.Finish();
        }

        private void Init(YAPYAP.Pawn pawn, float seconds, float radius)
        {
            this.pawn = pawn;
            this.radius = radius;
            // The extra 0.5 s serves as a fallback end if End is never called.
            until = Time.time + seconds + 0.5f;
            ring = Fx.NewLine(transform, "ring");
            ring.loop = true; ring.positionCount = 56; ring.sharedMaterial = Fx.SoftLine;
            inner = Fx.NewLine(transform, "inner");
            inner.loop = true; inner.positionCount = 56; inner.sharedMaterial = Fx.SoftLine;
            for (int i = 0; i < 10; i++)
            {
                var post = Fx.NewLine(transform, "post" + i);
                post.sharedMaterial = Fx.SoftLine;
                posts.Add(post);
            }
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        private void Finish()
        {
            // Only the first call sets endAt. Update calls Finish every frame once its end
            // condition holds, and this keeps the fade start from moving.
            if (endAt < 0f) endAt = t;
        }

        private void Kill()
        {
            if (this != null) Destroy(gameObject);
        }

        private void Update()
        {
            t += Time.deltaTime;
            if (pawn == null || pawn.IsDead || Time.time >= until) Finish();

            float grow = Mathf.Clamp01(t / 0.35f);
            // fade stays 1 until Finish is called, then falls to 0 over 0.4 s; for example, it is
            // 0.5 at 0.2 s after endAt.
            float fade = endAt >= 0f ? 1f - Mathf.Clamp01((t - endAt) / 0.4f) : 1f;
            if (fade <= 0f) { Destroy(gameObject); return; }

            // If the pawn is gone, the wall stays at its last position, since transform.position
            // followed the pawn on earlier frames.
            Vector3 at = (pawn != null ? pawn.transform.position : transform.position) + Vector3.up * 0.06f;
            transform.position = at;
            // The radius eases out over the first 0.35 s. At t = 0.175, grow is 0.5 and r is 0.75
            // × radius.
            float r = radius * (1f - (1f - grow) * (1f - grow));
            // pulse runs from 0 to 1 with a period of 2π/3 ≈ 2.1 s. It drives ring brightness,
            // inner ring size (86–92% of r) and post height.
            float pulse = Mathf.Sin(t * 3f) * 0.5f + 0.5f;
            Fx.SnorlaxCircle(ring, at, r, 0.01f, t);
            Fx.SnorlaxCircle(inner, at, r * (0.86f + pulse * 0.06f), 0f, 0f);
            Fx.SetLine(ring, Fx.SnorlaxWall, fade * (0.7f + pulse * 0.3f), 0.16f);
            Fx.SetLine(inner, Fx.SnorlaxWall, fade * 0.35f, 0.07f);

            for (int i = 0; i < posts.Count; i++)
            {
                // Posts are evenly spaced around the ring, and the whole set turns at 0.4 rad/s.
                float ang = (i / (float)posts.Count) * Mathf.PI * 2f + t * 0.4f;
                Vector3 foot = at + new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang)) * r;
                posts[i].SetPosition(0, foot);
                // Posts stand 0.7–1.0 tall once grown and rise together with the ring's growth.
                posts[i].SetPosition(1, foot + Vector3.up * (0.7f + pulse * 0.3f) * grow);
                Fx.SetLine(posts[i], Fx.SnorlaxWall, fade * 0.6f, 0.1f);
            }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
            // Removes the map entry only if it still points at this instance.
            if (pawn != null && Active.TryGetValue(pawn, out var fx) && fx == this) Active.Remove(pawn);
        }
    }

    /// <summary>
    /// Drum Flex: a drum pulse around the caster for the transformation window — a red
    /// ground foot, outward pulse rings with each of three beats, and embers
    /// licking up.
    /// </summary>
    internal class SnorlaxDrumFx : MonoBehaviour
    {
        /// <summary>
        /// With BeatGap, this places the three beats at t = 0, 0.35 and 0.70.
        /// </summary>
        private const int Beats = 3;
        private const float BeatGap = 0.35f;
        private YAPYAP.Pawn pawn;
        private float until;
        private float t;
        private int beat;
        private FMODUnity.EventReference sound;
        private ParticleSystem embers;
        private LineRenderer foot;
        private readonly List<LineRenderer> rings = new List<LineRenderer>();
        private readonly List<float> ringBorn = new List<float>();
        private float nextEmber;

        public void Init(YAPYAP.Pawn pawn, float seconds, FMODUnity.EventReference sound)
        {
            this.pawn = pawn;
            this.sound = sound;
            until = Time.time + seconds;
            // Rings, foot and embers are made only when Fx.LineMaterial exists. Without it, beats
            // still play sound and shake, and Update skips every visual.
            if (Fx.LineMaterial != null)
            {
                embers = Fx.NewParticles(transform, "embers", 200, -0.12f);
                foot = Fx.NewLine(transform, "foot");
                foot.loop = true; foot.positionCount = 36; foot.sharedMaterial = Fx.SoftLine;
            }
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
            if (pawn == null || pawn.IsDead || Time.time >= until) { Destroy(gameObject); return; }
            Vector3 p = pawn.transform.position;
            // Chest height scales with the pawn's vertical scale, floored at 0.3. A pawn scaled 2
            // gets 2 above its position, and one scaled 0.1 gets 0.3.
            Vector3 chest = p + Vector3.up * 1f * Mathf.Max(0.3f, pawn.transform.localScale.y);

            // The while loop lets a long frame catch up on every beat it passed. The first beat
            // fires on the first Update, since 0 × BeatGap is 0.
            while (beat < Beats && t >= beat * BeatGap)
            {
                beat++;
                Fx.PlaySound(sound, chest);
                // Camera shake is only for the local player's own pawn, while every client plays
                // the sound.
                if (pawn.isLocalPlayer) Fx.Shake(chest, 3f, BeatGap);
                if (Fx.LineMaterial != null)
                {
                    var ring = Fx.NewLine(transform, "beat");
                    ring.loop = true; ring.positionCount = 40; ring.sharedMaterial = Fx.SoftLine;
                    rings.Add(ring);
                    // rings and ringBorn are parallel lists, matched by index, so they must be
                    // added to and removed from together.
                    ringBorn.Add(t);
                }
            }
            // Walks backward so that RemoveAt does not skip the following ring.
            for (int i = rings.Count - 1; i >= 0; i--)
            {
                float age = t - ringBorn[i];
                if (age > 0.6f)
                {
                    Destroy(rings[i].gameObject);
                    rings.RemoveAt(i);
                    ringBorn.RemoveAt(i);
                    continue;
                }
                float k = age / 0.6f;
                // Each beat ring expands from 0.4 to 2.6 over 0.6 s. At age 0.3 its radius is 1.5
                // and its alpha term is 0.5.
                Fx.SnorlaxCircle(rings[i], chest, Mathf.Lerp(0.4f, 2.6f, k), 0.02f, age * 8f);
                Fx.SetLine(rings[i], Fx.SnorlaxDrumRed, 1f - k, 0.22f * (1f - k * 0.5f));
            }

            if (Fx.LineMaterial == null) return;
            // Perlin noise gives a smooth flicker of roughly 0.6 to 1.0 that modulates the foot
            // ring.
            float flare = 0.6f + Mathf.PerlinNoise(t * 4f, 0.3f) * 0.4f;
            Fx.SnorlaxCircle(foot, p + Vector3.up * 0.05f, 0.7f, 0.06f, t * 3f);
            Fx.SetLine(foot, Fx.SnorlaxDrumRed, flare * 0.7f, 0.08f);
            if (Time.time >= nextEmber)
            {
                // Limits emission to one ember per 0.06 s, about 16 per second at high frame rates
                // and one per frame below that.
                nextEmber = Time.time + 0.06f;
                Vector3 at = p + new Vector3(Random.Range(-0.4f, 0.4f), Random.Range(0.1f, 1.6f), Random.Range(-0.4f, 0.4f));
                // Each ember's colour is a random blend between the drum red and an orange-yellow.
                Color c = Color.Lerp(Fx.SnorlaxDrumRed, new Color(1f, 0.75f, 0.2f), Random.value);
                Fx.Emit(embers, at, Vector3.up * Random.Range(0.5f, 1.2f),
                    Random.Range(0.04f, 0.09f), Random.Range(0.5f, 0.9f), c);
            }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
        }
    }
}
