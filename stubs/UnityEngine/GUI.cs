// Stands in for UnityEngine.GUI and GUIUtility (immediate-mode drawing): plain, nothing is drawn; the GUI matrix holds its value.
namespace UnityEngine
{
	public static class GUI
	{
		public static Color contentColor { get; set; } = Color.white;
		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

		public static void DrawTexture(Rect position, Texture image) { }
	}

	public static class GUIUtility
	{
		// Turns the GUI matrix by angle degrees around pivot, as the engine does.
		public static void RotateAroundPivot(float angle, Vector2 pivotPoint)
		{
			Matrix4x4 m = Matrix4x4.TRS(pivotPoint, Quaternion.Euler(0f, 0f, angle), Vector3.one) * Matrix4x4.TRS(-pivotPoint, Quaternion.identity, Vector3.one);
			GUI.matrix = m * GUI.matrix;
		}
	}
}
