/// <summary>
/// A world item that flying mobs can land or sleep on.
/// </summary>
public interface ILanding
{
    bool HaveFreeSpot { get; }
    LandingSpot GetRandomSpot();
    void OnChanged(string message);
    event WorldItem.LandingChanged Changed;
}
