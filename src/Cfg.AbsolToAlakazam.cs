/*
 * Registers the user-editable settings for five wands with a BepInEx ConfigFile. Each Bind method
 * takes the same ConfigFile and stores the ConfigEntry returned by every Bind call in a static
 * member of the partial Cfg class. Every wand follows one pattern: a display name under its own
 * section, five voice phrases in the shared Incantations section, and a tuning block for each
 * spell. Each tuning section is named after that spell's incantation key. The value type of each
 * entry comes from its default literal. These methods only create entries; reading and applying
 * the values happens wherever those members are used.
 */
using BepInEx.Configuration;

namespace JujutsuWand;

internal static partial class Cfg
{
    /// <summary>
    /// Binds the Absol Wand entries. BepInEx Bind keeps any value already saved under the same
    /// section and key, and writes the default only when that key is absent. Changing a default
    /// here therefore leaves existing users' settings alone. Renaming a section or key does not:
    /// the renamed entry starts over from its default.
    /// </summary>
    private static void BindAbsol(ConfigFile c)
    {
        // Each wand gets its own name section, such as 'AbsolWand', so the five 'WandName' keys
        // never collide.
        AbsolWandName = c.Bind("AbsolWand", "WandName", "Absol Wand", "Name shown in the shop and when holding the wand.");

        // All five wands put their phrases in the single 'Incantations' section, so each key there
        // must stay distinct across wands. A repeated section and key would hand back one shared
        // entry instead of two. The value is one string. The description tells users that '|'
        // separates alternatives, so 'NIGHT SLASH | DARK SLASH' holds two phrases; splitting and
        // trimming them is left to whatever reads the entry.
        AbsolSlashPhrase = c.Bind("Incantations", "AbsolNightSlash", "NIGHT SLASH | DARK SLASH",
            "Absol Wand. Say 'night slash'. Separate alternatives with |. Restart the game after changing.");
        AbsolSuckerPhrase = c.Bind("Incantations", "AbsolSuckerPunch", "SUCKER PUNCH | SUCKER STRIKE",
            "Absol Wand. Say 'sucker punch'. Restart the game after changing.");
        AbsolMeanLookPhrase = c.Bind("Incantations", "AbsolMeanLook", "MEAN LOOK | EVIL EYE",
            "Absol Wand. Say 'mean look'. Restart the game after changing.");
        AbsolSensePhrase = c.Bind("Incantations", "AbsolDisasterSense", "DISASTER SENSE | SENSE DISASTER",
            "Absol Wand. Say 'disaster sense'. Restart the game after changing.");
        // The secret spell's phrase is bound like the others. The spell is hidden only by the
        // Secret flag bound at the end of this method, which, according to its description,
        // affects the spell list and not voice casting.
        AbsolPerishPhrase = c.Bind("Incantations", "AbsolPerishSong", "PERISH SONG | DOOM SONG",
            "Secret Absol Wand spell. Say 'perish song'. Restart the game after changing.");

        // The default literal fixes the entry type: 3 makes a ConfigEntry<int> and 15f a
        // ConfigEntry<float>. Editing 15f to 15 changes the generic type, which must still agree
        // with the member it is assigned to. The section name repeats the incantation key
        // 'AbsolNightSlash', which pairs each spell's phrase with its tuning block.
        AbsolSlashCharges = c.Bind("AbsolNightSlash", "Charges", 3, "Max charges.");
        AbsolSlashRecharge = c.Bind("AbsolNightSlash", "RechargeSeconds", 15f, "Seconds for each used charge to come back.");
        AbsolSlashReach = c.Bind("AbsolNightSlash", "Reach", 4.5f, "How far the crescent reaches in front of you (meters). Walls stop it.");
        AbsolSlashWidth = c.Bind("AbsolNightSlash", "Width", 4f, "How wide the crescent sweeps (meters).");
        AbsolSlashEnemyDamage = c.Bind("AbsolNightSlash", "EnemyDamage", 50, "Damage to each monster it cuts.");
        AbsolSlashPlayerDamage = c.Bind("AbsolNightSlash", "PlayerDamage", 20, "Damage to other players it cuts when FriendlyFire is on.");
        AbsolSlashPropDamage = c.Bind("AbsolNightSlash", "PropDamage", 150, "Damage to objects it cuts.");
        // No acceptable-value range is passed to Bind, so the value read back is whatever the file
        // holds; the 0 to 1 span appears only in the description text. With the defaults, 0.3
        // means about 3 slashes in 10 are critical, and a critical slash does 2 × 50 = 100 to a
        // monster.
        AbsolSlashCritChance = c.Bind("AbsolNightSlash", "CriticalChance", 0.3f, "Chance (0 to 1) that a slash is a critical hit.");
        AbsolSlashCritMultiplier = c.Bind("AbsolNightSlash", "CriticalMultiplier", 2f, "A critical slash does this many times the damage.");

        AbsolSuckerCharges = c.Bind("AbsolSuckerPunch", "Charges", 2, "Max charges.");
        // Keys such as 'Charges' and 'RechargeSeconds' repeat in every spell section. That is
        // allowed because BepInEx identifies an entry by its section and key together.
        AbsolSuckerRecharge = c.Bind("AbsolSuckerPunch", "RechargeSeconds", 18f, "Seconds for each used charge to come back. No monster under the crosshair gives the charge back.");
        AbsolSuckerRange = c.Bind("AbsolSuckerPunch", "Range", 12f, "How far away the monster can be (meters).");
        AbsolSuckerEnemyDamage = c.Bind("AbsolSuckerPunch", "EnemyDamage", 45, "Damage to the monster.");
        // With the defaults, a monster that is attacking takes 45 × 2.2 = 99, just under the 100
        // health that the Ace Wand descriptions give for most monsters. A monster that is not
        // attacking takes 45.
        AbsolSuckerAttackMultiplier = c.Bind("AbsolSuckerPunch", "AttackingMultiplier", 2.2f, "A monster that's going after someone right now takes this many times the damage.");
        AbsolSuckerPlayerDamage = c.Bind("AbsolSuckerPunch", "PlayerDamage", 15, "Damage to another player under the crosshair when FriendlyFire is on.");

        AbsolMeanLookCharges = c.Bind("AbsolMeanLook", "Charges", 1, "Max charges.");
        AbsolMeanLookRecharge = c.Bind("AbsolMeanLook", "RechargeSeconds", 35f, "Seconds for the charge to come back. No monster under the crosshair gives the charge back.");
        AbsolMeanLookRange = c.Bind("AbsolMeanLook", "Range", 25f, "How far away the monster can be (meters).");
        // Range and CircleRadius are separate limits. Range caps how far away the target may be at
        // cast time; CircleRadius is the leash around the spot where it stood. With the defaults,
        // a monster 25 m away can be pinned within 6 m of its position.
        AbsolMeanLookRadius = c.Bind("AbsolMeanLook", "CircleRadius", 6f, "The monster can't leave a circle this big around where it stood (meters).");
        AbsolMeanLookSeconds = c.Bind("AbsolMeanLook", "Seconds", 10f, "How long it's trapped in the circle.");

        AbsolSenseCharges = c.Bind("AbsolDisasterSense", "Charges", 1, "Max charges.");
        AbsolSenseRecharge = c.Bind("AbsolDisasterSense", "RechargeSeconds", 45f, "Seconds for the charge to come back.");
        AbsolSenseSeconds = c.Bind("AbsolDisasterSense", "Seconds", 15f, "How long the arrows show.");
        // This radius only decides which monsters get an arrow; the spell has no damage entry. By
        // the description, nearer monsters within the 40 m are drawn redder.
        AbsolSenseRadius = c.Bind("AbsolDisasterSense", "Radius", 40f, "Monsters within this distance get an arrow (meters). Closer ones glow redder.");

        AbsolPerishCharges = c.Bind("AbsolPerishSong", "Charges", 1, "Max charges.");
        AbsolPerishRecharge = c.Bind("AbsolPerishSong", "RechargeSeconds", 180f, "Seconds for the charge to come back. No monster in range gives the charge back.");
        // Radius and MaxMonsters together limit one song. Every monster within 18 m qualifies,
        // walls included, but by the description only the nearest 12 are doomed, so a 13th monster
        // in range is left out.
        AbsolPerishRadius = c.Bind("AbsolPerishSong", "Radius", 18f, "Every monster within this distance hears the song (meters; walls don't stop it).");
        AbsolPerishSeconds = c.Bind("AbsolPerishSong", "Seconds", 10f, "How long after the song the monsters that heard it collapse.");
        AbsolPerishMaxMonsters = c.Bind("AbsolPerishSong", "MaxMonsters", 12, "The most monsters one song can doom (nearest first).");
        // The default is true, so a newly created entry hides the spell. A file that already holds
        // this key keeps its saved choice.
        AbsolPerishSecret = c.Bind("AbsolPerishSong", "Secret", true, "Hide Perish Song from the wand's spell list (it still works by voice).");
    }

    /// <summary>
    /// Binds the Ace Wand entries in the same order as the other wands: name, the five Incantations
    /// phrases, then one section per spell. Two of its damage-over-time settings sit in one spell's
    /// section but, by their descriptions, also serve another spell.
    /// </summary>
    private static void BindAce(ConfigFile c)
    {
        AceWandName = c.Bind("AceWand", "WandName", "Ace Wand", "Name shown in the shop and when holding the wand.");

        AceFistPhrase = c.Bind("Incantations", "AceFireFist", "FIRE FIST | FIST OF FIRE",
            "Ace Wand. Say 'fire fist'. Separate alternatives with |. Restart the game after changing.");
        AceFliesPhrase = c.Bind("Incantations", "AceFireFlies", "FIRE FLIES | FIREFLY SWARM",
            "Ace Wand. Say 'fire flies'. Restart the game after changing.");
        AcePillarPhrase = c.Bind("Incantations", "AceFirePillar", "FIRE PILLAR | FLAME WALL",
            "Ace Wand. Say 'fire pillar'. Restart the game after changing.");
        AceBodyPhrase = c.Bind("Incantations", "AceFlameBody", "FLAME BODY | BODY OF FLAME",
            "Ace Wand. Say 'flame body'. Restart the game after changing.");
        AceEnteiPhrase = c.Bind("Incantations", "AceGreatFlameCommandment", "GREAT FLAME COMMANDMENT | FLAME EMPEROR",
            "Secret Ace Wand spell. Say 'great flame commandment'. Restart the game after changing.");

        // With the defaults, the fist covers its 35 m range at 26 m/s in about 1.35 s, then bursts
        // with a 2.8 m radius.
        AceFistCharges = c.Bind("AceFireFist", "Charges", 2, "Max charges.");
        AceFistRecharge = c.Bind("AceFireFist", "RechargeSeconds", 18f, "Seconds for a charge to come back.");
        AceFistRange = c.Bind("AceFireFist", "Range", 35f, "How far the fist of flame flies (meters).");
        AceFistSpeed = c.Bind("AceFireFist", "Speed", 26f, "How fast it flies (meters per second).");
        AceFistRadius = c.Bind("AceFireFist", "BlastRadius", 2.8f, "Size of the burst where it hits (meters).");
        AceFistEnemyDamage = c.Bind("AceFireFist", "EnemyDamage", 80, "Damage to monsters in the burst (most have 100 health). Also stuns them.");
        AceFistPlayerDamage = c.Bind("AceFireFist", "PlayerDamage", 25, "Damage to other players when FriendlyFire is on (never you).");
        AceFistPropDamage = c.Bind("AceFireFist", "PropDamage", 100, "Damage to breakable objects in the burst.");
        // BurnDamage and BurnSeconds live in the AceFireFist section, but their description says
        // they also drive the burning from Great Flame Commandment, so retuning them changes both
        // spells. With the defaults, 4 damage every half second for 3 s gives 6 ticks and 24
        // damage in all.
        AceBurnDamage = c.Bind("AceFireFist", "BurnDamage", 4, "Burning (Fire Fist and Great Flame Commandment): damage every half second to monsters set alight.");
        AceBurnSeconds = c.Bind("AceFireFist", "BurnSeconds", 3f, "How long monsters keep burning.");

        AceFliesCharges = c.Bind("AceFireFlies", "Charges", 2, "Max charges.");
        AceFliesRecharge = c.Bind("AceFireFlies", "RechargeSeconds", 25f, "Seconds for a charge to come back.");
        // The 1-12 limit is stated only in the description, since Bind gets no range here. With
        // the defaults, 6 flies at 22 each deal 6 × 22 = 132 in total if every one bursts on a
        // monster.
        AceFliesCount = c.Bind("AceFireFlies", "Count", 6, "How many fire flies take off (1-12). They spread over the nearest monsters.");
        AceFliesReach = c.Bind("AceFireFlies", "Reach", 20f, "They hunt monsters within this distance that you can see (meters).");
        AceFliesEnemyDamage = c.Bind("AceFireFlies", "EnemyDamage", 22, "Damage each fire fly does when it bursts on a monster.");

        AcePillarCharges = c.Bind("AceFirePillar", "Charges", 1, "Max charges.");
        AcePillarRecharge = c.Bind("AceFirePillar", "RechargeSeconds", 40f, "Seconds for a charge to come back.");
        AcePillarSeconds = c.Bind("AceFirePillar", "Seconds", 10f, "How long the wall of fire burns.");
        AcePillarWidth = c.Bind("AceFirePillar", "Width", 6f, "How wide the wall is (meters). It rises 2.5 m in front of you, across your path.");
        // About three ticks a second at 10 damage comes to roughly 30 per second. A monster held
        // in the fire for the full 10 s could take about 300.
        AcePillarEnemyDamage = c.Bind("AceFirePillar", "EnemyDamage", 10, "Damage to a monster in the fire, about three times a second.");
        AcePillarPush = c.Bind("AceFirePillar", "Push", 14f, "How hard the fire throws monsters back to the side they came from.");

        AceBodyCharges = c.Bind("AceFlameBody", "Charges", 1, "Max charges.");
        AceBodyRecharge = c.Bind("AceFlameBody", "RechargeSeconds", 45f, "Seconds for a charge to come back.");
        AceBodySeconds = c.Bind("AceFlameBody", "Seconds", 5f, "How long attacks pass right through you.");

        AceEnteiCharges = c.Bind("AceGreatFlameCommandment", "Charges", 1, "Max charges.");
        AceEnteiRecharge = c.Bind("AceGreatFlameCommandment", "RechargeSeconds", 160f, "Seconds for the charge to come back.");
        AceEnteiRange = c.Bind("AceGreatFlameCommandment", "Range", 40f, "How far you can hurl it (meters).");
        // ChargeSeconds comes before the flight. With the defaults, the sun grows for 1.5 s and
        // then travels up to 40 m at 14 m/s, which takes about 2.9 s more. The farthest blast
        // therefore lands about 4.4 s after casting.
        AceEnteiCharge = c.Bind("AceGreatFlameCommandment", "ChargeSeconds", 1.5f, "How long the sun of fire grows over your head before you throw it.");
        AceEnteiSpeed = c.Bind("AceGreatFlameCommandment", "Speed", 14f, "How fast it flies (meters per second).");
        AceEnteiRadius = c.Bind("AceGreatFlameCommandment", "BlastRadius", 7f, "Size of the explosion (meters).");
        AceEnteiEnemyDamage = c.Bind("AceGreatFlameCommandment", "EnemyDamage", 150, "Damage to monsters in the explosion. Also stuns them and sets them alight.");
        AceEnteiPlayerDamage = c.Bind("AceGreatFlameCommandment", "PlayerDamage", 50, "Damage to other players when FriendlyFire is on (never you).");
        AceEnteiPropDamage = c.Bind("AceGreatFlameCommandment", "PropDamage", 250, "Damage to breakable objects in the explosion.");
        AceEnteiSecret = c.Bind("AceGreatFlameCommandment", "Secret", true, "Hide Great Flame Commandment from the wand's spell list (it still works by voice).");
    }

    /// <summary>
    /// Binds the Aizen Wand entries. Several default phrases are written as they sound, such as
    /// 'KURO HE SUE GHEE' and 'RYE CO HO', and the descriptions say that is how those words are
    /// heard. Each of these phrases is paired with an English alternative.
    /// </summary>
    private static void BindAizen(ConfigFile c)
    {
        AizenWandName = c.Bind("AizenWand", "WandName", "Aizen Wand", "Name shown in the shop and when holding the wand.");

        // Users editing these phrases must keep them in the form the descriptions say is heard,
        // spoken words split into separate syllables, joined by '|'.
        AizenKurohitsugiPhrase = c.Bind("Incantations", "AizenKurohitsugi", "BLACK COFFIN | KURO HE SUE GHEE",
            "Aizen Wand. Say 'black coffin' (or 'kurohitsugi', heard as KURO HE SUE GHEE). Separate alternatives with |. Restart the game after changing.");
        AizenRaikohoPhrase = c.Bind("Incantations", "AizenRaikoho", "THUNDER ROAR CANNON | RYE CO HO",
            "Aizen Wand. Say 'thunder roar cannon' (or 'raikoho', heard as RYE CO HO). Restart the game after changing.");
        AizenKyokaPhrase = c.Bind("Incantations", "AizenKyokaSuigetsu", "MIRROR FLOWER WATER MOON | KYO CA SUE GET SU",
            "Aizen Wand. Say 'mirror flower, water moon' (or 'kyoka suigetsu', heard as KYO CA SUE GET SU). Restart the game after changing.");
        AizenDankuPhrase = c.Bind("Incantations", "AizenDanku", "DAN COO | CUT OFF WALL",
            "Aizen Wand. Say 'danku' (heard as DAN COO) or 'cut off wall'. Restart the game after changing.");
        AizenHogyokuPhrase = c.Bind("Incantations", "AizenHogyoku", "HOE GEO COO | I TRANSCEND",
            "Secret Aizen Wand spell. Say 'hogyoku' (heard as HOE GEO COO) or 'I transcend'. Restart the game after changing.");

        AizenKurohitsugiCharges = c.Bind("AizenKurohitsugi", "Charges", 2, "Max charges.");
        AizenKurohitsugiRecharge = c.Bind("AizenKurohitsugi", "RechargeSeconds", 35f, "Seconds for each used charge to come back. No monster under the crosshair gives the charge back.");
        AizenKurohitsugiRange = c.Bind("AizenKurohitsugi", "Range", 30f, "How far away the monster can be (meters).");
        // CloseSeconds is a delay before the damage, and the monster is held for that time. With
        // the defaults, the spears strike 1 s after the cast for 110, which is above the 100
        // health the descriptions give for most monsters.
        AizenKurohitsugiCloseSeconds = c.Bind("AizenKurohitsugi", "CloseSeconds", 1f, "How long the coffin takes to close before the spears strike (the monster is held meanwhile).");
        AizenKurohitsugiEnemyDamage = c.Bind("AizenKurohitsugi", "EnemyDamage", 110, "Damage when the spears strike (most monsters have 100 health).");

        AizenRaikohoCharges = c.Bind("AizenRaikoho", "Charges", 2, "Max charges.");
        AizenRaikohoRecharge = c.Bind("AizenRaikoho", "RechargeSeconds", 25f, "Seconds for each used charge to come back.");
        AizenRaikohoRange = c.Bind("AizenRaikoho", "Range", 35f, "How far the cannon reaches (meters). Walls stop it.");
        AizenRaikohoWidth = c.Bind("AizenRaikoho", "Width", 1.6f, "How wide the blast is (meters).");
        // Raikoho has two damage entries: EnemyDamage for monsters along the beam and BlastDamage
        // for the explosion at its end. A monster caught in both could take 70 + 40 = 110 with the
        // defaults.
        AizenRaikohoEnemyDamage = c.Bind("AizenRaikoho", "EnemyDamage", 70, "Damage to every monster along the blast.");
        AizenRaikohoPlayerDamage = c.Bind("AizenRaikoho", "PlayerDamage", 30, "Damage to other players along it when FriendlyFire is on.");
        AizenRaikohoPropDamage = c.Bind("AizenRaikoho", "PropDamage", 120, "Damage to breakable objects along it.");
        AizenRaikohoBlastRadius = c.Bind("AizenRaikoho", "BlastRadius", 2.5f, "Size of the explosion where it ends (meters).");
        AizenRaikohoBlastDamage = c.Bind("AizenRaikoho", "BlastDamage", 40, "Damage to monsters in the explosion.");

        AizenKyokaCharges = c.Bind("AizenKyokaSuigetsu", "Charges", 1, "Max charges.");
        AizenKyokaRecharge = c.Bind("AizenKyokaSuigetsu", "RechargeSeconds", 75f, "Seconds for the charge to come back.");
        // Seconds, LureRadius and RunDistance shape one effect. With the defaults, the caster is
        // invisible for 12 s while monsters within 30 m are drawn after an illusion that runs 18 m
        // along the aim.
        AizenKyokaSeconds = c.Bind("AizenKyokaSuigetsu", "Seconds", 12f, "How long you're invisible while the illusion runs.");
        AizenKyokaLureRadius = c.Bind("AizenKyokaSuigetsu", "LureRadius", 30f, "Monsters within this distance chase the illusion (meters).");
        AizenKyokaRunDistance = c.Bind("AizenKyokaSuigetsu", "RunDistance", 18f, "How far the illusion runs off in the direction you aim (meters).");

        AizenDankuCharges = c.Bind("AizenDanku", "Charges", 1, "Max charges.");
        // By the description, a cast with no room in front gives the charge back, so a failed
        // placement does not use up this single charge.
        AizenDankuRecharge = c.Bind("AizenDanku", "RechargeSeconds", 45f, "Seconds for the charge to come back. No room in front of you gives the charge back.");
        AizenDankuSeconds = c.Bind("AizenDanku", "Seconds", 10f, "How long the wall stands.");
        AizenDankuWidth = c.Bind("AizenDanku", "Width", 4.5f, "How wide the wall is (meters).");
        AizenDankuHeight = c.Bind("AizenDanku", "Height", 3.2f, "How tall the wall is (meters).");
        AizenDankuDistance = c.Bind("AizenDanku", "Distance", 2.5f, "How far in front of you it goes up (meters).");

        AizenHogyokuCharges = c.Bind("AizenHogyoku", "Charges", 1, "Max charges.");
        AizenHogyokuRecharge = c.Bind("AizenHogyoku", "RechargeSeconds", 180f, "Seconds for the charge to come back.");
        // FlySpeed applies along the look direction, and ClimbSpeed applies only while jump or
        // crouch is held. With the defaults that is 11 m/s forward and 7 m/s up or down, over 20 s
        // of flight.
        AizenHogyokuSeconds = c.Bind("AizenHogyoku", "Seconds", 20f, "How long you can fly with the pale wings.");
        AizenHogyokuSpeed = c.Bind("AizenHogyoku", "FlySpeed", 11f, "Flying speed (meters per second). Fly where you look; jump climbs, crouch dives.");
        AizenHogyokuClimb = c.Bind("AizenHogyoku", "ClimbSpeed", 7f, "Up/down speed while holding jump or crouch (meters per second).");
        AizenHogyokuSecret = c.Bind("AizenHogyoku", "Secret", true, "Hide Hogyoku from the wand's spell list (it still works by voice).");
    }

    /// <summary>
    /// Binds the Akaza Wand entries in the same order as the others. Most spells add a Force entry
    /// next to their damage values to set how hard targets are thrown.
    /// </summary>
    private static void BindAkaza(ConfigFile c)
    {
        AkazaWandName = c.Bind("AkazaWand", "WandName", "Akaza Wand", "Name shown in the shop and when holding the wand.");

        AkazaAirPhrase = c.Bind("Incantations", "AkazaAirType", "AIR TYPE | AIR PUNCH",
            "Akaza Wand. Say 'air type'. Separate alternatives with |. Restart the game after changing.");
        AkazaChaosPhrase = c.Bind("Incantations", "AkazaChaoticType", "CHAOTIC TYPE | CHAOS PUNCH",
            "Akaza Wand. Say 'chaotic type'. Restart the game after changing.");
        AkazaLegPhrase = c.Bind("Incantations", "AkazaLegStance", "LEG STANCE | SWEEP KICK",
            "Akaza Wand. Say 'leg stance'. Restart the game after changing.");
        AkazaCompassPhrase = c.Bind("Incantations", "AkazaCompassNeedle", "COMPASS NEEDLE | SNOWFLAKE COMPASS",
            "Akaza Wand. Say 'compass needle'. Restart the game after changing.");
        AkazaAnnihilationPhrase = c.Bind("Incantations", "AkazaAnnihilationType", "ANNIHILATION TYPE | DESTRUCTIVE DEATH",
            "Secret Akaza Wand spell. Say 'annihilation type'. Restart the game after changing.");

        AkazaAirCharges = c.Bind("AkazaAirType", "Charges", 3, "Max charges.");
        AkazaAirRecharge = c.Bind("AkazaAirType", "RechargeSeconds", 15f, "Seconds for each used charge to come back.");
        AkazaAirRange = c.Bind("AkazaAirType", "Range", 28f, "How far the punch's shockwave reaches (meters).");
        // With the defaults, the shockwave covers its 28 m range at 38 m/s in about 0.74 s.
        AkazaAirSpeed = c.Bind("AkazaAirType", "Speed", 38f, "How fast the shockwave flies (meters per second).");
        AkazaAirRadius = c.Bind("AkazaAirType", "BlastRadius", 1.6f, "Size of the burst where it hits (meters).");
        AkazaAirEnemyDamage = c.Bind("AkazaAirType", "EnemyDamage", 60, "Damage to monsters it hits (also stuns and throws them).");
        AkazaAirPlayerDamage = c.Bind("AkazaAirType", "PlayerDamage", 20, "Damage to other players when FriendlyFire is on (never you).");
        AkazaAirPropDamage = c.Bind("AkazaAirType", "PropDamage", 120, "Damage to breakable objects it hits.");
        AkazaAirForce = c.Bind("AkazaAirType", "Force", 16f, "How hard it throws what it hits.");

        AkazaChaosCharges = c.Bind("AkazaChaoticType", "Charges", 2, "Max charges.");
        AkazaChaosRecharge = c.Bind("AkazaChaoticType", "RechargeSeconds", 25f, "Seconds for each used charge to come back.");
        AkazaChaosRadius = c.Bind("AkazaChaoticType", "Radius", 6f, "How far around you the flurry reaches (meters).");
        // Waves, SecondsBetweenWaves and the per-wave damage work together. With the defaults, a
        // monster inside 6 m for all three waves takes 3 × 28 = 84, and a breakable object takes 3
        // × 70 = 210.
        AkazaChaosWaves = c.Bind("AkazaChaoticType", "Waves", 3, "How many waves of punches go out.");
        AkazaChaosWaveEvery = c.Bind("AkazaChaoticType", "SecondsBetweenWaves", 0.22f, "Time between waves.");
        AkazaChaosEnemyDamage = c.Bind("AkazaChaoticType", "EnemyDamagePerWave", 28, "Damage to each monster around you, per wave.");
        AkazaChaosPlayerDamage = c.Bind("AkazaChaoticType", "PlayerDamagePerWave", 8, "Damage to other players around you per wave when FriendlyFire is on.");
        AkazaChaosPropDamage = c.Bind("AkazaChaoticType", "PropDamagePerWave", 70, "Damage to breakable objects around you, per wave.");
        AkazaChaosForce = c.Bind("AkazaChaoticType", "Force", 8f, "How hard each wave throws what it hits.");

        AkazaLegCharges = c.Bind("AkazaLegStance", "Charges", 2, "Max charges.");
        AkazaLegRecharge = c.Bind("AkazaLegStance", "RechargeSeconds", 22f, "Seconds for each used charge to come back.");
        AkazaLegReach = c.Bind("AkazaLegStance", "Reach", 4.5f, "How far the sweeping kick reaches (meters).");
        // The arc is centred on the view direction, so 200 degrees spans 100 degrees to each side
        // and reaches slightly behind the caster.
        AkazaLegArc = c.Bind("AkazaLegStance", "ArcDegrees", 200f, "How wide the kick sweeps around you (degrees, centred on where you look).");
        AkazaLegEnemyDamage = c.Bind("AkazaLegStance", "EnemyDamage", 30, "Damage to each monster swept.");
        AkazaLegPlayerDamage = c.Bind("AkazaLegStance", "PlayerDamage", 10, "Damage to other players swept when FriendlyFire is on.");
        // DownSeconds is a disable time and carries no damage. With the defaults, a swept monster
        // takes 30 and cannot move or attack for 2.5 s.
        AkazaLegDownSeconds = c.Bind("AkazaLegStance", "DownSeconds", 2.5f, "How long swept monsters are off their feet (can't move or attack).");

        AkazaCompassCharges = c.Bind("AkazaCompassNeedle", "Charges", 1, "Max charges.");
        AkazaCompassRecharge = c.Bind("AkazaCompassNeedle", "RechargeSeconds", 45f, "Seconds for the charge to come back.");
        AkazaCompassSeconds = c.Bind("AkazaCompassNeedle", "Seconds", 15f, "How long the snowflake compass stays under you.");
        AkazaCompassRange = c.Bind("AkazaCompassNeedle", "Range", 40f, "How far away a monster can be for a needle to point at it (meters).");

        AkazaAnnihilationCharges = c.Bind("AkazaAnnihilationType", "Charges", 1, "Max charges.");
        AkazaAnnihilationRecharge = c.Bind("AkazaAnnihilationType", "RechargeSeconds", 150f, "Seconds for the charge to come back.");
        AkazaAnnihilationRadius = c.Bind("AkazaAnnihilationType", "Radius", 12f, "Monsters within this distance (with no wall between) take the barrage (meters).");
        // The blows are shared out among the monsters in range, not 20 for each. With the
        // defaults, that is 20 × 25 = 500 damage in total over 2 s. The final blow then adds 80 to
        // monsters within 6 m, which is a smaller circle than the 12 m barrage radius.
        AkazaAnnihilationBlows = c.Bind("AkazaAnnihilationType", "Blows", 20, "How many blows the barrage lands, spread over the monsters around you.");
        AkazaAnnihilationSeconds = c.Bind("AkazaAnnihilationType", "Seconds", 2f, "How long the barrage lasts before the final blow.");
        AkazaAnnihilationBlowDamage = c.Bind("AkazaAnnihilationType", "BlowDamage", 25, "Damage of each blow.");
        AkazaAnnihilationFinalRadius = c.Bind("AkazaAnnihilationType", "FinalRadius", 6f, "Size of the final blow's shockwave around you (meters).");
        AkazaAnnihilationFinalDamage = c.Bind("AkazaAnnihilationType", "FinalDamage", 80, "Damage of the final blow to monsters in it.");
        AkazaAnnihilationPropDamage = c.Bind("AkazaAnnihilationType", "PropDamage", 150, "Damage of the final blow to breakable objects in it.");
        AkazaAnnihilationSecret = c.Bind("AkazaAnnihilationType", "Secret", true, "Hide Annihilation Type from the wand's spell list (it still works by voice).");
    }

    /// <summary>
    /// Binds the Alakazam Wand entries in the same order as the others. Teleport and Ally Switch
    /// bind fewer tuning values than the other spells: Teleport binds only charges and recharge,
    /// and Ally Switch adds just an aim angle.
    /// </summary>
    private static void BindAlakazam(ConfigFile c)
    {
        AlakazamWandName = c.Bind("AlakazamWand", "WandName", "Alakazam Wand", "Name shown in the shop and when holding the wand.");

        AlakazamPsychicPhrase = c.Bind("Incantations", "AlakazamPsychic", "PSYCHIC | MIND THROW",
            "Alakazam Wand. Say 'psychic' at a monster or object, then look where to throw it. Separate alternatives with |. Restart the game after changing.");
        AlakazamFuturePhrase = c.Bind("Incantations", "AlakazamFutureSight", "FUTURE SIGHT | FORESIGHT",
            "Alakazam Wand. Say 'future sight' while aiming at a spot. Restart the game after changing.");
        AlakazamTeleportPhrase = c.Bind("Incantations", "AlakazamTeleport", "TELEPORT | WARP",
            "Alakazam Wand. Say 'teleport' while looking toward a teammate (or anywhere, for the nearest one). Restart the game after changing.");
        AlakazamReflectPhrase = c.Bind("Incantations", "AlakazamReflect", "REFLECT | MIRROR WALL",
            "Alakazam Wand. Say 'reflect'. Restart the game after changing.");
        AlakazamSwitchPhrase = c.Bind("Incantations", "AlakazamAllySwitch", "ALLY SWITCH | SWITCH PLACES",
            "Secret Alakazam Wand spell. Say 'ally switch' while looking toward a teammate. Restart the game after changing.");

        AlakazamPsychicCharges = c.Bind("AlakazamPsychic", "Charges", 2, "Max charges.");
        AlakazamPsychicRecharge = c.Bind("AlakazamPsychic", "RechargeSeconds", 25f, "Seconds for a charge to come back.");
        AlakazamPsychicRange = c.Bind("AlakazamPsychic", "Range", 20f, "How far away the monster or object can be (meters).");
        // Psychic is cast in two steps. The target hangs for HoldSeconds while the caster looks
        // where to throw it, and ThrowRange caps that destination. With the defaults, a target
        // grabbed up to 20 m away gives 1.5 s to aim and a throw of up to 15 m.
        AlakazamPsychicHoldSeconds = c.Bind("AlakazamPsychic", "HoldSeconds", 1.5f, "How long it hangs in the air before it's thrown where you're looking.");
        AlakazamPsychicThrowRange = c.Bind("AlakazamPsychic", "ThrowRange", 15f, "How far you can throw it (meters).");
        AlakazamPsychicEnemyDamage = c.Bind("AlakazamPsychic", "EnemyDamage", 60, "Damage to a thrown monster when it lands (and to monsters it lands on).");
        AlakazamPsychicPropDamage = c.Bind("AlakazamPsychic", "PropDamage", 150, "Damage to breakable objects where it lands (a thrown breakable shatters on impact).");

        AlakazamFutureCharges = c.Bind("AlakazamFutureSight", "Charges", 2, "Max charges.");
        AlakazamFutureRecharge = c.Bind("AlakazamFutureSight", "RechargeSeconds", 25f, "Seconds for a charge to come back.");
        AlakazamFutureRange = c.Bind("AlakazamFutureSight", "Range", 30f, "How far away you can mark a spot (meters).");
        // With the defaults, the marked spot explodes 3 s after the cast and deals 100 to monsters
        // within 3.5 m. The description says the caster never takes the player damage.
        AlakazamFutureDelay = c.Bind("AlakazamFutureSight", "DelaySeconds", 3f, "How long after the mark it explodes.");
        AlakazamFutureRadius = c.Bind("AlakazamFutureSight", "Radius", 3.5f, "Size of the explosion (meters).");
        AlakazamFutureEnemyDamage = c.Bind("AlakazamFutureSight", "EnemyDamage", 100, "Damage to monsters in the explosion.");
        AlakazamFuturePlayerDamage = c.Bind("AlakazamFutureSight", "PlayerDamage", 40, "Damage to other players when FriendlyFire is on (never you).");
        AlakazamFuturePropDamage = c.Bind("AlakazamFutureSight", "PropDamage", 200, "Damage to breakable objects.");

        // No range or angle is bound for Teleport; its description says it picks the teammate in
        // the look direction, or the nearest one otherwise.
        AlakazamTeleportCharges = c.Bind("AlakazamTeleport", "Charges", 1, "Max charges.");
        AlakazamTeleportRecharge = c.Bind("AlakazamTeleport", "RechargeSeconds", 60f, "Seconds for the charge to come back.");

        AlakazamReflectCharges = c.Bind("AlakazamReflect", "Charges", 1, "Max charges.");
        AlakazamReflectRecharge = c.Bind("AlakazamReflect", "RechargeSeconds", 45f, "Seconds for the charge to come back.");
        // The wall's size and placement use four entries. With the defaults, a 4 m by 3 m pane
        // stands 2.5 m in front of the caster for 8 s.
        AlakazamReflectSeconds = c.Bind("AlakazamReflect", "Seconds", 8f, "How long the glass wall stands.");
        AlakazamReflectWidth = c.Bind("AlakazamReflect", "Width", 4f, "Width of the wall (meters).");
        AlakazamReflectHeight = c.Bind("AlakazamReflect", "Height", 3f, "Height of the wall (meters).");
        AlakazamReflectDistance = c.Bind("AlakazamReflect", "Distance", 2.5f, "How far in front of you it goes up (meters).");

        AlakazamSwitchCharges = c.Bind("AlakazamAllySwitch", "Charges", 1, "Max charges.");
        AlakazamSwitchRecharge = c.Bind("AlakazamAllySwitch", "RechargeSeconds", 90f, "Seconds for the charge to come back.");
        // AimAngle is measured in degrees from the crosshair. With 12, a teammate whose direction
        // lies within 12 degrees counts, and by the description, distance and walls do not matter.
        AlakazamSwitchAngle = c.Bind("AlakazamAllySwitch", "AimAngle", 12f, "How close to your crosshair the teammate must be (degrees). Walls and distance don't matter.");
        // Like the other Secret entries, this defaults to true, so the spell is left off the spell
        // list but can still be cast by voice.
        AlakazamSwitchSecret = c.Bind("AlakazamAllySwitch", "Secret", true, "Hide Ally Switch from the wand's spell list (it still works by voice).");
    }
}
