/// <summary>
/// Fades the canvas group out and then loads the named scene. The button is disabled first so a
/// second click cannot start a second load. With fadeSpeed 1, a fully opaque group takes about one
/// second.
/// </summary>
public class SceneLoader : UnityEngine.MonoBehaviour {
    public float fadeSpeed = 1f;
    public UnityEngine.CanvasGroup canvasGroup;
    public UnityEngine.UI.Button button;

    public void LoadScene(string sceneToLoad) {
        button.interactable = false;
        StartCoroutine(DoLoadScene(sceneToLoad));
    }

    System.Collections.IEnumerator DoLoadScene(string sceneToLoad) {
        while (canvasGroup.alpha > 0) {
            canvasGroup.alpha -= UnityEngine.Time.deltaTime * fadeSpeed;
            yield return null;
        }

        UnityEngine.SceneManagement.SceneManager.LoadScene(sceneToLoad);
    }
}
