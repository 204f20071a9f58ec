/*
 * Shows one hotbar position by drawing its primary icon, its secondary icon and a quantity label
 * from the two slots MenuManager holds at hotbarNumber. At Start it registers itself with
 * MenuManager under that number and subscribes to inventory changes, so each change redraws it.
 */
using UnityEngine;
using UnityEngine.UI;

public class HotbarSlotViewer : MonoBehaviour {

    public int hotbarNumber;
    public Image sprite;
    public Image secSprite;
    public TMPro.TextMeshProUGUI ammoQuantity;
    public ItemDescriptionCaller tooltip;
    public HotbarItem hotbarItem;

    void Start() {
        MenuManager.Instance.SetHotbarViewer(hotbarNumber, this);
        MenuManager.Instance.inventory.InventoryChanged += OnInventoryChanged;
    }

    public void UpdateViewer() {
        HotbarSlot slot = MenuManager.Instance.GetHotbar(hotbarNumber);
        HotbarSlot secSlot = MenuManager.Instance.GetSecondaryHotbar(hotbarNumber);
        if(slot.ItemStack != null) {
            sprite.sprite = slot.ItemStack.Item.inventoryIcon;
            sprite.enabled = true;
            tooltip.item = slot.ItemStack.Item;
        }
        else {
            sprite.enabled = false;
            tooltip.item = null;
        }
        if(secSlot.ItemStack != null) {
            secSprite.sprite = secSlot.ItemStack.Item.inventoryIcon;
            secSprite.enabled = true;
        }
        else {
            secSprite.enabled = false;
            ammoQuantity.enabled = false;
        }
        // The label shows the primary stack's count when that item is stackable. Otherwise it
        // shows the secondary stack's count only when that item is Ammo, and is hidden in every
        // other case. This overrides the label state set in the secondary branch above.
        if(slot.ItemStack != null && slot.ItemStack.Item.stackable) {
            ammoQuantity.text = slot.ItemStack.Quantity.ToString();
            ammoQuantity.enabled = true;
        }
        else if(secSlot.ItemStack && secSlot.ItemStack.Item is Ammo) {
            ammoQuantity.text = secSlot.ItemStack.Quantity.ToString();
            ammoQuantity.enabled = true;
        }
        else {
            ammoQuantity.enabled = false;
        }
    }

    void OnInventoryChanged(){
        UpdateViewer();
    }
}
