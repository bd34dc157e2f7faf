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
            level.Manager.Initialise();
            level.Voice.LoadLocalisationData();
            level.Manager.StartHost();
            level.GenerateDungeon();
            NetworkServer.AddPlayerForConnection(NetworkServer.localConnection, level.Player.gameObject);
            Pawn.LocalInstance = level.Player;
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
        }

        public static void EndRound()
        {
            if (Current == null) return;
            Current.Game.EndRound();
        }
    }
}
