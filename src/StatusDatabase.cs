using UnityEngine;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// This class represents a status effect database for the game
/// </summary>
public class StatusDatabase : ScriptableObject, ISerializationCallbackReceiver {

	public static StatusDatabase statusDatabase;

	/// <summary>
	/// A dictionary that represents all status effects based on an ID
	/// </summary>
	public Dictionary<StatusEffectID, StatusEffect> statusEffects = new Dictionary<StatusEffectID, StatusEffect>();
	
	
	//Serialization Process work around due to problems with de *.asset (ScriptableObject class file)
	[SerializeField]
	private List<StatusEffectID> _keys = new List<StatusEffectID>();
	[SerializeField]
	private List<StatusEffect> _values = new List<StatusEffect>();


	public static StatusDatabase Instance {
		get {
			if (StatusDatabase.statusDatabase == null) {
				// In the editor, makes sure the folder exists before loading. If no asset is found,
				// an empty in-memory database is used.
#if UNITY_EDITOR
				if (!Directory.Exists("Assets/Resources/Database")) {
					Directory.CreateDirectory("Assets/Resources/Database");
				}
#endif
				StatusDatabase.statusDatabase = (StatusDatabase)Resources.Load("Database/StatusDatabase",typeof (StatusDatabase));
				if (StatusDatabase.statusDatabase == null) {
					StatusDatabase.statusDatabase = CreateInstance<StatusDatabase>();
				}
			}
			return StatusDatabase.statusDatabase;
		}
	}
		
	public void Add (StatusEffect status) {
		// Add throws if the id is already present; Delete on a missing id does nothing.
		statusEffects.Add(status.id, status);
	}
	
	public void Delete(StatusEffectID id) {
		statusEffects.Remove(id);
	}
	
	/// <summary>
	/// Used to Serialize data process
	/// </summary>
	public void OnBeforeSerialize () {
		_keys.Clear();
		_values.Clear();
		foreach(var kvp in statusEffects)
		{
			// Keys are taken from the dictionary key, while Add uses the effect's own id.
			this._keys.Add(kvp.Key);
			this._values.Add(kvp.Value);
		}			
	}

	/// <summary>
	/// Used to deserialize process
	/// </summary>
	public void OnAfterDeserialize() {
		statusEffects = new Dictionary<StatusEffectID, StatusEffect> ();
		// Pairs entries only up to the shorter list. A duplicate key would throw here.
		for(int i = 0; i != Mathf.Min(this._keys.Count, this._values.Count); i++) {
			statusEffects.Add(_keys[i], _values[i]);
		}
    }
}
