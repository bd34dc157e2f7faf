/*
 * Registers the BepInEx configuration entries for five wands, one private method per wand, and
 * stores each ConfigEntry that Bind returns in a static member of the partial Cfg class. Each
 * method takes the same ConfigFile and follows the same layout. A wand-name entry goes under the
 * wand's own section, its spoken phrases go under the shared Incantations section, and the numeric
 * tuning for each spell goes under a section named after that spell. Bind creates an entry with
 * the given default and description, or returns the value already saved in the file for that
 * section and key, so edits to the .cfg file override the defaults written here.
 */
using System;
using BepInEx;
using BepInEx.Configuration;
using UnityEngine;

namespace JujutsuWand
{
    internal static partial class Cfg
    {
        /// <summary>
        /// Binds every Nami Wand setting against the given ConfigFile. It returns nothing, and its
        /// only effect is assigning the static entry members, so it has to run before anything
        /// reads those members.
        /// </summary>
        private static void BindNami(ConfigFile c)
        {
            // The entry's type is inferred from the default value. A string default here gives a
            // ConfigEntry<string>, while defaults such as 2, 20f and true further down give int,
            // float and bool entries, so changing a literal's suffix changes the type stored in
            // the member.
            NamiWandName      = c.Bind("NamiWand", "WandName", "Nami Wand", "Name shown in the shop and when holding the wand.");
            // All five wands put their phrases in the one Incantations section, so each key there
            // must differ from every other wand's key. Keys such as Charges can repeat only
            // because each spell has a section of its own. The default lists two alternatives
            // separated by |, as the description asks.
            NamiThunderPhrase = c.Bind("Incantations", "NamiThunderboltTempo", "THUNDERBOLT TEMPO | THUNDER TEMPO", "Nami Wand. Say 'thunderbolt tempo'. Separate alternatives with |. Restart the game after changing.");
            NamiRainPhrase    = c.Bind("Incantations", "NamiRainTempo", "RAIN TEMPO | RAIN CLOUD", "Nami Wand. Say 'rain tempo'. Restart the game after changing.");
            NamiMiragePhrase  = c.Bind("Incantations", "NamiMirageTempo", "MIRAGE TEMPO | MIRAGE TRICK", "Nami Wand. Say 'mirage tempo'. Restart the game after changing.");
            NamiNavigatorPhrase = c.Bind("Incantations", "NamiNavigator", "NAVIGATOR | CHART THE COURSE", "Nami Wand. Say 'navigator'. Restart the game after changing.");
            // This is the one Nami phrase whose description calls it secret. NamiZeusSecret, bound
            // at the end of this method, decides whether the spell is listed.
            NamiZeusPhrase   = c.Bind("Incantations", "NamiZeusBreezeTempo", "ZEUS BREEZE TEMPO | ZEUS TEMPO", "Secret Nami Wand spell. Say 'zeus breeze tempo'. Restart the game after changing.");
            // The first of the per-spell sections, which are keyed by the same name as the phrase
            // key above. Keeping the two names aligned ties the Incantations entry to its tuning
            // section.
            NamiThunderCharges    = c.Bind("NamiThunderboltTempo", "Charges", 2, "Max charges.");
            NamiThunderRecharge   = c.Bind("NamiThunderboltTempo", "RechargeSeconds", 20f, "Seconds for a charge to come back.");
            NamiThunderRange      = c.Bind("NamiThunderboltTempo", "Range", 30f, "How far away you can call the cloud (meters).");
            // A float delay between the cloud gathering and the strike. At the default 0.8, a
            // target has 0.8 s to leave the 2.5 m strike radius bound below.
            NamiThunderDelay      = c.Bind("NamiThunderboltTempo", "DelaySeconds", 0.8f, "Seconds between the little cloud gathering and the bolt striking.");
            NamiThunderRadius     = c.Bind("NamiThunderboltTempo", "Radius", 2.5f, "Size of the strike (meters).");
            // Against the 100 health the description cites for most monsters, the default 70 needs
            // two strikes. That is exactly the 2 default charges bound above.
            NamiThunderEnemyDamage= c.Bind("NamiThunderboltTempo", "EnemyDamage", 70, "Damage to monsters in the strike (most have 100 health). Also stuns them.");
            // By its description, player damage applies only when FriendlyFire is on and never to
            // the caster. The value is bound the same way regardless of that setting.
            NamiThunderPlayerDamage=c.Bind("NamiThunderboltTempo", "PlayerDamage", 25, "Damage to other players when FriendlyFire is on (never you).");
            NamiThunderPropDamage = c.Bind("NamiThunderboltTempo", "PropDamage", 80, "Damage to breakable objects in the strike.");
            NamiRainCharges       = c.Bind("NamiRainTempo", "Charges", 1, "Max charges.");
            NamiRainRecharge      = c.Bind("NamiRainTempo", "RechargeSeconds", 35f, "Seconds for a charge to come back.");
            NamiRainRange         = c.Bind("NamiRainTempo", "Range", 25f, "How far away you can call the rain cloud (meters).");
            NamiRainRadius        = c.Bind("NamiRainTempo", "Radius", 4.5f, "Size of the rain under the cloud (meters).");
            NamiRainSeconds       = c.Bind("NamiRainTempo", "Seconds", 8f, "How long it rains.");
            // A speed factor, not a speed. At 1 monsters move normally, and at the default 0.35 a
            // monster that would cover 10 m in a second covers 3.5 m while in the rain.
            NamiRainEnemySpeed    = c.Bind("NamiRainTempo", "EnemySpeed", 0.35f, "How fast monsters move in the rain (1 = normal speed).");
            NamiMirageCharges     = c.Bind("NamiMirageTempo", "Charges", 1, "Max charges.");
            NamiMirageRecharge    = c.Bind("NamiMirageTempo", "RechargeSeconds", 60f, "Seconds for a charge to come back.");
            NamiMirageSeconds     = c.Bind("NamiMirageTempo", "Seconds", 8f, "How long you stay invisible and the mirages last.");
            // The 0-5 range exists only in the description text. This Bind call passes no
            // acceptable-value range, so the int read back is whatever the file holds.
            NamiMirageCopies      = c.Bind("NamiMirageTempo", "Copies", 3, "How many mirage copies of you run off (0-5).");
            // Lure radius in meters around each mirage copy, lasting for the 8 s bound above that
            // also covers the caster's invisibility.
            NamiMirageLureRadius  = c.Bind("NamiMirageTempo", "LureRadius", 15f, "Monsters this close to a mirage chase it instead (meters).");
            NamiNavigatorCharges  = c.Bind("NamiNavigator", "Charges", 1, "Max charges.");
            NamiNavigatorRecharge = c.Bind("NamiNavigator", "RechargeSeconds", 60f, "Seconds for a charge to come back.");
            // How long the exit guidance lasts. With the default 60 s recharge and 1 charge, the
            // compass is active for 20 s out of every 60 s at most.
            NamiNavigatorSeconds  = c.Bind("NamiNavigator", "Seconds", 20f, "How long the compass points the way to the exit.");
            NamiZeusCharges    = c.Bind("NamiZeusBreezeTempo", "Charges", 1, "Max charges.");
            NamiZeusRecharge   = c.Bind("NamiZeusBreezeTempo", "RechargeSeconds", 150f, "Seconds for the charge to come back.");
            NamiZeusSeconds    = c.Bind("NamiZeusBreezeTempo", "Seconds", 20f, "How long the thundercloud follows you.");
            // Spacing between Zeus strikes. Over the default 20 s the cloud fits about 20 / 1.5 =
            // 13.3 intervals, so roughly 13 strikes of 40 damage each reach monsters within the 12
            // m reach.
            NamiZeusInterval   = c.Bind("NamiZeusBreezeTempo", "StrikeEverySeconds", 1.5f, "Seconds between its lightning strikes.");
            NamiZeusReach      = c.Bind("NamiZeusBreezeTempo", "Reach", 12f, "It strikes monsters within this distance of you that it can see (meters).");
            NamiZeusEnemyDamage= c.Bind("NamiZeusBreezeTempo", "EnemyDamage", 40, "Damage per strike to a monster. Also stuns it.");
            // A bool entry, true by default. By its description it only hides the spell from the
            // wand's list; the voice phrase bound above still triggers it.
            NamiZeusSecret     = c.Bind("NamiZeusBreezeTempo", "Secret", true, "Hide Zeus Breeze Tempo from the wand's spell list (it still works by voice).");
        }

        /// <summary>
        /// Binds the Naoya Wand settings in the same pattern as the Nami method. Blank lines
        /// separate the four spells, and this wand has four phrases rather than five.
        /// </summary>
        private static void BindNaoya(ConfigFile c)
        {
            NaoyaWandName         = c.Bind("NaoyaWand", "WandName", "Naoya Wand", "Name shown in the shop and when holding the wand.");
            // The default allows the shorter 'projection' as well as the full phrase. The
            // description adds that the player aims at the destination while speaking.
            NaoyaProjectionPhrase = c.Bind("Incantations", "NaoyaProjectionSorcery", "PROJECTION SORCERY | PROJECTION", "Naoya Wand. Say 'projection sorcery' (or 'projection') while aiming where you want to go. Separate alternatives with |. Restart the game after changing.");
            NaoyaFreezePhrase     = c.Bind("Incantations", "NaoyaFrameFreeze", "FRAME FREEZE | FREEZE FRAME", "Naoya Wand. Say 'frame freeze' while aiming at a monster. Restart the game after changing.");
            NaoyaStabPhrase       = c.Bind("Incantations", "NaoyaSpeedStab", "SPEED STAB | QUICK STAB", "Naoya Wand. Say 'speed stab' while aiming at a monster or an object. Restart the game after changing.");
            NaoyaBlitzPhrase      = c.Bind("Incantations", "NaoyaFrameBlitz", "TWENTY FOUR FRAME BLITZ | FRAME BLITZ", "Secret Naoya Wand spell. Say 'twenty four frame blitz' (or 'frame blitz'). Restart the game after changing.");

            NaoyaProjectionCharges= c.Bind("NaoyaProjectionSorcery", "Charges", 3, "Max charges.");
            // By the description, failing to find a spot refunds the charge. The entry itself
            // holds only the recharge seconds per used charge.
            NaoyaProjectionRecharge=c.Bind("NaoyaProjectionSorcery", "RechargeSeconds", 12f, "Seconds for each used charge to come back. Nowhere to go gives the charge back.");
            NaoyaProjectionRange  = c.Bind("NaoyaProjectionSorcery", "Range", 30f, "How far away the spot you aim at can be (meters). Aiming at a monster takes you to just in front of it.");
            // The 4-48 range is description text only; no range constraint is attached to this
            // Bind.
            NaoyaProjectionHops    = c.Bind("NaoyaProjectionSorcery", "Hops", 24, "How many teleport hops it takes to get there (each leaves an afterimage), 4-48.");
            // The total duration shared by all hops. At the defaults, 24 hops over 1.0 s give
            // about 0.042 s per hop.
            NaoyaProjectionSeconds = c.Bind("NaoyaProjectionSorcery", "Seconds", 1.0f, "How long all the hops take together.");
            // Per the description, the body really moves on every Nth hop plus the last. At the
            // defaults of 24 hops with N = 3, that is hops 3, 6, … 24, or 8 real moves, with 24
            // afterimages. With 4 hops and N = 3, the moves fall on hops 3 and 4.
            NaoyaProjectionTeleportEvery = c.Bind("NaoyaProjectionSorcery", "TeleportEvery", 3, "Your body is actually moved at every this many hops (and the last one); every hop still leaves an afterimage. 1 = every hop. Fewer real teleports look smoother to other players over the network.");

            NaoyaFreezeCharges    = c.Bind("NaoyaFrameFreeze", "Charges", 2, "Max charges.");
            // As with the other aimed Naoya spells, the description says the charge is refunded
            // when there is no monster. The value here is only the recharge seconds.
            NaoyaFreezeRecharge   = c.Bind("NaoyaFrameFreeze", "RechargeSeconds", 30f, "Seconds for each used charge to come back. No monster gives the charge back.");
            NaoyaFreezeRange      = c.Bind("NaoyaFrameFreeze", "Range", 30f, "How far away the monster can be (meters).");
            // The freeze lasts 10 s on a 30 s recharge with 2 charges, so by default two monsters
            // can be held at once.
            NaoyaFreezeDuration   = c.Bind("NaoyaFrameFreeze", "DurationSeconds", 10f, "How long the monster stays frozen in its frame.");

            NaoyaStabCharges      = c.Bind("NaoyaSpeedStab", "Charges", 3, "Max charges.");
            NaoyaStabRecharge     = c.Bind("NaoyaSpeedStab", "RechargeSeconds", 10f, "Seconds for each used charge to come back. Nothing to stab gives the charge back.");
            NaoyaStabRange        = c.Bind("NaoyaSpeedStab", "Range", 20f, "How far away the monster or object can be (meters).");
            // Stab damage to a monster; the description says it also stuns. Props take the
            // separate PropDamage value bound below.
            NaoyaStabEnemyDamage  = c.Bind("NaoyaSpeedStab", "EnemyDamage", 45, "Damage to the monster you stab (also stuns).");
            NaoyaStabPropDamage   = c.Bind("NaoyaSpeedStab", "PropDamage", 100, "Damage to the object you stab.");
            // How long the caster stays beside the target before being put back at the starting
            // point.
            NaoyaStabReturnSeconds= c.Bind("NaoyaSpeedStab", "ReturnSeconds", 0.35f, "How long you stay next to the target before you're back where you started.");

            NaoyaBlitzCharges     = c.Bind("NaoyaFrameBlitz", "Charges", 1, "Max charges.");
            // The longest Naoya recharge. By the description, finding no monsters in range refunds
            // the charge.
            NaoyaBlitzRecharge    = c.Bind("NaoyaFrameBlitz", "RechargeSeconds", 120f, "Seconds for the charge to come back. No monsters around gives the charge back.");
            NaoyaBlitzRange       = c.Bind("NaoyaFrameBlitz", "Range", 20f, "Monsters this close to you (and not behind a wall) can be caught (meters).");
            // The 1-10 range is stated in the description only. At the defaults, 5 targets at 0.18
            // s per zip take about 5 × 0.18 = 0.9 s before the frames shatter.
            NaoyaBlitzMaxTargets  = c.Bind("NaoyaFrameBlitz", "MaxTargets", 5, "Most monsters caught in one blitz (1-10).");
            NaoyaBlitzStepSeconds = c.Bind("NaoyaFrameBlitz", "StepSeconds", 0.18f, "Time between zips from one monster to the next.");
            // The default 120 is above the 100 health the description gives for most monsters, so
            // one blitz is meant to finish each caught monster.
            NaoyaBlitzDamage      = c.Bind("NaoyaFrameBlitz", "Damage", 120, "Damage to each frozen monster when the frames shatter (most have 100 health).");
            // A bool entry. When it is false, the description says the caster stays by the last
            // monster instead of zipping back.
            NaoyaBlitzReturn      = c.Bind("NaoyaFrameBlitz", "ReturnToStart", true, "Zip back to where you started when it's over (off = you stay by the last monster).");
            NaoyaBlitzSecret      = c.Bind("NaoyaFrameBlitz", "Secret", true, "Hide 24-Frame Blitz from the wand's spell list (it still works by voice).");
        }

        /// <summary>
        /// Binds the Natsu Wand settings: five phrases, then one section per spell in the same
        /// order as the phrases.
        /// </summary>
        private static void BindNatsu(ConfigFile c)
        {
            NatsuWandName      = c.Bind("NatsuWand", "WandName", "Natsu Wand", "Name shown in the shop and when holding the wand.");
            // Unlike the other wands, each Natsu phrase description repeats the | separator hint,
            // not just the first.
            NatsuRoarPhrase    = c.Bind("Incantations", "NatsuFireDragonsRoar", "FIRE DRAGONS ROAR | DRAGON ROAR", "Natsu Wand spell. Say 'fire dragon's roar'. Separate alternatives with |. Restart the game after changing.");
            NatsuFistPhrase    = c.Bind("Incantations", "NatsuIronFist", "IRON FIST | FIRE FIST", "Natsu Wand spell. Say 'iron fist'. Separate alternatives with |. Restart the game after changing.");
            NatsuWingPhrase    = c.Bind("Incantations", "NatsuWingSlash", "WING SLASH | FIRE WINGS", "Natsu Wand spell. Say 'wing slash'. Separate alternatives with |. Restart the game after changing.");
            NatsuEatPhrase     = c.Bind("Incantations", "NatsuFlameEating", "EAT FLAMES | FLAME EATING", "Natsu Wand spell. Say 'eat flames'. Separate alternatives with |. Restart the game after changing.");
            NatsuForcePhrase   = c.Bind("Incantations", "NatsuDragonForce", "DRAGON FORCE | DRAGON SLAYER FORCE", "Secret Natsu Wand spell. Say 'dragon force'. Separate alternatives with |. Restart the game after changing.");
            NatsuRoarCharges   = c.Bind("NatsuFireDragonsRoar", "Charges", 2, "Max charges.");
            NatsuRoarRecharge  = c.Bind("NatsuFireDragonsRoar", "RechargeSeconds", 22f, "Seconds for each charge to come back.");
            // The roar follows the view for this many seconds. By the descriptions, the damage
            // below lands every 0.2 s, so the default 1.2 s gives 6 ticks.
            NatsuRoarSeconds   = c.Bind("NatsuFireDragonsRoar", "Seconds", 1.2f, "How long the roar of fire pours out (it follows where you look).");
            NatsuRoarRange     = c.Bind("NatsuFireDragonsRoar", "Range", 12f, "How far the fire reaches (meters). Walls stop it.");
            NatsuRoarWidth     = c.Bind("NatsuFireDragonsRoar", "Width", 1.1f, "How wide the stream of fire is (meters).");
            // At 6 ticks, a monster kept in the stream for the whole roar takes 6 × 14 = 84
            // damage, plus the lingering burn the description mentions.
            NatsuRoarEnemyDamage     = c.Bind("NatsuFireDragonsRoar", "EnemyDamage", 14, "Damage to monsters in the fire every 0.2 s (and they keep burning).");
            NatsuRoarPlayerDamage    = c.Bind("NatsuFireDragonsRoar", "PlayerDamage", 5, "Damage to other players in the fire every 0.2 s when FriendlyFire is on.");
            NatsuRoarPropDamage      = c.Bind("NatsuFireDragonsRoar", "PropDamage", 30, "Damage to breakable objects in the fire every 0.2 s.");
            NatsuFistCharges   = c.Bind("NatsuIronFist", "Charges", 2, "Max charges.");
            NatsuFistRecharge  = c.Bind("NatsuIronFist", "RechargeSeconds", 18f, "Seconds for each charge to come back.");
            // The lunge distance before the punch. The blast radius bound next is centered where
            // the punch lands, not where the caster started.
            NatsuFistDash      = c.Bind("NatsuIronFist", "DashDistance", 5f, "How far you lunge forward before the punch lands (meters).");
            NatsuFistRadius    = c.Bind("NatsuIronFist", "Radius", 2.2f, "Size of the fiery blast where the punch lands (meters).");
            NatsuFistEnemyDamage     = c.Bind("NatsuIronFist", "EnemyDamage", 65, "Damage to monsters in the blast.");
            NatsuFistPlayerDamage    = c.Bind("NatsuIronFist", "PlayerDamage", 25, "Damage to other players in the blast when FriendlyFire is on.");
            NatsuFistPropDamage      = c.Bind("NatsuIronFist", "PropDamage", 100, "Damage to breakable objects in the blast.");
            NatsuWingCharges   = c.Bind("NatsuWingSlash", "Charges", 2, "Max charges.");
            NatsuWingRecharge  = c.Bind("NatsuWingSlash", "RechargeSeconds", 25f, "Seconds for each charge to come back.");
            NatsuWingRange     = c.Bind("NatsuWingSlash", "Range", 6f, "How far the wings of fire sweep (meters).");
            // Sweep width in degrees, read as a float, which together with the 6 m range above
            // bounds the area that is hit.
            NatsuWingAngle     = c.Bind("NatsuWingSlash", "AngleDegrees", 150f, "How wide the sweep in front of you is (degrees).");
            NatsuWingDamage    = c.Bind("NatsuWingSlash", "EnemyDamage", 30, "Damage to each monster in the sweep.");
            NatsuWingForce     = c.Bind("NatsuWingSlash", "Force", 13f, "How hard the sweep flings monsters aside.");
            // How long monsters flung by the 13 force stay stunned after landing.
            NatsuWingStunSeconds = c.Bind("NatsuWingSlash", "StunSeconds", 1.2f, "How long they stay stunned where they land.");
            NatsuEatCharges    = c.Bind("NatsuFlameEating", "Charges", 1, "Max charges.");
            NatsuEatRecharge   = c.Bind("NatsuFlameEating", "RechargeSeconds", 45f, "Seconds for the charge to come back.");
            // An int amount of health restored on casting; 1 charge with a 45 s recharge.
            NatsuEatHeal       = c.Bind("NatsuFlameEating", "Heal", 40, "Health you get back.");
            NatsuForceCharges  = c.Bind("NatsuDragonForce", "Charges", 1, "Max charges.");
            NatsuForceRecharge = c.Bind("NatsuDragonForce", "RechargeSeconds", 150f, "Seconds for the charge to come back.");
            NatsuForceSeconds  = c.Bind("NatsuDragonForce", "Seconds", 20f, "How long Dragon Force lasts.");
            // Per the description, this multiplies Natsu Wand damage while the form lasts. A 65
            // Iron Fist blast becomes 65 × 1.6 = 104 at the default.
            NatsuForceMultiplier    = c.Bind("NatsuDragonForce", "DamageMultiplier", 1.6f, "Natsu Wand spells hit this much harder while it lasts.");
            NatsuForceSpeed    = c.Bind("NatsuDragonForce", "SpeedMultiplier", 1.3f, "How much faster you move.");
            // A multiplier on incoming damage, so values below 1 reduce it. At 0.75, a 40 damage
            // hit becomes 30.
            NatsuForceDamageTaken   = c.Bind("NatsuDragonForce", "DamageTaken", 0.75f, "Damage you take is multiplied by this (0.75 = 25% less).");
            NatsuForceAuraRadius    = c.Bind("NatsuDragonForce", "AuraRadius", 2.2f, "Monsters this close to you are burned (meters).");
            // The aura burns every half second, so the default 8 is 16 damage per second. Over the
            // full 20 s that comes to up to 320 to a monster that stays within 2.2 m.
            NatsuForceAuraDamage    = c.Bind("NatsuDragonForce", "AuraDamage", 8, "Burn damage to each monster near you every half second.");
            NatsuForceSecret        = c.Bind("NatsuDragonForce", "Secret", true, "Hide Dragon Force from the wand's spell list (it still works by voice).");
        }

        /// <summary>
        /// Binds the Nezuko Wand settings: five phrases, then one section per spell.
        /// </summary>
        private static void BindNezuko(ConfigFile c)
        {
            NezukoWandName        = c.Bind("NezukoWand", "WandName", "Nezuko Wand", "Name shown in the shop and when holding the wand.");
            NezukoBloodPhrase     = c.Bind("Incantations", "NezukoExplodingBlood", "EXPLODING BLOOD | BLOOD BURST", "Nezuko Wand. Say 'exploding blood'. Separate alternatives with |. Restart the game after changing.");
            NezukoKickPhrase      = c.Bind("Incantations", "NezukoDemonKick", "DEMON KICK | POWER KICK", "Nezuko Wand. Say 'demon kick'. Restart the game after changing.");
            NezukoShrinkPhrase    = c.Bind("Incantations", "NezukoShrink", "SHRINK | GET SMALL", "Nezuko Wand. Say 'shrink'. Restart the game after changing.");
            NezukoPurifyPhrase    = c.Bind("Incantations", "NezukoPurifyingFlame", "PURIFYING FLAME | PINK FLAME", "Nezuko Wand. Say 'purifying flame'. Restart the game after changing.");
            NezukoAwakenPhrase    = c.Bind("Incantations", "NezukoAwakenedForm", "AWAKENED FORM | DEMON FORM", "Secret Nezuko Wand spell. Say 'awakened form'. Restart the game after changing.");
            NezukoBloodCharges    = c.Bind("NezukoExplodingBlood", "Charges", 2, "Max charges.");
            NezukoBloodRecharge   = c.Bind("NezukoExplodingBlood", "RechargeSeconds", 22f, "Seconds for each used charge to come back.");
            NezukoBloodRange      = c.Bind("NezukoExplodingBlood", "Range", 22f, "How far the blood flies (meters).");
            NezukoBloodRadius     = c.Bind("NezukoExplodingBlood", "BlastRadius", 3f, "Size of the pink-flame burst (meters).");
            NezukoBloodEnemyDamage= c.Bind("NezukoExplodingBlood", "EnemyDamage", 55, "Damage to monsters in the burst.");
            NezukoBloodPlayerDamage=c.Bind("NezukoExplodingBlood", "PlayerDamage", 15, "Damage to other players in the burst when FriendlyFire is on (never you).");
            NezukoBloodPropDamage = c.Bind("NezukoExplodingBlood", "PropDamage", 120, "Damage to breakable objects in the burst.");
            // A float rate, unlike the int burst damages. With the default 4 s burn, a monster
            // takes 6 × 4 = 24 on top of the 55 burst, or 79 in all.
            NezukoBloodBurnPerSecond = c.Bind("NezukoExplodingBlood", "BurnPerSecond", 6f, "Monsters in the burst keep burning: damage per second.");
            NezukoBloodBurnSeconds = c.Bind("NezukoExplodingBlood", "BurnSeconds", 4f, "How long they burn.");
            NezukoKickCharges     = c.Bind("NezukoDemonKick", "Charges", 2, "Max charges.");
            NezukoKickRecharge    = c.Bind("NezukoDemonKick", "RechargeSeconds", 18f, "Seconds for each used charge to come back.");
            NezukoKickReach       = c.Bind("NezukoDemonKick", "Reach", 3.5f, "How far in front of you the kick lands (meters).");
            NezukoKickEnemyDamage = c.Bind("NezukoDemonKick", "EnemyDamage", 40, "Damage to monsters kicked.");
            NezukoKickPlayerDamage= c.Bind("NezukoDemonKick", "PlayerDamage", 15, "Damage to other players kicked when FriendlyFire is on.");
            NezukoKickPropDamage  = c.Bind("NezukoDemonKick", "PropDamage", 150, "Damage to breakable objects kicked.");
            // A float force shared by kicked monsters and kicked objects, with the separate
            // damages above applied to each kind.
            NezukoKickForce       = c.Bind("NezukoDemonKick", "Force", 40f, "How hard monsters and objects are sent flying.");
            NezukoKickStunSeconds = c.Bind("NezukoDemonKick", "StunSeconds", 1.5f, "How long a kicked monster can't move or attack.");
            NezukoShrinkCharges   = c.Bind("NezukoShrink", "Charges", 1, "Max charges.");
            NezukoShrinkRecharge  = c.Bind("NezukoShrink", "RechargeSeconds", 50f, "Seconds for the charge to come back.");
            // By the description, saying the phrase again ends the shrink early, so the same
            // phrase both starts and cancels it.
            NezukoShrinkSeconds   = c.Bind("NezukoShrink", "Seconds", 20f, "How long you stay small. Say it again to grow back early.");
            // A scale factor where 1 is normal size. The default 0.5 halves the caster's size, and
            // the speed multiplier below applies only while small.
            NezukoShrinkScale     = c.Bind("NezukoShrink", "Scale", 0.5f, "Your size while small (1 = normal).");
            NezukoShrinkSpeed     = c.Bind("NezukoShrink", "SpeedMultiplier", 1.4f, "How much faster you move while small.");
            NezukoPurifyCharges   = c.Bind("NezukoPurifyingFlame", "Charges", 1, "Max charges.");
            NezukoPurifyRecharge  = c.Bind("NezukoPurifyingFlame", "RechargeSeconds", 40f, "Seconds for the charge to come back.");
            // Range for picking a teammate to heal. By the description, when nobody is aimed at
            // within this distance, the heal goes to the caster.
            NezukoPurifyRange     = c.Bind("NezukoPurifyingFlame", "Range", 25f, "How far away the teammate you look at can be (meters). With nobody aimed at, it's you.");
            NezukoPurifyHeal      = c.Bind("NezukoPurifyingFlame", "Heal", 40, "Health the flame gives back.");
            // The speed bonus lasts the SpeedSeconds bound next, 6 s by default, independent of
            // the heal amount.
            NezukoPurifySpeed     = c.Bind("NezukoPurifyingFlame", "SpeedMultiplier", 1.3f, "The flame also burns off slowness: the healed player moves this much faster for a few seconds.");
            NezukoPurifySpeedSeconds = c.Bind("NezukoPurifyingFlame", "SpeedSeconds", 6f, "How long that speed lasts.");
            NezukoAwakenCharges   = c.Bind("NezukoAwakenedForm", "Charges", 1, "Max charges.");
            NezukoAwakenRecharge  = c.Bind("NezukoAwakenedForm", "RechargeSeconds", 150f, "Seconds for the charge to come back.");
            NezukoAwakenSeconds   = c.Bind("NezukoAwakenedForm", "Seconds", 20f, "How long the awakened form lasts.");
            NezukoAwakenSpeed     = c.Bind("NezukoAwakenedForm", "SpeedMultiplier", 1.5f, "How much faster you move.");
            // The share of incoming damage still taken. At the default 0.5, a 40 damage hit
            // becomes 20.
            NezukoAwakenDamageTaken = c.Bind("NezukoAwakenedForm", "DamageTaken", 0.5f, "Share of damage you still take (0.5 = half).");
            // A multiplier on the caster's hits against monsters and objects. At 1.5, a 40 kick
            // becomes 60 and a 55 burst becomes 82.5 before any rounding.
            NezukoAwakenDamageBoost = c.Bind("NezukoAwakenedForm", "DamageBoost", 1.5f, "Your hits on monsters and objects do this much more damage.");
            NezukoAwakenBurnRadius = c.Bind("NezukoAwakenedForm", "BurnRadius", 2.5f, "Monsters this close to you burn (meters).");
            // An int named per second, unlike the Natsu aura, which is per half second. At the
            // default 12 over 20 s, that is up to 240 to a monster staying within 2.5 m.
            NezukoAwakenBurnDamage = c.Bind("NezukoAwakenedForm", "BurnDamagePerSecond", 12, "Damage per second to monsters that close.");
            NezukoAwakenSecret    = c.Bind("NezukoAwakenedForm", "Secret", true, "Hide Awakened Form from the wand's spell list (it still works by voice).");
        }

        /// <summary>
        /// Binds the Noelle Wand settings: five phrases, then one section per spell.
        /// </summary>
        private static void BindNoelle(ConfigFile c)
        {
            NoelleWandName        = c.Bind("NoelleWand", "WandName", "Noelle Wand", "Name shown in the shop and when holding the wand.");
            NoelleRoarPhrase      = c.Bind("Incantations", "NoelleSeaDragonsRoar", "SEA DRAGONS ROAR | WATER DRAGON ROAR", "Noelle Wand. Say 'sea dragon's roar'. Separate alternatives with |. Restart the game after changing.");
            NoelleBubblePhrase    = c.Bind("Incantations", "NoelleBubbleBreath", "BUBBLE BREATH | WATER BUBBLE", "Noelle Wand. Say 'bubble breath'. Restart the game after changing.");
            NoelleCradlePhrase    = c.Bind("Incantations", "NoelleSeaDragonsCradle", "SEA DRAGONS CRADLE | WATER DOME", "Noelle Wand. Say 'sea dragon's cradle'. Restart the game after changing.");
            NoelleArmorPhrase     = c.Bind("Incantations", "NoelleValkyrieArmor", "VALKYRIE ARMOR | WATER ARMOR", "Noelle Wand. Say 'valkyrie armor'. Restart the game after changing.");
            NoelleLairPhrase      = c.Bind("Incantations", "NoelleDragonsLair", "DRAGONS LAIR | WATER LAIR", "Secret Noelle Wand spell. Say 'dragon's lair'. Restart the game after changing.");
            NoelleRoarCharges     = c.Bind("NoelleSeaDragonsRoar", "Charges", 2, "Max charges.");
            NoelleRoarRecharge    = c.Bind("NoelleSeaDragonsRoar", "RechargeSeconds", 25f, "Seconds for each used charge to come back.");
            NoelleRoarRange       = c.Bind("NoelleSeaDragonsRoar", "Range", 35f, "How far the water dragon flies (meters).");
            // Flight speed in meters per second. At the defaults, a dragon flying its full 35 m
            // range takes 35 / 20 = 1.75 s to arrive.
            NoelleRoarSpeed       = c.Bind("NoelleSeaDragonsRoar", "Speed", 20f, "How fast it flies (meters per second).");
            NoelleRoarRadius      = c.Bind("NoelleSeaDragonsRoar", "BlastRadius", 3.2f, "Size of the splash where it hits (meters).");
            NoelleRoarEnemyDamage = c.Bind("NoelleSeaDragonsRoar", "EnemyDamage", 70, "Damage to monsters in the splash (also stuns and throws them).");
            NoelleRoarPlayerDamage= c.Bind("NoelleSeaDragonsRoar", "PlayerDamage", 25, "Damage to other players in the splash when FriendlyFire is on (never you).");
            NoelleRoarPropDamage  = c.Bind("NoelleSeaDragonsRoar", "PropDamage", 150, "Damage to breakable objects in the splash.");
            // How hard the splash throws things; the description of EnemyDamage above says
            // monsters are also stunned.
            NoelleRoarForce       = c.Bind("NoelleSeaDragonsRoar", "Force", 18f, "How hard the splash throws things.");
            NoelleBubbleCharges   = c.Bind("NoelleBubbleBreath", "Charges", 2, "Max charges.");
            // By the description, having no monster under the crosshair refunds the charge.
            NoelleBubbleRecharge  = c.Bind("NoelleBubbleBreath", "RechargeSeconds", 25f, "Seconds for each used charge to come back. No monster under the crosshair gives the charge back.");
            NoelleBubbleRange     = c.Bind("NoelleBubbleBreath", "Range", 25f, "How far away the monster can be (meters).");
            NoelleBubbleSeconds   = c.Bind("NoelleBubbleBreath", "Seconds", 6f, "How long the monster stays trapped in the bubble (it can't move or attack).");
            // Damage dealt once when the bubble pops, after the 6 s trap above ends.
            NoelleBubblePopDamage = c.Bind("NoelleBubbleBreath", "PopDamage", 15, "Damage when the bubble pops and lets it go.");
            NoelleCradleCharges   = c.Bind("NoelleSeaDragonsCradle", "Charges", 1, "Max charges.");
            NoelleCradleRecharge  = c.Bind("NoelleSeaDragonsCradle", "RechargeSeconds", 50f, "Seconds for the charge to come back.");
            NoelleCradleSeconds   = c.Bind("NoelleSeaDragonsCradle", "Seconds", 6f, "How long the water dome stands.");
            // Per its description, every player inside this radius is safe from all attacks while
            // the dome stands, and the push force below moves monsters back out.
            NoelleCradleRadius    = c.Bind("NoelleSeaDragonsCradle", "Radius", 3f, "Size of the dome (meters). Every player inside is safe from all attacks.");
            NoelleCradlePush      = c.Bind("NoelleSeaDragonsCradle", "PushForce", 12f, "How hard monsters that wander into the dome are pushed back out.");
            NoelleArmorCharges    = c.Bind("NoelleValkyrieArmor", "Charges", 1, "Max charges.");
            NoelleArmorRecharge   = c.Bind("NoelleValkyrieArmor", "RechargeSeconds", 75f, "Seconds for the charge to come back.");
            NoelleArmorSeconds    = c.Bind("NoelleValkyrieArmor", "Seconds", 20f, "How long the water armor lasts.");
            // Same meaning as the other DamageTaken entries: the share still taken. At 0.5, a 30
            // hit lands as 15.
            NoelleArmorDamageTaken= c.Bind("NoelleValkyrieArmor", "DamageTaken", 0.5f, "Share of damage you still take while armored (0.5 = half).");
            NoelleArmorSpeed      = c.Bind("NoelleValkyrieArmor", "SpeedMultiplier", 1.3f, "How much faster you move while armored.");
            NoelleLairCharges     = c.Bind("NoelleDragonsLair", "Charges", 1, "Max charges.");
            NoelleLairRecharge    = c.Bind("NoelleDragonsLair", "RechargeSeconds", 160f, "Seconds for the charge to come back.");
            NoelleLairSeconds     = c.Bind("NoelleDragonsLair", "Seconds", 7f, "How long the room stays flooded.");
            NoelleLairRadius      = c.Bind("NoelleDragonsLair", "Radius", 11f, "How far the flood spreads around you (meters).");
            // Spacing between spear bursts. Over the default 7 s, that is 7 / 0.45 = 15.6
            // intervals, so about 15 bursts.
            NoelleLairStrikeEvery = c.Bind("NoelleDragonsLair", "StrikeEverySeconds", 0.45f, "How often water spears burst up under monsters.");
            // An int count per burst. At 15 bursts with 3 targets each, up to 45 spears of 18
            // damage are spread among the monsters in range.
            NoelleLairTargetsPerStrike = c.Bind("NoelleDragonsLair", "TargetsPerStrike", 3, "How many monsters are speared each time.");
            NoelleLairEnemyDamage = c.Bind("NoelleDragonsLair", "EnemyDamage", 18, "Damage of each spear to a monster.");
            NoelleLairPropDamage  = c.Bind("NoelleDragonsLair", "PropDamage", 60, "Damage of each spear to breakable objects next to the monster.");
            // The last Secret flag, so each of the five methods ends by binding a bool Secret
            // entry for its wand's hidden spell.
            NoelleLairSecret      = c.Bind("NoelleDragonsLair", "Secret", true, "Hide Dragon's Lair from the wand's spell list (it still works by voice).");
        }
    }
}
