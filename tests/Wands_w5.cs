using Xunit;

namespace JujutsuWand.Tests
{
    /// <summary>Wands of issues 19-21: each is taken from the dungeon loot, every spell's phrase is said
    /// (3 s apart) and each cast is checked, in order, with a line after it showing what it did.</summary>
    public class Wands_w5
    {
        // Each entry is "Spell name" or "Spell name|text seen after that spell's cast line".
        static void Check(string wand, string[] phrases, params string[] spells) => Check(wand, phrases, new string[0], spells);

        // The same, with setting lines written into the .cfg first.
        static void Check(string wand, string[] phrases, string[] settings, params string[] spells)
        {
            var lines = new System.Collections.Generic.List<string>();
            foreach (string p in phrases) { lines.Add(p); lines.Add("/wait 3"); }
            string output = WandSession.Use(wand, (wand == "AllMight" ? "All Might" : wand) + " Wand", lines.ToArray(), settings);
            int at = 0;
            foreach (string s in spells)
            {
                string[] part = s.Split('|');
                at = output.IndexOf("[cast] " + part[0] + " [", at, System.StringComparison.Ordinal);
                Assert.True(at >= 0, "No cast of " + part[0] + ":\n" + output);
                Assert.Contains("cast by Player", output.Substring(at, output.IndexOf('\n', at) - at));
                if (part.Length > 1) Assert.True(output.IndexOf(part[1], at, System.StringComparison.Ordinal) > at, "No '" + part[1] + "' after " + part[0] + ":\n" + output);
            }
        }

        [Fact] public void Muichiro() => Check("Muichiro",
            new[] { "LINGERING MIST", "SHIFTING FLOW", "SEA OF CLOUDS", "MIST CLOAK", "OBSCURING CLOUDS" },
            "Lingering Mist|[status] Monster", "Shifting Flow|[push] Monster", "Sea of Clouds", "Mist Cloak|Mist Cloak on", "Obscuring Clouds|[push] Monster");

        [Fact] public void Akaza() => Check("Akaza",
            new[] { "LEG STANCE", "AIR TYPE", "CHAOTIC TYPE", "COMPASS NEEDLE", "ANNIHILATION TYPE" },
            "Leg Stance|[push] Monster", "Air Type|[push] Monster", "Chaotic Type|[push] Monster", "Compass Needle", "Annihilation Type|[push] Monster");

        // The player can't turn here: at full force the Pistol throws both monsters in front far out of
        // the Gatling's 7 m reach, so it is set to a light punch that leaves them in front.
        [Fact] public void Luffy() => Check("Luffy",
            new[] { "GUM GUM PISTOL", "GUM GUM GATLING", "GUM GUM ROCKET", "GUM GUM BALLOON", "GEAR SECOND" },
            new[] { "[LuffyGumGumPistol]", "Force = 3" },
            "Gum-Gum Pistol|[push] Monster", "Gum-Gum Gatling|[push] Monster", "Gum-Gum Rocket|Gum-Gum Rocket: nothing to grab within reach, charge returned.", "Gum-Gum Balloon", "Gear Second|Gear Second for");

        [Fact] public void Zoro() => Check("Zoro",
            new[] { "ASURA", "ONI GIRI", "THIRTY SIX POUND PHOENIX", "TATSU MAKI", "GOT LOST" },
            "Asura|[push] Monster", "Oni Giri|[push] Monster", "36 Pound Phoenix", "Tatsumaki|[damage] Teammate took", "Lost|[move] Player teleported to");

        [Fact] public void Sanji() => Check("Sanji",
            new[] { "DIABLE JAMBE", "CON CA SAY", "SKY WALK", "COOKING TIME", "IF REET JAMBE" },
            "Diable Jambe", "Concasse|[damage] Teammate took", "Sky Walk", "Cooking|[heal] Teammate healed", "Ifrit Jambe|[push] Monster");

        [Fact] public void Nami() => Check("Nami",
            new[] { "THUNDERBOLT TEMPO", "RAIN TEMPO", "MIRAGE TEMPO", "NAVIGATOR", "ZEUS BREEZE TEMPO" },
            "Thunderbolt Tempo|[push] Monster", "Rain Tempo|Rain Tempo: a", "Mirage Tempo|Mirage Tempo: hidden for", "Navigator|Navigator: pointing the way to the exit", "Zeus Breeze Tempo|[push] Monster");

        [Fact] public void Usopp() => Check("Usopp",
            new[] { "EXPLOSIVE STAR", "TABASCO STAR", "SMOKE STAR", "POP GREEN", "GOD SHOT" },
            "Explosive Star|[push] Monster", "Tabasco Star|[status] Monster 2 is locked in place", "Smoke Star|Smoke Star: a", "Pop Green", "God Shot|[push] Monster");

        [Fact] public void Chopper() => Check("Chopper",
            new[] { "HEAVY POINT", "HORN POINT", "DOCTOR", "WALK POINT", "MONSTER POINT" },
            "Heavy Point|[push] Monster", "Horn Point|[push] Monster", "Doctor|Doctor: healed Player by", "Walk Point|[status] Player has infinite stamina", "Monster Point|[vfx] magic poof at");

        [Fact] public void Robin() => Check("Robin",
            new[] { "FLEUR CLUTCH", "CIEN FLEUR", "OJOS FLEUR", "ALAS FLEUR", "GIGANTE MANO" },
            "Clutch|[push] Monster", "Cien Fleur|[status] Monster", "Ojos Fleur|[status] Monster", "Alas", "Gigante Mano|[push] Monster");

        [Fact] public void Ace() => Check("Ace",
            new[] { "GREAT FLAME COMMANDMENT", "FIRE FIST", "FIRE FLIES", "FIRE PILLAR", "FLAME BODY" },
            "Great Flame Commandment|[push] Monster", "Fire Fist", "Fire Flies|[push] Monster", "Fire Pillar", "Flame Body|Flame Body for");

        [Fact] public void Law() => Check("Law",
            new[] { "COUNTER SHOCK", "ROOM TAKT", "SHAMBLES", "ROOM SCAN", "GAMMA KNIFE" },
            "Counter Shock|[push] Monster", "Room Takt|[status] Monster", "Shambles|[move] Player teleported to", "Room Scan|[value] Golden Goblet shows its value", "Gamma Knife|Gamma Knife: no target under the crosshair, charge returned.");

        [Fact] public void Brook() => Check("Brook",
            new[] { "SOUL SOLID", "YA HA ZOO GIRI", "SOUL WALK", "SOUL SONG", "SOUL KING CONCERT" },
            "Soul Solid|[push] Monster", "Yahazu Giri|[move] Player teleported to", "Soul Walk|[value] Golden Goblet shows its value", "Soul Song", "Soul King Concert|[status] Monster");

        [Fact] public void Deku() => Check("Deku",
            new[] { "DETROIT SMASH", "DELAWARE SMASH", "FULL COWL", "BLACK WHIP", "ONE HUNDRED PERCENT" },
            "Detroit Smash|[damage] Teammate took", "Delaware Smash|[push] Monster", "Full Cowl|[status] Player has infinite stamina", "Black Whip|Black Whip: nothing to grab within reach, charge returned.", "100% Smash|[damage] Player lost");

        [Fact] public void Bakugo() => Check("Bakugo",
            new[] { "STUN GRENADE", "AP SHOT", "CLUSTER BLAST", "BLAST JUMP", "HOWITZER IMPACT" },
            "Stun Grenade|[status] Monster", "AP Shot|[push] Monster", "Cluster Blast| pushed by", "Blast Jump|[move] Player rises into the air", "Howitzer Impact|[vfx] VFX_Explosion at");

        [Fact] public void Todoroki() => Check("Todoroki",
            new[] { "FLASH FIRE FIST", "PROMINENCE BURN", "GLACIER", "ICE WALL", "HEAT WAVE" },
            "Flashfire Fist|[push] Monster", "Prominence Burn|[damage] Teammate took", "Glacier|[push] Monster", "Ice Wall|[status] Monster", "Heat Wave|Heat Wave froze");

        [Fact] public void Uraraka() => Check("Uraraka",
            new[] { "METEOR SHOWER", "GRAVITY RELEASE", "ZERO GRAVITY", "FLOAT AWAY", "NO GRAVITY ZONE" },
            "Meteor Shower|[push] Monster", "Gravity Release", "Zero Gravity|Zero Gravity: no teammate or loose object within reach, charge returned.", "Float Away", "No Gravity Zone|[status] Monster");

        [Fact] public void Tokoyami() => Check("Tokoyami",
            new[] { "DARK SHADOW", "SHADOW GRAB", "BLACK ANKH", "FALLEN ANGEL", "ABYSSAL BLACK HOLE" },
            "Dark Shadow|[push] Monster", "Shadow Grab|[status] Monster", "Black Ankh", "Fallen Angel", "Abyssal Black Hole|[push] Monster");

        [Fact] public void Kirishima() => Check("Kirishima",
            new[] { "RED GAUNTLET", "RIOT CHARGE", "HARDEN", "TAKE THE HIT", "UNBREAKABLE" },
            "Red Gauntlet|[push] Monster", "Riot Charge|[push] Monster", "Harden", "Take The Hit|Take The Hit: no teammate under the crosshair, charge returned.", "Unbreakable");

        [Fact] public void Eraserhead() => Check("Eraserhead",
            new[] { "NOBODY MOVES", "CLOTH SLAM", "ERASE", "CAPTURE SWING", "GOGGLES ON" },
            "Nobody Moves|[status] Monster", "Cloth Slam|[status] Monster", "Erase", "Capture Swing|Capture Swing: nothing for the cloth to catch on, charge returned.", "Goggles On|Ink Mice: Monster");

        [Fact] public void AllMight() => Check("AllMight",
            new[] { "TEXAS SMASH", "CAROLINA SMASH", "NOW I AM HERE", "SMILE BRIGHT", "UNITED STATES OF SMASH" },
            "Texas Smash|[damage] Teammate took", "Carolina Smash|[push] Monster", "Now I Am Here|[move] Player teleported to", "Smile Bright|[heal] Teammate healed", "United States Of Smash|[push] Crate");

        [Fact] public void Hawks() => Check("Hawks",
            new[] { "FEATHER BLADES", "FEATHER SAVE", "FIERCE WINGS", "FEATHER SEARCH", "FEATHER STORM" },
            "Feather Blades|[push] Monster", "Feather Save|[status] Monster", "Fierce Wings|Fierce Wings: flying for", "Feather Search|Ink Mice: Monster", "Feather Storm|[damage] Teammate took");

        [Fact] public void Shigaraki() => Check("Shigaraki",
            new[] { "DECAY TOUCH", "MENACING AURA", "DECAY DOOR", "WARP GATE", "DECAY WAVE" },
            "Decay|[push] Monster", "Menacing Aura|[status] Monster", "Decay Door|Decay Door: no door within reach, charge returned.", "Warp Gate|[move] Player teleported to", "Decay Wave|[damage] Teammate took");

        [Fact] public void Goku() => Check("Goku",
            new[] { "KAMEHAMEHA", "DRAGON FIST", "INSTANT TRANSMISSION", "KAI O KEN", "SPIRIT BOMB" },
            "Kamehameha|[push] Monster", "Dragon Fist|[move] Player teleported to", "Instant Transmission|[move] Player teleported to", "Kaio-ken|[damage] Player lost", "Spirit Bomb|[damage] Teammate took");

        [Fact] public void Vegeta() => Check("Vegeta",
            new[] { "GARLIC GUN", "BIG BANG ATTACK", "SCOUTER", "SAIYAN PRIDE", "FINAL FLASH" },
            "Galick Gun|[push] Monster", "Big Bang Attack|[push] Monster", "Scouter|Scouter for", "Saiyan Pride|Saiyan Pride for", "Final Flash|[push] Monster");

        [Fact] public void Piccolo() => Check("Piccolo",
            new[] { "SPECIAL BEAM CANNON", "HELL ZONE GRENADE", "STRETCH ARM", "REGENERATE", "GIANT FORM" },
            "Special Beam Cannon|[push] Monster", "Hellzone Grenade|[status] Monster", "Stretch Arm|Stretch Arm: no teammate or loose object there, charge returned.", "Regenerate|Regenerate: already at full health, charge returned.", "Giant Form|[vfx] magic poof at");

        [Fact] public void Gohan() => Check("Gohan",
            new[] { "HIDDEN ROAR", "MA SEN KO", "SEN ZOO BEAN", "KI FLIGHT", "FATHER SON KAMEHAMEHA" },
            "Hidden Roar|[push] Monster", "Masenko", "Senzu Bean|Senzu Bean: nobody needs it, charge returned.", "Ki Flight", "Father-Son Kamehameha");

        [Fact] public void Frieza() => Check("Frieza",
            new[] { "DEATH BALL", "DEATH BEAM", "DEATH SAUCER", "TELEKINESIS", "HOVER POD" },
            "Death Ball|[push] Monster", "Death Beam|[push] Monster", "Death Saucer|[push] Monster", "Telekinesis|Telekinesis: no monster under the crosshair that can be lifted, charge returned.", "Hover Pod");

        [Fact] public void Krillin() => Check("Krillin",
            new[] { "SOLAR FLARE", "SCATTERING BULLET", "DESTRUCT O DISC", "AFTER IMAGE", "DISC SWARM" },
            "Solar Flare|[status] Monster", "Scattering Bullet|[status] Monster", "Destructo Disc", "Afterimage|[move] Player teleported to", "Disc Swarm");

        [Fact] public void Gon() => Check("Gon",
            new[] { "JAN KEN PAPER", "JAN KEN SCISSORS", "JAN KEN ROCK", "ZET SUE", "ADULT FORM" },
            "Paper|[push] Monster", "Scissors|[push] Monster", "Rock|[push] Monster", "Zetsu", "Adult Form|[vfx] magic poof at");

        [Fact] public void Kurapika() => Check("Kurapika",
            new[] { "JUDGMENT CHAIN", "CHAIN JAIL", "HOLY CHAIN", "DOWSING CHAIN", "EMPEROR TIME" },
            "Judgment Chain|[push] Monster", "Chain Jail|[status] Monster", "Holy Chain|[status] Monster", "Dowsing Chain|Dowsing Chain points to loot.", "Emperor Time|[push] Monster");

        [Fact] public void Edward() => Check("Edward",
            new[] { "STONE SPIKES", "EARTH HANDS", "ALCHEMY WALL", "REPAIR", "PHILOSOPHERS STONE" },
            "Stone Spikes|[push] Monster", "Earth Hands|[status] Monster", "Alchemy Wall|Alchemy Wall for", "Repair|Repair: Player healed", "Philosopher's Stone|Philosopher's Stone: Edward spells x");

        [Fact] public void Roy() => Check("Roy",
            new[] { "FINGER SNAP", "FLAME LANE", "SMOTHER", "SIGNAL FLARE", "FLAME ALCHEMIST" },
            "Snap|[push] Monster", "Flame Lane|[push] Monster", "Smother|Smother: no monster under the crosshair, charge returned.", "Flare", "Flame Alchemy|[push] Monster");

        [Fact] public void Denji() => Check("Denji",
            new[] { "CHAINSAW", "REV IT UP", "CHAIN GRAPPLE", "BLOOD DRINK", "SAW DEVIL" },
            "Chainsaw|[push] Monster", "Rev It Up|[push] Monster", "Chain Grapple|Chain Grapple: nothing within reach to hook, charge returned.", "Blood Drink|Blood Drink: you're already at full health, charge returned.", "Saw Devil|[push] Monster");

        [Fact] public void Power() => Check("Power",
            new[] { "BLOOD HAMMER", "BLOOD SPEAR", "BLOOD SHIELD", "BLOOD BOND", "BLOOD DEVIL" },
            "Blood Hammer|[push] Monster", "Blood Spear|[push] Monster", "Blood Shield", "Blood Bond|[status] Monster", "Blood Devil|[damage] Monster");

        [Fact] public void Natsu() => Check("Natsu",
            new[] { "WING SLASH", "FIRE DRAGONS ROAR", "IRON FIST", "EAT FLAMES", "DRAGON FORCE" },
            "Fire Dragon's Wing Slash|[push] Monster", "Fire Dragon's Roar|Fire Dragon's Roar for", "Fire Dragon's Iron Fist|[damage] Teammate took", "Flame Eating|Flame Eating: you're already at full health, charge returned.", "Dragon Force|[damage] Monster");

        [Fact] public void Gray() => Check("Gray",
            new[] { "ICE MAKE LANCE", "ICE MAKE FLOOR", "ICE MAKE SHIELD", "ICE MAKE BRIDGE", "ICE DEVIL SLAYER" },
            "Ice Make: Lance|[push] Monster", "Ice Make: Floor|[status] Monster", "Ice Make: Shield|[status] Monster", "Ice Make: Bridge|Ice Make: Bridge", "Ice Devil Slayer|Ice Devil Slayer for");

        [Fact] public void Mob() => Check("Mob",
            new[] { "PSYCHIC CRUSH", "PSYCHIC PUSH", "LEVITATE", "BARRIER", "ONE HUNDRED PERCENT" },
            "Psychic Crush|[status] Monster", "Psychic Push|[push] Monster", "Levitate|Levitate for", "Barrier|Barrier on", "??? 100%");

        [Fact] public void Eren() => Check("Eren",
            new[] { "BLADE SPIN", "THUNDER SPEAR", "MANEUVER GEAR", "SMOKE SIGNAL", "TITAN SHIFT" },
            "Blade Spin|[push] Monster", "Thunder Spear|[push] Monster", "Maneuver Gear|Maneuver Gear: nothing to hook onto in range, charge returned.", "Smoke Signal|[text] 'label' under 'marker' shows \"Player's signal", "Titan Shift|[vfx] magic poof at");

        [Fact] public void Jinwoo() => Check("Jinwoo",
            new[] { "RULERS AUTHORITY", "DAGGER RUSH", "STEALTH", "SHADOW EXCHANGE", "ARISE" },
            "Ruler's Authority|[push] Monster", "Dagger Rush|[push] Monster", "Stealth|Stealth for", "Shadow Exchange|Shadow Exchange: shadow left for", "Arise|[push] Monster");

        [Fact] public void Saitama() => Check("Saitama",
            new[] { "NORMAL PUNCH", "CONSECUTIVE NORMAL PUNCHES", "SERIOUS SIDE HOPS", "BARGAIN SENSE", "SERIOUS PUNCH" },
            "Normal Punch|[push] Monster", "Consecutive Normal Punches|[push] Monster", "Serious Side Hops|Serious Side Hops for", "Bargain Sense|[text] 'label' under 'marker' shows \"Bargain!", "Serious Punch|[damage] Teammate took");
    }
}
