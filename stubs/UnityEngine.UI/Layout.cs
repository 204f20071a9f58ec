// Stand-in for UnityEngine.UI's layout components (LayoutGroup, VerticalLayoutGroup, ContentSizeFitter, AspectRatioFitter,
// LayoutRebuilder) and UnityEngine's RectOffset and TextAnchor: plain, they hold their values (no layout pass runs).
using System;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    [Serializable]
    public class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
        public int horizontal { get { return left + right; } }
        public int vertical { get { return top + bottom; } }
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class LayoutGroup : MonoBehaviour
    {
        [SerializeField] protected RectOffset m_Padding = new RectOffset();
        [SerializeField] protected TextAnchor m_ChildAlignment = TextAnchor.UpperLeft;

        /// <summary>
        /// Unity's setters mark the layout for rebuild when the value changes; these only store it,
        /// so children keep their places.
        /// </summary>
        public RectOffset padding { get { return m_Padding; } set { m_Padding = value; } }
        public TextAnchor childAlignment { get { return m_ChildAlignment; } set { m_ChildAlignment = value; } }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] protected float m_Spacing = 0f;
        public float spacing { get { return m_Spacing; } set { m_Spacing = value; } }
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class ContentSizeFitter : MonoBehaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }
        public FitMode horizontalFit;
        public FitMode verticalFit;
    }

    public class AspectRatioFitter : MonoBehaviour
    {
        public enum AspectMode { None, WidthControlsHeight, HeightControlsWidth, FitInParent, EnvelopeParent }
        [SerializeField] private AspectMode m_AspectMode;
        [SerializeField] private float m_AspectRatio = 1f;

        public AspectMode aspectMode { get { return m_AspectMode; } set { m_AspectMode = value; } }
        public float aspectRatio { get { return m_AspectRatio; } set { m_AspectRatio = value; } }
    }

    /// <summary>No layout pass exists in the stand-in, so a rebuild has nothing to recompute.</summary>
    public static class LayoutRebuilder
    {
        /// <summary>
        /// Unity lays out layoutRoot and its children at once here; this stub leaves every rect as
        /// it was, and MarkLayoutForRebuild queues nothing.
        /// </summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
        public static void MarkLayoutForRebuild(RectTransform rect) { }
    }
}
