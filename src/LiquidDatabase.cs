using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Hashes by the enum's integer value, so dictionary lookups avoid the default comparer.
/// </summary>
public struct LiquidIDComparer : IEqualityComparer<LiquidID>
{
	public bool Equals(LiquidID l1, LiquidID l2)
	{
		return l1 == l2;
	}

	public int GetHashCode(LiquidID obj)
	{
		return (int)obj;
	}
}

/// <summary>
/// Holds the liquid table. Unity cannot serialize a Dictionary, so it is stored as parallel key and
/// value lists.
/// </summary>
public class LiquidDatabase : ScriptableObject, ISerializationCallbackReceiver
{
	public static LiquidDatabase liquidDatabase;

	public Dictionary<LiquidID, LiquidData> liquids = new Dictionary<LiquidID, LiquidData>(default(LiquidIDComparer));

	[SerializeField]
	private List<LiquidID> _keys = new List<LiquidID>();

	[SerializeField]
	private List<LiquidData> _values = new List<LiquidData>();

	/// <summary>
	/// Loaded from Resources on first use; if no asset is found, an empty instance is made in
	/// memory and never saved.
	/// </summary>
	public static LiquidDatabase Instance
	{
		get
		{
			if (liquidDatabase == null)
			{
#if UNITY_EDITOR
				if (!Directory.Exists("Assets/Resources/Database"))
				{
					Directory.CreateDirectory("Assets/Resources/Database");
				}
#endif
				liquidDatabase = (LiquidDatabase)Resources.Load("Database/LiquidDatabase", typeof(LiquidDatabase));
				if (!liquidDatabase)
				{
					liquidDatabase = CreateInstance<LiquidDatabase>();
				}
			}
			return liquidDatabase;
		}
	}

	public void Add(LiquidData liquid)
	{
		liquids.Add(liquid.id, liquid);
	}

	public void Delete(LiquidID id)
	{
		liquids.Remove(id);
	}

	public void OnBeforeSerialize()
	{
		// Rebuilt from the dictionary each time, so the two lists always match in length and
		// order.
		_keys.Clear();
		_values.Clear();
		foreach (KeyValuePair<LiquidID, LiquidData> liquid in liquids)
		{
			_keys.Add(liquid.Key);
			_values.Add(liquid.Value);
		}
	}

	public void OnAfterDeserialize()
	{
		liquids = new Dictionary<LiquidID, LiquidData>(default(LiquidIDComparer));
		// Pairs only up to the shorter list. A duplicate key makes Dictionary.Add throw.
		for (int i = 0; i != Mathf.Min(_keys.Count, _values.Count); i++)
		{
			liquids.Add(_keys[i], _values[i]);
		}
	}
}
