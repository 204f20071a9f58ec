/*
 * Singleton editor panel that shows QuestList's selected quest; its edit handlers write straight
 * back into that quest and into the stage at selectedStageIndex. OnQuestChanged fills the quest
 * fields, rebuilds the stage rows and selects a stage. Selecting goes through
 * QuestStageViewer.Select to SelectStage and OnStageChanged, which rebuilds the variable,
 * objective and reward rows. Rows come from pool properties that reuse or instantiate a row, and
 * are hidden and queued rather than destroyed. Dropdown listeners are detached while values are
 * set in code.
 */
using Newtonsoft.Json.Linq;
using RiseQuest;
using RiseUtils;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RiseQuestEditor
{
    public class QuestViewer : MonoBehaviour
    {
        public TMP_InputField questName;
        public TMP_InputField questID;
        public RiseUtils.Dropdown category;
        public RiseUtils.Dropdown firstStage;
        public TextMeshProUGUI questTitle;

        [HideInInspector]
        public int selectedStageIndex = 0;

        public RectTransform stageContent;
        public TextMeshProUGUI stageTitle;
        public TMP_InputField stageID;
        public TMP_Dropdown descriptionType;
        public TMP_InputField copyStageID;
        public TMP_InputField description;
        public Toggle autocomplete;
        public TMP_InputField completeStage;

        public Transform descriptionContent;
        public Transform variableListContent;
        public Transform rewardListContent;

        public Transform stageListParent;

        public Transform stageListContent;
        public Transform objectiveContent;
        public Transform addStageButton;
        public ObjectiveViewer objectivePrefab;
        public QuestStageViewer stagePrefab;
        public VariableViewer variablePrefab;
        public RewardViewer rewardPrefab;

        public Image categorySideColor;
        public Image categoryTopColor;

        [Header("Field References")]
        public FieldReference questNameRef;
        public FieldReference descriptionRef;


        /// <summary>
        /// Rows now shown for the selected stage. Each paired Queue holds hidden rows that its pool
        /// property hands out again.
        /// </summary>
        private List<ObjectiveViewer> objectives = new List<ObjectiveViewer>();

        private Queue<ObjectiveViewer> objectivePool = new Queue<ObjectiveViewer>();

        private List<QuestStageViewer> stages = new List<QuestStageViewer>();

        private Queue<QuestStageViewer> stagesPool = new Queue<QuestStageViewer>();

        private List<VariableViewer> variables = new List<VariableViewer>();

        private Queue<VariableViewer> variablesPool = new Queue<VariableViewer>();


        private List<RewardViewer> rewards = new List<RewardViewer>();

        private Queue<RewardViewer> rewardsPool = new Queue<RewardViewer>();


        /// <summary>
        /// Runs after Awake has set the singleton. The panel and stage list stay hidden until
        /// OnQuestChanged receives a quest.
        /// </summary>
        private void Start()
        {
            QuestList.Instance.QuestChanged += OnQuestChanged;

            AddEventListeners();

            gameObject.SetActive(false);
            stageListParent.gameObject.SetActive(false);
        }

        /// <summary>
        /// Undoes exactly the subscriptions made in AddEventListeners. The QuestChanged
        /// subscription from Start is left in place.
        /// </summary>
        public void RemoveEventListeners()
        {
            QuestManager.Instance.categoriesPanel.CatChanged -= UpdateCategories;
            RiseUtilsManager.Instance.OnLanguageChanged.RemoveListener(OnLanguageChanged);
            RiseUtilsManager.Instance.OnRefLanguageChanged.RemoveListener(OnLanguageChanged);
            category.onValueChanged.RemoveListener(QuestCategoryChanged);
        }

        public void AddEventListeners()
        {
            QuestManager.Instance.categoriesPanel.CatChanged += UpdateCategories;

            RiseUtilsManager.Instance.OnLanguageChanged.AddListener(OnLanguageChanged);
            RiseUtilsManager.Instance.OnRefLanguageChanged.AddListener(OnLanguageChanged);

            category.onValueChanged.AddListener(QuestCategoryChanged);
        }

        public void UpdateCategories()
        {
            category.SetOptions(QuestManager.Instance.categoriesPanel.categories.ToArray());
        }

        /// <summary>
        /// The options are the QuestStage objects themselves. FirstStageChanged reads the chosen
        /// option's Name, which for a stage is its stageID.
        /// </summary>
        public void UpdateStagesDropdown()
        {
            firstStage.SetOptions(QuestList.Instance.SelectedQuest.stages.ToArray());
        }

        /// <summary>
        /// Only the current editor language's entry changes, and it is added on the first edit.
        /// Other languages keep their text.
        /// </summary>
        public void QuestNameChanged()
        {
            string currentLanguage = RiseUtilsManager.Instance.CurrentLanguage;
            if (QuestList.Instance.SelectedQuest.nameData.ContainsKey(currentLanguage))
            {
                QuestList.Instance.SelectedQuest.nameData[currentLanguage] = questName.text;
            }
            else
            {
                QuestList.Instance.SelectedQuest.nameData.Add(currentLanguage, questName.text);
            }
            questTitle.text = questName.text;
        }

        /// <summary>
        /// UpdateQuestName is passed the new ID text, not the localized name.
        /// </summary>
        public void QuestIDChanged()
        {
            QuestList.Instance.SelectedQuest.questID = questID.text;
            QuestList.Instance.SelectedQuest.UpdateQuestName(questID.text);
        }

        /// <summary>
        /// Maps the dropdown index to its Category, assigns it to the quest and recolors the side
        /// and top bars.
        /// </summary>
        public void QuestCategoryChanged(int index)
        {
            Category selectedCat = category.GetValue(index) as Category;
            QuestList.Instance.SelectedQuest.Category = selectedCat;
            UpdateColors(selectedCat.Color);
        }

        public void FirstStageChanged(int index)
        {
            QuestList.Instance.SelectedQuest.firstStageID = firstStage.GetValue(index).Name;
        }

        /// <summary>
        /// The first-stage dropdown is refreshed so it shows the new ID, and firstStageID follows it.
        /// </summary>
        public void StageIDChanged()
        {
            // Only this stage's ID, the title and the row label change here. firstStageID and any
            // other field holding the old ID keep the old text.
            QuestList.Instance.SelectedQuest.stages[selectedStageIndex].stageID = stageID.text;
            stageTitle.text = stageID.text;
            stages[selectedStageIndex].stageLabel.text = stageID.text;
            UpdateStagesDropdown();
        }

        /// <summary>
        /// The dropdown value is cast straight to the enum, so option 0 must be Unique and option 1
        /// CopyStage. Unique shows the description block and hides the copy-stage field; CopyStage
        /// does the reverse.
        /// </summary>
        public void DescriptionTypeChanged()
        {
            QuestList.Instance.SelectedQuest.stages[selectedStageIndex].descriptionType =
                (QuestStage.DescriptionType)descriptionType.value;

            switch (QuestList.Instance.SelectedQuest.stages[selectedStageIndex].descriptionType)
            {
                case QuestStage.DescriptionType.Unique:
                    copyStageID.gameObject.SetActive(false);
                    descriptionContent.gameObject.SetActive(true);
                    break;
                case QuestStage.DescriptionType.CopyStage:
                    copyStageID.gameObject.SetActive(true);
                    descriptionContent.gameObject.SetActive(false);
                    break;
            }
        }

        public void CopyStageIDChanged()
        {
            QuestList.Instance.SelectedQuest.stages[selectedStageIndex].copyStageID = copyStageID.text;
        }

        /// <summary>
        /// Like the quest name, the text is stored under the current editor language, for the
        /// selected stage only.
        /// </summary>
        public void DescriptionChanged()
        {
            string currentLanguage = RiseUtilsManager.Instance.CurrentLanguage;

            if (QuestList.Instance.SelectedQuest.stages[selectedStageIndex].description.ContainsKey(currentLanguage))
            {
                QuestList.Instance.SelectedQuest.stages[selectedStageIndex].description[currentLanguage] = description.text;
                return;
            }
            QuestList.Instance.SelectedQuest.stages[selectedStageIndex].description.Add(currentLanguage, description.text);
        }

        /// <summary>
        /// The target stage field is shown only while autocomplete is on. Turning it off leaves
        /// autocompleteStageID as it was.
        /// </summary>
        public void AutocompleteChanged()
        {
            QuestList.Instance.SelectedQuest.stages[selectedStageIndex].autocomplete = autocomplete.isOn;
            completeStage.gameObject.SetActive(autocomplete.isOn);
        }

        public void AutocompleteStageChanged()
        {
            QuestList.Instance.SelectedQuest.stages[selectedStageIndex].autocompleteStageID = completeStage.text;
        }

        /// <summary>
        /// The row is taken from the pool, bound to a new objective, and the objective is appended
        /// to the selected stage. Row order and model order therefore stay the same; AddVariable
        /// and AddReward follow the same steps.
        /// </summary>
        public void AddObjective()
        {
            ObjectiveViewer objectiveViewer = ObjectivesPool;
            objectives.Add(objectiveViewer);

            QuestObjective objective = new QuestObjective();
            objectiveViewer.Objective = objective;

            QuestList.Instance.SelectedQuest.stages[selectedStageIndex].objectives.Add(objective);
        }

        public void AddVariable()
        {
            VariableViewer variableViewer = VariablesPool;
            variables.Add(variableViewer);

            QuestVariable variable = new QuestVariable();
            variableViewer.Variable = variable;

            QuestList.Instance.SelectedQuest.stages[selectedStageIndex].variables.Add(variable);
        }

        public void AddReward()
        {
            RewardViewer rewardViewer = RewardsPool;
            rewards.Add(rewardViewer);

            QuestReward reward = new QuestReward();
            rewardViewer.Reward = reward;

            QuestList.Instance.SelectedQuest.stages[selectedStageIndex].rewards.Add(reward);
        }

        /// <summary>
        /// Each new stage is named New Stage, so stages added in a row share that ID until renamed.
        /// Select on the row resets the colors, points selectedStageIndex at the new stage and
        /// fills the stage panel. The dropdown is refreshed last so its options include the new
        /// stage.
        /// </summary>
        public void AddStage()
        {
            QuestStageViewer stageViewer = StagesPool;
            stages.Add(stageViewer);

            QuestStage stage = new QuestStage();
            stage.stageID = "New Stage";

            stageViewer.questViewer = this;
            stageViewer.Stage = stage;
            QuestList.Instance.SelectedQuest.stages.Add(stage);

            stageViewer.Select();

            UpdateStagesDropdown();
        }

        /// <summary>
        /// Removes the model from the selected stage and the row from the shown list, then clears
        /// the row's model. Assigning to VariablesPool calls the row's RemoveListeners, hides it
        /// and queues it for reuse.
        /// </summary>
        public void DeleteVariable(VariableViewer viewer)
        {
            QuestList.Instance.SelectedQuest.stages[selectedStageIndex].variables.Remove(viewer.Variable);
            variables.Remove(viewer);
            viewer.Variable = null;
            VariablesPool = viewer;
        }

        public void DeleteObjective(ObjectiveViewer viewer)
        {
            QuestList.Instance.SelectedQuest.stages[selectedStageIndex].objectives.Remove(viewer.Objective);
            objectives.Remove(viewer);
            viewer.Objective = null;
            ObjectivesPool = viewer;
        }

        public void DeleteReward(RewardViewer viewer)
        {
            QuestList.Instance.SelectedQuest.stages[selectedStageIndex].rewards.Remove(viewer.Reward);
            rewards.Remove(viewer);
            viewer.Reward = null;
            RewardsPool = viewer;
        }

        /// <summary>
        /// The stage is removed only by DoDeleteStage, which is passed as the callback of the YesNo
        /// confirmation popup.
        /// </summary>
        public void DeleteStage()
        {
            Confirmation.Instance.Popup("Delete Stage", "Are you sure you want to delete this Stage?", DoDeleteStage, Confirmation.ButtonType.YesNo);
        }

        /// <summary>
        /// Row and model are removed at the same index, which works because both lists share one
        /// order. The first remaining stage is then selected; with none left, OnStageChanged finds
        /// no stages and hides the stage panel. Example: deleting index 2 of 4 stages leaves 3 and
        /// selects index 0.
        /// </summary>
        private void DoDeleteStage()
        {
            QuestStageViewer stageViewer = stages[selectedStageIndex];
            StagesPool = stageViewer;
            stages.RemoveAt(selectedStageIndex);

            QuestList.Instance.SelectedQuest.stages.RemoveAt(selectedStageIndex);

            selectedStageIndex = 0;
            if (stages.Count > 0)
            {
                stages[selectedStageIndex].Select();
            }
            else
            {
                OnStageChanged(QuestList.Instance.SelectedQuest);
            }

            UpdateStagesDropdown();
        }

        /// <summary>
        /// QuestList.DeleteQuest runs only if the popup calls it back.
        /// </summary>
        public void DeleteQuest()
        {
            Confirmation.Instance.Popup("Delete Quest", "Are you sure you want to delete this Quest?", QuestList.Instance.DeleteQuest, Confirmation.ButtonType.YesNo);
        }

        /// <summary>
        /// Finds the stage by reference in the selected quest's list and refills the stage panel
        /// from that index.
        /// </summary>
        public void SelectStage(QuestStage stage)
        {
            selectedStageIndex = QuestList.Instance.SelectedQuest.stages.IndexOf(stage);

            OnStageChanged(QuestList.Instance.SelectedQuest);
        }

        public void SetStagesUnselectedColor()
        {
            for (int i = 0; i < stages.Count; ++i)
            {
                stages[i].SetUnselectedColor();
            }
        }

        // Update language
        public void OnLanguageChanged()
        {
            OnQuestChanged(QuestList.Instance.SelectedQuest);
        }

        /// <summary>
        /// Fills the whole panel for a quest, or hides and empties it for null. OnLanguageChanged
        /// calls this with the same quest, so the current and reference language texts are
        /// refreshed.
        /// </summary>
        public void OnQuestChanged(Quest quest)
        {
            if (quest != null)
            {
                gameObject.SetActive(true);

                stageListParent.gameObject.SetActive(true);
                // The panel is made active first, because Unity cannot start a coroutine on an
                // inactive object. The stage list's size fitter is turned off while rows are
                // rebuilt and turned back on by the coroutine.
                var fitter = stageListContent.GetComponent<ContentSizeFitter>();
                fitter.enabled = false;
                StartCoroutine(ReenableContenteFitter(fitter));

                string currentLanguage = RiseUtilsManager.Instance.CurrentLanguage;
                string refLanguage = RiseUtilsManager.Instance.ReferenceLanguage;
                // A missing translation shows as empty text instead of throwing. questNameRef
                // shows the name in the reference language.
                questName.text = quest.nameData.ContainsKey(currentLanguage) ? quest.nameData[currentLanguage] : "";
                questNameRef.SetText(quest.nameData.ContainsKey(refLanguage) ? quest.nameData[refLanguage] : "");
                questTitle.text = questName.text;
                questID.text = quest.questID;

                // Listeners are removed before the category is set in code, so
                // QuestCategoryChanged does not fire for it. RemoveAllListeners also drops any
                // other listener, and only QuestCategoryChanged is added back.
                category.onValueChanged.RemoveAllListeners();
                // quest.Category is tested through its bool conversion. A quest without a category
                // is given the first available one, so showing it changes the model; with no
                // categories at all it stays unset.
                if (quest.Category)
                {
                    category.SelectByName(quest.Category.Name);
                }
                else if (QuestManager.Instance.categoriesPanel.categories.Count > 0)
                {
                    quest.Category = QuestManager.Instance.categoriesPanel.categories[0];
                    category.SelectByName(quest.Category.Name);
                }

                // The colors follow the dropdown's selected value, not quest.Category directly.
                if (category.GetSelectedValue() != null)
                {
                    UpdateColors((category.GetSelectedValue() as Category).Color);
                }

                category.onValueChanged.AddListener(QuestCategoryChanged);

                // Clear stages
                for (int i = stages.Count - 1; i >= 0; --i)
                {
                    // Every row is handed back to the pool and hidden, and the fill loop below
                    // reuses them in queue order.
                    StagesPool = stages[i];
                }
                stages.Clear();

                // Fill stages
                for (int i = 0; i < quest.stages.Count; ++i)
                {
                    QuestStageViewer newStage = StagesPool;
                    stages.Add(newStage);
                    newStage.questViewer = this;
                    newStage.Stage = quest.stages[i];
                    newStage.stageLabel.text = newStage.Stage.stageID;
                }

                // FirstStageChanged is detached while the options and selection are set, so
                // filling the dropdown does not write firstStageID.
                firstStage.onValueChanged.RemoveAllListeners();
                UpdateStagesDropdown();
                // If firstStageID matches an option, its row is selected, which loads that stage;
                // with duplicate IDs every match is selected in turn and the last one wins.
                // Otherwise the first stage becomes the quest's first stage, and with no stages
                // the stage panel is hidden.
                if (firstStage.SelectByName(quest.firstStageID))
                {

                    for (int i = 0; i < stages.Count; ++i)
                    {
                        if (stages[i].Stage.stageID == quest.firstStageID)
                        {
                            stages[i].Select();
                        }
                    }
                }
                else
                {
                    if (stages.Count > 0)
                    {
                        quest.firstStageID = stages[0].Stage.stageID;
                        stages[0].Select();
                    }
                    else
                    {
                        OnStageChanged(quest);
                    }
                }
                firstStage.onValueChanged.AddListener(FirstStageChanged);
            }

            //Disable sreen if there is no quest selected
            else
            {
                // Rows of all four kinds go back to their pools; the quest models are not changed.
                gameObject.SetActive(false);
                stageListParent.gameObject.SetActive(false);

                category.onValueChanged.RemoveAllListeners();

                // Clear stages
                for (int i = stages.Count - 1; i >= 0; --i)
                {
                    StagesPool = stages[i];
                }
                stages.Clear();

                // Clear variables
                for (int i = variables.Count - 1; i >= 0; --i)
                {
                    VariablesPool = variables[i];
                }
                variables.Clear();

                // Clear objectives
                for (int i = objectives.Count - 1; i >= 0; --i)
                {
                    ObjectivesPool = objectives[i];
                }
                objectives.Clear();

                // Clear rewards
                for (int i = rewards.Count - 1; i >= 0; --i)
                {
                    RewardsPool = rewards[i];
                }
                rewards.Clear();
            }
        }

        /// <summary>
        /// yield return null resumes on the next frame, so the fitter is off for one frame.
        /// </summary>
        IEnumerator ReenableContenteFitter(ContentSizeFitter fitter)
        {
            yield return null;
            fitter.enabled = true;
        }

        /// <summary>
        /// Shows the stage at selectedStageIndex, or hides the stage panel when the quest has no
        /// stages or the index is past the end. Each row list is emptied into its pool and refilled
        /// in the stage's own order.
        /// </summary>
        public void OnStageChanged(Quest quest)
        {
            string currentLanguage = RiseUtilsManager.Instance.CurrentLanguage;
            string refLanguage = RiseUtilsManager.Instance.ReferenceLanguage;
            if (quest.stages.Count > 0 && selectedStageIndex < quest.stages.Count)
            {
                stageContent.gameObject.SetActive(true);

                stageID.text = quest.stages[selectedStageIndex].stageID ?? "";
                stageTitle.text = stageID.text ?? "";

                descriptionType.value = (int)quest.stages[selectedStageIndex].descriptionType;
                copyStageID.text = quest.stages[selectedStageIndex].copyStageID ?? "";
                // Languages with no description show as empty text. descriptionRef gets the
                // reference language text the same way.
                description.text = quest.stages[selectedStageIndex].description.ContainsKey(currentLanguage) ? quest.stages[selectedStageIndex].description[currentLanguage] : "";
                descriptionRef.SetText(quest.stages[selectedStageIndex].description.ContainsKey(refLanguage) ? quest.stages[selectedStageIndex].description[refLanguage] : "");

                switch (quest.stages[selectedStageIndex].descriptionType)
                {
                    case QuestStage.DescriptionType.Unique:
                        copyStageID.gameObject.SetActive(false);
                        description.gameObject.SetActive(true);
                        break;
                    case QuestStage.DescriptionType.CopyStage:
                        copyStageID.gameObject.SetActive(true);
                        description.gameObject.SetActive(false);
                        break;
                }

                // The target stage field is shown only while autocomplete is on, the same rule
                // AutocompleteChanged applies.
                autocomplete.isOn = quest.stages[selectedStageIndex].autocomplete;
                completeStage.gameObject.SetActive(quest.stages[selectedStageIndex].autocomplete);
                completeStage.text = quest.stages[selectedStageIndex].autocompleteStageID ?? "";

                // Clear variables
                for (int i = variables.Count - 1; i >= 0; --i)
                {
                    // Rows are queued from the end backwards, and Clear then empties the list, so
                    // the loop direction only sets which row is reused first.
                    VariablesPool = variables[i];
                }
                variables.Clear();

                // Fill Variables
                for (int i = 0; i < quest.stages[selectedStageIndex].variables.Count; i++)
                {
                    VariableViewer variable = VariablesPool;
                    variables.Add(variable);
                    // The row is given the stage's own model object, not a copy.
                    variable.Variable = quest.stages[selectedStageIndex].variables[i];
                }

                // Clear objectives
                for (int i = objectives.Count - 1; i >= 0; --i)
                {
                    ObjectivesPool = objectives[i];
                }
                objectives.Clear();

                // Fill objectives
                for (int i = 0; i < quest.stages[selectedStageIndex].objectives.Count; i++)
                {
                    ObjectiveViewer objective = ObjectivesPool;
                    objectives.Add(objective);
                    objective.Objective = quest.stages[selectedStageIndex].objectives[i];
                }

                // Clear Rewards
                for (int i = rewards.Count - 1; i >= 0; --i)
                {
                    RewardsPool = rewards[i];
                }
                rewards.Clear();

                // Fill Rewards
                for (int i = 0; i < quest.stages[selectedStageIndex].rewards.Count; i++)
                {
                    RewardViewer reward = RewardsPool;
                    rewards.Add(reward);
                    reward.Reward = quest.stages[selectedStageIndex].rewards[i];
                }
            }
            // Hide the stage panel if no stage can be shown
            else
            {
                stageContent.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// The bars change only while at least one category exists; with none they keep their
        /// previous color.
        /// </summary>
        private void UpdateColors(Color color)
        {
            if (QuestManager.Instance.categoriesPanel.categories.Count > 0)
            {
                categorySideColor.color = color;
                categoryTopColor.color = color;
            }
        }

        /// <summary>
        /// The getter reuses the oldest queued row or instantiates one under objectiveContent, then
        /// moves it to the end of its parent and shows it, so rows appear in fill order. The setter
        /// only hides and queues the row, so callers remove it from objectives themselves.
        /// </summary>
        public ObjectiveViewer ObjectivesPool
        {
            get
            {
                ObjectiveViewer objective;
                if (objectivePool.Count > 0)
                    objective = objectivePool.Dequeue();
                else
                    objective = Instantiate(objectivePrefab, objectiveContent);

                objective.transform.SetAsLastSibling();
                objective.gameObject.SetActive(true);

                return objective;
            }
            set
            {
                value.gameObject.SetActive(false);
                objectivePool.Enqueue(value);
            }
        }

        /// <summary>
        /// Same pattern as ObjectivesPool, but the add-stage button is moved after the placed row
        /// so the button stays at the end of the stage list.
        /// </summary>
        public QuestStageViewer StagesPool
        {
            get
            {
                QuestStageViewer stage;
                if (stagesPool.Count > 0)
                    stage = stagesPool.Dequeue();
                else
                    stage = Instantiate(stagePrefab, stageListContent);

                stage.transform.SetAsLastSibling();
                addStageButton.SetAsLastSibling();
                stage.gameObject.SetActive(true);

                return stage;
            }
            set
            {
                value.gameObject.SetActive(false);
                stagesPool.Enqueue(value);
            }
        }

        public VariableViewer VariablesPool
        {
            get
            {
                VariableViewer variable;
                if (variablesPool.Count > 0)
                    variable = variablesPool.Dequeue();
                else
                    variable = Instantiate(variablePrefab, variableListContent);

                variable.transform.SetAsLastSibling();
                variable.gameObject.SetActive(true);

                return variable;
            }
            // Of the four pools, only this setter calls RemoveListeners on a row before hiding it.
            set
            {
                value.RemoveListeners();
                value.gameObject.SetActive(false);
                variablesPool.Enqueue(value);
            }
        }

        public RewardViewer RewardsPool
        {
            get
            {
                RewardViewer reward;
                if (rewardsPool.Count > 0)
                    reward = rewardsPool.Dequeue();
                else
                    reward = Instantiate(rewardPrefab, rewardListContent);

                reward.transform.SetAsLastSibling();
                reward.gameObject.SetActive(true);

                return reward;
            }
            set
            {
                value.gameObject.SetActive(false);
                rewardsPool.Enqueue(value);
            }
        }

        private static QuestViewer instance;
        public static QuestViewer Instance { get { return instance; } }
        /// <summary>
        /// Keeps the first QuestViewer as Instance. Any later one destroys its own GameObject and
        /// returns without replacing it.
        /// </summary>
        private void Awake()
        {
            if (instance != null)
            {
                Destroy(gameObject);
                return;
            }
            instance = this;
        }
    }
}
