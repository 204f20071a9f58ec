/// <summary>
/// An item that can burn; FuelTime is how long one unit lasts.
/// </summary>
public interface IFuel
{
    bool IsFuel { get; }
    float FuelTime { get; }
}
