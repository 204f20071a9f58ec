/*
 * Lets a player switch a world item's active state. HaveInteraction and InteractName read the
 * item's allowInteraction and active flags, and InteractAction flips active through the WorldItem.
 * Init must run first, because every member reads the stored worldItem.
 */
using MapEditor;
using UnityEngine;

public class Activator : MonoBehaviour, IInteractable, IInspectable
{
    public bool interactWhenActive;
    public bool interactWhenInactive;
    public string activeInteractName;
    public string inactiveInteractName;

    private WorldItem worldItem;

    // Interactor

    public void Init(WorldItem worldItem)
    {
        this.worldItem = worldItem;
    }

    public bool HaveInteraction
    {
        get
        {
            // Interaction is refused while the item forbids it or any menu tab is open. Otherwise
            // the flag for the current state decides: for example, an inactive item with
            // interactWhenInactive false offers nothing.
            if (!worldItem.allowInteraction || MenuManager.Instance.CurrentTab != MenuManager.Tab.None)
            {
                return false;
            }

            if (worldItem.active)
            {
                return interactWhenActive;
            }
            else
            {
                return interactWhenInactive;
            }
        }
    }

    public string InteractName
    {
        get
        {
            if (worldItem.active)
            {
                // The two name fields are localization keys resolved here, not display text.
                return LanguageManager.Instance.GetString(activeInteractName);
            }
            else
            {
                return LanguageManager.Instance.GetString(inactiveInteractName);
            }
        }
    }

    public void InteractAction()
    {
        worldItem.ToogleActive();
    }

    public void InteractAction(EntityManager.Entity entity)
    {
        InteractAction();
    }

    public void OnGeneratePickup()
    {
    }

    public string Title
    {
        get
        {
            return worldItem.misc.name;
        }
    }

    public void DrawInspector(Inspector inspector)
    {
        inspector.AddField(worldItem, "allowInteraction");
    }
}
