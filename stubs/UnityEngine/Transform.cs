// Stands in for UnityEngine.Transform: the hierarchy with real local/world maths.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum Space { World = 0, Self = 1 }

	public class Transform : Component, IEnumerable
	{
		internal Transform m_Parent;
		internal List<Transform> m_Children = new List<Transform>();
		internal Vector3 m_LocalPosition;
		internal Quaternion m_LocalRotation = Quaternion.identity;
		internal Vector3 m_LocalScale = Vector3.one;

		internal Transform() { }

		internal virtual Vector3 GetLocalPosition() { return m_LocalPosition; }
		internal virtual void SetLocalPosition(Vector3 v) { m_LocalPosition = v; }

		public bool hasChanged { get; set; }

		public Vector3 localPosition { get { return GetLocalPosition(); } set { SetLocalPosition(value); hasChanged = true; } }
		public Quaternion localRotation { get { return m_LocalRotation; } set { m_LocalRotation = Quaternion.Normalize(value); hasChanged = true; } }
		public Vector3 localScale { get { return m_LocalScale; } set { m_LocalScale = value; hasChanged = true; } }
		public Vector3 localEulerAngles { get { return m_LocalRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }

		public Vector3 position
		{
			get { return m_Parent == null ? localPosition : m_Parent.localToWorldMatrix.MultiplyPoint3x4(localPosition); }
			set { localPosition = m_Parent == null ? value : m_Parent.worldToLocalMatrix.MultiplyPoint3x4(value); }
		}
		public Quaternion rotation
		{
			get { return m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation; }
			set { localRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
		}
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 lossyScale
		{
			// Scales are multiplied axis by axis, with no regard to rotation. For a child turned
			// 90° about z under a parent scaled (2,1,1), Unity reports about (1,2,1), while this
			// gives (2,1,1). SetParent's worldPositionStays branch divides by this same value.
			get { return m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale); }
		}

		public Vector3 right { get { return rotation * Vector3.right; } set { rotation = Quaternion.FromToRotation(Vector3.right, value); } }
		public Vector3 up { get { return rotation * Vector3.up; } set { rotation = Quaternion.FromToRotation(Vector3.up, value); } }
		public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				Matrix4x4 local = Matrix4x4.TRS(localPosition, m_LocalRotation, m_LocalScale);
				return m_Parent == null ? local : m_Parent.localToWorldMatrix * local;
			}
		}
		public Matrix4x4 worldToLocalMatrix { get { return localToWorldMatrix.inverse; } }

		public Transform parent { get { return m_Parent; } set { SetParent(value, true); } }
		public Transform root { get { Transform t = this; while (t.m_Parent != null) t = t.m_Parent; return t; } }
		public int childCount { get { return m_Children.Count; } }
		public Transform GetChild(int index) { return m_Children[index]; }

		public void SetParent(Transform p) { SetParent(p, true); }
		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (p == m_Parent) return;
			for (Transform t = p; t != null; t = t.m_Parent) if (t == this) return;
			Vector3 wp = position; Quaternion wr = rotation; Vector3 ws = lossyScale;
			bool was = m_GameObject.activeInHierarchy;
			if (m_Parent != null) m_Parent.m_Children.Remove(this);
			m_Parent = p;
			if (p != null) p.m_Children.Add(this);
			if (worldPositionStays)
			{
				rotation = wr;
				if (p != null)
				{
					Vector3 ps = p.lossyScale;
					m_LocalScale = new Vector3(ps.x != 0 ? ws.x / ps.x : ws.x, ps.y != 0 ? ws.y / ps.y : ws.y, ps.z != 0 ? ws.z / ps.z : ws.z);
				}
				else m_LocalScale = ws;
				position = wp;
			}
			hasChanged = true;
			Host.ActiveChanged(m_GameObject, was);
		}

		public int GetSiblingIndex() { return m_Parent == null ? Host.RootIndex(this) : m_Parent.m_Children.IndexOf(this); }
		public void SetSiblingIndex(int index)
		{
			// A root object keeps its place here, because the call returns at once. Unity reorders
			// root objects within the scene.
			if (m_Parent == null) return;
			List<Transform> l = m_Parent.m_Children;
			l.Remove(this);
			if (index < 0) index = 0;
			if (index > l.Count) index = l.Count;
			l.Insert(index, this);
		}
		public void SetAsFirstSibling() { SetSiblingIndex(0); }
		public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

		public Transform Find(string n)
		{
			Transform t = this;
			foreach (string part in n.Split('/'))
			{
				if (part.Length == 0) continue;
				Transform found = null;
				foreach (Transform c in t.m_Children) if (c.m_GameObject.name == part) { found = c; break; }
				if (found == null) return null;
				t = found;
			}
			return t;
		}

		public Vector3 TransformPoint(Vector3 p) { return localToWorldMatrix.MultiplyPoint3x4(p); }
		public Vector3 TransformPoint(float x, float y, float z) { return TransformPoint(new Vector3(x, y, z)); }
		public Vector3 InverseTransformPoint(Vector3 p) { return worldToLocalMatrix.MultiplyPoint3x4(p); }
		public Vector3 InverseTransformPoint(float x, float y, float z) { return InverseTransformPoint(new Vector3(x, y, z)); }
		public Vector3 TransformDirection(Vector3 d) { return rotation * d; }
		public Vector3 TransformDirection(float x, float y, float z) { return TransformDirection(new Vector3(x, y, z)); }

		public void Translate(Vector3 translation) { Translate(translation, Space.Self); }
		public void Translate(Vector3 translation, Space relativeTo)
		{
			if (relativeTo == Space.World) position += translation;
			else position += TransformDirection(translation);
		}
		public void Translate(float x, float y, float z) { Translate(new Vector3(x, y, z), Space.Self); }
		public void Translate(float x, float y, float z, Space relativeTo) { Translate(new Vector3(x, y, z), relativeTo); }
		public void Translate(Vector3 translation, Transform relativeTo)
		{
			if (relativeTo != null) position += relativeTo.TransformDirection(translation);
			else position += translation;
		}

		public void Rotate(Vector3 eulers) { Rotate(eulers, Space.Self); }
		public void Rotate(Vector3 eulers, Space relativeTo)
		{
			Quaternion q = Quaternion.Euler(eulers);
			if (relativeTo == Space.Self) localRotation = m_LocalRotation * q;
			else rotation = q * rotation;
		}
		public void Rotate(float x, float y, float z) { Rotate(new Vector3(x, y, z), Space.Self); }
		public void Rotate(float x, float y, float z, Space relativeTo) { Rotate(new Vector3(x, y, z), relativeTo); }
		public void Rotate(Vector3 axis, float angle) { Rotate(axis, angle, Space.Self); }
		public void Rotate(Vector3 axis, float angle, Space relativeTo)
		{
			if (relativeTo == Space.Self) axis = TransformDirection(axis);
			rotation = Quaternion.AngleAxis(angle, axis) * rotation;
		}
		public void LookAt(Transform target) { if (target != null) LookAt(target.position, Vector3.up); }
		public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }
		public void LookAt(Vector3 worldPosition, Vector3 worldUp) { rotation = Quaternion.LookRotation(worldPosition - position, worldUp); }

		public IEnumerator GetEnumerator()
		{
			for (int i = 0; i < m_Children.Count; i++) yield return m_Children[i];
		}
	}
}
