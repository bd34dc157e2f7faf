// Part of the stand-ins (see README.md): the game's small level, made in code: two players, a few
// monsters in front of them, breakable props, a valuable, the shop, the beginner wand tree, a
// hub loot spot, a dungeon loot spot, and the network manager with the game's spawnable wands, potions
// and the monster and prop prefabs the level's monsters and props are placed from.
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;
using DungeonGeneration;

namespace StandIn
{
    public class Level
    {
        public Pawn Player;
        public Pawn Teammate;
        public List<NpcBehaviour> Monsters = new List<NpcBehaviour>();
        public List<NetworkPhysicsPropDestroy> Props = new List<NetworkPhysicsPropDestroy>();
        public ValuableObject Valuable;
        public Shop Shop;
        public List<InteractableSpawnItem> Tree = new List<InteractableSpawnItem>();
        private NetworkPuppetWandProp dungeonWand;
        private NetworkPuppetWandProp teammateWand;
        public RandomEntitySpawner LootSpot;
        public RandomEntitySpawner HubLootSpot;
        public YapNetworkManager Manager;
        public GameManager Game;
        public VoiceManager Voice;
        public SaveManager Save;
        public UIInventory Hud;
        public GrimoireController Grimoire;

        private ulong nextSceneId = 1;
        /// <summary>The game's lit material, on its wands.</summary>
        private readonly Material wandMaterial = new Material(Shader.Find("Universal Render Pipeline/Lit")) { name = "M_WandWood" };
        private GameObject prefabHolder;
        /// <summary>The game's magic poof, an effect prefab the decoy pawn's view and the mimic spell share.</summary>
        private GameObject magicPoof;

        /// <summary>The game's wands: prefab name, item name, price, and each spell (class, key, name, charges, recharge seconds).</summary>
        private static readonly (string prefab, string item, int price, (System.Type type, string key, string name, int charges, float recharge)[] spells)[] Wands =
        {
            ("PropWandOfBasics", "Wand of Basics", 60, new[] {
                (typeof(PushSpell), "SPELL_BAS_VENTO", "Vento", 4, 3f),
                (typeof(TornadoSpell), "SPELL_BAS_TEMPEST", "Tempest", 2, 8f),
                (typeof(UpdraftSpell), "SPELL_BAS_UPDOG", "Up Dog", 2, 6f),
                (typeof(EffectSpell), "SPELL_BAS_TORCH", "Torch", 3, 5f) }),
            ("PropWandOfTelekinesis", "Wand of Telekinesis", 120, new[] {
                (typeof(EffectSpell), "SPELL_TEL_TELE_BLAST", "Tele Blast", 3, 4f),
                (typeof(LockSpell), "SPELL_TEL_TELE_LOCK", "Tele Lock", 2, 8f),
                (typeof(EffectSpell), "SPELL_TEL_TELE_FLOAT", "Tele Float", 2, 6f),
                (typeof(EffectSpell), "SPELL_TEL_FLOAT_DOG", "Float Dog", 2, 6f) }),
            ("PropWandOfElements", "Wand of Elements", 150, new[] {
                (typeof(EffectSpell), "SPELL_FIR_BALLS", "Fire Balls", 3, 4f),
                (typeof(LockSpell), "SPELL_ICE_LOCK_FROST", "Frost Lock", 2, 8f),
                (typeof(EffectSpell), "SPELL_BLS_BUB_ANA", "Bubble", 2, 6f) }),
            ("PropWandOfFire", "Wand of Fire", 140, new[] {
                (typeof(MineSpell), "SPELL_FIR_MINE", "Fire Mine", 2, 6f),
                (typeof(EffectSpell), "SPELL_FIR_LEGS", "Fire Legs", 2, 6f),
                (typeof(EffectSpell), "SPELL_FIR_TONGUE", "Fire Tongue", 3, 5f) }),
            ("PropWandOfIllusions", "Wand of Illusions", 130, new[] {
                (typeof(ScoutSpell), "SPELL_ILU_SCOUT", "Scout", 2, 8f),
                (typeof(EffectSpell), "SPELL_ILU_ECHO_ME", "Echo Me", 2, 6f),
                (typeof(MimicAllySpell), "SPELL_ILU_POOF", "Poof", 2, 6f),
                (typeof(EffectSpell), "SPELL_ILU_SHRINK", "Shrink", 2, 6f),
                (typeof(AIDecoySpell), "SPELL_ILL_DECOY", "Decoy", 1, 10f) }),
            ("PropWandOfMinorArcanes", "Wand of Minor Arcanes", 110, new[] {
                (typeof(SwapSpell), "SPELL_ARC_SWAP", "Swap", 2, 8f),
                (typeof(EffectSpell), "SPELL_ARC_BLINK", "Blink", 3, 5f),
                (typeof(EffectSpell), "SPELL_ARC_LUX_ANA", "Lux", 3, 5f),
                (typeof(EffectSpell), "SPELL_ARC_GRAB_ANA", "Grab", 2, 6f) }),
            ("PropWandOfAstral", "Wand of Astral", 160, new[] {
                (typeof(GuidanceSpell), "SPELL_AST_GUIDE", "Guidance", 2, 10f),
                (typeof(EffectSpell), "SPELL_ARC_ASTRAL_EYES", "Astral Eyes", 2, 8f),
                (typeof(EffectSpell), "SPELL_ARC_TELE_PORT_ANA", "Teleport", 1, 12f) }),
            ("PropWandOfDestruction", "Wand of Destruction", 200, new[] {
                (typeof(EffectSpell), "SPELL_DES_RUIN", "Ruin", 2, 8f),
                (typeof(MineSpell), "SPELL_DES_MINE", "Blast Mine", 2, 8f) }),
            ("PropWandOfBlessed", "Wand of the Blessed", 180, new[] {
                (typeof(EffectSpell), "SPELL_BLS_AEGIS", "Aegis", 2, 8f),
                (typeof(HealFlySpell), "SPELL_BLS_MERCI", "Merci", 2, 8f),
                (typeof(ReviveSpell), "SPELL_BLS_REVIVE", "Revive", 1, 20f) }),
            ("PropWandOfGrotesque", "Wand of the Grotesque", 90, new[] {
                (typeof(EffectSpell), "SPELL_GRS_PISS_YUK", "Piss Yuk", 3, 4f),
                (typeof(EffectSpell), "SPELL_GRS_PISS_YUK_2", "Piss Yuk Two", 3, 4f),
                (typeof(EffectSpell), "SPELL_GRS_FISH_YUK", "Fish Yuk", 2, 6f),
                (typeof(ScoutSpell), "SPELL_WIP_MIND_CONTROL", "Mind Control", 1, 12f),
                (typeof(ScoutSpell), "SPELL_WIP_DETECT", "Detect", 2, 8f) }),
        };

        public static Level Build()
        {
            var level = new Level();
            level.Make();
            return level;
        }

        /// <summary>
        /// Generates the dungeon once the server runs (as the game does after its start): a loot
        /// spot with a wand on its list.
        /// </summary>
        public void GenerateDungeon()
        {
            if (LootSpot != null) return;
            // A dungeon loot spot with a wand on its list.
            var loot = new GameObject("LootSpot");
            loot.transform.position = new Vector3(0f, 0f, 20f);
            loot.AddComponent<NetworkIdentity>();
            LootSpot = loot.AddComponent<RandomEntitySpawner>();
            var table = ScriptableObject.CreateInstance<SpawnTable>();
            table.name = "DungeonLoot";
            table.Entities = new[]
            {
                new RandomEntitySpawner.SpawnEntity { prefab = dungeonWand.gameObject, chance = 1f },
            };
            LootSpot.spawnTable = table;
            NetworkServer.Spawn(loot);
        }

        /// <summary>
        /// Once the server runs, the teammate holds a Wand of Basics, spawned and picked up into the
        /// selected slot as the game's pickup does, each of its spells one charge short.
        /// </summary>
        public void ArmTeammate()
        {
            GameObject go = Object.Instantiate(teammateWand.gameObject);
            go.name = teammateWand.name;
            NetworkServer.Spawn(go);
            var wand = go.GetComponent<NetworkPuppetWandProp>();
            foreach (Spell s in ((VoiceSpell)wand.Spell).spells) s.SetCurrentCharges(s.MaxCharges - 1);
            Teammate.Inventory.ServerTryPickup(wand);
        }

        private NetworkIdentity SceneIdentity(GameObject go)
        {
            NetworkIdentity id = go.GetComponent<NetworkIdentity>() ?? go.AddComponent<NetworkIdentity>();
            id.sceneId = nextSceneId++;
            return id;
        }

        private static uint AssetIdOf(string name)
        {
            unchecked
            {
                uint h = 2166136261u;
                foreach (char c in "yapyap/" + name) { h ^= c; h *= 16777619u; }
                return h == 0 ? 1u : h;
            }
        }

        private void Make()
        {
            prefabHolder = new GameObject("GamePrefabs");
            prefabHolder.SetActive(false);
            magicPoof = MakeEffect("VFX_MagicPoof");

            // The save, the voice system, the network manager and its prefabs.
            Save = new GameObject("SaveManager").AddComponent<SaveManager>();
            Voice = new GameObject("VoiceManager").AddComponent<VoiceManager>();
            Manager = new GameObject("NetworkManager").AddComponent<YapNetworkManager>();
            Manager.autoCreatePlayer = false;
            var wandPrefabs = new List<NetworkPuppetWandProp>();
            foreach (var w in Wands)
            {
                NetworkPuppetWandProp wand = MakeWand(w.prefab, w.item, w.price, w.spells);
                wandPrefabs.Add(wand);
                Manager.spawnPrefabs.Add(wand.gameObject);
            }
            var potions = new List<NetworkPuppetPropPotion>
            {
                MakePotion<PotionEffectDoubleJump>("PropPotionDoubleJump", "Potion of Double Jump", 40, new Color(0.3f, 0.6f, 1f, 1f)),
                MakePotion<PotionEffectMaxHp>("PropPotionMaxHp", "Potion of Vigour", 50, new Color(1f, 0.3f, 0.3f, 1f)),
                MakePotion<PotionEffectHeal>("PropPotionHeal", "Potion of Healing", 30, new Color(0.3f, 1f, 0.4f, 1f)),
            };
            foreach (var p in potions) Manager.spawnPrefabs.Add(p.gameObject);
            // The game's monster prefab the level's monsters are placed from.
            NetworkIdentity monsterPrefab = MakeMonster("Monster");
            // The game's prop prefabs the level's crates and goblet are placed from.
            NetworkIdentity cratePrefab = MakeProp("PropCrate", false), gobletPrefab = MakeProp("PropGoldenGoblet", true);

            // The floor everything stands on.
            // The game's audio service, which plays the sound events.
            new GameObject("AudioManager").AddComponent<AudioManager>();

            var ground = new GameObject("Ground");
            ground.transform.position = new Vector3(0f, -0.5f, 10f);
            ground.AddComponent<BoxCollider>().size = new Vector3(100f, 1f, 100f);
            // A wall near the floor's left edge, for what hooks onto or stops at something solid.
            var wall = new GameObject("Wall");
            wall.transform.position = new Vector3(-45f, 3f, 10f);
            wall.AddComponent<BoxCollider>().size = new Vector3(1f, 6f, 100f);

            // The match.
            var gm = new GameObject("GameManager");
            SceneIdentity(gm);
            Game = gm.AddComponent<GameManager>();

            var dg = new GameObject("DungeonGameplay");
            DungeonGameplay gameplay = dg.AddComponent<DungeonGameplay>();
            gameplay.generator = dg.AddComponent<DungeonGenerator>();
            gameplay.generator.AddRoom("StartRoom", new Vector3(0f, 2f, 5f), new Vector3(20f, 6f, 20f));
            gameplay.generator.AddRoom("Corridor", new Vector3(0f, 2f, 20f), new Vector3(6f, 6f, 10f));
            gameplay.generator.AddRoom("ExtractionRoom", new Vector3(0f, 2f, 32f), new Vector3(12f, 6f, 14f));
            var exit = new GameObject("ExtractionCircle");
            exit.transform.position = new Vector3(0f, 0f, 34f);
            exit.AddComponent<TeleportExtractionCircle>();
            GuidanceSpell.ExitPoint = exit.transform.position;

            // The players.
            Player = MakePawn("Player", 1, new Vector3(0f, 0f, 0f));
            Teammate = MakePawn("Teammate", 2, new Vector3(2f, 0f, 0f));
            Pawn.LocalInstance = Player;
            // The local player's view is the main camera.
            Player.PawnCamera.camTransform.gameObject.AddComponent<Camera>();
            Player.PawnCamera.camTransform.gameObject.tag = "MainCamera";

            // Monsters in front of the player, breakable props and a valuable.
            for (int i = 0; i < 3; i++)
            {
                var m = new GameObject("Monster " + (i + 1));
                m.transform.position = new Vector3(-2f + 2f * i, 0f, 6f + i);
                // A placed copy of the monster prefab keeps the prefab's asset id, as a scene object made from a prefab does.
                SceneIdentity(m)._assetId = monsterPrefab.assetId;
                Monsters.Add(m.AddComponent<NpcBehaviour>());
            }
            for (int i = 0; i < 2; i++)
            {
                var p = new GameObject("Crate " + (i + 1));
                p.transform.position = new Vector3(-3f + 6f * i, 0f, 4f);
                SceneIdentity(p)._assetId = cratePrefab.assetId;
                Props.Add(p.AddComponent<NetworkPhysicsPropDestroy>());
            }
            var v = new GameObject("Golden Goblet");
            v.transform.position = new Vector3(3f, 0f, 8f);
            SceneIdentity(v)._assetId = gobletPrefab.assetId;
            // Loot is a breakable prop too, as the game's valuables are.
            v.AddComponent<NetworkPhysicsPropDestroy>();
            Valuable = v.AddComponent<ValuableObject>();

            // The shop: a shelf of utilities (potions) and a shelf of wands.
            var shopGo = new GameObject("Shop");
            shopGo.SetActive(false); // wakes when the server spawns the scene's objects, as a loaded scene does
            shopGo.transform.position = new Vector3(-8f, 0f, 0f);
            SceneIdentity(shopGo);
            ShopListing[] utilities = MakeShelf(shopGo.transform, "Utility", 2, new Vector3(-8f, 1f, -2f));
            ShopListing[] wandShelf = MakeShelf(shopGo.transform, "Wand", 3, new Vector3(-8f, 1f, 2f));
            var bell = new GameObject("RestockBell");
            bell.transform.SetParent(shopGo.transform, false);
            bell.transform.position = new Vector3(-6f, 1f, 0f);
            Shop = shopGo.AddComponent<Shop>();
            Shop.restockInteractable = bell.AddComponent<Interactable>();
            Shop.restockInteractable.interactStr = "Restock";
            Shop.utilitiesSection.listings = utilities;
            Shop.wandSection.listings = wandShelf;
            var potionPool = new List<Shop.Section.Pool>();
            foreach (var p in potions) potionPool.Add(new Shop.Section.Pool { prop = p, weight = 1f });
            Shop.utilitiesSection.propPool = potionPool.ToArray();
            var wandPool = new List<Shop.Section.Pool>();
            foreach (var w in wandPrefabs) wandPool.Add(new Shop.Section.Pool { prop = w, weight = w.purchasePrice >= 150 ? 0.5f : 1f });
            Shop.wandSection.propPool = wandPool.ToArray();
            Shop.allListings = new ShopListing[0];
            var all = new List<ShopListing>(utilities);
            all.AddRange(wandShelf);
            Shop.allListings = all.ToArray();

            // The beginner wand tree: six branches up its trunk, each growing the Wand of Basics.
            var tree = new GameObject("BeginnerTree");
            tree.transform.position = new Vector3(6f, 0f, 2f);
            for (int i = 0; i < 6; i++)
            {
                var branch = new GameObject("TreeBranch " + (i + 1));
                branch.SetActive(false);
                branch.transform.SetParent(tree.transform, false);
                branch.transform.localPosition = new Vector3(0f, 0.4f * i, 0f);
                SceneIdentity(branch);
                var holder = new GameObject("BranchWand");
                holder.transform.SetParent(branch.transform, false);
                var spawner = branch.AddComponent<InteractableSpawnItem>();
                spawner.networkPrefab = wandPrefabs[0].GetComponent<NetworkIdentity>();
                spawner.activeHolderObj = holder;
                spawner.interactStr = "Break off the wand";
                spawner.Outline = branch.AddComponent<Outline>();
                Tree.Add(spawner);
            }
            // The branches wake when the server spawns the scene's objects.

            dungeonWand = wandPrefabs[1];
            teammateWand = wandPrefabs[0];

            // A loot spot of the hub itself (part of the scene), with a wand on its list.
            var hubLoot = new GameObject("HubLootSpot");
            hubLoot.transform.position = new Vector3(4f, 0f, -3f);
            SceneIdentity(hubLoot);
            HubLootSpot = hubLoot.AddComponent<RandomEntitySpawner>();
            HubLootSpot.spawnEntities = new[] { new RandomEntitySpawner.SpawnEntity { prefab = wandPrefabs[2].gameObject, chance = 1f } };

            // The grimoire: one page per game wand.
            var book = new GameObject("Grimoire");
            Grimoire = book.AddComponent<GrimoireController>();
            foreach (var w in wandPrefabs)
            {
                var page = ScriptableObject.CreateInstance<BookPageData>();
                page.name = "Page_" + w.name;
                page.Title = w.itemData.localisationKey;
                page.AssociatedWand = w;
                page.StartLocked = true;
                page.LeftPagePrefab = MakePage(w, "Left");
                page.RightPagePrefab = MakePage(w, "Right");
                Grimoire._pageData.Add(page);
            }

            // The inventory bar on screen.
            var canvas = new GameObject("HUD", typeof(RectTransform));
            canvas.AddComponent<Canvas>();
            var bar = new GameObject("InventoryBar", typeof(RectTransform));
            bar.transform.SetParent(canvas.transform, false);
            Hud = bar.AddComponent<UIInventory>();
            var slots = new List<UIInventorySlot>();
            for (int i = 0; i < 3; i++)
            {
                var s = new GameObject("UIInventorySlot (" + i + ")", typeof(RectTransform));
                s.transform.SetParent(bar.transform, false);
                ((RectTransform)s.transform).anchoredPosition = new Vector2(-100f + 100f * i, 0f);
                slots.Add(s.AddComponent<UIInventorySlot>());
            }
            Hud.inventorySlots = slots.ToArray();

            // A locked door at the back of the start room; it has no collider, so nothing bumps into it.
            var door = new GameObject("Door");
            door.transform.position = new Vector3(0f, 1f, -5f);
            SceneIdentity(door);
            door.AddComponent<LockableDoor>().lockState.locked = true;
        }

        private Pawn MakePawn(string name, int id, Vector3 at)
        {
            var go = new GameObject(name);
            go.transform.position = at;
            SceneIdentity(go);
            go.AddComponent<PawnInventory>();
            go.AddComponent<PlayerInputProvider>();
            go.AddComponent<PawnPropInteractions>();
            Pawn pawn = go.AddComponent<Pawn>();
            pawn.PlayerName = name;
            pawn.PlayerId = "PLAYER" + id;
            if (pawn.Inventory == null) pawn.Inventory = go.GetComponent<PawnInventory>();
            if (pawn.InputProvider == null) pawn.InputProvider = go.GetComponent<PlayerInputProvider>();
            // The player's body, its view's animator running it.
            pawn.View.AnimatorTransform = MakeBody(go, name, "Idle", "Run").transform;
            return pawn;
        }

        private ShopListing[] MakeShelf(Transform shop, string label, int count, Vector3 start)
        {
            var listings = new ShopListing[count];
            // The shelf board the items stand on, a spot longer at each end.
            var board = new GameObject(label + "Shelf");
            board.transform.SetParent(shop, false);
            board.transform.position = start + new Vector3(0f, -0.05f, 0.5f * (count - 1));
            board.AddComponent<BoxCollider>().size = new Vector3(0.6f, 0.1f, count + 2f);
            for (int i = 0; i < count; i++)
            {
                var go = new GameObject(label + "Listing " + (i + 1));
                go.transform.SetParent(shop, false);
                go.transform.position = start + new Vector3(0f, 0f, 1f) * i;
                var soldOut = new GameObject("SoldOut");
                soldOut.transform.SetParent(go.transform, false);
                soldOut.SetActive(false);
                ShopListing l = go.AddComponent<ShopListing>();
                l.point = go.transform;
                l.soldOutObj = soldOut;
                listings[i] = l;
            }
            return listings;
        }

        /// <summary>A new prefab under the prefab holder, with its network identity and asset id.</summary>
        private GameObject NewPrefab(string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(prefabHolder.transform, false);
            go.AddComponent<NetworkIdentity>()._assetId = AssetIdOf(name);
            return go;
        }

        private NetworkPuppetWandProp MakeWand(string prefabName, string item, int price,
            (System.Type type, string key, string name, int charges, float recharge)[] spells)
        {
            GameObject go = NewPrefab(prefabName);
            var tip = new GameObject("WandTip");
            tip.transform.SetParent(go.transform, false);
            tip.transform.localPosition = new Vector3(0f, 0f, 0.4f);
            // The wand's model, drawn with the game's lit material.
            var model = new GameObject("WandModel");
            model.transform.SetParent(go.transform, false);
            model.AddComponent<MeshFilter>();
            model.AddComponent<MeshRenderer>().sharedMaterial = wandMaterial;
            NetworkPuppetWandProp wand = go.AddComponent<NetworkPuppetWandProp>();
            wand.purchasePrice = price;
            wand.itemData = new ItemData { localisationKey = "ITEM_" + prefabName.ToUpperInvariant() };
            Translator.Strings[wand.itemData.localisationKey] = item;
            wand.WandTip = tip.transform;
            VoiceSpell voice = go.AddComponent<VoiceSpell>();
            wand.Spell = voice;
            var list = new List<Spell>();
            foreach (var s in spells)
            {
                var spell = (Spell)go.AddComponent(s.type);
                SpellData data = ScriptableObject.CreateInstance<SpellData>();
                data.name = s.key;
                data.spellName = s.name;
                data.voiceCommandKey = s.key;
                data.charges = s.charges;
                data.chargeRegenInterval = s.recharge;
                // The spell's sound events, which the game's spells and the plug-in's effects play.
                data.startEvent = FMODUnity.EventReference.Find("event:/Spells/" + s.key + "/Start");
                data.castEvent = FMODUnity.EventReference.Find("event:/Spells/" + s.key + "/Cast");
                data.impactEvent = FMODUnity.EventReference.Find("event:/Spells/" + s.key + "/Impact");
                data.endEvent = FMODUnity.EventReference.Find("event:/Spells/" + s.key + "/End");
                // The game's projectile spells (Vento) and its decoy spell name what they spawn.
                if (s.type == typeof(PushSpell)) data.objectToSpawnPrefab = MakeSpawnable(s.key + "_Projectile", false);
                if (s.type == typeof(AIDecoySpell)) data.objectToSpawnPrefab = MakeSpawnable("PawnDecoy", true);
                // What the game's spell prefabs hold: the tempest's tornado, the lock's 'locked in
                // place' status, the mine's explosion.
                if (s.type == typeof(TornadoSpell)) data.objectToSpawnPrefab = MakeSpawnable("ProjectileTornado", false, typeof(ProjectileTornado));
                if (spell is LockSpell lockSpell) lockSpell.statusLockedSO = StatusSO.Create<StatusLocked>("Locked", lockSpell.lockDuration);
                if (spell is MineSpell mine)
                {
                    mine.ExplosionVfxPrefab = MakeEffect("VFX_Explosion");
                    mine.ExplosionSfx = FMODUnity.EventReference.Find("event:/Spells/Explosion");
                }
                // The mimic spell's poof is the magic poof the decoy pawn's view plays; the game's
                // mind control (a scout spell) holds its glow and its take and release sounds.
                if (spell is MimicAllySpell mimic) mimic.mimicVFX = magicPoof;
                if (spell is ScoutSpell scout && s.key == "SPELL_WIP_MIND_CONTROL")
                {
                    scout.mindControlVFX = MakeEffect("VFX_MindControl");
                    scout.mindControlSfx = FMODUnity.EventReference.Find("event:/Spells/MindControl");
                    scout.mindControlReleaseSfx = FMODUnity.EventReference.Find("event:/Spells/MindControlRelease");
                }
                spell.spellData = data;
                list.Add(spell);
            }
            voice.spells = list.ToArray();
            return wand;
        }

        /// <summary>A network prefab a spell spawns: a flying projectile, or a decoy body (a pawn the AI walks).</summary>
        private GameObject MakeSpawnable(string name, bool decoy, System.Type projectile = null)
        {
            GameObject go = NewPrefab(name);
            if (decoy)
            {
                go.AddComponent<AIInputProvider>();
                go.AddComponent<PawnAIFollower>();
                // The decoy pawn's view, with the magic poof it plays when it appears or goes.
                go.AddComponent<PawnView>()._magicPoofVfxPrefab = magicPoof;
                go.AddComponent<Pawn>().PlayerName = "Decoy";
            }
            else go.AddComponent(projectile ?? typeof(BaseProjectile));
            Manager.spawnPrefabs.Add(go);
            return go;
        }

        /// <summary>An effect prefab (particles) a spell plays where it hits.</summary>
        private GameObject MakeEffect(string name)
        {
            var go = new GameObject(name);
            go.transform.SetParent(prefabHolder.transform, false);
            go.AddComponent<ParticleSystem>();
            return go;
        }

        /// <summary>A monster prefab as the game ships one: its kind's state machine, and a skinned body under an animator with its clips.</summary>
        private NetworkIdentity MakeMonster(string name)
        {
            GameObject go = NewPrefab(name);
            go.AddComponent<NpcStateMachine>();
            Animator anim = MakeBody(go, name, "Idle", "Walk", "Attack", "Death");
            go.AddComponent<NpcBehaviour>().Animator = anim;
            Manager.spawnPrefabs.Add(go);
            return go.GetComponent<NetworkIdentity>();
        }

        /// <summary>A body as the game's players and monsters have one: a model with its hips, a skinned body, and an animator whose controller holds the clips named.</summary>
        private Animator MakeBody(GameObject go, string name, params string[] clipNames)
        {
            var model = new GameObject("Model");
            model.transform.SetParent(go.transform, false);
            var hips = new GameObject("Hips");
            hips.transform.SetParent(model.transform, false);
            hips.transform.localPosition = new Vector3(0f, 0.9f, 0f);
            var body = new GameObject("Body");
            body.transform.SetParent(model.transform, false);
            SkinnedMeshRenderer skin = body.AddComponent<SkinnedMeshRenderer>();
            skin.sharedMesh = new Mesh { name = name + "Body", bounds = new Bounds(new Vector3(0f, 0.9f, 0f), new Vector3(0.8f, 1.8f, 0.6f)) };
            skin.rootBone = hips.transform;
            skin.bones = new[] { hips.transform };
            skin.sharedMaterial = wandMaterial;
            Animator anim = model.AddComponent<Animator>();
            var clips = new List<AnimationClip>();
            foreach (string c in clipNames)
            {
                var clip = new AnimationClip { name = name + "_" + c, wrapMode = c == "Idle" || c == "Walk" || c == "Run" ? WrapMode.Loop : WrapMode.Once };
                clip.SetCurve("Hips", typeof(Transform), "localPosition.y", AnimationCurve.Linear(0f, 0.9f, 1f, 0.9f));
                clips.Add(clip);
            }
            anim.runtimeAnimatorController = new RuntimeAnimatorController { name = name + "Controller", animationClips = clips.ToArray() };
            return anim;
        }

        /// <summary>A breakable prop prefab (a valuable when asked), registered with the network manager.</summary>
        private NetworkIdentity MakeProp(string name, bool valuable)
        {
            GameObject go = NewPrefab(name);
            go.AddComponent<NetworkPhysicsPropDestroy>();
            if (valuable) go.AddComponent<ValuableObject>();
            Manager.spawnPrefabs.Add(go);
            return go.GetComponent<NetworkIdentity>();
        }

        private NetworkPuppetPropPotion MakePotion<T>(string prefabName, string item, int price, Color color) where T : PotionEffect
        {
            GameObject go = NewPrefab(prefabName);
            NetworkPuppetPropPotion potion = go.AddComponent<NetworkPuppetPropPotion>();
            potion.purchasePrice = price;
            potion.mainColor = color;
            potion.itemData = new ItemData { localisationKey = "ITEM_" + prefabName.ToUpperInvariant() };
            Translator.Strings[potion.itemData.localisationKey] = item;
            potion.potionEffect = go.AddComponent<T>();
            return potion;
        }

        /// <summary>A page of the grimoire: the wand's name, then each spell's name, words and what it does.</summary>
        private GameObject MakePage(NetworkPuppetWandProp wand, string side)
        {
            var page = new GameObject(wand.name + "_" + side + "Page");
            page.transform.SetParent(prefabHolder.transform, false);
            if (side == "Left")
            {
                AddText(page, "Title", wand.itemData.localisationKey, false, false);
                return page;
            }
            var voice = (VoiceSpell)wand.Spell;
            foreach (Spell s in voice.spells)
            {
                AddText(page, s.spellData.voiceCommandKey + "_NAME", s.spellData.voiceCommandKey, false, false);
                AddText(page, s.spellData.voiceCommandKey + "_SAY", s.spellData.voiceCommandKey, true, false);
                Translator.Strings[s.spellData.voiceCommandKey] = s.spellData.spellName;
                // What the spell does, under its words.
                Translator.Strings[s.spellData.voiceCommandKey + "_DESC"] = s.spellData.spellName + ": " + s.spellData.charges
                    + " charge(s), one back every " + s.spellData.chargeRegenInterval + " s.";
                AddText(page, s.spellData.voiceCommandKey + "_DESC", s.spellData.voiceCommandKey + "_DESC", false, false);
            }
            return page;
        }

        private static void AddText(GameObject page, string name, string key, bool viaVoice, bool last)
        {
            var go = new GameObject(name);
            go.transform.SetParent(page.transform, false);
            go.AddComponent<TMPro.TextMeshProUGUI>();
            if (last)
            {
                var l = go.AddComponent<LocalisedTMP_LastCommand>();
                l._key = key;
                l._checkVoiceManager = viaVoice;
            }
            else
            {
                var l = go.AddComponent<LocalisedTMP>();
                l._key = key;
                l._checkVoiceManager = viaVoice;
            }
        }
    }
}
