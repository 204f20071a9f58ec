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
            List<Graphic> graphics = new List<Graphic>();
            OwnGraphics(c.transform, graphics);
            for (int i = 0; i < graphics.Count; i++)
            {
                Graphic g = graphics[i];
                if (!g.raycastTarget || !g.enabled) continue;
                if (!RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, eventData.position, cam)) continue;
                // Only the rectangle and CanvasGroup blocksRaycasts are checked. Unity also asks
                // each graphic's own Raycast, so an image's alpha threshold or an
                // ICanvasRaycastFilter can reject a hit there but not here.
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

        /// <summary>The graphics of the active objects under t, in drawing order, but for those of a nested canvas (its own raycaster's).</summary>
        private static void OwnGraphics(Transform t, List<Graphic> graphics)
        {
            graphics.AddRange(t.GetComponents<Graphic>());
            for (int i = 0; i < t.childCount; i++)
            {
                Transform child = t.GetChild(i);
                if (child.gameObject.activeSelf && child.GetComponent<Canvas>() == null)
                    OwnGraphics(child, graphics);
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
