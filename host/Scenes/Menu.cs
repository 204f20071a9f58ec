// Scene "Menu": the main menu (play, options, controls, quit), the save list, character creation, options and controls.
namespace GameHostProgram
{
	/// <summary>UI pieces the menu scenes share.</summary>
	static class MenuParts
	{
		/// <summary>A button with a translated label; a click calls method on targetComponent of target.</summary>
		public static SceneObject Button(SceneObject parent, string name, string langCode, SceneObject target, string targetComponent, string method, object argument = null)
		{
			// The label goes on a child named Text, so the button's own object carries only the
			// Image, Button and Animator components listed here, and a caller can reach the label
			// by that child name.
			SceneObject button = parent.Child(name, "Image", "Button", "Animator");
			Label(button, "Text", langCode);
			// With a null target no click listener is added, so a caller can wire the button with
			// Listen afterwards; argument is handed to Listen as given and may stay null.
			if (target != null)
				button.Listen("Button", "onClick", target, targetComponent, method, argument);
			return button;
		}

		/// <summary>A TextMeshPro text filled from the language file.</summary>
		public static SceneObject Label(SceneObject parent, string name, string langCode)
		{
			// Only langCode is stored on LanguageTextPro and no string is written to the
			// TextMeshProUGUI here, so what the label shows depends on that component and the
			// language code passed in.
			return parent.Child(name, "TextMeshProUGUI", "LanguageTextPro").Set("LanguageTextPro", "langCode", langCode);
		}

		/// <summary>
		/// Unlike Label, no LanguageTextPro or language code is attached, so the text shows
		/// whatever the owning component writes into it, as with the title, save names and key
		/// entries below.
		/// </summary>
		public static SceneObject Text(SceneObject parent, string name)
		{
			return parent.Child(name, "TextMeshProUGUI");
		}

		/// <summary>The scene's AudioManager with the sound settings asset and the mixer; music is a Music child set on musicField.</summary>
		public static SceneObject AudioManager(SceneBuilder b, string musicField)
		{
			// Options later looks this object up with b.Find("AudioManager"), so the root name
			// must stay AudioManager and this call must run before the Options window is built.
			SceneObject audio = b.Root("AudioManager", "AudioManager");
			// A new AudioMixer named AudioMixer is assigned here, and the Options sliders read
			// this same instance back from the manager, so every volume slider in the scene drives
			// this one mixer.
			audio.Set("AudioManager", "audioMixer", new UnityEngine.Audio.AudioMixer { name = "AudioMixer" });
			// Resources.Load returns null when no AudioSettings asset of that type exists; the
			// manager then keeps no settings and no sound prefabs are made, while the music child
			// below is still built.
			object audioSettings = UnityEngine.Resources.Load("AudioSettings", b.Type("AudioSettings"));
			if (audioSettings != null)
			{
				audio.Set("AudioManager", "audioSettings", audioSettings);
				// The settings name their sounds by prefab path (Audio/SFX/<Name>): each is a sound prefab with its clip.
				foreach (System.Reflection.FieldInfo f in audioSettings.GetType().GetFields())
				{
					// The cast makes the null test use UnityEngine.Object equality, which also
					// counts a destroyed object as null; fields that are not SFX, or already hold
					// a sound, are skipped, so sounds the asset already references are kept.
					if (f.FieldType.Name != "SFX" || (UnityEngine.Object)f.GetValue(audioSettings) != null)
						continue;
					// The field name gets its first letter upper-cased to form the prefab name: a
					// field named click gives Sound(b, "Click") and so the path Audio/SFX/Click.
					f.SetValue(audioSettings, Sound(b, char.ToUpperInvariant(f.Name[0]) + f.Name.Substring(1)));
				}
			}
			if (musicField != null)
			{
				// The Music child carries both the Music component and its AudioSource, and
				// Music's source field points back at this same object.
				SceneObject music = audio.Child("Music", "Music", "AudioSource");
				music.Set("Music", "source", music);
				// musicField names the AudioManager field that receives the child (menuMusic in
				// the menu scene); a null musicField skips the music child entirely.
				audio.Set("AudioManager", musicField, music);
			}
			return audio;
		}

		/// <summary>The sound prefab Audio/SFX/name (SFX with its source and clip), registered once.</summary>
		public static UnityEngine.Component Sound(SceneBuilder b, string name)
		{
			// For name "Popup" the path is Audio/SFX/Popup, used both to load the clip and as the
			// prefab's key.
			string path = "Audio/SFX/" + name;
			UnityEngine.GameObject prefab;
			// A path already in Host.Prefabs skips the build, so only the first call for a name
			// loads the clip and makes the prefab; later calls reuse the registered one.
			if (!UnityEngine.Host.Prefabs.TryGetValue(path, out prefab))
			{
				// The clip is loaded before the prefab takes the same path (Resources.Load would then give the prefab).
				object clip = UnityEngine.Resources.Load(path, typeof(UnityEngine.AudioClip));
				SceneObject sound = b.Prefab(path, "AudioSource", "SFX");
				// clips holds a single entry, the loaded clip, which is null when Resources.Load
				// finds no AudioClip at that path.
				sound.Set("SFX", "source", sound).Set("SFX", "clips", new object[] { clip });
				prefab = sound.GameObject;
			}
			// Both branches end here and return the SFX component rather than the GameObject,
			// which is what the SFX-typed settings fields and the Confirmation's openSound
			// receive.
			return prefab.GetComponent(b.Type("SFX"));
		}

		/// <summary>The Yes/No/Ok popup (RiseUtils.Confirmation); it hides itself on Awake.</summary>
		public static SceneObject Confirmation(SceneObject canvas)
		{
			// Every part is a child of the Confirmation object and is reached only through the
			// fields set below; no listeners are wired on Confirm or Cancel here.
			SceneObject c = canvas.Child("Confirmation", "Confirmation");
			SceneObject title = Text(c, "Title");
			SceneObject description = Text(c, "Description");
			SceneObject input = c.Child("InputField", "TMP_InputField");
			SceneObject confirm = c.Child("Confirm", "Image", "Button");
			SceneObject confirmText = Text(confirm, "Text");
			SceneObject cancel = c.Child("Cancel", "Image", "Button");
			SceneObject cancelText = Text(cancel, "Text");
			// The buttons and their texts are passed as separate fields, so the Confirmation can
			// change the button texts without looking up children.
			return c.Set("Confirmation", "title", title).Set("Confirmation", "description", description)
				.Set("Confirmation", "inputField", input).Set("Confirmation", "confirm", confirm).Set("Confirmation", "cancel", cancel)
				.Set("Confirmation", "confirmText", confirmText).Set("Confirmation", "cancelText", cancelText);
		}

		/// <summary>
		/// The fade Image is a child of the ScreenFade object and is handed to it as image;
		/// MenuScene passes the returned object to MainMenuManager as screenFade.
		/// </summary>
		public static SceneObject ScreenFade(SceneObject canvas)
		{
			SceneObject fade = canvas.Child("ScreenFade", "ScreenFade");
			SceneObject image = fade.Child("Image", "Image");
			return fade.Set("ScreenFade", "image", image);
		}

		/// <summary>Options window: display, resolution, textures, language popups, volume sliders and defaults.</summary>
		public static SceneObject Options(SceneBuilder b, SceneObject parent, SceneObject defaultsTarget, string defaultsComponent)
		{
			SceneObject options = parent.Child("Options", "Options", "Animator");
			// The window is its own anim reference, so the Options component and the Animator it
			// uses sit on one object.
			options.Set("Options", "anim", options);
			// One PopupOption template is made per Options window and shared by all four popups.
			SceneObject popupOption = PopupOptionTemplate(b);
			// The last argument sets languageValues: true for Display and Textures, false for
			// Resolution and Language.
			TextPopup(options, "Display", "ui.Display", popupOption, true);
			TextPopup(options, "Resolution", "ui.Resolution", popupOption, false);
			TextPopup(options, "Textures", "ui.Textures", popupOption, true);
			TextPopup(options, "Language", "ui.Language", popupOption, false);
			// The sliders set the scene's one mixer (the AudioManager's).
			object mixer = SceneObject.GetMember(b.Find("AudioManager").Get("AudioManager"), "audioMixer");
			AudioSlider(options, "Music", "ui.Music", "MusicVolume", mixer);
			AudioSlider(options, "Effects", "ui.Effects", "SFXVolume", mixer);
			AudioSlider(options, "Ambient", "ui.Ambient", "AmbientVolume", mixer);
			// The Default button calls SetDefaults on whatever component the caller passes; the
			// menu passes its MainMenuManager.
			Button(options, "Default", "ui.Default", defaultsTarget, defaultsComponent, "SetDefaults");
			return options;
		}

		static SceneObject PopupOptionTemplate(SceneBuilder b)
		{
			// Button, text, language text and PopupOption share one object, so text and langText
			// below both point at the template itself.
			SceneObject option = b.Template("PopupOption", "Button", "TextMeshProUGUI", "LanguageTextPro", "PopupOption");
			option.Set("PopupOption", "text", option).Set("PopupOption", "langText", option);
			// Select is wired once on the template, on the option's own PopupOption component.
			option.Listen("Button", "onClick", option, "PopupOption", "Select");
			return option;
		}

		static SceneObject TextPopup(SceneObject options, string id, string langCode, SceneObject popupOption, bool languageValues)
		{
			SceneObject item = options.Child(id, "TextPopup");
			Label(item, "Label", langCode);
			SceneObject field = item.Child("Field", "Image", "Button");
			SceneObject fieldText = field.Child("Text", "TextMeshProUGUI", "LanguageTextPro");
			SceneObject list = item.Child("Options", "Image");
			SceneObject container = list.Child("Container", "VerticalLayoutGroup");
			// The option list starts inactive; the field button's click goes to the TextPopup's
			// Toogle method, wired below.
			list.Active(false);
			// fieldText and fieldLang are the same object, read once as its text and once as its
			// language text; optionsReference gives each popup the Options window, alongside its
			// id such as Display.
			item.Set("TextPopup", "id", id).Set("TextPopup", "optionsReference", options)
				.Set("TextPopup", "fieldText", fieldText).Set("TextPopup", "fieldLang", fieldText).Set("TextPopup", "fieldButton", field)
				.Set("TextPopup", "prefab", popupOption).Set("TextPopup", "optionsTransform", list).Set("TextPopup", "optionsContainer", container)
				.Set("TextPopup", "languageValues", languageValues);
			field.Listen("Button", "onClick", item, "TextPopup", "Toogle");
			return item;
		}

		/// <summary>A volume slider: its value is the mixer parameter's volume in decibels, -80 (silent) to 0 (full, the default).</summary>
		static SceneObject AudioSlider(SceneObject options, string name, string langCode, string mixerParameter, object mixer)
		{
			SceneObject slider = options.Child(name, "Slider", "AudioSlider");
			Label(slider, "Label", langCode);
			// m_MinValue and m_MaxValue are the Slider's serialized range fields, written directly
			// by name.
			slider.Set("Slider", "m_MinValue", -80f).Set("Slider", "m_MaxValue", 0f);
			// mixerGroup receives the mixer parameter's name as a plain string (MusicVolume,
			// SFXVolume or AmbientVolume), together with the shared mixer object.
			slider.Set("AudioSlider", "slider", slider).Set("AudioSlider", "mixerGroup", mixerParameter).Set("AudioSlider", "audioMixer", mixer);
			// Each value change calls ChangeValue on the slider's own AudioSlider component.
			slider.Listen("Slider", "onValueChanged", slider, "AudioSlider", "ChangeValue");
			return slider;
		}

		/// <summary>Controls window: one KeyEntry per rebindable action, and reset.</summary>
		public static SceneObject Controls(SceneObject parent)
		{
			SceneObject controls = parent.Child("Controls", "Controls", "Animator");
			SceneObject scroll = controls.Child("Scroll", "ScrollRect");
			SceneObject content = scroll.Child("Content", "VerticalLayoutGroup");
			SceneObject scrollbar = scroll.Child("Scrollbar", "Scrollbar");
			scroll.Set("ScrollRect", "verticalScrollbar", scrollbar);
			// Entries are added in this order, so it is also the order of the scroll list; each
			// string becomes both the entry's object name and its keyCode.
			string[] actions = { "Interact", "Assign", "Menu", "TabMenu", "Up", "Down", "Left", "Right", "Jump", "Run", "SpecialMove", "ToggleItemIcon",
				"Inventory", "Craft", "Character", "Quests", "Technologies", "Hotbar1", "Hotbar2", "Hotbar3", "Hotbar4", "Hotbar5",
				"Hotbar6", "Hotbar7", "Hotbar8", "Hotbar9", "Hotbar0", "Screenshot" };
			foreach (string action in actions)
			{
				// KeyEntry, Image and Button share the entry object, and its click calls ChangeKey
				// on that same entry.
				SceneObject entry = content.Child(action, "KeyEntry", "Image", "Button");
				SceneObject keyName = Text(entry, "Name");
				SceneObject key = Text(entry, "Key");
				entry.Set("KeyEntry", "keyCode", action).Set("KeyEntry", "keyName", keyName).Set("KeyEntry", "key", key);
				entry.Listen("Button", "onClick", entry, "KeyEntry", "ChangeKey");
			}
			// content and scrollRect point at the list built above, and the window is its own
			// anim.
			controls.Set("Controls", "anim", controls).Set("Controls", "content", content).Set("Controls", "scrollRect", scroll);
			// ResetControls goes to the Controls component itself, unlike Options' Default, which
			// calls an outside target.
			Button(controls, "ResetControls", "ui.ResetControls", controls, "Controls", "ResetControls");
			return controls;
		}
	}

	static class MenuScene
	{
		[Scene("Menu")]
		public static void Build(SceneBuilder b)
		{
			// SceneDefinitions stores the scene name Menu as data on a root object.
			b.Root("SceneDefinitions", "SceneDefinitions").Set("SceneDefinitions", "scene", "Menu");
			// The camera carries the MainCamera tag and sits at z = -10.
			b.Root("Main Camera", "Camera", "AudioListener").Tag("MainCamera").At(0, 0, -10);
			b.Root("EventSystem", "EventSystem");
			// Built before the Options window because its sliders look this AudioManager up by
			// name; menuMusic receives the Music child.
			MenuParts.AudioManager(b, "menuMusic");

			SceneObject manager = b.Root("MainMenuManager", "MainMenuManager");
			// A new character starts on the world map, at the left of the first region.
			manager.Set("MainMenuManager", "initialRegion", "WorldMap").Set("MainMenuManager", "startID", "#Grasslands@left");
			// The multiplayer save list is not used.
			manager.Set("MainMenuManager", "multiplayerSaveList", null);

			SceneObject canvas = b.Root("Canvas", "Canvas", "CanvasScaler", "GraphicRaycaster");
			SceneObject title = canvas.Child("Title", "Title", "Animator");
			// The title text is a plain Text child, not a translated Label.
			title.Set("Title", "text", MenuParts.Text(title, "Text"));

			// Main menu
			SceneObject mainMenu = canvas.Child("MainMenu", "MenuOption");
			// The three buttons are also listed, in this order, in MenuOption's menus array below.
			SceneObject play = MenuParts.Button(mainMenu, "Play", "ui.Play", manager, "MainMenuManager", "ShowSinglePlayerSaves");
			SceneObject options = MenuParts.Button(mainMenu, "Options", "ui.Options", manager, "MainMenuManager", "ShowOptions");
			SceneObject quit = MenuParts.Button(mainMenu, "Quit", "ui.Quit", manager, "MainMenuManager", "Quit");
			// delayIn and delayOut are 0.05, the same value as SaveList's showDelay and hideDelay.
			mainMenu.Set("MenuOption", "menus", new object[] { play, options, quit })
				.Set("MenuOption", "introOnStart", true).Set("MenuOption", "delayIn", 0.05f).Set("MenuOption", "delayOut", 0.05f);

			SceneObject back = canvas.Child("Back", "MainMenuBack", "Animator", "Image", "Button");
			MenuParts.Label(back, "Text", "ui.Back");
			// Back calls Back on its own MainMenuBack component; the manager only receives a
			// reference to it as back.
			back.Listen("Button", "onClick", back, "MainMenuBack", "Back");

			// Saves
			SceneObject saveList = canvas.Child("SaveList", "SaveList", "Animator");
			SceneObject scroll = saveList.Child("Scroll", "ScrollRect");
			SceneObject content = scroll.Child("Content", "VerticalLayoutGroup");
			SceneObject newSave = saveList.Child("NewSave", "NewSave", "Image", "Button", "Animator");
			MenuParts.Label(newSave, "Text", "ui.NewGame");
			// NewSave gets two click listeners on its own NewSave component, ClickPlay added first
			// and ShowCharCreation second.
			newSave.Listen("Button", "onClick", newSave, "NewSave", "ClickPlay");
			newSave.Listen("Button", "onClick", newSave, "NewSave", "ShowCharCreation");
			// prefabSave takes the SaveViewer template built by SaveRow; content and scrollRect
			// are the scroll list above.
			saveList.Set("SaveList", "prefabSave", SaveRow(b)).Set("SaveList", "content", content).Set("SaveList", "scrollRect", scroll)
				.Set("SaveList", "showDelay", 0.05f).Set("SaveList", "hideDelay", 0.05f);

			// Character creation
			SceneObject charCreation = canvas.Child("CharCreation", "CharCreation", "Animator");
			// The previews set themselves up (the save rows' previews are set up by their row).
			SceneObject male = Preview(charCreation, "Male", "Male").Set("SpineCharacter", "autoInit", true);
			SceneObject female = Preview(charCreation, "Female", "Female").Set("SpineCharacter", "autoInit", true);
			SceneObject genderSelect = charCreation.Child("GenderSelect", "GenderSelect");
			SceneObject background = genderSelect.Child("Background", "Image");
			SceneObject maleButton = genderSelect.Child("Male", "Image", "Button");
			MenuParts.Label(maleButton, "Text", "ui.Male");
			maleButton.Listen("Button", "onClick", genderSelect, "GenderSelect", "SelectMale");
			SceneObject femaleButton = genderSelect.Child("Female", "Image", "Button");
			MenuParts.Label(femaleButton, "Text", "ui.Female");
			femaleButton.Listen("Button", "onClick", genderSelect, "GenderSelect", "SelectFemale");
			SceneObject nameInput = charCreation.Child("Name", "Image", "TMP_InputField");
			MenuParts.Label(charCreation, "NameLabel", "ui.CharacterName");
			// beard keeps four buttons by slot: 0 and 1 are FacialHair's Previous and Next, 2 and
			// 3 are FacialHairColor's, and GenderSelect receives them below as left/right beard
			// and beard color.
			SceneObject[] beard = new SceneObject[4];
			string[] parts = { "Face", "Hair", "HairColor", "FacialHair", "FacialHairColor", "SkinColor" };
			// Each part gives a row with a label ui.<part> and buttons calling Previous<part> and
			// Next<part> on CharCreation; for Hair that is PreviousHair and NextHair.
			foreach (string part in parts)
			{
				SceneObject row = charCreation.Child(part);
				MenuParts.Label(row, "Label", "ui." + part);
				SceneObject previous = row.Child("Previous", "Image", "Button").Listen("Button", "onClick", charCreation, "CharCreation", "Previous" + part);
				SceneObject next = row.Child("Next", "Image", "Button").Listen("Button", "onClick", charCreation, "CharCreation", "Next" + part);
				if (part == "FacialHair") { beard[0] = previous; beard[1] = next; }
				if (part == "FacialHairColor") { beard[2] = previous; beard[3] = next; }
			}
			// Ok calls SaveCharAndLoadGame on the manager and is also passed to GenderSelect as
			// okButton.
			SceneObject ok = MenuParts.Button(charCreation, "Ok", "ui.Create", manager, "MainMenuManager", "SaveCharAndLoadGame");
			genderSelect.Set("GenderSelect", "background", background).Set("GenderSelect", "male", maleButton).Set("GenderSelect", "female", femaleButton)
				.Set("GenderSelect", "leftBeard", beard[0]).Set("GenderSelect", "rightBeard", beard[1])
				.Set("GenderSelect", "leftBeardColor", beard[2]).Set("GenderSelect", "rightBeardColor", beard[3])
				.Set("GenderSelect", "okButton", ok).Set("GenderSelect", "charCreationAnim", charCreation);
			// charCreation is its own anim and is also GenderSelect's charCreationAnim.
			charCreation.Set("CharCreation", "maleChar", male).Set("CharCreation", "femaleChar", female)
				.Set("CharCreation", "genderSelect", genderSelect).Set("CharCreation", "inputName", nameInput).Set("CharCreation", "anim", charCreation);

			// Options and controls
			SceneObject optionsWindow = MenuParts.Options(b, canvas, manager, "MainMenuManager");
			// The Controls button sits inside the Options window but calls ShowControls on the
			// manager, which opens the separate Controls window built next.
			MenuParts.Button(optionsWindow, "Controls", "ui.Controls", manager, "MainMenuManager", "ShowControls");
			SceneObject controls = MenuParts.Controls(canvas);

			// Links
			SceneObject marketing = canvas.Child("Marketing", "Marketing");
			// Each link button calls its own Open method on the Marketing component; no link text
			// is set here.
			marketing.Child("Site", "Image", "Button").Listen("Button", "onClick", marketing, "Marketing", "OpenSite");
			marketing.Child("Facebook", "Image", "Button").Listen("Button", "onClick", marketing, "Marketing", "OpenFacebook");
			marketing.Child("Twitter", "Image", "Button").Listen("Button", "onClick", marketing, "Marketing", "OpenTwitter");
			marketing.Child("Store", "Image", "Button").Listen("Button", "onClick", marketing, "Marketing", "OpenSteam");
			// EnableOnDemo is added with no fields set.
			canvas.Child("EnableOnDemo", "EnableOnDemo");

			// openSound is the SFX component of the Popup sound prefab, built at Audio/SFX/Popup
			// unless already registered.
			MenuParts.Confirmation(canvas).Set("Confirmation", "openSound", MenuParts.Sound(b, "Popup"));
			SceneObject fade = MenuParts.ScreenFade(canvas);

			// The manager receives every window only here, after all of them are built.
			manager.Set("MainMenuManager", "menuOption", mainMenu).Set("MainMenuManager", "back", back)
				.Set("MainMenuManager", "charCreation", charCreation).Set("MainMenuManager", "options", optionsWindow)
				.Set("MainMenuManager", "controls", controls).Set("MainMenuManager", "singlePlayerSaveList", saveList)
				.Set("MainMenuManager", "screenFade", fade);
		}

		/// <summary>A character preview of character creation: a UI Spine character.</summary>
		static SceneObject Preview(SceneObject parent, string name, string gender)
		{
			// SkeletonGraphic and SpineCharacter share one object; gender is the string passed in,
			// Male or Female.
			SceneObject preview = parent.Child(name, "SkeletonGraphic", "SpineCharacter");
			preview.Set("SpineCharacter", "gender", gender).Set("SpineCharacter", "useDefaultArmor", true);
			// EntityPrefabs.Look is applied after gender and useDefaultArmor are set.
			EntityPrefabs.Look(preview);
			return preview;
		}

		/// <summary>The row of one save in the list (SaveViewer): name, previews, load and delete.</summary>
		static SceneObject SaveRow(SceneBuilder b)
		{
			// The row is a template with no autoInit on its previews, unlike the character
			// creation previews.
			SceneObject row = b.Template("SaveViewer", "SaveViewer", "Image", "Button", "Animator");
			SceneObject name = MenuParts.Text(row, "Name");
			SceneObject male = Preview(row, "Male", "Male");
			SceneObject female = Preview(row, "Female", "Female");
			row.Set("SaveViewer", "charName", name).Set("SaveViewer", "maleChar", male).Set("SaveViewer", "femaleChar", female);
			// One click triggers two listeners on the row's SaveViewer, ClickPlay added first and
			// LoadSave second.
			row.Listen("Button", "onClick", row, "SaveViewer", "ClickPlay");
			row.Listen("Button", "onClick", row, "SaveViewer", "LoadSave");
			// Delete calls ConfirmDeleteSave on the row's own SaveViewer, not on the manager.
			SceneObject delete = MenuParts.Button(row, "Delete", "ui.Delete", row, "SaveViewer", "ConfirmDeleteSave");
			return row;
		}
	}
}
