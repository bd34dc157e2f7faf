using System.Text.RegularExpressions;
using Xunit;

namespace JujutsuWand.Tests
{
    /// <summary>
    /// Wands of issue 13: each is taken from the dungeon loot, held, and every spell said
    /// by its default phrase; each cast and one line of what it did to the level must show.
    /// </summary>
    public class Wands_13
    {
        /// <summary>Says the phrases; every spell named must cast, and every pattern must show.</summary>
        static void Cast(string wand, string display, string[] phrases, string[] spells, params string[] effects)
        {
            string output = WandSession.Use(wand, display, phrases);
            foreach (string spell in spells)
                Assert.True(Regex.IsMatch(output, @"\[cast\] " + Regex.Escape(spell) + @" \[\w+\] cast by Player \(\d+/\d+ charges left\)"), spell + " did not cast:\n" + output);
            foreach (string effect in effects)
                Assert.True(Regex.IsMatch(output, effect), "no /" + effect + "/ in:\n" + output);
        }

        const string MonsterHurt = @"\[damage\] Monster \d took [1-9]\d* from Player";
        [Fact]
        public void MinatoWand() => Cast("Minato", "Minato Wand",
            new[] { "FLYING RAGIN", "FLYING THUNDER GOD", "RASEN GAN", "REAPER DEATH SEAL", "FLASH RASEN GAN" },
            new[] { "Rasengan", "Flash Rasengan", "Flying Thunder God", "Reaper Death Seal", "Flying Raijin" },
            MonsterHurt, @"Flash Rasengan landed on Monster", @"your mark is on Monster \d", @"\[kill\] Monster \d was killed by Player",
            @"\[move\] Player teleported to");

        [Fact]
        public void ItachiWand() => Cast("Itachi", "Itachi Wand",
            new[] { "TOT SUKA BLADE", "TSUKI YOMI", "CROW CLONE", "SUSANO" },
            new[] { "Totsuka Blade", "Dratavex", "Crow Clone", "Susanoo" },
            @"\[status\] Monster \d was switched off", @"Dratavex: Monster \d trapped", @"\[vfx\] magic poof", @"Susanoo for \d+s");

        [Fact]
        public void KisameWand() => Cast("Kisame", "Kisame Wand",
            new[] { "SHARK BOMB", "WATER PRISON", "SAMA HADA", "EXPLODING WAVE", "SHARK SNEAK" },
            new[] { "Shark Bomb", "Water Prison", "Samehada", "Exploding Wave", "Shark Sneak" },
            @"Shark Bomb hit [1-9]", @"Water Prison trapped Monster \d", @"Samehada: the sword is out", @"\[kill\] Crate \d broke \(by Player\)",
            @"\[status\] Player has infinite stamina");

        [Fact]
        public void SasoriWand() => Cast("Sasori", "Sasori Wand",
            new[] { "POISON NEEDLE BARRAGE", "HIRU KO", "IRON SAND DRIZZLE", "PERFORMANCE OF A HUNDRED PUPPETS" },
            new[] { "Poison Needle Barrage", "Hiruko", "Iron Sand Drizzle", "Performance of a Hundred Puppets" },
            @"Poison Needle Barrage hit [1-9]", @"\[status\] Player walk speed now", @"Iron Sand Drizzle: ", @"Hundred Puppets: \d+ puppet", MonsterHurt);

        [Fact]
        public void HidanWand() => Cast("Hidan", "Hidan Wand",
            new[] { "JAH SHIN RITUAL", "SCYTHE THROW", "IMMORTALITY", "CUT SELF", "BAKER" },
            new[] { "Jashin Ritual", "Scythe Throw", "Immortality", "Cut Self", "Baker" },
            @"Jashin Ritual: linked to Monster \d", @"Scythe Throw hit [1-9]", @"\[damage\] Player took 50 from nobody",
            @"\[status\] Player was kept alive at 1 health");

        [Fact]
        public void KakuzuWand() => Cast("Kakuzu", "Kakuzu Wand",
            new[] { "HEART STEAL", "EARTH GRUDGE THREADS", "EARTH SPEAR", "MASK BEASTS" },
            new[] { "Heart Steal", "Earth Grudge Threads", "Earth Spear", "Mask Beasts" },
            @"\[heal\] Player healed", @"Earth Grudge Threads on Monster \d", @"Earth Spear: stone skin", @"Mask Beasts for \d+s", MonsterHurt);

        [Fact]
        public void PainWand() => Cast("Pain", "Pain Wand",
            new[] { "ALMIGHTY PUSH", "UNIVERSAL PULL", "PLANETARY DEVASTATION", "SAMSARA OF HEAVENLY LIFE", "FLY", "/wait 10" },
            new[] { "Almighty Push", "Universal Pull", "Planetary Devastation", "Samsara of Heavenly Life", "Fly" },
            @"Almighty Push: threw [1-9]", @"Universal Pull: yanked [1-9]", @"Planetary Devastation: the ball crumbled .* trapping [1-9]",
            @"Samsara of Heavenly Life: nobody has fallen, charge returned", @"Pain Wand Fly for \d+s");

        [Fact]
        public void KonanWand() => Cast("Konan", "Konan Wand",
            new[] { "PAPER SHURIKEN", "PAPER WINGS", "PAPER DISPERSAL", "PAPER OCEAN" },
            new[] { "Paper Shuriken", "Paper Wings", "Paper Dispersal", "Paper Ocean" },
            @"Paper Shuriken: \d+ cut\(s\), [1-9]", @"Paper Wings for \d+s", @"\[status\] Player is hidden from monsters", @"\[kill\] Crate \d broke");

        [Fact]
        public void ObitoWand() => Cast("Obito", "Obito Wand",
            new[] { "KAMUI", "WARP", "IZA NAGI", "TEN TAILS JIN CHU RIKI" },
            new[] { "Kamui", "Warp", "Izanagi", "Ten-Tails Jinchuriki" },
            @"\[status\] Player is invulnerable", @"\[move\] Player teleported to", @"Izanagi: a death will be undone", @"Ten-Tails Jinchuriki: \d+ orb");

        [Fact]
        public void KillerBWand() => Cast("KillerB", "Killer B Wand",
            new[] { "SEVEN SWORDS DANCE", "OCTOPUS INK", "OCTOPUS CLONE", "EIGHT TAILS TRANSFORMATION" },
            new[] { "Seven Swords Dance", "Octopus Ink", "Octopus Clone", "Eight-Tails Transformation" },
            MonsterHurt, @"Octopus Ink: inked [1-9]", @"\[net\] spawned PawnDecoy", @"Eight-Tails Transformation for \d+s");

        [Fact]
        public void GojoWand() => Cast("Gojo", "Gojo Wand",
            new[] { "HOLLOW PURPLE", "AMPLIFIED BLUE", "REVERSAL RED", "DOMAIN EXPANSION INFINITE VOID", "FLY", "REVERSE CURSED TECHNIQUE" },
            new[] { "Hollow Purple", "Amplified Blue", "Reversal Red", "Infinite Void", "Fly", "Reverse Cursed Technique" },
            @"\[damage\] Monster \d took 250 from Player", @"Amplified Blue collapsed on [1-9]", @"Reversal Red: passed", @"\[status\] Monster \d is locked in place",
            @"Gojo Wand Fly for \d+s");

        [Fact]
        public void ChosoWand() => Cast("Choso", "Choso Wand",
            new[] { "PIERCING BLOOD", "SUPERNOVA", "SLICING EXORCISM", "FLOWING RED SCALE STACK" },
            new[] { "Piercing Blood", "Supernova", "Slicing Exorcism", "Flowing Red Scale: Stack" },
            @"Piercing Blood hit [1-9]", @"Supernova hit [1-9]", @"Slicing Exorcism hit [1-9]", @"\[status\] Player walk speed now");

        [Fact]
        public void SukunaWand() => Cast("Sukuna", "Sukuna Wand",
            new[] { "CLEAVE", "DISMANTLE", "FUGA", "/wait 3", "DOMAIN EXPANSION MALEVOLENT SHRINE", "FLY", "REVERSE CURSED TECHNIQUE" },
            new[] { "Dismantle", "Cleave", "Fuga", "Malevolent Shrine", "Fly", "Reverse Cursed Technique" },
            @"Dismantle: \d+m cut, [1-9]", @"Cleave: [1-9]", @"Fuga exploded", @"Malevolent Shrine: \d+m for", @"Sukuna Wand Fly for \d+s");

        [Fact]
        public void GetoWand() => Cast("Geto", "Geto Wand",
            new[] { "CURSE ABSORPTION", "RAINBOW DRAGON", "CURSED SPIRIT MANIPULATION", "MAXIMUM UZUMAKI", "/wait 3" },
            new[] { "Curse Absorption", "Cursed Spirit Manipulation", "Maximum: Uzumaki", "Rainbow Dragon" },
            @"Curse Absorption: absorbed \(1 stored\)", @"\[net\] spawned PawnDecoy", @"Maximum: Uzumaki with 1 curse", @"Rainbow Dragon rammed [1-9]");
    }
}
