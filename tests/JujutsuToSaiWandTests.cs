/*
 * Plays the wands from Jujutsu to Sai through WandSession.Cast. Each step gives a typed input, the
 * spell it should cast and pieces of output to find. Many pieces leave out the target or the
 * amount, so they only check that an effect of that kind appears. The steps run in order in one
 * session, so earlier spells set up the later ones.
 */
using Xunit;

namespace JujutsuWand.Tests
{
    /// <summary>
    /// The wands here, taken from the dungeon loot and held: each spell said by its
    /// phrase casts and does what it should (or is refunded as its code says).
    /// </summary>
    public class JujutsuToSaiWandTests
    {
        /// <summary>
        /// Malevolent Shrine's 10 falls on the teammate as well, and the Coffin step waits 3 s
        /// before its 35 on Monster 2 appears.
        /// </summary>
        [Fact]
        public void JujutsuWand() => WandSession.Cast("JujutsuWand", "Jujutsu Wand",
            "SLICE|Slice|Monster 1 took 34", "BOOGIE WOOGIE|Boogie Woogie|Player teleported",
            "COME RIKA|Come Rika|Monster 1 took 20", "DOMAIN EXPANSION INFINITE VOID|Infinite Void|Monster 3 is locked in place",
            "DOMAIN EXPANSION MALEVOLENT SHRINE|Malevolent Shrine|Player is Locked|Teammate took 10",
            "DOMAIN EXPANSION COFFIN IRON MOUNTAIN;/wait 3|Coffin of the Iron Mountain|Monster 2 took 35");

        /// <summary>
        /// The item name, Potter Wand, differs from the id RonWand, and Lumos has only its spell
        /// name to check.
        /// </summary>
        [Fact]
        public void RonWand() => WandSession.Cast("RonWand", "Potter Wand",
            "STUPEFY|Stupefy|Monster 2 took 10", "AVADA CADAVER|Avada Kedavra|Monster 1 was killed",
            "LUMOS|Lumos", "EXPECT PATRONUS|Expecto Patronum|Monster 2 is stunned");

        /// <summary>
        /// Earthquake is checked on both the teammate and Monster 3 taking damage, and Hyper Beam
        /// locks the caster.
        /// </summary>
        [Fact]
        public void PookacheeWand() => WandSession.Cast("PookacheeWand", "Pookachee",
            "EARTHQUAKE|Earthquake|Teammate took|Monster 3 took", "HYPER BEAM|Hyper Beam|Player is Locked|Monster 2 was killed",
            "THUNDERBOLT|Thunderbolt|Monster 1 took", "FIRE BLAST|Fire Blast|Monster 1 was killed");

        /// <summary>
        /// The attack first takes health from 100 to 80, and Crackhead Healing's 10 then leaves it
        /// at 90.
        /// </summary>
        [Fact]
        public void CrackWand() => WandSession.Cast("CrackWand", "Crackwand",
            "/attack Monster 1;CRACK HEAD HEALING|Crackhead Healing|Player healed 10 (health 80 -> 90)", "CRACK PIPE|Crackpipe|Monster 1 took 50",
            "CRACK SPEED|Crackspeed|Player walk speed now 6", "CRACK FLIGHT;/key space 1|Crack Flight|Player rises into the air");

        // The seal comes before the clones, which lure Monster 1 away.
        [Fact]
        public void NarutoWand() => WandSession.Cast("NarutoWand", "Naruto Wand",
            "RASEN GAN|Rasengan|Monster 1 took 55", "SAGE OF SIX PATHS|Sage of Six Paths",
            "SAGE OF SIX PATHS|Sage of Six Paths|Monster 2 took 80", "/turn 14;RASEN SHURIKEN|Rasenshuriken|Monster 3 was killed",
            "/turn -14;REAPER DEATH SEAL|Reaper Death Seal|charge returned", "/turn -90;REAPER DEATH SEAL|Reaper Death Seal|Monster 1 was killed",
            "SHADOW CLONE JUTSU|Shadow Clone Jutsu|spawned PawnDecoy", "SAGE MODE|Sage Mode|[heal] Player healed 100",
            "FLYING RAGIN|Flying Raijin|Player teleported");

        /// <summary>
        /// Roar, Zabimaru is checked on hitting the teammate for 25.
        /// </summary>
        [Fact]
        public void BleachWand() => WandSession.Cast("BleachWand", "Bleach Wand",
            "GET SUGA TEN SHOW|Getsuga Tensho|Monster 2 took 70", "KURO HITS GHEE|Hado #90: Kurohitsugi|Monster 1 was killed",
            "ROAR ZA BEE MARU|Roar, Zabimaru|Teammate took 25", "FLASH STEP|Flash Step|Player teleported");

        /// <summary>
        /// Cast returns the session's output, and the outer check finds no 'no body to copy'
        /// anywhere in it. Range = 70 under [BungeeGum] is set for the gum's last, far reach.
        /// </summary>
        [Fact]
        public void NenWand() => Assert.DoesNotContain("no body to copy", WandSession.Cast("NenWand", "Nen Wand", new[] { "[BungeeGum]", "Range = 70" },
            "GODSPEED|Godspeed|Player walk speed now 6", "SPIRITUAL MESSAGE|Spiritual Message|copies run with the 'Player_Run' animation|copies are animated|copies running a",
            "HUNDRED TYPE GUANYIN BODHISATTVA|100-Type Guanyin Bodhisattva|Monster 1 took 60",
            // Guanyin threw Monster 2 to the floor's far right; the gum reaches it there.
            "/turn 46;BUNGEE GUM|Bungee Gum|Monster 2 took 30 from Player"));

        /// <summary>
        /// Genjutsu sends a monster after a Decoy, and Amaterasu burns the teammate for 4.
        /// </summary>
        [Fact]
        public void SasukeWand() => WandSession.Cast("SasukeWand", "Sasuke Wand",
            "CHEE DORY|Chidori|Monster 1 took 55", "SWAP|Rinnegan|Player teleported",
            "GEN JUTSU|Genjutsu|chases Decoy", "AMATERASU|Amaterasu|Teammate took 4",
            "CURSE MARK|Curse Mark|[heal] Player healed 100");

        /// <summary>
        /// Trick Room shows as Monster 1 moving at 0.3, and Fly presses jump so that the rise
        /// shows.
        /// </summary>
        [Fact]
        public void Pokeyman2Wand() => WandSession.Cast("Pokeyman2Wand", "Pokeyman2",
            "BODY SLAM|Body Slam|Monster 1 took 60", "GUNK SHOT|Gunk Shot|Monster 3 was killed",
            "TRICK ROOM|Trick Room|Monster 1 now moves at 0.3", "FLY;/key space 1|Fly|Player rises into the air");

        /// <summary>
        /// Duplicate is cast twice. Facing the monsters, its clone itself hits Monster 1 for 20;
        /// after '/turn 180' nothing is in reach and the charge comes back.
        /// </summary>
        [Fact]
        public void TransmutationWand() => WandSession.Cast("TransmutationWand", "Transmutation Deluxe",
            "COPY|Copy|Player is hidden from monsters", "DUPLICATE|Duplicate|spawned Monster(Clone)|Monster 1 took 20 from Monster(Clone)",
            "MINI ME|Mini Me|Player walk speed now 9", "SUPER SIZE|Super Size|Monster 2 took 25",
            "/turn 180;DUPLICATE|Duplicate|charge returned");

        /// <summary>
        /// The first Revive finds no fallen player. Monster 3's five hits then bring the teammate
        /// down so the second Revive has someone to raise: at the 20 a hit seen in the heal steps,
        /// five hits make 100.
        /// </summary>
        [Fact]
        public void ShadowMagicianWand() => WandSession.Cast("ShadowMagicianWand", "Shadow Magician Wand",
            "/attack Monster 1;/attack Monster 3;HEAL PULSE|Heal Pulse|Player healed 20|Teammate healed 20",
            "/attack Monster 1;HEAL ME PLEASE;/wait 3|Heal Me Please|Player healed 20", "REVIVE|Revive|no fallen player",
            "/attack Monster 3;/attack Monster 3;/attack Monster 3;/attack Monster 3;/attack Monster 3;REVIVE|Revive|Teammate died|Teammate was revived",
            "RAISE DEAD|Raise Dead|Monster 1 took 25");

        /// <summary>
        /// Mystical Palm at full health gives its charge back, and after one hit it heals 3. The
        /// three attacks come before Slug Heal so there is something to heal.
        /// </summary>
        [Fact]
        public void SakuraWand() => WandSession.Cast("SakuraWand", "Sakura Wand",
            "/attack Monster 1;/attack Monster 2;/attack Monster 3;SLUG HEAL;/attack Monster 1|Slug Heal|Teammate healed|Player took no damage from Monster 1",
            "MYSTICAL PALM|Mystical Palm|already at full health, charge returned", "/attack Monster 1;MYSTICAL PALM|Mystical Palm|Player healed 3",
            "GROUND POUND|Ground Pound|Monster 1 took 50", "STRENGTH OF A HUNDRED SEAL|Strength of a Hundred Seal|Player walk speed now 6|Player has infinite stamina");

        /// <summary>
        /// '/teammate VENTO' has the teammate cast Vento first, so Sharingan Copy has a spell to
        /// copy.
        /// </summary>
        [Fact]
        public void KakashiWand() => WandSession.Cast("KakashiWand", "Kakashi Wand",
            "LIGHTNING|Lightning|Monster 1 took 34",
            // the copy casts the teammate's Vento from the player
            "/teammate VENTO;SHARINGAN COPY|Sharingan Copy|copying Vento|[damage] Monster 2 took 10 from Player",
            "SUMMONING NINJA HOUNDS|Summoning: Ninja Hounds|Monster 1 took 6", "KAMUI|Kamui|Monster 2 was killed");

        /// <summary>
        /// Ink Snakes locks Monster 1 and Ink Mice then reveals it; Ink Bird presses jump so that
        /// the rise shows.
        /// </summary>
        [Fact]
        public void SaiWand() => WandSession.Cast("SaiWand", "Sai Wand",
            "SUPER BEASTS IMITATING DRAWING|Super Beasts Imitating Drawing|Monster 1 took 45",
            "INK SNAKES|Ink Snakes|Monster 1 is locked in place", "INK MICE|Ink Mice|Monster 1 revealed",
            "INK BIRD;/key space 1|Ink Bird|Player rises into the air");
    }
}
