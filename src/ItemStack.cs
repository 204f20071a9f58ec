/*
 * A single item stack shown in the UI, holding the item and its count. Setting Item updates the
 * icon and tooltip caller, and shows the count text only for stackable items. Setting Quantity
 * updates the text, asks the inventory for a delayed refresh, and destroys the stack's GameObject
 * at zero or below.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ItemStack : MonoBehaviour {
	/// <summary>
	/// Never assigned or read in this class.
	/// </summary>
	public static ItemStack draggedItem;
	[SerializeField, HideInInspector]
	private Item item;
	[SerializeField, HideInInspector]
	private int quantity = 1;
	[HideInInspector]
	public Transform previousParent = null;
	public Image icon;
	public TextMeshProUGUI stackNumber;
	public ItemDescriptionCaller caller;

	public Item Item {
		get {
			return item;
		}
		set {
			item = value;
			if (caller)
				caller.item = value;
			// Non-stackable items hide the count by setting the text alpha to 0, without disabling
			// it.
			icon.sprite = item.inventoryIcon;
			if (item.stackable)
				stackNumber.color = new Color(stackNumber.color.r, stackNumber.color.g, stackNumber.color.b, 1);
			else
				stackNumber.color = new Color(stackNumber.color.r, stackNumber.color.g, stackNumber.color.b, 0);
		}
	}
	public int Quantity {
		get {
			return quantity;
		}
		set {
			quantity = value;
			stackNumber.text = quantity.ToString();
			MenuManager.Instance.inventory.OnChangeInventoryDelayed();
			// Unity destroys the object at the end of the frame, so callers can still read it
			// right after setting 0.
			if (quantity <= 0) {
				Destroy(gameObject);
			}
		}
	}

	public void Use(EntityManager.Entity entity) {
		// Only consumables that accept this entity are passed on to the hands.
		if (item is Consumable && (item as Consumable).CanUse(entity)) {
			MenuManager.Instance.hands.UseItem(entity, this);
		}
	}
}
