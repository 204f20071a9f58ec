/*
 * Identifies a chunk by integer grid coordinates, with value equality on both fields and a
 * matching hash.
 */
using System;
using UnityEngine;

[Serializable]
public struct ChunkID
{
    public int x;
    public int y;

    public ChunkID(int x,int y)
    {
        this.x = x;
        this.y = y;
    }

    public override string ToString()
    {
        return " (" + x + ", " + y + ") ";
    }

    public static bool operator ==(ChunkID c1, ChunkID c2)
    {
        return c1.x == c2.x && c1.y == c2.y;
    }

    public static bool operator !=(ChunkID c1, ChunkID c2)
    {
        return c1.x != c2.x || c1.y != c2.y;
    }

    public override bool Equals(object obj)
    {
        ChunkID c = (ChunkID)obj;
        return x == c.x && y == c.y;
    }

    public override int GetHashCode()
    {
        int hash = 17;
        // Combines both fields using 17 and 23; for (1, 2): (17*23+1)*23+2 = 9018.
        hash = (hash * 23 + x.GetHashCode()) * 23 + y.GetHashCode();
        return hash;
    }
}
