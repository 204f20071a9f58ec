/// <summary>
/// Item ids of blocks (all below 2900). The terrain blocks come first; ids from None up to Temple
/// are solid. AirBlock (2801) is the map editor's "keep this cell empty" block, cleared when a map
/// is played; InvisibleBlock is solid but not drawn.
/// </summary>
public enum BlockID
{
    None = 0,
    Dirt = 1,
    Stone,
    Sand,
    Sandstone,
    Ice,
    ThinIce,
    Permafrost,
    DarkDirt,
    ForestDirt,
    Temple = 2800,
    AirBlock = 2801,
    InvisibleBlock = 2802
}
