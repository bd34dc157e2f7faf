using System.Collections.Generic;
using UnityEngine;

namespace JujutsuWand
{
  static class JogoLook
  {
    static Material insectBody, insectWing;

    // Whether the camera is close enough to be worth seeing the glow.
    public static bool CameraNear(Vector3 spot, float reach, float height)
    {
      var cam = Camera.main;
      if (cam == null) return false;
      var c = cam.transform.position;
      // The vertical camera distance is checked on its own, apart from the
      // flat distance.
      float dy = c.y - spot.y;
      // The camera is rejected if it is more than 1 m below the spot or more than height + 4 above
      // it, before any flat-distance check.
      if (dy < -1f || dy > height + 4f) return false;
      float dx = c.x - spot.x, dz = c.z - spot.z;
      return (dx * dx + dz * dz) < reach * reach;
    }

    // Bright ember cores.
    public static Material InsectBody
      => insectBody != null ? insectBody : insectBody = Fx.Solid(Fx.JogoEmber, 3f);

    /// <summary>
    /// Created once and cached, so it is shared by every caller.
    /// </summary>
    public static Material InsectWing
      => insectWing != null ? insectWing : insectWing =
           Fx.Tinted(new Color(1f, 0.78f, 0.35f, 0.55f));

    // Dark rock cut by runs of lava. Its own material so only this mesh glows.
    public static Material Lava(List<Material> owner, float glow)
    {
      // The new material is added to the caller's list, so the caller destroys it.
      var m = Fx.Solid(Fx.JogoLava, glow);
      owner.Add(m);
      return m;
    }

    public static Material Rock(List<Material> owner)
    {
      var m = Fx.Solid(Fx.JogoRock, 0.03f);
      Fx.SetSmoothness(m, 0.05f, -1f);
      owner.Add(m);
      return m;
    }

    // Glow through emission where the material supports it, otherwise dim the
    // colour instead.
    public static void Glow(Material m, Color c, float amount)
    {
      if (m == null) return;
      // Emission is used if the material has the property or GameLook reports it can make it glow.
      // Otherwise the colour is dimmed, which caps brightness at 1.
      if (m.HasProperty("_EmissionColor") || (GameLook.Owns(m) && GameLook.CanGlow))
        Fx.SetEmission(m, new Color(c.r, c.g, c.b, 1f) * Mathf.Max(0, amount));
      else
        Fx.SetColor(m, c * Mathf.Clamp01(amount));
    }

    // An empty transform turned to face straight up.
    public static Transform Flat(Transform parent)
    {
      var t = new GameObject("flat").transform;
      t.SetParent(parent, false);
      // The transform's forward axis points up, so flat content lying in its local XY plane sits
      // on the floor.
      t.rotation = Quaternion.LookRotation(Vector3.up, Vector3.forward);
      return t;
    }

    // A jagged floor crack: a polyline walking away from a point with sideways
    // wobble.
    public static Vector3[] Crack(Vector3 from, Vector3 dir, float length, int points, float wobble)
    {
      var pts = new Vector3[points];
      // This is dir turned 90° in the horizontal plane. Wobble is applied along it.
      var side = new Vector3(-dir.z, 0, dir.x);
      for (int i = 0; i < points; i++)
      {
        // If points is 1, this divides by zero. The first point always sits exactly on from.
        float k = i / (float)(points - 1);
        float off = i == 0 ? 0f : UnityEngine.Random.Range(-wobble, wobble);
        // Each point is raised 0.05 m so the crack does not z-fight with the floor.
        pts[i] = from + dir * (length * k) + side * off + Vector3.up * 0.05f;
      }
      return pts;
    }
  }
}
