/// <summary>
/// A checkpoint read from a map, waiting to be created in the region.
/// </summary>
public struct CheckpointData
{
    public string id;
    public Vector2i position;
    public bool reset;
    public EventActionGroup actions;
    public Vector2i root;
}
