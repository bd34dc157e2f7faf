using System.Collections.Generic;
using UnityEngine;

namespace JujutsuWand
{
    // Where Supernova's blood orbs gather: evenly round a ring about the centre, the first one at
    // the given yaw.
    internal static class ChosoNova
    {
        public static List<Vector3> Orbs(Vector3 center, float yaw, int count, float dist)
        {
            var spots = new List<Vector3>();
            for (int i = 0; i < count; i++)
                spots.Add(center + Quaternion.Euler(0f, yaw + i * 360f / Mathf.Max(1, count), 0f) * Vector3.forward * dist);
            return spots;
        }
    }
}
