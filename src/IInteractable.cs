/// <summary>
/// A world item component the player (or another entity) can interact with.
/// </summary>
public interface IInteractable
{
    void Init(WorldItem worldItem);
    bool HaveInteraction { get; }
    string InteractName { get; }
    void InteractAction();
    void InteractAction(EntityManager.Entity entity);
    void OnGeneratePickup();
}
