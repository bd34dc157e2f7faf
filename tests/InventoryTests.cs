/*
 * Sets InventorySlots through ConfigDir, runs the host with scripted purchases, pickups and key
 * presses, and checks the inventory lines and the bar size in its output.
 */
using Xunit;

namespace JujutsuWand.Tests
{
    /// <summary>The inventory size setting, the inventory bar and the extra slot keys.</summary>
    public class InventoryTests
    {
        [Fact]
        public void SixSlotsHoldSixItemsRefuseASeventhAndKeyFivePicksTheFifth()
        {
            // Six items go in: three bought, then the branch and two wands. That puts the Saitama
            // Wand in slot 5 and the Wand of Elements in slot 6, so '/buy 3' is the seventh.
            string output = HostProcess.Run(
                HostProcess.ConfigDir("[General]", "InventorySlots = 6", "[MapLoot]", "Wands = Saitama", "Chance = 1"),
                "/buy 0", "/buy 1", "/buy Potion of Deep Pockets",
                "/interact TreeBranch 1", "/interact Saitama Wand", "/interact Wand of Elements",
                "/buy 3", "/key 5", "/key 7");
            Assert.Contains("[hud] inventory bar: 6 boxes", output);
            Assert.Contains("[inventory] Player: added: Wand of Elements (slot 6 of 6)", output);
            Assert.Matches(@"\[shop\] Player has no room for ", output);
            Assert.Contains("[inventory] Player: selected: Saitama Wand (slot 5 of 6)", output);
            // Key 7 has no slot with six; and the teammate's keys aren't read here.
            Assert.DoesNotContain("(slot 7 of", output);
            Assert.DoesNotContain("Teammate: selected", output);
        }

        [Fact]
        public void FewerThanThreeSlotsKeepsTheGamesThree()
        {
            // A setting of 1 is raised to 3, so '/key 4' has no slot to pick and no selected line
            // appears.
            string output = HostProcess.Run(HostProcess.ConfigDir("[General]", "InventorySlots = 1"), "/key 4");
            Assert.Contains("Inventory slots: 3.", output);
            Assert.Contains("[hud] inventory bar: 3 boxes", output);
            Assert.DoesNotContain("selected:", output);
        }
    }
}
