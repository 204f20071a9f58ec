/*
 * One row in the used-languages list, showing a language name and forwarding its own deletion to
 * the panel that created it.
 */
using TMPro;
using UnityEngine;

namespace RiseUtils
{
    public class UsedLanguage : MonoBehaviour
    {
        public TextMeshProUGUI text;

        public UsedLanguagesPanel UsedLanguagesPanel { get; set; }

        public void SetValue(string value)
        {
            text.text = value;
        }

        /// <summary>
        /// UsedLanguagesPanel must be set first; the panel does this when it creates the row.
        /// </summary>
        public void Delete()
        {
            UsedLanguagesPanel.Delete(this);
        }
    }
}
