using System.IO;
using UnityEngine;

public static class ItemFactory {
	public static Item CreateFromID(int id) {
		// Id 0 means no item.
		if (id == 0) {
			return null;
		}
		return ItemDatabase.Instance.GetItem<Item>(id);
	}
	
	/// <summary>
	/// Create an item from the database based on his name.
	/// </summary>
	/// <param name="name">The name of the item that we want to find on the database</param>
	public static Item CreateFromName(string name) {
		return ItemDatabase.Instance.GetItem<Item>(name);
	}
	
	public static Item CreateFromItem(Item item) {
		// Returns the same instance; no copy is made.
		return item;
	}
	
	public static Item LoadFromStream(BinaryReader reader) {
		int id = reader.ReadUInt16 ();

		// The id is read first, and the database item then reads the rest. The base Item returns
		// the shared database instance itself.
		return ItemDatabase.Instance.GetItem<Item>(id).LoadFromStream(reader);	
	}	
}
