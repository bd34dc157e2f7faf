/*
 * Spawns a short burst of cream-coloured quad shards on a rectangle and flings them outward. Init
 * must run first: it builds one shared tinted material and fills three parallel lists (shards,
 * velocities, spin rates) that share the same index. Update then moves each shard under gravity
 * and fades the shared material's alpha. After Life seconds it destroys its own GameObject, and
 * OnDestroy destroys the material.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using YAPYAP;

namespace JujutsuWand
{
    class NaoyaShardsFx : MonoBehaviour
    {
        /// <summary>
        /// Seconds until the burst removes itself; it also sets how fast the alpha fades.
        /// </summary>
        const float Life = 0.9f;
        readonly List<Transform> shards = new List<Transform>();
        readonly List<Vector3> vel = new List<Vector3>();
        readonly List<Vector3> spin = new List<Vector3>();
        Material mat;
        float t;

        public void Init(Vector3 center, Vector3 right, Vector3 up, float w, float h)
        {
            // All shards use this one material, so a single SetColor in Update fades every shard
            // together.
            mat = Fx.Tinted(new Color(Fx.NaoyaCream.r, Fx.NaoyaCream.g, Fx.NaoyaCream.b, 0.6f));
            // The rectangle's normal. Each shard faces along it and gets a random push along it.
            Vector3 normal = Vector3.Cross(right, up);
            for (int i = 0; i < 18; i++)
            {
                // The offsets fall in [-w/2, w/2] and [-h/2, h/2], so the shards cover a w×h
                // rectangle centred on center.
                Vector3 p = center + right * UnityEngine.Random.Range(-w, w) * 0.5f + up * UnityEngine.Random.Range(-h, h) * 0.5f;
                float big = UnityEngine.Random.Range(0.12f, 0.32f);
                GameObject s = Fx.Part(transform, PrimitiveType.Quad, Vector3.zero,
                    new Vector3(big, big * UnityEngine.Random.Range(0.5f, 1.4f), 1f),
                    new Vector3(0f, 0f, UnityEngine.Random.Range(0f, 360f)), mat);
                s.transform.position = p;
                // This world rotation replaces the random local rotation given to Part: it faces
                // the plane, then spins a random amount about the normal.
                s.transform.rotation = Quaternion.LookRotation(normal, up) * Quaternion.Euler(0f, 0f, UnityEngine.Random.Range(0f, 360f));
                shards.Add(s.transform);
                // A shard that lands exactly on center gets a zero direction, so it gets no
                // outward push, only the normal and upward parts.
                Vector3 dir = (p - center).normalized;
                vel.Add(dir * UnityEngine.Random.Range(3f, 7f) + normal * UnityEngine.Random.Range(-2f, 2f) + Vector3.up * UnityEngine.Random.Range(1f, 3f));
                spin.Add(UnityEngine.Random.insideUnitSphere * 720f);
            }
        }

        void Update()
        {
            float dt = Time.deltaTime;
            t += dt;
            for (int i = 0; i < shards.Count; i++)
            {
                // Shards destroyed by other code are skipped. The index still lines up with vel
                // and spin, because nothing is ever removed from the lists.
                if (shards[i] == null) continue;
                vel[i] += Physics.gravity * dt;
                shards[i].position += vel[i] * dt;
                shards[i].Rotate(spin[i] * dt, Space.World);
            }
            Fx.SetColor(mat, new Color(Fx.NaoyaCream.r, Fx.NaoyaCream.g, Fx.NaoyaCream.b,
                0.6f * (1f - Mathf.Clamp01(t / Life))));
            if (t >= Life) Destroy(gameObject);
        }

        void OnDestroy()
        {
            if (mat != null) UnityEngine.Object.Destroy(mat);
        }
    }
}
