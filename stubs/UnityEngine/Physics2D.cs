// Stands in for UnityEngine.Physics2D (ray queries, the fixed-step simulation, trigger and collision messages), RaycastHit2D and Collision2D.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Physics2D
	{
		public const int DefaultRaycastLayers = ~(1 << 2);

		public static Vector2 gravity = new Vector2(0f, -9.81f);
		public static bool queriesHitTriggers = true;
		public static bool queriesStartInColliders = true;

		// Distance within which touching solid colliders still count as in contact (the engine's contact offset).
		const double contactOffset = 0.01;
		/// <summary>
		/// Every solid contact uses this one friction and no bounce; Unity takes friction and
		/// bounciness from the colliders' PhysicsMaterial2D, where 0.4 is only the default
		/// friction.
		/// </summary>
		const double friction = 0.4;
		// Largest move of a body per sub-step, so fast bodies do not pass through thin colliders.
		const float maxStepMove = 0.1f;

		static readonly int[] ignoreMask = new int[32];

		// The host's frame loop runs this constructor, which hooks the step after each FixedUpdate.
		static Physics2D() { Host.FixedStep += Step; }

		// The project's layer collision matrix: every pair of layers collides unless set apart here.
		public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
		{
			if (ignore) { ignoreMask[layer1] |= 1 << layer2; ignoreMask[layer2] |= 1 << layer1; }
			else { ignoreMask[layer1] &= ~(1 << layer2); ignoreMask[layer2] &= ~(1 << layer1); }
		}

		// ---- queries ----

		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			List<RaycastHit2D> hits = Cast(origin, direction, distance, layerMask);
			return hits.Count > 0 ? hits[0] : new RaycastHit2D();
		}

		public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			return Cast(origin, direction, distance, layerMask).ToArray();
		}

		public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
		{
			List<RaycastHit2D> hits = Cast(origin, direction, distance, layerMask);
			int n = Math.Min(hits.Count, results.Length);
			for (int i = 0; i < n; i++) results[i] = hits[i];
			return n;
		}

		// Hits sorted by distance. A zero direction asks for the colliders holding the origin.
		static List<RaycastHit2D> Cast(Vector2 origin, Vector2 direction, float distance, int layerMask)
		{
			List<RaycastHit2D> hits = new List<RaycastHit2D>();
			double len = Math.Sqrt((double)direction.x * direction.x + (double)direction.y * direction.y);
			bool point = len < 1e-12;
			double dx = point ? 0 : direction.x / len, dy = point ? 0 : direction.y / len;
			double maxT = point ? 0 : float.IsPositiveInfinity(distance) ? 1e7 : Math.Max(0.0, distance);
			double ox = origin.x, oy = origin.y;
			double ex = ox + dx * maxT, ey = oy + dy * maxT;
			double bminX = Math.Min(ox, ex), bmaxX = Math.Max(ox, ex), bminY = Math.Min(oy, ey), bmaxY = Math.Max(oy, ey);
			lock (Collider2D.all)
			{
				Sync(true);
				foreach (Collider2D c in index.Near(bminX, bminY, bmaxX, bmaxY, 0))
				{
					if (c.m_Destroyed || !c.m_Enabled || (!queriesHitTriggers && c.isTrigger)) continue;
					if ((layerMask & (1 << c.m_GameObject.layer)) == 0) continue;
					Shape2D s = c.shape;
					if (s.maxX < bminX || s.minX > bmaxX || s.maxY < bminY || s.minY > bmaxY) continue;
					if (!c.InWorld) continue;
					double t = 0, nx = 0, ny = 0, hx = ox, hy = oy;
					bool inside;
					if (point) inside = s.Contains(ox, oy);
					else if (!s.Raycast(ox, oy, dx, dy, maxT, out t, out nx, out ny, out hx, out hy, out inside)) continue;
					if (inside)
					{
						if (!point && !queriesStartInColliders) continue;
						nx = -dx; ny = -dy;
					}
					else if (point) continue;
					hits.Add(new RaycastHit2D(c, new Vector2((float)hx, (float)hy), new Vector2((float)nx, (float)ny), (float)t, point ? 0f : (float)(t / maxT)));
				}
			}
			hits.Sort((a, b) => a.distance.CompareTo(b.distance));
			return hits;
		}

		// ---- where colliders are ----
		// Before each query and step, colliders that were made, resized, or whose transform (or a
		// parent's) moved since the last look are placed again in the index.

		static readonly Grid index = new Grid();
		static readonly HashSet<Collider2D> dirty = new HashSet<Collider2D>();
		static readonly List<Transform> moved = new List<Transform>();

		internal static void MarkDirty(Collider2D c) { lock (dirty) dirty.Add(c); }

		static void Sync(bool transforms)
		{
			Collider2D[] list = null;
			lock (dirty) { if (dirty.Count > 0) { list = new Collider2D[dirty.Count]; dirty.CopyTo(list); dirty.Clear(); } }
			if (list != null)
				foreach (Collider2D c in list)
				{
					if (c.m_Destroyed) index.Remove(c);
					else index.Update(c);
				}
			if (!transforms) return;
			Collider2D.all.RemoveAll(c => { if (c.m_Destroyed) index.Remove(c); return c.m_Destroyed; });
			foreach (Collider2D c in Collider2D.all)
			{
				if (ReferenceEquals(c.m_GameObject, null)) continue;
				bool changed = false;
				for (Transform t = c.m_GameObject.m_Transform; !ReferenceEquals(t, null); t = t.m_Parent)
					if (t.hasChanged) { changed = true; moved.Add(t); }
				if (changed) index.Update(c);
			}
			// Every collider under a moved transform has been placed again.
			foreach (Transform t in moved) t.hasChanged = false;
			moved.Clear();
		}

		// Colliders bucketed by world cells, to find the ones near a place.
		sealed class Grid
		{
			const double cell = 4.0;
			readonly Dictionary<long, List<Collider2D>> cells = new Dictionary<long, List<Collider2D>>();
			readonly Dictionary<Collider2D, KeyValuePair<int, List<long>>> placed = new Dictionary<Collider2D, KeyValuePair<int, List<long>>>();
			readonly HashSet<Collider2D> seen = new HashSet<Collider2D>();

			public void Update(Collider2D c)
			{
				if (ReferenceEquals(c.m_GameObject, null)) return;
				Shape2D s = c.GetShape();
				if (placed.TryGetValue(c, out KeyValuePair<int, List<long>> at))
				{
					if (at.Key == c.shapeStamp) return;
					Remove(c);
				}
				List<long> keys = new List<long>();
				Cells(s.minX, s.minY, s.maxX, s.maxY, 0, keys);
				foreach (long key in keys)
				{
					if (!cells.TryGetValue(key, out List<Collider2D> list)) cells[key] = list = new List<Collider2D>();
					list.Add(c);
				}
				placed[c] = new KeyValuePair<int, List<long>>(c.shapeStamp, keys);
			}

			public void Remove(Collider2D c)
			{
				if (!placed.TryGetValue(c, out KeyValuePair<int, List<long>> at)) return;
				foreach (long key in at.Value)
				{
					List<Collider2D> list = cells[key];
					list.Remove(c);
					if (list.Count == 0) cells.Remove(key);
				}
				placed.Remove(c);
			}

			// Cell keys over a box; null when the box covers too many cells to visit one by one.
			static bool Cells(double minX, double minY, double maxX, double maxY, double margin, List<long> keys)
			{
				double x0 = Math.Floor((minX - margin) / cell), x1 = Math.Floor((maxX + margin) / cell);
				double y0 = Math.Floor((minY - margin) / cell), y1 = Math.Floor((maxY + margin) / cell);
				if ((x1 - x0 + 1) * (y1 - y0 + 1) > 1024) return false;
				for (long x = (long)x0; x <= (long)x1; x++)
					for (long y = (long)y0; y <= (long)y1; y++)
						keys.Add((x << 32) ^ (y & 0xffffffffL));
				return true;
			}

			readonly List<long> keysBuffer = new List<long>();

			public List<Collider2D> Near(double minX, double minY, double maxX, double maxY, double margin)
			{
				List<Collider2D> found = new List<Collider2D>();
				keysBuffer.Clear();
				if (!Cells(minX, minY, maxX, maxY, margin, keysBuffer))
				{
					found.AddRange(placed.Keys);
					return found;
				}
				seen.Clear();
				foreach (long key in keysBuffer)
					if (cells.TryGetValue(key, out List<Collider2D> list))
						foreach (Collider2D c in list) if (seen.Add(c)) found.Add(c);
				return found;
			}

			public List<Collider2D> Near(Shape2D s, double margin) { return Near(s.minX, s.minY, s.maxX, s.maxY, margin); }
		}

		// ---- simulation ----

		struct Pair : IEquatable<Pair>
		{
			public Collider2D a, b;
			public Pair(Collider2D a, Collider2D b) { this.a = a; this.b = b; }
			public bool Equals(Pair o) { return ReferenceEquals(a, o.a) && ReferenceEquals(b, o.b); }
			public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(a) * 397 ^ System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(b); }
		}

		// Pairs in contact after the last step, with whether they touch as triggers.
		static Dictionary<Pair, bool> contacts = new Dictionary<Pair, bool>();

		static bool LayersCollide(Collider2D a, Collider2D b)
		{
			return (ignoreMask[a.gameObject.layer] & (1 << b.gameObject.layer)) == 0;
		}

		static bool AabbOverlap(Shape2D a, Shape2D b, double margin)
		{
			return a.minX <= b.maxX + margin && b.minX <= a.maxX + margin && a.minY <= b.maxY + margin && b.minY <= a.maxY + margin;
		}

		// One fixed step: bodies move, dynamic bodies are pushed out of solid colliders, then
		// OnTrigger*2D / OnCollision*2D messages go out for pairs that began, stayed or ended touching.
		internal static void Step(float dt)
		{
			if (dt <= 0f) return;
			Dictionary<Pair, bool> now;
			Dictionary<Rigidbody2D, Vector2> startVelocity = new Dictionary<Rigidbody2D, Vector2>();
			lock (Collider2D.all)
			{
				Sync(true);
				Dictionary<Rigidbody2D, List<Collider2D>> bodyColliders = new Dictionary<Rigidbody2D, List<Collider2D>>();
				foreach (Collider2D c in Collider2D.all)
				{
					if (!c.InWorld) continue;
					Rigidbody2D b = c.attachedRigidbody;
					if (b == null || b.bodyType == RigidbodyType2D.Static || !b.gameObject.activeInHierarchy) continue;
					if (!bodyColliders.TryGetValue(b, out List<Collider2D> list)) bodyColliders[b] = list = new List<Collider2D>();
					list.Add(c);
				}
				List<Rigidbody2D> bodies = new List<Rigidbody2D>();
				lock (Rigidbody2D.all)
				{
					Rigidbody2D.all.RemoveAll(b => b.m_Destroyed);
					foreach (Rigidbody2D b in Rigidbody2D.all)
						if (b.simulated && b.bodyType != RigidbodyType2D.Static && b.gameObject.activeInHierarchy) bodies.Add(b);
				}

				foreach (Rigidbody2D body in bodies)
				{
					Vector2 v = body.velocity;
					if (body.bodyType == RigidbodyType2D.Dynamic)
					{
						// Velocity grows only by gravity and the stored force; no linear drag is
						// applied here, whereas Unity damps a dynamic body's velocity by its drag
						// each step.
						v += (gravity * body.gravityScale + body.force / body.mass) * dt;
						body.force = Vector2.zero;
					}
					startVelocity[body] = v;
					int steps = v == Vector2.zero ? 0 : Math.Min(20, Math.Max(1, (int)Math.Ceiling(v.magnitude * dt / maxStepMove)));
					bodyColliders.TryGetValue(body, out List<Collider2D> own);
					for (int i = 0; i < steps && v != Vector2.zero; i++)
					{
						Vector3 p = body.transform.position;
						// Only the position moves: rotation is never stepped, so bodies do not
						// spin from angular velocity or from collisions, unlike Unity's dynamic
						// bodies whose rotation is not frozen.
						body.transform.position = new Vector3(p.x + v.x * dt / steps, p.y + v.y * dt / steps, p.z);
						if (own == null) continue;
						foreach (Collider2D c in own) MarkDirty(c);
						if (body.bodyType == RigidbodyType2D.Dynamic) v = Resolve(body, v, own);
					}
					float rest = body.restTime;
					body.velocity = v;
					// Still for half a second: the body sleeps, as with the engine's timeToSleep.
					if (v.sqrMagnitude < 1e-4f) { body.restTime = rest + dt; if (body.restTime >= 0.5f) body.velocity = Vector2.zero; }
					else body.restTime = 0f;
				}

				Sync(false);
				now = Contacts(bodyColliders);
			}
			Dictionary<Pair, bool> before = contacts;
			contacts = now;
			foreach (KeyValuePair<Pair, bool> c in now)
			{
				bool stayed = before.TryGetValue(c.Key, out bool wasTrigger) && wasTrigger == c.Value;
				Send(c.Key, c.Value, stayed ? "Stay" : "Enter", startVelocity);
			}
			foreach (KeyValuePair<Pair, bool> c in before)
			{
				if (!now.ContainsKey(c.Key)) Send(c.Key, c.Value, "Exit", startVelocity);
			}
		}

		// Pushes a dynamic body out of every solid collider it overlaps and takes away the speed
		// into it, with friction along the surface.
		static Vector2 Resolve(Rigidbody2D body, Vector2 v, List<Collider2D> own)
		{
			for (int iteration = 0; iteration < 4; iteration++)
			{
				bool moved = false;
				foreach (Collider2D a in own)
				{
					if (a.isTrigger) continue;
					Sync(false);
					foreach (Collider2D b in index.Near(a.GetShape(), 0))
					{
						if (b.isTrigger || ReferenceEquals(a, b)) continue;
						Rigidbody2D other = b.attachedRigidbody;
						if (ReferenceEquals(other, body)) continue;
						if (!LayersCollide(a, b)) continue;
						Shape2D sa = a.GetShape(), sb = b.GetShape();
						if (!AabbOverlap(sa, sb, 0)) continue;
						double depth = Shape2D.Overlap(sa, sb, out double nx, out double ny);
						if (depth <= 0) continue;
						// Another dynamic body takes half of the push.
						bool shared = other != null && other.bodyType == RigidbodyType2D.Dynamic;
						double push = shared ? depth * 0.5 : depth;
						Vector3 p = body.transform.position;
						body.transform.position = new Vector3((float)(p.x - nx * push), (float)(p.y - ny * push), p.z);
						if (shared)
						{
							Vector3 q = other.transform.position;
							other.transform.position = new Vector3((float)(q.x + nx * push), (float)(q.y + ny * push), q.z);
							MarkDirty(b);
						}
						Vector2 ov = other != null && other.bodyType != RigidbodyType2D.Static ? other.velocity : Vector2.zero;
						double rvx = v.x - ov.x, rvy = v.y - ov.y;
						double vn = rvx * nx + rvy * ny;
						if (vn > 0)
						{
							double take = shared ? vn * 0.5 : vn;
							double tx = rvx - vn * nx, ty = rvy - vn * ny;
							double tl = Math.Sqrt(tx * tx + ty * ty);
							double f = Math.Min(tl, friction * take);
							double fx = tl > 1e-12 ? tx / tl * f : 0, fy = tl > 1e-12 ? ty / tl * f : 0;
							v = new Vector2((float)(v.x - nx * take - fx), (float)(v.y - ny * take - fy));
							if (shared) other.velocity = new Vector2((float)(ov.x + nx * take), (float)(ov.y + ny * take));
						}
						moved = true;
					}
				}
				if (!moved) break;
			}
			return v;
		}

		static Dictionary<Pair, bool> Contacts(Dictionary<Rigidbody2D, List<Collider2D>> bodyColliders)
		{
			Dictionary<Pair, bool> now = new Dictionary<Pair, bool>();
			foreach (KeyValuePair<Rigidbody2D, List<Collider2D>> entry in bodyColliders)
			{
				Rigidbody2D body = entry.Key;
				foreach (Collider2D a in entry.Value)
				{
					if (!a.InWorld) continue;
					Shape2D sa = a.GetShape();
					foreach (Collider2D b in index.Near(sa, contactOffset))
					{
						if (ReferenceEquals(a, b) || !b.InWorld) continue;
						bool trigger = a.isTrigger || b.isTrigger;
						Rigidbody2D other = b.attachedRigidbody;
						if (ReferenceEquals(other, body)) continue;
						bool otherMoves = other != null && other.bodyType != RigidbodyType2D.Static;
						// A pair of two moving bodies is found from both sides; keep one.
						if (otherMoves && a.GetInstanceID() > b.GetInstanceID()) continue;
						// Solid contact needs a dynamic body on one side, as in the engine.
						if (!trigger && body.bodyType != RigidbodyType2D.Dynamic && (other == null || other.bodyType != RigidbodyType2D.Dynamic)) continue;
						if (!LayersCollide(a, b)) continue;
						Shape2D sb = b.GetShape();
						if (!AabbOverlap(sa, sb, contactOffset)) continue;
						double depth = Shape2D.Overlap(sa, sb, out double nx, out double ny);
						if (trigger ? depth <= 0 : depth <= -contactOffset) continue;
						now[new Pair(a, b)] = trigger;
					}
				}
			}

			return now;
		}

		static void Send(Pair pair, bool trigger, string phase, Dictionary<Rigidbody2D, Vector2> startVelocity)
		{
			SendTo(pair.a, pair.b, trigger, phase, startVelocity);
			SendTo(pair.b, pair.a, trigger, phase, startVelocity);
		}

		// The message goes to the collider's object and, when elsewhere, its body's object.
		static void SendTo(Collider2D self, Collider2D other, bool trigger, string phase, Dictionary<Rigidbody2D, Vector2> startVelocity)
		{
			if (self == null) return;
			GameObject go = self.gameObject;
			if (!go.activeInHierarchy) return;
			Rigidbody2D body = self.attachedRigidbody;
			GameObject bodyObject = body != null ? body.gameObject : null;
			object arg;
			if (trigger)
			{
				arg = other;
			}
			else
			{
				arg = new Collision2D(other, Velocity(other.attachedRigidbody, startVelocity) - Velocity(body, startVelocity));
			}
			string message = (trigger ? "OnTrigger" : "OnCollision") + phase + "2D";
			go.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
			if (bodyObject != null && bodyObject != go && bodyObject.activeInHierarchy)
				bodyObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
		}

		static Vector2 Velocity(Rigidbody2D body, Dictionary<Rigidbody2D, Vector2> startVelocity)
		{
			if (body == null) return Vector2.zero;
			return startVelocity.TryGetValue(body, out Vector2 v) ? v : body.velocity;
		}
	}

	/// <summary>
	/// Holds only the collider, point, normal, distance and fraction; Unity's RaycastHit2D also
	/// reports the hit's rigidbody and centroid.
	/// </summary>
	public struct RaycastHit2D
	{
		private Collider2D m_Collider;
		private Vector2 m_Point;
		private Vector2 m_Normal;
		private float m_Distance;
		private float m_Fraction;

		internal RaycastHit2D(Collider2D collider, Vector2 point, Vector2 normal, float distance, float fraction)
		{
			m_Collider = collider; m_Point = point; m_Normal = normal; m_Distance = distance; m_Fraction = fraction;
		}

		public Collider2D collider { get { return m_Collider; } }
		public Vector2 point { get { return m_Point; } set { m_Point = value; } }
		public Vector2 normal { get { return m_Normal; } set { m_Normal = value; } }
		public float distance { get { return m_Distance; } set { m_Distance = value; } }
		public float fraction { get { return m_Fraction; } set { m_Fraction = value; } }
		public Transform transform { get { return m_Collider != null ? m_Collider.transform : null; } }

		public static implicit operator bool(RaycastHit2D hit) { return hit.m_Collider != null; }
	}

	/// <summary>
	/// Carries only the other collider and the relative velocity; Unity's Collision2D also gives
	/// contact points, otherCollider and both rigidbodies, which nothing can read from this stub.
	/// </summary>
	public class Collision2D
	{
		internal Collision2D(Collider2D collider, Vector2 relativeVelocity)
		{
			this.collider = collider; this.relativeVelocity = relativeVelocity;
		}

		// The other collider of the contact.
		public Collider2D collider { get; }
		public Vector2 relativeVelocity { get; }
		public GameObject gameObject { get { return collider != null ? collider.gameObject : null; } }
	}
}
