/*
 * Editor view of a trigger area that can be dragged, resized and inspected. Size is measured in
 * cells, and the sprite and box collider are set to half of it in world units. Dragging keeps the
 * pointer's grab offset, and Constant switches between two colors. The activation conditions and
 * actions are edited through the Inspector, and CopyFrom duplicates another trigger's settings.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace MapEditor
{
    [RequireComponent(typeof(SpriteRenderer))]
    public class TriggerViewer : MonoBehaviour, IInspectable, IDragHandler, IBeginDragHandler, IEndDragHandler, IPointerDownHandler
    {
        public Color normalColor;
        public Color constantColor;

        public bool onlyPlayer = true;
        bool constant = false;

        SpriteRenderer rend;
        public ConditionGroup activationCondition = new ConditionGroup();
        public EventActionGroup actions = new EventActionGroup();

        /// <summary>
        /// The default is 2 by 3 cells, which is 1 by 1.5 world units on the renderer and collider.
        /// </summary>
        Vector2 size = new Vector2(2f, 3f);

        public Vector2 Size
        {
            get
            {
                return size;
            }
            // The setter uses rend and col, which Awake assigns, so it must not run before Awake.
            set
            {
                size = value;
                rend.size = size * 0.5f;
                col.size = size * 0.5f;
            }
        }
        public bool Constant
        { 
            get
            {
                return constant;
            }
            set
            {
                constant = value;
                ApplyColor();
            }
        }

        BoxCollider2D col;

        bool dragging = false;
        /// <summary>
        /// Pointer position minus the trigger position at drag start. SetPlace subtracts it so the
        /// grab point stays under the pointer instead of the center jumping to it.
        /// </summary>
        Vector2 mouseOffset;

        public void SetPlace()
        {
            Vector2 worldPos = BlockRaycast.GetWorldCoordinates();
            // Unlike the start position marker, the trigger is not snapped to a grid.
            transform.position = new Vector3(worldPos.x - mouseOffset.x, worldPos.y - mouseOffset.y, -5f);
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // Selection happens on pointer down, so the trigger opens in the Inspector even when
            // the press starts a drag.
            Inspector.Instance.CurrentObject = this;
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
                Vector2 worldPos = BlockRaycast.GetWorldCoordinates();
                mouseOffset = worldPos - (Vector2)transform.position;
                dragging = true;
            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            Region.Instance.map.Saved = false;

            dragging = false;
        }

        private void Awake()
        {
            rend = GetComponent<SpriteRenderer>();
            col = GetComponent<BoxCollider2D>();
        }

        public Vector2 GetPosition()
        {
            // Returns world units relative to worldOrigin, not cell coordinates.
            Vector2 origin = Region.Instance.map.worldOrigin;
            return new Vector2(transform.position.x - origin.x, transform.position.y - origin.y);
        }

        public string Title => "Trigger";

        public void DrawInspector(Inspector inspector)
        {
            inspector.SetDeleteButton(Delete);
            inspector.AddField(this, nameof(onlyPlayer));
            inspector.AddField(this, nameof(Constant));
            inspector.AddField(this, nameof(Size));
            inspector.AddConditions("Activation Condition", activationCondition, null);
            inspector.AddActions("Actions", actions, null);
        }

        public void ApplyColor()
        {
            if (constant)
            {
                rend.color = constantColor;
            }
            else
            {
                rend.color = normalColor;
            }
        }

        public void Delete()
        {
            MapEditorManager.Instance.RemoveTrigger(this);
        }

        public void CopyFrom(TriggerViewer copyTrigger)
        {
            onlyPlayer = copyTrigger.onlyPlayer;
            // Assigning through Constant and Size instead of the fields reapplies the color and
            // resizes the renderer and collider.
            Constant = copyTrigger.constant;
            // New group objects are built from the source's groups, so the two triggers do not
            // share the same group references.
            activationCondition = new ConditionGroup(copyTrigger.activationCondition);
            actions = new EventActionGroup(copyTrigger.actions);
            Size = copyTrigger.Size;
        }
    }
}
