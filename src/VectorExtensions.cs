using UnityEngine;

namespace JujutsuWand
{
    /// <summary>v.Flat(): DomainHelpers.Flat as an extension (a plain static method stays for the
    /// files that import DomainHelpers with using static, which cannot see extensions).</summary>
    internal static class VectorExtensions
    {
        public static Vector3 Flat(this Vector3 v) => DomainHelpers.Flat(v);
    }
}
