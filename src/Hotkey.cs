using UnityEngine;

public class Hotkey : MonoBehaviour {

    public string keyName;
    TMPro.TextMeshProUGUI text;

    /// <summary>
    /// Runs as a coroutine so the key text is read one frame after Start, once cInput has set up
    /// its keys.
    /// </summary>
    System.Collections.IEnumerator Start(){

        text = GetComponent<TMPro.TextMeshProUGUI>();

        // waint some frame to let the cInput done it's job
        yield return null;

        RefreshHotkey();
    }

    public void RefreshHotkey(){
        string key = cInput.GetText(keyName);
        // Number keys read as "Alpha1" and so on; dropping the first five characters leaves just
        // "1".
        if(key.StartsWith("Alpha")) {
            key = key.Substring(5);
        }
        text.text = key;
    }
}
