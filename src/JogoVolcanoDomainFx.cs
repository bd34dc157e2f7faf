/*
 * Plays a volcano inside a domain, centred on one point. Init clamps radius and duration and
 * builds slabs buried below the rim, a crust disc, glowing crack lines, lava pools, ash and ember
 * particles and a light. Update raises the slabs, spreads the crust and pools, pulses the glows
 * and emits particles. A ramp called end then sinks and shrinks everything, and the object
 * destroys itself 1.3 s past duration. A static dictionary keeps one instance per id: Register
 * ends an earlier one, EndEarly shortens the current one, and OnDestroy removes only its own
 * entry. EndSoon also shortens the linked DomainFx by reflecting on its private fields.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using FMODUnity;
using UnityEngine;

namespace JujutsuWand
{
    // A volcano erupting inside a domain projection.
    internal class JogoVolcanoDomainFx : MonoBehaviour
    {
        public DomainFx Dome;                 // the projection itself, ends early along with the volcano
        /// <summary>
        /// Holds at most one entry per id. An entry can point to a destroyed object, so every read
        /// checks it against null.
        /// </summary>
        static readonly Dictionary<int, JogoVolcanoDomainFx> Active = new Dictionary<int, JogoVolcanoDomainFx>();
        /// <summary>
        /// Either FieldInfo is null if DomainFx has no such field. EndSoon handles both cases.
        /// </summary>
        static readonly FieldInfo DomeDuration = typeof(DomainFx).GetField("duration", BindingFlags.NonPublic | BindingFlags.Instance);
        static readonly FieldInfo DomeTime = typeof(DomainFx).GetField("t", BindingFlags.NonPublic | BindingFlags.Instance);
        int id;
        Vector3 center;
        float radius;
        /// <summary>
        /// EndSoon can lower this while the effect runs, which moves the end ramp earlier.
        /// </summary>
        float duration;
        float t;

        Transform floor;                      // crust disc that the slabs push out of
        readonly List<Slab> slabs = new List<Slab>();
        readonly List<LineRenderer> cracks = new List<LineRenderer>();
        readonly List<Transform> pools = new List<Transform>();   // lava pools inside the circle
        readonly List<float> poolSize = new List<float>();
        readonly List<Material> mats = new List<Material>();
        Material rockMat, seamMat, crustMat, poolMat;
        ParticleSystem ash, embers;
        Light glow;

        public static void Register(int id, JogoVolcanoDomainFx fx)
        {
            if (fx == null) return;
            fx.id = id;
            JogoVolcanoDomainFx old;
            // An earlier instance under the same id is wound down over about 1.5 s instead of
            // vanishing at once.
            if (Active.TryGetValue(id, out old) && old != null && old != fx) old.EndSoon();
            Active[id] = fx;
        }

        public static void EndEarly(int id)
        {
            JogoVolcanoDomainFx fx;
            if (Active.TryGetValue(id, out fx) && fx != null) fx.EndSoon();
            // Clears the entry even when the stored instance is already gone.
            Active.Remove(id);
        }

        // The projection finishes what it has started, then the volcano subsides.
        void EndSoon()
        {
            // Only shortens the run. At t = 5 with duration 10, duration becomes 5.2, and end then
            // climbs from 0 to 1 over the next 1.2 s. Destruction follows at 6.5.
            if (t < duration - 0.2f) duration = t + 0.2f;
            if (Dome == null) return;
            try
            {
                // The dome's own clock counts as 0 when the field is missing. Its duration is cut
                // to at most 0.8 s past that time.
                float dt = DomeTime != null ? (float)DomeTime.GetValue(Dome) : 0f;
                if (DomeDuration != null)
                    DomeDuration.SetValue(Dome, Mathf.Min((float)DomeDuration.GetValue(Dome), dt + 0.8f));
                else Destroy(Dome.gameObject);
            }
            catch (Exception)
            {
                // Any reflection or cast failure falls back to destroying the dome outright.
                if (Dome != null) Destroy(Dome.gameObject);
            }
        }

        public void Init(Vector3 center, float radius, float duration)
        {
            this.center = center;
            // The radius clamp bounds the slab count and the light range. The duration clamp
            // bounds the lifetime to between 2.3 s and 121.3 s.
            this.radius = Mathf.Clamp(radius, 3f, 40f);
            this.duration = Mathf.Clamp(duration, 1f, 120f);
            transform.position = center;

            rockMat = JogoLook.Rock(mats);
            seamMat = JogoLook.Lava(mats, 2.2f);        // seams on the slabs glow
            crustMat = Fx.Solid(new Color(0.24f, 0.07f, 0.03f, 1f), 0.5f, false);
            mats.Add(crustMat);
            poolMat = JogoLook.Lava(mats, 2f);          // lava pools inside the circle glow

            // The crust breaks apart into slabs around the rim.
            int count = Mathf.Clamp(Mathf.RoundToInt(this.radius * 2.2f), 16, 44);
            for (int i = 0; i < count; i++)
            {
                // Jitters each slab by up to a quarter of its slot, so spacing stays roughly even
                // around the rim.
                float a = (i + UnityEngine.Random.Range(-0.25f, 0.25f)) / count * Mathf.PI * 2f;
                Vector3 outward = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a));
                Vector3 side = Vector3.Cross(Vector3.up, outward);
                // Radius 14 gives a factor of 1. Smaller or larger domains scale the width within
                // 0.6 to 1.6.
                float w = UnityEngine.Random.Range(2.2f, 3.4f) * Mathf.Clamp(this.radius / 14f, 0.6f, 1.6f);
                float height = UnityEngine.Random.Range(5f, 9f);
                float thick = UnityEngine.Random.Range(1.2f, 2f);
                float tilt = UnityEngine.Random.Range(12f, 25f);     // each one is pushed outwards at an angle
                Transform slab = new GameObject("slab").transform;
                slab.SetParent(transform, false);
                Vector3 final = center + outward * (this.radius + 0.4f);
                // Faces the slab toward the centre, then tilts it about the tangent axis.
                slab.rotation = Quaternion.AngleAxis(tilt, side) * Quaternion.LookRotation(-outward, Vector3.up);
                // The cube is lifted by half its height, so the slab's pivot sits at its base.
                Fx.Part(slab, PrimitiveType.Cube, new Vector3(0f, height * 0.5f, 0f),
                    new Vector3(w, height, thick), new Vector3(0f, 0f, UnityEngine.Random.Range(-4f, 4f)), rockMat);
                if (UnityEngine.Random.value < 0.45f)
                    Fx.Part(slab, PrimitiveType.Cube,
                        new Vector3(UnityEngine.Random.Range(-0.3f, 0.3f) * w, height * 0.45f, thick * 0.5f + 0.01f),
                        new Vector3(0.09f, height * 0.7f, 0.03f), new Vector3(0f, 0f, UnityEngine.Random.Range(-8f, 8f)), seamMat);
                slabs.Add(new Slab { T = slab, Final = final, Height = height, Delay = UnityEngine.Random.Range(0f, 0.45f) });
                // The slab starts (height + 0.5) below its rim position, fully under the crust.
                // Update raises it from there.
                slab.position = final + Vector3.down * (height + 0.5f);
            }

            // The crust starts at near-zero scale. Update spreads it to a diameter of 2 * radius.
            floor = Fx.Part(transform, PrimitiveType.Cylinder, Vector3.up * 0.04f,
                new Vector3(0.01f, 0.005f, 0.01f), Vector3.zero, crustMat).transform;

            // Fine meandering cracks of glowing lava on the crust.
            Transform flat = JogoLook.Flat(transform);
            for (int i = 0; i < 18; i++)
            {
                float a = (i + UnityEngine.Random.Range(-0.4f, 0.4f)) / 18f * Mathf.PI * 2f;
                Vector3 outward = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a));
                LineRenderer crack = Fx.NewLine(flat, "crack");
                crack.sharedMaterial = Fx.SoftLine;
                crack.alignment = LineAlignment.TransformZ;
                float from = UnityEngine.Random.Range(0.5f, this.radius * 0.4f);
                Vector3[] pts = JogoLook.Crack(center + outward * from + Vector3.up * 0.02f, outward,
                    UnityEngine.Random.Range(this.radius * 0.35f, this.radius * 0.95f - from), 9, 0.6f);
                crack.positionCount = pts.Length;
                crack.SetPositions(pts);
                crack.widthCurve = AnimationCurve.Linear(0f, 1f, 1f, 0.25f);
                // Starts each crack with both values at zero. Update raises them as grow rises.
                Fx.SetLine(crack, Fx.JogoLava, 0f, 0f);
                cracks.Add(crack);
            }

            // Lava pools scattered inside the circle.
            for (int i = 0; i < 8; i++)
            {
                // Pools sit within 0.8 * radius of the centre.
                Vector2 p = UnityEngine.Random.insideUnitCircle * this.radius * 0.8f;
                Transform pool = Fx.Part(transform, PrimitiveType.Cylinder,
                    new Vector3(p.x, 0.055f, p.y), new Vector3(0.01f, 0.004f, 0.01f), Vector3.zero, poolMat).transform;
                pools.Add(pool);
                // Kept at the same index as pools. The pool loop in Update relies on that pairing.
                poolSize.Add(UnityEngine.Random.Range(1f, 2.6f));
            }

            ash = Fx.NewParticles(transform, "ash", 500, 0.02f);
            embers = Fx.NewParticles(transform, "embers", 400, -0.08f);

            var g = new GameObject("glow");
            g.transform.SetParent(transform, false);
            g.transform.localPosition = Vector3.up * 4f;
            glow = Fx.AddLight(g, new Color(1f, 0.4f, 0.12f), this.radius * 1.7f);

            Fx.Shake(center, this.radius * 2f, 0.6f);
        }

        void Update()
        {
            float dt = Time.deltaTime;
            t += dt;
            // Lifetime ends 1.3 s after duration. By then end has reached 1, at duration + 1.0.
            if (t >= duration + 1.3f) { Destroy(gameObject); return; }
            // The ramp is 0 until duration - 0.2 and 1 at duration + 1.0. With duration 10 and t =
            // 10.4, end is 0.5.
            float end = Mathf.Clamp01((t - duration + 0.2f) / 1.2f);

            // The slabs are driven out by the lava below and then sink back.
            foreach (Slab s in slabs)
            {
                if (s.T == null) continue;
                float e = Mathf.Clamp01((t - s.Delay) / 0.9f);
                // Ease-out: the slab moves fastest at the start of its 0.9 s rise.
                e = 1f - (1f - e) * (1f - e);
                // The end ramp adds depth back. A fully risen slab with end = 0.5 sits half its
                // drop below the rim.
                float depth = 1f - e + end;
                s.T.position = s.Final + Vector3.down * (s.Height + 0.5f) * Mathf.Clamp01(depth);
            }

            // The crust spreads out.
            float grow = Mathf.Clamp01(t / 0.8f);
            grow = 1f - (1f - grow) * (1f - grow);
            // The crust reaches full size over 0.8 s with the same ease-out. The +0.01 keeps the
            // scale nonzero.
            float maxWidth = 2f * radius * grow * (1f - end) + 0.01f;
            if (floor != null) floor.localScale = new Vector3(maxWidth, 0.005f, maxWidth);

            // The flicker stays between 0.4 and 1.1.
            float flicker = 0.75f + 0.25f * Mathf.Sin(t * 5f) + 0.1f * Mathf.Sin(t * 13f);
            foreach (LineRenderer crack in cracks)
                Fx.SetLine(crack, Fx.JogoLava, flicker * grow * (1f - end), 0.25f * grow * (1f - end) + 0.01f);

            // Lava pools grow along with the crust.
            for (int i = 0; i < pools.Count; i++)
            {
                if (pools[i] == null) continue;
                // Each pool grows to poolSize times grow and shrinks away with the end ramp.
                float w = poolSize[i] * grow * (1f - end) + 0.01f;
                pools[i].localScale = new Vector3(w, 0.004f, w);
            }

            JogoLook.Glow(poolMat, Fx.JogoLava, (1.6f + 0.5f * Mathf.Sin(t * 6f)) * (1f - end) + 0.1f);
            JogoLook.Glow(seamMat, Fx.JogoLava, (2f + 0.6f * Mathf.Sin(t * 4f)) * (1f - end));
            if (glow != null) glow.intensity = (2.4f + 0.5f * Mathf.Sin(t * 7f) + 0.2f * UnityEngine.Random.value) * grow * (1f - end);

            // Ash rains down on the whole circle, embers flicker off above the lava.
            float left = 1f - end;
            // The left factor scales the chance per frame, so ash thins out and stops as end
            // reaches 1.
            if (UnityEngine.Random.value < dt * 40f * left)
            {
                Vector2 p = UnityEngine.Random.insideUnitCircle * radius;
                Fx.Emit(ash, center + new Vector3(p.x, UnityEngine.Random.Range(5f, 8f), p.y),
                    Vector3.down * UnityEngine.Random.Range(0.4f, 1f) + UnityEngine.Random.insideUnitSphere * 0.3f,
                    UnityEngine.Random.Range(0.04f, 0.1f), UnityEngine.Random.Range(3f, 5f),
                    UnityEngine.Random.value < 0.6f ? new Color(0.30f, 0.28f, 0.27f, 0.85f) : new Color(0.08f, 0.07f, 0.07f, 0.85f));
            }
            if (UnityEngine.Random.value < dt * 30f * left)
            {
                Vector2 p = UnityEngine.Random.insideUnitCircle * radius;
                Fx.Emit(embers, center + new Vector3(p.x, 0.1f, p.y),
                    Vector3.up * UnityEngine.Random.Range(1f, 2.5f) + UnityEngine.Random.insideUnitSphere * 0.4f,
                    UnityEngine.Random.Range(0.04f, 0.1f), UnityEngine.Random.Range(1.2f, 2.2f),
                    UnityEngine.Random.value < 0.5f ? Fx.JogoEmber : Fx.JogoLavaCore);
            }
            // Bubbles in the pools.
            if (UnityEngine.Random.value < dt * 10f * left && pools.Count > 0)
            {
                Transform pool = pools[UnityEngine.Random.Range(0, pools.Count)];
                if (pool != null)
                    Fx.Emit(embers, pool.position + UnityEngine.Random.insideUnitSphere * 0.4f + Vector3.up * 0.05f,
                        Vector3.up * UnityEngine.Random.Range(0.8f, 1.8f), UnityEngine.Random.Range(0.1f, 0.2f),
                        UnityEngine.Random.Range(0.3f, 0.5f), Fx.JogoLavaCore);
            }
        }

        void OnDestroy()
        {
            JogoVolcanoDomainFx fx;
            // Removes the entry only if it still points here, so a newer instance under the same
            // id stays registered.
            if (Active.TryGetValue(id, out fx) && fx == this) Active.Remove(id);
            foreach (Material m in mats) if (m != null) Destroy(m);
        }

        /// <summary>
        /// Per-slab data: its transform, rim position, height and start delay in seconds.
        /// </summary>
        class Slab
        {
            public Transform T;
            public Vector3 Final;
            public float Height;
            public float Delay;
        }
    }
}
