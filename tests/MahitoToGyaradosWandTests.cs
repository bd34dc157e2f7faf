/*
 * Plays the wands from Mahito to Gyarados through WandSession.Cast, with the steps run in order in
 * one session. Where a step names no monster, its piece matches whichever one the spell reaches.
 * Lines under a [Section] header, passed before the steps, go into the .cfg to fit a spell's
 * range, radius or time to where things stand in the room.
 */
using Xunit;

namespace JujutsuWand.Tests
{
    /// <summary>
    /// The wands here, taken from the dungeon loot and held: each spell said by its
    /// phrase casts and does what it should (or is refunded as its code says).
    /// </summary>
    public class MahitoToGyaradosWandTests
    {
        /// <summary>
        /// Polymorphic Soul Isomer's piece '[damage] Monster' only checks that some monster took
        /// damage.
        /// </summary>
        [Fact]
        public void MahitoWand() => WandSession.Cast("Mahito", "Mahito Wand",
            "IDLE TRANSFIGURATION|Idle Transfiguration|Monster 1 is locked in place",
            "DOMAIN EXPANSION SELF EMBODIMENT OF PERFECTION|Self-Embodiment of Perfection|Monster 2 is locked in place",
            "POLYMORPHIC SOUL ISOMER|Polymorphic Soul Isomer|[damage] Monster",
            "TRANSFIGURED HUMANS|Transfigured Humans|[net] spawned PawnDecoy|took 25 from Player");

        /// <summary>
        /// Root Spears, the domain and Cursed Buds are checked on amount alone (45, 8 and 7), with
        /// no target named.
        /// </summary>
        [Fact]
        public void HanamiWand() => WandSession.Cast("Hanami", "Hanami Wand",
            "ROOT SPEARS|Root Spears|took 45 from Player",
            "FLOWER FIELD|Flower Field|Monster 1 is locked in place",
            "DOMAIN EXPANSION CEREMONIAL SEA OF LIGHT|Ceremonial Sea of Light|took 8 from Player",
            "CURSED BUDS|Cursed Buds|took 7 from Player");

        /// <summary>
        /// Frame Freeze locks Monster 1 first, and Speed Stab both moves the player and hits for
        /// 45.
        /// </summary>
        [Fact]
        public void NaoyaWand() => WandSession.Cast("Naoya", "Naoya Wand",
            "FRAME FREEZE|Frame Freeze|Monster 1 is locked in place",
            "SPEED STAB|Speed Stab|[move] Player teleported|took 45 from Player",
            "TWENTY FOUR FRAME BLITZ|24-Frame Blitz|took 120 from Player",
            // with no monster ahead the hops run down the aimed line
            "/turn 90;PROJECTION SORCERY|Projection Sorcery|[move] Player teleported");

        /// <summary>
        /// Mass Shadow Possession is checked only on some kill by the player.
        /// </summary>
        [Fact]
        public void ShikamaruWand() => WandSession.Cast("Shikamaru", "Shikamaru Wand",
            "SHADOW POSSESSION|Shadow Possession|Monster 1 is locked in place",
            "SHADOW NECK BIND|Shadow Neck Bind|Monster 1 took 8 from Player",
            "SHADOW SEWING|Shadow Sewing|took 10 from Player",
            "MASS SHADOW POSSESSION|Mass Shadow Possession|was killed by Player");

        /// <summary>
        /// A monster's 20 cut to a tenth is 2, and Monster 1 takes 20 back, the full hit.
        /// </summary>
        [Fact]
        public void MadaraWand() => WandSession.Cast("Madara", "Madara Wand",
            // a hit on the guarded player does a tenth and comes back on the monster
            "PERFECT SUSANO;/attack Monster 1|Perfect Susanoo|Player can't be killed|Player took 2 from Monster 1|Monster 1 took 20 from Player",
            "HEAVENLY METEORITE|Heavenly Meteorite|took 50 from Player",
            "INFINITE TSUKI YOMI|Infinite Dratavex|is locked in place|took 8 from Player",
            // Susanoo still carries the player: held jump lifts the rider
            "LIMBO;/key space 2|Limbo|[net] spawned PawnDecoy|took 30 from Player|Player rises into the air");

        /// <summary>
        /// NearRadius = 12 under [KarinHealingBite] takes in a teammate about 10 m off.
        /// </summary>
        [Fact]
        public void KarinWand() => WandSession.Cast("Karin", "Karin Wand",
            new[] { "[KarinHealingBite]", "NearRadius = 12" },
            // the hurt teammate stands about 10 m off, past the default 3 m near radius
            "/attack Monster 3;HEALING BITE|Healing Bite|Teammate healed",
            "ADAMANTINE SEALING CHAINS|Adamantine Sealing Chains|Monster 1 is locked in place",
            "EYE OF KAGURA|Eye of Kagura|3 monster(s) sensed",
            "CHAKRA LOCK ON|Chakra Lock-On|locked on to Monster");

        /// <summary>
        /// White Zetsu Army is checked only on its count message, not on a number of figures.
        /// </summary>
        [Fact]
        public void ZetsuWand() => WandSession.Cast("Zetsu", "Zetsu Wand",
            "SPORE TECHNIQUE|Spore Technique|Monster 1 took 2 from Player",
            "MIMICRY|Mimicry|Player is hidden from monsters",
            "MAYFLY|Mayfly|Player is invulnerable",
            "WHITE ZET SUE ARMY|White Zetsu Army|figure(s) up");

        /// <summary>
        /// Seconds = 4 goes under [NamelessImperio] before the run, and Avada Kedavra then kills
        /// the same Monster 1 that Imperio steered.
        /// </summary>
        [Fact]
        public void NamelessWand() => WandSession.Cast("Nameless", "Wand Who Shall Not Be Named",
            new[] { "[NamelessImperio]", "Seconds = 4" },
            "SHATTER|Shatter|Crate 1 broke",
            "IMPERIO|Imperio|Monster 1 is steered by Player",
            "AVADA CADAVER|Avada Kedavra|Monster 1 was killed by Player",
            "CREW SEE OH|Crucio|Monster 2 took 9 from Player",
            "NAH GINI|Nagini|took 30 from Player",
            "HORCRUX|Horcrux|Player can't be killed");

        /// <summary>
        /// Range = 30 under [BellatrixGeminio] reaches Crate 1 at 22 m, and Geminio's copy shows as
        /// a PropCrate(Clone) spawn.
        /// </summary>
        [Fact]
        public void BellatrixWand() => WandSession.Cast("Bellatrix", "Bellatrix Wand",
            new[] { "[BellatrixGeminio]", "Range = 30" },
            "IN SEND DIO|Incendio|took 6 from Player",
            "SILVER DAGGER|Silver Dagger|took 30 from Player",
            "MORS MORE DRE|Morsmordre|Morsmordre over StartRoom",
            "CACKLE|Cackle|chases Player",
            // aimed down at Crate 1, 22 m ahead by now
            "/turn -8;/look 4;GEMINI OH|Geminio|[net] spawned PropCrate(Clone)");

        /// <summary>
        /// Vanishing Cabinet is said twice: the first cast places cabinet A, and the second, after
        /// '/turn 180', teleports the player.
        /// </summary>
        [Fact]
        public void MalfoyWand() => WandSession.Cast("Malfoy", "Malfoy Wand",
            "EVER TEA STATE UM|Everte Statum|took 25 from Player",
            "SERPENT SORE TIA|Serpensortia|took 15 from Player",
            "VANISHING CABINET|Vanishing Cabinet|Cabinet A placed",
            "/turn 180;VANISHING CABINET|Vanishing Cabinet|[move] Player teleported",
            "DARKNESS POWDER|Darkness Powder|Player is hidden from monsters",
            "FIEND FYRE|Fiendfyre|took 40 from Player");

        /// <summary>
        /// Sunny Day must come before Blast Burn for the 120 to show.
        /// </summary>
        [Fact]
        public void CharizardWand() => WandSession.Cast("Charizard", "Charizard Wand",
            "FLAMETHROWER|Flamethrower|took 8 from Player",
            "DRAGON CLAW|Dragon Claw|took 35 from Player",
            "SMOKESCREEN|Smokescreen|Player is hidden from monsters",
            "SUNNY DAY|Sunny Day|Sunny Day for 20s",
            // the sun's fire bonus (x1.5) on Blast Burn's 80
            "BLAST BURN|Blast Burn|took 120 from Player");

        /// <summary>
        /// Curse costs the player 20 of 100, leaving 80. At 20 a hit, the four attacks after
        /// Destiny Bond take those 80, so the player dies and Monster 1 is killed with them.
        /// </summary>
        [Fact]
        public void GengarWand() => WandSession.Cast("Gengar", "Gengar Wand",
            "SHADOW BALL|Shadow Ball|took 55 from Player",
            "HYPNOSIS|Hypnosis|is locked in place",
            "CURSE|Curse|Player lost 20|took 8 from Player",
            // sneaks away from the monsters, so Monster 1 can follow
            "/turn 180;SHADOW SNEAK|Shadow Sneak|[move] Player teleported",
            "DESTINY BOND;/attack Monster 1;/attack Monster 1;/attack Monster 1;/attack Monster 1|Destiny Bond|Player died|Monster 1 was killed by Player");

        /// <summary>
        /// Detect comes right before Monster 1's attack, which then does no damage.
        /// </summary>
        [Fact]
        public void LucarioWand() => WandSession.Cast("Lucario", "Lucario Wand",
            "AURA SPHERE|Aura Sphere|took 60 from Player",
            "FORCE PALM|Force Palm|took 45 from Player",
            "EXTREME SPEED|Extreme Speed|[move] Player teleported|took 35 from Player",
            // Monster 1 has caught up by then
            "/wait 9;DETECT;/attack Monster 1|Detect|Player took no damage from Monster 1",
            "AURA STAFF|Aura Staff|took 30 from Player");

        /// <summary>
        /// Dragon Dance is checked on any walk-speed line, whatever its value.
        /// </summary>
        [Fact]
        public void GyaradosWand() => WandSession.Cast("Gyarados", "Gyarados Wand",
            "INTIMIDATE|Intimidate|is locked in place",
            "HYDRO PUMP|Hydro Pump|took 20 from Player",
            "TWISTER|Twister|took 12 from Player",
            "WATERFALL|Waterfall|Player rises into the air",
            "DRAGON DANCE|Dragon Dance|Player walk speed now");
    }
}
