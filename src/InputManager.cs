using UnityEngine;

// Used to remap keys.
public class InputManager : MonoBehaviour {

	/// <summary>
	/// Holds the realtime stamp of the last SpecialMove press. SpecialMoveHeld compares against it,
	/// so it starts at zero until the first press.
	/// </summary>
	float specialMoveTimer;
	// Singleton instance
	private static InputManager instance;

	void Awake() {
		// Find the InputManager as an object to ensure we are in fact a proper singleton
		var objs = FindObjectsOfType(typeof(InputManager));
		// Any count other than one means another InputManager already exists, so this copy removes
		// itself. Note that two managers created in the same frame would both see two and both be
		// destroyed.
		if (objs.Length != 1) {
			// No need to use DestroyImmediate here because
			// this code is always called from Awake.
			// Hence the GameObject is not yet fully constructed.
			// This is an exception to the rule that is listed as well.
			Destroy(gameObject);
			return;
		}

		// If it is a proper singleton, assign it to the instance field
		instance = objs[0] as InputManager;
		// Both calls target the same component here, because objs holds only this one.
		DontDestroyOnLoad(instance);
		DontDestroyOnLoad(this);
	}

	void Start() {
		SetDefaults();


		// These are set after SetDefaults, so the axis tuning applies to the Horizontal and
		// Vertical axes defined there.
		cInput.gravity = 8;
		cInput.sensitivity = 10;
		cInput.deadzone = 0.3F;
	}

	void SetDefaults() {
		cInput.SetKey("LeftClick", "Mouse0");
		cInput.SetKey("RightClick", "Mouse1");
		cInput.SetKey("Interact", "R");
		cInput.SetKey("Assign", "X");
		cInput.SetKey("Menu", "Escape");
		cInput.SetKey("TabMenu", "Tab");
		cInput.SetKey("Up", "W");
		cInput.SetKey("Down", "S");
		cInput.SetKey("Left", "A");
		cInput.SetKey("Right", "D");
		cInput.SetKey("Jump", "Space");
		cInput.SetKey("Run", "Z");
		cInput.SetKey("SpecialMove", "LeftShift");
		cInput.SetKey("ToggleItemIcon", "LeftAlt");
		cInput.SetKey("Inventory", "I");
		cInput.SetKey("Craft", "C");
		cInput.SetKey("Character", "V");
		cInput.SetKey("Quests", "J");
		cInput.SetKey("Technologies", "T");
		cInput.SetKey("DNA", "K");
		cInput.SetKey("Hotbar1", "Alpha1");
		cInput.SetKey("Hotbar2", "Alpha2");
		cInput.SetKey("Hotbar3", "Alpha3");
		cInput.SetKey("Hotbar4", "Alpha4");
		cInput.SetKey("Hotbar5", "Alpha5");
		cInput.SetKey("Hotbar6", "Alpha6");
		cInput.SetKey("Hotbar7", "Alpha7");
		cInput.SetKey("Hotbar8", "Alpha8");
		cInput.SetKey("Hotbar9", "Alpha9");
		cInput.SetKey("Hotbar0", "Alpha0");
		cInput.SetKey("MenuSubmit", "Return");
		cInput.SetKey("MenuCancel", "Backspace");
		cInput.SetKey("WheelUp", "Mouse Wheel Up");
		cInput.SetKey("WheelDown", "Mouse Wheel Down");
		cInput.SetAxis("Horizontal", "Left", "Right");
		cInput.SetAxis("Vertical", "Down", "Up");
		cInput.SetKey("Screenshot", "F2");
		// Forbidding these keys keeps a player from rebinding them. Mouse buttons, wheel, Return
		// and Backspace stay reserved for the mouse and the menu submit/cancel bindings above.
		cInput.ForbidKey("Mouse0");
		cInput.ForbidKey("Mouse1");
		cInput.ForbidKey("Mouse Wheel Up");
		cInput.ForbidKey("Mouse Wheel Down");
		cInput.ForbidKey("Return");
		cInput.ForbidKey("Backspace");
	}

	void Update() {
		if (cInput.GetKeyDown("SpecialMove")) {
			specialMoveTimer = Time.realtimeSinceStartup;
		}
	}

	/// <summary>
	/// True once 0.3 s of realtime has passed since the last SpecialMove press. For example, a
	/// press at 10.0 reads as held from just after 10.3. This only checks the elapsed time, not
	/// whether the key is still down.
	/// </summary>
	public bool SpecialMoveHeld() {
		return Time.realtimeSinceStartup > specialMoveTimer + 0.3f;
	}

	// Gets whether the instance is active or not
	public static bool isActive { get { return instance != null; } }

	public static InputManager Instance {
		get {
			// If the instance is null an error will be reported because there is no
			// InputManager in the scene
			if (instance == null) {
				// This is a lazy lookup for callers that run before Awake has assigned the
				// instance.
				instance = FindObjectOfType(typeof(InputManager)) as InputManager;

				if (instance == null) {
					Debug.LogError(
						"The scene doesn't have a InputManager object"
					);
				}
			}

			// return the instance to the caller
			return instance;
		}
	}
}
