/*
 * Provides the shared, searchable item picker. Awake builds one row per collectable item that has
 * an icon, and also adds placeholders when includePlaceholders is set. Open stores the caller and
 * a category filter and refreshes the visible rows through Search. Select returns the choice to
 * the caller, and Cancel tells the caller that nothing was chosen.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace RiseUtils
{
    public class SelectItem : MonoBehaviour
    {
        public enum Filter
        {
            None,
            Weapons,
            Ammo,
            HeadEquip,
            ChestEquip,
            PantsEquip,
            BackEquip,
            WeaponsTools,
            MainHand,
        }
        public TMP_InputField searchInput;
        public RectTransform content;
        public ItemPickSelect itemPickPrefab;
        /// <summary>
        /// Read in Awake only, so changing it later does not change the rows.
        /// </summary>
        public bool includePlaceholders;
        private List<ItemPickSelect> items = new List<ItemPickSelect>();

        /// <summary>
        /// Applied by Search together with the text query. Each Open sets it, and the one-argument
        /// Open resets it to None.
        /// </summary>
        private Filter currentFilter;

        private IItemSelectCaller caller;

        /// <summary>
        /// Awake registers the singleton and hides the picker first. At that point no caller is
        /// set, so Cancel only deactivates it.
        /// </summary>
        private void Awake()
        {
            instance = this;
            Cancel();
            List<Item> rList = new List<Item>();
            foreach (Item i in ItemDatabase.Instance.items.Values)
            {
                rList.Add(i);
            }
            // Sorts by runtime type name, so items of the same class are grouped together.
            rList.Sort((a, b) =>
            {
                return a.GetType().Name.CompareTo(b.GetType().Name);
            });


            foreach (Item i in rList)
            {
                // Items without an icon never get a row.
                if (i.inventoryIcon != null)
                {
                    // && binds tighter than ||, so this reads collectable || (includePlaceholders
                    // && is Placeholder): every collectable item qualifies, and a placeholder
                    // qualifies only when the flag is set.
                    if (i.collectable || includePlaceholders && i is Placeholder) {
                        ItemPickSelect item = Instantiate(itemPickPrefab, content, false);
                        item.SetItem(i);
                        items.Add(item);
                    }
                }
            }
        }

        public void Search()
        {
            for (int i = 0; i < items.Count; i++)
            {
                // A row must pass both tests. The text test works like the entity picker: a blank
                // query passes, otherwise the localized "item.<itemName>.name" must contain the
                // query in any letter case. Then the category test below decides.
                if (searchInput.text.Trim() == "" || LanguageManager.Instance.GetString("item." + items[i].Item.itemName + ".name").ContainsIgnoreCase(searchInput.text))
                {
                    if (currentFilter == Filter.None)
                    {
                        items[i].gameObject.SetActive(true);
                    }
                    else if (currentFilter == Filter.Weapons)
                    {
                        if (items[i].Item is Weapon)
                        {
                            items[i].gameObject.SetActive(true);
                        }
                        else
                        {
                            items[i].gameObject.SetActive(false);
                        }
                    }
                    else if (currentFilter == Filter.WeaponsTools)
                    {
                        if (items[i].Item is Weapon || items[i].Item is ToolItem)
                        {
                            items[i].gameObject.SetActive(true);
                        }
                        else
                        {
                            items[i].gameObject.SetActive(false);
                        }
                    } else if (currentFilter == Filter.MainHand)
                    {
                        // MainHand widens WeaponsTools by also accepting Misc items.
                        if (items[i].Item is Weapon || items[i].Item is ToolItem || items[i].Item is Misc)
                        {
                            items[i].gameObject.SetActive(true);
                        }
                        else
                        {
                            items[i].gameObject.SetActive(false);
                        }
                    }
                    else if (currentFilter == Filter.Ammo)
                    {
                        if (items[i].Item is Ammo)
                        {
                            items[i].gameObject.SetActive(true);
                        }
                        else
                        {
                            items[i].gameObject.SetActive(false);
                        }
                    } else if (currentFilter == Filter.HeadEquip)
                    {
                        // Each armor slot filter needs the item to be Armor and its armorType to
                        // match that slot, so armor for another slot is hidden.
                        if (items[i].Item is Armor && (items[i].Item as Armor).armorType == ArmorType.Head)
                        {
                            items[i].gameObject.SetActive(true);
                        }
                        else
                        {
                            items[i].gameObject.SetActive(false);
                        }
                    } else if (currentFilter == Filter.ChestEquip)
                    {
                        if (items[i].Item is Armor && (items[i].Item as Armor).armorType == ArmorType.Chest)
                        {
                            items[i].gameObject.SetActive(true);
                        }
                        else
                        {
                            items[i].gameObject.SetActive(false);
                        }
                    } else if (currentFilter == Filter.PantsEquip)
                    {
                        if (items[i].Item is Armor && (items[i].Item as Armor).armorType == ArmorType.Pants)
                        {
                            items[i].gameObject.SetActive(true);
                        }
                        else
                        {
                            items[i].gameObject.SetActive(false);
                        }
                    } else if (currentFilter == Filter.BackEquip)
                    {
                        if (items[i].Item is Armor && (items[i].Item as Armor).armorType == ArmorType.Back)
                        {
                            items[i].gameObject.SetActive(true);
                        }
                        else
                        {
                            items[i].gameObject.SetActive(false);
                        }
                    }
                }
                else
                {
                    items[i].gameObject.SetActive(false);
                }
            }
        }

        public void Open(IItemSelectCaller caller)
        {
            currentFilter = Filter.None;
            this.caller = caller;
            searchInput.text = "";
            // Search runs before the picker is shown, so no rows from the previous query or filter
            // are visible when it opens.
            Search();
            gameObject.SetActive(true);
            searchInput.ActivateInputField();
        }

        public void Open(IItemSelectCaller caller, Filter filter)
        {
            currentFilter = filter;
            this.caller = caller;
            searchInput.text = "";
            Search();
            gameObject.SetActive(true);
            searchInput.ActivateInputField();
        }

        /// <summary>
        /// Hides the picker without calling SelectionCanceled, which is only reached through
        /// Cancel.
        /// </summary>
        public void Select(Item item)
        {
            caller.Select(item);
            gameObject.SetActive(false);
        }

        public void Cancel()
        {
            // Only a visible picker notifies the caller, so calling Cancel again after it has
            // closed does nothing.
            if (gameObject.activeInHierarchy)
            {
                if (caller != null)
                    caller.SelectionCanceled();
                gameObject.SetActive(false);
            }
        }

        #region Singleton

        private static SelectItem instance;
        public static SelectItem Instance => instance;

        #endregion
    }
}
