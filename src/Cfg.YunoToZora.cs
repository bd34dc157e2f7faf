/*
 * Registers the settings of five wands (Yuno, Yuta, Zenitsu, Zetsu and Zora) with a BepInEx
 * ConfigFile and stores each returned ConfigEntry in a static member of Cfg. Each Bind method
 * takes the same ConfigFile and does nothing but bind and assign, apart from one UpgradeFloat call
 * in BindZetsu. These members therefore stay null until the matching method has run. Spoken
 * phrases of all five wands share the Incantations section, while each spell's numbers sit in a
 * section named after that spell. The type of each entry follows from its default literal.
 */
using BepInEx.Configuration;

namespace JujutsuWand
{
    internal static partial class Cfg
    {
        /// <summary>
        /// Binds the Yuno Wand's name, its five incantations and the numbers of its five spells.
        /// BepInEx's Bind returns the value already saved in the file when that section and key
        /// exist, and uses the default only when they don't. So editing a default here changes
        /// nothing for players who already have the entry. Renaming a section or key starts a fresh
        /// entry and leaves the old saved value unread.
        /// </summary>
        private static void BindYuno(ConfigFile c)
        {
            // A string default makes this a ConfigEntry<string>; the description says the same
            // text names the wand in the shop and in hand.
            YunoWandName = c.Bind("YunoWand", "WandName", "Yuno Wand",
                                  "Name shown in the shop and when holding the wand.");
            // Incantation keys of every wand share one section, so each key must differ from the
            // other wands' keys, or Bind would hand back the entry bound first. The default packs
            // two alternatives split by |, as the description tells the player.
            YunoTornadoPhrase = c.Bind("Incantations", "YunoTornadoFang", "TORNADO FANG | WIND TORNADO",
                                      "Yuno Wand. Say 'tornado fang'. Separate alternatives with |. Restart the game after changing.");
            YunoShowerPhrase = c.Bind("Incantations", "YunoWindBladeShower", "WIND BLADE SHOWER | WIND BLADES",
                                      "Yuno Wand. Say 'wind blade shower'. Restart the game after changing.");
            YunoGustPhrase = c.Bind("Incantations", "YunoGust", "GUST | GALE FORCE",
                                    "Yuno Wand. Say 'gust'. Restart the game after changing.");
            YunoDivePhrase = c.Bind("Incantations", "YunoSpiritDive", "SPIRIT DIVE | WIND DIVE",
                                    "Yuno Wand. Say 'spirit dive'. Restart the game after changing.");
            // The phrase is bound like the others. Only the Secret entry bound further down
            // decides whether the spell is hidden from the list.
            YunoZephyrPhrase = c.Bind("Incantations", "YunoSpiritOfZephyr", "SPIRIT OF ZEPHYR | WIND SPIRIT",
                                      "Secret Yuno Wand spell. Say 'spirit of zephyr'. Restart the game after changing.");

            // The literal 2 makes Charges an int entry, and 20f makes RechargeSeconds a float
            // entry. Changing a literal's kind changes the entry's type, which must still match
            // the member it is stored in.
            YunoTornadoCharges = c.Bind("YunoTornadoFang", "Charges", 2, "Max charges.");
            YunoTornadoRecharge = c.Bind("YunoTornadoFang", "RechargeSeconds", 20f, "Seconds for each used charge to come back.");
            // With the defaults, a tornado that nothing stops covers its 25 m range in about 25 /
            // 12 ≈ 2.1 seconds at 12 m/s.
            YunoTornadoRange = c.Bind("YunoTornadoFang", "Range", 25f, "How far the tornado drills (meters). Walls stop it.");
            YunoTornadoSpeed = c.Bind("YunoTornadoFang", "Speed", 12f, "How fast it travels (meters per second).");
            YunoTornadoRadius = c.Bind("YunoTornadoFang", "Radius", 1.6f, "How wide it is (meters).");
            YunoTornadoEnemyDamage = c.Bind("YunoTornadoFang", "EnemyDamage", 25,
                                            "Damage to a monster each time the tornado catches it (it can catch the same one more than once).");
            YunoTornadoPlayerDamage = c.Bind("YunoTornadoFang", "PlayerDamage", 10,
                                             "Damage to other players it catches when FriendlyFire is on.");
            YunoTornadoPropDamage = c.Bind("YunoTornadoFang", "PropDamage", 60, "Damage to breakable objects it catches.");
            // Per the description, this spaces repeat hits on the same monster. A monster held for
            // the whole 2.1 second trip at 0.5 second spacing could be caught at 0, 0.5, 1.0, 1.5
            // and 2.0 seconds: five hits of 25, or 125 damage.
            YunoTornadoHitEvery = c.Bind("YunoTornadoFang", "HitEverySeconds", 0.5f,
                                         "The same monster can be hit again after this long.");
            YunoTornadoForce = c.Bind("YunoTornadoFang", "Force", 10f, "How hard it shoves what it catches along with it.");

            // Shower has a single charge by default, so its 35 second recharge gates every cast.
            YunoShowerCharges = c.Bind("YunoWindBladeShower", "Charges", 1, "Max charges.");
            YunoShowerRecharge = c.Bind("YunoWindBladeShower", "RechargeSeconds", 35f, "Seconds for the charge to come back.");
            YunoShowerRange = c.Bind("YunoWindBladeShower", "Range", 30f, "How far away you can aim the shower (meters).");
            YunoShowerRadius = c.Bind("YunoWindBladeShower", "Radius", 4.5f, "Size of the area the blades rain on (meters).");
            // Spread evenly, 18 blades over 1.8 seconds is one blade every 0.1 seconds on average.
            YunoShowerBlades = c.Bind("YunoWindBladeShower", "Blades", 18, "How many blades fall.");
            YunoShowerSeconds = c.Bind("YunoWindBladeShower", "Seconds", 1.8f, "How long the shower lasts.");
            // Each blade's 1.3 m cut is much smaller than the 4.5 m area it lands in, so a monster
            // inside the area need not be struck by every blade.
            YunoShowerBladeRadius = c.Bind("YunoWindBladeShower", "BladeRadius", 1.3f,
                                           "How wide each blade's cut is where it lands (meters).");
            // Damage is per blade, so a monster struck by three blades takes 3 × 18 = 54.
            YunoShowerEnemyDamage = c.Bind("YunoWindBladeShower", "EnemyDamage", 18, "Damage of each blade to a monster.");
            YunoShowerPlayerDamage = c.Bind("YunoWindBladeShower", "PlayerDamage", 6,
                                            "Damage of each blade to other players when FriendlyFire is on.");
            YunoShowerPropDamage = c.Bind("YunoWindBladeShower", "PropDamage", 50, "Damage of each blade to breakable objects.");

            // Gust starts with two charges, each returning 15 seconds after use, per the
            // description.
            YunoGustCharges = c.Bind("YunoGust", "Charges", 2, "Max charges.");
            YunoGustRecharge = c.Bind("YunoGust", "RechargeSeconds", 15f, "Seconds for each used charge to come back.");
            YunoGustRange = c.Bind("YunoGust", "Range", 11f, "How far the gust reaches (meters).");
            // The description gives the full side-to-side spread. If the cone is centred on the
            // aim, the default 70 degrees reaches 35 degrees either way.
            YunoGustAngle = c.Bind("YunoGust", "ConeAngle", 70f,
                                   "How wide the gust spreads (degrees, side to side).");
            YunoGustForce = c.Bind("YunoGust", "Force", 30f, "How hard monsters and objects are blown back.");
            YunoGustEnemyDamage = c.Bind("YunoGust", "EnemyDamage", 8,
                                         "Damage to monsters it hits (it also stuns them).");
            // The default of 0 still lets the description's knockback reach other players under
            // FriendlyFire; only the damage is zero.
            YunoGustPlayerDamage = c.Bind("YunoGust", "PlayerDamage", 0,
                                          "Damage to other players when FriendlyFire is on (they're still blown back).");

            // Spirit Dive has the longest Yuno recharge after Zephyr: 90 seconds for 15 seconds of
            // flight.
            YunoDiveCharges = c.Bind("YunoSpiritDive", "Charges", 1, "Max charges.");
            YunoDiveRecharge = c.Bind("YunoSpiritDive", "RechargeSeconds", 90f, "Seconds for the charge to come back.");
            YunoDiveSeconds = c.Bind("YunoSpiritDive", "Seconds", 15f, "How long you ride the wind.");
            // FlySpeed moves along the look direction, and ClimbSpeed below is the separate
            // vertical rate while jump or crouch is held.
            YunoDiveSpeed = c.Bind("YunoSpiritDive", "FlySpeed", 12f,
                                   "Flying speed (meters per second). Fly where you look; jump climbs, crouch dives.");
            YunoDiveClimb = c.Bind("YunoSpiritDive", "ClimbSpeed", 7f,
                                   "Up/down speed while holding jump or crouch (meters per second).");

            // Zephyr lasts 30 seconds and fires every 1.4 seconds, so at most about 30 / 1.4 ≈ 21
            // blades per cast by the defaults.
            YunoZephyrCharges = c.Bind("YunoSpiritOfZephyr", "Charges", 1, "Max charges.");
            YunoZephyrRecharge = c.Bind("YunoSpiritOfZephyr", "RechargeSeconds", 150f, "Seconds for the charge to come back.");
            YunoZephyrSeconds = c.Bind("YunoSpiritOfZephyr", "Seconds", 30f, "How long the wind spirit fights beside you.");
            YunoZephyrReach = c.Bind("YunoSpiritOfZephyr", "Reach", 16f,
                                     "The spirit fires at monsters this close to it that it can see (meters).");
            YunoZephyrShotEvery = c.Bind("YunoSpiritOfZephyr", "ShotEverySeconds", 1.4f, "How often it fires a wind blade.");
            YunoZephyrEnemyDamage = c.Bind("YunoSpiritOfZephyr", "EnemyDamage", 25, "Damage of each wind blade to a monster.");
            // Zero is a meaningful value here: the description says the spirit then leaves nearby
            // objects untouched.
            YunoZephyrPropDamage = c.Bind("YunoSpiritOfZephyr", "PropDamage", 0,
                                          "Damage to breakable objects next to the monster it hits (0 = it leaves objects alone).");
            // A bool entry; per the description it only hides the spell from the list and leaves
            // the voice phrase working.
            YunoZephyrSecret = c.Bind("YunoSpiritOfZephyr", "Secret", true,
                                      "Hide Spirit of Zephyr from the wand's spell list (it still works by voice).");
        }

        /// <summary>
        /// Binds the Yuta Wand's name, four incantations and the numbers of its four spells, in the
        /// same section-and-key scheme as the other Bind methods.
        /// </summary>
        private static void BindYuta(ConfigFile c)
        {
            YutaWandName = c.Bind("YutaWand", "WandName", "Yuta Wand",
                                  "Name shown in the shop and when holding the wand.");
            // A single-phrase default has no |, so this spell starts with one accepted wording.
            YutaKatanaPhrase = c.Bind("Incantations", "CursedKatana", "CURSED KATANA",
                                      "Yuta Wand. Say 'cursed katana'. Separate alternatives with |. Restart the game after changing.");
            YutaDashPhrase = c.Bind("Incantations", "Dash", "DASH",
                                    "Yuta Wand. Say 'dash'. Restart the game after changing.");
            YutaReversePhrase = c.Bind("Incantations", "ReverseCursedTechnique", "REVERSE CURSED TECHNIQUE | REVERSE CURSE",
                                       "Yuta Wand. Say 'reverse cursed technique' (or just 'reverse curse'). Restart the game after changing.");
            // The key YutaComeRika differs from any other wand's key, but its default words match
            // another wand's phrase. The description warns that, holding both wands, either may
            // answer.
            YutaRikaPhrase = c.Bind("Incantations", "YutaComeRika", "COME RIKA",
                                    "Secret Yuta Wand spell. Say 'come Rika' (the same words as the Jujutsu Wand's; holding both, either may answer). Restart the game after changing.");

            // Three charges that each come back after 8 seconds let a player chain three dashes,
            // then wait.
            YutaKatanaCharges = c.Bind("CursedKatana", "Charges", 3, "Max charges.");
            YutaKatanaRecharge = c.Bind("CursedKatana", "RechargeSeconds", 8f, "Seconds for each used charge to come back.");
            YutaKatanaDistance = c.Bind("CursedKatana", "DashDistance", 8f, "How far you dash (meters). Walls stop you; monsters don't.");
            // The width is measured to each side of the path, so the default 1.3 m cuts a swath
            // about 2.6 m wide.
            YutaKatanaWidth = c.Bind("CursedKatana", "SlashWidth", 1.3f,
                                     "How far to each side of your path the slash reaches (meters).");
            // At 45 per hit, a 100-health monster needs three cuts (45, 90, 135).
            YutaKatanaEnemyDamage = c.Bind("CursedKatana", "EnemyDamage", 45,
                                           "Damage to every monster along the path (most have 100 health). Also stuns and knocks them back.");
            YutaKatanaPlayerDamage = c.Bind("CursedKatana", "PlayerDamage", 20,
                                            "Damage to other players along the path when FriendlyFire is on (never you).");
            YutaKatanaPropDamage = c.Bind("CursedKatana", "PropDamage", 70, "Damage to breakable objects along the path.");
            YutaKatanaForce = c.Bind("CursedKatana", "KnockbackForce", 8f,
                                     "How hard whatever you cut is knocked aside.");

            YutaDashCharges = c.Bind("Dash", "Charges", 1, "Max charges.");
            YutaDashRecharge = c.Bind("Dash", "RechargeSeconds", 45f, "Seconds for the charge to come back.");
            // The description ties this time to both the speed boost and the paused stamina drain.
            YutaDashDuration = c.Bind("Dash", "DurationSeconds", 10f,
                                      "How long the speed lasts. Your stamina doesn't drain meanwhile.");
            // A float multiplier; 3 triples walking and running speed for the duration above.
            YutaDashSpeed = c.Bind("Dash", "SpeedMultiplier", 3f, "Walking and running speed multiplier (3 = triple).");

            YutaReverseCharges = c.Bind("ReverseCursedTechnique", "Charges", 1, "Max charges.");
            YutaReverseRecharge = c.Bind("ReverseCursedTechnique", "RechargeSeconds", 60f, "Seconds for the charge to come back.");
            // The description counts the caster inside the radius, so a solo cast still heals.
            YutaReverseRadius = c.Bind("ReverseCursedTechnique", "Radius", 12f,
                                       "Every player within this distance of you (you included) is healed (meters).");
            // Health is an amount restored, not a target level. At 60 of 100, a player on 50 would
            // be capped by the maximum.
            YutaReverseHealth = c.Bind("ReverseCursedTechnique", "Health", 60,
                                       "Health each player gets back (players have 100).");
            // When true, this replaces the Health amount above with a heal to full.
            YutaReverseFullHeal = c.Bind("ReverseCursedTechnique", "FullHeal", false,
                                         "Heal everyone to full health instead of the amount above.");

            YutaRikaCharges = c.Bind("YutaComeRika", "Charges", 1, "Max charges.");
            // The recharge of 420 seconds is longer than Rika's 300-second stay.
            YutaRikaRecharge = c.Bind("YutaComeRika", "RechargeSeconds", 420f, "Seconds for the charge to come back.");
            YutaRikaDuration = c.Bind("YutaComeRika", "DurationSeconds", 300f, "How long Rika stays (300 = five minutes).");
            YutaRikaReach = c.Bind("YutaComeRika", "Reach", 18f,
                                   "Rika leaves your side to attack monsters (or, with none about, breakable objects) within this distance of you (meters).");
            // Over a 300-second stay at one attack every 1.5 seconds, Rika can make up to 200
            // attacks of 20 damage.
            YutaRikaStrikeInterval = c.Bind("YutaComeRika", "StrikeIntervalSeconds", 1.5f,
                                            "Seconds between Rika's attacks.");
            YutaRikaStrikeDamage = c.Bind("YutaComeRika", "StrikeDamage", 20,
                                          "Damage per Rika attack (monsters have ~100 health). Each hit also stuns.");
            YutaRikaPropDamage = c.Bind("YutaComeRika", "PropDamage", 60, "Damage to breakable objects around whatever Rika claws.");
            // By the description, furniture becomes a target only when no monster is within Reach,
            // and valuables never do.
            YutaRikaSmashesObjects = c.Bind("YutaComeRika", "SmashObjectsWhenNoMonsters", true,
                                            "With no monsters about, Rika goes after breakable furniture instead (never valuables).");
            // Size is a scale factor on about 3 m, so 1.5 would make Rika roughly 4.5 m tall
            // before any shrinking under low ceilings.
            YutaRikaScale = c.Bind("YutaComeRika", "Size", 1f,
                                   "Rika's size. 1 = about 3 meters tall (she shrinks to fit under low ceilings).");
            YutaRikaSecret = c.Bind("YutaComeRika", "Secret", true,
                                    "Hide Come Rika from the Yuta Wand's spell list (it still works by voice).");
        }

        /// <summary>
        /// Binds the Zenitsu Wand. Unlike the other methods, each phrase is bound right before its
        /// own spell's settings rather than all phrases first; the order of calls does not change
        /// which entry a key reaches.
        /// </summary>
        private static void BindZenitsu(ConfigFile c)
        {
            ZenitsuWandName = c.Bind("ZenitsuWand", "WandName", "Zenitsu Wand",
                                     "Name shown in the shop and when holding the wand.");
            ZenitsuThunderclapPhrase = c.Bind("Incantations", "ZenitsuThunderclapAndFlash", "THUNDER CLAP AND FLASH | THUNDER CLAP FLASH",
                                              "Zenitsu Wand spell. Say 'thunderclap and flash'. Separate alternatives with |. Restart the game after changing.");
            // Two charges, each back 18 seconds after use.
            ZenitsuThunderclapCharges = c.Bind("ZenitsuThunderclapAndFlash", "Charges", 2, "Max charges.");
            ZenitsuThunderclapRecharge = c.Bind("ZenitsuThunderclapAndFlash", "RechargeSeconds", 18f, "Seconds for each used charge to come back.");
            ZenitsuThunderclapDistance = c.Bind("ZenitsuThunderclapAndFlash", "Distance", 12f, "How far the lightning dash goes (meters).");
            ZenitsuThunderclapEnemyDamage = c.Bind("ZenitsuThunderclapAndFlash", "EnemyDamage", 80, "Damage to monsters you cut through.");
            ZenitsuThunderclapPlayerDamage = c.Bind("ZenitsuThunderclapAndFlash", "PlayerDamage", 25, "Damage to other players (FriendlyFire only).");
            ZenitsuThunderclapPropDamage = c.Bind("ZenitsuThunderclapAndFlash", "PropDamage", 120, "Damage to breakable objects.");
            // The description gives the cut's full width, unlike Cursed Katana's per-side
            // SlashWidth.
            ZenitsuThunderclapWidth = c.Bind("ZenitsuThunderclapAndFlash", "Width", 1.5f,
                                             "How wide the cut is (meters).");
            ZenitsuSixfoldPhrase = c.Bind("Incantations", "ZenitsuSixfold", "SIX FOLD | SIX FLASHES",
                                          "Zenitsu Wand spell. Say 'sixfold'. Separate alternatives with |. Restart the game after changing.");
            ZenitsuSixfoldCharges = c.Bind("ZenitsuSixfold", "Charges", 1, "Max charges.");
            ZenitsuSixfoldRecharge = c.Bind("ZenitsuSixfold", "RechargeSeconds", 35f, "Seconds for each used charge to come back.");
            // With the defaults, six hops spaced 0.22 seconds apart take about 6 × 0.22 = 1.32
            // seconds. At 40 each, they deal up to 240 in all.
            ZenitsuSixfoldHops = c.Bind("ZenitsuSixfold", "Hops", 6, "How many lightning dashes.");
            // Range limits how far each hop may look for its next monster, measured per hop rather
            // than from the caster.
            ZenitsuSixfoldRange = c.Bind("ZenitsuSixfold", "Range", 10f, "How far each dash can reach for the next monster (meters).");
            ZenitsuSixfoldEnemyDamage = c.Bind("ZenitsuSixfold", "EnemyDamage", 40, "Damage each dash does.");
            ZenitsuSixfoldHopSeconds = c.Bind("ZenitsuSixfold", "HopSeconds", 0.22f, "Seconds between dashes.");
            ZenitsuPanicScreamPhrase = c.Bind("Incantations", "ZenitsuPanicScream", "PANIC SCREAM | TERRIFIED SCREAM",
                                              "Zenitsu Wand spell. Say 'panic scream'. Separate alternatives with |. Restart the game after changing.");
            ZenitsuPanicScreamCharges = c.Bind("ZenitsuPanicScream", "Charges", 2, "Max charges.");
            ZenitsuPanicScreamRecharge = c.Bind("ZenitsuPanicScream", "RechargeSeconds", 25f, "Seconds for each used charge to come back.");
            // The scream reaches 8 m, staggers for 2.5 seconds and deals a light 5 damage, by the
            // defaults.
            ZenitsuPanicScreamRadius = c.Bind("ZenitsuPanicScream", "Radius", 8f, "How far the scream reaches (meters).");
            ZenitsuPanicScreamStunSeconds = c.Bind("ZenitsuPanicScream", "StunSeconds", 2.5f, "How long monsters stagger.");
            ZenitsuPanicScreamEnemyDamage = c.Bind("ZenitsuPanicScream", "EnemyDamage", 5, "Damage to monsters it reaches.");
            ZenitsuHearingPhrase = c.Bind("Incantations", "ZenitsuHearing", "SHARP HEARING | LISTEN CLOSE",
                                          "Zenitsu Wand spell. Say 'sharp hearing'. Separate alternatives with |. Restart the game after changing.");
            ZenitsuHearingCharges = c.Bind("ZenitsuHearing", "Charges", 1, "Max charges.");
            ZenitsuHearingRecharge = c.Bind("ZenitsuHearing", "RechargeSeconds", 40f, "Seconds for each used charge to come back.");
            // Hearing lasts 10 seconds out to 35 m and recharges in 40 seconds.
            ZenitsuHearingSeconds = c.Bind("ZenitsuHearing", "Seconds", 10f, "How long you hear everyone.");
            ZenitsuHearingRadius = c.Bind("ZenitsuHearing", "Radius", 35f, "How far you can hear (meters).");
            ZenitsuThunderGodPhrase = c.Bind("Incantations", "ZenitsuFlamingThunderGod", "FLAMING THUNDER GOD | FLAME THUNDER GOD",
                                            "Secret Zenitsu Wand spell. Say 'flaming thunder god'. Separate alternatives with |. Restart the game after changing.");
            ZenitsuThunderGodCharges = c.Bind("ZenitsuFlamingThunderGod", "Charges", 1, "Max charges.");
            ZenitsuThunderGodRecharge = c.Bind("ZenitsuFlamingThunderGod", "RechargeSeconds", 150f, "Seconds for each used charge to come back.");
            // The secret spell roughly doubles Thunderclap's reach (25 m against 12 m) and damage
            // (140 against 80).
            ZenitsuThunderGodDistance = c.Bind("ZenitsuFlamingThunderGod", "Distance", 25f, "How far the dragon carries you (meters).");
            ZenitsuThunderGodEnemyDamage = c.Bind("ZenitsuFlamingThunderGod", "EnemyDamage", 140, "Damage to monsters in its path.");
            ZenitsuThunderGodPlayerDamage = c.Bind("ZenitsuFlamingThunderGod", "PlayerDamage", 40, "Damage to other players (FriendlyFire only).");
            ZenitsuThunderGodPropDamage = c.Bind("ZenitsuFlamingThunderGod", "PropDamage", 200, "Damage to breakable objects.");
            ZenitsuThunderGodWidth = c.Bind("ZenitsuFlamingThunderGod", "Width", 2.2f, "How wide its path is (meters).");
            // Hides only this spell from the list; the description says the voice phrase still
            // works.
            ZenitsuThunderGodSecret = c.Bind("ZenitsuFlamingThunderGod", "Secret", true,
                                             "Hide this spell from the wand's spell list (it still works by voice).");
        }

        /// <summary>
        /// Binds the Zetsu Wand's name, four incantations and its spells' numbers. One entry is
        /// passed to UpgradeFloat right after it is bound.
        /// </summary>
        private static void BindZetsu(ConfigFile c)
        {
            ZetsuWandName = c.Bind("ZetsuWand", "WandName", "Zetsu Wand",
                                   "Name shown in the shop and when holding the wand.");
            // Per the description, the same phrase sinks the player and, said again, brings them
            // back up.
            ZetsuMayflyPhrase = c.Bind("Incantations", "ZetsuMayfly", "MAYFLY | MAY FLY",
                                       "Zetsu Wand. Say 'mayfly' to sink into the floor; say it again to come back up. Separate alternatives with |. Restart the game after changing.");
            ZetsuSporePhrase = c.Bind("Incantations", "ZetsuSporeTechnique", "SPORE TECHNIQUE | SPORES",
                                      "Zetsu Wand. Say 'spore technique'. Separate alternatives with |. Restart the game after changing.");
            ZetsuMimicryPhrase = c.Bind("Incantations", "ZetsuMimicry", "MIMICRY | MIMIC",
                                        "Zetsu Wand. Say 'mimicry'. Separate alternatives with |. Restart the game after changing.");
            // The first alternative spells the name as it is heard, which the description states
            // outright, so matching works on heard words.
            ZetsuArmyPhrase = c.Bind("Incantations", "ZetsuWhiteArmy", "WHITE ZET SUE ARMY | WHITE ARMY",
                                     "Zetsu Wand. Say 'white zetsu army' (heard as WHITE ZET SUE ARMY) or 'white army'. Separate alternatives with |. Restart the game after changing.");

            ZetsuMayflyCharges = c.Bind("ZetsuMayfly", "Charges", 2, "Max charges.");
            ZetsuMayflyRecharge = c.Bind("ZetsuMayfly", "RechargeSeconds", 30f,
                                         "Seconds for each used charge to come back. Coming back up early doesn't cost a charge.");
            ZetsuMayflyDuration = c.Bind("ZetsuMayfly", "DurationSeconds", 8f,
                                         "Most time you can stay sunk in the floor. Nothing can hurt you, monsters lose track of you and you pass through monsters and players.");
            // The description gives a range of 1 to 6. This Bind call passes no acceptable-value
            // range, so the call itself stores whatever the file holds.
            ZetsuMayflySpeed = c.Bind("ZetsuMayfly", "SpeedMultiplier", 4f,
                                      "How much faster you move while sunk (1 = normal, up to 6).");
            // Must stay after the Bind above, since it is handed the entry that Bind just
            // returned.
            UpgradeFloat(ZetsuMayflySpeed, 5, 1.5f);
            ZetsuSporeCharges = c.Bind("ZetsuSporeTechnique", "Charges", 1, "Max charges.");
            // The description says a cast that finds no monster in range refunds the charge.
            ZetsuSporeRecharge = c.Bind("ZetsuSporeTechnique", "RechargeSeconds", 60f,
                                        "Seconds for the charge to come back. No monsters in range gives it back.");
            ZetsuSporeRadius = c.Bind("ZetsuSporeTechnique", "Radius", 20f,
                                      "Spores latch onto every monster this close to you (meters).");
            // When more than 12 monsters are within 20 m, the description says the nearest 12 are
            // chosen.
            ZetsuSporeMaxMonsters = c.Bind("ZetsuSporeTechnique", "MaxMonsters", 12,
                                           "Most monsters the spores latch onto (the nearest ones).");
            // At 2 damage every 3 seconds, a 100-health monster needs 50 ticks, about 150 seconds.
            ZetsuSporeDamage = c.Bind("ZetsuSporeTechnique", "DamagePerTick", 2,
                                      "Health each spore-covered monster loses every tick (most monsters have 100 health). It doesn't stun them.");
            ZetsuSporeTickSeconds = c.Bind("ZetsuSporeTechnique", "TickSeconds", 3f, "Seconds between ticks.");
            // Zero is a special value here: the description says the reveal and damage then last
            // the rest of the round.
            ZetsuSporeRevealSeconds = c.Bind("ZetsuSporeTechnique", "RevealSeconds", 0f,
                                             "How long a spore-covered monster shows through walls for everyone, and keeps losing health (0 = the rest of the round).");

            ZetsuMimicryCharges = c.Bind("ZetsuMimicry", "Charges", 1, "Max charges.");
            ZetsuMimicryRecharge = c.Bind("ZetsuMimicry", "RechargeSeconds", 60f,
                                          "Seconds for the charge to come back. No monster in range gives it back.");
            ZetsuMimicryRange = c.Bind("ZetsuMimicry", "Range", 30f,
                                       "You copy the monster under your crosshair, or the nearest one this close (meters).");
            ZetsuMimicryDuration = c.Bind("ZetsuMimicry", "DurationSeconds", 40f,
                                          "How long you keep its shape. Attacking ends it at once.");
            // A bool entry; true pulls the camera back for the disguise's duration, per the
            // description.
            ZetsuMimicryThirdPerson = c.Bind("ZetsuMimicry", "ThirdPerson", true,
                                             "Your camera pulls back while you're disguised, so you can see your new shape.");
            // The description sets the rule: casting or firing opens a window, and any credited
            // monster hit inside it ends the disguise. The game's own weapons always count; clones
            // and summons already fighting before the disguise don't.
            ZetsuMimicryAttackWindow = c.Bind("ZetsuMimicry", "AttackWindowSeconds", 6f,
                                              "After you cast a spell or press fire while disguised, any monster hit credited to you within this many seconds counts as attacking and ends the disguise. Hits from the game's own weapons always count; clones and summons that were already fighting before you disguised yourself don't.");

            ZetsuArmyCharges = c.Bind("ZetsuWhiteArmy", "Charges", 1, "Max charges.");
            // Per the description, a cast outside a trial refunds the charge.
            ZetsuArmyRecharge = c.Bind("ZetsuWhiteArmy", "RechargeSeconds", 150f,
                                       "Seconds for the charge to come back. Casting it outside a trial gives it back.");
            ZetsuArmyDuration = c.Bind("ZetsuWhiteArmy", "DurationSeconds", 25f,
                                       "How long the pale figures stay up, and everything they reveal stays shown.");
            // The description gives a range of 5 to 60, but nothing is passed to Bind here to
            // enforce it.
            ZetsuArmyCount = c.Bind("ZetsuWhiteArmy", "Figures", 30, "How many pale figures pop up around the map (5-60).");
            // The description says the default 300 m covers the whole map; smaller values limit
            // the reveal to around the caster.
            ZetsuArmyRevealRadius = c.Bind("ZetsuWhiteArmy", "RevealRadius", 300f,
                                           "Monsters and breakable objects this close to you show through walls for everyone (meters; the default covers the whole map).");
        }

        /// <summary>
        /// Binds the Zora Wand's name, five incantations, shared trap settings and each spell's
        /// numbers.
        /// </summary>
        private static void BindZora(ConfigFile c)
        {
            ZoraWandName = c.Bind("ZoraWand", "WandName", "Zora Wand",
                                  "Name shown in the shop and when holding the wand.");
            ZoraBurningPhrase = c.Bind("Incantations", "ZoraBurningTrap", "BURNING TRAP | FIRE TRAP",
                                       "Zora Wand spell. Say 'burning trap'. Separate alternatives with |. Restart the game after changing.");
            ZoraAshTrapPhrase = c.Bind("Incantations", "ZoraAshTrap", "ASH TRAP | TRAP OF ASH",
                                       "Zora Wand spell. Say 'ash trap'. Separate alternatives with |. Restart the game after changing.");
            ZoraBlinderPhrase = c.Bind("Incantations", "ZoraAshBlinder", "ASH BLINDER | BLINDING ASH",
                                       "Zora Wand spell. Say 'ash blinder'. Separate alternatives with |. Restart the game after changing.");
            ZoraDisguisePhrase = c.Bind("Incantations", "ZoraDisguise", "MONSTER DISGUISE | DISGUISE MYSELF",
                                        "Zora Wand spell. Say 'monster disguise'. Separate alternatives with |. Restart the game after changing.");
            ZoraFieldPhrase = c.Bind("Incantations", "ZoraTrapField", "TRAP FIELD | FIELD OF TRAPS",
                                     "Secret Zora Wand spell. Say 'trap field'. Separate alternatives with |. Restart the game after changing.");

            // ZoraTraps holds settings that, by their descriptions, apply to placed traps in
            // general rather than to one spell.
            ZoraTrapRange = c.Bind("ZoraTraps", "Range", 20f, "How far away you can set a trap (meters).");
            ZoraTrapTriggerRadius = c.Bind("ZoraTraps", "TriggerRadius", 1.6f,
                                           "How close a monster must come to set a trap off (meters).");
            ZoraTrapSeconds = c.Bind("ZoraTraps", "Seconds", 90f, "How long a trap waits before fading.");
            // When a seventh trap is set under the default cap of 6, the description says the
            // oldest fades. Trap Field's traps are left out of this count.
            ZoraTrapMax = c.Bind("ZoraTraps", "MaxPerPlayer", 6,
                                 "Most traps one player can have set at once (the oldest fades). Trap Field's don't count.");

            ZoraBurningCharges = c.Bind("ZoraBurningTrap", "Charges", 3, "Max charges.");
            ZoraBurningRecharge = c.Bind("ZoraBurningTrap", "RechargeSeconds", 20f, "Seconds for each charge to come back.");
            ZoraBurningRadius = c.Bind("ZoraBurningTrap", "BlastRadius", 3f, "Size of the burst of flame (meters).");
            ZoraBurningEnemyDamage = c.Bind("ZoraBurningTrap", "EnemyDamage", 70, "Damage to monsters in the burst.");
            ZoraBurningPlayerDamage = c.Bind("ZoraBurningTrap", "PlayerDamage", 20,
                                             "Damage to other players in it when FriendlyFire is on.");
            ZoraBurningPropDamage = c.Bind("ZoraBurningTrap", "PropDamage", 80, "Damage to breakable objects in it.");
            // With 6 damage every half second for 3 seconds, a burning monster takes 6 ticks, or
            // 36. On top of the 70 from the burst, that is 106.
            ZoraBurningBurnSeconds = c.Bind("ZoraBurningTrap", "BurnSeconds", 3f, "How long monsters caught in it burn.");
            ZoraBurningBurnDamage = c.Bind("ZoraBurningTrap", "BurnDamage", 6, "Burn damage every half second.");

            ZoraAshTrapCharges = c.Bind("ZoraAshTrap", "Charges", 3, "Max charges.");
            ZoraAshTrapRecharge = c.Bind("ZoraAshTrap", "RechargeSeconds", 20f, "Seconds for each charge to come back.");
            // The ash holds a monster for 6 seconds and deals a flat 10 when it goes off.
            ZoraAshTrapHoldSeconds = c.Bind("ZoraAshTrap", "HoldSeconds", 6f, "How long the ash glues a monster in place.");
            ZoraAshTrapDamage = c.Bind("ZoraAshTrap", "Damage", 10, "Damage when it goes off.");

            ZoraBlinderCharges = c.Bind("ZoraAshBlinder", "Charges", 1, "Max charges.");
            ZoraBlinderRecharge = c.Bind("ZoraAshBlinder", "RechargeSeconds", 40f, "Seconds for the charge to come back.");
            ZoraBlinderRange = c.Bind("ZoraAshBlinder", "Range", 20f, "How far away the cloud can be (meters).");
            ZoraBlinderRadius = c.Bind("ZoraAshBlinder", "Radius", 5f, "Size of the ash cloud (meters).");
            // The cloud lasts 12 seconds, and the description says players inside can't be found
            // by monsters.
            ZoraBlinderSeconds = c.Bind("ZoraAshBlinder", "Seconds", 12f,
                                        "How long the cloud lasts. Players inside it can't be found by monsters.");
            // The description limits the blind to once per monster, so a monster re-entering the
            // cloud isn't blinded again.
            ZoraBlinderStunSeconds = c.Bind("ZoraAshBlinder", "BlindSeconds", 2f,
                                            "How long each monster that ends up in the cloud stands there blinded (once per monster).");

            ZoraDisguiseCharges = c.Bind("ZoraDisguise", "Charges", 1, "Max charges.");
            ZoraDisguiseRecharge = c.Bind("ZoraDisguise", "RechargeSeconds", 60f, "Seconds for the charge to come back.");
            // The description says repeating the phrase drops the disguise early without spending
            // a charge.
            ZoraDisguiseSeconds = c.Bind("ZoraDisguise", "Seconds", 15f,
                                         "How long you look like a monster (monsters ignore you). Say it again (free) to drop it early.");

            ZoraFieldCharges = c.Bind("ZoraTrapField", "Charges", 1, "Max charges.");
            ZoraFieldRecharge = c.Bind("ZoraTrapField", "RechargeSeconds", 150f, "Seconds for the charge to come back.");
            // By the description, the default 8 traps split into 4 burning and 4 ash.
            ZoraFieldCount = c.Bind("ZoraTrapField", "Traps", 8, "How many traps are scattered (half burning, half ash).");
            ZoraFieldRadius = c.Bind("ZoraTrapField", "Radius", 8f,
                                     "How far around where you aim they're scattered (meters).");
            // Hides only Trap Field from the spell list; it still answers its voice phrase.
            ZoraFieldSecret = c.Bind("ZoraTrapField", "Secret", true,
                                     "Hide Trap Field from the wand's spell list (it still works by voice).");
        }
    }
}
