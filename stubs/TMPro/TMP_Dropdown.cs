// Stand-in for TextMeshPro's TMP_Dropdown: options and value (clamped to the options; setting it raises onValueChanged and
// shows the chosen option's text in captionText). The option list is not drawn.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Dropdown : Selectable
    {
        [Serializable]
        public class OptionData
        {
            [SerializeField] private string m_Text;
            public OptionData() { }
            public OptionData(string text) { m_Text = text; }
            public string text { get { return m_Text; } set { m_Text = value; } }
        }

        [Serializable] public class DropdownEvent : UnityEvent<int> { }

        [SerializeField] private TMP_Text m_CaptionText;
        [SerializeField] private List<OptionData> m_Options = new List<OptionData>();
        [SerializeField] private int m_Value;
        [SerializeField] private DropdownEvent m_OnValueChanged = new DropdownEvent();

        public TMP_Text captionText { get { return m_CaptionText; } set { m_CaptionText = value; RefreshShownValue(); } }
        public List<OptionData> options { get { return m_Options; } }
        public DropdownEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

        public int value
        {
            get { return m_Value; }
            set
            {
                if (value == m_Value || m_Options.Count == 0) return;
                m_Value = Mathf.Clamp(value, 0, m_Options.Count - 1);
                RefreshShownValue();
                m_OnValueChanged.Invoke(m_Value);
            }
        }

        /// <summary>
        /// Only the caption text is refreshed here; the TextMeshPro dropdown also sets captionImage
        /// to the chosen option's image, and its OptionData carries that image, which this one
        /// lacks.
        /// </summary>
        public void RefreshShownValue()
        {
            if (m_CaptionText == null) return;
            OptionData data = m_Options.Count > 0 ? m_Options[Mathf.Clamp(m_Value, 0, m_Options.Count - 1)] : null;
            m_CaptionText.text = data != null && data.text != null ? data.text : string.Empty;
        }

        public void AddOptions(List<OptionData> options)
        {
            m_Options.AddRange(options);
            RefreshShownValue();
        }

        public void AddOptions(List<string> options)
        {
            foreach (string option in options) m_Options.Add(new OptionData(option));
            RefreshShownValue();
        }

        public void ClearOptions()
        {
            m_Options.Clear();
            m_Value = 0;
            RefreshShownValue();
        }
    }
}
