/*
 * Plays a one-shot ground burst at a point, lasting Life seconds. Init clamps the radius, builds
 * three rings, twelve cracks and sixteen cube chunks, emits all dust at once, adds a light, starts
 * a shake, and calls Step to draw the first frame. Each Update advances time; Step animates the
 * rings, cracks and flash, and Update moves the chunks under gravity and shrinks them near the
 * end. OnDestroy frees the per-instance chunk material.
 */
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// The groundburst: ripple rings rolling out, cracks opening under the feet, soil chunks arcing up and
    /// falling, dust blooming low across the ground.
    /// </summary>
    internal class QuakeFx : MonoBehaviour
    {
        private const float Life = 2f;
        private const int RingSegments = 72;
        /// <summary>
        /// Start time of each ring; Step indexes this array by ring index, so its length sets how
        /// many rings Init creates.
        /// </summary>
        private static readonly float[] RingDelay = { 0f, 0.12f, 0.26f };

        /// <summary>
        /// V is velocity in m/s and Spin is degrees per second; once Landed is set, the chunk stops
        /// moving but still shrinks.
        /// </summary>
        private class Chunk
        {
            public Transform T;
            public Vector3 V, Spin;
            public float Size;
            public bool Landed;
        }

        /// <summary>
        /// All points are fixed at creation; Step shows a growing prefix of them.
        /// </summary>
        private class Crack
        {
            public LineRenderer Line;
            public Vector3[] Points;
        }

        private readonly List<LineRenderer> rings = new List<LineRenderer>();
        private readonly List<Crack> cracks = new List<Crack>();
        private readonly List<Chunk> chunks = new List<Chunk>();
        private float radius, groundY, t;
        private Transform flat;
        private Material chunkMaterial;
        private Light flash;

        public void Init(Vector3 center, float radius)
        {
            // Keeps every derived size bounded: 0.5 becomes 1 and 50 becomes 30.
            this.radius = Mathf.Clamp(radius, 1f, 30f);
            transform.position = center;
            groundY = center.y;

            // Rings lie flat on the ground.
            flat = new GameObject("flat").transform;
            flat.SetParent(transform, false);
            // Points flat's local Z straight up, so lines parented to it with TransformZ alignment
            // lie flat on the ground.
            flat.rotation = Quaternion.LookRotation(Vector3.up, Vector3.forward);

            for (int r = 0; r < RingDelay.Length; r++)
            {
                LineRenderer ring = Fx.NewLine(r == 0 ? flat : transform, "ring");
                ring.sharedMaterial = Fx.SoftLine;
                // Only the first ring lies flat; the others keep their default alignment.
                if (r == 0) ring.alignment = LineAlignment.TransformZ;
                ring.loop = true;
                ring.positionCount = RingSegments;
                ring.widthMultiplier = 0f;
                rings.Add(ring);
            }

            // Cracks in the ground, fanning out from under the feet, thinning toward the tips.
            int segments = 12;
            for (int i = 0; i < segments; i++)
            {
                // Twelve directions about 30° apart, each jittered up to 0.3 of a slot (about 9°).
                float a = (i + UnityEngine.Random.Range(-0.3f, 0.3f)) / segments * Mathf.PI * 2f;
                Vector3 dir = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a));
                Vector3 side = new Vector3(-dir.z, 0f, dir.x);
                float reach = this.radius * UnityEngine.Random.Range(0.55f, 1f);
                int points = 9;
                Vector3[] pts = new Vector3[points];
                for (int p = 0; p < points; p++)
                {
                    float w = p / (float)(points - 1);
                    float wobble = p == 0 ? 0f : UnityEngine.Random.Range(-0.35f, 0.35f);
                    // Cracks start 0.4 m from the centre; the first point has no wobble, and all
                    // points sit 0.04 m above the ground.
                    pts[p] = center + dir * (0.4f + reach * w) + side * wobble + Vector3.up * 0.04f;
                }
                LineRenderer line = Fx.NewLine(flat, "crack");
                line.alignment = LineAlignment.TransformZ;
                line.numCapVertices = 0;
                line.widthCurve = AnimationCurve.Linear(0f, 1f, 1f, 0.15f);
                // Starts with two points; Step raises the count as the crack unfolds.
                line.positionCount = 2;
                cracks.Add(new Crack { Line = line, Points = pts });
            }

            // A per-instance copy, tinted dirt colour and destroyed in OnDestroy.
            chunkMaterial = new Material(Fx.LineMaterial) { hideFlags = HideFlags.HideAndDontSave };
            Fx.SetColor(chunkMaterial, Fx.DirtColor);
            for (int i = 0; i < 16; i++)
            {
                Vector2 r = UnityEngine.Random.insideUnitCircle * this.radius * 0.8f;
                Vector3 pos = center + new Vector3(r.x, 0.1f, r.y);
                float size = UnityEngine.Random.Range(0.12f, 0.3f);
                GameObject chunk = Fx.Part(transform, PrimitiveType.Cube, Vector3.zero, Vector3.one * size,
                    UnityEngine.Random.insideUnitSphere * 180f, chunkMaterial);
                chunk.transform.position = pos;
                // A chunk spawned exactly at the centre normalizes to zero and flies straight up.
                Vector3 outward = new Vector3(r.x, 0f, r.y).normalized;
                chunks.Add(new Chunk
                {
                    T = chunk.transform,
                    V = Vector3.up * UnityEngine.Random.Range(4f, 8f) + outward * UnityEngine.Random.Range(1f, 3f),
                    Spin = UnityEngine.Random.insideUnitSphere * 540f,
                    Size = size
                });
            }

            // Dust: a ring blowing outward at the feet and a drift across the area.
            ParticleSystem dust = Fx.NewParticles(transform, "dust", 400, -0.03f);
            ParticleSystem.SizeOverLifetimeModule size2 = dust.sizeOverLifetime;
            size2.enabled = true;
            // Dust grows from 0.6 to 1.5 times its start size over its life.
            size2.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0f, 0.6f, 1f, 1.5f));
            for (int i = 0; i < 90; i++)
            {
                float a = UnityEngine.Random.value * Mathf.PI * 2f;
                Vector3 dir = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a));
                // Starts at a quarter of the radius and moves outward at 0.8 to 1.4 radii per
                // second.
                Vector3 pos = center + dir * this.radius * 0.25f + Vector3.up * 0.3f;
                Vector3 vel = dir * UnityEngine.Random.Range(0.8f, 1.4f) * this.radius + Vector3.up * UnityEngine.Random.Range(0.2f, 1.2f);
                Fx.Emit(dust, pos, vel, UnityEngine.Random.Range(0.8f, 1.8f), UnityEngine.Random.Range(0.7f, 1.4f),
                    new Color(Fx.DustColor.r, Fx.DustColor.g, Fx.DustColor.b, 0.55f));
            }
            for (int i = 0; i < 70; i++)
            {
                Vector2 r = UnityEngine.Random.insideUnitCircle * this.radius;
                Vector3 pos = center + new Vector3(r.x, 0.2f, r.y);
                Vector3 vel = Vector3.up * UnityEngine.Random.Range(0.5f, 1.6f) + UnityEngine.Random.insideUnitSphere * 0.4f;
                Fx.Emit(dust, pos, vel, UnityEngine.Random.Range(0.7f, 1.5f), UnityEngine.Random.Range(0.9f, 1.6f),
                    new Color(Fx.DustColor.r, Fx.DustColor.g, Fx.DustColor.b, 0.45f));
            }

            flash = Fx.AddLight(gameObject, new Color(1f, 0.7f, 0.4f), this.radius * 1.5f);
            Fx.Shake(center, this.radius * 2.5f, 0.8f);
            Step();
        }

        private void Step()
        {
            Vector3 c = transform.position;
            for (int i = 0; i < rings.Count; i++)
            {
                LineRenderer ring = rings[i];
                // Each ring is visible for 0.55 s after its delay. Ring 2 at t = 0.5 has age (0.5
                // - 0.26) / 0.55 ≈ 0.44.
                float age = (t - RingDelay[i]) / 0.55f;
                if (age < 0f || age > 1f)
                {
                    ring.enabled = false;
                    continue;
                }
                ring.enabled = true;
                // Ease-out: at age 0.44, eased ≈ 0.68, so a radius-10 ring is at about 0.3 + 9.7 ×
                // 0.68 ≈ 6.9 m.
                float eased = 1f - (1f - age) * (1f - age);
                float r = Mathf.Lerp(0.3f, radius, eased);
                for (int p = 0; p < RingSegments; p++)
                {
                    float a = (p / (float)RingSegments) * Mathf.PI * 2f;
                    // Rings are stacked 0.08 m apart in height.
                    ring.SetPosition(p, c + new Vector3(Mathf.Cos(a) * r, 0.12f + i * 0.08f, Mathf.Sin(a) * r));
                }
                if (i == 0)
                    Fx.SetLine(ring, Fx.DustColor, 0.8f * (1f - age), 1.6f * (1f - age) + 0.2f);
                else
                    Fx.SetLine(ring, new Color(1f, 0.72f, 0.4f, 1f), 0.9f * (1f - age), 0.18f);
            }

            float unfold = Mathf.Clamp01(t / 0.3f);
            // Full until 1.1 s, then fades linearly to 0 at 1.9 s.
            float fade = 1f - Mathf.Clamp01((t - 1.1f) / 0.8f);
            foreach (Crack crack in cracks)
            {
                // Cracks unfold over 0.3 s. At t = 0.15, 0.5 × 9 = 4.5 rounds up to 5 points; the
                // minimum of 2 keeps the line valid at t = 0.
                int n = Mathf.Clamp(Mathf.CeilToInt(unfold * crack.Points.Length), 2, crack.Points.Length);
                crack.Line.positionCount = n;
                for (int p = 0; p < n; p++) crack.Line.SetPosition(p, crack.Points[p]);
                Fx.SetLine(crack.Line, Fx.CrackColor, 0.9f * fade, 0.16f);
            }

            // Drops from 4 to 0 over the first 0.35 s.
            if (flash != null) flash.intensity = 4f * (1f - Mathf.Clamp01(t / 0.35f));
        }

        private void Update()
        {
            float dt = Time.deltaTime;
            t += dt;
            // Checked before Step, so no frame is drawn at or past Life.
            if (t >= Life)
            {
                Destroy(gameObject);
                return;
            }
            Step();

            // Full size until 1.6 s, then shrinks to 0 exactly at Life.
            float shrink = 1f - Mathf.Clamp01((t - 1.6f) / 0.4f);
            foreach (Chunk chunk in chunks)
            {
                // Skips chunks whose object is already gone.
                if (chunk.T == null) continue;
                if (!chunk.Landed)
                {
                    // Gravity of 20 m/s², applied before the move.
                    chunk.V += Vector3.down * 20f * dt;
                    Vector3 p = chunk.T.position + chunk.V * dt;
                    // Landing needs downward motion, so chunks spawned below rest height are not
                    // snapped down while they are still rising.
                    if (p.y <= groundY + chunk.Size * 0.5f && chunk.V.y < 0f)
                    {
                        p.y = groundY + chunk.Size * 0.5f;
                        chunk.Landed = true;
                    }
                    chunk.T.position = p;
                    chunk.T.Rotate(chunk.Spin * dt, Space.World);
                }
                // Applied to landed chunks too, so they shrink in place.
                chunk.T.localScale = Vector3.one * (chunk.Size * shrink);
            }
        }

        private void OnDestroy()
        {
            if (chunkMaterial != null) Destroy(chunkMaterial);
        }
    }
}
