/*
 * UI row for one stage in the stage list. Setting Stage shows the stage ID on the label, and
 * Select hands control to the owning QuestViewer.
 */
namespace RiseQuestEditor
{
    using RiseQuest;
    using Newtonsoft.Json.Linq;
    using Newtonsoft.Json;

    using UnityEngine;
    using UnityEngine.UI;

    using TMPro;
    using RiseUtils;

    public class QuestStageViewer : MonoBehaviour
    {
        public TextMeshProUGUI stageLabel;
        public Image image;

        public Color normalColor = Color.white;
        public Color selectedColor = Color.white;

        [HideInInspector]
        public QuestViewer questViewer;
        private QuestStage stage;
        public QuestStage Stage
        {
            get { return stage; }
            // The value must not be null, since its stageID is read at once for the label.
            set { stage = value; stageLabel.text = stage.stageID; }
        }

        /// <summary>
        /// Every row is reset to normalColor before this row gets selectedColor, so it ends up as
        /// the only highlighted row.
        /// </summary>
        public void Select()
        {
            questViewer.SetStagesUnselectedColor();
            questViewer.SelectStage(stage);
            image.color = selectedColor;
        }

        public void SetUnselectedColor()
        {
            image.color = normalColor;
        }
    }
}
