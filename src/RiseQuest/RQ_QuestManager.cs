/*
 * Loads quest definitions from the binary quests.rqbd file in StreamingAssets and the JSON text
 * for the current language, then serves quests by ID. Access goes through the lazily created
 * Instance; adding the component runs Awake, which calls Load once. Stage descriptions read the
 * loaded langData as langData[questID][stageID]["description"].
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace RiseQuest
{
	/// <summary>
	/// Manages all quests in the game.
	/// </summary>
	public class RQ_QuestManager : MonoBehaviour
	{
		private Dictionary<string, RQ_Quest> quests = new Dictionary<string, RQ_Quest>();

		private string currentLanguage = "en";

		/// <summary>
		/// The version of the quest data.
		/// </summary>
		public int version;

		/// <summary>
		/// The json language data.
		/// </summary>
		public Newtonsoft.Json.Linq.JObject langData;

		private void Awake()
		{
			// The loaded flag lets Load be called before Awake without the data being read twice.
			if (!loaded)
				Load();
		}

		private bool loaded = false;
		/// <summary>
		/// Loads all quests within the StreamingAssets folder.
		/// </summary>
		public void Load()
		{
			loaded = true;
			// LanguageManager.Instance must be usable before Load runs.
			currentLanguage = LanguageManager.Instance.GetCurrentLanguageCode();

			quests.Clear();

			string path = Path.Combine(Application.streamingAssetsPath, "quests.rqbd");

			using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
			{
				using (BinaryReader br = new BinaryReader(fs))
				{
					// The file holds a version number, a quest count, then that many serialized
					// quests.
					version = br.ReadInt32();

					int count = br.ReadInt32();
					for (int i = 0; i < count; i++)
					{
						RQ_Quest quest = RQ_Quest.Deserialize(br);
						// Dictionary.Add throws if two quests share a questID.
						quests.Add(quest.questID, quest);
					}
				}
			}

			// The language file is read from Lang/<code>/quests.json; if it is missing, the
			// English file is used, and if both are missing an error is logged and langData is
			// left as it was.
			path = Path.Combine(Application.streamingAssetsPath, "Lang", currentLanguage, "quests.json");

			if (!File.Exists(path))
			{
				path = Path.Combine(Application.streamingAssetsPath, "Lang", "en", "quests.json");
				if (!File.Exists(path))
				{
					Debug.LogError($"Quest Language file not found.");
					return;
				}
			}

			using (StreamReader sr = new StreamReader(path))
			{
				using (Newtonsoft.Json.JsonReader reader = new Newtonsoft.Json.JsonTextReader(sr))
				{
					Newtonsoft.Json.JsonSerializer se = new Newtonsoft.Json.JsonSerializer();
					langData = se.Deserialize<Newtonsoft.Json.Linq.JObject>(reader);
				}
			}
		}

		public bool TryGetQuest(string questID, out RQ_Quest quest)
		{
			return quests.TryGetValue(questID, out quest);
		}

		public bool ContainsQuest(string questID)
		{
			return quests.ContainsKey(questID);
		}

		private static RQ_QuestManager instance;
		public static RQ_QuestManager Instance
		{
			get
			{
				// The created object survives scene loads, so one manager serves the whole
				// session.
				if (instance == null)
				{
					GameObject gameObject = new GameObject("RQ_QuestManager");
					instance = gameObject.AddComponent<RQ_QuestManager>();
					DontDestroyOnLoad(instance);
				}

				return instance;
			}
		}

		public static void Init()
		{
			if (instance == null)
			{
				GameObject gameObject = new GameObject("RQ_QuestManager");
				instance = gameObject.AddComponent<RQ_QuestManager>();
				DontDestroyOnLoad(instance);
			}
		}
	}
}
