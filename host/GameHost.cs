// The engine host's part: builds scenes from host/Scenes, runs frames, feeds input, clicks, types and prints the screen.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using Object = UnityEngine.Object;

namespace GameHostProgram
{
	/// <summary>
	/// Runs a scripted session on the engine host. Start resets the Host and loads a scene, Execute
	/// turns command lines into frames, input and UI events, and Screen, Texts and Scenes read the
	/// object tree back as text. Build is handed to Host as its scene-building callback.
	/// </summary>
	public sealed class GameHost
	{
		/// <summary>
		/// The game's assembly: it is passed to every SceneBuilder, and Start reads the
		/// SceneDefinitions+Scene enum from it.
		/// </summary>
		public readonly Assembly Game;
		/// <summary>Seconds per frame (default 1/60).</summary>
		public float FrameTime = 1f / 60f;
		/// <summary>
		/// Maps a scene name to its definition, a static method marked with SceneAttribute. Names
		/// match ignoring case, so "start" finds "Start".
		/// </summary>
		readonly Dictionary<string, MethodInfo> scenes = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);
		/// <summary>
		/// Holds the builders of the scenes built since the last Start, kept for their reports in
		/// Scenes. Start clears it.
		/// </summary>
		readonly Dictionary<string, SceneBuilder> built = new Dictionary<string, SceneBuilder>(StringComparer.OrdinalIgnoreCase);

		public GameHost(Assembly game = null)
		{
			// Picks the assembly in this order: the argument, an already loaded assembly named
			// exactly "Game", then loading "Game" by name, which throws when no such assembly can
			// be found.
			Game = game ?? AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == "Game") ?? Assembly.Load("Game");
			// Registers every static method of this host's assembly, public or not, under the Name
			// of each SceneAttribute it carries. A later method with the same name replaces the
			// earlier one, and a method with two attributes answers to both names.
			foreach (Type t in typeof(GameHost).Assembly.GetTypes())
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
					foreach (SceneAttribute a in m.GetCustomAttributes(typeof(SceneAttribute), false)) scenes[a.Name] = m;
		}

		/// <summary>The scene definitions found in host/Scenes.</summary>
		public IEnumerable<string> SceneNames { get { return scenes.Keys.OrderBy(n => n); } }
		/// <summary>True after "quit" or Application.Quit.</summary>
		public bool Quit { get { return Host.QuitRequested; } }

		/// <summary>Resets the engine and loads the scene (default "Start", the one holding TestShader). No frame runs yet.</summary>
		public string Start(string scene = null)
		{
			// The Host is reset and the old builder reports are cleared first, so nothing from an
			// earlier session is reported as built.
			Host.Reset();
			built.Clear();
			Host.SceneNames.Clear();
			Host.SceneNames.Add("Start");
			Type defs = Game.GetType("SceneDefinitions+Scene");
			if (defs != null) Host.SceneNames.AddRange(Enum.GetNames(defs));
			foreach (string n in SceneNames) if (!Host.SceneNames.Contains(n)) Host.SceneNames.Add(n);
			// Build is registered as Host's build callback before the load below is requested.
			Host.BuildScene = Build;
			Host.LoadScene(scene ?? "Start");
			return "Started at scene " + (scene ?? "Start");
		}

		/// <summary>
		/// A name with no definition prints a message and builds nothing. A definition that throws
		/// is logged, and the scene is still finished with whatever it made so far: its references
		/// are filled, then it is counted, stored and reported.
		/// </summary>
		void Build(string name)
		{
			MethodInfo m;
			if (!scenes.TryGetValue(name, out m))
			{
				Console.WriteLine("Scene '" + name + "' is not in the build: no definition in host/Scenes.");
				return;
			}
			SceneBuilder b = new SceneBuilder(name, Game);
			try { m.Invoke(null, new object[] { b }); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
			b.FillReferences();
			// Each created object counts its own Transform and those of all its children, inactive
			// ones included. Example: one root with two children gives an ObjectCount of 3.
			b.ObjectCount = b.Created.Sum(g => g.GetComponentsInChildren<Transform>(true).Length);
			built[name] = b;
			Console.WriteLine(Report(b));
		}

		/// <summary>
		/// Example output: "Scene 'Menu' built: 12 objects; not in the build: Foo, Bar". The second
		/// part appears only when the builder recorded missing classes.
		/// </summary>
		static string Report(SceneBuilder b)
		{
			string s = "Scene '" + b.SceneName + "' built: " + b.ObjectCount + " objects";
			if (b.Missing.Count > 0) s += "; not in the build: " + string.Join(", ", b.Missing);
			return s;
		}

		// Runs a definition only to list its classes not in the build; everything it made is removed before any Awake.
		string DryRun(string name)
		{
			SceneBuilder b = new SceneBuilder(name, Game, true);
			// Existing objects are snapshotted first, so that afterwards only what the definition
			// created is removed.
			HashSet<GameObject> before = new HashSet<GameObject>(Host.AllObjects());
			// BeginBuild is paired with EndBuild in the finally block, which also runs when the
			// catch returns early.
			Host.BeginBuild();
			try
			{
				try { scenes[name].Invoke(null, new object[] { b }); }
				catch (TargetInvocationException e) { return "Scene '" + name + "': definition fails: " + (e.InnerException ?? e).Message; }
			}
			finally
			{
				// Only new root objects are destroyed. DestroyImmediate takes their children with
				// them.
				foreach (GameObject go in Host.AllObjects())
					if (!before.Contains(go) && go.transform.parent == null) Object.DestroyImmediate(go);
				Host.EndBuild();
			}
			return "Scene '" + name + "' not built yet" + (b.Missing.Count > 0 ? "; not in the build: " + string.Join(", ", b.Missing) : "; all its classes are in the build");
		}

		/// <summary>
		/// Runs up to n frames of FrameTime each, and stops as soon as a quit is requested. An n of
		/// zero or less runs no frame.
		/// </summary>
		public void Frames(int n) { for (int i = 0; i < n && !Quit; i++) Host.Frame(FrameTime); }
		/// <summary>
		/// Example: 0.5 s at 1/60 s is 30 frames. The small subtraction stops a quotient that float
		/// rounding puts just above 30 from becoming 31. A time of zero or less still runs one
		/// frame.
		/// </summary>
		public void Seconds(float s) { Frames(Math.Max(1, (int)Math.Ceiling(s / FrameTime - 1e-4))); }

		// ---- commands ----
		public const string Help =
@"Commands (one per line; an empty line runs one frame):
  frames [N]               run N frames (default 1) of 1/60 s
  wait S                   run S seconds of frames
  key down|up|tap KEY      press/release/tap a key (KeyCode name: Space, Return, Escape, A, Alpha1, LeftShift...)
  mouse move X Y           move the mouse (screen pixels, origin bottom-left)
  mouse down|up|click [B]  press/release/click mouse button B (0 left, 1 right, 2 middle)
  scroll DY                turn the mouse wheel by DY notches for one frame
  click OBJECT [B]         click a UI object with mouse button B (default 0 left, 1 right, 2 middle):
                           its pointer down/up/click handlers fire
  set OBJECT VALUE         move a slider to VALUE as a drag does, or pick a dropdown's option by its text or
                           index (value changes, onValueChanged fires)
  type OBJECT TEXT         type TEXT into an input field (its text is set; end-edit and submit fire)
  text TEXT                type TEXT as keyboard input (Input.inputString) for one frame
  screen [OBJECT]          print the active objects (under OBJECT) with their texts, and a world object's
                           place on the screen (pixels); objects sharing a name are numbered Name#N
  texts                    print the texts on screen with the path of their objects
  scenes                   list the scenes: built or not, and the classes not in the build
  scene                    print the active scene's name
  quit                     leave as Application.Quit does (OnApplicationQuit, then OnDisable and OnDestroy, PlayerPrefs written)
OBJECT is a name, a path (Canvas/Options/Music) or, when no object has that name, the text an object shows;
Name#N picks the Nth object of that name (or text). Names with spaces go in double quotes.";

		/// <summary>Runs one command line and returns what it prints.</summary>
		public string Execute(string commandLine)
		{
			// An empty or whitespace-only line gives no words, so it runs a single frame.
			List<string> a = Split(commandLine);
			if (a.Count == 0) { Frames(1); return ""; }
			// Only the command word ignores case; the arguments pass on as typed.
			string cmd = a[0].ToLowerInvariant();
			try
			{
				switch (cmd)
				{
					case "help": return Help;
					case "frame": case "frames": Frames(a.Count > 1 ? int.Parse(a[1]) : 1); return "";
					case "wait": Seconds(float.Parse(a[1], CultureInfo.InvariantCulture)); return "";
					case "key":
						{
							KeyCode k = ParseKey(a[2]);
							switch (a[1].ToLowerInvariant())
							{
								case "down": Host.SetKey(k, true); return "";
								case "up": Host.SetKey(k, false); return "";
								// A tap spans two frames: pressed in one, released in the next, so
								// the game sees both the down and the up.
								case "tap": Host.SetKey(k, true); Frames(1); Host.SetKey(k, false); Frames(1); return "";
							}
							return "key down|up|tap KEY";
						}
					case "mouse":
						{
							string sub = a[1].ToLowerInvariant();
							// Coordinates parse with the invariant culture, so decimals always use
							// a dot.
							if (sub == "move") { Host.MousePosition = new Vector3(F(a[2]), F(a[3]), 0f); return ""; }
							int b = a.Count > 2 ? int.Parse(a[2]) : 0;
							if (sub == "down") { Host.SetMouseButton(b, true); return ""; }
							if (sub == "up") { Host.SetMouseButton(b, false); return ""; }
							if (sub == "click") { Host.SetMouseButton(b, true); Frames(1); Host.SetMouseButton(b, false); Frames(1); return ""; }
							return "mouse move X Y | mouse down|up|click [B]";
						}
					// Only the vertical wheel axis is set, for the one frame run here.
					case "scroll": Host.ScrollDelta = new Vector2(0f, F(a[1])); Frames(1); return "";
					case "click": return Click(a[1], a.Count > 2 ? int.Parse(a[2]) : 0);
					// The words after the object are rejoined with single spaces, so runs of
					// spaces inside an unquoted text collapse to one.
					case "type": return TypeInto(a[1], string.Join(" ", a.Skip(2)));
					case "set": return SetValue(a[1], string.Join(" ", a.Skip(2)));
					case "text": Host.TypeText(string.Join(" ", a.Skip(1))); Frames(1); return "";
					case "screen": return Screen(a.Count > 1 ? a[1] : null);
					case "texts": return Texts();
					case "scenes": return Scenes();
					case "scene": return UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
					case "quit": case "exit":
						Application.Quit();
						// Quit reads Host.QuitRequested right after Application.Quit. If it is
						// still false, the game refused the quit.
						return Quit ? "" : "The game cancelled the quit (Application.wantsToQuit)";
				}
				return "Unknown command '" + a[0] + "' (help lists them)";
			}
			catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException || e is ArgumentOutOfRangeException || e is OverflowException)
			{
				// A missing argument surfaces as ArgumentOutOfRangeException from the list
				// indexer, and a bad number as FormatException or OverflowException. These become
				// a message instead of ending the session; other exceptions propagate.
				return "Bad command: " + e.Message + " (help lists them)";
			}
		}

		/// <summary>
		/// Example: "1.5" parses the same under every system culture, while "1,5" throws
		/// FormatException.
		/// </summary>
		static float F(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

		/// <summary>
		/// Tries the KeyCode name first, ignoring case, so "space" works; otherwise it asks
		/// Input.KeyFromName. Enum.TryParse also accepts a number, so "32" gives the KeyCode with
		/// that value.
		/// </summary>
		static KeyCode ParseKey(string name)
		{
			KeyCode k;
			if (Enum.TryParse(name, true, out k)) return k;
			return Input.KeyFromName(name);
		}

		/// <summary>
		/// Splits on whitespace outside double quotes, and the quotes themselves are dropped.
		/// Example: type "Player Name" Bob gives type, Player Name, Bob.
		/// </summary>
		static List<string> Split(string line)
		{
			List<string> r = new List<string>();
			StringBuilder cur = null;
			bool quoted = false;
			foreach (char c in line ?? "")
			{
				// A quote starts a word by itself, so an empty pair of quotes still yields an
				// empty word.
				if (c == '"') { quoted = !quoted; if (cur == null) cur = new StringBuilder(); continue; }
				if (char.IsWhiteSpace(c) && !quoted) { if (cur != null) { r.Add(cur.ToString()); cur = null; } continue; }
				(cur = cur ?? new StringBuilder()).Append(c);
			}
			if (cur != null) r.Add(cur.ToString());
			return r;
		}

		/// <summary>An object by path ("Canvas/Menu/Play"), name or, when none has that name, its text; "#N" at the end picks the
		/// Nth of several matches (as screen numbers them). Active ones first, then inactive.</summary>
		public static GameObject FindObject(string spec)
		{
			// Example with three objects named Item: "Item#2" matches nothing literally, so the
			// second Item in Matches' order is returned, and "Item#5" returns null. An object
			// whose name really ends in "#2" is found by the first lookup and wins.
			List<GameObject> found = Matches(spec);
			Match m = Regex.Match(spec, "^(.+)#([0-9]+)$");
			if (found.Count == 0 && m.Success)
			{
				int n = int.Parse(m.Groups[2].Value);
				found = Matches(m.Groups[1].Value);
				return n >= 1 && n <= found.Count ? found[n - 1] : null;
			}
			return found.FirstOrDefault();
		}

		static List<GameObject> Matches(string nameOrPath)
		{
			List<GameObject> all = Host.FindObjects(typeof(GameObject), true).Cast<GameObject>().ToList();
			// A spec matches a name, a full path, or the end of a path at a '/' boundary.
			// "Options/Music" finds Canvas/Options/Music, while "Music" alone matches by name.
			List<GameObject> found = all.FindAll(go => go.name == nameOrPath || Path(go) == nameOrPath || Path(go).EndsWith("/" + nameOrPath));
			// Shown texts are searched only when no name or path matched.
			if (found.Count == 0) found = all.FindAll(go => TextsOf(go).Contains(nameOrPath));
			// Active objects come first; within each group the original order is kept.
			return found.Where(go => go.activeInHierarchy).Concat(found.Where(go => !go.activeInHierarchy)).ToList();
		}

		/// <summary>
		/// Example: a Music object under Options under Canvas gives "Canvas/Options/Music".
		/// </summary>
		public static string Path(GameObject go)
		{
			string p = go.name;
			for (Transform t = go.transform.parent; t != null; t = t.parent) p = t.name + "/" + p;
			return p;
		}

		/// <summary>
		/// Each entry is interface:method, split at ':' in Click. The array order, down then up
		/// then click, is the order the handlers run.
		/// </summary>
		static readonly string[] PointerSteps = { "IPointerDownHandler:OnPointerDown", "IPointerUpHandler:OnPointerUp", "IPointerClickHandler:OnPointerClick" };

		/// <summary>Clicks a UI object with a mouse button (0 left, 1 right, 2 middle) as the event system does: pointer down,
		/// up and click go to the nearest handler up its hierarchy.</summary>
		public string Click(string target, int button = 0)
		{
			GameObject go = FindObject(target);
			if (go == null) return "No object '" + target + "'";
			if (!go.activeInHierarchy) return "'" + target + "' is not active";
			// Walks the object and every ancestor. A disabled component whose type is named Canvas
			// anywhere above stops the click.
			for (Transform t = go.transform; t != null; t = t.parent)
				foreach (Behaviour c in t.GetComponents<Behaviour>())
					if (c.GetType().Name == "Canvas" && !c.enabled) return "'" + target + "' is not on screen: its canvas is disabled";
			RectTransform rt = go.transform as RectTransform;
			if (rt != null)
			{
				Vector3[] c = new Vector3[4];
				rt.GetWorldCorners(c);
				// Moves the mouse to the centre: corner 0 is bottom-left and corner 2 is
				// top-right. Example: (100,50,0) and (300,90,0) give (200,70,0). NewEventData
				// below reads this position, so the move must come first.
				Host.MousePosition = (c[0] + c[2]) * 0.5f;
			}
			object data = NewEventData("PointerEventData", go);
			TrySet(data, "button", button);
			// As a press does: anything but the selected object's select handler clears the selection (a control then selects itself).
			UnityEngine.EventSystems.EventSystem es = UnityEngine.EventSystems.EventSystem.current;
			if (es != null && UnityEngine.EventSystems.ExecuteEvents.GetEventHandler<UnityEngine.EventSystems.ISelectHandler>(go) != es.currentSelectedGameObject)
				es.SetSelectedGameObject(null, (UnityEngine.EventSystems.BaseEventData)data);
			// One handler in any of the three steps counts as a handled click.
			bool any = false;
			foreach (string step in PointerSteps)
			{
				string[] p = step.Split(':');
				any |= Fire(go, p[0], p[1], data);
			}
			// The submit fallback applies only to the left button, and only when none of the three
			// pointer steps found an enabled handler.
			if (!any && button == 0) any = Fire(go, "ISubmitHandler", "OnSubmit", NewEventData("BaseEventData", go));
			// One frame runs so that the handlers' effects show before returning.
			Frames(1);
			return any ? "" : "'" + target + "' has no click handler";
		}

		/// <summary>
		/// Returns null when the type or a usable constructor is missing. A one-parameter
		/// constructor is preferred and given EventSystem.current, which may be null; otherwise the
		/// parameterless one is used. Every pointer field is set to go, so handlers up the
		/// hierarchy see the clicked object as the pressed one.
		/// </summary>
		static object NewEventData(string typeName, GameObject go)
		{
			Type t = typeof(Object).Assembly.GetType("UnityEngine.EventSystems." + typeName);
			if (t == null) return null;
			Type es = typeof(Object).Assembly.GetType("UnityEngine.EventSystems.EventSystem");
			object current = es == null ? null : es.GetProperty("current", BindingFlags.Static | BindingFlags.Public)?.GetValue(null, null);
			ConstructorInfo ctor = t.GetConstructors().FirstOrDefault(c => c.GetParameters().Length == 1) ?? t.GetConstructors().FirstOrDefault(c => c.GetParameters().Length == 0);
			if (ctor == null) return null;
			object d = ctor.Invoke(ctor.GetParameters().Length == 1 ? new[] { current } : new object[0]);
			TrySet(d, "position", (Vector2)Host.MousePosition);
			TrySet(d, "pressPosition", (Vector2)Host.MousePosition);
			TrySet(d, "clickCount", 1);
			TrySet(d, "eligibleForClick", true);
			TrySet(d, "pointerPress", go);
			TrySet(d, "rawPointerPress", go);
			TrySet(d, "pointerEnter", go);
			TrySet(d, "selectedObject", go);
			return d;
		}

		/// <summary>
		/// MissingMemberException and ArgumentException from SetMember are swallowed, so event data
		/// types lacking a field still work.
		/// </summary>
		static void TrySet(object target, string member, object value)
		{
			try { SceneObject.SetMember(target, member, value); } catch (MissingMemberException) { } catch (ArgumentException) { }
		}

		/// <summary>
		/// Looks for handlers by interface simple name, level by level from go up to the root. At
		/// the first level with a handler, every matching component there is called and the walk
		/// stops. Inactive or disabled behaviours are skipped; components that aren't Behaviours
		/// always count. A handler that throws is logged and still counts as handled.
		/// </summary>
		static bool Fire(GameObject go, string interfaceName, string method, object data)
		{
			for (Transform t = go.transform; t != null; t = t.parent)
			{
				bool handled = false;
				foreach (Component c in t.gameObject.GetComponents<Component>())
				{
					Type itf = c.GetType().GetInterfaces().FirstOrDefault(i => i.Name == interfaceName);
					if (itf == null) continue;
					Behaviour b = c as Behaviour;
					if (b != null && !b.isActiveAndEnabled) continue;
					handled = true;
					try { itf.GetMethod(method).Invoke(c, new[] { data }); }
					catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
				}
				if (handled) return true;
			}
			return false;
		}

		/// <summary>Types into an input field: sets its text, then fires its end-edit and submit events.</summary>
		public string TypeInto(string target, string text)
		{
			GameObject go = FindObject(target);
			if (go == null) return "No object '" + target + "'";
			// Prefers a component with an onEndEdit or onSubmit member: a field or property, of
			// any visibility, inherited ones included. Otherwise it takes any component whose
			// public string text property can be written.
			Component field = go.GetComponents<Component>().FirstOrDefault(c => HasMember(c, "onEndEdit") || HasMember(c, "onSubmit"))
				?? go.GetComponents<Component>().FirstOrDefault(c => TextProperty(c.GetType()) != null && TextProperty(c.GetType()).CanWrite);
			if (field == null) return "'" + target + "' has no input field";
			Type click = field.GetType().GetInterfaces().FirstOrDefault(i => i.Name == "IPointerClickHandler");
			Type submit = field.GetType().GetInterfaces().FirstOrDefault(i => i.Name == "ISubmitHandler");
			// A field with both handlers is driven through them, so it raises its own events.
			if (click != null && submit != null)
			{
				// As a user does: click the field, type, press Enter (the field raises its own events).
				Call(field, click, "OnPointerClick", NewEventData("PointerEventData", go));
				TextProperty(field.GetType()).SetValue(field, text, null);
				Call(field, submit, "OnSubmit", NewEventData("BaseEventData", go));
			}
			else
			{
				// In the fallback the text is set first. Then onSubmit and onEndEdit are invoked
				// with it, in that order, each only when the member exists and has an
				// Invoke(string).
				TextProperty(field.GetType()).SetValue(field, text, null);
				foreach (string ev in new[] { "onSubmit", "onEndEdit" })
				{
					if (!HasMember(field, ev)) continue;
					object e = SceneObject.GetMember(field, ev);
					MethodInfo inv = e == null ? null : e.GetType().GetMethod("Invoke", new[] { typeof(string) });
					if (inv != null) Call(e, null, inv.Name, text);
				}
			}
			Frames(1);
			return "";
		}

		/// <summary>Moves a slider as a drag does, or picks a dropdown's option by text or index: its value changes and onValueChanged fires.</summary>
		public string SetValue(string target, string value)
		{
			GameObject go = FindObject(target);
			if (go == null) return "No object '" + target + "'";
			UnityEngine.UI.Slider slider = go.GetComponent<UnityEngine.UI.Slider>();
			TMPro.TMP_Dropdown dropdown = go.GetComponent<TMPro.TMP_Dropdown>();
			UnityEngine.UI.Selectable control = (UnityEngine.UI.Selectable)slider ?? dropdown;
			if (control == null) return "'" + target + "' has no slider or dropdown";
			// An inactive or non-interactable control is refused, as it would be for a user.
			if (!go.activeInHierarchy || !control.IsInteractable()) return "'" + target + "' is not active or not interactable";
			// Option text is tried first, and a number only when no option has that text. Example
			// with options Low and High: "High" and "1" both pick index 1, while "2" and "Medium"
			// return the no-option message.
			int index = dropdown == null ? -1 : dropdown.options.FindIndex(o => o.text == value);
			if (dropdown != null && (index < 0 && !int.TryParse(value, out index) || index < 0 || index >= dropdown.options.Count))
				return "'" + target + "' has no option '" + value + "'";
			// A bad slider number throws FormatException here, before any value changes, and
			// Execute reports it.
			float number = slider != null ? F(value) : 0f;
			try
			{
				// Going through the value setters makes the controls raise onValueChanged
				// themselves. Exceptions from their listeners are logged, and the frame below
				// still runs.
				if (slider != null) slider.value = number;
				else dropdown.value = index;
			}
			catch (Exception e) { Debug.LogException(e); }
			Frames(1);
			return "";
		}

		/// <summary>
		/// With an interface, calls that interface's method. Without one, looks up a public method
		/// taking exactly arg's runtime type, such as Invoke(string) on an event. Exceptions thrown
		/// inside are logged, not rethrown.
		/// </summary>
		static void Call(object target, Type itf, string method, object arg)
		{
			MethodInfo m = itf != null ? itf.GetMethod(method) : target.GetType().GetMethod(method, new[] { arg.GetType() });
			try { m.Invoke(target, new[] { arg }); }
			catch (TargetInvocationException x) { Debug.LogException(x.InnerException ?? x); }
		}

		/// <summary>
		/// Looking with DeclaredOnly at each level of the base chain is what finds private members
		/// declared in base classes; a single lookup on the derived type misses them.
		/// </summary>
		static bool HasMember(object o, string name)
		{
			for (Type t = o.GetType(); t != null; t = t.BaseType)
				if (t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly) != null
					|| t.GetProperty(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly) != null) return true;
			return false;
		}

		/// <summary>
		/// Accepts only a public, readable instance property named text, of type string, with no
		/// index parameters; otherwise it returns null.
		/// </summary>
		static PropertyInfo TextProperty(Type t)
		{
			PropertyInfo p = t.GetProperty("text", BindingFlags.Instance | BindingFlags.Public, null, typeof(string), Type.EmptyTypes, null);
			return p != null && p.CanRead ? p : null;
		}

		/// <summary>
		/// Reads only the object's own components, not its children. Null or empty texts are
		/// skipped, and so are getters that throw.
		/// </summary>
		static IEnumerable<string> TextsOf(GameObject go)
		{
			foreach (Component c in go.GetComponents<Component>())
			{
				PropertyInfo p = TextProperty(c.GetType());
				if (p == null) continue;
				string s = null;
				try { s = p.GetValue(c, null) as string; } catch (TargetInvocationException) { }
				if (!string.IsNullOrEmpty(s)) yield return s;
			}
		}

		/// <summary>The active objects (under root, if given) as an indented tree with their texts.</summary>
		public string Screen(string root = null)
		{
			StringBuilder sb = new StringBuilder();
			IEnumerable<GameObject> roots;
			if (root == null) roots = Host.Roots();
			else
			{
				GameObject go = FindObject(root);
				if (go == null) return "No object '" + root + "'";
				roots = new[] { go };
			}
			// Active objects sharing a name get "#N", their place among the matches of that name.
			Dictionary<GameObject, int> numbers = new Dictionary<GameObject, int>();
			// Numbers are counted over every object FindObjects returns with false, not just those
			// under root, so a subtree shows the same numbers as the whole screen. Example: three
			// objects named Row print as Row#1, Row#2 and Row#3; a unique name gets no suffix.
			foreach (IGrouping<string, GameObject> g in Host.FindObjects(typeof(GameObject), false).Cast<GameObject>().GroupBy(go => go.name))
				if (g.Count() > 1) { int n = 0; foreach (GameObject go in g) numbers[go] = ++n; }
			foreach (GameObject go in roots) Print(sb, go, 0, numbers);
			return sb.ToString().TrimEnd();
		}

		/// <summary>
		/// An inactive object is skipped together with its whole subtree. Each depth indents by two
		/// spaces, and each object stays on one line because newlines in its texts print as \n.
		/// </summary>
		static void Print(StringBuilder sb, GameObject go, int depth, Dictionary<GameObject, int> numbers)
		{
			if (!go.activeInHierarchy) return;
			sb.Append(' ', depth * 2).Append(go.name);
			int number;
			if (numbers.TryGetValue(go, out number)) sb.Append('#').Append(number);
			// A world object (not UI) printed at the top and on screen shows where, in the pixels "mouse move" takes.
			if (depth == 0 && !(go.transform is RectTransform) && go.GetComponentInParent<Canvas>() == null && Camera.main != null)
			{
				Vector3 at = Camera.main.WorldToScreenPoint(go.transform.position);
				// Only points inside the screen are printed, truncated to whole pixels.
				if (at.x >= 0 && at.y >= 0 && at.x < UnityEngine.Screen.width && at.y < UnityEngine.Screen.height)
					sb.Append(" at ").Append((int)at.x).Append(' ').Append((int)at.y);
			}
			foreach (string t in TextsOf(go)) sb.Append("  \"").Append(t.Replace("\n", "\\n")).Append('"');
			sb.AppendLine();
			foreach (Transform c in go.transform) Print(sb, c.gameObject, depth + 1, numbers);
		}

		/// <summary>Every text on screen with its object's path.</summary>
		public string Texts()
		{
			StringBuilder sb = new StringBuilder();
			// Uses the same object set as the numbering in Screen, and prints one line per text as
			// path: "text".
			foreach (GameObject go in Host.FindObjects(typeof(GameObject), false).Cast<GameObject>())
				foreach (string t in TextsOf(go)) sb.Append(Path(go)).Append(": \"").Append(t.Replace("\n", "\\n")).AppendLine("\"");
			return sb.ToString().TrimEnd();
		}

		/// <summary>
		/// A built scene reports from its builder. A defined but unbuilt scene gets a dry run: its
		/// definition runs and what it made is discarded. A listed name with no definition is
		/// reported as not in the build.
		/// </summary>
		public string Scenes()
		{
			StringBuilder sb = new StringBuilder();
			foreach (string n in Host.SceneNames)
			{
				SceneBuilder b;
				if (built.TryGetValue(n, out b)) sb.AppendLine(Report(b));
				else if (scenes.ContainsKey(n)) sb.AppendLine(DryRun(n));
				else sb.AppendLine("Scene '" + n + "' is not in the build: no definition in host/Scenes");
			}
			return sb.ToString().TrimEnd();
		}
	}
}
