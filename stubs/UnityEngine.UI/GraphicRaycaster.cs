// Stand-in for UnityEngine.UI.GraphicRaycaster: hits the raycast-target Graphics of its Canvas whose rectangles hold the pointer.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        private Canvas canvas { get { return GetComponent<Canvas>(); } }

        public override Camera eventCamera
        {
            get
            {
                Canvas c = canvas;
                if (c == null || c.renderMode == RenderMode.ScreenSpaceOverlay || (c.renderMode == RenderMode.ScreenSpaceCamera && c.worldCamera == null))
                    return null;
                return c.worldCamera != null ? c.worldCamera : Camera.main;
            }
        }

        public override int sortOrderPriority
        {
            get
            {
                Canvas c = canvas;
                return c != null && c.renderMode == RenderMode.ScreenSpaceOverlay ? c.sortingOrder : base.sortOrderPriority;
            }
        }

        // The engine fits a root canvas to the screen before each frame is drawn.
        protected virtual void OnEnable() { if (canvas != null) canvas.UpdateRootRect(); }
        protected virtual void LateUpdate() { if (canvas != null) canvas.UpdateRootRect(); }

        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            Canvas c = canvas;
            if (c == null || !c.isActiveAndEnabled) return;
            c.UpdateRootRect();
            Camera cam = eventCamera;
            // Children come in drawing order, so a later graphic lies on top (greater depth).
            Graphic[] graphics = c.GetComponentsInChildren<Graphic>();
            for (int i = 0; i < graphics.Length; i++)
            {
                Graphic g = graphics[i];
                if (!g.raycastTarget || !g.isActiveAndEnabled || g.canvas != c) continue;
                if (!RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, eventData.position, cam)) continue;
                if (!GroupsBlockRaycasts(g.transform)) continue;
                float distance = 0f;
                if (cam != null) distance = Vector3.Dot(g.transform.position - cam.transform.position, cam.transform.forward);
                resultAppendList.Add(new RaycastResult
                {
                    gameObject = g.gameObject,
                    module = this,
                    distance = distance,
                    index = resultAppendList.Count,
                    depth = i,
                    sortingOrder = c.sortingOrder,
                    screenPosition = eventData.position
                });
            }
        }

        private static bool GroupsBlockRaycasts(Transform t)
        {
            for (; t != null; t = t.parent)
            {
                CanvasGroup group = t.GetComponent<CanvasGroup>();
                if (group != null && group.enabled)
                {
                    if (!group.blocksRaycasts) return false;
                    if (group.ignoreParentGroups) break;
                }
            }
            return true;
        }
    }
}
