using System.Collections.Generic;
using BepInEx.Configuration;
using UnityEngine;

namespace JujutsuWand
{
    // Every number and spoken word is here, with a note saying what it does.
    internal static partial class Cfg
    {
        /// <summary>
        /// Binds every Nen Wand setting. Incantations from all wands share the "Incantations"
        /// section, so each key there must be unique across every Bind method.
        /// </summary>
        private static void BindNen(ConfigFile c)
        {
            NenWandName      = c.Bind("NenWand", "WandName", "Nen Wand", "Name shown in the shop and when holding the wand.");
            BungeePhrase     = c.Bind("Incantations", "BungeeGum", "BUNGEE GUM",
                "Say 'bungee gum'. Separate alternatives with |. Restart the game after changing.");
            GodspeedPhrase   = c.Bind("Incantations", "Godspeed", "GODSPEED | GOD SPEED",
                "Say 'godspeed'. Separate alternatives with |. Restart the game after changing.");
            SpiritualPhrase  = c.Bind("Incantations", "SpiritualMessage", "SPIRITUAL MESSAGE",
                "Say 'spiritual message'. Restart the game after changing.");

            // The longest alternative comes first. This keeps both the full phrase and the shorter
            // forms as matches.
            GuanyinPhrase    = c.Bind("Incantations", "GuanyinBodhisattva",
                "HUNDRED TYPE GUANYIN BODHISATTVA | GUANYIN BODHISATTVA | HUNDRED TYPE GUANYIN",
                "Secret Nen Wand spell. Say '(one) hundred-type guanyin bodhisattva'. Separate alternatives with |. Restart the game after changing.");

            BungeeCharges   = c.Bind("BungeeGum", "Charges", 3, "Max charges.");
            BungeeRecharge  = c.Bind("BungeeGum", "RechargeSeconds", 8.0f, "Seconds for each used charge to come back.");
            BungeeRange     = c.Bind("BungeeGum", "Range", 30.0f, "How far the gum can reach (meters). Missing gives the charge back.");
            BungeeSpeed     = c.Bind("BungeeGum", "PullSpeed", 24.0f, "How fast the gum yanks you toward where it stuck (meters per second).");
            BungeeImpactDamage = c.Bind("BungeeGum", "ImpactDamage", 30,
                "Damage to monsters when you slam into where the gum stuck (0 = none). Also stuns.");
            BungeePropDamage = c.Bind("BungeeGum", "PropDamage", 60,
                "Damage to breakable objects where you slam in (0 = none).");

            GodspeedCharges  = c.Bind("Godspeed", "Charges", 1, "Max charges.");
            GodspeedRecharge = c.Bind("Godspeed", "RechargeSeconds", 120.0f, "Seconds for the charge to come back (counted from when you cast it).");
            GodspeedDuration = c.Bind("Godspeed", "DurationSeconds", 60.0f, "How long the speed boost lasts.");
            GodspeedMultiplier = c.Bind("Godspeed", "SpeedMultiplier", 2.0f, "Walking and running speed multiplier (2 = double).");

            SpiritualCharges = c.Bind("SpiritualMessage", "Charges", 1, "Max charges.");
            SpiritualRecharge = c.Bind("SpiritualMessage", "RechargeSeconds", 60.0f,
                "Seconds for the charge to come back. No route (e.g. in the lobby) gives the charge back.");
            // The 1-12 range is only stated in the description. No AcceptableValueRange is
            // attached here, so the file can hold values outside it.
            SpiritualCopies  = c.Bind("SpiritualMessage", "Copies", 6, "How many mini copies of you run to the exit (1-12).");
            SpiritualDuration = c.Bind("SpiritualMessage", "DurationSeconds", 90.0f, "How long the copies stay before vanishing.");
            // A value of 0 turns off waiting instead of meaning zero distance.
            SpiritualLead    = c.Bind("SpiritualMessage", "LeadDistance", 14.0f,
                "The copies stay about this far ahead of you and wait for you to follow (meters). 0 = they run all the way without waiting.");
            SpiritualSpeed   = c.Bind("SpiritualMessage", "RunSpeed", 5.0f, "How fast the copies run (meters per second).");

            GuanyinCharges  = c.Bind("GuanyinBodhisattva", "Charges", 1, "Max charges.");
            GuanyinRecharge = c.Bind("GuanyinBodhisattva", "RechargeSeconds", 150.0f, "Seconds for the charge to come back.");
            GuanyinDuration = c.Bind("GuanyinBodhisattva", "DurationSeconds", 7.0f, "How long the statue stays and strikes.");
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
        /// Binds the Sasuke Wand settings and upgrades outdated default phrases in place.
        /// SettingsVersion must already be bound before this runs, because Upgrade reads it.
        /// </summary>
        private static void BindSasuke(ConfigFile c)
        {
            SasukeWandName   = c.Bind("SasukeWand", "WandName", "Sasuke Wand", "Name shown in the shop and when holding the wand.");
            RinneganPhrase   = c.Bind("Incantations", "Rinnegan", "SWAP",
                "Sasuke Wand's Rinnegan. Say 'swap'. Separate alternatives with |. Restart the game after changing.");
            // Must come right after the Bind, so the upgrade sees the value loaded from the file.
            // Players still holding the version-1 default "RINNE GAN | RIN NEGAN" get moved to the
            // current default, "SWAP".
            Upgrade(RinneganPhrase, 1, "RINNE GAN | RIN NEGAN");
            GenjutsuPhrase   = c.Bind("Incantations", "Genjutsu", "GEN JUTSU | GAN JUTSU | GET JUTSU | ILLUSION",
                "Sasuke Wand. Say 'genjutsu' or 'illusion'. 'Genjutsu' isn't in the speech dictionary: said with a soft g it's heard as GEN JUTSU, with a hard g as GAN JUTSU or GET JUTSU, so all of those work. Separate alternatives with |. Restart the game after changing.");
            // Moves players whose phrase is still the old single-alternative default to the
            // current one, which adds the hard-g hearings and ILLUSION.
            Upgrade(GenjutsuPhrase, 1, "GEN JUTSU");
            AmaterasuPhrase  = c.Bind("Incantations", "Amaterasu", "AMATERASU",
                "Say 'amaterasu'. Restart the game after changing.");
            CurseMarkPhrase  = c.Bind("Incantations", "CurseMark", "CURSE MARK | CURSED SEAL",
                "Secret Sasuke Wand spell. Say 'curse mark'. Separate alternatives with |. Restart the game after changing.");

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
            RinneganGreySeconds    = c.Bind("Rinnegan", "GreySeconds", 1.2f, "How long the world loses its colour after a swap.");

            // The section is "Genjutsu" while the phrase key of the same name sits in
            // "Incantations". The two don't clash because a BepInEx key is section plus key.
            GenjutsuCharges        = c.Bind("Genjutsu", "Charges", 1, "Max charges (same as Shadow Clone Jutsu by default).");
            GenjutsuRecharge       = c.Bind("Genjutsu", "RechargeSeconds", 45.0f, "Seconds for the charge to come back (same as Shadow Clone Jutsu by default). No monsters nearby gives the charge back.");
            GenjutsuRadius         = c.Bind("Genjutsu", "Radius", 15.0f, "Monsters this close to you each get an illusion of themselves to fight (meters).");
            GenjutsuDuration       = c.Bind("Genjutsu", "DurationSeconds", 12.0f, "How long the illusions last.");
            GenjutsuMaxIllusions   = c.Bind("Genjutsu", "MaxIllusions", 6, "Most monsters caught at once.");

            AmaterasuCharges       = c.Bind("Amaterasu", "Charges", 1, "Max charges.");
            AmaterasuRecharge      = c.Bind("Amaterasu", "RechargeSeconds", 40.0f, "Seconds for the charge to come back. Missing gives it back.");
            AmaterasuRange         = c.Bind("Amaterasu", "Range", 40.0f, "How far away the target can be (meters).");
            AmaterasuEnemyDps      = c.Bind("Amaterasu", "EnemyDamagePerSecond", 12, "Burn damage per second to a monster (it burns until it dies).");
            AmaterasuPropDps       = c.Bind("Amaterasu", "PropDamagePerSecond", 25, "Burn damage per second to an object (it burns until it breaks).");
            AmaterasuPlayerDps     = c.Bind("Amaterasu", "PlayerDamagePerSecond", 8,
                "Burn damage per second to another player when FriendlyFire is on (players only burn for 8 seconds).");
            // Caps the burn that otherwise lasts until death or breakage, so a target that never
            // dies still stops burning.
            AmaterasuMaxSeconds    = c.Bind("Amaterasu", "MaxBurnSeconds", 120.0f, "Safety limit: flames go out after this long even if the target is still standing.");

            CurseCharges           = c.Bind("CurseMark", "Charges", 1, "Max charges.");
            CurseRecharge          = c.Bind("CurseMark", "RechargeSeconds", 90.0f, "Seconds for the charge to come back.");
            CurseDuration          = c.Bind("CurseMark", "DurationSeconds", 30.0f, "How long the Curse Mark lasts.");
            CurseHealth            = c.Bind("CurseMark", "Health", 200, "Your health is set to this (and your max health raised to it) while it lasts.");
            CurseSpeed             = c.Bind("CurseMark", "SpeedMultiplier", 2.0f, "Walking and running speed multiplier while it lasts (2 = double).");
            CurseSecret            = c.Bind("CurseMark", "Secret", true, "Hide Curse Mark from the wand's spell list (it still works by voice).");
        }

        /// <summary>
        /// Binds the Pokeyman2 settings. Section names such as "Fly" must stay distinct from other
        /// wands' sections, or their "Charges" keys would collide.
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
            FlyPhrase        = c.Bind("Incantations", "Fly", "FLY",
                "Secret Pokeyman2 spell. Say 'fly'. Restart the game after changing.");

            BodySlamCharges  = c.Bind("BodySlam", "Charges", 2, "Max charges.");
            BodySlamRecharge = c.Bind("BodySlam", "RechargeSeconds", 12.0f, "Seconds for each used charge to come back.");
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
            GunkEnemyDamage  = c.Bind("GunkShot", "EnemyDamage", 120, "Damage to monsters caught in the splash. Also stuns and knocks back.");
            GunkPlayerDamage = c.Bind("GunkShot", "PlayerDamage", 50,
                "Damage to other players caught in the splash when FriendlyFire is on (never you).");
            GunkPropDamage   = c.Bind("GunkShot", "PropDamage", 200, "Damage to breakable furniture caught in the splash.");

            TrickRoomCharges = c.Bind("TrickRoom", "Charges", 1, "Max charges.");
            TrickRoomRecharge = c.Bind("TrickRoom", "RechargeSeconds", 90.0f, "Seconds for the charge to come back.");
            TrickRoomDuration = c.Bind("TrickRoom", "DurationSeconds", 15.0f, "How long Trick Room lasts.");
            // 0.0 is a sentinel for the whole map, not an empty room. Any positive value limits
            // the effect to that radius.
            TrickRoomRadius  = c.Bind("TrickRoom", "RoomSize", 0.0f,
                "0 = the whole map. Otherwise only inside a room this far out from where you cast it (meters), and the room stays visible.");
            // This is a direct speed fraction, not a multiplier on top of anything. At 0.15, a
            // monster moving 5 m/s moves 0.75 m/s.
            TrickRoomEnemySpeed = c.Bind("TrickRoom", "MonsterSpeed", 0.15f,
                "Monster speed while it lasts (0.15 = 15% of normal: extremely slow). Their animations slow down too.");
            TrickRoomFriendlySpeed = c.Bind("TrickRoom", "PlayerSpeed", 1.75f,
                "Walking and running speed multiplier for every player while it lasts.");

            FlyCharges       = c.Bind("Fly", "Charges", 1, "Max charges.");
            FlyRecharge      = c.Bind("Fly", "RechargeSeconds", 120.0f, "Seconds for the charge to come back.");
            FlyDuration      = c.Bind("Fly", "DurationSeconds", 60.0f, "How long the bird carries you.");
            FlySpeed         = c.Bind("Fly", "FlySpeed", 11.0f, "Flying speed (meters per second). Fly where you look; jump climbs, crouch dives.");
            FlyClimb         = c.Bind("Fly", "ClimbSpeed", 7.0f, "Up/down speed while holding jump or crouch (meters per second).");
            FlyThirdPerson   = c.Bind("Fly", "ThirdPersonCamera", true, "Switch to the third-person camera while flying, so you can see the bird.");
            FlySecret        = c.Bind("Fly", "Secret", true, "Hide Fly from the wand's spell list (it still works by voice).");
        }

        /// <summary>
        /// Binds the Transmutation Deluxe settings. Copy and Duplicate are aimed spells, and their
        /// Range values bound the aim.
        /// </summary>
        private static void BindTransmutation(ConfigFile c)
        {
            TransWandName     = c.Bind("TransmutationDeluxe", "WandName", "Transmutation Deluxe", "Name shown in the shop and when holding the wand.");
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
            // The value is a scale factor. 0.3 makes a 1.8 m player about 0.54 m tall.
            MiniMeScale       = c.Bind("MiniMe", "Size", 0.3f, "Your size while it lasts (0.3 = 30% of normal; the game's own shrink spell is 0.5).");
            MiniMeSpeed       = c.Bind("MiniMe", "SpeedMultiplier", 3.0f, "Walking and running speed multiplier while it lasts.");

            SuperSizeCharges  = c.Bind("SuperSize", "Charges", 1, "Max charges.");
            SuperSizeRecharge = c.Bind("SuperSize", "RechargeSeconds", 90.0f, "Seconds for the charge to come back.");
            SuperSizeDuration = c.Bind("SuperSize", "DurationSeconds", 60.0f, "How long you stay big.");
            SuperSizeScale    = c.Bind("SuperSize", "Size", 2.0f, "Your size while it lasts (2 = double). On your own screen you shrink just enough to fit through doorways.");
            SuperSizeEnemyDamage = c.Bind("SuperSize", "EnemyDamage", 25, "Damage to a monster each time you touch it (at most a little more than once a second). Also stuns and knocks it away.");
            SuperSizePlayerDamage = c.Bind("SuperSize", "PlayerDamage", 0, "Damage to other players you touch when FriendlyFire is on (0 = none).");
            SuperSizePropDamage = c.Bind("SuperSize", "PropDamage", 50, "Damage to breakable furniture you touch.");

            CopyCharges       = c.Bind("Copy", "Charges", 1, "Max charges.");
            CopyRecharge      = c.Bind("Copy", "RechargeSeconds", 60.0f, "Seconds for the charge to come back. Aiming at nothing gives it back.");
            CopyDuration      = c.Bind("Copy", "DurationSeconds", 30.0f, "How long you stay disguised. Monsters ignore you the whole time.");
            CopyRange         = c.Bind("Copy", "Range", 40.0f, "How far away the thing you copy can be (meters).");
            CopyThirdPerson   = c.Bind("Copy", "ThirdPersonCamera", true, "Switch to the third-person camera while disguised, so you can see what you've become.");
            DuplicateCharges  = c.Bind("Duplicate", "Charges", 2, "Max charges.");
            DuplicateRecharge = c.Bind("Duplicate", "RechargeSeconds", 30.0f, "Seconds for each used charge to come back. Aiming at nothing gives it back.");
            DuplicateRange    = c.Bind("Duplicate", "Range", 40.0f, "How far away the target can be (meters).");
            // The range 1-6 is only stated in the description and is not enforced by this Bind.
            DuplicateCopies   = c.Bind("Duplicate", "Copies", 2, "How many copies appear (1-6).");
            DuplicateBrawlSeconds = c.Bind("Duplicate", "MonsterCopySeconds", 20.0f,
                "Copies of a monster fight the original (and each other) for this long, then the survivors fade away. Copies of objects stay.");
            DuplicateBrawlDamage = c.Bind("Duplicate", "BrawlDamage", 20, "Damage each blow does when the monsters fight (objects next to them get hit too).");
            DuplicateSecret   = c.Bind("Duplicate", "Secret", true, "Hide Duplicate from the wand's spell list (it still works by voice).");
        }

        /// <summary>
        /// Binds the Shadow Magician Wand settings.
        /// </summary>
        private static void BindShadow(ConfigFile c)
        {
            ShadowWandName   = c.Bind("ShadowMagicianWand", "WandName", "Shadow Magician Wand", "Name shown in the shop and when holding the wand.");
            HealBatPhrase    = c.Bind("Incantations", "HealMePlease", "HEAL ME PLEASE | HEAL ME",
                "Shadow Magician Wand. Say 'heal me please'. Separate alternatives with |. Restart the game after changing.");
            HealPulsePhrase  = c.Bind("Incantations", "HealPulse", "HEAL PULSE",
                "Shadow Magician Wand. Say 'heal pulse'. Restart the game after changing.");
            RevivePhrase     = c.Bind("Incantations", "Revive", "REVIVE",
                "Shadow Magician Wand. Say 'revive' while aiming at (or standing near) a fallen player. Restart the game after changing.");
            RaiseDeadPhrase  = c.Bind("Incantations", "RaiseDead", "RAISE DEAD",
                "Secret Shadow Magician Wand spell. Say 'raise dead' ('raise the dead' works too). Restart the game after changing.");

            HealBatCharges   = c.Bind("HealMePlease", "Charges", 1, "Max charges.");
            HealBatRecharge  = c.Bind("HealMePlease", "RechargeSeconds", 150.0f, "Seconds for the charge to come back.");
            HealBatDuration  = c.Bind("HealMePlease", "DurationSeconds", 120.0f, "How long the healing bat stays with you.");
            HealBatInterval  = c.Bind("HealMePlease", "SecondsBetweenHeals", 5.0f, "How often the bat heals you.");
            HealBatAmount    = c.Bind("HealMePlease", "HealthPerHeal", 25, "Health the bat gives back each time (players have 100).");

            HealPulseCharges = c.Bind("HealPulse", "Charges", 2, "Max charges.");
            HealPulseRecharge = c.Bind("HealPulse", "RechargeSeconds", 30.0f, "Seconds for each used charge to come back.");
            HealPulseRadius  = c.Bind("HealPulse", "Radius", 12.0f, "Every player within this distance of you (you included) is healed (meters).");
            HealPulseAmount  = c.Bind("HealPulse", "Health", 50, "Health each player gets back.");

            ReviveCharges     = c.Bind("Revive", "Charges", 1, "Max charges.");
            ReviveRecharge    = c.Bind("Revive", "RechargeSeconds", 90.0f,
                "Seconds for the charge to come back. No fallen player to revive gives it back.");
            ReviveRange       = c.Bind("Revive", "Range", 25.0f, "How far away a fallen player under your crosshair can be (meters).");
            ReviveNearbyRadius = c.Bind("Revive", "NearbyRadius", 8.0f,
                "If nobody is under the crosshair, the nearest fallen player within this distance of you is revived (meters).");
            ReviveRitualSeconds = c.Bind("Revive", "RitualSeconds", 1.5f, "How long the ritual takes before they're back on their feet.");
            // 0 is a sentinel for full health, not "revive with no health".
            ReviveHealth      = c.Bind("Revive", "Health", 0,
                "Health they come back with (0 = full health, like the game's own revive).");

            RaiseDeadCharges  = c.Bind("RaiseDead", "Charges", 1, "Max charges.");
            RaiseDeadRecharge = c.Bind("RaiseDead", "RechargeSeconds", 120.0f, "Seconds for the charge to come back.");
            // The range 1-8 is only stated in the description and is not enforced by this Bind.
            RaiseDeadCount    = c.Bind("RaiseDead", "Skeletons", 4, "How many skeletons rise (1-8), each from its own portal.");
            RaiseDeadDuration = c.Bind("RaiseDead", "DurationSeconds", 30.0f, "How long the skeletons fight before crumbling.");
            RaiseDeadDamage   = c.Bind("RaiseDead", "Damage", 25, "Damage each skeleton blow does to a monster (also stuns).");
            RaiseDeadPropDamage = c.Bind("RaiseDead", "PropDamage", 60,
                "Damage each skeleton blow does to breakable objects. With no monsters around, the skeletons smash furniture nearby (never valuables).");
            RaiseDeadHitsToBreak = c.Bind("RaiseDead", "HitsToBreak", 3, "A skeleton crumbles after taking this many hits.");
            RaiseDeadSecret   = c.Bind("RaiseDead", "Secret", true, "Hide Raise Dead from the wand's spell list (it still works by voice).");
        }

        // Replaces a phrase still set to an older default with the current default, leaving anything the player changed alone.
        private static void Upgrade(ConfigEntry<string> entry, int version, params string[] oldDefaults)
        {
            // Runs only while the saved settings version is below this upgrade's version, so a
            // phrase is rewritten at most once per upgrade step. Something else must raise
            // SettingsVersion after all upgrades run, or this check passes on every launch.
            if (SettingsVersion.Value >= version) return;
            // The player's value is normalised once here and each old default is normalised in the
            // loop, so "rin-negan|rinne gan" still counts as equal to "RINNE GAN | RIN NEGAN" only
            // if the alternatives come in the same order.
            string current = SamePhrase(entry.Value);
            foreach (string oldDefault in oldDefaults)
            {
                // Only an exact match after normalising counts. A phrase the player edited, even
                // by adding one alternative, differs and is left as it is.
                if (current != SamePhrase(oldDefault)) continue;
                // Writing Value on a ConfigEntry updates the entry in memory. The cast is needed
                // because DefaultValue is typed as object.
                entry.Value = (string)entry.DefaultValue;
                Plugin.Log?.LogInfo("Config: " + entry.Definition.Key + " was the old default '" + oldDefault + "', now '" + entry.Value + "'.");
                // Stops at the first matching old default. Once the entry holds the current
                // default, checking the rest would be wasted work.
                return;
            }
        }

        // The phrase with case, hyphens and spacing made uniform, for comparing.
        private static string SamePhrase(string phrase)
        {
            // Builds one normalised string per alternative. Joining them keeps the alternatives in
            // order, so the comparison is order-sensitive.
            List<string> words = new List<string>();
            // A null phrase is treated as empty, so SamePhrase(null) returns an empty string
            // instead of throwing. ToUpperInvariant makes case not matter whatever the system
            // culture is.
            foreach (string alt in (phrase ?? string.Empty).ToUpperInvariant()
                                                           .Split('|', System.StringSplitOptions.None))
            {
                // Spaces, tabs and hyphens all separate words, and runs of them collapse. For
                // example " rin--negan " becomes the parts RIN and NEGAN, which join as "RIN
                // NEGAN".
                string[] parts = alt.Split(new[] { ' ', '\t', '-' }, System.StringSplitOptions.RemoveEmptyEntries);
                // An alternative with no words, such as one from "A||B" or a trailing "|", is
                // dropped. So "A||B" and "A|B" compare equal.
                if (parts.Length > 0) words.Add(string.Join(" ", parts));
            }
            return string.Join("|", words);
        }

        /// <summary>
        /// Binds the Dagon Wand settings. The phrase spells SKANDA because that is how the speech
        /// dictionary hears the spoken word, so correcting the spelling would stop it matching.
        /// </summary>
        private static void BindDagon(ConfigFile c)
        {
            DagonWandName    = c.Bind("DagonWand", "WandName", "Dagon Wand", "Name shown in the shop and when holding the wand.");

            WaterTorrentPhrase = c.Bind("Incantations", "WaterTorrent", "WATER TORRENT",
                "Dagon Wand. Say 'water torrent'. Restart the game after changing.");
            DeathSwarmPhrase   = c.Bind("Incantations", "DeathSwarm", "DEATH SWARM",
                "Dagon Wand. Say 'death swarm'. Restart the game after changing.");
            SharkPhrase        = c.Bind("Incantations", "Shark", "SHARK",
                "Dagon Wand. Say 'shark'. Restart the game after changing.");
            // The key name is used as it stands. Renaming it would orphan the value already saved
            // in players' files.
            DagonDomainPhrase  = c.Bind("Incantations", "HorizonOfTheCaptivatingSkanda",
                "DOMAIN EXPANSION HORIZON OF THE CAPTIVATING SKANDA | HORIZON OF THE CAPTIVATING SKANDA",
                "Secret Dagon Wand spell. Say 'domain expansion: horizon of the captivating skandha' ('skandha' is heard as SKANDA). Separate alternatives with |. Restart the game after changing.");

            WaterTorrentCharges   = c.Bind("WaterTorrent", "Charges", 3, "Max charges.");
            WaterTorrentRecharge  = c.Bind("WaterTorrent", "RechargeSeconds", 10.0f, "Seconds for each used charge to come back.");
            WaterTorrentRange     = c.Bind("WaterTorrent", "Range", 25.0f, "How far the jet reaches (meters). Walls stop it; monsters, players and objects don't.");
            WaterTorrentWidth     = c.Bind("WaterTorrent", "Width", 1.2f, "How wide the jet hits (meters).");
            // Damage values for this spell are totals spread over three pulses. For example 35
            // enemy damage gives roughly 11-12 per pulse.
            WaterTorrentDuration  = c.Bind("WaterTorrent", "DurationSeconds", 1.0f, "How long the jet blasts. Damage is split over three pulses in that time.");
            WaterTorrentEnemyDamage = c.Bind("WaterTorrent", "EnemyDamage", 35, "Total damage to each monster in the jet (also stuns).");
            WaterTorrentPlayerDamage = c.Bind("WaterTorrent", "PlayerDamage", 10,
                "Total damage to other players in the jet when FriendlyFire is on (never you).");
            WaterTorrentPropDamage = c.Bind("WaterTorrent", "PropDamage", 50, "Total damage to breakable objects in the jet.");
            WaterTorrentForce     = c.Bind("WaterTorrent", "KnockbackForce", 14.0f, "How hard each pulse knocks things back along the jet.");

            DeathSwarmCharges     = c.Bind("DeathSwarm", "Charges", 1, "Max charges.");
            DeathSwarmRecharge    = c.Bind("DeathSwarm", "RechargeSeconds", 35.0f, "Seconds for the charge to come back.");
            DeathSwarmRange       = c.Bind("DeathSwarm", "Range", 25.0f, "How far the swarm surges (meters). Walls stop it.");
            DeathSwarmWidth       = c.Bind("DeathSwarm", "Width", 6.0f, "How wide the swarm is (meters).");
            DeathSwarmSeconds     = c.Bind("DeathSwarm", "SecondsToFullRange", 2.0f, "How long the front of the swarm takes to cover the full range.");
            DeathSwarmEnemyDamage = c.Bind("DeathSwarm", "EnemyDamage", 70, "Total damage to each monster the swarm passes over (three bites).");
            DeathSwarmPlayerDamage = c.Bind("DeathSwarm", "PlayerDamage", 20,
                "Total damage to other players in its path when FriendlyFire is on (never you).");
            DeathSwarmPropDamage  = c.Bind("DeathSwarm", "PropDamage", 100, "Total damage to each breakable object in its path.");

            SharkCharges          = c.Bind("Shark", "Charges", 2, "Max charges.");
            SharkRecharge         = c.Bind("Shark", "RechargeSeconds", 20.0f, "Seconds for each used charge to come back. Nothing in range gives the charge back.");
            SharkRange            = c.Bind("Shark", "Range", 25.0f, "The shark goes for the nearest monster within this distance of you, or the nearest breakable object if there are no monsters (meters).");
            SharkDamage           = c.Bind("Shark", "BiteDamage", 40, "Damage the bite does to a monster (also stuns).");
            SharkPropDamage       = c.Bind("Shark", "PropDamage", 80, "Damage the bite does to an object (anything it doesn't break is flung toward you).");
            SharkDrag             = c.Bind("Shark", "DragToYou", true, "The shark drags the monster it bites to just in front of you.");

            DagonDomainCharges    = c.Bind("DagonDomain", "Charges", 1, "Max charges.");
            DagonDomainRecharge   = c.Bind("DagonDomain", "RechargeSeconds", 150.0f, "Seconds for the charge to come back.");
            DagonDomainDuration   = c.Bind("DagonDomain", "DurationSeconds", 20.0f, "How long the beach lasts.");
            DagonDomainRadius     = c.Bind("DagonDomain", "Radius", 14.0f, "Size of the beach (meters).");
            DagonDomainDamage     = c.Bind("DagonDomain", "Damage", 10, "Damage to every monster on the beach each second. It can't be dodged.");
            DagonDomainPlayerDamage = c.Bind("DagonDomain", "PlayerDamage", 5,
                "Damage to other players on the beach each second when FriendlyFire is on (never you).");
            DagonDomainPropDamage = c.Bind("DagonDomain", "PropDamage", 25, "Damage to a few breakable objects on the beach each second (never valuables).");
            // 0 turns stunning off. With 3, a monster is stunned on its 3rd, 6th, 9th hit and so
            // on.
            DagonDomainStunEvery  = c.Bind("DagonDomain", "StunEveryHits", 3, "Every this many hits a monster is also stunned (0 = never).");
            DagonDomainSecret     = c.Bind("DagonDomain", "Secret", true, "Hide the domain expansion from the wand's spell list (it still works by voice).");
        }
    }
}
