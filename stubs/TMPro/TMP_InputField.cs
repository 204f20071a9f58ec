// Stand-in for TextMeshPro's TMP_InputField: setting text raises onValueChanged; selecting focuses the field (onSelect),
// deselecting or DeactivateInputField ends the edit (onEndEdit, onDeselect); submit ends it with onSubmit. Nothing is drawn.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable, IPointerClickHandler, ISubmitHandler
    {
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }

        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SelectionEvent : UnityEvent<string> { }

        [SerializeField] protected string m_Text = string.Empty;
        [SerializeField] protected ContentType m_ContentType = ContentType.Standard;
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public SubmitEvent onEndEdit = new SubmitEvent();
        public SubmitEvent onSubmit = new SubmitEvent();
        public SelectionEvent onSelect = new SelectionEvent();
        public SelectionEvent onDeselect = new SelectionEvent();

        private int m_CaretPosition;
        private int m_SelectionAnchorPosition;

        public string text
        {
            get { return m_Text; }
            set
            {
                value = value ?? string.Empty;
                if (m_Text == value) return;
                m_Text = value;
                m_CaretPosition = Mathf.Min(m_CaretPosition, m_Text.Length);
                m_SelectionAnchorPosition = Mathf.Min(m_SelectionAnchorPosition, m_Text.Length);
                onValueChanged.Invoke(m_Text);
            }
        }

        // Like the engine's field, it makes its caret object the first time it is enabled.
        protected override void OnEnable()
        {
            base.OnEnable();
            if (GetComponentInChildren<TMP_SelectionCaret>(true) != null) return;
            GameObject caret = new GameObject("Caret", typeof(RectTransform), typeof(TMP_SelectionCaret));
            caret.layer = gameObject.layer;
            caret.transform.SetParent(transform, false);
            caret.transform.SetAsFirstSibling();
            caret.GetComponent<TMP_SelectionCaret>().raycastTarget = false;
        }

        /// <summary>
        /// The content type is only stored. The text setter never filters characters by it, whereas
        /// the TextMeshPro field checks text it is given against its content type.
        /// </summary>
        public ContentType contentType { get { return m_ContentType; } set { m_ContentType = value; } }

        public bool isFocused { get; private set; }

        public void ActivateInputField()
        {
            if (isFocused || !isActiveAndEnabled || !IsInteractable()) return;
            if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject != gameObject)
                EventSystem.current.SetSelectedGameObject(gameObject);
            // Focus takes effect at once here. The TextMeshPro field waits until its next update
            // to activate, so there isFocused turns true a frame later.
            isFocused = true;
        }

        public void DeactivateInputField()
        {
            if (!isFocused) return;
            isFocused = false;
            onEndEdit.Invoke(m_Text);
        }

        /// <summary>Puts the caret after the last character; with shift the selection stretches to it instead.</summary>
        public void MoveTextEnd(bool shift)
        {
            m_CaretPosition = m_Text.Length;
            if (!shift) m_SelectionAnchorPosition = m_CaretPosition;
        }

        public override void OnSelect(BaseEventData eventData)
        {
            onSelect.Invoke(m_Text);
            ActivateInputField();
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            DeactivateInputField();
            onDeselect.Invoke(m_Text);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            ActivateInputField();
        }

        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (!IsActive() || !IsInteractable()) return;
            if (!isFocused) { ActivateInputField(); return; }
            onSubmit.Invoke(m_Text);
            DeactivateInputField();
        }
    }
}
