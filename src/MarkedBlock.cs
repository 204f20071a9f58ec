/*
 * Serializable grid coordinate tagged with a MarkedType; ToString prints only the coordinates, not
 * the type.
 */
using UnityEngine;

[System.Serializable]
public struct MarkedBlock {
    public int x;
    public int y;
    public MarkedType type;

    public MarkedBlock(int x, int y, MarkedType type) {
        this.x = x;
        this.y = y;
        this.type = type;
    }

    public override string ToString () {
        return "(x: " + this.x + ", y: " + this.y + ")";
    }
}
