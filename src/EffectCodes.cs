/*
 * Gives readable names to the numeric effect codes kept as constants on Fx. A spell sends one of
 * these names through RpcPlayEffect as a YAPYAP.SpellEffectType, and its effect handler compares
 * the received value against the same name. The names come in three shapes: plain enums whose
 * members must be cast to SpellEffectType, static classes of constants already typed as
 * SpellEffectType, and members nested in the partial Fx class itself. Every member is a constant
 * or an enum value, so each Fx code it reads must be a compile-time constant too. A handler
 * matches only the number, so two names that share a code can be used in place of each other.
 */
using YAPYAP;

namespace JujutsuWand
{
    // The names spells give their effect codes. Every value is an existing code from Fx.cs (or, for
    // the two Chidori follow-ups that have none, the game's own generic effect types).

    internal enum FxType
    {
        /// <summary>
        /// Each enum member carries its Fx code as its underlying int. Passing one to RpcPlayEffect
        /// needs an explicit cast to SpellEffectType, and a received value is matched by casting it
        /// back or by comparing ints.
        /// </summary>
        BodySlamLeap = Fx.BodySlamCode,
        BodySlamImpact = Fx.BodySlamImpactCode,
        GunkShot = Fx.GunkShotCode,
        TrickRoomOpen = Fx.TrickRoomCode,
        TrickRoomSpeed = Fx.TrickRoomSpeedCode,
        PainSamsaraHead = Fx.PainSamsaraHeadCode,
        PainSamsaraSoul = Fx.PainSamsaraSoulCode,
        Revived = Fx.PainSamsaraRevivedCode,
    }

    internal enum FxCode
    {
        Zabimaru = Fx.ZabimaruCode,
        ZabimaruHit = Fx.ZabimaruHitCode,
        FlashStep = Fx.FlashStepCode,
        Getsuga = Fx.GetsugaCode,
        Kurohitsugi = Fx.KurohitsugiCode,
        CrackHeal = Fx.CrackHealCode,
    }

    internal enum SpellEffectKind
    {
        BellatrixCackle = Fx.BellatrixCackleCode,
        BellatrixDaggerHop = Fx.BellatrixDaggerHopCode,
        BellatrixDaggerLand = Fx.BellatrixDaggerLandCode,
        BellatrixDaggerPicked = Fx.BellatrixDaggerPickCode,
        BellatrixMark = Fx.BellatrixMarkCode,
    }

    // Only NarutoChidoriSpell handles these, in its own effect handler.
    internal enum SpellEffect
    {
        Chidori = Fx.SasukeChidoriCode,
        ChidoriDischarge = (int)SpellEffectType.Impact,
        ChidoriStop = (int)SpellEffectType.End,
    }

    internal static class EffectTypes
    {
        /// <summary>
        /// Unlike the enums above, these constants already have the SpellEffectType type, so they
        /// go to RpcPlayEffect and into switch case labels without a cast.
        /// </summary>
        public const SpellEffectType ByakuyaKageyoshi = (SpellEffectType)Fx.ByakuyaKageyoshiCode;
        public const SpellEffectType ChadDirecto = (SpellEffectType)Fx.ChadDirectoCode;
        public const SpellEffectType ChadPuno = (SpellEffectType)Fx.ChadPunoCode;
        public const SpellEffectType ChadBrazo = (SpellEffectType)Fx.ChadBrazoCode;
        public const SpellEffectType ChadBrazoBlock = (SpellEffectType)Fx.ChadBrazoBlockCode;
        public const SpellEffectType ChadBrazoEnd = (SpellEffectType)Fx.ChadBrazoEndCode;
        public const SpellEffectType ChadToss = (SpellEffectType)Fx.ChadTossCode;
        public const SpellEffectType ChadMuerte = (SpellEffectType)Fx.ChadMuerteCode;
    }

    internal static class SpellEffectTypeExtension
    {
        public const SpellEffectType HidanScythe = (SpellEffectType)Fx.HidanScytheCode;
        public const SpellEffectType HidanScytheHit = (SpellEffectType)Fx.HidanScytheHitCode;
        public const SpellEffectType HidanRitual = (SpellEffectType)Fx.HidanRitualCode;
        public const SpellEffectType HidanRitualEnd = (SpellEffectType)Fx.HidanRitualEndCode;
        public const SpellEffectType HidanRitualShare = (SpellEffectType)Fx.HidanRitualShareCode;
        public const SpellEffectType HidanImmortal = (SpellEffectType)Fx.HidanImmortalCode;
        public const SpellEffectType HidanImmortalEnd = (SpellEffectType)Fx.HidanImmortalEndCode;
        public const SpellEffectType HidanImmortalSaved = (SpellEffectType)Fx.HidanImmortalSavedCode;
    }

    internal static class SaiEffects
    {
        public const SpellEffectType Scroll = (SpellEffectType)Fx.SaiScrollCode;
        public const SpellEffectType LionLeaps = (SpellEffectType)Fx.SaiLionCode;
        public const SpellEffectType LionSplash = (SpellEffectType)Fx.SaiLionSplashCode;
        public const SpellEffectType Snakes = (SpellEffectType)Fx.SaiSnakesCode;
        public const SpellEffectType SnakesDone = (SpellEffectType)Fx.SaiSnakesEndCode;
    }

    internal static class KakashiEffects
    {
        // The Kamui dimension's message (target, caster, in/out, stay), read as Fx.Kind.KakashiKamuiEnd.
        public const SpellEffectType KakashiKamui = (SpellEffectType)Fx.KakashiDimensionCode;
    }

    internal static partial class Fx
    {
        public enum Kind
        {
            KakashiKamui = KakashiKamuiCode,
            /// <summary>
            /// This has the same value as KakashiEffects.KakashiKamui, which is why the dimension's
            /// message sent under that name is matched here as KakashiKamuiEnd.
            /// </summary>
            KakashiKamuiEnd = KakashiDimensionCode,
            KakuzuThreads = KakuzuThreadsCode,
        }

        /// <summary>
        /// Inside Fx, this nested class hides the game's SpellEffectType from name lookup. That is
        /// why every member from here on spells out YAPYAP.SpellEffectType for the real enum.
        /// </summary>
        public static class SpellEffectType
        {
            /// <summary>
            /// Outside Fx these are reached as Fx.SpellEffectType.SaiScroll and so on. SaiScroll
            /// has the same value as SaiEffects.Scroll.
            /// </summary>
            public const YAPYAP.SpellEffectType SaiScroll = (YAPYAP.SpellEffectType)SaiScrollCode;
            public const YAPYAP.SpellEffectType SaiInkBird = (YAPYAP.SpellEffectType)SaiBirdCode;
            public const YAPYAP.SpellEffectType SaiMiceScatter = (YAPYAP.SpellEffectType)SaiMiceScatterCode;
            public const YAPYAP.SpellEffectType SaiMouseToMonster = (YAPYAP.SpellEffectType)SaiMiceMarkCode;
            public const YAPYAP.SpellEffectType SakuraGroundPound = (YAPYAP.SpellEffectType)SakuraGroundPoundCode;
            public const YAPYAP.SpellEffectType SakuraPalmBloom = (YAPYAP.SpellEffectType)SakuraPalmStartCode;
            public const YAPYAP.SpellEffectType SakuraPalmStop = (YAPYAP.SpellEffectType)SakuraPalmStopCode;
            /// <summary>
            /// A member's name need not match the code it wraps, as with SakuraHealSparkle and
            /// SakuraPalmFullCode. Handlers compare the value, so the right-hand code is what must
            /// stay correct when a name changes.
            /// </summary>
            public const YAPYAP.SpellEffectType SakuraHealSparkle = (YAPYAP.SpellEffectType)SakuraPalmFullCode;
            public const YAPYAP.SpellEffectType SakuraSlugCover = (YAPYAP.SpellEffectType)SakuraSlugOnCode;
            public const YAPYAP.SpellEffectType SakuraSlugUncover = (YAPYAP.SpellEffectType)SakuraSlugOffCode;
        }

        // The curse-technique spells send these straight to RpcPlayEffect.
        public const YAPYAP.SpellEffectType FairySummon = (YAPYAP.SpellEffectType)RikaSummonCode;
        /// <summary>
        /// These are members of the partial Fx class itself, so spells use them as Fx.FairyStrike
        /// and similar, with no cast.
        /// </summary>
        public const YAPYAP.SpellEffectType FairyStrike = (YAPYAP.SpellEffectType)RikaStrikeCode;
        public const YAPYAP.SpellEffectType FairyDismissal = (YAPYAP.SpellEffectType)RikaEndCode;
        public const YAPYAP.SpellEffectType VoidDome = (YAPYAP.SpellEffectType)VoidCode;
        public const YAPYAP.SpellEffectType ShrineDome = (YAPYAP.SpellEffectType)ShrineCode;
        public const YAPYAP.SpellEffectType ShrineSlash = (YAPYAP.SpellEffectType)ShrineSlashCode;
        public const YAPYAP.SpellEffectType IronMountainDome = (YAPYAP.SpellEffectType)CoffinCode;
        public const YAPYAP.SpellEffectType FireballLaunch = (YAPYAP.SpellEffectType)CoffinFireballCode;
    }
}
