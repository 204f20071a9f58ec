// Stands in for UnityEngine.Input: keys, mouse and text fed by the host (Host.SetKey, Host.SetMouseButton...).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		internal static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
		internal static readonly HashSet<KeyCode> s_Down = new HashSet<KeyCode>();
		internal static readonly HashSet<KeyCode> s_Up = new HashSet<KeyCode>();
		internal static string s_InputString = "";
		internal static Vector3 s_MousePosition;
		internal static Vector2 s_Scroll;

		internal static void Press(KeyCode key, bool down)
		{
			if (down) { if (s_Held.Add(key)) s_Down.Add(key); }
			else if (s_Held.Remove(key)) s_Up.Add(key);
		}
		internal static void EndFrame()
		{
			s_Down.Clear(); s_Up.Clear(); s_InputString = ""; s_Scroll = Vector2.zero;
		}

		public static bool GetKey(KeyCode key) { return s_Held.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return s_Down.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return s_Up.Contains(key); }
		public static bool GetKey(string name) { return s_Held.Contains(KeyFromName(name)); }
		public static bool GetKeyDown(string name) { return s_Down.Contains(KeyFromName(name)); }
		public static bool GetKeyUp(string name) { return s_Up.Contains(KeyFromName(name)); }
		public static bool GetMouseButton(int button) { return s_Held.Contains(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonDown(int button) { return s_Down.Contains(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonUp(int button) { return s_Up.Contains(KeyCode.Mouse0 + button); }

		public static bool anyKeyDown { get { return s_Down.Count > 0; } }
		public static string inputString { get { return s_InputString; } }
		public static Vector3 mousePosition { get { return s_MousePosition; } }
		public static Vector2 mouseScrollDelta { get { return s_Scroll; } }

		// The engine's key names: "a", "1", "space", "left shift", "up", "[1]", "f1", "mouse 0"...
		public static KeyCode KeyFromName(string name)
		{
			string n = name.ToLowerInvariant();
			switch (n)
			{
				case "space": return KeyCode.Space;
				case "return": case "enter": return KeyCode.Return;
				case "escape": return KeyCode.Escape;
				case "tab": return KeyCode.Tab;
				case "backspace": return KeyCode.Backspace;
				case "delete": return KeyCode.Delete;
				case "up": return KeyCode.UpArrow;
				case "down": return KeyCode.DownArrow;
				case "left": return KeyCode.LeftArrow;
				case "right": return KeyCode.RightArrow;
				case "left shift": return KeyCode.LeftShift;
				case "right shift": return KeyCode.RightShift;
				case "left ctrl": return KeyCode.LeftControl;
				case "right ctrl": return KeyCode.RightControl;
				case "left alt": return KeyCode.LeftAlt;
				case "right alt": return KeyCode.RightAlt;
				case "page up": return KeyCode.PageUp;
				case "page down": return KeyCode.PageDown;
				case "home": return KeyCode.Home;
				case "end": return KeyCode.End;
				case "insert": return KeyCode.Insert;
			}
			if (n.Length == 1)
			{
				char c = n[0];
				if (c >= 'a' && c <= 'z') return KeyCode.A + (c - 'a');
				if (c >= '0' && c <= '9') return KeyCode.Alpha0 + (c - '0');
				return (KeyCode)c;
			}
			if (n.Length == 3 && n[0] == '[' && n[2] == ']' && n[1] >= '0' && n[1] <= '9') return KeyCode.Keypad0 + (n[1] - '0');
			// A name such as "mouse x" throws FormatException from int.Parse, and an empty name
			// passes every test above and throws IndexOutOfRangeException at n[0] below, whereas
			// Unity throws ArgumentException for any name it does not know.
			if (n.StartsWith("mouse ")) return KeyCode.Mouse0 + int.Parse(n.Substring(6));
			if (n[0] == 'f' && int.TryParse(n.Substring(1), out int f) && f >= 1 && f <= 15) return KeyCode.F1 + (f - 1);
			// Only the names handled above resolve, so names Unity also knows, such as "caps
			// lock", "[+]" or "joystick button 0", throw here.
			throw new ArgumentException("Input Key named: " + name + " is unknown");
		}
	}
}
