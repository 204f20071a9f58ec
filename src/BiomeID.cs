/// <summary>
/// Biome ids, saved as one byte.
/// </summary>
public enum BiomeID : byte
{
    None,
    Grasslands,
    Desert,
    Tundra,
    Arctic,
    ArcticCoast,
    Beach,
    GrovePineForest,
    BirchTreeForest,
    Taiga
}
