/*
 * A window that lists a city's stock in a pooled set of StockSlots. Open sizes the slot list to
 * the city's MaxSlots, fills in the food stock and then the other stock, and subscribes to
 * StockChanged; Close unsubscribes. A change to an id already shown updates only that slot, while
 * any other id clears and refills every slot.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class StockpileWindow : Window
{
    public StockSlot slotPrefab;

    public Image icon;

    public RectTransform content;

    [HideInInspector]
    public List<StockSlot> slots;

    Queue<StockSlot> slotPool;

    int size;

    public City City { get; private set; }

    protected override void Start()
    {
        slotPool = new Queue<StockSlot>();
        base.Start();
    }
    public void Open(City city)
    {
        if (city != null)
        {
            City = city;
            // The slot count follows MaxSlots of the city being opened, not the number of items it
            // holds.
            size = city.MaxSlots;
                        
            SetSlotsSize(size);
            ClearSlots();
            SetSlots();

            city.StockChanged += StockChanged;
            Open(false);
        }
    }
    void ClearSlots()
    {
        for (int i = 0; i < slots.Count; i++)
        {
            slots[i].Clear();
        }
    }
    void SetSlots()
    {
        int i = 0;
        foreach (KeyValuePair<int, int> s in City.foodStock)
        {
            // Slots fill in order: food entries take the first indexes, the rest of the stock
            // follows, and any remaining slots stay cleared.
            slots[i].Set(s.Key, s.Value);
            i++;
        }

        foreach (KeyValuePair<int, int> s in City.stock)
        {
            slots[i].Set(s.Key, s.Value);
            i++;
        }
    }
    void StockChanged(int id, int quantity)
    {
        for (int i = 0; i < slots.Count; i ++)
        {
            if (slots[i].ItemId == id)
            {
                // Set with a quantity of 0 blanks the slot, so an emptied item disappears without
                // a rebuild.
                slots[i].Set(id, quantity);
                return;
            }
        }

        ClearSlots();
        SetSlots();
    }
    public override void Close()
    {
        Close(false);

        if (City != null)
        {
            City.StockChanged -= StockChanged;
        }
    }
    public void SetSlotsSize(int size)
    {
        this.size = size;
        // The list grows by taking slots from the pool or instantiating them, and shrinks from the
        // end by sending removed slots to the pool.
        while (size > slots.Count)
        {
            AddSlot();
        }

        while (size < slots.Count)
        {
            StockSlot removed = slots[slots.Count - 1];
            slots.RemoveAt(slots.Count - 1);
            SetSlotToPool(removed);
        }
    }
    public StockSlot GetSlotFromPool()
    {
        if (slotPool.Count == 0)
            return Instantiate(slotPrefab, content);

        StockSlot slot = slotPool.Dequeue();
        slot.transform.SetParent(content, false);
        return slot;
    }
    public StockSlot AddSlot()
    {
        StockSlot slot = GetSlotFromPool();
        slot.Clear();
        slot.stockWindow = this;

        slots.Add(slot);

        return slot;
    }
    public void SetSlotToPool(StockSlot slot)
    {
        // The slot is detached rather than deactivated, and GetSlotFromPool later puts it back
        // under content.
        slot.transform.SetParent(null, false);
        slotPool.Enqueue(slot);
    }
}
