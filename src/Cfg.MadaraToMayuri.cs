/*
 * Binds the settings of the Madara, Mahito, Malfoy and Mayuri wands, one private method each, all
 * working on the same ConfigFile. Each method binds the wand's display name in its own section,
 * then its voice phrases in the shared "Incantations" section. It then binds per-spell sections
 * holding Charges, RechargeSeconds and that spell's own numbers and flags. The returned entries
 * are kept in Cfg members. BindMayuri also calls Upgrade on one phrase entry right after binding
 * it, so that call depends on the entry being bound first.
 */
using System;
using BepInEx.Configuration;

namespace JujutsuWand
{
    /// <summary>All settings, read from the BepInEx config.</summary>
    internal static partial class Cfg
    {
        /// <summary>
        /// Each entry is keyed by section plus key. Renaming either makes BepInEx bind a fresh
        /// entry with the default, and a player's saved value under the old name is no longer read.
        /// The type of the default (int or float) fixes the entry's type, so changing 50 to 50f
        /// changes how the stored text is parsed.
        /// </summary>
        private static void BindMadara(ConfigFile c)
        {
            // Each wand's name lives in its own section ("MadaraWand" here), apart from both the
            // phrases and the spell numbers.
            MadaraWandName = c.Bind("MadaraWand", "WandName", "Madara Wand", "Name shown in the shop and when holding the wand.");

            // All four wands put their phrases in the shared "Incantations" section, so every key
            // there must be unique across BindMadara, BindMahito, BindMalfoy and BindMayuri; the
            // wand prefix keeps them apart. Phrases are spelled as the game hears them, with
            // alternatives split on |, as the description says.
            MadaraSusanooPhrase = c.Bind("Incantations", "MadaraPerfectSusanoo",
                "PERFECT SUSANO | PERFECT SUE SANO",
                "Madara Wand. Say 'perfect susanoo' (heard as PERFECT SUSANO). Say it again to dismiss it. Separate alternatives with |. Restart the game after changing.");

            // Like the Susanoo phrase, the default pairs a full wording with a shorter one, so
            // either can be spoken.
            MadaraMeteorPhrase = c.Bind("Incantations", "MadaraHeavenlyMeteorite",
                "HEAVENLY METEORITE | HEAVENLY METEOR",
                "Madara Wand. Say 'heavenly meteorite' while aiming at a spot. Separate alternatives with |. Restart the game after changing.");

            MadaraLimboPhrase = c.Bind("Incantations", "MadaraLimbo",
                "LIMBO | LIMBO CLONE",
                "Madara Wand. Say 'limbo'. Separate alternatives with |. Restart the game after changing.");

            // The key keeps the spell's own name while the default holds the wording the game
            // hears. Editing the default never renames the key.
            MadaraDratavexPhrase = c.Bind("Incantations", "MadaraInfiniteDratavex",
                "INFINITE TSUKI YOMI | INFINITE SUKI YOMI",
                "Madara Wand. Say 'infinite dratavex' ('dratavex' is heard as TSUKI YOMI). Separate alternatives with |. Restart the game after changing.");

            // Bind returns the value already stored in the file when there is one, so changing a
            // default here only reaches players who have no entry for that key yet.
            MadaraSusanooCharges = c.Bind("MadaraPerfectSusanoo", "Charges", 1, "Max charges.");
            MadaraSusanooRecharge = c.Bind("MadaraPerfectSusanoo", "RechargeSeconds", 150f, "Seconds for the charge to come back. Dismissing it early doesn't cost a charge.");
            // DurationSeconds 30 caps one cast. Saying the phrase again ends it sooner, per the
            // phrase description.
            MadaraSusanooDuration = c.Bind("MadaraPerfectSusanoo", "DurationSeconds", 30f, "How long the armored warrior carries and guards you.");
            // The two percentages work together: a 50-point hit with DamageTakenPercent 10 lets 5
            // through, and with ReflectPercent 100 the 45 blocked are dealt back to the monster.
            MadaraSusanooDamageTaken = c.Bind("MadaraPerfectSusanoo", "DamageTakenPercent", 10f,
                "Share of each hit that still gets through (0 = none). Knockback is blocked, and you can't be killed outright.");
            MadaraSusanooReflect = c.Bind("MadaraPerfectSusanoo", "ReflectPercent", 100f,
                "Share of each blocked hit dealt back to the monster that did it (another player only with FriendlyFire on).");
            // FlySpeed 8 and ClimbSpeed 5 form the same pair as the Charmy Wand's Cotton Cloud,
            // whose defaults are 10 and 6.
            MadaraSusanooFlySpeed = c.Bind("MadaraPerfectSusanoo", "FlySpeed", 8f, "Flying speed while it's up (meters per second). Fly where you look; jump goes up, crouch goes down.");
            MadaraSusanooClimb = c.Bind("MadaraPerfectSusanoo", "ClimbSpeed", 5f, "Up/down speed while holding jump or crouch (meters per second).");
            // Size scales the warrior, not the player. By the description's own measure, 2 would
            // make it about six times the player's height.
            MadaraSusanooSize = c.Bind("MadaraPerfectSusanoo", "Size", 1f, "Size of the warrior (1 = about three times your height; it's see-through, and squeezes down under low ceilings).");
            // The key here is "ThirdPerson", while the Charmy Wand's matching key is
            // "ThirdPersonCamera". Each is read only under its own name.
            MadaraSusanooThirdPerson = c.Bind("MadaraPerfectSusanoo", "ThirdPerson", true, "Your camera pulls back while it's up, so you can see the warrior.");

            MadaraMeteorCharges = c.Bind("MadaraHeavenlyMeteorite", "Charges", 1, "Max charges.");
            MadaraMeteorRecharge = c.Bind("MadaraHeavenlyMeteorite", "RechargeSeconds", 75f, "Seconds for the charge to come back.");
            MadaraMeteorRange = c.Bind("MadaraHeavenlyMeteorite", "Range", 40f, "How far away the spot you aim at can be (meters).");
            // With the defaults, the first meteor lands 1.6 s after casting and the second 1.4 s
            // after that, 3.0 s in all. Radius and EnemyDamage belong to the first meteor,
            // SecondRadius and SecondEnemyDamage to the second.
            MadaraMeteorFallSeconds = c.Bind("MadaraHeavenlyMeteorite", "FallSeconds", 1.6f, "How long the first meteor takes to fall.");
            MadaraMeteorSecondDelay = c.Bind("MadaraHeavenlyMeteorite", "SecondMeteorDelaySeconds", 1.4f, "Seconds after the first impact that the second, bigger meteor lands.");
            MadaraMeteorRadius = c.Bind("MadaraHeavenlyMeteorite", "Radius", 5f, "Blast size of the first meteor (meters).");
            MadaraMeteorSecondRadius = c.Bind("MadaraHeavenlyMeteorite", "SecondRadius", 8f, "Blast size of the second meteor (meters).");
            MadaraMeteorEnemyDamage = c.Bind("MadaraHeavenlyMeteorite", "EnemyDamage", 50, "Damage the first meteor does to monsters (also stuns and throws them).");
            // A monster caught by both meteors takes 50 + 80 = 130, past the 100 health cited
            // elsewhere in this file.
            MadaraMeteorSecondEnemyDamage = c.Bind("MadaraHeavenlyMeteorite", "SecondEnemyDamage", 80, "Damage the second meteor does to monsters.");
            // PlayerDamage and PropDamage have no "Second" counterparts, so by their names one
            // value serves both blasts.
            MadaraMeteorPlayerDamage = c.Bind("MadaraHeavenlyMeteorite", "PlayerDamage", 30, "Damage to other players caught in a blast when FriendlyFire is on (never you).");
            MadaraMeteorPropDamage = c.Bind("MadaraHeavenlyMeteorite", "PropDamage", 200, "Damage to breakable objects in a blast.");

            MadaraLimboCharges = c.Bind("MadaraLimbo", "Charges", 1, "Max charges.");
            // Per the description, the charge comes back when there is no room for the clone, so a
            // failed cast costs nothing.
            MadaraLimboRecharge = c.Bind("MadaraLimbo", "RechargeSeconds", 60f, "Seconds for the charge to come back. No room for the clone gives it back.");
            // Bind gets a plain description and no acceptable-value range, so the 1-4 stated here
            // is only text. The same holds for the other ranges given in descriptions: 1-12, 0-2,
            // 1-8, and the 7.4 cap on ChaseSpeed.
            MadaraLimboCount = c.Bind("MadaraLimbo", "Clones", 1, "How many unseen clones (1-4). Only you can see them.");
            MadaraLimboDuration = c.Bind("MadaraLimbo", "DurationSeconds", 25f, "How long the clones fight.");
            // At 30 per blow, a monster with 100 health needs four blows. With Clones at 4, one
            // blow from each clone is enough.
            MadaraLimboDamage = c.Bind("MadaraLimbo", "Damage", 30, "Damage each blow does to a monster (also stuns).");
            MadaraLimboPropDamage = c.Bind("MadaraLimbo", "PropDamage", 80, "Damage each blow does to breakable objects (never valuables when it's just smashing furniture).");
            // HitsToBreak counts hits, not damage, so per the description a clone lasts the same
            // five hits however hard each one lands.
            MadaraLimboHitsToBreak = c.Bind("MadaraLimbo", "HitsToBreak", 5, "A clone fades after taking this many hits.");

            MadaraDratavexCharges = c.Bind("MadaraInfiniteDratavex", "Charges", 1, "Max charges.");
            MadaraDratavexRecharge = c.Bind("MadaraInfiniteDratavex", "RechargeSeconds", 180f, "Seconds for the charge to come back. No monsters in range gives it back.");
            // Radius 40 is large next to the other spells' ranges, so MaxMonsters is the usual
            // limit on the catch.
            MadaraDratavexRadius = c.Bind("MadaraInfiniteDratavex", "Radius", 40f, "Every monster this close to you is caught (meters).");
            MadaraDratavexDuration = c.Bind("MadaraInfiniteDratavex", "DurationSeconds", 10f, "How long the caught monsters can't move.");
            // With 12 monsters caught and Crosses at 2, there could be up to 24 copies, though the
            // description limits drawing them to monsters near the caster.
            MadaraDratavexMaxTrapped = c.Bind("MadaraInfiniteDratavex", "MaxMonsters", 12, "Most monsters caught at once (the nearest ones, 1-12).");
            MadaraDratavexCrosses = c.Bind("MadaraInfiniteDratavex", "Crosses", 1,
                "Copies of each caught monster bound to crosses beside it (0-2). Only drawn for monsters near you, to keep the frame rate up.");
            // At one sword every 1.2 s over 10 s, each caught monster takes about 8 swords,
            // roughly 64 damage with the defaults. That is short of the 100 health the description
            // cites.
            MadaraDratavexStabDamage = c.Bind("MadaraInfiniteDratavex", "StabDamage", 8, "Damage each sword does to each caught monster (most monsters have 100 health).");
            // Halving the interval to 0.6 s roughly doubles the swords to about 16 over 10 s,
            // which is about 128 damage at StabDamage 8.
            MadaraDratavexStabInterval = c.Bind("MadaraInfiniteDratavex", "StabIntervalSeconds", 1.2f, "Seconds between swords.");
        }

        /// <summary>
        /// Binds the Mahito Wand's entries in the same order as BindMadara: the name, four phrases,
        /// then one section per spell.
        /// </summary>
        private static void BindMahito(ConfigFile c)
        {
            MahitoWandName = c.Bind("MahitoWand", "WandName", "Mahito Wand", "Name shown in the shop and when holding the wand.");

            // The descriptions of this phrase and the Isomer phrase name both the full and the
            // short form, matching the two alternatives in each default.
            MahitoTouchPhrase = c.Bind("Incantations", "MahitoIdleTransfiguration",
                "IDLE TRANSFIGURATION | TRANSFIGURATION",
                "Mahito Wand. Say 'idle transfiguration' (or just 'transfiguration') right next to a monster. Separate alternatives with |. Restart the game after changing.");

            // The two alternatives differ only by the final S, which covers both forms of the
            // spoken name.
            MahitoHumansPhrase = c.Bind("Incantations", "MahitoTransfiguredHumans",
                "TRANSFIGURED HUMANS | TRANSFIGURED HUMAN",
                "Mahito Wand. Say 'transfigured humans'. Restart the game after changing.");

            MahitoIsomerPhrase = c.Bind("Incantations", "MahitoPolymorphicSoulIsomer",
                "POLYMORPHIC SOUL ISOMER | SOUL ISOMER",
                "Mahito Wand. Say 'polymorphic soul isomer' (or 'soul isomer'). Restart the game after changing.");

            MahitoDomainPhrase = c.Bind("Incantations", "MahitoSelfEmbodimentOfPerfection",
                "DOMAIN EXPANSION SELF EMBODIMENT OF PERFECTION | SELF EMBODIMENT OF PERFECTION",
                "Secret Mahito Wand spell. Say 'domain expansion: self-embodiment of perfection'. Restart the game after changing.");

            MahitoTouchCharges = c.Bind("MahitoIdleTransfiguration", "Charges", 2, "Max charges.");
            // Per the description, a cast with no monster within reach refunds its charge, so only
            // a touch that finds a target uses one.
            MahitoTouchRecharge = c.Bind("MahitoIdleTransfiguration", "RechargeSeconds", 25f, "Seconds for each used charge to come back. No monster within reach gives the charge back.");
            // Reach 3.5 is the shortest targeting distance among this wand's spells, so the caster
            // has to be right beside the monster.
            MahitoTouchRange = c.Bind("MahitoIdleTransfiguration", "Reach", 3.5f, "How close the monster must be to touch it (meters).");
            // The monster stays reshaped for 15 s, then takes EndDamage once when it changes back.
            MahitoTouchSeconds = c.Bind("MahitoIdleTransfiguration", "DurationSeconds", 15f, "How long the monster stays reshaped into a harmless little creature (it can't move or attack).");
            // EndDamage 60 against the 100 health cited leaves a fresh monster alive. Both default
            // charges on the same monster add up to 120.
            MahitoTouchEndDamage = c.Bind("MahitoIdleTransfiguration", "EndDamage", 60, "Damage the monster takes when its soul snaps back to its old shape (most have 100 health).");

            MahitoHumansCharges = c.Bind("MahitoTransfiguredHumans", "Charges", 1, "Max charges.");
            MahitoHumansRecharge = c.Bind("MahitoTransfiguredHumans", "RechargeSeconds", 50f, "Seconds for the charge to come back. No room for them gives the charge back.");
            // Three helpers at Damage 25 deal 75 in one round of blows, so a fresh monster with
            // 100 health survives one round from all three.
            MahitoHumansCount = c.Bind("MahitoTransfiguredHumans", "Count", 3, "How many mutated helpers (1-8).");
            MahitoHumansDuration = c.Bind("MahitoTransfiguredHumans", "DurationSeconds", 25f, "How long they fight before falling apart.");
            MahitoHumansDamage = c.Bind("MahitoTransfiguredHumans", "Damage", 25, "Damage of each of their blows to a monster (also stuns).");
            MahitoHumansPropDamage = c.Bind("MahitoTransfiguredHumans", "PropDamage", 60, "Damage of each blow to breakable objects. With no monsters around they smash furniture nearby (never valuables).");
            MahitoHumansHitsToBreak = c.Bind("MahitoTransfiguredHumans", "HitsToBreak", 3, "A helper falls apart after taking this many hits.");
            // The default 1.15 makes the helpers 15 percent larger than a player.
            MahitoHumansSize = c.Bind("MahitoTransfiguredHumans", "Size", 1.15f, "How big they grow (1 = a player's size).");

            MahitoIsomerCharges = c.Bind("MahitoPolymorphicSoulIsomer", "Charges", 1, "Max charges.");
            MahitoIsomerRecharge = c.Bind("MahitoPolymorphicSoulIsomer", "RechargeSeconds", 30f, "Seconds for the charge to come back.");
            // Length 11 by Width 4 covers a strip of about 44 square meters, shorter where a wall
            // stops it.
            MahitoIsomerLength = c.Bind("MahitoPolymorphicSoulIsomer", "Length", 11f, "How far the mass bursts out in front of you (meters). Walls stop it.");
            MahitoIsomerWidth = c.Bind("MahitoPolymorphicSoulIsomer", "Width", 4f, "How wide it is (meters).");
            MahitoIsomerEnemyDamage = c.Bind("MahitoPolymorphicSoulIsomer", "EnemyDamage", 80, "Damage to each monster it crushes (also stuns and throws it).");
            MahitoIsomerPlayerDamage = c.Bind("MahitoPolymorphicSoulIsomer", "PlayerDamage", 30, "Damage to other players in its path when FriendlyFire is on (never you).");
            MahitoIsomerPropDamage = c.Bind("MahitoPolymorphicSoulIsomer", "PropDamage", 150, "Damage to each breakable object in its path.");
            // Unlike the other force entries, this one quotes no range in its description.
            MahitoIsomerForce = c.Bind("MahitoPolymorphicSoulIsomer", "KnockbackForce", 16f, "How hard it throws things.");

            // The section here is "MahitoDomain", while the phrase key is
            // "MahitoSelfEmbodimentOfPerfection". Unlike the other spells, the two names differ,
            // and both are part of each entry's stored identity.
            MahitoDomainCharges = c.Bind("MahitoDomain", "Charges", 1, "Max charges.");
            MahitoDomainRecharge = c.Bind("MahitoDomain", "RechargeSeconds", 150f, "Seconds for the charge to come back.");
            // Radius 13 makes a domain about 26 m across, centred according to the spell's own
            // code.
            MahitoDomainRadius = c.Bind("MahitoDomain", "Radius", 13f, "Size of the domain (meters).");
            MahitoDomainSeconds = c.Bind("MahitoDomain", "DurationSeconds", 20f, "How long the domain lasts. Every monster inside is reshaped until it ends (monsters that walk in are caught too).");
            // Per the description, this EndDamage lands on every reshaped monster when the domain
            // ends. The default 60 matches Idle Transfiguration's.
            MahitoDomainEndDamage = c.Bind("MahitoDomain", "EndDamage", 60, "Damage each reshaped monster takes when the domain ends and its soul snaps back.");
            // Secret only hides the spell from the list; the phrase bound above still casts it.
            // MalfoyFiendSecret and MayuriBeastSecret follow the same rule.
            MahitoDomainSecret = c.Bind("MahitoDomain", "Secret", true, "Hide the domain expansion from the wand's spell list (it still works by voice).");
        }

        /// <summary>
        /// Binds the Malfoy Wand's entries in the same pattern. Its phrase defaults spell each
        /// incantation as the words the game hears.
        /// </summary>
        private static void BindMalfoy(ConfigFile c)
        {
            MalfoyWandName = c.Bind("MalfoyWand", "WandName", "Malfoy Wand", "Name shown in the shop and when holding the wand.");

            // Both alternatives are different hearings of the same spoken incantation. Either one,
            // or one a player adds after another |, can match.
            MalfoyEvertePhrase = c.Bind("Incantations", "MalfoyEverteStatum",
                "EVER TEA STATE UM | EVER TAY STAY TUM",
                "Malfoy Wand. Say 'everte statum' (heard as EVER TEA STATE UM). Separate alternatives with |. Restart the game after changing.");

            MalfoySerpentPhrase = c.Bind("Incantations", "MalfoySerpensortia",
                "SERPENT SORE TIA | SERPENT SORTA",
                "Malfoy Wand. Say 'serpensortia' (heard as SERPENT SORE TIA). Restart the game after changing.");

            MalfoyCabinetPhrase = c.Bind("Incantations", "MalfoyVanishingCabinet",
                "VANISHING CABINET | VANISH CABINET",
                "Malfoy Wand. Say 'vanishing cabinet'. Restart the game after changing.");

            MalfoyPowderPhrase = c.Bind("Incantations", "MalfoyDarknessPowder",
                "DARKNESS POWDER | PERUVIAN DARKNESS POWDER",
                "Malfoy Wand. Say 'darkness powder'. Restart the game after changing.");

            MalfoyFiendPhrase = c.Bind("Incantations", "MalfoyFiendfyre",
                "FIEND FYRE | FIEND FIRE",
                "Secret Malfoy Wand spell. Say 'fiendfyre'. Restart the game after changing.");

            // Everte Statum has no PropDamage key. Per the descriptions, thrown objects take
            // WallDamage when they land hard enough.
            MalfoyEverteCharges = c.Bind("MalfoyEverteStatum", "Charges", 3, "Max charges.");
            MalfoyEverteRecharge = c.Bind("MalfoyEverteStatum", "RechargeSeconds", 10f, "Seconds for each used charge to come back. Nothing under the crosshair gives the charge back.");
            MalfoyEverteRange = c.Bind("MalfoyEverteStatum", "Range", 25f, "How far away the target can be (meters).");
            MalfoyEverteEnemyDamage = c.Bind("MalfoyEverteStatum", "EnemyDamage", 25, "Damage to the monster you send spinning (also stuns).");
            // This description lacks the "never you" note that most other PlayerDamage entries
            // carry.
            MalfoyEvertePlayerDamage = c.Bind("MalfoyEverteStatum", "PlayerDamage", 10, "Damage to another player you hit when FriendlyFire is on.");
            MalfoyEverteForce = c.Bind("MalfoyEverteStatum", "Force", 22f, "How hard the target is thrown backward.");
            MalfoyEverteWallDamage = c.Bind("MalfoyEverteStatum", "WallDamage", 200, "Damage to a thrown object when it slams into a wall or the floor (most break).");
            // With the 4 m/s threshold, an impact at 5 m/s takes the 200 WallDamage and one at 3
            // m/s does not.
            MalfoyEverteShatterSpeed = c.Bind("MalfoyEverteStatum", "ShatterSpeed", 4f, "A thrown object hitting something at least this fast (m/s) takes the wall damage.");

            MalfoySerpentCharges = c.Bind("MalfoySerpensortia", "Charges", 1, "Max charges.");
            MalfoySerpentRecharge = c.Bind("MalfoySerpensortia", "RechargeSeconds", 30f, "Seconds for the charge to come back. No monster near gives the charge back.");
            // With Seconds at 10 and a bite every second, a monster reached early can take up to
            // about 10 bites, or 150 damage.
            MalfoySerpentSeconds = c.Bind("MalfoySerpensortia", "Seconds", 10f, "How long the snake hunts.");
            MalfoySerpentHuntRadius = c.Bind("MalfoySerpensortia", "HuntRadius", 30f, "The snake goes after monsters this close to it (meters).");
            // At 6.5 m/s the snake needs about 4.6 s to cross its 30 m hunt radius, nearly half
            // its 10 s hunt.
            MalfoySerpentSpeed = c.Bind("MalfoySerpensortia", "Speed", 6.5f, "How fast it slithers (meters per second).");
            MalfoySerpentBiteDamage = c.Bind("MalfoySerpensortia", "BiteDamage", 15, "Damage of each bite (also stuns).");
            MalfoySerpentBiteEvery = c.Bind("MalfoySerpensortia", "BiteEverySeconds", 1f, "How often it bites the monster it caught up with.");

            MalfoyCabinetCharges = c.Bind("MalfoyVanishingCabinet", "Charges", 2, "Max charges.");
            MalfoyCabinetRecharge = c.Bind("MalfoyVanishingCabinet", "RechargeSeconds", 8f, "Seconds for each used charge to come back.");
            // Placement alternates between two cabinets: the first cast places one, the second
            // places the other, and the third moves the first. With 2 charges and an 8 s recharge,
            // both can be set in quick succession.
            MalfoyCabinetRange = c.Bind("MalfoyVanishingCabinet", "Range", 10f, "How far away you can place a cabinet (meters). Saying it again places the other one; a third time moves the first, and so on.");
            // StepInRadius 0.8 is a tight circle, so a player has to walk almost into a cabinet to
            // use it.
            MalfoyCabinetUseRadius = c.Bind("MalfoyVanishingCabinet", "StepInRadius", 0.8f, "How close to a cabinet anyone has to step to go through it (meters).");
            // Per the description, the cooldown applies to the player who went through, and stops
            // them going straight back.
            MalfoyCabinetCooldown = c.Bind("MalfoyVanishingCabinet", "CooldownSeconds", 2.5f, "After going through, a player can't go back through for this long.");

            MalfoyPowderCharges = c.Bind("MalfoyDarknessPowder", "Charges", 1, "Max charges.");
            MalfoyPowderRecharge = c.Bind("MalfoyDarknessPowder", "RechargeSeconds", 40f, "Seconds for the charge to come back.");
            // Per the description, monsters lose track of the caster for these 8 s, the same span
            // as the smoke.
            MalfoyPowderSeconds = c.Bind("MalfoyDarknessPowder", "Seconds", 8f, "How long the black smoke stays (and monsters lose track of you).");
            // Per the description, other players inside the 7 m cloud are blinded while it lasts.
            MalfoyPowderRadius = c.Bind("MalfoyDarknessPowder", "Radius", 7f, "Size of the smoke cloud (meters). Other players inside it are blinded.");

            MalfoyFiendCharges = c.Bind("MalfoyFiendfyre", "Charges", 1, "Max charges.");
            MalfoyFiendRecharge = c.Bind("MalfoyFiendfyre", "RechargeSeconds", 150f, "Seconds for the charge to come back.");
            MalfoyFiendSweepRange = c.Bind("MalfoyFiendfyre", "SweepRange", 18f, "How far the serpent sweeps ahead of you on its first pass (meters). Walls stop it.");
            // A full 18 m sweep at 14 m/s takes about 1.3 s before the chase begins.
            MalfoyFiendSweepSpeed = c.Bind("MalfoyFiendfyre", "SweepSpeed", 14f, "How fast it sweeps on its first pass (meters per second).");
            MalfoyFiendChaseSeconds = c.Bind("MalfoyFiendfyre", "ChaseSeconds", 8f, "After its first pass it chases whoever is closest, you included, for this long.");
            // Chasing at 6 m/s for the 8 s of ChaseSeconds covers up to 48 m.
            MalfoyFiendChaseSpeed = c.Bind("MalfoyFiendfyre", "ChaseSpeed", 6f, "How fast it chases (meters per second, up to 7.4, which is still slower than a sprint, so you can always outrun it).");
            MalfoyFiendRadius = c.Bind("MalfoyFiendfyre", "Radius", 2.2f, "How close to its head things get burned (meters).");
            MalfoyFiendEnemyDamage = c.Bind("MalfoyFiendfyre", "EnemyDamage", 40, "Damage to a monster each time the serpent reaches it.");
            MalfoyFiendPlayerDamage = c.Bind("MalfoyFiendfyre", "PlayerDamage", 20, "Damage to another player it reaches when FriendlyFire is on.");
            // This damage reaches the caster whatever FriendlyFire is set to. With 20 per reach
            // and CasterMaxDamage 60, at most three full hits land on you in one cast.
            MalfoyFiendCasterDamage = c.Bind("MalfoyFiendfyre", "CasterDamage", 20, "Damage to YOU each time it reaches you (the price of this spell). FriendlyFire doesn't matter; 0 = it can't hurt you.");
            MalfoyFiendCasterMaxDamage = c.Bind("MalfoyFiendfyre", "CasterMaxDamage", 60, "The most damage one Fiendfyre can do to you in all.");
            // At PropDamage 200, Fiendfyre matches Heavenly Meteorite and Bomb Doll, the highest
            // prop damage in this file.
            MalfoyFiendPropDamage = c.Bind("MalfoyFiendfyre", "PropDamage", 200, "Damage to objects it passes through (it burns most of them away).");
            MalfoyFiendSecret = c.Bind("MalfoyFiendfyre", "Secret", true, "Hide Fiendfyre from the wand's spell list (it still works by voice).");
        }

        /// <summary>
        /// Binds the Mayuri Wand's entries. It is the only method here in which a phrase entry gets
        /// a further call after its Bind.
        /// </summary>
        private static void BindMayuri(ConfigFile c)
        {
            MayuriWandName = c.Bind("MayuriWand", "WandName", "Mayuri Wand", "Name shown in the shop and when holding the wand.");

            // The second alternative gives a plain-English wording that can be spoken instead of
            // the heard form of the name.
            MayuriJizoPhrase = c.Bind("Incantations", "MayuriAshisogiJizo",
                "ASHI SOGGY JIZO | PARALYZING BLADE",
                "Mayuri Wand. Say 'ashisogi jizo' (heard as ASHI SOGGY JIZO). Separate alternatives with |. Restart the game after changing.");

            // The default holds four alternatives: the two base wordings and their BOM spellings.
            MayuriDollPhrase = c.Bind("Incantations", "MayuriBombDoll",
                "BOMB DOLL | WALKING BOMB | BOM DOLL | WALKING BOM",
                "Mayuri Wand. Say 'bomb doll'. Restart the game after changing.");
            // Runs after the Bind above, so it sees the value already read from the file. The
            // string passed is the earlier default, which lacks the BOM DOLL and WALKING BOM
            // spellings that the current default adds.
            Upgrade(MayuriDollPhrase, 11, new string[] { "BOMB DOLL | WALKING BOMB" });

            MayuriLiquidPhrase = c.Bind("Incantations", "MayuriLiquidBody",
                "LIQUID BODY | MELT INTO LIQUID",
                "Mayuri Wand. Say 'liquid body'. Restart the game after changing.");

            MayuriDrugPhrase = c.Bind("Incantations", "MayuriSuperhumanDrug",
                "SUPERHUMAN DRUG | SLOW MOTION DRUG",
                "Mayuri Wand. Say 'superhuman drug'. Restart the game after changing.");

            MayuriBeastPhrase = c.Bind("Incantations", "MayuriGoldenJizo",
                "GOLDEN JIZO | POISON BEAST",
                "Secret Mayuri Wand spell. Say 'golden jizo'. Restart the game after changing.");

            // Ashisogi Jizo has two charges at 25 s each. It is the only Mayuri spell with more
            // than one charge.
            MayuriJizoCharges = c.Bind("MayuriAshisogiJizo", "Charges", 2, "Max charges.");
            MayuriJizoRecharge = c.Bind("MayuriAshisogiJizo", "RechargeSeconds", 25f, "Seconds for each used charge to come back.");
            MayuriJizoRange = c.Bind("MayuriAshisogiJizo", "Range", 5f, "How far the poisoned slash reaches (meters).");
            // ConeDegrees counts one side of the aim, so 60 makes a slash 120 degrees wide. The
            // beast's BreathDegrees of 40 likewise makes 80.
            MayuriJizoAngle = c.Bind("MayuriAshisogiJizo", "ConeDegrees", 60f, "How wide the slash is, either side of where you look (degrees).");
            MayuriJizoEnemyDamage = c.Bind("MayuriAshisogiJizo", "EnemyDamage", 20, "Damage to each monster cut.");
            MayuriJizoPlayerDamage = c.Bind("MayuriAshisogiJizo", "PlayerDamage", 10, "Damage to other players cut when FriendlyFire is on.");
            MayuriJizoPropDamage = c.Bind("MayuriAshisogiJizo", "PropDamage", 60, "Damage to breakable objects cut.");
            // ParalyzeSeconds 6 is separate from the cut's damage, so a cut monster takes 20 and
            // then stays still for 6 s.
            MayuriJizoSeconds = c.Bind("MayuriAshisogiJizo", "ParalyzeSeconds", 6f, "How long a cut monster can't move.");

            MayuriDollCharges = c.Bind("MayuriBombDoll", "Charges", 1, "Max charges.");
            MayuriDollRecharge = c.Bind("MayuriBombDoll", "RechargeSeconds", 30f, "Seconds for the charge to come back. No monster in range gives the charge back.");
            // Walking at 5.5 m/s, the doll reaches a monster 30 m away in about 5.5 s, well inside
            // its 12 s fuse.
            MayuriDollRange = c.Bind("MayuriBombDoll", "Range", 30f, "The doll goes after the nearest monster within this distance (meters).");
            MayuriDollSpeed = c.Bind("MayuriBombDoll", "Speed", 5.5f, "How fast the doll walks (meters per second).");
            MayuriDollSeconds = c.Bind("MayuriBombDoll", "Seconds", 12f, "The doll explodes after this long even if it hasn't reached anything.");
            MayuriDollRadius = c.Bind("MayuriBombDoll", "BlastRadius", 3.5f, "Size of the explosion (meters).");
            // The blast's 90 is just short of the 100 health cited elsewhere, so a fresh monster
            // can survive it.
            MayuriDollEnemyDamage = c.Bind("MayuriBombDoll", "EnemyDamage", 90, "Damage to monsters caught in the explosion.");
            MayuriDollPlayerDamage = c.Bind("MayuriBombDoll", "PlayerDamage", 25, "Damage to other players when FriendlyFire is on.");
            MayuriDollPropDamage = c.Bind("MayuriBombDoll", "PropDamage", 200, "Damage to breakable objects.");

            MayuriLiquidCharges = c.Bind("MayuriLiquidBody", "Charges", 1, "Max charges.");
            MayuriLiquidRecharge = c.Bind("MayuriLiquidBody", "RechargeSeconds", 50f, "Seconds for the charge to come back.");
            // Per the description, the caster cannot be hurt for these 6 s, and the body is
            // hidden.
            MayuriLiquidSeconds = c.Bind("MayuriLiquidBody", "Seconds", 6f, "How long you stay a puddle: your body is hidden, nothing can hurt you and monsters lose track of you.");
            // A base speed of 4 becomes 6 at the default 1.5.
            MayuriLiquidSpeed = c.Bind("MayuriLiquidBody", "SpeedMultiplier", 1.5f, "Your speed as a puddle (1 = normal).");

            MayuriDrugCharges = c.Bind("MayuriSuperhumanDrug", "Charges", 1, "Max charges.");
            MayuriDrugRecharge = c.Bind("MayuriSuperhumanDrug", "RechargeSeconds", 60f, "Seconds for the charge to come back.");
            MayuriDrugSeconds = c.Bind("MayuriSuperhumanDrug", "Seconds", 8f, "How long the slow-motion cloud lasts.");
            MayuriDrugRadius = c.Bind("MayuriSuperhumanDrug", "Radius", 10f, "Size of the cloud around where you cast it (meters).");
            // At 0.25 a monster moves at a quarter of its speed, so over the 8 s cloud it covers
            // the distance of 2 s at normal speed.
            MayuriDrugEnemySpeed = c.Bind("MayuriSuperhumanDrug", "EnemySpeed", 0.25f, "Monsters' speed inside the cloud (1 = normal).");

            MayuriBeastCharges = c.Bind("MayuriGoldenJizo", "Charges", 1, "Max charges.");
            MayuriBeastRecharge = c.Bind("MayuriGoldenJizo", "RechargeSeconds", 160f, "Seconds for the charge to come back.");
            MayuriBeastSeconds = c.Bind("MayuriGoldenJizo", "Seconds", 10f, "How long the beast stays and breathes poison.");
            // BreathRange 14 is almost three times Ashisogi Jizo's 5 m slash.
            MayuriBeastRange = c.Bind("MayuriGoldenJizo", "BreathRange", 14f, "How far its poison breath reaches (meters).");
            MayuriBeastAngle = c.Bind("MayuriGoldenJizo", "BreathDegrees", 40f, "How wide the breath is, either side of where it faces (degrees).");
            // The rate is per second, so over Seconds 10 a monster held in the breath the whole
            // time takes 140. A player caught with FriendlyFire on takes 40.
            MayuriBeastEnemyDamage = c.Bind("MayuriGoldenJizo", "EnemyDamagePerSecond", 14, "Poison damage each second to monsters in the breath.");
            MayuriBeastPlayerDamage = c.Bind("MayuriGoldenJizo", "PlayerDamagePerSecond", 4, "Poison damage each second to other players in it when FriendlyFire is on.");
            // Golden Jizo starts hidden from the list like the other secret spells, while its
            // phrase bound above still casts it.
            MayuriBeastSecret = c.Bind("MayuriGoldenJizo", "Secret", true, "Hide Golden Jizo from the wand's spell list (it still works by voice).");
        }
    }
}
