/*
 * Runs each wand through a scripted session, one xUnit fact per wand, and each fact hands
 * WandSession.Cast the wand's name, its item name and a list of steps. Every step string holds,
 * before its first "|", the phrases to say and any slash commands, joined by ";", then the spell
 * name expected, then text fragments the step expects to see. Steps run in order within a fact and
 * share one scene, so a later step may rely on where earlier ones left the player, the teammate,
 * the monsters and their health.
 */
using Xunit;

namespace JujutsuWand.Tests
{
    /// <summary>Each wand taken from the dungeon loot, every spell said by its default phrase.</summary>
    public class AlakazamToLugiaWandTests
    {
        /// <summary>
        /// Ally Switch is checked against an exact player position, (2.00, 0.00, 0.00), while only
        /// the start of the teammate's line is given, so the teammate's new spot is not pinned
        /// down.
        /// </summary>
        [Fact] public void Alakazam() => WandSession.Cast("Alakazam", "Alakazam Wand",
            "PSYCHIC|Psychic|[status] Monster 1 is locked in place|[damage] Monster 1 took 60 from Player",
            "FUTURE SIGHT|Future Sight|[kill] Monster 1 was killed by Player",
            // the teammate stands 14 degrees to the right of where the player now looks
            "/turn 14;ALLY SWITCH|Ally Switch|[move] Player teleported to (2.00, 0.00, 0.00)|[move] Teammate teleported to",
            "TELEPORT|Teleport|[move] Player teleported to",
            "REFLECT|Reflect|[nav] MOD_AlakazamWall blocks the floor");

        /// <summary>
        /// Belly Drum is expected to take health from 100 to 50, and Rest then expects exactly
        /// those 50 back, so the two must stay in this order for the numbers to match.
        /// </summary>
        [Fact] public void Snorlax() => WandSession.Cast("Snorlax", "Snorlax Wand",
            "HEAVY SLAM|Heavy Slam|[move] Player rises into the air|[damage] Monster 2 took 70 from Player",
            // the slam left Monster 2 at the player's left
            "/turn -90;YAWN ATTACK|Yawn|[status] Monster 2 is locked in place",
            "BLOCK THE WAY|Block|[push] Monster 2 pushed by",
            "BELLY DRUM|Belly Drum|[damage] Player lost 50 (health 100 -> 50)",
            "REST NOW|Rest|[heal] Player healed 50");

        /// <summary>
        /// The "/attack Monster 1" before Recover gives the spell something to heal: health drops
        /// from 100 to 80, and the expected 20 brings it back to 100. Psycho Boost's step expects a
        /// monster kill and a crate break from one cast.
        /// </summary>
        [Fact] public void Mewtwo() => WandSession.Cast("Mewtwo", "Mewtwo Wand",
            "PSY STRIKE|Psystrike|[damage] Monster 1 took 65 from Player",
            "CONFUSION|Confusion|[status] Monster 3 is locked in place|[damage] Monster 3 took 8 from Player",
            "PSYCHIC BARRIER|Barrier|[status] Player is invulnerable|[status] Teammate is invulnerable",
            "/attack Monster 1;RECOVER HEALTH|Recover|[heal] Player healed 20 (health 80 -> 100)",
            "PSYCHO BOOST|Psycho Boost|[kill] Monster 1 was killed by Player|[kill] Crate 1 broke");

        /// <summary>
        /// Make a Wish's attack comes before the phrase and leaves health at 80 for the 20 healed.
        /// Misty Terrain's attack comes after the phrase, so the hit lands with the terrain up and
        /// the step expects it to do 10.
        /// </summary>
        [Fact] public void Gardevoir() => WandSession.Cast("Gardevoir", "Gardevoir Wand",
            "DISARMING VOICE|Disarming Voice|[damage] Monster 1 took 40 from Player|[damage] Teammate took 10 from Player",
            "MOON BLAST|Moonblast|[kill] Monster 2 was killed by Player",
            "/turn 26;HEAL PULSE|Heal Pulse|[heal] Teammate healed 10",
            "/attack Monster 1;MAKE A WISH|Wish|[heal] Player healed 20 (health 80 -> 100)",
            "MISTY TERRAIN;/attack Monster 1|Misty Terrain|[damage] Player took 10 from Monster 1");

        [Fact] public void Jolteon() => WandSession.Cast("Jolteon", "Jolteon Wand",
            "PIN MISSILE|Pin Missile|[damage] Monster 1 took 16 from Player",
            "THUNDER WAVE|Thunder Wave|[status] Monster 2 is locked in place|[damage] Monster 2 took 3 from Player",
            "AGILITY|Agility|[status] Player walk speed now 6",
            "VOLT SWITCH|Volt Switch|[move] Player teleported to|[move] Teammate teleported to",
            "DISCHARGE|Discharge|[kill] Monster 1 was killed by Player|[kill] Crate 2 broke");

        /// <summary>
        /// Rain Dance's expected line ties the monster's new speed to its old one: 2 becomes 1.2, a
        /// factor of 0.6. Skull Bash expects a kill of the same Monster 1 that Hydro Cannon hit for
        /// 32 two steps earlier.
        /// </summary>
        [Fact] public void Blastoise() => WandSession.Cast("Blastoise", "Blastoise Wand",
            "HYDRO CANNON|Hydro Cannon|[damage] Monster 1 took 32 from Player",
            "RAIN DANCE|Rain Dance|[move] Monster 1 now moves at 1.2 (was 2)",
            "SKULL BASH|Skull Bash|[status] Player is invulnerable|[kill] Monster 1 was killed by Player",
            "RAPID SPIN|Rapid Spin|[damage] Monster 3 took 30 from Player",
            "WITHDRAW|Withdraw|[status] Player is invulnerable");

        [Fact] public void Venusaur() => WandSession.Cast("Venusaur", "Venusaur Wand",
            "SLEEP POWDER|Sleep Powder|[status] Monster 1 is locked in place",
            "LEECH SEED|Leech Seed|[damage] Monster 1 took 8 from Player",
            "VINE WHIP|Vine Whip|[push] Monster 1 pushed by",
            "FRENZY PLANT|Frenzy Plant|[damage] Monster 3 took 80 from Player|[status] Monster 3 is locked in place",
            "SOLAR BEAM|Solar Beam|[kill] Monster 2 was killed by Player");

        /// <summary>
        /// In the Roost step, the attack leaves health at 99, so the expected heal is only the 1
        /// that brings it back to 100. Roost's step also expects the player to be held for 2s.
        /// </summary>
        [Fact] public void Dragonite() => WandSession.Cast("Dragonite", "Dragonite Wand",
            "DRAGON TAIL|Dragon Tail|[damage] Monster 1 took 35 from Player",
            "HURRICANE|Hurricane|[push] Monster 2 pushed by",
            "DRACO METEOR|Draco Meteor|[damage] Monster 1 took 60 from Player",
            "/attack Monster 2;ROOST|Roost|[status] Player is Locked for 2s|[heal] Player healed 1 (health 99 -> 100)",
            "DRAGON RUSH|Dragon Rush|[damage] Monster 2 took 60 from Player");

        [Fact] public void Garchomp() => WandSession.Cast("Garchomp", "Garchomp Wand",
            "FISSURE|Fissure|[kill] Monster 1 was killed by Player",
            "EARTHQUAKE|Earthquake|[damage] Monster 2 took 70 from Player",
            "ROCK SLIDE|Rock Slide|[kill] Monster 2 was killed by Player",
            "DIG DOWN|Dig|[status] Player is invulnerable|[status] Player is hidden from monsters",
            "SANDSTORM|Sandstorm|[status] Player is hidden from monsters");

        /// <summary>
        /// The step with no "|" part only sets the scene and expects no text. Sketch then appears
        /// twice: the first time it expects the copy message, and the second time it expects the
        /// copied Vento to be cast, so the copy must last from one step to the next.
        /// </summary>
        [Fact] public void Ditto() => WandSession.Cast("Ditto", "Ditto Wand",
            "TRANSFORM|Transform|[status] Player is hidden from monsters",
            "SUBSTITUTE|Substitute|[net] spawned PawnDecoy|chases Decoy",
            // a spell of another wand cast nearby, for Mimic and Sketch to copy
            "/interact TreeBranch 1;/key 2;VENTO;/key 1",
            "MIMIC|Mimic|[cast] Vento [SPELL_BAS_VENTO] cast by Player",
            "SKETCH|Sketch|Sketch copied Vento",
            "SKETCH|Sketch|[cast] Vento [SPELL_BAS_VENTO] cast by Player",
            "METRONOME|Metronome|Metronome picked");

        /// <summary>
        /// Baton Pass expects the same exact player position as Ally Switch in the Alakazam fact,
        /// with the teammate still in the place the "/turn 5" step aimed at.
        /// </summary>
        [Fact] public void Eevee() => WandSession.Cast("Eevee", "Eevee Wand",
            "EXTREME EVO BOOST|Extreme Evoboost|[status] Player walk speed now 6|[status] Player has infinite stamina",
            "SWIFT|Swift|[damage] Monster 3 took 15 from Player|Borrowed spell: Swift",
            "QUICK ATTACK|Quick Attack|[kill] Monster 2 was killed by Player",
            // the teammate stands 5 degrees to the right of where the player now looks; its Vento then casts twice
            "/turn 5;HELPING HAND;/teammate VENTO|Helping Hand|Helping Hand on Teammate.|[damage] Crate 2 took 10 from Teammate (health 20 -> 10)",
            "BATON PASS|Baton Pass|[move] Player teleported to (2.00, 0.00, 0.00)|[move] Teammate teleported to");

        // A short Bulk Up is over before No Guard; Strength shoves the monsters away, so it comes last.
        [Fact] public void Machamp() => WandSession.Cast("Machamp", "Machamp Wand", new[] { "[MachampBulkUp]", "Seconds = 6" },
            "DYNAMIC PUNCH|Dynamic Punch|[damage] Monster 1 took 70 from Player|[status] Monster 1 is locked in place",
            "SEISMIC TOSS|Seismic Toss|[damage] Monster 2 took 90 from Player",
            "BULK UP;/attack Monster 2|Bulk Up|[damage] Player took 10 from Monster 2",
            "NO GUARD;/attack Monster 2|No Guard|[damage] Player took 40 from Monster 2",
            "USE STRENGTH|Strength|[status] Player walk speed now 3.9|[status] Player has infinite stamina");

        /// <summary>
        /// Perish Song's kill is expected only after the "/wait 8" that follows it in the same
        /// step, so the step's check comes after that wait. Disaster Sense's expected text gives
        /// how long it lasts, 15s.
        /// </summary>
        [Fact] public void Absol() => WandSession.Cast("Absol", "Absol Wand",
            "NIGHT SLASH|Night Slash|[damage] Monster 1 took 50 from Player",
            "SUCKER PUNCH|Sucker Punch|[damage] Monster 2 took 45 from Player",
            "MEAN LOOK|Mean Look|[status] Monster 2 is locked in place",
            "DISASTER SENSE|Disaster Sense|Disaster Sense for 15s",
            "PERISH SONG;/wait 8|Perish Song|[kill] Monster 3 was killed by Player");

        /// <summary>
        /// The "\n&gt; /wait 3" inside Safeguard's expected text ties the damage line to the line
        /// right after it, so no push line may stand between them. The same line expects health to
        /// go from 100 to 80.
        /// </summary>
        [Fact] public void Lugia() => WandSession.Cast("Lugia", "Lugia Wand",
            "AERO BLAST|Aeroblast|[damage] Monster 1 took 75 from Player",
            "WHIRLWIND|Whirlwind|[damage] Monster 3 took 15 from Player",
            "TAILWIND|Tailwind|[status] Player walk speed now 4.5|[status] Player has infinite stamina",
            // no push follows the hit: the veil takes the knockback out of it
            "SAFEGUARD;/attack Monster 1|Safeguard|[damage] Player took 20 from Monster 1 (health 100 -> 80)\n> /wait 3",
            "SKY ATTACK|Sky Attack|[move] Player teleported to|[kill] Monster 2 was killed by Player");
    }
}
