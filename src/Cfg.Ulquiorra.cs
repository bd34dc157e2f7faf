/*
 * Registers the Ulquiorra Wand's settings with the BepInEx config file and keeps each returned
 * ConfigEntry in a static field of Cfg. The incantations for all five spells go into the shared
 * Incantations section first. Then comes one section per spell, named after its incantation key,
 * holding the spell's charges, recharge time and tuning values. An entry already in the file keeps
 * its saved value, and a missing one is written with the default given here.
 */
using BepInEx.Configuration;

namespace JujutsuWand {
    internal static partial class Cfg {
        private static void BindUlquiorra(ConfigFile c) {
            // The wand and its spells
            UlquiorraWandName = c.Bind("UlquiorraWand", "WandName", "Ulquiorra Wand", "Name shown in the shop and when holding the wand.");
            // Each incantation key here is the same as the section name used for that spell's
            // numbers below, for example UlquiorraCeroOscuras.
            UlquiorraOscurasPhrase = c.Bind("Incantations", "UlquiorraCeroOscuras", "CERO OSCURA | BLACK CERO", "Ulquiorra Wand spell. Say 'cero oscuras'. Separate alternatives with |. Restart the game after changing.");
            UlquiorraBalaPhrase = c.Bind("Incantations", "UlquiorraBala", "BALA | HOLLOW BULLETS", "Ulquiorra Wand spell. Say 'bala'. Separate alternatives with |. Restart the game after changing.");
            UlquiorraSightPhrase = c.Bind("Incantations", "UlquiorraSharedSight", "SHARED SIGHT | SHARE MY EYES", "Ulquiorra Wand spell. Say 'shared sight'. Separate alternatives with |. Restart the game after changing.");
            UlquiorraRegenPhrase = c.Bind("Incantations", "UlquiorraRegeneration", "REGENERATION | REGENERATE", "Ulquiorra Wand spell. Say 'regeneration'. Separate alternatives with |. Restart the game after changing.");

            // The hidden extra spell
            UlquiorraLanzaPhrase = c.Bind("Incantations", "UlquiorraLanza", "LANZA DEL REL AHM PAGO | LIGHTNING SPEAR", "Secret Ulquiorra Wand spell. Say 'lanza del relampago'. Separate alternatives with |. Restart the game after changing.");

            UlquiorraOscurasCharges = c.Bind("UlquiorraCeroOscuras", "Charges", 1, "Max charges.");
            UlquiorraOscurasRecharge = c.Bind("UlquiorraCeroOscuras", "RechargeSeconds", 35f, "Seconds for the charge to come back.");
            UlquiorraOscurasRange = c.Bind("UlquiorraCeroOscuras", "Range", 30f, "How far the beam reaches (meters). It stops at walls.");
            // Cero Oscuras gathers for ChargeSeconds before it fires, so with the defaults the
            // beam appears 0.8 seconds after the cast and reaches up to 30 m.
            UlquiorraOscurasChargeSeconds = c.Bind("UlquiorraCeroOscuras", "ChargeSeconds", 0.8f, "How long the dark light gathers before it fires.");
            // The field is named Width but the file key is BeamRadius, so players see a radius;
            // the default of 1.4 m means 2.8 m from edge to edge.
            UlquiorraOscurasWidth = c.Bind("UlquiorraCeroOscuras", "BeamRadius", 1.4f, "How thick the beam is (meters).");
            UlquiorraOscurasEnemyDamage = c.Bind("UlquiorraCeroOscuras", "EnemyDamage", 110, "Damage to each monster in the beam.");
            UlquiorraOscurasPlayerDamage = c.Bind("UlquiorraCeroOscuras", "PlayerDamage", 45, "Damage to other players in the beam when FriendlyFire is on (never you).");
            UlquiorraOscurasPropDamage = c.Bind("UlquiorraCeroOscuras", "PropDamage", 250, "Damage to breakable objects in the beam.");

            UlquiorraBalaCharges = c.Bind("UlquiorraBala", "Charges", 2, "Max charges.");
            UlquiorraBalaRecharge = c.Bind("UlquiorraBala", "RechargeSeconds", 15f, "Seconds for each charge to come back.");
            // Bala fires Shots times per cast with SecondsBetweenShots between them: 6 shots leave
            // 5 gaps of 0.12 seconds, so the last shot comes 0.6 seconds after the first, and a
            // monster hit by all six takes 6 × 14 = 84.
            UlquiorraBalaShots = c.Bind("UlquiorraBala", "Shots", 6, "How many shots each cast fires, one after another where you aim.");
            UlquiorraBalaEvery = c.Bind("UlquiorraBala", "SecondsBetweenShots", 0.12f, "Seconds between shots.");
            UlquiorraBalaRange = c.Bind("UlquiorraBala", "Range", 30f, "How far the shots fly (meters).");
            // These keys end in PerShot, unlike the damage keys of the other spells, because each
            // value is dealt once per shot rather than once per cast.
            UlquiorraBalaEnemyDamage = c.Bind("UlquiorraBala", "EnemyDamagePerShot", 14, "Damage each shot does to a monster.");
            UlquiorraBalaPlayerDamage = c.Bind("UlquiorraBala", "PlayerDamagePerShot", 5, "Damage each shot does to another player when FriendlyFire is on (never you).");
            UlquiorraBalaPropDamage = c.Bind("UlquiorraBala", "PropDamagePerShot", 25, "Damage each shot does to breakable objects.");

            UlquiorraSightCharges = c.Bind("UlquiorraSharedSight", "Charges", 1, "Max charges.");
            UlquiorraSightRecharge = c.Bind("UlquiorraSharedSight", "RechargeSeconds", 60f, "Seconds for the charge to come back.");
            // Seconds is how long the sharing lasts and MemorySeconds is how much walked path is
            // kept, so with the defaults the team sees up to 60 seconds of path, for 20 seconds.
            UlquiorraSightSeconds = c.Bind("UlquiorraSharedSight", "Seconds", 20f, "How long your team sees your path, the monsters near you and where you are.");
            UlquiorraSightMemory = c.Bind("UlquiorraSharedSight", "MemorySeconds", 60f, "How far back the path you've walked goes (seconds).");
            UlquiorraSightRadius = c.Bind("UlquiorraSharedSight", "Radius", 20f, "Monsters within this distance of you are shown to the whole team (meters).");

            UlquiorraRegenCharges = c.Bind("UlquiorraRegeneration", "Charges", 1, "Max charges.");
            UlquiorraRegenRecharge = c.Bind("UlquiorraRegeneration", "RechargeSeconds", 50f, "Seconds for the charge to come back.");
            // Health is an int amount spread over Seconds: 60 health over 4 seconds comes to 15
            // per second on average.
            UlquiorraRegenHealth = c.Bind("UlquiorraRegeneration", "Health", 60, "Health you get back (players have 100).");
            UlquiorraRegenSeconds = c.Bind("UlquiorraRegeneration", "Seconds", 4f, "Over how many seconds.");

            UlquiorraLanzaCharges = c.Bind("UlquiorraLanza", "Charges", 1, "Max charges.");
            UlquiorraLanzaRecharge = c.Bind("UlquiorraLanza", "RechargeSeconds", 160f, "Seconds for the charge to come back.");
            // A full-range throw of 45 m at 30 m/s takes 45 / 30 = 1.5 seconds before the blast.
            UlquiorraLanzaRange = c.Bind("UlquiorraLanza", "Range", 45f, "How far you can throw the spear (meters).");
            UlquiorraLanzaSpeed = c.Bind("UlquiorraLanza", "Speed", 30f, "How fast it flies (meters per second).");
            UlquiorraLanzaRadius = c.Bind("UlquiorraLanza", "BlastRadius", 7f, "Size of the explosion where it lands (meters).");
            UlquiorraLanzaEnemyDamage = c.Bind("UlquiorraLanza", "EnemyDamage", 160, "Damage to monsters in the explosion.");
            UlquiorraLanzaPlayerDamage = c.Bind("UlquiorraLanza", "PlayerDamage", 60, "Damage to other players in the explosion when FriendlyFire is on (never you).");
            UlquiorraLanzaPropDamage = c.Bind("UlquiorraLanza", "PropDamage", 400, "Damage to breakable objects in the explosion.");

            // The hidden extra spell
            UlquiorraLanzaSecret = c.Bind("UlquiorraLanza", "Secret", true, "Hide Lanza del Relampago from the wand's spell list (it still works by voice).");
        }
    }
}
