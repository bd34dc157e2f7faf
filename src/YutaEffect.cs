/*
 * Names the Yuta spell effects as SpellEffectType values by casting numeric codes from Fx, so they
 * fit wherever the game's effect enum is expected, such as RpcPlayEffect. Being const, these need
 * the Fx codes to be compile-time constants.
 */
using YAPYAP;

namespace JujutsuWand
{
    internal static class YutaEffect
    {
        public const SpellEffectType Katana = (SpellEffectType)Fx.YutaKatanaCode;
        public const SpellEffectType Dash = (SpellEffectType)Fx.YutaDashCode;
        public const SpellEffectType Reverse = (SpellEffectType)Fx.YutaReverseCode;
        public const SpellEffectType RikaSummon = (SpellEffectType)Fx.YutaRikaSummonCode;
        public const SpellEffectType RikaStrike = (SpellEffectType)Fx.YutaRikaStrikeCode;
        public const SpellEffectType RikaVisit = (SpellEffectType)Fx.YutaRikaVisitCode;
        public const SpellEffectType RikaDismiss = (SpellEffectType)Fx.YutaRikaEndCode;
    }
}
