// Scene "MapEditor": the map editor — the Region it edits, editor camera, tools with their options, item/liquid/entity
// palettes, inspector with its field drawers, dialogue events, marker prefabs, time, map type and background popups.
using System;
using UnityEngine;

namespace GameHostProgram
{
	/// <summary>
	/// Builds the map editor scene in code. Each object is created through the SceneBuilder, and
	/// each component member or method is named as a string, so every name here must match the
	/// game's editor types exactly.
	/// </summary>
	static class MapEditorScene
	{
		/// <summary>
		/// E is the namespace prefix joined to every editor component name. M is the full name of
		/// the manager component, which receives most of the references gathered in Build.
		/// </summary>
		const string E = "MapEditor.";
		const string M = E + "MapEditorManager";

		/// <summary>
		/// Build first creates the cameras, world objects, top bar, tools and tabs, then passes
		/// them to the manager in one chain. Tools must exist before that chain, because the
		/// manager's getTool is looked up under the tools object by its child name.
		/// </summary>
		[Scene("MapEditor")]
		public static void Build(SceneBuilder b)
		{
			SceneObject canvas = EditorParts.Basics(b, "MapEditor");
			// PointerOverCanvas receives the canvas it sits on as its own "canvas" member.
			canvas.Add("PointerOverCanvas").Set("PointerOverCanvas", "canvas", canvas);
			SceneObject cam = b.Find("Main Camera");
			// The main camera carries the zoom, editor camera, raycaster and lighting components,
			// and starts orthographic at size 6.
			cam.Add("OrthographicZoom", E + "EditorCamera", "Raycaster2D", "LightingSystem").Set("Camera", "orthographic", true).Set("Camera", "orthographicSize", 6f);
			// EditorCamera gets the UI canvas and a zero offset. The manager later receives this
			// same camera as both cam and masterCamera.
			cam.Set("OrthographicZoom", "size", new Vector2(2f, 30f)).Set("OrthographicZoom", "wheelSensitivity", 1f)
				.Set(E + "EditorCamera", "uiCanvas", canvas).Set(E + "EditorCamera", "offset", new Vector2(0f, 0f));
			// The overlay camera is a child of the main camera, so it moves with it. It takes the
			// same orthographic size of 6, so both views start at the same scale.
			SceneObject overlay = cam.Child("OverlayCamera", "Camera");
			overlay.Set("Camera", "orthographic", true).Set("Camera", "orthographicSize", 6f);

			SceneObject manager = b.Root("MapEditorManager", M);
			ItemPrefabs.Register(b, new System.Collections.Generic.List<Item>());
			EntityPrefabs.Register(b);
			// The editable area: 1024 x 1024 blocks around the maps' default origin (512, 512).
			SceneObject region = WorldParts.Region(b).Set("Region", "width", 1024).Set("Region", "height", 1024);
			SceneObject background = null;
			// Resources.Load returns null when no LightTransitions asset is found. In that case
			// the region keeps its default lightTransitions, no Background object is made, and
			// background stays null, which is why the manager only receives it conditionally
			// further down.
			object lightTransitions = UnityEngine.Resources.Load("LightTransitions", b.Type("LightTransitions"));
			if (lightTransitions != null)
			{
				region.Set("Region", "lightTransitions", lightTransitions);
				// The Background object follows the main camera's transform as its
				// backgroundCamera.
				background = b.Root("Background", "Background").Set("Background", "backgroundCamera", cam.Transform);
			}
			// PlaceMark gets one child per mesh layer, each with a MeshFilter and MeshRenderer.
			// Each child is stored in the PlaceMark member of the same name, so the strings in the
			// array must match PlaceMark's fields.
			SceneObject placeMark = b.Root("PlaceMark", "PlaceMark");
			foreach (string mesh in new[] { "meshRendererBlock", "meshRendererBack", "meshRendererCoverage", "meshRendererOre", "meshRendererFrontBorder", "meshRendererBackBorder" })
				placeMark.Set("PlaceMark", mesh, placeMark.Child(mesh, "MeshFilter", "MeshRenderer"));
			placeMark.Set("PlaceMark", "spriteRenderer", placeMark.Child("Sprite", "SpriteRenderer"));
			// The origin mark, black background, sunlight and max ambient light are plain root
			// objects. They only become meaningful once the manager receives them in the final
			// chain. The black background starts inactive.
			SceneObject origin = b.Root("MapOrigin", "SpriteRenderer");
			SceneObject black = b.Root("BlackBackground", "SpriteRenderer").Active(false);
			SceneObject sunlight = b.Root("Sunlight", "MeshFilter", "MeshRenderer");
			SceneObject maxAmbient = b.Root("MaxAmbientLight", "MeshFilter", "MeshRenderer");

			// Top bar: file, toggles, time, map type and background.
			SceneObject bar = canvas.Child("TopBar").Rect(0f, 1f, 1f, 1f, 0f, -50f, 0f, 100f);
			// Each top-bar button calls the manager method named in its last argument; the Open
			// button calls Load.
			EditorParts.Button(bar, "New", "New", manager, M, "New");
			EditorParts.Button(bar, "Open", "Open", manager, M, "Load");
			EditorParts.Button(bar, "Save", "Save", manager, M, "Save");
			// The four toggle buttons are kept in variables because the manager receives them as
			// toogleLight, toogleTrigger, toogleGrid and toogleRoot.
			SceneObject light = EditorParts.Button(bar, "ToggleLight", "Light", manager, M, "ToogleLight");
			SceneObject trigger = EditorParts.Button(bar, "ToggleTrigger", "Triggers", manager, M, "ToogleTriggers");
			SceneObject grid = EditorParts.Button(bar, "ToggleGrid", "Grid", manager, M, "ToogleGrid");
			SceneObject root = EditorParts.Button(bar, "ToggleRoot", "Root", manager, M, "ToogleRoot");
			// Hour and Minute are both created before either is wired, so that each can hold a
			// reference to the other besides its own text.
			SceneObject hour = bar.Child("Hour", "Image", E + "Hour");
			SceneObject minute = bar.Child("Minute", "Image", E + "Minute");
			hour.Set(E + "Hour", "text", EditorParts.Text(hour, "Text")).Set(E + "Hour", "minute", minute);
			minute.Set(E + "Minute", "text", EditorParts.Text(minute, "Text")).Set(E + "Minute", "hour", hour);
			// Popup options come from the game's enums by reflection. MapType is left at its
			// component default, while the background popup's initialBiome is set to "Grasslands".
			SceneObject mapType = Popup(bar, "MapType", E + "MapTypePopup", null, null, Enum("Map+MapType", b));
			SceneObject backgroundPopup = Popup(bar, "Background", E + "BackgroundPopup", "initialBiome", "Grasslands", Enum("BiomeID", b));
			// The Info label is given the main camera as its zoom source.
			SceneObject info = canvas.Child("Info", E + "Info").Rect(0.5f, 0f, 0.5f, 0f, 0f, 50f, 400f, 100f);
			info.Set(E + "Info", "text", EditorParts.Text(info, "Text")).Set(E + "Info", "zoom", cam);
			// The ambient window is built hidden and handed to the manager as selectAmbientWindow.
			SceneObject ambientWindow = AmbientWindow(b, canvas, manager);

			SceneObject tools = Tools(b, canvas);
			SceneObject tabs = Tabs(b, canvas);

			// The marker prefabs are templates built by Marker and ExitMark, not objects placed in
			// the scene.
			manager.Set(M, "region", region).Set(M, "placemark", placeMark).Set(M, "backgroundPopup", backgroundPopup)
				.Set(M, "mapTypePopup", mapType).Set(M, "blackBackground", black).Set(M, "mapTools", tools)
				.Set(M, "getTool", tools.Transform.Find("GetTool").GetComponent(b.Type(E + "GetTool")))
				.Set(M, "mapOriginMark", origin).Set(M, "cam", cam).Set(M, "sunlight", sunlight).Set(M, "maxAmbientLight", maxAmbient)
				.Set(M, "overlayCamera", overlay).Set(M, "masterCamera", cam).Set(M, "hourViewer", hour).Set(M, "minuteViewer", minute)
				.Set(M, "toogleLight", light).Set(M, "toogleTrigger", trigger).Set(M, "toogleGrid", grid).Set(M, "toogleRoot", root)
				.Set(M, "selectAmbientWindow", ambientWindow)
				.Set(M, "startPositionPrefab", Marker(b, "StartPositionViewer")).Set(M, "checkpointPrefab", Marker(b, "CheckpointViewer"))
				.Set(M, "triggerPrefab", Marker(b, "TriggerViewer")).Set(M, "camColliderPrefab", Marker(b, "CamColliderViewer"))
				.Set(M, "exitMarkPrefab", ExitMark(b));
			// The manager's background is set only when the LightTransitions asset was found and
			// the Background object exists.
			if (background != null) manager.Set(M, "background", background);

			EditorParts.ContextMenu(b, canvas);
			// The inspector's colour buttons open the colour picker RiseUtilsManager holds; the map editor has no language or variables panels.
			canvas.Child("RiseUtils", "RiseUtils.RiseUtilsManager").Set("RiseUtils.RiseUtilsManager", "colorPicker", EditorParts.ColorPicker(canvas))
				.Set("RiseUtils.RiseUtilsManager", "optionsPanel", null).Set("RiseUtils.RiseUtilsManager", "usedLanguagesPanel", null)
				.Set("RiseUtils.RiseUtilsManager", "variablesPanel", null);
			// The item selector, save window and confirmation dialog are built by EditorParts.
			// Only the last two are handed to the manager.
			EditorParts.SelectItem(b, canvas, true);
			manager.Set(M, "saveWindow", EditorParts.SaveWindow(b, canvas));
			manager.Set(M, "confirmation", EditorParts.Confirmation(b, canvas));
		}

		/// <summary>The ambient background picker ("Selecionar Ambiente"): none, one button per ambient background, close.</summary>
		static SceneObject AmbientWindow(SceneBuilder b, SceneObject canvas, SceneObject manager)
		{
			// The window starts hidden. Each choice both calls the manager and gets a second
			// onClick listener that calls SetActive(false) on the window, so picking an ambient
			// also closes it.
			SceneObject window = canvas.Child("SelectAmbientWindow", "Image", "VerticalLayoutGroup").Active(false);
			EditorParts.Text(window, "Title", "Ambient");
			EditorParts.Button(window, "None", "None", manager, M, "RemoveAmbientBackground").Listen("Button", "onClick", window, null, "SetActive", false);
			// Only one ambient background is offered. Its AmbientBackground component is passed as
			// the argument of SetAmbientBackground.
			SceneObject cave = WorldParts.AmbientBackgrounds(b);
			EditorParts.Button(window, "Cave", "Cave", manager, M, "SetAmbientBackground", cave.Get("AmbientBackground"))
				.Listen("Button", "onClick", window, null, "SetActive", false);
			EditorParts.Button(window, "Close", "Close", window, null, "SetActive", false);
			return window;
		}

		/// <summary>The names of an enum of the game (for the popup options).</summary>
		static string[] Enum(string type, SceneBuilder b)
		{
			// A nested enum is named with "+", as reflection names nested types, for example
			// "Map+MapType". If b.Type finds no such type, the popup gets an empty option list
			// instead of failing.
			Type t = b.Type(type);
			return t == null ? new string[0] : System.Enum.GetNames(t);
		}

		/// <summary>A popup field (BackgroundPopup, MapTypePopup, IntPopup): label, option list, one button per option.</summary>
		static SceneObject Popup(SceneObject parent, string name, string component, string initialMember, string initial, string[] options)
		{
			// The popup is itself a button whose click calls Toogle on its component. The option
			// list starts hidden. Each option button calls SetText on the popup's component with
			// its own label.
			SceneObject popup = parent.Child(name, "Image", "Button", component);
			SceneObject text = EditorParts.Text(popup, "Text");
			SceneObject list = popup.Child("Options", "VerticalLayoutGroup").Active(false);
			foreach (string option in options)
				EditorParts.Button(list, option, option, popup, component, "SetText", option);
			popup.Listen("Button", "onClick", popup, component, "Toogle");
			popup.Set(component, "fieldText", text).Set(component, "options", list);
			// A null initialMember leaves the component's own default. Only the background popup
			// passes one.
			if (initialMember != null) popup.Set(component, initialMember, initial);
			return popup;
		}

		/// <summary>A field of a [Serializable] class held by a component (the tools' option groups).</summary>
		static void Nested(SceneObject so, string component, string field, string member, object value)
		{
			// Nested fills a field of an option-group object held by a tool component. It reads
			// the group, creates it if it is still null, then sets one member on it.
			Component c = so.Get(component);
			object holder = SceneObject.GetMember(c, field);
			if (holder == null)
			{
				// CreateInstance with true also accepts a non-public parameterless constructor.
				// The type comes from the field's declared type, not from a value.
				holder = System.Activator.CreateInstance(FieldType(c, field), true);
				// The new group is stored back on the component, so later calls for the same field
				// reuse it. For example, FillOverlap's two calls fill one fillOverlap object.
				SceneObject.SetMember(c, field, holder);
			}
			// A SceneObject value is replaced by the component on that object whose type matches
			// the member's declared type. For example, xPopup receives the IntPopup component of
			// the X popup.
			SceneObject.SetMember(holder, member, value is SceneObject ? ((SceneObject)value).GameObject.GetComponent(FieldType(holder, member)) : value);
		}

		/// <summary>
		/// FieldType walks from the runtime type up through each base type. DeclaredOnly at every
		/// level lets it find private fields declared on a base class. If no level declares the
		/// member, it throws MissingMemberException with the holder's type name and the member
		/// name.
		/// </summary>
		static Type FieldType(object holder, string member)
		{
			for (Type t = holder.GetType(); t != null; t = t.BaseType)
			{
				System.Reflection.FieldInfo f = t.GetField(member, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
				if (f != null) return f.FieldType;
			}
			throw new MissingMemberException(holder.GetType().Name, member);
		}

		/// <summary>The tool bar and each tool with its options panel. Order: the Q W E R T keys select tools 0-4, Y and U
		/// tools 6 and 7; the right click of tool 1 turns decorations, so tool 1 is the item brush.</summary>
		static SceneObject Tools(SceneBuilder b, SceneObject canvas)
		{
			// The tool bar holds each tool object followed by its button, so tools and buttons
			// alternate as children.
			SceneObject tools = canvas.Child("Tools", E + "MapTools", "VerticalLayoutGroup").Rect(0f, 0f, 0f, 1f, 60f, 0f, 120f, -200f);
			tools.Set(E + "MapTools", "selected", new Color(0.55f, 0.8f, 1f)).Set(E + "MapTools", "unselected", Color.white)
				.Set(E + "MapTools", "selectedHighlight", new Color(0.65f, 0.85f, 1f)).Set(E + "MapTools", "unselectedHightlight", new Color(0.9f, 0.9f, 0.9f));
			// The position in this array is the tool's index in MapTools.tools and in the key
			// mapping above. Reordering the names changes which key selects which tool.
			string[] names = { "SelectTool", "ItemTool", "EraserTool", "StampTool", "MapLightTool", "GetTool", "EditBlockedTool", "EditBuildingTool",
				"EditMusicMarkTool", "EditNotSpawnTool", "EditShowNameTool" };
			object[] list = new object[names.Length];
			for (int i = 0; i < names.Length; i++)
			{
				string c = E + names[i];
				SceneObject tool = tools.Child(names[i], c);
				// The button label drops "Tool", so "SelectTool" shows "Select" and
				// "EditMusicMarkTool" shows "EditMusicMark". The button calls Select on its own
				// tool.
				SceneObject button = EditorParts.Button(tools, names[i] + "Button", names[i].Replace("Tool", ""), tool, c, "Select");
				// Every tool gets an Options child, even the tools the switch below leaves empty.
				SceneObject options = tool.Child("Options", "VerticalLayoutGroup");
				tool.Set(c, "button", button).Set(c, "toolOptions", options);
				// The list holds the tool components rather than the SceneObjects, because it
				// becomes the MapTools tools member.
				list[i] = tool.Get(c);
				// Only five tools get option controls. GetTool and the Edit tools keep an empty
				// options panel.
				switch (names[i])
				{
					case "SelectTool":
						Layers(tool, c, options, false);
						break;
					case "ItemTool":
						FillOverlap(tool, c, options);
						Grid(tool, c, options);
						// Only the item brush has the both-layers and auto-blocked toggles.
						tool.Set(c, "bothLayersButton", EditorParts.Button(options, "BothLayers", "Both layers", tool, c, "ToogleBothLayers"))
							.Set(c, "autoBlockedButton", EditorParts.Button(options, "AutoBlocked", "Auto blocked", tool, c, "ToogleAutoBlocked"));
						break;
					case "EraserTool":
						Layers(tool, c, options, true);
						Grid(tool, c, options);
						break;
					case "StampTool":
						FillOverlap(tool, c, options);
						Layers(tool, c, options, false);
						break;
					case "MapLightTool":
						// The light tool gets buttons 1 to 5, stored as button1 to button5. Each
						// passes its number to SelectLight.
						for (int l = 1; l <= 5; l++)
							tool.Set(c, "button" + l, EditorParts.Button(options, "Light" + l, l.ToString(), tool, c, "SelectLight", l));
						break;
				}
			}
			tools.Set(E + "MapTools", "tools", list);
			// GetTool and SelectTool are found by their child names, so these names must stay
			// equal to the entries in names.
			SceneObject.SetMember(tools.Transform.Find("GetTool").GetComponent(b.Type(E + "GetTool")), "selectTool",
				tools.Transform.Find("SelectTool").GetComponent(b.Type(E + "SelectTool")));
			return tools;
		}

		static void FillOverlap(SceneObject tool, string c, SceneObject options)
		{
			// The Fill and Overlap buttons go into the same fillOverlap group object on the tool.
			Nested(tool, c, "fillOverlap", "fillButton", EditorParts.Button(options, "Fill", "Fill", tool, c, "SelectFill"));
			Nested(tool, c, "fillOverlap", "overlapButton", EditorParts.Button(options, "Overlap", "Overlap", tool, c, "SelectOverlap"));
		}

		static void Grid(SceneObject tool, string c, SceneObject options)
		{
			// The size options are the strings "1" to "20", so a grid dimension can only be picked
			// from 1 to 20 through the list.
			string[] sizes = new string[20];
			for (int i = 0; i < 20; i++) sizes[i] = (i + 1).ToString();
			SceneObject x = Popup(options, "X", E + "IntPopup", null, null, sizes);
			SceneObject y = Popup(options, "Y", E + "IntPopup", null, null, sizes);
			// Popup has no initial text for IntPopup, so the labels are set to "1" directly. The
			// lookup relies on the label child created by Popup being named "Text".
			x.Transform.Find("Text").GetComponent<TMPro.TextMeshProUGUI>().text = "1";
			y.Transform.Find("Text").GetComponent<TMPro.TextMeshProUGUI>().text = "1";
			// The + and − buttons are added inside each popup, after its option list, and call the
			// popup's own step methods.
			EditorParts.Button(x, "Increase", "+", x, E + "IntPopup", "IncreaseValue");
			EditorParts.Button(x, "Decrease", "-", x, E + "IntPopup", "DecreaseValue");
			EditorParts.Button(y, "Increase", "+", y, E + "IntPopup", "IncreaseValue");
			EditorParts.Button(y, "Decrease", "-", y, E + "IntPopup", "DecreaseValue");
			// The grid group receives the IntPopup components of the X and Y popups through
			// Nested's component lookup.
			Nested(tool, c, "grid", "xPopup", x);
			Nested(tool, c, "grid", "yPopup", y);
		}

		static void Layers(SceneObject tool, string c, SceneObject options, bool entity)
		{
			// Each layer gets a button stored as its lower-case name plus "Button" that calls
			// "Toogle" plus its name. For example, "Coverage" gives coverageButton and
			// ToogleCoverage.
			foreach (string layer in new[] { "Front", "Back", "Item", "Coverage", "Ore", "Liquid", "Entity" })
				Nested(tool, c, "layers", layer.ToLowerInvariant() + "Button", EditorParts.Button(options, layer, layer, tool, c, "Toogle" + layer));
			// Front, back and item start enabled for every tool that has layers. Coverage, ore and
			// liquid keep their defaults.
			foreach (string layer in new[] { "front", "back", "item" })
				Nested(tool, c, "layers", layer, true);
			// Only the eraser passes true, so only it starts with the entity layer enabled.
			if (entity) Nested(tool, c, "layers", "entity", true);
		}

		/// <summary>The three tabs: the palettes, the inspector and the map's dialogue events.</summary>
		static SceneObject Tabs(SceneBuilder b, SceneObject canvas)
		{
			// Along the right edge: the tabs, and under them their panels.
			SceneObject tabs = canvas.Child("Tabs", E + "MapEditorTab").Rect(1f, 1f, 1f, 1f, -200f, -150f, 400f, 100f);
			// The items panel starts closed so the tabs' first toggle opens it; the other two start open so their
			// managers wake, and that toggle closes them.
			SceneObject itemsPanel = canvas.Child("ItemsPanel", "VerticalLayoutGroup").Rect(1f, 0f, 1f, 1f, -200f, -100f, 400f, -200f).Active(false);
			// The inspector and events panels share the items panel's anchors and size, so they
			// occupy the same area and are shown one at a time by the tab component.
			SceneObject inspectorPanel = canvas.Child("InspectorPanel", "VerticalLayoutGroup").Rect(1f, 0f, 1f, 1f, -200f, -100f, 400f, -200f);
			SceneObject eventsPanel = canvas.Child("EventsPanel", "VerticalLayoutGroup").Rect(1f, 0f, 1f, 1f, -200f, -100f, 400f, -200f);
			// Each tab button calls its Select method on the tab component with false as its
			// argument.
			SceneObject items = EditorParts.Button(tabs, "Items", "Items", tabs, E + "MapEditorTab", "SelectItems", false);
			SceneObject inspector = EditorParts.Button(tabs, "Inspector", "Inspector", tabs, E + "MapEditorTab", "SelectInspector", false);
			SceneObject events = EditorParts.Button(tabs, "Events", "Events", tabs, E + "MapEditorTab", "SelectEvents", false);
			// The tab colours match the selected and unselected colours of the tool bar.
			tabs.Set(E + "MapEditorTab", "items", items).Set(E + "MapEditorTab", "inspector", inspector).Set(E + "MapEditorTab", "events", events)
				.Set(E + "MapEditorTab", "itemsPanel", itemsPanel).Set(E + "MapEditorTab", "inspectorPanel", inspectorPanel)
				.Set(E + "MapEditorTab", "eventsPanel", eventsPanel)
				.Set(E + "MapEditorTab", "selectedColor", new Color(0.55f, 0.8f, 1f)).Set(E + "MapEditorTab", "unselectedColor", Color.white);

			// Palettes: the picked item, the last used ones and one list per kind.
			SceneObject selected = itemsPanel.Child("SelectedItem", E + "SelectedItemView");
			// SelectedItemView shows the picked item through its Icon image.
			selected.Set(E + "SelectedItemView", "icon", selected.Child("Icon", "Image"));
			// The three pick buttons are templates. Each calls its own pick method when clicked.
			SceneObject itemPick = Pick(b, "ItemPickMap", E + "ItemPickMap", "PickItem");
			SceneObject liquidPick = Pick(b, "LiquidPick", E + "LiquidPick", "PickLiquid");
			SceneObject entityPick = Pick(b, "EntityPickMap", E + "EntityPickMap", "PickEntity");
			// The last-used row only needs the item pick prefab.
			itemsPanel.Child("LastUsed", E + "LastUsedItems").Set(E + "LastUsedItems", "itemPickPrefab", itemPick);
			// One PickList per kind receives its kind as a string, plus all three pick prefabs.
			foreach (string type in new[] { "Block", "Decoration", "Coverage", "Ore", "Liquid", "Entity" })
				itemsPanel.Child(type + "List", E + "PickList").Set(E + "PickList", "type", type)
					.Set(E + "PickList", "itemPickPrefab", itemPick).Set(E + "PickList", "liquidPickPrefab", liquidPick)
					.Set(E + "PickList", "entityPickPrefab", entityPick);

			// The inspector receives the tabs object as its tab member.
			Inspector(b, inspectorPanel, tabs);

			SceneObject eventsManager = eventsPanel.Child("DialogueEvents", E + "DialogueEventsManager");
			SceneObject eventsContent = eventsManager.Child("Content", "VerticalLayoutGroup");
			// The add button's container is the content's last child; the events' viewers go before it.
			SceneObject add = eventsContent.Child("AddEvent");
			// The Add Event button sits inside the add container and calls AddEvent on the events
			// manager.
			EditorParts.Button(add, "Add", "Add Event", eventsManager, E + "DialogueEventsManager", "AddEvent");
			eventsManager.Set(E + "DialogueEventsManager", "content", eventsContent).Set(E + "DialogueEventsManager", "addEventContainer", add)
				.Set(E + "DialogueEventsManager", "viewerPrefab", EventViewer(b));
			return tabs;
		}

		static SceneObject Pick(SceneBuilder b, string name, string component, string method)
		{
			// The pick is a template that carries its button, pick component and TooltipCaller.
			// The pick's own object is passed as the tooltip member.
			SceneObject pick = b.Template(name, "Image", "Button", component, "TooltipCaller");
			pick.Set(component, "icon", pick.Child("Icon", "Image")).Set(component, "tooltip", pick);
			pick.Listen("Button", "onClick", pick, component, method);
			return pick;
		}

		/// <summary>The inspector and one prefab per field drawer.</summary>
		static SceneObject Inspector(SceneBuilder b, SceneObject panel, SceneObject tabs)
		{
			// Builds the inspector panel and one template per kind of field it can draw. The
			// inspector gets every template in one chain at the end.
			const string I = E + "Inspector";
			SceneObject inspector = panel.Child("Inspector", I, "SizeFitter");
			SceneObject title = EditorParts.Text(inspector, "Title");
			SceneObject content = inspector.Child("Content", "VerticalLayoutGroup");
			// The Delete button is made with no target method and starts hidden. The inspector
			// only receives it as deleteButton.
			SceneObject delete = EditorParts.Button(inspector, "Delete", "Delete", null, null, null).Active(false);
			inspector.Set(I, "title", title).Set(I, "content", content).Set(I, "tab", tabs).Set(I, "deleteButton", delete)
				.Set(I, "contentSizeFitter", inspector);

			SceneObject value = Drawer(b, "ValueInspector");
			value.Set(E + "ValueInspector", "valueName", EditorParts.Text(value, "Name"))
				.Set(E + "ValueInspector", "inputField", EditorParts.Input(value, "Input", value, E + "ValueInspector", "ChangeValue"));
			SceneObject boolean = Drawer(b, "BoolInspector");
			boolean.Set(E + "BoolInspector", "boolName", EditorParts.Text(boolean, "Name"))
				.Set(E + "BoolInspector", "toogle", EditorParts.Toggle(boolean, "Toggle", "", boolean, E + "BoolInspector", "Change"));
			SceneObject vector2 = Drawer(b, "Vector2Inspector");
			vector2.Set(E + "Vector2Inspector", "valueName", EditorParts.Text(vector2, "Name"))
				.Set(E + "Vector2Inspector", "xInputField", EditorParts.Input(vector2, "X")).Set(E + "Vector2Inspector", "yInputField", EditorParts.Input(vector2, "Y"));
			SceneObject enumeration = Drawer(b, "EnumInspector");
			SceneObject selectedText = EditorParts.Text(enumeration, "Selected");
			// The whole enum drawer is a button that calls Toogle. The option area is passed as
			// optionsArea.
			enumeration.Add("Button").Listen("Button", "onClick", enumeration, E + "EnumInspector", "Toogle");
			enumeration.Set(E + "EnumInspector", "enumName", EditorParts.Text(enumeration, "Name")).Set(E + "EnumInspector", "selectedText", selectedText)
				.Set(E + "EnumInspector", "optionsArea", enumeration.Child("Options", "VerticalLayoutGroup"));
			SceneObject option = Drawer(b, "EnumOption");
			// Each enum option is a clickable template that calls Select on itself.
			option.Add("Button").Listen("Button", "onClick", option, E + "EnumOption", "Select");
			option.Set(E + "EnumOption", "text", EditorParts.Text(option, "Text"));
			SceneObject color = Drawer(b, "ColorInspector");
			SceneObject colorButton = EditorParts.ColorButton(color, "Color");
			color.Set(E + "ColorInspector", "valueName", EditorParts.Text(color, "Name")).Set(E + "ColorInspector", "colorButton", colorButton);
			SceneObject chest = Drawer(b, "ChestInspector");
			// The Add container holds the + button and is itself passed as addButton.
			SceneObject chestAdd = chest.Child("Add");
			EditorParts.Button(chestAdd, "Add", "+", chest, E + "ChestInspector", "AddItem");
			chest.Set(E + "ChestInspector", "content", chest.Child("Content", "VerticalLayoutGroup")).Set(E + "ChestInspector", "addButton", chestAdd);
			SceneObject slot = Drawer(b, "ChestSlot");
			// A chest slot's icon calls ChangeItem. Its Min, Max and Chance inputs call their own
			// change methods, and X calls DeleteItem.
			slot.Add("TooltipCaller");
			SceneObject slotIcon = slot.Child("Icon", "Image", "Button");
			slotIcon.Listen("Button", "onClick", slot, E + "ChestSlot", "ChangeItem");
			slot.Set(E + "ChestSlot", "icon", slotIcon).Set(E + "ChestSlot", "tooltipCaller", slot)
				.Set(E + "ChestSlot", "min", EditorParts.Input(slot, "Min", slot, E + "ChestSlot", "ChangeMin"))
				.Set(E + "ChestSlot", "max", EditorParts.Input(slot, "Max", slot, E + "ChestSlot", "ChangeMax"))
				.Set(E + "ChestSlot", "chance", EditorParts.Input(slot, "Chance", slot, E + "ChestSlot", "ChangeChance"));
			EditorParts.Button(slot, "Delete", "X", slot, E + "ChestSlot", "DeleteItem");
			SceneObject set = Drawer(b, "SetInspector");
			// Each slot's index is passed to ChangeItem, from weapon as 0 to back as 5. The icons
			// are stored as the slot name plus "Icon", for example weaponIcon.
			string[] setSlots = { "weapon", "ammo", "head", "chest", "pants", "back" };
			for (int i = 0; i < setSlots.Length; i++)
			{
				SceneObject icon = set.Child(setSlots[i], "Image", "Button");
				icon.Listen("Button", "onClick", set, E + "SetInspector", "ChangeItem", i);
				set.Set(E + "SetInspector", setSlots[i] + "Icon", icon);
			}
			SceneObject header = Drawer(b, "Header");
			header.Set(E + "Header", "text", EditorParts.Text(header, "Text"));

			// The conditions, actions and variables drawers come from Group, each with its own row
			// viewer template.
			inspector.Set(I, "valuePrefab", value).Set(I, "boolPrefab", boolean).Set(I, "vector2InspectorPrefab", vector2)
				.Set(I, "enumPrefab", enumeration).Set(I, "enumOptionPrefab", option).Set(I, "colorPrefab", color)
				.Set(I, "chestPrefab", chest).Set(I, "chestSlotPrefab", slot).Set(I, "setPrefab", set).Set(I, "headerPrefab", header)
				.Set(I, "conditionPrefab", Group(b, "ConditionInspector", "conditionsContent", "AddCondition"))
				.Set(I, "conditionViewerPrefab", ConditionViewer(b))
				.Set(I, "actionPrefab", Group(b, "ActionInspector", "actionsContent", "AddAction"))
				.Set(I, "actionViewerPrefab", ActionViewer(b))
				.Set(I, "variablesPrefab", Group(b, "VariablesInspector", "variablesContent", "AddVariable"))
				.Set(I, "variableViewerPrefab", VariableViewer(b));
			return inspector;
		}

		static SceneObject Drawer(SceneBuilder b, string name)
		{
			// The component name is E plus the template name, so "Header" uses MapEditor.Header. A
			// template name must therefore equal its editor class name.
			return b.Template(name, "RectTransform", E + name);
		}

		/// <summary>A foldable list drawer (conditions, actions, variables): title, fold arrow, its rows and the add button.</summary>
		static SceneObject Group(SceneBuilder b, string name, string rowsMember, string add)
		{
			// Clicking the group calls ToogleContent. The rows container is stored under the
			// member name given by the caller, such as conditionsContent.
			string c = E + name;
			SceneObject group = Drawer(b, name);
			SceneObject title = EditorParts.Text(group, "Title");
			group.Add("Button").Listen("Button", "onClick", group, c, "ToogleContent");
			SceneObject content = group.Child("Content", "VerticalLayoutGroup");
			// The rows' container holds the add button as its first child; the rows follow it.
			SceneObject rows = content.Child("Rows", "VerticalLayoutGroup");
			// The + button is the first child of the rows container, so rows added by the drawer
			// come after it.
			EditorParts.Button(rows, "Add", "+", group, c, add);
			return group.Set(c, "title", title).Set(c, "foldArrow", group.Child("FoldArrow", "Image")).Set(c, "content", content).Set(c, rowsMember, rows);
		}

		/// <summary>A named event of the map: its name and its actions.</summary>
		static SceneObject EventViewer(SceneBuilder b)
		{
			const string C = E + "DialogueEventViewer";
			// Like Group, the viewer folds on click through ToogleContent. Its + button is the
			// first child of its rows, and those rows become actionsContent.
			SceneObject viewer = b.Template("DialogueEventViewer", "RectTransform", C);
			// The name input calls ChangeEventName and is passed as eventName.
			SceneObject name = EditorParts.Input(viewer, "Name", viewer, C, "ChangeEventName");
			SceneObject content = viewer.Child("Content", "VerticalLayoutGroup");
			SceneObject rows = content.Child("Rows", "VerticalLayoutGroup");
			EditorParts.Button(rows, "Add", "+", viewer, C, "AddAction");
			EditorParts.Button(viewer, "Delete", "X", viewer, C, "Delete");
			viewer.Add("Button").Listen("Button", "onClick", viewer, C, "ToogleContent");
			return viewer.Set(C, "eventName", name).Set(C, "title", EditorParts.Text(viewer, "Title")).Set(C, "content", content)
				.Set(C, "actionsContent", rows).Set(C, "foldArrow", viewer.Child("FoldArrow", "Image"));
		}

		/// <summary>One condition row: type, name, operator, value or yes/no.</summary>
		static SceneObject ConditionViewer(SceneBuilder b)
		{
			const string C = E + "ConditionViewer";
			// Each dropdown-like field is a button whose label shows the current choice and whose
			// option list starts hidden. Each option sets the value and then closes its list.
			SceneObject v = Drawer(b, "ConditionViewer");
			SceneObject type = EditorParts.Button(v, "Type", "", v, C, "ToggleTypeOptions");
			SceneObject typeOptions = v.Child("TypeOptions", "VerticalLayoutGroup").Active(false);
			// The options are labelled as ChangeType reads them: QuestOjective's label is "QuestObjective".
			// Each option also closes its list, as the scene's second listener on it does.
			foreach (string t in Enum("Condition+ConditionType", b))
			{
				string label = t == "QuestOjective" ? "QuestObjective" : t;
				EditorParts.Button(typeOptions, label, label, v, C, "ChangeType", label).Listen("Button", "onClick", v, C, "ToggleTypeOptions");
			}
			SceneObject operatorContainer = v.Child("Operator");
			SceneObject op = EditorParts.Button(operatorContainer, "Field", "", v, C, "ToggleOperatorOptions");
			SceneObject operatorOptions = operatorContainer.Child("Options", "VerticalLayoutGroup").Active(false);
			// Only ">", "<", ">=" and "<=" have their transforms collected. "=" and "!=" contain
			// neither character, so they stay out of numberOperators.
			object numberOperators = new System.Collections.Generic.List<object>();
			foreach (string o in new[] { "=", "!=", ">", "<", ">=", "<=" })
			{
				SceneObject button = EditorParts.Button(operatorOptions, o, o, v, C, "ChangeOperator", o).Listen("Button", "onClick", v, C, "ToggleOperatorOptions");
				if (o.Contains(">") || o.Contains("<")) ((System.Collections.Generic.List<object>)numberOperators).Add(button.Transform);
			}
			v.Set(C, "numberOperators", numberOperators);
			SceneObject boolContainer = v.Child("Bool");
			// True and False call ChangeValue with their label, the same method the value input
			// calls.
			SceneObject boolField = EditorParts.Button(boolContainer, "Field", "", v, C, "ToggleBoolOptions");
			SceneObject boolOptions = boolContainer.Child("Options", "VerticalLayoutGroup").Active(false);
			foreach (string o in new[] { "True", "False" })
				EditorParts.Button(boolOptions, o, o, v, C, "ChangeValue", o).Listen("Button", "onClick", v, C, "ToggleBoolOptions");
			SceneObject name = EditorParts.Input(v, "Name", v, C, "ChangeName");
			SceneObject valueLabel = EditorParts.Text(v, "ValueLabel");
			SceneObject value = EditorParts.Input(v, "Value", v, C, "ChangeValue");
			EditorParts.Button(v, "Up", "^", v, C, "GoUp");
			EditorParts.Button(v, "Down", "v", v, C, "GoDown");
			EditorParts.Button(v, "Delete", "X", v, C, "Delete");
			// typeField, operatorField and boolField receive the buttons' text labels from Label,
			// not the buttons themselves.
			return v.Set(C, "typeOptions", typeOptions).Set(C, "operatorOptions", operatorOptions).Set(C, "boolOptions", boolOptions)
				.Set(C, "typeField", Label(type)).Set(C, "nameField", name).Set(C, "operatorField", Label(op)).Set(C, "valueField", value)
				.Set(C, "boolField", Label(boolField)).Set(C, "valueLabel", valueLabel).Set(C, "operatorContainer", operatorContainer)
				.Set(C, "boolContainer", boolContainer);
		}

		/// <summary>
		/// Label expects the button to have a child named "Text" with a TextMeshProUGUI. If there
		/// is no such child, Find returns null and the GetComponent call throws.
		/// </summary>
		static TMPro.TextMeshProUGUI Label(SceneObject button)
		{
			return button.Transform.Find("Text").GetComponent<TMPro.TextMeshProUGUI>();
		}

		/// <summary>One action row: type, operator, two values, two yes/no fields, a list choice and two positions.</summary>
		static SceneObject ActionViewer(SceneBuilder b)
		{
			// Built like the condition row, but its type options come from EventAction+ActionType
			// and its operators are "=", "+", "−", "*" and "/".
			const string C = E + "ActionViewer";
			SceneObject v = Drawer(b, "ActionViewer");
			SceneObject type = EditorParts.Button(v, "Type", "", v, C, "ToggleTypeOptions");
			SceneObject typeOptions = v.Child("TypeOptions", "VerticalLayoutGroup").Active(false);
			foreach (string t in Enum("EventAction+ActionType", b))
				EditorParts.Button(typeOptions, t, t, v, C, "ChangeType", t).Listen("Button", "onClick", v, C, "ToggleTypeOptions");
			SceneObject opContainer = v.Child("Operator");
			SceneObject op = EditorParts.Button(opContainer, "Field", "", v, C, "ToggleOperatorOptions");
			SceneObject opOptions = opContainer.Child("Options", "VerticalLayoutGroup").Active(false);
			System.Collections.Generic.List<object> mulDiv = new System.Collections.Generic.List<object>();
			foreach (string o in new[] { "=", "+", "-", "*", "/" })
			{
				SceneObject button = EditorParts.Button(opOptions, o, o, v, C, "ChangeOperator", o).Listen("Button", "onClick", v, C, "ToggleOperatorOptions");
				// Only "*" and "/" are collected into mulDivOperators.
				if (o == "*" || o == "/") mulDiv.Add(button.Transform);
			}
			v.Set(C, "mulDivOperators", mulDiv);
			SceneObject value1 = v.Child("Value1");
			SceneObject value2 = v.Child("Value2");
			SceneObject bool1 = v.Child("Bool1");
			SceneObject bool2 = v.Child("Bool2");
			SceneObject enumContainer = v.Child("Enum");
			SceneObject pos1 = v.Child("Pos1");
			SceneObject pos2 = v.Child("Pos2");
			// Each position container has a Get button that calls GetPos1 or GetPos2 on the row.
			EditorParts.Button(pos1, "Get", "Get", v, C, "GetPos1");
			EditorParts.Button(pos2, "Get", "Get", v, C, "GetPos2");
			EditorParts.Button(v, "Up", "^", v, C, "GoUp");
			EditorParts.Button(v, "Down", "v", v, C, "GoDown");
			EditorParts.Button(v, "Delete", "X", v, C, "Delete");
			return v.Set(C, "typeOptions", typeOptions).Set(C, "opOptions", opOptions).Set(C, "typeField", Label(type)).Set(C, "opField", Label(op))
				.Set(C, "value1Field", EditorParts.Input(value1, "Field", v, C, "ChangeValue1"))
				.Set(C, "value2Field", EditorParts.Input(value2, "Field", v, C, "ChangeValue2"))
				.Set(C, "enumField", EditorParts.TmpDropdown(enumContainer, "Field", new string[0], v, C, "ChangeEnum"))
				.Set(C, "bool1Field", EditorParts.Toggle(bool1, "Field", "", v, C, "ChangeBool1"))
				.Set(C, "bool2Field", EditorParts.Toggle(bool2, "Field", "", v, C, "ChangeBool2"))
				.Set(C, "value1Label", EditorParts.Text(value1, "Label")).Set(C, "value2Label", EditorParts.Text(value2, "Label"))
				.Set(C, "bool1Label", EditorParts.Text(bool1, "Label")).Set(C, "bool2Label", EditorParts.Text(bool2, "Label"))
				.Set(C, "enumLabel", EditorParts.Text(enumContainer, "Label"))
				.Set(C, "value1Container", value1).Set(C, "value2Container", value2).Set(C, "opContainer", opContainer)
				.Set(C, "bool1Container", bool1).Set(C, "bool2Container", bool2).Set(C, "enumContainer", enumContainer)
				.Set(C, "pos1Container", pos1).Set(C, "pos2Container", pos2)
				.Set(C, "posX1", EditorParts.Input(pos1, "X", v, C, "ChangePosX1")).Set(C, "posY1", EditorParts.Input(pos1, "Y", v, C, "ChangePosY1"))
				.Set(C, "posX2", EditorParts.Input(pos2, "X", v, C, "ChangePosX2")).Set(C, "posY2", EditorParts.Input(pos2, "Y", v, C, "ChangePosY2"))
				.Set(C, "pos1Label", EditorParts.Text(pos1, "Label"));
		}

		static SceneObject VariableViewer(SceneBuilder b)
		{
			const string C = E + "VariableDataViewer";
			// The variable row has a name input, a value input, a type dropdown filled from
			// VariableData+VarType, and a toggle. The value input and the toggle both call
			// OnChangeValue.
			SceneObject v = Drawer(b, "VariableDataViewer");
			EditorParts.Button(v, "Delete", "X", v, C, "Delete");
			return v.Set(C, "nameField", EditorParts.Input(v, "Name", v, C, "OnChangeName"))
				.Set(C, "valueField", EditorParts.Input(v, "Value", v, C, "OnChangeValue"))
				.Set(C, "typeField", EditorParts.TmpDropdown(v, "Type", Enum("VariableData+VarType", b), v, C, "OnChangeType"))
				.Set(C, "toggle", EditorParts.Toggle(v, "Toggle", "", v, C, "OnChangeValue"));
		}

		/// <summary>A draggable marker of the map (start position, checkpoint, trigger, camera collider).</summary>
		static SceneObject Marker(SceneBuilder b, string name)
		{
			// The marker component is E plus the name, for example MapEditor.TriggerViewer.
			// Trigger markers alone are put on the "Trigger" layer.
			SceneObject marker = b.Template(name, "SpriteRenderer", "BoxCollider2D", E + name);
			if (name == "TriggerViewer") marker.Layer("Trigger");
			return marker;
		}

		static SceneObject ExitMark(SceneBuilder b)
		{
			// The exit mark uses the component "ExitMark" without the E prefix, unlike the other
			// markers.
			return b.Template("ExitMarkViewer", "SpriteRenderer", "BoxCollider2D", "ExitMark");
		}
	}
}
