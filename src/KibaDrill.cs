using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// The drill's timing constants, flat-direction helpers and the packing of its path into a
    /// snapshot.
    /// </summary>
    internal static class KibaTiming
    {
        public const float FangGrind = 0.45f;
        public const float FangShortGrind = 0.12f;
        public const float WolfFuse = 0.6f;
        public const float WolfStand = 0.55f;
        public const float WolfUnfuse = 0.45f;
        public const float HoundRunSpeed = 9f;

        /// <summary>
        /// The sum of stand, unfuse and a 0.15 s gap before the drill, the drill time, then unfuse
        /// again. Example: a 1 s drill totals 2.6 s.
        /// </summary>
        public static float WolfTotal(float drill)
            => 0.55f + 0.45f + 0.15f + drill + WolfUnfuse;

        public static Vector3 Flat(Vector3 v)
        {
            v.y = 0f;
            return v;
        }

        public static Vector3 FlatDir(Vector3 v, Vector3 fallback)
        {
            v.y = 0f;
            // Near-vertical vectors fall back to the given direction, then to world forward, so
            // the result is always a unit flat vector.
            if (v.sqrMagnitude > 0.0001f) return v.normalized;
            fallback.y = 0f;
            return fallback.sqrMagnitude > 0.0001f ? fallback.normalized : Vector3.forward;
        }

        /// <summary>Position of one hound between the run's start and its end, offset to its
        /// side.</summary>
        public static Vector3 DogAt(Vector3 start, Vector3 end, float side, float t,
            float travel, float scale)
        {
            Vector3 dir = FlatDir(end - start, Vector3.forward);
            Vector3 right = Vector3.Cross(Vector3.up, dir);
            Vector3 a = start + right * side * 1f * scale - dir * 0.3f * scale;
            Vector3 b = end + right * side * WolfFuse * scale + dir * 0.25f * scale;
            // Travel is floored at 0.05 s to avoid dividing by zero; t past travel holds the hound
            // at b.
            return Vector3.Lerp(a, b, Mathf.Clamp01(t / Mathf.Max(0.05f, travel)));
        }

        /// <summary>The drill path inside a snapshot: travel time, whether it ended on a target,
        /// and the side the hound peels to - signed in one float.</summary>
        public static float Pack(float travel, bool found, float side)
            => (Mathf.Clamp(travel, 0.05f, 10f) + (found ? 100f : 0f))
               * (side < 0f ? -1f : 1f);

        public static void Unpack(float w, out float travel, out bool found, out float side)
        {
            side = w < 0f ? -1f : 1f;
            float a = Mathf.Abs(w);
            // The threshold of 50 falls between the two ranges: up to 10 when no target was found,
            // 100.05–110 when one was.
            found = a >= 50f;
            travel = found ? a - 100f : a;
        }
    }

    /// <summary>Hides and shows the caster while the drill runs.</summary>
    internal static class KibaHide
    {
        public static void Hide(Pawn pawn, string key) => PlayerHide.Hide(pawn, "Kiba:" + key);
        public static void Show(Pawn pawn, string key) => PlayerHide.Show(pawn, "Kiba:" + key);
    }
}
