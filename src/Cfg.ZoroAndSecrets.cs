/*
 * Binds the Zoro wand's five spells, several secret spells for other wands, and teammate options
 * for the Kakashi and Mahito wands as BepInEx config entries, stored in static fields of the
 * partial Cfg class. Each Bind call takes a section, a key, a default and a description, and
 * returns a ConfigEntry whose type follows the default's type. Incantation phrases all share the
 * "Incantations" section, while numeric settings live in one section per spell. The fly and
 * reverse-cursed-technique settings come from shared helpers that build section and key names from
 * the wand name, so each wand gets its own independent entries with identical defaults. The file
 * also declares a fixed list of series names and an initially empty per-series shop table.
 */
using System;
using BepInEx.Configuration;

namespace JujutsuWand
{
    internal static partial class Cfg
    {
        /// <summary>
        /// Keys such as "Charges" and "RechargeSeconds" repeat across spells, so each entry is
        /// identified by its section and key together. Renaming a section here detaches any value a
        /// user has already saved under the old section.
        /// </summary>
        private static void BindZoro(ConfigFile c)
        {
            ZoroWandName = c.Bind("ZoroWand", "WandName", "Zoro Wand", "Name shown in the shop and when holding the wand.");
            // Phrase defaults are uppercase, and "|" separates alternative phrases that trigger
            // the same spell.
            ZoroOniPhrase = c.Bind("Incantations", "ZoroOniGiri", "ONI GIRI | DEMON SLASH", "Zoro Wand. Say 'oni giri'. Separate alternatives with |. Restart the game after changing.");
            ZoroPhoenixPhrase = c.Bind("Incantations", "ZoroPoundPhoenix", "THIRTY SIX POUND PHOENIX | FLYING SLASH", "Zoro Wand. Say 'thirty-six pound phoenix'. Restart the game after changing.");
            ZoroTatsumakiPhrase = c.Bind("Incantations", "ZoroTatsumaki", "TATSU MAKI | DRAGON TWISTER", "Zoro Wand. Say 'tatsumaki'. Restart the game after changing.");
            ZoroLostPhrase = c.Bind("Incantations", "ZoroLost", "GOT LOST | WRONG WAY", "Zoro Wand. Say 'got lost'. Restart the game after changing.");
            ZoroAsuraPhrase = c.Bind("Incantations", "ZoroAsura", "ASURA | NINE SWORD STYLE", "Secret Zoro Wand spell. Say 'asura'. Restart the game after changing.");
            // The literal's type fixes the entry's type: 2 makes a ConfigEntry<int> and 18f a
            // ConfigEntry<float>. Changing a literal's type also requires the field's declared
            // type to change to match.
            ZoroOniCharges = c.Bind("ZoroOniGiri", "Charges", 2, "Max charges.");
            ZoroOniRecharge = c.Bind("ZoroOniGiri", "RechargeSeconds", 18f, "Seconds for each used charge to come back.");
            ZoroOniDistance = c.Bind("ZoroOniGiri", "DashDistance", 8f, "How far you dash (meters); walls stop you.");
            ZoroOniWidth = c.Bind("ZoroOniGiri", "Width", 1.3f, "How wide the cut along your dash is (radius, meters).");
            ZoroOniEnemyDamage = c.Bind("ZoroOniGiri", "EnemyDamage", 75, "Damage to each monster you cut through.");
            ZoroOniPlayerDamage = c.Bind("ZoroOniGiri", "PlayerDamage", 25, "Damage to other players you cut through when FriendlyFire is on.");
            ZoroOniPropDamage = c.Bind("ZoroOniGiri", "PropDamage", 150, "Damage to breakable objects you cut through.");
            ZoroOniForce = c.Bind("ZoroOniGiri", "Force", 10f, "How hard the cut throws what it hits.");
            ZoroPhoenixCharges = c.Bind("ZoroPoundPhoenix", "Charges", 2, "Max charges.");
            ZoroPhoenixRecharge = c.Bind("ZoroPoundPhoenix", "RechargeSeconds", 20f, "Seconds for each used charge to come back.");
            ZoroPhoenixRange = c.Bind("ZoroPoundPhoenix", "Range", 25f, "How far the flying slash goes (meters); walls stop it.");
            ZoroPhoenixSpeed = c.Bind("ZoroPoundPhoenix", "Speed", 24f, "How fast it flies (meters per second).");
            ZoroPhoenixWidth = c.Bind("ZoroPoundPhoenix", "Width", 1.4f, "How wide the slash is (radius, meters).");
            ZoroPhoenixEnemyDamage = c.Bind("ZoroPoundPhoenix", "EnemyDamage", 60, "Damage to each monster it cuts through.");
            ZoroPhoenixPlayerDamage = c.Bind("ZoroPoundPhoenix", "PlayerDamage", 20, "Damage to other players it cuts through when FriendlyFire is on.");
            ZoroPhoenixPropDamage = c.Bind("ZoroPoundPhoenix", "PropDamage", 120, "Damage to breakable objects it cuts through.");
            ZoroTatsumakiCharges = c.Bind("ZoroTatsumaki", "Charges", 2, "Max charges.");
            ZoroTatsumakiRecharge = c.Bind("ZoroTatsumaki", "RechargeSeconds", 25f, "Seconds for each used charge to come back.");
            ZoroTatsumakiRadius = c.Bind("ZoroTatsumaki", "Radius", 5f, "How far around you the twister reaches (meters).");
            ZoroTatsumakiEnemyDamage = c.Bind("ZoroTatsumaki", "EnemyDamage", 40, "Damage to each monster caught.");
            ZoroTatsumakiPlayerDamage = c.Bind("ZoroTatsumaki", "PlayerDamage", 15, "Damage to other players caught when FriendlyFire is on.");
            ZoroTatsumakiPropDamage = c.Bind("ZoroTatsumaki", "PropDamage", 100, "Damage to breakable objects caught.");
            ZoroTatsumakiLift = c.Bind("ZoroTatsumaki", "LiftForce", 16f, "How hard it flings what it catches up into the air.");
            ZoroTatsumakiStunSeconds = c.Bind("ZoroTatsumaki", "StunSeconds", 1.5f, "How long caught monsters are helpless (can't move or attack) after they land.");
            // Lost has one charge by default, so with RechargeSeconds at 60 it can be cast at most
            // once a minute.
            ZoroLostCharges = c.Bind("ZoroLost", "Charges", 1, "Max charges.");
            ZoroLostRecharge = c.Bind("ZoroLost", "RechargeSeconds", 60f, "Seconds for the charge to come back. No spot found gives the charge back.");
            // Min and max distance are two separate entries. Nothing here checks that MinDistance
            // stays below MaxDistance.
            ZoroLostMinDistance = c.Bind("ZoroLost", "MinDistance", 20f, "The nearest you can end up from where you were (meters).");
            ZoroLostMaxDistance = c.Bind("ZoroLost", "MaxDistance", 70f, "The farthest you can end up from where you were (meters).");
            ZoroLostLootChance = c.Bind("ZoroLost", "LootChance", 0.6f, "Chance (0 to 1) you wander off to somewhere next to a valuable lying on the floor.");
            // Asura's defaults give one 15 second cast every 150 seconds. A strike every 0.6
            // seconds makes about 25 strikes per cast.
            ZoroAsuraCharges = c.Bind("ZoroAsura", "Charges", 1, "Max charges.");
            ZoroAsuraRecharge = c.Bind("ZoroAsura", "RechargeSeconds", 150f, "Seconds for the charge to come back.");
            ZoroAsuraSeconds = c.Bind("ZoroAsura", "Seconds", 15f, "How long the ghostly blades stay with you.");
            ZoroAsuraReach = c.Bind("ZoroAsura", "Reach", 6f, "How far from you the blades strike (meters).");
            ZoroAsuraStrikeEvery = c.Bind("ZoroAsura", "SecondsBetweenStrikes", 0.6f, "How often the blades cut the nearest monster.");
            ZoroAsuraEnemyDamage = c.Bind("ZoroAsura", "EnemyDamage", 45, "Damage of each strike.");
            ZoroAsuraPropDamage = c.Bind("ZoroAsura", "PropDamage", 100, "Damage to a breakable object a strike lands on, when no monster is near.");
            // Secret defaults to true, so Asura stays hidden from the spell list unless a user
            // turns this off.
            ZoroAsuraSecret = c.Bind("ZoroAsura", "Secret", true, "Hide Asura from the wand's spell list (it still works by voice).");
        }

        /// <summary>
        /// Ten series labels in a fixed order. readonly only fixes which array this field points
        /// to; the array's elements can still be reassigned.
        /// </summary>
        public static readonly string[] SeriesNames = new[]
        {
            "Original","Pokemon","Bleach","BlackClover","HarryPotter","DemonSlayer","OnePiece","MyHeroAcademia","DragonBall","Other"
        };

        /// <summary>
        /// Both Kamui dimension settings share the KakashiKamui section.
        /// </summary>
        private static void BindKakashiDimension(ConfigFile c)
        {
            KakashiKamuiTeammates = c.Bind("KakashiKamui", "Teammates", true, "Kamui aimed at a teammate sends them to the Kamui dimension instead of killing them: they vanish into the vortex, can't be hurt or found by monsters, and wait there. Say Kamui again (free) to bring them back out next to you.");
            KakashiKamuiDimensionSeconds = c.Bind("KakashiKamui", "DimensionSeconds", 60f, "The longest a teammate stays in the Kamui dimension before coming back on their own (next to you, or where they left if you're gone).");
        }

        /// <summary>
        /// Both entries go in the existing MahitoIdleTransfiguration section, under their own keys.
        /// </summary>
        private static void BindMahitoTeammates(ConfigFile c)
        {
            MahitoTouchTeammates = c.Bind("MahitoIdleTransfiguration", "Teammates", true, "With no monster within reach, the touch reshapes the teammate you're looking at (or the nearest one in front of you) into the little creature. It's only their look: they can still move, use things and cast. Works whatever FriendlyFire is set to, since it does no harm.");
            MahitoTouchPlayerSeconds = c.Bind("MahitoIdleTransfiguration", "TeammateSeconds", 30f, "How long a reshaped teammate stays a little creature.");
        }

        /// <summary>
        /// Binds two secret Naruto spells. Each gets a phrase entry, its own settings section and a
        /// Secret flag.
        /// </summary>
        private static void BindNarutoSecrets(ConfigFile c)
        {
            SixPathsPhrase = c.Bind("Incantations", "NarutoSageOfSixPaths", "SAGE OF SIX PATHS | SIX PATHS | SIX PATHS POWER", "Secret Naruto Wand spell. Say 'sage of six paths'. Separate alternatives with |. Restart the game after changing.");
            SixPathsCharges = c.Bind("NarutoSageOfSixPaths", "Charges", 1, "Max charges.");
            // Only charge and recharge entries are bound for Sage of Six Paths. The description
            // sends users to another wand's section for the remaining behaviour.
            SixPathsRecharge = c.Bind("NarutoSageOfSixPaths", "RechargeSeconds", 120f, "Seconds for the charge to come back. How long the orbs last, how many there are and what they do follow the Obito Wand's TenTailsJinchuriki settings.");
            // This call must come after SixPathsPhrase is bound, because it takes that entry as
            // its first argument.
            Upgrade(SixPathsPhrase, 10, new string[] { "SAGE OF SIX PATHS | SIX PATHS | SIX PATHS SAGE MODE" });
            SixPathsSecret = c.Bind("NarutoSageOfSixPaths", "Secret", true, "Hide Sage of Six Paths from the wand's spell list (it still works by voice).");
            RasenshurikenPhrase = c.Bind("Incantations", "NarutoRasenshuriken", "RASEN SHURIKEN | RASEN SHURI KEN", "Secret Naruto Wand spell. Say 'rasenshuriken'. Separate alternatives with |. Restart the game after changing.");
            RasenshurikenCharges = c.Bind("NarutoRasenshuriken", "Charges", 1, "Max charges.");
            RasenshurikenRecharge = c.Bind("NarutoRasenshuriken", "RechargeSeconds", 45f, "Seconds for the charge to come back.");
            RasenshurikenRange = c.Bind("NarutoRasenshuriken", "Range", 40f, "How far it flies (meters).");
            RasenshurikenSpeed = c.Bind("NarutoRasenshuriken", "Speed", 22f, "How fast it flies (meters per second).");
            RasenshurikenRadius = c.Bind("NarutoRasenshuriken", "BlastRadius", 4.5f, "Size of the explosion where it hits (meters).");
            RasenshurikenEnemyDamage = c.Bind("NarutoRasenshuriken", "EnemyDamage", 110, "Damage to monsters caught in the explosion (most have 100 health). Also stuns and throws them.");
            // The player damage entry applies only to other players; the description says the
            // caster is never hurt.
            RasenshurikenPlayerDamage = c.Bind("NarutoRasenshuriken", "PlayerDamage", 40, "Damage to other players when FriendlyFire is on (never you).");
            RasenshurikenPropDamage = c.Bind("NarutoRasenshuriken", "PropDamage", 200, "Damage to breakable objects in the explosion.");
            RasenshurikenSecret = c.Bind("NarutoRasenshuriken", "Secret", true, "Hide Rasenshuriken from the wand's spell list (it still works by voice).");
        }

        /// <summary>
        /// Builds one independent FlySettings for each of the three wands, all with the same
        /// defaults.
        /// </summary>
        private static void BindSecretFlies(ConfigFile c)
        {
            PainFly = BindFly(c, "Pain");
            GojoFly = BindFly(c, "Gojo");
            SukunaFly = BindFly(c, "Sukuna");
        }

        /// <summary>
        /// The section name is the wand name plus "Fly", so "Gojo" gives "GojoFly". That same
        /// string is also used as the phrase key inside "Incantations". It doesn't clash there,
        /// because entries are told apart by section and key together.
        /// </summary>
        private static FlySettings BindFly(ConfigFile c, string wand)
        {
            string s = wand + "Fly";
            return new FlySettings
            {
                Phrase = c.Bind("Incantations", s, "FLY | TAKE FLIGHT", "Secret " + wand + " Wand spell. Say 'fly'. Separate alternatives with |. Restart the game after changing."),
                Charges = c.Bind(s, "Charges", 1, "Max charges."),
                Recharge = c.Bind(s, "RechargeSeconds", 120f, "Seconds for the charge to come back."),
                Duration = c.Bind(s, "DurationSeconds", 60f, "How long you can fly."),
                Speed = c.Bind(s, "FlySpeed", 11f, "Flying speed (meters per second). Fly where you look; jump climbs, crouch dives."),
                Climb = c.Bind(s, "ClimbSpeed", 7f, "Up/down speed while holding jump or crouch (meters per second)."),
                ThirdPerson = c.Bind(s, "ThirdPersonCamera", false, "Switch to the third-person camera while flying."),
                Secret = c.Bind(s, "Secret", true, "Hide Fly from the wand's spell list (it still works by voice).")
            };
        }

        /// <summary>
        /// Builds one independent ReverseSettings each for the Gojo and Sukuna wands.
        /// </summary>
        private static void BindSecretReverses(ConfigFile c)
        {
            GojoReverse = BindReverse(c, "Gojo");
            SukunaReverse = BindReverse(c, "Sukuna");
        }

        /// <summary>
        /// The name scheme matches BindFly: "Sukuna" gives the section
        /// "SukunaReverseCursedTechnique", which is also its phrase key under "Incantations".
        /// </summary>
        private static ReverseSettings BindReverse(ConfigFile c, string wand)
        {
            string s = wand + "ReverseCursedTechnique";
            return new ReverseSettings
            {
                Phrase = c.Bind("Incantations", s, "REVERSE CURSED TECHNIQUE | REVERSE CURSE", "Secret " + wand + " Wand spell. Say 'reverse cursed technique'. Separate alternatives with |. Restart the game after changing."),
                Charges = c.Bind(s, "Charges", 1, "Max charges."),
                Recharge = c.Bind(s, "RechargeSeconds", 60f, "Seconds for the charge to come back."),
                Radius = c.Bind(s, "Radius", 12f, "Every player within this distance of you (you included) is healed (meters). 0 = only you."),
                Health = c.Bind(s, "Health", 60, "Health each player gets back (players have 100). 0 = all the way to full."),
                Secret = c.Bind(s, "Secret", true, "Hide Reverse Cursed Technique from the wand's spell list (it still works by voice).")
            };
        }

        /// <summary>
        /// Maps a string key to a bool config entry. It starts empty, and the dictionary's default
        /// string comparison is case-sensitive.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<string, ConfigEntry<bool>> SeriesShop =
            new System.Collections.Generic.Dictionary<string, ConfigEntry<bool>>();
    }
}
