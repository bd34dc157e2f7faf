/*
 * Registers the settings for six wands with BepInEx: Bleach, Nen, Sasuke, Pokeyman2, Transmutation
 * Deluxe and Shadow Magician. Each Bind method takes the shared ConfigFile and stores every
 * ConfigEntry in a static field of the partial Cfg class. Every wand's voice phrases go into one
 * shared "Incantations" section, and its numbers go into one section per spell. BindSasuke also
 * runs migrations: Upgrade compares a saved phrase, normalised by SamePhrase, with earlier
 * defaults and restores the current default when they match. The migrations read
 * SettingsVersion.Value, so SettingsVersion must already be bound before BindSasuke runs.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;

namespace JujutsuWand
{
    internal static partial class Cfg
    {
        /// <summary>
        /// Binds the Bleach Wand's display name, four phrases and the per-spell tuning. The value
        /// type of each default decides the ConfigEntry type, so an int default such as 3 yields
        /// ConfigEntry&lt;int&gt; and 8f yields ConfigEntry&lt;float&gt;, and the receiving fields
        /// must have that type.
        /// </summary>
        private static void BindBleach(ConfigFile c)
        {
            // The wand name lives in its own section, so several wands can all use the key
            // "WandName" without clashing.
            BleachWandName = c.Bind("BleachWand", "WandName", "Bleach Wand", "Name shown in the shop and when holding the wand.");

            // Each wand's phrases share the section "Incantations", so keys there must be unique
            // across all wands. A repeated section and key would resolve to the same stored
            // setting.
            ZabimaruPhrase = c.Bind("Incantations", "RoarZabimaru", "ROAR ZA BEE MARU", "Say 'roar, zabimaru' ('zabimaru' isn't in the speech dictionary, so it's heard as ZA BEE MARU). Separate alternatives with |. Restart the game after changing.");
            FlashStepPhrase = c.Bind("Incantations", "FlashStep", "FLASH STEP", "Say 'flash step'. Restart the game after changing.");
            GetsugaPhrase = c.Bind("Incantations", "GetsugaTensho", "GET SUGA TEN SHOW", "Say 'getsuga tensho' (heard as GET SUGA TEN SHOW). Restart the game after changing.");
            // The default offers two alternatives separated by "|". The spaces around the bar
            // don't matter when SamePhrase compares phrases during upgrades.
            KurohitsugiPhrase = c.Bind("Incantations", "Kurohitsugi", "KURO HITS GHEE | BLACK COFFIN", "Secret Bleach Wand spell. Say 'kurohitsugi' (heard as KURO HITS GHEE) or 'black coffin'. Separate alternatives with |. Restart the game after changing.");

            // Each spell keeps the same pair of settings: an int maximum charge count and a float
            // recharge time per used charge. With these defaults, using all 3 charges means the
            // last one returns after 3 × 8 = 24 seconds if the charges recover one after another,
            // or after 8 seconds if they recover together. Which of these happens is decided by
            // the code that consumes these values, not here.
            ZabimaruCharges = c.Bind("RoarZabimaru", "Charges", 3, "Max charges.");
            ZabimaruRecharge = c.Bind("RoarZabimaru", "RechargeSeconds", 8f, "Seconds for each used charge to come back.");
            ZabimaruReach = c.Bind("RoarZabimaru", "Reach", 6.5f, "How far the extended blade reaches (meters).");
            ZabimaruArc = c.Bind("RoarZabimaru", "ArcDegrees", 150f, "How wide the sweep in front of you is (degrees).");
            // Damage is split by target kind (monsters, other players, breakable props), so each
            // can be tuned on its own. All three are ints.
            ZabimaruEnemyDamage = c.Bind("RoarZabimaru", "EnemyDamage", 45, "Damage to each monster the blade passes through (most have 100 health). Also stuns.");
            ZabimaruPlayerDamage = c.Bind("RoarZabimaru", "PlayerDamage", 25, "Damage to other players when FriendlyFire is on (never you).");
            ZabimaruPropDamage = c.Bind("RoarZabimaru", "PropDamage", 80, "Damage to breakable objects.");
            ZabimaruForce = c.Bind("RoarZabimaru", "KnockbackForce", 10f, "Knockback applied to whatever gets hit.");

            FlashStepCharges = c.Bind("FlashStep", "Charges", 3, "Max charges.");
            FlashStepRecharge = c.Bind("FlashStep", "RechargeSeconds", 6f, "Seconds for each used charge to come back.");
            FlashStepDistance = c.Bind("FlashStep", "Distance", 5f, "How far forward you dash (meters). Walls stop you early.");

            GetsugaCharges = c.Bind("GetsugaTensho", "Charges", 2, "Max charges.");
            GetsugaRecharge = c.Bind("GetsugaTensho", "RechargeSeconds", 15f, "Seconds for each used charge to come back.");
            // Range and speed together set how long the crescent flies at most: 35 m at 24 m/s is
            // about 1.46 seconds.
            GetsugaRange = c.Bind("GetsugaTensho", "Range", 35f, "How far the crescent flies before it fades (walls stop it sooner).");
            GetsugaSpeed = c.Bind("GetsugaTensho", "Speed", 24f, "Crescent speed (meters per second).");
            GetsugaWidth = c.Bind("GetsugaTensho", "Width", 4.5f, "Width of the crescent (meters). Everything it passes through gets hit.");
            GetsugaEnemyDamage = c.Bind("GetsugaTensho", "EnemyDamage", 70, "Damage to every monster it passes through. Also stuns and knocks back.");
            GetsugaPlayerDamage = c.Bind("GetsugaTensho", "PlayerDamage", 35, "Damage to other players when FriendlyFire is on (never you).");
            GetsugaPropDamage = c.Bind("GetsugaTensho", "PropDamage", 120, "Damage to breakable objects.");

            // With one charge and a 90-second recharge, this spell can be cast at most once per 90
            // seconds.
            KurohitsugiCharges = c.Bind("Kurohitsugi", "Charges", 1, "Max charges.");
            KurohitsugiRecharge = c.Bind("Kurohitsugi", "RechargeSeconds", 90f, "Seconds for the charge to come back.");
            KurohitsugiRange = c.Bind("Kurohitsugi", "Range", 40f, "How far away the coffin can form (meters). It forms around the monster under your crosshair, or where you aim.");
            // By the description's 1.4 ratio, the default width of 3.5 m gives a height of about
            // 4.9 m.
            KurohitsugiSize = c.Bind("Kurohitsugi", "Size", 3.5f, "Width of the coffin (meters). It's about 1.4 times as tall, if the ceiling allows.");
            KurohitsugiEnemyDamage = c.Bind("Kurohitsugi", "EnemyDamage", 400, "Damage to every monster inside when it crushes (enough to kill almost anything).");
            KurohitsugiPlayerDamage = c.Bind("Kurohitsugi", "PlayerDamage", 60, "Damage to other players inside when FriendlyFire is on (never you).");
            KurohitsugiPropDamage = c.Bind("Kurohitsugi", "PropDamage", 300, "Damage to breakable objects inside.");
            // Secret is a bool. Each wand in this file has exactly one spell with a Secret flag,
            // and all of them default to hidden.
            KurohitsugiSecret = c.Bind("Kurohitsugi", "Secret", true, "Hide Kurohitsugi from the wand's spell list (it still works by voice).");
        }
        /// <summary>
        /// Binds the Nen Wand's settings the same way as BindBleach: a name, four phrases in
        /// "Incantations", then one section per spell.
        /// </summary>
        private static void BindNen(ConfigFile c)
        {
            NenWandName      = c.Bind("NenWand", "WandName", "Nen Wand", "Name shown in the shop and when holding the wand.");
            // The default and description are split over two source lines, but this is still a
            // single Bind call.
            BungeePhrase     = c.Bind("Incantations", "BungeeGum", "BUNGEE GUM",
                "Say 'bungee gum'. Separate alternatives with |. Restart the game after changing.");
            // Two alternatives cover the word heard either joined or split, as "GODSPEED" or "GOD
            // SPEED".
            GodspeedPhrase   = c.Bind("Incantations", "Godspeed", "GODSPEED | GOD SPEED",
                "Say 'godspeed'. Separate alternatives with |. Restart the game after changing.");
            SpiritualPhrase  = c.Bind("Incantations", "SpiritualMessage", "SPIRITUAL MESSAGE",
                "Say 'spiritual message'. Restart the game after changing.");

            // Three alternatives allow the full name or either shorter part to be spoken.
            GuanyinPhrase    = c.Bind("Incantations", "GuanyinBodhisattva",
                "HUNDRED TYPE GUANYIN BODHISATTVA | GUANYIN BODHISATTVA | HUNDRED TYPE GUANYIN",
                "Secret Nen Wand spell. Say '(one) hundred-type guanyin bodhisattva'. Separate alternatives with |. Restart the game after changing.");

            BungeeCharges   = c.Bind("BungeeGum", "Charges", 3, "Max charges.");
            BungeeRecharge  = c.Bind("BungeeGum", "RechargeSeconds", 8.0f, "Seconds for each used charge to come back.");
            // The range is in meters. A miss returning the charge is behaviour of the spell code,
            // not of this setting.
            BungeeRange     = c.Bind("BungeeGum", "Range", 30.0f, "How far the gum can reach (meters). Missing gives the charge back.");
            BungeeSpeed     = c.Bind("BungeeGum", "PullSpeed", 24.0f, "How fast the gum yanks you toward where it stuck (meters per second).");
            // Both impact settings are ints, and 0 is a meaningful value for them.
            BungeeImpactDamage = c.Bind("BungeeGum", "ImpactDamage", 30,
                "Damage to monsters when you slam into where the gum stuck (0 = none). Also stuns.");
            BungeePropDamage = c.Bind("BungeeGum", "PropDamage", 60,
                "Damage to breakable objects where you slam in (0 = none).");

            GodspeedCharges  = c.Bind("Godspeed", "Charges", 1, "Max charges.");
            // Per the description, recharge starts at cast time. With the defaults, the 60-second
            // boost ends 60 seconds before the 120-second recharge finishes.
            GodspeedRecharge = c.Bind("Godspeed", "RechargeSeconds", 120.0f, "Seconds for the charge to come back (counted from when you cast it).");
            GodspeedDuration = c.Bind("Godspeed", "DurationSeconds", 60.0f, "How long the speed boost lasts.");
            GodspeedMultiplier = c.Bind("Godspeed", "SpeedMultiplier", 2.0f, "Walking and running speed multiplier (2 = double).");

            SpiritualCharges = c.Bind("SpiritualMessage", "Charges", 1, "Max charges.");
            SpiritualRecharge = c.Bind("SpiritualMessage", "RechargeSeconds", 60.0f,
                "Seconds for the charge to come back. No route (e.g. in the lobby) gives the charge back.");
            // The 1 to 12 range appears only in the description. This Bind overload attaches no
            // acceptable-value range, so the stored number itself is not limited here.
            SpiritualCopies  = c.Bind("SpiritualMessage", "Copies", 6, "How many mini copies of you run to the exit (1-12).");
            SpiritualDuration = c.Bind("SpiritualMessage", "DurationSeconds", 90.0f, "How long the copies stay before vanishing.");
            SpiritualLead    = c.Bind("SpiritualMessage", "LeadDistance", 14.0f,
                "The copies stay about this far ahead of you and wait for you to follow (meters). 0 = they run all the way without waiting.");
            SpiritualSpeed   = c.Bind("SpiritualMessage", "RunSpeed", 5.0f, "How fast the copies run (meters per second).");

            GuanyinCharges  = c.Bind("GuanyinBodhisattva", "Charges", 1, "Max charges.");
            GuanyinRecharge = c.Bind("GuanyinBodhisattva", "RechargeSeconds", 150.0f, "Seconds for the charge to come back.");
            // Duration and interval together bound the number of palm strikes: 7 s / 0.2 s gives
            // roughly 35 strikes per cast at the defaults.
            GuanyinDuration = c.Bind("GuanyinBodhisattva", "DurationSeconds", 7.0f, "How long the statue stays and strikes.");
            // Radius is measured from the caster. PalmRadius is the smaller area each single
            // strike covers.
            GuanyinRadius   = c.Bind("GuanyinBodhisattva", "Radius", 22.0f, "Monsters within this distance of you get struck (meters).");
            GuanyinStrikeInterval = c.Bind("GuanyinBodhisattva", "StrikeIntervalSeconds", 0.2f, "Seconds between palm strikes.");
            GuanyinPalmRadius = c.Bind("GuanyinBodhisattva", "PalmRadius", 2.3f, "Size of the area each palm smashes (meters).");
            GuanyinEnemyDamage = c.Bind("GuanyinBodhisattva", "EnemyDamage", 60, "Damage per palm to monsters. Also stuns and knocks down.");
            GuanyinPlayerDamage = c.Bind("GuanyinBodhisattva", "PlayerDamage", 30,
                "Damage per palm to other players when FriendlyFire is on (never you).");
            GuanyinPropDamage = c.Bind("GuanyinBodhisattva", "PropDamage", 100, "Damage per palm to breakable objects.");
            GuanyinSecret = c.Bind("GuanyinBodhisattva", "Secret", true, "Hide 100-Type Guanyin Bodhisattva from the wand's spell list (it still works by voice).");
        }

        /// <summary>
        /// Binds the Sasuke Wand's settings. It is the only Bind method here that migrates old
        /// phrase defaults, so it depends on SettingsVersion being bound first.
        /// </summary>
        private static void BindSasuke(ConfigFile c)
        {
            SasukeWandName   = c.Bind("SasukeWand", "WandName", "Sasuke Wand", "Name shown in the shop and when holding the wand.");
            // The current default is "SWAP". The Upgrade call that follows migrates players whose
            // file still holds the earlier default.
            RinneganPhrase   = c.Bind("Incantations", "Rinnegan", "SWAP",
                "Sasuke Wand's Rinnegan. Say 'swap'. Separate alternatives with |. Restart the game after changing.");
            // Migration to version 1: while SettingsVersion is below 1, a saved value of "RINNE
            // GAN | RIN NEGAN" (or "rinne gan|rin negan") is replaced by "SWAP". Any other saved
            // value is left alone.
            Upgrade(RinneganPhrase, 1, "RINNE GAN | RIN NEGAN");
            // Four alternatives cover the different ways the recognizer may hear the word, plus
            // the English word.
            GenjutsuPhrase   = c.Bind("Incantations", "Genjutsu", "GEN JUTSU | GAN JUTSU | GET JUTSU | ILLUSION",
                "Sasuke Wand. Say 'genjutsu' or 'illusion'. 'Genjutsu' isn't in the speech dictionary: said with a soft g it's heard as GEN JUTSU, with a hard g as GAN JUTSU or GET JUTSU, so all of those work. Separate alternatives with |. Restart the game after changing.");
            // A saved value of just "GEN JUTSU", including "gen-jutsu" after normalisation, is
            // upgraded to the four-alternative default. A value that already lists more
            // alternatives is kept.
            Upgrade(GenjutsuPhrase, 1, "GEN JUTSU");
            AmaterasuPhrase  = c.Bind("Incantations", "Amaterasu", "AMATERASU",
                "Say 'amaterasu'. Restart the game after changing.");
            CurseMarkPhrase  = c.Bind("Incantations", "CurseMark", "CURSE MARK | CURSED SEAL",
                "Secret Sasuke Wand spell. Say 'curse mark'. Separate alternatives with |. Restart the game after changing.");

            // Range and speed set how long the lightning takes to reach full range: 35 m at 45 m/s
            // is about 0.78 seconds.
            SasukeChidoriCharges   = c.Bind("SasukeChidori", "Charges", 3, "Max charges.");
            SasukeChidoriRecharge  = c.Bind("SasukeChidori", "RechargeSeconds", 10.0f, "Seconds for each used charge to come back.");
            SasukeChidoriRange     = c.Bind("SasukeChidori", "Range", 35.0f, "How far the lightning reaches (meters).");
            SasukeChidoriSpeed     = c.Bind("SasukeChidori", "Speed", 45.0f, "How fast the lightning reaches out (meters per second).");
            SasukeChidoriRadius    = c.Bind("SasukeChidori", "BlastRadius", 1.8f, "Size of the blast where the lightning hits (meters).");
            SasukeChidoriEnemyDamage = c.Bind("SasukeChidori", "EnemyDamage", 55, "Damage to monsters. Also stuns and knocks back.");
            SasukeChidoriPlayerDamage = c.Bind("SasukeChidori", "PlayerDamage", 30, "Damage to other players when FriendlyFire is on (never you).");
            SasukeChidoriPropDamage = c.Bind("SasukeChidori", "PropDamage", 80, "Damage to breakable furniture.");

            RinneganCharges        = c.Bind("Rinnegan", "Charges", 3, "Max charges.");
            RinneganRecharge       = c.Bind("Rinnegan", "RechargeSeconds", 10.0f, "Seconds for each used charge to come back.");
            // A float number of seconds for the colour-loss effect after each swap.
            RinneganGreySeconds    = c.Bind("Rinnegan", "GreySeconds", 1.2f, "How long the world loses its colour after a swap.");

            GenjutsuCharges        = c.Bind("Genjutsu", "Charges", 1, "Max charges (same as Shadow Clone Jutsu by default).");
            GenjutsuRecharge       = c.Bind("Genjutsu", "RechargeSeconds", 45.0f, "Seconds for the charge to come back (same as Shadow Clone Jutsu by default). No monsters nearby gives the charge back.");
            GenjutsuRadius         = c.Bind("Genjutsu", "Radius", 15.0f, "Monsters this close to you each get an illusion of themselves to fight (meters).");
            GenjutsuDuration       = c.Bind("Genjutsu", "DurationSeconds", 12.0f, "How long the illusions last.");
            // An int cap on how many monsters one cast affects, combined with the 15 m radius
            // above.
            GenjutsuMaxIllusions   = c.Bind("Genjutsu", "MaxIllusions", 6, "Most monsters caught at once.");

            AmaterasuCharges       = c.Bind("Amaterasu", "Charges", 1, "Max charges.");
            AmaterasuRecharge      = c.Bind("Amaterasu", "RechargeSeconds", 40.0f, "Seconds for the charge to come back. Missing gives it back.");
            AmaterasuRange         = c.Bind("Amaterasu", "Range", 40.0f, "How far away the target can be (meters).");
            // Burn damage is given per second as an int and set separately for monsters, objects
            // and players.
            AmaterasuEnemyDps      = c.Bind("Amaterasu", "EnemyDamagePerSecond", 12, "Burn damage per second to a monster (it burns until it dies).");
            AmaterasuPropDps       = c.Bind("Amaterasu", "PropDamagePerSecond", 25, "Burn damage per second to an object (it burns until it breaks).");
            // The 8-second player burn in the description is not a setting in this file.
            AmaterasuPlayerDps     = c.Bind("Amaterasu", "PlayerDamagePerSecond", 8,
                "Burn damage per second to another player when FriendlyFire is on (players only burn for 8 seconds).");
            // This caps every burn. At 12 damage per second, 120 seconds can deal at most 1440
            // damage to one monster.
            AmaterasuMaxSeconds    = c.Bind("Amaterasu", "MaxBurnSeconds", 120.0f, "Safety limit: flames go out after this long even if the target is still standing.");

            CurseCharges           = c.Bind("CurseMark", "Charges", 1, "Max charges.");
            CurseRecharge          = c.Bind("CurseMark", "RechargeSeconds", 90.0f, "Seconds for the charge to come back.");
            CurseDuration          = c.Bind("CurseMark", "DurationSeconds", 30.0f, "How long the Curse Mark lasts.");
            // An int health value, used as both the current and maximum health while the mark
            // lasts.
            CurseHealth            = c.Bind("CurseMark", "Health", 200, "Your health is set to this (and your max health raised to it) while it lasts.");
            CurseSpeed             = c.Bind("CurseMark", "SpeedMultiplier", 2.0f, "Walking and running speed multiplier while it lasts (2 = double).");
            CurseSecret            = c.Bind("CurseMark", "Secret", true, "Hide Curse Mark from the wand's spell list (it still works by voice).");
        }

        /// <summary>
        /// Binds the Pokeyman2 wand's settings: four phrases and one section per move.
        /// </summary>
        private static void BindPokeyman2(ConfigFile c)
        {
            Poke2WandName    = c.Bind("Pokeyman2", "WandName", "Pokeyman2", "Name shown in the shop and when holding the wand.");
            BodySlamPhrase   = c.Bind("Incantations", "BodySlam", "BODY SLAM",
                "Pokeyman2. Say 'body slam'. Separate alternatives with |. Restart the game after changing.");
            GunkShotPhrase   = c.Bind("Incantations", "GunkShot", "GUNK SHOT",
                "Pokeyman2. Say 'gunk shot'. Restart the game after changing.");
            TrickRoomPhrase  = c.Bind("Incantations", "TrickRoom", "TRICK ROOM",
                "Pokeyman2. Say 'trick room'. Restart the game after changing.");
            // A single short word, unlike the two-word phrases of the other moves.
            FlyPhrase        = c.Bind("Incantations", "Fly", "FLY",
                "Secret Pokeyman2 spell. Say 'fly'. Restart the game after changing.");

            BodySlamCharges  = c.Bind("BodySlam", "Charges", 2, "Max charges.");
            BodySlamRecharge = c.Bind("BodySlam", "RechargeSeconds", 12.0f, "Seconds for each used charge to come back.");
            // Leap distance and hit radius share the default 4.5 m but are separate settings.
            BodySlamLeap     = c.Bind("BodySlam", "LeapDistance", 4.5f, "How far forward you leap before slamming down (meters). Walls stop you sooner.");
            BodySlamRadius   = c.Bind("BodySlam", "Radius", 4.5f, "Everything within this distance of where you land gets hit (meters).");
            BodySlamEnemyDamage = c.Bind("BodySlam", "EnemyDamage", 60, "Damage to monsters. Also stuns and knocks them away.");
            BodySlamPlayerDamage = c.Bind("BodySlam", "PlayerDamage", 30,
                "Damage to other players when FriendlyFire is on (never you: you can't be hurt during the slam).");
            BodySlamPropDamage = c.Bind("BodySlam", "PropDamage", 100, "Damage to breakable objects.");

            GunkCharges      = c.Bind("GunkShot", "Charges", 1, "Max charges.");
            GunkRecharge     = c.Bind("GunkShot", "RechargeSeconds", 25.0f, "Seconds for the charge to come back.");
            GunkRange        = c.Bind("GunkShot", "Range", 40.0f, "How far the glob flies (meters).");
            GunkSpeed        = c.Bind("GunkShot", "Speed", 18.0f, "Glob speed (meters per second).");
            GunkRadius       = c.Bind("GunkShot", "SplashRadius", 3.2f, "Size of the splash where the glob lands (meters).");
            // Gunk Shot hits harder per cast than Body Slam (120 against 60) but has one charge
            // and a longer recharge.
            GunkEnemyDamage  = c.Bind("GunkShot", "EnemyDamage", 120, "Damage to monsters caught in the splash. Also stuns and knocks back.");
            GunkPlayerDamage = c.Bind("GunkShot", "PlayerDamage", 50,
                "Damage to other players caught in the splash when FriendlyFire is on (never you).");
            GunkPropDamage   = c.Bind("GunkShot", "PropDamage", 200, "Damage to breakable furniture caught in the splash.");

            TrickRoomCharges = c.Bind("TrickRoom", "Charges", 1, "Max charges.");
            TrickRoomRecharge = c.Bind("TrickRoom", "RechargeSeconds", 90.0f, "Seconds for the charge to come back.");
            TrickRoomDuration = c.Bind("TrickRoom", "DurationSeconds", 15.0f, "How long Trick Room lasts.");
            // A float where 0 means the whole map and any positive value is a radius in meters
            // from the cast point.
            TrickRoomRadius  = c.Bind("TrickRoom", "RoomSize", 0.0f,
                "0 = the whole map. Otherwise only inside a room this far out from where you cast it (meters), and the room stays visible.");
            // A fraction of normal monster speed: 0.15 slows them to 15%, and 1 would leave them
            // unchanged.
            TrickRoomEnemySpeed = c.Bind("TrickRoom", "MonsterSpeed", 0.15f,
                "Monster speed while it lasts (0.15 = 15% of normal: extremely slow). Their animations slow down too.");
            // A multiplier on normal player speed, applied to every player rather than only the
            // caster.
            TrickRoomFriendlySpeed = c.Bind("TrickRoom", "PlayerSpeed", 1.75f,
                "Walking and running speed multiplier for every player while it lasts.");

            FlyCharges       = c.Bind("Fly", "Charges", 1, "Max charges.");
            FlyRecharge      = c.Bind("Fly", "RechargeSeconds", 120.0f, "Seconds for the charge to come back.");
            FlyDuration      = c.Bind("Fly", "DurationSeconds", 60.0f, "How long the bird carries you.");
            // Horizontal flight speed and vertical climb speed are separate settings: 11 m/s
            // forward and 7 m/s up or down by default.
            FlySpeed         = c.Bind("Fly", "FlySpeed", 11.0f, "Flying speed (meters per second). Fly where you look; jump climbs, crouch dives.");
            FlyClimb         = c.Bind("Fly", "ClimbSpeed", 7.0f, "Up/down speed while holding jump or crouch (meters per second).");
            // A bool that switches the camera only while flying.
            FlyThirdPerson   = c.Bind("Fly", "ThirdPersonCamera", true, "Switch to the third-person camera while flying, so you can see the bird.");
            FlySecret        = c.Bind("Fly", "Secret", true, "Hide Fly from the wand's spell list (it still works by voice).");
        }

        /// <summary>
        /// Binds the Transmutation Deluxe settings. Copy and Duplicate target what the player aims
        /// at, and the others act on the caster.
        /// </summary>
        private static void BindTransmutation(ConfigFile c)
        {
            TransWandName     = c.Bind("TransmutationDeluxe", "WandName", "Transmutation Deluxe", "Name shown in the shop and when holding the wand.");
            // The alternatives accept the phrase heard as two words or one.
            MiniMePhrase      = c.Bind("Incantations", "MiniMe", "MINI ME | MINIME",
                "Transmutation Deluxe. Say 'mini me'. Separate alternatives with |. Restart the game after changing.");
            SuperSizePhrase   = c.Bind("Incantations", "SuperSize", "SUPER SIZE | SUPERSIZE",
                "Transmutation Deluxe. Say 'super size'. Restart the game after changing.");
            CopyPhrase        = c.Bind("Incantations", "Copy", "COPY",
                "Transmutation Deluxe. Say 'copy' while aiming at a monster or an object. Restart the game after changing.");
            DuplicatePhrase   = c.Bind("Incantations", "Duplicate", "DUPLICATE",
                "Secret Transmutation Deluxe spell. Say 'duplicate' while aiming at a monster or an object. Restart the game after changing.");

            MiniMeCharges     = c.Bind("MiniMe", "Charges", 1, "Max charges.");
            MiniMeRecharge    = c.Bind("MiniMe", "RechargeSeconds", 90.0f, "Seconds for the charge to come back.");
            MiniMeDuration    = c.Bind("MiniMe", "DurationSeconds", 60.0f, "How long you stay small.");
            // A scale factor for the player's size: 0.3 makes them 30% of normal, paired with a 3×
            // speed multiplier.
            MiniMeScale       = c.Bind("MiniMe", "Size", 0.3f, "Your size while it lasts (0.3 = 30% of normal; the game's own shrink spell is 0.5).");
            MiniMeSpeed       = c.Bind("MiniMe", "SpeedMultiplier", 3.0f, "Walking and running speed multiplier while it lasts.");

            SuperSizeCharges  = c.Bind("SuperSize", "Charges", 1, "Max charges.");
            SuperSizeRecharge = c.Bind("SuperSize", "RechargeSeconds", 90.0f, "Seconds for the charge to come back.");
            SuperSizeDuration = c.Bind("SuperSize", "DurationSeconds", 60.0f, "How long you stay big.");
            // A scale factor of 2 doubles the player's size.
            SuperSizeScale    = c.Bind("SuperSize", "Size", 2.0f, "Your size while it lasts (2 = double). On your own screen you shrink just enough to fit through doorways.");
            // Touch damage repeats at most a little over once per second, so at 25 damage a
            // monster in constant contact takes about 25 to 30 damage per second.
            SuperSizeEnemyDamage = c.Bind("SuperSize", "EnemyDamage", 25, "Damage to a monster each time you touch it (at most a little more than once a second). Also stuns and knocks it away.");
            // Defaults to 0, so super-size touches hurt no other player unless this is raised.
            SuperSizePlayerDamage = c.Bind("SuperSize", "PlayerDamage", 0, "Damage to other players you touch when FriendlyFire is on (0 = none).");
            SuperSizePropDamage = c.Bind("SuperSize", "PropDamage", 50, "Damage to breakable furniture you touch.");

            CopyCharges       = c.Bind("Copy", "Charges", 1, "Max charges.");
            // A float number of seconds. Getting the charge back on a miss is spell behaviour, not
            // something this setting does.
            CopyRecharge      = c.Bind("Copy", "RechargeSeconds", 60.0f, "Seconds for the charge to come back. Aiming at nothing gives it back.");
            CopyDuration      = c.Bind("Copy", "DurationSeconds", 30.0f, "How long you stay disguised. Monsters ignore you the whole time.");
            CopyRange         = c.Bind("Copy", "Range", 40.0f, "How far away the thing you copy can be (meters).");
            CopyThirdPerson   = c.Bind("Copy", "ThirdPersonCamera", true, "Switch to the third-person camera while disguised, so you can see what you've become.");
            DuplicateCharges  = c.Bind("Duplicate", "Charges", 2, "Max charges.");
            DuplicateRecharge = c.Bind("Duplicate", "RechargeSeconds", 30.0f, "Seconds for each used charge to come back. Aiming at nothing gives it back.");
            DuplicateRange    = c.Bind("Duplicate", "Range", 40.0f, "How far away the target can be (meters).");
            // The 1 to 6 range appears only in the description and is not enforced by this Bind
            // call.
            DuplicateCopies   = c.Bind("Duplicate", "Copies", 2, "How many copies appear (1-6).");
            // The time limit applies only to monster copies. Object copies are not limited by it.
            DuplicateBrawlSeconds = c.Bind("Duplicate", "MonsterCopySeconds", 20.0f,
                "Copies of a monster fight the original (and each other) for this long, then the survivors fade away. Copies of objects stay.");
            DuplicateBrawlDamage = c.Bind("Duplicate", "BrawlDamage", 20, "Damage each blow does when the monsters fight (objects next to them get hit too).");
            DuplicateSecret   = c.Bind("Duplicate", "Secret", true, "Hide Duplicate from the wand's spell list (it still works by voice).");
        }

        /// <summary>
        /// Binds the Shadow Magician Wand's settings: healing, revive and summoning spells.
        /// </summary>
        private static void BindShadow(ConfigFile c)
        {
            ShadowWandName = c.Bind("ShadowMagicianWand", "WandName", "Shadow Magician Wand", "Name shown in the shop and when holding the wand.");

            // Two alternatives, so the shorter phrase "heal me" also triggers the spell.
            HealBatPhrase = c.Bind("Incantations", "HealMePlease", "HEAL ME PLEASE | HEAL ME", "Shadow Magician Wand. Say 'heal me please'. Separate alternatives with |. Restart the game after changing.");
            HealPulsePhrase = c.Bind("Incantations", "HealPulse", "HEAL PULSE", "Shadow Magician Wand. Say 'heal pulse'. Restart the game after changing.");
            RevivePhrase = c.Bind("Incantations", "Revive", "REVIVE", "Shadow Magician Wand. Say 'revive' while aiming at (or standing near) a fallen player. Restart the game after changing.");
            RaiseDeadPhrase = c.Bind("Incantations", "RaiseDead", "RAISE DEAD", "Secret Shadow Magician Wand spell. Say 'raise dead' ('raise the dead' works too). Restart the game after changing.");

            HealBatCharges = c.Bind("HealMePlease", "Charges", 1, "Max charges.");
            // With the defaults, a 120-second bat on a 150-second recharge leaves 30 seconds with
            // no bat between casts.
            HealBatRecharge = c.Bind("HealMePlease", "RechargeSeconds", 150f, "Seconds for the charge to come back.");
            HealBatDuration = c.Bind("HealMePlease", "DurationSeconds", 120f, "How long the healing bat stays with you.");
            HealBatInterval = c.Bind("HealMePlease", "SecondsBetweenHeals", 5f, "How often the bat heals you.");
            // At 25 health every 5 seconds for 120 seconds, one bat restores up to 24 × 25 = 600
            // health.
            HealBatAmount = c.Bind("HealMePlease", "HealthPerHeal", 25, "Health the bat gives back each time (players have 100).");

            HealPulseCharges = c.Bind("HealPulse", "Charges", 2, "Max charges.");
            HealPulseRecharge = c.Bind("HealPulse", "RechargeSeconds", 30f, "Seconds for each used charge to come back.");
            // The radius is measured from the caster, and the caster counts as a target.
            HealPulseRadius = c.Bind("HealPulse", "Radius", 12f, "Every player within this distance of you (you included) is healed (meters).");
            HealPulseAmount = c.Bind("HealPulse", "Health", 50, "Health each player gets back.");

            ReviveCharges = c.Bind("Revive", "Charges", 1, "Max charges.");
            ReviveRecharge = c.Bind("Revive", "RechargeSeconds", 90f, "Seconds for the charge to come back. No fallen player to revive gives it back.");
            // Two ways to pick a target: the crosshair up to 25 m away, or else the nearest fallen
            // player within NearbyRadius.
            ReviveRange = c.Bind("Revive", "Range", 25f, "How far away a fallen player under your crosshair can be (meters).");
            ReviveNearbyRadius = c.Bind("Revive", "NearbyRadius", 8f, "If nobody is under the crosshair, the nearest fallen player within this distance of you is revived (meters).");
            ReviveRitualSeconds = c.Bind("Revive", "RitualSeconds", 1.5f, "How long the ritual takes before they're back on their feet.");
            // An int where 0 is a sentinel for full health, not zero health.
            ReviveHealth = c.Bind("Revive", "Health", 0, "Health they come back with (0 = full health, like the game's own revive).");

            RaiseDeadCharges = c.Bind("RaiseDead", "Charges", 1, "Max charges.");
            RaiseDeadRecharge = c.Bind("RaiseDead", "RechargeSeconds", 120f, "Seconds for the charge to come back.");
            // The 1 to 8 range appears only in the description. Each skeleton uses the damage and
            // hit settings below.
            RaiseDeadCount = c.Bind("RaiseDead", "Skeletons", 4, "How many skeletons rise (1-8), each from its own portal.");
            RaiseDeadDuration = c.Bind("RaiseDead", "DurationSeconds", 30f, "How long the skeletons fight before crumbling.");
            RaiseDeadDamage = c.Bind("RaiseDead", "Damage", 25, "Damage each skeleton blow does to a monster (also stuns).");
            RaiseDeadPropDamage = c.Bind("RaiseDead", "PropDamage", 60, "Damage each skeleton blow does to breakable objects. With no monsters around, the skeletons smash furniture nearby (never valuables).");
            // An int count of hits a skeleton can take before it crumbles.
            RaiseDeadHitsToBreak = c.Bind("RaiseDead", "HitsToBreak", 3, "A skeleton crumbles after taking this many hits.");
            RaiseDeadSecret = c.Bind("RaiseDead", "Secret", true, "Hide Raise Dead from the wand's spell list (it still works by voice).");
        }

        // Replaces a phrase that is exactly one of its previous defaults, so upgrading the mod
        // picks up the new default instead of keeping the old one in its saved config file.
        // Comparison ignores case and extra spacing between words and alternatives.
        private static void Upgrade(ConfigEntry<string> entry, int version, params string[] oldDefaults)
        {
            // Migrations run only while the stored settings version is below the given version. A
            // value the player sets after that, even one equal to an old default, is left
            // untouched.
            if (SettingsVersion.Value >= version) return;
            // The current value is normalised once, then compared with each old default after the
            // same normalisation.
            string current = SamePhrase(entry.Value);
            foreach (string old in oldDefaults)
            {
                // For example, a saved "rinne gan|rin negan" and the old default "RINNE GAN | RIN
                // NEGAN" both normalise to "RINNE GAN|RIN NEGAN", so they match.
                if (current == SamePhrase(old))
                {
                    // DefaultValue is typed as object, so it is cast back to string. The
                    // assignment goes through the ConfigEntry Value setter like any other change
                    // to the setting.
                    entry.Value = (string)entry.DefaultValue;
                    // The log call is skipped when Plugin.Log is null, but the value has already
                    // changed by then.
                    Plugin.Log?.LogInfo("Config: " + entry.Definition.Key + " was the old default '" + old + "', now '" + entry.Value + "'.");
                    // Stops at the first matching old default, since the value has already been
                    // replaced.
                    return;
                }
            }
        }

        // Same idea for number settings whose old default changed.
        private static void UpgradeFloat(ConfigEntry<float> entry, int version, float oldDefault)
        {
            // Floats are compared within 0.0001 instead of exactly. A saved 8.00001 against an old
            // default of 8 still counts as unchanged and is replaced, while 8.001 counts as a
            // player edit and is kept.
            if (SettingsVersion.Value >= version || Math.Abs(entry.Value - oldDefault) > 0.0001f) return;
            // The boxed default is unboxed to float before it is assigned.
            entry.Value = (float)entry.DefaultValue;
            Plugin.Log?.LogInfo($"Config: {entry.Definition.Section}.{entry.Definition.Key} was the old default {oldDefault}, now {entry.Value}.");
        }

        private static void UpgradeInt(ConfigEntry<int> entry, int version, int oldDefault)
        {
            // Ints are compared exactly: only a value equal to oldDefault is treated as never
            // changed by the player.
            if (SettingsVersion.Value >= version || entry.Value != oldDefault) return;
            // The boxed default is unboxed to int before it is assigned.
            entry.Value = (int)entry.DefaultValue;
            Plugin.Log?.LogInfo($"Config: {entry.Definition.Section}.{entry.Definition.Key} was the old default {oldDefault}, now {entry.Value}.");
        }

        // Uppercase, alternatives separated by | again in the same order: 'gen-jutsu |  Illusion '
        // and 'GEN JUTSU|ILLUSION' are the same phrase for this purpose.
        private static string SamePhrase(string phrase)
        {
            // Holds each non-empty alternative in its original order, with its words joined by
            // single spaces.
            List<string> words = new List<string>();
            // A null phrase is treated as empty. ToUpperInvariant makes the comparison independent
            // of case and of the current culture.
            foreach (string alternative in (phrase ?? string.Empty).ToUpperInvariant().Split('|'))
            {
                // Spaces, tabs and hyphens all separate words, and empty pieces are dropped, so
                // "gen--jutsu" gives GEN and JUTSU.
                string[] spoken = alternative.Split(new char[] { ' ', '\t', '-' }, StringSplitOptions.RemoveEmptyEntries);
                // Alternatives with no words are dropped, so "SWAP || " normalises to just "SWAP".
                if (spoken.Length > 0) words.Add(string.Join(" ", spoken));
            }
            // Joined with a bare "|", so spacing around the bars never affects the comparison. The
            // order of alternatives is kept, so "A|B" and "B|A" still differ.
            return string.Join("|", words);
        }
    }
}
