/*
 * Builds one region of the game world from a random seed and saves it to a binary region file.
 * Start loads the item, biome and entity databases, seeds the noise and the random generator, then
 * calls Generate (GenerateOnMainThreadOnly runs the same passes as a coroutine). The passes run in
 * a fixed order: create the chunk grid, compute the surface and low heights for each column, place
 * prefab maps, set the spawn point, then terrain, coverage, items and entities, item clearing,
 * water and saving, with each pass split into 16 slices of chunks. The shared chunks array and the
 * progress fraction tie it together: the accessors turn global or chunk-relative coordinates into
 * chunk reads and writes, and Update shows progress until generation finishes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text; 
using UnityEngine;
using UnityEngine.SceneManagement;
using Random = System.Random;
using TMPro;
using U3D.Threading;
using U3D.Threading.Tasks;

public class RegionGenerator : MonoBehaviour {
	/// <summary>
	/// chunkPow is the base-2 log of chunkSize (2^5 = 32), so GetBuilding can shift by it instead
	/// of multiplying or dividing by 32.
	/// </summary>
	private const int chunkSize = 32;
	private const int chunkPow = 5;
	/// <summary>
	/// Number of slices the chunk array is split into for each generation pass; each slice covers
	/// ceil(chunks.Length / 16) chunk indices.
	/// </summary>
	private const int parallelism = 16;
	/// <summary>
	/// Margin in blocks kept clear of the left and right region edges when SpawnWater picks random
	/// columns.
	/// </summary>
	private const int underworldBeach = 32;

	public string regionName, saveName;
	public float gravity;
	public BiomeID biomeDefault;
	public Sprite loadingImage;

	public List<SurfaceBiome> surfaceBiomes;
	public List<RegionMap> maps;
	/// <summary>
	/// Width in blocks of the blend band that GetNearbyBiome uses just past each surface biome's
	/// start and end.
	/// </summary>
	public int biomeInterpolation;

	[NonSerialized] public bool allowCity = true;
	/// <summary>
	/// With the defaults the grid is 4096/32 = 128 chunk columns by 2560/32 = 80 chunk rows, 10240
	/// chunks in all.
	/// </summary>
	[NonSerialized] public int width = 4096, height = 2560, seed = 42;
	[NonSerialized] public int surfaceLevel = 2000;
	/// <summary>
	/// One entry per column x, filled by GetSurfaceLevels and GetLowLevels before anything reads
	/// GetSurfaceWithLowLayer.
	/// </summary>
	[NonSerialized] public float[] surfaceLevels;
	[NonSerialized] public float[] lowLevels;

	private int cWidth, cHeight;
	private ChunkB[] chunks;

	/// <summary>
	/// Scratch buffer that Save passes by ref to each chunk's Compact, so one array is reused and
	/// can be replaced for every chunk.
	/// </summary>
	[NonSerialized] public byte[] buffer = new byte[0];
	[NonSerialized] public Dictionary<string, MapInfo> loadedMaps = new Dictionary<string, MapInfo>();
	[NonSerialized] public List<MapLocation> regionMaps = new List<MapLocation>();

	/// <summary>
	/// Visited set of CalculateBlockIndex values, shared by GoDeep and DoFloodWater; each search
	/// clears it first, so the two searches must not run at the same time.
	/// </summary>
	[NonSerialized] public HashSet<int> checkedBlocks = new HashSet<int>();
	/// <summary>
	/// Set by GoDeep when a search reaches existing liquid or its step limit; SpawnWater then skips
	/// that water spot.
	/// </summary>
	private bool cancelWaterSpot;

	public List<StartPos> startPositions = new List<StartPos>();
	public List<TriggerData> triggersData = new List<TriggerData>();
	public List<CheckpointData> checkpointsData = new List<CheckpointData>();
	public List<CamColliderData> camCollidersData = new List<CamColliderData>();
	public List<EventActionGroup> events = new List<EventActionGroup>();

	[HideInInspector] public RegionGeneratorManager manager;
	private Vector2i spawnPos;
	private bool finished;

	private string streamingDataPath;
	public Dictionary<BiomeID, BiomeData> biomes;
	public Dictionary<int, Item> items;
	public Dictionary<int, EntityManager.EntityData> entities;

	private int maxChunk;
	private int totalChunks;
	private int chunksCount;
	private int chunksOverLimit;
	/// <summary>
	/// Count of 1536-byte overflow slots already used past the chunk table in Save; the next
	/// overflow slot's offset is derived from it.
	/// </summary>
	private int overflowCount;
	private Random rnd;
	/// <summary>
	/// Completion fraction from 0 to 1. In Generate the steps add to 0.02 + 0.5 (terrain) + 0.14
	/// (items) + 0.14 (clearing) + 0.2 (Save) = 1.0.
	/// </summary>
	private float progress;

	public float Progress
	{
		get { return progress; }
	}

	private void Update()
	{
		// While generating, the bar copies progress every frame; once finished, any key press
		// moves on to the region scene.
		if (!finished) {
			this.manager.progressBar.SetProgress(this.progress);
		}
		else {
			if (Input.anyKeyDown) {
				manager.GoToRegionScene();
			}
		}
	}

	//Carrega o banco de dados dos itens, blocos, etc..; gera os vetores de altura
	//de superficie e caverna. Cria os chunks e os dados para geração, inicia o processo de gerar
	//as alturas e o mapa.
	private IEnumerator Start()
	{
		progress = 0;
		streamingDataPath = Application.streamingAssetsPath;

		LoadDatabases();

		surfaceLevels = new float[width];
		lowLevels = new float[width];

		manager.message.text = LanguageManager.Instance.GetString("ui.GeneratingRegion");
		// The same seed drives the Simplex noise and rnd here, and SpawnWater builds its own
		// Random from it, so a given seed gives the same region.
		seed = UnityEngine.Random.Range(Int32.MinValue, Int32.MaxValue);
		Simplex.Seed = seed;
		rnd = new Random(seed);
		// Integer division: any part of width or height beyond a multiple of 32 gets no chunk.
		cWidth = width / chunkSize;
		cHeight = height / chunkSize;

		// Waits half a second of game time before starting the generation tasks.
		yield return new WaitForSeconds(0.5f);
		Generate();
	}

	private void LoadDatabases()
	{
		biomes = BiomeDatabase.Instance.biomes;
		items = ItemDatabase.Instance.items;
		entities = EntityManager.EntityDatabase.Instance.entities;
	}

	#region Generate
	//Pega todas as alturas de bioma de superficie
	private void GetSurfaceLevels()
	{
		for (int x = 0; x < width; x++)
		{
			// Each column's biome is looked up at the height of the previous column's result
			// (surfaceLevel for x = 0), so the loop must run left to right.
			int height = x == 0 ? surfaceLevel : Mathf.RoundToInt(surfaceLevels[x - 1]);
			BiomeID biome = GetBiome(x, height);
			surfaceLevels[x] = BiomeGeneration.SurfaceLayer(biome, x, this);
		}
	}

	//Pega todas as alturas de bioma profundo
	private void GetLowLevels()
	{
		for (int x = 0; x < width; x++)
		{
			// Same chaining as GetSurfaceLevels, but over lowLevels and the low layer.
			int height = x == 0 ? surfaceLevel : Mathf.RoundToInt(lowLevels[x - 1]);
			BiomeID biome = GetBiome(x, height);
			lowLevels[x] = BiomeGeneration.LowLayer(biome, x, this);
		}
	}

	//Retorna o maior nivel de altura dos vetores de bioma de superfice ou profundo com determinado valor de x
	//O valor de x tem que ser aproximado para 0 <= x <= width-1, caso contrario ele não procura o maior valor
	//no vetor
	public float GetSurfaceWithLowLayer(int x)
	{
		try {
			// Returns the higher of the two layers; an x outside 0..width-1 is logged and falls
			// back to surfaceLevel, e.g. x = width gives surfaceLevel.
			return Mathf.Max(surfaceLevels[x], lowLevels[x]);
		}
		catch (IndexOutOfRangeException ex) {
			Debug.LogError("x: " + x + "  width: " + width + "  " + ex);
			return surfaceLevel;
		}
	}

	/// <summary>
	/// Stores the root on the data before appending it; Save writes these lists in the order they
	/// were added.
	/// </summary>
	public void AddTriggerData(TriggerData trigger, Vector2i root) {
		trigger.actions.root = root;
		triggersData.Add(trigger);
	}

	public void AddCheckpointData(CheckpointData checkpoint, Vector2i root) {
		checkpoint.root = root;
		checkpointsData.Add(checkpoint);
	}

	public void AddCamColliderData(CamColliderData camCollider, Vector2i root) {
		camCollider.root = root;
		camCollidersData.Add(camCollider);
	}
    
	public void AddEvent(EventActionGroup eventGroup, Vector2i root) {
		eventGroup.root = root;
		events.Add(eventGroup);
	}

	/// <summary>
	/// Coroutine that runs the same passes as Generate one after another on the main thread,
	/// yielding a frame between passes. Its progress steps add up the same way: 16 × 1/32 = 0.5 for
	/// terrain and 16 × 7/800 = 0.14 each for items and clearing. Unlike Generate, it never builds
	/// the debug texture.
	/// </summary>
	public IEnumerator GenerateOnMainThreadOnly() {
		yield return null;

		chunks = new ChunkB[cWidth * cHeight];
		for (int y = 0; y < cWidth; y++) {
			for (int x = 0; x < cHeight; x++) {
				chunks[CalculateChunkIndex(y, x)] = new ChunkB(new ChunkID(y, x), this);
			}
		}

		yield return null;

		GetSurfaceLevels();
		GetLowLevels();
		AddRegionMaps();
		SetSpawnPoint();

		progress += 0.02f;

		yield return null;

		float progressStep = 1.0f / 32;
		// Slice size, e.g. ceil(10240 / 16) = 640 chunks, so slice p covers indices 640p to 640p +
		// 639.
		int piece = Mathf.CeilToInt((float) chunks.Length / parallelism);
		// This runs the same passes as Generate one after another on the main thread, yielding
		// between passes.
		for (int p = 0; p < parallelism; p++) {
			int aux = p;
			for (int i = piece * aux; i < piece * (aux + 1); i++) {
				chunks[i].GenTerrain();
			}
			progress += progressStep;
		}

		yield return null;

		for (int p = 0; p < parallelism; p++) {
			int aux = p;
			for (int i = piece * aux; i < piece * (aux + 1); i++) {
				chunks[i].GenCoverage();
			}
		}

		yield return null;

		progressStep = 7.0f / 800;
		for (int p = 0; p < parallelism; p++)
		{
			int aux = p;
			for (int i = piece * aux; i < piece * (aux + 1); i++)
			{
				BiomeGeneration.GenerateItemsAndEntities(chunks[i], this);
			}
			progress += progressStep;
		}

		yield return null;

		for (int p = 0; p < parallelism; p++)
		{
			int aux = p;
			for (int i = piece * aux; i < piece * (aux + 1); i++)
			{
				BiomeGeneration.ClearItems(chunks[i], this);
			}
			progress += progressStep;
		}

		yield return null;

		SpawnWater(1000, surfaceLevel - 50, 300);
		yield return null;

		Save();

		finished = true;
		this.manager.message.text = LanguageManager.Instance.GetString("ui.GeneratedRegion");
		this.manager.progressBar.Finish();
	}

	/// <summary>
	/// Chains the passes as task continuations. Each stage starts only after Task.WhenAll of the
	/// previous stage, and the tasks array is refilled for each stage. The final step runs on the
	/// main thread through the dispatcher set up here, because it touches the text, the progress
	/// bar and a Texture2D.
	/// </summary>
	public void Generate() {
		Dispatcher.Initialize();
		Task.Run(() => {
			chunks = new ChunkB[cWidth * cHeight];
			for (int y = 0; y < cWidth; y++) {
				for (int x = 0; x < cHeight; x++) {
					chunks[CalculateChunkIndex(y, x)] = new ChunkB(new ChunkID(y, x), this);
				}
			}

			GetSurfaceLevels();
			GetLowLevels();
			AddRegionMaps();
			SetSpawnPoint();

			progress += 0.02f;
		}).ContinueWith(terrain => {
			Task[] tasks = new Task[parallelism];
			// 0.5 of the total progress is spread over the 16 terrain tasks, 0.03125 each.
			float progressStep = 0.5f / tasks.Length;
			int piece = Mathf.CeilToInt((float) chunks.Length / tasks.Length);
			for (int p = 0; p < tasks.Length; p++) {
				// A C# for-loop variable is shared by every iteration, so each lambda needs its
				// own copy to keep its slice index.
				int idx = p;
				tasks[idx] = Task.Run(() => {
					for (int i = piece * idx; i < piece * (idx + 1); i++) {
						chunks[i].GenTerrain();
					}
					progress += progressStep;
				});
			}

			// Coverage runs only after every terrain slice has finished.
			Task.WhenAll(tasks).ContinueWith(coverage => {
				for (int p = 0; p < tasks.Length; p++) {
					int idx = p;
					tasks[idx] = Task.Run(() => {
						for (int i = piece * idx; i < piece * (idx + 1); i++) {
							chunks[i].GenCoverage();
						}
					});
				}

				Task.WhenAll(tasks).ContinueWith(items => {
					// 0.14 / 16 per task, reused by both the item pass and the clearing pass.
					progressStep = 0.14f / tasks.Length;
					for (int p = 0; p < tasks.Length; p++) {
						int idx = p;
						tasks[idx] = Task.Run(() => {
							for (int i = piece * idx; i < piece * (idx + 1); i++) {
								BiomeGeneration.GenerateItemsAndEntities(chunks[i], this);
							}

							progress += progressStep;
						});
					}

					Task.WhenAll(tasks).ContinueWith(clearItems => {
						for (int p = 0; p < tasks.Length; p++) {
							int idx = p;
							tasks[idx] = Task.Run(() => {
								for (int i = piece * idx; i < piece * (idx + 1); i++) {
									BiomeGeneration.ClearItems(chunks[i], this);
								}

								progress += progressStep;
							});
						}

						// Water and saving run on a worker thread after clearing; only the
						// finishing step returns to the main thread.
						Task.WhenAll(tasks).ContinueWith(waterAndSave => {
							SpawnWater(1000, surfaceLevel - 50, 300);
							Save();
						}).ContinueInMainThreadWith(finish => {
							// The preview texture is built only in debug builds, and its errors
							// are logged so finished is still set.
							if (Debug.isDebugBuild) {
								try {
									MakeTexture();
								}
								catch (Exception ex) {
									Debug.LogError(ex.Message);
								}
							}

							finished = true;
							this.manager.message.text = LanguageManager.Instance.GetString("ui.GeneratedRegion");
							this.manager.progressBar.Finish();
						});
					});
				});
			});
		});
	}

	//Pega o nivel de altura de bioma de superficie no ponto x
	private void SetSpawnPoint()
	{
		// The spawn point is the middle column, raised to the higher of its two layers and rounded
		// up; with width 4096 that is x = 2048.
		int x = width / 2;
		int y = Mathf.CeilToInt(GetSurfaceWithLowLayer(x));
		spawnPos = new Vector2i(x, y);
	}

	//Pega os mapas da lista de mapas das regiões, e adiciona mapas aleatoriamente
	//do banco de mapas que pode se repetir no mesmo cenário de bioma.
	private void AddRegionMaps()
	{
		try {
			// Maps are tried in list order, and each one draws from rnd, so the order of maps
			// changes every later random result.
			foreach (var map in maps) {

				//Se o gerador de numero randomico tiver como resultado um valor menor
				//do que o acerto do mapa, ele adiciona o mapa
				if (rnd.NextDouble() < map.chance) {
					// A fixed count when minQtd equals maxQtd; otherwise maxQtd + 1 is passed as
					// the upper bound to RandomRange.
					int qtd = map.minQtd == map.maxQtd ? map.minQtd : Utils.RandomRange(map.minQtd, map.maxQtd + 1, rnd);
					for (int j = 0; j < qtd; j++) {
						string name = map.mapNames.Count > 1
							? map.mapNames[Utils.RandomRange(0, map.mapNames.Count, rnd)]
							: map.mapNames[0];

						// Loads and caches the map header. A missing file throws
						// FileNotFoundException, which the outer catch logs, so every later map
						// and copy is skipped.
						GetMap(name);

						int x = 0;
						// Center offsets x from width / 2, Left takes it as an absolute column,
						// Right measures it back from the right edge; e.g. width 4096, Right, minX
						// = maxX = 100 gives x = 3996.
						switch (map.pivotX) {
							case RegionMap.Pivot.Center:
								x = width / 2 + (map.minX == map.maxX
									      ? map.minX
									      : Utils.RandomRange(map.minX, map.maxX, rnd));
								break;
							case RegionMap.Pivot.Left:
								x = map.minX == map.maxX ? map.minX : Utils.RandomRange(map.minX, map.maxX, rnd);
								break;
							case RegionMap.Pivot.Right:
								x = width - (map.minX == map.maxX
									     ? map.minX
									     : Utils.RandomRange(map.minX, map.maxX, rnd));
								break;
						}

						int y = 0;

						// The biome restriction is tested 20 blocks above surfaceLevel, whatever
						// the map type.
						BiomeID biome = GetBiome(x, surfaceLevel + 20);
						if (map.biomeRestriction == BiomeID.None || map.biomeRestriction == biome) {
							if (map.type == RegionMap.MapType.Surface) {
								if (map.forceHeight) {
									y = map.height;
								}
								else {
									y = Mathf.CeilToInt(GetSurfaceWithLowLayer(x));
								}
							}
							else {
								// Non-surface maps take y from the minY..maxY range instead of the
								// terrain height.
								y = map.minY == map.maxY
									? map.minY
									: Utils.RandomRange(map.minY, map.maxY, rnd);
							}

							MapLocation m = new MapLocation(name, new Vector2i(x, y));
							bool add = true;

							// Only copies that were already accepted are checked; the first
							// intersection rejects this copy unless ignoreIntersection is set.
							if (!map.ignoreIntersection) {
								foreach (var m2 in regionMaps) {
									if (m.CheckIntersection(m2, this)) {
										add = false;
										break;
									}
								}
							}

							if (add) {
								regionMaps.Add(m);
							}
						}
					}
				}
			}
		}
		catch (Exception ex) {
			Debug.LogError(ex.ToString());
		}

		try {
			// Runs after every location is chosen; an exception in one GetMap stops the maps after
			// it.
			for (int i = 0; i < regionMaps.Count; i++) {
				regionMaps[i].GetMap(this);
			}
		}
		catch (Exception ex) {
			Debug.LogError(ex.ToString());
		}
	}

	/// <summary>
	/// Returns the cached header if the name is already loaded; otherwise it searches the Maps
	/// folder for name + ".roam" and caches the header under the file name up to its first dot.
	/// Header layout read here: a ushort, a type byte, then min x, min y, max x and max y as Int32.
	/// </summary>
	private MapInfo GetMap(string name) {
		if (loadedMaps.TryGetValue(name, out MapInfo map)) {
			return map;
		}

		if (Directory.Exists(streamingDataPath + "/Maps")) {
			FileInfo[] files = new DirectoryInfo(streamingDataPath + "/Maps").GetFiles(name + ".roam");
			if (files.Length > 0) {
				MapInfo m = new MapInfo {
					name = files[0].Name.Substring(0, files[0].Name.IndexOf('.')),
					path = files[0].FullName,
				};

				using (FileStream file = File.Open(m.path, FileMode.OpenOrCreate, FileAccess.Read)) {
					using (BinaryReader stream = new BinaryReader(file)) {
						stream.ReadUInt16(); //map width
						m.type = (Map.MapType) stream.ReadByte();
						m.minBounds.x = stream.ReadInt32();
						m.minBounds.y = stream.ReadInt32();
						m.maxBounds.x = stream.ReadInt32();
						m.maxBounds.y = stream.ReadInt32();
					}
				}

				loadedMaps.Add(m.name, m);

				return m;
			}
		}

		throw new FileNotFoundException("Can't find the map: " + name + ".roam");
	}

	/// <summary>
	/// Reads the header of every .roam file into loadedMaps. Dictionary.Add throws on a duplicate
	/// key, so two files whose names match up to the first dot (such as a.roam and a.b.roam), or a
	/// map already cached, stop the loop.
	/// </summary>
	private void LoadAllMaps() {
		if (!Directory.Exists(streamingDataPath + "/Maps")) {
			return;
		}

		FileInfo[] files = new DirectoryInfo(streamingDataPath + "/Maps").GetFiles("*.roam");
		for (int i = 0; i < files.Length; i++) {
			MapInfo m = new MapInfo
			{
				name = files[i].Name.Substring(0, files[i].Name.IndexOf('.')),
				path = files[i].FullName,
			};

			using (FileStream file = File.Open(m.path, FileMode.OpenOrCreate, FileAccess.Read))
			{
				using (BinaryReader stream = new BinaryReader(file))
				{
					stream.ReadUInt16(); //map width
					m.type = (Map.MapType) stream.ReadByte();
					m.minBounds.x = stream.ReadInt32();
					m.minBounds.y = stream.ReadInt32();
					m.maxBounds.x = stream.ReadInt32();
					m.maxBounds.y = stream.ReadInt32();
				}
			}

			loadedMaps.Add(m.name, m);
		}
	}
	#endregion

	#region Save
	/// <summary>
	/// The first placed map, in regionMaps order, whose bounds contain coord and which has block
	/// data there wins.
	/// </summary>
	public bool TryGetMapData(Vector2i coord, out MapBlockData data) {
		data = default;

		for (int i = 0; i < regionMaps.Count; i++) {
			if (!regionMaps[i].IsInsideBounds(coord, this)) continue;
			if (regionMaps[i].TryGetMapBlockData(coord, out data, this)) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Same search as the overload above, but also returns the map location that held the data, or
	/// null when none does.
	/// </summary>
	public bool TryGetMapData(Vector2i coord, out MapBlockData data, out MapLocation mapLocation) {
		data = default; mapLocation = null;
		for (int i = 0; i < regionMaps.Count; i++) {
			if (!regionMaps[i].IsInsideBounds(coord, this)) continue;
			if (regionMaps[i].TryGetMapBlockData(coord, out data, this)) {
				mapLocation = regionMaps[i];
				return true;
			}
		}
		return false;
	}

	//Salva o arquivo da região em Saves+/Regions/name.rf
	private void Save()
	{
		try {
			// The first character of regionName is dropped for the file name; the same name is
			// used by MakeTexture.
			var name = regionName.Substring(1);

			Directory.CreateDirectory(LevelPrefs.SavePath + saveName + "/Regions");

			using (FileStream file = new FileStream(LevelPrefs.SavePath + saveName + "/Regions/" + name + ".rf", FileMode.Create))
			{
				using (BinaryWriter stream = new BinaryWriter(file)) {
					// Header and lists come first and must fit in the first 16384 bytes, where the
					// chunk table begins.
					stream.Write(6); //revision

					stream.Write(name); //name
					stream.Write(seed); //seed
					stream.Write(allowCity);
					stream.Write(gravity); //gravity
					stream.Write(width); //width
					stream.Write(height); //height
					stream.Write(surfaceLevel); //surface level
					stream.Write(spawnPos.x); //spawn
					stream.Write(spawnPos.y);
					stream.Write((byte) biomeDefault); //default backgroundWall

					//cena de biomas de superficie
					stream.Write(surfaceBiomes.Count); //surface biomes
					for (int i = 0; i < surfaceBiomes.Count; i++) {
						surfaceBiomes[i].SaveToStream(stream);
					}

					stream.Write(startPositions.Count);
					for (int i = 0; i < startPositions.Count; i++) {
						stream.Write(startPositions[i].ID);
						stream.Write(startPositions[i].x);
						stream.Write(startPositions[i].y);
					}

					stream.Write(triggersData.Count);
					for (int i = 0; i < triggersData.Count; i++) {
						stream.Write(triggersData[i].onlyPlayer);
						stream.Write(triggersData[i].constant);
						stream.Write(triggersData[i].position.x);
						stream.Write(triggersData[i].position.y);
						stream.Write(triggersData[i].size.x);
						stream.Write(triggersData[i].size.y);
						
						triggersData[i].activationCondition.SaveToStream(stream);
						triggersData[i].actions.SaveToStream(stream);
					}

					stream.Write(checkpointsData.Count);
					for (int i = 0; i < checkpointsData.Count; i++) {
						stream.Write(checkpointsData[i].id);
						stream.Write(checkpointsData[i].position.x);
						stream.Write(checkpointsData[i].position.y);
						stream.Write(checkpointsData[i].reset);
						
						checkpointsData[i].actions.SaveToStream(stream);
						
						stream.Write(checkpointsData[i].root.x);
						stream.Write(checkpointsData[i].root.y);
					}

					stream.Write(camCollidersData.Count);
					for (int i = 0; i < camCollidersData.Count; i++) {
						stream.Write(camCollidersData[i].position.x);
						stream.Write(camCollidersData[i].position.y);
						stream.Write(camCollidersData[i].size.x);
						stream.Write(camCollidersData[i].size.y);
						
						stream.Write(camCollidersData[i].root.x);
						stream.Write(camCollidersData[i].root.y);
					}
					
					stream.Write(events.Count);
					for (int i = 0; i < events.Count; i++) {
						events[i].SaveToStream(stream);
					}

					// Saving accounts for 0.2 of the progress, shared equally by all chunks.
					float incrementProgress = 0.2f / chunks.Length;
					for (int c = 0; c < chunks.Length; c++) {
						chunks[c].Compact(ref buffer);

						ChunkID cid = chunks[c].chunkId;
						// Each chunk owns a fixed 1536-byte slot at 16384 + (y × cWidth + x) ×
						// 1536. A slot holds an 8-byte next offset, a 4-byte int and up to 1524
						// data bytes (8 + 4 + 1524 = 1536).
						stream.BaseStream.Position = 16384 + (cid.y * cWidth * 1536 + cid.x * 1536);

						// Overflow slots come after the whole table; with 128 × 80 chunks the
						// first one is at 16384 + 10240 × 1536 = 15745024. Example: a 2000-byte
						// chunk writes offset, 2000 and 1524 bytes in its own slot, then -1, 1 and
						// the other 476 bytes in one overflow slot.
						if (buffer.Length > 1524) {
							//Não cabe em um bloco de 1524 bytes

							//Calcula o novo offset
							long offset = 16384 + cHeight * cWidth * 1536 + overflowCount * 1536;
							//Escreve o novo offset
							stream.Write(offset);
							//Mostar o tamanho total de informação
							stream.Write(buffer.Length);
							//Escreve 1524 bytes
							stream.Write(buffer, 0, 1524);
							//Incrementa o contador de blocos de overflow
							overflowCount++;

							//Calcula o que sobrou para escrever
							int left = buffer.Length - 1524;

							//Vai até o novo offset calculado
							stream.BaseStream.Position = offset;

							// More than 3048 bytes needs a third slot. After the second slot is
							// written, the stream sits exactly at the next overflow offset, so the
							// third slot follows it directly, ending with -1.
							if (left > 1524) {
								//Mais que dois blocos seria problematico, o certo seria tratar para suportar varios blocos de overflow, mas acho improvavel
								//que um chunk chegue a ter efetivamente mais tamanho que 2048 bytes

								offset = 16384 + cHeight * cWidth * 1536 + overflowCount * 1536;

								stream.Write(offset);
								stream.Write(1);
								stream.Write(buffer, 1524, 1524);

								overflowCount++;
								left -= 1524;

								//Soltar aviso de chunks com erro de tamanho
								if (left > 1524) {
									// Logged when a chunk exceeds three slots' worth of data, 3 ×
									// 1524 = 4572 bytes.
									Debug.LogError("Chunk overflow at region generation. Chunk too big.");
								}

								stream.Write(-1L);
								stream.Write(2);
								stream.Write(buffer, 3048, buffer.Length - 3048);
							}
							else {
								//Escreve o que sobrou
								stream.Write(-1L);
								stream.Write(1);
								stream.Write(buffer, 1524, buffer.Length - 1524);
							}
						}
						else {
							//Escreve no offset mapeado para 0
							stream.Write(-1L);
							stream.Write(buffer.Length);
							stream.Write(buffer, 0, buffer.Length);
						}

						progress += incrementProgress;
					}
				}
			}
		}
		catch (Exception ex) {
			Debug.LogError("Error saving region: " + ex);
		}
	}

	//Gera o preview da região. Só faz em debug, na build só gera a porra do arquivo mesmo
	private void MakeTexture()
	{
		Directory.CreateDirectory(LevelPrefs.SavePath + saveName + "/Textures");
		string path = LevelPrefs.SavePath + saveName + "/Textures/" + regionName.Substring(1) + ".png";

		Texture2D texture = new Texture2D(width, height, TextureFormat.ARGB32, false);
		Color color;
		for (int i = 0; i < chunks.Length; i++) {
			int rootX = chunks[i].chunkId.x * chunkSize, rootY = chunks[i].chunkId.y * chunkSize;

			for (int x = 0; x < chunkSize; x++) {
				for (int y = 0; y < chunkSize; y++) {
					if (rootY + y == surfaceLevel ||
					    rootY + y == surfaceLevel - 500 ||
					    rootY + y == surfaceLevel - 800 ||
					    rootY + y == surfaceLevel - 1000 ||
					    rootY + y == surfaceLevel - 1200 ||
					    rootY + y == surfaceLevel - 1400 ||
					    rootY + y == surfaceLevel - 1600) {
						color = Color.red;
					}
					else if (chunks[i].ores[x, y] > 0) {
						color = (items[(int) chunks[i].ores[x, y]] as Ore).minimapColor;
					}
					else if (chunks[i].coverages[x, y] > 0) {
						color = (items[(int) chunks[i].coverages[x, y]] as Coverage).minimapColor;
					}
					else if (chunks[i].blocks[x, y] > 0) {
						color = (items[(int) chunks[i].blocks[x, y]] as Block).minimapColor;
					}
					else if (chunks[i].backBlocks[x, y] > 0) {
						color = (items[(int) chunks[i].backBlocks[x, y]] as Block).minimapColor * 0.75f;
					}
					else {
						color = new Color32(78, 223, 255, 255);
					}

					if (chunks[i].liquidMass[x, y] > 5) {
						color = Color.blue;
					}

					texture.SetPixel(rootX + x, rootY +y, color);
				}
			}
		}

		texture.Apply();

		byte[] bytes = texture.EncodeToPNG();
		File.WriteAllBytes(path, bytes);
	}
	#endregion

	#region Utils
	//Com as fomulas da programação de espaço de memorai multidimensional para espaço unidimensional
	//informa o index correspondendo um bloco em relação  alargura e altura do mapa na posição [x][y]
	public int CalculateBlockIndex(int x, int y) {
		// Column-major index: each column has height entries, e.g. (1, 0) gives 2560 with the
		// default height; it is unique only while 0 ≤ y < height.
		return y + (x * height);
	}

	//Informa o index correspondendo um chunk em relação a quantidade de chunks na largura do mapa
	//na posição [x][y]
	public int CalculateChunkIndex(int x, int y) {
		// Column-major over chunks: with 80 chunk rows, (1, 0) gives 80.
		return y + (x * cHeight);
	}

	//Informa o bioma naquela posição do mapa, comparando uma posição menos a outra,
	//assim descobrindo em qual bioma ele pertence
	public BiomeID GetBiome(int x, int y) {
		for (int c = 0; c < surfaceBiomes.Count; c++) {
			SurfaceBiome biomes = surfaceBiomes[c];
			int s = BiomeGeneration.BiomeBorderDisplacement(y + biomes.startPos) + biomes.startPos;
			int e = BiomeGeneration.BiomeBorderDisplacement(y + biomes.endPos) + biomes.endPos;

			if (x > s && x < e) {
				return biomes.biomeId;
			}
		}
		return biomeDefault;
	}

	public BiomeID GetBiome(ChunkB chunk, int x, int y) {
		// Turns chunk-local coordinates into global ones: chunk (2, 1), local (3, 4) gives (67,
		// 36).
		return GetBiome(chunk.chunkId.x * chunkSize + x, chunk.chunkId.y * chunkSize + y);
	}

	/// <summary>
	/// Returns the two biomes to blend and a weight from 0 to 1; e.g. startPos 1000,
	/// biomeInterpolation 50, x = 1020 gives weight 0.4 from the previous biome (or the default)
	/// toward this one. Start bands are checked before end bands, and an end band blends toward
	/// biomeDefault. Outside every band it returns None, None, 0.
	/// </summary>
	public NearbyBiome GetNearbyBiome(int x) {
		for (int i = 0; i < surfaceBiomes.Count; i++) {
			SurfaceBiome sb = surfaceBiomes[i];

			if (x > sb.startPos && x < sb.startPos + biomeInterpolation) {
				return new NearbyBiome(sb.previousBiomeId == BiomeID.None ? biomeDefault : sb.previousBiomeId, sb.biomeId, (float) (x - sb.startPos) / biomeInterpolation);
			}
		}
		for (int i = 0; i < surfaceBiomes.Count; i++) {
			SurfaceBiome sb = surfaceBiomes[i];

			if (x > sb.endPos && x< sb.endPos + biomeInterpolation) {
				return new NearbyBiome(sb.biomeId, biomeDefault, (float)(x - sb.endPos) / biomeInterpolation);
			}
		}

		return new NearbyBiome(BiomeID.None, BiomeID.None, 0);
	}
    
    //Utilizado para colocar bloco na array da posição do mapa
    public void Set(int gx, int gy, BlockID block, BlockID backBlock) {
        // No bounds check: the coordinates must lie inside the region. E.g. (70, 5) goes to chunk
        // (2, 0) at local (6, 5).
        int cx = Mathf.FloorToInt(gx / chunkSize), cy = Mathf.FloorToInt(gy / chunkSize);
        ChunkB chunk = chunks[CalculateChunkIndex(cx, cy)];
        int px = gx - chunk.chunkId.x * chunkSize, py = gy - chunk.chunkId.y * chunkSize;
        Set(chunk, px, py, block, backBlock);
    }

    public void Set(int gx, int gy, BlockID block, BlockID backBlock, CoverageID coverage, OreID ore) {
        int cx = Mathf.FloorToInt(gx / chunkSize), cy = Mathf.FloorToInt(gy / chunkSize);
        ChunkB chunk = chunks[CalculateChunkIndex(cx, cy)];
        int px = gx - chunk.chunkId.x * chunkSize, py = gy - chunk.chunkId.y * chunkSize;
        Set(chunk, px, py, block, backBlock, coverage, ore);
    }

    public void Set(int gx, int gy, CoverageID coverage) {
        int cx = Mathf.FloorToInt(gx / chunkSize), cy = Mathf.FloorToInt(gy / chunkSize);
        ChunkB chunk = chunks[CalculateChunkIndex(cx, cy)];
        int px = gx - chunk.chunkId.x * chunkSize, py = gy - chunk.chunkId.y * chunkSize;
        Set(chunk, px, py, coverage);
    }

    public void Set(int gx, int gy, OreID ore) {
        int cx = Mathf.FloorToInt(gx / chunkSize), cy = Mathf.FloorToInt(gy / chunkSize);
        ChunkB chunk = chunks[CalculateChunkIndex(cx, cy)];
        int px = gx - chunk.chunkId.x * chunkSize, py = gy - chunk.chunkId.y * chunkSize;
        Set(chunk, px, py, ore);
    }

    public void Set(int gx, int gy, LiquidID liquid, ushort mass)
    {
	    int cx = Mathf.FloorToInt(gx / chunkSize), cy = Mathf.FloorToInt(gy / chunkSize);
	    ChunkB chunk = chunks[CalculateChunkIndex(cx, cy)];
	    int px = gx - chunk.chunkId.x * chunkSize, py = gy - chunk.chunkId.y * chunkSize;
	    Set(chunk, px, py, liquid, mass);
    }

    /// <summary>
    /// The chunk-local setters write the enum value cast to ushort at (x, y) with no neighbour
    /// lookup, so x and y must be 0..31.
    /// </summary>
    public void Set(ChunkB chunk, int x, int y, BlockID block, BlockID backBlock) {
	    chunk.blocks[x, y] = (ushort) block;
	    chunk.backBlocks[x, y] = (ushort) backBlock;
    }

    public void Set(ChunkB chunk, int x, int y, BlockID block, BlockID backBlock, CoverageID coverage, OreID ore) {
	    chunk.blocks[x, y] = (ushort) block;
	    chunk.backBlocks[x, y] = (ushort) backBlock;
	    chunk.coverages[x, y] = (ushort) coverage;
	    chunk.ores[x, y] = (ushort) ore;
    }

    public void Set(ChunkB chunk, int x, int y, CoverageID coverage) {
	    chunk.coverages[x, y] = (ushort) coverage;
    }

    public void Set(ChunkB chunk, int x, int y, OreID ore) {
	    chunk.ores[x, y] = (ushort) ore;
    }

    public void Set(ChunkB chunk, int x, int y, LiquidID liquid, ushort mass)
    {
	    chunk.liquidType[x, y] = liquid;
	    chunk.liquidMass[x, y] = mass;
    }

    /// <summary>
    /// Global lookup with the same chunk and local split as Set; isBack selects the back layer.
    /// </summary>
    public BlockID GetBlock(int gx, int gy, bool isBack = false) {
	    int cx = Mathf.FloorToInt(gx / chunkSize), cy = Mathf.FloorToInt(gy / chunkSize);
	    ChunkB chunk = chunks[CalculateChunkIndex(cx, cy)];
        int px = gx - chunk.chunkId.x * chunkSize, py = gy - chunk.chunkId.y * chunkSize;

	    if (!isBack) {
		    return (BlockID) chunk.blocks[px, py];
	    }

	    return (BlockID) chunk.backBlocks[px, py];
    }

    /// <summary>
    /// Coordinates outside the chunk are resolved into a neighbour. Float division with FloorToInt
    /// rounds negatives down: x = -1 gives offset -1 and local |-32 - (-1)| = 31, and x = 35 gives
    /// offset 1 and local 3. A neighbour outside the region reads as None.
    /// </summary>
    public BlockID GetBlock(ChunkB chunk, int x, int y, bool isBack = false) {
        if (x >= 0 && x < chunkSize && y >= 0 && y < chunkSize) {
	        if (!isBack) {
		        return (BlockID) chunk.blocks[x, y];
	        }

	        return (BlockID) chunk.backBlocks[x, y];
        }

        int chunkOffsetX = Mathf.FloorToInt(x / (float) chunkSize);
        int chunkOffsetY = Mathf.FloorToInt(y / (float) chunkSize);
        x = Mathf.Abs((chunkOffsetX * chunkSize) - x);
        y = Mathf.Abs((chunkOffsetY * chunkSize) - y);

        chunkOffsetX = chunk.chunkId.x + chunkOffsetX;
        chunkOffsetY = chunk.chunkId.y + chunkOffsetY;

        if (chunkOffsetX < 0 || chunkOffsetX >= cWidth || chunkOffsetY < 0 || chunkOffsetY >= cHeight) {
	        return BlockID.None;
        }

        chunk = chunks[CalculateChunkIndex(chunkOffsetX, chunkOffsetY)];

        if (chunk == null) {
	        return BlockID.None;
        }

        if (!isBack) {
	        return (BlockID) chunk.blocks[x, y];
        }

        return (BlockID) chunk.backBlocks[x, y];
    }

    /// <summary>
    /// Uses shifts instead of float division; an arithmetic right shift also floors negatives (-1
    /// &gt;&gt; 5 = -1), giving the same neighbour and local cell as GetBlock. GetChunk returns
    /// null outside the region, which reads as false.
    /// </summary>
    public bool GetBuilding(ChunkB chunk, int x, int y) {
        if (x >= 0 && x < chunkSize && y >= 0 && y < chunkSize) {
	        return chunk.GetBuilding(x, y);
        }

        int chunkOffsetX = x >> chunkPow;
        int chunkOffsetY = y >> chunkPow;
        x = Mathf.Abs((chunkOffsetX << chunkPow) - x);
        y = Mathf.Abs((chunkOffsetY << chunkPow) - y);

        chunkOffsetX = chunk.chunkId.x + chunkOffsetX;
        chunkOffsetY = chunk.chunkId.y + chunkOffsetY;

        chunk = GetChunk(chunkOffsetX, chunkOffsetY);

        if (chunk == null) {
	        return false;
        }

        return chunk.GetBuilding(x, y);
    }

    /// <summary>
    /// Returns null for chunk coordinates outside the grid instead of throwing.
    /// </summary>
    public ChunkB GetChunk(int x, int y) {
        if (x < 0 || x >= cWidth || y < 0 || y >= cHeight) {
            return null;
        }
        return chunks[CalculateChunkIndex(x, y)];
    }

    /// <summary>
    /// Global read with no bounds check; it packs the type and mass of one cell.
    /// </summary>
    public LiquidBlock GetLiquid(int gx, int gy) {
        int cx = Mathf.FloorToInt(gx / chunkSize), cy = Mathf.FloorToInt(gy / chunkSize);
        ChunkB chunk = chunks[CalculateChunkIndex(cx, cy)];
        int px = gx - chunk.chunkId.x * chunkSize, py = gy - chunk.chunkId.y * chunkSize;
        return new LiquidBlock(chunk.liquidType[px, py], chunk.liquidMass[px, py]);
    }

    /// <summary>
    /// Same neighbour resolution as GetBlock; outside the region it returns default(LiquidBlock).
    /// </summary>
    public LiquidBlock GetLiquid(ChunkB chunk, int x, int y) {
        if (x < 0 || x >= chunkSize || y < 0 || y >= chunkSize) {
            int chunkOffsetX = Mathf.FloorToInt(x / (float) chunkSize);
            int chunkOffsetY = Mathf.FloorToInt(y / (float) chunkSize);
            x = Mathf.Abs((chunkOffsetX * chunkSize) - x);
            y = Mathf.Abs((chunkOffsetY * chunkSize) - y);

            chunkOffsetX = chunk.chunkId.x + chunkOffsetX;
            chunkOffsetY = chunk.chunkId.y + chunkOffsetY;
            if (chunkOffsetX < 0 || chunkOffsetX >= cWidth || chunkOffsetY < 0 || chunkOffsetY >= cHeight) {
                return default(LiquidBlock);
            }

            chunk = chunks[CalculateChunkIndex(chunkOffsetX, chunkOffsetY)];
        }

        if (chunk != null) {
            return new LiquidBlock(chunk.liquidType[x, y], chunk.liquidMass[x, y]);
        }

        return default(LiquidBlock);
    }

    /// <summary>
    /// Moves flow units of liquid from a cell in fromChunk to a target cell that may lie in a
    /// neighbouring chunk. The change always goes into newLiquidMass, and also into liquidMass when
    /// changeMassDirectly is set. An empty target takes the source's liquid type, and a source
    /// whose new mass reaches zero or less loses its type. A target outside the region moves
    /// nothing.
    /// </summary>
    public void FlowLiquidMass(ChunkB fromChunk, int toX, int toY, int fromX, int fromY, ushort flow, bool changeMassDirectly = false) {
        ChunkB chunk = fromChunk;
        if (toX < 0 || toX >= chunkSize || toY < 0 || toY >= chunkSize) {
            int chunkOffsetX = Mathf.FloorToInt(toX / (float) chunkSize);
            int chunkOffsetY = Mathf.FloorToInt(toY / (float) chunkSize);
            toX = Mathf.Abs((chunkOffsetX * chunkSize) - toX);
            toY = Mathf.Abs((chunkOffsetY * chunkSize) - toY);

            chunkOffsetX = chunk.chunkId.x + chunkOffsetX;
            chunkOffsetY = chunk.chunkId.y + chunkOffsetY;
            if (chunkOffsetX < 0 || chunkOffsetX >= cWidth || chunkOffsetY < 0 || chunkOffsetY >= cHeight) {
                return;
            }

            chunk = chunks[CalculateChunkIndex(chunkOffsetX, chunkOffsetY)];
        }

        if (changeMassDirectly) {
            fromChunk.liquidMass[fromX, fromY] -= flow;
            chunk.liquidMass[toX, toY] += flow;
        }

        fromChunk.newLiquidMass[fromX, fromY] -= flow;
        chunk.newLiquidMass[toX, toY] += flow;

        if (chunk.liquidType[toX, toY] == LiquidID.None) {
            chunk.liquidType[toX, toY] = fromChunk.liquidType[fromX, fromY];
        }

        if (fromChunk.newLiquidMass[fromX, fromY] <= 0) {
            fromChunk.liquidType[fromX, fromY] = LiquidID.None;
        }
    }

    /// <summary>
    /// Same neighbour resolution as GetBlock; outside the region it reads as CoverageID.None.
    /// </summary>
    public CoverageID GetCoverage(ChunkB chunk, int x, int y) {
        if (x >= 0 && x < chunkSize && y >= 0 && y < chunkSize) {
	        return (CoverageID) chunk.coverages[x, y];
        }

        int chunkOffsetX = Mathf.FloorToInt(x / (float) chunkSize);
        int chunkOffsetY = Mathf.FloorToInt(y / (float) chunkSize);
        x = Mathf.Abs((chunkOffsetX * chunkSize) - x);
        y = Mathf.Abs((chunkOffsetY * chunkSize) - y);

        chunkOffsetX = chunk.chunkId.x + chunkOffsetX;
        chunkOffsetY = chunk.chunkId.y + chunkOffsetY;

        if (chunkOffsetX < 0 || chunkOffsetX >= cWidth || chunkOffsetY < 0 || chunkOffsetY >= cHeight) {
	        return CoverageID.None;
        }

        chunk = chunks[CalculateChunkIndex(chunkOffsetX, chunkOffsetY)];

        if (chunk != null) {
	        return (CoverageID) chunk.coverages[x, y];
        }

        return CoverageID.None;
    }

    public BlockItemMarkedB GetRegisteredBlock(ChunkB chunk, int x, int y) {
        if (x >= 0 && x < chunkSize && y >= 0 && y < chunkSize) {
            return chunk.registeredBlocks[x, y];
        }

        int chunkOffsetX = Mathf.FloorToInt(x / (float) chunkSize);
        int chunkOffsetY = Mathf.FloorToInt(y / (float) chunkSize);
        x = Mathf.Abs((chunkOffsetX * chunkSize) - x);
        y = Mathf.Abs((chunkOffsetY * chunkSize) - y);

        chunkOffsetX = chunk.chunkId.x + chunkOffsetX;
        chunkOffsetY = chunk.chunkId.y + chunkOffsetY;
        // Like the getters above, a neighbour outside the region gives an empty marker.
        if (chunkOffsetX < 0 || chunkOffsetX >= cWidth || chunkOffsetY < 0 || chunkOffsetY >= cHeight) {
            return new BlockItemMarkedB();
        }
        chunk = chunks[CalculateChunkIndex(chunkOffsetX, chunkOffsetY)];

        if (chunk != null) {
            return chunk.registeredBlocks[x, y];
        }

        return new BlockItemMarkedB();
    }

    /// <summary>
    /// Same neighbour resolution as the getters; a write that falls outside the region is dropped
    /// silently.
    /// </summary>
    public void SetRegisteredBlock(ChunkB chunk, int x, int y, BlockItemMarkedB marked) {
        if (x >= 0 && x < chunkSize && y >= 0 && y < chunkSize) {
            chunk.registeredBlocks[x, y] = marked;
            return;
        }

        int chunkOffsetX = Mathf.FloorToInt(x / (float) chunkSize);
        int chunkOffsetY = Mathf.FloorToInt(y / (float) chunkSize);
        x = Mathf.Abs((chunkOffsetX * chunkSize) - x);
        y = Mathf.Abs((chunkOffsetY * chunkSize) - y);

        chunkOffsetX = chunk.chunkId.x + chunkOffsetX;
        chunkOffsetY = chunk.chunkId.y + chunkOffsetY;
        if (chunkOffsetX < 0 || chunkOffsetX >= cWidth || chunkOffsetY < 0 || chunkOffsetY >= cHeight) {
            return;
        }
        chunk = chunks[CalculateChunkIndex(chunkOffsetX, chunkOffsetY)];

        if (chunk != null) {
            chunk.registeredBlocks[x, y] = marked;
        }
    }
    
    /// <summary>
    /// Uses a fresh Random from seed, so the spots depend only on the seed and the terrain. Each
    /// spot picks a column inside the beach margins and a height between minY and maxY, finds the
    /// deepest reachable empty cell, and floods up to a level 5 to 20 blocks above it, capped at
    /// the picked height. E.g. y = 900, deepest 850, draw 10 gives level 860. Spots that touch
    /// liquid, hit the step limit, have no empty cell or start inside a placed map are skipped.
    /// </summary>
    public void SpawnWater(int amount, int maxY, int minY) {
	    try {
		    Random r = new Random(seed);
		    for (int i = 0; i < amount; i++) {
			    int x = Utils.RandomRange(underworldBeach, width - underworldBeach, r);
			    int y = Utils.RandomRange(minY, maxY, r);

			    Vector2i deepest = GetDeepestPos(x, y);
			    if (!cancelWaterSpot && deepest.y != Int32.MaxValue && !TryGetMapData(new Vector2i(x, y), out var _)) {
				    int limit = Mathf.Min(y, deepest.y + Utils.RandomRange(5, 20, r));
				    FloodWater(deepest.x, deepest.y, limit);
			    }
		    }
	    }
	    catch (Exception e) {
		    Debug.LogError(e.Message);
	    }
    }

    /// <summary>
    /// Clears the visited set left by GoDeep, so the flood can revisit those cells.
    /// </summary>
    public void FloodWater(int fromX, int fromY, int waterHeight) {
        checkedBlocks.Clear();
        try {
            DoFloodWater(fromX, fromY, waterHeight, 0);
        }
        catch (Exception ex) {
            Debug.LogError(ex.Message);
        }
    }
    /// <summary>
    /// Recursive fill of connected empty cells, spreading left, right and down always, and up only
    /// while below waterHeight. Mass is 90 + 10 per block below the level: a cell at the level gets
    /// 90, and one 5 below gets 140. count is passed by value, so 2000 caps the depth of each
    /// recursion path, not the total cells filled.
    /// </summary>
    private void DoFloodWater(int x, int y, int waterHeight, int count) {
        int hashPos = CalculateBlockIndex(x, y);

        if (x >= 0 && x < width && y >= 0 && y< height && GetBlock(x, y) == BlockID.None && !checkedBlocks.Contains(hashPos)) {
            checkedBlocks.Add(hashPos);
            Set(x, y, LiquidID.Water, (ushort)(90 + (waterHeight - y) * 10));

            count++;
            if (count >= 2000) return;

            DoFloodWater(x - 1, y, waterHeight, count);
            DoFloodWater(x + 1, y, waterHeight, count);
            DoFloodWater(x, y - 1, waterHeight, count);
            if (y < waterHeight) {
                DoFloodWater(x, y + 1, waterHeight, count);
            }
        }
    }

    /// <summary>
    /// Resets the visited set and the cancel flag before each search.
    /// </summary>
    public Vector2i GetDeepestPos(int fromX, int fromY) {
        checkedBlocks.Clear();
        cancelWaterSpot = false;
        return GoDeep(fromX, fromY, fromY, 0);
    }

    /// <summary>
    /// Depth-first search from an empty cell for the lowest y it can reach. (0, Int32.MaxValue)
    /// means nothing was found. Any existing liquid or reaching 2000 steps cancels the whole spot.
    /// initialY only shrinks to 20 above the lowest y seen on a path, which limits how far the
    /// search climbs. Neighbours are tried down, left, right, then up.
    /// </summary>
    private Vector2i GoDeep(int x, int y, int initialY, int count) {
        int hashPos = CalculateBlockIndex(x, y);
        if (cancelWaterSpot || checkedBlocks.Contains(hashPos)) {
            return new Vector2i(0, Int32.MaxValue);
        }

        checkedBlocks.Add(hashPos);
        if (GetLiquid(x, y).id != LiquidID.None) {
            cancelWaterSpot = true;
            return new Vector2i(0, Int32.MaxValue);
        }
        if (GetBlock(x, y) != BlockID.None) {
            return new Vector2i(0, Int32.MaxValue);
        }

        count++;
        initialY = Mathf.Min(initialY, y + 20);

        if (count >= 2000) {
            cancelWaterSpot = true;
            return new Vector2i(0, Int32.MaxValue);
        }

        Vector2i best = MinPos(new Vector2i(x, y),
            y > 0 ? GoDeep(x, y - 1, initialY, count) : new Vector2i(0, Int32.MaxValue),
            x > 0 ? GoDeep(x - 1, y, initialY, count) : new Vector2i(0, Int32.MaxValue),
            x < width - 1 ? GoDeep(x + 1, y, initialY, count) : new Vector2i(0, Int32.MaxValue),
            y < initialY ? GoDeep(x, y + 1, initialY, count) : new Vector2i(0, Int32.MaxValue));

        return best;
    }

    /// <summary>
    /// Keeps the first entry with a strictly smaller y, so ties go to the earlier argument (the
    /// current cell before its neighbours); if every entry is the sentinel, the sentinel is
    /// returned.
    /// </summary>
    private Vector2i MinPos(params Vector2i[] list)
    {
        Vector2i minPos = new Vector2i(0, Int32.MaxValue);
        for (int i = 0; i < list.Length; i++) {
            if (list[i].y < minPos.y) {
                minPos = list[i];
            }
        }
        return minPos;
    }
    #endregion
}
