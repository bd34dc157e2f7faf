/*
 * Builds one procedural cone mesh from five rings of 24 sides, whose radii and heights set the
 * profile, with a fixed-seed jitter roughening the lower rings. Quad strips join neighbouring
 * rings and a fan closes the top onto a centre point. The first read of Cone builds and caches the
 * mesh; every later read returns that instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace JujutsuWand
{
  static class JogoMeshes
  {
    static Mesh cone;

    // A unit-sized cone with a ragged outline on its lower rings and a rim
    // around a sunken top. Built once and shared.
    public static Mesh Cone
    {
      get
      {
        if (cone != null) return cone;
        const int sides = 24;
        // The fourth ring at height 1 is the rim; the fifth steps inward and back down to 0.8,
        // forming the sunken top.
        float[] ry = { 1.0f, 0.72f, 0.42f, 0.30f, 0.14f };
        float[] y = { 0f, 0.45f, 0.85f, 1f, 0.8f };
        var rnd = new System.Random(1234);
        var fan = new float[ry.Length, sides];
        for (int i = 0; i < ry.Length; i++)
          for (int k = 0; k < sides; k++)
            fan[i, k] = i < 3 ? 1f + ((float)rnd.NextDouble() - 0.5f) * 0.22f : 1f;

        var v = new List<Vector3>();
        for (int i = 0; i < ry.Length; i++)
          for (int k = 0; k <= sides; k++)
          {
            float a = k / (float)sides * Mathf.PI * 2f;
            // Each ring has sides+1 vertices, and k % sides gives the seam vertex the first
            // factor, so the outline closes.
            float r = fan[i, k % sides];
            v.Add(new Vector3(Mathf.Cos(a) * ry[i] * r, y[i], Mathf.Sin(a) * ry[i] * r));
          }
        int apex = v.Count; v.Add(new Vector3(0, y[ry.Length - 1] - 0.02f, 0));

        var tris = new List<int>();
        int w = sides + 1;
        for (int i = 0; i < ry.Length - 1; i++)
          for (int k = 0; k < sides; k++)
          {
            // Here a and b sit on ring i and c and d on ring i+1, and two triangles fill the quad
            // between them.
            int a = i * w + k, b = a + 1, c = a + w, d = c + 1;
            tris.Add(a); tris.Add(c); tris.Add(b);
            tris.Add(b); tris.Add(c); tris.Add(d);
          }
        int last = (ry.Length - 1) * w;
        for (int k = 0; k < sides; k++) { tris.Add(last + k); tris.Add(apex); tris.Add(last + k + 1); }

        var m = new Mesh { name = "MOD_JogoCone", hideFlags = HideFlags.HideAndDontSave };
        m.SetVertices(v);
        m.SetTriangles(tris, 0);
        m.RecalculateNormals();
        // Face the outside: flip the winding if the normals point inward.
        var normals = m.normals;
        // If a second-ring normal points away from a rough outward direction, every triangle's
        // winding is swapped.
        var sample = v[w + 2];
        var outward = new Vector3(sample.x, ry[0] * 0.4f, sample.z).normalized;
        if (Vector3.Dot(normals[w + 2], outward) < 0)
        {
          for (int i = 0; i < tris.Count; i += 3)
          {
            int t = tris[i + 1]; tris[i + 1] = tris[i + 2]; tris[i + 2] = t;
          }
          m.SetTriangles(tris, 0);
          m.RecalculateNormals();
        }
        m.RecalculateBounds();
        GameLook.EnsureColors(m);
        cone = m;
        return cone;
      }
    }
  }
}
