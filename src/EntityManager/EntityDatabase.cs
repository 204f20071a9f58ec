using System.Collections.Generic;
using UnityEngine;

namespace EntityManager
{
	[System.Serializable]
	public class EntityDatabase : ScriptableObject, ISerializationCallbackReceiver
	{
		[SerializeField, HideInInspector] private int lastID;

		public Dictionary<int, EntityData> entities = new Dictionary<int, EntityData>();

		/// <summary>
		/// Each access hits Resources.Load and, when nothing is found, returns a new unsaved
		/// instance, so cache the result rather than calling in a loop.
		/// </summary>
		public static EntityDatabase Instance
		{
			get
			{
				// In the editor, runs on every access and uses a project-relative path.
#if UNITY_EDITOR
				if (!System.IO.Directory.Exists("Assets/Resources/Database"))
					System.IO.Directory.CreateDirectory("Assets/Resources/Database");
#endif

				EntityDatabase database = (EntityDatabase)Resources.Load("Database/EntityDatabase", typeof(EntityDatabase));

				if (database == null)
					database = ScriptableObject.CreateInstance<EntityDatabase>();

				return database;
			}
		}

		/// <summary>
		/// Linear, case-insensitive scan; with duplicate names the first found in dictionary order
		/// wins, and null means no match.
		/// </summary>
		public EntityData Get(string name)
		{
			foreach (EntityData entity in entities.Values)
				if (entity.entityName.Equals(name, System.StringComparison.OrdinalIgnoreCase))
					return entity;

			return null;
		}

		/// <summary>
		/// Throws if the id is already present.
		/// </summary>
		public void Add(EntityData entity)
		{
			entities.Add(entity.id, entity);
		}

		/// <summary>
		/// Throws KeyNotFoundException for an unknown key.
		/// </summary>
		public void Delete(int key)
		{
			Delete(entities[key]);
		}

		public void Delete(EntityData entity)
		{
			entities.Remove(entity.id);
		}

		/// <summary>
		/// Ids only grow and are not reused after Delete; lastID is serialized so numbering
		/// survives reloads.
		/// </summary>
		public int GenerateID()
		{
			lastID++;

			return lastID;
		}

		/// <summary>
		/// Parallel key/value lists, since Unity cannot serialize a Dictionary.
		/// </summary>
		[SerializeField] private List<int> _keys = new List<int>();

		[SerializeField] private List<EntityData> _values = new List<EntityData>();

		public void OnBeforeSerialize()
		{
			_keys.Clear();
			_values.Clear();
			foreach(KeyValuePair<int, EntityData> pair in entities)
			{
				_keys.Add(pair.Key);
				_values.Add(pair.Value);
			}
		}

    public void OnAfterDeserialize()
    {
       	entities = new Dictionary<int, EntityData>();

       	// Pairs up to the shorter list, so a mismatched pair count drops the extras instead of
       	// throwing.
       	for(int i = 0; i != Mathf.Min(_keys.Count, _values.Count); i++)
          entities.Add(_keys[i], _values[i]);
    }
	}

}
