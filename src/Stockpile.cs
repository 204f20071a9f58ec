using UnityEngine;

/// <summary>
/// The stockpile building: raises its city's stock level and opens the city's stock when the
/// player interacts with it. It can only be placed in a city's chunk.
/// </summary>
public class Stockpile : MonoBehaviour, IInteractable
{
    public int stockLevel = 1;

    private WorldItem worldItem;

    private const string l_open = "ui.Open";

    public void Init(WorldItem worldItem)
    {
        this.worldItem = worldItem;
        if (worldItem.chunk.City != null)
            worldItem.chunk.City.SetStockpile(this);
    }

    public bool HaveInteraction
    {
        get { return worldItem.allowInteraction && worldItem.chunk.City != null && MenuManager.Instance.CurrentTab == MenuManager.Tab.None; }
    }

    public string InteractName
    {
        get { return LanguageManager.Instance.GetString(l_open); }
    }

    public void InteractAction()
    {
        if (worldItem.chunk.City != null)
            MenuManager.Instance.OpenStockpile(worldItem.chunk.City);
    }

    public void InteractAction(EntityManager.Entity entity)
    {
        InteractAction();
    }

    public void OnGeneratePickup()
    {
    }
}
