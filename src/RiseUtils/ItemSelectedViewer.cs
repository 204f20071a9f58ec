/*
 * Shows which item a SelectItemCaller currently holds. When there is an item, it shows the item's
 * localized name and its icon and hides the prompt label. When there is none, it shows the prompt
 * label instead. UpdateSelectedItem runs once in Awake and again whenever something calls it, for
 * example a listener on the caller's ItemChanged event.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace RiseUtils
{
    public class ItemSelectedViewer : MonoBehaviour
    {
        public SelectItemCaller selectItemCaller;
        public TextMeshProUGUI selectItemLabel;
        public TextMeshProUGUI itemName;
        public UnityEngine.UI.Image itemIcon;

        /// <summary>
        /// Runs the refresh at Awake, when the caller usually holds no item yet, so the viewer
        /// starts in its empty state.
        /// </summary>
        void Awake() =>
            UpdateSelectedItem();

        public void UpdateSelectedItem()
        {
            if (selectItemCaller.Item != null)
            {
                // Builds the localization key from the item's name, so an itemName of "sword"
                // looks up "item.sword.name".
                itemName.text = LanguageManager.Instance.GetString("item." + selectItemCaller.Item.itemName + ".name");
                if (selectItemCaller.Item.Category == Category.Quest)
                    itemName.text += " - Quest";
                itemIcon.sprite = selectItemCaller.Item.inventoryIcon;

                // The prompt label and the name/icon pair are always toggled opposite to each
                // other, here and in Hide.
                selectItemLabel.gameObject.SetActive(false);
                itemName.gameObject.SetActive(true);
                itemIcon.gameObject.SetActive(true);
            }
            else
            {
                Hide();
            }
        }

        void Hide()
        {
            selectItemLabel.gameObject.SetActive(true);
            itemName.gameObject.SetActive(false);
            itemIcon.gameObject.SetActive(false);
        }
    }
}
