/*
 * Binds the configuration entries for four wands into static members of the partial Cfg class.
 * Each Bind* method takes the same ConfigFile and binds, for its wand, a display name, one voice
 * phrase per spell in the shared Incantations section, and tuning values in a section named after
 * each spell. BepInEx's Bind returns the entry already stored in the file under that section and
 * key, or creates it with the given default, so a value a player has saved wins over the defaults
 * written here. These methods only assign entries, and other code reads their Value. Until a
 * method has run, the members it assigns stay null.
 */
using System;
using BepInEx.Configuration;
using UnityEngine;

namespace JujutsuWand
{
    internal static partial class Cfg
    {
        /// <summary>
        /// Binds the All Might wand: a display name, five spell phrases, and for each spell its
        /// Charges and RechargeSeconds plus reach, damage and force values for that spell. The
        /// section and key strings are what identify an entry in the file. Renaming either one
        /// leaves a player's saved value behind under the old name, and the default below comes
        /// back.
        /// </summary>
        private static void BindAllMight(ConfigFile c)
        {
            // A plain string entry, and its default is used only while the file has no
            // AllMightWand WandName yet.
            AllMightWandName = c.Bind("AllMightWand", "WandName", "All Might Wand", "Name shown in the shop and when holding the wand.");

            // Phrase defaults are uppercase alternatives joined by " | ". Every wand puts its
            // phrases in the one Incantations section, so each key there must stay unique across
            // all four Bind methods, or two spells would collide on the same entry.
            AllMightTexasPhrase  = c.Bind("Incantations", "AllMightTexasSmash",       "TEXAS SMASH | TEXAS PUNCH", "All Might Wand spell. Say 'texas smash'. Separate alternatives with |. Restart the game after changing.");
            // The default literal fixes the entry's type: 2 makes a ConfigEntry<int> and 18f a
            // ConfigEntry<float>. Adding or dropping the f suffix changes the type the member must
            // hold. No call in this file passes an acceptable-value range, so this binding does
            // not stop zero or negative numbers coming from a hand-edited file.
            AllMightTexasCharges = c.Bind("AllMightTexasSmash", "Charges",            2,    "Max charges.");
            AllMightTexasRecharge= c.Bind("AllMightTexasSmash", "RechargeSeconds",    18f,  "Seconds for a charge to come back.");
            AllMightTexasRange   = c.Bind("AllMightTexasSmash", "Range",              14f,  "How far down the corridor the wind blast reaches (meters).");
            AllMightTexasWidth   = c.Bind("AllMightTexasSmash", "Width",              1.6f, "How wide the blast is (meters).");
            AllMightTexasEnemyDamage  = c.Bind("AllMightTexasSmash", "EnemyDamage",   55,   "Damage to each monster in the blast.");
            // Like EnemyDamage and PropDamage this is an int. The FriendlyFire condition in its
            // description is not read anywhere here.
            AllMightTexasPlayerDamage = c.Bind("AllMightTexasSmash", "PlayerDamage",  20,   "Damage to other players when FriendlyFire is on (never you).");
            AllMightTexasPropDamage   = c.Bind("AllMightTexasSmash", "PropDamage",    80,   "Damage to breakable objects.");
            AllMightTexasForce        = c.Bind("AllMightTexasSmash", "Force",         14f,  "How hard it blows things away.");

            // Carolina Smash binds Reach instead of Range and Width and has no Force entry, so the
            // set of members differs from spell to spell and cannot be treated as one uniform
            // shape.
            AllMightCarolinaPhrase  = c.Bind("Incantations", "AllMightCarolinaSmash",   "CAROLINA SMASH | CROSS CHOP", "All Might Wand spell. Say 'carolina smash'. Separate alternatives with |. Restart the game after changing.");
            AllMightCarolinaCharges = c.Bind("AllMightCarolinaSmash", "Charges",        2,    "Max charges.");
            AllMightCarolinaRecharge= c.Bind("AllMightCarolinaSmash", "RechargeSeconds",20f,  "Seconds for a charge to come back.");
            AllMightCarolinaReach   = c.Bind("AllMightCarolinaSmash", "Reach",          3.5f, "How far in front of you the chop reaches (meters).");
            AllMightCarolinaEnemyDamage  = c.Bind("AllMightCarolinaSmash", "EnemyDamage", 70,  "Damage to each monster in the X.");
            AllMightCarolinaPlayerDamage = c.Bind("AllMightCarolinaSmash", "PlayerDamage",25,  "Damage to other players when FriendlyFire is on (never you).");
            AllMightCarolinaPropDamage   = c.Bind("AllMightCarolinaSmash", "PropDamage",  90,  "Damage to breakable objects.");

            // This spell's group holds only Charges, RechargeSeconds, Range and ShieldSeconds,
            // with no damage values.
            AllMightHerePhrase  = c.Bind("Incantations", "AllMightIAmHere",  "NOW I AM HERE | HERO ARRIVAL", "All Might Wand spell. Say 'now I am here'. Separate alternatives with |. Restart the game after changing.");
            AllMightHereCharges = c.Bind("AllMightIAmHere", "Charges",       1,   "Max charges.");
            AllMightHereRecharge= c.Bind("AllMightIAmHere", "RechargeSeconds",60f,"Seconds for a charge to come back.");
            AllMightHereRange   = c.Bind("AllMightIAmHere", "Range",         40f, "How far away the teammate can be (meters).");
            // ShieldSeconds is a float in seconds, so fractional durations such as 2.5 are
            // accepted.
            AllMightHereShieldSeconds = c.Bind("AllMightIAmHere", "ShieldSeconds", 5f, "How long they (and you) cannot be hurt after you arrive.");

            AllMightSmilePhrase  = c.Bind("Incantations", "AllMightSmile",   "SMILE BRIGHT | HERO SMILE", "All Might Wand spell. Say 'smile bright'. Separate alternatives with |. Restart the game after changing.");
            AllMightSmileCharges = c.Bind("AllMightSmile", "Charges",        1,   "Max charges.");
            AllMightSmileRecharge= c.Bind("AllMightSmile", "RechargeSeconds",60f, "Seconds for a charge to come back.");
            // Radius is a float in meters, while Health on the next line is an int amount of
            // health. Seconds after it is again a float.
            AllMightSmileRadius  = c.Bind("AllMightSmile", "Radius",         15f, "Teammates this close (you too) are cheered up (meters).");
            AllMightSmileHealth  = c.Bind("AllMightSmile", "Health",         25,  "Health each gets back.");
            AllMightSmileSeconds = c.Bind("AllMightSmile", "Seconds",        10f, "How long they cannot be knocked back.");

            // The phrase key is AllMightUnitedStatesOfSmash, but the tuning section below is
            // AllMightUnitedStates. The two strings are independent, and changing either one moves
            // its entries to a new place in the file.
            AllMightUnitedPhrase  = c.Bind("Incantations", "AllMightUnitedStatesOfSmash", "UNITED STATES OF SMASH | PLUS ULTRA", "Secret All Might Wand spell. Say 'united states of smash'. Separate alternatives with |. Restart the game after changing.");
            AllMightUnitedCharges = c.Bind("AllMightUnitedStates", "Charges",       1,     "Max charges.");
            AllMightUnitedRecharge= c.Bind("AllMightUnitedStates", "RechargeSeconds",160f, "Seconds for a charge to come back.");
            AllMightUnitedLeap    = c.Bind("AllMightUnitedStates", "Leap",          12f,  "How far forward you leap (meters).");
            // At 8 meters this is the largest area default among the All Might spells, against a
            // Texas Smash width of 1.6 and a Carolina reach of 3.5.
            AllMightUnitedRadius  = c.Bind("AllMightUnitedStates", "Radius",        8f,   "Size of the crater blast where you land (meters).");
            AllMightUnitedEnemyDamage  = c.Bind("AllMightUnitedStates", "EnemyDamage",  140, "Damage to each monster in the blast.");
            AllMightUnitedPlayerDamage = c.Bind("AllMightUnitedStates", "PlayerDamage", 40,  "Damage to other players when FriendlyFire is on (never you).");
            AllMightUnitedPropDamage   = c.Bind("AllMightUnitedStates", "PropDamage",   250, "Damage to breakable objects.");
            AllMightUnitedForce        = c.Bind("AllMightUnitedStates", "Force",        18f, "How hard it throws things.");
            // Each wand in this file binds one such Secret flag, always for its last spell, and
            // all four default to true.
            AllMightUnitedSecret = c.Bind("AllMightUnitedStates", "Secret", true, "Hide United States of Smash from the wand's spell list (it still works by voice).");
        }

        /// <summary>
        /// Binds the Asta wand, with all five phrases first and the tuning groups after. The order
        /// of the Bind calls does not change which entry a section and key map to.
        /// </summary>
        private static void BindAsta(ConfigFile c)
        {
            AstaWandName = c.Bind("AstaWand", "WandName", "Asta Wand", "Name shown in the shop and when holding the wand.");

            // Only this description mentions the | separator, but every Asta phrase default uses
            // it the same way.
            AstaMeteorPhrase = c.Bind("Incantations", "AstaBlackMeteorite", "BLACK METEORITE | METEOR SMASH", "Asta Wand. Say 'black meteorite'. Separate alternatives with |. Restart the game after changing.");
            AstaThrustPhrase = c.Bind("Incantations", "AstaBullThrust",     "BULL THRUST | BLACK THRUST",     "Asta Wand. Say 'bull thrust'. Restart the game after changing.");
            AstaGuardPhrase  = c.Bind("Incantations", "AstaAntiMagicGuard", "ANTI MAGIC GUARD | ANTI MAGIC SHIELD", "Asta Wand. Say 'anti magic guard'. Restart the game after changing.");
            AstaSensePhrase  = c.Bind("Incantations", "AstaKiSense",        "KI SENSE | FEEL THE KI",         "Asta Wand. Say 'ki sense'. Restart the game after changing.");
            AstaBlackPhrase  = c.Bind("Incantations", "AstaBlackAsta",      "BLACK ASTA | DEVIL UNION",       "Secret Asta Wand spell. Say 'black asta'. Restart the game after changing.");

            // With this default, Black Meteorite holds two charges.
            AstaMeteorCharges = c.Bind("AstaBlackMeteorite", "Charges", 2, "Max charges.");
            AstaMeteorRecharge= c.Bind("AstaBlackMeteorite", "RechargeSeconds", 25f, "Seconds for each used charge to come back.");
            AstaMeteorLeap    = c.Bind("AstaBlackMeteorite", "LeapDistance",    7f, "How far forward you leap before smashing down (meters).");
            AstaMeteorRadius  = c.Bind("AstaBlackMeteorite", "Radius",          4f, "Size of the smash where you land (meters).");
            AstaMeteorEnemyDamage  = c.Bind("AstaBlackMeteorite", "EnemyDamage",  70, "Damage to monsters in the smash.");
            AstaMeteorPlayerDamage = c.Bind("AstaBlackMeteorite", "PlayerDamage", 20, "Damage to other players in it when FriendlyFire is on.");
            AstaMeteorPropDamage   = c.Bind("AstaBlackMeteorite", "PropDamage",   200, "Damage to breakable objects in it.");

            AstaThrustCharges = c.Bind("AstaBullThrust", "Charges", 2, "Max charges.");
            AstaThrustRecharge= c.Bind("AstaBullThrust", "RechargeSeconds", 18f, "Seconds for each used charge to come back.");
            // Together with Speed, the defaults of 12 meters at 26 meters per second give about
            // 0.46 seconds of travel when no wall stops it first.
            AstaThrustDistance= c.Bind("AstaBullThrust", "Distance",    12f, "How far you rocket forward (meters). Walls stop you.");
            AstaThrustSpeed   = c.Bind("AstaBullThrust", "Speed",       26f, "How fast you go (meters per second).");
            AstaThrustEnemyDamage  = c.Bind("AstaBullThrust", "EnemyDamage",  55, "Damage to each monster you pass through.");
            AstaThrustPlayerDamage = c.Bind("AstaBullThrust", "PlayerDamage", 15, "Damage to other players you pass through when FriendlyFire is on.");
            AstaThrustPropDamage   = c.Bind("AstaBullThrust", "PropDamage",   150, "Damage to breakable objects you pass through.");

            AstaGuardCharges = c.Bind("AstaAntiMagicGuard", "Charges", 1, "Max charges.");
            AstaGuardRecharge= c.Bind("AstaAntiMagicGuard", "RechargeSeconds", 40f, "Seconds for the charge to come back.");
            AstaGuardSeconds = c.Bind("AstaAntiMagicGuard", "Seconds", 6f, "How long the guard lasts.");
            // The angle is measured to either side of the look direction, so the default of 70
            // covers a 140-degree arc in total.
            AstaGuardDegrees = c.Bind("AstaAntiMagicGuard", "GuardDegrees", 70f, "Hits from within this angle of where you look are blocked completely (degrees either side).");

            AstaSenseCharges = c.Bind("AstaKiSense", "Charges", 1, "Max charges.");
            AstaSenseRecharge= c.Bind("AstaKiSense", "RechargeSeconds", 40f, "Seconds for the charge to come back.");
            AstaSenseSeconds = c.Bind("AstaKiSense", "Seconds", 10f, "How long you can feel the monsters around you.");
            AstaSenseRange   = c.Bind("AstaKiSense", "Range", 40f, "How far away you can feel them (meters).");

            AstaBlackCharges = c.Bind("AstaBlackAsta", "Charges", 1, "Max charges.");
            AstaBlackRecharge= c.Bind("AstaBlackAsta", "RechargeSeconds", 150f, "Seconds for the charge to come back.");
            AstaBlackSeconds = c.Bind("AstaBlackAsta", "Seconds", 30f, "How long the black form lasts.");
            // A multiplier where 1 leaves speed unchanged and the default of 1.5 means half as
            // fast again.
            AstaBlackSpeed   = c.Bind("AstaBlackAsta", "SpeedMultiplier", 1.5f, "Your speed in the black form (1 = normal).");
            // A fraction of each hit: at the default of 0.5, a 40-point hit becomes 20.
            AstaBlackDamageTaken = c.Bind("AstaBlackAsta", "DamageTaken", 0.5f, "How much of each hit you take in the black form (0.5 = half).");
            // Going by its description, this multiplies Black Meteorite and Bull Thrust damage, so
            // the default Meteorite hit of 70 on monsters becomes 105.
            AstaBlackDamageBonus = c.Bind("AstaBlackAsta", "DamageBonus", 1.5f, "Black Meteorite and Bull Thrust hit this much harder in the black form.");
            AstaBlackSecret = c.Bind("AstaBlackAsta", "Secret", true, "Hide Black Asta from the wand's spell list (it still works by voice).");
        }

        /// <summary>
        /// Binds the Bakugo wand: phrases first, then one Upgrade call on a phrase entry, then five
        /// tuning groups with the secret Howitzer Impact last.
        /// </summary>
        private static void BindBakugo(ConfigFile c)
        {
            BakugoWandName = c.Bind("BakugoWand", "WandName", "Bakugo Wand", "Name shown in the shop and when holding the wand.");

            BakugoApPhrase      = c.Bind("Incantations", "BakugoApShot",           "AP SHOT | ARMOR PIERCING SHOT",                "Bakugo Wand. Say 'AP shot'. Separate alternatives with |. Restart the game after changing.");
            // This default has three alternatives, the last being "CLUSTER BOM".
            BakugoClusterPhrase  = c.Bind("Incantations", "BakugoCluster",          "CLUSTER BLAST | CLUSTER BOMB | CLUSTER BOM",   "Bakugo Wand. Say 'cluster blast'. Restart the game after changing.");
            // Upgrade is given the entry that was already bound, so it must stay after the Bind on
            // the line above. Its array holds "CLUSTER BLAST | CLUSTER BOMB", which is the current
            // default without its last alternative. This is the only such call in the file.
            Upgrade(BakugoClusterPhrase, 11, new[] { "CLUSTER BLAST | CLUSTER BOMB" });
            BakugoStunPhrase    = c.Bind("Incantations", "BakugoStunGrenade",      "STUN GRENADE | FLASH BANG",                    "Bakugo Wand. Say 'stun grenade'. Restart the game after changing.");
            BakugoJumpPhrase    = c.Bind("Incantations", "BakugoBlastJump",        "BLAST JUMP | EXPLOSION JUMP",                  "Bakugo Wand. Say 'blast jump'. Restart the game after changing.");
            BakugoHowitzerPhrase= c.Bind("Incantations", "BakugoHowitzerImpact",   "HOWITZER IMPACT | HOWITZER",                   "Secret Bakugo Wand spell. Say 'howitzer impact'. Restart the game after changing.");

            // AP Shot has the most default charges in this file, at 3, a count it shares with
            // Silver Dagger and Geminio.
            BakugoApCharges = c.Bind("BakugoApShot", "Charges", 3, "Max charges.");
            BakugoApRecharge= c.Bind("BakugoApShot", "RechargeSeconds", 15f, "Seconds for each used charge to come back.");
            BakugoApRange   = c.Bind("BakugoApShot", "Range",        30f, "How far the beam reaches (meters).");
            BakugoApRadius  = c.Bind("BakugoApShot", "BlastRadius",  1.5f, "Size of the explosion where it hits (meters).");
            BakugoApEnemyDamage  = c.Bind("BakugoApShot", "EnemyDamage",  60, "Damage to monsters in the explosion (also stuns).");
            BakugoApPlayerDamage = c.Bind("BakugoApShot", "PlayerDamage", 20, "Damage to other players in the explosion when FriendlyFire is on.");
            BakugoApPropDamage   = c.Bind("BakugoApShot", "PropDamage",   150, "Damage to breakable objects in the explosion.");
            BakugoApForce        = c.Bind("BakugoApShot", "Force",        15f, "How hard the explosion throws what it hits.");

            BakugoClusterCharges  = c.Bind("BakugoCluster", "Charges", 2, "Max charges.");
            BakugoClusterRecharge = c.Bind("BakugoCluster", "RechargeSeconds", 22f, "Seconds for each used charge to come back.");
            // The count is an int. Spread and the two range entries below bound where each
            // explosion lands: within 40 degrees of the aim, between 3 and 11 meters away.
            BakugoClusterCount    = c.Bind("BakugoCluster", "Count", 8, "How many small explosions.");
            BakugoClusterSpread   = c.Bind("BakugoCluster", "Spread", 40f, "How wide they scatter around where you aim (degrees).");
            // MinRange and MaxRange are bound as separate entries, so whatever reads them decides
            // what happens if a file sets the minimum above the maximum.
            BakugoClusterMinRange = c.Bind("BakugoCluster", "MinRange", 3f,  "The nearest they land (meters).");
            BakugoClusterMaxRange = c.Bind("BakugoCluster", "MaxRange", 11f, "The farthest they land (meters; walls stop them short).");
            BakugoClusterRadius   = c.Bind("BakugoCluster", "BlastRadius", 1.8f, "Size of each explosion (meters).");
            // The damage is per explosion. With the defaults, a monster caught by three of the
            // eight explosions takes 75.
            BakugoClusterEnemyDamage  = c.Bind("BakugoCluster", "EnemyDamage", 25, "Damage to monsters in each explosion (a monster can be caught by several).");
            BakugoClusterPlayerDamage = c.Bind("BakugoCluster", "PlayerDamage", 8, "Damage to other players in each explosion when FriendlyFire is on.");
            BakugoClusterPropDamage   = c.Bind("BakugoCluster", "PropDamage", 80, "Damage to breakable objects in each explosion.");
            BakugoClusterForce        = c.Bind("BakugoCluster", "Force", 12f, "How hard each explosion throws what it hits.");

            BakugoStunCharges = c.Bind("BakugoStunGrenade", "Charges", 2, "Max charges.");
            BakugoStunRecharge= c.Bind("BakugoStunGrenade", "RechargeSeconds", 30f, "Seconds for each used charge to come back.");
            BakugoStunThrow   = c.Bind("BakugoStunGrenade", "ThrowDistance", 4f, "How far in front of you the flash goes off (meters).");
            BakugoStunRadius  = c.Bind("BakugoStunGrenade", "Radius",        8f, "Monsters this close to the flash, and in sight of it, are blinded (meters).");
            BakugoStunSeconds = c.Bind("BakugoStunGrenade", "StunSeconds",   5f, "How long blinded monsters stand dazed.");
            // Zero here is a meaningful setting rather than an empty one: the description makes 0
            // turn the player flash off.
            BakugoStunPlayerFlashSeconds = c.Bind("BakugoStunGrenade", "PlayerFlashSeconds", 1.5f, "How long other players near the flash see white, when FriendlyFire is on (0 = never).");

            BakugoJumpCharges = c.Bind("BakugoBlastJump", "Charges", 2, "Max charges.");
            BakugoJumpRecharge= c.Bind("BakugoBlastJump", "RechargeSeconds", 20f, "Seconds for each used charge to come back.");
            BakugoJumpSpeed   = c.Bind("BakugoBlastJump", "LaunchSpeed", 15f, "How fast the blast launches you the way you look (meters per second). No fall damage after.");
            // A float on a 0 to 1 scale by its description. The default of 0.45 tilts the launch
            // less than halfway toward straight up.
            BakugoJumpLift    = c.Bind("BakugoBlastJump", "Lift", 0.45f, "How much the launch tilts upward (0 = straight where you look, 1 = mostly up).");
            BakugoJumpRadius  = c.Bind("BakugoBlastJump", "BlastRadius", 2.5f, "Size of the explosion you leave behind (meters).");
            BakugoJumpEnemyDamage = c.Bind("BakugoBlastJump", "EnemyDamage", 20, "Damage to monsters in that explosion.");
            // Blast Jump binds no PlayerDamage or Force, unlike the other Bakugo blasts.
            BakugoJumpPropDamage  = c.Bind("BakugoBlastJump", "PropDamage", 60, "Damage to breakable objects in that explosion.");

            BakugoHowitzerCharges = c.Bind("BakugoHowitzerImpact", "Charges", 1, "Max charges.");
            BakugoHowitzerRecharge= c.Bind("BakugoHowitzerImpact", "RechargeSeconds", 150f, "Seconds for the charge to come back.");
            // With this distance and FlySpeed, the defaults give just under a second in the air:
            // 15 meters at 16 meters per second.
            BakugoHowitzerDistance= c.Bind("BakugoHowitzerImpact", "Distance", 15f, "How far you can fly to crash down (meters; walls stop you short).");
            BakugoHowitzerSpeed   = c.Bind("BakugoHowitzerImpact", "FlySpeed", 16f, "How fast you spin through the air (meters per second).");
            BakugoHowitzerRadius  = c.Bind("BakugoHowitzerImpact", "BlastRadius", 7f, "Size of the explosion where you land (meters).");
            BakugoHowitzerEnemyDamage  = c.Bind("BakugoHowitzerImpact", "EnemyDamage", 120, "Damage to monsters in the explosion (also stuns).");
            BakugoHowitzerPlayerDamage = c.Bind("BakugoHowitzerImpact", "PlayerDamage", 40, "Damage to other players in the explosion when FriendlyFire is on (never you).");
            BakugoHowitzerPropDamage   = c.Bind("BakugoHowitzerImpact", "PropDamage", 300, "Damage to breakable objects in the explosion.");
            // At 40, this is the largest force default in the file, against 14 for Texas Smash, 18
            // for United States of Smash, 15 for AP Shot and 12 for Cluster Blast.
            BakugoHowitzerForce        = c.Bind("BakugoHowitzerImpact", "Force", 40f, "How hard the explosion throws what it hits.");
            BakugoHowitzerSecret       = c.Bind("BakugoHowitzerImpact", "Secret", true, "Hide Howitzer Impact from the wand's spell list (it still works by voice).");
        }

        /// <summary>
        /// Binds the Bellatrix wand. Its Incendio section also carries the burn and fire-spread
        /// settings, so those tuning values belong to one spell even though they describe burning
        /// after the stream ends.
        /// </summary>
        private static void BindBellatrix(ConfigFile c)
        {
            BellatrixWandName = c.Bind("BellatrixWand", "WandName", "Bellatrix Wand", "Name shown in the shop and when holding the wand.");

            // The defaults are phonetic spellings built from dictionary words, because the
            // description says the spell word itself is not in the speech dictionary. New
            // alternatives need to follow that form.
            BellatrixIncendioPhrase = c.Bind("Incantations", "BellatrixIncendio",  "IN SEND DIO | IN SENDY OH",                    "Bellatrix Wand. Say 'incendio' ('incendio' isn't in the speech dictionary, so it's heard as IN SEND DIO). Separate alternatives with |. Restart the game after changing.");
            BellatrixDaggerPhrase   = c.Bind("Incantations", "BellatrixSilverDagger",  "SILVER DAGGER | THROW DAGGER",                  "Bellatrix Wand. Say 'silver dagger'. Restart the game after changing.");
            BellatrixCacklePhrase   = c.Bind("Incantations", "BellatrixCackle",        "CACKLE | EVIL LAUGH",                            "Bellatrix Wand. Say 'cackle'. Restart the game after changing.");
            // Like Incendio and Geminio, this default uses split words that sound like the spell
            // instead of its real spelling.
            BellatrixMarkPhrase     = c.Bind("Incantations", "BellatrixMorsmordre",    "MORS MORE DRE | MORSE MORE DRAY",                "Bellatrix Wand. Say 'morsmordre' (heard as MORS MORE DRE). Restart the game after changing.");
            BellatrixGeminioPhrase  = c.Bind("Incantations", "BellatrixGeminio",       "GEMINI OH | JEMINI OH",                          "Secret Bellatrix Wand spell. Say 'geminio' (heard as GEMINI OH). Restart the game after changing.");

            BellatrixIncendioCharges  = c.Bind("BellatrixIncendio", "Charges", 2, "Max charges.");
            BellatrixIncendioRecharge = c.Bind("BellatrixIncendio", "RechargeSeconds", 15f, "Seconds for each used charge to come back.");
            BellatrixIncendioRange    = c.Bind("BellatrixIncendio", "Range", 14f, "How far the stream of fire reaches (meters). Walls stop it.");
            BellatrixIncendioWidth    = c.Bind("BellatrixIncendio", "Width", 1.6f, "How wide the stream is (meters).");
            BellatrixIncendioSeconds  = c.Bind("BellatrixIncendio", "StreamSeconds", 1.2f, "How long the stream pours out. Everything it touches catches fire.");
            // This is only the stream's own hit, and the burn damage bound below comes on top of
            // it.
            BellatrixIncendioEnemyDamage  = c.Bind("BellatrixIncendio", "EnemyDamage", 20, "Damage of the stream itself to each monster it touches (they then burn).");
            BellatrixIncendioPlayerDamage = c.Bind("BellatrixIncendio", "PlayerDamage", 10, "Damage to other players in the stream when FriendlyFire is on (never you).");
            BellatrixBurnSeconds     = c.Bind("BellatrixIncendio", "BurnSeconds", 5f, "How long a monster or an object burns.");
            // With the defaults, a monster takes 20 from the stream and then up to 5 seconds at 6
            // per second, which is 30 more.
            BellatrixBurnEnemyDamage = c.Bind("BellatrixIncendio", "BurnEnemyDamage", 6, "Damage a burning monster takes every second.");
            // With the defaults, 5 seconds of burning at 30 per second gives an object up to 150
            // damage.
            BellatrixBurnPropDamage  = c.Bind("BellatrixIncendio", "BurnPropDamage", 30, "Damage a burning object takes every second (most furniture burns away).");
            // Zero switches spreading off by its description, so 0 here is a setting and not a
            // missing value.
            BellatrixSpreadRadius    = c.Bind("BellatrixIncendio", "SpreadRadius", 2.2f, "A burning object sets breakable objects this close to it alight (meters). 0 = fire doesn't spread.");
            BellatrixSpreadEvery     = c.Bind("BellatrixIncendio", "SpreadEverySeconds", 1.5f, "How often a burning object spreads its fire to one more thing nearby.");
            // An int count of hand-offs. With the default of 3, fire can reach objects at most
            // three hand-offs away from the one the stream lit.
            BellatrixSpreadDepth     = c.Bind("BellatrixIncendio", "SpreadSteps", 3, "How many times fire can pass from object to object away from where the stream lit it.");
            // A global cap across all burning objects, separate from the per-object spread limits
            // above it.
            BellatrixMaxBurning      = c.Bind("BellatrixIncendio", "MaxBurningObjects", 12, "The most objects burning at once (so a room full of furniture can't burn forever).");

            BellatrixDaggerCharges   = c.Bind("BellatrixSilverDagger", "Charges", 3, "Max charges.");
            // By its description a charge comes back in two ways: the timer, or picking the dagger
            // up.
            BellatrixDaggerRecharge  = c.Bind("BellatrixSilverDagger", "RechargeSeconds", 12f, "Seconds for each used charge to come back. Picking the dagger up gives one back straight away.");
            BellatrixDaggerRange     = c.Bind("BellatrixSilverDagger", "Range", 30f, "How far you can throw it (meters).");
            // The 1 to 6 range lives only in the description. This Bind attaches no range, so any
            // limit has to be applied where the value is read.
            BellatrixDaggerTargets   = c.Bind("BellatrixSilverDagger", "Targets", 3, "How many things it hits, bouncing from one to the next (1-6).");
            BellatrixDaggerBounceRange = c.Bind("BellatrixSilverDagger", "BounceRange", 9f, "How far it can bounce to the next target (meters).");
            BellatrixDaggerSpeed     = c.Bind("BellatrixSilverDagger", "Speed", 30f, "How fast it flies (meters per second).");
            BellatrixDaggerEnemyDamage  = c.Bind("BellatrixSilverDagger", "EnemyDamage", 30, "Damage to each monster it hits (also stuns).");
            BellatrixDaggerPlayerDamage = c.Bind("BellatrixSilverDagger", "PlayerDamage", 15, "Damage to another player it hits when FriendlyFire is on (never you).");
            BellatrixDaggerPropDamage   = c.Bind("BellatrixSilverDagger", "PropDamage", 60, "Damage to each breakable object it hits.");
            // The dagger lies on the floor for 20 seconds and can be picked up from within 1.4
            // meters, the value on the next line.
            BellatrixDaggerLingerSeconds= c.Bind("BellatrixSilverDagger", "PickUpSeconds", 20f, "How long the dagger lies on the floor afterwards. Walk over it to pick it up and get a charge back.");
            BellatrixDaggerPickupRadius = c.Bind("BellatrixSilverDagger", "PickUpRadius", 1.4f, "How close you have to walk to it to pick it up (meters).");

            BellatrixCackleCharges  = c.Bind("BellatrixCackle", "Charges", 1, "Max charges.");
            BellatrixCackleRecharge = c.Bind("BellatrixCackle", "RechargeSeconds", 45f, "Seconds for the charge to come back.");
            BellatrixCackleSeconds  = c.Bind("BellatrixCackle", "Seconds", 5f, "How long the laugh keeps ringing out (monsters hear it again every second).");
            // As with dagger targets, the 500-meter ceiling is stated only in the description and
            // is not enforced by this binding.
            BellatrixCackleRadius   = c.Bind("BellatrixCackle", "Radius", 60f, "Monsters this close hear it and come looking (meters, up to 500). Ones that can see you go straight for you.");

            BellatrixMarkCharges  = c.Bind("BellatrixMorsmordre", "Charges", 2, "Max charges.");
            // By its description, missing a room refunds the charge instead of spending it.
            BellatrixMarkRecharge = c.Bind("BellatrixMorsmordre", "RechargeSeconds", 30f, "Seconds for each used charge to come back. Not aiming at a room gives the charge back.");
            BellatrixMarkRange    = c.Bind("BellatrixMorsmordre", "Range", 60f, "How far away the room you aim at can be (meters).");
            BellatrixMarkSeconds  = c.Bind("BellatrixMorsmordre", "Seconds", 12f, "How long the sigil hangs above the room.");

            BellatrixGeminioCharges  = c.Bind("BellatrixGeminio", "Charges", 3, "Max charges.");
            // Geminio has three charges and a 40-second recharge, and by its description nothing
            // to copy refunds the charge.
            BellatrixGeminioRecharge = c.Bind("BellatrixGeminio", "RechargeSeconds", 40f, "Seconds for each used charge to come back. Nothing to copy gives the charge back.");
            BellatrixGeminioRange    = c.Bind("BellatrixGeminio", "Range", 12f, "How far away the thing you copy can be (meters).");
            // The last of the four Secret flags bound here, and like the others it defaults to
            // true.
            BellatrixGeminioSecret   = c.Bind("BellatrixGeminio", "Secret", true, "Hide Geminio from the wand's spell list (it still works by voice).");
        }
    }
}
