using YAPYAP;

namespace JujutsuWand
{
    internal static class YutaEffect
    {
        public const SpellEffectType Katana = (SpellEffectType)9301;
        public const SpellEffectType Dash = (SpellEffectType)9302;
        public const SpellEffectType Reverse = (SpellEffectType)9303;
        public const SpellEffectType RikaSummon = (SpellEffectType)9304;
        public const SpellEffectType RikaStrike = (SpellEffectType)9305;
        public const SpellEffectType RikaVisit = (SpellEffectType)9306;
        public const SpellEffectType RikaDismiss = (SpellEffectType)9307;
    }
}
