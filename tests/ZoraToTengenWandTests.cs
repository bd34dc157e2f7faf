/*
 * Each xUnit fact runs one wand through WandSession.Cast, passing a short name, the wand's display
 * name, an optional block of config lines (as in Zora) and then step strings in the order they are
 * cast, so earlier spells leave state that later steps depend on. In each step, the part before
 * the first bar holds spoken phrases and slash commands joined by semicolons. The second field is
 * the spell name, and any further fields are text fragments expected to appear.
 */
using Xunit;

namespace JujutsuWand.Tests
{
    /// <summary>Each wand here is taken from the dungeon loot and every spell is said.</summary>
    public class ZoraToTengenWandTests
    {
        // Monster 3 waits by the teammate; /turn 14 aims at it past the two that chase the player.
        // A trap aimed at Monster 3 lands some 2 m short of it, and Monster 3 stands still: a wider trigger reaches it.
        [Fact] public void Zora() => WandSession.Cast("Zora", "Zora Wand", new[] { "[ZoraTraps]", "TriggerRadius = 2.5" }, "TRAP FIELD|Trap Field|Monster 1 took 70",
            "/turn 14;ASH BLINDER|Ash Blinder|Monster 3 is locked in place", "ASH TRAP|Ash Trap|Monster 3 took 10",
            "BURNING TRAP|Burning Trap|Monster 3 took 70", "MONSTER DISGUISE|Disguise|Player is hidden from monsters");

        // Mana Transfer first, while the teammate's wand (one charge short on each spell) still lacks its Tempest charge.
        [Fact] public void Secre() => WandSession.Cast("Secre", "Secre Wand",
            "MANA TRANSFER|Mana Transfer|[charges] Teammate's Tempest [SPELL_BAS_TEMPEST] now has 2/2 charges",
            "SEAL SHOT|Seal Shot|Monster 1 took 55",
            "SEALING MAGIC|Sealing Magic|is locked in place", "/attack Monster 2;SEAL WOUND|Seal Wound|Player healed 20",
            "BIRD FORM;/key space 2|Bird Form|Player rises into the air");

        /// <summary>
        /// Several fragments here name no target, such as "took 50" and "is locked in place". That
        /// keeps the damage and lock checks while leaving out which monster is hit.
        /// </summary>
        [Fact] public void Hermione() => WandSession.Cast("Hermione", "Hermione Wand", "LEVY OH SA|Leviosa|is locked in place",
            "CON FRINGE OH|Confringo|took 50", "REV ELLIE OH|Revelio|2 monster(s) and 1 player(s) outlined",
            "ALOHA MORA|Alohomora|the way to the exit", "TIME TURNER|Time-Turner|Player teleported");

        /// <summary>
        /// The Flying Car step speaks its phrase and then sends "/key space 2" in the same step,
        /// the same pattern as Secre's Bird Form. Its expected "rises into the air" follows that
        /// key input.
        /// </summary>
        [Fact] public void RonBroken() => WandSession.Cast("RonBroken", "Ron's Broken Wand", "EAT SLUGS|Eat Slugs|Monster 1 took 15",
            "CHECKMATE|Checkmate|took 60", "DE LUMEN ATE OR|Deluminator|Player is hidden from monsters",
            "WHY SPIDERS|Why Spiders|Monster 3 revealed", "FLYING CAR;/key space 2|Flying Car|Player rises into the air");

        /// <summary>
        /// Water Shield waits 1 and then has Monster 2 attack, so one step checks two fragments: no
        /// damage to the player, and 30 to Monster 1. Four Stupefy casts in one step expect
        /// "refused". After "/wait 6", a step with no bar at all, the last Stupefy step lists only
        /// its spell name and no fragment.
        /// </summary>
        [Fact] public void Dumbledore() => WandSession.Cast("Dumbledore", "Dumbledore Wand", "STUPEFY|Stupefy|Monster 2 pushed by",
            "WATER SHIELD;/wait 1;/attack Monster 2|Water Shield|Player took no damage from Monster 2|Monster 1 took 30",
            "FAWKES|Fawkes|Player teleported", "FIRE STORM|Firestorm|Monster 3 took 20", "ELDER WAND|Elder Wand|took 45",
            "STUPEFY;STUPEFY;STUPEFY;STUPEFY|Stupefy|refused", "/wait 6",
            "STUPEFY|Stupefy");

        /// <summary>
        /// Silver Doe is checked by the destination it reports, "walking to Golden Goblet", rather
        /// than by any damage or status text.
        /// </summary>
        [Fact] public void Snape() => WandSession.Cast("Snape", "Snape Wand", "SECT UM SEMPRA|Sectumsempra|took 55",
            "LEVI CORPUS|Levicorpus|is locked in place", "LEDGE ILL IMMENSE|Legilimens|looking through the eyes of Monster",
            "SILVER DOE|Silver Doe|walking to Golden Goblet", "DARK SMOKE|Dark Smoke|Player is invulnerable");

        /// <summary>
        /// Hinokami Kagura expects only "took" with no amount. It passes on any damage line.
        /// </summary>
        [Fact] public void Tanjiro() => WandSession.Cast("Tanjiro", "Tanjiro Wand", "STRIKING TIDE|Striking Tide|took 30",
            "WATER WHEEL|Water Wheel|took 60", "CONSTANT FLUX|Constant Flux|took 25",
            "SCENT TRACK|Scent Track|a monster, loot in range", "HINO KAMI KAGURA|Hinokami Kagura|took");

        /// <summary>
        /// Sharp Hearing lists no fragment, only its spell name. Flaming Thunder God is aimed at
        /// Crate 1 and expects 200.
        /// </summary>
        [Fact] public void Zenitsu() => WandSession.Cast("Zenitsu", "Zenitsu Wand", "THUNDER CLAP AND FLASH|Thunderclap and Flash|Monster 1 took 80",
            "PANIC SCREAM|Panic Scream|Monster 1 took 5", "SIX FOLD|Sixfold|Monster 1 took 40", "SHARP HEARING|Sharp Hearing",
            "FLAMING THUNDER GOD|Flaming Thunder God|Crate 1 took 200");

        /// <summary>
        /// Joint Dislocation checks only the "Player walk speed now" prefix and leaves the speed
        /// value open, unlike Tengen's Musical Score.
        /// </summary>
        [Fact] public void Inosuke() => WandSession.Cast("Inosuke", "Inosuke Wand", "CRAZY CUTTING|Crazy Cutting|took 30",
            "PIERCING FANG|Piercing Fang|took 45", "BOAR CHARGE|Boar Charge|took 30", "SPATIAL AWARENESS|Spatial Awareness",
            "JOINT DISLOCATION|Joint Dislocation|Player walk speed now");

        // Awakened Form first: its burn (6 a tick) carries its 1.5 boost.
        [Fact] public void Nezuko() => WandSession.Cast("Nezuko", "Nezuko Wand", "AWAKENED FORM|Awakened Form|took 9",
            "DEMON KICK|Demon Kick|Monster 1 took 60", "EXPLODING BLOOD|Exploding Blood|Crate 1 took",
            "SHRINK;/attack Monster 3|Shrink|magic poof", "/turn 7.2;PURIFYING FLAME|Purifying Flame|Teammate healed 20");

        // Unknowing Fire, turned toward the teammate, cuts it; the heart's fire heals it and makes Rengoku hit 1.3 times harder (390, not 300).
        [Fact] public void Rengoku() => WandSession.Cast("Rengoku", "Rengoku Wand", "FLAME GUARD|Flame Guard|Monster 1 took 10",
            "FLAME TIGER|Flame Tiger|Monster 1 took 80", "/turn 17;UNKNOWING FIRE|Unknowing Fire|Teammate took 15",
            "SET YOUR HEART ABLAZE|Set Your Heart Ablaze|Teammate healed 15", "REN GO KU|Rengoku|Crate 2 took 390");

        /// <summary>
        /// Butterfly Caprice is followed by "/attack Monster 2" in the same step. Its "took 25" is
        /// read after that attack.
        /// </summary>
        [Fact] public void Shinobu() => WandSession.Cast("Shinobu", "Shinobu Wand", "WISTERIA CLOUD|Wisteria Cloud|took 8",
            "BUTTERFLY CAPRICE;/attack Monster 2|Butterfly Caprice|took 25", "COMPOUND EYE|Compound Eye|took 12",
            "BUTTERFLY STEPS|Butterfly Steps|infinite stamina", "MEDICINE|Medicine|Player healed 20");

        /// <summary>
        /// "/turn 14" is the same turn that aims at Monster 3 in Zora, and Waterfall Basin expects
        /// Monster 3 to take 80. Without the turn, the hit would fall on a nearer monster.
        /// </summary>
        [Fact] public void Giyu() => WandSession.Cast("Giyu", "Giyu Wand", "FLOWING DANCE|Flowing Dance|Monster 1 took 16",
            "DEAD CALM|Dead Calm|Monster 1 took 20", "/turn 14;WATERFALL BASIN|Waterfall Basin|Monster 3 took 80",
            "WHIRLPOOL|Whirlpool|Monster 2 is locked in place", "WATER STEP|Water Step|infinite stamina");

        /// <summary>
        /// Musical Score pins the walk speed to 3.6 exactly, while Bomb Beads reaches Monster 3
        /// without any turn first.
        /// </summary>
        [Fact] public void Tengen() => WandSession.Cast("Tengen", "Tengen Wand", "BOMB BEADS|Bomb Beads|Monster 3 took 10",
            "ROARING BLADES|Roaring Blades|Monster 1 took 40", "STRING PERFORMANCE|String Performance|Monster 2 took 18",
            "NINJA SMOKE|Ninja Smoke|Player is hidden from monsters", "MUSICAL SCORE|Musical Score|Player walk speed now 3.6");
    }
}
