/*
 * Base class for item buttons: SetItem stores the item, shows its inventory icon, and sets the
 * tooltip key to the item name plus " Name". It marks Quest items with extra text and clears that
 * text for all others.
 */
using RiseUtils;
using UnityEngine;
using UnityEngine.UI;

namespace RiseUtils {
	public abstract class ItemPick : MonoBehaviour {
		public TooltipCaller tooltip;
		public Image icon;

		public bool lastUsedFlag = false;

		private Item item;
		public Item Item { get { return item; } }

		public void SetItem(int id) {
			SetItem(ItemDatabase.Instance.GetItem(id));
		}

		public virtual void SetItem(Item item) {
			this.item = item;
			icon.sprite = item.inventoryIcon;
			tooltip.langCode = item.itemName + " Name";

			if(item.Category == Category.Quest) {
				tooltip.extra = "- Quest";
			}
			else {
				tooltip.extra = "";
			}
		}

		public abstract void PickItem();
	}
}
