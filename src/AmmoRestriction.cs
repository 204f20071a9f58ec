/// <summary>
/// Allows only dragged Ammo items; any other item posts a language-keyed rejection message.
/// </summary>
public class AmmoRestriction : ItemRestriction
{
    public override bool CheckRestriction()
    {
        if (MenuManager.Instance.DraggingItem.Item is Ammo)
            return true;

        MessageManager.Instance.AddLangMessage("Only Ammo");
        return false;
    }
}
