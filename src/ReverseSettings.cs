using BepInEx.Configuration;

namespace JujutsuWand
{
    /// <summary>Settings of a healing reversal wand.</summary>
    internal class ReverseSettings
    {
        public ConfigEntry<string> Phrase;
        public ConfigEntry<int> Charges;
        public ConfigEntry<float> Recharge;
        public ConfigEntry<float> Radius;    // metres around the caster; 0 = the caster alone
        public ConfigEntry<int> Health;      // per player; 0 = fully restored
        public ConfigEntry<bool> Secret;
    }
}
