// Part of the stand-ins (see README.md): starts the game as a hosted match does, and runs rounds.
using Mirror;
using UnityEngine;
using YAPYAP;

namespace StandIn
{
    public static class Match
    {
        public static Level Current;

        /// <summary>
        /// Hosts the level: the network manager initialises its prefabs, the voice languages
        /// load, the host starts (the level's networked objects spawn; the shop opens and
        /// restocks), the player joins, the HUD and grimoire are set up, and a round starts.
        /// </summary>
        public static void Host(Level level)
        {
            Current = level;
            // The game's save, kept beside the loader's config (so a restart continues it).
            level.Save.Open(System.IO.Path.Combine(BepInEx.Paths.ConfigPath, "yapyap.save"));
            level.Manager.Initialise();
            level.Voice.LoadLocalisationData();
            level.Manager.StartHost();
            level.GenerateDungeon();
            NetworkServer.AddPlayerForConnection(NetworkServer.localConnection, level.Player.gameObject);
            Pawn.LocalInstance = level.Player;
            // The teammate plays on another machine: this one doesn't read keys for them.
            if (level.Teammate.InputProvider != null) level.Teammate.InputProvider.enabled = false;
            level.Game.AddPlayer(level.Player);
            level.Game.AddPlayer(level.Teammate);
            InputManager.Instance.GetActionByInputTarget(InputTarget.Slot1).Enable();
            level.Hud.Bind(level.Player.Inventory);
            level.Grimoire.Initialize();
            Report.Say("round", "hosting: " + level.Shop.Describe());
            StartRound();
        }

        /// <summary>Starts a round: the tree regrows, the loot spots spawn, the game tells everyone.</summary>
        public static void StartRound()
        {
            Level level = Current;
            if (level == null) return;
            if (level.Tree != null) level.Tree.Regrow();
            level.Game.StartRound();
            if (level.LootSpot != null) level.LootSpot.Spawn();
            if (level.HubLootSpot != null) level.HubLootSpot.Spawn();
        }

        public static void EndRound()
        {
            if (Current == null) return;
            Current.Game.EndRound();
        }
    }
}
