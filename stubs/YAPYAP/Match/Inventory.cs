// Stand-in for the game (see README.md): a player's hand inventory (three slots, written with the
// slot count as the constant 3 and the last slot as 2, as the game's code is), its HUD and the
// player's input provider.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Mirror;
using StandIn;
using UnityEngine;

namespace YAPYAP
{
    /// <summary>One inventory slot: the prop in it, or none.</summary>
    public struct InventoryItem
    {
        public NetworkPuppetProp PropInstance;

        public static InventoryItem Empty => default(InventoryItem);
        public bool IsEmpty => PropInstance == null;

        public InventoryItem(NetworkPuppetProp prop) { PropInstance = prop; }
    }

    /// <summary>
    /// The slots a player carries props in; the main hand holds the selected slot's prop. The
    /// Cmd* methods are what a client asks the server (Mirror's generated wrappers call the
    /// UserCode_* bodies).
    /// </summary>
    public class PawnInventory : NetworkBehaviour
    {
        public List<InventoryItem> Items = new List<InventoryItem>();
        public bool _suppressPersist;
        [SyncVar] public int CurrentMainHandSlot;

        /// <summary>Raised whenever a slot or the selection changes (the HUD listens).</summary>
        public event Action InventoryChanged;

        public int NetworkCurrentMainHandSlot
        {
            get => CurrentMainHandSlot;
            set { CurrentMainHandSlot = value; Changed(); }
        }

        /// <summary>The prop in the main hand: the selected slot's.</summary>
        public NetworkPuppetProp HeldProp =>
            CurrentMainHandSlot >= 0 && CurrentMainHandSlot < Items.Count ? Items[CurrentMainHandSlot].PropInstance : null;

        private Pawn Owner => GetComponent<Pawn>();
        private string OwnerName => Owner != null ? Owner.PlayerName : name;
        private string SaveKey => "PLAYER." + (Owner != null ? Owner.PlayerId : name) + ".INV";

        private void Changed()
        {
            PawnPropInteractions hands = GetComponent<PawnPropInteractions>();
            if (hands != null)
            {
                hands.NetworkCurrentRightHandNetworkProp = HeldProp;
                hands.NetworkCurrentMainHandSlot = CurrentMainHandSlot;
            }
            InventoryChanged?.Invoke();
        }

        private static string NameOf(NetworkPuppetProp prop) => prop != null ? prop.DisplayName : "nothing";

        // Kept out of the slot methods, whose constants the plug-in counts.
        private void Note(string what, NetworkPuppetProp prop, int slot)
        {
            Report.Say("inventory", OwnerName + ": " + what + ": " + NameOf(prop) + " (slot " + (slot + 1) + " of " + Items.Count + ")");
        }

        // ------------------------------------------------------------ start

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnStartServer()
        {
            // The slots come back from the save when there is one.
            if (!ServerTryRestoreFromKvp())
                while (Items.Count < 3) Items.Add(InventoryItem.Empty);
            Changed();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnStartClient()
        {
            for (int i = Items.Count; i < 3; i++) Items.Add(InventoryItem.Empty);
            Changed();
        }

        // ------------------------------------------------------------ saving

        /// <summary>Writes the slots to the save: each slot's item name key, and the selection.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ServerSerializeToKvp()
        {
            if (_suppressPersist || !Service.Get(out SaveManager save)) return;
            int count = Items.Count < 3 ? Items.Count : 3;
            var names = new List<string>();
            for (int i = 0; i < count; i++)
            {
                NetworkPuppetProp p = Items[i].PropInstance;
                names.Add(p != null && p.itemData != null ? p.itemData.localisationKey : "");
            }
            save.SetString(SaveKey, string.Join(",", names));
            save.SetInt(SaveKey + ".SELECTED", Mathf.Clamp(CurrentMainHandSlot, 0, 2));
        }

        /// <summary>Reads the slots back from the save: the slot count and the selection.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ServerTryRestoreFromKvp()
        {
            if (!Service.Get(out SaveManager save) || !save.TryGetString(SaveKey, out string saved)) return false;
            string[] names = saved.Split(',');
            int want = names.Length > 3 ? names.Length : 3;
            while (Items.Count < want) Items.Add(InventoryItem.Empty);
            int selected;
            if (!save.TryGetInt(SaveKey + ".SELECTED", out selected)) selected = 0;
            NetworkCurrentMainHandSlot = Mathf.Clamp(selected, 0, 2);
            Report.Say("inventory", OwnerName + "'s inventory restored: " + Items.Count + " slots");
            return true;
        }

        // ------------------------------------------------------------ slots

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsFull()
        {
            int used = 0;
            for (int i = 0; i < Items.Count; i++) if (!Items[i].IsEmpty) used++;
            return used >= 3;
        }

        /// <summary>Picks a prop up into the inventory (server side).</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ServerTryPickup(NetworkPuppetProp prop)
        {
            if (prop == null || !prop.CanInteract(netIdentity))
            {
                Report.Say("inventory", OwnerName + " can't pick up " + NameOf(prop));
                return false;
            }
            return ServerTryAddItem(prop);
        }

        /// <summary>Puts a prop in the selected slot if free, else the first free slot.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ServerTryAddItem(NetworkPuppetProp prop)
        {
            if (prop == null) return false;
            if (CurrentMainHandSlot < Items.Count && Items[CurrentMainHandSlot].IsEmpty)
                return ServerAddItemToSlot(prop, CurrentMainHandSlot);
            for (int i = 0; i < 3; i++)
            {
                if (i >= Items.Count) Items.Add(InventoryItem.Empty);
                if (Items[i].IsEmpty) return ServerAddItemToSlot(prop, i);
            }
            for (int i = 0; i < Items.Count; i++)
                if (Items[i].IsEmpty) return ServerAddItemToSlot(prop, i);
            Note("inventory is full; refused", prop, Items.Count - 1);
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ServerAddItemToSlot(NetworkPuppetProp prop, int slot)
        {
            if (slot < 0 || (slot >= 3 && slot >= Items.Count))
            {
                Note("has no such slot; refused", prop, slot);
                return false;
            }
            while (Items.Count <= slot) Items.Add(InventoryItem.Empty);
            if (!Items[slot].IsEmpty)
            {
                Note("slot is taken; refused", prop, slot);
                return false;
            }
            Items[slot] = new InventoryItem(prop);
            prop.SetHolder(Owner);
            Note("added", prop, slot);
            // The grimoire is this machine's: a wand the local player takes unlocks its page.
            if (prop is NetworkPuppetWandProp wand && Owner == Pawn.LocalInstance && GrimoireController.Instance != null)
                GrimoireController.Instance.Unlock(wand);
            Changed();
            if (!_suppressPersist) ServerSerializeToKvp();
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public NetworkPuppetProp ServerRemoveFromSlot(int slot)
        {
            if (slot < 0 || (slot >= 3 && slot >= Items.Count) || slot >= Items.Count || Items[slot].IsEmpty) return null;
            NetworkPuppetProp prop = Items[slot].PropInstance;
            Items[slot] = InventoryItem.Empty;
            prop.SetHolder(null);
            Note("removed", prop, slot);
            Changed();
            return prop;
        }

        /// <summary>Selects a slot; its prop goes to the main hand.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SelectSlotWithMainHand(int slot)
        {
            if (slot < 0 || (slot >= 3 && slot >= Items.Count))
            {
                Note("has no such slot to select; refused", null, slot);
                return;
            }
            NetworkCurrentMainHandSlot = slot;
            Note("selected", HeldProp, slot);
        }

        // ------------------------------------------------------------ commands

        public void CmdMoveItemInInventory(uint netId, int toSlot) => UserCode_CmdMoveItemInInventory__UInt32__Int32(netId, toSlot);
        public void CmdSwapSlotWithRightHand(int slot) => UserCode_CmdSwapSlotWithRightHand__Int32(slot);
        public void CmdCycleSlot(bool forward) => UserCode_CmdCycleSlot__Boolean(forward);

        /// <summary>Moves the item with this net id to another slot (swapping with what is there).</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void UserCode_CmdMoveItemInInventory__UInt32__Int32(uint netId, int toSlot)
        {
            int from = -1;
            for (int i = 0; i < Items.Count; i++)
            {
                NetworkPuppetProp p = Items[i].PropInstance;
                if (p != null && p.netId == netId) { from = i; break; }
            }
            if (from < 0 || from >= 3 || toSlot < 0 || toSlot >= 3 || toSlot >= Items.Count) return;
            InventoryItem moved = Items[from];
            Items[from] = Items[toSlot];
            Items[toSlot] = moved;
            Note("moved", moved.PropInstance, toSlot);
            Changed();
        }

        /// <summary>Swaps a slot with the main hand's slot.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void UserCode_CmdSwapSlotWithRightHand__Int32(int slot)
        {
            if (slot < 0 || (slot >= 3 && slot >= Items.Count) || slot == CurrentMainHandSlot) return;
            InventoryItem a = Items[slot];
            Items[slot] = Items[CurrentMainHandSlot];
            Items[CurrentMainHandSlot] = a;
            Note("swapped into the hand", Items[CurrentMainHandSlot].PropInstance, slot);
            Changed();
        }

        /// <summary>Selects the next (or previous) slot, wrapping around.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void UserCode_CmdCycleSlot__Boolean(bool forward)
        {
            int next = CurrentMainHandSlot + (forward ? 1 : -1);
            if (next < 0) next = int.MaxValue;
            else if (next >= 3) next = 0;
            NetworkCurrentMainHandSlot = Mathf.Clamp(next, 0, 2);
            Note("selected", HeldProp, CurrentMainHandSlot);
        }
    }

    /// <summary>One box of the inventory bar.</summary>
    public class UIInventorySlot : MonoBehaviour
    {
        public int index;
        public string shownItem = "";
        public bool selected;

        public void Show(string item, bool isSelected)
        {
            shownItem = item;
            selected = isSelected;
        }
    }

    /// <summary>The inventory bar on screen: one box per slot of the local player's inventory.</summary>
    public class UIInventory : MonoBehaviour
    {
        public UIInventorySlot[] inventorySlots = new UIInventorySlot[0];
        public PawnInventory _playerInventory;

        /// <summary>Links the bar to an inventory and fills its boxes.</summary>
        public void Bind(PawnInventory inventory)
        {
            if (_playerInventory != null) _playerInventory.InventoryChanged -= OnInventoryUpdated;
            _playerInventory = inventory;
            if (inventory != null) inventory.InventoryChanged += OnInventoryUpdated;
            InitializeSlots();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void InitializeSlots()
        {
            if (inventorySlots == null) inventorySlots = new UIInventorySlot[0];
            for (int i = 0; i < inventorySlots.Length; i++)
                if (inventorySlots[i] != null) inventorySlots[i].index = i;
            Report.Say("hud", "inventory bar: " + inventorySlots.Length + " boxes");
            Refresh();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnInventoryUpdated()
        {
            Refresh();
        }

        private void Refresh()
        {
            if (_playerInventory == null || inventorySlots == null) return;
            for (int i = 0; i < inventorySlots.Length; i++)
            {
                if (inventorySlots[i] == null) continue;
                NetworkPuppetProp p = i < _playerInventory.Items.Count ? _playerInventory.Items[i].PropInstance : null;
                inventorySlots[i].Show(p != null ? p.DisplayName : "", i == _playerInventory.CurrentMainHandSlot);
            }
        }
    }

    /// <summary>Where a pawn's movement and actions come from (a player's keys, or an AI).</summary>
    public class InputProvider : MonoBehaviour
    {
        public Vector2 _moveInput;
        public bool _crouchInput;
        public event Action<bool, InputProvider> OnSprintE;

        public void ExternalSetCrouchInput(bool crouch) => _crouchInput = crouch;

        public void RaiseSprint(bool sprinting) => OnSprintE?.Invoke(sprinting, this);
    }

    /// <summary>The local player's keys: the number keys pick an inventory slot.</summary>
    public class PlayerInputProvider : InputProvider
    {
        public int _slotInput = -1;
        public bool _hasNewSlotInput;
        public event Action<int> OnSlot;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Start()
        {
            OnSlot += SelectSlot;
        }

        public void RaiseOnSlot(int slot) => OnSlot?.Invoke(slot);

        private void SelectSlot(int slot)
        {
            _hasNewSlotInput = false;
            Pawn pawn = GetComponent<Pawn>();
            PawnInventory inv = pawn != null ? pawn.Inventory : GetComponent<PawnInventory>();
            if (inv != null) inv.SelectSlotWithMainHand(slot);
        }

        /// <summary>The game's own slot keys (1 to 3) and the number keys in general: a key press
        /// picks slot key-1 when the game's input handles it.</summary>
        public void PressSlotKey(int slot)
        {
            if (slot < 0 || slot >= 3) return;
            _slotInput = slot;
            _hasNewSlotInput = true;
            RaiseOnSlot(slot);
        }
    }
}
