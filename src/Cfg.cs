/*
 * Registers every user setting of the mod with a BepInEx ConfigFile and keeps each returned entry
 * in a static field of Cfg, which the rest of the mod reads through Value. Bind is the single
 * entry point. It binds the core settings and the Jujutsu and Ron wand spells itself, then passes
 * the same ConfigFile to one helper per wand or feature. Each helper binds its own wand name,
 * incantation phrases and per-spell tuning. SettingsVersion is bound first and raised to
 * CurrentSettingsVersion only after every helper returns, so each Upgrade and UpgradeInt call made
 * along the way runs while the previously stored version is still in place.
 */
using BepInEx.Configuration;

namespace JujutsuWand
{
    internal static partial class Cfg
    {
        /// <summary>
        /// Must run with the game's config file before any Cfg entry field is read, since each of
        /// those fields stays null until its Bind call here assigns it. The generic Bind infers
        /// each entry's type from its default, so 0 and -1 give int entries, 10f gives float, true
        /// gives bool, and string and enum defaults give string and enum entries.
        /// </summary>
        public static void Bind(BepInEx.Configuration.ConfigFile c)
        {
            // Bound before anything else with a default of 0. A config file that has never held
            // this key therefore reads as version 0, which is lower than CurrentSettingsVersion,
            // and the check at the end of Bind relies on that.
            SettingsVersion = c.Bind("Internal", "SettingsVersion", 0,
                "Used by the mod to update old default settings once after an update. Leave it alone.");
            // An int entry because its description gives -1 and 0 their own meanings. Any other
            // value is a plain gold amount.
            Price = c.Bind("General", "WandPrice", -1,
                "Gold cost of each custom wand. -1 = the same price as the game's wand it's built from; 0 = free. Everyone should use the same value.");
            // The enum default makes this a ShopMode entry, so the config file holds one of
            // ShopMode's member names rather than a number.
            InShop = c.Bind("General", "ShopStock", ShopMode.Rotation,
                "Host only. Rotation = the custom wands come and go in the shop's random stock like the game's wands. Always = always put them in the first wand slots (handy for testing).");
            TintWands = c.Bind("General", "TintWands", true, "Tint the custom wands so they're easy to tell apart.");
            FriendlyFire = c.Bind("General", "FriendlyFire", true,
                "Host only: the custom attack spells can hurt other players, like the game's own damaging spells.");
            SpellsBreakValuables = c.Bind("General", "SpellsBreakValuables", true,
                "Host only. Spells that break objects break valuables (loot) too. Turn off to keep loot safe from your own spells; furniture still breaks.");
            PocketEnabled = c.Bind("PocketPotion", "Enabled", true,
                "Sell the Potion of Deep Pockets in the shop, on a shelf spot of its own (no wand or other item loses its place). Drinking it gives you one more inventory slot for the rest of the run. Everyone in the lobby should use the same setting. Restart the game after changing.");
            PocketName = c.Bind("PocketPotion", "Name", "Potion of Deep Pockets", "Name shown in the shop and when holding it.");
            PocketPrice = c.Bind("PocketPotion", "Price", -1,
                "Gold it costs. -1 = twice the price of the game's double-jump potion it's built from. Everyone should use the same value.");
            PocketMaxSlots = c.Bind("PocketPotion", "MaxSlots", 20,
                "The most inventory slots anyone can reach by drinking them (InventorySlots up to 20). With the most already, the potion can't be drunk and stays full.");
            // UpgradeInt receives the bound PocketMaxSlots entry, so it has to come after the Bind
            // call that assigns the field. The default of 20 matches the InventorySlots ceiling
            // that both descriptions give.
            UpgradeInt(PocketMaxSlots, 6, 8);
            // The three offsets default to 0f, which means no nudge on any axis. Each axis is its
            // own float entry, so one can change without touching the others.
            PocketOffsetX = c.Bind("PocketPotion", "ShelfOffsetX", 0f,
                "Nudges the potion's shelf spot (meters, world X), if it ends up somewhere awkward. Everyone should use the same values.");
            PocketOffsetY = c.Bind("PocketPotion", "ShelfOffsetY", 0f,
                "Nudges the potion's shelf spot up or down (meters). Everyone should use the same values.");
            PocketOffsetZ = c.Bind("PocketPotion", "ShelfOffsetZ", 0f,
                "Nudges the potion's shelf spot (meters, world Z). Everyone should use the same values.");
            // Example from the description: keys 4 to 9 and 0 cover slots 4 to 10. At the default
            // of 5 slots, only keys 4 and 5 add anything, and scrolling is needed only when the
            // value is above 10.
            InventorySlots = c.Bind("General", "InventorySlots", 5,
                "Inventory slots (game default is 3, max 20). Everyone in the lobby must use the same number. Keys 4 to 9 and 0 select slots 4 to 10; scroll for the rest. A long inventory bar is shrunk to fit the screen.");
            WandName = c.Bind("JujutsuWand", "WandName", "Jujutsu Wand", "Name shown in the shop and when holding the wand.");
            // Every phrase lives in the shared Incantations section, and an entry is identified by
            // section plus key, so each new phrase needs a key of its own there. The tuning for
            // each spell goes in a section named after that spell.
            BoogiePhrase = c.Bind("Incantations", "BoogieWoogie", "BOOGIE WOOGIE",
                "Words to say. Every word must be in the speech model's dictionary. Restart the game after changing.");
            SlicePhrase = c.Bind("Incantations", "Slice", "SLICE", "Words to say. Restart the game after changing.");
            RikaPhrase = c.Bind("Incantations", "ComeRika", "COME RIKA", "Words to say. Restart the game after changing.");
            PatronusPhrase = c.Bind("Incantations", "ExpectoPatronum", "EXPECT PATRONUS",
                "'Expecto' and 'patronum' aren't in the dictionary; saying 'expecto patronum' is heard as these words.");
            StupefyPhrase = c.Bind("Incantations", "Stupefy", "STUPEFY", "Words to say. Restart the game after changing.");
            LumosPhrase = c.Bind("Incantations", "Lumos", "LUMOS", "Words to say. Restart the game after changing.");
            AvadaPhrase = c.Bind("Incantations", "AvadaKedavra", "AVADA CADAVER",
                "Secret spell. 'Kedavra' isn't in the dictionary; saying 'avada kedavra' is heard as AVADA CADAVER.");

            // Each spell gets a Charges int and a RechargeSeconds float. The same key names repeat
            // in every spell section, which works because the section is part of each entry's
            // identity.
            BoogieCharges = c.Bind("BoogieWoogie", "Charges", 3, "Max charges.");
            BoogieRecharge = c.Bind("BoogieWoogie", "RechargeSeconds", 10f, "Seconds for each used charge to come back.");
            SliceCharges = c.Bind("Slice", "Charges", 10, "Max charges.");
            SliceRecharge = c.Bind("Slice", "RechargeSeconds", 2f, "Seconds for each used charge to come back.");
            SliceRange = c.Bind("Slice", "Range", 40f, "How far away the slash can land (meters).");
            SliceRadius = c.Bind("Slice", "Radius", 1.6f, "Size of the slashed area (meters).");
            // At the default of 34 against a 100-health monster, three slashes are needed (3 × 34
            // = 102). The ten default charges cover that with room to spare.
            SliceEnemyDamage = c.Bind("Slice", "EnemyDamage", 34, "Damage to monsters (most have 100 health).");
            SlicePlayerDamage = c.Bind("Slice", "PlayerDamage", 25, "Damage to other players when FriendlyFire is on.");
            // At 60 against the 100 health most furniture has, two slashes break a typical piece
            // (2 × 60 = 120).
            SlicePropDamage = c.Bind("Slice", "PropDamage", 60, "Damage to breakable furniture (most have 100 health).");
            SliceForce = c.Bind("Slice", "KnockbackForce", 6f, "Knockback applied to whatever gets slashed.");

            RikaCharges = c.Bind("ComeRika", "Charges", 1, "Max charges.");
            RikaRecharge = c.Bind("ComeRika", "RechargeSeconds", 60f, "Seconds for the charge to come back.");
            RikaDuration = c.Bind("ComeRika", "DurationSeconds", 30f, "How long Rika stays.");
            RikaGuardRadius = c.Bind("ComeRika", "GuardRadius", 10f, "Rika attacks monsters within this distance of you (meters).");
            // With the defaults, one strike every 1.5 seconds over a 30-second stay gives about 30
            // / 1.5 = 20 strikes. At 20 damage each, that is roughly 400 damage.
            RikaStrikeInterval = c.Bind("ComeRika", "StrikeIntervalSeconds", 1.5f, "Seconds between Rika's attacks.");
            RikaStrikeDamage = c.Bind("ComeRika", "StrikeDamage", 20, "Damage per Rika attack (monsters have ~100 health). Each hit also stuns.");
            RikaPropDamage = c.Bind("ComeRika", "PropDamage", 60, "Damage to breakable objects around whatever Rika claws.");
            RikaSmashesObjects = c.Bind("ComeRika", "SmashObjectsWhenNoMonsters", true,
                "With no monsters near you, Rika claws breakable furniture nearby instead (never valuables).");
            RikaScale = c.Bind("ComeRika", "Size", 1f, "Rika's size. 1 = about 3 meters tall (she shrinks to fit under low ceilings).");

            RonWandName = c.Bind("RonWand", "WandName", "Potter Wand", "Name shown in the shop and when holding the wand.");
            // Upgrade is handed the RonWandName entry together with version 4 and a name string,
            // so it must follow the Bind call that assigns the field. The current default for the
            // entry is Potter Wand.
            Upgrade(RonWandName, 4, "Ron Weasley's Wand");
            PatronusCharges = c.Bind("ExpectoPatronum", "Charges", 1, "Max charges.");
            PatronusRecharge = c.Bind("ExpectoPatronum", "RechargeSeconds", 10f, "Seconds for the charge to come back.");
            PatronusDuration = c.Bind("ExpectoPatronum", "DurationSeconds", 8f, "How long the stag stays.");
            PatronusWardRadius = c.Bind("ExpectoPatronum", "WardRadius", 3.5f, "Monsters this close to the stag get knocked back and stunned (meters).");
            PatronusPushForce = c.Bind("ExpectoPatronum", "PushForce", 25f, "How hard the stag knocks monsters back.");
            StupefyCharges = c.Bind("Stupefy", "Charges", 3, "Max charges.");
            StupefyRecharge = c.Bind("Stupefy", "RechargeSeconds", 10f, "Seconds for each used charge to come back.");
            LumosCharges = c.Bind("Lumos", "Charges", 1, "Max charges.");
            LumosRecharge = c.Bind("Lumos", "RechargeSeconds", 20f, "Seconds for the charge to come back.");
            LumosDuration = c.Bind("Lumos", "DurationSeconds", 10f, "How long the wand light and highlights last.");
            LumosHighlightRadius = c.Bind("Lumos", "HighlightRadius", 25f, "Breakable items within this distance get highlighted (meters).");
            AvadaCharges = c.Bind("AvadaKedavra", "Charges", 1, "Max charges.");
            AvadaRecharge = c.Bind("AvadaKedavra", "RechargeSeconds", 60f, "Seconds for the charge to come back.");
            AvadaRange = c.Bind("AvadaKedavra", "Range", 60f, "How far the curse reaches (meters).");

            // Each helper receives the same ConfigFile and assigns its own group of Cfg fields.
            // All of them return before the version check at the end of Bind, so any Upgrade call
            // inside a helper also sees the old stored SettingsVersion.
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
            BindGojo(c);
            BindChoso(c);
            BindSukuna(c);
            BindGeto(c);
            BindMahito(c);
            BindHanami(c);
            BindNaoya(c);
            BindShikamaru(c);
            BindMadara(c);
            BindKarin(c);
            BindZetsu(c);
            BindNameless(c);
            BindBellatrix(c);
            BindMalfoy(c);
            BindMahitoTeammates(c);
            BindKakashiDimension(c);
            BindSeries(c);
            BindCharizard(c);
            BindGengar(c);
            BindLucario(c);
            BindGyarados(c);
            BindAlakazam(c);
            BindSnorlax(c);
            BindMewtwo(c);
            BindGardevoir(c);
            BindJolteon(c);
            BindBlastoise(c);
            BindVenusaur(c);
            BindDragonite(c);
            BindGarchomp(c);
            BindDitto(c);
            BindEevee(c);
            BindMachamp(c);
            BindAbsol(c);
            BindLugia(c);
            BindByakuya(c);
            BindToshiro(c);
            BindRukia(c);
            BindKenpachi(c);
            BindAizen(c);
            BindYoruichi(c);
            BindUrahara(c);
            BindUryu(c);
            BindOrihime(c);
            BindChad(c);
            BindGrimmjow(c);
            BindUlquiorra(c);
            BindStarrk(c);
            BindGin(c);
            BindShinji(c);
            BindMayuri(c);
            BindAsta(c);
            BindYuno(c);
            BindNoelle(c);
            BindYami(c);
            BindMereoleona(c);
            BindVanessa(c);
            BindCharmy(c);
            BindLuck(c);
            BindFinral(c);
            BindGauche(c);
            BindJulius(c);
            BindMimosa(c);
            BindZora(c);
            BindSecre(c);
            BindHermione(c);
            BindRonBroken(c);
            BindDumbledore(c);
            BindSnape(c);
            BindTanjiro(c);
            BindZenitsu(c);
            BindInosuke(c);
            BindNezuko(c);
            BindRengoku(c);
            BindShinobu(c);
            BindGiyu(c);
            BindTengen(c);
            BindMuichiro(c);
            BindAkaza(c);
            BindLuffy(c);
            BindZoro(c);
            BindSanji(c);
            BindNami(c);
            BindUsopp(c);
            BindChopper(c);
            BindRobin(c);
            BindAce(c);
            BindLaw(c);
            BindBrook(c);
            BindDeku(c);
            BindBakugo(c);
            BindTodoroki(c);
            BindUraraka(c);
            BindTokoyami(c);
            BindKirishima(c);
            BindEraserhead(c);
            BindAllMight(c);
            BindHawks(c);
            BindShigaraki(c);
            BindGoku(c);
            BindVegeta(c);
            BindPiccolo(c);
            BindGohan(c);
            BindFrieza(c);
            BindKrillin(c);
            BindGon(c);
            BindKurapika(c);
            BindEdward(c);
            BindRoy(c);
            BindDenji(c);
            BindPower(c);
            BindNatsu(c);
            BindGray(c);
            BindMob(c);
            BindEren(c);
            BindJinwoo(c);
            BindSaitama(c);
            BindNarutoSecrets(c);
            BindSecretFlies(c);
            BindSecretReverses(c);

            BindTree(c);
            BindLook(c);
            BindLoot(c);
            // A General key, so BepInEx stores it in the General section alongside WandPrice and
            // the other general options, however late in Bind it is bound.
            GrimoirePages = c.Bind("General", "GrimoirePages", true,
                "Add a page for each custom wand to the grimoire (open it while holding the wand to see its secret spells). Everyone should use the same setting.");

            // Uses < so a stored version equal to or above CurrentSettingsVersion is left
            // untouched. A fresh file reads 0 and is raised; a file already at the current version
            // is not reassigned. Raising the version only here, after all binding and Upgrade
            // calls, is what lets those calls see the number from before this run.
            if (SettingsVersion.Value < CurrentSettingsVersion)
            {
                // Assigning Value updates the entry in the ConfigFile, so on the next launch this
                // comparison finds the current version and skips the assignment.
                SettingsVersion.Value = CurrentSettingsVersion;
            }
        }

        /// <summary>
        /// Binds the Naruto Wand name, six incantation phrases, and tuning for Rasengan, Shadow
        /// Clone, Sage Mode, Flying Raijin, Reaper Death Seal and the touch Chidori.
        /// </summary>
        private static void BindNaruto(BepInEx.Configuration.ConfigFile c)
        {
            // Each wand helper starts with a WandName key in a section named for that wand, so two
            // wands never share a name entry.
            NarutoWandName = c.Bind("NarutoWand", "WandName", "Naruto Wand", "Name shown in the shop and when holding the wand.");
            // The default holds eight alternatives joined by |, and each one is a pair of
            // dictionary words standing in for the spoken word.
            RasenganPhrase = c.Bind("Incantations", "Rasengan",
                "RASEN GAN | RASEN GAHN | RASEN GON | ROSSEN GAN | ROSSEN GAHN | ROSSEN GON | ROSSEN GUN | RASEN GUN",
                "Say 'rasengan' ('rasengan' isn't in the speech dictionary). The end can sound like 'began' (GAN) or 'gone' (GAHN, GON), and the start like 'raisin' or 'rah' (ROSSEN), so all of those work. Separate alternatives with |. Restart the game after changing.");
            // Three Upgrade calls act on the same RasenganPhrase entry in turn, with versions
            // CurrentSettingsVersion, 2 and 7. Their phrase lists are the first six, the first one
            // and the first five alternatives of the current default. All three run before the
            // version bump in Bind.
            Upgrade(RasenganPhrase, CurrentSettingsVersion, "RASEN GAN | RASEN GAHN | RASEN GON | ROSSEN GAN | ROSSEN GAHN | ROSSEN GON");
            Upgrade(RasenganPhrase, 2, "RASEN GAN");
            Upgrade(RasenganPhrase, 7, "RASEN GAN | RASEN GAHN | RASEN GON | ROSSEN GAN | ROSSEN GAHN");
            ChidoriPhrase = c.Bind("Incantations", "Chidori", "CHEE DORY",
                "Sasuke Wand. Say 'chidori' ('chidori' isn't in the speech dictionary, so it's heard as CHEE DORY).");
            // Two alternatives: the second is the first with JUTSU dropped.
            ShadowClonePhrase = c.Bind("Incantations", "ShadowCloneJutsu", "SHADOW CLONE JUTSU | SHADOW CLONE",
                "Say 'shadow clone jutsu'. Separate alternatives with |. Restart the game after changing.");
            SagePhrase = c.Bind("Incantations", "SageMode", "SAGE MODE | SAFE MODE", "Secret Naruto Wand spell. Say 'sage mode'. Restart the game after changing.");
            RaijinPhrase = c.Bind("Incantations", "FlyingRaijin", "FLYING RAGIN",
                "Say 'flying raijin' ('raijin' isn't in the speech dictionary; RAGIN sounds the same).");
            ReaperPhrase = c.Bind("Incantations", "ReaperDeathSeal", "REAPER DEATH SEAL", "Secret Naruto Wand spell. Restart the game after changing.");

            RasenganCharges = c.Bind("Rasengan", "Charges", 3, "Max charges.");
            RasenganRecharge = c.Bind("Rasengan", "RechargeSeconds", 10f, "Seconds for each used charge to come back.");
            RasenganRange = c.Bind("Rasengan", "Range", 35f, "How far the orb flies (meters).");
            // At the default 25 m/s the orb covers its 35 m range in 1.4 seconds (35 / 25).
            RasenganSpeed = c.Bind("Rasengan", "Speed", 25f, "Orb speed (meters per second).");
            RasenganRadius = c.Bind("Rasengan", "BlastRadius", 1.8f, "Size of the blast where the orb hits (meters).");
            // At 55 per hit against a 100-health monster, two orbs are needed (110), and the three
            // default charges allow that with one to spare.
            RasenganEnemyDamage = c.Bind("Rasengan", "EnemyDamage", 55, "Damage to monsters. Also stuns and knocks back.");
            RasenganPlayerDamage = c.Bind("Rasengan", "PlayerDamage", 30, "Damage to other players when FriendlyFire is on (never you).");
            RasenganPropDamage = c.Bind("Rasengan", "PropDamage", 80, "Damage to breakable furniture.");

            ShadowCloneCharges = c.Bind("ShadowCloneJutsu", "Charges", 1, "Max charges.");
            ShadowCloneRecharge = c.Bind("ShadowCloneJutsu", "RechargeSeconds", 45f, "Seconds for the charge to come back.");
            // No AcceptableValueRange is passed to Bind, so the entry accepts any integer the file
            // holds, not only 1 to 6. The same holds for the 1-60 range given for ChidoriDuration.
            ShadowCloneCount = c.Bind("ShadowCloneJutsu", "Clones", 3, "How many clones (1-6).");
            ShadowCloneDuration = c.Bind("ShadowCloneJutsu", "DurationSeconds", 12f,
                "How long the clones last (each one vanishes early if it gets hit).");
            ShadowCloneAggroRadius = c.Bind("ShadowCloneJutsu", "LureRadius", 20f,
                "Monsters this close to you or a clone go after the clones instead of you (meters).");
            ShadowCloneScale = c.Bind("ShadowCloneJutsu", "CloneSize", 1f, "Size of the clones (1 = your size).");

            SageCharges = c.Bind("SageMode", "Charges", 1, "Max charges.");
            SageRecharge = c.Bind("SageMode", "RechargeSeconds", 90f, "Seconds for the charge to come back.");
            SageDuration = c.Bind("SageMode", "DurationSeconds", 30f, "How long Sage Mode lasts.");
            // The default of 200 is twice the 100 health that the Crackwand healing description
            // gives players.
            SageHealth = c.Bind("SageMode", "Health", 200, "Your health is set to this (and your max health raised to it) while Sage Mode lasts. Afterwards your max goes back to normal.");
            // Each Secret flag is a separate bool defaulting to true. The matching phrase is bound
            // either way, so the flag plays no part in binding the incantation.
            SageSecret = c.Bind("SageMode", "Secret", true,
                "Hide Sage Mode from the wand's spell list (it still works by voice).");

            RaijinCharges = c.Bind("FlyingRaijin", "Charges", 2, "Max charges.");
            RaijinRecharge = c.Bind("FlyingRaijin", "RechargeSeconds", 15f, "Seconds for each used charge to come back.");
            // Raijin and Reaper both default to 40 m, but each has its own entry, so changing one
            // range leaves the other as it is.
            RaijinRange = c.Bind("FlyingRaijin", "Range", 40f, "How far you can teleport (meters).");

            ReaperCharges = c.Bind("ReaperDeathSeal", "Charges", 1, "Max charges.");
            ReaperRecharge = c.Bind("ReaperDeathSeal", "RechargeSeconds", 120f, "Seconds for the charge to come back.");
            ReaperRange = c.Bind("ReaperDeathSeal", "Range", 40f,
                "How far away the monster can be (meters). Missing gives the charge back.");
            ReaperSecret = c.Bind("ReaperDeathSeal", "Secret", true,
                "Hide Reaper Death Seal from the wand's spell list (it still works by voice).");

            // The touch Chidori (NarutoChidoriSpell): the hand crackles for DurationSeconds and
            // discharges into the first monster or breakable object within TouchRadius.
            ChidoriDuration = c.Bind("Chidori", "DurationSeconds", 8f, "How long your hand crackles with lightning, waiting to touch something (1-60). Touching nothing lets it fade.");
            ChidoriTouchRadius = c.Bind("Chidori", "TouchRadius", 1.5f, "How close a monster or breakable object has to be to you to get struck (meters).");
            // At 60 damage, a 100-health monster is left at 40 after one touch.
            ChidoriEnemyDamage = c.Bind("Chidori", "EnemyDamage", 60, "Damage to the monster you touch. Also knocks it back.");
            // The default of 100 equals the 100 health given for most furniture, so one touch is
            // enough for a typical piece.
            ChidoriPropDamage = c.Bind("Chidori", "PropDamage", 100, "Damage to the breakable object you touch (never valuables).");
        }

        /// <summary>
        /// Binds the Crackwand name, its four phrases, and the settings for its heal, explosion,
        /// speed boost and secret flight.
        /// </summary>
        private static void BindCrackwand(BepInEx.Configuration.ConfigFile c)
        {
            CrackWandName = c.Bind("Crackwand", "WandName", "Crackwand", "Name shown in the shop and when holding the wand.");
            CrackHealPhrase = c.Bind("Incantations", "CrackheadHealing", "CRACK HEAD HEALING", "Say 'crackhead healing'. Restart the game after changing.");
            CrackPipePhrase = c.Bind("Incantations", "Crackpipe", "CRACK PIPE", "Say 'crackpipe'. Restart the game after changing.");
            CrackSpeedPhrase = c.Bind("Incantations", "Crackspeed", "CRACK SPEED", "Say 'crackspeed'. Restart the game after changing.");
            CrackFlightPhrase = c.Bind("Incantations", "CrackFlight", "CRACK FLIGHT", "Secret Crackwand spell. Restart the game after changing.");

            CrackHealCharges = c.Bind("CrackheadHealing", "Charges", 1, "Max charges.");
            CrackHealRecharge = c.Bind("CrackheadHealing", "RechargeSeconds", 30f, "Seconds for the charge to come back.");
            CrackHealPerSecond = c.Bind("CrackheadHealing", "HealthPerSecond", 10, "Health you get back each second (players have 100).");
            // With the defaults, total healing is 10 per second for 5 seconds, which is 50 health,
            // half of a player's 100.
            CrackHealDuration = c.Bind("CrackheadHealing", "DurationSeconds", 5f, "How long the healing lasts.");

            CrackPipeCharges = c.Bind("Crackpipe", "Charges", 2, "Max charges.");
            CrackPipeRecharge = c.Bind("Crackpipe", "RechargeSeconds", 20f, "Seconds for each used charge to come back.");
            // Range limits how far away the explosion can land, and ExplosionRadius sets its size
            // there. At the defaults, the 3.5 m blast can be placed up to 40 m out.
            CrackPipeRange = c.Bind("Crackpipe", "Range", 40f, "How far away the explosion can be (meters).");
            CrackPipeRadius = c.Bind("Crackpipe", "ExplosionRadius", 3.5f, "Size of the explosion (meters).");
            CrackPipeEnemyDamage = c.Bind("Crackpipe", "EnemyDamage", 50, "Damage to monsters. Also stuns and knocks back.");
            CrackPipePlayerDamage = c.Bind("Crackpipe", "PlayerDamage", 30, "Damage to other players when FriendlyFire is on (never you).");
            CrackPipePropDamage = c.Bind("Crackpipe", "PropDamage", 80, "Damage to breakable furniture.");

            CrackSpeedCharges = c.Bind("Crackspeed", "Charges", 1, "Max charges.");
            CrackSpeedRecharge = c.Bind("Crackspeed", "RechargeSeconds", 30f, "Seconds for the charge to come back.");
            CrackSpeedDuration = c.Bind("Crackspeed", "DurationSeconds", 15f, "How long the speed boost lasts.");
            CrackSpeedMultiplier = c.Bind("Crackspeed", "SpeedMultiplier", 2f, "Walking and running speed multiplier (2 = double).");

            CrackFlightCharges = c.Bind("CrackFlight", "Charges", 1, "Max charges.");
            CrackFlightRecharge = c.Bind("CrackFlight", "RechargeSeconds", 60f, "Seconds for the charge to come back.");
            // Flight time is a factor of the Up Dog spell's duration rather than a number of
            // seconds; 2 doubles it.
            CrackFlightVsUpdog = c.Bind("CrackFlight", "DurationVsUpDog", 2f, "Flight time compared to the Up Dog spell (2 = twice as long).");
            // FlySpeed and ClimbSpeed are separate entries, so movement along the look direction
            // and up/down movement on jump or crouch can differ (10 versus 6 m/s by default).
            CrackFlightSpeed = c.Bind("CrackFlight", "FlySpeed", 10f, "Flying speed (meters per second). Fly where you look; jump goes up, crouch goes down.");
            CrackFlightClimb = c.Bind("CrackFlight", "ClimbSpeed", 6f, "Up/down speed while holding jump or crouch (meters per second).");
            CrackFlightSecret = c.Bind("CrackFlight", "Secret", true,
                "Hide Crack Flight from the wand's spell list (it still works by voice).");
        }

        /// <summary>
        /// Binds the phrases and tuning for the three Jujutsu Wand domain spells. Unlike the wand
        /// helpers, it binds no WandName.
        /// </summary>
        private static void BindDomains(BepInEx.Configuration.ConfigFile c)
        {
            VoidPhrase = c.Bind("Incantations", "InfiniteVoid", "DOMAIN EXPANSION INFINITE VOID", "Secret Jujutsu Wand spell. Restart the game after changing.");
            ShrinePhrase = c.Bind("Incantations", "MalevolentShrine", "DOMAIN EXPANSION MALEVOLENT SHRINE", "Secret Jujutsu Wand spell. Restart the game after changing.");
            // The default keeps only the key words of the spoken phrase, leaving out OF and THE.
            CoffinPhrase = c.Bind("Incantations", "CoffinOfTheIronMountain", "DOMAIN EXPANSION COFFIN IRON MOUNTAIN",
                "Secret Jujutsu Wand spell. Say 'domain expansion, coffin of the iron mountain': only these key words have to be heard, so the small words can't make it fail.");

            VoidCharges = c.Bind("InfiniteVoid", "Charges", 1, "Max charges.");
            VoidRecharge = c.Bind("InfiniteVoid", "RechargeSeconds", 120f, "Seconds for the charge to come back.");
            // Radius is measured from the caster, so there is no Range entry to set.
            VoidRadius = c.Bind("InfiniteVoid", "Radius", 15f, "Monsters within this distance of you are frozen (meters).");
            VoidFreezeSeconds = c.Bind("InfiniteVoid", "FreezeSeconds", 10f, "How long monsters stay frozen.");

            ShrineCharges = c.Bind("MalevolentShrine", "Charges", 1, "Max charges.");
            ShrineRecharge = c.Bind("MalevolentShrine", "RechargeSeconds", 120f, "Seconds for the charge to come back.");
            ShrineDuration = c.Bind("MalevolentShrine", "DurationSeconds", 10f, "How long the domain lasts. You can't walk while it's up (you can still look around).");
            ShrineRadius = c.Bind("MalevolentShrine", "Radius", 12f, "Size of the domain around you (meters).");
            ShrineSlashesPerSecond = c.Bind("MalevolentShrine", "SlashesPerSecond", 6f, "Slashes per second (6 for 10 seconds is about 60 slashes).");
            ShrineSlashRadius = c.Bind("MalevolentShrine", "SlashSize", 1.8f, "Size of each slash (meters).");
            // At 20 per slash, five hits finish a 100-health monster.
            ShrineEnemyDamage = c.Bind("MalevolentShrine", "EnemyDamage", 20, "Damage per slash to monsters (most have 100 health). Each hit also stuns.");
            ShrinePlayerDamage = c.Bind("MalevolentShrine", "PlayerDamage", 10, "Damage per slash to other players when FriendlyFire is on (never you).");
            ShrinePropDamage = c.Bind("MalevolentShrine", "PropDamage", 40, "Damage per slash to breakable furniture.");
            // A float share from 0 to 1 that Bind does not clamp. At 0.6 of the default 60
            // slashes, about 36 go to monsters and 24 land at random.
            ShrineAimAtMonsters = c.Bind("MalevolentShrine", "AimAtMonsters", 0.6f, "Share of slashes aimed at monsters inside the domain (0 = all random, 1 = all on monsters).");

            CoffinCharges = c.Bind("CoffinOfTheIronMountain", "Charges", 1, "Max charges.");
            CoffinRecharge = c.Bind("CoffinOfTheIronMountain", "RechargeSeconds", 120f, "Seconds for the charge to come back.");
            CoffinDuration = c.Bind("CoffinOfTheIronMountain", "DurationSeconds", 10f, "How long fireballs keep raining down around you.");
            CoffinRadius = c.Bind("CoffinOfTheIronMountain", "Radius", 12f, "Fireballs land within this distance of you (meters).");
            // A float rate, so fractional values like the default 2.5 per second are allowed.
            CoffinFireballsPerSecond = c.Bind("CoffinOfTheIronMountain", "FireballsPerSecond", 2.5f, "Fireballs per second (2.5 for 10 seconds is 25 fireballs).");
            CoffinExplosionRadius = c.Bind("CoffinOfTheIronMountain", "ExplosionRadius", 3f, "Size of each fireball's explosion (meters).");
            CoffinEnemyDamage = c.Bind("CoffinOfTheIronMountain", "EnemyDamage", 35, "Damage per explosion to monsters. Also stuns and knocks back.");
            CoffinPlayerDamage = c.Bind("CoffinOfTheIronMountain", "PlayerDamage", 20, "Damage per explosion to other players when FriendlyFire is on (never you).");
            CoffinPropDamage = c.Bind("CoffinOfTheIronMountain", "PropDamage", 60, "Damage per explosion to breakable furniture.");
            // At 0.5, the default 25 fireballs are split roughly evenly between monsters and
            // random spots.
            CoffinAimAtMonsters = c.Bind("CoffinOfTheIronMountain", "AimAtMonsters", 0.5f, "Share of fireballs aimed at monsters near you (0 = all random, 1 = all on monsters).");
        }

        /// <summary>
        /// Binds the Pookachee name, four phrases, and the Thunderbolt, Fire Blast, Hyper Beam and
        /// Earthquake settings. Earthquake is the only one of the four with a Secret flag.
        /// </summary>
        private static void BindPookachee(BepInEx.Configuration.ConfigFile c)
        {
            PokeWandName = c.Bind("Pookachee", "WandName", "Pookachee", "Name shown in the shop and when holding the wand.");
            ThunderPhrase = c.Bind("Incantations", "Thunderbolt", "THUNDERBOLT", "Words to say. Restart the game after changing.");
            FireBlastPhrase = c.Bind("Incantations", "FireBlast", "FIRE BLAST", "Words to say. Restart the game after changing.");
            HyperBeamPhrase = c.Bind("Incantations", "HyperBeam", "HYPER BEAM", "Words to say. Restart the game after changing.");
            QuakePhrase = c.Bind("Incantations", "Earthquake", "EARTHQUAKE", "Words to say. Restart the game after changing.");

            ThunderCharges = c.Bind("Thunderbolt", "Charges", 2, "Max charges.");
            ThunderRecharge = c.Bind("Thunderbolt", "RechargeSeconds", 20f, "Seconds for each used charge to come back.");
            ThunderRange = c.Bind("Thunderbolt", "Range", 45f, "How far the bolt reaches (meters).");
            // At 40 per bolt, a 100-health monster needs three bolts, one more than the two
            // default charges hold.
            ThunderEnemyDamage = c.Bind("Thunderbolt", "EnemyDamage", 40, "Damage to monsters (most have 100 health). Also stuns.");
            ThunderPlayerDamage = c.Bind("Thunderbolt", "PlayerDamage", 30, "Damage to other players when FriendlyFire is on.");
            ThunderPropDamage = c.Bind("Thunderbolt", "PropDamage", 60, "Damage to breakable furniture.");

            FireBlastCharges = c.Bind("FireBlast", "Charges", 1, "Max charges.");
            FireBlastRecharge = c.Bind("FireBlast", "RechargeSeconds", 20f, "Seconds for the charge to come back.");
            // At the default 28 m/s, the fireball takes about 1.8 seconds to cover the full 50 m
            // (50 / 28).
            FireBlastRange = c.Bind("FireBlast", "Range", 50f, "How far the fireball flies (meters).");
            FireBlastSpeed = c.Bind("FireBlast", "Speed", 28f, "Fireball speed (meters per second).");
            FireBlastRadius = c.Bind("FireBlast", "ExplosionRadius", 3.5f, "Size of the explosion where the fireball lands (meters).");
            FireBlastEnemyDamage = c.Bind("FireBlast", "EnemyDamage", 60, "Damage to monsters caught in the explosion. Also stuns and knocks back.");
            FireBlastPlayerDamage = c.Bind("FireBlast", "PlayerDamage", 35, "Damage to other players caught in the explosion when FriendlyFire is on (never you).");
            FireBlastPropDamage = c.Bind("FireBlast", "PropDamage", 100, "Damage to breakable furniture caught in the explosion.");

            HyperBeamCharges = c.Bind("HyperBeam", "Charges", 1, "Max charges.");
            HyperBeamRecharge = c.Bind("HyperBeam", "RechargeSeconds", 30f, "Seconds for the charge to come back.");
            HyperBeamDuration = c.Bind("HyperBeam", "DurationSeconds", 3f, "How long the beam fires (you can't walk while it does, but you can aim).");
            HyperBeamRange = c.Bind("HyperBeam", "Range", 40f, "How far the beam reaches (meters).");
            // These damages are per second, so over the default 3-second beam a monster held in it
            // takes 60 × 3 = 180, a player 40 × 3 = 120 and furniture 120 × 3 = 360.
            HyperBeamEnemyDps = c.Bind("HyperBeam", "EnemyDamagePerSecond", 60, "Damage per second to a monster in the beam.");
            HyperBeamPlayerDps = c.Bind("HyperBeam", "PlayerDamagePerSecond", 40, "Damage per second to a player in the beam when FriendlyFire is on.");
            HyperBeamPropDps = c.Bind("HyperBeam", "PropDamagePerSecond", 120, "Damage per second to breakable furniture in the beam.");

            QuakeCharges = c.Bind("Earthquake", "Charges", 1, "Max charges.");
            QuakeRecharge = c.Bind("Earthquake", "RechargeSeconds", 40f, "Seconds for the charge to come back.");
            // The radius is centred on the caster, and Earthquake has no Range entry, unlike the
            // targeted Pookachee spells above.
            QuakeRadius = c.Bind("Earthquake", "Radius", 8f, "Everything within this distance of you gets hit (meters).");
            QuakeEnemyDamage = c.Bind("Earthquake", "EnemyDamage", 35, "Damage to monsters. Also stuns and knocks back.");
            QuakePlayerDamage = c.Bind("Earthquake", "PlayerDamage", 15, "Damage to other players when FriendlyFire is on.");
            QuakePropDamage = c.Bind("Earthquake", "PropDamage", 60, "Damage to breakable furniture.");
            QuakeSecret = c.Bind("Earthquake", "Secret", true,
                "Hide Earthquake from the wand's spell list, like the other wands' secret spells (it still works by voice).");
        }
    }
}
