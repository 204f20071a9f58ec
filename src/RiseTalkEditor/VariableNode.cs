/*
 * Dialogue editor node that sets a variable or raises an event. Its variable dropdown is filled
 * from the shared variables panel and refreshed when that list changes. Picking a variable
 * reconfigures the header, color, allowed operations and value input for its type. Init must run
 * once, from Start or Deserialize, before use. SerializeRTD and Deserialize use an editor format
 * with the value as text or an index, while SerializeRTBD writes a runtime format with a typed
 * value and the operation name.
 */
using RiseUtils;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Dropdown = RiseUtils.Dropdown;

namespace RiseTalkEditor
{
    public class VariableNode : Node
    {
        public Color color = Color.white;
        public Color eventColor = Color.white;
        /// <summary>
        /// Language codes for the header: one for ordinary variables and one for event variables.
        /// </summary>
        private string l_setVariable = "SetVariable";
        private string l_event = "Event";

        public Dropdown varDropdown;
        public RectTransform valueContainer;
        public Dropdown operationDropdown;
        //node value
        
        public Dropdown boolDropdown;
        public TMP_InputField valueField;

        //UI
        public LanguageTextPro headerText;
        public Image image;

        /// <summary>
        /// Lets Start skip Init when Deserialize already ran it. Otherwise the dropdown listener
        /// and the VarsChanged subscription would be added twice.
        /// </summary>
        bool initialized = false;

        /// <summary>
        /// Event variables draw their transitions in eventColor. Every other type uses color.
        /// </summary>
        public override Color TransitionColor()
        {
            Variable variable = varDropdown.GetSelectedValue() as Variable;

            if (variable.Type == Variable.VarType.Event)
            {
                return eventColor;
            }

            return color;
        }

        protected override void Start()
        {
            base.Start();

            if (!initialized)
            {
                Init();
            }
        }

        public void Init()
        {
            initialized = true;

            // Index 0 is False and index 1 is True. SerializeRTBD writes true only for index 1.
            boolDropdown.SetOptions(new string[] { "False", "True" });
            // The order fixes the indices SerializeRTD saves: 0 "=", 1 "+", 2 "-", 3 "*", 4 "/".
            operationDropdown.SetOptions(new string[] { "=", "+", "-", "*", "/" });

            varDropdown.onValueChanged.AddListener(OnVariableChanged);

            // All value inputs start hidden until EvaluateVariable shows those suited to the
            // selected type.
            valueContainer.gameObject.SetActive(false);
            valueField.gameObject.SetActive(false);
            boolDropdown.gameObject.SetActive(false);

            // Removed again in OnDestroy, so a destroyed node stops refreshing.
            RiseUtilsManager.Instance.variablesPanel.VarsChanged += UpdateVars;
            UpdateVars();
        }

        private void OnDestroy()
        {
            RiseUtilsManager.Instance.variablesPanel.VarsChanged -= UpdateVars;
        }

        /// <summary>
        /// Rebuilds the options from the panel's current variable list, then reconfigures the node
        /// for whatever is selected afterwards.
        /// </summary>
        public void UpdateVars()
        {
            varDropdown.SetOptions(RiseUtilsManager.Instance.variablesPanel.variables.ToArray());
            EvaluateVariable();
        }

        /// <summary>
        /// Only a user selection marks the dialogue unsaved. Refreshes through UpdateVars do not.
        /// </summary>
        public void OnVariableChanged(int value)
        {
            EvaluateVariable();
            DialogueManager.Instance.SetAsUnsaved();
        }

        /// <summary>
        /// The value field is cleared only when its content type changes. Example: switching from
        /// Int to Float changes IntegerNumber to DecimalNumber, so the text is cleared; switching
        /// from Float to Time keeps the text, because both use DecimalNumber.
        /// </summary>
        public void EvaluateVariable()
        {
            Variable variable = varDropdown.GetSelectedValue() as Variable;

            // With no variable selected, the value inputs are hidden and OnChanged is not called.
            if (variable == null)
            {
                valueContainer.gameObject.SetActive(false);
                return;
            }

            switch (variable.Type)
            {
                case Variable.VarType.Bool:
                    headerText.langCode = l_setVariable;
                    headerText.SetText();
                    image.color = color;

                    // Bool allows only "=", and the value comes from the bool dropdown, so the
                    // text field is emptied and hidden.
                    operationDropdown.SetOptions(new string[] { "=" });
                    if (valueField)
                    {
                        valueContainer.gameObject.SetActive(true);
                        valueField.gameObject.SetActive(false);
                        boolDropdown.gameObject.SetActive(true);
                        valueField.text = "";
                    }
                    break;
                case Variable.VarType.Float:
                    headerText.langCode = l_setVariable;
                    headerText.SetText();
                    image.color = color;

                    operationDropdown.SetOptions(new string[] { "=", "+", "-", "*", "/" });
                    if (valueField)
                    {
                        valueContainer.gameObject.SetActive(true);
                        valueField.gameObject.SetActive(true);
                        boolDropdown.gameObject.SetActive(false);
                        // Resetting to index 0 stops a True left over from a previous Bool
                        // variable from persisting.
                        boolDropdown.Value = 0;

                        if (valueField.contentType != TMP_InputField.ContentType.DecimalNumber)
                        {
                            valueField.text = "";
                        }
                        valueField.contentType = TMP_InputField.ContentType.DecimalNumber;
                    }
                    break;
                case Variable.VarType.Int:
                    headerText.langCode = l_setVariable;
                    headerText.SetText();
                    image.color = color;

                    operationDropdown.SetOptions(new string[] { "=", "+", "-", "*", "/" });
                    if (valueField)
                    {
                        valueContainer.gameObject.SetActive(true);
                        valueField.gameObject.SetActive(true);
                        boolDropdown.gameObject.SetActive(false);
                        boolDropdown.Value = 0;

                        if (valueField.contentType != TMP_InputField.ContentType.IntegerNumber)
                        {
                            valueField.text = "";
                        }
                        valueField.contentType = TMP_InputField.ContentType.IntegerNumber;
                    }
                    break;
                case Variable.VarType.String:
                    headerText.langCode = l_setVariable;
                    headerText.SetText();
                    image.color = color;

                    operationDropdown.SetOptions(new string[] { "=" });
                    valueContainer.gameObject.SetActive(true);
                    if (boolDropdown)
                    {
                        boolDropdown.gameObject.SetActive(false);
                        boolDropdown.Value = 0;
                    }
                    if (valueField)
                    {
                        valueField.gameObject.SetActive(true);
                        if (valueField.contentType != TMP_InputField.ContentType.Standard)
                        {
                            valueField.text = "";
                        }
                        // Strings take free text, so the Standard content type is used.
                        valueField.contentType = TMP_InputField.ContentType.Standard;
                    }
                    break;
                case Variable.VarType.Event:
                    headerText.langCode = l_event;
                    headerText.SetText();
                    image.color = eventColor;

                    // Events carry no value, so the whole value container is hidden.
                    valueContainer.gameObject.SetActive(false);
                    operationDropdown.SetOptions(new string[] { "=" });
                    if (boolDropdown)
                    {
                        boolDropdown.gameObject.SetActive(false);
                        boolDropdown.Value = 0;
                    }
                    if (valueField)
                    {
                        valueField.gameObject.SetActive(false);
                    }
                    break;
                case Variable.VarType.Time:
                    headerText.langCode = l_setVariable;
                    headerText.SetText();
                    image.color = color;

                    // Time offers only "=", "+" and "-".
                    operationDropdown.SetOptions(new string[] { "=", "+", "-" });
                    if (valueField)
                    {
                        valueContainer.gameObject.SetActive(true);
                        valueField.gameObject.SetActive(true);
                        boolDropdown.gameObject.SetActive(false);
                        boolDropdown.Value = 0;

                        if (valueField.contentType != TMP_InputField.ContentType.DecimalNumber)
                        {
                            valueField.text = "";
                        }
                        valueField.contentType = TMP_InputField.ContentType.DecimalNumber;
                    }
                    break;
            }

            OnChanged();
        }

        /// <summary>
        /// Editor layout: variable name, then the bool dropdown index as int32 for Bool or the
        /// field text otherwise, then the operation index as int32. Deserialize must read in the
        /// same order.
        /// </summary>
        public override void SerializeRTD(BinaryWriter writer)
        {
            base.SerializeRTD(writer);

            writer.Write(varDropdown.GetSelectedValue().Name);
            if ((varDropdown.GetSelectedValue() as Variable).Type == Variable.VarType.Bool)
            {
                writer.Write(boolDropdown.Value);
            }
            else
            {
                writer.Write(valueField.text);
            }
            writer.Write(operationDropdown.Value);
        }

        /// <summary>
        /// Runtime format: name, type byte, a typed value, then the operation name. Int, Float and
        /// Time parse the field text; empty or non-numeric text is written as 0.
        /// </summary>
        public override void SerializeRTBD(BinaryWriter writer)
        {
            base.SerializeRTBD(writer);

            Variable variable = varDropdown.GetSelectedValue() as Variable;

            writer.Write(variable.Name);
            writer.Write((byte)variable.Type);

            switch (variable.Type)
            {
                case Variable.VarType.String:
                    writer.Write(valueField.text);
                    break;
                case Variable.VarType.Bool:
                    writer.Write(boolDropdown.Value == 1);
                    break;
                case Variable.VarType.Int:
                    int intVal;
                    // int.TryParse, float.TryParse and double.TryParse without a culture argument
                    // follow the current culture's number format.
                    int.TryParse(valueField.text, out intVal);
                    writer.Write(intVal);
                    break;
                case Variable.VarType.Float:
                    float floatVal;
                    float.TryParse(valueField.text, out floatVal);
                    writer.Write(floatVal);
                    break;
                case Variable.VarType.Event:
                    // Event still writes an empty string, so every record has a value slot after
                    // the type byte.
                    writer.Write("");
                    break;
                case Variable.VarType.Time:
                    double timeVal;
                    double.TryParse(valueField.text, out timeVal);
                    // Time is written as an 8-byte double, while Float uses a 4-byte float.
                    writer.Write(timeVal);
                    break;
            }
            // Writes the operation's name, whereas SerializeRTD writes its index.
            writer.Write(operationDropdown.GetSelectedValue().Name);
        }

        public override void Deserialize(BinaryReader reader)
        {
            base.Deserialize(reader);

            // Init runs first so the dropdown options and listeners exist before SelectByName and
            // the index assignments. It also sets initialized, so Start will not run Init again.
            Init();

            varDropdown.SelectByName(reader.ReadString());
            // The branch must match SerializeRTD: Bool reads an int32 index, and every other type
            // reads a string.
            if ((varDropdown.GetSelectedValue() as Variable).Type == Variable.VarType.Bool)
            {
                boolDropdown.Value = reader.ReadInt32();
            }
            else
            {
                valueField.text = reader.ReadString();
            }

            // Data saved before version 2 has no operation field, so the operation dropdown keeps
            // the value set during Init and evaluation.
            if (RTDSerializer.loadedVersion >= 2)
            {
                operationDropdown.Value = reader.ReadInt32();
            }
        }
    }
}
