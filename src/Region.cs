/*
 * Runs one loaded region of a block world as a single scene object that keeps a window of 32 by 32
 * block chunks around a reference transform. It streams those chunks from a region .rf file or
 * from a Map, and answers block, ore, liquid, biome and flag queries in chunk-relative or planet
 * coordinates. Load reads the file header, Init starts a background load task and save task (or
 * map coroutines) and builds the first window, and Refresh moves the window as the reference
 * moves. Chunks pass between shared queues for loading, saving, waiting, clearing and reuse, with
 * every file access locked on regionFile. Update builds queued triggers and checkpoints on the
 * main thread, drains the chunk queues and steps liquids in three phases over three frames.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using U3D.Threading.Tasks;
using UnityEngine;
using UnityEngine.Profiling;

/// <summary>
/// Awake publishes the object through the static instance and OnDestroy clears it. Triggers and
/// checkpoints requested from other threads are queued and only instantiated in Update, because
/// Instantiate and Destroy belong on Unity's main thread.
/// </summary>
public class Region : MonoBehaviour	// Clase creada para manejar el chunk generator en ejecuciĂłn
{
    /// <summary>
    /// True between Awake and OnDestroy of the live object, so other scripts can test it before
    /// using Region.Instance.
    /// </summary>
    public static bool isActive => instance != null;

	/// <summary>
	/// Load overwrites this with the value stored in the region file header.
	/// </summary>
	public bool allowCity = true;

    [HideInInspector]
    public string regionName;

    /// <summary>
    /// Live chunks keyed by Utils.ConvertToKey(chunkX, chunkY). ReloadChunks and FreeToQuit lock
    /// the dictionary while removing or adding; most lookups read it without the lock.
    /// </summary>
    private readonly Dictionary<int, Chunk> chunks = new Dictionary<int, Chunk>();						//lista de chunks que no estĂĄn en el array pool
    /// <summary>
    /// Chunks waiting for reuse. ReloadChunks takes from here before instantiating a new prefab,
    /// and AddToChunkPool fills it.
    /// </summary>
    private readonly ThreadSafeQueue<Chunk> chunkPool = new ThreadSafeQueue<Chunk>();					//lista de chunks que ya se encuentran inicializadas y en el array pool
    /// <summary>
    /// Filled by EnqueueLoad; emptied by the background load task when chunks come from the .rf
    /// file, or by the LoadChunkFromMap coroutine when a map is set.
    /// </summary>
    private readonly ThreadSafeQueue<Chunk> chunkLoadQueue = new ThreadSafeQueue<Chunk>();				//lista de chunks a generar
    /// <summary>
    /// Chunks due for writing; the background save task takes one per pass and SaveAll drains
    /// whatever is left on the calling thread.
    /// </summary>
    private readonly ThreadSafeQueue<Chunk> chunkSaveQueue = new ThreadSafeQueue<Chunk>();				//lista de chunks a guardar
    /// <summary>
    /// Chunks that are neither free nor past nextTimeToSave; Update rechecks a few per frame and
    /// moves due ones to the save queue.
    /// </summary>
    private readonly ThreadSafeQueue<Chunk> chunkWaitQueue = new ThreadSafeQueue<Chunk>();				//lista de chunks en espera que se pueden sobreescribir
    /// <summary>
    /// Filled through EnqueueToClear, including by SaveChunk for chunks that were free when
    /// written; Update calls ClearToPool on them on the main thread.
    /// </summary>
    private readonly ThreadSafeQueue<Chunk> chunksToClear = new ThreadSafeQueue<Chunk>();				//lista de chunks a limpiar
    /// <summary>
    /// Requests from any thread through AddTriggerOnMainThread; Update turns each into a trigger
    /// object.
    /// </summary>
    private readonly ThreadSafeQueue<TriggerData> triggersToAdd = new ThreadSafeQueue<TriggerData>();	//lista de triggers a aĂąadir
	/// <summary>
	/// Requests from any thread through AddCheckpointOnMainThread; Update builds the checkpoints
	/// and also appends them to startPositions.
	/// </summary>
	private readonly ThreadSafeQueue<CheckpointData> checkpointsToAdd = new ThreadSafeQueue<CheckpointData>();	//lista de checkpoints a aĂąadir

	public Texture2D waterShadowTex;

    public Material blockMat;					//material de los tiles
    public Material oreMat;						//material de las venas
    public Material coverageMat;				//material de las coberturas

    public Material borderMat;					//material de los bordes

    public Material waterMat;					//material de los liquidos
    public Material blockShadowMat;				//material de las sombras de los bloques
    public Material waterShadowMat;				//material de las sombras de los liquidos

    public Material occlusionMat;				//material de las sombras del siguiente bloque mas cercano (oclusiĂłn fake)

    public Material mapLightMarkMat;			//material de los bloques de luz
    public Material mapLightMat;				//material de las luces

    [HideInInspector]
    public Transform posReference;					//referencia de la posiciĂłn actual del jugador
    /// <summary>
    /// Named spawn points in planet block coordinates. Load fills it from the file and appends one
    /// entry per checkpoint, Update appends runtime checkpoints, and GetWorldStartPosition halves
    /// the values into world units.
    /// </summary>
    private StartPos[] startPositions = new StartPos[0];
    public EventActionGroup[] events = new EventActionGroup[0];
    /// <summary>
    /// Exit marks created by AddExitMark; GetWorldStartPosition falls back to their transforms when
    /// an ID is not a start position.
    /// </summary>
    private List<ExitMark> exitmarks = new List<ExitMark>();
    /// <summary>
    /// Every trigger made by AddTrigger or AddTriggerStay, kept so DoClearMapTriggers can destroy
    /// them together.
    /// </summary>
    private List<Trigger> mapTriggers = new List<Trigger>();
    private List<Checkpoint> checkpoints = new List<Checkpoint>();
    private List<CamCollider> camColliders = new List<CamCollider>();
    /// <summary>
    /// Rectangles that point at map files; TryGetMapBlockData loads the map of a mark whose bounds
    /// hold the coordinate.
    /// </summary>
    public List<MapMark> mapMarks = new List<MapMark>();

    public Chunk chunkPrefab;					//chunk prefab
    public ExitMark exitMarkPrefab;
    public Trigger triggerPrefab;
    public Trigger triggerStayPrefab;
    public Checkpoint checkpointPrefab;
	public CamCollider camColliderPrefab;

	[Header("Water Particles")]
    public WaterSpit waterSpitParticles;
    public WaterSpit waterSpitInWater;
    public Bubbles waterBubbles;

    [Header("Lightning")]
    public LightningStrike lightningStrike;
    /// <summary>
    /// Compared with Random.value after each random 6 to 60 second wait in CheckLightning, so 0
    /// never strikes and 0.25 strikes on about a quarter of the waits.
    /// </summary>
    public float lightningSpawnChance;

    [Header("Region Values")]
    public float gravity;							//gravedad de la region

    /// <summary>
    /// Region size in blocks. Each block is half a world unit, so the region spans width * 0.5
    /// world units and GetChunkBlock and GetPlanetPosition clamp world x to width * 0.5 - 0.25.
    /// </summary>
    public int width;							//ancho de bloques a generar
    public int height;							//alto de bloques a generar
    /// <summary>
    /// Planet y of the surface; CheckLightning strikes only while the player's y is above
    /// surfaceLevel - 25.
    /// </summary>
    public int surfaceLevel;                    //altura del terreno de la superficie del planeta

    private bool gridVisible = false;
    public bool GridVisible => gridVisible;

    /// <summary>
    /// Set in Init by integer division of width and height by 32, so a width that is not a multiple
    /// of 32 is rounded down. cWidth is also the row stride of the chunk table in the .rf file.
    /// </summary>
    public int cWidth;							//ancho de chunks a generar
    public int cHeight;							//alto de chunks a generar

    /// <summary>
    /// Read by Load from the header and passed to Random.InitState in Init.
    /// </summary>
    private int seed;							//semilla de generaciĂłn
    /// <summary>
    /// Layer indices resolved by name in Awake; LayerMask.NameToLayer returns -1 for a name the
    /// project does not define.
    /// </summary>
    private int terrainLayer;
    public int TerrainLayer => terrainLayer;
    private int downPassthroughLayer;
    public int DownPassthroughLayer => downPassthroughLayer;
    private int waterLayer;
    public int WaterLayer => waterLayer;
    private int overlayLayer;
    public int OverlayLayer => overlayLayer;
    private int ambientLightLayer;
    public int AmbientLightLayer => ambientLightLayer;

    [HideInInspector]
    public Vector2i spawnPos;                   //Coordenadas planetarias del punto de spawn
	[HideInInspector]
    public AmbientBackground currentAmbient;    //Ambiente del fondo

    /// <summary>
    /// The running CheckLightning coroutine, kept so ActivateLightning can stop it when the weather
    /// turns sunny.
    /// </summary>
    private IEnumerator checkLightning;
    /// <summary>
    /// Loop condition of both background tasks. Init sets it and OnDestroy clears it; each task
    /// notices on its next pass, which can be up to a one-second sleep away.
    /// </summary>
    public bool activeThreads = false;			//indica si el motor de guardado y generaciĂłn se encuentran en ejecuciĂłn
    /// <summary>
    /// Raised while SaveFiles flushes; another caller of SaveFiles sleeps in 100 ms steps until it
    /// drops.
    /// </summary>
    private bool savingInFile = false;
    public bool SavingInFile => savingInFile;

    private string path;						//ruta del archivo .rf
    /// <summary>
    /// Holds the compacted bytes of the chunk being written. SaveChunk fills it and WriteOverflow
    /// writes slices of it, both while regionFile is locked.
    /// </summary>
    [HideInInspector]
    public byte[] buffer;						//array de bytes para algunos manejos
    /// <summary>
    /// Opened by Load for reading and writing and closed in OnDestroy; the stream object itself is
    /// the lock taken around every file access.
    /// </summary>
    private FileStream regionFile;				//Archivo .rf de datos
    /// <summary>
    /// Created on first use over regionFile. Reader and Writer share the stream's Position, which
    /// is why each file routine sets Position right before reading or writing.
    /// </summary>
    private BinaryReader Reader
    {
        get { if (reader == null) reader = new BinaryReader(regionFile); return reader; }
    }
    private BinaryReader reader;
    private BinaryWriter Writer
    {
        get { if (writer == null) writer = new BinaryWriter(regionFile); return writer; }
    }
    private BinaryWriter writer;

    public LightTransitions lightTransitions;	//cosntantes de las transiciones de la luz entre los bloques
    /// <summary>
    /// Raised by ClearMapTriggers from any thread; Update sees it and performs the Destroy calls on
    /// the main thread.
    /// </summary>
    private bool clearMapTriggers;

    /// <summary>
    /// Set when the region is built from a map file instead of the .rf stream. Many methods branch
    /// on it, and TryGetMapBlockData can reload it with a different map.
    /// </summary>
    [System.NonSerialized]
    public Map map;

    /// <summary>
    /// Chunk under posReference at the last Refresh; the loaded window is centred on it.
    /// </summary>
    private ChunkID lastChunk;
    /// <summary>
    /// World position of lastChunk's transform; GetChunkBlock measures world offsets from it to
    /// turn world coordinates into chunk indices.
    /// </summary>
    private Vector2 lastChunkPos;
    /// <summary>
    /// Half-size of the window in chunks, which spans lastChunk.x - xDif to lastChunk.x + xDif.
    /// Init sets it; in the map editor Update recomputes it every frame from the camera.
    /// </summary>
    private int xDif;
    private int yDif;
    /// <summary>
    /// Round-robin position in chunks for grass spreading in Refresh.
    /// </summary>
    private int chunkIndex;
    /// <summary>
    /// TimeManager time of the last chunk that actually spread grass.
    /// </summary>
    private double spreadGrassTimer;

    public BiomeID biomeDefault;
    public List<SurfaceBiome> surfaceBiomes;
    /// <summary>
    /// Width in blocks of the blend zones after a biome's start and after its end, used by
    /// GetNearbyBiome and NearBiomeShift.
    /// </summary>
    public int biomeInterpolation;

    /// <summary>
    /// Counts 1, 2, 3 across frames so Update runs one liquid phase per frame, then goes back to 0.
    /// </summary>
    private int updateCounter;

    /// <summary>
    /// The loaded map's name, or # followed by regionName when no map is set.
    /// </summary>
    public string RegionID
	{
		get
		{
            if (map == null)
            {
                return "#" + regionName;
            }
            else
            {
                return map.name;
            }
		}
	}

	/// <summary>
	/// Number of chunks queued for writing; chunks in the wait queue are not counted.
	/// </summary>
	public int SaveCount()
    {
        return chunkSaveQueue.Count;
    }

    /// <summary>
    /// Can be called from a background task; the trigger is built in the next Update.
    /// </summary>
    public void AddTriggerOnMainThread(TriggerData triggerData)
    {
        triggersToAdd.Enqueue(triggerData);
    }

    /// <summary>
    /// Instantiates a one-shot trigger and records it for DoClearMapTriggers; like any Instantiate
    /// it must run on the main thread.
    /// </summary>
    public Trigger AddTrigger()
    {
        Trigger temp = Instantiate(triggerPrefab);
        mapTriggers.Add(temp);
        return temp;
    }

    public Trigger AddTriggerStay()
    {
        Trigger temp = Instantiate(triggerStayPrefab);
        mapTriggers.Add(temp);
        return temp;
    }

    /// <summary>
    /// Only raises a flag; the triggers stay alive until the next Update runs DoClearMapTriggers.
    /// </summary>
    public void ClearMapTriggers()
    {
        clearMapTriggers = true;
    }

    /// <summary>
    /// The flag is reset first, then objects are destroyed from the end. Destroy takes effect at
    /// the end of the frame, so the list is emptied right after.
    /// </summary>
    private void DoClearMapTriggers()
    {
        clearMapTriggers = false;
        for (int i = mapTriggers.Count - 1; i >= 0; i--)
        {
            Destroy(mapTriggers[i].gameObject);
        }
        mapTriggers.Clear();
    }

    /// <summary>
    /// Can be called from any thread; Update creates the checkpoint and appends its start position.
    /// </summary>
    public void AddCheckpointOnMainThread(CheckpointData checkpointData)
    {
        checkpointsToAdd.Enqueue(checkpointData);
    }

    /// <summary>
    /// Instantiates a checkpoint and records it so ClearCheckpoints and GetCheckpoint can find it.
    /// </summary>
    public Checkpoint AddCheckpoint()
    {
        Checkpoint temp = Instantiate(checkpointPrefab);
        checkpoints.Add(temp);
        return temp;
    }
    /// <summary>
    /// Destroys every checkpoint object; the start positions Load or Update appended for them stay
    /// in startPositions.
    /// </summary>
    public void ClearCheckpoints()
    {
        for (int i = checkpoints.Count - 1; i >= 0; i--)
        {
            Destroy(checkpoints[i].gameObject);
        }
        checkpoints.Clear();
    }
    /// <summary>
    /// Linear search by ID; the first match wins and null means no checkpoint has that ID.
    /// </summary>
    public Checkpoint GetCheckpoint(string id)
    {
        for (int i = 0; i < checkpoints.Count; i++)
        {
            if (checkpoints[i].ID == id)
            {
                return checkpoints[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Instantiates a camera collider and records it so ClearCamColliders can destroy it.
    /// </summary>
    public CamCollider AddCamCollider()
    {
		CamCollider temp = Instantiate(camColliderPrefab);
		camColliders.Add(temp);
		return temp;
	}

	public void ClearCamColliders()
    {
        for (int i = camColliders.Count - 1; i >= 0; i--)
        {
            Destroy(camColliders[i].gameObject);
        }
        camColliders.Clear();
    }

    /// <summary>
    /// Replaces the array reference; checkpoint additions in Update later grow whatever array is
    /// set here.
    /// </summary>
    public void SetStartPositions(StartPos[] positions)
    {
        startPositions = positions;
    }

    /// <summary>
    /// Places the mark at (pos + map.origin) * 0.5 world units, so map must be set. Example: pos
    /// (10, 6) with origin (4, 0) lands at (7, 3).
    /// </summary>
    public void AddExitMark(ExitPos pos)
    {
        ExitMark temp = Instantiate(exitMarkPrefab, new Vector3((pos.x + map.origin.x) * 0.5f, (pos.y + map.origin.y) * 0.5f, 0), Quaternion.identity);
        temp.ID = pos.ID;
        temp.scene = pos.scene;
        temp.startID = pos.startID;
        temp.openCondition = pos.openCondition;
        exitmarks.Add(temp);
    }

    /// <summary>
    /// Empties the list and then adds one mark per position in order; mark objects already in the
    /// scene are not destroyed here.
    /// </summary>
    public void SetExitMarks(ExitPos[] positions)
    {
        exitmarks.Clear();
        for (int i = 0; i < positions.Length; i++)
        {
            AddExitMark(positions[i]);
        }
    }

    /// <summary>
    /// Empties the list only; the mark objects remain in the scene.
    /// </summary>
    public void ClearExitMarks()
    {
        exitmarks.Clear();
    }

    /// <summary>
    /// Converts chunk-local to planet coordinates as chunkId * 32 + local, so chunk (2, 1) with
    /// local (5, 7) becomes (69, 39).
    /// </summary>
    public bool TryGetMapBlockData(Chunk chunk, int x, int y, MapMark mapMark, out MapBlockData data)
	{
        return TryGetMapBlockData(new Vector2i(chunk.ChunkId.x * 32 + x, chunk.ChunkId.y * 32 + y), mapMark, out data);
    }

    /// <summary>
    /// Answers only when the coordinate lies inside this mark. If the loaded map already has the
    /// mark's name it is queried directly; otherwise the shared map is loaded from the mark's path,
    /// replacing whatever map was there, and then queried. Every miss sets data to default and
    /// returns false.
    /// </summary>
    public bool TryGetMapBlockData(Vector2i coord, MapMark mapMark, out MapBlockData data)
    {
        if (mapMark.IsInsideBounds(coord))
        {
            if (map != null && map.name == mapMark.name)
            {
                if (map.TryGetMapBlockData(coord, out data))
                {
                    return true;
                }
            }
            else
            {
                // The first lookup creates the Map object; later lookups reload it in place.
                if (map == null)
                {
                    map = new Map();
                }
                map.Load(mapMark.path, mapMark.location);
                if (map.TryGetMapBlockData(coord, out data))
                {
                    return true;
                }
            }
        }
        data = default;
        return false;
    }

    /// <summary>
    /// Converts chunk-local to planet coordinates as chunkId * 32 + local before searching all
    /// marks.
    /// </summary>
    public bool TryGetMapBlockData(Chunk chunk, int x, int y, out MapBlockData data)
    {
        return TryGetMapBlockData(new Vector2i(chunk.ChunkId.x * 32 + x, chunk.ChunkId.y * 32 + y), out data);
     }

    /// <summary>
    /// Tries every mark whose bounds hold the coordinate, in list order. A mark whose map has no
    /// data for the point does not end the search, so overlapping marks are all tried before false
    /// is returned.
    /// </summary>
    public bool TryGetMapBlockData(Vector2i coord, out MapBlockData data)
    {
        for (int i = 0; i < mapMarks.Count; i++)
        {
            if (mapMarks[i].IsInsideBounds(coord))
            {
                // Reusing the loaded map skips a file read when consecutive lookups hit the same
                // mark; lookups that alternate between two marks reload each time.
                if (map != null && map.name == mapMarks[i].name)
                {
                    if (map.TryGetMapBlockData(coord, out data))
                    {
                        return true;
                    }
                }
                else
                {
                    if (map == null)
                    {
                        map = new Map();
                    }
                    map.Load(mapMarks[i].path, mapMarks[i].location);
                    if (map.TryGetMapBlockData(coord, out data))
                    {
                        return true;
                    }
                }
            }
        }
        data = default;
        return false;
    }

    /// <summary>
    /// Looks the ID up in three places in order: the loaded map's start positions, the region's
    /// startPositions (which include checkpoints), then exit marks. Map positions add the map
    /// origin, halve, and add 0.25 on x, so x 10 with origin.x 4 gives 7.25. Region positions are
    /// only halved, and exit marks use their transform plus 0.25 on x. An unknown ID is logged and
    /// gives Vector2.zero.
    /// </summary>
    public Vector2 GetWorldStartPosition(string ID)
    {
        if (map != null)
        {
            for (int i = 0; i < map.startPositions.Length; i++)
            {
                if (map.startPositions[i].ID == ID)
                {
                    return new Vector2((map.startPositions[i].x + map.origin.x) * 0.5f + 0.25f, (map.startPositions[i].y + map.origin.y) * 0.5f);
                }
            }
        }
        for (int i = 0; i < startPositions.Length; i++)
        {
            if (startPositions[i].ID == ID)
            {
                return new Vector2(startPositions[i].x * 0.5f, startPositions[i].y * 0.5f);
            }
        }
        for (int i = 0; i < exitmarks.Count; i++)
        {
            if (exitmarks[i].ID == ID)
            {
                Vector2 pos = exitmarks[i].transform.position;
                pos.x += 0.25f;
                return pos;
            }          
        }
        Debug.LogError("StartID not found: " + ID);
        return Vector2.zero;
    }

    /// <summary>
    /// Publishes the instance before other scripts' Start runs. In the map editor scene an empty
    /// Map is created so chunks go through the map path.
    /// </summary>
    private void Awake()
    {
        instance = this;
        if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.MapEditor)
        {
            map = new Map();
        }

        terrainLayer = LayerMask.NameToLayer("Terrain");
        downPassthroughLayer = LayerMask.NameToLayer("Down Passthrough");
        waterLayer = LayerMask.NameToLayer("Water");
        overlayLayer = LayerMask.NameToLayer("Overlay");
        ambientLightLayer = LayerMask.NameToLayer("AmbientLight");
    }

    /// <summary>
    /// Needs width, height and seed from Load, or a map set up beforehand, because chunk counts and
    /// the first window come from them.
    /// </summary>
    public void Init()
    {
        // Integer division, so a 320-block width gives 10 chunk columns.
        cWidth = width / 32;
        cHeight = height / 32;

        activeThreads = true;

        // The window follows the camera in the map editor and the player entity elsewhere;
        // CheckChunk reads this transform.
        posReference = SceneDefinitions.Instance.scene == SceneDefinitions.Scene.MapEditor ? Utils.CamMain.transform : GameManager.Instance.player.Entity.transform;

        // Window half-sizes: in play (9 + 2) / 2 = 5 and (5 + 2) / 2 = 3, an 11 by 7 chunk window;
        // in the editor (9 + 6) / 2 = 7 and (5 + 6) / 2 = 5, a 15 by 11 window, until Update
        // recomputes them from the camera.
        xDif = (9 + (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.MapEditor ? 6 : 2)) / 2;
        yDif = (5 + (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.MapEditor ? 6 : 2)) / 2;

        // Without a map, chunks come from the .rf file through one load task and one save task,
        // and grass and lightning are set up; with a map, a main-thread coroutine reads chunks
        // from it.
        if (map == null)
        {
            StartLoadChunkThreads(1);
            StartSaveChunkThread();

			spreadGrassTimer = TimeManager.Instance.CurrentTime;

            GameManager.Instance.WeatherChange += ActivateLightning;
            // If it is already raining when the region opens, lightning starts with no delay; rain
            // that begins later starts it after 50 seconds through ActivateLightning.
            if (GameManager.Instance.Weather == Weather.Rainy)
            {
                checkLightning = CheckLightning(0);
                StartCoroutine(checkLightning);
            }
        }
        else
        {
            StartCoroutine(LoadChunkFromMap());
            // Outside the editor, map edits are saved every 30 seconds by MapChangesCoroutine.
            if (SceneDefinitions.Instance.scene != SceneDefinitions.Scene.MapEditor)
            {
                StartCoroutine(MapChangesCoroutine());
            }
        }
        
        // Seeds UnityEngine.Random for the main thread, so lightning timing and other later Random
        // calls follow the region seed.
        Random.InitState(seed);

        // lastChunk must be known before NewChunks, which builds the window around it.
        lastChunk = CheckChunk();

        NewChunks();

        // The key is missing only if NewChunks added nothing for lastChunk; then the error is
        // logged and lastChunkPos keeps its previous value.
        try
        {
            lastChunkPos = chunks[Utils.ConvertToKey(lastChunk.x, lastChunk.y)].transform.position;
        }
        catch (KeyNotFoundException e)
        {
            Debug.LogError("\nChunk not in chunks dictionary. " + lastChunk + "\n" + e);
        }

        // Every chunk is shown once at start; later Refresh calls show the first chunk and visible
        // ones only.
        ShowChunks(true);

        chunkIndex = 0;
    }

    /// <summary>
    /// Per-frame driver: moves the window, shows chunks, updates colliders, meshes and items, and
    /// spreads grass.
    /// </summary>
    public void Refresh()
    {
        ChunkID playerChunk = CheckChunk();
        // In the editor a zoom change also rebuilds the window, because Update derives xDif and
        // yDif from the camera size.
        if (playerChunk.x != lastChunk.x || playerChunk.y != lastChunk.y || (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.MapEditor && Utils.CamMain.orthographicSize != MapEditor.MapEditorManager.Instance.LastCamOrthographicSize))
        {
            ReloadChunks(playerChunk);

            lastChunk = playerChunk;
            // Direct indexing is used because ReloadChunks has just put the centre chunk into the
            // dictionary.
            lastChunkPos = chunks[Utils.ConvertToKey(lastChunk.x, lastChunk.y)].transform.position;
        }

        ShowChunks();

        UpdateChunks();

        // Grass grows only in the Region scene, on streamed terrain or on special-terrain maps.
        if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.Region && (map == null || map.Type == Map.MapType.SpecialTerrain))
        {
            //Planta grama nueva cada cierto tiempo.
            if (TimeManager.Instance.CurrentTime > spreadGrassTimer + LevelPrefs.spreadGrassTime)
            {
                // One chunk is tried per call once the interval has passed; the timer resets only
                // when that chunk actually spread grass, so otherwise the next chunk is tried on
                // the next call. The modulo wraps the index when chunks were removed, and
                // ElementAt walks the dictionary from its start, so enumeration order decides
                // which chunk is tried.
                chunkIndex %= chunks.Count;
                if (chunks.ElementAt(chunkIndex).Value.SpreadGrass())
                {
                    spreadGrassTimer = TimeManager.Instance.CurrentTime;
                }
                chunkIndex++;
            }
        }
	}

    /// <summary>
    /// Frees every chunk while holding the dictionary lock, then empties the dictionary.
    /// </summary>
    public void FreeToQuit()
    {
        lock (chunks)
        {
            foreach (var chunkPair in chunks)
            {
                chunkPair.Value.Free();
            }
            chunks.Clear();
        }
    }

    /// <summary>
    /// Starts quantity pool tasks that poll the load queue. Each pass loads one chunk; an empty
    /// queue makes the task sleep a second, so a newly queued chunk can wait up to a second. When
    /// activeThreads drops the loop ends, and any exception ends the task after clearing the
    /// GameManager flag and logging. Init starts one task.
    /// </summary>
    private void StartLoadChunkThreads(int quantity)
    {
        for (int i = 0; i < quantity; i++)
        {
            Task.Run(() =>
            {
                // GameManager.loadChunkThread reports the loader as alive; both exit paths clear
                // it.
                GameManager.Instance.loadChunkThread = true;
                try
                {
                    while (true)
                    {
                        if (activeThreads)
                        {
                            if (chunkLoadQueue.Count > 0)
                            {
                                LoadChunk(chunkLoadQueue.Dequeue());
                            }
                            else
                            {
                                System.Threading.Thread.Sleep(1000);
                            }
                        }
                        else
                        {
                            GameManager.Instance.loadChunkThread = false;
                            break;
                        }
                    }
                    Profiler.EndThreadProfiling();
                }
                catch (System.Exception)
                {
                    GameManager.Instance.loadChunkThread = false;
                    Debug.LogError("Load chunk thread forced finish");
                    Profiler.EndThreadProfiling();
                }
            });
        }
    }

    /// <summary>
    /// Main-thread loader for map mode. It yields only when the queue is empty, so every chunk
    /// queued before a frame is loaded within that frame.
    /// </summary>
    private IEnumerator LoadChunkFromMap()
    {
        while (true)
        {
            if (chunkLoadQueue.Count > 0)
            {
                Chunk chunk = chunkLoadQueue.Dequeue();
                chunk.LoadFromMap(map);
            }
            else
            {
                yield return null;
            }
        }
    }

    /// <summary>
    /// Single background writer. Each pass takes one queued chunk and saves it if it still
    /// NeedSave; a chunk that no longer needs it is simply dropped from the queue. An empty queue
    /// makes it sleep a second and count that idle second.
    /// </summary>
    private void StartSaveChunkThread()
    {
        Task.Run(() =>
        {
            GameManager.Instance.saveChunkThread = true;
            try
            {
                Chunk chunk = null;
                int saveFilesCount = 0;
                while (true)
                {
                    if (!activeThreads)
                    {
                        GameManager.Instance.saveChunkThread = false;
                        break;
                    }
                    //Guarda los datos de control cada 3 minutos. (180)
                    if (saveFilesCount >= 180)
                    {
                        // saveFilesCount grows only on idle passes, so SaveFiles runs after 180
                        // idle seconds in total, and constant saving postpones it.
                        SaveFiles();
                        saveFilesCount = 0;
                    }
                    if (chunkSaveQueue.Count > 0)
                    {
                        chunk = chunkSaveQueue.Dequeue();
                        if (chunk.NeedSave)
                        {
                            SaveChunk(chunk);
                        }
                    }
                    else
                    {
                        System.Threading.Thread.Sleep(1000);
                        saveFilesCount++;
                    }
                }
                Profiler.EndThreadProfiling();
            }
            catch (System.Exception e)
            {
                GameManager.Instance.saveChunkThread = false;
                Debug.LogError("Save chunk thread error " + e);
                Profiler.EndThreadProfiling();
            }
        });
    }

    /// <summary>
    /// Chunks queued here are read either from the .rf file by the load task or from the map by the
    /// coroutine, depending on how Init started.
    /// </summary>
    public void EnqueueLoad(Chunk chunk)
    {
        chunkLoadQueue.Enqueue(chunk);
    }

    /// <summary>
    /// Free chunks go straight to the save queue; others go there only once
    /// Time.realtimeSinceStartup is past their nextTimeToSave, and wait in chunkWaitQueue until
    /// then.
    /// </summary>
    public void EnqueueSave(Chunk chunk)
    {
        if (chunk.IsFree || Time.realtimeSinceStartup > chunk.nextTimeToSave)
        {
            chunkSaveQueue.Enqueue(chunk);
        }
        else
        {
            chunkWaitQueue.Enqueue(chunk);
        }
    }

    /// <summary>
    /// Chunks queued here get ClearToPool called in Update on the main thread.
    /// </summary>
    public void EnqueueToClear(Chunk chunk)
    {
        chunksToClear.Enqueue(chunk);
    }

    /// <summary>
    /// Pooled chunks are reused by ReloadChunks before any new prefab is instantiated.
    /// </summary>
    public void AddToChunkPool(Chunk chunk)
    {
        chunkPool.Enqueue(chunk);
    }

    //Se encarga de generar las overflow positions en donde sobreescribir datos extra de los chunks que no entran en el espacio designado.
    private long GetNewOverflowPosition()
    {
        // With cWidth=10 and cHeight=8, the scan starts after the header and the chunk table, at
        // 16384 + 80*1536 = 139264, where the generator puts its first overflow slot.
        long newPos = 16384 + cWidth * cHeight * 1536;
        // Scans 1536-byte slots after the chunk table. A slot whose first eight bytes read 0 is
        // free, because ClearOverflow zeroes that field while used slots hold a link or -1; the
        // first free slot is returned. Reaching the end of the stream returns the end, so the next
        // write extends the file by a slot.
        while (true)
        {
            if (newPos < regionFile.Length)
            {
                regionFile.Position = newPos;
                if (Reader.ReadInt64() == 0)
                {
                    return newPos;
                }
                else
                {
                    newPos += 1536;
                }
            }
            else
            {
                return newPos;
            }
        }
    }

    /// <summary>
    /// Frees a chain of overflow slots: reads the link, zeroes it to mark the slot free, then
    /// follows the link until it reads -1. Only the eight link bytes are zeroed; the old data stays
    /// until the slot is reused. Callers hold the regionFile lock.
    /// </summary>
    private void ClearOverflow(long overflowPos)
    {
        regionFile.Position = overflowPos;
        long nextOverflow = Reader.ReadInt64();
        regionFile.Position = overflowPos;
        Writer.Write((long)0);
        if (nextOverflow != -1)
        {
            ClearOverflow(nextOverflow);
        }
    }

    /// <summary>
    /// Writes part number part of buffer into the chain starting at overflowPos. Each overflow slot
    /// holds an 8-byte link (-1 ends the chain), a 4-byte part number and up to 1524 data bytes.
    /// Example: a 4000-byte buffer keeps bytes 0 to 1523 in the chunk's table slot; part 1 writes
    /// 1524 to 3047 and links on, part 2 writes the last 952 bytes and ends with -1.
    /// </summary>
    private void WriteOverflow(long overflowPos, int part, bool tryClearExtras = false)
    {
        // Part p starts at byte p * 1524 of buffer, and partSize is everything still unwritten
        // from there.
        int partSkip = part * 1524;
        int partSize = buffer.Length - partSkip;
        // When an existing chain is rewritten, the slots after the first are freed so a shorter
        // chunk does not keep them; the first slot is reused.
        if (tryClearExtras)
        {
            regionFile.Position = overflowPos;
            long nextOverflow = Reader.ReadInt64();
            if (nextOverflow > 0)
            {
                ClearOverflow(nextOverflow);
            }
        }
        if (partSize > 1524)
        {
            // The slot is marked taken before the next one is searched for, so the search cannot
            // return overflowPos itself.
            regionFile.Position = overflowPos;
            // More than one slot's worth remains, so this slot is linked to a freshly found one
            // that takes the next part.
            Writer.Write((long)-1);
            long newPos = GetNewOverflowPosition();
            regionFile.Position = overflowPos;
            Writer.Write(newPos);
            Writer.Write(part);
            Writer.Write(buffer, partSkip, 1524);
            WriteOverflow(newPos, part + 1);
        }
        else
        {
            // Last slot of the chain: a -1 link, the part number, then only the remaining bytes.
            regionFile.Position = overflowPos;
            Writer.Write((long)-1);
            Writer.Write(part);
            Writer.Write(buffer, partSkip, partSize);
        }
    }

    //Se encarga de recibir el chunk a guardar y guardarlo en el archivo .rf
    public void SaveChunk(Chunk chunk)
    {
        // A chunk's table slot sits at 16384 + (y * cWidth + x) * 1536; with cWidth 10, chunk (3,
        // 2) is at 16384 + 23 * 1536 = 51712. The slot holds an 8-byte overflow link, a 4-byte
        // length and 1524 data bytes.
        ChunkID id = chunk.ChunkId;
        long filePos = 16384 + (id.y * cWidth * 1536 + id.x * 1536);

        //Poner el Lock aquĂ­ genera competitividad por los siguientes hilos, se crean demasiadas copias de los chunks comprimidos por hilos en espera.

        lock (regionFile)
        {
            // buffer is shared by the save thread and SaveAll, so it is filled under the lock.
            chunk.Compact(ref buffer);
            try
            {
                regionFile.Position = filePos;
                // The link already stored says whether this chunk owns overflow slots; -1 means it
                // owns none.
                long overflowPos = Reader.ReadInt64();
                // More than 1524 bytes needs overflow. An existing chain is reused from its first
                // slot with the rest freed; otherwise a new first slot is found. Either way the
                // table slot receives the link, the total length and the first 1524 bytes.
                if (buffer.Length > 1524)
                {
                    if (overflowPos != -1)
                    {
                        regionFile.Position = filePos;
                        Writer.Write(overflowPos);
                        Writer.Write(buffer.Length);
                        Writer.Write(buffer, 0, 1524);
                        WriteOverflow(overflowPos, 1, true);
                    }
                    else
                    {
                        overflowPos = GetNewOverflowPosition();
                        regionFile.Position = filePos;
                        Writer.Write(overflowPos);
                        Writer.Write(buffer.Length);
                        Writer.Write(buffer, 0, 1524);
                        WriteOverflow(overflowPos, 1, false);
                    }
                }
                else
                {
                    // The chunk fits its table slot: any old chain is released first so its slots
                    // can go to other chunks, then the slot is rewritten with a -1 link.
                    if (overflowPos != -1)
                    {
                        ClearOverflow(overflowPos);
                    }
                    regionFile.Position = filePos;
                    Writer.Write((long)-1);
                    Writer.Write(buffer.Length);
                    Writer.Write(buffer);
                }

                // A chunk freed while it was queued is handed to the clear queue only after its
                // bytes are written, so Update does not recycle it before it is saved.
                if (chunk.IsFree)
                {
                    EnqueueToClear(chunk);
                }
            }
            catch (System.Exception e)
            {
                // A file error is logged and the chunk is not queued again; a free chunk whose
                // write failed is not queued for clearing either.
                Debug.LogError("Error saving chunk into file. " + e);
            }
        }
    }

    /// <summary>
    /// Reads a chunk from its table slot. With a -1 link all length bytes follow in the slot;
    /// otherwise the first 1524 come from the slot and LoadOverflow fills the rest by part number.
    /// Chunk.Unpack and chunk.Load run after the lock is released, so other file users wait only
    /// for the raw read.
    /// </summary>
    public void LoadChunk(Chunk chunk)
    {
        ChunkID id = chunk.ChunkId;
        long filePos = 16384 + (id.y * cWidth * 1536 + id.x * 1536);

        byte[] array;

        //Poner el Lock aquĂ­ genera competitividad por los siguientes hilos, se crean demasiadas copias de los chunks comprimidos por hilos en espera.

        lock (regionFile)
        {
            regionFile.Position = filePos;
            long overflowPos = Reader.ReadInt64();
            int arrayLength = Reader.ReadInt32();
            if (overflowPos != -1)
            {
                array = new byte[arrayLength];
                // array is sized for the whole chunk up front so each overflow part can be copied
                // straight to its offset.
                regionFile.Read(array, 0, 1524);
                LoadOverflow(array, overflowPos);
            }
            else
            {
                array = Reader.ReadBytes(arrayLength);
            }
        }
        if (array != null)
        {
            chunk.Load(Chunk.Unpack(array));
        }
    }

    /// <summary>
    /// Follows the chain, copying each slot's data to part * 1524 in array; the final slot supplies
    /// array.Length - pos bytes. For a 4000-byte chunk, parts 1 and 2 land at 1524 and 3048, the
    /// last carrying 952 bytes. It uses the reader field, which LoadChunk has already created
    /// through Reader.
    /// </summary>
    private void LoadOverflow(byte[] array, long overflowPos)
    {
        regionFile.Position = overflowPos;
        long nextOverflow = reader.ReadInt64();
        int pos = reader.ReadInt32() * 1524;
        if (nextOverflow != -1)
        {
            regionFile.Read(array, pos, 1524);
            LoadOverflow(array, nextOverflow);
        }
        else
        {
            regionFile.Read(array, pos, array.Length - pos);
        }
    }

    /// <summary>
    /// Flushes the region stream and asks GameManager to save game and player data. savingInFile
    /// keeps callers apart, since both the save task and SaveAll reach here.
    /// </summary>
    private void SaveFiles()
    {
        while (savingInFile)
        {
            System.Threading.Thread.Sleep(100);
        }
        savingInFile = true;
        GameManager.Instance.MarkToSaveGameData();
        GameManager.Instance.MarkToSavePlayerData();

        lock (regionFile)
        {
            // Flush(true) also pushes the data through the operating system's cache to disk, under
            // the same lock the chunk writers use.
            regionFile.Flush(true);
        }

        savingInFile = false;
    }

    /// <summary>
    /// Synchronous full save on the calling thread. In map mode only map changes are saved;
    /// otherwise every chunk still in the save and wait queues is written regardless of NeedSave or
    /// its save time, then the stream is flushed. Game and player data are saved in both modes.
    /// </summary>
    public void SaveAll()
    {
        if (map != null)
        {
            map.SaveMapChanges();
        }
        else
        {
            // The background save task can dequeue from this queue at the same time; every chunk
            // still goes through SaveChunk's file lock.
            while (chunkSaveQueue.Count > 0)
            {
                Chunk chunk = chunkSaveQueue.Dequeue();
                SaveChunk(chunk);
            }

            while (chunkWaitQueue.Count > 0)
            {
                Chunk chunk = chunkWaitQueue.Dequeue();
                SaveChunk(chunk);
            }
            SaveFiles();
        }
        GameManager.Instance.SaveGameData();
        GameManager.Instance.SavePlayerData();
    }

    /// <summary>
    /// Stores the state for GridVisible and shows the grid on every chunk currently in the window.
    /// </summary>
    public void ShowGrid()
    {
        gridVisible = true;
        foreach (var chunkPair in chunks)
        {
            chunkPair.Value.ShowGrid();
        }
    }

    public void HideGrid()
    {
        gridVisible = false;
        foreach (var chunkPair in chunks)
        {
            chunkPair.Value.HideGrid();
        }
    }

    /// <summary>
    /// Switches between ShowGrid and HideGrid based on the stored state.
    /// </summary>
    public void ToogleGrid()
    {
        if (gridVisible)
        {
            HideGrid();
        }
        else
        {
            ShowGrid();
        }
    }

    /// <summary>
    /// Saves map edits every 30 seconds for as long as the object lives; Init starts it only
    /// outside the editor.
    /// </summary>
    private IEnumerator MapChangesCoroutine()
    {
        while (true)
        {
            yield return new WaitForSeconds(30);      //cada 30seg se ejecutarĂĄ esta linea
            if (map != null)
            {
                map.SaveMapChanges();
            }
        }
    }

    /// <summary>
    /// Opens the save's .rf file and reads its header in a fixed order that has to match how it was
    /// written: a skipped int, name, seed, allowCity, gravity, width, height, surfaceLevel, spawn,
    /// default biome, surface biomes, start positions, triggers, checkpoints, camera colliders and
    /// events. A missing file sends the game back to the map and returns with nothing loaded.
    /// </summary>
    public void Load(string regionName)
    {
        path = LevelPrefs.SavePath + GameManager.Instance.SaveName + "/Regions/" + regionName + ".rf";

        if (!File.Exists(path))
        {
            GameManager.Instance.ForceQuitToMap();
            return;
        }

        // The stream stays open for chunk reads and writes until OnDestroy closes it.
        regionFile = new FileStream(path, FileMode.Open, FileAccess.ReadWrite);

        // The first int of the header is read and discarded.
        Reader.ReadInt32();
        this.regionName = Reader.ReadString();
        seed = Reader.ReadInt32();
        allowCity = Reader.ReadBoolean();
        gravity = Reader.ReadSingle();
        width = Reader.ReadInt32();
        height = Reader.ReadInt32();
        surfaceLevel = Reader.ReadInt32();
        spawnPos = new Vector2i(Reader.ReadInt32(), Reader.ReadInt32());
        biomeDefault = (BiomeID)Reader.ReadByte();

        // Each list in the header is preceded by an Int32 count.
        surfaceBiomes.Clear();
        int count = Reader.ReadInt32();
        for (int i = 0; i < count; i++)
        {
            SurfaceBiome surfaceBiome = new SurfaceBiome();
            surfaceBiome.LoadFromStream(Reader);
            surfaceBiomes.Add(surfaceBiome);
        }

        //StartPositions
        count = Reader.ReadInt32();
        startPositions = new StartPos[count];
        for (int i = 0; i < count; i++)
        {
            startPositions[i] = new StartPos(Reader.ReadString(), Reader.ReadInt32(), Reader.ReadInt32());
        }

        //SimpleTriggers
        count = Reader.ReadInt32();
        // Each trigger stores onlyPlayer, an isConstant flag that picks a stay trigger, position,
        // size, activation conditions and actions. Position is read before size but applied last.
        for (int i = 0; i < count; i++)
        {
            bool onlyPlayer = Reader.ReadBoolean();
            Trigger trigger;

            //isConstant
            if (Reader.ReadBoolean())
            {
                trigger = AddTriggerStay();
            }
            else
            {
                trigger = AddTrigger();
            }

            trigger.onlyPlayer = onlyPlayer;
            Vector2 position = new Vector2(Reader.ReadSingle(), Reader.ReadSingle());
            trigger.Size = new Vector2(Reader.ReadSingle(), Reader.ReadSingle());
            trigger.activationCondition = ConditionGroup.LoadFromStream(Reader);
            trigger.actions = EventActionGroup.LoadFromStream(Reader);
            trigger.Position = position;
        }

        //Checkpoints
        count = Reader.ReadInt32();
        // Each checkpoint stores ID, planet position, reset flag, actions and root; PlanetPosition
        // is applied last.
        for (int i = 0; i < count; i++)
        {
            Checkpoint checkpoint = AddCheckpoint();

            checkpoint.ID = Reader.ReadString();
            Vector2i position = new Vector2i(Reader.ReadInt32(), Reader.ReadInt32());
            checkpoint.reset = Reader.ReadBoolean();

            checkpoint.actions = EventActionGroup.LoadFromStream(Reader);

            checkpoint.root = new Vector2i(Reader.ReadInt32(), Reader.ReadInt32());
            checkpoint.PlanetPosition = position;
        }

        //StartPositions mix checkpoints
        int lastLength = startPositions.Length;
        // Checkpoints double as start positions: the array grows by their count and each gets a
        // StartPos with its ID and planet position, so GetWorldStartPosition resolves checkpoint
        // IDs. Three start positions and two checkpoints give five entries, indices 3 and 4 coming
        // from checkpoints 0 and 1.
        System.Array.Resize(ref startPositions, startPositions.Length + checkpoints.Count);
        for (int i = lastLength; i < startPositions.Length; i++)
        {
            int j = i - lastLength;
            Vector2i pos = checkpoints[j].PlanetPosition;
            startPositions[i] = new StartPos(checkpoints[j].ID, pos.x, pos.y);
        }

        //CamCollider
        count = Reader.ReadInt32();
        // Each camera collider stores position, size and root; position is applied after the other
        // two.
        for (int i = 0; i < count; i++)
        {
            CamCollider cc = AddCamCollider();
            Vector2 position = new Vector2(Reader.ReadSingle(), Reader.ReadSingle());
            
            cc.Size = new Vector2(Reader.ReadSingle(), Reader.ReadSingle());
            cc.root = new Vector2i(Reader.ReadInt32(), Reader.ReadInt32());
            cc.Position = position;
        }
        

		//Events
		count = Reader.ReadInt32();
        // Region events are replaced wholesale by the list stored in the file.
        events = new EventActionGroup[count];
        for (int i = 0; i < count; i++)
        {
            events[i] = EventActionGroup.LoadFromStream(Reader);
        }
    }

    /// <summary>
    /// Chunk under posReference. A chunk is 32 blocks of 0.5 units, 16 world units, so x 37.3 gives
    /// floor(2.33) = 2. The result is clamped to the region, so a reference outside it maps to the
    /// border chunk.
    /// </summary>
    private ChunkID CheckChunk()
    {
        return new ChunkID((ushort)Mathf.Clamp(Mathf.FloorToInt(posReference.position.x / 16), 0, cWidth - 1), (ushort)Mathf.Clamp(Mathf.FloorToInt(posReference.position.y / 16), 0, cHeight - 1));
    }

    private void ShowChunks(bool showAll = false)
    {
        bool alreadyOne = false;
        foreach (var chunkPair in chunks)
        {
            Chunk chunk = chunkPair.Value;
            // With showAll every chunk is shown; otherwise the first chunk in enumeration order is
            // shown regardless of visibility and the rest only when IsVisible(7f).
            if (showAll)
            {
                chunk.Show();
            }
            else if (alreadyOne == false)
            {
                chunk.Show();
                alreadyOne = true;
            }
            else if (chunk.IsVisible(7f))
            {
                chunk.Show();
            }
        }
    }

    /// <summary>
    /// Passes the city update to every chunk in the window.
    /// </summary>
    public void UpdateChunkCity()
    {
        foreach (var chunkPair in chunks)
        {
            chunkPair.Value.UpdateCity();
        }
    }

    /// <summary>
    /// Destroys the current background and, for a non-null prefab, instantiates it at
    /// map.worldOrigin, so that case needs map set. A null prefab only removes the current one.
    /// </summary>
    public void SetAmbientBackground(AmbientBackground ambientPrefab)
    {
        if (currentAmbient != null)
        {
            Destroy(currentAmbient.gameObject);
        }
        currentAmbient = ambientPrefab == null ? null : Instantiate(ambientPrefab, map.worldOrigin, Quaternion.identity);
    }

    /// <summary>
    /// Streamed regions without a map report Map.MapType.Terrain.
    /// </summary>
    public Map.MapType MapType => map == null ? Map.MapType.Terrain : map.Type;

    /// <summary>
    /// Creates a fresh chunk for each window cell inside the region, with no pooling. Init calls it
    /// on an empty dictionary; Dictionary.Add throws on a key already present. With centre (0, 0),
    /// xDif 5 and yDif 3 it keeps x 0 to 5 and y 0 to 3, 24 chunks.
    /// </summary>
    private void NewChunks()
    {
        Chunk chunk;
        for (int x = lastChunk.x - xDif; x <= lastChunk.x + xDif; x++)
        {
            for (int y = lastChunk.y - yDif; y <= lastChunk.y + yDif; y++)
            {
                if (x >= 0 && x < cWidth && y >= 0 && y < cHeight)
                {
                    chunk = Instantiate(chunkPrefab, transform);
                    chunk.Init();
                    chunk.NewChunk(x, y, this, true);

                    chunks.Add(Utils.ConvertToKey(x, y), chunk);
                }
            }
        }
    }

    /// <summary>
    /// Moves the window to newChunk. Chunks outside the new bounds are removed and freed under the
    /// lock, then each missing cell inside the region gets a pooled chunk re-pointed with
    /// ChangeChunk or, with an empty pool, a new prefab. Chunks to free are collected first because
    /// removing from a dictionary while enumerating it throws.
    /// </summary>
    private void ReloadChunks(ChunkID newChunk)
    {
        Chunk chunk;
        List<Chunk> chunksToFree = new List<Chunk>();
        foreach (var chunkPair in chunks)
        {
            chunk = chunkPair.Value;
            if (chunk.ChunkId.x < newChunk.x - xDif || chunk.ChunkId.x > newChunk.x + xDif || chunk.ChunkId.y < newChunk.y - yDif || chunk.ChunkId.y > newChunk.y + yDif)
            {
                chunksToFree.Add(chunk);
            }
        }

        lock (chunks)
        {
            for (int i = 0; i < chunksToFree.Count; i++)
            {
                chunks.Remove(Utils.ConvertToKey(chunksToFree[i].ChunkId.x, chunksToFree[i].ChunkId.y));
                chunksToFree[i].Free();
            }
        }

        for (int x = newChunk.x - xDif; x <= newChunk.x + xDif; x++)
        {
            // Within each column, cells are filled from the top row down, which sets the order
            // chunks are created or re-pointed.
            for (int y = newChunk.y + yDif; y >= newChunk.y - yDif; y--)
            {
                if (x >= 0 && x < cWidth && y >= 0 && y < cHeight)
                {
                    if (!chunks.TryGetValue(Utils.ConvertToKey(x, y), out chunk))
                    {
                        // Pooled chunks are reused first; a new prefab is instantiated only when
                        // the pool is empty.
                        if (chunkPool.Count == 0)
                        {
                            chunk = Instantiate(chunkPrefab, transform);
                            chunk.Init();
                            chunk.NewChunk(x, y, this, false);
                        }
                        else
                        {
                            chunk = chunkPool.Dequeue();
                            chunk.ChangeChunk(x, y);
                        }

                        lock (chunks)
                        {
                            chunks.Add(Utils.ConvertToKey(x, y), chunk);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Asks every chunk in the window to reload itself.
    /// </summary>
    public void ReloadAllChunks()
    {
        foreach (var chunkPair in chunks)
        {
            chunkPair.Value.Reload();
        }
    }

    /// <summary>
    /// Chunk and local cell under the point BlockRaycast.GetWorldCoordinates reports.
    /// </summary>
    public ChunkBlock GetChunkBlock()
    {
        return GetChunkBlock(BlockRaycast.GetWorldCoordinates());
    }

    /// <summary>
    /// Finds the chunk by its offset from lastChunk and the cell by its offset from the chunk's
    /// cachedPos in half-unit steps. Example: lastChunk (3, 2) at (48, 32) and point (53.2, 30.1)
    /// give chunk (3, 1); with cachedPos (48, 16) the cell is (10, 28). A chunk outside the window
    /// gives a null chunk at (0, 0).
    /// </summary>
    public ChunkBlock GetChunkBlock(Vector2 worldCoordinates)
    {
        // Clamping to width * 0.5 - 0.25 keeps the point inside the last block column, whose far
        // edge is width * 0.5.
        worldCoordinates.x = Mathf.Clamp(worldCoordinates.x, 0, width * 0.5f - 0.25f);
        worldCoordinates.y = Mathf.Clamp(worldCoordinates.y, 0, height * 0.5f - 0.25f);

        int x = lastChunk.x + Mathf.FloorToInt((worldCoordinates.x - lastChunkPos.x) / 16);
        int y = lastChunk.y + Mathf.FloorToInt((worldCoordinates.y - lastChunkPos.y) / 16);

        if (chunks.TryGetValue(Utils.ConvertToKey(x, y), out Chunk chunk))
        {
            return new ChunkBlock(chunk, Mathf.FloorToInt((worldCoordinates.x - chunk.cachedPos.x) / 0.5f), Mathf.FloorToInt((worldCoordinates.y - chunk.cachedPos.y) / 0.5f));
        }
        else
        {
            return new ChunkBlock(null, 0, 0);
        }
    }

    /// <summary>
    /// Accepts local coordinates outside 0 to 31 and steps to the matching chunk: floor(x / 32)
    /// gives the chunk offset and |offset * 32 - x| the local cell. x = -1 gives offset -1 and cell
    /// 31; x = 33 gives offset 1 and cell 1. A null or missing chunk gives (null, 0, 0).
    /// </summary>
    public ChunkBlock GetChunkBlock(Chunk chunk, int x, int y)
    {
        if (chunk == null)
        {
            return new ChunkBlock(null, 0, 0);
        }

        if (x >= 0 && x < 32 && y >= 0 && y < 32)
        {
            return new ChunkBlock(chunk, x, y);
        }

        int changeChunkX = Mathf.FloorToInt(x / 32f);
        int changeChunkY = Mathf.FloorToInt(y / 32f);
        x = Mathf.Abs(changeChunkX * 32 - x);
        y = Mathf.Abs(changeChunkY * 32 - y);

        chunk = GetChunk(chunk.ChunkId.x + changeChunkX, chunk.ChunkId.y + changeChunkY);
        if (chunk != null)
        {
            return new ChunkBlock(chunk, x, y);
        }
        else
        {
            return new ChunkBlock(null, 0, 0);
        }
    }

    /// <summary>
    /// Planet block coordinates to chunk and local cell.
    /// </summary>
    public ChunkBlock GetChunkBlock(Vector2i planetPosition)
    {
        return GetChunkBlock(planetPosition.x, planetPosition.y);
    }

    /// <summary>
    /// Splits planet coordinates with integer / and %, which truncate toward zero: x = 70 gives
    /// chunk 2, cell 6, while a negative x gives chunk 0 and a negative cell.
    /// </summary>
    public ChunkBlock GetChunkBlock(int x, int y)
    {
        if (chunks.TryGetValue(Utils.ConvertToKey(x / 32, y / 32), out Chunk chunk))
        {
            return new ChunkBlock(chunk, x % 32, y % 32);
        }
        else
        {
            return new ChunkBlock(null, 0, 0);
        }
    }

    /// <summary>
    /// Planet block under the point BlockRaycast.GetWorldCoordinates reports.
    /// </summary>
    public Vector2i GetPlanetPosition()
    {
        return GetPlanetPosition(BlockRaycast.GetWorldCoordinates());
    }

    /// <summary>
    /// World to planet block coordinates: clamp into the region, then floor of coordinate / 0.5.
    /// World x 12.3 gives 24, and the clamp keeps the result at most width - 1.
    /// </summary>
    public Vector2i GetPlanetPosition(Vector2 worldCoordinates)
    {
        worldCoordinates.x = Mathf.Clamp(worldCoordinates.x, 0, width * 0.5f - 0.25f);
        worldCoordinates.y = Mathf.Clamp(worldCoordinates.y, 0, height * 0.5f - 0.25f);

        int x = Mathf.FloorToInt(worldCoordinates.x / 0.5f);
        int y = Mathf.FloorToInt(worldCoordinates.y / 0.5f);
        return new Vector2i(x, y);
    }

    /// <summary>
    /// Chunk-local to planet as chunkId * 32 + local; a null chunk gives (0, 0).
    /// </summary>
    public Vector2i GetPlanetPosition(Chunk chunk, int x, int y)
    {
        if (chunk == null)
        {
            return new Vector2i(0, 0);
        }
        else
        {
            return new Vector2i(chunk.ChunkId.x * 32 + x, chunk.ChunkId.y * 32 + y);
        }
    }

    public Vector2 GetWorldCoordinates(Vector2i coord)
    {
        return GetWorldCoordinates(coord.x, coord.y);
    }

    /// <summary>
    /// Centre of a planet block in world units: chunk cachedPos plus 0.5 per block plus 0.25. A
    /// chunk outside the window gives Vector2.zero, which is also a valid world point.
    /// </summary>
    public Vector2 GetWorldCoordinates(int x, int y)
    {
        ChunkBlock chunkBlock = GetChunkBlock(x, y);
        if (chunkBlock.chunk != null)
        {
            Vector2 worldPosition;
            worldPosition.x = chunkBlock.chunk.cachedPos.x + chunkBlock.x * 0.5f + 0.25f;
            worldPosition.y = chunkBlock.chunk.cachedPos.y + chunkBlock.y * 0.5f + 0.25f;
            return worldPosition;
        }
        else
        {
            return Vector2.zero;
        }
    }

    /// <summary>
    /// Tests the cell under the cursor. The back layer counts only a back block; the front counts a
    /// front block or a registered block of non-zero type. A cursor over an unloaded chunk gives
    /// false.
    /// </summary>
    public bool HasSomething(bool isBack)
    {
        ChunkBlock chunkBlock = GetChunkBlock();
        if (chunkBlock.chunk != null)
        {
            if (isBack)
            {
                if (GetBlock(chunkBlock.chunk, chunkBlock.x, chunkBlock.y, true) != 0)
                {
                    return true;
                }
            }
            else
            {
                if (GetBlock(chunkBlock.chunk, chunkBlock.x, chunkBlock.y, false) != 0 || GetRegisteredBlock(chunkBlock.chunk, chunkBlock.x, chunkBlock.y).type != 0)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// True when the cursor cell in the chosen layer holds exactly this id; an unloaded chunk gives
    /// false.
    /// </summary>
    public bool IsBlockOfTypeOnMouse(BlockID blockID, bool isBack = false)
    {
        ChunkBlock chunkBlock = GetChunkBlock();
        if (chunkBlock.chunk != null)
        {
            var curBlock = GetBlock(chunkBlock.chunk, chunkBlock.x, chunkBlock.y, isBack);
            if (blockID == curBlock)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// True when the cursor cell in the chosen layer holds any id of the array; an empty array
    /// gives false.
    /// </summary>
    public bool IsBlockOfTypeOnMouse(BlockID[] blockIDs, bool isBack = false)
    {
        ChunkBlock chunkBlock = GetChunkBlock();
        if (chunkBlock.chunk != null)
        {
            var curBlock = GetBlock(chunkBlock.chunk, chunkBlock.x, chunkBlock.y, isBack);
            for (int i = 0; i < blockIDs.Length; i++)
            {
                if (blockIDs[i] == curBlock)
                {
                    return true;
                }
            }
        }
        return false;
    }

    public bool IsBlock(Vector2i coord)
    {
        return IsBlock(coord.x, coord.y);
    }

    /// <summary>
    /// A solid block is a positive id whose item is not a platform. The id is cast to int for the
    /// ItemDatabase lookup; a cell in an unloaded chunk reads BlockID.None.
    /// </summary>
    public bool IsBlock(int x, int y)
    {
        var block = GetBlock(x, y);
        if (block > 0)
        {
            if (!ItemDatabase.Instance.GetItem<Block>((int)block).platform)
            {
                return true;
            }
        }
        return false;
    }

    public bool IsGround(Vector2i coord)
    {
        return IsGround(coord.x, coord.y);
    }

    /// <summary>
    /// Ground is any block present that is not part of a building; platforms count here, unlike in
    /// IsBlock.
    /// </summary>
    public bool IsGround(int x, int y)
    {
        var block = GetBlock(x, y);
        if (block == 0 || block == BlockID.None || GetBuilding(x, y))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// X del stripe que se esta evaluando, telle quien entra, Y final del stripe
    /// comienza a evaluar hacia arriba en uno en uno hasta encontrar un IsGround()
    /// </summary>
    /// <param name="x"></param>
    /// <param name="y0"></param>
    /// <param name="y1"></param>
    /// <returns></returns>
    public bool AnyGroundInStripe(int x, int y0, int y1)
    {
        // The two ends may come in either order and both are inclusive: y0 = 10, y1 = 4 checks 4
        // through 10 and stops at the first ground cell.
        int minY, maxY;
        if (y0 <= y1)
        {
            minY = y0;
            maxY = y1;
        }
        else
        {
            minY = y1;
            maxY = y0;
        }

        for (int y = minY; y <= maxY; y++)
        {
            if (IsGround(x, y))
            {
                return true;
            }
        }

        return false;
    }

    public bool IsPlatform(Vector2i coord)
    {
        return IsPlatform(coord.x, coord.y);
    }

    /// <summary>
    /// True only for a present block whose item has the platform flag.
    /// </summary>
    public bool IsPlatform(int x, int y)
    {
        var block = GetBlock(x, y);
        if (block == 0 || block == BlockID.None)
        {
            return false;
        }

        var b = ItemDatabase.Instance.GetItem<Block>((int)block);
        if (b.platform)
        {
            return true;
        }

        return false;
    }

    public bool IsGoodForPlowing()
    {
        ChunkBlock chunkBlock = GetChunkBlock();
        return IsGoodForPlowing(chunkBlock);
    }

    /// <summary>
    /// A cell can be plowed when its chunk is loaded, its block is present and arable in
    /// ItemDatabase, and the cell above is empty. The cell above is read through GetBlock with y +
    /// 1, which crosses into the chunk above when y is 31.
    /// </summary>
    public bool IsGoodForPlowing(ChunkBlock cb)
    {
        // The Unity object test also treats a destroyed chunk as missing.
        if (!cb.chunk)
            return false;

        BlockID curBlock = GetBlock(cb.chunk, cb.x, cb.y);

        if (curBlock <= 0)
            return false;

        Block block = ItemDatabase.Instance.GetItem<Block>((int)curBlock);
        if (block == null || !block.arable)
            return false;
        
        if (GetBlock(cb.chunk, cb.x, cb.y + 1) != 0)
            return false;
            
        return true;
    }

    /// <summary>
    /// Planet-coordinate ore lookup. The division is already an integer, so FloorToInt does not
    /// change it and the split matches GetChunkBlock(int, int). An IndexOutOfRangeException from
    /// the chunk is logged with both coordinate pairs and OreID.None is returned.
    /// </summary>
    public OreID GetOre(int x, int y)
    {
        chunks.TryGetValue(Utils.ConvertToKey(Mathf.FloorToInt(x / 32), Mathf.FloorToInt(y / 32)), out Chunk chunk);
        if (chunk)
        {
            try
            {
                return (OreID)chunk.GetOre(x % 32, y % 32);
            }
            catch (System.IndexOutOfRangeException)
            {
                Debug.Log(x + "  " + y);
                Debug.LogWarning((x % 32) + "   " + (y % 32));
            }
        }
        return OreID.None;
    }

    /// <summary>
    /// Ore at a chunk-relative cell, stepping into a neighbour chunk outside 0 to 31; a missing
    /// chunk reads OreID.None.
    /// </summary>
    public OreID GetOre(Chunk chunk, int x, int y)
    {
        if (!chunk)
        {
            return OreID.None;
        }

        if (x >= 0 && x < 32 && y >= 0 && y < 32)
        {
            return (OreID)chunk.GetOre(x, y);
        }

        int changeChunkX = Mathf.FloorToInt(x / 32f);
        int changeChunkY = Mathf.FloorToInt(y / 32f);
        x = Mathf.Abs(changeChunkX * 32 - x);
        y = Mathf.Abs(changeChunkY * 32 - y);

        chunk = GetChunk(chunk.ChunkId.x + changeChunkX, chunk.ChunkId.y + changeChunkY);
        if (chunk != null)
        {
            return (OreID)chunk.GetOre(x, y);
        }
        return OreID.None;
    }

    /// <summary>
    /// Writes are dropped without a message when the chunk is not in the window.
    /// </summary>
    public void SetOre(int x, int y, ushort id)
    {
        chunks.TryGetValue(Utils.ConvertToKey(Mathf.FloorToInt(x / 32), Mathf.FloorToInt(y / 32)), out Chunk chunk);
        if (chunk)
        {
            try
            {
                chunk.SetOre(x % 32, y % 32, id);
            }
            catch (System.IndexOutOfRangeException)
            {
                Debug.Log(x + "  " + y);
                Debug.LogWarning((x % 32) + "   " + (y % 32));
            }
        }
    }

    /// <summary>
    /// Building flag by planet coordinates; a missing chunk or out-of-range cell reads false, the
    /// latter logged as an error.
    /// </summary>
    public bool GetBuilding(int x, int y)
    {
        chunks.TryGetValue(Utils.ConvertToKey(Mathf.FloorToInt(x / 32), Mathf.FloorToInt(y / 32)), out Chunk chunk);
        if (chunk)
        {
            try
            {
                return chunk.GetBuilding(x % 32, y % 32);
            }
            catch (System.IndexOutOfRangeException)
            {
                Debug.LogError(x + "  " + y);
                Debug.LogError((x % 32) + "   " + (y % 32));
            }
        }
        return false;
    }

    /// <summary>
    /// Building flag at a chunk-relative cell, stepping into a neighbour chunk outside 0 to 31; a
    /// missing chunk reads false.
    /// </summary>
    public bool GetBuilding(Chunk chunk, int x, int y)
    {
        if (!chunk)
        {
            return false;
        }

        if (x >= 0 && x < 32 && y >= 0 && y < 32)
        {
            return chunk.GetBuilding(x, y);
        }

        // x >> 5 is an arithmetic shift, floor(x / 32) for negative x as well, so x = -1 gives
        // offset -1 and cell |-32 + 1| = 31.
        int changeChunkX = x >> 5;
        int changeChunkY = y >> 5;
        x = Mathf.Abs((changeChunkX << 5) - x);
        y = Mathf.Abs((changeChunkY << 5) - y);

        chunk = GetChunk(chunk.ChunkId.x + changeChunkX, chunk.ChunkId.y + changeChunkY);
        return chunk != null && chunk.GetBuilding(x, y);
    }

    public void SetBuilding(int x, int y, bool value)
    {
        chunks.TryGetValue(Utils.ConvertToKey(Mathf.FloorToInt(x / 32), Mathf.FloorToInt(y / 32)), out Chunk chunk);
        if (chunk)
        {
            try
            {
				chunk.SetBuilding(x % 32, y % 32, value);
            }
            catch (System.IndexOutOfRangeException)
            {
                Debug.Log(x + "  " + y);
                Debug.LogWarning((x % 32) + "   " + (y % 32));
            }
        }
    }

    /// <summary>
    /// There is no null test here, so chunk must be non-null; neighbours are reached with the same
    /// shift stepping.
    /// </summary>
    public bool GetMusicMark(Chunk chunk, int x, int y)
    {
        if (x >= 0 && x < 32 && y >= 0 && y < 32)
        {
            return chunk.GetMusicMark(x, y);
        }

        int changeChunkX = x >> 5;
        int changeChunkY = y >> 5;
        x = Mathf.Abs((changeChunkX << 5) - x);
        y = Mathf.Abs((changeChunkY << 5) - y);

        chunk = GetChunk(chunk.ChunkId.x + changeChunkX, chunk.ChunkId.y + changeChunkY);
        return chunk != null && chunk.GetMusicMark(x, y);
    }

    /// <summary>
    /// Writes are dropped when the chunk is missing; index errors are logged.
    /// </summary>
    public void SetMusicMark(int x, int y, bool value)
    {
        chunks.TryGetValue(Utils.ConvertToKey(Mathf.FloorToInt(x / 32), Mathf.FloorToInt(y / 32)), out Chunk chunk);
        if (chunk)
        {
            try
            {
                chunk.SetMusicMark(x % 32, y % 32, value);
            }
            catch (System.IndexOutOfRangeException)
            {
                Debug.Log(x + "  " + y);
                Debug.LogWarning((x % 32) + "   " + (y % 32));
            }
        }
    }

    /// <summary>
    /// chunk must be non-null; a missing neighbour reads false.
    /// </summary>
    public bool GetShowName(Chunk chunk, int x, int y)
    {
        if (x >= 0 && x < 32 && y >= 0 && y < 32)
        {
            return chunk.GetShowName(x, y);
        }

        int changeChunkX = x >> 5;
        int changeChunkY = y >> 5;
        x = Mathf.Abs((changeChunkX << 5) - x);
        y = Mathf.Abs((changeChunkY << 5) - y);

        chunk = GetChunk(chunk.ChunkId.x + changeChunkX, chunk.ChunkId.y + changeChunkY);
        return chunk != null && chunk.GetShowName(x, y);
    }

    public void SetShowName(int x, int y, bool value)
    {
        chunks.TryGetValue(Utils.ConvertToKey(Mathf.FloorToInt(x / 32), Mathf.FloorToInt(y / 32)), out Chunk chunk);
        if (chunk)
        {
            try
            {
                chunk.SetShowName(x % 32, y % 32, value);
            }
            catch (System.IndexOutOfRangeException)
            {
                Debug.Log(x + "  " + y);
                Debug.LogWarning((x % 32) + "   " + (y % 32));
            }
        }
    }

    /// <summary>
    /// chunk must be non-null; a missing neighbour reads false.
    /// </summary>
    public bool GetNotSpawn(Chunk chunk, int x, int y)
    {
        if (x >= 0 && x < 32 && y >= 0 && y < 32)
        {
            return chunk.GetNotSpawn(x, y);
        }

        int changeChunkX = x >> 5;
        int changeChunkY = y >> 5;
        x = Mathf.Abs((changeChunkX << 5) - x);
        y = Mathf.Abs((changeChunkY << 5) - y);

        chunk = GetChunk(chunk.ChunkId.x + changeChunkX, chunk.ChunkId.y + changeChunkY);
        return chunk != null && chunk.GetNotSpawn(x, y);
    }

    public void SetNotSpawn(int x, int y, bool value)
    {
        chunks.TryGetValue(Utils.ConvertToKey(Mathf.FloorToInt(x / 32), Mathf.FloorToInt(y / 32)), out Chunk chunk);
        if (chunk)
        {
            try
            {
                chunk.SetNotSpawn(x % 32, y % 32, value);
            }
            catch (System.IndexOutOfRangeException)
            {
                Debug.Log(x + "  " + y);
                Debug.LogWarning((x % 32) + "   " + (y % 32));
            }
        }
    }

    /// <summary>
    /// Blocked flag by planet coordinates; missing chunks and out-of-range cells read false.
    /// </summary>
    public bool GetBlocked(int x, int y)
    {
        chunks.TryGetValue(Utils.ConvertToKey(Mathf.FloorToInt(x / 32), Mathf.FloorToInt(y / 32)), out Chunk chunk);
        if (chunk)
        {
            try
            {
                return chunk.GetBlocked(x % 32, y % 32);
            }
            catch (System.IndexOutOfRangeException)
            {
                Debug.Log(x + "  " + y);
                Debug.LogWarning((x % 32) + "   " + (y % 32));
            }
        }
        return false;
    }

    /// <summary>
    /// Blocked flag at a chunk-relative cell, stepping into a neighbour outside 0 to 31;
    /// GetBlockedBitmask uses it for border cells.
    /// </summary>
    public bool GetBlocked(Chunk chunk, int x, int y)
    {
        if (!chunk)
        {
            return false;
        }
        
        if (x >= 0 && x < 32 && y >= 0 && y < 32)
        {
            return chunk.GetBlocked(x, y);
        }

        int changeChunkX = Mathf.FloorToInt(x / 32f);
        int changeChunkY = Mathf.FloorToInt(y / 32f);
        x = Mathf.Abs(changeChunkX * 32 - x);
        y = Mathf.Abs(changeChunkY * 32 - y);

        chunk = GetChunk(chunk.ChunkId.x + changeChunkX, chunk.ChunkId.y + changeChunkY);
        return chunk != null && chunk.GetBlocked(x, y);
    }

    /// <summary>
    /// Writes are dropped when the chunk is missing; index errors are logged with the coordinates.
    /// </summary>
    public void SetBlocked(int x, int y, bool value)
    {
        chunks.TryGetValue(Utils.ConvertToKey(Mathf.FloorToInt(x / 32), Mathf.FloorToInt(y / 32)), out Chunk chunk);
        if (chunk)
        {
            try
            {
                chunk.SetBlocked(x % 32, y % 32, value);
            }
            catch (System.IndexOutOfRangeException)
            {
                Debug.Log("Error Setting Blocked: " + x + "  " + y);
                Debug.LogWarning((x % 32) + "   " + (y % 32));
            }
        }
    }

    /// <summary>
    /// Writes are dropped when the chunk is missing; index errors are logged with the coordinates.
    /// </summary>
    public void SetMapLight(int x, int y, byte value)
    {
        chunks.TryGetValue(Utils.ConvertToKey(Mathf.FloorToInt(x / 32), Mathf.FloorToInt(y / 32)), out Chunk chunk);
        if (chunk)
        {
            try
            {
                chunk.SetMapLight(x % 32, y % 32, value);
            }
            catch (System.IndexOutOfRangeException)
            {
                Debug.Log("Error Setting map light: " + x + "  " + y);
                Debug.LogWarning((x % 32) + "   " + (y % 32));
            }
        }
    }

    /// <summary>
    /// Coverage by planet coordinates; missing chunks and out-of-range cells read CoverageID.None.
    /// </summary>
    public CoverageID GetCoverage(int x, int y)
    {
        chunks.TryGetValue(Utils.ConvertToKey(Mathf.FloorToInt(x / 32), Mathf.FloorToInt(y / 32)), out Chunk chunk);
        if (chunk)
        {
            try
            {
                return (CoverageID)chunk.GetCoverage(x % 32, y % 32);
            }
            catch (System.IndexOutOfRangeException)
            {
                Debug.Log(x + "  " + y);
                Debug.LogWarning((x % 32) + "   " + (y % 32));
            }
        }
        return CoverageID.None;
    }

    /// <summary>
    /// Coverage at a chunk-relative cell, stepping into a neighbour outside 0 to 31.
    /// </summary>
    public CoverageID GetCoverage(Chunk chunk, int x, int y)
    {
        if (!chunk)
        {
            return CoverageID.None;
        }
        
        if (x >= 0 && x < 32 && y >= 0 && y < 32)
        {
            return (CoverageID)chunk.GetCoverage(x, y);
        }

        int changeChunkX = Mathf.FloorToInt(x / 32f);
        int changeChunkY = Mathf.FloorToInt(y / 32f);
        x = Mathf.Abs(changeChunkX * 32 - x);
        y = Mathf.Abs(changeChunkY * 32 - y);

        chunk = GetChunk(chunk.ChunkId.x + changeChunkX, chunk.ChunkId.y + changeChunkY);
        if (chunk != null)
        {
            return (CoverageID)chunk.GetCoverage(x, y);
        }
        return CoverageID.None;
    }

    /// <summary>
    /// Converts the enum to its ushort value and defers to the ushort overload.
    /// </summary>
    public void SetCoverage(Chunk chunk, int x, int y, CoverageID id)
    {
        SetCoverage(chunk, x, y, (ushort)id);
    }

    /// <summary>
    /// A null chunk or a missing neighbour makes the write a no-op.
    /// </summary>
    public void SetCoverage(Chunk chunk, int x, int y, ushort id)
    {
        if (!chunk)
        {
            return;
        }

        if (x >= 0 && x < 32 && y >= 0 && y < 32)
        {
            chunk.SetCoverage(x, y, id);
            return;
        }

        int changeChunkX = Mathf.FloorToInt(x / 32f);
        int changeChunkY = Mathf.FloorToInt(y / 32f);
        x = Mathf.Abs(changeChunkX * 32 - x);
        y = Mathf.Abs(changeChunkY * 32 - y);

        chunk = GetChunk(chunk.ChunkId.x + changeChunkX, chunk.ChunkId.y + changeChunkY);
        if (chunk != null)
        {
            chunk.SetCoverage(x, y, id);
        }
    }
    
    /// <summary>
    /// Returns quietly when the chunk is missing; index errors are logged.
    /// </summary>
    public void SetCoverage(int x, int y, ushort id)
    {
        chunks.TryGetValue(Utils.ConvertToKey(Mathf.FloorToInt(x / 32), Mathf.FloorToInt(y / 32)), out Chunk chunk);
        if (chunk == null)
        {
            return;
        }

        try
        {
            chunk.SetCoverage(x % 32, y % 32, id);
        }
        catch (System.IndexOutOfRangeException)
        {
            Debug.Log(x + "  " + y);
            Debug.LogWarning((x % 32) + "   " + (y % 32));
        }
    }

    /// <summary>
    /// Writes CoverageID.None only where a coverage is present, so empty cells are left untouched.
    /// </summary>
    public void RemoveCoverageIfFound(Chunk chunk, int x, int y)
    {
        if (!chunk)
        {
            return;
        }

        if (x >= 0 && x < 32 && y >= 0 && y < 32)
        {
            if (chunk.GetCoverage(x, y) != (ushort)CoverageID.None)
            {
                chunk.SetCoverage(x, y, CoverageID.None);
            }
            return;
        }

        int changeChunkX = Mathf.FloorToInt(x / 32f);
        int changeChunkY = Mathf.FloorToInt(y / 32f);
        x = Mathf.Abs(changeChunkX * 32 - x);
        y = Mathf.Abs(changeChunkY * 32 - y);

        chunk = GetChunk(chunk.ChunkId.x + changeChunkX, chunk.ChunkId.y + changeChunkY);
        if (chunk != null)
        {
            if (chunk.GetCoverage(x, y) != (ushort)CoverageID.None)
            {
                chunk.SetCoverage(x, y, CoverageID.None);
            }
        }
    }

    /// <summary>
    /// Registered block by planet coordinates; a missing chunk gives the default value.
    /// </summary>
    public BlockItemMarked GetRegisteredBlock(Vector2i planetCoord)
    {
        return GetRegisteredBlock(planetCoord.x, planetCoord.y);
    }

    public BlockItemMarked GetRegisteredBlock(int x, int y)
    {
        chunks.TryGetValue(Utils.ConvertToKey(Mathf.FloorToInt(x / 32), Mathf.FloorToInt(y / 32)), out Chunk chunk);
        if (chunk)
        {
            return GetRegisteredBlock(chunk, x % 32, y % 32);
        }
        return default;
    }

    /// <summary>
    /// Reads the chunk's registeredBlocks array directly, stepping into a neighbour outside 0 to
    /// 31; a missing chunk gives the default value.
    /// </summary>
    public BlockItemMarked GetRegisteredBlock(Chunk chunk, int x, int y)
    {
        if (!chunk)
        {
            return default;
        }

        if (x >= 0 && x < 32 && y >= 0 && y < 32)
        {
            return chunk.registeredBlocks[x, y];
        }

        int changeChunkX = Mathf.FloorToInt(x / 32f);
        int changeChunkY = Mathf.FloorToInt(y / 32f);
        x = Mathf.Abs(changeChunkX * 32 - x);
        y = Mathf.Abs(changeChunkY * 32 - y);

        chunk = GetChunk(chunk.ChunkId.x + changeChunkX, chunk.ChunkId.y + changeChunkY);
        if (chunk != null)
        {
            return chunk.registeredBlocks[x, y];
        }

        return default;
    }

    /// <summary>
    /// Writes straight into registeredBlocks, stepping into a neighbour when needed; a missing
    /// chunk drops the write.
    /// </summary>
    public void SetRegisteredBlock(Chunk chunk, int x, int y, BlockItemMarked marked)
    {
        if (!chunk)
        {
            return;
        }

        if (x >= 0 && x < 32 && y >= 0 && y < 32)
        {
            chunk.registeredBlocks[x, y] = marked;
            return;
        }

        int changeChunkX = Mathf.FloorToInt(x / 32f);
        int changeChunkY = Mathf.FloorToInt(y / 32f);
        x = Mathf.Abs(changeChunkX * 32 - x);
        y = Mathf.Abs(changeChunkY * 32 - y);

        chunk = GetChunk(chunk.ChunkId.x + changeChunkX, chunk.ChunkId.y + changeChunkY);
        if (chunk != null)
        {
            chunk.registeredBlocks[x, y] = marked;
        }
    }

    /// <summary>
    /// Forwards to the owning chunk, stepping into a neighbour outside 0 to 31; a missing chunk
    /// drops the call.
    /// </summary>
    public void AddIndestructibleBlock(WorldItem worldItem, Chunk chunk, int x, int y, bool isBack)
    {
        if (!chunk)
        {
            return;
        }

        if (x >= 0 && x < 32 && y >= 0 && y < 32)
        {
            chunk.AddIndestructibleBlock(worldItem, x, y, isBack);
            return;
        }

        int changeChunkX = Mathf.FloorToInt(x / 32f);
        int changeChunkY = Mathf.FloorToInt(y / 32f);
        x = Mathf.Abs(changeChunkX * 32 - x);
        y = Mathf.Abs(changeChunkY * 32 - y);

        chunk = GetChunk(chunk.ChunkId.x + changeChunkX, chunk.ChunkId.y + changeChunkY);
        if (chunk != null)
        {
            chunk.AddIndestructibleBlock(worldItem, x, y, isBack);
        }
    }

    /// <summary>
    /// Same stepping as AddIndestructibleBlock; a missing chunk drops the call.
    /// </summary>
    public void RemoveIndestructibleBlock(WorldItem worldItem, Chunk chunk, int x, int y, bool isBack)
    {
        if (!chunk)
        {
            return;
        }

        if (x >= 0 && x < 32 && y >= 0 && y < 32)
        {
            chunk.RemoveIndestructibleBlock(worldItem, x, y, isBack);
            return;
        }

        int changeChunkX = Mathf.FloorToInt(x / 32f);
        int changeChunkY = Mathf.FloorToInt(y / 32f);
        x = Mathf.Abs(changeChunkX * 32 - x);
        y = Mathf.Abs(changeChunkY * 32 - y);

        chunk = GetChunk(chunk.ChunkId.x + changeChunkX, chunk.ChunkId.y + changeChunkY);
        if (chunk != null)
        {
            chunk.RemoveIndestructibleBlock(worldItem, x, y, isBack);
        }
    }

    /// <summary>
    /// A missing chunk reads false.
    /// </summary>
    public bool IsIndestructibleBlock(Chunk chunk, int x, int y, bool isBack)
    {
        if (!chunk)
        {
            return false;
        }

        if (x >= 0 && x < 32 && y >= 0 && y < 32)
        {
            return chunk.IsIndestructibleBlock(x, y, isBack);
        }

        int changeChunkX = Mathf.FloorToInt(x / 32f);
        int changeChunkY = Mathf.FloorToInt(y / 32f);
        x = Mathf.Abs(changeChunkX * 32 - x);
        y = Mathf.Abs(changeChunkY * 32 - y);

        chunk = GetChunk(chunk.ChunkId.x + changeChunkX, chunk.ChunkId.y + changeChunkY);
        return chunk != null && chunk.IsIndestructibleBlock(x, y, isBack);
    }

    /// <summary>
    /// Converts to planet coordinates first; a null chunk gives BiomeID.None.
    /// </summary>
    public BiomeID GetBiome(Chunk chunk, int x, int y)
    {
        if (!chunk)
            return BiomeID.None;

        return GetBiome(chunk.ChunkId.x * 32 + x, chunk.ChunkId.y * 32 + y);
    }

    /// <summary>
    /// Returns the first surface biome in list order whose displaced borders strictly bracket x.
    /// The displacement is evaluated at y plus the border position, so a border shifts with height.
    /// Points outside every range get biomeDefault.
    /// </summary>
    public BiomeID GetBiome(int x, int y)
    {
        // Esto es un try de tener los biomas de superficie en una unica lista.

        for (int i = 0; i < surfaceBiomes.Count; i++)
        {
            SurfaceBiome sb = surfaceBiomes[i];
            int startPos = BiomeGeneration.BiomeBorderDisplacement(y + sb.startPos) + sb.startPos,
                endPos = BiomeGeneration.BiomeBorderDisplacement(y + sb.endPos) + sb.endPos;
            if (x > startPos && x < endPos)
            {
                return sb.biomeId;
            }
        }

        return biomeDefault;
    }

    /// <summary>
    /// Map regions report the map's biome; otherwise the biome at the player's planet position.
    /// </summary>
    public BiomeID GetPlayerBiome()
    {
        if (map != null)
            return map.ReferenceBiome;
        var playerCoord = GetPlanetPosition(GameManager.Instance.player.transform.position);
        return GetBiome(playerCoord.x, playerCoord.y);
    }

    /// <summary>
    /// Reports a blend near biome edges. Within biomeInterpolation blocks after a start it blends
    /// from the previous biome, or the default, into this one; within that distance after an end,
    /// from this biome into the default. The weight is distance over biomeInterpolation: start 100,
    /// interpolation 20 and x 105 give 0.25. Elsewhere both ids are None with weight 0, and an
    /// interpolation of 0 matches no range, so the division never sees 0.
    /// </summary>
    public NearbyBiome GetNearbyBiome(int x)
    {
        // Esto es un try de tener los biomas de superficie en una unica lista.

        for (int i = 0; i < surfaceBiomes.Count; i++)
        {
            SurfaceBiome sb = surfaceBiomes[i];
            if (x > sb.startPos && x < sb.startPos + biomeInterpolation)
            {
                BiomeID left = sb.previousBiomeId;
                if (left == BiomeID.None)
                {
                    left = biomeDefault;
                }

                return new NearbyBiome(left, sb.biomeId, (float)(x - sb.startPos) / biomeInterpolation);
            }
        }

        for (int i = 0; i < surfaceBiomes.Count; i++)
        {
            SurfaceBiome sb = surfaceBiomes[i];
            if (x > sb.endPos && x < sb.endPos + biomeInterpolation)
            {
                return new NearbyBiome(sb.biomeId, biomeDefault, (float)(x - sb.endPos) / biomeInterpolation);
            }
        }

        return new NearbyBiome(BiomeID.None, BiomeID.None, 0);
    }

    /// <summary>
    /// Map regions report the map's biome; otherwise the biome at posReference, or None when that
    /// chunk is not loaded.
    /// </summary>
    public BiomeID ReferenceBiome
	{
		get
		{
            if (map != null)
                return map.ReferenceBiome;

            ChunkBlock cb = GetChunkBlock(posReference.position);
            if (cb.chunk)
				return GetBiome(cb.chunk.ChunkId.x * 32 + cb.x, cb.chunk.ChunkId.y * 32 + cb.y);
			return BiomeID.None;
        }
    }

    /// <summary>
    /// Finds a biome edge within biomeInterpolation blocks of x. End edges come first and yield the
    /// biome starting exactly at that end, or the default if none does; start edges then yield the
    /// biome starting there; no edge in range gives a default BiomeShift. With an end at 200,
    /// interpolation 10 and x 195, a biome starting at 200 is returned, else biomeDefault, both at
    /// 200.
    /// </summary>
    public BiomeShift NearBiomeShift(int x)
	{
		// Esto es un try
		for (int i = 0; i < surfaceBiomes.Count; i++)
		{
            SurfaceBiome sb = surfaceBiomes[i];
            if (sb.endPos - x >= -biomeInterpolation && sb.endPos - x <= biomeInterpolation)
			{
				for (int j = 0; j < surfaceBiomes.Count; j++)
				{
					SurfaceBiome sb2 = surfaceBiomes[j];
					if (sb2.startPos == sb.endPos)
					{
						return new BiomeShift(sb2.biomeId, sb.endPos);
					}
                }
				return new BiomeShift(biomeDefault, sb.endPos);
            }
        }
        //Si viene aquĂ­ quiere decir que ha salido del array surfaceBiomes.

		for (int i = 0; i < surfaceBiomes.Count; i++)
		{
            SurfaceBiome sb = surfaceBiomes[i];
            //Estos dos fors diferentes son necesarios, no puedes tener el for afuera y un if dentro preguntando por el endPos o el startPos ya que dependera del orden de los surfaceBiomes para determinar los lĂ­mites entre los biomas.
            if (sb.startPos - x >= -biomeInterpolation && sb.startPos - x <= biomeInterpolation)
			{
				return new BiomeShift(sb.biomeId, sb.startPos);
			}
        }

        //Si viene aqui es porque el nearBiome no entro en ningĂșn bioma.
        return new BiomeShift();
    }

    /// <summary>
    /// Samples Simplex.Generate at h / scale and returns an int: absolute mode takes |value * mag|,
    /// otherwise (value + 1) / 2 * mag maps -1 to 0 and 1 to mag. value 0.5 and mag 10 gives 7.5,
    /// truncated to 7.
    /// </summary>
    private int Simplex1D(float h, float scale, float mag, bool absolute = false)
    {
        float value = Simplex.Generate(h / scale);

        if (absolute)
        {
            return (int)Mathf.Abs(value * mag);
        }
        else
        {
            return (int)((value + 1) / 2 * mag);
        }
    }
    #region Liquid

    /// <summary>
    /// Type and mass at a chunk-relative cell, stepping into a neighbour outside 0 to 31; a missing
    /// chunk reads no liquid with mass 0. It reads liquidMass, not the newLiquidMass buffer the
    /// flow step writes.
    /// </summary>
    public LiquidBlock GetLiquid(Chunk chunk, int x, int y)
    {
        if (!chunk)
        {
            return new LiquidBlock(LiquidID.None, 0);
        }

        if (x < 0 || x >= 32 || y < 0 || y >= 32)
        {
            int changeChunkX = Mathf.FloorToInt(x / 32f);
            int changeChunkY = Mathf.FloorToInt(y / 32f);
            x = Mathf.Abs(changeChunkX * 32 - x);
            y = Mathf.Abs(changeChunkY * 32 - y);

            chunk = GetChunk(chunk.ChunkId.x + changeChunkX, chunk.ChunkId.y + changeChunkY);
        }

        if (chunk != null)
        {
            return new LiquidBlock(chunk.liquidType[x, y], chunk.liquidMass[x, y]);
        }

        return new LiquidBlock(LiquidID.None, 0);
    }

    /// <summary>
    /// Planet-coordinate write through the chunk's SetLiquid; a missing chunk or index error gives
    /// false.
    /// </summary>
    public bool SetLiquid(int x, int y, LiquidID type, ushort quantity)
    {
        chunks.TryGetValue(Utils.ConvertToKey(Mathf.FloorToInt(x / 32), Mathf.FloorToInt(y / 32)), out Chunk chunk);
        if (chunk != null)
        {
            try
            {
                return chunk.SetLiquid(x % 32, y % 32, type, quantity);
            }
            catch (System.IndexOutOfRangeException)
            {
                Debug.Log(x + "  " + y);
                Debug.LogWarning((x % 32) + "   " + (y % 32));
            }
        }
        return false;
    }

    /// <summary>
    /// Moves flow units of liquid from a cell to a neighbour, possibly in another chunk. Mass is
    /// taken from and added to newLiquidMass, and to liquidMass too when changeMassDirectly is set.
    /// Nothing happens when the target chunk is missing or not rendered.
    /// </summary>
    public void FlowLiquidMass(Chunk fromChunk, int toX, int toY, int fromX, int fromY, ushort flow, bool changeMassDirectly = false)
    {
        Direction direction;
        // Direction only steers splash particles: down when the source is higher, else right or
        // left; an upward move is None and emits none.
        if (fromY > toY) direction = Direction.Down;
        else if (fromX < toX) direction = Direction.Right;
        else if (fromX > toX) direction = Direction.Left;
        else direction = Direction.None;

        Chunk toChunk = fromChunk;
        if (toX < 0 || toX >= 32 || toY < 0 || toY >= 32)
        {
            int changeChunkX = Mathf.FloorToInt(toX / 32f);
            int changeChunkY = Mathf.FloorToInt(toY / 32f);
            toX = Mathf.Abs(changeChunkX * 32 - toX);
            toY = Mathf.Abs(changeChunkY * 32 - toY);

            toChunk = GetChunk(toChunk.ChunkId.x + changeChunkX, toChunk.ChunkId.y + changeChunkY);
        }

        if (toChunk != null && toChunk.Rendered)
        {
            if (changeMassDirectly)
            {
                // Masses are ushort, so the subtraction is clamped at 0 rather than wrapping to a
                // large value.
                if (fromChunk.liquidMass[fromX, fromY] < flow)
                {
                    fromChunk.liquidMass[fromX, fromY] = 0;
                }
                else
                {
                    fromChunk.liquidMass[fromX, fromY] -= flow;
                }
                toChunk.liquidMass[toX, toY] += flow;
            }

            if (fromChunk.newLiquidMass[fromX, fromY] < flow)
            {
                fromChunk.newLiquidMass[fromX, fromY] = 0;
            }
            else
            {
                fromChunk.newLiquidMass[fromX, fromY] -= flow;
            }
            toChunk.newLiquidMass[toX, toY] += flow;

            if (direction != Direction.None)
            {
                // Splashes appear only where the source or target cell is shallow (mass under 80),
                // the flow exceeds 5, the source chunk is on screen, and the liquid is water.
                if (fromChunk.liquidMass[fromX, fromY] < 80 || toChunk.liquidMass[toX, toY] < 80)
                {
                    if (flow > 5 && fromChunk.IsVisible(7f))
                    {
                        LiquidID typeId = fromChunk.liquidType[fromX, fromY];
                        if (typeId == LiquidID.Water)
                        {
                            // Normalize of the target mass over 0 to 100, times 0.25, lifts the
                            // emitter within the cell as it fills; the two emitters sit at depths
                            // -0.2 and -0.1.
                            waterSpitParticles.EmitSpit(flow, toChunk.cachedPos + new Vector3(toX * 0.5f + 0.25f, toY * 0.5f + Utils.Normalize(toChunk.liquidMass[toX, toY], 0, 100) * 0.5f * 0.5f, -0.2f), direction);
                            waterSpitInWater.EmitSpit(flow, toChunk.cachedPos + new Vector3(toX * 0.5f + 0.25f, toY * 0.5f + Utils.Normalize(toChunk.liquidMass[toX, toY], 0, 100) * 0.5f * 0.5f, -0.1f), direction, true, 0.9f, 1.2f);
                        }
                    }
                }
            }
            
            // An empty target takes the source's liquid type; a source whose pending mass reaches
            // 0 loses its type.
            if (toChunk.liquidType[toX, toY] == LiquidID.None)
            {
                toChunk.liquidType[toX, toY] = fromChunk.liquidType[fromX, fromY];
            }
            if (fromChunk.newLiquidMass[fromX, fromY] <= 0)
            {
                fromChunk.liquidType[fromX, fromY] = LiquidID.None;
            }

            // A world item flagged disableOnWater in the target cell is switched off as liquid
            // enters.
            var marked = toChunk.registeredBlocks[toX, toY];
            if (marked.type != 0 && marked.worldItem.disableOnWater)
            {
                marked.worldItem.Deactivate(false);
            }

            // In the editor both cells are also written into the map so the edit is kept with it.
            if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.MapEditor)
            {
                map.SetLiquid(fromChunk.liquidType[fromX, fromY], fromChunk.newLiquidMass[fromX, fromY], GetPlanetPosition(fromChunk, fromX, fromY));
                map.SetLiquid(toChunk.liquidType[toX, toY], toChunk.newLiquidMass[toX, toY], GetPlanetPosition(toChunk, toX, toY));
            }
        }
    }

    /// <summary>
    /// Sets only the pending newLiquidMass, not liquidMass; a missing chunk drops the write.
    /// </summary>
    public void SetLiquidMass(Chunk chunk, int x, int y, ushort mass)
    {
        if (!chunk)
        {
            return;
        }

        if (x < 0 || x >= 32 || y < 0 || y >= 32)
        {
            int changeChunkX = Mathf.FloorToInt(x / 32f);
            int changeChunkY = Mathf.FloorToInt(y / 32f);
            x = Mathf.Abs(changeChunkX * 32 - x);
            y = Mathf.Abs(changeChunkY * 32 - y);

            chunk = GetChunk(chunk.ChunkId.x + changeChunkX, chunk.ChunkId.y + changeChunkY);
        }
        
        if (chunk != null)
        {
            chunk.newLiquidMass[x, y] = mass;
        }
    }

    #endregion
    
    /// <summary>
    /// Main-thread pump: builds queued triggers and checkpoints, recycles cleared chunks, moves due
    /// chunks from the wait queue to the save queue, and runs one liquid phase.
    /// </summary>
    private void Update()
    {
        if (clearMapTriggers)
        {
            DoClearMapTriggers();
        }

        // Each request becomes a stay or one-shot trigger; position is set after size, as in Load.
        while (triggersToAdd.Count > 0)
        {
            TriggerData triggerData = triggersToAdd.Dequeue();
            Trigger temp;
            if (triggerData.constant)
            {
                temp = AddTriggerStay();
            }
            else
            {
                temp = AddTrigger();
            }
            temp.onlyPlayer = triggerData.onlyPlayer;
            temp.Size = triggerData.size;
            temp.activationCondition = triggerData.activationCondition;
            temp.actions = triggerData.actions;
            temp.Position = triggerData.position;
        }

		// startPositions grows once by the whole batch, then each new checkpoint fills the next
		// slot: 4 entries plus 2 queued give 6, filled at indices 4 and 5.
		if (checkpointsToAdd.Count > 0)
		{
			int lastLength = startPositions.Length;
			System.Array.Resize(ref startPositions, lastLength + checkpointsToAdd.Count);
			while (checkpointsToAdd.Count > 0)
            {
				CheckpointData data = checkpointsToAdd.Dequeue();
                Checkpoint temp = AddCheckpoint();
                temp.ID = data.id;
                temp.reset = data.reset;
                temp.actions = data.actions;
                temp.root = data.root;
                temp.PlanetPosition = data.position;
                Vector2i pos = temp.PlanetPosition;
                startPositions[lastLength] = new StartPos(temp.ID, pos.x, pos.y);
                lastLength++;
            }
        }

        // esto limpia los chunks
        if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.MapEditor)
        {
            // Editor window from the camera: the view rectangle is padded 32 units on each side,
            // its size doubled, divided by 8, rounded up, then halved. A 20 by 12 view becomes 84
            // by 76, giving 21 and 19, so xDif 10 and yDif 9.
            Vector3 worldMin = Utils.CamMain.ViewportToWorldPoint(new Vector3(0, 0));
            Vector3 worldMax = Utils.CamMain.ViewportToWorldPoint(new Vector3(1, 1));
            const float offset = 32;
            worldMin.x -= offset;
            worldMin.y -= offset;
            worldMax.x += offset;
            worldMax.y += offset;
            xDif = Mathf.CeilToInt((worldMax.x - worldMin.x) * 2f / 8.0f) / 2;
            yDif = Mathf.CeilToInt((worldMax.y - worldMin.y) * 2f / 8.0f) / 2;

            // The editor recycles up to ten cleared chunks per frame and play mode one, spreading
            // ClearToPool work over frames.
            for (int i = 0; i < Mathf.Min(10, chunksToClear.Count); i++)
            {
                chunksToClear.Dequeue().ClearToPool();
            }
        }
        else
        {
            if (chunksToClear.Count > 0)
            {
                chunksToClear.Dequeue().ClearToPool();
            }

            // At most five waiting chunks are checked per frame, each against Time.time; a chunk
            // not yet due goes to the back of the wait queue.
            for (int i = 0; i < Mathf.Min(5, chunkWaitQueue.Count); i++)
            {
                Chunk chunk = chunkWaitQueue.Dequeue();
                if (chunk.IsFree || Time.time > chunk.nextTimeToSave)
                {
                    //Agrega el chunk a la cola de guardado para que se guarde en el siguiente ciclo de guardado.
                    chunkSaveQueue.Enqueue(chunk);
                }
                else
                {
                    //Si no es liberado ni puede guardarse sigue esperando a ser guardado.
                    chunkWaitQueue.Enqueue(chunk);
                }
            }
        }

		//Flow Liquid cell update
		updateCounter++;
        // Liquid runs as three phases on consecutive frames, flow, then mass update, then
        // rendering, so each phase runs every third frame.
        if (updateCounter == 1)
        {
            FlowLiquid();
        }
        if (updateCounter == 2)
        {
            UpdateLiquidMass();
        }
        if (updateCounter == 3)
        {
            UpdateLiquidRender();

            updateCounter = 0;
        }
    }

    /// <summary>
    /// Only rendered chunks take part in each liquid phase.
    /// </summary>
    public void FlowLiquid()
	{
        foreach (var kv in chunks)
        {
            Chunk chunk = kv.Value;
            if (chunk.Rendered)
            {
                chunk.FlowLiquid();
            }
        }
    }

    public void UpdateLiquidMass()
	{
        foreach (var kv in chunks)
        {
            Chunk chunk = kv.Value;
            if (chunk.Rendered)
            {
                chunk.UpdateLiquidMass();
            }
        }
    }

    /// <summary>
    /// Rebuilds liquid visuals only for rendered, on-screen chunks flagged NeedUpdateLiquid.
    /// </summary>
    public void UpdateLiquidRender()
    {
        foreach (var kv in chunks)
        {
            Chunk chunk = kv.Value;
            if (chunk.Rendered && chunk.NeedUpdateLiquid && chunk.IsVisible(7f))
            {
                chunk.UpdateLiquid();
            }
        }
    }
    
    /// <summary>
    /// Rechecks items that may rest on the changed cell. A cell on a chunk edge is also checked in
    /// the neighbour, expressed in that neighbour's frame: y = 31 becomes y = -1 in the chunk
    /// above, x = 0 becomes 32 in the chunk to the left. A corner cell checks two neighbours but
    /// not the diagonal one.
    /// </summary>
    public void RemoveItemIfNeeded(Chunk chunk, int x, int y, bool isBack)
    {
		if (!chunk)
        {
            return;
        }

        InternalRemoveItemIfNeeded(chunk, x, y, isBack);
        if (y == 31)
        {
            InternalRemoveItemIfNeeded(GetChunk(chunk.ChunkId.x, chunk.ChunkId.y + 1), x, -1, isBack);
        }

        if (y == 0)
        {
            InternalRemoveItemIfNeeded(GetChunk(chunk.ChunkId.x, chunk.ChunkId.y - 1), x, 32, isBack);
        }

        if (x == 31)
        {
            InternalRemoveItemIfNeeded(GetChunk(chunk.ChunkId.x + 1, chunk.ChunkId.y), -1, y, isBack);
        }
        if (x == 0)
        {
            InternalRemoveItemIfNeeded(GetChunk(chunk.ChunkId.x - 1, chunk.ChunkId.y), 32, y, isBack);
        }
    }

    //Funcion para destruir items base en los datos del chunk y no en objetos.
    private void InternalRemoveItemIfNeeded(Chunk chunk, int x, int y, bool isBack)
    {
        // Each item lists alternatives in neededBlocks, each a set of cells relative to the item.
        // An alternative breaks when one of its cells for the current layer, front or back, is (x,
        // y). With no intact alternative the item is removed; with intact ones but a broken one,
        // Rematch decides and a failure removes it. An item with an empty neededBlocks list has no
        // intact alternative and is removed.
        List<WorldItem> toRemove = new List<WorldItem>();
        if (chunk)
        {
            for (int i = 0; i < chunk.items.Count; i++)
            {
                WorldItem item = chunk.items[i];
                bool neededFull = false;
                bool hasAnotherNeededAlternative = false;
                for (int j = 0; j < item.misc.neededBlocks.Count; j++)
                {
                    bool neededAlternative = true;
                    for (int k = 0; k < item.misc.neededBlocks[j].neededSet.Count; k++)
                    {
                        NeededBlock a = item.misc.neededBlocks[j].neededSet[k];
                        if ((isBack && (a.type == NeededType.BackNeeded || a.type == NeededType.BackNeededIndestructible)) ||
                            (!isBack && (a.type == NeededType.Needed || a.type == NeededType.NeededIndestructible)))
                        {
                            if (a.x + item.x == x && a.y + item.y == y)
                            {
                                neededAlternative = false;
                                neededFull = true;
                            }
                        }
                    }
                    if (neededAlternative == true)
                    {
                        hasAnotherNeededAlternative = true;
                    }
                }
                if (hasAnotherNeededAlternative == false)
                {
                    toRemove.Add(item);
                }
                else if (neededFull == true)
                {
                    if (!item.Rematch())
                    {
                        toRemove.Add(item);
                    }
                }
            }
            // Removal waits until the scan ends so chunk.items is not changed while it is being
            // indexed.
            for (int i = 0; i < toRemove.Count; i++)
            {
                chunk.RemoveItem(toRemove[i]);
            }
        }
    }

    //Obtiene un bloque por coordenadas planetarias y por chunk.
    public BlockID GetBlock(Vector2i planetCoord, bool isBack = false)
    {
        // Planet-coordinate block read in the front or back layer.
        return GetBlock(planetCoord.x, planetCoord.y, isBack);
    }

    /// <summary>
    /// A missing chunk and an out-of-range cell both read BlockID.None, without logging.
    /// </summary>
    public BlockID GetBlock(int x, int y, bool isBack = false)
    {
        chunks.TryGetValue(Utils.ConvertToKey(Mathf.FloorToInt(x / 32), Mathf.FloorToInt(y / 32)), out Chunk chunk);
        if (chunk == null)
        {
            return BlockID.None;
        }
        try
        {
            if (isBack)
            {
                return (BlockID)chunk.GetBackBlock(x % 32, y % 32);
            }
            else
            {
                return (BlockID)chunk.GetBlock(x % 32, y % 32);
            }
        }
        catch (System.IndexOutOfRangeException)
        {
            return BlockID.None;
        }
    }

    /// <summary>
    /// Places an item by planet coordinates; a missing chunk or index error gives null.
    /// </summary>
    public WorldItem SetItem(int x, int y, Misc item, bool checkMarking = true, SideDirection sideDirection = SideDirection.Left, bool placedByPlayer = true, bool markToSave = true)
    {
        chunks.TryGetValue(Utils.ConvertToKey(Mathf.FloorToInt(x / 32), Mathf.FloorToInt(y / 32)), out Chunk chunk);
        if (chunk == null)
        {
            return null;
        }
        try
        {
            return chunk.SetItem(x % 32, y % 32, item, checkMarking, sideDirection, placedByPlayer, markToSave, true);
        }
        catch (System.IndexOutOfRangeException)
        {
            Debug.Log(x + "  " + y);
            Debug.LogWarning((x % 32) + "   " + (y % 32));
        }
        return null;
    }

    /// <summary>
    /// Places an item at a chunk-relative cell, stepping into a neighbour outside 0 to 31; a
    /// missing chunk gives null.
    /// </summary>
    public WorldItem SetItem(Chunk chunk, int x, int y, Misc item, bool checkMarking = true, SideDirection sideDirection = SideDirection.Left, bool placedByPlayer = true, bool markToSave = true)
    {
        if (!chunk)
        {
            return null;
        }

        if (x >= 0 && x < 32 && y >= 0 && y < 32)
        {
            return chunk.SetItem(x % 32, y % 32, item, checkMarking, sideDirection, placedByPlayer, markToSave, true);
        }

        int changeChunkX = Mathf.FloorToInt(x / 32f);
        int changeChunkY = Mathf.FloorToInt(y / 32f);
        x = Mathf.Abs(changeChunkX * 32 - x);
        y = Mathf.Abs(changeChunkY * 32 - y);

        chunk = GetChunk(chunk.ChunkId.x + changeChunkX, chunk.ChunkId.y + changeChunkY);
        if (chunk != null)
        {
            return chunk.SetItem(x % 32, y % 32, item, checkMarking, sideDirection, placedByPlayer, markToSave, true);
        }
        return null;
    }

    //Obtiene el ByteMask de un bloque a partir de los bloques adyacentes.
    public byte GetBlockedBitmask(Chunk chunk, int x, int y)
    {
        // Eight-neighbour mask: 1 up, 2 down, 4 left, 8 right, 16 up-left, 32 up-right, 64
        // down-left, 128 down-right. Cells 1 to 30 read the chunk directly since every neighbour
        // is inside it; border cells go through the Region getters, where a missing chunk counts
        // as unset. Blocked above and to the left gives 5.
        byte mask = 0;
        if (x > 0 && x < 31 && y > 0 && y < 31)
        {
            if (chunk.GetBlocked(x, y + 1))
            {
                mask |= 1;
            }
            if (chunk.GetBlocked(x, y - 1))
            {
                mask |= 2;
            }
            if (chunk.GetBlocked(x - 1, y))
            {
                mask |= 4;
            }
            if (chunk.GetBlocked(x + 1, y))
            {
                mask |= 8;
            }
            if (chunk.GetBlocked(x - 1, y + 1))
            {
                mask |= 16;
            }
            if (chunk.GetBlocked(x + 1, y + 1))
            {
                mask |= 32;
            }
            if (chunk.GetBlocked(x - 1, y - 1))
            {
                mask |= 64;
            }
            if (chunk.GetBlocked(x + 1, y - 1))
            {
                mask |= 128;
            }
        }
        else
        {
            if (GetBlocked(chunk, x, y + 1))
            {
                mask |= 1;
            }
            if (GetBlocked(chunk, x, y - 1))
            {
                mask |= 2;
            }
            if (GetBlocked(chunk, x - 1, y))
            {
                mask |= 4;
            }
            if (GetBlocked(chunk, x + 1, y))
            {
                mask |= 8;
            }
            if (GetBlocked(chunk, x - 1, y + 1))
            {
                mask |= 16;
            }
            if (GetBlocked(chunk, x + 1, y + 1))
            {
                mask |= 32;
            }
            if (GetBlocked(chunk, x - 1, y - 1))
            {
                mask |= 64;
            }
            if (GetBlocked(chunk, x + 1, y - 1))
            {
                mask |= 128;
            }
        }
        return mask;
    }

    /// <summary>
    /// Same bit layout as GetBlockedBitmask, built from the building flag.
    /// </summary>
    public byte GetBuildingBitmask(Chunk chunk, int x, int y)
    {
        byte mask = 0;
        if (x > 0 && x < 31 && y > 0 && y < 31)
        {
            if (chunk.GetBuilding(x, y + 1))
            {
                mask |= 1;
            }
            if (chunk.GetBuilding(x, y - 1))
            {
                mask |= 2;
            }
            if (chunk.GetBuilding(x - 1, y))
            {
                mask |= 4;
            }
            if (chunk.GetBuilding(x + 1, y))
            {
                mask |= 8;
            }
            if (chunk.GetBuilding(x - 1, y + 1))
            {
                mask |= 16;
            }
            if (chunk.GetBuilding(x + 1, y + 1))
            {
                mask |= 32;
            }
            if (chunk.GetBuilding(x - 1, y - 1))
            {
                mask |= 64;
            }
            if (chunk.GetBuilding(x + 1, y - 1))
            {
                mask |= 128;
            }
        }
        else
        {
            if (GetBuilding(chunk, x, y + 1))
            {
                mask |= 1;
            }
            if (GetBuilding(chunk, x, y - 1))
            {
                mask |= 2;
            }
            if (GetBuilding(chunk, x - 1, y))
            {
                mask |= 4;
            }
            if (GetBuilding(chunk, x + 1, y))
            {
                mask |= 8;
            }
            if (GetBuilding(chunk, x - 1, y + 1))
            {
                mask |= 16;
            }
            if (GetBuilding(chunk, x + 1, y + 1))
            {
                mask |= 32;
            }
            if (GetBuilding(chunk, x - 1, y - 1))
            {
                mask |= 64;
            }
            if (GetBuilding(chunk, x + 1, y - 1))
            {
                mask |= 128;
            }
        }
        return mask;
    }

    /// <summary>
    /// Same bit layout as GetBlockedBitmask, built from the music mark flag.
    /// </summary>
    public byte GetMusicMarkBitmask(Chunk chunk, int x, int y)
    {
        byte mask = 0;
        if (x > 0 && x < 31 && y > 0 && y < 31)
        {
            if (chunk.GetMusicMark(x, y + 1))
            {
                mask |= 1;
            }
            if (chunk.GetMusicMark(x, y - 1))
            {
                mask |= 2;
            }
            if (chunk.GetMusicMark(x - 1, y))
            {
                mask |= 4;
            }
            if (chunk.GetMusicMark(x + 1, y))
            {
                mask |= 8;
            }
            if (chunk.GetMusicMark(x - 1, y + 1))
            {
                mask |= 16;
            }
            if (chunk.GetMusicMark(x + 1, y + 1))
            {
                mask |= 32;
            }
            if (chunk.GetMusicMark(x - 1, y - 1))
            {
                mask |= 64;
            }
            if (chunk.GetMusicMark(x + 1, y - 1))
            {
                mask |= 128;
            }
        }
        else
        {
            if (GetMusicMark(chunk, x, y + 1))
            {
                mask |= 1;
            }
            if (GetMusicMark(chunk, x, y - 1))
            {
                mask |= 2;
            }
            if (GetMusicMark(chunk, x - 1, y))
            {
                mask |= 4;
            }
            if (GetMusicMark(chunk, x + 1, y))
            {
                mask |= 8;
            }
            if (GetMusicMark(chunk, x - 1, y + 1))
            {
                mask |= 16;
            }
            if (GetMusicMark(chunk, x + 1, y + 1))
            {
                mask |= 32;
            }
            if (GetMusicMark(chunk, x - 1, y - 1))
            {
                mask |= 64;
            }
            if (GetMusicMark(chunk, x + 1, y - 1))
            {
                mask |= 128;
            }
        }
        return mask;
    }

    /// <summary>
    /// Same bit layout as GetBlockedBitmask, built from the show-name flag.
    /// </summary>
    public byte GetShowNameBitmask(Chunk chunk, int x, int y)
    {
        byte mask = 0;
        if (x > 0 && x < 31 && y > 0 && y < 31)
        {
            if (chunk.GetShowName(x, y + 1))
            {
                mask |= 1;
            }
            if (chunk.GetShowName(x, y - 1))
            {
                mask |= 2;
            }
            if (chunk.GetShowName(x - 1, y))
            {
                mask |= 4;
            }
            if (chunk.GetShowName(x + 1, y))
            {
                mask |= 8;
            }
            if (chunk.GetShowName(x - 1, y + 1))
            {
                mask |= 16;
            }
            if (chunk.GetShowName(x + 1, y + 1))
            {
                mask |= 32;
            }
            if (chunk.GetShowName(x - 1, y - 1))
            {
                mask |= 64;
            }
            if (chunk.GetShowName(x + 1, y - 1))
            {
                mask |= 128;
            }
        }
        else
        {
            if (GetShowName(chunk, x, y + 1))
            {
                mask |= 1;
            }
            if (GetShowName(chunk, x, y - 1))
            {
                mask |= 2;
            }
            if (GetShowName(chunk, x - 1, y))
            {
                mask |= 4;
            }
            if (GetShowName(chunk, x + 1, y))
            {
                mask |= 8;
            }
            if (GetShowName(chunk, x - 1, y + 1))
            {
                mask |= 16;
            }
            if (GetShowName(chunk, x + 1, y + 1))
            {
                mask |= 32;
            }
            if (GetShowName(chunk, x - 1, y - 1))
            {
                mask |= 64;
            }
            if (GetShowName(chunk, x + 1, y - 1))
            {
                mask |= 128;
            }
        }
        return mask;
    }

    /// <summary>
    /// Same bit layout as GetBlockedBitmask, built from the not-spawn flag.
    /// </summary>
    public byte GetNotSpawnBitmask(Chunk chunk, int x, int y)
    {
        byte mask = 0;
        if (x > 0 && x < 31 && y > 0 && y < 31)
        {
            if (chunk.GetNotSpawn(x, y + 1))
            {
                mask |= 1;
            }
            if (chunk.GetNotSpawn(x, y - 1))
            {
                mask |= 2;
            }
            if (chunk.GetNotSpawn(x - 1, y))
            {
                mask |= 4;
            }
            if (chunk.GetNotSpawn(x + 1, y))
            {
                mask |= 8;
            }
            if (chunk.GetNotSpawn(x - 1, y + 1))
            {
                mask |= 16;
            }
            if (chunk.GetNotSpawn(x + 1, y + 1))
            {
                mask |= 32;
            }
            if (chunk.GetNotSpawn(x - 1, y - 1))
            {
                mask |= 64;
            }
            if (chunk.GetNotSpawn(x + 1, y - 1))
            {
                mask |= 128;
            }
        }
        else
        {
            if (GetNotSpawn(chunk, x, y + 1))
            {
                mask |= 1;
            }
            if (GetNotSpawn(chunk, x, y - 1))
            {
                mask |= 2;
            }
            if (GetNotSpawn(chunk, x - 1, y))
            {
                mask |= 4;
            }
            if (GetNotSpawn(chunk, x + 1, y))
            {
                mask |= 8;
            }
            if (GetNotSpawn(chunk, x - 1, y + 1))
            {
                mask |= 16;
            }
            if (GetNotSpawn(chunk, x + 1, y + 1))
            {
                mask |= 32;
            }
            if (GetNotSpawn(chunk, x - 1, y - 1))
            {
                mask |= 64;
            }
            if (GetNotSpawn(chunk, x + 1, y - 1))
            {
                mask |= 128;
            }
        }
        return mask;
    }

    /// <summary>
    /// A neighbour sets its bit when it holds a block that is not part of a building; same bit
    /// layout as GetBlockedBitmask.
    /// </summary>
    public byte GetCollisionBitmask(Chunk chunk, int x, int y)
    {
        byte mask = 0;
        if (x > 0 && x < 31 && y > 0 && y < 31)
        {
            if (chunk.GetBlock(x, y + 1) > 0 && !chunk.GetBuilding(x, y + 1))
            {
                mask |= 1;
            }
            if (chunk.GetBlock(x, y - 1) > 0 && !chunk.GetBuilding(x, y - 1))
            {
                mask |= 2;
            }
            if (chunk.GetBlock(x - 1, y) > 0 && !chunk.GetBuilding(x - 1, y))
            {
                mask |= 4;
            }
            if (chunk.GetBlock(x + 1, y) > 0 && !chunk.GetBuilding(x + 1, y))
            {
                mask |= 8;
            }
            if (chunk.GetBlock(x - 1, y + 1) > 0 && !chunk.GetBuilding(x - 1, y + 1))
            {
                mask |= 16;
            }
            if (chunk.GetBlock(x + 1, y + 1) > 0 && !chunk.GetBuilding(x + 1, y + 1))
            {
                mask |= 32;
            }
            if (chunk.GetBlock(x - 1, y - 1) > 0 && !chunk.GetBuilding(x - 1, y - 1))
            {
                mask |= 64;
            }
            if (chunk.GetBlock(x + 1, y - 1) > 0 && !chunk.GetBuilding(x + 1, y - 1))
            {
                mask |= 128;
            }
        }
        else
        {
            if (GetBlock(chunk, x, y + 1) > 0 && !GetBuilding(chunk, x, y + 1))
            {
                mask |= 1;
            }
            if (GetBlock(chunk, x, y - 1) > 0 && !GetBuilding(chunk, x, y - 1))
            {
                mask |= 2;
            }
            if (GetBlock(chunk, x - 1, y) > 0 && !GetBuilding(chunk, x - 1, y))
            {
                mask |= 4;
            }
            if (GetBlock(chunk, x + 1, y) > 0 && !GetBuilding(chunk, x + 1, y))
            {
                mask |= 8;
            }
            if (GetBlock(chunk, x - 1, y + 1) > 0 && !GetBuilding(chunk, x - 1, y + 1))
            {
                mask |= 16;
            }
            if (GetBlock(chunk, x + 1, y + 1) > 0 && !GetBuilding(chunk, x + 1, y + 1))
            {
                mask |= 32;
            }
            if (GetBlock(chunk, x - 1, y - 1) > 0 && !GetBuilding(chunk, x - 1, y - 1))
            {
                mask |= 64;
            }
            if (GetBlock(chunk, x + 1, y - 1) > 0 && !GetBuilding(chunk, x + 1, y - 1))
            {
                mask |= 128;
            }
        }
        return mask;
    }

    /// <summary>
    /// Bits for neighbours with the same front block id and the same building flag as the centre;
    /// an empty centre returns 0 at once. The diagonal border tests read this mask.
    /// </summary>
    public byte GetFrontEqualBitmask(Chunk chunk, int x, int y)
    {
        byte mask = 0;
        if (x > 0 && x < 31 && y > 0 && y < 31)
        {
            ushort block = chunk.GetBlock(x, y);
            if (block <= 0) return mask;
            bool building = chunk.GetBuilding(x, y);
            if (chunk.GetBlock(x, y + 1) == block && chunk.GetBuilding(x, y + 1) == building)
            {
                mask |= 1;
            }
            if (chunk.GetBlock(x, y - 1) == block && chunk.GetBuilding(x, y - 1) == building)
            {
                mask |= 2;
            }
            if (chunk.GetBlock(x - 1, y) == block && chunk.GetBuilding(x - 1, y) == building)
            {
                mask |= 4;
            }
            if (chunk.GetBlock(x + 1, y) == block && chunk.GetBuilding(x + 1, y) == building)
            {
                mask |= 8;
            }
            if (chunk.GetBlock(x - 1, y + 1) == block && chunk.GetBuilding(x - 1, y + 1) == building)
            {
                mask |= 16;
            }
            if (chunk.GetBlock(x + 1, y + 1) == block && chunk.GetBuilding(x + 1, y + 1) == building)
            {
                mask |= 32;
            }
            if (chunk.GetBlock(x - 1, y - 1) == block && chunk.GetBuilding(x - 1, y - 1) == building)
            {
                mask |= 64;
            }
            if (chunk.GetBlock(x + 1, y - 1) == block && chunk.GetBuilding(x + 1, y - 1) == building)
            {
                mask |= 128;
            }
        }
        else
        {
            ushort block = GetBlockNumber(chunk, x, y);
            if (block <= 0) return mask;
            bool building = GetBuilding(chunk, x, y);
            if (GetBlockNumber(chunk, x, y + 1) == block && GetBuilding(chunk, x, y + 1) == building)
            {
                mask |= 1;
            }
            if (GetBlockNumber(chunk, x, y - 1) == block && GetBuilding(chunk, x, y - 1) == building)
            {
                mask |= 2;
            }
            if (GetBlockNumber(chunk, x - 1, y) == block && GetBuilding(chunk, x - 1, y) == building)
            {
                mask |= 4;
            }
            if (GetBlockNumber(chunk, x + 1, y) == block && GetBuilding(chunk, x + 1, y) == building)
            {
                mask |= 8;
            }
            if (GetBlockNumber(chunk, x - 1, y + 1) == block && GetBuilding(chunk, x - 1, y + 1) == building)
            {
                mask |= 16;
            }
            if (GetBlockNumber(chunk, x + 1, y + 1) == block && GetBuilding(chunk, x + 1, y + 1) == building)
            {
                mask |= 32;
            }
            if (GetBlockNumber(chunk, x - 1, y - 1) == block && GetBuilding(chunk, x - 1, y - 1) == building)
            {
                mask |= 64;
            }
            if (GetBlockNumber(chunk, x + 1, y - 1) == block && GetBuilding(chunk, x + 1, y - 1) == building)
            {
                mask |= 128;
            }
        }
        return mask;
    }

    /// <summary>
    /// Back-layer counterpart of GetFrontEqualBitmask, still compared with the building flag.
    /// </summary>
    public byte GetBackEqualBitmask(Chunk chunk, int x, int y)
    {
        byte mask = 0;
        if (x > 0 && x < 31 && y > 0 && y < 31)
        {
            ushort block = chunk.GetBackBlock(x, y);
            if (block <= 0) return mask;
            bool building = chunk.GetBuilding(x, y);
            if (chunk.GetBackBlock(x, y + 1) == block && chunk.GetBuilding(x, y + 1) == building)
            {
                mask |= 1;
            }
            if (chunk.GetBackBlock(x, y - 1) == block && chunk.GetBuilding(x, y - 1) == building)
            {
                mask |= 2;
            }
            if (chunk.GetBackBlock(x - 1, y) == block && chunk.GetBuilding(x - 1, y) == building)
            {
                mask |= 4;
            }
            if (chunk.GetBackBlock(x + 1, y) == block && chunk.GetBuilding(x + 1, y) == building)
            {
                mask |= 8;
            }
            if (chunk.GetBackBlock(x - 1, y + 1) == block && chunk.GetBuilding(x - 1, y + 1) == building)
            {
                mask |= 16;
            }
            if (chunk.GetBackBlock(x + 1, y + 1) == block && chunk.GetBuilding(x + 1, y + 1) == building)
            {
                mask |= 32;
            }
            if (chunk.GetBackBlock(x - 1, y - 1) == block && chunk.GetBuilding(x - 1, y - 1) == building)
            {
                mask |= 64;
            }
            if (chunk.GetBackBlock(x + 1, y - 1) == block && chunk.GetBuilding(x + 1, y - 1) == building)
            {
                mask |= 128;
            }
        }
        else
        {
            ushort block = GetBlockNumber(chunk, x, y, true);
            if (block <= 0) return mask;
            bool building = GetBuilding(chunk, x, y);
            if (GetBlockNumber(chunk, x, y + 1, true) == block && GetBuilding(chunk, x, y + 1) == building)
            {
                mask |= 1;
            }
            if (GetBlockNumber(chunk, x, y - 1, true) == block && GetBuilding(chunk, x, y - 1) == building)
            {
                mask |= 2;
            }
            if (GetBlockNumber(chunk, x - 1, y, true) == block && GetBuilding(chunk, x - 1, y) == building)
            {
                mask |= 4;
            }
            if (GetBlockNumber(chunk, x + 1, y, true) == block && GetBuilding(chunk, x + 1, y) == building)
            {
                mask |= 8;
            }
            if (GetBlockNumber(chunk, x - 1, y + 1, true) == block && GetBuilding(chunk, x - 1, y + 1) == building)
            {
                mask |= 16;
            }
            if (GetBlockNumber(chunk, x + 1, y + 1, true) == block && GetBuilding(chunk, x + 1, y + 1) == building)
            {
                mask |= 32;
            }
            if (GetBlockNumber(chunk, x - 1, y - 1, true) == block && GetBuilding(chunk, x - 1, y - 1) == building)
            {
                mask |= 64;
            }
            if (GetBlockNumber(chunk, x + 1, y - 1, true) == block && GetBuilding(chunk, x + 1, y - 1) == building)
            {
                mask |= 128;
            }
        }
        return mask;
    }

    /// <summary>
    /// Any non-empty neighbour except block id 2801 sets its bit; an empty centre returns 0.
    /// </summary>
    public byte GetFrontAnyBitmask(Chunk chunk, int x, int y)
    {
        byte mask = 0;
        if (x > 0 && x < 31 && y > 0 && y < 31)
        {
            if (chunk.GetBlock(x, y) <= 0) return mask;

            var block = chunk.GetBlock(x, y + 1);
            if (block > 0 && block != 2801) mask |= 1;

            block = chunk.GetBlock(x, y - 1);
            if (block > 0 && block != 2801) mask |= 2;

            block = chunk.GetBlock(x - 1, y);
            if (block > 0 && block != 2801) mask |= 4;

            block = chunk.GetBlock(x + 1, y);
            if (block > 0 && block != 2801) mask |= 8;

            block = chunk.GetBlock(x - 1, y + 1);
            if (block > 0 && block != 2801) mask |= 16;

            block = chunk.GetBlock(x + 1, y + 1);
            if (block > 0 && block != 2801) mask |= 32;

            block = chunk.GetBlock(x - 1, y - 1);
            if (block > 0 && block != 2801) mask |= 64;

            block = chunk.GetBlock(x + 1, y - 1);
            if (block > 0 && block != 2801) mask |= 128;
        }
        else
        {
            if (GetBlockNumber(chunk, x, y) <= 0) return mask;

            var block = GetBlockNumber(chunk, x, y + 1);
            if (block > 0 && block != 2801) mask |= 1;

            block = GetBlockNumber(chunk, x, y - 1);
            if (block > 0 && block != 2801) mask |= 2;

            block = GetBlockNumber(chunk, x - 1, y);
            if (block > 0 && block != 2801) mask |= 4;

            block = GetBlockNumber(chunk, x + 1, y);
            if (block > 0 && block != 2801) mask |= 8;

            block = GetBlockNumber(chunk, x - 1, y + 1);
            if (block > 0 && block != 2801) mask |= 16;

            block = GetBlockNumber(chunk, x + 1, y + 1);
            if (block > 0 && block != 2801) mask |= 32;

            block = GetBlockNumber(chunk, x - 1, y - 1);
            if (block > 0 && block != 2801) mask |= 64;

            block = GetBlockNumber(chunk, x + 1, y - 1);
            if (block > 0 && block != 2801) mask |= 128;
        }
        return mask;
    }

    /// <summary>
    /// Back-layer counterpart of GetFrontAnyBitmask, with the same excluded id.
    /// </summary>
    public byte GetBackAnyBitmask(Chunk chunk, int x, int y)
    {
        byte mask = 0;
        if (x > 0 && x < 31 && y > 0 && y < 31)
        {
            if (chunk.GetBackBlock(x, y) <= 0) return mask;

            var block = chunk.GetBackBlock(x, y + 1);
            if (block > 0 && block != 2801) mask |= 1;

            block = chunk.GetBackBlock(x, y - 1);
            if (block > 0 && block != 2801) mask |= 2;

            block = chunk.GetBackBlock(x - 1, y);
            if (block > 0 && block != 2801) mask |= 4;

            block = chunk.GetBackBlock(x + 1, y);
            if (block > 0 && block != 2801) mask |= 8;

            block = chunk.GetBackBlock(x - 1, y + 1);
            if (block > 0 && block != 2801) mask |= 16;

            block = chunk.GetBackBlock(x + 1, y + 1);
            if (block > 0 && block != 2801) mask |= 32;

            block = chunk.GetBackBlock(x - 1, y - 1);
            if (block > 0 && block != 2801) mask |= 64;

            block = chunk.GetBackBlock(x + 1, y - 1);
            if (block > 0 && block != 2801) mask |= 128;
        }
        else
        {
            if (GetBlockNumber(chunk, x, y, true) <= 0) return mask;

            var block = GetBlockNumber(chunk, x, y + 1, true);
            if (block > 0 && block != 2801) mask |= 1;

            block = GetBlockNumber(chunk, x, y - 1, true);
            if (block > 0 && block != 2801) mask |= 2;

            block = GetBlockNumber(chunk, x - 1, y, true);
            if (block > 0 && block != 2801) mask |= 4;

            block = GetBlockNumber(chunk, x + 1, y, true);
            if (block > 0 && block != 2801) mask |= 8;

            block = GetBlockNumber(chunk, x - 1, y + 1, true);
            if (block > 0 && block != 2801) mask |= 16;

            block = GetBlockNumber(chunk, x + 1, y + 1, true);
            if (block > 0 && block != 2801) mask |= 32;

            block = GetBlockNumber(chunk, x - 1, y - 1, true);
            if (block > 0 && block != 2801) mask |= 64;

            block = GetBlockNumber(chunk, x + 1, y - 1, true);
            if (block > 0 && block != 2801) mask |= 128;
        }
        return mask;
    }

    /// <summary>
    /// True when any of the four side neighbours in the chosen layer has either id; GetBlockNumber
    /// crosses chunk edges and reads 0 for missing chunks.
    /// </summary>
    public bool CheckTipBlock(Chunk chunk, int x, int y, int tipID, int tipID2, bool isBack = false)
    {
        var blockDown = GetBlockNumber(chunk, x, y - 1, isBack);
        var blockUp = GetBlockNumber(chunk, x, y + 1, isBack);
        var blockLeft = GetBlockNumber(chunk, x - 1, y, isBack);
        var blockRight = GetBlockNumber(chunk, x + 1, y, isBack);
        if (blockDown == tipID || blockDown == tipID2 ||
            blockUp == tipID || blockUp == tipID2 ||
            blockLeft == tipID || blockLeft == tipID2 ||
            blockRight == tipID || blockRight == tipID2)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Checks only the cell above.
    /// </summary>
    public bool CheckTipBlockNorth(Chunk chunk, int x, int y, int tipID, int tipID2, bool isBack = false)
    {
        var block = GetBlockNumber(chunk, x, y + 1, isBack);
        if (block == tipID || block == tipID2)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Checks only the cell below.
    /// </summary>
    public bool CheckTipBlockSouth(Chunk chunk, int x, int y, int tipID, int tipID2, bool isBack = false)
    {
        var block = GetBlockNumber(chunk, x, y - 1, isBack);
        if (block == tipID || block == tipID2)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Checks only the cell to the left.
    /// </summary>
    public bool CheckTipBlockWest(Chunk chunk, int x, int y, int tipID, int tipID2, bool isBack = false)
    {
        var block = GetBlockNumber(chunk, x - 1, y, isBack);
        if (block == tipID || block == tipID2)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Checks only the cell to the right.
    /// </summary>
    public bool CheckTipBlockEast(Chunk chunk, int x, int y, int tipID, int tipID2, bool isBack = false)
    {
        var block = GetBlockNumber(chunk, x + 1, y, isBack);
        if (block == tipID || block == tipID2)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Raw ushort id with shift-based neighbour stepping. chunk is used without a null test, so
    /// callers pass a live chunk; a missing neighbour reads 0.
    /// </summary>
    public ushort GetBlockNumber(Chunk chunk, int x, int y, bool isBack = false)
    {
        if (x >= 0 && x < 32 && y >= 0 && y < 32)
        {
            if (!isBack)
            {
                return chunk.GetBlock(x, y);
            }
            else
            {
                return chunk.GetBackBlock(x, y);
            }
        }

        int changeChunkX = x >> 5;
        int changeChunkY = y >> 5;
        x = Mathf.Abs((changeChunkX << 5) - x);
        y = Mathf.Abs((changeChunkY << 5) - y);

        chunk = GetChunk(chunk.ChunkId.x + changeChunkX, chunk.ChunkId.y + changeChunkY);
        if (chunk != null)
        {
            if (!isBack)
            {
                return chunk.GetBlock(x, y);
            }
            else
            {
                return chunk.GetBackBlock(x, y);
            }
        }
        return 0;
    }

    /// <summary>
    /// BlockID at a chunk-relative cell with floor-based neighbour stepping; a null or missing
    /// chunk reads BlockID.None.
    /// </summary>
    public BlockID GetBlock(Chunk chunk, int x, int y, bool isBack = false)
    {
        if (!chunk)
        {
            return BlockID.None;
        }

        if (x >= 0 && x < 32 && y >= 0 && y < 32)
        {
            if (!isBack)
            {
                return (BlockID)chunk.GetBlock(x, y);
            }
            else
            {
                return (BlockID)chunk.GetBackBlock(x, y);
            }
        }

        int changeChunkX = Mathf.FloorToInt(x / 32f);
        int changeChunkY = Mathf.FloorToInt(y / 32f);
        x = Mathf.Abs(changeChunkX * 32 - x);
        y = Mathf.Abs(changeChunkY * 32 - y);

        chunk = GetChunk(chunk.ChunkId.x + changeChunkX, chunk.ChunkId.y + changeChunkY);
        if (chunk != null)
        {
            if (!isBack)
            {
                return (BlockID)chunk.GetBlock(x, y);
            }
            else
            {
                return (BlockID)chunk.GetBackBlock(x, y);
            }
        }
        return BlockID.None;
    }

    /// <summary>
    /// Planet-coordinate write; only this overload forwards updateLight. A missing chunk or index
    /// error gives false.
    /// </summary>
    public bool SetBlock(int x, int y, BlockID id, bool isBack = false, bool replace = false, bool updateLight = true)
    {
        chunks.TryGetValue(Utils.ConvertToKey(Mathf.FloorToInt(x / 32), Mathf.FloorToInt(y / 32)), out Chunk chunk);
        if (chunk == null)
        {
            return false;
        }
        try
        {
            return chunk.SetBlock(x % 32, y % 32, id, isBack, replace, updateLight);
        }
        catch (System.IndexOutOfRangeException)
        {
            Debug.Log(x + "  " + y);
            Debug.LogWarning((x % 32) + "   " + (y % 32));
        }
        return false;
    }

    /// <summary>
    /// chunk is used without a null test; a missing neighbour gives false.
    /// </summary>
    public bool SetBlock(Chunk chunk, int x, int y, BlockID id, bool isBack = false, bool replace = false)
    {
        if (x >= 0 && x < 32 && y >= 0 && y < 32)
        {
            return chunk.SetBlock(x % 32, y % 32, id, isBack, replace);
        }

        int changeChunkX = Mathf.FloorToInt(x / 32f);
        int changeChunkY = Mathf.FloorToInt(y / 32f);
        x = Mathf.Abs(changeChunkX * 32 - x);
        y = Mathf.Abs(changeChunkY * 32 - y);

        chunk = GetChunk(chunk.ChunkId.x + changeChunkX, chunk.ChunkId.y + changeChunkY);
        return chunk != null && chunk.SetBlock(x % 32, y % 32, id, isBack, replace);
    }

    /// <summary>
    /// Planet-coordinate removal; a missing chunk or index error gives false.
    /// </summary>
    public bool RemoveBlock(int x, int y, bool isBack = false, bool generatePickup = true, bool playParticle = false)
    {
        chunks.TryGetValue(Utils.ConvertToKey(Mathf.FloorToInt(x / 32), Mathf.FloorToInt(y / 32)), out Chunk chunk);
        if (chunk == null)
        {
            return false;
        }
        try
        {
            return chunk.RemoveBlock(x % 32, y % 32, isBack, generatePickup, playParticle);
        }
        catch (System.IndexOutOfRangeException)
        {
            Debug.Log(x + "  " + y);
            Debug.LogWarning((x % 32) + "   " + (y % 32));
        }
        return false;
    }

    /// <summary>
    /// chunk is used without a null test; a missing neighbour gives false.
    /// </summary>
    public bool RemoveBlock(Chunk chunk, int x, int y, bool isBack = false, bool generatePickup = true, bool playParticle = false)
    {
        if (x >= 0 && x < 32 && y >= 0 && y < 32)
        {
            return chunk.RemoveBlock(x % 32, y % 32, isBack, generatePickup, playParticle);
        }

        int changeChunkX = Mathf.FloorToInt(x / 32f);
        int changeChunkY = Mathf.FloorToInt(y / 32f);
        x = Mathf.Abs(changeChunkX * 32 - x);
        y = Mathf.Abs(changeChunkY * 32 - y);

        chunk = GetChunk(chunk.ChunkId.x + changeChunkX, chunk.ChunkId.y + changeChunkY);
        return chunk != null && chunk.RemoveBlock(x % 32, y % 32, isBack, generatePickup, playParticle);
    }

    //Verificadores de la mascara diagonal.
    public bool IsDiagonalBorderNW(Chunk chunk, int x, int y, Block block, bool isBack = false)
    {
        // Applies only to blocks with north diagonals whose id matches the front block at the
        // cell.
        if (block.border.hasNorthDiagonals && block.id == (int)GetBlock(chunk, x, y))
        {
            byte mask;
            if (isBack)
            {
                mask = GetBackEqualBitmask(chunk, x, y);
            }
            else
            {
                mask = GetFrontEqualBitmask(chunk, x, y);
            }
            // mask != (mask | b) means bit b is clear and == means it is set. North-west needs
            // down, left and up-left clear, and either down-left set with down-right clear, or
            // up-right set with right and up clear.
            if (mask != (mask | 2) &&
                mask != (mask | 4) &&
                mask != (mask | 16) &&
                (mask == (mask | 64) && mask != (mask | 128) ||
                mask == (mask | 32) && mask != (mask | 8) && mask != (mask | 1)))
            {
                return true;
            }
        }
        return false;
    }

    public bool IsDiagonalBorderNE(Chunk chunk, int x, int y, Block block, bool isBack = false)
    {
        if (block.border.hasNorthDiagonals && block.id == (int)GetBlock(chunk, x, y))
        {
            byte mask;
            if (isBack)
            {
                mask = GetBackEqualBitmask(chunk, x, y);
            }
            else
            {
                mask = GetFrontEqualBitmask(chunk, x, y);
            }
            // Mirror of the north-west rule: down, right and up-right clear, and either down-right
            // set with down-left clear, or up-left set with left and up clear.
            if (mask != (mask | 2) &&
                mask != (mask | 8) &&
                mask != (mask | 32) &&
                (mask == (mask | 128) && mask != (mask | 64) ||
                mask == (mask | 16) && mask != (mask | 4) && mask != (mask | 1)))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// A north-west slope is ruled out when the block has no mask or no diagonals, ore lies in the
    /// cell, or a world item sits in the cell above; a coverage on the cell must also allow north
    /// diagonals. The Bitmask checks then test forbidden neighbours on the any-block mask and the
    /// slope shape on the equal-block mask, with connected diagonals as a second allowed shape.
    /// </summary>
    public bool IsDiagonalNW(Chunk chunk, int x, int y, Block block, bool isBack = false)
    {
        if (block.mask == null || !block.mask.hasDiagonals || GetOre(chunk, x, y) > 0 || GetRegisteredBlock(chunk, x, y + 1).worldItem != null)
        {
            return false;
        }

        CoverageID coverage = GetCoverage(chunk, x, y);
        if (coverage != CoverageID.None && !ItemDatabase.Instance.GetItem<Coverage>((int)coverage).border.hasNorthDiagonals)
        {
            return false;
        }

        byte mask;
        byte maskAny;
        if (isBack)
        {
            mask = GetBackEqualBitmask(chunk, x, y);
            maskAny = GetBackAnyBitmask(chunk, x, y);
        }
        else
        {
            mask = GetFrontEqualBitmask(chunk, x, y);
            maskAny = GetFrontAnyBitmask(chunk, x, y);
        }

        if (Bitmask.CheckForbiddenNW(maskAny) && 
            ((block.mask.hasDiagonals && Bitmask.CheckDiagonalNW(mask)) || 
            (block.mask.hasConnectedDiagonals && Bitmask.CheckDiagonalConnectedNW(mask))))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Mirror of IsDiagonalNW using the north-east Bitmask checks.
    /// </summary>
    public bool IsDiagonalNE(Chunk chunk, int x, int y, Block block, bool isBack = false)
    {
        if (block.mask == null || !block.mask.hasDiagonals || GetOre(chunk, x, y) > 0 || GetRegisteredBlock(chunk, x, y + 1).worldItem != null)
        {
            return false;
        }

        CoverageID coverage = GetCoverage(chunk, x, y);
        if (coverage != CoverageID.None && !ItemDatabase.Instance.GetItem<Coverage>((int)coverage).border.hasNorthDiagonals)
        {
            return false;
        }

        byte mask;
        byte maskAny;
        if (isBack)
        {
            mask = GetBackEqualBitmask(chunk, x, y);
            maskAny = GetBackAnyBitmask(chunk, x, y);
        }
        else
        {
            mask = GetFrontEqualBitmask(chunk, x, y);
            maskAny = GetFrontAnyBitmask(chunk, x, y);
        }

        if (Bitmask.CheckForbiddenNE(maskAny) &&
            ((block.mask.hasDiagonals && Bitmask.CheckDiagonalNE(mask)) ||
            (block.mask.hasConnectedDiagonals && Bitmask.CheckDiagonalConnectedNE(mask))))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// South slopes skip the ore and coverage tests and look for a world item in the cell below
    /// instead.
    /// </summary>
    public bool IsDiagonalSW(Chunk chunk, int x, int y, Block block, bool isBack = false)
    {
        if (block.mask == null || !block.mask.hasDiagonals || GetRegisteredBlock(chunk, x, y - 1).worldItem != null)
        {
            return false;
        }

        byte mask;
        byte maskAny;
        if (isBack)
        {
            mask = GetBackEqualBitmask(chunk, x, y);
            maskAny = GetBackAnyBitmask(chunk, x, y);
        }
        else
        {
            mask = GetFrontEqualBitmask(chunk, x, y);
            maskAny = GetFrontAnyBitmask(chunk, x, y);
        }

        if (Bitmask.CheckForbiddenSW(maskAny) &&
            ((block.mask.hasDiagonals && Bitmask.CheckDiagonalSW(mask)) ||
            (block.mask.hasConnectedDiagonals && Bitmask.CheckDiagonalConnectedSW(mask))))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Mirror of IsDiagonalSW using the south-east Bitmask checks.
    /// </summary>
    public bool IsDiagonalSE(Chunk chunk, int x, int y, Block block, bool isBack = false)
    {
        if (block.mask == null || !block.mask.hasDiagonals || GetRegisteredBlock(chunk, x, y - 1).worldItem != null)
        {
            return false;
        }

        byte mask;
        byte maskAny;
        if (isBack)
        {
            mask = GetBackEqualBitmask(chunk, x, y);
            maskAny = GetBackAnyBitmask(chunk, x, y);
        }
        else
        {
            mask = GetFrontEqualBitmask(chunk, x, y);
            maskAny = GetFrontAnyBitmask(chunk, x, y);
        }

        if (Bitmask.CheckForbiddenSE(maskAny) &&
            ((block.mask.hasDiagonals && Bitmask.CheckDiagonalSE(mask)) ||
            (block.mask.hasConnectedDiagonals && Bitmask.CheckDiagonalConnectedSE(mask))))
        {
            return true;
        }
        return false;
    }
    
    /// <summary>
    /// For each loaded chunk whose neighbours are loaded: rebuild the collider in the Region scene
    /// when flagged, rebuild the mesh when rendered, on screen and dirty, and load items and
    /// entities once the chunk lies within one chunk of lastChunk, the 3 by 3 block around the
    /// centre. Map regions load items from the map instead of the chunk's own data.
    /// </summary>
    public void UpdateChunks()
    {
        foreach (var kv in chunks)
        {
            Chunk chunk = kv.Value;
            if (chunk.Loaded)
            {
                if(chunk.CheckAdjacentLoaded() == true)
                {
                    if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.Region && chunk.NeedUpdateCollider)
                    {
                        chunk.BuildCollider();
                    }
                    if (chunk.Rendered)
                    {
                        if (chunk.IsVisible(7f) && (chunk.NeedUpdateBlocks || chunk.NeedUpdateBackBlocks))
                        {
                            chunk.BuildMesh();
                        }
                    }

                    if (chunk.ItemsLoaded == false || chunk.EntitiesLoaded == false)
                    {
                        if (Mathf.Abs(chunk.ChunkId.x - lastChunk.x) < 2 && Mathf.Abs(chunk.ChunkId.y - lastChunk.y) < 2)
                        {
                            if (map == null)
                            {
                                chunk.LoadItemsAndEntities();
                            }
                            else
                            {
                                chunk.LoadItemsAndEntitiesFromMap(map);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Chunk at chunk coordinates, or null when it is not in the window.
    /// </summary>
    public Chunk GetChunk(int x, int y)
    {
        Chunk returnChunk = null;
        chunks.TryGetValue(Utils.ConvertToKey(x, y), out returnChunk);
        return returnChunk;
    }

    /// <summary>
    /// Strikes the centre of the cell and sets fire to the world item registered there, if any.
    /// </summary>
    public void SpawnLightning(Chunk chunk, int x, int y)
    {
        if (!chunk)
        {
            return;
        }

        Vector2 worldPosition = new Vector2(chunk.cachedPos.x + x * 0.5f + 0.25f, chunk.cachedPos.y + y * 0.5f + 0.25f);
        lightningStrike.SpawnLightning(worldPosition);
        var marked = GetRegisteredBlock(chunk, x, y);
        if (marked.worldItem)
        {
            marked.worldItem.SetFire();
        }
    }
    
    /// <summary>
    /// Weather handler: rain starts CheckLightning after 50 seconds, sun stops the stored
    /// coroutine, and other weathers leave it as it is.
    /// </summary>
    private void ActivateLightning(object sender, WeatherEventArgs args)
    {
        if (args.CurrentWeather == Weather.Rainy)
        {
            checkLightning = CheckLightning(50);
            StartCoroutine(checkLightning);
        }
        else if (args.CurrentWeather == Weather.Sunny)
        {
            if (checkLightning != null)
                StopCoroutine(checkLightning);
        }
    }
    
    /// <summary>
    /// Loops for the life of the coroutine: waits startDelay once, then repeatedly a random 6 to 60
    /// seconds, and with lightningSpawnChance strikes near the player while the player is above
    /// surfaceLevel - 25.
    /// </summary>
    private IEnumerator CheckLightning(float startDelay)
    {
        yield return new WaitForSeconds(startDelay);
        while (true)
        {
            yield return new WaitForSeconds(Random.Range(6f, 60f));
            if (Random.value < lightningSpawnChance)
            {
                var playerCoord = GameManager.Instance.PlayerPlanetPosition();
                if (playerCoord.y > surfaceLevel - 25)
                {
                    // Random.Range with ints excludes the maximum, so columns run from player x -
                    // 50 to player x + 49.
                    int chunkX = Random.Range(playerCoord.x - 50, playerCoord.x + 50);
                    // Starts 40 blocks above the biome's surface layer and walks down to the first
                    // non-empty block, then steps back up one so the strike lands in the cell on
                    // top of it.
                    int chunkY = (int)(BiomeGeneration.SurfaceLayerIncludeLowLayer(GetBiome(chunkX, playerCoord.y), chunkX)) + 40;
                    while (GetBlock(chunkX, chunkY) == 0)
                    {
                        chunkY--;
                    }
                    chunkY++;
                    var chunkBlock = GetChunkBlock(chunkX, chunkY);
                    SpawnLightning(chunkBlock.chunk, chunkBlock.x, chunkBlock.y);
                }
            }
        }
    }
    #region Getters y Seters de la variable Region Instance
    /// <summary>
    /// Set in Awake and cleared in OnDestroy; isActive and Instance read it.
    /// </summary>
    private static Region instance;

    public static Region Instance
    {
        get
        {
            return instance;
        }
    }

    /// <summary>
    /// Closes the stream, stops the task loops and clears the instance. The tasks see activeThreads
    /// false on their next pass, which can come up to a second later.
    /// </summary>
    public void OnDestroy()
    {
        if (regionFile != null)
        {
            regionFile.Close();
        }
        activeThreads = false;
        instance = null;
    }

    #endregion

    #region Structs

    /// <summary>
    /// Pairs a chunk id with a byte array; both fields are private and set only by the constructor.
    /// </summary>
    public struct ChunkData
    {
        private ChunkID id;
        private byte[] data;

        public ChunkData(ChunkID id, byte[] data)
        {
            this.id = id;
            this.data = data;
        }
    }
    #endregion
}
