/*
 * Declares the settings for four wands (Kenpachi, Kiba, Killer B and Kirishima) by binding entries
 * on a BepInEx ConfigFile supplied by the caller and storing each returned ConfigEntry in a static
 * member of the partial Cfg class. Each method binds one wand's display name, puts its voice
 * phrases in the Incantations section that all four share, and then binds numbers under one
 * section per spell. Bind writes the given default and description when the file lacks the key and
 * otherwise returns the value already saved, so every literal here is only a first-run default.
 * The four methods share no state beyond the ConfigFile, so their order among themselves does not
 * matter, but each must run before its members are read, since until then those members hold no
 * entry.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Mirror;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Rendering;

namespace JujutsuWand
{
    internal static partial class Cfg
    {
        /// <summary>
        /// The entry type of each setting comes from its default literal: an int default such as 2
        /// yields a ConfigEntry of int, and 20f yields one of float. The member being assigned must
        /// have that same ConfigEntry type, so changing a literal's suffix changes both the
        /// member's required type and how the stored text is read.
        /// </summary>
        private static void BindKenpachi(ConfigFile c)
        {
            // The wand's name goes in a section named after the wand. The phrases go in
            // Incantations, which every wand shares, so their keys must not repeat across all four
            // methods. Most of these keys carry the wand's name as a prefix.
            KenpachiWandName = c.Bind("KenpachiWand", "WandName", "Kenpachi Wand",
                "Name shown in the shop and when holding the wand.");

            // Every phrase default here joins two alternatives with a vertical bar. They are
            // spelled the way the words are heard rather than written.
            KenpachiNozarashiPhrase = c.Bind("Incantations", "KenpachiNozarashi", "NO ZARA SHE | GREAT CLEAVE",
                "Kenpachi Wand. Say 'nozarashi' (heard as NO ZARA SHE) or 'great cleave'. Separate alternatives with |. Restart the game after changing.");
            KenpachiPressurePhrase = c.Bind("Incantations", "KenpachiSpiritualPressure", "SPIRITUAL PRESSURE | RAY ATSU",
                "Kenpachi Wand. Say 'spiritual pressure' (or 'reiatsu', heard as RAY ATSU). Restart the game after changing.");
            KenpachiBellsPhrase = c.Bind("Incantations", "KenpachiBells", "RING MY BELLS | JINGLE BELLS",
                "Kenpachi Wand. Say 'ring my bells' or 'jingle bells'. Restart the game after changing.");
            KenpachiEyepatchPhrase = c.Bind("Incantations", "KenpachiEyepatchOff", "EYEPATCH OFF | TAKE OFF THE EYEPATCH",
                "Kenpachi Wand. Say 'eyepatch off'. Restart the game after changing.");
            KenpachiBankaiPhrase = c.Bind("Incantations", "KenpachiBankai", "KEN PATCHY BAN KAI | UNLEASH EVERYTHING",
                "Secret Kenpachi Wand spell. Say 'Kenpachi bankai' (heard as KEN PATCHY BAN KAI) or 'unleash everything'. Restart the game after changing.");

            // With these defaults, two cleaves can be cast back to back. The cleave then reaches
            // 5.5 m forward over a 3.2 m width.
            KenpachiNozarashiCharges = c.Bind("KenpachiNozarashi", "Charges", 2, "Max charges.");
            KenpachiNozarashiRecharge = c.Bind("KenpachiNozarashi", "RechargeSeconds", 20f, "Seconds for each used charge to come back.");
            KenpachiNozarashiReach = c.Bind("KenpachiNozarashi", "Reach", 5.5f, "How far in front of you the cleave reaches (meters).");
            KenpachiNozarashiWidth = c.Bind("KenpachiNozarashi", "Width", 3.2f, "How wide the cleave is (meters).");
            // Enemy, player and prop damage are separate int entries. The prop default of 250 is
            // two and a half times the enemy default of 100.
            KenpachiNozarashiEnemyDamage = c.Bind("KenpachiNozarashi", "EnemyDamage", 100, "Damage to each monster in the cleave (Eyepatch Off and Bankai raise it).");
            KenpachiNozarashiPlayerDamage = c.Bind("KenpachiNozarashi", "PlayerDamage", 40, "Damage to other players when FriendlyFire is on.");
            KenpachiNozarashiPropDamage = c.Bind("KenpachiNozarashi", "PropDamage", 250, "Damage to breakable objects: enough to split almost anything.");
            KenpachiNozarashiForce = c.Bind("KenpachiNozarashi", "Force", 9f, "How hard things are thrown.");

            // Each of the four Kenpachi spells after Nozarashi defaults to one charge. Their
            // recharges rise from 40 to 45, 60 and then 150 seconds.
            KenpachiPressureCharges = c.Bind("KenpachiSpiritualPressure", "Charges", 1, "Max charges.");
            KenpachiPressureRecharge = c.Bind("KenpachiSpiritualPressure", "RechargeSeconds", 40f, "Seconds for the charge to come back.");
            KenpachiPressureRadius = c.Bind("KenpachiSpiritualPressure", "Radius", 12f, "Monsters within this distance that can see you freeze (meters).");
            KenpachiPressureSeconds = c.Bind("KenpachiSpiritualPressure", "FreezeSeconds", 5f, "How long they stay frozen in fear.");

            KenpachiBellsCharges = c.Bind("KenpachiBells", "Charges", 1, "Max charges.");
            KenpachiBellsRecharge = c.Bind("KenpachiBells", "RechargeSeconds", 45f, "Seconds for the charge to come back.");
            KenpachiBellsRadius = c.Bind("KenpachiBells", "Radius", 25f, "Monsters within this distance come after you (meters).");
            KenpachiBellsSeconds = c.Bind("KenpachiBells", "Seconds", 10f, "How long the bells keep ringing.");
            // DamageTaken is the share that remains, not the share removed. At 0.75, a 20-point
            // hit leaves 15. Bankai's 0.5 further down would leave 10 of that same hit.
            KenpachiBellsDamageTaken = c.Bind("KenpachiBells", "DamageTaken", 0.75f, "While the bells ring you take this share of each hit (0.75 = 25% less).");

            KenpachiEyepatchCharges = c.Bind("KenpachiEyepatchOff", "Charges", 1, "Max charges.");
            KenpachiEyepatchRecharge = c.Bind("KenpachiEyepatchOff", "RechargeSeconds", 60f, "Seconds for the charge to come back.");
            KenpachiEyepatchSeconds = c.Bind("KenpachiEyepatchOff", "Seconds", 20f, "How long the eyepatch stays off.");
            // Both multipliers are floats, where 1 would mean no change. The default 1.5 adds half
            // again.
            KenpachiEyepatchDamage = c.Bind("KenpachiEyepatchOff", "DamageMultiplier", 1.5f, "The Kenpachi Wand's spells hit this many times harder.");
            KenpachiEyepatchSpeed = c.Bind("KenpachiEyepatchOff", "SpeedMultiplier", 1.5f, "Your movement speed is multiplied by this.");

            KenpachiBankaiCharges = c.Bind("KenpachiBankai", "Charges", 1, "Max charges.");
            KenpachiBankaiRecharge = c.Bind("KenpachiBankai", "RechargeSeconds", 150f, "Seconds for the charge to come back.");
            KenpachiBankaiSeconds = c.Bind("KenpachiBankai", "Seconds", 15f, "How long the berserker form lasts.");
            KenpachiBankaiRadius = c.Bind("KenpachiBankai", "Radius", 3.2f, "Everything this close to you is struck over and over (meters).");
            KenpachiBankaiEnemyDamage = c.Bind("KenpachiBankai", "EnemyDamage", 35, "Damage to each nearby monster per strike (Eyepatch Off raises it).");
            KenpachiBankaiPropDamage = c.Bind("KenpachiBankai", "PropDamage", 80, "Damage to nearby breakable objects per strike.");
            // With defaults, 15 seconds of form with strikes 0.5 seconds apart gives 30 strike
            // intervals. Each interval can deal up to 35 to every monster within the 3.2 m radius.
            KenpachiBankaiEvery = c.Bind("KenpachiBankai", "StrikeEverySeconds", 0.5f, "Seconds between strikes.");
            KenpachiBankaiDamageTaken = c.Bind("KenpachiBankai", "DamageTaken", 0.5f, "You take this share of each hit while in the form.");
            KenpachiBankaiSpeed = c.Bind("KenpachiBankai", "SpeedMultiplier", 1.3f, "Your movement speed is multiplied by this.");
            // Secret is a bool entry. Three of the four methods bind one, each for that wand's
            // last spell: Kenpachi, Killer B and Kirishima. The Kiba method binds none.
            KenpachiBankaiSecret = c.Bind("KenpachiBankai", "Secret", true, "Hide Bankai from the wand's spell list (it still works by voice).");
        }

        /// <summary>
        /// None of Kiba's spell sections or phrase keys carries the wand's name (FangOverFang,
        /// ManBeastClone, DynamicMarking, TwoHeadedWolf). Any new key in Incantations and any new
        /// section must avoid these plain names.
        /// </summary>
        private static void BindKiba(ConfigFile c)
        {
            KibaWandName = c.Bind("KibaWand", "WandName", "Kiba Wand",
                "Name shown in the shop and when holding the wand.");
            // The Fang and Marking defaults contain no vertical bar, so each offers a single
            // phrase. Clone and Wolf each offer two.
            KibaFangPhrase = c.Bind("Incantations", "FangOverFang", "FANG OVER FANG",
                "Kiba Wand. Say 'fang over fang' while aiming at what to drill into. Separate alternatives with |. Restart the game after changing.");
            KibaClonePhrase = c.Bind("Incantations", "ManBeastClone", "MAN BEAST CLONE | BEAST CLONE",
                "Kiba Wand. Say 'man beast clone' (or just 'beast clone'). Restart the game after changing.");
            KibaMarkPhrase = c.Bind("Incantations", "DynamicMarking", "DYNAMIC MARKING",
                "Kiba Wand. Say 'dynamic marking' while aiming at a monster or a player. Restart the game after changing.");
            KibaWolfPhrase = c.Bind("Incantations", "TwoHeadedWolf", "TWO HEADED WOLF | DOUBLE HEADED WOLF",
                "Kiba Wand. Say 'two-headed wolf'. Restart the game after changing.");

            KibaFangCharges = c.Bind("FangOverFang", "Charges", 2, "Max charges.");
            KibaFangRecharge = c.Bind("FangOverFang", "RechargeSeconds", 12f, "Seconds for each used charge to come back. A wall right in front of you (and nothing to aim at) gives it back.");
            KibaFangRange = c.Bind("FangOverFang", "Range", 14f, "How far you can launch yourself (meters).");
            // With defaults, a full 14 m launch at 18 m per second lasts about 0.78 seconds.
            KibaFangSpeed = c.Bind("FangOverFang", "Speed", 18f, "How fast you and the hound fly (meters per second).");
            // Using the figures in these descriptions, three hits from each of two drills at 17
            // damage come to 6 × 17 = 102. That is just above the 100 health most monsters are
            // said to have.
            KibaFangHitsEach = c.Bind("FangOverFang", "HitsEach", 3, "Most times each of the two drills can hit the same thing (the target usually takes hits from both).");
            KibaFangEnemyDamage = c.Bind("FangOverFang", "EnemyDamage", 17, "Damage per hit to monsters (most have 100 health). Each hit also stuns briefly.");
            KibaFangPlayerDamage = c.Bind("FangOverFang", "PlayerDamage", 8, "Damage per hit to other players when FriendlyFire is on (never you).");
            KibaFangPropDamage = c.Bind("FangOverFang", "PropDamage", 40, "Damage per hit to breakable objects.");

            // Clone's defaults of 1 charge and 45 seconds match the defaults of Killer B's Octopus
            // Clone further down.
            KibaCloneCharges = c.Bind("ManBeastClone", "Charges", 1, "Max charges (the same as Shadow Clone Jutsu by default).");
            KibaCloneRecharge = c.Bind("ManBeastClone", "RechargeSeconds", 45f, "Seconds for the charge to come back (the same as Shadow Clone Jutsu by default). No room for the copy gives it back.");
            KibaCloneDuration = c.Bind("ManBeastClone", "DurationSeconds", 25f, "How long the copy fights before it turns back into the hound.");
            KibaCloneDamage = c.Bind("ManBeastClone", "Damage", 25, "Damage each blow does to a monster (also stuns). Monsters go after the copy too.");
            KibaClonePropDamage = c.Bind("ManBeastClone", "PropDamage", 50, "Damage each blow does to breakable objects. With no monsters around, the copy wrecks furniture nearby (never valuables).");
            // HitsToBreak counts hits, not damage. With the default of 4, the copy survives three
            // hits and turns back on the fourth.
            KibaCloneHitsToBreak = c.Bind("ManBeastClone", "HitsToBreak", 4, "The copy turns back into the hound after taking this many hits.");

            KibaMarkCharges = c.Bind("DynamicMarking", "Charges", 2, "Max charges.");
            // Marking's defaults of 30 m range and 30 seconds shown are equal numbers in different
            // units, meters and seconds.
            KibaMarkRecharge = c.Bind("DynamicMarking", "RechargeSeconds", 20f, "Seconds for each used charge to come back. Nothing under the crosshair gives it back.");
            KibaMarkRange = c.Bind("DynamicMarking", "Range", 30f, "How far away the hound will run to mark something (meters).");
            KibaMarkSeconds = c.Bind("DynamicMarking", "SecondsShown", 30f, "How long everyone can see the marked monster or player through walls.");

            KibaWolfCharges = c.Bind("TwoHeadedWolf", "Charges", 1, "Max charges.");
            KibaWolfRecharge = c.Bind("TwoHeadedWolf", "RechargeSeconds", 90f, "Seconds for the charge to come back.");
            // With defaults, 2.2 seconds at 11 m per second carries the drill about 24.2 m.
            KibaWolfDrillSeconds = c.Bind("TwoHeadedWolf", "DrillSeconds", 2.2f, "How long the double drill tears forward. You steer it with the camera.");
            KibaWolfSpeed = c.Bind("TwoHeadedWolf", "Speed", 11f, "How fast the drill moves (meters per second).");
            KibaWolfRadius = c.Bind("TwoHeadedWolf", "Radius", 2.4f, "Everything within this distance of the drill gets torn into (meters).");
            // At the defaults, four hits of 30 add up to as much as 120 on one monster from a
            // single Wolf cast.
            KibaWolfHitsEach = c.Bind("TwoHeadedWolf", "HitsEach", 4, "Most times the drill can hit the same thing.");
            KibaWolfEnemyDamage = c.Bind("TwoHeadedWolf", "EnemyDamage", 30, "Damage per hit to monsters (also throws and stuns them).");
            KibaWolfPlayerDamage = c.Bind("TwoHeadedWolf", "PlayerDamage", 20, "Damage per hit to other players when FriendlyFire is on (never you: you can't be hurt while you're the wolf).");
            KibaWolfPropDamage = c.Bind("TwoHeadedWolf", "PropDamage", 150, "Damage per hit to breakable objects.");
        }

        /// <summary>
        /// Binds four Killer B spells. The last spell's phrase key
        /// (KillerBEightTailsTransformation) differs from its settings section (KillerBEightTails).
        /// The two never clash, because phrases live in Incantations.
        /// </summary>
        private static void BindKillerB(ConfigFile c)
        {
            KillerBWandName = c.Bind("KillerBWand", "WandName", "Killer B Wand",
                "Name shown in the shop and when holding the wand.");
            KillerBSwordsPhrase = c.Bind("Incantations", "KillerBSevenSwordsDance", "SEVEN SWORDS DANCE | SEVEN SWORDS",
                "Killer B Wand. Say 'seven swords dance' (or just 'seven swords'). Separate alternatives with |. Restart the game after changing.");
            KillerBInkPhrase = c.Bind("Incantations", "KillerBOctopusInk", "OCTOPUS INK",
                "Killer B Wand. Say 'octopus ink' while facing the monsters you want to blind. Restart the game after changing.");
            KillerBClonePhrase = c.Bind("Incantations", "KillerBOctopusClone", "OCTOPUS CLONE",
                "Killer B Wand. Say 'octopus clone'. Restart the game after changing.");
            KillerBBeastPhrase = c.Bind("Incantations", "KillerBEightTailsTransformation", "EIGHT TAILS TRANSFORMATION | EIGHT TAILS",
                "Secret Killer B Wand spell. Say 'eight tails transformation' (or just 'eight tails'); say it again to change back early. Restart the game after changing.");

            // Seven Swords Dance is the only Killer B spell with separate knockback, damage and
            // radius entries that are all per hit. Its two charges recharge 20 seconds apart.
            KillerBSwordsCharges = c.Bind("KillerBSevenSwordsDance", "Charges", 2, "Max charges.");
            KillerBSwordsRecharge = c.Bind("KillerBSevenSwordsDance", "RechargeSeconds", 20f, "Seconds for each used charge to come back.");
            KillerBSwordsRadius = c.Bind("KillerBSevenSwordsDance", "Radius", 3.5f, "How far around you the whirlwind of blades reaches (meters).");
            KillerBSwordsDuration = c.Bind("KillerBSevenSwordsDance", "DurationSeconds", 2f, "How long the spin lasts.");
            // Six hits in a two-second spin average one every third of a second. A monster caught
            // for the whole spin takes 6 × 17 = 102.
            KillerBSwordsHits = c.Bind("KillerBSevenSwordsDance", "Hits", 6, "How many times everything in reach gets hit during the spin.");
            KillerBSwordsEnemyDamage = c.Bind("KillerBSevenSwordsDance", "EnemyDamage", 17, "Damage to monsters per hit (most have 100 health).");
            KillerBSwordsPlayerDamage = c.Bind("KillerBSevenSwordsDance", "PlayerDamage", 6, "Damage per hit to other players when FriendlyFire is on (never you).");
            KillerBSwordsPropDamage = c.Bind("KillerBSevenSwordsDance", "PropDamage", 30, "Damage per hit to breakable objects.");
            KillerBSwordsForce = c.Bind("KillerBSevenSwordsDance", "KnockbackForce", 5f, "How hard each hit knocks things around.");

            KillerBInkCharges = c.Bind("KillerBOctopusInk", "Charges", 2, "Max charges.");
            KillerBInkRecharge = c.Bind("KillerBOctopusInk", "RechargeSeconds", 25f, "Seconds for each used charge to come back. Inking nobody gives it back.");
            KillerBInkRange = c.Bind("KillerBOctopusInk", "Range", 10f, "How far the ink reaches (meters).");
            // ConeAngle is measured edge to edge. The default 70 degrees therefore leaves 35
            // degrees on each side of the facing direction.
            KillerBInkConeAngle = c.Bind("KillerBOctopusInk", "ConeAngle", 70f, "How wide the spray is (degrees, edge to edge).");
            // With the default of 6 seconds, the half-length the description gives for players
            // comes to 3 seconds.
            KillerBInkBlindSeconds = c.Bind("KillerBOctopusInk", "BlindSeconds", 6f, "How long inked monsters can't see any player (other players hit when FriendlyFire is on can barely see for half as long).");
            // SlowSpeed is a fraction of normal speed, so 0.4 turns 5 m per second into 2.
            KillerBInkSlow = c.Bind("KillerBOctopusInk", "SlowSpeed", 0.4f, "How fast inked monsters (and players) move meanwhile (0.4 = 40% of their speed).");

            KillerBCloneCharges = c.Bind("KillerBOctopusClone", "Charges", 1, "Max charges (the same as Shadow Clone Jutsu).");
            KillerBCloneRecharge = c.Bind("KillerBOctopusClone", "RechargeSeconds", 45f, "Seconds for the charge to come back (the same as Shadow Clone Jutsu).");
            // The 1-6 limit appears only in the description text. This Bind call attaches no
            // acceptable-value range, so the file can hold any int.
            KillerBCloneCount = c.Bind("KillerBOctopusClone", "Clones", 3, "How many clones (1-6).");
            KillerBCloneDuration = c.Bind("KillerBOctopusClone", "DurationSeconds", 12f, "How long the clones last (each one turns back into a tentacle early if it gets hit).");
            KillerBCloneLureRadius = c.Bind("KillerBOctopusClone", "LureRadius", 20f, "Monsters this close to you or a clone go after the clones instead of you (meters).");
            // CloneSize is a scale factor relative to the caster, so 1 keeps the clones at the
            // player's size.
            KillerBCloneScale = c.Bind("KillerBOctopusClone", "CloneSize", 1f, "Size of the clones (1 = your size).");

            // This is the one Killer B section whose name does not match its phrase key in
            // Incantations.
            KillerBBeastCharges = c.Bind("KillerBEightTails", "Charges", 1, "Max charges.");
            KillerBBeastRecharge = c.Bind("KillerBEightTails", "RechargeSeconds", 180f, "Seconds for the charge to come back.");
            KillerBBeastDuration = c.Bind("KillerBEightTails", "DurationSeconds", 20f, "How long you stay transformed (say it again to change back early).");
            // Size is a scale factor, so 2.2 makes a player of 1.8 m about 3.96 m tall.
            KillerBBeastSize = c.Bind("KillerBEightTails", "Size", 2.2f, "How big you grow (2.2 = 2.2 times your size). On your own screen you still squeeze through doorways.");
            KillerBBeastDamageTaken = c.Bind("KillerBEightTails", "DamageTaken", 0.3f, "How much of the damage you'd normally take still gets through while transformed (0.3 = 30%).");
            KillerBBeastSlamInterval = c.Bind("KillerBEightTails", "SlamIntervalSeconds", 1.5f, "Seconds between tentacle slams.");
            // SlamReach picks where a tentacle lands and SlamRadius spreads around that point. At
            // the defaults, anything up to 7 + 3.5 = 10.5 m from the player can be caught.
            KillerBBeastSlamRadius = c.Bind("KillerBEightTails", "SlamRadius", 3.5f, "How far around the spot a tentacle crashes down the slam reaches (meters).");
            KillerBBeastSlamReach = c.Bind("KillerBEightTails", "SlamReach", 7f, "How far from you a tentacle can crash down (meters). It goes for the nearest monster within reach.");
            // With defaults, 20 seconds of transformation at 1.5 seconds per slam gives about 13
            // slam intervals, each dealing up to 30 to monsters.
            KillerBBeastEnemyDamage = c.Bind("KillerBEightTails", "EnemyDamage", 30, "Damage to monsters per slam (most have 100 health). Also throws them.");
            KillerBBeastPlayerDamage = c.Bind("KillerBEightTails", "PlayerDamage", 15, "Damage per slam to other players when FriendlyFire is on (never you).");
            KillerBBeastPropDamage = c.Bind("KillerBEightTails", "PropDamage", 80, "Damage per slam to breakable objects.");
            // The slam's 22 knockback is more than four times the Seven Swords default of 5.
            KillerBBeastForce = c.Bind("KillerBEightTails", "KnockbackForce", 22f, "How hard a slam throws everything around it.");
            KillerBBeastSecret = c.Bind("KillerBEightTails", "Secret", true, "Hide the Eight-Tails Transformation from the wand's spell list (it still works by voice).");
        }

        /// <summary>
        /// Unlike the other three methods, this one binds each phrase right next to its spell's
        /// settings. The order of calls does not change where entries land, because Bind files each
        /// entry under the section named in the call.
        /// </summary>
        private static void BindKirishima(ConfigFile c)
        {
            KirishimaWandName = c.Bind("KirishimaWand", "WandName", "Kirishima Wand",
                "Name shown in the shop and when holding the wand.");
            KirishimaGauntletPhrase = c.Bind("Incantations", "KirishimaRedGauntlet", "RED GAUNTLET | RED PUNCH",
                "Kirishima Wand spell. Say 'red gauntlet'. Separate alternatives with |. Restart the game after changing.");

            // Three charges of a three-punch combo at 25 give 75 per combo on a monster, and up to
            // 225 across all charges before any recharge.
            KirishimaGauntletCharges = c.Bind("KirishimaRedGauntlet", "Charges", 3, "Max charges.");
            KirishimaGauntletRecharge = c.Bind("KirishimaRedGauntlet", "RechargeSeconds", 15f, "Seconds for a charge to come back.");
            // Gauntlet's 2.6 m reach is under half of Kenpachi's 5.5 m cleave reach.
            KirishimaGauntletReach = c.Bind("KirishimaRedGauntlet", "Reach", 2.6f, "How far in front of you the punches land (meters).");
            KirishimaGauntletHits = c.Bind("KirishimaRedGauntlet", "Hits", 3, "Punches in the combo.");
            KirishimaGauntletEnemyDamage = c.Bind("KirishimaRedGauntlet", "EnemyDamage", 25, "Damage per punch to a monster.");
            KirishimaGauntletPlayerDamage = c.Bind("KirishimaRedGauntlet", "PlayerDamage", 10, "Damage to other players when FriendlyFire is on (never you).");
            KirishimaGauntletPropDamage = c.Bind("KirishimaRedGauntlet", "PropDamage", 40, "Damage per punch to breakable objects.");

            KirishimaChargePhrase = c.Bind("Incantations", "KirishimaRiotCharge", "RIOT CHARGE | RED CHARGE",
                "Kirishima Wand spell. Say 'riot charge'. Separate alternatives with |. Restart the game after changing.");
            KirishimaChargeCharges = c.Bind("KirishimaRiotCharge", "Charges", 2, "Max charges.");
            KirishimaChargeRecharge = c.Bind("KirishimaRiotCharge", "RechargeSeconds", 20f, "Seconds for a charge to come back.");
            // With defaults, a 9 m charge at 18 m per second takes half a second. Charge's 18 m
            // per second equals the Kiba Fang launch speed.
            KirishimaChargeDistance = c.Bind("KirishimaRiotCharge", "Distance", 9f, "How far you charge (meters).");
            KirishimaChargeSpeed = c.Bind("KirishimaRiotCharge", "Speed", 18f, "How fast you charge (meters per second).");
            // Width is the breadth of the smashed path. At 1.4 m it is less than half of
            // Kenpachi's 3.2 m cleave width.
            KirishimaChargeWidth = c.Bind("KirishimaRiotCharge", "Width", 1.4f, "How wide a path you smash (meters).");
            KirishimaChargeEnemyDamage = c.Bind("KirishimaRiotCharge", "EnemyDamage", 35, "Damage to each monster you run into (it is knocked down).");
            KirishimaChargePlayerDamage = c.Bind("KirishimaRiotCharge", "PlayerDamage", 10, "Damage to other players when FriendlyFire is on (never you).");
            KirishimaChargePropDamage = c.Bind("KirishimaRiotCharge", "PropDamage", 60, "Damage to breakable objects.");

            KirishimaHardenPhrase = c.Bind("Incantations", "KirishimaHarden", "HARDEN | ROCK SKIN",
                "Kirishima Wand spell. Say 'harden'. Separate alternatives with |. Restart the game after changing.");
            KirishimaHardenCharges = c.Bind("KirishimaHarden", "Charges", 1, "Max charges.");
            KirishimaHardenRecharge = c.Bind("KirishimaHarden", "RechargeSeconds", 45f, "Seconds for a charge to come back.");
            KirishimaHardenSeconds = c.Bind("KirishimaHarden", "Seconds", 8f, "How long you stay hardened.");
            // DamageTaken here is again the share kept, so 0.1 leaves 2 of a 20-point hit.
            KirishimaHardenDamageTaken = c.Bind("KirishimaHarden", "DamageTaken", 0.1f, "Share of each hit you still take (0.1 = a tenth). You also cannot be knocked back.");

            KirishimaGuardPhrase = c.Bind("Incantations", "KirishimaGuard", "TAKE THE HIT | GUARD MY FRIEND",
                "Kirishima Wand spell. Say 'take the hit'. Separate alternatives with |. Restart the game after changing.");
            KirishimaGuardCharges = c.Bind("KirishimaGuard", "Charges", 1, "Max charges.");
            KirishimaGuardRecharge = c.Bind("KirishimaGuard", "RechargeSeconds", 45f, "Seconds for a charge to come back.");
            // Guard's 25 m range matches the Kenpachi Bells radius default. Its 15-second length
            // matches the Kenpachi Bankai duration.
            KirishimaGuardRange = c.Bind("KirishimaGuard", "Range", 25f, "How far away the teammate can be (meters).");
            KirishimaGuardSeconds = c.Bind("KirishimaGuard", "Seconds", 15f, "How long hits on them come to you instead.");

            KirishimaUnbreakablePhrase = c.Bind("Incantations", "KirishimaUnbreakable", "UNBREAKABLE | RED RIOT UNBREAKABLE",
                "Secret Kirishima Wand spell. Say 'unbreakable'. Separate alternatives with |. Restart the game after changing.");
            KirishimaUnbreakableCharges = c.Bind("KirishimaUnbreakable", "Charges", 1, "Max charges.");
            // Unbreakable shares the longest recharge among the Kirishima spells, 150 seconds,
            // with Kenpachi's Bankai.
            KirishimaUnbreakableRecharge = c.Bind("KirishimaUnbreakable", "RechargeSeconds", 150f, "Seconds for a charge to come back.");
            KirishimaUnbreakableSeconds = c.Bind("KirishimaUnbreakable", "Seconds", 10f, "How long you cannot be hurt.");
            // DamageBoost is a float multiplier like Eyepatch Off's DamageMultiplier, where 1
            // would mean no boost.
            KirishimaUnbreakableDamageBoost = c.Bind("KirishimaUnbreakable", "DamageBoost", 1.5f, "Kirishima Wand spells hit this much harder meanwhile.");
            KirishimaUnbreakableSecret = c.Bind("KirishimaUnbreakable", "Secret", true, "Hide Unbreakable from the wand's spell list (it still works by voice).");
        }
    }
}
