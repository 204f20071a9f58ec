/// <summary>
/// The biome that starts at a surface band border, and where that border is.
/// </summary>
public struct BiomeShift
{
    public BiomeID biomeId;
    public int position;

    public BiomeShift(BiomeID biomeId, int position)
    {
        this.biomeId = biomeId;
        this.position = position;
    }
}
