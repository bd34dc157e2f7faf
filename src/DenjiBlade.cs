/*
 * Builds a purely visual saw blade from primitive parts under a new child transform, and moves its
 * teeth around the blade outline. The constructor creates a flat body, a rounded tip, a housing at
 * the root and a row of teeth. It then calls Spin once so the teeth start in place. Callers then
 * call Spin every frame with the frame time, and may read TipWorld for the world position of the
 * blade end.
 */
using System.Collections.Generic;
using FMODUnity;
using UnityEngine;

namespace JujutsuWand
{
    internal class DenjiBlade
    {
        public Transform Root;
        private float length, height;
        /// <summary>
        /// run only grows. Spin wraps it onto the outline, so teeth advance 9 units along the
        /// outline per second of dt.
        /// </summary>
        private float run;
        private List<Transform> teeth = new List<Transform>();

        public DenjiBlade(Transform parent, float length, float height)
        {
            this.length = length;
            this.height = height;

            Root = new GameObject("saw").transform;
            Root.SetParent(parent, false);

            Material mat = EdwardKitMat.Solid(DenjiFx.Steel, 0.10f);
            Material dark = EdwardKitMat.Solid(DenjiFx.SteelDark, 0f);
            Material housing = EdwardKitMat.Solid(DenjiFx.Housing, 0.05f);

            // 本体の板
            Strip(Fx.Part(Root, PrimitiveType.Cube, new Vector3(0f, 0f, length * 0.5f),
                new Vector3(0.05f, height, length), Vector3.zero, mat));
            // 先端(半円)
            Strip(Fx.Part(Root, PrimitiveType.Cylinder, new Vector3(0f, 0f, length),
                new Vector3(height, 0.025f, height), new Vector3(0f, 0f, 90f), mat));
            // 付け根のモーター筐体
            Strip(Fx.Part(Root, PrimitiveType.Cube, new Vector3(0f, -0.02f, -0.08f),
                new Vector3(0.16f, height * 1.4f, 0.24f), Vector3.zero, housing));

            // 周囲を回る刃
            int n = Mathf.Clamp(Mathf.RoundToInt(length * 18f), 10, 40);
            // The tooth count is length times 18, rounded and clamped to 10..40. For example,
            // length 0.9 gives 16.2, so 16 teeth, and length 1.0 gives 18.
            for (int i = 0; i < n; i++)
            {
                var t = Fx.Part(Root, PrimitiveType.Cube, Vector3.zero,
                    new Vector3(0.07f, 0.05f, 0.05f), Vector3.zero, dark);
                Strip(t);
                // A null part is skipped, so teeth may hold fewer entries than n.
                if (t != null) teeth.Add(t.transform);
            }

            // Without this first call every tooth would stay at the local origin until the first
            // frame update.
            Spin(0f);
        }

        // 見た目だけの部品なので、当たり判定と影を外す。
        private static void Strip(GameObject go)
        {
            if (go == null) return;
            var col = go.GetComponent<Collider>();
            if (col != null) Object.Destroy(col);
            var r = go.GetComponent<Renderer>();
            if (r != null) r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        }

        // 刃を板の周囲に沿って周回させる。
        public void Spin(float dt)
        {
            run += dt * 9f;
            float tip = length, arc = Mathf.PI * height * 0.5f;
            // The path is both straight edges plus two half circles of diameter height. With
            // length 0.9 and height 0.16, arc is about 0.251 and loop about 2.303.
            float loop = (tip + arc) * 2f;
            for (int i = 0; i < teeth.Count; i++)
            {
                var tooth = teeth[i];
                if (tooth == null) continue;
                // Each tooth is offset by an equal share of the loop, so the teeth stay evenly
                // spaced as run grows.
                float p = Mathf.Repeat(run + i * loop / teeth.Count, loop);
                Vector3 at;
                // Four segments in order: out along the top edge to the tip, over the front half
                // circle, back along the bottom edge, then around a rear half circle behind the
                // root. Every point sits 0.02 outside the blade's half height.
                if (p < tip) at = new Vector3(0f, height * 0.5f + 0.02f, p);
                else if (p < tip + arc)
                {
                    float a = (p - tip) / arc * Mathf.PI;
                    at = new Vector3(0f, Mathf.Cos(a) * (height * 0.5f + 0.02f), tip + Mathf.Sin(a) * (height * 0.5f + 0.02f));
                }
                else if (p < tip * 2f + arc) at = new Vector3(0f, -height * 0.5f - 0.02f, tip - (p - tip - arc));
                else
                {
                    float a = (p - tip * 2f - arc) / arc * Mathf.PI;
                    at = new Vector3(0f, -Mathf.Cos(a) * (height * 0.5f + 0.02f), -Mathf.Sin(a) * (height * 0.5f + 0.02f));
                }
                tooth.localPosition = at;
            }
        }

        /// <summary>
        /// Reads the end of the straight body in world space, so it follows the root's position,
        /// rotation and z scale.
        /// </summary>
        public Vector3 TipWorld { get { return Root.TransformPoint(new Vector3(0f, 0f, length)); } }
    }
}
