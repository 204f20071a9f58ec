// Stand-in for cInput (the input-remapping package): named actions bound to keys, kept in PlayerPrefs, read from UnityEngine.Input.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class cInput
{
	class Binding
	{
		public string primary = "", secondary = "";
		public string defPrimary = "", defSecondary = "";
	}

	class AxisDef
	{
		public string negative, positive;
		public float value;
	}

	static readonly Dictionary<string, Binding> bindings = new Dictionary<string, Binding>();
	static readonly Dictionary<string, AxisDef> axes = new Dictionary<string, AxisDef>();
	static readonly HashSet<string> forbidden = new HashSet<string>();

	const string prefsPrefix = "cInput_";

	public static float gravity = 3f;
	public static float sensitivity = 3f;
	public static float deadzone = 0.001f;

	/// <summary>True while ChangeKey waits for the next key press.</summary>
	public static bool scanning { get; private set; }

	public static event Action OnKeyChanged;

	static string scanAction;
	static int scanInput;
	static bool scanMouseButtons, scanJoystick, scanKeyboard;

	static Updater updater;

	/// <summary>Defines an action and its default keys; a binding stored in PlayerPrefs wins over the default.</summary>
	public static void SetKey(string action, string primary, string secondary = "")
	{
		EnsureUpdater();
		Binding b;
		if (!bindings.TryGetValue(action, out b))
		{
			b = new Binding();
			bindings[action] = b;
		}
		b.defPrimary = primary ?? "";
		b.defSecondary = secondary ?? "";
		string stored = PlayerPrefs.GetString(prefsPrefix + action, null);
		if (!string.IsNullOrEmpty(stored))
		{
			string[] parts = stored.Split('|');
			b.primary = parts[0];
			b.secondary = parts.Length > 1 ? parts[1] : "";
		}
		else
		{
			b.primary = b.defPrimary;
			b.secondary = b.defSecondary;
		}
	}

	public static void SetAxis(string axis, string negativeAction, string positiveAction)
	{
		EnsureUpdater();
		axes[axis] = new AxisDef { negative = negativeAction, positive = positiveAction };
	}

	/// <summary>A forbidden key cannot be taken by ChangeKey.</summary>
	public static void ForbidKey(string key)
	{
		forbidden.Add(key);
	}

	public static bool GetKey(string action)
	{
		Binding b;
		if (!bindings.TryGetValue(action, out b)) return false;
		return KeyHeld(b.primary) || KeyHeld(b.secondary);
	}

	public static bool GetKeyDown(string action)
	{
		Binding b;
		if (!bindings.TryGetValue(action, out b)) return false;
		return KeyDown(b.primary) || KeyDown(b.secondary);
	}

	public static bool GetKeyUp(string action)
	{
		Binding b;
		if (!bindings.TryGetValue(action, out b)) return false;
		return KeyUp(b.primary) || KeyUp(b.secondary);
	}

	/// <summary>Smoothed axis value in [-1, 1], moved by sensitivity and gravity each frame.</summary>
	public static float GetAxis(string axis)
	{
		AxisDef a;
		if (!axes.TryGetValue(axis, out a)) return 0f;
		return Mathf.Abs(a.value) < deadzone ? 0f : a.value;
	}

	/// <summary>Name of the primary key bound to the action.</summary>
	public static string GetText(string action)
	{
		return GetText(action, 1);
	}

	/// <summary>input 1 = primary key, 2 = secondary key.</summary>
	public static string GetText(string action, int input)
	{
		if (scanning && scanAction == action && (input == scanInput || input == 0)) return ". . .";
		Binding b;
		if (!bindings.TryGetValue(action, out b)) return "";
		return input == 2 ? b.secondary : b.primary;
	}

	/// <summary>Waits for the next keyboard key and binds it as the action's primary key.</summary>
	public static void ChangeKey(string action)
	{
		ChangeKey(action, 1, false, true, false, false, true);
	}

	/// <summary>
	/// In this stub, mouseAxes and joystickAxes are never read, so a scan can bind only mouse
	/// buttons 0 to 2, joystick buttons and keyboard keys. In cInput, setting either flag also lets
	/// the scan bind a mouse or joystick axis.
	/// </summary>
	public static void ChangeKey(string action, int input, bool mouseAxes, bool mouseButtons, bool joystickAxes, bool joystickButtons, bool keyboard)
	{
		if (!bindings.ContainsKey(action)) return;
		EnsureUpdater();
		scanAction = action;
		scanInput = input == 2 ? 2 : 1;
		scanMouseButtons = mouseButtons;
		scanJoystick = joystickButtons;
		scanKeyboard = keyboard;
		scanning = true;
	}

	/// <summary>Back to the defaults given by SetKey; the stored bindings are removed.</summary>
	public static void ResetInputs()
	{
		scanning = false;
		foreach (var pair in bindings)
		{
			pair.Value.primary = pair.Value.defPrimary;
			pair.Value.secondary = pair.Value.defSecondary;
			PlayerPrefs.DeleteKey(prefsPrefix + pair.Key);
		}
		PlayerPrefs.Save();
		if (OnKeyChanged != null) OnKeyChanged();
	}

	static void Bind(string action, int input, string key)
	{
		Binding b = bindings[action];
		// A key moves: any other action holding it loses it.
		foreach (var other in bindings.Values)
		{
			if (other == b) continue;
			if (other.primary == key) other.primary = "";
			if (other.secondary == key) other.secondary = "";
		}
		if (input == 2) b.secondary = key; else b.primary = key;
		foreach (var pair in bindings)
		{
			if (pair.Value.primary != pair.Value.defPrimary || pair.Value.secondary != pair.Value.defSecondary)
				PlayerPrefs.SetString(prefsPrefix + pair.Key, pair.Value.primary + "|" + pair.Value.secondary);
			else
				PlayerPrefs.DeleteKey(prefsPrefix + pair.Key);
		}
		PlayerPrefs.Save();
	}

	static bool TryKeyCode(string key, out KeyCode code)
	{
		code = KeyCode.None;
		if (string.IsNullOrEmpty(key)) return false;
		return Enum.TryParse(key, out code);
	}

	static int MouseButton(string key)
	{
		if (key != null && key.StartsWith("Mouse") && key.Length == 6 && char.IsDigit(key[5])) return key[5] - '0';
		return -1;
	}

	static bool KeyHeld(string key)
	{
		if (string.IsNullOrEmpty(key)) return false;
		int m = MouseButton(key);
		if (m >= 0) return Input.GetMouseButton(m);
		if (key == "Mouse Wheel Up") return Input.mouseScrollDelta.y > 0;
		if (key == "Mouse Wheel Down") return Input.mouseScrollDelta.y < 0;
		KeyCode code;
		return TryKeyCode(key, out code) && Input.GetKey(code);
	}

	static bool KeyDown(string key)
	{
		if (string.IsNullOrEmpty(key)) return false;
		int m = MouseButton(key);
		if (m >= 0) return Input.GetMouseButtonDown(m);
		if (key == "Mouse Wheel Up") return Input.mouseScrollDelta.y > 0;
		if (key == "Mouse Wheel Down") return Input.mouseScrollDelta.y < 0;
		KeyCode code;
		return TryKeyCode(key, out code) && Input.GetKeyDown(code);
	}

	static bool KeyUp(string key)
	{
		if (string.IsNullOrEmpty(key)) return false;
		int m = MouseButton(key);
		if (m >= 0) return Input.GetMouseButtonUp(m);
		KeyCode code;
		return TryKeyCode(key, out code) && Input.GetKeyUp(code);
	}

	static void EnsureUpdater()
	{
		if (updater == null)
		{
			GameObject go = new GameObject("cInput");
			updater = go.AddComponent<Updater>();
			UnityEngine.Object.DontDestroyOnLoad(go);
		}
	}

	/// <summary>Per-frame work: axis smoothing and key scanning.</summary>
	class Updater : MonoBehaviour
	{
		void Update()
		{
			float dt = Time.deltaTime;
			foreach (var a in axes.Values)
			{
				float target = (GetKey(a.positive) ? 1f : 0f) - (GetKey(a.negative) ? 1f : 0f);
				if (target != 0f)
				{
					// Reversing direction snaps through zero first.
					if (Mathf.Sign(target) != Mathf.Sign(a.value) && a.value != 0f) a.value = 0f;
					a.value = Mathf.MoveTowards(a.value, target, sensitivity * dt);
				}
				else
				{
					a.value = Mathf.MoveTowards(a.value, 0f, gravity * dt);
				}
			}

			if (scanning) Scan();
		}

		void Scan()
		{
			string found = null;
			if (scanMouseButtons)
			{
				for (int i = 0; i < 3 && found == null; i++)
					if (Input.GetMouseButtonDown(i)) found = "Mouse" + i;
			}
			if (found == null && scanKeyboard)
			{
				foreach (KeyCode code in Enum.GetValues(typeof(KeyCode)))
				{
					if (code == KeyCode.None) continue;
					string name = code.ToString();
					if (name.StartsWith("Mouse") || name.StartsWith("Joystick")) continue;
					if (Input.GetKeyDown(code)) { found = name; break; }
				}
			}
			if (found == null && scanJoystick)
			{
				foreach (KeyCode code in Enum.GetValues(typeof(KeyCode)))
				{
					if (code.ToString().StartsWith("Joystick") && Input.GetKeyDown(code)) { found = code.ToString(); break; }
				}
			}
			if (found == null) return;
			scanning = false;
			// Escape cancels; a forbidden key leaves the binding unchanged.
			if (found != "Escape" && !forbidden.Contains(found))
				Bind(scanAction, scanInput, found);
			if (OnKeyChanged != null) OnKeyChanged();
		}
	}
}
