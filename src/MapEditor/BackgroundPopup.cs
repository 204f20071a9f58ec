/*
 * Drop-down for choosing the map's reference biome: SetText parses the biome name into a BiomeID,
 * stores it on the current map and shows its localized label, while SetTextOnly changes only the
 * label. Both hide the option list afterwards, and Open, Close and Toogle switch that list's
 * active state.
 */
using RiseUtils;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MapEditor
{
    public class BackgroundPopup : MonoBehaviour
    {
        public string initialBiome;
        public TextMeshProUGUI fieldText;

        public RectTransform options;

        private void Start()
        {
            SetText(initialBiome);
        }

        public void SetTextOnly(string text)
        {
            fieldText.text = LanguageManager.Instance.GetString(text);

            Close();
        }

        public void SetText(string text)
        {
            // Enum.Parse throws unless text is exactly a BiomeID member name, so option buttons
            // must pass those names.
            Region.Instance.map.ReferenceBiome = (BiomeID)Enum.Parse(typeof(BiomeID), text);

            fieldText.text = LanguageManager.Instance.GetString(text);

            Close();
        }

        public void Open()
        {
            options.gameObject.SetActive(true);
        }

        public void Close()
        {
            options.gameObject.SetActive(false);
        }

        public void Toogle()
        {
            options.gameObject.SetActive(!options.gameObject.activeInHierarchy);
        }
    }
}
