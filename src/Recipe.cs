/*
 * Displays one item entry in a CraftWindow list and decides whether it can be crafted. Setting
 * Item refreshes the icon, the localized name (key "item.<itemName>.name") and the description
 * caller. CheckCraftable then dims the icon to 30% alpha and clears Craftable if any check fails.
 * Remove hands the entry back to the window's pool.
 */
using UnityEngine;
using UnityEngine.UI;

using TMPro;

public class Recipe : MonoBehaviour
{
    public Image icon;
    public TextMeshProUGUI nameField;
    public ItemDescriptionCaller caller;

    bool craftable;
    public bool Craftable
    {
        get
        {
            return craftable;
        }
    }

    Item item;

    [HideInInspector]
    public CraftWindow craftWindow;

    public void Remove()
    {
        craftWindow.SetRecipeToPool(this);
    }

    public Item Item
    {
        get
        {
            return item;
        }
        set
        {
            item = value;
            if (caller)
                caller.item = value;

            icon.sprite = item.inventoryIcon;
            nameField.text = LanguageManager.Instance.GetString("item." + item.itemName + ".name");
        }
    }

    /// <summary>
    /// Checks run in order and stop at the first failure: the required technology, then every
    /// recipe ingredient quantity through craftWindow, then the depth rule for item id 5319. Full
    /// opacity is restored only when all of them pass.
    /// </summary>
    public void CheckCraftable()
    {
        if (!GameManager.Instance.player.HasTechnology(Item.requiredTech))
        {
            icon.color = new Color(1, 1, 1, .3f);
            craftable = false;

            return;
        }

        for (int i = 0; i < Item.recipe.Count; i++)
        {
            if (!craftWindow.HaveQuantity(Item.recipe[i].item, Item.recipe[i].quantity))
            {
                icon.color = new Color(1, 1, 1, .3f);
                craftable = false;

                return;
            }
        }

        if (Item.id == 5319 && GameManager.Instance.player.Entity.SwimController.GetDeepness() == EntityManager.LiquidDeepness.Feet)
        {
            icon.color = new Color(1, 1, 1, .3f);
            craftable = false;
            return;
        }


        icon.color = new Color(1, 1, 1);
        craftable = true;
    }

    public void Click()
    {
        AudioManager.Instance.Click();
    }
}
