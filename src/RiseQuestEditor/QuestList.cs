/*
 * Keeps the editor's quest list: creating, selecting, deleting, filtering and clearing quest
 * entries. SelectedQuest raises QuestChanged when the selection changes. The category filter
 * dropdown is rebuilt whenever CategoriesPanel reports an added, renamed or deleted category. One
 * scene-wide instance is kept through Awake.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace RiseQuestEditor
{
	public class QuestList : MonoBehaviour
	{
		public delegate void QuestDelegate(Quest quest);
		public event QuestDelegate QuestChanged;

		public List<Quest> quests = new List<Quest>();

		private Quest selectedQuest;
		public Quest SelectedQuest
		{
			get
			{
				return selectedQuest;
			}
			set
			{
				// Re-assigning the same quest raises no event.
				if (selectedQuest != value)
				{
					selectedQuest = value;
					if (QuestChanged != null)
						QuestChanged(value);
				}
			}
		}

		private bool saved = true;
		public bool Saved
		{
			get
			{
				return saved;
			}
			set
			{
				saved = value;
			}
		}

		private string loadPath;

		public TMP_InputField searchName;
		public RiseUtils.Dropdown searchCategory;
		public Animator listAnim;
		public RectTransform content;
		public Quest questPrefab;

		// Use this for initialization
		void Start()
		{
			Init();
		}

		public void Init()
		{
			QuestManager.Instance.categoriesPanel.CatChanged += UpdateCategoryDropdown;
			QuestManager.Instance.categoriesPanel.CatDeleted += CheckDeletedCategory;
			UpdateCategoryDropdown();
		}

		public void CheckDeletedCategory(Category category)
		{
			UpdateCategoryDropdown();
		}

		public void UpdateCategoryDropdown()
		{
			searchCategory.SetOptions(QuestManager.Instance.categoriesPanel.categories.ToArray());
		}

		public void AddQuest()
		{
			// AddQuest creates a named quest and selects it, while CreateQuest only creates an
			// entry, for use by loaders.
			Quest quest = Instantiate(questPrefab, content);
			quest.UpdateQuestName("New Quest");
			quest.transform.SetAsLastSibling();
			quests.Add(quest);
			quest.Select();
		}

		public Quest CreateQuest()
		{
			Quest quest = Instantiate(questPrefab, content);
			quest.transform.SetAsLastSibling();
			quests.Add(quest);
			return quest;
		}

		public void DeleteQuest()
		{
			int oldIndex = quests.IndexOf(selectedQuest);
			quests.Remove(selectedQuest);
			Destroy(selectedQuest.gameObject);

			// The selection moves to the entry that takes the deleted slot, or to the new last
			// entry. Deleting index 2 of three leaves two quests, so index 1 is selected; deleting
			// index 0 selects the former second quest.
			if (quests.Count == 0)
				SelectedQuest = null;
			else if (oldIndex >= quests.Count)
			{
				oldIndex = quests.Count - 1;
				quests[oldIndex].Select();
			}
			else quests[oldIndex].Select();
		}

		public void OpenSearchBox()
		{
			listAnim.SetBool("Open", true);
		}

		public void CloseSearchBox()
		{
			listAnim.SetBool("Open", false);
			ClearSearch();
		}

		public void Search()
		{
			Category category = searchCategory.GetSelectedValue() as Category;
			string[] separators = new string[3] { ",", ".", " " };
			// A quest stays visible if it is in the chosen category (or no category is chosen) and
			// its questID contains every word split on commas, periods and spaces. For example,
			// "main 01" matches "main_quest_01". The match is case-sensitive.
			string[] words = searchName.text.Split(separators, System.StringSplitOptions.RemoveEmptyEntries);
			foreach (var quest in quests)
			{
				bool show = true;
				if (category != null && quest.Category != category)
				{
					show = false;
				}

				if (show)
				{
					for (int i = 0; i < words.Length; i++)
					{
						if (!quest.questID.Contains(words[i]))
						{
							show = false;
							break;
						}
					}
				}

				if (show)
				{
					quest.gameObject.SetActive(true);
				}
				else
				{
					quest.gameObject.SetActive(false);
				}
			}
		}

		public void ClearSearch()
		{
			foreach (var quest in quests)
			{
				quest.gameObject.SetActive(true);
			}
		}

		public void Clear()
		{
			// The selection is cleared first, so QuestChanged listeners are told about it before
			// the entries are destroyed.
			SelectedQuest = null;

			for (int i = quests.Count - 1; i >= 0; i--)
			{
				Destroy(quests[i].gameObject);
			}

			quests.Clear();
		}

		#region Unique
		private static QuestList instance;
		public static QuestList Instance
		{
			get
			{
				return instance;
			}
		}

		void Awake()
		{
			// A second QuestList destroys its own object, leaving the first as Instance.
			if (instance == null)
			{
				instance = this;
			}
			else
			{
				Destroy(gameObject);
			}
		}
		#endregion
	}
}
