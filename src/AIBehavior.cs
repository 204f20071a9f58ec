/// <summary>
/// Behaviour set on an entity in the map editor or by events; saved as a byte.
/// </summary>
public enum AIBehavior
{
    Normal,
    Stay,
    StayWithFlip,
    Patrol
}
