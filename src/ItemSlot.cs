/*
 * A UI slot whose contents are the ItemStack on its last child. It reads and writes a slot as a
 * bool "has item" flag, then the item's own stream data and a ushort quantity. OnPointerClick does
 * all mouse handling through MenuManager. Shift-click moves a stack between inventory or hotbar
 * and an open chest, or into a stockpile. Clicking while an item is dragged merges, drops or swaps
 * it. Otherwise a click picks up all or part of the stack. Most changes are reported to the
 * inventory as OnChangeInventory plus OnItemAdded or OnItemRemoved, which the drag and pick-up
 * branches do only for Inventory and Hotbar slots.
 */
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;

public class ItemSlot : MonoBehaviour, IPointerClickHandler {
	[HideInInspector]
	public bool placeable = true;
	public SlotOrigin slotOrigin;
	public ItemRestriction restriction;

	/// <summary>
	/// Only the last child is read, so any earlier children are ignored. The result is null when
	/// the slot has no children or that child has no ItemStack.
	/// </summary>
	public ItemStack ItemStack {
		get {
			if (transform.childCount > 0) {
				return transform.GetChild(transform.childCount - 1).GetComponent<ItemStack>();
			}
			return null;
		}
	}

	public static void SaveEmpty(BinaryWriter writer) {
		writer.Write(false);
	}

	/// <summary>
	/// Writes the same layout as SaveToStream for an item not placed in a slot; the quantity is
	/// cast to ushort, so values above 65535 wrap.
	/// </summary>
	public static void SaveWithItem(BinaryWriter writer, Item item, int quantity = 1) {
		writer.Write(true);
		item.SaveToStream(writer);
		writer.Write((ushort)quantity);
	}

	public void SaveToStream(BinaryWriter writer) {
		ItemStack itemStack = ItemStack;
		if (itemStack != null) {
			writer.Write(true);
			itemStack.Item.SaveToStream(writer);
			writer.Write((ushort)itemStack.Quantity);
		} else
			writer.Write(false);
	}

	/// <summary>
	/// With a false flag nothing is created and the slot's current children are left alone.
	/// </summary>
	public void LoadFromStream(BinaryReader reader) {
		bool haveItem = reader.ReadBoolean();
		if (haveItem) {
			Item item = ItemFactory.LoadFromStream(reader);
			MenuManager.Instance.inventory.CreateItemStack(item, transform).Quantity = reader.ReadUInt16();
		}
	}

	/// <summary>
	/// Reads a whole slot record but keeps only the item; the quantity is still read so the stream
	/// stays aligned for the next record.
	/// </summary>
	public static Item LoadFromStreamOnlyItem(BinaryReader reader) {
		Item item = null;
		bool haveItem = reader.ReadBoolean();
		if (haveItem) {
			item = ItemFactory.LoadFromStream(reader);
			ushort quantity = reader.ReadUInt16();
		}

		return item;
	}

	public enum SlotOrigin {
		Normal,
		Inventory,
		Quest,
		Hotbar
	}

	public virtual void OnPointerClick(PointerEventData eventData) {
		AudioManager.Instance.Click();
		ItemStack itemStack = ItemStack;
		// Quest slots only play the click sound.
		if (slotOrigin != SlotOrigin.Quest) {
			// Shift-click with an item takes priority over any dragged item.
			if (itemStack && Input.GetKey(KeyCode.LeftShift)) {
				if (MenuManager.Instance.TabState == MenuManager.State.Chest) {
					if (slotOrigin == SlotOrigin.Inventory || slotOrigin == SlotOrigin.Hotbar) {
						ChestWindow chest = MenuManager.Instance.chest;
						// Stackable items first fill matching chest stacks that are not full,
						// repeating until the stack is empty or no stack takes more. For example,
						// a chest stack at 60 of 64 and 10 moving leaves 6 here, sets the chest
						// stack to 64 and reports 4 removed.
						if (itemStack.Item.stackable) {
							while (itemStack && itemStack.Quantity > 0) {
								bool placed = false;
								for (int i = 0; i < chest.size; i++) {
									ItemStack stack = chest.slots[i].ItemStack;
									if (stack) {
										if (stack.Item.id == itemStack.Item.id && stack.Quantity < stack.Item.stack) {
											if (stack.Quantity + itemStack.Quantity > stack.Item.stack) {
												int quantityBefore = itemStack.Quantity;
												itemStack.Quantity = (stack.Quantity + itemStack.Quantity) - stack.Item.stack;
												stack.Quantity = stack.Item.stack;
												MenuManager.Instance.inventory.OnChangeInventory();
												MenuManager.Instance.inventory.OnItemRemoved(itemStack.Item.id, quantityBefore - itemStack.Quantity);
												placed = true;
												break;
											} else {
												int quantityBefore = itemStack.Quantity;
												// The id is read before Quantity is set to 0,
												// because the setter destroys the stack at zero.
												int itemId = itemStack.Item.id;
												stack.Quantity += itemStack.Quantity;
												itemStack.Quantity = 0;
												MenuManager.Instance.inventory.OnChangeInventory();
												MenuManager.Instance.inventory.OnItemRemoved(itemId, quantityBefore);
												placed = true;
												break;
											}
										}
									}
								}
								if (!placed) break;
							}
						}

						// The stack then goes to the first empty chest slot; with none free it
						// stays where it is.
						for (int i = 0; i < chest.size; i++) {
							if (!chest.slots[i].ItemStack) {
								itemStack.transform.SetParent(chest.slots[i].transform, false);
								MenuManager.Instance.inventory.OnChangeInventory();
								MenuManager.Instance.inventory.OnItemRemoved(itemStack.Item.id, itemStack.Quantity);
								break;
							}
						}
					} else {
						// From any other slot (such as a chest slot) the same fill-then-place
						// steps go into the inventory, reported as additions.
						if (itemStack.Item.stackable) {
							while (itemStack && itemStack.Quantity > 0) {
								bool placed = false;
								for (int i = 0; i < MenuManager.Instance.inventory.slots.Length; i++) {
									ItemStack stack = MenuManager.Instance.inventory.slots[i].ItemStack;
									if (stack) {
										if (stack.Item.id == itemStack.Item.id && stack.Quantity < stack.Item.stack) {
											if (stack.Quantity + itemStack.Quantity > stack.Item.stack) {
												int quantityBefore = itemStack.Quantity;
												itemStack.Quantity = (stack.Quantity + itemStack.Quantity) - stack.Item.stack;
												stack.Quantity = stack.Item.stack;
												MenuManager.Instance.inventory.OnChangeInventory();
												MenuManager.Instance.inventory.OnItemAdded(itemStack.Item.id, quantityBefore - itemStack.Quantity);
												placed = true;
												break;
											} else {
												int quantityBefore = itemStack.Quantity;
												int itemId = itemStack.Item.id;
												stack.Quantity += itemStack.Quantity;
												itemStack.Quantity = 0;
												MenuManager.Instance.inventory.OnChangeInventory();
												MenuManager.Instance.inventory.OnItemAdded(itemId, quantityBefore);
												placed = true;
												break;
											}
										}
									}
								}
								if (!placed) break;
							}
						}

						for (int i = 0; i < MenuManager.Instance.inventory.slots.Length; i++) {
							ItemSlot slot = MenuManager.Instance.inventory.slots[i];
							if (!slot.ItemStack) {
								itemStack.transform.SetParent(slot.transform, false);
								MenuManager.Instance.inventory.OnChangeInventory();
								MenuManager.Instance.inventory.OnItemAdded(itemStack.Item.id, itemStack.Quantity);
								break;
							}
						}
					}
				} else if (MenuManager.Instance.TabState == MenuManager.State.Stockpile) {
					// The returned count stays in this slot; zero or less destroys the stack.
					int quantity = MenuManager.Instance.stockpile.City.AddToStock(new ItemQuantity(itemStack.Item, itemStack.Quantity));
					if (quantity > 0) {
						itemStack.Quantity = quantity;
					} else Destroy(itemStack.gameObject);
				}
			}else if (MenuManager.Instance.DraggingItem) {
				if (placeable) {
					//only clicks of a item that must be dragged into the slot (like armor slots) can be verified for restrictions
					if (!restriction || restriction.CheckRestriction()) {
						// Same stackable item as the one being dragged: the two stacks exchange
						// quantity instead of swapping.
						if (itemStack && itemStack.Item.stackable && itemStack.Item.id == MenuManager.Instance.DraggingItem.Item.id) {
							if (eventData.button == PointerEventData.InputButton.Right) {
								// Right-click with Left Control takes one item from the slot onto
								// the dragged stack, if that stack is not full.
								if (Input.GetKey(KeyCode.LeftControl)) {
									if (MenuManager.Instance.DraggingItem.Quantity < MenuManager.Instance.DraggingItem.Item.stack) {
										itemStack.Quantity--;
										MenuManager.Instance.DraggingItem.Quantity++;
										if (slotOrigin == SlotOrigin.Inventory || slotOrigin == SlotOrigin.Hotbar) {
											MenuManager.Instance.inventory.OnChangeInventory();
											MenuManager.Instance.inventory.OnItemRemoved(MenuManager.Instance.DraggingItem.Item.id, 1);
										}
									}
								} else {
									// Plain right-click drops one dragged item into the slot, if
									// the slot is not full, and stops dragging when none are left.
									if (itemStack.Quantity < itemStack.Item.stack) {
										itemStack.Quantity++;
										MenuManager.Instance.DraggingItem.Quantity--;
										if (MenuManager.Instance.DraggingItem.Quantity == 0) MenuManager.Instance.SetDraggingItem(null);
										if (slotOrigin == SlotOrigin.Inventory || slotOrigin == SlotOrigin.Hotbar) {
											MenuManager.Instance.inventory.OnChangeInventory();
											MenuManager.Instance.inventory.OnItemAdded(itemStack.Item.id, 1);
										}
									}
								}
							} else {
								// Left-click merges and the dragged stack keeps the excess. For
								// example, slot 50, dragged 20, max 64: dragged becomes 6, slot
								// 64, reported added 14.
								if (itemStack.Quantity + MenuManager.Instance.DraggingItem.Quantity > itemStack.Item.stack) {
									int itemAux = itemStack.Quantity;
									int aux = (itemStack.Quantity + MenuManager.Instance.DraggingItem.Quantity) - itemStack.Item.stack;
									MenuManager.Instance.DraggingItem.Quantity = aux;
									itemStack.Quantity = itemStack.Item.stack;
									if (slotOrigin == SlotOrigin.Inventory || slotOrigin == SlotOrigin.Hotbar) {
										MenuManager.Instance.inventory.OnChangeInventory();
										MenuManager.Instance.inventory.OnItemAdded(itemStack.Item.id, itemStack.Quantity - itemAux);
									}
								} else {
									int aux = itemStack.Quantity;
									itemStack.Quantity += MenuManager.Instance.DraggingItem.Quantity;
									Destroy(MenuManager.Instance.DraggingItem.gameObject);
									MenuManager.Instance.SetDraggingItem(null);
									if (slotOrigin == SlotOrigin.Inventory || slotOrigin == SlotOrigin.Hotbar) {
										MenuManager.Instance.inventory.OnChangeInventory();
										MenuManager.Instance.inventory.OnItemAdded(itemStack.Item.id, itemStack.Quantity - aux);
									}
								}
							}
						} else if (itemStack) {
							// Different items are swapped only on left-click.
							if (eventData.button == PointerEventData.InputButton.Right) return;

							// Ids and quantities are captured before the swap, since the swap
							// changes which object is in which place.
							int itemIDAux = itemStack.Item.id;
							int itemQuantityAux = itemStack.Quantity;
							int dragingItemIDAux = MenuManager.Instance.DraggingItem.Item.id;
							int dragingItemQuantityAux = MenuManager.Instance.DraggingItem.Quantity;

							ItemStack aux = MenuManager.Instance.DraggingItem;

							// The slot's stack becomes the dragged one, and the previously dragged
							// stack is placed in this slot.
							MenuManager.Instance.SetDraggingItem(itemStack, transform);
							aux.transform.SetParent(transform, false);
							if (slotOrigin == SlotOrigin.Inventory || slotOrigin == SlotOrigin.Hotbar) {
								MenuManager.Instance.inventory.OnChangeInventory();
								MenuManager.Instance.inventory.OnItemRemoved(itemIDAux, itemQuantityAux);
								MenuManager.Instance.inventory.OnItemAdded(dragingItemIDAux, dragingItemQuantityAux);
							}
						} else {
							if (eventData.button == PointerEventData.InputButton.Right) {
								// Right-click into an empty slot puts a single new stack here,
								// made from the dragged item, and takes one from the dragged
								// stack.
								MenuManager.Instance.DraggingItem.Quantity--;
								ItemStack aux = MenuManager.Instance.inventory.CreateItemStack(MenuManager.Instance.DraggingItem.Item, transform);
								if (MenuManager.Instance.DraggingItem.Quantity == 0) MenuManager.Instance.SetDraggingItem(null);
								if (slotOrigin == SlotOrigin.Inventory || slotOrigin == SlotOrigin.Hotbar) {
									MenuManager.Instance.inventory.OnChangeInventory();
									MenuManager.Instance.inventory.OnItemAdded(aux.Item.id, aux.Quantity);
								}
							} else {
								ItemStack aux = MenuManager.Instance.DraggingItem;
								MenuManager.Instance.DraggingItem.transform.SetParent(transform, false);
								MenuManager.Instance.SetDraggingItem(null);
								if (slotOrigin == SlotOrigin.Inventory || slotOrigin == SlotOrigin.Hotbar) {
									MenuManager.Instance.inventory.OnChangeInventory();
									MenuManager.Instance.inventory.OnItemAdded(aux.Item.id, aux.Quantity);
								}
							}
						}
					}
				}
			} else {
				if (itemStack) {
					// Right-click on a stack of two or more splits it: Left Control takes 1,
					// otherwise half rounded down. For example, 7 becomes 4 left and 3 dragged.
					if (eventData.button == PointerEventData.InputButton.Right && itemStack.Quantity > 1) {
						int quantity;
						if (Input.GetKey(KeyCode.LeftControl)) {
							quantity = 1;
						} else {
							quantity = itemStack.Quantity / 2;
						}
						itemStack.Quantity -= quantity;
						MenuManager.Instance.SetDraggingItem(MenuManager.Instance.inventory.CreateItemStack(itemStack.Item, MenuManager.Instance.dragItemParent));
						MenuManager.Instance.DraggingItem.Quantity = quantity;
						if (slotOrigin == SlotOrigin.Inventory || slotOrigin == SlotOrigin.Hotbar) {
							MenuManager.Instance.inventory.OnChangeInventory();
							MenuManager.Instance.inventory.OnItemRemoved(MenuManager.Instance.DraggingItem.Item.id, MenuManager.Instance.DraggingItem.Quantity);
						}
					} else {
						// A stack above the item's max is split so at most one full stack is
						// dragged. For example, 150 with max 64 leaves 86 and drags 64.
						if (itemStack.Quantity > itemStack.Item.stack) {
							itemStack.Quantity -= itemStack.Item.stack;
							MenuManager.Instance.SetDraggingItem(MenuManager.Instance.inventory.CreateItemStack(itemStack.Item, MenuManager.Instance.dragItemParent));
							MenuManager.Instance.DraggingItem.Quantity = itemStack.Item.stack;
						} else {
							MenuManager.Instance.SetDraggingItem(itemStack, transform);
						}
						if (slotOrigin == SlotOrigin.Inventory || slotOrigin == SlotOrigin.Hotbar) {
							MenuManager.Instance.inventory.OnChangeInventory();
							MenuManager.Instance.inventory.OnItemRemoved(MenuManager.Instance.DraggingItem.Item.id, MenuManager.Instance.DraggingItem.Quantity);
						}
					}
				}
			}
		}
	}
}
