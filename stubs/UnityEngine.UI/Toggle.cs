// Stand-in for UnityEngine.UI's Toggle and ToggleGroup: a click or submit flips isOn, setting isOn raises onValueChanged, a group keeps one toggle on.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }

        public ToggleEvent onValueChanged = new ToggleEvent();
        // Optional in a scene, so it is not a serialized reference to fill: set it through group.
        private ToggleGroup m_Group;
        [SerializeField] private bool m_IsOn;

        public ToggleGroup group
        {
            get { return m_Group; }
            set
            {
                m_Group = value;
                if (m_Group != null && m_IsOn && IsActive()) m_Group.NotifyToggleOn(this);
            }
        }

        public bool isOn { get { return m_IsOn; } set { Set(value, true); } }

        public void SetIsOnWithoutNotify(bool value) { Set(value, false); }

        protected override void OnEnable()
        {
            base.OnEnable();
            group = m_Group;
        }

        private void Set(bool value, bool sendCallback)
        {
            if (m_IsOn == value) return;
            m_IsOn = value;
            if (m_Group != null && m_Group.isActiveAndEnabled && IsActive())
            {
                if (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff))
                {
                    m_IsOn = true;
                    m_Group.NotifyToggleOn(this, sendCallback);
                }
            }
            if (sendCallback) onValueChanged.Invoke(m_IsOn);
        }

        private void InternalToggle()
        {
            if (!IsActive() || !IsInteractable()) return;
            isOn = !isOn;
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            InternalToggle();
        }

        public virtual void OnSubmit(BaseEventData eventData) { InternalToggle(); }
    }

    public class ToggleGroup : MonoBehaviour
    {
        [SerializeField] private bool m_AllowSwitchOff;

        public bool allowSwitchOff { get { return m_AllowSwitchOff; } set { m_AllowSwitchOff = value; } }

        /// <summary>The active toggles that name this group.</summary>
        private List<Toggle> Toggles() { return new List<Toggle>(FindObjectsOfType<Toggle>()).FindAll(t => t.group == this && t.isActiveAndEnabled); }

        /// <summary>Turns every other toggle of the group off.</summary>
        public void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
        {
            // This stub turns the others off without checking that the toggle belongs to this
            // group, unlike UnityEngine.UI, which throws when it does not.
            foreach (Toggle other in Toggles())
            {
                if (other == toggle) continue;
                if (sendCallback) other.isOn = false;
                else other.SetIsOnWithoutNotify(false);
            }
        }

        public bool AnyTogglesOn() { return Toggles().Exists(t => t.isOn); }
    }
}
