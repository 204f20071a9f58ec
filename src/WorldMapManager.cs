using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Manager of the WorldMap scene: reads the stored save, places the player's marker at the region
/// it left by, shows the region info panel for the clicked node and loads the chosen region.
/// </summary>
public class WorldMapManager : MonoBehaviour
{
    private static WorldMapManager instance;
    public static WorldMapManager Instance
    {
        get { return instance; }
    }

    public WorldMapChar player;
    public RegionInfo regionInfo;
    public WorldMapCamera cam;
    public Canvas canvas;
    public ScreenFade screenFade;

    private string saveName;
    private WorldMapRegion[] regions;

    public WorldMapChar Player
    {
        get { return player; }
    }

    public bool LoadingRegion { get; private set; }

    public string PlayerNation
    {
        get { return player.nationName; }
    }

    void Awake()
    {
        instance = this;
        saveName = PlayerPrefs.GetString("saveName");
        player.Load(LevelPrefs.SavePath + saveName + "/playerData.bin");
    }

    void Start()
    {
        Cursor.visible = true;
        regions = FindObjectsOfType<WorldMapRegion>();
        PlacePlayer();
        for (int i = 0; i < regions.Length; i++)
            regions[i].allowSelection = true;
        if (screenFade)
            screenFade.FadeOut();
    }

    /// <summary>
    /// The start ID on the map is "&lt;regionID&gt;@left" or "@right": the marker stands at that
    /// side of the region's node.
    /// </summary>
    void PlacePlayer()
    {
        string start = player.startID ?? "";
        int at = start.LastIndexOf('@');
        string regionID = at >= 0 ? start.Substring(0, at) : start;
        bool right = at >= 0 && start.Substring(at + 1) == "right";
        for (int i = 0; i < regions.Length; i++)
        {
            if (regions[i].region != null && regions[i].region.regionName == regionID)
            {
                Vector3 pos = regions[i].transform.position + (Vector3)(right ? regions[i].rightExit : regions[i].leftExit);
                player.transform.position = new Vector3(pos.x, pos.y, player.transform.position.z);
                return;
            }
        }
    }

    public void ShowRegionInfo(WorldMapRegion region)
    {
        if (LoadingRegion || !region.allowSelection)
            return;
        regionInfo.Show(region);
    }

    public void HideRegionInfo(WorldMapRegion region)
    {
        regionInfo.Hide(region);
    }

    /// <summary>A variable of the save (e.g. "forceOldKuda").</summary>
    public bool GetBool(string key, bool defaultValue)
    {
        return player.GetBool(key, defaultValue);
    }

    /// <summary>
    /// Stores the destination in the save and PlayerPrefs, then loads the region: a "#" region
    /// whose file does not exist yet is generated first.
    /// </summary>
    public void LoadRegion(string regionName, string startID)
    {
        if (LoadingRegion)
            return;
        LoadingRegion = true;
        player.SaveLocation(regionName, startID);
        PlayerPrefs.SetString("saveName", saveName);
        PlayerPrefs.SetString("region", regionName);
        PlayerPrefs.Save();
        StartCoroutine(DoLoadRegion(regionName));
    }

    /// <summary>Enters a region at a block position (a city): the start ID is written as "x,y".</summary>
    public void LoadRegion(string regionName, Vector2i position)
    {
        LoadRegion(regionName, position.x + "," + position.y);
    }

    IEnumerator DoLoadRegion(string regionName)
    {
        if (AudioManager.Instance)
            AudioManager.Instance.MusicFadeOut(2f);
        if (screenFade)
            screenFade.FadeIn();
        yield return new WaitForSeconds(0.5f);
        if (!regionName.StartsWith("#") || File.Exists(LevelPrefs.SavePath + saveName + "/Regions/" + regionName.Substring(1) + ".rf"))
            SceneManager.LoadScene("Region");
        else
            SceneManager.LoadScene("RegionGenerator");
    }

    void OnDestroy()
    {
        if (instance == this)
            instance = null;
    }
}
