/// <summary>
/// Plain record of a map's name, path, type and bounds.
/// </summary>
public struct MapInfo
{
	public string name;
	public string path;
	public Map.MapType type;
	public Vector2i minBounds, maxBounds;
}
