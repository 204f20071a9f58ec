/// <summary>
/// Allows only dragged Weapon items; anything else is rejected with a language-keyed message.
/// </summary>
public class WeaponRestriction : ItemRestriction
{
    public override bool CheckRestriction()
    {
        if (MenuManager.Instance.DraggingItem.Item is Weapon)
            return true;

        MessageManager.Instance.AddLangMessage("Only Weapon");
        return false;
    }
}
