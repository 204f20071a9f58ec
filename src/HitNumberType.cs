/// <summary>
/// Style of a damage popup: damage dealt by the player or taken from a mob.
/// </summary>
public enum HitNumberType
{
    PlayerHit,
    MobHit
}
