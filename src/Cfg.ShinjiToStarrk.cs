/*
 * Registers the settings for five wands (Shinji, Shinobu, Snape, Snorlax and Starrk) with a
 * BepInEx ConfigFile and stores each returned ConfigEntry in a static member of Cfg. Every Bind
 * method takes the same ConfigFile and calls Bind once per setting, passing a section, a key, a
 * default value and a description. The library reads the saved value when the file already has
 * that section and key, and uses the default otherwise. Each wand puts its spoken phrases into the
 * shared Incantations section and its numbers into sections named after the wand or one of its
 * spells.
 */
using BepInEx.Configuration;

namespace JujutsuWand
{
    // Every number and spell word the mod uses.
    internal static partial class Cfg
    {
        /// <summary>
        /// Binds the Shinji wand: its display name, five incantations, and per-spell charges,
        /// recharge times, reach, damage and timing. The type of each entry comes from its default
        /// literal, so 1 makes an int entry, 35f a float entry and true a bool entry. When editing
        /// a default, keep the literal's type; otherwise it no longer matches the member it is
        /// assigned to and the assignment fails to compile.
        /// </summary>
        private static void BindShinji(ConfigFile c)
        {
        // The display name is a setting like any other, so a user can rename the wand in the file.
        // The string default applies only while the key is absent.
        ShinjiWandName           = c.Bind("ShinjiWand", "WandName", "Shinji Wand", "Name shown in the shop and when holding the wand.");

        // All five wands share the Incantations section, so each key must stay distinct from every
        // other wand's keys, because a section and key pair names a single setting. Phrases are
        // upper-case words with alternatives split by |, as the description tells users. Each
        // default lists a spelling of how the word sounds first, then an English phrase.
        ShinjiSakanadePhrase     = c.Bind("Incantations", "ShinjiSakanade",     "SAKA NAH DAY | UPSIDE DOWN WORLD", "Shinji Wand. Say 'sakanade' (heard as SAKA NAH DAY). Separate alternatives with |. Restart the game after changing.");
        ShinjiShakkahoPhrase     = c.Bind("Incantations", "ShinjiShakkaho",     "SHACK A HO | RED FIRE CANNON", "Shinji Wand. Say 'shakkaho' (heard as SHACK A HO). Restart the game after changing.");
        ShinjiCeroPhrase         = c.Bind("Incantations", "ShinjiCero",         "MASK CERO | HOLLOW CERO", "Shinji Wand. Say 'mask cero'. Restart the game after changing.");
        ShinjiMaskPhrase         = c.Bind("Incantations", "ShinjiHollowMask",   "HOLLOW MASK | PUT ON THE MASK", "Shinji Wand. Say 'hollow mask'. Restart the game after changing.");
        // Bound like the visible spells. Hiding it is controlled by the separate
        // ShinjiSakashimaSecret entry, not by anything in this phrase.
        ShinjiSakashimaPhrase    = c.Bind("Incantations", "ShinjiSakashima",    "SAKA SHIMA YOKO SHIMA | INVERTED WORLD", "Secret Shinji Wand spell. Say 'sakashima yokoshima' (heard as SAKA SHIMA YOKO SHIMA). Restart the game after changing.");

        // Charges are int counts and recharge times are float seconds. Sakanade's description
        // tells users that a cast catching no monster returns the charge.
        ShinjiSakanadeCharges    = c.Bind("ShinjiSakanade", "Charges",        1,    "Max charges.");
        ShinjiSakanadeRecharge   = c.Bind("ShinjiSakanade", "RechargeSeconds", 35f,  "Seconds for the charge to come back. No monster in front gives the charge back.");
        // Range is in meters, and ConeDegrees is measured to one side of the view direction. With
        // the defaults, the described cone spans 100 degrees in total and reaches out to 12 m.
        ShinjiSakanadeRange      = c.Bind("ShinjiSakanade", "Range",          12f,  "How far in front of you monsters are caught (meters).");
        ShinjiSakanadeAngle      = c.Bind("ShinjiSakanade", "ConeDegrees",    50f,  "How wide the cone is, either side of where you look (degrees).");
        ShinjiSakanadeSeconds    = c.Bind("ShinjiSakanade", "Seconds",        7f,   "How long the monsters stand turned around and dazed.");

        // Shakkaho holds 3 charges by default, and its description says each used charge returns
        // separately after 15 s rather than all at once.
        ShinjiShakkahoCharges    = c.Bind("ShinjiShakkaho", "Charges",        3,    "Max charges.");
        ShinjiShakkahoRecharge   = c.Bind("ShinjiShakkaho", "RechargeSeconds", 15f,  "Seconds for each used charge to come back.");
        // Range and Speed together set the flight time: at the default 20 m/s, the fireball covers
        // the full 35 m in 1.75 s.
        ShinjiShakkahoRange      = c.Bind("ShinjiShakkaho", "Range",          35f,  "How far the fireball flies (meters).");
        ShinjiShakkahoSpeed      = c.Bind("ShinjiShakkaho", "Speed",          20f,  "How fast it flies (meters per second).");
        ShinjiShakkahoRadius     = c.Bind("ShinjiShakkaho", "BlastRadius",    2.5f, "Size of the explosion (meters).");
        // Damage is split into three int settings by target kind: monsters, other players (only
        // with FriendlyFire, per the description) and breakable props. The same three-way split
        // recurs across the wands' attack spells.
        ShinjiShakkahoEnemyDamage= c.Bind("ShinjiShakkaho", "EnemyDamage",    50,   "Damage to monsters caught in the explosion.");
        ShinjiShakkahoPlayerDamage=c.Bind("ShinjiShakkaho", "PlayerDamage",   20,   "Damage to other players when FriendlyFire is on.");
        ShinjiShakkahoPropDamage = c.Bind("ShinjiShakkaho", "PropDamage",     120,  "Damage to breakable objects.");

        ShinjiCeroCharges        = c.Bind("ShinjiCero", "Charges",        2,    "Max charges.");
        ShinjiCeroRecharge       = c.Bind("ShinjiCero", "RechargeSeconds", 25f,  "Seconds for each used charge to come back.");
        ShinjiCeroRange          = c.Bind("ShinjiCero", "Range",          30f,  "How far the beam reaches (meters).");
        ShinjiCeroRadius         = c.Bind("ShinjiCero", "BlastRadius",    2f,   "Size of the burst where it lands (meters).");
        // The description promises full EnemyDamage to the monster hit and half to others in the
        // burst, which is 35 at the default 70. That half has no setting of its own.
        ShinjiCeroEnemyDamage    = c.Bind("ShinjiCero", "EnemyDamage",    70,   "Damage to the monster the beam hits (and half that to others in the burst).");
        ShinjiCeroPlayerDamage   = c.Bind("ShinjiCero", "PlayerDamage",   25,   "Damage to other players when FriendlyFire is on.");
        ShinjiCeroPropDamage     = c.Bind("ShinjiCero", "PropDamage",     150,  "Damage to breakable objects in the burst.");

        // Renaming a section or key string makes Bind look up a different setting. Values users
        // saved under the old name are then no longer read, and the default applies.
        ShinjiMaskCharges        = c.Bind("ShinjiHollowMask", "Charges",        1,    "Max charges.");
        ShinjiMaskRecharge       = c.Bind("ShinjiHollowMask", "RechargeSeconds", 60f,  "Seconds for the charge to come back.");
        ShinjiMaskSeconds        = c.Bind("ShinjiHollowMask", "Seconds",        15f,  "How long you wear the mask.");
        // SpeedMultiplier and DamageTaken are float factors where 1 means unchanged: 1.35 is 35%
        // faster and 0.5 halves each hit. SnorlaxBlock instead stores damage taken as an int
        // percent.
        ShinjiMaskSpeed          = c.Bind("ShinjiHollowMask", "SpeedMultiplier",1.35f,"Your speed with the mask on (1 = normal).");
        ShinjiMaskDamageTaken    = c.Bind("ShinjiHollowMask", "DamageTaken",    0.5f, "How much of each hit you take with the mask on (0.5 = half).");

        // Sakashima gets a single charge with the longest Shinji recharge, 150 s. Like Sakanade,
        // its description says finding no monster in range gives the charge back.
        ShinjiSakashimaCharges   = c.Bind("ShinjiSakashima", "Charges",        1,    "Max charges.");
        ShinjiSakashimaRecharge  = c.Bind("ShinjiSakashima", "RechargeSeconds", 150f, "Seconds for the charge to come back. No monster in range gives the charge back.");
        ShinjiSakashimaRadius    = c.Bind("ShinjiSakashima", "Radius",         18f,  "Every monster this close to you is caught (meters).");
        ShinjiSakashimaSeconds   = c.Bind("ShinjiSakashima", "Seconds",        12f,  "How long they stand there fighting each other.");
        // Seconds and BlowEverySeconds together set the number of blows. Over the default 12 s
        // with a blow every 1.5 s, each caught monster lashes out 8 times as described, which is
        // up to 120 damage at 15 per blow.
        ShinjiSakashimaEvery     = c.Bind("ShinjiSakashima", "BlowEverySeconds",1.5f, "How often each caught monster lashes out at the nearest other one (or itself, if it's alone).");
        ShinjiSakashimaDamage    = c.Bind("ShinjiSakashima", "BlowDamage",     15,   "Damage of each blow.");
        // A bool entry. Per its description, true only hides the spell from the list, while the
        // phrase bound above still casts it by voice.
        ShinjiSakashimaSecret    = c.Bind("ShinjiSakashima", "Secret",         true, "Hide Sakashima Yokoshima from the wand's spell list (it still works by voice).");
        }

        /// <summary>
        /// Binds the Shinobu wand in the same pattern. It adds a ShinobuPoison section whose
        /// settings belong to no single spell, because two spells feed the same poison.
        /// </summary>
        private static void BindShinobu(ConfigFile c)
        {
        ShinobuWandName          = c.Bind("ShinobuWand", "WandName", "Shinobu Wand", "Name shown in the shop and when holding the wand.");

        // The five Shinobu phrases follow the same Incantations rules as Shinji's. Their keys
        // carry the wand name as a prefix, which keeps them distinct within the shared section.
        ShinobuCapricePhrase     = c.Bind("Incantations", "ShinobuButterflyCaprice", "BUTTERFLY CAPRICE | BUTTERFLY STING", "Shinobu Wand. Say 'butterfly caprice'. Separate alternatives with |. Restart the game after changing.");
        ShinobuEyePhrase         = c.Bind("Incantations", "ShinobuCompoundEye",      "COMPOUND EYE | DRAGONFLY EYE", "Shinobu Wand. Say 'compound eye'. Restart the game after changing.");
        ShinobuStepsPhrase       = c.Bind("Incantations", "ShinobuButterflySteps",   "BUTTERFLY STEPS | BUTTERFLY DANCE", "Shinobu Wand. Say 'butterfly steps'. Restart the game after changing.");
        ShinobuMedicinePhrase    = c.Bind("Incantations", "ShinobuMedicine",         "MEDICINE | TAKE YOUR MEDICINE", "Shinobu Wand. Say 'medicine'. Restart the game after changing.");
        ShinobuCloudPhrase       = c.Bind("Incantations", "ShinobuWisteriaCloud",    "WISTERIA CLOUD | POISON CLOUD", "Secret Shinobu Wand spell. Say 'wisteria cloud'. Restart the game after changing.");

        ShinobuCapriceCharges    = c.Bind("ShinobuButterflyCaprice", "Charges",        3,   "Max charges.");
        ShinobuCapriceRecharge   = c.Bind("ShinobuButterflyCaprice", "RechargeSeconds", 15f, "Seconds for each used charge to come back.");
        // Reach is the lunge distance in meters. The stab damage here is only the direct hit; the
        // description says the poison adds more over time.
        ShinobuCapriceReach      = c.Bind("ShinobuButterflyCaprice", "Reach",          7f,  "How far you lunge to stab (meters).");
        ShinobuCapriceEnemyDamage= c.Bind("ShinobuButterflyCaprice", "EnemyDamage",    25,  "Damage of the stab to a monster (the poison does more over time).");
        ShinobuCapricePlayerDamage=c.Bind("ShinobuButterflyCaprice", "PlayerDamage",   10,  "Damage to another player when FriendlyFire is on.");
        ShinobuCapricePropDamage = c.Bind("ShinobuButterflyCaprice", "PropDamage",     60,  "Damage to a breakable object.");

        // Poison has its own section because Butterfly Caprice and Compound Eye both add doses to
        // it. At the 6-dose cap, a monster takes 6 × 4 = 24 per second. The description says the
        // 10 s timer counts from the latest dose.
        ShinobuPoisonPerSecond   = c.Bind("ShinobuPoison", "PerSecond", 4f, "Poison damage per second for each dose in a monster (Butterfly Caprice and Compound Eye add doses).");
        ShinobuPoisonSeconds     = c.Bind("ShinobuPoison", "Seconds",   10f, "How long the poison lasts after the latest dose.");
        ShinobuPoisonMaxStacks   = c.Bind("ShinobuPoison", "MaxDoses",  6,   "The most doses a monster can carry at once.");

        ShinobuEyeCharges        = c.Bind("ShinobuCompoundEye", "Charges",        1,   "Max charges.");
        ShinobuEyeRecharge       = c.Bind("ShinobuCompoundEye", "RechargeSeconds", 30f, "Seconds for the charge to come back.");
        ShinobuEyeReach          = c.Bind("ShinobuCompoundEye", "Reach",          8f,  "How far away the monster can be (meters).");
        // Each stab adds a dose, so the default 6 stabs equals MaxDoses 6, and one combo alone can
        // fill the cap. Raising Stabs above MaxDoses gives more hits at 12 each but no more doses.
        ShinobuEyeStabs          = c.Bind("ShinobuCompoundEye", "Stabs",          6,   "How many stabs in the combo (each adds a dose of poison).");
        ShinobuEyeEnemyDamage    = c.Bind("ShinobuCompoundEye", "EnemyDamage",    12, "Damage of each stab.");

        ShinobuStepsCharges      = c.Bind("ShinobuButterflySteps", "Charges",        1,    "Max charges.");
        ShinobuStepsRecharge     = c.Bind("ShinobuButterflySteps", "RechargeSeconds", 60f,  "Seconds for the charge to come back.");
        ShinobuStepsSeconds      = c.Bind("ShinobuButterflySteps", "Seconds",        20f,  "How long you're light on your feet.");
        // The same 1.35 float factor as the Hollow Mask speed. The description adds that stamina
        // does not run out while it lasts.
        ShinobuStepsSpeed        = c.Bind("ShinobuButterflySteps", "SpeedMultiplier",1.35f,"How much faster you move (and you don't run out of stamina).");

        ShinobuMedicineCharges   = c.Bind("ShinobuMedicine", "Charges",        2,    "Max charges.");
        ShinobuMedicineRecharge  = c.Bind("ShinobuMedicine", "RechargeSeconds", 45f,  "Seconds for each used charge to come back.");
        // Range limits how far the aimed teammate can be. The description says aiming at nobody
        // heals the caster instead.
        ShinobuMedicineRange     = c.Bind("ShinobuMedicine", "Range",         25f,  "How far away the teammate you look at can be (meters). With nobody aimed at, it's you.");
        ShinobuMedicineHeal      = c.Bind("ShinobuMedicine", "Heal",          50,   "Health the medicine gives back.");

        ShinobuCloudCharges      = c.Bind("ShinobuWisteriaCloud", "Charges",           1,   "Max charges.");
        ShinobuCloudRecharge     = c.Bind("ShinobuWisteriaCloud", "RechargeSeconds",   140f,"Seconds for the charge to come back.");
        ShinobuCloudRange        = c.Bind("ShinobuWisteriaCloud", "Range",            20f, "How far away you can set the cloud (meters).");
        ShinobuCloudRadius       = c.Bind("ShinobuWisteriaCloud", "Radius",           6f,  "Size of the cloud (meters).");
        ShinobuCloudSeconds      = c.Bind("ShinobuWisteriaCloud", "Seconds",          10f, "How long the cloud hangs there.");
        // DamagePerSecond is an int, unlike the float ShinobuPoisonPerSecond. At 16 per second for
        // the 10 s cloud, a monster staying inside takes up to 160.
        ShinobuCloudDamagePerSecond = c.Bind("ShinobuWisteriaCloud", "DamagePerSecond", 16, "Damage per second to every monster inside.");
        ShinobuCloudSecret       = c.Bind("ShinobuWisteriaCloud", "Secret",           true,"Hide Wisteria Cloud from the wand's spell list (it still works by voice).");
        }

        /// <summary>
        /// Binds the Snape wand in the same pattern as the other wands. Sectumsempra also carries
        /// bleed settings, and Dark Smoke carries flight settings.
        /// </summary>
        private static void BindSnape(ConfigFile c)
        {
        SnapeWandName             = c.Bind("SnapeWand", "WandName", "Snape Wand", "Name shown in the shop and when holding the wand.");

        // Every Snape phrase description repeats the | separator note, while the other wands state
        // it only on their first phrase. The format is the same throughout.
        SnapeSectumsempraPhrase   = c.Bind("Incantations", "SnapeSectumsempra", "SECT UM SEMPRA | FOR ENEMIES",   "Snape Wand spell. Say 'sectumsempra'. Separate alternatives with |. Restart the game after changing.");
        SnapeLevicorpusPhrase     = c.Bind("Incantations", "SnapeLevicorpus",   "LEVI CORPUS | LEVY CORPUS",    "Snape Wand spell. Say 'levicorpus'. Separate alternatives with |. Restart the game after changing.");
        SnapeLegilimensPhrase     = c.Bind("Incantations", "SnapeLegilimens",   "LEDGE ILL IMMENSE | READ MIND","Snape Wand spell. Say 'legilimens'. Separate alternatives with |. Restart the game after changing.");
        SnapeSilverDoePhrase      = c.Bind("Incantations", "SnapeSilverDoe",    "SILVER DOE | SILVER DEER",     "Snape Wand spell. Say 'silver doe'. Separate alternatives with |. Restart the game after changing.");
        SnapeDarkSmokePhrase      = c.Bind("Incantations", "SnapeDarkSmoke",    "DARK SMOKE | BLACK SMOKE",     "Secret Snape Wand spell. Say 'dark smoke'. Separate alternatives with |. Restart the game after changing.");

        SnapeSectumsempraCharges     = c.Bind("SnapeSectumsempra", "Charges",        4,    "Max charges.");
        SnapeSectumsempraRecharge    = c.Bind("SnapeSectumsempra", "RechargeSeconds", 20f,  "Seconds for each used charge to come back.");
        SnapeSectumsempraRange       = c.Bind("SnapeSectumsempra", "Range",          25f,  "How far away the target can be (meters).");
        SnapeSectumsempraEnemyDamage = c.Bind("SnapeSectumsempra", "EnemyDamage",    55,   "Damage to the monster you aim at.");
        SnapeSectumsempraPlayerDamage= c.Bind("SnapeSectumsempra", "PlayerDamage",   25,   "Damage to another player (FriendlyFire only).");
        SnapeSectumsempraPropDamage  = c.Bind("SnapeSectumsempra", "PropDamage",     80,   "Damage to a breakable object.");
        // BleedPerSecond is an int and BleedSeconds is a float. At the defaults, a cut monster
        // bleeds 6 × 6 = 36 on top of the 55 hit.
        SnapeSectumsempraBleedPerSecond=c.Bind("SnapeSectumsempra", "BleedPerSecond",6,    "Bleeding damage each second to a monster that was cut.");
        SnapeSectumsempraBleedSeconds= c.Bind("SnapeSectumsempra", "BleedSeconds",   6f,   "How long a cut monster bleeds.");

        SnapeLevicorpusCharges       = c.Bind("SnapeLevicorpus", "Charges",        2,   "Max charges.");
        SnapeLevicorpusRecharge      = c.Bind("SnapeLevicorpus", "RechargeSeconds",25f, "Seconds for each used charge to come back.");
        SnapeLevicorpusRange         = c.Bind("SnapeLevicorpus", "Range",          25f, "How far away the target can be (meters).");
        // Seconds is how long the monster is held upside down; DropDamage is dealt once when it
        // falls.
        SnapeLevicorpusSeconds       = c.Bind("SnapeLevicorpus", "Seconds",        4f,  "How long a monster hangs upside down (it can't move).");
        SnapeLevicorpusDropDamage    = c.Bind("SnapeLevicorpus", "DropDamage",     15,  "Damage a monster takes when it's dropped.");
        // The description expects 500 to break most objects, far above the other prop damage
        // defaults in this class.
        SnapeLevicorpusPropDamage    = c.Bind("SnapeLevicorpus", "PropDamage",     500, "Damage to a flipped breakable object (enough to break most, spilling their gold).");

        SnapeLegilimensCharges       = c.Bind("SnapeLegilimens", "Charges",        1,   "Max charges.");
        SnapeLegilimensRecharge      = c.Bind("SnapeLegilimens", "RechargeSeconds",45f, "Seconds for each used charge to come back.");
        // Legilimens has the longest targeting range of the Snape spells, 40 m, and a single
        // charge.
        SnapeLegilimensRange         = c.Bind("SnapeLegilimens", "Range",          40f, "How far away the monster can be (meters).");
        SnapeLegilimensSeconds       = c.Bind("SnapeLegilimens", "Seconds",        6f,  "How long you see through its eyes.");

        SnapeSilverDoeCharges        = c.Bind("SnapeSilverDoe", "Charges",        1,    "Max charges.");
        SnapeSilverDoeRecharge       = c.Bind("SnapeSilverDoe", "RechargeSeconds", 60f,  "Seconds for each used charge to come back.");
        // Speed and Seconds bound the doe's walk: at 3 m/s for at most 30 s, it covers up to 90 m,
        // a little beyond the default 80 m SearchRadius.
        SnapeSilverDoeSeconds        = c.Bind("SnapeSilverDoe", "Seconds",        30f,  "The longest the doe walks.");
        SnapeSilverDoeSpeed          = c.Bind("SnapeSilverDoe", "Speed",          3f,   "How fast the doe walks (meters per second).");
        SnapeSilverDoeSearchRadius   = c.Bind("SnapeSilverDoe", "SearchRadius",   80f,  "How far the doe looks for hidden loot (meters).");

        SnapeDarkSmokeCharges        = c.Bind("SnapeDarkSmoke", "Charges",        1,    "Max charges.");
        SnapeDarkSmokeRecharge       = c.Bind("SnapeDarkSmoke", "RechargeSeconds", 150f, "Seconds for each used charge to come back.");
        SnapeDarkSmokeSeconds        = c.Bind("SnapeDarkSmoke", "Seconds",        30f,  "How long you're black smoke.");
        // Speed is the flying speed, and Climb is the separate vertical rate while jump or crouch
        // is held, per the descriptions.
        SnapeDarkSmokeSpeed          = c.Bind("SnapeDarkSmoke", "Speed",          10f,  "Flying speed (meters per second).");
        SnapeDarkSmokeClimb          = c.Bind("SnapeDarkSmoke", "Climb",          6f,   "Up/down speed holding jump or crouch.");
        SnapeDarkSmokeDamage         = c.Bind("SnapeDarkSmoke", "Damage",         30,   "Damage to a monster you pass through.");
        // Radius decides which monsters count as passed through, and HitEvery spaces out repeat
        // hits on one monster. Staying on a single monster for the full 30 s could therefore hurt
        // it about 30 times at 30 damage each.
        SnapeDarkSmokeRadius         = c.Bind("SnapeDarkSmoke", "Radius",         1.8f, "How close a monster must be to be passed through (meters).");
        SnapeDarkSmokeHitEvery       = c.Bind("SnapeDarkSmoke", "HitEvery",       1f,   "Seconds before the same monster can be hurt again.");
        SnapeDarkSmokeSecret         = c.Bind("SnapeDarkSmoke", "Secret",         true, "Hide this spell from the wand's spell list (it still works by voice).");
        }

        /// <summary>
        /// Binds the Snorlax wand in the same pattern. Several of its values have special meanings:
        /// a 0 heal, an int damage percent, and a health cost floored at 1.
        /// </summary>
        private static void BindSnorlax(ConfigFile c)
        {
        SnorlaxWandName          = c.Bind("SnorlaxWand", "WandName", "Snorlax Wand", "Name shown in the shop and when holding the wand.");

        // The Snorlax phrase descriptions name both alternatives in words, so editing a default
        // here leaves those descriptions out of date.
        SnorlaxSlamPhrase        = c.Bind("Incantations", "SnorlaxHeavySlam", "HEAVY SLAM | BELLY FLOP",    "Snorlax Wand. Say 'heavy slam' (or 'belly flop'). Separate alternatives with |. Restart the game after changing.");
        SnorlaxYawnPhrase        = c.Bind("Incantations", "SnorlaxYawn",      "YAWN ATTACK | BIG YAWN",     "Snorlax Wand. Say 'yawn attack' (or 'big yawn') while looking at a monster. Restart the game after changing.");
        SnorlaxRestPhrase        = c.Bind("Incantations", "SnorlaxRest",      "REST NOW | TAKE A NAP",      "Snorlax Wand. Say 'rest now' (or 'take a nap'). Restart the game after changing.");
        SnorlaxBlockPhrase       = c.Bind("Incantations", "SnorlaxBlock",     "BLOCK THE WAY | BODY BLOCK", "Snorlax Wand. Say 'block the way' (or 'body block'). Restart the game after changing.");
        SnorlaxDrumPhrase        = c.Bind("Incantations", "SnorlaxBellyDrum", "BELLY DRUM | DRUM MY BELLY","Secret Snorlax Wand spell. Say 'belly drum'. Restart the game after changing.");

        SnorlaxSlamCharges       = c.Bind("SnorlaxHeavySlam", "Charges",        2,    "Max charges.");
        SnorlaxSlamRecharge      = c.Bind("SnorlaxHeavySlam", "RechargeSeconds", 25f,  "Seconds for each used charge to come back.");
        // LeapDistance and LeapHeight are upper limits; the descriptions say a low ceiling
        // shortens both.
        SnorlaxSlamLeap          = c.Bind("SnorlaxHeavySlam", "LeapDistance",    7f,   "How far forward you leap before you land (meters; shorter under a low ceiling).");
        SnorlaxSlamHeight        = c.Bind("SnorlaxHeavySlam", "LeapHeight",      2f,   "How high you leap (meters; lower under a low ceiling).");
        SnorlaxSlamRadius        = c.Bind("SnorlaxHeavySlam", "Radius",          5f,   "Size of the shockwave where you land (meters).");
        SnorlaxSlamEnemyDamage   = c.Bind("SnorlaxHeavySlam", "EnemyDamage",     70,   "Damage to each monster in the shockwave (also stuns).");
        SnorlaxSlamPlayerDamage  = c.Bind("SnorlaxHeavySlam", "PlayerDamage",    20,   "Damage to other players in it when FriendlyFire is on (never you).");
        SnorlaxSlamPropDamage    = c.Bind("SnorlaxHeavySlam", "PropDamage",      120,  "Damage to breakable objects in it.");
        // KnockbackForce is a float with no stated unit, unlike the meter and second values around
        // it.
        SnorlaxSlamForce         = c.Bind("SnorlaxHeavySlam", "KnockbackForce",  18f,  "How hard the shockwave throws things away from you.");

        SnorlaxYawnCharges       = c.Bind("SnorlaxYawn", "Charges",        2,    "Max charges.");
        SnorlaxYawnRecharge      = c.Bind("SnorlaxYawn", "RechargeSeconds", 30f,  "Seconds for each used charge to come back. No monster under the crosshair gives the charge back.");
        SnorlaxYawnRange         = c.Bind("SnorlaxYawn", "Range",          25f,  "How far the yawn bubble reaches (meters).");
        // Yawn works in two stages: at the defaults, the monster keeps moving for 3 s, then is
        // held asleep for 8 s, 11 s in all after the bubble lands.
        SnorlaxYawnDelay         = c.Bind("SnorlaxYawn", "DrowsySeconds",  3f,   "How long the monster stays drowsy (still moving) before it falls asleep.");
        SnorlaxYawnSleep         = c.Bind("SnorlaxYawn", "SleepSeconds",   8f,   "How long it sleeps (can't move or attack).");

        SnorlaxRestCharges       = c.Bind("SnorlaxRest", "Charges",        1,    "Max charges.");
        // This description says casting at full health gives the charge back, so a cast with
        // nothing to heal costs no charge.
        SnorlaxRestRecharge      = c.Bind("SnorlaxRest", "RechargeSeconds", 90f,  "Seconds for the charge to come back. Casting at full health gives the charge back.");
        SnorlaxRestSeconds       = c.Bind("SnorlaxRest", "SleepSeconds",   4f,   "How long you sleep: you can't move, and you can still be hurt.");
        // 0 is a special value meaning refill to full, not heal nothing. Any positive number is
        // the health restored, out of the 100 players have by this description.
        SnorlaxRestHeal          = c.Bind("SnorlaxRest", "Heal",           0,    "Health you wake up with back (players have 100). 0 = all the way to full.");

        SnorlaxBlockCharges      = c.Bind("SnorlaxBlock", "Charges",        1,    "Max charges.");
        SnorlaxBlockRecharge     = c.Bind("SnorlaxBlock", "RechargeSeconds", 60f,  "Seconds for the charge to come back.");
        SnorlaxBlockSeconds      = c.Bind("SnorlaxBlock", "DurationSeconds", 10f,  "How long you stand as a wall. You can't move while it lasts.");
        SnorlaxBlockRadius       = c.Bind("SnorlaxBlock", "Radius",        3f,   "Monsters that come this close to you are shoved back (meters).");
        // Size is a scale factor: the default 1.5 makes the caster 50% larger while blocking.
        SnorlaxBlockScale        = c.Bind("SnorlaxBlock", "Size",          1.5f, "How much bigger you grow while blocking (1 = normal size).");
        SnorlaxBlockForce        = c.Bind("SnorlaxBlock", "ShoveForce",    16f,  "How hard monsters are shoved back.");
        // An int percent where 50 means half and 0 means no damage, unlike the float fraction used
        // by ShinjiMaskDamageTaken.
        SnorlaxBlockDamageTaken  = c.Bind("SnorlaxBlock", "DamageTakenPercent", 50, "Percent of normal damage you take while blocking (0 = none).");

        SnorlaxDrumCharges       = c.Bind("SnorlaxBellyDrum", "Charges",        1,    "Max charges.");
        SnorlaxDrumRecharge      = c.Bind("SnorlaxBellyDrum", "RechargeSeconds", 150f, "Seconds for the charge to come back.");
        // The cost is a percent of current health, never taking the caster below 1, as described.
        // At 100 health the default 50 costs 50; at 1 health it costs nothing.
        SnorlaxDrumHealthCost    = c.Bind("SnorlaxBellyDrum", "HealthCostPercent", 50, "Percent of your current health it costs. It never takes you below 1.");
        // The description applies this to any wand's spells, so the default 70 Heavy Slam becomes
        // 210 against a monster at the default 3.
        SnorlaxDrumMultiplier    = c.Bind("SnorlaxBellyDrum", "DamageMultiplier",  3f, "Your hits on monsters and objects (any wand's spells) do this many times the damage while it lasts.");
        SnorlaxDrumSeconds       = c.Bind("SnorlaxBellyDrum", "DurationSeconds",  30f, "How long the damage boost lasts.");
        SnorlaxDrumSecret        = c.Bind("SnorlaxBellyDrum", "Secret",           true,"Hide Belly Drum from the wand's spell list (it still works by voice).");
        }

        /// <summary>
        /// Binds the Starrk wand in the same pattern. Cero Metralleta sets per-shot values, and the
        /// two wolf spells set per-wolf values.
        /// </summary>
        private static void BindStarrk(ConfigFile c)
        {
        StarrkWandName            = c.Bind("StarrkWand", "WandName", "Starrk Wand", "Name shown in the shop and when holding the wand.");

        StarrkMetrallaPhrase      = c.Bind("Incantations", "StarrkCeroMetralleta", "SERO METRA YETTA | ZERO MACHINE GUN", "Starrk Wand. Say 'cero metralleta' (heard as SERO METRA YETTA). Separate alternatives with |. Restart the game after changing.");
        StarrkLobosPhrase         = c.Bind("Incantations", "StarrkLobos",          "WOLF PACK | SPIRIT WOLVES",         "Starrk Wand. Say 'wolf pack'. Restart the game after changing.");
        // The same phrase also wakes the caster early at no cost, per the description, so one
        // entry serves two roles.
        StarrkSiestaPhrase        = c.Bind("Incantations", "StarrkSiesta",         "SIESTA TIME | TAKE A NAP",          "Starrk Wand. Say 'siesta time'. Say it again to wake up early (free). Restart the game after changing.");
        StarrkLilyPhrase          = c.Bind("Incantations", "StarrkLilynette",      "LILY NETTE | LITTLE GUIDE",         "Starrk Wand. Say 'lilynette' (heard as LILY NETTE). Restart the game after changing.");
        StarrkStampedePhrase      = c.Bind("Incantations", "StarrkLosLobos",       "LOS LOBOS | WOLF STAMPEDE",         "Secret Starrk Wand spell. Say 'los lobos'. Restart the game after changing.");

        StarrkMetrallaCharges     = c.Bind("StarrkCeroMetralleta", "Charges",           2,   "Max charges.");
        StarrkMetrallaRecharge    = c.Bind("StarrkCeroMetralleta", "RechargeSeconds",   25f, "Seconds for each used charge to come back.");
        StarrkMetrallaShots       = c.Bind("StarrkCeroMetralleta", "Shots",             14,  "How many small ceros one cast fires.");
        // At the defaults, 14 shots over 1.4 s is about one every 0.1 s. Each shot can stray up to
        // 7 degrees from where the caster looks when it fires.
        StarrkMetrallaSeconds     = c.Bind("StarrkCeroMetralleta", "Seconds",           1.4f,"How long the volley lasts (the shots are spread over it, each aimed where you look at that moment).");
        StarrkMetrallaRange       = c.Bind("StarrkCeroMetralleta", "Range",             35f, "How far each cero flies (meters).");
        StarrkMetrallaSpread      = c.Bind("StarrkCeroMetralleta", "SpreadDegrees",     7f,  "How far each shot can stray from the crosshair (degrees).");
        StarrkMetrallaRadius      = c.Bind("StarrkCeroMetralleta", "BlastRadius",       1.6f,"Size of each little explosion (meters).");
        // The damage values apply per cero, so a full volley of 14 can deal up to 168 to a monster
        // caught by every blast.
        StarrkMetrallaEnemyDamage = c.Bind("StarrkCeroMetralleta", "EnemyDamage",       12, "Damage of each cero to monsters it catches.");
        StarrkMetrallaPlayerDamage= c.Bind("StarrkCeroMetralleta", "PlayerDamage",      5,   "Damage of each cero to other players when FriendlyFire is on.");
        StarrkMetrallaPropDamage  = c.Bind("StarrkCeroMetralleta", "PropDamage",        40,  "Damage of each cero to breakable objects.");

        StarrkLobosCharges        = c.Bind("StarrkLobos", "Charges",        1,    "Max charges.");
        StarrkLobosRecharge       = c.Bind("StarrkLobos", "RechargeSeconds", 30f,  "Seconds for the charge to come back. No monster in range gives the charge back.");
        // Wolves counts separate wolves that prefer different monsters when there are enough, per
        // the description. Each one carries the blast radius and damage below.
        StarrkLobosCount          = c.Bind("StarrkLobos", "Wolves",         3,    "How many spirit wolves run out (each takes a different monster when it can).");
        StarrkLobosRange          = c.Bind("StarrkLobos", "Range",          30f,  "How far away a monster can be for the wolves to go after it (meters).");
        StarrkLobosSpeed          = c.Bind("StarrkLobos", "Speed",          14f,  "How fast the wolves run (meters per second).");
        StarrkLobosRadius         = c.Bind("StarrkLobos", "BlastRadius",    2.8f, "Size of each wolf's explosion (meters).");
        // Each explosion deals this to every monster it catches, so overlapping blasts can hit one
        // monster more than once.
        StarrkLobosEnemyDamage    = c.Bind("StarrkLobos", "EnemyDamage",    45,   "Damage of each wolf's explosion to monsters.");
        StarrkLobosPlayerDamage   = c.Bind("StarrkLobos", "PlayerDamage",   15,   "Damage to other players caught in it when FriendlyFire is on.");
        StarrkLobosPropDamage     = c.Bind("StarrkLobos", "PropDamage",     100,  "Damage to breakable objects caught in it.");

        StarrkSiestaCharges        = c.Bind("StarrkSiesta", "Charges",        1,    "Max charges.");
        StarrkSiestaRecharge       = c.Bind("StarrkSiesta", "RechargeSeconds", 60f,  "Seconds for the charge to come back.");
        // The description says monsters ignore the caster while asleep, and that saying the phrase
        // again ends it early.
        StarrkSiestaSeconds        = c.Bind("StarrkSiesta", "Seconds",        12f,  "How long you sleep. You can't move, but monsters ignore you. Say it again to wake up early.");
        // HealPerSecond is an int; a full 12 s siesta restores 48 at the defaults.
        StarrkSiestaHealPerSecond  = c.Bind("StarrkSiesta", "HealPerSecond",  4,    "Health you get back each second you sleep.");

        StarrkLilyCharges         = c.Bind("StarrkLilynette", "Charges",     1,    "Max charges.");
        StarrkLilyRecharge        = c.Bind("StarrkLilynette", "RechargeSeconds", 60f, "Seconds for the charge to come back.");
        // TrailSeconds is how long the glowing trail stays, not how long she runs; Speed is her
        // running speed.
        StarrkLilySeconds         = c.Bind("StarrkLilynette", "TrailSeconds", 25f,  "How long the glowing trail she leaves toward the exit stays.");
        StarrkLilySpeed           = c.Bind("StarrkLilynette", "Speed",        9f,   "How fast the little helper runs ahead (meters per second).");

        StarrkStampedeCharges     = c.Bind("StarrkLosLobos", "Charges",        1,    "Max charges.");
        StarrkStampedeRecharge    = c.Bind("StarrkLosLobos", "RechargeSeconds", 150f, "Seconds for the charge to come back. No monster in range gives the charge back.");
        // The 10 wolves are spread over the monsters in range. Each explosion deals 60 to every
        // monster it catches, so a lone monster could take far more than one blast.
        StarrkStampedeCount       = c.Bind("StarrkLosLobos", "Wolves",         10,   "How many exploding wolves run out (spread over the monsters in range).");
        StarrkStampedeRange       = c.Bind("StarrkLosLobos", "Range",          40f,  "How far away a monster can be for the pack to go after it (meters).");
        StarrkStampedeRadius      = c.Bind("StarrkLosLobos", "BlastRadius",    3.5f, "Size of each wolf's explosion (meters).");
        StarrkStampedeEnemyDamage = c.Bind("StarrkLosLobos", "EnemyDamage",    60,   "Damage of each wolf's explosion to monsters.");
        StarrkStampedePlayerDamage= c.Bind("StarrkLosLobos", "PlayerDamage",   15,   "Damage to other players caught in it when FriendlyFire is on.");
        StarrkStampedePropDamage  = c.Bind("StarrkLosLobos", "PropDamage",     150,  "Damage to breakable objects caught in it.");
        // Like the other Secret entries, true only hides Los Lobos from the spell list, and its
        // phrase still works by voice.
        StarrkStampedeSecret      = c.Bind("StarrkLosLobos", "Secret",         true, "Hide Los Lobos from the wand's spell list (it still works by voice).");
        }
    }
}
