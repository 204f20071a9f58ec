/*
 * Shows a Chest's contents in a grid of ItemSlot objects and writes any edits back on close. Open
 * sizes the slot list to chest.size, reusing pooled slots, and fills each slot by creating,
 * updating or destroying ItemStack children from chest.slots. Close first places any item being
 * dragged, then copies every slot's stack back into chest.slots and calls chest.Closed. SoftClose
 * only hides the window, without writing back or unregistering.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using TMPro;

public class ChestWindow : Window
{
    /// <summary>
    /// Number of slots currently shown; set by SetSlotsSize.
    /// </summary>
    public int size;
    public ItemSlot slotPrefab;
    public ItemStack itemPrefab;
    public Transform content;
    [HideInInspector]
    public List<ItemSlot> slots;

    public Image icon;
    public TextMeshProUGUI headerText;

    Chest chest;

    /// <summary>
    /// Holds detached slots for reuse; it is created in Start, which must run before the first
    /// Open.
    /// </summary>
    Queue<ItemSlot> slotPool;

    protected override void Start()
    {
        slotPool = new Queue<ItemSlot>();
        base.Start();
    }

    public void Open(string title, Chest chest)
    {
        SetTitle(title);
        SetIcon(chest.WorldItem.misc.inventoryIcon);
        this.chest = chest;
        SetSlotsSize(chest.size);
        SetSlots();
        chest.chestWindow = this;

        GameManager.Instance.RegisterOpenWindow(this, chest.transform.position);
        Open(false);
    }

    public void SetIcon(Sprite icon)
    {
        this.icon.sprite = icon;
    }

    public void SetTitle(string title)
    {
        headerText.text = title;
    }

    void SetSlots()
    {
        // Assumes slots holds at least chest.size entries, which SetSlotsSize guarantees when
        // called just before in Open.
        for (int i = 0; i < chest.size; i++)
        {
            var o_itemStack = slots[i].ItemStack;

            // An entry that exists but has no item counts as empty.
            if (chest.slots[i] != null && chest.slots[i].item)
            {
                if (o_itemStack == null)
                {
                    ItemStack itemStack = Instantiate(itemPrefab, slots[i].transform);
                    itemStack.Item = chest.slots[i].item;
                    itemStack.Quantity = chest.slots[i].quantity;
                }
                else
                {
                    o_itemStack.Item = chest.slots[i].item;
                    o_itemStack.Quantity = chest.slots[i].quantity;
                }
            }
            else if (slots[i].ItemStack != null)
            {
                // Unity's Destroy takes effect at the end of the frame, so the stack still exists
                // for the rest of this frame.
                Destroy(slots[i].ItemStack.gameObject);
            }
        }
    }

    public override void Close()
    {
        GameManager.Instance.UnregisterOpenWindow(this);
        Close(false);
        // A dragged item goes back to its previous parent if that is empty, otherwise into the
        // first empty slot. If there is none, it stays dragged.
        if (MenuManager.Instance.DraggingItem)
        {
            if (MenuManager.Instance.DraggingItem.previousParent.childCount == 0)
            {
                MenuManager.Instance.DraggingItem.transform.SetParent(MenuManager.Instance.DraggingItem.previousParent, false);
                MenuManager.Instance.SetDraggingItem(null);
            }
            else
            {
                for (int i = 0; i < size; i++)
                {
                    if (!slots[i].ItemStack)
                    {
                        MenuManager.Instance.DraggingItem.transform.SetParent(slots[i].transform, false);
                        MenuManager.Instance.SetDraggingItem(null);
                        break;
                    }
                }
            }
        }

        // Runs over slots.Count, which equals size after SetSlotsSize, writing each stack back or
        // nulling slots emptied by the player.
        for (int i = 0; i < slots.Count; i++)
        {
            var itemStack = slots[i].ItemStack;
            if (itemStack)
            {
                if (chest.slots[i] != null)
                {
                    chest.slots[i].item = itemStack.Item;
                    chest.slots[i].quantity = itemStack.Quantity;
                }
                else
                {
                    // Creates a new entry when the chest had none at this index.
                    chest.slots[i] = new ItemQuantity(itemStack.Item, itemStack.Quantity);
                }
            }
            else if (chest.slots[i] != null)
            {
                chest.slots[i] = null;
            }
        }

        chest.Closed();
    }

    /// <summary>
    /// Hides the window only: no GameManager unregister, no write-back and no chest.Closed call.
    /// </summary>
    public void SoftClose()
    {
        Close(false);
    }

    /// <summary>
    /// Grows or shrinks from the end. For example, with 12 slots, size 8 sends the last four to the
    /// pool, while size 16 adds four, from the pool first and otherwise newly created.
    /// </summary>
    public void SetSlotsSize(int size)
    {
        this.size = size;
        if (size > slots.Count)
        {
            while (size > slots.Count)
                AddSlot();
        }
        else if (size < slots.Count)
        {
            while (size < slots.Count)
            {
                var ecSlot = slots[slots.Count - 1];
                slots.RemoveAt(slots.Count - 1);
                SetSlotToPool(ecSlot);
            }
        }
    }

    public ItemSlot AddSlot()
    {
        var slot = GetSlotFromPool();
        slots.Add(slot);

        return slot;
    }

    public ItemSlot GetSlotFromPool()
    {
        if (slotPool.Count == 0)
        {
            return Instantiate(slotPrefab, content);
        }
        else
        {
            var slot = slotPool.Dequeue();
            slot.transform.SetParent(content, false);
            return slot;
        }
    }

    public void SetSlotToPool(ItemSlot slot)
    {
        // Detaching from content takes the slot out of the visible grid while it waits in the
        // pool.
        slot.transform.SetParent(null, false);
        slotPool.Enqueue(slot);
    }

}
