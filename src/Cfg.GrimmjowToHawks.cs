/*
 * Registers the BepInEx settings for five wands, one private method per wand. Each method takes
 * the ConfigFile to bind into. Each Bind call gives a section, a key, a default value and a
 * description, and the returned ConfigEntry is stored in a static field of Cfg. The type of the
 * default value (string, int, float or bool) fixes the entry's type, so each field's declared type
 * must match it. The voice phrases for every wand share one "Incantations" section, while each
 * spell's numbers get a section of their own. A field stays null until its bind method has run, so
 * these methods must be called before any field is read.
 */
using BepInEx.Configuration;

namespace JujutsuWand
{
    internal static partial class Cfg
    {
        /// <summary>
        /// Binds the Grimmjow wand's display name, its five voice phrases and the numbers for each
        /// spell. Every key sits in a section named after the spell, so keys such as "Charges" can
        /// repeat without clashing. Changing a section or key string makes Bind look up a different
        /// entry, so values users already saved under the old name are no longer read.
        /// </summary>
        private static void BindGrimmjow(ConfigFile c)
        {
            // Every wand uses the key "WandName", but each sits in its own section ("GrimmjowWand"
            // here), so the entries stay separate.
            GrimmjowWandName          = c.Bind("GrimmjowWand", "WandName", "Grimmjow Wand", "Name shown in the shop and when holding the wand.");
            // All wands put their phrases in the shared "Incantations" section, so each key
            // carries the wand's name to stay unique. The default holds two spoken alternatives
            // split by "|". The description tells users to restart after a change.
            GrimmjowCeroPhrase        = c.Bind("Incantations", "GrimmjowCero", "CERO | RED CERO", "Grimmjow Wand spell. Say 'cero'. Separate alternatives with |. Restart the game after changing.");
            GrimmjowClawPhrase        = c.Bind("Incantations", "GrimmjowDesgarron", "DES GARRON | PANTHER CLAWS", "Grimmjow Wand spell. Say 'desgarron'. Separate alternatives with |. Restart the game after changing.");
            GrimmjowHierroPhrase      = c.Bind("Incantations", "GrimmjowHierro", "HIERRO | IRON SKIN", "Grimmjow Wand spell. Say 'hierro'. Separate alternatives with |. Restart the game after changing.");
            GrimmjowPesquisaPhrase    = c.Bind("Incantations", "GrimmjowPesquisa", "PESQUISA | SEARCH PULSE", "Grimmjow Wand spell. Say 'pesquisa'. Separate alternatives with |. Restart the game after changing.");
            // The description marks Pantera as the secret spell. Whether it appears in the spell
            // list is set by GrimmjowPanteraSecret at the end of this method.
            GrimmjowPanteraPhrase     = c.Bind("Incantations", "GrimmjowPantera", "GRIND PANTERA | PANTHER RELEASE", "Secret Grimmjow Wand spell. Say 'grind pantera'. Separate alternatives with |. Restart the game after changing.");

            // The literal 2 is an int, so this is a ConfigEntry<int>, while 20f on the next line
            // makes a ConfigEntry<float>. Writing 2f here would change the entry's type and break
            // the field it is assigned to.
            GrimmjowCeroCharges        = c.Bind("GrimmjowCero", "Charges", 2,    "Max charges.");
            GrimmjowCeroRecharge       = c.Bind("GrimmjowCero", "RechargeSeconds", 20f, "Seconds for each charge to come back.");
            GrimmjowCeroRange          = c.Bind("GrimmjowCero", "Range", 25f,    "How far the beam reaches (meters). It stops at walls.");
            // The charge-up delay is in seconds. The default is 0.4 s before the beam fires.
            GrimmjowCeroChargeSeconds  = c.Bind("GrimmjowCero", "ChargeSeconds", 0.4f, "How long the red light gathers in your hand before it fires.");
            // This is a radius in meters, so the default beam is about 1.8 m across.
            GrimmjowCeroWidth          = c.Bind("GrimmjowCero", "BeamRadius", 0.9f, "How thick the beam is (meters). It hits everything along it.");
            GrimmjowCeroEnemyDamage    = c.Bind("GrimmjowCero", "EnemyDamage", 75, "Damage to each monster in the beam.");
            // The description says this damage applies only with FriendlyFire on and never to the
            // caster.
            GrimmjowCeroPlayerDamage   = c.Bind("GrimmjowCero", "PlayerDamage", 30, "Damage to other players in the beam when FriendlyFire is on (never you).");
            GrimmjowCeroPropDamage     = c.Bind("GrimmjowCero", "PropDamage", 150,   "Damage to breakable objects in the beam.");

            // The section and key say "Desgarron" while the fields say "Claw". The strings are
            // what get saved to disk, so keep them as they are.
            GrimmjowClawCharges        = c.Bind("GrimmjowDesgarron", "Charges", 2, "Max charges.");
            GrimmjowClawRecharge       = c.Bind("GrimmjowDesgarron", "RechargeSeconds", 18f, "Seconds for each charge to come back.");
            GrimmjowClawRange          = c.Bind("GrimmjowDesgarron", "Range", 10f, "How far the claw slashes reach (meters).");
            // The five slashes spread over this width, so the default of 4.5 m leaves roughly 0.9
            // m per slash.
            GrimmjowClawWidth          = c.Bind("GrimmjowDesgarron", "Width", 4.5f, "How wide the five slashes spread (meters).");
            GrimmjowClawEnemyDamage    = c.Bind("GrimmjowDesgarron", "EnemyDamage", 50, "Damage to each monster the slashes reach.");
            GrimmjowClawPlayerDamage   = c.Bind("GrimmjowDesgarron", "PlayerDamage", 20, "Damage to other players the slashes reach when FriendlyFire is on (never you).");
            GrimmjowClawPropDamage     = c.Bind("GrimmjowDesgarron", "PropDamage", 90,   "Damage to breakable objects the slashes reach.");

            GrimmjowHierroCharges      = c.Bind("GrimmjowHierro", "Charges", 1, "Max charges.");
            GrimmjowHierroRecharge     = c.Bind("GrimmjowHierro", "RechargeSeconds", 45f, "Seconds for the charge to come back.");
            // With the defaults, Hierro lasts 15 s out of a 45 s recharge.
            GrimmjowHierroSeconds      = c.Bind("GrimmjowHierro", "Seconds", 15f, "How long your skin stays hard.");
            // This is a fraction, not a percentage. Going by the description, 0.5 turns a
            // 40-damage hit into 20.
            GrimmjowHierroReduction    = c.Bind("GrimmjowHierro", "DamageReduction", 0.5f, "How much less damage you take (0.5 = half).");

            GrimmjowPesquisaCharges    = c.Bind("GrimmjowPesquisa", "Charges", 1, "Max charges.");
            GrimmjowPesquisaRecharge   = c.Bind("GrimmjowPesquisa", "RechargeSeconds", 40f, "Seconds for the charge to come back.");
            // Pesquisa reveals everything within 35 m, and the description says only on the
            // caster's own screen. Compare HawksFeatherSearch, whose marks the description says
            // the whole team sees.
            GrimmjowPesquisaRadius     = c.Bind("GrimmjowPesquisa", "Radius", 35f, "Every monster and player within this distance shows through walls on your screen (meters).");
            GrimmjowPesquisaSeconds    = c.Bind("GrimmjowPesquisa", "Seconds", 8f, "How long they stay shown.");

            GrimmjowPanteraCharges     = c.Bind("GrimmjowPantera", "Charges", 1, "Max charges.");
            GrimmjowPanteraRecharge    = c.Bind("GrimmjowPantera", "RechargeSeconds", 160f, "Seconds for the charge to come back.");
            GrimmjowPanteraSeconds     = c.Bind("GrimmjowPantera", "Seconds", 30f, "How long the release lasts.");
            // This multiplies movement speed, so the default of 1.6 makes the caster 60% faster.
            GrimmjowPanteraSpeed       = c.Bind("GrimmjowPantera", "SpeedMultiplier", 1.6f, "How much faster you move.");
            // This is an int count of extra mid-air jumps, on top of the normal jump.
            GrimmjowPanteraAirJumps    = c.Bind("GrimmjowPantera", "ExtraAirJumps", 2, "Extra jumps you can make in mid-air (off walls and ledges).");
            GrimmjowPanteraClawReach   = c.Bind("GrimmjowPantera", "ClawReach", 1.8f, "Monsters this close to you are slashed by your claws (meters).");
            // Going by the descriptions, a monster that stays within 1.8 m can be slashed once
            // every 0.6 s. Over a 30 s release that is up to 50 slashes of 18, or 900 damage.
            GrimmjowPanteraClawDamage  = c.Bind("GrimmjowPantera", "ClawDamage", 18, "Damage each claw slash does (each monster at most every 0.6 s).");
            // Pantera's damage cut is smaller than Hierro's: 0.25 turns a 40-damage hit into 30.
            GrimmjowPanteraReduction   = c.Bind("GrimmjowPantera", "DamageReduction", 0.25f, "How much less damage you take while released.");
            // This bool defaults to true, which hides Pantera from the wand's list while leaving
            // the voice phrase working.
            GrimmjowPanteraSecret      = c.Bind("GrimmjowPantera", "Secret", true, "Hide Pantera from the wand's spell list (it still works by voice).");
        }

        /// <summary>
        /// Binds the Gyarados wand's name, phrases and spell numbers, in the same pattern as the
        /// other wands. Its sections are named after each spell: HydroPump, DragonDance,
        /// Intimidate, Waterfall and Twister.
        /// </summary>
        private static void BindGyarados(ConfigFile c)
        {
            GyaradosWandName            = c.Bind("GyaradosWand", "WandName", "Gyarados Wand", "Name shown in the shop and when holding the wand.");
            // This is the only Gyarados phrase whose description mentions the "|" separator. The
            // other defaults use the same "A | B" form.
            GyaradosPumpPhrase          = c.Bind("Incantations", "GyaradosHydroPump", "HYDRO PUMP | WATER PUMP", "Gyarados Wand. Say 'hydro pump' and sweep it around. Separate alternatives with |. Restart the game after changing.");
            GyaradosDancePhrase         = c.Bind("Incantations", "GyaradosDragonDance", "DRAGON DANCE | DRAGON DANCING", "Gyarados Wand. Say 'dragon dance'. Restart the game after changing.");
            GyaradosIntimidatePhrase    = c.Bind("Incantations", "GyaradosIntimidate", "INTIMIDATE | INTIMIDATION", "Gyarados Wand. Say 'intimidate'. Restart the game after changing.");
            GyaradosWaterfallPhrase     = c.Bind("Incantations", "GyaradosWaterfall", "WATERFALL | WATER FALL", "Gyarados Wand. Say 'waterfall' facing where to go. Restart the game after changing.");
            GyaradosTwisterPhrase       = c.Bind("Incantations", "GyaradosTwister", "TWISTER | WATER TWISTER", "Secret Gyarados Wand spell. Say 'twister' while aiming at the floor. Restart the game after changing.");

            GyaradosPumpCharges         = c.Bind("GyaradosHydroPump", "Charges", 2, "Max charges.");
            GyaradosPumpRecharge        = c.Bind("GyaradosHydroPump", "RechargeSeconds", 20f, "Seconds for a charge to come back.");
            // The jet pours for 1.5 s and follows where the caster looks.
            GyaradosPumpSeconds         = c.Bind("GyaradosHydroPump", "Seconds", 1.5f, "How long the jet pours (it follows where you look).");
            GyaradosPumpRange           = c.Bind("GyaradosHydroPump", "Range", 14f, "How far the jet reaches (meters).");
            // Going by the descriptions, about three hits a second over 1.5 s gives four or five
            // hits, so roughly 90 to 100 damage to a monster kept in the jet.
            GyaradosPumpEnemyDamage     = c.Bind("GyaradosHydroPump", "EnemyDamage", 20, "Damage each time the jet hits a monster (about three times a second).");
            GyaradosPumpPlayerDamage    = c.Bind("GyaradosHydroPump", "PlayerDamage", 5, "Damage to other players per hit when FriendlyFire is on.");
            GyaradosPumpPropDamage      = c.Bind("GyaradosHydroPump", "PropDamage", 50, "Damage to breakable objects per hit.");
            // Force is a float with no stated unit. The description only says it sets how hard the
            // jet shoves what it hits.
            GyaradosPumpForce           = c.Bind("GyaradosHydroPump", "Force", 18f, "How hard the jet shoves what it hits.");

            GyaradosDanceCharges        = c.Bind("GyaradosDragonDance", "Charges", 1, "Max charges.");
            GyaradosDanceRecharge       = c.Bind("GyaradosDragonDance", "RechargeSeconds", 60f, "Seconds for the charge to come back.");
            GyaradosDanceSeconds        = c.Bind("GyaradosDragonDance", "Seconds", 20f, "How long the dance's power lasts.");
            // This multiplies walk and run speed for 20 s, so 1.5 makes the caster 50% faster.
            GyaradosDanceSpeed          = c.Bind("GyaradosDragonDance", "SpeedMultiplier", 1.5f, "Your walk and run speed is multiplied by this.");
            // Going by the description, this scales Hydro Pump and Twister damage. With the
            // default, a 20-damage jet hit becomes 30 and a 12-damage Twister tick becomes 18.
            GyaradosDanceDamage         = c.Bind("GyaradosDragonDance", "DamageMultiplier", 1.5f, "Hydro Pump and Twister damage is multiplied by this.");

            GyaradosIntimidateCharges   = c.Bind("GyaradosIntimidate", "Charges", 1, "Max charges.");
            GyaradosIntimidateRecharge  = c.Bind("GyaradosIntimidate", "RechargeSeconds", 45f, "Seconds for the charge to come back.");
            // Radius picks which monsters are affected. FleeDistance on the next lines says how
            // far they try to get away, and Seconds says how long they keep backing off.
            GyaradosIntimidateRadius    = c.Bind("GyaradosIntimidate", "Radius", 10f, "Monsters within this distance flee (meters).");
            GyaradosIntimidateSeconds   = c.Bind("GyaradosIntimidate", "Seconds", 4f, "How long they back away from you (they don't attack meanwhile).");
            GyaradosIntimidateDistance  = c.Bind("GyaradosIntimidate", "FleeDistance", 8f, "How far they try to get from you (meters).");

            GyaradosWaterfallCharges    = c.Bind("GyaradosWaterfall", "Charges", 2, "Max charges.");
            GyaradosWaterfallRecharge   = c.Bind("GyaradosWaterfall", "RechargeSeconds", 30f, "Seconds for a charge to come back.");
            // This is a target height in meters. The description says a low ceiling lowers it.
            GyaradosWaterfallHeight     = c.Bind("GyaradosWaterfall", "Height", 5f, "How high the water column lifts you (meters; less under a low ceiling).");
            // This is a speed, not a distance. It applies while the column is lifting the caster.
            GyaradosWaterfallForward    = c.Bind("GyaradosWaterfall", "Forward", 5f, "How fast it carries you forward while lifting (meters per second).");

            GyaradosTwisterCharges      = c.Bind("GyaradosTwister", "Charges", 1, "Max charges.");
            GyaradosTwisterRecharge     = c.Bind("GyaradosTwister", "RechargeSeconds", 150f, "Seconds for the charge to come back.");
            // The twister wanders for 8 s and moves toward monsters at the Speed below.
            GyaradosTwisterSeconds      = c.Bind("GyaradosTwister", "Seconds", 8f, "How long the twister wanders.");
            GyaradosTwisterRadius       = c.Bind("GyaradosTwister", "Radius", 4f, "How far it reaches to suck monsters in (meters).");
            GyaradosTwisterSpeed        = c.Bind("GyaradosTwister", "Speed", 2.5f, "How fast it moves toward monsters (meters per second).");
            // Going by the descriptions, damage lands every half second. An 8 s twister gives 16
            // ticks, or up to 192 damage at the default 12, or 288 with Dragon Dance's 1.5
            // multiplier.
            GyaradosTwisterEnemyDamage  = c.Bind("GyaradosTwister", "EnemyDamage", 12, "Damage every half second to each monster caught in it.");
            GyaradosTwisterPlayerDamage = c.Bind("GyaradosTwister", "PlayerDamage", 4, "Damage every half second to other players in it when FriendlyFire is on.");
            GyaradosTwisterPropDamage   = c.Bind("GyaradosTwister", "PropDamage", 40, "Damage every half second to breakable objects in it.");
            // This bool defaults to true and hides Twister from the spell list. It can still be
            // cast by voice.
            GyaradosTwisterSecret       = c.Bind("GyaradosTwister", "Secret", true, "Hide Twister from the wand's spell list (it still works by voice).");
        }

        /// <summary>
        /// Binds the Hanami wand's name, phrases and spell numbers. The phrase keys use full spell
        /// names, while the domain's number section is the shorter "HanamiDomain".
        /// </summary>
        private static void BindHanami(ConfigFile c)
        {
            HanamiWandName               = c.Bind("HanamiWand", "WandName", "Hanami Wand", "Name shown in the shop and when holding the wand.");
            HanamiBudsPhrase             = c.Bind("Incantations", "HanamiCursedBuds", "CURSED BUDS | CURSED BUD", "Hanami Wand. Say 'cursed buds'. Separate alternatives with |. Restart the game after changing.");
            HanamiFieldPhrase            = c.Bind("Incantations", "HanamiFlowerField", "FLOWER FIELD | FIELD OF FLOWERS", "Hanami Wand. Say 'flower field'. Restart the game after changing.");
            HanamiRootsPhrase            = c.Bind("Incantations", "HanamiRootSpears", "ROOT SPEARS | ROOT SPEAR", "Hanami Wand. Say 'root spears' while aiming where they should go. Restart the game after changing.");
            // The spoken form in the description contains a colon, but the default alternatives
            // leave it out. The second alternative lets users skip the "domain expansion" prefix.
            HanamiDomainPhrase           = c.Bind("Incantations", "HanamiCeremonialSeaOfLight", "DOMAIN EXPANSION CEREMONIAL SEA OF LIGHT | CEREMONIAL SEA OF LIGHT", "Secret Hanami Wand spell. Say 'domain expansion: ceremonial sea of light'. Restart the game after changing.");

            HanamiBudsCharges            = c.Bind("HanamiCursedBuds", "Charges", 2, "Max charges.");
            // Going by the description, a cast with no monster in range hands its charge back, so
            // only casts that hit something wait the 20 s.
            HanamiBudsRecharge           = c.Bind("HanamiCursedBuds", "RechargeSeconds", 20f, "Seconds for each used charge to come back. No monster in range gives the charge back.");
            HanamiBudsRange              = c.Bind("HanamiCursedBuds", "Range", 25f, "How far the seeds fly (meters). They only go for monsters you can see.");
            // This caps the number of targets. The description says the aimed-at monster is picked
            // first, then the nearest ones fill the rest.
            HanamiBudsTargets            = c.Bind("HanamiCursedBuds", "MaxMonsters", 4, "Most monsters seeded at once (the one you aim at first, then the nearest).");
            HanamiBudsSeconds            = c.Bind("HanamiCursedBuds", "DurationSeconds", 10f, "How long the buds keep draining a monster.");
            // Going by the descriptions, 7 damage a second over 10 s drains 70 from each seeded
            // monster, and up to 4 monsters can be seeded at once.
            HanamiBudsDamagePerSecond    = c.Bind("HanamiCursedBuds", "DamagePerSecond", 7, "Damage each seeded monster takes every second (doesn't stun it).");
            HanamiBudsSeedSpeed          = c.Bind("HanamiCursedBuds", "SeedSpeed", 30f, "How fast the seeds fly (meters per second).");

            HanamiFieldCharges           = c.Bind("HanamiFlowerField", "Charges", 1, "Max charges.");
            HanamiFieldRecharge          = c.Bind("HanamiFlowerField", "RechargeSeconds", 30f, "Seconds for the charge to come back. No monster nearby gives the charge back.");
            HanamiFieldRadius            = c.Bind("HanamiFlowerField", "Radius", 14f, "Monsters this close to you get a ring of flowers (meters).");
            // The hold lasts 3 s. The description says held monsters can neither move nor attack.
            HanamiFieldSeconds           = c.Bind("HanamiFlowerField", "DurationSeconds", 3f, "How long the flowers hold the monsters (they can't move or attack).");
            HanamiFieldMaxMonsters       = c.Bind("HanamiFlowerField", "MaxMonsters", 8, "Most monsters caught at once (the nearest).");

            HanamiRootsCharges           = c.Bind("HanamiRootSpears", "Charges", 2, "Max charges.");
            HanamiRootsRecharge          = c.Bind("HanamiRootSpears", "RechargeSeconds", 15f, "Seconds for each used charge to come back.");
            HanamiRootsRange             = c.Bind("HanamiRootSpears", "Range", 18f, "How far the line of roots runs toward where you aim (meters). Walls stop it.");
            // At 24 m/s, roots take about 0.75 s to run the full 18 m default range.
            HanamiRootsSpeed             = c.Bind("HanamiRootSpears", "Speed", 24f, "How fast the roots burst out along the line (meters per second).");
            HanamiRootsRadius            = c.Bind("HanamiRootSpears", "Radius", 1.5f, "How wide each burst of roots hits (meters).");
            HanamiRootsEnemyDamage       = c.Bind("HanamiRootSpears", "EnemyDamage", 45, "Damage to each monster the roots spear (also stuns).");
            HanamiRootsPlayerDamage      = c.Bind("HanamiRootSpears", "PlayerDamage", 20, "Damage to other players in the way when FriendlyFire is on (never you).");
            HanamiRootsPropDamage        = c.Bind("HanamiRootSpears", "PropDamage", 100, "Damage to each breakable object in the way.");
            // A value of 0 turns the pin off while the damage and stun remain, going by the
            // description.
            HanamiRootsPinSeconds        = c.Bind("HanamiRootSpears", "PinSeconds", 1.5f, "How long a speared monster stays pinned in place (0 = not at all).");

            // Note the section here is "HanamiDomain", not "HanamiCeremonialSeaOfLight" as used
            // for the phrase key.
            HanamiDomainCharges          = c.Bind("HanamiDomain", "Charges", 1, "Max charges.");
            HanamiDomainRecharge         = c.Bind("HanamiDomain", "RechargeSeconds", 150f, "Seconds for the charge to come back.");
            HanamiDomainRadius           = c.Bind("HanamiDomain", "Radius", 13f, "Size of the domain (meters). It stays where you cast it.");
            HanamiDomainSeconds          = c.Bind("HanamiDomain", "DurationSeconds", 15f, "How long the domain lasts.");
            HanamiDomainDrain            = c.Bind("HanamiDomain", "DrainPerSecond", 8, "Life drained from every monster inside each second (doesn't stun).");
            HanamiDomainPropDrain        = c.Bind("HanamiDomain", "PropDrainPerSecond", 15, "Damage to every breakable object inside each second (never valuables).");
            // Going by the description, each monster drained for 8 heals the caster 4 at a share
            // of 0.5. Objects instead give a flat 1 health each.
            HanamiDomainHealShare        = c.Bind("HanamiDomain", "HealShare", 0.5f, "Share of the life drained from monsters that heals you (0.5 = half). Objects give 1 health each.");
            // This caps the heal. Four monsters at 4 each would give 16 a second, which this
            // default trims to 15.
            HanamiDomainMaxHealPerSecond = c.Bind("HanamiDomain", "MaxHealPerSecond", 15, "Most health you get back each second.");
            HanamiDomainSecret           = c.Bind("HanamiDomain", "Secret", true, "Hide the domain expansion from the wand's spell list (it still works by voice).");
        }

        /// <summary>
        /// Binds the Hashirama wand's name, phrases and spell numbers. The calls are split over two
        /// lines each, but they behave the same as the single-line calls in the other methods.
        /// </summary>
        private static void BindHashirama(ConfigFile c)
        {
            HashiramaWandName = c.Bind("HashiramaWand", "WandName", "Hashirama Wand",
                "Name shown in the shop and when holding the wand.");

            // This default has only one alternative, so "wood dragon" is the only phrase unless
            // users add others with "|".
            HashiramaDragonPhrase = c.Bind("Incantations", "HashiramaWoodDragon", "WOOD DRAGON",
                "Hashirama Wand. Say 'wood dragon' while aiming at a monster. Separate alternatives with |. Restart the game after changing.");
            HashiramaForestPhrase = c.Bind("Incantations", "HashiramaDeepForest", "DEEP FOREST",
                "Hashirama Wand. Say 'deep forest' while aiming where the forest should grow. Restart the game after changing.");
            // Three alternatives cover the full "sage art" form, the short form and a plural.
            HashiramaGatePhrase  = c.Bind("Incantations", "HashiramaGateOfGod", "SAGE ART GATE OF GOD | GATE OF GOD | GATES OF GOD",
                "Hashirama Wand. Say 'sage art: gate of god' (or just 'gate of god'). Restart the game after changing.");
            HashiramaHandsPhrase = c.Bind("Incantations", "HashiramaThousandHands", "THOUSAND HANDS",
                "Hashirama Wand. Say 'thousand hands'. Restart the game after changing.");

            // WoodDragon
            HashiramaDragonCharges     = c.Bind("HashiramaWoodDragon", "Charges", 1,
                "Max charges.");
            // The single charge returns after 45 s.
            HashiramaDragonRecharge    = c.Bind("HashiramaWoodDragon", "RechargeSeconds", 45f,
                "Seconds for the charge to come back.");
            HashiramaDragonRange       = c.Bind("HashiramaWoodDragon", "Range", 30f,
                "How far away the monster you aim at can be (meters).");
            HashiramaDragonSeconds     = c.Bind("HashiramaWoodDragon", "HoldSeconds", 6f,
                "How long the dragon holds and drains it.");
            // This entry is a float (18f), unlike most damage settings here, which are ints. Going
            // by the description, 18 a second over the 6 s hold drains 108, more than the 100 most
            // monsters have.
            HashiramaDragonDps         = c.Bind("HashiramaWoodDragon", "DamagePerSecond", 18f,
                "Health drained from a monster each second (most have 100).");
            HashiramaDragonPlayerDps   = c.Bind("HashiramaWoodDragon", "PlayerDamagePerSecond", 8f,
                "Health drained from another player each second when FriendlyFire is on (never you).");
            // At the default 0.5, a full 6 s hold on a monster heals the caster about 54. At 0, it
            // heals nothing.
            HashiramaDragonHeal        = c.Bind("HashiramaWoodDragon", "HealShare", 0.5f,
                "Part of the drained health that heals you (0.5 = half, 0 = none).");

            // DeepForest
            HashiramaForestCharges      = c.Bind("HashiramaDeepForest", "Charges", 1,
                "Max charges.");
            HashiramaForestRecharge     = c.Bind("HashiramaDeepForest", "RechargeSeconds", 60f,
                "Seconds for the charge to come back.");
            HashiramaForestRange        = c.Bind("HashiramaDeepForest", "Range", 22f,
                "How far away the middle of the forest can be (where you aim; meters).");
            HashiramaForestRadius       = c.Bind("HashiramaDeepForest", "Radius", 9f,
                "How far the forest spreads from its middle (meters).");
            // This is a cap. The description says fewer trees grow where there is no room.
            HashiramaForestTrees        = c.Bind("HashiramaDeepForest", "Trees", 12,
                "Most trees that grow (fewer where there's no room).");
            HashiramaForestSeconds      = c.Bind("HashiramaDeepForest", "DurationSeconds", 20f,
                "How long the trees stand before sinking back into the floor.");
            // Monsters stay tangled for 5 s, while the trees themselves stand for the 20 s
            // DurationSeconds.
            HashiramaForestTangleSeconds = c.Bind("HashiramaDeepForest", "TangleSeconds", 5f,
                "How long monsters inside the forest are held by the branches.");
            HashiramaForestTangleDamage = c.Bind("HashiramaDeepForest", "TangleDamage", 15,
                "Damage to each monster the branches catch.");
            // This bool is described as host-only. Turning it off makes the trees scenery that can
            // be walked through.
            HashiramaForestBlocks       = c.Bind("HashiramaDeepForest", "TreesBlockPaths", true,
                "Host only. The trees are solid and monsters walk around them. Turn off to make them scenery you can walk through.");

            // GateOfGod
            HashiramaGateCharges       = c.Bind("HashiramaGateOfGod", "Charges", 1,
                "Max charges.");
            HashiramaGateRecharge      = c.Bind("HashiramaGateOfGod", "RechargeSeconds", 50f,
                "Seconds for the charge to come back.");
            // This int sets the number of gates. With the 14 m Length below, five gates land about
            // 2.8 m apart.
            HashiramaGateCount         = c.Bind("HashiramaGateOfGod", "Gates", 5,
                "How many gates slam down in the row.");
            HashiramaGateLength        = c.Bind("HashiramaGateOfGod", "Length", 14f,
                "How far in front of you the row of gates reaches (meters). It's about 5 m wide.");
            // The pin lasts 6 s. The player-damage description says players under the gates are
            // pinned too.
            HashiramaGatePinSeconds    = c.Bind("HashiramaGateOfGod", "PinSeconds", 6f,
                "How long everything under the gates stays pinned to the floor.");
            HashiramaGateEnemyDamage   = c.Bind("HashiramaGateOfGod", "EnemyDamage", 35,
                "Damage to each monster a gate lands on.");
            HashiramaGatePlayerDamage  = c.Bind("HashiramaGateOfGod", "PlayerDamage", 20,
                "Damage to other players under the gates when FriendlyFire is on (never you). They're pinned too.");
            HashiramaGatePropDamage    = c.Bind("HashiramaGateOfGod", "PropDamage", 80,
                "Damage to breakable objects under the gates.");

            // ThousandHands
            HashiramaHandsCharges       = c.Bind("HashiramaThousandHands", "Charges", 1,
                "Max charges.");
            HashiramaHandsRecharge      = c.Bind("HashiramaThousandHands", "RechargeSeconds", 150f,
                "Seconds for the charge to come back.");
            HashiramaHandsDuration      = c.Bind("HashiramaThousandHands", "DurationSeconds", 8f,
                "How long the statue stays and strikes.");
            HashiramaHandsRadius        = c.Bind("HashiramaThousandHands", "Radius", 22f,
                "Monsters within this distance of you get struck (meters).");
            // Going by the descriptions, an 8 s statue striking every 0.35 s gives about 22
            // strikes. At 2 palms each, that is up to about 45 palms.
            HashiramaHandsInterval      = c.Bind("HashiramaThousandHands", "StrikeIntervalSeconds", 0.35f,
                "Seconds between strikes. Each strike brings down several palms at once.");
            // The description says the palms land on different monsters when there are several, so
            // a lone monster may take both.
            HashiramaHandsPalms         = c.Bind("HashiramaThousandHands", "PalmsPerStrike", 2,
                "Palms that come down together on each strike (on different monsters when there are several).");
            HashiramaHandsPalmRadius    = c.Bind("HashiramaThousandHands", "PalmRadius", 2.5f,
                "Size of the area each palm smashes (meters).");
            // This damage is per palm. Going by the description, it also stuns and knocks down.
            HashiramaHandsEnemyDamage   = c.Bind("HashiramaThousandHands", "EnemyDamage", 50,
                "Damage per palm to monsters. Also stuns and knocks down.");
            HashiramaHandsPlayerDamage  = c.Bind("HashiramaThousandHands", "PlayerDamage", 25,
                "Damage per palm to other players when FriendlyFire is on (never you).");
            HashiramaHandsPropDamage    = c.Bind("HashiramaThousandHands", "PropDamage", 100,
                "Damage per palm to breakable objects.");
        }

        /// <summary>
        /// Binds the Hawks wand's name, then each spell's phrase directly followed by that spell's
        /// numbers, rather than grouping all phrases first. The order only affects reading, since
        /// each Bind is looked up by its section and key.
        /// </summary>
        private static void BindHawks(ConfigFile c)
        {
            HawksWandName              = c.Bind("HawksWand", "WandName", "Hawks Wand", "Name shown in the shop and when holding the wand.");
            // Like every other phrase, this goes in the shared "Incantations" section, under a key
            // prefixed with the wand name.
            HawksFeatherBladesPhrase   = c.Bind("Incantations", "HawksFeatherBlades", "FEATHER BLADES | RED FEATHERS", "Hawks Wand. Say 'feather blades' while aiming. Separate alternatives with |. Restart the game after changing.");
            HawksFeatherBladesCharges  = c.Bind("HawksFeatherBlades", "Charges", 3, "Max charges.");
            HawksFeatherBladesRecharge = c.Bind("HawksFeatherBlades", "RechargeSeconds", 15f, "Seconds for each charge to come back.");
            HawksFeatherBladesCount    = c.Bind("HawksFeatherBlades", "Count", 8, "How many feathers fly out.");
            // The spread is in degrees either side of the aim, so 14 makes a 28° fan. With 8
            // feathers, they sit about 4° apart if evenly spaced.
            HawksFeatherBladesSpread   = c.Bind("HawksFeatherBlades", "Spread", 14f, "How wide the fan of feathers is (degrees either side).");
            HawksFeatherBladesRange    = c.Bind("HawksFeatherBlades", "Range", 25f, "How far the feathers fly (meters).");
            // This damage is per feather, so a monster caught by all 8 feathers could take up to
            // 144.
            HawksFeatherBladesEnemyDamage = c.Bind("HawksFeatherBlades", "EnemyDamage", 18, "Damage each feather does to a monster.");
            HawksFeatherBladesPlayerDamage= c.Bind("HawksFeatherBlades", "PlayerDamage", 8, "Damage each feather does to another player (FriendlyFire on).");
            HawksFeatherBladesPropDamage = c.Bind("HawksFeatherBlades", "PropDamage", 40, "Damage each feather does to breakable objects.");

            HawksFeatherSavePhrase     = c.Bind("Incantations", "HawksFeatherSave", "FEATHER SAVE | FEATHER DRAG", "Hawks Wand. Say 'feather save'. Separate alternatives with |. Restart the game after changing.");
            HawksFeatherSaveCharges    = c.Bind("HawksFeatherSave", "Charges", 2, "Max charges.");
            HawksFeatherSaveRecharge   = c.Bind("HawksFeatherSave", "RechargeSeconds", 30f, "Seconds for each charge to come back.");
            HawksFeatherSaveRange      = c.Bind("HawksFeatherSave", "Range", 14f, "How far in front of you the feathers reach (meters).");
            // This is degrees either side, so 50 makes a 100° cone out to the 14 m range.
            HawksFeatherSaveCone       = c.Bind("HawksFeatherSave", "Cone", 50f, "How wide the cone in front of you is (degrees either side).");
            HawksFeatherSaveMaxMonsters= c.Bind("HawksFeatherSave", "MaxMonsters", 4, "Most monsters dragged per cast.");
            // Up to 4 monsters are dragged 10 m away and then dazed for StunSeconds, going by the
            // descriptions.
            HawksFeatherSaveDistance   = c.Bind("HawksFeatherSave", "Distance", 10f, "How far each monster is dragged away from you (meters).");
            HawksFeatherSaveStunSeconds= c.Bind("HawksFeatherSave", "StunSeconds", 2f, "How long a dragged monster stays dazed after landing.");

            HawksFierceWingsPhrase     = c.Bind("Incantations", "HawksFierceWings", "FIERCE WINGS | RED WINGS", "Hawks Wand. Say 'fierce wings'. Separate alternatives with |. Restart the game after changing.");
            HawksFierceWingsCharges    = c.Bind("HawksFierceWings", "Charges", 1, "Max charges.");
            HawksFierceWingsRecharge   = c.Bind("HawksFierceWings", "RechargeSeconds", 90f, "Seconds for the charge to come back.");
            HawksFierceWingsDuration   = c.Bind("HawksFierceWings", "Duration", 20f, "How long you can fly.");
            // Going by the description, the caster flies where they look, while jump climbs and
            // crouch dives at the Climb speed below.
            HawksFierceWingsSpeed      = c.Bind("HawksFierceWings", "Speed", 12f, "Flying speed (meters per second). Fly where you look; jump climbs, crouch dives.");
            // This is the vertical speed used while jump or crouch is held, in meters per second.
            HawksFierceWingsClimb      = c.Bind("HawksFierceWings", "Climb", 7f, "Up/down speed while holding jump or crouch.");

            HawksFeatherSearchPhrase   = c.Bind("Incantations", "HawksFeatherSearch", "FEATHER SEARCH | FEATHER SCOUT", "Hawks Wand. Say 'feather search'. Separate alternatives with |. Restart the game after changing.");
            HawksFeatherSearchCharges  = c.Bind("HawksFeatherSearch", "Charges", 1, "Max charges.");
            HawksFeatherSearchRecharge = c.Bind("HawksFeatherSearch", "RechargeSeconds", 45f, "Seconds for the charge to come back.");
            HawksFeatherSearchRadius   = c.Bind("HawksFeatherSearch", "Radius", 40f, "Every monster within this distance of you is marked (meters).");
            // Going by the description, the marks show through walls to the whole team for 12 s.
            HawksFeatherSearchSeconds  = c.Bind("HawksFeatherSearch", "Seconds", 12f, "How long the marks show (through walls, for your whole team).");

            // The description calls this the secret Hawks spell. Its visibility is set by
            // HawksFeatherStormSecret at the end of this method.
            HawksFeatherStormPhrase    = c.Bind("Incantations", "HawksFeatherStorm", "FEATHER STORM | CRIMSON STORM", "Hawks Wand. Secret Hawks Wand spell. Say 'feather storm'. Separate alternatives with |. Restart the game after changing.");
            HawksFeatherStormCharges   = c.Bind("HawksFeatherStorm", "Charges", 1, "Max charges.");
            HawksFeatherStormRecharge  = c.Bind("HawksFeatherStorm", "RechargeSeconds", 150f, "Seconds for the charge to come back.");
            HawksFeatherStormDuration  = c.Bind("HawksFeatherStorm", "Duration", 6f, "How long the storm lasts.");
            HawksFeatherStormRadius    = c.Bind("HawksFeatherStorm", "Radius", 9f, "Size of the storm around you (meters).");
            // A 6 s storm cutting every 0.4 s gives 15 cuts. At the default 14 damage per cut,
            // that is up to 210 to a monster that stays within the 9 m radius.
            HawksFeatherStormTick      = c.Bind("HawksFeatherStorm", "Tick", 0.4f, "Seconds between cuts.");
            HawksFeatherStormEnemyDamage = c.Bind("HawksFeatherStorm", "EnemyDamage", 14, "Damage to each monster in the storm per cut.");
            HawksFeatherStormPlayerDamage= c.Bind("HawksFeatherStorm", "PlayerDamage", 4, "Damage to other players per cut (FriendlyFire on).");
            HawksFeatherStormPropDamage = c.Bind("HawksFeatherStorm", "PropDamage", 40, "Damage to breakable objects per cut.");
            // This bool defaults to true, which keeps Feather Storm off the spell list while the
            // voice phrase still works.
            HawksFeatherStormSecret    = c.Bind("HawksFeatherStorm", "Secret", true, "Hide Feather Storm from the wand's spell list (it still works by voice).");
        }
    }
}
