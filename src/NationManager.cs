/*
 * Keeps the list of nations for the current save, loading it from a binary file on first access.
 * It writes the list back whenever a nation is added and again when the Menu scene loads. The
 * singleton is created lazily by Instance and survives scene changes. After that final save it
 * tears itself down, so the next access rebuilds it from disk.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class NationManager : MonoBehaviour {
	private string saveName;

	public List<Nation> nations = new List<Nation>();

	/// <summary>
	/// Linear search by exact name; returns the first match, or null when there is none.
	/// </summary>
	public Nation GetNation(string nationName) {
		for (int i = 0; i < nations.Count; i++) {
			if (nationName == nations[i].nationName) {
				return nations[i];
			}
		}

		return null;
	}

	/// <summary>
	/// Matches on the city's nationName, with the same first-match-or-null result.
	/// </summary>
	public Nation GetNation(City city) {
		for (int i = 0; i < nations.Count; i++) {
			if (city.nationName == nations[i].nationName) {
				return nations[i];
			}
		}

		return null;
	}

	public void AddNation(Nation nation) {
		nations.Add(nation);

		Save();
	}

	public void Init() {

	}

	/// <summary>
	/// File layout: an int format number (6), the nation count, then each nation's own serialized
	/// data in list order; Load reads back the same sequence.
	/// </summary>
	public void Save() {
		using (FileStream fileStream = System.IO.File.Open(LevelPrefs.SavePath + saveName + "/nations.bin", System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.ReadWrite, System.IO.FileShare.Read)) {
			using (BinaryWriter writer = new BinaryWriter(fileStream)) {
				writer.Write(6);

				writer.Write(nations.Count);

				for (int i = 0; i < nations.Count; i++) {
					nations[i].SaveToStream(writer);
				}
			}
		}
	}

	public void Load() {
		// The save name is read from PlayerPrefs here, while Save uses the copy stored on the
		// instance when it was created.
		string saveNameActual = PlayerPrefs.GetString("saveName");

		if (System.IO.File.Exists(LevelPrefs.SavePath + saveNameActual + "/nations.bin")) {
			using (FileStream fileStream = System.IO.File.Open(LevelPrefs.SavePath + saveNameActual + "/nations.bin", System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read)) {
				using (BinaryReader reader = new BinaryReader(fileStream)) {
					int version = reader.ReadInt32();

					int nationsAmount = reader.ReadInt32();
					for (int i = 0; i < nationsAmount; i++) {
						nations.Add(new Nation(reader));
					}
				}
			}
		}
	}

	private static NationManager instance;

	public static NationManager Instance {
		get {
			if (instance == null) {
				instance = new GameObject("NationManager").AddComponent<NationManager>();
				DontDestroyOnLoad(instance);
				instance.saveName = PlayerPrefs.GetString("saveName");
				instance.Load();
				UnityEngine.SceneManagement.SceneManager.sceneLoaded += instance.OnSceneLoaded;
			}
			return instance;
		}
	}

	void OnSceneLoaded(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode arg1) {
		// Leaving for the menu saves, unsubscribes and clears the static reference before
		// destroying, so a later access builds a fresh instance.
		if(scene.name == "Menu") {
			Save();
			UnityEngine.SceneManagement.SceneManager.sceneLoaded -= OnSceneLoaded;
			instance = null;
			Destroy(gameObject);
		}
	}
}
