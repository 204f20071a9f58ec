/*
 * Holds a nation's name and city names and reads or writes them as a binary record; AddCity and
 * RemoveCity persist each change at once through NationManager.Instance.Save.
 */
using System.Collections.Generic;
using UnityEngine;

public class Nation {
    public string nationName;
    public List<string> cityNames = new List<string>();

    public Nation () { }

    public Nation (System.IO.BinaryReader reader) {
        LoadFromStream(reader);
    }

    public bool HaveCity (string cityName) {
        for (int i = 0; i < cityNames.Count; i++) {
            if (cityNames[i] == cityName)
                return true;
        }
        return false;
    }

    public int CityCount {
        get {
            return cityNames.Count;
        }
    }

    /// <summary>
    /// Duplicates are not checked, so adding a name twice stores it twice.
    /// </summary>
    public void AddCity(string cityName) {
        cityNames.Add(cityName);
        NationManager.Instance.Save();
    }

    public void RemoveCity(string cityName) {
        cityNames.Remove(cityName);
        NationManager.Instance.Save();
    }

    public void SaveToStream(System.IO.BinaryWriter writer) {
        writer.Write(nationName);
        writer.Write(cityNames.Count);
        for (int i = 0; i < cityNames.Count; i++) {
            writer.Write(cityNames[i]);
        }
    }

    /// <summary>
    /// Reads the layout SaveToStream writes (name, Int32 count, then that many strings) and appends
    /// to cityNames without clearing it first.
    /// </summary>
    public void LoadFromStream(System.IO.BinaryReader reader) {
        nationName = reader.ReadString();
        int citiesCount = reader.ReadInt32();

        for (int i = 0; i < citiesCount; i++) {
            cityNames.Add(reader.ReadString());
        }
    }
}
