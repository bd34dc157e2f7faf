using Xunit;

namespace JujutsuWand.Tests
{
    /// <summary>
    /// Each wand here is taken from the dungeon loot, held, and every spell said
    /// by its default phrase; each cast and a line of what it did to the level must show.
    /// </summary>
    public class MinatoToGetoWandTests
    {
        [Fact]
        public void MinatoWand() => WandSession.Cast("Minato", "Minato Wand",
            // the first saying marks the monster, the second teleports to it
            "FLYING THUNDER GOD;FLYING THUNDER GOD|Flying Thunder God|[move] Player teleported to",
            "REAPER DEATH SEAL|Reaper Death Seal|[kill] Monster 2 was killed by Player",
            "RASEN GAN|Rasengan|[damage] Monster 1 took 55 from Player",
            "FLASH RASEN GAN|Flash Rasengan|[move] Player teleported to|[damage] Monster 3 took 80 from Player",
            "FLYING RAGIN|Flying Raijin|[move] Player teleported to");

        [Fact]
        public void ItachiWand() => WandSession.Cast("Itachi", "Itachi Wand",
            // before Crow Clone lifts the player out of reach: a tenth of the blow lands, all of it goes back
            "SUSANO;/wait 3;/attack Monster 2|Susanoo|[damage] Player took 2 from Monster 2|[damage] Monster 2 took 20 from Player",
            "TOT SUKA BLADE|Totsuka Blade|[status] Monster 1 was switched off",
            "TSUKI YOMI|Dratavex|[status] Monster 2 is locked in place|[damage] Monster 2 took 9 from Player",
            "CROW CLONE;/key space 2|Crow Clone|[status] Player is invisible|[move] Player rises into the air");

        [Fact]
        public void KisameWand() => WandSession.Cast("Kisame", "Kisame Wand",
            "SAMA HADA;/attack Monster 2;/use|Samehada|[damage] Monster 1 took 22 from Player|[heal] Player healed 20",
            "WATER PRISON|Water Prison|[status] Monster 2 is locked in place|[damage] Monster 2 took 6 from Player",
            "SHARK BOMB|Shark Bomb|[damage] Monster 2 took 55 from Player",
            "EXPLODING WAVE|Exploding Wave|[damage] Monster 1 took 45 from Player",
            "SHARK SNEAK|Shark Sneak|[status] Player has infinite stamina");

        [Fact]
        public void SasoriWand() => WandSession.Cast("Sasori", "Sasori Wand",
            // shorter poison, puppets and rain, so monsters are left to strike the player in Hiruko
            new[] { "[SasoriPoisonNeedles]", "PoisonSeconds = 2", "[SasoriHundredPuppets]", "DurationSeconds = 2", "[SasoriIronSand]", "RainSeconds = 1" },
            "POISON NEEDLE BARRAGE|Poison Needle Barrage|[damage] Monster 1 took 8 from Player|[damage] Monster 1 took 3 from Player",
            "PERFORMANCE OF A HUNDRED PUPPETS|Performance of a Hundred Puppets|[damage] Monster 1 took 5 from Player",
            "IRON SAND DRIZZLE|Iron Sand Drizzle|[damage] Monster 1 took 7 from Player",
            "HIRU KO;/attack Monster 2|Hiruko|[status] Player walk speed now 2|[damage] Player took 4 from Monster 2|[damage] Monster 1 took 15 from Player");

        [Fact]
        public void HidanWand() => WandSession.Cast("Hidan", "Hidan Wand",
            // a wider circle, so the caster is still in it when the monsters have shoved him on
            new[] { "[HidanJashinRitual]", "CircleRadius = 8" },
            "JAH SHIN RITUAL;CUT SELF|Jashin Ritual|[damage] Monster 1 took 50 from Player",
            "SCYTHE THROW|Scythe Throw|[damage] Monster 2 took 45 from Player",
            "IMMORTALITY;/attack Monster 2;/attack Monster 2;/attack Monster 2|Immortality|[damage] Player took 20 from Monster 2 (health 10 -> 0)|[status] Player was kept alive at 1 health",
            "CUT SELF|Cut Self|[damage] Player took 50 from nobody|[status] Player was kept alive at 1 health",
            "BAKER|Baker|[status] Player was kept alive at 1 health");

        [Fact]
        public void KakuzuWand() => WandSession.Cast("Kakuzu", "Kakuzu Wand",
            "GREED|Greed|[net] spawned Monster(Clone)|[damage] Monster 1 took 20 from Monster(Clone)",
            "EARTH GRUDGE THREADS|Earth Grudge Threads|[damage] Monster 2 took 60 from Player",
            "EARTH SPEAR;/attack Monster 2|Earth Spear|[damage] Player took 5 from Monster 2",
            "HEART STEAL|Heart Steal|[kill] Monster 2 was killed by Player|[heal] Player healed 5",
            "MASK BEASTS|Mask Beasts|[damage] Monster 3 took 20 from Player");

        [Fact]
        public void PainWand() => WandSession.Cast("Pain", "Pain Wand",
            // the push is strong enough to kill the teammate, so Samsara has someone to bring back
            new[] { "[PainAlmightyPush]", "PlayerDamage = 100" },
            "ALMIGHTY PUSH|Almighty Push|[damage] Monster 1 took 25 from Player|[kill] Teammate died",
            "SAMSARA OF HEAVENLY LIFE;/wait 3|Samsara of Heavenly Life|[heal] Teammate was revived",
            "UNIVERSAL PULL|Universal Pull|[damage] Monster 1 took 10 from Player",
            "PLANETARY DEVASTATION;/wait 10|Planetary Devastation|[status] Monster 1 is locked in place|[damage] Monster 1 took 40 from Player",
            "FLY;/key space 2|Fly|[move] Player rises into the air");

        [Fact]
        public void KonanWand() => WandSession.Cast("Konan", "Konan Wand",
            "PAPER SHURIKEN|Paper Shuriken|[damage] Monster 1 took 13 from Player",
            "PAPER OCEAN|Paper Ocean|[damage] Monster 3 took 22 from Player",
            "PAPER WINGS;/key space 2|Paper Wings|[move] Player rises into the air",
            "PAPER DISPERSAL|Paper Dispersal|[status] Player is invulnerable|[status] Player is hidden from monsters");

        [Fact]
        public void ObitoWand() => WandSession.Cast("Obito", "Obito Wand",
            // five blows would kill; Izanagi undoes it, and /turn 180 faces the monsters now behind him
            "IZA NAGI;/attack Monster 2;/attack Monster 2;/attack Monster 2;/attack Monster 2;/attack Monster 2;/turn 180|Izanagi|[status] Player was kept alive at 1 health|[heal] Player healed 99|[move] Player teleported to",
            "KAMUI|Kamui|[status] Player is invulnerable|[status] Player is hidden from monsters",
            "WARP|Warp|[move] Player teleported to",
            // the second saying fires an orb
            "TEN TAILS JIN CHU RIKI;TEN TAILS JIN CHU RIKI|Ten-Tails Jinchuriki|[damage] Monster 1 took 80 from Player");

        [Fact]
        public void KillerBWand() => Assert.DoesNotContain("VFX_MagicPoof at (0.00, 1.50, 0.00)", WandSession.Cast("KillerB", "Killer B Wand",
            // softer slams, so the monsters stay close enough to strike the beast
            new[] { "[KillerBEightTails]", "KnockbackForce = 1" },
            "OCTOPUS INK|Octopus Ink|[status] Monster 1 can't see anyone",
            // the second saying changes back, with a puff where the player stands, not at the world's origin
            "EIGHT TAILS TRANSFORMATION;/attack Monster 1;EIGHT TAILS TRANSFORMATION|Eight-Tails Transformation|[status] Player is invisible|[damage] Monster 1 took 30 from Player|[damage] Player took 6 from Monster 1",
            "SEVEN SWORDS DANCE|Seven Swords Dance|[damage] Monster 1 took 17 from Player",
            "OCTOPUS CLONE|Octopus Clone|[net] spawned PawnDecoy|chases Decoy"));

        [Fact]
        public void GojoWand() => WandSession.Cast("Gojo", "Gojo Wand",
            "DOMAIN EXPANSION INFINITE VOID|Infinite Void|[status] Monster 1 is locked in place|[status] Teammate is Locked",
            "AMPLIFIED BLUE|Amplified Blue|[damage] Monster 1 took 35 from Player",
            "REVERSAL RED|Reversal Red|[damage] Monster 1 took 25 from Player",
            "HOLLOW PURPLE|Hollow Purple|[damage] Crate 1 took 1000 from Player",
            "REVERSE CURSED TECHNIQUE|Reverse Cursed Technique|[heal] Teammate healed",
            "FLY;/key space 2|Fly|[move] Player rises into the air");

        [Fact]
        public void ChosoWand() => WandSession.Cast("Choso", "Choso Wand",
            "PIERCING BLOOD|Piercing Blood|[damage] Monster 1 took 34 from Player",
            "SUPERNOVA|Supernova|[damage] Monster 1 took 34 from Player",
            // Stack halves a monster's 20 and lifts the next spell's 34 to 51
            "FLOWING RED SCALE STACK;/attack Monster 1|Flowing Red Scale: Stack|[status] Player walk speed now 4.5|[damage] Player took 10 from Monster 1",
            "SLICING EXORCISM|Slicing Exorcism|[damage] Monster 1 took 51 from Player");

        [Fact]
        public void SukunaWand() => WandSession.Cast("Sukuna", "Sukuna Wand",
            "CLEAVE|Cleave|[damage] Monster 1 took 50 from Player",
            "FUGA|Fuga|[damage] Monster 2 took 150 from Player",
            "DISMANTLE|Dismantle|[damage] Monster 1 took 45 from Player",
            "DOMAIN EXPANSION MALEVOLENT SHRINE|Malevolent Shrine|[damage] Monster 3 took 12 from Player",
            "REVERSE CURSED TECHNIQUE|Reverse Cursed Technique|[heal] Teammate healed",
            "FLY;/key space 2|Fly|[move] Player rises into the air");

        [Fact]
        public void GetoWand() => WandSession.Cast("Geto", "Geto Wand",
            "CURSE ABSORPTION|Curse Absorption|[kill] Monster 1 was killed by Player",
            "MAXIMUM UZUMAKI|Maximum: Uzumaki|[damage] Monster 2 took 95 from Player",
            "CURSED SPIRIT MANIPULATION|Cursed Spirit Manipulation|[damage] Monster 3 took 30 from Player",
            // Monster 3 stands by the teammate, a little right of the player's line
            "/turn 6;RAINBOW DRAGON|Rainbow Dragon|[damage] Crate 2 took 150 from Player");
    }
}
