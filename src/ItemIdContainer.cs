using System.IO;
using System;

/// <summary>
/// This class is created to show probability of change to get a different quantity from an Item
/// </summary>
[System.Serializable]
public struct ItemIdContainer {
	public int id;
	public int min;
	public int max;
	public float chance;
	
	public ItemIdContainer (int id, int min, int max, float chance) {
		this.id = id;
		this.min = min;
		this.max = max;
		this.chance = chance;
	}
	
	public void SaveToStream(BinaryWriter writer) {
		writer.Write((ushort)id);
		// min and max are narrowed to ushort, so they read back in the range 0 to 65535.
		writer.Write((ushort)min);
		writer.Write((ushort)max);		
		writer.Write(chance);	
	}
	
	public static ItemIdContainer LoadFromStream(BinaryReader reader) {
		return new ItemIdContainer(
			reader.ReadUInt16 (),
			reader.ReadUInt16(),
			reader.ReadUInt16(),
			reader.ReadSingle () 
			);
	}
	
	/// <summary>
	/// This method is to randomly select the quantity and Item.
	/// </summary>
	/// <param name="rnd">If null, a random number will be applied by the class</param>
	public ItemIdQuantity Generate(Random rnd) {
		// If max is below min, the range collapses to min: min 4, max 2 always gives 4.
		int maximum = max;
		if (max < min) {
			maximum = min;
		}

		if (Utils.Random01(rnd) < this.chance) {
			return new ItemIdQuantity(this.id, Utils.RandomRange(min,maximum + 1,rnd));
		} else {
			// A failed roll still returns the id, with quantity 0.
			return new ItemIdQuantity(this.id,0);
		}
	}
}
