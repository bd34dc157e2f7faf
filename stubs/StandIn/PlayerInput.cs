// Part of the stand-ins (see README.md): what the local player does: speaks (the voice
// recogniser hears it), buys, uses what is in hand, presses keys and interacts with things.
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using UnityEngine.InputSystem;
using YAPYAP;

namespace StandIn
{
    public static class PlayerInput
    {
        private static Pawn Local => Pawn.LocalInstance;

        /// <summary>The local player (or the given speaker) says these words; the recogniser passes them to the held wand.</summary>
        public static bool Say(string words, Pawn speaker = null)
        {
            VoiceManager vm = VoiceManager.Instance;
            if (vm == null) { Report.Say("voice", "no voice system is running"); return false; }
            return vm.Hear(speaker ?? Local, words);
        }

        /// <summary>Buys a listing, named by its item (e.g. "Wand of Basics" or a prefab name) or its number.</summary>
        public static bool Buy(string listing)
        {
            Shop shop = UnityEngine.Object.FindFirstObjectByType<Shop>();
            if (shop == null || Local == null) { Report.Say("shop", "there is no shop"); return false; }
            int index = -1;
            if (int.TryParse(listing, out int n)) index = n;
            else
                for (int i = 0; i < shop.allListings.Length; i++)
                {
                    NetworkPuppetProp p = shop.ListedAt(i);
                    if (p == null) continue;
                    if (string.Equals(p.DisplayName, listing, StringComparison.OrdinalIgnoreCase)
                        || string.Equals(p.gameObject.name, listing, StringComparison.OrdinalIgnoreCase)
                        || (p.itemData != null && string.Equals(p.itemData.localisationKey, listing, StringComparison.OrdinalIgnoreCase)))
                    { index = i; break; }
                }
            if (index < 0)
            {
                Report.Say("shop", "nothing called '" + listing + "' is for sale (" + shop.Describe() + ")");
                return false;
            }
            return shop.ServerPurchase(Local, index);
        }

        /// <summary>Uses what is in the local player's main hand.</summary>
        public static void UseHeld()
        {
            // The use button is the fire input: the pawn's blackboard hears the press too.
            if (Local != null && Local.Blackboard != null) Local.Blackboard.RaiseFireInputPressed();
            NetworkPuppetProp held = Local != null && Local.Inventory != null ? Local.Inventory.HeldProp : null;
            if (held == null) { Report.Say("inventory", (Local != null ? Local.PlayerName : "nobody") + " holds nothing to use"); return; }
            held.OnPropUsed(true);
        }

        /// <summary>Presses a key ("1".."0" pick slots; the game reads 1 to 3, the rest go to the keyboard); "space 2" holds it for 2 s; "space after 2.5" presses it 2.5 s from now.</summary>
        public static void PressKey(string key)
        {
            string[] held = key.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (held.Length == 3 && held[1] == "after" && Local != null) { Local.StartCoroutine(PressAfter(held[0], float.Parse(held[2], System.Globalization.CultureInfo.InvariantCulture))); return; }
            if (held.Length == 2) { Keyboard.Hold(held[0], float.Parse(held[1], System.Globalization.CultureInfo.InvariantCulture)); return; }
            Keyboard.Press(key);
            PlayerInputProvider input = Local != null ? Local.InputProvider : null;
            if (input != null && key.Length == 1 && key[0] >= '1' && key[0] <= '3') input.PressSlotKey(key[0] - '1');
        }

        private static System.Collections.IEnumerator PressAfter(string key, float seconds)
        {
            yield return new WaitForSeconds(seconds);
            Keyboard.Press(key);
        }

        /// <summary>The local player turns right by this many degrees (left when negative); the view turns with the body.</summary>
        public static void Turn(float degrees)
        {
            if (Local == null) return;
            Local.transform.Rotate(0f, degrees, 0f, Space.World);
            Report.Say("move", Local.PlayerName + " turned to face " + Local.transform.forward);
        }

        /// <summary>The local player's aim tilts this many degrees below the body's forward (above when negative; 0 aims with the body again).</summary>
        public static void Look(float degrees)
        {
            if (Local == null) return;
            Local.AimDirection = degrees == 0f ? Vector3.zero : Quaternion.AngleAxis(degrees, Local.transform.right) * Local.transform.forward;
            Report.Say("move", Local.PlayerName + " aims along " + Local.AimDirection);
        }

        /// <summary>Interacts with the named object: a thing to use, a book to open, or a prop to pick up.</summary>
        public static bool Interact(string objectName)
        {
            if (Local == null) return false;
            foreach (GrimoireController book in UnityEngine.Object.FindObjectsByType<GrimoireController>(FindObjectsSortMode.None))
                if (book != null && string.Equals(book.name, objectName, StringComparison.OrdinalIgnoreCase))
                {
                    book.Open(Local);
                    return true;
                }
            foreach (Interactable it in UnityEngine.Object.FindObjectsByType<Interactable>(FindObjectsSortMode.None))
                if (it != null && string.Equals(it.name, objectName, StringComparison.OrdinalIgnoreCase))
                {
                    it.Interact(Local);
                    return true;
                }
            foreach (NetworkPuppetProp prop in UnityEngine.Object.FindObjectsByType<NetworkPuppetProp>(FindObjectsSortMode.None))
                if (prop != null && !prop.IsShopItem && prop.currentState.state != PropState.Held
                    && (string.Equals(prop.name, objectName, StringComparison.OrdinalIgnoreCase)
                        || string.Equals(prop.DisplayName, objectName, StringComparison.OrdinalIgnoreCase)))
                    return Local.Inventory != null && Local.Inventory.ServerTryPickup(prop);
            Report.Say("interact", "nothing called '" + objectName + "' to interact with");
            return false;
        }
    }
}
