/// <summary>
/// Contract for waterable things, initialised with their WorldItem through Init.
/// </summary>
public interface IWaterable
{
    void Init(WorldItem worldItem);
}
