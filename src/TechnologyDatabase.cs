using System.Collections.Generic;
using System.IO;
using UnityEngine;

[System.Serializable]
public class TechnologyDatabase : ScriptableObject, ISerializationCallbackReceiver
{
	public Dictionary<int, Technology> technologies = new Dictionary<int, Technology>();

	[SerializeField]
	private List<int> _keys = new List<int>();
	[SerializeField]
	private List<Technology> _values = new List<Technology>();

	[SerializeField][HideInInspector]
	private int lastID;

	public static TechnologyDatabase Instance
	{
		get
		{
			// In the editor, makes sure the folder exists; when no asset loads, an unsaved empty
			// database is returned.
#if UNITY_EDITOR
			Directory.CreateDirectory("Assets/Resources/Database");
#endif
			TechnologyDatabase result = (TechnologyDatabase)Resources.Load("Database/TechnologyDatabase", typeof(TechnologyDatabase));
			if (result == null)
				result = CreateInstance<TechnologyDatabase>();
			return result;
		}
	}

	public Technology Get(int id)
	{
		Technology result = null;
		technologies.TryGetValue(id, out result);
		return result;
	}

	/// <summary>
	/// Compares against the asset's object name, not techName, ignoring case; returns the first
	/// match or null.
	/// </summary>
	public Technology Get(string name)
	{
		foreach (KeyValuePair<int, Technology> pair in technologies)
		{
			if (pair.Value.name.Equals(name, System.StringComparison.OrdinalIgnoreCase))
				return pair.Value;
		}
		return null;
	}

	public void Add(Technology technology)
	{
		// Throws when the id is already present.
		technologies.Add(technology.id, technology);
	}

	public void Delete(int key)
	{
		// Throws when the key is missing.
		Delete(technologies[key]);
	}

	public void Delete(Technology technology)
	{
		technologies.Remove(technology.id);
	}

	/// <summary>
	/// IDs start at 1 and only increase; lastID is serialised, so deleted IDs are never handed out
	/// again.
	/// </summary>
	public int GenerateID()
	{
		lastID += 1;
		return lastID;
	}

	public void OnBeforeSerialize()
	{
		_keys.Clear();
		_values.Clear();

		foreach (KeyValuePair<int, Technology> pair in technologies)
		{
			_keys.Add(pair.Key);
			_values.Add(pair.Value);
		}
	}

	public void OnAfterDeserialize()
	{
		technologies = new Dictionary<int, Technology>();

		// Stops at the shorter list, so an unmatched trailing key or value is dropped; a duplicate
		// key throws.
		for (int i = 0; i != Mathf.Min(_keys.Count, _values.Count); i++)
		{
			technologies.Add(_keys[i], _values[i]);
		}
	}
}
