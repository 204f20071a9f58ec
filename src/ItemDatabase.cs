using UnityEngine;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// This class represents an Item database for the game
/// </summary>
[System.Serializable]
public class ItemDatabase : ScriptableObject, ISerializationCallbackReceiver {

	/// <summary>
	/// Backing field for Instance.
	/// </summary>
	public static ItemDatabase itemDatabase;

    public Item GetItem(int key)
    {
        return GetItem<Item>(key);
    }

    public Item GetItem(string name)
    {
        return GetItem<Item>(name);
    }

    public T GetItem<T>(int key) where T : Item
	{
		Item item = null;
		if (items.TryGetValue(key, out item)) {
			// Returns null when the stored item is not a T, the same as for a missing key.
			return item as T;
		} else {
			return null;
		}
	}


    public T GetItem<T>(string name) where T : Item
	{
		// Name lookup is a linear, case-insensitive scan. If several items share a name, the first
		// one in dictionary order wins.
		foreach (var item in items) {
			if (item.Value.itemName.Equals(name,System.StringComparison.OrdinalIgnoreCase)) {
				return item.Value as T;
			}
		}
		
		return null;
	}
	public BlockMask shadowMask;

	/// <summary>
	/// A dictionary that represents all items based on an ID
	/// </summary>
	/// <param name="string">Item ID</param>
	/// <param name="Item"> Item </param>
	public Dictionary<int, Item> items = new Dictionary<int, Item>();
	
	
	//Serialization Process work around due to problems with de *.asset (ScriptableObject class file)
	[SerializeField][HideInInspector]
	private int lastID; 

	[SerializeField]
	private List<int> _keys = new List<int>();
	[SerializeField]
	private List<Item> _values = new List<Item>();


	public static ItemDatabase Instance {
		get {
			if (ItemDatabase.itemDatabase == null) {
				// In the editor, makes sure the folder exists before loading. If no asset is found,
				// an empty in-memory database is used.
#if UNITY_EDITOR
				if (!Directory.Exists("Assets/Resources/Database")) {
					Directory.CreateDirectory("Assets/Resources/Database");
				}
#endif
				ItemDatabase.itemDatabase = (ItemDatabase)Resources.Load("Database/ItemDatabase",typeof (ItemDatabase));
				if (ItemDatabase.itemDatabase == null) {
					ItemDatabase.itemDatabase = CreateInstance<ItemDatabase>();
				}
			}
			return ItemDatabase.itemDatabase;
		}
	}
		
	public void Add (Item item) {
		// Dictionary.Add throws on a duplicate id.
		items.Add(item.id, item);
	}
	
	public void Delete(int key) {
		// The indexer throws for an unknown key.
		this.Delete(items[key]);
	}
	
	public void Delete(Item item) {
		items.Remove(item.id);		
	}
	
	/// <summary>
	/// Generated ids start at 5000 and rise by one; lastID 0 gives 5000, then 5001. Because lastID
	/// is serialized, the sequence continues after the asset reloads.
	/// </summary>
	public int GenerateID() {
		if (lastID < 5000) {
			lastID = 5000;
		} else {
			lastID += 1;
		}
		return lastID;
	}	
	
	/// <summary>
	/// Used to Serialize data process
	/// </summary>
	public void OnBeforeSerialize () {
		_keys.Clear();
		_values.Clear();
		foreach(var kvp in items)
		{
			// Each key is taken from the item's own id, not from the dictionary key.
			this._keys.Add(kvp.Value.id);
			this._values.Add(kvp.Value);
		}			
	}

	/// <summary>
	/// Used to deserialize process
	/// </summary>
	public void OnAfterDeserialize() {
		items = new Dictionary<int, Item> ();
		// Pairs entries only up to the shorter list. A duplicate key would throw here.
		for(int i = 0; i != Mathf.Min(this._keys.Count, this._values.Count); i++) {
			items.Add(_keys[i], _values[i]);
		}
    }
}
