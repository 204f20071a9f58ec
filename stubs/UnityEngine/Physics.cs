// Stands in for UnityEngine.Physics (3D), RaycastHit and Collider: the game has no 3D colliders, so rays hit nothing.
namespace UnityEngine
{
	public static class Physics
	{
		public const int DefaultRaycastLayers = ~(1 << 2);

		public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

		public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			return false;
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			hitInfo = new RaycastHit();
			return false;
		}
	}

	public struct RaycastHit
	{
		public float distance { get; set; }
	}

	// No 3D collider is ever made; the type names the argument of OnTriggerEnter/Exit.
	public class Collider : Component
	{
	}
}
