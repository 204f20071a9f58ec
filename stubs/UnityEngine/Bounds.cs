// Stands in for UnityEngine.Bounds (axis-aligned box).
using System;

namespace UnityEngine
{
	[Serializable]
	public struct Bounds : IEquatable<Bounds>
	{
		Vector3 m_Center;
		Vector3 m_Extents;

		public Bounds(Vector3 center, Vector3 size) { m_Center = center; m_Extents = size * 0.5f; }

		public Vector3 center { get { return m_Center; } set { m_Center = value; } }
		public Vector3 size { get { return m_Extents * 2f; } set { m_Extents = value * 0.5f; } }
		public Vector3 extents { get { return m_Extents; } set { m_Extents = value; } }
		public Vector3 min { get { return center - extents; } set { SetMinMax(value, max); } }
		public Vector3 max { get { return center + extents; } set { SetMinMax(min, value); } }

		public void SetMinMax(Vector3 min, Vector3 max) { extents = (max - min) * 0.5f; center = min + extents; }
		public void Encapsulate(Vector3 point) { SetMinMax(Vector3.Min(min, point), Vector3.Max(max, point)); }
		public void Encapsulate(Bounds bounds) { Encapsulate(bounds.center - bounds.extents); Encapsulate(bounds.center + bounds.extents); }
		public void Expand(float amount) { amount *= 0.5f; extents += new Vector3(amount, amount, amount); }
		public void Expand(Vector3 amount) { extents += amount * 0.5f; }
		public bool Contains(Vector3 point)
		{
			Vector3 mn = min, mx = max;
			return point.x >= mn.x && point.x <= mx.x && point.y >= mn.y && point.y <= mx.y && point.z >= mn.z && point.z <= mx.z;
		}
		public Vector3 ClosestPoint(Vector3 point) { return Vector3.Max(min, Vector3.Min(max, point)); }

		public static bool operator ==(Bounds lhs, Bounds rhs) { return lhs.center == rhs.center && lhs.extents == rhs.extents; }
		public static bool operator !=(Bounds lhs, Bounds rhs) { return !(lhs == rhs); }
		public override bool Equals(object other) { return other is Bounds && Equals((Bounds)other); }
		public bool Equals(Bounds other) { return center.Equals(other.center) && extents.Equals(other.extents); }
		public override int GetHashCode() { return center.GetHashCode() ^ (extents.GetHashCode() << 2); }
		public override string ToString() { return "Center: " + m_Center + ", Extents: " + m_Extents; }
	}
}
