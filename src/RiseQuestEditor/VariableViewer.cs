/*
 * Binds one QuestVariable to its UI row. The value is shown in a text field, or for Bool in a
 * dropdown whose index is the stored value. Setting Variable fills the controls and subscribes
 * OnChanged to the type dropdown. OnChanged writes the name, type and value back to the variable
 * and raises onChanged. RemoveListeners drops that subscription.
 */
using RiseUtils;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace RiseQuestEditor {
    public class VariableViewer : MonoBehaviour {
        public TMP_InputField nameField;
        public TMP_InputField valueField;
        public TMP_Dropdown typeDropdown;
        public TMP_Dropdown boolDropdown;
        public UnityEvent onChanged;

        QuestVariable variable;
        /// <summary>
        /// The type shown in the row. OnChanged compares it with the dropdown to detect a type
        /// switch.
        /// </summary>
        RiseQuest.VariableType type;

        public QuestVariable Variable { 
            get => variable; 
            set { 
                variable = value;
                if(value != null) {
                    // type is set before SetValueFromString because that method branches on it.
                    // The dropdown value is set before the listener is added, so filling the row
                    // does not run OnChanged. Each non-null assignment adds one more listener.
                    type = variable.type;
                    typeDropdown.value = (int)type;
                    nameField.text = variable.name ?? "";
                    SetValueFromString(variable.value ?? "");
                    typeDropdown.onValueChanged.AddListener(OnChanged);
                    UpdateType();
                }
            } 
        }

        /// <summary>
        /// Updates control visibility first and then the dropdown. The dropdown change can run
        /// OnChanged, which then finds the types equal and skips the reset.
        /// </summary>
        public RiseQuest.VariableType Type { get => type; set { type = value; UpdateType(); typeDropdown.value = (int)type; } }

        public void RemoveListeners() {
            typeDropdown.onValueChanged.RemoveAllListeners();
        }

        void UpdateType() {
            switch(type) {
                case RiseQuest.VariableType.String:
                    valueField.gameObject.SetActive(true);
                    boolDropdown.gameObject.SetActive(false);
                    valueField.contentType = TMP_InputField.ContentType.Standard;
                    break;
                case RiseQuest.VariableType.Bool: 
                    valueField.gameObject.SetActive(false);
                    boolDropdown.gameObject.SetActive(true);
                    valueField.contentType = TMP_InputField.ContentType.Standard;
                    break;
                case RiseQuest.VariableType.Int: 
                    valueField.gameObject.SetActive(true);
                    boolDropdown.gameObject.SetActive(false);
                    valueField.contentType = TMP_InputField.ContentType.IntegerNumber;
                    break;
                case RiseQuest.VariableType.Float: 
                    valueField.gameObject.SetActive(true);
                    boolDropdown.gameObject.SetActive(false);
                    valueField.contentType = TMP_InputField.ContentType.DecimalNumber;
                    break;
            }
        }

        public virtual string StringValue { get => valueField.text; set => valueField.text = value; }

        public virtual string ValueToString() {
            // Bool values are stored as the dropdown index, for example "0" or "1".
            if(type == RiseQuest.VariableType.Bool) {
                return boolDropdown.value.ToString();
            }
            return valueField.text;
        }

        public virtual void SetValueFromString(string value) {
            if(type == RiseQuest.VariableType.Bool) {
                // An empty string maps to index 0, and any other text must parse as an int.
                if(value == "") {
                    boolDropdown.value = 0;
                    return;
                }
                boolDropdown.value = int.Parse(value);
                return;
            }
            valueField.text = value;
        }

        public void Delete() {
            Confirmation.Instance.Popup("Delete Variable", "Are you sure you want to delete this variable?", DoDelete, Confirmation.ButtonType.YesNo);
        }

        void DoDelete() {
            QuestViewer.Instance.DeleteVariable(this);
        }

        public void OnChanged(int i) {
            OnChanged();
        }

        public void OnChanged() {
            // A type switch clears the text field so an old value is not carried into the new
            // type. For example, going from Int to Bool empties valueField, and the stored value
            // becomes the bool dropdown index.
            if(type != (RiseQuest.VariableType)typeDropdown.value) {
                valueField.text = "";
                Type = (RiseQuest.VariableType)typeDropdown.value;
                variable.type = Type;
            }
            variable.name = nameField.text;
            variable.value = ValueToString();
            onChanged.Invoke();
        }
    }
}
