/*
 * Same as LanguageText, but for a TextMeshPro text. The component is looked up on the first
 * SetText call.
 */
using TMPro;
using UnityEngine;

public class LanguageTextPro : MonoBehaviour {
	private TextMeshProUGUI text;
	public string langCode;

	public void SetText() {
		if (text == null) text = GetComponent<TextMeshProUGUI>();
		text.text = LanguageManager.Instance.GetString(langCode);
	}

	void Start() {
		SetText();
	}
}
