using TMPro;
using UnityEngine;

namespace MapEditor
{
    /// <summary>
    /// Drop-down of map types (Map.MapType member names), shaped like BackgroundPopup.
    /// </summary>
    public class MapTypePopup : MonoBehaviour
    {
        public TextMeshProUGUI fieldText;

        public RectTransform options;

        /// <summary>
        /// Shows the type of the map the region made; setting it would mark the new map unsaved.
        /// </summary>
        private void Start()
        {
            SetTextOnly(Region.Instance.map.Type.ToString());
        }

        /// <summary>
        /// Only updates the label and closes the list; the map's type stays as it was.
        /// </summary>
        public void SetTextOnly(string text)
        {
            fieldText.text = LanguageManager.Instance.GetString(text);

            Close();
        }

        /// <summary>
        /// Sets the map's type (a Map.MapType member name), which reloads the chunks, then the
        /// label.
        /// </summary>
        public void SetText(string text)
        {
            MapEditorManager.Instance.SetMapType(text);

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
