/*
 * Drives the host with ConfigDir settings and typed commands, then checks buying, shelf stocking,
 * the inventory potion, loot placement, the beginner tree and the grimoire from the log alone.
 * HostProcess.Run takes a config directory and then the commands in order. Running on the same
 * directory twice lets a test see what one run keeps for the next.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Xunit;

namespace JujutsuWand.Tests
{
    /// <summary>The shop, the pocket potion, map loot, the beginner tree and the grimoire, as a player meets them.</summary>
    public class ShopTests
    {
        [Fact]
        public void RotationPutsTheWandsInTheShopAndABoughtOneLandsInTheInventory()
        {
            string output = HostProcess.Run(HostProcess.ConfigDir(), "/buy 2");
            Assert.Contains("Shop wand pool: added", output);
            // The bought wand's name is taken from the purchase line and must then be the one
            // added to inventory slot 1 of the default 5.
            Match bought = Regex.Match(output, @"\[shop\] Player bought (.+) for \d+ gold \(\d+ left\)");
            Assert.True(bought.Success, output);
            Assert.Contains("[inventory] Player: added: " + bought.Groups[1].Value + " (slot 1 of 5)", output);
        }

        [Fact]
        public void AlwaysListsTheWandsOnTheWandShelfThenTheUtilitiesShelf()
        {
            string output = HostProcess.Run(HostProcess.ConfigDir("[General]", "ShopStock = Always"));
            // With ShopStock = Always, the wands overflow a full wand shelf onto utilities slots 0
            // and 1, and slot 0 must not host the Potion.
            Assert.Contains(" listed in shop slot 0 (utilities shelf, wand shelf was full)", output);
            Assert.Contains(" listed in shop slot 1 (utilities shelf, wand shelf was full)", output);
            Assert.DoesNotMatch(@"\[round\] hosting: 0=Potion", output);
        }

        [Fact]
        public void APocketPotionAddsASlotThatComesBackOnReload()
        {
            string dir = HostProcess.ConfigDir();
            // Buying and using the potion, listed at 80 gold in slot 5, raises the slots from 5 to
            // 6.
            string output = HostProcess.Run(dir, "/buy Potion of Deep Pockets", "/use");
            Assert.Contains("[shop] listing 5: Potion of Deep Pockets for 80 gold", output);
            Assert.Contains("Potion of Deep Pockets: Player now has 6 inventory slots.", output);
            // A second run on the same directory, with no commands, must restore the 6 slots and
            // draw 6 boxes.
            string reload = HostProcess.Run(dir);
            Assert.Contains("[inventory] Player's inventory restored: 6 slots", reload);
            Assert.Contains("[hud] inventory bar: 6 boxes", reload);
        }

        [Fact]
        public void APotionAtTheCapStaysFullAndOneWithoutGoldIsNotSold()
        {
            // MaxSlots = 5 equals the starting count, so using the potion fizzles and the count
            // stays at 5.
            string capped = HostProcess.Run(HostProcess.ConfigDir("[PocketPotion]", "MaxSlots = 5"),
                "/buy Potion of Deep Pockets", "/use");
            Assert.Contains("[effect] Potion of Deep Pockets fizzles for Player", capped);
            Assert.DoesNotContain("now has 6 inventory slots", capped);
            // Price = 600 is over the team's 500 gold, so the buy is refused.
            string poor = HostProcess.Run(HostProcess.ConfigDir("[PocketPotion]", "Price = 600"), "/buy Potion of Deep Pockets");
            Assert.Contains("[shop] Player can't afford Potion of Deep Pockets (600 gold, the team has 500)", poor);
        }

        [Fact]
        public void MapLootSwapsTheDungeonWandAndLeavesTheHubSpotAlone()
        {
            // With no lines said, only the start-up loot and inventory lines are checked.
            string output = WandSession.Use("Saitama", "Saitama Wand", new string[0]);
            Assert.Contains("[loot] Saitama Wand turns up at LootSpot", output);
            Assert.Contains("[loot] Wand of Elements turns up at HubLootSpot", output);
            Assert.Contains("[inventory] Player: added: Saitama Wand (slot 1 of 5)", output);
        }

        [Fact]
        public void TheTreeGrowsAListedWandPickedByTheRound()
        {
            // The six branches, taken in order in one round, each give the wand listed for them.
            string output = HostProcess.Run(HostProcess.ConfigDir(), "/interact TreeBranch 1", "/interact TreeBranch 2",
                "/interact TreeBranch 3", "/interact TreeBranch 4", "/interact TreeBranch 5", "/interact TreeBranch 6");
            string[] listed = { "Wand of Basics", "Potter Wand", "Crackwand", "Pookachee", "Transmutation Deluxe", "Shadow Magician Wand" };
            for (int i = 0; i < 6; i++) Assert.Contains("[interact] Player took " + listed[i] + " from TreeBranch " + (i + 1), output);
            // Branch 6 is picked over three rounds, with WindWandBranches = 5 and a four-wand
            // list. At least two different wands, and never Wand of Basics, show that the round's
            // pick draws from that list.
            output = HostProcess.Run(
                HostProcess.ConfigDir("[BeginnerTree]", "WindWandBranches = 5", "Wands = Crackwand, Pookachee, Naruto, Sasuke"),
                "/interact TreeBranch 6", "/endround", "/startround", "/interact TreeBranch 6", "/endround", "/startround", "/interact TreeBranch 6");
            var grown = new HashSet<string>();
            foreach (Match m in Regex.Matches(output, @"\[interact\] Player took (.+) from TreeBranch 6")) grown.Add(m.Groups[1].Value);
            Assert.True(grown.Count >= 2, output);
            Assert.DoesNotContain("Wand of Basics", string.Join(",", grown));
        }

        [Fact]
        public void TheGrimoireOpensAtTheHeldWandsPageWithItsSecretSpellsHidden()
        {
            string output = WandSession.Use("Jujutsu", "Jujutsu Wand", new[] { "/interact Grimoire", "/key 2", "/interact Grimoire" });
            Match page = Regex.Match(output, @"\[book\] Player opens Grimoire at page \d+ of \d+: Jujutsu Wand \|.*");
            Assert.True(page.Success, output);
            // The Jujutsu Wand's page must show BOOGIE WOOGIE and its clap hint, but not DOMAIN
            // EXPANSION.
            Assert.Contains("BOOGIE WOOGIE", page.Value);
            Assert.Contains("Clap to swap places", page.Value);
            Assert.DoesNotContain("DOMAIN EXPANSION", page.Value);
            // After /key 2, the second open is expected at page 1, marked locked.
            Assert.Matches(@"\[book\] Player opens Grimoire at page 1 of \d+ \(locked\)", output);
        }
    }
}
