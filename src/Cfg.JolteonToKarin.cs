/*
 * Registers the BepInEx settings for five wands, with one private static method per wand. Each
 * method takes the shared ConfigFile and stores every returned ConfigEntry in a static member of
 * the partial Cfg class. A method binds the wand's display name first, then its voice phrases in
 * the shared Incantations section, then the settings for each spell, one section per spell. Each
 * entry's type follows its default literal: a plain whole number gives int, an f suffix gives
 * float, true gives bool and quoted text gives string. Bind returns the value already in the file,
 * or writes the default when there is none, so these methods must run before any of the stored
 * entries is read.
 */
using BepInEx.Configuration;

namespace JujutsuWand
{
    internal static partial class Cfg
    {
        // JolteonWand
        private static void BindJolteon(ConfigFile c)
        {
            // Every wand stores its name under the key WandName. The key can repeat across the
            // Bind methods because an entry is identified by its section and key together, and
            // each wand uses its own section.
            JolteonWandName               = c.Bind("JolteonWand", "WandName", "Jolteon Wand", "Name shown in the shop and when holding the wand.");

            // All wands put their phrases in the one Incantations section, so these keys must
            // differ across wands; the Jolteon ones do this with a wand-name prefix. Each value is
            // a single string, and the description tells players to separate the alternatives in
            // it with |.
            JolteonPinPhrase              = c.Bind("Incantations", "JolteonPinMissile", "PIN MISSILE | NEEDLE BURST", "Jolteon Wand. Say 'pin missile' (or 'needle burst') while aiming. Separate alternatives with |. Restart the game after changing.");
            JolteonWavePhrase             = c.Bind("Incantations", "JolteonThunderWave", "THUNDER WAVE | PARALYZE", "Jolteon Wand. Say 'thunder wave' (or 'paralyze') while looking at a monster. Restart the game after changing.");
            JolteonAgilityPhrase          = c.Bind("Incantations", "JolteonAgility", "AGILITY | LIGHTNING SPEED", "Jolteon Wand. Say 'agility' (or 'lightning speed'). Restart the game after changing.");
            JolteonSwitchPhrase           = c.Bind("Incantations", "JolteonVoltSwitch", "VOLT SWITCH | VOLT SWAP", "Jolteon Wand. Say 'volt switch' (or 'volt swap'). Restart the game after changing.");
            // The Discharge phrase is bound like the others. Whether the spell is listed depends
            // on JolteonDischargeSecret further down, and its description says the voice phrase
            // keeps working either way.
            JolteonDischargePhrase        = c.Bind("Incantations", "JolteonDischarge", "DISCHARGE | FULL DISCHARGE", "Secret Jolteon Wand spell. Say 'discharge'. Restart the game after changing.");

            // Keys such as Charges and RechargeSeconds repeat in every spell section, and the
            // section name keeps them apart. Charges becomes an int entry and RechargeSeconds a
            // float one because of their default literals. The member that stores each entry must
            // use the same type argument, or the assignment will not compile.
            JolteonPinCharges             = c.Bind("JolteonPinMissile", "Charges", 3, "Max charges.");
            JolteonPinRecharge            = c.Bind("JolteonPinMissile", "RechargeSeconds", 15f, "Seconds for each used charge to come back.");
            // With the defaults, one cast fires 5 needles at 16 damage each, so a monster hit by
            // every needle takes 80. At 0.08 seconds apart, there are 4 gaps between the first and
            // fifth needle, so the fifth trails the first by 0.32 seconds.
            JolteonPinCount               = c.Bind("JolteonPinMissile", "Needles", 5, "How many needles each cast fires.");
            JolteonPinGap                 = c.Bind("JolteonPinMissile", "SecondsBetweenNeedles", 0.08f, "Time between needles (they follow your aim as you turn).");
            JolteonPinSpread              = c.Bind("JolteonPinMissile", "SpreadDegrees", 3f, "How far each needle can stray from your aim (degrees).");
            JolteonPinRange               = c.Bind("JolteonPinMissile", "Range", 30f, "How far the needles fly (meters).");
            JolteonPinEnemyDamage         = c.Bind("JolteonPinMissile", "EnemyDamage", 16, "Damage each needle does to a monster.");
            JolteonPinPlayerDamage        = c.Bind("JolteonPinMissile", "PlayerDamage", 5, "Damage each needle does to another player when FriendlyFire is on.");
            JolteonPinPropDamage          = c.Bind("JolteonPinMissile", "PropDamage", 25, "Damage each needle does to a breakable object.");

            JolteonWaveCharges            = c.Bind("JolteonThunderWave", "Charges", 2, "Max charges.");
            // The description promises the charge back when no monster is under the crosshair.
            // Several spells below make the same promise for their own cases where nothing is hit.
            JolteonWaveRecharge           = c.Bind("JolteonThunderWave", "RechargeSeconds", 30f, "Seconds for each used charge to come back. No monster under the crosshair gives the charge back.");
            JolteonWaveRange              = c.Bind("JolteonThunderWave", "Range", 25f, "How far it reaches (meters).");
            JolteonWaveSeconds            = c.Bind("JolteonThunderWave", "DurationSeconds", 8f, "How long the monster stays paralysed.");
            // The defaults lock the monster for 0.7 seconds out of every 1.2. Over the 8-second
            // duration that is about 6 seizes (8 / 1.2 ≈ 6.7), or about 18 damage at 3 per seize.
            JolteonWaveFreeze             = c.Bind("JolteonThunderWave", "SeizeSeconds", 0.7f, "Each time the paralysis seizes, the monster is locked up for this long.");
            // SeizeEverySeconds should not be smaller than SeizeSeconds for the description's
            // meaning to hold. When the two are equal, each lock ends just as the next one starts.
            JolteonWaveGap                = c.Bind("JolteonThunderWave", "SeizeEverySeconds", 1.2f, "How often the paralysis seizes it. Equal to SeizeSeconds = it can't move at all.");
            JolteonWaveDamage             = c.Bind("JolteonThunderWave", "DamagePerSeize", 3, "Damage each seize does (0 = none).");

            JolteonAgilityCharges         = c.Bind("JolteonAgility", "Charges", 1, "Max charges.");
            JolteonAgilityRecharge        = c.Bind("JolteonAgility", "RechargeSeconds", 45f, "Seconds for the charge to come back.");
            JolteonAgilitySeconds         = c.Bind("JolteonAgility", "DurationSeconds", 15f, "How long the speed lasts.");
            // The value scales speed rather than adding to it: 2 doubles the speed, and 1 would
            // leave it unchanged.
            JolteonAgilityMultiplier      = c.Bind("JolteonAgility", "SpeedMultiplier", 2f, "How much faster you move (2 = double).");

            JolteonSwitchCharges          = c.Bind("JolteonVoltSwitch", "Charges", 2, "Max charges.");
            // The refund happens only when both parts fail: nothing to zap and no teammate to swap
            // with.
            JolteonSwitchRecharge         = c.Bind("JolteonVoltSwitch", "RechargeSeconds", 35f, "Seconds for each used charge to come back. With nothing to zap and no teammate to swap with, the charge comes back.");
            JolteonSwitchZapRange         = c.Bind("JolteonVoltSwitch", "ZapRange", 25f, "How far the zap reaches (meters).");
            // The zap and the swap have separate ranges, 25 and 40 meters by default. A teammate
            // 30 meters away can therefore be swapped with even when no zap target is in reach.
            JolteonSwitchMateRange        = c.Bind("JolteonVoltSwitch", "SwapRange", 40f, "You swap places with the nearest teammate within this distance (meters).");
            JolteonSwitchEnemyDamage      = c.Bind("JolteonVoltSwitch", "EnemyDamage", 35, "Damage the zap does to a monster (also stuns).");
            JolteonSwitchPlayerDamage     = c.Bind("JolteonVoltSwitch", "PlayerDamage", 10, "Damage the zap does to another player when FriendlyFire is on.");
            JolteonSwitchPropDamage       = c.Bind("JolteonVoltSwitch", "PropDamage", 50, "Damage the zap does to a breakable object.");

            JolteonDischargeCharges       = c.Bind("JolteonDischarge", "Charges", 1, "Max charges.");
            JolteonDischargeRecharge      = c.Bind("JolteonDischarge", "RechargeSeconds", 120f, "Seconds for the charge to come back.");
            // By the description, a monster must be both within Radius and visible from the caster
            // to be struck.
            JolteonDischargeRadius        = c.Bind("JolteonDischarge", "Radius", 12f, "Lightning reaches every monster this close to you that you could see (meters).");
            JolteonDischargeEnemyDamage   = c.Bind("JolteonDischarge", "EnemyDamage", 75, "Damage to each monster struck (also stuns).");
            JolteonDischargePropDamage    = c.Bind("JolteonDischarge", "PropDamage", 60, "Damage to each breakable object struck.");
            // MaxTargets caps how many things one cast can strike. With the defaults, a 12-meter
            // radius holding 30 eligible targets strikes at most 24 of them.
            JolteonDischargeMaxTargets    = c.Bind("JolteonDischarge", "MaxTargets", 24, "Most things one discharge can strike.");
            // Secret defaults to true, so Discharge is hidden from the spell list unless a player
            // turns it off.
            JolteonDischargeSecret        = c.Bind("JolteonDischarge", "Secret", true, "Hide Discharge from the wand's spell list (it still works by voice).");
        }

        // JuliusWand
        private static void BindJulius(ConfigFile c)
        {
            JuliusWandName                = c.Bind("JuliusWand", "WandName", "Julius Wand", "Name shown in the shop and when holding the wand.");

            // Besides the full words, the default lists TIME BOM and CLOCK BOM as alternatives
            // that a player can say to cast the spell.
            JuliusBombPhrase              = c.Bind("Incantations", "JuliusTimeBomb", "TIME BOMB | CLOCK BOMB | TIME BOM | CLOCK BOM", "Julius Wand. Say 'time bomb'. Separate alternatives with |. Restart the game after changing.");
            // Upgrade receives the entry that was just bound, so this call must come after Bind.
            // The array passed to it holds only the two full-word alternatives that also open the
            // current default. The effect on the entry is decided by Upgrade, together with the
            // number 11.
            Upgrade(JuliusBombPhrase, 11, new string[] { "TIME BOMB | CLOCK BOMB" });
            JuliusStasisPhrase            = c.Bind("Incantations", "JuliusChronoStasis", "CHRONO STASIS | TIME STASIS", "Julius Wand. Say 'chrono stasis'. Restart the game after changing.");
            JuliusAccelPhrase             = c.Bind("Incantations", "JuliusTimeAcceleration", "TIME ACCELERATION | TIME BOOST", "Julius Wand. Say 'time acceleration'. Restart the game after changing.");
            // According to the description, the spoken word is heard as CHRONO ANNA STASIS. The
            // default uses that split form so the phrase matches what is heard.
            JuliusRewindPhrase            = c.Bind("Incantations", "JuliusChronoAnastasis", "CHRONO ANNA STASIS | TIME REWIND", "Julius Wand. Say 'chrono anastasis' (heard as CHRONO ANNA STASIS). Restart the game after changing.");
            JuliusStopPhrase              = c.Bind("Incantations", "JuliusTimeStop", "TIME STOP | STOP TIME", "Secret Julius Wand spell. Say 'time stop'. Restart the game after changing.");

            JuliusBombCharges             = c.Bind("JuliusTimeBomb", "Charges", 2, "Max charges.");
            JuliusBombRecharge            = c.Bind("JuliusTimeBomb", "RechargeSeconds", 22f, "Seconds for each used charge to come back.");
            // By the description, the clock sticks to a monster or object it is set on, and
            // otherwise stays where it was placed.
            JuliusBombRange               = c.Bind("JuliusTimeBomb", "Range", 25f, "How far away you can set the clock (meters). On a monster or object it sticks to it; otherwise it waits on the spot.");
            JuliusBombFuse                = c.Bind("JuliusTimeBomb", "FuseSeconds", 3f, "How long the clock ticks before it explodes.");
            JuliusBombRadius              = c.Bind("JuliusTimeBomb", "BlastRadius", 3.5f, "Size of the explosion (meters).");
            JuliusBombEnemyDamage         = c.Bind("JuliusTimeBomb", "EnemyDamage", 90, "Damage to monsters in the explosion.");
            // By the description, this damage reaches only other players and only when
            // FriendlyFire is on; the caster is never hurt by their own bomb.
            JuliusBombPlayerDamage        = c.Bind("JuliusTimeBomb", "PlayerDamage", 30, "Damage to other players in the explosion when FriendlyFire is on (never you).");
            JuliusBombPropDamage          = c.Bind("JuliusTimeBomb", "PropDamage", 150, "Damage to objects in the explosion.");

            JuliusStasisCharges           = c.Bind("JuliusChronoStasis", "Charges", 2, "Max charges.");
            JuliusStasisRecharge          = c.Bind("JuliusChronoStasis", "RechargeSeconds", 30f, "Seconds for each used charge to come back. No monster under the crosshair gives the charge back.");
            JuliusStasisRange             = c.Bind("JuliusChronoStasis", "Range", 25f, "How far away the monster can be (meters).");
            JuliusStasisSeconds           = c.Bind("JuliusChronoStasis", "Seconds", 8f, "How long the monster is frozen in time.");

            JuliusAccelCharges            = c.Bind("JuliusTimeAcceleration", "Charges", 1, "Max charges.");
            JuliusAccelRecharge           = c.Bind("JuliusTimeAcceleration", "RechargeSeconds", 60f, "Seconds for the charge to come back.");
            // The caster counts as inside the radius. With a 1.5 multiplier, a player normally
            // moving 4 meters per second moves 6 for the 15-second duration.
            JuliusAccelRadius             = c.Bind("JuliusTimeAcceleration", "Radius", 15f, "Every player this close to you (you included) speeds up (meters).");
            JuliusAccelSeconds            = c.Bind("JuliusTimeAcceleration", "Seconds", 15f, "How long the speed lasts.");
            JuliusAccelSpeed              = c.Bind("JuliusTimeAcceleration", "SpeedMultiplier", 1.5f, "How much faster everyone moves (1.5 = half again as fast).");

            JuliusRewindCharges           = c.Bind("JuliusChronoAnastasis", "Charges", 1, "Max charges.");
            JuliusRewindRecharge          = c.Bind("JuliusChronoAnastasis", "RechargeSeconds", 45f, "Seconds for the charge to come back. Nothing to rewind gives the charge back.");
            JuliusRewindRange             = c.Bind("JuliusChronoAnastasis", "Range", 20f, "How far away the teammate you look at can be (meters). Not looking at one rewinds you.");
            // Health only ever goes up. A teammate who had 80 health ten seconds ago and has 30
            // now goes back to 80. One who had 60 then and has 80 now gains nothing, and the
            // description says having nothing to rewind gives the charge back.
            JuliusRewindSeconds           = c.Bind("JuliusChronoAnastasis", "RewindSeconds", 10f, "Their health goes back to what it was this many seconds ago (if it was higher).");

            JuliusStopCharges             = c.Bind("JuliusTimeStop", "Charges", 1, "Max charges.");
            JuliusStopRecharge            = c.Bind("JuliusTimeStop", "RechargeSeconds", 160f, "Seconds for the charge to come back.");
            // Time Stop reaches 40 meters, a much wider area than the other Julius spells cover.
            JuliusStopRadius              = c.Bind("JuliusTimeStop", "Radius", 40f, "Every monster this close to you stops (meters).");
            JuliusStopSeconds             = c.Bind("JuliusTimeStop", "Seconds", 6f, "How long time stands still for them.");
            JuliusStopSecret              = c.Bind("JuliusTimeStop", "Secret", true, "Hide Time Stop from the wand's spell list (it still works by voice).");
        }

        // KakashiWand
        private static void BindKakashi(ConfigFile c)
        {
            // Kakashi's section names, such as Lightning and NinjaHounds, carry no wand prefix,
            // unlike the other wands' sections in this class.
            KakashiWandName              = c.Bind("KakashiWand", "WandName", "Kakashi Wand", "Name shown in the shop and when holding the wand.");

            // The key Lightning here lives in the Incantations section, while the word Lightning
            // is also a whole section below. The two do not clash because their sections differ.
            // LIGHTENING is offered as a second spelling of the same phrase.
            KakashiLightningPhrase       = c.Bind("Incantations", "Lightning", "LIGHTNING | LIGHTENING", "Kakashi Wand. Say 'lightning'. Separate alternatives with |. Restart the game after changing.");
            KakashiHoundsPhrase          = c.Bind("Incantations", "NinjaHounds", "SUMMONING NINJA HOUNDS | NINJA HOUNDS", "Kakashi Wand. Say 'summoning: ninja hounds'. Restart the game after changing.");
            KakashiSharinganPhrase       = c.Bind("Incantations", "SharinganCopy", "SHARINGAN COPY", "Kakashi Wand. Say 'sharingan copy'. Restart the game after changing.");
            KakashiKamuiPhrase           = c.Bind("Incantations", "Kamui", "KAMUI", "Kakashi Wand. Say 'kamui' while aiming at a monster or an object. Restart the game after changing.");

            // With 10 charges that each return 2 seconds after use, the spell can be cast in
            // bursts and recovers quickly.
            KakashiLightningCharges      = c.Bind("Lightning", "Charges", 10, "Max charges.");
            KakashiLightningRecharge     = c.Bind("Lightning", "RechargeSeconds", 2f, "Seconds for each used charge to come back.");
            KakashiLightningRange        = c.Bind("Lightning", "Range", 40f, "How far away the lightning can strike (meters).");
            KakashiLightningRadius       = c.Bind("Lightning", "Radius", 1.6f, "Size of the area the lightning hits where it lands (meters).");
            // Going by the descriptions' 100-health figure, a monster takes 3 strikes to kill (34
            // × 3 = 102), and most breakable objects take 2 (60 × 2 = 120).
            KakashiLightningEnemyDamage  = c.Bind("Lightning", "EnemyDamage", 34, "Damage to monsters (most have 100 health). Also stuns.");
            KakashiLightningPlayerDamage = c.Bind("Lightning", "PlayerDamage", 25, "Damage to other players when FriendlyFire is on.");
            KakashiLightningPropDamage   = c.Bind("Lightning", "PropDamage", 60, "Damage to breakable objects (most have 100 health).");
            KakashiLightningForce        = c.Bind("Lightning", "KnockbackForce", 6f, "Knockback applied to whatever gets hit.");

            KakashiHoundsCharges         = c.Bind("NinjaHounds", "Charges", 1, "Max charges.");
            KakashiHoundsRecharge        = c.Bind("NinjaHounds", "RechargeSeconds", 45f, "Seconds for the charge to come back. No monster or object nearby gives it back.");
            KakashiHoundsRange           = c.Bind("NinjaHounds", "Range", 30f, "The hounds go after the nearest monster within this distance of you (or, if there's none, the nearest breakable object) (meters).");
            // The description gives the allowed range for this count as 1 to 8.
            KakashiHoundsCount           = c.Bind("NinjaHounds", "Hounds", 4, "How many hounds burst out of the ground (1-8).");
            KakashiHoundsDuration        = c.Bind("NinjaHounds", "DurationSeconds", 5f, "How long the hounds hold on. A monster can't move while they do.");
            KakashiHoundsBiteDamage      = c.Bind("NinjaHounds", "BiteDamage", 6, "Damage each bite does to a monster.");
            // In the 5-second hold, each hound bites about 5 times (5 / 0.9 ≈ 5.6). With 4 hounds
            // at 6 damage per bite, a monster takes roughly 120 damage.
            KakashiHoundsBiteInterval    = c.Bind("NinjaHounds", "SecondsBetweenBites", 0.9f, "How often each hound bites.");
            KakashiHoundsPropBiteDamage  = c.Bind("NinjaHounds", "PropBiteDamage", 25, "Damage each bite does to an object (they keep biting until it breaks).");

            KakashiSharinganCharges      = c.Bind("SharinganCopy", "Charges", 1, "Max charges.");
            KakashiSharinganRecharge     = c.Bind("SharinganCopy", "RechargeSeconds", 60f, "Seconds for the charge to come back. Nothing to copy gives it back.");
            // Radius and MemorySeconds both limit what can be copied. A spell cast 40 meters away,
            // or 90 seconds ago, is out of reach with the defaults, and the description says
            // having nothing to copy refunds the charge.
            KakashiSharinganRadius       = c.Bind("SharinganCopy", "Radius", 30f, "Only spells cast within this distance of you can be copied (meters).");
            KakashiSharinganMemory       = c.Bind("SharinganCopy", "MemorySeconds", 60f, "Only spells cast this recently can be copied.");
            // CopyLifetimeSeconds limits how long a copied effect lasts. It is separate from
            // MemorySeconds, which only limits what can be chosen to copy.
            KakashiSharinganCopyLifetime = c.Bind("SharinganCopy", "CopyLifetimeSeconds", 180f, "How long a copied spell's effects can last (a copied summon or aura ends after this).");

            KakashiKamuiCharges          = c.Bind("Kamui", "Charges", 1, "Max charges.");
            KakashiKamuiRecharge         = c.Bind("Kamui", "RechargeSeconds", 90f, "Seconds for the charge to come back. Missing gives it back.");
            KakashiKamuiRange            = c.Bind("Kamui", "Range", 40f, "How far away the target can be (meters).");
            // This is how long the vortex takes to swallow a target. The description says a miss
            // gives the charge back.
            KakashiKamuiSeconds          = c.Bind("Kamui", "SuckInSeconds", 1.6f, "How long the vortex takes to swallow its target.");
        }

        // KakuzuWand
        private static void BindKakuzu(ConfigFile c)
        {
            KakuzuWandName               = c.Bind("KakuzuWand", "WandName", "Kakuzu Wand", "Name shown in the shop and when holding the wand.");

            // These phrase keys use the wand-name prefix so they stay unique within the shared
            // Incantations section.
            KakuzuThreadsPhrase          = c.Bind("Incantations", "KakuzuEarthGrudgeThreads", "EARTH GRUDGE THREADS | EARTH GRUDGE | GRUDGE THREADS", "Kakuzu Wand. Say 'earth grudge threads' while aiming at a monster (or an object). Separate alternatives with |. Restart the game after changing.");
            KakuzuSpearPhrase            = c.Bind("Incantations", "KakuzuEarthSpear", "EARTH SPEAR", "Kakuzu Wand. Say 'earth spear'. Restart the game after changing.");
            KakuzuBeastsPhrase           = c.Bind("Incantations", "KakuzuMaskBeasts", "MASK BEASTS | MASKED BEASTS | MASK BEAST", "Kakuzu Wand. Say 'mask beasts'. Separate alternatives with |. Restart the game after changing.");
            KakuzuGreedPhrase            = c.Bind("Incantations", "KakuzuGreed", "GREED", "Kakuzu Wand. Say 'greed' while aiming at a monster or an object. Restart the game after changing.");
            KakuzuHeartPhrase            = c.Bind("Incantations", "KakuzuHeartSteal", "HEART STEAL | STEAL HEART", "Secret Kakuzu Wand spell. Say 'heart steal' near a monster. Restart the game after changing.");

            KakuzuThreadsCharges         = c.Bind("KakuzuEarthGrudgeThreads", "Charges", 2, "Max charges.");
            KakuzuThreadsRecharge        = c.Bind("KakuzuEarthGrudgeThreads", "RechargeSeconds", 20f, "Seconds for each used charge to come back. Aiming at nothing gives it back.");
            KakuzuThreadsRange           = c.Bind("KakuzuEarthGrudgeThreads", "Range", 25f, "How far the threads reach (meters).");
            KakuzuThreadsEnemyDamage     = c.Bind("KakuzuEarthGrudgeThreads", "EnemyDamage", 60, "Damage to the monster the threads grab (most have 100 health).");
            KakuzuThreadsPlayerDamage    = c.Bind("KakuzuEarthGrudgeThreads", "PlayerDamage", 30, "Damage to another player the threads grab when FriendlyFire is on (they're yanked toward you too).");
            // The description ties damage to valuables to SpellsBreakValuables, a setting in the
            // General section. Objects that survive the damage are pulled to the caster.
            KakuzuThreadsPropDamage      = c.Bind("KakuzuEarthGrudgeThreads", "PropDamage", 80, "Damage to the object the threads grab (enough to break most furniture; valuables only when General SpellsBreakValuables is on). What survives is pulled over to you.");
            // This bool decides what happens when the threads hit only level geometry. When on,
            // they anchor there and pull the caster over; when off, the charge is given back.
            KakuzuThreadsPullYou         = c.Bind("KakuzuEarthGrudgeThreads", "PullYouToWalls", true, "Aimed at a wall, floor or ceiling (nothing to grab), the threads anchor there and pull you over to it. Off = the charge comes back instead.");
            KakuzuThreadsPullSpeed       = c.Bind("KakuzuEarthGrudgeThreads", "PullSpeed", 24f, "How fast the threads pull you to a wall (meters per second).");
            // This setting applies only to monsters, and the description excludes the Jester and
            // the Ghost. Loose objects are pulled regardless of it.
            KakuzuThreadsPull            = c.Bind("KakuzuEarthGrudgeThreads", "PullMonsters", true, "Drag the grabbed monster to just in front of you (the Jester and the Ghost are never moved). Loose objects are always pulled to you.");

            KakuzuSpearCharges           = c.Bind("KakuzuEarthSpear", "Charges", 1, "Max charges.");
            KakuzuSpearRecharge          = c.Bind("KakuzuEarthSpear", "RechargeSeconds", 60f, "Seconds for the charge to come back.");
            KakuzuSpearDuration          = c.Bind("KakuzuEarthSpear", "DurationSeconds", 20f, "How long your skin stays stone. Casting again while it lasts makes it last longer.");
            // This is the share of damage still taken, not the share blocked. At 0.25, a 40-damage
            // hit costs 10 health, and 0 blocks all damage.
            KakuzuSpearDamageTaken       = c.Bind("KakuzuEarthSpear", "DamageTaken", 0.25f, "Share of each hit's damage you still take while stone (0.25 = a quarter, 0 = none).");
            KakuzuSpearKnockbackTaken    = c.Bind("KakuzuEarthSpear", "KnockbackTaken", 0.3f, "Share of each hit's push you still feel while stone.");

            KakuzuBeastsCharges          = c.Bind("KakuzuMaskBeasts", "Charges", 1, "Max charges.");
            KakuzuBeastsRecharge         = c.Bind("KakuzuMaskBeasts", "RechargeSeconds", 75f, "Seconds for the charge to come back.");
            // Per the description, casting again while the beasts are out extends their time
            // rather than summoning more.
            KakuzuBeastsDuration         = c.Bind("KakuzuMaskBeasts", "DurationSeconds", 25f, "How long the two beasts stay on your back. Casting again while they're out makes them stay longer.");
            KakuzuBeastsRange            = c.Bind("KakuzuMaskBeasts", "Range", 12f, "How far away the beasts attack monsters and breakable objects (meters).");
            // Over the default 25 seconds, the fire beast blasts about 11 times (25 / 2.2 ≈ 11.4)
            // and the wind beast about 12 (25 / 2).
            KakuzuBeastsFireInterval     = c.Bind("KakuzuMaskBeasts", "FireIntervalSeconds", 2.2f, "Seconds between the fire beast's blasts.");
            KakuzuBeastsFireEnemyDamage  = c.Bind("KakuzuMaskBeasts", "FireEnemyDamage", 20, "Damage each fire blast does to monsters.");
            KakuzuBeastsFirePropDamage   = c.Bind("KakuzuMaskBeasts", "FirePropDamage", 40, "Damage each fire blast does to breakable objects.");
            KakuzuBeastsFireRadius       = c.Bind("KakuzuMaskBeasts", "FireRadius", 1.6f, "Size of each fire blast's explosion (meters).");
            KakuzuBeastsWindInterval     = c.Bind("KakuzuMaskBeasts", "WindIntervalSeconds", 2f, "Seconds between the wind beast's blasts.");
            KakuzuBeastsWindEnemyDamage  = c.Bind("KakuzuMaskBeasts", "WindEnemyDamage", 10, "Damage each wind blast does to monsters.");
            KakuzuBeastsWindPropDamage   = c.Bind("KakuzuMaskBeasts", "WindPropDamage", 25, "Damage each wind blast does to breakable objects.");
            KakuzuBeastsWindForce        = c.Bind("KakuzuMaskBeasts", "WindForce", 24f, "How hard each wind blast throws what it hits.");

            // Greed binds only its charge settings here. Its range, number of copies and brawl
            // time come from the Duplicate settings, as the description says.
            KakuzuGreedCharges           = c.Bind("KakuzuGreed", "Charges", 3, "Max charges. Range, number of copies and how long monster copies brawl come from the Duplicate settings.");
            KakuzuGreedRecharge          = c.Bind("KakuzuGreed", "RechargeSeconds", 10f, "Seconds for each used charge to come back. Aiming at nothing gives it back.");

            KakuzuHeartCharges           = c.Bind("KakuzuHeartSteal", "Charges", 1, "Max charges.");
            KakuzuHeartRecharge          = c.Bind("KakuzuHeartSteal", "RechargeSeconds", 90f, "Seconds for the charge to come back. With no monster in reach it's given back.");
            // Reach is measured with nothing solid in between, per the description, and the Jester
            // and the Ghost cannot be taken.
            KakuzuHeartReach             = c.Bind("KakuzuHeartSteal", "Reach", 8f, "How close the monster has to be (meters, with nothing solid in between). The Jester and the Ghost can't be taken.");
            KakuzuHeartHeal              = c.Bind("KakuzuHeartSteal", "HealthRestored", 50, "Health you get back from the stolen heart.");
            KakuzuHeartSecret            = c.Bind("KakuzuHeartSteal", "Secret", true, "Hide Heart Steal from the wand's spell list (it still works by voice).");
        }

        // KarinWand
        private static void BindKarin(ConfigFile c)
        {
            // Karin's sections and phrase keys carry the Karin prefix, like Jolteon's, Julius's
            // and Kakuzu's.
            KarinWandName             = c.Bind("KarinWand", "WandName", "Karin Wand", "Name shown in the shop and when holding the wand.");

            KarinKaguraPhrase         = c.Bind("Incantations", "KarinEyeOfKagura", "EYE OF KAGURA | KAGURA EYE | MIND EYE OF KAGURA", "Karin Wand. Say 'eye of kagura'. Separate alternatives with |. Restart the game after changing.");
            KarinLockOnPhrase         = c.Bind("Incantations", "KarinChakraLockOn", "CHAKRA LOCK ON | LOCK ON", "Karin Wand. Say 'chakra lock on' (or just 'lock on') while looking at a monster. Restart the game after changing.");
            KarinBitePhrase           = c.Bind("Incantations", "KarinHealingBite", "HEALING BITE | HEAL BITE", "Karin Wand. Say 'healing bite' while looking at another player. Restart the game after changing.");
            // The phrase key says KarinAdamantineSealingChains, while the chain settings live in
            // the section KarinSealingChains.
            KarinChainsPhrase         = c.Bind("Incantations", "KarinAdamantineSealingChains", "ADAMANTINE SEALING CHAINS | SEALING CHAINS | GOLDEN CHAINS", "Karin Wand. Say 'adamantine sealing chains' (or 'sealing chains', 'golden chains'). Restart the game after changing.");

            KarinKaguraCharges        = c.Bind("KarinEyeOfKagura", "Charges", 1, "Max charges.");
            KarinKaguraRecharge       = c.Bind("KarinEyeOfKagura", "RechargeSeconds", 60f, "Seconds for the charge to come back.");
            // Setting this to 0 skips the darkening. The sensing duration is set separately by
            // DurationSeconds.
            KarinKaguraCloseSeconds   = c.Bind("KarinEyeOfKagura", "EyesClosedSeconds", 1f, "How long your view goes dark while you close your eyes and sense (0 = no darkening).");
            KarinKaguraSeconds        = c.Bind("KarinEyeOfKagura", "DurationSeconds", 20f, "How long every monster in the level shows through walls as a chakra flame on your screen.");
            // FlameSize scales every flame. According to the description, monsters with more max
            // health still get bigger flames at any setting.
            KarinKaguraFlameSize      = c.Bind("KarinEyeOfKagura", "FlameSize", 1f, "Size of the flames (1 = normal). Stronger monsters (more max health) always get bigger flames.");

            KarinLockOnCharges        = c.Bind("KarinChakraLockOn", "Charges", 2, "Max charges.");
            KarinLockOnRecharge       = c.Bind("KarinChakraLockOn", "RechargeSeconds", 20f, "Seconds for each used charge to come back. No monster found gives the charge back.");
            // If nothing is under the crosshair, the nearest monster within ConeDegrees of the
            // view is chosen, and walls do not block that fallback.
            KarinLockOnRange          = c.Bind("KarinChakraLockOn", "Range", 60f, "How far away the monster can be (meters). The one under your crosshair is picked, or the nearest one in front of you (even behind a wall).");
            KarinLockOnConeDegrees    = c.Bind("KarinChakraLockOn", "ConeDegrees", 35f, "When nothing is under your crosshair, monsters within this angle of where you look count as 'in front of you'.");

            KarinBiteCharges          = c.Bind("KarinHealingBite", "Charges", 2, "Max charges.");
            KarinBiteRecharge         = c.Bind("KarinHealingBite", "RechargeSeconds", 25f, "Seconds for each used charge to come back. No one to heal, or not enough health of your own, gives the charge back.");
            KarinBiteHeal             = c.Bind("KarinHealingBite", "Heal", 40, "Health given to the player you bite-heal (players usually have 100).");
            // Since the cost may never drop the caster below 1, the default cost of 5 needs at
            // least 6 health. With 5 or less, the description says nothing happens and the charge
            // is given back.
            KarinBiteCost             = c.Bind("KarinHealingBite", "HealthCost", 5, "Health it costs you. It never takes you below 1: if you don't have enough, nothing happens.");
            KarinBiteRange            = c.Bind("KarinHealingBite", "Range", 6f, "How far away the player you're looking at can be (meters).");
            // NearRadius applies only when no player is being looked at. It covers a smaller area
            // than Range, 3 meters against 6 by default.
            KarinBiteNearRadius       = c.Bind("KarinHealingBite", "NearRadius", 3f, "If you aren't looking at anyone, the nearest other player this close is healed instead (meters).");

            KarinChainsCharges        = c.Bind("KarinSealingChains", "Charges", 1, "Max charges.");
            KarinChainsRecharge       = c.Bind("KarinSealingChains", "RechargeSeconds", 45f, "Seconds for the charge to come back. No monster nearby gives the charge back.");
            KarinChainsRadius         = c.Bind("KarinSealingChains", "Radius", 12f, "Monsters this close to you are chained (meters).");
            KarinChainsSeconds        = c.Bind("KarinSealingChains", "DurationSeconds", 6f, "How long the chains hold them in place.");
            // When more monsters are within Radius than MaxTargets allows, only the nearest ones
            // are chained.
            KarinChainsMaxTargets     = c.Bind("KarinSealingChains", "MaxTargets", 8, "Most monsters chained at once (the nearest ones).");
            // A Damage of 0 makes the chains hold monsters without hurting them.
            KarinChainsDamage         = c.Bind("KarinSealingChains", "Damage", 0, "Damage the chains do to each monster when they catch it (0 = none, they only hold).");
            // When true, monsters behind a wall are skipped even if they are within Radius.
            KarinChainsNeedSight      = c.Bind("KarinSealingChains", "NeedLineOfSight", true, "Only chain monsters with no wall between them and you.");
        }
    }
}
