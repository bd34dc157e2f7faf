/*
 * Registers the settings for five wands with a BepInEx ConfigFile and stores each returned
 * ConfigEntry in a static field of Cfg. Each Bind method takes the same ConfigFile and only binds.
 * For every entry it passes a section, a key, a default and a description, and BepInEx loads the
 * saved value from the config file or writes the default and description there. The incantations
 * of all five wands share one "Incantations" section, while each spell's numbers get a section of
 * their own. Until a Bind method has run, the fields it assigns keep their default of null.
 */
using System;
using BepInEx;
using BepInEx.Configuration;
using UnityEngine;
using TMPro;

namespace JujutsuWand
{
    internal static partial class Cfg
    {
        /// <summary>
        /// Binds the Dumbledore Wand's display name and its five spells. Each spell gets an
        /// incantation in the shared Incantations section plus Charges and RechargeSeconds in a
        /// section named after the spell. Firestorm, Water Shield, Fawkes and Elder Wand add
        /// further duration, distance and damage entries.
        /// </summary>
        static void BindDumbledore(ConfigFile c)
        {
            // The section and key together identify the entry. Binding the same pair again in
            // BepInEx returns the existing entry, so each pair here appears once.
            DumbledoreWandName = c.Bind("DumbledoreWand", "WandName", "Dumbledore Wand", "Name shown in the shop and when holding the wand.");
            // Keys in the Incantations section must stay unique across every wand, because all
            // Bind methods write into that one section. The default holds two alternatives split
            // by "|". The description tells users that a change needs a restart.
            DumbledoreFirestormPhrase = c.Bind("Incantations", "DumbledoreFirestorm", "FIRE STORM | RING OF FIRE", "Dumbledore Wand spell. Say 'firestorm'. Separate alternatives with |. Restart the game after changing.");
            // The default's literal decides the entry type: 1 makes a ConfigEntry<int>, while 1f
            // would make a ConfigEntry<float>. The field it is assigned to must have the matching
            // type, or the assignment will not compile.
            DumbledoreFirestormCharges = c.Bind("DumbledoreFirestorm", "Charges", 1, "Max charges.");
            // RechargeSeconds is bound as float, unlike Charges. Per its description the timer
            // runs per used charge, so with the default of one charge the spell is unusable for 40
            // seconds after a cast.
            DumbledoreFirestormRecharge = c.Bind("DumbledoreFirestorm", "RechargeSeconds", 40f, "Seconds for each used charge to come back.");
            DumbledoreFirestormSeconds = c.Bind("DumbledoreFirestorm", "Seconds", 6f, "How long the ring of fire spins around you.");
            DumbledoreFirestormRadius = c.Bind("DumbledoreFirestorm", "Radius", 4f, "How far from you the ring spins (meters).");
            // Firestorm has three separate damage values: monsters here, players next, and
            // breakable props after that. This lets each target kind be tuned without touching the
            // others.
            DumbledoreFirestormEnemyDamage = c.Bind("DumbledoreFirestorm", "EnemyDamage", 20, "Damage each time the fire touches a monster.");
            // Per its description, this value only matters when FriendlyFire is on.
            DumbledoreFirestormPlayerDamage = c.Bind("DumbledoreFirestorm", "PlayerDamage", 8, "Damage to other players it touches (FriendlyFire only).");
            DumbledoreFirestormPropDamage = c.Bind("DumbledoreFirestorm", "PropDamage", 60, "Damage to breakable objects it touches.");
            // HitEvery is a per-target repeat delay. Per the descriptions, the defaults of a
            // 6-second ring and 0.5 seconds allow repeated hits on the same target during one
            // cast.
            DumbledoreFirestormHitEvery = c.Bind("DumbledoreFirestorm", "HitEvery", 0.5f, "Seconds before the fire can hurt the same thing again.");
            DumbledoreWaterShieldPhrase = c.Bind("Incantations", "DumbledoreWaterShield", "WATER SHIELD | WATER SPHERE", "Dumbledore Wand spell. Say 'water shield'. Separate alternatives with |. Restart the game after changing.");
            DumbledoreWaterShieldCharges = c.Bind("DumbledoreWaterShield", "Charges", 1, "Max charges.");
            DumbledoreWaterShieldRecharge = c.Bind("DumbledoreWaterShield", "RechargeSeconds", 45f, "Seconds for each used charge to come back.");
            // Water Shield's Seconds is how long attacks are blocked. The burst entries below
            // describe what happens when the sphere ends.
            DumbledoreWaterShieldSeconds = c.Bind("DumbledoreWaterShield", "Seconds", 4f, "How long the water sphere blocks every attack on you.");
            DumbledoreWaterShieldBurstRadius = c.Bind("DumbledoreWaterShield", "BurstRadius", 7f, "How far the burst reaches when the sphere ends (meters).");
            DumbledoreWaterShieldBurstDamage = c.Bind("DumbledoreWaterShield", "BurstDamage", 30, "Damage the burst does to monsters.");
            // The default is 0, so out of the box the burst does no damage to other players even
            // with FriendlyFire on.
            DumbledoreWaterShieldBurstPlayerDamage = c.Bind("DumbledoreWaterShield", "BurstPlayerDamage", 0, "Damage the burst does to other players (FriendlyFire only).");
            // BurstForce is a float knockback strength. It is separate from the int damage values
            // above.
            DumbledoreWaterShieldBurstForce = c.Bind("DumbledoreWaterShield", "BurstForce", 25f, "How hard the burst knocks things back.");
            DumbledoreFawkesPhrase = c.Bind("Incantations", "DumbledoreFawkes", "FAWKES | PHOENIX FLAME", "Dumbledore Wand spell. Say 'fawkes'. Separate alternatives with |. Restart the game after changing.");
            DumbledoreFawkesCharges = c.Bind("DumbledoreFawkes", "Charges", 1, "Max charges.");
            DumbledoreFawkesRecharge = c.Bind("DumbledoreFawkes", "RechargeSeconds", 60f, "Seconds for each used charge to come back.");
            // Per its description, this range is only used when no teammate is alive.
            DumbledoreFawkesRandomRange = c.Bind("DumbledoreFawkes", "RandomRange", 40f, "With no teammate alive, the farthest a random safe spot can be (meters).");
            // The same radius and damage apply to both flame bursts, the one where you leave and
            // the one where you arrive.
            DumbledoreFawkesFireRadius = c.Bind("DumbledoreFawkes", "FireRadius", 3f, "Size of the burst of flame where you leave and arrive (meters).");
            DumbledoreFawkesFireDamage = c.Bind("DumbledoreFawkes", "FireDamage", 20, "Damage the bursts of flame do to monsters.");
            DumbledoreStupefyPhrase = c.Bind("Incantations", "DumbledoreStupefy", "STUPEFY | STUNNING SPELL", "Dumbledore Wand spell. Say 'stupefy'. Separate alternatives with |. Restart the game after changing.");
            // Stupefy binds only Charges and RechargeSeconds. It defaults to three charges with a
            // 10-second recharge, the most charges and shortest recharge of this wand's spells.
            DumbledoreStupefyCharges = c.Bind("DumbledoreStupefy", "Charges", 3, "Max charges.");
            DumbledoreStupefyRecharge = c.Bind("DumbledoreStupefy", "RechargeSeconds", 10f, "Seconds for each used charge to come back.");
            // The description marks this incantation as secret. The Secret entry at the end of
            // this method controls whether it is listed.
            DumbledoreElderWandPhrase = c.Bind("Incantations", "DumbledoreElderWand", "ELDER WAND | DEATH STICK", "Secret Dumbledore Wand spell. Say 'elder wand'. Separate alternatives with |. Restart the game after changing.");
            DumbledoreElderWandCharges = c.Bind("DumbledoreElderWand", "Charges", 1, "Max charges.");
            DumbledoreElderWandRecharge = c.Bind("DumbledoreElderWand", "RechargeSeconds", 150f, "Seconds for each used charge to come back.");
            // Seconds, Range, Damage and FireEvery together set up the floating wand. With the
            // defaults of 30 seconds and 1.5 seconds between spells, it has room for about 20
            // shots in one summon.
            DumbledoreElderWandSeconds = c.Bind("DumbledoreElderWand", "Seconds", 30f, "How long the floating wand fights beside you.");
            DumbledoreElderWandRange = c.Bind("DumbledoreElderWand", "Range", 25f, "How far away it spots monsters (meters).");
            DumbledoreElderWandDamage = c.Bind("DumbledoreElderWand", "Damage", 45, "Damage of each spell it fires.");
            DumbledoreElderWandFireEvery = c.Bind("DumbledoreElderWand", "FireEvery", 1.5f, "Seconds between its spells.");
            // A bool default makes a ConfigEntry<bool>. Per its description, true hides the spell
            // from the list while the voice phrase still casts it.
            DumbledoreElderWandSecret = c.Bind("DumbledoreElderWand", "Secret", true, "Hide this spell from the wand's spell list (it still works by voice).");
        }

        /// <summary>
        /// Binds the Edward Wand's name and five spells. Unlike BindDumbledore, it binds all five
        /// incantations first and the per-spell sections after. Changing that order does not change
        /// which section or key an entry gets.
        /// </summary>
        static void BindEdward(ConfigFile c)
        {
            EdwardWandName = c.Bind("EdwardWand", "WandName", "Edward Wand", "Name shown in the shop and when holding the wand.");
            // The Incantations keys here all begin with "Edward", which keeps them apart from
            // other wands' keys in the shared section.
            EdwardSpikesPhrase = c.Bind("Incantations", "EdwardSpikes", "STONE SPIKES | ALCHEMY SPIKES", "Edward Wand spell. Say 'stone spikes'. Separate alternatives with |. Restart the game after changing.");
            EdwardHandsPhrase = c.Bind("Incantations", "EdwardEarthHands", "EARTH HANDS | STONE HANDS", "Edward Wand spell. Say 'earth hands'. Separate alternatives with |. Restart the game after changing.");
            EdwardWallPhrase = c.Bind("Incantations", "EdwardAlchemyWall", "ALCHEMY WALL | STONE WALL", "Edward Wand spell. Say 'alchemy wall'. Separate alternatives with |. Restart the game after changing.");
            EdwardRepairPhrase = c.Bind("Incantations", "EdwardRepair", "REPAIR | MEND", "Edward Wand spell. Say 'repair'. Separate alternatives with |. Restart the game after changing.");
            // The section "EdwardPhilosophersStone" used further down matches this key's name.
            // They are still different entries because the section differs ("Incantations" here).
            EdwardStonePhrase = c.Bind("Incantations", "EdwardPhilosophersStone", "PHILOSOPHERS STONE | RED STONE", "Secret Edward Wand spell. Say 'philosopher's stone'. Separate alternatives with |. Restart the game after changing.");
            EdwardSpikesCharges = c.Bind("EdwardSpikes", "Charges", 2, "Max charges.");
            EdwardSpikesRecharge = c.Bind("EdwardSpikes", "RechargeSeconds", 20f, "Seconds for each charge to come back.");
            // Length and Spacing are both floats in meters. With the defaults of 14 and 1.3, a
            // full-length line has room for about ten spikes; per the description, walls can cut
            // it short.
            EdwardSpikesLength = c.Bind("EdwardSpikes", "Length", 14f, "How far the line of spikes runs along the floor (meters). Walls stop it.");
            EdwardSpikesSpacing = c.Bind("EdwardSpikes", "Spacing", 1.3f, "Meters between spikes.");
            EdwardSpikesRadius = c.Bind("EdwardSpikes", "HitRadius", 1.2f, "How close to a spike something has to be to get hit (meters).");
            // Per its description, a monster is damaged once per cast however many spikes it is
            // near.
            EdwardSpikesEnemyDamage = c.Bind("EdwardSpikes", "EnemyDamage", 55, "Damage to each monster the spikes catch (once per cast).");
            EdwardSpikesPlayerDamage = c.Bind("EdwardSpikes", "PlayerDamage", 20, "Damage to other players when FriendlyFire is on.");
            EdwardSpikesPropDamage = c.Bind("EdwardSpikes", "PropDamage", 80, "Damage to breakable objects.");
            // Force is a float, unlike the int damage values around it.
            EdwardSpikesForce = c.Bind("EdwardSpikes", "Force", 7f, "How hard the spikes throw things up.");
            EdwardHandsCharges = c.Bind("EdwardEarthHands", "Charges", 2, "Max charges.");
            EdwardHandsRecharge = c.Bind("EdwardEarthHands", "RechargeSeconds", 30f, "Seconds for each charge to come back.");
            EdwardHandsRange = c.Bind("EdwardEarthHands", "Range", 25f, "How far away you can aim the hands (meters).");
            // Radius is measured from the aimed point, which itself can be up to Range (25 m by
            // default) away.
            EdwardHandsRadius = c.Bind("EdwardEarthHands", "Radius", 5f, "Monsters within this distance of where you aim are grabbed (meters).");
            EdwardHandsSeconds = c.Bind("EdwardEarthHands", "HoldSeconds", 5f, "How long the hands hold each monster.");
            // Per its description, this damage is dealt twice per grab: once on grabbing and once
            // when the hands crumble.
            EdwardHandsDamage = c.Bind("EdwardEarthHands", "Damage", 15, "Damage when the hands grab (and again when they crumble).");
            // MaxMonsters is an int cap per cast. With the default of 6, any further monsters
            // inside Radius are not grabbed.
            EdwardHandsMax = c.Bind("EdwardEarthHands", "MaxMonsters", 6, "The most monsters one cast grabs.");
            EdwardWallCharges = c.Bind("EdwardAlchemyWall", "Charges", 1, "Max charges.");
            EdwardWallRecharge = c.Bind("EdwardAlchemyWall", "RechargeSeconds", 45f, "Seconds for the charge to come back.");
            // Distance, Width and Height are floats in meters and place a wall 3 m ahead that is 5
            // m wide and 3.2 m tall by default.
            EdwardWallDistance = c.Bind("EdwardAlchemyWall", "Distance", 3f, "How far in front of you the wall rises (meters).");
            EdwardWallWidth = c.Bind("EdwardAlchemyWall", "Width", 5f, "Wall width (meters).");
            EdwardWallHeight = c.Bind("EdwardAlchemyWall", "Height", 3.2f, "Wall height (meters).");
            EdwardWallSeconds = c.Bind("EdwardAlchemyWall", "Seconds", 15f, "How long the wall stands. Monsters, players and attacks can't get through it.");
            EdwardRepairCharges = c.Bind("EdwardRepair", "Charges", 2, "Max charges.");
            EdwardRepairRecharge = c.Bind("EdwardRepair", "RechargeSeconds", 40f, "Seconds for each charge to come back.");
            // Per its description, Repair falls back to the caster when no teammate is within
            // Range.
            EdwardRepairRange = c.Bind("EdwardRepair", "Range", 20f, "How far away the teammate you look at can be (meters). With none, it repairs you.");
            EdwardRepairHeal = c.Bind("EdwardRepair", "Heal", 40, "Health given back.");
            EdwardRepairArmorSeconds = c.Bind("EdwardRepair", "ArmorSeconds", 10f, "How long the steel plating lasts afterward.");
            // This is a multiplier, not a percentage. Per its description, 0.7 means 30% less, so
            // a 50-damage hit becomes 35 while the plating lasts.
            EdwardRepairArmorDamage = c.Bind("EdwardRepair", "ArmorDamageTaken", 0.7f, "While the plating lasts, damage taken is multiplied by this (0.7 = 30% less).");
            EdwardStoneCharges = c.Bind("EdwardPhilosophersStone", "Charges", 1, "Max charges.");
            EdwardStoneRecharge = c.Bind("EdwardPhilosophersStone", "RechargeSeconds", 150f, "Seconds for the charge to come back.");
            EdwardStoneSeconds = c.Bind("EdwardPhilosophersStone", "Seconds", 15f, "How long the stone's power lasts.");
            // Per its description, the default of 3 turns Repair's 40 heal into 120. Walls instead
            // last twice as long (15 s becomes 30 s) and hands hold 1.5x as long (5 s becomes 7.5
            // s).
            EdwardStoneMultiplier = c.Bind("EdwardPhilosophersStone", "Multiplier", 3f, "Edward Wand damage and Repair's healing are multiplied by this while it lasts (walls last twice as long, hands hold 1.5x as long).");
            // Like the other Secret entries, this is a bool that defaults to hidden.
            EdwardStoneSecret = c.Bind("EdwardPhilosophersStone", "Secret", true, "Hide Philosopher's Stone from the wand's spell list (it still works by voice).");
        }

        /// <summary>
        /// Binds the Eevee Wand's name and five spells, incantations first and then one section per
        /// spell. Only the first incantation's description repeats the "|" hint, but every default
        /// here still uses "|" between two alternatives.
        /// </summary>
        static void BindEevee(ConfigFile c)
        {
            EeveeWandName = c.Bind("EeveeWand", "WandName", "Eevee Wand", "Name shown in the shop and when holding the wand.");
            EeveeSwiftPhrase = c.Bind("Incantations", "EeveeSwift", "SWIFT | SWIFT STARS", "Eevee Wand. Say 'swift'. Separate alternatives with |. Restart the game after changing.");
            EeveeQuickPhrase = c.Bind("Incantations", "EeveeQuickAttack", "QUICK ATTACK | QUICK STRIKE", "Eevee Wand. Say 'quick attack'. Restart the game after changing.");
            EeveeHelpPhrase = c.Bind("Incantations", "EeveeHelpingHand", "HELPING HAND | LEND A HAND", "Eevee Wand. Say 'helping hand'. Restart the game after changing.");
            EeveeBatonPhrase = c.Bind("Incantations", "EeveeBatonPass", "BATON PASS | PASS THE BATON", "Eevee Wand. Say 'baton pass'. Restart the game after changing.");
            // The default phrase is "EXTREME EVO BOOST" with spaces, while the description's
            // example says "evoboost". Both are just text stored in the entry.
            EeveeBoostPhrase = c.Bind("Incantations", "EeveeExtremeEvoboost", "EXTREME EVO BOOST | EVOLUTION BOOST", "Secret Eevee Wand spell. Say 'extreme evoboost'. Restart the game after changing.");

            EeveeSwiftCharges = c.Bind("EeveeSwift", "Charges", 3, "Max charges.");
            // Per its description, a cast with no monster in sight returns the charge instead of
            // spending it.
            EeveeSwiftRecharge = c.Bind("EeveeSwift", "RechargeSeconds", 15f, "Seconds for each used charge to come back. No monster in sight gives the charge back.");
            EeveeSwiftRange = c.Bind("EeveeSwift", "Range", 22f, "How far away the stars find monsters (meters, in front of you and in sight).");
            // Stars is an int count. Per its description, the stars are shared among the nearest
            // monsters, so with 5 stars and two monsters in range each monster gets some of the
            // five.
            EeveeSwiftStars = c.Bind("EeveeSwift", "Stars", 5, "How many stars fly out. They share themselves among the nearest monsters.");
            EeveeSwiftSpeed = c.Bind("EeveeSwift", "Speed", 18f, "How fast the stars fly (meters per second).");
            // With the defaults of 5 stars at 15 damage, a single monster hit by every star takes
            // 75.
            EeveeSwiftEnemyDamage = c.Bind("EeveeSwift", "EnemyDamage", 15, "Damage of each star to a monster.");

            EeveeQuickCharges = c.Bind("EeveeQuickAttack", "Charges", 3, "Max charges.");
            EeveeQuickRecharge = c.Bind("EeveeQuickAttack", "RechargeSeconds", 12f, "Seconds for each used charge to come back.");
            // Range limits the dash length. Per its description, the dash stops early at the first
            // monster.
            EeveeQuickRange = c.Bind("EeveeQuickAttack", "Range", 10f, "How far you dash (meters). You stop at the first monster.");
            // At the defaults of 10 m and 26 m/s, a full dash takes about 0.38 seconds.
            EeveeQuickSpeed = c.Bind("EeveeQuickAttack", "Speed", 26f, "How fast you dash (meters per second).");
            EeveeQuickEnemyDamage = c.Bind("EeveeQuickAttack", "EnemyDamage", 40, "Damage to the monster you strike (also stuns).");
            EeveeQuickPlayerDamage = c.Bind("EeveeQuickAttack", "PlayerDamage", 15, "Damage to another player you strike when FriendlyFire is on.");
            EeveeQuickPropDamage = c.Bind("EeveeQuickAttack", "PropDamage", 100, "Damage to an object you strike.");

            EeveeHelpCharges = c.Bind("EeveeHelpingHand", "Charges", 1, "Max charges.");
            // As with Swift, per its description a cast with no teammate under the crosshair
            // returns the charge.
            EeveeHelpRecharge = c.Bind("EeveeHelpingHand", "RechargeSeconds", 45f, "Seconds for the charge to come back. No teammate under the crosshair gives it back.");
            EeveeHelpRange = c.Bind("EeveeHelpingHand", "Range", 20f, "How far away the teammate can be (meters).");
            // Per its description, the window opens on the teammate, whose next spell within 20
            // seconds is cast twice.
            EeveeHelpWaitSeconds = c.Bind("EeveeHelpingHand", "WaitSeconds", 20f, "The helped teammate's next spell within this long is cast twice (double power).");

            EeveeBatonCharges = c.Bind("EeveeBatonPass", "Charges", 1, "Max charges.");
            EeveeBatonRecharge = c.Bind("EeveeBatonPass", "RechargeSeconds", 40f, "Seconds for the charge to come back. No teammate under the crosshair gives it back.");
            EeveeBatonRange = c.Bind("EeveeBatonPass", "Range", 30f, "How far away the teammate can be (meters).");
            EeveeBatonShieldSeconds = c.Bind("EeveeBatonPass", "ShieldSeconds", 2f, "Both of you can't be hurt for this long after swapping.");
            // SpeedMultiplier 1 means no change, so the default of 1.3 is 30% faster for
            // SpeedSeconds (8 s).
            EeveeBatonSpeed = c.Bind("EeveeBatonPass", "SpeedMultiplier", 1.3f, "The teammate gets this much speed for a while (1 = none). Anything left of your Extreme Evoboost goes to them too.");
            EeveeBatonSpeedSeconds = c.Bind("EeveeBatonPass", "SpeedSeconds", 8f, "How long the teammate's speed lasts.");

            EeveeBoostCharges = c.Bind("EeveeExtremeEvoboost", "Charges", 1, "Max charges.");
            EeveeBoostRecharge = c.Bind("EeveeExtremeEvoboost", "RechargeSeconds", 150f, "Seconds for the charge to come back.");
            EeveeBoostSeconds = c.Bind("EeveeExtremeEvoboost", "Seconds", 20f, "How long the boost lasts.");
            // This Bind passes no acceptable-value range, so the config file accepts any number.
            // The "up to 2.5" in the description is not checked by this call.
            EeveeBoostSpeed = c.Bind("EeveeExtremeEvoboost", "SpeedMultiplier", 2f, "How much faster you move (up to 2.5).");
            // DamageTaken is a fraction: 0.5 turns a 40-damage hit into 20.
            EeveeBoostDamageTaken = c.Bind("EeveeExtremeEvoboost", "DamageTaken", 0.5f, "Hits on you do this fraction of their damage (0.5 = half).");
            // Per its description, doubling applies to spells from any wand, not only this one,
            // while the boost lasts.
            EeveeBoostDoubleCast = c.Bind("EeveeExtremeEvoboost", "DoubleSpells", true, "Every spell you cast during the boost (from any wand) is cast a second time: double damage.");
            EeveeBoostSecret = c.Bind("EeveeExtremeEvoboost", "Secret", true, "Hide Extreme Evoboost from the wand's spell list (it still works by voice).");
        }

        /// <summary>
        /// Binds the Eraserhead Wand's name and five spells. Unlike the Edward, Eevee and Eren
        /// methods, each incantation here is bound right before its own spell's section, so every
        /// phrase sits next to its settings.
        /// </summary>
        static void BindEraserhead(ConfigFile c)
        {
            EraserheadWandName = c.Bind("EraserheadWand", "WandName", "Eraserhead Wand", "Name shown in the shop and when holding the wand.");
            EraserheadSlamPhrase = c.Bind("Incantations", "EraserheadClothSlam", "CLOTH SLAM | BINDING CLOTH", "Eraserhead Wand spell. Say 'cloth slam'. Separate alternatives with |. Restart the game after changing.");
            EraserheadSlamCharges = c.Bind("EraserheadClothSlam", "Charges", 2, "Max charges.");
            EraserheadSlamRecharge = c.Bind("EraserheadClothSlam", "RechargeSeconds", 18f, "Seconds for a charge to come back.");
            EraserheadSlamRange = c.Bind("EraserheadClothSlam", "Range", 15f, "How far the cloth reaches (meters).");
            EraserheadSlamEnemyDamage = c.Bind("EraserheadClothSlam", "EnemyDamage", 60, "Damage when the monster is slammed (it is stunned too).");
            // Per its description, the caster is never the target of this damage.
            EraserheadSlamPlayerDamage = c.Bind("EraserheadClothSlam", "PlayerDamage", 15, "Damage to other players when FriendlyFire is on (never you).");

            EraserheadErasePhrase = c.Bind("Incantations", "EraserheadErase", "ERASE | ERASER STARE", "Eraserhead Wand spell. Say 'erase'. Separate alternatives with |. Restart the game after changing.");
            EraserheadEraseCharges = c.Bind("EraserheadErase", "Charges", 1, "Max charges.");
            EraserheadEraseRecharge = c.Bind("EraserheadErase", "RechargeSeconds", 30f, "Seconds for a charge to come back.");
            EraserheadEraseRange = c.Bind("EraserheadErase", "Range", 30f, "How far away the monster can be (meters).");
            // MaxSeconds is an upper limit on holding the stare, not a fixed duration.
            EraserheadEraseMaxSeconds = c.Bind("EraserheadErase", "MaxSeconds", 8f, "Longest you can hold the stare.");
            // Cone is in degrees off the aim line. With the default of 12, a monster that drifts
            // more than 12 degrees from the aim breaks the stare.
            EraserheadEraseCone = c.Bind("EraserheadErase", "Cone", 12f, "How far off your aim (degrees) the monster can drift before the stare breaks.");

            EraserheadSwingPhrase = c.Bind("Incantations", "EraserheadCaptureSwing", "CAPTURE SWING | CLOTH SWING", "Eraserhead Wand spell. Say 'capture swing'. Separate alternatives with |. Restart the game after changing.");
            EraserheadSwingCharges = c.Bind("EraserheadCaptureSwing", "Charges", 2, "Max charges.");
            EraserheadSwingRecharge = c.Bind("EraserheadCaptureSwing", "RechargeSeconds", 25f, "Seconds for a charge to come back.");
            // Range (25 m) and Speed (18 m/s) mean a swing to the farthest spot takes about 1.4
            // seconds.
            EraserheadSwingRange = c.Bind("EraserheadCaptureSwing", "Range", 25f, "How far away the spot you swing to can be (meters).");
            EraserheadSwingSpeed = c.Bind("EraserheadCaptureSwing", "Speed", 18f, "How fast you swing (meters per second).");

            EraserheadGogglesPhrase = c.Bind("Incantations", "EraserheadGoggles", "GOGGLES ON | NIGHT GOGGLES", "Eraserhead Wand spell. Say 'goggles on'. Separate alternatives with |. Restart the game after changing.");
            EraserheadGogglesCharges = c.Bind("EraserheadGoggles", "Charges", 1, "Max charges.");
            EraserheadGogglesRecharge = c.Bind("EraserheadGoggles", "RechargeSeconds", 45f, "Seconds for a charge to come back.");
            EraserheadGogglesSeconds = c.Bind("EraserheadGoggles", "Seconds", 20f, "How long the goggles last.");
            // Radius is a float in meters around the caster. Per its description, monsters inside
            // it glow through walls while the goggles last.
            EraserheadGogglesRadius = c.Bind("EraserheadGoggles", "Radius", 35f, "Monsters this close glow through walls (meters).");

            // The fields use the prefix "EraserheadAll", while the section and key are
            // "EraserheadNobodyMoves". The file shows only the section and key names.
            EraserheadAllPhrase = c.Bind("Incantations", "EraserheadNobodyMoves", "NOBODY MOVES | FROZEN STARE", "Secret Eraserhead Wand spell. Say 'nobody moves'. Separate alternatives with |. Restart the game after changing.");
            EraserheadAllCharges = c.Bind("EraserheadNobodyMoves", "Charges", 1, "Max charges.");
            EraserheadAllRecharge = c.Bind("EraserheadNobodyMoves", "RechargeSeconds", 150f, "Seconds for a charge to come back.");
            EraserheadAllRange = c.Bind("EraserheadNobodyMoves", "Range", 30f, "How far you can stare (meters).");
            // Per its description, this cone counts degrees on either side of the aim, so the
            // default of 40 covers an 80-degree-wide stare.
            EraserheadAllCone = c.Bind("EraserheadNobodyMoves", "Cone", 40f, "How wide your stare is (degrees either side of your aim).");
            EraserheadAllMaxSeconds = c.Bind("EraserheadNobodyMoves", "MaxSeconds", 8f, "Longest you can hold it.");
            // A bool that defaults to true, hiding Nobody Moves from the list while its phrase
            // still works.
            EraserheadAllSecret = c.Bind("EraserheadNobodyMoves", "Secret", true, "Hide Nobody Moves from the wand's spell list (it still works by voice).");
        }

        /// <summary>
        /// Binds the Eren Wand's name and five spells, with the incantations first and then one
        /// section per spell.
        /// </summary>
        static void BindEren(ConfigFile c)
        {
            ErenWandName = c.Bind("ErenWand", "WandName", "Eren Wand", "Name shown in the shop and when holding the wand.");
            ErenSpinPhrase = c.Bind("Incantations", "ErenBladeSpin", "BLADE SPIN | SPINNING BLADES", "Eren Wand. Say 'blade spin'. Separate alternatives with |. Restart the game after changing.");
            ErenSpearPhrase = c.Bind("Incantations", "ErenThunderSpear", "THUNDER SPEAR | LIGHTNING SPEAR", "Eren Wand. Say 'thunder spear'. Restart the game after changing.");
            ErenGearPhrase = c.Bind("Incantations", "ErenManeuverGear", "MANEUVER GEAR | GRAPPLE HOOK", "Eren Wand. Say 'maneuver gear'. Restart the game after changing.");
            ErenSignalPhrase = c.Bind("Incantations", "ErenSmokeSignal", "SMOKE SIGNAL | FIRE A FLARE", "Eren Wand. Say 'smoke signal'. Restart the game after changing.");
            ErenTitanPhrase = c.Bind("Incantations", "ErenTitanShift", "TITAN SHIFT | BECOME A TITAN", "Secret Eren Wand spell. Say 'titan shift'. Restart the game after changing.");

            ErenSpinCharges = c.Bind("ErenBladeSpin", "Charges", 3, "Max charges.");
            ErenSpinRecharge = c.Bind("ErenBladeSpin", "RechargeSeconds", 15f, "Seconds for each used charge to come back.");
            ErenSpinRadius = c.Bind("ErenBladeSpin", "Radius", 3.2f, "How far the spinning blades reach around you (meters).");
            // The field is named ErenSpinHits, but the key in the file is "Turns". With 2 turns
            // and 35 EnemyDamage per turn, a monster in reach for both turns takes 70 per cast.
            ErenSpinHits = c.Bind("ErenBladeSpin", "Turns", 2, "How many times the blades go round (each turn hits everything in reach).");
            ErenSpinEnemyDamage = c.Bind("ErenBladeSpin", "EnemyDamage", 35, "Damage to each monster per turn.");
            ErenSpinPlayerDamage = c.Bind("ErenBladeSpin", "PlayerDamage", 10, "Damage to other players per turn when FriendlyFire is on.");
            ErenSpinPropDamage = c.Bind("ErenBladeSpin", "PropDamage", 80, "Damage to breakable objects per turn.");

            ErenSpearCharges = c.Bind("ErenThunderSpear", "Charges", 2, "Max charges.");
            ErenSpearRecharge = c.Bind("ErenThunderSpear", "RechargeSeconds", 25f, "Seconds for each used charge to come back.");
            ErenSpearRange = c.Bind("ErenThunderSpear", "Range", 35f, "How far the spear flies (meters).");
            // Range and Speed default to the same 35, so a spear that flies its full range takes
            // about one second before the fuse starts.
            ErenSpearSpeed = c.Bind("ErenThunderSpear", "Speed", 35f, "How fast it flies (meters per second).");
            // FuseSeconds counts from when the spear sticks, not from the cast, so the blast comes
            // after flight time plus this delay.
            ErenSpearFuse = c.Bind("ErenThunderSpear", "FuseSeconds", 1f, "How long it stays stuck in before exploding.");
            ErenSpearRadius = c.Bind("ErenThunderSpear", "BlastRadius", 3.5f, "Size of the explosion (meters).");
            ErenSpearEnemyDamage = c.Bind("ErenThunderSpear", "EnemyDamage", 95, "Damage to monsters in the explosion.");
            // Per its description, the blast never damages the caster, even with FriendlyFire on.
            ErenSpearPlayerDamage = c.Bind("ErenThunderSpear", "PlayerDamage", 25, "Damage to other players in the explosion when FriendlyFire is on (never you).");
            ErenSpearPropDamage = c.Bind("ErenThunderSpear", "PropDamage", 200, "Damage to objects in the explosion.");

            ErenGearCharges = c.Bind("ErenManeuverGear", "Charges", 3, "Max charges.");
            // Per its description, a cast with nothing to hook onto returns the charge.
            ErenGearRecharge = c.Bind("ErenManeuverGear", "RechargeSeconds", 12f, "Seconds for each used charge to come back. Nothing to hook onto gives the charge back.");
            ErenGearRange = c.Bind("ErenManeuverGear", "Range", 30f, "How far the grapple lines reach (meters).");
            ErenGearSpeed = c.Bind("ErenManeuverGear", "Speed", 22f, "How fast the lines reel you in (meters per second).");

            ErenSignalCharges = c.Bind("ErenSmokeSignal", "Charges", 1, "Max charges.");
            ErenSignalRecharge = c.Bind("ErenSmokeSignal", "RechargeSeconds", 45f, "Seconds for the charge to come back.");
            // Seconds covers both the smoke and the on-screen marker.
            ErenSignalSeconds = c.Bind("ErenSmokeSignal", "Seconds", 30f, "How long the smoke and the on-screen marker stay.");

            ErenTitanCharges = c.Bind("ErenTitanShift", "Charges", 1, "Max charges.");
            ErenTitanRecharge = c.Bind("ErenTitanShift", "RechargeSeconds", 180f, "Seconds for the charge to come back.");
            ErenTitanSeconds = c.Bind("ErenTitanShift", "Seconds", 15f, "How long you stay a titan.");
            // As with the Eevee boost, no acceptable-value range is passed, so the "up to 4" in
            // the description is not enforced by this Bind.
            ErenTitanScale = c.Bind("ErenTitanShift", "Size", 3f, "How many times your normal size you grow (up to 4).");
            ErenTitanDamageTaken = c.Bind("ErenTitanShift", "DamageTaken", 0.5f, "The share of damage you still take as a titan (0.5 = half).");
            // Per its description, stomps repeat only while walking. At the defaults of 15 seconds
            // and 0.8 seconds, that is up to about 18 stomps per shift.
            ErenTitanStompEvery = c.Bind("ErenTitanShift", "StompEverySeconds", 0.8f, "While you walk, you stomp this often.");
            ErenTitanStompRadius = c.Bind("ErenTitanShift", "StompRadius", 3.5f, "Size of each stomp (meters).");
            ErenTitanEnemyDamage = c.Bind("ErenTitanShift", "StompEnemyDamage", 30, "Damage of each stomp to monsters.");
            ErenTitanPropDamage = c.Bind("ErenTitanShift", "StompPropDamage", 120, "Damage of each stomp to objects.");
            // ShiftRadius and ShiftDamage apply to the single lightning strike at the moment of
            // shifting. The stomp values above apply during the shift.
            ErenTitanShiftRadius = c.Bind("ErenTitanShift", "ShiftRadius", 5f, "The lightning that turns you into a titan hits everything this close (meters).");
            ErenTitanShiftDamage = c.Bind("ErenTitanShift", "ShiftDamage", 40, "Damage of that lightning to monsters.");
            // The last Secret entry in this file. Like the other four, it defaults to true and
            // hides the spell from the list only.
            ErenTitanSecret = c.Bind("ErenTitanShift", "Secret", true, "Hide Titan Shift from the wand's spell list (it still works by voice).");
        }
    }
}
