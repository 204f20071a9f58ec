// Stands in for the UnityEngine.Rendering namespace: Chunk.BlockRemovalAndMesh.cs imports it and uses none of it; its renderer shadow mode marks it.
namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
}
