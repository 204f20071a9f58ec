using UnityEngine;

namespace MapEditor {
    /// <summary>
    /// Most recently used item picks, kept as child objects with sibling index 0 as the newest and
    /// at most maxItems entries.
    /// </summary>
    public class LastUsedItems : MonoBehaviour {
        public int maxItems = 16;
        public GameObject itemPickPrefab;

        private void Start() {
            MapEditorManager.Instance.lastUsedItems = this;
        }

        /// <summary>
        /// A repeat use only moves the existing entry to the front, so the list never holds
        /// duplicates.
        /// </summary>
        public void AddLastUsed(Item item) {
            // look if its already on the array, if so move on top, if not then create new one on top
            for (int i = 0; i < transform.childCount; i++) {
                ItemPickMap itemPick = transform.GetChild(i).GetComponent<ItemPickMap>();
                if (itemPick.Item == item) {
                    itemPick.transform.SetSiblingIndex(0);
                    return;
                }
            }

            // if not found, then create a new one
            if (transform.childCount < maxItems) {
                GameObject itemObj = Instantiate(itemPickPrefab);
                ItemPickMap itemPick = itemObj.GetComponent<ItemPickMap>();
                itemPick.SetItem(item);
                itemPick.lastUsedFlag = true;
                itemObj.transform.SetParent(transform, false);
                itemObj.transform.SetSiblingIndex(0);
            }
            else {
                // When the list is full, the oldest entry (the last child) is reused for the new
                // item and moved to the front instead of creating another object.
                Transform lastItem = transform.GetChild(transform.childCount - 1);
                lastItem.GetComponent<ItemPickMap>().SetItem(item);
                lastItem.SetSiblingIndex(0);
            }
        }
    }
}
