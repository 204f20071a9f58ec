/*
 * Shows one entry of a city's stock and turns clicks on it into transfers between the stock, the
 * item on the cursor and the inventory. Set fills the icon and count from the item database or
 * blanks the slot. IsFood marks real-food consumables and is passed with each stock call.
 * OnPointerClick drops items into the slot while something is being dragged, and takes items from
 * the slot otherwise.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

public class StockSlot : MonoBehaviour, IPointerClickHandler
{
    public ItemRestriction restriction;
    public Image icon;
    public TextMeshProUGUI quantityLabel;
    public ItemDescriptionCaller caller;
    public StockpileWindow stockWindow;

    public int ItemId { get; private set; }
    public int ItemQuantity { get; private set; }
    public bool IsFood { get; private set; }

    public void Set(int id, int quantity)
    {
        Item item = ItemDatabase.Instance.GetItem(id);
        // An unknown id or a quantity of 0 or less blanks the slot as Clear does, and also unsets
        // the description caller's item.
        if (item != null && quantity > 0)
        {
            ItemId = id;
            ItemQuantity = quantity;
            icon.sprite = item.inventoryIcon;
            quantityLabel.text = quantity.ToString();

            icon.enabled = true;
            quantityLabel.enabled = true;

            // Only consumables of type RealFood count as food. The flag goes with each
            // GetFromStock and AddToStock call made for this slot's item.
            IsFood = item is Consumable && (item as Consumable).type == Consumable.ConsumableType.RealFood;
            
            if (caller)
            {
                caller.item = item;
            }
        }
        else
        {
            ItemId = 0;
            ItemQuantity = 0;
            IsFood = false;
            icon.enabled = false;
            quantityLabel.enabled = false;

            if (caller)
            {
                caller.item = null;
            }
        }
    }
    public void Clear()
    {
        ItemId = 0;
        ItemQuantity = 0;
        IsFood = false;
        icon.enabled = false;
        quantityLabel.enabled = false;
    }

    public virtual void OnPointerClick(PointerEventData eventData)
    {
        AudioManager.Instance.Click();

        if (MenuManager.Instance.DraggingItem)
        {
            // check for restrictions
            if (restriction != null && !restriction.CheckRestriction())
                return;

            // This branch handles dragging the same item the slot holds. If a different item is
            // dragged onto a non-empty slot, both branches are skipped and the click only plays
            // the sound.
            if (ItemId == MenuManager.Instance.DraggingItem.Item.id)
            {
                if (eventData.button == PointerEventData.InputButton.Right)
                {          
                    // Right click with LeftControl takes one from the stock onto the cursor,
                    // unless the dragged stack is already at the item's stack size. The cursor
                    // grows by the quantity GetFromStock actually returns.
                    if (Input.GetKey(KeyCode.LeftControl))
                    {
                        if (MenuManager.Instance.DraggingItem.Quantity >= MenuManager.Instance.DraggingItem.Item.stack)
                            return;
                        ItemIdQuantity get = stockWindow.City.GetFromStock(ItemId, 1, IsFood);
                        MenuManager.Instance.DraggingItem.Quantity += get.quantity;
                    }
                    else
                    {
                        // A plain right click puts one into the stock, unless this slot already
                        // shows MaxStack. The cursor item is removed once its count reaches 0.
                        if (ItemQuantity >= stockWindow.City.MaxStack)
                            return;
                        stockWindow.City.AddToStock(ItemId, 1, IsFood);
                        MenuManager.Instance.DraggingItem.Quantity--;
                        if (MenuManager.Instance.DraggingItem.Quantity == 0)
                        {
                            MenuManager.Instance.RemoveDraggingItem();
                        }
                    }
                }
                else
                {
                    // Left click offers the whole dragged stack. A nonzero returned count becomes
                    // the cursor's quantity, so dragging 30 with 12 returned leaves 12 in hand; 0
                    // removes the cursor item.
                    int returned = stockWindow.City.AddToStock(MenuManager.Instance.DraggingItem);
                    if (returned > 0)
                    {
                        MenuManager.Instance.DraggingItem.Quantity = returned;
                    }
                    else
                    {
                        MenuManager.Instance.RemoveDraggingItem();
                    }
                }
            }
            else if (ItemId == 0)
            {
                if (eventData.button == PointerEventData.InputButton.Right)
                {
                    // only add 1
                    if (stockWindow.City.AddToStock(MenuManager.Instance.DraggingItem.Item, 1) == 0)
                    {
                        // The cursor loses one only when AddToStock returns 0.
                        MenuManager.Instance.DraggingItem.Quantity--;
                        if (MenuManager.Instance.DraggingItem.Quantity == 0)
                        {
                            MenuManager.Instance.RemoveDraggingItem();
                        }
                    }
                }
                else
                {
                    // Left click on an empty slot offers the whole stack. The cursor item is
                    // removed only when 0 comes back; otherwise this method leaves it as it is.
                    if (stockWindow.City.AddToStock(MenuManager.Instance.DraggingItem) == 0)
                    {
                        MenuManager.Instance.RemoveDraggingItem();
                    }
                }
            }
        }
        else
        {
            // grab items
            if (ItemQuantity > 0)
            {
                Item item = ItemDatabase.Instance.GetItem(ItemId);
                // LeftShift takes up to one full stack straight into the inventory, and it is
                // checked before the mouse button.
                if (Input.GetKey(KeyCode.LeftShift))
                {
                    ItemIdQuantity get = stockWindow.City.GetFromStock(ItemId, item.stack, IsFood);
                    if (get.quantity > 0)
                    {
                        MenuManager.Instance.inventory.AddItem(item, get.quantity, false);
                    }
                }
                else if (eventData.button == PointerEventData.InputButton.Right)
                {
                    // only pick one
                    if (stockWindow.City.GetFromStock(ItemId, 1, IsFood).quantity > 0)
                    {
                        // A fresh cursor stack is created under dragItemParent and set to 1.
                        MenuManager.Instance.SetDraggingItem(MenuManager.Instance.inventory.CreateItemStack(item, MenuManager.Instance.dragItemParent));
                        MenuManager.Instance.DraggingItem.Quantity = 1;
                    }
                }
                else
                {
                    // Left click takes at most one stack: with 130 in stock and a stack of 50 the
                    // cursor gets 50, and with 30 in stock it gets all 30.
                    if (ItemQuantity > item.stack)
                    {
                        ItemIdQuantity get = stockWindow.City.GetFromStock(ItemId, item.stack, IsFood);
                        if (get.quantity > 0)
                        {
                            MenuManager.Instance.SetDraggingItem(MenuManager.Instance.inventory.CreateItemStack(item, MenuManager.Instance.dragItemParent));
                            MenuManager.Instance.DraggingItem.Quantity = get.quantity;
                        }
                    }
                    else
                    {
                        ItemIdQuantity get = stockWindow.City.GetFromStock(ItemId, ItemQuantity, IsFood);
                        if (get.quantity > 0)
                        {
                            MenuManager.Instance.SetDraggingItem(MenuManager.Instance.inventory.CreateItemStack(item, MenuManager.Instance.dragItemParent));
                            MenuManager.Instance.DraggingItem.Quantity = get.quantity;
                        }
                    }
                }
            }
        }
    }
}
