/*
 * Registers the BepInEx configuration entries for five wands (Obito, Orihime, Orochimaru, Pain and
 * Piccolo) and stores each returned ConfigEntry in a static member of the partial Cfg class. Each
 * Bind method takes the same ConfigFile and follows one pattern. It binds a wand display name,
 * then voice phrases under the shared Incantations section, then one section per spell with
 * charges, recharge time and tuning numbers. ConfigFile.Bind reads the saved value when the
 * section and key already exist in the file and otherwise uses the default. These methods must
 * therefore run before anything reads the fields they assign, since an unassigned field is still
 * null.
 */
using System;
using BepInEx.Configuration;
using UnityEngine;

namespace JujutsuWand
{
    internal static partial class Cfg
    {
        /// <summary>
        /// Binds the Obito settings: four phrases, then the Kamui, Warp, Izanagi and Ten Tails
        /// sections. Each entry's value type comes from the C# type of its default. So 90f gives a
        /// float entry, 1 gives an int and true gives a bool. Writing 90 instead of 90f would bind
        /// the same key as an int instead.
        /// </summary>
        private static void BindObito(ConfigFile c)
        {
            // Each wand section holds only WandName. The default string applies until a player
            // edits the .cfg file, where BepInEx writes the description as a comment above the
            // key.
            ObitoWandName = c.Bind("ObitoWand", "WandName", "Obito Wand",
                "Name shown in the shop and when holding the wand.");

            // Every wand's phrases share the one Incantations section, so each key there must be
            // unique across all wands. The key ObitoKamui here doesn't clash with the ObitoKamui
            // section below, because BepInEx identifies an entry by section and key together.
            ObitoKamuiPhrase = c.Bind("Incantations", "ObitoKamui", "KAMUI",
                "Obito Wand. Say 'kamui' (say it again to end it early). Restart the game after changing.");
            ObitoWarpPhrase = c.Bind("Incantations", "ObitoWarp", "WARP",
                "Obito Wand. Say 'warp'. Separate alternatives with |. Restart the game after changing.");
            // The default holds three alternatives separated by |, each a different spelling the
            // recognizer may produce for the same spoken word. The descriptions tell players to
            // use the bar as the separator, so keep that format in the defaults too.
            ObitoIzanagiPhrase = c.Bind("Incantations", "ObitoIzanagi",
                "IZA NAGI | IZZY NAGI | EASY NAGI",
                "Obito Wand. Say 'izanagi' ('izanagi' isn't in the speech dictionary, so it's heard as IZA NAGI). Restart the game after changing.");
            // The second alternative is a shorter form of the first, so either wording matches.
            // Per the description, the same phrase is also spoken again to fire an orb while the
            // form is active.
            ObitoTenTailsPhrase = c.Bind("Incantations", "ObitoTenTailsJinchuriki",
                "TEN TAILS JIN CHU RIKI | TEN TAILS",
                "Obito Wand. Say 'ten tails jinchuriki' (or just 'ten tails'), and again to fire an orb. Restart the game after changing.");

            // Renaming a section or key string loses values players have already saved. Bind would
            // find no matching entry and fall back to the default, and the old line would stay
            // unused in the file.
            ObitoKamuiCharges = c.Bind("ObitoKamui", "Charges", 1, "Max charges.");
            ObitoKamuiRecharge = c.Bind("ObitoKamui", "RechargeSeconds", 90f,
                "Seconds for the charge to come back. Ending Kamui early costs nothing.");
            // A float of seconds. The description lists what intangibility covers; the WalkThrough
            // toggle below only adds passing through monsters and players on top of it.
            ObitoKamuiSeconds = c.Bind("ObitoKamui", "DurationSeconds", 30f,
                "How long you stay intangible: nothing can hurt you, monsters lose interest in you and your voice turns strange.");
            ObitoKamuiWalkThrough = c.Bind("ObitoKamui", "WalkThrough", true,
                "You also walk right through monsters and other players while intangible.");

            // Warp binds only charges and recharge. Its distance has no key in the ObitoWarp
            // section, and the description points players to the Naruto Wand's FlyingRaijin Range
            // setting instead.
            ObitoWarpCharges = c.Bind("ObitoWarp", "Charges", 2, "Max charges. How far you can warp is the Naruto Wand's FlyingRaijin Range setting.");
            // With the default of 2 charges, each used charge comes back on its own 15 second
            // timer, as the description states.
            ObitoWarpRecharge = c.Bind("ObitoWarp", "RechargeSeconds", 15f, "Seconds for each used charge to come back.");

            ObitoIzanagiCharges = c.Bind("ObitoIzanagi", "Charges", 1, "Max charges.");
            ObitoIzanagiRecharge = c.Bind("ObitoIzanagi", "RechargeSeconds", 300f, "Seconds for the charge to come back.");
            // This is the window after casting during which, per the description, one death is
            // undone. The defaults give 180 seconds of cover against a 300 second recharge.
            ObitoIzanagiSeconds = c.Bind("ObitoIzanagi", "DurationSeconds", 180f,
                "How long after casting a death is undone (once).");
            // Kept separate from DurationSeconds: this float sets how far back the player is moved
            // when the save happens, not how long the protection lasts.
            ObitoIzanagiRewindSeconds = c.Bind("ObitoIzanagi", "RewindSeconds", 4f,
                "How far back you retrace your steps when it saves you (seconds).");

            // These charges pay only for entering the Ten Tails form; per the description, firing
            // orbs draws on the Orbs count instead.
            ObitoTenTailsCharges = c.Bind("ObitoTenTails", "Charges", 1, "Max charges. Firing orbs doesn't use charges.");
            ObitoTenTailsRecharge = c.Bind("ObitoTenTails", "RechargeSeconds", 120f, "Seconds for the charge to come back.");
            ObitoTenTailsSeconds = c.Bind("ObitoTenTails", "DurationSeconds", 60f,
                "How long the orbs float behind you (they also go once they've all been fired).");
            // An int count. The 1 to 12 span is given in the description text; this call passes
            // only a default and a description.
            ObitoTenTailsOrbs = c.Bind("ObitoTenTails", "Orbs", 8, "How many orbs float behind you (1 to 12).");
            ObitoTenTailsRange = c.Bind("ObitoTenTails", "Range", 40f, "How far a fired orb flies (meters).");
            // Together with Range, this sets flight time. With the defaults, 40 m at 28 m/s is
            // about 1.4 seconds (40 / 28 ≈ 1.43).
            ObitoTenTailsOrbSpeed = c.Bind("ObitoTenTails", "OrbSpeed", 28f, "How fast a fired orb flies (meters per second).");
            ObitoTenTailsOrbRadius = c.Bind("ObitoTenTails", "OrbBlastRadius", 2f, "How far an orb's impact reaches (meters).");
            // With the defaults, 80 damage against a typical 100-health monster takes two orbs to
            // kill.
            ObitoTenTailsEnemyDamage = c.Bind("ObitoTenTails", "EnemyDamage", 80,
                "Damage an orb does to monsters (most have 100 health).");
            // Applies only when the separate FriendlyFire setting is on, and per the description
            // never to the caster.
            ObitoTenTailsPlayerDamage = c.Bind("ObitoTenTails", "PlayerDamage", 35,
                "Damage an orb does to other players when FriendlyFire is on (never you).");
            ObitoTenTailsPropDamage = c.Bind("ObitoTenTails", "PropDamage", 150, "Damage an orb does to breakable objects.");
            ObitoTenTailsBlockBehind = c.Bind("ObitoTenTails", "BlockFromBehind", true,
                "While orbs are left, hits that come from behind you are blocked.");
            // The description warns that the color change depends on finding the hair on the
            // player model, so it may not show on every model.
            ObitoTenTailsWhiteHair = c.Bind("ObitoTenTails", "WhiteHair", true,
                "Your hair turns white while the orbs float behind you (if the player model's hair can be found).");
        }

        /// <summary>
        /// Binds the Orihime settings: five phrases, then one section per spell. It has no access
        /// modifier, which in C# makes it private like BindObito.
        /// </summary>
        static void BindOrihime(ConfigFile c)
        {
            OrihimeWandName = c.Bind("OrihimeWand", "WandName", "Orihime Wand",
                "Name shown in the shop and when holding the wand.");
            // Each Orihime phrase pairs a syllable-split spelling with an English rendering as its
            // second alternative, so players can say either one.
            OrihimeSantenPhrase = c.Bind("Incantations", "OrihimeSantenKesshun", "SANTEN KESS SHUN | THREE HEAVEN SHIELD",
                "Orihime Wand spell. Say 'santen kesshun'. Separate alternatives with |. Restart the game after changing.");
            OrihimeSotenPhrase = c.Bind("Incantations", "OrihimeSotenKisshun", "SO TEN KISS SHUN | DOUBLE HEAVEN HEAL",
                "Orihime Wand spell. Say 'soten kisshun'. Separate alternatives with |. Restart the game after changing.");
            OrihimeKotenPhrase = c.Bind("Incantations", "OrihimeKotenZanshun", "KO TEN ZAN SHUN | LONE HEAVEN SLASH",
                "Orihime Wand spell. Say 'koten zanshun'. Separate alternatives with |. Restart the game after changing.");
            OrihimeShitenPhrase = c.Bind("Incantations", "OrihimeShitenKoshun", "SHE TEN KO SHUN | FOUR HEAVEN REFLECT",
                "Orihime Wand spell. Say 'shiten koshun'. Separate alternatives with |. Restart the game after changing.");
            // Rejection is marked secret in its description. Its place in the spell list is
            // governed by the Secret entry at the end of this method, while the phrase itself
            // stays bound.
            OrihimeRejectPhrase = c.Bind("Incantations", "OrihimeRejection", "I REJECT | REJECTION",
                "Secret Orihime Wand spell. Say 'i reject'. Separate alternatives with |. Restart the game after changing.");

            OrihimeSantenCharges = c.Bind("OrihimeSantenKesshun", "Charges", 2,
                "Max charges.");
            OrihimeSantenRecharge = c.Bind("OrihimeSantenKesshun", "RechargeSeconds", 35f,
                "Seconds for each charge to come back.");
            // The description makes the crosshair teammate the target within this range. With
            // nobody aimed at, the shield goes on the caster instead of the cast being lost.
            OrihimeSantenRange = c.Bind("OrihimeSantenKesshun", "Range", 25f,
                "How far away the teammate you look at can be (meters). With nobody under your crosshair, the shield goes on you.");
            OrihimeSantenSeconds = c.Bind("OrihimeSantenKesshun", "Seconds", 8f,
                "How long the shield lasts.");
            // An int count of blocked hits. The shield ends on whichever comes first, this count
            // or the Seconds value above.
            OrihimeSantenHits = c.Bind("OrihimeSantenKesshun", "Hits", 3,
                "How many hits it blocks before it breaks.");

            OrihimeSotenCharges = c.Bind("OrihimeSotenKisshun", "Charges", 1,
                "Max charges.");
            OrihimeSotenRecharge = c.Bind("OrihimeSotenKisshun", "RechargeSeconds", 50f,
                "Seconds for the charge to come back.");
            OrihimeSotenRadius = c.Bind("OrihimeSotenKisshun", "Radius", 4f,
                "Size of the healing dome, made where you stand (meters).");
            OrihimeSotenSeconds = c.Bind("OrihimeSotenKisshun", "Seconds", 8f,
                "How long the dome lasts.");
            // With the defaults, a player inside the dome for its full 8 seconds at 8 health per
            // second regains 64 of 100 health.
            OrihimeSotenHealPerSecond = c.Bind("OrihimeSotenKisshun", "HealPerSecond", 8,
                "Health per second for every player inside (players have 100).");

            OrihimeKotenCharges = c.Bind("OrihimeKotenZanshun", "Charges", 3,
                "Max charges.");
            OrihimeKotenRecharge = c.Bind("OrihimeKotenZanshun", "RechargeSeconds", 15f,
                "Seconds for each charge to come back.");
            OrihimeKotenRange = c.Bind("OrihimeKotenZanshun", "Range", 20f,
                "How far the little blade flies (meters).");
            // With the defaults, the blade covers its 20 m Range at 24 m/s in about 0.83 seconds.
            OrihimeKotenSpeed = c.Bind("OrihimeKotenZanshun", "Speed", 24f,
                "How fast it flies (meters per second).");
            // The blade cuts through targets, so per the description this damage lands on each
            // monster along its path, not once per cast.
            OrihimeKotenEnemyDamage = c.Bind("OrihimeKotenZanshun", "EnemyDamage", 55,
                "Damage to each monster it cuts through.");
            OrihimeKotenPlayerDamage = c.Bind("OrihimeKotenZanshun", "PlayerDamage", 20,
                "Damage to other players it cuts when FriendlyFire is on (never you).");
            OrihimeKotenPropDamage = c.Bind("OrihimeKotenZanshun", "PropDamage", 80,
                "Damage to breakable objects it cuts.");

            OrihimeShitenCharges = c.Bind("OrihimeShitenKoshun", "Charges", 1,
                "Max charges.");
            OrihimeShitenRecharge = c.Bind("OrihimeShitenKoshun", "RechargeSeconds", 30f,
                "Seconds for the charge to come back.");
            OrihimeShitenSeconds = c.Bind("OrihimeShitenKoshun", "Seconds", 10f,
                "How long the shield waits for an attack.");
            // By these descriptions, the reflected damage is the blocked hit times this
            // multiplier, raised to MinReflectDamage if lower. For example, a 15 damage hit
            // doubles to 30 and is raised to 40, while a 30 damage hit becomes 60.
            OrihimeShitenReflectMultiplier = c.Bind("OrihimeShitenKoshun", "ReflectMultiplier", 2f,
                "The blocked hit's damage is sent back at the monster times this.");
            OrihimeShitenMinDamage = c.Bind("OrihimeShitenKoshun", "MinReflectDamage", 40,
                "The least damage a reflected hit does to the monster.");
            OrihimeShitenStunSeconds = c.Bind("OrihimeShitenKoshun", "StunSeconds", 2.5f,
                "How long the monster is stunned by its own reflected attack.");

            OrihimeRejectCharges = c.Bind("OrihimeRejection", "Charges", 1,
                "Max charges.");
            OrihimeRejectRecharge = c.Bind("OrihimeRejection", "RechargeSeconds", 180f,
                "Seconds for the charge to come back.");
            // The description is joined with + across two lines. It sets an order: downed
            // teammates in range are revived first, and only with nobody down does the cast fully
            // heal the aimed teammate or the caster.
            OrihimeRejectRange = c.Bind("OrihimeRejection", "Range", 25f,
                "A downed teammate whose body is within this distance is brought back (meters). With nobody down, "
                + "it fully heals the teammate you look at, or you.");
            OrihimeRejectGraceSeconds = c.Bind("OrihimeRejection", "GraceSeconds", 3f,
                "How long a brought-back teammate can't be hurt.");
            // A bool that only hides Rejection from the displayed spell list. Per the description,
            // the voice phrase still casts it.
            OrihimeRejectSecret = c.Bind("OrihimeRejection", "Secret", true,
                "Hide Rejection from the wand's spell list (it still works by voice).");
        }

        /// <summary>
        /// Binds the Orochimaru settings: four phrases, then the Striking Shadow Snakes, Sword of
        /// Kusanagi, Curse Mark of Heaven and Giant Snake sections. Each spell section starts with
        /// Charges and RechargeSeconds, like the other wands.
        /// </summary>
        static void BindOrochimaru(ConfigFile c)
        {
            OrochimaruWandName = c.Bind("OrochimaruWand", "WandName", "Orochimaru Wand",
                "Name shown in the shop and when holding the wand.");
            ShadowSnakesPhrase = c.Bind("Incantations", "StrikingShadowSnakes", "STRIKING SHADOW SNAKES | SHADOW SNAKES",
                "Orochimaru Wand. Say 'striking shadow snakes' (or just 'shadow snakes'). Restart the game after changing.");
            KusanagiPhrase = c.Bind("Incantations", "SwordOfKusanagi", "SWORD OF KUSANAGI | KUSANAGI",
                "Orochimaru Wand. Say 'sword of kusanagi'. Restart the game after changing.");
            // One phrase drives two outcomes. The description says the aimed target decides
            // between a boost for a player and a curse for a monster, so both the Ally and Enemy
            // entries below belong to this one spell.
            HeavenCursePhrase = c.Bind("Incantations", "CurseMarkOfHeaven", "CURSE MARK OF HEAVEN | MARK OF HEAVEN",
                "Orochimaru Wand. Say 'curse mark of heaven' while aiming at a player (a boost) or a monster (a curse). "
                + "Restart the game after changing.");
            GiantSnakePhrase = c.Bind("Incantations", "GiantSnake", "SUMMONING GIANT SNAKE | GIANT SNAKE",
                "Orochimaru Wand. Say 'summoning giant snake' while aiming where it should burst out. "
                + "Restart the game after changing.");

            ShadowSnakesCharges = c.Bind("StrikingShadowSnakes", "Charges", 3,
                "Max charges.");
            // Per the description, a missed cast returns its charge, so recharge time is spent
            // only on hits.
            ShadowSnakesRecharge = c.Bind("StrikingShadowSnakes", "RechargeSeconds", 12f,
                "Seconds for each used charge to come back. Missing gives it back.");
            ShadowSnakesRange = c.Bind("StrikingShadowSnakes", "Range", 20f,
                "How far the snakes reach (meters).");
            ShadowSnakesBiteDamage = c.Bind("StrikingShadowSnakes", "BiteDamage", 10,
                "Damage of the bite to monsters (also stuns), and to other players when FriendlyFire is on.");
            // Per the description, poison ticks every second after the bite. With the defaults, 4
            // damage over 8 seconds adds up to 32 on top of the 10 damage bite.
            ShadowSnakesPoisonDamage = c.Bind("StrikingShadowSnakes", "PoisonDamage", 4,
                "Poison damage every second after the bite.");
            ShadowSnakesPoisonSeconds = c.Bind("StrikingShadowSnakes", "PoisonSeconds", 8f,
                "How long the poison lasts.");
            ShadowSnakesPropDamage = c.Bind("StrikingShadowSnakes", "PropDamage", 80,
                "Damage of the bite to breakable objects (valuables too when General SpellsBreakValuables is on).");
            // UpgradeInt is passed the entry just returned by the Bind above, along with 3 and 25.
            // It must stay after that Bind, because before it the field is not yet assigned on
            // this run.
            UpgradeInt(ShadowSnakesPropDamage, 3, 25);
            ShadowSnakesYank = c.Bind("StrikingShadowSnakes", "YankToYou", true,
                "The snakes pull the monster or object they bite over to you.");
            // Covers the case with nothing to bite. With this off, the description says the charge
            // is returned instead of pulling the player.
            ShadowSnakesPullYou = c.Bind("StrikingShadowSnakes", "PullYouToWalls", true,
                "Aimed at a wall, floor or ceiling (nothing to bite), the snakes latch on and pull you over to it, "
                + "like Bungee Gum. Off = the charge comes back instead.");
            // A float in metres per second, used only for the wall pull that PullYouToWalls
            // enables.
            ShadowSnakesPullSpeed = c.Bind("StrikingShadowSnakes", "PullSpeed", 24f,
                "How fast the snakes pull you to a wall (meters per second).");

            KusanagiCharges = c.Bind("SwordOfKusanagi", "Charges", 3,
                "Max charges.");
            KusanagiRecharge = c.Bind("SwordOfKusanagi", "RechargeSeconds", 8f,
                "Seconds for each used charge to come back.");
            KusanagiRange = c.Bind("SwordOfKusanagi", "Range", 35f,
                "How far the blade reaches (meters).");
            // Per the description, the stab also stuns the monster, in addition to dealing this
            // damage.
            KusanagiEnemyDamage = c.Bind("SwordOfKusanagi", "EnemyDamage", 70,
                "Damage to the monster the blade stabs (also stuns).");
            KusanagiPlayerDamage = c.Bind("SwordOfKusanagi", "PlayerDamage", 35,
                "Damage to another player the blade stabs when FriendlyFire is on.");
            KusanagiPropDamage = c.Bind("SwordOfKusanagi", "PropDamage", 100,
                "Damage to a breakable object the blade stabs.");

            HeavenCurseCharges = c.Bind("CurseMarkOfHeaven", "Charges", 1,
                "Max charges.");
            // Per the description, casting with nobody under the crosshair returns the charge.
            HeavenCurseRecharge = c.Bind("CurseMarkOfHeaven", "RechargeSeconds", 60f,
                "Seconds for the charge to come back. Nobody under the crosshair gives it back.");
            HeavenCurseRange = c.Bind("CurseMarkOfHeaven", "Range", 15f,
                "How far away the player or monster can be (meters).");
            HeavenCurseAllySeconds = c.Bind("CurseMarkOfHeaven", "AllySeconds", 30f,
                "How long a marked player's boost lasts.");
            // Both ally multipliers default to 1.6, meaning 60 percent more damage and speed. A
            // value of 1 leaves that stat unchanged.
            HeavenCurseDamageMultiplier = c.Bind("CurseMarkOfHeaven", "AllyDamageMultiplier", 1.6f,
                "A marked player's attacks on monsters and objects do this much more damage.");
            HeavenCurseSpeedMultiplier = c.Bind("CurseMarkOfHeaven", "AllySpeedMultiplier", 1.6f,
                "A marked player's walking and running speed multiplier.");
            HeavenCurseEnemySeconds = c.Bind("CurseMarkOfHeaven", "EnemySeconds", 20f,
                "How long a cursed monster suffers.");
            // With the defaults, a 20 second curse divided into 3 second intervals leaves room for
            // six whole intervals. At PainDamage 8 that is 48 damage, and each burst also stuns
            // per the description.
            HeavenCursePainInterval = c.Bind("CurseMarkOfHeaven", "PainIntervalSeconds", 3f,
                "A cursed monster gets a burst of pain this often (it's stunned each time).");
            HeavenCursePainDamage = c.Bind("CurseMarkOfHeaven", "PainDamage", 8,
                "Damage of each burst of pain.");
            // The object counterpart of PainDamage: a cursed breakable object takes this amount
            // with each burst instead.
            HeavenCursePropDamage = c.Bind("CurseMarkOfHeaven", "PropDamage", 25,
                "A cursed breakable object takes this much damage with each burst.");

            GiantSnakeCharges = c.Bind("GiantSnake", "Charges", 1,
                "Max charges.");
            // Per the description, aiming where there is no floor returns the charge.
            GiantSnakeRecharge = c.Bind("GiantSnake", "RechargeSeconds", 120f,
                "Seconds for the charge to come back. No floor to burst out of gives it back.");
            GiantSnakeRange = c.Bind("GiantSnake", "Range", 30f,
                "How far away the snake can burst out (meters).");
            GiantSnakeDuration = c.Bind("GiantSnake", "DurationSeconds", 25f,
                "How long the snake slithers around before sinking back into the ground.");
            // EruptRadius bounds the three Erupt damage values that follow. They apply once, where
            // the snake bursts out; the squeeze and prop values after them apply while it moves.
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
            // With the defaults, a 25 second snake squeezing every 1.2 seconds fits about 20
            // intervals (25 / 1.2 ≈ 20.8). That is up to 400 damage at 20 each.
            GiantSnakeSqueezeInterval = c.Bind("GiantSnake", "SecondsBetweenSqueezes", 1.2f,
                "How often a coiled monster gets squeezed.");
            // Per the description, valuables are excluded here, unlike ShadowSnakes PropDamage,
            // which can hit valuables when the General SpellsBreakValuables setting is on.
            GiantSnakePropDamage = c.Bind("GiantSnake", "PropDamage", 60,
                "Damage to breakable objects the snake slithers through (never valuables).");
            // Distance is measured from either of two points, where the snake came up or the
            // caster, as the description says.
            GiantSnakeReach = c.Bind("GiantSnake", "Reach", 15f,
                "The snake goes after monsters within this distance of where it came up, or of you (meters).");
            // A float multiplier. The description ties a value of 1 to a snake about 13 metres
            // long.
            GiantSnakeSize = c.Bind("GiantSnake", "Size", 1f,
                "The snake's size. 1 = about 13 meters long.");
        }

        /// <summary>
        /// Binds the Pain settings: four phrases, then the Almighty Push, Universal Pull, Planetary
        /// Devastation and Samsara of Heavenly Life sections.
        /// </summary>
        private static void BindPain(ConfigFile c)
        {
            PainWandName = c.Bind("PainWand", "WandName", "Pain Wand",
                "Name shown in the shop and when holding the wand.");
            // The second alternative splits the romanized name into syllables, which the
            // description gives as the form the recognizer hears.
            PainPushPhrase = c.Bind("Incantations", "PainAlmightyPush",
                "ALMIGHTY PUSH | SHIN RA TENSEI",
                "Pain Wand. Say 'almighty push' ('shinra tensei' works too, heard as SHIN RA TENSEI). Separate alternatives with |. Restart the game after changing.");
            PainPullPhrase = c.Bind("Incantations", "PainUniversalPull",
                "UNIVERSAL PULL",
                "Pain Wand. Say 'universal pull'. Separate alternatives with |. Restart the game after changing.");
            PainPlanetaryPhrase = c.Bind("Incantations", "PainPlanetaryDevastation",
                "PLANETARY DEVASTATION | CHI BAKU TENSEI",
                "Pain Wand. Say 'planetary devastation' ('chibaku tensei' works too, heard as CHI BAKU TENSEI). Restart the game after changing.");
            // Marked secret in its description; the Secret entry at the end of this method
            // controls its listing.
            PainSamsaraPhrase = c.Bind("Incantations", "PainSamsaraOfHeavenlyLife",
                "SAMSARA OF HEAVENLY LIFE | HEAVENLY LIFE",
                "Secret Pain Wand spell. Say 'samsara of heavenly life' (or just 'heavenly life'). Restart the game after changing.");

            PainPushCharges = c.Bind("PainAlmightyPush", "Charges", 2, "Max charges.");
            PainPushRecharge = c.Bind("PainAlmightyPush", "RechargeSeconds", 25f,
                "Seconds for each used charge to come back.");
            PainPushRadius = c.Bind("PainAlmightyPush", "Radius", 10f,
                "How far the shockwave reaches around you (meters).");
            // ShatterRadius sits inside Radius. With the defaults, breakable objects within 5 m
            // are destroyed outright, while those from 5 m to 10 m take PropDamage 60 instead, as
            // the two descriptions divide it.
            PainPushShatterRadius = c.Bind("PainAlmightyPush", "ShatterRadius", 5f,
                "Breakable objects this close to you are destroyed outright (meters; valuables only if SpellsBreakValuables is on).");
            // The description says the throw falls off with distance and stops at walls. So 7 m is
            // the upper bound, reached only right next to the caster.
            PainPushDistance = c.Bind("PainAlmightyPush", "ThrowDistance", 7f,
                "How far monsters right next to you are thrown (meters; less further out, and walls stop them).");
            PainPushEnemyDamage = c.Bind("PainAlmightyPush", "EnemyDamage", 25,
                "Damage to each monster the shockwave hits (most have 100 health).");
            PainPushPlayerDamage = c.Bind("PainAlmightyPush", "PlayerDamage", 15,
                "Damage to other players when FriendlyFire is on (never you).");
            PainPushPropDamage = c.Bind("PainAlmightyPush", "PropDamage", 60,
                "Damage to breakable objects further out than ShatterRadius.");
            PainPushForce = c.Bind("PainAlmightyPush", "KnockbackForce", 30f,
                "How hard loose objects (and, with FriendlyFire, players) are thrown.");

            PainPullCharges = c.Bind("PainUniversalPull", "Charges", 2, "Max charges.");
            PainPullRecharge = c.Bind("PainUniversalPull", "RechargeSeconds", 20f,
                "Seconds for each used charge to come back.");
            PainPullRadius = c.Bind("PainUniversalPull", "Radius", 15f,
                "How far around you things are pulled from (meters). Walls stop the pull partway.");
            PainPullEnemyDamage = c.Bind("PainUniversalPull", "EnemyDamage", 10,
                "Damage to each monster pulled in.");
            // An int where 0 still pulls players but deals no damage. The description says players
            // are pulled only with FriendlyFire on.
            PainPullPlayerDamage = c.Bind("PainUniversalPull", "PlayerDamage", 5,
                "Damage to other players pulled in when FriendlyFire is on (0 = pulled without damage). Players are only pulled with FriendlyFire on.");
            PainPullPlayerForce = c.Bind("PainUniversalPull", "PlayerForce", 14f,
                "How hard other players are yanked toward you when FriendlyFire is on.");
            // A bool that adds loose objects, loot included, to the pull alongside monsters.
            PainPullObjects = c.Bind("PainUniversalPull", "PullObjects", true,
                "Pull loose objects (loot included) to you as well.");

            PainPlanetaryCharges = c.Bind("PainPlanetaryDevastation", "Charges", 1, "Max charges.");
            PainPlanetaryRecharge = c.Bind("PainPlanetaryDevastation", "RechargeSeconds", 120f,
                "Seconds for the charge to come back.");
            PainPlanetaryRadius = c.Bind("PainPlanetaryDevastation", "Radius", 10f,
                "How far from the orb monsters and loose objects are pulled up (meters).");
            // With the defaults, a full cast lasts GatherSeconds plus TrapSeconds: 4 + 8 = 12
            // seconds from cast to crumble.
            PainPlanetaryGatherSeconds = c.Bind("PainPlanetaryDevastation", "GatherSeconds", 4f,
                "How long the orb follows you and pulls things up before the ball of rock closes.");
            PainPlanetaryHoldSeconds = c.Bind("PainPlanetaryDevastation", "TrapSeconds", 8f,
                "How long the closed ball keeps everything trapped before it crumbles.");
            // Per the description, the orb floats lower under a low ceiling, so 4.5 m is the
            // height in open space.
            PainPlanetaryHeight = c.Bind("PainPlanetaryDevastation", "Height", 4.5f,
                "How high above you the orb floats (meters; lower under a low ceiling).");
            PainPlanetaryReleaseDamage = c.Bind("PainPlanetaryDevastation", "ReleaseDamage", 40,
                "Damage to each trapped monster when the ball crumbles and drops it.");
            // These two caps are separate, so with the defaults one ball can hold up to 12
            // monsters and 24 objects at once.
            PainPlanetaryMaxMonsters = c.Bind("PainPlanetaryDevastation", "MaxMonsters", 12,
                "Most monsters one ball can trap.");
            PainPlanetaryMaxObjects = c.Bind("PainPlanetaryDevastation", "MaxObjects", 24,
                "Most loose objects one ball can pick up.");

            PainSamsaraCharges = c.Bind("PainSamsaraOfHeavenlyLife", "Charges", 1, "Max charges.");
            PainSamsaraRecharge = c.Bind("PainSamsaraOfHeavenlyLife", "RechargeSeconds", 300f,
                "Seconds for the charge to come back. Casting it with nobody fallen gives the charge back.");
            // 0 is a special value meaning full health, not a revive at zero health. Any positive
            // int sets the health directly.
            PainSamsaraHealth = c.Bind("PainSamsaraOfHeavenlyLife", "Health", 0,
                "Health the fallen come back with (0 = full health, like the game's own revive).");
            PainSamsaraSecret = c.Bind("PainSamsaraOfHeavenlyLife", "Secret", true,
                "Hide Samsara of Heavenly Life from the wand's spell list (it still works by voice).");
        }

        /// <summary>
        /// Binds the Piccolo settings. Unlike the other methods, it binds each spell's phrase just
        /// before that spell's section instead of grouping all phrases first. The order of the
        /// calls doesn't change which key each entry is stored under.
        /// </summary>
        static void BindPiccolo(ConfigFile c)
        {
            PiccoloWandName = c.Bind("PiccoloWand", "WandName", "Piccolo Wand",
                "Name shown in the shop and when holding the wand.");
            PiccoloCannonPhrase = c.Bind("Incantations", "PiccoloSpecialBeamCannon", "SPECIAL BEAM CANNON | BEAM CANNON",
                "Piccolo Wand. Say 'special beam cannon'. Separate alternatives with |. Restart the game after changing.");

            // The section is named PiccoloBeamCannon while its phrase key is
            // PiccoloSpecialBeamCannon. A search for one name in the .cfg file won't find the
            // other.
            PiccoloCannonCharges = c.Bind("PiccoloBeamCannon", "Charges", 2,
                "Max charges.");
            PiccoloCannonRecharge = c.Bind("PiccoloBeamCannon", "RechargeSeconds", 25f,
                "Seconds for each charge to come back.");
            // With the defaults, the beam fires 1 second after the phrase is recognized. The delay
            // is separate from the 25 second recharge.
            PiccoloCannonChargeSeconds = c.Bind("PiccoloBeamCannon", "ChargeSeconds", 1f,
                "How long the energy gathers at your fingertips before it fires.");
            // The description says the beam stops at the first wall, so walls can cut the 40 m
            // reach short while monsters do not.
            PiccoloCannonRange = c.Bind("PiccoloBeamCannon", "Range", 40f,
                "How far the beam reaches (meters). It drills through every monster on the way to the first wall.");
            PiccoloCannonEnemyDamage = c.Bind("PiccoloBeamCannon", "EnemyDamage", 90,
                "Damage to each monster it pierces.");
            PiccoloCannonPlayerDamage = c.Bind("PiccoloBeamCannon", "PlayerDamage", 30,
                "Damage to other players it pierces (FriendlyFire on).");
            PiccoloCannonPropDamage = c.Bind("PiccoloBeamCannon", "PropDamage", 250,
                "Damage to breakable objects it pierces.");

            PiccoloHellzonePhrase = c.Bind("Incantations", "PiccoloHellzoneGrenade", "HELL ZONE GRENADE | HELL GRENADE",
                "Piccolo Wand. Say 'hellzone grenade' while aiming at a monster. Separate alternatives with |. "
                + "Restart the game after changing.");

            PiccoloHellzoneCharges = c.Bind("PiccoloHellzoneGrenade", "Charges", 1,
                "Max charges.");
            PiccoloHellzoneRecharge = c.Bind("PiccoloHellzoneGrenade", "RechargeSeconds", 35f,
                "Seconds for the charge to come back.");
            PiccoloHellzoneRange = c.Bind("PiccoloHellzoneGrenade", "Range", 25f,
                "How far away the target can be (meters).");
            PiccoloHellzoneBalls = c.Bind("PiccoloHellzoneGrenade", "Balls", 8,
                "How many energy balls surround it.");
            // With the defaults, the 8 balls hold the target for 1.5 seconds and then close in for
            // a 3.5 m blast.
            PiccoloHellzoneHoldSeconds = c.Bind("PiccoloHellzoneGrenade", "HoldSeconds", 1.5f,
                "How long the balls hang around the target (holding a monster in place) before closing in.");
            PiccoloHellzoneRadius = c.Bind("PiccoloHellzoneGrenade", "Radius", 3.5f,
                "Size of the blast when they close in (meters).");
            PiccoloHellzoneEnemyDamage = c.Bind("PiccoloHellzoneGrenade", "EnemyDamage", 80,
                "Damage to monsters in the blast.");
            PiccoloHellzonePlayerDamage = c.Bind("PiccoloHellzoneGrenade", "PlayerDamage", 20,
                "Damage to other players in the blast (FriendlyFire on, never you).");
            PiccoloHellzonePropDamage = c.Bind("PiccoloHellzoneGrenade", "PropDamage", 150,
                "Damage to breakable objects in the blast.");

            PiccoloStretchPhrase = c.Bind("Incantations", "PiccoloStretchArm", "STRETCH ARM | LONG ARM",
                "Piccolo Wand. Say 'stretch arm' while aiming at a teammate or something loose. "
                + "Separate alternatives with |. Restart the game after changing.");

            PiccoloStretchCharges = c.Bind("PiccoloStretchArm", "Charges", 2,
                "Max charges.");
            PiccoloStretchRecharge = c.Bind("PiccoloStretchArm", "RechargeSeconds", 30f,
                "Seconds for each charge to come back.");
            // Per its phrase description, the arm targets a teammate or a loose object, and this
            // float caps how far away that target can be.
            PiccoloStretchRange = c.Bind("PiccoloStretchArm", "Range", 20f,
                "How far your arm reaches (meters).");

            PiccoloRegeneratePhrase = c.Bind("Incantations", "PiccoloRegenerate", "REGENERATE | REGROW",
                "Piccolo Wand. Say 'regenerate'. Separate alternatives with |. Restart the game after changing.");

            PiccoloRegenerateCharges = c.Bind("PiccoloRegenerate", "Charges", 1,
                "Max charges.");
            PiccoloRegenerateRecharge = c.Bind("PiccoloRegenerate", "RechargeSeconds", 50f,
                "Seconds for the charge to come back.");
            PiccoloRegenerateHealth = c.Bind("PiccoloRegenerate", "Health", 50,
                "Health you get back.");
            // With the defaults, 50 health over 2 seconds works out to 25 health per second.
            PiccoloRegenerateSeconds = c.Bind("PiccoloRegenerate", "Seconds", 2f,
                "How long the healing takes.");

            PiccoloGiantPhrase = c.Bind("Incantations", "PiccoloGiantForm", "GIANT FORM | GROW GIANT",
                "Piccolo Wand. Secret Piccolo Wand spell. Say 'giant form'. Separate alternatives with |. "
                + "Restart the game after changing.");

            PiccoloGiantCharges = c.Bind("PiccoloGiantForm", "Charges", 1,
                "Max charges.");
            PiccoloGiantRecharge = c.Bind("PiccoloGiantForm", "RechargeSeconds", 150f,
                "Seconds for the charge to come back.");
            PiccoloGiantSeconds = c.Bind("PiccoloGiantForm", "Seconds", 15f,
                "How long you stay huge.");
            PiccoloGiantScale = c.Bind("PiccoloGiantForm", "Scale", 2.2f,
                "How big you grow.");
            // A share of incoming damage, not a reduction. At 0.5, a 40 damage hit lands as 20,
            // and 1 would leave damage unchanged.
            PiccoloGiantDamageTaken = c.Bind("PiccoloGiantForm", "DamageTaken", 0.5f,
                "Share of damage you still take while huge.");
            PiccoloGiantStompRadius = c.Bind("PiccoloGiantForm", "StompRadius", 3.5f,
                "Size of the stomp around your feet as you walk (meters).");
            PiccoloGiantStompDamage = c.Bind("PiccoloGiantForm", "StompDamage", 25,
                "Damage each stomp does to monsters around you.");
            PiccoloGiantStompPropDamage = c.Bind("PiccoloGiantForm", "StompPropDamage", 80,
                "Damage each stomp does to breakable objects around you.");
            // Per the description, stomps happen only while walking. With the defaults, a 15
            // second form with one stomp per second allows at most 15 stomps of 25 damage each.
            PiccoloGiantStompInterval = c.Bind("PiccoloGiantForm", "StompInterval", 1f,
                "Seconds between stomps while you walk.");
            // As with the other Secret entries, this only hides Giant Form from the spell list;
            // the voice phrase still casts it.
            PiccoloGiantSecret = c.Bind("PiccoloGiantForm", "Secret", true,
                "Hide Giant Form from the wand's spell list (it still works by voice).");
        }
    }
}
