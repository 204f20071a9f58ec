/*
 * Pairs a WorldItemB with a MarkedType, marked Serializable so Unity can store it.
 */
using System;

[Serializable]
public struct BlockItemMarkedB
{
    public WorldItemB worldItem;
    public MarkedType type;

    public BlockItemMarkedB(WorldItemB worldItem, MarkedType type)
    {
        this.worldItem = worldItem;
        this.type = type;
    }
}
