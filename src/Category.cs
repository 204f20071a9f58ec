/// <summary>
/// An item's inventory category; inventory tabs filter by it, and Flag and Stockpile items have
/// their own placing rules.
/// </summary>
public enum Category
{
    All,
    Weapon,
    Armor,
    Construction,
    Quest,
    Flag,
    Stockpile
}
