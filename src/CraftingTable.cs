/*
 * Opens and closes a crafting window for a placed crafting table through MenuManager. It tracks
 * the open CraftWindow so that a second interaction closes it, and Closed clears that reference.
 */
using System.Collections.Generic;
using UnityEngine;

public class CraftingTable : MonoBehaviour, IInteractable, MapEditor.IInspectable
{
    [HideInInspector]
    public List<Item> items = new List<Item>();
    WorldItem worldItem;
    public WorldItem WorldItem { get { return worldItem; } }
    [HideInInspector]
    public CraftWindow craftWindow;

    public void Init(WorldItem worldItem)
    {
        this.worldItem = worldItem;
    }

    /// <summary>
    /// Offered only while interaction is allowed and no menu tab is open.
    /// </summary>
    public bool HaveInteraction { get { return worldItem.allowInteraction && MenuManager.Instance.CurrentTab == MenuManager.Tab.None; } }

    const string l_craft = "ui.Craft";
    const string l_craftVerb = "ui.CraftVerb";
    public string InteractName
    {
        get
        {
            return LanguageManager.Instance.GetString(l_craftVerb);
        }
    }

    /// <summary>
    /// Stops this object's coroutines first, then either closes the open window or asks MenuManager
    /// to open one. The entity overload does the same.
    /// </summary>
    public void InteractAction()
    {
        StopAllCoroutines();
        if (craftWindow)
        {
            craftWindow.Close();
            return;
        }
        OpenWindow();
    }
    public void InteractAction(EntityManager.Entity entity)
    {
        InteractAction();
    } 

    void OpenWindow()
    {
        MenuManager.Instance.OpenCraft(this);
    }

    public Sprite GetIcon()
    {
        return worldItem.misc.inventoryIcon;
    }
    public void Closed()
    {
        craftWindow = null;
    }

    public void OnGeneratePickup()
    {
    }

    /// <summary>
    /// Localized name looked up with a key built from the item name.
    /// </summary>
    public string Title => LanguageManager.Instance.GetString($"item.{worldItem.misc.itemName}.name");
    public void DrawInspector(MapEditor.Inspector inspector)
    {
        inspector.AddField(worldItem, "allowInteraction");
    }
}
