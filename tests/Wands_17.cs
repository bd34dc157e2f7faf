using System;
using System.Text.RegularExpressions;
using Xunit;

namespace JujutsuWand.Tests
{
    /// <summary>Wands of issue 17: each taken from the dungeon loot and every spell said.
    /// A step "PHRASE|Spell|effect" says the phrase and expects the spell cast by the player and,
    /// when given, the effect line before the next spell; a step without '|' is sent as it is.</summary>
    public class Wands_17
    {
        static void Run(string shortName, params string[] steps)
        {
            string display = shortName == "RonBroken" ? "Ron's Broken Wand" : shortName + " Wand";
            string output = WandSession.Use(shortName, display, Array.ConvertAll(steps, s => s.Split('|')[0]));
            string[] blocks = output.Split("\n> ");
            int at = 0;
            for (int s = 0; s < steps.Length; s++)
            {
                string[] p = steps[s].Split('|');
                int i = Array.FindIndex(blocks, at, b => (b + "\n").StartsWith(p[0] + "\n"));
                Assert.True(i >= 0, "no input " + p[0] + " in:\n" + output);
                at = i + 1;
                if (p.Length < 2) continue;
                string region = blocks[i];
                for (int k = s + 1; k < steps.Length && !steps[k].Contains('|') && k - s < blocks.Length - i; k++)
                    region += blocks[i + k - s];
                Assert.Matches(@"\[cast\] " + Regex.Escape(p[1]) + @" \[\w+\] " + (p.Length > 2 && p[2] == "refused" ? "refused" : @"cast by Player \(\d+/"), region);
                if (p.Length > 2) Assert.Contains(p[2], region);
            }
        }
        [Fact] public void Shinji() => Run("Shinji", "SAKA NAH DAY|Sakanade|Monster 1 is locked in place", "SHACK A HO|Shakkaho|took 50",
            "MASK CERO|Cero|took 35", "HOLLOW MASK|Hollow Mask", "SAKA SHIMA YOKO SHIMA|Sakashima Yokoshima|took 15");

        [Fact] public void Mayuri() => Run("Mayuri", "ASHI SOGGY JIZO|Ashisogi Jizo|is locked in place", "BOMB DOLL|Bomb Doll|took 90",
            "LIQUID BODY|Liquid Body", "SUPERHUMAN DRUG|Superhuman Drug", "GOLDEN JIZO|Golden Jizo|took 14");

        [Fact] public void Asta() => Run("Asta", "BLACK METEORITE|Black Meteorite|took 70", "BULL THRUST|Bull Thrust|pushed by",
            "ANTI MAGIC GUARD|Anti-Magic Guard", "KI SENSE|Ki Sense", "BLACK ASTA|Black Asta|Player has infinite stamina");

        [Fact] public void Yuno() => Run("Yuno", "WIND BLADE SHOWER|Wind Blade Shower|took 18", "TORNADO FANG|Tornado Fang|pushed by",
            "GUST|Gust", "SPIRIT DIVE|Spirit Dive", "SPIRIT OF ZEPHYR|Spirit of Zephyr|took 25", "/wait 3");

        [Fact] public void Noelle() => Run("Noelle", "BUBBLE BREATH|Bubble Breath|Monster 1 is locked in place", "SEA DRAGONS ROAR|Sea Dragon's Roar|took 70",
            "SEA DRAGONS CRADLE|Sea Dragon's Cradle", "VALKYRIE ARMOR|Valkyrie Armor", "DRAGONS LAIR|Dragon's Lair|took 18");

        [Fact] public void Yami() => Run("Yami", "AVID YA SLASH|Avidya Slash|took 60", "BLACK HOLE|Black Hole|is locked in place",
            "DARK CLOAK|Dark Cloak", "CAPTAINS ORDERS|Captain's Orders", "DIMENSION SLASH|Dimension Slash|took 180");

        [Fact] public void Mereoleona() => Run("Mereoleona", "LEONINE ROAR|Leonine Roar|is locked in place", "LEO ROO GEE ENS|Leo Rugiens|took 75",
            "MANA ZONE|Mana Zone", "VOLCANO|Volcano|shake", "CALI DOS BROCK KEY UM|Calidos Brachium");

        [Fact] public void Vanessa() => Run("Vanessa", "THREAD BIND|Thread Bind|Monster 1 is locked in place", "STRING CUT|String Cut|took 22",
            "THREAD PULL|Thread Pull|no teammate under the crosshair, charge returned", "THREAD BRIDGE|Thread Bridge", "RED THREAD OF FATE|Red Thread of Fate");

        [Fact] public void Charmy() => Run("Charmy", "DEVOURING MOUTH|Devouring Mouth|took 12", "SHEEP SLEEP|Sheep Sleep|is locked in place",
            "SHEEP COOK|Sheep Cook", "COTTON CLOUD|Cotton Cloud", "DWARF GIANT|Dwarf Giant|magic poof");

        [Fact] public void Luck() => Run("Luck", "THUNDER CHAINS|Thunder Chains|Monster 3 is locked in place", "THUNDER GOD GLOVES|Thunder God's Gloves|took 15",
            "THUNDER CRUMBLING ORB|Thunder Crumbling Orb|took 70", "THUNDER GOD BOOTS|Thunder God's Boots|infinite stamina", "THUNDER GOD ROAR|Thunder God's Roar|took 35", "/wait 3");

        [Fact] public void Finral() => Run("Finral", "SPATIAL CUT|Spatial Cut|took 80", "DROP GATE|Drop Gate|charge returned",
            "MARK GATE|Mark Gate", "TEAM GATE|Team Gate|Teammate teleported", "EXIT GATE|Exit Gate|Player teleported to (0.00, 0.00, 32.00)");

        [Fact] public void Gauche() => Run("Gauche", "REFLECT RAY|Reflect Ray|took 45", "MIRROR SHIELD|Mirror Shield",
            "MIRROR CLONE|Mirror Clone|spawned PawnDecoy", "MIRROR SCOUT|Mirror Scout", "ENDLESS REFLECTION|Endless Reflection|took 25");

        [Fact] public void Julius() => Run("Julius", "TIME BOMB|Time Bomb|took 90", "/wait 3", "CHRONO STASIS|Chrono Stasis|is locked in place",
            "TIME ACCELERATION|Time Acceleration", "CHRONO ANNA STASIS|Chrono Anastasis|charge returned", "TIME STOP|Time Stop|is locked in place");

        [Fact] public void Mimosa() => Run("Mimosa", "THORN WHIP|Thorn Whip|took 45", "PLANT TRAP|Plant Trap|is locked in place",
            "HEALING CLOAK|Healing Cloak", "FLOWER GUIDE|Flower Guide", "SANCTUARY|Sanctuary");
    }
}
