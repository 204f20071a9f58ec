/*
 * One row of a chest's spawn list, tied to the itemsToSpawn entry at its own sibling index. It
 * shows the item icon, min and max counts and a chance in percent. User edits are written back
 * into that entry, and the chest inspector resaves the map after each change. Item choice goes
 * through the shared selection window, which calls Select or SelectionCanceled.
 */
using EntityManager;
using RiseUtils;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace MapEditor
{
    public class ChestSlot : MonoBehaviour, IDrawer, RiseUtils.IItemSelectCaller
    {
        public Image icon;
        public TMP_InputField min;
        public TMP_InputField max;
        public TMP_InputField chance;

        public TooltipCaller tooltipCaller;

        /// <summary>
        /// Edits below read the entry, change it and assign it back through this setter.
        /// </summary>
        ItemIdContainer ItemIdContainer
        {
            get
            {
                // The sibling index must equal the list index, so the slots must be the content's
                // first children in list order.
                int siblingIndex = transform.GetSiblingIndex();

                return chestInspector.WorldItem.itemsToSpawn[siblingIndex];
            }
            set
            {
                chestInspector.WorldItem.itemsToSpawn[transform.GetSiblingIndex()] = value;
            }
        }

        [HideInInspector]
        public ChestInspector chestInspector;

        public void Select(Item item)
        {
            var itemIdContainer = ItemIdContainer;

            // Replacing an existing item keeps its counts and chance; a first choice starts at 1
            // to 1 with chance 1, shown as 100.
            if (itemIdContainer.id != 0)
            {
                ItemIdContainer = new ItemIdContainer(item.id, itemIdContainer.min, itemIdContainer.max, itemIdContainer.chance);
            }
            else
            {
                ItemIdContainer = new ItemIdContainer(item.id, 1, 1, 1);
            }
            Evaluate();

            chestInspector.Resave();
        }

        public void Evaluate()
        {
            // An id of 0 means no item was picked, e.g. a canceled selection right after AddItem,
            // so the entry and the slot are removed.
            if (ItemIdContainer.id == 0)
            {
                DeleteItem();
                return;
            }

            var itemIdContainer = ItemIdContainer;
            
            var item = ItemDatabase.Instance.GetItem(ItemIdContainer.id);

            icon.sprite = item.inventoryIcon;

            if (item.stackable)
            {
                min.interactable = true;
                max.interactable = true;
            }
            else
            {
                min.interactable = false;
                max.interactable = false;
                // Non-stackable items are forced to exactly one.
                itemIdContainer.min = 1;
                itemIdContainer.max = 1;
            }

            ItemIdContainer = itemIdContainer;

            min.text = itemIdContainer.min.ToString();
            max.text = itemIdContainer.max.ToString();
            // Chance is stored as a fraction and shown as a percentage: 0.25 displays as 25.
            chance.text = (itemIdContainer.chance * 100).ToString();

            icon.enabled = true;
            icon.color = Color.white;

            tooltipCaller.langCode = item.itemName + " Name";
        }

        public void ChangeMin()
        {
            int i;

            if (!int.TryParse(min.text, out i))
            {
                // Unparsable input restores the stored value and saves nothing.
                min.text = ItemIdContainer.min.ToString();
                return;
            }

            // Counts below 1 are raised to 1; min is not compared with max.
            if (i < 1)
            {
                i = 1;
            }

            var idContainer = ItemIdContainer;
            idContainer.min = i;

            ItemIdContainer = idContainer;

            chestInspector.Resave();
        }

        public void ChangeMax()
        {
            int i;

            if (!int.TryParse(max.text, out i))
            {
                max.text = ItemIdContainer.max.ToString();
                return;
            }
            
            var idContainer = ItemIdContainer;
            
            if (i < 1)
            {
                i = 1;
            }
            idContainer.max = i;

            ItemIdContainer = idContainer;

            chestInspector.Resave();
        }

        public void ChangeChance()
        {
            var idContainer = ItemIdContainer;

            // Tries the current culture, then the invariant one, so 12,5 under a comma-decimal
            // culture and 12.5 both parse. Only a decimal point is allowed, so input with a sign
            // fails and restores the old text.
            if (float.TryParse(chance.text, NumberStyles.AllowDecimalPoint, CultureInfo.CurrentCulture, out float fl) ||
                float.TryParse(chance.text, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out fl))
            {
                if (fl < 0)
                {
                    fl = 0;
                }

                // An entry of 12.5 is stored as 0.125.
                idContainer.chance = fl / 100f;

                ItemIdContainer = idContainer;

                chestInspector.Resave();
            }
            else
            {
                chance.text = (idContainer.chance * 100).ToString();
            }
        }

        public string FieldName
        {
            get
            {
                return "chest";
            }
        }

        public void Clear()
        {
            Inspector.Instance.ToPool(this);
        }

        public void ChangeItem()
        {
            SelectItem.Instance.Open(this);
        }

        public void SelectionCanceled()
        {
            Evaluate();
        }

        public void DeleteItem()
        {
            int siblingIndex = transform.GetSiblingIndex();

            // The bounds check lets a slot whose entry is already gone still be pooled and
            // resaved.
            if (siblingIndex >= 0 && chestInspector.WorldItem.itemsToSpawn != null &&  siblingIndex < chestInspector.WorldItem.itemsToSpawn.Count)
            {
                chestInspector.WorldItem.itemsToSpawn.RemoveAt(siblingIndex);
            }

            Clear();

            chestInspector.Resave();
        }
    }
}
