/*
 * Hotbar slot that registers with MenuManager as a main or secondary hand slot under hotbarNumber
 * and filters dropped items: armor and ore never fit, ammo only goes in the secondary hand, and
 * two-handed weapons block the other hand. Accepted clicks go to ItemSlot and refresh the held
 * item when this hotbar is selected.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class HotbarSlot : ItemSlot {

    public enum HotbarType
    {
        MainSlot = 0,
        SecondarySlot = 1
    }

    public HotbarType type;
    public int hotbarNumber;

    void Start()
    {
        switch (type)
        {
            case HotbarType.MainSlot:
                MenuManager.Instance.SetHotbar(hotbarNumber, this);
                break;
            case HotbarType.SecondarySlot:
                MenuManager.Instance.SetSecondaryHotbar(hotbarNumber, this);
                break;
        }
    }

    /// <summary>
    /// Great hammers, great swords and spears always need both hands; a bow does unless the other
    /// item is ammo.
    /// </summary>
    private static bool NeedsBothHands(Item weaponItem, Item otherItem)
    {
        Weapon weapon = weaponItem as Weapon;
        if (weapon == null)
            return false;
        return weapon.weaponType == WeaponType.GreatHammer
            || weapon.weaponType == WeaponType.GreatSword
            || weapon.weaponType == WeaponType.Spear
            || (weapon.weaponType == WeaponType.Bow && !(otherItem is Ammo));
    }

    public override void OnPointerClick(PointerEventData eventData)
    {
        ItemStack current = ItemStack;
        if (MenuManager.Instance.DraggingItem)
        {
            ItemStack mainStack = MenuManager.Instance.GetHotbar(hotbarNumber).ItemStack;
            ItemStack secondaryStack = MenuManager.Instance.GetSecondaryHotbar(hotbarNumber).ItemStack;
            Item dragged = MenuManager.Instance.DraggingItem.Item;

            if (dragged is Armor || dragged is Ore)
                return;

            if (type == HotbarType.MainSlot)
            {
                if (dragged is Ammo || (secondaryStack && NeedsBothHands(dragged, secondaryStack.Item)))
                    return;
            }

            if (type == HotbarType.SecondarySlot)
            {
                // The secondary hand takes no consumables, blocks, tools or weapons, and nothing
                // while the main hand holds a two-hander or a consumable, block or misc item.
                if ((mainStack && NeedsBothHands(mainStack.Item, dragged))
                    || dragged is Consumable || dragged is Block || dragged is ToolItem || dragged is Weapon)
                    return;
            }

            if (type == HotbarType.SecondarySlot && mainStack)
            {
                if (mainStack.Item is Consumable || mainStack.Item is Block || mainStack.Item is Misc)
                    return;
            }

            base.OnPointerClick(eventData);
            if (MenuManager.Instance.selectedSlot == hotbarNumber)
                MenuManager.Instance.ItemChanged();
        }
        else if (current)
        {
            base.OnPointerClick(eventData);
            if (MenuManager.Instance.selectedSlot == hotbarNumber)
                MenuManager.Instance.ItemChanged();
        }
    }
}
