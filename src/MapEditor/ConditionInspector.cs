/*
 * Foldable inspector section for a ConditionGroup. SetCondition adds one pooled ConditionViewer
 * per condition under conditionsContent. Save rebuilds the group's conditions array from those
 * viewers one frame later, then calls the save callback. AddCondition adds an empty viewer and
 * saves at once, and ToogleContent shows or hides the section and turns the arrow.
 */
using RiseUtils;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MapEditor
{
    public class ConditionInspector : MonoBehaviour, IDrawer
    {
        public RectTransform content, conditionsContent;
        public TextMeshProUGUI title;
        public RectTransform foldArrow;

        System.Action saveAction;

        ConditionGroup condition;

        public void SetCondition(string name, ConditionGroup condition, System.Action saveAction)
        {
            this.condition = condition;
            this.saveAction = saveAction;

            title.text = name;

            for (int i = 0; i < condition.conditions.Length; i++)
            {
                var cond = Inspector.Instance.GetDrawer<ConditionViewer>(conditionsContent);
                cond.conditionInspector = this;
                cond.Condition = condition.conditions[i];
            }
        }

        public void Save()
        {
            StartCoroutine(DoSave());
        }

        public IEnumerator DoSave()
        {
            // Reading the children one frame later includes changes made to conditionsContent
            // later in the same frame.
            yield return null;

            int count = conditionsContent.childCount;
            // Child 0 is skipped, so 4 children give 3 conditions, read from children 1 to 3.
            condition.conditions = new Condition[count - 1];

            for (int i = 1; i < count; i++)
            {
                var cond = conditionsContent.GetChild(i).GetComponent<ConditionViewer>();

                condition.conditions[i - 1] = cond.Condition;
            }

            if (saveAction != null)
            {
                saveAction();
            }
        }

        public void AddCondition()
        {
            var condV = Inspector.Instance.GetDrawer<ConditionViewer>(conditionsContent);
            
            condV.conditionInspector = this;

            // The new viewer's condition goes into the array on this save.
            Save();
        }

        public void Clear()
        {
            Inspector.Instance.ToPool(this);
        }

        public string FieldName
        {
            get
            {
                return "Condition";
            }
        }

        public void ToogleContent()
        {
            content.gameObject.SetActive(!content.gameObject.activeInHierarchy);

            // The arrow is turned 180 degrees while the content is open and reset to 0 when
            // closed.
            if (content.gameObject.activeInHierarchy)
            {
                foldArrow.eulerAngles = new Vector3(0, 0, 180);
            }
            else
            {
                foldArrow.eulerAngles = Vector3.zero;
            }
        }
    }
}
