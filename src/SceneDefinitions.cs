/// <summary>
/// Records which kind of scene is loaded. The instance that ran Awake last becomes the static
/// Instance that other code reads; for example, ShowNearTag checks it for Region.
/// </summary>
public class SceneDefinitions : UnityEngine.MonoBehaviour {
    public enum Scene {
        MapEditor,
        Menu,
        WorldMap,
        Region,
        RegionGenerator,
        RiseTalk,
        RiseQuest
    }

    public Scene scene;

    private static SceneDefinitions instance;
    public static SceneDefinitions Instance => instance;

    private void Awake() {
        instance = this;
    }
}
