/*
 * Registers the tuning settings for four wands (Power, Rengoku, Robin and Ron's Broken) with a
 * BepInEx ConfigFile, and stores each returned ConfigEntry in a static field of the partial Cfg
 * class. Each Bind method follows one layout: a display name under the wand's own section, one
 * spoken-phrase entry per spell under the shared "Incantations" section, then one section per
 * spell with its charges, recharge time and tuning values. Bind reads a saved value when the
 * section and key already exist in the file, and otherwise adds the entry with the default given
 * here. The methods share only the ConfigFile and the Cfg fields, and a field holds no entry until
 * its method has run.
 */
using BepInEx.Configuration;

namespace JujutsuWand
{
    static partial class Cfg
    {
        /// <summary>
        /// Binds every Power Wand entry on the given ConfigFile. Each Bind returns a ConfigEntry
        /// whose type comes from the default's C# type, so the field it is stored in must have that
        /// same type. Changing a default from 2 to 2f would turn an int entry into a float entry
        /// and break that assignment.
        /// </summary>
        static void BindPower(ConfigFile c)
        {
            // The section and key together identify the entry in the file. Renaming either leaves
            // the player's old value behind, and a new entry is created with this default.
            PowerWandName = c.Bind("PowerWand", "WandName", "Power Wand", "Name shown in the shop and when holding the wand.");
            // All four wands put their phrases in the one "Incantations" section, so each key
            // carries a wand prefix ("Power", "Rengoku", "Robin", "RonBroken") to keep it unique
            // there. The default is a single string, and the " | " separators stay inside that
            // text. This method does not split it.
            PowerHammerPhrase = c.Bind("Incantations", "PowerBloodHammer", "BLOOD HAMMER | RED HAMMER", "Power Wand spell. Say 'blood hammer'. Separate alternatives with |. Restart the game after changing.");
            PowerSpearPhrase = c.Bind("Incantations", "PowerBloodSpear", "BLOOD SPEAR | BLOOD SPEARS", "Power Wand spell. Say 'blood spear'. Separate alternatives with |. Restart the game after changing.");
            PowerShieldPhrase = c.Bind("Incantations", "PowerBloodShield", "BLOOD SHIELD | BLOOD BARRIER", "Power Wand spell. Say 'blood shield'. Separate alternatives with |. Restart the game after changing.");
            PowerBondPhrase = c.Bind("Incantations", "PowerBloodBond", "BLOOD BOND | BLOOD TIE", "Power Wand spell. Say 'blood bond'. Separate alternatives with |. Restart the game after changing.");
            // The hidden spell's phrase is bound in the same way as the four listed ones. Whether
            // it shows in the spell list depends on PowerDevilSecret further down, not on this
            // entry.
            PowerDevilPhrase = c.Bind("Incantations", "PowerBloodDevil", "BLOOD DEVIL | DEVIL OF BLOOD", "Secret Power Wand spell. Say 'blood devil'. Separate alternatives with |. Restart the game after changing.");

            // From here on, each spell has its own section, and the same key names ("Charges",
            // "RechargeSeconds", "EnemyDamage") appear again in each one. They do not collide,
            // because the section is part of the identity.
            PowerHammerCharges = c.Bind("PowerBloodHammer", "Charges", 2, "Max charges.");
            PowerHammerRecharge = c.Bind("PowerBloodHammer", "RechargeSeconds", 25f, "Seconds for each charge to come back.");
            PowerHammerDistance = c.Bind("PowerBloodHammer", "Distance", 3f, "How far in front of you the hammer comes down (meters).");
            PowerHammerRadius = c.Bind("PowerBloodHammer", "Radius", 3f, "Size of the slam (meters).");
            // The damage defaults are int literals, so these entries are ConfigEntry<int>, while
            // distances, radii and forces use float literals. Keep each field's type in step with
            // the literal when editing.
            PowerHammerEnemyDamage = c.Bind("PowerBloodHammer", "EnemyDamage", 85, "Damage to monsters under the hammer.");
            PowerHammerPlayerDamage = c.Bind("PowerBloodHammer", "PlayerDamage", 30, "Damage to other players under it when FriendlyFire is on (never you).");
            PowerHammerPropDamage = c.Bind("PowerBloodHammer", "PropDamage", 150, "Damage to breakable objects under it.");
            PowerHammerForce = c.Bind("PowerBloodHammer", "Force", 9f, "How hard the slam throws things.");

            PowerSpearCharges = c.Bind("PowerBloodSpear", "Charges", 3, "Max charges.");
            PowerSpearRecharge = c.Bind("PowerBloodSpear", "RechargeSeconds", 15f, "Seconds for each charge to come back.");
            // The spear count is an int and the spread is a float in degrees. The string overload
            // of Bind attaches no acceptable-value range, so zero or negative counts and spreads
            // are not rejected when the file is loaded.
            PowerSpearCount = c.Bind("PowerBloodSpear", "Spears", 5, "How many spears fly out in the fan.");
            PowerSpearSpread = c.Bind("PowerBloodSpear", "SpreadDegrees", 30f, "How wide the fan is, edge to edge (degrees).");
            PowerSpearRange = c.Bind("PowerBloodSpear", "Range", 20f, "How far the spears fly (meters).");
            PowerSpearSpeed = c.Bind("PowerBloodSpear", "Speed", 35f, "How fast they fly (meters per second).");
            PowerSpearEnemyDamage = c.Bind("PowerBloodSpear", "EnemyDamage", 30, "Damage from each spear that hits a monster.");
            PowerSpearPlayerDamage = c.Bind("PowerBloodSpear", "PlayerDamage", 10, "Damage from each spear that hits another player when FriendlyFire is on.");
            PowerSpearPropDamage = c.Bind("PowerBloodSpear", "PropDamage", 50, "Damage from each spear that hits a breakable object.");

            PowerShieldCharges = c.Bind("PowerBloodShield", "Charges", 1, "Max charges.");
            PowerShieldRecharge = c.Bind("PowerBloodShield", "RechargeSeconds", 40f, "Seconds for the charge to come back.");
            // The shield has only a charge count, a recharge time and a duration. No damage values
            // are bound for it.
            PowerShieldSeconds = c.Bind("PowerBloodShield", "Seconds", 6f, "How long the blood barrier blocks every hit on you.");

            PowerBondCharges = c.Bind("PowerBloodBond", "Charges", 2, "Max charges.");
            PowerBondRecharge = c.Bind("PowerBloodBond", "RechargeSeconds", 25f, "Seconds for each charge to come back.");
            PowerBondRange = c.Bind("PowerBloodBond", "Range", 25f, "How far away the monster you look at can be (meters).");
            PowerBondSeconds = c.Bind("PowerBloodBond", "Seconds", 7f, "How long the threads tie it to the floor (it can't move or attack).");
            PowerBondDamage = c.Bind("PowerBloodBond", "Damage", 10, "Damage when the threads take hold.");

            PowerDevilCharges = c.Bind("PowerBloodDevil", "Charges", 1, "Max charges.");
            PowerDevilRecharge = c.Bind("PowerBloodDevil", "RechargeSeconds", 160f, "Seconds for the charge to come back.");
            PowerDevilRadius = c.Bind("PowerBloodDevil", "Radius", 18f, "Blood rains on every monster within this distance of you (meters).");
            PowerDevilDamage = c.Bind("PowerBloodDevil", "Damage", 40, "Damage to each monster the rain hits.");
            PowerDevilBindSeconds = c.Bind("PowerBloodDevil", "BindSeconds", 5f, "How long each monster hit stays bound.");
            PowerDevilMax = c.Bind("PowerBloodDevil", "MaxMonsters", 14, "The most monsters one cast binds.");
            // A bool entry. BepInEx writes it to the file as true or false, and the default of
            // true means the spell starts hidden for new installs.
            PowerDevilSecret = c.Bind("PowerBloodDevil", "Secret", true, "Hide Blood Devil from the wand's spell list (it still works by voice).");
        }

        /// <summary>
        /// Binds the Rengoku Wand entries in the same order as the Power Wand: name, then phrases,
        /// then one section per spell. It depends on no other Bind method having run.
        /// </summary>
        static void BindRengoku(ConfigFile c)
        {
            // This goes in its own "RengokuWand" section, so its "WandName" key does not clash
            // with the other wands' "WandName" keys.
            RengokuWandName = c.Bind("RengokuWand", "WandName", "Rengoku Wand", "Name shown in the shop and when holding the wand.");
            RengokuUnknowingPhrase = c.Bind("Incantations", "RengokuUnknowingFire", "UNKNOWING FIRE | FIRST FORM", "Rengoku Wand. Say 'unknowing fire'. Separate alternatives with |. Restart the game after changing.");
            RengokuTigerPhrase = c.Bind("Incantations", "RengokuFlameTiger", "FLAME TIGER | FIRE TIGER", "Rengoku Wand. Say 'flame tiger'. Restart the game after changing.");
            RengokuGuardPhrase = c.Bind("Incantations", "RengokuFlameGuard", "FLAME GUARD | FIRE WHEEL", "Rengoku Wand. Say 'flame guard'. Restart the game after changing.");
            RengokuHeartPhrase = c.Bind("Incantations", "RengokuSetYourHeartAblaze", "SET YOUR HEART ABLAZE | BURN BRIGHT", "Rengoku Wand. Say 'set your heart ablaze'. Restart the game after changing.");
            // The section and key use the odd name "RengokuRengoku" as written. The matching
            // tuning section further down must use that exact text, so the two stay paired in the
            // file.
            RengokuPurgatoryPhrase = c.Bind("Incantations", "RengokuRengoku", "REN GO KU | NINTH FORM", "Secret Rengoku Wand spell. Say 'rengoku' (heard as REN GO KU). Restart the game after changing.");

            // These per-spell keys use the same names as the Power Wand's, kept apart by the
            // "RengokuUnknowingFire" section. The distance and width are floats, and the three
            // damage values are ints.
            RengokuUnknowingCharges = c.Bind("RengokuUnknowingFire", "Charges", 2, "Max charges.");
            RengokuUnknowingRecharge = c.Bind("RengokuUnknowingFire", "RechargeSeconds", 18f, "Seconds for each used charge to come back.");
            RengokuUnknowingDistance = c.Bind("RengokuUnknowingFire", "Distance", 9f, "How far you dash (meters). Walls stop you.");
            RengokuUnknowingWidth = c.Bind("RengokuUnknowingFire", "Width", 1.3f, "How wide the cut along your path is (meters).");
            RengokuUnknowingEnemyDamage = c.Bind("RengokuUnknowingFire", "EnemyDamage", 60, "Damage to each monster you dash through.");
            RengokuUnknowingPlayerDamage = c.Bind("RengokuUnknowingFire", "PlayerDamage", 15, "Damage to other players you dash through when FriendlyFire is on.");
            RengokuUnknowingPropDamage = c.Bind("RengokuUnknowingFire", "PropDamage", 150, "Damage to breakable objects you dash through.");

            RengokuTigerCharges = c.Bind("RengokuFlameTiger", "Charges", 1, "Max charges.");
            RengokuTigerRecharge = c.Bind("RengokuFlameTiger", "RechargeSeconds", 28f, "Seconds for the charge to come back.");
            RengokuTigerRange = c.Bind("RengokuFlameTiger", "Range", 22f, "How far the tiger can pounce (meters).");
            // A fractional default (0.6f) shows why time values are bound as floats. An int entry
            // could not hold it.
            RengokuTigerLeapSeconds = c.Bind("RengokuFlameTiger", "LeapSeconds", 0.6f, "How long the leap takes.");
            RengokuTigerRadius = c.Bind("RengokuFlameTiger", "Radius", 3.5f, "Size of the blast where it lands (meters).");
            RengokuTigerEnemyDamage = c.Bind("RengokuFlameTiger", "EnemyDamage", 80, "Damage to monsters where it lands.");
            RengokuTigerPlayerDamage = c.Bind("RengokuFlameTiger", "PlayerDamage", 20, "Damage to other players where it lands when FriendlyFire is on.");
            RengokuTigerPropDamage = c.Bind("RengokuFlameTiger", "PropDamage", 200, "Damage to breakable objects where it lands.");
            RengokuTigerPinSeconds = c.Bind("RengokuFlameTiger", "PinSeconds", 1.5f, "How long monsters it lands on are pinned down.");

            RengokuGuardCharges = c.Bind("RengokuFlameGuard", "Charges", 1, "Max charges.");
            RengokuGuardRecharge = c.Bind("RengokuFlameGuard", "RechargeSeconds", 45f, "Seconds for the charge to come back.");
            RengokuGuardSeconds = c.Bind("RengokuFlameGuard", "Seconds", 6f, "How long the fire wheel spins in front of you, blocking every attack on you.");
            RengokuGuardReach = c.Bind("RengokuFlameGuard", "Reach", 2.2f, "Monsters this close in front of you are burned by the wheel (meters).");
            // This damage is per second, unlike the per-hit int damage values elsewhere. It is
            // still bound as an int, so it can't hold fractional rates. The "BurnPerSecond" entry
            // under "RengokuRengoku" is a float instead.
            RengokuGuardBurnDamage = c.Bind("RengokuFlameGuard", "BurnDamagePerSecond", 20, "Damage per second to monsters touching the wheel.");

            RengokuHeartCharges = c.Bind("RengokuSetYourHeartAblaze", "Charges", 1, "Max charges.");
            RengokuHeartRecharge = c.Bind("RengokuSetYourHeartAblaze", "RechargeSeconds", 90f, "Seconds for the charge to come back.");
            RengokuHeartRadius = c.Bind("RengokuSetYourHeartAblaze", "Radius", 20f, "Every player this close to you (you too) is fired up (meters).");
            RengokuHeartHeal = c.Bind("RengokuSetYourHeartAblaze", "Heal", 30, "Health each of them gets back.");
            // A float multiplier, not a damage amount. A value of 1.3 is 30 percent more damage,
            // as its description says. Nothing here stops a value below 1 from being saved.
            RengokuHeartDamageBoost = c.Bind("RengokuSetYourHeartAblaze", "DamageBoost", 1.3f, "Their hits on monsters and objects do this much more damage.");
            RengokuHeartSeconds = c.Bind("RengokuSetYourHeartAblaze", "Seconds", 15f, "How long the boost lasts.");

            RengokuPurgatoryCharges = c.Bind("RengokuRengoku", "Charges", 1, "Max charges.");
            RengokuPurgatoryRecharge = c.Bind("RengokuRengoku", "RechargeSeconds", 160f, "Seconds for the charge to come back.");
            RengokuPurgatoryRange = c.Bind("RengokuRengoku", "Range", 30f, "How far the blazing serpent surges down the corridor (meters). Walls stop it.");
            RengokuPurgatorySpeed = c.Bind("RengokuRengoku", "Speed", 22f, "How fast it surges (meters per second).");
            RengokuPurgatoryWidth = c.Bind("RengokuRengoku", "Width", 2.5f, "How wide it is (meters).");
            RengokuPurgatoryEnemyDamage = c.Bind("RengokuRengoku", "EnemyDamage", 110, "Damage to each monster it passes through.");
            RengokuPurgatoryPlayerDamage = c.Bind("RengokuRengoku", "PlayerDamage", 30, "Damage to other players it passes through when FriendlyFire is on.");
            RengokuPurgatoryPropDamage = c.Bind("RengokuRengoku", "PropDamage", 300, "Damage to breakable objects it passes through.");
            RengokuPurgatoryBurnPerSecond = c.Bind("RengokuRengoku", "BurnPerSecond", 8f, "Monsters it passes through keep burning: damage per second.");
            RengokuPurgatoryBurnSeconds = c.Bind("RengokuRengoku", "BurnSeconds", 5f, "How long they burn.");
            // The last Rengoku entry. Like the other "Secret" flags, it lives in its spell's own
            // section, not in a shared one.
            RengokuPurgatorySecret = c.Bind("RengokuRengoku", "Secret", true, "Hide Rengoku from the wand's spell list (it still works by voice).");
        }

        /// <summary>
        /// Binds the Robin Wand entries. It follows the same name, phrase, per-spell layout, and
        /// touches no state shared with the other Bind methods apart from the ConfigFile.
        /// </summary>
        static void BindRobin(ConfigFile c)
        {
            RobinWandName = c.Bind("RobinWand", "WandName", "Robin Wand", "Name shown in the shop and when holding the wand.");
            // The key "RobinClutch" and the tuning section "RobinClutch" have the same text but
            // live in different sections, so they are separate entries.
            RobinClutchPhrase = c.Bind("Incantations", "RobinClutch", "FLEUR CLUTCH | FLOWER CLUTCH", "Robin Wand. Say 'fleur clutch'. Separate alternatives with |. Restart the game after changing.");
            RobinCienPhrase = c.Bind("Incantations", "RobinCienFleur", "CIEN FLEUR | HUNDRED FLOWERS", "Robin Wand. Say 'cien fleur'. Restart the game after changing.");
            RobinOjosPhrase = c.Bind("Incantations", "RobinOjosFleur", "OJOS FLEUR | FLOWER EYE", "Robin Wand. Say 'ojos fleur'. Restart the game after changing.");
            RobinAlasPhrase = c.Bind("Incantations", "RobinAlas", "ALAS FLEUR | FLOWER WINGS", "Robin Wand. Say 'alas fleur'. Restart the game after changing.");
            // The key and section name is "RobinGigantescoMano" while the default phrase says
            // "GIGANTE MANO". The phrase can be changed freely, but renaming the key would leave
            // players' saved phrases orphaned.
            RobinManoPhrase = c.Bind("Incantations", "RobinGigantescoMano", "GIGANTE MANO | GIGANTIC HANDS", "Secret Robin Wand spell. Say 'gigante mano'. Restart the game after changing.");

            RobinClutchCharges = c.Bind("RobinClutch", "Charges", 2, "Max charges.");
            RobinClutchRecharge = c.Bind("RobinClutch", "RechargeSeconds", 22f, "Seconds for a charge to come back.");
            RobinClutchRange = c.Bind("RobinClutch", "Range", 25f, "How far away the monster can be (meters).");
            // Only damage and range are bound for this spell. The stun its description mentions
            // has no duration entry here.
            RobinClutchEnemyDamage = c.Bind("RobinClutch", "EnemyDamage", 90, "Damage when the arms bend the monster (most have 100 health). Also stuns it.");

            RobinCienCharges = c.Bind("RobinCienFleur", "Charges", 2, "Max charges.");
            RobinCienRecharge = c.Bind("RobinCienFleur", "RechargeSeconds", 28f, "Seconds for a charge to come back.");
            RobinCienRange = c.Bind("RobinCienFleur", "Range", 25f, "How far away the monster can be (meters).");
            RobinCienSeconds = c.Bind("RobinCienFleur", "Seconds", 6f, "How long the arms hold the monster still (it can't move or attack).");

            RobinOjosCharges = c.Bind("RobinOjosFleur", "Charges", 2, "Max charges.");
            RobinOjosRecharge = c.Bind("RobinOjosFleur", "RechargeSeconds", 35f, "Seconds for a charge to come back.");
            RobinOjosRange = c.Bind("RobinOjosFleur", "Range", 30f, "How far away the eye can sprout (meters). Walls stop it.");
            RobinOjosSeconds = c.Bind("RobinOjosFleur", "Seconds", 10f, "How long the eye stays open.");
            RobinOjosRevealRadius = c.Bind("RobinOjosFleur", "RevealRadius", 18f, "Monsters this close to the eye show through walls for the whole team (meters).");
            // A bool entry under "ShowView", while the field name says Picture. The file key and
            // the field name are independent, so code reads the field and players edit the key.
            RobinOjosPicture = c.Bind("RobinOjosFleur", "ShowView", true, "Show what the eye sees in a corner of your screen.");

            RobinAlasCharges = c.Bind("RobinAlas", "Charges", 1, "Max charges.");
            RobinAlasRecharge = c.Bind("RobinAlas", "RechargeSeconds", 80f, "Seconds for a charge to come back.");
            RobinAlasSeconds = c.Bind("RobinAlas", "Seconds", 20f, "How long you can glide.");
            RobinAlasSpeed = c.Bind("RobinAlas", "Speed", 8f, "Gliding speed (meters per second). Glide where you look; jump climbs, crouch dives.");
            // The climb speed is a separate float from the glide speed, so both can be tuned
            // apart. The Flying Car's "ClimbSpeed" has the same key name, kept apart by its
            // section.
            RobinAlasClimb = c.Bind("RobinAlas", "ClimbSpeed", 3f, "Up/down speed while holding jump or crouch (meters per second).");

            RobinManoCharges = c.Bind("RobinGigantescoMano", "Charges", 1, "Max charges.");
            RobinManoRecharge = c.Bind("RobinGigantescoMano", "RechargeSeconds", 150f, "Seconds for the charge to come back.");
            RobinManoRange = c.Bind("RobinGigantescoMano", "Range", 30f, "How far away the hands can crash down (meters).");
            RobinManoDelay = c.Bind("RobinGigantescoMano", "DelaySeconds", 0.9f, "Seconds for the hands to rise before they slam down.");
            RobinManoRadius = c.Bind("RobinGigantescoMano", "Radius", 6f, "Size of the crash (meters).");
            RobinManoEnemyDamage = c.Bind("RobinGigantescoMano", "EnemyDamage", 120, "Damage to monsters caught under the hands. Also stuns them.");
            RobinManoPlayerDamage = c.Bind("RobinGigantescoMano", "PlayerDamage", 40, "Damage to other players when FriendlyFire is on (never you).");
            RobinManoPropDamage = c.Bind("RobinGigantescoMano", "PropDamage", 200, "Damage to breakable objects caught under the hands.");
            // Closes the Robin set. The hidden spell's phrase was bound above under
            // "Incantations", so hiding it does not remove that entry.
            RobinManoSecret = c.Bind("RobinGigantescoMano", "Secret", true, "Hide Gigante Mano from the wand's spell list (it still works by voice).");
        }

        /// <summary>
        /// Binds the Ron's Broken Wand entries, with the same layout as the other three methods. It
        /// has more tuning values per spell, including backfire values for one spell and bool
        /// toggles for another.
        /// </summary>
        static void BindRonBroken(ConfigFile c)
        {
            RonBrokenWandName = c.Bind("RonBrokenWand", "WandName", "Ron's Broken Wand", "Name shown in the shop and when holding the wand.");
            RonBrokenSlugsPhrase = c.Bind("Incantations", "RonBrokenEatSlugs", "EAT SLUGS | EAT SLUG", "Ron's Broken Wand spell. Say 'eat slugs'. Separate alternatives with |. Restart the game after changing.");
            RonBrokenCheckmatePhrase = c.Bind("Incantations", "RonBrokenCheckmate", "CHECKMATE | CHECK MATE", "Ron's Broken Wand spell. Say 'checkmate'. Separate alternatives with |. Restart the game after changing.");
            // The first alternative is spelled out in separate words, as the description's note on
            // 'deluminator' suggests, and the second is an ordinary phrase. Both sit in one
            // string.
            RonBrokenDeluminatorPhrase = c.Bind("Incantations", "RonBrokenDeluminator", "DE LUMEN ATE OR | PUT OUT THE LIGHTS", "Ron's Broken Wand spell. Say 'deluminator'. Separate alternatives with |. Restart the game after changing.");
            RonBrokenSpidersPhrase = c.Bind("Incantations", "RonBrokenWhySpiders", "WHY SPIDERS | FOLLOW THE SPIDERS", "Ron's Broken Wand spell. Say 'why spiders'. Separate alternatives with |. Restart the game after changing.");
            RonBrokenCarPhrase = c.Bind("Incantations", "RonBrokenFlyingCar", "FLYING CAR | FLYING FORD", "Secret Ron's Broken Wand spell. Say 'flying car'. Separate alternatives with |. Restart the game after changing.");

            RonBrokenSlugsCharges = c.Bind("RonBrokenEatSlugs", "Charges", 2, "Max charges.");
            RonBrokenSlugsRecharge = c.Bind("RonBrokenEatSlugs", "RechargeSeconds", 15f, "Seconds for each charge to come back.");
            RonBrokenSlugsRange = c.Bind("RonBrokenEatSlugs", "Range", 25f, "How far the slugs fly (meters).");
            // A float read as a probability between 0 and 1. The string overload of Bind sets no
            // range, so a hand-edited 1.5 or -0.2 is stored exactly as typed.
            RonBrokenSlugsBackfireChance = c.Bind("RonBrokenEatSlugs", "BackfireChance", 0.5f, "Chance (0 to 1) that the broken wand backfires and you cough up slugs instead.");
            // The number of hits is an int, and the damage per hit is a separate int. Per the
            // descriptions, the defaults of 3 hits of 15 give a monster up to 45 damage in total
            // from one cast.
            RonBrokenSlugsHits = c.Bind("RonBrokenEatSlugs", "Hits", 3, "How many clumps of slugs hit the target.");
            RonBrokenSlugsDamage = c.Bind("RonBrokenEatSlugs", "DamagePerHit", 15, "Damage each clump does to a monster.");
            RonBrokenSlugsPlayerDamage = c.Bind("RonBrokenEatSlugs", "PlayerDamagePerHit", 5, "Damage each clump does to another player when FriendlyFire is on.");
            RonBrokenSlugsStickSeconds = c.Bind("RonBrokenEatSlugs", "StuckSeconds", 2f, "How long a slimed monster is stuck in place.");
            // The damage the caster takes on a backfire is an int, separate from the chance above.
            // The "never below 1" limit is in its description. Nothing in the binding enforces it.
            RonBrokenSlugsBackfireDamage = c.Bind("RonBrokenEatSlugs", "BackfireDamage", 5, "Health you lose when it backfires (never below 1).");
            RonBrokenSlugsBackfireSeconds = c.Bind("RonBrokenEatSlugs", "BackfireSeconds", 3f, "How long you cough up slugs.");

            RonBrokenCheckmateCharges = c.Bind("RonBrokenCheckmate", "Charges", 1, "Max charges.");
            RonBrokenCheckmateRecharge = c.Bind("RonBrokenCheckmate", "RechargeSeconds", 25f, "Seconds for the charge to come back.");
            RonBrokenCheckmateDistance = c.Bind("RonBrokenCheckmate", "Distance", 18f, "How far the stone knight charges (meters). It stops at walls.");
            RonBrokenCheckmateSpeed = c.Bind("RonBrokenCheckmate", "Speed", 9f, "How fast it charges (meters per second).");
            // According to its description, this width is measured on each side, so the default of
            // 1.2 describes a path about 2.4 meters across. The Rengoku widths have no such
            // per-side note.
            RonBrokenCheckmateWidth = c.Bind("RonBrokenCheckmate", "Width", 1.2f, "How wide a path it smashes (meters, each side).");
            RonBrokenCheckmateEnemyDamage = c.Bind("RonBrokenCheckmate", "EnemyDamage", 60, "Damage to monsters it runs into.");
            RonBrokenCheckmatePlayerDamage = c.Bind("RonBrokenCheckmate", "PlayerDamage", 20, "Damage to other players when FriendlyFire is on.");
            RonBrokenCheckmatePropDamage = c.Bind("RonBrokenCheckmate", "PropDamage", 200, "Damage to breakable objects it runs into.");
            RonBrokenCheckmateForce = c.Bind("RonBrokenCheckmate", "Force", 12f, "How hard it knocks things aside.");

            RonBrokenDeluminatorCharges = c.Bind("RonBrokenDeluminator", "Charges", 1, "Max charges.");
            RonBrokenDeluminatorRecharge = c.Bind("RonBrokenDeluminator", "RechargeSeconds", 60f, "Seconds for the charge to come back.");
            RonBrokenDeluminatorDarkSeconds = c.Bind("RonBrokenDeluminator", "DarkSeconds", 6f, "How long monsters lose track of you after you pull the light out.");
            // This one entry covers two stages in its description: how long the light floats, and
            // a free second cast that sends it off. "SearchRange" below belongs to that second
            // stage.
            RonBrokenDeluminatorOrbSeconds = c.Bind("RonBrokenDeluminator", "OrbSeconds", 30f, "How long the released light floats along its way. Saying Deluminator again (free) releases it toward the nearest unopened chest, loose loot or the exit.");
            RonBrokenDeluminatorSearchRange = c.Bind("RonBrokenDeluminator", "SearchRange", 60f, "How far the released light looks for a chest or loot before heading for the exit (meters).");

            RonBrokenSpidersCharges = c.Bind("RonBrokenWhySpiders", "Charges", 1, "Max charges.");
            RonBrokenSpidersRecharge = c.Bind("RonBrokenWhySpiders", "RechargeSeconds", 45f, "Seconds for the charge to come back.");
            RonBrokenSpidersRange = c.Bind("RonBrokenWhySpiders", "Range", 40f, "How far the spiders look for a monster (meters).");
            RonBrokenSpidersMarkSeconds = c.Bind("RonBrokenWhySpiders", "MarkSeconds", 15f, "How long the monster stays marked for the whole team (seen through walls).");
            RonBrokenSpidersSpeed = c.Bind("RonBrokenWhySpiders", "SpiderSpeed", 7f, "How fast the spiders run (meters per second).");

            RonBrokenCarCharges = c.Bind("RonBrokenFlyingCar", "Charges", 1, "Max charges.");
            // The secret spells for three of the wands default to 150 or 160 seconds of recharge
            // with 1 charge. These are only defaults here, and a saved value in the file takes
            // their place.
            RonBrokenCarRecharge = c.Bind("RonBrokenFlyingCar", "RechargeSeconds", 150f, "Seconds for the charge to come back.");
            RonBrokenCarSeconds = c.Bind("RonBrokenFlyingCar", "Seconds", 8f, "How long you ride the flying car.");
            RonBrokenCarSpeed = c.Bind("RonBrokenFlyingCar", "Speed", 16f, "How fast it flies (meters per second). It goes where you look; jump climbs, crouch dives.");
            RonBrokenCarClimb = c.Bind("RonBrokenFlyingCar", "ClimbSpeed", 6f, "Up/down speed while holding jump or crouch (meters per second).");
            RonBrokenCarRadius = c.Bind("RonBrokenFlyingCar", "SmashRadius", 1.8f, "How close something must be to the car to get smashed (meters).");
            // Its description mentions a repeat limit of half a second. That interval is not a
            // setting and is not bound here.
            RonBrokenCarEnemyDamage = c.Bind("RonBrokenFlyingCar", "EnemyDamage", 45, "Damage to monsters the car rams (at most once every half second each).");
            RonBrokenCarPlayerDamage = c.Bind("RonBrokenFlyingCar", "PlayerDamage", 15, "Damage to other players it rams when FriendlyFire is on.");
            RonBrokenCarPropDamage = c.Bind("RonBrokenFlyingCar", "PropDamage", 200, "Damage to breakable objects it rams.");
            // A bool toggle for the camera, stored in the same section as the car's tuning
            // numbers, next to its "Secret" flag.
            RonBrokenCarThirdPerson = c.Bind("RonBrokenFlyingCar", "ThirdPersonCamera", true, "Switch to the third-person camera while riding.");
            // The last binding in this method. Each of the four wands ends with a bool "Secret"
            // entry for its hidden spell, each defaulting to true.
            RonBrokenCarSecret = c.Bind("RonBrokenFlyingCar", "Secret", true, "Hide Flying Car from the wand's spell list (it still works by voice).");
        }
    }
}
