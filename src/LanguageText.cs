/*
 * Fills a legacy UI Text with the localized string for langCode on Start. It can also be called
 * again later to refresh it.
 */
using UnityEngine;
using UnityEngine.UI;

public class LanguageText : MonoBehaviour {
	private Text text;
	public string langCode;

	public void SetText() {
		// The component is fetched on first use, so SetText also works if called before Start.
		if (!text) text = GetComponent<Text>();
		text.text = LanguageManager.Instance.GetString(langCode);
	}

	void Start() {
		SetText();
	}
}
