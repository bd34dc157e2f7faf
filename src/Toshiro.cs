/*
 * Builds short-lived ice visuals out of primitives, line renderers and particles: a dragon that
 * flies between two points, an ice cluster and an ice flower that follow an NPC, a ring of rising
 * pillars, a snowfall disc, and a flat path that speeds up the local player. Each component
 * expects Init before its first Update, because Update reads objects that Init creates, such as
 * head, cluster and bloom. Timing comes either from t, summed from Time.deltaTime, or from an
 * absolute Time.time deadline. Five of the components destroy themselves on RoundEvents.Started or
 * Ended and unsubscribe in OnDestroy. Materials made through ToshiroKit.Glow are gathered in a
 * per-component list and freed through ToshiroKit.FreeMats on destroy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// Flies a primitive head from one point to another over a set time on a weaving path, draws a
    /// tapering trail behind it, then bursts at the target, fades the trail and destroys itself.
    /// </summary>
    internal class ToshiroDragonFx : MonoBehaviour
    {
        private Vector3 from, to;
        /// <summary>
        /// travel is the flight time in seconds; t is the time since the first Update.
        /// </summary>
        private float travel, t;
        private Transform head;
        private LineRenderer body, glow;
        private ParticleSystem frost;
        /// <summary>
        /// Set once the head arrives. After that the path stops growing and the trail fades.
        /// </summary>
        private bool done;
        private readonly List<Material> mats = new List<Material>();
        /// <summary>
        /// Gains one sample per flying frame; only the newest Segments samples are drawn.
        /// </summary>
        private readonly List<Vector3> path = new List<Vector3>();
        private const int Segments = 20;

        public void Init(Vector3 from, Vector3 to, float travel)
        {
            this.from = from;
            this.to = to;
            // The lower bound keeps travel above zero, so t / travel in Update is always defined.
            this.travel = Mathf.Clamp(travel, 0.05f, 5f);

            head = new GameObject("head").transform;
            head.SetParent(transform, false);
            // Ice dragon head: skull and snout of ice, horns and glowing eyes.
            ToshiroKit.Glow(head, PrimitiveType.Sphere, Vector3.zero,
                new Vector3(0.45f, 0.38f, 0.9f), Vector3.zero, new Color(0.75f, 0.92f, 1f, 0.85f), mats);
            ToshiroKit.Glow(head, PrimitiveType.Sphere, new Vector3(0f, -0.08f, 0.38f),
                new Vector3(0.28f, 0.16f, 0.5f), Vector3.zero, new Color(0.65f, 0.88f, 1f, 0.85f), mats);
            ToshiroKit.Glow(head, PrimitiveType.Cube, new Vector3(0.14f, 0.2f, -0.3f),
                new Vector3(0.05f, 0.05f, 0.7f), new Vector3(-25, 15, 0), Fx.IceCore, mats);
            ToshiroKit.Glow(head, PrimitiveType.Cube, new Vector3(-0.14f, 0.2f, -0.3f),
                new Vector3(0.05f, 0.05f, 0.7f), new Vector3(-25, -15, 0), Fx.IceCore, mats);
            ToshiroKit.Glow(head, PrimitiveType.Sphere, new Vector3(0.13f, 0.08f, 0.2f),
                Vector3.one * 0.07f, Vector3.zero, new Color(0.2f, 0.5f, 1f, 1f), mats);
            ToshiroKit.Glow(head, PrimitiveType.Sphere, new Vector3(-0.13f, 0.08f, 0.2f),
                Vector3.one * 0.07f, Vector3.zero, new Color(0.2f, 0.5f, 1f, 1f), mats);

            body = Fx.NewLine(transform, "body");
            body.sharedMaterial = Fx.SoftLine;
            // Index 0 is the newest sample at the head, so the line starts narrow at the head, is
            // widest 15% along and tapers to zero at the tail.
            body.widthCurve = new AnimationCurve(
                new Keyframe(0f, 0.15f), new Keyframe(0.15f, 1f), new Keyframe(1f, 0f));
            glow = Fx.NewLine(transform, "glow");
            glow.sharedMaterial = Fx.SoftLine;
            glow.widthCurve = body.widthCurve;
            frost = Fx.NewParticles(transform, "frost", 400, 0.1f);

            // Seeds the trail with the start point so the first frame already has two samples.
            path.Add(from);
        }

        private void Update()
        {
            t += Time.deltaTime;
            // Normalised progress from 0 to 1. For example, travel 0.5 and t 0.25 give a = 0.5.
            float a = Mathf.Clamp01(t / travel);
            Vector3 dir = to - from;
            ToshiroKit.Axes(dir, out var right, out var up);
            // Sideways sway of one and a half sine cycles, damped by (1 - a). At a = 0.5,
            // sin(1.5π) = -1, giving -1 × 0.5 × 0.9 = -0.45 along right.
            float weave = Mathf.Sin(a * Mathf.PI * 3f) * (1f - a) * 0.9f;
            // Adds one vertical sine cycle scaled by 0.4. Both offsets are zero at a = 0 and a =
            // 1, so the head starts exactly at from and ends exactly at to.
            Vector3 pos = Vector3.Lerp(from, to, a) + right * weave + up * Mathf.Sin(a * Mathf.PI * 2f) * (1f - a) * 0.4f;
            if (!done)
            {
                Vector3 step = pos - head.position;
                head.position = pos;
                // Skips the rotation when the head barely moved (under about 0.001 units), where
                // the step direction would be meaningless.
                if (step.sqrMagnitude > 1e-6f) head.rotation = Quaternion.LookRotation(step.normalized, up);
                path.Add(pos);
                for (int i = 0; i < 3; i++)
                    Fx.Emit(frost, pos + UnityEngine.Random.insideUnitSphere * 0.3f,
                        UnityEngine.Random.insideUnitSphere * 0.6f,
                        UnityEngine.Random.Range(0.05f, 0.14f), 0.8f, Color.Lerp(Fx.IceCore, Fx.IceBlue, UnityEngine.Random.value));
            }
            // Trail: newest samples first
            int count = Mathf.Min(Segments, path.Count);
            body.positionCount = count;
            glow.positionCount = count;
            for (int i = 0; i < count; i++)
            {
                // Reads the path backwards so point 0 is the newest sample, matching the width
                // curve.
                Vector3 p = path[path.Count - 1 - i];
                body.SetPosition(i, p);
                glow.SetPosition(i, p);
            }
            // Fades from 1 to 0 over 0.4 s after arrival. For example, t = travel + 0.2 gives life
            // 0.5.
            float life = done ? 1f - Mathf.Clamp01((t - travel) / 0.4f) : 1f;
            Fx.SetLine(body, new Color(0.7f, 0.9f, 1f, 1f), 0.85f * life, 0.45f);
            Fx.SetLine(glow, Fx.IceBlue, 0.35f * life, 1.1f);

            // done makes the arrival burst run only once. The hidden head stops being moved
            // because the flying branch is skipped.
            if (!done && a >= 1f)
            {
                done = true;
                head.gameObject.SetActive(false);
                Fx.IceShatter(to, 1.2f);
                ToshiroKit.Flash(to, 1f, new Color(0.8f, 0.95f, 1f, 0.6f), 0.35f);
                ToshiroKit.Ring(to, 0.3f, 2.8f, Fx.IceBlue, 0.15f, 0.5f, dir.normalized);
            }
            // Removed 0.5 s after arrival, 0.1 s after the trail has gone fully transparent.
            if (done && t >= travel + 0.5f) Destroy(gameObject);
        }

        private void OnDestroy() { ToshiroKit.FreeMats(mats); }
    }

    /// <summary>
    /// Encases an NPC, or a point when there is no NPC, in ice shards sized from its collider. It
    /// follows the NPC and shatters at its deadline or when the NPC is killed.
    /// </summary>
    internal class ToshiroIceFx : MonoBehaviour
    {
        private NpcBehaviour npc;
        /// <summary>
        /// until is an absolute Time.time deadline; t drives the grow-in.
        /// </summary>
        private float until, t;
        private Transform cluster;
        private Vector3 size = Vector3.one;
        private readonly List<Material> mats = new List<Material>();

        public void Init(NpcBehaviour npc, Vector3 at, float seconds)
        {
            this.npc = npc;
            // The duration is clamped to 0.2 to 60 seconds.
            until = Time.time + Mathf.Clamp(seconds, 0.2f, 60f);
            Collider col = npc != null ? npc.GetComponentInChildren<Collider>() : null;
            if (col != null) size = col.bounds.size;
            // Clamps each dimension so very thin or very large colliders still get a usable
            // cluster. For example, 0.3×1.8×0.3 becomes 0.5×1.8×0.5.
            size = new Vector3(Mathf.Clamp(size.x, 0.5f, 3f), Mathf.Clamp(size.y, 0.6f, 4f), Mathf.Clamp(size.z, 0.5f, 3f));
            transform.position = npc != null ? npc.transform.position : at;

            cluster = new GameObject("ice").transform;
            cluster.SetParent(transform, false);
            int shards = 9;
            for (int i = 0; i < shards; i++)
            {
                // Nine shards spaced 40° apart, each jittered by up to ±15°.
                float ang = i / (float)shards * 360f + UnityEngine.Random.Range(-15f, 15f);
                // Shards sit at 45% of the larger horizontal size; the default size of 1 gives
                // 0.45.
                float rad = Mathf.Max(size.x, size.z) * 0.45f;
                Vector3 pos = Quaternion.Euler(0, ang, 0) * Vector3.forward * rad + Vector3.up * UnityEngine.Random.Range(0.1f, size.y * 0.7f);
                float h = UnityEngine.Random.Range(0.5f, 1f) * size.y * 0.9f;
                ToshiroKit.Glow(cluster, PrimitiveType.Cube, pos, new Vector3(0.25f, h, 0.25f) * UnityEngine.Random.Range(0.8f, 1.3f),
                    new Vector3(UnityEngine.Random.Range(-25f, 25f), ang + 45f, UnityEngine.Random.Range(-25f, 25f)), Fx.IceGlass, mats);
            }
            // A translucent block centred at 45% of the height fills the inside of the shard ring.
            ToshiroKit.Glow(cluster, PrimitiveType.Cube, Vector3.up * size.y * 0.45f, new Vector3(size.x * 0.8f, size.y * 0.85f, size.z * 0.8f),
                new Vector3(0, 45, 0), new Color(0.75f, 0.92f, 1f, 0.25f), mats);
            ToshiroKit.Burst(transform.position + Vector3.up * size.y * 0.5f, 20, 2f, 0.1f, 0.5f, Fx.IceCore, Fx.IceBlue);

            // Ends the effect when a round starts or ends; OnDestroy removes both handlers.
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        /// <summary>
        /// Unity's overloaded null check makes a handler left on an already destroyed component do
        /// nothing.
        /// </summary>
        private void Kill() { if (this != null) Destroy(gameObject); }

        private void Update()
        {
            t += Time.deltaTime;
            if (npc != null) transform.position = npc.transform.position;
            // The cluster scales from zero to full size over the first 0.15 s.
            cluster.localScale = Vector3.one * Mathf.Clamp01(t / 0.15f);
            // Without an NPC, only the deadline ends the effect.
            if (Time.time >= until || (npc != null && npc.IsKilled))
            {
                Fx.IceShatter(transform.position + Vector3.up * size.y * 0.5f, size.y);
                Destroy(gameObject);
            }
        }

        private void OnDestroy() { RoundEvents.Started -= Kill; RoundEvents.Ended -= Kill; ToshiroKit.FreeMats(mats); }
    }

    /// <summary>
    /// Raises six ice pillars in a ring on the floor around a point, sized from the NPC's collider.
    /// They grow quickly, then shatter after the clamped duration or when the NPC is killed.
    /// </summary>
    internal class ToshiroPillarsFx : MonoBehaviour
    {
        private NpcBehaviour npc;
        private float seconds, t;
        private readonly List<Transform> pillars = new List<Transform>();
        private readonly List<Material> mats = new List<Material>();
        private float height = 3f;

        public void Init(NpcBehaviour npc, Vector3 at, float seconds)
        {
            this.npc = npc;
            this.seconds = Mathf.Clamp(seconds, 0.3f, 60f);
            Collider col = npc != null ? npc.GetComponentInChildren<Collider>() : null;
            // Ring radius is the larger horizontal extent plus 0.45, clamped to 0.8 to 3. An
            // extent of 0.4 gives 0.85; with no collider the radius is 1.2.
            float ring = col != null ? Mathf.Clamp(Mathf.Max(col.bounds.extents.x, col.bounds.extents.z) + 0.45f, 0.8f, 3f) : 1.2f;
            // Pillar height is the collider height plus 0.8, clamped to 1.8 to 5.
            height = col != null ? Mathf.Clamp(col.bounds.size.y + 0.8f, 1.8f, 5f) : 3f;
            // Placed at the floor below at and never moved afterwards, unlike the effects that
            // follow the NPC.
            transform.position = ToshiroKit.FloorAt(at);

            for (int i = 0; i < 6; i++)
            {
                float ang = i * 60f;
                var pillar = new GameObject("pillar").transform;
                pillar.SetParent(transform, false);
                pillar.localPosition = Quaternion.Euler(0, ang, 0) * Vector3.forward * ring;
                // Each pillar faces its angle with a slight -6° tilt about its local X axis.
                pillar.localRotation = Quaternion.Euler(0, ang, 0) * Quaternion.Euler(-6f, 0, 0);
                // The parts are one unit tall with their base at the pillar origin, so scaling the
                // pillar's Y by height grows it upward from the floor to that height.
                ToshiroKit.Glow(pillar, PrimitiveType.Cube, Vector3.up * 0.5f, new Vector3(0.42f, 1f, 0.42f),
                    new Vector3(0, 0, 0), Fx.IceGlass, mats);
                ToshiroKit.Glow(pillar, PrimitiveType.Cube, Vector3.up * 0.5f, new Vector3(0.42f, 1f, 0.42f),
                    new Vector3(0, 45, 0), new Color(0.75f, 0.92f, 1f, 0.45f), mats);
                ToshiroKit.Glow(pillar, PrimitiveType.Cube, Vector3.up * 1.02f, new Vector3(0.3f, 0.12f, 0.3f),
                    new Vector3(0, 22, 0), Fx.IceCore, mats);
                // Starts nearly flat so nothing shows before Update grows it.
                pillar.localScale = new Vector3(1f, 0.01f, 1f);
                pillars.Add(pillar);
            }
            ToshiroKit.Ring(transform.position + Vector3.up * 0.06f, 0.2f, ring + 1.2f, Fx.IceBlue, 0.15f, 0.5f);
            Fx.Shake(transform.position, 8f, 0.25f);

            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        private void Kill() { if (this != null) Destroy(gameObject); }

        private void Update()
        {
            t += Time.deltaTime;
            if (t >= seconds || (npc != null && npc.IsKilled))
            {
                // Each pillar shatters at its mid-height.
                foreach (var p in pillars) Fx.IceShatter(p.position + Vector3.up * height * 0.5f, 1f);
                Destroy(gameObject);
                return;
            }
            float grow = Mathf.Clamp01(t / 0.18f);
            foreach (var p in pillars)
                p.localScale = new Vector3(1f, Mathf.Max(0.01f, height * (1f - (1f - grow) * (1f - grow))), 1f);
        }

        private void OnDestroy() { RoundEvents.Started -= Kill; RoundEvents.Ended -= Kill; ToshiroKit.FreeMats(mats); }
    }

    /// <summary>
    /// Lays a translucent ice sheet that grows along a direction, sparkles, fades in its last
    /// second, and speeds up the local player while they stand on the grown part.
    /// </summary>
    internal class ToshiroPathFx : MonoBehaviour
    {
        private Vector3 start, fwd, right;
        /// <summary>
        /// until is an absolute deadline; speed is passed to SpeedBoost.Apply.
        /// </summary>
        private float length, width, until, speed, t;
        private Transform sheet;
        private Material mat;
        private ParticleSystem sparkle;

        public void Init(Vector3 start, Vector3 fwd, float length, float width, float seconds, float speed)
        {
            this.start = start;
            this.fwd = fwd.normalized;
            // Only the right axis is kept, for the sideways distance test.
            ToshiroKit.Axes(this.fwd, out right, out var upl);
            this.length = length;
            this.width = width;
            this.speed = speed;
            // The lifetime is clamped to 0.5 to 120 seconds.
            until = Time.time + Mathf.Clamp(seconds, 0.5f, 120f);
            transform.position = start;
            transform.rotation = Quaternion.LookRotation(this.fwd);

            // The visuals are built only when Fx.LineMaterial exists. The player check in Update
            // sits outside the sheet block, so the boost works either way.
            if (Fx.LineMaterial != null)
            {
                mat = Fx.Tinted(new Color(0.7f, 0.9f, 1f, 0.45f));
                sheet = Fx.Part(transform, PrimitiveType.Cube,
                    new Vector3(0f, 0.03f, length * 0.5f), new Vector3(width, 0.04f, 0.01f), Vector3.zero, mat).transform;
                sparkle = Fx.NewParticles(transform, "sparkle", 300, 0f);
            }
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        private void Kill() { if (this != null) Destroy(gameObject); }

        private void Update()
        {
            t += Time.deltaTime;
            float left = until - Time.time;
            if (left <= 0f) { Destroy(gameObject); return; }
            // The sheet reaches full length over 0.35 s. For example, length 6 at t = 0.175 gives
            // along = 3.
            float grow = Mathf.Clamp01(t / 0.35f);
            float along = length * grow;
            if (sheet != null)
            {
                sheet.localScale = new Vector3(width, 0.04f, Mathf.Max(0.01f, along));
                // Local Z follows fwd because the root is rotated to face it. Centring at half of
                // along keeps the near edge at start.
                sheet.localPosition = new Vector3(0f, 0.03f, along * 0.5f);
                // Alpha stays full until the last second, then fades, because left is clamped to
                // 1.
                Fx.SetColor(mat, new Color(0.7f, 0.9f, 1f, 0.45f * Mathf.Clamp01(left)));
                // About 60% of frames emit one sparkle at a random spot on the grown part.
                if (UnityEngine.Random.value < 0.6f)
                    Fx.Emit(sparkle, start + fwd * UnityEngine.Random.Range(0f, along)
                        + right * UnityEngine.Random.Range(-width, width) * 0.5f + Vector3.up * 0.1f,
                        Vector3.up * 0.3f, UnityEngine.Random.Range(0.04f, 0.09f), 0.6f, Fx.IceCore);
            }
            // Buff the local player standing on the path
            Pawn self = Pawn.LocalInstance;
            // Each client checks only its own local player.
            if (self == null || self.IsDead) return;
            Vector3 rel = self.transform.position - start;
            // Projects the offset onto the path axes. rel.y is the raw world height difference.
            float along2 = Vector3.Dot(rel, fwd);
            float side = Vector3.Dot(rel, right);
            // Allows 0.3 beyond either end, 0.2 beyond the half-width and 1.3 vertically. With
            // width 2, for example, |side| may be up to 1.2.
            if (along2 >= -0.3f && along2 <= along + 0.3f && Mathf.Abs(side) <= width * 0.5f + 0.2f && Mathf.Abs(rel.y) < 1.3f)
                SpeedBoost.Apply(self, "ToshiroIcePath", speed, 0.25f);
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Kill; RoundEvents.Ended -= Kill;
            // The sheet and particles go with the GameObject; only the tinted material is
            // destroyed here.
            if (mat != null) Destroy(mat);
        }
    }

    /// <summary>
    /// Drops snow over a disc for a clamped time, then waits two more seconds before destroying
    /// itself.
    /// </summary>
    internal class ToshiroSnowFx : MonoBehaviour
    {
        private Vector3 center;
        private float radius, seconds, t;
        private ParticleSystem snow;

        public void Init(Vector3 center, float radius, float seconds)
        {
            this.center = center;
            this.radius = radius;
            this.seconds = Mathf.Clamp(seconds, 0.2f, 10f);
            snow = Fx.NewParticles(transform, "snow", 900, 0.05f);
            // The ground ring lasts as long as the snowfall.
            ToshiroKit.Ring(center + Vector3.up * 0.06f, radius * 0.2f, radius, new Color(0.8f, 0.95f, 1f, 1f), 0.08f, this.seconds);
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        private void Kill() { if (this != null) Destroy(gameObject); }

        private void Update()
        {
            t += Time.deltaTime;
            if (t < seconds)
            {
                // About 300 flakes per second plus one per frame. At 60 fps this gives round(5) +
                // 1 = 6.
                int n = Mathf.RoundToInt(300f * Time.deltaTime) + 1;
                for (int i = 0; i < n; i++)
                {
                    // Flakes spawn uniformly inside the disc, 2.5 to 3.5 units above the centre,
                    // falling at 1.5 to 2.5 units per second.
                    Vector2 off = UnityEngine.Random.insideUnitCircle * radius;
                    Fx.Emit(snow, center + new Vector3(off.x, UnityEngine.Random.Range(2.5f, 3.5f), off.y),
                        new Vector3(UnityEngine.Random.Range(-0.3f, 0.3f), -UnityEngine.Random.Range(1.5f, 2.5f), UnityEngine.Random.Range(-0.3f, 0.3f)),
                        UnityEngine.Random.Range(0.04f, 0.1f), 1.6f, Color.Lerp(Color.white, Fx.IceCore, UnityEngine.Random.value));
                }
            }
            // The extra 2 s lets the last flakes, with a 1.6 s lifetime, finish falling.
            if (t >= seconds + 2f) Destroy(gameObject);
        }

        private void OnDestroy() { RoundEvents.Started -= Kill; RoundEvents.Ended -= Kill; }
    }

    /// <summary>
    /// Grows a rotating ice flower at about the NPC's mid-height, follows the NPC, and shatters at
    /// the deadline or when the NPC is killed.
    /// </summary>
    internal class ToshiroFlowerFx : MonoBehaviour
    {
        private NpcBehaviour npc;
        private float until, t;
        private float h;
        private Transform bloom;
        private readonly List<Material> mats = new List<Material>();

        public void Init(NpcBehaviour npc, Vector3 at, float seconds)
        {
            this.npc = npc;
            until = Time.time + Mathf.Clamp(seconds, 0.3f, 60f);
            Collider col = npc != null ? npc.GetComponentInChildren<Collider>() : null;
            // Bloom height is 55% of the collider height, clamped to 0.5 to 3; with no collider it
            // is 1.
            h = col != null ? Mathf.Clamp(col.bounds.size.y * 0.55f, 0.5f, 3f) : 1f;
            // Petal reach comes from the larger horizontal extent, clamped to 0.4 to 2.5; with no
            // collider it is 0.8.
            float r = col != null ? Mathf.Clamp(Mathf.Max(col.bounds.extents.x, col.bounds.extents.z), 0.4f, 2.5f) : 0.8f;
            transform.position = npc != null ? npc.transform.position : at;

            bloom = new GameObject("bloom").transform;
            bloom.SetParent(transform, false);
            bloom.localPosition = Vector3.up * h;
            for (int ring = 0; ring < 2; ring++)
            {
                // The outer ring has 8 flatter petals at -35°. The inner ring has 6 steeper petals
                // at -60°, offset by 30°.
                int petals = ring == 0 ? 8 : 6;
                for (int i = 0; i < petals; i++)
                {
                    float ang = i / (float)petals * 360f + ring * 30f;
                    var petal = new GameObject("petal").transform;
                    petal.SetParent(bloom, false);
                    petal.localRotation = Quaternion.Euler(0, ang, 0) * Quaternion.Euler(ring == 0 ? -35f : -60f, 0, 0);
                    // Petals scale with r. At r = 0.8, an outer petal is centred 0.99 out and is
                    // 1.21 long.
                    ToshiroKit.Glow(petal, PrimitiveType.Sphere, new Vector3(0, 0, (r + 0.3f) * (ring == 0 ? 0.9f : 0.55f)),
                        new Vector3(0.38f, 0.05f, (r + 0.3f) * (ring == 0 ? 1.1f : 0.8f)),
                        Vector3.zero, ring == 0 ? Fx.IceGlass : new Color(0.85f, 0.97f, 1f, 0.7f), mats);
                }
            }
            // A translucent core at least 0.5 across.
            ToshiroKit.Glow(bloom, PrimitiveType.Sphere, Vector3.zero, Vector3.one * Mathf.Max(0.5f, r),
                Vector3.zero, new Color(0.75f, 0.92f, 1f, 0.3f), mats);

            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        private void Kill() { if (this != null) Destroy(gameObject); }

        private void Update()
        {
            t += Time.deltaTime;
            if (npc != null) transform.position = npc.transform.position;
            float s = Mathf.Clamp01(t / 0.4f);
            // Ease-out growth over 0.4 s; at s = 0.5 the scale is 0.75.
            bloom.localScale = Vector3.one * (1f - (1f - s) * (1f - s));
            // Spins at 10° per second for as long as the effect lives.
            bloom.localRotation = Quaternion.Euler(0, t * 10f, 0);
            if (Time.time >= until || (npc != null && npc.IsKilled))
            {
                Fx.IceShatter(bloom.position, 1.5f);
                Destroy(gameObject);
            }
        }

        private void OnDestroy() { RoundEvents.Started -= Kill; RoundEvents.Ended -= Kill; ToshiroKit.FreeMats(mats); }
    }
}
