using Xunit;

namespace JujutsuWand.Tests
{
    /// <summary>Wands of issue 19: each is taken from the dungeon loot, every spell's phrase is said
    /// (3 s apart) and each cast is checked, in order, with a line after it showing what it did.</summary>
    public class Wands_19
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
    }
}
