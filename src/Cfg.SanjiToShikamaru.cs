/*
 * Registers every tunable setting for five wands, plus one shop switch per series, with a BepInEx
 * ConfigFile, and keeps each returned ConfigEntry in a static field of Cfg so spell code can read
 * the current value later. Each wand's Bind method takes the shared file and makes one Bind call
 * per setting. The calls cover the wand's display name, its voice phrases in the common
 * Incantations section, and then charges, recharge time and tuning values in a section per spell.
 * BindSeries fills SeriesShop from SeriesNames, and SeriesOn reads that map back, treating
 * anything it cannot look up as switched on. These methods must run with the file before any of
 * the fields they assign is read.
 */
using BepInEx.Configuration;
using System;
using System.Linq;

namespace JujutsuWand
{
    /// <summary>
    /// Shared config file for all wands plus the series of each spell's wand.
    /// </summary>
    internal static partial class Cfg
    {
        /// <summary>
        /// Binds the Sanji wand's name, its five voice phrases and the settings of its five spells.
        /// Each entry's generic type is inferred from its default literal: 2 gives a
        /// ConfigEntry&lt;int&gt; and 20f gives a ConfigEntry&lt;float&gt;. Changing a default's
        /// suffix therefore changes the entry's type, and the field it is stored in must match.
        /// </summary>
        private static void BindSanji(ConfigFile c)
        {
            // BepInEx identifies an entry by section and key together. Each wand binds WandName in
            // its own section, so the repeated key never collides between wands.
            SanjiWandName = c.Bind("SanjiWand", "WandName", "Sanji Wand",
                "Name shown in the shop and when holding the wand.");

            // Every wand puts its phrases in the one Incantations section, so each phrase key must
            // be unique across all wands. Each default lists spoken alternatives in capitals,
            // split by a bar, and some are spelled as they sound, such as CON CA SAY.
            SanjiDiablePhrase = c.Bind("Incantations", "SanjiDiableJambe", "DIABLE JAMBE | DEVIL LEG",
                "Sanji Wand. Say 'diable jambe'. Separate alternatives with |. Restart the game after changing.");
            SanjiConcassePhrase = c.Bind("Incantations", "SanjiConcasse", "CON CA SAY | HEEL DROP",
                "Sanji Wand. Say 'concasse'. Restart the game after changing.");
            SanjiSkyPhrase = c.Bind("Incantations", "SanjiSkyWalk", "SKY WALK | AIR WALK",
                "Sanji Wand. Say 'sky walk'. Restart the game after changing.");
            SanjiCookPhrase = c.Bind("Incantations", "SanjiCooking", "COOKING TIME | DINNER IS SERVED",
                "Sanji Wand. Say 'cooking time'. Restart the game after changing.");
            // This phrase belongs to the spell that SanjiIfritSecret hides from the spell list, so
            // the two entries belong together when either is renamed.
            SanjiIfritPhrase = c.Bind("Incantations", "SanjiIfritJambe", "IF REET JAMBE | BLUE FLAME LEG",
                "Secret Sanji Wand spell. Say 'ifrit jambe'. Restart the game after changing.");

            // Diable Jambe
            SanjiDiableCharges = c.Bind("SanjiDiableJambe", "Charges", 2, "Max charges.");
            // Charges and RechargeSeconds recur under the same key names in every spell section
            // and stay separate only because their sections differ. The Incantations key
            // SanjiDiableJambe and the section SanjiDiableJambe are likewise two unrelated
            // entries.
            SanjiDiableRecharge = c.Bind("SanjiDiableJambe", "RechargeSeconds", 20f,
                "Seconds for each used charge to come back.");
            SanjiDiableLunge = c.Bind("SanjiDiableJambe", "LungeDistance", 3f,
                "How far you lunge forward into the kick (meters); walls stop you.");
            SanjiDiableReach = c.Bind("SanjiDiableJambe", "Reach", 4f,
                "How far the flaming kick reaches from where you land (meters).");
            SanjiDiableArc = c.Bind("SanjiDiableJambe", "ArcDegrees", 130f,
                "How wide the kick sweeps in front of you (degrees).");
            // The damage entries are ints while Force and the distances are floats, so their
            // defaults must keep those literal forms to match their fields.
            SanjiDiableEnemyDamage = c.Bind("SanjiDiableJambe", "EnemyDamage", 70,
                "Damage to each monster kicked.");
            SanjiDiablePlayerDamage = c.Bind("SanjiDiableJambe", "PlayerDamage", 25,
                "Damage to other players kicked when FriendlyFire is on.");
            SanjiDiablePropDamage = c.Bind("SanjiDiableJambe", "PropDamage", 150,
                "Damage to breakable objects kicked.");
            SanjiDiableForce = c.Bind("SanjiDiableJambe", "Force", 16f,
                "How hard the kick throws what it hits.");
            // Going by the descriptions, the defaults of 5 per second for 3 seconds add about 15
            // burn damage on top of the 70 from the kick.
            SanjiDiableBurnPerSecond = c.Bind("SanjiDiableJambe", "BurnPerSecond", 5,
                "Burn damage each kicked monster takes every second afterwards.");
            SanjiDiableBurnSeconds = c.Bind("SanjiDiableJambe", "BurnSeconds", 3f,
                "How long kicked monsters burn.");

            // Concasse
            SanjiConcasseCharges = c.Bind("SanjiConcasse", "Charges", 2, "Max charges.");
            SanjiConcasseRecharge = c.Bind("SanjiConcasse", "RechargeSeconds", 25f,
                "Seconds for each used charge to come back.");
            // Renaming a section or key makes BepInEx bind a fresh entry at its default, so a
            // value saved under the old name in a player's file is no longer read.
            SanjiConcasseLeap = c.Bind("SanjiConcasse", "LeapDistance", 3f,
                "How far forward you leap before the heel comes down (meters); walls stop you.");
            SanjiConcasseRadius = c.Bind("SanjiConcasse", "Radius", 3f,
                "Size of the slam where your heel lands (meters).");
            SanjiConcasseEnemyDamage = c.Bind("SanjiConcasse", "EnemyDamage", 40,
                "Damage to each monster in the slam.");
            SanjiConcassePlayerDamage = c.Bind("SanjiConcasse", "PlayerDamage", 15,
                "Damage to other players in the slam when FriendlyFire is on.");
            SanjiConcassePropDamage = c.Bind("SanjiConcasse", "PropDamage", 120,
                "Damage to breakable objects in the slam.");
            // A float, so fractional stun times such as 1.5 are accepted.
            SanjiConcasseStunSeconds = c.Bind("SanjiConcasse", "StunSeconds", 3f,
                "How long monsters in the slam are stunned (can't move or attack).");

            // Sky Walk
            SanjiSkyCharges = c.Bind("SanjiSkyWalk", "Charges", 1, "Max charges.");
            SanjiSkyRecharge = c.Bind("SanjiSkyWalk", "RechargeSeconds", 60f,
                "Seconds for the charge to come back.");
            SanjiSkySeconds = c.Bind("SanjiSkyWalk", "Seconds", 20f,
                "How long you can kick off the air.");
            // AirJumps and Seconds are separate limits, and the descriptions say either one can
            // end the effect.
            SanjiSkyJumps = c.Bind("SanjiSkyWalk", "AirJumps", 5,
                "How many times you can jump off thin air (press jump while in the air) before it runs out.");
            SanjiSkyJumpSpeed = c.Bind("SanjiSkyWalk", "JumpSpeed", 7f,
                "How strongly each air jump launches you upward (meters per second).");

            // Sanji's Cooking
            SanjiCookCharges = c.Bind("SanjiCooking", "Charges", 1, "Max charges.");
            SanjiCookRecharge = c.Bind("SanjiCooking", "RechargeSeconds", 70f,
                "Seconds for the charge to come back.");
            SanjiCookRadius = c.Bind("SanjiCooking", "Radius", 10f,
                "Every player within this distance of you (you included) gets a plate (meters).");
            // An int. The description sets it against players' 100 health, so the default of 40
            // restores 40 percent.
            SanjiCookHealth = c.Bind("SanjiCooking", "Health", 40,
                "Health each plate gives back (players have 100).");

            // Ifrit Jambe
            SanjiIfritCharges = c.Bind("SanjiIfritJambe", "Charges", 1, "Max charges.");
            SanjiIfritRecharge = c.Bind("SanjiIfritJambe", "RechargeSeconds", 150f,
                "Seconds for the charge to come back.");
            SanjiIfritSeconds = c.Bind("SanjiIfritJambe", "Seconds", 15f,
                "How long your legs burn with blue fire.");
            SanjiIfritSpeed = c.Bind("SanjiIfritJambe", "SpeedMultiplier", 1.3f,
                "How much faster you move meanwhile.");
            SanjiIfritReach = c.Bind("SanjiIfritJambe", "Reach", 3.5f,
                "How close a monster must be for you to kick it automatically (meters).");
            SanjiIfritKickEvery = c.Bind("SanjiIfritJambe", "SecondsBetweenKicks", 0.5f,
                "How often you kick (each kick explodes on the nearest monster in reach).");
            SanjiIfritBlastRadius = c.Bind("SanjiIfritJambe", "BlastRadius", 2f,
                "Size of each kick's blue explosion (meters).");
            SanjiIfritEnemyDamage = c.Bind("SanjiIfritJambe", "EnemyDamage", 45,
                "Damage of each kick's explosion to monsters.");
            SanjiIfritPropDamage = c.Bind("SanjiIfritJambe", "PropDamage", 100,
                "Damage of each kick's explosion to breakable objects.");
            // A bool that defaults to true, so Ifrit Jambe starts hidden from the list while its
            // phrase still works.
            SanjiIfritSecret = c.Bind("SanjiIfritJambe", "Secret", true,
                "Hide Ifrit Jambe from the wand's spell list (it still works by voice).");
        }

        /// <summary>
        /// Binds the Sasori wand's name, four voice phrases and four spell sections. The phrase
        /// keys and section names do not always match: the phrase key is SasoriPoisonNeedleBarrage
        /// but the section is SasoriPoisonNeedles, so each name has to be looked up as written.
        /// </summary>
        private static void BindSasori(ConfigFile c)
        {
            SasoriWandName = c.Bind("SasoriWand", "WandName", "Sasori Wand",
                "Name shown in the shop and when holding the wand.");

            SasoriNeedlesPhrase = c.Bind("Incantations", "SasoriPoisonNeedleBarrage",
                "POISON NEEDLE BARRAGE | NEEDLE BARRAGE | POISON NEEDLES",
                "Sasori Wand. Say 'poison needle barrage' (or 'needle barrage'). Separate alternatives with |. Restart the game after changing.");
            // A phrase can carry several spellings of one word, here three, and its description
            // says saying it again ends the effect early.
            SasoriHirukoPhrase = c.Bind("Incantations", "SasoriHiruko", "HIRU KO | HERO KO | HIRO KO",
                "Sasori Wand. Say 'hiruko' ('hiruko' isn't in the speech dictionary, so it's heard as HIRU KO); say it again to climb out. Restart the game after changing.");
            SasoriIronSandPhrase = c.Bind("Incantations", "SasoriIronSandDrizzle", "IRON SAND DRIZZLE | IRON SAND",
                "Sasori Wand. Say 'iron sand drizzle' (or just 'iron sand') while aiming where it should rain. Restart the game after changing.");
            SasoriPuppetsPhrase = c.Bind("Incantations", "SasoriHundredPuppets",
                "PERFORMANCE OF A HUNDRED PUPPETS | HUNDRED PUPPETS",
                "Sasori Wand. Say 'performance of a hundred puppets' (or just 'hundred puppets'). Restart the game after changing.");

            // Poison Needle Barrage
            SasoriNeedlesCharges = c.Bind("SasoriPoisonNeedles", "Charges", 3, "Max charges.");
            SasoriNeedlesRecharge = c.Bind("SasoriPoisonNeedles", "RechargeSeconds", 12f,
                "Seconds for each used charge to come back.");
            SasoriNeedlesRange = c.Bind("SasoriPoisonNeedles", "Range", 14f,
                "How far the needles fly (meters). They stop at walls.");
            SasoriNeedlesConeAngle = c.Bind("SasoriPoisonNeedles", "ConeAngle", 25f,
                "How wide the spray is: degrees from the middle of your aim to its edge.");
            SasoriNeedlesEnemyDamage = c.Bind("SasoriPoisonNeedles", "EnemyDamage", 8,
                "Damage the needles do to each monster they hit, on top of the poison (monsters have ~100 health).");
            SasoriNeedlesPlayerDamage = c.Bind("SasoriPoisonNeedles", "PlayerDamage", 5,
                "Damage to other players when FriendlyFire is on (never you), on top of the poison.");
            SasoriNeedlesPropDamage = c.Bind("SasoriPoisonNeedles", "PropDamage", 20,
                "Damage to breakable objects in the spray.");
            // The three poison entries are floats while the needle hit damages are ints. The
            // descriptions say Hiruko's tail uses the same per-second poison rate but its own
            // duration, StabPoisonSeconds.
            SasoriPoisonSeconds = c.Bind("SasoriPoisonNeedles", "PoisonSeconds", 6f,
                "How long the needles' poison lasts. Poisoning something again starts the time over.");
            // At the defaults, 6 per second for 6 seconds is about 36 poison damage to a monster,
            // on top of the 8 from the needles.
            SasoriPoisonEnemyDps = c.Bind("SasoriPoisonNeedles", "PoisonDamagePerSecond", 6f,
                "Poison damage per second to a monster (Hiruko's tail uses the same poison).");
            SasoriPoisonPlayerDps = c.Bind("SasoriPoisonNeedles", "PoisonPlayerDamagePerSecond", 3f,
                "Poison damage per second to another player when FriendlyFire is on.");

            // Hiruko (the Hiruko puppet)
            SasoriHirukoCharges = c.Bind("SasoriHiruko", "Charges", 1, "Max charges.");
            SasoriHirukoRecharge = c.Bind("SasoriHiruko", "RechargeSeconds", 60f,
                "Seconds for the charge to come back. Saying it again to climb out early is free.");
            SasoriHirukoDuration = c.Bind("SasoriHiruko", "DurationSeconds", 20f,
                "How long you stay inside the puppet.");
            // A fraction of each hit that still gets through. At the default 0.2, a 50-damage hit
            // would come through as 10, and knockback is scaled the same way.
            SasoriHirukoDamageTaken = c.Bind("SasoriHiruko", "DamageTaken", 0.2f,
                "How much of each hit still reaches you inside the puppet (0.2 = 80% less). Knockback is cut the same way.");
            // A multiplier on walking and running speed, not a speed in meters per second; 0.55 is
            // just over half speed.
            SasoriHirukoSpeed = c.Bind("SasoriHiruko", "SpeedMultiplier", 0.55f,
                "Your walking and running speed inside the puppet (0.55 = a bit over half speed).");
            SasoriHirukoTailReach = c.Bind("SasoriHiruko", "TailReach", 2.6f,
                "Monsters this close get stabbed by the tail (meters).");
            SasoriHirukoStabInterval = c.Bind("SasoriHiruko", "StabIntervalSeconds", 1f,
                "Seconds between tail stabs.");
            SasoriHirukoStabDamage = c.Bind("SasoriHiruko", "StabDamage", 15,
                "Damage of each tail stab (also stuns and poisons).");
            SasoriHirukoStabPoisonSeconds = c.Bind("SasoriHiruko", "StabPoisonSeconds", 5f,
                "How long a tail stab's poison lasts.");
            // Defaults to false, and even when true it needs FriendlyFire as well, as its
            // description says.
            SasoriHirukoStabsPlayers = c.Bind("SasoriHiruko", "TailStabsPlayers", false,
                "The tail also stabs other players who come close (only with FriendlyFire on).");
            // GrabDamage below only matters while this is true, because it replaces the instant
            // kill only in that case.
            SasoriHirukoSurvivesGrabs = c.Bind("SasoriHiruko", "SurvivesGrabs", true,
                "A monster's instant-kill grab only does GrabDamage to you while you're inside the puppet.");
            SasoriHirukoGrabDamage = c.Bind("SasoriHiruko", "GrabDamage", 35,
                "Damage an instant-kill grab does instead, inside the puppet.");
            SasoriHirukoThirdPerson = c.Bind("SasoriHiruko", "ThirdPersonCamera", true,
                "Switch to the third-person view while you're inside the puppet, so you can see it.");

            // Iron Sand Drizzle
            SasoriIronSandCharges = c.Bind("SasoriIronSand", "Charges", 1, "Max charges.");
            SasoriIronSandRecharge = c.Bind("SasoriIronSand", "RechargeSeconds", 35f,
                "Seconds for the charge to come back.");
            SasoriIronSandRange = c.Bind("SasoriIronSand", "Range", 30f,
                "How far away you can aim the drizzle (meters).");
            // Radius is measured around the aimed point, which can be up to Range away.
            SasoriIronSandRadius = c.Bind("SasoriIronSand", "Radius", 4.5f,
                "Size of the area the spikes rain on (meters).");
            SasoriIronSandSeconds = c.Bind("SasoriIronSand", "RainSeconds", 3.5f,
                "How long the spikes rain.");
            // At the defaults, 3.5 seconds of rain with one hit every 0.35 seconds gives about 10
            // hits, or roughly 70 damage to a monster that stays inside.
            SasoriIronSandTickSeconds = c.Bind("SasoriIronSand", "TickSeconds", 0.35f,
                "Seconds between hits while it rains.");
            SasoriIronSandEnemyDamage = c.Bind("SasoriIronSand", "EnemyDamage", 7,
                "Damage to each monster in the area per hit.");
            SasoriIronSandPlayerDamage = c.Bind("SasoriIronSand", "PlayerDamage", 3,
                "Damage per hit to other players in the area when FriendlyFire is on (never you).");
            SasoriIronSandPropDamage = c.Bind("SasoriIronSand", "PropDamage", 20,
                "Damage per hit to breakable objects in the area.");

            // Performance of a Hundred Puppets
            SasoriPuppetsCharges = c.Bind("SasoriHundredPuppets", "Charges", 1, "Max charges.");
            SasoriPuppetsRecharge = c.Bind("SasoriHundredPuppets", "RechargeSeconds", 120f,
                "Seconds for the charge to come back.");
            SasoriPuppetsDuration = c.Bind("SasoriHundredPuppets", "DurationSeconds", 12f,
                "How long the puppets fight.");
            SasoriPuppetsRadius = c.Bind("SasoriHundredPuppets", "Radius", 10f,
                "The puppets swarm every monster within this distance of where you cast it (meters).");
            // An int that only sets how many puppets are shown; the damage comes from the tick
            // entries that follow.
            SasoriPuppetsCount = c.Bind("SasoriHundredPuppets", "Puppets", 100,
                "How many puppets drop down (just for show: fewer is lighter on slow machines).");
            // At the defaults, 12 seconds with an attack every 0.5 seconds is about 24 attacks, or
            // around 120 damage to a monster that stays in range.
            SasoriPuppetsTickSeconds = c.Bind("SasoriHundredPuppets", "TickSeconds", 0.5f,
                "Seconds between the puppets' attacks.");
            SasoriPuppetsEnemyDamage = c.Bind("SasoriHundredPuppets", "EnemyDamage", 5,
                "Damage to each monster in the area per attack (doesn't stun).");
            SasoriPuppetsPropDamage = c.Bind("SasoriHundredPuppets", "PropDamage", 15,
                "Damage per attack to a couple of breakable objects in the area (never valuables).");
        }

        /// <summary>
        /// Binds the Secre wand's name, five voice phrases and five spell sections, following the
        /// same section and key pattern as the other wands.
        /// </summary>
        private static void BindSecre(ConfigFile c)
        {
            SecreWandName = c.Bind("SecreWand", "WandName", "Secre Wand",
                "Name shown in the shop and when holding the wand.");

            SecreShotPhrase = c.Bind("Incantations", "SecreSealShot", "SEAL SHOT | SEALING SHOT",
                "Secre Wand spell. Say 'seal shot'. Separate alternatives with |. Restart the game after changing.");
            SecreSealPhrase = c.Bind("Incantations", "SecreSealingMagic", "SEALING MAGIC | SEAL IT AWAY",
                "Secre Wand spell. Say 'sealing magic'. Separate alternatives with |. Restart the game after changing.");
            SecreWoundPhrase = c.Bind("Incantations", "SecreSealWound", "SEAL WOUND | SEAL THE WOUND",
                "Secre Wand spell. Say 'seal wound'. Separate alternatives with |. Restart the game after changing.");
            SecreBirdPhrase = c.Bind("Incantations", "SecreBirdForm", "BIRD FORM | BECOME A BIRD",
                "Secre Wand spell. Say 'bird form'. Separate alternatives with |. Restart the game after changing.");
            // This phrase belongs to the spell that SecreManaSecret hides from the spell list.
            SecreManaPhrase = c.Bind("Incantations", "SecreManaTransfer", "MANA TRANSFER | SHARE MANA",
                "Secret Secre Wand spell. Say 'mana transfer'. Separate alternatives with |. Restart the game after changing.");

            // Seal Shot
            SecreShotCharges = c.Bind("SecreSealShot", "Charges", 3, "Max charges.");
            SecreShotRecharge = c.Bind("SecreSealShot", "RechargeSeconds", 15f,
                "Seconds for each charge to come back.");
            SecreShotRange = c.Bind("SecreSealShot", "Range", 35f,
                "How far the bolt flies (meters).");
            // With Range 35 and Speed 30, a bolt at full range takes a little under 1.2 seconds to
            // arrive, so raising Range without Speed lengthens the flight.
            SecreShotSpeed = c.Bind("SecreSealShot", "Speed", 30f,
                "How fast it flies (meters per second).");
            SecreShotEnemyDamage = c.Bind("SecreSealShot", "EnemyDamage", 55,
                "Damage to the monster it hits.");
            SecreShotPlayerDamage = c.Bind("SecreSealShot", "PlayerDamage", 15,
                "Damage to another player it hits when FriendlyFire is on.");
            SecreShotPropDamage = c.Bind("SecreSealShot", "PropDamage", 60,
                "Damage to a breakable object it hits.");
            SecreShotPinSeconds = c.Bind("SecreSealShot", "PinSeconds", 1.5f,
                "How long the monster it hits is pinned in place.");

            // Sealing Magic
            SecreSealCharges = c.Bind("SecreSealingMagic", "Charges", 1, "Max charges.");
            SecreSealRecharge = c.Bind("SecreSealingMagic", "RechargeSeconds", 35f,
                "Seconds for the charge to come back.");
            SecreSealRange = c.Bind("SecreSealingMagic", "Range", 20f,
                "How far away the monster can be (meters).");
            SecreSealSeconds = c.Bind("SecreSealingMagic", "Seconds", 10f,
                "How long it stays sealed in place.");

            // Seal Wound
            SecreWoundCharges = c.Bind("SecreSealWound", "Charges", 2, "Max charges.");
            SecreWoundRecharge = c.Bind("SecreSealWound", "RechargeSeconds", 30f,
                "Seconds for each charge to come back.");
            SecreWoundRange = c.Bind("SecreSealWound", "Range", 20f,
                "How far away the teammate you look at can be (meters). With nobody in your sights, it heals you.");
            // An int health amount. By its Range description, the heal goes to a teammate in view,
            // or to the caster if nobody is in sight.
            SecreWoundHealth = c.Bind("SecreSealWound", "Health", 50,
                "Health it gives back.");

            // Bird Form
            SecreBirdCharges = c.Bind("SecreBirdForm", "Charges", 1, "Max charges.");
            SecreBirdRecharge = c.Bind("SecreBirdForm", "RechargeSeconds", 60f,
                "Seconds for the charge to come back.");
            SecreBirdSeconds = c.Bind("SecreBirdForm", "Seconds", 20f,
                "How long you're a bird.");
            // Both this and ClimbSpeed are in meters per second; ClimbSpeed covers only the
            // vertical movement from jump and crouch.
            SecreBirdSpeed = c.Bind("SecreBirdForm", "FlySpeed", 10f,
                "Flying speed (meters per second). Fly where you look; jump climbs, crouch dives.");
            SecreBirdClimb = c.Bind("SecreBirdForm", "ClimbSpeed", 6f,
                "Up/down speed while holding jump or crouch (meters per second).");
            SecreBirdThirdPerson = c.Bind("SecreBirdForm", "ThirdPersonCamera", true,
                "Switch to the third-person camera while you're a bird.");

            // Mana Transfer
            SecreManaCharges = c.Bind("SecreManaTransfer", "Charges", 1, "Max charges.");
            SecreManaRecharge = c.Bind("SecreManaTransfer", "RechargeSeconds", 150f,
                "Seconds for the charge to come back.");
            // A float whose zero has a special meaning: the default of 0 reaches every teammate
            // anywhere, and any positive value limits it to that distance.
            SecreManaRadius = c.Bind("SecreManaTransfer", "Radius", 0f,
                "Teammates this close get charges back (meters). 0 = every teammate, wherever they are.");
            // An int count of charges added back to each spell, capped at full by its description.
            SecreManaAmount = c.Bind("SecreManaTransfer", "ChargesGiven", 1,
                "Charges given back to each spell on every wand each teammate holds or carries (never past full).");
            SecreManaSecret = c.Bind("SecreManaTransfer", "Secret", true,
                "Hide Mana Transfer from the wand's spell list (it still works by voice).");
        }

        /// <summary>
        /// Whether a spell box's series is sold in the shop. Anything unsortable counts as On.
        /// </summary>
        public static bool SeriesOn(string series)
            => string.IsNullOrEmpty(series) || !SeriesShop.TryGetValue(series, out var v) || v.Value;

        /// <summary>
        /// Creates one bool entry per name in SeriesNames, in the Series section, keyed by the name
        /// itself with a default of true, and stores it in SeriesShop. SeriesOn reads that map: a
        /// null or empty name, or a name with no entry, counts as on, so every series reads as sold
        /// until this has run.
        /// </summary>
        private static void BindSeries(ConfigFile c)
        {
            // A repeated name binds the same section and key again, and the indexer assignment
            // overwrites the map slot instead of throwing. Because each name becomes a config key,
            // it has to be a string BepInEx accepts as one.
            foreach (var series in SeriesNames)
                SeriesShop[series] = c.Bind("Series", series, true,
                    "Sell the " + series + " series' wands in the shop. Original = the wands from before 0.18.0. " +
                    "Turning a series off doesn't remove its wands from the game.");
        }

        /// <summary>
        /// Binds the Shigaraki wand's name and five spells. Each spell's phrase is bound just
        /// before its own section, while the other wands bind all their phrases first. The order of
        /// Bind calls does not change which saved value an entry reads.
        /// </summary>
        private static void BindShigaraki(ConfigFile c)
        {
            ShigarakiWandName = c.Bind("ShigarakiWand", "WandName", "Shigaraki Wand",
                "Name shown in the shop and when holding the wand.");

            ShigarakiDecayPhrase = c.Bind("Incantations", "ShigarakiDecay", "DECAY TOUCH | FIVE FINGER DECAY",
                "Shigaraki Wand. Say 'decay touch' with what you want to crumble right in front of you. Separate alternatives with |. Restart the game after changing.");

            // Decay: close-range touch
            ShigarakiDecayCharges = c.Bind("ShigarakiDecay", "Charges", 2, "Max charges.");
            ShigarakiDecayRecharge = c.Bind("ShigarakiDecay", "RechargeSeconds", 20f,
                "Seconds for each charge to come back.");
            ShigarakiDecayReach = c.Bind("ShigarakiDecay", "Reach", 4.5f,
                "How far your touch reaches (meters).");
            ShigarakiDecayEnemyDamage = c.Bind("ShigarakiDecay", "EnemyDamage", 30,
                "Damage to the monster when you touch it.");
            // At the defaults, the lasting decay does 15 per second for 4 seconds, about 60, on
            // top of the 30 from the touch.
            ShigarakiDecayDecayPerSecond = c.Bind("ShigarakiDecay", "DecayPerSecond", 15,
                "Damage the decay keeps doing to the monster each second.");
            ShigarakiDecayDecaySeconds = c.Bind("ShigarakiDecay", "DecaySeconds", 4f,
                "How long the decay keeps eating at the monster.");
            ShigarakiDecayPlayerDamage = c.Bind("ShigarakiDecay", "PlayerDamage", 20,
                "Damage to another player you touch (FriendlyFire on).");
            // Set well above the other prop damages so that, per its description, one touch
            // crumbles any breakable object; WavePropDamage uses the same 500.
            ShigarakiDecayPropDamage = c.Bind("ShigarakiDecay", "PropDamage", 500,
                "Damage to a breakable object you touch (enough to crumble anything).");

            ShigarakiAuraPhrase = c.Bind("Incantations", "ShigarakiMenacingAura", "MENACING AURA | DREAD AURA",
                "Shigaraki Wand. Say 'menacing aura'. Separate alternatives with |. Restart the game after changing.");

            // Menacing Aura
            ShigarakiAuraCharges = c.Bind("ShigarakiMenacingAura", "Charges", 1, "Max charges.");
            ShigarakiAuraRecharge = c.Bind("ShigarakiMenacingAura", "RechargeSeconds", 40f,
                "Seconds for the charge to come back.");
            ShigarakiAuraRadius = c.Bind("ShigarakiMenacingAura", "Radius", 10f,
                "Monsters within this distance that can see you freeze (meters).");
            ShigarakiAuraSeconds = c.Bind("ShigarakiMenacingAura", "Seconds", 5f,
                "How long they freeze in dread.");

            ShigarakiDoorPhrase = c.Bind("Incantations", "ShigarakiDecayDoor", "DECAY DOOR | CRUMBLE DOOR",
                "Shigaraki Wand. Say 'decay door' while looking at a locked door. Separate alternatives with |. Restart the game after changing.");

            // Decay Door
            ShigarakiDoorCharges = c.Bind("ShigarakiDecayDoor", "Charges", 1, "Max charges.");
            ShigarakiDoorRecharge = c.Bind("ShigarakiDecayDoor", "RechargeSeconds", 120f,
                "Seconds for the charge to come back.");
            ShigarakiDoorReach = c.Bind("ShigarakiDecayDoor", "Reach", 5f,
                "How far away the door can be (meters).");
            // A bool that defaults to true. Its description says frozen doors stay shut whatever
            // this is set to.
            ShigarakiDoorKeyedDoors = c.Bind("ShigarakiDecayDoor", "KeyedDoors", true,
                "Also crumble doors that need a key. Frozen doors never open.");

            // Warp Gate
            ShigarakiWarpPhrase = c.Bind("Incantations", "ShigarakiWarpGate", "WARP GATE | BLACK MIST",
                "Shigaraki Wand. Say 'warp gate' while looking where you want to go. Separate alternatives with |. Restart the game after changing.");
            // The Warp Gate phrase comes before its comment and section, but it is still an
            // ordinary Incantations key like the others.
            ShigarakiWarpCharges = c.Bind("ShigarakiWarpGate", "Charges", 2, "Max charges.");
            ShigarakiWarpRecharge = c.Bind("ShigarakiWarpGate", "RechargeSeconds", 40f,
                "Seconds for each charge to come back.");
            ShigarakiWarpRange = c.Bind("ShigarakiWarpGate", "Range", 25f,
                "How far away the spot can be (meters). You must be able to see it.");

            // This phrase belongs to the spell that ShigarakiWaveSecret hides from the spell list.
            ShigarakiWavePhrase = c.Bind("Incantations", "ShigarakiDecayWave", "DECAY WAVE | WAVE OF DECAY",
                "Shigaraki Wand. Secret Shigaraki Wand spell. Say 'decay wave'. Separate alternatives with |. Restart the game after changing.");

            // Decay Wave
            ShigarakiWaveCharges = c.Bind("ShigarakiDecayWave", "Charges", 1, "Max charges.");
            ShigarakiWaveRecharge = c.Bind("ShigarakiDecayWave", "RechargeSeconds", 160f,
                "Seconds for the charge to come back.");
            ShigarakiWaveRadius = c.Bind("ShigarakiDecayWave", "Radius", 14f,
                "How far the decay spreads across the floor (meters).");
            // At the defaults, spreading 14 meters in 1.5 seconds is roughly 9.3 meters per
            // second, so changing Radius alone also changes how fast the wave moves outward.
            ShigarakiWaveSeconds = c.Bind("ShigarakiDecayWave", "Seconds", 1.5f,
                "How long it takes to spread all the way.");
            ShigarakiWaveEnemyDamage = c.Bind("ShigarakiDecayWave", "EnemyDamage", 80,
                "Damage to each monster it reaches.");
            ShigarakiWavePlayerDamage = c.Bind("ShigarakiDecayWave", "PlayerDamage", 25,
                "Damage to other players it reaches (FriendlyFire on).");
            ShigarakiWavePropDamage = c.Bind("ShigarakiDecayWave", "PropDamage", 500,
                "Damage to breakable objects it reaches.");
            ShigarakiWaveSecret = c.Bind("ShigarakiDecayWave", "Secret", true,
                "Hide Decay Wave from the wand's spell list (it still works by voice).");
        }

        /// <summary>
        /// Binds the Shikamaru wand's name, four voice phrases and four spell sections.
        /// </summary>
        private static void BindShikamaru(ConfigFile c)
        {
            ShikamaruWandName = c.Bind("ShikamaruWand", "WandName", "Shikamaru Wand",
                "Name shown in the shop and when holding the wand.");

            ShikamaruPossessionPhrase = c.Bind("Incantations", "ShikamaruShadowPossession", "SHADOW POSSESSION | SHADOW POSSESSION JUTSU",
                "Shikamaru Wand. Say 'shadow possession' while aiming at a monster. Separate alternatives with |. Restart the game after changing.");
            ShikamaruNeckBindPhrase = c.Bind("Incantations", "ShikamaruShadowNeckBind", "SHADOW NECK BIND | NECK BIND",
                "Shikamaru Wand. Say 'shadow neck bind' (or 'neck bind'). Restart the game after changing.");
            ShikamaruSewingPhrase = c.Bind("Incantations", "ShikamaruShadowSewing", "SHADOW SEWING | SHADOW STITCH",
                "Shikamaru Wand. Say 'shadow sewing' (or 'shadow stitch'). Restart the game after changing.");
            ShikamaruMassPhrase = c.Bind("Incantations", "ShikamaruMassShadowPossession", "MASS SHADOW POSSESSION | MASS SHADOW",
                "Shikamaru Wand. Say 'mass shadow possession' (or 'mass shadow'). Restart the game after changing.");

            // Shadow Possession
            ShikamaruPossessionCharges = c.Bind("ShikamaruShadowPossession", "Charges", 2, "Max charges.");
            ShikamaruPossessionRecharge = c.Bind("ShikamaruShadowPossession", "RechargeSeconds", 25f,
                "Seconds for each used charge to come back. No monster gives the charge back.");
            ShikamaruPossessionRange = c.Bind("ShikamaruShadowPossession", "Range", 25f,
                "How far your shadow can stretch (meters).");
            // At the defaults, the shadow needs up to about 1 second (25 meters at 25 meters per
            // second) to connect before DurationSeconds begins to count.
            ShikamaruPossessionShadowSpeed = c.Bind("ShikamaruShadowPossession", "ShadowSpeed", 25f,
                "How fast your shadow races across the floor (meters per second).");
            ShikamaruPossessionDuration = c.Bind("ShikamaruShadowPossession", "DurationSeconds", 6f,
                "How long the monster is caught and copies your movements once the shadow connects.");

            // Shadow Neck Bind
            ShikamaruNeckBindCharges = c.Bind("ShikamaruShadowNeckBind", "Charges", 2, "Max charges.");
            ShikamaruNeckBindRecharge = c.Bind("ShikamaruShadowNeckBind", "RechargeSeconds", 25f,
                "Seconds for each used charge to come back. No monster gives the charge back.");
            // Its description makes a monster held by Shadow Possession the first pick, which
            // links this spell to the one above.
            ShikamaruNeckBindRange = c.Bind("ShikamaruShadowNeckBind", "Range", 25f,
                "How far away the monster can be (meters). A monster caught by your Shadow Possession is always picked first.");
            ShikamaruNeckBindDuration = c.Bind("ShikamaruShadowNeckBind", "DurationSeconds", 4f,
                "How long the shadow hands hold and squeeze.");
            // Its description splits this over two squeezes a second, so at the defaults that is
            // about 7.5 per squeeze and around 60 over the 4-second hold.
            ShikamaruNeckBindDamagePerSecond = c.Bind("ShikamaruShadowNeckBind", "DamagePerSecond", 15,
                "Damage to the monster each second while it's held (in two squeezes a second).");

            // Shadow Sewing
            ShikamaruSewingCharges = c.Bind("ShikamaruShadowSewing", "Charges", 2, "Max charges.");
            ShikamaruSewingRecharge = c.Bind("ShikamaruShadowSewing", "RechargeSeconds", 20f,
                "Seconds for each used charge to come back. No monsters give the charge back.");
            ShikamaruSewingRange = c.Bind("ShikamaruShadowSewing", "Range", 15f,
                "Monsters this close to you (and not behind a wall) get pinned (meters).");
            // The 1 to 8 range appears only in the description. No acceptable-value range is
            // passed to Bind, so the entry keeps whatever number the file holds.
            ShikamaruSewingMaxTargets = c.Bind("ShikamaruShadowSewing", "MaxTargets", 3,
                "Most monsters pinned at once (nearest first, 1-8).");
            ShikamaruSewingDuration = c.Bind("ShikamaruShadowSewing", "DurationSeconds", 5f,
                "How long they stay pinned.");
            ShikamaruSewingDamage = c.Bind("ShikamaruShadowSewing", "Damage", 10,
                "Damage to each monster when a tendril pierces it.");

            // Mass Shadow Possession
            ShikamaruMassCharges = c.Bind("ShikamaruMassShadowPossession", "Charges", 1, "Max charges.");
            ShikamaruMassRecharge = c.Bind("ShikamaruMassShadowPossession", "RechargeSeconds", 150f,
                "Seconds for the charge to come back. No monsters in the circle gives the charge back.");
            ShikamaruMassRadius = c.Bind("ShikamaruMassShadowPossession", "Radius", 20f,
                "Size of the circle of shadow (meters).");
            // As with Shadow Sewing, the 1 to 20 range is only in the description and Bind is
            // given no bounds.
            ShikamaruMassMaxTargets = c.Bind("ShikamaruMassShadowPossession", "MaxTargets", 6,
                "Most monsters pulled into the darkness at once (nearest first, 1-20).");
            // A float. Its description says the pull ends with the monster swallowed and counted
            // as a kill.
            ShikamaruMassPullSeconds = c.Bind("ShikamaruMassShadowPossession", "PullSeconds", 2.5f,
                "How long a caught monster struggles before the darkness swallows it (it counts as a kill).");
            // A bool that defaults to false, so by its description the shadows reach only monsters
            // that are not behind walls.
            ShikamaruMassThroughWalls = c.Bind("ShikamaruMassShadowPossession", "ThroughWalls", false,
                "Let the shadows reach monsters behind walls.");
        }
    }
}
