/*
 * Shows six equipment slots of an object reached through reflection, and lets the user replace or
 * empty each slot. SetSet binds the target object and one FieldInfo per slot, then fills every
 * icon from the current field values. ChangeItem records a slot number from 1 to 6 and opens the
 * shared SelectItem picker with that slot's filter, passing this inspector as the caller. Select
 * then writes the chosen Item into the field of the recorded slot, and DeleteItem sets a slot's
 * field to null. Each change updates the matching icon and then invokes the stored change
 * callback.
 */
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using RiseUtils;

namespace MapEditor
{
    /// <summary>
    /// Select, ChangeItem and DeleteItem share one slot numbering: 1 main hand (weaponIcon), 2
    /// second hand (ammoIcon), 3 head, 4 chest, 5 pants and 6 back. Any other number changes
    /// nothing.
    /// </summary>
    public class SetInspector : MonoBehaviour ,IDrawer, IItemSelectCaller
    {
        /// <summary>
        /// Each icon shows the item's inventoryIcon while its slot's field holds an item, and is
        /// disabled while the field is null.
        /// </summary>
        public Image weaponIcon;
        public Image ammoIcon;
        public Image headIcon;
        public Image chestIcon;
        public Image pantsIcon;
        public Image backIcon;

        

        Action onChangeAction;

        /// <summary>
        /// Target object whose fields are read and written through the six FieldInfo values below.
        /// Only SetSet assigns them, so SetSet must run before Select, ChangeItem or DeleteItem.
        /// </summary>
        object obj;

        FieldInfo mainHand;
        FieldInfo secondHand;
        FieldInfo head;
        FieldInfo chest;
        FieldInfo pants;
        FieldInfo back;

        /// <summary>
        /// Parameters arrive in the order head, back, chest, pants, which is not the slot numbering
        /// (chest 4, pants 5, back 6), so callers must pass the FieldInfos in parameter order.
        /// Everything is stored before any field is read, so later Select and DeleteItem calls act
        /// on this same object.
        /// </summary>
        public void SetSet (object obj, FieldInfo mainHand, FieldInfo secondHand, FieldInfo head, FieldInfo back, FieldInfo chest, FieldInfo pants, Action onChangeAction)
        {
            this.obj = obj; 
            this.mainHand = mainHand;
            this.secondHand = secondHand;
            this.head = head;
            this.back = back;
            this.chest = chest;
            this.pants = pants;
            this.onChangeAction = onChangeAction;

            object value;

            // Every slot is refreshed the same way: a null field hides the icon, and any other
            // value is read as an Item and its inventoryIcon is shown. This also overwrites icon
            // state left over from an earlier binding.
            value = mainHand.GetValue(obj);
            if (value != null)
            {
                weaponIcon.sprite = (value as Item).inventoryIcon;
                weaponIcon.enabled = true;
            }
            else
            {
                weaponIcon.enabled = false;
            }

            value = secondHand.GetValue(obj);
            if (value != null)
            {
                ammoIcon.sprite = (value as Item).inventoryIcon;
                ammoIcon.enabled = true;
            }
            else
            {
                ammoIcon.enabled = false;
            }

            value = head.GetValue(obj);
            if (value != null)
            {
                headIcon.sprite = (value as Item).inventoryIcon;
                headIcon.enabled = true;
            }
            else
            {
                headIcon.enabled = false;
            }

            value = back.GetValue(obj);
            if (value != null)
            {
                backIcon.sprite = (value as Item).inventoryIcon;
                backIcon.enabled = true;
            }
            else
            {
                backIcon.enabled = false;
            }

            value = chest.GetValue(obj);
            if (value != null)
            {
                chestIcon.sprite = (value as Item).inventoryIcon;
                chestIcon.enabled = true;
            }
            else
            {
                chestIcon.enabled = false;
            }

            value = pants.GetValue(obj);
            if (value != null)
            {
                pantsIcon.sprite = (value as Item).inventoryIcon;
                pantsIcon.enabled = true;
            }
            else
            {
                pantsIcon.enabled = false;
            }
        }

        /// <summary>
        /// Slot chosen by the last ChangeItem call. Select reads it to decide which field the
        /// picked item goes into.
        /// </summary>
        int currentSlot;

        /// <summary>
        /// Callback for the item picker. It writes the item into the field for currentSlot, shows
        /// the item's icon and then fires onChangeAction. For example, after ChangeItem(3) the
        /// picked item goes into the head field and headIcon. If currentSlot is still 0 or lies
        /// outside 1–6, nothing changes.
        /// </summary>
        public void Select(Item item)
        {
            switch (currentSlot)
            {
                //Main
                case 1:
                    mainHand.SetValue(obj, item);
                    weaponIcon.sprite = item.inventoryIcon;
                    weaponIcon.enabled = true;

                    onChangeAction?.Invoke();
                    break;

                //Ammo
                case 2:
                    secondHand.SetValue(obj, item);
                    ammoIcon.sprite = item.inventoryIcon;
                    ammoIcon.enabled = true;

                    onChangeAction?.Invoke();
                    break;

                //Head
                case 3:
                    head.SetValue(obj, item);
                    headIcon.sprite = item.inventoryIcon;
                    headIcon.enabled = true;

                    onChangeAction?.Invoke();
                    break;

                //Chest
                case 4:
                    chest.SetValue(obj, item);
                    chestIcon.sprite = item.inventoryIcon;
                    chestIcon.enabled = true;

                    onChangeAction?.Invoke();
                    break;

                //Pants
                case 5:
                    pants.SetValue(obj, item);
                    pantsIcon.sprite = item.inventoryIcon;
                    pantsIcon.enabled = true;

                    onChangeAction?.Invoke();
                    break;

                //Back
                case 6:
                    back.SetValue(obj, item);
                    backIcon.sprite = item.inventoryIcon;
                    backIcon.enabled = true;

                    onChangeAction?.Invoke();
                    break;
            }
        }

        public void ChangeItem(int slotNumber)
        {
            // The slot must be stored before the picker opens, because Select has no slot argument
            // and reads currentSlot when the choice comes back.
            currentSlot = slotNumber;

            switch (currentSlot)
            {
                //Main
                case 1:
                    SelectItem.Instance.Open(this, SelectItem.Filter.MainHand);
                    break;

                //Ammo
                case 2:
                    SelectItem.Instance.Open(this, SelectItem.Filter.Ammo);
                    break;

                //Head
                case 3:
                    SelectItem.Instance.Open(this, SelectItem.Filter.HeadEquip);
                    break;

                //Chest
                case 4:
                    SelectItem.Instance.Open(this, SelectItem.Filter.ChestEquip);
                    break;

                //Pants
                case 5:
                    SelectItem.Instance.Open(this, SelectItem.Filter.PantsEquip);
                    break;

                //Back
                case 6:
                    SelectItem.Instance.Open(this, SelectItem.Filter.BackEquip);
                    break;
            }
        }

        /// <summary>
        /// Empties a slot directly, without the picker and without touching currentSlot. The field
        /// is set to null, the icon is hidden and onChangeAction fires. Numbers outside 1–6 are
        /// ignored and fire no callback.
        /// </summary>
        public void DeleteItem(int slotNumber)
        {
            switch (slotNumber)
            {
                //Main
                case 1:
                    mainHand.SetValue(obj, null);
                    weaponIcon.enabled = false;

                    onChangeAction?.Invoke();
                    break;

                //Ammo
                case 2:
                    secondHand.SetValue(obj, null);
                    ammoIcon.enabled = false;

                    onChangeAction?.Invoke();
                    break;

                //Head
                case 3:
                    head.SetValue(obj, null);
                    headIcon.enabled = false;

                    onChangeAction?.Invoke();
                    break;

                //Chest
                case 4:
                    chest.SetValue(obj, null);
                    chestIcon.enabled = false;

                    onChangeAction?.Invoke();
                    break;

                //Pants
                case 5:
                    pants.SetValue(obj, null);
                    pantsIcon.enabled = false;

                    onChangeAction?.Invoke();
                    break;

                //Back
                case 6:
                    back.SetValue(obj, null);
                    backIcon.enabled = false;

                    onChangeAction?.Invoke();
                    break;
            }

            
        }

        public void Clear()
        {
            // Hands this drawer back to the Inspector's pool rather than destroying it.
            Inspector.Instance.ToPool(this);
        }

        public string FieldName => "Set";

        /// <summary>
        /// A dismissed picker changes nothing: the field, the icon and currentSlot keep their
        /// previous values.
        /// </summary>
        public void SelectionCanceled()
        {
        }
    }
}
