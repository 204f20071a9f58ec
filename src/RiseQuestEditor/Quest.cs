/*
 * Represents one quest in the editor list, holds its stages, per-language names and category, and
 * tints its list entry with the category colour. It writes the quest in two binary layouts: RQD,
 * which the editor can read back, and RQBD for the game. It also writes JSON text per language.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using System;
using TMPro;
using Newtonsoft.Json.Linq;

namespace RiseQuestEditor
{
	public class Quest : MonoBehaviour
	{
		[HideInInspector]
		public string questID;
		[HideInInspector]
		public List<QuestStage> stages = new List<QuestStage>();
		public string firstStageID;

		public Dictionary<string, string> nameData = new Dictionary<string, string>();

		private Category category;

		public TextMeshProUGUI questName;

		public Category Category
		{
			get
			{
				return category;
			}
			set
			{
				// Moves the colour listener from the old category to the new one, so only the
				// current category recolours this entry.
				if (category != null)
				{
					category.ColorChanged -= UpdateColors;
				}

				value.ColorChanged += UpdateColors;
				category = value;
				UpdateColors(category.Color);
			}
		}

		public Image categorySideColor;
		public Image categoryTopColor;

		void OnDestroy()
		{
			if (category != null)
				category.ColorChanged -= UpdateColors;
		}

		public void UpdateQuestName(string name)
		{
			questName.text = name;
		}

		bool selected = false;
		public void Select()
		{
			if (QuestList.Instance.SelectedQuest)
				QuestList.Instance.SelectedQuest.Unselect();

			QuestList.Instance.SelectedQuest = this;

			selected = true;
			// When selected, the colour strip stretches over the whole entry, and the text turns
			// black or white depending on how bright the colour is; Unselect shrinks it back to a
			// strip 10 units wide.
			categorySideColor.rectTransform.anchorMax = new Vector2(1, 1);
			categorySideColor.rectTransform.sizeDelta = new Vector2(0, 0);
			questName.color = Utils.IsBright(categorySideColor.color) ? Color.black : Color.white;
		}

		public void Unselect()
		{
			selected = false;
			categorySideColor.rectTransform.anchorMax = new Vector2(0, 1);
			categorySideColor.rectTransform.sizeDelta = new Vector2(10, 0);
			questName.color = Color.white;
		}

		void UpdateColors(Color color)
		{
			// With no categories defined, the colours are left unchanged.
			if (QuestManager.Instance.categoriesPanel.categories.Count > 0)
			{
				categorySideColor.color = color;
				categoryTopColor.color = color;
				if (selected)
				{
					questName.color = Utils.IsBright(categorySideColor.color) ? Color.black : Color.white;
				}
				else
				{
					questName.color = Color.white;
				}
			}
		}

		public void SerializeRQBD(BinaryWriter writer)
		{
			if (string.IsNullOrEmpty(questID))
				throw new Exception("Error: QuestID must not be empty.");

			writer.Write(questID);

			// A quest with no category is given the first category in the panel. The field is
			// assigned directly, so no colour listener is added.
			if (category == null && QuestManager.Instance.categoriesPanel.categories.Count > 0)
				category = QuestManager.Instance.categoriesPanel.categories[0];

			if (category != null)
				writer.Write(category.Name);
			else writer.Write("");

			// The layout is questID, category name (empty if none), stage count, stages, first
			// stage ID; DeserializeRQD and the game loader read in this same order.
			writer.Write(stages.Count);
			foreach (QuestStage stage in stages)
				stage.SerializeRQBD(writer, this);

			writer.Write(firstStageID ?? "");
		}

		public void SerializeLangData(JObject json, string lang)
		{
			// Only quests named in this language are written, keyed by questID, with each stage
			// adding its own entries.
			if (nameData.TryGetValue(lang, out string value))
			{
				JObject quest = new JObject();
				quest["name"] = value;

				foreach (QuestStage stage in stages)
					stage.SerializeLangData(quest, lang);

				json[questID] = quest;
			}
		}

		public void SerializeRQD(BinaryWriter writer)
		{
			// RQD puts the per-language names before the fields that RQBD also writes.
			writer.Write(nameData.Count);

			foreach (var item in nameData)
			{
				writer.Write(item.Key);
				writer.Write(item.Value);
			}

			writer.Write(questID);

			if (category == null && QuestManager.Instance.categoriesPanel.categories.Count > 0)
				category = QuestManager.Instance.categoriesPanel.categories[0];

			if (category != null)
				writer.Write(category.Name);
			else writer.Write("");

			writer.Write(stages.Count);
			foreach (QuestStage stage in stages)
				stage.SerializeRQD(writer);

			writer.Write(firstStageID ?? "");
		}

		public void DeserializeRQD(BinaryReader reader)
		{
			int count = reader.ReadInt32();
			for (int i = 0; i < count; i++)
			{
				string key = reader.ReadString();
				// Two locale codes are rewritten to word keys before the names are stored.
				if (key == "pt-BR") key = "brazilian";
				if (key == "en-US") key = "english";
				nameData.Add(key, reader.ReadString());
			}

			questID = reader.ReadString();
			// An unknown category name leaves the quest uncategorised; the property setter is
			// bypassed, so the colour handler is attached here.
			category = QuestManager.Instance.categoriesPanel.GetCategoryByName(reader.ReadString());
			if (category != null)
				category.ColorChanged += UpdateColors;

			count = reader.ReadInt32();
			for (int i = 0; i < count; i++)
			{
				QuestStage stage = new QuestStage();
				stage.DeserializeRQD(reader);
				stages.Add(stage);
			}

			// The list entry shows the questID, not the localized name.
			questName.text = questID;
			if (category != null)
				UpdateColors(category.Color);

			firstStageID = reader.ReadString();
		}
	}
}
