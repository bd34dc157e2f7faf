/*
 * Casts every spell of twelve wands through WandSession.Cast, one test per wand. Each step string
 * holds what to say, with host commands such as /wait, /turn, /key or /attack joined by ';'. After
 * a '|' comes the spell's name, and after further '|' marks come the texts its log must show. An
 * optional array of config lines comes before the steps and tunes a spell for this level. The
 * steps share one session, so a lock, a hit or a turn in one step shapes the next.
 */
using Xunit;

namespace JujutsuWand.Tests
{
    /// <summary>Each wand here is taken from the dungeon loot and every spell is said, checking what it did to the level.</summary>
    public class ShinjiToMimosaWandTests
    {
        /// <summary>
        /// Hollow Mask is checked only by the walk speed it sets, 4.05, and Sakashima Yokoshima's
        /// 15 lands on Monster 1.
        /// </summary>
        [Fact] public void Shinji() => WandSession.Cast("Shinji", "Shinji Wand",
            "SAKA NAH DAY|Sakanade|Monster 1 is locked in place", "SHACK A HO|Shakkaho|Monster 1 took 50", "MASK CERO|Cero|Monster 2 took 35",
            "HOLLOW MASK|Hollow Mask|Player walk speed now 4.05", "SAKA SHIMA YOKO SHIMA|Sakashima Yokoshima|Monster 1 took 15");

        /// <summary>
        /// Superhuman Drug slows Monster 3 to 0.5, and Golden Jizo's 14 is expected on that same
        /// monster.
        /// </summary>
        [Fact] public void Mayuri() => WandSession.Cast("Mayuri", "Mayuri Wand",
            "ASHI SOGGY JIZO|Ashisogi Jizo|Monster 1 is locked in place", "BOMB DOLL|Bomb Doll|Monster 1 took 90",
            "LIQUID BODY|Liquid Body|Player is hidden from monsters", "SUPERHUMAN DRUG|Superhuman Drug|Monster 3 now moves at 0.5",
            "GOLDEN JIZO|Golden Jizo|Monster 3 took 14");

        // Ki Sense only draws arrows at the caster's feet: nothing in the level changes.
        [Fact] public void Asta() => WandSession.Cast("Asta", "Asta Wand",
            "ANTI MAGIC GUARD;/wait 2;/attack Monster 1|Anti-Magic Guard|Player took no damage from Monster 1",
            "BLACK METEORITE|Black Meteorite|Monster 1 took 70", "BULL THRUST|Bull Thrust|Monster 2 took 55",
            "KI SENSE|Ki Sense", "BLACK ASTA|Black Asta|Player has infinite stamina");

        /// <summary>
        /// Tornado Fang is expected to push the teammate, and Spirit Dive needs two seconds on the
        /// space key before the rise shows.
        /// </summary>
        [Fact] public void Yuno() => WandSession.Cast("Yuno", "Yuno Wand",
            "GUST|Gust|Monster 1 pushed by", "WIND BLADE SHOWER|Wind Blade Shower|Monster 1 took 18", "TORNADO FANG|Tornado Fang|Teammate pushed by",
            "SPIRIT OF ZEPHYR|Spirit of Zephyr|Monster 1 took 25", "SPIRIT DIVE;/key space 2|Spirit Dive|Player rises into the air");

        [Fact] public void Noelle() => WandSession.Cast("Noelle", "Noelle Wand",
            "SEA DRAGONS CRADLE|Sea Dragon's Cradle|Monster 1 pushed by", "BUBBLE BREATH|Bubble Breath|Monster 2 is locked in place",
            "SEA DRAGONS ROAR|Sea Dragon's Roar|Monster 2 took 70", "VALKYRIE ARMOR|Valkyrie Armor|Player walk speed now 3.9",
            "DRAGONS LAIR|Dragon's Lair|Monster 1 took 18");

        // The second Avidya Slash, under Captain's Orders, cuts 1.5 times harder.
        [Fact] public void Yami() => WandSession.Cast("Yami", "Yami Wand",
            "AVID YA SLASH|Avidya Slash|Monster 1 took 60", "BLACK HOLE|Black Hole|Monster 1 is locked in place",
            "CAPTAINS ORDERS;AVID YA SLASH|Captain's Orders|Monster 1 took 90", "DARK CLOAK|Dark Cloak|Player is hidden from monsters",
            "DIMENSION SLASH|Dimension Slash|Monster 2 took 180");

        /// <summary>
        /// Said phrases differ from the names: 'CALI DOS BROCK KEY UM' casts Calidos Brachium,
        /// which hits the Golden Goblet for 100, and Leo Rugiens reaches the teammate for 25.
        /// </summary>
        [Fact] public void Mereoleona() => WandSession.Cast("Mereoleona", "Mereoleona Wand",
            "MANA ZONE|Mana Zone|Monster 1 took 10", "LEONINE ROAR|Leonine Roar|Monster 1 is locked in place", "VOLCANO|Volcano|Monster 2 took 45",
            "CALI DOS BROCK KEY UM|Calidos Brachium|Golden Goblet took 100", "LEO ROO GEE ENS|Leo Rugiens|Teammate took 25");

        // The thread pulls the teammate in front; the cut that would down him is turned aside.
        [Fact] public void Vanessa() => WandSession.Cast("Vanessa", "Vanessa Wand",
            new[] { "[VanessaStringCut]", "PlayerDamage = 100", "[VanessaRedThreadOfFate]", "Saves = 10" },
            "THREAD BIND|Thread Bind|Monster 1 is locked in place", "STRING CUT|String Cut|Monster 2 took 22",
            "/turn 6.8;THREAD PULL|Thread Pull|Teammate teleported", "RED THREAD OF FATE;STRING CUT|Red Thread of Fate|a hit that would have downed Teammate missed",
            "THREAD BRIDGE|Thread Bridge|Thread Bridge: 14 m for 20s.");

        /// <summary>
        /// StompRadius = 8 brings the teammate into Dwarf Giant's stomp for 10, and Sheep Cook
        /// heals that same 10 back.
        /// </summary>
        [Fact] public void Charmy() => WandSession.Cast("Charmy", "Charmy Wand", new[] { "[CharmyDwarfGiant]", "StompRadius = 8" },
            "SHEEP SLEEP|Sheep Sleep|Monster 1 is locked in place", "DEVOURING MOUTH|Devouring Mouth|Monster 1 took 12",
            "DWARF GIANT|Dwarf Giant|Teammate took 10", "SHEEP COOK|Sheep Cook|Teammate healed 10",
            "COTTON CLOUD;/key space 2|Cotton Cloud|Player rises into the air");

        /// <summary>
        /// Thunder God's Boots is checked by walk speed 6, and the roar's 35 lands on Monster 3,
        /// chained by the first step.
        /// </summary>
        [Fact] public void Luck() => WandSession.Cast("Luck", "Luck Wand",
            "THUNDER CHAINS|Thunder Chains|Monster 3 is locked in place", "THUNDER GOD GLOVES|Thunder God's Gloves|Monster 1 took 15",
            "THUNDER CRUMBLING ORB|Thunder Crumbling Orb|Monster 2 took 70", "THUNDER GOD BOOTS|Thunder God's Boots|Player walk speed now 6",
            "THUNDER GOD ROAR|Thunder God's Roar|Monster 3 took 35");

        // Mark Gate's second saying brings the player back from the exit; a 2 m step-in reach puts the teammate in Team Gate's gate.
        [Fact] public void Finral() => WandSession.Cast("Finral", "Finral Wand", new[] { "[FinralTeamGate]", "StepInRadius = 2" },
            "SPATIAL CUT|Spatial Cut|Monster 1 took 80", "DROP GATE|Drop Gate|Monster 1 is locked in place|Drop Gate: Monster 1 sent",
            "MARK GATE|Mark Gate|Mark Gate: spot marked.", "EXIT GATE|Exit Gate|Player teleported to (0.00, 0.00, 32.00)",
            "MARK GATE|Mark Gate|Player teleported to (0.00, 0.00, -", "TEAM GATE|Team Gate|Teammate teleported");

        /// <summary>
        /// Mirror Shield is followed by an attack from Monster 1: the player takes nothing and
        /// Monster 1 takes 50 back.
        /// </summary>
        [Fact] public void Gauche() => WandSession.Cast("Gauche", "Gauche Wand",
            "REFLECT RAY|Reflect Ray|Monster 1 took 45",
            "MIRROR SHIELD;/attack Monster 1|Mirror Shield|Player took no damage from Monster 1|Monster 1 took 50", "MIRROR CLONE|Mirror Clone|Monster 1 chases Decoy",
            "MIRROR SCOUT|Mirror Scout|Ink Mice: Monster 1 revealed", "ENDLESS REFLECTION|Endless Reflection|Monster 1 took 25");

        /// <summary>
        /// Monster 2 attacks before Chrono Anastasis, so its heal of 20 has lost health to restore.
        /// Chrono Stasis's check names no monster.
        /// </summary>
        [Fact] public void Julius() => WandSession.Cast("Julius", "Julius Wand",
            "TIME BOMB|Time Bomb|Monster 1 took 90", "CHRONO STASIS|Chrono Stasis|is locked in place",
            "TIME ACCELERATION|Time Acceleration|Player walk speed now 4.5", "/attack Monster 2;CHRONO ANNA STASIS|Chrono Anastasis|Player healed 20",
            "TIME STOP|Time Stop|Monster 3 is locked in place");

        /// <summary>
        /// Radius = 12 lets Sanctuary reach the teammate. A turn of 16.6 aims Thorn Whip at the
        /// teammate for 15, which Healing Cloak heals by 6. After six seconds a second whip gives
        /// Sanctuary something to heal, 5.
        /// </summary>
        [Fact] public void Mimosa() => WandSession.Cast("Mimosa", "Mimosa Wand", new[] { "[MimosaSanctuary]", "Radius = 12" },
            "THORN WHIP|Thorn Whip|Monster 1 took 45", "PLANT TRAP|Plant Trap|Monster 2 is locked in place",
            "/turn 16.6;THORN WHIP|Thorn Whip|Teammate took 15", "HEALING CLOAK|Healing Cloak|Teammate healed 6",
            "/wait 6;THORN WHIP;SANCTUARY|Sanctuary|Teammate healed 5", "FLOWER GUIDE|Flower Guide|Flower Guide: leading to Golden Goblet");
    }
}
