/*
 * Registers the settings for five wands (Vegeta, Venusaur, Yamato, Yami and Yoruichi) with a
 * BepInEx ConfigFile, one private method per wand. Each method binds the wand's display name, its
 * voice phrases in the shared "Incantations" section, and each spell's numbers in a section of its
 * own. Each returned ConfigEntry is stored in a static member of the partial Cfg class. The
 * methods read nothing but their ConfigFile argument and touch no members in common, so they can
 * run in any order. Each one must run before anything reads the members it assigns, because until
 * then those members have not been set from this file.
 */
#nullable disable warnings
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
namespace JujutsuWand {
    internal static partial class Cfg {
        /// <summary>
        /// Binds the Vegeta Wand's name and five spells. Each phrase is bound just before that
        /// spell's own settings, whereas Venusaur binds all its phrases first; the order of Bind
        /// calls does not change which entry a key maps to. Galick Gun and Final Flash have the
        /// same eight settings (charges, recharge, charge-up time, range, width, and enemy, player
        /// and prop damage), and Final Flash adds a Secret flag. Big Bang swaps charge-up time and
        /// width for speed and radius.
        /// </summary>
        private static void BindVegeta(ConfigFile c) {
            // The default "Vegeta Wand" is used only when the key is missing from the config file.
            // Once the file holds a value, Bind returns that value and ignores this default.
            VegetaWandName = c.Bind("VegetaWand", "WandName", "Vegeta Wand", "Name shown in the shop and when holding the wand.");
            // Voice phrases from all five wands share the one "Incantations" section, so every
            // phrase key must differ from every other wand's. The shown keys are all distinct.
            // Binding the same section and key a second time returns the entry already bound, not
            // a new one, so two spells would silently share one phrase.
            VegetaGalickPhrase = c.Bind("Incantations", "VegetaGalickGun", "GARLIC GUN | GALLIC GUN", "Vegeta Wand. Say 'galick gun'. Separate alternatives with |. Restart the game after changing.");
            // The literal's type fixes the entry's type: 2 makes a ConfigEntry<int> and 22f a
            // ConfigEntry<float>. Writing 22 instead of 22f would bind an int entry, which no
            // longer matches a member that holds a float entry.
            VegetaGalickCharges = c.Bind("VegetaGalickGun", "Charges", 2, "Max charges.");
            // None of these Bind calls passes an acceptable-value range or a validator, so the
            // file can hold zero or negative seconds, charges or damage. Nothing in this method
            // rejects such values.
            VegetaGalickRecharge = c.Bind("VegetaGalickGun", "RechargeSeconds", 22f, "Seconds for each charge to come back.");
            // ChargeSeconds (the wait before firing) and RechargeSeconds (the wait for a charge)
            // are separate keys in the same section. Only the key string tells them apart in the
            // file.
            VegetaGalickChargeSeconds = c.Bind("VegetaGalickGun", "ChargeSeconds", 0.6f, "How long the energy gathers before it fires.");
            VegetaGalickRange = c.Bind("VegetaGalickGun", "Range", 30f, "How far the beam reaches (meters).");
            VegetaGalickWidth = c.Bind("VegetaGalickGun", "Width", 0.8f, "How thick the beam is (meters).");
            VegetaGalickEnemyDamage = c.Bind("VegetaGalickGun", "EnemyDamage", 55, "Damage to each monster in the beam.");
            VegetaGalickPlayerDamage = c.Bind("VegetaGalickGun", "PlayerDamage", 20, "Damage to other players in the beam (FriendlyFire on).");
            VegetaGalickPropDamage = c.Bind("VegetaGalickGun", "PropDamage", 120, "Damage to breakable objects in the beam.");
            // The phrase key here is "VegetaBigBangAttack", but the spell's own section below is
            // "VegetaBigBang". The two names differ, so searching the file for one will not find
            // the other.
            VegetaBigBangPhrase = c.Bind("Incantations", "VegetaBigBangAttack", "BIG BANG ATTACK | BIG BANG", "Vegeta Wand. Say 'big bang attack'. Separate alternatives with |. Restart the game after changing.");
            VegetaBigBangCharges = c.Bind("VegetaBigBang", "Charges", 2, "Max charges.");
            VegetaBigBangRecharge = c.Bind("VegetaBigBang", "RechargeSeconds", 25f, "Seconds for each charge to come back.");
            VegetaBigBangRange = c.Bind("VegetaBigBang", "Range", 35f, "How far it flies (meters).");
            // Big Bang is the only Vegeta spell with a Speed key. With the defaults, 35 m of range
            // at 22 m/s is about 1.6 s of flight, if the two values are used as range divided by
            // speed.
            VegetaBigBangSpeed = c.Bind("VegetaBigBang", "Speed", 22f, "How fast it flies (meters per second).");
            VegetaBigBangRadius = c.Bind("VegetaBigBang", "Radius", 5f, "Size of the explosion (meters).");
            VegetaBigBangEnemyDamage = c.Bind("VegetaBigBang", "EnemyDamage", 80, "Damage to monsters in the explosion.");
            VegetaBigBangPlayerDamage = c.Bind("VegetaBigBang", "PlayerDamage", 25, "Damage to other players in the explosion (FriendlyFire on, never you).");
            VegetaBigBangPropDamage = c.Bind("VegetaBigBang", "PropDamage", 200, "Damage to breakable objects in the explosion.");
            // The Scouter has no damage keys, only charges, recharge, a reading radius and a
            // duration. Its 40 m radius is a float like every other distance in this file.
            VegetaScouterPhrase = c.Bind("Incantations", "VegetaScouter", "SCOUTER | POWER LEVEL", "Vegeta Wand. Say 'scouter'. Separate alternatives with |. Restart the game after changing.");
            VegetaScouterCharges = c.Bind("VegetaScouter", "Charges", 1, "Max charges.");
            VegetaScouterRecharge = c.Bind("VegetaScouter", "RechargeSeconds", 40f, "Seconds for the charge to come back.");
            VegetaScouterRadius = c.Bind("VegetaScouter", "Radius", 40f, "Monsters within this distance are read (meters).");
            VegetaScouterSeconds = c.Bind("VegetaScouter", "Seconds", 15f, "How long the readings last (on your screen only).");
            // The key "VegetaSaiyanPride" appears both here in "Incantations" and below as a
            // section name. Section and key live in separate namespaces, so the two do not
            // collide.
            VegetaPridePhrase = c.Bind("Incantations", "VegetaSaiyanPride", "SAIYAN PRIDE | PRINCE OF SAIYANS", "Vegeta Wand. Say 'saiyan pride'. Separate alternatives with |. Restart the game after changing.");
            VegetaPrideCharges = c.Bind("VegetaSaiyanPride", "Charges", 1, "Max charges.");
            VegetaPrideRecharge = c.Bind("VegetaSaiyanPride", "RechargeSeconds", 60f, "Seconds for the charge to come back.");
            VegetaPrideSeconds = c.Bind("VegetaSaiyanPride", "Seconds", 20f, "How long it lasts.");
            // The multiplier is bound as a float (1.5f) so that fractional boosts can be stored.
            // Whole numbers in the file are still read as floats for this entry.
            VegetaPrideDamageMultiplier = c.Bind("VegetaSaiyanPride", "DamageMultiplier", 1.5f, "How much harder the Vegeta Wand's spells hit.");
            // Final Flash's phrase description calls it secret, but hiding it depends on the
            // separate Secret entry bound at the end of this method.
            VegetaFinalFlashPhrase = c.Bind("Incantations", "VegetaFinalFlash", "FINAL FLASH | FINAL BLAST", "Vegeta Wand. Secret Vegeta Wand spell. Say 'final flash'. Separate alternatives with |. Restart the game after changing.");
            VegetaFinalFlashCharges = c.Bind("VegetaFinalFlash", "Charges", 1, "Max charges.");
            VegetaFinalFlashRecharge = c.Bind("VegetaFinalFlash", "RechargeSeconds", 160f, "Seconds for the charge to come back.");
            VegetaFinalFlashChargeSeconds = c.Bind("VegetaFinalFlash", "ChargeSeconds", 1.5f, "How long the energy gathers before it fires.");
            VegetaFinalFlashRange = c.Bind("VegetaFinalFlash", "Range", 45f, "How far the beam reaches (meters).");
            VegetaFinalFlashWidth = c.Bind("VegetaFinalFlash", "Width", 1.6f, "How thick the beam is (meters).");
            VegetaFinalFlashEnemyDamage = c.Bind("VegetaFinalFlash", "EnemyDamage", 150, "Damage to each monster in the beam.");
            VegetaFinalFlashPlayerDamage = c.Bind("VegetaFinalFlash", "PlayerDamage", 40, "Damage to other players in the beam (FriendlyFire on).");
            VegetaFinalFlashPropDamage = c.Bind("VegetaFinalFlash", "PropDamage", 400, "Damage to breakable objects in the beam.");
            // A bool entry, because the default is true. Four wands bind a Secret flag for their
            // fifth spell, all defaulting to true. Yamato has only four spells and binds none.
            VegetaFinalFlashSecret = c.Bind("VegetaFinalFlash", "Secret", true, "Hide Final Flash from the wand's spell list (it still works by voice).");
        }

        /// <summary>
        /// Binds the Venusaur Wand's name, then all five phrases together, then each spell's
        /// section. Solar Beam and Frenzy Plant carry the three-way damage split (enemy, player,
        /// prop). Sleep Powder, Leech Seed and Vine Whip each have a different set of control or
        /// utility settings instead.
        /// </summary>
        private static void BindVenusaur(ConfigFile c) {
            VenusaurWandName = c.Bind("VenusaurWand", "WandName", "Venusaur Wand", "Name shown in the shop and when holding the wand.");
            VenusaurSolarPhrase = c.Bind("Incantations", "VenusaurSolarBeam", "SOLAR BEAM | SOLAR BLAST", "Venusaur Wand. Say 'solar beam'. Separate alternatives with |. Restart the game after changing.");
            // Only the Solar Beam description mentions the | separator. The defaults for Sleep,
            // Leech, Vine and Frenzy use it too, so each of them has two alternatives.
            VenusaurSleepPhrase = c.Bind("Incantations", "VenusaurSleepPowder", "SLEEP POWDER | SLEEPING POWDER", "Venusaur Wand. Say 'sleep powder'. Restart the game after changing.");
            VenusaurLeechPhrase = c.Bind("Incantations", "VenusaurLeechSeed", "LEECH SEED | LEECH SEEDS", "Venusaur Wand. Say 'leech seed'. Restart the game after changing.");
            VenusaurVinePhrase = c.Bind("Incantations", "VenusaurVineWhip", "VINE WHIP | VINE GRAB", "Venusaur Wand. Say 'vine whip'. Restart the game after changing.");
            // Frenzy Plant's phrase description calls it secret, as Final Flash's does. Its actual
            // hiding is controlled by VenusaurFrenzySecret below.
            VenusaurFrenzyPhrase = c.Bind("Incantations", "VenusaurFrenzyPlant", "FRENZY PLANT | FRENZY ROOTS", "Secret Venusaur Wand spell. Say 'frenzy plant'. Restart the game after changing.");
            VenusaurSolarCharges = c.Bind("VenusaurSolarBeam", "Charges", 1, "Max charges.");
            VenusaurSolarRecharge = c.Bind("VenusaurSolarBeam", "RechargeSeconds", 40f, "Seconds for the charge to come back.");
            // A float of 2 seconds. Its description says the aim is taken when the charge-up ends,
            // not when the phrase is spoken.
            VenusaurSolarChargeSeconds = c.Bind("VenusaurSolarBeam", "ChargeSeconds", 2f, "How long sunlight gathers before the beam fires. It fires where you're aiming at that moment.");
            VenusaurSolarRange = c.Bind("VenusaurSolarBeam", "Range", 40f, "How far the beam reaches (meters). Walls stop it.");
            VenusaurSolarWidth = c.Bind("VenusaurSolarBeam", "Width", 1.6f, "How thick the beam is (meters).");
            // Damage values are ints here (110, 40, 300), so the file accepts only whole numbers
            // for these keys.
            VenusaurSolarEnemyDamage = c.Bind("VenusaurSolarBeam", "EnemyDamage", 110, "Damage to every monster in the beam (most have 100 health).");
            VenusaurSolarPlayerDamage = c.Bind("VenusaurSolarBeam", "PlayerDamage", 40, "Damage to other players in the beam when FriendlyFire is on.");
            VenusaurSolarPropDamage = c.Bind("VenusaurSolarBeam", "PropDamage", 300, "Damage to objects in the beam.");
            // Solar Beam is the only spell in this file with a Force key.
            VenusaurSolarForce = c.Bind("VenusaurSolarBeam", "Force", 18f, "How hard the beam pushes what it hits.");
            VenusaurSleepCharges = c.Bind("VenusaurSleepPowder", "Charges", 2, "Max charges.");
            VenusaurSleepRecharge = c.Bind("VenusaurSleepPowder", "RechargeSeconds", 30f, "Seconds for each used charge to come back.");
            VenusaurSleepRange = c.Bind("VenusaurSleepPowder", "Range", 18f, "How far away the spore cloud can land (meters).");
            VenusaurSleepRadius = c.Bind("VenusaurSleepPowder", "Radius", 4f, "Size of the spore cloud (meters).");
            // The key is "SleepSeconds" rather than "Seconds". A maintainer looking for it in the
            // file has to use that name.
            VenusaurSleepSeconds = c.Bind("VenusaurSleepPowder", "SleepSeconds", 8f, "How long monsters in the cloud sleep. A sleeping monster wakes as soon as it's hit.");
            VenusaurLeechCharges = c.Bind("VenusaurLeechSeed", "Charges", 2, "Max charges.");
            // Leech Seed and Vine Whip describe a charge refund on a miss. That refund is
            // described only in the text; no separate setting for it is bound here.
            VenusaurLeechRecharge = c.Bind("VenusaurLeechSeed", "RechargeSeconds", 25f, "Seconds for each used charge to come back. Missing gives the charge back.");
            VenusaurLeechRange = c.Bind("VenusaurLeechSeed", "Range", 25f, "How far the seed flies (meters).");
            VenusaurLeechSeconds = c.Bind("VenusaurLeechSeed", "Seconds", 10f, "How long the seed drains the monster.");
            // An int damage per second. With the defaults, 8 per second over 10 s comes to 80 in
            // total, if both values are applied as their descriptions say.
            VenusaurLeechDamagePerSecond = c.Bind("VenusaurLeechSeed", "DamagePerSecond", 8, "Damage to the monster every second.");
            // A float share, where 1 means all of the drained damage. With the defaults, 80
            // drained at a share of 1f would heal 80; at 0.5 it would heal 40.
            VenusaurLeechHealShare = c.Bind("VenusaurLeechSeed", "HealShare", 1f, "How much of the drained damage heals you (1 = all of it).");
            VenusaurVineCharges = c.Bind("VenusaurVineWhip", "Charges", 3, "Max charges.");
            VenusaurVineRecharge = c.Bind("VenusaurVineWhip", "RechargeSeconds", 12f, "Seconds for each used charge to come back. Nothing to grab gives the charge back.");
            // One range serves both uses in the description, pulling an object to the caster and
            // pulling the caster to a surface. Separate speeds follow for each: PullSpeed at 18
            // m/s for the caster and LootPullSpeed at 10 m/s for objects.
            VenusaurVineRange = c.Bind("VenusaurVineWhip", "Range", 18f, "How far the vine reaches (meters). Aim at a loose object or loot to pull it to you; aim at a wall, floor or ledge to be pulled there.");
            VenusaurVinePullSpeed = c.Bind("VenusaurVineWhip", "PullSpeed", 18f, "How fast the vine pulls you (meters per second).");
            VenusaurVineLootSpeed = c.Bind("VenusaurVineWhip", "LootPullSpeed", 10f, "How fast a grabbed object comes to you (meters per second).");
            VenusaurFrenzyCharges = c.Bind("VenusaurFrenzyPlant", "Charges", 1, "Max charges.");
            VenusaurFrenzyRecharge = c.Bind("VenusaurFrenzyPlant", "RechargeSeconds", 120f, "Seconds for the charge to come back.");
            // Frenzy Plant uses a "Length" key where other line attacks use "Range". Any reader of
            // the file must look up "Length" for this spell.
            VenusaurFrenzyLength = c.Bind("VenusaurFrenzyPlant", "Length", 18f, "How far the roots burst up in front of you (meters). Walls stop them.");
            VenusaurFrenzyWidth = c.Bind("VenusaurFrenzyPlant", "Width", 2.5f, "How wide the line of roots is (meters).");
            VenusaurFrenzyEnemyDamage = c.Bind("VenusaurFrenzyPlant", "EnemyDamage", 80, "Damage to every monster the roots catch.");
            VenusaurFrenzyPlayerDamage = c.Bind("VenusaurFrenzyPlant", "PlayerDamage", 30, "Damage to other players they catch when FriendlyFire is on.");
            VenusaurFrenzyPropDamage = c.Bind("VenusaurFrenzyPlant", "PropDamage", 200, "Damage to objects in the line.");
            // HoldSeconds is a float duration. Frenzy Plant is the only Venusaur spell that both
            // damages and holds targets.
            VenusaurFrenzyHoldSeconds = c.Bind("VenusaurFrenzyPlant", "HoldSeconds", 5f, "How long caught monsters stay wrapped in roots.");
            VenusaurFrenzySecret = c.Bind("VenusaurFrenzyPlant", "Secret", true, "Hide Frenzy Plant from the wand's spell list (it still works by voice).");
        }

        /// <summary>
        /// Binds the Yamato Wand's name and four spells: Wood Style Prison, Wood Barrage, Wood
        /// Clone and Tailed Beast Suppression. Apart from YamatoWandName, the members carry no wand
        /// prefix, so the section names are the surest way to match members to file entries. There
        /// is no Secret flag for this wand.
        /// </summary>
        private static void BindYamato(ConfigFile c)
        {
            YamatoWandName = c.Bind("YamatoWand", "WandName", "Yamato Wand", "Name shown in the shop and when holding the wand.");

            // Wood Barrage's default has a single alternative with no |. Every other default
            // phrase in this method has two alternatives.
            WoodPrisonPhrase   = c.Bind("Incantations", "WoodStylePrison", "WOOD STYLE PRISON | WOOD PRISON", "Yamato Wand. Say 'wood style prison' (or 'wood prison') while aiming at a monster. Separate alternatives with |. Restart the game after changing.");
            WoodBarragePhrase  = c.Bind("Incantations", "WoodBarrage", "WOOD BARRAGE", "Yamato Wand. Say 'wood barrage'. Restart the game after changing.");
            WoodClonePhrase    = c.Bind("Incantations", "WoodCloneJutsu", "WOOD CLONE JUTSU | WOOD CLONE", "Yamato Wand. Say 'wood clone jutsu' (or 'wood clone'). Restart the game after changing.");
            SuppressionPhrase  = c.Bind("Incantations", "TailedBeastSuppression", "TAILED BEAST SUPPRESSION | BEAST SUPPRESSION", "Yamato Wand. Say 'tailed beast suppression' while aiming at a monster. Restart the game after changing.");

            // The phrase key is "WoodStylePrison", and the settings section has the same name, so
            // phrase and settings can be found under one name.
            WoodPrisonCharges  = c.Bind("WoodStylePrison", "Charges", 2, "Max charges.");
            WoodPrisonRecharge = c.Bind("WoodStylePrison", "RechargeSeconds", 30f, "Seconds for each used charge to come back. Missing gives the charge back.");
            WoodPrisonRange    = c.Bind("WoodStylePrison", "Range", 30f, "How far away the monster can be (meters).");
            // The member is WoodPrisonSeconds but the key is "HoldSeconds". The next line likewise
            // pairs WoodPrisonRadius with "CageRadius", so the file uses names that differ from
            // the members.
            WoodPrisonSeconds  = c.Bind("WoodStylePrison", "HoldSeconds", 12f, "How long the cage holds before the monster breaks out.");
            WoodPrisonRadius   = c.Bind("WoodStylePrison", "CageRadius", 2f, "Smallest cage size (meters). Big monsters get a bigger cage; any other monster inside it is trapped too.");

            WoodBarrageCharges    = c.Bind("WoodBarrage", "Charges", 2, "Max charges.");
            WoodBarrageRecharge   = c.Bind("WoodBarrage", "RechargeSeconds", 20f, "Seconds for each used charge to come back. Nothing nearby gives the charge back.");
            WoodBarrageRadius     = c.Bind("WoodBarrage", "Radius", 12f, "Monsters and breakable objects within this distance of you get a tree under them (meters).");
            // An int cap of 12 on trees per cast. The description's order (monsters first, nearest
            // first) is not a setting here; only the count is bound.
            WoodBarrageMaxTargets = c.Bind("WoodBarrage", "MaxTargets", 12, "Most trees one cast grows (monsters first, nearest first).");
            WoodBarrageEnemyDamage  = c.Bind("WoodBarrage", "EnemyDamage", 45, "Damage to each monster (also stuns and knocks it up).");
            WoodBarragePlayerDamage = c.Bind("WoodBarrage", "PlayerDamage", 20, "Damage to other players when FriendlyFire is on (never you).");
            WoodBarragePropDamage   = c.Bind("WoodBarrage", "PropDamage", 70, "Damage to each breakable object.");

            // This section is "WoodClone", while the matching phrase key is "WoodCloneJutsu".
            // Searching for one will not find the other.
            WoodCloneCharges     = c.Bind("WoodClone", "Charges", 1, "Max charges.");
            WoodCloneRecharge    = c.Bind("WoodClone", "RechargeSeconds", 90f, "Seconds for the charge to come back.");
            // The description gives a range of 1 to 4, but no acceptable-value range is passed. A
            // file value such as 0 or 10 is therefore stored as-is by this binding.
            WoodCloneCount       = c.Bind("WoodClone", "Clones", 2, "How many wooden clones grow (1-4).");
            WoodCloneDuration    = c.Bind("WoodClone", "DurationSeconds", 30f, "How long the clones fight before they wither.");
            WoodCloneDamage      = c.Bind("WoodClone", "Damage", 25, "Damage each clone blow does to a monster (also stuns).");
            WoodClonePropDamage  = c.Bind("WoodClone", "PropDamage", 60, "Damage each clone blow does to breakable objects. With no monsters around, the clones smash furniture nearby (never valuables).");
            // An int hit count with a default of 4. Clones have no health setting of their own in
            // this method; this count is their only measure of toughness.
            WoodCloneHitsToBreak = c.Bind("WoodClone", "HitsToBreak", 4, "A clone splinters after taking this many hits.");

            // Tailed Beast Suppression binds only charges, recharge and range, with no duration or
            // damage keys. Per its range description, the hold lasts until the trial ends rather
            // than for a set time.
            SuppressionCharges  = c.Bind("TailedBeastSuppression", "Charges", 1, "Max charges.");
            SuppressionRecharge = c.Bind("TailedBeastSuppression", "RechargeSeconds", 180f, "Seconds for the charge to come back. Missing gives the charge back.");
            SuppressionRange    = c.Bind("TailedBeastSuppression", "Range", 30f, "How far away the monster can be (meters). It stays locked in wood until the trial ends (it can still be killed).");
        }

        /// <summary>
        /// Binds the Yami Wand's name, five phrases, then the spell sections. Avidya Slash and
        /// Dimension Slash are both width-and-range line attacks with a three-way damage split.
        /// Black Hole is a timed pull. Dark Cloak and Captain's Orders are timed effects with no
        /// damage keys.
        /// </summary>
        private static void BindYami(ConfigFile c) {
            YamiWandName = c.Bind("YamiWand", "WandName", "Yami Wand", "Name shown in the shop and when holding the wand.");
            // The default alternatives are spelled as the phrase is heard ("AVID YA SLASH"), not
            // as the spell's name is written. Respelling them to the real name would change the
            // text this entry holds.
            YamiSlashPhrase = c.Bind("Incantations", "YamiAvidyaSlash", "AVID YA SLASH | WILD SLASH", "Yami Wand. Say 'avidya slash' (heard as AVID YA SLASH). Separate alternatives with |. Restart the game after changing.");
            YamiHolePhrase = c.Bind("Incantations", "YamiBlackHole", "BLACK HOLE | DARK HOLE", "Yami Wand. Say 'black hole'. Restart the game after changing.");
            YamiCloakPhrase = c.Bind("Incantations", "YamiDarkCloak", "DARK CLOAK | DARKNESS CLOAK", "Yami Wand. Say 'dark cloak'. Restart the game after changing.");
            // The default has no apostrophe ("CAPTAINS ORDERS"), while the description quotes
            // "captain's orders".
            YamiOrdersPhrase = c.Bind("Incantations", "YamiCaptainsOrders", "CAPTAINS ORDERS | CAPTAIN ORDER", "Yami Wand. Say 'captain's orders'. Restart the game after changing.");
            YamiDimensionPhrase = c.Bind("Incantations", "YamiDimensionSlash", "DIMENSION SLASH | DARK DIMENSION", "Secret Yami Wand spell. Say 'dimension slash'. Restart the game after changing.");
            YamiSlashCharges = c.Bind("YamiAvidyaSlash", "Charges", 2, "Max charges.");
            YamiSlashRecharge = c.Bind("YamiAvidyaSlash", "RechargeSeconds", 18f, "Seconds for each used charge to come back.");
            YamiSlashRange = c.Bind("YamiAvidyaSlash", "Range", 14f, "How far the slash flies (meters). Walls stop it.");
            YamiSlashWidth = c.Bind("YamiAvidyaSlash", "Width", 3f, "How wide the slash is (meters).");
            YamiSlashEnemyDamage = c.Bind("YamiAvidyaSlash", "EnemyDamage", 60, "Damage to every monster it cuts.");
            YamiSlashPlayerDamage = c.Bind("YamiAvidyaSlash", "PlayerDamage", 20, "Damage to other players it cuts when FriendlyFire is on.");
            YamiSlashPropDamage = c.Bind("YamiAvidyaSlash", "PropDamage", 150, "Damage to breakable objects it cuts.");
            YamiHoleCharges = c.Bind("YamiBlackHole", "Charges", 1, "Max charges.");
            YamiHoleRecharge = c.Bind("YamiBlackHole", "RechargeSeconds", 40f, "Seconds for the charge to come back.");
            YamiHoleRange = c.Bind("YamiBlackHole", "Range", 15f, "How far away you can put the black hole (meters).");
            YamiHoleSeconds = c.Bind("YamiBlackHole", "Seconds", 5f, "How long it pulls.");
            // PullRadius (7 m) is distinct from Range (15 m). Range is how far away the hole can
            // be placed; PullRadius is how far from the hole things are dragged.
            YamiHolePullRadius = c.Bind("YamiBlackHole", "PullRadius", 7f, "Monsters and loose objects this close are dragged in (meters).");
            YamiHolePull = c.Bind("YamiBlackHole", "PullForce", 9f, "How hard it drags.");
            // The key says per second ("EnemyDamagePerSecond") but the member name does not. With
            // the defaults, 6 per second over 5 s comes to 30, if both values are applied as
            // described.
            YamiHoleEnemyDamage = c.Bind("YamiBlackHole", "EnemyDamagePerSecond", 6, "Damage per second to monsters caught at its middle (they're held there).");
            YamiCloakCharges = c.Bind("YamiDarkCloak", "Charges", 1, "Max charges.");
            YamiCloakRecharge = c.Bind("YamiDarkCloak", "RechargeSeconds", 60f, "Seconds for the charge to come back.");
            // Dark Cloak binds only charges, recharge and a duration.
            YamiCloakSeconds = c.Bind("YamiDarkCloak", "Seconds", 15f, "How long monsters can't see you.");
            YamiOrdersCharges = c.Bind("YamiCaptainsOrders", "Charges", 1, "Max charges.");
            YamiOrdersRecharge = c.Bind("YamiCaptainsOrders", "RechargeSeconds", 90f, "Seconds for the charge to come back.");
            YamiOrdersSeconds = c.Bind("YamiCaptainsOrders", "Seconds", 20f, "How long the boost lasts.");
            // The description gives 0 a special meaning ("the whole team"). Bind treats 0 like any
            // other float, so handling that case falls entirely to the code that reads this entry.
            YamiOrdersRadius = c.Bind("YamiCaptainsOrders", "Radius", 20f, "Teammates this close to you get the boost (meters). 0 = the whole team, wherever they are.");
            // The description's own example: 1.5 means 50% harder. The value is a float with no
            // bound, so values below 1 are stored too.
            YamiOrdersDamageMultiplier = c.Bind("YamiCaptainsOrders", "DamageMultiplier", 1.5f, "How much harder everyone hits monsters and objects (1.5 = 50% harder).");
            YamiDimensionCharges = c.Bind("YamiDimensionSlash", "Charges", 1, "Max charges.");
            YamiDimensionRecharge = c.Bind("YamiDimensionSlash", "RechargeSeconds", 150f, "Seconds for the charge to come back.");
            // Dimension Slash has more range than Avidya Slash (40 m against 14 m) but a narrower
            // cut (2.4 m against 3 m). Its description says walls do not stop it, while Avidya
            // Slash's says they do.
            YamiDimensionRange = c.Bind("YamiDimensionSlash", "Range", 40f, "How far the cut through space reaches (meters). It goes straight through walls.");
            YamiDimensionWidth = c.Bind("YamiDimensionSlash", "Width", 2.4f, "How wide the cut is (meters).");
            YamiDimensionEnemyDamage = c.Bind("YamiDimensionSlash", "EnemyDamage", 120, "Damage to every monster on the line.");
            YamiDimensionPlayerDamage = c.Bind("YamiDimensionSlash", "PlayerDamage", 40, "Damage to other players on the line when FriendlyFire is on.");
            YamiDimensionPropDamage = c.Bind("YamiDimensionSlash", "PropDamage", 300, "Damage to breakable objects on the line.");
            // Defaults to true, matching the other wands' Secret flags.
            YamiDimensionSecret = c.Bind("YamiDimensionSlash", "Secret", true, "Hide Dimension Slash from the wand's spell list (it still works by voice).");
        }
        /// <summary>
        /// Binds the Yoruichi Wand's name, five phrases, then the spell sections. Shunko and Raiju
        /// Senkei are timed forms that deal damage repeatedly. Raiju Senko is a damaging dash, Cat
        /// Form is a timed speed change, and Grab and Go is a dash that carries a teammate. The
        /// final Senkei section has the most keys in the file.
        /// </summary>
        private static void BindYoruichi(ConfigFile c) {
            YoruichiWandName = c.Bind("YoruichiWand", "WandName", "Yoruichi Wand", "Name shown in the shop and when holding the wand.");
            // Both this phrase and the two below list the heard spelling ("SHUN CO", "RYE JOO SEN
            // CO") as one alternative beside an English phrase, so either can be said.
            YoruichiShunkoPhrase = c.Bind("Incantations", "YoruichiShunko", "SHUN CO | FLASH CRY", "Yoruichi Wand. Say 'shunko' (heard as SHUN CO) or 'flash cry'. Separate alternatives with |. Restart the game after changing.");
            YoruichiRaijuPhrase = c.Bind("Incantations", "YoruichiRaijuSenko", "THUNDER BEAST | RYE JOO SEN CO", "Yoruichi Wand. Say 'thunder beast' (or 'raiju senko', heard as RYE JOO SEN CO). Restart the game after changing.");
            // The description says that saying the phrase again ends the form early. No separate
            // phrase is bound for changing back.
            YoruichiCatPhrase = c.Bind("Incantations", "YoruichiCatForm", "CAT FORM | BLACK CAT FORM", "Yoruichi Wand. Say 'cat form'. Say it again to change back early. Restart the game after changing.");
            YoruichiCarryPhrase = c.Bind("Incantations", "YoruichiCarry", "GRAB AND GO | FLASH CARRY", "Yoruichi Wand. Say 'grab and go' or 'flash carry'. Restart the game after changing.");
            YoruichiSenkeiPhrase = c.Bind("Incantations", "YoruichiRaijuSenkei", "THUNDER GODDESS | RYE JOO SEN KAY", "Secret Yoruichi Wand spell. Say 'thunder goddess' (or 'raiju senkei', heard as RYE JOO SEN KAY). Restart the game after changing.");
            YoruichiShunkoCharges = c.Bind("YoruichiShunko", "Charges", 1, "Max charges.");
            YoruichiShunkoRecharge = c.Bind("YoruichiShunko", "RechargeSeconds", 40f, "Seconds for the charge to come back.");
            YoruichiShunkoSeconds = c.Bind("YoruichiShunko", "Seconds", 10f, "How long the lightning wraps your body.");
            YoruichiShunkoRadius = c.Bind("YoruichiShunko", "Radius", 1.9f, "Monsters and objects this close to you are shocked (meters).");
            // The member is YoruichiShunkoEvery but the key is "ShockEverySeconds". With the
            // defaults, 10 s at one shock every 0.3 s gives about 33 shocks, if shocks follow this
            // interval.
            YoruichiShunkoEvery = c.Bind("YoruichiShunko", "ShockEverySeconds", 0.3f, "Seconds between shocks.");
            YoruichiShunkoEnemyDamage = c.Bind("YoruichiShunko", "EnemyDamage", 18, "Damage per shock to each monster touching you (also stuns).");
            YoruichiShunkoPropDamage = c.Bind("YoruichiShunko", "PropDamage", 40, "Damage per shock to breakable objects touching you.");
            YoruichiRaijuCharges = c.Bind("YoruichiRaijuSenko", "Charges", 2, "Max charges.");
            YoruichiRaijuRecharge = c.Bind("YoruichiRaijuSenko", "RechargeSeconds", 15f, "Seconds for each used charge to come back. No room to dash gives the charge back.");
            // Raiju Senko's Range is the dash distance, and Width is the swath that deals damage
            // along it.
            YoruichiRaijuRange = c.Bind("YoruichiRaijuSenko", "Range", 12f, "How far you dash (meters). Walls and locked doors stop you.");
            YoruichiRaijuWidth = c.Bind("YoruichiRaijuSenko", "Width", 2.4f, "How wide a path you tear through (meters).");
            YoruichiRaijuEnemyDamage = c.Bind("YoruichiRaijuSenko", "EnemyDamage", 70, "Damage to each monster you pass through.");
            YoruichiRaijuPlayerDamage = c.Bind("YoruichiRaijuSenko", "PlayerDamage", 25, "Damage to other players you pass when FriendlyFire is on.");
            YoruichiRaijuPropDamage = c.Bind("YoruichiRaijuSenko", "PropDamage", 120, "Damage to breakable objects you pass.");
            YoruichiCatCharges = c.Bind("YoruichiCatForm", "Charges", 1, "Max charges.");
            YoruichiCatRecharge = c.Bind("YoruichiCatForm", "RechargeSeconds", 90f, "Seconds for the charge to come back.");
            YoruichiCatSeconds = c.Bind("YoruichiCatForm", "Seconds", 30f, "How long you stay a cat. Monsters ignore you while you're one.");
            YoruichiCatSpeed = c.Bind("YoruichiCatForm", "SpeedMultiplier", 1.6f, "Your speed is multiplied by this as a cat.");
            YoruichiCarryCharges = c.Bind("YoruichiCarry", "Charges", 2, "Max charges.");
            YoruichiCarryRecharge = c.Bind("YoruichiCarry", "RechargeSeconds", 30f, "Seconds for each used charge to come back. No teammate to carry gives the charge back.");
            // Reach (8 m) picks the teammate and Range (20 m) is the dash length; they are two
            // separate keys. The 3 m fallback in the description is not a setting in this method.
            YoruichiCarryReach = c.Bind("YoruichiCarry", "Reach", 8f, "How far away the teammate you look at can be (meters). With no one under the crosshair, the nearest teammate within 3 m is taken.");
            YoruichiCarryRange = c.Bind("YoruichiCarry", "Range", 20f, "How far you dash with them (meters).");
            YoruichiSenkeiCharges = c.Bind("YoruichiRaijuSenkei", "Charges", 1, "Max charges.");
            YoruichiSenkeiRecharge = c.Bind("YoruichiRaijuSenkei", "RechargeSeconds", 160f, "Seconds for the charge to come back.");
            YoruichiSenkeiSeconds = c.Bind("YoruichiRaijuSenkei", "Seconds", 20f, "How long the lightning-beast form lasts.");
            YoruichiSenkeiSpeed = c.Bind("YoruichiRaijuSenkei", "SpeedMultiplier", 2.2f, "Your speed is multiplied by this.");
            // A float share of damage taken. At 0.5, a hit of 40 would come through as 20, if the
            // share is applied as a plain product.
            YoruichiSenkeiDamageTaken = c.Bind("YoruichiRaijuSenkei", "DamageTaken", 0.5f, "You take this share of each hit.");
            YoruichiSenkeiRadius = c.Bind("YoruichiRaijuSenkei", "StrikeRadius", 3.5f, "Lightning strikes monsters this close to you (meters).");
            // The member is YoruichiSenkeiEnemyDamage but the key is "StrikeDamage". The 0.4 s
            // strike interval in the description is not bound, unlike the thunderclap interval on
            // the next line.
            YoruichiSenkeiEnemyDamage = c.Bind("YoruichiRaijuSenkei", "StrikeDamage", 30, "Damage per lightning strike (every 0.4 s).");
            YoruichiSenkeiClapEvery = c.Bind("YoruichiRaijuSenkei", "ThunderclapEverySeconds", 2f, "Seconds between thunderclaps.");
            // ThunderclapRadius (6 m) is bound apart from StrikeRadius (3.5 m), so the clap and
            // the strikes reach different distances. PropDamage below is described as applying
            // only in thunderclaps.
            YoruichiSenkeiClapRadius = c.Bind("YoruichiRaijuSenkei", "ThunderclapRadius", 6f, "Size of each thunderclap (meters).");
            YoruichiSenkeiClapDamage = c.Bind("YoruichiRaijuSenkei", "ThunderclapDamage", 25, "Damage to monsters in a thunderclap (also throws them back).");
            YoruichiSenkeiPropDamage = c.Bind("YoruichiRaijuSenkei", "PropDamage", 60, "Damage to breakable objects in a thunderclap.");
            // The last Secret flag, defaulting to true like the other three.
            YoruichiSenkeiSecret = c.Bind("YoruichiRaijuSenkei", "Secret", true, "Hide Raiju Senkei from the wand's spell list (it still works by voice).");
        }
    }
}
