// UI pieces the three editor scenes (MapEditor, RiseTalk, RiseQuest) share: RiseUtils' windows, panels and drop-downs.
using System.Collections.Generic;

namespace GameHostProgram
{
	/// <summary>
	/// Static helpers that lay out editor UI through SceneObject and SceneBuilder, naming
	/// components by type-name strings. Two static caches, the dropdown option row and the sound,
	/// are tied to the builder that made them.
	/// </summary>
	static class EditorParts
	{
		/// <summary>A TextMeshPro text.</summary>
		public static SceneObject Text(SceneObject parent, string name, string text = null)
		{
			SceneObject t = parent.Child(name, "TextMeshProUGUI");
			// Only a given text is set. With null the component keeps its default, as for the
			// captions and labels that other code fills in.
			if (text != null) t.Set("TextMeshProUGUI", "text", text);
			return t;
		}

		/// <summary>A button with a plain label; a click calls method on targetComponent of target.</summary>
		public static SceneObject Button(SceneObject parent, string name, string label, SceneObject target, string targetComponent, string method, object argument = null)
		{
			// The label child is named "Text"; SaveWindow finds the confirm button's label by that
			// name.
			SceneObject button = parent.Child(name, "Image", "Button");
			Text(button, "Text", label);
			// Without a target the button is built with no listener.
			if (target != null) button.Listen("Button", "onClick", target, targetComponent, method, argument);
			return button;
		}

		/// <summary>A text input; its end of edit calls method on targetComponent of target when one is given.</summary>
		public static SceneObject Input(SceneObject parent, string name, SceneObject target = null, string targetComponent = null, string method = null, string eventMember = "onEndEdit")
		{
			// eventMember lets the search boxes use onValueChanged, so they react to every change
			// rather than at the end of editing.
			SceneObject input = parent.Child(name, "Image", "TMP_InputField");
			if (target != null) input.Listen("TMP_InputField", eventMember, target, targetComponent, method);
			return input;
		}

		/// <summary>A TextMeshPro drop-down with its options and caption; a change calls method on targetComponent of target.</summary>
		public static SceneObject TmpDropdown(SceneObject parent, string name, string[] options, SceneObject target = null, string targetComponent = null, string method = null)
		{
			SceneObject dropdown = parent.Child(name, "Image", "TMP_Dropdown");
			// The "Label" child becomes captionText, where the dropdown shows its chosen option.
			SceneObject caption = Text(dropdown, "Label");
			// The options are then added to the component returned by Get, as a new List copied
			// from the array.
			dropdown.Set("TMP_Dropdown", "captionText", caption);
			((TMPro.TMP_Dropdown)dropdown.Get("TMP_Dropdown")).AddOptions(new List<string>(options));
			if (target != null) dropdown.Listen("TMP_Dropdown", "onValueChanged", target, targetComponent, method);
			return dropdown;
		}

		public static SceneObject Toggle(SceneObject parent, string name, string label, SceneObject target = null, string targetComponent = null, string method = null)
		{
			// The toggle carries only the Toggle component and a label child, with no Image.
			SceneObject toggle = parent.Child(name, "Toggle");
			Text(toggle, "Label", label);
			if (target != null) toggle.Listen("Toggle", "onValueChanged", target, targetComponent, method);
			return toggle;
		}

		/// <summary>RiseUtils.Dropdown: label, the option list (template with its content) and the option row it copies.</summary>
		public static SceneObject Dropdown(SceneBuilder b, SceneObject parent, string name)
		{
			SceneObject dropdown = parent.Child(name, "Image", "RiseUtils.Dropdown");
			SceneObject label = Text(dropdown, "Label");
			// Rows are meant to go under the template's Content child; the row itself is the
			// shared option template from DropdownOption.
			SceneObject template = dropdown.Child("Template", "Image");
			SceneObject content = template.Child("Content", "VerticalLayoutGroup");
			return dropdown.Set("RiseUtils.Dropdown", "label", label).Set("RiseUtils.Dropdown", "template", template)
				.Set("RiseUtils.Dropdown", "content", content).Set("RiseUtils.Dropdown", "itemTemplate", DropdownOption(b));
		}

		/// <summary>
		/// Cached option template and the builder it belongs to. The builder is compared by
		/// reference, so each new builder (Build makes one per scene) gets its own template, while
		/// every RiseUtils.Dropdown in one scene shares the same one.
		/// </summary>
		static SceneObject dropdownOption;
		static SceneBuilder dropdownOptionOf;
		static SceneObject DropdownOption(SceneBuilder b)
		{
			if (dropdownOptionOf == b) return dropdownOption;
			// The option row pairs a Toggle child with a Label text, both linked as fields of
			// RiseUtils.DropdownOption.
			SceneObject option = b.Template("DropdownOption", "RectTransform", "RiseUtils.DropdownOption");
			SceneObject toggle = option.Child("Toggle", "Toggle");
			SceneObject label = Text(option, "Label");
			option.Set("RiseUtils.DropdownOption", "toggle", toggle).Set("RiseUtils.DropdownOption", "label", label);
			dropdownOptionOf = b;
			return dropdownOption = option;
		}

		/// <summary>Camera, event system and the UI canvas every editor has.</summary>
		public static SceneObject Basics(SceneBuilder b, string scene)
		{
			// The SceneDefinitions root is told which scene it stands for.
			b.Root("SceneDefinitions", "SceneDefinitions").Set("SceneDefinitions", "scene", scene);
			// The MainCamera tag is what Camera.main finds, and GameHost.Print uses that camera to
			// place world objects in screen pixels.
			b.Root("Main Camera", "Camera", "AudioListener").Tag("MainCamera").At(0, 0, -10);
			b.Root("EventSystem", "EventSystem");
			SceneObject audio = b.Root("AudioManager", "AudioManager");
			// The asset is looked up by the game's AudioSettings type and assigned only when
			// found; otherwise the field is left as it is.
			object audioSettings = UnityEngine.Resources.Load("AudioSettings", b.Type("AudioSettings"));
			if (audioSettings != null) audio.Set("AudioManager", "audioSettings", audioSettings);
			SceneObject canvas = b.Root("Canvas", "Canvas", "CanvasScaler", "GraphicRaycaster");
			// Every editor canvas gets the message list as its first child.
			MessageManager(b, canvas);
			return canvas;
		}

		/// <summary>A sound prefab (SFX with its source), for the popups' and messages' sounds.</summary>
		public static SceneObject Sound(SceneBuilder b)
		{
			// Cached per builder like DropdownOption, so all popups and messages in one scene
			// share one sound template.
			if (soundOf == b) return sound;
			SceneObject sfx = b.Template("Sound", "AudioSource", "SFX");
			// The SFX source points at the template's own object, and the clip list holds a single
			// Click clip.
			sfx.Set("SFX", "source", sfx).Set("SFX", "clips", new object[] { UnityEngine.Resources.Load("Audio/SFX/Click", typeof(UnityEngine.AudioClip)) });
			soundOf = b;
			return sound = sfx;
		}
		static SceneObject sound;
		static SceneBuilder soundOf;

		/// <summary>The Yes/No/Ok popup with its opening sound.</summary>
		public static SceneObject Confirmation(SceneBuilder b, SceneObject canvas)
		{
			// Adds the shared sound to the popup made by MenuParts as the sound it opens with.
			return MenuParts.Confirmation(canvas).Set("RiseUtils.Confirmation", "openSound", Sound(b));
		}

		/// <summary>The on-screen message list, all its kinds made from one message row.</summary>
		static SceneObject MessageManager(SceneBuilder b, SceneObject canvas)
		{
			// One Message template, with an Icon and a Text, serves all seven prefab fields set
			// below.
			SceneObject message = b.Template("Message", "RectTransform", "Animator", "Message");
			SceneObject icon = message.Child("Icon", "Image");
			SceneObject text = Text(message, "Text");
			message.Set("Message", "icon", icon).Set("Message", "messageText", text).Set("Message", "sound", Sound(b));
			SceneObject manager = canvas.Child("Messages", "MessageManager").Rect(0f, 0f, 0f, 0f, 160f, 160f, 300f, 300f);
			// Warning is a live child of the manager, not a template, so it is in the scene from
			// the start.
			SceneObject warning = manager.Child("Warning", "Animator", "Message");
			warning.Set("Message", "icon", warning.Child("Icon", "Image")).Set("Message", "messageText", Text(warning, "Text")).Set("Message", "sound", Sound(b));
			foreach (string prefab in new[] { "messagePrefab", "questStartedPrefab", "questUpdatedPrefab", "questCompletedPrefab", "technologyPrefab", "placePrefab", "cityFoundedPrefab" })
				manager.Set("MessageManager", prefab, message);
			return manager.Set("MessageManager", "warningMessage", warning).Set("MessageManager", "maxVisibleMessages", 5).Set("MessageManager", "minTime", 2f)
				.Set("MessageManager", "transitionSpeed", 10f);
		}

		/// <summary>RiseUtilsManager with its language panels, variables panel and colour picker. The used-languages panel comes
		/// first: the options panel reads it when it starts.</summary>
		public static SceneObject RiseUtils(SceneBuilder b, SceneObject canvas)
		{
			// The manager is the first child made here. Panels and their buttons follow in order,
			// and later canvas children draw over earlier ones.
			SceneObject manager = canvas.Child("RiseUtils", "RiseUtils.RiseUtilsManager");

			SceneObject used = canvas.Child("UsedLanguagesPanel", "Animator", "RiseUtils.UsedLanguagesPanel");
			SceneObject usedContent = used.Child("Content", "VerticalLayoutGroup");
			SceneObject usedRow = b.Template("UsedLanguage", "RectTransform", "RiseUtils.UsedLanguage");
			SceneObject usedText = Text(usedRow, "Text");
			usedRow.Set("RiseUtils.UsedLanguage", "text", usedText);
			// The Delete button calls Delete on the row template's own UsedLanguage, not on the
			// panel.
			Button(usedRow, "Delete", "X", usedRow, "RiseUtils.UsedLanguage", "Delete");
			// The language dropdown starts with no options; none are given here.
			SceneObject language = TmpDropdown(used, "Language", new string[0]);
			Button(used, "Add", "+", used, "RiseUtils.UsedLanguagesPanel", "AddUsedLanguage");
			used.Set("RiseUtils.UsedLanguagesPanel", "anim", used).Set("RiseUtils.UsedLanguagesPanel", "content", usedContent)
				.Set("RiseUtils.UsedLanguagesPanel", "usedLanguagePrefab", usedRow).Set("RiseUtils.UsedLanguagesPanel", "language", language);
			Button(canvas, "LanguagesButton", "Languages", used, "RiseUtils.UsedLanguagesPanel", "Toogle");

			SceneObject options = canvas.Child("OptionsPanel", "Animator", "RiseUtils.OptionsPanel");
			// A change of the current language goes straight to the manager's
			// InvokeLanguageChanged.
			SceneObject current = TmpDropdown(options, "CurrentLanguage", new string[0], manager, "RiseUtils.RiseUtilsManager", "InvokeLanguageChanged");
			SceneObject reference = TmpDropdown(options, "ReferenceLanguage", new string[0], options, "RiseUtils.OptionsPanel", "OnReferenceLanguageChanged");
			// The reference dropdown gets a second listener, so the options panel's handler runs
			// first and the manager's second, in the order they were added.
			reference.Listen("TMP_Dropdown", "onValueChanged", manager, "RiseUtils.RiseUtilsManager", "InvokeRefLanguageChanged");
			SceneObject showReference = Toggle(options, "ShowReference", "Show reference", options, "RiseUtils.OptionsPanel", "OnShowReferenceChanged");
			options.Set("RiseUtils.OptionsPanel", "anim", options).Set("RiseUtils.OptionsPanel", "currentLanguage", current)
				.Set("RiseUtils.OptionsPanel", "referenceLanguage", reference).Set("RiseUtils.OptionsPanel", "showReference", showReference);
			Button(canvas, "OptionsButton", "Options", options, "RiseUtils.OptionsPanel", "Toogle");

			// ColorPicker and VariablesPanel are created inside this chain, so they come after the
			// options panel and its button.
			manager.Set("RiseUtils.RiseUtilsManager", "usedLanguagesPanel", used).Set("RiseUtils.RiseUtilsManager", "optionsPanel", options)
				.Set("RiseUtils.RiseUtilsManager", "colorPicker", ColorPicker(canvas))
				.Set("RiseUtils.RiseUtilsManager", "variablesPanel", VariablesPanel(b, canvas));
			return manager;
		}

		static SceneObject VariablesPanel(SceneBuilder b, SceneObject canvas)
		{
			SceneObject panel = canvas.Child("VariablesPanel", "Animator", "RiseUtils.VariablesPanel");
			SceneObject content = panel.Child("Content", "VerticalLayoutGroup");
			SceneObject row = b.Template("Variable", "RectTransform", "RiseUtils.Variable");
			// The name input reports its end of edit to the panel, while the type dropdown reports
			// to the row.
			SceneObject name = Input(row, "Name", panel, "RiseUtils.VariablesPanel", "VarNameChanged");
			SceneObject type = TmpDropdown(row, "Type", new[] { "String", "Bool", "Int", "Float", "Event", "Time" }, row, "RiseUtils.Variable", "TypeChanged");
			Button(row, "Delete", "X", row, "RiseUtils.Variable", "Delete");
			row.Set("RiseUtils.Variable", "nameField", name).Set("RiseUtils.Variable", "typeDropdown", type);
			Button(panel, "Add", "+", panel, "RiseUtils.VariablesPanel", "AddVariableFromButton");
			panel.Set("RiseUtils.VariablesPanel", "anim", panel).Set("RiseUtils.VariablesPanel", "content", content).Set("RiseUtils.VariablesPanel", "variablePrefab", row);
			Button(canvas, "VariablesButton", "Variables", panel, "RiseUtils.VariablesPanel", "Toogle");
			return panel;
		}

		/// <summary>The colour picker window: the picker (its rectangle picks a colour) and a close button.</summary>
		public static SceneObject ColorPicker(SceneObject canvas)
		{
			SceneObject window = canvas.Child("ColorPicker", "RiseUtils.ColorPickerWindow");
			// The picker and its close button are both anchored to the window's centre.
			SceneObject picker = window.Child("Picker", "Image", "GUIColorPicker").Rect(0.5f, 0.5f, 0.5f, 0.5f, 0f, 0f, 256f, 256f);
			Button(window, "Close", "X", window, "RiseUtils.ColorPickerWindow", "Close").Rect(0.5f, 0.5f, 0.5f, 0.5f, 148f, 148f, 30f, 30f);
			return window.Set("RiseUtils.ColorPickerWindow", "colorPicker", picker);
		}

		/// <summary>The save/open/export window: path, file name, folder list, drive buttons.</summary>
		public static SceneObject SaveWindow(SceneBuilder b, SceneObject canvas)
		{
			SceneObject window = canvas.Child("SaveWindow", "RiseUtils.SaveWindow");
			SceneObject title = Text(window, "Title");
			// Ending an edit of the path calls OnChangePath; the file name input below has no
			// listener.
			SceneObject path = Input(window, "Path", window, "RiseUtils.SaveWindow", "OnChangePath");
			SceneObject fileNameLabel = Text(window, "FileNameLabel", "File name");
			SceneObject fileName = Input(window, "FileName");
			SceneObject list = window.Child("FileList", "VerticalLayoutGroup");
			SceneObject scroll = window.Child("Scrollbar", "Scrollbar");
			SceneObject hotkeys = window.Child("Hotkeys", "VerticalLayoutGroup");
			Button(window, "Up", "Up", window, "RiseUtils.SaveWindow", "GoToAbove");
			Button(window, "Desktop", "Desktop", window, "RiseUtils.SaveWindow", "GoToDesktop");
			Button(window, "Documents", "Documents", window, "RiseUtils.SaveWindow", "GoToMyDocuments");
			// The confirm button gets an empty label; its TextMeshProUGUI becomes the window's
			// confirmText below.
			SceneObject confirm = Button(window, "Confirm", "", window, "RiseUtils.SaveWindow", "Confirm");
			Button(window, "Cancel", "Cancel", window, "RiseUtils.SaveWindow", "Close");

			// Each file row calls GoToPath on itself when clicked. The hotkey template below gets
			// only a label, with no listener.
			SceneObject file = b.Template("FileItem", "Image", "Button", "RiseUtils.FileItem");
			SceneObject icon = file.Child("Icon", "Image");
			SceneObject fileText = Text(file, "Text");
			file.Set("RiseUtils.FileItem", "icon", icon).Set("RiseUtils.FileItem", "text", fileText);
			file.Listen("Button", "onClick", file, "RiseUtils.FileItem", "GoToPath");
			SceneObject hotkey = b.Template("Hotkey", "Image", "Button");
			Text(hotkey, "Text");

			// Finding "Text" under confirm depends on Button naming its label child that way.
			return window.Set("RiseUtils.SaveWindow", "title", title).Set("RiseUtils.SaveWindow", "path", path)
				.Set("RiseUtils.SaveWindow", "fileNameLabel", fileNameLabel).Set("RiseUtils.SaveWindow", "fileName", fileName)
				.Set("RiseUtils.SaveWindow", "confirmText", confirm.Transform.Find("Text").GetComponent<TMPro.TextMeshProUGUI>())
				.Set("RiseUtils.SaveWindow", "fileList", list).Set("RiseUtils.SaveWindow", "fileListScroll", scroll)
				.Set("RiseUtils.SaveWindow", "hotkeysPanel", hotkeys)
				.Set("RiseUtils.SaveWindow", "fileItemPrefab", file).Set("RiseUtils.SaveWindow", "hotkeyPrefab", hotkey);
		}

		/// <summary>The right-click menu and the button row it copies.</summary>
		public static SceneObject ContextMenu(SceneBuilder b, SceneObject canvas)
		{
			// Sized by its rows (content size fitter): closed, with none, it has no area to catch the pointer.
			SceneObject menu = canvas.Child("ContextMenu", "Image", "RiseUtils.ContextMenu").Rect(0.5f, 0.5f, 0.5f, 0.5f);
			SceneObject content = menu.Child("Content", "VerticalLayoutGroup");
			SceneObject button = b.Template("ContextButton", "Image", "Button", "RiseUtils.ContextButton");
			SceneObject text = Text(button, "Text");
			// The row's button field points at its own object, which carries the Button component.
			button.Set("RiseUtils.ContextButton", "text", text).Set("RiseUtils.ContextButton", "button", button);
			return menu.Set("RiseUtils.ContextMenu", "content", content).Set("RiseUtils.ContextMenu", "buttonPrefab", button);
		}

		/// <summary>The item picker window (every collectable item of the database).</summary>
		public static SceneObject SelectItem(SceneBuilder b, SceneObject canvas, bool includePlaceholders)
		{
			SceneObject window = canvas.Child("SelectItem", "Image", "RiseUtils.SelectItem");
			SceneObject search = Input(window, "Search", window, "RiseUtils.SelectItem", "Search", "onValueChanged");
			// Content is a plain child with no components of its own.
			SceneObject content = window.Child("Content");
			Button(window, "Cancel", "Cancel", window, "RiseUtils.SelectItem", "Cancel");
			// The pick template carries a TooltipCaller, and its tooltip field points at its own
			// object.
			SceneObject pick = b.Template("ItemPickSelect", "Image", "Button", "RiseUtils.ItemPickSelect", "TooltipCaller");
			SceneObject icon = pick.Child("Icon", "Image");
			pick.Set("RiseUtils.ItemPickSelect", "icon", icon).Set("RiseUtils.ItemPickSelect", "tooltip", pick);
			pick.Listen("Button", "onClick", pick, "RiseUtils.ItemPickSelect", "PickItem");
			return window.Set("RiseUtils.SelectItem", "searchInput", search).Set("RiseUtils.SelectItem", "content", content)
				.Set("RiseUtils.SelectItem", "itemPickPrefab", pick).Set("RiseUtils.SelectItem", "includePlaceholders", includePlaceholders);
		}

		/// <summary>The entity picker window (every entity of the database).</summary>
		public static SceneObject SelectEntity(SceneBuilder b, SceneObject canvas)
		{
			// Built the same way as SelectItem, without the placeholder flag.
			SceneObject window = canvas.Child("SelectEntity", "Image", "RiseUtils.SelectEntity");
			SceneObject search = Input(window, "Search", window, "RiseUtils.SelectEntity", "Search", "onValueChanged");
			SceneObject content = window.Child("Content");
			Button(window, "Cancel", "Cancel", window, "RiseUtils.SelectEntity", "Cancel");
			SceneObject pick = b.Template("EntityPickSelect", "Image", "Button", "RiseUtils.EntityPickSelect", "TooltipCaller");
			SceneObject icon = pick.Child("Icon", "Image");
			pick.Set("RiseUtils.EntityPickSelect", "icon", icon).Set("RiseUtils.EntityPickSelect", "tooltip", pick);
			pick.Listen("Button", "onClick", pick, "RiseUtils.EntityPickSelect", "PickEntity");
			return window.Set("RiseUtils.SelectEntity", "searchInput", search).Set("RiseUtils.SelectEntity", "content", content)
				.Set("RiseUtils.SelectEntity", "entityPickPrefab", pick);
		}

		/// <summary>A "pick an item" field: the caller, its label, the chosen item's name and icon.</summary>
		public static SceneObject ItemCaller(SceneObject parent, string name)
		{
			// One object carries both the caller and the viewer, so the field needs no extra links
			// between objects.
			SceneObject caller = parent.Child(name, "Image", "Button", "RiseUtils.SelectItemCaller", "RiseUtils.ItemSelectedViewer");
			SceneObject label = Text(caller, "Label", "Select item");
			SceneObject itemName = Text(caller, "ItemName");
			SceneObject icon = caller.Child("Icon", "Image");
			// ItemChanged gets a fresh UnityEvent before the Listen two lines below attaches the
			// viewer's UpdateSelectedItem, so each change of item refreshes the shown name and
			// icon.
			caller.Set("RiseUtils.SelectItemCaller", "ItemChanged", new UnityEngine.Events.UnityEvent());
			caller.Listen("Button", "onClick", caller, "RiseUtils.SelectItemCaller", "OpenSelectItem");
			caller.Listen("RiseUtils.SelectItemCaller", "ItemChanged", caller, "RiseUtils.ItemSelectedViewer", "UpdateSelectedItem");
			return caller.Set("RiseUtils.ItemSelectedViewer", "selectItemCaller", caller).Set("RiseUtils.ItemSelectedViewer", "selectItemLabel", label)
				.Set("RiseUtils.ItemSelectedViewer", "itemName", itemName).Set("RiseUtils.ItemSelectedViewer", "itemIcon", icon);
		}

		/// <summary>A "pick an entity" field: the caller, its label, the chosen entity's name and icon.</summary>
		public static SceneObject EntityCaller(SceneObject parent, string name)
		{
			SceneObject caller = parent.Child(name, "Image", "Button", "RiseUtils.SelectEntityCaller", "RiseUtils.EntitySelectedViewer");
			SceneObject label = Text(caller, "Label", "Select entity");
			SceneObject entityName = Text(caller, "EntityName");
			SceneObject icon = caller.Child("Icon", "Image");
			// Same as in ItemCaller: EntityChanged gets its own event before UpdateSelectedEntity
			// is attached to it.
			caller.Set("RiseUtils.SelectEntityCaller", "EntityChanged", new UnityEngine.Events.UnityEvent());
			caller.Listen("Button", "onClick", caller, "RiseUtils.SelectEntityCaller", "OpenSelectEntity");
			caller.Listen("RiseUtils.SelectEntityCaller", "EntityChanged", caller, "RiseUtils.EntitySelectedViewer", "UpdateSelectedEntity");
			return caller.Set("RiseUtils.EntitySelectedViewer", "selectEntityCaller", caller).Set("RiseUtils.EntitySelectedViewer", "selectEntityLabel", label)
				.Set("RiseUtils.EntitySelectedViewer", "entityName", entityName).Set("RiseUtils.EntitySelectedViewer", "entityIcon", icon);
		}

		/// <summary>The reference-language text shown under an input (RiseUtils.FieldReference).</summary>
		public static SceneObject FieldReference(SceneObject parent, string name)
		{
			SceneObject reference = parent.Child(name, "RiseUtils.FieldReference");
			// The reference text sits in an input field child named Field.
			SceneObject field = reference.Child("Field", "Image", "TMP_InputField");
			return reference.Set("RiseUtils.FieldReference", "field", field);
		}

		/// <summary>A colour swatch that opens the colour picker.</summary>
		public static SceneObject ColorButton(SceneObject parent, string name)
		{
			SceneObject button = parent.Child(name, "Image", "Button", "RiseUtils.ColorButton");
			// The swatch's image field points at its own object, and a click calls OpenColorPicker
			// on it.
			button.Set("RiseUtils.ColorButton", "image", button);
			button.Listen("Button", "onClick", button, "RiseUtils.ColorButton", "OpenColorPicker");
			return button;
		}
	}
}
