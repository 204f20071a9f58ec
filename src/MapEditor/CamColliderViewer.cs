/*
 * Editor marker for a camera collider. A left-button drag moves it with the pointer while keeping
 * the grab offset, and ending the drag marks the map unsaved. A pointer press makes it the
 * inspector's current object, which then shows a Size field and a delete button. GetPosition gives
 * its position relative to the map's world origin.
 */
using RiseUtils;
using UnityEngine;
using UnityEngine.EventSystems;

namespace MapEditor
{
    [RequireComponent(typeof(SpriteRenderer))]
    public class CamColliderViewer : MonoBehaviour, MapEditor.IInspectable, IDragHandler, IBeginDragHandler, IEndDragHandler, IPointerDownHandler
    {
        SpriteRenderer rend;
        BoxCollider2D col;

        #region Size
        /// <summary>
        /// The renderer and collider get half of this value, so the default 3 by 1 shows as 1.5 by
        /// 0.5 world units.
        /// </summary>
        private Vector2 size = new Vector2(3, 1);

        public Vector2 Size
        {
            get
            {
                return size;
            }
            set
            {
                size = value;

                // Size must not be set before Awake has cached rend and col.
                rend.size = size * 0.5f;
                col.size = size * 0.5f;
            }
        }
        #endregion

        bool dragging;
        Vector2 mouseOffset;

        public void SetPlace()
        {
            Vector2 mouse_pos_world = BlockRaycast.GetWorldCoordinates();

            // Subtracting the offset keeps the grabbed point under the cursor; z is always fixed
            // at -5.
            transform.position = new Vector3(mouse_pos_world.x - mouseOffset.x, mouse_pos_world.y - mouseOffset.y, -5);
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            MapEditor.Inspector.Instance.CurrentObject = this;
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (dragging)
            {
                SetPlace();
            }
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                Vector2 mouse_pos_world = BlockRaycast.GetWorldCoordinates();

                // Offset from the object's centre to the pointer, e.g. the pointer at (10.2, 4) on
                // an object at (10, 4) gives (0.2, 0).
                mouseOffset = mouse_pos_world - (Vector2)transform.position;

                dragging = true;
            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            // Any drag end marks the map unsaved, including one not started with the left button.
            Region.Instance.map.Saved = false;

            dragging = false;
        }

        void Awake()
        {
            rend = GetComponent<SpriteRenderer>();
            col = GetComponent<BoxCollider2D>();
        }

        public Vector2 GetPosition()
        {
            Vector2 worldOrigin = Region.Instance.map.worldOrigin;

            return new Vector2(transform.position.x - worldOrigin.x, transform.position.y - worldOrigin.y);
        }
        #region Inspector

        public string Title
        {
            get
            {
                return "Cam Collider";
            }
        }

        public void DrawInspector(MapEditor.Inspector inspector)
        {
            inspector.SetDeleteButton(Delete);

            inspector.AddField(this, "Size");
        }
        #endregion

        public void Delete()
        {
            MapEditor.MapEditorManager.Instance.RemoveCamCollider(this);
        }

        /// <summary>
        /// Copies only the size; position is left to the caller.
        /// </summary>
        public void CopyFrom(CamColliderViewer copyTrigger)
        {
            Size = copyTrigger.Size;
        }
    }
}
