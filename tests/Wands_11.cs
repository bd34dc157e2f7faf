using Xunit;

namespace JujutsuWand.Tests
{
    /// <summary>
    /// The wands of issue 11, taken from the dungeon loot and held: each spell said by its
    /// phrase casts and does what it should (or is refunded as its code says).
    /// </summary>
    public class Wands_11
    {
        [Fact]
        public void JujutsuWand() => WandSession.Cast("JujutsuWand", "Jujutsu Wand",
            "SLICE|Slice|Monster 1 took", "COME RIKA|Come Rika|Rika summoned",
            "DOMAIN EXPANSION INFINITE VOID|Infinite Void|is locked in place",
            "DOMAIN EXPANSION MALEVOLENT SHRINE|Malevolent Shrine|[shake]",
            "DOMAIN EXPANSION COFFIN IRON MOUNTAIN|Coffin of the Iron Mountain|took");

        [Fact]
        public void RonWand() => WandSession.Cast("RonWand", "Potter Wand",
            "EXPECT PATRONUS|Expecto Patronum|is stunned", "STUPEFY|Stupefy|[effect] Stupefy",
            "AVADA CADAVER|Avada Kedavra|Avada Kedavra");

        [Fact]
        public void PookacheeWand() => WandSession.Cast("PookacheeWand", "Pookachee",
            "EARTHQUAKE|Earthquake|Teammate took|Monster 3 took", "HYPER BEAM|Hyper Beam|Player is Locked|Monster 2 was killed",
            "THUNDERBOLT|Thunderbolt|Monster 1 took", "FIRE BLAST|Fire Blast|was killed");

        [Fact]
        public void CrackWand() => WandSession.Cast("CrackWand", "Crackwand",
            "CRACK HEAD HEALING|Crackhead Healing|[heal] Player", "CRACK PIPE|Crackpipe|Monster 1 took",
            "CRACK FLIGHT|Crack Flight|Crack Flight for");

        [Fact]
        public void NarutoWand() => WandSession.Cast("NarutoWand", "Naruto Wand",
            "RASEN GAN|Rasengan|Monster 1 took", "SHADOW CLONE JUTSU|Shadow Clone Jutsu|chases Decoy",
            "FLYING RAGIN|Flying Raijin|Player teleported", "REAPER DEATH SEAL|Reaper Death Seal|charge returned",
            "SAGE MODE|Sage Mode|[heal] Player healed 100", "SAGE OF SIX PATHS|Sage of Six Paths|orb(s)",
            "RASEN SHURIKEN|Rasenshuriken|Rasenshuriken hit");

        [Fact]
        public void BleachWand() => WandSession.Cast("BleachWand", "Bleach Wand",
            "ROAR ZA BEE MARU|Roar, Zabimaru|Monster 2 is stunned", "FLASH STEP|Flash Step|Player teleported",
            "GET SUGA TEN SHOW|Getsuga Tensho|Getsuga Tensho flew", "KURO HITS GHEE|Hado #90: Kurohitsugi|Kurohitsugi formed");

        [Fact]
        public void NenWand() => WandSession.Cast("NenWand", "Nen Wand",
            "BUNGEE GUM|Bungee Gum|too close, charge returned", "GODSPEED|Godspeed|x2 speed",
            "SPIRITUAL MESSAGE|Spiritual Message|copies running a",
            "HUNDRED TYPE GUANYIN BODHISATTVA|100-Type Guanyin Bodhisattva|Monster 1 took");

        [Fact]
        public void SasukeWand() => WandSession.Cast("SasukeWand", "Sasuke Wand",
            "CHEE DORY|Chidori|Monster 1 took", "SWAP|Rinnegan|Player teleported",
            "GEN JUTSU|Genjutsu|fighting illusions", "AMATERASU|Amaterasu|set Teammate alight",
            "CURSE MARK|Curse Mark|[heal] Player healed 100");

        [Fact]
        public void Pokeyman2Wand() => WandSession.Cast("Pokeyman2Wand", "Pokeyman2",
            "BODY SLAM|Body Slam|Monster 1 took", "GUNK SHOT|Gunk Shot|was killed",
            "TRICK ROOM|Trick Room|monsters x0.15 speed", "FLY|Fly|Fly for 60s");

        [Fact]
        public void TransmutationWand() => WandSession.Cast("TransmutationWand", "Transmutation Deluxe",
            "MINI ME|Mini Me|magic poof", "SUPER SIZE|Super Size|Super Size (x2)",
            "COPY|Copy|charge returned", "DUPLICATE|Duplicate|charge returned");

        [Fact]
        public void ShadowMagicianWand() => WandSession.Cast("ShadowMagicianWand", "Shadow Magician Wand",
            "HEAL PULSE|Heal Pulse|Heal Pulse reached", "REVIVE|Revive|no fallen player",
            "RAISE DEAD|Raise Dead|chases Decoy");

        [Fact]
        public void SakuraWand() => WandSession.Cast("SakuraWand", "Sakura Wand",
            "GROUND POUND|Ground Pound|Monster 1 is stunned", "MYSTICAL PALM|Mystical Palm|already at full health, charge returned",
            "SLUG HEAL|Slug Heal|Slug Heal: covering", "STRENGTH OF A HUNDRED SEAL|Strength of a Hundred Seal|infinite stamina");

        [Fact]
        public void KakashiWand() => WandSession.Cast("KakashiWand", "Kakashi Wand",
            "LIGHTNING|Lightning|Monster 1 took", "SUMMONING NINJA HOUNDS|Summoning: Ninja Hounds|bite(s)",
            "SHARINGAN COPY|Sharingan Copy|Charge returned", "KAMUI|Kamui|Kamui swallowed");

        [Fact]
        public void SaiWand() => WandSession.Cast("SaiWand", "Sai Wand",
            "SUPER BEASTS IMITATING DRAWING|Super Beasts Imitating Drawing|Monster 1 took",
            "INK SNAKES|Ink Snakes|is locked in place", "INK MICE|Ink Mice|revealed", "INK BIRD|Ink Bird|Ink Bird for");
    }
}
