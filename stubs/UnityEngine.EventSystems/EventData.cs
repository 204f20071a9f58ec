// Stand-in for UnityEngine.EventSystems' BaseEventData, PointerEventData and RaycastResult.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        /// <summary>
        /// The event system argument is ignored here. Unity's BaseEventData keeps it and reaches
        /// the current input module and the selected object through it.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public int pointerId { get; set; }
        public InputButton button { get; set; }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
        public Vector2 scrollDelta { get; set; }
        public bool eligibleForClick { get; set; }
        public bool dragging { get; set; }
        public GameObject pointerPress { get; set; }
        public GameObject pointerDrag { get; set; }
        public List<GameObject> hovered = new List<GameObject>();
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
        public BaseRaycaster module;
        public float distance;
        public int index;
        public int depth;
        public int sortingOrder;
        public Vector3 worldPosition;
        public Vector3 worldNormal;
        public Vector2 screenPosition;
    }
}
