using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using EntityManager;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Manager of the Region scene. On Awake it opens the stored save and region (PlayerPrefs
/// "saveName" and "region"), loads the region and the player, then runs the session: game state,
/// entity registry, weather and wind, object pools, UI switches and saving.
/// </summary>
public class GameManager : MonoBehaviour
{
    public delegate void EmptyDelegate();
    public delegate void StateDelegate(GameState state);

    public enum CursorType
    {
        Default,
        Pickaxe,
        Axe
    }

    private static GameManager instance;
    public static GameManager Instance
    {
        get { return instance; }
    }

    [Header("Scene")]
    public Region region;
    public Background background;
    public PlayerCharacter player;
    public CameraTrack CamTrack;
    public OrthographicZoom Zoom;
    public ScreenFade screenFade;
    public CommandLine commandLine;
    public SpeechSubtitle speechSubtitle;
    public Transform speechBubbleContainer;

    [Header("UI")]
    /// <summary>Canvases hidden by DisableUI (the whole interface).</summary>
    public Canvas[] uiCanvases;
    /// <summary>Canvases hidden by DisableHud (bars, hotbar, messages).</summary>
    public Canvas[] hudCanvases;
    public GameObject fpsCounter;
    public GameObject extraInfo;
    public GameObject temperatureInfo;
    public GameObject blockInspector;

    [Header("Cursors")]
    public Texture2D pickaxeCursor;
    public Texture2D axeCursor;
    public Vector2 cursorHotspot;

    [Header("Prefabs")]
    public Pickup pickup;
    public Pickup pickupSpecial;
    public GameObject bloodPrefab;
    public PlaceMark placeMark;
    public Sprite markBlock;
    public SpeechBubble speechBubblePrefab;
    public SpeechChoice speechChoicePrefab;
    public FloatBar floatBarPrefab;
    public DamagePopup damagePopupPrefab;
    public BlockCrack blockCrackPrefab;

    [Header("Weather")]
    /// <summary>Game seconds between weather rolls.</summary>
    public float weatherCheckInterval = 600f;
    [Range(0, 1)]
    public float rainChance = 0.25f;
    public float windCheckInterval = 300f;
    /// <summary>Distance beyond which a window opened on a world object closes.</summary>
    public float maxWindowDistance = 5f;

    [HideInInspector] public bool loadChunkThread;
    [HideInInspector] public bool saveChunkThread;
    [HideInInspector] public bool cameraMode;
    [HideInInspector] public bool flyMode;
    [HideInInspector] public bool hidePlayerOnCameraMode;

    public event StateDelegate StateChanged;
    public event EventHandler<WeatherEventArgs> WeatherChange;
    public event EventHandler<WindEventArgs> WindChange;
    /// <summary>Raised with the entity data id of every entity that dies.</summary>
    public event Action<int> EntityDeath;

    public List<Entity> Entities { get; } = new List<Entity>();
    public List<Entity> disabledEntities = new List<Entity>();
    public List<Attractor> attractors = new List<Attractor>();
    private readonly List<Entity> agressiveEntities = new List<Entity>();

    private readonly Dictionary<Window, Vector3> openWindows = new Dictionary<Window, Vector3>();

    private readonly Stack<SpeechBubble> speechBubblePool = new Stack<SpeechBubble>();
    private readonly Stack<SpeechChoice> speechChoicePool = new Stack<SpeechChoice>();
    private readonly Stack<FloatBar> floatBarPool = new Stack<FloatBar>();
    private readonly Stack<DamagePopup> damagePopupPool = new Stack<DamagePopup>();
    private readonly Stack<BlockCrack> blockCrackPool = new Stack<BlockCrack>();

    private GameState state = GameState.Loading;
    private Weather weather = Weather.Sunny;
    private WindForce wind = WindForce.Normal;
    private double nextWeatherCheck;
    private double nextWindCheck;
    private WeatherEventArgs weatherEventArgs;
    private WindEventArgs windEventArgs;
    private int sortingOrder;
    private bool toSaveGameData;
    private bool toSavePlayerData;
    private bool quitting;

    public string SaveName { get; private set; }
    public bool AdminMode { get; set; }
    public Dialogue Dialogue { get; private set; }
    public bool IsSavingToQuit { get; private set; }
    /// <summary>Game time at which the weather last turned rainy or stopped raining.</summary>
    public double RainTimer { get; private set; } = -100.0;

    public GameState State
    {
        get { return state; }
        set
        {
            if (state == value)
                return;
            state = value;
            if (StateChanged != null)
                StateChanged(state);
        }
    }

    public Weather Weather
    {
        get { return weather; }
        private set
        {
            if (weather == value)
                return;
            Weather last = weather;
            weather = value;
            if (weather == Weather.Rainy || last == Weather.Rainy)
                RainTimer = TimeManager.Instance.CurrentTime;
            if (WeatherChange != null)
            {
                weatherEventArgs.UpdateArgs(weather, last);
                WeatherChange(this, weatherEventArgs);
            }
        }
    }

    public WindForce Wind
    {
        get { return wind; }
        private set
        {
            if (wind == value)
                return;
            WindForce last = wind;
            wind = value;
            if (WindChange != null)
            {
                windEventArgs.UpdateArgs(wind, last);
                WindChange(this, windEventArgs);
            }
        }
    }

    /// <summary>Admins hold KeypadPlus to run the clock fast.</summary>
    public bool FastTime
    {
        get { return AdminMode && state == GameState.Playing && Input.GetKey(KeyCode.KeypadPlus); }
    }

    public BiomeID CurrentBiome
    {
        get { return region.GetPlayerBiome(); }
    }

    /// <summary>Live entities other than the player, the measure the spawners limit.</summary>
    public float EntitiesDensity
    {
        get
        {
            int count = 0;
            for (int i = 0; i < Entities.Count; i++)
            {
                if (Entities[i] != null && Entities[i] != player.Entity)
                    count++;
            }
            return count;
        }
    }

    /// <summary>Each read gives the next sorting order, so characters layer in creation order.</summary>
    public int NextSortingOrder
    {
        get { return ++sortingOrder; }
    }

    #region Start-up
    void Awake()
    {
        instance = this;
        weatherEventArgs = new WeatherEventArgs(weather, weather);
        windEventArgs = new WindEventArgs(wind, wind);
        Dialogue = new Dialogue();
        SaveName = PlayerPrefs.GetString("saveName");
        state = GameState.Loading;

        if (player == null)
            player = FindObjectOfType<PlayerCharacter>();

        LoadSession();
    }

    /// <summary>
    /// Loads the region named by PlayerPrefs "region" ("#Name" = a generated region file of this
    /// save, otherwise a map in StreamingAssets/Maps), then the player at its start position.
    /// </summary>
    void LoadSession()
    {
        string regionName = PlayerPrefs.GetString("region");

        if (regionName.StartsWith("#"))
        {
            region.Load(regionName.Substring(1));
            if (quitting)
                return;
        }
        else
        {
            region.map = new Map();
            region.map.Load(Application.streamingAssetsPath + "/Maps/" + regionName + ".roam");
        }

        string playerPath = LevelPrefs.SavePath + SaveName + "/playerData.bin";
        player.Load(playerPath);
        // The save may still point at the region it was written in; this scene is the region now.
        player.regionID = regionName;

        Vector2 start = StartPosition(player.GetStartID(region.RegionID));
        player.transform.position = new Vector3(start.x, start.y, player.transform.position.z);
        player.Entity.Init();
        if (string.IsNullOrEmpty(player.Entity.id))
            player.Entity.id = "Player";
        player.ApplyStats();
        player.Entity.Death += OnPlayerDeath;

        region.Init();

        Weather = region.map != null && (region.map.rainType == Map.RainType.AlwaysRain || region.map.rainType == Map.RainType.Cloudy) ? Weather.Rainy : Weather.Sunny;
        nextWeatherCheck = TimeManager.Instance.CurrentTime + weatherCheckInterval;
        nextWindCheck = TimeManager.Instance.CurrentTime + windCheckInterval;

        if (background)
            background.Init();
    }

    /// <summary>A start ID names a start position, checkpoint or exit; "x,y" is a block position (a city entered from the map).
    /// A map's checkpoints become the region's start positions only on its next Update, so they are looked up in the map.</summary>
    Vector2 StartPosition(string startID)
    {
        string[] parts = startID.Split(',');
        int x, y;
        if (parts.Length == 2 && int.TryParse(parts[0], out x) && int.TryParse(parts[1], out y))
            return new Vector2(x * 0.5f + 0.25f, y * 0.5f);
        if (region.map != null)
            foreach (CheckpointData checkpoint in region.map.checkpoints)
                if (checkpoint.id == startID)
                    return (checkpoint.position + region.map.origin) * 0.5f;
        return region.GetWorldStartPosition(startID);
    }

    IEnumerator Start()
    {
        Cursor.visible = true;
        // One frame lets every Start run on the loaded region before play begins.
        yield return null;
        if (CamTrack)
            CamTrack.SetToPlayerPosition();
        if (screenFade)
            screenFade.FadeOut();
        if (!quitting)
            State = GameState.Playing;
    }
    #endregion

    void Update()
    {
        if (quitting)
            return;

        if (toSaveGameData)
        {
            toSaveGameData = false;
            SaveGameData();
        }
        if (toSavePlayerData)
        {
            toSavePlayerData = false;
            SavePlayerData();
        }

        if (state == GameState.Loading)
            return;

        // The slash key opens the console with the command slash typed.
        if (commandLine && state == GameState.Playing && !IsInputFieldSelected() &&
            (Input.GetKeyDown(KeyCode.Slash) || Input.GetKeyDown(KeyCode.KeypadDivide)))
        {
            commandLine.Activate("/");
        }

        // The console readouts: frames per second, the player's coordinates, the block under the pointer.
        if (fpsCounter && fpsCounter.activeSelf)
            fpsCounter.GetComponent<TMPro.TextMeshProUGUI>().text = Mathf.RoundToInt(1f / Time.deltaTime) + " FPS";
        if (extraInfo && extraInfo.activeSelf)
            extraInfo.GetComponent<TMPro.TextMeshProUGUI>().text = PlayerPlanetPosition().ToString();
        if (blockInspector && blockInspector.activeSelf)
            blockInspector.GetComponent<TMPro.TextMeshProUGUI>().text = region.GetBlock(region.GetPlanetPosition(BlockRaycast.GetWorldCoordinates())).ToString();

        UpdateWeather();
        CheckOpenWindows();

        region.Refresh();
        if (background)
            background.Refresh();
    }

    void UpdateWeather()
    {
        double now = TimeManager.Instance.CurrentTime;
        if (now >= nextWeatherCheck)
        {
            nextWeatherCheck = now + weatherCheckInterval;
            if (region.map != null && (region.map.rainType == Map.RainType.AlwaysRain || region.map.rainType == Map.RainType.Cloudy))
                Weather = Weather.Rainy;
            else if (region.map != null && region.map.Type != Map.MapType.Terrain && region.map.Type != Map.MapType.SpecialTerrain)
                Weather = Weather.Sunny;
            else
                Weather = UnityEngine.Random.value < rainChance ? Weather.Rainy : Weather.Sunny;
        }
        if (now >= nextWindCheck)
        {
            nextWindCheck = now + windCheckInterval;
            float roll = UnityEngine.Random.value;
            // Rain brings stronger wind.
            if (weather == Weather.Rainy)
                Wind = roll < 0.5f ? WindForce.Strong : WindForce.Normal;
            else
                Wind = roll < 0.4f ? WindForce.Weak : (roll < 0.9f ? WindForce.Normal : WindForce.Strong);
        }
    }

    /// <summary>Closes the menus when the player walks away from the object a window was opened on.</summary>
    void CheckOpenWindows()
    {
        if (openWindows.Count == 0)
            return;
        Vector3 playerPos = player.transform.position;
        foreach (var pair in openWindows)
        {
            if (Vector2.Distance(playerPos, pair.Value) > maxWindowDistance)
            {
                MenuManager.Instance.CloseAll();
                break;
            }
        }
    }

    /// <summary>
    /// The player died: after a pause the region is saved and entered again, at the checkpoint
    /// if there is one in it, with the stats a death leaves.
    /// </summary>
    void OnPlayerDeath(object sender, DamageInfoEventArgs args)
    {
        StartCoroutine(DoPlayerDeath());
    }

    IEnumerator DoPlayerDeath()
    {
        yield return new WaitForSeconds(3f);
        player.entityInfo.StatsAfterDeath();
        player.Entity.CurrentState = Entity.State.Normal;
        player.regionID = region.RegionID;
        SaveAndQuit("Region");
    }

    #region Entities
    public void RegisterEntity(Entity entity)
    {
        if (!Entities.Contains(entity))
            Entities.Add(entity);
        disabledEntities.Remove(entity);
    }

    public void UnregisterEntity(Entity entity)
    {
        Entities.Remove(entity);
        disabledEntities.Remove(entity);
        agressiveEntities.Remove(entity);
    }

    public void AddAgressiveEntity(Entity entity)
    {
        if (!agressiveEntities.Contains(entity))
            agressiveEntities.Add(entity);
    }

    public void RemoveAgressiveEntity(Entity entity)
    {
        agressiveEntities.Remove(entity);
    }

    /// <summary>Whether a creature has a target: the audio plays the biome's combat ambient meanwhile.</summary>
    public bool InCombat
    {
        get { return agressiveEntities.Count > 0; }
    }

    public void RaiseEntityDeath(int id)
    {
        if (EntityDeath != null)
            EntityDeath(id);
    }

    /// <summary>The entity with that id ("Player" is the player), active or disabled; null if none.</summary>
    public Entity GetEntity(string id)
    {
        if (id == "Player")
            return player.Entity;
        for (int i = 0; i < Entities.Count; i++)
        {
            if (Entities[i] != null && Entities[i].id == id)
                return Entities[i];
        }
        for (int i = 0; i < disabledEntities.Count; i++)
        {
            if (disabledEntities[i] != null && disabledEntities[i].id == id)
                return disabledEntities[i];
        }
        return null;
    }

    public Entity GetEntityByGuid(Guid guid)
    {
        for (int i = 0; i < Entities.Count; i++)
        {
            if (Entities[i] != null && Entities[i].guid == guid)
                return Entities[i];
        }
        for (int i = 0; i < disabledEntities.Count; i++)
        {
            if (disabledEntities[i] != null && disabledEntities[i].guid == guid)
                return disabledEntities[i];
        }
        return null;
    }

    /// <summary>True if an entity other than ignore stands within (dx, dy) of position.</summary>
    public bool HaveAnyEntityNearby(Vector2 position, float dx, float dy, Entity ignore)
    {
        for (int i = 0; i < Entities.Count; i++)
        {
            Entity e = Entities[i];
            if (e == null || e == ignore)
                continue;
            Vector3 p = e.transform.position;
            if (Mathf.Abs(p.x - position.x) <= dx && Mathf.Abs(p.y - position.y) <= dy)
                return true;
        }
        return false;
    }

    /// <summary>True if the block cell lies inside the bounds of any entity (blocks can't be placed there).</summary>
    public bool IsInsideAnyBound(Chunk chunk, int x, int y)
    {
        for (int i = 0; i < Entities.Count; i++)
        {
            if (Entities[i] != null && Entities[i].CharacterBounds && Entities[i].CharacterBounds.IsInsideBounds(chunk, x, y))
                return true;
        }
        return false;
    }

    public Vector2i PlayerPlanetPosition()
    {
        return region.GetPlanetPosition(player.transform.position);
    }
    #endregion

    #region Pools
    /// <summary>Reading takes a bubble from the pool (or makes one); assigning gives it back.</summary>
    public SpeechBubble SpeechBubblePool
    {
        get { return Take(speechBubblePool, speechBubblePrefab, speechBubbleContainer); }
        set { value.gameObject.SetActive(false); speechBubblePool.Push(value); }
    }

    public SpeechChoice SpeechChoicePool
    {
        get { return Take(speechChoicePool, speechChoicePrefab, speechBubbleContainer); }
        set { speechChoicePool.Push(value); }
    }

    public FloatBar FloatBarPool
    {
        get { return Take(floatBarPool, floatBarPrefab, transform); }
        set { floatBarPool.Push(value); }
    }

    public DamagePopup DamagePopupPool
    {
        get { return Take(damagePopupPool, damagePopupPrefab, transform); }
        set { damagePopupPool.Push(value); }
    }

    public BlockCrack BlockCrackPool
    {
        get { return Take(blockCrackPool, blockCrackPrefab, transform); }
        set
        {
            value.HideCrack();
            blockCrackPool.Push(value);
        }
    }

    T Take<T>(Stack<T> pool, T prefab, Transform parent) where T : Component
    {
        while (pool.Count > 0)
        {
            T item = pool.Pop();
            // Destroyed objects can be left in the pool by a scene change.
            if (item != null)
            {
                item.gameObject.SetActive(true);
                return item;
            }
        }
        return Instantiate(prefab, parent);
    }
    #endregion

    #region UI
    public bool IsInputFieldSelected()
    {
        if (EventSystem.current == null || EventSystem.current.currentSelectedGameObject == null)
            return false;
        GameObject selected = EventSystem.current.currentSelectedGameObject;
        return selected.GetComponent<InputField>() != null || selected.GetComponent<TMPro.TMP_InputField>() != null;
    }

    public void SetCursor(CursorType type)
    {
        switch (type)
        {
            case CursorType.Pickaxe:
                Cursor.SetCursor(pickaxeCursor, cursorHotspot, CursorMode.Auto);
                break;
            case CursorType.Axe:
                Cursor.SetCursor(axeCursor, cursorHotspot, CursorMode.Auto);
                break;
            default:
                Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
                break;
        }
    }

    /// <summary>A window opened on a world object (chest, table...) stays open while the player is near position.</summary>
    public void RegisterOpenWindow(Window window, Vector3 position)
    {
        openWindows[window] = position;
    }

    public void UnregisterOpenWindow(Window window)
    {
        openWindows.Remove(window);
    }

    public void EnableUI()
    {
        SetCanvases(uiCanvases, true);
    }

    public void DisableUI()
    {
        SetCanvases(uiCanvases, false);
    }

    public void EnableHud()
    {
        SetCanvases(hudCanvases, true);
    }

    public void DisableHud()
    {
        SetCanvases(hudCanvases, false);
    }

    void SetCanvases(Canvas[] canvases, bool enabled)
    {
        if (canvases == null)
            return;
        for (int i = 0; i < canvases.Length; i++)
        {
            if (canvases[i])
                canvases[i].enabled = enabled;
        }
    }

    public void ShowFps() { SetShown(fpsCounter, true); }
    public void HideFps() { SetShown(fpsCounter, false); }
    public void ShowExtraInfo() { SetShown(extraInfo, true); }
    public void HideExtraInfo() { SetShown(extraInfo, false); }
    public void ShowTemperature() { SetShown(temperatureInfo, true); }
    public void HideTemperature() { SetShown(temperatureInfo, false); }
    public void BlockInspectOn() { SetShown(blockInspector, true); }
    public void BlockInspectOff() { SetShown(blockInspector, false); }

    void SetShown(GameObject target, bool shown)
    {
        if (target)
            target.SetActive(shown);
    }

    public void ScreenFadeIn() { screenFade.FadeIn(); }
    public void ScreenFadeIn(Color color) { screenFade.FadeIn(color); }
    public void ScreenFadeOut() { screenFade.FadeOut(); }
    public void ScreenFadeOut(Color color) { screenFade.FadeOut(color); }
    public void ScreenSetDark() { screenFade.SetDark(); }
    #endregion

    #region Saving and leaving
    /// <summary>May be called from the region's save task; the save runs on the next frame.</summary>
    public void MarkToSaveGameData()
    {
        toSaveGameData = true;
    }

    public void MarkToSavePlayerData()
    {
        toSavePlayerData = true;
    }

    /// <summary>Writes gameData.bin as TimeManager.LoadTime reads it: version, time, sun time, seed.</summary>
    public void SaveGameData()
    {
        string path = LevelPrefs.SavePath + SaveName + "/gameData.bin";
        using (FileStream fs = File.Open(path, FileMode.Create, FileAccess.Write, FileShare.None))
        using (BinaryWriter w = new BinaryWriter(fs))
        {
            w.Write(1);
            w.Write(TimeManager.Instance.CurrentTime);
            w.Write(TimeManager.Instance.CurrentSunTime);
            w.Write(TimeManager.Instance.Seed);
        }
    }

    public void SavePlayerData()
    {
        player.Save(LevelPrefs.SavePath + SaveName + "/playerData.bin");
    }

    /// <summary>
    /// Saves everything and loads scene ("WorldMap", "Region", "RegionGenerator" or "Menu").
    /// The player's regionID and startID say where the save continues.
    /// </summary>
    public void SaveAndQuit(string scene)
    {
        if (IsSavingToQuit)
            return;
        IsSavingToQuit = true;
        StartCoroutine(DoSaveAndQuit(scene));
    }

    IEnumerator DoSaveAndQuit(string scene)
    {
        State = GameState.Transition;
        if (MenuManager.Instance)
            MenuManager.Instance.CloseAll();
        Time.timeScale = 1;
        screenFade.FadeIn();
        yield return new WaitForSeconds(0.5f);

        // The region's tasks stop first, so the final save is the only writer.
        region.activeThreads = false;
        float timeout = Time.realtimeSinceStartup + 5f;
        while ((loadChunkThread || saveChunkThread) && Time.realtimeSinceStartup < timeout)
            yield return null;

        quitting = true;
        region.SaveAll();
        region.FreeToQuit();

        PlayerPrefs.SetString("saveName", SaveName);
        PlayerPrefs.SetString("region", player.regionID);
        PlayerPrefs.Save();
        SceneManager.LoadScene(scene);
    }

    /// <summary>The region file is missing: back to the world map without saving the region.</summary>
    public void ForceQuitToMap()
    {
        quitting = true;
        IsSavingToQuit = true;
        PlayerPrefs.SetString("region", "WorldMap");
        StartCoroutine(DoForceQuitToMap());
    }

    IEnumerator DoForceQuitToMap()
    {
        yield return null;
        SceneManager.LoadScene("WorldMap");
    }

    /// <summary>"Exit to map" of the quit menu: leaves by the side of the region nearest the player.</summary>
    public void ExitToMap()
    {
        bool left = player.transform.position.x < region.width * 0.25f;
        player.regionID = "WorldMap";
        player.startID = region.RegionID + "@" + (left ? "left" : "right");
        SaveAndQuit("WorldMap");
    }

    /// <summary>"Save and quit" of the quit menu.</summary>
    public void QuitToMenu()
    {
        SaveAndQuit("Menu");
    }

    void OnDestroy()
    {
        if (instance == this)
            instance = null;
    }
    #endregion
}
