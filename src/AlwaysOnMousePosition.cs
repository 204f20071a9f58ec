/*
 * Pins this object to the mouse every frame: the screen point is mapped into the parent canvas's
 * rectangle, turned back into world space and shifted by offset.
 */
using UnityEngine;

public class AlwaysOnMousePosition : MonoBehaviour
{
	public Vector3 offset;
	private Canvas canvas;

	private void Start()
	{
		canvas = GetComponentInParent<Canvas>();
	}

	private void Update()
	{
		RectTransformUtility.ScreenPointToLocalPointInRectangle(canvas.transform as RectTransform, Input.mousePosition, canvas.worldCamera, out Vector2 movePos);
		Vector3 worldPos = canvas.transform.TransformPoint(movePos);
		transform.position = worldPos + offset;
	}
}
