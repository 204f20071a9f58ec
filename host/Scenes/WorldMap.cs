// Scene "WorldMap": the region nodes (WorldMapRegion, each naming its RegionGenerator prefab), the player's marker
// (WorldMapChar), the region info panel (RegionInfo) and WorldMapManager, which loads the chosen region.
namespace GameHostProgram
{
	static class WorldMapScene
	{
		[Scene("WorldMap")]
		public static void Build(SceneBuilder b)
		{
			// SceneDefinitions records this scene as WorldMap.
			b.Root("SceneDefinitions", "SceneDefinitions").Set("SceneDefinitions", "scene", "WorldMap");
			// Tagged MainCamera and placed at z = -10; WorldMapManager receives it as cam.
			SceneObject cam = b.Root("Main Camera", "Camera", "AudioListener", "WorldMapCamera").Tag("MainCamera").At(0, 0, -10);
			b.Root("EventSystem", "EventSystem");
			MenuParts.AudioManager(b, "mapMusic");

			// The LightTransitions asset is loaded by type from Resources; without it, no Sun and
			// no WorldMapDayNight are created.
			object lightTransitions = UnityEngine.Resources.Load("LightTransitions", b.Type("LightTransitions"));
			if (lightTransitions != null)
			{
				SceneObject sun = b.Root("Sun", "Light");
				b.Root("WorldMapDayNight", "WorldMapDayNight").Set("WorldMapDayNight", "sunLight", sun).Set("WorldMapDayNight", "lightTransitions", lightTransitions);
			}

			// Nodes: the generated regions the RegionGenerator scene knows.
			object[] generators = RegionGeneratorScene.RegionPrefabs(b);
			// One clickable node per region prefab, spaced 4 units apart along x: the third one (i
			// = 2) sits at (8, 0).
			for (int i = 0; i < generators.Length; i++)
			{
				UnityEngine.Component generator = (UnityEngine.Component)generators[i];
				// Named after its generator prefab; the cast requires every element to be a
				// Component.
				SceneObject node = b.Root(generator.name, "SpriteRenderer", "Animator", "Button", "WorldMapRegion").At(i * 4f, 0);
				// The quest marks sit 1 unit above the node, 0.3 to either side.
				SceneObject newQuest = node.Child("NewQuestMark", "SpriteRenderer").At(-0.3f, 1f);
				SceneObject ongoingQuest = node.Child("OngoingQuestMark", "SpriteRenderer").At(0.3f, 1f);
				// Every node gets entranceType "LeftRigth" and exits one unit to the left and
				// right.
				node.Set("WorldMapRegion", "region", generator).Set("WorldMapRegion", "entranceType", "LeftRigth")
					.Set("WorldMapRegion", "newQuestMark", newQuest).Set("WorldMapRegion", "ongoingQuestMark", ongoingQuest)
					.Set("WorldMapRegion", "leftExit", new UnityEngine.Vector2(-1f, 0f)).Set("WorldMapRegion", "rightExit", new UnityEngine.Vector2(1f, 0f));
				// A click calls the node's own ShowInfo.
				node.Listen("Button", "onClick", node, "WorldMapRegion", "ShowInfo");
			}

			SceneObject player = b.Root("Player", "SpriteRenderer", "WorldMapChar");

			SceneObject canvas = b.Root("Canvas", "Canvas", "CanvasScaler", "GraphicRaycaster");
			SceneObject info = canvas.Child("RegionInfo", "RegionInfo", "Animator");
			SceneObject regionName = MenuParts.Text(info, "RegionName");
			SceneObject description = MenuParts.Text(info, "Description");
			SceneObject unique = info.Child("Unique");
			MenuParts.Button(unique, "Enter", "ui.Enter", info, "RegionInfo", "Enter");
			SceneObject leftRight = info.Child("LeftRight");
			MenuParts.Button(leftRight, "EnterLeft", "ui.EnterLeft", info, "RegionInfo", "EnterLeft");
			MenuParts.Button(leftRight, "EnterRight", "ui.EnterRight", info, "RegionInfo", "EnterRight");
			SceneObject cities = info.Child("Cities");
			SceneObject cityName = MenuParts.Text(cities, "CityName");
			// EnterCity gets no click target here; RegionInfo receives it as enterCityButton.
			SceneObject enterCity = MenuParts.Button(cities, "EnterCity", "ui.EnterCity", null, null, null);
			SceneObject demo = info.Child("Demo");
			info.Set("RegionInfo", "regionName", regionName).Set("RegionInfo", "description", description)
				.Set("RegionInfo", "unique", unique).Set("RegionInfo", "leftRight", leftRight).Set("RegionInfo", "cities", cities)
				.Set("RegionInfo", "demo", demo).Set("RegionInfo", "cityName", cityName).Set("RegionInfo", "enterCityButton", enterCity);

			MenuParts.Confirmation(canvas).Set("Confirmation", "openSound", MenuParts.Sound(b, "Popup"));
			SceneObject fade = MenuParts.ScreenFade(canvas);

			// The manager is wired last, once the player, info panel, camera, canvas and fade
			// exist.
			b.Root("WorldMapManager", "WorldMapManager").Set("WorldMapManager", "player", player).Set("WorldMapManager", "regionInfo", info)
				.Set("WorldMapManager", "cam", cam).Set("WorldMapManager", "canvas", canvas).Set("WorldMapManager", "screenFade", fade);
		}
	}
}
