// Stands in for UnityEngine.PlayerPrefs: kept in a JSON file under Application.persistentDataPath.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, object> s_Prefs;
		static string s_Path;

		static Dictionary<string, object> Prefs
		{
			get
			{
				string path = Path.Combine(Application.persistentDataPath, "playerprefs.json");
				if (s_Prefs == null || s_Path != path)
				{
					s_Path = path;
					s_Prefs = File.Exists(path) ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(path)) : null;
					if (s_Prefs == null) s_Prefs = new Dictionary<string, object>();
				}
				return s_Prefs;
			}
		}

		public static void SetInt(string key, int value) { Prefs[key] = (long)value; }
		public static void SetFloat(string key, float value) { Prefs[key] = (double)value; }
		public static void SetString(string key, string value) { Prefs[key] = value; }
		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue) { object v; return Prefs.TryGetValue(key, out v) && v is long ? (int)(long)v : defaultValue; }
		public static float GetFloat(string key) { return GetFloat(key, 0f); }
		public static float GetFloat(string key, float defaultValue) { object v; return Prefs.TryGetValue(key, out v) && v is double ? (float)(double)v : defaultValue; }
		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue) { object v; return Prefs.TryGetValue(key, out v) && v is string ? (string)v : defaultValue; }
		public static bool HasKey(string key) { return Prefs.ContainsKey(key); }
		public static void DeleteKey(string key) { Prefs.Remove(key); }
		/// <summary>
		/// Preferences reach the file only through this call; Unity also writes them on its own
		/// when the application quits.
		/// </summary>
		public static void Save() { File.WriteAllText(s_Path ?? Path.Combine(Application.persistentDataPath, "playerprefs.json"), JsonConvert.SerializeObject(Prefs, Formatting.Indented)); }
	}
}
