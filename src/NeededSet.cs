/*
 * NeededBlock is a serializable grid cell tagged with a NeededType; NeededSet is a
 * ScriptableObject asset holding a list of them, a coverage id and a list of allowed block ids.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public struct NeededBlock {
    public int x;
    public int y;
    public NeededType type;

    public NeededBlock(int x, int y, NeededType type) {
        this.x = x;
        this.y = y;
        this.type = type;
    }

    public override string ToString () {
        return "(x: " + this.x + ", y: " + this.y + ")";
    }
}

public class NeededSet : ScriptableObject {
    public CoverageID neededCoverage;
    public List<BlockID> allowedBlocks = new List<BlockID>();
    public List<NeededBlock> neededSet = new List<NeededBlock>();
}
