/*
 * Edits one Condition through a row of UI widgets. The Condition setter fills the type, name,
 * value, bool and operator widgets from the object. The Change* handlers write widget edits back
 * into it and call conditionInspector.Save(). ChangeType chooses which widgets are visible for a
 * condition type and, outside initialization, resets the condition's type, value and operator to
 * that type's defaults. The initializing flag is raised only while the setter runs, so ChangeValue
 * ignores widget callbacks and ChangeType neither resets the model nor saves during that time.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MapEditor
{
    public class ConditionViewer : MonoBehaviour, IDrawer
    {
        /// <summary>
        /// Pop-up option panels opened and closed by the Toggle* methods.
        /// </summary>
        public RectTransform typeOptions;
        public RectTransform operatorOptions;
        public RectTransform boolOptions;
        public TextMeshProUGUI typeField;
        public TMP_InputField nameField;
        public TextMeshProUGUI operatorField;
        public TMP_InputField valueField;
        public TextMeshProUGUI boolField;
        public TextMeshProUGUI valueLabel;
        public RectTransform operatorContainer;
        public RectTransform boolContainer;
        /// <summary>
        /// Operator choices that only the numeric types (Int, Float, HasItem) show;
        /// SetNumberOperators switches all of them together.
        /// </summary>
        public List<RectTransform> numberOperators;

        /// <summary>
        /// Owner of this row, set from code; every edit handler calls its Save, so it must be
        /// assigned before the user can edit anything.
        /// </summary>
        [HideInInspector]
        public ConditionInspector conditionInspector;

        /// <summary>
        /// True only while the Condition setter is running.
        /// </summary>
        private bool initializing;
        private Condition condition;
        public Condition Condition
        {
            get => condition;
            // initializing is raised before ChangeType runs, so ChangeType only lays out the
            // widgets and keeps the stored type, value and operator.
            set
            {
                initializing = true;
                condition = value;
                // ChangeType matches the string "QuestObjective", which is not the enum member's
                // name, so that one type is translated here; every other type passes its enum
                // name.
                ChangeType(condition.type == Condition.ConditionType.QuestOjective ? "QuestObjective" : condition.type.ToString());
                nameField.text = condition.name ?? "";
                // ChangeType has just filled valueField with a default ("" or "0"), so this step
                // must come after it to show the stored value instead; HasQuest,
                // QuestAllObjectives and HasTechnology have no case and keep their hidden value
                // field untouched.
                switch (condition.type)
                {
                    case Condition.ConditionType.String:
                    case Condition.ConditionType.Int:
                    case Condition.ConditionType.Float:
                    case Condition.ConditionType.HasItem:
                    case Condition.ConditionType.QuestStage:
                    case Condition.ConditionType.QuestOjective:
                        // A stored 5 for an Int shows as "5"; a null value shows as an empty
                        // field.
                        valueField.text = condition.value1 != null? condition.value1.ToString() : "";
                        break;
                    case Condition.ConditionType.Bool:
                    case Condition.ConditionType.Time:
                        // value1 must hold a boxed bool for these types; unboxing null or any
                        // other type throws. For Time this is the only place the bool label is
                        // written.
                        boolField.text = (bool) condition.value1 ? "True" : "False";
                        break;
                }

                // Mirrors the symbol mapping in ChangeOperator. Bool and Time still get a symbol
                // here even though ChangeType hides their operator container.
                switch (condition.operatorType)
                {
                    case Condition.OperatorType.Equals:
                        operatorField.text = "=";
                        break;
                    case Condition.OperatorType.NotEquals:
                        operatorField.text = "!=";
                        break;
                    case Condition.OperatorType.GreaterThan:
                        operatorField.text = ">";
                        break;
                    case Condition.OperatorType.LessThan:
                        operatorField.text = "<";
                        break;
                    case Condition.OperatorType.GreaterOrEqual:
                        operatorField.text = ">=";
                        break;
                    case Condition.OperatorType.LessOrEqual:
                        operatorField.text = "<=";
                        break;
                }
                initializing = false;
            }
        }

        /// <summary>
        /// Closing resets anchoredPosition to zero, so each opening measures from the default spot.
        /// On opening, when the gap between Screen.height and the panel's screen y is smaller than
        /// its height, the panel is shifted up by its height plus 24. Example: screen 1080, y 900,
        /// height 300 gives a gap of 180, which is less than 300, so anchoredPosition becomes (0,
        /// 324).
        /// </summary>
        public void ToggleTypeOptions()
        {
            if (typeOptions.gameObject.activeInHierarchy)
            {
                typeOptions.gameObject.SetActive(false);
                typeOptions.anchoredPosition = Vector2.zero;
            }
            else
            {
                Rect rect = Utils.RectTransformToScreenSpace(typeOptions);
                if (Screen.height - rect.position.y < typeOptions.sizeDelta.y)
                {
                    typeOptions.anchoredPosition = new Vector2(0, typeOptions.sizeDelta.y + 24f);
                }
                typeOptions.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Same open and close logic as ToggleTypeOptions, applied to the operator panel.
        /// </summary>
        public void ToggleOperatorOptions()
        {
            if (operatorOptions.gameObject.activeInHierarchy)
            {
                operatorOptions.gameObject.SetActive(false);
                operatorOptions.anchoredPosition = Vector2.zero;
            }
            else
            {
                Rect rect = Utils.RectTransformToScreenSpace(operatorOptions);
                if (Screen.height - rect.position.y < operatorOptions.sizeDelta.y)
                {
                    operatorOptions.anchoredPosition = new Vector2(0, operatorOptions.sizeDelta.y + 24f);
                }
                operatorOptions.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Same open and close logic as ToggleTypeOptions, applied to the bool panel.
        /// </summary>
        public void ToggleBoolOptions()
        {
            if (boolOptions.gameObject.activeInHierarchy)
            {
                boolOptions.gameObject.SetActive(false);
                boolOptions.anchoredPosition = Vector2.zero;
            }
            else
            {
                Rect rect = Utils.RectTransformToScreenSpace(boolOptions);
                if (Screen.height - rect.position.y < boolOptions.sizeDelta.y)
                {
                    boolOptions.anchoredPosition = new Vector2(0, boolOptions.sizeDelta.y + 24f);
                }
                boolOptions.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Unlike ChangeValue, this handler does not check initializing; it stores the name and
        /// saves every time it is called.
        /// </summary>
        public void ChangeName(string name)
        {
            condition.name = name;
            conditionInspector.Save();
        }

        /// <summary>
        /// Converts the field text into the stored form for the current type and is ignored while
        /// the setter is running. For Int and HasItem, "42" becomes a boxed int 42; for Float, an
        /// empty string becomes 0f. int.Parse and float.Parse throw on text that is not a number,
        /// and the field's contentType set in ChangeType limits what can be typed.
        /// </summary>
        public void ChangeValue(string value)
        {
            if (initializing) return;
            switch (condition.type)
            {
                case Condition.ConditionType.String:
                case Condition.ConditionType.QuestStage:
                case Condition.ConditionType.QuestOjective:
                    condition.value1 = value;
                    break;
                case Condition.ConditionType.Int:
                case Condition.ConditionType.HasItem:
                    condition.value1 = string.IsNullOrEmpty(value) ? 0 : int.Parse(value);
                    break;
                case Condition.ConditionType.Float:
                    condition.value1 = string.IsNullOrEmpty(value) ? 0f : float.Parse(value);
                    break;
                // Only the exact text "True" stores true; any other text stores false. The bool
                // label is rewritten so it matches what was stored.
                case Condition.ConditionType.Bool:
                case Condition.ConditionType.Time:
                    switch (value)
                    {
                        case "True":
                            condition.value1 = true;
                            boolField.text = "True";
                            break;
                        case "False":
                        default:
                            condition.value1 = false;
                            boolField.text = "False";
                            break;
                    }
                    break;
            }
            
            conditionInspector.Save();
        }

        /// <summary>
        /// Each case first resets the model to the type's defaults, skipping this during
        /// initialization, and then always lays out the widgets. A name with no case only changes
        /// the type label. Save runs only outside initialization.
        /// </summary>
        public void ChangeType(string typeName)
        {
            typeField.text = typeName;
            switch (typeName)
            {
                case "String":
                    if (!initializing)
                    {
                        condition.type = Condition.ConditionType.String;
                        condition.value1 = "";
                        condition.operatorType = Condition.OperatorType.Equals;
                    }
                    operatorContainer.gameObject.SetActive(true);
                    SetNumberOperators(false);
                    operatorField.text = "=";
                    valueField.gameObject.SetActive(true);
                    valueLabel.text = "Value";
                    valueField.text = "";
                    valueField.contentType = TMP_InputField.ContentType.Standard;
                    boolContainer.gameObject.SetActive(false);
                    break;
                // Int, Float and HasItem are the only cases that show the numeric operators; the
                // others hide them through SetNumberOperators(false).
                case "Int":
                    if (!initializing)
                    {
                        condition.type = Condition.ConditionType.Int;
                        condition.value1 = 0;
                        condition.operatorType = Condition.OperatorType.Equals;
                    }
                    operatorContainer.gameObject.SetActive(true);
                    SetNumberOperators(true);
                    operatorField.text = "=";
                    valueField.gameObject.SetActive(true);
                    valueLabel.text = "Value";
                    valueField.text = "0";
                    valueField.contentType = TMP_InputField.ContentType.IntegerNumber;
                    boolContainer.gameObject.SetActive(false);
                    break;
                case "Float":
                    if (!initializing)
                    {
                        condition.type = Condition.ConditionType.Float;
                        condition.value1 = 0f;
                        condition.operatorType = Condition.OperatorType.Equals;
                    }
                    operatorContainer.gameObject.SetActive(true);
                    SetNumberOperators(true);
                    operatorField.text = "=";
                    valueField.gameObject.SetActive(true);
                    valueLabel.text = "Value";
                    valueField.text = "0";
                    valueField.contentType = TMP_InputField.ContentType.DecimalNumber;
                    boolContainer.gameObject.SetActive(false);
                    break;
                // Bool hides the operator container and does not reset operatorType, so the
                // previous operator stays stored.
                case "Bool":
                    if (!initializing)
                    {
                        condition.type = Condition.ConditionType.Bool;
                        condition.value1 = true;
                    }
                    boolField.text = "True";
                    valueLabel.text = "Value";
                    operatorContainer.gameObject.SetActive(false);
                    valueField.gameObject.SetActive(false);
                    boolContainer.gameObject.SetActive(true);
                    break;
                // Like Bool, except that boolField's text is not written here.
                case "Time":
                    if (!initializing)
                    {
                        condition.type = Condition.ConditionType.Time;
                        condition.value1 = true;
                    }
                    valueLabel.text = "Value";
                    operatorContainer.gameObject.SetActive(false);
                    valueField.gameObject.SetActive(false);
                    boolContainer.gameObject.SetActive(true);
                    break;
                // HasItem starts at quantity 0 with operator ">=", matching the label text set
                // below.
                case "HasItem":
                    if (!initializing)
                    {
                        condition.type = Condition.ConditionType.HasItem;
                        condition.value1 = 0;
                        condition.operatorType = Condition.OperatorType.GreaterOrEqual;
                    }
                    operatorContainer.gameObject.SetActive(true);
                    SetNumberOperators(true);
                    operatorField.text = ">=";
                    valueField.gameObject.SetActive(true);
                    valueLabel.text = "Quantity";
                    valueField.text = "0";
                    valueField.contentType = TMP_InputField.ContentType.IntegerNumber;
                    boolContainer.gameObject.SetActive(false);
                    break;
                // HasQuest hides the value field and leaves value1 as it was; only the operator is
                // reset.
                case "HasQuest":
                    if (!initializing)
                    {
                        condition.type = Condition.ConditionType.HasQuest;
                        condition.operatorType = Condition.OperatorType.Equals;
                    }
                    operatorContainer.gameObject.SetActive(true);
                    SetNumberOperators(false);
                    operatorField.text = "=";
                    valueField.gameObject.SetActive(false);
                    valueLabel.text = "Has";
                    boolContainer.gameObject.SetActive(false);
                    break;
                case "QuestStage":
                    if (!initializing)
                    {
                        condition.type = Condition.ConditionType.QuestStage;
                        condition.value1 = "";
                        condition.operatorType = Condition.OperatorType.Equals;
                    }
                    operatorContainer.gameObject.SetActive(true);
                    SetNumberOperators(false);
                    operatorField.text = "=";
                    valueField.gameObject.SetActive(true);
                    valueLabel.text = "Stage";
                    valueField.text = "";
                    valueField.contentType = TMP_InputField.ContentType.Standard;
                    boolContainer.gameObject.SetActive(false);
                    break;
                case "QuestObjective":
                    if (!initializing)
                    {
                        condition.type = Condition.ConditionType.QuestOjective;
                        condition.value1 = "";
                        condition.operatorType = Condition.OperatorType.Equals;
                    }
                    operatorContainer.gameObject.SetActive(true);
                    SetNumberOperators(false);
                    operatorField.text = "=";
                    valueField.gameObject.SetActive(true);
                    valueLabel.text = "Objective";
                    valueField.text = "";
                    valueField.contentType = TMP_InputField.ContentType.Standard;
                    boolContainer.gameObject.SetActive(false);
                    break;
                // Same layout as HasQuest, with the label "Completed".
                case "QuestAllObjectives":
                    if (!initializing)
                    {
                        condition.type = Condition.ConditionType.QuestAllObjectives;
                        condition.operatorType = Condition.OperatorType.Equals;
                    }
                    operatorContainer.gameObject.SetActive(true);
                    SetNumberOperators(false);
                    operatorField.text = "=";
                    valueField.gameObject.SetActive(false);
                    valueLabel.text = "Completed";
                    boolContainer.gameObject.SetActive(false);
                    break;
                // Same layout as HasQuest.
                case "HasTechnology":
                    if (!initializing)
                    {
                        condition.type = Condition.ConditionType.HasTechnology;
                        condition.operatorType = Condition.OperatorType.Equals;
                    }
                    operatorContainer.gameObject.SetActive(true);
                    SetNumberOperators(false);
                    operatorField.text = "=";
                    valueField.gameObject.SetActive(false);
                    valueLabel.text = "Has";
                    boolContainer.gameObject.SetActive(false);
                    break;
            }

            if (!initializing)
            {
                conditionInspector.Save();
            }
        }

        /// <summary>
        /// Maps a symbol to the operator enum and saves. A symbol with no case still changes the
        /// label but leaves operatorType unchanged; initializing is not checked.
        /// </summary>
        public void ChangeOperator(string operatorName)
        {
            operatorField.text = operatorName;
            switch (operatorName)
            {
                case "=":
                    condition.operatorType = Condition.OperatorType.Equals;
                    break;
                case "!=":
                    condition.operatorType = Condition.OperatorType.NotEquals;
                    break;
                case ">":
                    condition.operatorType = Condition.OperatorType.GreaterThan;
                    break;
                case "<":
                    condition.operatorType = Condition.OperatorType.LessThan;
                    break;
                case ">=":
                    condition.operatorType = Condition.OperatorType.GreaterOrEqual;
                    break;
                case "<=":
                    condition.operatorType = Condition.OperatorType.LessOrEqual;
                    break;
            }
            
            conditionInspector.Save();
        }

        /// <summary>
        /// Returns this row to the pool through Clear and then asks the owning inspector to save.
        /// </summary>
        public void Delete()
        {
            Clear();
            conditionInspector.Save();
        }

        /// <summary>
        /// Stops at sibling index 1, so the child at index 0 always stays first. Example: index 3
        /// moves to 2, while index 1 stays where it is.
        /// </summary>
        public void GoUp() {
            int index = transform.GetSiblingIndex();
            if (index == 1) return;
			transform.SetSiblingIndex(index - 1);
        }

        /// <summary>
        /// Stops when the row is already the parent's last child.
        /// </summary>
        public void GoDown() {
            int index = transform.GetSiblingIndex();
            if (index == transform.parent.childCount - 1) return;
			transform.SetSiblingIndex(index + 1);
        }

        /// <summary>
        /// Hands this drawer back to the Inspector's pool rather than destroying it.
        /// </summary>
        public void Clear()
        {
            Inspector.Instance.ToPool(this);
        }

        public string FieldName => "Condition";

        /// <summary>
        /// Shows or hides every entry in numberOperators together.
        /// </summary>
        public void SetNumberOperators(bool value) {
            foreach (RectTransform numberOperator in numberOperators) numberOperator.gameObject.SetActive(value);
        }
    }
}
