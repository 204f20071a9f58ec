/*
 * Binds one QuestReward to its UI row. Setting Reward copies the reward's fields into the
 * controls, and each On...Changed handler copies one control back into the reward. The handlers
 * need Reward to have been set to a non-null value first.
 */
using RiseUtils;
using TMPro;
using UnityEngine;

namespace RiseQuestEditor {
    public class RewardViewer : MonoBehaviour {
        public TMP_Dropdown rewardType;
        public TMP_InputField rewardName;
        public TMP_InputField quantity;
        public SelectItemCaller itemCaller;
        public TMP_InputField objectiveID;
        private QuestReward reward;

        public QuestReward Reward {
            get => reward;
            set {
                reward = value;
                // A null reward is stored but leaves the controls unchanged. The int cast needs
                // the dropdown options to be in RewardType order.
                if (reward != null) {
                    rewardType.value = (int)reward.type;
                    quantity.text = reward.quantity.ToString();
                    rewardName.text = reward.name ?? "";
                    itemCaller.Select(reward.item);
                    objectiveID.text = reward.objectiveID ?? "";
                    EvaluateType();
                }
            }
        }

        public void OnTypeChanged() {
            reward.type = (RiseQuest.RewardType)rewardType.value;
            EvaluateType();
        }

        public void OnQuantityChanged() {
            // quantity.text is read with int.Parse, so the field must hold a whole number when
            // this runs.
            reward.quantity = int.Parse(quantity.text);
        }

        public void OnItemChanged() {
            reward.item = itemCaller.Item;
        }

        public void OnNameChanged() {
            reward.name = rewardName.text;
        }

        public void OnObjectiveIdChanged() {
            reward.objectiveID = objectiveID.text;
        }

        /// <summary>
        /// Item rewards show the item selector and hide the name field, and Int rewards do the
        /// reverse. Any other type leaves visibility as it was.
        /// </summary>
        void EvaluateType() {
            switch(reward.type) {
                case RiseQuest.RewardType.Item:
                    rewardName.gameObject.SetActive(false);
                    itemCaller.gameObject.SetActive(true);
                    break;
                case RiseQuest.RewardType.Int:
                    rewardName.gameObject.SetActive(true);
                    itemCaller.gameObject.SetActive(false);
                    break;
            }
        }

        public void Delete() {
            // Deletion goes through a Yes/No confirmation. DoDelete is passed as its callback and
            // leaves the removal to QuestViewer.
            Confirmation.Instance.Popup("Delete Reward", "Are you sure you want to delete this reward?", DoDelete, Confirmation.ButtonType.YesNo);
        }

        void DoDelete() {
            QuestViewer.Instance.DeleteReward(this);
        }
    }
}
