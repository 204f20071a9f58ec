// The RegionGenerator scene: RegionGeneratorManager (message, progress bar, screen fade, region image, background,
// light transitions) and the RegionGenerator prefabs it picks from by the stored region name.
namespace GameHostProgram
{
	public static class RegionGeneratorScene
	{
		[Scene("RegionGenerator")]
		public static void Build(SceneBuilder b)
		{
			b.Root("SceneDefinitions", "SceneDefinitions").Set("SceneDefinitions", "scene", "RegionGenerator");
			// The biome database is first read here: the music and ambients it names must exist.
			RegionScene.RegisterAudio(b);
			b.Root("Main Camera", "Camera").Tag("MainCamera").At(0, 0, -10);

			SceneObject backgroundCamera = b.Root("Background Camera", "Camera").At(0, 0, -10);
			SceneObject background = WorldParts.Background(b, backgroundCamera.Transform);

			SceneObject canvas = b.Root("Canvas", "Canvas", "CanvasScaler", "GraphicRaycaster");
			SceneObject regionImage = canvas.Child("RegionImage", "Image");
			SceneObject message = canvas.Child("Message", "TextMeshProUGUI");
			SceneObject progressBar = canvas.Child("ProgressBar", "ProgressBar");
			progressBar.Set("ProgressBar", "bar", progressBar.Child("Bar", "Slider"))
				.Set("ProgressBar", "barText", progressBar.Child("BarText", "TextMeshProUGUI"));
			SceneObject screenFade = canvas.Child("ScreenFade", "ScreenFade");

			b.Root("RegionGeneratorManager", "RegionGeneratorManager")
				.Set("RegionGeneratorManager", "message", message)
				.Set("RegionGeneratorManager", "progressBar", progressBar)
				.Set("RegionGeneratorManager", "screenFade", screenFade)
				.Set("RegionGeneratorManager", "regionImage", regionImage)
				.Set("RegionGeneratorManager", "background", background)
				.Set("RegionGeneratorManager", "lightTransitions", UnityEngine.Resources.Load("LightTransitions", b.Type("LightTransitions")))
				.Set("RegionGeneratorManager", "regions", RegionPrefabs(b));
		}

		/// <summary>
		/// The generated regions (the world map names them by their regionName): one Grasslands region with the
		/// generator's default size. Registered once, under "Regions/&lt;name&gt;".
		/// </summary>
		public static object[] RegionPrefabs(SceneBuilder b)
		{
			UnityEngine.GameObject grasslands;
			if (!UnityEngine.Host.Prefabs.TryGetValue("Regions/Grasslands", out grasslands))
			{
				grasslands = b.Prefab("Regions/Grasslands", "RegionGenerator")
					.Set("RegionGenerator", "regionName", "#Grasslands")
					.Set("RegionGenerator", "gravity", -9.81f)
					.Set("RegionGenerator", "biomeDefault", "Grasslands")
					.Set("RegionGenerator", "biomeInterpolation", 40)
					.Set("RegionGenerator", "maps", new object[]
					{
						EdgeMap(b, "RegionLeft", "Left"),
						EdgeMap(b, "RegionRight", "Right")
					})
					.GameObject;
			}
			return new object[] { grasslands.GetComponent(b.Type("RegionGenerator")) };
		}

		/// <summary>
		/// A RegionMap placing the named map (StreamingAssets/Maps) on the surface 48 blocks in from a region edge; the
		/// edge maps hold the start positions "reg-left" and "reg-right" the world map enters by. 48 blocks is inside the
		/// entities' edge clamp (41 blocks) and the camera's (40), out of the edge chunk columns, which get no colliders.
		/// </summary>
		static object EdgeMap(SceneBuilder b, string mapName, string pivot)
		{
			System.Type type = b.Type("RegionMap");
			object regionMap = System.Activator.CreateInstance(type);
			SceneObject.SetMember(regionMap, "pivotX", pivot);
			SceneObject.SetMember(regionMap, "minX", 48);
			SceneObject.SetMember(regionMap, "maxX", 48);
			SceneObject.SetMember(regionMap, "type", "Surface");
			SceneObject.SetMember(regionMap, "ignoreIntersection", true);
			SceneObject.SetMember(regionMap, "mapNames", new object[] { mapName });
			return regionMap;
		}
	}
}
