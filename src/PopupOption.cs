/*
 * One choice in a TextPopup: its text is a language key drawn by LanguageTextPro, its value is
 * kept for the popup, and Select reports the choice back.
 */
using UnityEngine;
using TMPro;

public class PopupOption : MonoBehaviour {

	public TextMeshProUGUI text;
	public LanguageTextPro langText;
	string value;

	public string Value{
		get{
			return value;
		}
	}

	TextPopup popup;

	public void SetText(TextPopup popup, string text, string value){
		this.popup = popup;
		this.value = value;
		langText.langCode = text;
		langText.SetText();
	}

	public void Select(){
		popup.SetOption(this);
	}
}
