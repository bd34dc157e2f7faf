using System.Linq;
using Xunit;

namespace JujutsuWand.Tests
{
    /// <summary>Issue 15: each wand taken from the dungeon loot, every spell said by its default phrase.</summary>
    public class Wands_15
    {
        /// <summary>Says each phrase with 3 s between them and checks every expected line was printed.</summary>
        private static void Cast(string wand, string[] phrases, params string[] expected)
        {
            string o = WandSession.Use(wand, wand + " Wand", phrases.SelectMany(p => new[] { p, "/wait 3" }).ToArray());
            foreach (string e in expected) Assert.Contains(e, o);
        }
        [Fact] public void Alakazam() => Cast("Alakazam", new[] { "PSYCHIC", "FUTURE SIGHT", "TELEPORT", "REFLECT", "ALLY SWITCH" },
            "Psychic [ALAKAZAM_PSYCHIC] cast by Player", "[status] Monster 1 is locked in place", "Monster 2 took 30 from Player",
            "Future Sight [ALAKAZAM_FUTURE_SIGHT] cast", "Monster 1 was killed by Player",
            "Teleport [ALAKAZAM_TELEPORT] cast", "[move] Player teleported to",
            "Reflect [ALAKAZAM_REFLECT] cast", "Reflect: a 4 m glass wall",
            "Ally Switch: no teammate in that direction, charge returned.");

        [Fact] public void Snorlax() => Cast("Snorlax", new[] { "HEAVY SLAM", "YAWN ATTACK", "BELLY DRUM", "REST NOW", "BLOCK THE WAY" },
            "Heavy Slam [SNORLAX_HEAVY_SLAM] cast", "Monster 3 took 49 from Player",
            "Yawn: no monster under the crosshair, charge returned.",
            "[damage] Player lost 50 (health 100 -> 50)",
            "Rest [SNORLAX_REST] cast", "[heal] Player",
            "Block [SNORLAX_BLOCK] cast", "[vfx] magic poof");

        [Fact] public void Mewtwo() => Cast("Mewtwo", new[] { "PSY STRIKE", "CONFUSION", "PSYCHIC BARRIER", "RECOVER HEALTH", "PSYCHO BOOST" },
            "Psystrike: 2 hit(s).", "Monster 1 took 65 from Player",
            "Confusion [MEWTWO_CONFUSION] cast", "Monster 3 took 8 from Player",
            "Barrier [MEWTWO_BARRIER] cast", "[status] Teammate is invulnerable",
            "Recover: already at full health, charge returned.",
            "Psycho Boost [MEWTWO_PSYCHO_BOOST] cast", "Crate 1 broke (by Player)");

        [Fact] public void Gardevoir() => Cast("Gardevoir", new[] { "MOON BLAST", "DISARMING VOICE", "HEAL PULSE", "MAKE A WISH", "MISTY TERRAIN" },
            "Moonblast: 2 hit(s).", "Monster 2 took 90 from Player",
            "Disarming Voice [GARDEVOIR_DISARMING_VOICE] cast", "Disarming Voice: 1 hit(s).",
            "Heal Pulse: no hurt teammate under the crosshair, charge returned.",
            "Wish: comes true in 5s.", "Wish came true",
            "Misty Terrain [GARDEVOIR_MISTY_TERRAIN] cast");

        [Fact] public void Jolteon() => Cast("Jolteon", new[] { "PIN MISSILE", "THUNDER WAVE", "AGILITY", "VOLT SWITCH", "DISCHARGE" },
            "Pin Missile [JOLTEON_PIN_MISSILE] cast", "Monster 1 took 16 from Player",
            "Thunder Wave: Monster 2 paralysed", "[status] Monster 2 is locked in place",
            "Agility [JOLTEON_AGILITY] cast", "[status] Player walk speed now 6",
            "Volt Switch: swapped places with Teammate.", "[move] Teammate teleported to",
            "Discharge [JOLTEON_DISCHARGE] cast", "Crate 2 broke (by Player)");

        [Fact] public void Blastoise() => Cast("Blastoise", new[] { "HYDRO CANNON", "SKULL BASH", "RAPID SPIN", "WITHDRAW", "RAIN DANCE" },
            "Hydro Cannon [BLASTOISE_HYDRO_CANNON] cast", "Monster 1 took",
            "Skull Bash [BLASTOISE_SKULL_BASH] cast", "[status] Player is invulnerable",
            "Rapid Spin [BLASTOISE_RAPID_SPIN] cast", "Monster 3 took 30 from Player",
            "Withdraw [BLASTOISE_WITHDRAW] cast", "Withdraw for 6s.",
            "Rain Dance [BLASTOISE_RAIN_DANCE] cast", "monsters at 0.6 speed");

        [Fact] public void Venusaur() => Cast("Venusaur", new[] { "SLEEP POWDER", "LEECH SEED", "VINE WHIP", "SOLAR BEAM", "FRENZY PLANT" },
            "Sleep Powder [VENUSAUR_SLEEP_POWDER] cast", "[status] Monster 1 is locked in place",
            "Leech Seed [VENUSAUR_LEECH_SEED] cast", "Vine Whip [VENUSAUR_VINE_WHIP] cast",
            "Solar Beam [VENUSAUR_SOLAR_BEAM] cast", "Monster 2 was killed by Player",
            "Frenzy Plant [VENUSAUR_FRENZY_PLANT] cast", "Monster 3 took 80 from Player");

        [Fact] public void Dragonite() => Cast("Dragonite", new[] { "DRAGON TAIL", "HURRICANE", "DRACO METEOR", "ROOST", "DRAGON RUSH" },
            "Dragon Tail: Monster 1 flung", "Monster 1 took 35 from Player",
            "Hurricane [DRAGONITE_HURRICANE] cast", "Monster 2 took 0 from Player",
            "Draco Meteor [DRAGONITE_DRACO_METEOR] cast", "Monster 1 took 60 from Player",
            "Roost [DRAGONITE_ROOST] cast", "Dragon Rush: 1 hit(s).");

        [Fact] public void Garchomp() => Cast("Garchomp", new[] { "FISSURE", "EARTHQUAKE", "ROCK SLIDE", "DIG DOWN", "SANDSTORM" },
            "Fissure under Monster 1.", "Monster 1 took 999 from Player",
            "Earthquake [GARCHOMP_EARTHQUAKE] cast", "Monster 2 took 70 from Player",
            "Rock Slide [GARCHOMP_ROCK_SLIDE] cast", "Monster 2 was killed by Player",
            "Dig [GARCHOMP_DIG] cast", "[status] Player is hidden from monsters",
            "Sandstorm [GARCHOMP_SANDSTORM] cast", "Sandstorm for 15s.");

        [Fact] public void Ditto() => Cast("Ditto", new[] { "TRANSFORM", "SUBSTITUTE", "MIMIC", "METRONOME", "SKETCH" },
            "Transform [DITTO_TRANSFORM] cast", "[status] Player is hidden from monsters",
            "Substitute [DITTO_SUBSTITUTE] cast", "[net] spawned PawnDecoy", "[move] Monster 1 chases Decoy",
            "Mimic [DITTO_MIMIC] cast", "Metronome [DITTO_METRONOME] cast", "Sketch [DITTO_SKETCH] cast");

        [Fact] public void Eevee() => Cast("Eevee", new[] { "SWIFT", "QUICK ATTACK", "HELPING HAND", "BATON PASS", "EXTREME EVO BOOST" },
            "Swift: 5 star(s) at 3 monster(s).", "Monster 3 took 15 from Player",
            "Quick Attack [EEVEE_QUICK_ATTACK] cast", "Monster 1 took 40 from Player",
            "Helping Hand: no teammate under the crosshair, charge returned.",
            "Baton Pass: no teammate under the crosshair, charge returned.",
            "Extreme Evoboost [EEVEE_EXTREME_EVOBOOST] cast", "[status] Player has infinite stamina");

        [Fact] public void Machamp() => Cast("Machamp", new[] { "DYNAMIC PUNCH", "SEISMIC TOSS", "BULK UP", "USE STRENGTH", "NO GUARD" },
            "Dynamic Punch hit Monster 1 (confused).", "Monster 1 took 70 from Player",
            "Seismic Toss [MACHAMP_SEISMIC_TOSS] cast", "Monster 2 took 90 from Player",
            "Bulk Up [MACHAMP_BULK_UP] cast", "Strength [MACHAMP_STRENGTH] cast", "[status] Player walk speed now 3.9",
            "No Guard [MACHAMP_NO_GUARD] cast");

        [Fact] public void Absol() => Cast("Absol", new[] { "NIGHT SLASH", "SUCKER PUNCH", "MEAN LOOK", "DISASTER SENSE", "PERISH SONG", "/wait 8" },
            "Night Slash hit 2 thing(s).", "Monster 1 took 50 from Player",
            "Sucker Punch: 45 to Monster 2.", "Monster 2 took 45 from Player",
            "Mean Look [ABSOL_MEAN_LOOK] cast", "[status] Monster 2 is locked in place",
            "Disaster Sense [ABSOL_DISASTER_SENSE] cast",
            "Perish Song: 3 monster(s) will collapse in 10s.", "Monster 3 was killed by Player");

        [Fact] public void Lugia() => Cast("Lugia", new[] { "AERO BLAST", "WHIRLWIND", "TAILWIND", "SAFEGUARD", "SKY ATTACK" },
            "Aeroblast toward Monster 1.", "Monster 1 took 75 from Player",
            "Whirlwind [LUGIA_WHIRLWIND] cast", "Monster 3 took 15 from Player",
            "Tailwind [LUGIA_TAILWIND] cast", "[status] Player walk speed now 4.5",
            "Safeguard [LUGIA_SAFEGUARD] cast",
            "Sky Attack [LUGIA_SKY_ATTACK] cast", "[move] Player teleported to");
    }
}
