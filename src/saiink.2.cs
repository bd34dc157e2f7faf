using UnityEngine;

namespace JujutsuWand;

// SAI Ink. A dark, glossy, non-additive paint for markings, plus a light
// material for the dot at each marking's centre.
internal static class SaiInk
{
    public static Material Body()
    {
        // Glazed rather than chalky: a high smoothness gives it the gloss of
        // applied ink. The faint emission keeps it legible in deep shadow.
        Material m = Fx.Solid(Fx.SaiInkColor, 0f, add: false);
        // If setting either property throws, the plain solid colour is returned as it is.
        try
        {
            Fx.SetSmoothness(m, 0.85f, -1f);
            Fx.SetEmission(m, new Color(0.025f, 0.03f, 0.055f, 1f));
        }
        catch (System.Exception)
        {
            // The colour is what carries the effect.
        }
        return m;
    }

    // The dot at each marking's centre: cream, non-additive.
    public static Material White()
    {
        // The second argument is 0.4 here and 0 in Body.
        return Fx.Solid(new Color(0.95f, 0.95f, 0.92f, 1f), 0.4f, add: false);
    }
}
