// World objects shared by the scenes that show a region (Region, MapEditor): the Region with its chunk prefab and the world item prefabs (WorldPrefabs), the
// chunk renderer and collider pools, the water particles and the marker prefabs the region creates.
namespace GameHostProgram
{
	public static class WorldParts
	{
		/// <summary>The ambient backgrounds a map names by id (Map.ambientBackground), each a prefab under "AmbientBackgrounds/&lt;id&gt;": the cave's.</summary>
		public static SceneObject AmbientBackgrounds(SceneBuilder b)
		{
			SceneObject cave = b.Prefab("AmbientBackgrounds/Cave", "SpriteRenderer", "AmbientBackground").Set("AmbientBackground", "id", "Cave");
			cave.GameObject.name = "CaveAmbient";
			return cave;
		}

		/// <summary>
		/// The Region root with everything it streams chunks with. pickup is the block pickup chunks drop (may be null).
		/// </summary>
		public static SceneObject Region(SceneBuilder b, SceneObject pickup = null)
		{
			WorldPrefabs.Register(b);

			// Chunk prefab: the editor grid (hidden) and the ambient light mesh.
			SceneObject chunk = b.Template("Chunk", "Chunk");
			chunk.Set("Chunk", "grid", chunk.Child("Grid", "SpriteRenderer").Active(false).Transform)
				.Set("Chunk", "ambientMeshFilter", chunk.Child("Ambient", "MeshFilter", "MeshRenderer"));
			if (pickup != null)
				chunk.Set("Chunk", "pickupBlock", pickup);

			// One mesh of one sorting layer, with its shadow copy.
			SceneObject chunkRenderer = b.Template("ChunkRenderer", "MeshFilter", "MeshRenderer", "ChunkRenderer");
			SceneObject shadow = chunkRenderer.Child("Shadow", "MeshFilter", "MeshRenderer");
			chunkRenderer.Set("ChunkRenderer", "meshFilter", chunkRenderer).Set("ChunkRenderer", "meshRenderer", chunkRenderer)
				.Set("ChunkRenderer", "meshFilterShadow", shadow).Set("ChunkRenderer", "meshRendererShadow", shadow)
				.Set("ChunkRenderer", "intensity", 0.5f).Set("ChunkRenderer", "waterIntensity", 0.4f);
			b.Root("RendererPool", "RendererPool").Set("RendererPool", "chunkRenderer", chunkRenderer).Set("RendererPool", "initAmount", 64);

			// Terrain colliders: a static body with a box, merged runs and single blocks.
			SceneObject collider = ChunkCollider(b, "ChunkCollider", false);
			SceneObject singleCollider = ChunkCollider(b, "ChunkColliderSingle", true);
			b.Root("ColliderPool", "ColliderPool").Set("ColliderPool", "chunkColliderPrefab", collider)
				.Set("ColliderPool", "chunkColliderSinglePrefab", singleCollider).Set("ColliderPool", "initialAmount", 64);

			SceneObject water = b.Root("WaterParticles");
			SceneObject waterSpit = water.Child("WaterSpit", "ParticleSystem", "WaterSpit");
			SceneObject waterSpitInWater = water.Child("WaterSpitInWater", "ParticleSystem", "WaterSpit");
			SceneObject bubbles = water.Child("Bubbles", "ParticleSystem", "Bubbles");

			SceneObject exitMark = b.Template("ExitMark", "SpriteRenderer", "BoxCollider2D", "ExitMark");
			exitMark.Set("BoxCollider2D", "isTrigger", true);
			SceneObject trigger = b.Template("Trigger", "BoxCollider2D", "TriggerEnter").Layer("Trigger");
			trigger.Set("BoxCollider2D", "isTrigger", true);
			SceneObject triggerStay = b.Template("TriggerStay", "BoxCollider2D", "TriggerStay").Layer("Trigger");
			triggerStay.Set("BoxCollider2D", "isTrigger", true);
			SceneObject checkpoint = b.Template("Checkpoint", "BoxCollider2D", "Checkpoint");
			checkpoint.Set("BoxCollider2D", "isTrigger", true);
			// What the camera's view stays out of (CameraTrack's collision mask).
			SceneObject camCollider = b.Template("CamCollider", "BoxCollider2D", "CamCollider").Layer("CameraCollider");
			camCollider.Set("CamCollider", "col", camCollider);

			return b.Root("Region", "Region")
				.Set("Region", "chunkPrefab", chunk)
				.Set("Region", "waterSpitParticles", waterSpit).Set("Region", "waterSpitInWater", waterSpitInWater)
				.Set("Region", "waterBubbles", bubbles)
				.Set("Region", "exitMarkPrefab", exitMark).Set("Region", "triggerPrefab", trigger)
				.Set("Region", "triggerStayPrefab", triggerStay).Set("Region", "checkpointPrefab", checkpoint)
				.Set("Region", "camColliderPrefab", camCollider)
				.Set("Region", "gravity", -9.81f).Set("Region", "biomeInterpolation", 40);
		}

		/// <summary>
		/// The parallax background following camera: four field layers and one cloud layer (their art is the biome's).
		/// </summary>
		public static SceneObject Background(SceneBuilder b, UnityEngine.Transform camera)
		{
			SceneObject background = b.Root("Background", "Background").Set("Background", "backgroundCamera", camera);
			object[] fields = new object[4];
			for (int i = 0; i < fields.Length; i++)
				fields[i] = background.Child("Field" + i, "SpriteRenderer").At(0f, 0f, 90f - i * 10f)
					.Set("SpriteRenderer", "sprite", UnityEngine.Resources.Load<UnityEngine.Sprite>("Backgrounds/Field" + i));
			SceneObject clouds = background.Child("Clouds", "SpriteRenderer").At(0f, 6f, 95f)
				.Set("SpriteRenderer", "sprite", UnityEngine.Resources.Load<UnityEngine.Sprite>("Backgrounds/Clouds"));
			background.Set("Background", "fieldLayers", fields).Set("Background", "cloudLayers", new object[] { clouds });
			return background;
		}

		static SceneObject ChunkCollider(SceneBuilder b, string name, bool single)
		{
			SceneObject collider = b.Template(name, "Rigidbody2D", "BoxCollider2D", "ChunkCollider").Layer("Terrain");
			collider.Set("Rigidbody2D", "bodyType", "Static")
				.Set("ChunkCollider", "colliderRef", collider.Get("BoxCollider2D"))
				.Set("ChunkCollider", "rb", collider)
				.Set("ChunkCollider", "isSingleBlock", single);
			if (single)
				collider.Set("BoxCollider2D", "size", new UnityEngine.Vector2(0.5f, 0.5f)).Set("BoxCollider2D", "offset", new UnityEngine.Vector2(0.25f, 0.25f));
			return collider;
		}
	}
}
