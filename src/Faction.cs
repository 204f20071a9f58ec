/// <summary>
/// Faction ids 0 to 6, the rows and columns of FactionMatrix; saved as a byte.
/// </summary>
public enum Faction
{
    Player,
    Wildling,
    Wildlife,
    Faction3,
    Faction4,
    Faction5,
    Faction6
}
