/*
 * Registers the settings for five wands (Finral, Frieza, Gaara, Garchomp and Gardevoir) with a
 * BepInEx ConfigFile. Each of the methods BindFinral, BindFrieza, BindGaara, BindGarchomp and
 * BindGardevoir takes the same ConfigFile and calls Bind(section, key, default, description) once
 * per setting. Each returned ConfigEntry goes into a static field of Cfg. A field holds its entry
 * only after its Bind method has run, so these methods must run before anything reads those
 * fields. Every spell's voice phrase goes into the shared "Incantations" section, and the spell's
 * numbers go into a section named after that spell.
 */
using BepInEx.Configuration;

namespace JujutsuWand
{
    internal static partial class Cfg
    {
        /// <summary>
        /// Binds the Finral Wand's settings: the wand name, then five spells, each with a phrase
        /// entry under "Incantations" followed by its charge, recharge and effect entries. BepInEx
        /// looks up each entry by section plus key in the config file. A value already saved there
        /// replaces the default given here, so changing a default only matters where no saved value
        /// exists yet.
        /// </summary>
        private static void BindFinral(ConfigFile c)
        {
            // FINRAL
            FinralWandName = c.Bind("FinralWand", "WandName", "Finral Wand", "Name shown in the shop and when holding the wand.");

            // incantations are MULTI-VARIANT. separate alternatives with |
            FinralCutPhrase = c.Bind("Incantations", "FinralSpatialCut", "SPATIAL CUT | SPACE CUT", "Finral Wand. Say 'spatial cut'. Separate alternatives with |. Restart the game after changing.");

            // Every spell uses the key "Charges", and this works only because each spell has its
            // own section. Two Bind calls with the same section and key would address the same
            // stored setting.
            FinralCutCharges = c.Bind("FinralSpatialCut", "Charges", 2, "Max charges.");
            // The f suffix makes this a float entry, so fractional seconds are allowed. The charge
            // counts above are int entries and accept whole numbers only.
            FinralCutRecharge = c.Bind("FinralSpatialCut", "RechargeSeconds", 18f, "Seconds for each used charge to come back. Nothing under the crosshair gives the charge back.");
            FinralCutRange = c.Bind("FinralSpatialCut", "Range", 25f, "How far away the target can be (meters).");
            // The spatial cut has three damage values split by target kind (monster, other player,
            // object). All three are int entries, unlike the float ranges and times.
            FinralCutEnemyDamage = c.Bind("FinralSpatialCut", "EnemyDamage", 80, "Damage to the monster the gate snaps shut on.");
            FinralCutPlayerDamage = c.Bind("FinralSpatialCut", "PlayerDamage", 25, "Damage to another player when FriendlyFire is on.");
            FinralCutPropDamage = c.Bind("FinralSpatialCut", "PropDamage", 150, "Damage to an object.");

            // Phrase keys share the one "Incantations" section across all wands, so each key
            // carries a wand or spell prefix (FinralDropGate, FriezaDeathBeam and so on) to stay
            // distinct.
            FinralDropPhrase = c.Bind("Incantations", "FinralDropGate", "DROP GATE | TRAP DOOR GATE", "Finral Wand. Say 'drop gate'. Restart the game after changing.");

            FinralDropCharges = c.Bind("FinralDropGate", "Charges", 1, "Max charges.");
            FinralDropRecharge = c.Bind("FinralDropGate", "RechargeSeconds", 40f, "Seconds for the charge to come back. No monster under the crosshair gives the charge back.");
            FinralDropRange = c.Bind("FinralDropGate", "Range", 25f, "How far away the monster can be (meters).");
            // MinDistance and MaxDistance are separate float entries, and nothing here ties them
            // together. With the defaults, the allowed exit band is 25 to 50 meters from the
            // monster's starting point.
            FinralDropMinDistance = c.Bind("FinralDropGate", "MinDistance", 25f, "The monster comes out at least this far from where it was (meters, on the walkable floor).");
            // MaxDistance is bound independently of MinDistance above. Edits to the file can set
            // it lower than the minimum, and nothing here stops that.
            FinralDropMaxDistance = c.Bind("FinralDropGate", "MaxDistance", 50f, "The farthest it can come out (meters).");

            FinralMarkPhrase = c.Bind("Incantations", "FinralMarkGate", "MARK GATE | RETURN GATE", "Finral Wand. Say 'mark gate' to mark a spot, and again to go back to it. Restart the game after changing.");

            FinralMarkCharges = c.Bind("FinralMarkGate", "Charges", 1, "Max charges. Going back to the mark is free.");
            FinralMarkRecharge = c.Bind("FinralMarkGate", "RechargeSeconds", 45f, "Seconds for the charge to come back.");
            // With the defaults, the mark lasts 180 seconds and the charge returns after 45
            // seconds. A new charge is therefore ready long before an unused mark runs out.
            FinralMarkSeconds = c.Bind("FinralMarkGate", "MarkSeconds", 180f, "How long a mark lasts if you don't use it.");

            FinralTeamPhrase = c.Bind("Incantations", "FinralTeamGate", "TEAM GATE | GATHER GATE", "Finral Wand. Say 'team gate'. Restart the game after changing.");

            FinralTeamCharges = c.Bind("FinralTeamGate", "Charges", 1, "Max charges.");
            FinralTeamRecharge = c.Bind("FinralTeamGate", "RechargeSeconds", 60f, "Seconds for the charge to come back. No teammates gives the charge back.");
            FinralTeamSeconds = c.Bind("FinralTeamGate", "Seconds", 15f, "How long the gates stay open.");
            // A float radius in meters. The default of 1 means a teammate must stand within one
            // meter of their gate.
            FinralTeamStepRadius = c.Bind("FinralTeamGate", "StepInRadius", 1f, "How close to their gate a teammate has to step to go through it (meters).");

            FinralExitPhrase = c.Bind("Incantations", "FinralExitGate", "EXIT GATE | ESCAPE GATE", "Secret Finral Wand spell. Say 'exit gate'. Restart the game after changing.");
            // Binds a bool entry under the spell's own section. Per its description, it only hides
            // the spell from the list and does not disable the voice phrase.
            FinralExitSecret = c.Bind("FinralExitGate", "Secret", true, "Hide Exit Gate from the wand's spell list (it still works by voice).");

            FinralExitCharges = c.Bind("FinralExitGate", "Charges", 1, "Max charges.");
            FinralExitRecharge = c.Bind("FinralExitGate", "RechargeSeconds", 180f, "Seconds for the charge to come back. No way to the exit found gives the charge back.");
            // Per the description, a value of 0 limits the gate to the caster alone. The default
            // of 3 meters is the radius around the caster.
            FinralExitBringRadius = c.Bind("FinralExitGate", "BringRadius", 3f, "Teammates this close to you go through the gate with you (meters). 0 = only you.");
        }

        /// <summary>
        /// Binds the Frieza Wand's settings in the same pattern: a name entry, then five spells,
        /// each with a phrase under "Incantations" and its numbers under the spell's own section.
        /// </summary>
        private static void BindFrieza(ConfigFile c)
        {
            // This wand stores its name under the key "Name", while the other wands use
            // "WandName". The file entry a player edits is therefore [FriezaWand] Name.
            FriezaWandName = c.Bind("FriezaWand", "Name", "Frieza Wand", "The wand's name in game.");

            FriezaBeamPhrase = c.Bind("Incantations", "FriezaDeathBeam", "DEATH BEAM | FINGER BEAM", "Frieza Wand spell. Separate alternatives with |. Restart the game after changing.");

            FriezaBeamCharges = c.Bind("FriezaDeathBeam", "Charges", 3, "Max charges.");
            FriezaBeamRecharge = c.Bind("FriezaDeathBeam", "RechargeSeconds", 15f, "Seconds for each charge to come back.");
            // Range and Width together describe the beam as a 40 m long, 0.35 m thick shape by
            // default. Both are floats.
            FriezaBeamRange = c.Bind("FriezaDeathBeam", "Range", 40f, "How far the beam reaches (meters); walls stop it.");
            FriezaBeamWidth = c.Bind("FriezaDeathBeam", "Width", 0.35f, "How thick the beam is (meters).");
            FriezaBeamEnemyDamage = c.Bind("FriezaDeathBeam", "EnemyDamage", 60, "Damage to every monster the beam pierces.");
            FriezaBeamPlayerDamage = c.Bind("FriezaDeathBeam", "PlayerDamage", 25, "Damage to other players it pierces (only with FriendlyFire).");
            FriezaBeamPropDamage = c.Bind("FriezaDeathBeam", "PropDamage", 80, "Damage to breakable objects it pierces.");

            FriezaSaucerPhrase = c.Bind("Incantations", "FriezaDeathSaucer", "DEATH SAUCER | CUTTING SAUCER", "Frieza Wand spell. Separate alternatives with |. Restart the game after changing.");

            FriezaSaucerCharges = c.Bind("FriezaDeathSaucer", "Charges", 2, "Max charges.");
            FriezaSaucerRecharge = c.Bind("FriezaDeathSaucer", "RechargeSeconds", 25f, "Seconds for each charge to come back.");
            FriezaSaucerRange = c.Bind("FriezaDeathSaucer", "Range", 35f, "How far away a monster can be for the disc to lock on (meters).");
            // Speed and MaxSeconds together bound the disc's flight. With the defaults, 14 m/s
            // times 4 s gives 56 m of travel, which is longer than the 35 m lock-on range.
            FriezaSaucerSpeed = c.Bind("FriezaDeathSaucer", "Speed", 14f, "How fast the disc flies (meters per second).");
            FriezaSaucerSeconds = c.Bind("FriezaDeathSaucer", "MaxSeconds", 4f, "The longest the disc chases before it fades.");
            FriezaSaucerEnemyDamage = c.Bind("FriezaDeathSaucer", "EnemyDamage", 80, "Damage to the monster it chases, and to monsters it passes through.");
            FriezaSaucerPlayerDamage = c.Bind("FriezaDeathSaucer", "PlayerDamage", 30, "Damage to other players it passes through (only with FriendlyFire).");
            FriezaSaucerPropDamage = c.Bind("FriezaDeathSaucer", "PropDamage", 150, "Damage to breakable objects it cuts through.");

            FriezaTelekinesisPhrase = c.Bind("Incantations", "FriezaTelekinesis", "TELEKINESIS | MIND THROW", "Frieza Wand spell. Separate alternatives with |. Restart the game after changing.");

            FriezaTelekinesisCharges = c.Bind("FriezaTelekinesis", "Charges", 2, "Max charges.");
            FriezaTelekinesisRecharge = c.Bind("FriezaTelekinesis", "RechargeSeconds", 25f, "Seconds for each charge to come back.");
            FriezaTelekinesisRange = c.Bind("FriezaTelekinesis", "Range", 25f, "How far away the monster can be (meters).");
            // LiftSeconds is a float and may be fractional. The default of 0.7 means the monster
            // hangs for under a second before the throw.
            FriezaTelekinesisLiftSeconds = c.Bind("FriezaTelekinesis", "LiftSeconds", 0.7f, "How long the monster hangs in the air before it's thrown.");
            // ThrowDistance is measured along the caster's view direction. Per its description, a
            // wall can cut it short.
            FriezaTelekinesisThrowDistance = c.Bind("FriezaTelekinesis", "ThrowDistance", 10f, "How far the monster is thrown, the way you're looking (meters); a wall stops it sooner.");
            FriezaTelekinesisEnemyDamage = c.Bind("FriezaTelekinesis", "EnemyDamage", 50, "Damage when the monster slams down.");
            FriezaTelekinesisStunSeconds = c.Bind("FriezaTelekinesis", "StunSeconds", 2f, "How long the monster lies stunned after.");

            FriezaPodPhrase = c.Bind("Incantations", "FriezaHoverPod", "HOVER POD | FLOATING POD", "Frieza Wand spell. Separate alternatives with |. Restart the game after changing.");

            FriezaPodCharges = c.Bind("FriezaHoverPod", "Charges", 1, "Max charges.");
            FriezaPodRecharge = c.Bind("FriezaHoverPod", "RechargeSeconds", 75f, "Seconds for the charge to come back.");
            FriezaPodSeconds = c.Bind("FriezaHoverPod", "DurationSeconds", 20f, "How long you ride the pod.");
            // FlySpeed and ClimbSpeed are separate floats. The default horizontal speed is 7 m/s
            // and the vertical speed is 4 m/s.
            FriezaPodSpeed = c.Bind("FriezaHoverPod", "FlySpeed", 7f, "The pod's speed (meters per second). It goes where you look; jump climbs, crouch dives.");
            FriezaPodClimb = c.Bind("FriezaHoverPod", "ClimbSpeed", 4f, "Up/down speed while holding jump or crouch.");

            FriezaBallPhrase = c.Bind("Incantations", "FriezaDeathBall", "DEATH BALL | SUPERNOVA", "Secret Frieza Wand spell. Separate alternatives with |. Restart the game after changing.");
            FriezaBallSecret = c.Bind("FriezaDeathBall", "Secret", true, "Hide Death Ball from the wand's spell list (it still works by voice).");

            FriezaBallCharges = c.Bind("FriezaDeathBall", "Charges", 1, "Max charges.");
            FriezaBallRecharge = c.Bind("FriezaDeathBall", "RechargeSeconds", 160f, "Seconds for the charge to come back.");
            // The four floats below give the ball's timeline. With the defaults, a 1 s windup is
            // followed by up to 40 m at 6 m/s, about 6.7 s, before the blast of radius 7 m.
            FriezaBallWindup = c.Bind("FriezaDeathBall", "WindupSeconds", 1f, "How long the ball grows over your head before it sets off.");
            FriezaBallRange = c.Bind("FriezaDeathBall", "Range", 40f, "How far the ball travels before it explodes (a wall stops it sooner).");
            FriezaBallSpeed = c.Bind("FriezaDeathBall", "Speed", 6f, "How fast the ball moves (meters per second).");
            FriezaBallRadius = c.Bind("FriezaDeathBall", "BlastRadius", 7f, "Size of the explosion where it ends (meters).");
            // Per its description, things the ball rolls through take half of this value. With the
            // default of 140, that is 70 to each monster passed.
            FriezaBallEnemyDamage = c.Bind("FriezaDeathBall", "EnemyDamage", 140, "Damage to monsters in the explosion (things it rolls through take half).");
            FriezaBallPlayerDamage = c.Bind("FriezaDeathBall", "PlayerDamage", 50, "Damage to other players in the explosion (only with FriendlyFire; never you).");
            FriezaBallPropDamage = c.Bind("FriezaDeathBall", "PropDamage", 300, "Damage to breakable objects it crushes or blows up.");
        }

        /// <summary>
        /// Binds the Gaara Wand's settings. All four phrase entries come first under
        /// "Incantations", and each spell's numbers follow in its own section.
        /// </summary>
        private static void BindGaara(ConfigFile c)
        {
            GaaraWandName = c.Bind("GaaraWand", "WandName", "Gaara Wand", "Name shown in the shop and when holding the wand.");

            // incantations. edit and restart the game.
            // incantations are MULTI-VARIANT: write alternatives separated by |
            SandCoffinPhrase = c.Bind("Incantations", "SandCoffin", "SAND COFFIN", "Gaara Wand. Say 'sand coffin' while aiming at a monster or object. Restart the game after changing.");
            // The phrase key "SandCoffin" above and the section "SandCoffin" below share a name
            // but not a section. They are separate entries, so editing one does not touch the
            // other.
            SandShieldPhrase = c.Bind("Incantations", "ShieldOfSand", "SHIELD OF SAND | SAND SHIELD", "Gaara Wand. Say 'shield of sand' (or 'sand shield'). Separate alternatives with |. Restart the game after changing.");
            SandCloudPhrase = c.Bind("Incantations", "SandCloud", "SAND CLOUD", "Gaara Wand. Say 'sand cloud'. Restart the game after changing.");
            SandTsunamiPhrase = c.Bind("Incantations", "SandTsunami", "SAND TSUNAMI", "Gaara Wand. Say 'sand tsunami'. Restart the game after changing.");

            // Sand Coffin: hold + crush.
            SandCoffinCharges = c.Bind("SandCoffin", "Charges", 2, "Max charges.");
            // Recharge is counted per used charge. Per its description, a miss returns the charge
            // instead of starting the wait.
            SandCoffinRecharge = c.Bind("SandCoffin", "RechargeSeconds", 20f, "Seconds for each used charge to come back. Missing gives the charge back.");
            SandCoffinRange = c.Bind("SandCoffin", "Range", 30f, "How far away the monster or object under your crosshair can be (meters).");
            SandCoffinSeconds = c.Bind("SandCoffin", "HoldSeconds", 6f, "How long the sand holds a monster (or another player) before the final squeeze.");
            // Hold time and squeeze interval are separate floats. With the defaults, 6 s divided
            // by 0.75 s fits 8 intervals into the hold, and the final squeeze of 30 comes at the
            // end.
            SandCoffinCrushInterval = c.Bind("SandCoffin", "CrushIntervalSeconds", 0.75f, "Seconds between squeezes while the sand holds the target.");
            // Crush, final, player and prop damage are separate int entries, one for each target
            // kind and stage.
            SandCoffinCrushDamage = c.Bind("SandCoffin", "CrushDamage", 10, "Damage to the monster each squeeze (monsters have ~100 health).");
            SandCoffinFinalDamage = c.Bind("SandCoffin", "FinalDamage", 30, "Damage of the final squeeze when the coffin ends.");
            SandCoffinPlayerDamage = c.Bind("SandCoffin", "PlayerDamage", 8, "Damage to another player each squeeze when FriendlyFire is on (never you).");
            SandCoffinPropDamage = c.Bind("SandCoffin", "PropDamage", 25, "Damage to a wrapped object each squeeze (until it breaks).");

            SandShieldCharges = c.Bind("ShieldOfSand", "Charges", 1, "Max charges.");
            SandShieldRecharge = c.Bind("ShieldOfSand", "RechargeSeconds", 60f, "Seconds for the charge to come back.");
            SandShieldDuration = c.Bind("ShieldOfSand", "DurationSeconds", 20f, "How long the sand guards you.");
            SandShieldRadius = c.Bind("ShieldOfSand", "Radius", 3f, "Monsters that come this close get blocked and thrown back (meters).");
            SandShieldDamage = c.Bind("ShieldOfSand", "Damage", 5, "Damage to a monster each time the sand throws it back (also stuns).");
            SandShieldPushForce = c.Bind("ShieldOfSand", "PushForce", 25f, "How hard the sand throws monsters back.");
            // A bool entry. Per its description, true makes the caster take no damage for the
            // whole shield duration (20 s by default).
            SandShieldBlocksDamage = c.Bind("ShieldOfSand", "BlocksAllDamage", true, "While the shield lasts you can't be hurt at all (the sand catches every hit).");

            SandCloudCharges = c.Bind("SandCloud", "Charges", 1, "Max charges.");
            SandCloudRecharge = c.Bind("SandCloud", "RechargeSeconds", 90f, "Seconds for the charge to come back.");
            SandCloudDuration = c.Bind("SandCloud", "DurationSeconds", 60f, "How long you can ride the cloud of sand.");
            SandCloudSpeed = c.Bind("SandCloud", "FlySpeed", 10f, "Flying speed (meters per second).");
            SandCloudClimb = c.Bind("SandCloud", "ClimbSpeed", 7f, "How fast jump/crouch take you up and down (meters per second).");
            // A bool entry that turns the third-person camera on or off for the whole ride.
            SandCloudThirdPerson = c.Bind("SandCloud", "ThirdPersonCamera", true, "Switch to the third-person camera while riding, so you can see the cloud under you.");

            SandTsunamiCharges = c.Bind("SandTsunami", "Charges", 1, "Max charges.");
            SandTsunamiRecharge = c.Bind("SandTsunami", "RechargeSeconds", 60f, "Seconds for the charge to come back.");
            // Length, Width and TravelSeconds together set the wave's motion. With the defaults,
            // 30 m over 2.5 s is 12 m/s.
            SandTsunamiLength = c.Bind("SandTsunami", "Length", 30f, "How far the wave rolls (meters). It stops at walls.");
            SandTsunamiWidth = c.Bind("SandTsunami", "Width", 9f, "How wide the wave is (meters). It's narrower in corridors.");
            SandTsunamiSeconds = c.Bind("SandTsunami", "TravelSeconds", 2.5f, "How long the wave takes to roll its full length.");
            SandTsunamiEnemyDamage = c.Bind("SandTsunami", "EnemyDamage", 60, "Damage to each monster the wave rolls over.");
            SandTsunamiPlayerDamage = c.Bind("SandTsunami", "PlayerDamage", 20, "Damage to other players it rolls over when FriendlyFire is on (never you).");
            SandTsunamiPropDamage = c.Bind("SandTsunami", "PropDamage", 80, "Damage to breakable objects it rolls over.");
            // BurySeconds is a float. The default of 3 means monsters rolled over cannot move for
            // three seconds.
            SandTsunamiBurySeconds = c.Bind("SandTsunami", "BurySeconds", 3f, "Monsters the wave rolls over are buried (can't move) for this long.");
            SandTsunamiForce = c.Bind("SandTsunami", "KnockbackForce", 15f, "How hard the wave throws what it rolls over.");
        }

        /// <summary>
        /// Binds the Garchomp Wand's settings: a name entry, then five spells, each with its phrase
        /// under "Incantations" and its numbers under the spell's own section.
        /// </summary>
        private static void BindGarchomp(ConfigFile c)
        {
            GarchompWandName = c.Bind("GarchompWand", "WandName", "Garchomp Wand", "Name shown in the shop and when holding the wand.");

            GarchompQuakePhrase = c.Bind("Incantations", "GarchompEarthquake", "EARTHQUAKE | EARTH QUAKE", "Garchomp Wand. Say 'earthquake'. Separate alternatives with |. Restart the game after changing.");

            GarchompQuakeCharges = c.Bind("GarchompEarthquake", "Charges", 1, "Max charges.");
            GarchompQuakeRecharge = c.Bind("GarchompEarthquake", "RechargeSeconds", 35f, "Seconds for the charge to come back.");
            // Radius is a float distance around the caster. Per its description, the quake never
            // hurts the caster whatever this value is.
            GarchompQuakeRadius = c.Bind("GarchompEarthquake", "Radius", 10f, "How far the quake reaches around you (meters). Never hurts you.");
            GarchompQuakeEnemyDamage = c.Bind("GarchompEarthquake", "EnemyDamage", 70, "Damage to every monster in reach (also stuns).");
            GarchompQuakePlayerDamage = c.Bind("GarchompEarthquake", "PlayerDamage", 25, "Damage to other players in reach when FriendlyFire is on.");
            GarchompQuakePropDamage = c.Bind("GarchompEarthquake", "PropDamage", 150, "Damage to objects in reach.");
            GarchompQuakeForce = c.Bind("GarchompEarthquake", "Force", 8f, "How hard things are jolted.");

            GarchompSlidePhrase = c.Bind("Incantations", "GarchompRockSlide", "ROCK SLIDE | ROCK FALL", "Garchomp Wand. Say 'rock slide'. Restart the game after changing.");

            GarchompSlideCharges = c.Bind("GarchompRockSlide", "Charges", 2, "Max charges.");
            GarchompSlideRecharge = c.Bind("GarchompRockSlide", "RechargeSeconds", 20f, "Seconds for each used charge to come back.");
            GarchompSlideRange = c.Bind("GarchompRockSlide", "Range", 14f, "How far ahead the rocks fall (meters, less if a wall is closer).");
            GarchompSlideArea = c.Bind("GarchompRockSlide", "AreaRadius", 4f, "How widely the rocks spread (meters).");
            // Rocks is an int count, and each boulder deals its own damage. With the defaults, 6
            // boulders of 30 each give 180 if one monster were hit by all of them.
            GarchompSlideRocks = c.Bind("GarchompRockSlide", "Rocks", 6, "How many boulders fall.");
            // RockRadius is the hit area of one boulder. AreaRadius above is how far the boulders
            // spread, and the two are independent floats.
            GarchompSlideRockRadius = c.Bind("GarchompRockSlide", "RockRadius", 1.6f, "How big an area each boulder hits (meters).");
            GarchompSlideEnemyDamage = c.Bind("GarchompRockSlide", "EnemyDamage", 30, "Damage of each boulder to monsters (also stuns). A monster can be hit by several.");
            GarchompSlidePlayerDamage = c.Bind("GarchompRockSlide", "PlayerDamage", 12, "Damage of each boulder to other players when FriendlyFire is on.");
            GarchompSlidePropDamage = c.Bind("GarchompRockSlide", "PropDamage", 120, "Damage of each boulder to objects.");

            GarchompDigPhrase = c.Bind("Incantations", "GarchompDig", "DIG DOWN | BURROW UNDERGROUND", "Garchomp Wand. Say 'dig down'. Say it again while underground to pop up early (free). Restart the game after changing.");

            GarchompDigCharges = c.Bind("GarchompDig", "Charges", 1, "Max charges.");
            GarchompDigRecharge = c.Bind("GarchompDig", "RechargeSeconds", 40f, "Seconds for the charge to come back.");
            GarchompDigSeconds = c.Bind("GarchompDig", "Seconds", 5f, "How long you stay underground: hidden, unhittable, and monsters lose you.");
            // SpeedMultiplier is a float scale factor where 1 keeps normal speed. The default of
            // 1.4 gives 40 percent faster movement underground.
            GarchompDigSpeed = c.Bind("GarchompDig", "SpeedMultiplier", 1.4f, "How much faster you move underground (1 = normal).");
            GarchompDigPopRadius = c.Bind("GarchompDig", "PopRadius", 3.5f, "When you pop up, everything this close is hit (meters).");
            GarchompDigEnemyDamage = c.Bind("GarchompDig", "EnemyDamage", 50, "Damage to monsters around you when you pop up (also throws them).");
            GarchompDigPlayerDamage = c.Bind("GarchompDig", "PlayerDamage", 20, "Damage to other players when you pop up next to them, with FriendlyFire on.");
            GarchompDigPropDamage = c.Bind("GarchompDig", "PropDamage", 150, "Damage to objects when you pop up.");

            GarchompSandPhrase = c.Bind("Incantations", "GarchompSandstorm", "SANDSTORM | SAND STORM", "Garchomp Wand. Say 'sandstorm'. Restart the game after changing.");

            GarchompSandCharges = c.Bind("GarchompSandstorm", "Charges", 1, "Max charges.");
            GarchompSandRecharge = c.Bind("GarchompSandstorm", "RechargeSeconds", 60f, "Seconds for the charge to come back.");
            GarchompSandSeconds = c.Bind("GarchompSandstorm", "Seconds", 15f, "How long the sandstorm blows.");
            GarchompSandRadius = c.Bind("GarchompSandstorm", "Radius", 8f, "Size of the sandstorm around where you cast it (meters). Players inside are hidden from monsters.");
            // EnemySpeed is a fraction, not a speed in meters per second. With the default of
            // 0.55, a monster moves at 55 percent of its usual speed.
            GarchompSandEnemySpeed = c.Bind("GarchompSandstorm", "EnemySpeed", 0.55f, "Monsters stumbling blind inside move at this fraction of their speed.");

            GarchompFissurePhrase = c.Bind("Incantations", "GarchompFissure", "FISSURE | GROUND FISSURE", "Secret Garchomp Wand spell. Say 'fissure'. Restart the game after changing.");
            GarchompFissureSecret = c.Bind("GarchompFissure", "Secret", true, "Hide Fissure from the wand's spell list (it still works by voice).");
            // Fissure: instant kill

            GarchompFissureCharges = c.Bind("GarchompFissure", "Charges", 1, "Max charges.");
            GarchompFissureRecharge = c.Bind("GarchompFissure", "RechargeSeconds", 150f, "Seconds for the charge to come back. No monster under the crosshair gives it back.");
            GarchompFissureRange = c.Bind("GarchompFissure", "Range", 25f, "How far away the monster can be (meters).");
            // Damage is an int. The default of 999 sits far above the roughly 100 monster health
            // noted for Sand Coffin's damage.
            GarchompFissureDamage = c.Bind("GarchompFissure", "Damage", 999, "Damage to the monster the floor swallows (enough for any normal monster).");
        }

        /// <summary>
        /// Binds the Gardevoir Wand's settings in the same pattern as the other wands, covering
        /// three attack or support spells, a delayed heal and a secret mist spell.
        /// </summary>
        private static void BindGardevoir(ConfigFile c)
        {
            GardevoirWandName = c.Bind("GardevoirWand", "WandName", "Gardevoir Wand", "Name shown in the shop and when holding the wand.");

            GardevoirMoonPhrase = c.Bind("Incantations", "GardevoirMoonblast", "MOON BLAST | MOONLIGHT BLAST", "Gardevoir Wand. Say 'moonblast' (or 'moonlight blast') while aiming. Separate alternatives with |. Restart the game after changing.");

            GardevoirMoonCharges = c.Bind("GardevoirMoonblast", "Charges", 2, "Max charges.");
            GardevoirMoonRecharge = c.Bind("GardevoirMoonblast", "RechargeSeconds", 22f, "Seconds for each used charge to come back.");
            // Range and Speed are separate floats. With the defaults, the orb covers 35 m at 18
            // m/s in about 1.9 s.
            GardevoirMoonRange = c.Bind("GardevoirMoonblast", "Range", 35f, "How far the moon orb flies (meters).");
            GardevoirMoonSpeed = c.Bind("GardevoirMoonblast", "Speed", 18f, "How fast it flies (meters per second).");
            GardevoirMoonRadius = c.Bind("GardevoirMoonblast", "BlastRadius", 2.5f, "Size of the burst where it lands (meters).");
            GardevoirMoonEnemyDamage = c.Bind("GardevoirMoonblast", "EnemyDamage", 90, "Damage to monsters in the burst (also stuns).");
            GardevoirMoonPlayerDamage = c.Bind("GardevoirMoonblast", "PlayerDamage", 25, "Damage to other players in it when FriendlyFire is on (never you).");
            GardevoirMoonPropDamage = c.Bind("GardevoirMoonblast", "PropDamage", 120, "Damage to breakable objects in it.");
            GardevoirMoonForce = c.Bind("GardevoirMoonblast", "KnockbackForce", 14f, "How hard the burst throws things.");

            GardevoirVoicePhrase = c.Bind("Incantations", "GardevoirDisarmingVoice", "DISARMING VOICE | CHARMING VOICE", "Gardevoir Wand. Say 'disarming voice' (or 'charming voice'). Restart the game after changing.");

            GardevoirVoiceCharges = c.Bind("GardevoirDisarmingVoice", "Charges", 3, "Max charges.");
            GardevoirVoiceRecharge = c.Bind("GardevoirDisarmingVoice", "RechargeSeconds", 15f, "Seconds for each used charge to come back.");
            GardevoirVoiceRange = c.Bind("GardevoirDisarmingVoice", "Range", 7f, "How far the voice carries (meters).");
            // ConeAngle is the full width from edge to edge. The default of 100 degrees therefore
            // reaches 50 degrees to each side of the aim direction.
            GardevoirVoiceAngle = c.Bind("GardevoirDisarmingVoice", "ConeAngle", 100f, "How wide the cone is (degrees, edge to edge). Every monster in it is hit; no aiming needed.");
            GardevoirVoiceEnemyDamage = c.Bind("GardevoirDisarmingVoice", "EnemyDamage", 40, "Damage to each monster in the cone (also stuns).");
            GardevoirVoicePlayerDamage = c.Bind("GardevoirDisarmingVoice", "PlayerDamage", 10, "Damage to other players in it when FriendlyFire is on (never you).");
            GardevoirVoicePropDamage = c.Bind("GardevoirDisarmingVoice", "PropDamage", 40, "Damage to breakable objects in it.");
            GardevoirVoiceForce = c.Bind("GardevoirDisarmingVoice", "KnockbackForce", 8f, "How hard it pushes what it hits.");

            GardevoirPulsePhrase = c.Bind("Incantations", "GardevoirHealPulse", "HEAL PULSE | HEALING PULSE", "Gardevoir Wand. Say 'heal pulse' while looking at a teammate. Restart the game after changing.");

            GardevoirPulseCharges = c.Bind("GardevoirHealPulse", "Charges", 2, "Max charges.");
            GardevoirPulseRecharge = c.Bind("GardevoirHealPulse", "RechargeSeconds", 40f, "Seconds for each used charge to come back. No hurt teammate under the crosshair gives the charge back.");
            GardevoirPulseRange = c.Bind("GardevoirHealPulse", "Range", 30f, "How far away the teammate can be (meters).");
            // Heal is an int amount of health. Per the description, players have 100, so the
            // default of 40 restores 40 percent.
            GardevoirPulseHeal = c.Bind("GardevoirHealPulse", "Heal", 40, "Health the teammate gets back (players have 100).");

            GardevoirWishPhrase = c.Bind("Incantations", "GardevoirWish", "MAKE A WISH | WISH UPON A STAR", "Gardevoir Wand. Say 'make a wish' (or 'wish upon a star'). Restart the game after changing.");

            GardevoirWishCharges = c.Bind("GardevoirWish", "Charges", 1, "Max charges.");
            GardevoirWishRecharge = c.Bind("GardevoirWish", "RechargeSeconds", 50f, "Seconds for the charge to come back.");
            // DelaySeconds and Radius describe when and where the wish heals. With the defaults,
            // anyone within 2.5 m of the spot after 5 s regains 60 health.
            GardevoirWishDelay = c.Bind("GardevoirWish", "DelaySeconds", 5f, "How long until the wish comes true.");
            GardevoirWishRadius = c.Bind("GardevoirWish", "Radius", 2.5f, "Everyone standing this close to the wish's spot when it comes true is healed (meters).");
            GardevoirWishHeal = c.Bind("GardevoirWish", "Heal", 60, "Health each of them gets back (players have 100).");

            GardevoirMistPhrase = c.Bind("Incantations", "GardevoirMistyTerrain", "MISTY TERRAIN | MIST TERRAIN", "Secret Gardevoir Wand spell. Say 'misty terrain'. Restart the game after changing.");
            GardevoirMistSecret = c.Bind("GardevoirMistyTerrain", "Secret", true, "Hide Misty Terrain from the wand's spell list (it still works by voice).");

            GardevoirMistCharges = c.Bind("GardevoirMistyTerrain", "Charges", 1, "Max charges.");
            GardevoirMistRecharge = c.Bind("GardevoirMistyTerrain", "RechargeSeconds", 120f, "Seconds for the charge to come back.");
            GardevoirMistSeconds = c.Bind("GardevoirMistyTerrain", "DurationSeconds", 20f, "How long the mist lasts.");
            GardevoirMistRadius = c.Bind("GardevoirMistyTerrain", "Radius", 7f, "How far the mist spreads from where you cast it (meters).");
            // An int percent of normal damage. Per its description, the default of 50 turns a
            // 20-damage hit into 10, and 0 blocks it entirely.
            GardevoirMistDamageTaken = c.Bind("GardevoirMistyTerrain", "DamageTakenPercent", 50, "Percent of normal damage players standing in the mist take (0 = none).");
        }
    }
}
