/// <summary>
/// The player's technological age, in order: later ages compare greater. Saved as a byte.
/// </summary>
public enum Age
{
    StoneAge
}
