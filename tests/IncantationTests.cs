/*
 * Checks phrase matching, charges and config edits against the host's text output, where each
 * input is echoed as '> ' plus the input. HostProcess.After and a Split on the next echo cut that
 * output down to what one input alone produced.
 */
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace JujutsuWand.Tests
{
    /// <summary>Spoken phrases: their alternatives, words of no wand, and phrases changed in the .cfg.</summary>
    public class IncantationTests
    {
        [Fact]
        public void APhraseAndItsAlternativeEachCastAndWordsOfNoWandCastNothing()
        {
            string output = WandSession.Use("Saitama", "Saitama Wand",
                new[] { "PURPLE MONKEY DISHWASHER", "NORMAL PUNCH", "/wait 20", "JUST A PUNCH" });
            // The window runs from the nonsense phrase up to the next input's echo, so any [cast]
            // inside it could only come from the nonsense phrase.
            Assert.DoesNotContain("[cast]", HostProcess.After(output, "PURPLE MONKEY DISHWASHER").Split("> NORMAL PUNCH")[0]);
            // Cutting at '> /wait' keeps JUST A PUNCH's own cast line from passing this check.
            Assert.Contains("[cast] Normal Punch [SAITAMA_NORMAL_PUNCH] cast by Player", HostProcess.After(output, "NORMAL PUNCH").Split("> /wait")[0]);
            Assert.Contains("[cast] Normal Punch [SAITAMA_NORMAL_PUNCH] cast by Player", HostProcess.After(output, "JUST A PUNCH"));
        }

        /// <summary>
        /// The charges go 2/2, then 1/2, then 0/2, and the third cast is refused. After '/wait 12'
        /// the fourth cast is no longer refused, so a charge has come back by then.
        /// </summary>
        [Fact]
        public void ACastSpendsAChargeWithNoneLeftItIsRefusedAndTheChargeComesBackInItsTime()
        {
            // Normal Punch: 2 charges, 20 s each; one with nothing in reach gives its charge back.
            WandSession.Cast("Saitama", "Saitama Wand",
                "NORMAL PUNCH|Normal Punch|(1/2 charges left)|Monster 1 took",
                "NORMAL PUNCH|Normal Punch|(0/2 charges left)|Monster 2 took",
                "NORMAL PUNCH|Normal Punch|refused|(no charges: 0/2)",
                "/wait 12",
                "NORMAL PUNCH|Normal Punch|(0/2 charges left)|nothing in reach, charge returned");
        }

        [Fact]
        public void TheSoundsASpellPlaysShowInTheHostOutput()
        {
            string output = WandSession.Use("Naruto", "Naruto Wand", new[] { "RASEN GAN" });
            Assert.Matches(@"\[sound\] event:/Spells/\S+ at \(", HostProcess.After(output, "RASEN GAN"));
        }

        [Fact]
        public void APhraseAndADamageChangedInTheConfigFileTakeEffectOnTheNextStart()
        {
            string dir = HostProcess.ConfigDir("[MapLoot]", "Wands = Saitama", "Chance = 1");
            // The first run, with no input, writes the .cfg that the regexes below then edit.
            HostProcess.Run(dir);
            string cfg = Path.Combine(dir, Plugin.Guid + ".cfg");
            string text = File.ReadAllText(cfg);
            text = Regex.Replace(text, @"(?m)^SaitamaNormalPunch = .*$", "SaitamaNormalPunch = HELLO THERE | GENERAL KENOBI");
            // Because [^\[]*? cannot cross a '[', only the EnemyDamage inside the
            // [SaitamaNormalPunch] section becomes 37.
            text = Regex.Replace(text, @"(?m)^(\[SaitamaNormalPunch\][^\[]*?)EnemyDamage = \d+", "${1}EnemyDamage = 37");
            File.WriteAllText(cfg, text);

            string output = HostProcess.Run(dir, "/interact Saitama Wand", "/key 1", "NORMAL PUNCH", "GENERAL KENOBI");
            // After the edit, NORMAL PUNCH is no longer a phrase, so nothing casts before GENERAL
            // KENOBI's echo.
            Assert.DoesNotContain("[cast]", HostProcess.After(output, "NORMAL PUNCH").Split("> GENERAL KENOBI")[0]);
            string cast = HostProcess.After(output, "GENERAL KENOBI");
            Assert.Contains("[cast] Normal Punch [SAITAMA_NORMAL_PUNCH] cast by Player", cast);
            Assert.Contains("[damage] Monster 1 took 37 from Player", cast);
        }
    }
}
