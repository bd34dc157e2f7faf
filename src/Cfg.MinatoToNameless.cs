/*
 * Registers the BepInEx settings for four wands, with one private Bind method per wand. Each
 * method takes the same ConfigFile and stores every returned ConfigEntry in a static member of
 * Cfg. Within a method the order is fixed: the wand name first, then the spoken phrases under the
 * shared Incantations section, then one section per spell holding its charges, recharge time and
 * tuning numbers. Phrase entries that have older default lists are passed to Upgrade right after
 * being bound. Each entry's value type comes from its default, so ints, floats, strings and bools
 * are mixed throughout.
 */
using BepInEx;
using BepInEx.Configuration;

namespace JujutsuWand;

internal static partial class Cfg
{
    /// <summary>
    /// Binds the Minato Wand entries. By the descriptions, its spells use Naruto Wand settings for
    /// range and Rasengan stats, so only charges, recharge and the Minato-only numbers are bound
    /// here.
    /// </summary>
    private static void BindMinato(ConfigFile c)
    {
        // The WandName key repeats in every wand's own section; BepInEx identifies an entry by
        // section plus key, so these entries stay separate.
        MinatoWandName = c.Bind("MinatoWand", "WandName", "Minato Wand",
            "Name shown in the shop and when holding the wand.");
        // All wands put their phrases in the one Incantations section, so each key there carries
        // the wand's name as a prefix to stay distinct from the other wands' phrases.
        MinatoRaijinPhrase = c.Bind("Incantations", "MinatoFlyingRaijin", "FLYING RAGIN",
            "Minato Wand. Say 'flying raijin' ('raijin' isn't in the speech dictionary; RAGIN sounds the same). Separate alternatives with |. Restart the game after changing.");
        MinatoMarkPhrase = c.Bind("Incantations", "MinatoFlyingThunderGod", "FLYING THUNDER GOD | THUNDER GOD MARK | HIRAISHIN",
            "Minato Wand. Say 'flying thunder god' while aiming at someone to mark them; say it again (not aiming at anyone new) to teleport to the mark. Restart the game after changing.");
        // The default lists eight spellings, ending in the GUN pair that none of the three Upgrade
        // strings below contain.
        MinatoRasenganPhrase = c.Bind("Incantations", "MinatoRasengan", "RASEN GAN | RASEN GAHN | RASEN GON | ROSSEN GAN | ROSSEN GAHN | ROSSEN GON | ROSSEN GUN | RASEN GUN",
            "Minato Wand. Say 'rasengan' ('rasengan' isn't in the speech dictionary). The end can sound like 'began' (GAN) or 'gone' (GAHN, GON), so both work. Restart the game after changing.");
        // Upgrade runs only after Bind has assigned MinatoRasenganPhrase, so it receives the entry
        // just bound. Each call pairs a settings version with a shorter phrase list that is a
        // prefix of the current default; this one has six spellings.
        Upgrade(MinatoRasenganPhrase, CurrentSettingsVersion,
            "RASEN GAN | RASEN GAHN | RASEN GON | ROSSEN GAN | ROSSEN GAHN | ROSSEN GON");
        // The three calls pass CurrentSettingsVersion, 2 and 7 in that order; version 2 gets the
        // one-spelling prefix and version 7 the five-spelling one.
        Upgrade(MinatoRasenganPhrase, 2, "RASEN GAN");
        Upgrade(MinatoRasenganPhrase, 7,
            "RASEN GAN | RASEN GAHN | RASEN GON | ROSSEN GAN | ROSSEN GAHN");
        MinatoReaperPhrase = c.Bind("Incantations", "MinatoReaperDeathSeal", "REAPER DEATH SEAL",
            "Minato Wand. Say 'reaper death seal' while aiming at a monster or an object. Restart the game after changing.");
        // Each alternative is the matching Rasengan spelling with FLASH in front, in the same
        // order, so editing one list without the other leaves the two spells hearing different
        // spellings.
        MinatoFlashPhrase = c.Bind("Incantations", "MinatoFlashRasengan", "FLASH RASEN GAN | FLASH RASEN GAHN | FLASH RASEN GON | FLASH ROSSEN GAN | FLASH ROSSEN GAHN | FLASH ROSSEN GON | FLASH ROSSEN GUN | FLASH RASEN GUN",
            "Secret Minato Wand spell. Say 'flash rasengan' (either way of saying the 'a'). Restart the game after changing.");
        // These are the same three Upgrade calls as for the Rasengan phrase, with the same
        // versions and the FLASH-prefixed forms of the same shorter lists, so the two entries stay
        // in step.
        Upgrade(MinatoFlashPhrase, CurrentSettingsVersion,
            "FLASH RASEN GAN | FLASH RASEN GAHN | FLASH RASEN GON | FLASH ROSSEN GAN | FLASH ROSSEN GAHN | FLASH ROSSEN GON");
        Upgrade(MinatoFlashPhrase, 2, "FLASH RASEN GAN");
        Upgrade(MinatoFlashPhrase, 7,
            "FLASH RASEN GAN | FLASH RASEN GAHN | FLASH RASEN GON | FLASH ROSSEN GAN | FLASH ROSSEN GAHN");

        // Charges defaults are int literals and recharge defaults are float literals, which makes
        // each entry a ConfigEntry<int> or ConfigEntry<float>. Writing 2f or 15 instead would
        // change the entry's type, and the member storing it must match.
        MinatoRaijinCharges = c.Bind("MinatoFlyingRaijin", "Charges", 2, "Max charges. How far you can teleport is the Naruto Wand's FlyingRaijin Range.");
        MinatoRaijinRecharge = c.Bind("MinatoFlyingRaijin", "RechargeSeconds", 15f, "Seconds for each used charge to come back.");

        MinatoMarkCharges = c.Bind("MinatoThunderGodMark", "Charges", 2, "Max charges. Marking someone and teleporting to the mark each use one.");
        MinatoMarkRecharge = c.Bind("MinatoThunderGodMark", "RechargeSeconds", 12f, "Seconds for each used charge to come back. Casting with no mark and nobody to mark gives it back.");
        // Range limits only who can be marked. By the description, teleporting back to a mark has
        // no distance limit, so the two uses of a charge differ in reach.
        MinatoMarkRange = c.Bind("MinatoThunderGodMark", "Range", 40f, "How far away the monster or player you mark can be (meters). Teleporting to the mark works from any distance.");
        // The default of 300 seconds is five minutes. The description names two ways a mark ends
        // sooner: the marked one dying, or someone new being marked.
        MinatoMarkSeconds = c.Bind("MinatoThunderGodMark", "MarkSeconds", 300f, "How long a mark lasts (it also ends when the marked monster or player dies). Marking someone else replaces it.");

        MinatoRasenganCharges = c.Bind("MinatoRasengan", "Charges", 3, "Max charges. Range, speed, size and damage are the Naruto Wand's Rasengan settings.");
        MinatoRasenganRecharge = c.Bind("MinatoRasengan", "RechargeSeconds", 10f, "Seconds for each used charge to come back.");
        // Bind is given a plain description string with no accepted-value range, so BepInEx does
        // not hold Lightness to the 0 to 1 scale the text describes; an edited file can store any
        // float.
        MinatoRasenganLightness = c.Bind("MinatoRasengan", "Lightness", 0.4f,
            "How much lighter than the Naruto Wand's blue the orb is (0 = the same blue, 1 = white).");

        // There is only one charge by default, so the 120-second recharge below is the whole wait
        // between seals.
        MinatoReaperCharges = c.Bind("MinatoReaperDeathSeal", "Charges", 1, "Max charges. Range is the Naruto Wand's ReaperDeathSeal Range.");
        MinatoReaperRecharge = c.Bind("MinatoReaperDeathSeal", "RechargeSeconds", 120f, "Seconds for the charge to come back. Missing gives it back.");

        MinatoFlashCharges = c.Bind("MinatoFlashRasengan", "Charges", 1, "Max charges.");
        // The refund condition depends on the next entry: no monster under the crosshair or in
        // front of the caster within Range.
        MinatoFlashRecharge = c.Bind("MinatoFlashRasengan", "RechargeSeconds", 60f, "Seconds for the charge to come back. No monster in front of you gives it back.");
        MinatoFlashRange = c.Bind("MinatoFlashRasengan", "Range", 30f, "How far away the monster can be (meters): the one under your crosshair, or else the nearest one in front of you.");
        // By the descriptions the shockwave also hits the struck monster, so with defaults it
        // takes 80 plus 45, 125 in all, which is more than the 100 health most have.
        MinatoFlashTargetDamage = c.Bind("MinatoFlashRasengan", "TargetDamage", 80, "Extra damage to the monster the rasengan lands on (most have 100 health); the shockwave hits it too.");
        MinatoFlashRadius = c.Bind("MinatoFlashRasengan", "ShockwaveRadius", 6f, "How far the shockwave reaches from where you land (meters).");
        MinatoFlashEnemyDamage = c.Bind("MinatoFlashRasengan", "EnemyDamage", 45, "Shockwave damage to monsters. Also stuns and throws them.");
        // This value only matters when the general FriendlyFire setting is on. The caster is left
        // out because they can't be hurt during the strike.
        MinatoFlashPlayerDamage = c.Bind("MinatoFlashRasengan", "PlayerDamage", 25, "Shockwave damage to other players when FriendlyFire is on (never you: you can't be hurt during the strike).");
        MinatoFlashPropDamage = c.Bind("MinatoFlashRasengan", "PropDamage", 100, "Shockwave damage to breakable objects.");
        MinatoFlashForce = c.Bind("MinatoFlashRasengan", "KnockbackForce", 16f, "How hard the shockwave throws everything.");
        // Secret entries are bools defaulting to true. Per the description, they only hide the
        // spell from the list; the voice phrase above still casts it.
        MinatoFlashSecret = c.Bind("MinatoFlashRasengan", "Secret", true,
            "Hide Flash Rasengan from the wand's spell list (it still works by voice).");
    }

    /// <summary>
    /// Binds the Mob Wand: five phrases with two alternatives each, then one section per spell in
    /// the same order as the phrases.
    /// </summary>
    private static void BindMob(ConfigFile c)
    {
        MobWandName = c.Bind("MobWand", "WandName", "Mob Wand",
            "Name shown in the shop and when holding the wand.");
        MobCrushPhrase = c.Bind("Incantations", "MobPsychicCrush", "PSYCHIC CRUSH | CRUSH IT",
            "Mob Wand. Say 'psychic crush'. Separate alternatives with |. Restart the game after changing.");
        MobPushPhrase = c.Bind("Incantations", "MobPsychicPush", "PSYCHIC PUSH | PSYCHIC SHOVE",
            "Mob Wand. Say 'psychic push'. Restart the game after changing.");
        MobLevitatePhrase = c.Bind("Incantations", "MobLevitate", "LEVITATE | FLOAT UP",
            "Mob Wand. Say 'levitate'. Restart the game after changing.");
        MobBarrierPhrase = c.Bind("Incantations", "MobBarrier", "BARRIER | PSYCHIC BARRIER",
            "Mob Wand. Say 'barrier'. Restart the game after changing.");
        // The secret spell's phrase is bound with the others; whether it is hidden is set by
        // MobHundredSecret at the end of the method, not here.
        MobHundredPhrase = c.Bind("Incantations", "MobHundredPercent", "ONE HUNDRED PERCENT | EXPLOSION OF EMOTION",
            "Secret Mob Wand spell. Say 'one hundred percent'. Restart the game after changing.");

        MobCrushCharges = c.Bind("MobPsychicCrush", "Charges", 2, "Max charges.");
        // By the description, a cast with nothing under the crosshair refunds the charge, so the
        // 25-second recharge is only spent on a real target.
        MobCrushRecharge = c.Bind("MobPsychicCrush", "RechargeSeconds", 25f, "Seconds for each used charge to come back. Nothing under the crosshair gives the charge back.");
        MobCrushRange = c.Bind("MobPsychicCrush", "Range", 25f, "How far away the target can be (meters).");
        // A float in seconds: the time between grabbing the target and the damage entries below
        // landing.
        MobCrushDelay = c.Bind("MobPsychicCrush", "SqueezeSeconds", 1f, "How long the target is held and squeezed before the crush lands.");
        MobCrushEnemyDamage = c.Bind("MobPsychicCrush", "EnemyDamage", 90, "Damage to the monster when the crush lands.");
        MobCrushPlayerDamage = c.Bind("MobPsychicCrush", "PlayerDamage", 30, "Damage to another player when FriendlyFire is on.");
        MobCrushPropDamage = c.Bind("MobPsychicCrush", "PropDamage", 300, "Damage to a breakable object (crushes most).");

        MobPushCharges = c.Bind("MobPsychicPush", "Charges", 2, "Max charges.");
        MobPushRecharge = c.Bind("MobPsychicPush", "RechargeSeconds", 18f, "Seconds for each used charge to come back.");
        MobPushRange = c.Bind("MobPsychicPush", "Range", 9f, "How far in front of you the push reaches (meters).");
        // This is measured on each side of the aim line, so the default 70 gives a 140-degree cone
        // out to the 9-meter Range.
        MobPushAngle = c.Bind("MobPsychicPush", "WidthDegrees", 70f, "How wide the push is (degrees either side of where you aim).");
        MobPushForce = c.Bind("MobPsychicPush", "Force", 32f, "How hard everything is shoved away.");
        MobPushEnemyDamage = c.Bind("MobPsychicPush", "EnemyDamage", 20, "Damage to each monster pushed.");
        // Per the description, with FriendlyFire off other players are neither pushed nor hurt, so
        // this damage and the force both pass them by.
        MobPushPlayerDamage = c.Bind("MobPsychicPush", "PlayerDamage", 5, "Damage to other players pushed when FriendlyFire is on (they're only pushed with it on).");
        MobPushPropDamage = c.Bind("MobPsychicPush", "PropDamage", 20, "Damage to breakable objects pushed.");
        // Counted from landing, so a pushed monster is out of action for its flight plus these 1.5
        // seconds.
        MobPushStunSeconds = c.Bind("MobPsychicPush", "StunSeconds", 1.5f, "How long pushed monsters are held after landing.");

        MobLevitateCharges = c.Bind("MobLevitate", "Charges", 1, "Max charges.");
        MobLevitateRecharge = c.Bind("MobLevitate", "RechargeSeconds", 75f, "Seconds for the charge to come back.");
        // Seconds, Speed and ClimbSpeed are all floats. Speed moves the caster along the look
        // direction, while ClimbSpeed applies only while jump or crouch is held.
        MobLevitateSeconds = c.Bind("MobLevitate", "Seconds", 15f, "How long you float. Fly where you look; jump climbs, crouch dives.");
        MobLevitateSpeed = c.Bind("MobLevitate", "Speed", 8f, "Floating speed (meters per second).");
        MobLevitateClimb = c.Bind("MobLevitate", "ClimbSpeed", 6f, "Up/down speed while holding jump or crouch (meters per second).");

        MobBarrierCharges = c.Bind("MobBarrier", "Charges", 1, "Max charges.");
        MobBarrierRecharge = c.Bind("MobBarrier", "RechargeSeconds", 60f, "Seconds for the charge to come back.");
        MobBarrierSeconds = c.Bind("MobBarrier", "Seconds", 5f, "How long the barriers block every attack.");
        // Radius decides which teammates share the barrier, measured from the caster.
        MobBarrierRadius = c.Bind("MobBarrier", "Radius", 8f, "Teammates within this distance of you get a barrier too (meters).");

        MobHundredCharges = c.Bind("MobHundredPercent", "Charges", 1, "Max charges.");
        MobHundredRecharge = c.Bind("MobHundredPercent", "RechargeSeconds", 160f, "Seconds for the charge to come back.");
        // During these 1.5 seconds the caster can't be hurt, per the description; the blast set by
        // the values below follows once they pass.
        MobHundredCharge = c.Bind("MobHundredPercent", "ChargeSeconds", 1.5f, "How long the power builds before it explodes (you can't be hurt meanwhile).");
        MobHundredRadius = c.Bind("MobHundredPercent", "Radius", 14f, "Size of the explosion (meters).");
        MobHundredEnemyDamage = c.Bind("MobHundredPercent", "EnemyDamage", 130, "Damage to every monster caught in it.");
        MobHundredPlayerDamage = c.Bind("MobHundredPercent", "PlayerDamage", 40, "Damage to other players caught in it when FriendlyFire is on (never you).");
        MobHundredPropDamage = c.Bind("MobHundredPercent", "PropDamage", 300, "Damage to objects caught in it.");
        MobHundredForce = c.Bind("MobHundredPercent", "Force", 40f, "How hard everything is thrown.");
        // The description calls the spell ??? 100%, not by its section name.
        MobHundredSecret = c.Bind("MobHundredPercent", "Secret", true,
            "Hide ??? 100% from the wand's spell list (it still works by voice).");
    }

    /// <summary>
    /// Binds the Muichiro Wand, whose spells are tuned mostly by radii, durations and per-cut or
    /// per-strike damage.
    /// </summary>
    private static void BindMuichiro(ConfigFile c)
    {
        MuichiroWandName = c.Bind("MuichiroWand", "WandName", "Muichiro Wand",
            "Name shown in the shop and when holding the wand.");
        MuichiroSeaPhrase = c.Bind("Incantations", "MuichiroSeaOfClouds", "SEA OF CLOUDS | CLOUD SEA",
            "Muichiro Wand. Say 'sea of clouds'. Separate alternatives with |. Restart the game after changing.");
        MuichiroFlowPhrase = c.Bind("Incantations", "MuichiroShiftingFlow", "SHIFTING FLOW | SHIFTING SLASH",
            "Muichiro Wand. Say 'shifting flow'. Restart the game after changing.");
        MuichiroMistPhrase = c.Bind("Incantations", "MuichiroLingeringMist", "LINGERING MIST | MIST TRAP",
            "Muichiro Wand. Say 'lingering mist'. Restart the game after changing.");
        MuichiroCloakPhrase = c.Bind("Incantations", "MuichiroMistCloak", "MIST CLOAK | MIST VEIL",
            "Muichiro Wand. Say 'mist cloak'. Restart the game after changing.");
        MuichiroCloudsPhrase = c.Bind("Incantations", "MuichiroObscuringClouds", "OBSCURING CLOUDS | THICK FOG",
            "Secret Muichiro Wand spell. Say 'obscuring clouds'. Restart the game after changing.");

        MuichiroSeaCharges = c.Bind("MuichiroSeaOfClouds", "Charges", 2, "Max charges.");
        MuichiroSeaRecharge = c.Bind("MuichiroSeaOfClouds", "RechargeSeconds", 22f, "Seconds for each used charge to come back.");
        // By the description, the haze forms on the first monster, player or wall along the aim
        // within 15 meters, so it can form short of the full range.
        MuichiroSeaRange = c.Bind("MuichiroSeaOfClouds", "Range", 15f, "How far away the haze can form (meters); it forms on the first monster, player or wall in your aim.");
        MuichiroSeaRadius = c.Bind("MuichiroSeaOfClouds", "Radius", 3.5f, "Size of the haze (meters).");
        // Cuts is an int and SecondsBetweenCuts a float. With defaults, a monster that stays
        // inside for all five cuts takes 5 × 22 = 110 damage.
        MuichiroSeaCuts = c.Bind("MuichiroSeaOfClouds", "Cuts", 5, "How many times the haze slashes everything in it.");
        MuichiroSeaCutEvery = c.Bind("MuichiroSeaOfClouds", "SecondsBetweenCuts", 0.3f, "Time between cuts.");
        MuichiroSeaEnemyDamage = c.Bind("MuichiroSeaOfClouds", "EnemyDamagePerCut", 22, "Damage to each monster in the haze, per cut.");
        MuichiroSeaPlayerDamage = c.Bind("MuichiroSeaOfClouds", "PlayerDamagePerCut", 8, "Damage to other players in the haze per cut, when FriendlyFire is on (never you).");
        MuichiroSeaPropDamage = c.Bind("MuichiroSeaOfClouds", "PropDamagePerCut", 60, "Damage to breakable objects in the haze, per cut.");
        MuichiroSeaForce = c.Bind("MuichiroSeaOfClouds", "Force", 4f, "How hard each cut jostles what it hits.");

        MuichiroFlowCharges = c.Bind("MuichiroShiftingFlow", "Charges", 3, "Max charges.");
        MuichiroFlowRecharge = c.Bind("MuichiroShiftingFlow", "RechargeSeconds", 15f, "Seconds for each used charge to come back.");
        MuichiroFlowReach = c.Bind("MuichiroShiftingFlow", "Reach", 4.5f, "How far the low sweep reaches (meters).");
        // ArcDegrees is the full width, unlike MobPsychicPush's WidthDegrees, which counts each
        // side; 150 here means 75 either side of the caster's facing.
        MuichiroFlowArc = c.Bind("MuichiroShiftingFlow", "ArcDegrees", 150f, "How wide the sweep is in front of you (degrees).");
        MuichiroFlowEnemyDamage = c.Bind("MuichiroShiftingFlow", "EnemyDamage", 55, "Damage to each monster in the sweep.");
        MuichiroFlowPlayerDamage = c.Bind("MuichiroShiftingFlow", "PlayerDamage", 20, "Damage to other players in the sweep when FriendlyFire is on (never you).");
        MuichiroFlowPropDamage = c.Bind("MuichiroShiftingFlow", "PropDamage", 120, "Damage to breakable objects in the sweep.");
        MuichiroFlowForce = c.Bind("MuichiroShiftingFlow", "Force", 10f, "How hard the sweep throws what it hits.");
        // Zero turns the knockdown off; the damage and force above still apply.
        MuichiroFlowKnockdownSeconds = c.Bind("MuichiroShiftingFlow", "KnockdownSeconds", 1.5f, "How long swept monsters stay down (can't move or attack). 0 = no knockdown.");

        MuichiroMistCharges = c.Bind("MuichiroLingeringMist", "Charges", 1, "Max charges.");
        MuichiroMistRecharge = c.Bind("MuichiroLingeringMist", "RechargeSeconds", 35f, "Seconds for the charge to come back.");
        MuichiroMistRange = c.Bind("MuichiroLingeringMist", "Range", 20f, "How far away the mist can settle (meters).");
        MuichiroMistRadius = c.Bind("MuichiroLingeringMist", "Radius", 6f, "Size of the mist (meters).");
        // Seconds covers both how long the mist lasts and, per the description, how long monsters
        // caught in it are blinded and held.
        MuichiroMistSeconds = c.Bind("MuichiroLingeringMist", "Seconds", 8f, "How long the mist lingers. Monsters inside lose their sight and stand lost (can't move or attack).");

        MuichiroCloakCharges = c.Bind("MuichiroMistCloak", "Charges", 1, "Max charges.");
        MuichiroCloakRecharge = c.Bind("MuichiroMistCloak", "RechargeSeconds", 75f, "Seconds for the charge to come back.");
        // Unlike the damage spells, this one counts the caster: every player within 12 meters,
        // caster included, is cloaked.
        MuichiroCloakRadius = c.Bind("MuichiroMistCloak", "Radius", 12f, "Every player within this distance of you (you included) is cloaked (meters).");
        MuichiroCloakSeconds = c.Bind("MuichiroMistCloak", "Seconds", 12f, "How long monsters lose track of the cloaked players.");

        MuichiroCloudsCharges = c.Bind("MuichiroObscuringClouds", "Charges", 1, "Max charges.");
        MuichiroCloudsRecharge = c.Bind("MuichiroObscuringClouds", "RechargeSeconds", 150f, "Seconds for the charge to come back.");
        MuichiroCloudsRadius = c.Bind("MuichiroObscuringClouds", "Radius", 15f, "Size of the fog bank around where you cast it (meters).");
        MuichiroCloudsSeconds = c.Bind("MuichiroObscuringClouds", "Seconds", 12f, "How long the fog lasts. You vanish from sight and monsters lose track of you.");
        // With defaults, a strike every 0.8 seconds across 12 seconds of fog allows up to 15
        // strikes of 40 damage each.
        MuichiroCloudsStrikeEvery = c.Bind("MuichiroObscuringClouds", "SecondsBetweenStrikes", 0.8f, "How often a cut strikes out of the fog at a monster inside it.");
        MuichiroCloudsEnemyDamage = c.Bind("MuichiroObscuringClouds", "EnemyDamage", 40, "Damage of each strike out of the fog.");
        MuichiroCloudsSecret = c.Bind("MuichiroObscuringClouds", "Secret", true,
            "Hide Obscuring Clouds from the wand's spell list (it still works by voice).");
    }

    /// <summary>
    /// Binds the Wand Who Shall Not Be Named, several of whose phrases are spelled the way the
    /// speech dictionary hears them, then its six spells; three of those get a Secret flag.
    /// </summary>
    private static void BindNameless(ConfigFile c)
    {
        NamelessWandName = c.Bind("NamelessWand", "WandName", "Wand Who Shall Not Be Named",
            "Name shown in the shop and when holding the wand.");
        NamelessShatterPhrase = c.Bind("Incantations", "NamelessShatter", "SHATTER | SHATTER GLASS",
            "Wand Who Shall Not Be Named. Say 'shatter'. Separate alternatives with |. Restart the game after changing.");
        // Per the description, saying the phrase again ends the scouting early, so the same entry
        // both starts and stops the spell.
        NamelessNaginiPhrase = c.Bind("Incantations", "NamelessNagini", "NAH GINI | NAH JEANNIE | NAH GINNY",
            "Wand Who Shall Not Be Named. Say 'nagini' ('nagini' isn't in the speech dictionary, so it's heard as NAH GINI). Say it again to come back early. Restart the game after changing.");
        NamelessImperioPhrase = c.Bind("Incantations", "NamelessImperio", "IMPERIO | IMP PERRY OH",
            "Wand Who Shall Not Be Named. Say 'imperio'. Restart the game after changing.");
        NamelessHorcruxPhrase = c.Bind("Incantations", "NamelessHorcrux", "HORCRUX | HOR CRUX",
            "Secret Wand Who Shall Not Be Named spell. Say 'horcrux'. Restart the game after changing.");
        NamelessCrucioPhrase = c.Bind("Incantations", "NamelessCrucio", "CREW SEE OH | CRUISE SEE OH | CREW SHE OH",
            "Secret Wand Who Shall Not Be Named spell. Say 'crucio' ('crucio' isn't in the speech dictionary, so it's heard as CREW SEE OH). Say it again to stop. Restart the game after changing.");
        // There is a single alternative here; with no | there is one spelling to match.
        NamelessAvadaPhrase = c.Bind("Incantations", "NamelessAvadaKedavra", "AVADA CADAVER",
            "Secret Wand Who Shall Not Be Named spell. Saying 'avada kedavra' is heard as AVADA CADAVER. Restart the game after changing.");

        NamelessShatterCharges = c.Bind("NamelessShatter", "Charges", 1, "Max charges.");
        NamelessShatterRecharge = c.Bind("NamelessShatter", "RechargeSeconds", 45f,
            "Seconds for the charge to come back. Nothing fragile around gives it back.");
        // Per the description, the radius applies only outside a dungeon room or when the room
        // can't be told; inside a room, the room itself sets the limit.
        NamelessShatterRadius = c.Bind("NamelessShatter", "Radius", 15f,
            "Fragile objects in the room you're in break; outside a dungeon room (or if the room can't be told), everything fragile this close does (meters).");
        // An object counts as fragile if it breaks in one hit or its health is at most this value;
        // with the default, health of exactly 60 still counts.
        NamelessShatterFragileHealth = c.Bind("NamelessShatter", "FragileHealth", 60,
            "Objects that break in one hit, or have at most this much health, count as fragile (glass, pots, bottles...).");
        NamelessShatterMaxObjects = c.Bind("NamelessShatter", "MaxObjects", 40, "Most objects broken at once.");
        NamelessShatterShardRange = c.Bind("NamelessShatter", "ShardRange", 8f, "Shards from each broken object fly at monsters this close to it (meters).");
        NamelessShatterShardDamage = c.Bind("NamelessShatter", "ShardDamage", 12, "Damage each object's shards do to a monster.");
        // Together with ShardDamage, this caps one cast's shard damage to a single monster: with
        // defaults, 4 × 12 = 48.
        NamelessShatterMaxHitsPerMonster = c.Bind("NamelessShatter", "MaxHitsPerMonster", 4, "Most shard hits one monster takes from one cast.");
        // Two switches must both be on for valuables to break: this one and the General section's
        // SpellsBreakValuables. By the description, only the host's settings count.
        NamelessShatterBreakValuables = c.Bind("NamelessShatter", "BreakValuables", false,
            "Host only. Let Shatter break fragile valuables (loot) too. Only works when General SpellsBreakValuables is also on.");

        NamelessNaginiCharges = c.Bind("NamelessNagini", "Charges", 1, "Max charges.");
        NamelessNaginiRecharge = c.Bind("NamelessNagini", "RechargeSeconds", 40f, "Seconds for the charge to come back. Nowhere to slither gives it back.");
        // Range is used twice: as the search distance for the nearest reachable monster, and as
        // how far the snake slithers along the aim when there is none.
        NamelessNaginiRange = c.Bind("NamelessNagini", "Range", 40f, "The snake goes for the nearest monster it can reach within this distance; with none, it slithers this far the way you aim (meters).");
        NamelessNaginiSpeed = c.Bind("NamelessNagini", "Speed", 5f, "How fast the snake slithers (meters per second).");
        // At the default 5 meters per second, covering the 40-meter Range takes 8 seconds, within
        // the 12-second limit.
        NamelessNaginiSeconds = c.Bind("NamelessNagini", "MaxSeconds", 12f, "Longest the snake scouts before you snap back.");
        NamelessNaginiBiteDamage = c.Bind("NamelessNagini", "BiteDamage", 30, "Damage of the bite to the first monster the snake reaches (also stuns).");
        // With defaults, the 30-damage bite plus 4 poison per second over 6 seconds comes to 54
        // damage in all.
        NamelessNaginiPoisonDamage = c.Bind("NamelessNagini", "PoisonDamage", 4, "Poison damage every second after the bite.");
        NamelessNaginiPoisonSeconds = c.Bind("NamelessNagini", "PoisonSeconds", 6f, "How long the poison lasts.");

        NamelessImperioCharges = c.Bind("NamelessImperio", "Charges", 1, "Max charges.");
        NamelessImperioRecharge = c.Bind("NamelessImperio", "RechargeSeconds", 90f, "Seconds for the charge to come back. No monster that can be taken over gives it back.");
        NamelessImperioRange = c.Bind("NamelessImperio", "Range", 25f, "How far away the monster can be (meters).");
        // Per the description, Shift or crouch ends control early, and so does a hit to the
        // caster's own body.
        NamelessImperioSeconds = c.Bind("NamelessImperio", "Seconds", 30f,
            "How long you control it. Shift (or crouch) lets go early; so does your body being hit.");

        // Horcrux binds only charges, recharge and Secret; no other tuning numbers are bound for
        // it.
        NamelessHorcruxCharges = c.Bind("NamelessHorcrux", "Charges", 1, "Max charges.");
        NamelessHorcruxRecharge = c.Bind("NamelessHorcrux", "RechargeSeconds", 120f, "Seconds for the charge to come back.");
        NamelessHorcruxSecret = c.Bind("NamelessHorcrux", "Secret", true,
            "Hide Horcrux from the wand's spell list (it still works by voice).");

        NamelessCrucioCharges = c.Bind("NamelessCrucio", "Charges", 1, "Max charges.");
        NamelessCrucioRecharge = c.Bind("NamelessCrucio", "RechargeSeconds", 30f, "Seconds for the charge to come back. No monster under the crosshair gives it back.");
        // The beam's break distance is derived from this value: the default 20 puts it at 1.5 × 20
        // = 30 meters.
        NamelessCrucioRange = c.Bind("NamelessCrucio", "Range", 20f, "How far away the monster can be (meters). The beam breaks if it gets 1.5 times this far or goes out of sight for a second.");
        NamelessCrucioSeconds = c.Bind("NamelessCrucio", "Seconds", 6f, "Longest the beam lasts. You can't move while it does; say it again to stop early.");
        // Six seconds at one hit every 0.5 seconds gives up to 12 hits of 9, 108 damage, if the
        // beam runs its full length.
        NamelessCrucioInterval = c.Bind("NamelessCrucio", "SecondsBetweenHits", 0.5f, "How often the beam hurts the monster (each hit also makes it flinch).");
        NamelessCrucioDamage = c.Bind("NamelessCrucio", "Damage", 9, "Damage of each hit.");
        NamelessCrucioSecret = c.Bind("NamelessCrucio", "Secret", true,
            "Hide Crucio from the wand's spell list (it still works by voice).");

        NamelessAvadaCharges = c.Bind("NamelessAvadaKedavra", "Charges", 1, "Max charges.");
        NamelessAvadaRecharge = c.Bind("NamelessAvadaKedavra", "RechargeSeconds", 180f, "Seconds for the charge to come back.");
        // The curse kills or breaks outright, so no damage value is bound, only reach, charges,
        // recharge and Secret.
        NamelessAvadaRange = c.Bind("NamelessAvadaKedavra", "Range", 40f, "How far the curse reaches (meters). Kills the monster (or breaks the object) under the crosshair; other players only with FriendlyFire on.");
        NamelessAvadaSecret = c.Bind("NamelessAvadaKedavra", "Secret", true,
            "Hide Avada Kedavra from the wand's spell list (it still works by voice).");
    }
}
