/*
 * Stores the item chosen in the shared SelectItem picker and raises ItemChanged when one is
 * chosen.
 */
using UnityEngine;
using UnityEngine.Events;

namespace RiseUtils
{
    public class SelectItemCaller : MonoBehaviour, IItemSelectCaller
    {
        public UnityEvent ItemChanged;

        private Item item;

        public Item Item => item;


        public void OpenSelectItem()
        {
            SelectItem.Instance.Open(this);
        }

        public void Select(Item item)
        {
            this.item = item;

            ItemChanged.Invoke();
        }

        /// <summary>
        /// Cancelling does nothing here, so the previously chosen item and its display stay as they
        /// were.
        /// </summary>
        public void SelectionCanceled()
        {
            return;
        }
    }
}
