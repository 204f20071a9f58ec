/// <summary>
/// The body slot an armour piece is worn in.
/// </summary>
public enum ArmorType
{
    Head,
    Back,
    Chest,
    Pants
}
