// Stand-in for UnityEngine.UI's Selectable (interactable, selection, automatic up/down navigation), ColorBlock and SpriteState.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [Serializable]
    public struct ColorBlock
    {
        public Color normalColor;
        public Color highlightedColor;
        public Color pressedColor;
        public Color disabledColor;
        public float colorMultiplier;
        public float fadeDuration;

        public static ColorBlock defaultColorBlock
        {
            get
            {
                return new ColorBlock
                {
                    normalColor = new Color32(255, 255, 255, 255),
                    highlightedColor = new Color32(245, 245, 245, 255),
                    pressedColor = new Color32(200, 200, 200, 255),
                    disabledColor = new Color32(200, 200, 200, 128),
                    colorMultiplier = 1f,
                    fadeDuration = 0.1f
                };
            }
        }
    }

    [Serializable]
    public struct SpriteState
    {
        /// <summary>
        /// SpriteState holds only a highlighted sprite in this stub, unlike UnityEngine.UI's, which
        /// also holds pressed and disabled sprites.
        /// </summary>
        public Sprite highlightedSprite;
    }

    public class Selectable : MonoBehaviour, IPointerDownHandler, ISelectHandler, IDeselectHandler
    {
        private static readonly List<Selectable> s_Selectables = new List<Selectable>();

        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private ColorBlock m_Colors = ColorBlock.defaultColorBlock;
        [SerializeField] private SpriteState m_SpriteState;

        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
        public ColorBlock colors { get { return m_Colors; } set { m_Colors = value; } }
        public SpriteState spriteState { get { return m_SpriteState; } set { m_SpriteState = value; } }

        /// <summary>The active and enabled Selectables, in the order they were enabled.</summary>
        public static List<Selectable> allSelectables { get { s_Selectables.RemoveAll(x => x == null); return s_Selectables; } }

        protected virtual void OnEnable() { s_Selectables.Add(this); }
        protected virtual void OnDisable() { s_Selectables.Remove(this); }

        /// <summary>Interactable unless switched off here or by a CanvasGroup above (up to one that ignores its parents).</summary>
        public virtual bool IsInteractable()
        {
            if (!m_Interactable) return false;
            for (Transform t = transform; t != null; t = t.parent)
            {
                CanvasGroup group = t.GetComponent<CanvasGroup>();
                if (group != null && group.enabled)
                {
                    if (!group.interactable) return false;
                    if (group.ignoreParentGroups) break;
                }
            }
            return true;
        }

        protected bool IsActive() { return isActiveAndEnabled; }

        public virtual void Select()
        {
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject);
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            if (IsInteractable() && EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject, eventData);
        }

        // Selection only changes the (undrawn) transition state.
        public virtual void OnSelect(BaseEventData eventData) { }
        public virtual void OnDeselect(BaseEventData eventData) { }

        public Selectable FindSelectableOnUp() { return FindSelectable(transform.rotation * Vector3.up); }
        public Selectable FindSelectableOnDown() { return FindSelectable(transform.rotation * Vector3.down); }

        /// <summary>Automatic navigation: the active interactable Selectable best in line with dir from this one's rect edge.</summary>
        public Selectable FindSelectable(Vector3 dir)
        {
            dir = dir.normalized;
            Vector3 localDir = Quaternion.Inverse(transform.rotation) * dir;
            Vector3 pos = transform.TransformPoint(PointOnRectEdge(transform as RectTransform, localDir));
            float maxScore = float.NegativeInfinity;
            Selectable best = null;
            // Candidates come from FindObjectsOfType in this stub, and there is no navigation
            // mode, so no Selectable is ever passed over for having navigation set to None, as
            // UnityEngine.UI does.
            foreach (Selectable sel in FindObjectsOfType<Selectable>())
            {
                if (sel == this || !sel.isActiveAndEnabled || !sel.IsInteractable()) continue;
                RectTransform selRect = sel.transform as RectTransform;
                Vector3 selCenter = selRect != null ? (Vector3)selRect.rect.center : Vector3.zero;
                Vector3 toSel = sel.transform.TransformPoint(selCenter) - pos;
                float dot = Vector3.Dot(dir, toSel);
                if (dot <= 0) continue;
                float score = dot / toSel.sqrMagnitude;
                if (score > maxScore)
                {
                    maxScore = score;
                    best = sel;
                }
            }
            return best;
        }

        private static Vector3 PointOnRectEdge(RectTransform rect, Vector2 dir)
        {
            if (rect == null) return Vector3.zero;
            if (dir != Vector2.zero) dir /= Mathf.Max(Mathf.Abs(dir.x), Mathf.Abs(dir.y));
            return rect.rect.center + Vector2.Scale(rect.rect.size, dir * 0.5f);
        }
    }
}
