using UnityEngine;

using System.Collections.Generic;

[System.Serializable]
public class Placeholder : Item {
	/// <summary>
	/// Copies get their own list of these items; the Item objects inside are shared.
	/// </summary>
	public List<Item> items = new List<Item>();

	/// <summary>
	/// Copies data to the new object
	/// </summary>
	public override Item Copy() {
		Item item = CreateInstance<Placeholder>();
		CopyValues(item);
		return item;
	}

	/// <summary>
	/// For Override. Copies of the item's properties (copy constructor)
	/// </summary>
	protected override void CopyValues(Item item) {
		base.CopyValues(item);
		
		(item as Placeholder).items = new List<Item>(items);
	}
}
