/*
 * One quest row in a QuestWindow that recolors itself whenever the window raises QuestSelected.
 * OnRemove must be called before the row is discarded, or the window keeps calling it.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class QuestListItem : MonoBehaviour {

	public TextMeshProUGUI questName;
	public Image background;
	public Color selectedColor;
	public Color unselectedColor;

	[HideInInspector]
	public QuestWindow questWindow;
	RiseQuest.QuestStatus quest;

	public void Init(QuestWindow questWindow){
		this.questWindow = questWindow;
		questWindow.QuestSelected += OnSelectQuest;
	}

	public void OnRemove(){
		questWindow.QuestSelected -= OnSelectQuest;
	}

	public void SetQuest(RiseQuest.QuestStatus quest){
		this.quest = quest;
		questName.text = quest.Quest.Name;
	}

	public void Select(){
		questWindow.SelectQuest(quest);
	}

	/// <summary>
	/// Highlighted only when the quest IDs match; a null selection sets every row to the unselected
	/// color.
	/// </summary>
	public void OnSelectQuest(RiseQuest.QuestStatus quest){
		if(quest != null && this.quest.questID == quest.questID){
			questName.color = selectedColor;
		} else {
			questName.color = unselectedColor;
		}

	}
}
