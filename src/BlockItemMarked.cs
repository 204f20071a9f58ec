using System;

/// <summary>
/// The item that holds a block cell and how it holds it; default means the cell is free.
/// </summary>
[Serializable]
public struct BlockItemMarked
{
    public WorldItem worldItem;
    public MarkedType type;

    public BlockItemMarked(WorldItem worldItem, MarkedType type)
    {
        this.worldItem = worldItem;
        this.type = type;
    }
}
