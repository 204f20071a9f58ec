/*
 * Shows the display name of the current language in a text element, read from the manager's
 * options dropdown.
 */
using System.Collections;
using TMPro;
using UnityEngine;

namespace RiseUtils
{
    public class LanguageViewer : MonoBehaviour
    {
        public TextMeshProUGUI text;

        /// <summary>
        /// Start is a coroutine that waits one frame before the first read, so other components'
        /// Start methods from the same frame have already run.
        /// </summary>
        IEnumerator Start()
        {
            yield return null;
            UpdateText();
        }

        public void UpdateText()
        {
            text.text = RiseUtilsManager.Instance.CurrentLanguage;
        }
    }
}
