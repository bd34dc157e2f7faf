using System;
using System.Collections.Generic;
using BepInEx.Logging;
using HarmonyLib;
using Mirror;
using UnityEngine;
using YAPYAP;

namespace JujutsuWand
{
    /// <summary>
    /// "Potion of Deep Pockets": a new potion in the shop that adds one slot to the drinker's bag, up to
    /// the configured cap. It is cloned from one of the game's potions, with the original effect swapped
    /// for ours.
    ///
    /// THE SHELF SPOT: the mod adds its OWN shop listing once, placed beside the other shelf spots (or
    /// beside the restock bell), and stocks the potion on it. The configured offset moves the spot.
    ///
    /// SAVED BAG: the extra slots come back when the player returns.
    /// </summary>
    static class PocketPotion
    {
        public const string NameKey = "MOD_POCKET_POTION";

        public static GameObject Template;
        public static uint AssetId;

        // ---------------- build ----------------

        public static void Build(Catalog catalog)
        {
            // When disabled, Template stays null, so Is matches nothing and Stock never spawns the
            // potion.
            if (!Cfg.PocketEnabled.Value) return;
            try
            {
                GameObject source = null;
                // Any potion qualifies at rank 2, and the strict "<" keeps the first prefab found
                // at each rank.
                int best = int.MaxValue;
                foreach (GameObject prefab in catalog.Prefabs)
                {
                    NetworkPuppetPropPotion p = prefab != null ? prefab.GetComponent<NetworkPuppetPropPotion>() : null;
                    // The NetworkIdentity is required because its assetId becomes AssetId, which
                    // identifies the potion later.
                    if (p == null || prefab.GetComponent<NetworkIdentity>() == null) continue;
                    // Prefer a potion that's cheap to give away: double jump, then max health.
                    int rank = p.potionEffect is PotionEffectDoubleJump ? 0 : p.potionEffect is PotionEffectMaxHp ? 1 : 2;
                    if (rank < best) { best = rank; source = prefab; }
                }
                if (source == null)
                {
                    Plugin.Log.LogWarning("Potion of Deep Pockets: none of the game's potions was found, so it won't be in the shop.");
                    return;
                }

                GameObject template = Registry.CloneNetworkPrefab(source, "PocketPotion");
                NetworkPuppetPropPotion script = template.GetComponent<NetworkPuppetPropPotion>();

                // Swap the original effect for ours.
                PotionEffect original = script.potionEffect;
                PocketPotionEffect effect = template.AddComponent<PocketPotionEffect>();
                script.potionEffect = effect;
                // Destroyed only after the script points at the new effect, so it never holds a
                // destroyed component.
                if (original != null) UnityEngine.Object.DestroyImmediate(original);

                // Tell it apart from the other potions.
                script.mainColor = new Color(0.95f, 0.72f, 0.2f, 1f);
                Recolor.Multiply(template, new Color(1f, 0.85f, 0.45f, 1f), null);

                int price = script.purchasePrice;
                // A negative configured price means double the source price, at least 1: 15 gold
                // gives 30, and 0 gives 1.
                script.purchasePrice = Cfg.PocketPrice.Value >= 0 ? Cfg.PocketPrice.Value : Mathf.Max(1, price * 2);

                ItemData data = script.itemData;
                // A new ItemData rather than editing data, which the clone may share with the
                // source potion; only the icon carries over.
                script.itemData = new ItemData { localisationKey = PocketPotion.NameKey, icon = data != null ? data.icon : null };
                Registry.ExtraNames[PocketPotion.NameKey] = Cfg.PocketName.Value;

                Template = template;
                AssetId = template.GetComponent<NetworkIdentity>().assetId;
                Plugin.Log.LogInfo(Cfg.PocketName.Value + " built from '" + source.name + "' (assetId " + AssetId + ", " + script.purchasePrice + " gold, up to " + PocketPotion.Max + " slots).");
            }
            catch (Exception e)
            {
                // Left null on any failure, which turns off Is and Stock.
                Template = null;
                Plugin.Log.LogError("Potion of Deep Pockets couldn't be built: " + e);
            }
        }

        public static bool Is(Component c)
        {
            NetworkIdentity id;
            // Checking Template first keeps an unset AssetId from matching anything.
            return c != null && Template != null && c.TryGetComponent(out id) && id.assetId == AssetId;
        }

        /// <summary>The most slots a bag may have: the configured cap, at least the base slot count and at most 20.</summary>
        public static int Max => Mathf.Clamp(Cfg.PocketMaxSlots.Value, InventorySize.Slots, 20);

        /// <summary>
        /// One save entry per player, holding the number of potions that took effect.
        /// </summary>
        static string Key(string playerId) => "PLAYER." + playerId + ".INV.MOD_POCKETS";

        /// <summary>How many extra slots this mod has added to the player's bag, and that it has to replay.</summary>
        public static int Bought(Pawn pawn)
        {
            SaveManager save;
            if (pawn == null || string.IsNullOrEmpty(pawn.PlayerId) || !Service.Get(out save)) return 0;
            int n;
            if (!save.TryGetInt(Key(pawn.PlayerId), out n)) return 0;
            // No pawn, no player id, no save service or no entry all give 0, and a negative stored
            // value also counts as 0.
            return Mathf.Max(0, n);
        }

        public static void Grow(PawnInventory inv, int want)
        {
            // Client calls do nothing. The bag only grows, up to Max, padded with empty slots at
            // the end; a smaller want changes nothing.
            if (inv == null || !NetworkServer.active) return;
            want = Mathf.Min(want, Max);
            while (inv.Items.Count < want) inv.Items.Add(InventoryItem.Empty);
        }

        /// <summary>True while the player's bag is still below the cap, so the potion is worth drinking.</summary>
        public static bool CanGrow(Pawn pawn)
        {
            PawnInventory inv = pawn != null ? pawn.Inventory : null;
            return inv != null && InventorySize.For(inv) < Max;
        }

        /// <summary>Give the player an extra slot, up to the cap, and remember it across sessions.</summary>
        public static void Grant(Pawn pawn)
        {
            PawnInventory inv = pawn != null ? pawn.Inventory : null;
            if (inv == null || !NetworkServer.active) return;
            if (!CanGrow(pawn))
            {
                Plugin.Log.LogInfo("Potion of Deep Pockets: " + pawn.PlayerName + " already has " + InventorySize.For(inv) + " slots, the most allowed.");
                return;
            }

            // The count is saved before the slot is added; with no player id or save service the
            // slot is still added but won't come back next session.
            int bought = Bought(pawn) + 1;
            SaveManager save;
            if (!string.IsNullOrEmpty(pawn.PlayerId) && Service.Get(out save)) save.SetInt(Key(pawn.PlayerId), bought);

            // Add one empty slot at the end.
            Grow(inv, InventorySize.For(inv) + 1);
            Plugin.Log.LogInfo("Potion of Deep Pockets: " + pawn.PlayerName + " now has " + inv.Items.Count + " inventory slots.");
        }

        // ---------------- its shop spot ----------------

        /// <summary>Add the potion's own listing to the shop (once).</summary>
        public static ShopListing AddListing(Shop shop)
        {
            if (shop == null || shop.allListings == null) return null;
            foreach (ShopListing existing in shop.allListings)
            {
                // The holder's name is the only mark of the mod's listing, and ListingOf looks for
                // the same name.
                if (existing != null && existing.name == "MOD_PocketListing") return existing;
            }

            ShopListing model = Model(shop);
            if (model == null)
            {
                Plugin.Log.LogWarning("Potion of Deep Pockets: the shop has no shelf spots to copy, so it isn't sold.");
                return null;
            }

            GameObject holder = new GameObject("MOD_PocketListing");
            holder.transform.SetParent(model.transform.parent, false);
            holder.transform.SetPositionAndRotation(model.point.position, model.point.rotation);

            ShopListing listing = holder.AddComponent<ShopListing>();

            // Its own sold-out marker, placed like the model's.
            if (model.soldOutObj != null)
            {
                GameObject so = UnityEngine.Object.Instantiate(model.soldOutObj, holder.transform);
                so.name = "SoldOut";
                // The model marker's pose is taken into its point's frame, so the copy sits the
                // same way relative to this holder and follows it when Place moves it.
                so.transform.localPosition = model.point.InverseTransformPoint(model.soldOutObj.transform.position);
                so.transform.localRotation = Quaternion.Inverse(model.point.rotation) * model.soldOutObj.transform.rotation;
                listing.soldOutObj = so;
            }
            else
            {
                // An empty object keeps soldOutObj non-null.
                listing.soldOutObj = new GameObject("SoldOut");
                listing.soldOutObj.transform.SetParent(holder.transform, false);
            }
            listing.soldOutObj.SetActive(false);

            List<ShopListing> all = new List<ShopListing>(shop.allListings);
            all.Add(listing);
            // Appended at the end, so the game's own listings keep their indices; this new index
            // is the one Stock, the net id list and the shop save use.
            shop.allListings = all.ToArray();
            return listing;
        }

        static ShopListing Model(Shop shop)
        {
            // Returns the first non-null listing, in order utilities, ingredients, wands.
            Shop.Section[] sections = { shop.utilitiesSection, shop.ingredientSection, shop.wandSection };
            foreach (Shop.Section s in sections)
            {
                if (s == null || s.listings == null) continue;
                foreach (ShopListing l in s.listings)
                    if (l != null) return l;
            }
            return null;
        }

        public static ShopListing ListingOf(Shop shop, out int index)
        {
            // Gives -1 and null when the listing hasn't been added.
            index = -1;
            if (shop == null || shop.allListings == null) return null;
            for (int i = 0; i < shop.allListings.Length; i++)
            {
                ShopListing l = shop.allListings[i];
                if (l != null && l.name == "MOD_PocketListing") { index = i; return l; }
            }
            return null;
        }

        /// <summary>
        /// Pose the spot one step past either end of a shelf, or else beside the restock bell, then add
        /// the configured offset. Done once per listing.
        /// </summary>
        public static void Place(Shop shop, ShopListing listing)
        {
            if (shop == null || listing == null) return;
            // The PocketPlaced marker makes this run once per listing, though it is called from
            // client start, server start and every stock.
            if (listing.GetComponent<PocketPlaced>() != null) return;
            listing.gameObject.AddComponent<PocketPlaced>();

            string how = null;
            Vector3 pos = listing.transform.position;
            Quaternion rot = listing.transform.rotation;

            Shop.Section[] sections = { shop.utilitiesSection, shop.ingredientSection, shop.wandSection };
            foreach (Shop.Section s in sections)
            {
                // Once one section has given a spot, the rest are skipped.
                if (how != null || s == null || s.listings == null) continue;
                List<ShopListing> line = new List<ShopListing>();
                foreach (ShopListing l in s.listings)
                    if (l != null) line.Add(l);
                // Two spots are needed to know the spacing.
                if (line.Count < 2) continue;

                Vector3 axis = line[line.Count - 1].point.position - line[0].point.position;
                // Ends at the same place give no direction to step in.
                if (axis.sqrMagnitude < 0.0001f) continue;
                // Sorting by position along the first-to-last line puts the real ends at both ends
                // of the list, whatever order the section stores them in.
                line.Sort((a, b) => Vector3.Dot(a.point.position, axis).CompareTo(Vector3.Dot(b.point.position, axis)));

                // After the last, then before the first.
                foreach (KeyValuePair<ShopListing, Vector3> step in new[]
                    {
                        new KeyValuePair<ShopListing, Vector3>(line[line.Count - 1], line[line.Count - 1].point.position - line[line.Count - 2].point.position),
                        new KeyValuePair<ShopListing, Vector3>(line[0], line[0].point.position - line[1].point.position)
                    })
                {
                    // Moves one spacing past the end: spots at x 0, 1 and 2 give 3 after the last
                    // and -1 before the first.
                    Vector3 target = step.Key.point.position + step.Value;
                    if (!Free(target, shop.transform)) continue;
                    pos = target;
                    rot = step.Key.point.rotation;
                    how = "next to the " + (s == shop.utilitiesSection ? "utilities" : s == shop.ingredientSection ? "ingredients" : "wands") + " shelf";
                    break;
                }
            }

            // No room at a shelf: beside the restock bell.
            if (how == null && shop.restockInteractable != null)
            {
                Transform bell = shop.restockInteractable.transform;
                foreach (Vector3 dir in new[] { bell.right, -bell.right, bell.forward, -bell.forward })
                {
                    // Tries 0.6 units to each side, then front and back.
                    Vector3 target = bell.position + dir * 0.6f;
                    if (!Free(target, shop.transform)) continue;
                    pos = target;
                    rot = bell.rotation;
                    how = "beside the restock bell";
                    break;
                }
            }

            // Falls back to the pose set in AddListing, the model's point.
            if (how == null) how = "on top of the first shelf spot (no free place was found; use the PocketPotion offset settings)";
            // The offset is in world axes and is added whichever spot was chosen.
            pos += new Vector3(Cfg.PocketOffsetX.Value, Cfg.PocketOffsetY.Value, Cfg.PocketOffsetZ.Value);
            listing.transform.SetPositionAndRotation(pos, rot);
            Plugin.Log.LogInfo("Potion of Deep Pockets shelf spot: " + how + ", at " + pos + ".");
        }

        /// <summary>The floor under the point, and nothing in the way.</summary>
        static bool Free(Vector3 p, Transform shop)
        {
            RaycastHit hit;
            // There must be ground within 0.5 below the point, since the ray starts 0.3 above it
            // and runs 0.8.
            if (!Physics.Raycast(p + Vector3.up * 0.3f, Vector3.down, out hit, 0.8f, ~0, QueryTriggerInteraction.Ignore)) return false;
            // The sphere sits 0.2 above the hit with radius 0.12, so it clears the floor by 0.08
            // and only catches things standing there.
            foreach (Collider c in Physics.OverlapSphere(hit.point + Vector3.up * 0.2f, 0.12f, ~0, QueryTriggerInteraction.Ignore))
            {
                if (c == null) continue;
                // Props, players and NPCs don't block the spot; anything else does.
                if (c.GetComponentInParent<NetworkPuppetProp>() != null) continue;
                if (c.GetComponentInParent<Pawn>() != null) continue;
                if (c.GetComponentInParent<NpcBehaviour>() != null) continue;
                return false;
            }
            return true;
        }

        public static void Stock(Shop shop)
        {
            if (shop == null || !NetworkServer.active || Template == null) return;
            int index;
            ShopListing listing = ListingOf(shop, out index);
            if (listing == null || index < 0 || index >= shop.listingObjectNetIds.Count) return;

            Place(shop, listing);
            // A nonzero net id means the spot already holds an object, so nothing is spawned
            // twice.
            if (shop.listingObjectNetIds[index] != 0) return;
            shop.SpawnListing(index, Template.GetComponent<NetworkPuppetProp>());
        }
    }

    /// <summary>Marks the shelf spot as placed, so it is placed only once.</summary>
    class PocketPlaced : MonoBehaviour { }

    /// <summary>The potion's effect: one more slot in the drinker's bag, up to the cap.</summary>
    public class PocketPotionEffect : PotionEffect
    {
        public override void ApplyEffect(Pawn pawn) { PocketPotion.Grant(pawn); }
    }

    // ------------------------------ patches ------------------------------

    /// <summary>Add the potion's shelf spot when the shop wakes.</summary>
    [HarmonyPatch(typeof(Shop), "Awake")]
    static class PocketShopAwakePatch
    {
        static void Postfix(Shop __instance)
        {
            // Awake runs before the start callbacks, so the listing exists when they look it up.
            try { PocketPotion.AddListing(__instance); }
            catch (Exception e) { Plugin.Log.LogError("Potion of Deep Pockets: couldn't add its shelf spot: " + e); }
        }
    }

    /// <summary>Place its shelf spot on clients too, so it stands in the same place on both sides.</summary>
    [HarmonyPatch(typeof(Shop), "OnStartClient")]
    static class PocketShopStartClientPatch
    {
        static void Prefix(Shop __instance)
        {
            try
            {
                int index;
                // A missing listing passes null, which Place ignores.
                PocketPotion.Place(__instance, PocketPotion.ListingOf(__instance, out index));
            }
            catch (Exception e) { Plugin.Log.LogError("Potion of Deep Pockets: couldn't place its shelf spot: " + e); }
        }
    }

    /// <summary>The potion goes back on its spot every time the shop stocks.</summary>
    [HarmonyPatch(typeof(Shop), "Restock")]
    static class PocketShopRestockPatch
    {
        static void Postfix(Shop __instance)
        {
            try { PocketPotion.Stock(__instance); }
            catch (Exception e) { Plugin.Log.LogError("Potion of Deep Pockets: couldn't stock it: " + e); }
        }
    }

    /// <summary>
    /// Stock it at startup too, unless the shop save already holds an entry for its spot.
    /// </summary>
    [HarmonyPatch(typeof(Shop), "OnStartServer")]
    static class PocketShopStartServerPatch
    {
        /// <summary>
        /// Set by the prefix and read by the postfix of the same call, and reset to false on each
        /// call.
        /// </summary>
        static bool savedHasSpot;

        static void Prefix(Shop __instance)
        {
            try
            {
                int index;
                ShopListing listing = PocketPotion.ListingOf(__instance, out index);
                PocketPotion.Place(__instance, listing);

                // What's saved says whether the spot already has an entry.
                savedHasSpot = false;
                SaveManager save;
                string active;
                if (index >= 0 && Service.Get(out save) && save.TryGetString("GAME.SHOP_ACTIVE", out active) && !string.IsNullOrEmpty(active))
                {
                    foreach (string entry in active.Split(','))
                    {
                        // The colon makes the match exact: index 1 matches "1:..." but not
                        // "12:...".
                        if (entry.StartsWith(index + ":", StringComparison.Ordinal)) savedHasSpot = true;
                    }
                }
            }
            catch (Exception e) { Plugin.Log.LogError("Potion of Deep Pockets: couldn't place its shelf spot: " + e); }
        }

        static void Postfix(Shop __instance)
        {
            try
            {
                if (savedHasSpot) return;
                PocketPotion.Stock(__instance);
                // Writing the shop save now records the spot, so the next start finds an entry and
                // leaves the spot's saved state alone.
                __instance.PersistShop();   // claim its spot in the shop save
            }
            catch (Exception e) { Plugin.Log.LogError("Potion of Deep Pockets: couldn't stock it: " + e); }
        }
    }

    /// <summary>A bag that's already at the cap keeps its potion: nothing to drink, nothing to gain.</summary>
    [HarmonyPatch(typeof(NetworkPuppetPropPotion), "OnPropUsed")]
    static class PocketPotionUsePatch
    {
        static bool Prefix(NetworkPuppetPropPotion __instance, bool useInput, bool __runOriginal)
        {
            try
            {
                // Acts only on the server, for a real use of a full Deep Pockets potion, and only
                // if no earlier prefix already skipped the original.
                if (!__runOriginal || !useInput || !NetworkServer.active || __instance.IsEmpty || !PocketPotion.Is(__instance)) return true;

                NetworkIdentity id = __instance.currentState.InteractorIdentity;
                Pawn drinker = id != null ? id.GetComponent<Pawn>() : null;
                if (drinker == null || PocketPotion.CanGrow(drinker)) return true;

                __instance.RpcCastFail();
                Plugin.Log.LogInfo("Potion of Deep Pockets: " + drinker.PlayerName + " already has the most inventory slots; the potion stays full.");
                // Skipping the original leaves the potion full after RpcCastFail is sent.
                return false;
            }
            catch (Exception) { return true; }
        }
    }

    /// <summary>The same check where the potion's effect is applied.</summary>
    [HarmonyPatch(typeof(NetworkPuppetPropPotion), "ApplyEffect")]
    static class PocketPotionApplyPatch
    {
        static bool Prefix(NetworkPuppetPropPotion __instance, bool __runOriginal)
        {
            try
            {
                // Returning false skips the effect, so Grant is never reached for a bag at the
                // cap.
                if (!__runOriginal || !NetworkServer.active || !PocketPotion.Is(__instance)) return true;

                PawnPropInteractions interactions = __instance.currentState.Interactor;
                Pawn drinker = interactions != null ? interactions.GetComponent<Pawn>() : null;
                if (drinker == null || PocketPotion.CanGrow(drinker)) return true;

                __instance.RpcCastFail();
                return false;
            }
            catch (Exception) { return true; }
        }
    }

    /// <summary>Skip listing changes whose index is outside the shop's listings.</summary>
    [HarmonyPatch(typeof(Shop), "OnListingNetIdChanged")]
    static class PocketListingGuardPatch
    {
        static bool Prefix(Shop __instance, int index)
        {
            // Indices outside allListings are dropped instead of being indexed.
            return __instance.allListings != null && index >= 0 && index < __instance.allListings.Length;
        }
    }

    /// <summary>Same guard for the purchase RPC.</summary>
    [HarmonyPatch(typeof(Shop), "UserCode_RpcOnPurchaseItem__Int32")]
    static class PocketPurchaseGuardPatch
    {
        static bool Prefix(Shop __instance, int index)
        {
            return __instance.allListings != null && index >= 0 && index < __instance.allListings.Length;
        }
    }

    /// <summary>
    /// Restore the potion's extra slots before the player's bag is read from the save. Saving is
    /// suppressed only while the bag grows, and put back even if something throws.
    /// </summary>
    [HarmonyPatch(typeof(PawnInventory), "ServerTryRestoreFromKvp")]
    static class PocketRestorePatch
    {
        static void Prefix(PawnInventory __instance)
        {
            try
            {
                int extra = PocketPotion.Bought(__instance.GetComponent<Pawn>());
                if (extra <= 0) return;
                // The previous value is put back rather than false, so a suppression already in
                // force stays in force.
                bool was = __instance._suppressPersist;
                __instance._suppressPersist = true;
                // Growing first means the bag already has its extra slots when the saved items are
                // read: 8 base slots with 2 bought gives 10, never past Max.
                try { PocketPotion.Grow(__instance, InventorySize.Slots + extra); }
                finally { __instance._suppressPersist = was; }
            }
            catch (Exception e) { Plugin.Log.LogWarning("Potion of Deep Pockets: couldn't restore extra slots: " + e.Message); }
        }
    }
}
