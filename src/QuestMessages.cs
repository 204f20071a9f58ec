/*
 * Turns the player's quest events into on-screen messages. Start hooks the player's quest-added
 * and stage-change events, and attaches objective Updated and Completed handlers to every
 * objective of quests that are already active. Each stage change is bracketed:
 * OnBeforeQuestStageChanged detaches the objective handlers from the quest's current objectives,
 * then OnQuestStageChanged reattaches them to the objectives the quest now holds and reports each
 * one's state. Collect, Deliver, Int and Kill objectives show their name plus a current/required
 * count, while Boolean and Event objectives show only the name.
 */
using RiseQuest;

public class QuestMessages : UnityEngine.MonoBehaviour
{
    private void Start()
    {
        // Relies on GameManager.Instance.player already being set when Start runs.
        PlayerCharacter player = GameManager.Instance.player;

        player.QuestAdded += new PlayerCharacter.QuestDelegate(this.OnQuestAdded);
        player.QuestStageChanged += new PlayerCharacter.QuestStageDelegate(this.OnQuestStageChanged);
        player.OnBeforeQuestStageChanged += new PlayerCharacter.QuestDelegate(this.OnBeforeQuestStageChanged);

        // Quests that were active before this component started never raise QuestAdded for it, so
        // their objectives are wired here.
        for (int i = 0; i < player.activeQuests.Count; i++)
        {
            foreach (System.Collections.Generic.KeyValuePair<string, ObjectiveStatus> pair in player.activeQuests[i].objectives)
            {
                pair.Value.Updated += new ObjectiveStatus.ObjectiveDelegate(this.OnObjectiveUpdated);
                pair.Value.Completed += new ObjectiveStatus.ObjectiveCompletedDelegate(this.OnObjectiveCompleted);
            }
        }
    }

    /// <summary>
    /// Announces the new quest, wires its objectives, then lists each one; an already-completed
    /// objective gets the localized ui.Completed text plus "! " and skips the progress line.
    /// </summary>
    private void OnQuestAdded(QuestStatus quest)
    {
        MessageManager.Instance.AddQuestStartedMessage(quest.Quest.Name);

        foreach (System.Collections.Generic.KeyValuePair<string, ObjectiveStatus> pair in quest.objectives)
        {
            pair.Value.Updated += new ObjectiveStatus.ObjectiveDelegate(this.OnObjectiveUpdated);
            pair.Value.Completed += new ObjectiveStatus.ObjectiveCompletedDelegate(this.OnObjectiveCompleted);

            if (pair.Value.completed)
            {
                MessageManager.Instance.AddMessage(LanguageManager.Instance.GetString("ui.Completed") + "! " + pair.Value.Objective.Name);
                continue;
            }

            switch (pair.Value.Objective.type)
            {
                case ObjectiveType.Collect:
                case ObjectiveType.Deliver:
                case ObjectiveType.Int:
                case ObjectiveType.Kill:
                    // Example: an objective with currentQuantity 2 and quantity 5 shows its name
                    // with "(2/5)".
                    MessageManager.Instance.AddMessage(pair.Value.Objective.Name, "(" + pair.Value.currentQuantity + "/" + pair.Value.Objective.quantity + ")");
                    break;

                case ObjectiveType.Boolean:
                case ObjectiveType.Event:
                    MessageManager.Instance.AddMessage(pair.Value.Objective.Name);
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Runs before the stage switch. Removing with a newly built delegate still detaches the
    /// handlers, because delegate equality compares target and method, so this pairs with the
    /// reattach in OnQuestStageChanged.
    /// </summary>
    private void OnBeforeQuestStageChanged(QuestStatus quest)
    {
        foreach (System.Collections.Generic.KeyValuePair<string, ObjectiveStatus> pair in quest.objectives)
        {
            pair.Value.Updated -= new ObjectiveStatus.ObjectiveDelegate(this.OnObjectiveUpdated);
            pair.Value.Completed -= new ObjectiveStatus.ObjectiveCompletedDelegate(this.OnObjectiveCompleted);
        }
    }

    private void OnQuestStageChanged(QuestStatus quest, System.Collections.Generic.List<RQ_Reward> rewards)
    {
        // The literal stage ID "Completed" marks a finished quest: only the completion message is
        // shown, and no objective handlers are attached again.
        if (quest.currentStageID == "Completed")
        {
            MessageManager.Instance.AddQuestCompletedMessage(quest.Quest.Name);
            return;
        }

        // For any other stage, the objectives the quest now holds are subscribed again and listed
        // exactly as in OnQuestAdded.
        MessageManager.Instance.AddQuestUpdatedMessage(quest.Quest.Name);

        foreach (System.Collections.Generic.KeyValuePair<string, ObjectiveStatus> pair in quest.objectives)
        {
            pair.Value.Updated += new ObjectiveStatus.ObjectiveDelegate(this.OnObjectiveUpdated);
            pair.Value.Completed += new ObjectiveStatus.ObjectiveCompletedDelegate(this.OnObjectiveCompleted);

            if (pair.Value.completed)
            {
                MessageManager.Instance.AddMessage(LanguageManager.Instance.GetString("ui.Completed") + "! " + pair.Value.Objective.Name);
                continue;
            }

            switch (pair.Value.Objective.type)
            {
                case ObjectiveType.Collect:
                case ObjectiveType.Deliver:
                case ObjectiveType.Int:
                case ObjectiveType.Kill:
                    MessageManager.Instance.AddMessage(pair.Value.Objective.Name, "(" + pair.Value.currentQuantity + "/" + pair.Value.Objective.quantity + ")");
                    break;

                case ObjectiveType.Boolean:
                case ObjectiveType.Event:
                    MessageManager.Instance.AddMessage(pair.Value.Objective.Name);
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Only in-progress updates produce a message here; completion is reported by
    /// OnObjectiveCompleted instead.
    /// </summary>
    private void OnObjectiveUpdated(RQ_Objective objective, bool completed, int currentQuantity)
    {
        if (!completed)
        {
            switch (objective.type)
            {
                case ObjectiveType.Collect:
                case ObjectiveType.Deliver:
                case ObjectiveType.Int:
                case ObjectiveType.Kill:
                    MessageManager.Instance.AddMessage(objective.Name, "(" + currentQuantity + "/" + objective.quantity + ")");
                    break;

                case ObjectiveType.Boolean:
                case ObjectiveType.Event:
                    MessageManager.Instance.AddMessage(objective.Name);
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Shows the localized completion text, then "! ", then the objective name.
    /// </summary>
    private void OnObjectiveCompleted(RQ_Objective objective)
    {
        MessageManager.Instance.AddMessage(LanguageManager.Instance.GetString("ui.Completed") + "! " + objective.Name);
    }
}
