// Stands in for UnityEngine.RectTransform: anchors, pivot, size and the rect worked out from the parent's rect.
using System;

namespace UnityEngine
{
	public sealed class RectTransform : Transform
	{
		public enum Axis { Horizontal = 0, Vertical = 1 }

		Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
		Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
		Vector2 m_AnchoredPosition;
		Vector2 m_SizeDelta = new Vector2(100f, 100f);
		Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

		internal RectTransform() { }

		internal void CopyRect(RectTransform o)
		{
			m_AnchorMin = o.m_AnchorMin; m_AnchorMax = o.m_AnchorMax; m_AnchoredPosition = o.m_AnchoredPosition; m_SizeDelta = o.m_SizeDelta; m_Pivot = o.m_Pivot;
		}

		Rect ParentRect { get { RectTransform p = m_Parent as RectTransform; return p != null ? p.rect : new Rect(0f, 0f, 0f, 0f); } }

		Vector2 AnchorReference
		{
			get
			{
				Rect pr = ParentRect;
				Vector2 a = new Vector2(Mathf.LerpUnclamped(m_AnchorMin.x, m_AnchorMax.x, m_Pivot.x), Mathf.LerpUnclamped(m_AnchorMin.y, m_AnchorMax.y, m_Pivot.y));
				return new Vector2(pr.x + pr.width * a.x, pr.y + pr.height * a.y);
			}
		}

		internal override Vector3 GetLocalPosition() { Vector2 r = AnchorReference; return new Vector3(r.x + m_AnchoredPosition.x, r.y + m_AnchoredPosition.y, m_LocalPosition.z); }
		internal override void SetLocalPosition(Vector3 v) { Vector2 r = AnchorReference; m_AnchoredPosition = new Vector2(v.x - r.x, v.y - r.y); m_LocalPosition.z = v.z; }

		public Vector2 anchorMin { get { return m_AnchorMin; } set { m_AnchorMin = value; } }
		public Vector2 anchorMax { get { return m_AnchorMax; } set { m_AnchorMax = value; } }
		public Vector2 pivot { get { return m_Pivot; } set { m_Pivot = value; } }
		public Vector2 anchoredPosition { get { return m_AnchoredPosition; } set { m_AnchoredPosition = value; } }
		public Vector2 sizeDelta { get { return m_SizeDelta; } set { m_SizeDelta = value; } }

		public Rect rect
		{
			get
			{
				Rect pr = ParentRect;
				Vector2 size = new Vector2(pr.width * (m_AnchorMax.x - m_AnchorMin.x) + m_SizeDelta.x, pr.height * (m_AnchorMax.y - m_AnchorMin.y) + m_SizeDelta.y);
				return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
			}
		}


		public void SetSizeWithCurrentAnchors(Axis axis, float size)
		{
			int i = (int)axis;
			Rect pr = ParentRect;
			float parentSize = i == 0 ? pr.width : pr.height;
			Vector2 sd = m_SizeDelta;
			sd[i] = size - parentSize * (m_AnchorMax[i] - m_AnchorMin[i]);
			m_SizeDelta = sd;
		}
		public void GetLocalCorners(Vector3[] fourCornersArray)
		{
			// No array check: a null or shorter array throws here and in GetWorldCorners, unlike
			// Unity, which logs an error and returns.
			Rect r = rect;
			fourCornersArray[0] = new Vector3(r.x, r.y, 0f);
			fourCornersArray[1] = new Vector3(r.x, r.yMax, 0f);
			fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
			fourCornersArray[3] = new Vector3(r.xMax, r.y, 0f);
		}
		public void GetWorldCorners(Vector3[] fourCornersArray)
		{
			GetLocalCorners(fourCornersArray);
			Matrix4x4 m = localToWorldMatrix;
			for (int i = 0; i < 4; i++) fourCornersArray[i] = m.MultiplyPoint3x4(fourCornersArray[i]);
		}
	}
}
