/// <summary>
/// Allows a dragged item exactly when its dryable flag is set.
/// </summary>
public class DryRestriction : ItemRestriction
{
    public override bool CheckRestriction()
    {
        return MenuManager.Instance.DraggingItem.Item.dryable;
    }
}
