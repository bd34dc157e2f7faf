using Xunit;

namespace JujutsuWand.Tests
{
    /// <summary>Wands of issue 21: each is taken from the dungeon loot, every spell's phrase is said
    /// (3 s apart) and each cast is checked, in order, with a line after it showing what it did.</summary>
    public class Wands_21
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
