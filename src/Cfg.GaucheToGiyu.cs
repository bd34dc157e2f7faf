/*
 * Creates and loads the settings for five wands (Gauche, Gengar, Geto, Gin and Giyu) from the
 * BepInEx config file, one private Bind method per wand. Each method calls ConfigFile.Bind with a
 * section, a key, a default value and a description, and stores the returned ConfigEntry in a
 * static field of the partial Cfg class. A setting is found in the file by its section and key; if
 * the key is not there, the default is used and written with its description. Every wand puts its
 * spoken phrases in the shared "Incantations" section and its spell numbers in one section per
 * spell. The fields hold null until the method that binds them has run.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace JujutsuWand
{
    /// <summary>
    /// All the settings. Each one is explained in its description; the numbers are how each spell works.
    /// </summary>
    internal static partial class Cfg
    {
        /// <summary>
        /// Binds the Gauche wand's settings in this order: the wand name, the five incantation
        /// phrases, then each spell's numbers. It keeps no state of its own beyond the fields it
        /// assigns, and the ConfigFile passed in is the file the values are read from and saved to.
        /// </summary>
        private static void BindGauche(ConfigFile c)
        {
            // The section is named after the wand, while its spells get sections of their own, so
            // the name is the only entry here under "GaucheWand".
            GaucheWandName = c.Bind("GaucheWand", "WandName", "Gauche Wand",
                "Name shown in the shop and when holding the wand.");

            // Every wand writes its phrases into the one "Incantations" section, so each key
            // carries the wand's name as a prefix to stay unique there; two entries with the same
            // section and key would stand for the same setting in the file.
            GaucheRayPhrase = c.Bind("Incantations", "GaucheReflectRay", "REFLECT RAY | MIRROR RAY",
                "Gauche Wand. Say 'reflect ray'. Separate alternatives with |. Restart the game after changing.");
            // The default is one string holding the alternative phrases, split by the bar
            // character that the description names.
            GaucheShieldPhrase = c.Bind("Incantations", "GaucheMirrorShield", "MIRROR SHIELD | MIRROR GUARD",
                "Gauche Wand. Say 'mirror shield'. Restart the game after changing.");
            GaucheClonePhrase = c.Bind("Incantations", "GaucheMirrorClone", "MIRROR CLONE | MIRROR DOUBLE",
                "Gauche Wand. Say 'mirror clone'. Restart the game after changing.");
            GaucheScoutPhrase = c.Bind("Incantations", "GaucheMirrorScout", "MIRROR SCOUT | SCOUT MIRROR",
                "Gauche Wand. Say 'mirror scout'. Restart the game after changing.");
            // The secret spell's phrase is bound like the others; it is hidden from the spell list
            // only by the separate Secret entry bound at the end of this method.
            GaucheEndlessPhrase = c.Bind("Incantations", "GaucheEndlessReflection",
                "ENDLESS REFLECTION | INFINITE REFLECTION",
                "Secret Gauche Wand spell. Say 'endless reflection'. Restart the game after changing.");

            // The default's literal type decides the entry's type: 3 makes a ConfigEntry<int> and
            // 15f a ConfigEntry<float>. Changing a literal from 3 to 3.0f or back changes that
            // type, so it has to keep matching the field it is assigned to or the assignment will
            // not compile.
            GaucheRayCharges = c.Bind("GaucheReflectRay", "Charges", 3, "Max charges.");
            GaucheRayRecharge = c.Bind("GaucheReflectRay", "RechargeSeconds", 15f,
                "Seconds for each used charge to come back.");
            // Range is measured along the whole path, so with the defaults the 40 m are shared
            // among the straight part and up to 3 bounces rather than given to each one.
            GaucheRayRange = c.Bind("GaucheReflectRay", "Range", 40f,
                "Total length of the ray, bounces included (meters).");
            GaucheRayBounces = c.Bind("GaucheReflectRay", "Bounces", 3,
                "How many times the ray bounces off walls.");
            GaucheRayWidth = c.Bind("GaucheReflectRay", "Width", 0.7f,
                "How close to the ray things get hit (meters).");
            // The three damage entries are ints and split by target: monsters, other players (used
            // only with FriendlyFire, as its description says) and objects.
            GaucheRayEnemyDamage = c.Bind("GaucheReflectRay", "EnemyDamage", 45,
                "Damage to each monster the ray passes through (once per cast).");
            GaucheRayPlayerDamage = c.Bind("GaucheReflectRay", "PlayerDamage", 15,
                "Damage to other players when FriendlyFire is on.");
            GaucheRayPropDamage = c.Bind("GaucheReflectRay", "PropDamage", 80,
                "Damage to objects it passes through.");

            // Each spell keeps the same pair of Charges and RechargeSeconds keys under its own
            // section, so the same key name can appear once per spell without clashing.
            GaucheShieldCharges = c.Bind("GaucheMirrorShield", "Charges", 1, "Max charges.");
            GaucheShieldRecharge = c.Bind("GaucheMirrorShield", "RechargeSeconds", 30f,
                "Seconds for the charge to come back.");
            // Seconds here is a float waiting time, while ReflectDamage below is an int, in line
            // with how damage is typed throughout this file.
            GaucheShieldSeconds = c.Bind("GaucheMirrorShield", "Seconds", 6f,
                "How long the mirror waits for an attack.");
            GaucheShieldReflectDamage = c.Bind("GaucheMirrorShield", "ReflectDamage", 50,
                "Damage sent back to the monster whose attack the mirror takes.");
            GaucheShieldStunSeconds = c.Bind("GaucheMirrorShield", "StunSeconds", 1.5f,
                "How long that monster is stunned.");

            // The copy's run distance and its lure radius both default to 20 m but are separate
            // entries, so each can be tuned without the other.
            GaucheCloneCharges = c.Bind("GaucheMirrorClone", "Charges", 1, "Max charges.");
            GaucheCloneRecharge = c.Bind("GaucheMirrorClone", "RechargeSeconds", 40f,
                "Seconds for the charge to come back.");
            GaucheCloneSeconds = c.Bind("GaucheMirrorClone", "Seconds", 12f,
                "How long the mirror copy lasts.");
            GaucheCloneRange = c.Bind("GaucheMirrorClone", "Range", 20f,
                "How far the copy runs toward where you aim (meters).");
            GaucheCloneLureRadius = c.Bind("GaucheMirrorClone", "LureRadius", 20f,
                "Monsters this close to the copy chase it instead (meters).");

            // Scout has two charges by default where the other non-secret Gauche spells after the
            // ray have one; the recharge text speaks of each used charge for that reason.
            GaucheScoutCharges = c.Bind("GaucheMirrorScout", "Charges", 2, "Max charges.");
            GaucheScoutRecharge = c.Bind("GaucheMirrorScout", "RechargeSeconds", 30f,
                "Seconds for each used charge to come back.");
            GaucheScoutRange = c.Bind("GaucheMirrorScout", "Range", 25f,
                "How far the mirror flies (meters, stopping at walls).");
            // RevealRadius is measured from the flying mirror, not from the player, and Range caps
            // how far that mirror can get.
            GaucheScoutRevealRadius = c.Bind("GaucheMirrorScout", "RevealRadius", 18f,
                "Monsters this close to the mirror show through walls for everyone (meters).");
            GaucheScoutSeconds = c.Bind("GaucheMirrorScout", "Seconds", 10f,
                "How long the monsters stay shown.");

            // The secret spell has the longest recharge in this method, 150 seconds, against 15 to
            // 40 for the others.
            GaucheEndlessCharges = c.Bind("GaucheEndlessReflection", "Charges", 1, "Max charges.");
            GaucheEndlessRecharge = c.Bind("GaucheEndlessReflection", "RechargeSeconds", 150f,
                "Seconds for the charge to come back.");
            GaucheEndlessSeconds = c.Bind("GaucheEndlessReflection", "Seconds", 5f,
                "How long the mirrors keep firing.");
            GaucheEndlessRadius = c.Bind("GaucheEndlessReflection", "Radius", 16f,
                "Monsters this close to you get shot (meters).");
            GaucheEndlessMirrors = c.Bind("GaucheEndlessReflection", "Mirrors", 6,
                "How many mirrors circle you.");
            // BeamEverySeconds is a float interval, so lowering it gives more beams within the
            // same Seconds window.
            GaucheEndlessBeamEvery = c.Bind("GaucheEndlessReflection", "BeamEverySeconds", 0.3f,
                "Time between beams.");
            GaucheEndlessEnemyDamage = c.Bind("GaucheEndlessReflection", "EnemyDamage", 25,
                "Damage of each beam.");
            // A bool entry; true by default, which keeps the spell off the list until a player
            // turns it off in the file.
            GaucheEndlessSecret = c.Bind("GaucheEndlessReflection", "Secret", true,
                "Hide Endless Reflection from the wand's spell list (it still works by voice).");
        }

        /// <summary>
        /// Binds the Gengar wand's settings in the same layout as the Gauche method: name, five
        /// phrases in the shared "Incantations" section, then one section per spell with charges
        /// first.
        /// </summary>
        private static void BindGengar(ConfigFile c)
        {
            GengarWandName = c.Bind("GengarWand", "WandName", "Gengar Wand",
                "Name shown in the shop and when holding the wand.");

            // Every Gengar key in the shared section starts with "Gengar", which keeps it apart
            // from the other wands' phrases bound into the same section.
            GengarBallPhrase = c.Bind("Incantations", "GengarShadowBall", "SHADOW BALL | SHADOW ORB",
                "Gengar Wand. Say 'shadow ball'. Separate alternatives with |. Restart the game after changing.");
            GengarHypnosisPhrase = c.Bind("Incantations", "GengarHypnosis", "HYPNOSIS | HYPNOTIZE",
                "Gengar Wand. Say 'hypnosis' while looking at a monster. Restart the game after changing.");
            GengarSneakPhrase = c.Bind("Incantations", "GengarShadowSneak", "SHADOW SNEAK | SHADOW SLIDE",
                "Gengar Wand. Say 'shadow sneak' facing where you want to go. Restart the game after changing.");
            GengarCursePhrase = c.Bind("Incantations", "GengarCurse", "CURSE | GHOST CURSE",
                "Gengar Wand. Say 'curse' while looking at a monster. Restart the game after changing.");
            // The Destiny Bond phrase is bound like the rest; whether it shows in the spell list
            // is set by GengarBondSecret at the end of this method.
            GengarBondPhrase = c.Bind("Incantations", "GengarDestinyBond", "DESTINY BOND | BOND OF DESTINY",
                "Secret Gengar Wand spell. Say 'destiny bond'. Restart the game after changing.");

            GengarBallCharges = c.Bind("GengarShadowBall", "Charges", 2, "Max charges.");
            GengarBallRecharge = c.Bind("GengarShadowBall", "RechargeSeconds", 20f,
                "Seconds for a charge to come back.");
            // Range and Speed together bound the ball's flight: with the defaults, 30 m at 14 m/s
            // is a little over two seconds.
            GengarBallRange = c.Bind("GengarShadowBall", "Range", 30f,
                "How far the ball flies (meters). It passes through monsters and stops at walls.");
            GengarBallSpeed = c.Bind("GengarShadowBall", "Speed", 14f,
                "How fast it flies (meters per second).");
            // Size is the hit distance around the ball, in meters, like the Width entries of the
            // ray spells.
            GengarBallSize = c.Bind("GengarShadowBall", "Size", 0.8f,
                "How close something must be to the ball to be hit (meters).");
            GengarBallEnemyDamage = c.Bind("GengarShadowBall", "EnemyDamage", 55,
                "Damage to each monster it passes through.");
            GengarBallPlayerDamage = c.Bind("GengarShadowBall", "PlayerDamage", 25,
                "Damage to other players when FriendlyFire is on.");
            GengarBallPropDamage = c.Bind("GengarShadowBall", "PropDamage", 80,
                "Damage to breakable objects it passes.");

            // Hypnosis and Curse each bind their own Range, so the two aimed spells can have
            // different reach (15 m and 20 m by default).
            GengarHypnosisCharges = c.Bind("GengarHypnosis", "Charges", 2, "Max charges.");
            GengarHypnosisRecharge = c.Bind("GengarHypnosis", "RechargeSeconds", 30f,
                "Seconds for a charge to come back.");
            GengarHypnosisRange = c.Bind("GengarHypnosis", "Range", 15f,
                "How far away the monster can be (meters).");
            // Seconds is the upper limit of the sleep; the description notes a hit can end it
            // sooner.
            GengarHypnosisSeconds = c.Bind("GengarHypnosis", "Seconds", 20f,
                "The longest it sleeps. Any hit wakes it.");

            GengarSneakCharges = c.Bind("GengarShadowSneak", "Charges", 2, "Max charges.");
            GengarSneakRecharge = c.Bind("GengarShadowSneak", "RechargeSeconds", 30f,
                "Seconds for a charge to come back.");
            // Distance and SinkSeconds are both floats; the slide covers 8 m while the player is
            // under the floor for 0.8 s by default.
            GengarSneakDistance = c.Bind("GengarShadowSneak", "Distance", 8f,
                "How far you slide under the floor (meters). Goes through walls but not locked doors.");
            GengarSneakSinkSeconds = c.Bind("GengarShadowSneak", "SinkSeconds", 0.8f,
                "How long you're under the floor (unseen and unhurt).");

            GengarCurseCharges = c.Bind("GengarCurse", "Charges", 1, "Max charges.");
            GengarCurseRecharge = c.Bind("GengarCurse", "RechargeSeconds", 40f,
                "Seconds for the charge to come back.");
            GengarCurseRange = c.Bind("GengarCurse", "Range", 20f,
                "How far away the monster can be (meters).");
            // The health cost is an int under the key "HealthCost", while the field is named
            // GengarCurseCost; the key, not the field name, is what appears in the file.
            GengarCurseCost = c.Bind("GengarCurse", "HealthCost", 20,
                "Health it costs you. It never takes your last point.");
            // DamagePerSecond is an int and Seconds a float, so with the defaults the curse spans
            // 15 seconds at 8 damage each second.
            GengarCurseDamage = c.Bind("GengarCurse", "DamagePerSecond", 8,
                "Damage the cursed monster takes every second.");
            GengarCurseSeconds = c.Bind("GengarCurse", "Seconds", 15f,
                "How long the curse lasts.");

            GengarBondCharges = c.Bind("GengarDestinyBond", "Charges", 1, "Max charges.");
            GengarBondRecharge = c.Bind("GengarDestinyBond", "RechargeSeconds", 120f,
                "Seconds for the charge to come back.");
            // The bond lasts 10 seconds by default against a 120-second recharge.
            GengarBondSeconds = c.Bind("GengarDestinyBond", "Seconds", 10f,
                "How long the bond lasts. A monster that downs you in that time dies too.");
            // Same Secret pattern as the other wands: a bool defaulting to true under the spell's
            // own section.
            GengarBondSecret = c.Bind("GengarDestinyBond", "Secret", true,
                "Hide Destiny Bond from the wand's spell list (it still works by voice).");
        }

        /// <summary>
        /// Binds the Geto wand's settings: name, four phrases, the wand-wide stored-curse limit,
        /// then one section per spell. Unlike the other methods it calls UpgradeInt right after two
        /// of its Bind calls.
        /// </summary>
        private static void BindGeto(ConfigFile c)
        {
            GetoWandName = c.Bind("GetoWand", "WandName", "Geto Wand",
                "Name shown in the shop and when holding the wand.");

            // This default lists three alternatives; any number may be given, split by the bar
            // character.
            GetoReleasePhrase = c.Bind("Incantations", "GetoCursedSpiritManipulation",
                "CURSED SPIRIT MANIPULATION | SPIRIT MANIPULATION | RELEASE CURSE",
                "Geto Wand. Say 'cursed spirit manipulation'. Separate alternatives with |. Restart the game after changing.");
            GetoDragonPhrase = c.Bind("Incantations", "GetoRainbowDragon", "RAINBOW DRAGON",
                "Geto Wand. Say 'rainbow dragon'. Restart the game after changing.");
            GetoAbsorbPhrase = c.Bind("Incantations", "GetoCurseAbsorption", "CURSE ABSORPTION | ABSORB CURSE | ABSORPTION",
                "Geto Wand. Say 'curse absorption'. Restart the game after changing.");
            // The default's third alternative is a differently spelled form of the same words,
            // included as a separate choice that can also match.
            GetoUzumakiPhrase = c.Bind("Incantations", "GetoMaximumUzumaki",
                "MAXIMUM UZUMAKI | UZUMAKI | MAXIMUM OOZE MAKI",
                "Secret Geto Wand spell. Say 'maximum: uzumaki'. Restart the game after changing.");

            // MaxStoredCurses sits in the wand's own section rather than a spell's, since the
            // description ties it to memory shared by Cursed Spirit Manipulation and Maximum:
            // Uzumaki.
            GetoMaxStored = c.Bind("GetoWand", "MaxStoredCurses", 3,
                "How many absorbed monsters your memory keeps (absorbing another forgets the oldest). Releasing one doesn't use it up: each Cursed Spirit Manipulation calls out the next one, newest first. They stay with you between rounds.");
            // UpgradeInt runs after Bind has returned the entry, so it receives the entry with any
            // saved value already loaded; it must stay after the Bind call, and the two numbers
            // are passed as they stand.
            UpgradeInt(GetoMaxStored, 8, 5);
            GetoAbsorbCharges = c.Bind("GetoCurseAbsorption", "Charges", 3, "Max charges.");
            // The same call follows the Absorption charges entry, with 1 instead of 5 as its last
            // argument.
            UpgradeInt(GetoAbsorbCharges, 8, 1);
            // RefillEachRaid is a bool that chooses between two refill modes, so the
            // RechargeSeconds entry bound next applies only when this is false, as its description
            // states.
            GetoAbsorbRefillEachRaid = c.Bind("GetoCurseAbsorption", "RefillEachRaid", true,
                "Charges don't recharge over time; instead you get them all back at the start of each raid. Off = they recharge after RechargeSeconds. Nothing to absorb gives the charge back.");
            GetoAbsorbRecharge = c.Bind("GetoCurseAbsorption", "RechargeSeconds", 40f,
                "Seconds for each charge to come back, when RefillEachRaid is off.");
            GetoAbsorbRange = c.Bind("GetoCurseAbsorption", "Range", 25f,
                "How far away the monster under your crosshair can be (meters).");
            // NearRange is a float fallback distance, and 0 turns the fallback off, as the
            // description states; it is separate from Range, which sets how far the aimed monster
            // can be.
            GetoAbsorbNearRange = c.Bind("GetoCurseAbsorption", "NearRange", 8f,
                "With no monster under the crosshair, the nearest one you can see this close to you is taken instead (meters, 0 = only aimed).");

            // Release keeps the usual charge pair; by its description, a cast with nothing
            // absorbed hands the charge back.
            GetoReleaseCharges = c.Bind("GetoCursedSpiritManipulation", "Charges", 2, "Max charges.");
            GetoReleaseRecharge = c.Bind("GetoCursedSpiritManipulation", "RechargeSeconds", 20f,
                "Seconds for each used charge to come back. Nothing absorbed gives the charge back.");
            GetoReleaseDuration = c.Bind("GetoCursedSpiritManipulation", "DurationSeconds", 30f,
                "How long the released curse fights for you.");
            GetoReleaseDamage = c.Bind("GetoCursedSpiritManipulation", "Damage", 30,
                "Damage each of its blows does to a monster (also stuns).");
            GetoReleasePropDamage = c.Bind("GetoCursedSpiritManipulation", "PropDamage", 60,
                "Damage each blow does to breakable objects (it smashes furniture when there are no monsters, never valuables).");
            // HitsToBreak is an int count of hits taken, not a health value.
            GetoReleaseHitsToBreak = c.Bind("GetoCursedSpiritManipulation", "HitsToBreak", 4,
                "The curse falls apart after taking this many hits.");
            // SizeMultiplier is a ratio against the original monster's size, so 1 keeps the same
            // size and 0.5 would halve it.
            GetoReleaseSize = c.Bind("GetoCursedSpiritManipulation", "SizeMultiplier", 1f,
                "Size of the released curse compared with the monster it was (1 = the same).");

            // The dragon's Range and Speed bound its charge: 30 m at 22 m/s is about 1.4 seconds
            // with the defaults.
            GetoDragonCharges = c.Bind("GetoRainbowDragon", "Charges", 2, "Max charges.");
            GetoDragonRecharge = c.Bind("GetoRainbowDragon", "RechargeSeconds", 25f,
                "Seconds for each used charge to come back.");
            GetoDragonRange = c.Bind("GetoRainbowDragon", "Range", 30f,
                "How far the dragon charges (meters). Walls stop it.");
            GetoDragonSpeed = c.Bind("GetoRainbowDragon", "Speed", 22f,
                "How fast it charges (meters per second).");
            // Width is the full path width in meters, unlike the Size and Width entries of the
            // Gauche and Gengar spells, which describe how close something must be to get hit.
            GetoDragonWidth = c.Bind("GetoRainbowDragon", "Width", 2.2f,
                "How wide a path it rams through (meters).");
            GetoDragonEnemyDamage = c.Bind("GetoRainbowDragon", "EnemyDamage", 60,
                "Damage to each monster it rams (also stuns).");
            GetoDragonPlayerDamage = c.Bind("GetoRainbowDragon", "PlayerDamage", 20,
                "Damage to other players in its path when FriendlyFire is on (never you).");
            GetoDragonPropDamage = c.Bind("GetoRainbowDragon", "PropDamage", 150,
                "Damage to each breakable object in its path.");
            // Force is a float, kept separate from the int damage entries above.
            GetoDragonForce = c.Bind("GetoRainbowDragon", "Force", 18f,
                "How hard it throws what it rams.");

            // Uzumaki has the most entries of any spell here, because its blast grows with the
            // number of stored curses.
            GetoUzumakiCharges = c.Bind("GetoMaximumUzumaki", "Charges", 1, "Max charges.");
            GetoUzumakiRecharge = c.Bind("GetoMaximumUzumaki", "RechargeSeconds", 120f,
                "Seconds for the charge to come back.");
            // ChargeSeconds is a wind-up before the ball is fired, separate from the ball's flight
            // time set by Range and Speed.
            GetoUzumakiChargeSeconds = c.Bind("GetoMaximumUzumaki", "ChargeSeconds", 1.2f,
                "How long the stored curses take to spiral into the ball before it's fired.");
            GetoUzumakiRange = c.Bind("GetoMaximumUzumaki", "Range", 45f,
                "How far the ball flies (meters). It bursts on the first thing it hits.");
            GetoUzumakiSpeed = c.Bind("GetoMaximumUzumaki", "Speed", 24f,
                "Ball speed (meters per second).");
            // With no curses the blast is 4 m; by the descriptions each stored curse used adds 1.2
            // m, so three curses would give 4 + 3 × 1.2 = 7.6 m.
            GetoUzumakiRadius = c.Bind("GetoMaximumUzumaki", "BlastRadius", 4f,
                "Size of the blast with no curses stored (meters).");
            GetoUzumakiRadiusPerCurse = c.Bind("GetoMaximumUzumaki", "RadiusPerCurse", 1.2f,
                "Extra blast size for each stored curse used up (meters).");
            // Damage follows the same base-plus-per-curse form: 60 with none stored, and by the
            // descriptions 60 + 3 × 35 = 165 with three.
            GetoUzumakiEnemyDamage = c.Bind("GetoMaximumUzumaki", "EnemyDamage", 60,
                "Damage to every monster in the blast with no curses stored.");
            GetoUzumakiDamagePerCurse = c.Bind("GetoMaximumUzumaki", "DamagePerCurse", 35,
                "Extra damage for each stored curse used up. Every stored curse is used.");
            GetoUzumakiPlayerDamage = c.Bind("GetoMaximumUzumaki", "PlayerDamage", 40,
                "Damage to other players in the blast when FriendlyFire is on (never you).");
            // PropDamage is the largest default of any spell in the file, 400.
            GetoUzumakiPropDamage = c.Bind("GetoMaximumUzumaki", "PropDamage", 400,
                "Damage to every breakable object in the blast.");
            GetoUzumakiForce = c.Bind("GetoMaximumUzumaki", "Force", 20f,
                "How hard the blast throws things.");
            // Secret bool for this wand's hidden spell, defaulting to true.
            GetoUzumakiSecret = c.Bind("GetoMaximumUzumaki", "Secret", true,
                "Hide Maximum: Uzumaki from the wand's spell list (it still works by voice).");
        }

        /// <summary>
        /// Binds the Gin wand's settings in the shared layout: name, five phrases, then a section
        /// per spell with charges and recharge first.
        /// </summary>
        private static void BindGin(ConfigFile c)
        {
            GinWandName = c.Bind("GinWand", "WandName", "Gin Wand",
                "Name shown in the shop and when holding the wand.");

            // The default pairs a spelling of the spoken word as it is heard with an English
            // alternative; both are plain alternatives split by the bar character.
            GinShinsoPhrase = c.Bind("Incantations", "GinShinso", "SHIN SO | SHOOT TO KILL",
                "Gin Wand. Say 'shinso' (heard as SHIN SO). Separate alternatives with |. Restart the game after changing.");
            GinButorenPhrase = c.Bind("Incantations", "GinButoren", "BHUTTO REN | BLADE FLURRY",
                "Gin Wand. Say 'butoren' (heard as BHUTTO REN). Restart the game after changing.");
            GinSnapPhrase = c.Bind("Incantations", "GinSnapBack", "SNAP BACK | BLADE PULL",
                "Gin Wand. Say 'snap back'. Restart the game after changing.");
            GinShedPhrase = c.Bind("Incantations", "GinShed", "SHED SKIN | SNAKE SHED",
                "Gin Wand. Say 'shed skin'. Restart the game after changing.");
            // The secret phrase's default is spelled as the words are heard, and any of its
            // alternatives can be replaced in the file.
            GinYariPhrase = c.Bind("Incantations", "GinKamishiniNoYari", "KAMI SHE KNEE NO YARI | GOD SLAYING SPEAR",
                "Secret Gin Wand spell. Say 'kamishini no yari' (heard as KAMI SHE KNEE NO YARI). Restart the game after changing.");

            // Shinso and Kamishini no Yari both use Range, Width and three damage entries; the
            // Yari defaults are larger, and only the Yari adds poison entries.
            GinShinsoCharges = c.Bind("GinShinso", "Charges", 3, "Max charges.");
            GinShinsoRecharge = c.Bind("GinShinso", "RechargeSeconds", 15f,
                "Seconds for each used charge to come back.");
            GinShinsoRange = c.Bind("GinShinso", "Range", 20f,
                "How far the blade shoots out (meters). Walls stop it.");
            GinShinsoWidth = c.Bind("GinShinso", "Width", 0.6f,
                "How wide a path the blade cuts (meters).");
            GinShinsoEnemyDamage = c.Bind("GinShinso", "EnemyDamage", 55,
                "Damage to every monster along the blade.");
            GinShinsoPlayerDamage = c.Bind("GinShinso", "PlayerDamage", 20,
                "Damage to other players along it when FriendlyFire is on.");
            GinShinsoPropDamage = c.Bind("GinShinso", "PropDamage", 120,
                "Damage to breakable objects along it.");

            GinButorenCharges = c.Bind("GinButoren", "Charges", 2, "Max charges.");
            GinButorenRecharge = c.Bind("GinButoren", "RechargeSeconds", 20f,
                "Seconds for each used charge to come back.");
            // Stabs is an int count and Seconds a float length, so the defaults spread 7 stabs
            // over 1 second, about one every 0.14 s if evenly spaced.
            GinButorenStabs = c.Bind("GinButoren", "Stabs", 7, "How many stabs one cast makes.");
            GinButorenSeconds = c.Bind("GinButoren", "Seconds", 1f,
                "How long the flurry lasts (each stab goes where you look at that moment).");
            // Each stab's Range of 8 m is its own reach, not a total for the whole flurry.
            GinButorenRange = c.Bind("GinButoren", "Range", 8f,
                "How far each stab reaches (meters).");
            GinButorenEnemyDamage = c.Bind("GinButoren", "EnemyDamage", 14,
                "Damage of each stab to the monster it hits.");
            GinButorenPlayerDamage = c.Bind("GinButoren", "PlayerDamage", 5,
                "Damage of each stab to another player when FriendlyFire is on.");
            GinButorenPropDamage = c.Bind("GinButoren", "PropDamage", 50,
                "Damage of each stab to a breakable object.");

            GinSnapCharges = c.Bind("GinSnapBack", "Charges", 2, "Max charges.");
            // Snap Back has no damage entries, only Range and Speed for the pull; the description
            // says a cast with no wall in range hands the charge back.
            GinSnapRecharge = c.Bind("GinSnapBack", "RechargeSeconds", 30f,
                "Seconds for each used charge to come back. No wall in range gives the charge back.");
            GinSnapRange = c.Bind("GinSnapBack", "Range", 25f,
                "How far away the wall or ceiling can be (meters).");
            GinSnapSpeed = c.Bind("GinSnapBack", "Speed", 24f,
                "How fast the blade pulls you (meters per second).");

            GinShedCharges = c.Bind("GinShed", "Charges", 1, "Max charges.");
            GinShedRecharge = c.Bind("GinShed", "RechargeSeconds", 45f,
                "Seconds for the charge to come back.");
            // Seconds and SpeedMultiplier are both floats; 1 keeps normal speed, 1.6 is 60%
            // faster.
            GinShedSeconds = c.Bind("GinShed", "Seconds", 2.5f,
                "How long you stay ghostly: nothing can hurt you and monsters lose track of you.");
            GinShedSpeed = c.Bind("GinShed", "SpeedMultiplier", 1.6f,
                "Your speed while ghostly (1 = normal).");

            GinYariCharges = c.Bind("GinKamishiniNoYari", "Charges", 1, "Max charges.");
            GinYariRecharge = c.Bind("GinKamishiniNoYari", "RechargeSeconds", 120f,
                "Seconds for the charge to come back.");
            GinYariRange = c.Bind("GinKamishiniNoYari", "Range", 45f,
                "How far the blade shoots out (meters). Walls stop it.");
            GinYariWidth = c.Bind("GinKamishiniNoYari", "Width", 1f,
                "How wide a path the blade cuts (meters).");
            // EnemyDamage is dealt on the cut, and the two poison entries below add to it over
            // time.
            GinYariEnemyDamage = c.Bind("GinKamishiniNoYari", "EnemyDamage", 80,
                "Damage to every monster along the blade, before the poison.");
            GinYariPlayerDamage = c.Bind("GinKamishiniNoYari", "PlayerDamage", 30,
                "Damage to other players along it when FriendlyFire is on (no poison).");
            GinYariPropDamage = c.Bind("GinKamishiniNoYari", "PropDamage", 200,
                "Damage to breakable objects along it.");
            // With the defaults the poison is 10 per second for 6 seconds, so 60 on top of the 80
            // from the cut if it runs its full time.
            GinYariPoisonPerSecond = c.Bind("GinKamishiniNoYari", "PoisonPerSecond", 10,
                "Poison damage each second to every monster the blade cut.");
            GinYariPoisonSeconds = c.Bind("GinKamishiniNoYari", "PoisonSeconds", 6f,
                "How long the poison lasts.");
            // Secret bool defaulting to true, in the spell's own section like the other wands'
            // hidden spells.
            GinYariSecret = c.Bind("GinKamishiniNoYari", "Secret", true,
                "Hide Kamishini no Yari from the wand's spell list (it still works by voice).");
        }

        /// <summary>
        /// Binds the Giyu wand's settings with the same structure as the other four methods: name,
        /// five phrases in "Incantations", then one section per spell.
        /// </summary>
        private static void BindGiyu(ConfigFile c)
        {
            GiyuWandName = c.Bind("GiyuWand", "WandName", "Giyu Wand",
                "Name shown in the shop and when holding the wand.");

            // The Giyu phrase keys all start with "Giyu", keeping them unique within the section
            // every wand shares.
            GiyuDancePhrase = c.Bind("Incantations", "GiyuFlowingDance", "FLOWING DANCE | WATER DANCE",
                "Giyu Wand. Say 'flowing dance'. Separate alternatives with |. Restart the game after changing.");
            GiyuBasinPhrase = c.Bind("Incantations", "GiyuWaterfallBasin", "WATERFALL BASIN | WATERFALL",
                "Giyu Wand. Say 'waterfall basin'. Restart the game after changing.");
            GiyuWhirlpoolPhrase = c.Bind("Incantations", "GiyuWhirlpool", "WHIRLPOOL | WATER WHIRL",
                "Giyu Wand. Say 'whirlpool'. Restart the game after changing.");
            GiyuStepPhrase = c.Bind("Incantations", "GiyuWaterStep", "WATER STEP | WATER GLIDE",
                "Giyu Wand. Say 'water step'. Restart the game after changing.");
            GiyuCalmPhrase = c.Bind("Incantations", "GiyuDeadCalm", "DEAD CALM | ELEVENTH FORM",
                "Secret Giyu Wand spell. Say 'dead calm'. Restart the game after changing.");

            GiyuDanceCharges = c.Bind("GiyuFlowingDance", "Charges", 2, "Max charges.");
            GiyuDanceRecharge = c.Bind("GiyuFlowingDance", "RechargeSeconds", 25f,
                "Seconds for each used charge to come back.");
            // Seconds is how long the slashing goes on, and Reach is its distance in front of the
            // player.
            GiyuDanceSeconds = c.Bind("GiyuFlowingDance", "Seconds", 3f,
                "How long you keep slashing as you move.");
            GiyuDanceReach = c.Bind("GiyuFlowingDance", "Reach", 2.4f,
                "How far in front of you each slash reaches (meters).");
            // The description gives about three slashes a second, so over the default 3 seconds
            // that is roughly nine slashes of 16 damage each.
            GiyuDanceEnemyDamage = c.Bind("GiyuFlowingDance", "EnemyDamage", 16,
                "Damage of each slash (about 3 a second) to monsters.");
            GiyuDancePlayerDamage = c.Bind("GiyuFlowingDance", "PlayerDamage", 5,
                "Damage of each slash to other players when FriendlyFire is on.");
            GiyuDancePropDamage = c.Bind("GiyuFlowingDance", "PropDamage", 50,
                "Damage of each slash to breakable objects.");

            GiyuBasinCharges = c.Bind("GiyuWaterfallBasin", "Charges", 2, "Max charges.");
            GiyuBasinRecharge = c.Bind("GiyuWaterfallBasin", "RechargeSeconds", 22f,
                "Seconds for each used charge to come back.");
            // Range is how far away the cut can land, and Radius is the size of the crash around
            // that point; they are separate distances.
            GiyuBasinRange = c.Bind("GiyuWaterfallBasin", "Range", 10f,
                "How far away the cut can land (meters).");
            GiyuBasinRadius = c.Bind("GiyuWaterfallBasin", "Radius", 2f,
                "Size of the crash (meters).");
            GiyuBasinEnemyDamage = c.Bind("GiyuWaterfallBasin", "EnemyDamage", 80,
                "Damage to monsters under it.");
            GiyuBasinPlayerDamage = c.Bind("GiyuWaterfallBasin", "PlayerDamage", 20,
                "Damage to other players under it when FriendlyFire is on.");
            GiyuBasinPropDamage = c.Bind("GiyuWaterfallBasin", "PropDamage", 200,
                "Damage to breakable objects under it.");
            // StunSeconds is a float duration, like the Gauche shield's StunSeconds, under this
            // spell's own section.
            GiyuBasinStunSeconds = c.Bind("GiyuWaterfallBasin", "StunSeconds", 1.5f,
                "How long monsters it hits can't move or attack.");

            GiyuWhirlpoolCharges = c.Bind("GiyuWhirlpool", "Charges", 1, "Max charges.");
            GiyuWhirlpoolRecharge = c.Bind("GiyuWhirlpool", "RechargeSeconds", 35f,
                "Seconds for the charge to come back.");
            GiyuWhirlpoolRange = c.Bind("GiyuWhirlpool", "Range", 15f,
                "How far away you can open it (meters).");
            GiyuWhirlpoolRadius = c.Bind("GiyuWhirlpool", "Radius", 5f,
                "How far it pulls from (meters).");
            GiyuWhirlpoolSeconds = c.Bind("GiyuWhirlpool", "Seconds", 5f,
                "How long it spins.");
            // Pull is a float strength with no unit given; DamagePerSecond is an int.
            GiyuWhirlpoolPull = c.Bind("GiyuWhirlpool", "Pull", 14f,
                "How hard it drags monsters and loose objects in.");
            GiyuWhirlpoolDamagePerSecond = c.Bind("GiyuWhirlpool", "DamagePerSecond", 8,
                "Damage per second to monsters held in the middle.");

            GiyuStepCharges = c.Bind("GiyuWaterStep", "Charges", 1, "Max charges.");
            GiyuStepRecharge = c.Bind("GiyuWaterStep", "RechargeSeconds", 45f,
                "Seconds for the charge to come back.");
            GiyuStepSeconds = c.Bind("GiyuWaterStep", "Seconds", 10f,
                "How long you glide.");
            // SpeedMultiplier works as a ratio like Gin's Shed: 1.8 means 80% faster.
            GiyuStepSpeed = c.Bind("GiyuWaterStep", "SpeedMultiplier", 1.8f,
                "How much faster you move (and you don't run out of stamina).");

            GiyuCalmCharges = c.Bind("GiyuDeadCalm", "Charges", 1, "Max charges.");
            GiyuCalmRecharge = c.Bind("GiyuDeadCalm", "RechargeSeconds", 140f,
                "Seconds for the charge to come back.");
            GiyuCalmSeconds = c.Bind("GiyuDeadCalm", "Seconds", 6f,
                "How long the stillness lasts: nothing can hurt you.");
            // Reach and CutEverySeconds together set the cut rate for each monster within range:
            // at 0.4 s that is 2.5 cuts a second, 20 damage each.
            GiyuCalmReach = c.Bind("GiyuDeadCalm", "Reach", 3f,
                "Monsters that come this close are cut down (meters).");
            GiyuCalmCutDamage = c.Bind("GiyuDeadCalm", "CutDamage", 20,
                "Damage of each cut.");
            GiyuCalmCutEvery = c.Bind("GiyuDeadCalm", "CutEverySeconds", 0.4f,
                "Time between cuts on each monster that close.");
            // The last Secret bool in the file; every wand has one for its fifth spell, each
            // defaulting to true.
            GiyuCalmSecret = c.Bind("GiyuDeadCalm", "Secret", true,
                "Hide Dead Calm from the wand's spell list (it still works by voice).");
        }
    }
}
