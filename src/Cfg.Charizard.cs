/*
 * Declares the Charizard Wand's settings through BepInEx. BindCharizard binds the wand's display
 * name, then five voice phrases in the shared "Incantations" section, then each spell's numbers
 * and flags in a section named after that spell. Each Bind call returns a ConfigEntry whose type
 * follows the default's literal, so charges and damages are int entries while seconds, ranges,
 * widths, multipliers and forces are float entries. The entries are kept in Cfg members, and no
 * call here passes a value range, so the limits quoted in descriptions are not enforced by these
 * calls.
 */
using BepInEx.Configuration;

namespace JujutsuWand
{
    internal static partial class Cfg
    {
        /// <summary>
        /// Binds every Charizard Wand entry: phrases under the shared "Incantations" section, and
        /// the numbers in one section per spell.
        /// </summary>
        private static void BindCharizard(ConfigFile c)
        {
            CharizardWandName = c.Bind("CharizardWand", "WandName", "Charizard Wand", "Name shown in the shop and when holding the wand.");
            // The default keeps both spellings in one string, split on |. A player who edits it
            // has to keep that separator for the alternatives to stay apart, as the description
            // asks.
            CharizardFlamePhrase = c.Bind("Incantations", "CharizardFlamethrower", "FLAMETHROWER | FLAME THROWER", "Charizard Wand. Say 'flamethrower'. Separate alternatives with |. Restart the game after changing.");
            CharizardClawPhrase = c.Bind("Incantations", "CharizardDragonClaw", "DRAGON CLAW", "Charizard Wand. Say 'dragon claw'. Restart the game after changing.");
            CharizardSmokePhrase = c.Bind("Incantations", "CharizardSmokescreen", "SMOKESCREEN | SMOKE SCREEN", "Charizard Wand. Say 'smokescreen'. Separate alternatives with |. Restart the game after changing.");
            CharizardSunPhrase = c.Bind("Incantations", "CharizardSunnyDay", "SUNNY DAY", "Charizard Wand. Say 'sunny day'. Restart the game after changing.");
            // The key and the description mark this phrase as the secret spell, but it is bound
            // exactly like the other four phrases.
            CharizardBlastPhrase = c.Bind("Incantations", "CharizardBlastBurn", "BLAST BURN", "Secret Charizard Wand spell. Say 'blast burn'. Restart the game after changing.");

            // The flames roll about every 0.3 s, so a 2-second stream strikes up to 7 times.
            CharizardFlameCharges = c.Bind("CharizardFlamethrower", "Charges", 3, "Max charges.");
            CharizardFlameRecharge = c.Bind("CharizardFlamethrower", "RechargeSeconds", 12f, "Seconds for each used charge to come back.");
            CharizardFlameSeconds = c.Bind("CharizardFlamethrower", "DurationSeconds", 2f, "How long the flames pour out (0.3-8).");
            CharizardFlameRange = c.Bind("CharizardFlamethrower", "Range", 10f, "How far the flames reach (meters). Walls stop them.");
            CharizardFlameWidth = c.Bind("CharizardFlamethrower", "Width", 2f, "How wide the cone is at its far end (meters).");
            // At 8 per strike and up to seven strikes, one full stream can deal up to 56 to a
            // monster that stays in the cone, before any burn is added.
            CharizardFlameEnemyDamage = c.Bind("CharizardFlamethrower", "EnemyDamage", 8, "Damage to each monster in the flames, every 0.3 s.");
            CharizardFlamePlayerDamage = c.Bind("CharizardFlamethrower", "PlayerDamage", 4, "Damage to other players in the flames every 0.3 s when FriendlyFire is on (never you).");
            // Over the same seven strikes, PropDamage 20 adds up to 140 against a breakable
            // object.
            CharizardFlamePropDamage = c.Bind("CharizardFlamethrower", "PropDamage", 20, "Damage to breakable objects in the flames, every 0.3 s.");
            // One value feeds two spells. Changing BurnDamage here also changes the burn that
            // Blast Burn leaves behind, per the description.
            CharizardFlameBurnDamage = c.Bind("CharizardFlamethrower", "BurnDamage", 3, "Damage each tick to a monster set alight (Blast Burn uses it too).");
            // BurnSeconds is a float like the other time entries, so a fractional value such as
            // 2.5 is accepted.
            CharizardFlameBurnSeconds = c.Bind("CharizardFlamethrower", "BurnSeconds", 4f, "How long a monster keeps burning after the flames touch it (0-20).");

            CharizardClawCharges = c.Bind("CharizardDragonClaw", "Charges", 3, "Max charges.");
            CharizardClawRecharge = c.Bind("CharizardDragonClaw", "RechargeSeconds", 8f, "Seconds for each used charge to come back.");
            CharizardClawReach = c.Bind("CharizardDragonClaw", "Reach", 4f, "How far in front of you the claws rake (meters, 1-8).");
            // Three claws at 35 come to 105, so the default three charges are enough for a monster
            // with the 100 health the description cites.
            CharizardClawEnemyDamage = c.Bind("CharizardDragonClaw", "EnemyDamage", 35, "Damage to monsters the claws hit (most have 100 health).");
            CharizardClawPlayerDamage = c.Bind("CharizardDragonClaw", "PlayerDamage", 15, "Damage to other players the claws hit when FriendlyFire is on (never you).");
            CharizardClawPropDamage = c.Bind("CharizardDragonClaw", "PropDamage", 60, "Damage to breakable objects the claws hit.");
            // Dragon Claw has a Reach and a KnockbackForce but no width entry, unlike the
            // Flamethrower's Range and Width pair.
            CharizardClawForce = c.Bind("CharizardDragonClaw", "KnockbackForce", 10f, "How hard the claws knock things back (0-40).");

            CharizardSmokeCharges = c.Bind("CharizardSmokescreen", "Charges", 1, "Max charges.");
            CharizardSmokeRecharge = c.Bind("CharizardSmokescreen", "RechargeSeconds", 40f, "Seconds for the charge to come back.");
            CharizardSmokeRadius = c.Bind("CharizardSmokescreen", "Radius", 6f, "Size of the cloud around you (meters).");
            // The Smokescreen section has no damage keys. It binds only charges, recharge, radius
            // and duration.
            CharizardSmokeSeconds = c.Bind("CharizardSmokescreen", "DurationSeconds", 12f, "How long the cloud hangs in the air.");

            // The bonus multiplies the damage of the wand's fire spells while the sun shines, so
            // 1.5 turns the Flamethrower's 8 into 12.
            CharizardSunCharges = c.Bind("CharizardSunnyDay", "Charges", 1, "Max charges.");
            CharizardSunRecharge = c.Bind("CharizardSunnyDay", "RechargeSeconds", 60f, "Seconds for the charge to come back.");
            CharizardSunSeconds = c.Bind("CharizardSunnyDay", "DurationSeconds", 20f, "How long the harsh sunlight lasts.");
            // Applied to Blast Burn's EnemyDamage of 80, the default 1.5 gives 120.
            CharizardSunFireBonus = c.Bind("CharizardSunnyDay", "FireBonus", 1.5f, "Damage multiplier for your fire spells while it lasts (1 = no bonus, up to 5).");
            // The description names 0 as the off switch for the glow, rather than as a tiny
            // radius.
            CharizardSunLootRadius = c.Bind("CharizardSunnyDay", "LootRadius", 25f, "Loot within this distance of you glows (meters). 0 = none.");

            CharizardBlastCharges = c.Bind("CharizardBlastBurn", "Charges", 1, "Max charges.");
            CharizardBlastRecharge = c.Bind("CharizardBlastBurn", "RechargeSeconds", 120f, "Seconds for the charge to come back.");
            CharizardBlastRadius = c.Bind("CharizardBlastBurn", "Radius", 10f, "How far the ring of fire races out from you (meters).");
            // The description says monsters hit by the ring also catch fire. The size of that burn
            // comes from the Flamethrower section's BurnDamage, not from a key here.
            CharizardBlastEnemyDamage = c.Bind("CharizardBlastBurn", "EnemyDamage", 80, "Damage to monsters the ring passes. They also catch fire.");
            CharizardBlastPlayerDamage = c.Bind("CharizardBlastBurn", "PlayerDamage", 30, "Damage to other players the ring passes when FriendlyFire is on (never you).");
            CharizardBlastPropDamage = c.Bind("CharizardBlastBurn", "PropDamage", 150, "Damage to breakable objects the ring passes.");
            CharizardBlastForce = c.Bind("CharizardBlastBurn", "KnockbackForce", 15f, "How hard the ring throws things outward (0-50).");
            // Secret defaults to true, so Blast Burn starts hidden from the list while the phrase
            // bound above keeps casting it.
            CharizardBlastSecret = c.Bind("CharizardBlastBurn", "Secret", true, "Hide Blast Burn from the wand's spell list (it still works by voice).");
        }
    }
}
