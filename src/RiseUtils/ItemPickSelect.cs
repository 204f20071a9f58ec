/*
 * Picking passes the stored item to the Select method of the SelectItem singleton.
 */
using RiseUtils;
using UnityEngine;
using UnityEngine.UI;

namespace RiseUtils {
	public class ItemPickSelect : ItemPick {
		public override void PickItem() {
			SelectItem.Instance.Select(Item);
		}
	}
}
