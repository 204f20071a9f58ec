// Stand-in for UnityEngine.UI's Slider (its value clamps to the range and raises onValueChanged when it changes) and Scrollbar (value in 0..1).
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }

        [SerializeField] private float m_MinValue = 0f;
        [SerializeField] private float m_MaxValue = 1f;
        [SerializeField] private bool m_WholeNumbers;
        [SerializeField] protected float m_Value;
        public SliderEvent onValueChanged = new SliderEvent();

        public virtual float value
        {
            get { return m_WholeNumbers ? Mathf.Round(m_Value) : m_Value; }
            set { Set(value, true); }
        }

        protected virtual void Set(float input, bool sendCallback)
        {
            float newValue = Mathf.Clamp(input, m_MinValue, m_MaxValue);
            if (m_WholeNumbers) newValue = Mathf.Round(newValue);
            if (m_Value == newValue) return;
            m_Value = newValue;
            if (sendCallback) onValueChanged.Invoke(newValue);
        }
    }

    public class Scrollbar : Selectable
    {
        [SerializeField] private float m_Value;

        public float value
        {
            get { return m_Value; }
            // Setting the value only clamps it in this stub; UnityEngine.UI's Scrollbar also
            // raises onValueChanged.
            set { m_Value = Mathf.Clamp01(value); }
        }
    }
}
