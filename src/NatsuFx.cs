using UnityEngine;
using FMODUnity;

namespace JujutsuWand;

// Natsu's flame colours. Built out of the same white-hot -> red/orange -> embers mix RoyFx uses.
internal static class NatsuFx
{
    public static readonly Color Gold = new Color(1f, 0.78f, 0.25f, 1f);   // the empowered flame: golden
    public static readonly Color Scale = new Color(1f, 0.55f, 0.15f, 1f);  // an orange accent

    // boosted: a quarter of them run golden, the rest carry the usual flame colours.
    public static Color Flame(bool boosted)
    {
        // One roll. Unboosted: 35% Core, 45% Flame, 20% Deep. Boosted: 25% Gold, 10% Core, same
        // rest.
        float r = Random.value;
        if (boosted && r < 0.25f) return Gold;
        if (r < 0.35f) return RoyFx.Core;
        return r < 0.8f ? RoyFx.Flame : RoyFx.Deep;
    }
}
