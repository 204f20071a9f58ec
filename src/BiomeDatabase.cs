using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class BiomeDatabase : ScriptableObject, ISerializationCallbackReceiver {
    public static BiomeDatabase biomeDatabase;
    public static BiomeDatabase Instance {
        get {
            // Loaded once from Resources and cached; when no asset exists, an empty, unsaved
            // instance is created.
            if (biomeDatabase == null) {
                // Creates the folder under the project path, which matters only when running in
                // the editor.
#if UNITY_EDITOR
                if (!Directory.Exists("Assets/Resources/Database")) {
                    Directory.CreateDirectory("Assets/Resources/Database");
                }
#endif
                biomeDatabase = (BiomeDatabase)Resources.Load("Database/BiomeDatabase", typeof(BiomeDatabase));
                if (biomeDatabase == null) {
                    biomeDatabase = CreateInstance<BiomeDatabase>();
                }
            }
            return biomeDatabase;
        }
    }

    public Dictionary<BiomeID, BiomeData> biomes = new Dictionary<BiomeID, BiomeData>();

    /// <summary>
    /// Dictionary.Add throws when a biome with the same id is already present.
    /// </summary>
    public void Add(BiomeData biome) {
        biomes.Add(biome.id, biome);
    }

    public void Delete(BiomeID id) {
        biomes.Remove(id);
    }


    /// <summary>
    /// Unity cannot serialize a Dictionary, so keys and values are stored as two parallel lists.
    /// </summary>
    [SerializeField]
    private List<BiomeID> _keys = new List<BiomeID>();
    [SerializeField]
    private List<BiomeData> _values = new List<BiomeData>();

    public void OnBeforeSerialize() {
        _keys.Clear();
        _values.Clear();

        foreach (var kvp in biomes) {
            _keys.Add(kvp.Key);
            _values.Add(kvp.Value);
        }
    }

    public void OnAfterDeserialize() {
        biomes = new Dictionary<BiomeID, BiomeData>();

        // Only as many pairs as the shorter list are rebuilt; a duplicate key throws on Add.
        for (int i = 0; i != Mathf.Min(_keys.Count, _values.Count); i++) {
            biomes.Add(_keys[i], _values[i]);
        }
    }
}
