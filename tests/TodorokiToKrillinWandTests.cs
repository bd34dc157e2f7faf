/*
 * Casts every spell of twelve wands with WandSession.Cast, one test per wand. Here each expected
 * text is a whole log entry with its tag, such as [damage], [kill], [status], [move], [heal] or
 * [nav], so a hit, a kill and a lock can't be mixed up. Steps share a session, so a monster hit
 * early may be killed by a later spell, as several last steps expect.
 */
using Xunit;

namespace JujutsuWand.Tests
{
    /// <summary>Each wand taken from the dungeon loot, every spell said by its default phrase.</summary>
    public class TodorokiToKrillinWandTests
    {
        /// <summary>
        /// Flashfire Fist's 55 and then Prominence Burn's kill both fall on Monster 1, and Ice Wall
        /// is checked by MOD_TodorokiIceWall blocking the floor.
        /// </summary>
        [Fact] public void Todoroki() => WandSession.Cast("Todoroki", "Todoroki Wand",
            "FLASH FIRE FIST|Flashfire Fist|[damage] Monster 1 took 55 from Player",
            "PROMINENCE BURN|Prominence Burn|[kill] Monster 1 was killed by Player",
            "GLACIER|Glacier|[status] Monster 2 is locked in place",
            "HEAT WAVE|Heat Wave|[kill] Monster 2 was killed by Player",
            "ICE WALL|Ice Wall|[nav] MOD_TodorokiIceWall blocks the floor");

        /// <summary>
        /// Gravity Release must both lock Monster 1 and hit it for 45, and Zero Gravity reports the
        /// teammate weightless for 10s.
        /// </summary>
        [Fact] public void Uraraka() => WandSession.Cast("Uraraka", "Uraraka Wand",
            new[] { "[UrarakaZeroGravity]", "Reach = 8", "[UrarakaWeightlessField]", "Seconds = 9" },
            // Floating stops the monsters' push; back down, the aim meets them.
            "FLOAT AWAY;/key space 0.5;/key leftCtrl 1|Float Away|[move] Player rises into the air",
            "METEOR SHOWER|Meteor Shower|[damage] Monster 2 took 25 from Player",
            "GRAVITY RELEASE|Gravity Release|[status] Monster 1 is locked in place|[damage] Monster 1 took 45 from Player",
            // Monster 2 floats out of the line to the teammate.
            "NO GRAVITY ZONE;/turn 16|No Gravity Zone|[status] Monster 3 is locked in place",
            "ZERO GRAVITY|Zero Gravity|Zero Gravity: Teammate is weightless for 10s.");

        /// <summary>
        /// Black Ankh is checked by the player taking 10 from Monster 1's attack, and Shadow Grab
        /// locks Monster 1 before Abyssal Black Hole kills it.
        /// </summary>
        [Fact] public void Tokoyami() => WandSession.Cast("Tokoyami", "Tokoyami Wand",
            "BLACK ANKH;/attack Monster 1|Black Ankh|[damage] Player took 10 from Monster 1",
            "DARK SHADOW|Dark Shadow|[damage] Monster 1 took 55 from Player",
            "SHADOW GRAB|Shadow Grab|[status] Monster 1 is locked in place",
            "ABYSSAL BLACK HOLE|Abyssal Black Hole|[kill] Monster 1 was killed by Player",
            "FALLEN ANGEL;/key space 2|Fallen Angel|[move] Player rises into the air");

        /// <summary>
        /// After Harden, Monster 1's attack costs the player 2. Riot Charge must both hit and carry
        /// the player, and Take The Hit logs 20 to the player from Monster 3.
        /// </summary>
        [Fact] public void Kirishima() => WandSession.Cast("Kirishima", "Kirishima Wand",
            "HARDEN;/attack Monster 1|Harden|[damage] Player took 2 from Monster 1",
            "RED GAUNTLET|Red Gauntlet|[damage] Monster 1 took 25 from Player",
            "RIOT CHARGE|Riot Charge|[damage] Monster 1 took 35 from Player|[move] Player was carried",
            "/turn 9;TAKE THE HIT;/attack Monster 3|Take The Hit|[damage] Player took 20 from Monster 3",
            "UNBREAKABLE|Unbreakable|[status] Player is invulnerable");

        /// <summary>
        /// Range = 50 and Range = 60 set the reach of Capture Swing and Erase for the steps after
        /// the -90 and 180 degree turns.
        /// </summary>
        [Fact] public void Eraserhead() => WandSession.Cast("Eraserhead", "Eraserhead Wand",
            new[] { "[EraserheadCaptureSwing]", "Range = 50", "[EraserheadErase]", "Range = 60" },
            "NOBODY MOVES|Nobody Moves|[status] Monster 2 is locked in place",
            "CLOTH SLAM|Cloth Slam|[damage] Monster 1 took 60 from Player",
            // The glow through walls is drawn on each screen only.
            "GOGGLES ON|Goggles On|Ink Mice: Monster 1 revealed",
            "/turn -90;CAPTURE SWING|Capture Swing|[move] Player was carried",
            // From the wall the monsters stand far off, in the middle of the view.
            "/turn 180;ERASE|Erase|[status] Monster 1 is locked in place");

        /// <summary>
        /// Now I Am Here both teleports the player and makes the teammate invulnerable. Smile
        /// Bright heals the teammate 20, and United States Of Smash breaks Crate 1.
        /// </summary>
        [Fact] public void AllMight() => WandSession.Cast("AllMight", "All Might Wand",
            "TEXAS SMASH|Texas Smash|[damage] Monster 1 took 55 from Player",
            "CAROLINA SMASH|Carolina Smash|[kill] Monster 1 was killed by Player",
            "NOW I AM HERE|Now I Am Here|[move] Player teleported to|[status] Teammate is invulnerable",
            "SMILE BRIGHT|Smile Bright|[heal] Teammate healed 20",
            "UNITED STATES OF SMASH|United States Of Smash|[kill] Crate 1 broke (by Player)");

        /// <summary>
        /// Feather Save must both lock and stun Monster 3, and Fierce Wings needs two seconds of
        /// space to rise.
        /// </summary>
        [Fact] public void Hawks() => WandSession.Cast("Hawks", "Hawks Wand",
            "FEATHER BLADES|Feather Blades|[damage] Monster 1 took 18 from Player",
            "FEATHER SAVE|Feather Save|[status] Monster 3 is locked in place|[status] Monster 3 is stunned",
            "FEATHER STORM|Feather Storm|[kill] Monster 1 was killed by Player",
            // The marks are drawn on each screen only.
            "FEATHER SEARCH|Feather Search|Ink Mice: Monster 3 revealed",
            "FIERCE WINGS;/key space 2|Fierce Wings|[move] Player rises into the air");

        /// <summary>
        /// The spoken 'DECAY TOUCH' casts the spell named Decay, and Decay Door is checked by Door
        /// being unlocked.
        /// </summary>
        [Fact] public void Shigaraki() => WandSession.Cast("Shigaraki", "Shigaraki Wand",
            "DECAY DOOR|Decay Door|[status] Door was unlocked",
            "DECAY TOUCH|Decay|[damage] Monster 1 took 30 from Player",
            "MENACING AURA|Menacing Aura|[status] Monster 2 is locked in place",
            "WARP GATE|Warp Gate|[move] Player teleported to",
            "DECAY WAVE|Decay Wave|[kill] Monster 1 was killed by Player");

        /// <summary>
        /// Dragon Fist hits for 60 and teleports the player, and after a 180 degree turn Kamehameha
        /// kills Monster 1. Kaio-ken costs the player 10 and raises walk speed to 4.5.
        /// </summary>
        [Fact] public void Goku() => WandSession.Cast("Goku", "Goku Wand",
            "DRAGON FIST|Dragon Fist|[damage] Monster 1 took 60 from Player|[move] Player teleported to",
            "/turn 180;KAMEHAMEHA|Kamehameha|[kill] Monster 1 was killed by Player",
            "INSTANT TRANSMISSION|Instant Transmission|[move] Player teleported to",
            "KAI O KEN|Kaio-ken|[damage] Player lost 10|[status] Player walk speed now 4.5",
            "SPIRIT BOMB|Spirit Bomb|[kill] Monster 3 was killed by Player");

        /// <summary>
        /// Saiyan Pride raises Galick Gun from 55 to 82: half again, with the half point dropped
        /// (55 × 1.5 = 82.5).
        /// </summary>
        [Fact] public void Vegeta() => WandSession.Cast("Vegeta", "Vegeta Wand",
            "GARLIC GUN|Galick Gun|[damage] Monster 1 took 55 from Player",
            "BIG BANG ATTACK|Big Bang Attack|[kill] Monster 1 was killed by Player",
            // Galick Gun again, half again as hard.
            "SAIYAN PRIDE;GARLIC GUN|Saiyan Pride|[damage] Monster 2 took 82 from Player",
            "SCOUTER|Scouter|Ink Mice: Monster 3 revealed",
            "/turn 12;FINAL FLASH|Final Flash|[kill] Monster 3 was killed by Player");

        /// <summary>
        /// Monster 1's attack comes first so Regenerate has health to restore, and a turn of 11
        /// aims Stretch Arm at the teammate.
        /// </summary>
        [Fact] public void Piccolo() => WandSession.Cast("Piccolo", "Piccolo Wand",
            "/attack Monster 1;REGENERATE|Regenerate|[heal] Player healed",
            "SPECIAL BEAM CANNON|Special Beam Cannon|[damage] Monster 1 took 90 from Player",
            "/turn 11;STRETCH ARM|Stretch Arm|[move] Teammate teleported to",
            // Monster 3 walks back to the teammate before the grenade.
            "GIANT FORM;/wait 2|Giant Form|[damage] Monster 3 took 25 from Player",
            "HELL ZONE GRENADE|Hellzone Grenade|[damage] Monster 3 took 80 from Player");

        /// <summary>
        /// Senzu Bean restores 20 of the damage from Monster 1's attack. Father-Son Kamehameha then
        /// kills Monster 3, which Masenko hit for 75.
        /// </summary>
        [Fact] public void Gohan() => WandSession.Cast("Gohan", "Gohan Wand",
            "/attack Monster 1;SEN ZOO BEAN|Senzu Bean|[heal] Player healed 20",
            "HIDDEN ROAR|Hidden Roar|[damage] Monster 1 took 15 from Player|[status] Monster 1 is locked in place",
            "/turn 10;MA SEN KO|Masenko|[damage] Monster 3 took 75 from Player",
            "FATHER SON KAMEHAMEHA|Father-Son Kamehameha|[kill] Monster 3 was killed by Player",
            "KI FLIGHT;/key space 2|Ki Flight|[move] Player rises into the air");

        /// <summary>
        /// Death Ball's 70 on Monster 2 is followed by Death Beam's kill of that monster.
        /// </summary>
        [Fact] public void Frieza() => WandSession.Cast("Frieza", "Frieza Wand",
            "TELEKINESIS|Telekinesis|[damage] Monster 1 took 50 from Player",
            "DEATH BALL|Death Ball|[damage] Monster 2 took 70 from Player",
            "DEATH BEAM|Death Beam|[kill] Monster 2 was killed by Player",
            "DEATH SAUCER|Death Saucer|[damage] Monster 3 took 80 from Player",
            "HOVER POD;/key space 2|Hover Pod|[move] Player rises into the air");

        /// <summary>
        /// Afterimage both teleports the player and hides the player from monsters.
        /// </summary>
        [Fact] public void Krillin() => WandSession.Cast("Krillin", "Krillin Wand",
            "DESTRUCT O DISC|Destructo Disc|[damage] Monster 1 took 80 from Player",
            "SOLAR FLARE|Solar Flare|[status] Monster 1 is locked in place",
            "SCATTERING BULLET|Scattering Bullet|[kill] Monster 1 was killed by Player",
            "DISC SWARM|Disc Swarm|[damage] Monster 3 took 80 from Player",
            "AFTER IMAGE|Afterimage|[move] Player teleported to|[status] Player is hidden from monsters");
    }
}
