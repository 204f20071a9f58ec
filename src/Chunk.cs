/*
 * Holds one square chunk of tile data and the state flags that control when it is loaded, rebuilt,
 * saved and recycled. Block, back-block, coverage, ore, liquid, option-bit and light layers are
 * stored in parallel [x, y] arrays. A chunk is set up by NewChunk or moved by ChangeChunk, and is
 * then queued on its Region for loading. Loading fills the arrays either from a Map or from a
 * saved byte blob, and items and entities are read in a second pass. Setters raise dirty flags
 * such as NeedUpdateBlocks and NeedSave, which outside code polls. Free, ClearToPool and
 * MarkToSave hand the chunk back to the Region's clear, pool and save queues.
 */
using System;
using System.IO;
using static Map;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using EntityManager;
using MapEditor;

public partial class Chunk : MonoBehaviour
{
	[SerializeField] private ChunkID chunkId;
    public Transform grid;
    public Pickup pickupBlock;
    /// <summary>
    /// Keyed by an int. Created fresh in Init, so it is null until Init has run.
    /// </summary>
    [NonSerialized] public Dictionary<int, ChunkRenderer> chunkRenderers;
    ChunkRenderer liquidRenderer;
    public bool IsFree { get; set; } = false;
    public MeshFilter ambientMeshFilter;
    /// <summary>
    /// Buffers for the ambient mesh. NewChunk allocates them empty.
    /// </summary>
    List<Vector3> ambientVertices;
    List<int> ambientTriangles;
    List<Vector2> ambientUvs;
    /// <summary>
    /// Static, so every chunk shares one value. NewChunk sets it to 32 and blockSize to 0.5, and
    /// both stay 0 until the first NewChunk call.
    /// </summary>
    static int chunkSize;
    static float blockSize;
    public const ushort maxLiquidMass = 100;
    public const ushort maxLiquidCompress = 10;
    public Dictionary<int, BlockCrack> cracks;
    /// <summary>
    /// Second liquid mass buffer. Every load seeds it with the same values as liquidMass.
    /// </summary>
    public ushort[,] newLiquidMass;
    Region region;
    /// <summary>
    /// The raw items-and-entities blob read by Load(byte[]). LoadItemsAndEntities parses it later,
    /// and GetItemsAndEntities returns it unchanged while parsing has not finished.
    /// </summary>
    [NonSerialized] public byte[] itemsToLoad;
    /// <summary>
    /// Entity records kept as undecoded bytes instead of live objects, so they can be written back
    /// as they were read.
    /// </summary>
    public List<EntityValues> entityValues = new List<EntityValues>();
    public BlockItemMarked[,] registeredBlocks;
    Dictionary<int, List<WorldItem>> indestructibleBlocks;
    ushort[,] blocks;
    ushort[,] backBlocks;
    ushort[,] coverages;
    ushort[,] ores;
    public ushort[,] liquidMass;
    public LiquidID[,] liquidType;
    /// <summary>
    /// One byte of bit flags per tile. The masks m_blocked, m_building and the others come from Map
    /// through the using static import.
    /// </summary>
    public byte[,] options;
    byte[,] mapLight;
    public List<WorldItem> items;
    public List<EntityManager.EntitySerializer> entities;
    public Color32 lightColor1;
    public Color32 lightColor2;
    public Color32 lightColor3;
    public Color32 lightColor4;
    public Color32 lightColor5;
    public string placeName;
    public AudioSnapshot audioSnapshot;
    [NonSerialized] public byte[,] blockDamage;
    [NonSerialized] public byte[,] backBlockDamage;
    float seed;
    int planetSize;
    bool needSave;
    public float nextTimeToSave;
    public Vector3 cachedPos;
    City city;

    /// <summary>
    /// Reads straight from the arrays with no bounds check. x and y must lie in 0..chunkSize-1, or
    /// the array throws IndexOutOfRangeException.
    /// </summary>
    public ushort GetBlock(int x, int y)
    {
        return blocks[x, y];
    }

    public ushort GetBackBlock(int x, int y)
    {
        return backBlocks[x, y];
    }

    public ushort GetCoverage(int x, int y)
    {
        return coverages[x, y];
    }

    /// <summary>
    /// Writing id 0 leaves HaveCoverage as it was. A write on a border tile also flags the
    /// neighbouring chunk that shares that edge. For example, (0, 0) flags both the chunk at x-1
    /// and the chunk at y-1, while an interior tile flags only this chunk.
    /// </summary>
    public void SetCoverage(int x, int y, ushort id)
    {
        if (id != 0)
            MarkHaveCoverage();

        coverages[x, y] = id;
        MarkToSave();
        MarkNeedUpdateBlocks();

        if (x == 0)
        {
            // GetChunk can return a missing chunk, so the Unity bool check skips neighbours that
            // are not present.
            Chunk chunk = region.GetChunk(ChunkId.x - 1, ChunkId.y);

            if (chunk)
                chunk.MarkNeedUpdateBlocks();
        }

        if (x == chunkSize - 1)
        {
            Chunk chunk = region.GetChunk(ChunkId.x + 1, ChunkId.y);

            if (chunk)
                chunk.MarkNeedUpdateBlocks();
        }

        if (y == 0)
        {
            Chunk chunk = region.GetChunk(ChunkId.x, ChunkId.y - 1);

            if (chunk)
                chunk.MarkNeedUpdateBlocks();
        }

        if (y == chunkSize - 1)
        {
            Chunk chunk = region.GetChunk(ChunkId.x, ChunkId.y + 1);

            if (chunk)
                chunk.MarkNeedUpdateBlocks();
        }
    }

    public void SetCoverage(int x, int y, CoverageID id)
    {
        SetCoverage(x, y, (ushort)id);
    }

    public ushort GetOre(int x, int y)
    {
        return ores[x, y];
    }

    /// <summary>
    /// Same steps as SetCoverage, applied to the ore layer and HaveOres.
    /// </summary>
    public void SetOre(int x, int y, ushort id)
    {
        if (id != 0)
            MarkHaveOre();

        ores[x, y] = id;
        MarkToSave();
        MarkNeedUpdateBlocks();

        if (x == 0)
        {
            Chunk chunk = region.GetChunk(ChunkId.x - 1, ChunkId.y);

            if (chunk)
                chunk.MarkNeedUpdateBlocks();
        }

        if (x == chunkSize - 1)
        {
            Chunk chunk = region.GetChunk(ChunkId.x + 1, ChunkId.y);

            if (chunk)
                chunk.MarkNeedUpdateBlocks();
        }

        if (y == 0)
        {
            Chunk chunk = region.GetChunk(ChunkId.x, ChunkId.y - 1);

            if (chunk)
                chunk.MarkNeedUpdateBlocks();
        }

        if (y == chunkSize - 1)
        {
            Chunk chunk = region.GetChunk(ChunkId.x, ChunkId.y + 1);

            if (chunk)
                chunk.MarkNeedUpdateBlocks();
        }
    }

    public void SetOre(int x, int y, OreID id)
    {
        SetOre(x, y, (ushort)id);
    }

    public bool GetBlocked(int x, int y)
    {
        return (options[x, y] & m_blocked) != 0;
    }

    /// <summary>
    /// Setting uses OR and clearing ANDs with the inverted mask, so the other flag bits in the byte
    /// are kept. Only the map editor scene rebuilds meshes for option changes, which saves a
    /// rebuild during play.
    /// </summary>
    public void SetBlocked(int x, int y, bool value)
    {
        if (value) options[x, y] |= m_blocked;
        else options[x, y] &= (byte)~m_blocked;

        MarkToSave();

        if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.MapEditor)
        {
            MarkToUpdateAdjacentChunks(x, y);
        }
    }

    public bool GetBuilding(int x, int y)
    {
        return (options[x, y] & m_building) != 0;
    }

    public void SetBuilding(int x, int y, bool value)
    {
        if (value) options[x, y] |= m_building;
        else options[x, y] &= (byte)~m_building;

        MarkToSave();

        if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.MapEditor)
        {
            MarkToUpdateAdjacentChunks(x, y);
        }
    }

    public bool GetMusicMark(int x, int y)
    {
        return (options[x, y] & m_musicMark) != 0;
    }

    public void SetMusicMark(int x, int y, bool value)
    {
        if (value) options[x, y] |= m_musicMark;
        else options[x, y] &= (byte)~m_musicMark;

        MarkToSave();

        if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.MapEditor)
        {
            MarkToUpdateAdjacentChunks(x, y);
        }
    }

    public bool GetShowName(int x, int y)
    {
        return (options[x, y] & m_showName) != 0;
    }

    public void SetShowName(int x, int y, bool value)
    {
        if (value) options[x, y] |= m_showName;
        else options[x, y] &= (byte)~m_showName;

        MarkToSave();

        if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.MapEditor)
        {
            MarkToUpdateAdjacentChunks(x, y);
        }
    }

    public bool GetNotSpawn(int x, int y)
    {
        return (options[x, y] & m_notSpawn) != 0;
    }

    public void SetNotSpawn(int x, int y, bool value)
    {
        if (value) options[x, y] |= m_notSpawn;
        else options[x, y] &= (byte)~m_notSpawn;

        MarkToSave();
        if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.MapEditor)
        {
            MarkToUpdateAdjacentChunks(x, y);
        }
    }

    /// <summary>
    /// Flags this chunk, plus any chunk whose shared edge the tile touches, for a block update.
    /// Each edge test runs on its own, so a corner tile flags two neighbours.
    /// </summary>
    void MarkToUpdateAdjacentChunks(int x, int y)
    {
        MarkNeedUpdateBlocks();

        if (x == 0)
        {
            Chunk chunk = region.GetChunk(ChunkId.x - 1, ChunkId.y);

            if (chunk)
                chunk.MarkNeedUpdateBlocks();
        }

        if (x == chunkSize - 1)
        {
            Chunk chunk = region.GetChunk(ChunkId.x + 1, ChunkId.y);

            if (chunk)
                chunk.MarkNeedUpdateBlocks();
        }

        if (y == 0)
        {
            Chunk chunk = region.GetChunk(ChunkId.x, ChunkId.y - 1);

            if (chunk)
                chunk.MarkNeedUpdateBlocks();
        }

        if (y == chunkSize - 1)
        {
            Chunk chunk = region.GetChunk(ChunkId.x, ChunkId.y + 1);

            if (chunk)
                chunk.MarkNeedUpdateBlocks();
        }
    }

    public byte GetMapLight(int x, int y)
    {
        return mapLight[x, y];
    }

    /// <summary>
    /// Light values are not marked for saving here. The block update is triggered only in the map
    /// editor.
    /// </summary>
    public void SetMapLight(int x, int y, byte value)
    {
        mapLight[x, y] = value;

        if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.MapEditor)
            MarkNeedUpdateBlocks();
    }

    /// <summary>
    /// Values 1 to 5 select one of the five colours read by Load. Every other value, including 0,
    /// falls through to black.
    /// </summary>
    public Color32 GetLightColor(byte value)
    {
        switch (value)
        {
            case 1:
                return lightColor1;

            case 2:
                return lightColor2;

            case 3:
                return lightColor3;

            case 4:
                return lightColor4;

            case 5:
                return lightColor5;
        }

        return Color.black;
    }

    public bool HaveCoverage { get; private set; }

    public void MarkHaveCoverage()
    {
        HaveCoverage = true;
    }

    public void MarkHaveOre()
    {
        HaveOres = true;
    }

    public bool HaveOres { get; private set; }

    public ChunkID ChunkId
    {
        get
        {
            return chunkId;
        }
    }

    public bool Rendered { get; private set; }
    public bool Loaded { get; private set; }
    public bool ItemsLoaded { get; private set; }
    public bool EntitiesLoaded { get; private set; }
    /// <summary>
    /// Always false in the map editor, whatever the needSave field holds.
    /// </summary>
    public bool NeedSave { get { return SceneDefinitions.Instance.scene != SceneDefinitions.Scene.MapEditor && needSave; } }
    public bool NeedUpdateBlocks { get; private set; }

    /// <summary>
    /// A block update always implies a collider update as well.
    /// </summary>
    public void MarkNeedUpdateBlocks()
    {
        NeedUpdateBlocks = true;
        MarkNeedUpdateCollider();
    }

    public bool NeedUpdateBackBlocks { get; private set; }

    public void MarkNeedUpdateBackBlocks()
    {
        NeedUpdateBackBlocks = true;
    }

    public bool NeedUpdateCollider { get; private set; }

    public void MarkNeedUpdateCollider()
    {
        NeedUpdateCollider = true;
    }

    public bool NeedRebuildLighting { get; private set; }

    public void MarkNeedRebuildLighting()
    {
        NeedRebuildLighting = true;
    }

    public bool NeedUpdateLiquid { get; private set; }

    public void MarkNeedUpdateLiquid()
    {
        NeedUpdateLiquid = true;
    }

    public City City
    {
        get
        {
            return city;
        }
        set
        {
            city = value;
        }
    }

    bool isVisible;
    bool visibilityCalculated;
    /// <summary>
    /// The result is worked out once and cached until the end of the frame, when
    /// UncheckVisibilityCalculated clears it. A later call in the same frame gets the first result,
    /// even with a different offset. The test checks whether the chunk's square, chunkSize *
    /// blockSize = 16 world units wide, overlaps the camera view widened by offset on every side.
    /// Example: a chunk at x = 10 with camera minimum x = 20 and offset 7 gives 10 + 16 = 26 &gt;
    /// 13, so it passes on that side.
    /// </summary>
    public bool IsVisible(float offset = 7f)
    {
        if (!visibilityCalculated)
        {
            Vector2 limitCamMin = Utils.CamMain.ViewportToWorldPoint(Vector2.zero);
            limitCamMin.x -= offset;
            limitCamMin.y -= offset;

            Vector2 limitCamMax = Utils.CamMain.ViewportToWorldPoint(Vector2.one);
            limitCamMax.x += offset;
            limitCamMax.y += offset;

            if (transform.position.x + chunkSize * blockSize > limitCamMin.x &&
                transform.position.x < limitCamMax.x &&
                transform.position.y + chunkSize * blockSize > limitCamMin.y &&
                transform.position.y < limitCamMax.y)
                isVisible = true;
            else
                isVisible = false;

            visibilityCalculated = true;
        }

        return isVisible;
    }

    /// <summary>
    /// Runs for the life of the component, resetting the visibility cache once at the end of each
    /// frame.
    /// </summary>
    IEnumerator UncheckVisibilityCalculated()
    {
        WaitForEndOfFrame waitForEndOfFrame = new WaitForEndOfFrame();

        while (true)
        {
            yield return waitForEndOfFrame;

            visibilityCalculated = false;
        }
    }

    /// <summary>
    /// Must run before chunkRenderers is used. It starts the coroutine, so it needs an active
    /// GameObject.
    /// </summary>
    public void Init()
    {
        chunkRenderers = new Dictionary<int, ChunkRenderer>();

        StartCoroutine(UncheckVisibilityCalculated());
    }

    public void ShowGrid()
    {
        grid.gameObject.SetActive(true);
    }

    public void HideGrid()
    {
        grid.gameObject.SetActive(false);
    }

    /// <summary>
    /// Prepares a pooled or fresh chunk for coordinates (x, y) and allocates every per-tile array
    /// at chunkSize squared. With forceLoad true it loads at once; otherwise it queues on the
    /// region. Any exception is logged and swallowed, so a failure can leave the chunk half set up.
    /// </summary>
    public void NewChunk(int x, int y, Region region, bool forceLoad)
    {
        try
        {
            chunkId.x = x;

            chunkId.y = y;

            this.region = region;

            if (region.GridVisible)
                ShowGrid();

            chunkSize = 32;

            blockSize = 0.5f;

            // The world origin is the chunk index times 16 units. For example, chunk (3, 2) sits
            // at (48, 32, 0).
            transform.position = new Vector3(ChunkId.x * chunkSize * blockSize, chunkId.y * chunkSize * blockSize, 0);

            cachedPos = transform.position;


            Rendered = false;
            Loaded = false;
            ItemsLoaded = false;
            EntitiesLoaded = false;
            needSave = false;
            IsFree = false;

            liquidType = new LiquidID[chunkSize, chunkSize];
            liquidMass = new ushort[chunkSize, chunkSize];
            newLiquidMass = new ushort[chunkSize, chunkSize];

            blocks = new ushort[chunkSize, chunkSize];
            backBlocks = new ushort[chunkSize, chunkSize];
            blockDamage = new byte[chunkSize, chunkSize];
            backBlockDamage = new byte[chunkSize, chunkSize];
            coverages = new ushort[chunkSize, chunkSize];
            ores = new ushort[chunkSize, chunkSize];
            options = new byte[chunkSize, chunkSize];
            mapLight = new byte[chunkSize, chunkSize];
            registeredBlocks = new BlockItemMarked[chunkSize, chunkSize];
            indestructibleBlocks = new Dictionary<int, List<WorldItem>>();
            items = new List<WorldItem>();
            entities = new List<EntityManager.EntitySerializer>();
            entityValues = new List<EntityValues>();
            cracks = new Dictionary<int, BlockCrack>();
            ambientVertices = new List<Vector3>();
            ambientTriangles = new List<int>();
            ambientUvs = new List<Vector2>();


            if (SceneDefinitions.Instance.scene != SceneDefinitions.Scene.MapEditor)
                UpdateCity();

            if (forceLoad)
            {
                Load();
            }
            else
            {
                MarkToLoad();
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Error new chunk: " + e);
        }
    }

    /// <summary>
    /// Moves an existing chunk to new coordinates without reallocating its arrays and resets its
    /// load flags. The arrays keep old contents until the queued load overwrites them.
    /// </summary>
    public void ChangeChunk(int x, int y)
    {
        chunkId.x = x;

        chunkId.y = y;

        transform.position = new Vector3(ChunkId.x * chunkSize * blockSize, chunkId.y * chunkSize * blockSize, 0);

        cachedPos = transform.position;

        // A mesh is built straight away only for chunks in the first or last column of the region
        // (x <= 0 or x >= cWidth - 1).
        if (x <= 0 || x >= region.cWidth - 1)
        {
            BuildMesh();
        }

        Rendered = false;
        Loaded = false;
        ItemsLoaded = false;
        EntitiesLoaded = false;
        needSave = false;
        IsFree = false;

        if (SceneDefinitions.Instance.scene != SceneDefinitions.Scene.MapEditor)
            UpdateCity();

        MarkToLoad();
    }

    public void UpdateCity()
    {
        City = CityManager.Instance.GetCity(this);
    }

    /// <summary>
    /// In the map editor this destroys every entity in MapEditorManager's list, not only this
    /// chunk's entities, before reloading.
    /// </summary>
    public void Reload()
    {
        ClearChunk();
        if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.MapEditor)
        {
            for (int i = 0; i < MapEditorManager.Instance.entities.Count; i++)
            {
                Destroy(MapEditorManager.Instance.entities[i].gameObject);
            }

            MapEditorManager.Instance.entities.Clear();
        }

        Rendered = false;
        Loaded = false;
        ItemsLoaded = false;
        EntitiesLoaded = false;

        MarkNeedUpdateBlocks();

        MarkToLoad();
    }

    /// <summary>
    /// Loading is deferred. The region's queue decides when Load runs.
    /// </summary>
    void MarkToLoad()
    {
        region.EnqueueLoad(this);
    }

    /// <summary>
    /// Copies every tile from the map at the planet position of each local (x, y). Items and
    /// entities are read separately by LoadItemsAndEntitiesFromMap.
    /// </summary>
    public void LoadFromMap(Map map)
    {
        bool mapEditorScene = SceneDefinitions.Instance.scene == SceneDefinitions.Scene.MapEditor;

        for (int y = 0; y < chunkSize; y++)
        {
            for (int x = 0; x < chunkSize; x++)
            {
                MapBlockData mapBlockData = map.GetMapBlockData(region.GetPlanetPosition(this, x, y));

                // Outside the map editor, block id 2801 is stored as empty (0). The editor keeps
                // it as it is.
                if (mapBlockData.block == 2801 && !mapEditorScene)
                    blocks[x, y] = 0;
                else
                    blocks[x, y] = mapBlockData.block;

                backBlocks[x, y] = mapBlockData.backBlock;
                coverages[x, y] = mapBlockData.coverage;
                ores[x, y] = mapBlockData.ore;
                liquidType[x, y] = mapBlockData.liquid;
                liquidMass[x, y] = mapBlockData.liquidMass;
                newLiquidMass[x, y] = mapBlockData.liquidMass;
                options[x, y] = mapBlockData.options;
                mapLight[x, y] = mapBlockData.mapLight;
            }
        }

        MarkNeedUpdateBlocks();

        MarkNeedUpdateBackBlocks();

        Loaded = true;
    }

    /// <summary>
    /// Serializes with Save and then compresses the stream's bytes into buffer with LZ4. Unpack
    /// performs the matching decompression.
    /// </summary>
    public void Compact(ref byte[] buffer)
    {
        using (MemoryStream ms = new MemoryStream())
        {
            using (BinaryWriter writer = new BinaryWriter(ms))
            {
                Save(writer);

                LZ4.compressBuffer(ms.ToArray(), ref buffer, 1, true);
            }
        }
    }

    public static byte[] Unpack(byte[] bytes)
    {
        return LZ4.decompressBuffer(bytes, true, 0);
    }

    /// <summary>
    /// Returns the stored blob while items or entities are still unparsed, so a save in that window
    /// keeps the original data. Returns null when there is nothing to write. The layout is a ushort
    /// item count, the items, a ushort entity count, then the entities. LoadItemsAndEntities reads
    /// this same layout.
    /// </summary>
    public byte[] GetItemsAndEntities()
    {
        if (!ItemsLoaded || !EntitiesLoaded)
            return itemsToLoad;

        if (items.Count == 0 && entities.Count == 0 && entityValues.Count == 0)
            return null;

        using (MemoryStream ms = new MemoryStream())
        {
            using (BinaryWriter writer = new BinaryWriter(ms))
            {

                writer.Write((ushort)items.Count);

                for (int i = 0; i < items.Count; i++)
                {
                    items[i].SaveToStream(writer);
                }

                // The entity count covers both live serializers and records kept as raw bytes,
                // because both are written below. Counts are written as ushort, so more than 65535
                // would wrap around.
                // A villager that joined a city is saved with its city, not with its chunk.
                List<EntitySerializer> saved = entities.FindAll(e => e.npc == null || e.npc.City == null);
                writer.Write((ushort)(saved.Count + entityValues.Count));

                for (int i = 0; i < saved.Count; i++)
                {
                    saved[i].SaveToStream(writer);
                }

                for (int i = 0; i < entityValues.Count; i++)
                {
                    entityValues[i].SaveToStream(writer);
                }

                return ms.ToArray();
            }
        }
    }

    /// <summary>
    /// Parses itemsToLoad in two sections. Each section has its own try block, so a failed item
    /// section is logged and entity reading is still attempted. Chunks on the outer ring of the
    /// region skip parsing, but they are still marked as loaded.
    /// </summary>
    public void LoadItemsAndEntities()
    {
        if (itemsToLoad != null)
        {
            // region.width / 32 turns a tile width into a chunk count. For example, a width of 320
            // gives 10 chunks, so only chunk x values 1 to 8 are parsed.
            if (ChunkId.x > 0 && ChunkId.x < region.width / 32 - 1 && ChunkId.y > 0 && ChunkId.y < region.height / 32 - 1)
            {
                using (MemoryStream ms = new MemoryStream(itemsToLoad))
                {
                    using (BinaryReader reader = new BinaryReader(ms))
                    {
                        try
                        {
                            ushort itemsCount = reader.ReadUInt16();

                            for (int i = 0; i < itemsCount; i++)
                            {
                                // Items already loaded are still read and thrown away, so the
                                // reader moves on to the entity section.
                                if (ItemsLoaded)
                                {
                                    WorldItem.DiscardFromStream(reader);
                                }
                                else
                                {
                                    WorldItem worldItem = WorldItem.LoadFromStream(this, reader);
                                    SetItem(worldItem, false, false, true);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Debug.LogError("Couldn't load items from chunk: " + ChunkId + " " + e);
                        }


                        try
                        {
                            ushort entitiesCount = reader.ReadUInt16();

                            for (int i = 0; i < entitiesCount; i++)
                            {
                                int entityId = reader.ReadUInt16();

                                ushort version = reader.ReadUInt16();

                                bool finded = false;
                                Guid guid;

                                // Records of version 13 or later carry a 16-byte GUID. Older
                                // records are given a new GUID, so they can never match an
                                // existing entity.
                                if (version >= 13)
                                {
                                    guid = new Guid(reader.ReadBytes(16));
                                }
                                else
                                {
                                    guid = Guid.NewGuid();
                                }

                                // An entity that already exists in the game is reused, not
                                // duplicated. It is re-attached to this chunk and listed in
                                // entities.
                                if (!EntitiesLoaded)
                                {
                                    Entity entity = GameManager.Instance.GetEntityByGuid(guid);

                                    if (entity != null)
                                    {
                                        finded = true;

                                        entity.chunk = this;

                                        entities.Add(entity.GetComponent<EntitySerializer>());
                                    }
                                }

                                ConditionGroup conditionGroup;

                                if (version >= 3)
                                {
                                    conditionGroup = ConditionGroup.LoadFromStream(reader);
                                }
                                else
                                {
                                    conditionGroup = new ConditionGroup();
                                }

                                // A new entity is instantiated only when none exists with that
                                // GUID and the spawn condition holds. Every other record is kept
                                // as raw bytes in entityValues, so GetItemsAndEntities can write
                                // it back.
                                if (!EntitiesLoaded && !finded && conditionGroup.Check())
                                {
                                    EntityData entityData = EntityDatabase.Instance.entities[entityId];

                                    Entity entity = Instantiate(entityData.prefab);

                                    entity.entityData = entityData;

                                    entity.guid = guid;

                                    entity.chunk = this;

                                    EntitySerializer entitySerializer = entity.GetComponent<EntitySerializer>();

                                    entitySerializer.LoadFromStream(reader, conditionGroup, version);

                                    // planetPosition is in tiles, and multiplying by the 0.5 block
                                    // size converts it to world units. For example, (10, 4)
                                    // becomes (5, 2).
                                    entity.SetPosition(entitySerializer.planetPosition * 0.5f);

                                    entities.Add(entitySerializer);
                                }
                                else
                                {
                                    EntityValues entityValues = default(EntityValues);

                                    entityValues.id = (ushort)entityId;

                                    entityValues.version = version;

                                    entityValues.guid = guid;

                                    entityValues.spawnCondition = conditionGroup;

                                    entityValues.data = EntitySerializer.LoadToBytes(reader, version);

                                    this.entityValues.Add(entityValues);
                                }
                            }

                            //City NPC
                            if (City != null)
                            {
                                // Villagers the city places in this chunk are created after the
                                // stored entity records. They are not added to entities, so
                                // GetItemsAndEntities does not save them with the chunk.
                                List<NPCPlace> npcs = City.NPCInChunk(this);

                                if (npcs != null)
                                {
                                    for (int i = 0; i < npcs.Count; i++)
                                    {
                                        Entity entity = Instantiate(npcs[i].npcData.EntityData.prefab);

                                        entity.entityData = npcs[i].npcData.EntityData;

                                        NPC npc = entity.GetComponent<NPC>();

                                        npc.NpcData = npcs[i].npcData;

                                        npc.City = City;

                                        entity.transform.position = npcs[i].position * 0.5f;
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Debug.LogError("Couldn't load entities from chunk: " + ChunkId + " " + e);
                        }
                    }
                }
            }
        }

        ItemsLoaded = true;

        EntitiesLoaded = true;
    }

    /// <summary>
    /// Reads items and entities from per-tile blobs stored in the map, one record per tile. It is
    /// skipped for any layer that is already loaded.
    /// </summary>
    public void LoadItemsAndEntitiesFromMap(Map map)
    {
        for (int y = 0; y < chunkSize; y++)
        {
            for (int x = 0; x < chunkSize; x++)
            {
                MapBlockData mapBlockData = map.GetMapBlockData(region.GetPlanetPosition(this, x, y));

                if (mapBlockData.item != null && !ItemsLoaded)
                {
                    using (BinaryReader reader = new BinaryReader(new MemoryStream(mapBlockData.item)))
                    {
                        WorldItem worldItem = WorldItem.LoadFromStream(this, x, y, reader);
                        SetItem(worldItem, false, false, true);
                    }
                }

                if (mapBlockData.entity != null && !EntitiesLoaded)
                {
                    using (BinaryReader reader = new BinaryReader(new MemoryStream(mapBlockData.entity)))
                    {
                        int entityId = reader.ReadUInt16();

                        ushort version = reader.ReadUInt16();

                        bool finded = false;
                        Guid guid;

                        if (version >= 13)
                        {
                            guid = new Guid(reader.ReadBytes(16));
                        }
                        else
                        {
                            guid = Guid.NewGuid();
                        }

                        // The GUID lookup for existing entities runs only in the Region scene.
                        if (!EntitiesLoaded && SceneDefinitions.Instance.scene == SceneDefinitions.Scene.Region)
                        {
                            Entity entity = GameManager.Instance.GetEntityByGuid(guid);

                            if (entity != null)
                            {
                                finded = true;

                                entity.chunk = this;

                                entities.Add(entity.GetComponent<EntitySerializer>());
                            }
                        }

                        ConditionGroup conditionGroup;

                        if (version >= 3)
                        {
                            conditionGroup = ConditionGroup.LoadFromStream(reader);
                        }
                        else
                        {
                            conditionGroup = new ConditionGroup();
                        }

                        // In the Region scene, a record that is already loaded, found or failing
                        // its condition is read past with DiscardStream. In every other scene each
                        // record is instantiated, whatever its condition.
                        if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.Region && (EntitiesLoaded || finded || !conditionGroup.Check()))
                        {
                            EntitySerializer.DiscardStream(reader, version);
                        }
                        else
                        {
                            if (!EntityDatabase.Instance.entities.ContainsKey(entityId))
                            {
                                Debug.LogError("Entity not found. ID: " + entityId);
                                break;
                            }

                            EntityData entityData = EntityDatabase.Instance.entities[entityId];

                            Entity entity = Instantiate(entityData.prefab);

                            entity.entityData = entityData;

                            entity.guid = guid;

                            entity.chunk = this;

                            EntitySerializer entitySerializer = entity.GetComponent<EntitySerializer>();

                            entitySerializer.LoadFromStream(reader, conditionGroup, version);

                            entity.SetPosition((Vector3)(entitySerializer.planetPosition * 0.5f));

                            // In the map editor, spawned mobs get their AI disabled and are
                            // registered with the editor through their CharacterBounds.
                            if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.MapEditor)
                            {
                                var ai = entity.GetComponent<BaseMobAI>();
                                if (ai)
                                {
                                    ai.enabled = false;
                                }

                                MapEditorManager.Instance.entities.Add(entity.GetComponent<CharacterBounds>());
                            }

                            entities.Add(entitySerializer);
                        }
                    }
                }
            }
        }

        ItemsLoaded = true;

        EntitiesLoaded = true;
    }

    /// <summary>
    /// Reads from the region's map when it has one; otherwise region.LoadChunk supplies the bytes.
    /// </summary>
    public void Load()
    {
        if (region.map != null)
        {
            LoadFromMap(region.map);
        }
        else
        {
            region.LoadChunk(this);
        }
    }

    /// <summary>
    /// A null blob only logs a warning and leaves Loaded false. Each layer is stored as a whole
    /// plane, rows in y order with x varying fastest. With chunkSize 32, each ushort plane takes
    /// 2048 bytes and each byte plane 1024. The skipped int header plus five ushort planes and
    /// three byte planes comes to 4 + 10240 + 3072 = 13316 bytes before the items length.
    /// </summary>
    public void Load(byte[] bytes)
    {
        if (bytes == null)
        {
            Debug.LogWarning("empty chunk.");

            return;
        }

        using (MemoryStream ms = new MemoryStream(bytes))
        {
            using (BinaryReader reader = new BinaryReader(ms))
            {
                // This leading int is read only to advance the stream; its value is not used.
                reader.ReadInt32();

                for (int y = 0; y < chunkSize; y++)
                {
                    for (int x = 0; x < chunkSize; x++)
                    {
                        blocks[x, y] = reader.ReadUInt16();
                    }
                }

                for (int y = 0; y < chunkSize; y++)
                {
                    for (int x = 0; x < chunkSize; x++)
                    {
                        backBlocks[x, y] = reader.ReadUInt16();
                    }
                }

                for (int y = 0; y < chunkSize; y++)
                {
                    for (int x = 0; x < chunkSize; x++)
                    {
                        coverages[x, y] = reader.ReadUInt16();
                    }
                }

                for (int y = 0; y < chunkSize; y++)
                {
                    for (int x = 0; x < chunkSize; x++)
                    {
                        ores[x, y] = reader.ReadUInt16();
                    }
                }

                for (int y = 0; y < chunkSize; y++)
                {
                    for (int x = 0; x < chunkSize; x++)
                    {
                        liquidMass[x, y] = reader.ReadUInt16();
                        newLiquidMass[x, y] = liquidMass[x, y];
                    }
                }

                for (int y = 0; y < chunkSize; y++)
                {
                    for (int x = 0; x < chunkSize; x++)
                    {
                        liquidType[x, y] = (LiquidID)reader.ReadByte();
                    }
                }

                for (int y = 0; y < chunkSize; y++)
                {
                    for (int x = 0; x < chunkSize; x++)
                    {
                        options[x, y] = reader.ReadByte();
                    }
                }

                for (int y = 0; y < chunkSize; y++)
                {
                    for (int x = 0; x < chunkSize; x++)
                    {
                        mapLight[x, y] = reader.ReadByte();
                    }
                }

                // A length of 0 or less stores null, which makes LoadItemsAndEntities skip
                // parsing.
                int itemsLength = reader.ReadInt32();

                if (itemsLength > 0)
                {
                    itemsToLoad = reader.ReadBytes(itemsLength);
                }
                else
                {
                    itemsToLoad = null;
                }

                // Each colour is stored as three bytes, red, green and blue, and alpha is always
                // set to 255.
                lightColor1 = new Color32(reader.ReadByte(), reader.ReadByte(), reader.ReadByte(), 255);
                lightColor2 = new Color32(reader.ReadByte(), reader.ReadByte(), reader.ReadByte(), 255);
                lightColor3 = new Color32(reader.ReadByte(), reader.ReadByte(), reader.ReadByte(), 255);
                lightColor4 = new Color32(reader.ReadByte(), reader.ReadByte(), reader.ReadByte(), 255);
                lightColor5 = new Color32(reader.ReadByte(), reader.ReadByte(), reader.ReadByte(), 255);

                placeName = reader.ReadString();

                musicName = reader.ReadString();

                ambientName = reader.ReadString();

                audioSnapshot = (AudioSnapshot)reader.ReadByte();
            }
        }

        MarkNeedUpdateBlocks();

        MarkNeedUpdateBackBlocks();

        Loaded = true;
    }

    /// <summary>
    /// In the Region scene, a chunk with unsaved changes is not queued for clearing here. In other
    /// scenes the chunk is always queued. Once IsFree is set, MarkToSave no longer queues saves.
    /// </summary>
    public void Free()
    {
        IsFree = true;

        if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.Region)
        {
            if (!needSave)
                Region.Instance.EnqueueToClear(this);
        }
        else
        {
            Region.Instance.EnqueueToClear(this);
        }
    }

    /// <summary>
    /// Clears the chunk, returns any liquid renderer to its pool and drops the reference, then puts
    /// this chunk back in the region's pool.
    /// </summary>
    public void ClearToPool()
    {
        ClearChunk();
        if (liquidRenderer)
        {
            liquidRenderer.ReturnToPool();

            liquidRenderer = null;
        }
        Region.Instance.AddToChunkPool(this);
    }

    /// <summary>
    /// Only the first change queues a save; later calls while needSave is true do nothing. Freed
    /// chunks and non-Region scenes never queue.
    /// </summary>
    public void MarkToSave()
    {
        if (needSave == false && !IsFree && SceneDefinitions.Instance.scene == SceneDefinitions.Scene.Region)
        {
            needSave = true;

            region.EnqueueSave(this);
        }
    }
}
