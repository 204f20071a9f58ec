using System;

/// <summary>
/// Texture coordinates of one tile quad: four corners, the atlas index and the tile's size in
/// the atlas. default(UV) is the empty UV (see Utils.IsValidUV).
/// </summary>
[Serializable]
public struct UV
{
    public float x1;
    public float y1;
    public float x2;
    public float y2;
    public float x3;
    public float y3;
    public float x4;
    public float y4;
    public int texIndex;
    public float widthCalculated;
    public float heightCalculated;
}
