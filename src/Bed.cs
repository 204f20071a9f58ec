/*
 * A bed interactable that puts the player, or a given entity, to sleep facing the world item's
 * side.
 */
using UnityEngine;
using UnityEngine.Serialization;

[System.Serializable]
public class Bed : MonoBehaviour, IInteractable
{
    [HideInInspector]
    public bool beingUsed;
    private WorldItem worldItem;

    private const string l_sleep = "ui.Sleep";

    public string InteractName
    {
        get
        {
            return LanguageManager.Instance.GetString(l_sleep);
        }
    }

    public bool HaveInteraction
    {
        get
        {
            // Sleeping is unavailable while interaction is disallowed, a menu tab is open, the bed
            // is assignable with an NPC already assigned, or someone is using it.
            if (!worldItem.allowInteraction || MenuManager.Instance.CurrentTab != MenuManager.Tab.None || (worldItem.IsAssignable && worldItem.assignable.NPCData != null))
                return false;
            else
                return !beingUsed;
        }
    }

    public void Init(WorldItem worldItem)
    {
        this.worldItem = worldItem;
    }
    
    public void InteractAction()
    {
        // The player lies down only when no digital horizontal input is held; while a direction is
        // held, the interaction does nothing.
        if (GameManager.Instance.player.Entity.Input.HorizontalAxisDigital == 0)
            GameManager.Instance.player.Entity.Sleep(this, worldItem.Side);
    }

    public void InteractAction(EntityManager.Entity entity)
    {
        entity.Sleep(this, worldItem.Side);
    }

    public void OnGeneratePickup()
    {
        
    }
}
