// Stand-in for the game (see README.md): the shop: shelves (sections) of listings stocked at
// random from weighted pools, the synced list of what stands on each listing, restocking, saving
// and buying.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using FMODUnity;
using Mirror;
using StandIn;
using UnityEngine;

namespace YAPYAP
{
    /// <summary>A spot on a shelf where one item for sale stands.</summary>
    public class ShopListing : MonoBehaviour
    {
        public Transform point;
        public GameObject soldOutObj;

        protected virtual void Awake()
        {
            if (point == null) point = transform;
        }
    }

    public class Shop : NetworkBehaviour
    {
        /// <summary>A shelf: its listings and the pool its stock is drawn from.</summary>
        [Serializable]
        public class Section
        {
            [Serializable]
            public class Pool
            {
                public NetworkPuppetProp prop;
                public float weight = 1f;
                public EventReference purchaseSfx;
            }

            public string name = "";
            public ShopListing[] listings = new ShopListing[0];
            public Pool[] propPool = new Pool[0];
        }

        public Section utilitiesSection = new Section { name = "utilities" };
        public Section ingredientSection = new Section { name = "ingredients" };
        public Section wandSection = new Section { name = "wands" };
        public ShopListing[] allListings = new ShopListing[0];
        public Interactable restockInteractable;

        /// <summary>The net id of what stands on each listing (0 = sold out / empty).</summary>
        public readonly SyncList<uint> listingObjectNetIds = new SyncList<uint>();

        /// <summary>Random stock draws; seeded so a run is repeatable.</summary>
        public System.Random random = new System.Random(1234);

        private const string SaveKey = "GAME.SHOP_ACTIVE";

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void Awake()
        {
            if (allListings == null || allListings.Length == 0)
            {
                var all = new List<ShopListing>();
                foreach (Section s in new[] { utilitiesSection, ingredientSection, wandSection })
                    if (s != null && s.listings != null) all.AddRange(s.listings);
                allListings = all.ToArray();
            }
            listingObjectNetIds.Callback += OnListingChanged;
        }

        private void OnListingChanged(SyncList<uint>.Operation op, int index, uint oldId, uint newId)
        {
            OnListingNetIdChanged(index, newId);
        }

        /// <summary>Shows or hides a listing's sold-out marker as its object changes.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void OnListingNetIdChanged(int index, uint netId)
        {
            ShopListing l = allListings[index];
            if (l != null && l.soldOutObj != null) l.soldOutObj.SetActive(netId == 0);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnStartServer()
        {
            while (listingObjectNetIds.Count < allListings.Length) listingObjectNetIds.Add(0);
            if (!RestoreShop()) Restock();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnStartClient()
        {
            for (int i = 0; i < allListings.Length && i < listingObjectNetIds.Count; i++)
                OnListingNetIdChanged(i, listingObjectNetIds[i]);
        }

        /// <summary>Clears the shelves and stocks each listing from its section's pool.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Restock()
        {
            if (!NetworkServer.active) return;
            while (listingObjectNetIds.Count < allListings.Length) listingObjectNetIds.Add(0);
            foreach (Section s in new[] { utilitiesSection, ingredientSection, wandSection })
            {
                if (s == null || s.listings == null) continue;
                var taken = new List<NetworkPuppetProp>();
                foreach (ShopListing listing in s.listings)
                {
                    int index = Array.IndexOf(allListings, listing);
                    if (index < 0) continue;
                    Despawn(index);
                    NetworkPuppetProp pick = Draw(s.propPool, taken);
                    if (pick == null) continue;
                    taken.Add(pick);
                    SpawnListing(index, pick);
                }
            }
            Report.Say("shop", "restocked: " + Describe());
            PersistShop();
        }

        /// <summary>A weighted draw from the pool, avoiding what this shelf already shows when it can.</summary>
        private NetworkPuppetProp Draw(Section.Pool[] pool, List<NetworkPuppetProp> taken)
        {
            if (pool == null) return null;
            var choices = new List<Section.Pool>();
            foreach (Section.Pool p in pool)
                if (p != null && p.prop != null && p.weight > 0f && !taken.Contains(p.prop)) choices.Add(p);
            if (choices.Count == 0)
                foreach (Section.Pool p in pool)
                    if (p != null && p.prop != null && p.weight > 0f) choices.Add(p);
            if (choices.Count == 0) return null;
            float total = 0f;
            foreach (Section.Pool p in choices) total += p.weight;
            double roll = random.NextDouble() * total;
            foreach (Section.Pool p in choices)
            {
                roll -= p.weight;
                if (roll < 0) return p.prop;
            }
            return choices[choices.Count - 1].prop;
        }

        private void Despawn(int index)
        {
            if (index >= listingObjectNetIds.Count) return;
            uint id = listingObjectNetIds[index];
            if (id != 0 && NetworkServer.spawned.TryGetValue(id, out NetworkIdentity held) && held != null)
                NetworkServer.Destroy(held.gameObject);
            listingObjectNetIds[index] = 0;
        }

        /// <summary>Puts a copy of the prop on a listing, for sale.</summary>
        public void SpawnListing(int index, NetworkPuppetProp prefab)
        {
            if (prefab == null || index < 0 || index >= allListings.Length) return;
            while (listingObjectNetIds.Count <= index) listingObjectNetIds.Add(0);
            ShopListing listing = allListings[index];
            Transform at = listing != null && listing.point != null ? listing.point : transform;
            GameObject go = UnityEngine.Object.Instantiate(prefab.gameObject, at.position, at.rotation);
            go.name = prefab.gameObject.name;
            go.SetActive(true);
            NetworkPuppetProp prop = go.GetComponent<NetworkPuppetProp>();
            prop.IsShopItem = true;
            NetworkServer.Spawn(go);
            listingObjectNetIds[index] = prop.netId;
            Report.Say("shop", "listing " + index + ": " + prop.DisplayName + " for " + prop.purchasePrice + " gold");
        }

        /// <summary>Saves what stands on each listing: "index:assetId" entries.</summary>
        public void PersistShop()
        {
            if (!Service.Get(out SaveManager save)) return;
            var entries = new List<string>();
            for (int i = 0; i < listingObjectNetIds.Count; i++)
            {
                uint id = listingObjectNetIds[i];
                if (id != 0 && NetworkServer.spawned.TryGetValue(id, out NetworkIdentity held) && held != null)
                    entries.Add(i + ":" + held.assetId);
            }
            save.SetString(SaveKey, string.Join(",", entries));
        }

        /// <summary>Puts back what the save says stood on the shelves; false when nothing is saved.</summary>
        private bool RestoreShop()
        {
            if (!Service.Get(out SaveManager save) || !save.TryGetString(SaveKey, out string active) || string.IsNullOrEmpty(active))
                return false;
            GameManager gm = GameManager.Instance;
            int restored = 0;
            foreach (string entry in active.Split(','))
            {
                string[] parts = entry.Split(':');
                if (parts.Length != 2 || !int.TryParse(parts[0], out int index) || !uint.TryParse(parts[1], out uint assetId)) continue;
                if (gm == null || !gm.TryGetNetworkPrefabFromAssetId(assetId, out NetworkIdentity prefab) || prefab == null) continue;
                NetworkPuppetProp prop = prefab.GetComponent<NetworkPuppetProp>();
                if (prop == null) continue;
                SpawnListing(index, prop);
                restored++;
            }
            Report.Say("shop", "restored " + restored + " listings from the save");
            return restored > 0;
        }

        /// <summary>The prop standing on a listing, or null.</summary>
        public NetworkPuppetProp ListedAt(int index)
        {
            if (index < 0 || index >= listingObjectNetIds.Count) return null;
            uint id = listingObjectNetIds[index];
            return id != 0 && NetworkServer.spawned.TryGetValue(id, out NetworkIdentity held) && held != null
                ? held.GetComponent<NetworkPuppetProp>() : null;
        }

        /// <summary>Every listing and what stands on it.</summary>
        public string Describe()
        {
            var parts = new List<string>();
            for (int i = 0; i < allListings.Length; i++)
            {
                NetworkPuppetProp p = ListedAt(i);
                parts.Add(i + "=" + (p != null ? p.DisplayName + " (" + p.purchasePrice + ")" : "-"));
            }
            return string.Join(", ", parts);
        }

        /// <summary>A player buys what stands on a listing (server side): the team pays, the item
        /// goes to the buyer's inventory.</summary>
        public bool ServerPurchase(Pawn buyer, int index)
        {
            NetworkPuppetProp prop = ListedAt(index);
            string who = buyer != null ? buyer.PlayerName : "nobody";
            if (prop == null)
            {
                Report.Say("shop", who + " can't buy listing " + index + ": sold out");
                return false;
            }
            GameManager gm = GameManager.Instance;
            int gold = gm != null ? gm.TeamGold : 0;
            if (gold < prop.purchasePrice)
            {
                Report.Say("shop", who + " can't afford " + prop.DisplayName + " (" + prop.purchasePrice + " gold, the team has " + gold + ")");
                return false;
            }
            PawnInventory inv = buyer != null ? buyer.Inventory : null;
            if (inv == null || inv.IsFull())
            {
                Report.Say("shop", who + " has no room for " + prop.DisplayName);
                return false;
            }
            prop.IsShopItem = false;
            if (!inv.ServerTryAddItem(prop))
            {
                prop.IsShopItem = true;
                Report.Say("shop", who + " can't take " + prop.DisplayName);
                return false;
            }
            gm.TeamGold -= prop.purchasePrice;
            listingObjectNetIds[index] = 0;
            Report.Say("shop", who + " bought " + prop.DisplayName + " for " + prop.purchasePrice + " gold (" + gm.TeamGold + " left)");
            RpcOnPurchaseItem(index);
            PersistShop();
            return true;
        }

        [ClientRpc]
        public void RpcOnPurchaseItem(int index) => UserCode_RpcOnPurchaseItem__Int32(index);

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void UserCode_RpcOnPurchaseItem__Int32(int index)
        {
            ShopListing l = allListings[index];
            if (l != null && l.soldOutObj != null) l.soldOutObj.SetActive(true);
        }
    }
}
