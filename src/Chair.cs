/*
 * A chair interactable that seats the player or another entity, with the seat point picked from
 * the world item's side.
 */
using UnityEngine;

public class Chair : MonoBehaviour, IInteractable
{
    [HideInInspector]
    public bool beingUsed;
    private WorldItem worldItem;

    [HideInInspector]
    public Vector2 leftSitPosition;
    [HideInInspector]
    public Vector2 rightSitPosition;

    private const string l_sit = "ui.Sit";

    public string InteractName
    {
        get
        {
            return LanguageManager.Instance.GetString(l_sit);
        }
    }

    public bool HaveInteraction
    {
        get
        {
            // Unlike a bed, there is no assignment check; only allowInteraction, open menu tabs
            // and beingUsed decide availability.
            if (!worldItem.allowInteraction || MenuManager.Instance.CurrentTab != MenuManager.Tab.None)
                return false;
            else
                return !beingUsed;
        }
    }

    public Vector2 SitPosition
    {
        get
        {
            if (worldItem.Side == SideDirection.Left)
                return (Vector2)transform.position + leftSitPosition;
            else
                return (Vector2)transform.position + rightSitPosition;
        }
    }

    public void Init(WorldItem worldItem)
    {
        this.worldItem = worldItem;
    }
    
    public void InteractAction()
    {
        // The player sits only when no digital horizontal input is held; otherwise the interaction
        // does nothing.
        if (GameManager.Instance.player.Entity.Input.HorizontalAxisDigital == 0)
            GameManager.Instance.player.Entity.Sit(this, worldItem.Side);
    }

    public void InteractAction(EntityManager.Entity entity)
    {
        entity.Sit(this, worldItem.Side);
    }

    public void OnGeneratePickup()
    {
        
    }
}
