using System;
using System.Text.RegularExpressions;
using Xunit;

namespace JujutsuWand.Tests
{
    /// <summary>Wands of issue 18: each taken from the dungeon loot and every spell said.
    /// A step "PHRASE|Spell|effect" says the phrase and expects the spell cast by the player and,
    /// when given, the effect line before the next spell; a step without '|' is sent as it is.</summary>
    public class Wands_18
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
        [Fact] public void Zora() => Run("Zora", "ASH BLINDER|Ash Blinder|is locked in place", "BURNING TRAP|Burning Trap|took 70",
            "ASH TRAP|Ash Trap|took", "MONSTER DISGUISE|Disguise", "TRAP FIELD|Trap Field");

        [Fact] public void Secre() => Run("Secre", "SEAL SHOT|Seal Shot|took 55", "SEALING MAGIC|Sealing Magic",
            "SEAL WOUND|Seal Wound|charge returned", "BIRD FORM|Bird Form", "MANA TRANSFER|Mana Transfer");

        [Fact] public void Hermione() => Run("Hermione", "LEVY OH SA|Leviosa|is locked in place", "CON FRINGE OH|Confringo|took 50",
            "REV ELLIE OH|Revelio", "ALOHA MORA|Alohomora", "TIME TURNER|Time-Turner|Player teleported");

        [Fact] public void RonBroken() => Run("RonBroken", "EAT SLUGS|Eat Slugs|[damage]", "CHECKMATE|Checkmate|took 60",
            "DE LUMEN ATE OR|Deluminator", "WHY SPIDERS|Why Spiders", "FLYING CAR|Flying Car");

        [Fact] public void Dumbledore() => Run("Dumbledore", "STUPEFY|Stupefy|pushed by", "STUPEFY|Stupefy", "STUPEFY|Stupefy",
            "STUPEFY|Stupefy|refused", "FIRE STORM|Firestorm", "WATER SHIELD|Water Shield", "FAWKES|Fawkes|Player teleported",
            "ELDER WAND|Elder Wand|took 45", "/wait 3", "STUPEFY|Stupefy");

        [Fact] public void Snape() => Run("Snape", "SECT UM SEMPRA|Sectumsempra|took 55", "LEVI CORPUS|Levicorpus|is locked in place",
            "LEDGE ILL IMMENSE|Legilimens", "SILVER DOE|Silver Doe", "DARK SMOKE|Dark Smoke|took 30");

        [Fact] public void Tanjiro() => Run("Tanjiro", "STRIKING TIDE|Striking Tide|took 30", "WATER WHEEL|Water Wheel|took 60",
            "CONSTANT FLUX|Constant Flux|took 25", "SCENT TRACK|Scent Track", "HINO KAMI KAGURA|Hinokami Kagura|took 120");

        [Fact] public void Zenitsu() => Run("Zenitsu", "THUNDER CLAP AND FLASH|Thunderclap and Flash|took 80", "SIX FOLD|Sixfold|took 40",
            "PANIC SCREAM|Panic Scream", "SHARP HEARING|Sharp Hearing", "FLAMING THUNDER GOD|Flaming Thunder God|took 200");

        [Fact] public void Inosuke() => Run("Inosuke", "CRAZY CUTTING|Crazy Cutting|took 30", "PIERCING FANG|Piercing Fang",
            "BOAR CHARGE|Boar Charge|took 30", "SPATIAL AWARENESS|Spatial Awareness", "JOINT DISLOCATION|Joint Dislocation");

        // Awakened Form first: its burn (6 a tick) and Exploding Blood (55) both carry its 1.5 boost.
        [Fact] public void Nezuko() => Run("Nezuko", "AWAKENED FORM|Awakened Form|took 9", "EXPLODING BLOOD|Exploding Blood|took 82",
            "SHRINK|Shrink|magic poof", "PURIFYING FLAME|Purifying Flame", "DEMON KICK|Demon Kick");

        [Fact] public void Rengoku() => Run("Rengoku", "FLAME GUARD|Flame Guard|took 10", "FLAME TIGER|Flame Tiger",
            "UNKNOWING FIRE|Unknowing Fire|Player teleported", "SET YOUR HEART ABLAZE|Set Your Heart Ablaze", "REN GO KU|Rengoku|took");

        [Fact] public void Shinobu() => Run("Shinobu", "WISTERIA CLOUD|Wisteria Cloud|took 8", "BUTTERFLY CAPRICE|Butterfly Caprice|took 25",
            "COMPOUND EYE|Compound Eye|took 12", "BUTTERFLY STEPS|Butterfly Steps|infinite stamina", "MEDICINE|Medicine");

        [Fact] public void Giyu() => Run("Giyu", "FLOWING DANCE|Flowing Dance|took 16", "WATERFALL BASIN|Waterfall Basin|took 80",
            "WHIRLPOOL|Whirlpool|is locked in place", "WATER STEP|Water Step|infinite stamina", "DEAD CALM|Dead Calm");

        [Fact] public void Tengen() => Run("Tengen", "BOMB BEADS|Bomb Beads|took", "STRING PERFORMANCE|String Performance|took",
            "ROARING BLADES|Roaring Blades", "NINJA SMOKE|Ninja Smoke", "MUSICAL SCORE|Musical Score");
    }
}
