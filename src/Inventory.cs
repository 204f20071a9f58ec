/*
 * Holds the player's items as ItemStack objects placed in UI slots. There are four worn armor
 * slots, each paired with a visual slot, two hotbar rows, a main grid and a separate quest grid.
 * AddItem places incoming items by merging into partial stacks, then filling empty slots, then
 * topping up the secondary hotbar, and finally dropping the rest as a world pickup. RemoveItem
 * drains matching stacks in a fixed order. Both raise InventoryChanged and a per-item event after
 * each step. LoadInventory and SaveInventory walk the same fixed slot sequence, and the selected
 * hotbar slot loaded last is only applied in Start, so loading has to happen before Start runs.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using TMPro;

/// <summary>
/// A Window whose Close override also finds a home for any item still held by the cursor.
/// </summary>
public class Inventory : Window
{
    /// <summary>
    /// Template cloned by both CreateItemStack overloads; every stack placed in a slot here is a
    /// fresh instance of it.
    /// </summary>
    public ItemStack itemPrefab;
    /// <summary>
    /// Spawned at the player's position by AddItem when no slot can take the item; its Pickup
    /// component receives the item and leftover quantity.
    /// </summary>
    public GameObject pickupBlock;
    public TextMeshProUGUI charName;

    /// <summary>
    /// Equip slots hold the armor counted as worn. When its paired Visual slot is filled, that
    /// slot's item takes priority in the matching GetXVisual getter.
    /// </summary>
    public ItemSlot headEquip;
    public ItemSlot headVisual;
    public ItemSlot chestEquip;
    public ItemSlot chestVisual;
    public ItemSlot backEquip;
    public ItemSlot backVisual;
    public ItemSlot pantsEquip;
    public ItemSlot pantsVisual;
    /// <summary>
    /// First hotbar row: searched before the main grid when AddItem merges or opens a stack, and
    /// used by Close as a fallback for a dragged item.
    /// </summary>
    public HotbarSlot[] hotbarSlots;
    /// <summary>
    /// Second hotbar row: AddItem only tops up partial stacks here and never opens a new stack in
    /// an empty slot.
    /// </summary>
    public HotbarSlot[] secondaryHotbarSlots;
    public ItemSlot[] slots;
    /// <summary>
    /// AddItem, HasItem(Item), GetItemQuantity and RemoveItem send Quest-category items only to
    /// these slots, and never look here for other items.
    /// </summary>
    public ItemSlot[] questSlots;

    /// <summary>
    /// Selected hotbar index read as the last byte of a save; held until Start passes it to
    /// MenuManager.SelectSlot.
    /// </summary>
    private int loadedSelectedSlot;

    /// <summary>
    /// Item id plus the amount changed in one placement or removal step, so a single AddItem or
    /// RemoveItem call can raise several of these events.
    /// </summary>
    public delegate void ItemDelegate(int itemID, int quantity);
    public event GameManager.EmptyDelegate InventoryChanged;
    public event GameManager.EmptyDelegate EquipmentChanged;
    public event ItemDelegate ItemAdded;
    public event ItemDelegate ItemRemoved;
    /// <summary>
    /// Called once per step inside AddItem, including from its recursive calls, so a split add
    /// reports each stack it touched separately.
    /// </summary>
    public void OnItemAdded(int itemID, int quantity)
    {
        ItemAdded?.Invoke(itemID, quantity);
    }
    /// <summary>
    /// Called by RemoveItem once per stack it reduces, with the amount taken from that stack.
    /// </summary>
    public void OnItemRemoved(int itemID, int quantity)
    {
        ItemRemoved?.Invoke(itemID, quantity);
    }
    public void OnChangeInventory()
    {
        InventoryChanged?.Invoke();
    }
    /// <summary>
    /// InventoryChanged fires before EquipmentChanged, so inventory listeners have already run when
    /// equipment listeners are called.
    /// </summary>
    public void OnChangeEquipment()
    {
        OnChangeInventory();
        EquipmentChanged?.Invoke();
    }
    private bool activeThreads;

    /// <summary>
    /// Non-null while a delayed InventoryChanged is queued; it also serves as the guard that
    /// collapses repeated requests.
    /// </summary>
    private IEnumerator changeInventoryDelayed;
    /// <summary>
    /// However many times this is called within a frame, only one coroutine is started, and
    /// InventoryChanged fires once on the next frame.
    /// </summary>
    public void OnChangeInventoryDelayed()
    {
        if(changeInventoryDelayed == null)
        {
            changeInventoryDelayed = DoOnChangeInventoryDelayed();
            // The coroutine is started on MenuManager.Instance, so its lifetime is tied to that
            // component rather than to this one.
            MenuManager.Instance.StartCoroutine(changeInventoryDelayed);
        }
    }
    /// <summary>
    /// Waits one frame, raises the event, and then clears the field so that a later request can
    /// schedule a new one.
    /// </summary>
    private IEnumerator DoOnChangeInventoryDelayed()
    {
        yield return null;
        OnChangeInventory();
        changeInventoryDelayed = null;
    }

    /// <summary>
    /// Applies state gathered by LoadInventory. The saved selected slot goes to MenuManager, then
    /// one InventoryChanged lets listeners read the loaded slots.
    /// </summary>
    protected override void Start()
    {
        activeThreads = true;
        base.Start();

        // Shows the current player's character name in the window header.
        charName.text = GameManager.Instance.player.charName;

        MenuManager.Instance.SelectSlot(loadedSelectedSlot);
        OnChangeInventory();
    }
    public void OnDestroy()
    {
        activeThreads = false;
    }

    /// <summary>
    /// Returns null for an empty slot and also for a stack whose item is not Armor, because the as
    /// cast yields null when it fails.
    /// </summary>
    public Armor GetHeadEquip()
    {
        if (headEquip.ItemStack)
            return headEquip.ItemStack.Item as Armor;
        return null;
    }
    public Armor GetChestEquip()
    {
        if (chestEquip.ItemStack)
            return chestEquip.ItemStack.Item as Armor;
        return null;
    }
    public Armor GetBackEquip()
    {
        if (backEquip.ItemStack)
            return backEquip.ItemStack.Item as Armor;
        return null;
    }
    public Armor GetPantsEquip()
    {
        if (pantsEquip.ItemStack)
            return pantsEquip.ItemStack.Item as Armor;
        return null;
    }

    /// <summary>
    /// The visual slot takes priority when filled, and otherwise the worn item is shown. The result
    /// is null only when both slots are empty; for example, armor A worn with B in the visual slot
    /// returns B.
    /// </summary>
    public Armor GetHeadVisual()
    {
        if (headVisual.ItemStack)
            return headVisual.ItemStack.Item as Armor;
        if(headEquip.ItemStack)
            return headEquip.ItemStack.Item as Armor;
        return null;
    }
    public Armor GetChestVisual()
    {
        if (chestVisual.ItemStack)
            return chestVisual.ItemStack.Item as Armor;
        if(chestEquip.ItemStack)
            return chestEquip.ItemStack.Item as Armor;
        return null;
    }
    public Armor GetBackVisual()
    {
        if (backVisual.ItemStack)
            return backVisual.ItemStack.Item as Armor;
        if(backEquip.ItemStack)
            return backEquip.ItemStack.Item as Armor;
        return null;
    }
    public Armor GetPantsVisual()
    {
        if (pantsVisual.ItemStack)
            return pantsVisual.ItemStack.Item as Armor;
        if(pantsEquip.ItemStack)
            return pantsEquip.ItemStack.Item as Armor;
        return null;
    }

    /// <summary>
    /// Anything that is not Head armor is ignored without notice. Otherwise the old stack's
    /// GameObject is destroyed and a new stack of quantity 1 is created under the slot. No change
    /// event is raised here.
    /// </summary>
    public void SetHeadEquip(Item item)
    {
        if (item is Armor && (item as Armor).armorType == ArmorType.Head)
        {
            if (headEquip.ItemStack)
                Destroy(headEquip.ItemStack.gameObject);

            CreateItemStack(item, headEquip.transform);
        }
    }
    public void SetChestEquip(Item item)
    {
        if (item is Armor && (item as Armor).armorType == ArmorType.Chest)
        {
            if (chestEquip.ItemStack)
                Destroy(chestEquip.ItemStack.gameObject);

            CreateItemStack(item, chestEquip.transform);
        }
    }
    public void SetBackEquip(Item item)
    {
        if (item is Armor && (item as Armor).armorType == ArmorType.Back)
        {
            if (backEquip.ItemStack)
                Destroy(backEquip.ItemStack.gameObject);

            CreateItemStack(item, backEquip.transform);
        }
    }
    public void SetPantsEquip(Item item)
    {
        if (item is Armor && (item as Armor).armorType == ArmorType.Pants)
        {
            if (pantsEquip.ItemStack)
                Destroy(pantsEquip.ItemStack.gameObject);

            CreateItemStack(item, pantsEquip.transform);
        }
    }

    /// <summary>
    /// Sets only the appearance override; the worn item and the value returned by GetHeadEquip are
    /// untouched.
    /// </summary>
    public void SetHeadVisual(Item item)
    {
        if (item is Armor && (item as Armor).armorType == ArmorType.Head)
        {
            if (headVisual.ItemStack)
                Destroy(headVisual.ItemStack.gameObject);

            CreateItemStack(item, headVisual.transform);
        }
    }
    public void SetChestVisual(Item item)
    {
        if (item is Armor && (item as Armor).armorType == ArmorType.Chest)
        {
            if (chestVisual.ItemStack)
                Destroy(chestVisual.ItemStack.gameObject);

            CreateItemStack(item, chestVisual.transform);
        }
    }
    public void SetBackVisual(Item item)
    {
        if (item is Armor && (item as Armor).armorType == ArmorType.Back)
        {
            if (backVisual.ItemStack)
                Destroy(backVisual.ItemStack.gameObject);

            CreateItemStack(item, backVisual.transform);
        }
    }
    public void SetPantsVisual(Item item)
    {
        if (item is Armor && (item as Armor).armorType == ArmorType.Pants)
        {
            if (pantsVisual.ItemStack)
                Destroy(pantsVisual.ItemStack.gameObject);

            CreateItemStack(item, pantsVisual.transform);
        }
    }

    /// <summary>
    /// Before closing, an item still held by the cursor gets a home. It goes back to its previous
    /// parent if that is empty, otherwise to the first empty hotbar slot, otherwise to the first
    /// empty main slot. If all of these are full, the drag state stays as it is.
    /// </summary>
    public override void Close()
    {
        base.Close();

        if (MenuManager.Instance.DraggingItem)
        {
            // A previous parent with no children means the slot the drag started from is still
            // free.
            if (MenuManager.Instance.DraggingItem.previousParent.childCount == 0)
            {
                // worldPositionStays false makes the stack take the slot's local layout instead of
                // keeping its on-screen drag position.
                MenuManager.Instance.DraggingItem.transform.SetParent(MenuManager.Instance.DraggingItem.previousParent, false);
                MenuManager.Instance.SetDraggingItem(null);
                return;
            }

            for(int i = 0; i < hotbarSlots.Length; i++)
            {
                if (!hotbarSlots[i].ItemStack)
                {
                    MenuManager.Instance.DraggingItem.transform.SetParent(hotbarSlots[i].transform, false);
                    MenuManager.Instance.SetDraggingItem(null);
                    // Only the hotbar branch notifies MenuManager, just as AddItem notifies it
                    // only when it opens a new hotbar stack.
                    MenuManager.Instance.ItemChanged();
                    return;
                }
            }

            for(int i = 0; i < slots.Length; i++)
            {
                if (slots[i].ItemStack == null)
                {
                    MenuManager.Instance.DraggingItem.transform.SetParent(slots[i].transform, false);
                    MenuManager.Instance.SetDraggingItem(null);
                    return;
                }
            }
        }
    }
    /// <summary>
    /// Closes the window without returning a dragged item to any slot.
    /// </summary>
    public void SoftClose()
    {
        base.Close();
    }

    /// <summary>
    /// Grants one each of three fixed item ids through the normal AddItem placement, with no pickup
    /// log entries.
    /// </summary>
    public void AddResources()
    {
        AddItem(ItemFactory.CreateFromID(5189), 1, false);
        AddItem(ItemFactory.CreateFromID(5188), 1, false);
        AddItem(ItemFactory.CreateFromID(5001), 1, false);
    }

    /// <summary>
    /// Reads the layout written by SaveInventory in the same order. Equipment comes first as head,
    /// back, chest and pants, each equip slot followed by its visual slot. The two hotbar rows have
    /// no count in the stream, so their array lengths must match those used when the data was
    /// saved.
    /// </summary>
    public void LoadInventory(BinaryReader reader)
    {
        headEquip.LoadFromStream(reader);
        headVisual.LoadFromStream(reader);
        backEquip.LoadFromStream(reader);
        backVisual.LoadFromStream(reader);
        chestEquip.LoadFromStream(reader);
        chestVisual.LoadFromStream(reader);
        pantsEquip.LoadFromStream(reader);
        pantsVisual.LoadFromStream(reader);

        for (int i = 0; i < hotbarSlots.Length; i++)
        {
            hotbarSlots[i].LoadFromStream(reader);
        }
        for (int i = 0; i < secondaryHotbarSlots.Length; i++)
        {
            secondaryHotbarSlots[i].LoadFromStream(reader);
        }

        // The main grid is prefixed by a count. A count larger than slots.Length makes slots[i]
        // throw, while a smaller one leaves the remaining slots as they were.
        int slotCount = reader.ReadInt32();
        for (int i = 0; i < slotCount; i++)
        {
            slots[i].LoadFromStream(reader);
        }

        // The quest grid follows the same rule, checked against questSlots.Length.
        slotCount = reader.ReadInt32();
        for (int i = 0; i < slotCount; i++)
        {
            questSlots[i].LoadFromStream(reader);
        }

        // Only one byte is stored, so the restored index is between 0 and 255; Start applies it.
        loadedSelectedSlot = reader.ReadByte();
    }

    /// <summary>
    /// Must stay in lockstep with LoadInventory and SaveDefaultInventory. Adding, removing or
    /// reordering any slot shifts every later field for the reader.
    /// </summary>
    public void SaveInventory(BinaryWriter writer)
    {
        lock(this)
        {
            headEquip.SaveToStream(writer);
            headVisual.SaveToStream(writer);
            backEquip.SaveToStream(writer);
            backVisual.SaveToStream(writer);
            chestEquip.SaveToStream(writer);
            chestVisual.SaveToStream(writer);
            pantsEquip.SaveToStream(writer);
            pantsVisual.SaveToStream(writer);

            for (int i = 0; i < hotbarSlots.Length; i++)
            {
                hotbarSlots[i].SaveToStream(writer);
            }
            for (int i = 0; i < secondaryHotbarSlots.Length; i++)
            {
                secondaryHotbarSlots[i].SaveToStream(writer);
            }

            // Only the two grids carry a length prefix, so their sizes may differ between saving
            // and loading as long as the loading array is at least as long.
            writer.Write(slots.Length);
            for (int i = 0; i < slots.Length; i++)
            {
                slots[i].SaveToStream(writer);
            }

            writer.Write(questSlots.Length);
            for (int i = 0; i < questSlots.Length; i++)
            {
                questSlots[i].SaveToStream(writer);
            }

            // The byte cast keeps only the low eight bits of selectedSlot.
            writer.Write((byte)MenuManager.Instance.selectedSlot);
        }
    }
    /// <summary>
    /// Writes a new-character save in the exact format LoadInventory reads, without needing an
    /// Inventory instance. The eight equipment entries follow the head, back, chest, pants order
    /// with each equip slot before its visual slot. So the fifth entry fills chestEquip and the
    /// seventh fills pantsEquip, each with one item.
    /// </summary>
    public static void SaveDefaultInventory(BinaryWriter writer)
    {
        ItemSlot.SaveEmpty(writer);
        ItemSlot.SaveEmpty(writer);
        ItemSlot.SaveEmpty(writer);
        ItemSlot.SaveEmpty(writer);
        ItemSlot.SaveWithItem(writer, ItemDatabase.Instance.GetItem(5142), 1);
        ItemSlot.SaveEmpty(writer);
        ItemSlot.SaveWithItem(writer, ItemDatabase.Instance.GetItem(5143), 1);
        ItemSlot.SaveEmpty(writer);
        // Twenty hotbar entries with no count prefix. LoadInventory reads them as hotbarSlots
        // followed by secondaryHotbarSlots, so the two arrays together must hold exactly 20 for
        // the rest of the stream to line up.
        for(int i = 0; i < 20; i++)
        {
            ItemSlot.SaveEmpty(writer);
        }

        // The main grid and the quest grid each get an explicit count of 36, so LoadInventory
        // needs both arrays to have at least 36 slots.
        writer.Write(36);
        for(int i = 0; i < 36; i++)
        {
            ItemSlot.SaveEmpty(writer);
        }

        writer.Write(36);
        for (int i = 0; i < 36; i++)
        {
            ItemSlot.SaveEmpty(writer);
        }

        // Initial selected hotbar index written as the closing byte.
        writer.Write((byte)1);
    }

    /// <summary>
    /// Puts the item in the first place that can take it and recurses for whatever does not fit, so
    /// one call may fill several stacks and raise several events. For non-quest items the order is:
    /// partial stacks in the hotbar, then in the main grid (stackable items only), then an empty
    /// hotbar slot, then an empty main slot, then partial stacks in the secondary hotbar, and last
    /// a world pickup.
    /// </summary>
    public void AddItem(Item item, int quantity = 1, bool addLog = false)
    {
        // Quest items never fall through to the other collections. If no quest slot can merge or
        // accept them, the call returns with nothing added and no pickup spawned.
        if(item.Category == Category.Quest)
        {
            for(int i = 0; i < questSlots.Length; i++)
            {
                ItemStack stack = questSlots[i].ItemStack;
                // Only stacks below their item's limit qualify, so a stack filled by an earlier
                // step is skipped when the overflow recurses.
                if(stack && stack.Item.id == item.id && stack.Quantity < stack.Item.stack)
                {
                    if(stack.Quantity + quantity > stack.Item.stack)
                    {
                        // Example: limit 20, stack holds 15, adding 8 gives overflow 15 + 8 - 20 =
                        // 3. The stack is set to 20 and the recursive call places the 3. Quantity
                        // drops to 5, so the events below report only what went into this stack.
                        int overflow = stack.Quantity + quantity - stack.Item.stack;
                        stack.Quantity = stack.Item.stack;
                        AddItem(item, overflow, addLog);
                        quantity -= overflow;
                    }
                    else
                    {
                        stack.Quantity += quantity;
                    }
                    OnChangeInventory();
                    OnItemAdded(item.id, quantity);
                    if(addLog)
                        PickupLogManager.Instance.AddLog(item, quantity);
                    return;
                }
            }

            // Reached only when no existing quest stack could take more, so a new stack is opened
            // in the first empty quest slot.
            for(int i = 0; i < questSlots.Length; i++)
            {
                if(questSlots[i].ItemStack == null)
                {
                    ItemStack newStack = CreateItemStack(item, questSlots[i].transform);

                    // Non-stackable items take one slot each. This new stack keeps its created
                    // quantity of 1 and the rest is placed recursively, so 3 items fill three
                    // separate slots.
                    if(!item.stackable && quantity > 1)
                    {
                        quantity--;
                        AddItem(item, quantity, addLog);
                        OnChangeInventory();
                        OnItemAdded(item.id, 1);
                        if(addLog)
                            PickupLogManager.Instance.AddLog(item, 1);
                        return;
                    }

                    // Example: limit 20 and quantity 45 leaves 20 here and recurses with 25. That
                    // call puts 20 in the next empty slot, and a third call puts the last 5 in
                    // another.
                    if(quantity > item.stack)
                    {
                        newStack.Quantity = item.stack;
                        quantity -= item.stack;
                        AddItem(item, quantity, addLog);
                        OnChangeInventory();
                        OnItemAdded(item.id, item.stack);
                        if(addLog)
                            PickupLogManager.Instance.AddLog(item, item.stack);
                        return;
                    }

                    newStack.Quantity = quantity;
                    OnChangeInventory();
                    OnItemAdded(item.id, quantity);
                    if(addLog)
                            PickupLogManager.Instance.AddLog(item, quantity);
                    return;
                }
            }

            return;
        }

        // Merging is tried only for stackable items; non-stackable items go straight to empty
        // slots.
        if (item.stackable)
        {
            for (int i = 0; i < hotbarSlots.Length; i++)
            {
                ItemStack stack = hotbarSlots[i].ItemStack;
                if(stack && stack.Item.id == item.id && stack.Quantity < stack.Item.stack)
                {
                    if(stack.Quantity + quantity > stack.Item.stack)
                    {
                        int overflow = stack.Quantity + quantity - stack.Item.stack;
                        stack.Quantity = stack.Item.stack;
                        AddItem(item, overflow, addLog);
                        quantity -= overflow;
                    }
                    else
                    {
                        stack.Quantity += quantity;
                    }
                    OnChangeInventory();
                    OnItemAdded(item.id, quantity);
                    if(addLog)
                        PickupLogManager.Instance.AddLog(item, quantity);
                    return;
                }
            }

            // The main grid is searched for partial stacks only after every hotbar stack has been
            // checked.
            for(int i = 0; i < slots.Length; i++)
            {
                ItemStack stack = slots[i].ItemStack;
                if(stack && stack.Item.id == item.id && stack.Quantity < stack.Item.stack)
                {
                    if(stack.Quantity + quantity > stack.Item.stack)
                    {
                        int overflow = stack.Quantity + quantity - stack.Item.stack;
                        stack.Quantity = stack.Item.stack;
                        AddItem(item, overflow, addLog);
                        quantity -= overflow;
                    }
                    else
                    {
                        stack.Quantity += quantity;
                    }
                    OnChangeInventory();
                    OnItemAdded(item.id, quantity);
                    if(addLog)
                            PickupLogManager.Instance.AddLog(item, quantity);
                    return;
                }
            }
        }

        // Empty hotbar slots are filled before empty main slots, for stackable and non-stackable
        // items alike.
        for(int i = 0; i < hotbarSlots.Length; i++)
        {
            if(hotbarSlots[i].ItemStack == null)
            {
                ItemStack newStack = CreateItemStack(item, hotbarSlots[i].transform);

                if(!item.stackable && quantity > 1)
                {
                    quantity--;
                    // Notifies MenuManager before recursing whenever a new hotbar stack is opened.
                    MenuManager.Instance.ItemChanged();
                    AddItem(item, quantity, addLog);
                    OnChangeInventory();
                    OnItemAdded(item.id, 1);
                    if(addLog)
                            PickupLogManager.Instance.AddLog(item, 1);
                    return;
                }

                if(quantity > item.stack)
                {
                    newStack.Quantity = item.stack;
                    quantity -= item.stack;
                    MenuManager.Instance.ItemChanged();
                    AddItem(item, quantity, addLog);
                    OnChangeInventory();
                    OnItemAdded(item.id, item.stack);
                    if(addLog)
                            PickupLogManager.Instance.AddLog(item, item.stack);
                    return;
                }

                newStack.Quantity = quantity;
                MenuManager.Instance.ItemChanged();
                OnChangeInventory();
                OnItemAdded(item.id, quantity);
                if(addLog)
                            PickupLogManager.Instance.AddLog(item, quantity);
                return;
            }
        }
        // A new stack lands in the main grid only when every first-row hotbar slot is occupied.
        for(int i = 0; i < slots.Length; i++)
        {
            if(slots[i].ItemStack == null)
            {
                ItemStack newStack = CreateItemStack(item, slots[i].transform);

                if(!item.stackable && quantity > 1)
                {
                    quantity--;
                    AddItem(item, quantity, addLog);
                    OnChangeInventory();
                    OnItemAdded(item.id, 1);
                    if(addLog)
                            PickupLogManager.Instance.AddLog(item, 1);
                    return;
                }

                if(quantity > item.stack)
                {
                    newStack.Quantity = item.stack;
                    quantity -= item.stack;
                    AddItem(item, quantity, addLog);
                    OnChangeInventory();
                    OnItemAdded(item.id, item.stack);
                    if(addLog)
                            PickupLogManager.Instance.AddLog(item, item.stack);
                    return;
                }

                newStack.Quantity = quantity;
                OnChangeInventory();
                OnItemAdded(item.id, quantity);
                if(addLog)
                            PickupLogManager.Instance.AddLog(item, quantity);
                return;
            }
        }

        // Reached only when no empty hotbar or main slot is left. This row is only topped up
        // through existing partial stacks.
        for (int i = 0; i < secondaryHotbarSlots.Length; i++)
        {
            ItemStack stack = secondaryHotbarSlots[i].ItemStack;
            if(stack && stack.Item.id == item.id && stack.Quantity < stack.Item.stack)
            {
                if(stack.Quantity + quantity > stack.Item.stack)
                {
                    int overflow = stack.Quantity + quantity - stack.Item.stack;
                    stack.Quantity = stack.Item.stack;
                    AddItem(item, overflow);
                    quantity -= overflow;
                }
                else
                {
                    stack.Quantity += quantity;
                }
                OnChangeInventory();
                OnItemAdded(item.id, quantity);
                if(addLog)
                            PickupLogManager.Instance.AddLog(item, quantity);
                return;
            }
        }

        // Whatever is left is dropped in the world at the player's targetable position, tilted by
        // a random angle about the z axis.
        GameObject block = Instantiate(pickupBlock, GameManager.Instance.player.Entity.TargetablePosition, Quaternion.identity);
        block.transform.eulerAngles = new Vector3(0, 0, UnityEngine.Random.Range(30, -30));
        Pickup pickup = block.GetComponent<Pickup>();
        // The pickup carries the remaining quantity, which may be more than one stack's limit.
        pickup.Item = item;
        pickup.Quantity = quantity;
    }

    /// <summary>
    /// True when an empty hotbar or main slot exists. For a stackable item it is also true when a
    /// same-id stack in the hotbar, secondary hotbar or main grid is below its limit. Room for one
    /// unit is enough, so a stack at 19 of 20 counts as space even for an add of 50. Quest slots
    /// are not examined.
    /// </summary>
    public bool HasSpace(Item item)
    {
        for(int i = 0; i < hotbarSlots.Length; i++)
        {
            if(!hotbarSlots[i].ItemStack)
                return true;
        }

        for(int i = 0; i < slots.Length; i++)
        {
            if(!slots[i].ItemStack)
                return true;
        }

        if(item.stackable)
        {
            for(int i = 0; i < hotbarSlots.Length; i++)
            {
                ItemStack stack = hotbarSlots[i].ItemStack;
                if(stack && stack.Item.id == item.id && stack.Quantity < stack.Item.stack)
                {
                    return true;
                }
            }
            for(int i = 0; i < secondaryHotbarSlots.Length; i++)
            {
                ItemStack stack = secondaryHotbarSlots[i].ItemStack;
                if(stack && stack.Item.id == item.id && stack.Quantity < stack.Item.stack)
                {
                    return true;
                }
            }
            for(int i = 0; i < slots.Length; i++)
            {
                ItemStack stack = slots[i].ItemStack;
                if(stack && stack.Item.id == item.id && stack.Quantity < stack.Item.stack)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Adds up matching stacks and returns as soon as the running total reaches quantity, so it
    /// answers "at least quantity". Zero or negative quantities always give false. Example: asking
    /// for 5 with stacks of 3 and 4 returns true at the second stack, with a total of 7.
    /// </summary>
    public bool HasItem(Item item, int quantity)
    {
        if(quantity <= 0)
            return false;
        int total = 0;

        // Quest items are counted only in quest slots, and other items only in the two hotbar rows
        // and the main grid.
        if(item.Category == Category.Quest)
        {
            for(int i = 0; i < questSlots.Length; i++)
            {
                ItemStack stack = questSlots[i].ItemStack;
                if(stack != null && stack.Item.id == item.id)
                {
                    total += stack.Quantity;
                    if(total >= quantity)
                        return true;
                }
            }
            return false;
        }

        for(int i = 0; i < hotbarSlots.Length; i++)
        {
            ItemStack stack = hotbarSlots[i].ItemStack;
            if(stack != null && stack.Item.id == item.id)
            {
                total += stack.Quantity;
                if(total >= quantity)
                    return true;
            }
        }
        for(int i = 0; i < secondaryHotbarSlots.Length; i++)
        {
            ItemStack stack = secondaryHotbarSlots[i].ItemStack;
            if(stack != null && stack.Item.id == item.id)
            {
                total += stack.Quantity;
                if(total >= quantity)
                    return true;
            }
        }
        for (int i = 0; i < slots.Length; i++)
        {
            ItemStack stack = slots[i].ItemStack;
            if(stack != null && stack.Item.id == item.id)
            {
                total += stack.Quantity;
                if(total >= quantity)
                    return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Matches by name with an exact string comparison and, unlike the Item overload, searches all
    /// four collections whatever the category.
    /// </summary>
    public bool HasItem(string itemName, int quantity)
    {
        if(quantity <= 0)
            return false;
        int total = 0;
        for(int i = 0; i < hotbarSlots.Length; i++)
        {
            ItemStack stack = hotbarSlots[i].ItemStack;
            if(stack != null && stack.Item.itemName == itemName)
            {
                total += stack.Quantity;
                if(total >= quantity)
                    return true;
            }
        }
        for(int i = 0; i < secondaryHotbarSlots.Length; i++)
        {
            ItemStack stack = secondaryHotbarSlots[i].ItemStack;
            if(stack != null && stack.Item.itemName == itemName)
            {
                total += stack.Quantity;
                if(total >= quantity)
                    return true;
            }
        }
        for(int i = 0; i < slots.Length; i++)
        {
            ItemStack stack = slots[i].ItemStack;
            if(stack != null && stack.Item.itemName == itemName)
            {
                total += stack.Quantity;
                if(total >= quantity)
                    return true;
            }
        }
        for(int i = 0; i < questSlots.Length; i++)
        {
            ItemStack stack = questSlots[i].ItemStack;
            if(stack != null && stack.Item.itemName == itemName)
            {
                total += stack.Quantity;
                if(total >= quantity)
                    return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Sums every matching stack without stopping early, because operators such as Equals or
    /// LessThan need the full total. Unlike the other overloads, zero or negative quantities are
    /// accepted, so LessThan with 1 is true only when no matching item is held.
    /// </summary>
    public bool HasItem(string itemName, int quantity, Condition.OperatorType op)
    {
        int total = 0;

        for(int i = 0; i < hotbarSlots.Length; i++)
        {
            ItemStack stack = hotbarSlots[i].ItemStack;
            // The hotbar rows and main grid compare names ordinally while ignoring case.
            if(stack != null && stack.Item.itemName.Equals(itemName, StringComparison.OrdinalIgnoreCase))
            {
                total += stack.Quantity;
            }
        }
        for (int i = 0; i < secondaryHotbarSlots.Length; i++)
        {
            ItemStack stack = secondaryHotbarSlots[i].ItemStack;
            if(stack != null && stack.Item.itemName.Equals(itemName, StringComparison.OrdinalIgnoreCase))
            {
                total += stack.Quantity;
            }
        }
        for(int i = 0; i < slots.Length; i++)
        {
            ItemStack stack = slots[i].ItemStack;
            if(stack != null && stack.Item.itemName.Equals(itemName, StringComparison.OrdinalIgnoreCase))
            {
                total += stack.Quantity;
            }
        }
        for(int i = 0; i < questSlots.Length; i++)
        {
            ItemStack stack = questSlots[i].ItemStack;
            // Quest slots compare names with ordinal, case-sensitive equality.
            if(stack != null && stack.Item.itemName == itemName)
            {
                total += stack.Quantity;
            }
        }

        // An operator value not listed here falls through to false.
        switch(op)
        {
            case Condition.OperatorType.Equals:
                if(total == quantity)
                    return true;
                break;
            case Condition.OperatorType.GreaterOrEqual:
                if(total >= quantity)
                    return true;
                break;
            case Condition.OperatorType.GreaterThan:
                if(total > quantity)
                    return true;
                break;
            case Condition.OperatorType.LessOrEqual:
                if(total <= quantity)
                    return true;
                break;
            case Condition.OperatorType.LessThan:
                if(total < quantity)
                    return true;
                break;
            case Condition.OperatorType.NotEquals:
                if(total != quantity)
                    return true;
                break;
        }
        return false;
    }

    /// <summary>
    /// Returns the total held. A Placeholder stands for a set of items, and any stack whose id
    /// appears in its items list is counted. Example: a placeholder listing ids A and B, with
    /// stacks of 4 A and 6 B, returns 10. An id listed twice adds its stacks twice.
    /// </summary>
    public int GetItemQuantity(Item item)
    {
        int total = 0;

        if(item is Placeholder)
        {
            var vars = (item as Placeholder).items;
            // The placeholder's own category, not the category of the listed items, decides
            // whether quest slots or the other collections are searched.
            if(item.Category == Category.Quest)
            {
                for(int i = 0; i < questSlots.Length; i++)
                {
                    ItemStack haveItem = questSlots[i].ItemStack;
                    if(haveItem != null)
                    {
                        for(int j = 0; j < vars.Count; j++)
                        {
                            if(haveItem.Item.id == vars[j].id)
                                total += haveItem.Quantity;
                        }
                    }
                }
                return total;
            }
            // Non-quest placeholders search the hotbar rows and the main grid.
            for(int i = 0; i < hotbarSlots.Length; i++)
            {
                ItemStack haveItem = hotbarSlots[i].ItemStack;
                if(haveItem != null)
                {
                    for(int j = 0; j < vars.Count; j++)
                    {
                        if(haveItem.Item.id == vars[j].id)
                            total += haveItem.Quantity;
                    }
                }
            }
            for(int i = 0; i < secondaryHotbarSlots.Length; i++)
            {
                ItemStack haveItem = secondaryHotbarSlots[i].ItemStack;
                if(haveItem != null)
                {
                    for(int j = 0; j < vars.Count; j++)
                    {
                        if(haveItem.Item.id == vars[j].id)
                            total += haveItem.Quantity;
                    }
                }
            }
            for(int i = 0; i < slots.Length; i++)
            {
                ItemStack haveItem = slots[i].ItemStack;
                if(haveItem != null)
                {
                    for(int j = 0; j < vars.Count; j++)
                    {
                        if(haveItem.Item.id == vars[j].id)
                            total += haveItem.Quantity;
                    }
                }
            }
        }
        else
        {
            // Plain items are matched by id, with the same split between quest slots and the other
            // collections.
            if(item.Category == Category.Quest)
            {
                for(int i = 0; i < questSlots.Length; i++)
                {
                    ItemStack haveItem = questSlots[i].ItemStack;
                    if(haveItem != null && haveItem.Item.id == item.id)
                    {
                        total += haveItem.Quantity;
                    }
                }
                return total;
            }
            for(int i = 0; i < hotbarSlots.Length; i++)
            {
                ItemStack haveItem = hotbarSlots[i].ItemStack;
                if(haveItem != null && haveItem.Item.id == item.id)
                {
                    total += haveItem.Quantity;
                }
            }
            for(int i = 0; i < secondaryHotbarSlots.Length; i++)
            {
                ItemStack haveItem = secondaryHotbarSlots[i].ItemStack;
                if(haveItem != null && haveItem.Item.id == item.id)
                {
                    total += haveItem.Quantity;
                }
            }
            for(int i = 0; i < slots.Length; i++)
            {
                ItemStack haveItem = slots[i].ItemStack;
                if(haveItem != null && haveItem.Item.id == item.id)
                {
                    total += haveItem.Quantity;
                }
            }
        }

        return total;
    }

    /// <summary>
    /// Takes from matching stacks in order until quantity is covered: main grid first, then hotbar,
    /// then secondary hotbar; quest items use only quest slots. If less is held than requested,
    /// every matching stack is emptied and the method returns without reporting the shortfall.
    /// </summary>
    public void RemoveItem(Item item, int quantity)
    {
        if(item.Category == Category.Quest)
        {
            for(int i = 0; i < questSlots.Length; i++)
            {
                ItemStack stack = questSlots[i].ItemStack;
                // For a Placeholder, a stack qualifies when its id matches any listed id;
                // placeholderIndex only records whether a match was found. Events report the
                // placeholder's own id, not the matched stack's id.
                if(stack != null && item is Placeholder)
                {
                    Placeholder ph = item as Placeholder;
                    int placeholderIndex = -1;
                    for(int j = 0; j < ph.items.Count; j++)
                    {
                        if(stack.Item.id == ph.items[j].id)
                        {
                            placeholderIndex = j;
                            break;
                        }
                    }
                    if(placeholderIndex != -1)
                    {
                        // Example: removing 7 from stacks of 4 and 10 sets the first to 0 and
                        // reports 4, carries 3 forward, then leaves 7 in the second and reports 3.
                        if(stack.Quantity >= quantity)
                        {
                            stack.Quantity -= quantity;
                            OnChangeInventory();
                            OnItemRemoved(item.id, quantity);
                            return;
                        }
                        else
                        {
                            quantity -= stack.Quantity;
                            int removedItems = stack.Quantity;
                            // The emptied stack is set to quantity 0 here rather than destroyed in
                            // this method.
                            stack.Quantity = 0;
                            OnChangeInventory();
                            OnItemRemoved(item.id, removedItems);
                        }
                    }
                }
                else if(stack != null && stack.Item.id == item.id)
                {
                    if(stack.Quantity >= quantity)
                    {
                        stack.Quantity -= quantity;
                        OnChangeInventory();
                        OnItemRemoved(item.id, quantity);
                        return;
                    }
                    else
                    {
                        quantity -= stack.Quantity;
                        int removedItems = stack.Quantity;
                        stack.Quantity = 0;
                        OnChangeInventory();
                        OnItemRemoved(item.id, removedItems);
                    }
                }
            }
            return;
        }
        
        // Non-quest removal starts with the main grid, so hotbar stacks are used only after the
        // main grid runs out.
        for(int i = 0; i < slots.Length; i++)
        {
            ItemStack stack = slots[i].ItemStack;
            if(stack != null && item is Placeholder)
            {
                Placeholder ph = item as Placeholder;
                int placeholderIndex = -1;
                for(int j = 0; j < ph.items.Count; j++)
                {
                    if(stack.Item.id == ph.items[j].id)
                    {
                        placeholderIndex = j;
                        break;
                    }
                }
                if(placeholderIndex != -1)
                {
                    if(stack.Quantity >= quantity)
                    {
                        stack.Quantity -= quantity;
                        OnChangeInventory();
                        OnItemRemoved(item.id, quantity);
                        return;
                    }
                    else
                    {
                        quantity -= stack.Quantity;
                        int removedItems = stack.Quantity;
                        stack.Quantity = 0;
                        OnChangeInventory();
                        OnItemRemoved(item.id, removedItems);
                    }
                }
            }
            else if(stack != null && stack.Item.id == item.id)
            {
                if(stack.Quantity >= quantity)
                {
                    stack.Quantity -= quantity;
                    OnChangeInventory();
                    OnItemRemoved(item.id, quantity);
                    return;
                }
                else
                {
                    quantity -= stack.Quantity;
                    int removedItems = stack.Quantity;
                    stack.Quantity = 0;
                    OnChangeInventory();
                    OnItemRemoved(item.id, removedItems);
                }
            }
        }

        // The hotbar rows compare only against item.id. A Placeholder's list is consulted only in
        // the main grid and in the quest slots.
        for(int i = 0; i < hotbarSlots.Length; i++)
        {
            ItemStack stack = hotbarSlots[i].ItemStack;
            if(stack != null && stack.Item.id == item.id)
            {
                if(stack.Quantity >= quantity)
                {
                    stack.Quantity -= quantity;
                    OnChangeInventory();
                    OnItemRemoved(item.id, quantity);
                    return;
                }
                else
                {
                    quantity -= stack.Quantity;
                    int removedItems = stack.Quantity;
                    stack.Quantity = 0;
                    OnChangeInventory();
                    OnItemRemoved(item.id, removedItems);
                }
            }
        }
        for(int i = 0; i < secondaryHotbarSlots.Length; i++)
        {
            ItemStack stack = secondaryHotbarSlots[i].ItemStack;
            if(stack != null && stack.Item.id == item.id)
            {
                if(stack.Quantity >= quantity)
                {
                    stack.Quantity -= quantity;
                    OnChangeInventory();
                    OnItemRemoved(item.id, quantity);
                    return;
                }
                else
                {
                    quantity -= stack.Quantity;
                    int removedItems = stack.Quantity;
                    stack.Quantity = 0;
                    OnChangeInventory();
                    OnItemRemoved(item.id, removedItems);
                }
            }
        }
    }

    /// <summary>
    /// Instantiates itemPrefab as a child of the slot with worldPositionStays false, so the stack
    /// takes the slot's local layout. The quantity starts at 1 and callers overwrite it when
    /// needed.
    /// </summary>
    public ItemStack CreateItemStack(Item item, Transform slotTransform)
    {
        ItemStack stack = UnityEngine.Object.Instantiate(itemPrefab, slotTransform, false);
        stack.Item = item;
        stack.Quantity = 1;
        return stack;
    }

    /// <summary>
    /// Same as the overload above, but the instance gets no parent, so placing it is left to the
    /// caller.
    /// </summary>
    public ItemStack CreateItemStack(Item item)
    {
        ItemStack stack = UnityEngine.Object.Instantiate(itemPrefab);
        stack.Item = item;
        stack.Quantity = 1;
        return stack;
    }
}
