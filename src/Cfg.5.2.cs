/*
 * Registers every wand's settings with a BepInEx ConfigFile and keeps each returned ConfigEntry in
 * a static member of Cfg, with one Bind method per wand. Every method follows the same pattern.
 * The wand's display name goes under its own section, its voice phrases go under the shared
 * "Incantations" section, and each spell's numbers go under a section named after that spell. For
 * a given section and key, Bind returns the value already saved in the file, or the default when
 * the file has none, so the defaults here only matter for fresh entries. No method depends on
 * another's entries, so call order does not matter, but keys in "Incantations" must stay unique
 * across all of them.
 */
using BepInEx.Configuration;

namespace JujutsuWand;

internal static partial class Cfg
{

        /// <summary>
        /// Binds the Ino Wand entries. Each spell's settings section repeats that spell's phrase
        /// key exactly, for example key "InoMindControl" under "Incantations" and section
        /// "InoMindControl" for its numbers, so keep the two spellings in step when renaming.
        /// </summary>
        private static void BindIno(ConfigFile c) {
            // A section and key together name one entry. Renaming either one makes Bind treat it
            // as a new entry, so a value a user saved under the old name is no longer read and the
            // default comes back.
            InoWandName = c.Bind("InoWand", "WandName", "Ino Wand", "Name shown in the shop and when holding the wand.");
            // Every wand writes its phrases into the one "Incantations" section, so each key here
            // must differ from all phrase keys bound in the other methods. The "Ino" prefix on
            // these keys keeps them apart from the others.
            InoMindControlPhrase = c.Bind("Incantations", "InoMindControl", "MIND CONTROL",
                "Ino Wand. Say 'mind control' while aiming at a monster (or, with FriendlyFire on, another player). Separate alternatives with |. Restart the game after changing.");
            InoTransmissionPhrase = c.Bind("Incantations", "InoMindTransmission", "MIND TRANSMISSION",
                "Ino Wand. Say 'mind transmission'. Restart the game after changing.");
            // Phrase defaults are upper-case strings listing alternatives joined by " | ". Here
            // the second alternative is the same words split differently ("NIN JUTSU"), giving the
            // user two spellings that trigger one spell.
            InoMedicalPhrase = c.Bind("Incantations", "InoMedicalNinjutsu", "MEDICAL NINJUTSU | MEDICAL NIN JUTSU",
                "Ino Wand. Say 'medical ninjutsu'. Separate alternatives with |. Restart the game after changing.");
            InoSwitchPhrase = c.Bind("Incantations", "InoMindBodySwitch", "MIND BODY SWITCH",
                "Ino Wand. Say 'mind body switch' while aiming at a monster. Restart the game after changing.");
            InoDishesPhrase = c.Bind("Incantations", "InoCleanDishes", "CLEAN DISHES | DO THE DISHES",
                "Secret Ino Wand spell. Say 'clean dishes' while aiming at a monster or a player. Restart the game after changing.");
            InoAnalyzePhrase = c.Bind("Incantations", "InoAnalyze", "ANALYZE | ANALYSE | ANALYSIS",
                "Secret Ino Wand spell. Say 'analyze'. Restart the game after changing.");

            // The C# type of each default decides the entry's type: 2 yields ConfigEntry<int>, 25f
            // yields ConfigEntry<float> and true yields ConfigEntry<bool>. Dropping the f from a
            // float literal would turn the entry into an int and stop it fitting a float-typed
            // member. At the defaults Mind Control holds 2 charges, each returning 25 seconds
            // after use.
            InoMindControlCharges = c.Bind("InoMindControl", "Charges", 2, "Max charges.");
            InoMindControlRecharge = c.Bind("InoMindControl", "RechargeSeconds", 25f, "Seconds for each used charge to come back.");
            InoMindControlRange = c.Bind("InoMindControl", "Range", 25f, "How far away the target can be (meters).");
            InoMindControlSeconds = c.Bind("InoMindControl", "Seconds", 8f, "How long a monster stays confused: it stops hunting players, wanders in random directions and hits other monsters near it.");
            InoMindControlPlayerSeconds = c.Bind("InoMindControl", "PlayerSeconds", 5f, "How long another player's controls stay scrambled (only with FriendlyFire on).");
            // BlowDamage is an int while the times and ranges are floats. At the defaults a
            // confused monster needs four blows of 25 to empty the 100 health the description
            // mentions.
            InoMindControlBlowDamage = c.Bind("InoMindControl", "BlowDamage", 25,
                "Damage each blow a confused monster lands on another monster (most have 100 health).");

            InoTransmissionCharges = c.Bind("InoMindTransmission", "Charges", 1, "Max charges.");
            InoTransmissionRecharge = c.Bind("InoMindTransmission", "RechargeSeconds", 60f, "Seconds for the charge to come back.");
            // The link lasts 20 seconds and the single charge needs 60 to return. SightRange (35
            // m) is a separate float with no tie to any spell's Range.
            InoTransmissionDuration = c.Bind("InoMindTransmission", "DurationSeconds", 20f,
                "How long the link lasts. Every monster any living player can see shows through walls for everyone.");
            InoTransmissionSightRange = c.Bind("InoMindTransmission", "SightRange", 35f,
                "How far a player can spot a monster for the others (meters).");

            InoMedicalCharges = c.Bind("InoMedicalNinjutsu", "Charges", 1, "Max charges.");
            InoMedicalRecharge = c.Bind("InoMedicalNinjutsu", "RechargeSeconds", 30f,
                "Seconds for the charge to come back. Casting when everyone near you is already at full health gives it back.");
            // At the defaults, 8 health per second over the 12-second MaxSeconds cap restores at
            // most 8 × 12 = 96 per player, just under the 100 the description gives players.
            // Change either value with that product in mind.
            InoMedicalHealPerSecond = c.Bind("InoMedicalNinjutsu", "HealthPerSecond", 8f, "Health every player in reach gets back each second while you channel (players have 100).");
            InoMedicalRadius = c.Bind("InoMedicalNinjutsu", "Radius", 8f, "Every player within this distance of you (you included) is healed (meters).");
            InoMedicalMaxSeconds = c.Bind("InoMedicalNinjutsu", "MaxSeconds", 12f, "Longest you can channel. It also stops when everyone in reach is at full health.");
            // MoveTolerance (0.6 m) is much smaller than Radius (8 m). The first measures how far
            // the caster drifts from the starting spot, the second how far the healed players
            // stand from the caster.
            InoMedicalMoveTolerance = c.Bind("InoMedicalNinjutsu", "MoveTolerance", 0.6f, "Moving further than this from where you started stops the healing (meters).");

            InoSwitchCharges = c.Bind("InoMindBodySwitch", "Charges", 1, "Max charges.");
            InoSwitchRecharge = c.Bind("InoMindBodySwitch", "RechargeSeconds", 60f, "Seconds for the charge to come back.");
            InoSwitchRange = c.Bind("InoMindBodySwitch", "Range", 25f, "How far away the monster can be (meters).");
            // At 10 seconds this is the longest default control time among the Ino spells; Mind
            // Control keeps a monster confused for 8 seconds and a player for 5.
            InoSwitchSeconds = c.Bind("InoMindBodySwitch", "Seconds", 10f,
                "How long you control the monster. Shift (or crouch) ends it early, and so does your body being hit.");

            InoDishesCharges = c.Bind("InoCleanDishes", "Charges", 1, "Max charges.");
            InoDishesRecharge = c.Bind("InoCleanDishes", "RechargeSeconds", 45f, "Seconds for the charge to come back.");
            InoDishesRange = c.Bind("InoCleanDishes", "Range", 20f, "How far away the target can be (meters).");
            InoDishesSeconds = c.Bind("InoCleanDishes", "Seconds", 10f, "How long they stand at the sink doing the dishes (they can't move).");
            // Secret flags are bools defaulting to true. Clean Dishes and Analyze are the two Ino
            // spells that have one, matching the "Secret Ino Wand spell" wording in their phrase
            // descriptions.
            InoDishesSecret = c.Bind("InoCleanDishes", "Secret", true, "Hide Clean Dishes from the wand's spell list (it still works by voice).");

            InoAnalyzeCharges = c.Bind("InoAnalyze", "Charges", 1, "Max charges.");
            InoAnalyzeRecharge = c.Bind("InoAnalyze", "RechargeSeconds", 60f, "Seconds for the charge to come back.");
            InoAnalyzeDuration = c.Bind("InoAnalyze", "DurationSeconds", 15f, "How long you see monsters and breakable objects through walls (only you see them).");
            // Analyze's 60 m Radius is the widest default reach among the Ino settings, more than
            // twice the 25 m Mind Control and Switch ranges.
            InoAnalyzeRadius = c.Bind("InoAnalyze", "Radius", 60f, "How far from you monsters and objects are shown (meters).");
            InoAnalyzeSecret = c.Bind("InoAnalyze", "Secret", true, "Hide Analyze from the wand's spell list (it still works by voice).");
        }

    /// <summary>
    /// Binds the Itachi Wand entries. Its phrase keys ("Dratavex", "CrowClone", ...) carry no wand
    /// prefix, so a later wand must not reuse them in "Incantations".
    /// </summary>
    private static void BindItachi(ConfigFile c)
    {
        ItachiWandName = c.Bind("ItachiWand", "WandName", "Itachi Wand", "Name shown in the shop and when holding the wand.");

        // Each alternative is a way the speech recogniser may write out the spoken word. Both
        // "TSUKI YOMI" and "SUKI YOMI" trigger the one spell whose key stays "Dratavex", whatever
        // the default text says.
        ItachiDratavexPhrase = c.Bind("Incantations", "Dratavex", "TSUKI YOMI | SUKI YOMI",
            "Itachi Wand. Say 'dratavex' ('dratavex' isn't in the speech dictionary, so it's heard as TSUKI YOMI). Separate alternatives with |. Restart the game after changing.");
        ItachiCrowPhrase = c.Bind("Incantations", "CrowClone", "CROW CLONE",
            "Itachi Wand. Say 'crow clone' (say it again to turn back). Restart the game after changing.");
        ItachiSusanooPhrase = c.Bind("Incantations", "Susanoo", "SUSANO | SUE SANO",
            "Itachi Wand. Say 'susanoo' (it's heard as SUSANO). Separate alternatives with |. Restart the game after changing.");
        // Three spellings of the first word ("TOT", "TOTE", "TOTS") are listed because, per the
        // description, the real word is not in the speech dictionary.
        ItachiTotsukaPhrase = c.Bind("Incantations", "TotsukaBlade", "TOT SUKA BLADE | TOTE SUKA BLADE | TOTS SUKA BLADE",
            "Secret Itachi Wand spell. Say 'totsuka blade' while aiming at a monster ('totsuka' isn't in the speech dictionary, so it's heard as TOT SUKA). Restart the game after changing.");

        ItachiDratavexCharges = c.Bind("Dratavex", "Charges", 1, "Max charges.");
        ItachiDratavexRecharge = c.Bind("Dratavex", "RechargeSeconds", 60f, "Seconds for the charge to come back. No monsters nearby gives it back.");
        ItachiDratavexRange = c.Bind("Dratavex", "Range", 30f, "How far away the monster you aim at can be (meters). With nothing under the crosshair, the nearest monster is trapped instead.");
        ItachiDratavexRadius = c.Bind("Dratavex", "Radius", 15f, "Monsters this close to you each get an illusion of themselves to fight, like Genjutsu (meters).");
        ItachiDratavexDuration = c.Bind("Dratavex", "DurationSeconds", 10f, "How long the illusion lasts. The trapped monster can't move for this long.");
        // MaxIllusions excludes the trapped monster, so at the defaults up to 6 illusion fights
        // plus 1 trapped monster can run at once.
        ItachiDratavexMaxIllusions = c.Bind("Dratavex", "MaxIllusions", 6, "Most monsters fighting illusions at once (the trapped one not counted).");
        // The "(1-8)" in the description is not enforced here. Bind is called without an
        // acceptable-value range, so any int written to the file, including 0 or a negative, comes
        // back from the entry unchanged.
        ItachiDratavexCrosses = c.Bind("Dratavex", "Crosses", 5, "How many copies of the trapped monster appear on crosses around it (1-8).");
        // At the defaults, DurationSeconds / StabIntervalSeconds = 10 / 1.2 ≈ 8.3. With 9 damage
        // per sword that gives roughly 8 × 9 = 72 against the 100 health the description mentions.
        ItachiDratavexStabDamage = c.Bind("Dratavex", "StabDamage", 9, "Damage each sword does to the trapped monster (most monsters have 100 health).");
        ItachiDratavexStabInterval = c.Bind("Dratavex", "StabIntervalSeconds", 1.2f, "Seconds between swords.");

        ItachiCrowCharges = c.Bind("CrowClone", "Charges", 1, "Max charges.");
        ItachiCrowRecharge = c.Bind("CrowClone", "RechargeSeconds", 90f, "Seconds for the charge to come back. Turning back early doesn't cost a charge.");
        // The default crow time (120 s) is longer than the recharge (90 s). Per the description,
        // turning back early costs no charge.
        ItachiCrowDuration = c.Bind("CrowClone", "DurationSeconds", 120f, "How long you stay a crow (say it again to turn back sooner).");
        ItachiCrowSpeed = c.Bind("CrowClone", "FlySpeed", 9f, "Flying speed (meters per second). Fly where you look; jump goes up, crouch goes down.");
        ItachiCrowClimb = c.Bind("CrowClone", "ClimbSpeed", 6f, "Up/down speed while holding jump or crouch (meters per second).");
        // Size is a scale factor where 1 is normal. At the 0.3 default the crow is under a third
        // of the player's size.
        ItachiCrowSize = c.Bind("CrowClone", "Size", 0.3f, "Your size as a crow (1 = normal), so you fit through small gaps.");

        ItachiSusanooCharges = c.Bind("Susanoo", "Charges", 1, "Max charges.");
        ItachiSusanooRecharge = c.Bind("Susanoo", "RechargeSeconds", 120f, "Seconds for the charge to come back.");
        ItachiSusanooDuration = c.Bind("Susanoo", "DurationSeconds", 30f, "How long the warrior protects you. Saying it again while it's up starts the time over.");
        // Per the descriptions, with DamageTakenPercent = 10 a 40-damage hit lets 4 through and
        // blocks 36. With ReflectPercent = 100, all 36 blocked points go back to the attacker.
        // Both are floats on a percent scale rather than fractions.
        ItachiSusanooDamageTaken = c.Bind("Susanoo", "DamageTakenPercent", 10f,
            "Share of each hit that still gets through (0 = none). Knockback, stuns and other effects of hits are blocked, and you can't be killed outright.");
        ItachiSusanooReflect = c.Bind("Susanoo", "ReflectPercent", 100f,
            "Share of each blocked hit that's dealt back to the monster that did it (another player only with FriendlyFire on).");
        ItachiSusanooSize = c.Bind("Susanoo", "Size", 1f, "Size of the warrior (1 = about twice your height).");

        ItachiTotsukaCharges = c.Bind("TotsukaBlade", "Charges", 1, "Max charges.");
        ItachiTotsukaRecharge = c.Bind("TotsukaBlade", "RechargeSeconds", 90f, "Seconds for the charge to come back. Missing gives it back.");
        ItachiTotsukaRange = c.Bind("TotsukaBlade", "Range", 30f, "How far away the monster can be (meters).");
        ItachiTotsukaSealSeconds = c.Bind("TotsukaBlade", "SealSeconds", 10f, "How long the monster stays sealed away before it comes back where it was.");
        // StabDamage accepts 0, which the description defines as no damage. The seal time is a
        // separate float.
        ItachiTotsukaStabDamage = c.Bind("TotsukaBlade", "StabDamage", 10, "Damage the sword does as it goes in (0 = none).");
        // Totsuka Blade is the only Itachi spell with a Secret flag, matching "Secret Itachi Wand
        // spell" in its phrase description.
        ItachiTotsukaSecret = c.Bind("TotsukaBlade", "Secret", true, "Hide Totsuka Blade from the wand's spell list (it still works by voice).");
    }

    /// <summary>
    /// Binds the Jiraiya Wand entries. These members carry spell names only (FlameBullet,
    /// NeedleJizo, ToadSage, GiantToad) with no wand prefix, so search by spell name when tracing
    /// them. Most area effects come with an enemy, player and prop damage triple.
    /// </summary>
    private static void BindJiraiya(ConfigFile c)
    {
        JiraiyaWandName = c.Bind("JiraiyaWand", "WandName", "Jiraiya Wand", "Name shown in the shop and when holding the wand.");

        // The shorter "FLAME BULLET" alternative lets users skip "toad oil". Because the
        // alternatives share words, both spoken forms map to the same key "ToadOilFlameBullet".
        FlameBulletPhrase = c.Bind("Incantations", "ToadOilFlameBullet", "TOAD OIL FLAME BULLET | FLAME BULLET",
            "Jiraiya Wand. Say 'toad oil flame bullet' (or just 'flame bullet'). Separate alternatives with |. Restart the game after changing.");
        NeedleJizoPhrase = c.Bind("Incantations", "NeedleJizo", "NEEDLE JIZO",
            "Jiraiya Wand. Say 'needle jizo'. Restart the game after changing.");
        ToadSagePhrase = c.Bind("Incantations", "ToadSageMode", "TOAD SAGE MODE | TOAD SAGE",
            "Jiraiya Wand. Say 'toad sage mode'. Restart the game after changing.");
        GiantToadPhrase = c.Bind("Incantations", "GiantToad", "SUMMONING GIANT TOAD | GIANT TOAD",
            "Jiraiya Wand. Say 'summoning giant toad' while aiming where it should land. Restart the game after changing.");

        // Two charges, each returning 15 seconds after use, so at the defaults two casts can be
        // made back to back.
        FlameBulletCharges = c.Bind("ToadOilFlameBullet", "Charges", 2, "Max charges.");
        FlameBulletRecharge = c.Bind("ToadOilFlameBullet", "RechargeSeconds", 15f, "Seconds for each used charge to come back.");
        FlameBulletRange = c.Bind("ToadOilFlameBullet", "Range", 20f, "How far the stream of burning oil reaches (meters). It stops at walls.");
        FlameBulletEnemyDamage = c.Bind("ToadOilFlameBullet", "EnemyDamage", 30, "Damage to monsters caught in the stream (most have 100 health). Also stuns.");
        FlameBulletPlayerDamage = c.Bind("ToadOilFlameBullet", "PlayerDamage", 15, "Damage to other players caught in the stream when FriendlyFire is on (never you).");
        FlameBulletPropDamage = c.Bind("ToadOilFlameBullet", "PropDamage", 40, "Damage to breakable objects caught in the stream.");
        FlameBulletFireRadius = c.Bind("ToadOilFlameBullet", "FireRadius", 3.5f, "Size of the burning patch left where the oil lands (meters).");
        FlameBulletFireSeconds = c.Bind("ToadOilFlameBullet", "FireSeconds", 8f, "How long the patch burns.");
        // The fire's damage is per half-second tick. At the defaults a monster standing in it
        // takes 6 × 2 = 12 per second, or up to 16 ticks × 6 = 96 over the 8-second FireSeconds.
        FlameBulletFireEnemyDamage = c.Bind("ToadOilFlameBullet", "FireEnemyDamage", 6, "Damage to each monster standing in the fire, every half second.");
        FlameBulletFirePlayerDamage = c.Bind("ToadOilFlameBullet", "FirePlayerDamage", 4, "Damage to other players standing in the fire every half second, when FriendlyFire is on (never you).");
        FlameBulletFirePropDamage = c.Bind("ToadOilFlameBullet", "FirePropDamage", 10, "Damage to breakable objects in the fire, every half second.");

        NeedleJizoCharges = c.Bind("NeedleJizo", "Charges", 1, "Max charges.");
        NeedleJizoRecharge = c.Bind("NeedleJizo", "RechargeSeconds", 40f, "Seconds for the charge to come back.");
        // Per the description, the shell makes the caster immune for DurationSeconds (8 s) and
        // hurts monsters within Reach (1.8 m).
        NeedleJizoDuration = c.Bind("NeedleJizo", "DurationSeconds", 8f, "How long the spiky hair shell lasts. Nothing can hurt you while it's up.");
        NeedleJizoReach = c.Bind("NeedleJizo", "Reach", 1.8f, "Monsters this close to you are hurt by the spikes (meters).");
        NeedleJizoDamage = c.Bind("NeedleJizo", "Damage", 15, "Damage the spikes do to each monster touching them, every few moments (also knocks them back).");
        NeedleJizoPropDamage = c.Bind("NeedleJizo", "PropDamage", 20, "Damage the spikes do to breakable objects touching them.");
        // At the defaults the spikes deal 15 damage every 0.6 s, about 25 per second, to a monster
        // that stays in reach.
        NeedleJizoInterval = c.Bind("NeedleJizo", "SecondsBetweenHits", 0.6f, "How often the spikes hurt what's touching them.");

        ToadSageCharges = c.Bind("ToadSageMode", "Charges", 1, "Max charges.");
        ToadSageRecharge = c.Bind("ToadSageMode", "RechargeSeconds", 90f, "Seconds for the charge to come back.");
        ToadSageDuration = c.Bind("ToadSageMode", "DurationSeconds", 30f, "How long Toad Sage Mode lasts.");
        // Health is an int, here 200, twice the 100 the Ino description gives players. The
        // description says max health returns to normal afterwards.
        ToadSageHealth = c.Bind("ToadSageMode", "Health", 200, "Your health is set to this (and your max health raised to it) while Toad Sage Mode lasts, and your stamina never runs out. Afterwards your max goes back to normal.");

        GiantToadCharges = c.Bind("GiantToad", "Charges", 1, "Max charges.");
        GiantToadRecharge = c.Bind("GiantToad", "RechargeSeconds", 120f, "Seconds for the charge to come back. No floor to land on gives it back.");
        GiantToadRange = c.Bind("GiantToad", "Range", 30f, "How far away the toad can land (meters).");
        GiantToadDuration = c.Bind("GiantToad", "DurationSeconds", 30f, "How long the toad fights next to you.");
        GiantToadLandingRadius = c.Bind("GiantToad", "LandingRadius", 3.5f, "Everything this close to where the toad lands gets crushed (meters).");
        // The landing uses the 3.5 m LandingRadius with 80/25/100 damage to monsters, players and
        // props. Later stomps use the smaller 2.5 m StompRadius with 40 and 60, so the landing is
        // the heavier hit.
        GiantToadLandingEnemyDamage = c.Bind("GiantToad", "LandingEnemyDamage", 80, "Damage to monsters under the toad when it lands.");
        GiantToadLandingPlayerDamage = c.Bind("GiantToad", "LandingPlayerDamage", 25, "Damage to other players under the toad when it lands, when FriendlyFire is on (never you).");
        GiantToadLandingPropDamage = c.Bind("GiantToad", "LandingPropDamage", 100, "Damage to breakable objects under the toad when it lands.");
        GiantToadStompRadius = c.Bind("GiantToad", "StompRadius", 2.5f, "Size of each stomp when the toad leaps onto a monster (meters).");
        GiantToadStompEnemyDamage = c.Bind("GiantToad", "StompEnemyDamage", 40, "Damage of each stomp to monsters (also stuns and knocks back).");
        GiantToadStompPropDamage = c.Bind("GiantToad", "StompPropDamage", 60, "Damage of each stomp to breakable objects.");
        GiantToadReach = c.Bind("GiantToad", "Reach", 15f, "The toad leaps at monsters within this distance of you (meters).");
        GiantToadLeapInterval = c.Bind("GiantToad", "SecondsBetweenLeaps", 2.5f, "How often the toad leaps.");
        // Size scales the toad, with 1 being about 3 meters tall per the description.
        GiantToadSize = c.Bind("GiantToad", "Size", 1f, "The toad's size. 1 = about 3 meters tall (it shrinks to fit under low ceilings).");
    }
        /// <summary>
        /// Binds the Jogo Wand entries. The method has no access modifier, so it is private like
        /// the others, since class members default to private in C#. Three spells keep settings in
        /// sections matching their phrase keys. The domain's phrase key is
        /// "JogoCoffinOfTheIronMountain", but its settings sit under "JogoDomain", so trace it by
        /// both names.
        /// </summary>
        static void BindJogo(ConfigFile c) {
            JogoWandName = c.Bind("JogoWand", "WandName", "Jogo Wand",
                "Name shown in the shop and when holding the wand.");
            JogoInsectsPhrase = c.Bind("Incantations", "EmberInsects", "EMBER INSECTS",
                "Jogo Wand. Say 'ember insects'. Separate alternatives with |. Restart the game after changing.");
            JogoVolcanoPhrase = c.Bind("Incantations", "VolcanoEruption", "VOLCANO ERUPTION | VOLCANO",
                "Jogo Wand. Say 'volcano eruption' (or just 'volcano'). Restart the game after changing.");
            JogoTornadoPhrase = c.Bind("Incantations", "FireTornado", "FIRE TORNADO",
                "Jogo Wand. Say 'fire tornado'. Restart the game after changing.");
            // Alternatives run from the full incantation down to "COFFIN IRON MOUNTAIN", which
            // drops "of the". A user can say only the shorter forms and still match.
            JogoDomainPhrase = c.Bind("Incantations", "JogoCoffinOfTheIronMountain",
                "DOMAIN EXPANSION COFFIN OF THE IRON MOUNTAIN | COFFIN OF THE IRON MOUNTAIN | COFFIN IRON MOUNTAIN",
                "Secret Jogo Wand spell. Say 'domain expansion: coffin of the iron mountain'. Restart the game after changing.");
            JogoInsectsCharges = c.Bind("EmberInsects", "Charges", 2, "Max charges.");
            JogoInsectsRecharge = c.Bind("EmberInsects", "RechargeSeconds", 15f,
                "Seconds for each used charge to come back.");
            // The "(1-16)" is not enforced by this Bind call; any int stored in the file is
            // returned as-is.
            JogoInsectsCount = c.Bind("EmberInsects", "Insects", 8,
                "How many fiery insects fly out (1-16).");
            JogoInsectsRange = c.Bind("EmberInsects", "Range", 25f,
                "They go after monsters within this distance of you (or breakable objects, never valuables, " +
                "when there are none) (meters).");
            JogoInsectsSpeed = c.Bind("EmberInsects", "Speed", 10f,
                "How fast they fly (meters per second).");
            JogoInsectsLifeSeconds = c.Bind("EmberInsects", "LifeSeconds", 6f,
                "An insect that hasn't reached anything by then explodes where it is.");
            JogoInsectsBlastRadius = c.Bind("EmberInsects", "BlastRadius", 1.8f,
                "Size of each insect's explosion (meters).");
            JogoInsectsEnemyDamage = c.Bind("EmberInsects", "EnemyDamage", 20,
                "Damage each explosion does to monsters.");
            JogoInsectsPlayerDamage = c.Bind("EmberInsects", "PlayerDamage", 10,
                "Damage each explosion does to other players when FriendlyFire is on (never you).");
            JogoInsectsPropDamage = c.Bind("EmberInsects", "PropDamage", 35,
                "Damage each explosion does to breakable objects.");
            JogoVolcanoCharges = c.Bind("VolcanoEruption", "Charges", 2, "Max charges.");
            JogoVolcanoRecharge = c.Bind("VolcanoEruption", "RechargeSeconds", 20f,
                "Seconds for each used charge to come back.");
            JogoVolcanoRange = c.Bind("VolcanoEruption", "Range", 30f,
                "How far away the volcano can burst out (meters).");
            // Per the description, MaxVolcanoes counts the aimed volcano too, so at 3 the aimed
            // monster plus at most two neighbours within the 6 m SpreadRadius each get one.
            JogoVolcanoMaxVolcanoes = c.Bind("VolcanoEruption", "MaxVolcanoes", 3,
                "Monsters near the one you aim at each get a volcano too, up to this many in all.");
            JogoVolcanoSpread = c.Bind("VolcanoEruption", "SpreadRadius", 6f,
                "Monsters this close to where you aim also get a volcano (meters).");
            JogoVolcanoBlastRadius = c.Bind("VolcanoEruption", "BlastRadius", 3.5f,
                "Size of each eruption (meters).");
            JogoVolcanoEnemyDamage = c.Bind("VolcanoEruption", "EnemyDamage", 60,
                "Damage each eruption does to monsters. Also stuns and throws them up.");
            JogoVolcanoPlayerDamage = c.Bind("VolcanoEruption", "PlayerDamage", 20,
                "Damage to other players when FriendlyFire is on (never you).");
            JogoVolcanoPropDamage = c.Bind("VolcanoEruption", "PropDamage", 90,
                "Damage each eruption does to breakable objects.");
            JogoVolcanoLavaSeconds = c.Bind("VolcanoEruption", "LavaSeconds", 4f,
                "How long the lava pool left behind keeps burning.");
            // Lava ticks every half second. At the defaults a monster that stays in it for the
            // full 4-second LavaSeconds takes 8 ticks × 5 = 40.
            JogoVolcanoLavaDamage = c.Bind("VolcanoEruption", "LavaDamage", 5,
                "Damage the lava does to monsters standing in it, every half second.");
            JogoVolcanoLavaPropDamage = c.Bind("VolcanoEruption", "LavaPropDamage", 8,
                "Damage the lava does to breakable objects in it, every half second.");
            JogoTornadoCharges = c.Bind("FireTornado", "Charges", 1, "Max charges.");
            JogoTornadoRecharge = c.Bind("FireTornado", "RechargeSeconds", 25f,
                "Seconds for the charge to come back.");
            JogoTornadoBurnRadius = c.Bind("FireTornado", "BurnRadius", 2.5f,
                "Everything this close to the tornado's column burns (meters).");
            JogoTornadoEnemyDamage = c.Bind("FireTornado", "EnemyDamage", 8,
                "Burn damage to monsters every half second.");
            JogoTornadoPlayerDamage = c.Bind("FireTornado", "PlayerDamage", 4,
                "Burn damage to other players every half second when FriendlyFire is on (never you).");
            // The explicit <int> type argument gives the same ConfigEntry<int> that inferring from
            // 12 would.
            JogoTornadoPropDamage = c.Bind<int>("FireTornado", "PropDamage", 12,
                "Burn damage to breakable objects every half second.");
            JogoDomainCharges = c.Bind("JogoDomain", "Charges", 1, "Max charges.");
            JogoDomainRecharge = c.Bind("JogoDomain", "RechargeSeconds", 120f,
                "Seconds for the charge to come back.");
            JogoDomainDuration = c.Bind("JogoDomain", "DurationSeconds", 20f,
                "How long the volcano lasts.");
            JogoDomainRadius = c.Bind("JogoDomain", "Radius", 14f,
                "Size of the volcano around where you cast it (meters).");
            // HeatDamage is per second, not per half second like the other burns. At the defaults
            // a monster inside for the whole 20-second duration takes 8 × 20 = 160.
            JogoDomainHeatDamage = c.Bind("JogoDomain", "HeatDamage", 8,
                "Damage the heat does to every monster inside, every second.");
            JogoDomainHeatPlayerDamage = c.Bind("JogoDomain", "HeatPlayerDamage", 4,
                "Damage the heat does to other players inside every second when FriendlyFire is on (never you).");
            // At 1.5 seconds between geysers over a 20-second domain, about 13 geysers can erupt.
            JogoDomainGeyserInterval = c.Bind("JogoDomain", "GeyserIntervalSeconds", 1.5f,
                "How often a lava geyser erupts under a monster inside.");
            JogoDomainGeyserRadius = c.Bind("JogoDomain", "GeyserRadius", 2.2f,
                "Size of each geyser (meters).");
            JogoDomainGeyserDamage = c.Bind("JogoDomain", "GeyserDamage", 30,
                "Damage each geyser does to monsters. Also throws them up.");
            // Also uses an explicit <int>, matching the int default of 12.
            JogoDomainGeyserPlayerDamage = c.Bind<int>("JogoDomain", "GeyserPlayerDamage", 12,
                "Damage each geyser does to other players when FriendlyFire is on (never you).");
            JogoDomainGeyserPropDamage = c.Bind("JogoDomain", "GeyserPropDamage", 50,
                "Damage each geyser does to breakable objects.");
            // As with the other Secret flags, true is the default, so the domain starts hidden
            // from the spell list.
            JogoDomainSecret = c.Bind("JogoDomain", "Secret", true,
                "Hide the domain from the Jogo Wand's spell list (it still works by voice).");
        }

    /// <summary>
    /// Binds the Kakashi Wand entries. Phrase keys and settings sections share plain spell names
    /// such as "Lightning" and "Kamui" with no wand prefix.
    /// </summary>
    private static void BindKakashi(ConfigFile c)
    {
        KakashiWandName = c.Bind("KakashiWand", "WandName", "Kakashi Wand", "Name shown in the shop and when holding the wand.");

        // "LIGHTENING" is a second spelling that triggers the same spell as "LIGHTNING".
        KakashiLightningPhrase = c.Bind("Incantations", "Lightning", "LIGHTNING | LIGHTENING",
            "Kakashi Wand. Say 'lightning'. Separate alternatives with |. Restart the game after changing.");
        KakashiHoundsPhrase = c.Bind("Incantations", "NinjaHounds", "SUMMONING NINJA HOUNDS | NINJA HOUNDS",
            "Kakashi Wand. Say 'summoning: ninja hounds'. Restart the game after changing.");
        KakashiSharinganPhrase = c.Bind("Incantations", "SharinganCopy", "SHARINGAN COPY",
            "Kakashi Wand. Say 'sharingan copy'. Restart the game after changing.");
        KakashiKamuiPhrase = c.Bind("Incantations", "Kamui", "KAMUI",
            "Kakashi Wand. Say 'kamui' while aiming at a monster or an object. Restart the game after changing.");

        // Lightning has the largest charge pool of any spell here: 10 charges, each returning 2
        // seconds after use.
        KakashiLightningCharges = c.Bind("Lightning", "Charges", 10, "Max charges.");
        KakashiLightningRecharge = c.Bind("Lightning", "RechargeSeconds", 2f, "Seconds for each used charge to come back.");
        KakashiLightningRange = c.Bind("Lightning", "Range", 40f, "How far away the lightning can strike (meters).");
        KakashiLightningRadius = c.Bind("Lightning", "Radius", 1.6f, "Size of the area the lightning hits where it lands (meters).");
        // At the defaults three strikes deal 3 × 34 = 102, enough to pass the 100 health the
        // description gives most monsters.
        KakashiLightningEnemyDamage = c.Bind("Lightning", "EnemyDamage", 34, "Damage to monsters (most have 100 health). Also stuns.");
        KakashiLightningPlayerDamage = c.Bind("Lightning", "PlayerDamage", 25, "Damage to other players when FriendlyFire is on.");
        KakashiLightningPropDamage = c.Bind("Lightning", "PropDamage", 60, "Damage to breakable objects (most have 100 health).");
        KakashiLightningForce = c.Bind("Lightning", "KnockbackForce", 6f, "Knockback applied to whatever gets hit.");

        KakashiHoundsCharges = c.Bind("NinjaHounds", "Charges", 1, "Max charges.");
        KakashiHoundsRecharge = c.Bind("NinjaHounds", "RechargeSeconds", 45f, "Seconds for the charge to come back. No monster or object nearby gives it back.");
        KakashiHoundsRange = c.Bind("NinjaHounds", "Range", 30f, "The hounds go after the nearest monster within this distance of you (or, if there's none, the nearest breakable object) (meters).");
        // The "(1-8)" is not enforced by this Bind call. At the defaults 4 hounds biting for 6
        // every 0.9 seconds over the 5-second hold give each hound about 5 bites.
        KakashiHoundsCount = c.Bind("NinjaHounds", "Hounds", 4, "How many hounds burst out of the ground (1-8).");
        KakashiHoundsDuration = c.Bind("NinjaHounds", "DurationSeconds", 5f, "How long the hounds hold on. A monster can't move while they do.");
        KakashiHoundsBiteDamage = c.Bind("NinjaHounds", "BiteDamage", 6, "Damage each bite does to a monster.");
        KakashiHoundsBiteInterval = c.Bind("NinjaHounds", "SecondsBetweenBites", 0.9f, "How often each hound bites.");
        KakashiHoundsPropBiteDamage = c.Bind("NinjaHounds", "PropBiteDamage", 25, "Damage each bite does to an object (they keep biting until it breaks).");

        KakashiSharinganCharges = c.Bind("SharinganCopy", "Charges", 1, "Max charges.");
        KakashiSharinganRecharge = c.Bind("SharinganCopy", "RechargeSeconds", 60f, "Seconds for the charge to come back. Nothing to copy gives it back.");
        KakashiSharinganRadius = c.Bind("SharinganCopy", "Radius", 30f, "Only spells cast within this distance of you can be copied (meters).");
        // Three different limits apply to copying. Radius (30 m) and MemorySeconds (60 s) decide
        // which spells can be copied, and CopyLifetimeSeconds (180 s) caps how long a copied
        // effect lasts.
        KakashiSharinganMemory = c.Bind("SharinganCopy", "MemorySeconds", 60f, "Only spells cast this recently can be copied.");
        KakashiSharinganCopyLifetime = c.Bind("SharinganCopy", "CopyLifetimeSeconds", 180f, "How long a copied spell's effects can last (a copied summon or aura ends after this).");

        KakashiKamuiCharges = c.Bind("Kamui", "Charges", 1, "Max charges.");
        KakashiKamuiRecharge = c.Bind("Kamui", "RechargeSeconds", 90f, "Seconds for the charge to come back. Missing gives it back.");
        KakashiKamuiRange = c.Bind("Kamui", "Range", 40f, "How far away the target can be (meters).");
        // The file key is "SuckInSeconds" under section "Kamui". Users edit that name, while the
        // member that holds it is KakashiKamuiSeconds.
        KakashiKamuiSeconds = c.Bind("Kamui", "SuckInSeconds", 1.6f, "How long the vortex takes to swallow its target.");
    }
}
