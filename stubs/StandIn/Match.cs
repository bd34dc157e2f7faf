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
            level.ArmTeammate();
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
            foreach (InteractableSpawnItem branch in level.Tree) branch.Regrow();
            level.Game.StartRound();
            if (level.LootSpot != null) level.LootSpot.Spawn();
            if (level.HubLootSpot != null) level.HubLootSpot.Spawn();
        }

        /// <summary>
        /// The named monster strikes the player it is after with its melee hitbox, when within reach
        /// (the stand-in's monsters never attack on their own, so a host line makes them).
        /// </summary>
        public static void MonsterAttack(string monsterName)
        {
            NpcBehaviour npc = null;
            foreach (NpcBehaviour n in Object.FindObjectsByType<NpcBehaviour>(FindObjectsSortMode.None))
                if (n != null && string.Equals(n.name, monsterName, System.StringComparison.OrdinalIgnoreCase)) npc = n;
            Pawn target = npc != null && !npc.IsKilled ? npc.CurrentTargetPawn : null;
            if (target == null || target.Hurtbox == null) { Report.Say("attack", monsterName + " has no one to strike"); return; }
            Vector3 to = target.transform.position - npc.transform.position;
            if (to.magnitude > 3f) { Report.Say("attack", npc.name + " is too far from " + target.PlayerName + " to strike"); return; }
            Report.Say("attack", npc.name + " strikes " + target.PlayerName);
            target.Hurtbox.OnHitboxHit(new HitboxBase.HitInfo
            {
                damage = 20, impactForce = 3f, forceDir = to.normalized, sourceTransform = npc.transform, ownerNetId = npc.netId,
            });
        }

        public static void EndRound()
        {
            if (Current == null) return;
            Current.Game.EndRound();
        }
    }
}
