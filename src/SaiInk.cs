using System;
using UnityEngine;

namespace JujutsuWand
{
    /// <summary>
    /// The one ink every Sai effect shares. Dark, but with a glossy finish so the body still reads as a solid object
    /// rather than a hole. The eyes use a separate off-white material so they stay a different value however the light lands.
    /// </summary>
    internal static class SaiInk
    {
        public static Material Body()
        {
            Material m = Fx.Solid(Fx.SaiInkColor, 0f);
            // Any exception from the finish setters is swallowed, so the plain dark solid is still
            // returned.
            try
            {
                Fx.SetSmoothness(m, 0.85f, -1f);
                // A faint emission on top so pure black keeps its shape.
                Fx.SetEmission(m, new Color(0.025f, 0.03f, 0.055f, 1f));
            }
            catch (Exception) { }
            return m;
        }

        public static Material White() { return Fx.Solid(new Color(0.95f, 0.95f, 0.92f, 1f), 0.4f); }
    }
}
