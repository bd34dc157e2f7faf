/*
 * Registers the Tokoyami Wand's settings with the BepInEx config file: first the wand name, then
 * for each of five spells its incantation in the shared Incantations section, followed by that
 * spell's numbers in a section named after the incantation key. Each ConfigEntry that Bind returns
 * goes into a static field of Cfg. That entry holds the value already saved in the file, or the
 * default written here if there is none.
 */
using BepInEx.Configuration;

namespace JujutsuWand {
    internal static partial class Cfg {
        private static void BindTokoyami(ConfigFile c) {
            TokoyamiWandName = c.Bind("TokoyamiWand", "WandName", "Tokoyami Wand", "Name shown in the shop and when holding the wand.");
            TokoyamiShadowPhrase = c.Bind("Incantations", "TokoyamiDarkShadow", "DARK SHADOW | SHADOW BEAST",
                "Tokoyami Wand spell. Say 'dark shadow'. Separate alternatives with |. Restart the game after changing.");

            // Dark Shadow sets only a Range, with no width or radius entry, so the size of the
            // lunge's area is not configurable here.
            TokoyamiShadowCharges = c.Bind("TokoyamiDarkShadow", "Charges", 3, "Max charges.");
            TokoyamiShadowRecharge = c.Bind("TokoyamiDarkShadow", "RechargeSeconds", 15f, "Seconds for a charge to come back.");
            TokoyamiShadowRange = c.Bind("TokoyamiDarkShadow", "Range", 14f, "How far the shadow beast lunges (meters).");
            TokoyamiShadowEnemyDamage = c.Bind("TokoyamiDarkShadow", "EnemyDamage", 55, "Damage to each monster its claws catch.");
            TokoyamiShadowPlayerDamage = c.Bind("TokoyamiDarkShadow", "PlayerDamage", 20, "Damage to other players when FriendlyFire is on (never you).");
            TokoyamiShadowPropDamage = c.Bind("TokoyamiDarkShadow", "PropDamage", 60, "Damage to breakable objects.");
            TokoyamiShadowForce = c.Bind("TokoyamiDarkShadow", "Force", 6f, "How hard it knocks things back.");

            TokoyamiGrabPhrase = c.Bind("Incantations", "TokoyamiShadowGrab", "SHADOW GRAB | SHADOW CLUTCH",
                "Tokoyami Wand spell. Say 'shadow grab'. Separate alternatives with |. Restart the game after changing.");
            // Shadow Grab binds damage for monsters only, and that damage comes once, when the pin
            // ends: with the defaults, a grabbed monster is held for 5 seconds and then takes 15.
            TokoyamiGrabCharges = c.Bind("TokoyamiShadowGrab", "Charges", 2, "Max charges.");
            TokoyamiGrabRecharge = c.Bind("TokoyamiShadowGrab", "RechargeSeconds", 30f, "Seconds for a charge to come back.");
            TokoyamiGrabRange = c.Bind("TokoyamiShadowGrab", "Range", 18f, "How far away the monster can be (meters).");
            TokoyamiGrabSeconds = c.Bind("TokoyamiShadowGrab", "Seconds", 5f, "How long the shadow pins it.");
            TokoyamiGrabEnemyDamage = c.Bind("TokoyamiShadowGrab", "EnemyDamage", 15, "Damage when the shadow lets go.");

            TokoyamiAnkhPhrase = c.Bind("Incantations", "TokoyamiBlackAnkh", "BLACK ANKH | SHADOW ARMOR",
                "Tokoyami Wand spell. Say 'black ankh'. Separate alternatives with |. Restart the game after changing.");
            // Black Ankh binds no damage; DamageTaken is the fraction of each hit that still gets
            // through, so at 0.5 a 20-point hit arrives as 10.
            TokoyamiAnkhCharges = c.Bind("TokoyamiBlackAnkh", "Charges", 1, "Max charges.");
            TokoyamiAnkhRecharge = c.Bind("TokoyamiBlackAnkh", "RechargeSeconds", 60f, "Seconds for a charge to come back.");
            TokoyamiAnkhSeconds = c.Bind("TokoyamiBlackAnkh", "Seconds", 15f, "How long the shadow armor lasts.");
            TokoyamiAnkhDamageTaken = c.Bind("TokoyamiBlackAnkh", "DamageTaken", 0.5f, "Share of each hit you still take (0.5 = half).");

            TokoyamiAngelPhrase = c.Bind("Incantations", "TokoyamiFallenAngel", "FALLEN ANGEL | SHADOW WINGS",
                "Tokoyami Wand spell. Say 'fallen angel'. Separate alternatives with |. Restart the game after changing.");
            // Fallen Angel has separate horizontal Speed and vertical Climb values, both in meters
            // per second; with the defaults, 15 seconds of flight at full speed covers at most 150
            // m across.
            TokoyamiAngelCharges = c.Bind("TokoyamiFallenAngel", "Charges", 1, "Max charges.");
            TokoyamiAngelRecharge = c.Bind("TokoyamiFallenAngel", "RechargeSeconds", 90f, "Seconds for a charge to come back.");
            TokoyamiAngelSeconds = c.Bind("TokoyamiFallenAngel", "Seconds", 15f, "How long you can fly.");
            TokoyamiAngelSpeed = c.Bind("TokoyamiFallenAngel", "Speed", 10f, "Flying speed (meters per second).");
            TokoyamiAngelClimb = c.Bind("TokoyamiFallenAngel", "Climb", 6f, "Up/down speed with jump and crouch (meters per second).");

            // The hidden extra spell
            TokoyamiAbyssPhrase = c.Bind("Incantations", "TokoyamiAbyss", "ABYSSAL BLACK HOLE | ABYSS SHADOW",
                "Secret Tokoyami Wand spell. Say 'abyssal black hole'. Separate alternatives with |. Restart the game after changing.");
            // Abyss strikes again and again instead of once: Seconds 10 divided by Every 0.7 is
            // about 14.3, so roughly 14 strikes fit in one cast, about 420 damage at 30 each to a
            // monster that stays within the 7 m Radius.
            TokoyamiAbyssCharges = c.Bind("TokoyamiAbyss", "Charges", 1, "Max charges.");
            TokoyamiAbyssRecharge = c.Bind("TokoyamiAbyss", "RechargeSeconds", 160f, "Seconds for a charge to come back.");
            TokoyamiAbyssSeconds = c.Bind("TokoyamiAbyss", "Seconds", 10f, "How long the giant shadow rampages.");
            TokoyamiAbyssRadius = c.Bind("TokoyamiAbyss", "Radius", 7f, "How far around you it reaches (meters).");
            TokoyamiAbyssEvery = c.Bind("TokoyamiAbyss", "Every", 0.7f, "Seconds between its strikes.");
            TokoyamiAbyssEnemyDamage = c.Bind("TokoyamiAbyss", "EnemyDamage", 30, "Damage to a monster per strike.");
            TokoyamiAbyssPlayerDamage = c.Bind("TokoyamiAbyss", "PlayerDamage", 10, "Damage to other players when FriendlyFire is on (never you).");
            TokoyamiAbyssPropDamage = c.Bind("TokoyamiAbyss", "PropDamage", 50, "Damage to breakable objects per strike.");
            // This is the only Secret entry in this method, and its bool default makes it a
            // ConfigEntry<bool>.
            TokoyamiAbyssSecret = c.Bind("TokoyamiAbyss", "Secret", true, "Hide Abyssal Black Hole from the wand's spell list (it still works by voice).");
        }
    }
}
