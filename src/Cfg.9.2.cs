/*
 * Registers the configuration entries for the Tobirama, Yamato and Yuta wands and for the beginner
 * tree with a BepInEx ConfigFile, and stores each returned ConfigEntry in a static member of Cfg.
 * Each Bind call takes a section, a key, a default and a description. The type of the default
 * literal (int, float, bool or string) sets the entry's type. A value already in the file wins
 * over the default, which is written only when the key is missing. Spell phrases for every wand
 * share one Incantations section, while each spell's numbers get a section of their own. The four
 * methods set separate members, so they can run in any order, but they must run before those
 * members are read.
 */
using BepInEx.Configuration;

namespace JujutsuWand
{
    internal static partial class Cfg
    {

        /// <summary>
        /// Declared without an access modifier, so it is private like the other binders. It fills
        /// every Tobirama member from the ConfigFile it is given.
        /// </summary>
        static void BindTobirama(ConfigFile c)
        {
            // A setting is identified in the file by its section and key together. Renaming either
            // one means values players already saved under the old name are no longer read, and
            // the default returns.
            TobiramaWandName = c.Bind("TobiramaWand", "WandName", "Tobirama Wand", "Name shown in the shop and when holding the wand.");

            // Alternative phrases go in one string, separated by '|' with spaces around the bars.
            // The description tells players to restart the game, so edits made while it runs are
            // not meant to take effect.
            TobiramaDragonPhrase = c.Bind("Incantations", "TobiramaWaterDragonBullet", "WATER DRAGON BULLET | WATER DRAGON",
                "Tobirama Wand. Say 'water dragon bullet' (or just 'water dragon') while aiming at what it should hit. Separate alternatives with |. Restart the game after changing.");
            TobiramaWallPhrase   = c.Bind("Incantations", "TobiramaWaterFormationWall", "WATER FORMATION WALL | WATER WALL",
                "Tobirama Wand. Say 'water formation wall' (or 'water wall'). Restart the game after changing.");
            TobiramaSlashPhrase  = c.Bind("Incantations", "TobiramaThunderGodSlash", "THUNDER GOD SLASH",
                "Tobirama Wand. Say 'thunder god slash'. Restart the game after changing.");
            TobiramaShockwavePhrase = c.Bind("Incantations", "TobiramaWaterShockwave", "WATER SHOCKWAVE | WATER SHOCK WAVE",
                "Tobirama Wand. Say 'water shockwave'. Restart the game after changing.");

            // Each spell has its own section, so the repeated keys Charges and RechargeSeconds
            // never clash: TobiramaWaterDragon.Charges and TobiramaWaterWall.Charges are separate
            // entries. Writing 2 binds an int entry and 20f binds a float one, so the file must
            // hold a whole number for Charges.
            TobiramaDragonCharges        = c.Bind("TobiramaWaterDragon", "Charges",            2,    "Max charges.");
            TobiramaDragonRecharge       = c.Bind("TobiramaWaterDragon", "RechargeSeconds",    20f,  "Seconds for each used charge to come back.");
            TobiramaDragonRange          = c.Bind("TobiramaWaterDragon", "Range",              30f,  "How far the dragon's jet reaches (meters). Walls stop it; monsters, players and objects don't.");
            TobiramaDragonWidth          = c.Bind("TobiramaWaterDragon", "Width",              1.8f, "How wide the jet hits (meters).");
            // By its description, the dragon's three damage values are totals for the whole jet,
            // spread over three pulses within JetSeconds. KnockbackForce, by contrast, is
            // described as applying to each pulse.
            TobiramaDragonJetSeconds     = c.Bind("TobiramaWaterDragon", "JetSeconds",         1.2f, "How long the dragon fires its jet. Damage is split over three pulses in that time.");
            TobiramaDragonSplashRadius   = c.Bind("TobiramaWaterDragon", "SplashRadius",       2.2f, "The jet also crashes over everything this close to where it lands (meters).");
            TobiramaDragonEnemyDamage    = c.Bind("TobiramaWaterDragon", "EnemyDamage",        60,   "Total damage to each monster the jet hits (also stuns).");
            TobiramaDragonPlayerDamage   = c.Bind("TobiramaWaterDragon", "PlayerDamage",       15,   "Total damage to other players it hits when FriendlyFire is on (never you).");
            TobiramaDragonPropDamage     = c.Bind("TobiramaWaterDragon", "PropDamage",         90,   "Total damage to breakable objects it hits.");
            TobiramaDragonForce          = c.Bind("TobiramaWaterDragon", "KnockbackForce",     20f,  "How hard each pulse knocks things back along the jet.");

            TobiramaWallCharges          = c.Bind("TobiramaWaterWall", "Charges",            1,    "Max charges.");
            TobiramaWallRecharge         = c.Bind("TobiramaWaterWall", "RechargeSeconds",    75f,  "Seconds for the charge to come back.");
            TobiramaWallDuration         = c.Bind("TobiramaWaterWall", "DurationSeconds",    30f,  "How long the column of water carries you.");
            TobiramaWallSpeed            = c.Bind("TobiramaWaterWall", "FlySpeed",           10f,  "Flying speed (meters per second).");
            TobiramaWallClimb            = c.Bind("TobiramaWaterWall", "ClimbSpeed",         7f,   "How fast jump/crouch take you up and down (meters per second).");
            // LiftHeight is a float in meters, and its description makes 0 a valid value that
            // turns the throw off.
            TobiramaWallLift             = c.Bind("TobiramaWaterWall", "LiftHeight",         2.5f, "How high the water throws you as it shoots up (meters; less under a low ceiling, 0 = none).");
            // A bool entry, stored in the file as true or false.
            TobiramaWallThirdPerson      = c.Bind("TobiramaWaterWall", "ThirdPersonCamera",  true, "Switch to the third-person camera while riding, so you can see the water under you.");

            TobiramaSlashCharges         = c.Bind("TobiramaThunderGodSlash", "Charges",        1,    "Max charges.");
            // With one charge and a 120 s recharge, an empty cast would cost two minutes. The
            // description says no monster in range returns the charge instead.
            TobiramaSlashRecharge        = c.Bind("TobiramaThunderGodSlash", "RechargeSeconds", 120f, "Seconds for the charge to come back. No monster in range gives the charge back.");
            TobiramaSlashRange           = c.Bind("TobiramaThunderGodSlash", "Range",          25f,  "You go for the nearest monster within this distance of you (meters).");
            // ThroughWalls switches between two target rules. With true, the nearest monster
            // counts even behind a wall. With false, only visible monsters count.
            TobiramaSlashThroughWalls    = c.Bind("TobiramaThunderGodSlash", "ThroughWalls",   true, "The nearest monster counts even if there's a wall in between (you teleport straight to it). Off: only monsters you can see.");
            // An int used as flat damage, in place of a kill, for the monsters the description
            // lists.
            TobiramaSlashProtectedDamage = c.Bind("TobiramaThunderGodSlash", "ProtectedDamage", 150,  "Monsters that can't be killed outright (the Jester, the round's Ghost) take this much damage instead.");

            TobiramaShockwaveCharges     = c.Bind("TobiramaWaterShockwave", "Charges",           1,    "Max charges.");
            TobiramaShockwaveRecharge    = c.Bind("TobiramaWaterShockwave", "RechargeSeconds",   45f,  "Seconds for the charge to come back.");
            TobiramaShockwaveRadius      = c.Bind("TobiramaWaterShockwave", "Radius",            14f,  "How far the wave surges out from you (meters). Walls stop it.");
            // Radius and SecondsToFullRange together set how fast the wave spreads: at the
            // defaults, 14 m in 1.2 s.
            TobiramaShockwaveSeconds     = c.Bind("TobiramaWaterShockwave", "SecondsToFullRange", 1.2f, "How long the wave takes to reach its full size.");
            TobiramaShockwaveEnemyDamage = c.Bind("TobiramaWaterShockwave", "EnemyDamage",       40,   "Damage to each monster the wave sweeps away (also stuns).");
            TobiramaShockwavePlayerDamage= c.Bind("TobiramaWaterShockwave", "PlayerDamage",      15,   "Damage to other players it sweeps away when FriendlyFire is on (never you).");
            TobiramaShockwavePropDamage  = c.Bind("TobiramaWaterShockwave", "PropDamage",        80,   "Damage to each breakable object the wave hits.");
            TobiramaShockwaveForce       = c.Bind("TobiramaWaterShockwave", "KnockbackForce",    26f,  "How hard the wave sweeps everything away from you.");
        }

        /// <summary>
        /// Binds the three beginner-tree settings. The description asks everyone in a lobby to
        /// share them, because they decide which wands grow.
        /// </summary>
        private static void BindTree(ConfigFile c)
        {
            TreeEnabled      = c.Bind("BeginnerTree", "Enabled", true, "The beginner tree (the free wand tree at spawn: break a branch off to take its wand) also grows some of the custom wands, not just the Wand of Winds. Everyone in the lobby should use the same BeginnerTree settings.");
            // Wands is one comma-separated string of short names from the list in its description.
            // Renaming a wand through a WandName entry does not change its short name, so this
            // list keeps working after a rename.
            TreeWands        = c.Bind("BeginnerTree", "Wands", "Ron, Crackwand, Pookachee, Transmutation, Shadow Magician", "Custom wands that grow on the tree, separated by commas, by their short names: Jujutsu, Ron, Pookachee, Crackwand, Naruto, Bleach, Nen, Sasuke, Pokeyman2, Transmutation, Shadow Magician, Sakura, Kakashi, Sai, Yamato, Jiraiya, Orochimaru, Gaara, Deidara, Megumi, Yuta, Jogo, Dagon (renaming a wand doesn't change its short name). If there are more of them than free branches, a different few grow each round. The tree refills after every round, like it does for the Wand of Winds.");
            // An int with a stated range of 0 to 6 that Bind does not enforce, because no
            // acceptable-value range is passed. At the defaults, one Wand of Winds branch leaves
            // five of the six branches for the five custom wands listed above.
            TreeWindBranches = c.Bind("BeginnerTree", "WindWandBranches", 1, "How many of the tree's six branches keep growing the game's Wand of Winds (0-6). Branches left over when the list above is short grow it too.");
        }

        /// <summary>
        /// Follows the Tobirama pattern. Its phrase keys also live in the shared Incantations
        /// section, so every key there needs a name no other wand uses.
        /// </summary>
        private static void BindYamato(ConfigFile c) {
            YamatoWandName = c.Bind("YamatoWand", "WandName", "Yamato Wand", "Name shown in the shop and when holding the wand.");
            WoodPrisonPhrase = c.Bind("Incantations", "WoodStylePrison", "WOOD STYLE PRISON | WOOD PRISON", "Yamato Wand. Say 'wood style prison' (or 'wood prison') while aiming at a monster. Separate alternatives with |. Restart the game after changing.");
            WoodBarragePhrase = c.Bind("Incantations", "WoodBarrage", "WOOD BARRAGE", "Yamato Wand. Say 'wood barrage'. Restart the game after changing.");
            WoodClonePhrase = c.Bind("Incantations", "WoodCloneJutsu", "WOOD CLONE JUTSU | WOOD CLONE", "Yamato Wand. Say 'wood clone jutsu' (or 'wood clone'). Restart the game after changing.");
            SuppressionPhrase = c.Bind("Incantations", "TailedBeastSuppression", "TAILED BEAST SUPPRESSION | BEAST SUPPRESSION", "Yamato Wand. Say 'tailed beast suppression' while aiming at a monster. Restart the game after changing.");
            WoodPrisonCharges = c.Bind("WoodStylePrison", "Charges", 2, "Max charges.");
            // "Missing gives the charge back" is a note for players. The entry itself holds only
            // the recharge seconds.
            WoodPrisonRecharge = c.Bind("WoodStylePrison", "RechargeSeconds", 30f, "Seconds for each used charge to come back. Missing gives the charge back.");
            WoodPrisonRange = c.Bind("WoodStylePrison", "Range", 30f, "How far away the monster can be (meters).");
            WoodPrisonSeconds = c.Bind("WoodStylePrison", "HoldSeconds", 12f, "How long the cage holds before the monster breaks out.");
            // CageRadius is a minimum. By the description, larger monsters get a bigger cage, and
            // any other monster inside it is caught as well.
            WoodPrisonRadius = c.Bind("WoodStylePrison", "CageRadius", 2f, "Smallest cage size (meters). Big monsters get a bigger cage; any other monster inside it is trapped too.");
            WoodBarrageCharges = c.Bind("WoodBarrage", "Charges", 2, "Max charges.");
            WoodBarrageRecharge = c.Bind("WoodBarrage", "RechargeSeconds", 20f, "Seconds for each used charge to come back. Nothing nearby gives the charge back.");
            WoodBarrageRadius = c.Bind("WoodBarrage", "Radius", 12f, "Monsters and breakable objects within this distance of you get a tree under them (meters).");
            // MaxTargets caps the trees grown by one cast. At the defaults, at most 12 targets
            // within 12 m are chosen, monsters first and nearest first.
            WoodBarrageMaxTargets = c.Bind("WoodBarrage", "MaxTargets", 12, "Most trees one cast grows (monsters first, nearest first).");
            WoodBarrageEnemyDamage = c.Bind("WoodBarrage", "EnemyDamage", 45, "Damage to each monster (also stuns and knocks it up).");
            WoodBarragePlayerDamage = c.Bind("WoodBarrage", "PlayerDamage", 20, "Damage to other players when FriendlyFire is on (never you).");
            WoodBarragePropDamage = c.Bind("WoodBarrage", "PropDamage", 70, "Damage to each breakable object.");
            WoodCloneCharges = c.Bind("WoodClone", "Charges", 1, "Max charges.");
            WoodCloneRecharge = c.Bind("WoodClone", "RechargeSeconds", 90f, "Seconds for the charge to come back.");
            // The 1-4 range appears only in the description. The int is bound without any clamp.
            WoodCloneCount = c.Bind("WoodClone", "Clones", 2, "How many wooden clones grow (1-4).");
            WoodCloneDuration = c.Bind("WoodClone", "DurationSeconds", 30f, "How long the clones fight before they wither.");
            WoodCloneDamage = c.Bind("WoodClone", "Damage", 25, "Damage each clone blow does to a monster (also stuns).");
            WoodClonePropDamage = c.Bind("WoodClone", "PropDamage", 60, "Damage each clone blow does to breakable objects. With no monsters around, the clones smash furniture nearby (never valuables).");
            // HitsToBreak counts hits a clone takes, not damage, so a clone at the default breaks
            // on its fourth hit whatever each hit deals.
            WoodCloneHitsToBreak = c.Bind("WoodClone", "HitsToBreak", 4, "A clone splinters after taking this many hits.");
            SuppressionCharges = c.Bind("TailedBeastSuppression", "Charges", 1, "Max charges.");
            SuppressionRecharge = c.Bind("TailedBeastSuppression", "RechargeSeconds", 180f, "Seconds for the charge to come back. Missing gives the charge back.");
            SuppressionRange = c.Bind("TailedBeastSuppression", "Range", 30f, "How far away the monster can be (meters). It stays locked in wood until the trial ends (it can still be killed).");
        }

        /// <summary>
        /// Binds Yuta's name, four phrases and four spell sections, following the same pattern as
        /// the other binders.
        /// </summary>
        private static void BindYuta(ConfigFile c)
        {
            YutaWandName = c.Bind("YutaWand", "WandName", "Yuta Wand", "Name shown in the shop and when holding the wand.");

            YutaKatanaPhrase   = c.Bind("Incantations", "CursedKatana", "CURSED KATANA", "Yuta Wand. Say 'cursed katana'. Separate alternatives with |. Restart the game after changing.");
            YutaDashPhrase     = c.Bind("Incantations", "Dash", "DASH", "Yuta Wand. Say 'dash'. Restart the game after changing.");
            YutaReversePhrase  = c.Bind("Incantations", "ReverseCursedTechnique", "REVERSE CURSED TECHNIQUE | REVERSE CURSE", "Yuta Wand. Say 'reverse cursed technique' (or just 'reverse curse'). Restart the game after changing.");
            // YutaRikaPhrase defaults to the same words as the Jujutsu Wand's Come Rika, but sits
            // under its own key, YutaComeRika. The two phrases are therefore stored and changed
            // separately.
            YutaRikaPhrase     = c.Bind("Incantations", "YutaComeRika", "COME RIKA", "Secret Yuta Wand spell. Say 'come Rika' (the same words as the Jujutsu Wand's; holding both, either may answer). Restart the game after changing.");

            YutaKatanaCharges  = c.Bind("CursedKatana", "Charges", 3, "Max charges.");
            YutaKatanaRecharge = c.Bind("CursedKatana", "RechargeSeconds", 8f, "Seconds for each used charge to come back.");
            YutaKatanaDistance = c.Bind("CursedKatana", "DashDistance", 8f, "How far you dash (meters). Walls stop you; monsters don't.");
            YutaKatanaWidth    = c.Bind("CursedKatana", "SlashWidth", 1.3f, "How far to each side of your path the slash reaches (meters).");
            // Damage entries are ints. Measured against the roughly 100 health the description
            // gives monsters, three katana hits at 45 (135 total) are enough, while two (90) fall
            // short.
            YutaKatanaEnemyDamage  = c.Bind("CursedKatana", "EnemyDamage", 45, "Damage to every monster along the path (most have 100 health). Also stuns and knocks them back.");
            YutaKatanaPlayerDamage = c.Bind("CursedKatana", "PlayerDamage", 20, "Damage to other players along the path when FriendlyFire is on (never you).");
            YutaKatanaPropDamage   = c.Bind("CursedKatana", "PropDamage", 70, "Damage to breakable objects along the path.");
            YutaKatanaForce    = c.Bind("CursedKatana", "KnockbackForce", 8f, "How hard whatever you cut is knocked aside.");

            YutaDashCharges    = c.Bind("Dash", "Charges", 1, "Max charges.");
            YutaDashRecharge   = c.Bind("Dash", "RechargeSeconds", 45f, "Seconds for the charge to come back.");
            YutaDashDuration   = c.Bind("Dash", "DurationSeconds", 10f, "How long the speed lasts. Your stamina doesn't drain meanwhile.");
            // SpeedMultiplier is a factor, not a speed: 3 triples walking and running speed for
            // DurationSeconds.
            YutaDashSpeed      = c.Bind("Dash", "SpeedMultiplier", 3f, "Walking and running speed multiplier (3 = triple).");

            YutaReverseCharges = c.Bind("ReverseCursedTechnique", "Charges", 1, "Max charges.");
            YutaReverseRecharge = c.Bind("ReverseCursedTechnique", "RechargeSeconds", 60f, "Seconds for the charge to come back.");
            // The radius is measured from the caster, and the caster counts as inside it.
            YutaReverseRadius  = c.Bind("ReverseCursedTechnique", "Radius", 12f, "Every player within this distance of you (you included) is healed (meters).");
            YutaReverseHealth  = c.Bind("ReverseCursedTechnique", "Health", 60, "Health each player gets back (players have 100).");
            // When true, FullHeal replaces the Health amount above with a heal to full, per its
            // description.
            YutaReverseFullHeal = c.Bind("ReverseCursedTechnique", "FullHeal", false, "Heal everyone to full health instead of the amount above.");

            YutaRikaCharges      = c.Bind("YutaComeRika", "Charges", 1, "Max charges.");
            // A recharge of 420 s outlasts Rika's 300 s stay by 120 s.
            YutaRikaRecharge     = c.Bind("YutaComeRika", "RechargeSeconds", 420f, "Seconds for the charge to come back.");
            YutaRikaDuration     = c.Bind("YutaComeRika", "DurationSeconds", 300f, "How long Rika stays (300 = five minutes).");
            YutaRikaReach        = c.Bind("YutaComeRika", "Reach", 18f, "Rika leaves your side to attack monsters (or, with none about, breakable objects) within this distance of you (meters).");
            YutaRikaStrikeInterval = c.Bind("YutaComeRika", "StrikeIntervalSeconds", 1.5f, "Seconds between Rika's attacks.");
            // At 20 damage with 1.5 s between strikes, a 100-health monster needs five strikes,
            // and the fifth lands 6 s after the first.
            YutaRikaStrikeDamage = c.Bind("YutaComeRika", "StrikeDamage", 20, "Damage per Rika attack (monsters have ~100 health). Each hit also stuns.");
            YutaRikaPropDamage   = c.Bind("YutaComeRika", "PropDamage", 60, "Damage to breakable objects around whatever Rika claws.");
            // This bool turns off Rika's fallback of attacking furniture when no monster is near.
            // The description says valuables are never targeted.
            YutaRikaSmashesObjects = c.Bind("YutaComeRika", "SmashObjectsWhenNoMonsters", true, "With no monsters about, Rika goes after breakable furniture instead (never valuables).");
            // Size is a scale factor, not meters: 1 means about 3 m tall, so 2 would mean about 6
            // m. By the description she shrinks under low ceilings.
            YutaRikaScale        = c.Bind("YutaComeRika", "Size", 1f, "Rika's size. 1 = about 3 meters tall (she shrinks to fit under low ceilings).");
            // Secret only hides the spell from the wand's list. The phrase bound above still casts
            // it by voice.
            YutaRikaSecret       = c.Bind("YutaComeRika", "Secret", true, "Hide Come Rika from the Yuta Wand's spell list (it still works by voice).");
        }
    }
}
