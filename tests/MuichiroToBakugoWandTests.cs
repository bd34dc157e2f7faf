using Xunit;

namespace JujutsuWand.Tests
{
    /// <summary>Each wand here is taken from the dungeon loot and every spell's phrase is said,
    /// each step checked for its cast and a line showing what it did to the level.</summary>
    public class MuichiroToBakugoWandTests
    {
        [Fact] public void Muichiro() => WandSession.Cast("Muichiro", "Muichiro Wand",
            "LINGERING MIST|Lingering Mist|[status] Monster 1 is locked in place",
            "SHIFTING FLOW|Shifting Flow|[damage] Monster 1 took",
            "SEA OF CLOUDS|Sea of Clouds|[damage] Golden Goblet took",
            "MIST CLOAK|Mist Cloak|[status] Player is hidden from monsters",
            "OBSCURING CLOUDS|Obscuring Clouds|[damage] Monster 3 took");

        [Fact] public void Akaza() => WandSession.Cast("Akaza", "Akaza Wand",
            "LEG STANCE|Leg Stance|[damage] Monster 1 took",
            "AIR TYPE|Air Type|[damage] Monster 2 took",
            "CHAOTIC TYPE|Chaotic Type|[damage] Monster 1 took",
            // The compass only draws needles toward the monsters: nothing in the level changes.
            "COMPASS NEEDLE|Compass Needle",
            "ANNIHILATION TYPE|Annihilation Type|[damage] Monster 3 took");

        // A light Pistol leaves the monsters in reach; the Balloon bounces Monster 1 away, the Gatling
        // finishes Monster 2 and the Rocket then grabs Monster 3.
        [Fact] public void Luffy() => WandSession.Cast("Luffy", "Luffy Wand", new[] { "[LuffyGumGumPistol]", "Force = 3" },
            "GUM GUM PISTOL|Gum-Gum Pistol|[damage] Monster 1 took",
            "GUM GUM BALLOON;/attack Monster 1|Gum-Gum Balloon|[damage] Monster 1 took 25 from Player",
            "GUM GUM GATLING|Gum-Gum Gatling|[kill] Monster 2 was killed",
            "/turn 14;GUM GUM ROCKET|Gum-Gum Rocket|[move] Player rises into the air",
            "GEAR SECOND|Gear Second|[status] Player walk speed now");

        [Fact] public void Zoro() => WandSession.Cast("Zoro", "Zoro Wand",
            "THIRTY SIX POUND PHOENIX|36 Pound Phoenix|[damage] Monster 2 took",
            "TATSU MAKI|Tatsumaki|[damage] Monster 1 took",
            "ONI GIRI|Oni Giri|[kill] Monster 2 was killed",
            "ASURA|Asura|[damage] Monster 3 took",
            "GOT LOST|Lost|[move] Player teleported to");

        [Fact] public void Sanji() => WandSession.Cast("Sanji", "Sanji Wand",
            "DIABLE JAMBE|Diable Jambe|[damage] Monster 1 took",
            "CON CA SAY|Concasse|[damage] Monster 3 took",
            // Up Dog (the tree's Wand of Basics) lands in 1.2 s; a space press 0.5 s into it is a Sky Walk jump, so he lands later.
            "SKY WALK;/interact TreeBranch 1;/key 2;/key space after 2.5;UPDOG;/wait 1;/key 1|Sky Walk|/wait 1\n[move] Player is back on the ground",
            "COOKING TIME|Cooking|[heal] Teammate healed",
            "IF REET JAMBE|Ifrit Jambe|[status] Player walk speed now");

        [Fact] public void Nami() => WandSession.Cast("Nami", "Nami Wand",
            "RAIN TEMPO|Rain Tempo|[move] Monster 1 now moves at",
            "THUNDERBOLT TEMPO|Thunderbolt Tempo|[damage] Monster 1 took",
            "MIRAGE TEMPO|Mirage Tempo|[net] spawned PawnDecoy|[status] Player is hidden from monsters",
            "NAVIGATOR|Navigator|Navigator: pointing the way to the exit",
            "ZEUS BREEZE TEMPO|Zeus Breeze Tempo|[damage] Monster 1 took");

        // The monsters push the player backward onto the pad planted behind him.
        [Fact] public void Usopp() => WandSession.Cast("Usopp", "Usopp Wand",
            "/turn 180;POP GREEN;/wait 3|Pop Green|[move] Player rises into the air",
            "/turn 180;EXPLOSIVE STAR|Explosive Star|[damage] Monster 1 took",
            "GOD SHOT|God Shot|[kill] Monster 1 was killed",
            "TABASCO STAR|Tabasco Star|[status] Monster 2 is locked in place",
            "SMOKE STAR|Smoke Star|[status] Player is hidden from monsters");

        // Without the fist's knockback the stomps keep the monsters close and the teammate stays in reach.
        [Fact] public void Chopper() => WandSession.Cast("Chopper", "Chopper Wand", new[] { "[ChopperHeavyPoint]", "KnockbackForce = 0" },
            "MONSTER POINT|Monster Point|[damage] Monster 1 took",
            "HORN POINT|Horn Point|[damage] Teammate took",
            "/turn 45;DOCTOR|Doctor|[heal] Teammate healed",
            "HEAVY POINT|Heavy Point|[damage] Monster 3 took",
            "WALK POINT|Walk Point|[status] Player has infinite stamina");

        [Fact] public void Robin() => WandSession.Cast("Robin", "Robin Wand",
            "FLEUR CLUTCH|Clutch|[damage] Monster 1 took",
            "CIEN FLEUR|Cien Fleur|[status] Monster 1 is locked in place",
            "OJOS FLEUR|Ojos Fleur|Ink Mice: Monster 3 revealed",
            "GIGANTE MANO|Gigante Mano|[kill] Monster 1 was killed",
            "ALAS FLEUR;/key space 2|Alas|[move] Player rises into the air");

        [Fact] public void Ace() => WandSession.Cast("Ace", "Ace Wand",
            "FIRE PILLAR|Fire Pillar|[damage] Monster 2 took",
            "FIRE FIST|Fire Fist|[damage] Monster 1 took",
            "FIRE FLIES|Fire Flies|[damage] Monster 3 took",
            "/turn 14;GREAT FLAME COMMANDMENT|Great Flame Commandment|[damage] Crate 1 took",
            "FLAME BODY|Flame Body|[status] Player is invulnerable");

        [Fact] public void Law() => WandSession.Cast("Law", "Law Wand",
            "COUNTER SHOCK|Counter Shock|[damage] Monster 1 took",
            "ROOM TAKT|Room Takt|[status] Monster 1 is locked in place",
            "SHAMBLES|Shambles|[move] Player teleported to",
            "ROOM SCAN|Room Scan|[value] Golden Goblet shows its value",
            "/turn 120;GAMMA KNIFE|Gamma Knife|[damage] Monster 3 took");

        [Fact] public void Brook() => WandSession.Cast("Brook", "Brook Wand",
            "SOUL SOLID|Soul Solid|[status] Monster 1 is locked in place",
            "YA HA ZOO GIRI|Yahazu Giri|[damage] Monster 1 took",
            "SOUL WALK|Soul Walk|[value] Golden Goblet shows its value",
            "SOUL SONG|Soul Song|[status] Player walk speed now",
            "SOUL KING CONCERT|Soul King Concert|[status] Monster 3 is locked in place");

        [Fact] public void Deku() => WandSession.Cast("Deku", "Deku Wand", new[] { "[DekuBlackwhip]", "Range = 60" },
            "DETROIT SMASH|Detroit Smash|[damage] Monster 1 took",
            "DELAWARE SMASH|Delaware Smash|[kill] Monster 1 was killed",
            "FULL COWL|Full Cowl|[status] Player has infinite stamina",
            "ONE HUNDRED PERCENT|100% Smash|[damage] Player lost|[kill] Monster 3 was killed",
            // The wall far to the player's left, in the whip's reach once its range is 60 m.
            "/turn -90;BLACK WHIP|Black Whip|[move] Player was carried");

        [Fact] public void Bakugo() => WandSession.Cast("Bakugo", "Bakugo Wand",
            "STUN GRENADE|Stun Grenade|[status] Monster 1 is locked in place",
            "AP SHOT|AP Shot|[damage] Monster 1 took",
            "CLUSTER BLAST|Cluster Blast|[damage] Monster 3 took",
            "BLAST JUMP|Blast Jump|[move] Player rises into the air",
            "HOWITZER IMPACT|Howitzer Impact|[vfx] VFX_Explosion at");
    }
}
