/// <summary>
/// How hard a hit is; decides the hurt reaction, knockback and camera shake.
/// </summary>
public enum HitPower
{
    None,
    Minimum,
    Weak,
    Medium,
    Strong
}
