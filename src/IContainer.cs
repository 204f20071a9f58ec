/// <summary>
/// A world item component that holds items.
/// </summary>
public interface IContainer
{
    bool AddItem(Item item, int quantity = 1);
    bool RemoveItem(Item item, int quantity = 1);
    void ClearContainer();
}
