/*
 * Moves refTransform by each drag event's pointer delta, so dragging this element drags the
 * referenced panel.
 */
using RiseUtils;
using UnityEngine;
using UnityEngine.EventSystems;

namespace RiseUtils {
	public class Drag : MonoBehaviour, IDragHandler {
		public RectTransform refTransform;

		public void OnDrag(PointerEventData eventData) {
			RectTransform rect = refTransform;
			rect.position = rect.position + new Vector3(eventData.delta.x, eventData.delta.y);
		}
	}
}
