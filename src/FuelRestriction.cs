/// <summary>
/// Allows a dragged item only if it implements IFuel and reports IsFuel as true.
/// </summary>
public class FuelRestriction : ItemRestriction
{
    public override bool CheckRestriction()
    {
        Item item = MenuManager.Instance.DraggingItem.Item;

        if (item is IFuel && (item as IFuel).IsFuel)
            return true;

        return false;
    }
}
