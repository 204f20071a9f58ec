// Stand-in for UnityEngine.UI.InputField: setting text raises onValueChanged; submitting raises onSubmit, ending the edit onEndEdit, with the text.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class InputField : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] protected string m_Text = string.Empty;
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public SubmitEvent onEndEdit = new SubmitEvent();
        public SubmitEvent onSubmit = new SubmitEvent();

        public string text
        {
            get { return m_Text; }
            set
            {
                value = value ?? string.Empty;
                if (m_Text == value) return;
                m_Text = value;
                onValueChanged.Invoke(m_Text);
            }
        }

        public bool isFocused { get; private set; }

        public void ActivateInputField()
        {
            if (!isActiveAndEnabled || !IsInteractable()) return;
            if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject != gameObject)
                EventSystem.current.SetSelectedGameObject(gameObject);
            // Focus is set at once. Unity's InputField waits until its next update to activate, so
            // there isFocused becomes true a frame later.
            isFocused = true;
        }

        public void DeactivateInputField()
        {
            if (!isFocused) return;
            isFocused = false;
            onEndEdit.Invoke(m_Text);
        }

        public override void OnSelect(BaseEventData eventData) { ActivateInputField(); }
        public override void OnDeselect(BaseEventData eventData) { DeactivateInputField(); }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            ActivateInputField();
        }

        /// <summary>Submit (Enter) ends the edit: onSubmit then onEndEdit receive the text.</summary>
        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (!isFocused) { ActivateInputField(); return; }
            onSubmit.Invoke(m_Text);
            DeactivateInputField();
        }
    }
}
