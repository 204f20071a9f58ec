/*
 * An exit in a region: outside the map editor, the player leaves by pressing Up inside its
 * trigger. Entering starts a coroutine that pulses the sprite's alpha and polls for Up, and
 * leaving starts a fade down to 0.25. Each trigger event stops all coroutines first, so only one
 * effect runs at a time. In the map editor the mark gets a MarkInteract, shows its fields through
 * DrawInspector and ignores triggers.
 */
using System.Collections;
using System.IO;
using UnityEngine;

public class ExitMark : MonoBehaviour, MapEditor.IInspectable
{
    public string ID;
    public string scene;
    public string startID;
    public ConditionGroup openCondition;

    Collider2D col;
    SpriteRenderer sprite;

    bool isMapEditor;


    /// <summary>
    /// Converts the world position to cells of 0.5 units, relative to the map origin. For example,
    /// x 3.2 gives floor(6.4) = 6, and with origin.x 2 that becomes 4.
    /// </summary>
    public Vector2i GetPlanetPosition()
    {
        Vector2i origin = Region.Instance.map.origin;

        return new Vector2i(
            Mathf.FloorToInt(transform.position.x / 0.5f) - origin.x,
            Mathf.FloorToInt(transform.position.y / 0.5f) - origin.y);
    }

    private const string l_isPlayer = "isPlayer";

    void Awake()
    {
        col = GetComponent<Collider2D>();
        // The collider stays off until Start has set isMapEditor, so no trigger callback runs in
        // the wrong mode.
        col.enabled = false;
        sprite = GetComponentInChildren<SpriteRenderer>();
    }

    void Start()
    {
        col.enabled = true;

        if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.MapEditor )
        {
            isMapEditor = true;
            gameObject.AddComponent<MapEditor.MarkInteract>().mark = this;
        }
        else
        {
            // In play the sprite starts at a quarter of its authored alpha, so 1 becomes 0.25.
            Color color = sprite.color;
            color.a *= .25f;
            sprite.color = color;
        }
    }
    public string Title => "Exit Mark";

    public void DrawInspector(MapEditor.Inspector inspector)
    {
        inspector.SetDeleteButton(Delete);
        inspector.AddField(this, nameof(ID));
        inspector.AddField(this, nameof(scene));
        inspector.AddField(this, nameof(startID));
        inspector.AddConditions("Open Condition", openCondition, null);
    }

    private void Delete()
    {
        MapEditor.MapEditorManager.Instance.RemoveExitMark(this);
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        if (isMapEditor)
            return;

        if (other.CompareTag(l_isPlayer))
        {
            GameManager.Instance.player.UpToEnter(true);

            // Stopping first keeps the fade-in and fade-out coroutines from both writing the
            // sprite colour.
            StopAllCoroutines(); StartCoroutine(ActiveEffect());
        }
    }
    void OnTriggerExit2D(Collider2D other)
    {
        if (isMapEditor)
            return;

        if (other.CompareTag(l_isPlayer))
        {
            GameManager.Instance.player.UpToEnter(false);

            StopAllCoroutines(); StartCoroutine(InactiveEffect());
        }
    }

    /// <summary>
    /// Runs until a trigger exit stops it. Alpha rises to 1, then falls to 0.35, and repeats at one
    /// unit per second. It starts from the sprite's current alpha, so a half-finished fade carries
    /// on smoothly.
    /// </summary>
    IEnumerator ActiveEffect()
    {
        Color color = sprite.color;

        while (true)
        {
            while (color.a < 1)
            {
                color.a += Time.deltaTime;
                sprite.color = color;
                // Up is polled every frame. It only acts in the Playing state and, in this rising
                // phase, only while the player is not dead.
                if (GameManager.Instance.State == GameState.Playing && GameManager.Instance.player.Entity.CurrentState != EntityManager.Entity.State.Dead && cInput.GetKeyDown("Up"))
                {
                    if (openCondition.Check())
                    {
                        GameManager.Instance.player.regionID = scene;
                        GameManager.Instance.player.startID = startID;

                        // The save name and target region go into PlayerPrefs before SaveAndQuit
                        // switches scene.
                        PlayerPrefs.SetString("saveName", GameManager.Instance.SaveName);
                        PlayerPrefs.SetString("region", scene);

                        // "WorldMap" goes to the world map, and a scene without a leading # goes
                        // to Region. "#cave" goes to Region only if SavePath + SaveName +
                        // "/Regions/cave.rf" exists; otherwise it goes to RegionGenerator.
                        if (scene == "WorldMap")
                        {
                            GameManager.Instance.SaveAndQuit("WorldMap");
                        }
                        else if (!scene.StartsWith("#") || File.Exists(LevelPrefs.SavePath + GameManager.Instance.SaveName + "/Regions/" + scene.Substring(1) + ".rf"))
                        {
                            GameManager.Instance.SaveAndQuit("Region");
                        }
                        else
                        {
                            GameManager.Instance.SaveAndQuit("RegionGenerator");
                        }

                    }
                    else
                    {
                        // A failed condition only speaks the locked line. The coroutine keeps
                        // running, and the next Up press checks again.
                        GameManager.Instance.player.Entity.DialogueController.SpeakCode("Is locked");
                    }
                }
                yield return null;
            }


            // Same exit handling as above, run while alpha falls back toward 0.35.
            while (color.a > .35f)
            {
                color.a -= Time.deltaTime;
                sprite.color = color;
                if (GameManager.Instance.State == GameState.Playing && cInput.GetKeyDown("Up"))
                {
                    if (openCondition.Check())
                    {
                        GameManager.Instance.player.regionID = scene;
                        GameManager.Instance.player.startID = startID;

                        PlayerPrefs.SetString("saveName", GameManager.Instance.SaveName);
                        PlayerPrefs.SetString("region", scene);

                        if (scene == "WorldMap")
                        {
                            GameManager.Instance.SaveAndQuit("WorldMap");
                        }
                        else if (!scene.StartsWith("#") || File.Exists(LevelPrefs.SavePath + GameManager.Instance.SaveName + "/Regions/" + scene.Substring(1) + ".rf"))
                        {
                            GameManager.Instance.SaveAndQuit("Region");
                        }
                        else
                        {
                            GameManager.Instance.SaveAndQuit("RegionGenerator");
                        }
                    }
                    else
                    {
                        GameManager.Instance.player.Entity.DialogueController.SpeakCode("Is locked");
                    }
                }
                yield return null;
            }
        }
    }

    /// <summary>
    /// Fades alpha down to 0.25 from wherever ActiveEffect left it, and ends at once if it is
    /// already at or below that.
    /// </summary>
    IEnumerator InactiveEffect()
    {
        Color color = sprite.color;

        while (color.a > .25f)
        {
            color.a -= Time.deltaTime;
            sprite.color = color;
            yield return null;
        }
    }
}
/// <summary>
/// A plain value holding an exit's settings, with integer grid coordinates x and y.
/// </summary>
public struct ExitPos
{
    public string ID;
    public string scene;
    public string startID;
    public int x;
    public int y;
    public ConditionGroup openCondition;

    public ExitPos(string ID, string scene, string startID, int x, int y, ConditionGroup openCondition)
    {
        this.ID = ID;
        this.scene = scene;
        this.startID = startID;
        this.x = x;
        this.y = y;
        this.openCondition = openCondition;
    }
}
