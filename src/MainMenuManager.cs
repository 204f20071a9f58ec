using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.AccessControl;
using RiseUtils;
using UnityEngine;
using UnityEngine.SceneManagement;

public class MainMenuManager : MonoBehaviour {

	public string initialRegion;
	public string startID;

	public MenuOption menuOption;
	public MainMenuBack back;
	public CharCreation charCreation;
	public Options options;
	public Controls controls;

	public SaveList singlePlayerSaveList;
	public SaveList multiplayerSaveList;

	public ScreenFade screenFade;

	Menu currentMenu;
	public Menu CurrentMenu {
		get {
			return currentMenu;
		}
		set {
			currentMenu = value;
		}
	}

	List<IDefaultValue> defaults = new List<IDefaultValue>();

	// Singleton instance
	private static MainMenuManager instance;

	// Use this for initialization
	void Start() {
		// This fades in from the cover left by the previous scene. DoLoadGame fades back in before
		// leaving.
		screenFade.FadeOut();

		Cursor.visible = true;

		// Find InputManager
		if (FindObjectOfType<InputManager>() == null) {
			GameObject i = new GameObject("InputManager");
			i.AddComponent<InputManager>();
		}
	}

	public void ShowMainMenu() {
		switch (currentMenu) {
		case Menu.SinglePlayerSaves:
			singlePlayerSaveList.Hide();
			break;
		case Menu.Options:
			options.Hide();
			break;
		}

		menuOption.Intro();

		CurrentMenu = Menu.MainMenu;
	}

	public void ShowSinglePlayerSaves() {
		switch (currentMenu) {
		case Menu.MainMenu:
			menuOption.Out();
			break;
		case Menu.CharCreation:
			charCreation.Hide();
			break;
		}

		// This runs in every case, so coming from MainMenu calls Out twice.
		menuOption.Out();

		singlePlayerSaveList.Show();
		back.ShowBack(Menu.MainMenu);
		CurrentMenu = Menu.SinglePlayerSaves;
	}

	public void ShowCharCreation() {
		switch (currentMenu) {
		case Menu.SinglePlayerSaves:
			singlePlayerSaveList.Hide();
			break;
		}

		charCreation.Show();
		back.ShowBack(Menu.SinglePlayerSaves);
		CurrentMenu = Menu.CharCreation;
	}

	public void ShowOptions() {
		switch (currentMenu) {
		case Menu.MainMenu:
			menuOption.Out();
			break;
		case Menu.Controls:
			controls.Hide();
			break;
		}

		options.Show();
		back.ShowBack(Menu.MainMenu);
		CurrentMenu = Menu.Options;
	}

	public void ShowControls() {
		options.Hide();
		controls.Show();
		back.ShowBack(Menu.Options);
		// This writes the field directly; the property setter does the same.
		currentMenu = Menu.Controls;
	}

	public void SaveCharAndLoadGame() {
		// Names shorter than three characters after trimming get a popup instead of a save.
		if (charCreation.CharName != null && charCreation.CharName.Trim().Length >= 3) {
			string saveName = SaveChar();
			LoadGame(saveName, initialRegion);
		} else {
			Confirmation.Instance.PopupOk(null, LanguageManager.Instance.GetString("ui.MinName"));
		}
	}

	public void LoadGame(string saveName, string region) {
		AudioManager.Instance.MusicFadeOut(2f);
		StartCoroutine(DoLoadGame(saveName, region));
	}

	IEnumerator DoLoadGame(string saveName, string region) {
		switch (currentMenu) {
		case Menu.SinglePlayerSaves:
			singlePlayerSaveList.Hide();
			break;
		case Menu.CharCreation:
			charCreation.Hide();
			break;
		}
		back.Hide();
		screenFade.FadeIn();
		// The wait lets the fade cover the screen before the scene switches.
		yield return new WaitForSeconds(0.5f);
		// This clears the singleton early so nothing reaches this menu while the scene is being
		// unloaded.
		instance = null;
		// The loaded scene reads these two PlayerPrefs keys to know which save and region to open.
		PlayerPrefs.SetString("saveName", saveName);
		PlayerPrefs.SetString("region", region);
		if (region == "WorldMap") {
			SceneManager.LoadScene("WorldMap");
		} else {
			// A region starting with "#" loads directly only if its .rf file exists in the save.
			// Otherwise it goes to RegionGenerator first. Regions without "#" always load Region.
			if (!region.StartsWith("#") || File.Exists(LevelPrefs.SavePath + saveName + "/Regions/" + region.Substring(1) + ".rf")) {
				SceneManager.LoadScene("Region");
			} else {
				SceneManager.LoadScene("RegionGenerator");
			}
		}
	}

	public string SaveChar() {
		string savePath = LevelPrefs.SavePath;
		string selectedName = charCreation.CharName.Trim();
		string charName = selectedName;
		int i = 1;
		// This picks a unique folder. For example, "Bob" becomes "Bob1", then "Bob2", and so on.
		// The name stored in the file stays the trimmed name without the suffix.
		if (Directory.Exists(savePath + charName)) {
			while (Directory.Exists(savePath + selectedName + i)) {
				i++;
			}
			charName = selectedName + i;
		}
		// Access-control types are Windows-specific, and this call throws where they are
		// unsupported.
		DirectorySecurity security = new DirectorySecurity();
		security.AddAccessRule(new FileSystemAccessRule("Everyone", FileSystemRights.FullControl, AccessControlType.Allow));
		Directory.CreateDirectory(savePath + charName, security);
		// This layout must match the player loader exactly, including the version number 6 written
		// first. Any added or reordered field needs a new version.
		using (FileStream fs = File.Open(savePath + charName + "/playerData.bin", FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None))
		using (BinaryWriter w = new BinaryWriter(fs)) {
			// Save format version
			w.Write(6);
			// Save if in prefab mode
			w.Write(false);
			// Save player gender
			w.Write((byte) charCreation.genderSelect.CurrentGender);
			// Save player region
			w.Write(initialRegion);
			// Save player position starting ID (instead of x and y)
			w.Write(startID);
			// Save current health
			w.Write(0.0f);
			// Save current hunger
			w.Write(0.0f);

			// Set stream position to 128 bytes, leaving 128 bytes for future Player variables
			fs.Position = 128;

			// Save that the player has customized their appearance on character creation
			w.Write(true);
			// Save player name
			w.Write(selectedName);
			// Save player title
			w.Write("");
			// Save player job
			w.Write((byte) 0);
			// Save player class
			w.Write("");
			// Save player money
			w.Write(0.0);
			// Save player skin color
			w.Write((byte) charCreation.SelectedSkinColor);
			// Save player face
			w.Write(charCreation.SelectedFace);
			// Save player hair
			w.Write(charCreation.SelectedHair);
			// Save player hair color
			w.Write((byte) charCreation.SelectedHairColor);
			// The facial hair fields exist only for male characters, so the reader must branch on
			// the gender written at the top.
			if (charCreation.genderSelect.CurrentGender == Gender.Male) {
				// Save player facial hair
				w.Write(charCreation.SelectedFacialHair);
				// Save player facial hair color
				w.Write((byte) charCreation.SelectedFacialHairColor);
			}

			// Default inventory, the save is virtual
			Inventory.SaveDefaultInventory(w);

			// Save player current stamina
			w.Write(180);
			// Save player max health
			w.Write(100);
			// Save player max hunger
			w.Write(100);
			// Save player max stamina
			w.Write(80);
			// Save player stamina entry drain
			w.Write(24f);
			// Save player stats points
			w.Write((byte) 0);
			// Save player tool size
			w.Write(0);

			// Save player cover
			w.Write("");
			// Save player region
			w.Write(initialRegion);
			// Save player position starting ID (instead of x and y)
			w.Write(startID);

			// Save that player's not dead
			w.Write(false);
			// Save that player's not PK
			w.Write(false);
			// Save player's local kills
			w.Write(0);
			// Save player's local pvp kills
			w.Write(0);
			// Save player's local pvp deaths
			w.Write(0);
			// Save player's pvp kills
			w.Write(0);
			// Save player's pvp deaths
			w.Write(0);
			// Save player's pk kills
			w.Write(0);
			// Save player's pk deaths
			w.Write(0);
			// Save player's monster kills
			w.Write(0);
		}

		// This returns the folder name, which may carry a numeric suffix and is used as the save
		// name.
		return charName;
	}

	public void RegisterDefault(IDefaultValue dv) {
		defaults.Add(dv);
	}

	public void SetDefaults() {
		for (int i = 0; i < defaults.Count; i++) {
			defaults[i].SetDefault();
		}
	}

	public void Quit() {
		Application.Quit();
	}

	// Gets the singleton instance
	public static MainMenuManager Instance {
		get {
			return instance;
		}
	}

	/// <summary>
	/// Awake assigns the instance before any Start, and OnDestroy clears it, so Instance is null
	/// outside the menu scene.
	/// </summary>
	void Awake() {
		instance = this;
	}

	public void OnDestroy() {
		instance = null;
	}
}
