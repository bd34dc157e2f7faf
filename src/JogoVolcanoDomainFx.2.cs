using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace JujutsuWand
{
    /// <summary>The volcano domain turns the ground itself into a blazing field. Around a wide
    /// circle slabs of rock rise out of the earth, tilted outward, some of them trailing a seam
    /// of glowing lava up their face. The floor inside blackens and starts to glow, cracks
    /// spread out across it and pools of magma bloom on it, and the air fills with embers and
    /// grey ash for as long as the domain holds.</summary>
    internal class JogoVolcanoDomainFx : MonoBehaviour
    {
        /// <summary>
        /// One field per id; a newer one registered under the same id ends the older one first.
        /// </summary>
        private static readonly Dictionary<int, JogoVolcanoDomainFx> Active = new Dictionary<int, JogoVolcanoDomainFx>();
        // DomainFx keeps how long it has been alive in a private field; ending the dome means
        // shortening that window so its own scaling curves close it.
        private static readonly FieldInfo DomeDuration = typeof(DomainFx).GetField("duration", BindingFlags.NonPublic | BindingFlags.Instance);
        private static readonly FieldInfo DomeTime = typeof(DomainFx).GetField("t", BindingFlags.NonPublic | BindingFlags.Instance);

        /// <summary>Lets the ending cut the field off early instead of leaving it standing.</summary>
        public static void Register(int id, JogoVolcanoDomainFx fx)
        {
            // A null effect is ignored, so the id keeps whatever it held before.
            if (fx == null) return;
            fx.id = id;
            // The same instance registered twice is left running rather than ending itself.
            if (Active.TryGetValue(id, out var old) && old != null && old != fx) old.EndSoon();
            Active[id] = fx;
        }

        public static void EndEarly(int id)
        {
            // The entry is removed even when nothing was registered, so calling this twice is
            // harmless.
            if (Active.TryGetValue(id, out var fx) && fx != null) fx.EndSoon();
            Active.Remove(id);
        }

        public DomainFx Dome;
        private int id;
        /// <summary>Cut the field's remaining time short and close the dome along with it.</summary>
        private void EndSoon()
        {
            // Never lengthens the field: if less than 0.2 s is left it is already closing and
            // stays on course.
            if (t < duration - 0.2f) duration = t + 0.2f;
            if (Dome == null) return;
            try
            {
                // The dome is given at most 0.8 s more from its current time; a dome already
                // closing sooner keeps its own end.
                float current = DomeTime != null ? (float)DomeTime.GetValue(Dome) : 0f;
                // Without the private field the dome is destroyed outright instead of eased
                // closed.
                if (DomeDuration != null) DomeDuration.SetValue(Dome, Mathf.Min((float)DomeDuration.GetValue(Dome), current + 0.8f));
                else Destroy(Dome.gameObject);
            }
            catch (Exception) { if (Dome != null) Destroy(Dome.gameObject); }
        }
        private Vector3 center;
        private float radius;
        private float duration;
        private float t;

        /// <summary>A standing rock pillar with its lava seam, and where it should end up.</summary>
        private class Slab { public Transform T; public Vector3 Final; public float Height; public float Delay; }
        private readonly List<Slab> slabs = new List<Slab>();

        private Transform floor;
        private Material rockMat;
        private Material seamMat;
        private Material crustMat;
        private Material poolMat;
        private readonly List<LineRenderer> cracks = new List<LineRenderer>();
        private readonly List<Transform> pools = new List<Transform>();
        private readonly List<float> poolSize = new List<float>();
        private ParticleSystem ash;
        private ParticleSystem embers;
        private Light glow;
        private readonly List<Material> mats = new List<Material>();

        public void Init(Vector3 center, float radius, float duration)
        {
            this.center = center;
            // Radius is held to 3..40 and duration to 1..120 s, so the closing window and slab
            // count stay sensible for any input.
            this.radius = Mathf.Clamp(radius, 3f, 40f);
            this.duration = Mathf.Clamp(duration, 1f, 120f);
            transform.position = center;
            // Every material made here goes into mats so OnDestroy can free them.
            rockMat = JogoLook.Rock(mats);
            seamMat = JogoLook.Lava(mats, 2.2f);
            crustMat = Fx.Solid(new Color(0.24f, 0.07f, 0.03f, 1f), 0.5f, false); mats.Add(crustMat);
            poolMat = JogoLook.Lava(mats, 2f);

            // --- the slabs
            int count = Mathf.Clamp(Mathf.RoundToInt(this.radius * 2.2f), 16, 44);
            for (int i = 0; i < count; i++)
            {
                // Slabs are spaced evenly round the circle with up to a quarter step of jitter, so
                // neighbours never swap order.
                float a = (i + UnityEngine.Random.Range(-0.25f, 0.25f)) / count * Mathf.PI * 2f;
                Vector3 outward = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a));
                // The lean is around the tangent, not the radius, so each slab tips outward
                // from the circle like a fan.
                Vector3 tangent = Vector3.Cross(Vector3.up, outward);
                // Width scales with the circle: radius 14 gives factor 1, clamped to 0.6..1.6, so
                // small domains get narrower slabs.
                float width = UnityEngine.Random.Range(2.2f, 3.4f) * Mathf.Clamp(this.radius / 14f, 0.6f, 1.6f);
                float rise = UnityEngine.Random.Range(5f, 9f);
                float thick = UnityEngine.Random.Range(1.2f, 2f);
                float lean = UnityEngine.Random.Range(12f, 25f);

                var slab = new GameObject("slab").transform;
                slab.SetParent(transform, false);
                // The final spot sits 0.4 m outside the radius so slabs ring the floor rather than
                // stand on it.
                Vector3 final = center + outward * (this.radius + 0.4f);
                // LookRotation faces the slab's front inward; the lean about the tangent then tips
                // its top outward.
                slab.rotation = Quaternion.AngleAxis(lean, tangent) * Quaternion.LookRotation(-outward, Vector3.up);
                Fx.Part(slab, PrimitiveType.Cube, new Vector3(0f, rise * 0.5f, 0f), new Vector3(width, rise, thick),
                    new Vector3(0f, 0f, UnityEngine.Random.Range(-4f, 4f)), rockMat);
                if (UnityEngine.Random.value < 0.45f)
                {
                    // A seam of lava running up the face of the slab.
                    Fx.Part(slab, PrimitiveType.Cube, new Vector3(UnityEngine.Random.Range(-0.3f, 0.3f) * width, rise * 0.45f, thick * 0.5f + 0.01f),
                        new Vector3(0.09f, rise * 0.7f, 0.03f), new Vector3(0f, 0f, UnityEngine.Random.Range(-8f, 8f)), seamMat);
                }
                // Height and Delay are kept so Update can raise each slab from below on its own
                // schedule.
                slabs.Add(new Slab { T = slab, Final = final, Height = rise, Delay = UnityEngine.Random.Range(0f, 0.45f) });
                // Starts buried its full height plus 0.5 m, the same depth Update sinks it back
                // to.
                slab.position = final + Vector3.down * (rise + 0.5f);
            }

            // --- the floor and its cracks
            floor = Fx.Part(transform, PrimitiveType.Cylinder, Vector3.up * 0.04f, new Vector3(0.01f, 0.005f, 0.01f), Vector3.zero, crustMat).transform;
            var layer = JogoLook.Flat(transform);
            int crackCount = 18;
            for (int i = 0; i < crackCount; i++)
            {
                float a = (i + UnityEngine.Random.Range(-0.4f, 0.4f)) / crackCount * Mathf.PI * 2f;
                Vector3 dir = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a));
                var c = Fx.NewLine(layer, "crack");
                c.sharedMaterial = Fx.SoftLine;
                c.alignment = LineAlignment.TransformZ;
                // Each crack starts between 0.5 m and 40% of the radius out and its length keeps
                // its end inside 95% of the radius.
                float inner = UnityEngine.Random.Range(0.5f, this.radius * 0.4f);
                Vector3[] pts = JogoLook.Crack(center + dir * inner + Vector3.up * 0.02f, dir,
                    UnityEngine.Random.Range(this.radius * 0.35f, this.radius * 0.95f - inner), 9, 0.6f);
                c.positionCount = pts.Length; c.SetPositions(pts);
                c.widthCurve = AnimationCurve.Linear(0f, 1f, 1f, 0.25f);
                // Cracks start invisible at zero alpha and width until Update fades them in.
                Fx.SetLine(c, Fx.JogoLava, 0f, 0f);
                cracks.Add(c);
            }
            for (int i = 0; i < 8; i++)
            {
                // Pools stay within 80% of the radius so they sit on the floor, not under the
                // slabs.
                Vector2 p = UnityEngine.Random.insideUnitCircle * this.radius * 0.8f;
                var pool = Fx.Part(transform, PrimitiveType.Cylinder, new Vector3(p.x, 0.055f, p.y), new Vector3(0.01f, 0.004f, 0.01f), Vector3.zero, poolMat).transform;
                pools.Add(pool);
                // Each pool's target diameter is 1..2.6 m, kept by index alongside pools.
                poolSize.Add(UnityEngine.Random.Range(1f, 2.6f));
            }

            ash = Fx.NewParticles(transform, "ash", 500, 0.02f);
            embers = Fx.NewParticles(transform, "embers", 400, -0.08f);
            var lightGo = new GameObject("glow");
            lightGo.transform.SetParent(transform, false);
            lightGo.transform.localPosition = Vector3.up * 4f;
            glow = Fx.AddLight(lightGo, new Color(1f, 0.4f, 0.12f), this.radius * 1.7f);
            Fx.Shake(center, this.radius * 2f, 0.6f);
        }

        private void Update()
        {
            float dt = Time.deltaTime;
            t += dt;
            // Lives 1.3 s past duration so the 1.2 s close, starting 0.2 s early, can finish
            // first.
            if (t >= duration + 1.3f) { Destroy(gameObject); return; }
            // Easing out signs the domain off: everything settles back down.
            float close = Mathf.Clamp01((t - duration + 0.2f) / 1.2f);

            // ---- slabs push up out of the ground
            foreach (var s in slabs)
            {
                if (s.T == null) continue;
                float u = Mathf.Clamp01((t - s.Delay) / 0.9f);
                // Ease-out: u=0.5 gives 0.75, so slabs shoot up and then slow.
                u = 1f - (1f - u) * (1f - u);
                // Adding close drives them back down; Clamp01 caps the sink at the starting depth.
                float hidden = (1f - u) + close; // also sinks back at the end
                s.T.position = s.Final + Vector3.down * (s.Height + 0.5f) * Mathf.Clamp01(hidden);
            }

            // ---- the floor fills in and the cracks catch fire
            float grow = Mathf.Clamp01(t / 0.8f);
            // Same ease-out over 0.8 s for floor, cracks, pools and light.
            grow = 1f - (1f - grow) * (1f - grow);
            // The extra 0.01 keeps the scale above zero once close reaches 1.
            float cover = 2f * radius * grow * (1f - close) + 0.01f;
            if (floor != null) floor.localScale = new Vector3(cover, 0.005f, cover);
            float flicker = 0.75f + 0.25f * Mathf.Sin(t * 5f) + 0.1f * Mathf.Sin(t * 13f);
            foreach (var c in cracks) Fx.SetLine(c, Fx.JogoLava, flicker * grow * (1f - close), 0.25f * grow * (1f - close) + 0.01f);
            for (int i = 0; i < pools.Count; i++)
            {
                if (pools[i] == null) continue;
                float s = poolSize[i] * grow * (1f - close) + 0.01f;
                pools[i].localScale = new Vector3(s, 0.004f, s);
            }
            // Pools keep a small 0.1 glow floor even when fully closed.
            JogoLook.Glow(poolMat, Fx.JogoLava, (1.6f + 0.5f * Mathf.Sin(t * 6f)) * (1f - close) + 0.1f);
            JogoLook.Glow(seamMat, Fx.JogoLava, (2f + 0.6f * Mathf.Sin(t * 4f)) * (1f - close));
            if (glow != null) glow.intensity = (2.4f + 0.5f * Mathf.Sin(t * 7f) + 0.2f * UnityEngine.Random.value) * grow * (1f - close);

            float live = 1f - close;
            // Grey ash drifting down on the wind...
            if (UnityEngine.Random.value < dt * 40f * live)
            {
                Vector2 p = UnityEngine.Random.insideUnitCircle * radius;
                Fx.Emit(ash, center + new Vector3(p.x, UnityEngine.Random.Range(5f, 8f), p.y),
                    Vector3.down * UnityEngine.Random.Range(0.4f, 1f) + UnityEngine.Random.insideUnitSphere * 0.3f,
                    UnityEngine.Random.Range(0.04f, 0.1f), UnityEngine.Random.Range(3f, 5f),
                    UnityEngine.Random.value < 0.6f ? new Color(0.3f, 0.28f, 0.27f, 0.85f) : new Color(0.08f, 0.07f, 0.07f, 0.85f));
            }
            // ...and embers rising off the burning floor.
            if (UnityEngine.Random.value < dt * 30f * live)
            {
                Vector2 p = UnityEngine.Random.insideUnitCircle * radius;
                Fx.Emit(embers, center + new Vector3(p.x, 0.1f, p.y),
                    Vector3.up * UnityEngine.Random.Range(1f, 2.5f) + UnityEngine.Random.insideUnitSphere * 0.4f,
                    UnityEngine.Random.Range(0.04f, 0.1f), UnityEngine.Random.Range(1.2f, 2.2f),
                    UnityEngine.Random.value < 0.5f ? Fx.JogoEmber : Fx.JogoLavaCore);
            }
            // The pool count check keeps Random.Range from picking from an empty list.
            if (UnityEngine.Random.value < dt * 10f * live && pools.Count > 0)
            {
                var pool = pools[UnityEngine.Random.Range(0, pools.Count)];
                if (pool != null) Fx.Emit(embers, pool.position + UnityEngine.Random.insideUnitSphere * 0.4f + Vector3.up * 0.05f,
                    Vector3.up * UnityEngine.Random.Range(0.8f, 1.8f), UnityEngine.Random.Range(0.1f, 0.2f), UnityEngine.Random.Range(0.3f, 0.5f), Fx.JogoLavaCore);
            }
        }

        private void OnDestroy()
        {
            // Only removes its own entry, so a newer field under the same id stays registered.
            if (Active.TryGetValue(id, out var cur) && cur == this) Active.Remove(id);
            foreach (var m in mats) if (m != null) Destroy(m);
        }
    }
}
