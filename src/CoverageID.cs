/// <summary>
/// Item ids of coverages (grass and other layers lying on a block), from 4001. The grasses that
/// spread are 4001 and 4005 to 4007.
/// </summary>
public enum CoverageID
{
    None = 0,
    GreenGrass = 4001,
    PlowedDirt = 4002,
    OceanHole = 4003,
    DarkGreenGrass = 4005,
    OrangeGrass = 4006
}
