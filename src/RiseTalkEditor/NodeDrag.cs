/*
 * Passes a node's drag events to DialogueManager, which moves the whole selection. Move puts the
 * node at the grid mouse position plus the offset that CalculateDifference recorded.
 */
using UnityEngine;
using UnityEngine.EventSystems;


namespace RiseTalkEditor
{
    public class NodeDrag : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler
    {
        public Node node;
        public RectTransform Transform;

        private Vector3 diff;
        private Vector2 movePos;
        protected bool dragging = false;

        public virtual void OnDrag(PointerEventData eventData)
        {
            DialogueManager.Instance.OnDragSelection();
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            DialogueManager.Instance.OnBeginDragSelection();
            dragging = true;
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            dragging = false;
        }

        public virtual void Move()
        {
            Transform.position = DialogueManager.Instance.GetGridMousePosition() + diff;
            node.OnChanged();
        }

        public virtual void CalculateDifference()
        {
            // If the node is at (100, 50) and the mouse at (90, 40), diff is (10, 10), and Move
            // keeps the node offset by (10, 10) from the mouse.
            diff = Transform.position - DialogueManager.Instance.GetGridMousePosition();
        }
    }
}
