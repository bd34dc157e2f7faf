// The Dagon Wand's settings. BindDagon was moved here unchanged from Cfg.3.2.cs (an older copy,
// left out of the build); the Riptide entries at its end are new.
using BepInEx.Configuration;

namespace JujutsuWand
{
    internal static partial class Cfg
    {
        /// <summary>
        /// Each Bind takes section, key, default and description; BepInEx writes the entry to the
        /// .cfg when it is missing and otherwise returns an entry holding the stored value. The
        /// default's type sets the entry's type, so a literal such as 10.0f must stay a float to
        /// match a ConfigEntry&lt;float&gt; field.
        /// </summary>
        private static void BindDagon(ConfigFile c)
        {
            DagonWandName    = c.Bind("DagonWand", "WandName", "Dagon Wand", "Name shown in the shop and when holding the wand.");

            // Section and key are what the .cfg file stores; renaming a key makes a fresh entry at
            // its default and leaves a player's earlier value unread.
            WaterTorrentPhrase = c.Bind("Incantations", "WaterTorrent", "WATER TORRENT",
                "Dagon Wand. Say 'water torrent'. Restart the game after changing.");
            DeathSwarmPhrase   = c.Bind("Incantations", "DeathSwarm", "DEATH SWARM",
                "Dagon Wand. Say 'death swarm'. Restart the game after changing.");
            SharkPhrase        = c.Bind("Incantations", "Shark", "SHARK",
                "Dagon Wand. Say 'shark'. Restart the game after changing.");
            // The default offers two alternatives split by |: the full phrase, and the phrase
            // without DOMAIN EXPANSION. The key keeps the SKANDA spelling that the game hears.
            DagonDomainPhrase  = c.Bind("Incantations", "HorizonOfTheCaptivatingSkanda",
                "DOMAIN EXPANSION HORIZON OF THE CAPTIVATING SKANDA | HORIZON OF THE CAPTIVATING SKANDA",
                "Secret Dagon Wand spell. Say 'domain expansion: horizon of the captivating skandha' ('skandha' is heard as SKANDA). Separate alternatives with |. Restart the game after changing.");

            // With the defaults, three jets can go off in a row, each charge coming back 10 s
            // after use; with three pulses in a 1 s jet, 35 EnemyDamage comes to about 11.7 a
            // pulse.
            WaterTorrentCharges   = c.Bind("WaterTorrent", "Charges", 3, "Max charges.");
            WaterTorrentRecharge  = c.Bind("WaterTorrent", "RechargeSeconds", 10.0f, "Seconds for each used charge to come back.");
            WaterTorrentRange     = c.Bind("WaterTorrent", "Range", 25.0f, "How far the jet reaches (meters). Walls stop it; monsters, players and objects don't.");
            WaterTorrentWidth     = c.Bind("WaterTorrent", "Width", 1.2f, "How wide the jet hits (meters).");
            WaterTorrentDuration  = c.Bind("WaterTorrent", "DurationSeconds", 1.0f, "How long the jet blasts. Damage is split over three pulses in that time.");
            WaterTorrentEnemyDamage = c.Bind("WaterTorrent", "EnemyDamage", 35, "Total damage to each monster in the jet (also stuns).");
            // PlayerDamage defaults sit well below EnemyDamage for each spell: 10 against 35 here,
            // 20 against 70 for the swarm, and 5 against 10 a second on the beach.
            WaterTorrentPlayerDamage = c.Bind("WaterTorrent", "PlayerDamage", 10,
                "Total damage to other players in the jet when FriendlyFire is on (never you).");
            WaterTorrentPropDamage = c.Bind("WaterTorrent", "PropDamage", 50, "Total damage to breakable objects in the jet.");
            WaterTorrentForce     = c.Bind("WaterTorrent", "KnockbackForce", 14.0f, "How hard each pulse knocks things back along the jet.");

            // With the defaults the front of the swarm covers 25 m in 2 s, 12.5 m/s, and a monster
            // it passes takes 70 over three bites, about 23 each.
            DeathSwarmCharges     = c.Bind("DeathSwarm", "Charges", 1, "Max charges.");
            DeathSwarmRecharge    = c.Bind("DeathSwarm", "RechargeSeconds", 35.0f, "Seconds for the charge to come back.");
            DeathSwarmRange       = c.Bind("DeathSwarm", "Range", 25.0f, "How far the swarm surges (meters). Walls stop it.");
            DeathSwarmWidth       = c.Bind("DeathSwarm", "Width", 6.0f, "How wide the swarm is (meters).");
            DeathSwarmSeconds     = c.Bind("DeathSwarm", "SecondsToFullRange", 2.0f, "How long the front of the swarm takes to cover the full range.");
            DeathSwarmEnemyDamage = c.Bind("DeathSwarm", "EnemyDamage", 70, "Total damage to each monster the swarm passes over (three bites).");
            DeathSwarmPlayerDamage = c.Bind("DeathSwarm", "PlayerDamage", 20,
                "Total damage to other players in its path when FriendlyFire is on (never you).");
            DeathSwarmPropDamage  = c.Bind("DeathSwarm", "PropDamage", 100, "Total damage to each breakable object in its path.");

            // Two charges of 20 s each; per the description, a cast with nothing in range gives
            // its charge back.
            SharkCharges          = c.Bind("Shark", "Charges", 2, "Max charges.");
            SharkRecharge         = c.Bind("Shark", "RechargeSeconds", 20.0f, "Seconds for each used charge to come back. Nothing in range gives the charge back.");
            SharkRange            = c.Bind("Shark", "Range", 25.0f, "The shark goes for the nearest monster within this distance of you, or the nearest breakable object if there are no monsters (meters).");
            SharkDamage           = c.Bind("Shark", "BiteDamage", 40, "Damage the bite does to a monster (also stuns).");
            SharkPropDamage       = c.Bind("Shark", "PropDamage", 80, "Damage the bite does to an object (anything it doesn't break is flung toward you).");
            SharkDrag             = c.Bind("Shark", "DragToYou", true, "The shark drags the monster it bites to just in front of you.");

            // A monster staying on the beach for the whole 20 s takes 10 a second, up to 200, and
            // with StunEveryHits at 3 it is stunned on every third hit; 0 turns stunning off.
            DagonDomainCharges    = c.Bind("DagonDomain", "Charges", 1, "Max charges.");
            DagonDomainRecharge   = c.Bind("DagonDomain", "RechargeSeconds", 150.0f, "Seconds for the charge to come back.");
            DagonDomainDuration   = c.Bind("DagonDomain", "DurationSeconds", 20.0f, "How long the beach lasts.");
            DagonDomainRadius     = c.Bind("DagonDomain", "Radius", 14.0f, "Size of the beach (meters).");
            DagonDomainDamage     = c.Bind("DagonDomain", "Damage", 10, "Damage to every monster on the beach each second. It can't be dodged.");
            DagonDomainPlayerDamage = c.Bind("DagonDomain", "PlayerDamage", 5,
                "Damage to other players on the beach each second when FriendlyFire is on (never you).");
            DagonDomainPropDamage = c.Bind("DagonDomain", "PropDamage", 25, "Damage to a few breakable objects on the beach each second (never valuables).");
            DagonDomainStunEvery  = c.Bind("DagonDomain", "StunEveryHits", 3, "Every this many hits a monster is also stunned (0 = never).");
            // Secret only hides the spell from the listed spells; the voice phrase stays bound
            // either way.
            DagonDomainSecret     = c.Bind("DagonDomain", "Secret", true, "Hide the domain expansion from the wand's spell list (it still works by voice).");

            // Riptide: only the phrase, charges and how long the scout fish keep a monster shown
            // are set here. The scouting repeats every second while the current lasts.
            RiptidePhrase         = c.Bind("Incantations", "Riptide", "RIPTIDE | RIP TIDE",
                "Dagon Wand. Say 'riptide'. Separate alternatives with |. Restart the game after changing.");
            // RevealSeconds is bound without an acceptable-value range, so the 1-60 given in its
            // description is not applied by this call.
            RiptideCharges        = c.Bind("Riptide", "Charges", 1, "Max charges.");
            RiptideRecharge       = c.Bind("Riptide", "RechargeSeconds", 45.0f, "Seconds for the charge to come back.");
            RiptideRevealSeconds  = c.Bind("Riptide", "RevealSeconds", 3.0f, "How long each monster the scout fish find stays shown through walls (1-60).");
        }
    }
}
