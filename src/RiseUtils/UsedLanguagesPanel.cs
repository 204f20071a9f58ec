/*
 * Keeps the list of languages in use, stored in PlayerPrefs as one comma-separated string. Start
 * fills the dropdown with every known language and rebuilds the rows from the stored string, or
 * from two defaults on first run. Adding and deleting rows rewrite the stored string and raise
 * LanguageAdded or LanguageDeleted. The row text is the only record of each language name.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;

namespace RiseUtils
{
    public class UsedLanguagesPanel : SidePanel
    {
        public RectTransform content;
        public UsedLanguage usedLanguagePrefab;
        public TMP_Dropdown language;
        [HideInInspector] public List<UsedLanguage> usedLanguages = new List<UsedLanguage>();

        public delegate void LanguageChangedDelegate(string language);

        public event LanguageChangedDelegate LanguageDeleted;
        public event LanguageChangedDelegate LanguageAdded;

        void Start()
        {
            string[] languages = LanguageManager.Instance.GetAllLanguages();
            List<TMP_Dropdown.OptionData> optionsList = new List<TMP_Dropdown.OptionData>();
            foreach (string l in languages)
            {
                optionsList.Add(new TMP_Dropdown.OptionData(l));
            }

            language.AddOptions(optionsList);

            // On first run there is no stored key, so "english" and "brazilian" are added and
            // saved right away.
            if (PlayerPrefs.HasKey("RiseTalkUsedLanguages"))
            {
                string[] langs = PlayerPrefs.GetString("RiseTalkUsedLanguages").Split(',');
                foreach (string l in langs)
                {
                    AddUsedLanguage(l);
                }
            }
            else
            {
                AddUsedLanguage("english");
                AddUsedLanguage("brazilian");
                SaveLanguages();
            }
        }

        /// <summary>
        /// Joins the row texts in list order, so rows "english" and "brazilian" give
        /// "english,brazilian". An empty list leaves the stored value unchanged.
        /// </summary>
        void SaveLanguages()
        {
            if (usedLanguages.Count > 0)
            {
                StringBuilder b = new StringBuilder();
                b.Append(usedLanguages[0].text.text);
                for (int i = 1; i < usedLanguages.Count; i++)
                {
                    b.Append(",");
                    b.Append(usedLanguages[i].text.text);
                }

                PlayerPrefs.SetString("RiseTalkUsedLanguages", b.ToString());
            }
        }

        public void AddUsedLanguage()
        {
            // Saves and raises LanguageAdded only when the dropdown's language was not already
            // listed.
            if (AddUsedLanguage(language.options[language.value].text))
            {
                SaveLanguages();
                LanguageAdded?.Invoke(language.options[language.value].text);
            }
        }

        private bool AddUsedLanguage(string lang)
        {
            // Duplicates are detected by comparing the displayed text of each row; a duplicate
            // adds nothing and returns false.
            if (usedLanguages.Any(x => x.text.text == lang))
            {
                return false;
            }

            UsedLanguage u = Instantiate(usedLanguagePrefab, content, false);
            u.SetValue(lang);
            u.UsedLanguagesPanel = this;
            usedLanguages.Add(u);
            return true;
        }

        public List<TMP_Dropdown.OptionData> GetUsedLanguages()
        {
            List<TMP_Dropdown.OptionData> usedLangs = new List<TMP_Dropdown.OptionData>();
            foreach (UsedLanguage ul in usedLanguages)
            {
                usedLangs.Add(new TMP_Dropdown.OptionData(ul.text.text));
            }

            // Returns the names sorted by text, not in the order they were added.
            usedLangs = usedLangs.OrderBy(x => x.text).ToList();

            return usedLangs;
        }

        public void Delete(UsedLanguage usedLanguage)
        {
            // The last remaining language can never be deleted; the request is ignored.
            if (usedLanguages.Count > 1)
            {
                usedLanguages.Remove(usedLanguage);
                // The event receives the removed row's text; Destroy only takes effect at the end
                // of the frame.
                LanguageDeleted?.Invoke(usedLanguage.text.text);
                Destroy(usedLanguage.gameObject);
                SaveLanguages();
            }
        }
    }
}
