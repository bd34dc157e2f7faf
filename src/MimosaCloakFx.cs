/*
 * Two timed visual effects, each built in Init and animated every frame. MimosaCloakFx follows a
 * pawn. It redraws three stacked rings around the pawn and sheds petals until its time runs out or
 * the pawn dies. MimosaGardenFx stays at a fixed point, grows grass tufts and rim flowers on a
 * staggered schedule, and then shrinks them all over one extra second. Both destroy their own
 * GameObject when done and also on RoundEvents.Started or Ended, subscribing in Init and
 * unsubscribing in OnDestroy, so Init must run once right after the component is added.
 */
using System.Collections.Generic;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // The cerulean guardian: layered rings of motes, wheeling around the wearer while the cloak lasts.
    internal class MimosaCloakFx : MonoBehaviour
    {
        /// <summary>
        /// One line per ring. Init creates all three and Update rewrites them every frame, so
        /// Update relies on Init having run.
        /// </summary>
        private readonly LineRenderer[] rings = new LineRenderer[3];
        private Pawn pawn;
        /// <summary>
        /// Time.time at which the cloak ends. Update also uses it for the fade-out.
        /// </summary>
        private float until;
        /// <summary>
        /// Seconds since the effect started updating. It drives the fade-in, the spin and the
        /// bobbing.
        /// </summary>
        private float t;
        private const int Segments = 24;
        private ParticleSystem petals;

        public void Init(Pawn pawn, float seconds)
        {
            this.pawn = pawn;
            until = Time.time + seconds;
            for (int r = 0; r < rings.Length; r++)
            {
                rings[r] = Fx.NewLine(transform, "ring");
                rings[r].sharedMaterial = Fx.SoftLine;
                rings[r].loop = true;
                // Each ring is a closed loop of Segments points, filled in by Update.
                rings[r].positionCount = Segments;
            }
            petals = Fx.NewParticles(transform, "petals", 160, 0.05f);
            // Round start and round end both tear the cloak down. OnDestroy removes these
            // handlers.
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        private void Kill()
        {
            // Unity's overloaded null check is true once the component has been destroyed, so a
            // late event call does nothing.
            if (this == null) return;
            Destroy(gameObject);
        }

        private void Update()
        {
            t += Time.deltaTime;
            // Ends the effect when the pawn is gone or dead, or when the duration has passed.
            if (pawn == null || pawn.IsDead || Time.time > until) { Destroy(gameObject); return; }

            Vector3 center = pawn.transform.position;
            // A fade-out over the last 0.6 s times a fade-in over the first third of a second. For
            // example, with 0.3 s left it is 0.5, and at t = 0.1 it is 0.3.
            float fade = Mathf.Clamp01((until - Time.time) / 0.6f) * Mathf.Clamp01(t * 3f);
            for (int r = 0; r < rings.Length; r++)
            {
                // Rings stack at heights 0.3, 0.9 and 1.5, each bobbing ±0.1 with its phase offset
                // by its index.
                float height = 0.3f + r * 0.6f + Mathf.Sin(t * 1.5f + r) * 0.1f;
                // Radii narrow upward: 0.5, 0.43 and 0.36.
                float radius = 0.5f - r * 0.07f;
                // Spin rates are 1.2, 1.6 and 2.0 rad/s, and the middle ring turns the opposite
                // way.
                float spin = t * (1.2f + r * 0.4f) * (r % 2 == 0 ? 1f : -1f);
                for (int i = 0; i < Segments; i++)
                {
                    float a = i / (float)Segments * Mathf.PI * 2f + spin;
                    // Sin(2a) adds a small vertical wave, two crests per ring.
                    rings[r].SetPosition(i, center + new Vector3(Mathf.Cos(a) * radius, height + Mathf.Sin(a * 2f) * 0.05f, Mathf.Sin(a) * radius));
                }
                Fx.SetLine(rings[r], Fx.MimosaHeal, 0.4f * fade, 0.06f);
            }
            // A petal spawns with a per-frame chance of half the fade, so petals thin out as the
            // cloak fades.
            if (Random.value < 0.5f * fade)
            {
                float a = t * 3f + Random.value;
                Vector3 at = center + new Vector3(Mathf.Cos(a) * 0.55f, Random.Range(0.1f, 1.8f), Mathf.Sin(a) * 0.55f);
                // Velocity is tangent to a 0.55 circle at angle a, with a slight rise, so petals
                // drift around the wearer. 60% of them use MimosaPetal.
                Fx.Emit(petals, at, new Vector3(-Mathf.Sin(a), 0.2f, Mathf.Cos(a)) * 0.8f, Random.Range(0.04f, 0.08f), 1.2f,
                    Random.value < 0.6f ? Fx.MimosaPetal : Fx.MimosaPetalPale);
            }
        }

        private void OnDestroy() { RoundEvents.Started -= Kill; RoundEvents.Ended -= Kill; }
    }

    // A Very Nice Flower Bed: sprouts of cerulean grass, flower heads and motes, grown in order
    // around a circle outlined in light, all set to fade for the last second of its life.
    internal class MimosaGardenFx : MonoBehaviour
    {
        /// <summary>
        /// Tufts and stems, grown one by one. delays holds each one's start time at the same index,
        /// so the two lists must be filled together.
        /// </summary>
        private readonly List<Transform> plants = new List<Transform>();
        private readonly List<float> delays = new List<float>();
        /// <summary>
        /// Materials made in Init and destroyed in OnDestroy.
        /// </summary>
        private readonly List<Material> owned = new List<Material>();
        private Vector3 at;
        private float radius;
        /// <summary>
        /// Full-size lifetime. The effect lives one more second while it shrinks away.
        /// </summary>
        private float seconds;
        private float t;
        private LineRenderer edge;
        private ParticleSystem motes;

        public void Init(Vector3 at, float radius, float seconds)
        {
            this.at = at;
            this.radius = radius;
            this.seconds = seconds;
            transform.position = at;

            Material grass = Fx.Solid(new Color(0.30f, 0.65f, 0.25f), 0.05f, false);
            Material leaf = Fx.Solid(new Color(0.18f, 0.45f, 0.16f), 0.03f, false);
            Material petal = Fx.Solid(Fx.MimosaPetal, 0.4f, false);
            Material petalPale = Fx.Solid(Fx.MimosaPetalPale, 0.4f, false);
            Material core = Fx.Solid(new Color(1f, 0.85f, 0.3f), 0.8f, false);
            owned.Add(grass); owned.Add(leaf); owned.Add(petal); owned.Add(petalPale); owned.Add(core);

            // Tuft count scales with area, clamped to 20–140. Radius 5 gives 40, radius 3 gives 14
            // raised to 20, and radius 10 gives 160 cut to 140.
            int tufts = Mathf.Clamp(Mathf.RoundToInt(radius * radius * 1.6f), 20, 140);
            for (int i = 0; i < tufts; i++)
            {
                Vector2 spot = Random.insideUnitCircle * radius;
                Transform tuft = new GameObject("tuft").transform;
                tuft.SetParent(transform, false);
                tuft.localPosition = new Vector3(spot.x, 0f, spot.y);
                tuft.localRotation = Quaternion.Euler(0f, Random.Range(0f, 360f), 0f);
                // A tuft of grass: three blades of different lean.
                for (int b = 0; b < 3; b++)
                    Fx.Part(tuft, PrimitiveType.Cube, new Vector3((b - 1) * 0.05f, 0.1f, 0f), new Vector3(0.02f, 0.22f, 0.02f),
                        new Vector3((b - 1) * 18f, 0f, (b - 1) * 12f), b == 1 ? grass : leaf);
                // About 35% of tufts carry a flower head: five petals at 72° steps around a
                // centre.
                if (Random.value < 0.35f)
                {
                    Material pet = Random.value < 0.5f ? petal : petalPale;
                    for (int p = 0; p < 5; p++)
                        Fx.Part(tuft, PrimitiveType.Sphere, new Vector3(0f, 0.24f, 0f) + Quaternion.Euler(0f, p * 72f, 0f) * Vector3.forward * 0.05f,
                            new Vector3(0.05f, 0.02f, 0.08f), new Vector3(0f, p * 72f, 0f), pet);
                    Fx.Part(tuft, PrimitiveType.Sphere, new Vector3(0f, 0.25f, 0f), Vector3.one * 0.035f, Vector3.zero, core);
                }
                // Starts invisible. Update scales it up after its delay.
                tuft.localScale = Vector3.zero;
                plants.Add(tuft);
                // Tufts grow from the centre outward, with a delay of 0 at the middle rising to
                // 0.8 s at the rim.
                delays.Add(spot.magnitude / radius * 0.8f);
            }

            // Larger flower stems around the rim of the bed.
            int numStems = Mathf.Clamp(Mathf.RoundToInt(radius * 2.5f), 8, 40);
            // The stem count grows with radius, clamped to 8–40. For example, radius 4 gives 10,
            // spaced evenly around the rim.
            for (int i = 0; i < numStems; i++)
            {
                float a = i / (float)numStems * Mathf.PI * 2f;
                Transform stem = new GameObject("bloom").transform;
                stem.SetParent(transform, false);
                stem.localPosition = new Vector3(Mathf.Cos(a) * radius, 0f, Mathf.Sin(a) * radius);
                Fx.Part(stem, PrimitiveType.Cylinder, new Vector3(0f, 0.45f, 0f), new Vector3(0.05f, 0.45f, 0.05f), Vector3.zero, leaf);
                Material pet = i % 2 == 0 ? petal : petalPale;
                for (int p = 0; p < 6; p++)
                    Fx.Part(stem, PrimitiveType.Sphere, new Vector3(0f, 0.95f, 0f) + Quaternion.Euler(0f, p * 60f, 0f) * Vector3.forward * 0.12f,
                        new Vector3(0.12f, 0.04f, 0.2f), new Vector3(-20f, p * 60f, 0f), pet);
                Fx.Part(stem, PrimitiveType.Sphere, new Vector3(0f, 0.97f, 0f), Vector3.one * 0.08f, Vector3.zero, core);
                stem.localScale = Vector3.zero;
                plants.Add(stem);
                // Stems come in after the tufts, starting at 0.9 s, each 0.02 s after the last,
                // going round the circle.
                delays.Add(0.9f + i * 0.02f);
            }

            edge = Fx.NewLine(transform, "edge");
            edge.sharedMaterial = Fx.SoftLine;
            edge.loop = true;
            // A 64-point closed outline at the bed radius, just above the ground.
            edge.positionCount = 64;
            for (int i = 0; i < 64; i++)
            {
                float a = i / 64f * Mathf.PI * 2f;
                edge.SetPosition(i, at + new Vector3(Mathf.Cos(a) * radius, 0.05f, Mathf.Sin(a) * radius));
            }
            motes = Fx.NewParticles(transform, "motes", 200, -0.05f);

            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        private void Kill()
        {
            if (this == null) return;
            Destroy(gameObject);
        }

        private void Update()
        {
            t += Time.deltaTime;
            if (t > seconds + 1f) { Destroy(gameObject); return; }
            // Fade is 1 until t reaches seconds, then falls to 0 over the extra second. For
            // example, seconds = 10 and t = 10.5 give 0.5.
            float fade = Mathf.Clamp01((seconds + 1f - t) / 1f);

            for (int i = 0; i < plants.Count; i++)
            {
                // Each piece grows from nothing, easing out as it reaches full size.
                float age = Mathf.Clamp01((t - delays[i]) / 0.35f);
                // Quarter-sine easing, multiplied by fade so every piece shrinks together at the
                // end.
                float grow = Mathf.Sin(age * Mathf.PI * 0.5f) * fade;
                plants[i].localScale = Vector3.one * grow;
            }
            // The outline's alpha also ramps in over the first second.
            Fx.SetLine(edge, Fx.MimosaHeal, 0.35f * fade * Mathf.Clamp01(t), 0.1f);
            // Motes rise from random points in the bed, with a per-frame chance of 0.8 × fade.
            if (Random.value < 0.8f * fade)
            {
                Vector2 spot = Random.insideUnitCircle * radius;
                Fx.Emit(motes, at + new Vector3(spot.x, 0.1f, spot.y), Vector3.up * Random.Range(0.4f, 0.9f), Random.Range(0.04f, 0.08f), 1.5f, Fx.MimosaHeal);
            }
        }

        private void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
            // Only the materials created in Init are destroyed here. The line material assigned
            // from Fx is not.
            foreach (Material m in owned)
                if (m != null) Destroy(m);
        }
    }
}
