using Xunit;

namespace JujutsuWand.Tests
{
    /// <summary>Wands of issue 20: each is taken from the dungeon loot, every spell's phrase is said
    /// (3 s apart) and each cast is checked, in order, with a line after it showing what it did.</summary>
    public class Wands_20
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
    }
}
