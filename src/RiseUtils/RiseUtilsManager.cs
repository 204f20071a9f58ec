/*
 * Holds a single scene-wide access point to the shared panels and the two language dropdowns.
 * Other components read the current and reference language through it and raise the
 * language-change events through it. The first instance to reach Awake becomes Instance, and later
 * copies destroy their own GameObject.
 */
using UnityEngine;
using UnityEngine.Events;

namespace RiseUtils
{
    public class RiseUtilsManager: MonoBehaviour
    {
        public ColorPickerWindow colorPicker;
        public OptionsPanel optionsPanel;
        public UsedLanguagesPanel usedLanguagesPanel;
        public VariablesPanel variablesPanel;

        public UnityEvent OnLanguageChanged;
        public UnityEvent OnRefLanguageChanged;


        /// <summary>
        /// Returns the visible text of the selected option in the options panel's current-language
        /// dropdown, not a code.
        /// </summary>
        public string CurrentLanguage => optionsPanel.currentLanguage.options[optionsPanel.currentLanguage.value].text;
        public string ReferenceLanguage => optionsPanel.referenceLanguage.options[optionsPanel.referenceLanguage.value].text;
        public string CurrentLanguageCode => optionsPanel.CurrentLanguageCode;
        public string ReferenceLanguageCode => optionsPanel.ReferenceLanguageCode;
        public bool ShowReference => optionsPanel.showReference.isOn;

        public void InvokeLanguageChanged()
        {
            // The options panel is told first, so it has handled the change before any
            // OnLanguageChanged subscriber runs.
            optionsPanel.OnCurrentLanguageChanged();
            OnLanguageChanged.Invoke();
        }

        public void InvokeRefLanguageChanged()
        {
            OnRefLanguageChanged.Invoke();
        }

        public void Clear()
        {
            // Only clears the variables panel when one is assigned, because Unity treats a missing
            // or destroyed object as false.
            if(variablesPanel)
            {
                variablesPanel.Clear();
            }
        }

        #region Singleton

        private static RiseUtilsManager instance;
        public static RiseUtilsManager Instance => instance;

        /// <summary>
        /// The first instance wins; a second manager destroys its whole GameObject and returns
        /// before overwriting Instance.
        /// </summary>
        void Awake()
        {
            if (instance != null)
            {
                Destroy(gameObject);
                return;
            }

            instance = this;
        }

        #endregion
    }
}
