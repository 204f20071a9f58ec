/*
 * Holds a player's progress through one quest: the current stage ID and one ObjectiveStatus per
 * objective of that stage. ChangeStage pays out the leaving stage's rewards, takes completed
 * Collect items, tears down objective tracking and builds statuses for the new stage. On
 * autocomplete stages, each objective's Completed event leads to a check that asks the player to
 * move to autocompleteStageID once every required objective is done. SaveToStream and
 * LoadFromStream write and read the quest ID, the stage ID, the objective count and each objective
 * record, in that order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using RiseUtils;

namespace RiseQuest
{
    public class QuestStatus
    {
        private const byte version = 2;

        public string questID;
        public string currentStageID;

        /// <summary>
        /// Keyed by objectiveID. Holds only the current stage's objectives and is emptied on every
        /// stage change.
        /// </summary>
        public Dictionary<string, ObjectiveStatus> objectives = new Dictionary<string, ObjectiveStatus>();

        //used for efficiency
        private bool autocomplete;
        /// <summary>
        /// The stage ID passed to ChangeQuestStage once every required objective is completed.
        /// </summary>
        private string autocompleteStageID;

        private RQ_Quest quest;
        public RQ_Quest Quest
        {
            get
            {
                return quest;
            }
        }

        /// <summary>
        /// Stage ID that marks the end of a quest. ChangeStage builds no objectives for it, even if
        /// the quest defines such a stage.
        /// </summary>
        private static string l_completed = "Completed";

        private RQ_QuestStage stage;
        public RQ_QuestStage Stage
        {
            get
            {
                return stage;
            }
        }

        /// <summary>
        /// Used only by LoadFromStream, which assigns every field itself.
        /// </summary>
        private QuestStatus() { }

        public QuestStatus(RQ_Quest quest)
        {
            questID = quest.questID;
            this.quest = quest;
            // If the quest has no first stage, the status has no objectives and currentStageID
            // stays null.
            stage = quest.firstStage;
            if (stage != null)
            {
                currentStageID = stage.stageID;
                
                foreach (KeyValuePair<string, RQ_Objective> kp in stage.objectives)
                {
                    ObjectiveStatus os = new ObjectiveStatus(kp.Value);
                    objectives.Add(os.objectiveID, os);
                }

                autocomplete = stage.autocomplete;
                autocompleteStageID = stage.autocompleteStageID;
                if (autocomplete)
                {
                    TrackObjectives();
                }
            }
        }

        /// <summary>
        /// Rewards without an objectiveID are always granted. Rewards tied to an objective are
        /// granted only if that objective is completed. Rewards must be gathered before
        /// ClearObjectives empties the dictionary, and the current stage must be non-null.
        /// </summary>
        public List<RQ_Reward> ChangeStage(string newStageID)
        {
            List<RQ_Reward> rewards = new List<RQ_Reward>();

            //Collect rewards
            for (int i = 0; i < stage.rewards.Length; i++)
            {
                if (string.IsNullOrEmpty(stage.rewards[i].objectiveID))
                {
                    rewards.Add(stage.rewards[i]);
                }
                else
                {
                    ObjectiveStatus os;
                    if (objectives.TryGetValue(stage.rewards[i].objectiveID, out os))
                    {
                        if (os.completed)
                            rewards.Add(stage.rewards[i]);
                    }
                }
            }

            //Remove collect items
            foreach (var item in objectives)
            {
                // Only Collect objectives consume items; Deliver objectives do not. Exactly
                // objective.quantity is removed, even if the player holds more.
                if (item.Value.completed && item.Value.Objective.type == ObjectiveType.Collect)
                {
                    MenuManager.Instance.inventory.RemoveItem(ItemFactory.CreateFromID(item.Value.Objective.itemID), item.Value.Objective.quantity);
                }
            }

            ClearObjectives();

            this.currentStageID = newStageID;

            // TryGetValue sets stage to null when the ID is unknown. In that case, or for the end
            // stage, the new stage has no objectives.
            if (quest.stages.TryGetValue(newStageID, out stage) && newStageID != l_completed)
            {
                foreach (KeyValuePair<string, RQ_Objective> kp in stage.objectives)
                {
                    ObjectiveStatus os = new ObjectiveStatus(kp.Value);
                    objectives.Add(os.objectiveID, os);
                }

                autocomplete = stage.autocomplete;
                autocompleteStageID = stage.autocompleteStageID;
                if (autocomplete)
                {
                    TrackObjectives();
                }
            }

            return rewards;
        }

        /// <summary>
        /// Attaches only the quest-level Completed handler. Each ObjectiveStatus already subscribed
        /// to its game events in its own constructor or load.
        /// </summary>
        private void TrackObjectives()
        {
            if (autocomplete)
            {
                foreach (var item in objectives)
                {
                    item.Value.Completed += OnObjectiveComplete;
                }
            }
        }

        /// <summary>
        /// Detaches and stops each status before clearing, so discarded statuses no longer call
        /// back into this quest or listen to game events.
        /// </summary>
        private void ClearObjectives()
        {
            foreach (var item in objectives)
            {
                item.Value.Completed -= OnObjectiveComplete;
                item.Value.StopTrack();
            }
            objectives.Clear();
        }

        private void OnObjectiveComplete(RQ_Objective objective)
        {
            ChangeStageIfCompleted();
        }

        /// <summary>
        /// Optional objectives are skipped. Example: a stage with one required objective done and
        /// one optional objective pending still advances.
        /// </summary>
        private bool ChangeStageIfCompleted()
        {
            foreach (var item in objectives)
            {
                if (!item.Value.completed && !item.Value.Objective.optional)
                {
                    return false;
                }
            }

            GameManager.Instance.player.ChangeQuestStage(questID, autocompleteStageID);
            return true;
        }

        /// <summary>
        /// Applies the same rule as ChangeStageIfCompleted without changing stage. It returns true
        /// when there are no objectives.
        /// </summary>
        public bool IsAllOjectivesCompleted()
        {
            bool ret = true;
            foreach (var item in objectives)
            {
                if (!item.Value.Objective.optional && !item.Value.completed)
                {
                    ret = false;
                    break;
                }
            }

            return ret;
        }

        public void SaveToStream(BinaryWriter writer)
        {
            writer.Write(version);
            writer.Write(questID);
            writer.Write(currentStageID);
            // The count is written as an int32 before the records, so LoadFromStream knows how
            // many to read.
            writer.Write(objectives.Count);

            foreach (var item in objectives)
            {
                item.Value.SaveToStream(writer);
            }
        }

        public static QuestStatus LoadFromStream(BinaryReader reader)
        {
            byte v = reader.ReadByte();

            QuestStatus qs = new QuestStatus();

            qs.questID = reader.ReadString();
            qs.currentStageID = reader.ReadString();

            // Both the quest and its current stage must resolve for the objective statuses to be
            // rebuilt. Each record is then matched against that stage.
            if (RQ_QuestManager.Instance.TryGetQuest(qs.questID, out qs.quest) && qs.quest.stages.TryGetValue(qs.currentStageID, out qs.stage))
            {
                int objCount = reader.ReadInt32();
                for (int i = 0; i < objCount; i++)
                {
                    ObjectiveStatus os = ObjectiveStatus.LoadFromStream(reader, qs.stage);
                    qs.objectives.Add(os.objectiveID, os);
                }

                qs.autocomplete = qs.stage.autocomplete;
                qs.autocompleteStageID = qs.stage.autocompleteStageID;
                if (qs.stage.autocomplete)
                {
                    qs.TrackObjectives();
                }
            }
            else
            {
                // The literal equals l_completed. Finished quests are expected to miss the stage
                // lookup, so no warning is logged for them.
                if (qs.currentStageID != "Completed")
                    Debug.LogWarning("Wasn't possible to recover quest or quest stage. Quest: " + qs.questID + " Stage: " + qs.currentStageID);

                // The records are still consumed, so the stream stays positioned correctly for
                // whatever follows this quest.
                int objCount = reader.ReadInt32();
                for (int i = 0; i < objCount; i++)
                {
                    ObjectiveStatus.DiscardFromStream(reader);
                }
            }
            

            return qs;
        }
    }
}
