using System.Collections.Generic;
using UnityEngine;
using TMPro;

/// <summary>
/// Quest log: one QuestListItem per quest the player has taken (completed ones too); the selected
/// quest shows its name, the current stage's description and one QuestListObjective per
/// objective of that stage.
/// </summary>
public class QuestWindow : Window
{
    public QuestListItem questItemPrefab;
    public RectTransform questList;
    public TextMeshProUGUI questName;
    public TextMeshProUGUI questDescription;
    public QuestListObjective objectivePrefab;
    public RectTransform objectiveList;

    public delegate void QuestDelegate(RiseQuest.QuestStatus quest);
    /// <summary>
    /// Raised with the newly selected quest, or null when none is selected.
    /// </summary>
    public event QuestDelegate QuestSelected;

    private List<QuestListItem> items = new List<QuestListItem>();
    private List<QuestListObjective> objectives = new List<QuestListObjective>();
    private RiseQuest.QuestStatus selectedQuest;

    /// <summary>
    /// Rebuilds the list from the player's quests each time the window opens; the quest selected
    /// before stays selected, otherwise the first one is.
    /// </summary>
    public override void Open()
    {
        for (int i = 0; i < items.Count; i++)
        {
            items[i].OnRemove();
            Destroy(items[i].gameObject);
        }
        items.Clear();

        RiseQuest.QuestStatus toSelect = null;
        List<RiseQuest.QuestStatus> quests = GameManager.Instance.player.activeQuests;
        for (int i = 0; i < quests.Count; i++)
        {
            // A quest whose data could not be found on load has nothing to show.
            if (quests[i].Quest == null)
                continue;

            QuestListItem item = Instantiate(questItemPrefab, questList);
            item.Init(this);
            item.SetQuest(quests[i]);
            items.Add(item);

            if (toSelect == null || quests[i] == selectedQuest)
                toSelect = quests[i];
        }

        SelectQuest(toSelect);
        base.Open();
    }

    public void SelectQuest(RiseQuest.QuestStatus quest)
    {
        selectedQuest = quest;

        for (int i = 0; i < objectives.Count; i++)
        {
            Destroy(objectives[i].gameObject);
        }
        objectives.Clear();

        if (quest != null)
        {
            questName.text = quest.Quest.Name;
            // The Completed stage has no stage data, so it shows no description or objectives.
            questDescription.text = quest.Stage != null ? quest.Stage.Description : "";
            foreach (KeyValuePair<string, RiseQuest.ObjectiveStatus> pair in quest.objectives)
            {
                QuestListObjective objective = Instantiate(objectivePrefab, objectiveList);
                objective.SetObjective(pair.Value);
                objectives.Add(objective);
            }
        }
        else
        {
            questName.text = "";
            questDescription.text = "";
        }

        if (QuestSelected != null)
            QuestSelected(quest);
    }
}
