/*
 * Creates the BepInEx configuration entries for four wands and stores each returned entry in a
 * static member of Cfg. Each wand has its own Bind method, and every method follows one layout:
 * first the wand's display name, then its five voice phrases in the shared "Incantations" section,
 * then one section per spell. Each spell section holds Charges, RechargeSeconds and that spell's
 * tuning numbers, and each wand's fifth spell ends with a Secret flag. The methods only create or
 * load entries and read no values. The four methods touch different keys, so their relative order
 * does not matter; each only needs the ConfigFile it is given.
 */
using System;
using UnityEngine;
using Mirror;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine.AI;

namespace JujutsuWand
{
    static partial class Cfg
    {
        /// <summary>
        /// Binds the Blastoise Wand entries. Each entry's generic type comes from its default
        /// literal: 2 makes an int entry, 25f a float entry and true a bool entry. Writing 85f
        /// instead of 85 would change the entry's type, and any code reading it would then get a
        /// float.
        /// </summary>
        static void BindBlastoise(ConfigFile c)
        {
            // The section and key together identify the entry in the config file. BepInEx writes
            // the default and the description there when the key is absent, and otherwise loads
            // the stored value. Renaming either one therefore leaves any value players have
            // already set unread.
            BlastoiseWandName = c.Bind("BlastoiseWand", "WandName", "Blastoise Wand", "Name shown in the shop and when holding the wand.");
            // Every wand puts its phrases in the one Incantations section, so each key is prefixed
            // with the wand's name to stay distinct there. The default string lists the spoken
            // alternatives separated by |, as the description tells players.
            BlastoiseBashPhrase = c.Bind("Incantations", "BlastoiseSkullBash", "SKULL BASH | HEAD BASH", "Blastoise Wand. Say 'skull bash' (or 'head bash'). Separate alternatives with |. Restart the game after changing.");
            BlastoiseSpinPhrase = c.Bind("Incantations", "BlastoiseRapidSpin", "RAPID SPIN | SHELL SPIN", "Blastoise Wand. Say 'rapid spin' (or 'shell spin'). Restart the game after changing.");
            BlastoiseWithdrawPhrase = c.Bind("Incantations", "BlastoiseWithdraw", "WITHDRAW | HIDE IN MY SHELL", "Blastoise Wand. Say 'withdraw' (or 'hide in my shell'); say it again to come out early. Restart the game after changing.");
            BlastoiseRainPhrase = c.Bind("Incantations", "BlastoiseRainDance", "RAIN DANCE | MAKE IT RAIN", "Blastoise Wand. Say 'rain dance' (or 'make it rain'). Restart the game after changing.");
            // The hidden spell's phrase is bound like all the others. Whether it shows in the
            // spell list is a separate entry, BlastoiseCannonSecret, at the end of this method.
            BlastoiseCannonPhrase = c.Bind("Incantations", "BlastoiseHydroCannon", "HYDRO CANNON | WATER CANNON", "Secret Blastoise Wand spell. Say 'hydro cannon'. Restart the game after changing.");

            // Spell sections reuse the same key names (Charges, RechargeSeconds, EnemyDamage and
            // others) and are kept apart only by their section names. A section named
            // BlastoiseSkullBash does not clash with the Incantations key of the same name,
            // because the sections differ.
            BlastoiseBashCharges = c.Bind("BlastoiseSkullBash", "Charges", 2, "Max charges.");
            BlastoiseBashRecharge = c.Bind("BlastoiseSkullBash", "RechargeSeconds", 25f, "Seconds for each used charge to come back.");
            // The key in the file is TuckSeconds, but the member is BlastoiseBashWindup. At the
            // defaults, the 9 m charge at 18 m/s takes about half a second after the 1 second
            // tuck.
            BlastoiseBashWindup = c.Bind("BlastoiseSkullBash", "TuckSeconds", 1f, "How long you tuck in (still, and safe from harm) before you charge.");
            BlastoiseBashDistance = c.Bind("BlastoiseSkullBash", "Distance", 9f, "How far you charge (meters). Walls stop you.");
            BlastoiseBashSpeed = c.Bind("BlastoiseSkullBash", "Speed", 18f, "How fast you charge (meters per second).");
            BlastoiseBashWidth = c.Bind("BlastoiseSkullBash", "Width", 2f, "How wide a path you smash through (meters).");
            // Damage is split by target kind: monsters, other players (which the description ties
            // to FriendlyFire) and breakable props. The defaults rank props highest at 150 and
            // players lowest at 20.
            BlastoiseBashEnemyDamage = c.Bind("BlastoiseSkullBash", "EnemyDamage", 85, "Damage to each monster you ram (also stuns).");
            BlastoiseBashPlayerDamage = c.Bind("BlastoiseSkullBash", "PlayerDamage", 20, "Damage to other players you ram when FriendlyFire is on.");
            BlastoiseBashPropDamage = c.Bind("BlastoiseSkullBash", "PropDamage", 150, "Damage to breakable objects you ram.");
            BlastoiseBashForce = c.Bind("BlastoiseSkullBash", "KnockbackForce", 24f, "How hard you throw what you ram.");

            // Rapid Spin uses a Radius around you instead of a path Width, and a duration instead
            // of a distance. At the defaults, 9 m/s for 1.4 s covers up to 12.6 m before walls.
            BlastoiseSpinCharges = c.Bind("BlastoiseRapidSpin", "Charges", 2, "Max charges.");
            BlastoiseSpinRecharge = c.Bind("BlastoiseRapidSpin", "RechargeSeconds", 20f, "Seconds for each used charge to come back.");
            BlastoiseSpinSeconds = c.Bind("BlastoiseRapidSpin", "DurationSeconds", 1.4f, "How long you spin across the floor.");
            BlastoiseSpinSpeed = c.Bind("BlastoiseRapidSpin", "Speed", 9f, "How fast you travel while spinning (meters per second). Walls stop you.");
            BlastoiseSpinRadius = c.Bind("BlastoiseRapidSpin", "Radius", 1.8f, "How close things must be to get hit by the spin (meters).");
            BlastoiseSpinEnemyDamage = c.Bind("BlastoiseRapidSpin", "EnemyDamage", 30, "Damage to each monster you spin into.");
            BlastoiseSpinPlayerDamage = c.Bind("BlastoiseRapidSpin", "PlayerDamage", 8, "Damage to other players you spin into when FriendlyFire is on.");
            BlastoiseSpinPropDamage = c.Bind("BlastoiseRapidSpin", "PropDamage", 160, "Damage to each breakable object you spin into.");
            BlastoiseSpinForce = c.Bind("BlastoiseRapidSpin", "KnockbackForce", 16f, "How hard the spin flings what it hits.");

            // Withdraw binds only three entries, with no damage or force keys. The key
            // DurationSeconds is stored in BlastoiseWithdrawSeconds.
            BlastoiseWithdrawCharges = c.Bind("BlastoiseWithdraw", "Charges", 1, "Max charges.");
            BlastoiseWithdrawRecharge = c.Bind("BlastoiseWithdraw", "RechargeSeconds", 50f, "Seconds for the charge to come back.");
            BlastoiseWithdrawSeconds = c.Bind("BlastoiseWithdraw", "DurationSeconds", 6f, "How long you stay in your shell: you can't move, and nothing can hurt you.");

            BlastoiseRainCharges = c.Bind("BlastoiseRainDance", "Charges", 1, "Max charges.");
            BlastoiseRainRecharge = c.Bind("BlastoiseRainDance", "RechargeSeconds", 90f, "Seconds for the charge to come back.");
            BlastoiseRainSeconds = c.Bind("BlastoiseRainDance", "DurationSeconds", 30f, "How long the rain lasts.");
            BlastoiseRainRadius = c.Bind("BlastoiseRainDance", "Radius", 14f, "How far the rain reaches from where you cast it (meters).");
            // MonsterSpeed is stored in BlastoiseRainSlow and is a fraction of normal speed: at
            // 0.6, a monster moving 5 m/s would move 3 m/s. No acceptable-value range is attached,
            // so values above 1 or below 0 are stored as given.
            BlastoiseRainSlow = c.Bind("BlastoiseRainDance", "MonsterSpeed", 0.6f, "Monsters in the rain move at this fraction of their speed.");

            // Hydro Cannon's damage keys are totals, per their descriptions. Spread over four
            // pulses, 130 enemy damage averages 32.5 per pulse, while KnockbackForce is described
            // as applying on each pulse.
            BlastoiseCannonCharges = c.Bind("BlastoiseHydroCannon", "Charges", 1, "Max charges.");
            BlastoiseCannonRecharge = c.Bind("BlastoiseHydroCannon", "RechargeSeconds", 150f, "Seconds for the charge to come back.");
            BlastoiseCannonRange = c.Bind("BlastoiseHydroCannon", "Range", 32f, "How far the jets reach (meters). Walls stop them.");
            BlastoiseCannonWidth = c.Bind("BlastoiseHydroCannon", "Width", 1.4f, "How wide each of the two jets hits (meters).");
            // The key JetSeconds is stored in BlastoiseCannonSeconds.
            BlastoiseCannonSeconds = c.Bind("BlastoiseHydroCannon", "JetSeconds", 1.5f, "How long the cannons fire. Damage is split over four pulses.");
            BlastoiseCannonEnemyDamage = c.Bind("BlastoiseHydroCannon", "EnemyDamage", 130, "Total damage to each monster the jets hit (also stuns).");
            BlastoiseCannonPlayerDamage = c.Bind("BlastoiseHydroCannon", "PlayerDamage", 30, "Total damage to other players the jets hit when FriendlyFire is on.");
            BlastoiseCannonPropDamage = c.Bind("BlastoiseHydroCannon", "PropDamage", 220, "Total damage to breakable objects the jets hit.");
            BlastoiseCannonForce = c.Bind("BlastoiseHydroCannon", "KnockbackForce", 22f, "How hard each pulse knocks things back.");
            // Defaults to true. By its description it only removes the spell from the wand's list,
            // so voice casting works either way, and setting it to false makes the spell listed.
            BlastoiseCannonSecret = c.Bind("BlastoiseHydroCannon", "Secret", true, "Hide Hydro Cannon from the wand's spell list (it still works by voice).");
        }

        /// <summary>
        /// Binds the Brook Wand entries in the same layout: name, five phrases, then one section
        /// per spell.
        /// </summary>
        static void BindBrook(ConfigFile c)
        {
            BrookWandName = c.Bind("BrookWand", "WandName", "Brook Wand", "Name shown in the shop and when holding the wand.");
            // The first alternative is a phonetic spelling, which the description presents as how
            // the spoken name is heard. Additional alternatives still go after a |.
            BrookCutPhrase = c.Bind("Incantations", "BrookYahazuGiri", "YA HA ZOO GIRI | ARROW NOTCH CUT", "Brook Wand. Say 'yahazu giri' (heard as YA HA ZOO GIRI). Separate alternatives with |. Restart the game after changing.");
            BrookSolidPhrase = c.Bind("Incantations", "BrookSoulSolid", "SOUL SOLID | FROZEN SOUL", "Brook Wand. Say 'soul solid'. Restart the game after changing.");
            BrookWalkPhrase = c.Bind("Incantations", "BrookSoulWalk", "SOUL WALK | SPIRIT WALK", "Brook Wand. Say 'soul walk'. Restart the game after changing.");
            BrookSongPhrase = c.Bind("Incantations", "BrookSoulSong", "SOUL SONG | SOUL MUSIC", "Brook Wand. Say 'soul song'. Restart the game after changing.");
            BrookConcertPhrase = c.Bind("Incantations", "BrookSoulKingConcert", "SOUL KING CONCERT | KING CONCERT", "Secret Brook Wand spell. Say 'soul king concert'. Restart the game after changing.");

            BrookCutCharges = c.Bind("BrookYahazuGiri", "Charges", 2, "Max charges.");
            BrookCutRecharge = c.Bind("BrookYahazuGiri", "RechargeSeconds", 20f, "Seconds for each used charge to come back.");
            BrookCutDistance = c.Bind("BrookYahazuGiri", "Distance", 9f, "How far you flash forward (meters; walls stop you short).");
            BrookCutWidth = c.Bind("BrookYahazuGiri", "Width", 1.3f, "How wide the cut along your path is (meters).");
            // CutDelaySeconds sets how long after you pass the cut lands, per its description.
            // With the 9 m default distance, the damage entries that follow apply to what lay
            // along that path.
            BrookCutDelay = c.Bind("BrookYahazuGiri", "CutDelaySeconds", 0.6f, "The cut only lands this long after you've passed.");
            BrookCutEnemyDamage = c.Bind("BrookYahazuGiri", "EnemyDamage", 65, "Damage to each monster you passed (also stuns).");
            BrookCutPlayerDamage = c.Bind("BrookYahazuGiri", "PlayerDamage", 20, "Damage to other players you passed when FriendlyFire is on.");
            BrookCutPropDamage = c.Bind("BrookYahazuGiri", "PropDamage", 150, "Damage to breakable objects you passed.");

            BrookSolidCharges = c.Bind("BrookSoulSolid", "Charges", 2, "Max charges.");
            BrookSolidRecharge = c.Bind("BrookSoulSolid", "RechargeSeconds", 25f, "Seconds for each used charge to come back.");
            // Soul Solid's area is a reach plus a sweep angle in degrees. At the defaults, an 80
            // degree sweep in front of you, if centred on your facing, spans 40 degrees each side
            // out to 5 m.
            BrookSolidReach = c.Bind("BrookSoulSolid", "Reach", 5f, "How far the freezing cut reaches in front of you (meters).");
            BrookSolidAngle = c.Bind("BrookSoulSolid", "Angle", 80f, "How wide the cut sweeps (degrees).");
            BrookSolidEnemyDamage = c.Bind("BrookSoulSolid", "EnemyDamage", 30, "Damage to each monster it cuts.");
            BrookSolidPlayerDamage = c.Bind("BrookSoulSolid", "PlayerDamage", 10, "Damage to other players it cuts when FriendlyFire is on.");
            BrookSolidPropDamage = c.Bind("BrookSoulSolid", "PropDamage", 60, "Damage to breakable objects it cuts.");
            BrookSolidFreezeSeconds = c.Bind("BrookSoulSolid", "FreezeSeconds", 4f, "How long monsters it cuts stay frozen stiff.");

            BrookWalkCharges = c.Bind("BrookSoulWalk", "Charges", 1, "Max charges.");
            BrookWalkRecharge = c.Bind("BrookSoulWalk", "RechargeSeconds", 50f, "Seconds for the charge to come back.");
            // At the defaults, the soul drifts 30 m in 3 s, or 10 m/s. RevealRadius measures from
            // that path, and RevealSeconds (12) outlasts the drift itself.
            BrookWalkDistance = c.Bind("BrookSoulWalk", "Distance", 30f, "How far your soul drifts the way you look, through walls (meters).");
            BrookWalkSeconds = c.Bind("BrookSoulWalk", "Seconds", 3f, "How long the drift takes. Your body stands still and empty meanwhile.");
            BrookWalkRevealRadius = c.Bind("BrookSoulWalk", "RevealRadius", 9f, "Monsters and loot this close to your soul's path are shown to you (meters).");
            BrookWalkRevealSeconds = c.Bind("BrookSoulWalk", "RevealSeconds", 12f, "How long the monsters it found stay shown to you through walls.");

            BrookSongCharges = c.Bind("BrookSoulSong", "Charges", 1, "Max charges.");
            BrookSongRecharge = c.Bind("BrookSoulSong", "RechargeSeconds", 70f, "Seconds for the charge to come back.");
            BrookSongSeconds = c.Bind("BrookSoulSong", "Seconds", 20f, "How long the music plays.");
            // By the description, who gets sped up is decided from distance when the song starts,
            // and includes the caster. A SpeedMultiplier of 1.35 turns 4 m/s into 5.4 m/s.
            BrookSongRadius = c.Bind("BrookSoulSong", "Radius", 15f, "Players within this distance of you when you start playing (you too) are sped up (meters).");
            BrookSongSpeed = c.Bind("BrookSoulSong", "SpeedMultiplier", 1.35f, "How much faster they move (1.35 = 35% faster).");

            BrookConcertCharges = c.Bind("BrookSoulKingConcert", "Charges", 1, "Max charges.");
            BrookConcertRecharge = c.Bind("BrookSoulKingConcert", "RechargeSeconds", 160f, "Seconds for the charge to come back.");
            // Soul King Concert binds no damage keys, only a radius that the description says
            // ignores walls and a sleep duration.
            BrookConcertRadius = c.Bind("BrookSoulKingConcert", "Radius", 20f, "Every monster within this distance hears it, walls or not (meters).");
            BrookConcertSleepSeconds = c.Bind("BrookSoulKingConcert", "SleepSeconds", 10f, "How long they sleep.");
            BrookConcertSecret = c.Bind("BrookSoulKingConcert", "Secret", true, "Hide Soul King Concert from the wand's spell list (it still works by voice).");
        }

        /// <summary>
        /// Binds the Byakuya Wand entries in the same layout as the other wands.
        /// </summary>
        static void BindByakuya(ConfigFile c)
        {
            ByakuyaWandName = c.Bind("ByakuyaWand", "WandName", "Byakuya Wand", "Name shown in the shop and when holding the wand.");
            ByakuyaSenbonPhrase = c.Bind("Incantations", "ByakuyaSenbonzakura", "SEN BON SAKURA | THOUSAND CHERRY BLOSSOMS", "Byakuya Wand. Say 'senbonzakura' (heard as SEN BON SAKURA). Separate alternatives with |. Restart the game after changing.");
            ByakuyaByakuraiPhrase = c.Bind("Incantations", "ByakuyaByakurai", "BEE YA KOO RAI | WHITE LIGHTNING", "Byakuya Wand. Say 'byakurai' (heard as BEE YA KOO RAI). Restart the game after changing.");
            ByakuyaSenkeiPhrase = c.Bind("Incantations", "ByakuyaSenkei", "SEN KAY | SWORD PRISON", "Byakuya Wand. Say 'senkei' (heard as SEN KAY). Restart the game after changing.");
            ByakuyaUtsusemiPhrase = c.Bind("Incantations", "ByakuyaUtsusemi", "OOT SOO SEMI | AFTER IMAGE", "Byakuya Wand. Say 'utsusemi' (heard as OOT SOO SEMI). Restart the game after changing.");
            // The key is ByakuyaKageyoshi, yet the first default alternative is the phonetic
            // 'bankai' phrase. Either alternative is listed for voice casting.
            ByakuyaKageyoshiPhrase = c.Bind("Incantations", "ByakuyaKageyoshi", "BAN KAI | KAGE YOSHI", "Secret Byakuya Wand spell. Say 'bankai' (heard as BAN KAI) or 'kageyoshi'. Restart the game after changing.");

            // Senbonzakura's damage entries apply per tick, four ticks a second per their
            // descriptions. A monster inside the cloud for the full 4.5 s would take up to 18
            // ticks, or 126 damage at the default of 7.
            ByakuyaSenbonCharges = c.Bind("ByakuyaSenbonzakura", "Charges", 1, "Max charges.");
            ByakuyaSenbonRecharge = c.Bind("ByakuyaSenbonzakura", "RechargeSeconds", 30f, "Seconds for the charge to come back.");
            ByakuyaSenbonSeconds = c.Bind("ByakuyaSenbonzakura", "Seconds", 4.5f, "How long the petal stream lasts.");
            ByakuyaSenbonRange = c.Bind("ByakuyaSenbonzakura", "Range", 22f, "How far from you the petals can follow your crosshair (meters).");
            ByakuyaSenbonSpeed = c.Bind("ByakuyaSenbonzakura", "Speed", 14f, "How fast the petal cloud chases your crosshair (meters per second).");
            ByakuyaSenbonRadius = c.Bind("ByakuyaSenbonzakura", "Radius", 1.8f, "Size of the cutting cloud (meters).");
            ByakuyaSenbonEnemyDamage = c.Bind("ByakuyaSenbonzakura", "EnemyDamage", 7, "Damage to each monster in the cloud, four times a second.");
            ByakuyaSenbonPlayerDamage = c.Bind("ByakuyaSenbonzakura", "PlayerDamage", 2, "Damage to other players in the cloud, four times a second, when FriendlyFire is on.");
            ByakuyaSenbonPropDamage = c.Bind("ByakuyaSenbonzakura", "PropDamage", 30, "Damage to objects in the cloud, four times a second.");

            // At 3, Byakurai has the most default charges in this file, each returning after 15 s.
            ByakuyaByakuraiCharges = c.Bind("ByakuyaByakurai", "Charges", 3, "Max charges.");
            ByakuyaByakuraiRecharge = c.Bind("ByakuyaByakurai", "RechargeSeconds", 15f, "Seconds for each used charge to come back.");
            ByakuyaByakuraiRange = c.Bind("ByakuyaByakurai", "Range", 30f, "How far the bolt reaches (meters; walls stop it).");
            ByakuyaByakuraiWidth = c.Bind("ByakuyaByakurai", "Width", 0.4f, "How thick the bolt is (meters). It pierces through every monster along it.");
            ByakuyaByakuraiEnemyDamage = c.Bind("ByakuyaByakurai", "EnemyDamage", 55, "Damage to each monster it pierces.");
            ByakuyaByakuraiPlayerDamage = c.Bind("ByakuyaByakurai", "PlayerDamage", 20, "Damage to other players it pierces when FriendlyFire is on.");
            ByakuyaByakuraiPropDamage = c.Bind("ByakuyaByakurai", "PropDamage", 120, "Damage to objects it pierces.");

            ByakuyaSenkeiCharges = c.Bind("ByakuyaSenkei", "Charges", 1, "Max charges.");
            // Senkei binds only enemy damage, with no player or prop keys. Its recharge
            // description adds that the charge is returned when no monster is under the crosshair.
            ByakuyaSenkeiRecharge = c.Bind("ByakuyaSenkei", "RechargeSeconds", 40f, "Seconds for the charge to come back. No monster under the crosshair gives the charge back.");
            ByakuyaSenkeiRange = c.Bind("ByakuyaSenkei", "Range", 25f, "How far away the monster can be (meters).");
            ByakuyaSenkeiSeconds = c.Bind("ByakuyaSenkei", "Seconds", 8f, "How long the ring of swords traps it.");
            ByakuyaSenkeiEnemyDamage = c.Bind("ByakuyaSenkei", "EnemyDamage", 15, "Damage as the swords close in.");
            // Swords is an int entry that, by its description, only affects how the ring looks.
            ByakuyaSenkeiSwords = c.Bind("ByakuyaSenkei", "Swords", 14, "How many swords make the ring (looks only).");

            ByakuyaUtsusemiCharges = c.Bind("ByakuyaUtsusemi", "Charges", 2, "Max charges.");
            ByakuyaUtsusemiRecharge = c.Bind("ByakuyaUtsusemi", "RechargeSeconds", 25f, "Seconds for each used charge to come back.");
            ByakuyaUtsusemiDistance = c.Bind("ByakuyaUtsusemi", "Distance", 8f, "How far you dash the way you're looking (meters; walls stop you).");
            // The key AfterimageSeconds is stored in ByakuyaUtsusemiDecoySeconds. The 6 s decoy
            // default lasts twice the 3 s HideSeconds that follows.
            ByakuyaUtsusemiDecoySeconds = c.Bind("ByakuyaUtsusemi", "AfterimageSeconds", 6f, "How long the afterimage left behind stands there drawing monsters.");
            ByakuyaUtsusemiHideSeconds = c.Bind("ByakuyaUtsusemi", "HideSeconds", 3f, "How long monsters lose track of the real you after the dash.");

            ByakuyaKageyoshiCharges = c.Bind("ByakuyaKageyoshi", "Charges", 1, "Max charges.");
            ByakuyaKageyoshiRecharge = c.Bind("ByakuyaKageyoshi", "RechargeSeconds", 150f, "Seconds for the charge to come back.");
            ByakuyaKageyoshiRadius = c.Bind("ByakuyaKageyoshi", "Radius", 10f, "Size of the petal storm around you (meters). It moves with you.");
            ByakuyaKageyoshiSeconds = c.Bind("ByakuyaKageyoshi", "Seconds", 6f, "How long the storm rages.");
            // Kageyoshi ticks twice a second for 6 s, so 12 ticks. At the default of 14, a monster
            // staying in the storm the whole time takes 168 damage.
            ByakuyaKageyoshiEnemyDamage = c.Bind("ByakuyaKageyoshi", "EnemyDamage", 14, "Damage to each monster in the storm, twice a second.");
            ByakuyaKageyoshiPlayerDamage = c.Bind("ByakuyaKageyoshi", "PlayerDamage", 3, "Damage to other players in the storm, twice a second, when FriendlyFire is on.");
            ByakuyaKageyoshiPropDamage = c.Bind("ByakuyaKageyoshi", "PropDamage", 40, "Damage to objects in the storm, twice a second.");
            ByakuyaKageyoshiSecret = c.Bind("ByakuyaKageyoshi", "Secret", true, "Hide Senbonzakura Kageyoshi from the wand's spell list (it still works by voice).");
        }

        /// <summary>
        /// Binds the Chad Wand entries in the same layout as the other wands.
        /// </summary>
        static void BindChad(ConfigFile c)
        {
            ChadWandName = c.Bind("ChadWand", "WandName", "Chad Wand", "Name shown in the shop and when holding the wand.");
            ChadDirectoPhrase = c.Bind("Incantations", "ChadElDirecto", "EL DIRECTO | DIRECT PUNCH", "Chad Wand spell. Say 'el directo'. Separate alternatives with |. Restart the game after changing.");
            // The default alternatives mix phonetic spellings with English phrases. As with the
            // other wands, changes take effect after a restart, per the description.
            ChadPunoPhrase = c.Bind("Incantations", "ChadPunoCaido", "PUNO KAI DOE | FALLING FIST", "Chad Wand spell. Say 'puno caido'. Separate alternatives with |. Restart the game after changing.");
            ChadBrazoPhrase = c.Bind("Incantations", "ChadBrazoDerecha", "BRASSO DERECHA | RIGHT ARM OF THE GIANT", "Chad Wand spell. Say 'brazo derecha'. Separate alternatives with |. Restart the game after changing.");
            ChadTossPhrase = c.Bind("Incantations", "ChadToss", "GIANT TOSS | TOSS FRIEND", "Chad Wand spell. Say 'giant toss'. Separate alternatives with |. Restart the game after changing.");
            ChadMuertePhrase = c.Bind("Incantations", "ChadLaMuerte", "LA MUERTE | DEATH PUNCH", "Secret Chad Wand spell. Say 'la muerte'. Separate alternatives with |. Restart the game after changing.");

            // El Directo is a projectile: at the defaults, 30 m at 35 m/s is about 0.86 s of
            // flight before the 1.8 m burst.
            ChadDirectoCharges = c.Bind("ChadElDirecto", "Charges", 3, "Max charges.");
            ChadDirectoRecharge = c.Bind("ChadElDirecto", "RechargeSeconds", 15f, "Seconds for each charge to come back.");
            ChadDirectoRange = c.Bind("ChadElDirecto", "Range", 30f, "How far the blast flies (meters).");
            ChadDirectoSpeed = c.Bind("ChadElDirecto", "Speed", 35f, "How fast it flies (meters per second).");
            ChadDirectoRadius = c.Bind("ChadElDirecto", "BlastRadius", 1.8f, "Size of the burst where it hits (meters).");
            ChadDirectoEnemyDamage = c.Bind("ChadElDirecto", "EnemyDamage", 70, "Damage to monsters it hits.");
            // The player damage descriptions of El Directo, Puno Caido and La Muerte state that
            // the caster is never hit.
            ChadDirectoPlayerDamage = c.Bind("ChadElDirecto", "PlayerDamage", 30, "Damage to other players it hits when FriendlyFire is on (never you).");
            ChadDirectoPropDamage = c.Bind("ChadElDirecto", "PropDamage", 120, "Damage to breakable objects it hits.");

            ChadPunoCharges = c.Bind("ChadPunoCaido", "Charges", 1, "Max charges.");
            ChadPunoRecharge = c.Bind("ChadPunoCaido", "RechargeSeconds", 35f, "Seconds for the charge to come back.");
            ChadPunoRadius = c.Bind("ChadPunoCaido", "Radius", 6f, "How far the shockwave reaches around you (meters).");
            ChadPunoStunSeconds = c.Bind("ChadPunoCaido", "StunSeconds", 3f, "How long monsters in it are stunned.");
            ChadPunoEnemyDamage = c.Bind("ChadPunoCaido", "EnemyDamage", 25, "Damage to monsters in it.");
            ChadPunoPlayerDamage = c.Bind("ChadPunoCaido", "PlayerDamage", 10, "Damage to other players in it when FriendlyFire is on (never you).");
            ChadPunoPropDamage = c.Bind("ChadPunoCaido", "PropDamage", 60, "Damage to breakable objects in it.");

            ChadBrazoCharges = c.Bind("ChadBrazoDerecha", "Charges", 1, "Max charges.");
            ChadBrazoRecharge = c.Bind("ChadBrazoDerecha", "RechargeSeconds", 40f, "Seconds for the charge to come back.");
            ChadBrazoSeconds = c.Bind("ChadBrazoDerecha", "Seconds", 8f, "How long the armored arm guards you.");
            // GuardAngle is an arc in degrees in front of you: at 140, by its description, hits
            // from the remaining 220 degrees still land.
            ChadBrazoAngle = c.Bind("ChadBrazoDerecha", "GuardAngle", 140f, "How wide the guarded arc in front of you is (degrees). Hits from outside it still land.");

            ChadTossCharges = c.Bind("ChadToss", "Charges", 1, "Max charges.");
            ChadTossRecharge = c.Bind("ChadToss", "RechargeSeconds", 30f, "Seconds for the charge to come back.");
            // Reach limits how close a teammate must be to be grabbed (5 m). Range caps how far
            // they can be thrown (30 m). These are two separate distances.
            ChadTossReach = c.Bind("ChadToss", "Reach", 5f, "How close the teammate you look at must be to be grabbed (meters).");
            ChadTossRange = c.Bind("ChadToss", "Range", 30f, "The farthest you can throw them, toward where you aim (meters). They land softly and can't be hurt in the air.");

            ChadMuerteCharges = c.Bind("ChadLaMuerte", "Charges", 1, "Max charges.");
            ChadMuerteRecharge = c.Bind("ChadLaMuerte", "RechargeSeconds", 150f, "Seconds for the charge to come back.");
            ChadMuerteRadius = c.Bind("ChadLaMuerte", "Radius", 5f, "Size of the blast in front of you (meters).");
            ChadMuerteEnemyDamage = c.Bind("ChadLaMuerte", "EnemyDamage", 160, "Damage to monsters in the blast.");
            ChadMuertePlayerDamage = c.Bind("ChadLaMuerte", "PlayerDamage", 60, "Damage to other players in the blast when FriendlyFire is on (never you).");
            // At 400, this is the highest prop damage default in this file, against 220 for Hydro
            // Cannon.
            ChadMuertePropDamage = c.Bind("ChadLaMuerte", "PropDamage", 400, "Damage to breakable objects in the blast.");
            // Like the other wands' Secret flags, this defaults to true and, by its description,
            // hides the spell only from the list.
            ChadMuerteSecret = c.Bind("ChadLaMuerte", "Secret", true, "Hide La Muerte from the wand's spell list (it still works by voice).");
        }
    }
}
