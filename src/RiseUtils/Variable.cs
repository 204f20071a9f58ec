/*
 * One editable variable row with a name field and a type dropdown. The VarType ordinals are used
 * directly as dropdown indices in both directions. Deleting the row is forwarded to the owning
 * VariablesPanel.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace RiseUtils
{
    public class Variable : MonoBehaviour, IDropdownItem
    {
        /// <summary>
        /// The member order must match the dropdown's options, because values are converted to and
        /// from the dropdown index by casting.
        /// </summary>
        public enum VarType
        {
            String,
            Bool,
            Int,
            Float,
            Event,
            Time,
        }

        public TMP_InputField nameField;
        public TMP_Dropdown typeDropdown;
        public UnityEvent onTypeChanged;

        private VarType type;

        public VarType Type { 
            get { 
                return type;
            } 
            set { 
                type = value;
                // Setting Type also moves the dropdown to the index equal to the enum's value.
                typeDropdown.value = (int)type;
            } 
        }

        public string Name { 
            get { 
                return nameField.text;
            } 
            set { 
                nameField.text = value;
            } 
        }

        private void Awake()
        {
            // Awake replaces the event with an empty one, so any listeners set in the Inspector
            // are dropped. Listeners must be added in code after Awake.
            onTypeChanged = new UnityEvent();
        }

        public VariablesPanel VariablesPanel { get; set; }

        public void Delete()
        {
            VariablesPanel.Delete(this);
        }

        public void TypeChanged()
        {
            // Reads the type back from the dropdown index, then notifies the listeners.
            type = (VarType)typeDropdown.value;
            onTypeChanged.Invoke();
        }
    }
}
