/*
 * Declares the static BepInEx ConfigEntry fields that hold every setting in the program: global
 * shop, loot and display switches, then one block per wand with its name, its phrase strings and,
 * for each spell, a charge count, a recharge value and that spell's own tuning and damage amounts.
 * No setting value is stored in the class itself. Each field is a handle, and callers read the
 * current setting through its Value property, so all callers share one entry per setting. The
 * blocks repeat a few fixed shapes: target-kind damage splits, duration with speed and climb for
 * flight, and interval with radius for repeating strikes.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace JujutsuWand
{
    internal static partial class Cfg
    {
        /// <summary>
        /// Every field here is a static reference that stays null until a Config.Bind call assigns
        /// it. Reading .Value on any entry before binding throws a NullReferenceException, so
        /// binding has to happen before any wand or shop code reads settings.
        /// </summary>
        public static ConfigEntry<int> Price;
        /// <summary>
        /// ShopMode is an enum, so BepInEx stores it by member name. A saved name that no longer
        /// matches a member cannot be read back as that member.
        /// </summary>
        public static ConfigEntry<ShopMode> InShop;
        /// <summary>
        /// Shared by all wands. Toggling it changes look only, with no effect on any per-wand
        /// value.
        /// </summary>
        public static ConfigEntry<bool> TintWands;
        /// <summary>
        /// Global switch. The per-spell PlayerDamage values below only matter for player targets
        /// when this and the spell's own setting both allow it, so zero here and zero there are two
        /// separate ways to spare players.
        /// </summary>
        public static ConfigEntry<bool> FriendlyFire;
        /// <summary>
        /// Integer count with no range given in this file. Zero or a negative value is a valid int
        /// and is not rejected by the declaration itself.
        /// </summary>
        public static ConfigEntry<int> InventorySlots;
        /// <summary>
        /// Global switch that sits alongside the per-spell PropDamage values.
        /// </summary>
        public static ConfigEntry<bool> SpellsBreakValuables;
        /// <summary>
        /// Free text, so empty or whitespace strings are possible. Any code that shows or matches
        /// the name has to handle that.
        /// </summary>
        public static ConfigEntry<string> WandName;

        // Boogiepop
        public static ConfigEntry<string> BoogiePhrase, SlicePhrase, RikaPhrase;
        /// <summary>
        /// Charge counts are ints and Recharge values are floats throughout. Each spell has its own
        /// pair, so changing one spell's pair never touches another's.
        /// </summary>
        public static ConfigEntry<int> BoogieCharges;
        /// <summary>
        /// BoogieRecharge gets its own declaration instead of sharing a line with BoogieCharges. A
        /// C# field declaration that lists several names gives all of them one type, and these two
        /// entries have different type arguments.
        /// </summary>
        public static ConfigEntry<float> BoogieRecharge;
        /// <summary>
        /// Slice has a charge pair of its own. Changing SliceCharges leaves BoogieCharges and
        /// RikaCharges unchanged, because each is a separate static field with its own entry.
        /// </summary>
        public static ConfigEntry<int> SliceCharges;
        public static ConfigEntry<float> SliceRecharge;
        /// <summary>
        /// Range, radius and force are floats, so fractional values are allowed. A zero or negative
        /// value is still a legal float.
        /// </summary>
        public static ConfigEntry<float> SliceRange, SliceRadius, SliceForce;
        /// <summary>
        /// Damage is split by target kind: enemy, player and prop. Each kind can be set on its own,
        /// so setting one to zero does not affect the others.
        /// </summary>
        public static ConfigEntry<int> SliceEnemyDamage, SlicePlayerDamage, SlicePropDamage;
        /// <summary>
        /// The Rika fields in this block are separate from the YutaRika fields near the end. Both
        /// sets declare a duration, a strike interval, a scale, a strike damage, a prop damage and
        /// a SmashesObjects switch. Where this set has GuardRadius, YutaRika has Reach.
        /// </summary>
        public static ConfigEntry<int> RikaCharges;
        public static ConfigEntry<float> RikaRecharge;
        /// <summary>
        /// Duration and StrikeInterval together set how many strikes fit in one cast. For example,
        /// a 10 duration with a 2 interval gives about 5 strikes. An interval of zero would leave
        /// that count unbounded.
        /// </summary>
        public static ConfigEntry<float> RikaDuration, RikaGuardRadius, RikaStrikeInterval, RikaScale;
        /// <summary>
        /// Rika declares two damage amounts, one for strikes and one for props, and no player
        /// amount. Slice above uses the three-way enemy, player and prop split.
        /// </summary>
        public static ConfigEntry<int> RikaStrikeDamage, RikaPropDamage;
        /// <summary>
        /// Separate from RikaPropDamage. One switch decides whether objects are hit at all, while
        /// the other sets how hard.
        /// </summary>
        public static ConfigEntry<bool> RikaSmashesObjects;

        // Sukuna
        public static ConfigEntry<string> VoidPhrase, ShrinePhrase, CoffinPhrase;
        /// <summary>
        /// Void declares no damage entries. Its block is a charge count plus three floats:
        /// recharge, radius and freeze time.
        /// </summary>
        public static ConfigEntry<int> VoidCharges;
        public static ConfigEntry<float> VoidRecharge, VoidRadius, VoidFreezeSeconds;
        /// <summary>
        /// Shrine starts the shape that Coffin and KonanOcean repeat: a duration, an area radius, a
        /// per-second rate, a per-shot radius, an AimAtMonsters float and a three-way damage split.
        /// </summary>
        public static ConfigEntry<int> ShrineCharges;
        public static ConfigEntry<float> ShrineRecharge;
        /// <summary>
        /// AimAtMonsters is a float here rather than a bool, so it holds a number and not an on/off
        /// flag.
        /// </summary>
        public static ConfigEntry<float> ShrineDuration, ShrineRadius, ShrineSlashesPerSecond, ShrineSlashRadius, ShrineAimAtMonsters;
        /// <summary>
        /// The rate settings above are floats, so a rate such as 2.5 per second can be stored.
        /// These amounts are ints, so 2.5 points of damage cannot be held here and must be entered
        /// as 2 or 3.
        /// </summary>
        public static ConfigEntry<int> ShrineEnemyDamage, ShrinePlayerDamage, ShrinePropDamage;
        public static ConfigEntry<int> CoffinCharges;
        /// <summary>
        /// CoffinRecharge and ShrineRecharge are separate entries. A new recharge value for one
        /// spell leaves the other at its own setting.
        /// </summary>
        public static ConfigEntry<float> CoffinRecharge;
        /// <summary>
        /// Same field layout as the Shrine group above. FireballsPerSecond times Duration gives the
        /// shot count; for example, 4 per second for 5 gives 20.
        /// </summary>
        public static ConfigEntry<float> CoffinDuration, CoffinRadius, CoffinFireballsPerSecond, CoffinExplosionRadius, CoffinAimAtMonsters;
        /// <summary>
        /// Coffin's damage trio matches Shrine's in name and type, but the two trios are separate
        /// fields. Editing ShrineEnemyDamage leaves CoffinEnemyDamage at its own value.
        /// </summary>
        public static ConfigEntry<int> CoffinEnemyDamage, CoffinPlayerDamage, CoffinPropDamage;

        /// <summary>
        /// Each wand has its own name entry, separate from the global WandName above.
        /// </summary>
        public static ConfigEntry<string> RonWandName;
        /// <summary>
        /// Four separate free-text phrase entries for the RonWandName wand, one for each of the
        /// Patronus, Stupefy, Lumos and Avada charge pairs below. Nothing in these declarations
        /// stops two of the four from holding the same text.
        /// </summary>
        public static ConfigEntry<string> PatronusPhrase, StupefyPhrase, LumosPhrase, AvadaPhrase;
        public static ConfigEntry<int> PatronusCharges;
        public static ConfigEntry<float> PatronusRecharge;
        /// <summary>
        /// Patronus has a duration, a ward radius and a push force, all floats. It declares no
        /// damage amounts, so this spell cannot be given a damage value through these settings.
        /// </summary>
        public static ConfigEntry<float> PatronusDuration, PatronusWardRadius, PatronusPushForce;
        public static ConfigEntry<int> StupefyCharges;
        /// <summary>
        /// Stupefy has only its charge count and recharge, with no range, duration or damage entry
        /// declared beside them.
        /// </summary>
        public static ConfigEntry<float> StupefyRecharge;
        public static ConfigEntry<int> LumosCharges;
        public static ConfigEntry<float> LumosRecharge;
        /// <summary>
        /// Lumos pairs a duration with a highlight radius. Both are floats, so values such as 7.5
        /// are legal.
        /// </summary>
        public static ConfigEntry<float> LumosDuration, LumosHighlightRadius;
        public static ConfigEntry<int> AvadaCharges;
        public static ConfigEntry<float> AvadaRecharge;
        /// <summary>
        /// Besides its charge pair, Avada declares only this range. No damage amount is declared
        /// for it.
        /// </summary>
        public static ConfigEntry<float> AvadaRange;

        /// <summary>
        /// There is no section header above this name entry. The Crack prefix on each field down to
        /// CrackFlightSecret is what marks this wand's block.
        /// </summary>
        public static ConfigEntry<string> CrackWandName;
        public static ConfigEntry<string> CrackHealPhrase, CrackPipePhrase, CrackSpeedPhrase, CrackFlightPhrase;
        public static ConfigEntry<int> CrackHealCharges;
        public static ConfigEntry<float> CrackHealRecharge;
        /// <summary>
        /// The heal rate here is an int. InoMedicalHealPerSecond, MysticalPalmHealPerSecond and
        /// SlugHealPerSecond are floats, so only those three can hold a rate such as 1.5.
        /// </summary>
        public static ConfigEntry<int> CrackHealPerSecond;
        /// <summary>
        /// Duration is a float while the rate above is an int. A setting of 2.5 is legal here but
        /// would not fit in CrackHealPerSecond.
        /// </summary>
        public static ConfigEntry<float> CrackHealDuration;
        public static ConfigEntry<int> CrackPipeCharges;
        public static ConfigEntry<float> CrackPipeRecharge;
        public static ConfigEntry<float> CrackPipeRange, CrackPipeRadius;
        /// <summary>
        /// CrackPipe is the only spell on this wand that declares damage amounts, and it uses the
        /// full enemy, player and prop split.
        /// </summary>
        public static ConfigEntry<int> CrackPipeEnemyDamage, CrackPipePlayerDamage, CrackPipePropDamage;
        public static ConfigEntry<int> CrackSpeedCharges;
        public static ConfigEntry<float> CrackSpeedRecharge;
        /// <summary>
        /// The multiplier is a float, so 1.5 can be stored. No lower bound is set on the
        /// declaration, so 0 or a negative number is still a legal value.
        /// </summary>
        public static ConfigEntry<float> CrackSpeedDuration, CrackSpeedMultiplier;
        public static ConfigEntry<int> CrackFlightCharges;
        public static ConfigEntry<float> CrackFlightRecharge;
        /// <summary>
        /// These three floats share one config group with the CrackFlightSecret switch below.
        /// </summary>
        public static ConfigEntry<float> CrackFlightVsUpdog, CrackFlightSpeed, CrackFlightClimb;
        /// <summary>
        /// Entries ending in Secret are on/off switches kept one per wand, next to that wand's
        /// other settings.
        /// </summary>
        public static ConfigEntry<bool> CrackFlightSecret;

        // Naruto
        public static ConfigEntry<string> NarutoWandName;
        /// <summary>
        /// Four of this wand's six phrase entries are on this line, and ShadowClonePhrase and
        /// SagePhrase follow separately. ChidoriPhrase is its own field. It shares no storage with
        /// any SasukeChidori entry.
        /// </summary>
        public static ConfigEntry<string> RasenganPhrase, ChidoriPhrase, RaijinPhrase, ReaperPhrase;
        public static ConfigEntry<int> RasenganCharges;
        public static ConfigEntry<float> RasenganRecharge;
        /// <summary>
        /// Rasengan keeps range, speed and radius as three separate floats. MinatoRasengan is a
        /// different set of entries and declares only MinatoRasenganLightness as its tuning value.
        /// </summary>
        public static ConfigEntry<float> RasenganRange, RasenganSpeed, RasenganRadius;
        public static ConfigEntry<int> RasenganEnemyDamage, RasenganPlayerDamage, RasenganPropDamage;
        public static ConfigEntry<string> ShadowClonePhrase, SagePhrase;
        public static ConfigEntry<int> ShadowCloneCharges;
        public static ConfigEntry<float> ShadowCloneRecharge;
        /// <summary>
        /// Count of spawned copies as an int. Zero or a negative value is not excluded by the type.
        /// </summary>
        public static ConfigEntry<int> ShadowCloneCount;
        /// <summary>
        /// The count is an int above, while duration, aggro radius and scale are floats.
        /// KillerBClone has the same four-part shape under its own fields, so the two spells do not
        /// share settings.
        /// </summary>
        public static ConfigEntry<float> ShadowCloneDuration, ShadowCloneAggroRadius, ShadowCloneScale;
        public static ConfigEntry<int> SageCharges;
        public static ConfigEntry<float> SageRecharge;
        /// <summary>
        /// SageDuration is separate from ToadSageDuration, and SageHealth is separate from
        /// ToadSageHealth, even though each pair has the same types.
        /// </summary>
        public static ConfigEntry<float> SageDuration;
        /// <summary>
        /// Health is an int amount, while Duration stays a float.
        /// </summary>
        public static ConfigEntry<int> SageHealth;
        /// <summary>
        /// SageSecret is this wand's only Secret switch that is not last in its block, because
        /// Raijin and Reaper entries follow it.
        /// </summary>
        public static ConfigEntry<bool> SageSecret;
        public static ConfigEntry<int> RaijinCharges;
        public static ConfigEntry<float> RaijinRecharge;
        /// <summary>
        /// Raijin has a charge pair and a range and nothing else. MinatoRaijin is a separate entry
        /// set, so changing RaijinRange leaves it as it is.
        /// </summary>
        public static ConfigEntry<float> RaijinRange;
        public static ConfigEntry<int> ReaperCharges;
        public static ConfigEntry<float> ReaperRecharge;
        /// <summary>
        /// ReaperRange has no counterpart in the HiruzenReaper or MinatoReaper blocks, which
        /// declare only charges and recharge.
        /// </summary>
        public static ConfigEntry<float> ReaperRange;
        public static ConfigEntry<bool> ReaperSecret;

        // Pokemon
        public static ConfigEntry<string> PokeWandName;
        /// <summary>
        /// PokeWandName opens this wand block, and the four phrase strings match the Thunder,
        /// FireBlast, HyperBeam and Quake charge pairs below.
        /// </summary>
        public static ConfigEntry<string> ThunderPhrase, FireBlastPhrase, HyperBeamPhrase, QuakePhrase;
        public static ConfigEntry<int> ThunderCharges;
        public static ConfigEntry<float> ThunderRecharge;
        /// <summary>
        /// Thunder declares a range but no radius or speed, unlike FireBlast just below.
        /// </summary>
        public static ConfigEntry<float> ThunderRange;
        public static ConfigEntry<int> ThunderEnemyDamage, ThunderPlayerDamage, ThunderPropDamage;
        public static ConfigEntry<int> FireBlastCharges;
        public static ConfigEntry<float> FireBlastRecharge;
        /// <summary>
        /// FireBlast has the same range, speed and radius float trio as Rasengan and SasukeChidori,
        /// each under its own fields.
        /// </summary>
        public static ConfigEntry<float> FireBlastRange, FireBlastSpeed, FireBlastRadius;
        public static ConfigEntry<int> FireBlastEnemyDamage, FireBlastPlayerDamage, FireBlastPropDamage;
        public static ConfigEntry<int> HyperBeamCharges;
        public static ConfigEntry<float> HyperBeamRecharge;
        /// <summary>
        /// HyperBeam pairs a duration with a range. Its damage values that follow are rates, not
        /// single amounts.
        /// </summary>
        public static ConfigEntry<float> HyperBeamDuration, HyperBeamRange;
        /// <summary>
        /// Values ending in Dps are per-second rates, not per-hit amounts. Over a Duration of 3, a
        /// rate of 10 adds up to about 30.
        /// </summary>
        public static ConfigEntry<int> HyperBeamEnemyDps, HyperBeamPlayerDps, HyperBeamPropDps;
        public static ConfigEntry<int> QuakeCharges;
        public static ConfigEntry<float> QuakeRecharge;
        /// <summary>
        /// Quake's only size setting is a radius. It has no range or speed entry, unlike the other
        /// three spells on this wand.
        /// </summary>
        public static ConfigEntry<float> QuakeRadius;
        public static ConfigEntry<int> QuakeEnemyDamage, QuakePlayerDamage, QuakePropDamage;
        /// <summary>
        /// QuakeSecret is the Secret switch for this wand. The Poke2 block has its own FlySecret,
        /// so the two wands are switched separately.
        /// </summary>
        public static ConfigEntry<bool> QuakeSecret;

        // Bleach
        public static ConfigEntry<string> BleachWandName;
        /// <summary>
        /// Four phrase strings matching the Zabimaru, FlashStep, Getsuga and Kurohitsugi charge
        /// pairs below.
        /// </summary>
        public static ConfigEntry<string> ZabimaruPhrase, FlashStepPhrase, GetsugaPhrase, KurohitsugiPhrase;
        public static ConfigEntry<int> ZabimaruCharges;
        public static ConfigEntry<float> ZabimaruRecharge;
        /// <summary>
        /// Reach and Arc are floats, and no unit for Arc is fixed by the declaration.
        /// HiruzenEnmaArc and KisameSamehadaArc are separate entries of the same kind.
        /// </summary>
        public static ConfigEntry<float> ZabimaruReach, ZabimaruArc;
        public static ConfigEntry<int> ZabimaruEnemyDamage, ZabimaruPlayerDamage, ZabimaruPropDamage;
        /// <summary>
        /// This force entry is declared after the damage trio, not with Reach and Arc, and it has
        /// its own float type line.
        /// </summary>
        public static ConfigEntry<float> ZabimaruForce;
        public static ConfigEntry<int> FlashStepCharges;
        /// <summary>
        /// Two floats are declared together here. Distance sits with Recharge rather than in a
        /// group of its own.
        /// </summary>
        public static ConfigEntry<float> FlashStepRecharge, FlashStepDistance;
        public static ConfigEntry<int> GetsugaCharges;
        public static ConfigEntry<float> GetsugaRecharge;
        /// <summary>
        /// Getsuga uses a width float where the ball-style spells use a radius. Range, speed and
        /// width are each a separate entry.
        /// </summary>
        public static ConfigEntry<float> GetsugaRange, GetsugaSpeed, GetsugaWidth;
        public static ConfigEntry<int> GetsugaEnemyDamage, GetsugaPlayerDamage, GetsugaPropDamage;
        public static ConfigEntry<int> KurohitsugiCharges;
        public static ConfigEntry<float> KurohitsugiRecharge;
        /// <summary>
        /// Kurohitsugi has a range and a size as floats, followed by the usual three-way damage
        /// split.
        /// </summary>
        public static ConfigEntry<float> KurohitsugiRange, KurohitsugiSize;
        public static ConfigEntry<int> KurohitsugiEnemyDamage, KurohitsugiPlayerDamage, KurohitsugiPropDamage;
        public static ConfigEntry<bool> KurohitsugiSecret;

        /// <summary>
        /// This block has no section header. The four phrases on the next line match the Bungee,
        /// Godspeed, Spiritual and Guanyin charge pairs.
        /// </summary>
        public static ConfigEntry<string> NenWandName;
        public static ConfigEntry<string> BungeePhrase, GodspeedPhrase, SpiritualPhrase, GuanyinPhrase;
        public static ConfigEntry<int> BungeeCharges;
        public static ConfigEntry<float> BungeeRecharge;
        /// <summary>
        /// Bungee pairs a range with a speed. It has no radius entry.
        /// </summary>
        public static ConfigEntry<float> BungeeRange, BungeeSpeed;
        /// <summary>
        /// Bungee has an impact amount and a prop amount and no player amount, which differs from
        /// Getsuga's three-way split.
        /// </summary>
        public static ConfigEntry<int> BungeeImpactDamage, BungeePropDamage;
        public static ConfigEntry<int> GodspeedCharges;
        public static ConfigEntry<float> GodspeedRecharge;
        /// <summary>
        /// GodspeedMultiplier and CrackSpeedMultiplier are separate float entries of the same kind.
        /// Setting one to 2 leaves the other at its own value.
        /// </summary>
        public static ConfigEntry<float> GodspeedDuration, GodspeedMultiplier;
        public static ConfigEntry<int> SpiritualCharges;
        public static ConfigEntry<float> SpiritualRecharge;
        /// <summary>
        /// The number of copies is an int, while the lead, speed and duration on the next line are
        /// floats.
        /// </summary>
        public static ConfigEntry<int> SpiritualCopies;
        public static ConfigEntry<float> SpiritualDuration, SpiritualLead, SpiritualSpeed;
        public static ConfigEntry<int> GuanyinCharges;
        public static ConfigEntry<float> GuanyinRecharge;
        /// <summary>
        /// Guanyin has the repeating-strike shape of duration, area radius, interval and per-strike
        /// radius. HashiramaHands repeats that shape and also adds an int palm count.
        /// </summary>
        public static ConfigEntry<float> GuanyinDuration, GuanyinRadius, GuanyinStrikeInterval, GuanyinPalmRadius;
        public static ConfigEntry<int> GuanyinEnemyDamage, GuanyinPlayerDamage, GuanyinPropDamage;
        public static ConfigEntry<bool> GuanyinSecret;

        /// <summary>
        /// A single global switch that belongs to no one wand.
        /// </summary>
        public static ConfigEntry<bool> GrimoirePages;

        // Sasuke
        public static ConfigEntry<string> SasukeWandName;
        /// <summary>
        /// The four phrase strings here go with the Rinnegan, Genjutsu, Amaterasu and Curse
        /// entries. The Curse entries use a shorter prefix than CurseMarkPhrase.
        /// </summary>
        public static ConfigEntry<string> RinneganPhrase, GenjutsuPhrase, AmaterasuPhrase, CurseMarkPhrase;
        public static ConfigEntry<int> SasukeChidoriCharges;
        public static ConfigEntry<float> SasukeChidoriRecharge;
        /// <summary>
        /// SasukeChidori has the range, speed and radius trio and a three-way damage split, all
        /// with their own Sasuke prefix.
        /// </summary>
        public static ConfigEntry<float> SasukeChidoriRange, SasukeChidoriSpeed, SasukeChidoriRadius;
        public static ConfigEntry<int> SasukeChidoriEnemyDamage, SasukeChidoriPlayerDamage, SasukeChidoriPropDamage;
        public static ConfigEntry<int> RinneganCharges;
        public static ConfigEntry<float> RinneganRecharge;
        /// <summary>
        /// Rinnegan's only tuning value besides its charge pair is this single float.
        /// </summary>
        public static ConfigEntry<float> RinneganGreySeconds;
        public static ConfigEntry<int> GenjutsuCharges;
        public static ConfigEntry<float> GenjutsuRecharge;
        /// <summary>
        /// Genjutsu's radius and duration are floats, and its illusion cap is a separate int.
        /// ItachiDratavex repeats this radius, duration and cap shape under its own fields.
        /// </summary>
        public static ConfigEntry<float> GenjutsuRadius, GenjutsuDuration;
        /// <summary>
        /// Upper bound as an int. A value of zero allows no illusions.
        /// </summary>
        public static ConfigEntry<int> GenjutsuMaxIllusions;
        public static ConfigEntry<int> AmaterasuCharges;
        public static ConfigEntry<float> AmaterasuRecharge;
        public static ConfigEntry<float> AmaterasuRange;
        /// <summary>
        /// These three ints are declared in enemy, prop, player order, unlike the enemy, player,
        /// prop order used almost everywhere else. A line copied from a neighbouring block as a
        /// template needs the names checked.
        /// </summary>
        public static ConfigEntry<int> AmaterasuEnemyDps, AmaterasuPropDps, AmaterasuPlayerDps;
        /// <summary>
        /// Caps how long the Dps values below keep applying. Total damage is about Dps times
        /// MaxSeconds; for example, 8 times 4 gives 32.
        /// </summary>
        public static ConfigEntry<float> AmaterasuMaxSeconds;
        public static ConfigEntry<int> CurseCharges;
        public static ConfigEntry<float> CurseRecharge;
        public static ConfigEntry<float> CurseDuration, CurseSpeed;
        /// <summary>
        /// CurseHealth is an int, and the duration and speed before it are floats.
        /// </summary>
        public static ConfigEntry<int> CurseHealth;
        public static ConfigEntry<bool> CurseSecret;

        // Pokemon II
        public static ConfigEntry<string> Poke2WandName;
        /// <summary>
        /// Four phrase strings for the Poke2WandName wand, one each for BodySlam, GunkShot,
        /// TrickRoom and Fly. The Gunk fields below use a shorter prefix than GunkShotPhrase.
        /// </summary>
        public static ConfigEntry<string> BodySlamPhrase, GunkShotPhrase, TrickRoomPhrase, FlyPhrase;
        public static ConfigEntry<int> BodySlamCharges;
        public static ConfigEntry<float> BodySlamRecharge;
        /// <summary>
        /// BodySlam uses a leap distance and an impact radius, both floats, ahead of its three-way
        /// damage split.
        /// </summary>
        public static ConfigEntry<float> BodySlamLeap, BodySlamRadius;
        public static ConfigEntry<int> BodySlamEnemyDamage, BodySlamPlayerDamage, BodySlamPropDamage;
        public static ConfigEntry<int> GunkCharges;
        public static ConfigEntry<float> GunkRecharge;
        /// <summary>
        /// Gunk repeats the range, speed and radius projectile shape and is followed by a full
        /// damage split.
        /// </summary>
        public static ConfigEntry<float> GunkRange, GunkSpeed, GunkRadius;
        public static ConfigEntry<int> GunkEnemyDamage, GunkPlayerDamage, GunkPropDamage;
        public static ConfigEntry<int> TrickRoomCharges;
        public static ConfigEntry<float> TrickRoomRecharge;
        /// <summary>
        /// Separate speed factors for enemies and for friends. Each is a float, so values below 1
        /// and above 1 are both allowed.
        /// </summary>
        public static ConfigEntry<float> TrickRoomDuration, TrickRoomRadius, TrickRoomEnemySpeed, TrickRoomFriendlySpeed;
        public static ConfigEntry<int> FlyCharges;
        public static ConfigEntry<float> FlyRecharge;
        /// <summary>
        /// Fly has the duration, speed and climb float trio that ClayBird, SandCloud, SaiBird and
        /// several others also use, each under its own prefix.
        /// </summary>
        public static ConfigEntry<float> FlyDuration, FlySpeed, FlyClimb;
        /// <summary>
        /// Two switches share one line. ThirdPerson sets the camera view, while Secret follows the
        /// per-wand unlock pattern.
        /// </summary>
        public static ConfigEntry<bool> FlyThirdPerson, FlySecret;

        /// <summary>
        /// This block has no section header. The phrases on the next line go with the MiniMe,
        /// SuperSize, Copy and Duplicate charge pairs.
        /// </summary>
        public static ConfigEntry<string> TransWandName;
        public static ConfigEntry<string> MiniMePhrase, SuperSizePhrase, CopyPhrase, DuplicatePhrase;
        public static ConfigEntry<int> MiniMeCharges;
        public static ConfigEntry<float> MiniMeRecharge;
        /// <summary>
        /// MiniMe has a scale and a speed beside its duration. SuperSize has a scale but no speed.
        /// </summary>
        public static ConfigEntry<float> MiniMeDuration, MiniMeScale, MiniMeSpeed;
        public static ConfigEntry<int> SuperSizeCharges;
        public static ConfigEntry<float> SuperSizeRecharge;
        public static ConfigEntry<float> SuperSizeDuration, SuperSizeScale;
        /// <summary>
        /// SuperSize is the only spell on this wand with the three-way damage split.
        /// </summary>
        public static ConfigEntry<int> SuperSizeEnemyDamage, SuperSizePlayerDamage, SuperSizePropDamage;
        public static ConfigEntry<int> CopyCharges;
        public static ConfigEntry<float> CopyRecharge;
        /// <summary>
        /// Copy pairs a duration with a range. The switch below it is a separate bool.
        /// </summary>
        public static ConfigEntry<float> CopyDuration, CopyRange;
        public static ConfigEntry<bool> CopyThirdPerson;
        public static ConfigEntry<int> DuplicateCharges;
        /// <summary>
        /// DuplicateRecharge and DuplicateRange share one float declaration, so they are two
        /// separate fields of the same type.
        /// </summary>
        public static ConfigEntry<float> DuplicateRecharge, DuplicateRange;
        /// <summary>
        /// Copies is an int count, while Range and Recharge are floats.
        /// </summary>
        public static ConfigEntry<int> DuplicateCopies;
        public static ConfigEntry<float> DuplicateBrawlSeconds;
        /// <summary>
        /// The brawl time above is a float, while this brawl damage is an int.
        /// </summary>
        public static ConfigEntry<int> DuplicateBrawlDamage;
        public static ConfigEntry<bool> DuplicateSecret;

        /// <summary>
        /// This block has no section header. Its four phrase entries go with HealBat, HealPulse,
        /// Revive and RaiseDead.
        /// </summary>
        public static ConfigEntry<string> ShadowWandName;
        public static ConfigEntry<string> HealBatPhrase, HealPulsePhrase, RevivePhrase, RaiseDeadPhrase;
        public static ConfigEntry<int> HealBatCharges;
        public static ConfigEntry<float> HealBatRecharge;
        /// <summary>
        /// HealBat has a duration and an interval as floats, with the heal amount as an int on the
        /// next line.
        /// </summary>
        public static ConfigEntry<float> HealBatDuration, HealBatInterval;
        public static ConfigEntry<int> HealBatAmount;
        public static ConfigEntry<int> HealPulseCharges;
        public static ConfigEntry<float> HealPulseRecharge;
        public static ConfigEntry<float> HealPulseRadius;
        /// <summary>
        /// HealPulse has a radius and a single int amount, with no interval or duration.
        /// </summary>
        public static ConfigEntry<int> HealPulseAmount;
        public static ConfigEntry<int> ReviveCharges;
        public static ConfigEntry<float> ReviveRecharge;
        /// <summary>
        /// Revive has three floats: a reach, a nearby radius and a ritual time. ReviveHealth below
        /// is an int and is separate from YutaReverseHealth.
        /// </summary>
        public static ConfigEntry<float> ReviveRange, ReviveNearbyRadius, ReviveRitualSeconds;
        public static ConfigEntry<int> ReviveHealth;
        public static ConfigEntry<int> RaiseDeadCharges;
        public static ConfigEntry<float> RaiseDeadRecharge;
        /// <summary>
        /// RaiseDeadCount is an int, so a summon count of 2.5 cannot be stored. The duration on the
        /// next line is a float.
        /// </summary>
        public static ConfigEntry<int> RaiseDeadCount;
        public static ConfigEntry<float> RaiseDeadDuration;
        /// <summary>
        /// HitsToBreak is how many hits a summon takes. A value of 1 means the first hit removes
        /// it.
        /// </summary>
        public static ConfigEntry<int> RaiseDeadDamage, RaiseDeadPropDamage, RaiseDeadHitsToBreak;
        public static ConfigEntry<bool> RaiseDeadSecret;

        /// <summary>
        /// Private and constant, so only members of Cfg can read it, including those in its other
        /// partial files. As a const, its value is copied into each place that uses it at compile
        /// time. It sits beside SettingsVersion, which is stored with the user's settings, so the
        /// built-in number and the saved number can be told apart.
        /// </summary>
        private const int CurrentSettingsVersion = 12;
        /// <summary>
        /// Unlike the other entries this is not a gameplay option. It is a saved number that sits
        /// beside CurrentSettingsVersion, so code can tell which settings layout a config file was
        /// written under.
        /// </summary>
        public static ConfigEntry<int> SettingsVersion;
        /// <summary>
        /// This block has no section header. Its four phrases go with WaterTorrent, DeathSwarm,
        /// Shark and DagonDomain.
        /// </summary>
        public static ConfigEntry<string> DagonWandName;
        public static ConfigEntry<string> WaterTorrentPhrase, DeathSwarmPhrase, SharkPhrase, DagonDomainPhrase;
        public static ConfigEntry<int> WaterTorrentCharges;
        public static ConfigEntry<float> WaterTorrentRecharge;
        /// <summary>
        /// WaterTorrent uses Duration for its time, while DeathSwarm uses Seconds. The two are
        /// separate entries, whatever their names.
        /// </summary>
        public static ConfigEntry<float> WaterTorrentRange, WaterTorrentWidth, WaterTorrentDuration;
        public static ConfigEntry<int> WaterTorrentEnemyDamage, WaterTorrentPlayerDamage, WaterTorrentPropDamage;
        /// <summary>
        /// The force entry is declared after the damage trio as its own float.
        /// </summary>
        public static ConfigEntry<float> WaterTorrentForce;
        public static ConfigEntry<int> DeathSwarmCharges;
        public static ConfigEntry<float> DeathSwarmRecharge;
        public static ConfigEntry<float> DeathSwarmRange, DeathSwarmWidth, DeathSwarmSeconds;
        public static ConfigEntry<int> DeathSwarmEnemyDamage, DeathSwarmPlayerDamage, DeathSwarmPropDamage;
        public static ConfigEntry<int> SharkCharges;
        public static ConfigEntry<float> SharkRecharge;
        /// <summary>
        /// Shark has a range only. It is a separate set of entries from KisameSharkBomb's range,
        /// speed and radius.
        /// </summary>
        public static ConfigEntry<float> SharkRange;
        public static ConfigEntry<int> SharkDamage, SharkPropDamage;
        /// <summary>
        /// SharkDrag is a bool set beside SharkDamage and SharkPropDamage. Those two int amounts
        /// have no player entry.
        /// </summary>
        public static ConfigEntry<bool> SharkDrag;
        public static ConfigEntry<int> DagonDomainCharges;
        public static ConfigEntry<float> DagonDomainRecharge;
        /// <summary>
        /// DagonDomain sizes its area with a duration and a radius, and the int damages and counter
        /// follow on the next declaration.
        /// </summary>
        public static ConfigEntry<float> DagonDomainDuration, DagonDomainRadius;
        /// <summary>
        /// StunEvery is an int counter, unlike the float intervals used elsewhere. For example, a
        /// value of 3 means every third tick.
        /// </summary>
        public static ConfigEntry<int> DagonDomainDamage, DagonDomainPlayerDamage, DagonDomainPropDamage, DagonDomainStunEvery;
        public static ConfigEntry<bool> DagonDomainSecret;

        /// <summary>
        /// This block has no section header. Its four phrase entries, on the next line, go with the
        /// charge pairs below.
        /// </summary>
        public static ConfigEntry<string> DeidaraWandName;
        public static ConfigEntry<string> C1Phrase, ClayBirdPhrase, C3Phrase, C0Phrase;
        public static ConfigEntry<int> C1Charges;
        public static ConfigEntry<float> C1Recharge;
        /// <summary>
        /// An int count that sits between the recharge float and the four range and timing floats.
        /// </summary>
        public static ConfigEntry<int> C1Bombs;
        /// <summary>
        /// Four separate floats: range, speed, a time limit and a blast radius.
        /// </summary>
        public static ConfigEntry<float> C1Range, C1Speed, C1MaxSeconds, C1BlastRadius;
        public static ConfigEntry<int> C1EnemyDamage, C1PlayerDamage, C1PropDamage;
        public static ConfigEntry<int> ClayBirdCharges;
        public static ConfigEntry<float> ClayBirdRecharge;
        /// <summary>
        /// ClayBird repeats the duration, speed and climb flight trio, and its ThirdPerson switch
        /// follows.
        /// </summary>
        public static ConfigEntry<float> ClayBirdDuration, ClayBirdSpeed, ClayBirdClimb;
        public static ConfigEntry<bool> ClayBirdThirdPerson;
        public static ConfigEntry<int> C3Charges;
        public static ConfigEntry<float> C3Recharge;
        /// <summary>
        /// Range, fall time and blast radius are floats, followed by a three-way damage split.
        /// </summary>
        public static ConfigEntry<float> C3Range, C3FallSeconds, C3BlastRadius;
        public static ConfigEntry<int> C3EnemyDamage, C3PlayerDamage, C3PropDamage;
        public static ConfigEntry<int> C0Charges;
        public static ConfigEntry<float> C0Recharge;
        /// <summary>
        /// ChargeSeconds and HiddenSeconds are separate timings, and either can be set to zero on
        /// its own.
        /// </summary>
        public static ConfigEntry<float> C0ChargeSeconds, C0HiddenSeconds, C0BlastRadius;
        public static ConfigEntry<int> C0EnemyDamage, C0PlayerDamage, C0PropDamage;

        // Gaara
        public static ConfigEntry<string> GaaraWandName;
        /// <summary>
        /// SandCoffinPhrase and its SandCoffin entries are separate from CoffinPhrase and the
        /// Coffin entries in the Sukuna block.
        /// </summary>
        public static ConfigEntry<string> SandCoffinPhrase, SandShieldPhrase, SandCloudPhrase, SandTsunamiPhrase;
        public static ConfigEntry<int> SandCoffinCharges;
        public static ConfigEntry<float> SandCoffinRecharge;
        /// <summary>
        /// All three are floats, so the crush interval can be a fraction such as 0.5.
        /// </summary>
        public static ConfigEntry<float> SandCoffinRange, SandCoffinSeconds, SandCoffinCrushInterval;
        /// <summary>
        /// Crush damage repeats every CrushInterval while FinalDamage lands once. Over 3 seconds at
        /// 0.5 that gives 6 crush hits plus 1 final hit.
        /// </summary>
        public static ConfigEntry<int> SandCoffinCrushDamage, SandCoffinFinalDamage, SandCoffinPlayerDamage, SandCoffinPropDamage;
        public static ConfigEntry<int> SandShieldCharges;
        public static ConfigEntry<float> SandShieldRecharge;
        public static ConfigEntry<float> SandShieldDuration, SandShieldRadius;
        public static ConfigEntry<int> SandShieldDamage;
        /// <summary>
        /// Push force is a float declared after SandShieldDamage, which is the only damage entry
        /// for this spell. It has no player or prop variants.
        /// </summary>
        public static ConfigEntry<float> SandShieldPushForce;
        /// <summary>
        /// When this is false, the shield's push and damage settings still apply, but blocking does
        /// not.
        /// </summary>
        public static ConfigEntry<bool> SandShieldBlocksDamage;
        public static ConfigEntry<int> SandCloudCharges;
        public static ConfigEntry<float> SandCloudRecharge;
        /// <summary>
        /// SandCloud repeats the duration, speed and climb flight trio under its own prefix.
        /// </summary>
        public static ConfigEntry<float> SandCloudDuration, SandCloudSpeed, SandCloudClimb;
        public static ConfigEntry<bool> SandCloudThirdPerson;
        public static ConfigEntry<int> SandTsunamiCharges;
        public static ConfigEntry<float> SandTsunamiRecharge;
        /// <summary>
        /// SandTsunami sizes its area with a length and a width, not a radius, and has a time
        /// value.
        /// </summary>
        public static ConfigEntry<float> SandTsunamiLength, SandTsunamiWidth, SandTsunamiSeconds;
        public static ConfigEntry<int> SandTsunamiEnemyDamage, SandTsunamiPlayerDamage, SandTsunamiPropDamage;
        /// <summary>
        /// BurySeconds and Force share one float declaration after the damage trio.
        /// </summary>
        public static ConfigEntry<float> SandTsunamiBurySeconds, SandTsunamiForce;

        // Hashirama
        public static ConfigEntry<string> HashiramaWandName;
        /// <summary>
        /// Every field in this block carries the Hashirama prefix, so HashiramaDragon is separate
        /// from HiruzenDragon and TobiramaDragon.
        /// </summary>
        public static ConfigEntry<string> HashiramaDragonPhrase, HashiramaForestPhrase, HashiramaGatePhrase, HashiramaHandsPhrase;
        public static ConfigEntry<int> HashiramaDragonCharges;
        public static ConfigEntry<float> HashiramaDragonRecharge;
        /// <summary>
        /// Range and duration come first as floats, and the float rates and heal follow on the next
        /// declaration.
        /// </summary>
        public static ConfigEntry<float> HashiramaDragonRange, HashiramaDragonSeconds;
        /// <summary>
        /// These are floats, unlike most damage entries, which are ints. Fractional damage per
        /// second is allowed.
        /// </summary>
        public static ConfigEntry<float> HashiramaDragonDps, HashiramaDragonPlayerDps, HashiramaDragonHeal;
        public static ConfigEntry<int> HashiramaForestCharges;
        public static ConfigEntry<float> HashiramaForestRecharge;
        public static ConfigEntry<float> HashiramaForestRange, HashiramaForestRadius;
        /// <summary>
        /// The tree count is an int. The two times on the next line are floats.
        /// </summary>
        public static ConfigEntry<int> HashiramaForestTrees;
        public static ConfigEntry<float> HashiramaForestSeconds, HashiramaForestTangleSeconds;
        public static ConfigEntry<int> HashiramaForestTangleDamage;
        /// <summary>
        /// HashiramaForestBlocks is a bool set on its own, separate from the tangle time and
        /// damage.
        /// </summary>
        public static ConfigEntry<bool> HashiramaForestBlocks;
        public static ConfigEntry<int> HashiramaGateCharges;
        public static ConfigEntry<float> HashiramaGateRecharge;
        /// <summary>
        /// Gate count is an int, while the length and pin time after it are floats.
        /// </summary>
        public static ConfigEntry<int> HashiramaGateCount;
        public static ConfigEntry<float> HashiramaGateLength, HashiramaGatePinSeconds;
        public static ConfigEntry<int> HashiramaGateEnemyDamage, HashiramaGatePlayerDamage, HashiramaGatePropDamage;
        public static ConfigEntry<int> HashiramaHandsCharges;
        public static ConfigEntry<float> HashiramaHandsRecharge;
        /// <summary>
        /// Hands repeats Guanyin's duration, radius, interval and palm radius, plus an int palm
        /// count on the next line.
        /// </summary>
        public static ConfigEntry<float> HashiramaHandsDuration, HashiramaHandsRadius, HashiramaHandsInterval, HashiramaHandsPalmRadius;
        public static ConfigEntry<int> HashiramaHandsPalms;
        public static ConfigEntry<int> HashiramaHandsEnemyDamage, HashiramaHandsPlayerDamage, HashiramaHandsPropDamage;

        // Hidan
        public static ConfigEntry<string> HidanWandName;
        /// <summary>
        /// This wand has five phrases, not the usual four.
        /// </summary>
        public static ConfigEntry<string> HidanScythePhrase, HidanRitualPhrase, HidanImmortalityPhrase, HidanCutPhrase, HidanBakerPhrase;
        public static ConfigEntry<int> HidanScytheCharges;
        public static ConfigEntry<float> HidanScytheRecharge;
        /// <summary>
        /// Scythe has a radius and a time as floats. The damage trio and a separate force follow.
        /// </summary>
        public static ConfigEntry<float> HidanScytheRadius, HidanScytheSeconds;
        public static ConfigEntry<int> HidanScytheEnemyDamage, HidanScythePlayerDamage, HidanScythePropDamage;
        public static ConfigEntry<float> HidanScytheForce;
        public static ConfigEntry<int> HidanRitualCharges;
        public static ConfigEntry<float> HidanRitualRecharge;
        /// <summary>
        /// Ritual has three floats: range, time and radius. It declares no damage amount.
        /// </summary>
        public static ConfigEntry<float> HidanRitualRange, HidanRitualSeconds, HidanRitualRadius;
        public static ConfigEntry<int> HidanImmortalityCharges;
        public static ConfigEntry<float> HidanImmortalityRecharge;
        public static ConfigEntry<float> HidanImmortalitySeconds;
        /// <summary>
        /// A bool set beside the immortality time. SasoriHirukoSurvivesGrabs is a separate switch
        /// of the same kind.
        /// </summary>
        public static ConfigEntry<bool> HidanImmortalityStopsGrabs;
        public static ConfigEntry<int> HidanCutCharges;
        public static ConfigEntry<float> HidanCutRecharge;
        /// <summary>
        /// HidanCutDamage is a single int with no enemy, player or prop split.
        /// </summary>
        public static ConfigEntry<int> HidanCutDamage;
        public static ConfigEntry<int> HidanBakerCharges;
        public static ConfigEntry<float> HidanBakerRecharge;
        /// <summary>
        /// The cut count is an int, and the time on the next line is a float.
        /// </summary>
        public static ConfigEntry<int> HidanBakerCuts;
        public static ConfigEntry<float> HidanBakerSeconds;
        public static ConfigEntry<bool> HidanBakerSecret;

        // Hiruzen
        public static ConfigEntry<string> HiruzenWandName;
        /// <summary>
        /// Four phrase strings for Shuriken, Dragon, Enma and Reaper, all with the Hiruzen prefix.
        /// </summary>
        public static ConfigEntry<string> HiruzenShurikenPhrase, HiruzenDragonPhrase, HiruzenEnmaPhrase, HiruzenReaperPhrase;
        public static ConfigEntry<int> HiruzenShurikenCharges;
        public static ConfigEntry<float> HiruzenShurikenRecharge;
        public static ConfigEntry<int> HiruzenShurikenCount;
        /// <summary>
        /// The count above is an int. Range, split distance and speed here are floats.
        /// </summary>
        public static ConfigEntry<float> HiruzenShurikenRange, HiruzenShurikenSplitDistance, HiruzenShurikenSpeed;
        public static ConfigEntry<int> HiruzenShurikenEnemyDamage, HiruzenShurikenPlayerDamage, HiruzenShurikenPropDamage;
        public static ConfigEntry<int> HiruzenDragonCharges;
        public static ConfigEntry<float> HiruzenDragonRecharge;
        public static ConfigEntry<float> HiruzenDragonRange, HiruzenDragonSpeed, HiruzenDragonPathRadius, HiruzenDragonBlastRadius;
        /// <summary>
        /// The Path-prefixed trio is declared apart from the plain Dragon trio on the next line.
        /// Setting these path amounts to zero leaves the plain amounts untouched.
        /// </summary>
        public static ConfigEntry<int> HiruzenDragonPathEnemyDamage, HiruzenDragonPathPlayerDamage, HiruzenDragonPathPropDamage;
        public static ConfigEntry<int> HiruzenDragonEnemyDamage, HiruzenDragonPlayerDamage, HiruzenDragonPropDamage;
        public static ConfigEntry<int> HiruzenEnmaCharges;
        public static ConfigEntry<float> HiruzenEnmaRecharge;
        /// <summary>
        /// Enma has five separate floats: duration, reach, arc, extend range and swing time.
        /// </summary>
        public static ConfigEntry<float> HiruzenEnmaDuration, HiruzenEnmaReach, HiruzenEnmaArc, HiruzenEnmaExtendRange, HiruzenEnmaSwingSeconds;
        public static ConfigEntry<int> HiruzenEnmaEnemyDamage, HiruzenEnmaPlayerDamage, HiruzenEnmaPropDamage;
        public static ConfigEntry<float> HiruzenEnmaForce;
        public static ConfigEntry<int> HiruzenReaperCharges;
        /// <summary>
        /// HiruzenReaper declares only charges and recharge, with no range. ReaperRange in the
        /// Naruto block is a different entry.
        /// </summary>
        public static ConfigEntry<float> HiruzenReaperRecharge;

        // Ino
        public static ConfigEntry<string> InoWandName;
        /// <summary>
        /// This wand has six phrases, with Dishes and Analyze each holding its own Secret switch.
        /// </summary>
        public static ConfigEntry<string> InoMindControlPhrase, InoTransmissionPhrase, InoMedicalPhrase, InoSwitchPhrase, InoDishesPhrase, InoAnalyzePhrase;
        public static ConfigEntry<int> InoMindControlCharges;
        public static ConfigEntry<float> InoMindControlRecharge;
        /// <summary>
        /// MindControl keeps a separate time for player targets beside the general time. Both are
        /// floats.
        /// </summary>
        public static ConfigEntry<float> InoMindControlRange, InoMindControlSeconds, InoMindControlPlayerSeconds;
        /// <summary>
        /// BlowDamage is a single int with no target-kind split.
        /// </summary>
        public static ConfigEntry<int> InoMindControlBlowDamage;
        public static ConfigEntry<int> InoTransmissionCharges;
        public static ConfigEntry<float> InoTransmissionRecharge;
        /// <summary>
        /// Transmission pairs a duration with a sight range. It declares no damage.
        /// </summary>
        public static ConfigEntry<float> InoTransmissionDuration, InoTransmissionSightRange;
        public static ConfigEntry<int> InoMedicalCharges;
        public static ConfigEntry<float> InoMedicalRecharge;
        /// <summary>
        /// MoveTolerance sits beside the heal rate and time, so a heal can depend on how far the
        /// target moves.
        /// </summary>
        public static ConfigEntry<float> InoMedicalHealPerSecond, InoMedicalRadius, InoMedicalMaxSeconds, InoMedicalMoveTolerance;
        public static ConfigEntry<int> InoSwitchCharges;
        public static ConfigEntry<float> InoSwitchRecharge;
        public static ConfigEntry<float> InoSwitchRange, InoSwitchSeconds;
        public static ConfigEntry<int> InoDishesCharges;
        public static ConfigEntry<float> InoDishesRecharge;
        /// <summary>
        /// Dishes has a range and a time, and its Secret switch follows it directly.
        /// </summary>
        public static ConfigEntry<float> InoDishesRange, InoDishesSeconds;
        public static ConfigEntry<bool> InoDishesSecret;
        public static ConfigEntry<int> InoAnalyzeCharges;
        public static ConfigEntry<float> InoAnalyzeRecharge;
        /// <summary>
        /// Analyze pairs a duration with a radius and ends the block with its own Secret switch.
        /// </summary>
        public static ConfigEntry<float> InoAnalyzeDuration, InoAnalyzeRadius;
        public static ConfigEntry<bool> InoAnalyzeSecret;

        // Itachi
        public static ConfigEntry<string> ItachiWandName;
        public static ConfigEntry<string> ItachiDratavexPhrase, ItachiCrowPhrase, ItachiSusanooPhrase, ItachiTotsukaPhrase;
        public static ConfigEntry<int> ItachiDratavexCharges;
        public static ConfigEntry<float> ItachiDratavexRecharge;
        /// <summary>
        /// Dratavex sizes its effect with range, radius and duration floats, and its two counts
        /// follow as ints.
        /// </summary>
        public static ConfigEntry<float> ItachiDratavexRange, ItachiDratavexRadius, ItachiDratavexDuration;
        /// <summary>
        /// Crosses and MaxIllusions are int counts kept in one declaration.
        /// </summary>
        public static ConfigEntry<int> ItachiDratavexMaxIllusions, ItachiDratavexCrosses;
        public static ConfigEntry<int> ItachiDratavexStabDamage;
        /// <summary>
        /// The stab interval is a float. The stab damage on the line above is an int.
        /// </summary>
        public static ConfigEntry<float> ItachiDratavexStabInterval;
        public static ConfigEntry<int> ItachiCrowCharges;
        public static ConfigEntry<float> ItachiCrowRecharge;
        /// <summary>
        /// Crow adds a size float to the usual duration, speed and climb flight trio.
        /// </summary>
        public static ConfigEntry<float> ItachiCrowDuration, ItachiCrowSpeed, ItachiCrowClimb, ItachiCrowSize;
        public static ConfigEntry<int> ItachiSusanooCharges;
        public static ConfigEntry<float> ItachiSusanooRecharge;
        /// <summary>
        /// DamageTaken and Reflect are floats, so they hold factors rather than whole hit points.
        /// </summary>
        public static ConfigEntry<float> ItachiSusanooDuration, ItachiSusanooDamageTaken, ItachiSusanooReflect, ItachiSusanooSize;
        /// <summary>
        /// ItachiTotsukaCharges opens the last spell of this block. Its range, seal time, stab
        /// damage and Secret switch follow.
        /// </summary>
        public static ConfigEntry<int> ItachiTotsukaCharges;
        public static ConfigEntry<float> ItachiTotsukaRecharge;
        public static ConfigEntry<float> ItachiTotsukaRange, ItachiTotsukaSealSeconds;
        public static ConfigEntry<int> ItachiTotsukaStabDamage;
        public static ConfigEntry<bool> ItachiTotsukaSecret;

        // Jiraiya
        public static ConfigEntry<string> JiraiyaWandName;
        public static ConfigEntry<string> FlameBulletPhrase, NeedleJizoPhrase, ToadSagePhrase, GiantToadPhrase;
        public static ConfigEntry<int> FlameBulletCharges;
        public static ConfigEntry<float> FlameBulletRecharge;
        /// <summary>
        /// FlameBullet's direct hit has a range and the three-way split on the next line. The fire
        /// values after it are a second, separate set.
        /// </summary>
        public static ConfigEntry<float> FlameBulletRange;
        public static ConfigEntry<int> FlameBulletEnemyDamage, FlameBulletPlayerDamage, FlameBulletPropDamage;
        public static ConfigEntry<float> FlameBulletFireRadius, FlameBulletFireSeconds;
        /// <summary>
        /// The fire trio is separate from the direct-hit trio above. Zeroing one trio leaves the
        /// other unchanged.
        /// </summary>
        public static ConfigEntry<int> FlameBulletFireEnemyDamage, FlameBulletFirePlayerDamage, FlameBulletFirePropDamage;
        public static ConfigEntry<int> NeedleJizoCharges;
        public static ConfigEntry<float> NeedleJizoRecharge;
        /// <summary>
        /// NeedleJizo has duration, reach and interval floats, and its enemy and prop damages
        /// follow as ints with no player amount.
        /// </summary>
        public static ConfigEntry<float> NeedleJizoDuration, NeedleJizoReach, NeedleJizoInterval;
        public static ConfigEntry<int> NeedleJizoDamage, NeedleJizoPropDamage;
        public static ConfigEntry<int> ToadSageCharges;
        public static ConfigEntry<float> ToadSageRecharge;
        public static ConfigEntry<float> ToadSageDuration;
        /// <summary>
        /// ToadSageHealth is its own int and is separate from SageHealth and CurseHealth.
        /// </summary>
        public static ConfigEntry<int> ToadSageHealth;
        public static ConfigEntry<int> GiantToadCharges;
        public static ConfigEntry<float> GiantToadRecharge;
        public static ConfigEntry<float> GiantToadRange, GiantToadDuration;
        /// <summary>
        /// Landing and stomp each have their own radius. The stomp pair below has no player amount.
        /// </summary>
        public static ConfigEntry<float> GiantToadLandingRadius;
        public static ConfigEntry<int> GiantToadLandingEnemyDamage, GiantToadLandingPlayerDamage, GiantToadLandingPropDamage;
        public static ConfigEntry<float> GiantToadStompRadius;
        public static ConfigEntry<int> GiantToadStompEnemyDamage, GiantToadStompPropDamage;
        /// <summary>
        /// Reach, leap interval and size share one float declaration.
        /// </summary>
        public static ConfigEntry<float> GiantToadReach, GiantToadLeapInterval, GiantToadSize;

        // Jogo
        public static ConfigEntry<string> JogoWandName;
        /// <summary>
        /// Four phrase strings for Insects, Volcano, Tornado and Domain, all with the Jogo prefix.
        /// </summary>
        public static ConfigEntry<string> JogoInsectsPhrase, JogoVolcanoPhrase, JogoTornadoPhrase, JogoDomainPhrase;
        public static ConfigEntry<int> JogoInsectsCharges;
        public static ConfigEntry<float> JogoInsectsRecharge;
        /// <summary>
        /// An int count. The four floats that follow cover range, speed, lifetime and blast radius.
        /// </summary>
        public static ConfigEntry<int> JogoInsectsCount;
        public static ConfigEntry<float> JogoInsectsRange, JogoInsectsSpeed, JogoInsectsLifeSeconds, JogoInsectsBlastRadius;
        public static ConfigEntry<int> JogoInsectsEnemyDamage, JogoInsectsPlayerDamage, JogoInsectsPropDamage;
        public static ConfigEntry<int> JogoVolcanoCharges;
        public static ConfigEntry<float> JogoVolcanoRecharge;
        public static ConfigEntry<float> JogoVolcanoRange;
        /// <summary>
        /// An int cap on volcano count that sits between the range and spread floats.
        /// </summary>
        public static ConfigEntry<int> JogoVolcanoMaxVolcanoes;
        public static ConfigEntry<float> JogoVolcanoSpread, JogoVolcanoBlastRadius, JogoVolcanoLavaSeconds;
        public static ConfigEntry<int> JogoVolcanoEnemyDamage, JogoVolcanoPlayerDamage, JogoVolcanoPropDamage;
        /// <summary>
        /// The lava pair is separate from the blast trio above and has no player amount.
        /// </summary>
        public static ConfigEntry<int> JogoVolcanoLavaDamage, JogoVolcanoLavaPropDamage;
        public static ConfigEntry<int> JogoTornadoCharges;
        public static ConfigEntry<float> JogoTornadoRecharge;
        /// <summary>
        /// Tornado's only size value is a burn radius.
        /// </summary>
        public static ConfigEntry<float> JogoTornadoBurnRadius;
        public static ConfigEntry<int> JogoTornadoEnemyDamage, JogoTornadoPlayerDamage, JogoTornadoPropDamage;
        public static ConfigEntry<int> JogoDomainCharges;
        public static ConfigEntry<float> JogoDomainRecharge;
        public static ConfigEntry<float> JogoDomainDuration, JogoDomainRadius, JogoDomainGeyserInterval, JogoDomainGeyserRadius;
        /// <summary>
        /// The heat pair has enemy and player amounts but no prop amount. The geyser trio on the
        /// next line has all three.
        /// </summary>
        public static ConfigEntry<int> JogoDomainHeatDamage, JogoDomainHeatPlayerDamage;
        public static ConfigEntry<int> JogoDomainGeyserDamage, JogoDomainGeyserPlayerDamage, JogoDomainGeyserPropDamage;
        public static ConfigEntry<bool> JogoDomainSecret;

        // Kakashi
        public static ConfigEntry<string> KakashiWandName;
        /// <summary>
        /// Four phrase strings for Lightning, Hounds, Sharingan and Kamui, each with the Kakashi
        /// prefix.
        /// </summary>
        public static ConfigEntry<string> KakashiLightningPhrase, KakashiHoundsPhrase, KakashiSharinganPhrase, KakashiKamuiPhrase;
        public static ConfigEntry<int> KakashiLightningCharges;
        public static ConfigEntry<float> KakashiLightningRecharge;
        /// <summary>
        /// Lightning has range and radius floats, a three-way damage split and a force declared on
        /// its own line.
        /// </summary>
        public static ConfigEntry<float> KakashiLightningRange, KakashiLightningRadius;
        public static ConfigEntry<int> KakashiLightningEnemyDamage, KakashiLightningPlayerDamage, KakashiLightningPropDamage;
        public static ConfigEntry<float> KakashiLightningForce;
        public static ConfigEntry<int> KakashiHoundsCharges;
        public static ConfigEntry<float> KakashiHoundsRecharge;
        public static ConfigEntry<float> KakashiHoundsRange, KakashiHoundsDuration, KakashiHoundsBiteInterval;
        /// <summary>
        /// The hound count shares this int declaration with the two bite damages. They are still
        /// three separate entries.
        /// </summary>
        public static ConfigEntry<int> KakashiHoundsCount, KakashiHoundsBiteDamage, KakashiHoundsPropBiteDamage;
        public static ConfigEntry<int> KakashiSharinganCharges;
        public static ConfigEntry<float> KakashiSharinganRecharge;
        /// <summary>
        /// Sharingan has three floats: radius, memory and copy lifetime. It declares no damage.
        /// </summary>
        public static ConfigEntry<float> KakashiSharinganRadius, KakashiSharinganMemory, KakashiSharinganCopyLifetime;
        public static ConfigEntry<int> KakashiKamuiCharges;
        public static ConfigEntry<float> KakashiKamuiRecharge;
        /// <summary>
        /// KakashiKamui has a range and a time. ObitoKamui is a separate block with only a time and
        /// a WalkThrough switch.
        /// </summary>
        public static ConfigEntry<float> KakashiKamuiRange, KakashiKamuiSeconds;

        // Kakuzu
        public static ConfigEntry<string> KakuzuWandName;
        /// <summary>
        /// Five phrase strings for Threads, Spear, Beasts, Greed and Heart. Each has its own charge
        /// pair below.
        /// </summary>
        public static ConfigEntry<string> KakuzuThreadsPhrase, KakuzuSpearPhrase, KakuzuBeastsPhrase, KakuzuGreedPhrase, KakuzuHeartPhrase;
        public static ConfigEntry<int> KakuzuThreadsCharges;
        public static ConfigEntry<float> KakuzuThreadsRecharge;
        public static ConfigEntry<float> KakuzuThreadsRange;
        public static ConfigEntry<int> KakuzuThreadsEnemyDamage, KakuzuThreadsPlayerDamage;
        /// <summary>
        /// A bool set on its own after the threads damage pair, which has enemy and player amounts
        /// but no prop amount.
        /// </summary>
        public static ConfigEntry<bool> KakuzuThreadsPull;
        public static ConfigEntry<int> KakuzuSpearCharges;
        public static ConfigEntry<float> KakuzuSpearRecharge;
        /// <summary>
        /// These are multipliers kept as floats. A value of 1 leaves damage or knockback unchanged.
        /// </summary>
        public static ConfigEntry<float> KakuzuSpearDuration, KakuzuSpearDamageTaken, KakuzuSpearKnockbackTaken;
        public static ConfigEntry<int> KakuzuBeastsCharges;
        public static ConfigEntry<float> KakuzuBeastsRecharge;
        /// <summary>
        /// The declaration spans three lines. Fire and wind each have their own interval, radius or
        /// force.
        /// </summary>
        public static ConfigEntry<float> KakuzuBeastsDuration, KakuzuBeastsRange,
            KakuzuBeastsFireInterval, KakuzuBeastsFireRadius,
            KakuzuBeastsWindInterval, KakuzuBeastsWindForce;
        /// <summary>
        /// The fire and wind beasts each have enemy and prop amounts and no player amount. All four
        /// ints sit in one declaration.
        /// </summary>
        public static ConfigEntry<int> KakuzuBeastsFireEnemyDamage, KakuzuBeastsFirePropDamage,
            KakuzuBeastsWindEnemyDamage, KakuzuBeastsWindPropDamage;
        public static ConfigEntry<int> KakuzuGreedCharges;
        /// <summary>
        /// Greed declares only its charge pair, with no range, time or damage.
        /// </summary>
        public static ConfigEntry<float> KakuzuGreedRecharge;
        public static ConfigEntry<int> KakuzuHeartCharges;
        public static ConfigEntry<float> KakuzuHeartRecharge;
        public static ConfigEntry<float> KakuzuHeartReach;
        /// <summary>
        /// KakuzuHeartHeal is an int, and the reach on the line above is a float.
        /// </summary>
        public static ConfigEntry<int> KakuzuHeartHeal;
        public static ConfigEntry<bool> KakuzuHeartSecret;

        // Kiba
        public static ConfigEntry<string> KibaWandName;
        /// <summary>
        /// Four phrase strings for Fang, Clone, Mark and Wolf, all with the Kiba prefix.
        /// </summary>
        public static ConfigEntry<string> KibaFangPhrase, KibaClonePhrase, KibaMarkPhrase, KibaWolfPhrase;
        public static ConfigEntry<int> KibaFangCharges;
        public static ConfigEntry<float> KibaFangRecharge;
        public static ConfigEntry<float> KibaFangRange, KibaFangSpeed;
        /// <summary>
        /// An int hit count declared apart from the damage trio. KibaWolfHitsEach is a separate
        /// entry of the same kind.
        /// </summary>
        public static ConfigEntry<int> KibaFangHitsEach;
        public static ConfigEntry<int> KibaFangEnemyDamage, KibaFangPlayerDamage, KibaFangPropDamage;
        public static ConfigEntry<int> KibaCloneCharges;
        public static ConfigEntry<float> KibaCloneRecharge;
        public static ConfigEntry<float> KibaCloneDuration;
        /// <summary>
        /// Damage, prop damage and hits-to-break share one int declaration. RaiseDead, MegumiDogs
        /// and WoodClone use the same shape under their own names.
        /// </summary>
        public static ConfigEntry<int> KibaCloneDamage, KibaClonePropDamage, KibaCloneHitsToBreak;
        public static ConfigEntry<int> KibaMarkCharges;
        public static ConfigEntry<float> KibaMarkRecharge;
        /// <summary>
        /// Mark pairs a range with a time. MinatoMark is a separate entry set with the same two
        /// floats.
        /// </summary>
        public static ConfigEntry<float> KibaMarkRange, KibaMarkSeconds;
        public static ConfigEntry<int> KibaWolfCharges;
        public static ConfigEntry<float> KibaWolfRecharge;
        /// <summary>
        /// Wolf has drill time, speed and radius floats, followed by an int hit count and a
        /// three-way damage split.
        /// </summary>
        public static ConfigEntry<float> KibaWolfDrillSeconds, KibaWolfSpeed, KibaWolfRadius;
        public static ConfigEntry<int> KibaWolfHitsEach;
        public static ConfigEntry<int> KibaWolfEnemyDamage, KibaWolfPlayerDamage, KibaWolfPropDamage;

        // Killer Bee
        public static ConfigEntry<string> KillerBWandName;
        /// <summary>
        /// The four phrase strings form one declaration spread over two lines.
        /// </summary>
        public static ConfigEntry<string> KillerBSwordsPhrase, KillerBInkPhrase,
            KillerBClonePhrase, KillerBBeastPhrase;
        public static ConfigEntry<int> KillerBSwordsCharges;
        public static ConfigEntry<float> KillerBSwordsRecharge;
        public static ConfigEntry<float> KillerBSwordsRadius, KillerBSwordsDuration;
        /// <summary>
        /// KillerBSwordsHits is an int count kept apart from the damage trio on the next line.
        /// </summary>
        public static ConfigEntry<int> KillerBSwordsHits;
        public static ConfigEntry<int> KillerBSwordsEnemyDamage, KillerBSwordsPlayerDamage, KillerBSwordsPropDamage;
        public static ConfigEntry<float> KillerBSwordsForce;
        public static ConfigEntry<int> KillerBInkCharges;
        public static ConfigEntry<float> KillerBInkRecharge;
        /// <summary>
        /// Ink has four floats: range, cone angle, blind time and slow. It declares no damage.
        /// </summary>
        public static ConfigEntry<float> KillerBInkRange, KillerBInkConeAngle,
            KillerBInkBlindSeconds, KillerBInkSlow;
        public static ConfigEntry<int> KillerBCloneCharges;
        public static ConfigEntry<float> KillerBCloneRecharge;
        public static ConfigEntry<int> KillerBCloneCount;
        public static ConfigEntry<float> KillerBCloneDuration, KillerBCloneLureRadius, KillerBCloneScale;
        public static ConfigEntry<int> KillerBBeastCharges;
        public static ConfigEntry<float> KillerBBeastRecharge;
        /// <summary>
        /// Beast has six floats in one declaration spread over two lines: duration, size, damage
        /// taken, slam interval, slam radius and slam reach.
        /// </summary>
        public static ConfigEntry<float> KillerBBeastDuration, KillerBBeastSize, KillerBBeastDamageTaken,
            KillerBBeastSlamInterval, KillerBBeastSlamRadius, KillerBBeastSlamReach;
        public static ConfigEntry<int> KillerBBeastEnemyDamage, KillerBBeastPlayerDamage, KillerBBeastPropDamage;
        public static ConfigEntry<float> KillerBBeastForce;
        public static ConfigEntry<bool> KillerBBeastSecret;

        // Kisame
        public static ConfigEntry<string> KisameWandName;
        /// <summary>
        /// Five phrase strings in one declaration spread over two lines, one for each of the five
        /// charge pairs below.
        /// </summary>
        public static ConfigEntry<string> KisameSharkBombPhrase, KisameSamehadaPhrase,
            KisameWavePhrase, KisamePrisonPhrase, KisameSneakPhrase;
        public static ConfigEntry<int> KisameSharkBombCharges;
        public static ConfigEntry<float> KisameSharkBombRecharge;
        /// <summary>
        /// SharkBomb uses the range, speed and radius projectile shape and is separate from the
        /// Shark entries in the Dagon block.
        /// </summary>
        public static ConfigEntry<float> KisameSharkBombRange, KisameSharkBombSpeed, KisameSharkBombRadius;
        public static ConfigEntry<int> KisameSharkBombEnemyDamage, KisameSharkBombPlayerDamage, KisameSharkBombPropDamage;
        public static ConfigEntry<float> KisameSharkBombForce;
        public static ConfigEntry<int> KisameSamehadaCharges;
        public static ConfigEntry<float> KisameSamehadaRecharge;
        /// <summary>
        /// Samehada has four floats in one declaration spread over two lines: duration, reach, arc
        /// and swing time.
        /// </summary>
        public static ConfigEntry<float> KisameSamehadaDuration, KisameSamehadaReach, KisameSamehadaArc,
            KisameSamehadaSwingSeconds;
        public static ConfigEntry<int> KisameSamehadaEnemyDamage, KisameSamehadaPlayerDamage, KisameSamehadaPropDamage;
        /// <summary>
        /// StealShare is a float fraction of damage dealt. It is capped per swing by
        /// KisameSamehadaMaxHealPerSwing; for example, a share of 0.5 on 40 damage heals 20, unless
        /// the cap is lower.
        /// </summary>
        public static ConfigEntry<float> KisameSamehadaForce, KisameSamehadaStealShare;
        public static ConfigEntry<int> KisameSamehadaMaxHealPerSwing;
        public static ConfigEntry<int> KisameWaveCharges;
        public static ConfigEntry<float> KisameWaveRecharge;
        /// <summary>
        /// Wave sizes its area with range and angle, not a radius, and has a time value.
        /// </summary>
        public static ConfigEntry<float> KisameWaveRange, KisameWaveAngle, KisameWaveSeconds;
        public static ConfigEntry<int> KisameWaveEnemyDamage, KisameWavePlayerDamage, KisameWavePropDamage;
        public static ConfigEntry<float> KisameWaveForce;
        public static ConfigEntry<int> KisamePrisonCharges;
        public static ConfigEntry<float> KisamePrisonRecharge;
        /// <summary>
        /// The two per-second damages here are floats, unlike most damage entries. A rate such as
        /// 2.5 can be stored.
        /// </summary>
        public static ConfigEntry<float> KisamePrisonRange, KisamePrisonSeconds,
            KisamePrisonDamagePerSecond, KisamePrisonPlayerDamagePerSecond;
        public static ConfigEntry<int> KisameSneakCharges;
        public static ConfigEntry<float> KisameSneakRecharge;
        /// <summary>
        /// Sneak has a duration and a speed, and this wand's Secret switch follows.
        /// </summary>
        public static ConfigEntry<float> KisameSneakDuration, KisameSneakSpeed;
        public static ConfigEntry<bool> KisameSneakSecret;

        // Konan
        public static ConfigEntry<string> KonanWandName;
        /// <summary>
        /// Four phrase strings for Shuriken, Wings, Dispersal and Ocean, all with the Konan prefix.
        /// </summary>
        public static ConfigEntry<string> KonanShurikenPhrase, KonanWingsPhrase, KonanDispersalPhrase, KonanOceanPhrase;
        public static ConfigEntry<int> KonanShurikenCharges;
        public static ConfigEntry<float> KonanShurikenRecharge;
        public static ConfigEntry<float> KonanShurikenRange, KonanShurikenRadius;
        /// <summary>
        /// KonanShurikenHits shares this int declaration with the three damages but is a count, not
        /// an amount.
        /// </summary>
        public static ConfigEntry<int> KonanShurikenHits, KonanShurikenEnemyDamage, KonanShurikenPlayerDamage, KonanShurikenPropDamage;
        public static ConfigEntry<float> KonanShurikenForce;
        /// <summary>
        /// KonanShurikenStars is an int declared after the force, separate from the hit count.
        /// </summary>
        public static ConfigEntry<int> KonanShurikenStars;
        public static ConfigEntry<int> KonanWingsCharges;
        public static ConfigEntry<float> KonanWingsRecharge;
        /// <summary>
        /// Wings repeats the duration, speed and climb flight trio, and its ThirdPerson switch
        /// follows.
        /// </summary>
        public static ConfigEntry<float> KonanWingsDuration, KonanWingsSpeed, KonanWingsClimb;
        public static ConfigEntry<bool> KonanWingsThirdPerson;
        public static ConfigEntry<int> KonanDispersalCharges;
        public static ConfigEntry<float> KonanDispersalRecharge;
        /// <summary>
        /// Dispersal uses Seconds in place of Duration but has the same speed and climb floats as
        /// the flight spells.
        /// </summary>
        public static ConfigEntry<float> KonanDispersalSeconds, KonanDispersalSpeed, KonanDispersalClimb;
        public static ConfigEntry<int> KonanOceanCharges;
        public static ConfigEntry<float> KonanOceanRecharge;
        /// <summary>
        /// Ocean has the Shrine and Coffin shape of radius, duration, rate, per-shot radius and
        /// AimAtMonsters, with radius listed before duration.
        /// </summary>
        public static ConfigEntry<float> KonanOceanRadius, KonanOceanDuration, KonanOceanBlastsPerSecond,
            KonanOceanBlastRadius, KonanOceanAimAtMonsters;
        public static ConfigEntry<int> KonanOceanEnemyDamage, KonanOceanPlayerDamage, KonanOceanPropDamage;
        public static ConfigEntry<bool> KonanOceanSecret;

        /// <summary>
        /// These three global switches are grouped together, apart from any one wand.
        /// </summary>
        public static ConfigEntry<bool> GameShading;
        public static ConfigEntry<bool> GameEffects;
        public static ConfigEntry<bool> GameCreatures;
        /// <summary>
        /// LootEnabled goes with LootWands and LootChance below, not with the three Game switches
        /// above it.
        /// </summary>
        public static ConfigEntry<bool> LootEnabled;
        /// <summary>
        /// Wands are listed in a single string, so parsing it, including empty or duplicate
        /// entries, is left to the code that reads it.
        /// </summary>
        public static ConfigEntry<string> LootWands;
        /// <summary>
        /// Stored as a float. Nothing in this declaration limits it to a probability range.
        /// </summary>
        public static ConfigEntry<float> LootChance;

        // Megumi Fushiguro
        public static ConfigEntry<string> MegumiWandName;
        /// <summary>
        /// Five phrase strings, one for each of the Dogs, Bird, Elephant, Garden and General charge
        /// pairs.
        /// </summary>
        public static ConfigEntry<string> MegumiDogsPhrase, MegumiBirdPhrase, MegumiElephantPhrase, MegumiGardenPhrase, MegumiGeneralPhrase;
        public static ConfigEntry<int> MegumiDogsCharges;
        public static ConfigEntry<float> MegumiDogsRecharge;
        /// <summary>
        /// An int dog count. The duration is a float and is declared separately.
        /// </summary>
        public static ConfigEntry<int> MegumiDogsCount;
        public static ConfigEntry<float> MegumiDogsDuration;
        public static ConfigEntry<int> MegumiDogsDamage, MegumiDogsPropDamage, MegumiDogsHitsToBreak;
        public static ConfigEntry<int> MegumiBirdCharges;
        public static ConfigEntry<float> MegumiBirdRecharge;
        /// <summary>
        /// Bird has duration, radius and dive interval floats. Its two damages have no player
        /// amount.
        /// </summary>
        public static ConfigEntry<float> MegumiBirdDuration, MegumiBirdRadius, MegumiBirdDiveInterval;
        public static ConfigEntry<int> MegumiBirdDamage, MegumiBirdPropDamage;
        public static ConfigEntry<int> MegumiElephantCharges;
        public static ConfigEntry<float> MegumiElephantRecharge;
        public static ConfigEntry<float> MegumiElephantRange, MegumiElephantRadius;
        /// <summary>
        /// Four ints: the usual enemy, player and prop split plus a separate spray amount. The
        /// spray force follows as a float.
        /// </summary>
        public static ConfigEntry<int> MegumiElephantEnemyDamage, MegumiElephantPlayerDamage, MegumiElephantPropDamage, MegumiElephantSprayDamage;
        public static ConfigEntry<float> MegumiElephantSprayForce;
        public static ConfigEntry<int> MegumiGardenCharges;
        public static ConfigEntry<float> MegumiGardenRecharge;
        /// <summary>
        /// Garden has duration, radius, attack interval and sink speed floats, with enemy and prop
        /// damages after them.
        /// </summary>
        public static ConfigEntry<float> MegumiGardenDuration, MegumiGardenRadius, MegumiGardenAttackInterval, MegumiGardenSinkSpeed;
        public static ConfigEntry<int> MegumiGardenDamage, MegumiGardenPropDamage;
        public static ConfigEntry<bool> MegumiGardenSecret;
        public static ConfigEntry<int> MegumiGeneralCharges;
        public static ConfigEntry<float> MegumiGeneralRecharge;
        /// <summary>
        /// General pairs duration and range floats. Its health, three-way damage and hits-to-adapt
        /// count are separate ints.
        /// </summary>
        public static ConfigEntry<float> MegumiGeneralDuration, MegumiGeneralRange;
        public static ConfigEntry<int> MegumiGeneralHealth;
        public static ConfigEntry<int> MegumiGeneralDamage, MegumiGeneralPlayerDamage, MegumiGeneralPropDamage;
        public static ConfigEntry<int> MegumiGeneralHitsToAdapt;
        /// <summary>
        /// Two switches share one line: one for whether players can be attacked, one for the
        /// unlock.
        /// </summary>
        public static ConfigEntry<bool> MegumiGeneralAttacksPlayers, MegumiGeneralSecret;

        // Minato Namikaze
        public static ConfigEntry<string> MinatoWandName;
        /// <summary>
        /// Five phrase strings for Raijin, Mark, Rasengan, Reaper and Flash, all with the Minato
        /// prefix.
        /// </summary>
        public static ConfigEntry<string> MinatoRaijinPhrase, MinatoMarkPhrase, MinatoRasenganPhrase, MinatoReaperPhrase, MinatoFlashPhrase;
        public static ConfigEntry<int> MinatoRaijinCharges;
        /// <summary>
        /// MinatoRaijin declares only a charge pair, with no range. RaijinRange in the Naruto block
        /// is a different entry.
        /// </summary>
        public static ConfigEntry<float> MinatoRaijinRecharge;
        public static ConfigEntry<int> MinatoMarkCharges;
        public static ConfigEntry<float> MinatoMarkRecharge;
        /// <summary>
        /// Mark has a range and a time, both floats.
        /// </summary>
        public static ConfigEntry<float> MinatoMarkRange, MinatoMarkSeconds;
        public static ConfigEntry<int> MinatoRasenganCharges;
        public static ConfigEntry<float> MinatoRasenganRecharge;
        /// <summary>
        /// A single float that this spell alone uses.
        /// </summary>
        public static ConfigEntry<float> MinatoRasenganLightness;
        public static ConfigEntry<int> MinatoReaperCharges;
        /// <summary>
        /// MinatoReaper has only its charge pair, the same as HiruzenReaper.
        /// </summary>
        public static ConfigEntry<float> MinatoReaperRecharge;
        public static ConfigEntry<int> MinatoFlashCharges;
        public static ConfigEntry<float> MinatoFlashRecharge;
        public static ConfigEntry<float> MinatoFlashRange;
        /// <summary>
        /// Four ints: a TargetDamage amount plus the usual three-way split.
        /// </summary>
        public static ConfigEntry<int> MinatoFlashTargetDamage, MinatoFlashEnemyDamage, MinatoFlashPlayerDamage, MinatoFlashPropDamage;
        public static ConfigEntry<float> MinatoFlashRadius;
        /// <summary>
        /// Radius and force are each declared as a single float on their own line.
        /// </summary>
        public static ConfigEntry<float> MinatoFlashForce;
        public static ConfigEntry<bool> MinatoFlashSecret;

        // Obito Uchiha
        public static ConfigEntry<string> ObitoWandName;
        /// <summary>
        /// Four phrase strings for Kamui, Warp, Izanagi and TenTails, all with the Obito prefix.
        /// </summary>
        public static ConfigEntry<string> ObitoKamuiPhrase, ObitoWarpPhrase, ObitoIzanagiPhrase, ObitoTenTailsPhrase;
        public static ConfigEntry<int> ObitoKamuiCharges;
        public static ConfigEntry<float> ObitoKamuiRecharge;
        public static ConfigEntry<float> ObitoKamuiSeconds;
        /// <summary>
        /// A bool set beside the Kamui time and read as its own entry.
        /// </summary>
        public static ConfigEntry<bool> ObitoKamuiWalkThrough;
        public static ConfigEntry<int> ObitoWarpCharges;
        /// <summary>
        /// Warp declares only its charge pair.
        /// </summary>
        public static ConfigEntry<float> ObitoWarpRecharge;
        public static ConfigEntry<int> ObitoIzanagiCharges;
        public static ConfigEntry<float> ObitoIzanagiRecharge;
        /// <summary>
        /// Rewind length is kept separate from the total Izanagi time.
        /// </summary>
        public static ConfigEntry<float> ObitoIzanagiSeconds, ObitoIzanagiRewindSeconds;
        public static ConfigEntry<int> ObitoTenTailsCharges;
        public static ConfigEntry<float> ObitoTenTailsRecharge;
        public static ConfigEntry<float> ObitoTenTailsSeconds;
        /// <summary>
        /// An int orb count, declared apart from the three orb floats on the next line.
        /// </summary>
        public static ConfigEntry<int> ObitoTenTailsOrbs;
        public static ConfigEntry<float> ObitoTenTailsRange, ObitoTenTailsOrbSpeed, ObitoTenTailsOrbRadius;
        public static ConfigEntry<int> ObitoTenTailsEnemyDamage, ObitoTenTailsPlayerDamage, ObitoTenTailsPropDamage;
        public static ConfigEntry<bool> ObitoTenTailsBlockBehind;
        /// <summary>
        /// BlockBehind and WhiteHair are separate bool switches on consecutive lines.
        /// </summary>
        public static ConfigEntry<bool> ObitoTenTailsWhiteHair;

        // Orochimaru
        public static ConfigEntry<string> OrochimaruWandName;
        /// <summary>
        /// Four phrase strings for ShadowSnakes, Kusanagi, HeavenCurse and GiantSnake.
        /// </summary>
        public static ConfigEntry<string> ShadowSnakesPhrase, KusanagiPhrase, HeavenCursePhrase, GiantSnakePhrase;
        public static ConfigEntry<int> ShadowSnakesCharges;
        public static ConfigEntry<float> ShadowSnakesRecharge;
        public static ConfigEntry<float> ShadowSnakesRange, ShadowSnakesPoisonSeconds;
        /// <summary>
        /// Bite, poison and prop amounts share one int declaration. There is no player amount.
        /// </summary>
        public static ConfigEntry<int> ShadowSnakesBiteDamage, ShadowSnakesPoisonDamage, ShadowSnakesPropDamage;
        /// <summary>
        /// A bool set after the snake damages, separate from the poison time.
        /// </summary>
        public static ConfigEntry<bool> ShadowSnakesYank;
        public static ConfigEntry<int> KusanagiCharges;
        public static ConfigEntry<float> KusanagiRecharge;
        public static ConfigEntry<float> KusanagiRange;
        /// <summary>
        /// Kusanagi has one range float and a three-way damage split.
        /// </summary>
        public static ConfigEntry<int> KusanagiEnemyDamage, KusanagiPlayerDamage, KusanagiPropDamage;
        public static ConfigEntry<int> HeavenCurseCharges;
        public static ConfigEntry<float> HeavenCurseRecharge;
        /// <summary>
        /// Ally time and enemy time are separate floats on two declarations. A damage multiplier
        /// and a speed multiplier sit between them.
        /// </summary>
        public static ConfigEntry<float> HeavenCurseRange, HeavenCurseAllySeconds, HeavenCurseDamageMultiplier;
        public static ConfigEntry<float> HeavenCurseSpeedMultiplier, HeavenCurseEnemySeconds;
        public static ConfigEntry<float> HeavenCursePainInterval;
        /// <summary>
        /// The pain damage and prop damage ints follow the pain interval float.
        /// </summary>
        public static ConfigEntry<int> HeavenCursePainDamage, HeavenCursePropDamage;
        public static ConfigEntry<int> GiantSnakeCharges;
        public static ConfigEntry<float> GiantSnakeRecharge;
        public static ConfigEntry<float> GiantSnakeRange, GiantSnakeDuration, GiantSnakeEruptRadius;
        /// <summary>
        /// The erupt trio is separate from the squeeze pair on the next line, which has no player
        /// amount.
        /// </summary>
        public static ConfigEntry<int> GiantSnakeEruptEnemyDamage, GiantSnakeEruptPlayerDamage, GiantSnakeEruptPropDamage;
        public static ConfigEntry<int> GiantSnakeSqueezeDamage, GiantSnakePropDamage;
        /// <summary>
        /// Squeeze interval, reach and size share one float declaration.
        /// </summary>
        public static ConfigEntry<float> GiantSnakeSqueezeInterval, GiantSnakeReach, GiantSnakeSize;

        // Pain
        public static ConfigEntry<string> PainWandName;
        /// <summary>
        /// Four phrase strings for Push, Pull, Planetary and Samsara, all with the Pain prefix.
        /// </summary>
        public static ConfigEntry<string> PainPushPhrase, PainPullPhrase, PainPlanetaryPhrase, PainSamsaraPhrase;
        public static ConfigEntry<int> PainPushCharges;
        public static ConfigEntry<float> PainPushRecharge;
        /// <summary>
        /// Push has three floats: radius, shatter radius and distance. Its force follows after the
        /// damages.
        /// </summary>
        public static ConfigEntry<float> PainPushRadius, PainPushShatterRadius, PainPushDistance;
        public static ConfigEntry<int> PainPushEnemyDamage, PainPushPlayerDamage, PainPushPropDamage;
        public static ConfigEntry<float> PainPushForce;
        public static ConfigEntry<int> PainPullCharges;
        public static ConfigEntry<float> PainPullRecharge;
        public static ConfigEntry<float> PainPullRadius;
        public static ConfigEntry<int> PainPullEnemyDamage, PainPullPlayerDamage;
        public static ConfigEntry<float> PainPullPlayerForce;
        /// <summary>
        /// A bool set beside the pull force. Pull's damages have enemy and player amounts but no
        /// prop amount.
        /// </summary>
        public static ConfigEntry<bool> PainPullObjects;
        public static ConfigEntry<int> PainPlanetaryCharges;
        public static ConfigEntry<float> PainPlanetaryRecharge;
        /// <summary>
        /// Planetary has radius, gather time, hold time and height floats, with its damage and caps
        /// as ints.
        /// </summary>
        public static ConfigEntry<float> PainPlanetaryRadius, PainPlanetaryGatherSeconds, PainPlanetaryHoldSeconds, PainPlanetaryHeight;
        /// <summary>
        /// MaxMonsters and MaxObjects are separate int caps, and a zero in either excludes that
        /// kind.
        /// </summary>
        public static ConfigEntry<int> PainPlanetaryReleaseDamage, PainPlanetaryMaxMonsters, PainPlanetaryMaxObjects;
        public static ConfigEntry<int> PainSamsaraCharges;
        public static ConfigEntry<float> PainSamsaraRecharge;
        /// <summary>
        /// PainSamsaraHealth is an int and is followed by this wand's Secret switch.
        /// </summary>
        public static ConfigEntry<int> PainSamsaraHealth;
        public static ConfigEntry<bool> PainSamsaraSecret;

        // Sai
        public static ConfigEntry<string> SaiWandName;
        /// <summary>
        /// Four phrase strings for Lions, Snakes, Mice and Bird, all with the Sai prefix.
        /// </summary>
        public static ConfigEntry<string> SaiLionsPhrase, SaiSnakesPhrase, SaiMicePhrase, SaiBirdPhrase;
        public static ConfigEntry<int> SaiLionsCharges;
        public static ConfigEntry<float> SaiLionsRecharge;
        /// <summary>
        /// An int lion count. Range, speed and radius follow as floats.
        /// </summary>
        public static ConfigEntry<int> SaiLionsCount;
        public static ConfigEntry<float> SaiLionsRange, SaiLionsSpeed, SaiLionsRadius;
        public static ConfigEntry<int> SaiLionsEnemyDamage, SaiLionsPlayerDamage, SaiLionsPropDamage;
        public static ConfigEntry<int> SaiSnakesCharges;
        public static ConfigEntry<float> SaiSnakesRecharge;
        /// <summary>
        /// Snakes has range and hold time floats and two damages with no player amount.
        /// </summary>
        public static ConfigEntry<float> SaiSnakesRange, SaiSnakesHoldSeconds;
        public static ConfigEntry<int> SaiSnakesDamage, SaiSnakesPropDamage;
        public static ConfigEntry<int> SaiMiceCharges;
        public static ConfigEntry<float> SaiMiceRecharge;
        public static ConfigEntry<int> SaiMiceCount;
        public static ConfigEntry<float> SaiMiceRange;
        /// <summary>
        /// An int cap between the range float and the two time floats.
        /// </summary>
        public static ConfigEntry<int> SaiMiceMaxRevealed;
        public static ConfigEntry<float> SaiMiceRevealSeconds, SaiMiceRouteSeconds;
        public static ConfigEntry<int> SaiBirdCharges;
        public static ConfigEntry<float> SaiBirdRecharge;
        public static ConfigEntry<float> SaiBirdDuration, SaiBirdSpeed, SaiBirdClimb;
        /// <summary>
        /// SaiBird's ThirdPerson switch is separate from the similar switches in other blocks.
        /// </summary>
        public static ConfigEntry<bool> SaiBirdThirdPerson;

        // Sakura
        public static ConfigEntry<string> SakuraWandName;
        /// <summary>
        /// Four phrase strings for GroundPound, MysticalPalm, SlugHeal and HundredSeal.
        /// </summary>
        public static ConfigEntry<string> GroundPoundPhrase, MysticalPalmPhrase, SlugHealPhrase, HundredSealPhrase;
        public static ConfigEntry<int> GroundPoundCharges;
        public static ConfigEntry<float> GroundPoundRecharge;
        /// <summary>
        /// GroundPound has radius and force floats ahead of its three-way damage split.
        /// </summary>
        public static ConfigEntry<float> GroundPoundRadius, GroundPoundForce;
        public static ConfigEntry<int> GroundPoundEnemyDamage, GroundPoundPlayerDamage, GroundPoundPropDamage;
        public static ConfigEntry<int> MysticalPalmCharges;
        public static ConfigEntry<float> MysticalPalmRecharge;
        /// <summary>
        /// MysticalPalm has four floats, including a move tolerance like InoMedicalMoveTolerance,
        /// each under its own name.
        /// </summary>
        public static ConfigEntry<float> MysticalPalmHealPerSecond, MysticalPalmMaxSeconds, MysticalPalmRange, MysticalPalmMoveTolerance;
        public static ConfigEntry<int> SlugHealCharges;
        public static ConfigEntry<float> SlugHealRecharge;
        /// <summary>
        /// SlugHeal has three floats: radius, rate and maximum time.
        /// </summary>
        public static ConfigEntry<float> SlugHealRadius, SlugHealPerSecond, SlugHealMaxSeconds;
        public static ConfigEntry<int> HundredSealCharges;
        public static ConfigEntry<float> HundredSealRecharge;
        /// <summary>
        /// HundredSeal has duration, tick time and speed floats. The per-tick health is an int.
        /// </summary>
        public static ConfigEntry<float> HundredSealDuration, HundredSealTickSeconds, HundredSealSpeed;
        /// <summary>
        /// Health is given per tick. With a 1 second tick over 10 seconds at 5 health per tick,
        /// that comes to 50.
        /// </summary>
        public static ConfigEntry<int> HundredSealHealthPerTick;

        // Sasori
        public static ConfigEntry<string> SasoriWandName;
        /// <summary>
        /// Four phrase strings for Needles, Hiruko, IronSand and Puppets, all with the Sasori
        /// prefix.
        /// </summary>
        public static ConfigEntry<string> SasoriNeedlesPhrase, SasoriHirukoPhrase, SasoriIronSandPhrase, SasoriPuppetsPhrase;
        public static ConfigEntry<int> SasoriNeedlesCharges;
        public static ConfigEntry<float> SasoriNeedlesRecharge;
        /// <summary>
        /// SasoriPoisonSeconds is declared alongside the needle range and cone angle, and its name
        /// has no Needles part.
        /// </summary>
        public static ConfigEntry<float> SasoriNeedlesRange, SasoriNeedlesConeAngle, SasoriPoisonSeconds;
        public static ConfigEntry<int> SasoriNeedlesEnemyDamage, SasoriNeedlesPlayerDamage, SasoriNeedlesPropDamage;
        /// <summary>
        /// Poison rates are floats for enemies and players, and no prop rate is declared.
        /// </summary>
        public static ConfigEntry<float> SasoriPoisonEnemyDps, SasoriPoisonPlayerDps;
        public static ConfigEntry<int> SasoriHirukoCharges;
        public static ConfigEntry<float> SasoriHirukoRecharge;
        /// <summary>
        /// Hiruko has four floats: duration, damage taken, speed and tail reach.
        /// </summary>
        public static ConfigEntry<float> SasoriHirukoDuration, SasoriHirukoDamageTaken, SasoriHirukoSpeed, SasoriHirukoTailReach;
        public static ConfigEntry<float> SasoriHirukoStabInterval, SasoriHirukoStabPoisonSeconds;
        public static ConfigEntry<int> SasoriHirukoStabDamage;
        /// <summary>
        /// Three switches are declared on one line and each is read on its own.
        /// </summary>
        public static ConfigEntry<bool> SasoriHirukoStabsPlayers, SasoriHirukoSurvivesGrabs, SasoriHirukoThirdPerson;
        /// <summary>
        /// A single int grab damage, separate from the stab damage above.
        /// </summary>
        public static ConfigEntry<int> SasoriHirukoGrabDamage;
        public static ConfigEntry<int> SasoriIronSandCharges;
        public static ConfigEntry<float> SasoriIronSandRecharge;
        /// <summary>
        /// IronSand has range, radius, time and tick time floats, followed by a three-way damage
        /// split.
        /// </summary>
        public static ConfigEntry<float> SasoriIronSandRange, SasoriIronSandRadius, SasoriIronSandSeconds, SasoriIronSandTickSeconds;
        public static ConfigEntry<int> SasoriIronSandEnemyDamage, SasoriIronSandPlayerDamage, SasoriIronSandPropDamage;
        public static ConfigEntry<int> SasoriPuppetsCharges;
        public static ConfigEntry<float> SasoriPuppetsRecharge;
        public static ConfigEntry<float> SasoriPuppetsDuration, SasoriPuppetsRadius, SasoriPuppetsTickSeconds;
        public static ConfigEntry<int> SasoriPuppetsCount;
        /// <summary>
        /// Puppet damages have enemy and prop amounts and no player amount. The count above is its
        /// own int.
        /// </summary>
        public static ConfigEntry<int> SasoriPuppetsEnemyDamage, SasoriPuppetsPropDamage;

        // Tobirama
        public static ConfigEntry<string> TobiramaWandName;
        /// <summary>
        /// Four phrase strings for Dragon, Wall, Slash and Shockwave, all with the Tobirama prefix.
        /// </summary>
        public static ConfigEntry<string> TobiramaDragonPhrase, TobiramaWallPhrase, TobiramaSlashPhrase, TobiramaShockwavePhrase;
        public static ConfigEntry<int> TobiramaDragonCharges;
        public static ConfigEntry<float> TobiramaDragonRecharge;
        /// <summary>
        /// Dragon has four floats: range, width, jet time and splash radius.
        /// </summary>
        public static ConfigEntry<float> TobiramaDragonRange, TobiramaDragonWidth, TobiramaDragonJetSeconds, TobiramaDragonSplashRadius;
        public static ConfigEntry<int> TobiramaDragonEnemyDamage, TobiramaDragonPlayerDamage, TobiramaDragonPropDamage;
        public static ConfigEntry<float> TobiramaDragonForce;
        public static ConfigEntry<int> TobiramaWallCharges;
        public static ConfigEntry<float> TobiramaWallRecharge;
        /// <summary>
        /// Wall adds a lift float to the duration, speed and climb flight trio.
        /// </summary>
        public static ConfigEntry<float> TobiramaWallDuration, TobiramaWallSpeed, TobiramaWallClimb, TobiramaWallLift;
        public static ConfigEntry<bool> TobiramaWallThirdPerson;
        public static ConfigEntry<int> TobiramaSlashCharges;
        public static ConfigEntry<float> TobiramaSlashRecharge;
        public static ConfigEntry<float> TobiramaSlashRange;
        /// <summary>
        /// A bool set beside the slash range, read as its own entry.
        /// </summary>
        public static ConfigEntry<bool> TobiramaSlashThroughWalls;
        /// <summary>
        /// Damage here is used only for targets counted as protected, so it stays apart from the
        /// usual three-way split.
        /// </summary>
        public static ConfigEntry<int> TobiramaSlashProtectedDamage;
        public static ConfigEntry<int> TobiramaShockwaveCharges;
        public static ConfigEntry<float> TobiramaShockwaveRecharge;
        /// <summary>
        /// Shockwave has radius and time floats, a three-way damage split and a force on its own
        /// line.
        /// </summary>
        public static ConfigEntry<float> TobiramaShockwaveRadius, TobiramaShockwaveSeconds;
        public static ConfigEntry<int> TobiramaShockwaveEnemyDamage, TobiramaShockwavePlayerDamage, TobiramaShockwavePropDamage;
        public static ConfigEntry<float> TobiramaShockwaveForce;

        // TreeScroll
        public static ConfigEntry<bool> TreeEnabled;
        /// <summary>
        /// Like LootWands, this is a single string of wands that needs parsing where it is read.
        /// </summary>
        public static ConfigEntry<string> TreeWands;
        /// <summary>
        /// An int count of branches.
        /// </summary>
        public static ConfigEntry<int> TreeWindBranches;

        // Yamato
        public static ConfigEntry<string> YamatoWandName;
        /// <summary>
        /// Four phrase strings for WoodPrison, WoodBarrage, WoodClone and Suppression.
        /// </summary>
        public static ConfigEntry<string> WoodPrisonPhrase, WoodBarragePhrase, WoodClonePhrase, SuppressionPhrase;
        public static ConfigEntry<int> WoodPrisonCharges;
        public static ConfigEntry<float> WoodPrisonRecharge;
        /// <summary>
        /// WoodPrison has three floats: range, time and radius. It declares no damage.
        /// </summary>
        public static ConfigEntry<float> WoodPrisonRange, WoodPrisonSeconds, WoodPrisonRadius;
        public static ConfigEntry<int> WoodBarrageCharges;
        public static ConfigEntry<float> WoodBarrageRecharge;
        public static ConfigEntry<float> WoodBarrageRadius;
        /// <summary>
        /// An int cap on targets, declared apart from the three-way damage that follows.
        /// </summary>
        public static ConfigEntry<int> WoodBarrageMaxTargets;
        public static ConfigEntry<int> WoodBarrageEnemyDamage, WoodBarragePlayerDamage, WoodBarragePropDamage;
        public static ConfigEntry<int> WoodCloneCharges;
        public static ConfigEntry<float> WoodCloneRecharge;
        /// <summary>
        /// An int clone count, followed by a float duration and the damage, prop damage and
        /// hits-to-break ints.
        /// </summary>
        public static ConfigEntry<int> WoodCloneCount;
        public static ConfigEntry<float> WoodCloneDuration;
        public static ConfigEntry<int> WoodCloneDamage, WoodClonePropDamage, WoodCloneHitsToBreak;
        public static ConfigEntry<int> SuppressionCharges;
        /// <summary>
        /// SuppressionRecharge and SuppressionRange share one float declaration as two separate
        /// fields.
        /// </summary>
        public static ConfigEntry<float> SuppressionRecharge, SuppressionRange;

        // Yuta
        public static ConfigEntry<string> YutaWandName;
        /// <summary>
        /// Four phrase strings for Katana, Dash, Reverse and Rika, all with the Yuta prefix.
        /// </summary>
        public static ConfigEntry<string> YutaKatanaPhrase, YutaDashPhrase, YutaReversePhrase, YutaRikaPhrase;
        public static ConfigEntry<int> YutaKatanaCharges;
        public static ConfigEntry<float> YutaKatanaRecharge;
        /// <summary>
        /// Katana is sized by a distance and a width, and its force follows the damage trio.
        /// </summary>
        public static ConfigEntry<float> YutaKatanaDistance, YutaKatanaWidth;
        public static ConfigEntry<int> YutaKatanaEnemyDamage, YutaKatanaPlayerDamage, YutaKatanaPropDamage;
        public static ConfigEntry<float> YutaKatanaForce;
        public static ConfigEntry<int> YutaDashCharges;
        public static ConfigEntry<float> YutaDashRecharge;
        /// <summary>
        /// Dash has two floats: a duration and a speed.
        /// </summary>
        public static ConfigEntry<float> YutaDashDuration, YutaDashSpeed;
        public static ConfigEntry<int> YutaReverseCharges;
        public static ConfigEntry<float> YutaReverseRecharge;
        public static ConfigEntry<float> YutaReverseRadius;
        /// <summary>
        /// YutaReverseHealth is an int separate from ReviveHealth. The full-heal switch follows.
        /// </summary>
        public static ConfigEntry<int> YutaReverseHealth;
        /// <summary>
        /// When this is true, a full heal applies rather than the ReviveHealth amount, depending on
        /// how the reader uses the two.
        /// </summary>
        public static ConfigEntry<bool> YutaReverseFullHeal;
        public static ConfigEntry<int> YutaRikaCharges;
        public static ConfigEntry<float> YutaRikaRecharge;
        /// <summary>
        /// YutaRika has duration, reach, strike interval and scale floats. The Boogie block's Rika
        /// uses GuardRadius where this has Reach.
        /// </summary>
        public static ConfigEntry<float> YutaRikaDuration, YutaRikaReach, YutaRikaStrikeInterval, YutaRikaScale;
        public static ConfigEntry<int> YutaRikaStrikeDamage, YutaRikaPropDamage;
        public static ConfigEntry<bool> YutaRikaSmashesObjects;
        /// <summary>
        /// YutaRikaSecret is the last field in the class and is separate from every other Secret
        /// switch.
        /// </summary>
        public static ConfigEntry<bool> YutaRikaSecret;
    }
}
