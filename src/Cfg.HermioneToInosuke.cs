/*
 * Registers the BepInEx configuration entries for five wands: Hermione, Hidan, Hiruzen, Ino and
 * Inosuke. Each wand has its own Bind method that takes the shared ConfigFile and assigns one
 * entry per setting. ConfigFile.Bind takes a section, a key, a default and a description. It
 * returns an entry whose value comes from the config file when that section and key are already
 * there, and from the default otherwise. The spoken incantations of all five wands go into one
 * shared "Incantations" section, while each spell's numbers go into a section of their own. The
 * type of each default literal fixes the entry's type: 3 gives an int entry, 20f a float entry and
 * true a bool entry.
 */
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace JujutsuWand {
    internal static partial class Cfg {
        /// <summary>
        /// Binds the Hermione wand's display name, its five incantations, and the charges, recharge
        /// time and tuning of each of its five spells. Bind is given no acceptable-value ranges, so
        /// whatever number sits in the file is what the entry holds.
        /// </summary>
        private static void BindHermione(ConfigFile c) {
            // The literal "Hermione Wand" only seeds a new file. Once the key exists, the value a
            // user wrote there wins on every later run, even if this default changes.
            HermioneWandName = c.Bind("HermioneWand", "WandName", "Hermione Wand", "Name shown in the shop and when holding the wand.");
            // Every wand shares the Incantations section, so the key (here HermioneLeviosa) must
            // differ from every other wand's incantation key. A repeated section and key would
            // refer to one entry in the file. The default packs two alternatives into one string:
            // 'LEVY OH SA' and 'WIN GUARD LEVY OH SA'.
            HermioneLeviosaPhrase = c.Bind("Incantations", "HermioneLeviosa", "LEVY OH SA | WIN GUARD LEVY OH SA",
                "Hermione Wand spell. Say 'leviosa'. Separate alternatives with |. Restart the game after changing.");
            HermioneConfringoPhrase = c.Bind("Incantations", "HermioneConfringo", "CON FRINGE OH | CON FRING OH",
                "Hermione Wand spell. Say 'confringo'. Separate alternatives with |. Restart the game after changing.");
            HermioneRevelioPhrase = c.Bind("Incantations", "HermioneRevelio", "REV ELLIE OH | REVEAL YO",
                "Hermione Wand spell. Say 'revelio'. Separate alternatives with |. Restart the game after changing.");
            HermioneAlohomoraPhrase = c.Bind("Incantations", "HermioneAlohomora", "ALOHA MORA | ALO HO MORE UH",
                "Hermione Wand spell. Say 'alohomora'. Separate alternatives with |. Restart the game after changing.");
            // Time-Turner's phrase is bound like the others even though the spell is meant to be
            // secret. Hiding it from the list is handled by the bool Secret entry, so the voice
            // phrase stays usable either way.
            HermioneTimeTurnerPhrase = c.Bind("Incantations", "HermioneTimeTurner", "TIME TURNER | TURN BACK TIME",
                "Secret Hermione Wand spell. Say 'time turner'. Separate alternatives with |. Restart the game after changing.");

            // Each spell gets an int Charges and a float RechargeSeconds. With these defaults
            // Leviosa holds 3 charges and each one returns after 20 seconds.
            HermioneLeviosaCharges = c.Bind("HermioneLeviosa", "Charges", 3, "Max charges.");
            HermioneLeviosaRecharge = c.Bind("HermioneLeviosa", "RechargeSeconds", 20f, "Seconds for each charge to come back.");
            HermioneLeviosaRange = c.Bind("HermioneLeviosa", "Range", 20f, "How far away the monster or object you lift can be (meters).");
            // The f suffix makes this a float entry. Dropping it would make Bind infer double and
            // produce an entry of a different type.
            HermioneLeviosaSeconds = c.Bind("HermioneLeviosa", "Seconds", 6f, "How long it floats before it drops. Say Leviosa again (free) to drop it early.");
            HermioneLeviosaLift = c.Bind("HermioneLeviosa", "LiftHeight", 1.6f, "How high it floats above where your crosshair points (meters).");
            HermioneLeviosaSpeed = c.Bind("HermioneLeviosa", "SteerSpeed", 9f, "How fast it follows your crosshair (meters per second).");
            // The description says fall damage grows with height up to double. The default 40
            // therefore ranges from 40 up to 80 per drop.
            HermioneLeviosaFallDamage = c.Bind("HermioneLeviosa", "FallDamage", 40, "Damage a monster takes when it's dropped (more from higher up, up to double).");
            // Zero has a documented meaning here: every breakable object shatters. With the
            // default 2.5, only breakables of at least that mass shatter and take ShatterDamage
            // 300 on landing.
            HermioneLeviosaHeavyMass = c.Bind("HermioneLeviosa", "HeavyMass", 2.5f, "Breakable objects at least this heavy shatter when they land. 0 = every breakable object.");
            HermioneLeviosaShatterDamage = c.Bind("HermioneLeviosa", "ShatterDamage", 300, "Damage a heavy object takes when it lands.");

            HermioneConfringoCharges = c.Bind("HermioneConfringo", "Charges", 2, "Max charges.");
            HermioneConfringoRecharge = c.Bind("HermioneConfringo", "RechargeSeconds", 18f, "Seconds for each charge to come back.");
            // With Range 35 and Speed 24, a fireball that meets nothing is in flight for about 35
            // / 24 ≈ 1.46 seconds.
            HermioneConfringoRange = c.Bind("HermioneConfringo", "Range", 35f, "How far the fireball flies (meters).");
            HermioneConfringoSpeed = c.Bind("HermioneConfringo", "Speed", 24f, "How fast it flies (meters per second).");
            HermioneConfringoRadius = c.Bind("HermioneConfringo", "BlastRadius", 2.6f, "Size of the explosion (meters).");
            HermioneConfringoEnemyDamage = c.Bind("HermioneConfringo", "EnemyDamage", 50, "Damage to monsters in the explosion.");
            HermioneConfringoPlayerDamage = c.Bind("HermioneConfringo", "PlayerDamage", 20, "Damage to other players when FriendlyFire is on.");
            HermioneConfringoPropDamage = c.Bind("HermioneConfringo", "PropDamage", 150, "Damage to breakable objects in the explosion.");
            // Burn ticks every half second for BurnSeconds. The defaults give 3 / 0.5 = 6 ticks of
            // 5, which is 30 burn damage on top of the 50 blast damage, 80 per monster in all.
            HermioneConfringoBurnSeconds = c.Bind("HermioneConfringo", "BurnSeconds", 3f, "How long monsters caught in it burn.");
            HermioneConfringoBurnDamage = c.Bind("HermioneConfringo", "BurnDamage", 5, "Burn damage every half second.");

            HermioneRevelioCharges = c.Bind("HermioneRevelio", "Charges", 1, "Max charges.");
            HermioneRevelioRecharge = c.Bind("HermioneRevelio", "RechargeSeconds", 40f, "Seconds for the charge to come back.");
            // Revelio has one charge and a 40 second recharge. Its outlines last 5 seconds, so
            // they are visible for at most 5 of every 40 seconds.
            HermioneRevelioRadius = c.Bind("HermioneRevelio", "Radius", 30f, "Players and monsters this close are outlined (meters).");
            HermioneRevelioSeconds = c.Bind("HermioneRevelio", "Seconds", 5f, "How long the outlines last.");

            HermioneAlohomoraCharges = c.Bind("HermioneAlohomora", "Charges", 1, "Max charges.");
            HermioneAlohomoraRecharge = c.Bind("HermioneAlohomora", "RechargeSeconds", 90f, "Seconds for the charge to come back.");
            // Alohomora has the longest recharge of the Hermione spells, 90 seconds, for a 20
            // second golden path.
            HermioneAlohomoraSeconds = c.Bind("HermioneAlohomora", "Seconds", 20f, "How long the golden path to the exit stays.");

            HermioneTimeTurnerCharges = c.Bind("HermioneTimeTurner", "Charges", 1, "Max charges.");
            // A RechargeSeconds of 0 is documented as never recharging. The single charge is
            // refilled only when a raid starts, so Time-Turner works once per raid by default.
            HermioneTimeTurnerRecharge = c.Bind("HermioneTimeTurner", "RechargeSeconds", 0f, "Seconds for the charge to come back. 0 = never: once per raid (it's refilled when each raid starts).");
            // SecondsBack sets both the position and the health restored: the player returns to
            // where they were 10 seconds earlier, with the health they had then.
            HermioneTimeTurnerSeconds = c.Bind("HermioneTimeTurner", "SecondsBack", 10f, "How far back in time you go: you return to where you were, with the health you had then.");
            // Secret entries are bools. True hides the spell from the wand's spell list while the
            // voice phrase keeps working.
            HermioneTimeTurnerSecret = c.Bind("HermioneTimeTurner", "Secret", true,
                "Hide Time-Turner from the wand's spell list (it still works by voice).");
        }

        /// <summary>
        /// Binds the Hidan wand's display name, five incantations and the tuning of Scythe Throw,
        /// Jashin Ritual, Immortality, Cut Self and Baker. Several descriptions tie these spells
        /// together. Baker needs Immortality, each Baker cut uses Cut Self's Damage, and Jashin
        /// Ritual passes self-inflicted damage to the linked target. Changing HidanCutDamage
        /// therefore also changes Baker's total.
        /// </summary>
        private static void BindHidan(ConfigFile c)
        {
            HidanWandName = c.Bind("HidanWand", "WandName", "Hidan Wand",
                "Name shown in the shop and when holding the wand.");

            HidanScythePhrase      = c.Bind("Incantations", "HidanScytheThrow", "SCYTHE THROW | THROW SCYTHE",
                "Hidan Wand. Say 'scythe throw'. Separate alternatives with |. Restart the game after changing.");
            // The bare 'RITUAL' is one of the alternatives, so saying just that word triggers the
            // ritual as well as the longer phrases.
            HidanRitualPhrase      = c.Bind("Incantations", "HidanJashinRitual",
                "JAH SHIN RITUAL | JASSIN RITUAL | RITUAL",
                "Hidan Wand. Say 'jashin ritual' while aiming at a monster ('jashin' isn't in the speech dictionary, so it's heard as JAH SHIN; just 'ritual' works too). Restart the game after changing.");
            HidanImmortalityPhrase = c.Bind("Incantations", "HidanImmortality", "IMMORTALITY | IMMORTAL",
                "Hidan Wand. Say 'immortality'. Restart the game after changing.");
            HidanCutPhrase         = c.Bind("Incantations", "HidanCutSelf", "CUT SELF | CUT MYSELF",
                "Hidan Wand. Say 'cut self'. Restart the game after changing.");
            // The secret one.
            HidanBakerPhrase       = c.Bind("Incantations", "HidanBaker", "BAKER",
                "Secret Hidan Wand spell. Say 'baker' while Immortality is on. Restart the game after changing.");

            // ScytheThrow
            HidanScytheCharges   = c.Bind("HidanScytheThrow", "Charges", 2,
                "Max charges.");
            // Scythe Throw holds 2 charges, each coming back 12 seconds after use.
            HidanScytheRecharge  = c.Bind("HidanScytheThrow", "RechargeSeconds", 12f,
                "Seconds for each used charge to come back.");
            // The default loop radius of 4.5 makes the scythe reach 9 meters ahead, twice the
            // radius. Walls shrink the loop.
            HidanScytheRadius    = c.Bind("HidanScytheThrow", "LoopRadius", 4.5f,
                "The scythe flies a loop in front of you: this is the loop's radius, so it reaches twice as far ahead (meters). Walls make it smaller.");
            HidanScytheSeconds   = c.Bind("HidanScytheThrow", "LoopSeconds", 1.3f,
                "How long the scythe takes to fly its loop and come back.");
            // Against the 100 health the description gives most monsters, 45 per pass takes three
            // passes to kill one (135).
            HidanScytheEnemyDamage  = c.Bind("HidanScytheThrow", "EnemyDamage", 45,
                "Damage to each monster the scythe passes through (most have 100 health).");
            HidanScythePlayerDamage = c.Bind("HidanScytheThrow", "PlayerDamage", 25,
                "Damage to other players it passes through when FriendlyFire is on (never you).");
            HidanScythePropDamage   = c.Bind("HidanScytheThrow", "PropDamage", 60,
                "Damage to breakable objects.");
            HidanScytheForce        = c.Bind("HidanScytheThrow", "KnockbackForce", 9f,
                "How hard the scythe knocks things away.");

            // JashinRitual
            HidanRitualCharges  = c.Bind("HidanJashinRitual", "Charges", 1,
                "Max charges.");
            // A cast with nobody to link to gives the charge back, so only a real link spends it.
            HidanRitualRecharge = c.Bind("HidanJashinRitual", "RechargeSeconds", 10f,
                "Seconds for the charge to come back. Nobody to link to gives it back.");
            HidanRitualRange    = c.Bind("HidanJashinRitual", "Range", 30f,
                "How far away the monster (or, with FriendlyFire, the player) you link to can be (meters).");
            // The link lasts up to 60 seconds and ends early if the target dies. Recasting
            // replaces the linked target and redraws the circle instead of adding a second link.
            HidanRitualSeconds  = c.Bind("HidanJashinRitual", "LinkSeconds", 60f,
                "How long the link lasts (it ends sooner if your target dies). Casting again links someone else and draws a new circle.");
            // Shared damage depends on position. It passes on only while the caster stands within
            // 2.2 meters of the circle's center.
            HidanRitualRadius   = c.Bind("HidanJashinRitual", "CircleRadius", 2.2f,
                "Radius of the ritual circle (meters). Damage you take is only shared while you stand inside it.");

            // JashinImmortality
            HidanImmortalityCharges       = c.Bind("HidanImmortality", "Charges", 1,
                "Max charges.");
            HidanImmortalityRecharge      = c.Bind("HidanImmortality", "RechargeSeconds", 240f,
                "Seconds for the charge to come back.");
            // Recasting restarts the 150 second timer rather than stacking. With one charge and a
            // 240 second recharge, casting at 0 lasts until 150 and the next cast is ready at 240,
            // which leaves a 90 second gap.
            HidanImmortalitySeconds       = c.Bind("HidanImmortality", "DurationSeconds", 150f,
                "How long your health can't drop below 1. Casting again while it lasts starts the time over.");
            // The description marks this as host only. The round's Ghost is the documented
            // exception that still kills.
            HidanImmortalityStopsGrabs    = c.Bind("HidanImmortality", "SurviveKillingGrabs", true,
                "Host only. Monsters whose grab kills outright don't kill you while Immortality lasts (you're just thrown). The round's Ghost still does.");

            // CutSelf
            HidanCutCharges  = c.Bind("HidanCutSelf", "Charges", 3,
                "Max charges.");
            HidanCutRecharge = c.Bind("HidanCutSelf", "RechargeSeconds", 5f,
                "Seconds for each used charge to come back.");
            // At 50 damage against the 100 health players have, two cuts kill unless Immortality
            // is on. Three charges with a 5 second recharge make that quick to reach.
            HidanCutDamage   = c.Bind("HidanCutSelf", "Damage", 50,
                "Damage you do to yourself (players have 100 health). It can kill you unless Immortality is on. Through Jashin Ritual, your target takes it too.");

            // Baker
            HidanBakerCharges = c.Bind("HidanBaker", "Charges", 1,
                "Max charges.");
            // Casting Baker without Immortality on gives the charge back, so only a cast during
            // Immortality spends the 60 second recharge.
            HidanBakerRecharge = c.Bind("HidanBaker", "RechargeSeconds", 60f,
                "Seconds for the charge to come back. Casting without Immortality on gives it back.");
            // With the defaults, Baker deals 13 cuts × 50 = 650 damage spread over 2 seconds,
            // about one cut every 0.15 seconds. A linked Jashin Ritual target takes every one of
            // them.
            HidanBakerCuts = c.Bind("HidanBaker", "Cuts", 13,
                "How many times you cut yourself. Each cut does Cut Self's Damage, and Jashin Ritual passes every one on.");
            HidanBakerSeconds = c.Bind("HidanBaker", "Seconds", 2f,
                "How long the flurry of cuts takes.");
            // Same Secret flag as Time-Turner's: true keeps Baker off the spell list but leaves
            // its voice phrase active.
            HidanBakerSecret = c.Bind("HidanBaker", "Secret", true,
                "Hide Baker from the wand's spell list (it still works by voice).");
        }

        /// <summary>
        /// Binds the Hiruzen wand's display name, four incantations and the tuning of Shuriken
        /// Shadow Clone, Dragon Flame Bullet, Summoning Enma and Reaper Death Seal. Reaper Death
        /// Seal gets only Charges and RechargeSeconds here. Its description says its reach comes
        /// from the Naruto Wand's ReaperDeathSeal Range setting.
        /// </summary>
        private static void BindHiruzen(ConfigFile c)
        {
            HiruzenWandName = c.Bind("HiruzenWand", "WandName", "Hiruzen Wand",
                "Name shown in the shop and when holding the wand.");

            // Three of these incantation keys carry no wand prefix: ShurikenShadowClone,
            // DragonFlameBullet and SummoningEnma. They share the Incantations section with every
            // wand, so any other binding of the same key there would land on the same entry.
            HiruzenShurikenPhrase = c.Bind("Incantations", "ShurikenShadowClone", "SHURIKEN SHADOW CLONE | SHURIKEN CLONE",
                "Hiruzen Wand. Say 'shuriken shadow clone'. Separate alternatives with |. Restart the game after changing.");
            HiruzenDragonPhrase   = c.Bind("Incantations", "DragonFlameBullet", "DRAGON FLAME BULLET | FLAME DRAGON",
                "Hiruzen Wand. Say 'dragon flame bullet' (or 'flame dragon'). Restart the game after changing.");
            // Four alternatives are offered. 'enma' is heard as EMMA, and both 'SUMMONING MONKEY
            // KING' and the bare 'MONKEY KING' also work. Saying it again while the staff is out
            // puts the staff away.
            HiruzenEnmaPhrase     = c.Bind("Incantations", "SummoningEnma", "SUMMONING EMMA | SUMMONING EN MA | SUMMONING MONKEY KING | MONKEY KING",
                "Hiruzen Wand. Say 'summoning: Enma' ('enma' isn't in the speech dictionary, so it's heard as EMMA), or 'summoning: monkey king'. Say it again to put the staff away early. Restart the game after changing.");
            HiruzenReaperPhrase   = c.Bind("Incantations", "HiruzenReaperDeathSeal", "REAPER DEATH SEAL",
                "Hiruzen Wand. Say 'reaper death seal' while aiming at a monster. Restart the game after changing.");

            // ShurikenShadowClone
            HiruzenShurikenCharges    = c.Bind("ShurikenShadowClone", "Charges", 2,
                "Max charges.");
            HiruzenShurikenRecharge   = c.Bind("ShurikenShadowClone", "RechargeSeconds", 15f,
                "Seconds for each used charge to come back.");
            // The 1-20 range appears only in the description text. Bind is given no
            // acceptable-value range, so the file can hold any int.
            HiruzenShurikenCount      = c.Bind("ShurikenShadowClone", "Shuriken", 10,
                "How many shuriken the thrown one splits into (1-20).");
            HiruzenShurikenRange      = c.Bind("ShurikenShadowClone", "Range", 25f,
                "They fly at monsters in front of you within this distance (or breakable objects, never valuables, when there are none) (meters).");
            // The thrown shuriken splits after 4 meters, or sooner at a wall. The split copies
            // then seek monsters within Range 25, or breakables other than valuables when there
            // are no monsters.
            HiruzenShurikenSplitDistance = c.Bind("ShurikenShadowClone", "SplitDistance", 4f,
                "How far the thrown shuriken flies before it splits (closer if there's a wall) (meters).");
            HiruzenShurikenSpeed      = c.Bind("ShurikenShadowClone", "Speed", 30f,
                "How fast the shuriken fly (meters per second).");
            // Several shuriken can hit one monster. With 10 shuriken at 12 each, a single monster
            // can take up to 120.
            HiruzenShurikenEnemyDamage  = c.Bind("ShurikenShadowClone", "EnemyDamage", 12,
                "Damage each shuriken does to a monster (several can hit the same one).");
            HiruzenShurikenPlayerDamage = c.Bind("ShurikenShadowClone", "PlayerDamage", 5,
                "Damage each shuriken does to other players when FriendlyFire is on (never you).");
            HiruzenShurikenPropDamage   = c.Bind("ShurikenShadowClone", "PropDamage", 25,
                "Damage each shuriken does to breakable objects.");

            // DragonFlameBullet
            HiruzenDragonCharges      = c.Bind("DragonFlameBullet", "Charges", 2,
                "Max charges.");
            HiruzenDragonRecharge     = c.Bind("DragonFlameBullet", "RechargeSeconds", 20f,
                "Seconds for each used charge to come back.");
            // At Speed 16, the dragon needs about 35 / 16 ≈ 2.2 seconds to cover its full 35
            // meters before exploding.
            HiruzenDragonRange        = c.Bind("DragonFlameBullet", "Range", 35f,
                "How far the dragon flies before it explodes, if it doesn't hit anything sooner (meters).");
            HiruzenDragonSpeed        = c.Bind("DragonFlameBullet", "Speed", 16f,
                "How fast the dragon flies (meters per second).");
            // The dragon damages in two stages. First, anything within 1.3 meters of its path is
            // burned once. Then the explosion hits everything within 3.5 meters. A monster caught
            // by both takes 15 + 55 = 70 with these defaults.
            HiruzenDragonPathRadius   = c.Bind("DragonFlameBullet", "PathRadius", 1.3f,
                "Everything this close to the dragon as it flies past gets burned (meters).");
            HiruzenDragonPathEnemyDamage  = c.Bind("DragonFlameBullet", "PathEnemyDamage", 15,
                "Burn damage to each monster the dragon flies through (once each).");
            HiruzenDragonPathPlayerDamage = c.Bind("DragonFlameBullet", "PathPlayerDamage", 8,
                "Burn damage to other players it flies through when FriendlyFire is on (never you).");
            HiruzenDragonPathPropDamage   = c.Bind("DragonFlameBullet", "PathPropDamage", 30,
                "Burn damage to breakable objects it flies through.");
            HiruzenDragonBlastRadius   = c.Bind("DragonFlameBullet", "BlastRadius", 3.5f,
                "Size of the explosion where it lands (meters).");
            // Only monsters are said to be thrown back by the explosion. Players and props have
            // damage values but no knockback entry here.
            HiruzenDragonEnemyDamage  = c.Bind("DragonFlameBullet", "EnemyDamage", 55,
                "Damage the explosion does to monsters. Also throws them back.");
            HiruzenDragonPlayerDamage = c.Bind("DragonFlameBullet", "PlayerDamage", 20,
                "Damage the explosion does to other players when FriendlyFire is on (never you).");
            HiruzenDragonPropDamage   = c.Bind("DragonFlameBullet", "PropDamage", 80,
                "Damage the explosion does to breakable objects.");

            // SummonEnma
            HiruzenEnmaCharges        = c.Bind("SummoningEnma", "Charges", 1,
                "Max charges.");
            HiruzenEnmaRecharge       = c.Bind("SummoningEnma", "RechargeSeconds", 60f,
                "Seconds for the charge to come back.");
            // The staff lasts 30 seconds unless dismissed by voice. With SwingSeconds 0.6 as the
            // minimum gap, that allows at most about 30 / 0.6 = 50 swings per summon.
            HiruzenEnmaDuration       = c.Bind("SummoningEnma", "DurationSeconds", 30f,
                "How long you keep the staff (saying the spell again puts it away early).");
            HiruzenEnmaReach          = c.Bind("SummoningEnma", "Reach", 4.5f,
                "How far a swing reaches (meters).");
            HiruzenEnmaArc            = c.Bind("SummoningEnma", "ArcDegrees", 140f,
                "How wide a swing sweeps in front of you (degrees).");
            // ExtendRange is a fallback. When nothing is within Reach 4.5, the staff hits the
            // first thing along the aim up to 15 meters away.
            HiruzenEnmaExtendRange    = c.Bind("SummoningEnma", "ExtendRange", 15f,
                "With nothing in reach, the staff shoots out to hit the first thing along your aim up to this far (meters).");
            HiruzenEnmaSwingSeconds   = c.Bind("SummoningEnma", "SwingSeconds", 0.6f,
                "Shortest time between two swings.");
            HiruzenEnmaEnemyDamage    = c.Bind("SummoningEnma", "EnemyDamage", 25,
                "Damage each swing does to each monster it hits. Also knocks them back.");
            HiruzenEnmaPlayerDamage   = c.Bind("SummoningEnma", "PlayerDamage", 10,
                "Damage to other players when FriendlyFire is on (never you).");
            HiruzenEnmaPropDamage     = c.Bind("SummoningEnma", "PropDamage", 60,
                "Damage to breakable objects.");
            // KnockbackForce is a float. The monster damage description says each swing also
            // knocks monsters back.
            HiruzenEnmaForce          = c.Bind("SummoningEnma", "KnockbackForce", 14f,
                "How hard a swing knocks things away.");

            // ReaperDeathSeal
            HiruzenReaperCharges      = c.Bind("HiruzenReaperDeathSeal", "Charges", 1,
                "Max charges. It reaches as far as the Naruto Wand's ReaperDeathSeal Range setting.");
            // A miss gives the charge back, so only a hit spends the 120 second recharge.
            HiruzenReaperRecharge     = c.Bind("HiruzenReaperDeathSeal", "RechargeSeconds", 120f,
                "Seconds for the charge to come back. Missing gives the charge back.");
        }
    /// <summary>
    /// Binds the Ino wand's display name, six incantations and the tuning of Mind Control, Mind
    /// Transmission, Medical Ninjutsu and Mind Body Switch. It also binds two secret spells, Clean
    /// Dishes and Analyze, each with its own bool Secret entry.
    /// </summary>
    private static void BindIno(ConfigFile c)
    {
        InoWandName = c.Bind("InoWand", "WandName", "Ino Wand", "Name shown in the shop and when holding the wand.");

        // Mind Control's only default is the single phrase 'MIND CONTROL'. Alternatives can still
        // be added with '|', as the description says.
        InoMindControlPhrase = c.Bind("Incantations", "InoMindControl", "MIND CONTROL",
            "Ino Wand. Say 'mind control' while aiming at a monster (or, with FriendlyFire on, another player). Separate alternatives with |. Restart the game after changing.");
        InoTransmissionPhrase = c.Bind("Incantations", "InoMindTransmission", "MIND TRANSMISSION",
            "Ino Wand. Say 'mind transmission'. Restart the game after changing.");
        InoMedicalPhrase = c.Bind("Incantations", "InoMedicalNinjutsu", "MEDICAL NINJUTSU | MEDICAL NIN JUTSU",
            "Ino Wand. Say 'medical ninjutsu'. Separate alternatives with |. Restart the game after changing.");
        InoSwitchPhrase = c.Bind("Incantations", "InoMindBodySwitch", "MIND BODY SWITCH",
            "Ino Wand. Say 'mind body switch' while aiming at a monster. Restart the game after changing.");
        InoDishesPhrase = c.Bind("Incantations", "InoCleanDishes", "CLEAN DISHES | DO THE DISHES",
            "Secret Ino Wand spell. Say 'clean dishes' while aiming at a monster or a player. Restart the game after changing.");
        InoAnalyzePhrase = c.Bind("Incantations", "InoAnalyze", "ANALYZE | ANALYSE | ANALYSIS",
            "Secret Ino Wand spell. Say 'analyze'. Restart the game after changing.");

        // Mind Control holds 2 charges with a 25 second recharge each, and targets within 25
        // meters.
        InoMindControlCharges = c.Bind("InoMindControl", "Charges", 2, "Max charges.");
        InoMindControlRecharge = c.Bind("InoMindControl", "RechargeSeconds", 25f, "Seconds for each used charge to come back.");
        InoMindControlRange = c.Bind("InoMindControl", "Range", 25f, "How far away the target can be (meters).");
        // Monsters and players have separate durations: 8 seconds for a confused monster, 5
        // seconds of scrambled controls for a player. The player duration only applies with
        // FriendlyFire on.
        InoMindControlSeconds = c.Bind("InoMindControl", "Seconds", 8f, "How long a monster stays confused: it stops hunting players, wanders in random directions and hits other monsters near it.");
        InoMindControlPlayerSeconds = c.Bind("InoMindControl", "PlayerSeconds", 5f, "How long another player's controls stay scrambled (only with FriendlyFire on).");
        // A confused monster's blows deal 25 each. Against the 100 health most monsters have, that
        // takes four blows per kill.
        InoMindControlBlowDamage = c.Bind("InoMindControl", "BlowDamage", 25,
            "Damage each blow a confused monster lands on another monster (most have 100 health).");

        InoTransmissionCharges = c.Bind("InoMindTransmission", "Charges", 1, "Max charges.");
        InoTransmissionRecharge = c.Bind("InoMindTransmission", "RechargeSeconds", 60f, "Seconds for the charge to come back.");
        // During the 20 second link, every monster a living player sees within SightRange 35 shows
        // through walls for all players.
        InoTransmissionDuration = c.Bind("InoMindTransmission", "DurationSeconds", 20f, "How long the link lasts. Every monster any living player can see shows through walls for everyone.");
        InoTransmissionSightRange = c.Bind("InoMindTransmission", "SightRange", 35f, "How far a player can spot a monster for the others (meters).");

        InoMedicalCharges = c.Bind("InoMedicalNinjutsu", "Charges", 1, "Max charges.");
        // Casting when everyone in reach is already at full health gives the charge back, so only
        // a channel that can heal spends the 30 second recharge.
        InoMedicalRecharge = c.Bind("InoMedicalNinjutsu", "RechargeSeconds", 30f, "Seconds for the charge to come back. Casting when everyone near you is already at full health gives it back.");
        // With the defaults, a channel heals at most 8 × 12 = 96 health per player, just short of
        // the 100 players have. It ends sooner if everyone in reach hits full health or the caster
        // moves more than 0.6 meters from the starting spot.
        InoMedicalHealPerSecond = c.Bind("InoMedicalNinjutsu", "HealthPerSecond", 8f, "Health every player in reach gets back each second while you channel (players have 100).");
        InoMedicalRadius = c.Bind("InoMedicalNinjutsu", "Radius", 8f, "Every player within this distance of you (you included) is healed (meters).");
        InoMedicalMaxSeconds = c.Bind("InoMedicalNinjutsu", "MaxSeconds", 12f, "Longest you can channel. It also stops when everyone in reach is at full health.");
        InoMedicalMoveTolerance = c.Bind("InoMedicalNinjutsu", "MoveTolerance", 0.6f, "Moving further than this from where you started stops the healing (meters).");

        InoSwitchCharges = c.Bind("InoMindBodySwitch", "Charges", 1, "Max charges.");
        InoSwitchRecharge = c.Bind("InoMindBodySwitch", "RechargeSeconds", 60f, "Seconds for the charge to come back.");
        InoSwitchRange = c.Bind("InoMindBodySwitch", "Range", 25f, "How far away the monster can be (meters).");
        // Control lasts up to 10 seconds. Shift or crouch ends it early, and so does the caster's
        // own body being hit.
        InoSwitchSeconds = c.Bind("InoMindBodySwitch", "Seconds", 10f, "How long you control the monster. Shift (or crouch) ends it early, and so does your body being hit.");

        InoDishesCharges = c.Bind("InoCleanDishes", "Charges", 1, "Max charges.");
        InoDishesRecharge = c.Bind("InoCleanDishes", "RechargeSeconds", 45f, "Seconds for the charge to come back.");
        InoDishesRange = c.Bind("InoCleanDishes", "Range", 20f, "How far away the target can be (meters).");
        // The target stands at the sink for 10 seconds and cannot move. A monster or a player can
        // be targeted within 20 meters.
        InoDishesSeconds = c.Bind("InoCleanDishes", "Seconds", 10f, "How long they stand at the sink doing the dishes (they can't move).");
        InoDishesSecret = c.Bind("InoCleanDishes", "Secret", true, "Hide Clean Dishes from the wand's spell list (it still works by voice).");

        InoAnalyzeCharges = c.Bind("InoAnalyze", "Charges", 1, "Max charges.");
        InoAnalyzeRecharge = c.Bind("InoAnalyze", "RechargeSeconds", 60f, "Seconds for the charge to come back.");
        // Analyze shows monsters and breakables through walls for 15 seconds within 60 meters, and
        // only to the caster. Mind Transmission, by contrast, shares what it reveals with
        // everyone.
        InoAnalyzeDuration = c.Bind("InoAnalyze", "DurationSeconds", 15f, "How long you see monsters and breakable objects through walls (only you see them).");
        InoAnalyzeRadius = c.Bind("InoAnalyze", "Radius", 60f, "How far from you monsters and objects are shown (meters).");
        InoAnalyzeSecret = c.Bind("InoAnalyze", "Secret", true, "Hide Analyze from the wand's spell list (it still works by voice).");
    }

        /// <summary>
        /// Binds the Inosuke wand's display name and five spells. Unlike the other methods, each
        /// incantation is bound right before its spell's own settings, but the incantations still
        /// land in the shared Incantations section.
        /// </summary>
        private static void BindInosuke(ConfigFile c) {
            InosukeWandName = c.Bind("InosukeWand", "WandName", "Inosuke Wand", "Name shown in the shop and when holding the wand.");
            InosukeCrazyCuttingPhrase = c.Bind("Incantations", "InosukeCrazyCutting", "CRAZY CUTTING | BEAST CUTTING",
                "Inosuke Wand spell. Say 'crazy cutting'. Separate alternatives with |. Restart the game after changing.");
            InosukeCrazyCuttingCharges = c.Bind("InosukeCrazyCutting", "Charges", 2, "Max charges.");
            InosukeCrazyCuttingRecharge = c.Bind("InosukeCrazyCutting", "RechargeSeconds", 18f, "Seconds for each used charge to come back.");
            // Five slashes 0.2 seconds apart span 0.8 seconds from first to last. At 30 each, a
            // monster within 3 meters for all five takes up to 150.
            InosukeCrazyCuttingSlashes = c.Bind("InosukeCrazyCutting", "Slashes", 5, "How many wild slashes.");
            InosukeCrazyCuttingRadius = c.Bind("InosukeCrazyCutting", "Radius", 3.0f, "How far around you they reach (meters).");
            InosukeCrazyCuttingEnemyDamage = c.Bind("InosukeCrazyCutting", "EnemyDamage", 30, "Damage each slash does to monsters.");
            InosukeCrazyCuttingPlayerDamage = c.Bind("InosukeCrazyCutting", "PlayerDamage", 10, "Damage to other players (FriendlyFire only).");
            InosukeCrazyCuttingPropDamage = c.Bind("InosukeCrazyCutting", "PropDamage", 60, "Damage to breakable objects.");
            InosukeCrazyCuttingInterval = c.Bind("InosukeCrazyCutting", "Interval", 0.2f, "Seconds between slashes.");
            InosukePiercingFangPhrase = c.Bind("Incantations", "InosukePiercingFang", "PIERCING FANG | DOUBLE FANG",
                "Inosuke Wand spell. Say 'piercing fang'. Separate alternatives with |. Restart the game after changing.");
            InosukePiercingFangCharges = c.Bind("InosukePiercingFang", "Charges", 2, "Max charges.");
            InosukePiercingFangRecharge = c.Bind("InosukePiercingFang", "RechargeSeconds", 15f, "Seconds for each used charge to come back.");
            InosukePiercingFangReach = c.Bind("InosukePiercingFang", "Reach", 6.0f, "How far the stabs reach (meters).");
            // Piercing Fang stabs twice. At 45 each, a monster hit by both takes 90 within the 6
            // meter reach.
            InosukePiercingFangEnemyDamage = c.Bind("InosukePiercingFang", "EnemyDamage", 45, "Damage each of the two stabs does to monsters.");
            InosukePiercingFangPlayerDamage = c.Bind("InosukePiercingFang", "PlayerDamage", 15, "Damage to other players (FriendlyFire only).");
            InosukePiercingFangPropDamage = c.Bind("InosukePiercingFang", "PropDamage", 80, "Damage to breakable objects.");
            InosukeBoarChargePhrase = c.Bind("Incantations", "InosukeBoarCharge", "BOAR CHARGE | BOAR HEADBUTT",
                "Inosuke Wand spell. Say 'boar charge'. Separate alternatives with |. Restart the game after changing.");
            InosukeBoarChargeCharges = c.Bind("InosukeBoarCharge", "Charges", 2, "Max charges.");
            InosukeBoarChargeRecharge = c.Bind("InosukeBoarCharge", "RechargeSeconds", 22f, "Seconds for each used charge to come back.");
            // The charge carries the caster 7 meters. Monsters hit take 30 damage and a force of
            // 25, and stay knocked down for 2.5 seconds.
            InosukeBoarChargeDistance = c.Bind("InosukeBoarCharge", "Distance", 7.0f, "How far you charge (meters).");
            InosukeBoarChargeEnemyDamage = c.Bind("InosukeBoarCharge", "EnemyDamage", 30, "Damage to monsters you hit.");
            InosukeBoarChargeStunSeconds = c.Bind("InosukeBoarCharge", "StunSeconds", 2.5f, "How long they're knocked down.");
            InosukeBoarChargeForce = c.Bind("InosukeBoarCharge", "Force", 25f, "How hard they're knocked back.");
            InosukeBoarChargePropDamage = c.Bind("InosukeBoarCharge", "PropDamage", 80, "Damage to breakable objects.");
            InosukeSpatialAwarenessPhrase = c.Bind("Incantations", "InosukeSpatialAwareness", "SPATIAL AWARENESS | SPACE SENSE",
                "Inosuke Wand spell. Say 'spatial awareness'. Separate alternatives with |. Restart the game after changing.");
            InosukeSpatialAwarenessCharges = c.Bind("InosukeSpatialAwareness", "Charges", 1, "Max charges.");
            // Spatial Awareness has one charge with a 40 second recharge. Monsters and loot within
            // 30 meters are felt for 10 seconds.
            InosukeSpatialAwarenessRecharge = c.Bind("InosukeSpatialAwareness", "RechargeSeconds", 40f, "Seconds for each used charge to come back.");
            InosukeSpatialAwarenessSeconds = c.Bind("InosukeSpatialAwareness", "Seconds", 10f, "How long you feel monsters and loot.");
            InosukeSpatialAwarenessRadius = c.Bind("InosukeSpatialAwareness", "Radius", 30f, "How far you can feel (meters).");
            InosukeJointDislocationPhrase = c.Bind("Incantations", "InosukeJointDislocation", "JOINT DISLOCATION | DISLOCATE",
                "Secret Inosuke Wand spell. Say 'joint dislocation'. Separate alternatives with |. Restart the game after changing.");
            InosukeJointDislocationCharges = c.Bind("InosukeJointDislocation", "Charges", 1, "Max charges.");
            // Joint Dislocation has one charge with a 120 second recharge. For 10 seconds the
            // caster slips through monsters, players and holds.
            InosukeJointDislocationRecharge = c.Bind("InosukeJointDislocation", "RechargeSeconds", 120f, "Seconds for each used charge to come back.");
            InosukeJointDislocationSeconds = c.Bind("InosukeJointDislocation", "Seconds", 10f, "How long you can slip through monsters, players and holds.");
            // SpeedMultiplier is a factor on movement speed. The default 1.3 means 30% faster for
            // the spell's duration, and 1.0 would leave speed unchanged.
            InosukeJointDislocationSpeedMultiplier = c.Bind("InosukeJointDislocation", "SpeedMultiplier", 1.3f, "How much faster you move meanwhile.");
            // Same Secret flag as the other wands: true keeps Joint Dislocation off the spell list
            // while its voice phrase still works.
            InosukeJointDislocationSecret = c.Bind("InosukeJointDislocation", "Secret", true, "Hide this spell from the wand's spell list (it still works by voice).");
        }
    }
}
