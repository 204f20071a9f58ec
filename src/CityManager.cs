/*
 * Keeps every city of the current save, loaded from and written to a cities.bin file in the save
 * folder. The object is created on first use and survives scene loads, saving every 30 seconds. On
 * entering the Menu scene it saves, unsubscribes and destroys itself, so the next access builds a
 * fresh one for whichever save is selected. A cached list of the current region's cities, rebuilt
 * on Region load and on every add or remove, serves the chunk lookups. The region name read from
 * PlayerPrefs has a leading '#' stripped before use.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public class CityManager : MonoBehaviour
{
    public List<City> Cities { get; } = new List<City>();
    string saveName;
    /// <summary>
    /// Holds only the cities of the current region. GetCity(Chunk) and HaveCityNearby search this
    /// list, while the name, nation and region queries search all cities.
    /// </summary>
    List<City> regionCities;

    #region Singleton

    private static CityManager instance;

    public static CityManager Instance {
        get {
            if (instance == null) {
                // The first access builds and loads everything: a persistent object, the save
                // name, the stored cities, the autosave loop and the scene hook. saveName must be
                // set here because Save builds its path from it.
                instance = new GameObject("CityManager").AddComponent<CityManager>();
                DontDestroyOnLoad(instance);
                instance.saveName = PlayerPrefs.GetString("saveName");
                instance.Load();
                instance.StartCoroutine(instance.ContinuousSave());
                SceneManager.sceneLoaded += instance.OnSceneLoaded;
            }
            return instance;
        }
    }

    void OnSceneLoaded(Scene scene, LoadSceneMode mode) {
        if (scene.name == "Menu") {
            Save();
            SceneManager.sceneLoaded -= OnSceneLoaded;
            // Clearing the static before Destroy lets the next Instance access create a new
            // manager instead of returning the destroyed one.
            instance = null;
            Destroy(gameObject);
        } else if (scene.name == "Region") {
            string region = PlayerPrefs.GetString("region");
            if (region.StartsWith("#")) {
                region = region.Substring(1);
            }
            UpdateRegionCities(region);
        }
    }

    #endregion

    /// <summary>
    /// Performs a linear search by exact, case-sensitive name. The first match wins, and null means
    /// none.
    /// </summary>
    public City GetCity(string cityName) {
        for (int i = 0; i < Cities.Count; i++) {
            if (cityName == Cities[i].cityName) {
                return Cities[i];
            }
        }
        return null;
    }

    public City GetCity(Chunk chunk, string regionName) {
        for (int i = 0; i < Cities.Count; i++) {
            if (Cities[i].regionName == regionName && Cities[i].chunks.Contains(chunk.ChunkId)) {
                return Cities[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Only finds cities in the cached current region. Cities with the same chunk id in other
    /// regions are ignored.
    /// </summary>
    public City GetCity(Chunk chunk) {
        for (int i = 0; i < regionCities.Count; i++) {
            if (regionCities[i].chunks.Contains(chunk.ChunkId)) {
                return regionCities[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Scans the 5×5 chunk window centred on the chunk, skipping border chunks at index 0 and the
    /// last row or column. For example, chunk (1,1) tests x and y from -1 to 3, but only 1 to 3 are
    /// checked.
    /// </summary>
    public bool HaveCityNearby(Chunk chunk) {
        ChunkID chunkId = chunk.ChunkId;
        for(int y = chunkId.y - 2; y <= chunkId.y + 2; y++) {
            for(int x = chunkId.x - 2; x <= chunkId.x + 2; x++) {
                if(x > 0 && x < Region.Instance.cWidth - 1 && y > 0 && y < Region.Instance.cHeight - 1) {
                    for (int i = 0; i < regionCities.Count; i++) {
                        if (regionCities[i].chunks.Contains(new ChunkID(x, y))) {
                            return true;
                        }
                    }
                }
            }
        }
        return false;
    }

    public City[] GetCitiesByNation(string nationName) {
        return Cities.FindAll(c =>
        {
            return c.nationName == nationName;
        }).ToArray();
    }

    public City[] GetCitiesByRegion(string regionName) {
        return Cities.FindAll(c =>
        {
            return c.regionName == regionName;
        }).ToArray();
    }

    /// <summary>
    /// The cache is refreshed before chunks are applied. This still works because the cache holds
    /// the same City object, so the chunks added next are seen through it when Region updates chunk
    /// ownership.
    /// </summary>
    public void AddCity(City city) {
        Cities.Add(city);
        UpdateRegionCities(Region.Instance.regionName);
        ApplyCityChunks(city);
        Region.Instance.UpdateChunkCity();
        Save();
    }

    public void RemoveCity(City city) {
        Cities.Remove(city);
        UpdateRegionCities(Region.Instance.regionName);
        Save();
    }

    /// <summary>
    /// Only level 1 cities claim chunks here. They claim the 5×5 block around their own chunk,
    /// minus the region border. For example, a city in chunk (10,4) adds x 8–12 and y 2–6, which is
    /// 25 ids. Other levels add nothing.
    /// </summary>
    void ApplyCityChunks(City city) {
        ChunkID chunkId = Region.Instance.GetChunkBlock(city.RegionPosition.x, city.RegionPosition.y).chunk.ChunkId;
        byte level = city.cityLevel;
        if (level == 1) {
            for (int y = chunkId.y - 2; y <= chunkId.y + 2; y++) {
                for (int x = chunkId.x - 2; x <= chunkId.x + 2; x++) {
                    if (x > 0 && x < Region.Instance.cWidth - 1 && y > 0 && y < Region.Instance.cHeight - 1) {
                        city.chunks.Add(new ChunkID(x, y));
                    }
                }
            }
        }
    }

    void UpdateRegionCities(string regionName) {
        regionCities = Cities.FindAll(c => c.regionName == regionName).ToList();
    }

    /// <summary>
    /// The body is empty. Reaching it through Instance is enough to trigger the lazy setup.
    /// </summary>
    public void Init(){}

    /// <summary>
    /// The file layout is an int format number, an int city count, and then each city's own
    /// serialized data. Load reads these fields in the same order.
    /// </summary>
    public void Save()
    {
        string path = LevelPrefs.SavePath;
        Directory.CreateDirectory(path + saveName);
        using (FileStream fs = File.Open(path + saveName + "/cities.bin", FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read))
        {
            using (BinaryWriter bw = new BinaryWriter(fs))
            {
                bw.Write(6); //City save version *** OBS: SEMPRE MUDAR AO ALTERAR O C√ďDIGO DE CIDADE ***
                bw.Write(Cities.Count);
                for (int i = 0; i < Cities.Count; i++) {
                    Cities[i].SaveToStream(bw);
                }
            }
        }
    }

    IEnumerator ContinuousSave() {
        var wait = new WaitForSeconds(30);
        while (true) {
            yield return wait;
            Save();
        }
    }

    /// <summary>
    /// Cities are appended to the existing list, so this runs once, when the manager is created.
    /// With no file, the list stays empty, but the region cache is still built.
    /// </summary>
    public void Load() {
        string name = PlayerPrefs.GetString("saveName");
        string path = LevelPrefs.SavePath + name + "/cities.bin";
        if (File.Exists(path)) {
            using (FileStream fs = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read)) {
                using (BinaryReader br = new BinaryReader(fs)) {
                    int version = br.ReadInt32();
                    int count = br.ReadInt32();
                    for (int i = 0; i < count; i++) {
                        Cities.Add(new City(br));
                    }
                }
            }
        }

        string regionName = PlayerPrefs.GetString("region");
        if (regionName.StartsWith("#")) {
            regionName = regionName.Substring(1);
        }
        UpdateRegionCities(regionName);
    }
}
