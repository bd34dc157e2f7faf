/*
 * Binds every tunable setting for five wands to a BepInEx ConfigFile. Each wand has one private
 * method, and each method stores the ConfigEntry objects it gets back in static fields of the
 * partial Cfg class. Every Bind call names a section, a key, a default and a description. BepInEx
 * writes the default when the file lacks that entry and otherwise loads the saved value. The
 * spoken phrases of all five wands share a single "Incantations" section, while each spell's
 * numbers get a section of their own, so keys such as Charges and RechargeSeconds can repeat
 * without clashing. The methods share nothing but the ConfigFile passed in.
 */
using System;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace JujutsuWand
{
    internal static partial class Cfg
    {
        /// <summary>
        /// Binds the Roy Wand's display name, its five spoken phrases and the tuning for each
        /// spell. The file identifies an entry by its section and key, not by the field name, and
        /// some differ (RoyLaneBurnSeconds is saved under TrailSeconds). Renaming a field is
        /// harmless, but renaming a key or section makes Bind create a fresh entry at its default,
        /// leaving the player's saved value behind.
        /// </summary>
        private static void BindRoy(BepInEx.Configuration.ConfigFile c)
        {
            // The wand name gets a section of its own, apart from both the phrases and the spell
            // numbers.
            RoyWandName = c.Bind<string>("RoyWand", "WandName", "Roy Wand", "Name shown in the shop and when holding the wand.");
            // The default holds two alternatives separated by a bar with spaces around it. All
            // five methods bind into the shared Incantations section, so each key there must be
            // unique across the whole class, not just within this wand.
            RoySnapPhrase = c.Bind<string>("Incantations", "RoySnap", "FINGER SNAP | SNAP", "Roy Wand spell. Say 'finger snap'. Separate alternatives with |. Restart the game after changing.");
            RoyLanePhrase = c.Bind<string>("Incantations", "RoyFlameLane", "FLAME LANE | FIRE LINE", "Roy Wand spell. Say 'flame lane'. Separate alternatives with |. Restart the game after changing.");
            RoySmotherPhrase = c.Bind<string>("Incantations", "RoySmother", "SMOTHER | NO AIR", "Roy Wand spell. Say 'smother'. Separate alternatives with |. Restart the game after changing.");
            RoyFlarePhrase = c.Bind<string>("Incantations", "RoyFlare", "SIGNAL FLARE | FLARE", "Roy Wand spell. Say 'signal flare'. Separate alternatives with |. Restart the game after changing.");
            // Flame Alchemist is the hidden spell, but its phrase is bound the same way as the
            // others. RoyAlchemySecret further down only controls whether it appears in the spell
            // list.
            RoyAlchemyPhrase = c.Bind<string>("Incantations", "RoyFlameAlchemy", "FLAME ALCHEMIST | ALCHEMIST FIRE", "Secret Roy Wand spell. Say 'flame alchemist'. Separate alternatives with |. Restart the game after changing.");
            // Snap defaults to 3 charges, each coming back 15 seconds after use.
            RoySnapCharges      = c.Bind<int>  ("RoySnap", "Charges",           3,   "Max charges.");
            RoySnapRecharge     = c.Bind<float>("RoySnap", "RechargeSeconds",   15f, "Seconds for each charge to come back.");
            // Range limits how far off the spark may land, and Radius sets the size of the burst
            // there: up to 30 m away, 3 m across.
            RoySnapRange        = c.Bind<float>("RoySnap", "Range",             30f, "How far away the spark can set off its burst (meters).");
            RoySnapRadius       = c.Bind<float>("RoySnap", "Radius",            3f,  "Size of the fire burst (meters).");
            RoySnapEnemyDamage  = c.Bind<int>  ("RoySnap", "EnemyDamage",       55,  "Damage to monsters in the burst.");
            // Player damage is the only value here gated by FriendlyFire, and the description says
            // the caster is never hit.
            RoySnapPlayerDamage = c.Bind<int>  ("RoySnap", "PlayerDamage",      20,  "Damage to other players in the burst when FriendlyFire is on (never you).");
            RoySnapPropDamage   = c.Bind<int>  ("RoySnap", "PropDamage",        80,  "Damage to breakable objects in the burst.");
            // Burning ticks every half second, so the default 3 s gives 3 / 0.5 = 6 ticks of 5,
            // which is 30 damage on top of the 55 from the burst.
            RoySnapBurnDamage   = c.Bind<int>  ("RoySnap", "BurnDamage",        5,   "Monsters in the burst keep burning: this much damage every half second.");
            RoySnapBurnSeconds  = c.Bind<float>("RoySnap", "BurnSeconds",       3f,  "How long they burn.");

            // Lane starts with 2 charges, each back after 22 seconds.
            RoyLaneCharges      = c.Bind<int>  ("RoyFlameLane", "Charges",         2,   "Max charges.");
            RoyLaneRecharge     = c.Bind<float>("RoyFlameLane", "RechargeSeconds", 22f,  "Seconds for each charge to come back.");
            // At the default 22 m length and 26 m/s speed, the fire covers its full length in
            // about 22 / 26 ≈ 0.85 s unless a wall stops it first.
            RoyLaneLength       = c.Bind<float>("RoyFlameLane", "Length",          22f,  "How far the line of fire races along the floor (meters). Walls stop it.");
            RoyLaneSpeed        = c.Bind<float>("RoyFlameLane", "Speed",           26f,  "How fast it races (meters per second).");
            // Width is the distance from the line within which something catches fire, not the
            // full width of a band.
            RoyLaneWidth        = c.Bind<float>("RoyFlameLane", "Width",           1.3f, "How close to the line something has to be to catch fire (meters).");
            // The pass damage lands once per monster per cast. Further harm comes only from the
            // trail settings below.
            RoyLaneEnemyDamage  = c.Bind<int>  ("RoyFlameLane", "EnemyDamage",     45,   "Damage to each monster as the fire races past it (once per cast).");
            RoyLanePlayerDamage = c.Bind<int>  ("RoyFlameLane", "PlayerDamage",    15,   "Damage to other players it races past when FriendlyFire is on.");
            RoyLanePropDamage   = c.Bind<int>  ("RoyFlameLane", "PropDamage",      60,   "Damage to breakable objects it races past.");
            // The key is TrailSeconds even though the field is named BurnSeconds, so the file
            // shows the key name.
            RoyLaneBurnSeconds  = c.Bind<float>("RoyFlameLane", "TrailSeconds",    3f,   "How long the line keeps burning after it passes.");
            // A monster standing in the trail for the full 3 s takes 6 ticks of 4, which is 24
            // damage.
            RoyLaneBurnDamage   = c.Bind<int>  ("RoyFlameLane", "TrailDamage",     4,    "Monsters standing in the burning line take this much every half second.");

            // Smother has a single charge with a 35 second recharge.
            RoySmotherCharges   = c.Bind<int>  ("RoySmother", "Charges",         1,   "Max charges.");
            RoySmotherRecharge  = c.Bind<float>("RoySmother", "RechargeSeconds", 35f, "Seconds for the charge to come back.");
            RoySmotherRange     = c.Bind<float>("RoySmother", "Range",           25f, "How far away the monster you look at can be (meters).");
            // With Seconds at 6 and GaspEvery at 1.2, the window holds 6 / 1.2 = 5 gasp intervals.
            // Each gasp holds the monster for 0.7 s of its 1.2.
            RoySmotherSeconds   = c.Bind<float>("RoySmother", "Seconds",         6f,  "How long the air stays pulled away from it.");
            RoySmotherDamage    = c.Bind<int>  ("RoySmother", "Damage",          6,   "Damage it takes each time it gasps (every 0.6 s).");
            // GaspSeconds is bound into RoySmotherHold and GaspEvery into RoySmotherEvery, so the
            // field names and the keys in the file do not match.
            RoySmotherHold      = c.Bind<float>("RoySmother", "GaspSeconds",     0.7f,"Each gasp holds it in place this long.");
            RoySmotherEvery     = c.Bind<float>("RoySmother", "GaspEvery",       1.2f,"Seconds between gasps (shorter = slower monster).");

            // Flare has 1 charge that takes 50 seconds to come back.
            RoyFlareCharges     = c.Bind<int>  ("RoyFlare", "Charges",         1,   "Max charges.");
            RoyFlareRecharge    = c.Bind<float>("RoyFlare", "RechargeSeconds", 50f, "Seconds for the charge to come back.");
            // One value sets both how long the flare's light lasts and how long teammates see the
            // marker through walls, so the two cannot be tuned apart.
            RoyFlareSeconds     = c.Bind<float>("RoyFlare", "Seconds",         20f, "How long the flare burns over you, and how long your teammates see a marker on you through walls.");
            RoyFlareLightRange  = c.Bind<float>("RoyFlare", "LightRange",      22f, "How far the flare's light reaches (meters).");

            // Flame Alchemy has 1 charge and the longest recharge on this wand, 150 seconds.
            RoyAlchemyCharges   = c.Bind<int>  ("RoyFlameAlchemy", "Charges",       1,    "Max charges.");
            RoyAlchemyRecharge  = c.Bind<float>("RoyFlameAlchemy", "RechargeSeconds", 150f, "Seconds for the charge to come back.");
            // Range picks which visible monsters qualify, and MaxMonsters caps how many pillars
            // appear. With the defaults, 20 visible monsters within 30 m would get 12 pillars.
            RoyAlchemyRange     = c.Bind<float>("RoyFlameAlchemy", "Range",         30f,  "Every monster you can see within this distance gets a pillar of fire (meters).");
            RoyAlchemyMax       = c.Bind<int>  ("RoyFlameAlchemy", "MaxMonsters",   12, "The most pillars one cast makes.");
            // Per the description, a pillar deals 90 on impact and then keeps burning.
            RoyAlchemyEnemyDamage = c.Bind<int>("RoyFlameAlchemy", "EnemyDamage",   90,   "Damage from each pillar (and it keeps burning).");
            RoyAlchemyPropDamage  = c.Bind<int>("RoyFlameAlchemy", "PropDamage",    100,  "Damage to breakable objects caught in a pillar.");
            RoyAlchemyRadius    = c.Bind<float>("RoyFlameAlchemy", "PillarRadius",  1.5f, "Width of each pillar (meters).");
            // True by default, so the spell stays off the spell list until a player sets this to
            // false. Voice casting works either way.
            RoyAlchemySecret    = c.Bind<bool>("RoyFlameAlchemy", "Secret",         true, "Hide Flame Alchemy from the wand's spell list (it still works by voice).");
        }

        /// <summary>
        /// Binds the Rukia Wand's name, its five phrases and its spell tuning. The layout matches
        /// the Roy method: phrases go into the shared Incantations section, numbers go into one
        /// section per spell.
        /// </summary>
        private static void BindRukia(BepInEx.Configuration.ConfigFile c)
        {
            RukiaWandName = c.Bind<string>("RukiaWand", "WandName", "Rukia Wand", "Name shown in the shop and when holding the wand.");
            // The alternatives include spaced, phonetic spellings such as TSUKI SHIRO, which the
            // description says is how the word is heard, so keep the spaces when editing.
            RukiaTsukishiroPhrase = c.Bind<string>("Incantations", "RukiaTsukishiro", "FIRST DANCE WHITE MOON | TSUKI SHIRO", "Rukia Wand. Say 'first dance, white moon' (or 'tsukishiro', heard as TSUKI SHIRO). Separate alternatives with |. Restart the game after changing.");
            RukiaHakurenPhrase = c.Bind<string>("Incantations", "RukiaHakuren", "NEXT DANCE WHITE RIPPLE | HAKU REN", "Rukia Wand. Say 'next dance, white ripple' (or 'hakuren', heard as HAKU REN). Restart the game after changing.");
            RukiaRikujokoroPhrase = c.Bind<string>("Incantations", "RukiaRikujokoro", "SIX RODS PRISON OF LIGHT | RIKU JOE CORO", "Rukia Wand. Say 'six rods prison of light' (or 'rikujokoro', heard as RIKU JOE CORO). Restart the game after changing.");
            RukiaTenteikuraPhrase = c.Bind<string>("Incantations", "RukiaTenteikura", "TEN TAY CURA | HEAVENLY MESSENGER", "Rukia Wand. Say 'tenteikura' (heard as TEN TAY CURA) or 'heavenly messenger'. Restart the game after changing.");
            // The key is RukiaHakkaNoTogame while the field is RukiaHakkaPhrase. The spell's
            // number section uses that same name.
            RukiaHakkaPhrase = c.Bind<string>("Incantations", "RukiaHakkaNoTogame", "HAKKA NO TOGA MAY | FROZEN WORLD", "Secret Rukia Wand spell. Say 'hakka no togame' (heard as HAKKA NO TOGA MAY) or 'frozen world'. Restart the game after changing.");

            // Tsukishiro has 2 charges, each back after 25 seconds.
            RukiaTsukishiroCharges     = c.Bind<int>  ("RukiaTsukishiro", "Charges",           2,   "Max charges.");
            // The description says a charge is refunded when there is no floor under the
            // crosshair, so a missed cast does not cost anything.
            RukiaTsukishiroRecharge    = c.Bind<float>("RukiaTsukishiro", "RechargeSeconds",   25f, "Seconds for each used charge to come back. No floor under the crosshair gives the charge back.");
            RukiaTsukishiroRange       = c.Bind<float>("RukiaTsukishiro", "Range",             25f, "How far away the circle can be drawn (meters).");
            RukiaTsukishiroRadius      = c.Bind<float>("RukiaTsukishiro", "Radius",            4f,  "Size of the white circle (meters).");
            // The circle appears first and the pillar rises 0.6 s later, so monsters have that
            // long to leave the 4 m circle.
            RukiaTsukishiroDelay       = c.Bind<float>("RukiaTsukishiro", "DelaySeconds",      0.6f,"Time between the circle appearing and the ice pillar rising.");
            RukiaTsukishiroFreezeSeconds = c.Bind<float>("RukiaTsukishiro", "FreezeSeconds",   5f,  "How long monsters inside stay frozen.");
            // At 30 damage, a monster with the 100 health the description mentions survives three
            // hits (90) and falls on the fourth.
            RukiaTsukishiroEnemyDamage = c.Bind<int>  ("RukiaTsukishiro", "EnemyDamage",       30,  "Damage to monsters inside (most have 100 health).");
            RukiaTsukishiroPropDamage  = c.Bind<int>  ("RukiaTsukishiro", "PropDamage",        60,  "Damage to breakable objects inside.");

            // Hakuren has 2 charges, each back after 20 seconds.
            RukiaHakurenCharges     = c.Bind<int>  ("RukiaHakuren", "Charges",          2,   "Max charges.");
            RukiaHakurenRecharge    = c.Bind<float>("RukiaHakuren", "RechargeSeconds",  20f, "Seconds for each used charge to come back.");
            RukiaHakurenLength      = c.Bind<float>("RukiaHakuren", "Length",           20f, "How far the wave of ice runs (meters). Walls stop it.");
            RukiaHakurenWidth       = c.Bind<float>("RukiaHakuren", "Width",            3.5f,"How wide the wave is (meters).");
            // Length and travel time together set the speed: 20 m in 0.7 s is about 28.6 m/s.
            // Shortening TravelSeconds alone makes the wave faster.
            RukiaHakurenTravelSeconds = c.Bind<float>("RukiaHakuren", "TravelSeconds",  0.7f,"How long the wave takes to run its length.");
            RukiaHakurenEnemyDamage = c.Bind<int>  ("RukiaHakuren", "EnemyDamage",      60,  "Damage to each monster the wave hits.");
            // Player damage applies only when FriendlyFire is on.
            RukiaHakurenPlayerDamage = c.Bind<int>  ("RukiaHakuren", "PlayerDamage",     25,  "Damage to other players when FriendlyFire is on.");
            RukiaHakurenPropDamage  = c.Bind<int>  ("RukiaHakuren", "PropDamage",       120, "Damage to breakable objects in the wave.");
            // The wave freezes for 1.5 s, much shorter than the 5 s Tsukishiro freeze.
            RukiaHakurenFreezeSeconds = c.Bind<float>("RukiaHakuren", "FreezeSeconds",  1.5f,"How long monsters hit stay frozen.");

            // Rikujokoro has 2 charges with a 30 second recharge. The description says the charge
            // is refunded when no monster is under the crosshair.
            RukiaRikujokoroCharges   = c.Bind<int>  ("RukiaRikujokoro", "Charges",          2,   "Max charges.");
            RukiaRikujokoroRecharge  = c.Bind<float>("RukiaRikujokoro", "RechargeSeconds",  30f, "Seconds for each used charge to come back. No monster under the crosshair gives the charge back.");
            RukiaRikujokoroRange     = c.Bind<float>("RukiaRikujokoro", "Range",            30f, "How far away the monster can be (meters).");
            // HoldSeconds is bound into the field RukiaRikujokoroSeconds. The rods pin for 6 s and
            // deal their 15 damage when they strike.
            RukiaRikujokoroSeconds   = c.Bind<float>("RukiaRikujokoro", "HoldSeconds",      6f,  "How long the six rods pin the monster.");
            RukiaRikujokoroEnemyDamage = c.Bind<int>  ("RukiaRikujokoro", "EnemyDamage",     15,  "Damage when the rods strike.");

            // Tenteikura has 1 charge that takes 60 seconds to come back.
            RukiaTenteikuraCharges  = c.Bind<int>  ("RukiaTenteikura", "Charges",         1,   "Max charges.");
            RukiaTenteikuraRecharge = c.Bind<float>("RukiaTenteikura", "RechargeSeconds", 60f, "Seconds for the charge to come back.");
            // Unlike the Roy flare, the marker here goes to every player, over every other player,
            // for 30 s.
            RukiaTenteikuraSeconds  = c.Bind<float>("RukiaTenteikura", "Seconds",         30f, "How long every player sees a marker over every other player, through walls.");

            // Hakka no Togame has 1 charge and a 150 second recharge.
            RukiaHakkaCharges   = c.Bind<int>  ("RukiaHakkaNoTogame", "Charges",          1,    "Max charges.");
            RukiaHakkaRecharge  = c.Bind<float>("RukiaHakkaNoTogame", "RechargeSeconds", 150f, "Seconds for the charge to come back.");
            RukiaHakkaRadius    = c.Bind<float>("RukiaHakkaNoTogame", "Radius",          9f,   "How far around you the air freezes (meters).");
            // The caster freezes too and, per the description, cannot be hurt while frozen.
            // Everything shatters after 3 s.
            RukiaHakkaFreezeSeconds = c.Bind<float>("RukiaHakkaNoTogame", "FreezeSeconds", 3f,   "How long everything (you included) stays frozen before it shatters. You can't be hurt while frozen.");
            // The 120 shatter damage exceeds the 100 health the Tsukishiro description gives for
            // most monsters.
            RukiaHakkaEnemyDamage = c.Bind<int>  ("RukiaHakkaNoTogame", "EnemyDamage",    120,  "Damage to each frozen monster when it shatters.");
            RukiaHakkaPropDamage  = c.Bind<int>  ("RukiaHakkaNoTogame", "PropDamage",     200,  "Damage to breakable objects when they shatter.");
            // Like the other secret flags, this defaults to true and hides the spell from the list
            // only. It still works by voice.
            RukiaHakkaSecret    = c.Bind<bool>("RukiaHakkaNoTogame", "Secret",           true, "Hide Hakka no Togame from the wand's spell list (it still works by voice).");
        }

        /// <summary>
        /// Binds the Sai Wand's name, its four phrases and the tuning for its four spells. This
        /// wand has no secret spell, so there is no Secret flag here.
        /// </summary>
        private static void BindSai(BepInEx.Configuration.ConfigFile c)
        {
            SaiWandName = c.Bind<string>("SaiWand", "WandName", "Sai Wand", "Name shown in the shop and when holding the wand.");
            // This default has three bar-separated alternatives, including the short form SUPER
            // BEASTS.
            SaiLionsPhrase = c.Bind<string>("Incantations", "SuperBeastsImitatingDrawing", "SUPER BEASTS IMITATING DRAWING | SUPER BEASTS | INK LIONS", "Sai Wand. Say 'super beasts imitating drawing' ('ink lions' works too). Restart the game after changing.");
            SaiSnakesPhrase = c.Bind<string>("Incantations", "InkSnakes", "INK SNAKES | INK SNAKE", "Sai Wand. Say 'ink snakes' while aiming at a monster. Restart the game after changing.");
            SaiMicePhrase = c.Bind<string>("Incantations", "InkMice", "INK MICE | INK MOUSE", "Sai Wand. Say 'ink mice'. Restart the game after changing.");
            SaiBirdPhrase = c.Bind<string>("Incantations", "InkBird", "INK BIRD", "Sai Wand. Say 'ink bird'. Restart the game after changing.");

            // Super Beasts has 2 charges, each back after 20 seconds.
            SaiLionsCharges = c.Bind<int>("SuperBeasts", "Charges", 2, "Max charges.");
            SaiLionsRecharge = c.Bind<float>("SuperBeasts", "RechargeSeconds", 20f, "Seconds for each used charge to come back.");
            // The 1 to 6 range is stated only in the description. This Bind passes no
            // AcceptableValueRange, so the file stores whatever integer is typed.
            SaiLionsCount = c.Bind<int>("SuperBeasts", "Lions", 3, "How many ink lions leap off the scroll (1-6).");
            // One Range value sets both how far the lions charge and how far off a monster may be
            // for them to chase it.
            SaiLionsRange = c.Bind<float>("SuperBeasts", "Range", 25f, "How far the lions charge, and how far away a monster can be for them to go after it (meters).");
            SaiLionsSpeed = c.Bind<float>("SuperBeasts", "Speed", 14f, "How fast the lions run (meters per second).");
            SaiLionsRadius = c.Bind<float>("SuperBeasts", "SplashRadius", 2.2f, "Size of the ink splash when a lion hits something (meters).");
            // Damage is per lion, so three lions splashing the same monster deal 3 × 45 = 135.
            SaiLionsEnemyDamage = c.Bind<int>("SuperBeasts", "EnemyDamage", 45, "Damage each lion does to monsters in its splash. Also stuns and knocks back.");
            SaiLionsPlayerDamage = c.Bind<int>("SuperBeasts", "PlayerDamage", 15, "Damage to other players in a splash when FriendlyFire is on (never you).");
            SaiLionsPropDamage = c.Bind<int>("SuperBeasts", "PropDamage", 60, "Damage each splash does to breakable objects.");

            // Ink Snakes has 2 charges with a 25 second recharge. The description says a miss
            // gives the charge back.
            SaiSnakesCharges = c.Bind<int>("InkSnakes", "Charges", 2, "Max charges.");
            SaiSnakesRecharge = c.Bind<float>("InkSnakes", "RechargeSeconds", 25f, "Seconds for each used charge to come back. Missing gives it back.");
            SaiSnakesRange = c.Bind<float>("InkSnakes", "Range", 30f, "How far away the monster can be (meters).");
            // The hold lasts 6 s, and the 10 damage lands once when the snakes wrap the monster.
            SaiSnakesHoldSeconds = c.Bind<float>("InkSnakes", "HoldSeconds", 6f, "How long the snakes hold the monster in place.");
            SaiSnakesDamage = c.Bind<int>("InkSnakes", "Damage", 10, "Damage when the snakes wrap around the monster.");
            // Against an object this damage repeats every 1.2 s until it breaks, while objects
            // next to a wrapped monster take it once.
            SaiSnakesPropDamage = c.Bind<int>("InkSnakes", "PropDamage", 40, "Aimed at an object, the snakes wrap it and do this much damage every 1.2 seconds until it breaks. Breakable things right next to a wrapped monster take it once.");

            // Ink Mice has 1 charge that takes 60 seconds to come back.
            SaiMiceCharges = c.Bind<int>("InkMice", "Charges", 1, "Max charges.");
            SaiMiceRecharge = c.Bind<float>("InkMice", "RechargeSeconds", 60f, "Seconds for the charge to come back.");
            // The description says these 20 scattering mice are cosmetic and separate from the
            // mice that find monsters.
            SaiMiceCount = c.Bind<int>("InkMice", "ScatteringMice", 20, "How many extra ink mice scatter in every direction (just for show).");
            // Range is measured as walking distance from the caster, not a straight line.
            // MaxMonsters then caps how many are found, 24 by default.
            SaiMiceRange = c.Bind<float>("InkMice", "Range", 80f, "Monsters within this walking distance of you get found by a mouse (meters).");
            SaiMiceMaxRevealed = c.Bind<int>("InkMice", "MaxMonsters", 24, "Most monsters the mice can find in one cast.");
            // The reveal and the ink trail to the exit each last 20 s by default, but the two can
            // be set independently.
            SaiMiceRevealSeconds = c.Bind<float>("InkMice", "RevealSeconds", 20f, "How long a monster a mouse touched stays visible through walls.");
            SaiMiceRouteSeconds = c.Bind<float>("InkMice", "RouteSeconds", 20f, "How long the ink trail to the exit stays.");

            // Ink Bird has 1 charge and a 120 second recharge.
            SaiBirdCharges = c.Bind<int>("InkBird", "Charges", 1, "Max charges.");
            SaiBirdRecharge = c.Bind<float>("InkBird", "RechargeSeconds", 120f, "Seconds for the charge to come back.");
            // The ride lasts 60 s, with 11 m/s horizontal speed and 7 m/s climb or descent on jump
            // and crouch.
            SaiBirdDuration = c.Bind<float>("InkBird", "DurationSeconds", 60f, "How long you ride the ink bird.");
            SaiBirdSpeed = c.Bind<float>("InkBird", "Speed", 11f, "Flying speed (meters per second).");
            SaiBirdClimb = c.Bind<float>("InkBird", "ClimbSpeed", 7f, "How fast jump/crouch take you up and down while flying.");
            // True by default, which switches the player to third person while riding.
            SaiBirdThirdPerson = c.Bind<bool>("InkBird", "ThirdPersonCamera", true, "Switch to the third-person view while riding, so you can see the bird.");
        }

        /// <summary>
        /// Binds the Saitama Wand's name, its five phrases and its spell tuning, with Serious Punch
        /// as the hidden spell.
        /// </summary>
        private static void BindSaitama(BepInEx.Configuration.ConfigFile c)
        {
            SaitamaWandName = c.Bind<string>("SaitamaWand", "WandName", "Saitama Wand", "Name shown in the shop and when holding the wand.");
            SaitamaPunchPhrase = c.Bind<string>("Incantations", "SaitamaNormalPunch", "NORMAL PUNCH | JUST A PUNCH", "Saitama Wand. Say 'normal punch'. Separate alternatives with |. Restart the game after changing.");
            SaitamaBarragePhrase = c.Bind<string>("Incantations", "SaitamaConsecutivePunches", "CONSECUTIVE NORMAL PUNCHES | PUNCH BARRAGE", "Saitama Wand. Say 'consecutive normal punches'. Restart the game after changing.");
            SaitamaHopsPhrase = c.Bind<string>("Incantations", "SaitamaSeriousSidehops", "SERIOUS SIDE HOPS | SIDE HOPS", "Saitama Wand. Say 'serious side hops'. Restart the game after changing.");
            SaitamaBargainPhrase = c.Bind<string>("Incantations", "SaitamaBargainSense", "BARGAIN SENSE | SALE SENSE", "Saitama Wand. Say 'bargain sense'. Restart the game after changing.");
            // The Serious Punch phrase is bound like the rest. SaitamaSeriousSecret below decides
            // only whether it is listed.
            SaitamaSeriousPhrase = c.Bind<string>("Incantations", "SaitamaSeriousPunch", "SERIOUS PUNCH | ONE PUNCH", "Secret Saitama Wand spell. Say 'serious punch'. Restart the game after changing.");

            // Normal Punch has 2 charges, each back after 20 seconds. The description says nothing
            // within reach refunds the charge.
            SaitamaPunchCharges = c.Bind<int>("SaitamaNormalPunch", "Charges", 2, "Max charges.");
            SaitamaPunchRecharge = c.Bind<float>("SaitamaNormalPunch", "RechargeSeconds", 20f, "Seconds for each used charge to come back. Nothing in reach gives the charge back.");
            // Reach is 4 m, close range compared with the 25 to 30 m ranges of the other wands.
            SaitamaPunchReach = c.Bind<float>("SaitamaNormalPunch", "Reach", 4f, "How far your punch reaches (meters).");
            // The 100 enemy damage matches the 100 health the other descriptions give for most
            // monsters.
            SaitamaPunchEnemyDamage = c.Bind<int>("SaitamaNormalPunch", "EnemyDamage", 100, "Damage to the monster you punch.");
            SaitamaPunchPlayerDamage = c.Bind<int>("SaitamaNormalPunch", "PlayerDamage", 25, "Damage to another player when FriendlyFire is on.");
            SaitamaPunchPropDamage = c.Bind<int>("SaitamaNormalPunch", "PropDamage", 400, "Damage to a breakable object.");
            SaitamaPunchForce = c.Bind<float>("SaitamaNormalPunch", "Force", 45f, "How far it sends what you punch flying.");

            // The barrage has 1 charge with a 30 second recharge.
            SaitamaBarrageCharges = c.Bind<int>("SaitamaConsecutivePunches", "Charges", 1, "Max charges.");
            SaitamaBarrageRecharge = c.Bind<float>("SaitamaConsecutivePunches", "RechargeSeconds", 30f, "Seconds for the charge to come back.");
            SaitamaBarrageSeconds = c.Bind<float>("SaitamaConsecutivePunches", "Seconds", 2f, "How long the barrage lasts.");
            // The hit count is Seconds / HitEverySeconds: 2 / 0.1 = 20 hits, times 6 for 120
            // total, as the description states. The "120" in that description is fixed text and
            // does not update if these values change.
            SaitamaBarrageEvery = c.Bind<float>("SaitamaConsecutivePunches", "HitEverySeconds", 0.1f, "Everything in front of you is hit this often.");
            SaitamaBarrageReach = c.Bind<float>("SaitamaConsecutivePunches", "Reach", 3.5f, "How far in front of you the punches reach (meters).");
            SaitamaBarrageEnemyDamage = c.Bind<int>("SaitamaConsecutivePunches", "EnemyDamage", 6, "Damage to each monster per hit (20 hits over 2 s: 120).");
            // Player damage is per hit and applies only with FriendlyFire on: 20 hits of 2 gives
            // 40.
            SaitamaBarragePlayerDamage = c.Bind<int>("SaitamaConsecutivePunches", "PlayerDamage", 2, "Damage to other players per hit when FriendlyFire is on.");
            SaitamaBarragePropDamage = c.Bind<int>("SaitamaConsecutivePunches", "PropDamage", 25, "Damage to breakable objects per hit.");

            // Serious Side Hops has 1 charge with a 45 second recharge.
            SaitamaHopsCharges = c.Bind<int>("SaitamaSeriousSidehops", "Charges", 1, "Max charges.");
            SaitamaHopsRecharge = c.Bind<float>("SaitamaSeriousSidehops", "RechargeSeconds", 45f, "Seconds for the charge to come back.");
            // The description says nothing can hurt the player during these 8 s.
            SaitamaHopsSeconds = c.Bind<float>("SaitamaSeriousSidehops", "Seconds", 8f, "How long you hop side to side too fast to be hit (nothing can hurt you).");

            // Bargain Sense has 1 charge with a 60 second recharge. The description says no loot
            // left on the floor refunds the charge.
            SaitamaBargainCharges = c.Bind<int>("SaitamaBargainSense", "Charges", 1, "Max charges.");
            SaitamaBargainRecharge = c.Bind<float>("SaitamaBargainSense", "RechargeSeconds", 60f, "Seconds for the charge to come back. No loot left on the floor gives the charge back.");
            SaitamaBargainSeconds = c.Bind<float>("SaitamaBargainSense", "Seconds", 25f, "How long the marker on the best loot stays.");

            // Serious Punch has 1 charge and a 180 second recharge, the longest on any of the five
            // wands.
            SaitamaSeriousCharges = c.Bind<int>("SaitamaSeriousPunch", "Charges", 1, "Max charges.");
            SaitamaSeriousRecharge = c.Bind<float>("SaitamaSeriousPunch", "RechargeSeconds", 180f, "Seconds for the charge to come back.");
            // The wind-up delays the punch by 0.7 s, during which the caster cannot be hurt.
            SaitamaSeriousWindup = c.Bind<float>("SaitamaSeriousPunch", "WindupSeconds", 0.7f, "How long you wind up before the punch lands (you can't be hurt meanwhile).");
            SaitamaSeriousLength = c.Bind<float>("SaitamaSeriousPunch", "Length", 30f, "How far in front of you it wipes out everything (meters). Walls stop it.");
            // Width is measured to each side, so the blast forms a band about 2 × 2.5 = 5 m wide
            // and up to 30 m long, cut short by walls.
            SaitamaSeriousWidth = c.Bind<float>("SaitamaSeriousPunch", "Width", 2.5f, "How wide the blast is to each side (meters).");
            // The default 999 is far above typical monster health, so one hit is meant to finish
            // anything in the band.
            SaitamaSeriousEnemyDamage = c.Bind<int>("SaitamaSeriousPunch", "EnemyDamage", 999, "Damage to every monster in front of you.");
            SaitamaSeriousPlayerDamage = c.Bind<int>("SaitamaSeriousPunch", "PlayerDamage", 60, "Damage to other players in front of you when FriendlyFire is on.");
            SaitamaSeriousPropDamage = c.Bind<int>("SaitamaSeriousPunch", "PropDamage", 999, "Damage to every object in front of you.");
            // Defaults to true, which keeps Serious Punch off the spell list while leaving it
            // castable by voice.
            SaitamaSeriousSecret = c.Bind<bool>("SaitamaSeriousPunch", "Secret", true, "Hide Serious Punch from the wand's spell list (it still works by voice).");
        }

        /// <summary>
        /// Binds the Sakura Wand's name, its four phrases and its spell tuning. Unlike the other
        /// wands, its phrase keys and sections carry no wand prefix (GroundPound, MysticalPalm), so
        /// none of those keys can be reused by another wand.
        /// </summary>
        private static void BindSakura(BepInEx.Configuration.ConfigFile c)
        {
            SakuraWandName = c.Bind<string>("SakuraWand", "WandName", "Sakura Wand", "Name shown in the shop and when holding the wand.");
            GroundPoundPhrase = c.Bind<string>("Incantations", "GroundPound", "GROUND POUND", "Sakura Wand. Say 'ground pound'. Separate alternatives with |. Restart the game after changing.");
            // The description says looking at no one heals the caster instead of another player.
            MysticalPalmPhrase = c.Bind<string>("Incantations", "MysticalPalm", "MYSTICAL PALM", "Sakura Wand. Say 'mystical palm' while looking at a player to heal them (or at nothing to heal yourself). Restart the game after changing.");
            SlugHealPhrase = c.Bind<string>("Incantations", "SlugHeal", "SLUG HEAL", "Sakura Wand. Say 'slug heal'. Restart the game after changing.");
            HundredSealPhrase = c.Bind<string>("Incantations", "StrengthOfAHundredSeal", "STRENGTH OF A HUNDRED SEAL | HUNDRED SEAL", "Sakura Wand. Say 'strength of a hundred seal' (or just 'hundred seal'). Restart the game after changing.");

            // Ground Pound has 2 charges, each back after 15 seconds.
            GroundPoundCharges      = c.Bind<int>  ("GroundPound", "Charges",         2,   "Max charges.");
            GroundPoundRecharge     = c.Bind<float>("GroundPound", "RechargeSeconds", 15f, "Seconds for each used charge to come back.");
            // The shockwave reaches 7 m from the point of impact.
            GroundPoundRadius       = c.Bind<float>("GroundPound", "Radius",          7f,  "How far the shockwave reaches from where you punch the ground (meters).");
            GroundPoundEnemyDamage  = c.Bind<int>  ("GroundPound", "EnemyDamage",     50,  "Damage to monsters (most have 100 health). Also stuns and knocks them back.");
            // Player damage applies only with FriendlyFire on, and the description says the caster
            // is never hit.
            GroundPoundPlayerDamage = c.Bind<int>  ("GroundPound", "PlayerDamage",    20,  "Damage to other players when FriendlyFire is on (never you).");
            GroundPoundPropDamage   = c.Bind<int>  ("GroundPound", "PropDamage",      80,  "Damage to breakable objects.");
            // This is a force value, not a distance. The description says it also stuns.
            GroundPoundForce        = c.Bind<float>("GroundPound", "KnockbackForce",  18f, "How hard everything is thrown back.");

            // Mystical Palm has 1 charge with a 20 second recharge. The description says casting
            // at someone already at full health refunds it.
            MysticalPalmCharges    = c.Bind<int>  ("MysticalPalm", "Charges",          1,   "Max charges.");
            MysticalPalmRecharge   = c.Bind<float>("MysticalPalm", "RechargeSeconds",  20f, "Seconds for the charge to come back. Casting at someone already at full health gives it back.");
            // At 12 health per second for at most 10 s, one channel restores up to 120, more than
            // a player's 100. It stops early at full health.
            MysticalPalmHealPerSecond = c.Bind<float>("MysticalPalm", "HealthPerSecond", 12f, "Health restored each second while you channel (players have 100).");
            MysticalPalmMaxSeconds = c.Bind<float>("MysticalPalm", "MaxSeconds",       10f,  "Longest you can channel. It also stops when they're at full health.");
            MysticalPalmRange      = c.Bind<float>("MysticalPalm", "Range",            6f,  "How far away the player you heal can be (meters).");
            // Drifting more than 0.6 m from the starting point ends the channel early.
            MysticalPalmMoveTolerance = c.Bind<float>("MysticalPalm", "MoveTolerance", 0.6f, "Moving further than this from where you started stops the healing (meters).");

            // Slug Heal has 1 charge and a 90 second recharge.
            SlugHealCharges    = c.Bind<int>  ("SlugHeal", "Charges",         1,   "Max charges.");
            SlugHealRecharge   = c.Bind<float>("SlugHeal", "RechargeSeconds", 90f, "Seconds for the charge to come back.");
            // The 10 m radius includes the caster.
            SlugHealRadius     = c.Bind<float>("SlugHeal", "Radius",          10f, "Every player within this distance of you (you included) is covered (meters).");
            // Covered players cannot be hurt. The 15 per second rate over the 20 s cap adds up to
            // 300 at most, though the slug normally lets go at full health.
            SlugHealPerSecond  = c.Bind<float>("SlugHeal", "HealthPerSecond", 15f, "Health restored each second while covered. Nothing can hurt someone who's covered.");
            SlugHealMaxSeconds = c.Bind<float>("SlugHeal", "MaxSeconds",      20f, "Longest anyone stays covered (normally the slug lets go as soon as they're at full health).");

            // Hundred Seal has 1 charge and a 120 second recharge.
            HundredSealCharges    = c.Bind<int>  ("HundredSeal", "Charges",           1,   "Max charges.");
            HundredSealRecharge   = c.Bind<float>("HundredSeal", "RechargeSeconds",   120f,"Seconds for the charge to come back.");
            HundredSealDuration   = c.Bind<float>("HundredSeal", "DurationSeconds",   30f, "How long the seal lasts.");
            // Regeneration comes in ticks: 30 s / 0.5 s = 60 ticks of 6, which is up to 360 health
            // over the seal's duration.
            HundredSealHealthPerTick = c.Bind<int>  ("HundredSeal", "HealthPerTick",  6,   "Health you regenerate each tick while the seal lasts.");
            HundredSealTickSeconds = c.Bind<float>("HundredSeal", "TickSeconds",       0.5f,"Seconds between regeneration ticks.");
            // The multiplier scales both walking and running, and the description says stamina
            // also stops draining while the seal lasts.
            HundredSealSpeed       = c.Bind<float>("HundredSeal", "SpeedMultiplier",   2f,  "Walking and running speed multiplier while the seal lasts (2 = double). Your stamina doesn't drain either.");
        }

    }
}
