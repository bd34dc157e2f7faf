/*
 * Declares the BepInEx config entries for the five wands bound here, and rewrites a stored spoken
 * phrase when it still matches a listed earlier default. Each Bind method takes the open
 * ConfigFile and creates a name entry in the wand's own section. It then adds one phrase entry per
 * spell in the shared Incantations section, plus a section of tuning numbers per spell, storing
 * every result in a static field of the partial Cfg class. Upgrade is called right after a phrase
 * is bound. It compares the stored text with the listed values through SamePhrase, which folds
 * case, hyphens and spacing so that real player edits are left alone.
 */
using System.Collections.Generic;
using BepInEx.Configuration;
using UnityEngine;

namespace JujutsuWand
{
    // Every number and spoken word is here, with a note saying what it does.
    internal static partial class Cfg
    {

        /// <summary>
        /// ConfigFile.Bind returns the value already saved in the file when that section and key
        /// exist, and writes the given default only otherwise. Editing a default here therefore
        /// changes nothing for a player whose file already holds the key. The entry's generic type
        /// comes from the default literal: 3 gives an int entry and 8f a float entry, so each
        /// literal has to keep matching the type of the field it is assigned to.
        /// </summary>
        private static void BindNen(ConfigFile c)
        {
            // The wand name lives in the wand's own section. Every spoken phrase in this file
            // instead goes into the one Incantations section, so the keys there must stay distinct
            // across all wands; a repeated section and key pair would refer to the same setting.
            NenWandName = c.Bind("NenWand", "WandName", "Nen Wand", "Name shown in the shop and when holding the wand.");

            // Phrase values are uppercase words with alternatives split by |. When Upgrade
            // compares them through SamePhrase, 'bungee-gum' and 'BUNGEE   GUM' count as the same
            // text.
            BungeePhrase = c.Bind("Incantations", "BungeeGum", "BUNGEE GUM", "Say 'bungee gum'. Separate alternatives with |. Restart the game after changing.");
            GodspeedPhrase = c.Bind("Incantations", "Godspeed", "GODSPEED | GOD SPEED", "Say 'godspeed'. Separate alternatives with |. Restart the game after changing.");
            SpiritualPhrase = c.Bind("Incantations", "SpiritualMessage", "SPIRITUAL MESSAGE", "Say 'spiritual message'. Restart the game after changing.");
            GuanyinPhrase = c.Bind("Incantations", "GuanyinBodhisattva", "HUNDRED TYPE GUANYIN BODHISATTVA | GUANYIN BODHISATTVA | HUNDRED TYPE GUANYIN", "Secret Nen Wand spell. Say '(one) hundred-type guanyin bodhisattva'. Separate alternatives with |. Restart the game after changing.");

            // Every spell section reuses the same key names, such as Charges and RechargeSeconds.
            // They stay separate settings because BepInEx identifies an entry by its section and
            // key together.
            BungeeCharges = c.Bind("BungeeGum", "Charges", 3, "Max charges.");
            BungeeRecharge = c.Bind("BungeeGum", "RechargeSeconds", 8f, "Seconds for each used charge to come back.");
            BungeeRange = c.Bind("BungeeGum", "Range", 30f, "How far the gum can reach (meters). Missing gives the charge back.");
            BungeeSpeed = c.Bind("BungeeGum", "PullSpeed", 24f, "How fast the gum yanks you toward where it stuck (meters per second).");
            BungeeImpactDamage = c.Bind("BungeeGum", "ImpactDamage", 30, "Damage to monsters when you slam into where the gum stuck (0 = none). Also stuns.");
            BungeePropDamage = c.Bind("BungeeGum", "PropDamage", 60, "Damage to breakable objects where you slam in (0 = none).");

            GodspeedCharges = c.Bind("Godspeed", "Charges", 1, "Max charges.");
            // With the defaults, the charge returns 120 seconds after casting while the boost
            // lasts 60. The charge is therefore back 60 seconds after the boost ends, provided
            // recharge and duration keep these values.
            GodspeedRecharge = c.Bind("Godspeed", "RechargeSeconds", 120f, "Seconds for the charge to come back (counted from when you cast it).");
            GodspeedDuration = c.Bind("Godspeed", "DurationSeconds", 60f, "How long the speed boost lasts.");
            GodspeedMultiplier = c.Bind("Godspeed", "SpeedMultiplier", 2.0f, "Walking and running speed multiplier (2 = double).");

            SpiritualCharges = c.Bind("SpiritualMessage", "Charges", 1, "Max charges.");
            SpiritualRecharge = c.Bind("SpiritualMessage", "RechargeSeconds", 60f, "Seconds for the charge to come back. No route (e.g. in the lobby) gives the charge back.");
            // The 1-12 range appears only in the description. This Bind call attaches no
            // acceptable-value range, so any integer written in the file comes back unchanged from
            // the entry.
            SpiritualCopies = c.Bind("SpiritualMessage", "Copies", 6, "How many mini copies of you run to the exit (1-12).");
            SpiritualDuration = c.Bind("SpiritualMessage", "DurationSeconds", 90f, "How long the copies stay before vanishing.");
            SpiritualLead = c.Bind("SpiritualMessage", "LeadDistance", 14f, "The copies stay about this far ahead of you and wait for you to follow (meters). 0 = they run all the way without waiting.");
            SpiritualSpeed = c.Bind("SpiritualMessage", "RunSpeed", 5f, "How fast the copies run (meters per second).");

            GuanyinCharges = c.Bind("GuanyinBodhisattva", "Charges", 1, "Max charges.");
            GuanyinRecharge = c.Bind("GuanyinBodhisattva", "RechargeSeconds", 150f, "Seconds for the charge to come back.");
            GuanyinDuration = c.Bind("GuanyinBodhisattva", "DurationSeconds", 7f, "How long the statue stays and strikes.");
            GuanyinRadius = c.Bind("GuanyinBodhisattva", "Radius", 22f, "Monsters within this distance of you get struck (meters).");
            GuanyinStrikeInterval = c.Bind("GuanyinBodhisattva", "StrikeIntervalSeconds", 0.2f, "Seconds between palm strikes.");
            GuanyinPalmRadius = c.Bind("GuanyinBodhisattva", "PalmRadius", 2.3f, "Size of the area each palm smashes (meters).");
            GuanyinEnemyDamage = c.Bind("GuanyinBodhisattva", "EnemyDamage", 60, "Damage per palm to monsters. Also stuns and knocks down.");
            GuanyinPlayerDamage = c.Bind("GuanyinBodhisattva", "PlayerDamage", 30, "Damage per palm to other players when FriendlyFire is on (never you).");
            GuanyinPropDamage = c.Bind("GuanyinBodhisattva", "PropDamage", 100, "Damage per palm to breakable objects.");
            GuanyinSecret = c.Bind("GuanyinBodhisattva", "Secret", true, "Hide 100-Type Guanyin Bodhisattva from the wand's spell list (it still works by voice).");
        }

        /// <summary>
        /// Binds the Sasuke Wand entries. Two of its phrase entries are passed to Upgrade
        /// immediately after binding, so the entry exists before its value is read. Because Upgrade
        /// reads SettingsVersion.Value, SettingsVersion has to be bound before this method runs.
        /// </summary>
        private static void BindSasuke(ConfigFile c)
        {
            SasukeWandName = c.Bind("SasukeWand", "WandName", "Sasuke Wand", "Name shown in the shop and when holding the wand.");

            RinneganPhrase = c.Bind("Incantations", "Rinnegan", "SWAP", "Sasuke Wand's Rinnegan. Say 'swap'. Separate alternatives with |. Restart the game after changing.");
            // Upgrade acts only while SettingsVersion.Value is below 1. A file holding 'Rinne-gan
            // |  rin negan' normalizes to RINNE GAN|RIN NEGAN, matches the listed value and is
            // rewritten to SWAP. A file holding 'RIN NEGAN | RINNE GAN' keeps its text, because
            // SamePhrase keeps alternatives in their order.
            Upgrade(RinneganPhrase, 1, "RINNE GAN | RIN NEGAN");
            GenjutsuPhrase = c.Bind("Incantations", "Genjutsu", "GEN JUTSU | GAN JUTSU | GET JUTSU | ILLUSION", "Sasuke Wand. Say 'genjutsu' or 'illusion'. 'Genjutsu' isn't in the speech dictionary: said with a soft g it's heard as GEN JUTSU, with a hard g as GAN JUTSU or GET JUTSU, so all of those work. Separate alternatives with |. Restart the game after changing.");
            // The listed value is one of the current default's own alternatives. A file holding
            // just GEN JUTSU, in any case or spacing, is widened to the full four-alternative
            // default. A file that already adds GAN JUTSU no longer matches and is left as it is.
            Upgrade(GenjutsuPhrase, 1, "GEN JUTSU");
            AmaterasuPhrase = c.Bind("Incantations", "Amaterasu", "AMATERASU", "Say 'amaterasu'. Restart the game after changing.");
            CurseMarkPhrase = c.Bind("Incantations", "CurseMark", "CURSE MARK | CURSED SEAL", "Secret Sasuke Wand spell. Say 'curse mark'. Separate alternatives with |. Restart the game after changing.");

            // The section is named SasukeChidori rather than a bare spell name, so these keys get
            // a section of their own instead of sharing one with another wand's Chidori entries.
            SasukeChidoriCharges = c.Bind("SasukeChidori", "Charges", 3, "Max charges.");
            SasukeChidoriRecharge = c.Bind("SasukeChidori", "RechargeSeconds", 10f, "Seconds for each used charge to come back.");
            SasukeChidoriRange = c.Bind("SasukeChidori", "Range", 35f, "How far the lightning reaches (meters).");
            SasukeChidoriSpeed = c.Bind("SasukeChidori", "Speed", 45f, "How fast the lightning reaches out (meters per second).");
            SasukeChidoriRadius = c.Bind("SasukeChidori", "BlastRadius", 1.8f, "Size of the blast where the lightning hits (meters).");
            SasukeChidoriEnemyDamage = c.Bind("SasukeChidori", "EnemyDamage", 55, "Damage to monsters. Also stuns and knocks back.");
            SasukeChidoriPlayerDamage = c.Bind("SasukeChidori", "PlayerDamage", 30, "Damage to other players when FriendlyFire is on (never you).");
            SasukeChidoriPropDamage = c.Bind("SasukeChidori", "PropDamage", 80, "Damage to breakable furniture.");

            RinneganCharges = c.Bind("Rinnegan", "Charges", 3, "Max charges.");
            RinneganRecharge = c.Bind("Rinnegan", "RechargeSeconds", 10f, "Seconds for each used charge to come back.");
            RinneganGreySeconds = c.Bind("Rinnegan", "GreySeconds", 1.2f, "How long the world loses its colour after a swap.");

            GenjutsuCharges = c.Bind("Genjutsu", "Charges", 1, "Max charges (same as Shadow Clone Jutsu by default).");
            GenjutsuRecharge = c.Bind("Genjutsu", "RechargeSeconds", 45f, "Seconds for the charge to come back (same as Shadow Clone Jutsu by default). No monsters nearby gives the charge back.");
            GenjutsuRadius = c.Bind("Genjutsu", "Radius", 15f, "Monsters this close to you each get an illusion of themselves to fight (meters).");
            GenjutsuDuration = c.Bind("Genjutsu", "DurationSeconds", 12f, "How long the illusions last.");
            GenjutsuMaxIllusions = c.Bind("Genjutsu", "MaxIllusions", 6, "Most monsters caught at once.");

            AmaterasuCharges = c.Bind("Amaterasu", "Charges", 1, "Max charges.");
            AmaterasuRecharge = c.Bind("Amaterasu", "RechargeSeconds", 40f, "Seconds for the charge to come back. Missing gives it back.");
            AmaterasuRange = c.Bind("Amaterasu", "Range", 40f, "How far away the target can be (meters).");
            AmaterasuEnemyDps = c.Bind("Amaterasu", "EnemyDamagePerSecond", 12, "Burn damage per second to a monster (it burns until it dies).");
            AmaterasuPropDps = c.Bind("Amaterasu", "PropDamagePerSecond", 25, "Burn damage per second to an object (it burns until it breaks).");
            AmaterasuPlayerDps = c.Bind("Amaterasu", "PlayerDamagePerSecond", 8, "Burn damage per second to another player when FriendlyFire is on (players only burn for 8 seconds).");
            AmaterasuMaxSeconds = c.Bind("Amaterasu", "MaxBurnSeconds", 120f, "Safety limit: flames go out after this long even if the target is still standing.");

            CurseCharges = c.Bind("CurseMark", "Charges", 1, "Max charges.");
            CurseRecharge = c.Bind("CurseMark", "RechargeSeconds", 90f, "Seconds for the charge to come back.");
            CurseDuration = c.Bind("CurseMark", "DurationSeconds", 30f, "How long the Curse Mark lasts.");
            // An int default, so this entry is ConfigEntry<int>. Writing 200f here would change
            // its type and no longer fit an int field.
            CurseHealth = c.Bind("CurseMark", "Health", 200, "Your health is set to this (and your max health raised to it) while it lasts.");
            CurseSpeed = c.Bind("CurseMark", "SpeedMultiplier", 2.0f, "Walking and running speed multiplier while it lasts (2 = double).");
            CurseSecret = c.Bind("CurseMark", "Secret", true, "Hide Curse Mark from the wand's spell list (it still works by voice).");
        }

        /// <summary>
        /// Binds the Pokeyman2 entries, following the same pattern: name, phrases in Incantations,
        /// then one section per spell. No Upgrade call is made for these phrases, so their stored
        /// text is never rewritten here.
        /// </summary>
        private static void BindPokeyman2(ConfigFile c)
        {
            Poke2WandName = c.Bind("Pokeyman2", "WandName", "Pokeyman2", "Name shown in the shop and when holding the wand.");

            BodySlamPhrase = c.Bind("Incantations", "BodySlam", "BODY SLAM", "Pokeyman2. Say 'body slam'. Separate alternatives with |. Restart the game after changing.");
            GunkShotPhrase = c.Bind("Incantations", "GunkShot", "GUNK SHOT", "Pokeyman2. Say 'gunk shot'. Restart the game after changing.");
            TrickRoomPhrase = c.Bind("Incantations", "TrickRoom", "TRICK ROOM", "Pokeyman2. Say 'trick room'. Restart the game after changing.");
            FlyPhrase = c.Bind("Incantations", "Fly", "FLY", "Secret Pokeyman2 spell. Say 'fly'. Restart the game after changing.");

            BodySlamCharges = c.Bind("BodySlam", "Charges", 2, "Max charges.");
            BodySlamRecharge = c.Bind("BodySlam", "RechargeSeconds", 12f, "Seconds for each used charge to come back.");
            // LeapDistance and Radius share the default 4.5 but are separate entries. Changing one
            // leaves the other at its own value.
            BodySlamLeap = c.Bind("BodySlam", "LeapDistance", 4.5f, "How far forward you leap before slamming down (meters). Walls stop you sooner.");
            BodySlamRadius = c.Bind("BodySlam", "Radius", 4.5f, "Everything within this distance of where you land gets hit (meters).");
            BodySlamEnemyDamage = c.Bind("BodySlam", "EnemyDamage", 60, "Damage to monsters. Also stuns and knocks them away.");
            BodySlamPlayerDamage = c.Bind("BodySlam", "PlayerDamage", 30, "Damage to other players when FriendlyFire is on (never you: you can't be hurt during the slam).");
            BodySlamPropDamage = c.Bind("BodySlam", "PropDamage", 100, "Damage to breakable objects.");

            GunkCharges = c.Bind("GunkShot", "Charges", 1, "Max charges.");
            GunkRecharge = c.Bind("GunkShot", "RechargeSeconds", 25f, "Seconds for the charge to come back.");
            GunkRange = c.Bind("GunkShot", "Range", 40f, "How far the glob flies (meters).");
            GunkSpeed = c.Bind("GunkShot", "Speed", 18f, "Glob speed (meters per second).");
            GunkRadius = c.Bind("GunkShot", "SplashRadius", 3.2f, "Size of the splash where the glob lands (meters).");
            GunkEnemyDamage = c.Bind("GunkShot", "EnemyDamage", 120, "Damage to monsters caught in the splash. Also stuns and knocks back.");
            GunkPlayerDamage = c.Bind("GunkShot", "PlayerDamage", 50, "Damage to other players caught in the splash when FriendlyFire is on (never you).");
            GunkPropDamage = c.Bind("GunkShot", "PropDamage", 200, "Damage to breakable furniture caught in the splash.");

            TrickRoomCharges = c.Bind("TrickRoom", "Charges", 1, "Max charges.");
            TrickRoomRecharge = c.Bind("TrickRoom", "RechargeSeconds", 90f, "Seconds for the charge to come back.");
            TrickRoomDuration = c.Bind("TrickRoom", "DurationSeconds", 15f, "How long Trick Room lasts.");
            // 0 acts as a mode switch (whole map) rather than a size. The literal stays 0f so the
            // entry remains a float entry alongside the other radius values.
            TrickRoomRadius = c.Bind("TrickRoom", "RoomSize", 0f, "0 = the whole map. Otherwise only inside a room this far out from where you cast it (meters), and the room stays visible.");
            // A fraction of normal speed, not a multiplier added on top: 0.15 leaves 15%, whereas
            // PlayerSpeed 1.75 below raises players to 175%.
            TrickRoomEnemySpeed = c.Bind("TrickRoom", "MonsterSpeed", 0.15f, "Monster speed while it lasts (0.15 = 15% of normal: extremely slow). Their animations slow down too.");
            TrickRoomFriendlySpeed = c.Bind("TrickRoom", "PlayerSpeed", 1.75f, "Walking and running speed multiplier for every player while it lasts.");

            FlyCharges = c.Bind("Fly", "Charges", 1, "Max charges.");
            FlyRecharge = c.Bind("Fly", "RechargeSeconds", 120f, "Seconds for the charge to come back.");
            FlyDuration = c.Bind("Fly", "DurationSeconds", 60f, "How long the bird carries you.");
            FlySpeed = c.Bind("Fly", "FlySpeed", 11f, "Flying speed (meters per second). Fly where you look; jump climbs, crouch dives.");
            FlyClimb = c.Bind("Fly", "ClimbSpeed", 7f, "Up/down speed while holding jump or crouch (meters per second).");
            // A true/false default makes this a ConfigEntry<bool>, read as an on/off switch in the
            // config file.
            FlyThirdPerson = c.Bind("Fly", "ThirdPersonCamera", true, "Switch to the third-person camera while flying, so you can see the bird.");
            FlySecret = c.Bind("Fly", "Secret", true, "Hide Fly from the wand's spell list (it still works by voice).");
        }

        /// <summary>
        /// Binds the Transmutation Deluxe entries. The MiniMe and SuperSize phrases list both a
        /// spaced and a joined spelling. SamePhrase treats those as different words, because it
        /// splits only on spaces, tabs and hyphens.
        /// </summary>
        private static void BindTransmutation(ConfigFile c)
        {
            TransWandName = c.Bind("TransmutationDeluxe", "WandName", "Transmutation Deluxe", "Name shown in the shop and when holding the wand.");

            MiniMePhrase = c.Bind("Incantations", "MiniMe", "MINI ME | MINIME", "Transmutation Deluxe. Say 'mini me'. Separate alternatives with |. Restart the game after changing.");
            SuperSizePhrase = c.Bind("Incantations", "SuperSize", "SUPER SIZE | SUPERSIZE", "Transmutation Deluxe. Say 'super size'. Restart the game after changing.");
            CopyPhrase = c.Bind("Incantations", "Copy", "COPY", "Transmutation Deluxe. Say 'copy' while aiming at a monster or an object. Restart the game after changing.");
            DuplicatePhrase = c.Bind("Incantations", "Duplicate", "DUPLICATE", "Secret Transmutation Deluxe spell. Say 'duplicate' while aiming at a monster or an object. Restart the game after changing.");

            MiniMeCharges = c.Bind("MiniMe", "Charges", 1, "Max charges.");
            MiniMeRecharge = c.Bind("MiniMe", "RechargeSeconds", 90f, "Seconds for the charge to come back.");
            MiniMeDuration = c.Bind("MiniMe", "DurationSeconds", 60f, "How long you stay small.");
            MiniMeScale = c.Bind("MiniMe", "Size", 0.3f, "Your size while it lasts (0.3 = 30% of normal; the game's own shrink spell is 0.5).");
            MiniMeSpeed = c.Bind("MiniMe", "SpeedMultiplier", 3f, "Walking and running speed multiplier while it lasts.");

            SuperSizeCharges = c.Bind("SuperSize", "Charges", 1, "Max charges.");
            SuperSizeRecharge = c.Bind("SuperSize", "RechargeSeconds", 90f, "Seconds for the charge to come back.");
            SuperSizeDuration = c.Bind("SuperSize", "DurationSeconds", 60f, "How long you stay big.");
            // Size is a scale factor: 2 doubles and 0.3 above shrinks to 30%. It is a float like
            // the other Size entry.
            SuperSizeScale = c.Bind("SuperSize", "Size", 2f, "Your size while it lasts (2 = double). On your own screen you shrink just enough to fit through doorways.");
            SuperSizeEnemyDamage = c.Bind("SuperSize", "EnemyDamage", 25, "Damage to a monster each time you touch it (at most a little more than once a second). Also stuns and knocks it away.");
            // Defaults to 0, the value the description gives for no damage. It is an int, while
            // SuperSize's other damage entries default above zero.
            SuperSizePlayerDamage = c.Bind("SuperSize", "PlayerDamage", 0, "Damage to other players you touch when FriendlyFire is on (0 = none).");
            SuperSizePropDamage = c.Bind("SuperSize", "PropDamage", 50, "Damage to breakable furniture you touch.");

            CopyCharges = c.Bind("Copy", "Charges", 1, "Max charges.");
            CopyRecharge = c.Bind("Copy", "RechargeSeconds", 60f, "Seconds for the charge to come back. Aiming at nothing gives it back.");
            CopyDuration = c.Bind("Copy", "DurationSeconds", 30f, "How long you stay disguised. Monsters ignore you the whole time.");
            CopyRange = c.Bind("Copy", "Range", 40f, "How far away the thing you copy can be (meters).");
            CopyThirdPerson = c.Bind("Copy", "ThirdPersonCamera", true, "Switch to the third-person camera while disguised, so you can see what you've become.");

            DuplicateCharges = c.Bind("Duplicate", "Charges", 2, "Max charges.");
            DuplicateRecharge = c.Bind("Duplicate", "RechargeSeconds", 30f, "Seconds for each used charge to come back. Aiming at nothing gives it back.");
            DuplicateRange = c.Bind("Duplicate", "Range", 40f, "How far away the target can be (meters).");
            // The 1-6 range is only stated in the description; this call does not enforce it.
            DuplicateCopies = c.Bind("Duplicate", "Copies", 2, "How many copies appear (1-6).");
            DuplicateBrawlSeconds = c.Bind("Duplicate", "MonsterCopySeconds", 20f, "Copies of a monster fight the original (and each other) for this long, then the survivors fade away. Copies of objects stay.");
            DuplicateBrawlDamage = c.Bind("Duplicate", "BrawlDamage", 20, "Damage each blow does when the monsters fight (objects next to them get hit too).");
            DuplicateSecret = c.Bind("Duplicate", "Secret", true, "Hide Duplicate from the wand's spell list (it still works by voice).");
        }

        /// <summary>
        /// Binds the Shadow Magician Wand entries. Some Bind calls wrap their description onto a
        /// second line, but each is still a single call. The extra spaces before = only align the
        /// fields.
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
            // 150.0f and 150f are the same float literal. Either way the entry is
            // ConfigEntry<float>.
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
            // 0 is a special value here, meaning full health, not zero health. Any positive number
            // sets the health directly.
            ReviveHealth      = c.Bind("Revive", "Health", 0,
                "Health they come back with (0 = full health, like the game's own revive).");

            RaiseDeadCharges  = c.Bind("RaiseDead", "Charges", 1, "Max charges.");
            RaiseDeadRecharge = c.Bind("RaiseDead", "RechargeSeconds", 120.0f, "Seconds for the charge to come back.");
            // The 1-8 range is only in the description; no bound is attached to this entry.
            RaiseDeadCount    = c.Bind("RaiseDead", "Skeletons", 4, "How many skeletons rise (1-8), each from its own portal.");
            RaiseDeadDuration = c.Bind("RaiseDead", "DurationSeconds", 30.0f, "How long the skeletons fight before crumbling.");
            RaiseDeadDamage   = c.Bind("RaiseDead", "Damage", 25, "Damage each skeleton blow does to a monster (also stuns).");
            RaiseDeadPropDamage = c.Bind("RaiseDead", "PropDamage", 60,
                "Damage each skeleton blow does to breakable objects. With no monsters around, the skeletons smash furniture nearby (never valuables).");
            // An int count of hits, not an amount of health. Each hit counts once whatever its
            // damage.
            RaiseDeadHitsToBreak = c.Bind("RaiseDead", "HitsToBreak", 3, "A skeleton crumbles after taking this many hits.");
            RaiseDeadSecret   = c.Bind("RaiseDead", "Secret", true, "Hide Raise Dead from the wand's spell list (it still works by voice).");
        }

        // Replaces a phrase still set to an older default with the current default, leaving anything the player changed alone.
        private static void Upgrade(ConfigEntry<string> entry, int version, params string[] oldDefaults)
        {
            // The version check comes first, so once SettingsVersion.Value reaches the given
            // number, Upgrade does nothing. A player who deliberately types an old default back in
            // afterwards keeps it. Upgrade does not change SettingsVersion itself.
            if (SettingsVersion.Value >= version) return;
            // The stored value is normalized once, outside the loop, and then compared with each
            // listed value normalized the same way.
            string current = SamePhrase(entry.Value);
            foreach (string oldDefault in oldDefaults)
            {
                // A listed value that doesn't match moves on to the next one. If none match, the
                // loop ends and the entry keeps whatever the player wrote.
                if (current != SamePhrase(oldDefault)) continue;
                // DefaultValue is exposed as object, hence the cast. It holds the default given to
                // Bind, which is a string for every phrase entry passed here.
                entry.Value = (string)entry.DefaultValue;
                // With Plugin.Log null, the ?. skips only the message; the value has already been
                // replaced on the line above.
                Plugin.Log?.LogInfo("Config: " + entry.Definition.Key + " was the old default '" + oldDefault + "', now '" + entry.Value + "'.");
                // Stops at the first match. Once the entry holds the default, later listed values
                // cannot change the outcome.
                return;
            }
        }

        // The phrase with case, hyphens and spacing made uniform, for comparing.
        private static string SamePhrase(string phrase)
        {
            // Collects one normalized string per non-empty alternative, keeping their original
            // order.
            List<string> words = new List<string>();
            // A null phrase is treated as empty and yields "". ToUpperInvariant makes letter case
            // fold the same way whatever the machine's culture is.
            foreach (string alt in (phrase ?? string.Empty).ToUpperInvariant()
                                                           .Split('|', System.StringSplitOptions.None))
            {
                // Splitting on spaces, tabs and hyphens with empty entries removed collapses runs
                // of separators. '  GAN--JUTSU ' becomes the parts GAN and JUTSU.
                string[] parts = alt.Split(new[] { ' ', '\t', '-' }, System.StringSplitOptions.RemoveEmptyEntries);
                // Alternatives with no words are dropped, so 'A || B' and 'A|B' normalize alike,
                // and '|' alone gives "".
                if (parts.Length > 0) words.Add(string.Join(" ", parts));
            }
            // Alternatives are joined with a bare |, with no surrounding spaces. Example:
            // 'gen-jutsu |  Gan Jutsu' gives GEN JUTSU|GAN JUTSU.
            return string.Join("|", words);
        }
    }
}
