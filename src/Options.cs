/*
 * Drives the options menu. Each OptionsItem calls AddOption from its own Start, which fills that
 * item's choices. Options.Start loads the saved texture limit, waits one frame so the items can
 * register, and then shows the current settings. ChangeValue applies a choice to Screen,
 * QualitySettings or LanguageManager, then re-reads the live state a frame later. The Animator is
 * kept on only for the short time a Show or Hide animation runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using RiseUtils;
using TMPro;

public class Options : MonoBehaviour {

	List<OptionsItem> items = new List<OptionsItem>();
	public Animator anim;

	IEnumerator animTimer;
	/// <summary>
	/// These strings serve both as item ids and as shown and stored values; "x" joins width and
	/// height in resolution strings such as "1920x1080".
	/// </summary>
	const string l_MenuIntro = "MenuIntro", l_MenuOut = "MenuOut", l_Display = "Display", l_Resolution = "Resolution", l_Textures = "Textures", l_Language = "Language", l_TextureQuality = "ui.TextureQuality", l_High = "ui.High", l_Medium = "ui.Medium", l_Low = "ui.Low", l_Fullscreen = "ui.Fullscreen", l_Window = "ui.Window", l_x = "x";

	/// <summary>
	/// Returns the first registered item with this id, or null when there is none.
	/// </summary>
	public OptionsItem GetItem(string id){
		foreach(OptionsItem item in items){
			if(item.id == id)
				return item;
		}
		return null;
	}

	public void Show(){
		anim.Play(l_MenuIntro);
		AnimTimer(0.3f);
	}

	public void Hide(){
		anim.Play(l_MenuOut);
		AnimTimer(0.3f);
	}

	/// <summary>
	/// Keeps a single timer: a running one is stopped first, so a Hide right after Show is not cut
	/// short by the Show timer. The Animator is turned off once the time runs out.
	/// </summary>
	void AnimTimer(float time){
		if(anim){
			anim.enabled = true;
			if(animTimer != null)
				StopCoroutine(animTimer);
			animTimer = DoAnimTimer(time);
			StartCoroutine(animTimer);
		}
	}

	IEnumerator DoAnimTimer(float time){
		yield return new WaitForSeconds(time);
		anim.enabled = false;
	}

	/// <summary>
	/// Loads the configuration before the items are shown, then yields one frame so the OptionsItem
	/// Start calls have run AddOption. The 0.01-second timer turns the Animator off almost at once.
	/// </summary>
	IEnumerator Start () {

		LoadConfiguration();
		
		yield return null;
		
		foreach(OptionsItem item in items){
			SetItemValue(item);
		}

		AnimTimer(0.01f);
	}

	public void AddOption(OptionsItem item){
		items.Add(item);
		SetOptions(item);
	}

	void SetOptions(OptionsItem item){
		switch(item.id){
			case l_Display:
				string[] screens = { l_Fullscreen, l_Window };
				item.SetOptions(screens, screens);
			break;
			case l_Resolution:
				Resolution[] resolutions = Screen.resolutions;
				List<string> res = new List<string>();
				// Only modes at least 1024 pixels wide are listed, each as width, "x" and height.
				for(int i=0; i<resolutions.Length; i++){
					if(resolutions[i].width >= 1024)
						res.Add(resolutions[i].width + l_x + resolutions[i].height);
				}
				string[] resAxArray = res.ToArray();
				item.SetOptions(resAxArray, resAxArray);
			break;
			case l_Textures:
				string[] textures = { l_High, l_Medium, l_Low };
				item.SetOptions(textures, textures); 
			break;
			case l_Language:
				// Language choices show native names and carry the language identifiers as values.
				item.SetOptions(LanguageManager.Instance.GetAvailableLanguagesNativeNames(), LanguageManager.Instance.GetAvailableLanguagesAsString());
			break;
		}
	}

	void LoadConfiguration(){
		// With nothing saved, the limit is 0, which means full-resolution textures.
		QualitySettings.masterTextureLimit = PlayerPrefs.GetInt(l_TextureQuality, 0);
	}

	void SetItemValue(OptionsItem item){
		switch(item.id){
			case l_Display:
				// Fullscreen enables the Resolution item and sets it to the current mode; windowed
				// mode disables it. Both branches need the Resolution item to be registered.
				if(Screen.fullScreen){
					item.SetValue(l_Fullscreen, l_Fullscreen);
					OptionsItem tmp = GetItem(l_Resolution);
					tmp.Enable();
					string value = Screen.currentResolution.width + l_x + Screen.currentResolution.height;
					tmp.SetValue(value, value);
				} else {
					item.SetValue(l_Window, l_Window);
					OptionsItem tmp = GetItem(l_Resolution);
					tmp.Disable();
				}
			break;
			case l_Resolution:
				string res = Screen.currentResolution.width + l_x + Screen.currentResolution.height;
				item.SetValue(res, res);
			break;
			case l_Textures:
				// Limits 0, 1 and 2 map to High, Medium and Low; any other limit leaves the item
				// unchanged.
				switch(QualitySettings.masterTextureLimit){
					case 0: item.SetValue(l_High, l_High); break;
					case 1: item.SetValue(l_Medium, l_Medium); break;
					case 2: item.SetValue(l_Low, l_Low); break;
				}
			break;
			case l_Language:
				item.SetValue(LanguageManager.Instance.CurrentLanguageNativeName, LanguageManager.Instance.CurrentLanguage.ToString());
			break;
		}
	}

	public void ChangeValue(string id){
		OptionsItem item = GetItem(id);
		switch(id){
			case l_Display:
				if(item.GetValue() == l_Fullscreen){
					OptionsItem tmp = items.Find(i => i.id == l_Resolution);
					// Choosing Fullscreen applies the Resolution item's value. The string is split
					// at the first "x": "1280x720" gives 1280 and 720.
					Screen.SetResolution(int.Parse(tmp.GetValue().Substring(0, tmp.GetValue().IndexOf(l_x))), int.Parse(tmp.GetValue().Substring(tmp.GetValue().IndexOf(l_x)+1)), true);
				} else {
					// Windowed mode only clears fullScreen and keeps the current size.
					Screen.fullScreen = false;
				}
			break;
			case l_Resolution:
				Screen.SetResolution(int.Parse(item.GetValue().Substring(0, item.GetValue().IndexOf(l_x))), int.Parse(item.GetValue().Substring(item.GetValue().IndexOf(l_x)+1)), true);
			break;
			case l_Textures:
				switch(item.GetValue()){
					case l_High: QualitySettings.masterTextureLimit = 0; break;
					case l_Medium: QualitySettings.masterTextureLimit = 1; break;
					case l_Low: QualitySettings.masterTextureLimit = 2; break;
				}
				// Texture quality is the only setting this class saves to PlayerPrefs.
				PlayerPrefs.SetInt(l_TextureQuality, QualitySettings.masterTextureLimit);
			break;
			case l_Language:
				LanguageManager.Language lang = LanguageManager.Instance.GetLanguageByName(item.GetValue());
				// The language is set, and the warning popup shown, only when the choice differs
				// from the current language.
				if(lang != LanguageManager.Instance.CurrentLanguage){
					LanguageManager.Instance.CurrentLanguage = lang;
					Confirmation.Instance.PopupOk(null, LanguageManager.Instance.GetString("ui.LanguageWarning"));
				}
			break;
		}
		// Screen changes take effect at the end of the frame, so the item is refreshed a frame
		// later to show the real state.
		StartCoroutine(DelayItemValue(item));
		AudioManager.Instance.CharCreationClick();
	}

	IEnumerator DelayItemValue(OptionsItem item){
		yield return null;
		SetItemValue(item);
	}
}
