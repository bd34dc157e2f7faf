/*
 * Registers the settings for the Deidara, Gaara, Hashirama, Hidan and Hiruzen wands, one private
 * method per wand. Each method takes a BepInEx ConfigFile and stores the ConfigEntry returned by
 * every Bind call in a static member of the partial class Cfg. Bind looks up its section and key
 * in the file and writes the default and description there when the key is absent, so the stored
 * entry carries whatever value the user has saved. Spoken phrases for all five wands share one
 * Incantations section, while each spell's numbers get a section of their own. The methods depend
 * only on the ConfigFile passed in, so their order relative to each other does not matter, but
 * each must run before anything reads the members it assigns.
 */
using BepInEx.Configuration;

namespace JujutsuWand
{
    internal static partial class Cfg
    {
        /// <summary>
        /// Binds the Deidara Wand's name, its four spell phrases and the tuning for C1, ClayBird,
        /// C3 and C0. Every member assigned here stays unset until this method has run against the
        /// config file.
        /// </summary>
        private static void BindDeidara(ConfigFile c)
        {
            // The wand name lives in a section named after the wand rather than in Incantations,
            // so renaming the wand and rewording its spells are separate edits in the file.
            DeidaraWandName = c.Bind("DeidaraWand", "WandName", "Deidara Wand",
                "Name shown in the shop and when holding the wand.");

            // Phrases go in the shared Incantations section, where a section and key pair names
            // one entry. Each wand therefore needs keys that no other wand uses. The defaults
            // spell letters and digits the way the description says speech hears them, e.g. C1 as
            // SEE ONE.
            C1Phrase        = c.Bind("Incantations", "C1", "SEE ONE",
                "Deidara Wand. Say 'C1' (it's heard as 'see one'). Separate alternatives with |. Restart the game after changing.");
            ClayBirdPhrase  = c.Bind("Incantations", "ClayBird", "CLAY BIRD",
                "Deidara Wand. Say 'clay bird'. Restart the game after changing.");
            C3Phrase        = c.Bind("Incantations", "C3", "SEE THREE",
                "Deidara Wand. Say 'C3' (it's heard as 'see three'). Restart the game after changing.");
            C0Phrase        = c.Bind("Incantations", "C0", "SEE ZERO",
                "Deidara Wand. Say 'C0' (it's heard as 'see zero'). Restart the game after changing.");

            // C1 - creatures that blow up.
            C1Charges       = c.Bind("C1", "Charges", 3,
                "Max charges.");
            // The literal's type picks Bind's generic argument. 15f makes a float entry and the 3
            // above makes an int entry, so dropping the f here would change the entry's type and
            // how the file value is parsed.
            C1Recharge      = c.Bind("C1", "RechargeSeconds", 15f,
                "Seconds for each used charge to come back.");
            // No acceptable-value range is passed to Bind, so the 1-10 in the description is not
            // applied by the entry itself, and any integer the user writes is read back as is.
            C1Bombs         = c.Bind("C1", "Creatures", 5,
                "How many little clay birds and spiders you throw (1-10).");
            C1Range         = c.Bind("C1", "Range", 25f,
                "They go after monsters (or, with no monsters around, breakable objects) within this distance of you (meters).");
            C1Speed         = c.Bind("C1", "Speed", 9f,
                "How fast they move (meters per second).");
            // At the defaults a creature moving 9 m/s for a 6 s fuse could cover 54 m, more than
            // twice the 25 m Range, so distance alone does not end a creature before its fuse.
            C1MaxSeconds    = c.Bind("C1", "FuseSeconds", 6f,
                "Each one explodes after this long even if it hasn't reached anything.");
            C1BlastRadius   = c.Bind("C1", "BlastRadius", 2.5f,
                "Size of each explosion (meters).");
            C1EnemyDamage   = c.Bind("C1", "EnemyDamage", 35,
                "Damage to monsters in each explosion.");
            // Each damaging spell splits its damage into three entries: monsters, other players
            // and breakable objects. The same split recurs for C3, C0 and most spells further
            // down, so a new spell is expected to bind all three.
            C1PlayerDamage  = c.Bind("C1", "PlayerDamage", 15,
                "Damage to other players in each explosion when FriendlyFire is on (never you).");
            C1PropDamage    = c.Bind("C1", "PropDamage", 60,
                "Damage to breakable objects in each explosion.");

            // ClayBird - fly.
            ClayBirdCharges   = c.Bind("ClayBird", "Charges", 1,
                "Max charges.");
            ClayBirdRecharge  = c.Bind("ClayBird", "RechargeSeconds", 90f,
                "Seconds for the charge to come back.");
            // At the defaults the ride lasts 60 s and the charge takes 90 s to return, both at 12
            // m/s flying and 7 m/s climbing.
            ClayBirdDuration  = c.Bind("ClayBird", "DurationSeconds", 60f,
                "How long you can ride the clay bird.");
            ClayBirdSpeed     = c.Bind("ClayBird", "FlySpeed", 12f,
                "Flying speed (meters per second).");
            ClayBirdClimb     = c.Bind("ClayBird", "ClimbSpeed", 7f,
                "How fast jump/crouch take you up and down (meters per second).");
            // A bool default makes this a bool entry, written in the file as true or false.
            ClayBirdThirdPerson = c.Bind("ClayBird", "ThirdPersonCamera", true,
                "Switch to the third-person camera while riding, so you can see the bird under you.");

            // C3 - statue that falls.
            C3Charges       = c.Bind("C3", "Charges", 1,
                "Max charges.");
            C3Recharge      = c.Bind("C3", "RechargeSeconds", 60f,
                "Seconds for the charge to come back.");
            C3Range         = c.Bind("C3", "Range", 40f,
                "How far away the statue can land (meters).");
            // At the defaults the statue can land up to 40 m away, falls for 1.2 s, then blasts a
            // 9 m radius. C3 is the only Deidara spell with a separate fall delay before its
            // damage.
            C3FallSeconds   = c.Bind("C3", "FallSeconds", 1.2f,
                "How long the statue takes to fall before it explodes.");
            C3BlastRadius   = c.Bind("C3", "BlastRadius", 9f,
                "Size of the explosion (meters).");
            C3EnemyDamage   = c.Bind("C3", "EnemyDamage", 150,
                "Damage to monsters in the explosion.");
            C3PlayerDamage  = c.Bind("C3", "PlayerDamage", 40,
                "Damage to other players in the explosion when FriendlyFire is on (never you).");
            C3PropDamage    = c.Bind("C3", "PropDamage", 200,
                "Damage to breakable objects in the explosion.");

            // C0 - self blast.
            C0Charges        = c.Bind("C0", "Charges", 1,
                "Max charges.");
            C0Recharge       = c.Bind("C0", "RechargeSeconds", 300f,
                "Seconds for the charge to come back.");
            // C0's timeline at the defaults is 2 s of spreading cracks, then the blast, then 1.5 s
            // vanished, so 3.5 s pass from casting to re-forming.
            C0ChargeSeconds  = c.Bind("C0", "ChargeSeconds", 2f,
                "How long the cracks spread over your body before the blast.");
            C0HiddenSeconds  = c.Bind("C0", "VanishedSeconds", 1.5f,
                "How long you're gone after the blast before you re-form.");
            // The 25 m blast is ten times C1's 2.5 m blast, and its 400 monster damage is the
            // largest EnemyDamage default in this method.
            C0BlastRadius    = c.Bind("C0", "BlastRadius", 25f,
                "Size of the blast (meters).");
            C0EnemyDamage    = c.Bind("C0", "EnemyDamage", 400,
                "Damage to monsters in the blast.");
            C0PlayerDamage   = c.Bind("C0", "PlayerDamage", 60,
                "Damage to other players in the blast when FriendlyFire is on. You're never hurt.");
            C0PropDamage     = c.Bind("C0", "PropDamage", 500,
                "Damage to breakable objects in the blast.");
        }

        /// <summary>
        /// Binds the Gaara Wand's name, four phrases and the tuning for SandCoffin, ShieldOfSand,
        /// SandCloud and SandTsunami, following the same Bind pattern as the Deidara method.
        /// </summary>
        private static void BindGaara(ConfigFile c)
        {
            GaaraWandName = c.Bind("GaaraWand", "WandName", "Gaara Wand",
                "Name shown in the shop and when holding the wand.");

            SandCoffinPhrase   = c.Bind("Incantations", "SandCoffin", "SAND COFFIN",
                "Gaara Wand. Say 'sand coffin' while aiming at a monster or object. Restart the game after changing.");
            // The default holds two alternatives joined by a bar with spaces around it. The
            // description asks users to follow the same format when they add their own.
            SandShieldPhrase   = c.Bind("Incantations", "ShieldOfSand", "SHIELD OF SAND | SAND SHIELD",
                "Gaara Wand. Say 'shield of sand' (or 'sand shield'). Separate alternatives with |. Restart the game after changing.");
            SandCloudPhrase    = c.Bind("Incantations", "SandCloud", "SAND CLOUD",
                "Gaara Wand. Say 'sand cloud'. Restart the game after changing.");
            SandTsunamiPhrase  = c.Bind("Incantations", "SandTsunami", "SAND TSUNAMI",
                "Gaara Wand. Say 'sand tsunami'. Restart the game after changing.");

            // SandCoffin
            SandCoffinCharges       = c.Bind("SandCoffin", "Charges", 2,
                "Max charges.");
            SandCoffinRecharge      = c.Bind("SandCoffin", "RechargeSeconds", 20f,
                "Seconds for each used charge to come back. Missing gives the charge back.");
            SandCoffinRange         = c.Bind("SandCoffin", "Range", 30f,
                "How far away the monster or object under your crosshair can be (meters).");
            // The defaults fit 8 squeeze intervals of 0.75 s into a 6 s hold. At 10 damage per
            // squeeze that is 80, plus the 30 final squeeze, against the roughly 100 health the
            // CrushDamage description cites.
            SandCoffinSeconds       = c.Bind("SandCoffin", "HoldSeconds", 6f,
                "How long the sand holds a monster (or another player) before the final squeeze.");
            SandCoffinCrushInterval = c.Bind("SandCoffin", "CrushIntervalSeconds", 0.75f,
                "Seconds between squeezes while the sand holds the target.");
            // Coffin damage comes in three kinds: CrushDamage and PropDamage apply each squeeze,
            // FinalDamage only once at the end, and PlayerDamage only with FriendlyFire on.
            SandCoffinCrushDamage   = c.Bind("SandCoffin", "CrushDamage", 10,
                "Damage to the monster each squeeze (monsters have ~100 health).");
            SandCoffinFinalDamage   = c.Bind("SandCoffin", "FinalDamage", 30,
                "Damage of the final squeeze when the coffin ends.");
            SandCoffinPlayerDamage  = c.Bind("SandCoffin", "PlayerDamage", 8,
                "Damage to another player each squeeze when FriendlyFire is on (never you).");
            SandCoffinPropDamage    = c.Bind("SandCoffin", "PropDamage", 25,
                "Damage to a wrapped object each squeeze (until it breaks).");

            // ShieldOfSand
            SandShieldCharges     = c.Bind("ShieldOfSand", "Charges", 1,
                "Max charges.");
            SandShieldRecharge    = c.Bind("ShieldOfSand", "RechargeSeconds", 60f,
                "Seconds for the charge to come back.");
            SandShieldDuration    = c.Bind("ShieldOfSand", "DurationSeconds", 20f,
                "How long the sand guards you.");
            // The radius is a distance from you, in meters, and the push is a separate float
            // force. Damage per throw-back is an int, like every other damage entry bound here.
            SandShieldRadius      = c.Bind("ShieldOfSand", "Radius", 3f,
                "Monsters that come this close get blocked and thrown back (meters).");
            SandShieldDamage      = c.Bind("ShieldOfSand", "Damage", 5,
                "Damage to a monster each time the sand throws it back (also stuns).");
            SandShieldPushForce   = c.Bind("ShieldOfSand", "PushForce", 25f,
                "How hard the sand throws monsters back.");
            // A bool entry: while true the shield blocks every hit for its whole 20 s default
            // duration.
            SandShieldBlocksDamage = c.Bind("ShieldOfSand", "BlocksAllDamage", true,
                "While the shield lasts you can't be hurt at all (the sand catches every hit).");

            // SandCloud
            SandCloudCharges      = c.Bind("SandCloud", "Charges", 1,
                "Max charges.");
            SandCloudRecharge     = c.Bind("SandCloud", "RechargeSeconds", 90f,
                "Seconds for the charge to come back.");
            // The cloud mirrors ClayBird's entries one for one (charges, recharge, duration, fly
            // and climb speed, camera), differing only in the 10 m/s default flying speed.
            SandCloudDuration     = c.Bind("SandCloud", "DurationSeconds", 60f,
                "How long you can ride the cloud of sand.");
            SandCloudSpeed        = c.Bind("SandCloud", "FlySpeed", 10f,
                "Flying speed (meters per second).");
            SandCloudClimb        = c.Bind("SandCloud", "ClimbSpeed", 7f,
                "How fast jump/crouch take you up and down (meters per second).");
            SandCloudThirdPerson  = c.Bind("SandCloud", "ThirdPersonCamera", true,
                "Switch to the third-person camera while riding, so you can see the cloud under you.");

            // SandTsunami
            SandTsunamiCharges      = c.Bind("SandTsunami", "Charges", 1,
                "Max charges.");
            SandTsunamiRecharge     = c.Bind("SandTsunami", "RechargeSeconds", 60f,
                "Seconds for the charge to come back.");
            // At the defaults a 30 m wave rolled over 2.5 s averages 12 m/s. Length and Width are
            // the full-size values the descriptions say walls and corridors can cut down.
            SandTsunamiLength       = c.Bind("SandTsunami", "Length", 30f,
                "How far the wave rolls (meters). It stops at walls.");
            SandTsunamiWidth        = c.Bind("SandTsunami", "Width", 9f,
                "How wide the wave is (meters). It's narrower in corridors.");
            SandTsunamiSeconds      = c.Bind("SandTsunami", "TravelSeconds", 2.5f,
                "How long the wave takes to roll its full length.");
            SandTsunamiEnemyDamage  = c.Bind("SandTsunami", "EnemyDamage", 60,
                "Damage to each monster the wave rolls over.");
            SandTsunamiPlayerDamage = c.Bind("SandTsunami", "PlayerDamage", 20,
                "Damage to other players it rolls over when FriendlyFire is on (never you).");
            SandTsunamiPropDamage   = c.Bind("SandTsunami", "PropDamage", 80,
                "Damage to breakable objects it rolls over.");
            // BurySeconds is separate from KnockbackForce, so a monster the wave rolls over is
            // both thrown and held for 3 s at the defaults.
            SandTsunamiBurySeconds  = c.Bind("SandTsunami", "BurySeconds", 3f,
                "Monsters the wave rolls over are buried (can't move) for this long.");
            SandTsunamiForce        = c.Bind("SandTsunami", "KnockbackForce", 15f,
                "How hard the wave throws what it rolls over.");
        }

        /// <summary>
        /// Binds the Hashirama Wand's name, phrases and spell tuning, one Bind call per line.
        /// Section names carry a Hashirama prefix and match the phrase keys in Incantations, so a
        /// spell's phrase and its numbers share a name.
        /// </summary>
        private static void BindHashirama(ConfigFile c)
        {
            HashiramaWandName         = c.Bind("HashiramaWand", "WandName", "Hashirama Wand", "Name shown in the shop and when holding the wand.");
            HashiramaDragonPhrase     = c.Bind("Incantations", "HashiramaWoodDragon", "WOOD DRAGON", "Hashirama Wand. Say 'wood dragon' while aiming at a monster. Separate alternatives with |. Restart the game after changing.");
            HashiramaForestPhrase     = c.Bind("Incantations", "HashiramaDeepForest", "DEEP FOREST", "Hashirama Wand. Say 'deep forest' while aiming where the forest should grow. Restart the game after changing.");
            // Three alternatives, including the plural GATES OF GOD and the short GATE OF GOD, so
            // any one heard phrase matches.
            HashiramaGatePhrase       = c.Bind("Incantations", "HashiramaGateOfGod", "SAGE ART GATE OF GOD | GATE OF GOD | GATES OF GOD", "Hashirama Wand. Say 'sage art: gate of god' (or just 'gate of god'). Restart the game after changing.");
            HashiramaHandsPhrase      = c.Bind("Incantations", "HashiramaThousandHands", "THOUSAND HANDS", "Hashirama Wand. Say 'thousand hands'. Restart the game after changing.");

            HashiramaDragonCharges    = c.Bind("HashiramaWoodDragon", "Charges", 1, "Max charges.");
            HashiramaDragonRecharge   = c.Bind("HashiramaWoodDragon", "RechargeSeconds", 45f, "Seconds for the charge to come back.");
            HashiramaDragonRange      = c.Bind("HashiramaWoodDragon", "Range", 30f, "How far away the monster you aim at can be (meters).");
            HashiramaDragonSeconds    = c.Bind("HashiramaWoodDragon", "HoldSeconds", 6f, "How long the dragon holds and drains it.");
            // Drain is a float per second, unlike the int per-hit damage elsewhere. At the
            // defaults 18 per second over a 6 s hold drains 108 from a monster.
            HashiramaDragonDps        = c.Bind("HashiramaWoodDragon", "DamagePerSecond", 18f, "Health drained from a monster each second (most have 100).");
            HashiramaDragonPlayerDps  = c.Bind("HashiramaWoodDragon", "PlayerDamagePerSecond", 8f, "Health drained from another player each second when FriendlyFire is on (never you).");
            // HealShare is a fraction of the drained health. With the defaults, 0.5 of the 108
            // drained from a monster heals 54, and 0 turns healing off.
            HashiramaDragonHeal       = c.Bind("HashiramaWoodDragon", "HealShare", 0.5f, "Part of the drained health that heals you (0.5 = half, 0 = none).");

            HashiramaForestCharges    = c.Bind("HashiramaDeepForest", "Charges", 1, "Max charges.");
            HashiramaForestRecharge   = c.Bind("HashiramaDeepForest", "RechargeSeconds", 60f, "Seconds for the charge to come back.");
            HashiramaForestRange      = c.Bind("HashiramaDeepForest", "Range", 22f, "How far away the middle of the forest can be (where you aim; meters).");
            HashiramaForestRadius     = c.Bind("HashiramaDeepForest", "Radius", 9f, "How far the forest spreads from its middle (meters).");
            // Trees is an int cap, not an exact count, and Radius is measured from the aimed
            // middle, which Range limits to 22 m from you.
            HashiramaForestTrees      = c.Bind("HashiramaDeepForest", "Trees", 12, "Most trees that grow (fewer where there's no room).");
            HashiramaForestSeconds    = c.Bind("HashiramaDeepForest", "DurationSeconds", 20f, "How long the trees stand before sinking back into the floor.");
            HashiramaForestTangleSeconds = c.Bind("HashiramaDeepForest", "TangleSeconds", 5f, "How long monsters inside the forest are held by the branches.");
            HashiramaForestTangleDamage  = c.Bind("HashiramaDeepForest", "TangleDamage", 15, "Damage to each monster the branches catch.");
            // A bool marked host only in its description; it decides whether the trees block
            // movement or are scenery.
            HashiramaForestBlocks        = c.Bind("HashiramaDeepForest", "TreesBlockPaths", true, "Host only. The trees are solid and monsters walk around them. Turn off to make them scenery you can walk through.");

            HashiramaGateCharges      = c.Bind("HashiramaGateOfGod", "Charges", 1, "Max charges.");
            HashiramaGateRecharge     = c.Bind("HashiramaGateOfGod", "RechargeSeconds", 50f, "Seconds for the charge to come back.");
            // Gates is an int count and Length a float distance. No entry is bound for the row's
            // width, which the description gives as a fixed figure.
            HashiramaGateCount        = c.Bind("HashiramaGateOfGod", "Gates", 5, "How many gates slam down in the row.");
            HashiramaGateLength       = c.Bind("HashiramaGateOfGod", "Length", 14f, "How far in front of you the row of gates reaches (meters). It's about 5 m wide.");
            // PinSeconds covers everything under the gates, and PlayerDamage's description says
            // players are pinned as well as damaged.
            HashiramaGatePinSeconds   = c.Bind("HashiramaGateOfGod", "PinSeconds", 6f, "How long everything under the gates stays pinned to the floor.");
            HashiramaGateEnemyDamage  = c.Bind("HashiramaGateOfGod", "EnemyDamage", 35, "Damage to each monster a gate lands on.");
            HashiramaGatePlayerDamage = c.Bind("HashiramaGateOfGod", "PlayerDamage", 20, "Damage to other players under the gates when FriendlyFire is on (never you). They're pinned too.");
            HashiramaGatePropDamage   = c.Bind("HashiramaGateOfGod", "PropDamage", 80, "Damage to breakable objects under the gates.");

            HashiramaHandsCharges     = c.Bind("HashiramaThousandHands", "Charges", 1, "Max charges.");
            HashiramaHandsRecharge    = c.Bind("HashiramaThousandHands", "RechargeSeconds", 150f, "Seconds for the charge to come back.");
            HashiramaHandsDuration    = c.Bind("HashiramaThousandHands", "DurationSeconds", 8f, "How long the statue stays and strikes.");
            HashiramaHandsRadius      = c.Bind("HashiramaThousandHands", "Radius", 22f, "Monsters within this distance of you get struck (meters).");
            // At the defaults, 8 s divided by 0.35 s gives about 22 strike intervals. At 2 palms
            // per strike that is roughly 45 palm drops, each smashing a 2.5 m area.
            HashiramaHandsInterval    = c.Bind("HashiramaThousandHands", "StrikeIntervalSeconds", 0.35f, "Seconds between strikes. Each strike brings down several palms at once.");
            HashiramaHandsPalms       = c.Bind("HashiramaThousandHands", "PalmsPerStrike", 2, "Palms that come down together on each strike (on different monsters when there are several).");
            HashiramaHandsPalmRadius  = c.Bind("HashiramaThousandHands", "PalmRadius", 2.5f, "Size of the area each palm smashes (meters).");
            HashiramaHandsEnemyDamage = c.Bind("HashiramaThousandHands", "EnemyDamage", 50, "Damage per palm to monsters. Also stuns and knocks down.");
            HashiramaHandsPlayerDamage= c.Bind("HashiramaThousandHands", "PlayerDamage", 25, "Damage per palm to other players when FriendlyFire is on (never you).");
            HashiramaHandsPropDamage  = c.Bind("HashiramaThousandHands", "PropDamage", 100, "Damage per palm to breakable objects.");
        }

        /// <summary>
        /// Binds the Hidan Wand's name, five phrases and the tuning for ScytheThrow, JashinRitual,
        /// Immortality, CutSelf and the Baker spell, following the same Bind pattern as the other
        /// wands.
        /// </summary>
        private static void BindHidan(ConfigFile c) {
            HidanWandName = c.Bind("HidanWand", "WandName", "Hidan Wand", "Name shown in the shop and when holding the wand.");
            HidanScythePhrase = c.Bind("Incantations", "HidanScytheThrow", "SCYTHE THROW | THROW SCYTHE",
                "Hidan Wand. Say 'scythe throw'. Separate alternatives with |. Restart the game after changing.");
            // The default alternatives are spellings chosen for speech recognition, as the
            // description explains, plus a one-word RITUAL fallback. Each is separated by a bar.
            HidanRitualPhrase = c.Bind("Incantations", "HidanJashinRitual", "JAH SHIN RITUAL | JASSIN RITUAL | RITUAL",
                "Hidan Wand. Say 'jashin ritual' while aiming at a monster ('jashin' isn't in the speech dictionary, so it's heard as JAH SHIN; just 'ritual' works too). Restart the game after changing.");
            HidanImmortalityPhrase = c.Bind("Incantations", "HidanImmortality", "IMMORTALITY | IMMORTAL",
                "Hidan Wand. Say 'immortality'. Restart the game after changing.");
            HidanCutPhrase = c.Bind("Incantations", "HidanCutSelf", "CUT SELF | CUT MYSELF",
                "Hidan Wand. Say 'cut self'. Restart the game after changing.");
            // Baker's phrase is bound like any other; its tie to Immortality is stated only in the
            // descriptions.
            HidanBakerPhrase = c.Bind("Incantations", "HidanBaker", "BAKER",
                "Secret Hidan Wand spell. Say 'baker' while Immortality is on. Restart the game after changing.");

            HidanScytheCharges = c.Bind("HidanScytheThrow", "Charges", 2, "Max charges.");
            HidanScytheRecharge = c.Bind("HidanScytheThrow", "RechargeSeconds", 12f, "Seconds for each used charge to come back.");
            // At the defaults a 4.5 m loop radius reaches 9 m ahead, and the scythe completes the
            // loop in 1.3 s.
            HidanScytheRadius = c.Bind("HidanScytheThrow", "LoopRadius", 4.5f,
                "The scythe flies a loop in front of you: this is the loop's radius, so it reaches twice as far ahead (meters). Walls make it smaller.");
            HidanScytheSeconds = c.Bind("HidanScytheThrow", "LoopSeconds", 1.3f, "How long the scythe takes to fly its loop and come back.");
            HidanScytheEnemyDamage = c.Bind("HidanScytheThrow", "EnemyDamage", 45, "Damage to each monster the scythe passes through (most have 100 health).");
            HidanScythePlayerDamage = c.Bind("HidanScytheThrow", "PlayerDamage", 25,
                "Damage to other players it passes through when FriendlyFire is on (never you).");
            HidanScythePropDamage = c.Bind("HidanScytheThrow", "PropDamage", 60, "Damage to breakable objects.");
            HidanScytheForce = c.Bind("HidanScytheThrow", "KnockbackForce", 9f, "How hard the scythe knocks things away.");

            HidanRitualCharges = c.Bind("HidanJashinRitual", "Charges", 1, "Max charges.");
            HidanRitualRecharge = c.Bind("HidanJashinRitual", "RechargeSeconds", 10f, "Seconds for the charge to come back. Nobody to link to gives it back.");
            HidanRitualRange = c.Bind("HidanJashinRitual", "Range", 30f,
                "How far away the monster (or, with FriendlyFire, the player) you link to can be (meters).");
            // LinkSeconds is the link's longest span, and CircleRadius limits where damage is
            // shared. The two are separate entries, so the link can last while you stand outside
            // the circle.
            HidanRitualSeconds = c.Bind("HidanJashinRitual", "LinkSeconds", 60f,
                "How long the link lasts (it ends sooner if your target dies). Casting again links someone else and draws a new circle.");
            HidanRitualRadius = c.Bind("HidanJashinRitual", "CircleRadius", 2.2f,
                "Radius of the ritual circle (meters). Damage you take is only shared while you stand inside it.");

            HidanImmortalityCharges = c.Bind("HidanImmortality", "Charges", 1, "Max charges.");
            HidanImmortalityRecharge = c.Bind("HidanImmortality", "RechargeSeconds", 240f, "Seconds for the charge to come back.");
            // Immortality lasts 150 s and recharges in 240 s at the defaults, so its downtime is
            // 90 s if the recharge starts when it is cast.
            HidanImmortalitySeconds = c.Bind("HidanImmortality", "DurationSeconds", 150f,
                "How long your health can't drop below 1. Casting again while it lasts starts the time over.");
            // A bool marked host only, applying only while Immortality lasts.
            HidanImmortalityStopsGrabs = c.Bind("HidanImmortality", "SurviveKillingGrabs", true,
                "Host only. Monsters whose grab kills outright don't kill you while Immortality lasts (you're just thrown). The round's Ghost still does.");

            HidanCutCharges = c.Bind("HidanCutSelf", "Charges", 3, "Max charges.");
            HidanCutRecharge = c.Bind("HidanCutSelf", "RechargeSeconds", 5f, "Seconds for each used charge to come back.");
            // This one entry is also the damage of every Baker cut, per Baker's description, which
            // is why the Baker section binds no damage of its own.
            HidanCutDamage = c.Bind("HidanCutSelf", "Damage", 50,
                "Damage you do to yourself (players have 100 health). It can kill you unless Immortality is on. Through Jashin Ritual, your target takes it too.");

            HidanBakerCharges = c.Bind("HidanBaker", "Charges", 1, "Max charges.");
            HidanBakerRecharge = c.Bind("HidanBaker", "RechargeSeconds", 60f, "Seconds for the charge to come back. Casting without Immortality on gives it back.");
            // At the defaults, 13 cuts at CutSelf's 50 damage total 650 over 2 s, about one cut
            // every 0.15 s.
            HidanBakerCuts = c.Bind("HidanBaker", "Cuts", 13,
                "How many times you cut yourself. Each cut does Cut Self's Damage, and Jashin Ritual passes every one on.");
            HidanBakerSeconds = c.Bind("HidanBaker", "Seconds", 2f, "How long the flurry of cuts takes.");
            // A bool that only hides Baker from the spell list; its phrase stays bound above
            // either way.
            HidanBakerSecret = c.Bind("HidanBaker", "Secret", true, "Hide Baker from the wand's spell list (it still works by voice).");
        }

        /// <summary>
        /// Binds the Hiruzen Wand's name, four phrases and the tuning for ShurikenShadowClone,
        /// DragonFlameBullet, SummoningEnma and the Reaper Death Seal.
        /// </summary>
        private static void BindHiruzen(ConfigFile c) {
            HiruzenWandName = c.Bind("HiruzenWand", "WandName", "Hiruzen Wand", "Name shown in the shop and when holding the wand.");
            HiruzenShurikenPhrase = c.Bind("Incantations", "ShurikenShadowClone", "SHURIKEN SHADOW CLONE | SHURIKEN CLONE",
                "Hiruzen Wand. Say 'shuriken shadow clone'. Separate alternatives with |. Restart the game after changing.");
            HiruzenDragonPhrase = c.Bind("Incantations", "DragonFlameBullet", "DRAGON FLAME BULLET | FLAME DRAGON",
                "Hiruzen Wand. Say 'dragon flame bullet' (or 'flame dragon'). Restart the game after changing.");
            // The default string continues on the next line, listing four alternatives, from two
            // spellings of the summon name to the short MONKEY KING.
            HiruzenEnmaPhrase = c.Bind("Incantations", "SummoningEnma",
                "SUMMONING EMMA | SUMMONING EN MA | SUMMONING MONKEY KING | MONKEY KING",
                "Hiruzen Wand. Say 'summoning: Enma' ('enma' isn't in the speech dictionary, so it's heard as EMMA), or 'summoning: monkey king'. Say it again to put the staff away early. Restart the game after changing.");
            HiruzenReaperPhrase = c.Bind("Incantations", "HiruzenReaperDeathSeal", "REAPER DEATH SEAL",
                "Hiruzen Wand. Say 'reaper death seal' while aiming at a monster. Restart the game after changing.");

            HiruzenShurikenCharges = c.Bind("ShurikenShadowClone", "Charges", 2, "Max charges.");
            HiruzenShurikenRecharge = c.Bind("ShurikenShadowClone", "RechargeSeconds", 15f, "Seconds for each used charge to come back.");
            // As with C1's Creatures, the 1-20 in the description has no range attached to the
            // entry.
            HiruzenShurikenCount = c.Bind("ShurikenShadowClone", "Shuriken", 10, "How many shuriken the thrown one splits into (1-20).");
            HiruzenShurikenRange = c.Bind("ShurikenShadowClone", "Range", 25f, "They fly at monsters in front of you within this distance (or breakable objects, never valuables, when there are none) (meters).");
            // At the defaults the thrown shuriken travels 4 m at 30 m/s, about 0.13 s, before
            // splitting.
            HiruzenShurikenSplitDistance = c.Bind("ShurikenShadowClone", "SplitDistance", 4f,
                "How far the thrown shuriken flies before it splits (closer if there's a wall) (meters).");
            HiruzenShurikenSpeed = c.Bind("ShurikenShadowClone", "Speed", 30f, "How fast the shuriken fly (meters per second).");
            HiruzenShurikenEnemyDamage = c.Bind("ShurikenShadowClone", "EnemyDamage", 12, "Damage each shuriken does to a monster (several can hit the same one).");
            HiruzenShurikenPlayerDamage = c.Bind("ShurikenShadowClone", "PlayerDamage", 5, "Damage each shuriken does to other players when FriendlyFire is on (never you).");
            HiruzenShurikenPropDamage = c.Bind("ShurikenShadowClone", "PropDamage", 25, "Damage each shuriken does to breakable objects.");

            HiruzenDragonCharges = c.Bind("DragonFlameBullet", "Charges", 2, "Max charges.");
            HiruzenDragonRecharge = c.Bind("DragonFlameBullet", "RechargeSeconds", 20f, "Seconds for each used charge to come back.");
            // At the defaults a 35 m flight at 16 m/s takes about 2.2 s if nothing is hit sooner.
            HiruzenDragonRange = c.Bind("DragonFlameBullet", "Range", 35f, "How far the dragon flies before it explodes, if it doesn't hit anything sooner (meters).");
            HiruzenDragonSpeed = c.Bind("DragonFlameBullet", "Speed", 16f, "How fast the dragon flies (meters per second).");
            // The dragon binds two damage sets: Path entries for what it burns along its 1.3 m
            // path radius, and plain entries for the 3.5 m explosion where it lands.
            HiruzenDragonPathRadius = c.Bind("DragonFlameBullet", "PathRadius", 1.3f,
                "Everything this close to the dragon as it flies past gets burned (meters).");
            HiruzenDragonPathEnemyDamage = c.Bind("DragonFlameBullet", "PathEnemyDamage", 15,
                "Burn damage to each monster the dragon flies through (once each).");
            HiruzenDragonPathPlayerDamage = c.Bind("DragonFlameBullet", "PathPlayerDamage", 8,
                "Burn damage to other players it flies through when FriendlyFire is on (never you).");
            HiruzenDragonPathPropDamage = c.Bind("DragonFlameBullet", "PathPropDamage", 30, "Burn damage to breakable objects it flies through.");
            HiruzenDragonBlastRadius = c.Bind("DragonFlameBullet", "BlastRadius", 3.5f, "Size of the explosion where it lands (meters).");
            HiruzenDragonEnemyDamage = c.Bind("DragonFlameBullet", "EnemyDamage", 55, "Damage the explosion does to monsters. Also throws them back.");
            HiruzenDragonPlayerDamage = c.Bind("DragonFlameBullet", "PlayerDamage", 20,
                "Damage the explosion does to other players when FriendlyFire is on (never you).");
            HiruzenDragonPropDamage = c.Bind("DragonFlameBullet", "PropDamage", 80, "Damage the explosion does to breakable objects.");

            HiruzenEnmaCharges = c.Bind("SummoningEnma", "Charges", 1, "Max charges.");
            HiruzenEnmaRecharge = c.Bind("SummoningEnma", "RechargeSeconds", 60f, "Seconds for the charge to come back.");
            HiruzenEnmaDuration = c.Bind("SummoningEnma", "DurationSeconds", 30f, "How long you keep the staff (saying the spell again puts it away early).");
            HiruzenEnmaReach = c.Bind("SummoningEnma", "Reach", 4.5f, "How far a swing reaches (meters).");
            // ArcDegrees is in degrees, not radians.
            HiruzenEnmaArc = c.Bind("SummoningEnma", "ArcDegrees", 140f, "How wide a swing sweeps in front of you (degrees).");
            HiruzenEnmaExtendRange = c.Bind("SummoningEnma", "ExtendRange", 15f,
                "With nothing in reach, the staff shoots out to hit the first thing along your aim up to this far (meters).");
            // The 0.6 s minimum between swings allows at most 50 swings over the 30 s default
            // duration.
            HiruzenEnmaSwingSeconds = c.Bind("SummoningEnma", "SwingSeconds", 0.6f, "Shortest time between two swings.");
            HiruzenEnmaEnemyDamage = c.Bind("SummoningEnma", "EnemyDamage", 25, "Damage each swing does to each monster it hits. Also knocks them back.");
            HiruzenEnmaPlayerDamage = c.Bind("SummoningEnma", "PlayerDamage", 10,
                "Damage to other players when FriendlyFire is on (never you).");
            HiruzenEnmaPropDamage = c.Bind("SummoningEnma", "PropDamage", 60, "Damage to breakable objects.");
            HiruzenEnmaForce = c.Bind("SummoningEnma", "KnockbackForce", 14f, "How hard a swing knocks things away.");

            // Only Charges and RechargeSeconds are bound in this section; no range entry is bound
            // for this spell here.
            HiruzenReaperCharges = c.Bind("HiruzenReaperDeathSeal", "Charges", 1,
                "Max charges. It reaches as far as the Naruto Wand's ReaperDeathSeal Range setting.");
            HiruzenReaperRecharge = c.Bind("HiruzenReaperDeathSeal", "RechargeSeconds", 120f, "Seconds for the charge to come back. Missing gives the charge back.");
        }
    }
}
