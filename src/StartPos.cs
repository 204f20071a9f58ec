/// <summary>
/// A named start position in block coordinates.
/// </summary>
public struct StartPos
{
    public string ID;
    public int x;
    public int y;

    public StartPos(string ID, int x, int y)
    {
        this.ID = ID;
        this.x = x;
        this.y = y;
    }
}
