// Stands in for UnityEngine.Tilemaps: Chunk.BlockRemovalAndMesh.cs imports the namespace and uses none of it; the namespace's grid component marks it.
namespace UnityEngine.Tilemaps
{
	public class Tilemap : Component
	{
	}
}
