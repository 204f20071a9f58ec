/*
 * Holds one hand-made map as a dictionary of cells plus its preferences and marker arrays, and
 * keeps it in step with the live region. Every cell setter reads a cell, changes that value,
 * stores it through Put and then mirrors the change into Region.Instance. Put drops empty cells
 * and raises both the Saved and changed flags. Load reads a file, or the player's changed copy,
 * and hands the markers either to the map editor or to the region; LoadMap reads one for region
 * generation without touching the scene. Save and SaveMapChanges both go through WriteFile, and
 * ReadMap must follow its field order exactly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using MapEditor;

/// <summary>
/// A hand-made map, the content of a .roam file: its cells keyed by map coordinates (planet
/// position minus origin), its preferences, start positions, exits, triggers, checkpoints, camera
/// colliders and dialogue events. In the map editor and in map scenes every setter changes both
/// the map and the live chunk.
///
/// File layout: ushort width, byte MapType, int minX, minY, maxX, maxY (the header RegionGenerator
/// reads), then the preferences, the marker lists and the cells (int count, then per cell its key
/// and every layer; item and entity records as int length + bytes, 0 for none), then the ambient
/// background's id ("" for none; a file written before it ends with the cells and has none).
/// </summary>
public class Map
{
    public enum MapType
    {
        Terrain,
        Internal,
        SpecialTerrain,
        Instance
    }

    public enum AudioSnapshot : byte
    {
        None,
        Normal,
        Boss,
        DayCicle
    }

    public enum RainType
    {
        Default,
        AlwaysRain,
        Cloudy
    }

    public enum LightType
    {
        Default,
        Custom
    }

    public enum TemperatureType
    {
        Default,
        Custom
    }

    public enum ZoomType
    {
        Dynamic,
        Fixed
    }

    /// <summary>
    /// Bit flags packed into a cell's options byte; each is a distinct bit, so several can be set
    /// at once, e.g. blocked (1) and musicMark (4) together give 5.
    /// </summary>
    private const byte m_blocked = 1;
    private const byte m_building = 2;
    private const byte m_musicMark = 4;
    private const byte m_showName = 8;
    private const byte m_notSpawn = 16;

    /// <summary>
    /// Planet position of map coordinate (0, 0) in the map editor.
    /// </summary>
    public static readonly Vector2i defaultOrigin = new Vector2i(512, 512);

    public string name = "";
    /// <summary>
    /// File the map was read from or last saved to; while it is null or empty, Save opens the save
    /// window instead of writing.
    /// </summary>
    private string path;
    private MapType type = MapType.Terrain;
    public Vector2i origin = defaultOrigin;
    /// <summary>
    /// Cells keyed by Utils.ConvertToKeySigned of map coordinates (planet position minus origin); a
    /// coordinate with nothing on it has no entry.
    /// </summary>
    public Dictionary<int, MapBlockData> map = new Dictionary<int, MapBlockData>();
    /// <summary>
    /// Saved tracks the editor's file and is set true only by Load and Save; Put sets it false and
    /// sets changed true, and SaveMapChanges is what resets changed.
    /// </summary>
    public bool Saved { get; set; } = true;
    // Changes made while playing, written to the player's save by SaveMapChanges.
    private bool changed;

    public BiomeID ReferenceBiome { get; set; } = BiomeID.Grasslands;
    public bool showMapName;
    public bool allowExitToMap = true;
    public ZoomType zoomType;
    public float zoom = 5f;
    public LightType lightType;
    public Color backgroundLightColor = Color.black;
    public Color lightColor1 = Color.white;
    public Color lightColor2 = Color.white;
    public Color lightColor3 = Color.white;
    public Color lightColor4 = Color.white;
    public Color lightColor5 = Color.white;
    public TemperatureType temperatureType;
    public float temperature = 20f;
    public RainType rainType;
    public string music = "none";
    public string ambient = "none";
    // The AmbientBackground's id, its prefab's name under Resources/AmbientBackgrounds ("" for none).
    public string ambientBackground = "";
    public AudioSnapshot snapshot;
    public bool setTimeAtStart;
    public bool fixedTime;
    public List<VariableData> initVariables = new List<VariableData>();
    public List<VariableData> overwriteVariables = new List<VariableData>();

    /// <summary>
    /// Holds the marker starts first and the item-exit starts after them; ReadMap recovers the
    /// markers as the first markerStarts.Length entries.
    /// </summary>
    public StartPos[] startPositions = new StartPos[0];
    // The start positions placed as markers in the editor; startPositions also holds the ones
    // items with an exit declare.
    private StartPos[] markerStarts = new StartPos[0];
    public EventActionGroup[] events = new EventActionGroup[0];
    private ExitPos[] exits = new ExitPos[0];
    private TriggerData[] triggers = new TriggerData[0];
    public CheckpointData[] checkpoints = new CheckpointData[0];
    private CamColliderData[] camColliders = new CamColliderData[0];

    public MapType Type => type;

    /// <summary>
    /// World position of the origin (0.5 units a block).
    /// </summary>
    public Vector3 worldOrigin => new Vector3(origin.x * 0.5f, origin.y * 0.5f, 0);

    public void SetType(string typeName)
    {
        // Enum.Parse throws for a name that is not a MapType member, and then type and Saved stay
        // unchanged.
        type = (MapType)Enum.Parse(typeof(MapType), typeName);
        Saved = false;
    }

    #region Coordinates
    public Vector2i GetMapCoordinates()
    {
        // Uses the region's current planet position.
        return GetMapCoordinates(Region.Instance.GetPlanetPosition());
    }

    public Vector2i GetMapCoordinates(Vector2i planetCoord)
    {
        // Example: planet (515, 510) with origin (512, 512) gives map coordinates (3, -2).
        return planetCoord - origin;
    }

    public int PlanetCoordToMapKey(Vector2i planetCoord)
    {
        // Every lookup and Put goes through this, so a cell's key always depends on the current
        // origin.
        return Utils.ConvertToKeySigned(planetCoord - origin);
    }

    public MapBlockData GetMapBlockData(Vector2i planetCoord)
    {
        // A missing cell yields default(MapBlockData), which the setters treat as an empty cell
        // they can fill and store back.
        map.TryGetValue(PlanetCoordToMapKey(planetCoord), out MapBlockData data);
        return data;
    }

    public bool TryGetMapBlockData(Vector2i planetCoord, out MapBlockData data)
    {
        return map.TryGetValue(PlanetCoordToMapKey(planetCoord), out data);
    }

    public Color32 GetLightColor(byte value)
    {
        // Only values 1 to 5 select a colour; 0 and anything above 5 give black.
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

    /// <summary>
    /// Stores a cell; a cell left with nothing on it leaves the map.
    /// </summary>
    private void Put(Vector2i planetCoord, MapBlockData data)
    {
        int key = PlanetCoordToMapKey(planetCoord);
        // A cell cleared back to the default value is removed, so the map and the written file
        // only carry cells with content.
        if (data == default(MapBlockData))
            map.Remove(key);
        else
            map[key] = data;
        // Both flags are raised on every store: Saved for the editor file, changed for
        // SaveMapChanges during play.
        Saved = false;
        changed = true;
    }
    #endregion

    #region Cells
    public void SetFrontBlock(ushort id, Vector2i planetCoord, bool overlap, bool generatePickup = false, bool playParticle = false)
    {
        SetBlock(id, planetCoord, false, overlap, generatePickup, playParticle);
    }

    public void SetBackBlock(ushort id, Vector2i planetCoord, bool overlap, bool generatePickup = false, bool playParticle = false)
    {
        SetBlock(id, planetCoord, true, overlap, generatePickup, playParticle);
    }

    /// <summary>
    /// Without overlap a block is only put on an empty cell; id 0 removes the block.
    /// </summary>
    private void SetBlock(ushort id, Vector2i planetCoord, bool isBack, bool overlap, bool generatePickup, bool playParticle)
    {
        // The changes below go into the map only through the Put call further down.
        MapBlockData data = GetMapBlockData(planetCoord);
        ushort current = isBack ? data.backBlock : data.block;
        // Without overlap, placing onto an occupied layer is refused, but id 0 always goes
        // through, so erasing works in both modes. Example: current 3 and id 7 without overlap
        // returns at once; id 0 clears the layer.
        if (!overlap && id != 0 && current != 0)
            return;

        if (isBack)
            data.backBlock = id;
        else
            data.block = id;
        // The record is stored first, then the live region is told: id 0 removes the block (with
        // optional pickup and particles), any other id sets it.
        Put(planetCoord, data);

        if (id == 0)
            Region.Instance.RemoveBlock(planetCoord.x, planetCoord.y, isBack, generatePickup, playParticle);
        else
            Region.Instance.SetBlock(planetCoord.x, planetCoord.y, (BlockID)id, isBack, true);
    }

    public void SetCoverage(ushort id, Vector2i planetCoord, bool overlap)
    {
        MapBlockData data = GetMapBlockData(planetCoord);
        // Same overlap rule as SetBlock.
        if (!overlap && id != 0 && data.coverage != 0)
            return;
        data.coverage = id;
        Put(planetCoord, data);
        Region.Instance.SetCoverage(planetCoord.x, planetCoord.y, id);
    }

    public void SetOre(ushort id, Vector2i planetCoord, bool overlap)
    {
        MapBlockData data = GetMapBlockData(planetCoord);
        if (!overlap && id != 0 && data.ore != 0)
            return;
        data.ore = id;
        Put(planetCoord, data);
        Region.Instance.SetOre(planetCoord.x, planetCoord.y, id);
    }

    /// <summary>
    /// Records the liquid of a cell. The live cell is changed only when it holds something else,
    /// so mirroring a flow that already happened leaves the simulation alone.
    /// </summary>
    public void SetLiquid(LiquidID liquid, ushort mass, Vector2i planetCoord)
    {
        MapBlockData data = GetMapBlockData(planetCoord);
        // A mass of zero stores LiquidID.None, so a drained cell records no liquid type.
        data.liquid = mass > 0 ? liquid : LiquidID.None;
        data.liquidMass = mass;
        Put(planetCoord, data);

        ChunkBlock cb = Region.Instance.GetChunkBlock(planetCoord);
        // Skipped when the chunk is not loaded (null chunk) or when the live cell already has this
        // liquid type and mass.
        if (cb.chunk != null && (cb.chunk.liquidType[cb.x, cb.y] != data.liquid || cb.chunk.newLiquidMass[cb.x, cb.y] != mass))
            Region.Instance.SetLiquid(planetCoord.x, planetCoord.y, liquid, mass);
    }

    private void SetOption(byte option, bool value, Vector2i planetCoord)
    {
        MapBlockData data = GetMapBlockData(planetCoord);
        // Example: options 1 with option 2 set gives 3; clearing 2 from 3 gives 1 again.
        if (value)
            data.options |= option;
        else
            data.options &= (byte)~option;
        Put(planetCoord, data);
    }

    public void SetBlocked(bool value, Vector2i planetCoord)
    {
        // The record is written first, then the live cell; the other flag setters keep the same
        // order.
        SetOption(m_blocked, value, planetCoord);
        Region.Instance.SetBlocked(planetCoord.x, planetCoord.y, value);
    }

    public void SetBuilding(bool value, Vector2i planetCoord)
    {
        SetOption(m_building, value, planetCoord);
        Region.Instance.SetBuilding(planetCoord.x, planetCoord.y, value);
    }

    public void SetMusicMark(bool value, Vector2i planetCoord)
    {
        SetOption(m_musicMark, value, planetCoord);
        Region.Instance.SetMusicMark(planetCoord.x, planetCoord.y, value);
    }

    public void SetShowName(bool value, Vector2i planetCoord)
    {
        SetOption(m_showName, value, planetCoord);
        Region.Instance.SetShowName(planetCoord.x, planetCoord.y, value);
    }

    public void SetNotSpawn(bool value, Vector2i planetCoord)
    {
        SetOption(m_notSpawn, value, planetCoord);
        Region.Instance.SetNotSpawn(planetCoord.x, planetCoord.y, value);
    }

    public void SetMapLight(byte value, Vector2i planetCoord)
    {
        MapBlockData data = GetMapBlockData(planetCoord);
        data.mapLight = value;
        Put(planetCoord, data);
        Region.Instance.SetMapLight(planetCoord.x, planetCoord.y, value);
    }
    #endregion

    #region Items and entities
    /// <summary>
    /// The world item holding the cell, or null.
    /// </summary>
    public WorldItem GetItem(Vector2i planetCoord)
    {
        // Reads the registered block at the position; its worldItem is null when no item holds the
        // cell.
        return Region.Instance.GetRegisteredBlock(planetCoord).worldItem;
    }

    /// <summary>
    /// Places the item (map editor) in the live chunk and records it in the map.
    /// </summary>
    public void SetItem(ushort id, Vector2i planetCoord, SideDirection side)
    {
        // Nothing is placed or recorded when the cell's chunk is not loaded.
        ChunkBlock cb = Region.Instance.GetChunkBlock(planetCoord);
        if (cb.chunk == null)
            return;

        WorldItem worldItem = cb.chunk.SetItem(cb.x, cb.y, ItemDatabase.Instance.GetItem<Misc>(id), true, side, false, false, true);
        // chunk.SetItem returns null when it does not place the item, and then the cell keeps its
        // old record.
        if (worldItem != null)
            ResaveItem(worldItem, planetCoord);
    }

    /// <summary>
    /// Places an item the player put down in a map cell. False when it does not fit.
    /// </summary>
    public bool SetItem(Misc misc, Chunk chunk, int x, int y, SideDirection side)
    {
        WorldItem worldItem = chunk.SetItem(x, y, misc, true, side, true, false, true);
        if (worldItem == null)
            return false;

        // The chunk-local x and y are turned into the planet position that keys the record.
        ResaveItem(worldItem, Region.Instance.GetPlanetPosition(chunk, x, y));
        return true;
    }

    /// <summary>
    /// Writes the item's current record into the cell it stands on.
    /// </summary>
    public void ResaveItem(WorldItem worldItem, Vector2i planetCoord)
    {
        MapBlockData data = GetMapBlockData(planetCoord);
        // The item writes itself through SaveToStream; the writer is flushed before ToArray so its
        // buffered bytes are in the stream, and the result replaces any earlier item record of the
        // cell.
        using (MemoryStream ms = new MemoryStream())
        {
            using (BinaryWriter writer = new BinaryWriter(ms))
            {
                worldItem.SaveToStream(writer);
                writer.Flush();
                data.item = ms.ToArray();
            }
        }
        Put(planetCoord, data);
    }

    public void RemoveItem(Vector2i planetCoord, bool generatePickup, bool destroy)
    {
        // A live item goes through the other overload, which clears its record too; without one, a
        // leftover record is cleared on its own.
        WorldItem worldItem = GetItem(planetCoord);
        if (worldItem != null)
        {
            RemoveItem(worldItem, generatePickup, destroy);
        }
        else if (TryGetMapBlockData(planetCoord, out MapBlockData data) && data.item != null)
        {
            data.item = null;
            Put(planetCoord, data);
        }
    }

    public void RemoveItem(WorldItem worldItem, bool generatePickup, bool destroy)
    {
        // The item's own chunk and local position decide which cell's record is cleared.
        Vector2i planetCoord = Region.Instance.GetPlanetPosition(worldItem.chunk, worldItem.x, worldItem.y);
        MapBlockData data = GetMapBlockData(planetCoord);
        data.item = null;
        // The record is cleared before the chunk removes the item.
        Put(planetCoord, data);
        worldItem.chunk.RemoveItem(worldItem, generatePickup, destroy, false);
    }

    /// <summary>
    /// Creates the entity (map editor) at the cell and records it; without overlap a cell that
    /// already holds an entity is left as it is.
    /// </summary>
    public void SetEntity(EntityManager.EntityData entityData, Vector2i planetCoord, bool overlap)
    {
        ChunkBlock cb = Region.Instance.GetChunkBlock(planetCoord);
        if (cb.chunk == null || entityData == null)
            return;
        // Without overlap, a cell whose record already holds an entity keeps it, and nothing is
        // created.
        if (!overlap && GetMapBlockData(planetCoord).entity != null)
            return;

        EntityManager.Entity entity = UnityEngine.Object.Instantiate(entityData.prefab);
        entity.entityData = entityData;
        // Every created entity gets a fresh Guid.
        entity.guid = Guid.NewGuid();
        entity.chunk = cb.chunk;
        EntityManager.EntitySerializer entitySerializer = entity.GetComponent<EntityManager.EntitySerializer>();
        // Its Start comes next frame: the record written below needs the serializer set up now.
        entitySerializer.Init();
        entitySerializer.planetPosition = planetCoord;
        // 0.5 world units per block: planet (515, 510) puts the entity at (257.5, 255).
        entity.SetPosition((Vector3)(planetCoord * 0.5f));

        // In the map editor its BaseMobAI, when present, is disabled, and its CharacterBounds join
        // the editor's entity list.
        if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.MapEditor)
        {
            EntityManager.BaseMobAI ai = entity.GetComponent<EntityManager.BaseMobAI>();
            if (ai)
                ai.enabled = false;
            MapEditorManager.Instance.entities.Add(entity.GetComponent<CharacterBounds>());
        }

        // Registered with the chunk, then recorded by ResaveEntity, which relies on the
        // planetPosition set above.
        cb.chunk.entities.Add(entitySerializer);
        ResaveEntity(entitySerializer);
    }

    /// <summary>
    /// Writes the entity's current record into the cell at its planet position.
    /// </summary>
    public void ResaveEntity(EntityManager.EntitySerializer entitySerializer)
    {
        // Keyed by the serializer's planetPosition, not by the entity's current transform.
        MapBlockData data = GetMapBlockData(entitySerializer.planetPosition);
        using (MemoryStream ms = new MemoryStream())
        {
            using (BinaryWriter writer = new BinaryWriter(ms))
            {
                entitySerializer.SaveToStream(writer);
                writer.Flush();
                data.entity = ms.ToArray();
            }
        }
        Put(entitySerializer.planetPosition, data);
    }

    public void RemoveEntity(Vector2i planetCoord)
    {
        // Only the record is cleared; no live entity is touched here.
        if (TryGetMapBlockData(planetCoord, out MapBlockData data) && data.entity != null)
        {
            data.entity = null;
            Put(planetCoord, data);
        }
    }
    #endregion

    #region Files
    /// <summary>
    /// Opens a map in the map editor at the default origin.
    /// </summary>
    public void Load(string path)
    {
        // Uses defaultOrigin (512, 512) as the origin.
        Load(path, defaultOrigin);
    }

    /// <summary>
    /// Reads the map with its origin at location and puts its markers into the scene: the map
    /// editor's viewers in the map editor, the region's exits, triggers, checkpoints and camera
    /// colliders elsewhere. While playing, the player's changed copy is read when there is one.
    /// </summary>
    public void Load(string path, Vector2i location)
    {
        // name must be set before ChangesPath is called, because that path is built from it.
        this.path = path;
        name = Path.GetFileNameWithoutExtension(path);
        origin = location;

        bool mapEditor = SceneDefinitions.Instance.scene == SceneDefinitions.Scene.MapEditor;
        string changesPath = ChangesPath();
        // During play, an existing changed copy in the player's save is read instead of the
        // original file; the map editor always reads path.
        using (BinaryReader reader = new BinaryReader(File.OpenRead(!mapEditor && changesPath != null && File.Exists(changesPath) ? changesPath : path)))
        {
            ReadMap(reader);
        }
        // An empty id means no ambient background; otherwise the prefab is loaded by id, and
        // Resources.Load gives null when no such asset exists.
        AmbientBackground ambientPrefab = ambientBackground == "" ? null : Resources.Load<AmbientBackground>("AmbientBackgrounds/" + ambientBackground);
        if (mapEditor)
            MapEditorManager.Instance.SetAmbientBackground(ambientPrefab);
        else
            Region.Instance.SetAmbientBackground(ambientPrefab);
        // Reading does not go through Put, so both flags are set here: nothing unsaved and nothing
        // changed yet.
        Saved = true;
        changed = false;

        if (mapEditor)
        {
            MapEditorManager editor = MapEditorManager.Instance;
            editor.SetStartPositions(markerStarts);
            editor.SetExitMarks(exits);
            for (int i = 0; i < triggers.Length; i++)
            {
                // Trigger positions are stored relative to the world origin: with origin (512,
                // 512), a stored position (2, 1) appears at (258, 257).
                triggers[i].actions.root = origin;
                editor.AddTrigger(triggers[i].onlyPlayer, triggers[i].constant, triggers[i].position + (Vector2)worldOrigin, triggers[i].size, triggers[i].activationCondition, triggers[i].actions);
            }
            for (int i = 0; i < checkpoints.Length; i++)
            {
                // Checkpoints are stored in block coordinates, so the block origin is added, not
                // worldOrigin.
                editor.AddCheckpoint(checkpoints[i].id, checkpoints[i].position + origin, checkpoints[i].reset, checkpoints[i].actions);
            }
            for (int i = 0; i < camColliders.Length; i++)
            {
                editor.AddCamCollider(camColliders[i].position + (Vector2)worldOrigin, camColliders[i].size);
            }
            DialogueEventsManager.Instance.SetEvents(events);
            // Chunks reload so that the cells just read show in the editor.
            Region.Instance.ReloadAllChunks();
        }
        else
        {
            Region region = Region.Instance;
            region.SetExitMarks(exits);
            // Earlier map triggers are cleared first, so loading again does not stack them; camera
            // colliders are cleared the same way below.
            region.ClearMapTriggers();
            for (int i = 0; i < triggers.Length; i++)
            {
                TriggerData trigger = triggers[i];
                // Each trigger, checkpoint, camera collider and event gets origin as its root,
                // while its stored position stays relative.
                trigger.actions.root = origin;
                region.AddTriggerOnMainThread(trigger);
            }
            for (int i = 0; i < checkpoints.Length; i++)
            {
                CheckpointData checkpoint = checkpoints[i];
                checkpoint.root = origin;
                region.AddCheckpointOnMainThread(checkpoint);
            }
            region.ClearCamColliders();
            for (int i = 0; i < camColliders.Length; i++)
            {
                CamCollider camCollider = region.AddCamCollider();
                camCollider.Size = camColliders[i].size;
                camCollider.root = origin;
                camCollider.Position = camColliders[i].position;
            }
            for (int i = 0; i < events.Length; i++)
            {
                events[i].root = origin;
            }
        }
    }

    /// <summary>
    /// Reads a map for region generation: its cells into mapLocation (keyed by map coordinates),
    /// its light colours, music and snapshot, and its markers into the generator, rooted at
    /// location.
    /// </summary>
    public static void LoadMap(string path, RegionGenerator rg, Vector2i location, MapLocation mapLocation)
    {
        // Uses a fresh Map, so the scene, Region, the editor and this map's flags are left
        // untouched.
        Map loaded = new Map();
        loaded.name = Path.GetFileNameWithoutExtension(path);
        using (BinaryReader reader = new BinaryReader(File.OpenRead(path)))
        {
            loaded.ReadMap(reader);
        }

        // mapLocation takes the dictionary itself, not a copy.
        mapLocation.mapData = loaded.map;
        mapLocation.lightColor1 = loaded.lightColor1;
        mapLocation.lightColor2 = loaded.lightColor2;
        mapLocation.lightColor3 = loaded.lightColor3;
        mapLocation.lightColor4 = loaded.lightColor4;
        mapLocation.lightColor5 = loaded.lightColor5;
        mapLocation.musicName = loaded.music;
        mapLocation.ambientName = loaded.ambient;
        mapLocation.audioSnapshot = loaded.snapshot;

        // Start positions, item-exit starts included, are shifted by location: ID "A" at (3, 4)
        // with location (100, 50) becomes (103, 54).
        for (int i = 0; i < loaded.startPositions.Length; i++)
        {
            StartPos startPos = loaded.startPositions[i];
            rg.startPositions.Add(new StartPos(startPos.ID, startPos.x + location.x, startPos.y + location.y));
        }
        // Triggers, checkpoints, camera colliders and events are passed as read, together with
        // location, to the generator's own methods.
        for (int i = 0; i < loaded.triggers.Length; i++)
        {
            rg.AddTriggerData(loaded.triggers[i], location);
        }
        for (int i = 0; i < loaded.checkpoints.Length; i++)
        {
            rg.AddCheckpointData(loaded.checkpoints[i], location);
        }
        for (int i = 0; i < loaded.camColliders.Length; i++)
        {
            rg.AddCamColliderData(loaded.camColliders[i], location);
        }
        for (int i = 0; i < loaded.events.Length; i++)
        {
            rg.AddEvent(loaded.events[i], location);
        }
    }

    /// <summary>
    /// Saves to saveName (a full file path), or to the file the map came from when it is null.
    /// A map that never had a file asks for one first and returns false.
    /// </summary>
    public bool Save(string saveName)
    {
        // A given name replaces path for this save and later ones.
        if (saveName != null)
            path = saveName;

        if (string.IsNullOrEmpty(path))
        {
            // The callback calls Save again with the chosen file, which then goes on to write.
            RiseUtils.SaveWindow.Instance.Popup(RiseUtils.SaveWindow.Type.Save, "roam", file => Save(file));
            return false;
        }

        try
        {
            // In the map editor the markers and the current ambient background are first taken
            // from the editor; during play the arrays read at load time are written back as they
            // are.
            if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.MapEditor)
            {
                CollectEditorMarkers();
                AmbientBackground current = MapEditorManager.Instance.currentAmbient;
                ambientBackground = current == null ? "" : current.id;
            }

            // name follows the file name, so ChangesPath and later loads use it.
            name = Path.GetFileNameWithoutExtension(path);
            WriteFile(path);
            Saved = true;
            return true;
        }
        catch (Exception e)
        {
            // On failure Saved keeps its earlier value and false is returned.
            Debug.LogError("Error saving map: " + e);
            return false;
        }
    }

    public void SaveAndQuit(string saveName)
    {
        // Quits only on true, so neither a failed write nor the opened save window closes the
        // application.
        if (Save(saveName))
            Application.Quit();
    }

    /// <summary>
    /// Writes the cells changed while playing into the player's save.
    /// </summary>
    public void SaveMapChanges()
    {
        string changesPath = ChangesPath();
        // Nothing is written without changes, without a name or a GameManager, or in the map
        // editor.
        if (!changed || changesPath == null || SceneDefinitions.Instance.scene == SceneDefinitions.Scene.MapEditor)
            return;

        try
        {
            // Creates the Maps folder under the save when it does not exist yet.
            Directory.CreateDirectory(Path.GetDirectoryName(changesPath));
            WriteFile(changesPath);
            // changed is reset only after a successful write, so a failed write is attempted again
            // on the next call.
            changed = false;
        }
        catch (Exception e)
        {
            Debug.LogError("Error saving map changes: " + e);
        }
    }

    private string ChangesPath()
    {
        // Returns null without a map name or a GameManager; Load then reads the original file and
        // SaveMapChanges skips.
        if (string.IsNullOrEmpty(name) || GameManager.Instance == null)
            return null;
        return LevelPrefs.SavePath + GameManager.Instance.SaveName + "/Maps/" + name + ".roam";
    }

    /// <summary>
    /// Takes the markers from the map editor's viewers, relative to the origin.
    /// </summary>
    private void CollectEditorMarkers()
    {
        MapEditorManager editor = MapEditorManager.Instance;

        // Each marker start takes its viewer's ID and planet position.
        markerStarts = new StartPos[editor.startPositions.Count];
        for (int i = 0; i < markerStarts.Length; i++)
        {
            Vector2i position = editor.startPositions[i].GetPlanetPosition();
            markerStarts[i] = new StartPos(editor.startPositions[i].ID, position.x, position.y);
        }
        // startPositions gets the marker starts first, then the starts declared by items with an
        // exit; WriteFile writes markerStarts.Length ahead of them so ReadMap can split them
        // again.
        List<StartPos> starts = new List<StartPos>(markerStarts);
        starts.AddRange(editor.itemExitPositions.Values);
        startPositions = starts.ToArray();

        exits = new ExitPos[editor.exitMarks.Count];
        for (int i = 0; i < exits.Length; i++)
        {
            ExitMark exitMark = editor.exitMarks[i];
            Vector2i position = exitMark.GetPlanetPosition();
            exits[i] = new ExitPos(exitMark.ID, exitMark.scene, exitMark.startID, position.x, position.y, exitMark.openCondition);
        }

        triggers = new TriggerData[editor.triggers.Count];
        for (int i = 0; i < triggers.Length; i++)
        {
            TriggerViewer viewer = editor.triggers[i];
            triggers[i] = new TriggerData
            {
                onlyPlayer = viewer.onlyPlayer,
                constant = viewer.Constant,
                position = viewer.GetPosition(),
                size = viewer.Size,
                activationCondition = viewer.activationCondition,
                actions = viewer.actions
            };
        }

        checkpoints = new CheckpointData[editor.checkpoints.Count];
        for (int i = 0; i < checkpoints.Length; i++)
        {
            CheckpointViewer viewer = editor.checkpoints[i];
            checkpoints[i] = new CheckpointData
            {
                id = viewer.ID,
                position = viewer.GetPlanetPosition(),
                reset = viewer.reset,
                actions = viewer.actions
            };
        }

        camColliders = new CamColliderData[editor.camColliders.Count];
        for (int i = 0; i < camColliders.Length; i++)
        {
            camColliders[i] = new CamColliderData
            {
                position = editor.camColliders[i].GetPosition(),
                size = editor.camColliders[i].Size
            };
        }

        // Dialogue events come from DialogueEventsManager, not from the viewers.
        events = DialogueEventsManager.Instance.GetEvents();
    }

    private void WriteFile(string filePath)
    {
        int minX = 0, minY = 0, maxX = 0, maxY = 0;
        // first stays true for an empty map, leaving all bounds at 0. Example: cells at x = -2 and
        // x = 5 give minX -2 and maxX 5.
        bool first = true;
        foreach (int key in map.Keys)
        {
            Vector2i coord = Utils.ConvertToCoordSigned(key);
            if (first)
            {
                minX = maxX = coord.x;
                minY = maxY = coord.y;
                first = false;
            }
            minX = Mathf.Min(minX, coord.x);
            minY = Mathf.Min(minY, coord.y);
            maxX = Mathf.Max(maxX, coord.x);
            maxY = Mathf.Max(maxY, coord.y);
        }

        using (BinaryWriter writer = new BinaryWriter(File.Create(filePath)))
        {
            // Columns are counted inclusively, so -2 to 5 gives a width of 8; an empty map writes
            // 0.
            writer.Write((ushort)(first ? 0 : maxX - minX + 1));
            writer.Write((byte)type);
            writer.Write(minX);
            writer.Write(minY);
            writer.Write(maxX);
            writer.Write(maxY);

            // The preferences follow in a fixed order that ReadMap reads back field by field; a
            // new field must go in at the same place in both.
            writer.Write((byte)ReferenceBiome);
            writer.Write(showMapName);
            writer.Write(allowExitToMap);
            writer.Write((byte)zoomType);
            writer.Write(zoom);
            writer.Write((byte)lightType);
            WriteColor(writer, backgroundLightColor);
            WriteColor(writer, lightColor1);
            WriteColor(writer, lightColor2);
            WriteColor(writer, lightColor3);
            WriteColor(writer, lightColor4);
            WriteColor(writer, lightColor5);
            writer.Write((byte)temperatureType);
            writer.Write(temperature);
            writer.Write((byte)rainType);
            // Null strings are written as "", because BinaryWriter.Write(string) throws on null.
            writer.Write(music ?? "");
            writer.Write(ambient ?? "");
            writer.Write((byte)snapshot);
            writer.Write(setTimeAtStart);
            writer.Write(fixedTime);
            WriteVariables(writer, initVariables);
            WriteVariables(writer, overwriteVariables);

            // The marker count comes first, then every start position with the markers leading.
            writer.Write(markerStarts.Length);
            writer.Write(startPositions.Length);
            for (int i = 0; i < startPositions.Length; i++)
            {
                writer.Write(startPositions[i].ID ?? "");
                writer.Write(startPositions[i].x);
                writer.Write(startPositions[i].y);
            }

            writer.Write(exits.Length);
            for (int i = 0; i < exits.Length; i++)
            {
                // A missing condition or action group is written as a new empty one, so every
                // exit, trigger and checkpoint record holds the groups ReadMap expects.
                writer.Write(exits[i].ID ?? "");
                writer.Write(exits[i].scene ?? "");
                writer.Write(exits[i].startID ?? "");
                writer.Write(exits[i].x);
                writer.Write(exits[i].y);
                (exits[i].openCondition ?? new ConditionGroup()).SaveToStream(writer);
            }

            writer.Write(triggers.Length);
            for (int i = 0; i < triggers.Length; i++)
            {
                writer.Write(triggers[i].onlyPlayer);
                writer.Write(triggers[i].constant);
                writer.Write(triggers[i].position.x);
                writer.Write(triggers[i].position.y);
                writer.Write(triggers[i].size.x);
                writer.Write(triggers[i].size.y);
                (triggers[i].activationCondition ?? new ConditionGroup()).SaveToStream(writer);
                (triggers[i].actions ?? new EventActionGroup()).SaveToStream(writer);
            }

            writer.Write(checkpoints.Length);
            for (int i = 0; i < checkpoints.Length; i++)
            {
                writer.Write(checkpoints[i].id ?? "");
                writer.Write(checkpoints[i].position.x);
                writer.Write(checkpoints[i].position.y);
                writer.Write(checkpoints[i].reset);
                (checkpoints[i].actions ?? new EventActionGroup()).SaveToStream(writer);
            }

            writer.Write(camColliders.Length);
            for (int i = 0; i < camColliders.Length; i++)
            {
                writer.Write(camColliders[i].position.x);
                writer.Write(camColliders[i].position.y);
                writer.Write(camColliders[i].size.x);
                writer.Write(camColliders[i].size.y);
            }

            writer.Write(events.Length);
            for (int i = 0; i < events.Length; i++)
            {
                events[i].SaveToStream(writer);
            }

            // Cell count, then each cell's key and layers in the order ReadMap reads them; item
            // and entity records go through WriteBytes.
            writer.Write(map.Count);
            foreach (KeyValuePair<int, MapBlockData> cell in map)
            {
                MapBlockData data = cell.Value;
                writer.Write(cell.Key);
                writer.Write(data.block);
                writer.Write(data.backBlock);
                writer.Write(data.coverage);
                writer.Write(data.ore);
                writer.Write((byte)data.liquid);
                writer.Write(data.liquidMass);
                writer.Write(data.options);
                writer.Write(data.mapLight);
                WriteBytes(writer, data.item);
                WriteBytes(writer, data.entity);
            }
            // Written last, so files without it still read: ReadMap takes it only when bytes
            // remain.
            writer.Write(ambientBackground ?? "");
        }
    }

    private void ReadMap(BinaryReader reader)
    {
        // The width and bounds are for RegionGenerator's header read; here they are skipped.
        reader.ReadUInt16();
        type = (MapType)reader.ReadByte();
        reader.ReadInt32();
        reader.ReadInt32();
        reader.ReadInt32();
        reader.ReadInt32();

        ReferenceBiome = (BiomeID)reader.ReadByte();
        showMapName = reader.ReadBoolean();
        allowExitToMap = reader.ReadBoolean();
        zoomType = (ZoomType)reader.ReadByte();
        zoom = reader.ReadSingle();
        lightType = (LightType)reader.ReadByte();
        backgroundLightColor = ReadColor(reader);
        lightColor1 = ReadColor(reader);
        lightColor2 = ReadColor(reader);
        lightColor3 = ReadColor(reader);
        lightColor4 = ReadColor(reader);
        lightColor5 = ReadColor(reader);
        temperatureType = (TemperatureType)reader.ReadByte();
        temperature = reader.ReadSingle();
        rainType = (RainType)reader.ReadByte();
        music = reader.ReadString();
        ambient = reader.ReadString();
        snapshot = (AudioSnapshot)reader.ReadByte();
        setTimeAtStart = reader.ReadBoolean();
        fixedTime = reader.ReadBoolean();
        initVariables = ReadVariables(reader);
        overwriteVariables = ReadVariables(reader);

        // The marker count comes ahead of the full list.
        int markerCount = reader.ReadInt32();
        startPositions = new StartPos[reader.ReadInt32()];
        for (int i = 0; i < startPositions.Length; i++)
        {
            // C# evaluates arguments left to right, so ID, x and y are read in file order; the
            // constructors and object initializers below rely on the same rule.
            startPositions[i] = new StartPos(reader.ReadString(), reader.ReadInt32(), reader.ReadInt32());
        }
        markerStarts = new StartPos[markerCount];
        // The marker starts are the first markerCount entries of startPositions.
        Array.Copy(startPositions, markerStarts, markerCount);

        exits = new ExitPos[reader.ReadInt32()];
        for (int i = 0; i < exits.Length; i++)
        {
            exits[i] = new ExitPos(reader.ReadString(), reader.ReadString(), reader.ReadString(), reader.ReadInt32(), reader.ReadInt32(), ConditionGroup.LoadFromStream(reader));
        }

        triggers = new TriggerData[reader.ReadInt32()];
        for (int i = 0; i < triggers.Length; i++)
        {
            triggers[i] = new TriggerData
            {
                onlyPlayer = reader.ReadBoolean(),
                constant = reader.ReadBoolean(),
                position = new Vector2(reader.ReadSingle(), reader.ReadSingle()),
                size = new Vector2(reader.ReadSingle(), reader.ReadSingle()),
                activationCondition = ConditionGroup.LoadFromStream(reader),
                actions = EventActionGroup.LoadFromStream(reader)
            };
        }

        checkpoints = new CheckpointData[reader.ReadInt32()];
        for (int i = 0; i < checkpoints.Length; i++)
        {
            checkpoints[i] = new CheckpointData
            {
                id = reader.ReadString(),
                position = new Vector2i(reader.ReadInt32(), reader.ReadInt32()),
                reset = reader.ReadBoolean(),
                actions = EventActionGroup.LoadFromStream(reader)
            };
        }

        camColliders = new CamColliderData[reader.ReadInt32()];
        for (int i = 0; i < camColliders.Length; i++)
        {
            camColliders[i] = new CamColliderData
            {
                position = new Vector2(reader.ReadSingle(), reader.ReadSingle()),
                size = new Vector2(reader.ReadSingle(), reader.ReadSingle())
            };
        }

        events = new EventActionGroup[reader.ReadInt32()];
        for (int i = 0; i < events.Length; i++)
        {
            events[i] = EventActionGroup.LoadFromStream(reader);
        }

        int count = reader.ReadInt32();
        map = new Dictionary<int, MapBlockData>(count);
        for (int i = 0; i < count; i++)
        {
            int key = reader.ReadInt32();
            // Read in the order block, backBlock, coverage, ore, liquid and liquidMass, matching
            // WriteFile.
            MapBlockData data = new MapBlockData(reader.ReadUInt16(), reader.ReadUInt16(), reader.ReadUInt16(), reader.ReadUInt16(), (LiquidID)reader.ReadByte(), reader.ReadUInt16());
            data.options = reader.ReadByte();
            data.mapLight = reader.ReadByte();
            data.item = ReadBytes(reader);
            data.entity = ReadBytes(reader);
            map[key] = data;
        }
        // A file that ends after the cells gets "" as its background id.
        ambientBackground = reader.BaseStream.Position < reader.BaseStream.Length ? reader.ReadString() : "";
    }

    private static void WriteColor(BinaryWriter writer, Color32 color)
    {
        // Colours arrive here as Color32, so each channel is stored as one byte and a reload gives
        // back the byte-rounded colour.
        writer.Write(color.r);
        writer.Write(color.g);
        writer.Write(color.b);
        writer.Write(color.a);
    }

    private static Color32 ReadColor(BinaryReader reader)
    {
        return new Color32(reader.ReadByte(), reader.ReadByte(), reader.ReadByte(), reader.ReadByte());
    }

    private static void WriteBytes(BinaryWriter writer, byte[] bytes)
    {
        // A null record is written as length 0.
        if (bytes == null)
        {
            writer.Write(0);
            return;
        }
        writer.Write(bytes.Length);
        writer.Write(bytes);
    }

    private static byte[] ReadBytes(BinaryReader reader)
    {
        int length = reader.ReadInt32();
        // Length 0 reads back as null, so an empty array and a missing record look the same after
        // a round trip.
        return length > 0 ? reader.ReadBytes(length) : null;
    }

    /// <summary>
    /// Each variable as name, type and its value written as text (invariant culture).
    /// </summary>
    private static void WriteVariables(BinaryWriter writer, List<VariableData> variables)
    {
        writer.Write(variables.Count);
        for (int i = 0; i < variables.Count; i++)
        {
            writer.Write(variables[i].name ?? "");
            writer.Write((byte)variables[i].type);
            // The invariant culture keeps the decimal point fixed, so 1.5 is written as "1.5" on
            // any system; a null value becomes "".
            writer.Write(variables[i].value != null ? Convert.ToString(variables[i].value, System.Globalization.CultureInfo.InvariantCulture) : "");
        }
    }

    private static List<VariableData> ReadVariables(BinaryReader reader)
    {
        int count = reader.ReadInt32();
        List<VariableData> variables = new List<VariableData>(count);
        for (int i = 0; i < count; i++)
        {
            VariableData variable = new VariableData();
            variable.name = reader.ReadString();
            variable.type = (VariableData.VarType)reader.ReadByte();
            string text = reader.ReadString();
            System.Globalization.CultureInfo invariant = System.Globalization.CultureInfo.InvariantCulture;
            // Text that fails to parse gives false or 0, and types not listed keep the raw text.
            switch (variable.type)
            {
                case VariableData.VarType.Bool:
                    variable.value = bool.TryParse(text, out bool b) && b;
                    break;
                case VariableData.VarType.Int:
                    int.TryParse(text, System.Globalization.NumberStyles.Integer, invariant, out int n);
                    variable.value = n;
                    break;
                case VariableData.VarType.Float:
                    float.TryParse(text, System.Globalization.NumberStyles.Float, invariant, out float f);
                    variable.value = f;
                    break;
                // Time values are stored and parsed as double.
                case VariableData.VarType.Time:
                    double.TryParse(text, System.Globalization.NumberStyles.Float, invariant, out double d);
                    variable.value = d;
                    break;
                default:
                    variable.value = text;
                    break;
            }
            variables.Add(variable);
        }
        return variables;
    }
    #endregion
}
