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
                m_Vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0];
                RecalculateBounds();
            }
        }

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
        public void UploadMeshData(bool markNoLongerReadable) { if (markNoLongerReadable) isReadable = false; }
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

        public void RecalculateTangents()
        {
            m_Tangents = new Vector4[m_Vertices.Length];
            for (int i = 0; i < m_Tangents.Length; i++) m_Tangents[i] = new Vector4(1f, 0f, 0f, 1f);
        }
    }
}
