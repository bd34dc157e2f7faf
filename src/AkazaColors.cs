using Mirror;
using YAPYAP;
using UnityEngine;
using UnityEngine.AI;
using TMPro;
using FMODUnity;

namespace JujutsuWand
{
    // Akaza w11 palette: ice blue, pale frost, rose and deep blue.
    internal static class AkazaColors
    {
        /// <summary>
        /// All four colours are fully opaque, so any transparency must be set where they are used.
        /// </summary>
        public static readonly Color Ice = new Color(0.40f, 0.78f, 1f, 1f);
        public static readonly Color Pale = new Color(0.90f, 0.97f, 1f, 1f);
        public static readonly Color Rose = new Color(1f, 0.38f, 0.62f, 1f);
        public static readonly Color Deep = new Color(0.15f, 0.30f, 0.85f, 1f);
    }
}
