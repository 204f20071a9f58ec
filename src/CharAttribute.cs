/// <summary>
/// A character value shown by the stat views and bars.
/// </summary>
public enum CharAttribute
{
    HP,
    HealedHP,
    Stamina,
    Food,
    Water,
    Attack,
    Defense,
    Cold,
    Heat
}
