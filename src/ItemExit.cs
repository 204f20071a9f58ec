/*
 * Turns a world item into an exit that moves the player to another region or scene. Awake finds
 * the owning WorldItem, and Start turns the trigger collider back on. In the map editor, Start
 * also records the exit's position in MapEditorManager's table instead of handling the player.
 * When the player enters the trigger, a coroutine starts that waits for the Up key, then checks
 * the locked and permission flags before saving and leaving. Leaving the trigger stops that
 * coroutine. The stream methods persist the exit's target and its flags.
 */
using System.Collections;
using System.IO;

using UnityEngine;
using UnityEngine.SceneManagement;

using MapEditor;


public class ItemExit : MonoBehaviour, ICustomData, IInspectable, IPermission, ILocked {
	public string Title {
		get { return worldItem.misc.itemName; }
	}
	public bool permission = true;
	public bool Permission {
		set {
			permission = value;

			// With no map loaded, the change is saved by marking the chunk. Otherwise it is
			// recorded through SaveInMapChanges.
			if (Region.Instance.map == null) {
				worldItem.chunk.MarkToSave();
				return;
			}

			worldItem.SaveInMapChanges();
		}
		get { return permission; }
	}

	public bool locked;
	public bool Locked {
		set {
			locked = value;

			// Follows the same saving rule as Permission.
			if (Region.Instance.map == null) {
				worldItem.chunk.MarkToSave();
				return;
			}

			worldItem.SaveInMapChanges();
		}
		get { return locked; }
	}

	public string ID;
	public string scene;
	public string startID;

	public Collider2D col;


	const string l_isPlayer = "isPlayer";

	WorldItem worldItem;
	/// <summary>
	/// Set only in Start. Once set, it turns off both trigger handlers.
	/// </summary>
	bool isMapEditor = false;

	
	void Awake() {
		worldItem = GetComponentInParent<WorldItem>();

		// The collider stays off until Start, so no trigger event arrives before isMapEditor is
		// decided.
		col.enabled = false;
	}

	void Start() {
		col.enabled = true;

		if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.MapEditor) {
			isMapEditor = true;
			// The key uses planet coordinates, but the stored position is relative to the map
			// origin: an item at (105, 40) with origin (100, 30) stores (5, 10).
			Vector2i itemPos = Region.Instance.GetPlanetPosition(worldItem.chunk, worldItem.x, worldItem.y);
			int itemKey = Region.Instance.map.PlanetCoordToMapKey(itemPos);
			Vector2i origin = Region.Instance.map.origin;

			// An existing entry is overwritten, so registering the same key twice does not throw.
			if (MapEditorManager.Instance.itemExitPositions.ContainsKey(itemKey)) {
				MapEditorManager.Instance.itemExitPositions[itemKey] = new StartPos(ID, itemPos.x - origin.x, itemPos.y - origin.y);
			} else {
				MapEditorManager.Instance.itemExitPositions.Add(itemKey, new StartPos(ID, itemPos.x - origin.x, itemPos.y - origin.y));
			}
		}
	}

	void OnDestroy() {
		// Checks the active scene name rather than SceneDefinitions, then drops this exit's entry
		// from the table.
		if (SceneManager.GetActiveScene().name == "MapEditor") {
			int itemKey = Region.Instance.map.PlanetCoordToMapKey(Region.Instance.GetPlanetPosition(worldItem.chunk, worldItem.x, worldItem.y));
			MapEditorManager.Instance.itemExitPositions.Remove(itemKey);
		}
	}

	void OnTriggerEnter2D(Collider2D other) {
		if (!isMapEditor && worldItem.allowInteraction) {
			if (other.CompareTag(l_isPlayer)) { 
				GameManager.Instance.player.UpToEnter(true);
				// Stopping first keeps a single ActiveEffect running when the player re-enters.
				StopAllCoroutines();
				StartCoroutine(ActiveEffect());
			}
		}
	}

	void OnTriggerExit2D(Collider2D other) {
		if (!isMapEditor) {
			if (other.CompareTag(l_isPlayer)) {
				GameManager.Instance.player.UpToEnter(false);
				StopAllCoroutines();
			}
		}
	}
	
	/// <summary>
	/// Polls once per frame until stopped. It acts only while playing, with the player not dead, on
	/// the frame Up is pressed.
	/// </summary>
	IEnumerator ActiveEffect() {
		while (true) {
			if (GameManager.Instance.State == GameState.Playing &&
				GameManager.Instance.player.Entity.CurrentState != EntityManager.Entity.State.Dead &&
				cInput.GetKeyDown("Up")) {
				// A locked exit gives the locked message before permission is checked. An empty
				// scene or startID does nothing.
				if (locked) {
					GameManager.Instance.player.Entity.DialogueController.SpeakCode("Is locked");
				} else if (!permission) {
					GameManager.Instance.player.Entity.DialogueController.SpeakCode("No permission");
				} else if (!string.IsNullOrEmpty(scene) && !string.IsNullOrEmpty(startID)) {
					GameManager.Instance.player.regionID = scene;
					GameManager.Instance.player.startID = startID;

					PlayerPrefs.SetString("saveName", GameManager.Instance.SaveName);
					PlayerPrefs.SetString("region", scene);

					// "WorldMap" loads the world map. A name such as "#cave" loads RegionGenerator
					// when Regions/cave.rf is absent from the save folder. Any other case loads
					// Region.
					if (scene == "WorldMap") {
						GameManager.Instance.SaveAndQuit("WorldMap");
					} else if(scene.StartsWith("#") && !File.Exists(LevelPrefs.SavePath + GameManager.Instance.SaveName + "/Regions/" + scene.Substring(1) + ".rf")) {
						GameManager.Instance.SaveAndQuit("RegionGenerator");
					} else {
						GameManager.Instance.SaveAndQuit("Region");
					}
				}
			}
			yield return null;
		}
	}


	public void SaveToStream (BinaryWriter writer) {
		// The type tag comes first, and LoadFromStream does not read it, so the caller consumes
		// it.
		writer.Write((ushort)DataType);

		// In the editor, saving also refreshes this exit's position entry.
		if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.MapEditor) {
			Vector2i origin = Region.Instance.map.origin;

			Vector2i itemPos = Region.Instance.GetPlanetPosition(worldItem.chunk, worldItem.x, worldItem.y);
			int itemKey = Region.Instance.map.PlanetCoordToMapKey(itemPos);

			MapEditorManager.Instance.itemExitPositions[itemKey] = new StartPos(ID, itemPos.x - origin.x, itemPos.y - origin.y);
		}

		writer.Write(ID);
		writer.Write(scene);
		writer.Write(startID);

		writer.Write(permission);
		writer.Write(locked);
	}
	
	public void LoadFromStream (BinaryReader reader, byte version) {
		ID = reader.ReadString();
		scene = reader.ReadString();
		startID = reader.ReadString();

		// Data older than version 3 has no flags, so the current values are kept (permission true,
		// locked false by default).
		if (version >= 3) {
			permission = reader.ReadBoolean();
			locked = reader.ReadBoolean();
		}
	}


	public CustomDataType DataType {
		get { return CustomDataType.ItemExit; }
	}

	public void DrawInspector(Inspector inspector) {
		inspector.AddField(worldItem, "allowInteraction");
		inspector.AddField(this, "ID");
		inspector.AddField(this, "scene");
		inspector.AddField(this, "startID");
		inspector.AddField(this, "locked");
		inspector.AddField(this, "permission");
	}
}
