/*
 * Short-lived combat visuals, each a MonoBehaviour that is set up in Init (or, for the aura, the
 * static Start) and then animated in Update until it destroys its own GameObject. MachampFistFx
 * and MachampCracksFx stay fixed in space. MachampStarsFx, MachampTrailFx and MachampAuraFx follow
 * an NPC, a Transform or a Pawn and end early when that target is gone. Effects built with
 * ToshiroKit.Glow collect their materials in a list and free them in OnDestroy. The stars and the
 * aura subscribe Kill to RoundEvents so a round boundary clears them, and the aura keeps a static
 * registry so a pawn has at most one aura of each kind.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // A glowing fist flies from the caster to the target, then bursts there
    // with a flash, a ring, sparks and a camera shake.
    internal class MachampFistFx : MonoBehaviour
    {
        Vector3 from;
        Vector3 to;
        float t;
        /// <summary>
        /// Flight time in seconds; also reused as the wrist piece's X size and as an argument to
        /// the impact Burst.
        /// </summary>
        const float Travel = 0.12f;
        bool burst;
        readonly List<Material> mats = new List<Material>();

        public void Init(Vector3 from, Vector3 to)
        {
            this.from = from;
            this.to = to;
            transform.position = from;
            Vector3 d = to - from;
            // Faces the flight direction; when the points are within 0.01 units of each other,
            // identity is used instead of looking along a near-zero vector.
            transform.rotation = d.sqrMagnitude > 0.0001f ? Quaternion.LookRotation(d.normalized) : Quaternion.identity;
            // Fist block with knuckles, swept back toward the wrist.
            ToshiroKit.Glow(transform, PrimitiveType.Cube, Vector3.zero, new Vector3(0.45f, 0.4f, 0.35f), Vector3.zero, new Color(1f, 0.5f, 0.15f, 0.8f), mats);
            // Four knuckles at x = -0.15, -0.05, 0.05 and 0.15, pushed forward to z = 0.2.
            for (int i = 0; i < 4; i++)
                ToshiroKit.Glow(transform, PrimitiveType.Cube, new Vector3(-0.15f + i * 0.1f, 0.08f, 0.2f), Vector3.one * 0.13f, Vector3.zero, new Color(1f, 0.85f, 0.5f, 0.9f), mats);
            ToshiroKit.Glow(transform, PrimitiveType.Cube, new Vector3(-0.22f, -0.06f, 0.08f), new Vector3(Travel, 0.1f, 0.2f), new Vector3(0f, -30f, 0f), new Color(1f, 0.7f, 0.35f, 0.85f), mats);
        }

        void Update()
        {
            t += Time.deltaTime;
            if (!burst)
            {
                // Covers the distance in 0.12 s while growing from 0.6 to 1.4; at t = 0.06 it is
                // halfway there at scale 1.0.
                float k = Mathf.Clamp01(t / Travel);
                transform.position = Vector3.Lerp(from, to, k);
                transform.localScale = Vector3.one * Mathf.Lerp(0.6f, 1.4f, k);
                // The impact effects fire once, on the frame k reaches 1, and burst marks that
                // impact as done.
                if (k >= 1f)
                {
                    burst = true;
                    ToshiroKit.Flash(to, 0.9f, new Color(1f, 0.6f, 0.2f, 0.7f), 0.25f);
                    ToshiroKit.Ring(to, 0.2f, 2.2f, Fx.MachampFist, 0.2f, 0.35f, (to - from).normalized);
                    ToshiroKit.Burst(to, 30, 7f, Travel, 0.35f, Fx.MachampFistCore, Fx.MachampFist);
                    Fx.Shake(to, 8f, 0.35f);
                    Destroy(gameObject);
                }
            }
        }

        void OnDestroy()
        {
            // Releases every material the Glow calls added to mats.
            ToshiroKit.FreeMats(mats);
        }
    }

    // Stars that orbit above an NPC's head until it dies or the time runs out.
    internal class MachampStarsFx : MonoBehaviour
    {
        NpcBehaviour npc;
        float until;
        float t;
        readonly List<Transform> stars = new List<Transform>();
        readonly List<Material> mats = new List<Material>();

        public void Init(NpcBehaviour npc, float seconds)
        {
            this.npc = npc;
            // Lifetime is clamped to 0.5–30 s.
            until = Time.time + Mathf.Clamp(seconds, 0.5f, 30f);
            for (int i = 0; i < 4; i++)
            {
                Transform star = new GameObject("star").transform;
                star.SetParent(transform, false);
                // Two quads, one turned 45 degrees, overlap into an eight-pointed star.
                ToshiroKit.Glow(star, PrimitiveType.Quad, Vector3.zero, new Vector3(0.14f, 0.14f, 0.03f), new Vector3(0f, 0f, 45f), new Color(1f, 0.95f, 0.3f, 0.95f), mats);
                ToshiroKit.Glow(star, PrimitiveType.Quad, Vector3.zero, new Vector3(0.14f, 0.14f, 0.03f), new Vector3(0f, 0f, 0f), new Color(1f, 0.85f, 0.2f, 0.95f), mats);
                stars.Add(star);
            }
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        void Kill()
        {
            if (this != null)
                Destroy(gameObject);
        }

        void Update()
        {
            t += Time.deltaTime;
            if (npc == null || npc.IsKilled || Time.time >= until)
            {
                Destroy(gameObject);
                return;
            }
            // Looked up every frame so the height follows the NPC's current collider bounds;
            // without a collider the top falls back to 0.8 above CenterPosition.
            Collider col = npc.GetComponentInChildren<Collider>();
            float top = col != null ? col.bounds.max.y : npc.CenterPosition.y + 0.8f;
            Vector3 center = new Vector3(npc.CenterPosition.x, top + 0.25f, npc.CenterPosition.z);
            for (int i = 0; i < stars.Count; i++)
            {
                // The i * PI/2 offset spaces the four stars 90 degrees apart on an orbit turning
                // at 5 rad/s.
                float a = t * 5f + i * Mathf.PI * 0.5f;
                // Orbit radius 0.45 with a bob of sin(2a) * 0.08 * 0.45, about 0.036 up or down,
                // twice per revolution.
                stars[i].position = center + new Vector3(Mathf.Cos(a), Mathf.Sin(a * 2f) * 0.08f, Mathf.Sin(a)) * 0.45f;
                // Each star spins about Y at 300 degrees per second, offset 40 degrees from its
                // neighbour.
                stars[i].rotation = Quaternion.Euler(0f, t * 300f + i * 40f, 0f);
            }
        }

        void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
            ToshiroKit.FreeMats(mats);
        }
    }

    // Dust trail that follows a target for a limited time; afterwards the
    // remaining particles are left to fade before the object goes away.
    internal class MachampTrailFx : MonoBehaviour
    {
        Transform target;
        float until;
        ParticleSystem ps;

        public void Init(Transform target, float seconds)
        {
            this.target = target;
            // Lifetime is clamped to 0.1–5 s.
            until = Time.time + Mathf.Clamp(seconds, 0.1f, 5f);
            ps = Fx.NewParticles(transform, "trail", 200, 0.2f);
        }

        void Update()
        {
            if (target == null || Time.time >= until)
            {
                if (ps != null)
                    ps.Stop(true, ParticleSystemStopBehavior.StopEmitting);
                // Stopping emission and delaying the Destroy by 1 s lets existing particles fade;
                // disabling the component stops Update, so Destroy is scheduled only once.
                Destroy(gameObject, 1f);
                enabled = false;
                return;
            }
            // Three puffs per frame within 0.5 of a point 0.6 above the target, with color at most
            // 40% of the way from dust toward fist color.
            for (int i = 0; i < 3; i++)
            {
                Fx.Emit(
                    ps,
                    target.position + Vector3.up * 0.6f + Random.insideUnitSphere * 0.5f,
                    Random.insideUnitSphere * 0.6f,
                    Random.Range(0.12f, 0.3f),
                    0.6f,
                    Color.Lerp(Fx.MachampDust, Fx.MachampFist, Random.value * 0.4f)
                );
            }
        }
    }

    // Cracks radiating out on the ground from an impact point, fading out
    // over Life.
    internal class MachampCracksFx : MonoBehaviour
    {
        float t;
        const float Life = 1.6f;
        readonly List<LineRenderer> lines = new List<LineRenderer>();

        public void Init(Vector3 at, float radius)
        {
            transform.position = at;
            int spokes = 7;
            for (int s = 0; s < spokes; s++)
            {
                // Seven evenly spaced spokes, each jittered by up to 0.3 of a spacing, about ±15
                // degrees.
                float angle = (s + Random.Range(-0.3f, 0.3f)) / spokes * Mathf.PI * 2f;
                Vector3 outward = new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle));
                LineRenderer line = Fx.NewLine(transform, "crack");
                line.positionCount = 6;
                // With TransformZ alignment, turning the transform 90 degrees about X points the
                // facing axis along the vertical, so the crack lies flat.
                line.alignment = LineAlignment.TransformZ;
                line.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
                // Starts 0.04 above the impact point so it sits slightly over the surface.
                Vector3 p = at + Vector3.up * 0.04f;
                // Each spoke reaches 70–130% of radius.
                float len = radius * Random.Range(0.7f, 1.3f);
                for (int i = 0; i < 6; i++)
                {
                    line.SetPosition(i, p);
                    Vector3 side = Vector3.Cross(Vector3.up, outward);
                    // Five steps of len / 5 outward, each with sideways jitter of up to 0.25
                    // perpendicular to the spoke, make a jagged line of total reach len.
                    p += outward * (len / 5f) + side * Random.Range(-0.25f, 0.25f);
                }
                // Width tapers from full at the impact point to 15% at the tip.
                line.widthCurve = AnimationCurve.Linear(0f, 1f, 1f, 0.15f);
                lines.Add(line);
            }
        }

        void Update()
        {
            t += Time.deltaTime;
            float fade = Mathf.Clamp01(t / Life);
            foreach (LineRenderer line in lines)
                Fx.SetLine(line, new Color(0.15f, 0.08f, 0.04f, 1f), 1f - fade * fade, 0.12f);
            if (fade >= 1f)
                Destroy(gameObject);
        }
    }

    // Aura of slowly rising rings plus upward sparks around a pawn; fainter
    // and without sparks for the local player in first person. Starting again
    // while one is still up extends the lifetime instead of stacking auras.
    internal class MachampAuraFx : MonoBehaviour
    {
        /// <summary>
        /// Live auras keyed by kind + "#" + the pawn's netId; Start, Stop and OnDestroy all build
        /// or use the same key.
        /// </summary>
        static readonly Dictionary<string, MachampAuraFx> Active = new Dictionary<string, MachampAuraFx>();

        Pawn pawn;
        readonly List<LineRenderer> rings = new List<LineRenderer>();
        string key;
        float until;
        float t;
        float strength;
        Color color;
        ParticleSystem sparks;

        public static void Start(Pawn pawn, string kind, float seconds, Color color, float strength)
        {
            string key = kind + "#" + pawn.netId;
            // A registered aura whose object is already destroyed fails Unity's null check and
            // gets replaced. A live one only has its deadline moved to the later of the two; the
            // new color and strength are ignored, and seconds is not clamped on this path.
            if (Active.TryGetValue(key, out var existing) && existing != null)
            {
                existing.until = Mathf.Max(existing.until, Time.time + seconds);
                return;
            }
            MachampAuraFx fx = new GameObject("MOD_MachampAura_" + kind).AddComponent<MachampAuraFx>();
            fx.pawn = pawn;
            fx.key = key;
            fx.color = color;
            fx.strength = strength;
            // A new aura's lifetime is clamped to 0.5–600 s.
            fx.until = Time.time + Mathf.Clamp(seconds, 0.5f, 600f);
            Active[key] = fx;
            for (int r = 0; r < 3; r++)
            {
                LineRenderer line = Fx.NewLine(fx.transform, "ring");
                line.sharedMaterial = Fx.SoftLine;
                line.loop = true;
                line.positionCount = 32;
                fx.rings.Add(line);
            }
            fx.sparks = Fx.NewParticles(fx.transform, "sparks", 150, -0.2f);
            RoundEvents.Started += fx.Kill;
            RoundEvents.Ended += fx.Kill;
        }

        public static void Stop(Pawn pawn, string kind)
        {
            if (pawn == null)
                return;
            // Destroying the object runs OnDestroy, which removes the registry entry.
            if (Active.TryGetValue(kind + "#" + pawn.netId, out var fx) && fx != null)
                Destroy(fx.gameObject);
        }

        void Kill()
        {
            if (this != null)
                Destroy(gameObject);
        }

        void Update()
        {
            t += Time.deltaTime;
            if (pawn == null || pawn.IsDead || Time.time >= until)
            {
                Destroy(gameObject);
                return;
            }
            Vector3 pos = pawn.transform.position;
            bool firstPerson = pawn.isLocalPlayer && Bones.InFirstPerson(pawn);
            for (int r = 0; r < rings.Count; r++)
            {
                // Each ring climbs from 0.2 to 1.8 over 1 / 0.7 ≈ 1.43 s and then wraps; the r /
                // rings.Count offset spaces the three rings a third of a cycle apart.
                float phase = Mathf.Repeat(t * 0.7f + (float)r / rings.Count, 1f);
                // Rings hug the body and breathe slightly in and out with strength.
                float radius = 0.55f + Mathf.Sin(t * 6f + r) * 0.05f * strength;
                LineRenderer line = rings[r];
                for (int i = 0; i < 32; i++)
                {
                    float a = i / 32f * Mathf.PI * 2f;
                    line.SetPosition(i, pos + new Vector3(Mathf.Cos(a) * radius, 0.2f + phase * 1.6f, Mathf.Sin(a) * radius));
                }
                // sin(phase * PI) is 0 at the bottom and top of the climb and 1 midway, so a ring
                // fades in, peaks at 0.6 * strength (0.15 * strength in first person) and fades
                // out before it wraps.
                Fx.SetLine(line, color, (firstPerson ? 0.15f : 0.6f) * Mathf.Sin(phase * Mathf.PI) * strength, 0.06f);
            }
            // At most one spark per frame, with chance 0.5 * strength; a strength of 2 or more
            // emits one every frame.
            if (!firstPerson && Random.value < 0.5f * strength)
            {
                Fx.Emit(
                    sparks,
                    pos + Vector3.up * Random.Range(0.3f, 1.7f) + Random.insideUnitSphere * 0.4f,
                    Vector3.up * Random.Range(0.5f, 1.5f),
                    Random.Range(0.05f, 0.12f),
                    0.6f,
                    color
                );
            }
        }

        void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
            // Removes the entry only while it still points to this instance, so a destroyed aura
            // cannot drop a newer one registered under the same key.
            if (key != null && Active.TryGetValue(key, out var current) && current == this)
                Active.Remove(key);
        }
    }
}
