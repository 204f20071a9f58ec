/*
 * One key/value row in the parameters panel. The row's sibling index under its parent is its index
 * into the node's parameter list, so rows must stay in the same order as that list.
 */
using RiseUtils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RiseTalkEditor
{
    public class NodeParameter : MonoBehaviour
    {
        public TMP_InputField keyField;
        public TMP_InputField valueField;

        /// <summary>
        /// Blocks OnValueChanged while Initialize assigns the texts, because setting text can fire
        /// the fields' change callbacks before panel is usable.
        /// </summary>
        bool initializing = false;
        ParametersPanel panel;

        public void Initialize(ParametersPanel panel, StringTuple st)
        {
            initializing = true;
            this.panel = panel;
            keyField.text = st.key;
            valueField.text = st.value;
            initializing = false;
        }

        public void OnValueChanged()
        {
            if (!initializing)
            {
                int index = transform.GetSiblingIndex();
                // Replaces the whole tuple with the current text of both fields, whichever one
                // changed.
                panel.Node.parameters[index] = new StringTuple(keyField.text, valueField.text);
            }
        }

        public void Remove()
        {
            int index = transform.GetSiblingIndex();
            panel.RemoveParameter(index);
        }
    }
}
