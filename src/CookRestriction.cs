/// <summary>
/// Allows a dragged item only when it is a Consumable with itemOnCook set, and rejects others
/// without a message.
/// </summary>
public class CookRestriction : ItemRestriction
{
    public override bool CheckRestriction()
    {
        Item item = MenuManager.Instance.DraggingItem.Item;

        if (item is Consumable && (item as Consumable).itemOnCook)
            return true;

        return false;
    }
}
