using System;

/// <summary>
/// Everything a hand-made map stores for one cell. item and entity hold the saved records of the
/// world item and entity standing on the cell (null when none).
/// </summary>
[Serializable]
public struct MapBlockData
{
    public ushort block;
    public ushort backBlock;
    public ushort coverage;
    public ushort ore;
    public LiquidID liquid;
    public ushort liquidMass;
    public byte options;
    public byte mapLight;
    public byte[] item;
    public byte[] entity;

    public MapBlockData(ushort block) : this(block, 0, 0, 0, LiquidID.None, 0)
    {
    }

    public MapBlockData(ushort block, ushort backBlock, ushort coverage, ushort ore, LiquidID liquid, ushort liquidMass)
        : this(block, backBlock, coverage, ore, liquid, liquidMass, null, null, 0, 0)
    {
    }

    public MapBlockData(ushort block, ushort backBlock, ushort coverage, ushort ore, LiquidID liquid, ushort liquidMass, byte[] item, byte[] entity, byte options, byte mapLight)
    {
        this.block = block;
        this.backBlock = backBlock;
        this.coverage = coverage;
        this.ore = ore;
        this.liquid = liquid;
        this.liquidMass = liquidMass;
        this.item = item;
        this.entity = entity;
        this.options = options;
        this.mapLight = mapLight;
    }

    /// <summary>
    /// Compares every layer; item and entity records compare by reference.
    /// </summary>
    public static bool operator ==(MapBlockData a, MapBlockData b)
    {
        return a.block == b.block && a.backBlock == b.backBlock && a.coverage == b.coverage && a.ore == b.ore &&
            a.liquid == b.liquid && a.liquidMass == b.liquidMass && a.options == b.options && a.mapLight == b.mapLight &&
            a.item == b.item && a.entity == b.entity;
    }

    public static bool operator !=(MapBlockData a, MapBlockData b)
    {
        return !(a == b);
    }

    public override bool Equals(object obj)
    {
        return obj is MapBlockData && this == (MapBlockData)obj;
    }

    public override int GetHashCode()
    {
        return block ^ (backBlock << 16) ^ (coverage << 8) ^ ore;
    }
}
