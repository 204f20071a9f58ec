// Stand-in for UnityEngine.EventSystems' BaseRaycaster and PhysicsRaycaster (3D physics: no 3D colliders exist, so it hits nothing).
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract class BaseRaycaster : MonoBehaviour
    {
        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);
        public abstract Camera eventCamera { get; }
        /// <summary>Results of higher priority come first (screen-space overlay canvases use their sorting order).</summary>
        public virtual int sortOrderPriority { get { return int.MinValue; } }
    }

    [RequireComponent(typeof(Camera))]
    public class PhysicsRaycaster : BaseRaycaster
    {
        [SerializeField] protected LayerMask m_EventMask = -1;

        public override Camera eventCamera { get { return GetComponent<Camera>(); } }
        public LayerMask eventMask { get { return m_EventMask; } set { m_EventMask = value; } }

        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList) { }
    }
}
