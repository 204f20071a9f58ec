/*
 * Editor marker for a checkpoint that the user drags on a half-unit grid and clicks to inspect.
 * The inspector exposes its ID, reset flag and on-load action group, and deleting goes through the
 * map editor manager. GetPlanetPosition turns its position into grid cells relative to the map
 * origin.
 */
using RiseUtils;
using UnityEngine;
using UnityEngine.EventSystems;
using MapEditor;

namespace MapEditor
{
    public class CheckpointViewer : MonoBehaviour, IInspectable, IDragHandler, IBeginDragHandler, IEndDragHandler, IPointerClickHandler
    {
        public EventActionGroup actions = new EventActionGroup();

        public string ID;

        public bool reset;

        private bool dragging;

        public void SetPlace()
        {
            Vector2 mouse_pos_world = BlockRaycast.GetWorldCoordinates();

            // Snaps down to the 0.5 grid: x 3.74 gives floor(7.48) = 7, so 3.5.
            transform.position = new Vector3(Mathf.Floor(mouse_pos_world.x / 0.5f) * 0.5f, Mathf.Floor(mouse_pos_world.y / 0.5f) * 0.5f, -6);
        }

        public Vector2i GetPlanetPosition()
        {
            var worldOrigin = Region.Instance.map.origin;

            // Cells are half a unit, so x 3.5 with origin x 2 gives cell 7 - 2 = 5.
            return new Vector2i(Mathf.FloorToInt(transform.position.x / 0.5f) - worldOrigin.x, Mathf.FloorToInt(transform.position.y / 0.5f) - worldOrigin.y);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Clicks are ignored while dragging is set.
            if (!dragging)
            {
                Inspector.Instance.CurrentObject = this;
            }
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
                dragging = true;
            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            Region.Instance.map.Saved = false;

            dragging = false;
        }

        #region Inspector

        public string Title
        {
            get
            {
                return LanguageManager.Instance.GetString("ui.Checkpoint");
            }
        }

        public void DrawInspector(Inspector inspector)
        {
            inspector.SetDeleteButton(Delete);

            inspector.AddField(this, "ID");

            inspector.AddField(this, "reset");

            inspector.AddActions("On Load Actions", actions, null);
        }
        #endregion

        void Delete()
        {
            MapEditorManager.Instance.RemoveCheckpoint(this);
        }
    }
}
