using Xunit;

namespace JujutsuWand.Tests
{
    /// <summary>
    /// The wands of issue 12, taken from the dungeon loot and held: each spell said by its
    /// phrase casts and does what it should (or is refunded as its code says).
    /// </summary>
    public class Wands_12
    {
        [Fact]
        public void YamatoWand() => WandSession.Cast("YamatoWand", "Yamato Wand",
            "WOOD STYLE PRISON|Wood Style Prison|is locked in place", "WOOD BARRAGE|Wood Barrage|Monster 1 took",
            "WOOD CLONE JUTSU|Wood Clone Jutsu|chases Decoy", "TAILED BEAST SUPPRESSION|Tailed Beast Suppression|locked in wood");

        [Fact]
        public void JiraiyaWand() => WandSession.Cast("JiraiyaWand", "Jiraiya Wand",
            "TOAD OIL FLAME BULLET|Toad Oil Flame Bullet|Monster 1 took", "NEEDLE JIZO|Needle Jizo|Monster 1 took",
            "TOAD SAGE MODE|Toad Sage Mode|[heal] Player healed", "SUMMONING GIANT TOAD|Summoning: Giant Toad|was killed");

        [Fact]
        public void OrochimaruWand() => WandSession.Cast("OrochimaruWand", "Orochimaru Wand",
            "STRIKING SHADOW SNAKES|Striking Shadow Snakes|Monster 1 took", "SWORD OF KUSANAGI|Sword of Kusanagi|stabbed",
            "CURSE MARK OF HEAVEN|Curse Mark of Heaven|cursed Monster", "SUMMONING GIANT SNAKE|Summoning: Giant Snake|was killed");

        [Fact]
        public void GaaraWand() => WandSession.Cast("GaaraWand", "Gaara Wand",
            "SAND COFFIN|Sand Coffin|Monster 1 is locked in place", "SHIELD OF SAND|Shield of Sand|Shield of Sand for",
            "SAND CLOUD|Sand Cloud|Sand Cloud for", "SAND TSUNAMI|Sand Tsunami|Sand Tsunami hit");

        [Fact]
        public void DeidaraWand() => WandSession.Cast("DeidaraWand", "Deidara Wand",
            "SEE ONE|C1|Monster 1 took", "CLAY BIRD|Clay Bird|Clay Bird for", "SEE THREE|C3|C3 dropping",
            "SEE ZERO|C0|Monster 3 was killed");

        [Fact]
        public void MegumiWand()
        {
            // The elephant lands where the player aims: only at the start is a monster straight
            // ahead, and it throws the monsters out of the garden's reach, so it has its own run.
            WandSession.Cast("MegumiWand", "Megumi Wand", "SUMMON ELEPHANT|Summon Elephant|Monster 2 took 90");
            WandSession.Cast("MegumiWand", "Megumi Wand",
                "SUMMON BIRD|Summon Bird|Monster 1 took 30", "DOMAIN EXPANSION CHIMERA SHADOW GARDEN|Domain Expansion: Chimera Shadow Garden|took 12",
                "DIVINE DOGS|Divine Dogs|chases Decoy", "DIVINE GENERAL|Divine General|[heal] Decoy healed");
        }

        [Fact]
        public void YutaWand() => WandSession.Cast("YutaWand", "Yuta Wand",
            "CURSED KATANA|Cursed Katana|Player teleported", "DASH|Dash|x3 speed",
            "REVERSE CURSED TECHNIQUE|Reverse Cursed Technique|reached 2 player(s)", "COME RIKA|Come Rika|Monster 2 took");

        [Fact]
        public void JogoWand() => WandSession.Cast("JogoWand", "Jogo Wand",
            "EMBER INSECTS|Ember Insects|Monster 1 took", "VOLCANO ERUPTION|Volcano Eruption|1 volcano",
            "FIRE TORNADO|Fire Tornado|Monster 1 took", "DOMAIN EXPANSION COFFIN OF THE IRON MOUNTAIN|Coffin of the Iron Mountain|was killed");

        [Fact]
        public void DagonWand() => WandSession.Cast("DagonWand", "Dagon Wand",
            "WATER TORRENT|Water Torrent|Monster 1 took", "DEATH SWARM|Death Swarm|Crate 1 broke",
            "SHARK|Shark|charge returned", "DOMAIN EXPANSION HORIZON OF THE CAPTIVATING SKANDA|Horizon of the Captivating Skandha|Teammate took",
            "RIPTIDE|Riptide|Monster 3 took");

        [Fact]
        public void InoWand() => WandSession.Cast("InoWand", "Ino Wand",
            "MIND CONTROL|Mind Control|is confused", "MIND TRANSMISSION|Mind Transmission|Monster 1 took",
            "MEDICAL NINJUTSU|Medical Ninjutsu|charge returned", "CLEAN DISHES|Clean Dishes|is locked in place",
            "MIND BODY SWITCH|Mind Body Switch|Monster 1 is steered by Player", "ANALYZE|Analyze|through walls");

        [Fact]
        public void KibaWand() => WandSession.Cast("KibaWand", "Kiba Wand",
            "FANG OVER FANG|Fang Over Fang|Monster 1 took", "MAN BEAST CLONE|Man Beast Clone|chases Decoy",
            "DYNAMIC MARKING|Dynamic Marking|shown through walls", "TWO HEADED WOLF|Two-Headed Wolf|was killed");

        [Fact]
        public void HashiramaWand() => WandSession.Cast("HashiramaWand", "Hashirama Wand",
            "WOOD DRAGON|Wood Dragon|Monster 1 is locked in place", "DEEP FOREST|Deep Forest|Monster 2 is locked in place",
            "SAGE ART GATE OF GOD|Sage Art: Gate of God|Monster 2 took", "THOUSAND HANDS|Thousand Hands|Crate 2 broke");

        [Fact]
        public void TobiramaWand() => WandSession.Cast("TobiramaWand", "Tobirama Wand",
            "WATER DRAGON BULLET|Water Dragon Bullet|Monster 1 took", "WATER FORMATION WALL|Water Formation Wall|Water Formation Wall for",
            "THUNDER GOD SLASH|Thunder God Slash|Player teleported", "WATER SHOCKWAVE|Water Shockwave|Crate 2 broke");

        [Fact]
        public void HiruzenWand() => WandSession.Cast("HiruzenWand", "Hiruzen Wand",
            "SUMMONING EMMA;/wait 2;/use|Summoning: Enma|Monster 1 took", "SHURIKEN SHADOW CLONE|Shuriken Shadow Clone|shuriken at",
            "DRAGON FLAME BULLET|Dragon Flame Bullet|Dragon Flame Bullet: burned", "REAPER DEATH SEAL|Reaper Death Seal|Reaper Death Seal");
    }
}
