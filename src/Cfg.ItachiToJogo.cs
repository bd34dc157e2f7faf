/*
 * Registers the mod's user-editable settings for four wands through BepInEx's ConfigFile, using
 * one Bind method per wand. Each method stores the returned ConfigEntry objects in static members
 * of Cfg. Every spell gets a voice phrase under the shared Incantations section, plus its own
 * section with charges, recharge time and tuning numbers such as range, damage and duration. The
 * generic type of each entry comes from its default literal: 1 gives an int entry, 60f a float
 * entry, true a bool and quoted text a string. The methods only call Bind on the ConfigFile they
 * are given and assign the results; nothing here checks or clamps values.
 */
using BepInEx.Configuration;

namespace JujutsuWand {
    internal static partial class Cfg {
        /// <summary>
        /// Binds the Itachi Wand: its name, four phrases, then one section per spell. BepInEx keys
        /// each entry by section plus key. A value already in the user's config file therefore wins
        /// over the default given here, and a renamed section or key is read as a new entry that
        /// starts again at its default.
        /// </summary>
        static void BindItachi(ConfigFile c) {
            // The wand name is a string entry; its description says it is shown in the shop and
            // while the wand is held.
            ItachiWandName = c.Bind("ItachiWand", "WandName", "Itachi Wand",
                "Name shown in the shop and when holding the wand.");
            // A phrase default holds several alternatives in one string, split by |. They are
            // spelled as the speech dictionary hears the word, not as it is written. The
            // description tells users that an edited phrase needs a game restart.
            ItachiDratavexPhrase = c.Bind("Incantations", "Dratavex", "TSUKI YOMI | SUKI YOMI",
                "Itachi Wand. Say 'dratavex' ('dratavex' isn't in the speech dictionary, so it's heard as " +
                "TSUKI YOMI). Separate alternatives with |. Restart the game after changing.");
            ItachiCrowPhrase = c.Bind("Incantations", "CrowClone", "CROW CLONE",
                "Itachi Wand. Say 'crow clone' (say it again to turn back). Restart the game after changing.");
            ItachiSusanooPhrase = c.Bind("Incantations", "Susanoo", "SUSANO | SUE SANO",
                "Itachi Wand. Say 'susanoo' (it's heard as SUSANO). Separate alternatives with |. " +
                "Restart the game after changing.");
            // Keys under Incantations are shared by all four wands, so each spell needs a key that
            // no other Bind call in that section uses. Otherwise two spells would read one entry.
            ItachiTotsukaPhrase = c.Bind("Incantations", "TotsukaBlade", "TOT SUKA BLADE | TOTE SUKA BLADE | TOTS SUKA BLADE",
                "Secret Itachi Wand spell. Say 'totsuka blade' while aiming at a monster ('totsuka' isn't in " +
                "the speech dictionary, so it's heard as TOT SUKA). Restart the game after changing.");
            // Charges and RechargeSeconds come in pairs for every spell. Charges are int entries
            // and recharge times are float entries, so writing 60 instead of 60f would bind an int
            // entry instead.
            ItachiDratavexCharges = c.Bind("Dratavex", "Charges", 1, "Max charges.");
            // By its description, a cast with no monsters nearby returns the charge instead of
            // spending the 60 second wait.
            ItachiDratavexRecharge = c.Bind("Dratavex", "RechargeSeconds", 60f,
                "Seconds for the charge to come back. No monsters nearby gives it back.");
            // Range and Radius are separate settings: range limits how far away the aimed or
            // fallback monster may be, and radius picks which nearby monsters each get an
            // illusion.
            ItachiDratavexRange = c.Bind("Dratavex", "Range", 30f,
                "How far away the monster you aim at can be (meters). With nothing under the crosshair, the " +
                "nearest monster is trapped instead.");
            ItachiDratavexRadius = c.Bind("Dratavex", "Radius", 15f,
                "Monsters this close to you each get an illusion of themselves to fight, like Genjutsu (meters).");
            ItachiDratavexDuration = c.Bind("Dratavex", "DurationSeconds", 10f,
                "How long the illusion lasts. The trapped monster can't move for this long.");
            ItachiDratavexMaxIllusions = c.Bind("Dratavex", "MaxIllusions", 6,
                "Most monsters fighting illusions at once (the trapped one not counted).");
            // The 1-8 limit is stated only in the description. This Bind passes no
            // acceptable-value range, so BepInEx stores whatever integer the user writes.
            ItachiDratavexCrosses = c.Bind("Dratavex", "Crosses", 5,
                "How many copies of the trapped monster appear on crosses around it (1-8).");
            ItachiDratavexStabDamage = c.Bind("Dratavex", "StabDamage", 9,
                "Damage each sword does to the trapped monster (most monsters have 100 health).");
            // With the defaults, a 10 second trap and a sword every 1.2 seconds leave room for
            // about 8 swords. At 9 damage each that is roughly 72, against the 100 health the stab
            // description mentions.
            ItachiDratavexStabInterval = c.Bind("Dratavex", "StabIntervalSeconds", 1.2f,
                "Seconds between swords.");
            ItachiCrowCharges = c.Bind("CrowClone", "Charges", 1, "Max charges.");
            ItachiCrowRecharge = c.Bind("CrowClone", "RechargeSeconds", 90f,
                "Seconds for the charge to come back. Turning back early doesn't cost a charge.");
            // Saying the phrase again ends the 120 second crow form early, and the recharge
            // description says turning back early costs no charge.
            ItachiCrowDuration = c.Bind("CrowClone", "DurationSeconds", 120f,
                "How long you stay a crow (say it again to turn back sooner).");
            ItachiCrowSpeed = c.Bind("CrowClone", "FlySpeed", 9f,
                "Flying speed (meters per second). Fly where you look; jump goes up, crouch goes down.");
            ItachiCrowClimb = c.Bind("CrowClone", "ClimbSpeed", 6f,
                "Up/down speed while holding jump or crouch (meters per second).");
            // Size is a scale factor where 1 is normal, so the default 0.3 makes the crow about a
            // third of player size.
            ItachiCrowSize = c.Bind("CrowClone", "Size", 0.3f,
                "Your size as a crow (1 = normal), so you fit through small gaps.");
            ItachiSusanooCharges = c.Bind("Susanoo", "Charges", 1, "Max charges.");
            ItachiSusanooRecharge = c.Bind("Susanoo", "RechargeSeconds", 120f,
                "Seconds for the charge to come back.");
            // Per the description, casting again while the warrior is up restarts the 30 seconds
            // rather than stacking time.
            ItachiSusanooDuration = c.Bind("Susanoo", "DurationSeconds", 30f,
                "How long the warrior protects you. Saying it again while it's up starts the time over.");
            // Both percentages use a 0 to 100 float scale. Per the descriptions, with 10 taken, a
            // 50 point hit lets 5 through and blocks 45. With ReflectPercent at 100, all 45 go
            // back to the attacker.
            ItachiSusanooDamageTaken = c.Bind("Susanoo", "DamageTakenPercent", 10f,
                "Share of each hit that still gets through (0 = none). Knockback, stuns and other effects " +
                "of hits are blocked, and you can't be killed outright.");
            ItachiSusanooReflect = c.Bind("Susanoo", "ReflectPercent", 100f,
                "Share of each blocked hit that's dealt back to the monster that did it " +
                "(another player only with FriendlyFire on).");
            ItachiSusanooSize = c.Bind("Susanoo", "Size", 1f,
                "Size of the warrior (1 = about twice your height).");
            ItachiTotsukaCharges = c.Bind("TotsukaBlade", "Charges", 1, "Max charges.");
            ItachiTotsukaRecharge = c.Bind("TotsukaBlade", "RechargeSeconds", 90f,
                "Seconds for the charge to come back. Missing gives it back.");
            // The description says a miss returns the charge, so the 90 second recharge only
            // applies when a monster within 30 meters is sealed.
            ItachiTotsukaRange = c.Bind("TotsukaBlade", "Range", 30f,
                "How far away the monster can be (meters).");
            ItachiTotsukaSealSeconds = c.Bind("TotsukaBlade", "SealSeconds", 10f,
                "How long the monster stays sealed away before it comes back where it was.");
            ItachiTotsukaStabDamage = c.Bind("TotsukaBlade", "StabDamage", 10,
                "Damage the sword does as it goes in (0 = none).");
            // Secret flags are bool entries. By the description, true only hides the spell from
            // the listed spells, and its voice phrase keeps working.
            ItachiTotsukaSecret = c.Bind("TotsukaBlade", "Secret", true,
                "Hide Totsuka Blade from the wand's spell list (it still works by voice).");
        }
        /// <summary>
        /// Binds the Jinwoo Wand the same way: name, five phrases, then each spell's section.
        /// Dagger Rush and Ruler's Authority split damage into enemy, player and prop values. Their
        /// descriptions limit the player values to FriendlyFire being on.
        /// </summary>
        static void BindJinwoo(ConfigFile c) {
            JinwooWandName = c.Bind("JinwooWand", "WandName", "Jinwoo Wand",
                "Name shown in the shop and when holding the wand.");
            // Unlike the other wands, these phrase keys carry the Jinwoo prefix, while the
            // settings sections reuse the same names, such as JinwooDaggerRush.
            JinwooRushPhrase = c.Bind("Incantations", "JinwooDaggerRush", "DAGGER RUSH | TWIN DAGGERS",
                "Jinwoo Wand. Say 'dagger rush'. Separate alternatives with |. Restart the game after changing.");
            JinwooAuthorityPhrase = c.Bind("Incantations", "JinwooRulersAuthority",
                "RULERS AUTHORITY | RULER AUTHORITY",
                "Jinwoo Wand. Say 'ruler's authority'. Restart the game after changing.");
            JinwooStealthPhrase = c.Bind("Incantations", "JinwooStealth", "STEALTH | GO INVISIBLE",
                "Jinwoo Wand. Say 'stealth'. Restart the game after changing.");
            JinwooExchangePhrase = c.Bind("Incantations", "JinwooShadowExchange", "SHADOW EXCHANGE | SHADOW SWAP",
                "Jinwoo Wand. Say 'shadow exchange' to leave a shadow, and again to swap to it. " +
                "Restart the game after changing.");
            JinwooArisePhrase = c.Bind("Incantations", "JinwooArise", "ARISE | RISE UP",
                "Secret Jinwoo Wand spell. Say 'arise'. Restart the game after changing.");
            // Dagger Rush starts with 2 charges, and its description says each used charge comes
            // back on its own 18 second timer.
            JinwooRushCharges = c.Bind("JinwooDaggerRush", "Charges", 2, "Max charges.");
            JinwooRushRecharge = c.Bind("JinwooDaggerRush", "RechargeSeconds", 18f,
                "Seconds for each used charge to come back.");
            JinwooRushRange = c.Bind("JinwooDaggerRush", "Range", 11f,
                "How far you dash (meters). Walls stop you.");
            // Range 11 at speed 30 makes a full dash last about 0.37 seconds when no wall stops
            // it.
            JinwooRushSpeed = c.Bind("JinwooDaggerRush", "Speed", 30f,
                "How fast you dash (meters per second).");
            JinwooRushWidth = c.Bind("JinwooDaggerRush", "Width", 1.4f,
                "How far to each side of your path the daggers reach (meters).");
            // Each monster passed takes two daggers, so the default 32 comes to 64 per monster,
            // going by the description.
            JinwooRushEnemyDamage = c.Bind("JinwooDaggerRush", "EnemyDamage", 32,
                "Damage of each dagger to a monster you pass (two daggers each).");
            JinwooRushPlayerDamage = c.Bind("JinwooDaggerRush", "PlayerDamage", 8,
                "Damage of each dagger to other players when FriendlyFire is on.");
            JinwooRushPropDamage = c.Bind("JinwooDaggerRush", "PropDamage", 80,
                "Damage of each dagger to breakable objects.");
            JinwooAuthorityCharges = c.Bind("JinwooRulersAuthority", "Charges", 1, "Max charges.");
            JinwooAuthorityRecharge = c.Bind("JinwooRulersAuthority", "RechargeSeconds", 35f,
                "Seconds for the charge to come back.");
            // Range 25 limits where the hand can land, and Radius 4 sets how big it is when it
            // does.
            JinwooAuthorityRange = c.Bind("JinwooRulersAuthority", "Range", 25f,
                "How far away the hand can come down (meters).");
            JinwooAuthorityRadius = c.Bind("JinwooRulersAuthority", "Radius", 4f,
                "Size of the hand (meters).");
            JinwooAuthorityHoldSeconds = c.Bind("JinwooRulersAuthority", "PinSeconds", 2.5f,
                "How long monsters under the hand are pinned to the floor.");
            JinwooAuthorityEnemyDamage = c.Bind("JinwooRulersAuthority", "EnemyDamage", 50,
                "Damage to each monster under the hand.");
            JinwooAuthorityPlayerDamage = c.Bind("JinwooRulersAuthority", "PlayerDamage", 15,
                "Damage to other players under it when FriendlyFire is on (never you).");
            JinwooAuthorityPropDamage = c.Bind("JinwooRulersAuthority", "PropDamage", 150,
                "Damage to objects under the hand.");
            JinwooStealthCharges = c.Bind("JinwooStealth", "Charges", 1, "Max charges.");
            JinwooStealthRecharge = c.Bind("JinwooStealth", "RechargeSeconds", 60f,
                "Seconds for the charge to come back.");
            // Stealth lasts 12 seconds out of a 60 second recharge, so with one charge it is up at
            // most about a fifth of the time.
            JinwooStealthSeconds = c.Bind("JinwooStealth", "Seconds", 12f,
                "How long you're invisible (monsters lose you; other players see only a faint trail of shadow).");
            // Shadow Exchange spends its one charge on leaving the shadow. The swap back is free,
            // and the shadow waits up to ShadowSeconds, 120 by default.
            JinwooExchangeCharges = c.Bind("JinwooShadowExchange", "Charges", 1,
                "Max charges. Leaving the shadow uses the charge; swapping to it is free.");
            JinwooExchangeRecharge = c.Bind("JinwooShadowExchange", "RechargeSeconds", 40f,
                "Seconds for the charge to come back.");
            JinwooExchangeSeconds = c.Bind("JinwooShadowExchange", "ShadowSeconds", 120f,
                "How long the shadow you leave waits for you.");
            JinwooAriseCharges = c.Bind("JinwooArise", "Charges", 1, "Max charges.");
            JinwooAriseRecharge = c.Bind("JinwooArise", "RechargeSeconds", 160f,
                "Seconds for the charge to come back.");
            JinwooAriseSeconds = c.Bind("JinwooArise", "Seconds", 30f,
                "How long the shadow soldier fights for you.");
            // KillRadius decides which deaths count as raisable. HuntRadius, bound below, decides
            // which living monsters the soldier chases.
            JinwooAriseKillRadius = c.Bind("JinwooArise", "KillRadius", 25f,
                "A monster that died this close to you counts as one you can raise.");
            JinwooAriseSpeed = c.Bind("JinwooArise", "Speed", 6.5f,
                "How fast the shadow soldier runs (meters per second).");
            JinwooAriseHuntRadius = c.Bind("JinwooArise", "HuntRadius", 30f,
                "It goes after monsters this close to you (meters); with none, it follows you.");
            JinwooAriseDamage = c.Bind("JinwooArise", "Damage", 25,
                "Damage of each of its blows (also stuns).");
            // One blow of 25 every 1.1 seconds is about 23 damage per second against the monster
            // it has caught up with.
            JinwooAriseHitEvery = c.Bind("JinwooArise", "HitEverySeconds", 1.1f,
                "How often it strikes the monster it caught up with.");
            JinwooAriseSecret = c.Bind("JinwooArise", "Secret", true,
                "Hide Arise from the wand's spell list (it still works by voice).");
        }
        /// <summary>
        /// Binds the Jiraiya Wand: name, four phrases, then settings. Each settings section reuses
        /// its phrase key as the section name, for example ToadOilFlameBullet and GiantToad, so a
        /// spell's phrase and tuning can be found under one name.
        /// </summary>
        static void BindJiraiya(ConfigFile c) {
            JiraiyaWandName = c.Bind("JiraiyaWand", "WandName", "Jiraiya Wand",
                "Name shown in the shop and when holding the wand.");
            // The shorter FLAME BULLET alternative lets the short call match as well, as the
            // description says.
            FlameBulletPhrase = c.Bind("Incantations", "ToadOilFlameBullet", "TOAD OIL FLAME BULLET | FLAME BULLET",
                "Jiraiya Wand. Say 'toad oil flame bullet' (or just 'flame bullet'). Separate alternatives " +
                "with |. Restart the game after changing.");
            NeedleJizoPhrase = c.Bind("Incantations", "NeedleJizo", "NEEDLE JIZO",
                "Jiraiya Wand. Say 'needle jizo'. Restart the game after changing.");
            ToadSagePhrase = c.Bind("Incantations", "ToadSageMode", "TOAD SAGE MODE | TOAD SAGE",
                "Jiraiya Wand. Say 'toad sage mode'. Restart the game after changing.");
            GiantToadPhrase = c.Bind("Incantations", "GiantToad", "SUMMONING GIANT TOAD | GIANT TOAD",
                "Jiraiya Wand. Say 'summoning giant toad' while aiming where it should land. " +
                "Restart the game after changing.");
            FlameBulletCharges = c.Bind("ToadOilFlameBullet", "Charges", 2, "Max charges.");
            FlameBulletRecharge = c.Bind("ToadOilFlameBullet", "RechargeSeconds", 15f,
                "Seconds for each used charge to come back.");
            // The stream stops at walls by its description, so the 20 meters is an upper bound on
            // reach.
            FlameBulletRange = c.Bind("ToadOilFlameBullet", "Range", 20f,
                "How far the stream of burning oil reaches (meters). It stops at walls.");
            FlameBulletEnemyDamage = c.Bind("ToadOilFlameBullet", "EnemyDamage", 30,
                "Damage to monsters caught in the stream (most have 100 health). Also stuns.");
            FlameBulletPlayerDamage = c.Bind("ToadOilFlameBullet", "PlayerDamage", 15,
                "Damage to other players caught in the stream when FriendlyFire is on (never you).");
            FlameBulletPropDamage = c.Bind("ToadOilFlameBullet", "PropDamage", 40,
                "Damage to breakable objects caught in the stream.");
            FlameBulletFireRadius = c.Bind("ToadOilFlameBullet", "FireRadius", 3.5f,
                "Size of the burning patch left where the oil lands (meters).");
            FlameBulletFireSeconds = c.Bind("ToadOilFlameBullet", "FireSeconds", 8f,
                "How long the patch burns.");
            // Fire ticks every half second by the descriptions. Over the default 8 second patch
            // that is 16 ticks, so a monster standing in it throughout takes 96 at 6 per tick.
            FlameBulletFireEnemyDamage = c.Bind("ToadOilFlameBullet", "FireEnemyDamage", 6,
                "Damage to each monster standing in the fire, every half second.");
            FlameBulletFirePlayerDamage = c.Bind("ToadOilFlameBullet", "FirePlayerDamage", 4,
                "Damage to other players standing in the fire every half second, when FriendlyFire is on " +
                "(never you).");
            FlameBulletFirePropDamage = c.Bind("ToadOilFlameBullet", "FirePropDamage", 10,
                "Damage to breakable objects in the fire, every half second.");
            NeedleJizoCharges = c.Bind("NeedleJizo", "Charges", 1, "Max charges.");
            NeedleJizoRecharge = c.Bind("NeedleJizo", "RechargeSeconds", 40f,
                "Seconds for the charge to come back.");
            NeedleJizoDuration = c.Bind("NeedleJizo", "DurationSeconds", 8f,
                "How long the spiky hair shell lasts. Nothing can hurt you while it's up.");
            // The spikes hit every 0.6 seconds over 8 seconds, which is about 13 hits. At 15 each,
            // that is near 195 to a monster that stays within 1.8 meters.
            NeedleJizoReach = c.Bind("NeedleJizo", "Reach", 1.8f,
                "Monsters this close to you are hurt by the spikes (meters).");
            NeedleJizoDamage = c.Bind("NeedleJizo", "Damage", 15,
                "Damage the spikes do to each monster touching them, every few moments (also knocks them back).");
            NeedleJizoPropDamage = c.Bind("NeedleJizo", "PropDamage", 20,
                "Damage the spikes do to breakable objects touching them.");
            NeedleJizoInterval = c.Bind("NeedleJizo", "SecondsBetweenHits", 0.6f,
                "How often the spikes hurt what's touching them.");
            ToadSageCharges = c.Bind("ToadSageMode", "Charges", 1, "Max charges.");
            ToadSageRecharge = c.Bind("ToadSageMode", "RechargeSeconds", 90f,
                "Seconds for the charge to come back.");
            ToadSageDuration = c.Bind("ToadSageMode", "DurationSeconds", 30f,
                "How long Toad Sage Mode lasts.");
            // Health is an int entry. Per its description, it sets both current and max health for
            // the 30 seconds, and max health returns to normal afterwards.
            ToadSageHealth = c.Bind("ToadSageMode", "Health", 200,
                "Your health is set to this (and your max health raised to it) while Toad Sage Mode lasts, " +
                "and your stamina never runs out. Afterwards your max goes back to normal.");
            GiantToadCharges = c.Bind("GiantToad", "Charges", 1, "Max charges.");
            // The description says a cast with no floor to land on returns the charge.
            GiantToadRecharge = c.Bind("GiantToad", "RechargeSeconds", 120f,
                "Seconds for the charge to come back. No floor to land on gives it back.");
            GiantToadRange = c.Bind("GiantToad", "Range", 30f,
                "How far away the toad can land (meters).");
            GiantToadDuration = c.Bind("GiantToad", "DurationSeconds", 30f,
                "How long the toad fights next to you.");
            GiantToadLandingRadius = c.Bind("GiantToad", "LandingRadius", 3.5f,
                "Everything this close to where the toad lands gets crushed (meters).");
            GiantToadLandingEnemyDamage = c.Bind("GiantToad", "LandingEnemyDamage", 80,
                "Damage to monsters under the toad when it lands.");
            GiantToadLandingPlayerDamage = c.Bind("GiantToad", "LandingPlayerDamage", 25,
                "Damage to other players under the toad when it lands, when FriendlyFire is on (never you).");
            GiantToadLandingPropDamage = c.Bind("GiantToad", "LandingPropDamage", 100,
                "Damage to breakable objects under the toad when it lands.");
            // Landing and stomping use separate radius and damage entries. Per the descriptions,
            // the landing hits once where the toad comes down, and stomps repeat every
            // SecondsBetweenLeaps, 2.5 by default, against monsters within Reach.
            GiantToadStompRadius = c.Bind("GiantToad", "StompRadius", 2.5f,
                "Size of each stomp when the toad leaps onto a monster (meters).");
            GiantToadStompEnemyDamage = c.Bind("GiantToad", "StompEnemyDamage", 40,
                "Damage of each stomp to monsters (also stuns and knocks back).");
            GiantToadStompPropDamage = c.Bind("GiantToad", "StompPropDamage", 60,
                "Damage of each stomp to breakable objects.");
            GiantToadReach = c.Bind("GiantToad", "Reach", 15f,
                "The toad leaps at monsters within this distance of you (meters).");
            GiantToadLeapInterval = c.Bind("GiantToad", "SecondsBetweenLeaps", 2.5f,
                "How often the toad leaps.");
            // Size 1 means about 3 meters tall, and the description says the toad shrinks under
            // low ceilings.
            GiantToadSize = c.Bind("GiantToad", "Size", 1f,
                "The toad's size. 1 = about 3 meters tall (it shrinks to fit under low ceilings).");
        }

    /// <summary>
    /// Binds the Jogo Wand: name, four phrases, then the sections EmberInsects, VolcanoEruption,
    /// FireTornado and JogoDomain. Its domain phrase key is JogoCoffinOfTheIronMountain, but its
    /// settings live under JogoDomain, so users find the two under different names.
    /// </summary>
    private static void BindJogo(ConfigFile c)
    {
        JogoWandName = c.Bind("JogoWand", "WandName", "Jogo Wand", "Name shown in the shop and when holding the wand.");

        JogoInsectsPhrase = c.Bind("Incantations", "EmberInsects", "EMBER INSECTS",
            "Jogo Wand. Say 'ember insects'. Separate alternatives with |. Restart the game after changing.");
        JogoVolcanoPhrase = c.Bind("Incantations", "VolcanoEruption", "VOLCANO ERUPTION | VOLCANO",
            "Jogo Wand. Say 'volcano eruption' (or just 'volcano'). Restart the game after changing.");
        JogoTornadoPhrase = c.Bind("Incantations", "FireTornado", "FIRE TORNADO",
            "Jogo Wand. Say 'fire tornado'. Restart the game after changing.");
        // Three alternatives, from the full name down to COFFIN IRON MOUNTAIN, are stored in one
        // default string separated by |.
        JogoDomainPhrase = c.Bind("Incantations", "JogoCoffinOfTheIronMountain", "DOMAIN EXPANSION COFFIN OF THE IRON MOUNTAIN | COFFIN OF THE IRON MOUNTAIN | COFFIN IRON MOUNTAIN",
            "Secret Jogo Wand spell. Say 'domain expansion: coffin of the iron mountain'. Restart the game after changing.");

        JogoInsectsCharges = c.Bind("EmberInsects", "Charges", 2, "Max charges.");
        JogoInsectsRecharge = c.Bind("EmberInsects", "RechargeSeconds", 15f, "Seconds for each used charge to come back.");
        // Like Crosses, the 1-16 limit appears only in the description text. This Bind stores any
        // integer.
        JogoInsectsCount = c.Bind("EmberInsects", "Insects", 8, "How many fiery insects fly out (1-16).");
        // Per the description, the insects target breakable objects only when no monsters are in
        // range, and never valuables.
        JogoInsectsRange = c.Bind("EmberInsects", "Range", 25f, "They go after monsters within this distance of you (or breakable objects, never valuables, when there are none) (meters).");
        JogoInsectsSpeed = c.Bind("EmberInsects", "Speed", 10f, "How fast they fly (meters per second).");
        JogoInsectsLifeSeconds = c.Bind("EmberInsects", "LifeSeconds", 6f, "An insect that hasn't reached anything by then explodes where it is.");
        JogoInsectsBlastRadius = c.Bind("EmberInsects", "BlastRadius", 1.8f, "Size of each insect's explosion (meters).");
        // With the default 8 insects at 20 each, a monster reached by every insect would take 160
        // across separate blasts.
        JogoInsectsEnemyDamage = c.Bind("EmberInsects", "EnemyDamage", 20, "Damage each explosion does to monsters.");
        JogoInsectsPlayerDamage = c.Bind("EmberInsects", "PlayerDamage", 10, "Damage each explosion does to other players when FriendlyFire is on (never you).");
        JogoInsectsPropDamage = c.Bind("EmberInsects", "PropDamage", 35, "Damage each explosion does to breakable objects.");

        JogoVolcanoCharges = c.Bind("VolcanoEruption", "Charges", 2, "Max charges.");
        JogoVolcanoRecharge = c.Bind("VolcanoEruption", "RechargeSeconds", 20f, "Seconds for each used charge to come back.");
        JogoVolcanoRange = c.Bind("VolcanoEruption", "Range", 30f, "How far away the volcano can burst out (meters).");
        // MaxVolcanoes counts the aimed monster's volcano too ("up to this many in all"), so 3
        // means the aimed one plus at most two neighbours within SpreadRadius.
        JogoVolcanoMaxVolcanoes = c.Bind("VolcanoEruption", "MaxVolcanoes", 3, "Monsters near the one you aim at each get a volcano too, up to this many in all.");
        JogoVolcanoSpread = c.Bind("VolcanoEruption", "SpreadRadius", 6f, "Monsters this close to where you aim also get a volcano (meters).");
        JogoVolcanoBlastRadius = c.Bind("VolcanoEruption", "BlastRadius", 3.5f, "Size of each eruption (meters).");
        JogoVolcanoEnemyDamage = c.Bind("VolcanoEruption", "EnemyDamage", 60, "Damage each eruption does to monsters. Also stuns and throws them up.");
        JogoVolcanoPlayerDamage = c.Bind("VolcanoEruption", "PlayerDamage", 20, "Damage to other players when FriendlyFire is on (never you).");
        JogoVolcanoPropDamage = c.Bind("VolcanoEruption", "PropDamage", 90, "Damage each eruption does to breakable objects.");
        // Lava ticks every half second, so 4 seconds gives 8 ticks, or 40 damage at 5 each to a
        // monster that stays in it.
        JogoVolcanoLavaSeconds = c.Bind("VolcanoEruption", "LavaSeconds", 4f, "How long the lava pool left behind keeps burning.");
        JogoVolcanoLavaDamage = c.Bind("VolcanoEruption", "LavaDamage", 5, "Damage the lava does to monsters standing in it, every half second.");
        JogoVolcanoLavaPropDamage = c.Bind("VolcanoEruption", "LavaPropDamage", 8, "Damage the lava does to breakable objects in it, every half second.");

        JogoTornadoCharges = c.Bind("FireTornado", "Charges", 1, "Max charges.");
        JogoTornadoRecharge = c.Bind("FireTornado", "RechargeSeconds", 25f, "Seconds for the charge to come back.");
        // Burn ticks every half second, so 8 per tick is 16 damage per second to a monster inside
        // the 2.5 meter radius.
        JogoTornadoBurnRadius = c.Bind("FireTornado", "BurnRadius", 2.5f, "Everything this close to the tornado's column burns (meters).");
        JogoTornadoEnemyDamage = c.Bind("FireTornado", "EnemyDamage", 8, "Burn damage to monsters every half second.");
        JogoTornadoPlayerDamage = c.Bind("FireTornado", "PlayerDamage", 4, "Burn damage to other players every half second when FriendlyFire is on (never you).");
        JogoTornadoPropDamage = c.Bind("FireTornado", "PropDamage", 12, "Burn damage to breakable objects every half second.");

        // The domain's tuning uses the JogoDomain section, not the JogoCoffinOfTheIronMountain
        // name under which its phrase is stored.
        JogoDomainCharges = c.Bind("JogoDomain", "Charges", 1, "Max charges.");
        JogoDomainRecharge = c.Bind("JogoDomain", "RechargeSeconds", 120f, "Seconds for the charge to come back.");
        JogoDomainDuration = c.Bind("JogoDomain", "DurationSeconds", 20f, "How long the volcano lasts.");
        JogoDomainRadius = c.Bind("JogoDomain", "Radius", 14f, "Size of the volcano around where you cast it (meters).");
        // Heat ticks once per second, unlike the half-second ticks elsewhere. Over the default 20
        // seconds that is 160 damage at 8, before any geysers.
        JogoDomainHeatDamage = c.Bind("JogoDomain", "HeatDamage", 8, "Damage the heat does to every monster inside, every second.");
        JogoDomainHeatPlayerDamage = c.Bind("JogoDomain", "HeatPlayerDamage", 4, "Damage the heat does to other players inside every second when FriendlyFire is on (never you).");
        // A geyser every 1.5 seconds over 20 seconds allows about 13 eruptions in all. Each lands
        // under one monster inside and deals 30.
        JogoDomainGeyserInterval = c.Bind("JogoDomain", "GeyserIntervalSeconds", 1.5f, "How often a lava geyser erupts under a monster inside.");
        JogoDomainGeyserRadius = c.Bind("JogoDomain", "GeyserRadius", 2.2f, "Size of each geyser (meters).");
        JogoDomainGeyserDamage = c.Bind("JogoDomain", "GeyserDamage", 30, "Damage each geyser does to monsters. Also throws them up.");
        JogoDomainGeyserPlayerDamage = c.Bind("JogoDomain", "GeyserPlayerDamage", 12, "Damage each geyser does to other players when FriendlyFire is on (never you).");
        JogoDomainGeyserPropDamage = c.Bind("JogoDomain", "GeyserPropDamage", 50, "Damage each geyser does to breakable objects.");
        // This is the third Secret flag, after Totsuka Blade and Arise, and it is also true by
        // default.
        JogoDomainSecret = c.Bind("JogoDomain", "Secret", true, "Hide the domain from the Jogo Wand's spell list (it still works by voice).");
    }
    }
}
