// Stand-in for UnityEngine.UI.ScrollRect: plain, it holds its vertical normalized position and keeps its scrollbar's value in step.
namespace UnityEngine.UI
{
    public class ScrollRect : MonoBehaviour
    {
        public Scrollbar verticalScrollbar;

        [SerializeField] private float m_VerticalNormalizedPosition = 1f;

        public float verticalNormalizedPosition
        {
            get { return m_VerticalNormalizedPosition; }
            set
            {
                m_VerticalNormalizedPosition = value;
                if (verticalScrollbar != null) verticalScrollbar.value = value;
            }
        }
    }
}
