using BepInEx.Configuration;

namespace JujutsuWand
{
    /// <summary>Settings of a flight wand.</summary>
    internal class FlySettings
    {
        public ConfigEntry<string> Phrase;
        public ConfigEntry<int> Charges;
        public ConfigEntry<float> Recharge;
        public ConfigEntry<float> Duration;
        public ConfigEntry<float> Speed;     // horizontal metres per second
        public ConfigEntry<float> Climb;     // metres per second at full climb
        public ConfigEntry<bool> ThirdPerson;
        public ConfigEntry<bool> Secret;
    }
}
