/*
 * Registers the BepInEx configuration entries for four voice-cast wands: one method per wand binds
 * its display name, its spoken phrases and the tuning numbers of each spell. Every ConfigFile.Bind
 * call takes a section, a key, a default and a description, and returns the entry. When the file
 * already holds that section and key, the saved value is used instead of the default. Each
 * returned entry is stored in a static member of Cfg, so these methods must run before anything
 * reads a spell's settings. The four methods share only the ConfigFile passed in and the
 * Incantations section, where all of them write their phrases.
 */
using System;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Mirror;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Events;
using UnityEngine.Profiling;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace JujutsuWand
{
    internal static partial class Cfg
    {

        /// <summary>
        /// Binds the Megumi Wand entries in a fixed layout: the wand name, then five phrases in the
        /// shared Incantations section, then one section per spell for its numbers. An entry is
        /// identified by its section and key together. That is why Charges and RechargeSeconds can
        /// repeat across sections, while two Bind calls with the same section and key would not
        /// give two separate settings.
        /// </summary>
        private static void BindMegumi(ConfigFile c)
        {
            // Changing a default here only affects config files that don't yet hold this key. A
            // player's existing file keeps its saved name, and the same holds for every default in
            // these methods.
            MegumiWandName = c.Bind("MegumiWand", "WandName", "Megumi Wand",
                "Name shown in the shop and when holding the wand.");

            // All four wands put their phrases in the one Incantations section, so each phrase key
            // must be unique across every wand. This DivineDogs key does not clash with the
            // DivineDogs section below, because the section differs.
            MegumiDogsPhrase = c.Bind("Incantations", "DivineDogs", "DIVINE DOGS",
                "Megumi Wand. Say 'divine dogs'. Restart the game after changing.");
            MegumiBirdPhrase = c.Bind("Incantations", "SummonBird", "SUMMON BIRD",
                "Megumi Wand. Say 'summon bird'. Restart the game after changing.");
            MegumiElephantPhrase = c.Bind("Incantations", "SummonElephant", "SUMMON ELEPHANT",
                "Megumi Wand. Say 'summon elephant' while aiming where it should land. Restart the game after changing.");
            // This default holds two alternatives separated by |, with the full phrase first. Per
            // the description, either the full or the short form casts the spell.
            MegumiGardenPhrase = c.Bind("Incantations", "ChimeraShadowGarden",
                "DOMAIN EXPANSION CHIMERA SHADOW GARDEN | CHIMERA SHADOW GARDEN",
                "Secret Megumi Wand spell. Say 'domain expansion chimera shadow garden' (or just 'chimera shadow garden'). Separate alternatives with |. Restart the game after changing.");
            MegumiGeneralPhrase = c.Bind("Incantations", "DivineGeneral", "DIVINE GENERAL",
                "Secret Megumi Wand spell. Say 'divine general'. Restart the game after changing.");

            // The literal's type fixes the entry's type. 1 makes Charges an int entry, and the f
            // in 60f makes RechargeSeconds a float entry. Writing plain 60 would create an int
            // entry instead.
            MegumiDogsCharges = c.Bind("DivineDogs", "Charges", 1, "Max charges.");
            MegumiDogsRecharge = c.Bind("DivineDogs", "RechargeSeconds", 60f, "Seconds for the charge to come back.");
            // The wolves alternate colour by position: odd-numbered wolves are white and
            // even-numbered ones black. The description states 1-4, but Bind does not enforce that
            // range.
            MegumiDogsCount = c.Bind("DivineDogs", "Wolves", 2,
                "How many shadow wolves come out (1-4). The first is white, the second black, and so on.");
            // With the defaults, two wolves hunt for up to 30 s. Per HitsToBreak below, each one
            // can melt away earlier.
            MegumiDogsDuration = c.Bind("DivineDogs", "DurationSeconds", 30f,
                "How long the wolves hunt before they melt back into shadow.");
            // Per the description, the stun comes with every bite, so there is no separate stun
            // setting for the wolves.
            MegumiDogsDamage = c.Bind("DivineDogs", "Damage", 20, "Damage each bite does to a monster (also stuns).");
            // PropDamage against furniture is what the wolves deal when there are no monsters
            // around. Valuables are described as never being targeted.
            MegumiDogsPropDamage = c.Bind("DivineDogs", "PropDamage", 50,
                "Damage each bite does to breakable objects. With no monsters around, the wolves maul furniture nearby (never valuables).");
            // Per the description, this count is per wolf. With the default 2 wolves and 5 hits
            // each, the pair can take up to 10 hits before both are gone.
            MegumiDogsHitsToBreak = c.Bind("DivineDogs", "HitsToBreak", 5,
                "A wolf melts away after taking this many hits.");

            // With 1 max charge, the spell can't be cast again until the 45 s recharge below has
            // passed.
            MegumiBirdCharges = c.Bind("SummonBird", "Charges", 1, "Max charges.");
            MegumiBirdRecharge = c.Bind("SummonBird", "RechargeSeconds", 45f, "Seconds for the charge to come back.");
            // At the defaults, 12 s of flight with a dive every 2 s gives about 6 dives. At 30
            // monster damage each, that is up to about 180 in total.
            MegumiBirdDuration = c.Bind("SummonBird", "DurationSeconds", 12f,
                "How long the bird circles above you and dive-bombs.");
            // Per the description, the distance is measured from the caster, not from the bird. A
            // monster 21 m away is out of reach at the default 20.
            MegumiBirdRadius = c.Bind("SummonBird", "Radius", 20f,
                "The bird dives on monsters within this distance of you (meters).");
            MegumiBirdDiveInterval = c.Bind("SummonBird", "SecondsBetweenDives", 2f, "How often the bird dives.");
            MegumiBirdDamage = c.Bind("SummonBird", "Damage", 30,
                "Electric shock damage to the monster it dives on (also stuns).");
            // Per the description, with no monster in range the dives hit nearby furniture
            // instead, and valuables are left out.
            MegumiBirdPropDamage = c.Bind("SummonBird", "PropDamage", 40,
                "Damage to breakable objects around each dive. With no monsters around, it dives on furniture nearby (never valuables).");

            MegumiElephantCharges = c.Bind("SummonElephant", "Charges", 1, "Max charges.");
            // Per the description, a cast with no landing spot refunds the charge, so a miss
            // doesn't cost the 40 s wait.
            MegumiElephantRecharge = c.Bind("SummonElephant", "RechargeSeconds", 40f,
                "Seconds for the charge to come back. Nowhere to land gives it back.");
            // Range limits the landing point, and CrushRadius then centres on that point. At the
            // defaults, anything up to 30 + 4 = 34 m from the caster can be crushed.
            MegumiElephantRange = c.Bind("SummonElephant", "Range", 30f, "How far away it can land (meters).");
            MegumiElephantRadius = c.Bind("SummonElephant", "CrushRadius", 4f,
                "Everything within this distance of where it lands gets crushed (meters).");
            MegumiElephantEnemyDamage = c.Bind("SummonElephant", "EnemyDamage", 90,
                "Crush damage to monsters (also stuns).");
            // Per the description, this damage applies only with FriendlyFire on and is never
            // dealt to the caster.
            MegumiElephantPlayerDamage = c.Bind("SummonElephant", "PlayerDamage", 25,
                "Crush damage to other players when FriendlyFire is on (never you).");
            MegumiElephantPropDamage = c.Bind("SummonElephant", "PropDamage", 120,
                "Crush damage to breakable objects.");
            // At the defaults, a monster under the elephant takes 90 crush damage and can then
            // take 10 more from the spray, plus the knockback of force 22 set below.
            MegumiElephantSprayDamage = c.Bind("SummonElephant", "SprayDamage", 10,
                "Damage from the jet of water it sprays from its trunk after landing.");
            MegumiElephantSprayForce = c.Bind("SummonElephant", "SprayForce", 22f,
                "How hard the water jet knocks monsters back.");

            MegumiGardenCharges = c.Bind("ChimeraShadowGarden", "Charges", 1, "Max charges.");
            // At 150 s, this is the second-longest Megumi recharge; only Divine General's 240 s is
            // longer.
            MegumiGardenRecharge = c.Bind("ChimeraShadowGarden", "RechargeSeconds", 150f,
                "Seconds for the charge to come back.");
            MegumiGardenDuration = c.Bind("ChimeraShadowGarden", "DurationSeconds", 25f, "How long the domain lasts.");
            // The defaults give a 14 m flooded floor for 25 s. Only monsters inside this area are
            // attacked, once every SecondsBetweenAttacks.
            MegumiGardenRadius = c.Bind("ChimeraShadowGarden", "Radius", 14f,
                "Size of the flooded floor (meters).");
            // Attacks happen per monster inside the domain, so the total damage grows with the
            // number of monsters. At the defaults, each monster takes 12 every 1.5 seconds, about
            // 200 over 25 seconds.
            MegumiGardenAttackInterval = c.Bind("ChimeraShadowGarden", "SecondsBetweenAttacks", 1.5f,
                "How often shadow beasts burst out at each monster inside.");
            // This value is per attack, not per second. At the defaults, 12 / 1.5 gives 8 damage
            // per second to each monster inside.
            MegumiGardenDamage = c.Bind("ChimeraShadowGarden", "Damage", 12,
                "Damage of each shadow beast attack (also stuns).");
            // Per the description, this hits breakables beside the attacked monster, so props away
            // from monsters are left alone.
            MegumiGardenPropDamage = c.Bind("ChimeraShadowGarden", "PropDamage", 30,
                "Damage to breakable objects next to a monster that gets attacked.");
            // This value is a speed multiplier, not a speed. At 2.2, movement while sunk is 2.2
            // times normal speed.
            MegumiGardenSinkSpeed = c.Bind("ChimeraShadowGarden", "SunkSpeedMultiplier", 2.2f,
                "Crouch inside the domain to sink into the shadow: hidden and unhurtable, moving this many times faster. Stand up to resurface.");
            // Secret only hides the spell from the list. Per the description, the phrase still
            // casts it, so setting true does not disable the spell.
            MegumiGardenSecret = c.Bind("ChimeraShadowGarden", "Secret", true,
                "Hide the domain from the wand's spell list (it still works by voice).");

            MegumiGeneralCharges = c.Bind("DivineGeneral", "Charges", 1, "Max charges.");
            // At 240 s, this is the longest recharge in this method. Per the description, a cast
            // with no room to summon refunds the charge.
            MegumiGeneralRecharge = c.Bind("DivineGeneral", "RechargeSeconds", 240f,
                "Seconds for the charge to come back. No room to summon it gives the charge back.");
            MegumiGeneralDuration = c.Bind("DivineGeneral", "DurationSeconds", 40f,
                "How long the Divine General rampages before it sinks back into shadow.");
            // Two limits end the summon: 40 s of DurationSeconds, or 600 damage taken, whichever
            // comes first. HitsToAdapt below can make some of that damage stop counting.
            MegumiGeneralHealth = c.Bind("DivineGeneral", "Health", 600, "Its health. It's gone when it runs out.");
            MegumiGeneralRange = c.Bind("DivineGeneral", "Range", 20f,
                "It goes after the nearest living thing within this distance (meters).");
            // Monster damage and player damage are separate entries, so at the defaults a blow
            // hits a monster for 35 and a player for 25.
            MegumiGeneralDamage = c.Bind("DivineGeneral", "Damage", 35,
                "Damage of each blow to a monster (also stuns and knocks back).");
            MegumiGeneralPlayerDamage = c.Bind("DivineGeneral", "PlayerDamage", 25,
                "Damage of each blow to a player (you included).");
            MegumiGeneralPropDamage = c.Bind("DivineGeneral", "PropDamage", 60,
                "Damage to breakable objects around each blow.");
            // Hits are counted per attacker, where a monster kind counts as one attacker. After 4
            // hits from the same source, further hits from it do nothing.
            MegumiGeneralHitsToAdapt = c.Bind("DivineGeneral", "HitsToAdapt", 4,
                "After this many hits from the same attacker (the same player, or the same kind of monster) it adapts and can't be hurt by them any more.");
            // When this is on, players are attacked regardless of FriendlyFire, the caster
            // included. It is marked host only, so the host's value decides it.
            MegumiGeneralAttacksPlayers = c.Bind("DivineGeneral", "AttacksPlayers", true,
                "Host only. It attacks every player nearby too, you included, even with FriendlyFire off. Turn off and it only fights monsters.");
            // As with the domain's Secret entry, true only hides the spell from the list; the
            // phrase still summons it.
            MegumiGeneralSecret = c.Bind("DivineGeneral", "Secret", true,
                "Hide the Divine General from the wand's spell list (it still works by voice).");
        }

        /// <summary>
        /// Binds every Mereoleona Wand entry. The same section and key rules as BindMegumi apply.
        /// </summary>
        private static void BindMereoleona(ConfigFile c)
        {
            // The section name carries the wand, while the WandName key repeats in every wand's
            // section. Only the section and key pair has to be unique.
            MereoleonaWandName = c.Bind("MereoleonaWand", "WandName", "Mereoleona Wand", "Name shown in the shop and when holding the wand.");

            // The spoken-form defaults spell Latin words as separate English-sounding words,
            // because per the description that is how the recognizer hears them. Each also carries
            // a plain English alternative after "|".
            MereoleonaFistsPhrase = c.Bind("Incantations", "MereoleonaCalidosBrachium", "CALI DOS BROCK KEY UM | FLAME FISTS",
                "Mereoleona Wand. Say 'calidos brachium' (heard as CALI DOS BROCK KEY UM). Separate alternatives with |. Restart the game after changing.");
            // Unlike the Megumi phrases, every Mereoleona phrase carries a plain English fallback
            // after |.
            MereoleonaLionPhrase = c.Bind("Incantations", "MereoleonaLeoRugiens", "LEO ROO GEE ENS | FLAME LION",
                "Mereoleona Wand. Say 'leo rugiens' (heard as LEO ROO GEE ENS). Restart the game after changing.");
            MereoleonaRoarPhrase = c.Bind("Incantations", "MereoleonaLeonineRoar", "LEONINE ROAR | LION ROAR",
                "Mereoleona Wand. Say 'leonine roar'. Restart the game after changing.");
            MereoleonaZonePhrase = c.Bind("Incantations", "MereoleonaManaZone", "MANA ZONE | FLAME ZONE",
                "Mereoleona Wand. Say 'mana zone'. Restart the game after changing.");
            MereoleonaVolcanoPhrase = c.Bind("Incantations", "MereoleonaVolcano", "VOLCANO | ERUPTION",
                "Secret Mereoleona Wand spell. Say 'volcano'. Restart the game after changing.");

            // Each spell section is named after that spell's Incantations key, such as
            // MereoleonaCalidosBrachium. This lets a phrase and its numbers be matched by name
            // when editing the file.
            MereoleonaFistsCharges = c.Bind("MereoleonaCalidosBrachium", "Charges", 2, "Max charges.");
            // Recharge is counted per used charge. With the defaults, two fists casts are stocked,
            // and each takes 22 s to return.
            MereoleonaFistsRecharge = c.Bind("MereoleonaCalidosBrachium", "RechargeSeconds", 22f, "Seconds for each used charge to come back.");
            // With defaults the fists travel 25 m at 24 m/s, so each one lands about 1.04 s after
            // launch.
            MereoleonaFistsCount = c.Bind("MereoleonaCalidosBrachium", "Fists", 3, "How many flaming fists punch out, one after another.");
            MereoleonaFistsRange = c.Bind("MereoleonaCalidosBrachium", "Range", 25f, "How far the fists fly (meters).");
            MereoleonaFistsSpeed = c.Bind("MereoleonaCalidosBrachium", "Speed", 24f, "How fast they fly (meters per second).");
            // The blast radius is per fist. If all three default fists land on one monster, it
            // takes up to 3 × 35 = 105.
            MereoleonaFistsRadius = c.Bind("MereoleonaCalidosBrachium", "BlastRadius", 2.2f, "Size of each fist's blast (meters).");
            MereoleonaFistsEnemyDamage = c.Bind("MereoleonaCalidosBrachium", "EnemyDamage", 35, "Damage of each fist to monsters in its blast.");
            MereoleonaFistsPlayerDamage = c.Bind("MereoleonaCalidosBrachium", "PlayerDamage", 12, "Damage of each fist to other players when FriendlyFire is on (never you).");
            // At 100 per fist, three fists can deal up to 300 to a single breakable object.
            MereoleonaFistsPropDamage = c.Bind("MereoleonaCalidosBrachium", "PropDamage", 100, "Damage of each fist to breakable objects.");

            MereoleonaLionCharges = c.Bind("MereoleonaLeoRugiens", "Charges", 1, "Max charges.");
            MereoleonaLionRecharge = c.Bind("MereoleonaLeoRugiens", "RechargeSeconds", 35f, "Seconds for the charge to come back.");
            // At 14 m/s over 20 m, the charge lasts about 1.4 s unless a wall cuts it short.
            MereoleonaLionRange = c.Bind("MereoleonaLeoRugiens", "Range", 20f, "How far the lion charges (meters). Walls stop it.");
            MereoleonaLionSpeed = c.Bind("MereoleonaLeoRugiens", "Speed", 14f, "How fast it charges (meters per second).");
            MereoleonaLionRadius = c.Bind("MereoleonaLeoRugiens", "Radius", 1.6f, "How wide its charge is (meters).");
            // Per the description, the damage is dealt to each monster the lion runs through. At
            // the defaults, every monster in the 1.6 m path takes 75.
            MereoleonaLionEnemyDamage = c.Bind("MereoleonaLeoRugiens", "EnemyDamage", 75, "Damage to each monster it runs through.");
            MereoleonaLionPlayerDamage = c.Bind("MereoleonaLeoRugiens", "PlayerDamage", 25, "Damage to other players it runs through when FriendlyFire is on.");
            MereoleonaLionPropDamage = c.Bind("MereoleonaLeoRugiens", "PropDamage", 200, "Damage to breakable objects it runs through.");

            MereoleonaRoarCharges = c.Bind("MereoleonaLeonineRoar", "Charges", 1, "Max charges.");
            MereoleonaRoarRecharge = c.Bind("MereoleonaLeonineRoar", "RechargeSeconds", 30f, "Seconds for the charge to come back.");
            // Per the description, walls block the roar. A monster within 8 m but behind a wall is
            // neither stunned nor damaged.
            MereoleonaRoarRadius = c.Bind("MereoleonaLeonineRoar", "Radius", 8f, "Monsters this close to you are stunned (meters). Walls block it.");
            MereoleonaRoarStunSeconds = c.Bind("MereoleonaLeonineRoar", "StunSeconds", 3f, "How long they can't move or attack.");
            // The roar has no player damage entry, unlike the attack spells around it, so its
            // settings only cover monsters.
            MereoleonaRoarEnemyDamage = c.Bind("MereoleonaLeonineRoar", "EnemyDamage", 10, "Damage to each stunned monster.");

            MereoleonaZoneCharges = c.Bind("MereoleonaManaZone", "Charges", 1, "Max charges.");
            MereoleonaZoneRecharge = c.Bind("MereoleonaManaZone", "RechargeSeconds", 70f, "Seconds for the charge to come back.");
            // Both the heal and the burn below run for this whole 20 s lifetime.
            MereoleonaZoneSeconds = c.Bind("MereoleonaManaZone", "Seconds", 20f, "How long the fire aura lasts.");
            // With defaults the aura restores up to 20 × 3 = 60 health. This is a float, so
            // fractional rates are allowed, unlike the int burn damage below.
            MereoleonaZoneHealPerSecond = c.Bind("MereoleonaManaZone", "HealPerSecond", 3f, "Health you get back each second while it lasts.");
            MereoleonaZoneBurnRadius = c.Bind("MereoleonaManaZone", "BurnRadius", 2f, "Monsters this close to you are burned (meters).");
            // This is an int, unlike HealPerSecond above. At 10 per second for 20 s, a monster
            // that stays within 2 m takes up to 200.
            MereoleonaZoneBurnDamage = c.Bind("MereoleonaManaZone", "BurnDamagePerSecond", 10, "Damage per second to monsters touching your aura.");

            MereoleonaVolcanoCharges = c.Bind("MereoleonaVolcano", "Charges", 1, "Max charges.");
            MereoleonaVolcanoRecharge = c.Bind("MereoleonaVolcano", "RechargeSeconds", 150f, "Seconds for the charge to come back.");
            MereoleonaVolcanoWaves = c.Bind("MereoleonaVolcano", "Waves", 4, "How many rings of eruption roll out from you.");
            // With defaults, 4 rings × 3 m reach 12 m from the caster. With 0.5 s between rings,
            // the fourth starts 1.5 s after the first.
            MereoleonaVolcanoWaveWidth = c.Bind("MereoleonaVolcano", "WaveWidth", 3f,
                "How wide each ring is (meters). The last ring reaches Waves x WaveWidth.");
            MereoleonaVolcanoWaveEvery = c.Bind("MereoleonaVolcano", "WaveEverySeconds", 0.5f, "Time between rings.");
            // Damage is dealt per ring. A monster caught by all 4 default rings would take up to 4
            // × 45 = 180.
            MereoleonaVolcanoEnemyDamage = c.Bind("MereoleonaVolcano", "EnemyDamage", 45, "Damage of each ring to monsters in it.");
            MereoleonaVolcanoPlayerDamage = c.Bind("MereoleonaVolcano", "PlayerDamage", 15,
                "Damage of each ring to other players in it when FriendlyFire is on (never you).");
            MereoleonaVolcanoPropDamage = c.Bind("MereoleonaVolcano", "PropDamage", 150, "Damage of each ring to breakable objects.");
            // True only hides Volcano from the list; its phrase still casts it.
            MereoleonaVolcanoSecret = c.Bind("MereoleonaVolcano", "Secret", true,
                "Hide Volcano from the wand's spell list (it still works by voice).");
        }

        /// <summary>
        /// Binds every Mewtwo Wand entry. The same section and key rules as BindMegumi apply.
        /// </summary>
        private static void BindMewtwo(ConfigFile c)
        {
            MewtwoWandName = c.Bind("MewtwoWand", "WandName", "Mewtwo Wand", "Name shown in the shop and when holding the wand.");

            // The first alternative splits the spell's name into two words, the same way the
            // Mereoleona defaults spell names for the recognizer.
            MewtwoStrikePhrase = c.Bind("Incantations", "MewtwoPsystrike", "PSY STRIKE | PSYCHIC STRIKE",
                "Mewtwo Wand. Say 'psystrike' (or 'psychic strike'). Separate alternatives with |. Restart the game after changing.");
            MewtwoConfusionPhrase = c.Bind("Incantations", "MewtwoConfusion", "CONFUSION | CONFUSE THEM",
                "Mewtwo Wand. Say 'confusion' while facing monsters. Restart the game after changing.");
            MewtwoBarrierPhrase = c.Bind("Incantations", "MewtwoBarrier", "PSYCHIC BARRIER | BARRIER",
                "Mewtwo Wand. Say 'psychic barrier' (or 'barrier'). Restart the game after changing.");
            MewtwoRecoverPhrase = c.Bind("Incantations", "MewtwoRecover", "RECOVER HEALTH | SELF RECOVER",
                "Mewtwo Wand. Say 'recover health' (or 'self recover'). Restart the game after changing.");
            MewtwoBoostPhrase = c.Bind("Incantations", "MewtwoPsychoBoost", "PSYCHO BOOST | PSYCHIC BOOST",
                "Secret Mewtwo Wand spell. Say 'psycho boost'. Restart the game after changing.");

            MewtwoStrikeCharges = c.Bind("MewtwoPsystrike", "Charges", 2, "Max charges.");
            // Each used charge returns separately. With 2 charges, two strikes can be cast back to
            // back before the 20 s waits begin to matter.
            MewtwoStrikeRecharge = c.Bind("MewtwoPsystrike", "RechargeSeconds", 20f, "Seconds for each used charge to come back.");
            // Range 26 m at 28 m/s gives a flight of about 0.93 s.
            MewtwoStrikeRange = c.Bind("MewtwoPsystrike", "Range", 26f, "How far the wave travels (meters).");
            // Width here is the wave's full width. Mimosa's whip Width is measured per side, so
            // the two settings are not on the same scale.
            MewtwoStrikeWidth = c.Bind("MewtwoPsystrike", "Width", 2.4f, "How wide the wave is (meters).");
            MewtwoStrikeSpeed = c.Bind("MewtwoPsystrike", "Speed", 28f, "How fast the wave travels (meters per second).");
            // Zero is a real setting here: per the description it turns off wall passing. Any
            // positive value only ever lets the first wall through.
            MewtwoStrikeWallThickness = c.Bind("MewtwoPsystrike", "WallThickness", 3f,
                "The wave passes through the first wall it meets if it's no thicker than this (meters); the second wall stops it. 0 = walls stop it.");
            // Per the description, each monster the wave passes through is hit. At the defaults,
            // every monster along the 26 m path takes 65 and is stunned.
            MewtwoStrikeEnemyDamage = c.Bind("MewtwoPsystrike", "EnemyDamage", 65, "Damage to each monster the wave passes through (also stuns).");
            MewtwoStrikePlayerDamage = c.Bind("MewtwoPsystrike", "PlayerDamage", 20, "Damage to other players it passes through when FriendlyFire is on (never you).");
            MewtwoStrikePropDamage = c.Bind("MewtwoPsystrike", "PropDamage", 80, "Damage to breakable objects it passes through.");
            // Force is a float with no unit given. Psycho Boost's default of 26 below is almost
            // twice this one.
            MewtwoStrikeForce = c.Bind("MewtwoPsystrike", "KnockbackForce", 14f, "How hard it pushes what it hits.");

            MewtwoConfusionCharges = c.Bind("MewtwoConfusion", "Charges", 1, "Max charges.");
            MewtwoConfusionRecharge = c.Bind("MewtwoConfusion", "RechargeSeconds", 40f,
                "Seconds for the charge to come back. No monster in front of you gives the charge back.");
            MewtwoConfusionRange = c.Bind("MewtwoConfusion", "Range", 12f, "How far in front of you monsters are caught (meters).");
            // The angle is measured edge to edge, so the default 70 degrees reaches 35 degrees
            // either side of where you face.
            MewtwoConfusionAngle = c.Bind("MewtwoConfusion", "ConeAngle", 70f, "How wide the cone is (degrees, edge to edge).");
            MewtwoConfusionSeconds = c.Bind("MewtwoConfusion", "DurationSeconds", 6f, "How long monsters stay confused. Confused monsters can't come after anyone.");
            // LashReach is measured from each confused monster, not from the caster. Its lashes
            // can reach monsters outside the 12 m cone.
            MewtwoConfusionReach = c.Bind("MewtwoConfusion", "LashReach", 6f, "A confused monster lashes out at other monsters this close to it (meters).");
            MewtwoConfusionInterval = c.Bind("MewtwoConfusion", "LashSeconds", 1f, "How often each confused monster lashes out.");
            // Over the default 6 s at one lash per second, a confused monster lashes about 6
            // times. That is up to 108 damage to neighbours, or 48 to itself when alone.
            MewtwoConfusionHitDamage = c.Bind("MewtwoConfusion", "LashDamage", 18,
                "Damage a confused monster does to another monster each time it lashes out.");
            MewtwoConfusionSelfDamage = c.Bind("MewtwoConfusion", "SelfDamage", 8,
                "With no other monster near, a confused monster hurts itself for this much instead.");

            MewtwoBarrierCharges = c.Bind("MewtwoBarrier", "Charges", 1, "Max charges.");
            MewtwoBarrierRecharge = c.Bind("MewtwoBarrier", "RechargeSeconds", 60f, "Seconds for the charge to come back.");
            // Unlike the attack spells, whose player damage never hits the caster, the barrier
            // includes the caster.
            MewtwoBarrierRadius = c.Bind("MewtwoBarrier", "Radius", 8f, "Every player this close to you (you included) gets a barrier (meters).");
            // There is no damage value here: for 5 s the barriers block every attack, per the
            // description.
            MewtwoBarrierSeconds = c.Bind("MewtwoBarrier", "DurationSeconds", 5f, "How long the barriers block every attack.");

            MewtwoRecoverCharges = c.Bind("MewtwoRecover", "Charges", 1, "Max charges.");
            MewtwoRecoverRecharge = c.Bind("MewtwoRecover", "RechargeSeconds", 45f,
                "Seconds for the charge to come back. Casting at full health gives the charge back.");
            // Heal is absolute health, not a percentage. The description puts full player health
            // at 100, so the default restores half.
            MewtwoRecoverHeal = c.Bind("MewtwoRecover", "Heal", 50, "Health you get back (players have 100).");

            MewtwoBoostCharges = c.Bind("MewtwoPsychoBoost", "Charges", 1, "Max charges.");
            MewtwoBoostRecharge = c.Bind("MewtwoPsychoBoost", "RechargeSeconds", 150f, "Seconds for the charge to come back.");
            // At the defaults, the burst comes 0.8 s after the cast. Per the KnockbackForce
            // description, it throws things away from the caster.
            MewtwoBoostWindup = c.Bind("MewtwoPsychoBoost", "WindupSeconds", 0.8f, "How long the power gathers before it bursts.");
            MewtwoBoostRadius = c.Bind("MewtwoPsychoBoost", "Radius", 12f, "How far the blast reaches (meters). Walls stop it.");
            MewtwoBoostEnemyDamage = c.Bind("MewtwoPsychoBoost", "EnemyDamage", 130, "Damage to each monster in the blast (also stuns).");
            MewtwoBoostPlayerDamage = c.Bind("MewtwoPsychoBoost", "PlayerDamage", 30, "Damage to other players in it when FriendlyFire is on (never you).");
            MewtwoBoostPropDamage = c.Bind("MewtwoPsychoBoost", "PropDamage", 250, "Damage to breakable objects in it.");
            MewtwoBoostForce = c.Bind("MewtwoPsychoBoost", "KnockbackForce", 26f, "How hard the blast throws things away from you.");
            // The drain lasts 30 s at the defaults, a fifth of Psycho Boost's own 150 s recharge.
            MewtwoBoostDrainSeconds = c.Bind("MewtwoPsychoBoost", "DrainSeconds", 30f, "Afterwards, your Mewtwo Wand spells are weaker for this long.");
            // With defaults, Psystrike's 65 monster damage drops to 32.5 for 30 s after Psycho
            // Boost, per the description. Psycho Boost itself is not among the spells the
            // description lists as drained.
            MewtwoBoostDrainMultiplier = c.Bind("MewtwoPsychoBoost", "DrainDamageMultiplier", 0.5f,
                "Damage multiplier for Psystrike and Confusion while drained (1 = no drain).");
            MewtwoBoostSecret = c.Bind("MewtwoPsychoBoost", "Secret", true,
                "Hide Psycho Boost from the wand's spell list (it still works by voice).");
        }

        /// <summary>
        /// Binds every Mimosa Wand entry. The same section and key rules as BindMegumi apply.
        /// </summary>
        private static void BindMimosa(ConfigFile c)
        {
            // As in the other methods, only the section differs between wands; the WandName key
            // and its description repeat.
            MimosaWandName = c.Bind("MimosaWand", "WandName", "Mimosa Wand", "Name shown in the shop and when holding the wand.");

            MimosaWhipPhrase = c.Bind("Incantations", "MimosaThornWhip", "THORN WHIP | WHIP OF THORNS",
                "Mimosa Wand spell. Say 'thorn whip'. Separate alternatives with |. Restart the game after changing.");
            MimosaTrapPhrase = c.Bind("Incantations", "MimosaPlantTrap", "PLANT TRAP | BITING PLANT",
                "Mimosa Wand spell. Say 'plant trap'. Separate alternatives with |. Restart the game after changing.");
            MimosaCloakPhrase = c.Bind("Incantations", "MimosaHealingCloak", "HEALING CLOAK | FLOWER CLOAK",
                "Mimosa Wand spell. Say 'healing cloak'. Separate alternatives with |. Restart the game after changing.");
            MimosaGuidePhrase = c.Bind("Incantations", "MimosaFlowerGuide", "FLOWER GUIDE | FOLLOW THE FLOWERS",
                "Mimosa Wand spell. Say 'flower guide'. Separate alternatives with |. Restart the game after changing.");
            MimosaSanctuaryPhrase = c.Bind("Incantations", "MimosaSanctuary", "SANCTUARY | PRINCESS SANCTUARY",
                "Secret Mimosa Wand spell. Say 'sanctuary'. Separate alternatives with |. Restart the game after changing.");

            // With 3 charges, this spell stocks the most casts of any spell bound here; each
            // charge returns 15 s after use.
            MimosaWhipCharges = c.Bind("MimosaThornWhip", "Charges", 3, "Max charges.");
            MimosaWhipRecharge = c.Bind("MimosaThornWhip", "RechargeSeconds", 15f, "Seconds for each charge to come back.");
            // Per the description, walls stop the whip, so unlike Psystrike it has no
            // wall-thickness setting.
            MimosaWhipReach = c.Bind("MimosaThornWhip", "Reach", 9f, "How far the whip lashes (meters). It stops at walls.");
            // Width counts each side, so the default 0.7 m covers a strip 1.4 m wide.
            MimosaWhipWidth = c.Bind("MimosaThornWhip", "Width", 0.7f, "How wide a line it hits (meters, each side).");
            MimosaWhipEnemyDamage = c.Bind("MimosaThornWhip", "EnemyDamage", 45, "Damage to each monster it lashes.");
            MimosaWhipPlayerDamage = c.Bind("MimosaThornWhip", "PlayerDamage", 15, "Damage to other players when FriendlyFire is on.");
            MimosaWhipPropDamage = c.Bind("MimosaThornWhip", "PropDamage", 80, "Damage to breakable objects it lashes.");
            // The whip's knockback of 6 is under half of Psystrike's default of 14.
            MimosaWhipForce = c.Bind("MimosaThornWhip", "Force", 6f, "How hard it knocks things back.");

            MimosaTrapCharges = c.Bind("MimosaPlantTrap", "Charges", 2, "Max charges.");
            MimosaTrapRecharge = c.Bind("MimosaPlantTrap", "RechargeSeconds", 30f, "Seconds for each charge to come back.");
            MimosaTrapRange = c.Bind("MimosaPlantTrap", "Range", 25f, "How far away you can grow the plant (meters).");
            // With defaults a held monster is bitten about 6 s / 1 s = 6 times.
            MimosaTrapHoldSeconds = c.Bind("MimosaPlantTrap", "HoldSeconds", 6f, "How long the plant holds a monster in its jaws.");
            // At the defaults, a held monster takes about 6 bites of 12, up to 72 in total.
            MimosaTrapBiteDamage = c.Bind("MimosaPlantTrap", "BiteDamage", 12, "Damage each bite does while it holds the monster.");
            MimosaTrapBiteEvery = c.Bind("MimosaPlantTrap", "BiteEverySeconds", 1f, "Seconds between bites.");
            // WaitSeconds only matters when the bud is aimed at the floor. TriggerRadius below is
            // the snap distance for that waiting bud.
            MimosaTrapWaitSeconds = c.Bind("MimosaPlantTrap", "WaitSeconds", 30f,
                "Aimed at the floor, the bud waits this long for a monster to walk by.");
            MimosaTrapTriggerRadius = c.Bind("MimosaPlantTrap", "TriggerRadius", 1.6f,
                "How close a monster must come to a waiting bud to be snapped up (meters).");

            MimosaCloakCharges = c.Bind("MimosaHealingCloak", "Charges", 2, "Max charges.");
            MimosaCloakRecharge = c.Bind("MimosaHealingCloak", "RechargeSeconds", 30f, "Seconds for each charge to come back.");
            // Per the description, with no teammate in sight within 25 m the cloak goes on the
            // caster, so a cast still heals someone.
            MimosaCloakRange = c.Bind("MimosaHealingCloak", "Range", 25f,
                "How far away the teammate you look at can be (meters). With nobody in your sights, the cloak is yours.");
            MimosaCloakSeconds = c.Bind("MimosaHealingCloak", "Seconds", 10f, "How long the cloak heals.");
            // Defaults give 10 × 6 = 60 health per cloak. HealPerSecond is an int here, while Mana
            // Zone's is a float.
            MimosaCloakHealPerSecond = c.Bind("MimosaHealingCloak", "HealPerSecond", 6, "Health it gives back every second.");

            MimosaGuideCharges = c.Bind("MimosaFlowerGuide", "Charges", 1, "Max charges.");
            MimosaGuideRecharge = c.Bind("MimosaFlowerGuide", "RechargeSeconds", 45f, "Seconds for the charge to come back.");
            // This 80 m range is a search distance for loot, far wider than any attack range in
            // these methods.
            MimosaGuideRange = c.Bind("MimosaFlowerGuide", "Range", 80f, "How far away the loot can be (meters).");
            MimosaGuideSeconds = c.Bind("MimosaFlowerGuide", "Seconds", 25f, "How long the flowers stay.");

            MimosaSanctuaryCharges = c.Bind("MimosaSanctuary", "Charges", 1, "Max charges.");
            MimosaSanctuaryRecharge = c.Bind("MimosaSanctuary", "RechargeSeconds", 120f, "Seconds for the charge to come back.");
            // Per the description, every player in the garden is healed, so the caster and
            // teammates share this 6 m area.
            MimosaSanctuaryRadius = c.Bind("MimosaSanctuary", "Radius", 6f, "Size of the garden (meters).");
            MimosaSanctuarySeconds = c.Bind("MimosaSanctuary", "Seconds", 15f, "How long the garden lasts.");
            // With defaults, a player who stays in the garden the whole time gets 15 × 5 = 75
            // health.
            MimosaSanctuaryHealPerSecond = c.Bind("MimosaSanctuary", "HealPerSecond", 5, "Health every player in the garden gets back every second.");
            // True only hides Sanctuary from the list; its phrase still casts it.
            MimosaSanctuarySecret = c.Bind("MimosaSanctuary", "Secret", true,
                "Hide Sanctuary from the wand's spell list (it still works by voice).");
        }
    }
}
