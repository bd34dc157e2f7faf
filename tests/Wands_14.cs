using System.Text.RegularExpressions;
using Xunit;

namespace JujutsuWand.Tests
{
    /// <summary>
    /// Wands of issue 14: each is taken from the dungeon loot, held, and every spell said
    /// by its default phrase; each cast and one line of what it did to the level must show.
    /// </summary>
    public class Wands_14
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
