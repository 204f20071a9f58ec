// Stands in for UnityEngine.Collider2D, BoxCollider2D and CircleCollider2D: shapes in world space for Physics2D.
using System.Collections.Generic;

namespace UnityEngine
{
	public abstract class Collider2D : Behaviour
	{
		// Every collider ever made; destroyed ones are dropped when the list is walked.
		internal static readonly List<Collider2D> all = new List<Collider2D>();

		[SerializeField] private bool m_IsTrigger;
		[SerializeField] private Vector2 m_Offset;

		// Caches belong to the collider that filled them (a clone copies the fields and must not share them).
		private Collider2D cacheOwner;
		private Rigidbody2D cachedBody;
		private Transform cachedBodyParent;
		private int cachedBodyVersion = -1;

		internal Shape2D shape;
		private int shapeVersion = -1;
		// The transform chain (self up to the root) and its local values when the shape was built.
		private List<Transform> chain = new List<Transform>();
		private List<Vector3> chainPos = new List<Vector3>();
		private List<Quaternion> chainRot = new List<Quaternion>();
		private List<Vector3> chainScale = new List<Vector3>();
		internal int version;
		// Bumped each time the shape is rebuilt.
		internal int shapeStamp;

		protected Collider2D() { lock (all) all.Add(this); Physics2D.MarkDirty(this); }

		public bool isTrigger { get { return m_IsTrigger; } set { m_IsTrigger = value; } }
		public Vector2 offset { get { return m_Offset; } set { m_Offset = value; Changed(); } }

		internal void Changed() { version++; Physics2D.MarkDirty(this); }

		// The body on this object or the nearest parent, as the engine attaches it.
		public Rigidbody2D attachedRigidbody
		{
			get
			{
				Transform parent = transform.parent;
				if (!ReferenceEquals(cacheOwner, this)) { cacheOwner = this; shape = null; cachedBodyVersion = -1; }
				if (cachedBodyVersion != Rigidbody2D.version || !ReferenceEquals(parent, cachedBodyParent) || (!ReferenceEquals(cachedBody, null) && cachedBody == null))
				{
					cachedBody = GetComponentInParent<Rigidbody2D>(true);
					cachedBodyParent = parent;
					cachedBodyVersion = Rigidbody2D.version;
				}
				return cachedBody;
			}
		}

		// World-space axis-aligned box around the shape.
		public Bounds bounds
		{
			get
			{
				Shape2D s = GetShape();
				Bounds b = new Bounds();
				b.SetMinMax(new Vector3((float)s.minX, (float)s.minY, transform.position.z), new Vector3((float)s.maxX, (float)s.maxY, transform.position.z));
				return b;
			}
		}

		public bool OverlapPoint(Vector2 point)
		{
			return GetShape().Contains(point.x, point.y);
		}

		// In physics: enabled on an active object, and its body (if any) simulated.
		internal bool InWorld
		{
			get
			{
				if (this == null || !isActiveAndEnabled) return false;
				Rigidbody2D body = attachedRigidbody;
				return body == null || body.simulated;
			}
		}

		static bool Same(Vector3 a, Vector3 b) { return a.x == b.x && a.y == b.y && a.z == b.z; }

		bool ChainUnchanged()
		{
			int i = 0;
			for (Transform t = m_GameObject.m_Transform; !ReferenceEquals(t, null); t = t.m_Parent, i++)
			{
				if (i >= chain.Count || !ReferenceEquals(chain[i], t) || !Same(chainPos[i], t.GetLocalPosition()) || !Same(chainScale[i], t.m_LocalScale)) return false;
				Quaternion a = chainRot[i], b = t.m_LocalRotation;
				if (a.x != b.x || a.y != b.y || a.z != b.z || a.w != b.w) return false;
			}
			return i == chain.Count;
		}

		// The world shape, rebuilt only when the collider or a transform above it changed.
		internal Shape2D GetShape()
		{
			if (!ReferenceEquals(cacheOwner, this))
			{
				cacheOwner = this; shape = null; cachedBodyVersion = -1;
				chain = new List<Transform>(); chainPos = new List<Vector3>(); chainRot = new List<Quaternion>(); chainScale = new List<Vector3>();
			}
			if (shape != null && shapeVersion == version && ChainUnchanged()) return shape;
			Transform tr = transform;
			chain.Clear(); chainPos.Clear(); chainRot.Clear(); chainScale.Clear();
			for (Transform t = tr; !ReferenceEquals(t, null); t = t.m_Parent)
			{
				chain.Add(t); chainPos.Add(t.GetLocalPosition()); chainRot.Add(t.m_LocalRotation); chainScale.Add(t.m_LocalScale);
			}
			if (shape == null) shape = new Shape2D();
			shapeVersion = version;
			shapeStamp++;
			Vector3 p = tr.position;
			Quaternion r = tr.rotation;
			Vector3 s = tr.lossyScale;
			// Axes of the object in the XY plane, scaled; the engine's 2D physics ignores depth.
			Vector3 ax = r * new Vector3(s.x, 0f, 0f);
			Vector3 ay = r * new Vector3(0f, s.y, 0f);
			BuildShape(shape, p.x, p.y, ax.x, ax.y, ay.x, ay.y, System.Math.Max(System.Math.Abs(s.x), System.Math.Abs(s.y)));
			return shape;
		}

		internal abstract void BuildShape(Shape2D shape, double px, double py, double axx, double axy, double ayx, double ayy, double maxScale);
	}

	public class BoxCollider2D : Collider2D
	{
		[SerializeField] private Vector2 m_Size = new Vector2(1f, 1f);

		public Vector2 size { get { return m_Size; } set { m_Size = value; Changed(); } }

		internal override void BuildShape(Shape2D shape, double px, double py, double axx, double axy, double ayx, double ayy, double maxScale)
		{
			Vector2 o = offset;
			double hx = m_Size.x * 0.5, hy = m_Size.y * 0.5;
			double[] lx = { o.x - hx, o.x + hx, o.x + hx, o.x - hx };
			double[] ly = { o.y - hy, o.y - hy, o.y + hy, o.y + hy };
			double[] wx = new double[4], wy = new double[4];
			for (int i = 0; i < 4; i++)
			{
				wx[i] = px + axx * lx[i] + ayx * ly[i];
				wy[i] = py + axy * lx[i] + ayy * ly[i];
			}
			shape.SetPolygon(wx, wy);
		}
	}

	public class CircleCollider2D : Collider2D
	{
		[SerializeField] private float m_Radius = 0.5f;

		public float radius { get { return m_Radius; } set { m_Radius = value; Changed(); } }

		internal override void BuildShape(Shape2D shape, double px, double py, double axx, double axy, double ayx, double ayy, double maxScale)
		{
			Vector2 o = offset;
			shape.SetCircle(px + axx * o.x + ayx * o.y, py + axy * o.x + ayy * o.y, m_Radius * maxScale);
		}
	}
}
