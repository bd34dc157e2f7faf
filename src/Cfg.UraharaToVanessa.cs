/*
 * Declares the BepInEx configuration entries for five wands: Urahara, Uraraka, Uryu, Usopp and
 * Vanessa. Each Bind method takes the same ConfigFile and binds one wand's entries. These are its
 * display name, its voice phrases in the shared Incantations section, and a section per spell
 * holding charges, recharge time and tuning numbers. Each returned entry is stored in a static
 * member of the partial Cfg class. No two section and key pairs here repeat, so the methods share
 * nothing but the ConfigFile. They can run in any order, and each entry exists only once its
 * method has run.
 */
namespace JujutsuWand
{
    internal static partial class Cfg
    {
        /// <summary>
        /// Binds the wand name first, then all five incantation phrases, then one block per spell
        /// in the same order as the phrases. Aratame's block comes last and ends with its Secret
        /// flag.
        /// </summary>
        private static void BindUrahara(BepInEx.Configuration.ConfigFile c)
        {
            // ConfigFile.Bind creates the entry with this default and description only when the
            // file lacks the key. If a saved config already holds a value, that value is used, so
            // editing a default here leaves existing players' settings unchanged.
            UraharaWandName  = c.Bind("UraharaWand", "WandName", "Urahara Wand", "Name shown in the shop and when holding the wand.");
            // Phrases are upper-case renderings of how the words sound, with alternatives
            // separated by " | ". The key names the spell ("UraharaNakeBenihime") rather than
            // matching the member name. It is the key that ties the entry to the file, so renaming
            // the member is harmless but renaming the key starts a fresh entry at its default.
            UraharaNakePhrase = c.Bind("Incantations", "UraharaNakeBenihime", "CRY BENNY HE MAY | NAH KAY BENNY HE MAY", "Urahara Wand. Say 'cry, Benihime' (heard as CRY BENNY HE MAY). Separate alternatives with |. Restart the game after changing.");
            UraharaShibariPhrase = c.Bind("Incantations", "UraharaShibariBenihime", "BIND BENNY HE MAY | SHE BARRY", "Urahara Wand. Say 'bind, Benihime' (or 'shibari', heard as SHE BARRY). Restart the game after changing.");
            UraharaGatePhrase = c.Bind("Incantations", "UraharaGate", "SPIRIT GATE | PLACE A SPIRIT GATE", "Urahara Wand. Say 'spirit gate' to place a gate at your feet; say it again somewhere else for the second one. Restart the game after changing.");
            UraharaDecoyPhrase = c.Bind("Incantations", "UraharaDecoyBody", "DECOY BODY | FAKE BODY", "Urahara Wand. Say 'decoy body' or 'fake body'. Restart the game after changing.");
            UraharaAratamePhrase = c.Bind("Incantations", "UraharaAratame", "ARA TAH MAY | REBUILD EVERYTHING", "Secret Urahara Wand spell. Say 'aratame' (heard as ARA TAH MAY) or 'rebuild everything'. Restart the game after changing.");

            // The type of each default picks the entry's type through Bind<T>: 3 gives an int
            // entry and 15f a float entry. Writing 15 for a float setting would bind an int entry
            // instead, and it would no longer fit a member meant to hold a float entry.
            UraharaNakeCharges = c.Bind("UraharaNakeBenihime", "Charges", 3, "Max charges.");
            UraharaNakeRecharge = c.Bind("UraharaNakeBenihime", "RechargeSeconds", 15f, "Seconds for each used charge to come back.");
            // Range and Speed together bound the flight: at the defaults a 30 meter throw at 28
            // meters per second takes a little over one second.
            UraharaNakeRange = c.Bind("UraharaNakeBenihime", "Range", 30f, "How far the crimson blast flies (meters).");
            UraharaNakeSpeed = c.Bind("UraharaNakeBenihime", "Speed", 28f, "How fast it flies (meters per second).");
            UraharaNakeRadius = c.Bind("UraharaNakeBenihime", "BlastRadius", 3f, "Size of the explosion where it hits (meters).");
            UraharaNakeEnemyDamage = c.Bind("UraharaNakeBenihime", "EnemyDamage", 65, "Damage to monsters in the explosion.");
            // Damage is split three ways (monsters, other players, breakable objects), and each of
            // the three has its own key in the section. The PlayerDamage value of 25 is kept well
            // under EnemyDamage 65.
            UraharaNakePlayerDamage = c.Bind("UraharaNakeBenihime", "PlayerDamage", 25, "Damage to other players in it when FriendlyFire is on (never you).");
            UraharaNakePropDamage = c.Bind("UraharaNakeBenihime", "PropDamage", 120, "Damage to breakable objects in it.");

            // Each spell gets its own section, so keys like "Charges" and "RechargeSeconds" recur
            // across sections without clashing.
            UraharaShibariCharges = c.Bind("UraharaShibariBenihime", "Charges", 2, "Max charges.");
            UraharaShibariRecharge = c.Bind("UraharaShibariBenihime", "RechargeSeconds", 30f, "Seconds for each used charge to come back. No floor under the crosshair gives the charge back.");
            UraharaShibariRange = c.Bind("UraharaShibariBenihime", "Range", 25f, "How far you can fling the net (meters).");
            UraharaShibariRadius = c.Bind("UraharaShibariBenihime", "Radius", 4f, "Size of the net (meters).");
            // HoldSeconds is a float duration, while the EnemyDamage beside it is an int amount
            // dealt once per tangled monster.
            UraharaShibariSeconds = c.Bind("UraharaShibariBenihime", "HoldSeconds", 5f, "How long monsters under the net stay tangled.");
            UraharaShibariEnemyDamage = c.Bind("UraharaShibariBenihime", "EnemyDamage", 10, "Damage to each tangled monster.");

            // Gates default to two charges, matching a pair of gates.
            UraharaGateCharges = c.Bind("UraharaGate", "Charges", 2, "Max charges (one per gate).");
            UraharaGateRecharge = c.Bind("UraharaGate", "RechargeSeconds", 60f, "Seconds for each used charge to come back.");
            // Seconds starts counting only once the second gate is down, according to its
            // description. The 2 second CooldownSeconds below is kept far shorter than this 60
            // second lifetime.
            UraharaGateSeconds = c.Bind("UraharaGate", "Seconds", 60f, "How long the gates stay open after the second one is placed. A third gate replaces the oldest.");
            // UseRadius is a float distance in meters (0.9), small enough that a player has to
            // step nearly onto the gate.
            UraharaGateUseRadius = c.Bind("UraharaGate", "UseRadius", 0.9f, "How close a player must step to a gate to go through (meters).");
            UraharaGateCooldown = c.Bind("UraharaGate", "CooldownSeconds", 2f, "After going through, a player can't use the gates again for this long (so they don't bounce back).");

            UraharaDecoyCharges = c.Bind("UraharaDecoyBody", "Charges", 1, "Max charges.");
            UraharaDecoyRecharge = c.Bind("UraharaDecoyBody", "RechargeSeconds", 70f, "Seconds for the charge to come back.");
            // DecoySeconds (10) and HideSeconds (8) are separate timers, and the description ties
            // HideSeconds to leaving the body rather than to the blast.
            UraharaDecoySeconds = c.Bind("UraharaDecoyBody", "DecoySeconds", 10f, "How long the decoy body stands before it blows up.");
            UraharaDecoyHideSeconds = c.Bind("UraharaDecoyBody", "HideSeconds", 8f, "How long you're invisible after leaving it (to monsters and other players).");
            // LureRadius of 25 meters is far wider than the 3.5 meter BlastRadius, so most lured
            // monsters can sit outside the explosion.
            UraharaDecoyLureRadius = c.Bind("UraharaDecoyBody", "LureRadius", 25f, "Monsters within this distance go after the decoy (meters).");
            UraharaDecoyBlastRadius = c.Bind("UraharaDecoyBody", "BlastRadius", 3.5f, "Size of the explosion when it blows up (meters).");
            UraharaDecoyBlastDamage = c.Bind("UraharaDecoyBody", "BlastDamage", 50, "Damage to monsters in the explosion.");

            UraharaAratameCharges = c.Bind("UraharaAratame", "Charges", 1, "Max charges.");
            UraharaAratameRecharge = c.Bind("UraharaAratame", "RechargeSeconds", 150f, "Seconds for the charge to come back.");
            // Radius is one distance shared by the heal, the monster hold and the door unlock
            // entries that follow.
            UraharaAratameRadius = c.Bind("UraharaAratame", "Radius", 12f, "How far around you things are re-formed (meters).");
            // Heal is an int amount, while HoldSeconds next to it is a float.
            UraharaAratameHeal = c.Bind("UraharaAratame", "Heal", 60, "Health every player in range gets back (you included).");
            UraharaAratameHoldSeconds = c.Bind("UraharaAratame", "HoldSeconds", 4f, "Monsters in range are re-formed in place: held still for this long.");
            // UnlocksDoors and Secret are bool entries, stored in the file as true or false.
            UraharaAratameUnlocks = c.Bind("UraharaAratame", "UnlocksDoors", true, "Locked doors in range that don't need a key are re-formed unlocked.");
            // Every wand's secret spell has a Secret entry defaulting to true, in its own section.
            // According to the descriptions, the flag hides the spell from the list while voice
            // casting still works.
            UraharaAratameSecret = c.Bind("UraharaAratame", "Secret", true, "Hide Aratame from the wand's spell list (it still works by voice).");
        }

        /// <summary>
        /// Unlike the Urahara method, each incantation here is bound right before its own spell's
        /// settings, so a phrase and its section sit together in this method. That order doesn't
        /// change the file, since the phrases still go to the shared Incantations section.
        /// </summary>
        private static void BindUraraka(BepInEx.Configuration.ConfigFile c)
        {
            UrarakaWandName  = c.Bind("UrarakaWand", "WandName", "Uraraka Wand", "Name shown in the shop and when holding the wand.");
            // The key "UrarakaMeteorShower" matches the name of the section bound on the next
            // line. The same pairing repeats for the other four spells.
            UrarakaMeteorPhrase = c.Bind("Incantations", "UrarakaMeteorShower", "METEOR SHOWER | RUBBLE RAIN", "Uraraka Wand spell. Say 'meteor shower'. Separate alternatives with |. Restart the game after changing.");
            UrarakaMeteorCharges = c.Bind("UrarakaMeteorShower", "Charges", 2, "Max charges.");
            UrarakaMeteorRecharge = c.Bind("UrarakaMeteorShower", "RechargeSeconds", 25f, "Seconds for a charge to come back.");
            UrarakaMeteorRange = c.Bind("UrarakaMeteorShower", "Range", 30f, "How far away you can aim the shower (meters).");
            UrarakaMeteorRadius = c.Bind("UrarakaMeteorShower", "Radius", 3.5f, "Size of the area the rubble falls on (meters).");
            // Rocks is an int count and Seconds a float duration. The defaults drop 10 rocks over
            // 1.5 seconds, and each rock deals its own EnemyDamage, so 10 rocks at 25 could deal
            // up to 250.
            UrarakaMeteorRocks = c.Bind("UrarakaMeteorShower", "Rocks", 10, "How many rocks fall.");
            UrarakaMeteorSeconds = c.Bind("UrarakaMeteorShower", "Seconds", 1.5f, "How long the rocks keep falling.");
            UrarakaMeteorEnemyDamage = c.Bind("UrarakaMeteorShower", "EnemyDamage", 25, "Damage each rock does to a monster it lands on.");
            UrarakaMeteorPlayerDamage = c.Bind("UrarakaMeteorShower", "PlayerDamage", 10, "Damage to other players when FriendlyFire is on (never you).");
            UrarakaMeteorPropDamage = c.Bind("UrarakaMeteorShower", "PropDamage", 40, "Damage each rock does to breakable objects.");

            UrarakaReleasePhrase = c.Bind("Incantations", "UrarakaGravityRelease", "GRAVITY RELEASE | FLOAT AND DROP", "Uraraka Wand spell. Say 'gravity release'. Separate alternatives with |. Restart the game after changing.");
            UrarakaReleaseCharges = c.Bind("UrarakaGravityRelease", "Charges", 2, "Max charges.");
            UrarakaReleaseRecharge = c.Bind("UrarakaGravityRelease", "RechargeSeconds", 30f, "Seconds for a charge to come back.");
            UrarakaReleaseRange = c.Bind("UrarakaGravityRelease", "Range", 25f, "How far away the monster can be (meters).");
            // Height is a ceiling on the lift. Its description says a lower room ceiling lowers it
            // further, so 3.5 meters is a maximum, not a fixed value.
            UrarakaReleaseHeight = c.Bind("UrarakaGravityRelease", "Height", 3.5f, "Highest it floats (meters; lower if the ceiling is lower).");
            UrarakaReleaseHoldSeconds = c.Bind("UrarakaGravityRelease", "HoldSeconds", 2.5f, "How long it hangs helpless in the air before it drops.");
            // This single damage figure is the only harm the spell does, dealt when the monster
            // lands after HoldSeconds.
            UrarakaReleaseEnemyDamage = c.Bind("UrarakaGravityRelease", "EnemyDamage", 45, "Damage when it hits the floor.");

            UrarakaZeroGPhrase = c.Bind("Incantations", "UrarakaZeroGravity", "ZERO GRAVITY | WEIGHTLESS TOUCH", "Uraraka Wand spell. Say 'zero gravity'. Separate alternatives with |. Restart the game after changing.");
            UrarakaZeroGCharges = c.Bind("UrarakaZeroGravity", "Charges", 2, "Max charges.");
            UrarakaZeroGRecharge = c.Bind("UrarakaZeroGravity", "RechargeSeconds", 35f, "Seconds for a charge to come back.");
            // Reach (6 m) is a short touch distance, much shorter than the ranges of the aimed
            // spells.
            UrarakaZeroGReach = c.Bind("UrarakaZeroGravity", "Reach", 6f, "How far away the teammate or object you touch can be (meters).");
            UrarakaZeroGSeconds = c.Bind("UrarakaZeroGravity", "Seconds", 10f, "How long they stay weightless.");
            // Speed and Climb are separate rates in meters per second, one for horizontal drift
            // and one for vertical. Float below uses the same split with its own defaults (5 and
            // 3).
            UrarakaZeroGSpeed = c.Bind("UrarakaZeroGravity", "Speed", 4f, "How fast a weightless teammate drifts (meters per second).");
            UrarakaZeroGClimb = c.Bind("UrarakaZeroGravity", "Climb", 3f, "How fast a weightless teammate rises or sinks (meters per second).");

            UrarakaFloatPhrase = c.Bind("Incantations", "UrarakaFloat", "FLOAT AWAY | SELF FLOAT", "Uraraka Wand spell. Say 'float away'. Separate alternatives with |. Restart the game after changing.");
            UrarakaFloatCharges = c.Bind("UrarakaFloat", "Charges", 1, "Max charges.");
            UrarakaFloatRecharge = c.Bind("UrarakaFloat", "RechargeSeconds", 45f, "Seconds for a charge to come back.");
            UrarakaFloatSeconds = c.Bind("UrarakaFloat", "Seconds", 15f, "How long you float.");
            UrarakaFloatSpeed = c.Bind("UrarakaFloat", "Speed", 5f, "How fast you drift where you look (meters per second).");
            UrarakaFloatClimb = c.Bind("UrarakaFloat", "Climb", 3f, "How fast you rise or sink with jump and crouch (meters per second).");

            // The Weightless Field key reuses the words "WEIGHTLESS FIELD" as one alternative in
            // its own phrase. The member names say Field while the section says WeightlessField.
            UrarakaFieldPhrase = c.Bind("Incantations", "UrarakaWeightlessField", "NO GRAVITY ZONE | WEIGHTLESS FIELD", "Secret Uraraka Wand spell. Say 'no gravity zone'. Separate alternatives with |. Restart the game after changing.");
            UrarakaFieldCharges = c.Bind("UrarakaWeightlessField", "Charges", 1, "Max charges.");
            UrarakaFieldRecharge = c.Bind("UrarakaWeightlessField", "RechargeSeconds", 150f, "Seconds for a charge to come back.");
            UrarakaFieldRadius = c.Bind("UrarakaWeightlessField", "Radius", 15f, "Everything this close to you floats (meters).");
            UrarakaFieldSeconds = c.Bind("UrarakaWeightlessField", "Seconds", 6f, "How long it floats.");
            // Height and Radius are both float meters. Height caps the lift, and Radius sets who
            // is caught.
            UrarakaFieldHeight = c.Bind("UrarakaWeightlessField", "Height", 3f, "Highest things float (meters; lower under a low ceiling).");
            // Field damage is split into monster and prop entries with no player entry, unlike the
            // meteor shower above.
            UrarakaFieldEnemyDamage = c.Bind("UrarakaWeightlessField", "EnemyDamage", 60, "Damage to each monster when it crashes back down.");
            UrarakaFieldPropDamage = c.Bind("UrarakaWeightlessField", "PropDamage", 60, "Damage to breakable objects when they crash back down.");
            UrarakaFieldSecret = c.Bind("UrarakaWeightlessField", "Secret", true, "Hide No Gravity Zone from the wand's spell list (it still works by voice).");
        }

        /// <summary>
        /// Binds all five phrases before any spell section, as the Urahara method does. The Letzt
        /// Stil phrase is marked secret in its description.
        /// </summary>
        private static void BindUryu(BepInEx.Configuration.ConfigFile c)
        {
            UryuWandName = c.Bind("UryuWand", "WandName", "Uryu Wand", "Name shown in the shop and when holding the wand.");
            // Member names shorten the spells (Regen, Seele, Hiren, Sense, Letzt), while the file
            // keys keep the full names such as "UryuLichtRegen". A maintainer searching the config
            // file should search by key.
            UryuRegenPhrase = c.Bind("Incantations", "UryuLichtRegen", "LICHT REGEN | LIGHT RAIN", "Uryu Wand spell. Say 'licht regen'. Separate alternatives with |. Restart the game after changing.");
            UryuSeelePhrase = c.Bind("Incantations", "UryuSeeleSchneider", "SEELE SCHNEIDER | SOUL CUTTER", "Uryu Wand spell. Say 'seele schneider'. Separate alternatives with |. Restart the game after changing.");
            UryuHirenPhrase = c.Bind("Incantations", "UryuHirenkyaku", "HIREN KYAH KOO | FLYING SCREEN STEP", "Uryu Wand spell. Say 'hirenkyaku'. Separate alternatives with |. Restart the game after changing.");
            UryuSensePhrase = c.Bind("Incantations", "UryuReishiSense", "REISHI SENSE | SENSE SPIRITS", "Uryu Wand spell. Say 'reishi sense'. Separate alternatives with |. Restart the game after changing.");
            UryuLetztPhrase = c.Bind("Incantations", "UryuLetztStil", "LETZ STIL | QUINCY FINAL FORM", "Secret Uryu Wand spell. Say 'letzt stil'. Separate alternatives with |. Restart the game after changing.");

            UryuRegenCharges = c.Bind("UryuLichtRegen", "Charges", 2, "Max charges.");
            UryuRegenRecharge = c.Bind("UryuLichtRegen", "RechargeSeconds", 25f, "Seconds for each charge to come back.");
            UryuRegenRange = c.Bind("UryuLichtRegen", "Range", 35f, "How far away you can call the arrow rain down (meters).");
            UryuRegenRadius = c.Bind("UryuLichtRegen", "Radius", 4f, "Size of the area the arrows rain on (meters).");
            // At the defaults, 24 arrows fall over 1.6 seconds, an average of 15 a second.
            UryuRegenArrows = c.Bind("UryuLichtRegen", "Arrows", 24, "How many arrows fall.");
            UryuRegenSeconds = c.Bind("UryuLichtRegen", "Seconds", 1.6f, "How long the rain lasts.");
            // These keys carry a PerArrow suffix, so they read differently in the file from the
            // single-hit EnemyDamage keys of other spells. The values are per arrow: 24 arrows at
            // 15 total 360 if every arrow hits one monster.
            UryuRegenEnemyDamage = c.Bind("UryuLichtRegen", "EnemyDamagePerArrow", 15, "Damage each arrow does to a monster it lands on.");
            UryuRegenPlayerDamage = c.Bind("UryuLichtRegen", "PlayerDamagePerArrow", 5, "Damage each arrow does to another player when FriendlyFire is on (never you).");
            UryuRegenPropDamage = c.Bind("UryuLichtRegen", "PropDamagePerArrow", 30, "Damage each arrow does to breakable objects.");

            UryuSeeleCharges = c.Bind("UryuSeeleSchneider", "Charges", 2, "Max charges.");
            UryuSeeleRecharge = c.Bind("UryuSeeleSchneider", "RechargeSeconds", 30f, "Seconds for each charge to come back.");
            UryuSeeleRange = c.Bind("UryuSeeleSchneider", "Range", 40f, "How far the blade-arrow flies (meters).");
            // At 45 meters per second, the blade-arrow covers its 40 meter range in under a
            // second.
            UryuSeeleSpeed = c.Bind("UryuSeeleSchneider", "Speed", 45f, "How fast it flies (meters per second).");
            // The key is "FuseSeconds" though the member is UryuSeeleFuse. The explosion waits
            // this long after impact, so the 3.5 meter blast lands 1.2 seconds after the hit.
            UryuSeeleFuse = c.Bind("UryuSeeleSchneider", "FuseSeconds", 1.2f, "How long it stays pinned, glowing, before it explodes. A monster it hits is pinned in place until then.");
            UryuSeeleRadius = c.Bind("UryuSeeleSchneider", "BlastRadius", 3.5f, "Size of the explosion (meters).");
            UryuSeeleEnemyDamage = c.Bind("UryuSeeleSchneider", "EnemyDamage", 90, "Damage to monsters in the explosion.");
            UryuSeelePlayerDamage = c.Bind("UryuSeeleSchneider", "PlayerDamage", 35, "Damage to other players in the explosion when FriendlyFire is on (never you).");
            UryuSeelePropDamage = c.Bind("UryuSeeleSchneider", "PropDamage", 150, "Damage to breakable objects in the explosion.");

            UryuHirenCharges = c.Bind("UryuHirenkyaku", "Charges", 1, "Max charges.");
            UryuHirenRecharge = c.Bind("UryuHirenkyaku", "RechargeSeconds", 45f, "Seconds for the charge to come back.");
            UryuHirenSeconds = c.Bind("UryuHirenkyaku", "Seconds", 10f, "How long you glide.");
            // SpeedMultiplier is a unitless factor, not meters per second: 2.2 makes movement 2.2
            // times normal.
            UryuHirenSpeed = c.Bind("UryuHirenkyaku", "SpeedMultiplier", 2.2f, "How much faster you move (2 = twice as fast). Stamina doesn't run out while it lasts.");

            UryuSenseCharges = c.Bind("UryuReishiSense", "Charges", 1, "Max charges.");
            UryuSenseRecharge = c.Bind("UryuReishiSense", "RechargeSeconds", 40f, "Seconds for the charge to come back.");
            // Radius is a reveal distance in meters, and Seconds below is how long the reveal
            // lasts.
            UryuSenseRadius = c.Bind("UryuReishiSense", "Radius", 30f, "Monsters within this distance show through walls on your screen (meters).");
            UryuSenseSeconds = c.Bind("UryuReishiSense", "Seconds", 10f, "How long they stay shown.");

            UryuLetztCharges = c.Bind("UryuLetztStil", "Charges", 1, "Max charges.");
            UryuLetztRecharge = c.Bind("UryuLetztStil", "RechargeSeconds", 150f, "Seconds for the charge to come back.");
            UryuLetztSeconds = c.Bind("UryuLetztStil", "Seconds", 20f, "How long the final form lasts.");
            // Volley timing, arrow count and damage multiply out. Over the 20 second form at one
            // volley per 0.9 seconds, that is about 22 volleys. At 5 arrows and 6 damage each, a
            // full volley deals 30.
            UryuLetztEvery = c.Bind("UryuLetztStil", "VolleyEverySeconds", 0.9f, "Seconds between volleys. Each volley fires at the nearest monster you can see.");
            UryuLetztArrows = c.Bind("UryuLetztStil", "ArrowsPerVolley", 5, "Arrows in each volley.");
            // Range (25 m) limits which monster a volley may pick, and the description restricts
            // that choice to visible monsters.
            UryuLetztRange = c.Bind("UryuLetztStil", "Range", 25f, "How far away a monster can be to be shot at (meters).");
            UryuLetztEnemyDamage = c.Bind("UryuLetztStil", "EnemyDamagePerArrow", 6, "Damage each arrow does to the monster.");
            UryuLetztSecret = c.Bind("UryuLetztStil", "Secret", true, "Hide Letzt Stil from the wand's spell list (it still works by voice).");
        }

        /// <summary>
        /// Follows the Uryu layout of phrases first, with one extra step after the smoke-star
        /// phrase.
        /// </summary>
        private static void BindUsopp(BepInEx.Configuration.ConfigFile c)
        {
            UsoppWandName = c.Bind("UsoppWand", "WandName", "Usopp Wand", "Name shown in the shop and when holding the wand.");
            UsoppExplosivePhrase = c.Bind("Incantations", "UsoppExplosiveStar", "EXPLOSIVE STAR | EXPLODING STAR", "Usopp Wand. Say 'explosive star'. Separate alternatives with |. Restart the game after changing.");
            UsoppTabascoPhrase = c.Bind("Incantations", "UsoppTabascoStar", "TABASCO STAR | HOT SAUCE STAR", "Usopp Wand. Say 'tabasco star'. Restart the game after changing.");
            // This default has three alternatives. The third one, "SMOKE BOM STAR", is a second
            // spelling of the second.
            UsoppSmokePhrase = c.Bind("Incantations", "UsoppSmokeStar", "SMOKE STAR | SMOKE BOMB STAR | SMOKE BOM STAR", "Usopp Wand. Say 'smoke star'. Restart the game after changing.");
            // Runs right after the smoke-star phrase is bound, so Upgrade gets that bound entry
            // together with a number and a one-item string array. The array's string equals this
            // entry's default with its last alternative removed.
            Upgrade(UsoppSmokePhrase, 11, new string[] { "SMOKE STAR | SMOKE BOMB STAR" });
            // The section and key are spelled "UsoppTrampolia" while the members say Trampoline.
            // Keep the key as it is so saved values keep loading.
            UsoppTrampolinePhrase = c.Bind("Incantations", "UsoppTrampolia", "POP GREEN | TRAMPOLINE PLANT", "Usopp Wand. Say 'pop green'. Restart the game after changing.");
            UsoppGodShotPhrase = c.Bind("Incantations", "UsoppGodShot", "GOD SHOT | SNIPER KING", "Secret Usopp Wand spell. Say 'god shot'. Restart the game after changing.");

            UsoppExplosiveCharges = c.Bind("UsoppExplosiveStar", "Charges", 3, "Max charges.");
            UsoppExplosiveRecharge = c.Bind("UsoppExplosiveStar", "RechargeSeconds", 18f, "Seconds for a charge to come back.");
            UsoppExplosiveRange = c.Bind("UsoppExplosiveStar", "Range", 35f, "How far the shot flies (meters).");
            UsoppExplosiveSpeed = c.Bind("UsoppExplosiveStar", "Speed", 28f, "How fast the shot flies (meters per second).");
            UsoppExplosiveRadius = c.Bind("UsoppExplosiveStar", "BlastRadius", 3f, "Size of the explosion where it lands (meters).");
            // Per the description, most monsters have 100 health, so the default 60 leaves a
            // typical monster alive after one hit and dead after two.
            UsoppExplosiveEnemyDamage = c.Bind("UsoppExplosiveStar", "EnemyDamage", 60, "Damage to monsters in the explosion (most have 100 health). Also stuns them.");
            UsoppExplosivePlayerDamage = c.Bind("UsoppExplosiveStar", "PlayerDamage", 20, "Damage to other players when FriendlyFire is on (never you).");
            UsoppExplosivePropDamage = c.Bind("UsoppExplosiveStar", "PropDamage", 90, "Damage to breakable objects in the explosion.");

            UsoppTabascoCharges = c.Bind("UsoppTabascoStar", "Charges", 2, "Max charges.");
            UsoppTabascoRecharge = c.Bind("UsoppTabascoStar", "RechargeSeconds", 25f, "Seconds for a charge to come back.");
            UsoppTabascoRange = c.Bind("UsoppTabascoStar", "Range", 30f, "How far the shot flies (meters).");
            // Seconds sets how long the monster flails and DamagePerSecond the damage rate. At the
            // defaults that is 4 × 8 = 32 damage in total.
            UsoppTabascoSeconds = c.Bind("UsoppTabascoStar", "Seconds", 4f, "How long a hit monster flails about, unable to move or attack.");
            UsoppTabascoDamage = c.Bind("UsoppTabascoStar", "DamagePerSecond", 8, "Damage per second to the flailing monster.");

            UsoppSmokeCharges = c.Bind("UsoppSmokeStar", "Charges", 1, "Max charges.");
            UsoppSmokeRecharge = c.Bind("UsoppSmokeStar", "RechargeSeconds", 40f, "Seconds for a charge to come back.");
            UsoppSmokeRange = c.Bind("UsoppSmokeStar", "Range", 25f, "How far the shot flies before it bursts into smoke (meters).");
            // Radius is the cloud's size, and Range above is how far the shot travels before it
            // bursts.
            UsoppSmokeRadius = c.Bind("UsoppSmokeStar", "Radius", 5f, "Size of the smoke cloud (meters).");
            UsoppSmokeSeconds = c.Bind("UsoppSmokeStar", "Seconds", 12f, "How long the smoke hangs. Monsters lose track of every player inside it.");

            UsoppTrampolineCharges = c.Bind("UsoppTrampolia", "Charges", 1, "Max charges.");
            UsoppTrampolineRecharge = c.Bind("UsoppTrampolia", "RechargeSeconds", 45f, "Seconds for a charge to come back.");
            UsoppTrampolineRange = c.Bind("UsoppTrampolia", "Range", 10f, "How far away you can plant the pad (meters).");
            UsoppTrampolineSeconds = c.Bind("UsoppTrampolia", "Seconds", 20f, "How long the plant pad lasts.");
            // LaunchHeight is a height in meters, while LaunchForward is a speed in meters per
            // second. The two values use different units even though they sit together.
            UsoppTrampolineHeight = c.Bind("UsoppTrampolia", "LaunchHeight", 6f, "How high it throws whoever steps on it (meters).");
            UsoppTrampolineForward = c.Bind("UsoppTrampolia", "LaunchForward", 5f, "How fast it throws them the way they're looking (meters per second).");

            UsoppGodShotCharges = c.Bind("UsoppGodShot", "Charges", 1, "Max charges.");
            UsoppGodShotRecharge = c.Bind("UsoppGodShot", "RechargeSeconds", 120f, "Seconds for the charge to come back.");
            // Range (150 m) is far longer than any other ranged spell here, since the description
            // says it finds its target through walls.
            UsoppGodShotRange = c.Bind("UsoppGodShot", "Range", 150f, "How far the shot reaches (meters). It finds a monster through walls.");
            // The key is "AimAngle" while the member is UsoppGodShotCone. The value is in degrees
            // and is only used when no monster is directly under the crosshair.
            UsoppGodShotCone = c.Bind("UsoppGodShot", "AimAngle", 25f, "With no monster right under the crosshair, it takes the one closest to your aim within this angle (degrees).");
            UsoppGodShotEnemyDamage = c.Bind("UsoppGodShot", "EnemyDamage", 150, "Damage to the monster it hits. Also stuns it.");
            UsoppGodShotSecret = c.Bind("UsoppGodShot", "Secret", true, "Hide God Shot from the wand's spell list (it still works by voice).");
        }

        /// <summary>
        /// Follows the same phrase-then-sections layout as the Uryu and Usopp methods.
        /// </summary>
        private static void BindVanessa(BepInEx.Configuration.ConfigFile c)
        {
            VanessaWandName = c.Bind("VanessaWand", "WandName", "Vanessa Wand", "Name shown in the shop and when holding the wand.");
            // Four of the five phrases pair the words THREAD and STRING, so each of those spells
            // answers to either word.
            VanessaCutPhrase = c.Bind("Incantations", "VanessaStringCut", "STRING CUT | THREAD CUT", "Vanessa Wand. Say 'string cut'. Separate alternatives with |. Restart the game after changing.");
            VanessaBindPhrase = c.Bind("Incantations", "VanessaThreadBind", "THREAD BIND | STRING BIND", "Vanessa Wand. Say 'thread bind'. Restart the game after changing.");
            VanessaPullPhrase = c.Bind("Incantations", "VanessaThreadPull", "THREAD PULL | STRING PULL", "Vanessa Wand. Say 'thread pull'. Restart the game after changing.");
            VanessaBridgePhrase = c.Bind("Incantations", "VanessaThreadBridge", "THREAD BRIDGE | STRING BRIDGE", "Vanessa Wand. Say 'thread bridge'. Restart the game after changing.");
            VanessaFatePhrase = c.Bind("Incantations", "VanessaRedThreadOfFate", "RED THREAD OF FATE | THREAD OF FATE", "Secret Vanessa Wand spell. Say 'red thread of fate'. Restart the game after changing.");

            VanessaCutCharges = c.Bind("VanessaStringCut", "Charges", 3, "Max charges.");
            VanessaCutRecharge = c.Bind("VanessaStringCut", "RechargeSeconds", 15f, "Seconds for each used charge to come back.");
            // Threads is an int count and SpreadAngle the whole fan width in degrees, side to
            // side. With 5 threads spaced edge to edge across 36 degrees, neighbouring threads are
            // 9 degrees apart.
            VanessaCutThreads = c.Bind("VanessaStringCut", "Threads", 5, "How many cutting threads fan out.");
            VanessaCutSpread = c.Bind("VanessaStringCut", "SpreadAngle", 36f, "How wide the fan of threads is (degrees, side to side).");
            VanessaCutRange = c.Bind("VanessaStringCut", "Range", 14f, "How far the threads reach (meters). Walls stop them.");
            // Damage is per thread, and one monster can be crossed by several threads. At the
            // defaults, a monster hit by 3 of the 5 threads takes 66.
            VanessaCutEnemyDamage = c.Bind("VanessaStringCut", "EnemyDamage", 22, "Damage of each thread to a monster (one caught by several threads takes each).");
            VanessaCutPlayerDamage = c.Bind("VanessaStringCut", "PlayerDamage", 8, "Damage of each thread to other players when FriendlyFire is on.");
            VanessaCutPropDamage = c.Bind("VanessaStringCut", "PropDamage", 60, "Damage of each thread to breakable objects.");

            VanessaBindCharges = c.Bind("VanessaThreadBind", "Charges", 2, "Max charges.");
            // The description says a cast with no target returns its charge, so Charges counts
            // only successful binds.
            VanessaBindRecharge = c.Bind("VanessaThreadBind", "RechargeSeconds", 25f, "Seconds for each used charge to come back. No monster under the crosshair gives the charge back.");
            VanessaBindRange = c.Bind("VanessaThreadBind", "Range", 25f, "How far away the monster can be (meters).");
            VanessaBindSeconds = c.Bind("VanessaThreadBind", "Seconds", 7f, "How long it stays tied up (it can't move or attack).");
            VanessaBindEnemyDamage = c.Bind("VanessaThreadBind", "EnemyDamage", 10, "Damage when the threads pull tight.");

            VanessaPullCharges = c.Bind("VanessaThreadPull", "Charges", 1, "Max charges.");
            VanessaPullRecharge = c.Bind("VanessaThreadPull", "RechargeSeconds", 45f, "Seconds for the charge to come back. No teammate under the crosshair gives the charge back.");
            // Range is the only tuning value this spell has besides charges and recharge.
            VanessaPullRange = c.Bind("VanessaThreadPull", "Range", 35f, "How far away the teammate can be (meters). They land right next to you.");

            VanessaBridgeCharges = c.Bind("VanessaThreadBridge", "Charges", 1, "Max charges.");
            VanessaBridgeRecharge = c.Bind("VanessaThreadBridge", "RechargeSeconds", 45f, "Seconds for the charge to come back.");
            VanessaBridgeLength = c.Bind("VanessaThreadBridge", "Length", 14f, "How long the walkway is (meters). Walls cut it short.");
            // Length and Width are float meters for the walkway's size, and Seconds below is its
            // lifetime.
            VanessaBridgeWidth = c.Bind("VanessaThreadBridge", "Width", 1.5f, "How wide the walkway is (meters).");
            VanessaBridgeSeconds = c.Bind("VanessaThreadBridge", "Seconds", 20f, "How long the walkway lasts.");
            // MaxSlope is in degrees. It clamps how far the walkway tilts to follow the look
            // direction, so looking 60 degrees up still builds a walkway at 30.
            VanessaBridgeMaxSlope = c.Bind("VanessaThreadBridge", "MaxSlope", 30f, "The steepest the walkway can climb or drop (degrees). It follows where you look up to this.");

            VanessaFateCharges = c.Bind("VanessaRedThreadOfFate", "Charges", 1, "Max charges.");
            VanessaFateRecharge = c.Bind("VanessaRedThreadOfFate", "RechargeSeconds", 180f, "Seconds for the charge to come back.");
            VanessaFateSeconds = c.Bind("VanessaRedThreadOfFate", "Seconds", 20f, "How long fate watches over your team.");
            // Saves is an int count that limits fate's protection by number of hits, alongside the
            // Seconds time limit above.
            VanessaFateSaves = c.Bind("VanessaRedThreadOfFate", "Saves", 1, "How many hits that would have downed someone on your team miss instead.");
            // This is the last Secret flag. Like the other four, it is a bool defaulting to true
            // in the spell's own section.
            VanessaFateSecret = c.Bind("VanessaRedThreadOfFate", "Secret", true, "Hide Red Thread of Fate from the wand's spell list (it still works by voice).");
        }
    }
}
