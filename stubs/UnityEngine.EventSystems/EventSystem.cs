// Stand-in for UnityEngine.EventSystems.EventSystem with the standalone input module's mouse handling: each frame it raycasts
// under the mouse and sends enter/exit, down/up/click, drag and scroll events the way the engine does; it also keeps the selection.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; set; }

        public int pixelDragThreshold = 10;

        private GameObject m_CurrentSelected;
        private bool m_SelectionGuard;
        private readonly PointerEventData[] m_Pointers = new PointerEventData[3];
        private readonly List<RaycastResult> m_Hits = new List<RaycastResult>();
        private Vector2 m_LastPosition;
        private bool m_HasLastPosition;

        public GameObject currentSelectedGameObject { get { return m_CurrentSelected; } }

        protected virtual void OnEnable() { if (current == null) current = this; }
        protected virtual void OnDisable() { if (current == this) current = null; }

        public void SetSelectedGameObject(GameObject selected) { SetSelectedGameObject(selected, new BaseEventData(this)); }

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (m_SelectionGuard)
            {
                Debug.LogError("Attempting to select " + selected + "while already selecting an object.");
                return;
            }
            m_SelectionGuard = true;
            if (selected != m_CurrentSelected)
            {
                ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.deselectHandler);
                m_CurrentSelected = selected;
                ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.selectHandler);
            }
            m_SelectionGuard = false;
        }

        /// <summary>Asks every active raycaster for hits under eventData.position, nearest (topmost) first.</summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            foreach (BaseRaycaster raycaster in FindObjectsOfType<BaseRaycaster>())
                if (raycaster.isActiveAndEnabled) raycaster.Raycast(eventData, raycastResults);
            List<RaycastResult> sorted = raycastResults
                .OrderByDescending(r => r.module != null ? r.module.sortOrderPriority : int.MinValue)
                .ThenByDescending(r => r.sortingOrder)
                .ThenByDescending(r => r.depth)
                .ThenBy(r => r.distance)
                .ThenBy(r => r.index).ToList();
            raycastResults.Clear();
            raycastResults.AddRange(sorted);
        }

        private PointerEventData Pointer(int button)
        {
            if (m_Pointers[button] == null)
                m_Pointers[button] = new PointerEventData(this) { pointerId = -1 - button, button = (PointerEventData.InputButton)button };
            return m_Pointers[button];
        }

        protected virtual void Update()
        {
            if (current != this) return;
            Vector2 position = Input.mousePosition;
            Vector2 delta = m_HasLastPosition ? position - m_LastPosition : Vector2.zero;
            m_LastPosition = position;
            m_HasLastPosition = true;

            PointerEventData left = Pointer(0);
            left.position = position;
            RaycastAll(left, m_Hits);
            RaycastResult hit = m_Hits.Count > 0 ? m_Hits[0] : new RaycastResult();
            GameObject over = hit.gameObject;

            for (int b = 0; b < 3; b++)
            {
                PointerEventData p = Pointer(b);
                p.position = position;
                p.delta = delta;
            }
            HandleEnterExit(left, over);
            for (int b = 0; b < 3; b++)
            {
                PointerEventData p = Pointer(b);
                if (Input.GetMouseButtonDown(b)) Press(p, over);
                if (Input.GetMouseButtonUp(b)) Release(p, over);
                else if (Input.GetMouseButton(b)) Drag(p);
            }
            Vector2 scroll = Input.mouseScrollDelta;
            if (scroll != Vector2.zero)
            {
                left.scrollDelta = scroll;
                ExecuteEvents.ExecuteHierarchy(over, left, ExecuteEvents.scrollHandler);
            }
        }

        private void HandleEnterExit(PointerEventData p, GameObject over)
        {
            var now = new List<GameObject>();
            for (Transform t = over != null ? over.transform : null; t != null; t = t.parent) now.Add(t.gameObject);
            foreach (GameObject old in p.hovered)
                if (!now.Contains(old)) ExecuteEvents.Execute(old, p, ExecuteEvents.pointerExitHandler);
            foreach (GameObject go in now)
                if (!p.hovered.Contains(go)) ExecuteEvents.Execute(go, p, ExecuteEvents.pointerEnterHandler);
            p.hovered = now;
        }

        private void Press(PointerEventData p, GameObject over)
        {
            p.eligibleForClick = true;
            p.dragging = false;
            p.pressPosition = p.position;
            // Pressing anything but the selected object's select handler clears the selection.
            if (ExecuteEvents.GetEventHandler<ISelectHandler>(over) != m_CurrentSelected) SetSelectedGameObject(null, p);
            GameObject press = ExecuteEvents.ExecuteHierarchy(over, p, ExecuteEvents.pointerDownHandler);
            if (press == null) press = ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
            p.pointerPress = press;
            // No initializePotentialDrag event is sent to the drag handler on press. Unity's
            // standalone input module sends it here, before any begin drag.
            p.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(over);
        }

        private void Drag(PointerEventData p)
        {
            if (p.pointerDrag == null || p.delta == Vector2.zero) return;
            if (!p.dragging && (p.position - p.pressPosition).sqrMagnitude >= pixelDragThreshold * pixelDragThreshold)
            {
                ExecuteEvents.Execute(p.pointerDrag, p, ExecuteEvents.beginDragHandler);
                p.dragging = true;
            }
            if (!p.dragging) return;
            if (p.pointerPress != p.pointerDrag)
            {
                ExecuteEvents.Execute(p.pointerPress, p, ExecuteEvents.pointerUpHandler);
                p.eligibleForClick = false;
                p.pointerPress = null;
            }
            ExecuteEvents.Execute(p.pointerDrag, p, ExecuteEvents.dragHandler);
        }

        private void Release(PointerEventData p, GameObject over)
        {
            ExecuteEvents.Execute(p.pointerPress, p, ExecuteEvents.pointerUpHandler);
            if (p.pointerPress != null && p.eligibleForClick && ExecuteEvents.GetEventHandler<IPointerClickHandler>(over) == p.pointerPress)
                ExecuteEvents.Execute(p.pointerPress, p, ExecuteEvents.pointerClickHandler);
            // No drop event reaches the object under the pointer on release. Unity's standalone
            // module sends drop up that object's hierarchy before it ends the drag.
            if (p.pointerDrag != null && p.dragging)
                ExecuteEvents.Execute(p.pointerDrag, p, ExecuteEvents.endDragHandler);
            p.eligibleForClick = false;
            p.pointerPress = null;
            p.pointerDrag = null;
            p.dragging = false;
        }
    }
}
