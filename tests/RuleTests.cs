/*
 * Runs the example host through WandSession.Use with a wand, the lines to say or host commands,
 * and config lines, then checks the log for rules shared by all spells. Config arguments read like
 * the file itself, a [Section] line and then its Key = value lines, so each setting belongs to the
 * section last named before it.
 */
using Xunit;

namespace JujutsuWand.Tests
{
    /// <summary>The shared spell parts' rules, as a player sees them in the example host.</summary>
    public class RuleTests
    {
        [Fact]
        public void ABlastSparesTeammatesAndValuablesOnlyWhenTheSettingsSaySo()
        {
            string[] pound = { "GROUND POUND" };
            // Radius = 30 puts the crate, the teammate and the goblet all in reach. So with
            // FriendlyFire and SpellsBreakValuables false, only Crate 1 may break, and the off run
            // is checked only from GROUND POUND on.
            string off = HostProcess.After(WandSession.Use("Sakura", "Sakura Wand", pound,
                "[General]", "FriendlyFire = false", "SpellsBreakValuables = false", "[GroundPound]", "Radius = 30"), "GROUND POUND");
            Assert.Contains("[kill] Crate 1 broke (by Player)", off);
            Assert.DoesNotContain("Teammate took", off);
            Assert.DoesNotContain("Golden Goblet", off);

            // Without those two settings, the same pound hurts the teammate for 20 and breaks the
            // goblet.
            string on = WandSession.Use("Sakura", "Sakura Wand", pound, "[GroundPound]", "Radius = 30");
            Assert.Contains("[damage] Teammate took 20 from Player", on);
            Assert.Contains("[kill] Golden Goblet broke (by Player)", on);
        }

        [Fact]
        public void ARoundsEndStopsABurnAndClearsATrickRoom()
        {
            // BurnSeconds = 20 outlasts the round, so any damage line after /endround and a
            // three-second wait would mean the burn survived the round's end.
            string burn = WandSession.Use("Ace", "Ace Wand", new[] { "FIRE PILLAR", "/endround", "/wait 3" },
                "[AceFireFist]", "BurnSeconds = 20");
            Assert.Contains("[damage] Monster 2 took 4 from Player", burn);
            Assert.DoesNotContain("[damage]", HostProcess.After(burn, "/wait 3"));

            // Trick Room slows Monster 1 from 2 to 0.3, and /endround must put the speed back to
            // 2.
            string room = WandSession.Use("Pokeyman2", "Pokeyman2", new[] { "TRICK ROOM", "/endround" });
            Assert.Contains("[move] Monster 1 now moves at 0.3 (was 2)", room);
            Assert.Contains("[move] Monster 1 now moves at 2 (was 0.3)", HostProcess.After(room, "/endround"));
        }

        [Fact]
        public void TheLookSettingsChooseTheGamesPoofCreatureAndShadingOrTheModsOwn()
        {
            // Geto absorbs Monster 1 (it vanishes in a poof), then releases it as a cursed spirit.
            string[] summon = { "CURSE ABSORPTION", "CURSED SPIRIT MANIPULATION" };
            string on = WandSession.Use("Geto", "Geto Wand", summon, "[Look]", "GameShading = true", "GameEffects = true", "GameCreatures = true");
            Assert.Contains("Summoning smoke: the game's 'VFX_MagicPoof'.", on);
            Assert.Contains("[vfx] VFX_MagicPoof at", on);
            Assert.Contains("Game creatures: copied the game's npc ('Monster'", on);
            Assert.DoesNotContain("Solid models use the game's URP Lit shader.", on);

            // With all three off the spells still work, but without the game's poof or a copied
            // npc, and the shader line is expected only in this run.
            string off = WandSession.Use("Geto", "Geto Wand", summon, "[Look]", "GameShading = false", "GameEffects = false", "GameCreatures = false");
            Assert.Contains("Curse Absorption: absorbed", off);
            Assert.DoesNotContain("[vfx] VFX_MagicPoof", off);
            Assert.Contains("Cursed Spirit Manipulation: releasing npc", off);
            Assert.DoesNotContain("Game creatures: copied", off);
            Assert.Contains("Solid models use the game's URP Lit shader.", off);
        }

        [Fact]
        public void ADeathShieldKeepsATeammateAliveThroughALethalHitUntilItEnds()
        {
            // Charges = 3 allows three pounds, and PlayerDamage = 99 takes the teammate from 100
            // to 1, so the pound said under the Slug Heal shield would otherwise kill.
            string output = WandSession.Use("Sakura", "Sakura Wand",
                new[] { "GROUND POUND", "SLUG HEAL", "GROUND POUND", "/wait 4", "GROUND POUND" },
                "[GroundPound]", "Charges = 3", "Radius = 30", "PlayerDamage = 99",
                "[SlugHeal]", "Radius = 30", "HealthPerSecond = 1", "MaxSeconds = 6");
            Assert.Contains("[damage] Teammate took 99 from Player (health 100 -> 1)", output);
            string shielded = HostProcess.After(output, "SLUG HEAL");
            // The window ends at the echoed '> /wait 4'; if that echo were missing, IndexOf would
            // give -1 and Substring would throw.
            shielded = shielded.Substring(0, shielded.IndexOf("> /wait 4"));
            Assert.DoesNotContain("Teammate took", shielded);
            Assert.DoesNotContain("Teammate died", shielded);
            Assert.Contains("[kill] Teammate died", HostProcess.After(output, "/wait 4"));
        }

        [Fact]
        public void AHitFilterSoftensOrBlocksTheHitsOnATeammate()
        {
            // Moonblast does 25 to players; Misty Terrain lets through the percent set.
            string[] lines = { "MISTY TERRAIN", "MOON BLAST" };
            string[] settings = { "[GardevoirMoonblast]", "BlastRadius = 10", "[GardevoirMistyTerrain]", "Radius = 20" };
            string half = WandSession.Use("Gardevoir", "Gardevoir Wand", lines, settings);
            // Moonblast's 25 through the terrain's default filter leaves 12, taking health from
            // 100 to 88.
            Assert.Contains("[damage] Teammate took 12 from Player (health 100 -> 88)", half);

            // Appended last, DamageTakenPercent = 0 falls under [GardevoirMistyTerrain] and lets
            // no hit through, though Moonblast still casts.
            var none = new System.Collections.Generic.List<string>(settings) { "DamageTakenPercent = 0" };
            string blocked = WandSession.Use("Gardevoir", "Gardevoir Wand", lines, none.ToArray());
            Assert.Contains("Moonblast:", blocked);
            Assert.DoesNotContain("Teammate took", blocked);
        }
    }
}
