/*
 * Chooses a language, loads that language's string table from StreamingAssets and resolves dotted
 * keys against it. Awake runs Init, which fills the list of offered languages. Init then takes the
 * name saved in PlayerPrefs, or Steam's client language if none is saved, and falls back to
 * english when the result is not offered. That result is fixed as UsedLanguage, and BuildLangData
 * loads its strings.json. Every GetString-based lookup reads that one loaded JObject, so the
 * lookups need Init to have run first. Instance builds a persistent GameObject on demand, and
 * adding the component runs Awake.
 */
using System;
using System.IO;
using System.Linq;
using Facepunch.Steamworks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class LanguageManager : MonoBehaviour {

	/// <summary>
	/// Member names are parsed from PlayerPrefs and Steam strings with case-sensitive Enum.Parse,
	/// so renaming a member breaks those lookups.
	/// </summary>
	public enum Language {
		english = 0,
		german = 10,
		brazilian = 20,
		portuguese = 30,
		russian = 40,
		spanish = 50,
		latam = 60,
		japanese = 70,
		koreana = 80,
		schinese = 90,
		tchinese = 100,
		french = 110,
		polish = 120,
		thai = 130,
		swedish = 140,
		italian = 150,
		norwegian = 160,
		arabic = 170,
		bulgarian = 180,
		czech = 190,
		danish = 200,
		dutch = 210,
		finnish = 220,
		hungarian = 230,
		greek = 240,
		romanian = 250,
		turkish = 260,
		ukrainian = 270,
		vietnamese = 280,
	}

	/// <summary>
	/// Root of the loaded strings.json. Nested objects hold the segments of dotted keys.
	/// </summary>
	JObject langData;

	Language[] availableLanguages;
	Language currentLanguage;

	/// <summary>
	/// The setter only persists the choice. It does not reload langData, so strings keep following
	/// UsedLanguage until Init runs again.
	/// </summary>
	public Language CurrentLanguage {
		get {
			return currentLanguage;
		}
		set {
			currentLanguage = value;
			PlayerPrefs.SetString("CurrentLanguage", currentLanguage.ToString());
		}
	}

	/// <summary>
	/// Set only in Init. It is the language whose strings are loaded, and the source of
	/// GetCurrentLanguageCode.
	/// </summary>
	public Language UsedLanguage {
		get;
		private set;
	}

	public string CurrentLanguageNativeName {
		get {
			return GetLanguageNativeName(currentLanguage);
		}
	}

	private void Awake() {
		Init();
	}

	/// <summary>
	/// availableLanguages must be filled before the Contains checks. A saved or Steam name that is
	/// not an enum member makes Enum.Parse throw before any fallback applies.
	/// </summary>
	void Init() {
		GetAvailableLanguages();
		if (PlayerPrefs.HasKey("CurrentLanguage")) {
			currentLanguage = GetLanguageByName(PlayerPrefs.GetString("CurrentLanguage"));
			if (!availableLanguages.Contains(currentLanguage)) {
				// Language is not available
				currentLanguage = Language.english;
			}
		} else {
			currentLanguage = GetSystemLanguage();
			if (!availableLanguages.Contains(currentLanguage)) {
				currentLanguage = Language.english;
			}
		}
		UsedLanguage = currentLanguage;
		BuildLangData();
	}

	/// <summary>
	/// Only these two are offered, so any other saved or system language ends up as english.
	/// </summary>
	void GetAvailableLanguages() {
		availableLanguages = new Language[] { Language.english, Language.brazilian };
	}

	public string[] GetAvailableLanguagesAsString() {
		string[] avLang = new string[availableLanguages.Length];
		for (int i = 0; i < availableLanguages.Length; i++) {
			avLang[i] = availableLanguages[i].ToString();
		}
		return avLang;
	}

	public string[] GetAvailableLanguagesNativeNames() {
		string[] avLang = new string[availableLanguages.Length];
		for (int i = 0; i < availableLanguages.Length; i++) {
			avLang[i] = GetLanguageNativeName(availableLanguages[i]);
		}
		return avLang;
	}

	void BuildLangData() {
		// For example, brazilian maps to code pt-BR and reads
		// StreamingAssets/Lang/pt-BR/strings.json.
		string path = Path.Combine(Application.streamingAssetsPath, "Lang", GetLanguageCode(UsedLanguage), "strings.json");

		langData = DeserializeJson(path);
	}

	/// <summary>
	/// File.OpenText throws if the file is missing, and the cast throws if the JSON root is not an
	/// object.
	/// </summary>
	public JObject DeserializeJson(string path) {
		using (StreamReader sr = File.OpenText(path))
		using (JsonTextReader reader = new JsonTextReader(sr)) {

			return (JObject) JObject.ReadFrom(reader);
		}
	}

	/// <summary>
	/// Walks one object level per dot-separated segment. For "item.Sword.name", it descends into
	/// item, then Sword, and returns the value under name. The first plain value reached is
	/// returned even if segments remain, so "ui.MinName.extra" returns ui.MinName when that is a
	/// string. A missing segment returns the key unchanged, which shows untranslated keys on
	/// screen.
	/// </summary>
	public string GetString(string key) {
		var path = key.Split('.');
		var data = langData;
		bool isValue = true;
		for (int i = 0; i < path.Length; i++) {
			if (data.ContainsKey(path[i])) {
				var token = data[path[i]];
				if (token is JValue) {
					return (string) token;
				} else {
					data = (JObject) token;
				}
			} else {
				isValue = false;
				break;
			}

		}
		if (isValue) {
			return (string) data;
		} else {
			return key;
		}
	}

	/// <summary>
	/// Keys are built from the item's itemName, so that name must match the JSON property exactly.
	/// </summary>
	public string GetItemName(Item item) {
		return GetString("item." + item.itemName + ".name");
	}

	public string GetItemDescription(Item item) {
		return GetString("item." + item.itemName + ".desc");
	}

	/// <summary>
	/// The job's enum name is looked up at the top level, with no prefix.
	/// </summary>
	public string GetJobName(Job job) {
		return GetString(Enum.GetName(typeof(Job), job));
	}

	public string GetTechnologyName(Technology tech) {
		return GetString("technology." + tech.name + ".name");
	}

	public string GetTechnologyDescription(Technology tech) {
		return GetString("technology." + tech.name + ".desc");
	}

	/// <summary>
	/// The first matching type test decides the class. Weapons, tools and consumables add their own
	/// subtype name to the key, and blocks split on the platform flag. An item matching none
	/// returns an empty string, not a key.
	/// </summary>
	public string GetItemClass(Item item) {
		if (item is Weapon) {
			return GetString("itemclass." + (item as Weapon).weaponType);
		} else if (item is Armor) {
			return GetString("itemclass.Armor");
		} else if (item is ToolItem) {
			return GetString("itemclass." + (item as ToolItem).toolType);
		} else if (item is Consumable) {
			return GetString("itemclass." + (item as Consumable).type);
		} else if (item is Block) {
			if ((item as Block).platform) {
				return GetString("itemclass.Platform");
			} else {
				return GetString("itemclass.Block");
			}
		}
		return "";
	}

	/// <summary>
	/// Assigned only here, after AddComponent has already run Awake and loaded the strings.
	/// DontDestroyOnLoad keeps the object across scene loads.
	/// </summary>
	public static LanguageManager Instance {
		get {
			if (instance == null) {
				// Instantiate new LanguageManager object
				var langObj = new GameObject("Language Manager");
				instance = langObj.AddComponent<LanguageManager>();
				DontDestroyOnLoad(instance);
			}
			return instance;
		}
	}

	/// <summary>
	/// Steam's language string must equal an enum member name, or Enum.Parse throws.
	/// </summary>
	public Language GetSystemLanguage() {
		return (Language) Enum.Parse(typeof(Language), Client.Instance.CurrentLanguage);

	}

	/// <summary>
	/// Same case-sensitive parse. It throws on names that are not members.
	/// </summary>
	public Language GetLanguageByName(string name) {
		// Returns a language in enum type depending on its name
		return (Language) Enum.Parse(typeof(Language), name);
	}

	/// <summary>
	/// Maps Unity's SystemLanguage to the enum. Languages without a member fall through to english,
	/// Portuguese maps to brazilian, and plain Chinese maps to schinese.
	/// </summary>
	Language GetLanguageBySystemLanguage(SystemLanguage lang) {
		switch (lang) {
		case SystemLanguage.Afrikaans:
			break;
		case SystemLanguage.Arabic:
			return Language.arabic;
		case SystemLanguage.Basque:
			break;
		case SystemLanguage.Belarusian:
			break;
		case SystemLanguage.Bulgarian:
			return Language.bulgarian;
		case SystemLanguage.Catalan:
			break;
		case SystemLanguage.Chinese:
			return Language.schinese;
		case SystemLanguage.Czech:
			return Language.czech;
		case SystemLanguage.Danish:
			return Language.danish;
		case SystemLanguage.Dutch:
			return Language.dutch;
		case SystemLanguage.English:
			return Language.english;
		case SystemLanguage.Estonian:
			break;
		case SystemLanguage.Faroese:
			break;
		case SystemLanguage.Finnish:
			return Language.finnish;
		case SystemLanguage.French:
			return Language.french;
		case SystemLanguage.German:
			return Language.german;
		case SystemLanguage.Greek:
			return Language.greek;
		case SystemLanguage.Hebrew:
			break;
		case SystemLanguage.Hungarian:
			break;
		case SystemLanguage.Icelandic:
			break;
		case SystemLanguage.Indonesian:
			break;
		case SystemLanguage.Italian:
			return Language.italian;
		case SystemLanguage.Japanese:
			return Language.japanese;
		case SystemLanguage.Korean:
			return Language.koreana;
		case SystemLanguage.Latvian:
			break;
		case SystemLanguage.Lithuanian:
			break;
		case SystemLanguage.Norwegian:
			return Language.norwegian;
		case SystemLanguage.Polish:
			return Language.polish;
		case SystemLanguage.Portuguese:
			return Language.brazilian;
		case SystemLanguage.Romanian:
			return Language.romanian;
		case SystemLanguage.Russian:
			return Language.russian;
		case SystemLanguage.SerboCroatian:
			break;
		case SystemLanguage.Slovak:
			break;
		case SystemLanguage.Slovenian:
			break;
		case SystemLanguage.Spanish:
			return Language.spanish;
		case SystemLanguage.Swedish:
			return Language.swedish;
		case SystemLanguage.Thai:
			return Language.thai;
		case SystemLanguage.Turkish:
			return Language.turkish;
		case SystemLanguage.Ukrainian:
			return Language.ukrainian;
		case SystemLanguage.Vietnamese:
			return Language.vietnamese;
		case SystemLanguage.ChineseSimplified:
			return Language.schinese;
		case SystemLanguage.ChineseTraditional:
			return Language.tchinese;
		case SystemLanguage.Unknown:
			break;
		default:
			break;
		}
		return Language.english;
	}

	/// <summary>
	/// These are display names for a language picker, such as GetAvailableLanguagesNativeNames. A
	/// member without a case yields the placeholder text.
	/// </summary>
	public string GetLanguageNativeName(Language name) {
		switch (name) {
		case Language.english:
			return "English";
		case Language.arabic:
			return "العربية";
		case Language.bulgarian:
			return "български език";
		case Language.schinese:
			return "简体中文";
		case Language.tchinese:
			return "繁體中文";
		case Language.czech:
			return "čeština";
		case Language.danish:
			return "Dansk";
		case Language.dutch:
			return "Nederlands";
		case Language.finnish:
			return "Suomi";
		case Language.french:
			return "Français";
		case Language.german:
			return "Deutsch";
		case Language.greek:
			return "Ελληνικά";
		case Language.hungarian:
			return "Magyar";
		case Language.italian:
			return "Italiano";
		case Language.japanese:
			return "日本語";
		case Language.koreana:
			return "한국어";
		case Language.norwegian:
			return "Norsk";
		case Language.polish:
			return "Polski";
		case Language.portuguese:
			return "Português";
		case Language.brazilian:
			return "Português-Brasil";
		case Language.romanian:
			return "Română";
		case Language.russian:
			return "Русский";
		case Language.spanish:
			return "Español-España";
		case Language.latam:
			return "Español-Latinoamérica";
		case Language.swedish:
			return "Svenska";
		case Language.thai:
			return "ไทย";
		case Language.turkish:
			return "Türkçe";
		case Language.ukrainian:
			return "Українська";
		case Language.vietnamese:
			return "Tiếng Việt";
		default:
			return "Language not found";
		}
	}

	public string GetCurrentLanguageCode() {
		return GetLanguageCode(UsedLanguage);
	}

	public string GetLanguageCodeByName(string name) {
		return GetLanguageCode(GetLanguageByName(name));
	}

	/// <summary>
	/// The returned code is the folder name under StreamingAssets/Lang that BuildLangData opens, so
	/// each offered language needs a folder with this exact name. Unmatched values use "en".
	/// </summary>
	public string GetLanguageCode(Language name) {
		switch (name) {
		case Language.english:
			return "en";
		case Language.german:
			return "de";
		case Language.brazilian:
			return "pt-BR";
		case Language.portuguese:
			return "pt";
		case Language.russian:
			return "ru";
		case Language.spanish:
			return "es";
		case Language.latam:
			return "es-419";
		case Language.japanese:
			return "ja";
		case Language.koreana:
			return "ko";
		case Language.schinese:
			return "zh-CN";
		case Language.tchinese:
			return "zh-TW";
		case Language.french:
			return "fr";
		case Language.polish:
			return "pl";
		case Language.thai:
			return "th";
		case Language.swedish:
			return "sv";
		case Language.italian:
			return "it";
		case Language.norwegian:
			return "no";
		case Language.arabic:
			return "ar";
		case Language.bulgarian:
			return "bg";
		case Language.czech:
			return "cs";
		case Language.danish:
			return "da";
		case Language.dutch:
			return "nl";
		case Language.finnish:
			return "fi";
		case Language.hungarian:
			return "hu";
		case Language.greek:
			return "el";
		case Language.romanian:
			return "ro";
		case Language.turkish:
			return "tr";
		case Language.ukrainian:
			return "uk";
		case Language.vietnamese:
			return "vn";
		default:
			return "en";
		}
	}

	/// <summary>
	/// Lists every enum member, including ones without strings files, unlike
	/// GetAvailableLanguagesAsString.
	/// </summary>
	public string[] GetAllLanguages() {
		return Enum.GetNames(typeof(Language));
	}

	/// <summary>
	/// Shared by all callers and filled lazily by Instance. A LanguageManager placed in a scene
	/// does not set it.
	/// </summary>
	static LanguageManager instance;
}
