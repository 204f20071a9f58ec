using System.IO;
using System;

/// <summary>
/// This class is created to show probability of change to get a different quantity from an Item
/// </summary>
[System.Serializable]
public class ItemContainer {
	public Item item;
	public ushort min;
	public ushort max;
	public float chance;
	
	public ItemContainer (Item item, ushort min, ushort max, float chance) {
		this.item = item;
		this.min = min;
		this.max = max;
		this.chance = chance;
	}
	
	public void SaveToStream(BinaryWriter writer) {
		// A null item is written as id 0.
		writer.Write((ushort)(item != null ? item.id : 0));
		writer.Write(min);
		writer.Write(max);		
		writer.Write(chance);	
	}
	
	public static ItemContainer LoadFromStream(BinaryReader reader) {
		// Reads in the same order SaveToStream writes: id, min, max, chance.
		int id = reader.ReadUInt16 ();
		
		return new ItemContainer(
			ItemDatabase.Instance.GetItem(id),
			reader.ReadUInt16(),
			reader.ReadUInt16(),
			reader.ReadSingle () 
			);
	}
	
	/// <summary>
	/// This method is to randomly select the quantity and Item.
	/// </summary>
	/// <param name="rnd">If null, a random number will be applied by the class</param>
	public ItemQuantity Generate(Random rnd) {
		// A failed roll still returns the item with quantity 0, not null.
		if (Utils.Random01(rnd) < this.chance) {
			// The upper bound is passed as max + 1 so that max itself can be drawn when
			// RandomRange excludes its upper bound.
			return new ItemQuantity(this.item, Utils.RandomRange((int)min,max + 1,rnd));
		} else {
			return new ItemQuantity(this.item,0);
		}
	}
}
