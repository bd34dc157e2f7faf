/*
 * Registers the settings for five wands with BepInEx. Each Bind method takes the plugin's
 * ConfigFile and binds a display name, four voice phrases and the per-spell charges, recharge
 * times and tuning values, storing every returned ConfigEntry in a static member of Cfg. All
 * phrase entries share the Incantations section, so their keys must stay unique across every wand.
 * Tuning values go into one section per spell. Each method has to run on the ConfigFile before
 * anything reads the entries it assigns; none of the five reads an entry itself.
 */
using System;
using BepInEx.Configuration;
using UnityEngine;

namespace JujutsuWand
{
    internal static partial class Cfg
    {
        /// <summary>
        /// Binds the Orochimaru wand: its name, four phrases, then the StrikingShadowSnakes,
        /// SwordOfKusanagi, CurseMarkOfHeaven and GiantSnake sections. Bind uses the value already
        /// stored under a section and key, and writes the default only when that pair is absent.
        /// Renaming either string makes it a new entry: players' edited values stop applying, and
        /// the old line stays unused in the file.
        /// </summary>
        private static void BindOrochimaru(ConfigFile c)
        {
            // The entry's type comes from the default literal, so a string default here gives a
            // string entry.
            OrochimaruWandName = c.Bind("OrochimaruWand", "WandName", "Orochimaru Wand",
                "Name shown in the shop and when holding the wand.");
            // Phrase defaults keep several spoken forms in one upper-case string joined by |. The
            // key only has to be unique inside Incantations; reusing it as a tuning section name
            // elsewhere does not clash, because section and key are looked up together.
            ShadowSnakesPhrase = c.Bind("Incantations", "StrikingShadowSnakes",
                "STRIKING SHADOW SNAKES | SHADOW SNAKES",
                "Orochimaru Wand. Say 'striking shadow snakes' (or just 'shadow snakes'). Restart the game after changing.");
            KusanagiPhrase = c.Bind("Incantations", "SwordOfKusanagi",
                "SWORD OF KUSANAGI | KUSANAGI",
                "Orochimaru Wand. Say 'sword of kusanagi'. Restart the game after changing.");
            HeavenCursePhrase = c.Bind("Incantations", "CurseMarkOfHeaven",
                "CURSE MARK OF HEAVEN | MARK OF HEAVEN",
                "Orochimaru Wand. Say 'curse mark of heaven' while aiming at a player (a boost) or a monster (a curse). Restart the game after changing.");
            GiantSnakePhrase = c.Bind("Incantations", "GiantSnake",
                "SUMMONING GIANT SNAKE | GIANT SNAKE",
                "Orochimaru Wand. Say 'summoning giant snake' while aiming where it should burst out. Restart the game after changing.");

            // An int literal gives an int entry. Writing 3f would make it a float entry, which no
            // longer fits wherever an int entry is expected.
            ShadowSnakesCharges = c.Bind("StrikingShadowSnakes", "Charges", 3, "Max charges.");
            // Per the description, each used charge recharges on its own timer, and a cast that
            // hits nothing is refunded.
            ShadowSnakesRecharge = c.Bind("StrikingShadowSnakes", "RechargeSeconds", 12f,
                "Seconds for each used charge to come back. Missing gives it back.");
            ShadowSnakesRange = c.Bind("StrikingShadowSnakes", "Range", 20f,
                "How far the snakes reach (meters).");
            ShadowSnakesBiteDamage = c.Bind("StrikingShadowSnakes", "BiteDamage", 10,
                "Damage of the bite to monsters (also stuns), and to other players when FriendlyFire is on.");
            // Read with PoisonSeconds, the defaults describe about 4 × 8 = 32 poison damage on top
            // of the 10-damage bite.
            ShadowSnakesPoisonDamage = c.Bind("StrikingShadowSnakes", "PoisonDamage", 4,
                "Poison damage every second after the bite.");
            ShadowSnakesPoisonSeconds = c.Bind("StrikingShadowSnakes", "PoisonSeconds", 8f,
                "How long the poison lasts.");
            // Props and valuables are handled apart. Per the description, valuables are only
            // pulled by YankToYou and never take this damage.
            ShadowSnakesPropDamage = c.Bind("StrikingShadowSnakes", "PropDamage", 25,
                "Damage of the bite to breakable objects (valuables are only pulled, never bitten).");
            ShadowSnakesYank = c.Bind("StrikingShadowSnakes", "YankToYou", true,
                "The snakes pull the monster or object they bite over to you.");

            // Kusanagi reaches 35 m, which is further than the snakes' 20 m. Its damage is split
            // into three entries so monsters, players and props can be tuned separately.
            KusanagiCharges = c.Bind("SwordOfKusanagi", "Charges", 3, "Max charges.");
            KusanagiRecharge = c.Bind("SwordOfKusanagi", "RechargeSeconds", 8f,
                "Seconds for each used charge to come back.");
            KusanagiRange = c.Bind("SwordOfKusanagi", "Range", 35f,
                "How far the blade reaches (meters).");
            KusanagiEnemyDamage = c.Bind("SwordOfKusanagi", "EnemyDamage", 70,
                "Damage to the monster the blade stabs (also stuns).");
            // Used only when FriendlyFire is on, which is why it is kept apart from EnemyDamage.
            KusanagiPlayerDamage = c.Bind("SwordOfKusanagi", "PlayerDamage", 35,
                "Damage to another player the blade stabs when FriendlyFire is on.");
            KusanagiPropDamage = c.Bind("SwordOfKusanagi", "PropDamage", 100,
                "Damage to a breakable object the blade stabs.");

            // One spell covers two cases chosen by what is under the crosshair. The Ally entries
            // apply to a player and the Enemy and Prop entries to a monster or object, and all of
            // them sit in this one section.
            HeavenCurseCharges = c.Bind("CurseMarkOfHeaven", "Charges", 1, "Max charges.");
            HeavenCurseRecharge = c.Bind("CurseMarkOfHeaven", "RechargeSeconds", 60f,
                "Seconds for the charge to come back. Nobody under the crosshair gives it back.");
            HeavenCurseRange = c.Bind("CurseMarkOfHeaven", "Range", 15f,
                "How far away the player or monster can be (meters).");
            HeavenCurseAllySeconds = c.Bind("CurseMarkOfHeaven", "AllySeconds", 30f,
                "How long a marked player's boost lasts.");
            // A float multiplier: 1.6 means a 10-damage hit by a marked player does 16, going by
            // the description.
            HeavenCurseDamageMultiplier = c.Bind("CurseMarkOfHeaven", "AllyDamageMultiplier", 1.6f,
                "A marked player's attacks on monsters and objects do this much more damage.");
            HeavenCurseSpeedMultiplier = c.Bind("CurseMarkOfHeaven", "AllySpeedMultiplier", 1.6f,
                "A marked player's walking and running speed multiplier.");
            HeavenCurseEnemySeconds = c.Bind("CurseMarkOfHeaven", "EnemySeconds", 20f,
                "How long a cursed monster suffers.");
            // With EnemySeconds 20 and bursts every 3 s of 8 damage each, a cursed monster takes
            // roughly six bursts, about 48 damage, at the defaults.
            HeavenCursePainInterval = c.Bind("CurseMarkOfHeaven", "PainIntervalSeconds", 3f,
                "A cursed monster gets a burst of pain this often (it's stunned each time).");
            HeavenCursePainDamage = c.Bind("CurseMarkOfHeaven", "PainDamage", 8,
                "Damage of each burst of pain.");
            HeavenCursePropDamage = c.Bind("CurseMarkOfHeaven", "PropDamage", 25,
                "A cursed breakable object takes this much damage with each burst.");

            // Only one charge with a 120 s recharge. Per the description, aiming where there is no
            // floor refunds it.
            GiantSnakeCharges = c.Bind("GiantSnake", "Charges", 1, "Max charges.");
            GiantSnakeRecharge = c.Bind("GiantSnake", "RechargeSeconds", 120f,
                "Seconds for the charge to come back. No floor to burst out of gives it back.");
            GiantSnakeRange = c.Bind("GiantSnake", "Range", 30f,
                "How far away the snake can burst out (meters).");
            GiantSnakeDuration = c.Bind("GiantSnake", "DurationSeconds", 25f,
                "How long the snake slithers around before sinking back into the ground.");
            // EruptRadius is the small one-time blast where the snake surfaces. Reach, further
            // down, is the much wider area it hunts in afterwards.
            GiantSnakeEruptRadius = c.Bind("GiantSnake", "EruptRadius", 3f,
                "Everything this close to where the snake bursts out gets hit and thrown up (meters).");
            GiantSnakeEruptEnemyDamage = c.Bind("GiantSnake", "EruptEnemyDamage", 70,
                "Damage to monsters where the snake bursts out.");
            GiantSnakeEruptPlayerDamage = c.Bind("GiantSnake", "EruptPlayerDamage", 25,
                "Damage to other players where the snake bursts out, when FriendlyFire is on (never you).");
            GiantSnakeEruptPropDamage = c.Bind("GiantSnake", "EruptPropDamage", 90,
                "Damage to breakable objects where the snake bursts out.");
            GiantSnakeSqueezeDamage = c.Bind("GiantSnake", "SqueezeDamage", 20,
                "Damage of each squeeze when the snake coils around a monster (also stuns).");
            // At 1.2 s between squeezes, a monster coiled for the whole 25 s duration could take
            // about 20 squeezes of 20 damage.
            GiantSnakeSqueezeInterval = c.Bind("GiantSnake", "SecondsBetweenSqueezes", 1.2f,
                "How often a coiled monster gets squeezed.");
            GiantSnakePropDamage = c.Bind("GiantSnake", "PropDamage", 60,
                "Damage to breakable objects the snake slithers through (never valuables).");
            GiantSnakeReach = c.Bind("GiantSnake", "Reach", 15f,
                "The snake goes after monsters within this distance of where it came up, or of you (meters).");
            // A float scale where 1 is the baseline the description measures, about 13 m long.
            GiantSnakeSize = c.Bind("GiantSnake", "Size", 1f,
                "The snake's size. 1 = about 13 meters long.");
        }

        /// <summary>
        /// Binds the Pain wand: name, four phrases and the PainAlmightyPush, PainUniversalPull,
        /// PainPlanetaryDevastation and PainSamsaraOfHeavenlyLife sections. It has no access
        /// modifier, so C# makes it private like the other Bind methods.
        /// </summary>
        static void BindPain(ConfigFile c)
        {
            PainWandName = c.Bind("PainWand", "WandName", "Pain Wand",
                "Name shown in the shop and when holding the wand.");
            // The second alternative is written as separate words because, per the description,
            // that is how the recognizer hears the Japanese name.
            PainPushPhrase = c.Bind("Incantations", "PainAlmightyPush", "ALMIGHTY PUSH | SHIN RA TENSEI",
                "Pain Wand. Say 'almighty push' ('shinra tensei' works too, heard as SHIN RA TENSEI). "
                + "Separate alternatives with |. Restart the game after changing.");
            PainPullPhrase = c.Bind("Incantations", "PainUniversalPull", "UNIVERSAL PULL",
                "Pain Wand. Say 'universal pull'. Separate alternatives with |. Restart the game after changing.");
            PainPlanetaryPhrase = c.Bind("Incantations", "PainPlanetaryDevastation", "PLANETARY DEVASTATION | CHI BAKU TENSEI",
                "Pain Wand. Say 'planetary devastation' ('chibaku tensei' works too, heard as CHI BAKU TENSEI). "
                + "Restart the game after changing.");
            // The Samsara phrase is bound like the others even though the spell can be hidden.
            // Hiding is controlled by the Secret entry, not by leaving the phrase out.
            PainSamsaraPhrase = c.Bind("Incantations", "PainSamsaraOfHeavenlyLife", "SAMSARA OF HEAVENLY LIFE | HEAVENLY LIFE",
                "Secret Pain Wand spell. Say 'samsara of heavenly life' (or just 'heavenly life'). "
                + "Restart the game after changing.");

            PainPushCharges = c.Bind("PainAlmightyPush", "Charges", 2,
                "Max charges.");
            PainPushRecharge = c.Bind("PainAlmightyPush", "RechargeSeconds", 25f,
                "Seconds for each used charge to come back.");
            // Radius and ShatterRadius are nested. At the defaults, breakables within 5 m are
            // destroyed outright, and those between 5 and 10 m take PropDamage 60 instead.
            // ShatterRadius is meant to stay below Radius.
            PainPushRadius = c.Bind("PainAlmightyPush", "Radius", 10f,
                "How far the shockwave reaches around you (meters).");
            PainPushShatterRadius = c.Bind("PainAlmightyPush", "ShatterRadius", 5f,
                "Breakable objects this close to you are destroyed outright (meters; valuables only if SpellsBreakValuables is on).");
            // The throw distance applies in full only next to the caster and shrinks further out,
            // going by the description.
            PainPushDistance = c.Bind("PainAlmightyPush", "ThrowDistance", 7f,
                "How far monsters right next to you are thrown (meters; less further out, and walls stop them).");
            // At 25 damage against a typical 100 health, four pushes would finish a monster.
            PainPushEnemyDamage = c.Bind("PainAlmightyPush", "EnemyDamage", 25,
                "Damage to each monster the shockwave hits (most have 100 health).");
            PainPushPlayerDamage = c.Bind("PainAlmightyPush", "PlayerDamage", 15,
                "Damage to other players when FriendlyFire is on (never you).");
            PainPushPropDamage = c.Bind("PainAlmightyPush", "PropDamage", 60,
                "Damage to breakable objects further out than ShatterRadius.");
            PainPushForce = c.Bind("PainAlmightyPush", "KnockbackForce", 30f,
                "How hard loose objects (and, with FriendlyFire, players) are thrown.");

            PainPullCharges = c.Bind("PainUniversalPull", "Charges", 2,
                "Max charges.");
            PainPullRecharge = c.Bind("PainUniversalPull", "RechargeSeconds", 20f,
                "Seconds for each used charge to come back.");
            PainPullRadius = c.Bind("PainUniversalPull", "Radius", 15f,
                "How far around you things are pulled from (meters). Walls stop the pull partway.");
            PainPullEnemyDamage = c.Bind("PainUniversalPull", "EnemyDamage", 10,
                "Damage to each monster pulled in.");
            // Zero is a meaningful value here: players are still pulled but take no damage. Both
            // player entries matter only with FriendlyFire on.
            PainPullPlayerDamage = c.Bind("PainUniversalPull", "PlayerDamage", 5,
                "Damage to other players pulled in when FriendlyFire is on (0 = pulled without damage). "
                + "Players are only pulled with FriendlyFire on.");
            PainPullPlayerForce = c.Bind("PainUniversalPull", "PlayerForce", 14f,
                "How hard other players are yanked toward you when FriendlyFire is on.");
            PainPullObjects = c.Bind("PainUniversalPull", "PullObjects", true,
                "Pull loose objects (loot included) to you as well.");

            PainPlanetaryCharges = c.Bind("PainPlanetaryDevastation", "Charges", 1,
                "Max charges.");
            PainPlanetaryRecharge = c.Bind("PainPlanetaryDevastation", "RechargeSeconds", 120f,
                "Seconds for the charge to come back.");
            // Radius is measured from the floating orb, not from the caster, per the description.
            PainPlanetaryRadius = c.Bind("PainPlanetaryDevastation", "Radius", 10f,
                "How far from the orb monsters and loose objects are pulled up (meters).");
            // Gather and trap run one after the other, so at the defaults about 4 + 8 = 12 s pass
            // from cast to the ball crumbling.
            PainPlanetaryGatherSeconds = c.Bind("PainPlanetaryDevastation", "GatherSeconds", 4f,
                "How long the orb follows you and pulls things up before the ball of rock closes.");
            PainPlanetaryHoldSeconds = c.Bind("PainPlanetaryDevastation", "TrapSeconds", 8f,
                "How long the closed ball keeps everything trapped before it crumbles.");
            PainPlanetaryHeight = c.Bind("PainPlanetaryDevastation", "Height", 4.5f,
                "How high above you the orb floats (meters; lower under a low ceiling).");
            PainPlanetaryReleaseDamage = c.Bind("PainPlanetaryDevastation", "ReleaseDamage", 40,
                "Damage to each trapped monster when the ball crumbles and drops it.");
            // Monsters and objects have separate caps, so a crowded room fills neither beyond its
            // own count.
            PainPlanetaryMaxMonsters = c.Bind("PainPlanetaryDevastation", "MaxMonsters", 12,
                "Most monsters one ball can trap.");
            PainPlanetaryMaxObjects = c.Bind("PainPlanetaryDevastation", "MaxObjects", 24,
                "Most loose objects one ball can pick up.");

            PainSamsaraCharges = c.Bind("PainSamsaraOfHeavenlyLife", "Charges", 1,
                "Max charges.");
            PainSamsaraRecharge = c.Bind("PainSamsaraOfHeavenlyLife", "RechargeSeconds", 300f,
                "Seconds for the charge to come back. Casting it with nobody fallen gives the charge back.");
            // Zero is a special value meaning full health, not zero health.
            PainSamsaraHealth = c.Bind("PainSamsaraOfHeavenlyLife", "Health", 0,
                "Health the fallen come back with (0 = full health, like the game's own revive).");
            // When true, the spell is left out of the wand's spell list but its phrase still casts
            // it.
            PainSamsaraSecret = c.Bind("PainSamsaraOfHeavenlyLife", "Secret", true,
                "Hide Samsara of Heavenly Life from the wand's spell list (it still works by voice).");
        }

        /// <summary>
        /// Binds the Sai wand: name, four phrases and the SuperBeasts, InkSnakes, InkMice and
        /// InkBird sections. The tuning sections are named SuperBeasts and InkSnakes, not after the
        /// phrase keys, so the two are looked up independently.
        /// </summary>
        private static void BindSai(ConfigFile c)
        {
            SaiWandName = c.Bind("SaiWand", "WandName", "Sai Wand",
                "Name shown in the shop and when holding the wand.");
            SaiLionsPhrase = c.Bind("Incantations", "SuperBeastsImitatingDrawing",
                "SUPER BEASTS IMITATING DRAWING | SUPER BEASTS | INK LIONS",
                "Sai Wand. Say 'super beasts imitating drawing' ('ink lions' works too). Restart the game after changing.");
            SaiSnakesPhrase = c.Bind("Incantations", "InkSnakes",
                "INK SNAKES | INK SNAKE",
                "Sai Wand. Say 'ink snakes' while aiming at a monster. Restart the game after changing.");
            SaiMicePhrase = c.Bind("Incantations", "InkMice",
                "INK MICE | INK MOUSE",
                "Sai Wand. Say 'ink mice'. Restart the game after changing.");
            SaiBirdPhrase = c.Bind("Incantations", "InkBird",
                "INK BIRD",
                "Sai Wand. Say 'ink bird'. Restart the game after changing.");

            SaiLionsCharges = c.Bind("SuperBeasts", "Charges", 2, "Max charges.");
            SaiLionsRecharge = c.Bind("SuperBeasts", "RechargeSeconds", 20f,
                "Seconds for each used charge to come back.");
            // The 1-6 range appears only in the description. No AcceptableValueRange is passed to
            // Bind, so the file stores whatever int a player enters.
            SaiLionsCount = c.Bind("SuperBeasts", "Lions", 3, "How many ink lions leap off the scroll (1-6).");
            // One value serves two purposes, the lions' charge distance and how far away a target
            // may be.
            SaiLionsRange = c.Bind("SuperBeasts", "Range", 25f,
                "How far the lions charge, and how far away a monster can be for them to go after it (meters).");
            SaiLionsSpeed = c.Bind("SuperBeasts", "Speed", 14f,
                "How fast the lions run (meters per second).");
            SaiLionsRadius = c.Bind("SuperBeasts", "SplashRadius", 2.2f,
                "Size of the ink splash when a lion hits something (meters).");
            SaiLionsEnemyDamage = c.Bind("SuperBeasts", "EnemyDamage", 45,
                "Damage each lion does to monsters in its splash. Also stuns and knocks back.");
            SaiLionsPlayerDamage = c.Bind("SuperBeasts", "PlayerDamage", 15,
                "Damage to other players in a splash when FriendlyFire is on (never you).");
            SaiLionsPropDamage = c.Bind("SuperBeasts", "PropDamage", 60,
                "Damage each splash does to breakable objects.");

            SaiSnakesCharges = c.Bind("InkSnakes", "Charges", 2, "Max charges.");
            // Like the shadow snakes, a miss refunds the charge, per the description.
            SaiSnakesRecharge = c.Bind("InkSnakes", "RechargeSeconds", 25f,
                "Seconds for each used charge to come back. Missing gives it back.");
            SaiSnakesRange = c.Bind("InkSnakes", "Range", 30f,
                "How far away the monster can be (meters).");
            SaiSnakesHoldSeconds = c.Bind("InkSnakes", "HoldSeconds", 6f,
                "How long the snakes hold the monster in place.");
            SaiSnakesDamage = c.Bind("InkSnakes", "Damage", 10,
                "Damage when the snakes wrap around the monster.");
            // One entry covers two cases, per the description. A wrapped object takes it
            // repeatedly every 1.2 s until it breaks, while breakables next to a wrapped monster
            // take it once.
            SaiSnakesPropDamage = c.Bind("InkSnakes", "PropDamage", 40,
                "Aimed at an object, the snakes wrap it and do this much damage every 1.2 seconds until it breaks. Breakable things right next to a wrapped monster take it once.");

            SaiMiceCharges = c.Bind("InkMice", "Charges", 1, "Max charges.");
            SaiMiceRecharge = c.Bind("InkMice", "RechargeSeconds", 60f,
                "Seconds for the charge to come back.");
            // Purely visual mice, separate from the ones that find monsters. Lowering it only
            // reduces what is drawn.
            SaiMiceCount = c.Bind("InkMice", "ScatteringMice", 20,
                "How many extra ink mice scatter in every direction (just for show).");
            // Per the description, this is walking distance from the caster, not a straight-line
            // radius.
            SaiMiceRange = c.Bind("InkMice", "Range", 80f,
                "Monsters within this walking distance of you get found by a mouse (meters).");
            SaiMiceMaxRevealed = c.Bind("InkMice", "MaxMonsters", 24,
                "Most monsters the mice can find in one cast.");
            SaiMiceRevealSeconds = c.Bind("InkMice", "RevealSeconds", 20f,
                "How long a monster a mouse touched stays visible through walls.");
            SaiMiceRouteSeconds = c.Bind("InkMice", "RouteSeconds", 20f,
                "How long the ink trail to the exit stays.");

            SaiBirdCharges = c.Bind("InkBird", "Charges", 1, "Max charges.");
            SaiBirdRecharge = c.Bind("InkBird", "RechargeSeconds", 120f,
                "Seconds for the charge to come back.");
            // Duration, speed and climb are all floats. Speed and ClimbSpeed are in meters per
            // second of horizontal and vertical flight.
            SaiBirdDuration = c.Bind("InkBird", "DurationSeconds", 60f, "How long you ride the ink bird.");
            SaiBirdSpeed = c.Bind("InkBird", "Speed", 11f, "Flying speed (meters per second).");
            SaiBirdClimb = c.Bind("InkBird", "ClimbSpeed", 7f,
                "How fast jump/crouch take you up and down while flying.");
            SaiBirdThirdPerson = c.Bind("InkBird", "ThirdPersonCamera", true,
                "Switch to the third-person view while riding, so you can see the bird.");
        }

        /// <summary>
        /// Binds the Sakura wand: name, four phrases and the GroundPound, MysticalPalm, SlugHeal
        /// and HundredSeal sections.
        /// </summary>
        private static void BindSakura(ConfigFile c)
        {
            SakuraWandName = c.Bind("SakuraWand", "WandName", "Sakura Wand",
                "Name shown in the shop and when holding the wand.");
            GroundPoundPhrase = c.Bind("Incantations", "GroundPound", "GROUND POUND",
                "Sakura Wand. Say 'ground pound'. Separate alternatives with |. Restart the game after changing.");
            // The target decides who is healed: a player under the crosshair, or the caster when
            // nothing is there.
            MysticalPalmPhrase = c.Bind("Incantations", "MysticalPalm", "MYSTICAL PALM",
                "Sakura Wand. Say 'mystical palm' while looking at a player to heal them (or at nothing to heal yourself). Restart the game after changing.");
            SlugHealPhrase = c.Bind("Incantations", "SlugHeal", "SLUG HEAL",
                "Sakura Wand. Say 'slug heal'. Restart the game after changing.");
            HundredSealPhrase = c.Bind("Incantations", "StrengthOfAHundredSeal",
                "STRENGTH OF A HUNDRED SEAL | HUNDRED SEAL",
                "Sakura Wand. Say 'strength of a hundred seal' (or just 'hundred seal'). Restart the game after changing.");

            GroundPoundCharges = c.Bind("GroundPound", "Charges", 2, "Max charges.");
            GroundPoundRecharge = c.Bind("GroundPound", "RechargeSeconds", 15f,
                "Seconds for each used charge to come back.");
            // Measured from the point where the ground is punched, per the description.
            GroundPoundRadius = c.Bind("GroundPound", "Radius", 7f,
                "How far the shockwave reaches from where you punch the ground (meters).");
            GroundPoundEnemyDamage = c.Bind("GroundPound", "EnemyDamage", 50,
                "Damage to monsters (most have 100 health). Also stuns and knocks them back.");
            GroundPoundPlayerDamage = c.Bind("GroundPound", "PlayerDamage", 20,
                "Damage to other players when FriendlyFire is on (never you).");
            GroundPoundPropDamage = c.Bind("GroundPound", "PropDamage", 80, "Damage to breakable objects.");
            GroundPoundForce = c.Bind("GroundPound", "KnockbackForce", 18f,
                "How hard everything is thrown back.");

            MysticalPalmCharges = c.Bind("MysticalPalm", "Charges", 1, "Max charges.");
            // A cast at someone already at full health refunds the charge.
            MysticalPalmRecharge = c.Bind("MysticalPalm", "RechargeSeconds", 20f,
                "Seconds for the charge to come back. Casting at someone already at full health gives it back.");
            // At 12 per second, a full 10 s channel restores 120, more than a player's 100. The
            // channel usually ends at full health before MaxSeconds.
            MysticalPalmHealPerSecond = c.Bind("MysticalPalm", "HealthPerSecond", 12f,
                "Health restored each second while you channel (players have 100).");
            MysticalPalmMaxSeconds = c.Bind("MysticalPalm", "MaxSeconds", 10f,
                "Longest you can channel. It also stops when they're at full health.");
            MysticalPalmRange = c.Bind("MysticalPalm", "Range", 6f,
                "How far away the player you heal can be (meters).");
            // Moving more than 0.6 m from the starting point ends the channel.
            MysticalPalmMoveTolerance = c.Bind("MysticalPalm", "MoveTolerance", 0.6f,
                "Moving further than this from where you started stops the healing (meters).");

            SlugHealCharges = c.Bind("SlugHeal", "Charges", 1, "Max charges.");
            SlugHealRecharge = c.Bind("SlugHeal", "RechargeSeconds", 90f,
                "Seconds for the charge to come back.");
            // The caster counts as inside the radius too.
            SlugHealRadius = c.Bind("SlugHeal", "Radius", 10f,
                "Every player within this distance of you (you included) is covered (meters).");
            // At 15 per second for up to 20 s, the slug could restore 300. Per the description, it
            // lets go once someone is at full health.
            SlugHealPerSecond = c.Bind("SlugHeal", "HealthPerSecond", 15f,
                "Health restored each second while covered. Nothing can hurt someone who's covered.");
            SlugHealMaxSeconds = c.Bind("SlugHeal", "MaxSeconds", 20f,
                "Longest anyone stays covered (normally the slug lets go as soon as they're at full health).");

            HundredSealCharges = c.Bind("HundredSeal", "Charges", 1, "Max charges.");
            HundredSealRecharge = c.Bind("HundredSeal", "RechargeSeconds", 120f,
                "Seconds for the charge to come back.");
            HundredSealDuration = c.Bind("HundredSeal", "DurationSeconds", 30f,
                "How long the seal lasts.");
            // At 6 health every 0.5 s over 30 s, the seal gives 60 ticks, about 360 health in
            // total.
            HundredSealHealthPerTick = c.Bind("HundredSeal", "HealthPerTick", 6,
                "Health you regenerate each tick while the seal lasts.");
            HundredSealTickSeconds = c.Bind("HundredSeal", "TickSeconds", 0.5f,
                "Seconds between regeneration ticks.");
            // A float multiplier, so 2 doubles walking and running speed.
            HundredSealSpeed = c.Bind("HundredSeal", "SpeedMultiplier", 2f,
                "Walking and running speed multiplier while the seal lasts (2 = double). Your stamina doesn't drain either.");
        }

        /// <summary>
        /// Binds the Sasori wand: name, four phrases and the SasoriPoisonNeedles, SasoriHiruko,
        /// SasoriIronSand and SasoriHundredPuppets sections. The phrase keys carry a Sasori prefix
        /// but differ from the section names, for example SasoriPoisonNeedleBarrage against
        /// SasoriPoisonNeedles.
        /// </summary>
        private static void BindSasori(ConfigFile c)
        {
            SasoriWandName = c.Bind("SasoriWand", "WandName", "Sasori Wand",
                "Name shown in the shop and when holding the wand.");
            SasoriNeedlesPhrase = c.Bind("Incantations", "SasoriPoisonNeedleBarrage",
                "POISON NEEDLE BARRAGE | NEEDLE BARRAGE | POISON NEEDLES",
                "Sasori Wand. Say 'poison needle barrage' (or 'needle barrage'). Separate alternatives with |. Restart the game after changing.");
            // The alternatives are spellings the recognizer may produce for a word missing from
            // its dictionary. The same phrase said while inside the puppet ends it early, per the
            // description.
            SasoriHirukoPhrase = c.Bind("Incantations", "SasoriHiruko",
                "HIRU KO | HERO KO | HIRO KO",
                "Sasori Wand. Say 'hiruko' ('hiruko' isn't in the speech dictionary, so it's heard as HIRU KO); say it again to climb out. Restart the game after changing.");
            SasoriIronSandPhrase = c.Bind("Incantations", "SasoriIronSandDrizzle",
                "IRON SAND DRIZZLE | IRON SAND",
                "Sasori Wand. Say 'iron sand drizzle' (or just 'iron sand') while aiming where it should rain. Restart the game after changing.");
            SasoriPuppetsPhrase = c.Bind("Incantations", "SasoriHundredPuppets",
                "PERFORMANCE OF A HUNDRED PUPPETS | HUNDRED PUPPETS",
                "Sasori Wand. Say 'performance of a hundred puppets' (or just 'hundred puppets'). Restart the game after changing.");

            SasoriNeedlesCharges = c.Bind("SasoriPoisonNeedles", "Charges", 3, "Max charges.");
            SasoriNeedlesRecharge = c.Bind("SasoriPoisonNeedles", "RechargeSeconds", 12f,
                "Seconds for each used charge to come back.");
            SasoriNeedlesRange = c.Bind("SasoriPoisonNeedles", "Range", 14f,
                "How far the needles fly (meters). They stop at walls.");
            // The angle is measured from the middle of the aim to one edge, so 25 gives a spray
            // about 50 degrees wide.
            SasoriNeedlesConeAngle = c.Bind("SasoriPoisonNeedles", "ConeAngle", 25f,
                "How wide the spray is: degrees from the middle of your aim to its edge.");
            SasoriNeedlesEnemyDamage = c.Bind("SasoriPoisonNeedles", "EnemyDamage", 8,
                "Damage the needles do to each monster they hit, on top of the poison (monsters have ~100 health).");
            SasoriNeedlesPlayerDamage = c.Bind("SasoriPoisonNeedles", "PlayerDamage", 5,
                "Damage to other players when FriendlyFire is on (never you), on top of the poison.");
            SasoriNeedlesPropDamage = c.Bind("SasoriPoisonNeedles", "PropDamage", 20,
                "Damage to breakable objects in the spray.");
            // A new poisoning restarts the timer rather than stacking. At the defaults, one
            // poisoning deals about 6 × 6 = 36 to a monster.
            SasoriPoisonSeconds = c.Bind("SasoriPoisonNeedles", "PoisonSeconds", 6f,
                "How long the needles' poison lasts. Poisoning something again starts the time over.");
            // Per the description, Hiruko's tail stab uses this same poison rate, with its own
            // duration from StabPoisonSeconds.
            SasoriPoisonEnemyDps = c.Bind("SasoriPoisonNeedles", "PoisonDamagePerSecond", 6f,
                "Poison damage per second to a monster (Hiruko's tail uses the same poison).");
            SasoriPoisonPlayerDps = c.Bind("SasoriPoisonNeedles", "PoisonPlayerDamagePerSecond", 3f,
                "Poison damage per second to another player when FriendlyFire is on.");

            SasoriHirukoCharges = c.Bind("SasoriHiruko", "Charges", 1, "Max charges.");
            // Only entering Hiruko spends the charge. Climbing out early costs nothing, per the
            // description.
            SasoriHirukoRecharge = c.Bind("SasoriHiruko", "RechargeSeconds", 60f,
                "Seconds for the charge to come back. Saying it again to climb out early is free.");
            SasoriHirukoDuration = c.Bind("SasoriHiruko", "DurationSeconds", 20f,
                "How long you stay inside the puppet.");
            // A fraction of damage let through: at 0.2, a 50-damage hit does 10. Knockback is
            // scaled the same way.
            SasoriHirukoDamageTaken = c.Bind("SasoriHiruko", "DamageTaken", 0.2f,
                "How much of each hit still reaches you inside the puppet (0.2 = 80% less). Knockback is cut the same way.");
            // Below 1 this slows the player, so 0.55 is a bit over half speed.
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
            // Off by default, and it needs FriendlyFire on as well before the tail stabs players.
            SasoriHirukoStabsPlayers = c.Bind("SasoriHiruko", "TailStabsPlayers", false,
                "The tail also stabs other players who come close (only with FriendlyFire on).");
            // When true, an instant-kill grab does GrabDamage to a player inside the puppet
            // instead of killing them.
            SasoriHirukoSurvivesGrabs = c.Bind("SasoriHiruko", "SurvivesGrabs", true,
                "A monster's instant-kill grab only does GrabDamage to you while you're inside the puppet.");
            SasoriHirukoGrabDamage = c.Bind("SasoriHiruko", "GrabDamage", 35,
                "Damage an instant-kill grab does instead, inside the puppet.");
            SasoriHirukoThirdPerson = c.Bind("SasoriHiruko", "ThirdPersonCamera", true,
                "Switch to the third-person view while you're inside the puppet, so you can see it.");

            SasoriIronSandCharges = c.Bind("SasoriIronSand", "Charges", 1, "Max charges.");
            SasoriIronSandRecharge = c.Bind("SasoriIronSand", "RechargeSeconds", 35f,
                "Seconds for the charge to come back.");
            SasoriIronSandRange = c.Bind("SasoriIronSand", "Range", 30f,
                "How far away you can aim the drizzle (meters).");
            SasoriIronSandRadius = c.Bind("SasoriIronSand", "Radius", 4.5f,
                "Size of the area the spikes rain on (meters).");
            // At 3.5 s of rain with a hit every 0.35 s, the defaults give ten hits. That is about
            // 70 damage to a monster that stays in the area.
            SasoriIronSandSeconds = c.Bind("SasoriIronSand", "RainSeconds", 3.5f,
                "How long the spikes rain.");
            SasoriIronSandTickSeconds = c.Bind("SasoriIronSand", "TickSeconds", 0.35f,
                "Seconds between hits while it rains.");
            SasoriIronSandEnemyDamage = c.Bind("SasoriIronSand", "EnemyDamage", 7,
                "Damage to each monster in the area per hit.");
            SasoriIronSandPlayerDamage = c.Bind("SasoriIronSand", "PlayerDamage", 3,
                "Damage per hit to other players in the area when FriendlyFire is on (never you).");
            SasoriIronSandPropDamage = c.Bind("SasoriIronSand", "PropDamage", 20,
                "Damage per hit to breakable objects in the area.");

            SasoriPuppetsCharges = c.Bind("SasoriHundredPuppets", "Charges", 1, "Max charges.");
            SasoriPuppetsRecharge = c.Bind("SasoriHundredPuppets", "RechargeSeconds", 120f,
                "Seconds for the charge to come back.");
            // At 12 s with an attack every 0.5 s, the puppets make about 24 attacks of 5 damage,
            // about 120 per monster.
            SasoriPuppetsDuration = c.Bind("SasoriHundredPuppets", "DurationSeconds", 12f,
                "How long the puppets fight.");
            SasoriPuppetsRadius = c.Bind("SasoriHundredPuppets", "Radius", 10f,
                "The puppets swarm every monster within this distance of where you cast it (meters).");
            // Only changes how many puppets are drawn. Damage comes from the tick and damage
            // entries, not from this count.
            SasoriPuppetsCount = c.Bind("SasoriHundredPuppets", "Puppets", 100,
                "How many puppets drop down (just for show: fewer is lighter on slow machines).");
            SasoriPuppetsTickSeconds = c.Bind("SasoriHundredPuppets", "TickSeconds", 0.5f,
                "Seconds between the puppets' attacks.");
            SasoriPuppetsEnemyDamage = c.Bind("SasoriHundredPuppets", "EnemyDamage", 5,
                "Damage to each monster in the area per attack (doesn't stun).");
            // Per the description, each attack hits only a couple of breakables in the area and
            // never valuables.
            SasoriPuppetsPropDamage = c.Bind("SasoriHundredPuppets", "PropDamage", 15,
                "Damage per attack to a couple of breakable objects in the area (never valuables).");
        }
    }
}
