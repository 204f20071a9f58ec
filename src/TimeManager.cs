using UnityEngine;
using UnityEngine.SceneManagement;
using System.IO;
using System;
using Random = UnityEngine.Random;

/// <summary>
/// Class in charge of keeping track of the time.
/// </summary>
public class TimeManager : MonoBehaviour {

    #region Constants

    /// <summary>
    /// The amount of seconds that make up one hour in our game
    /// </summary>
    public const float hourSeconds = 60;

    /// <summary>
    /// The amount of seconds that make up one day in our game
    /// </summary>
    public const float daySeconds = hourSeconds * 24;

    #endregion

    #region Enums

    /// <summary>
    /// Sections of the day.
    /// </summary>
    [Flags]
    public enum DayPeriods {
        /// <summary>
        /// The values are plain indexes and are never combined as flags; Morning is 0, so a default
        /// or freshly created manager reports Morning.
        /// </summary>
        Morning = 0,
        Afternoon = 1,
        Night = 2,
        Dawn = 3,
    }

    /// <summary>
    /// Sections of the sun cycle.
    /// </summary>
    [Flags]
    public enum SunPeriods {
        /// <summary>
        /// Day is 0, so the default value before the first hour calculation is Day.
        /// </summary>
        Day = 0,
        Night = 1,
    }

    #endregion

    #region Delegates

    /// <summary>
    /// Delegate used for DayPeriodChanged events
    /// </summary>
    /// <param name="period">Period the day just transitioned to.</param>
    public delegate void DayPeriodDelegate(DayPeriods period);

    /// <summary>
    /// Delegate used for SunPeriodChanged events
    /// </summary>
    /// <param name="period">Period the time just transitioned to.</param>
    public delegate void SunPeriodDelegate(SunPeriods period);

    #endregion

    #region Events

    /// <summary>
    /// Event called when the time of a day changes from one to another (morning -> afternoon, day -> night, etc.)
    /// </summary>
    public event DayPeriodDelegate DayPeriodChanged;

    /// <summary>
    /// Event called when the sun time changes from one to another (day -> night)
    /// </summary>
    public event SunPeriodDelegate SunPeriodChanged;

    #endregion

    #region Public properties
    /// <summary>
    /// Current hour of the day.
    /// </summary>
    public float Hour { get; private set; }

    /// <summary>
    /// Current section of the day.
    /// </summary>
    public DayPeriods DayPeriod { get; private set; }

    /// <summary>
    /// Current section of the sun cycle.
    /// </summary>
    public SunPeriods SunPeriod { get; private set; }

    /// <summary>
    /// Current world seed.
    /// </summary>
    public int Seed { get; private set; }

    #endregion

    #region Private fields
    /// <summary>
    /// Current time since the creation of the world.
    /// </summary>
    [SerializeField] double currentTime;

    /// <summary>
    /// Last fixed time since the creation of the world.
    /// </summary>
    double lastCurrentTime;

    /// <summary>
    /// Current sun time since creation of the world.
    /// </summary>
    [SerializeField] double currentSunTime;

    /// <summary>
    /// Last sun time since creation of the world.
    /// </summary>
    double lastSunTime;

    /// <summary>
    /// Singleton variable.
    /// </summary>
    static TimeManager instance;
    #endregion

    #region Public properties
    /// <summary>
    /// Value for CurrentTime.
    /// </summary>
    public double CurrentTime {
        get { return currentTime; }
    }

    /// <summary>
    /// Delta time corrected, since it fixes the timing regardless of whether we are on a server or a solo game (It corrects delta time not being fixed in a server).
    /// </summary>
    public float GameDeltaTime {
        // This is the time elapsed within the current frame, because Update copies currentTime
        // into lastCurrentTime before advancing it.
        get { return (float)(currentTime - lastCurrentTime); }
    }

    /// <summary>
    /// Value for cycle time.
    /// </summary>
    public float SunDeltaTime {
        // This is zero in frames where sun time is frozen by a fixed-time map, even while game
        // time keeps running.
        get { return (float)(currentSunTime - lastSunTime); }
    }

    /// <summary>
    /// Value for CurrentSunTime.
    /// </summary>
    public double CurrentSunTime {
        get { return currentSunTime; }
    }

    /// <summary>
    /// Current amount of seconds since game started.
    /// </summary>
    public float RealtimeSinceStartup { get; private set; }

    /// <summary>
    /// Returns if we need to play with game fast time (region only).
    /// </summary>
    bool FastTime {
        get {
            if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.Region) {
                return GameManager.Instance.FastTime;
            } else {
                return false;
            }
        }
    }

    /// <summary>
    /// Returns if we need to play with sleeping time (region only).
    /// </summary>
    public bool Sleeping {
        get {
            if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.Region) {
                if (GameManager.Instance.player.Entity.IsSleeping()) {
                    // Sleeping only speeds time from 19:00 to 06:00, so a sleeping player wakes
                    // into normal speed once the hour reaches 6.
                    if (Hour < 6 || Hour > 19)
                        return true;

                }
            }
            return false;
        }
    }
    #endregion

    /// <summary>
    /// Stub for Init.
    /// </summary>
    public void Init() {
    }

    /// <summary>
    /// Increments current times, and checks the period of the day and changes if necessary.
    /// </summary>
    void Update() {
        RealtimeSinceStartup = Time.realtimeSinceStartup;
        // The last values must be captured before the increments below, or the delta properties
        // would read zero.
        lastCurrentTime = currentTime;
        lastSunTime = currentSunTime;
        if (SceneDefinitions.Instance.scene != SceneDefinitions.Scene.Menu &&
            SceneDefinitions.Instance.scene != SceneDefinitions.Scene.RegionGenerator) {

            // On instance or internal region maps with fixedTime set, the sun clock stops but game
            // time below still advances.
            if (!(SceneDefinitions.Instance.scene == SceneDefinitions.Scene.Region &&
                (Region.Instance.MapType == Map.MapType.Instance || Region.Instance.MapType == Map.MapType.Internal) &&
                Region.Instance.map.fixedTime)) {
                if (FastTime || Sleeping) {
                    // This runs at 100x speed, so one real second advances 100 game seconds, about
                    // 1.7 in-game hours.
                    currentSunTime += Time.deltaTime * 100;
                } else {
                    currentSunTime += Time.deltaTime;
                }
            }
            if (Sleeping) {
                // Fast time speeds up only sun time, while sleeping speeds up both clocks.
                currentTime += Time.deltaTime * 100;
            } else {
                currentTime += Time.deltaTime;
            }
            CalculateHour(true);
        }
    }

    /// <summary>
    /// Calculates the current hour (0-24) depending on time.
    /// </summary>
    /// <param name="callEvent">Whether the period change events should be raised.</param>
    public void CalculateHour(bool callEvent) {
        DayPeriods lastPeriod = DayPeriod;
        SunPeriods lastSunPeriod = SunPeriod;
        // The hour is taken from sun time, not game time. For example, a sun time of 2000 gives
        // 2000 % 1440 = 560, and 560 / 60 is about 9.33, which is Morning.
        Hour = (float)(currentSunTime % TimeManager.daySeconds) / TimeManager.hourSeconds;
        // Each branch raises its event only when the period differs from the one saved before
        // recalculating, so listeners fire once per transition.
        if (Hour >= 0 && Hour < 6) {
            DayPeriod = DayPeriods.Dawn;
            if (callEvent && lastPeriod != DayPeriod) {
                DayPeriodChanged?.Invoke(DayPeriod);
            }
        } else if (Hour >= 6 && Hour < 12) {
            DayPeriod = DayPeriods.Morning;

            if (callEvent && lastPeriod != DayPeriod) {
                DayPeriodChanged?.Invoke(DayPeriod);
            }
        } else if (Hour >= 12 && Hour < 18) {
            DayPeriod = DayPeriods.Afternoon;

            if (callEvent && lastPeriod != DayPeriod) {
                DayPeriodChanged?.Invoke(DayPeriod);
            }
        } else if (Hour >= 18) {
            DayPeriod = DayPeriods.Night;

            if (callEvent && lastPeriod != DayPeriod) {
                DayPeriodChanged?.Invoke(DayPeriod);
            }
        }
        // The sun period uses its own limits: day runs from 5.5 to 19, so the sun rises during the
        // Dawn day-period and sets an hour after Night begins.
        if (Hour >= 5.5f && Hour < 19) {
            SunPeriod = SunPeriods.Day;
            if (callEvent && lastSunPeriod != SunPeriod) {
                SunPeriodChanged?.Invoke(SunPeriod);
            }
        } else {
            SunPeriod = SunPeriods.Night;
            if (callEvent && lastSunPeriod != SunPeriod) {
                SunPeriodChanged?.Invoke(SunPeriod);
            }
        }
    }

    /// <summary>
    /// Gets the time between the current time and the given time.
    /// </summary>
    /// <param name="time">Time to substract.</param>
    /// <returns>Difference between CurrentTime and the parameter.</returns>
    public float TimeDifference(double time) {
        return (float)(currentTime - time);
    }

    /// <summary>
    /// Adds hours to the current time.
    /// </summary>
    /// <param name="hours">Hours.</param>
    public void AddHour(float hours) {
        // This advances sun time only, and unlike the setters it does not recalculate the hour or
        // raise events until the next Update.
        currentSunTime += hours * TimeManager.hourSeconds;
    }

    /// <summary>
    /// Sets the current time.
    /// </summary>
    /// <param name="time">Time.</param>
    public void SetTime(double time) {
        currentTime = time;
        // The hour comes from sun time, so this call changes no period and only re-checks it.
        CalculateHour(true);
    }

    /// <summary>
    /// Sets the current sun time.
    /// </summary>
    /// <param name="time">Time.</param>
    public void SetSunTime(double time) {
        currentSunTime = time;
        CalculateHour(true);
    }

    /// <summary>
    /// Sets the sun time from a specified hour and minute.
    /// </summary>
    /// <param name="hour">Hour.</param>
    /// <param name="minute">Minute.</param>
    public void SetSunTime(int hour, int minute) {
        // Minute is scaled from the 0 to 60 range, so for example 6:30 gives 360 + 0.5 * 60 = 390
        // seconds.
        SetSunTime((TimeManager.hourSeconds * hour) + (Utils.Normalize(minute, 0, TimeManager.hourSeconds) * TimeManager.hourSeconds));
    }

    /// <summary>
    /// Returns a string with the format Hour:Minutes that represents the current time.
    /// </summary>
    public string GetTimeString() {
        // One game minute is one second of sun time, so seconds within the hour map directly to
        // minutes.
        int min = Mathf.FloorToInt((float)currentSunTime % TimeManager.hourSeconds);
        return Mathf.FloorToInt(Hour) + ":" + (min < 10 ? "0" : "") + min;
    }

    /// <summary>
    /// Tries to load the game time from the save directory.
    /// </summary>
    public void LoadTime() {
        string saveName = PlayerPrefs.GetString("saveName");
        string path = LevelPrefs.SavePath + saveName + "/gameData.bin";
        if (SceneDefinitions.Instance.scene != SceneDefinitions.Scene.Menu && File.Exists(path)) {
            using (FileStream stream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (BinaryReader reader = new BinaryReader(stream)) {
                // The leading int in the file is skipped, so the field order of gameData.bin must
                // stay int, double, double, int.
                reader.ReadInt32();
                currentTime = reader.ReadDouble();
                currentSunTime = reader.ReadDouble();
                Seed = reader.ReadInt32();
            }
        } else {
            currentTime = 0;
            currentSunTime = 0;
            // New or unsaved games start at sun time 0, midnight, which is the Dawn period, and
            // get a random seed.
            Seed = Random.Range(int.MinValue, int.MaxValue);
        }
        // Events are suppressed during loading, so subscribers must read DayPeriod or SunPeriod
        // directly instead of waiting for a change.
        CalculateHour(false);
        // Setting the last values here keeps the first frame's deltas from covering the whole jump
        // from the loaded time.
        lastCurrentTime = currentTime;
        lastSunTime = currentSunTime;
    }

    /// <summary>
    /// Singleton property, gets or creates a new instance.
    /// </summary>
    /// <value>Instance.</value>
    public static TimeManager Instance {
        get {
            if (instance == null) {
                // AddComponent runs Awake, which assigns instance, before LoadTime runs.
                instance = new GameObject("TimeManager").AddComponent<TimeManager>();
                instance.LoadTime();
                SceneManager.sceneLoaded += instance.OnSceneLoaded;
            }
            return instance;
        }
    }

    void Awake() {
        // A TimeManager placed in a scene replaces the singleton here, but only the Instance
        // getter loads time and subscribes to scene loads.
        instance = this;
        DontDestroyOnLoad(this);
    }

    /// <summary>
    /// Called when a scene is loaded.
    /// </summary>
    void OnSceneLoaded(UnityEngine.SceneManagement.Scene scene, LoadSceneMode arg1) {

        if (scene.name == "Menu") {
            SceneManager.sceneLoaded -= OnSceneLoaded;
            // Returning to the menu discards the singleton, so the next access builds a fresh one
            // and reloads time from the save.
            instance = null;
            Destroy(gameObject);
        }
    }
}
