using System.Text.RegularExpressions;
using Xunit;

namespace JujutsuWand.Tests
{
    /// <summary>
    /// Wands of issues 13 and 14: each is taken from the dungeon loot, held, and every spell said
    /// by its default phrase; each cast and one line of what it did to the level must show.
    /// </summary>
    public class Wands_w2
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

        [Fact]
        public void MahitoWand() => Cast("Mahito", "Mahito Wand",
            new[] { "IDLE TRANSFIGURATION", "TRANSFIGURED HUMANS", "POLYMORPHIC SOUL ISOMER", "DOMAIN EXPANSION SELF EMBODIMENT OF PERFECTION" },
            new[] { "Idle Transfiguration", "Transfigured Humans", "Polymorphic Soul Isomer", "Self-Embodiment of Perfection" },
            @"Idle Transfiguration: Monster \d reshaped", @"\[net\] spawned PawnDecoy", @"Polymorphic Soul Isomer: [1-9]", @"Self-Embodiment of Perfection: \d+m");

        [Fact]
        public void HanamiWand() => Cast("Hanami", "Hanami Wand",
            new[] { "CURSED BUDS", "FLOWER FIELD", "ROOT SPEARS", "DOMAIN EXPANSION CEREMONIAL SEA OF LIGHT" },
            new[] { "Cursed Buds", "Flower Field", "Root Spears", "Ceremonial Sea of Light" },
            @"Cursed Buds: [1-9]", @"Flower Field: [1-9] monster\(s\) dazed", @"Root Spears: [1-9] thing", @"Ceremonial Sea of Light: \d+m");

        [Fact]
        public void NaoyaWand() => Cast("Naoya", "Naoya Wand",
            new[] { "PROJECTION SORCERY", "FRAME FREEZE", "SPEED STAB", "TWENTY FOUR FRAME BLITZ" },
            new[] { "Projection Sorcery", "Frame Freeze", "Speed Stab", "24-Frame Blitz" },
            @"Frame Freeze: Monster \d frozen", @"\[move\] Player teleported to", @"24-Frame Blitz: [1-9] frame", MonsterHurt);

        [Fact]
        public void ShikamaruWand() => Cast("Shikamaru", "Shikamaru Wand",
            new[] { "SHADOW POSSESSION", "SHADOW NECK BIND", "SHADOW SEWING", "MASS SHADOW POSSESSION", "/wait 3" },
            new[] { "Shadow Possession", "Shadow Neck Bind", "Shadow Sewing", "Mass Shadow Possession" },
            @"Shadow Possession: caught Monster \d", @"Shadow Neck Bind: Monster \d", @"Shadow Sewing: [1-9] monster", @"\[kill\] Monster \d was killed by Player");

        [Fact]
        public void MadaraWand() => Cast("Madara", "Madara Wand",
            new[] { "HEAVENLY METEORITE", "PERFECT SUSANO", "LIMBO", "INFINITE TSUKI YOMI" },
            new[] { "Heavenly Meteorite", "Perfect Susanoo", "Limbo", "Infinite Dratavex" },
            @"Heavenly Meteorite: first impact hit [1-9]", @"Perfect Susanoo for \d+s", @"\[net\] spawned PawnDecoy", @"Infinite Dratavex: [1-9] monster");

        [Fact]
        public void KarinWand() => Cast("Karin", "Karin Wand",
            new[] { "ADAMANTINE SEALING CHAINS", "EYE OF KAGURA", "CHAKRA LOCK ON", "HEALING BITE" },
            new[] { "Adamantine Sealing Chains", "Eye of Kagura", "Chakra Lock-On", "Healing Bite" },
            @"Sealing Chains: holding [1-9]", @"Eye of Kagura: [1-9] monster", @"locked on to Monster \d", @"Healing Bite: no hurt player to heal, charge returned");

        [Fact]
        public void ZetsuWand() => Cast("Zetsu", "Zetsu Wand",
            new[] { "SPORE TECHNIQUE", "MAYFLY", "MIMICRY", "WHITE ZET SUE ARMY" },
            new[] { "Spore Technique", "Mayfly", "Mimicry", "White Zetsu Army" },
            @"Spore Technique: [1-9] monster", @"\[status\] Player is hidden from monsters", @"Mimicry: you look like Monster \d", @"White Zetsu Army: [1-9]\d* figure");

        [Fact]
        public void NamelessWand() => Cast("Nameless", "Wand Who Shall Not Be Named",
            new[] { "SHATTER", "CREW SEE OH", "AVADA CADAVER", "IMPERIO", "HORCRUX" },
            new[] { "Shatter", "Crucio", "Avada Kedavra", "Imperio", "Horcrux" },
            @"Shatter: [1-9] fragile object", @"Crucio on Monster \d", @"Avada Kedavra hit its target", @"\[status\] Monster \d is steered by Player",
            @"Horcrux: a locket was left here");

        [Fact]
        public void BellatrixWand() => Cast("Bellatrix", "Bellatrix Wand",
            new[] { "IN SEND DIO", "SILVER DAGGER", "CACKLE", "MORS MORE DRE" },
            new[] { "Incendio", "Silver Dagger", "Cackle", "Morsmordre" },
            MonsterHurt, @"\[damage\] Monster \d took 30 from Player", @"\[move\] Monster \d chases Player", @"Morsmordre: [1-9] monster");

        [Fact]
        public void MalfoyWand() => Cast("Malfoy", "Malfoy Wand",
            new[] { "EVER TEA STATE UM", "SERPENT SORE TIA", "VANISHING CABINET", "DARKNESS POWDER", "FIEND FYRE" },
            new[] { "Everte Statum", "Serpensortia", "Vanishing Cabinet", "Darkness Powder", "Fiendfyre" },
            @"\[damage\] Monster \d took 25 from Player", @"\[damage\] Monster \d took 15 from Player", @"Vanishing Cabinet A placed",
            @"\[status\] Player is hidden from monsters", @"\[damage\] Monster \d took 40 from Player");

        [Fact]
        public void CharizardWand() => Cast("Charizard", "Charizard Wand",
            new[] { "FLAMETHROWER", "DRAGON CLAW", "SMOKESCREEN", "SUNNY DAY", "BLAST BURN" },
            new[] { "Flamethrower", "Dragon Claw", "Smokescreen", "Sunny Day", "Blast Burn" },
            @"\[damage\] Monster \d took 8 from Player", @"\[damage\] Monster \d took 35 from Player", @"\[status\] Player is hidden from monsters",
            @"Sunny Day for \d+s", @"Blast Burn hit [1-9]");

        [Fact]
        public void GengarWand() => Cast("Gengar", "Gengar Wand",
            new[] { "SHADOW BALL", "HYPNOSIS", "CURSE", "SHADOW SNEAK", "DESTINY BOND" },
            new[] { "Shadow Ball", "Hypnosis", "Curse", "Shadow Sneak", "Destiny Bond" },
            @"Shadow Ball hit [1-9]", @"Hypnosis: Monster \d falls asleep", @"\[damage\] Player lost 20", @"\[move\] Player teleported to", @"Destiny Bond for \d+s");

        [Fact]
        public void LucarioWand() => Cast("Lucario", "Lucario Wand",
            new[] { "AURA SPHERE", "FORCE PALM", "EXTREME SPEED", "DETECT", "AURA STAFF" },
            new[] { "Aura Sphere", "Force Palm", "Extreme Speed", "Detect", "Aura Staff" },
            @"\[damage\] Monster \d took 60 from Player", @"\[damage\] Monster \d took 45 from Player", @"Extreme Speed: dashed", @"\[damage\] Monster \d took 30 from Player");

        [Fact]
        public void GyaradosWand() => Cast("Gyarados", "Gyarados Wand",
            new[] { "INTIMIDATE", "HYDRO PUMP", "TWISTER", "WATERFALL", "DRAGON DANCE", "/wait 3" },
            new[] { "Hydro Pump", "Twister", "Waterfall", "Dragon Dance", "Intimidate" },
            @"Intimidate: [1-9] monster", @"\[damage\] Monster \d took 20 from Player", @"Twister caught [1-9]",
            @"\[move\] Player rises into the air", @"\[status\] Player walk speed now");
    }
}
