// Stand-in for UnityEngine's Canvas, CanvasGroup and RenderMode (UI module): plain, they hold their values; the raycaster reads them.
namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode = RenderMode.ScreenSpaceOverlay;
        public Camera worldCamera;
        public int sortingOrder;
        public float planeDistance = 100f;

        /// <summary>Brings every root canvas's rectangle up to date with the screen (nothing is laid out or drawn).</summary>
        public static void ForceUpdateCanvases()
        {
            foreach (Canvas c in FindObjectsOfType<Canvas>()) c.UpdateRootRect();
        }

        /// <summary>
        /// As the engine does for a root canvas: overlay covers the screen in pixels; a camera canvas covers the camera's view
        /// planeDistance in front of it (the camera stand-in is orthographic). World-space and nested canvases keep their own.
        /// </summary>
        internal void UpdateRootRect()
        {
            RectTransform rt = transform as RectTransform;
            if (rt == null || renderMode == RenderMode.WorldSpace) return;
            for (Transform t = transform.parent; t != null; t = t.parent)
                if (t.GetComponent<Canvas>() != null) return;
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = new Vector2(Screen.width, Screen.height);
            if (renderMode == RenderMode.ScreenSpaceCamera && worldCamera != null)
            {
                rt.localScale = Vector3.one * (2f * worldCamera.orthographicSize / Screen.height);
                rt.rotation = worldCamera.transform.rotation;
                rt.position = worldCamera.transform.position + worldCamera.transform.forward * planeDistance;
            }
            else
            {
                rt.localScale = Vector3.one;
                rt.rotation = Quaternion.identity;
                rt.position = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f);
            }
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField] private float m_Alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;
        public bool ignoreParentGroups;

        public float alpha { get { return m_Alpha; } set { m_Alpha = Mathf.Clamp01(value); } }
    }
}
