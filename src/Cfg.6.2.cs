/*
 * Registers every setting for four wands (Kakuzu, Kiba, Killer B and Kisame) with a BepInEx
 * ConfigFile, and stores each returned ConfigEntry in a static member of Cfg. Each wand gets its
 * own Bind method, and each method follows the same order: the wand's display name, then its
 * spoken phrases, then each spell's numbers. All spoken phrases share the "Incantations" section,
 * while each spell's numbers sit in a section named after that spell. The section and key strings
 * become the setting's place in the config file. The literal type of each default decides the
 * entry's value type.
 */
using BepInEx.Configuration;

namespace JujutsuWand
{
    internal static partial class Cfg
    {
        /// <summary>
        /// Runs top to bottom once per call with the file the caller hands in. Until it runs, every
        /// Kakuzu field it assigns is still null, so anything reading those fields has to come
        /// after it. When the file already holds a value for a section and key, Bind returns that
        /// stored value instead of the default given here.
        /// </summary>
        private static void BindKakuzu(ConfigFile c)
        {
            // The display name is a plain string entry in its own per-wand section, so renaming
            // one wand doesn't affect the others.
            KakuzuWandName = c.Bind("KakuzuWand", "WandName", "Kakuzu Wand", "Name shown in the shop and when holding the wand.");

            // All incantations share one section, so each key must be unique across every wand.
            // Two binds with the same section and key would point at one setting. The default
            // holds three alternatives split by " | ", written in upper case like every other
            // phrase default.
            KakuzuThreadsPhrase = c.Bind("Incantations", "KakuzuEarthGrudgeThreads",
                "EARTH GRUDGE THREADS | EARTH GRUDGE | GRUDGE THREADS", "Kakuzu Wand. Say 'earth grudge threads' while aiming at a monster (or an object). Separate alternatives with |. Restart the game after changing.");

            KakuzuSpearPhrase = c.Bind("Incantations", "KakuzuEarthSpear",
                "EARTH SPEAR", "Kakuzu Wand. Say 'earth spear'. Restart the game after changing.");

            KakuzuBeastsPhrase = c.Bind("Incantations", "KakuzuMaskBeasts",
                "MASK BEASTS | MASKED BEASTS | MASK BEAST", "Kakuzu Wand. Say 'mask beasts'. Separate alternatives with |. Restart the game after changing.");

            KakuzuGreedPhrase = c.Bind("Incantations", "KakuzuGreed",
                "GREED", "Kakuzu Wand. Say 'greed' while aiming at a monster or an object. Restart the game after changing.");

            // This spell's numbers live in the "KakuzuHeartSteal" section further down. That
            // includes the Secret flag, which only decides whether the spell shows in the list,
            // not whether this phrase is bound.
            KakuzuHeartPhrase = c.Bind("Incantations", "KakuzuHeartSteal",
                "HEART STEAL | STEAL HEART", "Secret Kakuzu Wand spell. Say 'heart steal' near a monster. Restart the game after changing.");

            // The value type comes from the default literal: 2 makes an int entry and 20f a float
            // entry. Dropping the f or adding a decimal point changes the entry's type, so it no
            // longer fits a field typed for the other one.
            KakuzuThreadsCharges = c.Bind("KakuzuEarthGrudgeThreads", "Charges", 2, "Max charges.");
            KakuzuThreadsRecharge = c.Bind("KakuzuEarthGrudgeThreads", "RechargeSeconds", 20f, "Seconds for each used charge to come back. Aiming at nothing gives it back.");
            KakuzuThreadsRange = c.Bind("KakuzuEarthGrudgeThreads", "Range", 25f, "How far the threads reach (meters).");
            // With the defaults, one grab takes 60 off a 100-health monster. A second charge used
            // before the first recharges brings the total to 120.
            KakuzuThreadsEnemyDamage = c.Bind("KakuzuEarthGrudgeThreads", "EnemyDamage", 60, "Damage to the monster the threads grab (most have 100 health).");
            KakuzuThreadsPlayerDamage = c.Bind("KakuzuEarthGrudgeThreads", "PlayerDamage", 30, "Damage to another player the threads grab when FriendlyFire is on (they're yanked toward you too).");
            // A bool entry. In the file it reads as true or false, and it only covers monsters;
            // the description says loose objects are pulled regardless.
            KakuzuThreadsPull = c.Bind("KakuzuEarthGrudgeThreads", "PullMonsters", true, "Drag the grabbed monster to just in front of you (the Jester and the Ghost are never moved). Loose objects are always pulled to you.");

            KakuzuSpearCharges = c.Bind("KakuzuEarthSpear", "Charges", 1, "Max charges.");
            KakuzuSpearRecharge = c.Bind("KakuzuEarthSpear", "RechargeSeconds", 60f, "Seconds for the charge to come back.");
            // A float in seconds. Per the description, recasting extends it, so the value is the
            // length of a single cast's stone skin, not a cap on the total.
            KakuzuSpearDuration = c.Bind("KakuzuEarthSpear", "DurationSeconds", 20f, "How long your skin stays stone. Casting again while it lasts makes it last longer.");
            // A fraction, not a percentage. At 0.25 a 40-damage hit lands as 10, and at 0 nothing
            // lands. The entry itself sets no limits, so the file can hold values outside 0 to 1.
            KakuzuSpearDamageTaken = c.Bind("KakuzuEarthSpear", "DamageTaken", 0.25f, "Share of each hit's damage you still take while stone (0.25 = a quarter, 0 = none).");
            KakuzuSpearKnockbackTaken = c.Bind("KakuzuEarthSpear", "KnockbackTaken", 0.3f, "Share of each hit's push you still feel while stone.");

            KakuzuBeastsCharges = c.Bind("KakuzuMaskBeasts", "Charges", 1, "Max charges.");
            // With a 75-second recharge and a 25-second duration at the defaults, the beasts are
            // out for a third of each cycle if cast as soon as the charge returns.
            KakuzuBeastsRecharge = c.Bind("KakuzuMaskBeasts", "RechargeSeconds", 75f, "Seconds for the charge to come back.");
            KakuzuBeastsDuration = c.Bind("KakuzuMaskBeasts", "DurationSeconds", 25f, "How long the two beasts stay on your back. Casting again while they're out makes them stay longer.");
            KakuzuBeastsRange = c.Bind("KakuzuMaskBeasts", "Range", 12f, "How far away the beasts attack monsters and breakable objects (meters).");
            // Roughly how many blasts one cast gives: 25 seconds at a 2.2-second interval is about
            // 11 fire blasts, or about 220 monster damage at 20 each. The wind beast at 2 seconds
            // gets about 12 blasts of 10.
            KakuzuBeastsFireInterval = c.Bind("KakuzuMaskBeasts", "FireIntervalSeconds", 2.2f, "Seconds between the fire beast's blasts.");
            KakuzuBeastsFireEnemyDamage = c.Bind("KakuzuMaskBeasts", "FireEnemyDamage", 20, "Damage each fire blast does to monsters.");
            KakuzuBeastsFirePropDamage = c.Bind("KakuzuMaskBeasts", "FirePropDamage", 40, "Damage each fire blast does to breakable objects.");
            KakuzuBeastsFireRadius = c.Bind("KakuzuMaskBeasts", "FireRadius", 1.6f, "Size of each fire blast's explosion (meters).");
            KakuzuBeastsWindInterval = c.Bind("KakuzuMaskBeasts", "WindIntervalSeconds", 2f, "Seconds between the wind beast's blasts.");
            KakuzuBeastsWindEnemyDamage = c.Bind("KakuzuMaskBeasts", "WindEnemyDamage", 10, "Damage each wind blast does to monsters.");
            KakuzuBeastsWindPropDamage = c.Bind("KakuzuMaskBeasts", "WindPropDamage", 25, "Damage each wind blast does to breakable objects.");
            KakuzuBeastsWindForce = c.Bind("KakuzuMaskBeasts", "WindForce", 24f, "How hard each wind blast throws what it hits.");

            // Only charges and recharge are bound for Greed; its other numbers are not set in this
            // method.
            KakuzuGreedCharges = c.Bind("KakuzuGreed", "Charges", 3, "Max charges. Range, number of copies and how long monster copies brawl come from the Duplicate settings.");
            KakuzuGreedRecharge = c.Bind("KakuzuGreed", "RechargeSeconds", 10f, "Seconds for each used charge to come back. Aiming at nothing gives it back.");

            KakuzuHeartCharges = c.Bind("KakuzuHeartSteal", "Charges", 1, "Max charges.");
            KakuzuHeartRecharge = c.Bind("KakuzuHeartSteal", "RechargeSeconds", 90f, "Seconds for the charge to come back. With no monster in reach it's given back.");
            KakuzuHeartReach = c.Bind("KakuzuHeartSteal", "Reach", 8f, "How close the monster has to be (meters, with nothing solid in between). The Jester and the Ghost can't be taken.");
            KakuzuHeartHeal = c.Bind("KakuzuHeartSteal", "HealthRestored", 50, "Health you get back from the stolen heart.");
            // This is the last Kakuzu entry. Like every Secret flag here, it defaults to true, so
            // the spell starts hidden.
            KakuzuHeartSecret = c.Bind("KakuzuHeartSteal", "Secret", true, "Hide Heart Steal from the wand's spell list (it still works by voice).");
        }

        /// <summary>
        /// Same shape as the Kakuzu method: name, four phrases, then one section per spell. It must
        /// run before any Kiba field is read, because each field stays null until its Bind call
        /// assigns it.
        /// </summary>
        private static void BindKiba(ConfigFile c)
        {
            KibaWandName = c.Bind("KibaWand", "WandName", "Kiba Wand", "Name shown in the shop and when holding the wand.");

            // The phrase key "FangOverFang" is also the name of the section that holds this
            // spell's numbers below, but one is a key and the other a section, so they never
            // clash.
            KibaFangPhrase = c.Bind("Incantations", "FangOverFang",
                "FANG OVER FANG", "Kiba Wand. Say 'fang over fang' while aiming at what to drill into. Separate alternatives with |. Restart the game after changing.");

            KibaClonePhrase = c.Bind("Incantations", "ManBeastClone",
                "MAN BEAST CLONE | BEAST CLONE", "Kiba Wand. Say 'man beast clone' (or just 'beast clone'). Restart the game after changing.");

            KibaMarkPhrase = c.Bind("Incantations", "DynamicMarking",
                "DYNAMIC MARKING", "Kiba Wand. Say 'dynamic marking' while aiming at a monster or a player. Restart the game after changing.");

            KibaWolfPhrase = c.Bind("Incantations", "TwoHeadedWolf",
                "TWO HEADED WOLF | DOUBLE HEADED WOLF", "Kiba Wand. Say 'two-headed wolf'. Restart the game after changing.");

            // The recharge is per used charge. With 2 charges at 12 seconds, both come back 24
            // seconds after two back-to-back casts, assuming they recharge one after another as
            // "each used charge" suggests.
            KibaFangCharges = c.Bind("FangOverFang", "Charges", 2, "Max charges.");
            KibaFangRecharge = c.Bind("FangOverFang", "RechargeSeconds", 12f, "Seconds for each used charge to come back. A wall right in front of you (and nothing to aim at) gives it back.");
            KibaFangRange = c.Bind("FangOverFang", "Range", 14f, "How far you can launch yourself (meters).");
            // Range and speed together set the longest flight: 14 m at 18 m/s is about 0.78
            // seconds in the air.
            KibaFangSpeed = c.Bind("FangOverFang", "Speed", 18f, "How fast you and the hound fly (meters per second).");
            // A cap on repeat hits per drill, not a fixed count. With two drills at 3 each, a
            // target can take up to 6 hits, which at 12 damage is 72 to a monster.
            KibaFangHitsEach = c.Bind("FangOverFang", "HitsEach", 3, "Most times each of the two drills can hit the same thing (the target usually takes hits from both).");
            KibaFangEnemyDamage = c.Bind("FangOverFang", "EnemyDamage", 12, "Damage per hit to monsters (most have 100 health). Each hit also stuns briefly.");
            KibaFangPlayerDamage = c.Bind("FangOverFang", "PlayerDamage", 8, "Damage per hit to other players when FriendlyFire is on (never you).");
            KibaFangPropDamage = c.Bind("FangOverFang", "PropDamage", 40, "Damage per hit to breakable objects.");

            // Kept equal to the Shadow Clone defaults per the description, but these are separate
            // entries in their own section. Changing one does not change the other.
            KibaCloneCharges = c.Bind("ManBeastClone", "Charges", 1, "Max charges (the same as Shadow Clone Jutsu by default).");
            KibaCloneRecharge = c.Bind("ManBeastClone", "RechargeSeconds", 45f, "Seconds for the charge to come back (the same as Shadow Clone Jutsu by default). No room for the copy gives it back.");
            KibaCloneDuration = c.Bind("ManBeastClone", "DurationSeconds", 25f, "How long the copy fights before it turns back into the hound.");
            KibaCloneDamage = c.Bind("ManBeastClone", "Damage", 25, "Damage each blow does to a monster (also stuns). Monsters go after the copy too.");
            KibaClonePropDamage = c.Bind("ManBeastClone", "PropDamage", 50, "Damage each blow does to breakable objects. With no monsters around, the copy wrecks furniture nearby (never valuables).");
            // An int hit counter. At 1 the copy reverts on its first hit, and the entry itself
            // doesn't stop 0 or negative values from being written in the file.
            KibaCloneHitsToBreak = c.Bind("ManBeastClone", "HitsToBreak", 4, "The copy turns back into the hound after taking this many hits.");

            KibaMarkCharges = c.Bind("DynamicMarking", "Charges", 2, "Max charges.");
            KibaMarkRecharge = c.Bind("DynamicMarking", "RechargeSeconds", 20f, "Seconds for each used charge to come back. Nothing under the crosshair gives it back.");
            // A float distance in meters. The seconds shown are a separate float, so a mark can
            // outlast or end before the recharge (30 s shown against a 20 s recharge by default).
            KibaMarkRange = c.Bind("DynamicMarking", "Range", 30f, "How far away the hound will run to mark something (meters).");
            KibaMarkSeconds = c.Bind("DynamicMarking", "SecondsShown", 30f, "How long everyone can see the marked monster or player through walls.");

            KibaWolfCharges = c.Bind("TwoHeadedWolf", "Charges", 1, "Max charges.");
            KibaWolfRecharge = c.Bind("TwoHeadedWolf", "RechargeSeconds", 90f, "Seconds for the charge to come back.");
            // Duration times speed gives the drill's path: 2.2 s at 11 m/s covers about 24.2 m,
            // with everything within 2.4 m of that path in reach.
            KibaWolfDrillSeconds = c.Bind("TwoHeadedWolf", "DrillSeconds", 2.2f, "How long the double drill tears forward. You steer it with the camera.");
            KibaWolfSpeed = c.Bind("TwoHeadedWolf", "Speed", 11f, "How fast the drill moves (meters per second).");
            KibaWolfRadius = c.Bind("TwoHeadedWolf", "Radius", 2.4f, "Everything within this distance of the drill gets torn into (meters).");
            KibaWolfHitsEach = c.Bind("TwoHeadedWolf", "HitsEach", 4, "Most times the drill can hit the same thing.");
            KibaWolfEnemyDamage = c.Bind("TwoHeadedWolf", "EnemyDamage", 30, "Damage per hit to monsters (also throws and stuns them).");
            KibaWolfPlayerDamage = c.Bind("TwoHeadedWolf", "PlayerDamage", 20, "Damage per hit to other players when FriendlyFire is on (never you: you can't be hurt while you're the wolf).");
            KibaWolfPropDamage = c.Bind("TwoHeadedWolf", "PropDamage", 150, "Damage per hit to breakable objects.");
        }

        /// <summary>
        /// Binds the Killer B wand's entries in the same order as the other wand methods. Each
        /// assigned field is null until this runs.
        /// </summary>
        private static void BindKillerB(ConfigFile c)
        {
            KillerBWandName = c.Bind("KillerBWand", "WandName", "Killer B Wand", "Name shown in the shop and when holding the wand.");

            // Two alternatives. The shorter "SEVEN SWORDS" is contained in the longer one, so both
            // spoken forms are listed.
            KillerBSwordsPhrase = c.Bind("Incantations", "KillerBSevenSwordsDance",
                "SEVEN SWORDS DANCE | SEVEN SWORDS", "Killer B Wand. Say 'seven swords dance' (or just 'seven swords'). Separate alternatives with |. Restart the game after changing.");

            KillerBInkPhrase = c.Bind("Incantations", "KillerBOctopusInk",
                "OCTOPUS INK", "Killer B Wand. Say 'octopus ink' while facing the monsters you want to blind. Restart the game after changing.");

            KillerBClonePhrase = c.Bind("Incantations", "KillerBOctopusClone",
                "OCTOPUS CLONE", "Killer B Wand. Say 'octopus clone'. Restart the game after changing.");

            // The phrase key ends in "Transformation", but the numbers for this spell are bound
            // under the section "KillerBEightTails" below. The two strings are independent and
            // need not match.
            KillerBBeastPhrase = c.Bind("Incantations", "KillerBEightTailsTransformation",
                "EIGHT TAILS TRANSFORMATION | EIGHT TAILS", "Secret Killer B Wand spell. Say 'eight tails transformation' (or just 'eight tails'); say it again to change back early. Restart the game after changing.");

            // Max 2 charges, each taking 20 seconds to return.
            KillerBSwordsCharges = c.Bind("KillerBSevenSwordsDance", "Charges", 2, "Max charges.");
            KillerBSwordsRecharge = c.Bind("KillerBSevenSwordsDance", "RechargeSeconds", 20f, "Seconds for each used charge to come back.");
            KillerBSwordsRadius = c.Bind("KillerBSevenSwordsDance", "Radius", 3.5f, "How far around you the whirlwind of blades reaches (meters).");
            KillerBSwordsDuration = c.Bind("KillerBSevenSwordsDance", "DurationSeconds", 2f, "How long the spin lasts.");
            // Hits spread over the spin: 6 hits in 2 seconds is one about every third of a second.
            // A monster that stays in reach for the whole spin takes 6 × 12 = 72.
            KillerBSwordsHits = c.Bind("KillerBSevenSwordsDance", "Hits", 6, "How many times everything in reach gets hit during the spin.");
            KillerBSwordsEnemyDamage = c.Bind("KillerBSevenSwordsDance", "EnemyDamage", 12, "Damage to monsters per hit (most have 100 health).");
            KillerBSwordsPlayerDamage = c.Bind("KillerBSevenSwordsDance", "PlayerDamage", 6, "Damage per hit to other players when FriendlyFire is on (never you).");
            KillerBSwordsPropDamage = c.Bind("KillerBSevenSwordsDance", "PropDamage", 30, "Damage per hit to breakable objects.");
            KillerBSwordsForce = c.Bind("KillerBSevenSwordsDance", "KnockbackForce", 5f, "How hard each hit knocks things around.");

            KillerBInkCharges = c.Bind("KillerBOctopusInk", "Charges", 2, "Max charges.");
            KillerBInkRecharge = c.Bind("KillerBOctopusInk", "RechargeSeconds", 25f, "Seconds for each used charge to come back. Inking nobody gives it back.");
            KillerBInkRange = c.Bind("KillerBOctopusInk", "Range", 10f, "How far the ink reaches (meters).");
            // The angle is edge to edge, so at 70 degrees the spray covers 35 degrees either side
            // of where you face, out to 10 m.
            KillerBInkConeAngle = c.Bind("KillerBOctopusInk", "ConeAngle", 70f, "How wide the spray is (degrees, edge to edge).");
            KillerBInkBlindSeconds = c.Bind("KillerBOctopusInk", "BlindSeconds", 6f, "How long inked monsters can't see any player (other players hit when FriendlyFire is on can barely see for half as long).");
            KillerBInkSlow = c.Bind("KillerBOctopusInk", "SlowSpeed", 0.4f, "How fast inked monsters (and players) move meanwhile (0.4 = 40% of their speed).");

            KillerBCloneCharges = c.Bind("KillerBOctopusClone", "Charges", 1, "Max charges (the same as Shadow Clone Jutsu).");
            KillerBCloneRecharge = c.Bind("KillerBOctopusClone", "RechargeSeconds", 45f, "Seconds for the charge to come back (the same as Shadow Clone Jutsu).");
            // The 1 to 6 range appears only in the description text. This Bind attaches no value
            // limits, so the entry stores whatever int the file holds.
            KillerBCloneCount = c.Bind("KillerBOctopusClone", "Clones", 3, "How many clones (1-6).");
            KillerBCloneDuration = c.Bind("KillerBOctopusClone", "DurationSeconds", 12f, "How long the clones last (each one turns back into a tentacle early if it gets hit).");
            KillerBCloneLureRadius = c.Bind("KillerBOctopusClone", "LureRadius", 20f, "Monsters this close to you or a clone go after the clones instead of you (meters).");
            KillerBCloneScale = c.Bind("KillerBOctopusClone", "CloneSize", 1f, "Size of the clones (1 = your size).");

            // All Eight Tails numbers share the "KillerBEightTails" section, including the Secret
            // flag at the end.
            KillerBBeastCharges = c.Bind("KillerBEightTails", "Charges", 1, "Max charges.");
            KillerBBeastRecharge = c.Bind("KillerBEightTails", "RechargeSeconds", 180f, "Seconds for the charge to come back.");
            KillerBBeastDuration = c.Bind("KillerBEightTails", "DurationSeconds", 20f, "How long you stay transformed (say it again to change back early).");
            // A multiplier of your normal size, so 1 would mean no growth. The description notes
            // your own view still fits through doorways.
            KillerBBeastSize = c.Bind("KillerBEightTails", "Size", 2.2f, "How big you grow (2.2 = 2.2 times your size). On your own screen you still squeeze through doorways.");
            KillerBBeastDamageTaken = c.Bind("KillerBEightTails", "DamageTaken", 0.3f, "How much of the damage you'd normally take still gets through while transformed (0.3 = 30%).");
            KillerBBeastSlamInterval = c.Bind("KillerBEightTails", "SlamIntervalSeconds", 1.5f, "Seconds between tentacle slams.");
            KillerBBeastSlamRadius = c.Bind("KillerBEightTails", "SlamRadius", 3.5f, "How far around the spot a tentacle crashes down the slam reaches (meters).");
            KillerBBeastSlamReach = c.Bind("KillerBEightTails", "SlamReach", 7f, "How far from you a tentacle can crash down (meters). It goes for the nearest monster within reach.");
            // Per slam, not per transformation. At a 1.5-second interval over 20 seconds there are
            // about 13 slams, so one monster kept in reach could take far more than 100.
            KillerBBeastEnemyDamage = c.Bind("KillerBEightTails", "EnemyDamage", 30, "Damage to monsters per slam (most have 100 health). Also throws them.");
            KillerBBeastPlayerDamage = c.Bind("KillerBEightTails", "PlayerDamage", 15, "Damage per slam to other players when FriendlyFire is on (never you).");
            KillerBBeastPropDamage = c.Bind("KillerBEightTails", "PropDamage", 80, "Damage per slam to breakable objects.");
            KillerBBeastForce = c.Bind("KillerBEightTails", "KnockbackForce", 22f, "How hard a slam throws everything around it.");
            KillerBBeastSecret = c.Bind("KillerBEightTails", "Secret", true, "Hide the Eight-Tails Transformation from the wand's spell list (it still works by voice).");
        }

        /// <summary>
        /// Binds the Kisame wand's entries: name, five phrases, then one section per spell. Each
        /// field stays null until its Bind call here assigns it.
        /// </summary>
        private static void BindKisame(ConfigFile c)
        {
            KisameWandName = c.Bind("KisameWand", "WandName", "Kisame Wand", "Name shown in the shop and when holding the wand.");

            // A single alternative by default. Extra ones can be added in the file with the " | "
            // separator.
            KisameSharkBombPhrase = c.Bind("Incantations", "KisameSharkBomb",
                "SHARK BOMB", "Kisame Wand. Say 'shark bomb' while aiming at something. Separate alternatives with |. Restart the game after changing.");

            // Five alternatives. The first three are spellings that speech recognition may produce
            // for the sword's name, and the last two are the English name, where "SHARK SKIN" is a
            // shorter form contained in "SHARK SKIN SWORD".
            KisameSamehadaPhrase = c.Bind("Incantations", "KisameSamehada",
                "SAMA HADA | SAMMY HADA | SAME HADA | SHARK SKIN SWORD | SHARK SKIN", "Kisame Wand. Say 'samehada' ('samehada' isn't in the speech dictionary, so it's heard as SAMA HADA), or 'shark skin sword'. Say it again to put the sword away. Restart the game after changing.");

            KisameWavePhrase = c.Bind("Incantations", "KisameExplodingWave",
                "EXPLODING WAVE | EXPLODING WATER WAVE | EXPLODING WATER", "Kisame Wand. Say 'exploding wave'. Restart the game after changing.");

            KisamePrisonPhrase = c.Bind("Incantations", "KisameWaterPrison",
                "WATER PRISON", "Kisame Wand. Say 'water prison' while aiming at a monster. Restart the game after changing.");

            KisameSneakPhrase = c.Bind("Incantations", "KisameSharkSneak",
                "SHARK SNEAK", "Secret Kisame Wand spell. Say 'shark sneak', then hold sprint to swim through the floor as a shark fin. Say it again to end it early. Restart the game after changing.");

            // Max 2 charges, each returning 15 seconds after use.
            KisameSharkBombCharges = c.Bind("KisameSharkBomb", "Charges", 2, "Max charges.");
            KisameSharkBombRecharge = c.Bind("KisameSharkBomb", "RechargeSeconds", 15f, "Seconds for each used charge to come back.");
            KisameSharkBombRange = c.Bind("KisameSharkBomb", "Range", 40f, "How far the shark can fly (meters).");
            // Range over speed gives the longest flight: 40 m at 16 m/s is 2.5 seconds.
            KisameSharkBombSpeed = c.Bind("KisameSharkBomb", "Speed", 16f, "How fast the shark flies (meters per second).");
            KisameSharkBombRadius = c.Bind("KisameSharkBomb", "BurstRadius", 3.5f, "How far the burst reaches from where the shark hits (meters).");
            KisameSharkBombEnemyDamage = c.Bind("KisameSharkBomb", "EnemyDamage", 55, "Damage to monsters caught in the burst (most have 100 health).");
            KisameSharkBombPlayerDamage = c.Bind("KisameSharkBomb", "PlayerDamage", 30, "Damage to other players caught in the burst when FriendlyFire is on (never you).");
            KisameSharkBombPropDamage = c.Bind("KisameSharkBomb", "PropDamage", 80, "Damage to breakable objects caught in the burst.");
            KisameSharkBombForce = c.Bind("KisameSharkBomb", "KnockbackForce", 18f, "How hard the burst throws things back.");

            // The charge is spent on casting. Putting the sword away early still leaves the full
            // 60-second recharge.
            KisameSamehadaCharges = c.Bind("KisameSamehada", "Charges", 1, "Max charges.");
            KisameSamehadaRecharge = c.Bind("KisameSamehada", "RechargeSeconds", 60f, "Seconds for the charge to come back. Putting the sword away early doesn't give it back.");
            KisameSamehadaDuration = c.Bind("KisameSamehada", "DurationSeconds", 30f, "How long you hold the sword.");
            KisameSamehadaReach = c.Bind("KisameSamehada", "Reach", 3.4f, "How far a swing reaches (meters).");
            KisameSamehadaArc = c.Bind("KisameSamehada", "ArcDegrees", 150f, "How wide a swing sweeps in front of you (degrees).");
            KisameSamehadaSwingSeconds = c.Bind("KisameSamehada", "SecondsBetweenSwings", 0.6f, "Shortest time between two swings.");
            KisameSamehadaEnemyDamage = c.Bind("KisameSamehada", "EnemyDamage", 22, "Damage to each monster a swing hits.");
            KisameSamehadaPlayerDamage = c.Bind("KisameSamehada", "PlayerDamage", 12, "Damage to each other player a swing hits when FriendlyFire is on (never you).");
            KisameSamehadaPropDamage = c.Bind("KisameSamehada", "PropDamage", 45, "Damage to each breakable object a swing hits.");
            KisameSamehadaForce = c.Bind("KisameSamehada", "KnockbackForce", 8f, "How hard a swing knocks things back.");
            // Healing per swing is the damage share, capped by the next setting. One monster hit
            // for 22 heals 11, while three monsters hit for 66 in total would give 33, capped to
            // 30.
            KisameSamehadaStealShare = c.Bind("KisameSamehada", "StealShare", 0.5f, "Share of the damage done to monsters and players that heals you (0.5 = half).");
            KisameSamehadaMaxHealPerSwing = c.Bind("KisameSamehada", "MaxHealPerSwing", 30, "Most health one swing can give you.");

            KisameWaveCharges = c.Bind("KisameExplodingWave", "Charges", 1, "Max charges.");
            KisameWaveRecharge = c.Bind("KisameExplodingWave", "RechargeSeconds", 45f, "Seconds for the charge to come back.");
            // Range over time-to-full-range gives the wave's speed: 16 m in 1.3 s is about 12.3
            // m/s, fanning 35 degrees to each side.
            KisameWaveRange = c.Bind("KisameExplodingWave", "Range", 16f, "How far the flood rolls in front of you (meters).");
            KisameWaveAngle = c.Bind("KisameExplodingWave", "SpreadDegrees", 70f, "How wide the flood fans out in front of you (degrees).");
            // A float in seconds for the roll to full range. The range and damage entries are
            // separate and unaffected by it.
            KisameWaveSeconds = c.Bind("KisameExplodingWave", "SecondsToFullRange", 1.3f, "How long the wave takes to roll its full range.");
            KisameWaveEnemyDamage = c.Bind("KisameExplodingWave", "EnemyDamage", 45, "Damage to each monster the wave reaches.");
            KisameWavePlayerDamage = c.Bind("KisameExplodingWave", "PlayerDamage", 20, "Damage to each other player the wave reaches when FriendlyFire is on (never you).");
            KisameWavePropDamage = c.Bind("KisameExplodingWave", "PropDamage", 90, "Damage to each breakable object the wave reaches.");
            KisameWaveForce = c.Bind("KisameExplodingWave", "KnockbackForce", 22f, "How hard the wave sweeps things away.");

            KisamePrisonCharges = c.Bind("KisameWaterPrison", "Charges", 1, "Max charges.");
            KisamePrisonRecharge = c.Bind("KisameWaterPrison", "RechargeSeconds", 40f, "Seconds for the charge to come back.");
            KisamePrisonRange = c.Bind("KisameWaterPrison", "Range", 30f, "How far away the monster you trap can be (meters).");
            // Hold time times damage per second gives one trap's total: 6 × 12 = 72 to a monster,
            // or 6 × 5 = 30 to a player.
            KisamePrisonSeconds = c.Bind("KisameWaterPrison", "Seconds", 6f, "How long the water holds it.");
            // Unlike the other damage settings, which are ints, both per-second damages are floats
            // because the defaults carry an f. A fractional value such as 2.5 is allowed here.
            KisamePrisonDamagePerSecond = c.Bind("KisameWaterPrison", "DamagePerSecond", 12f, "Damage each second to a trapped monster.");
            KisamePrisonPlayerDamagePerSecond = c.Bind("KisameWaterPrison", "PlayerDamagePerSecond", 5f, "Damage each second to a trapped player (another player can only be trapped when FriendlyFire is on).");

            KisameSneakCharges = c.Bind("KisameSharkSneak", "Charges", 1, "Max charges.");
            KisameSneakRecharge = c.Bind("KisameSharkSneak", "RechargeSeconds", 60f, "Seconds for the charge to come back.");
            KisameSneakDuration = c.Bind("KisameSharkSneak", "DurationSeconds", 20f, "How long you can swim as a shark fin after casting.");
            // A multiplier of normal speed, so 1 means no change and 3 means three times as fast,
            // for up to 20 seconds.
            KisameSneakSpeed = c.Bind("KisameSharkSneak", "SpeedMultiplier", 3f, "How much faster you move as a fin (3 = three times as fast).");
            // The last entry bound for Kisame. It defaults to true like the other Secret flags, so
            // Shark Sneak starts hidden.
            KisameSneakSecret = c.Bind("KisameSharkSneak", "Secret", true, "Hide Shark Sneak from the wand's spell list (it still works by voice).");
        }
    }
}
