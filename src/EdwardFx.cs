/*
 * A shared colour palette and static spawners for stone and blue effects. Spikes, Circle and Hands
 * each create a named GameObject, add the matching component and call its Init; they do nothing
 * while Fx.LineMaterial is null. Crackle redraws an existing line as a jagged bolt, and Spike
 * builds a tapered three-block spike whose blocks carry no colliders or shadows.
 */
using System;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    internal static class EdwardFx
    {
        public static readonly Color Blue = new Color(0.45f, 0.75f, 1f, 1f);
        public static readonly Color BlueCore = new Color(0.85f, 0.95f, 1f, 1f);
        public static readonly Color Red = new Color(1f, 0.15f, 0.12f, 1f);
        public static readonly Color Stone = new Color(0.52f, 0.47f, 0.41f, 1f);
        public static readonly Color StoneDark = new Color(0.36f, 0.32f, 0.28f, 1f);
        public static readonly Color Dust = new Color(0.62f, 0.56f, 0.48f, 1f);

        public static void Spikes(Vector3 casterPos, float yaw, float length, float spacing, bool boosted, FMODUnity.EventReference impact)
        {
            if (Fx.LineMaterial == null) return;
            new GameObject("MOD_EdwardSpikes")
                .AddComponent<EdwardSpikesFx>()
                .Init(casterPos, yaw, length, spacing, boosted, impact);
        }

        public static void Circle(Vector3 at, float radius, float life, Color color)
        {
            if (Fx.LineMaterial == null) return;
            new GameObject("MOD_EdwardCircle")
                .AddComponent<EdwardCircleFx>()
                .Init(at, radius, life, color);
        }

        public static void Hands(Vector3 at, uint npcId, float seconds, FMODUnity.EventReference impact)
        {
            if (Fx.LineMaterial == null) return;
            new GameObject("MOD_EdwardHands")
                .AddComponent<EdwardHandsFx>()
                .Init(at, npcId, seconds, impact);
        }

        /// <summary>
        /// The endpoints stay exactly on a and b. Interior points are spread evenly along the
        /// segment and each is pushed up to jitter in a random direction; with 5 positions, u runs
        /// 0, 0.25, 0.5, 0.75, 1.
        /// </summary>
        public static void Crackle(LineRenderer lr, Vector3 a, Vector3 b, float jitter)
        {
            int n = lr.positionCount;
            for (int i = 0; i < n; i++)
            {
                float u = i / (float)(n - 1);
                Vector3 p = Vector3.Lerp(a, b, u);
                if (i > 0 && i < n - 1)
                    p += UnityEngine.Random.insideUnitSphere * jitter;
                lr.SetPosition(i, p);
            }
        }

        /// <summary>
        /// The three blocks take 42%, 34% and 30% of height. Each is narrower than the one below
        /// and sinks 0.05 into it. For height 2 the centres sit at 0.42, 1.13 and 1.72, and the top
        /// reaches about 2.02. The whole spike gets a random yaw and is tilted by up to 14 degrees
        /// on x and z.
        /// </summary>
        public static Transform Spike(Transform parent, float height, float width, Material a, Material b)
        {
            Transform s = new GameObject("spike").transform;
            s.SetParent(parent, false);
            s.localRotation = Quaternion.Euler(UnityEngine.Random.Range(-14f, 14f), UnityEngine.Random.Range(0f, 360f), UnityEngine.Random.Range(-14f, 14f));
            float d1 = height * 0.42f, d2 = height * 0.34f, d3 = height * 0.3f;
            Part(s, new Vector3(0f, d1 * 0.5f, 0f), new Vector3(width, d1, width), UnityEngine.Random.Range(0f, 30f), a);
            Part(s, new Vector3(0f, d1 + d2 * 0.5f - 0.05f, 0f), new Vector3(width * 0.66f, d2, width * 0.66f), UnityEngine.Random.Range(20f, 60f), b);
            Part(s, new Vector3(0f, d1 + d2 + d3 * 0.5f - 0.1f, 0f), new Vector3(width * 0.32f, d3, width * 0.32f), UnityEngine.Random.Range(30f, 70f), a);
            return s;
        }

        private static void Part(Transform parent, Vector3 pos, Vector3 scale, float yaw, Material m)
        {
            GameObject go = Fx.Part(parent, PrimitiveType.Cube, pos, scale, new Vector3(0f, yaw, 0f), m);
            // If Fx.Part returns null, nothing more is done for that block.
            if (go == null) return;
            Collider col = go.GetComponent<Collider>();
            // The collider is removed and shadow casting is switched off, so the block only shows
            // and never blocks or shades anything.
            if (col != null) UnityEngine.Object.Destroy(col);
            Renderer r = go.GetComponent<Renderer>();
            if (r != null) r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        }
    }
}
