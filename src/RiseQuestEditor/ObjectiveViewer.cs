/*
 * Edits one quest objective. Assigning Objective fills every widget from it, and each On handler
 * writes one widget back to that objective, so an objective must be assigned before any handler
 * runs. EvaluateType shows only the fields that the objective's type uses. Deletion asks for
 * confirmation and then hands the viewer to QuestViewer.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RiseQuestEditor
{
	public class ObjectiveViewer : MonoBehaviour
	{
		public TMP_InputField objectiveName;
		public TMP_InputField objectiveID;
		public TMP_Dropdown objectiveType;
		public TMP_Dropdown boolValue;
		public TMP_InputField quantity;
		public TMP_InputField eventName;
		public LanguageTextPro eventNameLang;
		public RiseUtils.SelectItemCaller itemCaller;
		public RiseUtils.SelectEntityCaller entityCaller;
		public RiseUtils.FieldReference objectiveNameRef;
		public Toggle optional;

		private QuestObjective objective;
		public QuestObjective Objective
		{
			get
			{
				return objective;
			}
			set
			{
				objective = value;
				// A null objective is stored but leaves the widgets showing their previous values.
				if (objective != null)
				{
					string lang = RiseUtils.RiseUtilsManager.Instance.CurrentLanguage;
					string refLang = RiseUtils.RiseUtilsManager.Instance.ReferenceLanguage;

					objectiveID.text = objective.ID ?? "";
					// Names are kept per language: the editable field shows the current language
					// and the reference field shows the reference language, with empty text when a
					// translation is missing.
					objectiveName.text = objective.nameData.ContainsKey(lang) ? objective.nameData[lang] : "";
					objectiveNameRef.SetText((objective.nameData.ContainsKey(refLang) ? objective.nameData[refLang] : ""));
					optional.isOn = objective.optional;
					// Dropdown indices match the ObjectiveType values, and for the boolean
					// dropdown index 1 means true.
					objectiveType.value = (int)objective.type;
					boolValue.value = objective.boolValue ? 1 : 0;
					quantity.text = objective.quantity.ToString();
					eventName.text = objective.eventName ?? "";
					itemCaller.Select(objective.item);
					entityCaller.Select(objective.entity);

					EvaluateType();
				}
			}
		}

		public void OnNameChanged()
		{
			string lang = RiseUtils.RiseUtilsManager.Instance.CurrentLanguage;
			// Adds the current language entry on its first edit and overwrites it afterwards.
			if (objective.nameData.ContainsKey(lang))
				objective.nameData[lang] = objectiveName.text;
			else objective.nameData.Add(lang, objectiveName.text);
		}

		public void OnIdChanged()
		{
			objective.ID = objectiveID.text;
		}

		public void OnOptionalChanged()
		{
			objective.optional = optional.isOn;
		}

		public void OnTypeChanged()
		{
			objective.type = (RiseQuest.ObjectiveType)objectiveType.value;
			EvaluateType();
		}

		public void OnBoolValueChanged()
		{
			objective.boolValue = boolValue.value == 1;
		}

		public void OnQuantityChanged()
		{
			objective.quantity = int.Parse(quantity.text);
		}

		public void OnItemChanged()
		{
			objective.item = itemCaller.Item;
		}

		public void OnEntityChanged()
		{
			objective.entity = entityCaller.Entity;
		}

		public void OnEventNameChanged()
		{
			objective.eventName = eventName.text;
		}

		void EvaluateType()
		{
			// Collect and Deliver use quantity and item, Kill uses quantity and entity, Event uses
			// only the name field, Int uses quantity plus a variable name, and Boolean uses the
			// true/false dropdown plus a variable name. The eventName field is relabelled to
			// match.
			switch (objective.type)
			{
				case RiseQuest.ObjectiveType.Collect:
					quantity.gameObject.SetActive(true);
					eventName.gameObject.SetActive(false);
					boolValue.gameObject.SetActive(false);
					itemCaller.gameObject.SetActive(true);
					entityCaller.gameObject.SetActive(false);
					break;

				case RiseQuest.ObjectiveType.Deliver:
					quantity.gameObject.SetActive(true);
					eventName.gameObject.SetActive(false);
					boolValue.gameObject.SetActive(false);
					itemCaller.gameObject.SetActive(true);
					entityCaller.gameObject.SetActive(false);
					break;

				case RiseQuest.ObjectiveType.Kill:
					quantity.gameObject.SetActive(true);
					eventName.gameObject.SetActive(false);
					boolValue.gameObject.SetActive(false);
					itemCaller.gameObject.SetActive(false);
					entityCaller.gameObject.SetActive(true);
					break;

				case RiseQuest.ObjectiveType.Event:
					quantity.gameObject.SetActive(false);
					eventNameLang.langCode = "Enter Event Name";
					eventNameLang.SetText();
					eventName.gameObject.SetActive(true);
					boolValue.gameObject.SetActive(false);
					itemCaller.gameObject.SetActive(false);
					entityCaller.gameObject.SetActive(false);
					break;

				case RiseQuest.ObjectiveType.Int:
					quantity.gameObject.SetActive(true);
					eventName.gameObject.SetActive(true);
					eventNameLang.langCode = "Enter Variable Name";
					eventNameLang.SetText();
					boolValue.gameObject.SetActive(false);
					itemCaller.gameObject.SetActive(false);
					entityCaller.gameObject.SetActive(false);
					break;

				case RiseQuest.ObjectiveType.Boolean:
					quantity.gameObject.SetActive(false);
					eventName.gameObject.SetActive(true);
					eventNameLang.langCode = "Enter Variable Name";
					eventNameLang.SetText();
					boolValue.gameObject.SetActive(true);
					itemCaller.gameObject.SetActive(false);
					entityCaller.gameObject.SetActive(false);
					break;
			}
		}

		public void Delete()
		{
			// DoDelete runs only if the user confirms.
			RiseUtils.Confirmation.Instance.Popup("Delete Objective", "Are you sure you want do delete this objective?", DoDelete, RiseUtils.Confirmation.ButtonType.YesNo);
		}

		void DoDelete()
		{
			QuestViewer.Instance.DeleteObjective(this);
		}
	}
}
