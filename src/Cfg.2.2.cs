/*
 * Registers the mod's user settings with a BepInEx ConfigFile and keeps each returned ConfigEntry
 * in a static field of the partial Cfg class. Bind is the single entry point. It binds the
 * general, Jujutsu wand, Ron wand and Harry-style spell settings itself, then calls one helper per
 * wand group in a fixed order. After that it binds the grimoire toggle and raises the stored
 * settings version. Each call passes a section, a key, a default and a description: the C# type of
 * the default fixes the entry's type, and a value already saved under that section and key takes
 * precedence over the default. Every wand's spoken phrases share the Incantations section, while
 * each spell's numbers live in a section named after the spell.
 */
using BepInEx.Configuration;

namespace JujutsuWand
{
    internal static partial class Cfg
    {
        /// <summary>
        /// Binds everything into c in one pass: first the entries assigned directly here, then
        /// every helper in the listed order, then GrimoirePages, and only after all of that the
        /// version check. The helpers take the same c, so all entries end up in one file.
        /// </summary>
        public static void Bind(ConfigFile c)
        {
            // Uses an int default of 0, so a fresh config file, or one saved before this key
            // existed, reads 0 and enters the upgrade block at the end of Bind. After that block
            // runs, the file keeps the higher number, and later loads skip it.
            SettingsVersion = c.Bind("Internal", "SettingsVersion", 0,
                "Used by the mod to update old default settings once after an update. Leave it alone.");
            // An int where -1 is a sentinel for the base wand's price and 0 means free. This Bind
            // overload attaches no acceptable-value range, so any other number is stored exactly
            // as typed.
            Price = c.Bind("General", "WandPrice", -1,
                "Gold cost of each custom wand. -1 = the same price as the game's wand it's built from; 0 = free. Everyone should use the same value.");
            // Defaulting to ShopMode.Rotation makes this entry's type the ShopMode enum, so the
            // file holds a member name rather than a number.
            InShop = c.Bind("General", "ShopStock", ShopMode.Rotation,
                "Host only. Rotation = the custom wands come and go in the shop's random stock like the game's wands. Always = always put them in the first wand slots (handy for testing).");
            TintWands = c.Bind("General", "TintWands", true,
                "Tint the custom wands so they're easy to tell apart.");
            FriendlyFire = c.Bind("General", "FriendlyFire", true,
                "Host only: the custom attack spells can hurt other players, like the game's own damaging spells.");
            SpellsBreakValuables = c.Bind("General", "SpellsBreakValuables", true,
                "Host only. Spells that break objects break valuables (loot) too. Turn off to keep loot safe from your own spells; furniture still breaks.");
            // Int default of 5, above the game's 3. No range is attached at binding, so a value
            // above the described maximum of 8 is still stored as written.
            InventorySlots = c.Bind("General", "InventorySlots", 5,
                "Inventory slots (game default is 3, max 8). Everyone in the lobby must use the same number. Keys 4 and up select the extra slots.");
            WandName = c.Bind("JujutsuWand", "WandName", "Jujutsu Wand",
                "Name shown in the shop and when holding the wand.");
            // Incantation entries share one Incantations section with every helper in this class.
            // Each key bound here must therefore differ from every key a helper binds in that
            // section, or the two would not be separate settings.
            BoogiePhrase = c.Bind("Incantations", "BoogieWoogie", "BOOGIE WOOGIE",
                "Words to say. Every word must be in the speech model's dictionary. Restart the game after changing.");
            SlicePhrase = c.Bind("Incantations", "Slice", "SLICE",
                "Words to say. Restart the game after changing.");
            RikaPhrase = c.Bind("Incantations", "ComeRika", "COME RIKA",
                "Words to say. Restart the game after changing.");
            // The key ExpectoPatronum also names this spell's tuning section further down.
            // Sections and keys are separate namespaces, so ExpectoPatronum/Charges and
            // Incantations/ExpectoPatronum do not collide. The same holds for AvadaKedavra.
            PatronusPhrase = c.Bind("Incantations", "ExpectoPatronum", "EXPECT PATRONUS",
                "'Expecto' and 'patronum' aren't in the dictionary; saying 'expecto patronum' is heard as these words.");
            StupefyPhrase = c.Bind("Incantations", "Stupefy", "STUPEFY",
                "Words to say. Restart the game after changing.");
            LumosPhrase = c.Bind("Incantations", "Lumos", "LUMOS",
                "Words to say. Restart the game after changing.");
            AvadaPhrase = c.Bind("Incantations", "AvadaKedavra", "AVADA CADAVER",
                "Secret spell. 'Kedavra' isn't in the dictionary; saying 'avada kedavra' is heard as AVADA CADAVER.");

            // Charges are ints and recharge times are floats purely because of the literal types:
            // 3 versus 10f. Changing 10f to 10 would turn the entry into a ConfigEntry<int>.
            BoogieCharges = c.Bind("BoogieWoogie", "Charges", 3, "Max charges.");
            BoogieRecharge = c.Bind("BoogieWoogie", "RechargeSeconds", 10f, "Seconds for each used charge to come back.");

            SliceCharges = c.Bind("Slice", "Charges", 10, "Max charges.");
            SliceRecharge = c.Bind("Slice", "RechargeSeconds", 2f, "Seconds for each used charge to come back.");
            SliceRange = c.Bind("Slice", "Range", 40f, "How far away the slash can land (meters).");
            SliceRadius = c.Bind("Slice", "Radius", 1.6f, "Size of the slashed area (meters).");
            // With the default 34 against the 100 health most monsters have, two slashes leave 100
            // - 68 = 32 and a third leaves -2. So three slashes kill one.
            SliceEnemyDamage = c.Bind("Slice", "EnemyDamage", 34, "Damage to monsters (most have 100 health).");
            SlicePlayerDamage = c.Bind("Slice", "PlayerDamage", 25, "Damage to other players when FriendlyFire is on.");
            // At 60 per slash, a 100-health piece of furniture survives the first hit at 40 and
            // breaks on the second.
            SlicePropDamage = c.Bind("Slice", "PropDamage", 60, "Damage to breakable furniture (most have 100 health).");
            SliceForce = c.Bind("Slice", "KnockbackForce", 6f, "Knockback applied to whatever gets slashed.");

            // Rika's group is bound in its own ComeRika section. Duration, guard radius, strike
            // interval and damage together decide how much she can do in one summon.
            RikaCharges = c.Bind("ComeRika", "Charges", 1, "Max charges.");
            RikaRecharge = c.Bind("ComeRika", "RechargeSeconds", 60f, "Seconds for the charge to come back.");
            RikaDuration = c.Bind("ComeRika", "DurationSeconds", 30f, "How long Rika stays.");
            RikaGuardRadius = c.Bind("ComeRika", "GuardRadius", 10f, "Rika attacks monsters within this distance of you (meters).");
            // At a 1.5 second interval over the 30 second default duration, Rika gets up to 30 /
            // 1.5 = 20 strikes. At 20 damage each, that is up to 400 damage if she always has a
            // target.
            RikaStrikeInterval = c.Bind("ComeRika", "StrikeIntervalSeconds", 1.5f, "Seconds between Rika's attacks.");
            RikaStrikeDamage = c.Bind("ComeRika", "StrikeDamage", 20, "Damage per Rika attack (monsters have ~100 health). Each hit also stuns.");
            RikaPropDamage = c.Bind("ComeRika", "PropDamage", 60, "Damage to breakable objects around whatever Rika claws.");
            RikaSmashesObjects = c.Bind("ComeRika", "SmashObjectsWhenNoMonsters", true,
                "With no monsters near you, Rika claws breakable furniture nearby instead (never valuables).");
            // A plain float multiplier: 1 is the described 3 metre height, so 0.5 would be about
            // 1.5 metres before any shrinking for low ceilings.
            RikaScale = c.Bind("ComeRika", "Size", 1f, "Rika's size. 1 = about 3 meters tall (she shrinks to fit under low ceilings).");

            // Ron's wand gets only a name entry, in its own RonWand section.
            RonWandName = c.Bind("RonWand", "WandName", "Ron Weasley's Wand", "Name shown in the shop and when holding the wand.");

            // The stag's settings: with an 8 second duration and a 10 second recharge, the charge
            // is one-use until the recharge completes.
            PatronusCharges = c.Bind("ExpectoPatronum", "Charges", 1, "Max charges.");
            PatronusRecharge = c.Bind("ExpectoPatronum", "RechargeSeconds", 10f, "Seconds for the charge to come back.");
            PatronusDuration = c.Bind("ExpectoPatronum", "DurationSeconds", 8f, "How long the stag stays.");
            // A radius in metres around the stag. Monsters inside 3.5 m are pushed with PushForce,
            // so raising both widens and strengthens the ward together.
            PatronusWardRadius = c.Bind("ExpectoPatronum", "WardRadius", 3.5f, "Monsters this close to the stag get knocked back and stunned (meters).");
            PatronusPushForce = c.Bind("ExpectoPatronum", "PushForce", 25f, "How hard the stag knocks monsters back.");

            StupefyCharges = c.Bind("Stupefy", "Charges", 3, "Max charges.");
            StupefyRecharge = c.Bind("Stupefy", "RechargeSeconds", 10f, "Seconds for each used charge to come back.");

            // Lumos binds a duration and a highlight radius in addition to its charge pair. The 25
            // m radius is the widest search radius among the entries bound directly in Bind.
            LumosCharges = c.Bind("Lumos", "Charges", 1, "Max charges.");
            LumosRecharge = c.Bind("Lumos", "RechargeSeconds", 20f, "Seconds for the charge to come back.");
            LumosDuration = c.Bind("Lumos", "DurationSeconds", 10f, "How long the wand light and highlights last.");
            LumosHighlightRadius = c.Bind("Lumos", "HighlightRadius", 25f, "Breakable items within this distance get highlighted (meters).");

            AvadaCharges = c.Bind("AvadaKedavra", "Charges", 1, "Max charges.");
            AvadaRecharge = c.Bind("AvadaKedavra", "RechargeSeconds", 60f, "Seconds for the charge to come back.");
            // A range in metres: at 60 it reaches farther than any other range bound in this
            // class.
            AvadaRange = c.Bind("AvadaKedavra", "Range", 60f, "How far the curse reaches (meters).");

            // Helpers run in this order, and each one assigns its own group of fields. Several of
            // them also add phrases to the shared Incantations section, so key names must stay
            // unique across all of them.
            BindDomains(c);
            BindPookachee(c);
            BindCrackwand(c);
            BindNaruto(c);
            BindBleach(c);
            BindNen(c);
            BindSasuke(c);
            BindPokeyman2(c);
            BindTransmutation(c);
            BindShadow(c);
            BindSakura(c);
            BindKakashi(c);
            BindSai(c);
            BindYamato(c);
            BindJiraiya(c);
            BindOrochimaru(c);
            BindGaara(c);
            BindDeidara(c);
            BindMegumi(c);
            BindYuta(c);
            BindJogo(c);
            BindDagon(c);
            BindIno(c);
            BindKiba(c);
            BindHashirama(c);
            BindTobirama(c);
            BindHiruzen(c);
            BindMinato(c);
            BindItachi(c);
            BindKisame(c);
            BindSasori(c);
            BindHidan(c);
            BindKakuzu(c);
            BindPain(c);
            BindKonan(c);
            BindObito(c);
            BindKillerB(c);
            BindTree(c);
            BindLook(c);
            BindLoot(c);

            // Bound after every helper as a plain bool defaulting to true. Binding cannot make
            // players use matching values, even though the description asks for that.
            GrimoirePages = c.Bind("General", "GrimoirePages", true,
                "Add a page for each custom wand to the grimoire (open it while holding the wand to see its secret spells). Everyone should use the same setting.");

            // Placed last so that an upgrade step here can read or overwrite any entry, because
            // every entry exists by now. A file at version 0, whether new or older, is moved to 1
            // exactly once.
            if (SettingsVersion.Value < 1)
            {
                // Only the version number is changed in this block. With BepInEx's default
                // save-on-set behaviour, assigning Value also writes the file, so the next load
                // reads 1.
                SettingsVersion.Value = 1;
            }
        }

        /// <summary>
        /// Binds the Naruto wand's name and phrases, plus numeric sections for its five spells. It
        /// also binds the Chidori phrase, whose description names the Sasuke wand.
        /// </summary>
        private static void BindNaruto(ConfigFile c)
        {
            NarutoWandName = c.Bind("NarutoWand", "WandName", "Naruto Wand",
                "Name shown in the shop and when holding the wand.");
            RasenganPhrase = c.Bind("Incantations", "Rasengan", "RASEN GAN",
                "Say 'rasengan' ('rasengan' isn't in the speech dictionary, so it's heard as RASEN GAN).");
            // Only the Chidori phrase is bound in this helper. No Chidori tuning section appears
            // here.
            ChidoriPhrase = c.Bind("Incantations", "Chidori", "CHEE DORY",
                "Sasuke Wand. Say 'chidori' ('chidori' isn't in the speech dictionary, so it's heard as CHEE DORY).");
            // The default joins two alternatives with a vertical bar, the separator the
            // description names. The spaces around the bar are part of the stored string.
            ShadowClonePhrase = c.Bind("Incantations", "ShadowCloneJutsu", "SHADOW CLONE JUTSU | SHADOW CLONE",
                "Say 'shadow clone jutsu'. Separate alternatives with |. Restart the game after changing.");
            // A second alternative after the bar lets another near-sounding phrase trigger the
            // same spell.
            SagePhrase = c.Bind("Incantations", "SageMode", "SAGE MODE | SAFE MODE",
                "Secret Naruto Wand spell. Say 'sage mode'. Restart the game after changing.");
            RaijinPhrase = c.Bind("Incantations", "FlyingRaijin", "FLYING RAGIN",
                "Say 'flying raijin' ('raijin' isn't in the speech dictionary; RAGIN sounds the same).");
            ReaperPhrase = c.Bind("Incantations", "ReaperDeathSeal", "REAPER DEATH SEAL",
                "Secret Naruto Wand spell. Restart the game after changing.");

            RasenganCharges = c.Bind("Rasengan", "Charges", 3, "Max charges.");
            RasenganRecharge = c.Bind("Rasengan", "RechargeSeconds", 10f, "Seconds for each used charge to come back.");
            // At the default 25 m/s, the orb needs 35 / 25 = 1.4 seconds to reach its full 35 m
            // range.
            RasenganRange = c.Bind("Rasengan", "Range", 35f, "How far the orb flies (meters).");
            RasenganSpeed = c.Bind("Rasengan", "Speed", 25f, "Orb speed (meters per second).");
            RasenganRadius = c.Bind("Rasengan", "BlastRadius", 1.8f, "Size of the blast where the orb hits (meters).");
            // At 55 damage, a 100-health monster is left at 45 after one orb and dies to the
            // second.
            RasenganEnemyDamage = c.Bind("Rasengan", "EnemyDamage", 55, "Damage to monsters. Also stuns and knocks back.");
            RasenganPlayerDamage = c.Bind("Rasengan", "PlayerDamage", 30, "Damage to other players when FriendlyFire is on (never you).");
            RasenganPropDamage = c.Bind("Rasengan", "PropDamage", 80, "Damage to breakable furniture.");

            ShadowCloneCharges = c.Bind("ShadowCloneJutsu", "Charges", 1, "Max charges.");
            ShadowCloneRecharge = c.Bind("ShadowCloneJutsu", "RechargeSeconds", 45f, "Seconds for the charge to come back.");
            // Int entry whose described 1-6 range is not attached to the binding. A value of 0 or
            // 10 would be stored as written.
            ShadowCloneCount = c.Bind("ShadowCloneJutsu", "Clones", 3, "How many clones (1-6).");
            ShadowCloneDuration = c.Bind("ShadowCloneJutsu", "DurationSeconds", 12f, "How long the clones last (each one vanishes early if it gets hit).");
            // The lure radius is measured from you or from any clone, per the description. More
            // clones spread out therefore cover more ground at the same 20 m.
            ShadowCloneAggroRadius = c.Bind("ShadowCloneJutsu", "LureRadius", 20f,
                "Monsters this close to you or a clone go after the clones instead of you (meters).");
            ShadowCloneScale = c.Bind("ShadowCloneJutsu", "CloneSize", 1f, "Size of the clones (1 = your size).");

            SageCharges = c.Bind("SageMode", "Charges", 1, "Max charges.");
            SageRecharge = c.Bind("SageMode", "RechargeSeconds", 90f, "Seconds for the charge to come back.");
            SageDuration = c.Bind("SageMode", "DurationSeconds", 30f, "How long Sage Mode lasts.");
            // 200 is twice the 100 health players are described as having in the Crackhead Healing
            // settings. Sage Mode therefore doubles a full-health player's pool while it lasts.
            SageHealth = c.Bind("SageMode", "Health", 200, "Your health is set to this (and your max health raised to it) while Sage Mode lasts. Afterwards your max goes back to normal.");
            // Secret entries are bools defaulting to true for each hidden spell bound in this
            // class: Sage Mode, Reaper Death Seal, Crack Flight, Earthquake and Kurohitsugi.
            SageSecret = c.Bind("SageMode", "Secret", true, "Hide Sage Mode from the wand's spell list (it still works by voice).");

            RaijinCharges = c.Bind("FlyingRaijin", "Charges", 2, "Max charges.");
            RaijinRecharge = c.Bind("FlyingRaijin", "RechargeSeconds", 15f, "Seconds for each used charge to come back.");
            // A teleport range in metres with two charges. Each charge recharges on its own 15
            // second timer, per the RechargeSeconds wording.
            RaijinRange = c.Bind("FlyingRaijin", "Range", 40f, "How far you can teleport (meters).");

            ReaperCharges = c.Bind("ReaperDeathSeal", "Charges", 1, "Max charges.");
            ReaperRecharge = c.Bind("ReaperDeathSeal", "RechargeSeconds", 120f, "Seconds for the charge to come back.");
            // Per the description, a miss refunds the charge. The 120 second recharge is therefore
            // only paid on a hit.
            ReaperRange = c.Bind("ReaperDeathSeal", "Range", 40f, "How far away the monster can be (meters). Missing gives the charge back.");
            ReaperSecret = c.Bind("ReaperDeathSeal", "Secret", true, "Hide Reaper Death Seal from the wand's spell list (it still works by voice).");
        }

        /// <summary>
        /// Binds the Crackwand's name, four phrases and four spell sections. Crack Flight is the
        /// secret one.
        /// </summary>
        private static void BindCrackwand(ConfigFile c)
        {
            CrackWandName = c.Bind("Crackwand", "WandName", "Crackwand",
                "Name shown in the shop and when holding the wand.");
            CrackHealPhrase = c.Bind("Incantations", "CrackheadHealing", "CRACK HEAD HEALING",
                "Say 'crackhead healing'. Restart the game after changing.");
            CrackPipePhrase = c.Bind("Incantations", "Crackpipe", "CRACK PIPE",
                "Say 'crackpipe'. Restart the game after changing.");
            CrackSpeedPhrase = c.Bind("Incantations", "Crackspeed", "CRACK SPEED",
                "Say 'crackspeed'. Restart the game after changing.");
            CrackFlightPhrase = c.Bind("Incantations", "CrackFlight", "CRACK FLIGHT",
                "Secret Crackwand spell. Restart the game after changing.");

            CrackHealCharges = c.Bind("CrackheadHealing", "Charges", 1, "Max charges.");
            CrackHealRecharge = c.Bind("CrackheadHealing", "RechargeSeconds", 30f, "Seconds for the charge to come back.");
            // At 10 health per second over the 5 second duration, one cast restores up to 10 × 5 =
            // 50 health, half of a player's 100.
            CrackHealPerSecond = c.Bind("CrackheadHealing", "HealthPerSecond", 10, "Health you get back each second (players have 100).");
            CrackHealDuration = c.Bind("CrackheadHealing", "DurationSeconds", 5f, "How long the healing lasts.");

            CrackPipeCharges = c.Bind("Crackpipe", "Charges", 2, "Max charges.");
            CrackPipeRecharge = c.Bind("Crackpipe", "RechargeSeconds", 20f, "Seconds for each used charge to come back.");
            CrackPipeRange = c.Bind("Crackpipe", "Range", 40f, "How far away the explosion can be (meters).");
            // The explosion radius of 3.5 m is the same as Fire Blast's default.
            CrackPipeRadius = c.Bind("Crackpipe", "ExplosionRadius", 3.5f, "Size of the explosion (meters).");
            // At 50 damage, two explosions kill a 100-health monster.
            CrackPipeEnemyDamage = c.Bind("Crackpipe", "EnemyDamage", 50, "Damage to monsters. Also stuns and knocks back.");
            CrackPipePlayerDamage = c.Bind("Crackpipe", "PlayerDamage", 30, "Damage to other players when FriendlyFire is on (never you).");
            CrackPipePropDamage = c.Bind("Crackpipe", "PropDamage", 80, "Damage to breakable furniture.");

            CrackSpeedCharges = c.Bind("Crackspeed", "Charges", 1, "Max charges.");
            CrackSpeedRecharge = c.Bind("Crackspeed", "RechargeSeconds", 30f, "Seconds for the charge to come back.");
            CrackSpeedDuration = c.Bind("Crackspeed", "DurationSeconds", 15f, "How long the speed boost lasts.");
            // A float multiplier: 2 doubles walking and running speed, and 1 would leave it
            // unchanged.
            CrackSpeedMultiplier = c.Bind("Crackspeed", "SpeedMultiplier", 2f, "Walking and running speed multiplier (2 = double).");

            CrackFlightCharges = c.Bind("CrackFlight", "Charges", 1, "Max charges.");
            CrackFlightRecharge = c.Bind("CrackFlight", "RechargeSeconds", 60f, "Seconds for the charge to come back.");
            // A unitless ratio rather than seconds: 2 doubles whatever flight time the Up Dog
            // spell has, and 0.5 would halve it.
            CrackFlightVsUpdog = c.Bind("CrackFlight", "DurationVsUpDog", 2f, "Flight time compared to the Up Dog spell (2 = twice as long).");
            CrackFlightSpeed = c.Bind("CrackFlight", "FlySpeed", 10f, "Flying speed (meters per second). Fly where you look; jump goes up, crouch goes down.");
            // Kept separate from FlySpeed, so vertical movement from jump or crouch runs at 6 m/s
            // while looking-direction flight runs at 10 m/s.
            CrackFlightClimb = c.Bind("CrackFlight", "ClimbSpeed", 6f, "Up/down speed while holding jump or crouch (meters per second).");
            CrackFlightSecret = c.Bind("CrackFlight", "Secret", true, "Hide Crack Flight from the wand's spell list (it still works by voice).");
        }

        /// <summary>
        /// Binds the three Jujutsu wand domain spells. Each phrase starts with DOMAIN EXPANSION,
        /// and each spell has its own section.
        /// </summary>
        private static void BindDomains(ConfigFile c)
        {
            VoidPhrase = c.Bind("Incantations", "InfiniteVoid", "DOMAIN EXPANSION INFINITE VOID",
                "Secret Jujutsu Wand spell. Restart the game after changing.");
            ShrinePhrase = c.Bind("Incantations", "MalevolentShrine", "DOMAIN EXPANSION MALEVOLENT SHRINE",
                "Secret Jujutsu Wand spell. Restart the game after changing.");
            // The default leaves out "of the", so only the key words have to be heard, as the
            // description explains.
            CoffinPhrase = c.Bind("Incantations", "CoffinOfTheIronMountain", "DOMAIN EXPANSION COFFIN IRON MOUNTAIN",
                "Secret Jujutsu Wand spell. Say 'domain expansion, coffin of the iron mountain': only these key words have to be heard, so the small words can't make it fail.");

            VoidCharges = c.Bind("InfiniteVoid", "Charges", 1, "Max charges.");
            VoidRecharge = c.Bind("InfiniteVoid", "RechargeSeconds", 120f, "Seconds for the charge to come back.");
            // A radius in metres around you. Monsters inside 15 m are frozen for FreezeSeconds,
            // which equals the other domains' 10 second duration.
            VoidRadius = c.Bind("InfiniteVoid", "Radius", 15f, "Monsters within this distance of you are frozen (meters).");
            VoidFreezeSeconds = c.Bind("InfiniteVoid", "FreezeSeconds", 10f, "How long monsters stay frozen.");

            ShrineCharges = c.Bind("MalevolentShrine", "Charges", 1, "Max charges.");
            ShrineRecharge = c.Bind("MalevolentShrine", "RechargeSeconds", 120f, "Seconds for the charge to come back.");
            ShrineDuration = c.Bind("MalevolentShrine", "DurationSeconds", 10f, "How long the domain lasts. You can't walk while it's up (you can still look around).");
            ShrineRadius = c.Bind("MalevolentShrine", "Radius", 12f, "Size of the domain around you (meters).");
            // A float, so fractional rates work. At 6 per second, the gap between slashes is 1 /
            // 6, about 0.17 seconds.
            ShrineSlashesPerSecond = c.Bind("MalevolentShrine", "SlashesPerSecond", 6f,
                "Slashes per second (6 for 10 seconds is about 60 slashes).");
            ShrineSlashRadius = c.Bind("MalevolentShrine", "SlashSize", 1.8f, "Size of each slash (meters).");
            ShrineEnemyDamage = c.Bind("MalevolentShrine", "EnemyDamage", 20, "Damage per slash to monsters (most have 100 health). Each hit also stuns.");
            ShrinePlayerDamage = c.Bind("MalevolentShrine", "PlayerDamage", 10, "Damage per slash to other players when FriendlyFire is on (never you).");
            ShrinePropDamage = c.Bind("MalevolentShrine", "PropDamage", 40, "Damage per slash to breakable furniture.");
            // A fraction from 0 to 1. At 0.6, about 6 of every 10 slashes target monsters, so of
            // the roughly 60 default slashes about 36 are aimed and 24 land at random.
            ShrineAimAtMonsters = c.Bind("MalevolentShrine", "AimAtMonsters", 0.6f,
                "Share of slashes aimed at monsters inside the domain (0 = all random, 1 = all on monsters).");

            CoffinCharges = c.Bind("CoffinOfTheIronMountain", "Charges", 1, "Max charges.");
            CoffinRecharge = c.Bind("CoffinOfTheIronMountain", "RechargeSeconds", 120f, "Seconds for the charge to come back.");
            CoffinDuration = c.Bind("CoffinOfTheIronMountain", "DurationSeconds", 10f, "How long fireballs keep raining down around you.");
            CoffinRadius = c.Bind("CoffinOfTheIronMountain", "Radius", 12f, "Fireballs land within this distance of you (meters).");
            // 2.5 per second is one fireball every 1 / 2.5 = 0.4 seconds.
            CoffinFireballsPerSecond = c.Bind("CoffinOfTheIronMountain", "FireballsPerSecond", 2.5f,
                "Fireballs per second (2.5 for 10 seconds is 25 fireballs).");
            CoffinExplosionRadius = c.Bind("CoffinOfTheIronMountain", "ExplosionRadius", 3f, "Size of each fireball's explosion (meters).");
            CoffinEnemyDamage = c.Bind("CoffinOfTheIronMountain", "EnemyDamage", 35, "Damage per explosion to monsters. Also stuns and knocks back.");
            CoffinPlayerDamage = c.Bind("CoffinOfTheIronMountain", "PlayerDamage", 20, "Damage per explosion to other players when FriendlyFire is on (never you).");
            CoffinPropDamage = c.Bind("CoffinOfTheIronMountain", "PropDamage", 60, "Damage per explosion to breakable furniture.");
            // At 0.5, the 25 default fireballs split roughly evenly, about 12 or 13 aimed at
            // monsters and the rest random.
            CoffinAimAtMonsters = c.Bind("CoffinOfTheIronMountain", "AimAtMonsters", 0.5f,
                "Share of fireballs aimed at monsters near you (0 = all random, 1 = all on monsters).");
        }

        /// <summary>
        /// Binds the Pookachee wand's name, four phrases and four spell sections. Earthquake is
        /// hidden by default through its Secret entry.
        /// </summary>
        private static void BindPookachee(ConfigFile c)
        {
            PokeWandName = c.Bind("Pookachee", "WandName", "Pookachee",
                "Name shown in the shop and when holding the wand.");
            ThunderPhrase = c.Bind("Incantations", "Thunderbolt", "THUNDERBOLT",
                "Words to say. Restart the game after changing.");
            FireBlastPhrase = c.Bind("Incantations", "FireBlast", "FIRE BLAST",
                "Words to say. Restart the game after changing.");
            HyperBeamPhrase = c.Bind("Incantations", "HyperBeam", "HYPER BEAM",
                "Words to say. Restart the game after changing.");
            QuakePhrase = c.Bind("Incantations", "Earthquake", "EARTHQUAKE",
                "Words to say. Restart the game after changing.");

            ThunderCharges = c.Bind("Thunderbolt", "Charges", 2, "Max charges.");
            ThunderRecharge = c.Bind("Thunderbolt", "RechargeSeconds", 20f, "Seconds for each used charge to come back.");
            ThunderRange = c.Bind("Thunderbolt", "Range", 45f, "How far the bolt reaches (meters).");
            // At 40 damage, a 100-health monster survives two bolts (40, then 80) and dies to the
            // third.
            ThunderEnemyDamage = c.Bind("Thunderbolt", "EnemyDamage", 40, "Damage to monsters (most have 100 health). Also stuns.");
            ThunderPlayerDamage = c.Bind("Thunderbolt", "PlayerDamage", 30, "Damage to other players when FriendlyFire is on.");
            ThunderPropDamage = c.Bind("Thunderbolt", "PropDamage", 60, "Damage to breakable furniture.");

            FireBlastCharges = c.Bind("FireBlast", "Charges", 1, "Max charges.");
            FireBlastRecharge = c.Bind("FireBlast", "RechargeSeconds", 20f, "Seconds for the charge to come back.");
            FireBlastRange = c.Bind("FireBlast", "Range", 50f, "How far the fireball flies (meters).");
            // At 28 m/s, the fireball covers its 50 m range in 50 / 28, about 1.8 seconds.
            FireBlastSpeed = c.Bind("FireBlast", "Speed", 28f, "Fireball speed (meters per second).");
            FireBlastRadius = c.Bind("FireBlast", "ExplosionRadius", 3.5f, "Size of the explosion where the fireball lands (meters).");
            FireBlastEnemyDamage = c.Bind("FireBlast", "EnemyDamage", 60, "Damage to monsters caught in the explosion. Also stuns and knocks back.");
            FireBlastPlayerDamage = c.Bind("FireBlast", "PlayerDamage", 35, "Damage to other players caught in the explosion when FriendlyFire is on (never you).");
            FireBlastPropDamage = c.Bind("FireBlast", "PropDamage", 100, "Damage to breakable furniture caught in the explosion.");

            HyperBeamCharges = c.Bind("HyperBeam", "Charges", 1, "Max charges.");
            HyperBeamRecharge = c.Bind("HyperBeam", "RechargeSeconds", 30f, "Seconds for the charge to come back.");
            // The beam's damage entries below are per second. The total dealt depends on this
            // duration and on how long a target stays in the beam.
            HyperBeamDuration = c.Bind("HyperBeam", "DurationSeconds", 3f, "How long the beam fires (you can't walk while it does, but you can aim).");
            HyperBeamRange = c.Bind("HyperBeam", "Range", 40f, "How far the beam reaches (meters).");
            // Over the 3 second default beam, a monster held in it takes up to 60 × 3 = 180, a
            // player 40 × 3 = 120, and furniture 120 × 3 = 360.
            HyperBeamEnemyDps = c.Bind("HyperBeam", "EnemyDamagePerSecond", 60, "Damage per second to a monster in the beam.");
            HyperBeamPlayerDps = c.Bind("HyperBeam", "PlayerDamagePerSecond", 40, "Damage per second to a player in the beam when FriendlyFire is on.");
            HyperBeamPropDps = c.Bind("HyperBeam", "PropDamagePerSecond", 120, "Damage per second to breakable furniture in the beam.");

            QuakeCharges = c.Bind("Earthquake", "Charges", 1, "Max charges.");
            QuakeRecharge = c.Bind("Earthquake", "RechargeSeconds", 40f, "Seconds for the charge to come back.");
            // A radius around you in metres, with no range or aim entry, so the hit area follows
            // your position rather than your crosshair.
            QuakeRadius = c.Bind("Earthquake", "Radius", 8f, "Everything within this distance of you gets hit (meters).");
            QuakeEnemyDamage = c.Bind("Earthquake", "EnemyDamage", 35, "Damage to monsters. Also stuns and knocks back.");
            QuakePlayerDamage = c.Bind("Earthquake", "PlayerDamage", 15, "Damage to other players when FriendlyFire is on.");
            QuakePropDamage = c.Bind("Earthquake", "PropDamage", 60, "Damage to breakable furniture.");
            QuakeSecret = c.Bind("Earthquake", "Secret", true,
                "Hide Earthquake from the wand's spell list, like the other wands' secret spells (it still works by voice).");
        }

        /// <summary>
        /// Binds the Bleach wand's name, four phrases and four spell sections. Kurohitsugi is
        /// hidden by default.
        /// </summary>
        private static void BindBleach(ConfigFile c)
        {
            BleachWandName = c.Bind("BleachWand", "WandName", "Bleach Wand",
                "Name shown in the shop and when holding the wand.");
            // The default is the dictionary spelling for "roar, zabimaru". Alternatives can be
            // added after a vertical bar.
            ZabimaruPhrase = c.Bind("Incantations", "RoarZabimaru", "ROAR ZA BEE MARU",
                "Say 'roar, zabimaru' ('zabimaru' isn't in the speech dictionary, so it's heard as ZA BEE MARU). Separate alternatives with |. Restart the game after changing.");
            FlashStepPhrase = c.Bind("Incantations", "FlashStep", "FLASH STEP",
                "Say 'flash step'. Restart the game after changing.");
            GetsugaPhrase = c.Bind("Incantations", "GetsugaTensho", "GET SUGA TEN SHOW",
                "Say 'getsuga tensho' (heard as GET SUGA TEN SHOW). Restart the game after changing.");
            // The default holds two alternatives split by a vertical bar, so either the heard
            // spelling or the English phrase can trigger the spell.
            KurohitsugiPhrase = c.Bind("Incantations", "Kurohitsugi", "KURO HITS GHEE | BLACK COFFIN",
                "Secret Bleach Wand spell. Say 'kurohitsugi' (heard as KURO HITS GHEE) or 'black coffin'. Separate alternatives with |. Restart the game after changing.");

            ZabimaruCharges = c.Bind("RoarZabimaru", "Charges", 3, "Max charges.");
            ZabimaruRecharge = c.Bind("RoarZabimaru", "RechargeSeconds", 8f, "Seconds for each used charge to come back.");
            ZabimaruReach = c.Bind("RoarZabimaru", "Reach", 6.5f, "How far the extended blade reaches (meters).");
            // An angle in degrees: the default 150 covers less than half of the full 360 around
            // you.
            ZabimaruArc = c.Bind("RoarZabimaru", "ArcDegrees", 150f, "How wide the sweep in front of you is (degrees).");
            ZabimaruEnemyDamage = c.Bind("RoarZabimaru", "EnemyDamage", 45,
                "Damage to each monster the blade passes through (most have 100 health). Also stuns.");
            ZabimaruPlayerDamage = c.Bind("RoarZabimaru", "PlayerDamage", 25, "Damage to other players when FriendlyFire is on (never you).");
            ZabimaruPropDamage = c.Bind("RoarZabimaru", "PropDamage", 80, "Damage to breakable objects.");
            ZabimaruForce = c.Bind("RoarZabimaru", "KnockbackForce", 10f, "Knockback applied to whatever gets hit.");

            FlashStepCharges = c.Bind("FlashStep", "Charges", 3, "Max charges.");
            FlashStepRecharge = c.Bind("FlashStep", "RechargeSeconds", 6f, "Seconds for each used charge to come back.");
            // At 5 m per dash and 3 charges, up to 15 m can be covered before the charges run out.
            FlashStepDistance = c.Bind("FlashStep", "Distance", 5f, "How far forward you dash (meters). Walls stop you early.");

            GetsugaCharges = c.Bind("GetsugaTensho", "Charges", 2, "Max charges.");
            GetsugaRecharge = c.Bind("GetsugaTensho", "RechargeSeconds", 15f, "Seconds for each used charge to come back.");
            GetsugaRange = c.Bind("GetsugaTensho", "Range", 35f, "How far the crescent flies before it fades (walls stop it sooner).");
            // At 24 m/s, the crescent needs 35 / 24, about 1.46 seconds, to reach its full range
            // if no wall stops it.
            GetsugaSpeed = c.Bind("GetsugaTensho", "Speed", 24f, "Crescent speed (meters per second).");
            // A width in metres: at 4.5, the crescent sweeps a band far wider than Slice's 1.6 m
            // radius.
            GetsugaWidth = c.Bind("GetsugaTensho", "Width", 4.5f, "Width of the crescent (meters). Everything it passes through gets hit.");
            // At 70 damage, a 100-health monster is left at 30 after one crescent and dies to the
            // second.
            GetsugaEnemyDamage = c.Bind("GetsugaTensho", "EnemyDamage", 70, "Damage to every monster it passes through. Also stuns and knocks back.");
            GetsugaPlayerDamage = c.Bind("GetsugaTensho", "PlayerDamage", 35, "Damage to other players when FriendlyFire is on (never you).");
            GetsugaPropDamage = c.Bind("GetsugaTensho", "PropDamage", 120, "Damage to breakable objects.");

            KurohitsugiCharges = c.Bind("Kurohitsugi", "Charges", 1, "Max charges.");
            KurohitsugiRecharge = c.Bind("Kurohitsugi", "RechargeSeconds", 90f, "Seconds for the charge to come back.");
            KurohitsugiRange = c.Bind("Kurohitsugi", "Range", 40f,
                "How far away the coffin can form (meters). It forms around the monster under your crosshair, or where you aim.");
            // At the default width of 3.5 m, the coffin is about 3.5 × 1.4 = 4.9 m tall when the
            // ceiling allows.
            KurohitsugiSize = c.Bind("Kurohitsugi", "Size", 3.5f, "Width of the coffin (meters). It's about 1.4 times as tall, if the ceiling allows.");
            // 400 is four times the 100 health most monsters have, so one crush is meant to kill
            // outright.
            KurohitsugiEnemyDamage = c.Bind("Kurohitsugi", "EnemyDamage", 400, "Damage to every monster inside when it crushes (enough to kill almost anything).");
            KurohitsugiPlayerDamage = c.Bind("Kurohitsugi", "PlayerDamage", 60, "Damage to other players inside when FriendlyFire is on (never you).");
            KurohitsugiPropDamage = c.Bind("Kurohitsugi", "PropDamage", 300, "Damage to breakable objects inside.");
            // Like the other Secret entries, this only controls listing, so the spell still fires
            // by voice when it is true.
            KurohitsugiSecret = c.Bind("Kurohitsugi", "Secret", true,
                "Hide Kurohitsugi from the wand's spell list (it still works by voice).");
        }
    }
}
