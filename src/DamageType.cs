/// <summary>
/// Lists the two damage kinds, Physical and Electrical, as enum values.
/// </summary>
public enum DamageType
{
    Physical,
    Electrical
}
