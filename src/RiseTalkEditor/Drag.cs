using UnityEngine;
using UnityEngine.EventSystems;

namespace RiseTalkEditor
{
    /// <summary>
    /// Moves a UI element with the cursor while keeping the offset it had when the drag began.
    /// </summary>
    public class Drag : MonoBehaviour, IDragHandler, IEventSystemHandler, IBeginDragHandler, IEndDragHandler
    {
        public RectTransform Transform;

        Vector3 diff; // Set this to the distance between your transform.position from your mouse position when you first click on the object.
        Vector2 movePos;

        public void OnDrag(PointerEventData eventData)
        {
            Move();
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            CalculateDifference();
        }
        public void OnEndDrag(PointerEventData eventData)
        {

        }

        /// <summary>
        /// Requires CalculateDifference to have run for this drag, otherwise the old offset is
        /// applied.
        /// </summary>
        public void Move()
        {
            Transform.position = DialogueManager.Instance.GetUIMousePosition() + diff;
        }
        public void CalculateDifference()
        {
            diff = Transform.position - DialogueManager.Instance.GetUIMousePosition();
        }
    }
}
