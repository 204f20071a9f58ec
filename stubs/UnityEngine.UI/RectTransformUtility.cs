// Stand-in for UnityEngine.RectTransformUtility (UI module): screen point to rectangle maths through the camera (none for overlay canvases).
namespace UnityEngine
{
    public static class RectTransformUtility
    {
        /// <summary>Where the ray through screenPoint meets the rectangle's plane; an overlay canvas (cam null) uses screen pixels as world units.</summary>
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = Vector2.zero;
            Vector3 origin, direction;
            if (cam != null)
            {
                // The camera stand-in is orthographic: every pixel's ray runs along the camera's forward axis.
                origin = cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, cam.nearClipPlane));
                direction = cam.transform.forward;
            }
            else
            {
                origin = new Vector3(screenPoint.x, screenPoint.y, -100f);
                direction = Vector3.forward;
            }
            Vector3 normal = rect.rotation * Vector3.back;
            float denominator = Vector3.Dot(direction, normal);
            if (Mathf.Approximately(denominator, 0f)) return false;
            float enter = Vector3.Dot(rect.position - origin, normal) / denominator;
            if (enter <= 0f) return false;
            worldPoint = origin + direction * enter;
            return true;
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out Vector3 worldPoint)) return false;
            localPoint = rect.InverseTransformPoint(worldPoint);
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            return ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out Vector2 localPoint) && rect.rect.Contains(localPoint);
        }
    }
}
