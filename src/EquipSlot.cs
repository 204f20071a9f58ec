/// <summary>
/// Equipment slot the SetEquip action fills. Stored as a byte and listed by name in the action's
/// dropdown, so the order must not change.
/// </summary>
public enum EquipSlot : byte
{
    MainHand,
    SecondaryHand,
    Head,
    Chest,
    Pants,
    Back,
}
