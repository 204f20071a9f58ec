/*
 * Equipment slot that only accepts Armor whose armorType matches type. A click while an item is
 * dragged either rejects it with a localized warning, swaps it with the slot's stack, or drops it
 * into an empty slot. A click with nothing dragged picks the stack up when MenuManager allows it.
 * Each accepted change calls inventory.OnChangeEquipment.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ArmorSlot : ItemSlot
{
	/// <summary>
	/// Prende l'armatura appropiat
	/// </summary>
	public ArmorType type;

	public override void OnPointerClick(PointerEventData eventData)
	{
		if (MenuManager.Instance.DraggingItem)
		{
			if (!(MenuManager.Instance.DraggingItem.Item is Armor) || (MenuManager.Instance.DraggingItem.Item as Armor).armorType != type)
			{
				// Key of the plural armor name passed into the ui.OnlyArmor message; it stays
				// empty for a type the switch does not list.
				string ltype = "";
				switch (type)
				{
					case ArmorType.Head:
						ltype = "armortype.HeadArmor_plural";
						break;
					case ArmorType.Back:
						ltype = "armortype.BackArmor_plural";
						break;
					case ArmorType.Chest:
						ltype = "armortype.ChestArmor_plural";
						break;
					case ArmorType.Pants:
						ltype = "armortype.PantsArmor_plural";
						break;
				}
				MessageManager.Instance.AddLangWarningMessage("ui.OnlyArmor", new string[] { ltype });
				return;
			}

			if (ItemStack)
			{
				// Taken before SetDraggingItem replaces DraggingItem with this slot's stack; the
				// previously dragged object is then parented here at local zero.
				Transform originSlot = MenuManager.Instance.DraggingItem.transform;
				MenuManager.Instance.SetDraggingItem(ItemStack, transform);
				originSlot.transform.SetParent(transform, false);
				originSlot.transform.localPosition = Vector3.zero;
			}
			else
			{
				MenuManager.Instance.DraggingItem.transform.SetParent(transform, false);
				MenuManager.Instance.SetDraggingItem(null);
			}
			MenuManager.Instance.inventory.OnChangeEquipment();
		}
		else if (ItemStack && MenuManager.Instance.CanChangeHotItems)
		{
			MenuManager.Instance.SetDraggingItem(ItemStack, transform);
			MenuManager.Instance.inventory.OnChangeEquipment();
		}
	}
}
