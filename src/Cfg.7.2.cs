/*
 * Registers the mod's settings with BepInEx. Each private static method takes the ConfigFile,
 * calls Bind(section, key, default, description) once per setting, and stores the returned entry
 * in a static member of Cfg for other code to read. The type of each default literal (string, int,
 * float or bool) sets the type of its entry. BepInEx identifies an entry by its section and key
 * together, so a player's saved value is found again only while both strings stay unchanged. None
 * of these methods reads another's entries, so they can run in any order, but each must run before
 * its entries are used.
 */
using BepInEx.Configuration;

namespace JujutsuWand
{
    internal static partial class Cfg
    {
        /// <summary>
        /// Binds the Obito wand's name, its spell phrases and one settings section per spell. It
        /// has no access modifier, which in a class means private, the same as the other Bind
        /// methods here.
        /// </summary>
        static void BindObito(ConfigFile c)
        {
            // Each wand's name entry has its own section, ObitoWand here, apart from the per-spell
            // sections below, so the name and the spell limits show up as separate groups in the
            // config file.
            ObitoWandName = c.Bind("ObitoWand", "WandName", "Obito Wand",
                "Name shown in the shop and when holding the wand.");
            // Every wand's phrases go into the one Incantations section, so these keys have to
            // stay distinct across all the Bind methods. Reusing a key such as ObitoKamui for a
            // different wand would point both at one stored value.
            ObitoKamuiPhrase = c.Bind("Incantations", "ObitoKamui", "KAMUI",
                "Obito Wand. Say 'kamui' (say it again to end it early). Restart the game after changing.");
            ObitoWarpPhrase = c.Bind("Incantations", "ObitoWarp", "WARP",
                "Obito Wand. Say 'warp'. Separate alternatives with |. Restart the game after changing.");
            // The default holds three spellings, with a | and spaces between them. Like the other
            // phrase defaults, it is written in upper case.
            ObitoIzanagiPhrase = c.Bind("Incantations", "ObitoIzanagi", "IZA NAGI | IZZY NAGI | EASY NAGI",
                "Obito Wand. Say 'izanagi' ('izanagi' isn't in the speech dictionary, so it's heard as IZA NAGI). "
                + "Restart the game after changing.");
            // There are two alternatives, the full phrase and the shorter TEN TAILS. Its
            // description says the same phrase both starts the spell and fires an orb.
            ObitoTenTailsPhrase = c.Bind("Incantations", "ObitoTenTailsJinchuriki", "TEN TAILS JIN CHU RIKI | TEN TAILS",
                "Obito Wand. Say 'ten tails jinchuriki' (or just 'ten tails'), and again to fire an orb. "
                + "Restart the game after changing.");

            // Charges takes an int default and RechargeSeconds a float one (90f). Dropping the f
            // would make that entry an int, which changes how its saved value is parsed.
            ObitoKamuiCharges = c.Bind("ObitoKamui", "Charges", 1,
                "Max charges.");
            ObitoKamuiRecharge = c.Bind("ObitoKamui", "RechargeSeconds", 90f,
                "Seconds for the charge to come back. Ending Kamui early costs nothing.");
            ObitoKamuiSeconds = c.Bind("ObitoKamui", "DurationSeconds", 30f,
                "How long you stay intangible: nothing can hurt you, monsters lose interest in you and your voice turns strange.");
            // This is a bool entry, on by default. Its description extends the intangibility that
            // DurationSeconds times to passing through monsters and players as well.
            ObitoKamuiWalkThrough = c.Bind("ObitoKamui", "WalkThrough", true,
                "You also walk right through monsters and other players while intangible.");

            // Warp binds only charges and recharge time. This method gives its distance no setting
            // of its own.
            ObitoWarpCharges = c.Bind("ObitoWarp", "Charges", 2,
                "Max charges. How far you can warp is the Naruto Wand's FlyingRaijin Range setting.");
            ObitoWarpRecharge = c.Bind("ObitoWarp", "RechargeSeconds", 15f,
                "Seconds for each used charge to come back.");

            // Izanagi has both a window and a rewind length. At the defaults, the 180 s in which a
            // death is undone is far longer than the 4 s of movement that is retraced.
            ObitoIzanagiCharges = c.Bind("ObitoIzanagi", "Charges", 1,
                "Max charges.");
            ObitoIzanagiRecharge = c.Bind("ObitoIzanagi", "RechargeSeconds", 300f,
                "Seconds for the charge to come back.");
            ObitoIzanagiSeconds = c.Bind("ObitoIzanagi", "DurationSeconds", 180f,
                "How long after casting a death is undone (once).");
            ObitoIzanagiRewindSeconds = c.Bind("ObitoIzanagi", "RewindSeconds", 4f,
                "How far back you retrace your steps when it saves you (seconds).");

            // The Ten Tails settings are the largest group in this method. Charges covers only
            // summoning the orbs; the Orbs entry sets how many shots that one charge provides.
            ObitoTenTailsCharges = c.Bind("ObitoTenTails", "Charges", 1,
                "Max charges. Firing orbs doesn't use charges.");
            ObitoTenTailsRecharge = c.Bind("ObitoTenTails", "RechargeSeconds", 120f,
                "Seconds for the charge to come back.");
            ObitoTenTailsSeconds = c.Bind("ObitoTenTails", "DurationSeconds", 60f,
                "How long the orbs float behind you (they also go once they've all been fired).");
            // This is bound as a plain int with no AcceptableValueRange, so BepInEx accepts any
            // whole number from the file. This call does not enforce the 1 to 12 in the
            // description.
            ObitoTenTailsOrbs = c.Bind("ObitoTenTails", "Orbs", 8,
                "How many orbs float behind you (1 to 12).");
            // A Range of 40 m at an OrbSpeed of 28 m/s gives an orb that hits nothing about 40 /
            // 28 ≈ 1.4 s of flight.
            ObitoTenTailsRange = c.Bind("ObitoTenTails", "Range", 40f,
                "How far a fired orb flies (meters).");
            ObitoTenTailsOrbSpeed = c.Bind("ObitoTenTails", "OrbSpeed", 28f,
                "How fast a fired orb flies (meters per second).");
            ObitoTenTailsOrbRadius = c.Bind("ObitoTenTails", "OrbBlastRadius", 2f,
                "How far an orb's impact reaches (meters).");
            // At the defaults, one orb takes 80 from a 100-health monster, so two of the eight
            // orbs are enough for one such monster.
            ObitoTenTailsEnemyDamage = c.Bind("ObitoTenTails", "EnemyDamage", 80,
                "Damage an orb does to monsters (most have 100 health).");
            ObitoTenTailsPlayerDamage = c.Bind("ObitoTenTails", "PlayerDamage", 35,
                "Damage an orb does to other players when FriendlyFire is on (never you).");
            ObitoTenTailsPropDamage = c.Bind("ObitoTenTails", "PropDamage", 150,
                "Damage an orb does to breakable objects.");
            // This and WhiteHair are bool switches in the same section, both on by default. They
            // do not depend on each other.
            ObitoTenTailsBlockBehind = c.Bind("ObitoTenTails", "BlockFromBehind", true,
                "While orbs are left, hits that come from behind you are blocked.");
            ObitoTenTailsWhiteHair = c.Bind("ObitoTenTails", "WhiteHair", true,
                "Your hair turns white while the orbs float behind you (if the player model's hair can be found).");
        }

        /// <summary>
        /// Binds three bool switches for the mod's visuals, all on by default. Only GameShading's
        /// description asks for a restart.
        /// </summary>
        private static void BindLook(ConfigFile c)
        {
            GameShading = c.Bind("Look", "GameShading", true,
                "Draw the mod's summons and objects with the game's own shading (its pixel-snapped retro look and the rooms' lighting) instead of plain smooth shading. Restart the game after changing.");
            GameEffects = c.Bind("Look", "GameEffects", true,
                "Use the game's own smoke puffs when things are summoned or vanish, instead of the mod's.");
            // The description names two matches, the toad and the clay spiders. These summons
            // belong to other wands and are not configured in this method.
            GameCreatures = c.Bind("Look", "GameCreatures", true,
                "Summons that have a match among the game's own creatures use that creature, with its animations: Jiraiya's giant toad is the game's frog, and Deidara's clay spiders are the game's spider made of clay.");
        }

        /// <summary>
        /// Binds the Minato wand's name, five phrases and one section per spell. Several of these
        /// spells take their range, speed or damage from the Naruto Wand's sections rather than
        /// binding their own.
        /// </summary>
        private static void BindMinato(ConfigFile c)
        {
            MinatoWandName = c.Bind("MinatoWand", "WandName", "Minato Wand",
                "Name shown in the shop and when holding the wand.");

            // The default is a single spelling, with no | alternatives, unlike the mark phrase
            // below.
            MinatoRaijinPhrase = c.Bind("Incantations", "MinatoFlyingRaijin", "FLYING RAGIN",
                "Minato Wand. Say 'flying raijin' ('raijin' isn't in the speech dictionary; RAGIN sounds the same). Separate alternatives with |. Restart the game after changing.");
            // The default string runs onto its own line but is still one argument. It holds three
            // alternatives separated by |.
            MinatoMarkPhrase = c.Bind("Incantations", "MinatoFlyingThunderGod",
                "FLYING THUNDER GOD | THUNDER GOD MARK | HIRAISHIN",
                "Minato Wand. Say 'flying thunder god' while aiming at someone to mark them; say it again (not aiming at anyone new) to teleport to the mark. Restart the game after changing.");
            MinatoRasenganPhrase = c.Bind("Incantations", "MinatoRasengan", "RASEN GAN",
                "Minato Wand. Say 'rasengan' ('rasengan' isn't in the speech dictionary, so it's heard as RASEN GAN). Restart the game after changing.");
            MinatoReaperPhrase = c.Bind("Incantations", "MinatoReaperDeathSeal", "REAPER DEATH SEAL",
                "Minato Wand. Say 'reaper death seal' while aiming at a monster or an object. Restart the game after changing.");
            MinatoFlashPhrase = c.Bind("Incantations", "MinatoFlashRasengan", "FLASH RASEN GAN",
                "Secret Minato Wand spell. Say 'flash rasengan' (heard as FLASH RASEN GAN). Restart the game after changing.");

            // Charges and RechargeSeconds reappear as key names in almost every section. BepInEx
            // keeps them apart by section, so MinatoFlyingRaijin.Charges and ObitoWarp.Charges are
            // separate entries.
            MinatoRaijinCharges = c.Bind("MinatoFlyingRaijin", "Charges", 2, "Max charges. How far you can teleport is the Naruto Wand's FlyingRaijin Range.");
            MinatoRaijinRecharge = c.Bind("MinatoFlyingRaijin", "RechargeSeconds", 15f, "Seconds for each used charge to come back.");

            // The description says that marking and teleporting each use a charge. The default of
            // 2 therefore covers one mark followed by one teleport.
            MinatoMarkCharges = c.Bind("MinatoThunderGodMark", "Charges", 2, "Max charges. Marking someone and teleporting to the mark each use one.");
            MinatoMarkRecharge = c.Bind("MinatoThunderGodMark", "RechargeSeconds", 12f,
                "Seconds for each used charge to come back. Casting with no mark and nobody to mark gives it back.");
            // Range limits only whom you can mark. MarkSeconds, 300 s by default, sets how long
            // the mark stays usable after that.
            MinatoMarkRange = c.Bind("MinatoThunderGodMark", "Range", 40f,
                "How far away the monster or player you mark can be (meters). Teleporting to the mark works from any distance.");
            MinatoMarkSeconds = c.Bind("MinatoThunderGodMark", "MarkSeconds", 300f,
                "How long a mark lasts (it also ends when the marked monster or player dies). Marking someone else replaces it.");

            // Rasengan binds only charges, recharge time and colour here. The description places
            // its range, speed, size and damage in the Naruto Wand's Rasengan section.
            MinatoRasenganCharges = c.Bind("MinatoRasengan", "Charges", 3, "Max charges. Range, speed, size and damage are the Naruto Wand's Rasengan settings.");
            MinatoRasenganRecharge = c.Bind("MinatoRasengan", "RechargeSeconds", 10f, "Seconds for each used charge to come back.");
            // This float is meant to lie between 0 and 1, but like the other fractions here it is
            // bound without a range check.
            MinatoRasenganLightness = c.Bind("MinatoRasengan", "Lightness", 0.4f,
                "How much lighter than the Naruto Wand's blue the orb is (0 = the same blue, 1 = white).");

            MinatoReaperCharges = c.Bind("MinatoReaperDeathSeal", "Charges", 1, "Max charges. Range is the Naruto Wand's ReaperDeathSeal Range.");
            MinatoReaperRecharge = c.Bind("MinatoReaperDeathSeal", "RechargeSeconds", 120f, "Seconds for the charge to come back. Missing gives it back.");

            MinatoFlashCharges = c.Bind("MinatoFlashRasengan", "Charges", 1, "Max charges.");
            MinatoFlashRecharge = c.Bind("MinatoFlashRasengan", "RechargeSeconds", 60f,
                "Seconds for the charge to come back. No monster in front of you gives it back.");
            // The 30 m range covers both ways of picking a target: the monster under the
            // crosshair, or else the nearest one in front of you.
            MinatoFlashRange = c.Bind("MinatoFlashRasengan", "Range", 30f,
                "How far away the monster can be (meters): the one under your crosshair, or else the nearest one in front of you.");
            // At the defaults, the target takes 80 from the landing and also 45 from the shockwave
            // around it, 125 in all. That is more than the 100 health most monsters have.
            MinatoFlashTargetDamage = c.Bind("MinatoFlashRasengan", "TargetDamage", 80,
                "Extra damage to the monster the rasengan lands on (most have 100 health); the shockwave hits it too.");
            MinatoFlashRadius = c.Bind("MinatoFlashRasengan", "ShockwaveRadius", 6f,
                "How far the shockwave reaches from where you land (meters).");
            MinatoFlashEnemyDamage = c.Bind("MinatoFlashRasengan", "EnemyDamage", 45,
                "Shockwave damage to monsters. Also stuns and throws them.");
            MinatoFlashPlayerDamage = c.Bind("MinatoFlashRasengan", "PlayerDamage", 25,
                "Shockwave damage to other players when FriendlyFire is on (never you: you can't be hurt during the strike).");
            MinatoFlashPropDamage = c.Bind("MinatoFlashRasengan", "PropDamage", 100, "Shockwave damage to breakable objects.");
            // Knockback is a float, while the damage values above are ints, so a fractional force
            // such as 16.5 is valid but fractional damage is not.
            MinatoFlashForce = c.Bind("MinatoFlashRasengan", "KnockbackForce", 16f, "How hard the shockwave throws everything.");
            // Each secret spell has its own bool, and all default to true. The description says
            // the spell stays castable by voice even when hidden.
            MinatoFlashSecret = c.Bind("MinatoFlashRasengan", "Secret", true,
                "Hide Flash Rasengan from the wand's spell list (it still works by voice).");
        }
        /// <summary>
        /// Binds the Megumi wand's name, five phrases and one section per summon or domain. The
        /// last two phrases belong to its secret spells.
        /// </summary>
        private static void BindMegumi(ConfigFile c)
        {
            MegumiWandName = c.Bind("MegumiWand", "WandName", "Megumi Wand", "Name shown in the shop and when holding the wand.");

            // DivineDogs is used both as a key in Incantations and as a section name below.
            // Sections and keys are separate, so the two do not clash.
            MegumiDogsPhrase = c.Bind("Incantations", "DivineDogs", "DIVINE DOGS",
                "Megumi Wand. Say 'divine dogs'. Restart the game after changing.");
            MegumiBirdPhrase = c.Bind("Incantations", "SummonBird", "SUMMON BIRD",
                "Megumi Wand. Say 'summon bird'. Restart the game after changing.");
            MegumiElephantPhrase = c.Bind("Incantations", "SummonElephant", "SUMMON ELEPHANT",
                "Megumi Wand. Say 'summon elephant' while aiming where it should land. Restart the game after changing.");
            // Both the long form and the shorter one are listed as alternatives, separated by |.
            MegumiGardenPhrase = c.Bind("Incantations", "ChimeraShadowGarden", "DOMAIN EXPANSION CHIMERA SHADOW GARDEN | CHIMERA SHADOW GARDEN",
                "Secret Megumi Wand spell. Say 'domain expansion chimera shadow garden' (or just 'chimera shadow garden'). Separate alternatives with |. Restart the game after changing.");
            MegumiGeneralPhrase = c.Bind("Incantations", "DivineGeneral", "DIVINE GENERAL",
                "Secret Megumi Wand spell. Say 'divine general'. Restart the game after changing.");

            MegumiDogsCharges = c.Bind("DivineDogs", "Charges", 1, "Max charges.");
            MegumiDogsRecharge = c.Bind("DivineDogs", "RechargeSeconds", 60f, "Seconds for the charge to come back.");
            // The key is Wolves, inside the DivineDogs section. Its int is not limited to 1 to 4
            // here. At the default of 2, the description gives one white wolf and one black.
            MegumiDogsCount = c.Bind("DivineDogs", "Wolves", 2,
                "How many shadow wolves come out (1-4). The first is white, the second black, and so on.");
            MegumiDogsDuration = c.Bind("DivineDogs", "DurationSeconds", 30f, "How long the wolves hunt before they melt back into shadow.");
            MegumiDogsDamage = c.Bind("DivineDogs", "Damage", 20, "Damage each bite does to a monster (also stuns).");
            MegumiDogsPropDamage = c.Bind("DivineDogs", "PropDamage", 50,
                "Damage each bite does to breakable objects. With no monsters around, the wolves maul furniture nearby (never valuables).");
            // A wolf's toughness is counted in hits, not in a health value. The Divine General
            // below uses a Health entry instead.
            MegumiDogsHitsToBreak = c.Bind("DivineDogs", "HitsToBreak", 5, "A wolf melts away after taking this many hits.");

            MegumiBirdCharges = c.Bind("SummonBird", "Charges", 1, "Max charges.");
            MegumiBirdRecharge = c.Bind("SummonBird", "RechargeSeconds", 45f, "Seconds for the charge to come back.");
            // A 12 s duration with a dive every 2 s gives about six dives per summon, each doing
            // 30 damage to a monster.
            MegumiBirdDuration = c.Bind("SummonBird", "DurationSeconds", 12f, "How long the bird circles above you and dive-bombs.");
            MegumiBirdRadius = c.Bind("SummonBird", "Radius", 20f, "The bird dives on monsters within this distance of you (meters).");
            MegumiBirdDiveInterval = c.Bind("SummonBird", "SecondsBetweenDives", 2f, "How often the bird dives.");
            MegumiBirdDamage = c.Bind("SummonBird", "Damage", 30, "Electric shock damage to the monster it dives on (also stuns).");
            MegumiBirdPropDamage = c.Bind("SummonBird", "PropDamage", 40,
                "Damage to breakable objects around each dive. With no monsters around, it dives on furniture nearby (never valuables).");

            MegumiElephantCharges = c.Bind("SummonElephant", "Charges", 1, "Max charges.");
            // The description says landing fails when there is nowhere to land, and that the
            // charge comes back in that case. Range below caps how far the search reaches.
            MegumiElephantRecharge = c.Bind("SummonElephant", "RechargeSeconds", 40f,
                "Seconds for the charge to come back. Nowhere to land gives it back.");
            MegumiElephantRange = c.Bind("SummonElephant", "Range", 30f, "How far away it can land (meters).");
            MegumiElephantRadius = c.Bind("SummonElephant", "CrushRadius", 4f,
                "Everything within this distance of where it lands gets crushed (meters).");
            MegumiElephantEnemyDamage = c.Bind("SummonElephant", "EnemyDamage", 90, "Crush damage to monsters (also stuns).");
            MegumiElephantPlayerDamage = c.Bind("SummonElephant", "PlayerDamage", 25, "Crush damage to other players when FriendlyFire is on (never you).");
            MegumiElephantPropDamage = c.Bind("SummonElephant", "PropDamage", 120, "Crush damage to breakable objects.");
            // The spray has its own damage and force, bound apart from the crush values above. The
            // spray does 10 damage and the crush 90.
            MegumiElephantSprayDamage = c.Bind("SummonElephant", "SprayDamage", 10,
                "Damage from the jet of water it sprays from its trunk after landing.");
            MegumiElephantSprayForce = c.Bind("SummonElephant", "SprayForce", 22f,
                "How hard the water jet knocks monsters back.");

            MegumiGardenCharges = c.Bind("ChimeraShadowGarden", "Charges", 1, "Max charges.");
            MegumiGardenRecharge = c.Bind("ChimeraShadowGarden", "RechargeSeconds", 150f, "Seconds for the charge to come back.");
            // A 25 s domain with an attack every 1.5 s gives a monster that stays inside about 16
            // attacks, about 200 damage at 12 each.
            MegumiGardenDuration = c.Bind("ChimeraShadowGarden", "DurationSeconds", 25f, "How long the domain lasts.");
            MegumiGardenRadius = c.Bind("ChimeraShadowGarden", "Radius", 14f, "Size of the flooded floor (meters).");
            MegumiGardenAttackInterval = c.Bind("ChimeraShadowGarden", "SecondsBetweenAttacks", 1.5f,
                "How often shadow beasts burst out at each monster inside.");
            MegumiGardenDamage = c.Bind("ChimeraShadowGarden", "Damage", 12, "Damage of each shadow beast attack (also stuns).");
            MegumiGardenPropDamage = c.Bind("ChimeraShadowGarden", "PropDamage", 30, "Damage to breakable objects next to a monster that gets attacked.");
            // This is a multiplier, not a speed in meters per second. At the default of 2.2, a
            // sunk player moves 2.2 times their normal speed.
            MegumiGardenSinkSpeed = c.Bind("ChimeraShadowGarden", "SunkSpeedMultiplier", 2.2f,
                "Crouch inside the domain to sink into the shadow: hidden and unhurtable, moving this many times faster. Stand up to resurface.");
            MegumiGardenSecret = c.Bind("ChimeraShadowGarden", "Secret", true,
                "Hide the domain from the wand's spell list (it still works by voice).");

            MegumiGeneralCharges = c.Bind("DivineGeneral", "Charges", 1, "Max charges.");
            MegumiGeneralRecharge = c.Bind("DivineGeneral", "RechargeSeconds", 240f,
                "Seconds for the charge to come back. No room to summon it gives the charge back.");
            MegumiGeneralDuration = c.Bind("DivineGeneral", "DurationSeconds", 40f, "How long the Divine General rampages before it sinks back into shadow.");
            // Health is an int, 600 by default. That is six times the 100 the mod's descriptions
            // give for most monsters.
            MegumiGeneralHealth = c.Bind("DivineGeneral", "Health", 600, "Its health. It's gone when it runs out.");
            MegumiGeneralRange = c.Bind("DivineGeneral", "Range", 20f, "It goes after the nearest living thing within this distance (meters).");
            MegumiGeneralDamage = c.Bind("DivineGeneral", "Damage", 35, "Damage of each blow to a monster (also stuns and knocks back).");
            MegumiGeneralPlayerDamage = c.Bind("DivineGeneral", "PlayerDamage", 25, "Damage of each blow to a player (you included).");
            MegumiGeneralPropDamage = c.Bind("DivineGeneral", "PropDamage", 60, "Damage to breakable objects around each blow.");
            // At the default of 4, the fourth hit from one player, or from one kind of monster, is
            // the point after which that attacker can no longer hurt it.
            MegumiGeneralHitsToAdapt = c.Bind("DivineGeneral", "HitsToAdapt", 4,
                "After this many hits from the same attacker (the same player, or the same kind of monster) it adapts and can't be hurt by them any more.");
            // This defaults to true, so the General attacks every player, including the caster,
            // unless this is turned off. The description marks it as host only.
            MegumiGeneralAttacksPlayers = c.Bind("DivineGeneral", "AttacksPlayers", true,
                "Host only. It attacks every player nearby too, you included, even with FriendlyFire off. Turn off and it only fights monsters.");
            MegumiGeneralSecret = c.Bind("DivineGeneral", "Secret", true,
                "Hide the Divine General from the wand's spell list (it still works by voice).");
        }

        /// <summary>
        /// Binds the Konan wand's name, four phrases and one section per spell. Wings and Dispersal
        /// each have their own fly and climb speed.
        /// </summary>
        private static void BindKonan(ConfigFile c)
        {
            KonanWandName = c.Bind("KonanWand", "WandName", "Konan Wand",
                "Name shown in the shop and when holding the wand.");

            KonanShurikenPhrase = c.Bind("Incantations", "KonanPaperShuriken", "PAPER SHURIKEN",
                "Konan Wand. Say 'paper shuriken'. Separate alternatives with |. Restart the game after changing.");
            // The singular form is also an alternative. The same phrase both opens the wings and
            // folds them away again.
            KonanWingsPhrase = c.Bind("Incantations", "KonanPaperWings", "PAPER WINGS | PAPER WING",
                "Konan Wand. Say 'paper wings' to fly; say it again while flying to fold them away. Restart the game after changing.");
            KonanDispersalPhrase = c.Bind("Incantations", "KonanPaperDispersal", "PAPER DISPERSAL | PAPER SCATTER",
                "Konan Wand. Say 'paper dispersal' to scatter into paper; say it again to reform where the paper is. Restart the game after changing.");
            KonanOceanPhrase = c.Bind("Incantations", "KonanPaperOcean", "PAPER OCEAN | SEA OF PAPER",
                "Secret Konan Wand spell. Say 'paper ocean'. Restart the game after changing.");

            // This section has the highest charge count in the file: 8 charges, each taking 2.5 s
            // to come back.
            KonanShurikenCharges = c.Bind("KonanPaperShuriken", "Charges", 8, "Max charges.");
            KonanShurikenRecharge = c.Bind("KonanPaperShuriken", "RechargeSeconds", 2.5f,
                "Seconds for each used charge to come back.");
            KonanShurikenRange = c.Bind("KonanPaperShuriken", "Range", 40f,
                "How far away the shuriken can land (meters).");
            KonanShurikenRadius = c.Bind("KonanPaperShuriken", "Radius", 1.6f,
                "Size of the area the shuriken cut where they land (meters), like Slice.");
            // At the defaults, one cast cuts 3 times for 13 damage each, 39 to a monster. Three
            // casts therefore pass 100 health.
            KonanShurikenHits = c.Bind("KonanPaperShuriken", "Hits", 3,
                "How many times the stream cuts what it lands on (a fraction of a second apart).");
            KonanShurikenEnemyDamage = c.Bind("KonanPaperShuriken", "EnemyDamage", 13,
                "Damage to monsters per cut (most have 100 health).");
            KonanShurikenPlayerDamage = c.Bind("KonanPaperShuriken", "PlayerDamage", 9,
                "Damage per cut to other players when FriendlyFire is on (never you).");
            KonanShurikenPropDamage = c.Bind("KonanPaperShuriken", "PropDamage", 25,
                "Damage per cut to breakable objects.");
            KonanShurikenForce = c.Bind("KonanPaperShuriken", "KnockbackForce", 4f,
                "Knockback applied by each cut.");
            // Stars changes only how many shuriken are drawn. It affects neither the number of
            // cuts nor the damage.
            KonanShurikenStars = c.Bind("KonanPaperShuriken", "Stars", 8,
                "How many paper shuriken are drawn in the stream (looks only).");

            KonanWingsCharges = c.Bind("KonanPaperWings", "Charges", 1, "Max charges.");
            KonanWingsRecharge = c.Bind("KonanPaperWings", "RechargeSeconds", 60f,
                "Seconds for the charge to come back. Folding the wings away early is free.");
            KonanWingsDuration = c.Bind("KonanPaperWings", "DurationSeconds", 30f, "How long you can fly.");
            // Flight uses two speeds: FlySpeed, 11 m/s, for moving where you look, and ClimbSpeed,
            // 6 m/s, for going up or down.
            KonanWingsSpeed = c.Bind("KonanPaperWings", "FlySpeed", 11f,
                "Flying speed (meters per second). Fly where you look; jump goes up, crouch goes down.");
            KonanWingsClimb = c.Bind("KonanPaperWings", "ClimbSpeed", 6f,
                "Up/down speed while holding jump or crouch (meters per second).");
            KonanWingsThirdPerson = c.Bind("KonanPaperWings", "ThirdPersonCamera", true,
                "Switch to the third-person view while flying, so you can see your wings.");

            KonanDispersalCharges = c.Bind("KonanPaperDispersal", "Charges", 1, "Max charges.");
            KonanDispersalRecharge = c.Bind("KonanPaperDispersal", "RechargeSeconds", 45f,
                "Seconds for the charge to come back. Reforming early is free.");
            // The key here is MaxSeconds rather than the DurationSeconds used in other sections. A
            // user's saved value lives under this exact name.
            KonanDispersalSeconds = c.Bind("KonanPaperDispersal", "MaxSeconds", 12f,
                "Longest you can stay scattered (you reform wherever the paper is when it runs out).");
            KonanDispersalSpeed = c.Bind("KonanPaperDispersal", "FlySpeed", 14f,
                "How fast the paper cloud flies (meters per second). It goes where you look; jump goes up, crouch goes down.");
            KonanDispersalClimb = c.Bind("KonanPaperDispersal", "ClimbSpeed", 8f,
                "Up/down speed of the paper cloud (meters per second).");

            KonanOceanCharges = c.Bind("KonanPaperOcean", "Charges", 1, "Max charges.");
            KonanOceanRecharge = c.Bind("KonanPaperOcean", "RechargeSeconds", 180f,
                "Seconds for the charge to come back.");
            KonanOceanRadius = c.Bind("KonanPaperOcean", "Radius", 14f,
                "Size of the sea of paper tags around you (meters).");
            KonanOceanDuration = c.Bind("KonanPaperOcean", "DurationSeconds", 8f,
                "How long the tags keep going off.");
            // An 8 s duration at 6 blasts per second gives about 48 explosions. With AimAtMonsters
            // at 0.55, about 26 of them are the share aimed under monsters.
            KonanOceanBlastsPerSecond = c.Bind("KonanPaperOcean", "BlastsPerSecond", 6f,
                "How many tags go off each second.");
            KonanOceanBlastRadius = c.Bind("KonanPaperOcean", "BlastRadius", 2.4f,
                "Size of each tag's explosion (meters).");
            // This is a float share from 0 to 1, bound without a range check like the others.
            KonanOceanAimAtMonsters = c.Bind("KonanPaperOcean", "AimAtMonsters", 0.55f,
                "Share of the tags (0 to 1) that go off right under a monster instead of anywhere in the sea.");
            KonanOceanEnemyDamage = c.Bind("KonanPaperOcean", "EnemyDamage", 22,
                "Damage per explosion to monsters.");
            KonanOceanPlayerDamage = c.Bind("KonanPaperOcean", "PlayerDamage", 15,
                "Damage per explosion to other players when FriendlyFire is on (never you).");
            KonanOceanPropDamage = c.Bind("KonanPaperOcean", "PropDamage", 60,
                "Damage per explosion to breakable objects.");
            KonanOceanSecret = c.Bind("KonanPaperOcean", "Secret", true,
                "Hide Paper Ocean from the wand's spell list (it still works by voice).");
        }

        /// <summary>
        /// Binds the host-only settings for custom wands found as dungeon loot: an on/off switch, a
        /// name list and a chance.
        /// </summary>
        private static void BindLoot(ConfigFile c)
        {
            LootEnabled = c.Bind("MapLoot", "Enabled", true,
                "Host only. Some of the stronger custom wands can turn up in the dungeon, in the places the game's own wands do (chests and other loot spots).");
            // The list is one string, not an array. Names are separated by commas with spaces
            // after them, and one listed name, Shadow Magician, contains a space itself, so the
            // list cannot be split on whitespace.
            LootWands = c.Bind("MapLoot", "Wands",
                "Jujutsu, Kakashi, Naruto, Sasuke, Bleach, Megumi, Yuta, Jogo",
                "Host only. Custom wands that can be found in the dungeon, separated by commas, by their short names: Jujutsu, Ron, Pookachee, Crackwand, Naruto, Bleach, Nen, Sasuke, Pokeyman2, Transmutation, Shadow Magician, Sakura, Kakashi, Sai, Yamato, Jiraiya, Orochimaru, Gaara, Deidara, Megumi, Yuta, Jogo, Dagon.");
            // Per its description, the default 0.35 means about 35 out of 100 loot spots that give
            // one of the game's wands give a listed custom wand instead.
            LootChance = c.Bind("MapLoot", "Chance", 0.35f,
                "Host only. When a loot spot in the dungeon gives one of the game's wands, the chance it's one of the wands above instead (0 = never, 1 = always).");
        }
    }
}
