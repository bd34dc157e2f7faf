/*
 * Animates a stone figure built from primitives in four phases driven by the timer t. From 0 to
 * 0.2 s it drops from 2 units above the start, and from 0.2 to 0.45 s it kneels in place. After
 * that it charges along the yaw direction at speed until it has covered dist. Crumble then plays
 * the impact sound, hides the figure and spawns 16 chunks whose gravity and floor bounces Update
 * integrates by hand. The object is destroyed 3.5 s after crumbling or on a round event, and
 * OnDestroy frees both materials.
 */
using UnityEngine;
using System.Collections.Generic;
using FMODUnity;

namespace JujutsuWand
{
    class RonBrokenKnightFx : MonoBehaviour
    {
        /// <summary>
        /// The time at which the kneel ends and the charge begins.
        /// </summary>
        const float Windup = 0.45f;

        Vector3 start, dir;
        float dist, speed;
        /// <summary>
        /// floor is the y of the start point. It is used both for the landing check and for the
        /// height at which chunks bounce.
        /// </summary>
        float t, floor;
        Transform knight, tilt;
        ParticleSystem dust;
        EventReference impact;
        bool crumbled;
        float crumbleT;
        readonly List<Chunk> chunks = new List<Chunk>();
        Material stone, dark;

        /// <summary>
        /// Chunk motion and spin are integrated manually in Update and do not use physics.
        /// </summary>
        class Chunk { public Transform T; public Vector3 V, Spin; }

        public void Init(Vector3 start, float yaw, float dist, float speed, EventReference impact)
        {
            this.start = start;
            // yaw is in degrees about Y and turns world forward into the charge direction.
            dir = Quaternion.Euler(0, yaw, 0) * Vector3.forward;
            this.dist = dist;
            // A speed of 0 or less becomes 0.5, so (t - Windup) * speed still grows and reaches
            // dist.
            this.speed = Mathf.Max(0.5f, speed);
            this.impact = impact;
            floor = start.y;

            stone = Fx.Solid(Fx.RonBrokenStone, 0.02f, false);
            dark = Fx.Solid(Fx.RonBrokenStoneDark, 0.02f, false);

            knight = new GameObject("knight").transform;
            knight.SetParent(transform, false);
            knight.rotation = Quaternion.LookRotation(dir);

            // The figure's facing stays on knight, while the kneel and bob pitch only this child
            // pivot.
            tilt = new GameObject("tilt").transform;
            tilt.SetParent(knight, false);

            Fx.Part(tilt, PrimitiveType.Cylinder, new Vector3(0, 0.1f, 0), new Vector3(1.1f, 0.1f, 1.1f), Vector3.zero, dark);
            Fx.Part(tilt, PrimitiveType.Cylinder, new Vector3(0, 0.28f, 0), new Vector3(0.85f, 0.08f, 0.85f), Vector3.zero, stone);
            Fx.Part(tilt, PrimitiveType.Cylinder, new Vector3(0, 0.65f, -0.05f), new Vector3(0.6f, 0.32f, 0.6f), Vector3.zero, stone);
            Fx.Part(tilt, PrimitiveType.Cube, new Vector3(0, 1.15f, 0.05f), new Vector3(0.45f, 0.75f, 0.5f), new Vector3(-15, 0, 0), stone);
            Fx.Part(tilt, PrimitiveType.Cube, new Vector3(0, 1.55f, 0.3f), new Vector3(0.4f, 0.4f, 0.75f), new Vector3(25, 0, 0), stone);
            Fx.Part(tilt, PrimitiveType.Cube, new Vector3(0, 1.45f, 0.62f), new Vector3(0.32f, 0.25f, 0.3f), new Vector3(35, 0, 0), dark);
            for (int s = -1; s <= 1; s += 2)
                Fx.Part(tilt, PrimitiveType.Cube, new Vector3(s * 0.12f, 1.85f, 0.12f), new Vector3(0.08f, 0.22f, 0.1f), new Vector3(-10, 0, s * 10), stone);
            for (int i = 0; i < 5; i++)
                Fx.Part(tilt, PrimitiveType.Cube, new Vector3(0, 1.75f - i * 0.18f, -0.18f - i * 0.03f), new Vector3(0.12f, 0.16f, 0.12f), new Vector3(30, 0, 0), dark);

            dust = Fx.NewParticles(transform, "dust", 300, 0.6f);
            // The figure starts 2 units up, matching the drop that follows.
            knight.position = start + Vector3.up * 2f;
            RoundEvents.Started += Kill;
            RoundEvents.Ended += Kill;
        }

        void Kill() { if (this != null) Destroy(gameObject); }

        void Puff(Vector3 at, int n, float spread)
        {
            for (int i = 0; i < n; i++)
                Fx.Emit(dust, at + Random.insideUnitSphere * spread, Random.insideUnitSphere * 1.5f + Vector3.up,
                    Random.Range(0.15f, 0.4f), Random.Range(0.5f, 1f),
                    Color.Lerp(Fx.RonBrokenStone, Fx.DustColor, Random.value));
        }

        void Update()
        {
            t += Time.deltaTime;
            if (!crumbled)
            {
                if (t < 0.2f)
                {
                    // The drop is linear: at t = 0.1 the figure is 1 unit above the start.
                    knight.position = start + Vector3.up * (2f * (1f - t / 0.2f));
                    return;
                }
                if (t < Windup)
                {
                    // On the first windup frame the figure snaps to the start and puffs once.
                    // After that y equals floor, so the snap does not repeat, and it still happens
                    // if a long frame skipped the drop.
                    if (knight.position.y > floor + 0.001f)
                    {
                        knight.position = start;
                        Puff(start, 18, 0.6f);
                    }
                    // kneel goes from 0 to 1 over 0.25 s. The sine pitches the figure from 0 to
                    // -25 degrees and back, peaking at t = 0.325.
                    float kneel = (t - 0.2f) / (Windup - 0.2f);
                    tilt.localRotation = Quaternion.Euler(-25f * Mathf.Sin(kneel * Mathf.PI), 0, 0);
                    return;
                }
                // Distance is capped at dist. For example, with speed 4 and t = 1.45, d = 4.
                float d = Mathf.Min(dist, (t - Windup) * speed);
                // bob = |sin(2.2d)| lies in 0–1. It lifts the figure by up to 0.25 and pitches it
                // between 8 and -2 degrees.
                float bob = Mathf.Abs(Mathf.Sin(d * 2.2f));
                knight.position = start + dir * d + Vector3.up * bob * 0.25f;
                tilt.localRotation = Quaternion.Euler(8f - bob * 10f, 0, 0);
                if (Random.value < 0.5f)
                    Puff(knight.position, 1, 0.4f);
                // Crumble sets crumbled, so it runs only once.
                if (d >= dist)
                    Crumble();
                return;
            }
            crumbleT += Time.deltaTime;
            foreach (Chunk c in chunks)
            {
                if (c.T == null) continue;
                c.V += Vector3.down * 9.8f * Time.deltaTime;
                Vector3 p = c.T.position + c.V * Time.deltaTime;
                // On contact with the floor the chunk is clamped 0.05 above it, its horizontal
                // speed and spin are halved, and its vertical speed is reversed at a quarter.
                if (p.y < floor + 0.05f)
                {
                    p.y = floor + 0.05f;
                    c.V = new Vector3(c.V.x * 0.5f, -c.V.y * 0.25f, c.V.z * 0.5f);
                    c.Spin *= 0.5f;
                }
                c.T.position = p;
                c.T.Rotate(c.Spin * Time.deltaTime);
                // From 2.5 s onward each frame multiplies the scale by (1 - 2dt), shrinking the
                // chunks before the destroy at 3.5 s.
                if (crumbleT > 2.5f)
                    c.T.localScale *= 1f - Time.deltaTime * 2f;
            }
            if (crumbleT > 3.5f)
                Destroy(gameObject);
        }

        void Crumble()
        {
            crumbled = true;
            // The burst point is one unit above the figure's base.
            Vector3 center = knight.position + Vector3.up;
            Fx.PlaySound(impact, center);
            Puff(center, 40, 0.8f);
            knight.gameObject.SetActive(false);
            for (int i = 0; i < 16; i++)
            {
                // This local t is the chunk transform and hides the timer field inside the loop.
                Transform t = Fx.Part(transform, PrimitiveType.Cube, Vector3.zero, Vector3.one * Random.Range(0.12f, 0.3f),
                    Random.insideUnitSphere * 180f, i % 2 == 0 ? stone : dark).transform;
                t.position = center + Random.insideUnitSphere * 0.6f;
                // Velocity is biased upward by 2 and along dir by 1.5, so the debris carries the
                // charge forward.
                chunks.Add(new Chunk { T = t, V = Random.insideUnitSphere * 3f + Vector3.up * 2f + dir * 1.5f, Spin = Random.insideUnitSphere * 400f });
            }
        }

        void OnDestroy()
        {
            RoundEvents.Started -= Kill;
            RoundEvents.Ended -= Kill;
            if (stone != null) Destroy(stone);
            if (dark != null) Destroy(dark);
        }
    }
}
