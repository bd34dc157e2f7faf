using UnityEngine;

namespace JujutsuWand
{
    /// <summary>v.Flat(): the horizontal part of v, its length kept (MayuriKit.Flat as an extension):
    /// its callers measure reach with it, and fall back and normalise themselves.</summary>
    internal static class VectorExtensions
    {
        public static Vector3 Flat(this Vector3 v) => MayuriKit.Flat(v);
    }
}
