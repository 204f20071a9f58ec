// Stands in for UnityEngine.Gizmos: editor drawing, nothing to draw here.
namespace UnityEngine
{
	public static class Gizmos
	{
		public static Color color { get; set; } = Color.white;
		public static void DrawLine(Vector3 from, Vector3 to) { }
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
	}
}
