/*
 * Declares the mod's user settings for dungeon loot and for five wands by binding entries into one
 * BepInEx ConfigFile and storing each returned ConfigEntry in a static field of the partial Cfg
 * class. Each Bind method takes the same ConfigFile and follows one layout: a display name, spoken
 * phrases in the shared "Incantations" section, then a section per spell with its charges,
 * recharge time and tuning numbers. The fifth spell of each wand also gets a Secret flag.
 * ConfigEntry is a class, so every field assigned here stays null until its Bind method has run,
 * and the methods must be called before anything reads these fields.
 */
using System;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using Mirror;

namespace JujutsuWand
{
    internal static partial class Cfg
    {
        /// <summary>
        /// Binds the three "MapLoot" settings. ConfigFile.Bind keeps a value already saved in the
        /// file under the same section and key, and writes the default only when none exists, so
        /// editing a default here leaves existing players' files unchanged.
        /// </summary>
        static void BindLoot(ConfigFile c)
        {
            LootEnabled = c.Bind("MapLoot", "Enabled", true,
                "Host only. Some of the stronger custom wands can turn up in the dungeon, in the places the game's own wands do (chests and other loot spots).");
            // Stored as one raw string rather than a list, so the config file accepts any text.
            // The description gives the short names and says they are separated by commas; nothing
            // in this method checks the names.
            LootWands = c.Bind("MapLoot", "Wands", "Jujutsu, Kakashi, Naruto, Sasuke, Bleach, Megumi, Yuta, Jogo",
                "Host only. Custom wands that can be found in the dungeon, separated by commas, by their short names: Jujutsu, Ron (the Potter Wand; Potter works too), Pookachee, Crackwand, Naruto, Bleach, Nen, Sasuke, Pokeyman2, Transmutation, Shadow Magician, Sakura, Kakashi, Sai, Yamato, Jiraiya, Orochimaru, Gaara, Deidara, Megumi, Yuta, Jogo, Dagon.");
            // A float entry whose description defines 0 as never and 1 as always. At the default
            // 0.35, that description means roughly 35 of every 100 game wands from loot spots
            // would be swapped for one of the listed custom wands.
            LootChance = c.Bind("MapLoot", "Chance", 0.35f,
                "Host only. When a loot spot in the dungeon gives one of the game's wands, the chance it's one of the wands above instead (0 = never, 1 = always).");
        }

        /// <summary>
        /// Binds every Lucario Wand setting: the display name, five phrases in "Incantations", and
        /// one section for each of the five spells. Section and key strings are what a user sees in
        /// the config file; renaming either makes BepInEx treat it as a new setting, and the value
        /// saved under the old name is no longer read.
        /// </summary>
        static void BindLucario(ConfigFile c)
        {
            // Per its description, this text appears in the shop and while the wand is held; it is
            // an ordinary string entry with no length or content check here.
            LucarioWandName = c.Bind("LucarioWand", "WandName", "Lucario Wand", "Name shown in the shop and when holding the wand.");

            // "Incantations" is a section shared by all five wand methods in this file, so each
            // key carries the wand's name as a prefix to stay distinct within it. The default
            // holds two alternatives split by the | character, as the description tells users to
            // write them.
            LucarioSpherePhrase = c.Bind("Incantations", "LucarioAuraSphere",
                "AURA SPHERE | AURA BALL", "Lucario Wand. Say 'aura sphere'. Separate alternatives with |. Restart the game after changing.");
            LucarioPalmPhrase = c.Bind("Incantations", "LucarioForcePalm",
                "FORCE PALM | PALM STRIKE", "Lucario Wand. Say 'force palm' up close. Restart the game after changing.");
            LucarioSpeedPhrase = c.Bind("Incantations", "LucarioExtremeSpeed",
                "EXTREME SPEED | MAX SPEED", "Lucario Wand. Say 'extreme speed' facing where to dash. Restart the game after changing.");
            LucarioDetectPhrase = c.Bind("Incantations", "LucarioDetect",
                "DETECT | PERFECT DODGE", "Lucario Wand. Say 'detect'. Restart the game after changing.");
            // The fifth phrase of each wand is described as a secret spell; its visibility in the
            // spell list is controlled separately by the matching Secret entry at the end of its
            // section.
            LucarioStaffPhrase = c.Bind("Incantations", "LucarioAuraStaff",
                "AURA STAFF | STAFF OF AURA", "Secret Lucario Wand spell. Say 'aura staff'. Restart the game after changing.");
            // The type of each entry comes from its default literal: 2 makes a ConfigEntry<int>
            // and 18.0f a ConfigEntry<float>. Changing a literal's kind, such as 2 to 2.0f,
            // changes the entry's type, and the field it is assigned to must have the same type or
            // the line no longer compiles.
            LucarioSphereCharges = c.Bind("LucarioAuraSphere", "Charges", 2, "Max charges.");
            LucarioSphereRecharge = c.Bind("LucarioAuraSphere", "RechargeSeconds", 18.0f, "Seconds for a charge to come back.");
            // Range and Speed are separate floats; at the defaults, a target at the full 30 meters
            // takes about 30 / 16 ≈ 1.9 seconds to reach at 16 meters per second.
            LucarioSphereRange = c.Bind("LucarioAuraSphere", "Range", 30.0f, "How far away it finds a monster (meters). It homes in and never misses.");
            LucarioSphereSpeed = c.Bind("LucarioAuraSphere", "Speed", 16.0f, "How fast it flies (meters per second).");
            LucarioSphereEnemyDamage = c.Bind("LucarioAuraSphere", "EnemyDamage", 60, "Damage to the monster it hits.");
            // Enemy, player and prop damage are bound as three separate ints for each attacking
            // spell here, so each can be tuned without affecting the others.
            LucarioSpherePlayerDamage = c.Bind("LucarioAuraSphere", "PlayerDamage", 25, "Damage to other players when FriendlyFire is on (with no monster, it flies straight).");
            LucarioSpherePropDamage = c.Bind("LucarioAuraSphere", "PropDamage", 80, "Damage to breakable objects where it bursts.");

            LucarioPalmCharges = c.Bind("LucarioForcePalm", "Charges", 2, "Max charges.");
            LucarioPalmRecharge = c.Bind("LucarioForcePalm", "RechargeSeconds", 15.0f, "Seconds for a charge to come back.");
            // Reach is a float distance in meters; the description says the target must be at
            // least this close for the palm to land.
            LucarioPalmReach = c.Bind("LucarioForcePalm", "Reach", 3.5f, "How close the target must be (meters).");
            LucarioPalmEnemyDamage = c.Bind("LucarioForcePalm", "EnemyDamage", 45, "Damage to the monster.");
            LucarioPalmPlayerDamage = c.Bind("LucarioForcePalm", "PlayerDamage", 20, "Damage to other players when FriendlyFire is on.");
            LucarioPalmPropDamage = c.Bind("LucarioForcePalm", "PropDamage", 120, "Damage to breakable objects.");
            LucarioPalmForce = c.Bind("LucarioForcePalm", "Force", 22.0f, "How hard it throws.");
            // Stun time is a float in seconds; the description says it starts after the thrown
            // monster lands, not when it is hit.
            LucarioPalmStunSeconds = c.Bind("LucarioForcePalm", "StunSeconds", 2.0f, "How long the monster stays stunned after it lands.");

            LucarioSpeedCharges = c.Bind("LucarioExtremeSpeed", "Charges", 2, "Max charges.");
            LucarioSpeedRecharge = c.Bind("LucarioExtremeSpeed", "RechargeSeconds", 25.0f, "Seconds for a charge to come back.");
            LucarioSpeedDistance = c.Bind("LucarioExtremeSpeed", "Distance", 10.0f, "How far you dash (meters). Walls stop you.");
            LucarioSpeedEnemyDamage = c.Bind("LucarioExtremeSpeed", "EnemyDamage", 35, "Damage to monsters you pass.");
            // The only damage entry in this method whose default is 0, so passing other players
            // with Extreme Speed deals nothing unless the user raises it.
            LucarioSpeedPlayerDamage = c.Bind("LucarioExtremeSpeed", "PlayerDamage", 0, "Damage to other players you pass when FriendlyFire is on.");
            LucarioSpeedPropDamage = c.Bind("LucarioExtremeSpeed", "PropDamage", 60, "Damage to breakable objects you pass.");

            // Detect keeps one charge; with its 35-second recharge and 5-second window, a user is
            // on guard for at most about 5 of every 35 seconds.
            LucarioDetectCharges = c.Bind("LucarioDetect", "Charges", 1, "Max charges.");
            LucarioDetectRecharge = c.Bind("LucarioDetect", "RechargeSeconds", 35.0f, "Seconds for the charge to come back.");
            LucarioDetectSeconds = c.Bind("LucarioDetect", "Seconds", 5.0f, "How long you're on guard. The first hit in that time does nothing at all.");

            LucarioStaffCharges = c.Bind("LucarioAuraStaff", "Charges", 1, "Max charges.");
            LucarioStaffRecharge = c.Bind("LucarioAuraStaff", "RechargeSeconds", 120.0f, "Seconds for the charge to come back.");
            LucarioStaffSeconds = c.Bind("LucarioAuraStaff", "Seconds", 6.0f, "How long the staff spins around you.");
            LucarioStaffRadius = c.Bind("LucarioAuraStaff", "Radius", 3.0f, "How far the staff reaches (meters).");
            // Worked from the defaults and the description: about three hits a second for 6
            // seconds is roughly 18 hits, so a monster staying within 3 meters for the whole spin
            // could take about 18 × 30 = 540 damage.
            LucarioStaffEnemyDamage = c.Bind("LucarioAuraStaff", "EnemyDamage", 30, "Damage to each monster in reach, about three times a second.");
            LucarioStaffPlayerDamage = c.Bind("LucarioAuraStaff", "PlayerDamage", 8, "Damage to other players in reach when FriendlyFire is on.");
            LucarioStaffPropDamage = c.Bind("LucarioAuraStaff", "PropDamage", 100, "Damage to breakable objects in reach.");
            LucarioStaffForce = c.Bind("LucarioAuraStaff", "Force", 10.0f, "How hard the staff knocks things away.");
            // A bool entry defaulting to true. The description says hiding affects only the spell
            // list and the spell still answers to its phrase.
            LucarioStaffSecret = c.Bind("LucarioAuraStaff", "Secret", true,
                "Hide Aura Staff from the wand's spell list (it still works by voice).");
        }

        /// <summary>
        /// Binds every Luck Wand setting in the same layout as the Lucario method: name, five
        /// phrases in "Incantations", then one section per spell ending with a Secret flag.
        /// </summary>
        static void BindLuck(ConfigFile c)
        {
            LuckWandName = c.Bind("LuckWand", "WandName", "Luck Wand", "Name shown in the shop and when holding the wand.");

            LuckOrbPhrase = c.Bind("Incantations", "LuckCrumblingOrb",
                "THUNDER CRUMBLING ORB | CRUMBLING ORB", "Luck Wand. Say 'thunder crumbling orb'. Separate alternatives with |. Restart the game after changing.");
            LuckGlovesPhrase = c.Bind("Incantations", "LuckThunderGloves",
                "THUNDER GOD GLOVES | THUNDER GLOVES", "Luck Wand. Say 'thunder god gloves'. Restart the game after changing.");
            LuckChainsPhrase = c.Bind("Incantations", "LuckThunderChains",
                "THUNDER CHAINS | LIGHTNING CHAINS", "Luck Wand. Say 'thunder chains'. Restart the game after changing.");
            LuckBootsPhrase = c.Bind("Incantations", "LuckThunderBoots",
                "THUNDER GOD BOOTS | THUNDER BOOTS", "Luck Wand. Say 'thunder god boots'. Restart the game after changing.");
            LuckRoarPhrase = c.Bind("Incantations", "LuckThunderRoar",
                "THUNDER GOD ROAR | THUNDER ROAR", "Secret Luck Wand spell. Say 'thunder god roar'. Restart the game after changing.");

            LuckOrbCharges = c.Bind("LuckCrumblingOrb", "Charges", 2, "Max charges.");
            // The description notes each used charge recharges on its own, so with 2 charges both
            // can be spent and then return one after another.
            LuckOrbRecharge = c.Bind("LuckCrumblingOrb", "RechargeSeconds", 18.0f, "Seconds for each used charge to come back.");
            LuckOrbRange = c.Bind("LuckCrumblingOrb", "Range", 30.0f, "How far the orb flies (meters). It bursts on the first thing it hits.");
            LuckOrbSpeed = c.Bind("LuckCrumblingOrb", "Speed", 25.0f, "How fast it flies (meters per second).");
            // The key is "BlastRadius" while the field is named LuckOrbRadius; the key is what
            // appears in the file, and the field name can change without affecting saved values.
            LuckOrbRadius = c.Bind("LuckCrumblingOrb", "BlastRadius", 3.0f, "Size of the burst (meters).");
            LuckOrbEnemyDamage = c.Bind("LuckCrumblingOrb", "EnemyDamage", 70, "Damage to monsters in the burst.");
            // The description says the caster is never hit by the burst even with FriendlyFire on;
            // this value applies only to other players.
            LuckOrbPlayerDamage = c.Bind("LuckCrumblingOrb", "PlayerDamage", 25, "Damage to other players in the burst when FriendlyFire is on (never you).");
            LuckOrbPropDamage = c.Bind("LuckCrumblingOrb", "PropDamage", 120, "Damage to objects in the burst.");

            LuckGlovesCharges = c.Bind("LuckThunderGloves", "Charges", 2, "Max charges.");
            LuckGlovesRecharge = c.Bind("LuckThunderGloves", "RechargeSeconds", 20.0f, "Seconds for each used charge to come back.");
            // Punch count is an int and spacing a float; at the defaults, six punches 0.18 seconds
            // apart span about a second, and a monster hit by all six takes 6 × 15 = 90 damage.
            LuckGlovesPunches = c.Bind("LuckThunderGloves", "Punches", 6, "How many lightning punches in the flurry.");
            LuckGlovesPunchEvery = c.Bind("LuckThunderGloves", "PunchEverySeconds", 0.18f, "Time between punches.");
            LuckGlovesReach = c.Bind("LuckThunderGloves", "Reach", 3.2f, "How far in front of you each punch reaches (meters).");
            LuckGlovesEnemyDamage = c.Bind("LuckThunderGloves", "EnemyDamage", 15, "Damage to each monster per punch.");
            LuckGlovesPlayerDamage = c.Bind("LuckThunderGloves", "PlayerDamage", 5, "Damage to other players per punch when FriendlyFire is on.");
            LuckGlovesPropDamage = c.Bind("LuckThunderGloves", "PropDamage", 40, "Damage to objects per punch.");

            LuckChainsCharges = c.Bind("LuckThunderChains", "Charges", 1, "Max charges.");
            // Per the description, casting with no monster nearby returns the charge, so a wasted
            // cast does not start the 35-second wait.
            LuckChainsRecharge = c.Bind("LuckThunderChains", "RechargeSeconds", 35.0f, "Seconds for the charge to come back. No monster near gives the charge back.");
            LuckChainsRange = c.Bind("LuckThunderChains", "Range", 25.0f, "How far away you can aim the chains (meters).");
            LuckChainsRadius = c.Bind("LuckThunderChains", "Radius", 10.0f, "Monsters this close to where you aim get chained (meters).");
            // The key is "MaxMonsters" while the field is LuckChainsTargets. With the defaults, up
            // to 5 monsters within 10 meters of the aim point, itself up to 25 meters away, can be
            // chained at once.
            LuckChainsTargets = c.Bind("LuckThunderChains", "MaxMonsters", 5, "The most monsters one cast chains.");
            LuckChainsSeconds = c.Bind("LuckThunderChains", "Seconds", 5.0f, "How long the chains hold them.");
            LuckChainsEnemyDamage = c.Bind("LuckThunderChains", "EnemyDamage", 10, "Damage to each chained monster.");

            LuckBootsCharges = c.Bind("LuckThunderBoots", "Charges", 1, "Max charges.");
            LuckBootsRecharge = c.Bind("LuckThunderBoots", "RechargeSeconds", 45.0f, "Seconds for the charge to come back.");
            LuckBootsSeconds = c.Bind("LuckThunderBoots", "Seconds", 15.0f, "How long you're lightning-fast (with endless stamina).");
            // A plain multiplier: 2.0 doubles movement speed for the 15 seconds set just above,
            // and 1.0 would leave speed unchanged.
            LuckBootsSpeed = c.Bind("LuckThunderBoots", "SpeedMultiplier", 2.0f, "How much faster you move (2 = twice as fast).");

            LuckRoarCharges = c.Bind("LuckThunderRoar", "Charges", 1, "Max charges.");
            LuckRoarRecharge = c.Bind("LuckThunderRoar", "RechargeSeconds", 140.0f, "Seconds for the charge to come back.");
            LuckRoarSeconds = c.Bind("LuckThunderRoar", "Seconds", 6.0f, "How long the storm rages around you.");
            LuckRoarRadius = c.Bind("LuckThunderRoar", "Radius", 14.0f, "Lightning strikes monsters this close to you (meters).");
            // Worked from the defaults: 6 seconds of storm with a strike every 0.45 seconds gives
            // about 13 strikes, up to about 13 × 35 = 455 damage if each one hits the same
            // monster.
            LuckRoarStrikeEvery = c.Bind("LuckThunderRoar", "StrikeEverySeconds", 0.45f, "Time between lightning strikes.");
            LuckRoarEnemyDamage = c.Bind("LuckThunderRoar", "EnemyDamage", 35, "Damage of each strike.");
            // Same Secret pattern as the other wands: true keeps Thunder God's Roar out of the
            // spell list while its phrase still works.
            LuckRoarSecret = c.Bind("LuckThunderRoar", "Secret", true,
                "Hide Thunder God's Roar from the wand's spell list (it still works by voice).");
        }

        /// <summary>
        /// Binds every Luffy Wand setting in the same layout: name, five phrases in "Incantations",
        /// then one section per spell with its numbers.
        /// </summary>
        static void BindLuffy(ConfigFile c)
        {
            LuffyWandName = c.Bind("LuffyWand", "WandName", "Luffy Wand", "Name shown in the shop and when holding the wand.");

            LuffyPistolPhrase = c.Bind("Incantations", "LuffyGumGumPistol",
                "GUM GUM PISTOL | RUBBER PISTOL", "Luffy Wand. Say 'gum-gum pistol'. Separate alternatives with |. Restart the game after changing.");
            LuffyGatlingPhrase = c.Bind("Incantations", "LuffyGumGumGatling",
                "GUM GUM GATLING | RUBBER GATLING", "Luffy Wand. Say 'gum-gum gatling'. Restart the game after changing.");
            LuffyRocketPhrase = c.Bind("Incantations", "LuffyGumGumRocket",
                "GUM GUM ROCKET | RUBBER ROCKET", "Luffy Wand. Say 'gum-gum rocket'. Restart the game after changing.");
            LuffyBalloonPhrase = c.Bind("Incantations", "LuffyGumGumBalloon",
                "GUM GUM BALLOON | RUBBER BALLOON", "Luffy Wand. Say 'gum-gum balloon'. Restart the game after changing.");
            LuffyGearPhrase = c.Bind("Incantations", "LuffyGearSecond",
                "GEAR SECOND | GEAR TWO", "Secret Luffy Wand spell. Say 'gear second'. Restart the game after changing.");

            // Gum Gum Pistol is the only spell in this file with a default of 3 charges; each used
            // charge comes back on its own after 15 seconds.
            LuffyPistolCharges = c.Bind("LuffyGumGumPistol", "Charges", 3, "Max charges.");
            LuffyPistolRecharge = c.Bind("LuffyGumGumPistol", "RechargeSeconds", 15.0f, "Seconds for each used charge to come back.");
            // At the defaults, the fist reaches its full 15 meters in 15 / 45 ≈ 0.33 seconds.
            LuffyPistolRange = c.Bind("LuffyGumGumPistol", "Range", 15.0f, "How far your arm stretches (meters).");
            LuffyPistolSpeed = c.Bind("LuffyGumGumPistol", "Speed", 45.0f, "How fast the fist flies out (meters per second).");
            LuffyPistolEnemyDamage = c.Bind("LuffyGumGumPistol", "EnemyDamage", 70, "Damage to a monster the fist hits (also stuns and throws it).");
            LuffyPistolPlayerDamage = c.Bind("LuffyGumGumPistol", "PlayerDamage", 25, "Damage to another player it hits when FriendlyFire is on.");
            LuffyPistolPropDamage = c.Bind("LuffyGumGumPistol", "PropDamage", 150, "Damage to a breakable object it hits.");
            LuffyPistolForce = c.Bind("LuffyGumGumPistol", "Force", 22.0f, "How hard the fist throws what it hits.");

            LuffyGatlingCharges = c.Bind("LuffyGumGumGatling", "Charges", 2, "Max charges.");
            LuffyGatlingRecharge = c.Bind("LuffyGumGumGatling", "RechargeSeconds", 25.0f, "Seconds for each used charge to come back.");
            LuffyGatlingSeconds = c.Bind("LuffyGumGumGatling", "Seconds", 1.5f, "How long the barrage of punches lasts.");
            // These keys read "SecondsBetweenPunches" and "EnemyDamagePerPunch", unlike the Luck
            // gloves' "PunchEverySeconds" and "EnemyDamage". Worked from the defaults: 1.5 seconds
            // at one punch every 0.1 seconds is about 15 punches, so a monster caught in all of
            // them takes about 15 × 7 = 105 damage.
            LuffyGatlingPunchEvery = c.Bind("LuffyGumGumGatling", "SecondsBetweenPunches", 0.1f, "Time between punches (each punch hits everything in front of you).");
            LuffyGatlingReach = c.Bind("LuffyGumGumGatling", "Reach", 7.0f, "How far the punches reach (meters).");
            // Width is given as a radius, so at 1.3 meters the barrage covers about 2.6 meters
            // across over its 7-meter reach.
            LuffyGatlingWidth = c.Bind("LuffyGumGumGatling", "Width", 1.3f, "How wide the barrage is (radius, meters).");
            LuffyGatlingEnemyDamage = c.Bind("LuffyGumGumGatling", "EnemyDamagePerPunch", 7, "Damage to each monster in front of you, per punch.");
            LuffyGatlingPlayerDamage = c.Bind("LuffyGumGumGatling", "PlayerDamagePerPunch", 2, "Damage to other players in front of you per punch when FriendlyFire is on.");
            LuffyGatlingPropDamage = c.Bind("LuffyGumGumGatling", "PropDamagePerPunch", 25, "Damage to breakable objects in front of you, per punch.");

            LuffyRocketCharges = c.Bind("LuffyGumGumRocket", "Charges", 2, "Max charges.");
            // Per the description, casting with nothing to grab returns the charge, so a missed
            // Rocket does not cost its 30-second wait.
            LuffyRocketRecharge = c.Bind("LuffyGumGumRocket", "RechargeSeconds", 30.0f, "Seconds for each used charge to come back. Nothing to grab gives the charge back.");
            LuffyRocketRange = c.Bind("LuffyGumGumRocket", "Range", 30.0f, "How far your arms can stretch to grab a wall, ledge or ceiling (meters).");
            // At the defaults, a sling to a point 30 meters away takes about 30 / 26 ≈ 1.2
            // seconds.
            LuffyRocketSpeed = c.Bind("LuffyGumGumRocket", "Speed", 26.0f, "How fast you sling yourself there (meters per second).");

            LuffyBalloonCharges = c.Bind("LuffyGumGumBalloon", "Charges", 1, "Max charges.");
            LuffyBalloonRecharge = c.Bind("LuffyGumGumBalloon", "RechargeSeconds", 45.0f, "Seconds for the charge to come back.");
            // The description says every hit on the caster bounces off for the whole 6 seconds;
            // the two bounce entries below set what happens to the attacking monster.
            LuffyBalloonSeconds = c.Bind("LuffyGumGumBalloon", "Seconds", 6.0f, "How long you stay puffed up. Every hit on you bounces off.");
            LuffyBalloonBounceDamage = c.Bind("LuffyGumGumBalloon", "BounceDamage", 25, "Damage to a monster whose attack bounces off you.");
            LuffyBalloonBounceForce = c.Bind("LuffyGumGumBalloon", "BounceForce", 30.0f, "How hard a monster whose attack bounces off you is thrown back.");

            LuffyGearCharges = c.Bind("LuffyGearSecond", "Charges", 1, "Max charges.");
            LuffyGearRecharge = c.Bind("LuffyGearSecond", "RechargeSeconds", 150.0f, "Seconds for the charge to come back.");
            LuffyGearSeconds = c.Bind("LuffyGearSecond", "Seconds", 20.0f, "How long steam pours off you.");
            LuffyGearSpeed = c.Bind("LuffyGearSecond", "SpeedMultiplier", 1.6f, "How much faster you move.");
            // Described as applying to hits on monsters and objects. With the defaults, a
            // 70-damage Pistol would land for 70 × 1.5 = 105 while Gear Second lasts.
            LuffyGearDamage = c.Bind("LuffyGearSecond", "DamageMultiplier", 1.5f, "How much harder your hits land on monsters and objects.");
            LuffyGearSecret = c.Bind("LuffyGearSecond", "Secret", true,
                "Hide Gear Second from the wand's spell list (it still works by voice).");
        }

        /// <summary>
        /// Binds every Lugia Wand setting in the same layout: name, five phrases in "Incantations",
        /// then one section per spell.
        /// </summary>
        static void BindLugia(ConfigFile c)
        {
            LugiaWandName = c.Bind("LugiaWand", "WandName", "Lugia Wand", "Name shown in the shop and when holding the wand.");

            // The default spells the first phrase as two words, "AERO BLAST"; the description
            // gives this as how the spoken word is heard.
            LugiaAeroPhrase = c.Bind("Incantations", "LugiaAeroblast",
                "AERO BLAST | AIR CANNON", "Lugia Wand. Say 'aeroblast' (heard as AERO BLAST). Separate alternatives with |. Restart the game after changing.");
            LugiaWhirlPhrase = c.Bind("Incantations", "LugiaWhirlwind",
                "WHIRLWIND | WHIRL WIND", "Lugia Wand. Say 'whirlwind'. Restart the game after changing.");
            LugiaTailwindPhrase = c.Bind("Incantations", "LugiaTailwind",
                "TAILWIND | TAIL WIND", "Lugia Wand. Say 'tailwind'. Restart the game after changing.");
            LugiaSafeguardPhrase = c.Bind("Incantations", "LugiaSafeguard",
                "SAFEGUARD | SAFE GUARD", "Lugia Wand. Say 'safeguard'. Restart the game after changing.");
            LugiaSkyPhrase = c.Bind("Incantations", "LugiaSkyAttack",
                "SKY ATTACK | SKY DIVE", "Secret Lugia Wand spell. Say 'sky attack'. Restart the game after changing.");

            LugiaAeroCharges = c.Bind("LugiaAeroblast", "Charges", 2, "Max charges.");
            LugiaAeroRecharge = c.Bind("LugiaAeroblast", "RechargeSeconds", 25.0f, "Seconds for each used charge to come back.");
            LugiaAeroRange = c.Bind("LugiaAeroblast", "Range", 30.0f, "How far it flies (meters).");
            LugiaAeroSpeed = c.Bind("LugiaAeroblast", "Speed", 35.0f, "How fast it flies (meters per second).");
            // Aeroblast has two damage tiers: 75 to the monster hit head-on, and 20 to other
            // monsters within the 2.5-meter gust where it lands.
            LugiaAeroEnemyDamage = c.Bind("LugiaAeroblast", "EnemyDamage", 75, "Damage to the monster it hits head-on.");
            LugiaAeroPlayerDamage = c.Bind("LugiaAeroblast", "PlayerDamage", 25, "Damage to another player it hits when FriendlyFire is on.");
            LugiaAeroBlastRadius = c.Bind("LugiaAeroblast", "BlastRadius", 2.5f, "Size of the gust where it lands (meters).");
            LugiaAeroBlastDamage = c.Bind("LugiaAeroblast", "BlastDamage", 20, "Damage to other monsters in the gust.");
            LugiaAeroPropDamage = c.Bind("LugiaAeroblast", "PropDamage", 120, "Damage to objects in the gust.");

            LugiaWhirlCharges = c.Bind("LugiaWhirlwind", "Charges", 1, "Max charges.");
            LugiaWhirlRecharge = c.Bind("LugiaWhirlwind", "RechargeSeconds", 35.0f, "Seconds for the charge to come back.");
            LugiaWhirlRange = c.Bind("LugiaWhirlwind", "Range", 10.0f, "How far in front of you the wind catches monsters (meters).");
            LugiaWhirlAngle = c.Bind("LugiaWhirlwind", "ConeAngle", 75.0f, "How wide the gust is (degrees).");
            // The description promises walls stop the push and monsters land on walkable floor, so
            // 14 meters is the longest push, not a guaranteed one.
            LugiaWhirlDistance = c.Bind("LugiaWhirlwind", "BlowDistance", 14.0f, "How far monsters are blown back (meters; walls stop them, and they always land on walkable floor).");
            LugiaWhirlEnemyDamage = c.Bind("LugiaWhirlwind", "EnemyDamage", 15, "Damage to each monster blown away.");
            LugiaWhirlObjectForce = c.Bind("LugiaWhirlwind", "ObjectForce", 14.0f, "How hard loose objects in the gust are thrown.");

            LugiaTailwindCharges = c.Bind("LugiaTailwind", "Charges", 1, "Max charges.");
            LugiaTailwindRecharge = c.Bind("LugiaTailwind", "RechargeSeconds", 60.0f, "Seconds for the charge to come back.");
            LugiaTailwindSeconds = c.Bind("LugiaTailwind", "Seconds", 15.0f, "How long the wind lasts.");
            // Unlike the Luck and Luffy speed spells, the description says this multiplier applies
            // to the whole team, and stamina does not run out while it lasts.
            LugiaTailwindSpeed = c.Bind("LugiaTailwind", "SpeedMultiplier", 1.5f, "How much faster your whole team moves (and nobody tires) while it lasts.");

            LugiaSafeguardCharges = c.Bind("LugiaSafeguard", "Charges", 1, "Max charges.");
            LugiaSafeguardRecharge = c.Bind("LugiaSafeguard", "RechargeSeconds", 75.0f, "Seconds for the charge to come back.");
            // A single duration entry; the list of effects blocked for the team is only in the
            // description and has no settings of its own here.
            LugiaSafeguardSeconds = c.Bind("LugiaSafeguard", "Seconds", 15.0f, "How long your whole team can't be knocked over or pushed, and shrugs off being frozen in place, zapped, shrunk, turned into something, made dizzy or silenced.");

            LugiaSkyCharges = c.Bind("LugiaSkyAttack", "Charges", 1, "Max charges.");
            LugiaSkyRecharge = c.Bind("LugiaSkyAttack", "RechargeSeconds", 120.0f, "Seconds for the charge to come back.");
            // Per the description, the caster cannot be hurt during this charge-up or the dive
            // that follows, so the protected time is this second plus the dive itself.
            LugiaSkyChargeSeconds = c.Bind("LugiaSkyAttack", "ChargeSeconds", 1.0f, "How long you glow before you dive (you can't be hurt while charging or diving).");
            LugiaSkyDistance = c.Bind("LugiaSkyAttack", "Distance", 16.0f, "How far the dive carries you (meters; walls stop it).");
            // Width is measured on each side of the path, so at 1.4 meters the dive clears a strip
            // about 2.8 meters wide and 16 meters long.
            LugiaSkyWidth = c.Bind("LugiaSkyAttack", "Width", 1.4f, "How wide the dive's path of destruction is (meters, each side).");
            LugiaSkyEnemyDamage = c.Bind("LugiaSkyAttack", "EnemyDamage", 110, "Damage to each monster in the path.");
            LugiaSkyPlayerDamage = c.Bind("LugiaSkyAttack", "PlayerDamage", 30, "Damage to other players in the path when FriendlyFire is on.");
            LugiaSkyPropDamage = c.Bind("LugiaSkyAttack", "PropDamage", 250, "Damage to objects in the path.");
            // Same Secret pattern: true hides Sky Attack from the spell list, and its phrase still
            // casts it.
            LugiaSkySecret = c.Bind("LugiaSkyAttack", "Secret", true,
                "Hide Sky Attack from the wand's spell list (it still works by voice).");
        }

        /// <summary>
        /// Binds every Machamp Wand setting in the same layout: name, five phrases in
        /// "Incantations", then one section per spell ending with the No Guard Secret flag.
        /// </summary>
        static void BindMachamp(ConfigFile c)
        {
            MachampWandName = c.Bind("MachampWand", "WandName", "Machamp Wand", "Name shown in the shop and when holding the wand.");

            MachampPunchPhrase = c.Bind("Incantations", "MachampDynamicPunch",
                "DYNAMIC PUNCH | DYNAMIC FIST", "Machamp Wand. Say 'dynamic punch'. Separate alternatives with |. Restart the game after changing.");
            MachampTossPhrase = c.Bind("Incantations", "MachampSeismicToss",
                "SEISMIC TOSS | SEISMIC THROW", "Machamp Wand. Say 'seismic toss'. Restart the game after changing.");
            MachampBulkPhrase = c.Bind("Incantations", "MachampBulkUp",
                "BULK UP | BULKING UP", "Machamp Wand. Say 'bulk up'. Restart the game after changing.");
            MachampStrengthPhrase = c.Bind("Incantations", "MachampStrength",
                "USE STRENGTH | SUPER STRENGTH", "Machamp Wand. Say 'use strength'. Restart the game after changing.");
            MachampNoGuardPhrase = c.Bind("Incantations", "MachampNoGuard",
                "NO GUARD | NO DEFENSE", "Secret Machamp Wand spell. Say 'no guard'. Restart the game after changing.");

            MachampPunchCharges = c.Bind("MachampDynamicPunch", "Charges", 2, "Max charges.");
            // Per the description, a punch with nothing in reach returns the charge.
            MachampPunchRecharge = c.Bind("MachampDynamicPunch", "RechargeSeconds", 20.0f, "Seconds for each used charge to come back. Nothing in reach gives the charge back.");
            MachampPunchReach = c.Bind("MachampDynamicPunch", "Reach", 3.5f, "How far in front of you the punch lands (meters).");
            // The description notes most monsters have 100 health, so one punch at the default 70
            // leaves such a monster at 30.
            MachampPunchEnemyDamage = c.Bind("MachampDynamicPunch", "EnemyDamage", 70, "Damage to the monster you punch (most have 100 health).");
            MachampPunchPlayerDamage = c.Bind("MachampDynamicPunch", "PlayerDamage", 25, "Damage to another player you punch when FriendlyFire is on.");
            MachampPunchPropDamage = c.Bind("MachampDynamicPunch", "PropDamage", 150, "Damage to an object you punch.");
            // The stun and confusion entries run one after the other per their descriptions: at
            // the defaults, 1.5 seconds dazed in place, then 4 seconds staggering, about 5.5
            // seconds in all.
            MachampPunchStunSeconds = c.Bind("MachampDynamicPunch", "StunSeconds", 1.5f, "How long the punched monster is dazed in place.");
            MachampPunchConfusedSeconds = c.Bind("MachampDynamicPunch", "ConfusedSeconds", 4.0f, "After the daze, how long it staggers about in random directions.");

            MachampTossCharges = c.Bind("MachampSeismicToss", "Charges", 1, "Max charges.");
            MachampTossRecharge = c.Bind("MachampSeismicToss", "RechargeSeconds", 30.0f, "Seconds for the charge to come back. Nothing in reach gives the charge back.");
            MachampTossReach = c.Bind("MachampSeismicToss", "Reach", 4.0f, "How close the monster has to be to grab it (meters).");
            // Height is a float in meters; the description says it stops at the ceiling, so 3.5
            // meters is the most the monster is lifted.
            MachampTossHeight = c.Bind("MachampSeismicToss", "Height", 3.5f, "How high it's hauled up before the slam (meters; stops at the ceiling).");
            MachampTossEnemyDamage = c.Bind("MachampSeismicToss", "EnemyDamage", 90, "Damage to the monster you slam.");
            MachampTossSplashRadius = c.Bind("MachampSeismicToss", "SplashRadius", 3.0f, "Size of the shockwave where it lands (meters).");
            // Splash damage is one value for other monsters and, with FriendlyFire on, players; it
            // is separate from the 90 dealt to the slammed monster.
            MachampTossSplashDamage = c.Bind("MachampSeismicToss", "SplashDamage", 25, "Damage to other monsters in the shockwave (and to players when FriendlyFire is on).");
            MachampTossPropDamage = c.Bind("MachampSeismicToss", "PropDamage", 120, "Damage to objects in the shockwave.");

            MachampBulkCharges = c.Bind("MachampBulkUp", "Charges", 1, "Max charges.");
            MachampBulkRecharge = c.Bind("MachampBulkUp", "RechargeSeconds", 60.0f, "Seconds for the charge to come back.");
            MachampBulkSeconds = c.Bind("MachampBulkUp", "Seconds", 20.0f, "How long it lasts.");
            // A share of damage still taken, not an amount removed: at 0.5 a 40-damage hit becomes
            // 20, and per the description knockback is cut the same way.
            MachampBulkDamageTaken = c.Bind("MachampBulkUp", "DamageTaken", 0.5f, "Share of damage you still take while bulked up (0.5 = half). Knockback is cut the same way.");

            MachampStrengthCharges = c.Bind("MachampStrength", "Charges", 1, "Max charges.");
            MachampStrengthRecharge = c.Bind("MachampStrength", "RechargeSeconds", 50.0f, "Seconds for the charge to come back.");
            MachampStrengthSeconds = c.Bind("MachampStrength", "Seconds", 20.0f, "How long it lasts.");
            // The description says stamina does not run out while it lasts, as with Lugia's
            // Tailwind.
            MachampStrengthSpeed = c.Bind("MachampStrength", "SpeedMultiplier", 1.3f, "How much faster you move (and you never tire) while it lasts.");
            MachampStrengthShove = c.Bind("MachampStrength", "ShoveForce", 9.0f, "How hard you shove objects (heavy ones too) and monsters out of your way.");
            // The key is "ShoveReach" while the field is MachampStrengthReach; objects and
            // monsters within 1.4 meters in front of the caster are shoved at the force set just
            // above.
            MachampStrengthReach = c.Bind("MachampStrength", "ShoveReach", 1.4f, "How close in front of you things get shoved (meters).");

            MachampNoGuardCharges = c.Bind("MachampNoGuard", "Charges", 1, "Max charges.");
            MachampNoGuardRecharge = c.Bind("MachampNoGuard", "RechargeSeconds", 120.0f, "Seconds for the charge to come back.");
            MachampNoGuardSeconds = c.Bind("MachampNoGuard", "Seconds", 20.0f, "How long it lasts.");
            // Per the description, this boosts only Dynamic Punch and Seismic Toss: at 2.0 a
            // 70-damage punch becomes 140 and a 90-damage toss becomes 180, and their reach and
            // aim assist also grow.
            MachampNoGuardDamageMultiplier = c.Bind("MachampNoGuard", "DamageMultiplier", 2.0f, "Dynamic Punch and Seismic Toss hit this many times as hard (and can't miss: their reach and aim assist grow) while it lasts.");
            // The cost side of No Guard: at 2.0 a 25-damage hit on the caster becomes 50 for the
            // 20 seconds it lasts.
            MachampNoGuardDamageTaken = c.Bind("MachampNoGuard", "DamageTakenMultiplier", 2.0f, "You take this many times the damage while it lasts (the price).");
            // The last Secret flag in this file, following the same pattern: true hides No Guard
            // from the spell list, and its phrase still works.
            MachampNoGuardSecret = c.Bind("MachampNoGuard", "Secret", true,
                "Hide No Guard from the wand's spell list (it still works by voice).");
        }
    }
}
