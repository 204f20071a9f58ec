/*
 * Draggable editor marker for a named start position on the map. A left-button drag snaps it to a
 * half-unit grid, and a click without dragging opens it in the Inspector. GetPlanetPosition turns
 * its location into cell coordinates relative to the map origin.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace MapEditor
{
    public class StartPositionViewer : MonoBehaviour, IInspectable, IDragHandler, IBeginDragHandler, IEndDragHandler, IPointerClickHandler
    {
        public string ID;
        bool dragging = false;

        public void SetPlace()
        {
            Vector2 worldPos = BlockRaycast.GetWorldCoordinates();
            // Floors to multiples of 0.5, so x 3.7 becomes 3.5. Z is fixed at -5.
            transform.position = new Vector3(Mathf.Floor(worldPos.x / 0.5f) * 0.5f, Mathf.Floor(worldPos.y / 0.5f) * 0.5f, -5f);
        }

        public Vector2i GetPlanetPosition()
        {
            Vector2i origin = Region.Instance.map.origin;
            // Each 0.5 world units is one cell, so x 3.5 gives cell 7 before origin.x is
            // subtracted.
            return new Vector2i(Mathf.FloorToInt(transform.position.x / 0.5f) - origin.x, Mathf.FloorToInt(transform.position.y / 0.5f) - origin.y);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // The click is ignored while a drag is in progress, so dropping the marker does not
            // also select it.
            if (!dragging)
            {
                Inspector.Instance.CurrentObject = this;
            }
        }
        
        public void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                dragging = true;
            }
        }
        public void OnDrag(PointerEventData eventData)
        {
            if (dragging)
            {
                SetPlace();
            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            // The map is marked unsaved at the end of every drag, even one that did not move the
            // marker.
            Region.Instance.map.Saved = false;

            dragging = false;
        }

        public string Title => "Start Position";

        public void DrawInspector(Inspector inspector)
        {
            inspector.SetDeleteButton(Delete);
            inspector.AddField(this, nameof(ID));
        }

        void Delete()
        {
            MapEditorManager.Instance.RemoveStartPosition(this);
        }
    }
}
