using Xunit;

namespace JujutsuWand.Tests
{
    /// <summary>Each wand here is taken from the dungeon loot and every spell's phrase is said,
    /// with a line after it showing what it did to the level.</summary>
    public class GonToSaitamaWandTests
    {
        [Fact] public void Gon() => WandSession.Cast("Gon", "Gon Wand",
            "JAN KEN PAPER|Paper|[damage] Monster 1 took 60",
            "JAN KEN SCISSORS|Scissors|[damage] Monster 1 took 35",
            "JAN KEN ROCK|Rock|[damage] Monster 2 took 110",
            "ZET SUE|Zetsu|[status] Player is hidden from monsters",
            "ADULT FORM|Adult Form|[status] Player walk speed now 3.9");

        // a long Scissors reaches Monster 3, by the teammate, near the wedge's edge 50 degrees to the left
        [Fact] public void GonScissorsReach() => WandSession.Cast("Gon", "Gon Wand", new[] { "[GonScissors]", "Reach = 12" },
            "/turn -50;JAN KEN SCISSORS|Scissors|[damage] Monster 3 took 35");

        [Fact] public void Kurapika() => WandSession.Cast("Kurapika", "Kurapika Wand",
            "JUDGMENT CHAIN|Judgment Chain|[damage] Monster 1 took 70",
            "CHAIN JAIL|Chain Jail|[status] Monster 2 is locked in place",
            "/attack Monster 1;HOLY CHAIN|Holy Chain|[heal] Player healed 20",
            // the pendulum is only drawn: the plug-in's line tells where it points
            "DOWSING CHAIN|Dowsing Chain|Dowsing Chain points to loot.",
            "EMPEROR TIME|Emperor Time|[damage] Monster 1 took 30");

        [Fact] public void Edward() => WandSession.Cast("Edward", "Edward Wand",
            "STONE SPIKES|Stone Spikes|[damage] Monster 1 took 55",
            "EARTH HANDS|Earth Hands|[status] Monster 2 is locked in place",
            "/attack Monster 1;REPAIR;/attack Monster 1|Repair|[heal] Player healed 20|Player took 14 from Monster 1",
            "ALCHEMY WALL|Alchemy Wall|[nav] MOD_EdwardWall blocks the floor",
            "PHILOSOPHERS STONE;STONE SPIKES|Philosopher's Stone|took 165 from Player");

        [Fact] public void Roy() => WandSession.Cast("Roy", "Roy Wand",
            "SMOTHER|Smother|[damage] Monster 1 took 6",
            "FINGER SNAP|Snap|[damage] Monster 2 took 55",
            "FLAME LANE|Flame Lane|[damage] Monster 2 took 45",
            // the flare is a light drawn over the caster (its marker shows to other players only)
            "SIGNAL FLARE|Flare|SPELL_BAS_TORCH/Cast at",
            "FLAME ALCHEMIST|Flame Alchemy|[damage] Monster 3 took 90");

        [Fact] public void Denji() => WandSession.Cast("Denji", "Denji Wand", new[] { "[DenjiChainGrapple]", "Range = 60" },
            "/attack Monster 1;BLOOD DRINK|Blood Drink|[heal] Player healed 20",
            // the monster it hooks stands too close to pull to: the charge comes back, and the monster is not hurt
            "CHAIN GRAPPLE|Chain Grapple|charges left)\n[Info   :Custom Wands] Chain Grapple: already there, charge returned.",
            "CHAINSAW|Chainsaw|[damage] Monster 1 took 14",
            "REV IT UP|Rev It Up|[status] Monster 2 is locked in place",
            "SAW DEVIL|Saw Devil|[status] Player walk speed now 3.9",
            // the level's wall stands 45 m to the left, past the chain's default reach
            "/turn -90;CHAIN GRAPPLE|Chain Grapple|[move] Player was carried");

        [Fact] public void Power() => WandSession.Cast("Power", "Power Wand",
            "BLOOD HAMMER|Blood Hammer|[damage] Monster 1 took 85",
            "BLOOD SPEAR|Blood Spear|[damage] Monster 3 took 30",
            "BLOOD SHIELD;/attack Monster 2|Blood Shield|Player took no damage from Monster 2",
            "BLOOD BOND|Blood Bond|[status] Monster 2 is locked in place",
            "BLOOD DEVIL|Blood Devil|[damage] Monster 2 took 40");

        [Fact] public void Natsu() => WandSession.Cast("Natsu", "Natsu Wand",
            "/attack Monster 1;EAT FLAMES|Flame Eating|[heal] Player healed 20",
            "WING SLASH|Fire Dragon's Wing Slash|[damage] Monster 1 took 30",
            "IRON FIST|Fire Dragon's Iron Fist|[move] Player was carried|[damage] Teammate took 25",
            "FIRE DRAGONS ROAR|Fire Dragon's Roar|[damage] Monster 2 took 14",
            "DRAGON FORCE|Dragon Force|[status] Player walk speed now 3.9|[damage] Monster 1 took 8");

        [Fact] public void Gray() => WandSession.Cast("Gray", "Gray Wand",
            "ICE MAKE SHIELD;/attack Monster 1|Ice Make: Shield|Player took no damage from Monster 1",
            "ICE MAKE LANCE|Ice Make: Lance|[damage] Monster 1 took 18",
            "ICE MAKE FLOOR|Ice Make: Floor|[damage] Monster 2 took 8",
            // the bridge is a deck to walk on: nothing in the level reports it
            "ICE MAKE BRIDGE|Ice Make: Bridge|Ice Make: Bridge, 14 m",
            "ICE DEVIL SLAYER;ICE MAKE LANCE|Ice Devil Slayer|[damage] Monster 2 took 36");

        [Fact] public void Mob() => WandSession.Cast("Mob", "Mob Wand",
            "PSYCHIC CRUSH|Psychic Crush|[damage] Monster 1 took 90",
            "/turn -90;PSYCHIC PUSH|Psychic Push|[damage] Monster 1 took 20",
            "ONE HUNDRED PERCENT|??? 100%|[damage] Monster 2 took 130",
            "BARRIER|Barrier|[status] Player is invulnerable",
            "LEVITATE;/key space 2|Levitate|[move] Player rises into the air");

        [Fact] public void Eren() => WandSession.Cast("Eren", "Eren Wand", new[] { "[ErenManeuverGear]", "Range = 60", "[ErenTitanShift]", "ShiftRadius = 10" },
            "BLADE SPIN|Blade Spin|[damage] Monster 1 took 35",
            "THUNDER SPEAR|Thunder Spear|[damage] Monster 2 took 95",
            "SMOKE SIGNAL|Smoke Signal|[text] 'label' under 'marker' shows \"Player's signal",
            // by now the monsters left stand past the blast's default 5 m
            "TITAN SHIFT|Titan Shift|[damage] Monster 3 took 40|[vfx] magic poof at",
            // the level's wall stands 45 m to the left, past the gear's default reach
            "/turn -90;MANEUVER GEAR|Maneuver Gear|[move] Player was carried");

        [Fact] public void Jinwoo() => WandSession.Cast("Jinwoo", "Jinwoo Wand",
            "RULERS AUTHORITY|Ruler's Authority|[damage] Monster 1 took 50",
            "DAGGER RUSH|Dagger Rush|[move] Player was carried|[damage] Monster 2 took 32",
            "STEALTH|Stealth|[status] Player is invisible",
            "SHADOW EXCHANGE;/wait 2;SHADOW EXCHANGE|Shadow Exchange|[move] Player teleported to",
            "ARISE|Arise|[damage] Monster 3 took 25");

        [Fact] public void Saitama() => WandSession.Cast("Saitama", "Saitama Wand",
            "NORMAL PUNCH|Normal Punch|[damage] Monster 1 took 100",
            "CONSECUTIVE NORMAL PUNCHES|Consecutive Normal Punches|[damage] Monster 2 took 6",
            "SERIOUS SIDE HOPS|Serious Side Hops|[status] Player is invulnerable",
            "BARGAIN SENSE|Bargain Sense|[text] 'label' under 'marker' shows \"Bargain!",
            "SERIOUS PUNCH|Serious Punch|[damage] Monster 3 took 999");
    }
}
