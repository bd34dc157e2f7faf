/*
 * Holds fixed static colours (steel, housing, spark, smoke, blood) in one place for other effect
 * code to read.
 */
using FMODUnity;
using UnityEngine;

namespace JujutsuWand
{
    internal static class DenjiFx
    {
        public static readonly Color Steel = new Color(0.68f, 0.70f, 0.74f);
        public static readonly Color SteelDark = new Color(0.30f, 0.31f, 0.34f);
        public static readonly Color Housing = new Color(0.86f, 0.42f, 0.12f);
        public static readonly Color Spark = new Color(1f, 0.82f, 0.35f);
        public static readonly Color Smoke = new Color(0.22f, 0.21f, 0.20f);
        public static readonly Color Blood = new Color(0.7f, 0.04f, 0.06f);
    }
}
