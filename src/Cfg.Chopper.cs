/*
 * Binds the Chopper Wand's settings in BindChopper: the display name, five voice phrases under
 * "Incantations", and one section per spell with its charges, recharge time and spell numbers.
 * Each phrase key and its section reuse the same spell name, such as "ChopperHeavyPoint", so a
 * spell's voice line and its numbers can be found by one name in the config file. Default literals
 * fix each entry's type, int for counts and damage and float for the rest.
 */
using BepInEx.Configuration;

namespace JujutsuWand
{
    internal static partial class Cfg
    {
        /// <summary>
        /// Binds every Chopper Wand entry: phrases under the shared "Incantations" section, and
        /// the numbers in one section per spell.
        /// </summary>
        private static void BindChopper(ConfigFile c)
        {
            ChopperWandName = c.Bind("ChopperWand", "WandName", "Chopper Wand", "Name shown in the shop and when holding the wand.");
            ChopperHeavyPhrase = c.Bind("Incantations", "ChopperHeavyPoint", "HEAVY POINT", "Chopper Wand. Say 'heavy point'. Restart the game after changing.");
            ChopperHornPhrase = c.Bind("Incantations", "ChopperHornPoint", "HORN POINT", "Chopper Wand. Say 'horn point'. Restart the game after changing.");
            // Doctor is the only Chopper phrase with two alternatives. Its description also states
            // the target rule: the teammate being looked at, or the caster when no one is.
            ChopperDoctorPhrase = c.Bind("Incantations", "ChopperDoctor", "DOCTOR | RUMBLE BALL", "Chopper Wand. Say 'doctor' while looking at a teammate (or at no one to heal yourself). Separate alternatives with |. Restart the game after changing.");
            ChopperWalkPhrase = c.Bind("Incantations", "ChopperWalkPoint", "WALK POINT", "Chopper Wand. Say 'walk point'. Restart the game after changing.");
            ChopperMonsterPhrase = c.Bind("Incantations", "ChopperMonsterPoint", "MONSTER POINT", "Secret Chopper Wand spell. Say 'monster point'. Restart the game after changing.");

            ChopperHeavyCharges = c.Bind("ChopperHeavyPoint", "Charges", 3, "Max charges.");
            ChopperHeavyRecharge = c.Bind("ChopperHeavyPoint", "RechargeSeconds", 10f, "Seconds for each used charge to come back.");
            ChopperHeavyReach = c.Bind("ChopperHeavyPoint", "Reach", 4f, "How far in front of you the fist hits (meters, 1-8).");
            // Three charges of 40 come to 120. That is more than the 100 health the description
            // cites, and two punches leave such a monster at 20.
            ChopperHeavyEnemyDamage = c.Bind("ChopperHeavyPoint", "EnemyDamage", 40, "Damage to monsters the fist hits (most have 100 health). Also stuns.");
            ChopperHeavyPlayerDamage = c.Bind("ChopperHeavyPoint", "PlayerDamage", 15, "Damage to other players the fist hits when FriendlyFire is on (never you).");
            ChopperHeavyPropDamage = c.Bind("ChopperHeavyPoint", "PropDamage", 80, "Damage to breakable objects the fist hits.");
            // Forces are float entries and damages are int entries, because of their default
            // literals.
            ChopperHeavyForce = c.Bind("ChopperHeavyPoint", "KnockbackForce", 20f, "How hard the fist knocks things away (0-50).");

            ChopperHornCharges = c.Bind("ChopperHornPoint", "Charges", 2, "Max charges.");
            ChopperHornRecharge = c.Bind("ChopperHornPoint", "RechargeSeconds", 15f, "Seconds for each used charge to come back.");
            // Horn Point sets a travel distance, while Heavy Point sets a fixed reach in front of
            // the caster.
            ChopperHornDistance = c.Bind("ChopperHornPoint", "Distance", 10f, "How far you charge forward (meters). Walls stop you.");
            ChopperHornEnemyDamage = c.Bind("ChopperHornPoint", "EnemyDamage", 35, "Damage to monsters in your path.");
            ChopperHornPlayerDamage = c.Bind("ChopperHornPoint", "PlayerDamage", 15, "Damage to other players in your path when FriendlyFire is on (never you).");
            ChopperHornPropDamage = c.Bind("ChopperHornPoint", "PropDamage", 80, "Damage to breakable objects in your path.");
            // This default of 18 sits just below Heavy Point's 20, and both descriptions quote the
            // same 0-50 range.
            ChopperHornForce = c.Bind("ChopperHornPoint", "KnockbackForce", 18f, "How hard the antlers throw things aside (0-50).");

            ChopperDoctorCharges = c.Bind("ChopperDoctor", "Charges", 2, "Max charges.");
            ChopperDoctorRecharge = c.Bind("ChopperDoctor", "RechargeSeconds", 30f, "Seconds for each used charge to come back.");
            ChopperDoctorRange = c.Bind("ChopperDoctor", "Range", 15f, "How far away the teammate you heal can be (meters).");
            // Two charges of 40 restore up to 80. Range 15 limits how far away the healed teammate
            // may be.
            ChopperDoctorHeal = c.Bind("ChopperDoctor", "Health", 40, "Health the pill gives back (players have 100).");

            ChopperWalkCharges = c.Bind("ChopperWalkPoint", "Charges", 1, "Max charges.");
            ChopperWalkRecharge = c.Bind("ChopperWalkPoint", "RechargeSeconds", 40f, "Seconds for the charge to come back.");
            ChopperWalkSeconds = c.Bind("ChopperWalkPoint", "DurationSeconds", 20f, "How long you run on four legs.");
            // A speed of 5 becomes 9 at the default 1.8.
            ChopperWalkSpeed = c.Bind("ChopperWalkPoint", "SpeedMultiplier", 1.8f, "Walking and running speed multiplier while it lasts (up to 4). Your stamina doesn't drain either.");

            ChopperMonsterCharges = c.Bind("ChopperMonsterPoint", "Charges", 1, "Max charges.");
            ChopperMonsterRecharge = c.Bind("ChopperMonsterPoint", "RechargeSeconds", 150f, "Seconds for the charge to come back.");
            ChopperMonsterSeconds = c.Bind("ChopperMonsterPoint", "DurationSeconds", 20f, "How long you stay a huge beast.");
            // Monster Point binds no damage entries here, only time, size and the Secret flag.
            ChopperMonsterScale = c.Bind("ChopperMonsterPoint", "Size", 1.8f, "Your size while it lasts (up to 3).");
            // Defaults to hidden, like every other wand's secret spell, while the phrase above
            // still works.
            ChopperMonsterSecret = c.Bind("ChopperMonsterPoint", "Secret", true, "Hide Monster Point from the wand's spell list (it still works by voice).");
        }
    }
}
