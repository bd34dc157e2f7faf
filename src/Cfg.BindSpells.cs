/*
 * Registers the per-spell settings of five wands in a BepInEx ConfigFile and stores each returned
 * ConfigEntry in a static field of the partial Cfg class. Each Bind call takes a section, a key, a
 * default and a description. BepInEx returns the value already saved under that section and key,
 * or the default when nothing is saved, and writes the description into the config file. Every
 * method follows the same order: the wand's display name, then its voice phrases in the shared
 * Incantations section, then one section per spell with charges, recharge time and the spell's own
 * tuning. The type of each default literal sets the type of its entry.
 */
using System;
using BepInEx;
using BepInEx.Configuration;

namespace JujutsuWand {
internal static partial class Cfg {
    /// <summary>
    /// Binds the four Deidara wand spells: C1, ClayBird, C3 and C0. Unlike the other four methods
    /// in this file, it binds no Secret flag, so none of these spells has a setting here to hide it
    /// from the spell list.
    /// </summary>
    private static void BindDeidara(ConfigFile c) {
        // The section and key strings together identify a saved value. If either string is
        // renamed, BepInEx treats it as a new entry that starts at its default, and the value
        // saved under the old name is no longer read here.
        DeidaraWandName = c.Bind("DeidaraWand", "WandName", "Deidara Wand", "Name shown in the shop and when holding the wand.");

        // All five methods put their incantations in one "Incantations" section, so every key in
        // it must be different across the whole file; reusing a section and key would bind the
        // same entry twice. The defaults spell out the sound, because the description says 'C1' is
        // heard as 'see one'.
        C1Phrase        = c.Bind("Incantations", "C1", "SEE ONE", "Deidara Wand. Say 'C1' (it's heard as 'see one'). Separate alternatives with |. Restart the game after changing.");
        ClayBirdPhrase  = c.Bind("Incantations", "ClayBird", "CLAY BIRD", "Deidara Wand. Say 'clay bird'. Restart the game after changing.");
        C3Phrase        = c.Bind("Incantations", "C3", "SEE THREE", "Deidara Wand. Say 'C3' (it's heard as 'see three'). Restart the game after changing.");
        C0Phrase        = c.Bind("Incantations", "C0", "SEE ZERO", "Deidara Wand. Say 'C0' (it's heard as 'see zero'). Restart the game after changing.");

        // An int literal such as 3 binds an integer entry, and a literal with an f suffix such as
        // 15f binds a float entry. Changing 15f to 15 would change the entry's type, and that type
        // has to match the field it is stored in.
        C1Charges      = c.Bind("C1", "Charges", 3, "Max charges.");
        C1Recharge     = c.Bind("C1", "RechargeSeconds", 15f, "Seconds for each used charge to come back.");
        // The description gives 1-10 as the range, but this Bind call passes no AcceptableValue
        // constraint, so the call itself does not limit the number a user saves.
        C1Bombs        = c.Bind("C1", "Creatures", 5, "How many little clay birds and spiders you throw (1-10).");
        C1Range        = c.Bind("C1", "Range", 25f, "They go after monsters (or, with no monsters around, breakable objects) within this distance of you (meters).");
        C1Speed        = c.Bind("C1", "Speed", 9f, "How fast they move (meters per second).");
        // FuseSeconds times Speed gives how far a creature can travel before it explodes. At the
        // defaults, 9 m/s times 6 s is 54 m, more than twice the 25 m targeting Range.
        C1MaxSeconds   = c.Bind("C1", "FuseSeconds", 6f, "Each one explodes after this long even if it hasn't reached anything.");
        C1BlastRadius  = c.Bind("C1", "BlastRadius", 2.5f, "Size of each explosion (meters).");
        C1EnemyDamage  = c.Bind("C1", "EnemyDamage", 35, "Damage to monsters in each explosion.");
        // Damage is split three ways: monsters, other players and breakable objects. According to
        // the description, the player value matters only when FriendlyFire is on, and it never
        // applies to the caster.
        C1PlayerDamage = c.Bind("C1", "PlayerDamage", 15, "Damage to other players in each explosion when FriendlyFire is on (never you).");
        C1PropDamage   = c.Bind("C1", "PropDamage", 60, "Damage to breakable objects in each explosion.");

        // ClayBird has one charge and a 90 s recharge against a 60 s ride, so at the defaults the
        // recharge is half again as long as a full ride.
        ClayBirdCharges       = c.Bind("ClayBird", "Charges", 1, "Max charges.");
        ClayBirdRecharge      = c.Bind("ClayBird", "RechargeSeconds", 90f, "Seconds for the charge to come back.");
        // Speed across and speed up or down are separate keys: 12 m/s horizontally and 7 m/s for
        // jump and crouch at the defaults.
        ClayBirdDuration      = c.Bind("ClayBird", "DurationSeconds", 60f, "How long you can ride the clay bird.");
        ClayBirdSpeed         = c.Bind("ClayBird", "FlySpeed", 12f, "Flying speed (meters per second).");
        ClayBirdClimb         = c.Bind("ClayBird", "ClimbSpeed", 7f, "How fast jump/crouch take you up and down (meters per second).");
        // A bool default binds a bool entry, which appears as true or false in the config file.
        ClayBirdThirdPerson   = c.Bind("ClayBird", "ThirdPersonCamera", true, "Switch to the third-person camera while riding, so you can see the bird under you.");

        // C3 drops one statue that can land up to 40 m away and falls for 1.2 s. Its 9 m blast
        // does 150 damage to monsters, over four times C1's 35 per explosion.
        C3Charges     = c.Bind("C3", "Charges", 1, "Max charges.");
        C3Recharge    = c.Bind("C3", "RechargeSeconds", 60f, "Seconds for the charge to come back.");
        C3Range       = c.Bind("C3", "Range", 40f, "How far away the statue can land (meters).");
        C3FallSeconds = c.Bind("C3", "FallSeconds", 1.2f, "How long the statue takes to fall before it explodes.");
        C3BlastRadius = c.Bind("C3", "BlastRadius", 9f, "Size of the explosion (meters).");
        C3EnemyDamage = c.Bind("C3", "EnemyDamage", 150, "Damage to monsters in the explosion.");
        C3PlayerDamage = c.Bind("C3", "PlayerDamage", 40, "Damage to other players in the explosion when FriendlyFire is on (never you).");
        C3PropDamage  = c.Bind("C3", "PropDamage", 200, "Damage to breakable objects in the explosion.");

        // C0 has the longest recharge in this file, 300 s or five minutes, and the largest blast
        // radius in this method, 25 m.
        C0Charges       = c.Bind("C0", "Charges", 1, "Max charges.");
        C0Recharge      = c.Bind("C0", "RechargeSeconds", 300f, "Seconds for the charge to come back.");
        // According to the descriptions, ChargeSeconds and VanishedSeconds happen one after the
        // other: 2 s of cracks, then the blast, then 1.5 s gone. That makes 3.5 s from casting to
        // re-forming at the defaults.
        C0ChargeSeconds = c.Bind("C0", "ChargeSeconds", 2f, "How long the cracks spread over your body before the blast.");
        C0HiddenSeconds = c.Bind("C0", "VanishedSeconds", 1.5f, "How long you're gone after the blast before you re-form.");
        C0BlastRadius   = c.Bind("C0", "BlastRadius", 25f, "Size of the blast (meters).");
        C0EnemyDamage   = c.Bind("C0", "EnemyDamage", 400, "Damage to monsters in the blast.");
        C0PlayerDamage  = c.Bind("C0", "PlayerDamage", 60, "Damage to other players in the blast when FriendlyFire is on. You're never hurt.");
        C0PropDamage    = c.Bind("C0", "PropDamage", 500, "Damage to breakable objects in the blast.");
    }

    /// <summary>
    /// Binds the five Deku wand spells. The fifth, One Hundred Percent, gets a Secret flag at the
    /// end of the method.
    /// </summary>
    private static void BindDeku(ConfigFile c) {
        DekuWandName = c.Bind("DekuWand", "WandName", "Deku Wand", "Name shown in the shop and when holding the wand.");

        // Each default lists two alternatives separated by '|', the separator the description
        // tells users to use. Like every phrase description here, it says a change needs a game
        // restart.
        DekuDetroitPhrase = c.Bind("Incantations", "DekuDetroitSmash", "DETROIT SMASH | DETROIT PUNCH", "Deku Wand. Say 'detroit smash'. Separate alternatives with |. Restart the game after changing.");
        DekuDelawarePhrase = c.Bind("Incantations", "DekuDelawareSmash", "DELAWARE SMASH | FINGER FLICK", "Deku Wand. Say 'delaware smash'. Restart the game after changing.");
        DekuCowlPhrase = c.Bind("Incantations", "DekuFullCowl", "FULL COWL | FULL COWLING", "Deku Wand. Say 'full cowl'. Restart the game after changing.");
        DekuWhipPhrase = c.Bind("Incantations", "DekuBlackwhip", "BLACK WHIP | DARK WHIP", "Deku Wand. Say 'black whip'. Restart the game after changing.");
        DekuHundredPhrase = c.Bind("Incantations", "DekuHundredPercent", "ONE HUNDRED PERCENT | FULL POWER PUNCH", "Secret Deku Wand spell. Say 'one hundred percent'. Restart the game after changing.");

        // Detroit Smash is a short forward blast: Reach is its length and Width its breadth, 6 m
        // by 1.6 m at the defaults. Force is a float, while the damage keys next to it are ints.
        DekuDetroitCharges      = c.Bind("DekuDetroitSmash", "Charges", 2, "Max charges.");
        DekuDetroitRecharge     = c.Bind("DekuDetroitSmash", "RechargeSeconds", 20f, "Seconds for each used charge to come back.");
        DekuDetroitReach        = c.Bind("DekuDetroitSmash", "Reach", 6f, "How far the punch's blast carries in front of you (meters).");
        DekuDetroitWidth        = c.Bind("DekuDetroitSmash", "Width", 1.6f, "How wide the blast is (meters).");
        DekuDetroitEnemyDamage  = c.Bind("DekuDetroitSmash", "EnemyDamage", 80, "Damage to each monster in the blast (also stuns).");
        DekuDetroitPlayerDamage = c.Bind("DekuDetroitSmash", "PlayerDamage", 25, "Damage to other players in the blast when FriendlyFire is on.");
        DekuDetroitPropDamage   = c.Bind("DekuDetroitSmash", "PropDamage", 250, "Damage to breakable objects in the blast.");
        DekuDetroitForce        = c.Bind("DekuDetroitSmash", "Force", 30f, "How hard the blast throws what it hits.");

        // Delaware Smash trades damage for shove. It does only 25 damage to monsters but has a
        // Force of 50; in this method only One Hundred Percent's 60 is higher.
        DekuDelawareCharges      = c.Bind("DekuDelawareSmash", "Charges", 3, "Max charges.");
        DekuDelawareRecharge     = c.Bind("DekuDelawareSmash", "RechargeSeconds", 15f, "Seconds for each used charge to come back.");
        DekuDelawareRange        = c.Bind("DekuDelawareSmash", "Range", 16f, "How far the air blast flies (meters).");
        DekuDelawareRadius       = c.Bind("DekuDelawareSmash", "Radius", 1.8f, "How big the air blast is (meters).");
        DekuDelawareEnemyDamage  = c.Bind("DekuDelawareSmash", "EnemyDamage", 25, "Damage to each monster it hits (it's mostly a shove, and stuns).");
        DekuDelawarePlayerDamage = c.Bind("DekuDelawareSmash", "PlayerDamage", 5, "Damage to other players it hits when FriendlyFire is on.");
        DekuDelawarePropDamage   = c.Bind("DekuDelawareSmash", "PropDamage", 80, "Damage to breakable objects it hits.");
        DekuDelawareForce        = c.Bind("DekuDelawareSmash", "Force", 50f, "How hard it blasts monsters and objects back.");

        // Full Cowl is a timed buff rather than an attack, so it has no damage keys: one charge,
        // 20 s of effect and a 60 s recharge.
        DekuCowlCharges    = c.Bind("DekuFullCowl", "Charges", 1, "Max charges.");
        DekuCowlRecharge   = c.Bind("DekuFullCowl", "RechargeSeconds", 60f, "Seconds for the charge to come back.");
        DekuCowlSeconds    = c.Bind("DekuFullCowl", "Seconds", 20f, "How long Full Cowl lasts.");
        // According to the description, the value multiplies movement speed: 1.5 is 50% faster,
        // and 1.0 leaves speed unchanged.
        DekuCowlSpeed      = c.Bind("DekuFullCowl", "SpeedMultiplier", 1.5f, "How much faster you move (1.5 = 50% faster).");
        // JumpBoost is added to each jump rather than multiplied, so 0 turns it off. At the
        // default, each jump gains an extra 3.5 m/s upward.
        DekuCowlJumpBoost  = c.Bind("DekuFullCowl", "JumpBoost", 3.5f, "Extra upward speed added to each jump (meters per second; 0 = normal jumps).");

        // The recharge description says a cast that finds nothing to grab gives its charge back,
        // so only casts that grab something use up a charge.
        DekuWhipCharges = c.Bind("DekuBlackwhip", "Charges", 2, "Max charges.");
        DekuWhipRecharge = c.Bind("DekuBlackwhip", "RechargeSeconds", 25f, "Seconds for each used charge to come back. Nothing to grab gives the charge back.");
        DekuWhipRange = c.Bind("DekuBlackwhip", "Range", 25f, "How far the tendrils reach (meters).");
        DekuWhipSpeed = c.Bind("DekuBlackwhip", "PullSpeed", 22f, "How fast they pull you (meters per second).");

        // One Hundred Percent is the costliest Deku spell at the defaults: a 150 s recharge, 40
        // health, and a 20 m by 2.5 m blast that walls cut short.
        DekuHundredCharges      = c.Bind("DekuHundredPercent", "Charges", 1, "Max charges.");
        DekuHundredRecharge     = c.Bind("DekuHundredPercent", "RechargeSeconds", 150f, "Seconds for the charge to come back.");
        // The description says the cost never takes the last point of health, so a player at 30
        // health would end at 1 instead of -10.
        DekuHundredHealthCost   = c.Bind("DekuHundredPercent", "HealthCost", 40, "Health it costs you (it never takes your last point).");
        DekuHundredLength       = c.Bind("DekuHundredPercent", "Length", 20f, "How far down the corridor the punch's blast reaches (meters; walls stop it).");
        DekuHundredWidth        = c.Bind("DekuHundredPercent", "Width", 2.5f, "How wide the blast is (meters).");
        DekuHundredEnemyDamage  = c.Bind("DekuHundredPercent", "EnemyDamage", 150, "Damage to each monster in the blast (also stuns).");
        DekuHundredPlayerDamage = c.Bind("DekuHundredPercent", "PlayerDamage", 40, "Damage to other players in the blast when FriendlyFire is on.");
        DekuHundredPropDamage   = c.Bind("DekuHundredPercent", "PropDamage", 400, "Damage to breakable objects in the blast.");
        DekuHundredForce        = c.Bind("DekuHundredPercent", "Force", 60f, "How hard the blast throws what it hits.");
        // Secret only hides the spell from the list. According to the description, the phrase
        // bound above still casts it by voice.
        DekuHundredSecret       = c.Bind("DekuHundredPercent", "Secret", true, "Hide 100% Smash from the wand's spell list (it still works by voice).");
    }

    /// <summary>
    /// Binds the five Denji wand spells. The last one, Saw Devil, has a Secret flag.
    /// </summary>
    private static void BindDenji(ConfigFile c) {
        DenjiWandName = c.Bind("DenjiWand", "WandName", "Denji Wand", "Name shown in the shop and when holding the wand.");

        // The Saw Devil phrase description calls it the secret spell, which matches
        // DenjiFormSecret further down.
        DenjiSawPhrase = c.Bind("Incantations", "DenjiChainsawArms", "CHAINSAW | CHAIN SAW ARMS", "Denji Wand spell. Say 'chainsaw'. Separate alternatives with |. Restart the game after changing.");
        DenjiRevPhrase = c.Bind("Incantations", "DenjiRev", "REV IT UP | REV THE ENGINE", "Denji Wand spell. Say 'rev it up'. Separate alternatives with |. Restart the game after changing.");
        DenjiGrapplePhrase = c.Bind("Incantations", "DenjiChainGrapple", "CHAIN GRAPPLE | GRAPPLE", "Denji Wand spell. Say 'chain grapple'. Separate alternatives with |. Restart the game after changing.");
        DenjiDrinkPhrase = c.Bind("Incantations", "DenjiBloodDrink", "BLOOD DRINK | DRINK BLOOD", "Denji Wand spell. Say 'blood drink'. Separate alternatives with |. Restart the game after changing.");
        DenjiFormPhrase = c.Bind("Incantations", "DenjiSawDevil", "SAW DEVIL | FULL SAW FORM", "Secret Denji Wand spell. Say 'saw devil'. Separate alternatives with |. Restart the game after changing.");

        // Chainsaw Arms deals damage per tick, not per cast. The descriptions give 0.2 s ticks
        // over 1.6 s Seconds, which is up to 8 ticks, so at 14 damage a tick a monster held in the
        // cut for the whole run takes 112.
        DenjiSawCharges    = c.Bind("DenjiChainsawArms", "Charges", 2, "Max charges.");
        DenjiSawRecharge   = c.Bind("DenjiChainsawArms", "RechargeSeconds", 20f, "Seconds for each charge to come back.");
        DenjiSawSeconds    = c.Bind("DenjiChainsawArms", "Seconds", 1.6f, "How long the saws run.");
        DenjiSawReach      = c.Bind("DenjiChainsawArms", "Reach", 1.7f, "How far in front of you the saws cut (meters).");
        DenjiSawRadius     = c.Bind("DenjiChainsawArms", "Radius", 1.3f, "Width of the cut (meters).");
        DenjiSawEnemyDamage = c.Bind("DenjiChainsawArms", "EnemyDamage", 14, "Damage to monsters every 0.2 s while the saws chew into them.");
        DenjiSawPlayerDamage = c.Bind("DenjiChainsawArms", "PlayerDamage", 5, "Damage to other players every 0.2 s when FriendlyFire is on.");
        DenjiSawPropDamage = c.Bind("DenjiChainsawArms", "PropDamage", 30, "Damage to breakable objects every 0.2 s.");

        // Rev binds a single Damage key and no player or prop damage keys. It throws monsters with
        // Force 14 and then stuns them for 1.5 s.
        DenjiRevCharges     = c.Bind("DenjiRev", "Charges", 1, "Max charges.");
        DenjiRevRecharge    = c.Bind("DenjiRev", "RechargeSeconds", 30f, "Seconds for the charge to come back.");
        DenjiRevRadius      = c.Bind("DenjiRev", "Radius", 8f, "Monsters within this distance scatter (meters).");
        DenjiRevDamage      = c.Bind("DenjiRev", "Damage", 10, "Damage to each monster that's blasted away.");
        DenjiRevForce       = c.Bind("DenjiRev", "Force", 14f, "How hard monsters are thrown back.");
        DenjiRevStunSeconds = c.Bind("DenjiRev", "StunSeconds", 1.5f, "How long they stay stunned where they land.");

        // Grapple has one damage key. According to its description, a hooked monster takes 25
        // damage and the chain pulls you toward it at 22 m/s, which takes about 1.3 s from the
        // full 28 m range.
        DenjiGrappleCharges = c.Bind("DenjiChainGrapple", "Charges", 2, "Max charges.");
        DenjiGrappleRecharge = c.Bind("DenjiChainGrapple", "RechargeSeconds", 25f, "Seconds for each charge to come back.");
        DenjiGrappleRange = c.Bind("DenjiChainGrapple", "Range", 28f, "How far the chain reaches (meters).");
        DenjiGrappleSpeed = c.Bind("DenjiChainGrapple", "Speed", 22f, "How fast it pulls you (meters per second).");
        DenjiGrappleDamage = c.Bind("DenjiChainGrapple", "EnemyDamage", 25, "Damage when the chain hooks a monster (it pulls you to the monster).");

        // Blood Drink is the only Denji spell with no range, radius or damage keys: just charges,
        // recharge and a heal of 40.
        DenjiDrinkCharges  = c.Bind("DenjiBloodDrink", "Charges", 1, "Max charges.");
        DenjiDrinkRecharge = c.Bind("DenjiBloodDrink", "RechargeSeconds", 45f, "Seconds for the charge to come back.");
        DenjiDrinkHeal     = c.Bind("DenjiBloodDrink", "Heal", 40, "Health you get back.");

        // According to its descriptions, Saw Devil deals damage every 0.4 s, so a 20 s form gives
        // up to 50 ticks of 16 monster damage within 2.6 m.
        DenjiFormCharges    = c.Bind("DenjiSawDevil", "Charges", 1, "Max charges.");
        DenjiFormRecharge   = c.Bind("DenjiSawDevil", "RechargeSeconds", 150f, "Seconds for the charge to come back.");
        DenjiFormSeconds    = c.Bind("DenjiSawDevil", "Seconds", 20f, "How long the full chainsaw form lasts.");
        DenjiFormRadius     = c.Bind("DenjiSawDevil", "Radius", 2.6f, "Everything this close to you is shredded (meters).");
        DenjiFormEnemyDamage = c.Bind("DenjiSawDevil", "EnemyDamage", 16, "Damage to each monster near you every 0.4 s.");
        DenjiFormPropDamage = c.Bind("DenjiSawDevil", "PropDamage", 40, "Damage to breakable objects near you every 0.4 s.");
        DenjiFormSpeed      = c.Bind("DenjiSawDevil", "SpeedMultiplier", 1.3f, "How much faster you move.");
        // DamageTaken multiplies incoming damage: at 0.75, a 20-point hit lands as 15, and a value
        // of 1 leaves damage unchanged.
        DenjiFormDamageTaken = c.Bind("DenjiSawDevil", "DamageTaken", 0.75f, "Damage you take is multiplied by this (0.75 = 25% less).");
        DenjiFormSecret     = c.Bind("DenjiSawDevil", "Secret", true, "Hide Saw Devil from the wand's spell list (it still works by voice).");
    }

    /// <summary>
    /// Binds the five Ditto wand spells, then two wand-wide keys that govern copied spells.
    /// </summary>
    private static void BindDitto(ConfigFile c) {
        DittoWandName = c.Bind("DittoWand", "WandName", "Ditto Wand", "Name shown in the shop and when holding the wand.");

        // According to the description, saying the phrase again while transformed ends the
        // transformation early at no charge cost.
        DittoTransformPhrase = c.Bind("Incantations", "DittoTransform", "TRANSFORM | DITTO TRANSFORM", "Ditto Wand. Say 'transform'. Say it again to change back early (free). Separate alternatives with |. Restart the game after changing.");
        DittoSubstitutePhrase = c.Bind("Incantations", "DittoSubstitute", "SUBSTITUTE | MAKE A SUBSTITUTE", "Ditto Wand. Say 'substitute'. Restart the game after changing.");
        DittoMimicPhrase = c.Bind("Incantations", "DittoMimic", "MIMIC | COPY THAT SPELL", "Ditto Wand. Say 'mimic'. Restart the game after changing.");
        DittoMetronomePhrase = c.Bind("Incantations", "DittoMetronome", "METRONOME | FINGER WAG", "Ditto Wand. Say 'metronome'. Restart the game after changing.");
        DittoSketchPhrase    = c.Bind("Incantations", "DittoSketch", "SKETCH | SKETCH THAT", "Secret Ditto Wand spell. Say 'sketch'. Restart the game after changing.");

        // Transform lasts 20 s with a 60 s recharge. Its description says monsters ignore the
        // caster while it lasts.
        DittoTransformCharges  = c.Bind("DittoTransform", "Charges", 1, "Max charges.");
        DittoTransformRecharge = c.Bind("DittoTransform", "RechargeSeconds", 60f, "Seconds for the charge to come back.");
        DittoTransformSeconds  = c.Bind("DittoTransform", "Seconds", 20f, "How long you look like a monster. Monsters ignore you meanwhile.");

        // The substitute draws away monsters within 15 m of the copy, for 12 s at the defaults.
        DittoSubstituteCharges    = c.Bind("DittoSubstitute", "Charges", 1, "Max charges.");
        DittoSubstituteRecharge   = c.Bind("DittoSubstitute", "RechargeSeconds", 40f, "Seconds for the charge to come back.");
        DittoSubstituteSeconds    = c.Bind("DittoSubstitute", "Seconds", 12f, "How long the wobbly copy of you lasts.");
        DittoSubstituteLureRadius = c.Bind("DittoSubstitute", "LureRadius", 15f, "Monsters this close to the copy chase it instead of you (meters).");

        // Mimic and Sketch each have a distance and a time window: a spell can be copied only if
        // it was cast within Radius meters and within the last MemorySeconds seconds. Mimic's
        // defaults are 15 m and 20 s.
        DittoMimicCharges       = c.Bind("DittoMimic", "Charges", 2, "Max charges.");
        DittoMimicRecharge      = c.Bind("DittoMimic", "RechargeSeconds", 30f, "Seconds for each used charge to come back. Nothing to copy gives the charge back.");
        DittoMimicRadius        = c.Bind("DittoMimic", "Radius", 15f, "Spells cast by anyone (you included) this close to you can be copied (meters).");
        DittoMimicMemorySeconds = c.Bind("DittoMimic", "MemorySeconds", 20f, "How long ago the spell can have been cast.");

        // Metronome binds only charges, recharge and whether other wands' secret spells can be
        // picked.
        DittoMetronomeCharges  = c.Bind("DittoMetronome", "Charges", 2, "Max charges.");
        DittoMetronomeRecharge = c.Bind("DittoMetronome", "RechargeSeconds", 35f, "Seconds for each used charge to come back.");
        DittoMetronomeSecrets  = c.Bind("DittoMetronome", "IncludeSecretSpells", true, "Metronome can also pick other wands' secret spells.");

        DittoSketchCharges       = c.Bind("DittoSketch", "Charges", 1, "Max charges.");
        // According to the description, one phrase covers two modes: the first Sketch each round
        // copies a spell for free, and later casts replay it. The 60 s recharge therefore applies
        // to the replays.
        DittoSketchRecharge      = c.Bind("DittoSketch", "RechargeSeconds", 60f, "Seconds for the charge to come back. The first Sketch each round copies a spell and is free; after that, Sketch casts the copied spell.");
        DittoSketchRadius        = c.Bind("DittoSketch", "Radius", 15f, "Spells cast by anyone this close to you can be sketched (meters).");
        DittoSketchMemorySeconds = c.Bind("DittoSketch", "MemorySeconds", 30f, "How long ago the spell can have been cast.");
        DittoSketchSecret        = c.Bind("DittoSketch", "Secret", true, "Hide Sketch from the wand's spell list (it still works by voice).");

        // These keys go in the DittoWand section beside WandName, not in a spell section, because
        // according to the description they apply to every borrowed cast, including one made
        // through another wand's spell. The 30 s default is how long the invisible wand copy
        // stays.
        DittoBorrowSeconds  = c.Bind("DittoWand", "BorrowedSpellSeconds", 30f, "Mimic, Metronome, Sketch (and the Eevee Wand's Helping Hand) cast a copied spell from an invisible copy of its wand. The copy stays this long so the spell's effects can finish.");
        // This caps a copied spell that is normally held, such as a beam, at 3 s. At the defaults,
        // that ends well inside the 30 s the copied wand stays.
        DittoChannelSeconds = c.Bind("DittoWand", "HeldSpellSeconds", 3f, "A copied spell that you'd normally hold (a beam, say) runs for this long.");
    }

    /// <summary>
    /// Binds the five Dragonite wand spells. Draco Meteor is the secret one.
    /// </summary>
    private static void BindDragonite(ConfigFile c) {
        DragoniteWandName = c.Bind("DragoniteWand", "WandName", "Dragonite Wand", "Name shown in the shop and when holding the wand.");

        DragoniteRushPhrase = c.Bind("Incantations", "DragoniteDragonRush", "DRAGON RUSH | DRAGON CHARGE", "Dragonite Wand. Say 'dragon rush'. Separate alternatives with |. Restart the game after changing.");
        DragoniteHurricanePhrase = c.Bind("Incantations", "DragoniteHurricane", "HURRICANE | HURRICANE WIND", "Dragonite Wand. Say 'hurricane'. Restart the game after changing.");
        DragoniteRoostPhrase = c.Bind("Incantations", "DragoniteRoost", "ROOST | ROOST DOWN", "Dragonite Wand. Say 'roost'. Restart the game after changing.");
        DragoniteTailPhrase = c.Bind("Incantations", "DragoniteDragonTail", "DRAGON TAIL | TAIL WHIP", "Dragonite Wand. Say 'dragon tail'. Restart the game after changing.");
        DragoniteMeteorPhrase = c.Bind("Incantations", "DragoniteDracoMeteor", "DRACO METEOR | DRAGON METEOR", "Secret Dragonite Wand spell. Say 'draco meteor'. Restart the game after changing.");

        DragoniteRushCharges      = c.Bind("DragoniteDragonRush", "Charges", 2, "Max charges.");
        DragoniteRushRecharge     = c.Bind("DragoniteDragonRush", "RechargeSeconds", 18f, "Seconds for each used charge to come back.");
        // Rush covers Distance at Speed: 12 m at 22 m/s takes about 0.55 s, and according to the
        // description a wall stops it sooner.
        DragoniteRushDistance     = c.Bind("DragoniteDragonRush", "Distance", 12f, "How far you charge (meters). Walls stop you.");
        DragoniteRushSpeed        = c.Bind("DragoniteDragonRush", "Speed", 22f, "How fast you charge (meters per second).");
        DragoniteRushWidth        = c.Bind("DragoniteDragonRush", "Width", 1.4f, "How wide a path you plough through (meters).");
        DragoniteRushEnemyDamage  = c.Bind("DragoniteDragonRush", "EnemyDamage", 60, "Damage to every monster you charge through.");
        DragoniteRushPlayerDamage = c.Bind("DragoniteDragonRush", "PlayerDamage", 20, "Damage to other players you charge through when FriendlyFire is on.");
        DragoniteRushPropDamage   = c.Bind("DragoniteDragonRush", "PropDamage", 150, "Damage to objects you charge through.");
        DragoniteRushForce        = c.Bind("DragoniteDragonRush", "Force", 20f, "How hard monsters are knocked aside.");

        // Hurricane forms up to 20 m away and, for 5 s, drags monsters within 6 m toward its
        // centre.
        DragoniteHurricaneCharges          = c.Bind("DragoniteHurricane", "Charges", 1, "Max charges.");
        DragoniteHurricaneRecharge         = c.Bind("DragoniteHurricane", "RechargeSeconds", 35f, "Seconds for the charge to come back.");
        DragoniteHurricaneRange            = c.Bind("DragoniteHurricane", "Range", 20f, "How far away the whirlwind forms (meters).");
        DragoniteHurricaneRadius           = c.Bind("DragoniteHurricane", "Radius", 6f, "How far the whirlwind drags monsters from (meters).");
        DragoniteHurricaneSeconds          = c.Bind("DragoniteHurricane", "Seconds", 5f, "How long the whirlwind spins.");
        DragoniteHurricanePull             = c.Bind("DragoniteHurricane", "Pull", 14f, "How hard it drags monsters toward its centre.");
        // DamagePerSecond times Seconds gives the most one monster can take: 10 times 5 is 50 at
        // the defaults.
        DragoniteHurricaneDamagePerSecond  = c.Bind("DragoniteHurricane", "DamagePerSecond", 10, "Damage each second to every monster caught in it.");

        // According to its description, Roost heals 40 of a player's 100 health but holds the
        // player still for 2 s.
        DragoniteRoostCharges  = c.Bind("DragoniteRoost", "Charges", 1, "Max charges.");
        DragoniteRoostRecharge = c.Bind("DragoniteRoost", "RechargeSeconds", 45f, "Seconds for the charge to come back.");
        DragoniteRoostHeal     = c.Bind("DragoniteRoost", "Heal", 40, "Health you get back (players have 100).");
        DragoniteRoostSeconds  = c.Bind("DragoniteRoost", "Seconds", 2f, "How long you settle down to heal. You stand still meanwhile.");

        // As with Blackwhip and Mimic, the description says a cast with no target gives the charge
        // back.
        DragoniteTailCharges     = c.Bind("DragoniteDragonTail", "Charges", 2, "Max charges.");
        DragoniteTailRecharge    = c.Bind("DragoniteDragonTail", "RechargeSeconds", 30f, "Seconds for each used charge to come back. No monster in reach gives the charge back.");
        DragoniteTailRange       = c.Bind("DragoniteDragonTail", "Range", 6f, "How close the monster has to be (meters).");
        // FlingDistance is measured along the floor, so at the defaults a monster within 6 m lands
        // about 25 m away.
        DragoniteTailFling       = c.Bind("DragoniteDragonTail", "FlingDistance", 25f, "How far away (along the floor) the monster lands (meters).");
        DragoniteTailEnemyDamage = c.Bind("DragoniteDragonTail", "EnemyDamage", 35, "Damage to the monster (also stuns).");

        DragoniteMeteorCharges      = c.Bind("DragoniteDracoMeteor", "Charges", 1, "Max charges.");
        DragoniteMeteorRecharge     = c.Bind("DragoniteDracoMeteor", "RechargeSeconds", 150f, "Seconds for the charge to come back.");
        DragoniteMeteorRange        = c.Bind("DragoniteDracoMeteor", "Range", 35f, "How far away the meteors can fall (meters).");
        DragoniteMeteorArea         = c.Bind("DragoniteDracoMeteor", "AreaRadius", 7f, "How widely the meteors spread around where you aim (meters).");
        // Meteor damage is counted per meteor. At the defaults, 8 meteors of 60 each could add up
        // to 480 on a monster that every 2.5 m blast reaches, inside a 7 m spread.
        DragoniteMeteorCount        = c.Bind("DragoniteDracoMeteor", "Meteors", 8, "How many meteors fall.");
        DragoniteMeteorBlast        = c.Bind("DragoniteDracoMeteor", "BlastRadius", 2.5f, "Size of each meteor's blast (meters).");
        DragoniteMeteorSeconds      = c.Bind("DragoniteDracoMeteor", "Seconds", 2.5f, "How long the meteor shower lasts.");
        DragoniteMeteorEnemyDamage  = c.Bind("DragoniteDracoMeteor", "EnemyDamage", 60, "Damage of each meteor to monsters in its blast.");
        DragoniteMeteorPlayerDamage = c.Bind("DragoniteDracoMeteor", "PlayerDamage", 25, "Damage of each meteor to other players when FriendlyFire is on (never you).");
        DragoniteMeteorPropDamage   = c.Bind("DragoniteDracoMeteor", "PropDamage", 250, "Damage of each meteor to objects.");
        // As with the Deku, Denji and Ditto Secret flags, this hides the spell from the list while
        // the voice phrase still casts it.
        DragoniteMeteorSecret       = c.Bind("DragoniteDracoMeteor", "Secret", true, "Hide Draco Meteor from the wand's spell list (it still works by voice).");
    }
}
}
