/*
 * Psychic effects as MonoBehaviours that advance their own t from Time.deltaTime in Update and
 * destroy their GameObject when finished. The wave sweeps a crescent with trailing copies, asks
 * Combat.FreeDistance for a blocking distance, and spawns two MewtwoRingFx where it reaches that
 * distance; the lash also spawns a MewtwoRingFx at its target. The wave and the dizzy effect
 * subscribe Kill to RoundEvents.Started and Ended in Init and unsubscribe in OnDestroy. The dizzy
 * effect looks up its NPC by id each frame and follows it, and the cone pulse fans seven rays with
 * an arc at their reach.
 */
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// A psychic crescent sweeping from the cast point to its full reach along the
    /// ground, fading out once it arrives. A wall in the way is flashed where it is struck.
    /// </summary>
    internal class MewtwoWaveFx : MonoBehaviour
    {
        /// <summary>
        /// The root starts at from and settles at origin; side is the horizontal unit axis across
        /// dir.
        /// </summary>
        Vector3 from, origin, dir, side;
        /// <summary>
        /// wallAt stays -1 when nothing blocks the path.
        /// </summary>
        float length, speed, wallAt = -1f, t;
        bool flashed, ended;
        float endAt;
        EventReference impact;
        LineRenderer front;
        readonly List<LineRenderer> trail = new List<LineRenderer>();

        public void Init(Vector3 from, Vector3 origin, Vector3 dir, float length, float speed, Transform caster, EventReference impact)
        {
            this.from = from; this.origin = origin; this.dir = dir; this.length = length;
            this.speed = speed; this.impact = impact;
            side = Vector3.Cross(Vector3.up, dir);
            // When dir is vertical the cross product vanishes, so world right is used instead.
            if (side.sqrMagnitude < 0.0001f) side = Vector3.right;
            side.Normalize();

            float d = Combat.FreeDistance(origin, dir, length, 0.25f, caster);
            // A wall counts only when the free distance falls more than 0.5 short of length: with
            // length 10, d = 9.7 is ignored and d = 6 sets wallAt to 6.
            if (d < length - 0.5f) wallAt = d;

            front = Line("front", 24);
            for (int i = 0; i < 3; i++) trail.Add(Line("trail" + i, 20));

            motes = Fx.NewParticles(transform, "motes", 160, -0.05f);
            // These subscriptions are removed in OnDestroy.
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        LineRenderer Line(string name, int n)
        {
            var lr = Fx.NewLine(transform, name);
            lr.positionCount = n; lr.sharedMaterial = Fx.SoftLine;
            return lr;
        }

        /// <summary>
        /// A destroyed Unity object compares equal to null, so a round event arriving after
        /// destruction does nothing.
        /// </summary>
        void Kill() { if (this != null) Destroy(gameObject); }

        float nextMote;
        ParticleSystem motes;

        void Update()
        {
            t += Time.deltaTime;
            // End time is length / speed with speed floored at 1; length 12 at speed 20 gives 0.6
            // s.
            float end = length / Mathf.Max(1f, speed);
            float head = Mathf.Min(length, t * speed);
            // The impact sounds once, at the far end of the reach.
            if (!ended && t >= end)
            {
                ended = true;
                endAt = t;
                Fx.PlaySound(impact, origin + dir * length);
            }
            // After the end, alpha falls from 1 to 0 over 0.35 s, and the object is destroyed at
            // 0.
            float a = ended ? 1f - Mathf.Clamp01((t - endAt) / 0.35f) : 1f;
            if (a <= 0f)
            {
                Destroy(gameObject);
                return;
            }

            // The root slides from from to origin within the first 1/6 s.
            Vector3 root = Vector3.Lerp(from, origin, Mathf.Clamp01(t * 6f));
            Vector3 tip = root + dir * head;
            // Width grows from 0.6 to 2.6 over the first 4 units of reach.
            float w = Mathf.Lerp(0.6f, 2.6f, Mathf.Clamp01(head / 4f));
            Fx.MewtwoArc(front, tip, dir, side, w, 0.45f, 0.08f, t * 14f);
            // The colour swings between pale and pink, one full cycle every 0.5 s.
            Fx.SetLine(front, Color.Lerp(Fx.MewtwoPale, Fx.MewtwoPink, Mathf.PingPong(t * 4f, 1f)), a, 0.28f);

            for (int i = 0; i < trail.Count; i++)
            {
                // Trail i lags 0.9 * (i + 1) behind the head, held at the root until then; alphas
                // are 0.6, 0.45 and 0.3.
                float delay = (i + 1) * 0.9f;
                Vector3 at = root + dir * Mathf.Max(0f, head - delay);
                Fx.MewtwoArc(trail[i], at, dir, side, w * (1f - i * 0.12f), 0.35f, 0.12f, t * 10f + i);
                Fx.SetLine(trail[i], Fx.MewtwoViolet, a * (0.6f - i * 0.15f), 0.18f - i * 0.03f);
            }

            // At most one mote every 0.02 s, and none after the end.
            if (!ended && Time.time >= nextMote)
            {
                nextMote = Time.time + 0.02f;
                Vector3 at = tip + side * Random.Range(-1.2f, 1.2f) + Vector3.up * Random.Range(-0.4f, 0.4f);
                Fx.Emit(motes, at, Random.insideUnitSphere * 0.5f, Random.Range(0.05f, 0.12f), 0.5f,
                    Random.value < 0.5f ? Fx.MewtwoPink : Fx.MewtwoViolet);
            }

            // Fires once: wallAt > 0 excludes the -1 no-wall value, and it waits until the head
            // reaches the wall. One ring faces back 0.1 short of the wall, the other faces forward
            // 0.6 past it.
            if (!flashed && wallAt > 0f && head >= wallAt)
            {
                flashed = true;
                new GameObject("MOD_MewtwoWallFlash").AddComponent<MewtwoRingFx>()
                    .Init(origin + dir * (wallAt - 0.1f), -dir, 1.5f, 0.45f, Fx.MewtwoPink);
                new GameObject("MOD_MewtwoWallFlash").AddComponent<MewtwoRingFx>()
                    .Init(origin + dir * (wallAt + 0.6f), dir, 1.8f, 0.5f, Fx.MewtwoViolet);
            }
        }

        void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
        }
    }

    /// <summary>A soft strike ring that expands and fades.</summary>
    internal class MewtwoRingFx : MonoBehaviour
    {
        Vector3 center, a, b;
        float size, life, t;
        Color color;
        LineRenderer lr;

        public void Init(Vector3 center, Vector3 facing, float size, float life, Color color)
        {
            this.center = center;
            this.size = size;
            this.life = life;
            this.color = color;
            // a is perpendicular to both facing and up, and b to facing and a, so the ring lies
            // across facing; a vertical facing falls back to world right.
            a = Vector3.Cross(facing, Vector3.up);
            if (a.sqrMagnitude < 0.0001f) a = Vector3.right;
            a.Normalize();
            b = Vector3.Cross(facing, a).normalized;
            lr = Fx.NewLine(transform, "ring");
            lr.loop = true;
            lr.positionCount = 32;
            lr.sharedMaterial = Fx.SoftLine;
        }

        void Update()
        {
            t += Time.deltaTime;
            float k = Mathf.Clamp01(t / life);
            if (k >= 1f)
            {
                Destroy(gameObject);
                return;
            }
            // Ease-out radius from 0.2 to size; at k = 0.5 it is three quarters of the way.
            float r = Mathf.Lerp(0.2f, size, 1f - (1f - k) * (1f - k));
            for (int i = 0; i < 32; i++)
            {
                float f = i / 32f * Mathf.PI * 2f;
                lr.SetPosition(i, center + (a * Mathf.Cos(f) + b * Mathf.Sin(f)) * r);
            }
            // Alpha falls linearly to 0 at the end of life.
            Fx.SetLine(lr, color, 1f - k, 0.15f);
        }
    }

    /// <summary>Three orbiting psychic motes and a spiral above a struck target, for the length of the daze.</summary>
    internal class MewtwoDizzyFx : MonoBehaviour
    {
        /// <summary>
        /// The NPC is looked up by id each frame rather than held.
        /// </summary>
        uint npcId;
        float until;
        /// <summary>
        /// The height of 2 is kept unless a collider gives a better one in Init.
        /// </summary>
        float height = 2f, t;
        readonly List<Transform> orbs = new List<Transform>();
        Material mat;
        LineRenderer spiral;

        public void Init(uint npcId, float seconds)
        {
            this.npcId = npcId;
            until = Time.time + seconds;
            // This component creates the material and destroys it in OnDestroy.
            mat = Fx.Tinted(new Color(Fx.MewtwoPink.r, Fx.MewtwoPink.g, Fx.MewtwoPink.b, 0.85f));
            for (int i = 0; i < 3; i++)
                orbs.Add(Fx.Part(transform, PrimitiveType.Sphere, Vector3.zero, Vector3.one * 0.14f, Vector3.zero, mat).transform);
            spiral = Fx.NewLine(transform, "spiral");
            spiral.positionCount = 30;
            spiral.sharedMaterial = Fx.SoftLine;

            var npc = MegumiHelpers.NpcById(npcId);
            if (npc != null)
                try
                {
                    var col = npc.GetComponentInChildren<Collider>();
                    // Height is the top of the first child collider's bounds above the NPC's pivot
                    // plus 0.35, clamped to 0.8–4.5; any exception leaves it at 2.
                    if (col != null) height = Mathf.Clamp(col.bounds.max.y - npc.transform.position.y + 0.35f, 0.8f, 4.5f);
                }
                catch (System.Exception) { }

            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        void Kill() { if (this != null) Destroy(gameObject); }

        void Update()
        {
            t += Time.deltaTime;
            var npc = MegumiHelpers.NpcById(npcId);
            // Ends when the NPC is gone or killed, or when the given seconds have passed in
            // Time.time.
            if (npc == null || npc.IsKilled || Time.time >= until)
            {
                Destroy(gameObject);
                return;
            }
            Vector3 c = npc.transform.position + Vector3.up * height;
            transform.position = c;
            for (int i = 0; i < orbs.Count; i++)
            {
                float f = t * 4f + i * (Mathf.PI * 2f / 3f);
                // Orbs sit 120 degrees apart on a 0.45 circle; since y is scaled too, the bob is
                // 0.08 * 0.45 = 0.036.
                orbs[i].position = c + new Vector3(Mathf.Cos(f), Mathf.Sin(t * 6f + i) * 0.08f, Mathf.Sin(f)) * 0.45f;
            }
            for (int i = 0; i < 30; i++)
            {
                // The spiral makes two turns (4 PI), widening from 0.1 to 0.5, 0.1 below the
                // centre, and turns over time.
                float k = i / 29f;
                float f = k * Mathf.PI * 4f - t * 3f;
                spiral.SetPosition(i, c + new Vector3(Mathf.Cos(f), 0f, Mathf.Sin(f)) * (0.1f + k * 0.4f) + Vector3.down * 0.1f);
            }
            Fx.SetLine(spiral, Fx.MewtwoViolet, 0.6f, 0.04f);
        }

        void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
            if (mat != null) Destroy(mat);
        }
    }

    /// <summary>
    /// A single psychic lash snapping from its source into the target, with a small
    /// ring where it lands, fading over its short life.
    /// </summary>
    internal class MewtwoLashFx : MonoBehaviour
    {
        const float Life = 0.3f;
        Vector3 from, to;
        Vector3 bend;
        float t;
        LineRenderer lr;

        public void Init(Vector3 from, Vector3 to)
        {
            this.from = from;
            this.to = to;
            // The bend lifts the lash 0.4 to 1 upward, plus up to 0.4 in a random direction.
            bend = Vector3.up * Random.Range(0.4f, 1f) + Random.insideUnitSphere * 0.4f;
            lr = Fx.NewLine(transform, "lash");
            lr.positionCount = 12;
            lr.sharedMaterial = Fx.SoftLine;
            // The hit ring is spawned at once, with a random facing and a 0.25 life.
            new GameObject("MOD_MewtwoLashHit").AddComponent<MewtwoRingFx>().Init(to, Random.onUnitSphere, 0.6f, 0.25f, Fx.MewtwoPink);
        }

        void Update()
        {
            t += Time.deltaTime;
            float k = Mathf.Clamp01(t / Life);
            if (k >= 1f)
            {
                Destroy(gameObject);
                return;
            }
            // Snap: the lash streaks to the target in the first third, then holds.
            float e = Mathf.Clamp01(k * 3f);
            for (int i = 0; i < 12; i++)
            {
                // Scaling by e bunches all points at from early on; they reach to at k = 1/3, 0.1
                // s in.
                float f = i / 11f * e;
                // The sine is zero at both ends, so only the middle of the lash bows out by bend.
                Vector3 p = Vector3.Lerp(from, to, f) + bend * Mathf.Sin(f * Mathf.PI);
                lr.SetPosition(i, p);
            }
            Fx.SetLine(lr, Fx.MewtwoPink, 1f - k, 0.1f);
        }
    }

    /// <summary>
    /// A cone of psychic rays from a sweeping strike:
    /// seven tendrils fanning out to the range with an arc at its end.
    /// </summary>
    internal class MewtwoConePulseFx : MonoBehaviour
    {
        const float Life = 0.7f;
        Vector3 origin, flat;
        float range, half, t;
        readonly List<LineRenderer> lines = new List<LineRenderer>();
        LineRenderer arc;

        public void Init(Vector3 origin, Vector3 flat, float range, float half)
        {
            // Rays start 0.3 below the given origin.
            this.origin = origin + Vector3.down * 0.3f;
            this.flat = flat.sqrMagnitude > 0.0001f ? flat.normalized : Vector3.forward;
            this.range = range;
            // Half-angle is capped at 80 degrees, so the fan spans at most 160.
            this.half = Mathf.Min(half, 80f);
            for (int i = 0; i < 7; i++)
            {
                var lr = Fx.NewLine(transform, "ray" + i);
                lr.positionCount = 14;
                lr.sharedMaterial = Fx.SoftLine;
                lines.Add(lr);
            }
            arc = Fx.NewLine(transform, "arc");
            arc.positionCount = 24;
            arc.sharedMaterial = Fx.SoftLine;
        }

        void Update()
        {
            t += Time.deltaTime;
            float k = Mathf.Clamp01(t / Life);
            if (k >= 1f)
            {
                Destroy(gameObject);
                return;
            }
            // Ease-out reach: three quarters of range at k = 0.5.
            float reach = range * (1f - (1f - k) * (1f - k));
            for (int i = 0; i < lines.Count; i++)
            {
                // Rays spread evenly from -half to half; half = 60 gives 20-degree steps.
                float a = Mathf.Lerp(-half, half, i / (float)(lines.Count - 1));
                Vector3 dir = Quaternion.Euler(0f, a, 0f) * flat;
                Vector3 side = Vector3.Cross(Vector3.up, dir);
                for (int j = 0; j < 14; j++)
                {
                    float f = j / 13f;
                    // The sideways wiggle grows from 0 at the origin to 0.18 at the tip and
                    // travels along the ray.
                    lines[i].SetPosition(j, origin + dir * reach * f + side * Mathf.Sin(f * 12f - t * 20f + i) * 0.18f * f);
                }
                Fx.SetLine(lines[i], i % 2 == 0 ? Fx.MewtwoPink : Fx.MewtwoViolet, (1f - k) * 0.8f, 0.07f);
            }
            for (int i = 0; i < 24; i++)
            {
                float a = Mathf.Lerp(-half, half, i / 23f);
                // The arc joins the ray tips across the whole fan at the current reach.
                arc.SetPosition(i, origin + Quaternion.Euler(0f, a, 0f) * flat * reach);
            }
            Fx.SetLine(arc, Fx.MewtwoPale, 1f - k, 0.12f);
        }
    }
}
