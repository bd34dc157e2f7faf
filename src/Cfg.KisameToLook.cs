/*
 * Registers the settings for five character wands and the mod's look options with a BepInEx
 * ConfigFile, and stores each returned ConfigEntry in a static member of the partial Cfg class.
 * Each Bind method takes the same ConfigFile and calls Bind with a section, a key, a default value
 * and the help text players see in the config file. The type of the default literal (int, float,
 * bool or string) decides the entry's value type. Every wand's voice phrases go into one shared
 * Incantations section, and each spell's numbers get a section of their own. The Shark Bomb phrase
 * is also passed to Upgrade straight after it is bound.
 */
using System;
using BepInEx;
using BepInEx.Configuration;

namespace JujutsuWand
{
static partial class Cfg
{
    /// <summary>
    /// Binds the Kisame Wand's name, its five voice phrases, and the charges, timing and damage for
    /// each of those spells. BepInEx keeps a value already saved under the same section and key, so
    /// these defaults only apply when the player's config file has no such entry. Renaming a
    /// section or key leaves the old saved value unused, and the entry starts again at its default.
    /// </summary>
    static void BindKisame(ConfigFile c) {
        KisameWandName          = c.Bind("KisameWand", "WandName", "Kisame Wand", "Name shown in the shop and when holding the wand.");
        // The default string holds two alternatives split by |, as the description tells players
        // to write them. Every wand's phrases share the Incantations section, so each key here
        // must stay different from the other wands' phrase keys, or two spells would bind the same
        // entry.
        KisameSharkBombPhrase   = c.Bind("Incantations", "KisameSharkBomb", "SHARK BOMB | SHARK BOM", "Kisame Wand. Say 'shark bomb' while aiming at something. Separate alternatives with |. Restart the game after changing.");
        // Upgrade works on the ConfigEntry that Bind just returned, so it has to run after the
        // Bind. At that point the entry already holds whatever value was loaded from the file, not
        // only the default. Its other arguments are passed as they stand.
        Upgrade(KisameSharkBombPhrase, 11, new[] { "SHARK BOMB" });
        // As the description explains, SAMA HADA and its neighbours are the ways the speech
        // dictionary can hear the sword's name. The same phrase both draws the sword and puts it
        // away.
        KisameSamehadaPhrase    = c.Bind("Incantations", "KisameSamehada", "SAMA HADA | SAMMY HADA | SAME HADA | SHARK SKIN SWORD | SHARK SKIN", "Kisame Wand. Say 'samehada' ('samehada' isn't in the speech dictionary, so it's heard as SAMA HADA), or 'shark skin sword'. Say it again to put the sword away. Restart the game after changing.");
        KisameWavePhrase        = c.Bind("Incantations", "KisameExplodingWave", "EXPLODING WAVE | EXPLODING WATER WAVE | EXPLODING WATER", "Kisame Wand. Say 'exploding wave'. Restart the game after changing.");
        KisamePrisonPhrase      = c.Bind("Incantations", "KisameWaterPrison", "WATER PRISON", "Kisame Wand. Say 'water prison' while aiming at a monster. Restart the game after changing.");
        KisameSneakPhrase       = c.Bind("Incantations", "KisameSharkSneak", "SHARK SNEAK", "Secret Kisame Wand spell. Say 'shark sneak', then hold sprint to swim through the floor as a shark fin. Say it again to end it early. Restart the game after changing.");

        // From here on, each spell has its own section named after its incantation key, and key
        // names such as Charges and RechargeSeconds repeat across sections. An entry is identified
        // by section plus key, so the repeats do not clash. A literal like 2 makes a
        // ConfigEntry<int> and one like 15f a ConfigEntry<float>, so changing a literal's type
        // changes the entry's type, and it must still match the member it is stored in.
        KisameSharkBombCharges  = c.Bind("KisameSharkBomb", "Charges",               2,     "Max charges.");
        KisameSharkBombRecharge = c.Bind("KisameSharkBomb", "RechargeSeconds",       15f,   "Seconds for each used charge to come back.");
        KisameSharkBombRange    = c.Bind("KisameSharkBomb", "Range",                 40f,   "How far the shark can fly (meters).");
        // With the defaults, a shark that flies its full 40 m Range at 16 m/s stays in the air for
        // 2.5 seconds.
        KisameSharkBombSpeed    = c.Bind("KisameSharkBomb", "Speed",                 16f,   "How fast the shark flies (meters per second).");
        KisameSharkBombRadius   = c.Bind("KisameSharkBomb", "BurstRadius",           3.5f,  "How far the burst reaches from where the shark hits (meters).");
        // Damage here, as in most spells, comes as three int entries: monsters, other players and
        // breakable objects. The descriptions tie the player value to FriendlyFire and say it
        // never hurts the caster.
        KisameSharkBombEnemyDamage = c.Bind("KisameSharkBomb", "EnemyDamage",         55,    "Damage to monsters caught in the burst (most have 100 health).");
        KisameSharkBombPlayerDamage = c.Bind("KisameSharkBomb", "PlayerDamage",       30,    "Damage to other players caught in the burst when FriendlyFire is on (never you).");
        KisameSharkBombPropDamage = c.Bind("KisameSharkBomb", "PropDamage",           80,    "Damage to breakable objects caught in the burst.");
        KisameSharkBombForce    = c.Bind("KisameSharkBomb", "KnockbackForce",        18f,   "How hard the burst throws things back.");

        KisameSamehadaCharges        = c.Bind("KisameSamehada", "Charges",            1,     "Max charges.");
        KisameSamehadaRecharge       = c.Bind("KisameSamehada", "RechargeSeconds",    60f,   "Seconds for the charge to come back. Putting the sword away early doesn't give it back.");
        // DurationSeconds (30) is shorter than RechargeSeconds (60) by default, and the recharge
        // description says putting the sword away early does not give the charge back.
        KisameSamehadaDuration       = c.Bind("KisameSamehada", "DurationSeconds",    30f,   "How long you hold the sword.");
        KisameSamehadaReach          = c.Bind("KisameSamehada", "Reach",              3.4f,  "How far a swing reaches (meters).");
        KisameSamehadaArc            = c.Bind("KisameSamehada", "ArcDegrees",         150f,  "How wide a swing sweeps in front of you (degrees).");
        KisameSamehadaSwingSeconds   = c.Bind("KisameSamehada", "SecondsBetweenSwings", 0.6f, "Shortest time between two swings.");
        KisameSamehadaEnemyDamage    = c.Bind("KisameSamehada", "EnemyDamage",        22,    "Damage to each monster a swing hits.");
        KisameSamehadaPlayerDamage   = c.Bind("KisameSamehada", "PlayerDamage",       12, "Damage to each other player a swing hits when FriendlyFire is on (never you).");
        KisameSamehadaPropDamage     = c.Bind("KisameSamehada", "PropDamage",         45,    "Damage to each breakable object a swing hits.");
        KisameSamehadaForce          = c.Bind("KisameSamehada", "KnockbackForce",     8f,    "How hard a swing knocks things back.");
        // StealShare is a float fraction and MaxHealPerSwing an int cap. Going by the two
        // descriptions, a swing that hits two monsters for the default 22 each at a 0.5 share
        // heals 22. A swing that hits three would come to 33 and be held to 30.
        KisameSamehadaStealShare     = c.Bind("KisameSamehada", "StealShare",         0.5f,  "Share of the damage done to monsters and players that heals you (0.5 = half).");
        KisameSamehadaMaxHealPerSwing = c.Bind("KisameSamehada", "MaxHealPerSwing",      30,    "Most health one swing can give you.");

        KisameWaveCharges      = c.Bind("KisameExplodingWave", "Charges",        1,    "Max charges.");
        KisameWaveRecharge     = c.Bind("KisameExplodingWave", "RechargeSeconds", 45f, "Seconds for the charge to come back.");
        KisameWaveRange        = c.Bind("KisameExplodingWave", "Range",           16f, "How far the flood rolls in front of you (meters).");
        KisameWaveAngle        = c.Bind("KisameExplodingWave", "SpreadDegrees",   70f, "How wide the flood fans out in front of you (degrees).");
        // SecondsToFullRange is a time, not a speed. With the defaults the wave covers 16 m in 1.3
        // s, about 12.3 m per second, so lowering this number makes the wave faster.
        KisameWaveSeconds      = c.Bind("KisameExplodingWave", "SecondsToFullRange", 1.3f, "How long the wave takes to roll its full range.");
        KisameWaveEnemyDamage  = c.Bind("KisameExplodingWave", "EnemyDamage",    45,   "Damage to each monster the wave reaches.");
        KisameWavePlayerDamage = c.Bind("KisameExplodingWave", "PlayerDamage",   20,   "Damage to each other player the wave reaches when FriendlyFire is on (never you).");
        KisameWavePropDamage   = c.Bind("KisameExplodingWave", "PropDamage",     90,   "Damage to each breakable object the wave reaches.");
        KisameWaveForce        = c.Bind("KisameExplodingWave", "KnockbackForce", 22f,  "How hard the wave sweeps things away.");

        KisamePrisonCharges          = c.Bind("KisameWaterPrison", "Charges",                 1,   "Max charges.");
        KisamePrisonRecharge         = c.Bind("KisameWaterPrison", "RechargeSeconds",         40f, "Seconds for the charge to come back.");
        KisamePrisonRange            = c.Bind("KisameWaterPrison", "Range",                   30f, "How far away the monster you trap can be (meters).");
        KisamePrisonSeconds          = c.Bind("KisameWaterPrison", "Seconds",                 6f,  "How long the water holds it.");
        // Water Prison's damage is a float rate per second rather than an int per hit. With the
        // defaults, a monster held for the full 6 seconds takes 72. The player rate of 5 per
        // second comes to 30 over the same hold.
        KisamePrisonDamagePerSecond  = c.Bind("KisameWaterPrison", "DamagePerSecond",         12f, "Damage each second to a trapped monster.");
        KisamePrisonPlayerDamagePerSecond = c.Bind("KisameWaterPrison", "PlayerDamagePerSecond", 5f, "Damage each second to a trapped player (another player can only be trapped when FriendlyFire is on).");

        KisameSneakCharges  = c.Bind("KisameSharkSneak", "Charges",        1,     "Max charges.");
        KisameSneakRecharge = c.Bind("KisameSharkSneak", "RechargeSeconds", 60f,  "Seconds for the charge to come back.");
        KisameSneakDuration = c.Bind("KisameSharkSneak", "DurationSeconds", 20f,  "How long you can swim as a shark fin after casting.");
        KisameSneakSpeed    = c.Bind("KisameSharkSneak", "SpeedMultiplier", 3f,   "How much faster you move as a fin (3 = three times as fast).");
        // A bool entry. Its description says it only hides Shark Sneak from the spell list, and
        // the voice phrase bound above still casts it.
        KisameSneakSecret   = c.Bind("KisameSharkSneak", "Secret",         true,  "Hide Shark Sneak from the wand's spell list (it still works by voice).");
    }

    /// <summary>
    /// Binds the Konan Wand's name, four voice phrases and each spell's numbers, in the same order
    /// as the Kisame method: phrases first, then one section per spell.
    /// </summary>
    static void BindKonan(ConfigFile c) {
        KonanWandName          = c.Bind("KonanWand", "WandName", "Konan Wand", "Name shown in the shop and when holding the wand.");
        KonanShurikenPhrase    = c.Bind("Incantations", "KonanPaperShuriken", "PAPER SHURIKEN", "Konan Wand. Say 'paper shuriken'. Separate alternatives with |. Restart the game after changing.");
        KonanWingsPhrase       = c.Bind("Incantations", "KonanPaperWings", "PAPER WINGS | PAPER WING", "Konan Wand. Say 'paper wings' to fly; say it again while flying to fold them away. Restart the game after changing.");
        KonanDispersalPhrase   = c.Bind("Incantations", "KonanPaperDispersal", "PAPER DISPERSAL | PAPER SCATTER", "Konan Wand. Say 'paper dispersal' to scatter into paper; say it again to reform where the paper is. Restart the game after changing.");
        // The secret spell's phrase is bound like the others. Hiding it from the list is a
        // separate bool, KonanOceanSecret, bound further down.
        KonanOceanPhrase       = c.Bind("Incantations", "KonanPaperOcean", "PAPER OCEAN | SEA OF PAPER", "Secret Konan Wand spell. Say 'paper ocean'. Restart the game after changing.");

        KonanShurikenCharges   = c.Bind("KonanPaperShuriken", "Charges",           8,    "Max charges.");
        KonanShurikenRecharge  = c.Bind("KonanPaperShuriken", "RechargeSeconds",   2.5f, "Seconds for each used charge to come back.");
        KonanShurikenRange     = c.Bind("KonanPaperShuriken", "Range",             40f,  "How far away the shuriken can land (meters).");
        KonanShurikenRadius    = c.Bind("KonanPaperShuriken", "Radius",            1.6f, "Size of the area the shuriken cut where they land (meters), like Slice.");
        // Hits multiplies the per-cut damage below. With the defaults, one stream deals 3 × 13 =
        // 39 to a monster, 3 × 9 = 27 to another player and 3 × 25 = 75 to a breakable object.
        KonanShurikenHits      = c.Bind("KonanPaperShuriken", "Hits",              3,    "How many times the stream cuts what it lands on (a fraction of a second apart).");
        KonanShurikenEnemyDamage  = c.Bind("KonanPaperShuriken", "EnemyDamage",    13,   "Damage to monsters per cut (most have 100 health).");
        KonanShurikenPlayerDamage = c.Bind("KonanPaperShuriken", "PlayerDamage",   9,    "Damage per cut to other players when FriendlyFire is on (never you).");
        KonanShurikenPropDamage   = c.Bind("KonanPaperShuriken", "PropDamage",     25,   "Damage per cut to breakable objects.");
        KonanShurikenForce     = c.Bind("KonanPaperShuriken", "KnockbackForce",    4f,   "Knockback applied by each cut.");
        // An int that the description marks as looks only. It sets how many stars are drawn and
        // has no damage effect of its own.
        KonanShurikenStars     = c.Bind("KonanPaperShuriken", "Stars",             8,    "How many paper shuriken are drawn in the stream (looks only).");

        KonanWingsCharges      = c.Bind("KonanPaperWings", "Charges",             1,    "Max charges.");
        // The recharge description says folding the wings away early is free, unlike Samehada,
        // whose early put-away keeps the charge used.
        KonanWingsRecharge     = c.Bind("KonanPaperWings", "RechargeSeconds",     60f,  "Seconds for the charge to come back. Folding the wings away early is free.");
        KonanWingsDuration     = c.Bind("KonanPaperWings", "DurationSeconds",     30f,  "How long you can fly.");
        KonanWingsSpeed        = c.Bind("KonanPaperWings", "FlySpeed",            11f,  "Flying speed (meters per second). Fly where you look; jump goes up, crouch goes down.");
        KonanWingsClimb        = c.Bind("KonanPaperWings", "ClimbSpeed",          6f,   "Up/down speed while holding jump or crouch (meters per second).");
        // A bool entry. Its description ties the camera switch to flying with the wings only, not
        // to Paper Dispersal's flight.
        KonanWingsThirdPerson  = c.Bind("KonanPaperWings", "ThirdPersonCamera",   true, "Switch to the third-person view while flying, so you can see your wings.");

        KonanDispersalCharges  = c.Bind("KonanPaperDispersal", "Charges",          1,    "Max charges.");
        KonanDispersalRecharge = c.Bind("KonanPaperDispersal", "RechargeSeconds",  45f,  "Seconds for the charge to come back. Reforming early is free.");
        // MaxSeconds is a cap, not a fixed length. The description says you reform wherever the
        // paper cloud is when it runs out, and the recharge text says reforming earlier is free.
        KonanDispersalSeconds  = c.Bind("KonanPaperDispersal", "MaxSeconds",       12f,  "Longest you can stay scattered (you reform wherever the paper is when it runs out).");
        KonanDispersalSpeed    = c.Bind("KonanPaperDispersal", "FlySpeed",         14f,  "How fast the paper cloud flies (meters per second). It goes where you look; jump goes up, crouch goes down.");
        KonanDispersalClimb    = c.Bind("KonanPaperDispersal", "ClimbSpeed",       8f,   "Up/down speed of the paper cloud (meters per second).");

        KonanOceanCharges      = c.Bind("KonanPaperOcean", "Charges",             1,    "Max charges.");
        KonanOceanRecharge     = c.Bind("KonanPaperOcean", "RechargeSeconds",     180f, "Seconds for the charge to come back.");
        KonanOceanRadius       = c.Bind("KonanPaperOcean", "Radius",              14f,  "Size of the sea of paper tags around you (meters).");
        KonanOceanDuration     = c.Bind("KonanPaperOcean", "DurationSeconds",     8f,   "How long the tags keep going off.");
        // BlastsPerSecond is a float, so rates below one per second can be set. With the defaults,
        // 8 seconds at 6 per second comes to 48 tags.
        KonanOceanBlastsPerSecond = c.Bind("KonanPaperOcean", "BlastsPerSecond",  6f,   "How many tags go off each second.");
        KonanOceanBlastRadius  = c.Bind("KonanPaperOcean", "BlastRadius",         2.4f, "Size of each tag's explosion (meters).");
        // AimAtMonsters is a share from 0 to 1. At the default 0.55, about 26 of those 48 tags go
        // off under monsters, and the rest land anywhere within the 14 m sea.
        KonanOceanAimAtMonsters = c.Bind("KonanPaperOcean", "AimAtMonsters",      0.55f, "Share of the tags (0 to 1) that go off right under a monster instead of anywhere in the sea.");
        KonanOceanEnemyDamage  = c.Bind("KonanPaperOcean", "EnemyDamage",         22,   "Damage per explosion to monsters.");
        KonanOceanPlayerDamage = c.Bind("KonanPaperOcean", "PlayerDamage",        15,   "Damage per explosion to other players when FriendlyFire is on (never you).");
        KonanOceanPropDamage   = c.Bind("KonanPaperOcean", "PropDamage",          60,   "Damage per explosion to breakable objects.");
        KonanOceanSecret       = c.Bind("KonanPaperOcean", "Secret",              true, "Hide Paper Ocean from the wand's spell list (it still works by voice).");
    }

    /// <summary>
    /// Binds the Krillin Wand settings. Its name entry is saved under the key Name in section
    /// KrillinWand, not WandName as Kisame, Konan and Law use, and that exact key is where an
    /// existing value is looked up.
    /// </summary>
    static void BindKrillin(ConfigFile c) {
        KrillinWandName        = c.Bind("KrillinWand", "Name", "Krillin Wand", "The wand's name in game.");
        KrillinDiscPhrase      = c.Bind("Incantations", "KrillinDestructoDisc", "DESTRUCT O DISC | CUTTING DISC", "Krillin Wand spell. Separate alternatives with |. Restart the game after changing.");
        KrillinScatterPhrase   = c.Bind("Incantations", "KrillinScatteringBullet", "SCATTERING BULLET | SCATTER SHOT", "Krillin Wand spell. Separate alternatives with |. Restart the game after changing.");
        KrillinFlarePhrase     = c.Bind("Incantations", "KrillinSolarFlare", "SOLAR FLARE | BLINDING FLASH", "Krillin Wand spell. Separate alternatives with |. Restart the game after changing.");
        KrillinAfterimagePhrase = c.Bind("Incantations", "KrillinAfterimage", "AFTER IMAGE | AFTERIMAGE", "Krillin Wand spell. Separate alternatives with |. Restart the game after changing.");
        KrillinSwarmPhrase     = c.Bind("Incantations", "KrillinDiscSwarm", "DISC SWARM | SIX DISCS", "Secret Krillin Wand spell. Separate alternatives with |. Restart the game after changing.");

        KrillinDiscCharges     = c.Bind("KrillinDestructoDisc", "Charges",             2,     "Max charges.");
        KrillinDiscRecharge    = c.Bind("KrillinDestructoDisc", "RechargeSeconds",     20f,   "Seconds for each charge to come back.");
        // With the defaults, a disc that crosses its full 35 m Range at 22 m/s flies for about 1.6
        // seconds, and the description says a wall ends it sooner.
        KrillinDiscRange       = c.Bind("KrillinDestructoDisc", "Range",               35f,   "How far the disc flies (meters); walls stop it.");
        KrillinDiscSpeed       = c.Bind("KrillinDestructoDisc", "Speed",               22f,   "How fast the disc flies (meters per second).");
        // The description says Disc Swarm's discs use these damage numbers too. That is why the
        // KrillinDiscSwarm section has only charges, recharge, disc count, range and Secret, and
        // no damage entries of its own.
        KrillinDiscEnemyDamage = c.Bind("KrillinDestructoDisc", "EnemyDamage",         80,    "Damage to every monster the disc cuts through (Disc Swarm's discs too).");
        KrillinDiscPlayerDamage = c.Bind("KrillinDestructoDisc", "PlayerDamage",       30,    "Damage to other players it cuts (only with FriendlyFire).");
        KrillinDiscPropDamage  = c.Bind("KrillinDestructoDisc", "PropDamage",          200,   "Damage to breakable objects it cuts through.");

        KrillinScatterCharges      = c.Bind("KrillinScatteringBullet", "Charges",          1,     "Max charges.");
        KrillinScatterRecharge     = c.Bind("KrillinScatteringBullet", "RechargeSeconds",  35f,   "Seconds for the charge to come back.");
        KrillinScatterRange        = c.Bind("KrillinScatteringBullet", "Range",            30f,   "How far away the spot you aim at can be (meters).");
        // AreaRadius chooses which monsters get a bullet, and Bullets sets how many fall. By the
        // two descriptions, with 10 bullets and 4 monsters inside the 10 m area, each monster gets
        // one and the 6 spare bullets land around the spot.
        KrillinScatterArea         = c.Bind("KrillinScatteringBullet", "AreaRadius",       10f,   "Monsters within this distance of the spot each get a bullet (meters).");
        KrillinScatterBullets      = c.Bind("KrillinScatteringBullet", "Bullets",          10,    "How many bullets rain down. Spare ones land around the spot.");
        KrillinScatterBlastRadius  = c.Bind("KrillinScatteringBullet", "BulletBlastRadius", 2f,    "Size of each bullet's little blast (meters).");
        KrillinScatterEnemyDamage  = c.Bind("KrillinScatteringBullet", "EnemyDamage",      30,    "Damage from each bullet blast to monsters.");
        KrillinScatterPlayerDamage = c.Bind("KrillinScatteringBullet", "PlayerDamage",     10,    "Damage from each bullet blast to other players (only with FriendlyFire).");
        KrillinScatterPropDamage   = c.Bind("KrillinScatteringBullet", "PropDamage",       60,    "Damage from each bullet blast to breakable objects.");

        KrillinFlareCharges    = c.Bind("KrillinSolarFlare", "Charges",        1,     "Max charges.");
        KrillinFlareRecharge   = c.Bind("KrillinSolarFlare", "RechargeSeconds", 40f,   "Seconds for the charge to come back.");
        // Solar Flare has no damage entries. Radius and BlindSeconds are its whole effect, and the
        // description limits it to monsters that can see you.
        KrillinFlareRadius     = c.Bind("KrillinSolarFlare", "Radius",         12f,   "Monsters within this distance that can see you are blinded (meters).");
        KrillinFlareSeconds    = c.Bind("KrillinSolarFlare", "BlindSeconds",   6f,    "How long blinded monsters stand helpless.");

        KrillinAfterimageCharges = c.Bind("KrillinAfterimage", "Charges",         2,     "Max charges.");
        KrillinAfterimageRecharge = c.Bind("KrillinAfterimage", "RechargeSeconds", 30f,  "Seconds for each charge to come back.");
        KrillinAfterimageDash  = c.Bind("KrillinAfterimage", "DashDistance",      8f,    "How far you dash the way you're looking (meters).");
        // The afterimage lasts 6 seconds by default and lures monsters within 15 m of where it
        // stands. It is separate from the 8 m dash that carries you away from it.
        KrillinAfterimageSeconds = c.Bind("KrillinAfterimage", "AfterimageSeconds", 6f,   "How long the afterimage stays, drawing monsters.");
        KrillinAfterimageLure  = c.Bind("KrillinAfterimage", "LureRadius",        15f,   "Monsters within this distance of the afterimage go after it (meters).");

        KrillinSwarmCharges    = c.Bind("KrillinDiscSwarm", "Charges",        1,     "Max charges.");
        KrillinSwarmRecharge   = c.Bind("KrillinDiscSwarm", "RechargeSeconds", 140f,  "Seconds for the charge to come back.");
        // Per the description, with 6 discs and 2 monsters in sight, 2 discs go for those monsters
        // and the other 4 fan out ahead. Swarm's Range limits both how far the discs fly and how
        // far away a target can be.
        KrillinSwarmDiscs      = c.Bind("KrillinDiscSwarm", "Discs",          6,     "How many discs fly out. Each goes for a different monster you can see, the rest fan out ahead.");
        KrillinSwarmRange      = c.Bind("KrillinDiscSwarm", "Range",          35f,   "How far the discs fly and how far away monsters can be (meters).");
        KrillinSwarmSecret     = c.Bind("KrillinDiscSwarm", "Secret",         true,  "Hide Disc Swarm from the wand's spell list (it still works by voice).");
    }

    /// <summary>
    /// Binds the Kurapika Wand settings. Its name entry also uses the key Name. Holy Chain heals
    /// rather than harms, so its section has a Heal entry instead of damage. Dowsing Chain has no
    /// damage entries. Emperor Time has only an enemy damage entry.
    /// </summary>
    static void BindKurapika(ConfigFile c) {
        KurapikaWandName       = c.Bind("KurapikaWand", "Name", "Kurapika Wand", "The wand's name in game.");
        KurapikaJudgmentPhrase = c.Bind("Incantations", "KurapikaJudgmentChain", "JUDGMENT CHAIN | JUDGEMENT CHAIN", "Kurapika Wand spell. Separate alternatives with |. Restart the game after changing.");
        KurapikaJailPhrase     = c.Bind("Incantations", "KurapikaChainJail", "CHAIN JAIL | BINDING CHAIN", "Kurapika Wand spell. Separate alternatives with |. Restart the game after changing.");
        KurapikaHolyPhrase     = c.Bind("Incantations", "KurapikaHolyChain", "HOLY CHAIN | HEALING CHAIN", "Kurapika Wand spell. Separate alternatives with |. Restart the game after changing.");
        KurapikaDowsingPhrase  = c.Bind("Incantations", "KurapikaDowsingChain", "DOWSING CHAIN | SEEKING CHAIN", "Kurapika Wand spell. Separate alternatives with |. Restart the game after changing.");
        KurapikaEmperorPhrase  = c.Bind("Incantations", "KurapikaEmperorTime", "EMPEROR TIME | SCARLET EYES", "Secret Kurapika Wand spell. Separate alternatives with |. Restart the game after changing.");

        KurapikaJudgmentCharges = c.Bind("KurapikaJudgmentChain", "Charges", 2, "Max charges.");
        KurapikaJudgmentRecharge = c.Bind("KurapikaJudgmentChain", "RechargeSeconds", 20f, "Seconds for each charge to come back.");
        KurapikaJudgmentRange   = c.Bind("KurapikaJudgmentChain", "Range", 25f, "How far the chain reaches (meters).");
        KurapikaJudgmentEnemyDamage = c.Bind("KurapikaJudgmentChain", "EnemyDamage", 70, "Damage to the monster the spike strikes.");
        KurapikaJudgmentPlayerDamage = c.Bind("KurapikaJudgmentChain", "PlayerDamage", 25, "Damage to another player it strikes (only with FriendlyFire).");
        KurapikaJudgmentPropDamage = c.Bind("KurapikaJudgmentChain", "PropDamage", 100, "Damage to a breakable object it strikes.");

        KurapikaJailCharges     = c.Bind("KurapikaChainJail", "Charges", 1, "Max charges.");
        KurapikaJailRecharge    = c.Bind("KurapikaChainJail", "RechargeSeconds", 35f, "Seconds for the charge to come back.");
        KurapikaJailRange       = c.Bind("KurapikaChainJail", "Range", 25f, "How far away the monster can be (meters).");
        KurapikaJailSeconds     = c.Bind("KurapikaChainJail", "Seconds", 8f, "How long the chains hold the monster.");

        KurapikaHolyCharges     = c.Bind("KurapikaHolyChain", "Charges", 2, "Max charges.");
        KurapikaHolyRecharge    = c.Bind("KurapikaHolyChain", "RechargeSeconds", 35f, "Seconds for each charge to come back.");
        // Range only limits how far away the teammate can be. The description says casting while
        // not looking at a teammate heals yourself instead.
        KurapikaHolyRange       = c.Bind("KurapikaHolyChain", "Range", 25f, "How far away the teammate can be (meters). Not looking at one heals you.");
        KurapikaHolyHeal        = c.Bind("KurapikaHolyChain", "Heal", 50, "Health given back.");

        KurapikaDowsingCharges  = c.Bind("KurapikaDowsingChain", "Charges", 1, "Max charges.");
        KurapikaDowsingRecharge = c.Bind("KurapikaDowsingChain", "RechargeSeconds", 45f, "Seconds for the charge to come back.");
        KurapikaDowsingSeconds  = c.Bind("KurapikaDowsingChain", "Seconds", 15f, "How long the pendulum hangs from your hand.");
        // Dowsing Chain has no damage settings. LootRange chooses between pointing at the nearest
        // loot and, when nothing is in range, pointing toward the exit.
        KurapikaDowsingLootRange = c.Bind("KurapikaDowsingChain", "LootRange", 40f, "The pendulum points to the nearest loot within this distance (meters), or else toward the exit.");

        KurapikaEmperorCharges  = c.Bind("KurapikaEmperorTime", "Charges", 1, "Max charges.");
        KurapikaEmperorRecharge = c.Bind("KurapikaEmperorTime", "RechargeSeconds", 160f, "Seconds for the charge to come back.");
        KurapikaEmperorSeconds  = c.Bind("KurapikaEmperorTime", "Seconds", 15f, "How long it lasts.");
        // With the defaults, 15 seconds with a chain every 1.5 seconds gives room for about 10
        // strikes of 30 damage. Each struck monster is held for 1.5 seconds, the same as the
        // strike interval.
        KurapikaEmperorInterval = c.Bind("KurapikaEmperorTime", "StrikeEverySeconds", 1.5f, "How often a chain lashes out at a monster.");
        KurapikaEmperorRadius   = c.Bind("KurapikaEmperorTime", "Radius", 15f, "Chains reach monsters within this distance that you can see (meters).");
        KurapikaEmperorEnemyDamage = c.Bind("KurapikaEmperorTime", "EnemyDamage", 30, "Damage from each chain strike.");
        KurapikaEmperorBindSeconds = c.Bind("KurapikaEmperorTime", "BindSeconds", 1.5f, "How long each struck monster is held.");
        // HealPerSecond is an int, unlike the float per-second rates used elsewhere. At the
        // default 2 over the 15-second span, it comes to about 30 health.
        KurapikaEmperorHealPerSecond = c.Bind("KurapikaEmperorTime", "HealPerSecond", 2, "Health you get back each second meanwhile.");
        KurapikaEmperorSecret   = c.Bind("KurapikaEmperorTime", "Secret", true, "Hide Emperor Time from the wand's spell list (it still works by voice).");
    }

    /// <summary>
    /// Binds the Law Wand settings. Several recharge descriptions here tell players that a cast
    /// with nothing in reach gives the charge back. Bind only stores that sentence as the entry's
    /// help text.
    /// </summary>
    static void BindLaw(ConfigFile c) {
        LawWandName          = c.Bind("LawWand", "WandName", "Law Wand", "Name shown in the shop and when holding the wand.");
        LawShockPhrase       = c.Bind("Incantations", "LawCounterShock", "COUNTER SHOCK | SHOCK PALM", "Law Wand. Say 'counter shock'. Separate alternatives with |. Restart the game after changing.");
        LawTaktPhrase        = c.Bind("Incantations", "LawTakt", "ROOM TAKT | TAKT THROW", "Law Wand. Say 'room takt' (or 'takt throw'). Restart the game after changing.");
        LawShamblesPhrase    = c.Bind("Incantations", "LawShambles", "SHAMBLES | ROOM SHAMBLES", "Law Wand. Say 'shambles'. Restart the game after changing.");
        LawScanPhrase        = c.Bind("Incantations", "LawScan", "ROOM SCAN | SCAN THE ROOM", "Law Wand. Say 'room scan'. Restart the game after changing.");
        LawGammaPhrase       = c.Bind("Incantations", "LawGammaKnife", "GAMMA KNIFE | GAMMA BLADE", "Secret Law Wand spell. Say 'gamma knife'. Restart the game after changing.");

        LawShockCharges      = c.Bind("LawCounterShock", "Charges",        2,    "Max charges.");
        // Counter Shock's description says monsters it hits are also stunned, and this spell's
        // knockback key is Force, not KnockbackForce.
        LawShockRecharge     = c.Bind("LawCounterShock", "RechargeSeconds", 18f, "Seconds for each used charge to come back. Nothing within reach gives the charge back.");
        LawShockReach        = c.Bind("LawCounterShock", "Reach",          4.5f, "How far your palm reaches (meters).");
        LawShockRadius       = c.Bind("LawCounterShock", "Radius",         1.6f, "Size of the shock where your palm lands (meters).");
        LawShockEnemyDamage  = c.Bind("LawCounterShock", "EnemyDamage",    70,   "Damage to monsters in the shock (also stuns).");
        LawShockPlayerDamage = c.Bind("LawCounterShock", "PlayerDamage",   25,   "Damage to other players in the shock when FriendlyFire is on.");
        LawShockPropDamage   = c.Bind("LawCounterShock", "PropDamage",     150,  "Damage to breakable objects in the shock.");
        // Saved under the key Force, not the KnockbackForce key the other wands use, so a value
        // set in the file must use this exact key.
        LawShockForce        = c.Bind("LawCounterShock", "Force",          10f,  "How hard the shock throws what it hits.");

        LawTaktCharges       = c.Bind("LawTakt", "Charges",        1,    "Max charges.");
        LawTaktRecharge      = c.Bind("LawTakt", "RechargeSeconds", 35f, "Seconds for the charge to come back. Nothing to lift gives the charge back.");
        LawTaktRadius        = c.Bind("LawTakt", "Radius",         8f,   "Size of the blue room around you; monsters and loose objects inside are lifted (meters).");
        LawTaktLiftSeconds   = c.Bind("LawTakt", "LiftSeconds",    0.9f, "How long everything floats before it's thrown.");
        // By the description, LiftHeight is an upper limit that a low ceiling can shorten.
        // LiftSeconds is how long things hang there before the throw.
        LawTaktLiftHeight    = c.Bind("LawTakt", "LiftHeight",     1.8f, "How high it floats (meters; less under a low ceiling).");
        // ThrowDistance applies to monsters and ObjectSpeed to loose objects, so the two kinds are
        // thrown by different rules: a distance for one and a speed for the other.
        LawTaktThrowDistance = c.Bind("LawTakt", "ThrowDistance",  9f,   "How far monsters are thrown the way you look (meters; they always land on the floor).");
        LawTaktEnemyDamage   = c.Bind("LawTakt", "EnemyDamage",    45,   "Damage to each monster when it lands (also stuns).");
        LawTaktObjectSpeed   = c.Bind("LawTakt", "ObjectSpeed",    14f,  "How fast loose objects are flung (meters per second). Breakables that slam into walls shatter.");
        // One int shared by both kinds. By the description, with the default 12, a cast that finds
        // 5 monsters can lift at most 7 objects alongside them.
        LawTaktMaxThings     = c.Bind("LawTakt", "MaxThings",      12, "The most monsters plus objects one cast can lift.");

        LawShamblesCharges   = c.Bind("LawShambles", "Charges",        2,    "Max charges.");
        LawShamblesRecharge  = c.Bind("LawShambles", "RechargeSeconds", 30f, "Seconds for each used charge to come back. Nothing to swap with gives the charge back.");
        // Shambles' range is a straight line of sight, per its description, while Room Scan below
        // sees through walls.
        LawShamblesRange     = c.Bind("LawShambles", "Range",          30f,  "How far away the monster, player or object you swap with can be (meters; not through walls).");

        LawScanCharges       = c.Bind("LawScan", "Charges",        1,    "Max charges.");
        LawScanRecharge      = c.Bind("LawScan", "RechargeSeconds", 45f, "Seconds for the charge to come back.");
        LawScanRadius        = c.Bind("LawScan", "Radius",         18f,  "Size of the scanning dome (meters). It sees through walls.");
        // Seconds is how long monsters stay marked for every player. The description says loot
        // inside shows its value the way the game already does.
        LawScanSeconds       = c.Bind("LawScan", "Seconds",        10f,  "How long monsters inside stay shown through walls for everyone (loot shows its value as the game does).");

        LawGammaCharges      = c.Bind("LawGammaKnife", "Charges",        1,    "Max charges.");
        LawGammaRecharge     = c.Bind("LawGammaKnife", "RechargeSeconds", 120f, "Seconds for the charge to come back. No target gives the charge back.");
        LawGammaRange        = c.Bind("LawGammaKnife", "Range",          20f,  "How far the blade reaches (meters).");
        // The default 130 is above the 100 health that the Shark Bomb and Paper Shuriken
        // descriptions give for most monsters. The description says it is dealt after a short
        // delay.
        LawGammaEnemyDamage  = c.Bind("LawGammaKnife", "EnemyDamage",    130,  "Damage to the monster, dealt from inside after a moment.");
        LawGammaPlayerDamage = c.Bind("LawGammaKnife", "PlayerDamage",   40,   "Damage to another player when FriendlyFire is on.");
        // HoldSeconds is the delay before that damage lands, and the target is held still
        // meanwhile.
        LawGammaHoldSeconds  = c.Bind("LawGammaKnife", "HoldSeconds",    1.5f, "How long the monster is held still while the blade works inside it.");
        LawGammaSecret       = c.Bind("LawGammaKnife", "Secret",         true,  "Hide Gamma Knife from the wand's spell list (it still works by voice).");
    }

    /// <summary>
    /// Binds three bool switches under Look. Each one chooses between the game's own shading,
    /// effects or creatures and the mod's own. Only GameShading's description asks for a restart
    /// after a change.
    /// </summary>
    static void BindLook(ConfigFile c) {
        GameShading  = c.Bind("Look", "GameShading",  true, "Draw the mod's summons and objects with the game's own shading (its pixel-snapped retro look and the rooms' lighting) instead of plain smooth shading. Restart the game after changing.");
        GameEffects  = c.Bind("Look", "GameEffects",  true, "Use the game's own smoke puffs when things are summoned or vanish, instead of the mod's.");
        // The description names two substitutions: Jiraiya's toad becomes the game's frog, and
        // Deidara's clay spiders become the game's clay spider. Summons with no match in the game
        // keep the mod's own look.
        GameCreatures = c.Bind("Look", "GameCreatures", true, "Summons that have a match among the game's own creatures use that creature, with its animations: Jiraiya's giant toad is the game's frog, and Deidara's clay spiders are the game's spider made of clay.");
    }
}
}
