/*
 * Works around an input field display problem. UpdateInput pins the selection caret's anchors to
 * the bottom-left corner and activates then deactivates the field to make it refresh. Select and
 * Deselect show and hide the caret, which is found in Start, so no method may be called before
 * Start.
 */
using TMPro;
using UnityEngine;

namespace RiseTalkEditor
{
    public class InputBugHandler : MonoBehaviour
    {
        public TMP_InputField inputField;
        private TMP_SelectionCaret caret;

        private void Start()
        {
            caret = GetComponentInChildren<TMP_SelectionCaret>();
        }

        public void UpdateInput()
        {
            caret.rectTransform.anchorMin = Vector2.zero;
            caret.rectTransform.anchorMax = Vector2.zero;

            inputField.ActivateInputField();
            inputField.DeactivateInputField();
        }

        public void Select()
        {
            caret.enabled = true;
        }
        public void Deselect()
        {
            caret.enabled = false;
        }
    }
}
