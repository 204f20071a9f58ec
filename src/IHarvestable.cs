/// <summary>
/// Contract for harvesting, with a byte level passed to Harvest.
/// </summary>
public interface IHarvestable
{
    void Harvest(byte level);
}
