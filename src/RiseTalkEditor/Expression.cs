/*
 * Lets the user build one condition row: either one of six fixed quest, item or technology checks,
 * or a variable from the shared variables panel, with the input widgets reshaped to fit the
 * choice. Init fills the fixed options, hooks the dropdown listener and subscribes to the panel's
 * VarsChanged, so UpdateVars rebuilds the combined list and calls EvaluateVariable to adjust the
 * widgets. SerializeRTD writes the editor state and Deserialize reads it back in the same order.
 * SerializeRTBD writes a separate form that starts with a kind byte. Deserialize runs Init itself,
 * and the initialized flag then stops Start from running it a second time.
 */
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using RiseUtils;
using Dropdown = RiseUtils.Dropdown;


namespace RiseTalkEditor
{
    public class Expression : MonoBehaviour
    {
        /// <summary>
        /// Owning condition node. Delete hands this expression back to it, so it must be assigned
        /// before the delete button is used.
        /// </summary>
        [HideInInspector]
        public ConditionNode conditionNode;

        /// <summary>
        /// Lists the fixed options first and the variables after them. The selected entry decides
        /// which widgets EvaluateVariable shows and which branch each serializer takes.
        /// </summary>
        public Dropdown varDropdown;
        /// <summary>
        /// Has two entries (= and !=) for most selections and six for Int, Float and Has Item.
        /// SerializeRTD stores its index, while SerializeRTBD stores the selected option's text.
        /// </summary>
        public Dropdown comparatorType;
        /// <summary>
        /// Index 0 is True and index 1 is False. SerializeRTBD writes the bool as Value == 0.
        /// </summary>
        public Dropdown boolDropdown;
        public TMP_InputField valueField;
        public TextMeshProUGUI label;
        /// <summary>
        /// Holds the second input, questField. It is shown for Quest:Stage and Quest:Objective (an
        /// ID) and for Has Item (a quantity), and hidden otherwise.
        /// </summary>
        public Transform questContainer;
        public TMP_InputField questField;
        /// <summary>
        /// Its langCode is set to the prompt for the second input, and SetText is then called to
        /// refresh the shown text.
        /// </summary>
        public LanguageTextPro questLang;
        public Button deleteButton;

        /// <summary>
        /// Set by Init. Deserialize calls Init before Start runs, and this flag stops Start from
        /// subscribing and adding the listener a second time.
        /// </summary>
        bool initialized = false;
        /// <summary>
        /// The fixed entries. EvaluateVariable and SerializeRTBD match on these exact names, so
        /// renaming one means changing the matching case labels too.
        /// </summary>
        IDropdownItem[] questOptions;

        /// <summary>
        /// Does nothing when Deserialize has already initialized the row.
        /// </summary>
        void Start()
        {
            if (!initialized)
            {
                Init();
            }
        }

        void Init()
        {
            initialized = true;
            questOptions = new IDropdownItem[]
            {
                new Dropdown.DropdownString("Quest:Have Quest"),
                new Dropdown.DropdownString("Quest:Stage"),
                new Dropdown.DropdownString("Quest:Objective"),
                new Dropdown.DropdownString("Quest:All Objectives"),
                new Dropdown.DropdownString("Has Item"),
                new Dropdown.DropdownString("Has Technology"),
            };

            varDropdown.onValueChanged.AddListener(OnVarChanged);
            // The default comparator list. EvaluateVariable replaces it whenever the selection
            // changes.
            comparatorType.SetOptions(new string[] { "=", "!=" });
            boolDropdown.SetOptions(new string[] { "True", "False" });
            // Stays hidden until a Bool variable is selected.
            boolDropdown.gameObject.SetActive(false);

            // Paired with the unsubscription in OnDestroy, so the panel stops calling UpdateVars
            // on a destroyed row.
            RiseUtils.RiseUtilsManager.Instance.variablesPanel.VarsChanged += UpdateVars;
            // Fills the dropdown once now, without waiting for the first VarsChanged.
            UpdateVars();
        }

        private void OnDestroy()
        {
            RiseUtils.RiseUtilsManager.Instance.variablesPanel.VarsChanged -= UpdateVars;
        }

        public void UpdateVars()
        {
            // Rebuilt on every call, so added, removed or renamed variables show up.
            IDropdownItem[] vars = RiseUtils.RiseUtilsManager.Instance.variablesPanel.variables.ToArray();

            // The fixed options take the leading slots. With 6 fixed options and 3 variables, the
            // array has 9 entries and the variables sit at indices 6 to 8.
            IDropdownItem[] combined = new IDropdownItem[questOptions.Length + vars.Length];
            System.Array.Copy(questOptions, combined, questOptions.Length);
            System.Array.Copy(vars, 0, combined, questOptions.Length, vars.Length);
            varDropdown.SetOptions(combined);
            // The option list has just been replaced, so the widgets are re-fitted to whatever
            // entry is now selected.
            EvaluateVariable();
        }

        /// <summary>
        /// The index is ignored, because EvaluateVariable reads the selection from the dropdown
        /// itself.
        /// </summary>
        public void OnVarChanged(int index)
        {
            EvaluateVariable();
        }

        /// <summary>
        /// Only flags the dialogue as unsaved. It does not re-fit the widgets.
        /// </summary>
        public void OnValueChanged()
        {
            DialogueManager.Instance.SetAsUnsaved();
        }

        /// <summary>
        /// Shows, hides and reconfigures valueField, boolDropdown, questContainer and the
        /// comparator list. It takes one path for variables, which switches on the variable type,
        /// and another for fixed options, which switches on the option name.
        /// </summary>
        public void EvaluateVariable()
        {
            IDropdownItem selected = varDropdown.GetSelectedValue();
            if (selected is Variable)
            {
                Variable variable = selected as Variable;
                if (variable == null)
                    return;
                // The second input is never used by variable conditions.
                questContainer.gameObject.SetActive(false);
                switch (variable.Type)
                {
                    case Variable.VarType.String:
                        // The text is cleared only when the content type actually changes.
                        // Switching from an Int to a String variable empties the field, while
                        // switching between two Int variables keeps the typed value.
                        if (valueField.contentType != TMP_InputField.ContentType.Standard)
                        {
                            valueField.text = "";
                            valueField.contentType = TMP_InputField.ContentType.Standard;
                        }
                        valueField.interactable = true;
                        valueField.gameObject.SetActive(true);
                        boolDropdown.gameObject.SetActive(false);
                        // The comparator index is saved before the option list is rebuilt and put
                        // back afterwards, so the user's choice carries across when the list
                        // length stays the same.
                        var oldValue = comparatorType.Value;
                        comparatorType.SetOptions(new string[] { "=", "!=" });
                        comparatorType.Value = oldValue;
                        break;
                    // A bool value is picked from boolDropdown rather than typed into valueField.
                    case Variable.VarType.Bool:
                        valueField.gameObject.SetActive(false);
                        boolDropdown.gameObject.SetActive(true);
                        var oldValue2 = comparatorType.Value;
                        comparatorType.SetOptions(new string[] { "=", "!=" });
                        comparatorType.Value = oldValue2;
                        break;
                    case Variable.VarType.Int:
                        if (valueField.contentType != TMP_InputField.ContentType.IntegerNumber)
                        {
                            valueField.text = "";
                            valueField.contentType = TMP_InputField.ContentType.IntegerNumber;
                        }
                        valueField.interactable = true;
                        valueField.gameObject.SetActive(true);
                        boolDropdown.gameObject.SetActive(false);
                        var oldValue3 = comparatorType.Value;
                        // Numeric types get the ordering comparators as well: =, !=, >, <, >= and
                        // <= at indices 0 to 5.
                        comparatorType.SetOptions(new string[] { "=", "!=", ">", "<", ">=", "<=" });
                        comparatorType.Value = oldValue3;
                        break;
                    case Variable.VarType.Float:
                        if (valueField.contentType != TMP_InputField.ContentType.DecimalNumber)
                        {
                            valueField.text = "";
                            valueField.contentType = TMP_InputField.ContentType.DecimalNumber;
                        }
                        valueField.interactable = true;
                        valueField.gameObject.SetActive(true);
                        boolDropdown.gameObject.SetActive(false);
                        var oldValue4 = comparatorType.Value;
                        comparatorType.SetOptions(new string[] { "=", "!=", ">", "<", ">=", "<=" });
                        comparatorType.Value = oldValue4;
                        break;
                    // Neither value widget is shown, and the comparator list is left as it was.
                    case Variable.VarType.Event:
                        valueField.gameObject.SetActive(false);
                        boolDropdown.gameObject.SetActive(false);
                        break;
                    // No value widget is shown, and the comparator list is reduced to = and !=.
                    case Variable.VarType.Time:
                        valueField.gameObject.SetActive(false);
                        boolDropdown.gameObject.SetActive(false);
                        var oldValue5 = comparatorType.Value;
                        comparatorType.SetOptions(new string[] { "=", "!=" });
                        comparatorType.Value = oldValue5;
                        break;
                }
            }
            else
            {
                // Fixed options are matched by name. Unlike the variable path, these cases reset
                // the comparator list without restoring the previous index.
                string name = selected.Name;
                switch (name)
                {
                    case "Quest:Have Quest":
                        if (valueField.contentType != TMP_InputField.ContentType.Standard)
                        {
                            valueField.text = "";
                            valueField.contentType = TMP_InputField.ContentType.Standard;
                        }
                        valueField.gameObject.SetActive(true);
                        boolDropdown.gameObject.SetActive(false);
                        comparatorType.SetOptions(new string[] { "=", "!=" });
                        questContainer.gameObject.SetActive(false);
                        break;
                    // Shows the second input for a stage ID next to the main value.
                    case "Quest:Stage":
                        if (valueField.contentType != TMP_InputField.ContentType.Standard)
                        {
                            valueField.text = "";
                            valueField.contentType = TMP_InputField.ContentType.Standard;
                        }
                        valueField.interactable = true;
                        valueField.gameObject.SetActive(true);
                        boolDropdown.gameObject.SetActive(false);
                        comparatorType.SetOptions(new string[] { "=", "!=" });
                        questContainer.gameObject.SetActive(true);
                        if (questField.contentType != TMP_InputField.ContentType.Standard)
                        {
                            questField.text = "";
                            questField.contentType = TMP_InputField.ContentType.Standard;
                        }
                        // The prompt text is put in langCode, and SetText then refreshes the
                        // displayed text.
                        questLang.langCode = "Enter Stage ID";
                        questLang.SetText();
                        break;
                    case "Quest:Objective":
                        if (valueField.contentType != TMP_InputField.ContentType.Standard)
                        {
                            valueField.text = "";
                            valueField.contentType = TMP_InputField.ContentType.Standard;
                        }
                        valueField.gameObject.SetActive(true);
                        boolDropdown.gameObject.SetActive(false);
                        comparatorType.SetOptions(new string[] { "=", "!=" });
                        if (questField.contentType != TMP_InputField.ContentType.Standard)
                        {
                            questField.text = "";
                            questField.contentType = TMP_InputField.ContentType.Standard;
                        }
                        questContainer.gameObject.SetActive(true);
                        questLang.langCode = "Enter Objective ID";
                        questLang.SetText();
                        break;
                    case "Quest:All Objectives":
                        if (valueField.contentType != TMP_InputField.ContentType.Standard)
                        {
                            valueField.text = "";
                            valueField.contentType = TMP_InputField.ContentType.Standard;
                        }
                        valueField.gameObject.SetActive(true);
                        boolDropdown.gameObject.SetActive(false);
                        comparatorType.SetOptions(new string[] { "=", "!=" });
                        questContainer.gameObject.SetActive(false);
                        break;
                    // questField switches to integer entry for the quantity, and the six
                    // comparators allow quantity ranges.
                    case "Has Item":
                        if (valueField.contentType != TMP_InputField.ContentType.Standard)
                        {
                            valueField.text = "";
                            valueField.contentType = TMP_InputField.ContentType.Standard;
                        }
                        valueField.gameObject.SetActive(true);
                        boolDropdown.gameObject.SetActive(false);
                        comparatorType.SetOptions(new string[] { "=", "!=", ">", "<", ">=", "<=" });
                        // Entry text is cleared only when the field's content type actually
                        // changes, the same rule used for valueField.
                        if (questField.contentType != TMP_InputField.ContentType.IntegerNumber)
                        {
                            questField.text = "";
                            questField.contentType = TMP_InputField.ContentType.IntegerNumber;
                        }
                        questContainer.gameObject.SetActive(true);
                        questLang.langCode = "Enter item quantity";
                        questLang.SetText();
                        break;
                    case "Has Technology":
                        if (valueField.contentType != TMP_InputField.ContentType.Standard)
                        {
                            valueField.text = "";
                            valueField.contentType = TMP_InputField.ContentType.Standard;
                        }
                        valueField.gameObject.SetActive(true);
                        boolDropdown.gameObject.SetActive(false);
                        comparatorType.SetOptions(new string[] { "=", "!=" });
                        questContainer.gameObject.SetActive(false);
                        break;
                }
            }
        }

        /// <summary>
        /// Removal goes through the owning ConditionNode rather than destroying this object
        /// directly.
        /// </summary>
        public void Delete()
        {
            conditionNode.DeleteExpression(this);
        }

        /// <summary>
        /// Writes, in order: the selected name, the value (an Int32 bool index for Bool variables,
        /// otherwise valueField text), the comparator index as Int32, and questField text.
        /// Deserialize must read these in exactly this order.
        /// </summary>
        public void SerializeRTD(BinaryWriter writer)
        {
            writer.Write(varDropdown.GetSelectedValue().Name);
            IDropdownItem selected = varDropdown.GetSelectedValue();
            // For Bool variables the stored value is the dropdown index, not the text, so the
            // value's binary type depends on the selected variable.
            if (selected is Variable && (selected as Variable).Type == Variable.VarType.Bool)
                writer.Write(boolDropdown.Value);
            else
                writer.Write((valueField.text == null ? "" : valueField.text));
            // The comparator is stored by index, so its meaning depends on the option list in
            // force at load time.
            writer.Write(comparatorType.Value);
            writer.Write(questField.text == null ? "" : questField.text);
        }

        /// <summary>
        /// Writes a kind byte first: 0 for a variable, or 1 to 6 for the fixed options in the order
        /// of questOptions. Variables then write their name, their type byte and a typed value;
        /// Event and Time have no value. Every branch ends with the comparator's text, such as
        /// "&gt;=".
        /// </summary>
        public void SerializeRTBD(BinaryWriter writer)
        {
            IDropdownItem selected = varDropdown.GetSelectedValue();
            if (selected is Variable)
            {
                writer.Write((byte)0);
                var variable = selected as Variable;
                writer.Write(variable.Name);
                writer.Write((byte)variable.Type);
                switch (variable.Type)
                {
                    case Variable.VarType.String:
                        writer.Write(valueField.text);
                        break;
                    case Variable.VarType.Bool:
                        // Writes true when index 0 ("True") is selected.
                        writer.Write(boolDropdown.Value == 0);
                        break;
                    case Variable.VarType.Int:
                        // Empty or non-numeric text is written as the default value of the type.
                        int intVal;
                        int.TryParse(valueField.text, out intVal);
                        writer.Write(intVal);
                        break;
                    case Variable.VarType.Float:
                        float floatVal;
                        // As with Int, unparsable or empty text gives 0.
                        float.TryParse(valueField.text, out floatVal);
                        writer.Write(floatVal);
                        break;
                }
                // The comparator is written as its symbol rather than its index.
                writer.Write(comparatorType.GetSelectedValue().Name);
            }
            else
            {
                string name = selected.Name;
                switch (name)
                {
                    case "Quest:Have Quest":
                        writer.Write((byte)1);
                        writer.Write(valueField.text == null ? "" : valueField.text);
                        writer.Write(comparatorType.GetSelectedValue().Name);
                        break;
                    // Writes the stage ID from questField after the main value.
                    case "Quest:Stage":
                        writer.Write((byte)2);
                        writer.Write(valueField.text == null ? "" : valueField.text);
                        writer.Write(questField.text == null ? "" : questField.text);
                        writer.Write(comparatorType.GetSelectedValue().Name);
                        break;
                    case "Quest:Objective":
                        writer.Write((byte)3);
                        writer.Write(valueField.text == null ? "" : valueField.text);
                        writer.Write(questField.text == null ? "" : questField.text);
                        writer.Write(comparatorType.GetSelectedValue().Name);
                        break;
                    case "Quest:All Objectives":
                        writer.Write((byte)4);
                        writer.Write(valueField.text == null ? "" : valueField.text);
                        writer.Write(comparatorType.GetSelectedValue().Name);
                        break;
                    case "Has Item":
                        writer.Write((byte)5);
                        writer.Write(valueField.text == null ? "" : valueField.text);
                        int val;
                        // If the quantity text does not parse, 1 is written instead. An empty
                        // quantity field is therefore stored as 1.
                        if (int.TryParse(questField.text, out val))
                            writer.Write(val);
                        else
                            writer.Write(1);
                        writer.Write(comparatorType.GetSelectedValue().Name);
                        break;
                    case "Has Technology":
                        writer.Write((byte)6);
                        writer.Write(valueField.text == null ? "" : valueField.text);
                        writer.Write(comparatorType.GetSelectedValue().Name);
                        break;
                }
            }
        }

        /// <summary>
        /// Runs Init first, so the options exist before SelectByName looks up the saved name.
        /// </summary>
        public void Deserialize(BinaryReader reader)
        {
            Init();
            varDropdown.SelectByName(reader.ReadString());
            IDropdownItem selected = varDropdown.GetSelectedValue();
            // Reads an Int32 only when the restored selection is a Bool variable, and a string
            // otherwise. This must match how SerializeRTD chose the value type for the same
            // selection.
            if (selected is Variable && (selected as Variable).Type == Variable.VarType.Bool)
                boolDropdown.Value = reader.ReadInt32();
            else
                valueField.text = reader.ReadString();
            // Reads the remaining fields in the order SerializeRTD wrote them: the comparator
            // index, then the second-input text.
            comparatorType.Value = reader.ReadInt32();
            questField.text = reader.ReadString();
        }
    }
}
