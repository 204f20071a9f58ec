// Stand-in for UnityEngine.UI's Graphic, MaskableGraphic, Image and Text: plain, they hold their values (nothing is drawn).
namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : MonoBehaviour
    {
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private bool m_RaycastTarget = true;

        public virtual Color color { get { return m_Color; } set { m_Color = value; } }
        public virtual bool raycastTarget { get { return m_RaycastTarget; } set { m_RaycastTarget = value; } }
        public RectTransform rectTransform { get { return transform as RectTransform; } }
        /// <summary>The nearest Canvas up the hierarchy (the one that would draw this graphic).</summary>
        public Canvas canvas { get { return GetComponentInParent<Canvas>(); } }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        [SerializeField] private Sprite m_Sprite;
        [SerializeField] private float m_FillAmount = 1f;

        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
        public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] protected string m_Text = string.Empty;

        public virtual string text { get { return m_Text; } set { m_Text = value ?? string.Empty; } }
    }
}
