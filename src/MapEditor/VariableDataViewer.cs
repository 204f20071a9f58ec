/*
 * One editable row for a single entry in a VariablesInspector's variables list. The row finds its
 * entry by its sibling position, reads the entry, changes it and assigns it back into the list at
 * the same index. The value is shown in a text field or a toggle depending on the entry's type,
 * and changing the type resets the value to that type's default. The editing flag mutes the change
 * handlers while the row fills its own controls, because setting TMP and Unity UI values raises
 * their change events.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MapEditor
{
    public class VariableDataViewer : MonoBehaviour, IDrawer
    {
        public TMP_InputField nameField;
        public TMP_InputField valueField;
        public TMP_Dropdown typeField;
        public Toggle toggle;

        VariablesInspector variablesInspector;
        /// <summary>
        /// True while code is filling the controls. During that time the handlers return without
        /// touching the list.
        /// </summary>
        bool editing;

        /// <summary>
        /// Here, index is the entry's position at creation time. Later handlers recompute it from
        /// the sibling index instead.
        /// </summary>
        public void Init(VariablesInspector variablesInspector, int index)
        {
            editing = true;

            this.variablesInspector = variablesInspector;
            VariableData variableData = variablesInspector.variables[index];

            AdjustFieldsByType(variableData.type);

            nameField.text = variableData.name;
            if (variableData.type == VariableData.VarType.Bool)
            {
                toggle.isOn = variableData.value != null ? (bool)variableData.value : false;
            }
            else
            {
                valueField.text = variableData.value != null ? variableData.value.ToString() : "";
            }

            // The type is set last and inside the editing guard. Otherwise the dropdown event
            // would run OnChangeType and reset the loaded value to its type default.
            typeField.value = (int)variableData.type;

            editing = false;
        }

        /// <summary>
        /// Bool uses only the toggle. String, Float and Time use a standard text field, and Int
        /// uses an integer-only one.
        /// </summary>
        void AdjustFieldsByType(VariableData.VarType type)
        {
            switch (type)
            {
                case VariableData.VarType.String:
                    valueField.gameObject.SetActive(true);
                    toggle.gameObject.SetActive(false);

                    valueField.contentType = TMP_InputField.ContentType.Standard;
                    break;

                case VariableData.VarType.Bool:
                    valueField.gameObject.SetActive(false);
                    toggle.gameObject.SetActive(true);
                    break;

                case VariableData.VarType.Int:
                    valueField.gameObject.SetActive(true);
                    toggle.gameObject.SetActive(false);

                    valueField.contentType = TMP_InputField.ContentType.IntegerNumber;
                    break;


                case VariableData.VarType.Float:
                    valueField.gameObject.SetActive(true);
                    toggle.gameObject.SetActive(false);

                    valueField.contentType = TMP_InputField.ContentType.Standard;
                    break;

                case VariableData.VarType.Time:
                    valueField.gameObject.SetActive(true);
                    toggle.gameObject.SetActive(false);

                    valueField.contentType = TMP_InputField.ContentType.Standard;
                    break;

            }
        }

        public void Delete()
        {
            // The index is the sibling index minus one, because one sibling stands before the rows
            // in the container. So the row at sibling 3 edits entry 2.
            int index = transform.GetSiblingIndex() - 1;
            variablesInspector.Delete(this, index);
        }
        public void OnChangeName(string name)
        {
            if (!editing)
            {
                int index = transform.GetSiblingIndex() - 1;
                VariableData variableData = variablesInspector.variables[index];

                variableData.name = name;
                variablesInspector.variables[index] = variableData;
            }
        }

        public void OnChangeValue(string value)
        {
            if (!editing)
            {
                int index = transform.GetSiblingIndex() - 1;
                VariableData variableData = variablesInspector.variables[index];

                switch (variableData.type)
                {
                    case VariableData.VarType.String:
                        variableData.value = value;
                        break;

                    case VariableData.VarType.Bool:
                        // A Bool entry takes the toggle state, not the string argument.
                        variableData.value = toggle.isOn;
                        break;

                    case VariableData.VarType.Int:
                        // A failed parse restores the stored value in the field. The editing flag
                        // is set so that this restore does not re-enter the handler.
                        if (int.TryParse(value, out int rInt))
                        {
                            variableData.value = rInt;
                        }
                        else
                        {
                            editing = true;
                            valueField.text = variableData.value.ToString();
                            editing = false;
                        }
                        break;

                    case VariableData.VarType.Float:
                        // The current culture is tried first and then the invariant one, so both
                        // "2,5" and "2.5" can be read depending on the culture. Signs are rejected
                        // by AllowDecimalPoint.
                        if (float.TryParse(value, System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.CurrentCulture, out float rFloat)
                        || float.TryParse(value, System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out rFloat))
                        {
                            variableData.value = rFloat;
                        }
                        else
                        {
                            editing = true;
                            valueField.text = variableData.value.ToString();
                            editing = false;
                        }
                        break;

                    case VariableData.VarType.Time:
                        // Time values are stored as double and parsed the same two ways.
                        if (double.TryParse(value, System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.CurrentCulture, out double rDouble)
                            || double.TryParse(value, System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out rDouble))
                        {
                            variableData.value = rDouble;
                        }
                        else
                        {
                            editing = true;
                            valueField.text = variableData.value.ToString();
                            editing = false;
                        }
                        break;
                }

                // The entry is written back for every type, including when parsing failed and the
                // value is unchanged.
                variablesInspector.variables[index] = variableData;
            }
        }

        public void OnChangeType(int index)
        {
            if (!editing)
            {
                // The dropdown option index is cast straight to VarType, so the option order must
                // follow the enum order.
                VariableData.VarType type = (VariableData.VarType)index;
                int variableDataIndex = transform.GetSiblingIndex() - 1;
                VariableData variableData = variablesInspector.variables[variableDataIndex];
                variableData.type = type;

                // The value is reset to match the new type. For example, switching an Int holding
                // 5 to Bool stores false, not 5.
                switch (type)
                {
                    case VariableData.VarType.String:
                        variableData.value = "";
                        break;

                    case VariableData.VarType.Bool:
                        variableData.value = false;
                        break;

                    case VariableData.VarType.Int:
                        variableData.value = 0;
                        break;

                    case VariableData.VarType.Float:
                        variableData.value = 0f;
                        break;

                    case VariableData.VarType.Time:
                        variableData.value = 0.0;
                        break;
                }

                // The UI refresh is guarded so the text and toggle writes do not fire
                // OnChangeValue.
                editing = true;

                AdjustFieldsByType(type);
                if (type == VariableData.VarType.Bool)
                {
                    toggle.isOn = variableData.value != null ? (bool)variableData.value : false;
                }
                else
                {
                    valueField.text = variableData.value != null ? variableData.value.ToString() : "";
                }
                editing = false;

                variablesInspector.variables[variableDataIndex] = variableData;
            }
        }

        public void Clear()
        {
            Inspector.Instance.ToPool(this);
        }

        public string FieldName => "Variable";
    }
}
