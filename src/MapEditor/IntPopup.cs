/*
 * Integer field whose value is stored in its label text, with a drop-down of options and step
 * buttons. Every change path updates the text and then calls MapEditorManager.UpdatePlaceItem, so
 * the active tool rebuilds its brush from the new value.
 */
using TMPro;
using UnityEngine;

namespace MapEditor
{
    public class IntPopup : MonoBehaviour
    {
        public TextMeshProUGUI fieldText;
        public RectTransform options;

        /// <summary>
        /// Bounds apply only to the step buttons. SetText writes whatever option text it is given.
        /// </summary>
        public int min = 1;
        public int max = 20;

        public void SetText(string text)
        {
            fieldText.text = text;
            // Closes the list before the brush is rebuilt.
            Close();

            MapEditorManager.Instance.UpdatePlaceItem();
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
            options.gameObject.SetActive(!this.options.gameObject.activeInHierarchy);
        }

        public int GetValue()
        {
            // int.Parse throws a FormatException if the text is not an integer.
            return int.Parse(fieldText.text);
        }

        public void IncreaseValue()
        {
            int value = int.Parse(fieldText.text);
            // Clamped to the bounds, so at the default maximum of 20 an increase leaves 20.
            value = Mathf.Clamp(value + 1, min, max);

            fieldText.text = value.ToString();

            MapEditorManager.Instance.UpdatePlaceItem();
        }

        public void DecreaseValue()
        {
            int value = int.Parse(fieldText.text);
            // At the default minimum of 1 a decrease leaves 1.
            value = Mathf.Clamp(value - 1, min, max);

            fieldText.text = value.ToString();

            MapEditorManager.Instance.UpdatePlaceItem();
        }
    }
}
