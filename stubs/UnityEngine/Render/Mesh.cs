// Stand-in for the Unity engine (see README.md): Mesh, a holder of vertex and index data with
// bounds and normals recalculated for real. Nothing is uploaded or drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        // The arrays are only ever replaced, never written into, so a copy made by Instantiate
        // (which copies fields one by one) can share them safely; the submesh list and the uv
        // channels are replaced as a whole for the same reason.
        private Vector3[] m_Vertices = new Vector3[0];
        private Vector3[] m_Normals = new Vector3[0];
        private Vector4[] m_Tangents = new Vector4[0];
        private Color[] m_Colors = new Color[0];
        /// <summary>
        /// Only four uv channels exist here, so SetUVs and GetUVs with a channel from 4 to 7 throw,
        /// unlike Unity, which has eight.
        /// </summary>
        private Vector2[][] m_UVs = { new Vector2[0], new Vector2[0], new Vector2[0], new Vector2[0] };
        private int[][] m_SubMeshes = { new int[0] };
        private Bounds m_Bounds;

        public Mesh() { name = ""; }

        public bool isReadable { get; internal set; } = true;
        public IndexFormat indexFormat { get; set; } = IndexFormat.UInt16;
        public int vertexCount => m_Vertices.Length;
        public Bounds bounds { get => m_Bounds; set => m_Bounds = value; }
        public bool isDynamic { get; private set; }

        public int subMeshCount
        {
            get => m_SubMeshes.Length;
            set
            {
                var list = new List<int[]>(m_SubMeshes);
                int n = Math.Max(1, value);
                while (list.Count < n) list.Add(new int[0]);
                while (list.Count > n) list.RemoveAt(list.Count - 1);
                m_SubMeshes = list.ToArray();
            }
        }

        /// <summary>Setting vertices updates the bounds, as the engine does.</summary>
        public Vector3[] vertices
        {
            get => (Vector3[])m_Vertices.Clone();
            set
            {
                // No check is made here that the triangles already set still fit the new vertices,
                // unlike Unity, which logs an error when the new array is shorter than the indices
                // need.
                m_Vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0];
                RecalculateBounds();
            }
        }

        /// <summary>
        /// Normals, tangents and colors, like the uv channels below, take an array of any length
        /// here with no error, unlike Unity, which logs an error and keeps the old data when the
        /// length differs from vertexCount.
        /// </summary>
        public Vector3[] normals { get => (Vector3[])m_Normals.Clone(); set => m_Normals = Copy(value); }
        public Vector4[] tangents { get => (Vector4[])m_Tangents.Clone(); set => m_Tangents = Copy(value); }
        public Color[] colors { get => (Color[])m_Colors.Clone(); set => m_Colors = Copy(value); }

        public Color32[] colors32
        {
            get
            {
                var a = new Color32[m_Colors.Length];
                for (int i = 0; i < a.Length; i++) a[i] = m_Colors[i];
                return a;
            }
            set
            {
                m_Colors = new Color[value != null ? value.Length : 0];
                for (int i = 0; i < m_Colors.Length; i++) m_Colors[i] = value[i];
            }
        }

        public Vector2[] uv { get => (Vector2[])m_UVs[0].Clone(); set => SetUV(0, value); }
        public Vector2[] uv2 { get => (Vector2[])m_UVs[1].Clone(); set => SetUV(1, value); }
        public Vector2[] uv3 { get => (Vector2[])m_UVs[2].Clone(); set => SetUV(2, value); }
        public Vector2[] uv4 { get => (Vector2[])m_UVs[3].Clone(); set => SetUV(3, value); }

        private void SetUV(int channel, Vector2[] value)
        {
            var channels = (Vector2[][])m_UVs.Clone();
            channels[channel] = Copy(value);
            m_UVs = channels;
        }

        /// <summary>All submeshes' triangles in one array; setting puts them in one submesh.</summary>
        public int[] triangles
        {
            get
            {
                var all = new List<int>();
                foreach (int[] s in m_SubMeshes) all.AddRange(s);
                return all.ToArray();
            }
            set
            {
                subMeshCount = 1;
                SetTriangles(value, 0);
            }
        }

        private static T[] Copy<T>(T[] a) => a != null ? (T[])a.Clone() : new T[0];

        public void Clear() => Clear(true);

        /// <summary>
        /// keepVertexLayout is ignored here and everything is reset either way, unlike Unity, where
        /// it decides whether the vertex attribute layout is kept.
        /// </summary>
        public void Clear(bool keepVertexLayout)
        {
            m_Vertices = new Vector3[0];
            m_Normals = new Vector3[0];
            m_Tangents = new Vector4[0];
            m_Colors = new Color[0];
            m_UVs = new[] { new Vector2[0], new Vector2[0], new Vector2[0], new Vector2[0] };
            m_SubMeshes = new[] { new int[0] };
            m_Bounds = new Bounds(Vector3.zero, Vector3.zero);
        }

        public void MarkDynamic() { isDynamic = true; }
        /// <summary>
        /// Only the flag changes here, and the arrays stay readable through every getter, unlike
        /// Unity, which frees the readable copy so later reads fail.
        /// </summary>
        public void UploadMeshData(bool markNoLongerReadable) { if (markNoLongerReadable) isReadable = false; }
        /// <summary>
        /// Does nothing here, unlike Unity, which reorders vertices and indices for the GPU.
        /// </summary>
        public void Optimize() { }

        public void SetVertices(Vector3[] inVertices) => vertices = inVertices;
        public void SetVertices(List<Vector3> inVertices) => vertices = inVertices?.ToArray();
        public void GetVertices(List<Vector3> vertices) { vertices.Clear(); vertices.AddRange(m_Vertices); }
        public void SetNormals(Vector3[] inNormals) => normals = inNormals;
        public void SetNormals(List<Vector3> inNormals) => normals = inNormals?.ToArray();
        public void GetNormals(List<Vector3> normals) { normals.Clear(); normals.AddRange(m_Normals); }
        public void SetTangents(List<Vector4> inTangents) => tangents = inTangents?.ToArray();
        public void SetColors(Color[] inColors) => colors = inColors;
        public void SetColors(List<Color> inColors) => colors = inColors?.ToArray();
        public void SetColors(List<Color32> inColors) => colors32 = inColors?.ToArray();
        public void SetUVs(int channel, List<Vector2> uvs) => SetUV(channel, uvs?.ToArray());
        public void SetUVs(int channel, Vector2[] uvs) => SetUV(channel, uvs);
        public void GetUVs(int channel, List<Vector2> uvs) { uvs.Clear(); uvs.AddRange(m_UVs[channel]); }

        public void SetTriangles(int[] triangles, int submesh) => SetTriangles(triangles, submesh, true);
        public void SetTriangles(List<int> triangles, int submesh) => SetTriangles(triangles?.ToArray(), submesh, true);
        public void SetTriangles(List<int> triangles, int submesh, bool calculateBounds) => SetTriangles(triangles?.ToArray(), submesh, calculateBounds);

        public void SetTriangles(int[] triangles, int submesh, bool calculateBounds)
        {
            int[] t = Copy(triangles);
            if (t.Length % 3 != 0) { Debug.LogError("Failed setting triangles. The number of supplied triangle indices must be a multiple of 3."); return; }
            foreach (int i in t)
                if (i < 0 || i >= m_Vertices.Length) { Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices."); return; }
            SetSubMesh(submesh, t);
            if (calculateBounds) RecalculateBounds();
        }

        /// <summary>
        /// The topology is ignored here, the indices are not checked against vertexCount and bounds
        /// are not recalculated, unlike Unity, which checks the indices and by default updates the
        /// bounds.
        /// </summary>
        public void SetIndices(int[] indices, MeshTopology topology, int submesh)
        {
            SetSubMesh(submesh, Copy(indices));
        }

        private void SetSubMesh(int submesh, int[] indices)
        {
            if (submesh >= m_SubMeshes.Length) subMeshCount = submesh + 1;
            var all = (int[][])m_SubMeshes.Clone();
            all[submesh] = indices;
            m_SubMeshes = all;
        }

        public int[] GetTriangles(int submesh) => (int[])m_SubMeshes[submesh].Clone();
        public int[] GetIndices(int submesh) => GetTriangles(submesh);
        public uint GetIndexCount(int submesh) => (uint)m_SubMeshes[submesh].Length;

        /// <summary>The box around every vertex.</summary>
        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { m_Bounds = new Bounds(Vector3.zero, Vector3.zero); return; }
            Vector3 min = m_Vertices[0], max = m_Vertices[0];
            foreach (Vector3 v in m_Vertices)
            {
                min = Vector3.Min(min, v);
                max = Vector3.Max(max, v);
            }
            m_Bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        /// <summary>Each vertex's normal is the normalised sum of its triangles' area-weighted normals.</summary>
        public void RecalculateNormals()
        {
            var n = new Vector3[m_Vertices.Length];
            foreach (int[] tris in m_SubMeshes)
            {
                for (int i = 0; i + 2 < tris.Length; i += 3)
                {
                    int a = tris[i], b = tris[i + 1], c = tris[i + 2];
                    Vector3 face = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]);
                    n[a] += face; n[b] += face; n[c] += face;
                }
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            m_Normals = n;
        }

        /// <summary>A new mesh with the same data.</summary>
        internal Mesh Copy(string newName)
        {
            var m = new Mesh { name = newName };
            CopyInto(m);
            return m;
        }

        internal void CopyInto(Mesh m)
        {
            m.m_Vertices = m_Vertices; m.m_Normals = m_Normals; m.m_Tangents = m_Tangents; m.m_Colors = m_Colors;
            m.m_UVs = (Vector2[][])m_UVs.Clone();
            m.m_SubMeshes = (int[][])m_SubMeshes.Clone();
            m.m_Bounds = m_Bounds;
            m.indexFormat = indexFormat;
        }

        /// <summary>
        /// Every tangent is the fixed (1, 0, 0, 1) here, unlike Unity, which derives tangents from
        /// the uvs and normals.
        /// </summary>
        public void RecalculateTangents()
        {
            m_Tangents = new Vector4[m_Vertices.Length];
            for (int i = 0; i < m_Tangents.Length; i++) m_Tangents[i] = new Vector4(1f, 0f, 0f, 1f);
        }

        // ---------------------------------------------------------------- the built-in primitives

        private static readonly Dictionary<PrimitiveType, Mesh> s_Primitives = new Dictionary<PrimitiveType, Mesh>();

        /// <summary>The shared built-in mesh of a primitive, with the engine's sizes: a unit cube,
        /// a sphere of radius 0.5, a capsule and a cylinder 2 high and 0.5 in radius along y, a
        /// 10 x 10 plane in xz and a unit quad in xy facing -z. (For GameObject.CreatePrimitive.)</summary>
        internal static Mesh Primitive(PrimitiveType type)
        {
            if (s_Primitives.TryGetValue(type, out Mesh cached) && cached != null) return cached;
            var verts = new List<Vector3>();
            var uvs = new List<Vector2>();
            var tris = new List<int>();
            // The shapes are tessellated here with their own segment counts (the sphere has 24 by
            // 16), so vertex and triangle counts differ from Unity's built-in meshes.
            switch (type)
            {
                case PrimitiveType.Cube:
                    foreach (Vector3 n in new[] { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back })
                    {
                        Vector3 u = Mathf.Abs(n.y) > 0.5f ? Vector3.right : Vector3.up;
                        Vector3 v = Vector3.Cross(n, u);
                        int b = verts.Count;
                        verts.Add((n - u - v) * 0.5f); verts.Add((n + u - v) * 0.5f); verts.Add((n + u + v) * 0.5f); verts.Add((n - u + v) * 0.5f);
                        uvs.Add(new Vector2(0f, 0f)); uvs.Add(new Vector2(1f, 0f)); uvs.Add(new Vector2(1f, 1f)); uvs.Add(new Vector2(0f, 1f));
                        AddQuadFacing(tris, verts, b, n);
                    }
                    break;
                case PrimitiveType.Sphere:
                    Lathe(verts, uvs, tris, 24, 16, t => new Vector2(0.5f * Mathf.Sin(t * Mathf.PI), -0.5f * Mathf.Cos(t * Mathf.PI)));
                    break;
                case PrimitiveType.Capsule:
                    Lathe(verts, uvs, tris, 24, 18, t =>
                    {
                        // Lower half-sphere (0..1/3), the straight side (1/3..2/3), upper half-sphere.
                        if (t < 1f / 3f) { float a = t * 1.5f * Mathf.PI; return new Vector2(0.5f * Mathf.Sin(a), -0.5f - 0.5f * Mathf.Cos(a)); }
                        if (t > 2f / 3f) { float a = (t - 2f / 3f) * 1.5f * Mathf.PI + Mathf.PI * 0.5f; return new Vector2(0.5f * Mathf.Sin(a), 0.5f - 0.5f * Mathf.Cos(a)); }
                        return new Vector2(0.5f, -0.5f + (t - 1f / 3f) * 3f);
                    });
                    break;
                case PrimitiveType.Cylinder:
                    Lathe(verts, uvs, tris, 24, 1, t => new Vector2(0.5f, t * 2f - 1f));
                    foreach (float y in new[] { -1f, 1f })
                    {
                        int centre = verts.Count;
                        verts.Add(new Vector3(0f, y, 0f)); uvs.Add(new Vector2(0.5f, 0.5f));
                        for (int i = 0; i < 24; i++)
                        {
                            float a = i * Mathf.PI * 2f / 24f;
                            verts.Add(new Vector3(0.5f * Mathf.Cos(a), y, 0.5f * Mathf.Sin(a)));
                            uvs.Add(new Vector2(0.5f + 0.5f * Mathf.Cos(a), 0.5f + 0.5f * Mathf.Sin(a)));
                        }
                        for (int i = 0; i < 24; i++)
                        {
                            int a = centre + 1 + i, b = centre + 1 + (i + 1) % 24;
                            if (y > 0f) tris.AddRange(new[] { centre, b, a }); else tris.AddRange(new[] { centre, a, b });
                        }
                    }
                    break;
                case PrimitiveType.Plane:
                    for (int z = 0; z <= 10; z++)
                        for (int x = 0; x <= 10; x++)
                        {
                            verts.Add(new Vector3(5f - x, 0f, 5f - z));
                            uvs.Add(new Vector2(x / 10f, z / 10f));
                        }
                    for (int z = 0; z < 10; z++)
                        for (int x = 0; x < 10; x++)
                        {
                            int b = z * 11 + x;
                            AddQuadFacing(tris, verts, b, b + 1, b + 12, b + 11, Vector3.up);
                        }
                    break;
                default:
                    verts.Add(new Vector3(-0.5f, -0.5f, 0f)); verts.Add(new Vector3(0.5f, -0.5f, 0f));
                    verts.Add(new Vector3(0.5f, 0.5f, 0f)); verts.Add(new Vector3(-0.5f, 0.5f, 0f));
                    uvs.Add(new Vector2(0f, 0f)); uvs.Add(new Vector2(1f, 0f)); uvs.Add(new Vector2(1f, 1f)); uvs.Add(new Vector2(0f, 1f));
                    AddQuadFacing(tris, verts, 0, Vector3.back);
                    break;
            }
            var mesh = new Mesh { name = type.ToString() };
            mesh.vertices = verts.ToArray();
            mesh.uv = uvs.ToArray();
            mesh.SetTriangles(tris, 0);
            mesh.RecalculateNormals();
            s_Primitives[type] = mesh;
            return mesh;
        }

        private static void AddQuadFacing(List<int> tris, List<Vector3> verts, int b, Vector3 normal)
            => AddQuadFacing(tris, verts, b, b + 1, b + 2, b + 3, normal);

        /// <summary>Two triangles over the quad a-b-c-d, wound so that they face along normal.</summary>
        private static void AddQuadFacing(List<int> tris, List<Vector3> verts, int a, int b, int c, int d, Vector3 normal)
        {
            Vector3 face = Vector3.Cross(verts[b] - verts[a], verts[c] - verts[a]);
            if (Vector3.Dot(face, normal) >= 0f) tris.AddRange(new[] { a, b, c, a, c, d });
            else tris.AddRange(new[] { a, c, b, a, d, c });
        }

        /// <summary>A surface of revolution about y: profile(t) gives (radius, height) for t in 0..1.</summary>
        private static void Lathe(List<Vector3> verts, List<Vector2> uvs, List<int> tris, int around, int along, Func<float, Vector2> profile)
        {
            int start = verts.Count;
            for (int j = 0; j <= along; j++)
            {
                Vector2 p = profile(j / (float)along);
                for (int i = 0; i <= around; i++)
                {
                    float a = i * Mathf.PI * 2f / around;
                    verts.Add(new Vector3(p.x * Mathf.Cos(a), p.y, p.x * Mathf.Sin(a)));
                    uvs.Add(new Vector2(i / (float)around, j / (float)along));
                }
            }
            for (int j = 0; j < along; j++)
                for (int i = 0; i < around; i++)
                {
                    int a = start + j * (around + 1) + i, b = a + 1, c = a + around + 2, d = a + around + 1;
                    Vector3 mid = (verts[a] + verts[c]) * 0.5f;
                    AddQuadFacing(tris, verts, a, b, c, d, new Vector3(mid.x, 0f, mid.z).sqrMagnitude > 1e-8f ? new Vector3(mid.x, 0f, mid.z) : new Vector3(0f, mid.y, 0f));
                }
        }
    }
}
