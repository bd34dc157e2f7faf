/*
 * Binds the BepInEx configuration entries for five wands (Gohan, Gojo, Goku, Gon and Gray), one
 * private method per wand. Each method takes the ConfigFile and stores one ConfigEntry per setting
 * in a static field of the partial Cfg class, and other code reads the settings through those
 * fields. Every wand's voice phrases go into one shared Incantations section. Each spell's numbers
 * go into a section of their own. Three entries are handed to the Upgrade helpers straight after
 * they are bound, so those calls must stay below the Bind that assigns their field.
 */
using System;
using BepInEx.Configuration;
using UnityEngine;

namespace JujutsuWand
{
    internal static partial class Cfg
    {
        // ----- Gohan Wand -----
        private static void BindGohan(BepInEx.Configuration.ConfigFile c)
        {
            // Within a config file, the section and key pair is what identifies an entry. Renaming
            // "Name" or "GohanWand" makes BepInEx create a fresh entry at the default instead of
            // reading the player's saved value.
            GohanWandName = c.Bind("GohanWand", "Name", "Gohan Wand", "The wand's name in game.");
            // Every wand's phrases go into the shared Incantations section, so each key here, such
            // as GohanMasenko, must stay distinct from the keys the other Bind methods put in that
            // section.
            GohanMasenkoPhrase = c.Bind("Incantations", "GohanMasenko", "MA SEN KO | GOLDEN BLAST",
                "Gohan Wand spell. Separate alternatives with |. Restart the game after changing.");
            GohanRoarPhrase = c.Bind("Incantations", "GohanHiddenRoar", "HIDDEN ROAR | POWER UP ROAR",
                "Gohan Wand spell. Separate alternatives with |. Restart the game after changing.");
            GohanSenzuPhrase = c.Bind("Incantations", "GohanSenzuBean", "SEN ZOO BEAN | MAGIC BEAN",
                "Gohan Wand spell. Separate alternatives with |. Restart the game after changing.");
            GohanFlightPhrase = c.Bind("Incantations", "GohanKiFlight", "KI FLIGHT | SKY FLIGHT",
                "Gohan Wand spell. Separate alternatives with |. Restart the game after changing.");
            // This phrase belongs to the secret spell; the Secret entry at the end of this method
            // decides whether the spell is listed.
            GohanFatherSonPhrase = c.Bind("Incantations", "GohanFatherSonKamehameha", "FATHER SON KAMEHAMEHA | FATHER AND SON",
                "Secret Gohan Wand spell. Separate alternatives with |. Restart the game after changing.");

            // The default's type sets the entry's type. Charges entries use int literals, so they
            // become integer entries, while the f on RechargeSeconds makes a float entry. Keep the
            // literal's type when you change a default.
            GohanMasenkoCharges = c.Bind("GohanMasenko", "Charges", 2, "Max charges.");
            // At the defaults, both Masenko charges spent back to back take 20 s each to return.
            GohanMasenkoRecharge = c.Bind("GohanMasenko", "RechargeSeconds", 20f, "Seconds for each charge to come back.");
            GohanMasenkoRange = c.Bind("GohanMasenko", "Range", 35f, "How far the blast reaches (meters).");
            // Wind-up and range together set the delay before a hit. At the defaults the light
            // gathers for 0.35 s before the blast can reach out to 35 m.
            GohanMasenkoWindup = c.Bind("GohanMasenko", "WindupSeconds", 0.35f, "How long the golden light gathers over your head before it fires.");
            // BlastRadius is the burst size at the impact point, not the reach; the reach is
            // Range, bound just above.
            GohanMasenkoRadius = c.Bind("GohanMasenko", "BlastRadius", 3f, "Size of the burst where it hits (meters).");
            GohanMasenkoEnemyDamage = c.Bind("GohanMasenko", "EnemyDamage", 75, "Damage to monsters in the burst.");
            GohanMasenkoPlayerDamage = c.Bind("GohanMasenko", "PlayerDamage", 30, "Damage to other players in the burst (only with FriendlyFire).");
            GohanMasenkoPropDamage = c.Bind("GohanMasenko", "PropDamage", 120, "Damage to breakable objects in the burst.");
            GohanMasenkoForce = c.Bind("GohanMasenko", "Force", 12f, "How hard the burst throws things.");

            // Hidden Roar has a single charge by default, and RechargeSeconds on the next line is
            // how long it takes to come back.
            GohanRoarCharges = c.Bind("GohanHiddenRoar", "Charges", 1, "Max charges.");
            GohanRoarRecharge = c.Bind("GohanHiddenRoar", "RechargeSeconds", 30f, "Seconds for the charge to come back.");
            // Radius is measured around the caster, unlike Masenko's radius, which is measured
            // where the blast hits.
            GohanRoarRadius = c.Bind("GohanHiddenRoar", "Radius", 8f, "Monsters within this distance are knocked back (meters).");
            GohanRoarEnemyDamage = c.Bind("GohanHiddenRoar", "EnemyDamage", 15, "Damage to each monster knocked back.");
            GohanRoarForce = c.Bind("GohanHiddenRoar", "Force", 30f, "How hard monsters are thrown back.");
            GohanRoarStunSeconds = c.Bind("GohanHiddenRoar", "StunSeconds", 2f, "How long the monsters stay stunned.");

            // The key is still "Charges" even though the description counts beans.
            GohanSenzuCharges = c.Bind("GohanSenzuBean", "Charges", 1, "Beans per raid.");
            GohanSenzuRecharge = c.Bind("GohanSenzuBean", "RechargeSeconds", 300f, "Seconds for a bean to come back (only used when OncePerRaid is off).");
            // This switch decides whether the RechargeSeconds entry above matters. With the
            // default true, the 300 s value is described as unused, so changing only that entry
            // has no described effect until this is set to false.
            GohanSenzuOncePerRaid = c.Bind("GohanSenzuBean", "OncePerRaid", true, "Beans don't recharge; you get them all back at the start of each raid.");
            GohanSenzuRange = c.Bind("GohanSenzuBean", "Range", 25f, "How far you can toss the bean to a teammate (meters). Not looking at one feeds it to you.");
            // Heal is an int with 0 kept as a special value. A positive number is a fixed amount
            // of health, and 0 means refill to full.
            GohanSenzuHeal = c.Bind("GohanSenzuBean", "Heal", 0, "Health the bean gives back. 0 = all the way to full.");
            GohanFlightCharges = c.Bind("GohanKiFlight", "Charges", 1, "Max charges.");
            GohanFlightRecharge = c.Bind("GohanKiFlight", "RechargeSeconds", 90f, "Seconds for the charge to come back.");
            // At the defaults, 15 s of flight at the FlySpeed of 10 m/s on the next line covers up
            // to about 150 m of path per charge.
            GohanFlightSeconds = c.Bind("GohanKiFlight", "DurationSeconds", 15f, "How long you can fly.");
            GohanFlightSpeed = c.Bind("GohanKiFlight", "FlySpeed", 10f, "Flying speed (meters per second). Fly where you look; jump climbs, crouch dives.");
            // ClimbSpeed is separate from FlySpeed, so vertical movement while holding jump or
            // crouch runs at 6 m/s by default, not 10.
            GohanFlightClimb = c.Bind("GohanKiFlight", "ClimbSpeed", 6f, "Up/down speed while holding jump or crouch.");
            GohanFatherSonCharges = c.Bind("GohanFatherSonKamehameha", "Charges", 1, "Max charges.");
            GohanFatherSonRecharge = c.Bind("GohanFatherSonKamehameha", "RechargeSeconds", 160f, "Seconds for the charge to come back.");
            // The beam winds up for 1.2 s at the defaults, more than three times Masenko's 0.35 s.
            GohanFatherSonWindup = c.Bind("GohanFatherSonKamehameha", "WindupSeconds", 1.2f, "How long the beam charges before it fires.");
            GohanFatherSonRange = c.Bind("GohanFatherSonKamehameha", "Range", 40f, "How far the beam reaches (meters); walls stop it.");
            // Width is the beam's full thickness in meters. Together with the 40 m Range above, it
            // sets the size of the space the beam sweeps.
            GohanFatherSonWidth = c.Bind("GohanFatherSonKamehameha", "Width", 1.6f, "How wide the beam is (meters).");
            GohanFatherSonEnemyDamage = c.Bind("GohanFatherSonKamehameha", "EnemyDamage", 150, "Damage to every monster in the beam.");
            GohanFatherSonPlayerDamage = c.Bind("GohanFatherSonKamehameha", "PlayerDamage", 50, "Damage to other players in the beam (only with FriendlyFire).");
            GohanFatherSonPropDamage = c.Bind("GohanFatherSonKamehameha", "PropDamage", 300, "Damage to breakable objects in the beam.");
            // Secret only changes whether the spell is listed. The phrase bound above still casts
            // it by voice either way.
            GohanFatherSonSecret = c.Bind("GohanFatherSonKamehameha", "Secret", true, "Hide Father-Son Kamehameha from the wand's spell list (it still works by voice).");
        }

        // ----- Gojo Wand -----
        private static void BindGojo(BepInEx.Configuration.ConfigFile c)
        {
            // This wand's key is "WandName", while Gohan's is "Name". Each is looked up under its
            // own key, so neither can be renamed without losing saved values.
            GojoWandName = c.Bind("GojoWand", "WandName", "Gojo Wand", "Name shown in the shop and when holding the wand.");
            // The default offers three alternatives; the last one contains the second as a
            // substring.
            GojoBluePhrase = c.Bind("Incantations", "GojoAmplifiedBlue", "AMPLIFIED BLUE | LAPSE BLUE | CURSED TECHNIQUE LAPSE BLUE",
                "Gojo Wand. Say 'amplified blue' (or 'lapse blue') while aiming where the pull should be. Separate alternatives with |. Restart the game after changing.");
            GojoRedPhrase = c.Bind("Incantations", "GojoReversalRed", "REVERSAL RED | CURSED TECHNIQUE REVERSAL RED",
                "Gojo Wand. Say 'reversal red'. Restart the game after changing.");
            GojoPurplePhrase = c.Bind("Incantations", "GojoHollowPurple", "HOLLOW PURPLE | IMAGINARY TECHNIQUE PURPLE",
                "Gojo Wand. Say 'hollow purple'. Restart the game after changing.");
            GojoVoidPhrase = c.Bind("Incantations", "GojoInfiniteVoid", "DOMAIN EXPANSION INFINITE VOID | INFINITE VOID",
                "Secret Gojo Wand spell. Say 'domain expansion: infinite void'. Restart the game after changing.");

            // The numbers sit in a section named GojoBlue, while the phrase key is
            // GojoAmplifiedBlue. Look for the section name, not the phrase key, when tuning this
            // spell.
            GojoBlueCharges = c.Bind("GojoBlue", "Charges", 2, "Max charges.");
            GojoBlueRecharge = c.Bind("GojoBlue", "RechargeSeconds", 20f, "Seconds for each used charge to come back.");
            GojoBlueRange = c.Bind("GojoBlue", "Range", 25f, "How far away the pull point can be (meters): where you aim, or this far if you aim at nothing.");
            GojoBlueRadius = c.Bind("GojoBlue", "PullRadius", 9f, "Monsters and loose objects this close to the point get pulled in (meters). Players there are hit by the collapse but not pulled.");
            // Duration and the per-second damage below combine. At the defaults, a monster held
            // for the full 2.5 s takes 2.5 × 12 = 30 damage, plus 35 from the collapse, for 65 in
            // total.
            GojoBlueSeconds = c.Bind("GojoBlue", "DurationSeconds", 2.5f, "How long the pull lasts before it collapses.");
            GojoBlueEnemyDamage = c.Bind("GojoBlue", "EnemyDamagePerSecond", 12, "Damage each second to every monster caught in the pull.");
            GojoBlueCrushDamage = c.Bind("GojoBlue", "CrushDamage", 35, "Extra damage to every monster still in the pull when it collapses (also stuns).");
            GojoBluePlayerDamage = c.Bind("GojoBlue", "PlayerDamage", 15, "Damage to other players caught when it collapses, when FriendlyFire is on (never you).");
            GojoBluePropDamage = c.Bind("GojoBlue", "PropDamage", 80, "Damage to breakable objects caught when it collapses.");
            // At the defaults, PullSpeed of 9 m/s against PullRadius of 9 m means something at the
            // edge of the radius reaches the point in about 1 s, well within the 2.5 s duration.
            GojoBluePullSpeed = c.Bind("GojoBlue", "PullSpeed", 9f, "How fast things are dragged toward the point (meters per second).");

            GojoRedCharges = c.Bind("GojoRed", "Charges", 2, "Max charges.");
            GojoRedRecharge = c.Bind("GojoRed", "RechargeSeconds", 15f, "Seconds for each used charge to come back.");
            GojoRedRange = c.Bind("GojoRed", "Range", 30f, "The farthest the sphere flies (meters). It flies straight to whatever your crosshair is on and explodes there; walls make it explode early.");
            // ArcWidth is bound with a default of 0 (straight), and the next line then hands the
            // entry to UpgradeFloat with 9 and 5f.
            GojoRedCurve = c.Bind("GojoRed", "ArcWidth", 0f, "How far the sphere swings out to the side on its way (meters), the other way each cast; it still ends where you aimed. 0 = straight.");
            // This call must stay after the Bind above. GojoRedCurve is only assigned there, so
            // moving the call earlier would pass an unassigned field.
            UpgradeFloat(GojoRedCurve, 9, 5f);
            // Range is handed to UpgradeFloat with 9 and 22f in the same way, after it was bound
            // with a default of 30f. The call needs that assignment first.
            UpgradeFloat(GojoRedRange, 9, 22f);
            // At the defaults, 30 m at 20 m/s is a flight of about 1.5 s before the sphere
            // explodes.
            GojoRedSpeed = c.Bind("GojoRed", "Speed", 20f, "Sphere speed (meters per second).");
            GojoRedPassRadius = c.Bind("GojoRed", "PassRadius", 2f, "Everything this close to the sphere as it flies by gets hit (meters).");
            // Two radii apply to this spell: PassRadius (2 m) for everything the sphere flies
            // past, and this BlastRadius (4.5 m) for the explosion at the end.
            GojoRedBlastRadius = c.Bind("GojoRed", "BlastRadius", 4.5f, "Size of the explosion at the end of the arc (meters).");
            // Pass and blast damage are separate values, so a monster caught both on the way and
            // at the end is named by both entries.
            GojoRedPassDamage = c.Bind("GojoRed", "PassDamage", 25, "Damage to each monster the sphere passes (also knocks it away).");
            GojoRedBlastDamage = c.Bind("GojoRed", "BlastDamage", 50, "Damage to monsters in the explosion.");
            GojoRedPlayerDamage = c.Bind("GojoRed", "PlayerDamage", 20, "Damage to other players hit, when FriendlyFire is on (never you).");
            GojoRedPropDamage = c.Bind("GojoRed", "PropDamage", 100, "Damage to breakable objects hit.");
            GojoRedForce = c.Bind("GojoRed", "KnockbackForce", 22f, "How hard it throws things away.");

            GojoPurpleCharges = c.Bind("GojoPurple", "Charges", 1, "Max charges.");
            GojoPurpleRecharge = c.Bind("GojoPurple", "RechargeSeconds", 90f, "Seconds for the charge to come back.");
            // The charge-up happens before the ball moves, so at the defaults 1.2 s pass between
            // the cast and any travel.
            GojoPurpleChargeUp = c.Bind("GojoPurple", "ChargeUpSeconds", 1.2f, "How long blue and red take to merge in front of you before the ball sets off.");
            GojoPurpleRange = c.Bind("GojoPurple", "Range", 45f, "How far the ball travels (meters). It goes straight through walls.");
            // At the defaults, 45 m at 7 m/s means the ball takes about 6.4 s to cover its full
            // range.
            GojoPurpleSpeed = c.Bind("GojoPurple", "Speed", 7f, "Ball speed (meters per second). It's meant to be slow.");
            GojoPurpleRadius = c.Bind("GojoPurple", "Radius", 2.8f, "Size of the ball (meters). Everything it touches is hit.");
            // At 250 damage against the 100 health the description cites, the default is two and a
            // half times what such a monster needs.
            GojoPurpleEnemyDamage = c.Bind("GojoPurple", "EnemyDamage", 250, "Damage to each monster it touches (most have 100 health).");
            GojoPurplePlayerDamage = c.Bind("GojoPurple", "PlayerDamage", 80, "Damage to other players it touches, when FriendlyFire is on (never you).");
            GojoPurplePropDamage = c.Bind("GojoPurple", "PropDamage", 1000, "Damage to breakable objects it touches.");

            GojoVoidCharges = c.Bind("GojoVoid", "Charges", 1, "Max charges.");
            GojoVoidRecharge = c.Bind("GojoVoid", "RechargeSeconds", 150f, "Seconds for the charge to come back.");
            // Radius is the size of the domain, and the freeze time on the next line applies to
            // whatever is inside it.
            GojoVoidRadius = c.Bind("GojoVoid", "Radius", 14f, "Size of the domain (meters).");
            GojoVoidSeconds = c.Bind("GojoVoid", "FreezeSeconds", 10f, "How long everything caught stays frozen.");
            // FreezePlayers depends on FriendlyFire, as its description says, so turning this on
            // alone is not enough to freeze other players.
            GojoVoidFreezePlayers = c.Bind("GojoVoid", "FreezePlayers", true, "Other players inside are frozen too (only when FriendlyFire is on; never you).");
            GojoVoidSecret = c.Bind("GojoVoid", "Secret", true, "Hide Infinite Void from the wand's spell list (it still works by voice).");
        }

        // ----- Goku Wand -----
        private static void BindGoku(BepInEx.Configuration.ConfigFile c)
        {
            // The Goku Wand's name key is "WandName", like Gojo's.
            GokuWandName = c.Bind("GokuWand", "WandName", "Goku Wand", "Name shown in the shop and when holding the wand.");
            // From here on, each Goku spell's phrase is bound just ahead of its own numbers. The
            // phrase entries still go into the shared Incantations section.
            GokuKamehamehaPhrase = c.Bind("Incantations", "GokuKamehameha", "KAMEHAMEHA | KAME HAME HA",
                "Goku Wand. Say 'kamehameha', then keep aiming while the beam fires. Separate alternatives with |. Restart the game after changing.");
            GokuKamehamehaCharges = c.Bind("GokuKamehameha", "Charges", 2, "Max charges.");
            GokuKamehamehaRecharge = c.Bind("GokuKamehameha", "RechargeSeconds", 30f, "Seconds for each charge to come back.");
            // Charge time and beam time add up. At the defaults, each cast takes 1.2 s to gather
            // and 1.2 s to fire, 2.4 s in all.
            GokuKamehamehaChargeSeconds = c.Bind("GokuKamehameha", "ChargeSeconds", 1.2f, "How long the energy gathers in your hands before it fires.");
            GokuKamehamehaBeamSeconds = c.Bind("GokuKamehameha", "BeamSeconds", 1.2f, "How long the beam pours out (it follows your aim).");
            GokuKamehamehaRange = c.Bind("GokuKamehameha", "Range", 30f, "How far the beam reaches (meters).");
            GokuKamehamehaWidth = c.Bind("GokuKamehameha", "Width", 0.9f, "How thick the beam is (meters).");
            // Taking the 0.15 s interval in the descriptions, a 1.2 s beam gives 1.2 / 0.15 = 8
            // intervals, so a monster held in it throughout takes up to 8 × 12 = 96 damage at the
            // defaults.
            GokuKamehamehaEnemyDamage = c.Bind("GokuKamehameha", "EnemyDamage", 12, "Damage to each monster in the beam, every 0.15 s.");
            GokuKamehamehaPlayerDamage = c.Bind("GokuKamehameha", "PlayerDamage", 4, "Damage to other players in the beam every 0.15 s (FriendlyFire on).");
            GokuKamehamehaPropDamage = c.Bind("GokuKamehameha", "PropDamage", 60, "Damage to breakable objects in the beam every 0.15 s.");
            GokuFistPhrase = c.Bind("Incantations", "GokuDragonFist", "DRAGON FIST | DRAGON PUNCH",
                "Goku Wand. Say 'dragon fist'. Separate alternatives with |. Restart the game after changing.");
            GokuFistCharges = c.Bind("GokuDragonFist", "Charges", 2, "Max charges.");
            GokuFistRecharge = c.Bind("GokuDragonFist", "RechargeSeconds", 20f, "Seconds for each charge to come back.");
            // Distance and Width describe the dash path: 10 m long and 1.2 m wide by default.
            GokuFistDistance = c.Bind("GokuDragonFist", "Distance", 10f, "How far you dash (meters).");
            GokuFistWidth = c.Bind("GokuDragonFist", "Width", 1.2f, "How wide a path the dash hits (meters).");
            GokuFistEnemyDamage = c.Bind("GokuDragonFist", "EnemyDamage", 60, "Damage to each monster you hit.");
            GokuFistPlayerDamage = c.Bind("GokuDragonFist", "PlayerDamage", 20, "Damage to other players you hit (FriendlyFire on).");
            GokuFistPropDamage = c.Bind("GokuDragonFist", "PropDamage", 150, "Damage to breakable objects you hit.");
            GokuTransmissionPhrase = c.Bind("Incantations", "GokuInstantTransmission", "INSTANT TRANSMISSION | INSTANT TELEPORT",
                "Goku Wand. Say 'instant transmission' while looking toward a teammate. Separate alternatives with |. Restart the game after changing.");
            // Instant Transmission is bound with only Charges and RechargeSeconds; no range,
            // damage or duration entries exist for it here.
            GokuTransmissionCharges = c.Bind("GokuInstantTransmission", "Charges", 1, "Max charges.");
            GokuTransmissionRecharge = c.Bind("GokuInstantTransmission", "RechargeSeconds", 45f, "Seconds for the charge to come back.");
            GokuKaiokenPhrase = c.Bind("Incantations", "GokuKaioken", "KAI O KEN | KAYO KEN",
                "Goku Wand. Say 'kaio-ken'. Separate alternatives with |. Restart the game after changing.");
            GokuKaiokenCharges = c.Bind("GokuKaioken", "Charges", 1, "Max charges.");
            GokuKaiokenRecharge = c.Bind("GokuKaioken", "RechargeSeconds", 60f, "Seconds for the charge to come back.");
            GokuKaiokenSeconds = c.Bind("GokuKaioken", "Seconds", 15f, "How long it lasts.");
            // Speed and DamageMultiplier are float factors, so 1.5 means half again as fast and
            // half again as strong.
            GokuKaiokenSpeed = c.Bind("GokuKaioken", "Speed", 1.5f, "How much faster you move.");
            GokuKaiokenDamageMultiplier = c.Bind("GokuKaioken", "DamageMultiplier", 1.5f, "How much harder the Goku Wand's spells hit.");
            // HealthCost is an int entry; the description's floor of 1 health is part of the
            // spell's behavior, not of this binding.
            GokuKaiokenHealthCost = c.Bind("GokuKaioken", "HealthCost", 10, "Health it costs you (never below 1).");
            // The default phrase has three alternatives, including "SPIRIT BOM".
            GokuSpiritBombPhrase = c.Bind("Incantations", "GokuSpiritBomb", "SPIRIT BOMB | GENKI DAMA | SPIRIT BOM",
                "Goku Wand. Secret Goku Wand spell. Say 'spirit bomb'. Separate alternatives with |. Restart the game after changing.");
            // Upgrade receives the phrase entry just bound, the number 11 and a one-element string
            // array with the two-alternative form. It has to follow the Bind above, which assigns
            // GokuSpiritBombPhrase.
            Upgrade(GokuSpiritBombPhrase, 11, new[] { "SPIRIT BOMB | GENKI DAMA" });
            GokuSpiritBombCharges = c.Bind("GokuSpiritBomb", "Charges", 1, "Max charges.");
            GokuSpiritBombRecharge = c.Bind("GokuSpiritBomb", "RechargeSeconds", 180f, "Seconds for the charge to come back.");
            // At the defaults, the 4 s charge is the longest wind-up bound in this file.
            GokuSpiritBombChargeSeconds = c.Bind("GokuSpiritBomb", "ChargeSeconds", 4f, "How long the ball grows over your head before you throw it (you can still move).");
            GokuSpiritBombRange = c.Bind("GokuSpiritBomb", "Range", 40f, "How far you can throw it (meters).");
            // At the defaults, a full 40 m throw at 14 m/s takes about 2.9 s to arrive.
            GokuSpiritBombSpeed = c.Bind("GokuSpiritBomb", "Speed", 14f, "How fast it flies (meters per second).");
            GokuSpiritBombRadius = c.Bind("GokuSpiritBomb", "Radius", 7f, "Size of the blast (meters).");
            // Enemy, player and prop damage are three separate int entries, so tuning one leaves
            // the other two at their own values.
            GokuSpiritBombEnemyDamage = c.Bind("GokuSpiritBomb", "EnemyDamage", 160, "Damage to monsters in the blast.");
            GokuSpiritBombPlayerDamage = c.Bind("GokuSpiritBomb", "PlayerDamage", 40, "Damage to other players in the blast (FriendlyFire on, never you).");
            GokuSpiritBombPropDamage = c.Bind("GokuSpiritBomb", "PropDamage", 400, "Damage to breakable objects in the blast.");
            GokuSpiritBombSecret = c.Bind("GokuSpiritBomb", "Secret", true, "Hide Spirit Bomb from the wand's spell list (it still works by voice).");
        }

        // ----- Gon Wand -----
        private static void BindGon(BepInEx.Configuration.ConfigFile c)
        {
            // Like Gohan, the Gon Wand uses the key "Name", not "WandName".
            GonWandName = c.Bind("GonWand", "Name", "Gon Wand", "The wand's name in game.");
            GonRockPhrase = c.Bind("Incantations", "GonRock", "JAN KEN ROCK | FIRST COMES ROCK",
                "Gon Wand spell. Separate alternatives with |. Restart the game after changing.");
            GonPaperPhrase = c.Bind("Incantations", "GonPaper", "JAN KEN PAPER | PAPER BLAST",
                "Gon Wand spell. Separate alternatives with |. Restart the game after changing.");
            GonScissorsPhrase = c.Bind("Incantations", "GonScissors", "JAN KEN SCISSORS | SCISSOR BLADE",
                "Gon Wand spell. Separate alternatives with |. Restart the game after changing.");
            // The default alternatives are "ZET SUE" and "HIDE MY AURA".
            GonZetsuPhrase = c.Bind("Incantations", "GonZetsu", "ZET SUE | HIDE MY AURA",
                "Gon Wand spell. Separate alternatives with |. Restart the game after changing.");
            GonAdultPhrase = c.Bind("Incantations", "GonAdultForm", "ADULT FORM | GROWN UP GON",
                "Secret Gon Wand spell. Separate alternatives with |. Restart the game after changing.");

            GonRockCharges = c.Bind("GonRock", "Charges", 2, "Max charges.");
            GonRockRecharge = c.Bind("GonRock", "RechargeSeconds", 25f, "Seconds for each charge to come back.");
            // The punch lands 0.6 s after the cast by default. Reach on the next line sets how far
            // ahead it lands, and Radius the size of the blow there.
            GonRockWindup = c.Bind("GonRock", "WindupSeconds", 0.6f, "How long you gather aura into your fist before the punch lands.");
            GonRockReach = c.Bind("GonRock", "Reach", 2.5f, "How far in front of you the punch lands (meters).");
            GonRockRadius = c.Bind("GonRock", "Radius", 2f, "Size of the blow where it lands (meters).");
            GonRockEnemyDamage = c.Bind("GonRock", "EnemyDamage", 110, "Damage to monsters the punch hits.");
            GonRockPlayerDamage = c.Bind("GonRock", "PlayerDamage", 40, "Damage to other players it hits (only with FriendlyFire).");
            GonRockPropDamage = c.Bind("GonRock", "PropDamage", 200, "Damage to breakable objects it hits.");
            // Force is a float entry, while the three damage entries above are ints.
            GonRockForce = c.Bind("GonRock", "Force", 30f, "How hard the punch throws things.");

            GonPaperCharges = c.Bind("GonPaper", "Charges", 2, "Max charges.");
            GonPaperRecharge = c.Bind("GonPaper", "RechargeSeconds", 20f, "Seconds for each charge to come back.");
            GonPaperRange = c.Bind("GonPaper", "Range", 30f, "How far the aura ball flies (meters).");
            // At the defaults, a full 30 m flight at 20 m/s takes 1.5 s.
            GonPaperSpeed = c.Bind("GonPaper", "Speed", 20f, "How fast it flies (meters per second).");
            GonPaperRadius = c.Bind("GonPaper", "BlastRadius", 3f, "Size of the blast where it hits (meters).");
            GonPaperEnemyDamage = c.Bind("GonPaper", "EnemyDamage", 60, "Damage to monsters in the blast.");
            GonPaperPlayerDamage = c.Bind("GonPaper", "PlayerDamage", 25, "Damage to other players in the blast (only with FriendlyFire).");
            GonPaperPropDamage = c.Bind("GonPaper", "PropDamage", 120, "Damage to breakable objects in the blast.");

            // Scissors has three charges by default, the most of any Gon spell, each returning
            // after 15 s.
            GonScissorsCharges = c.Bind("GonScissors", "Charges", 3, "Max charges.");
            GonScissorsRecharge = c.Bind("GonScissors", "RechargeSeconds", 15f, "Seconds for each charge to come back.");
            GonScissorsReach = c.Bind("GonScissors", "Reach", 4f, "How far the aura blade sweeps in front of you (meters).");
            GonScissorsEnemyDamage = c.Bind("GonScissors", "EnemyDamage", 35, "Damage to monsters the blade cuts.");
            GonScissorsPlayerDamage = c.Bind("GonScissors", "PlayerDamage", 15, "Damage to other players it cuts (only with FriendlyFire).");
            GonScissorsPropDamage = c.Bind("GonScissors", "PropDamage", 80, "Damage to breakable objects it cuts.");
            // The config key is "StaggerSeconds", and that is the name players see in the file,
            // though the field is called GonScissorsStunSeconds.
            GonScissorsStunSeconds = c.Bind("GonScissors", "StaggerSeconds", 2f, "How long cut monsters stagger, unable to move.");

            GonZetsuCharges = c.Bind("GonZetsu", "Charges", 1, "Max charges.");
            GonZetsuRecharge = c.Bind("GonZetsu", "RechargeSeconds", 50f, "Seconds for the charge to come back.");
            // A single entry sets Zetsu's effect length; there is no range or radius for it.
            GonZetsuSeconds = c.Bind("GonZetsu", "Seconds", 15f, "How long monsters lose track of you.");

            GonAdultCharges = c.Bind("GonAdultForm", "Charges", 1, "Max charges.");
            GonAdultRecharge = c.Bind("GonAdultForm", "RechargeSeconds", 150f, "Seconds for the charge to come back.");
            GonAdultSeconds = c.Bind("GonAdultForm", "Seconds", 15f, "How long the grown-up form lasts.");
            // Scale and SpeedMultiplier are float factors: 1.5 times bigger and 1.3 times faster
            // at the defaults.
            GonAdultScale = c.Bind("GonAdultForm", "Scale", 1.5f, "How much bigger you get.");
            GonAdultSpeed = c.Bind("GonAdultForm", "SpeedMultiplier", 1.3f, "How much faster you move.");
            // By the description, this factor applies to the wand's other spells during Adult
            // Form. At the default 2, Rock's 110 enemy damage would become 220.
            GonAdultDamageMultiplier = c.Bind("GonAdultForm", "DamageMultiplier", 2f, "How much harder the Gon Wand's other spells hit meanwhile.");
            // CraterRadius only matters while Adult Form lasts, when Rock lands as a crater of
            // this size rather than with its usual 2 m Radius.
            GonAdultCraterRadius = c.Bind("GonAdultForm", "CraterRadius", 4.5f, "Meanwhile, Rock lands as a crater this big (meters).");
            GonAdultSecret = c.Bind("GonAdultForm", "Secret", true, "Hide Adult Form from the wand's spell list (it still works by voice).");
        }

        // ----- Gray Wand -----
        private static void BindGray(BepInEx.Configuration.ConfigFile c)
        {
            // Gray's name key is "WandName".
            GrayWandName = c.Bind("GrayWand", "WandName", "Gray Wand", "Name shown in the shop and when holding the wand.");
            GrayLancePhrase = c.Bind("Incantations", "GrayIceMakeLance", "ICE MAKE LANCE | ICE LANCES",
                "Gray Wand. Say 'ice make lance'. Separate alternatives with |. Restart the game after changing.");
            GrayFloorPhrase = c.Bind("Incantations", "GrayIceMakeFloor", "ICE MAKE FLOOR | ICE FLOOR",
                "Gray Wand. Say 'ice make floor'. Restart the game after changing.");
            GrayShieldPhrase = c.Bind("Incantations", "GrayIceMakeShield", "ICE MAKE SHIELD | ICE SHIELD",
                "Gray Wand. Say 'ice make shield'. Restart the game after changing.");
            GrayBridgePhrase = c.Bind("Incantations", "GrayIceMakeBridge", "ICE MAKE BRIDGE | ICE BRIDGE",
                "Gray Wand. Say 'ice make bridge'. Restart the game after changing.");
            GrayDevilPhrase = c.Bind("Incantations", "GrayIceDevilSlayer", "ICE DEVIL SLAYER | DEVIL SLAYER MAGIC",
                "Secret Gray Wand spell. Say 'ice devil slayer'. Restart the game after changing.");

            GrayLanceCharges = c.Bind("GrayIceMakeLance", "Charges", 3, "Max charges.");
            GrayLanceRecharge = c.Bind("GrayIceMakeLance", "RechargeSeconds", 15f, "Seconds for each used charge to come back.");
            // Lances is an int count of projectiles per cast, and each lance carries the per-lance
            // damage entries below.
            GrayLanceCount = c.Bind("GrayIceMakeLance", "Lances", 6, "How many ice lances fly out in one volley.");
            // SpreadDegrees is an angle from the aim line, not a distance, so the lances spread
            // farther apart the farther they fly.
            GrayLanceSpread = c.Bind("GrayIceMakeLance", "SpreadDegrees", 5f, "How far the lances fan out from where you aim (degrees).");
            GrayLanceRange = c.Bind("GrayIceMakeLance", "Range", 30f, "How far the lances fly (meters). Walls stop them.");
            // At the defaults, the full 30 m takes a lance 0.75 s at 40 m/s.
            GrayLanceSpeed = c.Bind("GrayIceMakeLance", "Speed", 40f, "How fast the lances fly (meters per second).");
            GrayLanceEnemyDamage = c.Bind("GrayIceMakeLance", "EnemyDamage", 18, "Damage of each lance to a monster (all six on one monster: 108).");
            GrayLancePlayerDamage = c.Bind("GrayIceMakeLance", "PlayerDamage", 6, "Damage of each lance to another player when FriendlyFire is on.");
            GrayLancePropDamage = c.Bind("GrayIceMakeLance", "PropDamage", 60, "Damage of each lance to a breakable object.");

            GrayFloorCharges = c.Bind("GrayIceMakeFloor", "Charges", 1, "Max charges.");
            GrayFloorRecharge = c.Bind("GrayIceMakeFloor", "RechargeSeconds", 35f, "Seconds for the charge to come back.");
            GrayFloorRange = c.Bind("GrayIceMakeFloor", "Range", 25f, "How far away you can freeze the floor (meters).");
            GrayFloorRadius = c.Bind("GrayIceMakeFloor", "Radius", 5f, "Size of the ice sheet (meters).");
            GrayFloorSeconds = c.Bind("GrayIceMakeFloor", "Seconds", 10f, "How long the ice sheet lasts.");
            // The slip entries work together. A slip keeps a monster down for 1.4 s and comes
            // again every 2.5 s, so at the defaults a monster on ice for the sheet's full 10 s
            // slips up to about 4 times, for about 32 damage.
            GrayFloorFallSeconds = c.Bind("GrayIceMakeFloor", "FallSeconds", 1.4f, "How long a monster that slips stays down (can't move or attack).");
            GrayFloorFallEvery = c.Bind("GrayIceMakeFloor", "FallEverySeconds", 2.5f, "A monster on the ice slips again this often.");
            GrayFloorFallDamage = c.Bind("GrayIceMakeFloor", "FallDamage", 8, "Damage to a monster each time it slips.");

            GrayShieldCharges = c.Bind("GrayIceMakeShield", "Charges", 1, "Max charges.");
            GrayShieldRecharge = c.Bind("GrayIceMakeShield", "RechargeSeconds", 40f, "Seconds for the charge to come back.");
            GrayShieldSeconds = c.Bind("GrayIceMakeShield", "Seconds", 8f, "How long the shield stays up.");
            // Hits is an int count of blocked frontal hits. By the Devil Slayer description, the
            // default 5 becomes 10 while that spell's factor of 2 is active.
            GrayShieldHits = c.Bind("GrayIceMakeShield", "Hits", 5, "How many hits from the front it blocks before it shatters.");
            // CoverDegrees is measured from where the player faces, so hits from outside 75
            // degrees of that direction are not blocked.
            GrayShieldAngle = c.Bind("GrayIceMakeShield", "CoverDegrees", 75f, "Hits coming from within this angle of where you face are blocked.");

            GrayBridgeCharges = c.Bind("GrayIceMakeBridge", "Charges", 1, "Max charges.");
            GrayBridgeRecharge = c.Bind("GrayIceMakeBridge", "RechargeSeconds", 45f, "Seconds for the charge to come back.");
            // Length is the longest the bridge can be; a wall can make it shorter.
            GrayBridgeLength = c.Bind("GrayIceMakeBridge", "Length", 14f, "Longest bridge (meters). A wall cuts it short.");
            GrayBridgeWidth = c.Bind("GrayIceMakeBridge", "Width", 1.6f, "Width of the bridge (meters).");
            GrayBridgeSeconds = c.Bind("GrayIceMakeBridge", "Seconds", 20f, "How long the bridge stands.");
            // The bridge's tilt follows the aim but never exceeds 30 degrees up or down by
            // default.
            GrayBridgeMaxSlope = c.Bind("GrayIceMakeBridge", "MaxSlopeDegrees", 30f,
                "The bridge follows your aim up or down by at most this much.");

            GrayDevilCharges = c.Bind("GrayIceDevilSlayer", "Charges", 1, "Max charges.");
            GrayDevilRecharge = c.Bind("GrayIceDevilSlayer", "RechargeSeconds", 150f, "Seconds for the charge to come back.");
            // Seconds is how long the black-ice marks last, and the multiplier below applies only
            // while they do.
            GrayDevilSeconds = c.Bind("GrayIceDevilSlayer", "Seconds", 20f, "How long the black-ice marks last.");
            // At the default factor of 2, lance damage goes from 18 to 36, slip damage from 8 to
            // 16 and shield hits from 5 to 10, and the floor lasts longer, as the description
            // lists.
            GrayDevilMultiplier = c.Bind("GrayIceDevilSlayer", "DamageMultiplier", 2f,
                "The Gray Wand's spells hit this many times harder while it lasts (lance damage and slip damage); the ice floor also lasts longer and the shield blocks more hits by the same factor.");
            // Like the other Secret entries, this only hides the spell from the list; its phrase
            // still casts it by voice.
            GrayDevilSecret = c.Bind("GrayIceDevilSlayer", "Secret", true,
                "Hide Ice Devil Slayer from the wand's spell list (it still works by voice).");
        }
    }
}
