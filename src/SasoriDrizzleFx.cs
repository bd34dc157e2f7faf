/*
 * Builds a wooden puppet beside the caster out of primitive parts, then plays a timed sequence
 * from Update: the puppet grows and raises its arms, sand streams from its hands into a cloud
 * above the target, needles fall from the cloud and sink into the floor, and the puppet bows and
 * disappears. Init must run first, since it sets the timeline values, the materials, the puppet,
 * the threads and the particle systems. All timing is measured by the field t, accumulated from
 * frame deltas. With seconds = 5 the rain runs from 1.1 to 6.1, the puppet leaves at 6.6, and the
 * object is destroyed after 9.1.
 */
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // A puppet appears beside the caster, gathers a cloud over the chosen area and
    // rains needles down onto it for the given time, then vanishes again.
    internal class SasoriDrizzleFx : MonoBehaviour
    {
        /// <summary>
        /// Length of a needle before its random 0.85–1.15 stretch. It is also the height above the
        /// cloud at which a spawned needle is first placed.
        /// </summary>
        private const float SpikeLength = 0.55f;
        /// <summary>
        /// Fall speed in units per second. A tip starting at 2.9 with the floor at 0 reaches its
        /// stop height of -0.12 after (2.9 + 0.12) / 20 ≈ 0.15 s.
        /// </summary>
        private const float FallSpeed = 20f;

        private Pawn caster;
        private Vector3 center;
        private float seconds;
        private float radius;
        private float cloudY;
        /// <summary>
        /// Seconds since the effect started, summed from Time.deltaTime in Update; every phase
        /// boundary is compared against it.
        /// </summary>
        private float t;
        /// <summary>
        /// Delay before needles start falling, set to 1.1 in Init; the rain window is gather to
        /// gather + seconds.
        /// </summary>
        private float gather;
        /// <summary>
        /// Carries fractional needle spawns between frames, so the spawn rate holds even when one
        /// frame's share is below one.
        /// </summary>
        private float spawnAcc;
        /// <summary>
        /// Time.time before which another impact sound is skipped, which limits impact sounds to
        /// one every 0.3 s.
        /// </summary>
        private float nextSound;
        private EventReference impact;

        private Transform puppet;
        private Transform body;
        private Transform armL;
        private Transform armR;
        private Transform foreL;
        private Transform foreR;
        private Transform head;
        private bool puppetGone;
        private Vector3 puppetPos;
        private Quaternion puppetRot;
        /// <summary>
        /// Size factor for the puppet, taken from the caster in Init; it multiplies the puppet's
        /// scale and the heights of the poof and the thread end.
        /// </summary>
        private float puppetH = 1f;

        private ParticleSystem sand;
        private ParticleSystem cloud;
        private ParticleSystem dust;
        private Material spikeMat;

        /// <summary>
        /// Thread 0 runs to the puppet's head, threads 1 and 2 to its left and right hands.
        /// </summary>
        private readonly LineRenderer[] threads = new LineRenderer[3];
        /// <summary>
        /// Pool of needles, reused through the Busy flag and capped at 90 entries in Drop.
        /// </summary>
        private readonly List<Spike> spikes = new List<Spike>();
        /// <summary>
        /// Every material created in Init, so OnDestroy can destroy them.
        /// </summary>
        private readonly List<Material> mats = new List<Material>();

        /// <summary>
        /// Pool entry for one needle. Pos holds its horizontal spot, FloorY the height where it
        /// stops, Born and LandedAt are values of t, and Busy marks an entry in use.
        /// </summary>
        private class Spike
        {
            public Transform T;
            public Vector3 Pos;
            public float FloorY;
            public float Born;
            public bool Landed;
            public float LandedAt;
            public bool Busy;
        }

        public void Init(Pawn caster, Vector3 center, float seconds, float radius, float cloudHeight, EventReference rise, EventReference impact)
        {
            this.caster = caster;
            this.center = center;
            // Duration is clamped to 0.3–60 s and radius to 0.5–20, so the spawn and cloud
            // formulas in Update stay within bounds.
            this.seconds = Mathf.Clamp(seconds, 0.3f, 60f);
            this.radius = Mathf.Clamp(radius, 0.5f, 20f);
            this.impact = impact;
            // The cloud sits at least 1.6 above the target centre, whatever cloudHeight is passed.
            cloudY = center.y + Mathf.Max(1.6f, cloudHeight);
            gather = 1.1f;
            puppetH = caster != null ? SasoriHelpers.Scale(caster) : 1f;

            Material lacquer = Keep(SasoriLook.Wood(SasoriLook.Lacquer, 2f));
            Material wood = Keep(SasoriLook.Wood(SasoriLook.WoodMid, 1.5f));
            Material light = Keep(SasoriLook.Wood(SasoriLook.WoodLight, 1.5f));
            Material pale = Keep(SasoriLook.Wood(SasoriLook.WoodPale, 1f));
            Material metal = Keep(SasoriLook.MetalMat(SasoriLook.Metal, 0.55f));
            Material iron = Keep(SasoriLook.MetalMat(SasoriLook.Iron, 0.45f));
            spikeMat = Keep(SasoriLook.MetalMat(SasoriLook.IronLight, 0.7f));

            // Without a caster, the origin is placed 3 units behind the centre along world
            // forward, so the puppet still has a side to stand on.
            Vector3 origin = caster != null ? caster.transform.position : center - Vector3.forward * 3f;
            Vector3 toward = DomainHelpers.Flat(center - origin);
            // If the caster stands almost on the centre, the flat direction is too short to
            // normalize, so the caster's own flat forward is used instead.
            if (toward.sqrMagnitude < 0.01f)
            {
                toward = caster != null ? DomainHelpers.Flat(caster.transform.forward) : Vector3.forward;
            }
            toward.Normalize();
            // The horizontal perpendicular to the aim direction; each of its two directions is
            // probed at chest height for free space.
            Vector3 side = Vector3.Cross(Vector3.up, toward).normalized;
            Transform ignore = caster != null ? caster.transform : null;
            float clearSide = SasoriLook.Clear(origin + Vector3.up * 1f, side, 2f, ignore);
            float clearOther = SasoriLook.Clear(origin + Vector3.up * 1f, -side, 2f, ignore);
            Vector3 sideDir = clearSide >= clearOther ? side : -side;
            // The puppet stands on the side with the larger Clear result, at that value minus
            // 0.45, clamped to 0.3–1.35. A result of 2 gives 1.55, clamped to 1.35.
            float offset = Mathf.Clamp(Mathf.Max(clearSide, clearOther) - 0.45f, 0.3f, 1.35f);
            puppetPos = origin + sideDir * offset - toward * 0.25f;
            // The ground height is looked up from 1.5 above the chosen spot, ignoring the caster's
            // own transform.
            puppetPos.y = SasoriLook.FloorY(puppetPos + Vector3.up * 1.5f, 4f, ignore);
            Vector3 facing = DomainHelpers.Flat(center - puppetPos);
            puppetRot = Quaternion.LookRotation(facing.sqrMagnitude > 0.01f ? facing.normalized : toward);

            puppet = new GameObject("puppet").transform;
            puppet.SetParent(transform, false);
            puppet.position = puppetPos;
            puppet.rotation = puppetRot;

            body = new GameObject("body").transform;
            body.SetParent(puppet, false);
            SasoriLook.MeshPart(body, SasoriLook.Spike, Vector3.zero, new Vector3(0.55f, 1.15f, 0.55f), Quaternion.identity, lacquer);
            Fx.Part(body, PrimitiveType.Cylinder, new Vector3(0f, 0.04f, 0f), new Vector3(1.16f, 0.03f, 1.16f), Vector3.zero, iron);
            for (int i = 0; i < 3; i++)
            {
                Fx.Part(body, PrimitiveType.Cylinder, new Vector3(0f, 1.08f + i * 0.23f, 0f), new Vector3(0.38f, 0.11f, 0.38f), Vector3.zero, light);
                Fx.Part(body, PrimitiveType.Cylinder, new Vector3(0f, 1.2f + i * 0.23f, 0f), new Vector3(0.42f, 0.015f, 0.42f), Vector3.zero, metal);
            }
            Fx.Part(body, PrimitiveType.Cylinder, new Vector3(0f, 1.78f, 0f), new Vector3(0.1f, 0.38f, 0.1f), new Vector3(0f, 0f, 90f), metal);
            Fx.Part(body, PrimitiveType.Cylinder, new Vector3(0f, 1.88f, 0f), new Vector3(0.1f, 0.07f, 0.1f), Vector3.zero, wood);
            head = Fx.Part(body, PrimitiveType.Sphere, new Vector3(0f, 2.12f, 0f), new Vector3(0.3f, 0.42f, 0.3f), Vector3.zero, pale).transform;
            Fx.Part(body, PrimitiveType.Cube, new Vector3(0f, 2.12f, 0f), new Vector3(0.012f, 0.38f, 0.305f), Vector3.zero, iron);
            armL = Arm(body, -1f, wood, light, metal, iron, out foreL);
            armR = Arm(body, 1f, wood, light, metal, iron, out foreR);
            // Starts almost invisible; UpdatePuppet grows it on the first frame, so it does not
            // show at full size before that.
            puppet.localScale = Vector3.one * 0.01f;

            for (int i = 0; i < threads.Length; i++)
            {
                threads[i] = Fx.NewLine(transform, "thread");
                threads[i].numCapVertices = 0;
                Fx.SetLine(threads[i], SasoriLook.Thread, 0f, 0.012f);
            }

            sand = Fx.NewParticles(transform, "sand", 400, 0f);
            cloud = Fx.NewParticles(transform, "cloud", 700, -0.02f);
            dust = Fx.NewParticles(transform, "dust", 300, 0.25f);

            // When GamePoof returns false, the effect falls back to Fx.Poof at a lower point.
            if (!Fx.GamePoof(puppetPos + Vector3.up * 1.2f * puppetH, 0.7f))
            {
                Fx.Poof(puppetPos + Vector3.up * 0.4f, default(EventReference));
            }
            Fx.PlayQuiet(rise, puppetPos, 0.8f);
        }

        /// <summary>
        /// Builds one arm under the body: a shoulder joint with an upper arm, then a child forearm
        /// 0.55 down, holding a wrist, a palm and three fanned fingers. side is -1 for left and 1
        /// for right. The forearm is returned through fore, so UpdatePuppet can bend it and Hand
        /// can read it.
        /// </summary>
        private static Transform Arm(Transform body, float side, Material wood, Material light, Material metal, Material iron, out Transform fore)
        {
            Transform arm = new GameObject("arm").transform;
            arm.SetParent(body, false);
            arm.localPosition = new Vector3(side * 0.38f, 1.78f, 0f);
            Fx.Part(arm, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.13f, Vector3.zero, metal);
            Fx.Part(arm, PrimitiveType.Cylinder, new Vector3(0f, -0.27f, 0f), new Vector3(0.09f, 0.27f, 0.09f), Vector3.zero, wood);

            fore = new GameObject("fore").transform;
            fore.SetParent(arm, false);
            fore.localPosition = new Vector3(0f, -0.55f, 0f);
            Fx.Part(fore, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.11f, Vector3.zero, metal);
            Fx.Part(fore, PrimitiveType.Cylinder, new Vector3(0f, -0.24f, 0f), new Vector3(0.08f, 0.24f, 0.08f), Vector3.zero, light);
            Fx.Part(fore, PrimitiveType.Cube, new Vector3(0f, -0.53f, 0f), new Vector3(0.13f, 0.16f, 0.09f), Vector3.zero, iron);
            for (int finger = -1; finger <= 1; finger++)
            {
                Fx.Part(fore, PrimitiveType.Cylinder, new Vector3(finger * 0.04f, -0.68f, 0.01f), new Vector3(0.02f, 0.07f, 0.02f), new Vector3(finger * 8f, 0f, 0f), iron);
            }
            return arm;
        }

        private Material Keep(Material m)
        {
            mats.Add(m);
            return m;
        }

        /// <summary>
        /// The point 0.62 below the forearm pivot lies between the palm and the fingertips. If the
        /// forearm is missing, a point 2 above the puppet's base is used instead.
        /// </summary>
        private Vector3 Hand(Transform fore)
        {
            if (fore == null)
            {
                return puppetPos + Vector3.up * 2f;
            }
            return fore.TransformPoint(new Vector3(0f, -0.62f, 0f));
        }

        private void Update()
        {
            float dt = Time.deltaTime;
            t += dt;
            // The puppet stays 0.5 s after the rain ends, so its bow can play out before it
            // vanishes.
            float rainEnd = gather + seconds;
            float leaveAt = rainEnd + 0.5f;
            UpdatePuppet(rainEnd, leaveAt);
            UpdateThreads(leaveAt);

            Vector3 cloudCenter = new Vector3(center.x, cloudY, center.z);

            // Sand flows only while the puppet is present, from 0.4 s until the rain ends: two
            // grains per hand per frame.
            if (!puppetGone && t > 0.4f && t < rainEnd)
            {
                foreach (Transform fore in new Transform[] { foreL, foreR })
                {
                    Vector3 hand = Hand(fore);
                    for (int i = 0; i < 2; i++)
                    {
                        Vector3 target = cloudCenter + Random.insideUnitSphere * radius * 0.4f;
                        float life = Random.Range(0.45f, 0.7f);
                        // Dividing the offset by the lifetime makes a grain, at constant speed,
                        // cover the distance to its target in the cloud just as it expires. Random
                        // jitter is added on top.
                        Fx.Emit(sand, hand + Random.insideUnitSphere * 0.08f, (target - hand) / life + Random.insideUnitSphere * 0.4f,
                            Random.Range(0.06f, 0.12f), life,
                            Color.Lerp(new Color(0.08f, 0.08f, 0.1f, 0.9f), new Color(0.3f, 0.3f, 0.34f, 0.9f), Random.value * 0.4f));
                    }
                }
            }

            if (t > 0.4f && t < rainEnd + 0.4f)
            {
                // Fades in over 0.4–1.1 s and out over the 0.4 s after rainEnd; the product of the
                // two ramps gives the cloud's strength.
                float strength = Mathf.Clamp01((t - 0.4f) / 0.7f) * (1f - Mathf.Clamp01((t - rainEnd) / 0.4f));
                // Puffs per second grow with the cloud's area. With radius 4 that is 88 at full
                // strength, about 1.5 per frame at 60 fps, rounded up to 2. Because of the ceiling
                // and the 0.2 floor, at least one puff is emitted in every frame of the window.
                int count = Mathf.CeilToInt((40f + radius * radius * 3f) * dt * Mathf.Max(0.2f, strength));
                for (int i = 0; i < count; i++)
                {
                    Vector2 offset = Random.insideUnitCircle * radius;
                    Vector3 pos = cloudCenter + new Vector3(offset.x, Random.Range(-0.15f, 0.25f), offset.y);
                    // Velocity is horizontal and tangent to the circle around the cloud centre,
                    // which makes the cloud swirl; about 7% of puffs are small bright glints
                    // instead.
                    Vector3 swirl = Vector3.Cross(Vector3.up, pos - cloudCenter).normalized * Random.Range(0.3f, 1.2f);
                    bool glint = Random.value < 0.07f;
                    Fx.Emit(cloud, pos, swirl + Vector3.up * Random.Range(-0.1f, 0.15f),
                        glint ? Random.Range(0.06f, 0.1f) : Random.Range(0.45f, 0.95f),
                        Random.Range(0.9f, 1.4f),
                        glint ? new Color(0.75f, 0.78f, 0.85f, 0.9f) : new Color(0.07f, 0.07f, 0.09f, 0.62f * Mathf.Max(0.3f, strength)));
                }
            }

            if (t >= gather && t < rainEnd)
            {
                // Spawn rate is 10 + 3·radius needles per second, for example 22 with radius 4.
                spawnAcc += (10f + radius * 3f) * dt;
                while (spawnAcc >= 1f)
                {
                    spawnAcc--;
                    Drop(cloudCenter);
                }
            }

            UpdateSpikes();

            // The object lives 2.5 s after the puppet leaves, so needles already falling can land
            // and sink before everything is removed.
            if (t > leaveAt + 2.5f)
            {
                Destroy(gameObject);
            }
        }

        private void UpdatePuppet(float rainEnd, float leaveAt)
        {
            // Once the puppet has left it is inactive and no longer animated.
            if (puppet == null || puppetGone)
            {
                return;
            }

            float grow = Mathf.Clamp01(t / 0.5f);
            // An eased grow over 0.5 s with a slight overshoot. At grow 0.5 it gives sin(π/4) ·
            // 1.1 ≈ 0.78; from grow 1 on it stays exactly 1.
            float scale = grow < 1f ? Mathf.Sin(grow * Mathf.PI * 0.5f) * (1f + 0.1f * Mathf.Sin(grow * Mathf.PI)) : 1f;
            puppet.localScale = Vector3.one * Mathf.Max(0.01f, scale * puppetH);

            // Arm raise: 0 until 0.3 s, eased up to 1 by 0.9 s, held until the rain ends, then
            // lowered to 0 over 0.4 s.
            float raise = t < 0.3f ? 0f
                : t < 0.9f ? Mathf.SmoothStep(0f, 1f, (t - 0.3f) / 0.6f)
                : t < rainEnd ? 1f
                : 1f - Mathf.Clamp01((t - rainEnd) / 0.4f);
            // During the rain the arms swing ±8°, one arm against the other.
            float sway = t >= gather && t < rainEnd ? Mathf.Sin(t * 5f) * 8f : 0f;

            if (armL != null)
            {
                armL.localRotation = Quaternion.Euler(-150f * raise + sway, 0f, 12f * raise);
            }
            if (armR != null)
            {
                armR.localRotation = Quaternion.Euler(-150f * raise - sway, 0f, -12f * raise);
            }
            if (foreL != null)
            {
                foreL.localRotation = Quaternion.Euler(-20f * raise, 0f, 0f);
            }
            if (foreR != null)
            {
                foreR.localRotation = Quaternion.Euler(-20f * raise, 0f, 0f);
            }

            // After the rain the body bows forward once, peaking at 28° 0.25 s after rainEnd and
            // back to upright at leaveAt.
            float bow = t > rainEnd ? Mathf.Sin(Mathf.Clamp01((t - rainEnd) / 0.5f) * Mathf.PI) * 28f : 0f;
            if (body != null)
            {
                body.localRotation = Quaternion.Euler(bow, 0f, 0f);
            }
            if (head != null)
            {
                head.localRotation = Quaternion.Euler(Mathf.Sin(t * 0.8f) * 4f, Mathf.Sin(t * 0.5f) * 10f, 0f);
            }

            // This branch runs once: puppetGone stops further animation, the sand and the threads,
            // and the puppet is hidden with a poof.
            if (t >= leaveAt)
            {
                puppetGone = true;
                Vector3 poofPos = puppet.position + Vector3.up * 1.2f * puppetH;
                puppet.gameObject.SetActive(false);
                if (!Fx.GamePoof(poofPos, 0.7f))
                {
                    Fx.Poof(poofPos - Vector3.up * 0.8f, default(EventReference));
                }
            }
        }

        private void UpdateThreads(float leaveAt)
        {
            // Threads show only while the puppet is present and the caster is alive, starting
            // after 0.15 s.
            bool show = !puppetGone && caster != null && !caster.IsDead && t > 0.15f;
            // Alpha fades in over 0.15–0.55 s and out over the last 0.3 s before leaveAt.
            float alpha = show ? Mathf.Clamp01((t - 0.15f) / 0.4f) * (1f - Mathf.Clamp01((t - (leaveAt - 0.3f)) / 0.3f)) : 0f;
            Vector3 casterHand = Vector3.zero;
            if (show)
            {
                try
                {
                    // If looking up the caster's hand throws, the threads are hidden for this
                    // frame rather than drawn from the origin.
                    casterHand = Bones.Hand(caster, false);
                }
                catch (System.Exception)
                {
                    show = false;
                }
            }

            for (int i = 0; i < threads.Length; i++)
            {
                LineRenderer line = threads[i];
                if (line == null)
                {
                    continue;
                }
                if (!show || alpha <= 0.01f)
                {
                    line.enabled = false;
                    continue;
                }
                line.enabled = true;
                Vector3 end = i == 0
                    ? (head != null ? head.position + Vector3.up * 0.2f * puppetH : puppetPos)
                    : Hand(i == 1 ? foreL : foreR);
                // Each thread's start is raised by 0.02 per index, so the three lines do not
                // overlap exactly at the hand.
                line.SetPosition(0, casterHand + Vector3.up * 0.02f * i);
                line.SetPosition(1, end);
                // The phase offset i makes each thread's flicker differ.
                Fx.SetLine(line, SasoriLook.Thread, alpha * (0.55f + 0.2f * Mathf.Sin(t * 6f + i)), 0.012f);
            }
        }

        private void Drop(Vector3 cloudCenter)
        {
            Spike spike = null;
            // The first idle needle in the pool is reused. A new one is made only when none is
            // idle, and nothing spawns once 90 exist.
            foreach (Spike s in spikes)
            {
                if (!s.Busy)
                {
                    spike = s;
                    break;
                }
            }
            if (spike == null)
            {
                if (spikes.Count >= 90)
                {
                    return;
                }
                GameObject go = SasoriLook.MeshPart(transform, SasoriLook.Spike, Vector3.zero, Vector3.one, Quaternion.identity, spikeMat);
                spike = new Spike { T = go.transform };
                spikes.Add(spike);
            }

            Vector2 offset = Random.insideUnitCircle * radius;
            Vector3 pos = new Vector3(cloudCenter.x + offset.x, cloudY - 0.1f, cloudCenter.z + offset.y);
            // The floor under the needle is searched over a range that grows with the cloud's
            // height above the centre, plus 2.5.
            spike.FloorY = SasoriLook.FloorY(pos, cloudY - center.y + 2.5f, caster != null ? caster.transform : null);
            spike.Pos = pos;
            // Born is stored so UpdateSpikes can compute the fall from elapsed time rather than
            // from per-frame steps.
            spike.Born = t;
            spike.Landed = false;
            spike.Busy = true;
            spike.T.gameObject.SetActive(true);
            spike.T.position = pos + Vector3.up * SpikeLength;
            // The 180° pitch turns the needle upside down, with a random yaw and a tilt of up to
            // ±6°.
            spike.T.rotation = Quaternion.Euler(180f, Random.Range(0f, 360f), Random.Range(-6f, 6f));
            float width = Random.Range(0.055f, 0.085f);
            spike.T.localScale = new Vector3(width, SpikeLength * Random.Range(0.85f, 1.15f), width);
        }

        private void UpdateSpikes()
        {
            foreach (Spike spike in spikes)
            {
                if (!spike.Busy || spike.T == null)
                {
                    continue;
                }

                if (!spike.Landed)
                {
                    // The tip height follows the needle's age; once it passes FloorY - 0.12 it is
                    // clamped there, so every needle ends slightly buried.
                    float tipY = cloudY - 0.1f - (t - spike.Born) * FallSpeed;
                    float stopY = spike.FloorY - 0.12f;
                    if (tipY <= stopY)
                    {
                        tipY = stopY;
                        spike.Landed = true;
                        spike.LandedAt = t;
                        Vector3 ground = new Vector3(spike.Pos.x, spike.FloorY, spike.Pos.z);
                        for (int i = 0; i < 4; i++)
                        {
                            Fx.Emit(dust, ground + Vector3.up * 0.05f, Random.insideUnitSphere * 1.2f + Vector3.up * 1.4f,
                                Random.Range(0.08f, 0.18f), Random.Range(0.35f, 0.6f), new Color(0.12f, 0.12f, 0.14f, 0.85f));
                        }
                        // Landing dust is emitted for every needle, but the sound is limited by
                        // wall-clock time.
                        if (Time.time >= nextSound)
                        {
                            nextSound = Time.time + 0.3f;
                            Fx.PlayQuiet(impact, ground, 0.22f);
                        }
                    }
                    // The transform sits one scaled length above the tip height, so the tip ends
                    // up at tipY.
                    spike.T.position = new Vector3(spike.Pos.x, tipY + spike.T.localScale.y, spike.Pos.z);
                }
                else
                {
                    float age = t - spike.LandedAt;
                    // A landed needle stays still for 1 s, then sinks over 0.35 s; when left
                    // reaches 0 it is hidden and returned to the pool.
                    if (age > 1f)
                    {
                        float left = 1f - Mathf.Clamp01((age - 1f) / 0.35f);
                        if (left <= 0f)
                        {
                            spike.Busy = false;
                            spike.T.gameObject.SetActive(false);
                        }
                        else
                        {
                            Vector3 scale = spike.T.localScale;
                            // Each frame multiplies the length by a factor between 0.92 and 1 that
                            // shrinks with left. Its height is then set again so the tip stays at
                            // the same buried depth while the needle sinks.
                            spike.T.localScale = new Vector3(scale.x, Mathf.Max(0.01f, scale.y * (0.92f + 0.08f * left)), scale.z);
                            if (Random.value < 0.08f)
                            {
                                Fx.Emit(dust, new Vector3(spike.Pos.x, spike.FloorY + 0.05f, spike.Pos.z), Random.insideUnitSphere * 0.4f + Vector3.up * 0.4f,
                                    0.08f, 0.4f, new Color(0.14f, 0.14f, 0.16f, 0.8f));
                            }
                            spike.T.position = new Vector3(spike.Pos.x, spike.FloorY - 0.12f + spike.T.localScale.y, spike.Pos.z);
                        }
                    }
                }
            }
        }

        private void OnDestroy()
        {
            // Frees the materials Init created, since destroying the GameObject does not destroy
            // them.
            foreach (Material m in mats)
            {
                if (m != null)
                {
                    Destroy(m);
                }
            }
        }
    }
}
