/*
 * Casts each wand's spells through WandSession.Cast, one test per wand, checking parts of log
 * lines. A spell with no target in reach is expected to log 'charge returned'. The same spell is
 * then said again after a turn or an attack that gives it one, so both the refund and the real
 * effect are checked.
 */
using Xunit;

namespace JujutsuWand.Tests
{
    /// <summary>
    /// The wands here, taken from the dungeon loot and held: each spell said by its
    /// phrase casts and does what it should (or is refunded as its code says).
    /// </summary>
    public class YamatoToHiruzenWandTests
    {
        /// <summary>
        /// Wood Barrage's 45 and Wood Clone Jutsu's 25 both land on Monster 1, which the prison
        /// step locked.
        /// </summary>
        [Fact]
        public void YamatoWand() => WandSession.Cast("YamatoWand", "Yamato Wand",
            "WOOD STYLE PRISON|Wood Style Prison|Monster 1 is locked in place", "WOOD BARRAGE|Wood Barrage|Monster 1 took 45",
            "WOOD CLONE JUTSU|Wood Clone Jutsu|Monster 1 took 25", "TAILED BEAST SUPPRESSION|Tailed Beast Suppression|Monster 2 is locked in place");

        /// <summary>
        /// Needle Jizo must both make the player invulnerable and hit Monster 1 for 15, and Toad
        /// Sage Mode is checked by a heal of 100.
        /// </summary>
        [Fact]
        public void JiraiyaWand() => WandSession.Cast("JiraiyaWand", "Jiraiya Wand",
            "TOAD OIL FLAME BULLET|Toad Oil Flame Bullet|Monster 1 took 30", "NEEDLE JIZO|Needle Jizo|Player is invulnerable|Monster 1 took 15",
            "TOAD SAGE MODE|Toad Sage Mode|[heal] Player healed 100", "SUMMONING GIANT TOAD|Summoning: Giant Toad|Monster 2 was killed");

        /// <summary>
        /// Curse Mark of Heaven's 8 lands on Monster 2, already cut for 70 by Sword of Kusanagi,
        /// and the giant snake then kills Monster 1.
        /// </summary>
        [Fact]
        public void OrochimaruWand() => WandSession.Cast("OrochimaruWand", "Orochimaru Wand",
            "STRIKING SHADOW SNAKES|Striking Shadow Snakes|Monster 1 took 10", "SWORD OF KUSANAGI|Sword of Kusanagi|Monster 2 took 70",
            "CURSE MARK OF HEAVEN|Curse Mark of Heaven|Monster 2 took 8", "SUMMONING GIANT SNAKE|Summoning: Giant Snake|Monster 1 was killed");

        /// <summary>
        /// Shield of Sand makes the player invulnerable and logs 5 from the player to Monster 2.
        /// </summary>
        [Fact]
        public void GaaraWand() => WandSession.Cast("GaaraWand", "Gaara Wand",
            "SAND COFFIN|Sand Coffin|Monster 1 is locked in place", "SHIELD OF SAND|Shield of Sand|Player is invulnerable|Monster 2 took 5 from Player",
            "SAND TSUNAMI|Sand Tsunami|Monster 3 took 60", "SAND CLOUD;/key space 1|Sand Cloud|Player rises into the air");

        /// <summary>
        /// The said phrases spell out the names: 'SEE THREE' is C3. C1 breaks Crate 2, and C0
        /// breaks the Golden Goblet.
        /// </summary>
        [Fact]
        public void DeidaraWand() => WandSession.Cast("DeidaraWand", "Deidara Wand",
            "SEE THREE|C3|Monster 1 was killed", "SEE ONE|C1|Crate 2 broke",
            "CLAY BIRD;/key space 1|Clay Bird|Player rises into the air", "SEE ZERO|C0|Golden Goblet broke");

        [Fact]
        public void MegumiWand()
        {
            // The elephant lands where the player aims: only at the start is a monster straight
            // ahead, and it throws the monsters out of the garden's reach, so it has its own run.
            WandSession.Cast("MegumiWand", "Megumi Wand", "SUMMON ELEPHANT|Summon Elephant|Monster 2 took 90");
            // In the second run the garden's check names no monster, only 'took 12', and Divine
            // General is checked by the Decoy hitting the player for 25.
            WandSession.Cast("MegumiWand", "Megumi Wand",
                "SUMMON BIRD|Summon Bird|Monster 1 took 30", "DOMAIN EXPANSION CHIMERA SHADOW GARDEN|Domain Expansion: Chimera Shadow Garden|took 12",
                "DIVINE DOGS|Divine Dogs|Monster 2 took 20", "DIVINE GENERAL|Divine General|Player took 25 from Decoy");
        }

        /// <summary>
        /// Monsters 1 and 3 attack before Reverse Cursed Technique, which must heal both the player
        /// and the teammate by 20.
        /// </summary>
        [Fact]
        public void YutaWand() => WandSession.Cast("YutaWand", "Yuta Wand",
            "CURSED KATANA|Cursed Katana|Player teleported|Monster 1 took 45", "DASH|Dash|Player walk speed now 9",
            "/attack Monster 1;/attack Monster 3;REVERSE CURSED TECHNIQUE|Reverse Cursed Technique|Player healed 20|Teammate healed 20", "COME RIKA|Come Rika|Monster 2 took 20");

        /// <summary>
        /// Fire Tornado's 8 and the domain's 30 both land on Monster 3.
        /// </summary>
        [Fact]
        public void JogoWand() => WandSession.Cast("JogoWand", "Jogo Wand",
            "VOLCANO ERUPTION|Volcano Eruption|Monster 1 took 60", "FIRE TORNADO|Fire Tornado|Monster 3 took 8",
            "EMBER INSECTS|Ember Insects|Monster 1 took 20", "DOMAIN EXPANSION COFFIN OF THE IRON MOUNTAIN|Coffin of the Iron Mountain|Monster 3 took 30");

        /// <summary>
        /// Shark is said twice: first it is refunded, then after a 90 degree turn it kills Monster
        /// 3, which Riptide has revealed.
        /// </summary>
        [Fact]
        public void DagonWand() => WandSession.Cast("DagonWand", "Dagon Wand",
            "WATER TORRENT|Water Torrent|Monster 1 took 12", "DEATH SWARM|Death Swarm|Monster 3 took 23",
            "SHARK|Shark|charge returned", "DOMAIN EXPANSION HORIZON OF THE CAPTIVATING SKANDA|Horizon of the Captivating Skandha|Monster 3 took 10",
            "RIPTIDE|Riptide|Player walk speed now 4.2|Monster 3 revealed", "/turn 90;SHARK|Shark|Monster 3 was killed");

        /// <summary>
        /// Medical Ninjutsu is refunded until Monster 1's attack leaves damage, then heals 2. Mind
        /// Control and Mind Body Switch are also checked by their sound and visual lines.
        /// </summary>
        [Fact]
        public void InoWand() => WandSession.Cast("InoWand", "Ino Wand",
            "MIND TRANSMISSION|Mind Transmission|Monster 1 revealed", "MIND CONTROL|Mind Control|Monster 2 took 25|[sound] event:/Spells/SPELL_WIP_MIND_CONTROL/Impact",
            "MEDICAL NINJUTSU|Medical Ninjutsu|charge returned",
            "/attack Monster 1;MEDICAL NINJUTSU|Medical Ninjutsu|Player healed 2", "CLEAN DISHES|Clean Dishes|Monster 1 is locked in place",
            "MIND BODY SWITCH|Mind Body Switch|Monster 1 is steered by Player|[sound] event:/Spells/MindControl at|[vfx] VFX_MindControl at", "ANALYZE|Analyze|Monster 3 revealed");

        /// <summary>
        /// Dynamic Marking reveals Monster 2 before Man Beast Clone's 25 lands on it.
        /// </summary>
        [Fact]
        public void KibaWand() => WandSession.Cast("KibaWand", "Kiba Wand",
            "FANG OVER FANG|Fang Over Fang|Monster 1 took 17", "DYNAMIC MARKING|Dynamic Marking|Monster 2 revealed",
            "MAN BEAST CLONE|Man Beast Clone|Monster 2 took 25", "TWO HEADED WOLF|Two-Headed Wolf|Monster 1 took 30");

        /// <summary>
        /// Wood Dragon and Deep Forest are checked by their locks on Monsters 1 and 2.
        /// </summary>
        [Fact]
        public void HashiramaWand() => WandSession.Cast("HashiramaWand", "Hashirama Wand",
            "WOOD DRAGON|Wood Dragon|Monster 1 is locked in place", "DEEP FOREST|Deep Forest|Monster 2 is locked in place",
            "SAGE ART GATE OF GOD|Sage Art: Gate of God|Monster 2 took 35", "THOUSAND HANDS|Thousand Hands|Monster 3 took 50");

        /// <summary>
        /// Water Formation Wall is checked by the player rising, and Thunder God Slash teleports
        /// the player and kills Monster 2.
        /// </summary>
        [Fact]
        public void TobiramaWand() => WandSession.Cast("TobiramaWand", "Tobirama Wand",
            "WATER DRAGON BULLET|Water Dragon Bullet|Monster 1 took 20", "WATER FORMATION WALL|Water Formation Wall|Player rises into the air",
            "THUNDER GOD SLASH|Thunder God Slash|Player teleported|Monster 2 was killed", "WATER SHOCKWAVE|Water Shockwave|Monster 3 took 40");

        /// <summary>
        /// Enma is summoned, two seconds pass and /use is sent before Monster 1 takes 25. Reaper
        /// Death Seal is refunded until a -90 degree turn, then kills Monster 1.
        /// </summary>
        [Fact]
        public void HiruzenWand() => WandSession.Cast("HiruzenWand", "Hiruzen Wand",
            "SUMMONING EMMA;/wait 2;/use|Summoning: Enma|Monster 1 took 25", "SHURIKEN SHADOW CLONE|Shuriken Shadow Clone|Monster 3 took 12",
            "DRAGON FLAME BULLET|Dragon Flame Bullet|Crate 1 broke", "REAPER DEATH SEAL|Reaper Death Seal|charge returned",
            "/turn -90;REAPER DEATH SEAL|Reaper Death Seal|Monster 1 was killed");
    }
}
