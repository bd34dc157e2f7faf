/*
 * Visual effects for four Gengar moves, each built as a MonoBehaviour that creates its line
 * renderers and particle systems up front, animates them every frame from its own accumulated
 * timer t, and destroys its GameObject once its time runs out or the transform it follows is gone.
 * Every effect hooks its Kill to RoundEvents.Started and Ended so that a round change tears it
 * down, and unhooks in OnDestroy. The sleep effect is created through static Begin and End calls
 * and kept in a registry keyed by id, so a repeated call extends the existing effect instead of
 * stacking a second one. The other three are added as components, and Init must run before their
 * first Update because Update reads the objects Init creates.
 */
using System.Collections.Generic;
using FMODUnity;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // ----- sleep: the target nods off — purple z's drift up from their head.
    internal class GengarSleepFx : MonoBehaviour
    {
        /// <summary>
        /// Holds one live sleep effect per id. An entry is removed only by that instance's
        /// OnDestroy.
        /// </summary>
        private static readonly Dictionary<uint, GengarSleepFx> Active = new Dictionary<uint, GengarSleepFx>();
        public static void Begin(uint id, Transform target, float seconds)
        {
            GengarSleepFx old;
            // A repeat call never shortens the effect; the deadline becomes the later of the two.
            // For example, with 3 s left, a new 1 s call keeps the 3 s deadline. New effects end
            // seconds plus 0.5 from now.
            if (Active.TryGetValue(id, out old) && old != null) { old.until = Mathf.Max(old.until, Time.time + seconds + 0.5f); return; }
            var fx = new GameObject("MOD_GengarSleep").AddComponent<GengarSleepFx>();
            fx.id = id; fx.target = target; fx.until = Time.time + seconds + 0.5f;
            Active[id] = fx;
            RoundEvents.Started += fx.Kill; RoundEvents.Ended += fx.Kill;
        }
        /// <summary>
        /// This destroys the effect at once, and OnDestroy then clears the registry entry.
        /// </summary>
        public static void End(uint id) { GengarSleepFx fx; if (Active.TryGetValue(id, out fx) && fx != null) Destroy(fx.gameObject); }

        private uint id;
        private Transform target;
        private float until, next, t;
        private readonly List<LineRenderer> marks = new List<LineRenderer>();
        private readonly List<float> born = new List<float>();

        /// <summary>
        /// The null check uses Unity's overloaded equality, so a round event reaching an already
        /// destroyed component does nothing.
        /// </summary>
        private void Kill() { if (this != null) Destroy(gameObject); }
        private void Update()
        {
            t += Time.deltaTime;
            if (target == null || Time.time >= until) { Destroy(gameObject); return; }
            float head = 2.2f;
            var rend = target.GetComponentInChildren<Renderer>();
            // Head height is the top of the first child renderer's bounds above the pivot plus
            // 0.3, with 1.2 as the minimum and 2.2 when there is no renderer. For example, a
            // bounds top 1.8 above the pivot gives 2.1.
            if (rend != null) head = Mathf.Max(1.2f, rend.bounds.max.y - target.position.y + 0.3f);

            if (t >= next)
            {
                // A new z spawns every 0.8 s. Because next starts at 0, the first z appears on the
                // first frame.
                next = t + 0.8f;
                var z = Fx.NewLine(transform, "z");
                z.sharedMaterial = Fx.SoftLine;
                // The four corners go top-left, top-right, bottom-left, bottom-right, so the open
                // line traces a Z.
                z.positionCount = 4;
                marks.Add(z);
                born.Add(t);
            }
            // The loop walks backwards so that RemoveAt does not skip entries. marks and born are
            // parallel lists and must always be trimmed together.
            for (int i = marks.Count - 1; i >= 0; i--)
            {
                float age = t - born[i];
                var z = marks[i];
                // Each z lives 2.4 s and one spawns every 0.8 s, so roughly three are visible at a
                // time.
                if (age > 2.4f || z == null)
                {
                    if (z != null) Destroy(z.gameObject);
                    marks.RemoveAt(i); born.RemoveAt(i);
                    continue;
                }
                // Size grows from 0.15 at birth to about 0.34 at age 2.4.
                float s = 0.15f + age * 0.08f;
                // Each z rises 0.45 per second above the head and sways sideways on a sine wave
                // whose phase is offset by the list index.
                var o = target.position + Vector3.up * (head + age * 0.45f) + new Vector3(Mathf.Sin(age * 2f + i) * 0.3f, 0f, 0f);
                var cam = Camera.main;
                // The camera's right and up axes keep the Z facing the viewer. World axes are the
                // fallback when no main camera exists.
                var right = cam != null ? cam.transform.right : Vector3.right;
                var up = cam != null ? cam.transform.up : Vector3.up;
                z.SetPosition(0, o - right * s + up * s);
                z.SetPosition(1, o + right * s + up * s);
                z.SetPosition(2, o - right * s - up * s);
                z.SetPosition(3, o + right * s - up * s);
                // Opacity falls linearly from 1 to 0 over the 2.4 s lifetime.
                Fx.SetLine(z, Fx.GengarPink, Mathf.Clamp01(1f - age / 2.4f), 0.04f);
            }
        }
        private void OnDestroy()
        {
            RoundEvents.Started -= Kill; RoundEvents.Ended -= Kill;
            // The entry is removed only if it still maps to this instance, so a newer effect under
            // the same id stays registered.
            GengarSleepFx cur; if (Active.TryGetValue(id, out cur) && cur == this) Active.Remove(id);
        }
    }

    // ----- shadow sneak: pools of shadow at both ends, a streak between them, particles at each pool
    internal class GengarSneakFx : MonoBehaviour
    {
        private Vector3 start, dest;
        private float sink;
        private LineRenderer poolA, poolB, streak;
        private ParticleSystem bits;
        private float t;

        public void Init(Vector3 start, Vector3 dest, float sink)
        {
            // sink is clamped to at least 0.1 because Update divides by it. The whole effect lasts
            // sink plus 1.2 seconds.
            this.start = start; this.dest = dest; this.sink = Mathf.Max(0.1f, sink);
            poolA = Pool("a"); poolB = Pool("b");
            streak = Fx.NewLine(transform, "streak");
            streak.sharedMaterial = Fx.SoftLine;
            bits = Fx.NewParticles(transform, "bits", 200, -0.2f);
            RoundEvents.Started += Kill; RoundEvents.Ended += Kill;
        }
        private LineRenderer Pool(string name)
        {
            var l = Fx.NewLine(transform, name);
            l.sharedMaterial = Fx.SoftLine; l.loop = true; l.positionCount = 28;
            return l;
        }
        private void Kill() { if (this != null) Destroy(gameObject); }
        private void Update()
        {
            t += Time.deltaTime;
            if (t > sink + 1.2f) { Destroy(gameObject); return; }
            // the pool you step in: opens quickly, fades over the sink
            float fa = Mathf.Clamp01(1f - t / (sink + 0.4f));
            // Pool A reaches its full 0.9 radius in one sixth of a second. Its opacity fa reaches
            // zero at sink plus 0.4.
            CharizardKitFx.Circle(poolA, start + Vector3.up * 0.05f, 0.9f * Mathf.Clamp01(t * 6f), Vector3.right, Vector3.forward, 0.12f, t * 6f);
            Fx.SetLine(poolA, Fx.GengarDark, fa, 0.35f);
            // the leap: a streak from pool to pool
            float lt = Mathf.Clamp01(t / sink);
            // The streak's head is at fraction lt of the path, and its tail trails 0.35 of the
            // path behind. The streak turns invisible once lt reaches 1.
            streak.SetPosition(0, Vector3.Lerp(start, dest, Mathf.Max(0f, lt - 0.35f)) + Vector3.up * 0.05f);
            streak.SetPosition(1, Vector3.Lerp(start, dest, lt) + Vector3.up * 0.05f);
            Fx.SetLine(streak, Fx.GengarViolet, lt < 1f ? 0.8f : 0f, 0.4f);
            // ... and the new pool blooms just before it lands
            float fb = t < sink - 0.2f ? 0f : Mathf.Clamp01(1f - (t - sink) / 1.0f);
            // The last argument negates the rotation input used for pool A.
            CharizardKitFx.Circle(poolB, dest + Vector3.up * 0.05f, 0.9f, Vector3.right, Vector3.forward, 0.12f, -t * 6f);
            Fx.SetLine(poolB, Fx.GengarDark, fb, 0.35f);
            // particles rise from the new pool and sink into the old one
            if (fb > 0f && Random.value < 0.6f)
                Fx.Emit(bits, dest + Random.insideUnitSphere * 0.5f + Vector3.up * 0.2f, Vector3.up * Random.Range(1f, 2.5f), 0.08f + Random.value * 0.1f, 0.6f, Fx.GengarViolet);
            // Downward particles at the starting pool are emitted only while the leap is in
            // progress.
            if (t < sink && Random.value < 0.6f)
                Fx.Emit(bits, start + Random.insideUnitSphere * 0.5f + Vector3.up * 0.8f, Vector3.down * Random.Range(1f, 2f), 0.08f + Random.value * 0.1f, 0.5f, Fx.GengarDark);
        }
        private void OnDestroy() { RoundEvents.Started -= Kill; RoundEvents.Ended -= Kill; }
    }

    // ----- curse: a beam from the caster, then a spinning crown of spikes over the target's head, dripping, for its duration
    internal class GengarCurseFx : MonoBehaviour
    {
        private Transform target;
        private float until;
        private LineRenderer[] spikes;
        private ParticleSystem drips;
        private float t;

        public void Init(Pawn caster, Transform target, float seconds)
        {
            this.target = target;
            // The duration is clamped to between 0.5 and 60 seconds. target is dereferenced below,
            // so it must not be null here.
            until = Time.time + Mathf.Clamp(seconds, 0.5f, 60f);
            if (caster != null)
            {
                // The beam and burst are drawn only when a caster is given; the crown appears
                // either way.
                Fx.Beam(caster.transform.position + Vector3.up * 1.2f, target.position + Vector3.up * 1.2f, Fx.GengarDark, 0.12f, 0.6f);
                CharizardKitFx.Burst(caster.transform.position + Vector3.up, 0.8f, Fx.GengarViolet, Fx.GengarDark, 25);
            }
            spikes = new LineRenderer[8];
            for (int i = 0; i < spikes.Length; i++)
            {
                spikes[i] = Fx.NewLine(transform, "spike" + i);
                spikes[i].sharedMaterial = Fx.LineMaterial;
                // The width tapers from full at the first point, on the outer ring, to zero at the
                // inner tip.
                spikes[i].widthCurve = AnimationCurve.Linear(0f, 1f, 1f, 0f);
            }
            drips = Fx.NewParticles(transform, "drips", 120, 0.6f);
            RoundEvents.Started += Kill; RoundEvents.Ended += Kill;
        }
        private void Kill() { if (this != null) Destroy(gameObject); }
        private void Update()
        {
            t += Time.deltaTime;
            if (target == null || Time.time >= until) { Destroy(gameObject); return; }
            float head = 2f;
            var rend = target.GetComponentInChildren<Renderer>();
            // This mirrors the sleep effect's head estimate, but with a 0.4 margin and a default
            // of 2.
            if (rend != null) head = Mathf.Max(1.2f, rend.bounds.max.y - target.position.y + 0.4f);
            var c = target.position + Vector3.up * head;
            for (int i = 0; i < spikes.Length; i++)
            {
                // The eight spikes are evenly spaced around a ring that turns at 0.9 radians per
                // second.
                float ang = i / (float)spikes.Length * Mathf.PI * 2f + t * 0.9f;
                var dir = new Vector3(Mathf.Cos(ang), 0f, Mathf.Sin(ang)) * 0.45f;
                spikes[i].SetPosition(0, c + dir);
                // Each spike runs from radius 0.45 to 0.35 of that radius and 0.35 lower, so it
                // points inward and down toward the head.
                spikes[i].SetPosition(1, c + dir * 0.35f + Vector3.down * 0.35f);
                Fx.SetLine(spikes[i], i % 2 == 0 ? Fx.GengarViolet : Fx.GengarDark, 0.95f, 0.08f);
            }
            if (Random.value < 0.3f)
                Fx.Emit(drips, c + Random.insideUnitSphere * 0.4f, Vector3.down * 0.5f, 0.05f + Random.value * 0.05f, 0.8f, Fx.GengarViolet);
        }
        private void OnDestroy() { RoundEvents.Started -= Kill; RoundEvents.Ended -= Kill; }
    }

    // ----- bond: a pair of spinning loops around the caster for its duration
    internal class GengarBondFx : MonoBehaviour
    {
        private Transform caster;
        private float until;
        private LineRenderer ring, ring2;
        private float t;

        public void Init(Transform caster, float seconds)
        {
            this.caster = caster;
            // The duration is clamped to between 0.5 and 60 seconds. caster is dereferenced just
            // below, so it must not be null.
            until = Time.time + Mathf.Clamp(seconds, 0.5f, 60f);
            ring = Fx.NewLine(transform, "ring");
            ring.sharedMaterial = Fx.SoftLine; ring.loop = true; ring.positionCount = 40;
            ring2 = Fx.NewLine(transform, "ring2");
            ring2.sharedMaterial = Fx.SoftLine; ring2.loop = true; ring2.positionCount = 40;
            CharizardKitFx.Burst(caster.position + Vector3.up, 1f, Fx.GengarPink, Fx.GengarDark, 30);
            RoundEvents.Started += Kill; RoundEvents.Ended += Kill;
        }
        private void Kill() { if (this != null) Destroy(gameObject); }
        private void Update()
        {
            t += Time.deltaTime;
            if (caster == null || Time.time >= until) { Destroy(gameObject); return; }
            var o = caster.position + Vector3.up * 1f;
            // n circles the vertical axis once every 2π seconds with a fixed upward tilt. m is
            // perpendicular to n and horizontal, so the two rings use different tilted axis pairs.
            var n = new Vector3(Mathf.Cos(t), 0.35f, Mathf.Sin(t)).normalized;
            var m = Vector3.Cross(n, Vector3.up).normalized;
            CharizardKitFx.Circle(ring, o, 0.9f, n, m, 0.15f, t * 8f);
            CharizardKitFx.Circle(ring2, o, 0.9f, m, Vector3.up, 0.15f, -t * 8f);
            // Opacity pulses between 0.3 and 0.9.
            float a = 0.6f + 0.3f * Mathf.Sin(t * 6f);
            Fx.SetLine(ring, Fx.GengarViolet, a, 0.06f);
            Fx.SetLine(ring2, Fx.GengarDark, a, 0.06f);
        }
        private void OnDestroy() { RoundEvents.Started -= Kill; RoundEvents.Ended -= Kill; }
    }
}
