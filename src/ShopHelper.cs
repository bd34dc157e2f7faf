using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    // Puts the mod's wands in among the shop's random stock.
    internal static class ShopHelper
    {
        // Runs on the host only.
        public static void AddToPool(Shop shop)
        {
            try
            {
                if (shop == null || !NetworkServer.active) return;
                Shop.Section section = shop.wandSection;
                if (section == null) return;

                // Copied so the shop's own array is only swapped once, at the end, and only when a
                // wand was added; a null pool counts as empty.
                var pool = new List<Shop.Section.Pool>(section.propPool ?? new Shop.Section.Pool[0]);
                if (pool.Count == 0) return; // nothing to join

                // A fair share of the original stock, so a wand shows up no
                // more often than one of them.
                float weight = 0f;
                foreach (Shop.Section.Pool e in pool) weight += e != null ? e.weight : 0f;
                // The mean weight of the entries; e.g. weights 3, 1 and 2 give 2. Null entries
                // count in the divisor but add nothing, and a total of 0 falls back to 1.
                weight = weight > 0f ? weight / pool.Count : 1f;

                var added = new List<string>();
                foreach (CustomWand wand in Registry.Wands)
                {
                    // Destroyed, its series switched off in the settings, or already in the stock.
                    if (wand.Template == null || !Cfg.SeriesOn(wand.Series)) continue;
                    NetworkPuppetProp prop = wand.Template.GetComponent<NetworkPuppetProp>();
                    // Matching on the prop keeps a second run from adding the same wand twice.
                    if (prop == null || pool.Exists(e => e != null && e.prop == prop)) continue;

                    // Takes the weight and purchase sound of the entry for the
                    // wand it was built from, or the sound of any entry.
                    Shop.Section.Pool like = pool.Find(e => e != null && e.prop != null
                        && e.prop.gameObject == wand.BasePrefab);
                    // With no entry for the base wand, any entry still gives a purchase sound, but
                    // the weight is the mean.
                    if (like == null) like = pool.Find(e => e != null);
                    pool.Add(new Shop.Section.Pool
                    {
                        prop = prop,
                        weight = like != null && like.prop != null
                            && like.prop.gameObject == wand.BasePrefab
                            ? like.weight : weight,
                        purchaseSfx = like != null ? like.purchaseSfx : default,
                    });
                    added.Add(wand.DisplayName);
                }
                if (added.Count == 0) return; // nothing added
                // Assigned only after every wand is in, so a failure part way leaves the stock as
                // it was.
                section.propPool = pool.ToArray();
                Plugin.Log.LogInfo("Shop wand pool: added " + string.Join(", ", added)
                    + " (" + section.propPool.Length + " wands in the random stock, "
                    + section.listings.Length + " wand slots).");
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Couldn't add the custom wands to the shop's stock: " + e);
            }
        }

        // Puts every mod wand on a shelf when the shop mode is Always: a
        // listing spawned with the wand prop the mod made.
        //
        // Replaces whatever listing holds the free slot, unless it is one of
        // the mod's own wands. A wand already on a shelf is left alone, so
        // this is safe to run each time the shop opens.
        public static void EnsureListed(Shop shop)
        {
            try
            {
                if (shop == null || !NetworkServer.active) return;
                if (Cfg.InShop.Value != ShopMode.Always) return;

                var slots = new List<ShopListing>();
                if (shop.wandSection != null && shop.wandSection.listings != null)
                    slots.AddRange(shop.wandSection.listings);
                // Indices below this count are wand slots; the rest are on the utilities shelf,
                // which only marks overflow in the log.
                int wandSlots = slots.Count;
                if (shop.utilitiesSection != null && shop.utilitiesSection.listings != null)
                    slots.AddRange(shop.utilitiesSection.listings);
                if (slots.Count == 0) {
                    Plugin.Log.LogWarning("The shop has no slots, so the custom wands can't be listed.");
                    return;
                }

                // The listing ids are a synced list, so editing the host's
                // copy reaches the clients.
                SyncList<uint> ids = shop.listingObjectNetIds;
                bool changed = false;
                // Shared across wands, so each slot is offered once per run and one wand can't
                // take the slot given to the wand before it.
                int cursor = 0;
                foreach (CustomWand wand in Registry.Wands)
                {
                    if (wand.Template == null || !Cfg.SeriesOn(wand.Series)) continue; // destroyed, or its series is off
                    if (IsListed(ids, wand.AssetId)) continue;
                    // A free listing: the wand slots first, then the
                    // utilities shelf. Slots holding one of the mod's wands
                    // are skipped.
                    int spot = -1;
                    bool overflow = false;
                    while (cursor < slots.Count)
                    {
                        // Slots are placed by their index in allListings, which is also the index
                        // into the synced id list; a listing missing there, or beyond the id list,
                        // is skipped.
                        int slot = Array.IndexOf(shop.allListings, slots[cursor]);
                        // Set before the skip, so it always describes the slot last looked at.
                        overflow = cursor >= wandSlots;
                        cursor++;
                        if (slot < 0 || slot >= ids.Count || IsOurs(ids[slot])) continue;
                        spot = slot;
                        break;
                    }
                    if (spot < 0)
                    {
                        Plugin.Log.LogWarning("No free shop slot for " + wand.DisplayName + ".");
                        continue;
                    }
                    uint taken = ids[spot];
                    // The object on the slot is despawned on every client before the wand takes
                    // its place; 0 means the slot is empty.
                    if (taken != 0)
                    {
                        NetworkIdentity held;
                        if (NetworkServer.spawned.TryGetValue(taken, out held) && held != null)
                            NetworkServer.Destroy(held.gameObject);
                    }
                    // Cleared before spawning so the slot reads as free while SpawnListing fills
                    // it.
                    ids[spot] = 0;
                    shop.SpawnListing(spot, wand.Template.GetComponent<NetworkPuppetProp>());
                    changed = true;
                    Plugin.Log.LogInfo(wand.DisplayName + " listed in shop slot " + spot
                        + (overflow ? " (utilities shelf, wand shelf was full)" : "")
                        + " for " + wand.Price + " gold.");
                }
                // Saved only when a slot changed, and once for all wands.
                if (changed) shop.PersistShop();
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Couldn't put the custom wands in the shop: " + e);
            }
        }

        /// <summary>
        /// Matches by asset id, so a wand already on the shelf counts whichever slot holds it; ids
        /// with no spawned object are ignored.
        /// </summary>
        static bool IsListed(SyncList<uint> ids, uint assetId)
        {
            for (int i = 0; i < ids.Count; i++)
            {
                uint id = ids[i];
                NetworkIdentity held;
                if (id == 0 || !NetworkServer.spawned.TryGetValue(id, out held) || held == null) continue;
                if (held.assetId == assetId) return true;
            }
            return false;
        }

        // Whether the object with this net id is one of the mod's wands.
        static bool IsOurs(uint netId)
        {
            NetworkIdentity held;
            if (netId == 0 || !NetworkServer.spawned.TryGetValue(netId, out held) || held == null) return false;
            foreach (CustomWand wand in Registry.Wands)
                if (wand.Template != null && held.assetId == wand.AssetId) return true;
            return false;
        }
    }
}
