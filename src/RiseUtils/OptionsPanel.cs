/*
 * A side panel that fills two TMP dropdowns with the sorted used-language names, restores the
 * current and reference choices from PlayerPrefs, and exposes the matching language codes. When
 * the used-languages panel adds or deletes a language, both lists are rebuilt, keeping the
 * previous names where possible, and RiseUtilsManager is asked to announce the change. The
 * On...Changed handlers recompute a code and save the chosen name.
 */
using System.Collections.Generic;
using System.Linq;
using RiseUtils;
using UnityEngine;
using UnityEngine.UI;

namespace RiseUtils {
	public class OptionsPanel : SidePanel {

		public string CurrentLanguageCode { get; private set; }
		public string ReferenceLanguageCode { get; private set; }

		public TMPro.TMP_Dropdown currentLanguage;
		public TMPro.TMP_Dropdown referenceLanguage;
		public Toggle showReference;

		// Use this for initialization
		void Start() {

			currentLanguage.ClearOptions();
			referenceLanguage.ClearOptions();
			List<TMPro.TMP_Dropdown.OptionData> usedLanguages = RiseUtilsManager.Instance.usedLanguagesPanel.GetUsedLanguages();
			List<TMPro.TMP_Dropdown.OptionData> newLanguages = new List<TMPro.TMP_Dropdown.OptionData>();

			foreach(TMPro.TMP_Dropdown.OptionData language in usedLanguages) {
				newLanguages.Add(new TMPro.TMP_Dropdown.OptionData(language.text));
			}
			// Sorting by name makes dropdown indices follow alphabetical order rather than the
			// used-languages order, which is why every lookup below is by text.
			newLanguages = newLanguages.OrderBy(x => x.text).ToList();

			currentLanguage.AddOptions(newLanguages);
			referenceLanguage.AddOptions(newLanguages);

			// The default "english" applies only when no name was saved; a name not in the list
			// leaves the dropdown's value unchanged.
			string lang = PlayerPrefs.GetString("RiseTalkCurrentLanguage", "english");
			int languageId = newLanguages.FindIndex(x => x.text == lang);
			if(languageId >= 0) {
				currentLanguage.value = languageId;
			}

			lang = PlayerPrefs.GetString("RiseTalkReferenceLanguage", "english");
			languageId = newLanguages.FindIndex(x => x.text == lang);
			if(languageId >= 0) {
				referenceLanguage.value = languageId;
			}

			// Codes are derived from the names the dropdowns finally show, whether or not a saved
			// name was found.
			string currentLang = currentLanguage.options[currentLanguage.value].text;
			string referenceLang = referenceLanguage.options[referenceLanguage.value].text;
			CurrentLanguageCode = LanguageManager.Instance.GetLanguageCodeByName(currentLang);
			ReferenceLanguageCode = LanguageManager.Instance.GetLanguageCodeByName(referenceLang);
			// A missing key defaults to 1, so reference display starts switched on.
			showReference.isOn = PlayerPrefs.GetInt("RiseTalkShowReference", 1) == 1;

			//Event register
			RiseUtilsManager.Instance.usedLanguagesPanel.LanguageDeleted += LanguageChanged;
			RiseUtilsManager.Instance.usedLanguagesPanel.LanguageAdded += LanguageChanged;
		}

		private void LanguageChanged(string language) {
			// The selected names are read before ClearOptions, which would otherwise lose the old
			// selection.
			string current = currentLanguage.options[currentLanguage.value].text;
			string reference = referenceLanguage.options[referenceLanguage.value].text;
			CurrentLanguageCode = LanguageManager.Instance.GetLanguageCodeByName(current);
			ReferenceLanguageCode = LanguageManager.Instance.GetLanguageCodeByName(reference);

			currentLanguage.ClearOptions();
			referenceLanguage.ClearOptions();
			List<TMPro.TMP_Dropdown.OptionData> usedLanguages = RiseUtilsManager.Instance.usedLanguagesPanel.GetUsedLanguages();
			List<TMPro.TMP_Dropdown.OptionData> newLanguages = new List<TMPro.TMP_Dropdown.OptionData>();

			foreach(TMPro.TMP_Dropdown.OptionData lang in usedLanguages) {
				newLanguages.Add(new TMPro.TMP_Dropdown.OptionData(lang.text));
			}
			newLanguages = newLanguages.OrderBy(x => x.text).ToList();

			currentLanguage.AddOptions(newLanguages);
			referenceLanguage.AddOptions(newLanguages);

			int cl = newLanguages.FindIndex(x => x.text == current);
			int rl = newLanguages.FindIndex(x => x.text == reference);
			// A current language that is no longer listed falls back to index 0.
			if(cl < 0) {
				cl = 0;
			}
			// A deleted reference language falls back to index 0, and its code is recomputed from
			// that first sorted name. For example, deleting the selected "french" from english,
			// french, german leaves "english".
			if(rl < 0) {
				rl = 0;
				if(newLanguages.Count > 0) {
					ReferenceLanguageCode = LanguageManager.Instance.GetLanguageCodeByName(newLanguages[0].text);
				}
			}
			currentLanguage.value = cl;
			referenceLanguage.value = rl;

			// Raised after both dropdowns and codes are updated, so listeners read the new state.
			RiseUtilsManager.Instance.InvokeLanguageChanged();
		}

		public void OnCurrentLanguageChanged() {
			string currentLang = currentLanguage.options[currentLanguage.value].text;
			CurrentLanguageCode = LanguageManager.Instance.GetLanguageCodeByName(currentLang);
			// The name is saved, not the code, because Start looks saved values up by name.
			PlayerPrefs.SetString("RiseTalkCurrentLanguage", currentLanguage.options[currentLanguage.value].text);
		}

		public void OnReferenceLanguageChanged() {
			string referenceLang = referenceLanguage.options[referenceLanguage.value].text;
			ReferenceLanguageCode = LanguageManager.Instance.GetLanguageCodeByName(referenceLang);
			PlayerPrefs.SetString("RiseTalkReferenceLanguage", referenceLanguage.options[referenceLanguage.value].text);
		}

		public void OnShowReferenceChanged(bool value) {
			// Stored as 1 or 0 to match the check against 1 in Start.
			PlayerPrefs.SetInt("RiseTalkShowReference", value ? 1 : 0);
		}
	}
}
