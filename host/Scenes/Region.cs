// Scene "Region" (gameplay): Region, the player, GameManager (loads the stored save and region), MenuManager with its
// windows, CommandLine, MessageManager, camera (CameraTrack, OrthographicZoom), dialogue bubbles, tooltip, hotkeys,
// in-game options and controls.
namespace GameHostProgram
{
	static class RegionScene
	{
		[Scene("Region")]
		public static void Build(SceneBuilder b)
		{
			b.Root("SceneDefinitions", "SceneDefinitions").Set("SceneDefinitions", "scene", "Region");
			b.Root("EventSystem", "EventSystem");
			// Music and ambience: the sound list names the tracks and ambients the audio loop picks by map, city and name.
			RegisterAudio(b);
			MenuParts.AudioManager(b, null).Set("AudioManager", "sounds", UnityEngine.Resources.Load("Audio/Sounds", b.Type("Sounds")));

			// Camera: the shaker holds the tracking camera, which follows the player.
			SceneObject shaker = b.Root("CameraShaker", "CameraShaker");
			SceneObject cam = shaker.Child("Main Camera", "Camera", "AudioListener", "LightingSystem", "OrthographicZoom", "CameraTrack").Tag("MainCamera").At(0, 0, -10);
			cam.Set("Camera", "orthographic", true).Set("Camera", "orthographicSize", 6f);
			// Pointer events reach the NPCs' dialogue colliders through the 2D raycaster.
			cam.Add("Raycaster2D").Set("Raycaster2D", "eventMask", (UnityEngine.LayerMask)UnityEngine.LayerMask.GetMask("NPC"));
			cam.Set("OrthographicZoom", "size", new UnityEngine.Vector2(4f, 9f)).Set("OrthographicZoom", "sizeDialogue", 4f)
				.Set("OrthographicZoom", "wheelSensitivity", 1f);
			cam.Set("CameraTrack", "zoom", cam).Set("CameraTrack", "shaker", shaker)
				.Set("CameraTrack", "cameraCollision", (UnityEngine.LayerMask)UnityEngine.LayerMask.GetMask("CameraCollider"));

			// The building prefabs (before the region's plain world item prefabs); the recipes the craft window offers
			// without a table, and the workbench.
			System.Collections.Generic.List<Item> recipes = new System.Collections.Generic.List<Item>();
			if (!b.DryRun)
				foreach (Item item in ItemDatabase.Instance.items.Values)
					if (item.recipe != null && item.recipe.Count > 0)
						recipes.Add(item);
			ItemPrefabs.Register(b, recipes);
			if (!UnityEngine.Host.Prefabs.ContainsKey("AmbientBackgrounds/Cave"))
				WorldParts.AmbientBackgrounds(b);

			// The pickup's sprite is a child: setting Pickup.Item puts it back at the pickup's centre.
			SceneObject pickup = b.Template("Pickup", "Rigidbody2D", "BoxCollider2D", "Pickup").Layer("Pickup");
			pickup.Set("Pickup", "col", pickup).Set("Pickup", "rb", pickup).Set("Pickup", "spriteRenderer", pickup.Child("Sprite", "SpriteRenderer"))
				.Set("Pickup", "acceleration", 20f).Set("Pickup", "rotationSpeed", 10f).Set("BoxCollider2D", "size", new UnityEngine.Vector2(0.3f, 0.3f));
			// A map region (StreamingAssets/Maps) lies in the map editor's 1024 x 1024 area; a generated region's file sets its size.
			SceneObject region = WorldParts.Region(b, pickup).Set("Region", "width", 1024).Set("Region", "height", 1024);
			SceneObject background = null;
			object lightTransitions = UnityEngine.Resources.Load("LightTransitions", b.Type("LightTransitions"));
			if (lightTransitions != null)
			{
				// Sky and sun follow the hour and the weather through the light transitions.
				region.Set("Region", "lightTransitions", lightTransitions);
				background = WorldParts.Background(b, cam.Transform);
				SceneObject sun = b.Root("Sunlight", "MeshFilter", "MeshRenderer", "SunlightController");
				sun.Set("SunlightController", "cam", cam).Set("MeshRenderer", "sharedMaterial", new UnityEngine.Material());
				b.Root("Sky", "MeshFilter", "MeshRenderer", "DayNightCicle").Set("MeshRenderer", "sharedMaterial", new UnityEngine.Material())
					.Set("DayNightCicle", "background", background).Set("DayNightCicle", "sunlight", sun)
					.Set("DayNightCicle", "ambientLightMat", new UnityEngine.Material());
			}
			Sky(b);

			// Lightning strikes near the player in a storm, one strike object moved to each; a strike sets on fire the item it hits.
			SceneObject strike = b.Root("LightningStrike", "LightningStrike");
			SceneObject bolt = strike.Child("Bolt", "LineRenderer", "UVTextureAnimator", "LightningBezier");
			bolt.Set("LineRenderer", "sharedMaterial", new UnityEngine.Material())
				.Set("LightningBezier", "control1Distance", new UnityEngine.Vector2(1f, 3f)).Set("LightningBezier", "control2Distance", new UnityEngine.Vector2(1f, 3f))
				.Set("LightningBezier", "width", 0.3f).Set("LightningBezier", "vertical", true).Set("LightningBezier", "animTime", 0.4f);
			SceneObject glow = strike.Child("Glow", "LightSprite").Active(false);
			strike.Set("LightningStrike", "lightning", bolt).Set("LightningStrike", "hitGlow", strike.Child("HitGlow", "ParticleSystem"))
				.Set("LightningStrike", "particles", strike.Child("Particles", "ParticleSystem")).Set("LightningStrike", "lightSprite", glow)
				.Set("LightningStrike", "lightningSound", MenuParts.Sound(b, "Lightning")).Set("LightningStrike", "lightInitDelay", 0.05f)
				.Set("LightningStrike", "lightSpeedIncrease", 10f).Set("LightningStrike", "lightSpeedDecrease", 2f)
				.Set("LightningStrike", "height", 20f).Set("LightningStrike", "startDistance", new UnityEngine.Vector2(2f, 6f));
			region.Set("Region", "lightningStrike", strike).Set("Region", "lightningSpawnChance", 0.5f);

			// Creatures of the biome's spawn lists appear away from the player as time passes.
			b.Root("EntityGlobalSpawner", "EntityGlobalSpawner");

			// The player's body comes with the entity prefabs; the "up to enter" mark is PlayerCharacter's.
			SceneObject player = EntityPrefabs.Player(b);
			player.Set("PlayerCharacter", "upToEnterMark", player.Child("UpToEnter", "SpriteRenderer").At(0f, 2.2f));
			Moves(player);
			// Pickups within two units seek the player; one touching the body is collected.
			player.Child("PickupAttractor", "PickupAttractor", "Rigidbody2D", "CircleCollider2D").Layer("Trigger").At(0f, 1f)
				.Set("Rigidbody2D", "isKinematic", true).Set("CircleCollider2D", "isTrigger", true).Set("CircleCollider2D", "radius", 2f);
			player.Child("PickupCatcher", "PickupCatcher", "Rigidbody2D", "CircleCollider2D").Layer("Trigger").At(0f, 1f)
				.Set("Rigidbody2D", "isKinematic", true).Set("CircleCollider2D", "isTrigger", true).Set("CircleCollider2D", "radius", 0.5f);
			SceneObject placeMark = PlaceMark(b);


			// Interface
			SceneObject canvas = b.Root("Canvas", "Canvas", "CanvasScaler", "GraphicRaycaster");
			// The HUD covers the screen; its own raycaster lets the pointer rest on its bars, icons and hotbar.
			SceneObject hud = canvas.Child("Hud", "Canvas", "GraphicRaycaster").Rect(0f, 0f, 1f, 1f);
			// The warning is the manager's own child, shown in place; the other kinds are prefabs it copies.
			SceneObject messages = canvas.Child("MessageManager", "MessageManager");
			messages.Set("MessageManager", "maxVisibleMessages", 5).Set("MessageManager", "minTime", 3f)
				.Set("MessageManager", "questTime", 4f).Set("MessageManager", "questUpdatedTime", 4f).Set("MessageManager", "placeTime", 3f)
				.Set("MessageManager", "technologyTime", 4f).Set("MessageManager", "cityFoundedTime", 4f).Set("MessageManager", "transitionSpeed", 5f)
				.Set("MessageManager", "warningMessage", Message(b, "WarningMessage", "Warning", messages))
				.Set("MessageManager", "messagePrefab", Message(b, "Message", "Objective"))
				.Set("MessageManager", "questStartedPrefab", Message(b, "QuestStarted", "QuestStarted"))
				.Set("MessageManager", "questUpdatedPrefab", Message(b, "QuestUpdated", "QuestUpdated"))
				.Set("MessageManager", "questCompletedPrefab", Message(b, "QuestCompleted", "QuestCompleted"))
				.Set("MessageManager", "technologyPrefab", Message(b, "TechnologyMessage", "Technology"))
				.Set("MessageManager", "placePrefab", Message(b, "PlaceMessage", "Place"))
				.Set("MessageManager", "cityFoundedPrefab", Message(b, "CityFoundedMessage", "CityFounded"));
			canvas.Child("QuestMessages", "QuestMessages");
			SceneObject hotkey = hud.Child("HotkeyViewer", "HotkeyViewer", "CanvasGroup");
			hotkey.Set("HotkeyViewer", "group", hotkey).Set("HotkeyViewer", "text", MenuParts.Text(hotkey, "Text"));
			NoRaycast(hotkey);
			// The hotbar runs down the right edge, a 100 px cell per slot; the pointer resting on a slot shows its item.
			SceneObject hotbarView = hud.Child("HotbarView", "VerticalLayoutGroup").Rect(1f, 0.5f, 1f, 0.5f, -60f, 0f, 100f, 1000f);
			for (int i = 1; i <= 10; i++)
			{
				SceneObject viewer = hotbarView.Child("HotbarSlotViewer" + i, "HotbarSlotViewer").Rect(0.5f, 1f, 0.5f, 1f, 0f, 50f - 100f * i, 100f, 100f);
				SceneObject item = viewer.Child("Item", "Image", "Button", "HotbarItem", "ItemDescriptionCaller");
				viewer.Set("HotbarSlotViewer", "hotbarNumber", i).Set("HotbarSlotViewer", "hotbarItem", item).Set("HotbarSlotViewer", "tooltip", item)
					.Set("HotbarSlotViewer", "sprite", viewer.Child("Sprite", "Image")).Set("HotbarSlotViewer", "secSprite", viewer.Child("SecSprite", "Image"))
					.Set("HotbarSlotViewer", "ammoQuantity", MenuParts.Text(viewer, "Ammo"));
				item.Set("HotbarItem", "button", item).Set("HotbarItem", "image", item);
				// Only the item takes the pointer; its sprites and ammo count just show.
				NoRaycast(viewer);
				((UnityEngine.UI.Graphic)item.Get("Image")).raycastTarget = true;
			}
			// Health, food, water and stamina bars at the top left, 15 px rows (each wires itself to the player in its Start;
			// its background takes the pointer for its tooltip), and the status effect icons.
			SceneObject bars = hud.Child("Bars", "VerticalLayoutGroup").Rect(0f, 1f, 0f, 1f, 110f, -30f, 200f, 60f);
			string[] attributes = { "HP", "Food", "Water", "Stamina" };
			for (int i = 0; i < attributes.Length; i++)
			{
				string attribute = attributes[i];
				SceneObject bar = bars.Child(attribute + "Bar", "Image", "Slider", "AttributeBar", "TooltipCaller").Rect(0f, 1f, 1f, 1f, 0f, -7.5f - 15f * i, 0f, 15f);
				SceneObject delay = bar.Child("Delay", "Slider", "AttributeBarDelay");
				delay.Set("AttributeBarDelay", "bar", bar).Set("AttributeBarDelay", "slider", delay).Set("AttributeBarDelay", "handle", delay.Child("Handle", "Image"))
					.Set("AttributeBarDelay", "initialDelay", 0.5f);
				bar.Set("AttributeBar", "attribute", attribute).Set("AttributeBar", "type", "Slider").Set("AttributeBar", "slider", bar)
					.Set("AttributeBar", "image", bar.Child("Fill", "Image")).Set("AttributeBar", "attentionBright", bar.Child("Attention", "Image"))
					.Set("AttributeBar", "delayBar", delay).Set("AttributeBar", "caller", bar).Set("TooltipCaller", "langCode", "ui." + attribute);
				NoRaycast(bar);
				((UnityEngine.UI.Graphic)bar.Get("Image")).raycastTarget = true;
			}
			SceneObject effect = b.Template("StatusEffectViewer", "RectTransform", "Image", "Animator", "TooltipCaller", "StatusEffectViewer").Rect(0.5f, 0.5f, 0.5f, 0.5f, 0f, 0f, 32f, 32f);
			effect.Set("StatusEffectViewer", "image", effect).Set("StatusEffectViewer", "anim", effect).Set("StatusEffectViewer", "caller", effect);
			hud.Child("StatusEffects", "StatusEffectsPanel").Rect(0f, 1f, 0f, 1f, 10f, -90f, 200f, 40f)
				.Set("StatusEffectsPanel", "prefab", effect).Set("StatusEffectsPanel", "transitionSpeed", 10f)
				.Set("StatusEffectsPanel", "cellSize", 32f).Set("StatusEffectsPanel", "spacing", 4f);
			SceneObject pickupLog = b.Template("PickupLog", "RectTransform", "Animator", "PickupLog").Rect(0f, 0f, 0f, 0f, 0f, 0f, 200f, 30f);
			pickupLog.Set("PickupLog", "itemName", MenuParts.Text(pickupLog, "Name")).Set("PickupLog", "icon", pickupLog.Child("Icon", "Image"));
			NoRaycast(pickupLog);
			hud.Child("PickupLogs", "PickupLogManager").Set("PickupLogManager", "logPrefab", pickupLog).Set("PickupLogManager", "maxVisibleLogs", 5)
				.Set("PickupLogManager", "timeOnLog", 3f).Set("PickupLogManager", "transitionSpeed", 5f);
			SceneObject tooltip = canvas.Child("Tooltip", "Tooltip", "Animator", "VerticalLayoutGroup");
			tooltip.Set("Tooltip", "text", MenuParts.Text(tooltip, "Text")).Set("Tooltip", "background", tooltip.Child("Background", "Image"))
				.Set("Tooltip", "layoutGroup", tooltip);
			NoRaycast(tooltip);
			ItemDescription(canvas);

			SceneObject menu = canvas.Child("MenuManager", "MenuManager");
			SceneObject menus = canvas.Child("Menus", "Canvas");
			SceneObject menuBar = Window(menus, "MenuBar", "Window");
			menu.Set("MenuManager", "menuBar", menuBar).Set("MenuManager", "tooltip", tooltip).Set("MenuManager", "hands", player)
				.Set("MenuManager", "uiBackground", canvas.Child("UIBackground", "Canvas", "Image"))
				.Set("MenuManager", "dragItemParent", canvas.Child("DragItems"));
			string[] tabs = { "inventory", "character", "craft", "quests", "technologies", "dna" };
			string[] opens = { "OpenInventoryFromMenu", "OpenCharacterFromMenu", "OpenCraftFromMenu", "OpenQuestsFromMenu", "OpenTechnologiesFromMenu", "OpenDNAFromMenu" };
			string[] labels = { "ui.Inventory", "ui.Character", "ui.Craft", "ui.Quests", "ui.Technologies", "ui.DNA" };
			for (int i = 0; i < tabs.Length; i++)
			{
				SceneObject tab = menuBar.Child(tabs[i] + "Tab", "MainTab", "Animator", "Image", "Button");
				tab.Set("MainTab", "anim", tab).Set("MainTab", "icon", tab);
				MenuParts.Label(tab, "Text", labels[i]);
				tab.Listen("Button", "onClick", menu, "MenuManager", opens[i]);
				menu.Set("MenuManager", tabs[i] + "Tab", tab);
			}

			SceneObject inventory = Inventory(b, menus, menu);
			// What a full inventory cannot take falls at the player's feet as a pickup.
			inventory.Set("Inventory", "pickupBlock", pickup);
			menu.Set("MenuManager", "inventory", inventory).Set("MenuManager", "inventoryTransform", inventory.Transform);
			SceneObject craft = Craft(b, menus);
			craft.Set("CraftWindow", "craftStart", MenuParts.Sound(b, "CraftStart")).Set("CraftWindow", "craftEnd", MenuParts.Sound(b, "CraftEnd"))
				.Set("CraftWindow", "defaultItems", new System.Collections.Generic.List<Item>(recipes));
			menu.Set("MenuManager", "craft", craft)
				.Set("MenuManager", "character", Character(menus))
				.Set("MenuManager", "technologies", Technologies(b, menus))
				.Set("MenuManager", "dna", Window(menus, "DNA", "Window"))
				.Set("MenuManager", "chest", Chest(b, menus, inventory))
				.Set("MenuManager", "quests", Quests(b, menus))
				.Set("MenuManager", "npc", Npc(b, menus))
				.Set("MenuManager", "stockpile", Stockpile(b, menus))
				.Set("MenuManager", "heater", FireWindow(menus, "Heater", "HeaterWindow", "SetSlotToHeater"))
				.Set("MenuManager", "cooker", Cooker(menus)).Set("MenuManager", "dryer", Dryer(menus))
				.Set("MenuManager", "assignWorker", AssignWorker(menus, canvas))
				.Set("MenuManager", "createCity", CreateCity(menus))
				.Set("MenuManager", "selectCity", Picker(b, menus, "SelectCity", "cityChoicePrefab", "citiesList", "CityChoice", "cityName", "population"))
				.Set("MenuManager", "selectJob", Picker(b, menus, "SelectJob", "jobChoicePrefab", "content", "JobChoice", "jobName", "level"))
				.Set("MenuManager", "selectWorker", Picker(b, menus, "SelectWorker", "workerChoicePrefab", "content", "WorkerChoice", "workerName", "jobName", "level"));

			// Quit menu: resume, options, controls, exit to map, save and quit.
			SceneObject quit = Window(menus, "Quit", "Window");
			MenuParts.Button(quit, "Resume", "ui.Resume", menu, "MenuManager", "CloseAll");
			MenuParts.Button(quit, "Options", "ui.Options", menu, "MenuManager", "OpenOptions");
			MenuParts.Button(quit, "Controls", "ui.Controls", menu, "MenuManager", "OpenControls");
			SceneObject exitToMap = MenuParts.Button(quit, "ExitToMap", "ui.ExitToMap", null, null, null);
			SceneObject saveAndQuit = MenuParts.Button(quit, "SaveAndQuit", "ui.SaveAndQuit", null, null, null);
			SceneObject options = Window(menus, "Options", "Window");
			MenuParts.Options(b, options, menu, "MenuManager");
			SceneObject controls = Window(menus, "Controls", "Window");
			MenuParts.Controls(controls);
			menu.Set("MenuManager", "quit", quit).Set("MenuManager", "options", options).Set("MenuManager", "controls", controls)
				.Set("MenuManager", "exitToMap", exitToMap);

			// Console
			SceneObject console = canvas.Child("CommandLine", "Canvas", "CommandLine");
			SceneObject input = console.Child("Input", "Image", "TMP_InputField");
			console.Set("CommandLine", "inputField", input).Set("CommandLine", "canvas", console).Set("Canvas", "enabled", false);

			// Dialogue
			SceneObject bubbles = canvas.Child("SpeechBubbles");
			SceneObject subtitle = SpeechBubble(bubbles.Child("SpeechSubtitle", "SpeechSubtitle", "Animator"), "SpeechSubtitle");
			NoRaycast(subtitle);
			SceneObject bubble = SpeechBubble(b.Template("SpeechBubble", "RectTransform", "SpeechBubble", "Animator"), "SpeechBubble");
			SceneObject choice = b.Template("SpeechChoice", "SpeechChoice", "Animator", "Image");
			choice.Set("SpeechChoice", "anim", choice).Set("SpeechChoice", "text", MenuParts.Text(choice, "Text")).Set("SpeechChoice", "background", choice);

			SceneObject commandUi = canvas.Child("Info");
			SceneObject fps = commandUi.Child("Fps", "TextMeshProUGUI").Active(false);
			SceneObject extra = commandUi.Child("ExtraInfo", "TextMeshProUGUI").Active(false);
			SceneObject temperature = commandUi.Child("Temperature", "TemperatureViewer").Active(false);
			temperature.Set("TemperatureViewer", "ambient", MenuParts.Text(temperature, "Ambient")).Set("TemperatureViewer", "current", MenuParts.Text(temperature, "Current"));
			SceneObject inspector = commandUi.Child("BlockInspector", "TextMeshProUGUI").Active(false);

			b.Root("SaveScreen", "SaveScreen");
			MenuParts.Confirmation(canvas).Set("Confirmation", "openSound", MenuParts.Sound(b, "Popup"));
			SceneObject fade = MenuParts.ScreenFade(canvas);

			// Pooled objects and prefabs
			SceneObject floatBar = b.Template("FloatBar", "FloatBar");
			floatBar.Set("FloatBar", "bar", floatBar.Child("Bar", "AttributeFloatBar"));
			SceneObject damagePopup = b.Template("DamagePopup", "Animator", "DamagePopup");
			damagePopup.Child("Text", "TextMeshPro");
			SceneObject crack = b.Template("BlockCrack", "SpriteRenderer", "BlockCrack");
			// One crack sprite per quarter of the damage (BlockCrack.UpdateCrack).
			object[] crackSprites = new object[4];
			for (int i = 0; i < crackSprites.Length; i++)
				crackSprites[i] = UnityEngine.Resources.Load<UnityEngine.Sprite>("Cracks/Crack" + (i + 1));
			crack.Set("BlockCrack", "sprites", crackSprites);

			// GameManager last: its Awake loads the region and the player into the objects above.
			SceneObject gameManagerObject = b.Root("GameManager", "GameManager");
			gameManagerObject.Set("GameManager", "region", region).Set("GameManager", "background", background).Set("GameManager", "player", player)
				.Set("GameManager", "CamTrack", cam).Set("GameManager", "Zoom", cam).Set("GameManager", "screenFade", fade)
				.Set("GameManager", "commandLine", console).Set("GameManager", "speechSubtitle", subtitle)
				.Set("GameManager", "speechBubbleContainer", bubbles.Transform)
				.Set("GameManager", "uiCanvases", new object[] { canvas })
				.Set("GameManager", "hudCanvases", new object[] { hud })
				.Set("GameManager", "fpsCounter", fps).Set("GameManager", "extraInfo", extra)
				.Set("GameManager", "temperatureInfo", temperature).Set("GameManager", "blockInspector", inspector)
				.Set("GameManager", "pickup", pickup).Set("GameManager", "pickupSpecial", pickup)
				.Set("GameManager", "bloodPrefab", b.Template("Blood", "ParticleSystem"))
				.Set("GameManager", "placeMark", placeMark)
				.Set("GameManager", "speechBubblePrefab", bubble).Set("GameManager", "speechChoicePrefab", choice)
				.Set("GameManager", "floatBarPrefab", floatBar).Set("GameManager", "damagePopupPrefab", damagePopup)
				.Set("GameManager", "blockCrackPrefab", crack);
			exitToMap.Listen("Button", "onClick", gameManagerObject, "GameManager", "ExitToMap");
			saveAndQuit.Listen("Button", "onClick", gameManagerObject, "GameManager", "QuitToMenu");
		}

		/// <summary>
		/// The far sky the background camera sees (its own space, still): the sun up from 5:30 to 19:00, the moon from
		/// 19:00 to 5:30, each leaving the sky within the next hour, and the storm's flashes among the clouds.
		/// </summary>
		static void Sky(SceneBuilder b)
		{
			SceneObject camera = b.Root("Background Camera", "Camera").At(0f, 0f, -10f);
			camera.Set("Camera", "orthographic", true).Set("Camera", "orthographicSize", 6f);
			// Rise, set and gone hours of each.
			float[,] hours = { { 5.5f, 19f, 20f }, { 19f, 5.5f, 6.5f } };
			for (int i = 0; i < 2; i++)
				b.Root(i == 0 ? "Sun" : "Moon", "SpriteRenderer", "SunMoon").At(0f, -8f, 100f).Set("SunMoon", "backgroundCamera", camera.Transform)
					.Set("SunMoon", "xOffset", i == 0 ? 4f : -4f).Set("SunMoon", "startY", -8f).Set("SunMoon", "endY", 4f).Set("SunMoon", "accelerateToY", 10f)
					.Set("SunMoon", "startTime", hours[i, 0]).Set("SunMoon", "endTime", hours[i, 1]).Set("SunMoon", "accelerateTime", hours[i, 2]);
			b.Root("Lightning", "Light", "Lightning").Set("Lightning", "backgroundCamera", camera).Set("Lightning", "range", 40f)
				.Set("Lightning", "lightningPositions", new object[] { new UnityEngine.Vector3(0f, 5f, 90f), new UnityEngine.Vector3(0f, 7f, 95f) });
		}

		/// <summary>
		/// The music and ambients the sound list (Audio/Sounds) and the biomes name, each with the blank clip of its own
		/// path: Grasslands and storm music, the city track, Grasslands' dawn, day and night ambient and the combat
		/// ambient. Registered once, before the biome database is read (the RegionGenerator scene reads it first).
		/// </summary>
		public static void RegisterAudio(SceneBuilder b)
		{
			if (UnityEngine.Host.Prefabs.ContainsKey("Audio/Ambient/Combat")) return;
			foreach (string music in new[] { "Grasslands", "Storm", "City Stone Age" })
				Sound(b.Prefab("Audio/Music/" + music), "Audio/Music/" + music, "Music");
			SceneObject daytime = b.Prefab("Audio/Ambient/Grasslands", "AmbientDaytime");
			foreach (string part in new[] { "Dawn", "Day", "Night" })
				daytime.Set("AmbientDaytime", part.ToLowerInvariant(), Sound(b.Template("Grasslands " + part), "Audio/Ambient/Grasslands " + part, "Ambient"));
			Sound(b.Prefab("Audio/Ambient/Combat"), "Audio/Ambient/Combat", "Ambient");
		}

		/// <summary>A looping sound (Music or Ambient) with its source playing the clip at clipPath.</summary>
		static SceneObject Sound(SceneObject sound, string clipPath, string component)
		{
			sound.Add("AudioSource", component);
			return sound.Set(component, "source", sound).Set("AudioSource", "loop", true)
				.Set("AudioSource", "clip", UnityEngine.Resources.Load(clipPath, typeof(UnityEngine.AudioClip)));
		}

		/// <summary>A menu window: the component, an Animator (the window's open flag) and its own canvas with its raycaster.</summary>
		static SceneObject Window(SceneObject parent, string name, string component)
		{
			SceneObject window = parent.Child(name, component, "Animator", "Canvas", "GraphicRaycaster");
			window.Set(component, "canvas", window).Set(component, "windowName", name);
			return window;
		}

		/// <summary>
		/// The player's swimming (units per second, blocks are half a unit) and reach of 6 blocks for mining and placing;
		/// walking and jumping come with the body.
		/// </summary>
		static void Moves(SceneObject player)
		{
			player.Set("SwimController", "acceleration", 10f).Set("SwimController", "maxSpeed", 2f).Set("SwimController", "drag", 2f)
				.Set("SwimController", "swimGravity", 0.3f).Set("SwimController", "gravityDrag", 2f).Set("SwimController", "terminalVelocity", -2f)
				.Set("SwimController", "groundedJumpVelocity", 5f).Set("SwimController", "jumpOutLiquidVelocity", 5f)
				.Set("SwimController", "jumpOutLiquidGroundedVelocity", 5.5f).Set("SwimController", "swimStrokeDelay", 0.5f)
				.Set("SwimController", "swimStrokeVelocity", new UnityEngine.Vector2(1f, 3f)).Set("SwimController", "staminaCost", 5)
				.Set("Hands", "maxBlocksToMine", 6).Set("Hands", "maxBlocksToPlace", 6).Set("Hands", "acceleration", 10f).Set("Hands", "maxSpeed", 1.5f);
		}

		/// <summary>
		/// The craft window: search box, the list of recipe slots (slot and recipe templates), the selected recipe's
		/// details with four ingredient rows, the quantity field with its buttons, the craft button and bar.
		/// </summary>
		static SceneObject Craft(SceneBuilder b, SceneObject parent)
		{
			SceneObject craft = Window(parent, "Craft", "CraftWindow");
			SceneObject slot = b.Template("CraftSlot", "RectTransform", "Image", "CraftSlot");
			slot.Set("CraftSlot", "image", slot);
			SceneObject recipe = b.Template("Recipe", "RectTransform", "Image", "Recipe", "ItemDescriptionCaller");
			recipe.Set("Recipe", "icon", recipe.Child("Icon", "Image")).Set("Recipe", "nameField", MenuParts.Text(recipe, "Name")).Set("Recipe", "caller", recipe);
			SceneObject search = craft.Child("Search", "Image", "TMP_InputField");
			search.Listen("TMP_InputField", "onValueChanged", craft, "CraftWindow", "SetRecipes");
			SceneObject scroll = craft.Child("Scroll", "ScrollRect");
			SceneObject slots = scroll.Child("Slots", "VerticalLayoutGroup");
			SceneObject ingredientsPanel = craft.Child("Ingredients", "VerticalLayoutGroup");
			object[] ingredients = new object[4];
			for (int i = 0; i < ingredients.Length; i++)
			{
				SceneObject ingredient = ingredientsPanel.Child("Ingredient" + (i + 1), "Image", "Ingredient", "ItemDescriptionCaller");
				ingredients[i] = ingredient.Set("Ingredient", "icon", ingredient.Child("Icon", "Image")).Set("Ingredient", "quantity", MenuParts.Text(ingredient, "Quantity"));
			}
			SceneObject quantity = craft.Child("Quantity", "Image", "TMP_InputField");
			quantity.Listen("TMP_InputField", "onEndEdit", craft, "CraftWindow", "InputQuantityChanged");
			SceneObject techContainer = craft.Child("RequiredTech");
			return craft.Set("CraftWindow", "headerText", MenuParts.Text(craft, "Header")).Set("CraftWindow", "noTableText", "ui.Craft")
				.Set("CraftWindow", "searchBox", search).Set("CraftWindow", "searchClose", MenuParts.Button(search, "Clear", "ui.Clear", craft, "CraftWindow", "ClearSearch"))
				.Set("CraftWindow", "slotPrefab", slot).Set("CraftWindow", "recipePrefab", recipe).Set("CraftWindow", "minSlots", 20)
				.Set("CraftWindow", "slotArea", slots).Set("CraftWindow", "scrollRect", scroll)
				.Set("CraftWindow", "itemIcon", craft.Child("ItemIcon", "Image")).Set("CraftWindow", "itemName", MenuParts.Text(craft, "ItemName"))
				.Set("CraftWindow", "itemClass", MenuParts.Text(craft, "ItemClass")).Set("CraftWindow", "description", MenuParts.Text(craft, "Description"))
				.Set("CraftWindow", "qtdCrafted", MenuParts.Text(craft, "QuantityCrafted"))
				.Set("CraftWindow", "ingredientsPanel", ingredientsPanel).Set("CraftWindow", "ingredients", ingredients)
				.Set("CraftWindow", "craftBar", craft.Child("CraftBar", "Slider")).Set("CraftWindow", "craftQuantity", quantity)
				.Set("CraftWindow", "minusButton", MenuParts.Button(craft, "Minus", "ui.Minus", craft, "CraftWindow", "MinusQuantity"))
				.Set("CraftWindow", "plusButton", MenuParts.Button(craft, "Plus", "ui.Plus", craft, "CraftWindow", "PlusQuantity"))
				.Set("CraftWindow", "plusTenButton", MenuParts.Button(craft, "PlusTen", "ui.PlusTen", craft, "CraftWindow", "PlusTenQuantity"))
				.Set("CraftWindow", "craftButton", MenuParts.Button(craft, "CraftButton", "ui.Craft", craft, "CraftWindow", "Craft"))
				.Set("CraftWindow", "requiredTechContainer", techContainer).Set("CraftWindow", "requiredTechName", MenuParts.Text(techContainer, "Name"));
		}

		/// <summary>The chest window: its slots (template) in a list, filled with the inventory's item stacks.</summary>
		static SceneObject Chest(SceneBuilder b, SceneObject parent, SceneObject inventory)
		{
			SceneObject chest = Window(parent, "Chest", "ChestWindow");
			SceneObject slot = b.Template("ChestSlot", "RectTransform", "Image", "ItemSlot");
			return chest.Set("ChestWindow", "slotPrefab", slot).Set("ChestWindow", "itemPrefab", SceneObject.GetMember(inventory.Get("Inventory"), "itemPrefab"))
				.Set("ChestWindow", "slots", new object[0])
				.Set("ChestWindow", "content", chest.Child("Slots", "VerticalLayoutGroup")).Set("ChestWindow", "icon", chest.Child("Icon", "Image"))
				.Set("ChestWindow", "headerText", MenuParts.Text(chest, "Header"));
		}

		/// <summary>
		/// The cooker window: fuel slot (fuel only), to-cook slot (food with a cooked form), cooked slot, remaining fuel
		/// time, cook progress and the light/put out button. A click on a slot hands its contents to the cooker.
		/// </summary>
		static SceneObject Cooker(SceneObject parent)
		{
			SceneObject cooker = FireWindow(parent, "Cooker", "CookerWindow", "SetFuelSlotToCooker");
			return cooker.Set("CookerWindow", "toCookSlot", Slot(cooker, "ToCookSlot", "CookRestriction", cooker, "CookerWindow", "ToCookChanged"))
				.Set("CookerWindow", "cookedSlot", Slot(cooker, "CookedSlot", null, cooker, "CookerWindow", "SetCookedSlotToCooker"))
				.Set("CookerWindow", "cookProgress", cooker.Child("CookProgress", "Slider"));
		}

		/// <summary>
		/// A fire's window (cooker, heater): the light/put out button, the fuel slot (fuel only; after a click the slot's
		/// contents go to the fire and the button follows), the remaining fuel time and the icon.
		/// </summary>
		static SceneObject FireWindow(SceneObject parent, string name, string component, string setFuel)
		{
			SceneObject window = Window(parent, name, component);
			SceneObject button = window.Child("LightButton", "Image", "Button");
			button.Listen("Button", "onClick", window, component, "ToogleActive");
			SceneObject fuel = Slot(window, "FuelSlot", "FuelRestriction", window, component, setFuel);
			fuel.Listen("Button", "onClick", window, component, "UpdateButton");
			return window.Set(component, "fuelSlot", fuel).Set(component, "timeLabel", MenuParts.Text(window, "Time")).Set(component, "button", button)
				.Set(component, "buttonLabel", MenuParts.Text(button, "Text")).Set(component, "icon", window.Child("Icon", "Image"));
		}

		/// <summary>The drying rack's window: to-dry slot (dryable items only), dried slot, progress and the start/stop button.</summary>
		static SceneObject Dryer(SceneObject parent)
		{
			SceneObject dryer = Window(parent, "Dryer", "DryerWindow");
			MenuParts.Button(dryer, "DryButton", "ui.Dry", dryer, "DryerWindow", "ToogleActive");
			return dryer.Set("DryerWindow", "toDrySlot", Slot(dryer, "ToDrySlot", "DryRestriction", dryer, "DryerWindow", "ToDryChanged"))
				.Set("DryerWindow", "dryedSlot", Slot(dryer, "DryedSlot", null, dryer, "DryerWindow", "SetDryedSlotToDryer"))
				.Set("DryerWindow", "dryProgress", dryer.Child("DryProgress", "Slider")).Set("DryerWindow", "icon", dryer.Child("Icon", "Image"));
		}

		/// <summary>The character window: the player's health, stamina, food, water, attack, defence and resistances.</summary>
		static SceneObject Character(SceneObject parent)
		{
			SceneObject character = Window(parent, "Character", "Window");
			foreach (string attribute in new[] { "HP", "Stamina", "Food", "Water", "Attack", "Defense", "Cold", "Heat" })
			{
				SceneObject stat = character.Child(attribute, "StatViewer");
				MenuParts.Label(stat, "Label", "ui." + attribute);
				stat.Set("StatViewer", "attribute", attribute).Set("StatViewer", "text", MenuParts.Text(stat, "Value"));
			}
			return character;
		}

		/// <summary>The technologies window: one viewer per technology of the database (icon, frame, name, description).</summary>
		static SceneObject Technologies(SceneBuilder b, SceneObject parent)
		{
			SceneObject window = Window(parent, "Technologies", "TechnologyWindow");
			SceneObject list = window.Child("List", "VerticalLayoutGroup");
			System.Collections.Generic.List<object> viewers = new System.Collections.Generic.List<object>();
			if (!b.DryRun)
				foreach (Technology technology in TechnologyDatabase.Instance.technologies.Values)
				{
					SceneObject viewer = list.Child(technology.techName, "TechnologyViewer");
					viewers.Add(viewer.Set("TechnologyViewer", "technology", technology).Set("TechnologyViewer", "icon", viewer.Child("Icon", "Image"))
						.Set("TechnologyViewer", "frame", viewer.Child("Frame", "Image"))
						.Set("TechnologyViewer", "inactiveFrame", UnityEngine.Resources.Load<UnityEngine.Sprite>("UI/TechnologyFrame"))
						.Set("TechnologyViewer", "activeFrame", UnityEngine.Resources.Load<UnityEngine.Sprite>("UI/TechnologyFrameActive"))
						.Set("TechnologyViewer", "nameLabel", MenuParts.Text(viewer, "Name")).Set("TechnologyViewer", "description", MenuParts.Text(viewer, "Description")));
				}
			return window.Set("TechnologyWindow", "viewers", viewers);
		}

		/// <summary>The flag's window founding a city: city and nation name fields, Create and Close.</summary>
		static SceneObject CreateCity(SceneObject parent)
		{
			SceneObject window = Window(parent, "CreateCity", "CreateCityWindow");
			MenuParts.Button(window, "Create", "ui.Create", window, "CreateCityWindow", "CreateCity");
			MenuParts.Button(window, "Close", "ui.Close", window, "CreateCityWindow", "Close");
			return window.Set("CreateCityWindow", "cityNameInput", window.Child("CityName", "Image", "TMP_InputField"))
				.Set("CreateCityWindow", "nationNameInput", window.Child("NationName", "Image", "TMP_InputField"));
		}

		/// <summary>
		/// A picker (SelectCity, SelectJob, SelectWorker): its list in a scroll view, a Cancel button and the choice template
		/// (labels, button calling the choice's Select, animator).
		/// </summary>
		static SceneObject Picker(SceneBuilder b, SceneObject parent, string component, string prefabField, string listField, string choice, params string[] labels)
		{
			SceneObject template = b.Template(choice, "RectTransform", "Image", "Button", "Animator", choice);
			template.Set(choice, "anim", template).Listen("Button", "onClick", template, choice, "Select");
			if (choice != "JobChoice")
				template.Set(choice, "button", template);
			foreach (string label in labels)
				template.Set(choice, label, MenuParts.Text(template, label));
			SceneObject picker = parent.Child(component, component, "Animator");
			SceneObject scroll = picker.Child("Scroll", "ScrollRect");
			MenuParts.Button(picker, "Cancel", "ui.Cancel", picker, component, "Cancel");
			return picker.Set(component, "scrollRect", scroll).Set(component, listField, scroll.Child("List", "VerticalLayoutGroup"))
				.Set(component, prefabField, template).Set(component, "showDelay", 0.05f).Set(component, "showStartDelay", 0.1f).Set(component, "hideDelay", 0.05f);
		}

		/// <summary>The work spot's window: the assigned worker's name, level and job, and the assign button.</summary>
		static SceneObject AssignWorker(SceneObject parent, SceneObject canvas)
		{
			SceneObject window = Window(parent, "AssignWorker", "AssignWorkerWindow");
			SceneObject worker = window.Child("Worker", "VerticalLayoutGroup");
			MenuParts.Button(worker, "Remove", "ui.Remove", window, "AssignWorkerWindow", "RemoveWorker");
			SceneObject assign = window.Child("Assign", "Image", "Button", "Animator").Listen("Button", "onClick", window, "AssignWorkerWindow", "SelectWorker");
			return window.Set("AssignWorkerWindow", "assignButton", assign).Set("AssignWorkerWindow", "buttonText", MenuParts.Label(assign, "Text", "Assign Worker"))
				.Set("AssignWorkerWindow", "workerContainer", worker).Set("AssignWorkerWindow", "workerName", MenuParts.Text(worker, "Name"))
				.Set("AssignWorkerWindow", "workerLvl", MenuParts.Text(worker, "Level")).Set("AssignWorkerWindow", "workerJob", MenuParts.Text(worker, "Job"))
				.Set("AssignWorkerWindow", "withWorkerSize", new UnityEngine.Vector2(200f, 120f)).Set("AssignWorkerWindow", "withoutWorkerSize", new UnityEngine.Vector2(200f, 50f))
				.Set("AssignWorkerWindow", "refCanvas", canvas);
		}

		/// <summary>
		/// A villager's window: name field, work points, job (with the select button), male and female previews, the
		/// equipment slots, the bed status and the list of work stations (row template).
		/// </summary>
		static SceneObject Npc(SceneBuilder b, SceneObject parent)
		{
			SceneObject npc = Window(parent, "NPC", "NPCWindow");
			SceneObject row = b.Template("WorkStationViewer", "RectTransform", "WorkStationViewer");
			row.Set("WorkStationViewer", "icon", row.Child("Icon", "Image")).Set("WorkStationViewer", "itemName", MenuParts.Text(row, "Name"))
				.Set("WorkStationViewer", "wp", MenuParts.Text(row, "WP"));
			MenuParts.Button(row, "Remove", "ui.Remove", row, "WorkStationViewer", "Remove");
			SceneObject name = npc.Child("Name", "Image", "TMP_InputField");
			name.Listen("TMP_InputField", "onEndEdit", npc, "NPCWindow", "ValidateNPCName");
			SceneObject job = npc.Child("Job");
			MenuParts.Button(job, "RemoveJob", "ui.Remove", npc, "NPCWindow", "RemoveJob");
			// The previews set themselves up (Init) when the scene starts.
			SceneObject male = npc.Child("Male", "SkeletonGraphic", "SpineCharacter").Set("SpineCharacter", "gender", "Male").Set("SpineCharacter", "autoInit", true);
			SceneObject female = npc.Child("Female", "SkeletonGraphic", "SpineCharacter").Set("SpineCharacter", "gender", "Female").Set("SpineCharacter", "autoInit", true);
			EntityPrefabs.Look(male);
			EntityPrefabs.Look(female);
			foreach (string slot in new[] { "headEquip", "chestEquip", "backEquip", "pantsEquip", "weaponEquip", "ammoEquip" })
				npc.Set("NPCWindow", slot, npc.Child(slot, "Image", "ItemSlot").Set("ItemSlot", "slotOrigin", "Normal"));
			return npc.Set("NPCWindow", "npcName", name).Set("NPCWindow", "wpLabel", MenuParts.Text(npc, "WP")).Set("NPCWindow", "jobShow", job)
				.Set("NPCWindow", "jobLevelLabel", MenuParts.Text(job, "Level")).Set("NPCWindow", "jobNameLabel", MenuParts.Text(job, "Name"))
				.Set("NPCWindow", "selectJobButton", MenuParts.Button(npc, "SelectJob", "ui.SelectJob", npc, "NPCWindow", "SelectJob"))
				.Set("NPCWindow", "maleSpineChar", male).Set("NPCWindow", "femaleSpineChar", female)
				.Set("NPCWindow", "workStationPrefab", row).Set("NPCWindow", "workStationContent", npc.Child("WorkStations", "VerticalLayoutGroup"))
				.Set("NPCWindow", "bedStatus", npc.Child("Bed", "Image"))
				.Set("NPCWindow", "bedNotAssignedSprite", UnityEngine.Resources.Load<UnityEngine.Sprite>("UI/BedNotAssigned"))
				.Set("NPCWindow", "bedAssignedSprite", UnityEngine.Resources.Load<UnityEngine.Sprite>("UI/BedAssigned"))
				.Set("NPCWindow", "bedNotAssignedColor", new UnityEngine.Color(0.5f, 0.5f, 0.5f)).Set("NPCWindow", "bedAssignedColor", UnityEngine.Color.white);
		}

		/// <summary>The city's stockpile window: its icon and the stock slots (template: icon, quantity, description) in a list.</summary>
		static SceneObject Stockpile(SceneBuilder b, SceneObject parent)
		{
			SceneObject stockpile = Window(parent, "Stockpile", "StockpileWindow");
			SceneObject slot = b.Template("StockSlot", "RectTransform", "Image", "ItemDescriptionCaller", "StockSlot");
			slot.Set("StockSlot", "icon", slot.Child("Icon", "Image")).Set("StockSlot", "quantityLabel", MenuParts.Text(slot, "Quantity"))
				.Set("StockSlot", "caller", slot).Set("StockSlot", "stockWindow", stockpile);
			// Its slot list is serialized though hidden: the scene file holds it empty.
			return stockpile.Set("StockpileWindow", "slots", new object[0]).Set("StockpileWindow", "slotPrefab", slot).Set("StockpileWindow", "icon", stockpile.Child("Icon", "Image"))
				.Set("StockpileWindow", "content", stockpile.Child("Slots", "VerticalLayoutGroup"));
		}

		/// <summary>Texts and images that only show: the pointer passes through them to what lies behind.</summary>
		static void NoRaycast(SceneObject o)
		{
			foreach (UnityEngine.UI.Graphic graphic in o.GameObject.GetComponentsInChildren<UnityEngine.UI.Graphic>(true))
				graphic.raycastTarget = false;
		}

		/// <summary>A window's item slot with its restriction (if any); after the slot has taken its click, the window's method runs.</summary>
		static SceneObject Slot(SceneObject parent, string name, string restriction, SceneObject window, string component, string method)
		{
			SceneObject slot = parent.Child(name, "Image", "ItemSlot");
			if (restriction != null)
				slot.Add(restriction).Set("ItemSlot", "restriction", slot.Get(restriction));
			return slot.Add("Button").Listen("Button", "onClick", window, component, method);
		}

		/// <summary>The quest window: the quest list with its row template, the selected quest's name, description and objectives.</summary>
		static SceneObject Quests(SceneBuilder b, SceneObject parent)
		{
			SceneObject quests = Window(parent, "Quests", "QuestWindow");
			SceneObject row = b.Template("QuestListItem", "RectTransform", "Image", "Button", "QuestListItem");
			row.Set("QuestListItem", "questName", MenuParts.Text(row, "Name")).Set("QuestListItem", "background", row)
				.Listen("Button", "onClick", row, "QuestListItem", "Select");
			SceneObject objective = b.Template("QuestListObjective", "RectTransform", "QuestListObjective");
			objective.Set("QuestListObjective", "text", MenuParts.Text(objective, "Text")).Set("QuestListObjective", "checkIcon", objective.Child("Check", "Image"));
			return quests.Set("QuestWindow", "questItemPrefab", row).Set("QuestWindow", "questList", quests.Child("QuestList", "RectTransform", "VerticalLayoutGroup"))
				.Set("QuestWindow", "questName", MenuParts.Text(quests, "QuestName")).Set("QuestWindow", "questDescription", MenuParts.Text(quests, "QuestDescription"))
				.Set("QuestWindow", "objectivePrefab", objective).Set("QuestWindow", "objectiveList", quests.Child("Objectives", "RectTransform", "VerticalLayoutGroup"));
		}

		/// <summary>
		/// The item tooltip (ItemDescription): icon, name, class, power value and kind, heat and cold resistances, description,
		/// id and four ingredient rows. It only shows: the pointer passes through it.
		/// </summary>
		static void ItemDescription(SceneObject canvas)
		{
			SceneObject tip = canvas.Child("ItemDescription", "ItemDescription", "Animator", "VerticalLayoutGroup");
			SceneObject power = tip.Child("Power");
			SceneObject resistances = tip.Child("Resistances");
			SceneObject heat = resistances.Child("Heat");
			SceneObject cold = resistances.Child("Cold");
			SceneObject ingredients = tip.Child("Ingredients", "VerticalLayoutGroup");
			object[] rows = new object[4];
			for (int i = 0; i < rows.Length; i++)
			{
				SceneObject row = ingredients.Child("Ingredient" + (i + 1), "Ingredient");
				rows[i] = row.Set("Ingredient", "icon", row.Child("Icon", "Image")).Set("Ingredient", "quantity", MenuParts.Text(row, "Quantity"));
			}
			tip.Set("ItemDescription", "icon", tip.Child("Icon", "Image")).Set("ItemDescription", "itemName", MenuParts.Text(tip, "Name"))
				.Set("ItemDescription", "itemClass", MenuParts.Text(tip, "Class")).Set("ItemDescription", "description", MenuParts.Text(tip, "Description"))
				.Set("ItemDescription", "itemID", MenuParts.Text(tip, "ID")).Set("ItemDescription", "powerPanel", power)
				.Set("ItemDescription", "power", MenuParts.Text(power, "Value")).Set("ItemDescription", "powerType", MenuParts.Text(power, "Type"))
				.Set("ItemDescription", "resistancesPanel", resistances).Set("ItemDescription", "heatPanel", heat).Set("ItemDescription", "coldPanel", cold)
				.Set("ItemDescription", "heatValue", MenuParts.Text(heat, "Value")).Set("ItemDescription", "coldValue", MenuParts.Text(cold, "Value"))
				.Set("ItemDescription", "ingredientsPanel", ingredients).Set("ItemDescription", "ingredients", rows)
				.Set("ItemDescription", "mouseStoppedThreshold", 20f).Set("ItemDescription", "timeToCheckStopped", 0.3f);
			NoRaycast(tip);
		}

		static SceneObject Message(SceneBuilder b, string name, string type, SceneObject parent = null)
		{
			SceneObject message = parent != null ? parent.Child(name, "RectTransform", "Animator", "Message") : b.Template(name, "RectTransform", "Animator", "Message");
			message.Set("Message", "type", type).Set("Message", "messageText", MenuParts.Text(message, "Text")).Set("Message", "sound", MenuParts.Sound(b, "Message"))
				.Set("Message", "icon", message.Child("Icon", "Image"));
			NoRaycast(message);
			return message;
		}

		static SceneObject SpeechBubble(SceneObject bubble, string component)
		{
			SceneObject back = bubble.Child("Back", "Image");
			SceneObject content = back.Child("Content");
			bubble.Set(component, "animator", bubble).Set(component, "text", MenuParts.Text(content, "Text"))
				.Set(component, "continueIcon", content.Child("Continue", "Image")).Set(component, "backTransform", back)
				.Set(component, "contentTransform", content).Set(component, "choicesTransform", content.Child("Choices", "VerticalLayoutGroup"))
				.Set(component, "background", back).Set(component, "border", bubble.Child("Border", "Image"))
				.Set(component, "shadow", bubble.Child("Shadow", "Image"));
			return bubble;
		}

		/// <summary>
		/// The inventory window: 8 equipment slots, 10 + 10 hotbar slots and 36 + 36 bag and quest slots (the counts
		/// Inventory.SaveDefaultInventory writes), and the item stack template its slots fill.
		/// </summary>
		static SceneObject Inventory(SceneBuilder b, SceneObject parent, SceneObject menu)
		{
			// The hotbar slots register with MenuManager in their Start, which must come before the inventory's.
			SceneObject hotbar = parent.Child("Hotbar", "VerticalLayoutGroup");
			object[] hotbarSlots = Slots(hotbar, "Hotbar", 10, "HotbarSlot", "Hotbar");
			object[] secondaryHotbarSlots = Slots(hotbar, "SecondaryHotbar", 10, "HotbarSlot", "Hotbar");
			SceneObject inventory = Window(parent, "Inventory", "Inventory");
			SceneObject stack = b.Template("ItemStack", "Image", "ItemStack", "ItemDescriptionCaller");
			stack.Set("ItemStack", "icon", stack).Set("ItemStack", "caller", stack).Set("ItemStack", "stackNumber", MenuParts.Text(stack, "Number"));
			inventory.Set("Inventory", "itemPrefab", stack).Set("Inventory", "charName", MenuParts.Text(inventory, "CharName"));
			// Each armour slot (worn and shown) takes only armour of its type.
			foreach (string type in new[] { "Head", "Chest", "Back", "Pants" })
				foreach (string slot in new[] { type.ToLowerInvariant() + "Equip", type.ToLowerInvariant() + "Visual" })
					inventory.Set("Inventory", slot, inventory.Child(slot, "Image", "ArmorSlot").Set("ArmorSlot", "slotOrigin", "Inventory").Set("ArmorSlot", "type", type));
			inventory.Child("Trash", "Image", "TrashSlot").Set("TrashSlot", "slotOrigin", "Inventory");
			inventory.Set("Inventory", "hotbarSlots", hotbarSlots).Set("Inventory", "secondaryHotbarSlots", secondaryHotbarSlots);
			inventory.Set("Inventory", "slots", Slots(inventory.Child("Bag", "VerticalLayoutGroup"), "Slot", 36, "ItemSlot", "Inventory"));
			inventory.Set("Inventory", "questSlots", Slots(inventory.Child("QuestBag", "VerticalLayoutGroup"), "QuestSlot", 36, "ItemSlot", "Quest"));
			return inventory;
		}

		static object[] Slots(SceneObject parent, string name, int count, string component, string origin)
		{
			object[] slots = new object[count];
			for (int i = 0; i < count; i++)
			{
				SceneObject slot = parent.Child(name + (i + 1), "Image", component).Set(component, "slotOrigin", origin);
				if (component == "HotbarSlot")
					slot.Set("HotbarSlot", "hotbarNumber", i + 1).Set("HotbarSlot", "type", name == "Hotbar" ? "MainSlot" : "SecondarySlot");
				slots[i] = slot;
			}
			return slots;
		}

		/// <summary>The block placement mark the hands show: six meshes and a sprite.</summary>
		static SceneObject PlaceMark(SceneBuilder b)
		{
			SceneObject mark = b.Root("PlaceMark", "PlaceMark");
			foreach (string mesh in new[] { "meshRendererBlock", "meshRendererBack", "meshRendererCoverage", "meshRendererOre", "meshRendererFrontBorder", "meshRendererBackBorder" })
				mark.Set("PlaceMark", mesh, mark.Child(mesh, "MeshFilter", "MeshRenderer"));
			mark.Set("PlaceMark", "spriteRenderer", mark.Child("Sprite", "SpriteRenderer"));
			return mark;
		}
	}
}
