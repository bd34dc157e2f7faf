using System;
using System.Collections.Generic;
using UnityEngine;
using Mirror;
using YAPYAP;

namespace JujutsuWand
{
    /// Shared look for the puppet builders: a wood/metal palette, a procedural grain texture, wood, metal
    /// and glow materials, a spike mesh for thin tapered parts, limb placement, ground and obstacle
    /// raycasts, and a network object lookup.
    internal static class SasoriLook
    {
        // Earth on wood, close: dark hollow wood brown, warm wood, bronze trim.
        public static readonly Color WoodDark = new Color(0.30f, 0.19f, 0.12f, 1f);
        public static readonly Color WoodMid = new Color(0.47f, 0.31f, 0.19f, 1f);
        public static readonly Color WoodLight = new Color(0.64f, 0.47f, 0.31f, 1f);
        public static readonly Color WoodPale = new Color(0.80f, 0.68f, 0.52f, 1f);
        public static readonly Color Lacquer = new Color(0.40f, 0.13f, 0.10f, 1f);
        public static readonly Color Metal = new Color(0.44f, 0.45f, 0.49f, 1f);
        public static readonly Color Iron = new Color(0.15f, 0.15f, 0.18f, 1f);
        public static readonly Color IronLight = new Color(0.32f, 0.32f, 0.36f, 1f);
        // poison, and the thread's cold blue
        public static readonly Color Poison = new Color(0.48f, 1f, 0.32f, 1f);
        public static readonly Color PoisonDark = new Color(0.22f, 0.55f, 0.14f, 1f);
        public static readonly Color Thread = new Color(0.55f, 0.85f, 1f, 1f);

        // ── procedural textures ───────────────────────────────────────────────────────────────────────────

        private static Texture2D grain;

        /// Shared grain texture: per-column microsurface tone with a slow wavy striation, plus a few
        /// darker knot marks.
        public static Texture2D Grain
        {
            get
            {
                if (grain != null) { return grain; }
                // Built once on first use; HideAndDontSave keeps it out of the scene and its
                // saves.
                grain = new Texture2D(32, 64, TextureFormat.RGBA32, true);
                grain.wrapMode = TextureWrapMode.Repeat;
                grain.filterMode = FilterMode.Bilinear;
                grain.hideFlags = HideFlags.HideAndDontSave;
                // A fixed seed, so every run and every client gets the same grain.
                System.Random r = new System.Random(10401);
                // per-column micro-tone plus a slow sine striation along the length.
                float[] col = new float[32];
                for (int x = 0; x < 32; x++) { col[x] = 0.86f + (float)r.NextDouble() * 0.14f; }
                Color32[] px = new Color32[32 * 64];
                for (int y = 0; y < 64; y++)
                {
                    for (int x = 0; x < 32; x++)
                    {
                        // The inner sine bends the stripes along y, so they wave instead of
                        // running straight down the texture.
                        float stripes = Mathf.Sin((x + Mathf.Sin(y * 0.2f) * 2.5f) * 0.9f) * 0.06f;
                        float v = col[x] + stripes + ((float)r.NextDouble() - 0.5f) * 0.05f;
                        px[y * 32 + x] = Grey(v);
                    }
                }
                // a few dark knot marks
                for (int k = 0; k < 3; k++)
                {
                    int cx = r.Next(32), cy = r.Next(64);
                    for (int yy = -3; yy <= 3; yy++)
                    {
                        for (int xx = -2; xx <= 2; xx++)
                        {
                            // Ellipse test: 2 pixels wide and 3 tall, so each knot stretches along
                            // the grain.
                            if ((xx * xx) / 4f + (yy * yy) / 9f > 1f) { continue; }
                            // Wraps around the edges so knots tile cleanly with the Repeat wrap
                            // mode.
                            int x = (cx + xx + 32) % 32, y = (cy + yy + 64) % 64;
                            px[y * 32 + x] = Grey(0.68f);
                        }
                    }
                }
                grain.SetPixels32(px);
                // The second argument makes the texture non-readable once uploaded, so its pixels
                // cannot be changed after this.
                grain.Apply(true, true);
                return grain;
            }
        }

        private static Color32 Grey(float v)
        {
            byte b = (byte)Mathf.RoundToInt(Mathf.Clamp01(v) * 255f);
            return new Color32(b, b, b, 255);
        }

        /// <summary>
        /// Grain-textured wood material: a solid material in the given colour carrying the shared grain
        /// texture at the given tiling, with low smoothness. Texture failures leave the plain colour.
        /// </summary>
        public static Material Wood(Color c, float tiling = 1.5f)
        {
            Material m = Fx.Solid(c, 0.04f, false);
            // If texturing throws, the exception is swallowed and the plain coloured material is
            // still returned.
            try
            {
                GameLook.Pixel(Grain);
                Fx.SetMainTexture(m, Grain, new Vector2(tiling, tiling));
                Fx.SetSmoothness(m, 0.22f);
            }
            catch (Exception) { }
            return m;
        }

        /// <summary>Metallic material (bronze trim, iron carcass, steel blade): a solid material in the
        /// given colour with the given smoothness.</summary>
        public static Material MetalMat(Color c, float shine = 0.55f)
        {
            Material m = Fx.Solid(c, 0.04f, false);
            try { Fx.SetSmoothness(m, shine); }
            catch (Exception) { }
            return m;
        }

        /// <summary>Glowing material for emissive parts (eyes, fittings, poison, thread, powder).</summary>
        public static Material Glow(Color c, float glow = 0.9f)
        {
            return Fx.Solid(c, glow);
        }

        // ── spike mesh (non-stock silhouette) ─────────────────────────────────────────────────────────────

        private static Mesh spike;

        /// <summary>
        /// 6-sided hexagonal pyramid from base ring (radius 1, y=0) to apex (y=1), built once and cached.
        /// Used for needle fingers, claw tips and bladed thread interfaces.
        /// </summary>
        public static Mesh Spike
        {
            get
            {
                if (spike != null) { return spike; }
                List<Vector3> verts = new List<Vector3>();
                List<int> tris = new List<int>();
                for (int i = 0; i < 6; i++)
                {
                    // Six wedges around the unit circle, each one a side face and a base cap face
                    // sharing the same two rim points.
                    float a0 = (i / 6f) * Mathf.PI * 2f, a1 = ((i + 1) / 6f) * Mathf.PI * 2f;
                    Vector3 p0 = new Vector3(Mathf.Cos(a0), 0f, Mathf.Sin(a0));
                    Vector3 p1 = new Vector3(Mathf.Cos(a1), 0f, Mathf.Sin(a1));
                    // side triangle up to the apex
                    int s = verts.Count;
                    verts.Add(p0); verts.Add(Vector3.up); verts.Add(p1);
                    tris.Add(s); tris.Add(s + 1); tris.Add(s + 2);
                    // base cap triangle, so a tip tilted below horizontal is still closed
                    int k = verts.Count;
                    verts.Add(p0); verts.Add(p1); verts.Add(Vector3.zero);
                    tris.Add(k); tris.Add(k + 1); tris.Add(k + 2);
                }
                Mesh m = new Mesh() { name = "MOD_SasoriSpike", hideFlags = HideFlags.HideAndDontSave };
                m.SetVertices(verts);
                m.SetTriangles(tris, 0);
                m.RecalculateNormals();
                // If the first side's normal points inward, flip the winding of every triangle.
                Vector3[] n = m.normals;
                Vector3 tipCenter = (verts[0] + verts[2]) * 0.5f;
                // Checks against an outward, slightly upward direction from the first side's
                // midpoint; a negative dot means the winding faces inward.
                if (Vector3.Dot(n[0], new Vector3(tipCenter.x, 0.3f, tipCenter.z)) < 0f)
                {
                    for (int k = 0; k < tris.Count; k += 3) { int u = tris[k + 1]; tris[k + 1] = tris[k + 2]; tris[k + 2] = u; }
                    m.SetTriangles(tris, 0);
                    m.RecalculateNormals();
                }
                m.RecalculateBounds();
                GameLook.EnsureColors(m);
                spike = m;
                return spike;
            }
        }

        /// <summary>A part that renders the general MESH via MeshRenderer (character art and spikes).</summary>
        public static GameObject MeshPart(Transform parent, Mesh mesh, Vector3 pos, Vector3 scale,
            Quaternion rot, Material mat)
        {
            GameObject o = new GameObject("part");
            o.transform.SetParent(parent, false);
            o.transform.localPosition = pos;
            o.transform.localRotation = rot;
            o.transform.localScale = scale;
            MeshFilter f = o.AddComponent<MeshFilter>();
            f.sharedMesh = mesh;
            MeshRenderer mr = o.AddComponent<MeshRenderer>();
            mr.sharedMaterial = mat;
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            mr.receiveShadows = false;
            return o;
        }

        /// <summary>Orient and stretch a part from a to b (segment part spanning y in [-h,h]).</summary>
        public static void Limb(Transform t, Vector3 a, Vector3 b, float thickness)
        {
            if (t == null) { return; }
            Vector3 d = b - a;
            float len = d.magnitude;
            t.localPosition = (a + b) * 0.5f;
            // When both points coincide the direction is undefined, so no rotation is applied.
            t.localRotation = len > 0.0001f ? Quaternion.FromToRotation(Vector3.up, d / len)
                                            : Quaternion.identity;
            // Y scale is half the length, for a part spanning y -1..1; the 0.001 floor keeps a
            // zero-length limb from getting a zero scale.
            t.localScale = new Vector3(thickness, Mathf.Max(0.001f, len * 0.5f), thickness);
        }

        // ── ground contact ────────────────────────────────────────────────────────────────────────────────

        /// <summary>Ground height under `from`, looking down at most `reach`. Triggers, colliders under
        /// `ignore`, non-kinematic bodies, pawns and NPCs are skipped; the nearest remaining hit wins.
        /// Falls back to `from.y` minus `reach` (at most 2) when nothing solid qualifies.</summary>
        public static float FloorY(Vector3 from, float reach, Transform ignore)
        {
            RaycastHit[] hits = Physics.RaycastAll(from, Vector3.down, reach, ~0,
                QueryTriggerInteraction.Ignore);
            float nearest = float.MaxValue;
            // Only the found branch returns floor; when nothing qualifies the return uses from.y -
            // min(reach, 2), so reach 10 drops only 2.
            float floor = from.y - reach;
            bool found = false;
            foreach (RaycastHit h in hits)
            {
                if (h.collider == null) { continue; }
                if (ignore != null && h.collider.transform.IsChildOf(ignore)) { continue; }
                // Moving physics bodies are skipped as ground; kinematic ones still count.
                if (h.collider.attachedRigidbody != null && !h.collider.attachedRigidbody.isKinematic) { continue; }
                if (h.collider.GetComponentInParent<Pawn>() != null) { continue; }
                if (h.collider.GetComponentInParent<NpcBehaviour>() != null) { continue; }
                if (h.distance < nearest)
                {
                    nearest = h.distance;
                    floor = h.point.y;
                    found = true;
                }
            }
            return found ? floor : from.y - Mathf.Min(reach, 2f);
        }

        /// <summary>
        /// Distance along `dir` to the nearest blocking surface, or `reach` when nothing blocks. The same
        /// colliders are skipped as in FloorY.
        /// </summary>
        public static float Clear(Vector3 from, Vector3 dir, float reach, Transform ignore)
        {
            RaycastHit[] hits = Physics.RaycastAll(from, dir, reach, ~0, QueryTriggerInteraction.Ignore);
            // Starting at reach means a clear path returns reach itself.
            float nearest = reach;
            foreach (RaycastHit h in hits)
            {
                if (h.collider == null) { continue; }
                if (ignore != null && h.collider.transform.IsChildOf(ignore)) { continue; }
                if (h.collider.attachedRigidbody != null && !h.collider.attachedRigidbody.isKinematic) { continue; }
                if (h.collider.GetComponentInParent<Pawn>() != null) { continue; }
                if (h.collider.GetComponentInParent<NpcBehaviour>() != null) { continue; }
                if (h.distance < nearest) { nearest = h.distance; }
            }
            return nearest;
        }

        // ── resolution ────────────────────────────────────────────────────────────────────────────────────

        /// <see cref="NetworkClient"/>.spawned lookup by net id; null when absent.
        public static GameObject Find(uint netId)
        {
            NetworkIdentity id;
            // Id 0 is treated as "no object" and gives null without a lookup.
            if (netId != 0u && NetworkClient.spawned.TryGetValue(netId, out id) && id != null)
            {
                return id.gameObject;
            }
            return null;
        }
    }
}
