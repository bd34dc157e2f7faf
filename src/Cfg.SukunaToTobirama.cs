/*
 * Registers BepInEx configuration entries for four wands: each wand's display name, its voice
 * phrases and the tuning numbers for its spells. Each returned ConfigEntry is stored in a static
 * field of the partial Cfg class. Each Bind method takes the same ConfigFile and makes only Bind
 * calls, plus two Upgrade calls in BindTengen, so the methods share nothing but that file and the
 * fields they assign. Every phrase goes into the shared Incantations section, while each spell's
 * numbers get a section of their own. BepInEx keys entries by section plus key, so repeated keys
 * such as Charges or RechargeSeconds never collide across spells.
 */
using BepInEx.Configuration;

namespace JujutsuWand
{
    internal static partial class Cfg
    {
        /// <summary>
        /// Binds the Sukuna entries in four spell groups: Dismantle, Cleave, Fuga and the
        /// Malevolent Shrine. Bind reads a value already stored in the file for a section and key,
        /// and writes the default with its description only when none is stored, so editing a
        /// default here does not change existing users' files.
        /// </summary>
        static void BindSukuna(ConfigFile c)
        {
            // The WandName key repeats in every wand's method but sits under a different section
            // (SukunaWand here), which is what keeps the four name entries apart.
            SukunaWandName = c.Bind("SukunaWand", "WandName", "Sukuna Wand", "Name shown in the shop and when holding the wand.");
            // Phrase entries are plain strings holding alternatives split by the pipe character,
            // so "DISMANTLE | DIS MANTLE" carries two alternatives. Keys in the Incantations
            // section must stay unique across all four wands, because that section is shared.
            SukunaDismantlePhrase = c.Bind("Incantations", "SukunaDismantle", "DISMANTLE | DIS MANTLE",
                "Sukuna Wand. Say 'dismantle'. Separate alternatives with |. Restart the game after changing.");
            SukunaCleavePhrase = c.Bind("Incantations", "SukunaCleave", "CLEAVE | CLEAVE ALL",
                "Sukuna Wand. Say 'cleave'. Restart the game after changing.");
            SukunaFugaPhrase = c.Bind("Incantations", "SukunaFuga", "FUGA | FOO GA",
                "Sukuna Wand. Say 'fuga'. You can add OPEN with a |, but then saying 'open' in normal chat fires it while you hold the wand. Restart the game after changing.");
            // The shrine's phrase lives under the key SukunaMalevolentShrine, but its numbers live
            // under the section SukunaShrine. Renaming either one makes BepInEx treat it as a new
            // entry and fall back to the default.
            SukunaShrinePhrase = c.Bind("Incantations", "SukunaMalevolentShrine", "DOMAIN EXPANSION MALEVOLENT SHRINE | MALEVOLENT SHRINE",
                "Secret Sukuna Wand spell. Say 'domain expansion: malevolent shrine'. Restart the game after changing.");

            // The type of each default literal sets the entry's value type: 3 makes a
            // ConfigEntry<int> and 8f makes a ConfigEntry<float>. Dropping or adding an f suffix
            // changes the type of the field it is assigned to.
            SukunaDismantleCharges      = c.Bind("SukunaDismantle", "Charges",           3,    "Max charges.");
            SukunaDismantleRecharge     = c.Bind("SukunaDismantle", "RechargeSeconds",   8f,   "Seconds for each used charge to come back.");
            SukunaDismantleRange        = c.Bind("SukunaDismantle", "Range",             60f,  "How far the slashes reach (meters). Walls stop them; monsters, players and objects don't.");
            SukunaDismantleWidth        = c.Bind("SukunaDismantle", "Width",             0.9f, "How wide the cut is (meters).");
            // Damage values are bound as ints and forces or distances as floats, consistently
            // across every spell group in this file.
            SukunaDismantleEnemyDamage  = c.Bind("SukunaDismantle", "EnemyDamage",       45,   "Damage to every monster along the cut (also stuns).");
            SukunaDismantlePlayerDamage = c.Bind("SukunaDismantle", "PlayerDamage",      15,   "Damage to other players along the cut when FriendlyFire is on (never you).");
            SukunaDismantlePropDamage   = c.Bind("SukunaDismantle", "PropDamage",        120,  "Damage to every breakable object along the cut.");
            SukunaDismantleForce        = c.Bind("SukunaDismantle", "Force",             6f,   "How hard the cut knocks things along it.");
            // This grey-screen setting is filed under the SukunaDismantle section even though its
            // description says it also covers Cleave, so users will find it only there.
            SukunaGreySeconds           = c.Bind("SukunaDismantle", "GreyScreenSeconds", 0.6f, "Dismantle and Cleave: how long your own view goes black and white (0 = never).");

            // Cleave's defaults give fewer charges than Dismantle (2 against 3) and a longer
            // recharge (14 s against 8 s). A 6 m radius hit all round replaces the 60 m line.
            SukunaCleaveCharges         = c.Bind("SukunaCleave", "Charges",           2,    "Max charges.");
            SukunaCleaveRecharge        = c.Bind("SukunaCleave", "RechargeSeconds",   14f,  "Seconds for each used charge to come back.");
            SukunaCleaveRadius          = c.Bind("SukunaCleave", "Radius",            6f,   "Everything this close to you, all the way round, is cut (meters).");
            SukunaCleaveEnemyDamage     = c.Bind("SukunaCleave", "EnemyDamage",       50,   "Damage to each monster in range (also stuns).");
            SukunaCleavePlayerDamage    = c.Bind("SukunaCleave", "PlayerDamage",      15,   "Damage to other players in range when FriendlyFire is on (never you).");
            SukunaCleavePropDamage      = c.Bind("SukunaCleave", "PropDamage",        120,  "Damage to each breakable object in range.");
            SukunaCleaveForce           = c.Bind("SukunaCleave", "Force",             9f,   "How hard the cut throws things outward.");
            // This is a bool entry whose default is false. Tobirama's ThroughWalls option further
            // down defaults to true instead.
            SukunaCleaveThroughWalls    = c.Bind("SukunaCleave", "ThroughWalls",      false,"Cut things on the other side of a wall too.");

            // With a single charge and a 45 s recharge, Fuga can be cast at most once per 45
            // seconds at the defaults.
            SukunaFugaCharges           = c.Bind("SukunaFuga", "Charges",           1,    "Max charges.");
            SukunaFugaRecharge          = c.Bind("SukunaFuga", "RechargeSeconds",   45f,  "Seconds for the charge to come back.");
            // At the defaults, a full-range shot takes the 0.8 s draw plus 50 m at 40 m/s (1.25 s
            // of flight), so about 2.05 s from cast to the farthest blast.
            SukunaFugaDrawSeconds       = c.Bind("SukunaFuga", "DrawSeconds",       0.8f, "How long the bow of fire takes to form and draw before the arrow flies.");
            SukunaFugaRange             = c.Bind("SukunaFuga", "Range",             50f,  "How far the arrow flies (meters). It explodes on the first thing it hits.");
            SukunaFugaSpeed             = c.Bind("SukunaFuga", "Speed",             40f,  "Arrow speed (meters per second).");
            SukunaFugaRadius            = c.Bind("SukunaFuga", "BlastRadius",       7f,   "Size of the explosion (meters).");
            // The 150 default is higher than the 100 health the description gives for most
            // monsters, so it is set to exceed that figure.
            SukunaFugaEnemyDamage       = c.Bind("SukunaFuga", "EnemyDamage",       150,  "Damage to every monster in the explosion (most have 100 health).");
            SukunaFugaPlayerDamage      = c.Bind("SukunaFuga", "PlayerDamage",      60,   "Damage to other players in the explosion when FriendlyFire is on (never you).");
            SukunaFugaPropDamage        = c.Bind("SukunaFuga", "PropDamage",        1000, "Damage to every breakable object in the explosion (enough to destroy anything).");
            SukunaFugaForce             = c.Bind("SukunaFuga", "Force",             22f,  "How hard the explosion throws things.");

            // Shrine settings cover the domain's length and size, its stream of small slashes, and
            // a periodic Cleave sweep, each with separate damage values.
            SukunaShrineCharges             = c.Bind("SukunaShrine", "Charges",              1,    "Max charges.");
            SukunaShrineRecharge            = c.Bind("SukunaShrine", "RechargeSeconds",      180f, "Seconds for the charge to come back.");
            SukunaShrineDuration            = c.Bind("SukunaShrine", "DurationSeconds",      15f,  "How long the shrine keeps cutting.");
            SukunaShrineRadius              = c.Bind("SukunaShrine", "Radius",               26f,  "Size of the area the shrine shreds (meters). There's no barrier: anything inside is cut, walls or not.");
            // At the defaults, 14 slashes a second over a 15 s duration gives about 210 slashes
            // per domain.
            SukunaShrineSlashesPerSecond    = c.Bind("SukunaShrine", "SlashesPerSecond",     14f,  "How many Dismantle slashes land each second.");
            SukunaShrineSlashRadius         = c.Bind("SukunaShrine", "SlashRadius",          1.6f, "Size of each slash (meters).");
            // This is a float share meant to run from 0 to 1. At 0.7, about 147 of the 210 default
            // slashes go for a monster and about 63 land at random.
            SukunaShrineAimAtMonsters       = c.Bind("SukunaShrine", "AimAtMonsters",        0.7f, "Share of slashes that go for a monster (the rest land at random), 0 to 1.");
            // This is an int default (12), matching the other damage entries, even though the
            // surrounding values are floats.
            SukunaShrineSlashEnemyDamage    = c.Bind("SukunaShrine", "SlashEnemyDamage",     12, "Damage each slash does to a monster.");
            SukunaShrineSlashPlayerDamage   = c.Bind("SukunaShrine", "SlashPlayerDamage",    4,    "Damage each slash does to another player when FriendlyFire is on (never you).");
            SukunaShrineSlashPropDamage     = c.Bind("SukunaShrine", "SlashPropDamage",      60,   "Damage each slash does to breakable objects.");
            // Per its description, this needs the general SpellsBreakValuables switch to be on as
            // well. Both must be true for the shrine's slashes to break valuables.
            SukunaShrineBreakValuables      = c.Bind("SukunaShrine", "BreakValuables",       false, "Host only. Let the shrine's slashes break valuables (loot) too. Off by default so a whole area of loot isn't shredded; furniture still breaks. General SpellsBreakValuables must also be on.");
            // The 0 = never case is part of the entry's contract. At 1.5 s over a 15 s domain, the
            // defaults give about 10 sweeps.
            SukunaShrineCleaveEvery         = c.Bind("SukunaShrine", "CleaveEverySeconds",    1.5f, "Every this many seconds, a Cleave sweeps the whole area and cuts every monster in it at once (0 = never).");
            SukunaShrineCleaveEnemyDamage   = c.Bind("SukunaShrine", "CleaveEnemyDamage",     10,   "Damage each sweep does to every monster in the area.");
            SukunaShrineCleavePropDamage    = c.Bind("SukunaShrine", "CleavePropDamage",      30,   "Damage each sweep does to breakable objects in the area (never valuables).");
            // Shrine, Hinokami Kagura and Musical Score each have a Secret bool defaulting to
            // true. This entry controls only the spell list, not the voice phrase.
            SukunaShrineSecret              = c.Bind("SukunaShrine", "Secret",               true, "Hide the domain expansion from the wand's spell list (it still works by voice).");
        }

        /// <summary>
        /// Binds the Tanjiro entries. Each spell's phrase is bound directly before its own numbers
        /// instead of all phrases first, but the file layout depends only on section and key, not
        /// on call order.
        /// </summary>
        static void BindTanjiro(ConfigFile c)
        {
            // The section TanjiroWand holds only the display name, apart from the per-spell
            // sections below.
            TanjiroWandName = c.Bind("TanjiroWand", "WandName", "Tanjiro Wand", "Name shown in the shop and when holding the wand.");

            // The Incantations section also holds the other wands' phrases, so the key
            // TanjiroWaterWheel must stay distinct from all of them.
            TanjiroWaterWheelPhrase = c.Bind("Incantations", "TanjiroWaterWheel", "WATER WHEEL | WATER BREATHING WHEEL",
                "Tanjiro Wand spell. Say 'water wheel'. Separate alternatives with |. Restart the game after changing.");
            // These Water Wheel entries set charges and recharge along with a flip distance and a
            // cut width, both in meters.
            TanjiroWaterWheelCharges      = c.Bind("TanjiroWaterWheel", "Charges",           2,    "Max charges.");
            TanjiroWaterWheelRecharge     = c.Bind("TanjiroWaterWheel", "RechargeSeconds",   18f,  "Seconds for each used charge to come back.");
            TanjiroWaterWheelDistance     = c.Bind("TanjiroWaterWheel", "Distance",          7f,   "How far the flip carries you (meters).");
            TanjiroWaterWheelEnemyDamage  = c.Bind("TanjiroWaterWheel", "EnemyDamage",       60,   "Damage to monsters it cuts.");
            TanjiroWaterWheelPlayerDamage = c.Bind("TanjiroWaterWheel", "PlayerDamage",      20,   "Damage to other players (FriendlyFire only).");
            TanjiroWaterWheelPropDamage   = c.Bind("TanjiroWaterWheel", "PropDamage",        100,  "Damage to breakable objects.");
            TanjiroWaterWheelWidth        = c.Bind("TanjiroWaterWheel", "Width",             1.6f, "How wide the cut is (meters).");

            TanjiroStrikingTidePhrase        = c.Bind("Incantations", "TanjiroStrikingTide", "STRIKING TIDE | TIDE SLASH",
                "Tanjiro Wand spell. Say 'striking tide'. Separate alternatives with |. Restart the game after changing.");
            TanjiroStrikingTideCharges       = c.Bind("TanjiroStrikingTide", "Charges",       2,    "Max charges.");
            TanjiroStrikingTideRecharge      = c.Bind("TanjiroStrikingTide", "RechargeSeconds", 20f, "Seconds for each used charge to come back.");
            // Slashes is an int count. Together with Interval below, the defaults give four
            // slashes 0.3 s apart, so the chain spans about 0.9 s from first to last.
            TanjiroStrikingTideSlashes       = c.Bind("TanjiroStrikingTide", "Slashes",       4,    "How many slashes in the chain.");
            TanjiroStrikingTideEnemyDamage   = c.Bind("TanjiroStrikingTide", "EnemyDamage",   30,   "Damage each slash does to monsters.");
            TanjiroStrikingTidePlayerDamage  = c.Bind("TanjiroStrikingTide", "PlayerDamage",  10,   "Damage to other players (FriendlyFire only).");
            TanjiroStrikingTidePropDamage    = c.Bind("TanjiroStrikingTide", "PropDamage",    60,   "Damage each slash does to breakable objects.");
            TanjiroStrikingTideReach         = c.Bind("TanjiroStrikingTide", "Reach",         2.5f, "How far in front of you each slash lands (meters).");
            // Interval is a float in seconds. With zero or one slashes the interval has no gap to
            // space.
            TanjiroStrikingTideInterval      = c.Bind("TanjiroStrikingTide", "Interval",      0.3f, "Seconds between slashes.");

            // The alternative phrase "WATER DRAGON" here is also an alternative in Tobirama's
            // Water Dragon Bullet phrase below. Both entries coexist because their keys differ.
            TanjiroConstantFluxPhrase       = c.Bind("Incantations", "TanjiroConstantFlux", "CONSTANT FLUX | WATER DRAGON",
                "Tanjiro Wand spell. Say 'constant flux'. Separate alternatives with |. Restart the game after changing.");
            TanjiroConstantFluxCharges      = c.Bind("TanjiroConstantFlux", "Charges",          1,    "Max charges.");
            TanjiroConstantFluxRecharge     = c.Bind("TanjiroConstantFlux", "RechargeSeconds",  30f,  "Seconds for each used charge to come back.");
            TanjiroConstantFluxRange        = c.Bind("TanjiroConstantFlux", "Range",            18f,  "How far the water dragon sweeps (meters).");
            TanjiroConstantFluxWidth        = c.Bind("TanjiroConstantFlux", "Width",            2.5f, "How wide it sweeps (meters).");
            TanjiroConstantFluxEnemyDamage  = c.Bind("TanjiroConstantFlux", "EnemyDamage",      25,   "Damage to monsters it sweeps.");
            TanjiroConstantFluxForce        = c.Bind("TanjiroConstantFlux", "Force",            30f,  "How hard it shoves monsters aside.");
            // Constant Flux binds no player or prop damage entries, unlike the other damaging
            // Tanjiro spells. It has only enemy damage, force and stun time.
            TanjiroConstantFluxStunSeconds  = c.Bind("TanjiroConstantFlux", "StunSeconds",      2f,   "How long swept monsters are held dazed.");

            // Scent Track binds no damage values, only duration and range.
            TanjiroScentTrackPhrase         = c.Bind("Incantations", "TanjiroScentTrack", "SCENT TRACK | FOLLOW THE SCENT",
                "Tanjiro Wand spell. Say 'scent track'. Separate alternatives with |. Restart the game after changing.");
            TanjiroScentTrackCharges        = c.Bind("TanjiroScentTrack", "Charges",          1,    "Max charges.");
            TanjiroScentTrackRecharge       = c.Bind("TanjiroScentTrack", "RechargeSeconds",  40f,  "Seconds for each used charge to come back.");
            TanjiroScentTrackSeconds        = c.Bind("TanjiroScentTrack", "Seconds",          15f,  "How long the scent trails stay.");
            TanjiroScentTrackRange          = c.Bind("TanjiroScentTrack", "Range",            60f,  "How far you can smell monsters and loot (meters).");

            // Hinokami Kagura is the secret Tanjiro spell, and its Secret flag is bound last in
            // this group.
            TanjiroHinokamiKaguraPhrase          = c.Bind("Incantations", "TanjiroHinokamiKagura", "HINO KAMI KAGURA | SUN DANCE",
                "Secret Tanjiro Wand spell. Say 'hinokami kagura'. Separate alternatives with |. Restart the game after changing.");
            TanjiroHinokamiKaguraCharges         = c.Bind("TanjiroHinokamiKagura", "Charges",         1,    "Max charges.");
            TanjiroHinokamiKaguraRecharge        = c.Bind("TanjiroHinokamiKagura", "RechargeSeconds", 140f, "Seconds for each used charge to come back.");
            // At the defaults, six slashes across a 2.4 s dance work out to one every 0.4 s.
            TanjiroHinokamiKaguraSlashes         = c.Bind("TanjiroHinokamiKagura", "Slashes",         6,    "How many flaming slashes.");
            TanjiroHinokamiKaguraSeconds         = c.Bind("TanjiroHinokamiKagura", "Seconds",         2.4f, "How long the dance lasts.");
            TanjiroHinokamiKaguraRadius          = c.Bind("TanjiroHinokamiKagura", "Radius",          4.5f, "How far around you the slashes reach (meters).");
            TanjiroHinokamiKaguraEnemyDamage     = c.Bind("TanjiroHinokamiKagura", "EnemyDamage",     50,   "Damage each slash does to monsters.");
            TanjiroHinokamiKaguraPlayerDamage    = c.Bind("TanjiroHinokamiKagura", "PlayerDamage",    20,   "Damage to other players (FriendlyFire only).");
            TanjiroHinokamiKaguraPropDamage      = c.Bind("TanjiroHinokamiKagura", "PropDamage",      120,  "Damage to breakable objects.");
            // Burn is an int per second with a float duration. At the defaults, 5 per second for 4
            // s totals 20 burn damage per monster, on top of each slash's 50.
            TanjiroHinokamiKaguraBurnPerSecond   = c.Bind("TanjiroHinokamiKagura", "BurnPerSecond",   5,    "Burn damage each second to monsters it cut.");
            TanjiroHinokamiKaguraBurnSeconds     = c.Bind("TanjiroHinokamiKagura", "BurnSeconds",     4f,   "How long cut monsters burn.");
            // Like the other Secret entries, the default true keeps this spell off the wand's
            // list.
            TanjiroHinokamiKaguraSecret          = c.Bind("TanjiroHinokamiKagura", "Secret",          true, "Hide this spell from the wand's spell list (it still works by voice).");
        }

        /// <summary>
        /// Binds the Tengen entries. It is the only method here that passes entries to Upgrade
        /// after binding them.
        /// </summary>
        static void BindTengen(ConfigFile c)
        {
            TengenWandName = c.Bind("TengenWand", "WandName", "Tengen Wand", "Name shown in the shop and when holding the wand.");

            // The first two Tengen phrases are bound without a follow-up call.
            TengenRoaringPhrase = c.Bind("Incantations", "TengenRoaring", "ROARING BLADES | EXPLOSIVE SLASH",
                "Tengen Wand. Say 'roaring blades'. Separate alternatives with |. Restart the game after changing.");
            TengenStringPhrase  = c.Bind("Incantations", "TengenStringPerformance", "STRING PERFORMANCE | BLADE PERFORMANCE",
                "Tengen Wand. Say 'string performance'. Restart the game after changing.");
            TengenBeadsPhrase   = c.Bind("Incantations", "TengenBombBeads", "BOMB BEADS | THROW BEADS | BOM BEADS",
                "Tengen Wand. Say 'bomb beads'. Restart the game after changing.");
            // Upgrade runs after Bind, so it receives the entry as already read from disk. It is
            // given 11 and a string equal to the new default minus its last alternative, "BOM
            // BEADS".
            Upgrade(TengenBeadsPhrase, 11, "BOMB BEADS | THROW BEADS");
            TengenSmokePhrase   = c.Bind("Incantations", "TengenNinjaSmoke", "NINJA SMOKE | SMOKE BOMB | SMOKE BOM",
                "Tengen Wand. Say 'ninja smoke'. Restart the game after changing.");
            // Same pattern as the beads phrase: the string passed to Upgrade is the current
            // default without the "SMOKE BOM" alternative.
            Upgrade(TengenSmokePhrase, 11, "NINJA SMOKE | SMOKE BOMB");
            TengenScorePhrase   = c.Bind("Incantations", "TengenMusicalScore", "MUSICAL SCORE | READ THE RHYTHM",
                "Secret Tengen Wand spell. Say 'musical score'. Restart the game after changing.");

            // Roaring Blades entries: charges, recharge, the slash count, reach and per-explosion
            // damage.
            TengenRoaringCharges        = c.Bind("TengenRoaring", "Charges",          2,    "Max charges.");
            TengenRoaringRecharge       = c.Bind("TengenRoaring", "RechargeSeconds",  20f,  "Seconds for each used charge to come back.");
            // With 3 slashes reaching out to the 9 m Range, each explosion is meant to land
            // farther out than the one before it.
            TengenRoaringSlashes        = c.Bind("TengenRoaring", "Slashes",          3,    "How many exploding slashes go out, one after another, further each time.");
            TengenRoaringRange          = c.Bind("TengenRoaring", "Range",            9f,   "How far the last one lands (meters). Walls stop them.");
            TengenRoaringRadius         = c.Bind("TengenRoaring", "BlastRadius",      2f,   "Size of each explosion (meters).");
            TengenRoaringEnemyDamage    = c.Bind("TengenRoaring", "EnemyDamage",      40,   "Damage of each explosion to monsters.");
            TengenRoaringPlayerDamage   = c.Bind("TengenRoaring", "PlayerDamage",     12, "Damage of each explosion to other players when FriendlyFire is on.");
            TengenRoaringPropDamage     = c.Bind("TengenRoaring", "PropDamage",       120,  "Damage of each explosion to breakable objects.");

            TengenStringCharges         = c.Bind("TengenStringPerformance", "Charges",          1,    "Max charges.");
            TengenStringRecharge        = c.Bind("TengenStringPerformance", "RechargeSeconds",  35f,  "Seconds for the charge to come back.");
            // Using the description's rate of about one explosion every 0.15 s, the 2.4 s default
            // gives roughly 16 explosions.
            TengenStringSeconds         = c.Bind("TengenStringPerformance", "Seconds",          2.4f, "How long the barrage lasts (an explosion about every 0.15 s).");
            TengenStringReach           = c.Bind("TengenStringPerformance", "Reach",            5f,   "How far from you the explosions land (meters). Monsters in reach are hit first.");
            TengenStringRadius          = c.Bind("TengenStringPerformance", "BlastRadius",      1.6f, "Size of each explosion (meters).");
            TengenStringEnemyDamage     = c.Bind("TengenStringPerformance", "EnemyDamage",      18,   "Damage of each explosion to monsters.");
            TengenStringPlayerDamage    = c.Bind("TengenStringPerformance", "PlayerDamage",     6,    "Damage of each explosion to other players when FriendlyFire is on (never you).");
            TengenStringPropDamage      = c.Bind("TengenStringPerformance", "PropDamage",       60,   "Damage of each explosion to breakable objects.");

            // Bomb Beads binds no PlayerDamage entry. Its pops carry only enemy damage, prop
            // damage and a stun.
            TengenBeadsCharges          = c.Bind("TengenBombBeads", "Charges",          2,    "Max charges.");
            TengenBeadsRecharge         = c.Bind("TengenBombBeads", "RechargeSeconds",  25f,  "Seconds for each used charge to come back.");
            TengenBeadsCount            = c.Bind("TengenBombBeads", "Beads",            5,    "How many beads you throw in a fan.");
            TengenBeadsRange            = c.Bind("TengenBombBeads", "Range",            8f,   "How far they land (meters).");
            TengenBeadsRadius           = c.Bind("TengenBombBeads", "PopRadius",        1.8f, "Size of each pop (meters).");
            // Stun time is a float in seconds, separate from the int damage values below it.
            TengenBeadsStunSeconds      = c.Bind("TengenBombBeads", "StunSeconds",      2.5f, "How long monsters caught in a pop can't move or attack.");
            TengenBeadsEnemyDamage      = c.Bind("TengenBombBeads", "EnemyDamage",      10,   "Damage of each pop to monsters.");
            TengenBeadsPropDamage       = c.Bind("TengenBombBeads", "PropDamage",       40,   "Damage of each pop to breakable objects.");

            // Ninja Smoke binds no damage at all. Its entries are durations, a cloud radius and a
            // speed multiplier.
            TengenSmokeCharges          = c.Bind("TengenNinjaSmoke", "Charges",           1,    "Max charges.");
            TengenSmokeRecharge         = c.Bind("TengenNinjaSmoke", "RechargeSeconds",   45f,  "Seconds for the charge to come back.");
            TengenSmokeHideSeconds      = c.Bind("TengenNinjaSmoke", "HideSeconds",       6f,   "How long monsters lose track of you.");
            TengenSmokeCloudSeconds     = c.Bind("TengenNinjaSmoke", "CloudSeconds",      8f,   "How long the smoke cloud hangs where you were.");
            TengenSmokeRadius           = c.Bind("TengenNinjaSmoke", "Radius",            4f,   "Size of the smoke cloud (meters).");
            TengenSmokeSpeed            = c.Bind("TengenNinjaSmoke", "SpeedMultiplier",   1.4f, "How much faster you slip away.");
            TengenSmokeSpeedSeconds     = c.Bind("TengenNinjaSmoke", "SpeedSeconds",      3f,   "How long that speed lasts.");

            // Musical Score binds duration, a speed multiplier and its Secret flag only.
            TengenScoreCharges          = c.Bind("TengenMusicalScore", "Charges",         1,    "Max charges.");
            TengenScoreRecharge         = c.Bind("TengenMusicalScore", "RechargeSeconds", 150f, "Seconds for the charge to come back.");
            TengenScoreSeconds          = c.Bind("TengenMusicalScore", "Seconds",         15f,  "How long you read the rhythm and dodge every attack.");
            TengenScoreSpeed            = c.Bind("TengenMusicalScore", "SpeedMultiplier", 1.2f, "How much faster you move meanwhile.");
            // Defaults to true, so Musical Score is hidden from the spell list just like the other
            // secret spells.
            TengenScoreSecret           = c.Bind("TengenMusicalScore", "Secret",          true, "Hide Musical Score from the wand's spell list (it still works by voice).");
        }
        /// <summary>
        /// Binds the Tobirama entries. All four phrases come first, as in the Sukuna method, and
        /// each phrase's description string is kept on one line.
        /// </summary>
        private static void BindTobirama(ConfigFile c)
        {
            TobiramaWandName = c.Bind("TobiramaWand", "WandName", "Tobirama Wand", "Name shown in the shop and when holding the wand.");

            // The key TobiramaWaterDragonBullet differs from the section name TobiramaWaterDragon
            // used for this spell's numbers. Both must stay as they are to keep users' stored
            // values.
            TobiramaDragonPhrase     = c.Bind("Incantations", "TobiramaWaterDragonBullet", "WATER DRAGON BULLET | WATER DRAGON", "Tobirama Wand. Say 'water dragon bullet' (or just 'water dragon') while aiming at what it should hit. Separate alternatives with |. Restart the game after changing.");
            TobiramaWallPhrase       = c.Bind("Incantations", "TobiramaWaterFormationWall", "WATER FORMATION WALL | WATER WALL", "Tobirama Wand. Say 'water formation wall' (or 'water wall'). Restart the game after changing.");
            TobiramaSlashPhrase      = c.Bind("Incantations", "TobiramaThunderGodSlash", "THUNDER GOD SLASH", "Tobirama Wand. Say 'thunder god slash'. Restart the game after changing.");
            TobiramaShockwavePhrase  = c.Bind("Incantations", "TobiramaWaterShockwave", "WATER SHOCKWAVE | WATER SHOCK WAVE", "Tobirama Wand. Say 'water shockwave'. Restart the game after changing.");

            // Damage entries here are totals. The jet description splits them over three pulses,
            // so the defaults work out to 20, 5 and 30 per pulse for enemies, players and props.
            TobiramaDragonCharges      = c.Bind("TobiramaWaterDragon", "Charges", 2, "Max charges.");
            TobiramaDragonRecharge     = c.Bind("TobiramaWaterDragon", "RechargeSeconds", 20f, "Seconds for each used charge to come back.");
            TobiramaDragonRange        = c.Bind("TobiramaWaterDragon", "Range", 30f, "How far the dragon's jet reaches (meters). Walls stop it; monsters, players and objects don't.");
            TobiramaDragonWidth        = c.Bind("TobiramaWaterDragon", "Width", 1.8f, "How wide the jet hits (meters).");
            // JetSeconds is the window those three pulses share. At 1.2 s, that is roughly one
            // pulse every 0.4 s.
            TobiramaDragonJetSeconds   = c.Bind("TobiramaWaterDragon", "JetSeconds", 1.2f, "How long the dragon fires its jet. Damage is split over three pulses in that time.");
            TobiramaDragonSplashRadius = c.Bind("TobiramaWaterDragon", "SplashRadius", 2.2f, "The jet also crashes over everything this close to where it lands (meters).");
            TobiramaDragonEnemyDamage  = c.Bind("TobiramaWaterDragon", "EnemyDamage", 60, "Total damage to each monster the jet hits (also stuns).");
            TobiramaDragonPlayerDamage = c.Bind("TobiramaWaterDragon", "PlayerDamage", 15, "Total damage to other players it hits when FriendlyFire is on (never you).");
            TobiramaDragonPropDamage   = c.Bind("TobiramaWaterDragon", "PropDamage", 90, "Total damage to breakable objects it hits.");
            TobiramaDragonForce        = c.Bind("TobiramaWaterDragon", "KnockbackForce", 20f, "How hard each pulse knocks things back along the jet.");

            // Water Wall entries describe a ride, not an attack: duration, fly and climb speeds,
            // lift height and a camera toggle.
            TobiramaWallCharges     = c.Bind("TobiramaWaterWall", "Charges", 1, "Max charges.");
            TobiramaWallRecharge    = c.Bind("TobiramaWaterWall", "RechargeSeconds", 75f, "Seconds for the charge to come back.");
            TobiramaWallDuration    = c.Bind("TobiramaWaterWall", "DurationSeconds", 30f, "How long the column of water carries you.");
            TobiramaWallSpeed       = c.Bind("TobiramaWaterWall", "FlySpeed", 10f, "Flying speed (meters per second).");
            TobiramaWallClimb       = c.Bind("TobiramaWaterWall", "ClimbSpeed", 7f, "How fast jump/crouch take you up and down (meters per second).");
            // A LiftHeight of 0 means no throw at all, per the description.
            TobiramaWallLift        = c.Bind("TobiramaWaterWall", "LiftHeight", 2.5f, "How high the water throws you as it shoots up (meters; less under a low ceiling, 0 = none).");
            // This bool default is true, so riding switches to the third-person camera unless the
            // user turns it off.
            TobiramaWallThirdPerson = c.Bind("TobiramaWaterWall", "ThirdPersonCamera", true, "Switch to the third-person camera while riding, so you can see the water under you.");

            // Thunder God Slash binds only charges, recharge, range, the wall option and one
            // damage value.
            TobiramaSlashCharges       = c.Bind("TobiramaThunderGodSlash", "Charges", 1, "Max charges.");
            // Its description says the charge is returned when no monster is in range.
            TobiramaSlashRecharge      = c.Bind("TobiramaThunderGodSlash", "RechargeSeconds", 120f, "Seconds for the charge to come back. No monster in range gives the charge back.");
            TobiramaSlashRange         = c.Bind("TobiramaThunderGodSlash", "Range", 25f, "You go for the nearest monster within this distance of you (meters).");
            // Defaults to true, the opposite of Sukuna Cleave's ThroughWalls, so each spell's wall
            // rule has to be read from its own entry.
            TobiramaSlashThroughWalls  = c.Bind("TobiramaThunderGodSlash", "ThroughWalls", true, "The nearest monster counts even if there's a wall in between (you teleport straight to it). Off: only monsters you can see.");
            // ProtectedDamage is the only damage entry for this spell, and the description applies
            // it only to monsters that cannot be killed outright.
            TobiramaSlashProtectedDamage = c.Bind("TobiramaThunderGodSlash", "ProtectedDamage", 150, "Monsters that can't be killed outright (the Jester, the round's Ghost) take this much damage instead.");

            // Water Shockwave entries: charges, recharge, radius, growth time, three damage values
            // and knockback.
            TobiramaShockwaveCharges   = c.Bind("TobiramaWaterShockwave", "Charges", 1, "Max charges.");
            TobiramaShockwaveRecharge  = c.Bind("TobiramaWaterShockwave", "RechargeSeconds", 45f, "Seconds for the charge to come back.");
            TobiramaShockwaveRadius    = c.Bind("TobiramaWaterShockwave", "Radius", 14f, "How far the wave surges out from you (meters). Walls stop it.");
            // At the defaults, the wave grows 14 m over 1.2 s, about 11.7 m per second if it grows
            // evenly.
            TobiramaShockwaveSeconds   = c.Bind("TobiramaWaterShockwave", "SecondsToFullRange", 1.2f, "How long the wave takes to reach its full size.");
            TobiramaShockwaveEnemyDamage  = c.Bind("TobiramaWaterShockwave", "EnemyDamage", 40, "Damage to each monster the wave sweeps away (also stuns).");
            TobiramaShockwavePlayerDamage = c.Bind("TobiramaWaterShockwave", "PlayerDamage", 15, "Damage to other players it sweeps away when FriendlyFire is on (never you).");
            TobiramaShockwavePropDamage   = c.Bind("TobiramaWaterShockwave", "PropDamage", 80, "Damage to each breakable object the wave hits.");
            // At 26, the default knockback is higher than the Water Dragon's 20 per pulse.
            TobiramaShockwaveForce     = c.Bind("TobiramaWaterShockwave", "KnockbackForce", 26f, "How hard the wave sweeps everything away from you.");
        }
    }
}
