using System.IO;
using UnityEngine;
using System.Collections.Generic;
using Facepunch.Steamworks;

/// <summary>
/// The base generic class for any Item (inheritance) within the game.
/// </summary>
[System.Serializable]
public class Item : ScriptableObject {

	//Enumerators
	/// <summary>
	/// Represents the item's rarity from 0 to 15
	/// </summary>
	public enum ItemRarity {
		/// <summary>
		/// Values step by five across the 0 to 15 range, so code reading the number sees only 0, 5,
		/// 10 or 15.
		/// </summary>
		Normal = 0,
		Uncommon = 5,
		Rare = 10,
		Legendary = 15,
	}

	public enum RenderType {
		Sprite = 0,
		Attachment = 5,
		GameObject = 10,
		None = 20
	}

	/// <summary>
	/// The item's default name
	/// </summary>
	public string itemName;
	public int id;

	
	/// <summary>
	/// The category for inventory purposes
	/// </summary>
	[SerializeField]
	protected Category category;

	/// <summary>
	/// The rarity
	/// </summary>
	[SerializeField]
	protected ItemRarity rarity;

	/// <summary>
	/// 48 x 48 sprite to represent the Item within the inventory
	/// </summary>
	public Sprite inventoryIcon;
	public Sprite dropIcon;

	/// <summary>
	/// The costume price within the game
	/// </summary>
	public int value = 0;
	public int stack = 999;

	public int craftQuantity = 1;
	/// <summary>
	/// Whether the item can be stacked within the game
	/// </summary>
	public bool stackable = false;

	/// <summary>
	/// Costume items description within the game
	/// </summary>
	public string description;

	public bool rotatePickup = false;

	public List<ItemQuantity> recipe = new List<ItemQuantity>();
	public List<Technology> requiredTech = new List<Technology>();
    public float craftTime = .5f;
	 public bool collectable;

	public bool dryable;
	public float dryTime;
	public Item onDryItem;

	public bool inDemo = false;
	public Age requiredAge;

	/// <summary>
	/// The item's inventory category.
	/// </summary>
	public virtual Category Category {
		get { return category; }
		set { category = value; }
	}

	public virtual ItemRarity Rarity {
		get { return rarity; }
		set { rarity = value; }
	}

	/// <summary>
	/// Save current Item to stream (Serialize data)
	/// </summary>
	/// <param name="writer">The stream to write data to</param>
	public virtual void SaveToStream(BinaryWriter writer) {
		// Overrides must keep writing the id first, because ItemFactory.LoadFromStream reads a
		// ushort id before passing the rest of the stream to the item. The cast keeps only the low
		// 16 bits of the id.
		writer.Write((ushort)id);
	}
	
	/// <summary>
	/// Loads data from stream (Deserialize data)
	/// </summary>
	/// <param name="reader">THe stream to read data from</param>	
	public virtual Item LoadFromStream(BinaryReader reader) {
		// The base format has nothing after the id, so this returns the instance itself rather
		// than a copy.
		return this;
	}


	/// <summary>
	/// Copies data to the new object
	/// </summary>
	public virtual Item Copy() {
		Item item = CreateInstance<Item>();
		CopyValues(item);
		return item;
	}

	/// <summary>
	/// For Override. Copies of the item's properties (copy constructor)
	/// </summary>
	protected virtual void CopyValues(Item item) {
		item.name = name;
		item.itemName = itemName;
		item.id = id;
		item.category = category;
		item.inventoryIcon = inventoryIcon;
		item.dropIcon = dropIcon;
		item.value = value;
		item.rarity = rarity;
		item.stackable = stackable;
		item.stack = stack;
		item.description = description;
		item.rotatePickup = rotatePickup;
		// The recipe and requiredTech lists are shared by reference, so changing a copy's recipe
		// also changes the source's.
		item.recipe = recipe;
		item.requiredTech = requiredTech;
		item.craftQuantity = craftQuantity;
		item.craftTime = craftTime;
		item.collectable = collectable;
		item.dryable = dryable;
		item.dryTime = dryTime;
		item.onDryItem = onDryItem;
		item.inDemo = inDemo;
		item.requiredAge = requiredAge;
	}

	/// <summary>
	/// Used to initialize the values of an Item that are not applicable to the scriptable object model
	/// </summary>
	public virtual void Init() {
		
	}

	/// <summary>
	/// Used to know if it's the same ID
	/// </summary>
	/// <param name="i1"> they will be compared if they are the same or not </param>
	public static bool operator == (Item i1, Item i2) {
		
		// Equality compares ids only, so a Copy and its source are equal. ReferenceEquals is used
		// so these checks don't call this operator again.
		if (System.Object.ReferenceEquals(i1, null) && System.Object.ReferenceEquals(i2, null))  {
			return true;
		}
		
		//one of them is null
		if (System.Object.ReferenceEquals(i1, null) || System.Object.ReferenceEquals(i2, null)) {
			return false;
		}
		
		//CASE: none of them are null
		//take note of the two 
		if (i1.id == i2.id) {
			return true;
		}
		
		//The other cases is that they are not equal
		return false;
	}
	
	/// <summary>
	/// Used to know if it's not the same ID
	/// </summary>
	/// <param name="i1">They will be compared if they are not the same or not</param>
	public static bool operator != (Item i1, Item i2) {
		return !(i1 == i2);
	}
	
	/// <summary>
	/// Compare an equality in both items
	/// </summary>
	public override bool Equals (object o) {
		// Matches == for non-null items: any two Items with the same id are equal, whatever their
		// subclass.
		if (o is Item && ((o as Item).id == this.id)) {
			return true;
		}
	
		//CASE: neither of both where type 
		return false;
	}
	
	/// <summary>
	/// This is the ID of the Item, so the hashcode returns the same.
	/// </summary>
	public override  int GetHashCode () {
		// The hash follows id, so items used as dictionary keys agree with Equals.
		return this.id.GetHashCode ();
	}
}
